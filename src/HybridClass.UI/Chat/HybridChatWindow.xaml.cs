/*
 * Chat window over the chat view model. It keeps messages marked read while it is shown, and
 * forwards sending and loading older messages as UI commands.
 */
using System.Windows;
using HybridClass.Models;

namespace HybridClass.UI;

/// <summary>Chat messages, toasts and quick answers; sends messages, switches 全体禁言 and pulls older messages.</summary>
public partial class HybridChatWindow
{
    private readonly ChatViewModel _viewModel;

    public HybridChatWindow(ChatViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        // 窗口显示着时，消息都算已读
        Activated += (_, _) => viewModel.MarkAllRead();
        viewModel.ChatMessages.CollectionChanged += (_, _) => { if (IsVisible) viewModel.MarkAllRead(); };
    }

    private void OnSendClick(object sender, RoutedEventArgs e)
    {
        // Blank or whitespace input is ignored. Other text is sent untrimmed, then the box is
        // cleared.
        if (string.IsNullOrWhiteSpace(InputBox.Text)) return;
        UICommands.SendChatMessage?.Execute(InputBox.Text);
        InputBox.Clear();
    }

    private void OnMoreClick(object sender, RoutedEventArgs e)
    {
        // Mute notices have no message id, so they are skipped. With no other messages, MinBy
        // gives null and a null id is sent.
        ChatMessage? oldest = _viewModel.ChatMessages.Where(m => m is not MuteChatMessage).MinBy(m => m.Timestamp);
        UICommands.PullChatHistoryMessages?.Execute(oldest?.MessageId);
    }
}

public class IwbChatWindow : HybridChatWindow
{
    public IwbChatWindow(ChatViewModel viewModel) : base(viewModel)
    {
    }
}
