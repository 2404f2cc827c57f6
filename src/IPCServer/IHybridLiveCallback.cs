/*
 * Callbacks for stopping the hybrid live and receiving display information.
 */
using HybridClass.Models;

namespace HybridClass.Shell.IPCServer;

internal interface IHybridLiveCallback
{
    void OnStopHybridLive();

    void OnUpdateDisplayInfo(DisplayInfo data);
}
