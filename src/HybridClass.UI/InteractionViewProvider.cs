using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using HybridClass.Models;
using HybridClass.UI.Helper;

namespace HybridClass.UI;

public interface IInteractionViewProvider
{
    CameraRenderWindow GetStudentCameraRenderWindow(StudentViewModel student);

    void CloseInteractiveWindow(string uid);

    void CloseAllInteractiveWindow();
}

/// <summary>
/// One camera window per student on stage, owned by the main window and laid out inside
/// TransformationService.TransformationArea, CorrectMinWidth × CorrectMinHeight each.
/// </summary>
public abstract class InteractionViewProvider : IInteractionViewProvider
{
    private readonly Window _owner;

    protected InteractionViewProvider(Window owner)
    {
        _owner = owner;
    }

    protected Dictionary<string, CameraRenderWindow> CameraWindows { get; } = new();

    public CameraRenderWindow GetStudentCameraRenderWindow(StudentViewModel student)
    {
        if (CameraWindows.TryGetValue(student.Uid, out var window)) return window;
        window = new CameraRenderWindow(student) { Owner = _owner };
        window.Closed += (_, _) => CameraWindows.Remove(student.Uid);
        Place(window, Enumerable.Range(0, CameraWindows.Count + 1).First(i => CameraWindows.Values.All(w => !Equals(w.Tag, i))));
        CameraWindows[student.Uid] = window;
        return window;
    }

    public void CloseInteractiveWindow(string uid)
    {
        if (CameraWindows.TryGetValue(uid, out var window)) window.Close();
    }

    public void CloseAllInteractiveWindow()
    {
        foreach (var window in CameraWindows.Values.ToList()) window.Close();
    }

    /// <summary>Puts the index-th camera window into its place in rows inside the area; its Tag keeps the slot.</summary>
    protected void Place(Window window, int index)
    {
        window.Tag = index;
        var area = Area();
        var columns = Math.Max(1, (int)(area.Width / TransformationService.CorrectMinWidth));
        window.Width = TransformationService.CorrectMinWidth;
        window.Height = TransformationService.CorrectMinHeight;
        window.Left = area.Left + index % columns * window.Width;
        window.Top = area.Top + index / columns * window.Height;
    }

    /// <summary>The transformation area in device-independent screen units.</summary>
    protected Rect Area()
    {
        var scale = ScreenCaptureAreaHelper.GetScale(_owner);
        var area = TransformationService.TransformationArea;
        var origin = _owner.PointToScreen(new Point()); // Left/Top of a maximized window are its restore position
        return new Rect((origin.X + area.Left) / scale.X, (origin.Y + area.Top) / scale.Y,
                        Math.Max(0, area.Right - area.Left) / scale.X, Math.Max(0, area.Bottom - area.Top) / scale.Y);
    }
}

public class IwbLiveInteractionViewProvider : InteractionViewProvider
{
    public IwbLiveInteractionViewProvider(IwbLiveWindow owner) : base(owner)
    {
    }
}

public class HybridLiveInteractionViewProvider : InteractionViewProvider
{
    public HybridLiveInteractionViewProvider(HybridLiveWindow owner) : base(owner)
    {
    }

    /// <summary>Moves every camera window back inside the area.</summary>
    public void CorrectMoveMargin()
    {
        var area = Area();
        foreach (var window in CameraWindows.Values)
        {
            window.Left = Math.Clamp(window.Left, area.Left, Math.Max(area.Left, area.Right - window.Width));
            window.Top = Math.Clamp(window.Top, area.Top, Math.Max(area.Top, area.Bottom - window.Height));
        }
    }

    /// <summary>
    /// FullScreen (sharing the screen): small windows along the screen's right edge; otherwise laid out
    /// again inside the area.
    /// </summary>
    public void ResetAllCameraRenderWindow(LiveRoomLayoutType layoutType)
    {
        var index = 0;
        foreach (var window in CameraWindows.Values)
        {
            if (layoutType == LiveRoomLayoutType.FullScreen)
            {
                window.Width = 160;
                window.Height = 100;
                window.Left = SystemParameters.WorkArea.Right - window.Width;
                window.Top = SystemParameters.WorkArea.Top + index * window.Height;
            }
            else
            {
                Place(window, index);
            }

            index++;
        }
    }
}

/// <summary>The window that a student's video is rendered into.</summary>
public class CameraRenderWindow : Window
{
    private readonly string _uid;

    public CameraRenderWindow(StudentViewModel student)
    {
        _uid = student.Uid;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        Background = Brushes.Black;
        Content = new TextBlock
        {
            Text = student.Name,
            Foreground = Brushes.White,
            Margin = new Thickness(6),
            VerticalAlignment = VerticalAlignment.Bottom,
        };
        MouseLeftButtonDown += (_, _) => DragMove();
    }

    /// <summary>Shows the window and hands the student's uid and its window handle to the renderer.</summary>
    public void ShowWindow(Action<string, IntPtr> render)
    {
        Show();
        render(_uid, new WindowInteropHelper(this).Handle);
    }
}
