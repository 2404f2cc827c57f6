/*
 * Counts live time with one timer per Initialize. Each tick adds one second, whatever TickInterval
 * is, and the force-end hint is raised once when the time reaches ShowForceEndCourseTime.
 */
namespace HybridClass.UI;

/// <summary>直播计时，以及临近强制下课的提示</summary>
public static class LiveTimeManager
{
    /// <summary>计划下课后再过多少分钟提示即将强制下课</summary>
    public const int ForceEndCourseAheadOfTime = 10;

    private static readonly object Lock = new();
    private static Timer? _timer;
    private static bool _hintRaised;

    /// <summary>直播时长到达此值时显示强制下课提示</summary>
    public static TimeSpan ShowForceEndCourseTime { get; set; } = TimeSpan.MaxValue;

    /// <summary>每隔多久直播时长加一秒</summary>
    public static TimeSpan TickInterval { get; set; } = TimeSpan.FromSeconds(1);

    public static void Initialize(LiveViewModel viewModel)
    {
        lock (Lock)
        {
            _timer?.Dispose();
            _hintRaised = false;
            // The Timer constructor that takes only a callback passes the timer itself as state,
            // which is what Tick receives.
            _timer = new Timer(timer => Tick((Timer)timer!, viewModel));
            // The timer is started only after _timer is assigned, so the first tick passes the
            // identity check.
            _timer.Change(TickInterval, TickInterval);
        }
    }

    public static void Release()
    {
        lock (Lock)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    private static void Tick(Timer timer, LiveViewModel viewModel)
    {
        lock (Lock)
        {
            // Drops ticks already queued from a timer that has since been disposed or replaced.
            if (timer != _timer) return;
            viewModel.StatisticInfo.LiveTime += TimeSpan.FromSeconds(1);
            // The hint fires once per Initialize. With the MaxValue default, it never fires.
            if (!_hintRaised && viewModel.StatisticInfo.LiveTime >= ShowForceEndCourseTime)
            {
                _hintRaised = true;
                viewModel.EndCourseViewModel.IsForceEndCourseHintVisible = true;
            }
        }
    }
}
