/*
 * Whiteboard-live main window. ExcludedShare passes the window's handle, as a one-item list, to
 * the share-exclusion command.
 */
using System.Windows.Interop;

namespace HybridClass.UI;

/// <summary>白板直播的主窗口：盖在白板上的透明全屏窗口，只有状态栏、工具栏和上台申请。</summary>
public partial class IwbLiveWindow
{
    public IwbLiveWindow(IwbLiveViewModel viewModel)
    {
        ViewModelBase.UseCurrentContext();
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>窗口不出现在推流画面中</summary>
    public void ExcludedShare()
    {
        UICommands.AddExcludedShareWindow?.Execute(new List<IntPtr> { new WindowInteropHelper(this).Handle });
    }
}
