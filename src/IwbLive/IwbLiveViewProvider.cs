/*
 * Opens and tracks the teacher's live-lesson windows around one shared IwbLiveViewModel.
 * ShowMainWindow creates the full-screen main window, makes it the application's main window, and
 * builds the activity manager and interaction view on it; most other windows take it as Owner.
 * Reusable windows (info, invite, chat, student list, answer sheet, quit confirmation) are kept in
 * fields and recreated only when missing or closed. Settings, failure, course-end and kick
 * confirmations are created anew on every call. Loading states are not windows but flags set on
 * the view model or its invite child.
 */
using HybridClass.Shell.LiveBase;
using HybridClass.UI;
using HybridClass.UI.Extensions;
using HybridClass.UI.General;
using HybridClass.UI.Helper;
using HybridClass.UI.Share;
using System.Windows;

namespace HybridClass.Shell.IwbLive;

public class IwbLiveViewProvider : ILiveViewProvider
{
    public IwbLiveViewProvider(IwbLiveViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Cached windows are reused while open; a null or closed entry means the next Show call builds
    /// a fresh one bound to the current view model.
    /// </summary>
    private InfoWindow? _infoWindow;
    private IwbLiveWindow? _mainWindow;
    private IwbChatWindow? _chatWindow;
    private IwbInviteWindow? _inviteWindow;
    /// <summary>
    /// Created together with the main window and null until ShowMainWindow first runs, so calls
    /// through it before then do nothing.
    /// </summary>
    private ActivityViewManager? _activityViewManager;
    private IwbAnswerSheetWindow? _answerSheetWindow;
    private GeneralHintIwbLiveWindow? _exitLiveWindow;
    private IwbLiveStudentListWindow? _studentListWindow;
    private readonly IwbLiveViewModel _viewModel;

    public void UpdateTransformationArea()
    {
        // The main window must already exist, as only ShowMainWindow creates it; the capture
        // rectangle is taken from that window.
        TransformationService.TransformationArea = ScreenCaptureAreaHelper.GetCaptureRect(_mainWindow!);
        // Fixed minimum width and height that go with the area just set.
        TransformationService.CorrectMinWidth = 345;
        TransformationService.CorrectMinHeight = 221;
    }

    public void ShowMainWindow()
    {
        // An open main window is only shown again, keeping its activity manager and interaction
        // view; a closed one is replaced along with both.
        if (_mainWindow is not null && !_mainWindow.IsClosed)
        {
            _mainWindow.Show();
            return;
        }

        _mainWindow = new IwbLiveWindow(_viewModel);
        _activityViewManager = new(_viewModel, _mainWindow);
        // Rebuilt for each new main window, so InteractionView always targets the current one.
        InteractionView = new IwbLiveInteractionViewProvider(_mainWindow);
        _mainWindow.Show();
        Cvte.Windows.Shell.FullScreenHelper.StartFullScreen(_mainWindow);
        // Registered as the application's main window only after Show and the full-screen start.
        Application.Current.MainWindow = _mainWindow;
    }

    public IInteractionViewProvider? InteractionView { get; private set; }

    public void ExcludedLiveWindowShare()
    {
        _mainWindow?.ExcludedShare();
    }

    public void ShowLoading(string text)
    {
        // Text is set before the flag, so the loading view becomes visible already showing the new
        // content.
        _viewModel.StartupLoadingContent = text;
        _viewModel.IsStartupLoadingVisible = true;
    }

    public void CloseLoading()
    {
        _viewModel.IsStartupLoadingVisible = false;
    }

    public void ShowShareWindow()
    {
        if (_inviteWindow is null || _inviteWindow.IsClosed)
        {
            // Owner is fixed at creation; a window made before ShowMainWindow gets a null owner
            // and keeps it until recreated.
            _inviteWindow = new IwbInviteWindow(_viewModel.InviteViewModel)
            {
                Owner = _mainWindow,
            };
        }
        _inviteWindow.Show();
    }

    public void ShowShareWindowLoading()
    {
        _viewModel.InviteViewModel.ShowLoading = true;
    }

    public void CloseShareWindowLoading()
    {
        _viewModel.InviteViewModel.ShowLoading = false;
    }

    public void CloseShareWindow()
    {
        _inviteWindow?.Close();
        // Clearing the field makes the next ShowShareWindow build a new invite window.
        _inviteWindow = null;
    }

    public void ShowSettingWindow(bool? showShareAfterClose = null)
    {
        // Not cached: each call opens another settings window, and showShareAfterClose is passed
        // through unchanged, null by default.
        Window settingWindow = new IwbLiveSettingWindow(_viewModel.DeviceViewModel, showShareAfterClose)
        {
            Owner = _mainWindow
        };
        settingWindow.Show();
    }

    public void ShowConfirmQuitWindow()
    {
        // Without an open main window there is nothing to confirm, so the call does nothing.
        if (_mainWindow is null || _mainWindow.IsClosed)
        {
            return;
        }
        if (_exitLiveWindow is null || _exitLiveWindow.IsClosed)
        {
            _exitLiveWindow = new GeneralHintIwbLiveWindow(
                "确认要结束直播？",
                new()
                {
                    Content = "结束直播",
                    Command = UICommands.EndCourse,
                    Foreground = BrushType.RedInteractionBackground,
                },
                new()
                {
                    Content = "取消",
                    Foreground = BrushType.BlueInteractionBackground,
                })
            {
                Owner = _mainWindow,
                IsCloseButtonVisible = true,
            };
        }
        _exitLiveWindow.Show();
        // Full-screen mode is applied after Show on every call, including when an existing window
        // is reused.
        _exitLiveWindow.SetFullScreenMode(true);
    }

    public void ShowLiveFailedWindow(string message, string detail)
    {
        // Posted asynchronously to the UI thread, so it can be called from any thread; it returns
        // before the window appears and shows nothing if there is no current Application.
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            GeneralHintIwbLiveWindow window = new(message, new()
            {
                Command = UICommands.RetryStartLive,
                Content = "重试"
            }, new()
            {
                Command = UICommands.CloseLiveRoom,
                Content = "退出教室",
                Foreground = BrushType.BlueInteractionBackground
            })
            {
                Owner = _mainWindow,
                TipText = detail,
            };
            window.Show();
        });
    }

    public void ShowInfoWindow(string info)
    {
        if (_infoWindow == null || _infoWindow.IsClosed)
        {
            // A new window takes the text in its constructor, while an open one is updated in
            // place, so repeated calls never stack info windows.
            _infoWindow = new(info)
            {
                Owner = _mainWindow,
            };
        }
        else
        {
            _infoWindow.UpdateInfo(info);
        }
        _infoWindow.Show();
    }

    public void ShowCourseEndWindow(string message)
    {
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            // A single-button notice with no Owner, posted to the UI thread like the failure
            // window.
            new GeneralHintIwbLiveWindow(message,
                new()
                {
                    Command = UICommands.CloseLiveRoom,
                })
            .Show();
        });
    }

    public void ShowStudentListWindow()
    {
        if (_studentListWindow is null || _studentListWindow.IsClosed)
        {
            _studentListWindow = new IwbLiveStudentListWindow(_viewModel.StudentList)
            {
                Owner = _mainWindow,
            };
        }
        _studentListWindow.Show();
    }

    public void ShowChatWindow()
    {
        if (_chatWindow is null || _chatWindow.IsClosed)
        {
            _chatWindow = new IwbChatWindow(_viewModel.ChatViewModel)
            {
                Owner = _mainWindow,
            };
        }
        _chatWindow.Show();
    }

    public void ShowKickStudentConfirmWindow(StudentViewModel student)
    {
        string name = student.Name ?? string.Empty;
        // Long names are cut to 10 characters plus an ellipsis: a 12-character name shows its
        // first 10 characters and the ellipsis, a 10-character name passes unchanged, and a null
        // name becomes empty.
        if (name.Length > 10)
        {
            name = name[..10] + "…";
        }
        new GeneralHintIwbLiveWindow(
            $"确认要将 {name} 移出教室？",
            new()
            {
                Content = "取消",
                Foreground = BrushType.BlueInteractionBackground,
            },
            new()
            {
                Content = "移出教室",
                Command = UICommands.KickStudentOut,
                CommandParameter = student,
                Foreground = BrushType.RedInteractionBackground,
            })
        {
            Owner = _mainWindow,
            TipText = "移出后学生不能再进入本节课",
        }
        .Show();
    }

    public void ShowAnswerSheetWindow()
    {
        if (_answerSheetWindow is null || _answerSheetWindow.IsClosed)
        {
            _answerSheetWindow = new IwbAnswerSheetWindow(_viewModel.AnswerSheet)
            {
                Owner = _mainWindow,
            };
        }
        _answerSheetWindow.Show();
    }

    public void UpdateActivityViewVisibility()
    {
        // Does nothing before the main window exists; launcher, progress and result visibility are
        // refreshed in that order.
        _activityViewManager?.UpdateLauncherVisibility();
        _activityViewManager?.UpdateProgressVisibility();
        _activityViewManager?.UpdateResultVisibility();
    }
}
