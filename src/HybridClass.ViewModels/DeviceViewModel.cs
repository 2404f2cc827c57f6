/*
 * Bindable device state for the settings window: device lists, the current choice of each device,
 * detection states, volumes and peak levels. It also ties the microphone state to whether a
 * microphone is selected.
 */
using System.Collections.ObjectModel;
using HybridClass.Models;

namespace HybridClass.UI;

public class DeviceViewModel : ViewModelBase
{
    /// <summary>
    /// The lists can be replaced as a whole; replacing one raises a change, so bindings follow the
    /// new collection.
    /// </summary>
    public ObservableCollection<LiveDeviceItem> CameraDeviceItems { get; set => SetProperty(ref field, value); } = new();

    public ObservableCollection<LiveDeviceItem> MicrophoneDeviceItems { get; set => SetProperty(ref field, value); } = new();

    public ObservableCollection<LiveDeviceItem> SpeakerDeviceItems { get; set => SetProperty(ref field, value); } = new();

    public LiveDeviceItem? CurrentCamera { get; set => SetProperty(ref field, value); }

    /// <summary>没有麦克风时 CurrentMicrophoneState 为 Disconnected，再有麦克风时回到 On</summary>
    public LiveDeviceItem? CurrentMicrophone
    {
        get;
        set
        {
            // The state check after this runs even when the value did not change.
            SetProperty(ref field, value);
            // Null always gives Disconnected. A device lifts only Disconnected back to On, and any
            // other state is kept.
            if (value == null) CurrentMicrophoneState = MicrophoneState.Disconnected;
            else if (CurrentMicrophoneState == MicrophoneState.Disconnected) CurrentMicrophoneState = MicrophoneState.On;
        }
    }

    public LiveDeviceItem? CurrentSpeaker { get; set => SetProperty(ref field, value); }

    public DeviceDetectionState CameraDetectionState { get; set => SetProperty(ref field, value); }

    public DeviceDetectionState MicrophoneDetectionState { get; set => SetProperty(ref field, value); }

    public DeviceDetectionState SpeakerDetectionState { get; set => SetProperty(ref field, value); }

    public uint CurrentMicrophoneVolume { get; set => SetProperty(ref field, value); }

    public uint CurrentSpeakerVolume { get; set => SetProperty(ref field, value); }

    public double CurrentMicrophonePeek { get; set => SetProperty(ref field, value); }

    public double CurrentSpeakerPeek { get; set => SetProperty(ref field, value); }

    public double CurrentMicrophoneTestPeek { get; set => SetProperty(ref field, value); }

    public double CurrentSpeakerTestPeek { get; set => SetProperty(ref field, value); }

    public MicrophoneState CurrentMicrophoneState { get; set => SetProperty(ref field, value); }
}
