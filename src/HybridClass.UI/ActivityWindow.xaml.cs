/*
 * Activity window whose three panels ShowPanels switches and whose content binds to the shared
 * activity view model. Launch sends the current page's activity through a UI command. Closing is
 * refused while an activity runs, and closing at the result stage resets the state instead.
 */
using System.ComponentModel;
using System.Windows;
using HybridClass.Models;

namespace HybridClass.UI;

/// <summary>课堂活动的发起、进度和结果；哪一块显示由 ActivityViewManager 决定。</summary>
public partial class ActivityWindow
{
    private readonly ActivityViewModel _activity;

    public ActivityWindow(ActivityViewModel activity)
    {
        InitializeComponent();
        DataContext = _activity = activity;
    }

    public void ShowPanels(bool launcher, bool progress, bool result)
    {
        LauncherPanel.Visibility = launcher ? Visibility.Visible : Visibility.Collapsed;
        ProgressPanel.Visibility = progress ? Visibility.Visible : Visibility.Collapsed;
        ResultPanel.Visibility = result ? Visibility.Visible : Visibility.Collapsed;
        Show();
    }

    private void OnLaunchClick(object sender, RoutedEventArgs e)
    {
        // Passes null when no activity is set, and nothing runs if the command is unassigned.
        UICommands.SendActivityQuestionCommand?.Execute(GlobalInformation.DisplayInfo?.Activity);
    }

    /// <summary>活动进行中不关窗口（结束活动按钮要留着）；结果阶段关窗口等于点关闭</summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        // Running: the close is refused. End: the close is refused and the state reset. In any
        // other state the window closes, and the manager creates a new one when it next finds it
        // closed.
        e.Cancel = _activity.ActivityState is ActivityState.ActivityRunning or ActivityState.ActivityEnd;
        if (_activity.ActivityState == ActivityState.ActivityEnd) OnCloseResultClick(this, new RoutedEventArgs());
        base.OnClosing(e);
    }

    /// <summary>看完结果后收起结果</summary>
    private void OnCloseResultClick(object sender, RoutedEventArgs e)
    {
        // The state is reset before the refresh command runs, so the refresh reads None.
        _activity.ActivityState = ActivityState.None;
        UICommands.UpdateActivityButtonVisibilityCommand?.Execute(null);
    }
}
