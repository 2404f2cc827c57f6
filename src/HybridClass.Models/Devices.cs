/*
 * Enums and small classes describing audio and video devices, network quality and room join or
 * exit.
 */
namespace HybridClass.Models;

/// <summary>
/// Unknown is 0, so default(AudioDeviceType) is Unknown.
/// </summary>
public enum AudioDeviceType
{
    Unknown,
    Microphone,
    Speaker,
}

public enum MediaDeviceType
{
    Camera,
    Microphone,
    Speaker,
}

public enum MediaDeviceState
{
    Insert,
    Remove,
}

public enum MicrophoneState
{
    On,
    Muted,
    Disconnected,
}

public enum DeviceDetectionState
{
    NotDetected,
    NotFound,
    Found,
}

/// <summary>
/// Unknown is 0 and therefore the default value.
/// </summary>
public enum NetworkQuality
{
    Unknown,
    Excellent,
    Good,
    Poor,
    Bad,
    Down,
}

public enum RoomNotifyType
{
    Join,
    Exit,
}

public class LiveDeviceItem
{
    public string Pid { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Formatting an item as text shows its Name.
    /// </summary>
    public override string ToString() => Name;
}

public class MediaDeviceCollection
{
    public List<LiveDeviceItem> Devices { get; set; } = new();

    /// <summary>
    /// May be null when no device is current.
    /// </summary>
    public LiveDeviceItem? CurrentDevice { get; set; }
}
