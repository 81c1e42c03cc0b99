/*
 * Gives each installed application a backup folder under the app-data folder, keyed by the
 * installed version and the application type, and creates that folder before returning its path.
 */
using ObtaTro.Constants;
using ObtaTro.Models;
using System.IO;
using System.Linq;

namespace ObtaTro.Providers;

public sealed class BackupPathProvider : IBackupPathProvider
{
    private readonly IAppInfoProvider _appInfoProvider;

    public BackupPathProvider(IAppInfoProvider appInfoProvider)
    {
        _appInfoProvider = appInfoProvider;
    }

    public string GetPath(AppType appType)
    {
        var appDataPath = PathConstants.AppDataFolderPath;
        var appVersion = GetAppVersion(appType);
        // Example: version "5.2" of the Client gives <AppData>\Backup\5.2\Client, so backups of
        // different versions never share a folder.
        var backupPath = Path.Combine(appDataPath, "Backup", appVersion, appType.ToString());
        Directory.CreateDirectory(backupPath);
        return backupPath;
    }

    private string GetAppVersion(AppType appType)
    {
        // Single throws when the type is not installed or appears more than once, so callers must
        // only ask for installed types.
        var app = _appInfoProvider.Installed.Where(x => x.Type == appType).Single();
        return app.Version;
    }
}
