/*
 * Invite state: loading flag, invite info, and the students of the administrative classes for
 * ticking.
 */
using System.Collections.ObjectModel;
using HybridClass.Models;
using HybridClass.UI.Invite;

namespace HybridClass.UI;

public class InviteViewModel : ViewModelBase
{
    public bool ShowLoading { get; set => SetProperty(ref field, value); }

    public CourseInviteInfo InviteData { get; private set => SetProperty(ref field, value); } = new();

    /// <summary>行政班的学生，供勾选邀请</summary>
    public ObservableCollection<StudentData> Students { get; } = new();

    public void UpdateClassList(ExecutiveClassInfo classInfo) => RunOnOwnerThread(() =>
    {
        Students.Clear();
        // DistinctBy keeps the first entry per uid, so a student in two classes is listed once.
        foreach (OnlineStudent student in classInfo.Classes.SelectMany(c => c.Students).DistinctBy(s => s.Uid))
        {
            Students.Add(new StudentData { StudentUid = student.Uid, Name = student.Name });
        }
    });

    public void UpdateInviteInfo(CourseInviteInfo inviteInfo) => InviteData = inviteInfo;
}
