/*
 * Writes each report call's details to the log. Exception reports go at error level, flow and
 * device reports at info level, each tagged with Report and a module or kind.
 */
namespace HybridClass.Models;

/// <summary>
/// Stand-in for the data-collection service, which is not rebuilt here: every report is logged.
/// </summary>
public static class Collections
{
    public static void ReportException(string module, string message, string type, string detail)
    {
        Log.Error($"[Report:{module}] {type} {message} {detail}");
    }

    public static void ReportFlowInfo(string type, string message, string detail)
    {
        Log.Message($"[Report:Flow] {type} {message} {detail}");
    }

    public static void ReportEnvironmentDeviceInfo(IEnumerable<LiveDeviceItem>? microphones,
                                                   IEnumerable<LiveDeviceItem>? speakers,
                                                   IEnumerable<LiveDeviceItem>? cameras)
    {
        // A null list gives an empty string, so every device group is still written. For example,
        // microphones named A and B give "A,B".
        static string Names(IEnumerable<LiveDeviceItem>? items) => string.Join(",", items?.Select(i => i.Name) ?? []);
        Log.Message($"[Report:Devices] microphones: {Names(microphones)}; speakers: {Names(speakers)}; cameras: {Names(cameras)}");
    }
}

/// <summary>
/// Exception that carries only a message.
/// </summary>
public class TokenExpireException : Exception
{
    public TokenExpireException(string message) : base(message)
    {
    }
}
