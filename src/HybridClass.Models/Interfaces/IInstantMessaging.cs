/*
 * Contract for the classroom IM room. It covers joining with a user id and parameter, leaving, and
 * sending a command to one user. Its events cover messages, commands, microphone requests and
 * results, join and exit notices, disconnection and account kick.
 */
using HybridClass.Models.EventArgs;

namespace HybridClass.Models.Interfaces;

/// <summary>即时通讯 SDK：课堂房间的消息与信令</summary>
public interface IInstantMessaging : IDisposable
{
    event EventHandler? Disconnected;

    event EventHandler<string>? OnMicroApply;

    event EventHandler<MicroResult>? OnMicroResult;

    event EventHandler<RoomNotifyEventArgs>? OnRoomNotify;

    event EventHandler<string>? OnAccountKick;

    event EventHandler<RoomMessageEventArgs>? OnReceiveRoomMessage;

    event EventHandler<RoomCommandEventArgs>? OnReceiveRoomCommand;

    Task JoinRoomAsync(string userId, string param);

    void ExitRoom();

    Task SendSingleCommandAsync(string command, string userId);
}
