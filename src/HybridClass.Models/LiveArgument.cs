/*
 * Parameters fetched before a class goes live: teacher, forbidden actions, server and class times,
 * course name, and the IM and push settings. ServerTime is in milliseconds while the class
 * timestamps are in seconds, so multiply seconds by 1000 before comparing them.
 */
namespace HybridClass.Models;

/// <summary>开启直播所需的参数</summary>
public class LiveArgument
{
    public TeacherInfo TeacherInfo { get; set; } = new();

    public List<ForbiddenAction> ForbiddenActions { get; set; } = new();

    /// <summary>服务器时间（毫秒）</summary>
    public long ServerTime { get; set; }

    /// <summary>实际开课时间（秒）</summary>
    public long ActualStartTimestamp { get; set; }

    /// <summary>计划开课时间（秒）</summary>
    public long StartTimestamp { get; set; }

    /// <summary>计划下课时间（秒）</summary>
    public long EndTimestamp { get; set; }

    public string CourseName { get; set; } = string.Empty;

    /// <summary>
    /// The type of argument ImServiceFactory.GetIMShareInstance takes.
    /// </summary>
    public ImInfo ImInfo { get; set; } = new();

    /// <summary>
    /// The type of argument LiveServiceFactory.GetLiveShareInstance takes.
    /// </summary>
    public LiveInfo LiveInfo { get; set; } = new();
}

public class TeacherInfo
{
    public string Name { get; set; } = string.Empty;
}

public class ForbiddenAction
{
    public ForbiddenActionType Type { get; set; }
}

public enum ForbiddenActionType
{
    DisableStage,
    DisableSendMessage,
}

/// <summary>即时通讯的登录信息</summary>
public class ImInfo
{
    /// <summary>加入 IM 房间的参数</summary>
    public string Param { get; set; } = string.Empty;
}

/// <summary>推流信息</summary>
public class LiveInfo
{
    /// <summary>
    /// 1 selects the 1280x720 push settings in GetLiveDynamicParams; any other value selects
    /// 1920x1080.
    /// </summary>
    public int Type { get; set; }

    public string PushParam { get; set; } = string.Empty;

    public override string ToString() => $"LiveInfo(Type={Type}, PushParam={PushParam})";
}
