/*
 * Process-wide entry to one HybridLiveIpcServer wired to a HybridLiveCallback: Initialize starts
 * it, and the three notify methods broadcast messages carrying only an id to every connected
 * client.
 */
using System;
using System.Threading.Tasks;

namespace HybridClass.Shell.IPCServer;

public class ServerProxy : IDisposable
{
    private readonly HybridLiveIpcServer _liveIpcServer;

    private ServerProxy()
    {
        _liveIpcServer = new HybridLiveIpcServer(new HybridLiveCallback());
    }

    /// <summary>
    /// Created with the class; both apps call Instance.Initialize during startup.
    /// </summary>
    public static ServerProxy Instance = new();

    public void Initialize()
    {
        _liveIpcServer.Initialize();
    }

    public Task NotifyHybridLiveHasEnded()
    {
        // Only the id is set, so TargetProcessId stays 0 and Content stays null.
        return _liveIpcServer.NotifyAllClientsAsync(new HybridLiveMessage
        {
            Id = HybridLiveCustomText.HybridLiveHasEndedNotifyId
        });
    }

    /// <summary>
    /// 通知本机上其他的程序关闭loading窗口
    /// </summary>
    /// <returns></returns>
    public Task NotifyCloseFakeLoading()
    {
        return _liveIpcServer.NotifyAllClientsAsync(new HybridLiveMessage()
        {
            Id = HybridLiveCustomText.CloseFakeLoadingNotifyId
        });
    }

    /// <summary>
    /// 通知本机上其他的程序立即上传显示信息
    /// </summary>
    /// <returns></returns>
    public Task NotifyNeedUpdateDisplayInfo()
    {
        return _liveIpcServer.NotifyAllClientsAsync(new HybridLiveMessage
        {
            Id = HybridLiveCustomText.NeedUpdateDisplayInfoNotifyId
        });
    }

    public void Dispose()
    {
        _liveIpcServer.Dispose();
    }
}
