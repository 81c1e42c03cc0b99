/*
 * Registers and unregisters the COM components listed in the update manifest, using RegAsm for
 * .NET assemblies and regsvr32 for native DLLs. Each manifest name is resolved either against the
 * server install folder or by searching the components folder recursively. Each file is handled in
 * its own try block, so one failure is logged and the loop continues. Rollback ties the pieces
 * together: it unregisters the current components, copies the backup over the components folder,
 * then registers the restored files.
 */
using ObtaTro.Models;
using ObtaTro.Providers;
using ObtaTro.Services.IO;
using ObtaTro.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObtaTro.Services;
public sealed class ClientService : IClientService
{
    private readonly ISettingsService _settingsService;
    private readonly IManifestProvider _manifestProvider;
    private readonly ILogger<ClientService> _logger;
    private readonly IBackupPathProvider _backupPathProvider;
    private readonly IAppInfoProvider _appInfoProvider;
    private readonly IFileCopyService _fileCopyService;

    public ClientService(ISettingsService settingsService, IManifestProvider manifestProvider, ILogger<ClientService> logger, IBackupPathProvider backupPathProvider, IAppInfoProvider appInfoProvider, IFileCopyService fileCopyService)
    {
        _settingsService = settingsService;
        _manifestProvider = manifestProvider;
        _logger = logger;
        _backupPathProvider = backupPathProvider;
        _appInfoProvider = appInfoProvider;
        _fileCopyService = fileCopyService;
    }

    /// <summary>
    /// Returns early with only a warning when the manifest is null, so nothing is registered and no
    /// exception reaches the caller.
    /// </summary>
    public async Task RegisterComponentsAsync()
    {
        var manifest = await _manifestProvider.GetAsync();
        if (manifest is null)
        {
            _logger.LogWarning("Manifest not found under path {Path}", _settingsService.UserSettings.OfflinePath);
            return;
        }
        // Constructing NetAssemblyRegistration throws when no RegAsm.exe is found. That throw
        // happens outside the per-file try blocks, so it ends the whole call.
        var netAssemblyReg = new NetAssemblyRegistration();
        // The components folder is listed once and reused for every name in both lists.
        var componentFiles = Directory.GetFiles(_settingsService.UserSettings.ComponentsPath, "*.*", SearchOption.AllDirectories);
        foreach (var fileName in manifest.RegasmFiles)
        {
            try
            {
                var path = GetComponentFilePath(fileName)
                    ?? componentFiles.FirstOrDefault(x => x.EndsWith(Path.DirectorySeparatorChar + fileName));
                if (!File.Exists(path))
                {
                    _logger.LogWarning("File {FileName} not found under path {Path}", fileName, _settingsService.UserSettings.ComponentsPath);
                    continue;
                }
                _logger.LogInformation("Registriere (regasm): {FileName}", fileName);
                netAssemblyReg.Register(path);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Failed to register (regasm) file: {FileName}", fileName);
            }
        }
        foreach (var fileName in manifest.RegsvrFiles)
        {
            try
            {
                var path = GetComponentFilePath(fileName)
                    ?? componentFiles.FirstOrDefault(x => x.EndsWith(Path.DirectorySeparatorChar + fileName));
                if (!File.Exists(path))
                {
                    _logger.LogWarning("File {FileName} not found under path {Path}", fileName, _settingsService.UserSettings.ComponentsPath);
                    continue;
                }
                _logger.LogInformation("Registriere (regsvr32): {FileName}", fileName);
                // "/s" suppresses regsvr32's message boxes so the call cannot block on a dialog.
                // The exit code is not checked.
                ProcessRunner.RunWait("regsvr32", " /s \"" + path + "\"");
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Failed to register (regsvr32) file: {FileName}", fileName);
            }
        }
        // Registered after the manifest files regardless of their outcome, and only if the DLL
        // exists in the 32-bit system folder.
        RegisterCrystalReportViewer();
    }

