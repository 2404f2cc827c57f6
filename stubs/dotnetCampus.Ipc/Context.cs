// Stands in for the IPC library over named pipes: its settings and what a request carries.
using dotnetCampus.Ipc.Messages;
using dotnetCampus.Ipc.Pipes;
using dotnetCampus.Ipc.Threading;

namespace dotnetCampus.Ipc.Context
{
    public class IpcConfiguration
    {
        /// <summary>A peer that connects again under the same name keeps its <see cref="PeerProxy" />.</summary>
        public bool AutoReconnectPeers { get; set; }

        public IIpcRequestHandler? DefaultIpcRequestHandler { get; set; }

        public IpcTaskScheduling IpcTaskScheduling { get; set; }
    }

    public interface IIpcRequestContext
    {
        IpcMessage Message { get; }

        PeerProxy Peer { get; }
    }

    internal record IpcRequestContext(IpcMessage Message, PeerProxy Peer) : IIpcRequestContext;
}

namespace dotnetCampus.Ipc.Threading
{
    public enum IpcTaskScheduling
    {
        /// <summary>A peer's messages are handled one at a time, in the order they came.</summary>
        LocalOneByOne,
    }
}
