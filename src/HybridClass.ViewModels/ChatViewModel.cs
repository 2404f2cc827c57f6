using System.Collections.ObjectModel;
using HybridClass.Models;

namespace HybridClass.UI;

public class ChatViewModel : ViewModelBase
{
    /// <summary>全体禁言</summary>
    public bool IsMuted { get; set => SetProperty(ref field, value); }

    public ObservableCollection<ChatMessage> ChatMessages { get; } = new();

    public ObservableCollection<string> ToastMessages { get; } = new();

    /// <summary>快捷回复</summary>
    public ObservableCollection<QuickReply> QuickAnswers { get; } = new();

    public void UpdateQuickAnswers(List<QuickReply> replies) => RunOnOwnerThread(() =>
    {
        QuickAnswers.Clear();
        replies.ForEach(QuickAnswers.Add);
    });
}
