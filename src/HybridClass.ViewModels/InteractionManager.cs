/*
 * Tracks students on stage and runs a per-student timeout after going on stage. If no video
 * arrives before InteractingTimeout, the registered error action runs. Arrival of video
 * (AddInteractiveId) or an explicit stop cancels the check.
 */
namespace HybridClass.UI;

/// <summary>上台学生的集合，以及上台后等待画面的超时检查</summary>
public static class InteractionManager
{
    /// <summary>
    /// Guards both InteractiveIds and Checkers; StopChecker expects callers to hold it.
    /// </summary>
    private static readonly object Lock = new();
    private static readonly HashSet<string> InteractiveIds = new();
    private static readonly Dictionary<string, CancellationTokenSource> Checkers = new();
    private static Action<StudentViewModel>? _errorAction;

    /// <summary>上台后等待学生画面的时长</summary>
    public static TimeSpan InteractingTimeout { get; set; } = TimeSpan.FromSeconds(15);

    public static void RegisterErrorAction(Action<StudentViewModel> errorAction) => _errorAction = errorAction;

    /// <summary>等待结束时学生画面仍未到达，执行注册的超时操作</summary>
    public static void StartInteratingChecker(StudentViewModel student)
    {
        var checker = new CancellationTokenSource();
        lock (Lock)
        {
            // Restarting for the same uid cancels and replaces the earlier check.
            StopChecker(student.Uid);
            Checkers[student.Uid] = checker;
        }

        _ = CheckAsync(student, checker);
    }

    public static void StopInteratingChecker(string? uid)
    {
        if (uid == null) return;
        lock (Lock)
        {
            StopChecker(uid);
        }
    }

    /// <summary>学生画面到达：记为上台，停止检查</summary>
    public static void AddInteractiveId(string uid)
    {
        lock (Lock)
        {
            InteractiveIds.Add(uid);
            StopChecker(uid);
        }
    }

    public static bool RemoveInteractiveId(string uid)
    {
        lock (Lock)
        {
            return InteractiveIds.Remove(uid);
        }
    }

    private static async Task CheckAsync(StudentViewModel student, CancellationTokenSource checker)
    {
        try
        {
            // ConfigureAwait(false) means the rest of this method, including the error action, can
            // run on a thread-pool thread.
            await Task.Delay(InteractingTimeout, checker.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        lock (Lock)
        {
            // A delay can finish just before its token is cancelled. Firing only when this exact
            // checker is still registered keeps a stopped or replaced check from firing.
            if (!Checkers.TryGetValue(student.Uid, out CancellationTokenSource? current) || current != checker) return;
            Checkers.Remove(student.Uid);
        }

        // Invoked outside the lock.
        _errorAction?.Invoke(student);
    }

    /// <summary>
    /// Caller must hold Lock.
    /// </summary>
    private static void StopChecker(string uid)
    {
        if (Checkers.Remove(uid, out CancellationTokenSource? checker)) checker.Cancel();
    }
}
