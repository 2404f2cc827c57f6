/*
 * Student list window. The tick and untick handlers keep a set of ticked student view models, and
 * the send handler turns that set into one SendMedals call.
 */
using System.Windows;
using HybridClass.UI.Medal;

namespace HybridClass.UI;

/// <summary>A row per student with its commands; the ticked students (kept here) get medals together.</summary>
public partial class IwbLiveStudentListWindow
{
    private readonly StudentListViewModel _viewModel;
    private readonly HashSet<StudentViewModel> _ticked = new();

    public IwbLiveStudentListWindow(StudentListViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
    }

    private void OnTicked(object sender, RoutedEventArgs e) => _ticked.Add((StudentViewModel)((FrameworkElement)sender).DataContext);

    private void OnUnticked(object sender, RoutedEventArgs e) => _ticked.Remove((StudentViewModel)((FrameworkElement)sender).DataContext);

    private void OnSendMedalsClick(object sender, RoutedEventArgs e)
    {
        // Filtering _viewModel.Students keeps the list's order. It also drops ticked students that
        // are no longer in the list.
        List<StudentViewModel> students = _viewModel.Students.Where(_ticked.Contains).ToList();
        // Up to three students are named in the title; for example, two names are joined with "、".
        // Four or more become a count. With none ticked, the command still runs, with empty lists.
        UICommands.SendMedals?.Execute(new MedalArgs
        {
            UidList = students.Select(s => s.Uid).ToList(),
            Title = students.Count <= 3 ? string.Join("、", students.Select(s => s.Name)) : $"{students.Count} 名学生",
        });
    }
}

/// <summary>
/// Reuses the list window with the hybrid view model's StudentList.
/// </summary>
public class StudentListWindow : IwbLiveStudentListWindow
{
    public StudentListWindow(HybridLiveViewModel viewModel) : base(viewModel.StudentList)
    {
    }
}
