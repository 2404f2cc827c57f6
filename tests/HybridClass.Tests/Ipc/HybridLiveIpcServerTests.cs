/*
 * Runs HybridLiveIpcServer end to end over its named pipe. Each test starts a server with a
 * RecordingCallback and connects one or more IpcTestPeer clients to
 * HybridLiveCustomText.ServerAddress. The peers then send raw frames whose bodies are
 * HybridLiveMessage payloads from ToBinary. Notifications are checked by awaiting the callback's
 * recorded calls in order, a request by reading its response frame back on the same peer, and a
 * broadcast by reading one notify frame from every peer. The server and peers are disposed by
 * using declarations at the end of each test.
 */
using System.Text;
using System.Threading.Channels;
using HybridClass.Models;
using HybridClass.Shell.IPCServer;
using Newtonsoft.Json.Linq;

namespace HybridClass.Tests.Ipc;

// One class: every test listens on the session's fixed pipe name, so they must not run side by side.
public class HybridLiveIpcServerTests
{
    /// <summary>
    /// Turns each callback into a short string written to an unbounded channel, so a test can await
    /// the calls one by one in the order the server made them.
    /// </summary>
    private sealed class RecordingCallback : IHybridLiveCallback
    {
        private readonly Channel<string> _calls = Channel.CreateUnbounded<string>();

        public void OnStopHybridLive() => _calls.Writer.TryWrite("stop");

        public void OnUpdateDisplayInfo(DisplayInfo data) => _calls.Writer.TryWrite("display " + data.CoursewareId);

