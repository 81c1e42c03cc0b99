/*
 * Tests the settings and start view models, the log sink that forwards information messages to the
 * update screen, and the embedded registry files. View models are created with ActivatorUtilities
 * from the real provider plus the Navigation double. Saved settings are checked by reading
 * settings.json back.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ObtaTro.Constants;
using ObtaTro.Models;
using ObtaTro.Resources;
using ObtaTro.Services;
using ObtaTro.Sinks;
using ObtaTro.ViewModels;
using Xunit;

namespace ObtaTro.Tests;

// The window's view models, wired by the program's core services: WithUI itself can't load here,
// since it names ShellWindow, a WPF Window; the navigation is a test double that records the target.
public class WindowTests
{
    /// <summary>
    /// Records only the last target type. OnViewChange drops subscribers and Current is always
    /// null.
    /// </summary>
    sealed class Navigation : INavigationService
    {
        public Type Target;
        public void Navigate<T>() where T : INavigateableViewModel => Target = typeof(T);
        public void Navigate<T, TData>(TData data) where T : INavigateableViewModelWithData<TData> => Target = typeof(T);
        public event Action<INavigateableViewModel> OnViewChange { add { } remove { } }
        public INavigateableViewModel Current => null;
    }

    [Fact]
    public void Settings_InOfflineModeNeedAnOfflinePath_AreSaved_AndSetTheStartButton()
    {
        TestSetup.NewAppData();
        var services = new ServiceConfigurator(Arguments.Parse([])).Build();
        var navigation = new Navigation();
        var settings = ActivatorUtilities.CreateInstance<SettingsViewModel>(services, navigation);

        // In offline mode without an offline path, the start command does not navigate and the
        // view model reports errors.
        settings.ModusOffline = true;
        settings.NavigateStartCommand.Execute(null);
        Assert.Null(navigation.Target);
        Assert.True(settings.HasErrors);

        var offlinePath = TestSetup.NewFolder();
        settings.OfflinePath = offlinePath;
        // Once a path is set, the command navigates to the start screen and writes mode and path
        // to settings.json.
        settings.NavigateStartCommand.Execute(null);
        Assert.Equal(typeof(StartViewModel), navigation.Target);
        var saved = JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(PathConstants.SettingsFilePath));
        Assert.Equal(Mode.Offline, saved.Mode);
        Assert.Equal(offlinePath, saved.OfflinePath);
        // A fresh StartViewModel picks up offline mode and labels its button StartUpdate.
        Assert.Equal(UI.StartUpdate, ActivatorUtilities.CreateInstance<StartViewModel>(services, navigation).MainButtonText);

        // Download mode reaches a new StartViewModel without the start command running again.
        settings.ModusDownload = true;
        Assert.Equal(UI.StartDownload, ActivatorUtilities.CreateInstance<StartViewModel>(services, navigation).MainButtonText);
    }

    [Fact]
    public void InformationLogs_ReachTheUpdateScreen_InWindowModeOnly_UntilUnsubscribed()
    {
        TestSetup.NewAppData();
        // Builds services for the given arguments and collects what a LogSinkSubscriber receives
        // from the LogEmitterSink. It logs once more after unsubscribing to show nothing arrives
        // then.
        List<string> Logged(string[] args, Action<ILogger> log)
        {
            var services = new ServiceConfigurator(Arguments.Parse(args)).Build();
            var logger = services.GetRequiredService<ILogger<UpdaterService>>();
            var messages = new List<string>();
            var subscriber = new LogSinkSubscriber(i => messages.Add(i.Message), provider: services.GetRequiredService<LogEmitterSink>());
            log(logger);
            subscriber.Unsubscribe();
            logger.LogInformation("nach dem Abmelden");
            return messages;
        }

        // In window mode only the information message passes. Warning and error are dropped, and
        // so is the message sent after unsubscribing.
        Assert.Equal(["Kopiere Server"], Logged([], logger =>
        {
            logger.LogInformation("Kopiere Server");
            logger.LogWarning("Warnung");
            logger.LogError("Fehler");
        }));
        // With -c the sink forwards nothing, even at information level.
        Assert.Empty(Logged(["-c"], logger => logger.LogInformation("Kopiere Server")));
    }

    [Fact]
    public void RegistryFiles_AreEmbeddedUnderTheNamesTheSettingsScreenReads()
    {
        // Both .reg files must be embedded under exactly these manifest resource names.
        foreach (var name in new[] { "ObtaTro.Static.Registry.reg", "ObtaTro.Static.Registry_entfernen.reg" })
        {
            using var stream = typeof(SettingsViewModel).Assembly.GetManifestResourceStream(name);
            Assert.NotNull(stream);
            var text = new StreamReader(stream).ReadToEnd();
            // Each file starts with the regedit header and contains the app's key under
            // HKEY_LOCAL_MACHINE, closed by a bracket.
            Assert.StartsWith("Windows Registry Editor Version 5.00", text);
            Assert.Contains(@"HKEY_LOCAL_MACHINE\" + RegistryKeyConstants.App.KeyPath + "]", text);
        }
    }
}
