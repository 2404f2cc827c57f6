/*
 * Holds the bindable state of one live lesson: a root view model whose child view models for
 * devices, stage requests, chat, students, activity, answer sheet, ending, invites and statistics
 * are created with it and never replaced, plus two layouts that add their own visibility flags.
 * Each settable property goes through SetProperty, so bindings are notified only when the value
 * really changes.
 */
namespace HybridClass.UI;

public class LiveViewModel : ViewModelBase
{
    public string CourseName { get; set => SetProperty(ref field, value); } = string.Empty;

    public string StartupLoadingContent { get; set => SetProperty(ref field, value); } = string.Empty;

    public bool IsStartupLoadingVisible { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Get-only and built with the root, so a binding path through a child keeps pointing at the
    /// same object for the room's whole life.
    /// </summary>
    public DeviceViewModel DeviceViewModel { get; } = new();

    public UpStageViewModel UpStageViewModel { get; } = new();

    public ChatViewModel ChatViewModel { get; } = new();

    public StatisticInfo StatisticInfo { get; } = new();

    public StudentListViewModel StudentList { get; } = new();

    public ActivityViewModel Activity { get; } = new();

    public AnswerSheetViewModel AnswerSheet { get; } = new();

    public EndCourseViewModel EndCourseViewModel { get; } = new();

    public InviteViewModel InviteViewModel { get; } = new();
}

public class HybridLiveViewModel : LiveViewModel
{
    public bool IsSidebarAreaVisible { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Starts true, unlike the other flags here, so the live room shows before any layout change
    /// turns it off.
    /// </summary>
    public bool IsLiveRoomVisible { get; set => SetProperty(ref field, value); } = true;

    /// <summary>共享屏幕时的控制条</summary>
    public bool IsScreenControlVisible { get; set => SetProperty(ref field, value); }
}

public class IwbLiveViewModel : LiveViewModel
{
    public bool IsStatusBarVisible { get; set => SetProperty(ref field, value); }

    public bool IsToolbarVisible { get; set => SetProperty(ref field, value); }
}

public class StatisticInfo : ViewModelBase
{
    public TimeSpan LiveTime { get; set => SetProperty(ref field, value); }

    public Models.NetworkQuality NetworkQuality { get; set => SetProperty(ref field, value); }
}

public class EndCourseViewModel : ViewModelBase
{
    public bool IsRequestEndCourse { get; set => SetProperty(ref field, value); }

    /// <summary>临近强制下课的提示</summary>
    public bool IsForceEndCourseHintVisible { get; set => SetProperty(ref field, value); }
}
