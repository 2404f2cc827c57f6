/*
 * Single-instance WPF entry for the IWB live shell, mirroring the hybrid live app: startup opens
 * the shared IPC server, then starts the IWB live module.
 */
using System.Windows;
using Cvte.Windows;
using HybridClass.UI;

namespace HybridClass.Shell.IwbLive;

public partial class App : SingleInstanceApp
{
    public IwbLiveViewModel ViewModel { get; }
    public IwbLiveViewProvider ViewProvider { get; }

    /// <summary>
    /// Uses the same single-instance key as the hybrid live app.
    /// </summary>
    public App() : base("HybridClass_App_Startup")
    {
        ViewModel = new IwbLiveViewModel();
        ViewProvider = new IwbLiveViewProvider(ViewModel);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        IPCServer.ServerProxy.Instance.Initialize();
        var module = new IwbLiveModule(ViewModel, ViewProvider);
        module.StartLive();
        base.OnStartup(e);
    }
}
