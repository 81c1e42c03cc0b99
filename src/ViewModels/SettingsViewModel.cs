/*
 * Binds the settings screen to the user settings held by the settings service. Each path or mode
 * change is written into UserSettings and saved at once. The three mode flags act as one radio
 * group over a single Mode value, and required-path validation depends on which mode is active. It
 * also writes embedded .reg files to the app data folder and imports them with reg.
 */
using ObtaTro.Commands;
using ObtaTro.Constants;
using ObtaTro.Models;
using ObtaTro.Resources;
using ObtaTro.Services;
using ObtaTro.Services.Updater;
using ObtaTro.Utils;
using ObtaTro.ValidationAttributes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;

namespace ObtaTro.ViewModels
{
    public sealed class SettingsViewModel : ObservableValidator, INavigateableViewModel
    {
        private readonly INavigationService _navigationService = default;
        private readonly ISettingsService _settingsService = default;

        #region Commands

        public ICommand NavigateStartCommand { get; }

        public ICommand ChooseOfflinePathCommand { get; }

        public ICommand ChooseDownloadPathCommand { get; }

        public ICommand ChooseBoPathCommand { get; }

        public ICommand ChooseServerPathCommand { get; }

        public ICommand ChooseComponentsPathCommand { get; }

        public ICommand ImportRegistryCommand { get; }

        public ICommand RemoveRegistryCommand { get; }

        #endregion

        #region Ctor

        public SettingsViewModel(INavigationService navigationService, ISettingsService settingsService)
        {
            NavigateStartCommand = new RelayCommand(NavigateToStart);
            ChooseOfflinePathCommand = new RelayCommand(ChooseOfflinePath);
            ChooseDownloadPathCommand = new RelayCommand(ChooseDownloadPath);
            ChooseServerPathCommand = new RelayCommand(ChooseServerPath);
            ChooseComponentsPathCommand = new RelayCommand(ChooseComponentsPath);
            ChooseBoPathCommand = new RelayCommand(ChooseBoPath);
            ImportRegistryCommand = new RelayCommand(ImportRegistry);
            RemoveRegistryCommand = new RelayCommand(RemoveRegistry);

            _navigationService = navigationService;
            _settingsService = settingsService;
        }

        #endregion

        #region Bindings

        /// <summary>
        /// Reading reports whether Normal is the active mode. Only an assignment while another mode
        /// is active has an effect: it switches to Normal and runs ModeChanged.
        /// </summary>
        public bool ModusNormal
        {
            get => _settingsService.UserSettings.Mode == Mode.Normal;
            set
            {
                if (_settingsService.UserSettings.Mode != Mode.Normal)
                {
                    _settingsService.UserSettings.Mode = Mode.Normal;
                    ModeChanged();
                }
            }
        }

        public bool ModusOffline
        {
            get => _settingsService.UserSettings.Mode == Mode.Offline;
            set
            {
                if (_settingsService.UserSettings.Mode != Mode.Offline)
                {
                    _settingsService.UserSettings.Mode = Mode.Offline;
                    ModeChanged();
                }
            }
        }

        public bool ModusDownload
        {
            get => _settingsService.UserSettings.Mode == Mode.Download;
            set
            {
                if (_settingsService.UserSettings.Mode != Mode.Download)
                {
                    _settingsService.UserSettings.Mode = Mode.Download;
                    ModeChanged();
                }
            }
        }

        /// <summary>
        /// Validated against its RequiredIfTrue attribute, which references ModusOffline, so the
        /// rule changes with the mode.
        /// </summary>
        [RequiredIfTrue(nameof(ModusOffline))]
        public string OfflinePath
        {
            get => _settingsService.UserSettings.OfflinePath;
            set
            {
                // This SetProperty overload writes the value into UserSettings through the
                // callback and raises PropertyChanged. It returns false when the value is equal,
                // so an unchanged value triggers no save or validation.
                bool isChanged = SetProperty(_settingsService.UserSettings.OfflinePath, value,
                    _settingsService.UserSettings, (s, v) => s.OfflinePath = v);
                if (isChanged)
                {
                    _settingsService.UserSettings.OfflinePath = value;
                    _settingsService.Save();
                    // Revalidates only this property, so an error shows or clears as soon as the
                    // path is edited.
                    ValidateProperty(OfflinePath, nameof(OfflinePath));
                }
            }
        }

        [RequiredIfTrue(nameof(ModusDownload))]
        public string DownloadPath
        {
            get => _settingsService.UserSettings.DownloadPath;
            set
            {
                bool isChanged = SetProperty(_settingsService.UserSettings.DownloadPath, value,
                    _settingsService.UserSettings, (s, v) => s.DownloadPath = v);
                if (isChanged)
                {
                    _settingsService.UserSettings.DownloadPath = value;
                    _settingsService.Save();
                    ValidateProperty(DownloadPath, nameof(DownloadPath));
                }
            }
        }

        public string BoInstallationPath
        {
            get => _settingsService.UserSettings.BoInstallPath;
            set
            {
                // Unlike the offline and download paths, the installation and components paths are
                // saved without validation.
                bool isChanged = SetProperty(_settingsService.UserSettings.BoInstallPath, value,
                    _settingsService.UserSettings, (s, v) => s.BoInstallPath = v);
                if (isChanged)
                {
                    _settingsService.UserSettings.BoInstallPath = value;
                    _settingsService.Save();
                }
            }
        }

