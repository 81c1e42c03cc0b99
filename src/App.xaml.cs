/*
 * Starts the WPF side of the program. At startup it resolves the shell window from the shared
 * service container and shows it. Any exception left unhandled on the UI thread becomes an error
 * dialog plus a log entry.
 */
using ObtaTro.ViewModels;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Threading;

namespace ObtaTro;

public partial class App : Application
{
    public App()
    {
        Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        InitializeComponent();
    }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        ShowApp();
    }
    void ShowApp()
    {
        ShellWindow shell = Ioc.Default.GetService<ShellWindow>();
        shell.Show();
    }

    void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        var logger = Ioc.Default.GetService<ILogger<App>>();
        var message = "Ein unerwarteter Fehler ist aufgetreten: " + e.Exception.Message;
        MessageBox.Show(message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        logger.LogError(e.Exception, message);
        // Marking the exception handled keeps the application running instead of letting it end
        // the process.
        e.Handled = true;
    }
}
