/*
 * Invite window. The class panel is shown only when there is an administrative class, and Invite
 * sends the ticked students.
 */
using System.Collections.ObjectModel;
using System.Windows;
using HybridClass.Models;
using HybridClass.UI.Invite;

namespace HybridClass.UI.Share;

/// <summary>邀请链接；有行政班时可勾选其中的学生邀请。</summary>
public partial class InviteWindow
{
    private readonly InviteViewModel _viewModel;

    public InviteWindow(InviteViewModel viewModel, bool hasAdClass)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        ClassPanel.Visibility = hasAdClass ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnInviteClick(object sender, RoutedEventArgs e)
    {
        // Sends only the students with IsSelected set, copied into a new collection, so later
        // changes to Students don't alter what was sent.
        UICommands.Invite?.Execute(new ObservableCollection<StudentData>(_viewModel.Students.Where(s => s.IsSelected)));
    }
}

public class IwbInviteWindow : InviteWindow
{
    /// <summary>
    /// Takes hasAdClass from the global command options instead of from a parameter.
    /// </summary>
    public IwbInviteWindow(InviteViewModel viewModel) : base(viewModel, GlobalInformation.CommandOptions.HasAdClass)
    {
    }
}
