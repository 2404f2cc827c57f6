/*
 * Appends one line per call to HybridClass.log in the program's base directory. Each line holds
 * the local time to the millisecond, the level and the message.
 */
namespace HybridClass.Models;

/// <summary>
/// Writes timestamped lines into a log file beside the program.
/// </summary>
public static class Log
{
    private static readonly object Lock = new();
    private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "HybridClass.log");

    public static void Message(string message) => Write("INFO", message);

    public static void Error(string message) => Write("ERROR", message);

    /// <summary>
    /// The exception's ToString, with type, message and stack trace, follows the message in the
    /// same entry.
    /// </summary>
    public static void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");

    private static void Write(string level, string message)
    {
        try
        {
            // The lock keeps lines written by threads in this process from interleaving.
            lock (Lock)
            {
                File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
        catch (IOException)
        {
            // 日志不可写时不影响直播
        }
    }
}
