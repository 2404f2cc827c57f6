// Stands in for the IPC library over named pipes: the messages and the request handler.
using dotnetCampus.Ipc.Context;

namespace dotnetCampus.Ipc
{
    public interface IIpcRequestHandler
    {
        Task<Messages.IIpcResponseMessage> HandleRequest(IIpcRequestContext requestContext);
    }
}

namespace dotnetCampus.Ipc.Messages
{
    public readonly record struct IpcMessageBody(byte[] Buffer, int Start, int Length)
    {
        public IpcMessageBody(byte[] buffer) : this(buffer, 0, buffer.Length)
        {
        }
    }

    public class IpcMessage(string tag, IpcMessageBody body)
    {
        public IpcMessage(string tag, byte[] body) : this(tag, new IpcMessageBody(body))
        {
        }

        public string Tag { get; } = tag;

        public IpcMessageBody Body { get; } = body;
    }

    public interface IIpcResponseMessage
    {
        IpcMessage ResponseMessage { get; }
    }

    public interface IPeerMessageArgs
    {
        IpcMessage Message { get; }

        string PeerName { get; }
    }

    internal record PeerMessageArgs(IpcMessage Message, string PeerName) : IPeerMessageArgs;
}

namespace dotnetCampus.Ipc.Serialization
{
    using System.Text;
    using dotnetCampus.Ipc.Messages;
    using Newtonsoft.Json;

    public static class JsonIpcMessageSerializer
    {
        public static IpcMessage Serialize(string tag, object value) =>
            new(tag, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
    }
}
