/*
 * Decides from the shared activity state which panels of the activity window show. It creates the
 * window when one is needed and hides it when no panel applies.
 */
using System.Windows;
using HybridClass.Models;

namespace HybridClass.UI;

/// <summary>
/// 课堂活动窗口（主窗口所有）：白板当前页有活动且没有进行中的活动时显示发起，进行中显示进度，
/// 结束后显示结果；三块都不显示时隐藏窗口。
/// </summary>
public class ActivityViewManager
{
    private readonly LiveViewModel _viewModel;
    private readonly Window _owner;
    private ActivityWindow? _window;
    /// <summary>
    /// Each flag is refreshed only by its own Update…Visibility method, which reads the state at
    /// that moment. Callers therefore call every one that a state change affects.
    /// </summary>
    private bool _launcher;
    private bool _progress;
    private bool _result;

    public ActivityViewManager(LiveViewModel viewModel, Window owner)
    {
        _viewModel = viewModel;
        _owner = owner;
    }

    private ActivityState State => _viewModel.Activity.ActivityState;

    public void UpdateLauncherVisibility()
    {
        // Needs an activity on the current whiteboard page. For example, with one shown and state
        // ActivityEnd, both launcher and result can be true.
        _launcher = GlobalInformation.DisplayInfo?.Activity != null && State != ActivityState.ActivityRunning;
        Update();
    }

    public void UpdateProgressVisibility()
    {
        _progress = State == ActivityState.ActivityRunning;
        Update();
    }

    public void UpdateResultVisibility()
    {
        _result = State == ActivityState.ActivityEnd;
        Update();
    }

    private void Update()
    {
        // The window is hidden rather than closed, so the same window is reused next time.
        if (!_launcher && !_progress && !_result)
        {
            _window?.Hide();
            return;
        }

        // 主窗口显示之后才能做所有者，所以用到时才建窗口；关掉了就重建
        if (_window == null || _window.IsClosed)
        {
            _window = new ActivityWindow(_viewModel.Activity) { Owner = _owner };
        }

        _window.ShowPanels(_launcher, _progress, _result);
    }
}