        public string ServerInstallationPath
        {
            get => _settingsService.UserSettings.ServerInstallPath;
            set
            {
                bool isChanged = SetProperty(_settingsService.UserSettings.ServerInstallPath, value,
                    _settingsService.UserSettings, (s, v) => s.ServerInstallPath = v);
                if (isChanged)
                {
                    _settingsService.UserSettings.ServerInstallPath = value;
                    _settingsService.Save();
                }
            }
        }

        public string ComponentsPath
        {
            get => _settingsService.UserSettings.ComponentsPath;
            set
            {
                bool isChanged = SetProperty(_settingsService.UserSettings.ComponentsPath, value,
                    _settingsService.UserSettings, (s, v) => s.ComponentsPath = v);
                if (isChanged)
                {
                    _settingsService.UserSettings.ComponentsPath = value;
                    _settingsService.Save();
                }
            }
        }

        #endregion

        #region Private methods

        private void NavigateToStart()
        {
            // Settings are saved before validation. Invalid input is therefore persisted, but it
            // keeps the user on this screen.
            _settingsService.Save();
            ValidateAllProperties();
            if (HasErrors)
            {
                return;
            }

            _navigationService.Navigate<StartViewModel>();
        }

        private void ChooseOfflinePath()
        {
            var folderPath = OpenFileBrowserDialog();
            if (folderPath != null)
            {
                OfflinePath = folderPath;
            }
        }

        private void ChooseDownloadPath()
        {
            // Only the download target offers the new-folder button, because that folder may not
            // exist yet.
            var folderPath = OpenFileBrowserDialog(true);
            if (folderPath != null)
            {
                DownloadPath = folderPath;
            }
        }

        private void ChooseServerPath()
        {
            var folderPath = OpenFileBrowserDialog();
            if (folderPath != null)
            {
                ServerInstallationPath = folderPath;
            }
        }

        private void ChooseComponentsPath()
        {
            var folderPath = OpenFileBrowserDialog();
            if (folderPath != null)
            {
                ComponentsPath = folderPath;
            }
        }

        private void ChooseBoPath()
        {
            var folderPath = OpenFileBrowserDialog();
            if (folderPath != null)
            {
                BoInstallationPath = folderPath;
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or closed, and the callers then leave the
        /// current path unchanged.
        /// </summary>
        private static string OpenFileBrowserDialog(bool newFolderButton = false)
        {
            using FolderBrowserDialog fbd = new()
            {
                ShowNewFolderButton = newFolderButton
            };
            var result = fbd.ShowDialog();

            if (result == DialogResult.OK)
            {
                return fbd.SelectedPath;
            }

            return null;
        }

        /// <summary>
        /// Writes the embedded file to the app data folder, then imports it. An exit code of 0
        /// counts as success. Any other value, including 1 for a missing file, shows the error
        /// message.
        /// </summary>
        private void ImportRegistry()
        {
            string registryFile = Path.Combine(PathConstants.AppDataFolderPath, "Registry.reg");
            EmbeddedResourceToFile(registryFile, "ObtaTro.Static.Registry.reg");
            int exitCode = ImportRegistry(registryFile);

            string message = exitCode == 0 ? "Registry importiert." : "Fehler beim Importieren des Registry.";
            _ = MessageBox.Show(message);
        }

        private void RemoveRegistry()
        {
            string registryFile = Path.Combine(PathConstants.AppDataFolderPath, "Registry_entfernen.reg");
            EmbeddedResourceToFile(registryFile, "ObtaTro.Static.Registry_entfernen.reg");
            int exitCode = ImportRegistry(registryFile);

            string message = exitCode == 0 ? "Registry zurückgesetzt." : "Fehler beim Entfernen des Registry.";
            _ = MessageBox.Show(message);
        }

        /// <summary>
        /// Returns 1 without starting a process when the file is missing. This happens when the
        /// embedded resource was not found, because EmbeddedResourceToFile has already deleted any
        /// older copy. Otherwise the result of ProcessRunner.RunWait is treated as the exit code.
        /// </summary>
        private int ImportRegistry(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return 1;
            }

            return ProcessRunner.RunWait("reg", $"import \"{fileName}\"");
        }

        private void EmbeddedResourceToFile(string fileName, string resourceKey)
        {
            // Any earlier copy is removed first, so a missing resource cannot leave a stale file
            // to be imported.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            using var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceKey);
            if (resourceStream == null)
            {
                return;
            }

            using var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            resourceStream.CopyTo(fileStream);
        }

        /// <summary>
        /// All three flags are refreshed because switching one mode also turns the other two off.
        /// Errors are cleared because the required paths depend on the mode. The settings are then
        /// saved.
        /// </summary>
        private void ModeChanged()
        {
            OnPropertyChanged(nameof(ModusNormal));
            OnPropertyChanged(nameof(ModusOffline));
            OnPropertyChanged(nameof(ModusDownload));
            ClearErrors();
            _settingsService.Save();
        }

        #endregion
    }
}
