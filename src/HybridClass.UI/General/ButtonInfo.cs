/*
 * Describes one button of a hint window: its caption, the command and parameter it runs, and a
 * BrushType that Brush turns into a WPF brush.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace HybridClass.UI.General;

public enum BrushType
{
    Red,
    SecondaryColor,
    TertiaryColor,
    RedInteractionBackground,
    BlueInteractionBackground,
}

/// <summary>A button of a hint window: it runs Command with CommandParameter, then the window closes.</summary>
public class ButtonInfo
{
    public string? Content { get; set; }

    public ICommand? Command { get; set; }

    public object? CommandParameter { get; set; }

    public BrushType? Foreground { get; set; }

    /// <summary>
    /// Both red types map to Red. A null Foreground falls to the discard arm, so it gives Black.
    /// </summary>
    internal Brush Brush => Foreground switch
    {
        BrushType.Red or BrushType.RedInteractionBackground => Brushes.Red,
        BrushType.SecondaryColor => Brushes.DimGray,
        BrushType.TertiaryColor => Brushes.Gray,
        BrushType.BlueInteractionBackground => Brushes.RoyalBlue,
        _ => Brushes.Black,
    };
}
