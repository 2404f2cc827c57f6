/*
 * One batch of medals: the student uids and the title shown.
 */
namespace HybridClass.UI.Medal;

/// <summary>给多个学生发奖章</summary>
public class MedalArgs
{
    public List<string>? UidList { get; set; }

    /// <summary>奖章动画上显示的名字</summary>
    public string? Title { get; set; }
}
