/*
 * Drives the teacher's live-room windows from one shared view model, with the full-screen main
 * window as the owner of every secondary window. ShowMainWindow must run first, because it builds
 * the main window together with the activity manager and the interaction provider that later calls
 * depend on. Secondary windows are kept in fields, reused while open and rebuilt once closed.
 * UpdateLiveArea turns a layout into a capture rectangle, which it publishes both to
 * TransformationService and, in screen coordinates, to GlobalInformation. The share-mode methods
 * switch view-model visibility flags and ask for a new layout through UICommands.
 */
using System.Windows;
using Cvte.Windows.Shell;
using HybridClass.Models;
using HybridClass.Shell.LiveBase;
using HybridClass.UI;
using HybridClass.UI.General;
using HybridClass.UI.Helper;
using HybridClass.UI.Share;

namespace HybridClass.Shell.HybridLive
{
    public class HybridLiveViewProvider : ILiveViewProvider
    {
        /// <summary>
        /// Reused while open; ShowInfoWindow only replaces its text instead of opening a second
        /// info window.
        /// </summary>
        private InfoWindow _infoWindow;
        private InviteWindow _inviteWindow;
        private HybridLiveWindow _mainWindow;

        private HybridChatWindow _chatWindow;
        private StudentListWindow _studentListWindow;
        private HybridLiveSettingWindow _settingWindow;
        private HybridAnswerSheetWindow _answerSheetWindow;
        /// <summary>
        /// Created together with the main window, so it stays null until ShowMainWindow has run and
        /// the null-conditional calls below do nothing before then.
        /// </summary>
        private ActivityViewManager _activityViewManager;

        private readonly HybridLiveViewModel _viewModel;

