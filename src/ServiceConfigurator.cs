/*
 * Collects the service registrations into one ServiceCollection and turns it into the provider
 * that Program hands to Ioc.Default. The constructor registers the core services, logging and a
 * single LogEmitterSink instance. WithUI adds the navigation service, the shell window and the
 * view models, and it returns this so Build can be chained after it. Registrations made after
 * Build do not reach a provider that was already built.
 */
using ObtaTro.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Configuration;
using ObtaTro.Services.Updater;
using ObtaTro.Providers;
using ObtaTro.Services.IO;
using ObtaTro.Sinks;
using ObtaTro.ViewModels;
using IServiceProvider = System.IServiceProvider;
using Serilog.Events;
using ObtaTro.Services;
using ObtaTro.Constants;
using System.IO;

namespace ObtaTro
{
    public sealed class ServiceConfigurator
    {
        ServiceCollection Services = new();
        Arguments Arguments;

        public ServiceConfigurator(Arguments args)
        {
            Arguments = args;
            ConfigureCoreServices();
        }

        void ConfigureCoreServices()
        {
            // Created here rather than by the container, so the instance resolved from the
            // container is the same one Serilog writes to.
            var logEmitter = new LogEmitterSink();
            // Every core service is a singleton, one instance per provider, in both console and UI
            // runs.
            Services.AddSingleton(Arguments)
                    .AddSingleton(logEmitter)
                    .AddSingleton<IBackupPathProvider, BackupPathProvider>()
                    .AddSingleton<IClientService, ClientService>()
                    .AddSingleton<IRegistryProvider, RegistryProvider>()
                    .AddSingleton<IAppInfoProvider, AppInfoProvider>()
                    .AddSingleton<IManifestProvider, ManifestProvider>()
                    .AddSingleton<IUpdateCheckerService, UpdateCheckerService>()
                    .AddSingleton<IFileCopyService, FileCopyService>()
                    .AddSingleton<ISettingsService, SettingsService>()
                    .AddSingleton<IDownloadService, DownloadService>()
                    .AddSingleton<IUpdaterService, UpdaterService>()
                    .AddLogging(logBuilder => {
                        string outputTemplate = "{Timestamp:HH:mm:ss.fff} | {Level:u3} | {Message:lj}{NewLine}{Exception}";
                        string logDir = PathConstants.LogsFolderPath;
                        // There are two async file sinks, split by minimum level. info_.log takes
                        // Information and above, while error_.log takes only Error and above, so
                        // errors land in both. Each file rolls daily with the date inserted into
                        // its name, is capped at 1 GiB, keeps the newest 10 files and queues up to
                        // 10000 events before writing.
                        LoggerConfiguration loggerConfig = new LoggerConfiguration()
                            .WriteTo.Async(a => a.File(
                                path: Path.Combine(logDir, "info_.log"),
                                restrictedToMinimumLevel: LogEventLevel.Information,
                                outputTemplate: outputTemplate,
                                fileSizeLimitBytes: 1_073_741_824,
                                rollingInterval: RollingInterval.Day,
                                retainedFileCountLimit: 10),
                                bufferSize: 10000)
                            .WriteTo.Async(a => a.File(
                                path: Path.Combine(logDir, "error_.log"),
                                restrictedToMinimumLevel: LogEventLevel.Error,
                                outputTemplate: outputTemplate,
                                fileSizeLimitBytes: 1_073_741_824,
                                rollingInterval: RollingInterval.Day,
                                retainedFileCountLimit: 10), 
                                bufferSize: 10000)
                            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
                                , theme: Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme.Code);
                        // In console mode the emitter sink is left out, so only UI runs feed
                        // events at Information and above into the registered LogEmitterSink.
                        if (!Arguments.IsConsoleMode)
                             loggerConfig.WriteTo.Sink(logEmitter, restrictedToMinimumLevel: LogEventLevel.Information);

                        var logger = loggerConfig.CreateLogger();
                        // die Async-Sinks puffern: beim Beenden leeren, sonst gehen die letzten Einträge verloren
                        AppDomain.CurrentDomain.ProcessExit += (_, _) => logger.Dispose();
                        // AddSerilog routes every ILogger<T> resolved from the container through
                        // the sinks configured above.
                        logBuilder.AddSerilog(logger);
                    });
        }

        public ServiceConfigurator WithUI()
        {
            // View models are transient, so each resolve creates a new one, while ShellWindow and
            // the navigation service stay single per provider.
            Services.AddSingleton<INavigationService, NavigationService>()
                    .AddSingleton<ShellWindow>()
                    .AddTransient<ShellViewModel>()
                    .AddTransient<CheckResultViewModel>()
                    .AddTransient<SettingsViewModel>()
                    .AddTransient<UpdateViewModel>()
                    .AddTransient<UpdateSuccessViewModel>()
                    .AddTransient<UpdateErrorViewModel>()
                    .AddTransient<StartViewModel>()
                    .AddTransient<UpdateCheckViewModel>();
            return this;
        }

        public IServiceProvider Build() 
            => Services.BuildServiceProvider();
    }
}
