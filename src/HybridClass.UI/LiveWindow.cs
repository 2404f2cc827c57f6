using System.Windows;

namespace HybridClass.UI;

/// <summary>A window that remembers it was closed, so the view providers can build a new one.</summary>
public class LiveWindow : Window
{
    public bool IsClosed { get; private set; }

    protected override void OnClosed(System.EventArgs e)
    {
        IsClosed = true;
        base.OnClosed(e);
    }
}
