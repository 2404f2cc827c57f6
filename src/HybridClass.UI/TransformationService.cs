using HybridClass.Models;

namespace HybridClass.UI;

/// <summary>
/// The area of the main window that is pushed as the live picture, in pixels relative to the window,
/// and the smallest size of a student's camera window inside it.
/// </summary>
public static class TransformationService
{
    public static CaptureRect TransformationArea { get; set; } = new();

    public static double CorrectMinWidth { get; set; } = 345;

    public static double CorrectMinHeight { get; set; } = 221;

    public static LiveRoomLayoutType LayoutType { get; set; }
}
