/*
 * Code-behind that starts the update as soon as the view loads. It blocks closing the window until
 * the view unloads. Loading attaches the progress bar animation, hooks the window's Closing event
 * and executes the view model's update command. Unloading removes the hook and the animation.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using ObtaTro.Behaviors;
using ObtaTro.ViewModels;

namespace ObtaTro.Views;

public partial class UpdateView : UserControl
{
    Window _window;
    readonly ProgressBarAnimationBehavior _progressBarAnimation = new();

    public UpdateView()
    {
        Loaded += UserControl_Loaded;
        Unloaded += UserControl_Unloaded;
        InitializeComponent();
    }

    void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing at once keeps a later Loaded event, such as when the view is reattached,
        // from starting a second update.
        Loaded -= UserControl_Loaded;
        _window = Window.GetWindow(this);
        _window.Closing += OnWindowClosing;
        _progressBarAnimation.Attach(pbStatus);
        (DataContext as UpdateViewModel)?.RunUpdateCommand.Execute(null);
    }

    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        MessageBox.Show("Das Update läuft! \rBitte geduldigen Sie sich.", null, MessageBoxButton.OK, MessageBoxImage.Warning);
        // Cancelling keeps the window open, so the warning appears on every close attempt while
        // the view is loaded.
        e.Cancel = true;
    }

    void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        _window.Closing -= OnWindowClosing;
        _progressBarAnimation.Detach();
        Unloaded -= UserControl_Unloaded;
    }
}
