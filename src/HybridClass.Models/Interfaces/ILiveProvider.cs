/*
 * Contract for the push-stream SDK. It starts and stops pushing a screen capture, and shows or
 * stops a remote user's stream in a window handle. It also chooses, enables and tests devices,
 * sets volumes, excludes windows from sharing and plays a sound file. Events report remote video
 * availability, audio peaks in class and during device tests, local network quality, and device
 * insertion or removal.
 */
using HybridClass.Models.EventArgs;

namespace HybridClass.Models.Interfaces;

/// <summary>推流 SDK：设备、推流与远端画面</summary>
public interface ILiveProvider : IDisposable
{
    event EventHandler<UserVideoEventArgs>? OnUserVideoAvailable;

    event EventHandler<AudioDevicePeekChangedEventArgs>? AudioDevicePeekChanged;

    event EventHandler<AudioDevicePeekChangedEventArgs>? AudioDeviceTestPeekChanged;

    event EventHandler<NetworkQualityChangedEventArgs>? NetworkQualityChanged;

    event EventHandler<DeviceStateChangedEventArgs>? DeviceStateChanged;

    /// <summary>
    /// dynamicParams takes a settings JSON string like the ones
    /// LiveServiceFactory.GetLiveDynamicParams returns.
    /// </summary>
    Task StartPushAsync(string pushParam, string dynamicParams);

    Task StopPushAsync();

    /// <summary>
    /// Takes screen-pixel coordinates, as held in GlobalInformation.CaptureRect.
    /// </summary>
    void UpdateScreenCaptureRect(CaptureRect rect);

    Task StartRemoteStreamAsync(string userId, IntPtr windowHandle);

    Task StopRemoteStreamAsync(string userId);

    Task<MediaDeviceCollection> GetDeviceInfos(MediaDeviceType deviceType);

    Task SetLiveDeviceAsync(MediaDeviceType deviceType, LiveDeviceItem? device);

    Task SetDeviceEnableAsync(MediaDeviceType deviceType, bool enable);

    Task<uint> GetCurrentAudioDeviceVolume(AudioDeviceType deviceType);

    void SetCurrentAudioDeviceVolume(AudioDeviceType deviceType, uint volume);

    Task StartMicrophoneDeviceTestAsync();

    Task StopMicrophoneDeviceTestAsync();

    Task StartSpeakerDeviceTestAsync(string filePath);

    Task StopSpeakerDeviceTestAsync();

    void AddExcludedShareWindows(List<IntPtr>? windows);

    void RemoveExcludedShareWindows(List<IntPtr>? windows);

    void PlayMusic(string filePath, bool once);
}
