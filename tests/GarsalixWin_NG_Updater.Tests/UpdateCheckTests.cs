using Microsoft.Extensions.DependencyInjection;
using ObtaTro.Models;
using ObtaTro.Resources;
using ObtaTro.Services;
using ObtaTro.Services.Updater;
using Xunit;

namespace ObtaTro.Tests;

public class UpdateCheckTests
{
    readonly string _releaseFolder = TestSetup.NewFolder();
    readonly string _installPath = TestSetup.NewFolder();

    public UpdateCheckTests()
    {
        TestSetup.NewAppData();
        TestSetup.WriteManifest(Path.Combine(_releaseFolder, "gemowinng"), "2.0.0");
    }

    /// <summary>
    /// Mode and offline path are set on the settings service of the same provider the checker is
    /// built from, and they are not saved.
    /// </summary>
    Task<CheckResult?> CheckAsync(string[] args, Mode mode, AppInfo installed, string offlinePath = null)
    {
        var services = new ServiceConfigurator(Arguments.Parse(args)).Build();
        var settings = services.GetRequiredService<ISettingsService>().UserSettings;
        settings.Mode = mode;
        settings.OfflinePath = offlinePath;
        var checker = ActivatorUtilities.CreateInstance<UpdateCheckerService>(services, new InstalledApps(installed));
        return checker.CheckAsync();
    }

    /// <summary>
    /// Server app at the given version. The path defaults to the existing install folder, so only
    /// the path test sees a missing one.
    /// </summary>
    AppInfo Server(string version, string path = null) => new(AppType.Server, version, path ?? _installPath, "", "");

    [Fact]
    public async Task ServerThatDoesNotAnswerOrRefusesTheCredentials_IsUrlNotReachable()
    {
        // Starting and then disposing leaves DownloadUrl pointing at a closed port, so the request
        // fails outright.
        TestSetup.StartReleaseServer(_releaseFolder).Dispose();
        Assert.Equal(ResultCode.UrlNotReachable, (await CheckAsync(["-c"], Mode.Normal, Server("1.0.0")))?.Code);

        // This server expects a password other than the one in the settings, so it answers 401,
        // which is reported as UrlNotReachable too.
        using var refusing = TestSetup.StartReleaseServer(_releaseFolder, password: "falsch");
        Assert.Equal(ResultCode.UrlNotReachable, (await CheckAsync(["-c"], Mode.Normal, Server("1.0.0")))?.Code);
    }

    [Fact]
    public async Task InstalledVersionSameOrHigher_IsUpToDate_LowerPasses()
    {
        using var server = TestSetup.StartReleaseServer(_releaseFolder);

        // An installed version equal to the manifest's 2.0.0 counts as up to date, and the message
        // names that version.
        var same = await CheckAsync(["-c"], Mode.Normal, Server("2.0.0"));
        Assert.Equal(ResultCode.IsUpToDate, same?.Code);
        Assert.Contains("2.0.0", same.Message);

        Assert.Equal(ResultCode.IsUpToDate, (await CheckAsync(["-c"], Mode.Normal, Server("2.1.0")))?.Code);
        // 1.9.0 is below 2.0.0, so every check passes and the result is null.
        Assert.Null(await CheckAsync(["-c"], Mode.Normal, Server("1.9.0")));
    }

    [Fact]
    public async Task MissingInstallPath_IsPathDoesNotExist_NamingIt()
    {
        using var server = TestSetup.StartReleaseServer(_releaseFolder);
        // A subfolder of the install folder that is never created.
        var missing = Path.Combine(_installPath, "fehlt");

        var result = await CheckAsync(["-c"], Mode.Normal, Server("1.0.0", missing));

        Assert.Equal(ResultCode.PathDoesNotExist, result?.Code);
        Assert.Contains(missing, result.Message);
    }

    [Fact]
    public async Task ForceAndDownloadMode_SkipTheirChecks()
    {
        using var server = TestSetup.StartReleaseServer(_releaseFolder);

        // -f: no version check
        Assert.Null(await CheckAsync(["-c", "-f"], Mode.Normal, Server("2.0.0")));
        // Download mode: no install, version or path check
        Assert.Null(await CheckAsync(["-c"], Mode.Download, Server("2.0.0", Path.Combine(_installPath, "fehlt"))));
    }

    [Fact]
    public async Task OfflineMode_SkipsTheServer_AndReportsAMissingOfflineFolder()
    {
        // The server is stopped, so offline mode must not need it. With -f the version check is
        // skipped, leaving the missing offline folder to be reported.
        TestSetup.StartReleaseServer(_releaseFolder).Dispose();
        var offlinePath = Path.Combine(_installPath, "offline");

        var result = await CheckAsync(["-c", "-f"], Mode.Offline, Server("1.0.0"), offlinePath);

        Assert.Equal(ResultCode.PathDoesNotExist, result?.Code);
        Assert.Contains(offlinePath, result.Message);

        // without -f the version check finds no offline manifest and leaves the folder to the path check
        Assert.Equal(ResultCode.PathDoesNotExist, (await CheckAsync(["-c"], Mode.Offline, Server("1.0.0"), offlinePath))?.Code);
    }

    [Fact]
    public void EveryResultCode_HasTheTitleAndMessageTheResultScreenAsksFor()
    {
        // Every enum value needs a title and either a plain or a custom message in the Codes
        // resources, so a new ResultCode without resources fails here.
        foreach (var code in Enum.GetValues<ResultCode>())
        {
            Assert.False(string.IsNullOrEmpty(Codes.ResourceManager.GetString($"ResultCode.Title.{code}")), code.ToString());
            var message = Codes.ResourceManager.GetString($"ResultCode.Message.{code}")
                ?? Codes.ResourceManager.GetString($"ResultCode.CustomMessage.{code}");
            Assert.False(string.IsNullOrEmpty(message), code.ToString());
        }
    }
}
