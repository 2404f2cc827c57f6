/*
 * Main hybrid-live window. It takes its view model as DataContext, can add or remove its own
 * handle from the share-exclusion list, and asks for the sidebar layout to be toggled.
 */
using System.Windows;
using System.Windows.Interop;
using HybridClass.Models;

namespace HybridClass.UI;

/// <summary>混合直播的主窗口：顶栏、直播区、侧栏；共享屏幕时只留顶栏、侧栏和控制条。</summary>
public partial class HybridLiveWindow
{
    private readonly HybridLiveViewModel _viewModel;

    public HybridLiveWindow(HybridLiveViewModel viewModel)
    {
        ViewModelBase.UseCurrentContext();
        InitializeComponent();
        DataContext = _viewModel = viewModel;
    }

    /// <summary>设置后窗口不出现在（或重新出现在）推流画面中</summary>
    public bool IsExcludedShare
    {
        get;
        set
        {
            field = value;
            // WindowInteropHelper.Handle is zero until the window's source exists, so set this
            // only after the window has been shown.
            var windows = new List<IntPtr> { new WindowInteropHelper(this).Handle };
            (value ? UICommands.AddExcludedShareWindow : UICommands.RemoveExcludedShareWindow)?.Execute(windows);
        }
    }

    private void OnSidebarClick(object sender, RoutedEventArgs e)
    {
        // A visible sidebar asks for SidebarHidden, and a hidden one asks for SidebarShow. If the
        // command is unset, nothing happens.
        UICommands.UpdateTransformationArea?.Execute(_viewModel.IsSidebarAreaVisible
            ? LiveRoomLayoutType.SidebarHidden
            : LiveRoomLayoutType.SidebarShow);
    }
}
