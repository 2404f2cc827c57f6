using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using HybridClass.Models;

namespace HybridClass.UI;

/// <summary>Device lists, volumes, peeks and tests; refreshes the devices when opened and stops running tests on close.</summary>
public partial class HybridLiveSettingWindow
{
    public HybridLiveSettingWindow(DeviceViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        Loaded += (_, _) => UICommands.UpdateDeviceInfos?.Execute(null);
    }

    /// <summary>Only the user's choice reaches the source (SourceUpdated); a list refresh leaving nothing selected is ignored.</summary>
    private void OnDeviceSelected(object sender, DataTransferEventArgs e)
    {
        var comboBox = (ComboBox)sender;
        if (comboBox.SelectedItem != null) UICommands.DeviceSelected?.Execute(comboBox.Tag);
    }

    private void OnVolumeChanged(object sender, DataTransferEventArgs e) =>
        UICommands.SetAudioDeviceVolume?.Execute(((FrameworkElement)sender).Tag);

    private void OnTestChecked(object sender, RoutedEventArgs e) =>
        UICommands.StartDeviceTest?.Execute(((FrameworkElement)sender).Tag);

    private void OnTestUnchecked(object sender, RoutedEventArgs e) =>
        UICommands.StopDeviceTest?.Execute(((FrameworkElement)sender).Tag);

    protected override void OnClosed(EventArgs e)
    {
        if (MicrophoneTest.IsChecked == true) UICommands.StopDeviceTest?.Execute(AudioDeviceType.Microphone);
        if (SpeakerTest.IsChecked == true) UICommands.StopDeviceTest?.Execute(AudioDeviceType.Speaker);
        base.OnClosed(e);
    }
}

public class IwbLiveSettingWindow : HybridLiveSettingWindow
{
    private readonly bool? _showShareAfterClose;

    /// <summary>IwbLive pushes the screen: no camera row (row 0).</summary>
    public IwbLiveSettingWindow(DeviceViewModel viewModel, bool? showShareAfterClose) : base(viewModel)
    {
        _showShareAfterClose = showShareAfterClose;
        foreach (var row0 in ((Grid)Content).Children.OfType<FrameworkElement>().Where(e => Grid.GetRow(e) == 0)) row0.Visibility = Visibility.Collapsed;
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        if (_showShareAfterClose == true) UICommands.Share?.Execute(null);
    }
}
