/*
 * Answer-sheet window. Publishing copies the option count and correct answer from the view model's
 * settings into a ChoiceQuestionData and sends it by UI command. Starting a new question returns
 * the sheet to its setting state.
 */
using System.Windows;
using HybridClass.Models;

namespace HybridClass.UI;

/// <summary>Choice-question answer sheet: set up and publish, follow the progress and end it, then the results.</summary>
public partial class HybridAnswerSheetWindow
{
    private readonly AnswerSheetViewModel _viewModel;

    public HybridAnswerSheetWindow(AnswerSheetViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
    }

    private void OnPublishClick(object sender, RoutedEventArgs e) =>
        UICommands.SendChoiceQuestionCommand?.Execute(new ChoiceQuestionData
        {
            OptionCount = _viewModel.Setting.OptionCount,
            CorrectAnswer = _viewModel.Setting.CorrectAnswer,
        });

    private void OnNewQuestionClick(object sender, RoutedEventArgs e) =>
        _viewModel.CurrentAnswerSheetState = AnswerSheetState.Setting;
}

/// <summary>
/// Behaves exactly like the base window, under another type.
/// </summary>
public class IwbAnswerSheetWindow : HybridAnswerSheetWindow
{
    public IwbAnswerSheetWindow(AnswerSheetViewModel viewModel) : base(viewModel)
    {
    }
}
