using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using ObtaTro.Constants;
using ObtaTro.Models;
using ObtaTro.Services;
using ObtaTro.Services.Updater;
using ObtaTro.Utils;
using ObtaTro.ViewModels;
using Xunit;
using static ObtaTro.Tests.TestSetup;

namespace ObtaTro.Tests;

public class UpdaterTests
{
    /// <summary>
    /// The archives download mode must fetch alongside the manifest.
    /// </summary>
    static readonly string[] Zips = ["BO.zip", "Client.zip", "Server.zip"];

    readonly string _releaseFolder = TestSetup.NewFolder();

    public UpdaterTests()
    {
        TestSetup.NewAppData();
        TestSetup.WriteManifest(Path.Combine(_releaseFolder, "gemowinng"), "2.0.0");
    }

    /// <summary>
    /// Counts progress reports; Interlocked keeps the count right if reports arrive on several
    /// threads.
    /// </summary>
    sealed class Reports : IProgress<UpdateStatus>
    {
        public int Count;
        public void Report(UpdateStatus value) => Interlocked.Increment(ref Count);
    }

    /// <summary>
    /// One path serves as both download and offline folder. Save writes them to settings.json,
    /// which a later Load reads back.
    /// </summary>
    static IServiceProvider Build(string[] args, Mode mode, string path)
    {
        var services = new ServiceConfigurator(Arguments.Parse(args)).Build();
        var settings = services.GetRequiredService<ISettingsService>();
        settings.UserSettings.Mode = mode;
        settings.UserSettings.DownloadPath = path;
        settings.UserSettings.OfflinePath = path;
        settings.Save();
        return services;
    }

    /// <summary>
    /// Sets each entry's write time, so the time-based overwrite can keep or replace the extracted
    /// files.
    /// </summary>
    static void Zip(string zipPath, params (string Name, string Text, DateTime Time)[] entries)
    {
        using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
        foreach (var (name, text, time) in entries)
        {
            var entry = zip.CreateEntry(name);
            entry.LastWriteTime = time;
            using var writer = new StreamWriter(entry.Open());
            writer.Write(text);
        }
    }

