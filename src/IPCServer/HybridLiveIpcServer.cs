/*
 * Hosts the named IPC server for this session, keeps every peer that connects, broadcasts
 * HybridLiveMessage notifications to them, and passes the stop and display-info notifications it
 * receives to an IHybridLiveCallback. Initialize must follow construction before peers can
 * connect. Requests are answered by HandleRequest with an empty response message, while
 * notifications go through OnMessageReceived.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using dotnetCampus.Ipc;
using dotnetCampus.Ipc.Context;
using dotnetCampus.Ipc.Messages;
using dotnetCampus.Ipc.Pipes;
using dotnetCampus.Ipc.Threading;
using HybridClass.Models;

namespace HybridClass.Shell.IPCServer;

internal class HybridLiveIpcServer : IIpcRequestHandler, IDisposable
{
    private readonly IHybridLiveCallback _callback;
    private readonly IpcProvider _server;
    /// <summary>
    /// Peers are added but never removed, so a broadcast reaches every peer seen since the server
    /// started.
    /// </summary>
    private readonly ConcurrentBag<PeerProxy> _peerProxies = new();

    public HybridLiveIpcServer(IHybridLiveCallback callback)
    {
        _callback = callback;
        // Setting this object as the default request handler sends every request to HandleRequest.
        _server = new IpcProvider(HybridLiveCustomText.ServerAddress,
            new IpcConfiguration
            {
                AutoReconnectPeers = true,
                DefaultIpcRequestHandler = this,
                IpcTaskScheduling = IpcTaskScheduling.LocalOneByOne
            });
        _server.PeerConnected += ServerOnPeerConnected;
    }

    public void Initialize()
    {
        _server.StartServer();
    }

    public Task NotifyAllClientsAsync<TContent>(HybridLiveMessage<TContent> notifyMessage)
        where TContent : class
    {
        try
        {
            var tasks = new List<Task>();
            // Each notification is tagged with this process id; the catch covers only exceptions
            // thrown while building or starting the sends.
            foreach (var peerProxy in _peerProxies)
                tasks.Add(peerProxy.NotifyAsync(
                    new IpcMessage(Environment.ProcessId.ToString(), notifyMessage.ToBinary())));

            // WhenAll faults if any send faults, and with no peers it completes at once.
            return Task.WhenAll(tasks);
        }
        catch (Exception e)
        {
            Log.Error("[IpcService] 发送IPC失败. ", e);
            return Task.FromException(e);
        }
    }

    public Task<IIpcResponseMessage> HandleRequest(IIpcRequestContext requestContext)
    {
        return Task.FromResult<IIpcResponseMessage>(new HybridLiveResponseMessage());
    }

    #region Private Method

    private void ServerOnPeerConnected(object sender, PeerConnectedArgs e)
    {
        // Skips a peer already stored, so a repeated PeerConnected for it does not duplicate
        // broadcasts.
        if (_peerProxies.Contains(e.Peer)) return;
        _peerProxies.Add(e.Peer);
        // Removing before adding keeps at most one handler per peer.
        e.Peer.MessageReceived -= OnMessageReceived;
        e.Peer.MessageReceived += OnMessageReceived;
    }

    private void OnMessageReceived(object? sender, IPeerMessageArgs e)
    {
        // The untyped parse only reads the id and target; a message for another process id is
        // logged and dropped.
        if (!HybridLiveMessage.TryParse(e.Message, out var message)) return;
        if (message!.TargetProcessId != Environment.ProcessId)
        {
            Log.Error("[IpcService] 接收到应发送给旧进程的信息. 消息来自：" + e.PeerName + " ");
            return;
        }

        switch (message.Id)
        {
            case HybridLiveCustomText.StopHybridLiveNotifyId:
            {
                _callback.OnStopHybridLive();
                break;
            }

            case HybridLiveCustomText.UpdateDisplayInfoNotifyId:
            {
                // Parses again with DisplayInfo as the content type; a message without content is
                // ignored.
                if (HybridLiveMessage<DisplayInfo>.TryParse(e.Message, out var info) && info?.Content is { } data)
                    _callback.OnUpdateDisplayInfo(data);
                break;
            }
        }
    }

    #endregion

    public void Dispose()
    {
        _server.Dispose();
    }
}