        public HybridLiveViewProvider(HybridLiveViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Holds the same object as InteractionView, typed concretely so this class can call the
        /// layout and camera-reset methods.
        /// </summary>
        public HybridLiveInteractionViewProvider InteractionViewInstance { get; private set; }

        public IInteractionViewProvider InteractionView { get; private set; }

        public void ShowMainWindow()
        {
            // A main window that is still open is only shown again; the activity manager,
            // interaction provider and state handler are built just once per window instance.
            if (_mainWindow is { IsClosed: false })
            {
                _mainWindow.Show();
                return;
            }

            _mainWindow = new HybridLiveWindow(_viewModel);
            _activityViewManager = new ActivityViewManager(_viewModel, _mainWindow);
            InteractionViewInstance = new HybridLiveInteractionViewProvider(_mainWindow);
            InteractionView = InteractionViewInstance;

            _mainWindow.Show();
            FullScreenHelper.StartFullScreen(_mainWindow);
            Application.Current.MainWindow = _mainWindow;

            // Whenever the window leaves the maximized state, for example after being minimized or
            // restored, the maximize command runs to bring the live room back.
            _mainWindow.StateChanged += (sender, args) =>
            {
                if (_mainWindow.WindowState != WindowState.Maximized)
                {
                    UICommands.MaximizeLiveRoom?.Execute(null);
                }
            };
        }

        public void ExcludedLiveWindowShare(bool isExcludedLiveWindowShare)
        {
            // Does nothing before the main window exists, so the exclusion flag set earlier is not
            // remembered for a later window.
            if (_mainWindow != null)
            {
                _mainWindow.IsExcludedShare = isExcludedLiveWindowShare;
            }
        }

        public void ShowLoading(string text)
        {
            _viewModel.StartupLoadingContent = text;
            _viewModel.IsStartupLoadingVisible = true;
        }

        public void CloseLoading()
        {
            _viewModel.IsStartupLoadingVisible = false;
        }

        public void ShowInfoWindow(string info)
        {
            // A new window is created only when none exists or the previous one was closed;
            // otherwise the open window is updated in place.
            if (_infoWindow == null || _infoWindow.IsClosed)
            {
                _infoWindow = new InfoWindow(info)
                {
                    Owner = _mainWindow
                };
            }
            else
            {
                _infoWindow.UpdateInfo(info);
            }

            _infoWindow.Show();
        }

        public void ShowShareWindow()
        {
            // The student list is hidden rather than closed while the invite window is up, so
            // InviteWindowOnClosed can show it again unchanged.
            if (_studentListWindow is { IsClosed: false })
            {
                _studentListWindow?.Hide();
            }

            if (_inviteWindow == null || _inviteWindow.IsClosed)
            {
                _inviteWindow = new InviteWindow(_viewModel.InviteViewModel,
                    GlobalInformation.CommandOptions.HasAdClass)
                {
                    Owner = _mainWindow
                };
                // The handler clears the field when the window closes, so the next ShowShareWindow
                // always builds a fresh invite window.
                _inviteWindow.Closed += InviteWindowOnClosed;
            }

            _inviteWindow.Show();
        }

        private void InviteWindowOnClosed(object sender, System.EventArgs e)
        {
            if (_inviteWindow != null)
            {
                // Unsubscribing before dropping the reference keeps the closed window from holding
                // this provider through its event.
                _inviteWindow.Closed -= InviteWindowOnClosed;
                _inviteWindow = null;
            }

            // Restores the student list only if it was still open, i.e. hidden by ShowShareWindow
            // rather than closed.
            if (_studentListWindow is { IsClosed: false })
            {
                _studentListWindow?.Show();
            }
        }

        public void ShowShareWindowLoading()
        {
            // Only toggles the view-model flag; it has no effect on whether the invite window is
            // open.
            _viewModel.InviteViewModel.ShowLoading = true;
        }

        public void CloseShareWindowLoading()
        {
            _viewModel.InviteViewModel.ShowLoading = false;
        }

        public void CloseShareWindow()
        {
            if (_inviteWindow is { IsClosed: false })
            {
                _inviteWindow.Close();
            }
        }

        public void ShowSettingWindow(bool? showShareAfterClose = null)
        {
            if (_settingWindow == null || _settingWindow.IsClosed)
            {
                _settingWindow = new HybridLiveSettingWindow(_viewModel.DeviceViewModel)
                {
                    Owner = _mainWindow
                };
            }

            _settingWindow.Show();
        }

        public void ShowStudentListWindow()
        {
            if (_studentListWindow == null || _studentListWindow.IsClosed)
            {
                _studentListWindow = new StudentListWindow(_viewModel)
                {
                    Owner = _mainWindow
                };
            }

            _studentListWindow.Show();
        }

        public void CloseStudentListWindow()
        {
            if (_studentListWindow is { IsClosed: false })
            {
                _studentListWindow.Close();
            }
        }

        public void UpdateLiveArea(LiveRoomLayoutType liveRoomLayoutType)
        {
            // The layout is stored before the area is computed, so the service's type and area are
            // updated one after the other within this call.
            TransformationService.LayoutType = liveRoomLayoutType;
            // A layout outside the three cases below leaves this empty rectangle as the published
            // area.
            var transformationArea = new CaptureRect();

            // Topmost is cleared first so that only the FullScreen layout ends with the main
            // window above others.
            _mainWindow.Topmost = false;
            switch (liveRoomLayoutType)
            {
                case LiveRoomLayoutType.FullScreen:
                    transformationArea = ScreenCaptureAreaHelper.GetCaptureRect(_mainWindow);
                    _mainWindow.Topmost = true;
                    break;
                case LiveRoomLayoutType.SidebarShow:
                    _viewModel.IsSidebarAreaVisible = true;
                    // The sidebar flag is set before the rectangle is taken, with extra arguments
                    // beyond SidebarHidden's for the visible sidebar.
                    transformationArea = ScreenCaptureAreaHelper.GetCaptureRect(_mainWindow, 0, 30, 255);
                    break;
                case LiveRoomLayoutType.SidebarHidden:
                    _viewModel.IsSidebarAreaVisible = false;
                    transformationArea = ScreenCaptureAreaHelper.GetCaptureRect(_mainWindow, 0, 30);
                    break;
            }

            TransformationService.TransformationArea = transformationArea;

            // The same rectangle is converted against the main window into screen coordinates for
            // the global capture setting.
            GlobalInformation.CaptureRect = ScreenCaptureAreaHelper.ToScreenCaptureRect(_mainWindow, transformationArea);

            // Run last so the interaction view can fit its margins to the newly set area.
            InteractionViewInstance?.CorrectMoveMargin();
        }


        /// <summary>
        /// 进入共享模式
        /// </summary>
        public void EnterShareScreenMode()
        {
            // The main window is excluded from sharing before the live room is hidden and the
            // full-screen layout is requested.
            ExcludedLiveWindowShare(true);
            _viewModel.IsLiveRoomVisible = false;
            _viewModel.IsScreenControlVisible = true;
            UICommands.UpdateTransformationArea?.Execute(LiveRoomLayoutType.FullScreen);

            // Camera render windows are rebuilt for the full-screen layout to match the area just
            // requested.
            InteractionViewInstance?.ResetAllCameraRenderWindow(LiveRoomLayoutType.FullScreen);
        }

        /// <summary>
        /// 退出共享模式
        /// </summary>
        public void ExitShareScreenMode()
        {
            _viewModel.IsLiveRoomVisible = true;
            _viewModel.IsScreenControlVisible = false;
            // Student list and chat are closed, not hidden, so their next Show call creates new
            // windows.
            CloseStudentListWindow();
            CloseChatWindow();

            // The layout is chosen from the sidebar flag that UpdateLiveArea last set, which keeps
            // the sidebar as it was before sharing.
            var liveRoomLayoutType = _viewModel.IsSidebarAreaVisible
                ? LiveRoomLayoutType.SidebarShow
                : LiveRoomLayoutType.SidebarHidden;

            UICommands.UpdateTransformationArea?.Execute(liveRoomLayoutType);
            InteractionViewInstance?.ResetAllCameraRenderWindow(liveRoomLayoutType);

            // Exclusion is lifted only after the live room is visible and its layout restored.
            ExcludedLiveWindowShare(false);
        }

        /// <summary>
        /// 显示直播失败窗口
        /// </summary>
        public void ShowLiveFailedWindow(string message, string detail)
        {
            // Queued on the UI dispatcher so callers off the UI thread can use it; if
            // Application.Current is null, nothing is shown.
            Application.Current?.Dispatcher.InvokeAsync(() =>
            {
                // Offers retry or leaving the room; the detail text goes below the message as the
                // tip.
                var generalHintWindow = new GeneralHintHybridLiveWindow(
                    message,
                    new ButtonInfo
                    {
                        Command = UICommands.RetryStartLive,
                        Content = "重试"
                    },
                    new ButtonInfo
                    {
                        Command = UICommands.CloseLiveRoom,
                        Content = "退出教室",
                        Foreground = BrushType.SecondaryColor
                    })
                {
                    Owner = _mainWindow
                };

                generalHintWindow.TipText = detail;

                generalHintWindow.Show();
            });
        }

        public void ShowCourseEndWindow(string message)
        {
            Application.Current?.Dispatcher.InvokeAsync(() =>
            {
                // Unlike the other prompts, this one sets no owner, and its single button closes
                // the live room.
                var generalHintWindow = new GeneralHintHybridLiveWindow(message, new ButtonInfo
                {
                    Command = UICommands.CloseLiveRoom
                });

                generalHintWindow.Show();
            });
        }


        public void ShowChatWindow()
        {
            if (_chatWindow == null || _chatWindow.IsClosed)
            {
                _chatWindow = new HybridChatWindow(_viewModel.ChatViewModel)
                {
                    Owner = _mainWindow
                };
            }

            _chatWindow.Show();
        }

        public void CloseChatWindow()
        {
            if (_chatWindow is { IsClosed: false })
            {
                _chatWindow.Close();
            }
        }

        public void ShowKickStudentConfirmWindow(StudentViewModel student)
        {
            // A null name is treated as empty; a name over 10 characters keeps its first 10 plus
            // an ellipsis, so a 12-character name shows 11 characters.
            var realName = student.Name ?? string.Empty;
            if (realName.Length > 10)
            {
                realName = realName[..10] + "…";
            }

            var generalHintWindow = new GeneralHintHybridLiveWindow(
                $"确认要将 {realName} 移出教室？",
                new ButtonInfo
                {
                    Content = "取消",
                    Foreground = BrushType.TertiaryColor
                },
                new ButtonInfo
                {
                    Content = "移出教室",
                    Command = UICommands.KickStudentOut,
                    CommandParameter = student,
                    Foreground = BrushType.Red
                })
            {
                Owner = _mainWindow,
                TipText = "移出后学生不能再进入本节课"
            };

            generalHintWindow.Show();
        }

        /// <summary>
        /// 显示答题卡窗口
        /// </summary>
        public void ShowAnswerSheetWindow()
        {
            if (_answerSheetWindow == null || _answerSheetWindow.IsClosed)
            {
                _answerSheetWindow = new HybridAnswerSheetWindow(_viewModel.AnswerSheet)
                {
                    Owner = _mainWindow
                };
            }

            _answerSheetWindow.Show();
        }

        public void ShowConfirmQuitWindow()
        {
            // Returns when there is no main window or it has already closed, so no end-course
            // prompt appears without a live room.
            if (_mainWindow is not { IsClosed: false })
            {
                return;
            }

            var generalHintWindow =
                new GeneralHintHybridLiveWindow("确认要结束课堂吗？",
                    new ButtonInfo
                    {
                        Command = UICommands.EndCourse, Content = "结束", Foreground = BrushType.Red
                    },
                    new ButtonInfo
                    {
                        Content = "取消"
                    })
                {
                    Owner = _mainWindow, TipText = "结束后无法再进入本课堂的教室", Title = "结束课堂",
                    IsCloseButtonVisible = true
                };

            generalHintWindow.Show();
        }


        public void UpdateActivityViewVisibility()
        {
            // All three visibility updates are skipped together while the activity manager has not
            // yet been created.
            _activityViewManager?.UpdateLauncherVisibility();
            _activityViewManager?.UpdateProgressVisibility();
            _activityViewManager?.UpdateResultVisibility();
        }
    }
}