    [Fact]
    public async Task ConsoleRun_InDownloadMode_PutsManifestAndZipsIntoTheDownloadFolder()
    {
        foreach (var zip in Zips)
        {
            // Each zip holds one text file whose content is the zip's name, so the byte comparison
            // tells the archives apart.
            Zip(Path.Combine(_releaseFolder, "gemowinng", zip), ("inhalt.txt", zip, New));
        }
        using var server = TestSetup.StartReleaseServer(_releaseFolder);
        var downloadFolder = TestSetup.NewFolder();
        var services = Build(["-c"], Mode.Download, downloadFolder);

        // In download mode the check passes without any installed app.
        Assert.Null(await services.GetRequiredService<IUpdateCheckerService>().CheckAsync());
        var updater = services.GetRequiredService<IUpdaterService>();
        var reports = new Reports();
        await updater.Run(reports);

        // Downloaded files, manifest included, must match the served ones byte for byte.
        foreach (var file in Zips.Append("update-manifest.json"))
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(_releaseFolder, "gemowinng", file)),
                File.ReadAllBytes(Path.Combine(downloadFolder, file)));
        }
        Assert.True(updater.GetStatus().IsComplete);
        Assert.False(updater.GetStatus().IsError);
        // At least one progress report reached the handler.
        Assert.True(reports.Count > 0);
    }

    [Fact]
    public async Task OfflineRun_ReplacesOlderServerFiles_KeepsConfiguration_AndBacksUp()
    {
        var offlineFolder = TestSetup.NewFolder();
        TestSetup.WriteManifest(offlineFolder, "2.0.0");
        // Server.dll is newer than its installed copy and must replace it, while Modul.dll is
        // older and must be kept. GmSys.ini, DiaSys.sdc and ~$intMaster.doc are newer, yet the
        // asserts below still expect their installed text, so the update leaves them out.
        Zip(Path.Combine(offlineFolder, "Server.zip"),
            ("Server.dll", "neu", New), ("Modul.dll", "älter", Old),
            ("GmSys.ini", "neu", New), ("DiaSys.sdc", "neu", New), ("~$intMaster.doc", "neu", New));
        var serverFolder = TestSetup.NewFolder();
        foreach (var file in new[] { "Server.dll", "GmSys.ini", "DiaSys.sdc", "~$intMaster.doc" })
        {
            WriteFile(serverFolder, file, "installiert", Old);
        }
        WriteFile(serverFolder, "Modul.dll", "installiert", New);
        var services = Build(["-c"], Mode.Offline, offlineFolder);
        var settings = services.GetRequiredService<ISettingsService>();
        var componentsFolder = TestSetup.NewFolder();
        // A components path set before the run must survive it, and Load later checks this from
        // disk.
        settings.UserSettings.ComponentsPath = componentsFolder;
        settings.Save();
        // Created directly so the InstalledApps double supplies a Server app at 1.0.0 in the temp
        // folder instead of the program's own lookup.
        var updater = ActivatorUtilities.CreateInstance<UpdaterService>(services,
            new InstalledApps(new AppInfo(AppType.Server, "1.0.0", serverFolder, "", "")));

        // the run ends at the registry import and version stamp, which need Windows
        await updater.Run(null);

        Assert.Equal("neu", File.ReadAllText(Path.Combine(serverFolder, "Server.dll")));
        foreach (var kept in new[] { "Modul.dll", "GmSys.ini", "DiaSys.sdc", "~$intMaster.doc" })
        {
            Assert.Equal("installiert", File.ReadAllText(Path.Combine(serverFolder, kept)));
        }
        // The backup lands under AppData in Backup, then the installed version, then Server, and
        // holds the pre-update file.
        var backupFolder = Path.Combine(PathConstants.AppDataFolderPath, "Backup", "1.0.0", "Server");
        Assert.Equal("installiert", File.ReadAllText(Path.Combine(backupFolder, "Server.dll")));
        // Reloads from settings.json to show the run left the saved components path unchanged.
        settings.Load();
        Assert.Equal(componentsFolder, settings.UserSettings.ComponentsPath);
    }

    [Fact]
    public async Task FailedServerCopy_RestoresTheServerFromTheBackup()
    {
        var offlineFolder = TestSetup.NewFolder();
        TestSetup.WriteManifest(offlineFolder, "2.0.0");
        Zip(Path.Combine(offlineFolder, "Server.zip"), ("Server.dll", "neu", New), ("Module/Modul.dll", "neu", New));
        var serverFolder = TestSetup.NewFolder();
        WriteFile(serverFolder, "Server.dll", "installiert", Old);
        // A file named Module blocks the Module folder that Module/Modul.dll needs, so the copy
        // throws an IOException.
        WriteFile(serverFolder, "Module", "eine Datei, kein Ordner: das Kopieren scheitert", Old);
        var services = Build(["-c"], Mode.Offline, offlineFolder);
        var updater = ActivatorUtilities.CreateInstance<UpdaterService>(services,
            new InstalledApps(new AppInfo(AppType.Server, "1.0.0", serverFolder, "", "")));

        // Run records the failure in its status instead of throwing.
        await updater.Run(null);

        Assert.True(updater.GetStatus().IsError);
        Assert.IsType<IOException>(updater.GetStatus().Exception);
        // Server.dll holds its installed text again, so the backup was restored.
        Assert.Equal("installiert", File.ReadAllText(Path.Combine(serverFolder, "Server.dll")));
    }

    [Fact]
    public async Task FailedComponentUpdate_OnATerminalServer_RestoresTheServerWithoutTheComponents()
    {
        var offlineFolder = TestSetup.NewFolder();
        TestSetup.WriteManifest(offlineFolder, "2.0.0");
        Zip(Path.Combine(offlineFolder, "Server.zip"), ("Server.dll", "neu", New));
        // On a terminal server the Client.zip components go to the components folder, where a file
        // named Module again makes the copy fail.
        Zip(Path.Combine(offlineFolder, "Client.zip"), ("Komponente.dll", "neu", New), ("Module/Modul.dll", "neu", New));
        var serverFolder = TestSetup.NewFolder();
        WriteFile(serverFolder, "Server.dll", "installiert", Old);
        var componentsFolder = TestSetup.NewFolder();
        WriteFile(componentsFolder, "Komponente.dll", "installiert", Old);
        WriteFile(componentsFolder, "Module", "eine Datei, kein Ordner: das Kopieren scheitert", Old);
        var services = Build(["-c"], Mode.Offline, offlineFolder);
        var settings = services.GetRequiredService<ISettingsService>();
        settings.UserSettings.ComponentsPath = componentsFolder;
        settings.Save();
        var updater = ActivatorUtilities.CreateInstance<UpdaterService>(services,
            new InstalledApps(new AppInfo(AppType.TerminalServer, "1.0.0", serverFolder, "", "")));

        await updater.Run(null);

        Assert.True(updater.GetStatus().IsError);
        Assert.Equal("installiert", File.ReadAllText(Path.Combine(serverFolder, "Server.dll")));
        // The server is restored, and no component file ends up in its folder.
        Assert.False(File.Exists(Path.Combine(serverFolder, "Komponente.dll")));
    }

    [Fact]
    public async Task ZipMissingOnTheServer_EndsTheRunInError_ShownOnTheErrorScreen()
    {
        // Only BO.zip is served, so requesting the other zips gets 404, which surfaces as an
        // HttpRequestException.
        Zip(Path.Combine(_releaseFolder, "gemowinng", "BO.zip"), ("inhalt.txt", "BO", New));
        using var server = TestSetup.StartReleaseServer(_releaseFolder);
        // window mode, but without WithUI: it names ShellWindow, a WPF Window, which does not load here
        var services = Build([], Mode.Download, TestSetup.NewFolder());
        var updater = services.GetRequiredService<IUpdaterService>();

        await updater.Run(null);

        var status = updater.GetStatus();
        Assert.True(status.IsError);
        Assert.IsType<HttpRequestException>(status.Exception);
        // The error view model, built from the same provider, shows the stored exception's
        // message.
        Assert.Equal(status.Exception.Message, ActivatorUtilities.CreateInstance<UpdateErrorViewModel>(services).ErrorMessage);
    }

    [Fact]
    public void RunWait_ReturnsOnceAToolWritesMoreThanThePipesHold()
    {
        // regsvr32, regasm, BOStop and BOInstall run through RunWait; a full output pipe must not stop them
        var (tool, args) = OperatingSystem.IsWindows()
            ? ("cmd.exe", "/c for /L %i in (1,1,3000) do @echo 0123456789012345678901234567890123456789")
            : ("sh", "-c \"yes 0123456789 | head -c 200000; yes 0123456789 | head -c 200000 >&2; exit 3\"");

        // Runs on the pool so a hang shows as a timeout rather than blocking the test. cmd writes
        // 3000 lines of 40 digits plus CRLF, about 126000 bytes, and sh writes 200000 bytes to
        // each of stdout and stderr, both more than a 64 KB pipe buffer.
        var run = Task.Run(() => ProcessRunner.RunWait(tool, args));

        // Returning within 30 seconds shows that both output streams are drained while the tool
        // runs.
        Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "RunWait hängt");
        // RunWait returns the exit code: cmd ends with 0, and the sh script with its explicit exit
        // 3.
        Assert.Equal(OperatingSystem.IsWindows() ? 0 : 3, run.Result);
    }
}
