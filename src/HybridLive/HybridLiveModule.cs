/*
 * Wires the hybrid layout's live module. Its constructor registers the layout, share-screen,
 * maximize and device-selection commands into UICommands, it fixes the capture area before
 * streaming starts, and it closes the room after a successful end of course. A layout change flows
 * from the command to the view provider and then, as the rect held in GlobalInformation, to the
 * live provider.
 */
using System.Windows;
using Cvte.Windows.Input;
using HybridClass.Models;
using HybridClass.Models.Interfaces;
using HybridClass.Shell.IPCServer;
using HybridClass.Shell.LiveBase;
using HybridClass.UI;
using static HybridClass.UI.UICommands;

namespace HybridClass.Shell.HybridLive;

internal class HybridLiveModule : LiveModuleBase
{
    private readonly HybridLiveViewModel _viewModel;
    private readonly HybridLiveViewProvider _viewProvider;

    public HybridLiveModule(HybridLiveViewModel viewModel, HybridLiveViewProvider viewProvider)
        : base(viewModel, viewProvider)
    {
        _viewModel = viewModel;
        _viewProvider = viewProvider;

        // Runs in the constructor, so creating this module replaces any commands another module
        // put in these slots.
        InitializeCommands();
    }

    protected override void OnBeforeStartLive()
    {
        base.OnBeforeStartLive();
        // 推流前先确定采集区域
        _viewProvider.UpdateLiveArea(LiveRoomLayoutType.SidebarShow);
    }

    public override async void EndCourseSucceed(IResponse<EndCourseData?> response)
    {
        // A failed end leaves the room open.
        if (!response.Success) return;
        // Waits at most 3 s for the IPC notice; the room closes whether the notice finished,
        // failed or timed out.
        await Task.WhenAny(ServerProxy.Instance.NotifyHybridLiveHasEnded(), Task.Delay(3 * 1000));
        CloseLiveRoom?.Execute(null);
    }

    private void InitializeCommands()
    {
        UpdateTransformationArea = new DelegateCommand<LiveRoomLayoutType>(OnUpdateTransformationArea);
        MaximizeLiveRoom = new DelegateCommand(OnMaximizeLiveRoom);
        EnterShareScreenMode = new DelegateCommand(_viewProvider.EnterShareScreenMode);
        ExitShareScreenMode = new DelegateCommand(_viewProvider.ExitShareScreenMode);
        DeviceSelected = new DelegateCommand<MediaDeviceType>(OnDeviceSelected);
    }

    private void OnUpdateTransformationArea(LiveRoomLayoutType layoutType)
    {
        _viewProvider.UpdateLiveArea(layoutType);
        // The view provider updates first so that the rect read here reflects the new layout; with
        // no LiveProvider only the layout changes.
        LiveProvider?.UpdateScreenCaptureRect(GlobalInformation.CaptureRect);
    }

    private void OnMaximizeLiveRoom()
    {
        if (Application.Current.MainWindow is { } mainWindow)
        {
            mainWindow.WindowState = WindowState.Maximized;
        }
    }

    private void OnDeviceSelected(MediaDeviceType deviceType)
    {
        // Any type other than Camera or Microphone takes the speaker.
        var device = deviceType switch
        {
            MediaDeviceType.Camera => _viewModel.DeviceViewModel.CurrentCamera,
            MediaDeviceType.Microphone => _viewModel.DeviceViewModel.CurrentMicrophone,
            _ => _viewModel.DeviceViewModel.CurrentSpeaker,
        };
        LiveProvider?.SetLiveDeviceAsync(deviceType, device);
    }
}
