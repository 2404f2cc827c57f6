/*
 * Hands out one IM instance for the whole program. It is created on the first request, and every
 * call returns that same object whatever ImInfo is passed.
 */
using HybridClass.Models;
using HybridClass.Models.Interfaces;
using LiveSdk;

namespace HybridClass.Core.IM;

public static class ImServiceFactory
{
    private static readonly Lazy<IInstantMessaging> ShareInstance = new(() => new InstantMessagingStandIn());

    /// <summary>整个程序共用的一个 IM 实例</summary>
    public static IInstantMessaging GetIMShareInstance(ImInfo imInfo) => ShareInstance.Value;
}
