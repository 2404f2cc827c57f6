/*
 * Chat state: messages ordered and de-duplicated by ChatMessageCollection, an unread count derived
 * from them, toast text and quick replies.
 */
using System.Collections.ObjectModel;
using HybridClass.Models;

namespace HybridClass.UI;

public class ChatViewModel : ViewModelBase
{
    /// <summary>全体禁言</summary>
    public bool IsMuted { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Only collection changes raise UnreadCount here. A change to HasBeenRead alone does not,
    /// which is why MarkAllRead raises it itself.
    /// </summary>
    public ChatViewModel() => ChatMessages.CollectionChanged += (_, _) => OnPropertyChanged(nameof(UnreadCount));

    public ChatMessageCollection ChatMessages { get; } = new();

    /// <summary>未读消息数，显示在主窗口的聊天按钮上</summary>
    public int UnreadCount => ChatMessages.Count(m => !m.HasBeenRead);

    /// <summary>聊天窗口显示时全部已读</summary>
    public void MarkAllRead()
    {
        foreach (var message in ChatMessages) message.HasBeenRead = true;
        OnPropertyChanged(nameof(UnreadCount));
    }

    public ObservableCollection<string> ToastMessages { get; } = new();

    /// <summary>快捷回复</summary>
    public ObservableCollection<QuickReply> QuickAnswers { get; } = new();

    /// <summary>
    /// The whole list is replaced inside RunOnOwnerThread, clearing it first and then adding each
    /// reply in order.
    /// </summary>
    public void UpdateQuickAnswers(List<QuickReply> replies) => RunOnOwnerThread(() =>
    {
        QuickAnswers.Clear();
        replies.ForEach(QuickAnswers.Add);
    });
}

/// <summary>聊天消息按时间排序，同一 MessageId 只出现一次（历史消息与 IM 消息会重叠）；没有 MessageId 的提示总是加入</summary>
public class ChatMessageCollection : ObservableCollection<ChatMessage>
{
    protected override void InsertItem(int index, ChatMessage item)
    {
        // A repeat of a non-empty MessageId is dropped. Messages with no id are never compared.
        if (!string.IsNullOrEmpty(item.MessageId) && this.Any(m => m.MessageId == item.MessageId)) return;
        // The requested index is ignored. The walk starts at the end and moves left past later
        // timestamps; for example, inserting 4 into 1, 3, 5 puts it before 5. Equal timestamps
        // keep their arrival order.
        index = Count;
        while (index > 0 && this[index - 1].Timestamp > item.Timestamp) index--;
        base.InsertItem(index, item);
    }
}
