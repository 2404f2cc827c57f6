// Stands in for the IM SDK (room messages and commands), which is not rebuilt: joining the room polls the backend
// replacement's IM event queue of the course and raises its events; a single command is posted to the backend.
using HybridClass.Models;
using HybridClass.Models.EventArgs;
using HybridClass.Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LiveSdk;

/// <summary>
/// IM events: {type: "notify", notifyType: "Join"|"Exit", uid}, {type: "command", command: {action, content} or its JSON text},
/// {type: "message", message: {userId, messageId, message, timestamp, userName}}, {type: "microApply", uid},
/// {type: "microResult", success, uid}, {type: "accountKick", reason}.
/// </summary>
public sealed class InstantMessagingStandIn : IInstantMessaging
{
    private readonly EventQueuePoller _poller = new("im");

    public event EventHandler? Disconnected;

    public event EventHandler<string>? OnMicroApply;

    public event EventHandler<MicroResult>? OnMicroResult;

    public event EventHandler<RoomNotifyEventArgs>? OnRoomNotify;

    public event EventHandler<string>? OnAccountKick;

    public event EventHandler<RoomMessageEventArgs>? OnReceiveRoomMessage;

    public event EventHandler<RoomCommandEventArgs>? OnReceiveRoomCommand;

    public Task JoinRoomAsync(string userId, string param)
    {
        Log.Message($"[IM] 加入房间 {userId} {param}");
        _poller.Start(Raise, () => Disconnected?.Invoke(this, System.EventArgs.Empty));
        return Task.CompletedTask;
    }

    public void ExitRoom()
    {
        Log.Message("[IM] 退出房间");
        _poller.Stop();
    }

    public Task SendSingleCommandAsync(string command, string userId) =>
        EventQueuePoller.PostAsync("command", new { uid = userId, command });

    public void Dispose() => _poller.Stop();

    private void Raise(JObject e)
    {
        var uid = (string?)e["uid"];
        switch ((string?)e["type"])
        {
            case "notify":
                OnRoomNotify?.Invoke(this, new RoomNotifyEventArgs(e["notifyType"]!.ToObject<RoomNotifyType>(), uid));
                break;
            case "command":
                var command = e["command"]!;
                OnReceiveRoomCommand?.Invoke(this, new RoomCommandEventArgs(
                    command.Type == JTokenType.String ? (string)command! : command.ToString(Formatting.None)));
                break;
            case "message":
                OnReceiveRoomMessage?.Invoke(this, new RoomMessageEventArgs(e["message"]!.ToObject<ChatMessage>()!));
                break;
            case "microApply":
                OnMicroApply?.Invoke(this, uid!);
                break;
            case "microResult":
                OnMicroResult?.Invoke(this, e.ToObject<MicroResult>()!);
                break;
            case "accountKick":
                OnAccountKick?.Invoke(this, (string?)e["reason"] ?? string.Empty);
                break;
            default:
                Log.Error("[IM] 不认识的事件 " + e.ToString(Formatting.None));
                break;
        }
    }
}
