/*
 * Adapts the shared live module to the IWB view. Before live starts it updates the transformation
 * area; afterwards it excludes the live window from sharing, shows the status bar and toolbar, and
 * runs the Setting command. A successful course end closes the live room, and device selection is
 * routed to the live provider.
 */
using Cvte.Windows.Input;
using HybridClass.Core;
using HybridClass.Models;
using HybridClass.Models.Interfaces;
using HybridClass.Shell.LiveBase;
using HybridClass.UI;
using static HybridClass.UI.UICommands;

namespace HybridClass.Shell.IwbLive;

internal class IwbLiveModule : LiveModuleBase
{
    private readonly IwbLiveViewModel _viewModel;
    private readonly IwbLiveViewProvider _viewProvider;

    public IwbLiveModule(IwbLiveViewModel viewModel, IwbLiveViewProvider viewProvider)
        : base(viewModel, viewProvider)
    {
        _viewModel = viewModel;
        _viewProvider = viewProvider;

        // Runs after both fields are set, because the device handler reads _viewModel.
        InitializeCommands();
    }

    protected override void OnBeforeStartLive()
    {
        base.OnBeforeStartLive();
        _viewProvider.UpdateTransformationArea();
    }

    protected override void OnAfterStartLive()
    {
        base.OnAfterStartLive();
        _viewProvider.ExcludedLiveWindowShare();
        _viewModel.IsStatusBarVisible = true;
        _viewModel.IsToolbarVisible = true;
        Setting?.Execute(true);
    }

    public override void EndCourseSucceed(IResponse<EndCourseData> response)
    {
        // On a failed response this override does nothing.
        if (response.Success) CloseLiveRoom?.Execute(null);
    }

    private void InitializeCommands()
    {
        DeviceSelected = new DelegateCommand<MediaDeviceType>(OnDeviceSelected);
    }

    private void OnDeviceSelected(MediaDeviceType deviceType)
    {
        switch (deviceType)
        {
            case MediaDeviceType.Microphone:
                // Only microphone and speaker are handled, and the asynchronous device change is
                // not awaited.
                LiveProvider.SetLiveDeviceAsync(deviceType, _viewModel.DeviceViewModel.CurrentMicrophone);
                break;
            case MediaDeviceType.Speaker:
                LiveProvider.SetLiveDeviceAsync(deviceType, _viewModel.DeviceViewModel.CurrentSpeaker);
                break;
        }
    }
}
