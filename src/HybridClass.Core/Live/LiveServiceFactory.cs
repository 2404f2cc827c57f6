/*
 * Supplies the program's single push-stream instance, created on first use, and the push settings
 * JSON for a live type.
 */
using HybridClass.Models;
using HybridClass.Models.Interfaces;
using LiveSdk;

namespace HybridClass.Core.Live;

public static class LiveServiceFactory
{
    private static readonly Lazy<ILiveProvider> ShareInstance = new(() => new LiveProviderStandIn());

    /// <summary>整个程序共用的一个推流实例</summary>
    public static ILiveProvider GetLiveShareInstance(LiveInfo liveInfo) => ShareInstance.Value;

    /// <summary>该直播类型的推流设置：1 互动直播（学生上台）降低分辨率与码率</summary>
    public static string GetLiveDynamicParams(int type) => type == 1
        ? """{"resolution":"1280x720","fps":15,"bitrate":1000}"""
        : """{"resolution":"1920x1080","fps":15,"bitrate":2000}""";
}
