using System.Windows.Threading;

namespace HybridClass.UI.General;

/// <summary>A short notice that closes itself after a few seconds.</summary>
public partial class InfoWindow
{
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(3) };

    public InfoWindow(string info)
    {
        InitializeComponent();
        _timer.Tick += (_, _) => Close();
        UpdateInfo(info);
    }

    /// <summary>Shows the new text and keeps the notice for another few seconds.</summary>
    public void UpdateInfo(string info)
    {
        InfoText.Text = info;
        _timer.Stop();
        _timer.Start();
    }

    protected override void OnClosed(System.EventArgs e)
    {
        _timer.Stop();
        base.OnClosed(e);
    }
}
