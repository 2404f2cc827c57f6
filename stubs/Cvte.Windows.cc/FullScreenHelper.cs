// Stands in for the company's shared WPF library: a window covering the whole screen.
using System.Windows;

namespace Cvte.Windows.Shell;

public static class FullScreenHelper
{
    public static void StartFullScreen(Window window)
    {
        window.WindowState = WindowState.Normal;
        window.WindowStyle = WindowStyle.None;
        window.ResizeMode = ResizeMode.NoResize;
        window.WindowState = WindowState.Maximized;
    }
}
