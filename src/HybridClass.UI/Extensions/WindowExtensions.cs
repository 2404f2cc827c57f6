using System.Windows;

namespace HybridClass.UI.Extensions;

public static class WindowExtensions
{
    /// <summary>Lets the window cover the whole screen, or gives it back its normal frame.</summary>
    public static void SetFullScreenMode(this Window window, bool fullScreen)
    {
        window.WindowStyle = fullScreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
        window.ResizeMode = fullScreen ? ResizeMode.NoResize : ResizeMode.CanResize;
        window.WindowState = fullScreen ? WindowState.Maximized : WindowState.Normal;
    }
}