        /// <summary>
        /// Waits at most 5 seconds for the next recorded call; WaitAsync then throws
        /// TimeoutException, so a call that never comes fails the test instead of hanging it.
        /// </summary>
        public Task<string> NextAsync() => _calls.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));

        /// <summary>
        /// TryRead consumes the item it finds, so this is true only if a call was recorded beyond
        /// those already taken with NextAsync.
        /// </summary>
        public bool HasMore => _calls.Reader.TryRead(out _);
    }

    /// <summary>
    /// xUnit creates a new instance of the test class for each test, so every test starts with an
    /// empty recorder.
    /// </summary>
    private readonly RecordingCallback _callback = new();

    /// <summary>
    /// TargetProcessId defaults to this process's id, which the server accepts as addressed to it;
    /// a test passes another id to check that such messages are dropped. The class constraint lets
    /// content default to null, and Message&lt;object&gt; is used for messages that carry no
    /// content.
    /// </summary>
    private static byte[] Message<T>(string id, T? content = null, int? targetProcessId = null) where T : class =>
        new HybridLiveMessage<T> { Id = id, Content = content, TargetProcessId = targetProcessId ?? Environment.ProcessId }
            .ToBinary();

    /// <summary>
    /// Each peer announces a name; a test that needs two distinct peers passes a second name.
    /// </summary>
    private static Task<IpcTestPeer> ConnectAsync(string name = "whiteboard") =>
        IpcTestPeer.ConnectAsync(HybridLiveCustomText.ServerAddress, name);

    /// <summary>
    /// Initialize is called here, before any test connects a peer to the pipe.
    /// </summary>
    private HybridLiveIpcServer StartServer()
    {
        var server = new HybridLiveIpcServer(_callback);
        server.Initialize();
        return server;
    }

    [Fact]
    public async Task StopHybridLive_reaches_OnStopHybridLive()
    {
        using var server = StartServer();
        await using var peer = await ConnectAsync();

        // The frame's tag is just "peer" with id 0; the server is expected to act on the id inside
        // the JSON body, not on the tag.
        await peer.SendAsync(IpcTestPeer.Notify, 0, "peer", Message<object>(HybridLiveCustomText.StopHybridLiveNotifyId));

        Assert.Equal("stop", await _callback.NextAsync());
    }

    [Fact]
    public async Task UpdateDisplayInfo_reaches_OnUpdateDisplayInfo_with_its_content()
    {
        using var server = StartServer();
        await using var peer = await ConnectAsync();

        await peer.SendAsync(IpcTestPeer.Notify, 0, "peer", Message(HybridLiveCustomText.UpdateDisplayInfoNotifyId,
            new DisplayInfo { CoursewareId = "cw-1" }));

        Assert.Equal("display cw-1", await _callback.NextAsync());
    }

    [Fact]
    public async Task Messages_for_another_process_or_unparsable_reach_nothing()
    {
        using var server = StartServer();
        await using var peer = await ConnectAsync();
        // Any id other than this process's own serves here; adding one guarantees a different
        // value.
        var otherProcess = Environment.ProcessId + 1;

        await peer.SendAsync(IpcTestPeer.Notify, 0, "peer",
            Message<object>(HybridLiveCustomText.StopHybridLiveNotifyId, targetProcessId: otherProcess));
        await peer.SendAsync(IpcTestPeer.Notify, 0, "peer", Message(HybridLiveCustomText.UpdateDisplayInfoNotifyId,
            new DisplayInfo { CoursewareId = "cw-1" }, otherProcess));
        // A body that is not JSON at all must be ignored rather than reach either callback.
        await peer.SendAsync(IpcTestPeer.Notify, 0, "peer", Encoding.UTF8.GetBytes("not json"));
        // Messages are handled in order, so once this one arrives the ones above have been handled.
        await peer.SendAsync(IpcTestPeer.Notify, 0, "peer", Message<object>(HybridLiveCustomText.StopHybridLiveNotifyId));

        // Only the final stop may be recorded: the two messages for another process and the
        // unparsable one must produce nothing.
        Assert.Equal("stop", await _callback.NextAsync());
        // With no further item in the channel, none of the three earlier messages reached a
        // callback.
        Assert.False(_callback.HasMore);
    }

    [Fact]
    public async Task Request_is_answered_with_the_server_response_message()
    {
        using var server = StartServer();
        await using var peer = await ConnectAsync();

        // Request id 7 is arbitrary; the response must echo it so the caller can pair the answer
        // with its request.
        await peer.SendAsync(IpcTestPeer.Request, 7, "peer", Message<object>("Anything"));
        var (kind, id, tag, body) = await peer.ReadAsync();

        // A response frame has kind 3, the request's id and the tag "ResponseMessage", whatever
        // the request's message id was.
        Assert.Equal((IpcTestPeer.Response, 7, "ResponseMessage"), (kind, id, tag));
        // The body is JSON, and its sessionId must be present and non-empty.
        Assert.False(string.IsNullOrEmpty((string?)JObject.Parse(body)["sessionId"]));
    }

    [Fact]
    public async Task NotifyAllClientsAsync_reaches_every_connected_peer()
    {
        using var server = StartServer();
        await using var whiteboard = await ConnectAsync("whiteboard");
        await using var launcher = await ConnectAsync("launcher");
        foreach (var peer in new[] { whiteboard, launcher })
        {
            // A request answered means the server has taken the peer in.
            await peer.SendAsync(IpcTestPeer.Request, 1, "peer", Message<object>("Hello"));
            // The answer is read and discarded; it only proves the peer has been taken in, so the
            // broadcast below cannot miss it.
            await peer.ReadAsync();
        }

        await server.NotifyAllClientsAsync(new HybridLiveMessage { Id = HybridLiveCustomText.HybridLiveHasEndedNotifyId });

        foreach (var peer in new[] { whiteboard, launcher })
        {
            var (kind, _, tag, body) = await peer.ReadAsync();
            // The notify's tag is expected to be the server's process id as text; server and test
            // share one process here, so it is Environment.ProcessId.
            Assert.Equal((IpcTestPeer.Notify, Environment.ProcessId.ToString()), (kind, tag));
            Assert.Equal(HybridLiveCustomText.HybridLiveHasEndedNotifyId, (string?)JObject.Parse(body)["id"]);
        }
    }
}