    /// <summary>
    /// Mirrors RegisterComponentsAsync with the same resolution and skipping rules, but does not
    /// touch crviewer.dll.
    /// </summary>
    public async Task UnregisterComponentsAsync()
    {
        var manifest = await _manifestProvider.GetAsync();
        if (manifest is null)
        {
            _logger.LogWarning("Manifest not found under path {Path}", _settingsService.UserSettings.OfflinePath);
            return;
        }
        var netAssemblyReg = new NetAssemblyRegistration();
        var componentFiles = Directory.GetFiles(_settingsService.UserSettings.ComponentsPath, "*.*", SearchOption.AllDirectories);
        foreach (var fileName in manifest.RegasmFiles)
        {
            try
            {
                var path = GetComponentFilePath(fileName)
                    ?? componentFiles.FirstOrDefault(x => x.EndsWith(Path.DirectorySeparatorChar + fileName));
                if (!File.Exists(path))
                {
                    _logger.LogWarning("File {FileName} not found under path {Path}", fileName, _settingsService.UserSettings.ComponentsPath);
                    continue;
                }
                netAssemblyReg.Unregister(path);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Failed to register (regasm) file: {FileName}", fileName);
            }
        }
        foreach (var fileName in manifest.RegsvrFiles)
        {
            try
            {
                var path = GetComponentFilePath(fileName)
                    ?? componentFiles.FirstOrDefault(x => x.EndsWith(Path.DirectorySeparatorChar + fileName));
                if (!File.Exists(path))
                {
                    _logger.LogWarning("File {FileName} not found under path {Path}", fileName, _settingsService.UserSettings.ComponentsPath);
                    continue;
                }
                ProcessRunner.RunWait("regsvr32", "/u /s \"" + path + "\"");
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Failed to register (regsvr32) file: {FileName}", fileName);
            }
        }
    }

    public async Task RollbackAsync()
    {
        // Only client and terminal server installs have components to restore. When both are
        // installed, the terminal server's backup is chosen.
        if (!_appInfoProvider.Installed.Any(app => app.Type == AppType.Client || app.Type == AppType.TerminalServer)) return;
        var isTerminalServer = _appInfoProvider.Installed.Any(app => app.Type == AppType.TerminalServer);
        // GetPath creates the folder, so the Exists check below mostly guards the emptiness test.
        // An empty backup means there is nothing to restore.
        var backupPath = _backupPathProvider.GetPath(isTerminalServer ? AppType.TerminalServer : AppType.Client);
        var garsalixFolder = _settingsService.UserSettings.ComponentsPath;
        if (Directory.Exists(backupPath) && Directory.EnumerateFileSystemEntries(backupPath).Any())
        {
            _logger.LogInformation("Backup von Komponenten wird wiederhergestellt");
            // Unregistering runs while the current files are still in place, because RegAsm and
            // regsvr32 need the files they unregister. The restored files are then registered.
            await UnregisterComponentsAsync();
            _fileCopyService.Copy(backupPath, garsalixFolder, FileOverwrite.Force, null);
            await RegisterComponentsAsync();
        }

    }

    /// <summary>
    /// Turns a manifest name containing {ModulePath} into a path under the server install folder
    /// and returns null for other names. Example: "{ModulePath}\x.dll" becomes "\x.dll", then
    /// "x.dll", then ServerInstallPath\x.dll. The leading backslash is dropped because Path.Combine
    /// discards the first part when the second is rooted.
    /// </summary>
    private string GetComponentFilePath(string fileName)
    {
        var isFromServer = fileName.Contains("{ModulePath}");
        if (isFromServer)
        {
            var serverFileName = fileName.Replace("{ModulePath}", "");
            if (serverFileName.StartsWith("\\"))
            {
                serverFileName = serverFileName.Substring(1);
            }
            return Path.Combine(_settingsService.UserSettings.ServerInstallPath, serverFileName);
        }
        return null;
    }

    private void RegisterCrystalReportViewer()
    {
        var fileName = "crviewer.dll";
        var systemX86Folder = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
        var filePath = Path.Combine(systemX86Folder, fileName);
        if (!File.Exists(filePath))
        {
            _logger.LogWarning("Registration of crviewer.dll skipped as it is not found under {Path}", filePath);
            return;
        }
        ProcessRunner.RunWait("regsvr32", " /s \"" + filePath + "\"");
    }
}
