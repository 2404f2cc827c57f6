// Stands in for the streaming SDK (devices, push, remote video rendering), which is not rebuilt: it keeps the state
// the calls set, and while pushing polls the backend replacement's stream event queue of the course and raises its events.
using HybridClass.Models;
using HybridClass.Models.EventArgs;
using HybridClass.Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LiveSdk;

/// <summary>
/// Stream events: {type: "video", uid, available}, {type: "peek", deviceType: "Microphone"|"Speaker", uid (none: local), peek},
/// {type: "networkQuality", quality: "Good"...}, {type: "device", deviceType: "Camera"..., state: "Insert"|"Remove", deviceId, name}.
/// </summary>
public sealed class LiveProviderStandIn : ILiveProvider
{
    private readonly object _lock = new();
    private readonly EventQueuePoller _poller = new("stream");
    private readonly Dictionary<MediaDeviceType, List<LiveDeviceItem>> _devices = new();
    private readonly Dictionary<MediaDeviceType, LiveDeviceItem?> _currentDevices = new();
    private readonly Dictionary<MediaDeviceType, bool> _enabled = new();
    private readonly Dictionary<AudioDeviceType, uint> _volumes = new() { [AudioDeviceType.Microphone] = 80, [AudioDeviceType.Speaker] = 80 };
    private readonly HashSet<AudioDeviceType> _testing = new();
    private readonly HashSet<IntPtr> _excludedWindows = new();
    private readonly Dictionary<string, IntPtr> _remoteStreams = new();
    private bool _isPushing;
    private CaptureRect _captureRect = new();

    public LiveProviderStandIn()
    {
        foreach (var type in Enum.GetValues<MediaDeviceType>())
        {
            var device = new LiveDeviceItem { Pid = "builtin-" + type.ToString().ToLowerInvariant(), Name = "内置" + type };
            _devices[type] = new List<LiveDeviceItem> { device };
            _currentDevices[type] = device;
            _enabled[type] = true;
        }
    }

    public event EventHandler<UserVideoEventArgs>? OnUserVideoAvailable;

    public event EventHandler<AudioDevicePeekChangedEventArgs>? AudioDevicePeekChanged;

    public event EventHandler<AudioDevicePeekChangedEventArgs>? AudioDeviceTestPeekChanged;

    public event EventHandler<NetworkQualityChangedEventArgs>? NetworkQualityChanged;

    public event EventHandler<DeviceStateChangedEventArgs>? DeviceStateChanged;

    public Task StartPushAsync(string pushParam, string dynamicParams)
    {
        Log.Message($"[LiveSdk] 开始推流 {pushParam} {dynamicParams}");
        _isPushing = true;
        _poller.Start(Raise);
        return Task.CompletedTask;
    }

    public Task StopPushAsync()
    {
        Log.Message("[LiveSdk] 停止推流");
        _isPushing = false;
        _poller.Stop();
        return Task.CompletedTask;
    }

    public void UpdateScreenCaptureRect(CaptureRect rect)
    {
        _captureRect = rect;
        Log.Message($"[LiveSdk] 采集区域 {rect} 推流中 {_isPushing}");
    }

    public Task StartRemoteStreamAsync(string userId, IntPtr windowHandle)
    {
        lock (_lock) _remoteStreams[userId] = windowHandle;
        return Task.CompletedTask;
    }

    public Task StopRemoteStreamAsync(string userId)
    {
        lock (_lock) _remoteStreams.Remove(userId);
        return Task.CompletedTask;
    }

    public Task<MediaDeviceCollection> GetDeviceInfos(MediaDeviceType deviceType)
    {
        lock (_lock)
        {
            return Task.FromResult(new MediaDeviceCollection
            {
                Devices = _devices[deviceType].ToList(),
                CurrentDevice = _currentDevices[deviceType],
            });
        }
    }

    public Task SetLiveDeviceAsync(MediaDeviceType deviceType, LiveDeviceItem? device)
    {
        lock (_lock) _currentDevices[deviceType] = device;
        return Task.CompletedTask;
    }

