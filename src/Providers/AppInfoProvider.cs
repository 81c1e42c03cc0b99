/*
 * Builds, once per provider instance, the list of installed applications by scanning the machine's
 * uninstall registry entries. Only entries whose display name exactly matches one of four known
 * names are kept. Each match becomes an AppInfo that holds its version, install folder and two
 * registry key paths. Install folders come first from the user settings; when a setting is empty,
 * they come from a fixed default or a registry value, and the client and server folders are then
 * written back to settings.
 */
using ObtaTro.Constants;
using ObtaTro.Models;
using ObtaTro.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace ObtaTro.Providers;

public sealed class AppInfoProvider : IAppInfoProvider
{
    private readonly IRegistryProvider _registryProvider;
    private readonly ISettingsService _settingsService;
    private readonly ILogger<AppInfoProvider> _logger;

    /// <summary>
    /// The constructor replaces this initial empty list with the scan result, so the collection is
    /// filled before any caller can read it.
    /// </summary>
    public IReadOnlyCollection<AppInfo> Installed { get; } = new List<AppInfo>();

    public AppInfoProvider(IRegistryProvider registryProvider,
        ISettingsService settingsService,
        ILogger<AppInfoProvider> logger)
    {
        _registryProvider = registryProvider;
        _settingsService = settingsService;
        _logger = logger;
        // The scan runs in the constructor, so registry and settings access happen when the
        // provider is first created, not when Installed is read.
        Installed = GetInstalledApps();
    }

    /// <summary>
    /// Walks every subkey of the uninstall key and turns each recognised product into an AppInfo.
    /// Any exception ends the scan but is only logged, so the caller gets the apps found before the
    /// failure, possibly none.
    /// </summary>
    private IReadOnlyCollection<AppInfo> GetInstalledApps()
    {
        var list = new List<AppInfo>();
        try
        {
            using var uninstallKey = _registryProvider.Get(KeyType.Uninstall);
            var subKeys = uninstallKey.GetSubKeyNames();
            foreach (var subKey in subKeys)
            {
                using var key = uninstallKey.OpenSubKey(subKey);
                // OpenSubKey returns null for a subkey that cannot be opened; such entries are
                // skipped.
                if (key is null) continue;

                var displayName = key.GetValue(RegistryKeyConstants.Uninstall.DisplayName) as string;
                // A missing or non-string DisplayName gives null, which falls to the discard arm
                // and is skipped like any unknown product.
                var appType = GetAppTypeByDisplayName(displayName);
                // Exclude app which or not a GarsalixWin app
                if (appType is null)
                {
                    key.Close();
                    continue;
                }
                // Maps the type to the name of that product's own subkey under the
                // KeyType.GarsalixWin key, whose path is stored in the AppInfo.
                var registrySubKeyName = GetSubKeyNameByAppType(appType.Value);
                using var garsalixKey = _registryProvider.Get(KeyType.GarsalixWin);
                using var regGarsalixKey = garsalixKey.OpenSubKey(registrySubKeyName);
                var appInfo = new AppInfo(appType.Value,
                    key.GetValue(RegistryKeyConstants.Uninstall.DisplayVersion) as string,
                    GetAppPathByAppType(appType.Value),
                    regGarsalixKey.ToString().Replace("HKEY_LOCAL_MACHINE\\", ""),
                    key.ToString().Replace("HKEY_LOCAL_MACHINE\\", ""));
                list.Add(appInfo);
                _logger.LogInformation("Found app {0} with version {1}", appInfo.Type.ToString(), appInfo.Version);
                key.Close();
            }

            uninstallKey.Close();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to read the installed apps from the registry");
            return list;
        }
        return list;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so a display name with different casing or a suffix is
    /// not recognised.
    /// </summary>
    private static AppType? GetAppTypeByDisplayName(string name) => name switch
    {
        "GarsalixWin New Generation Client" => AppType.Client,
        "GarsalixWin New Generation Server" => AppType.Server,
        "GarsalixWin New Generation Terminal-Server" => AppType.TerminalServer,
        "GarsalixWin New Generation BO-Server" => AppType.BoServer,
        _ => null
    };

    /// <summary>
    /// The terminal server shares the server's install folder setting.
    /// </summary>
    private string GetAppPathByAppType(AppType type) => type switch
    {
        AppType.Client => GetClientPath(),
        AppType.Server => GetServerPath(),
        AppType.TerminalServer => GetServerPath(),
        AppType.BoServer => GetBoPath(),
        _ => string.Empty,
    };

    private static string GetSubKeyNameByAppType(AppType type) => type switch
    {
        AppType.Client => RegistryKeyConstants.App.ClientSubKeyName,
        AppType.Server => RegistryKeyConstants.App.ServerSubKeyName,
        AppType.TerminalServer => RegistryKeyConstants.App.TerminalServerSubKeyName,
        AppType.BoServer => RegistryKeyConstants.App.BoSubKeyName,
        _ => string.Empty,
    };

    /// <summary>
    /// Falls back to a fixed Windows folder when no components path is set, and saves it, so later
    /// reads, such as ClientService's file search, see the same folder.
    /// </summary>
    private string GetClientPath()
    {
        var path = _settingsService.UserSettings.ComponentsPath;
        if (string.IsNullOrEmpty(path))
        {
            path = @"C:\Windows\GarsalixWin";
            _settingsService.UserSettings.ComponentsPath = path;
            _settingsService.Save();
        }
        return path;
    }

    /// <summary>
    /// Reads the "Path" value of the product key only when the setting is empty, then stores the
    /// result, so the registry is consulted once per settings file.
    /// </summary>
    private string GetServerPath()
    {
        var path = _settingsService.UserSettings.ServerInstallPath;
        if (string.IsNullOrEmpty(path))
        {
            using var key = _registryProvider.Get(KeyType.GarsalixWin);
            path = key.GetValue("Path") as string;
            _settingsService.UserSettings.ServerInstallPath = path;
            _settingsService.Save();
        }
        return path;
    }

    /// <summary>
    /// Reads the "Path" value under the BO subkey each time the setting is empty; the value found
    /// is returned but not stored in settings.
    /// </summary>
    private string GetBoPath()
    {
        var path = _settingsService.UserSettings.BoInstallPath;
        if (string.IsNullOrEmpty(path))
        {
            using var key = _registryProvider.Get(KeyType.GarsalixWin);
            using var boKey = key.OpenSubKey("BO");
            path = boKey.GetValue("Path") as string;
        }
        return path;
    }

}
