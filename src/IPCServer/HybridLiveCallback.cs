/*
 * Receives the notifications routed by the IPC server, logs each one, and queues the resulting UI
 * work asynchronously on the WPF dispatcher, where the UI commands run.
 */
using System.Windows;
using HybridClass.Models;
using HybridClass.UI;

namespace HybridClass.Shell.IPCServer;

internal class HybridLiveCallback : IHybridLiveCallback
{
    public void OnStopHybridLive()
    {
        Log.Message("接收到客户端的消息回调：StopHybridLive");
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            UICommands.EndCourse?.Execute(null);
        });
    }

    public void OnUpdateDisplayInfo(DisplayInfo data)
    {
        Log.Message("接收到客户端的消息回调：UpdateDisplayInfo");
        // With no current Application the update is dropped, so neither the stored display info
        // nor the activity button visibility changes.
        Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            GlobalInformation.DisplayInfo = data;
            UICommands.UpdateActivityButtonVisibilityCommand?.Execute(data);
        });
    }
}
