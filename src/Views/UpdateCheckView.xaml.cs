/*
 * Code-behind whose load handler runs the view model's update-check command.
 */
using System.Windows;
using System.Windows.Controls;
using ObtaTro.ViewModels;

namespace ObtaTro.Views;

public partial class UpdateCheckView : UserControl
{
    public UpdateCheckView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Does nothing when DataContext isn't an UpdateCheckViewModel.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        (DataContext as UpdateCheckViewModel)?.RunChecksCommand.Execute(null);
    }
}
