/*
 * WPF main window that loads its XAML and binds to the injected shell view model.
 */
using System.Windows;
using ObtaTro.ViewModels;

namespace ObtaTro;

public partial class ShellWindow : Window
{
    public ShellWindow(ShellViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
