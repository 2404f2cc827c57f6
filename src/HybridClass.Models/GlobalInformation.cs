/*
 * Process-wide state: command-line options parsed when the static class is first used, plus
 * settable teacher name, recorder id, capture area and whiteboard display info.
 * CommandOptions.Parse walks the arguments once. It reads a switch's value from the next argument
 * unless that argument starts with "--".
 */
namespace HybridClass.Models;

public static class GlobalInformation
{
    /// <summary>
    /// GetCommandLineArgs puts the program path first. It matches no switch and is skipped.
    /// </summary>
    public static CommandOptions CommandOptions { get; set; } = CommandOptions.Parse(Environment.GetCommandLineArgs());

    public static string TeacherName { get; set; } = string.Empty;

    /// <summary>录制端的用户 id，它的视频不作为学生上台处理</summary>
    public static string? RecorderId { get; set; }

    /// <summary>推流的屏幕采集区域（屏幕像素）</summary>
    public static CaptureRect CaptureRect { get; set; } = new();

    /// <summary>白板程序通过 IPC 发来的显示信息</summary>
    public static DisplayInfo? DisplayInfo { get; set; }
}

/// <summary>
/// Options from the command line: --liveId, --userId, --server, --hasAdClass, --interactiveLive.
/// </summary>
public class CommandOptions
{
    public string LiveId { get; set; } = string.Empty;

    public string UserId { get; set; } = string.Empty;

    public bool HasAdClass { get; set; }

    public bool IsInteractiveLive { get; set; }

    /// <summary>后台服务地址</summary>
    public string ServerUrl { get; set; } = "http://localhost:5080";

    public static CommandOptions Parse(string[] args)
    {
        var options = new CommandOptions();
        for (var i = 0; i < args.Length; i++)
        {
            // Example: ["--liveId", "L1", "--hasAdClass", "--server", "S/"] gives LiveId L1,
            // HasAdClass true (its next argument starts with --) and ServerUrl S.
            var value = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[i + 1] : null;
            switch (args[i])
            {
                case "--liveId":
                    // Without a value, the previous setting stays. A repeated switch ends with its
                    // last value.
                    options.LiveId = value ?? options.LiveId;
                    break;
                case "--userId":
                    options.UserId = value ?? options.UserId;
                    break;
                case "--server":
                    options.ServerUrl = value?.TrimEnd('/') ?? options.ServerUrl;
                    break;
                case "--hasAdClass":
                    // Only the exact text "false" turns the flag off. A missing value, "true" or
                    // "yes" all turn it on, and any value given is consumed.
                    options.HasAdClass = value != "false";
                    break;
                case "--interactiveLive":
                    options.IsInteractiveLive = value != "false";
                    break;
                default:
                    // Unknown arguments are skipped one at a time, so a value following one is
                    // also skipped on its own.
                    continue;
            }

            // Steps over the value so it is not read as a switch.
            if (value != null) i++;
        }

        return options;
    }
}

public class CaptureRect
{
    public int Left { get; set; }
    public int Top { get; set; }
    public int Right { get; set; }
    public int Bottom { get; set; }

    public override string ToString() => $"({Left},{Top},{Right},{Bottom})";
}

public enum LiveRoomLayoutType
{
    FullScreen,
    SidebarShow,
    SidebarHidden,
}

/// <summary>白板程序当前的显示信息</summary>
public class DisplayInfo
{
    public string? CoursewareId { get; set; }

    /// <summary>当前页面上的课堂活动，没有时为 null</summary>
    public ActivityQuestionData? Activity { get; set; }
}
