/*
 * Runs the pre-update checks in a fixed order and returns null when the update may proceed, or the
 * result of the first failing check. The mode from user settings and the force flag decide which
 * checks run. Download mode skips the installation, version and install-path checks. Offline mode
 * skips the server probe and adds the offline folder to the path check. Force skips the version
 * check. Installed applications and the manifest come from the injected providers.
 */
using Microsoft.Extensions.Logging;

namespace ObtaTro.Services.Updater
{
  public class UpdateCheckerService(
    Providers.IManifestProvider manifestProvider,
    ILogger<UpdateCheckerService> logger,
    Providers.IAppInfoProvider appInfoProvider,
    IDownloadService downloadService,
    ISettingsService settingsService,
    Models.Arguments args) : IUpdateCheckerService
  {
    private readonly Providers.IManifestProvider _manifestProvider = manifestProvider;
    private readonly ILogger<UpdateCheckerService> _logger = logger;
    private readonly Providers.IAppInfoProvider _appInfoProvider = appInfoProvider;
    private readonly IDownloadService _downloadService = downloadService;
    private readonly ISettingsService _settingsService = settingsService;
    private readonly Models.Arguments _args = args;

    public async Task<CheckResult?> CheckAsync()
    {
      _logger.LogInformation("Starting checks before updating");

      if (!IsDownloadMode())
      {
        // 1. Prüfung ob GarsalixWinNG überhaupt installiert worden ist
        if (!IsAnyGarsalixWinAppInstalled())
        {
          return ResultCode.NotInstalled.AsCheckResult();
        }
      }

      // 2. Prüfung ob die URL erreichbar ist
      var canReachUrl = await IsUrlReachableAsync();
      if (!canReachUrl)
      {
        return ResultCode.UrlNotReachable.AsCheckResult();
      }

      _logger.LogInformation("Url is reachable");

      // 3. Prüfung ob die Version auf dem Zielsystem gleich oder höher ist, als IN dem Update
      if (_args.IsForce && !IsDownloadMode())
      {
        // This only logs; the version check below is skipped by its own condition.
        _logger.LogWarning("Force-Modus entdeckt: Versionsprüfung wird übersprungen");
      }

      if (!IsDownloadMode() && !_args.IsForce)
      {
        var isHigherOrEqual = await IsVersionSameOrHigherAsync();
        if (isHigherOrEqual)
        {
          // The manifest is fetched again here to put its version into the up-to-date message.
          var manifest = await _manifestProvider.GetAsync();
          var customMessage = string.Format(Resources.Codes.ResultCode_Message_IsUpToDate, manifest.Version);
          return ResultCode.IsUpToDate.AsCheckResult(customMessage);
        }
      }

      // 4. Prüfung ob die InstallPaths aus der Registry verfügbar sind
      if (!IsDownloadMode())
      {
        var (exists, paths) = CheckInstallPathsExists();
        if (exists is false)
        {
          // Only the first missing path is reported, and install folders are listed before the
          // offline folder.
          var customMessage = Resources.Codes.ResultCode_CustomMessage_PathDoesNotExist.Replace("{0}", paths.First());

          return ResultCode.PathDoesNotExist.AsCheckResult(customMessage);
        }
      }

      // Null means every check that applies has passed.
      return null;
    }

    private bool IsAnyGarsalixWinAppInstalled()
    {
      var result = _appInfoProvider.Installed.Any();

      if (result)
      {
        _logger.LogInformation("GarsalixWinNG Installation found");
      }

      return result;
    }

    /// <summary>
    /// Returns true when no installed app is older than the manifest. Example: installed versions
    /// 1.2.0 and 1.3.0 against manifest 1.3.0 give -1 for 1.2.0, so Any is true and the method
    /// returns false. With no installed apps the method returns true.
    /// </summary>
    private async Task<bool> IsVersionSameOrHigherAsync()
    {
      var manifest = await _manifestProvider.GetAsync();
      // A missing manifest counts as not up to date, so this check does not stop the update.
      if (manifest is null) return false;
      var all = _appInfoProvider.Installed;

      var newVersion = new Version(manifest.Version);
      var result = all.Any(x =>
      {
        var currentVersion = new Version(x.Version);
        var compareResult = currentVersion.CompareTo(newVersion);

        return compareResult == -1;
      });

      return !result;
    }

    private (bool, IEnumerable<string>) CheckInstallPathsExists()
    {
      var all = _appInfoProvider.Installed;
      var paths = all.Where(x => !Directory.Exists(x.ApplicationPath))
                     .Select(x => x.ApplicationPath)
                     .ToList();

      // In Offline mode the configured offline source folder must also exist.
      if (IsOfflineMode() && !Directory.Exists(_settingsService.UserSettings.OfflinePath))
      {
        paths.Add(_settingsService.UserSettings.OfflinePath!);
      }

      // The check passes only when no path is missing.
      return (!paths.Any(), paths);
    }

    private async Task<bool> IsUrlReachableAsync()
    {
      if (IsOfflineMode())
      {
        return true;
      }

      // Probe failures are logged and treated as unreachable instead of propagating.
      try
      {
        return await _downloadService.CanDownload("/gemowinng/update-manifest.json");
      }
      catch (Exception e)
      {
        _logger.LogError(e, "Could not reach download server");
        return false;
      }
    }

    /// <summary>
    /// Both mode helpers read the settings on every call.
    /// </summary>
    private bool IsOfflineMode()
    {
      return _settingsService.UserSettings.Mode == Mode.Offline;
    }
    private bool IsDownloadMode()
    {
      return _settingsService.UserSettings.Mode == Mode.Download;
    }
  }
}
