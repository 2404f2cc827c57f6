/*
 * Static slots through which live modules and windows share commands: a module assigns the ones it
 * handles, and window code or XAML runs them. Each slot starts null, so callers must check it (as
 * CloseLiveRoom?.Execute does), and a slot that no module assigned does nothing. Assigning
 * replaces whatever was there, so the last module to register wins; the slots are process-wide,
 * not per window.
 */
using System.Windows.Input;

namespace HybridClass.UI;

/// <summary>窗口与直播模块之间的命令，由模块注册，窗口执行</summary>
public static class UICommands
{
    public static ICommand? RetryStartLive { get; set; }
    public static ICommand? Setting { get; set; }
    public static ICommand? MicrophoneClick { get; set; }
    public static ICommand? UpdateDeviceInfos { get; set; }
    public static ICommand? UpdateDeviceInfo { get; set; }
    /// <summary>
    /// HybridLiveModule assigns this with a MediaDeviceType parameter and applies the view model's
    /// current device of that type.
    /// </summary>
    public static ICommand? DeviceSelected { get; set; }
    public static ICommand? StartDeviceTest { get; set; }
    public static ICommand? StopDeviceTest { get; set; }
    public static ICommand? SetAudioDeviceVolume { get; set; }
    public static ICommand? AddExcludedShareWindow { get; set; }
    public static ICommand? RemoveExcludedShareWindow { get; set; }
    public static ICommand? Share { get; set; }
    public static ICommand? Invite { get; set; }
    public static ICommand? EndCourse { get; set; }
    public static ICommand? CloseLiveRoom { get; set; }
    public static ICommand? ConfirmQuit { get; set; }
    public static ICommand? MaximizeLiveRoom { get; set; }
    /// <summary>
    /// HybridLiveModule assigns this with a LiveRoomLayoutType parameter: it recomputes the live
    /// area and then pushes the new capture rect to the live provider.
    /// </summary>
    public static ICommand? UpdateTransformationArea { get; set; }
    public static ICommand? EnterShareScreenMode { get; set; }
    public static ICommand? ExitShareScreenMode { get; set; }
    public static ICommand? ChatSwitch { get; set; }
    public static ICommand? PullChatHistoryMessages { get; set; }
    public static ICommand? SendChatMessage { get; set; }
    public static ICommand? ShowChatWindow { get; set; }
    public static ICommand? ShowStudentListWindow { get; set; }
    public static ICommand? ShowAnswerSheetWindow { get; set; }
    public static ICommand? Stage { get; set; }
    public static ICommand? MicroSwitch { get; set; }
    public static ICommand? MuteRemoteAudio { get; set; }
    public static ICommand? StudentChatSwitch { get; set; }
    public static ICommand? ConfirmKickStudentOut { get; set; }
    public static ICommand? KickStudentOut { get; set; }
    public static ICommand? SendMedal { get; set; }
    public static ICommand? SendMedals { get; set; }
    public static ICommand? UpdateActivityButtonVisibilityCommand { get; set; }
    public static ICommand? SendActivityQuestionCommand { get; set; }
    public static ICommand? EndActivityQuestionCommand { get; set; }
    public static ICommand? SendChoiceQuestionCommand { get; set; }
    public static ICommand? EndChoiceQuestionCommand { get; set; }
}
