using ObtaTro.Models;
using ObtaTro.Properties;
using ObtaTro.Providers;
using ReleaseServerStub;
using Xunit;

// Settings, logs and the download URL are process-wide: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObtaTro.Tests;

static class TestSetup
{
    /// <summary>Points ApplicationData (XDG_CONFIG_HOME) at a fresh folder, so settings.json and the logs start empty.</summary>
    public static void NewAppData()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
    }

    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "garsalix-tests-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Fixed last-write times: the updater compares a zip entry's time with the installed file's
    /// time, so tests pick Old or New to decide which one is newer.
    /// </summary>
    public static readonly DateTime Old = new(2020, 1, 1), New = new(2024, 1, 1);

    public static void WriteFile(string folder, string name, string text, DateTime lastWriteTime)
    {
        var path = Path.Combine(folder, name);
        // Creates parent folders, so names with a subfolder such as "Module/..." work.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        // Set after writing, because writing the text resets the time to now.
        File.SetLastWriteTime(path, lastWriteTime);
    }

    /// <summary>Starts the release server stand-in on the folder and points Settings.DownloadUrl at it.</summary>
    public static ReleaseServer StartReleaseServer(string rootFolder, string password = null)
    {
        var server = new ReleaseServer(rootFolder, Settings.Default.DownloadUsername, password ?? Settings.Default.DownloadPassword);
        // This changes the process-wide settings, so every later check and run in this process
        // talks to this server.
        Settings.Default["DownloadUrl"] = server.Url;
        return server;
    }

    public static void WriteManifest(string folder, string version)
    {
        Directory.CreateDirectory(folder);
        // With $$ the single braces stay literal and only {{version}} is filled in. The empty
        // regasm and regsvr lists mean no component registration is asked for.
        File.WriteAllText(Path.Combine(folder, "update-manifest.json"),
            $$"""{ "version": "{{version}}", "regasmFiles": [], "regsvrFiles": [] }""");
    }
}

/// <summary>The installed apps, which the program reads from the Windows registry.</summary>
sealed class InstalledApps(params AppInfo[] apps) : IAppInfoProvider
{
    /// <summary>
    /// Hands out exactly the given apps, so tests choose what counts as installed without touching
    /// the registry.
    /// </summary>
    public IReadOnlyCollection<AppInfo> Installed => apps;
}
