/*
 * Builds a hint window from a message and up to two ButtonInfo entries. Each entry becomes a
 * Button, added to ButtonPanel in the order given. Clicking a button runs its command and then
 * closes the window. Title, TipText and IsCloseButtonVisible write straight through to named
 * elements of the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HybridClass.UI.General;

/// <summary>A message with one or two buttons; a button runs its command, then the window closes.</summary>
public partial class GeneralHintHybridLiveWindow
{
    public GeneralHintHybridLiveWindow(string message, ButtonInfo button, ButtonInfo? secondButton = null)
    {
        InitializeComponent();
        MessageText.Text = message;
        AddButton(button);
        // When secondButton is null, AddButton returns at once, so only one button is shown.
        AddButton(secondButton);
    }

    public new string Title
    {
        get => TitleText.Text;
        // Writes both the window's own Title and the visible TitleText, so the two stay equal.
        set => TitleText.Text = base.Title = value;
    }

    public string TipText
    {
        get => TipTextBlock.Text;
        set => TipTextBlock.Text = value;
    }

    public bool IsCloseButtonVisible
    {
        get => CloseButton.Visibility == Visibility.Visible;
        set => CloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AddButton(ButtonInfo? info)
    {
        if (info == null) return;
        // A null Content falls back to a fixed default caption. The left margin spaces a second
        // button from the first.
        var button = new Button
        {
            Content = info.Content ?? "确定",
            Foreground = info.Brush,
            MinWidth = 80,
            Margin = new Thickness(8, 0, 0, 0),
        };
        button.Click += (_, _) =>
        {
            // The command runs before Close. A null Command only closes the window.
            info.Command?.Execute(info.CommandParameter);
            Close();
        };
        ButtonPanel.Children.Add(button);
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
}

public class GeneralHintIwbLiveWindow : GeneralHintHybridLiveWindow
{
    public GeneralHintIwbLiveWindow(string message, ButtonInfo button, ButtonInfo? secondButton = null)
        : base(message, button, secondButton)
    {
    }
}
