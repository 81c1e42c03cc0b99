/*
 * Entry point that chooses between a console run and the WPF interface. It exits at once if
 * another process with the same name is running, parses the arguments and fills the shared service
 * container. In console or silent mode it then runs an update check, followed by an update when
 * needed. Otherwise it detaches the console and starts App. The container must be configured
 * before any service is resolved, here or in App.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using ObtaTro.Services;
using ObtaTro.Services.Updater;
using ObtaTro.Models;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using ObtaTro.Constants;
using System.Windows;
using Microsoft.Extensions.Logging;

namespace ObtaTro;
    
public static class Program
{
    public static bool IsConsoleMode;
    public static bool IsSilent;

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool FreeConsole();

    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [STAThread]
    public static int Main(string[] args)
    {
        // Only the first instance continues. A second start brings the first one's main window
        // forward and exits with code 0.
        if (IsProcessAlreadyOpen())
        {
            return 0;
        }

        var arguments = Arguments.Parse(args);
        ConfigureServices(arguments);

        if (arguments.IsConsoleMode || arguments.IsSilent)
        {
            if (arguments.IsSilent)
                FreeConsole();

            try
            {
                var checker = Ioc.Default.GetService<IUpdateCheckerService>();
                var updater = Ioc.Default.GetService<IUpdaterService>();

                var checkResult = checker.CheckAsync().GetAwaiter().GetResult();
                // The updater runs only when the check yields null; any other result ends the run
                // without updating.
                if (checkResult == null)
                    updater.Run(null).Wait();
            } catch (Exception e)
            {
                Ioc.Default.GetService<ILoggerFactory>()?.CreateLogger(nameof(Program)).LogError(e, "Fehler bei Prüfung oder Update");
                // Exit code 1 reports a failed check or update, logged only if a logger factory
                // resolves.
                return 1;
            }


            PrintLogPath();
            if (arguments.IsSilent)
                return 0;
            Console.WriteLine("\nDrücken Sie Enter um fortzufahren...");
            Console.ReadLine();
            return 0;
        }

        FreeConsole();
        var app = new App();
        app.Run();
        return 0;
    }

    static bool IsProcessAlreadyOpen()
    {
        var currentProcess = Process.GetCurrentProcess();
        // Matches by process name alone and excludes this process by Id; the first match wins.
        var duplicatedProcess = Process.GetProcesses()
            .Where(x => x.ProcessName == currentProcess.ProcessName && x.Id != currentProcess.Id)
            .FirstOrDefault();

        if (duplicatedProcess is not null)
        {
            ShowWindow(duplicatedProcess.MainWindowHandle, 5);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Configures all program services synchronous.
    /// </summary>
    static void ConfigureServices(Arguments args)
    {
        var configurator = new ServiceConfigurator(args);
        // Without WithUI, ShellWindow and the view models are never registered, so console runs
        // cannot resolve them.
        if (!args.IsConsoleMode) // Use UI with WPF
            configurator.WithUI();
        
        Ioc.Default.ConfigureServices(configurator.Build());
    }
 
    static void PrintLogPath()
    {
        Console.WriteLine();
        Console.WriteLine("Logs: " + PathConstants.LogsFolderPath);
    }
}
