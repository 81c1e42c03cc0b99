using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace ObtaTro.Views;

public partial class UpdateView : UserControl
{
    Window _window;

    public UpdateView()
    {
        Loaded += UserControl_Loaded;
        Unloaded += UserControl_Unloaded;
        InitializeComponent();
    }

    void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        Loaded -= UserControl_Loaded;
        _window = Window.GetWindow(this);
        _window.Closing += OnWindowClosing;
    }

    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        MessageBox.Show("Das Update läuft! \rBitte geduldigen Sie sich.", null, MessageBoxButton.OK, MessageBoxImage.Warning);
        e.Cancel = true;
    }

    void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        _window.Closing -= OnWindowClosing;
        Unloaded -= UserControl_Unloaded;
    }
}
