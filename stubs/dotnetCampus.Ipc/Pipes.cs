// Stands in for the IPC library over named pipes: the server and its peers.
// On the pipe a peer first sends its name (a string), then frames; both ways a frame is
// kind (byte) + request id (int32) + tag (string) + body (int32 length + bytes), a string being
// int32 length + UTF-8 bytes, little-endian. A request frame is answered by a response frame
// with the same id.
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using dotnetCampus.Ipc.Context;
using dotnetCampus.Ipc.Messages;

namespace dotnetCampus.Ipc.Pipes;

public class PeerConnectedArgs(PeerProxy peer) : EventArgs
{
    public PeerProxy Peer { get; } = peer;
}

public class IpcProvider(string pipeName, IpcConfiguration configuration) : IDisposable
{
    private readonly Dictionary<string, PeerProxy> _peers = new();
    private readonly CancellationTokenSource _cancellation = new();
    private NamedPipeServerStream? _listening;
    private bool _disposed;

    public string PipeName { get; } = pipeName;

    public IpcConfiguration IpcConfiguration { get; } = configuration;

    public event EventHandler<PeerConnectedArgs>? PeerConnected;

    // Off the caller's (UI) thread, so that peers are accepted and read while it is busy.
    public void StartServer() => _ = Task.Run(ListenAsync);

    private async Task ListenAsync()
    {
        while (true)
        {
            NamedPipeServerStream pipe;
            lock (_peers)
            {
                if (_disposed) return;
                pipe = _listening = new NamedPipeServerStream(PipeName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            }

            try
            {
                await pipe.WaitForConnectionAsync(_cancellation.Token);
            }
            catch (Exception)
            {
                await pipe.DisposeAsync();
                return;
            }

            _ = ServePeerAsync(pipe);
        }
    }

    private async Task ServePeerAsync(NamedPipeServerStream pipe)
    {
        PeerProxy? peer;
        try
        {
            var name = await IpcFrame.ReadStringAsync(pipe);
            lock (_peers)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(IpcProvider));
                if (!IpcConfiguration.AutoReconnectPeers || !_peers.TryGetValue(name, out peer))
                    _peers[name] = peer = new PeerProxy(name);
                peer.Attach(pipe);
            }
        }
        catch (Exception)
        {
            await pipe.DisposeAsync();
            return;
        }

        PeerConnected?.Invoke(this, new PeerConnectedArgs(peer));
        await peer.ReceiveAsync(pipe, IpcConfiguration);
        await pipe.DisposeAsync();
        lock (_peers)
        {
            if (!IpcConfiguration.AutoReconnectPeers && _peers.GetValueOrDefault(peer.PeerName) == peer)
                _peers.Remove(peer.PeerName);
        }
    }

    public void Dispose()
    {
        lock (_peers)
        {
            _disposed = true;
            _cancellation.Cancel();
            _listening?.Dispose();
            foreach (var peer in _peers.Values) peer.Close();
            _peers.Clear();
        }
    }
}

public class PeerProxy
{
    private readonly SemaphoreSlim _writing = new(1, 1);
    private Stream? _pipe;

    internal PeerProxy(string peerName)
    {
        PeerName = peerName;
    }

    public string PeerName { get; }

    public event EventHandler<IPeerMessageArgs>? MessageReceived;

    public Task NotifyAsync(IpcMessage message) => WriteAsync(IpcFrame.Notify, 0, message);

    internal void Attach(Stream pipe) => _pipe = pipe;

    internal void Close() => _pipe?.Dispose();

    internal async Task ReceiveAsync(Stream pipe, IpcConfiguration configuration)
    {
        try
        {
            while (true)
            {
                // LocalOneByOne: a peer's messages are handled one at a time, in order.
                var (kind, id, message) = await IpcFrame.ReadAsync(pipe);
                await HandleAsync(kind, id, message, configuration);
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or OperationCanceledException)
        {
            // The peer went away or the server was disposed.
        }
    }

    private async Task HandleAsync(byte kind, int id, IpcMessage message, IpcConfiguration configuration)
    {
        try
        {
            if (kind == IpcFrame.Notify)
            {
                MessageReceived?.Invoke(this, new PeerMessageArgs(message, PeerName));
            }
            else if (kind == IpcFrame.Request && configuration.DefaultIpcRequestHandler is { } handler)
            {
                var response = await handler.HandleRequest(new IpcRequestContext(message, this));
                await WriteAsync(IpcFrame.Response, id, response.ResponseMessage);
            }
        }
        catch (Exception e)
        {
            Trace.WriteLine($"[Ipc] 处理来自 {PeerName} 的消息失败：{e}");
        }
    }

    private async Task WriteAsync(byte kind, int id, IpcMessage message)
    {
        var frame = IpcFrame.ToBytes(kind, id, message);
        await _writing.WaitAsync();
        try
        {
            await _pipe!.WriteAsync(frame);
            await _pipe.FlushAsync();
        }
        finally
        {
            _writing.Release();
        }
    }
}

internal static class IpcFrame
{
    public const byte Notify = 1;
    public const byte Request = 2;
    public const byte Response = 3;

    public static byte[] ToBytes(byte kind, int id, IpcMessage message)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write(kind);
        writer.Write(id);
        var tag = Encoding.UTF8.GetBytes(message.Tag);
        writer.Write(tag.Length);
        writer.Write(tag);
        writer.Write(message.Body.Length);
        writer.Write(message.Body.Buffer, message.Body.Start, message.Body.Length);
        writer.Flush();
        return stream.ToArray();
    }

    public static async Task<(byte Kind, int Id, IpcMessage Message)> ReadAsync(Stream stream)
    {
        var head = new byte[5];
        await stream.ReadExactlyAsync(head);
        var tag = await ReadStringAsync(stream);
        var body = await ReadBytesAsync(stream);
        return (head[0], BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(1)), new IpcMessage(tag, body));
    }

    public static async Task<string> ReadStringAsync(Stream stream) =>
        Encoding.UTF8.GetString(await ReadBytesAsync(stream));

    private static async Task<byte[]> ReadBytesAsync(Stream stream)
    {
        var length = new byte[4];
        await stream.ReadExactlyAsync(length);
        var bytes = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
        await stream.ReadExactlyAsync(bytes);
        return bytes;
    }
}
