/*
 * Immutable payloads for the events of the IM and push-stream interfaces; each sets its values
 * once in the constructor and exposes them read-only. RoomMessageEventArgs carries a chat message
 * and RoomCommandEventArgs a raw command string. RoomNotifyEventArgs carries a join or exit with
 * an optional user id. The rest report video availability, audio peak levels, local network
 * quality, and device insertion or removal.
 */
namespace HybridClass.Models.EventArgs;

public class RoomMessageEventArgs : System.EventArgs
{
    public RoomMessageEventArgs(ChatMessage chatMessage) => ChatMessage = chatMessage;

    public ChatMessage ChatMessage { get; }
}

public class RoomCommandEventArgs : System.EventArgs
{
    public RoomCommandEventArgs(string command) => Command = command;

    public string Command { get; }
}

public class RoomNotifyEventArgs : System.EventArgs
{
    public RoomNotifyEventArgs(RoomNotifyType notifyType, string? uid)
    {
        NotifyType = notifyType;
        Uid = uid;
    }

    public RoomNotifyType NotifyType { get; }

    /// <summary>
    /// May be null, so handlers check it before use.
    /// </summary>
    public string? Uid { get; }
}

public class UserVideoEventArgs : System.EventArgs
{
    public UserVideoEventArgs(string userId, bool available)
    {
        UserId = userId;
        Available = available;
    }

    public string UserId { get; }

    public bool Available { get; }
}

public class AudioDevicePeekChangedEventArgs : System.EventArgs
{
    public AudioDevicePeekChangedEventArgs(AudioDeviceType deviceType, string? userId, double peek)
    {
        DeviceType = deviceType;
        UserId = userId;
        Peek = peek;
    }

    public AudioDeviceType DeviceType { get; }

    /// <summary>远端用户 id，本地设备为空</summary>
    public string? UserId { get; }

    public double Peek { get; }

    /// <summary>
    /// True for null or empty, so an empty id counts as a local device just like null.
    /// </summary>
    public bool IsLocalAudioDevice() => string.IsNullOrEmpty(UserId);
}

public class NetworkQualityChangedEventArgs : System.EventArgs
{
    public NetworkQualityChangedEventArgs(NetworkQuality localNetworkQuality) => LocalNetworkQuality = localNetworkQuality;

    public NetworkQuality LocalNetworkQuality { get; }
}

public class DeviceStateChangedEventArgs : System.EventArgs
{
    public DeviceStateChangedEventArgs(MediaDeviceType deviceType, MediaDeviceState deviceState, string deviceId)
    {
        DeviceType = deviceType;
        DeviceState = deviceState;
        DeviceId = deviceId;
    }

    public MediaDeviceType DeviceType { get; }

    public MediaDeviceState DeviceState { get; }

    /// <summary>
    /// Identifies the device that was inserted or removed.
    /// </summary>
    public string DeviceId { get; }
}
