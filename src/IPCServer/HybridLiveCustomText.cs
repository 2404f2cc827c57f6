/*
 * Shared constants naming the IPC server and the message ids exchanged with its clients.
 */
using System.Diagnostics;

namespace HybridClass.Shell.IPCServer;

internal class HybridLiveCustomText
{
    /// <summary>
    /// Suffixing the Windows session id gives each logged-on session its own server name, computed
    /// once per process.
    /// </summary>
    public static string ServerAddress { get; } =
        $"hybrid_class_shell_server_{Process.GetCurrentProcess().SessionId}";

    public const string StopHybridLiveNotifyId = "StopHybridLive";
    public const string UpdateDisplayInfoNotifyId = "UpdateDisplayInfo";

    public const string HybridLiveHasEndedNotifyId = "HybridLiveHasEnded";

    public const string CloseFakeLoadingNotifyId = "CloseFakeLoading";

    public const string NeedUpdateDisplayInfoNotifyId = "NeedUpdateDisplayInfo";
}
