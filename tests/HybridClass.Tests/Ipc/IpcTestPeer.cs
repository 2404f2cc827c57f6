/*
 * Acts as a raw client of the IPC server for tests, so that frames can be written and read byte by
 * byte without the IPC library. ConnectAsync opens a pipe on the local machine and sends the peer
 * name before returning. SendAsync and ReadAsync then write and read one whole frame each. The
 * kind constants must match the values the server uses for notify, request and response.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;

namespace HybridClass.Tests.Ipc;

/// <summary>
/// Test helper: a peer of the IPC server over a raw client pipe, speaking its framing: the peer's name first,
/// then frames of kind (byte) + id (int32) + tag (int32 length + UTF-8) + body (int32 length + bytes).
/// </summary>
internal sealed class IpcTestPeer(NamedPipeClientStream pipe) : IAsyncDisposable
{
    public const byte Notify = 1;
    public const byte Request = 2;
    public const byte Response = 3;

    public static async Task<IpcTestPeer> ConnectAsync(string pipeName, string peerName)
    {
        var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Waits up to 5000 ms for the server's pipe, then throws TimeoutException, so a server
        // that is not listening fails the test quickly.
        await pipe.ConnectAsync(5000);
        // The name goes out as a length-prefixed chunk before any frame, since the server reads
        // the name first.
        await pipe.WriteAsync(Chunk(Encoding.UTF8.GetBytes(peerName)));
        return new IpcTestPeer(pipe);
    }

    public async Task SendAsync(byte kind, int id, string tag, byte[] body)
    {
        var head = new byte[5];
        head[0] = kind;
        BinaryPrimitives.WriteInt32LittleEndian(head.AsSpan(1), id);
        // The whole frame is built first and written in one call. For example, kind 2, id 7, tag
        // "peer" and a 3-byte body give 5 + (4 + 4) + (4 + 3) = 20 bytes.
        await pipe.WriteAsync((byte[])[.. head, .. Chunk(Encoding.UTF8.GetBytes(tag)), .. Chunk(body)]);
    }

    public async Task<(byte Kind, int Id, string Tag, string Body)> ReadAsync()
    {
        // A single 5-second budget covers the head, tag and body of one frame; when it expires,
        // ReadExactlyAsync throws OperationCanceledException rather than waiting forever for a
        // frame the server never sends.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        var head = new byte[5];
        await pipe.ReadExactlyAsync(head, timeout.Token);
        var tag = await ReadChunkAsync(timeout.Token);
        var body = await ReadChunkAsync(timeout.Token);
        return (head[0], BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(1)), tag, body);
    }

    private async Task<string> ReadChunkAsync(CancellationToken token)
    {
        var length = new byte[4];
        await pipe.ReadExactlyAsync(length, token);
        // The length is read little-endian, as the server writes it; a zero length gives an empty
        // array and so an empty string.
        var bytes = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
        await pipe.ReadExactlyAsync(bytes, token);
        // The bytes are decoded as UTF-8 text, because the tests read the tag as text and parse
        // the body as JSON.
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Prefixes bytes with their count as a little-endian int32; "peer" becomes 04 00 00 00
    /// followed by its 4 bytes.
    /// </summary>
    private static byte[] Chunk(byte[] bytes)
    {
        var length = new byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(length, bytes.Length);
        return [.. length, .. bytes];
    }

    public ValueTask DisposeAsync() => pipe.DisposeAsync();
}
