/*
 * Separates the live module's flow from the windows: the module calls these to open and close
 * dialogs and panels, and each program supplies its own windows behind them.
 */
using HybridClass.UI;

namespace HybridClass.Shell.LiveBase;

/// <summary>
/// The windows that LiveModuleBase opens and closes, served by each program's view provider.
/// </summary>
public interface ILiveViewProvider
{
    /// <summary>
    /// Nullable because a provider may have no interaction view.
    /// </summary>
    IInteractionViewProvider? InteractionView { get; }

    void ShowMainWindow();

    void ShowLoading(string text);

    void CloseLoading();

    void ShowInfoWindow(string info);

    void ShowLiveFailedWindow(string message, string detail);

    void ShowCourseEndWindow(string message);

    void ShowSettingWindow(bool? showShareAfterClose = null);

    void ShowShareWindow();

    void ShowShareWindowLoading();

    void CloseShareWindowLoading();

    void CloseShareWindow();

    void ShowStudentListWindow();

    void ShowChatWindow();

    void ShowAnswerSheetWindow();

    void ShowConfirmQuitWindow();

    void ShowKickStudentConfirmWindow(StudentViewModel student);

    void UpdateActivityViewVisibility();
}
