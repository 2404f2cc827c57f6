/*
 * Gives view models change notification and a way to make changes on the UI thread.
 * UseCurrentContext must be called on the UI thread before any cross-thread update; until then
 * RunOnOwnerThread runs actions inline on whatever thread calls it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace HybridClass.UI;

/// <summary>属性变化通知；拥有集合的视图模型通过 <see cref="RunOnOwnerThread"/> 在 UI 线程上修改集合</summary>
public abstract class ViewModelBase : INotifyPropertyChanged
{
    /// <summary>
    /// Static, so all view models share one owner thread for the whole process.
    /// </summary>
    private static SynchronizationContext? _context;
    private static int _ownerThreadId;

    /// <summary>视图模型在 Application.Run 之前创建：主窗口创建时（WPF 的同步上下文已就绪）交出 UI 线程的上下文</summary>
    public static void UseCurrentContext()
    {
        _context = SynchronizationContext.Current;
        _ownerThreadId = Environment.CurrentManagedThreadId;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // An equal value returns false and raises nothing, so bindings do not re-read unchanged
        // values.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>IM 和推流回调来自其他线程：修改发到 UI 线程的同步上下文，没有上下文或已在该线程时直接执行</summary>
    protected Task RunOnOwnerThread(Action action)
    {
        if (_context == null || Environment.CurrentManagedThreadId == _ownerThreadId)
        {
            action();
            return Task.CompletedTask;
        }

        // RunContinuationsAsynchronously keeps an awaiting caller from continuing inside the
        // posted UI callback.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _context.Post(_ =>
        {
            action();
            done.SetResult();
        }, null);
        return done.Task;
    }
}
