/*
 * Shows the medal text for the given name and closes three seconds after construction. Stopping
 * the timer on its first tick keeps Close to one call.
 */
using System.Windows.Threading;

namespace HybridClass.UI.Medal;

/// <summary>Says who got a medal, then closes itself.</summary>
public partial class MedalAnimationWindow
{
    public MedalAnimationWindow(string name)
    {
        InitializeComponent();
        MedalText.Text = $"{name} 获得奖章";
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            Close();
        };
        timer.Start();
    }
}
