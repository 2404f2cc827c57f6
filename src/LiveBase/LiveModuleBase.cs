/*
 * Runs a teacher's live classroom session, from joining the class to closing the app. StartLive
 * fetches the live arguments from the web service, applies the forbidden actions and course
 * timing, joins the IM room, then starts pushing through the live provider. After a successful
 * push it loads online students, current mic users, chat history and quick replies. IM and
 * live-provider events, plus the UI commands wired in the constructor, all update one shared
 * LiveViewModel and open windows through the view provider, mostly by queuing work on the WPF
 * dispatcher. LiveProvider stays null until InitLiveProvider assigns it, so the handlers that
 * dereference it with `!` must only run after the push has started.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Cvte.ComponentModel;
using Cvte.Windows.Input;
using HybridClass.Core.IM;
using HybridClass.Core.IM.General;
using HybridClass.Core.Live;
using HybridClass.Models;
using HybridClass.Models.EventArgs;
using HybridClass.Models.Interfaces;
using HybridClass.Models.Utils;
using HybridClass.Shell.IPCServer;
using HybridClass.UI;
using HybridClass.UI.Invite;
using HybridClass.UI.Medal;
using Newtonsoft.Json;
using AudioDeviceType = HybridClass.Models.AudioDeviceType;

namespace HybridClass.Shell.LiveBase;

/// <summary>
/// Derived modules must supply EndCourseSucceed, which runs only after the server accepts the
/// end-course request. They may also override the two start-live hooks.
/// </summary>
internal abstract class LiveModuleBase
{
    /// <summary>
    /// Root view model that every handler writes to. Writes from event callbacks are queued on the
    /// dispatcher rather than done inline.
    /// </summary>
    private readonly LiveViewModel            _viewModel;
    /// <summary>
    /// Opens and closes every window this module uses: loading overlays, failure and course-end
    /// windows, info toasts, share, settings and interaction views.
    /// </summary>
    private readonly ILiveViewProvider        _viewProvider;
    /// <summary>
    /// Page size for the online-member query. For example, 450 students are fetched as pages 0, 1
    /// and 2 of 200, 200 and 50.
    /// </summary>
    private const    int                      PageSize = 200;
    /// <summary>
    /// Shared by OnSendMedal and OnSendMedals, so only one medal request, single or batch, is in
    /// flight at a time. It is cleared 300 ms after the response arrives.
    /// </summary>
    private          bool                     _isSendingMedal = false;

    /// <summary>
    /// Builds the web service with HandleResponse as its response callback, then wires the UI
    /// commands. Commands therefore exist before StartLive has run.
    /// </summary>
    protected LiveModuleBase(LiveViewModel viewModel, ILiveViewProvider viewProvider)
    {
        _viewModel    = viewModel;
        _viewProvider = viewProvider;
        // ReSharper disable once VirtualMemberCallInConstructor
        LiveWebService = new Core.WebService.LiveWebService(HandleResponse);
        // Assigns every UICommands entry and registers the stage-timeout action with
        // InteractionManager.
        InitializeUICommands();
    }

    /// <summary>
    /// Set once in the constructor. Each request made through it passes its response to
    /// HandleResponse.
    /// </summary>
    protected ILiveWebService   LiveWebService { get; }
    /// <summary>
    /// Assigned by InitLiveProvider from the live factory. It stays null until the first push
    /// attempt reaches that point.
    /// </summary>
    protected ILiveProvider?    LiveProvider   { get; set; }
    /// <summary>
    /// The null-forgiving initializer only silences the nullable check. The real value comes from
    /// InitIM.
    /// </summary>
    protected IInstantMessaging ImProvider     { get; set; } = null!;
    /// <summary>
    /// Read on each access, so it always equals the live id that StartLive passes to
    /// GetLiveArgumentAsync.
    /// </summary>
    protected string            CourseUid      => GlobalInformation.CommandOptions.LiveId;

    /// <summary>
    /// Writes the device-test level, which is kept apart from the live levels in
    /// CurrentMicrophonePeek and CurrentSpeakerPeek. When Application.Current is null the update is
    /// dropped.
    /// </summary>
    protected void UpdateAudioDeviceTestPeek(AudioDeviceType deviceType, double peek)
    {
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            // Any device type other than Microphone or Speaker matches no case, so nothing
            // changes.
            switch (deviceType)
            {
                case AudioDeviceType.Microphone:
                    _viewModel.DeviceViewModel.CurrentMicrophoneTestPeek = peek;
                    break;
                case AudioDeviceType.Speaker:
                    _viewModel.DeviceViewModel.CurrentSpeakerTestPeek = peek;
                    break;
            }
        });
    }

    /// <summary>
    /// Only the muted flag affects state, and only for the microphone. The speaker and unknown
    /// cases do nothing.
    /// </summary>
    protected void UpdateAudioDeviceVolume(AudioDeviceType deviceType, uint volume, bool? muted)
    {
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            switch (deviceType)
            {
                case AudioDeviceType.Microphone:
                    // A Disconnected microphone keeps that state even when a mute value arrives.
                    // For example, muted=true turns On into Muted, while Disconnected stays
                    // Disconnected.
                    if (muted.HasValue && _viewModel.DeviceViewModel.CurrentMicrophoneState != MicrophoneState.Disconnected)
                    {
                        _viewModel.DeviceViewModel.CurrentMicrophoneState = muted.Value ? MicrophoneState.Muted : MicrophoneState.On;
                    }
                    break;
                case AudioDeviceType.Speaker:
                    break;
                case AudioDeviceType.Unknown:
                default:
                    break;
            }
        });
    }

    /// <summary>
    /// Logs success with the description alone, or failure with the server error code and message
    /// appended.
    /// </summary>
    protected void LogResponse(string description, IResponse<object> response)
    {
        if (response.Success)
        {
            Log.Message($"{description} 成功");
        }
        else
        {
            Log.Error($"{description} 失败 {response.ErrorCode} {response.Message}");
        }
    }

    /// <summary>
    /// Runs after the loading overlay is shown and before the live arguments are requested. An
    /// override that skips the base call also skips the display-info notification.
    /// </summary>
    protected virtual void OnBeforeStartLive()
    {
        // The notification is started but not awaited, so StartLive goes on at once.
        ServerProxy.Instance.NotifyNeedUpdateDisplayInfo().ConfigureAwait(false);
    }

    /// <summary>
    /// Called only after both the IM join and the push start succeed, right after
    /// OnStartPushSuccessed has queued its UI work.
    /// </summary>
    protected virtual void OnAfterStartLive()
    {
    }

    /// <summary>
    /// Also bound to the RetryStartLive command, so it can run several times. InitIM and
    /// InitLiveProvider detach their handlers before re-attaching them, so a retry does not attach
    /// a second copy.
    /// </summary>
    public async Task StartLive()
    {
        // The main window opens first. The loading overlay below then covers it while setup runs.
        _viewProvider.ShowMainWindow();
        // 预启动到完全启动之间会有几秒的空窗期，用全屏 loading 填补
        if (!DebuggingProperties.IsDebug)
        {
            // Waits for the server proxy to close its pre-start loading screen, but never more
            // than 10 seconds. WhenAny's result is not inspected, so a timeout and a normal close
            // continue the same way.
            await Task.WhenAny(ServerProxy.Instance.NotifyCloseFakeLoading(), Task.Delay(10 * 1000));
        }

        _viewProvider.ShowLoading("正在开启直播...");
        OnBeforeStartLive();
        // Every later setup step depends on this response: teacher info, forbidden actions,
        // timestamps, IM info and push info.
        IResponse<LiveArgument?> response = await LiveWebService.GetLiveArgumentAsync(GlobalInformation.CommandOptions.LiveId);
        // A failed response or a null payload both end the start here, after the loading overlay
        // is closed.
        if (!response.Success || response.Data == null)
        {
            Log.Error($"GetLiveArgumentAsync Failed. {response.ErrorCode} {response.Message}");
            _viewProvider.CloseLoading();
            // Error 40104 shows the course-end window instead of the failure window and stops the
            // start.
            if (response.ErrorCode == 40104)
            {
                _viewProvider.ShowCourseEndWindow("课堂已结束");
                return;
            }

            // Three known codes get fixed texts and any other code falls back to the server
            // message. For example, code 4101 shows the mapped text followed by "(4101)".
            string message = response.ErrorCode switch
            {
                4001  => "用户登录信息已失效",
                4101  => "教室不存在",
                40101 => "已在其他设备开启直播",
                _     => response.Message,
            };

            _viewProvider.ShowLiveFailedWindow("进入教室失败", $"{message} ({response.ErrorCode})");
            return;
        }

        // Stored globally, so OnSendChatMessage can put the teacher's name on locally echoed
        // messages.
        GlobalInformation.TeacherName = response.Data.TeacherInfo.Name;
        // Only two forbidden-action types are acted on. Others are ignored and leave stage and
        // chat enabled.
        foreach (ForbiddenAction forbiddenAction in response.Data.ForbiddenActions)
        {
            switch (forbiddenAction.Type)
            {
                // Turns off up-stage for the whole session before any student can apply.
                case Models.ForbiddenActionType.DisableStage:
                    _viewModel.UpStageViewModel.EnabledUpStage = false;
                    break;
                // Starts the session with chat muted for everyone. OnStudentChatSwitch then
                // refuses per-student changes.
                case Models.ForbiddenActionType.DisableSendMessage:
                    _viewModel.ChatViewModel.IsMuted           = true;
                    break;
            }
        }

        // ServerTime is divided by 1000, while ActualStartTimestamp is used as is, so the first is
        // taken as milliseconds and the second as seconds. For example, ServerTime 5,400,000 and
        // start 3,600 give an elapsed LiveTime of 1,800 s, which is 30 minutes.
        var serverTime = response.Data.ServerTime / 1000;
        var courseTime = response.Data.ActualStartTimestamp;
        // If the server time is not later than the start, LiveTime is left as it was.
        if (serverTime > courseTime)
        {
            _viewModel.StatisticInfo.LiveTime = TimeSpan.FromSeconds(serverTime - courseTime);
        }

        // Force-end time is the scheduled length plus ForceEndCourseAheadOfTime minutes. For
        // example, a start of 0 and an end of 3,600 s with a value of 10 gives 70 minutes.
        LiveTimeManager.ShowForceEndCourseTime = TimeSpan.FromSeconds(response.Data.EndTimestamp - response.Data.StartTimestamp)
                                                         .Add(TimeSpan.FromMinutes(LiveTimeManager.ForceEndCourseAheadOfTime));
        _viewModel.CourseName = response.Data.CourseName;
        // The IM join must succeed before pushing starts. On failure the error HResult appears in
        // the failure window and the push is never attempted.
        try
        {
            await InitIM(response.Data.ImInfo);
        }
        catch (Exception e)
        {
            Log.Error("加入即时通讯房间失败", e);
            OnStartPushFailed("加入即时通讯房间失败", e.HResult);
            return;
        }

        // InitLiveProvider catches its own exceptions and has already shown the failure window
        // when it returns false, so no else branch is needed.
        if (await InitLiveProvider(response.Data.LiveInfo))
        {
            OnStartPushSuccessed();
            OnAfterStartLive();
        }
    }

    /// <summary>
    /// Gets the factory's shared IM instance, so a retry gets the same object. Each handler is
    /// removed before it is added, which keeps exactly one subscription per event. Exceptions from
    /// the join reach StartLive's catch.
    /// </summary>
    public async Task InitIM(ImInfo imInfo)
    {
        ImProvider                    =  ImServiceFactory.GetIMShareInstance(imInfo);
        // 重试时是同一个实例，先注销再重新注册事件
        ImProvider.Disconnected       -= ImProviderOnDisconnected;
        ImProvider.Disconnected       += ImProviderOnDisconnected;
        ImProvider.OnMicroApply       -= ImProviderOnOnMicroApply;
        ImProvider.OnMicroApply       += ImProviderOnOnMicroApply;
        ImProvider.OnMicroResult      -= ImProviderOnOnMicroResult;
        ImProvider.OnMicroResult      += ImProviderOnOnMicroResult;
        ImProvider.OnRoomNotify       -= ImProviderOnOnRoomNotify;
        ImProvider.OnRoomNotify       += ImProviderOnOnRoomNotify;
        ImProvider.OnAccountKick      -= ImProviderOnOnAccountKick;
        ImProvider.OnAccountKick      += ImProviderOnOnAccountKick;
        ImProvider.OnReceiveRoomMessage -= ImProviderOnReceiveRoomMessage;
        ImProvider.OnReceiveRoomMessage += ImProviderOnReceiveRoomMessage;
        ImProvider.OnReceiveRoomCommand -= ImProviderOnOnReceiveRoomCommand;
        ImProvider.OnReceiveRoomCommand += ImProviderOnOnReceiveRoomCommand;
        // Joins as the current user with the room parameter from the live arguments.
        await ImProvider.JoinRoomAsync(GlobalInformation.CommandOptions.UserId, imInfo.Param);
    }

    /// <summary>
    /// An unexpected IM disconnect is reported and shown as a live failure. This handler does not
    /// try to reconnect.
    /// </summary>
    private void ImProviderOnDisconnected(object? sender, EventArgs e)
    {
        Collections.ReportException("IM", "即时通讯模块异常断开", "Velsatec", "Disconnected");
        _viewProvider.ShowLiveFailedWindow("直播异常", "即时通讯模块异常断开");
    }

    /// <summary>
    /// The teacher's own messages are skipped because OnSendChatMessage already adds them locally
    /// once the server accepts them. Without this check each sent message would appear twice.
    /// </summary>
    private void ImProviderOnReceiveRoomMessage(object? sender, RoomMessageEventArgs e)
    {
        if (e.ChatMessage.IsCurrentUser)
        {
            return;
        }

        Log.Message("收到房间消息 " + e.ChatMessage.Message);
        // Adding through the dispatcher keeps every ChatMessages write on the UI thread.
        Application.Current.Dispatcher.InvokeAsync(() => { _viewModel.ChatViewModel.ChatMessages.Add(e.ChatMessage); });
    }

    /// <summary>
    /// Commands arrive as a JSON envelope with an Action string and a Content payload. Only three
    /// actions are handled; any other action is logged and then ignored.
    /// </summary>
    private void ImProviderOnOnReceiveRoomCommand(object? sender, RoomCommandEventArgs e)
    {
        Log.Message("收到房间信令消息 " + e.Command);
        var imMessageFormat = JsonConvert.DeserializeObject<ImMessageFormat>(e.Command);
        // A payload that deserializes to null is reported with its raw text and then dropped.
        if (imMessageFormat == null)
        {
            Collections.ReportException("IM", "收到不认识的IM房间信令", "RoomCommand", "");
            Log.Error("收到不认识的IM房间信令 " + e.Command);
            return;
        }

        // Content is turned back into text, so each action handler can deserialize it into its own
        // type. This also matches the string-encoded content that OnMuteRemoteAudio sends.
        var content = imMessageFormat.Content.ToString()!;
        switch (imMessageFormat.Action)
        {
            case "studentEnter":
                OnStudentEnter(content);
                break;
            // Pushing stops at once; the window decision happens later on the UI thread.
            case "courseEnd":
                Collections.ReportFlowInfo("CourseEnd", "收到课堂结束通知", "");
                LiveProvider?.StopPushAsync();
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // If the teacher started the end-course flow, OnEndCourse has set this flag
                    // and will show its own result. The IM notice then does not open a second
                    // window.
                    if (_viewModel.EndCourseViewModel.IsRequestEndCourse)
                    {
                        return;
                    }

                    _viewProvider.InteractionView?.CloseAllInteractiveWindow();
                    _viewProvider.ShowCourseEndWindow("课堂已结束");
                });
                break;
            case "questionAnswer":
                OnQuestionAnswer(content);
                break;
        }
    }

    /// <summary>
    /// Another login took over this account. The handler stops the push, closes the interaction
    /// windows, shows the end window and leaves the IM room.
    /// </summary>
    private void ImProviderOnOnAccountKick(object? sender, string reason)
    {
        Collections.ReportFlowInfo("AccountKick", "收到账号被踢通知", reason);
        Log.Message("[IM] 收到账号被踢通知 " + reason);
        LiveProvider?.StopPushAsync();
        Application.Current.Dispatcher.InvokeAsync(() => { _viewProvider.InteractionView?.CloseAllInteractiveWindow(); });
        _viewProvider.ShowCourseEndWindow("已在其他设备开启直播，当前直播已停止");
        ImProvider.ExitRoom();
    }

    /// <summary>
    /// Adds the entering student to the list. A payload that does not deserialize is reported with
    /// its raw JSON.
    /// </summary>
    private void OnStudentEnter(string json)
    {
        OnlineStudent? student = JsonConvert.DeserializeObject<OnlineStudent>(json);
        if (student == null)
        {
            Collections.ReportException("IM", "收到异常的 StudentEnter 的IM房间信令 " + json, "StudentEnter", "");
            Log.Error("OnStudentEnter Deserialize Error! " + json);
            return;
        }

        _viewModel.StudentList.AddStudent(student);
    }

    /// <summary>
    /// Counts a student's answer toward whichever running question has the matching uid. The
    /// activity is checked before the answer sheet.
    /// </summary>
    private void OnQuestionAnswer(string json)
    {
        AnswerNotifyInfo? answerInfo = JsonConvert.DeserializeObject<AnswerNotifyInfo>(json);
        // Both the question uid and the student id are required. A null payload also fails this
        // check through the null-conditional.
        if (answerInfo?.QuestionUid == null || answerInfo?.StudentId == null)
        {
            Collections.ReportException("IM", "收到异常的 QuestionAnswer 的IM房间信令 " + json, "QuestionAnswer", "");
            Log.Error("QuestionAnswer Deserialize Error! " + json);
            return;
        }

        Application.Current.Dispatcher.InvokeAsync(() =>
                                                    {
                                                        StudentAnswerProgressViewModel? model = null;
                                                        if (_viewModel.Activity.QuestionUid == answerInfo.QuestionUid)
                                                        {
                                                            model = _viewModel.Activity.Progress;
                                                        }
                                                        else if (_viewModel.AnswerSheet.QuestionUid == answerInfo.QuestionUid)
                                                        {
                                                            model = _viewModel.AnswerSheet.Progress;
                                                        }

                                                        // Unmatched questions and repeat answers are
                                                        // ignored, so CompletedCount stays the number of
                                                        // distinct students. For example, two answers from
                                                        // one student count as one.
                                                        if (model == null || model.CompletedStudents.Contains(answerInfo.StudentId))
                                                        {
                                                            return;
                                                        }

                                                        model.CompletedStudents.Add(answerInfo.StudentId);
                                                        model.CompletedCount++;
                                                    });
    }

    /// <summary>
    /// Join and exit come from the IM room itself. Exit also cleans up any stage or mic state the
    /// student held.
    /// </summary>
    private void ImProviderOnOnRoomNotify(object? sender, RoomNotifyEventArgs e)
    {
        if (e.NotifyType == RoomNotifyType.Join)
        {
            _viewModel.StudentList.StudentOnLine(e.Uid);
        }

        if (e.NotifyType == RoomNotifyType.Exit)
        {
            _viewModel.StudentList.StudentOffLine(e.Uid);
            // The lookup happens after marking the student offline, so the entry is still in the
            // list. If the uid is unknown, student is null: HandleStudentExit returns at once and
            // the report has an empty name.
            var student = _viewModel.StudentList.Students.FirstOrDefault(x => x.Uid == e.Uid);
            HandleStudentExit(student);
            Collections.ReportFlowInfo("StudentLeaveRoom", $"学生 {student?.Name} 离开 IM 房间", e.Uid ?? "");
        }
    }

    /// <summary>
    /// A mic application is shown in the up-stage list only when the uid matches a known student.
    /// Otherwise it is reported and dropped.
    /// </summary>
    private void ImProviderOnOnMicroApply(object? sender, string uid)
    {
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var student = _viewModel.StudentList.Students.FirstOrDefault(s => s.Uid == uid);
            if (student != null)
            {
                _viewModel.UpStageViewModel.AddUpStageInfo(new UpStageInfo(student));
            }
            else
            {
                Collections.ReportException("IM", "无法从学生列表找到对应的学生信息 " + uid, "MicroApply", "");
                Log.Error("ImProviderOnOnMicroApply Failed! 无法从学生列表找到对应的学生信息");
            }
        });
    }

    /// <summary>
    /// Only failures are handled here. A successful stage-up is completed by
    /// LiveProviderOnOnUserVideoAvailable when the student's video arrives.
    /// </summary>
    private void ImProviderOnOnMicroResult(object? sender, MicroResult result)
    {
        if (result.Success) return;

        // Stops the timeout checker started by OnStage, so its error action cannot also fire for
        // this failure.
        InteractionManager.StopInteratingChecker(result.Uid);
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var student = _viewModel.StudentList.Students.FirstOrDefault(s => s.Uid == result.Uid);
            _viewModel.StudentList.StudentDownStage(result.Uid!);
            // A known student's name is padded with spaces for the message, and an unknown uid
            // gives an empty string.
            var name = student == null ? "" : " " + student.Name + " ";
            _viewProvider.ShowInfoWindow("学生" + name + "上台失败，请稍候重试");
            Collections.ReportFlowInfo("MicroResult", "学生 " + name + " 上台失败", result.Uid ?? "");
        });
    }

    /// <summary>
    /// Runs on the thread pool. It takes the factory's shared live instance, re-subscribes events,
    /// starts pushing with type-specific dynamic parameters, then sets the capture rectangle. Any
    /// exception becomes false after the failure is shown and reported.
    /// </summary>
    protected Task<bool> InitLiveProvider(LiveInfo liveInfo)
    {
        return Task.Run(async () =>
        {
            try
            {
                LiveProvider = LiveServiceFactory.GetLiveShareInstance(liveInfo);
                // Unsubscribing first keeps a retry on the same shared instance from stacking
                // duplicate handlers.
                UnregisterLiveEvent(LiveProvider);
                RegisterLiveEvent(LiveProvider);
                var dynamicParams = LiveServiceFactory.GetLiveDynamicParams(liveInfo.Type);
                await LiveProvider.StartPushAsync(liveInfo.PushParam, dynamicParams);
                // The capture rectangle is applied only after StartPushAsync completes.
                LiveProvider.UpdateScreenCaptureRect(GlobalInformation.CaptureRect);
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"启动推流失败！{liveInfo}", e);
                OnStartPushFailed("启动推流失败", e.HResult);
                Collections.ReportException("Live", $"启动推流失败 {e.HResult}", "StartPushFailed", e.StackTrace ?? "");
                return false;
            }
        });
    }

    /// <summary>
    /// Post-start work is queued on the dispatcher. The time manager starts on the thread pool
    /// without being awaited, then the loading overlay closes.
    /// </summary>
    private void OnStartPushSuccessed()
    {
        Collections.ReportFlowInfo("StartPushSuccessed", "启动推流成功", "");
        Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            Task.Run(() => LiveTimeManager.Initialize(_viewModel));
            _viewProvider.CloseLoading();
            // The online list is loaded first, after a 1000 ms delay, because
            // UpdateInteractiveStudentAsync resolves mic user ids against it. Students missing
            // from it would get no remote view.
            await UpdateOnlineStudentsAsync(1000);
            await UpdateInteractiveStudentAsync();
            // A null message id makes OnPullChatHistoryMessages treat this as the first pull, so
            // the fetched history is marked as read.
            UICommands.PullChatHistoryMessages?.Execute(null);
            await UpdateChatMessageTemplatesAsync();
        });
    }

    /// <summary>
    /// Shared by IM-join and push failures. The error code is shown in parentheses after the
    /// message.
    /// </summary>
    private void OnStartPushFailed(string message, int errorCode)
    {
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            _viewProvider.ShowLiveFailedWindow("进入教室失败", $"{message}({errorCode})");
            _viewProvider.CloseLoading();
        });
    }

    /// <summary>
    /// Only the four session events are handled here. Device-test level events are attached
    /// separately by OnStartAudioDeviceTest.
    /// </summary>
    private void RegisterLiveEvent(ILiveProvider liveProvider)
    {
        liveProvider.OnUserVideoAvailable      += LiveProviderOnOnUserVideoAvailable;
        liveProvider.AudioDevicePeekChanged    += LiveProviderOnAudioDevicePeekChanged;
        liveProvider.NetworkQualityChanged     += LiveProviderOnNetworkQualityChanged;
        liveProvider.DeviceStateChanged        += LiveProviderOnDeviceStateChanged;
    }

    /// <summary>
    /// Detaching handlers that were never attached has no effect, so this is called even on the
    /// first start.
    /// </summary>
    private void UnregisterLiveEvent(ILiveProvider liveProvider)
    {
        liveProvider.OnUserVideoAvailable      -= LiveProviderOnOnUserVideoAvailable;
        liveProvider.AudioDevicePeekChanged    -= LiveProviderOnAudioDevicePeekChanged;
        liveProvider.NetworkQualityChanged     -= LiveProviderOnNetworkQualityChanged;
        liveProvider.DeviceStateChanged        -= LiveProviderOnDeviceStateChanged;
    }

    /// <summary>
    /// Only microphone levels are shown. An empty user id means the local teacher; any other id is
    /// a student's level.
    /// </summary>
    private void LiveProviderOnAudioDevicePeekChanged(object? sender, AudioDevicePeekChangedEventArgs e)
    {
        if (e.DeviceType != AudioDeviceType.Microphone)
        {
            return;
        }

        if (string.IsNullOrEmpty(e.UserId))
        {
            UpdateTeacherAudioDevicePeek(AudioDeviceType.Microphone, e.Peek);
        }
        else
        {
            UpdateStudentMicrophonePeek(e.UserId, e.Peek);
        }
    }

    /// <summary>
    /// Video availability drives the real stage state. The recorder's stream is ignored. Available
    /// adds the user to InteractionManager. Unavailable removes the user and asks the server to
    /// stop that mic assignment.
    /// </summary>
    private void LiveProviderOnOnUserVideoAvailable(object? sender, UserVideoEventArgs e)
    {
        Log.Message($"[OnUserVideoAvailable] {e.UserId} {e.Available}");
        if (e.UserId == GlobalInformation.RecorderId)
        {
            return;
        }

        if (e.Available)
        {
            InteractionManager.AddInteractiveId(e.UserId);
        }
        else
        {
            if (!InteractionManager.RemoveInteractiveId(e.UserId))
            {
                Log.Error("[InteractionManager] 移除连麦用户失败 " + e.UserId);
            }

            // The stop request is started without awaiting its result.
            LiveWebService.StopAssignStudentMicroAsync(CourseUid, new List<string> { e.UserId });
        }

        var student = _viewModel.StudentList.Students.FirstOrDefault(x => x.Uid == e.UserId);
        // With no interaction view open, or an unknown student, only InteractionManager and the
        // server are updated, and no window changes.
        if (student == null || _viewProvider.InteractionView == null)
        {
            return;
        }

        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            if (e.Available)
            {
                StartRemoteView(student);
            }
            else
            {
                LiveProvider.StopRemoteStreamAsync(e.UserId);
                _viewProvider.InteractionView?.CloseInteractiveWindow(e.UserId);
                _viewModel.StudentList.StudentDownStage(e.UserId);
                _viewProvider.ShowInfoWindow(student.Name + " 已下台");
            }

            // The connecting flag clears on both paths, ending the pending state that OnStage set.
            student.IsInteractionConnecting = false;
        });
    }

    /// <summary>
    /// Opens or reuses the student's camera window. Its handle reaches RenderRemoteAction, which
    /// binds the remote stream. The student is then marked up-stage and an info toast is shown.
    /// </summary>
    private void StartRemoteView(StudentViewModel studentViewModel)
    {
        _viewProvider.InteractionView?
                     .GetStudentCameraRenderWindow(studentViewModel)
                     .ShowWindow(RenderRemoteAction);
        _viewModel.StudentList.StudentUpStage(studentViewModel.Uid);
        _viewProvider.ShowInfoWindow(studentViewModel.Name + " 已上台");
    }

    /// <summary>
    /// Called back by the render window with its native handle. The stream start is not awaited.
    /// </summary>
    private void RenderRemoteAction(string userId, IntPtr windowHandle)
    {
        LiveProvider.StartRemoteStreamAsync(userId, windowHandle);
    }

    /// <summary>
    /// Only the local network quality is shown.
    /// </summary>
    private void LiveProviderOnNetworkQualityChanged(object? sender, NetworkQualityChangedEventArgs e)
    {
        UpdateNetworkQuality(e.LocalNetworkQuality);
    }

    /// <summary>
    /// Goes through the UpdateDeviceInfo command, so device hot-plug events share
    /// OnUpdateDeviceInfo's list logic.
    /// </summary>
    private void LiveProviderOnDeviceStateChanged(object? sender, DeviceStateChangedEventArgs e)
    {
        UICommands.UpdateDeviceInfo?.Execute(e);
    }

    /// <summary>
    /// Sets the live (non-test) level for the teacher's own device.
    /// </summary>
    private void UpdateTeacherAudioDevicePeek(AudioDeviceType deviceType, double peek)
    {
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            switch (deviceType)
            {
                case AudioDeviceType.Microphone:
                    _viewModel.DeviceViewModel.CurrentMicrophonePeek = peek;
                    break;
                case AudioDeviceType.Speaker:
                    _viewModel.DeviceViewModel.CurrentSpeakerPeek = peek;
                    break;
            }
        });
    }

    /// <summary>
    /// A level for a uid not in the student list is ignored.
    /// </summary>
    private void UpdateStudentMicrophonePeek(string userId, double peek)
    {
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            var student = _viewModel.StudentList.Students
                                    .FirstOrDefault(s => s.Uid == userId);
            if (student != null)
            {
                student.MicrophonePeek = peek;
            }
        });
    }

    /// <summary>
    /// The value is stored for the view's network indicator.
    /// </summary>
    private void UpdateNetworkQuality(NetworkQuality networkQuality)
    {
        Application.Current?.Dispatcher.InvokeAsync(() => { _viewModel.StatisticInfo.NetworkQuality = networkQuality; });
    }

    /// <summary>更新在线学生及学生总数</summary>
    private async Task UpdateOnlineStudentsAsync(int delay = 0)
    {
        await Task.Run(async () =>
        {
            // A delay of 0 skips waiting. The caller after push start passes 1000 ms.
            if (delay != 0) await Task.Delay(delay);
            var    pageNo     = 0;
            // Post-increment makes the first request page 0 and the next one page 1.
            var    data       = await GetOnlineMemberInfoAsync(pageNo++);
            if (data != null)
            {
                await _viewModel.StudentList.UpdateStudentList(data.OnlineStudents);
                var count     = data.OnlineStudents.Count;
                var totalCount = data.TotalCount;
                while (count < totalCount)
                {
                    data = await GetOnlineMemberInfoAsync(pageNo++);
                    // A failed page ends paging and keeps the pages already merged.
                    if (data == null) break;
                    await _viewModel.StudentList.UpdateStudentList(data.OnlineStudents);
                    count      += data.OnlineStudents.Count;
                    totalCount =  data.TotalCount;
                }
            }
        });
    }

    /// <summary>
    /// Asks the server which students are already on mic and starts their remote views. A failed
    /// request is only logged.
    /// </summary>
    private async Task UpdateInteractiveStudentAsync()
    {
        await Task.Run(async () =>
        {
            IResponse<OnlineMicroList> response = await LiveWebService.GetOnlineMicroListAsync(CourseUid);
            if (!response.Success)
            {
                Log.Error($"获取当前连麦列表失败 {response.ErrorCode} {response.Message}");
                return;
            }

            if (response.Data != null && response.Data.MicroUserIds.Any())
            {
                foreach (var microUserId in response.Data.MicroUserIds)
                {
                    // Mic user ids with no matching entry in the student list are skipped.
                    var student = _viewModel.StudentList.Students.FirstOrDefault(x => x.Uid == microUserId);
                    if (student != null)
                    {
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            StartRemoteView(student);
                        });
                    }
                }
            }
        });
    }

    /// <summary>
    /// Loads quick-reply templates for the live type: 1 for interactive live, 0 otherwise. An empty
    /// or null list leaves the current quick answers as they were.
    /// </summary>
    private async Task UpdateChatMessageTemplatesAsync()
    {
        await Task.Run(async () =>
        {
            int liveType = GlobalInformation.CommandOptions.IsInteractiveLive ? 1 : 0;
            IResponse<List<QuickReply>> response = await LiveWebService.GetChatMessageTemplatesAsync(CourseUid, liveType);
            if (!response.Success)
            {
                Log.Error($"获取快捷回复消息失败 {response.ErrorCode} {response.Message}");
                return;
            }

            if (response.Data != null && response.Data.Any())
            {
                Application.Current.Dispatcher.InvokeAsync(() => { _viewModel.ChatViewModel.UpdateQuickAnswers(response.Data); });
            }
        });
    }

    /// <summary>
    /// Returns null on failure or empty data, after logging. Callers treat null as the end of
    /// paging.
    /// </summary>
    private async Task<OnlineMemberInfo?> GetOnlineMemberInfoAsync(int pageNo)
    {
        IResponse<OnlineMemberInfo?> response =
            await LiveWebService.GetOnlineMemberInfoAsync(CourseUid, pageNo, PageSize);
        if (!response.Success || response.Data == null)
        {
            Log.Error($"UpdateOnlineStudentsAsync Failed. {response.ErrorCode} {response.Message}");
            return null;
        }

        return response.Data;
    }

    /// <summary>
    /// Callback for every LiveWebService response. Error 4001 closes the loading overlay, shows an
    /// exit window and throws TokenExpireException. Any other non-zero code is reported with the
    /// request type and URL. Code 0 passes silently.
    /// </summary>
    private void HandleResponse(Core.WebService.ResponseInfo info)
    {
        // 预期 token 刷新失败
        if (info.Response.ErrorCode == 4001)
        {
            _viewProvider.CloseLoading();
            _viewProvider.ShowCourseEndWindow("直播异常退出，请重新进入教室");
            throw new TokenExpireException("token 已失效，需要退出直播间");
        }

        if (info.Response.ErrorCode != 0)
        {
            Collections.ReportException("WebRequest", "请求后台接口失败 " + info.RequestType + " " + info.RequestUrl, info.RequestType ?? "", $"{info.Response.ErrorCode}");
        }
    }

    /// <summary>
    /// Binds each UI command to its handler here. All handlers share this module's view model, view
    /// provider and providers.
    /// </summary>
    private void InitializeUICommands()
    {
        // The retry command starts StartLive without awaiting it.
        UICommands.RetryStartLive           = new DelegateCommand(() => { StartLive(); });
        UICommands.Setting                  = new DelegateCommand<bool?>(OnSetting);
        UICommands.MicrophoneClick          = new DelegateCommand(OnMicrophoneClick);
        UICommands.UpdateDeviceInfos        = new DelegateCommand(OnUpdateDeviceInfos);
        UICommands.UpdateDeviceInfo         = new DelegateCommand<DeviceStateChangedEventArgs>(OnUpdateDeviceInfo);
        UICommands.StartDeviceTest          = new DelegateCommand<AudioDeviceType>(OnStartAudioDeviceTest);
        UICommands.StopDeviceTest           = new DelegateCommand<AudioDeviceType>(OnStopDeviceTest);
        UICommands.SetAudioDeviceVolume     = new DelegateCommand<AudioDeviceType>(OnSetAudioDeviceVolume);
        UICommands.AddExcludedShareWindow   = new DelegateCommand<List<IntPtr>?>(OnAddExcludedShareWindow);
        UICommands.RemoveExcludedShareWindow = new DelegateCommand<List<IntPtr>?>(OnRemoveExcludedShareWindow);
        UICommands.Share                    = new DelegateCommand(OnShare);
        UICommands.EndCourse                = new DelegateCommand(OnEndCourse);
        UICommands.CloseLiveRoom            = new DelegateCommand(OnCloseLiveRoom);
        UICommands.ChatSwitch               = new DelegateCommand<bool>(OnChatSwitch);
        UICommands.Stage                    = new DelegateCommand<string>(OnStage);
        UICommands.MuteRemoteAudio          = new DelegateCommand<string>(OnMuteRemoteAudio);
        UICommands.MicroSwitch              = new DelegateCommand<bool>(OnStageEnabledChanged);
        UICommands.Invite                   = new DelegateCommand<ObservableCollection<StudentData>>(OnInvite);
        UICommands.ShowStudentListWindow    = new DelegateCommand(_viewProvider.ShowStudentListWindow);
        UICommands.ConfirmQuit              = new DelegateCommand(_viewProvider.ShowConfirmQuitWindow);
        UICommands.ShowChatWindow           = new DelegateCommand(_viewProvider.ShowChatWindow);
        UICommands.ShowAnswerSheetWindow    = new DelegateCommand(_viewProvider.ShowAnswerSheetWindow);
        UICommands.PullChatHistoryMessages  = new DelegateCommand<string>(OnPullChatHistoryMessages);
        UICommands.SendChatMessage          = new DelegateCommand<string>(OnSendChatMessage);
        UICommands.StudentChatSwitch        = new DelegateCommand<StudentViewModel>(OnStudentChatSwitch);
        UICommands.ConfirmKickStudentOut    = new DelegateCommand<StudentViewModel>(OnConfirmKickStudentOut);
        UICommands.KickStudentOut           = new DelegateCommand<StudentViewModel>(OnKickStudentOut);
        UICommands.SendMedal                = new DelegateCommand<string>(OnSendMedal);
        UICommands.SendMedals               = new DelegateCommand<MedalArgs>(OnSendMedals);
        UICommands.UpdateActivityButtonVisibilityCommand = new DelegateCommand(_viewProvider.UpdateActivityViewVisibility);
        UICommands.SendActivityQuestionCommand = new DelegateCommand<ActivityQuestionData>(OnSendActivityQuestion);
        UICommands.EndActivityQuestionCommand = new DelegateCommand<string>(OnEndActivityQuestion);
        UICommands.SendChoiceQuestionCommand = new DelegateCommand<ChoiceQuestionData>(OnSendChoiceQuestion);
        UICommands.EndChoiceQuestionCommand = new DelegateCommand<string>(OnEndChoiceQuestion);

        // Callback that InteractionManager invokes with a student after StartInteratingChecker has
        // run for that student. If the student still is not in interaction by then, the stage-up
        // counts as timed out: it is reported, the server mic assignment is stopped and the
        // connecting flag is cleared.
        InteractionManager.RegisterErrorAction((StudentViewModel student) =>
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (!student.IsInInteraction)
                {
                    Collections.ReportException("Stage", student.Name + " 上台超时", student.Uid, "");
                    _viewProvider.ShowInfoWindow(" " + student.Name + " 上台超时");
                    LiveWebService.StopAssignStudentMicroAsync(CourseUid, new List<string> { student.Uid });
                    student.IsInteractionConnecting = false;
                }
            });
        });
    }

    /// <summary>
    /// Passes through whether the share window should appear after settings close.
    /// </summary>
    private void OnSetting(bool? showShareAfterClose)
    {
        _viewProvider.ShowSettingWindow(showShareAfterClose);
    }

    /// <summary>
    /// Toggles between On and Muted by enabling or disabling the microphone, then updating the
    /// state. Disconnected or other states do nothing.
    /// </summary>
    private void OnMicrophoneClick()
    {
        switch (_viewModel.DeviceViewModel.CurrentMicrophoneState)
        {
            case MicrophoneState.On:
                Collections.ReportFlowInfo("MuteLocal", "麦克风静音", "");
                LiveProvider?.SetDeviceEnableAsync(MediaDeviceType.Microphone, false);
                UpdateAudioDeviceVolume(AudioDeviceType.Microphone, 0,
                                        true);
                break;
            case MicrophoneState.Muted:
                Collections.ReportFlowInfo("UnmuteLocal", "麦克风取消静音", "");
                LiveProvider?.SetDeviceEnableAsync(MediaDeviceType.Microphone, true);
                UpdateAudioDeviceVolume(AudioDeviceType.Microphone, 0,
                                        false);
                break;
        }
    }

    /// <summary>
    /// The refresh starts without being awaited, so the command returns at once.
    /// </summary>
    private void OnUpdateDeviceInfos()
    {
        OnRefreshDeviceListAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Resets the levels and detection states, then queries the camera, microphone and speaker in
    /// turn and replaces each device list. A device type is Found only when the provider reports a
    /// current device. This requires LiveProvider to be set.
    /// </summary>
    private async Task OnRefreshDeviceListAsync()
    {
        DeviceViewModel viewModel = _viewModel.DeviceViewModel;
        viewModel.CurrentSpeakerPeek    = 0;
        viewModel.CurrentMicrophonePeek = 0;

        viewModel.CameraDetectionState     = DeviceDetectionState.NotDetected;
        viewModel.MicrophoneDetectionState = DeviceDetectionState.NotDetected;
        viewModel.SpeakerDetectionState    = DeviceDetectionState.NotDetected;

        MediaDeviceCollection cameraDeviceInfos = await LiveProvider!.GetDeviceInfos(MediaDeviceType.Camera);
        viewModel.CameraDeviceItems   = new ObservableCollection<LiveDeviceItem>(cameraDeviceInfos.Devices);
        viewModel.CurrentCamera       = cameraDeviceInfos.CurrentDevice;
        viewModel.CameraDetectionState = cameraDeviceInfos.CurrentDevice == null ? DeviceDetectionState.NotFound : DeviceDetectionState.Found;

        MediaDeviceCollection microphoneDeviceInfos = await LiveProvider!.GetDeviceInfos(MediaDeviceType.Microphone);
        viewModel.CurrentMicrophoneVolume  = await LiveProvider!.GetCurrentAudioDeviceVolume(AudioDeviceType.Microphone);
        viewModel.MicrophoneDeviceItems    = new ObservableCollection<LiveDeviceItem>(microphoneDeviceInfos.Devices);
        viewModel.CurrentMicrophone        = microphoneDeviceInfos.CurrentDevice;
        viewModel.MicrophoneDetectionState = microphoneDeviceInfos.CurrentDevice == null ? DeviceDetectionState.NotFound : DeviceDetectionState.Found;

        MediaDeviceCollection speakerDeviceInfos = await LiveProvider!.GetDeviceInfos(MediaDeviceType.Speaker);
        viewModel.CurrentSpeakerVolume  = await LiveProvider!.GetCurrentAudioDeviceVolume(AudioDeviceType.Speaker);
        viewModel.SpeakerDeviceItems    = new ObservableCollection<LiveDeviceItem>(speakerDeviceInfos.Devices);
        viewModel.CurrentSpeaker        = speakerDeviceInfos.CurrentDevice;
        viewModel.SpeakerDetectionState = speakerDeviceInfos.CurrentDevice == null ? DeviceDetectionState.NotFound : DeviceDetectionState.Found;
    }

    /// <summary>
    /// Handles one hot-plug event for its device type, then reports all three device lists.
    /// </summary>
    private void OnUpdateDeviceInfo(DeviceStateChangedEventArgs e)
    {
        Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            DeviceViewModel viewModel = _viewModel.DeviceViewModel;
            switch (e.DeviceType)
            {
                case MediaDeviceType.Camera:
                    await UpdateDeviceList(e,
                                     () => viewModel.CameraDeviceItems,
                                     () => viewModel.CurrentCamera,
                                     item =>
                                     {
                                         viewModel.CurrentCamera = item;
                                         viewModel.CameraDetectionState = item == null
                                                                              ? DeviceDetectionState.NotFound
                                                                              : DeviceDetectionState.Found;
                                     });
                    break;
                case MediaDeviceType.Microphone:
                    await UpdateDeviceList(e,
                                     () => viewModel.MicrophoneDeviceItems,
                                     () => viewModel.CurrentMicrophone,
                                     item =>
                                     {
                                         viewModel.CurrentMicrophone = item;
                                         viewModel.MicrophoneDetectionState = item == null
                                                                                  ? DeviceDetectionState.NotFound
                                                                                  : DeviceDetectionState.Found;
                                     }
                                    );
                    break;
                case MediaDeviceType.Speaker:
                    // The speaker lambda is async but passed as an Action. UpdateDeviceList does
                    // not await it, so the volume read can finish after UpdateDeviceList returns.
                    await UpdateDeviceList(e,
                                           () => viewModel.SpeakerDeviceItems,
                                           () => viewModel.CurrentSpeaker,
                                           async item =>
                                           {
                                               viewModel.CurrentSpeaker = item;
                                               viewModel.SpeakerDetectionState = item == null
                                                                                     ? DeviceDetectionState.NotFound
                                                                                     : DeviceDetectionState.Found;
                                               viewModel.CurrentSpeakerVolume = item == null
                                                                                    ? 0
                                                                                    : await LiveProvider!
                                                                                        .GetCurrentAudioDeviceVolume(AudioDeviceType.Speaker);
                                           }
                                          );
                    break;
            }

            Collections.ReportEnvironmentDeviceInfo(viewModel.MicrophoneDeviceItems, viewModel.SpeakerDeviceItems, viewModel.CameraDeviceItems);
        });
    }

    /// <summary>
    /// Insert looks up the device by Pid in a fresh provider list, appends it and selects it if
    /// nothing is selected. Remove switches the selection to the first other device, or null,
    /// before dropping it. For example, list [A, B] with A current and A removed leaves current B
    /// and list [B]; removing A from [A] leaves null, which the callers mark NotFound.
    /// </summary>
    private async Task UpdateDeviceList(DeviceStateChangedEventArgs e,
                                        Func<ObservableCollection<LiveDeviceItem>> listGetter,
                                        Func<LiveDeviceItem?>                      currentDeviceGetter,
                                        Action<LiveDeviceItem?>                    updateCurrent)
    {
        ObservableCollection<LiveDeviceItem> list = listGetter.Invoke();
        if (e.DeviceState == MediaDeviceState.Insert)
        {
            LiveDeviceItem? item = (await LiveProvider!.GetDeviceInfos(e.DeviceType)).Devices
                                                                                     .FirstOrDefault(d => d.Pid == e.DeviceId);
            // A device that is inserted but absent from the provider list is ignored.
            if (item != null)
            {
                list.Add(item);
                if (currentDeviceGetter.Invoke() == null)
                {
                    updateCurrent.Invoke(item);
                }
            }
        }

        if (e.DeviceState == MediaDeviceState.Remove)
        {
            LiveDeviceItem? item          = list.FirstOrDefault(d => d.Pid == e.DeviceId);
            LiveDeviceItem? currentDevice = currentDeviceGetter.Invoke();
            if (item != null)
            {
                if (currentDevice != null && currentDevice.Pid == e.DeviceId)
                {
                    var liveDeviceItem = list.FirstOrDefault(d => d.Pid != e.DeviceId);
                    updateCurrent.Invoke(liveDeviceItem);
                }

                list.Remove(item);
            }
        }
    }

    /// <summary>
    /// Applies the volume already held in the view model. Unknown device types get 0.
    /// </summary>
    private void OnSetAudioDeviceVolume(AudioDeviceType deviceType)
    {
        var volume = deviceType switch
                     {
                         AudioDeviceType.Microphone => _viewModel.DeviceViewModel.CurrentMicrophoneVolume,
                         AudioDeviceType.Speaker    => _viewModel.DeviceViewModel.CurrentSpeakerVolume,
                         _                          => 0U,
                     };
        LiveProvider!.SetCurrentAudioDeviceVolume(deviceType, volume);
    }

    /// <summary>
    /// Detaching before attaching means repeated starts keep one handler. The speaker test plays
    /// speaker_test.mp3 from the Resources folder beside the entry assembly.
    /// </summary>
    private void OnStartAudioDeviceTest(AudioDeviceType deviceType)
    {
        switch (deviceType)
        {
            case AudioDeviceType.Microphone:
                // 以防遗漏，先注销再重新注册事件
                LiveProvider!.AudioDeviceTestPeekChanged -= LiveProviderOnMicrophoneTestPeekChanged;
                LiveProvider!.AudioDeviceTestPeekChanged += LiveProviderOnMicrophoneTestPeekChanged;
                LiveProvider!.StartMicrophoneDeviceTestAsync();
                break;
            case AudioDeviceType.Speaker:
                // 以防遗漏，先注销再重新注册事件
                LiveProvider!.AudioDeviceTestPeekChanged -= LiveProviderOnSpeakerTestPeekChanged;
                LiveProvider!.AudioDeviceTestPeekChanged += LiveProviderOnSpeakerTestPeekChanged;
                var path = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!,
                    "Resources",
                    "speaker_test.mp3");
                LiveProvider!.StartSpeakerDeviceTestAsync(path);
                break;
        }
    }

    /// <summary>
    /// Detaches the test handler, stops the test and zeroes the test level, so the meter does not
    /// keep a stale value.
    /// </summary>
    private void OnStopDeviceTest(AudioDeviceType deviceType)
    {
        switch (deviceType)
        {
            case AudioDeviceType.Microphone:
                LiveProvider!.AudioDeviceTestPeekChanged -= LiveProviderOnMicrophoneTestPeekChanged;
                LiveProvider!.StopMicrophoneDeviceTestAsync();
                _viewModel.DeviceViewModel.CurrentMicrophoneTestPeek = 0;
                break;
            case AudioDeviceType.Speaker:
                LiveProvider!.AudioDeviceTestPeekChanged -= LiveProviderOnSpeakerTestPeekChanged;
                LiveProvider!.StopSpeakerDeviceTestAsync();
                _viewModel.DeviceViewModel.CurrentSpeakerTestPeek = 0;
                break;
        }
    }

    /// <summary>
    /// Both test handlers share one event, so each keeps only local levels of its own device type.
    /// </summary>
    private void LiveProviderOnMicrophoneTestPeekChanged(object? sender, AudioDevicePeekChangedEventArgs e)
    {
        if (e.IsLocalAudioDevice() && e.DeviceType == AudioDeviceType.Microphone)
        {
            UpdateAudioDeviceTestPeek(e.DeviceType, e.Peek);
        }
    }

    private void LiveProviderOnSpeakerTestPeekChanged(object? sender, AudioDevicePeekChangedEventArgs e)
    {
        if (e.IsLocalAudioDevice() && e.DeviceType == AudioDeviceType.Speaker)
        {
            UpdateAudioDeviceTestPeek(e.DeviceType, e.Peek);
        }
    }

    /// <summary>
    /// Collects non-empty student uids. Empty ones are logged and left out, so the request may
    /// carry an empty list. The share window closes only on success, while its loading overlay
    /// closes either way.
    /// </summary>
    private async void OnInvite(ObservableCollection<StudentData> list)
    {
        _viewProvider.ShowShareWindowLoading();
        var inviteStudentUidList = new List<string>();
        foreach (StudentData studentData in list)
        {
            if (string.IsNullOrEmpty(studentData.StudentUid))
            {
                Log.Error("检测到学生 " + studentData.Name + " 的uid为空！");
            }
            else
            {
                inviteStudentUidList.Add(studentData.StudentUid);
            }
        }

        Collections.ReportFlowInfo("InviteStudents", $"邀请 {inviteStudentUidList.Count} 个学生", "");
        IResponse response = await LiveWebService.UpdateInviteListAsync(GlobalInformation.CommandOptions.LiveId, inviteStudentUidList);
        if (!response.Success)
        {
            Log.Error($"UpdateInviteListAsync Failed. {response.ErrorCode} {response.Message}");
            _viewProvider.ShowInfoWindow($"邀请失败 ({response.ErrorCode})");
        }
        else
        {
            _viewProvider.ShowInfoWindow("邀请成功");
            _viewProvider.CloseShareWindow();
        }

        _viewProvider.CloseShareWindowLoading();
    }

    /// <summary>
    /// Shows the share window under loading. The class list is fetched only when the course has an
    /// administrative class, and the invite info only while no invite URL is cached. Failures are
    /// logged, and loading is cleared at the end either way.
    /// </summary>
    private async void OnShare()
    {
        _viewModel.InviteViewModel.ShowLoading = true;
        _viewProvider.ShowShareWindow();
        if (GlobalInformation.CommandOptions.HasAdClass)
        {
            IResponse<ExecutiveClassInfo?> response = await LiveWebService.GetExecutiveClassInfoAsync(CourseUid);
            if (!response.Success || response.Data == null)
            {
                Log.Error($"[OnShare] GetExecutiveClassInfoAsync Failed! Data==null {response.Data == null} {response.ErrorCode} {response.Message}");
            }
            else
            {
                _viewModel.InviteViewModel.UpdateClassList(response.Data);
            }
        }

        if (string.IsNullOrEmpty(_viewModel.InviteViewModel.InviteData.InviteUrl))
        {
            IResponse<CourseInviteInfo?> response = await LiveWebService.GetCourseInviteInfoAsync(CourseUid);
            if (!response.Success || response.Data == null)
            {
                Log.Error($"[OnShare] GetCourseInviteInfoAsync Failed! Data==null {response.Data == null} {response.ErrorCode} {response.Message}");
            }
            else
            {
                _viewModel.InviteViewModel.UpdateInviteInfo(response.Data);
            }
        }

        _viewModel.InviteViewModel.ShowLoading = false;
    }

    /// <summary>
    /// Stops the push and closes interaction windows before the server call. IsRequestEndCourse is
    /// set first, so a courseEnd IM notice arriving meanwhile does not open its own window.
    /// </summary>
    private async void OnEndCourse()
    {
        Collections.ReportFlowInfo("EndCourse", "开始结束课堂流程", "");
        _viewProvider.ShowLoading("正在结束课堂");
        LiveProvider?.StopPushAsync();
        _viewProvider.InteractionView?.CloseAllInteractiveWindow();
        _viewModel.EndCourseViewModel.IsRequestEndCourse = true;
        IResponse<EndCourseData?> response = await LiveWebService.StopLiveAsync(CourseUid);
        LogResponse("结束课堂", response);
        _viewProvider.CloseLoading();
        if (response.Success)
        {
            // Only a successful end hands the response to the derived class.
            EndCourseSucceed(response);
        }
        else
        {
            _viewProvider.ShowCourseEndWindow($"结束课堂异常({response.ErrorCode})");
        }
    }

    /// <summary>
    /// Implemented by derived classes. It receives the successful StopLiveAsync response.
    /// </summary>
    public abstract void EndCourseSucceed(IResponse<EndCourseData?> response);

    /// <summary>
    /// Disposes the providers inside one try, logging any error, then releases the time manager and
    /// shuts the application down whether or not disposal threw.
    /// </summary>
    private void OnCloseLiveRoom()
    {
        Collections.ReportFlowInfo("CloseLiveRoom", "关闭直播间", "");
        try
        {
            LiveProvider?.Dispose();
            ImProvider?.Dispose();
        }
        catch (Exception e)
        {
            Log.Error("Dispose Error", e);
        }

        LiveTimeManager.Release();
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Turns the mic-up feature on or off on the server and logs the outcome. Local state is not
    /// changed here.
    /// </summary>
    private async void OnStageEnabledChanged(bool isEnabled)
    {
        var reportType = isEnabled ? "StageEnabled" : "StageDisabled";
        var message    = isEnabled ? "启用连麦" : "禁用连麦";
        Collections.ReportFlowInfo(reportType, message, "");
        IResponse response = await LiveWebService.SwitchMicroAsync(CourseUid, isEnabled);
        LogResponse(message, response);
    }

    /// <summary>
    /// Passing true mutes everyone. On success a notice for the new state is added to the chat. On
    /// failure IsMuted is set to the opposite of the requested value and a toast reports the
    /// failure.
    /// </summary>
    private async void OnChatSwitch(bool on)
    {
        var reportType = on ? "ChatOff" : "ChatOn";
        var message    = on ? "禁用消息" : "启用消息";
        Collections.ReportFlowInfo(reportType, message, "");
        IResponse response = await LiveWebService.SwitchChatAsync(CourseUid, on);
        LogResponse(message, response);
        if (response.Success)
        {
            _viewModel.ChatViewModel.ChatMessages.Add(new MuteChatMessage(!on));
        }
        else
        {
            _viewModel.ChatViewModel.IsMuted = !on;
            _viewModel.ChatViewModel.ToastMessages.Add(on ? "全体禁言失败" : "取消禁言失败");
        }
    }

    /// <summary>
    /// Toggles a student's stage state and marks them as connecting. Down-stage asks the server to
    /// stop the mic. Up-stage drops the student's application and asks the server to assign a mic.
    /// The stage change itself completes when the video event arrives.
    /// </summary>
    private async void OnStage(string uid)
    {
        var student = _viewModel.StudentList.Students.FirstOrDefault(s => s.Uid == uid);
        if (student == null)
        {
            Log.Error("[OnStage] 学生列表无法找到uid为 " + uid + " 的学生");
            return;
        }

        student.IsInteractionConnecting = true;
        var reportType = student.IsInInteraction ? "DownStage" : "UpStage";
        var message    = student.IsInInteraction ? "下台学生" : "上台学生";
        Collections.ReportFlowInfo(reportType, message + " " + student.Name + " ", student.Uid);
        if (student.IsInInteraction)
        {
            IResponse response = await LiveWebService.StopAssignStudentMicroAsync(CourseUid, new List<string> { student.Uid });
            LogResponse("下台学生 " + student.Uid + " " + student.Name, response);
            if (!response.Success)
            {
                _viewProvider.ShowInfoWindow($" {student.Name} 下台失败 ({response.ErrorCode})");
            }
        }
        else
        {
            _viewModel.UpStageViewModel.RemoveUpStageInfo(student.Uid);
            IResponse<MicroAssignData?> response = await LiveWebService.AssignStudentMicroAsync(CourseUid, student.Uid);
            LogResponse("上台学生 " + student.Uid + " " + student.Name, response);
            if (!response.Success)
            {
                // Error 60002 or a MicroLimit flag in the data both show the mic-limit message.
                // Other failures show the student's name and the code.
                var toastMessage = response.ErrorCode == 60002 || response.Data?.MicroLimit is true
                                       ? "连麦人数超出限制"
                                       : $" {student.Name} 上台失败 ({response.ErrorCode})";
                _viewProvider.ShowInfoWindow(toastMessage);
            }
            else
            {
                // Starts the timeout checker, whose registered error action cleans up if the video
                // never arrives.
                InteractionManager.StartInteratingChecker(student);
            }
        }
    }

    /// <summary>
    /// Flips the student's mic state locally, then sends a muteRemote command to that student
    /// alone. Content is serialized to a JSON string and nested inside the envelope, which matches
    /// the receive path that calls ToString on Content.
    /// </summary>
    private void OnMuteRemoteAudio(string uid)
    {
        var student = _viewModel.StudentList.Students.FirstOrDefault(s => s.Uid == uid);
        if (student == null)
        {
            Log.Error("[OnMuteRemoteAudio] 学生列表无法找到uid为 " + uid + " 的学生");
            return;
        }

        var mute = student.MicrophoneState == MicrophoneState.On;
        student.MicrophoneState = mute ? MicrophoneState.Muted : MicrophoneState.On;
        var imMessage = new ImMessageFormat
                        {
                            Action = "muteRemote",
                            Content = JsonConvert.SerializeObject(
                                new MuteRemoteContent
                                {
                                    MuteAudio = mute,
                                })
                        };
        var json = JsonConvert.SerializeObject(imMessage);
        ImProvider?.SendSingleCommandAsync(json, uid);
        var reportType = mute ? "MuteRemote" : "UnmuteRemote";
        var text       = mute ? "静音" : "取消静音";
        Collections.ReportFlowInfo(reportType, $"{text} 学生 {student.Name} {student.Uid}", json);
    }

    /// <summary>
    /// The window list passes straight through, null included.
    /// </summary>
    private void OnAddExcludedShareWindow(List<IntPtr>? windows)
    {
        LiveProvider?.AddExcludedShareWindows(windows);
    }

    private void OnRemoveExcludedShareWindow(List<IntPtr>? windows)
    {
        LiveProvider?.RemoveExcludedShareWindows(windows);
    }

    /// <summary>
    /// Pulls up to 50 history messages starting from messageId and appends them in the order
    /// received. An empty id marks the first pull, and those messages are flagged as read.
    /// </summary>
    private async void OnPullChatHistoryMessages(string messageId)
    {
        IResponse<ChatMessagesInfo?> response =
            await LiveWebService.PullChatHistoryMessagesAsync(CourseUid, messageId, 50);
        Log.Message($"拉取聊天消息 {response.Success} {response.Data?.ChatMessages.Count}");
        if (response.Success)
        {
            List<ChatMessage> messages = response.Data?.ChatMessages ?? new List<ChatMessage>();
            // 如果没有指定 lastMessageId 则认为是第一次拉取消息，需要过滤掉离线消息
            if (string.IsNullOrEmpty(messageId))
            {
                messages.ForEach(m => m.HasBeenRead = true);
            }

            messages.ForEach(_viewModel.ChatViewModel.ChatMessages.Add);
        }
        else
        {
            Log.Error($"拉取聊天消息失败, from:{messageId}, {response.ErrorCode} {response.Message}");
        }
    }

    /// <summary>
    /// On success the message is echoed locally with the server's message id, the current time and
    /// the teacher's name, marked as read. That echo is why incoming IM messages from the current
    /// user are skipped.
    /// </summary>
    private async void OnSendChatMessage(string message)
    {
        IResponse<ChatMessageInfo> response = await LiveWebService.SendChatMessageAsync(CourseUid, message);
        Log.Message($"发送聊天消息 {message} {response.Success}");
        if (response?.Success == true && response.Data != null)
        {
            _viewModel.ChatViewModel.ChatMessages.Add(new ChatMessage(
                                                          GlobalInformation.CommandOptions.UserId,
                                                          response.Data.MessageId,
                                                          message,
                                                          (ulong)DateTimeUtil.ToTimestamp(DateTime.Now))
                                                      {
                                                          HasBeenRead = true,
                                                          UserName    = GlobalInformation.TeacherName
                                                      });
        }
        else
        {
            Log.Error($"发送聊天消息失败：{message}, {response.ErrorCode} {response.Message}");
            _viewModel.ChatViewModel.ToastMessages.Add($"消息发送失败 ({response.ErrorCode})");
        }
    }

    /// <summary>
    /// The current ChatMuted value is sent, and on success it is flipped. While the whole class is
    /// muted, per-student changes are refused with a toast.
    /// </summary>
    private async void OnStudentChatSwitch(StudentViewModel student)
    {
        var on = student.ChatMuted;
        if (_viewModel.ChatViewModel.IsMuted)
        {
            var action = on ? "取消禁言" : "禁言";
            _viewModel.StudentList.ToastMessages.Add("全体禁言模式下不支持" + action);
            return;
        }

        var message    = on ? "取消禁言学生" : "禁言学生";
        Collections.ReportFlowInfo("StudentChatSwitch", message + " " + student.Name, student.Uid ?? "");
        IResponse response = await LiveWebService.SwitchStudentChatAsync(CourseUid, student.Uid, on);
        Log.Message($"{message} {student.Name} {response.Success}");
        if (response.Success)
        {
            student.ChatMuted = !on;
        }
        else
        {
            Log.Error($"{message} {student.Name} 失败， {response.ErrorCode} {response.Message}");
            _viewModel.StudentList.ToastMessages.Add($"禁言学生 {student.Name} 失败， {response.ErrorCode} {response.Message}");
        }
    }

    private void OnConfirmKickStudentOut(StudentViewModel student)
    {
        _viewProvider.ShowKickStudentConfirmWindow(student);
    }

    /// <summary>
    /// On success the student's stage state is cleaned up before the student is removed from the
    /// list, so the lookup by uid still works.
    /// </summary>
    private async void OnKickStudentOut(StudentViewModel student)
    {
        Collections.ReportFlowInfo("KickStudentOut", "确认将学生 " + student.Name + " 移出教室", student.Uid ?? "");
        IResponse response = await LiveWebService.KickStudentOutAsync(CourseUid, student.Uid);
        Log.Message($"踢出学生 {student.Name} {response.Success}");
        if (response.Success)
        {
            HandleStudentExit(student);
            _viewModel.StudentList.RemoveStudent(student);
        }
        else
        {
            Log.Error($"踢出学生 {student.Name} 失败， {response.ErrorCode} {response.Message}");
            _viewModel.StudentList.ToastMessages.Add($"踢出学生 {student.Name} 失败， {response.ErrorCode} {response.Message}");
        }
    }

    /// <summary>
    /// An empty uid means the whole class: each online student's count goes up by one and a
    /// class-wide animation plays. Another send while one is in flight is refused with a toast.
    /// </summary>
    private async void OnSendMedal(string uid)
    {
        if (_isSendingMedal)
        {
            _viewProvider.ShowInfoWindow("奖章发送中，请稍后重试");
            return;
        }

        _isSendingMedal = true;
        IResponse response = await LiveWebService.SendMedalAsync(CourseUid, uid);
        Log.Message($"发送奖章 {uid} {response.Success}");
        if (response.Success)
        {
            var path = Path.Combine(
                Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!,
                "Resources",
                "medal.mp3");
            LiveProvider.PlayMusic(path, true);
            if (string.IsNullOrEmpty(uid))
            {
                _viewModel.StudentList.Students
                          .Where(s => s.IsOnline)
                          .ToList()
                          .ForEach(s => s.MedalCount++);
                new MedalAnimationWindow("全班学生").Show();
            }
            else
            {
                var student = _viewModel.StudentList.Students.FirstOrDefault(s => s.Uid == uid);
                if (student != null)
                {
                    student.MedalCount++;
                    new MedalAnimationWindow(student.Name).Show();
                }
            }
        }
        else
        {
            Log.Error($"发送奖章 {uid} 失败， {response.ErrorCode} {response.Message}");
            _viewProvider.ShowInfoWindow($"奖章发送失败 ({response.ErrorCode})");
        }

        // The 300 ms pause keeps the guard raised briefly, so a quick double click is refused
        // rather than sending twice.
        await Task.Delay(300);
        _isSendingMedal = false;
    }

    /// <summary>
    /// An empty or null uid list returns before the guard is touched. On success one animation
    /// plays with the given title, and each known uid's count goes up. Empty uids are logged and
    /// unknown ones skipped. A failure is only logged.
    /// </summary>
    private async void OnSendMedals(MedalArgs medalArgs)
    {
        var uidList = medalArgs.UidList;
        var title = medalArgs.Title ?? string.Empty;
        if (uidList == null || uidList.Count == 0) return;
        if (_isSendingMedal)
        {
            _viewProvider.ShowInfoWindow("奖章发送中，请稍后重试");
            return;
        }

        _isSendingMedal = true;
        IResponse response = await LiveWebService.SendMedalsAsync(CourseUid, uidList);
        Log.Message($"发送 {uidList.Count} 个奖章 {response.Success}");
        if (response.Success)
        {
            var path = Path.Combine(
                Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!,
                "Resources",
                "medal.mp3");
            LiveProvider.PlayMusic(path, true);
            new MedalAnimationWindow(title).Show();
            foreach (var uid in uidList)
            {
                if (string.IsNullOrEmpty(uid))
                {
                    Log.Error("发送奖章的 uid 是空");
                    continue;
                }

                var student = _viewModel.StudentList.Students.FirstOrDefault(s => s.Uid == uid);
                if (student != null)
                {
                    student.MedalCount++;
                }
            }
        }
        else
        {
            Log.Error($"发送 {uidList.Count} 个奖章失败， {response.ErrorCode} {response.Message}");
        }

        await Task.Delay(300);
        _isSendingMedal = false;
    }

    /// <summary>
    /// Shared by a room exit and a kick. The student's application is removed, and only a student
    /// who is in interaction gets the mic stopped and the remote view closed.
    /// </summary>
    private void HandleStudentExit(StudentViewModel? student)
    {
        if (string.IsNullOrEmpty(student?.Uid)) return;
        _viewModel.UpStageViewModel.RemoveUpStageInfo(student.Uid);
        if (student is not { IsInInteraction: true }) return;

        // 移除连麦用户集合
        if (!InteractionManager.RemoveInteractiveId(student.Uid))
        {
            Log.Error("[InteractionManager] 移除连麦用户失败 " + student.Uid);
        }

        // 执行学生下台操作
        LiveWebService.StopAssignStudentMicroAsync(CourseUid, new List<string> { student.Uid });
        
        // With no interaction view open, only InteractionManager and the server are updated.
        if (_viewProvider.InteractionView == null) return;
        
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            LiveProvider.StopRemoteStreamAsync(student.Uid);
            _viewProvider.InteractionView?.CloseInteractiveWindow(student.Uid);
            _viewModel.StudentList.StudentDownStage(student.Uid);
            _viewProvider.ShowInfoWindow(student.Name + " 已下台");
            student.IsInteractionConnecting = false;
        });
    }

    /// <summary>
    /// Sends an activity question, type 0, once courseware has synced. On success the online list
    /// is refreshed at once, so the activity starts with a current online count as its total.
    /// </summary>
    private async void OnSendActivityQuestion(ActivityQuestionData? question)
    {
        if (question == null)
        {
            Log.Error("[SendActivityQuestion] question content is null.");
            return;
        }
        try
        {
            if(string.IsNullOrWhiteSpace(question.CoursewareId))
            {
                Log.Error("[SendActivityQuestion] 课件未同步，发起失败");
                _viewProvider.ShowInfoWindow($"课件未同步，发起失败");
                return;
            }
            var questionJson = JsonConvert.SerializeObject(question);
            IResponse<SendQuestionData?>? response = await LiveWebService.SendQuestionAsync(CourseUid, 0, questionJson);
            if (response != null && response.Success && response.Data != null)
            {
                await UpdateOnlineStudentsAsync(0);
                _viewModel.Activity.InitializeActiveInfo(response.Data.QuestionUid, _viewModel.StudentList.OnlineCount);
                _viewProvider.UpdateActivityViewVisibility();
            }
            else
            {
                Log.Error($"[SendActivityQuestion] Send failed {response.Message}, {response.ErrorCode}");
                _viewProvider.ShowInfoWindow($"课堂活动发起失败 ({response.ErrorCode})");
            }
        }
        catch (Exception ex)
        {
            Log.Error($"[SendActivityQuestion] Error", ex);
            _viewProvider.ShowInfoWindow($"课堂活动发起失败 ({ex.HResult})");
        }
    }

    /// <summary>
    /// Sends an answer-sheet question, type 1, under a loading flag that the finally block clears
    /// after the request. Any failure shows the setting page's error hint.
    /// </summary>
    private async void OnSendChoiceQuestion(ChoiceQuestionData? question)
    {
        _viewModel.AnswerSheet.IsLoadingVisible = true;
        _viewModel.AnswerSheet.Setting.IsErrorHintVisible = false;

        if (question == null)
        {
            ShowErrorHint();
            Log.Error("[SendChoiceQuestion] question content is null.");
            return;
        }
        try
        {
            var questionJson = JsonConvert.SerializeObject(question);
            IResponse<SendQuestionData?>? response = await LiveWebService.SendQuestionAsync(CourseUid, 1, questionJson);
            if (response != null && response.Success && response.Data != null)
            {
                await UpdateOnlineStudentsAsync(0);
                // The freshly refreshed online count becomes the answer sheet's total.
                _viewModel.AnswerSheet.InitializeAnswerInfo(response.Data.QuestionUid, _viewModel.StudentList.OnlineCount);
            }
            else
            {
                Log.Error($"[SendChoiceQuestion] Send failed {response.Message}, {response.ErrorCode}");
                ShowErrorHint();
            }
        }
        catch (Exception ex)
        {
            ShowErrorHint();
            Log.Error($"[SendChoiceQuestion] Error", ex);
        }
        finally
        {
            _viewModel.AnswerSheet.IsLoadingVisible = false;
        }
    }

    /// <summary>
    /// Marks the activity ended only on success, shows the error code otherwise, and refreshes the
    /// activity view visibility either way.
    /// </summary>
    private async void OnEndActivityQuestion(string? questionId)
    {
        var (result,errorCode) = await EndAnswerAsync(questionId);
        if(result)
        {
            _viewModel.Activity.ActivityState = ActivityState.ActivityEnd;
        }
        else
        {
            _viewProvider.ShowInfoWindow($"课堂活动结束失败 ({errorCode})");
        }
        _viewProvider.UpdateActivityViewVisibility();
    }

    /// <summary>
    /// On failure the error hint shows on the progress page; it is hidden again on success.
    /// </summary>
    private async void OnEndChoiceQuestion(string? questionId)
    {
        _viewModel.AnswerSheet.IsLoadingVisible = true;

        var (result,_) = await EndAnswerAsync(questionId);
        if (result)
        {
            _viewModel.AnswerSheet.CurrentAnswerSheetState = AnswerSheetState.AnswerEnd;
        }
        _viewModel.AnswerSheet.Progress.IsErrorHintVisible = !result;
        _viewModel.AnswerSheet.IsLoadingVisible = false;
    }

    /// <summary>
    /// Returns success plus an error code: (false, -1) for an empty id, (false, server code) for a
    /// failed response, (false, HResult) for an exception. On success the results are analyzed by
    /// data type: 0 for choice, 2 for matching, 3 for timed matching. Any other type is logged but
    /// still returns (true, 0).
    /// </summary>
    private async Task<(bool, int)> EndAnswerAsync(string? questionId)
    {
        if (string.IsNullOrEmpty(questionId))
        {
            Log.Error("[EndAnswerAsync] questionId is null");
            return (false, -1);
        }

        try
        {
            IResponse<EndAnswerData?>? response = await LiveWebService.EndAnswerAsync(CourseUid, questionId);
            if (response != null && response.Success && response.Data != null)
            {
                switch (response.Data.DataType)
                {
                    case 0:
                        AnswerAnalyzer.AnalyzeChoiceResults(response.Data.AnswerList, _viewModel.AnswerSheet, _viewModel.StudentList);
                        break;
                    case 2:
                        AnswerAnalyzer.AnalyzeMatchActivityResults(response.Data.AnswerList, _viewModel.Activity, _viewModel.StudentList);
                        break;
                    case 3:
                        AnswerAnalyzer.AnalyzeTimingMatchActivityResults(response.Data.AnswerList, _viewModel.Activity, _viewModel.StudentList);
                        break;
                    default:
                        Log.Error($"[EndAnswerAsync] 暂不支持 dataType 为 {response.Data.DataType} 类型的题目");
                        break;
                }
                return (true, 0);
            }
            else
            {
                Log.Error($"[EndAnswerAsync] Send failed {response.Message}, {response.ErrorCode}");
                return (false,response.ErrorCode);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"[EndAnswerAsync] Error", ex);
            return (false,ex.HResult);
        }
    }

    /// <summary>
    /// Sets the hint on the setting page, not on the progress page that OnEndChoiceQuestion uses.
    /// </summary>
    private void ShowErrorHint()
    {
        _viewModel.AnswerSheet.Setting.IsErrorHintVisible = true;
    }
}
