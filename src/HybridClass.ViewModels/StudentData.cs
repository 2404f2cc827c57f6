/*
 * A student offered for invitation; only the selection changes after creation.
 */
namespace HybridClass.UI.Invite;

/// <summary>可邀请的行政班学生</summary>
public class StudentData : ViewModelBase
{
    public string StudentUid { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public bool IsSelected { get; set => SetProperty(ref field, value); }
}
