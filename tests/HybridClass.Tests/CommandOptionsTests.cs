/*
 * Checks that CommandOptions.Parse skips the executable name given first, reads each option's
 * following value, treats --hasAdClass with no value as true, reads "false" after
 * --interactiveLive as false, and drops the trailing slash from the server URL.
 */
using HybridClass.Models;

namespace HybridClass.Tests.Options;

public class CommandOptionsTests
{
    [Fact]
    public void Parse_ReadsEveryOption()
    {
        var options = CommandOptions.Parse(["HybridLive.exe", "--liveId", "course-1", "--userId", "teacher-1",
                                            "--server", "http://127.0.0.1:5080/", "--hasAdClass", "--interactiveLive", "false"]);

        Assert.Equal("course-1", options.LiveId);
        Assert.Equal("teacher-1", options.UserId);
        Assert.Equal("http://127.0.0.1:5080", options.ServerUrl);
        Assert.True(options.HasAdClass);
        Assert.False(options.IsInteractiveLive);
    }
}
