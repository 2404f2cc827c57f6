/*
 * Turns a window's area into a capture rectangle. GetCaptureRect scales window units to device
 * pixels relative to the window, and ToScreenCaptureRect then shifts that rectangle by the
 * window's screen origin.
 */
using System.Windows;
using System.Windows.Media;
using HybridClass.Models;

namespace HybridClass.UI.Helper;

public static class ScreenCaptureAreaHelper
{
    /// <summary>The window's area less the given margins, in pixels relative to the window.</summary>
    public static CaptureRect GetCaptureRect(Window window, int left = 0, int top = 0, int right = 0)
    {
        // At 150% scaling, left 10 gives Left 15, and ActualWidth 800 with right 20 gives Right
        // 1170. Bottom always uses the full height, since there is no bottom margin.
        var scale = GetScale(window);
        return new CaptureRect
        {
            Left = (int)(left * scale.X),
            Top = (int)(top * scale.Y),
            Right = (int)((window.ActualWidth - right) * scale.X),
            Bottom = (int)(window.ActualHeight * scale.Y),
        };
    }

    /// <summary>The same area in screen pixels.</summary>
    public static CaptureRect ToScreenCaptureRect(Window window, CaptureRect rect)
    {
        // PointToScreen returns device pixels, so the offset matches the already scaled rectangle.
        var origin = window.PointToScreen(new Point(0, 0));
        return new CaptureRect
        {
            Left = rect.Left + (int)origin.X,
            Top = rect.Top + (int)origin.Y,
            Right = rect.Right + (int)origin.X,
            Bottom = rect.Bottom + (int)origin.Y,
        };
    }

    /// <summary>Device pixels per device-independent unit.</summary>
    public static Vector GetScale(Visual visual)
    {
        // A visual with no presentation source yet falls back to identity, so the scale is 1.
        var matrix = PresentationSource.FromVisual(visual)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
        return new Vector(matrix.M11, matrix.M22);
    }
}
