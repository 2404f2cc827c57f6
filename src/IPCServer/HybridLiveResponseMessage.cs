/*
 * Makes the message envelope usable as an IIpcResponseMessage, so HandleRequest can return it; the
 * response body comes from the library's JSON IPC serializer, not ToBinary. TryParse repeats the
 * base steps but deserialises into the response type, and hides the base method rather than
 * overriding it.
 */
using System;
using dotnetCampus.Ipc.Messages;
using dotnetCampus.Ipc.Serialization;
using HybridClass.Models;
using Newtonsoft.Json;
using System.Text;

namespace HybridClass.Shell.IPCServer;

[JsonObject]
internal class HybridLiveResponseMessage<TContent> : HybridLiveMessage<TContent>, IIpcResponseMessage where TContent : class
{
    /// <summary>
    /// JsonIgnore stops serialisation from reading this property, whose getter itself serialises
    /// the object.
    /// </summary>
    [JsonIgnore]
    IpcMessage IIpcResponseMessage.ResponseMessage => JsonIpcMessageSerializer.Serialize(nameof(IIpcResponseMessage.ResponseMessage), this);

    /// <summary>
    /// 尝试从<paramref name="ipcMessage" />里解析出<see cref="HybridLiveResponseMessage{TContent}" />
    /// </summary>
    /// <param name="ipcMessage"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    public new static bool TryParse(IpcMessage ipcMessage, out HybridLiveResponseMessage<TContent>? message)
    {
        message = null;
        try
        {
            var messageBody = ipcMessage.Body;
            var msgBytes = new byte[messageBody.Length];
            for (var i = 0; i < messageBody.Length; i++) msgBytes[i] = messageBody.Buffer[i + messageBody.Start];

            var msgString = Encoding.UTF8.GetString(msgBytes);
            if (string.IsNullOrWhiteSpace(msgString) ||
                msgString.StartsWith("Response\0\0\0\0\0\0\0\0K\0\0\0"))
            {
                Log.Message("[IpcService] 尝试解析接收的内容失败，非预期数据（" + msgString + ").");
                return false;
            }

            message =
                JsonConvert.DeserializeObject<HybridLiveResponseMessage<TContent>>(msgString);

            // As in the base, a blank id means failure even when deserialisation succeeded.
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
internal class HybridLiveResponseMessage : HybridLiveResponseMessage<object>
{
}
