/*
 * Defines the JSON envelope exchanged with IPC clients: id, session GUID, target process id and
 * typed content. ToBinary turns it into UTF-8 JSON bytes with Json.NET, and TryParse reverses that
 * from an IpcMessage body, reporting success only for a non-blank id. The non-generic subclass
 * fixes the content to object for callers that need only the envelope.
 */
using System;
using dotnetCampus.Ipc.Messages;
using HybridClass.Models;
using Newtonsoft.Json;
using System.Text;

namespace HybridClass.Shell.IPCServer;

[JsonObject]
internal class HybridLiveMessage<TContent> where TContent : class
{
    public HybridLiveMessage()
    {
        // Json.NET also runs this constructor when deserialising, so the fresh GUID survives only
        // if the JSON has no sessionId.
        SessionId = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// 消息编号
    /// </summary>
    [JsonProperty("id")]
    public virtual string? Id { get; set; }

    [JsonProperty("sessionId")]
    public string SessionId { get; set; }

    /// <summary>
    /// 目标进程的Id
    /// </summary>
    [JsonProperty("targetProcessId")]
    public int TargetProcessId { get; set; }

    /// <summary>
    /// 消息内容
    /// </summary>
    [JsonProperty("content")]
    public TContent? Content { get; set; }

    /// <summary>
    /// 转换成通用的IPC内容
    /// </summary>
    /// <returns></returns>
    public byte[] ToBinary()
    {
        var content = JsonConvert.SerializeObject(this);
        return Encoding.UTF8.GetBytes(content);
    }

    /// <summary>
    /// 尝试从<paramref name="ipcMessage" />里解析出<see cref="HybridLiveMessage{TContent}" />
    /// </summary>
    /// <param name="ipcMessage"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    public static bool TryParse(IpcMessage ipcMessage, out HybridLiveMessage<TContent>? message)
    {
        message = null;
        try
        {
            var messageBody = ipcMessage.Body;
            var msgBytes = new byte[messageBody.Length];
            // Copies the body's slice of the shared buffer, Length bytes from Start, into its own
            // array.
            for (var i = 0; i < messageBody.Length; i++) msgBytes[i] = messageBody.Buffer[i + messageBody.Start];

            var msgString = Encoding.UTF8.GetString(msgBytes);
            // Blank text and text opening with the fixed response prefix are logged and rejected
            // before JSON parsing.
            if (string.IsNullOrWhiteSpace(msgString) ||
                msgString.StartsWith("Response\0\0\0\0\0\0\0\0K\0\0\0"))
            {
                Log.Message("[IpcService] 尝试解析接收的内容失败，非预期数据（" + msgString + ").");
                return false;
            }

            message =
                JsonConvert.DeserializeObject<HybridLiveMessage<TContent>>(msgString);

            // A parsed message with a blank id stays in message, but the call still returns false.
            return !string.IsNullOrWhiteSpace(message?.Id);
        }
        catch (Exception e)
        {
            Log.Error("[IpcService] 尝试解析接收的内容失败，非预期数据. ", e);
            return false;
        }
    }
}

[JsonObject]
internal class HybridLiveMessage : HybridLiveMessage<object>
{
}
