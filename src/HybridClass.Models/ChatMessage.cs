/*
 * Chat message model. The fields that come from the server are fixed at construction, while the
 * display name and read state are set afterwards.
 */
using Newtonsoft.Json;

namespace HybridClass.Models;

public class ChatMessage
{
    /// <summary>
    /// Json.NET picks this constructor when history is deserialized, matching JSON keys to the
    /// parameter names.
    /// </summary>
    [JsonConstructor]
    public ChatMessage(string userId, string messageId, string message, ulong timestamp)
    {
        UserId = userId;
        MessageId = messageId;
        Message = message;
        Timestamp = timestamp;
    }

    public string UserId { get; }

    public string MessageId { get; }

    public string Message { get; }

    public ulong Timestamp { get; }

    public string UserName { get; set; } = string.Empty;

    public bool HasBeenRead { get; set; }

    /// <summary>
    /// Evaluated on each read against the current command-line user id.
    /// </summary>
    public bool IsCurrentUser => UserId == GlobalInformation.CommandOptions.UserId;
}

/// <summary>全体禁言开启或关闭的提示消息</summary>
public class MuteChatMessage : ChatMessage
{
    /// <summary>
    /// Has empty user and message ids and a millisecond timestamp of now, and starts marked read.
    /// </summary>
    public MuteChatMessage(bool isChatOn)
        : base(string.Empty, string.Empty, isChatOn ? "已取消全体禁言" : "已开启全体禁言",
               (ulong)Utils.DateTimeUtil.ToTimestamp(DateTime.Now))
    {
        HasBeenRead = true;
    }
}
