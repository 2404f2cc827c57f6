using Newtonsoft.Json;

namespace HybridClass.Core.IM.General;

/// <summary>IM 房间信令：{action, content}</summary>
public class ImMessageFormat
{
    [JsonProperty("action")]
    public string Action { get; set; } = string.Empty;

    /// <summary>收到时是 JSON 对象，ToString() 得到它的 JSON 文本；发送时是 JSON 字符串</summary>
    [JsonProperty("content")]
    public object Content { get; set; } = null!;
}

public class MuteRemoteContent
{
    [JsonProperty("muteAudio")]
    public bool MuteAudio { get; set; }
}