    public Task SetDeviceEnableAsync(MediaDeviceType deviceType, bool enable)
    {
        lock (_lock) _enabled[deviceType] = enable;
        return Task.CompletedTask;
    }

    public Task<uint> GetCurrentAudioDeviceVolume(AudioDeviceType deviceType)
    {
        lock (_lock) return Task.FromResult(_volumes.GetValueOrDefault(deviceType));
    }

    public void SetCurrentAudioDeviceVolume(AudioDeviceType deviceType, uint volume)
    {
        lock (_lock) _volumes[deviceType] = volume;
    }

    public Task StartMicrophoneDeviceTestAsync() => SetTesting(AudioDeviceType.Microphone, true);

    public Task StopMicrophoneDeviceTestAsync() => SetTesting(AudioDeviceType.Microphone, false);

    public Task StartSpeakerDeviceTestAsync(string filePath)
    {
        Play(filePath);
        return SetTesting(AudioDeviceType.Speaker, true);
    }

    public Task StopSpeakerDeviceTestAsync() => SetTesting(AudioDeviceType.Speaker, false);

    public void AddExcludedShareWindows(List<IntPtr>? windows)
    {
        lock (_lock) _excludedWindows.UnionWith(windows ?? new List<IntPtr>());
    }

    public void RemoveExcludedShareWindows(List<IntPtr>? windows)
    {
        lock (_lock) _excludedWindows.ExceptWith(windows ?? new List<IntPtr>());
    }

    public void PlayMusic(string filePath, bool once) => Play(filePath);

    /// <summary>Nothing is played: the file is only looked for.</summary>
    private static void Play(string filePath)
    {
        if (File.Exists(filePath)) Log.Message($"[LiveSdk] 播放 {filePath}");
        else Log.Error($"[LiveSdk] 要播放的文件不存在 {filePath}");
    }

    public void Dispose() => _poller.Stop();

    private Task SetTesting(AudioDeviceType deviceType, bool on)
    {
        lock (_lock)
        {
            if (on) _testing.Add(deviceType);
            else _testing.Remove(deviceType);
        }

        return Task.CompletedTask;
    }

    private void Raise(JObject e)
    {
        var uid = (string?)e["uid"];
        switch ((string?)e["type"])
        {
            case "video":
                OnUserVideoAvailable?.Invoke(this, new UserVideoEventArgs(uid!, (bool)e["available"]!));
                break;
            case "peek":
                var args = new AudioDevicePeekChangedEventArgs(e["deviceType"]!.ToObject<AudioDeviceType>(), uid, (double)e["peek"]!);
                AudioDevicePeekChanged?.Invoke(this, args);
                bool testing;
                lock (_lock) testing = _testing.Contains(args.DeviceType);
                if (testing && args.IsLocalAudioDevice()) AudioDeviceTestPeekChanged?.Invoke(this, args);
                break;
            case "networkQuality":
                NetworkQualityChanged?.Invoke(this, new NetworkQualityChangedEventArgs(e["quality"]!.ToObject<NetworkQuality>()));
                break;
            case "device":
                var type = e["deviceType"]!.ToObject<MediaDeviceType>();
                var state = e["state"]!.ToObject<MediaDeviceState>();
                var id = (string)e["deviceId"]!;
                UpdateDevices(type, state, id, (string?)e["name"] ?? id);
                DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(type, state, id));
                break;
            default:
                Log.Error("[LiveSdk] 不认识的事件 " + e.ToString(Formatting.None));
                break;
        }
    }

    private void UpdateDevices(MediaDeviceType type, MediaDeviceState state, string id, string name)
    {
        lock (_lock)
        {
            var devices = _devices[type];
            if (state == MediaDeviceState.Insert && devices.All(d => d.Pid != id))
            {
                devices.Add(new LiveDeviceItem { Pid = id, Name = name });
                _currentDevices[type] ??= devices[^1];
            }

            if (state == MediaDeviceState.Remove && devices.RemoveAll(d => d.Pid == id) > 0 && _currentDevices[type]?.Pid == id)
            {
                _currentDevices[type] = devices.FirstOrDefault();
            }
        }
    }
}
