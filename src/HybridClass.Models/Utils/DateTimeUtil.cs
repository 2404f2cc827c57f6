/*
 * Converts a DateTime to Unix milliseconds, honouring its Kind.
 */
namespace HybridClass.Models.Utils;

public static class DateTimeUtil
{
    /// <summary>Unix 时间戳（毫秒）</summary>
    public static long ToTimestamp(DateTime time) => new DateTimeOffset(time).ToUnixTimeMilliseconds();
}
