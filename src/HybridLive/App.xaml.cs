/*
 * Starts the hybrid live shell as a single-instance WPF app: the constructor builds the view model
 * and its view provider, and startup opens the shared IPC server before starting the live module.
 */
using System.Windows;
using Cvte.Windows;

namespace HybridClass.Shell.HybridLive;

public partial class App : SingleInstanceApp
{
    public UI.HybridLiveViewModel ViewModel { get; }
    public HybridLiveViewProvider ViewProvider { get; }

    public App() : base("HybridClass_App_Startup")
    {
        ViewModel = new UI.HybridLiveViewModel();
        ViewProvider = new HybridLiveViewProvider(ViewModel);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        IPCServer.ServerProxy.Instance.Initialize();
        var module = new HybridLiveModule(ViewModel, ViewProvider);
        module.StartLive();
        base.OnStartup(e);
    }
}
