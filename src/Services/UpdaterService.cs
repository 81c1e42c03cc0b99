/*
 * Runs an update of the installed applications. It loads settings, prepares a working folder,
 * fetches the manifest, then downloads the zip packages (or copies them in Offline mode) for the
 * installed app types and extracts them. Next it backs up, replaces and re-registers the BO
 * server, the server and the client components, then imports a registry file and writes the
 * manifest version into the registry. In Download mode only the manifest and the packages are
 * saved to the configured download path, with no extraction or installation. Every progress step
 * goes through SetProgress into one shared UpdateStatus that is reported to the caller. Install
 * failures trigger rollbacks from backups under the app data folder and are rethrown, so Run
 * records them in the status before PostUpdate finishes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using ObtaTro.Constants;
using ObtaTro.Models;
using ObtaTro.Providers;
using ObtaTro.Services.IO;
using ObtaTro.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace ObtaTro.Services
{
    public sealed class UpdaterService : IUpdaterService
    {
        private readonly IDownloadService _downloadService;
        private readonly ISettingsService _settingsService;
        private readonly IFileCopyService _fileCopyService;
        private readonly ILogger<UpdaterService> _logger;
        private readonly IManifestProvider _manifestProvider;
        private readonly IAppInfoProvider _appInfoProvider;
        private readonly IClientService _clientService;

        /// <summary>
        /// One UpdateStatus instance is changed in place and passed to the progress handler on
        /// every report, so receivers always get the same object.
        /// </summary>
        private readonly UpdateStatus _status;
        private readonly Stopwatch _stopWatch;

        /// <summary>
        /// Target folder for the client components; InitFolders falls back to a fixed default when
        /// the settings leave it empty.
        /// </summary>
        private string _garsalixFolder;
        /// <summary>
        /// A new temp folder with a GUID per run, or the user's DownloadPath in Download mode;
        /// packages are downloaded and extracted here.
        /// </summary>
        private string _downloadPath;
        /// <summary>
        /// Root of the Backup tree that is used by the backup and rollback methods.
        /// </summary>
        private string _appDataDir;

        /// <summary>
        /// Set in Run before any download; SetVersion later reads its Version.
        /// </summary>
        private UpdateManifest _manifest;

        /// <summary>
        /// Stays null until Run assigns it, which is why every report uses the null-conditional
        /// call.
        /// </summary>
        private IProgress<UpdateStatus> _progressReportHandler;
        private bool _isRunning;

        public UpdaterService(
            IDownloadService downloadService,
            ISettingsService settingsService,
            IFileCopyService fileCopyService,
            ILogger<UpdaterService> logger,
            IManifestProvider manifestProvider,
            IAppInfoProvider appInfoProvider,
            IClientService clientService)
        {
            _status = new UpdateStatus();
            _stopWatch = new Stopwatch();

            _downloadService = downloadService;
            _settingsService = settingsService;
            _fileCopyService = fileCopyService;
            _logger = logger;
            _manifestProvider = manifestProvider;
            _appInfoProvider = appInfoProvider;
            _clientService = clientService;
        }

        public async Task Run(IProgress<UpdateStatus> progressHandler)
        {
            // _isRunning is set here and never cleared in this class, so later calls on the same
            // instance return at once.
            if (_isRunning) return;

            // Settings loading and folder setup happen before the try, so an exception there
            // reaches the caller directly and PostUpdate does not run.
            _settingsService.Load();
            InitFolders();

            _stopWatch.Start();
            _isRunning = true;
            _progressReportHandler = progressHandler;

            try
            {
                SetProgress("Initialisiere Update");

                _manifest = await _manifestProvider.GetAsync();
                // The mode is read once, so the choice to skip installation stays fixed for the
                // rest of this run.
                var isDownloadMode = _settingsService.UserSettings.Mode == Mode.Download;

                SetProgress("Neue Version wird heruntergeladen ...", 10);
                await DownloadAndExtract();

                if (!isDownloadMode) await UpdateApplicationsAsync();
            }
            catch (Exception e)
            {
                // The exception is not rethrown: callers learn of the failure only through IsError
                // and Exception on the status.
                _status.IsError = true;
                _status.Exception = e;

                _logger.LogError(e, "Update Fehler");
                SetProgress("Fehler während des Update", 100);
            }
            finally
            {
                // Runs after success and after failure, and marks the status complete in both
                // cases.
                PostUpdate();
            }
        }

        public UpdateStatus GetStatus()
        {
            return _status;
        }

        /// <summary>
        /// A null progress keeps the previous percentage; for example, SetProgress("x") after a
        /// call with 10 reports 10 again with the new text.
        /// </summary>
        private void SetProgress(string text, int? progress = null)
        {
            _status.Text = text;
            _logger.LogInformation(text);

            if (progress.HasValue)
            {
                _status.Progress = progress.Value;
            }

            _progressReportHandler?.Report(_status);
        }

        private void PostUpdate()
        {
            SetProgress("Bereinigung", 90);

            if (_settingsService.UserSettings.Mode != Mode.Download)
                CleanUp();

            _status.IsRunning = false;
            _status.IsComplete = true;

            _progressReportHandler?.Report(_status);
            _stopWatch.Stop();

            var execTime = _stopWatch.Elapsed;
            // Minutes and Seconds are TimeSpan components, not totals: 75 seconds prints "1m 15s",
            // and hours are not shown.
            var readableTime = $"{execTime.Minutes}m {execTime.Seconds}s";

            _logger.LogInformation($"Update beendet. ({readableTime})");
        }

        /// <summary>
        /// Removes the dialog logo from the components folder and the download folder. A failed
        /// folder delete is only logged, while a failure deleting the logo is not caught here.
        /// </summary>
        private void CleanUp()
        {
            var iconFile = new FileInfo(Path.Combine(_garsalixFolder, "Dialog_Logo.jpg"));
            if (iconFile.Exists)
            {
                iconFile.Delete();
            }

            if (_settingsService.UserSettings.Mode != Mode.Download)
            {
                var downloadDir = new DirectoryInfo(_downloadPath);
                if (downloadDir.Exists)
                {
                    try
                    {
                        downloadDir.Delete(true);
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e, $"Fehler beim Löschen des Temp-Verzeichnis: {downloadDir.FullName}.");
                    }
                }
            }
        }

        private async Task DownloadAndExtract()
        {
            var installedApps = _appInfoProvider.Installed;
            const string manifestName = "update-manifest.json";
            var filesToDownload = new[]
            {
                "BO.zip",
                "Client.zip",
                "Server.zip"
            }.ToList();

            // Download mode empties the configured download folder first; InitFolders has already
            // created it, so the recursive delete finds it.
            if (_settingsService.UserSettings.Mode == Mode.Download)
            {
                Directory.Delete(_downloadPath, true);
                Directory.CreateDirectory(_downloadPath);

                var localManifestPath = Path.Combine(_downloadPath, manifestName);
                var remoteManifestPath = $"/gemowinng/{manifestName}";
                await _downloadService.DownloadFile(remoteManifestPath, localManifestPath);
            }

            if (_settingsService.UserSettings.Mode == Mode.Offline)
            {
                // File.Copy without overwrite needs the target to be absent, which holds for the
                // new GUID temp folder.
                var manifestPath = Path.Combine(_settingsService.UserSettings.OfflinePath, manifestName);
                var destinationFile = Path.Combine(_downloadPath, manifestName);
                File.Copy(manifestPath, destinationFile);
            }

            // Only packages for installed types are kept; a terminal server needs both Client.zip
            // and Server.zip. In Download mode all three packages stay in the list.
            if (_settingsService.UserSettings.Mode != Mode.Download)
            {
                if (!installedApps.Any(x => x.Type == AppType.BoServer))
                {
                    filesToDownload.Remove("BO.zip");
                }

                if (!installedApps.Any(x => x.Type == AppType.Client || x.Type == AppType.TerminalServer))
                {
                    filesToDownload.Remove("Client.zip");
                }

                if (!installedApps.Any(x => x.Type == AppType.Server || x.Type == AppType.TerminalServer))
                {
                    filesToDownload.Remove("Server.zip");
                }
            }

            // Each package is handled on its own task. WhenAll waits for all of them, and awaiting
            // it rethrows the first failure after every task has ended.
            await Task.WhenAll(filesToDownload.Select(@file => Task.Run(async () =>
            {
                var fileName = @file.Replace(".zip", "");
                var destinationFile = Path.Combine(_downloadPath, @file);

                try
                {
                    if (_settingsService.UserSettings.Mode == Mode.Offline)
                    {
                        // The lock serialises SetProgress calls from the parallel tasks, because
                        // they all change the shared status and report it.
                        lock (_status) SetProgress($"{fileName} wird kopiert ...");
                        var sourcePath = Path.Combine(_settingsService.UserSettings.OfflinePath, @file);
                        File.Copy(sourcePath, destinationFile);
                    }
                    else
                    {
                        lock (_status) SetProgress($"Lade {fileName} herunter ...");

                        var updatePath = $"/gemowinng/{@file}";
                        await _downloadService.DownloadFile(updatePath, destinationFile);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Fehler beim Herunterladen {fileName}");
                    throw;
                }

                if (_settingsService.UserSettings.Mode != Mode.Download)
                {
                    // The increment runs inside the lock, so each extraction adds 5 to the current
                    // value; starting at 10 with three packages, it reports 15, 20 and 25.
                    lock (_status) SetProgress($"Entpacke {fileName} ...", _status.Progress += 5);

                    var filePath = Path.Combine(_downloadPath, @file);
                    var unzipPath = Path.Combine(_downloadPath, fileName);

                    // Each package is extracted into a folder named after the zip without its
                    // extension, for example Server.zip into "Server", the folder that
                    // UpdateServer reads; the zip is then deleted.
                    Directory.CreateDirectory(unzipPath);

                    ZipFile.ExtractToDirectory(filePath, unzipPath);
                    File.Delete(filePath);
                }
            })));
        }

        /// <summary>
        /// Updates the BO server first, then the server, then the client components, using the
        /// packages that DownloadAndExtract left in the download folder.
        /// </summary>
        private async Task UpdateApplicationsAsync()
        {
            if (_settingsService.UserSettings.Mode == Mode.Download)
            {
                return;
            }

            SetProgress("Bereinige Backups");
            // Old backups are removed before new ones are taken, so the Backup tree only holds
            // backups from this run.
            CleanOldBackup();

            var installedApps = _appInfoProvider.Installed;
            var clientUpdate = installedApps
                .Any(app => app.Type == AppType.Client || app.Type == AppType.TerminalServer);
            var serverUpdate = installedApps
                .Any(app => app.Type == AppType.Server || app.Type == AppType.TerminalServer);
            var boUpdate = installedApps
                .Any(app => app.Type == AppType.BoServer);

            try
            {
                if (boUpdate)
                {
                    SetProgress("Update Bo-Server");
                    UpdateBo();
                }

                if (serverUpdate)
                {
                    SetProgress("Update Server");
                    UpdateServer();
                }

                if (clientUpdate)
                {
                    SetProgress("Update Komponenten");
                    await UpdateComponentsAsync();
                }
            }
            catch
            {
                SetProgress("Fehler während des Updates: Aktionen werden Rückgängig gemacht.");

                RollbackBo();
                RollbackServer();
                await _clientService.RollbackAsync();

                // Rethrown so that Run records the error; the registry import and the version
                // write below are then skipped.
                throw;
            }

            SetProgress("Importiere Registry", 95);
            ImportRegistry();

            SetVersion();
        }

        private void CleanOldBackup()
        {
            // Only IOException is caught below; any other exception from the delete leaves this
            // method and ends the update before any backup is taken.
            var appBackupDirPath = PathHelper.AddExtendedPathPrefix(Path.Combine(_appDataDir, "Backup"));
            var backupDir = new DirectoryInfo(appBackupDirPath);

            if (!backupDir.Exists)
            {
                return;
            }

            try
            {
                _fileCopyService.RemoveReadOnlyAttribute(backupDir.FullName);
                backupDir.Delete(true);
            }
            catch (IOException e)
            {
                _logger.LogWarning(e, $"Fehler beim Löschen des Backup-Verzeichnis: {backupDir.FullName}");
            }
        }

        private async Task UpdateComponentsAsync()
        {
            var isTerminalServerInstalled = _appInfoProvider.Installed.Any(app => app.Type == AppType.TerminalServer);

            SetProgress("Erstelle ein Backup von den Komponenten");
            // A terminal server's components are backed up under its own version and type name,
            // otherwise under the client's; GetAppVersion needs exactly one app of that type.
            var componentsBackupDir = GetAppBackupPath(isTerminalServerInstalled ? AppType.TerminalServer : AppType.Client);
            _fileCopyService.Copy(_garsalixFolder, componentsBackupDir, FileOverwrite.Force);

            try
            {
                SetProgress("Deinstalliere Komponenten", 60);
                // Components are unregistered before the files are replaced and registered again
                // afterwards, in that order.
                await _clientService.UnregisterComponentsAsync();

                SetProgress("Kopiere Komponenten", 65);
                CopyNewComponents();

                SetProgress("Installiere neue Komponenten", 70);
                await _clientService.RegisterComponentsAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler während des Update vom Client");

                throw;
            }
        }

        private void UpdateServer()
        {
            // The terminal server takes precedence over a plain server. Single throws if no app or
            // more than one app of the chosen type is installed.
            var installType = _appInfoProvider.Installed.Any(x => x.Type == AppType.TerminalServer)
                ? AppType.TerminalServer
                : AppType.Server;

            var newServerDir = Path.Combine(_downloadPath, "Server");
            var serverDir = _appInfoProvider.Installed
                .Where(x => x.Type == installType)
                .Single()
                .ApplicationPath;

            var newServerDirInfo = new DirectoryInfo(newServerDir);
            var serverDirInfo = new DirectoryInfo(serverDir);

            var fileExcludes = new[]
            {
                "DiaSys.sdc", // Server-Datenbank
                "GmSys.ini", // Konfigurationsdatei
                "~$intMaster.doc", // Datei für die Infomaster
            };

            if (!newServerDirInfo.Exists)
            {
                throw new DirectoryNotFoundException($"Das Verzeichnis wurde nicht gefunden: {newServerDirInfo.FullName}");
            }

            if (!serverDirInfo.Exists)
            {
                throw new DirectoryNotFoundException($"Das Verzeichnis wurde nicht gefunden: {serverDirInfo.FullName}");
            }

            try
            {
                // Read-only flags are cleared first so that the backup and overwrite steps can
                // replace files.
                _fileCopyService.RemoveReadOnlyAttribute(serverDir);

                SetProgress("Erstelle ein Backup vom Server", 50);
                // ein Terminal-Server sichert seine Komponenten unter "TerminalServer", den Server daher unter "Server"
                var backupDir = Path.Combine(_appDataDir, "Backup", GetAppVersion(installType), AppType.Server.ToString());
                _fileCopyService.Copy(serverDir, backupDir, newServerDir);

                SetProgress("Kopiere Server", 55);
                // Files are only replaced when the installed copy is older, and the excluded files
                // keep the local database, configuration and Infomaster file untouched.
                _fileCopyService.Copy(newServerDir, serverDir, FileOverwrite.OnlyWhenExistingOlder, fileExcludes);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler während des Update vom Server");

                throw;
            }
        }

        private void RollbackServer()
        {
            var serverInstallTypes = new[]
            {
                AppType.Server,
                AppType.TerminalServer,
            };

            var isServerInstalled = _appInfoProvider.Installed.Any(x => serverInstallTypes.Contains(x.Type));
            if (!isServerInstalled) return;

            var isTerminalServer = _appInfoProvider.Installed.Any(app => app.Type == AppType.TerminalServer);

            // Builds the same path that UpdateServer used for its backup, so a restore only
            // happens when that backup was actually created.
            var backupPath = Path.Combine(_appDataDir, "Backup", GetAppVersion(isTerminalServer ? AppType.TerminalServer : AppType.Server), AppType.Server.ToString());
            if (Directory.Exists(backupPath))
            {
                var serverInstallPath = _appInfoProvider.Installed
                    .Where(x => isTerminalServer
                        ? x.Type == AppType.TerminalServer
                        : x.Type == AppType.Server)
                    .First().ApplicationPath;

                _logger.LogInformation("Backup vom Server wird wiederhergestellt");
                // Force overwrite puts every backed-up file back over the install folder.
                _fileCopyService.Copy(backupPath, serverInstallPath, FileOverwrite.Force);
            }
        }

        private void UpdateBo()
        {
            // Backup and stop run outside the try, so their failures skip the log line below but
            // still reach the rollback in UpdateApplicationsAsync.
            var newBoDir = Path.Combine(_downloadPath, "BO");
            var boDir = _appInfoProvider.Installed
                .Where(x => x.Type == AppType.BoServer)
                .Single()
                .ApplicationPath;

            SetProgress("Erstelle Backup vom BO", 35);
            BackupBo(boDir, newBoDir);

            SetProgress("BO-Server wird gestoppt", 37);
            StopBo(boDir);

            try
            {
                SetProgress("Kopiere BO-Server", 40);
                // The new files are copied only after StopBo has stopped the server and
                // unregistered its DLLs; RegisterBo and StartBo then bring it back up.
                CopyBo(newBoDir, boDir);

                SetProgress("Starte Bo-Server", 50);
                RegisterBo(boDir);
                StartBo(boDir);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler während des Update vom BO");

                throw;
            }
        }

        private void InitFolders()
        {
            var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The GUID gives each run its own temp folder, so files from earlier runs cannot
            // collide with this one.
            _downloadPath = Path.Combine(Path.GetTempPath(), $"GarsalixWinUpdate-{Guid.NewGuid()}");
            _appDataDir = Path.Combine(appDataDir, "GarsalixWinNG Updater");

            _garsalixFolder = _settingsService.UserSettings.ComponentsPath;
            // An empty components path is replaced by the default folder, which is saved back to
            // the settings for later runs.
            if (string.IsNullOrEmpty(_garsalixFolder))
            {
                _garsalixFolder = @"C:\Windows\GarsalixWin";
                _settingsService.UserSettings.ComponentsPath = _garsalixFolder;
                _settingsService.Save();
            }

            if (_settingsService.UserSettings.Mode == Mode.Download)
            {
                _downloadPath = _settingsService.UserSettings.DownloadPath;
            }

            // CreateDirectory does nothing when the folder already exists, such as a configured
            // download path.
            Directory.CreateDirectory(_downloadPath);
            Directory.CreateDirectory(_appDataDir);
        }

        private void CopyNewComponents()
        {
            var newComponentsDir = Path.Combine(_downloadPath, "Client");
            // Without the extracted Client folder nothing is copied, and the exception makes
            // UpdateApplicationsAsync roll back.
            if (!Directory.Exists(newComponentsDir))
            {
                throw new DirectoryNotFoundException($"Ordner wurde nicht gefunden: {newComponentsDir}");
            }

            _fileCopyService.RemoveReadOnlyAttribute(_garsalixFolder);
            _fileCopyService.Copy(newComponentsDir, _garsalixFolder, FileOverwrite.OnlyWhenExistingOlder);
        }

        private void BackupBo(string boDir, string newBoDir)
        {
            var boVersion = GetAppVersion(AppType.BoServer);
            // Same path that RollbackBo restores from: Backup, then the installed BO version, then
            // "Bo".
            var boBackupDir = Path.Combine(_appDataDir, "Backup", boVersion, "Bo");

            _fileCopyService.Copy(boDir, boBackupDir, newBoDir);
        }

        private void RollbackBo()
        {
            if (!_appInfoProvider.Installed.Any(x => x.Type == AppType.BoServer)) return;

            var boVersion = GetAppVersion(AppType.BoServer);
            var boBackupDir = Path.Combine(_appDataDir, "Backup", boVersion, "Bo");

            if (Directory.Exists(boBackupDir))
            {
                _logger.LogInformation("Backup vom BO wird wiederhergestellt");

                // After the files are restored the DLLs are registered again and the server is
                // started, mirroring the end of UpdateBo.
                var boDir = _appInfoProvider.Installed.Where(x => x.Type == AppType.BoServer).Single().ApplicationPath;
                _fileCopyService.Copy(boBackupDir, boDir, FileOverwrite.Force);

                RegisterBo(boDir);

                _logger.LogInformation("Bo wird neugestartet");
                StartBo(boDir);
            }
        }

        private void StopBo(string boDir)
        {
            var boStop = new FileInfo(Path.Combine(boDir, "BOStop.exe"));
            if (!boStop.Exists)
            {
                throw new FileNotFoundException($"Datei wurde nicht gefunden: {boStop.FullName}");
            }

            // A non-zero exit code from the stop tool aborts before any DLL is unregistered.
            var exitCode = ProcessRunner.RunWait(boStop.FullName, "");
            if (exitCode != 0)
            {
                throw new Exception("Fehler beim Stoppen des Bo-Servers");
            }

            var boDlls = Directory
                .GetFiles(boDir)
                .Where(x => x.EndsWith(".dll"));

            foreach (var boDll in boDlls)
            {
                // regsvr32 /u /s unregisters each DLL silently; its exit code is not checked.
                ProcessRunner.RunWait("regsvr32", $"/u /s \"{boDll}\"");
            }
        }

        private void RegisterBo(string boDir)
        {
            var boDlls = Directory
                .GetFiles(boDir)
                .Where(x => x.EndsWith(".dll"));

            foreach (var boDll in boDlls)
            {
                // The same DLL list is registered silently; as in StopBo, regsvr32 exit codes are
                // ignored.
                ProcessRunner.RunWait("regsvr32", $"/s \"{boDll}\"");
            }
        }

        private void CopyBo(string sourceDir, string destDir)
        {
            _fileCopyService.Copy(sourceDir, destDir, FileOverwrite.Force);
        }

        private void StartBo(string boDir)
        {
            var boInstall = new FileInfo(Path.Combine(boDir, "BOInstall.exe"));
            if (!boInstall.Exists)
            {
                throw new FileNotFoundException($"Datei wurde nicht gefunden: {boInstall.FullName}");
            }

            // Unlike StopBo, a non-zero exit here is only logged as a warning, so the update or
            // rollback goes on.
            var exitCode = ProcessRunner.RunWait(boInstall.FullName, "");
            if (exitCode != 0)
            {
                _logger.LogWarning("Fehler beim Starten des Bo-Servers");
            }
        }

        private void ImportRegistry()
        {
            // Registry.reg is expected at the root of the download folder; regedit /s imports it
            // silently and its exit code is ignored.
            var regFilePath = Path.Combine(_downloadPath, "Registry.reg");
            ProcessRunner.RunWait("regedit.exe", $"/s \"{regFilePath}\"");
        }

        private void SetVersion()
        {
            // One timestamp is taken for all apps, so every key gets the same date and time.
            var now = DateTime.Now;
            foreach (var appInfo in _appInfoProvider.Installed)
            {
                // Both keys are opened writable under HKLM, which normally needs administrator
                // rights.
                using var uninstallKey = Registry.LocalMachine.OpenSubKey(appInfo.UninstallKeyPath, true);
                using var appKey = Registry.LocalMachine.OpenSubKey(appInfo.RegistryKeyPath, true);

                appKey.SetValue(RegistryKeyConstants.App.Version, _manifest.Version);
                // The app key stores date and time as dd.MM.yyyy HH:mm:ss, while the uninstall key
                // stores only yyyyMMdd.
                appKey.SetValue(RegistryKeyConstants.App.Date, now.ToString("dd.MM.yyyy HH:mm:ss"));

                uninstallKey.SetValue(RegistryKeyConstants.Uninstall.DisplayVersion, _manifest.Version);
                uninstallKey.SetValue(RegistryKeyConstants.Uninstall.InstallDate, now.ToString("yyyyMMdd"));
            }
        }

        /// <summary>
        /// Single throws if no app or more than one app of the given type is installed.
        /// </summary>
        private string GetAppVersion(AppType appType) => _appInfoProvider.Installed.Where(x => x.Type == appType).Single().Version;

        private string GetAppBackupPath(AppType appType)
        {
            var appVersion = GetAppVersion(appType);

            // For example, a Client at version 5.2 gives Backup\5.2\Client under the app data
            // folder.
            return Path.Combine(_appDataDir, "Backup", appVersion, appType.ToString());
        }
    }
}
