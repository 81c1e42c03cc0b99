/*
 * Start page that launches the update or download flow. A click with either Ctrl key outside
 * Download mode asks for confirmation, then sets the force flag on the shared Arguments before
 * navigating to the update check.
 */
using ObtaTro.Commands;
using ObtaTro.Models;
using ObtaTro.Resources;
using ObtaTro.Services;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Input;

namespace ObtaTro.ViewModels
{
    public sealed class StartViewModel : INavigateableViewModel
    {
        private readonly ISettingsService _settingsService = default;
        private readonly INavigationService _navigationService = default;
        private readonly Arguments _args = default;

        public ICommand OnMainButtonClickCommand { get; }

        public ICommand CloseApplicationCommand { get; }

        public ICommand NavigateSettingsCommand { get; }

        /// <summary>
        /// Computed once in the constructor, so a later mode change only shows up on a new
        /// instance.
        /// </summary>
        public string MainButtonText { get; }

        public StartViewModel(INavigationService navigationService, ISettingsService settingsService, Arguments args)
        {
            _settingsService = settingsService;
            _navigationService = navigationService;
            _args = args;
            OnMainButtonClickCommand = new RelayCommand(OnMainButtonClick);
            NavigateSettingsCommand = new RelayCommand(() => navigationService.Navigate<SettingsViewModel>());
            CloseApplicationCommand = new CloseApplicationCommand();
            MainButtonText = GetMainButtonText();
        }

        private void OnMainButtonClick()
        {
            // Bei CTRL + Klick will der Benutzer ein erzwungenes UPDATE durchführen, ohne die Versionen zu prüfen.
            if (_settingsService.UserSettings.Mode != Mode.Download && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                var isUserSure = AskForceIntededDialog();
                if (!isUserSure)
                {
                    // Declining cancels the whole click, so no navigation takes place.
                    return;
                }

                _args.SetForce(value: true);
            }

            _navigationService.Navigate<UpdateCheckViewModel>();
        }

        private string GetMainButtonText()
        {
            return _settingsService.UserSettings.Mode == Mode.Download ?
                UI.StartDownload : UI.StartUpdate;
        }

        private bool AskForceIntededDialog()
        {
            var dr = MessageBox.Show("Die Kombination, um das Update zu erzwingen wurde entdeckt.\n" +
                                     "Damit wird die Versionsüberprüfung übersprungen.\n\nMöchten Sie das Update wirklich erzwingen?",
                                     "Frage", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            // Only an explicit Yes returns true; closing the dialog counts as No.
            return dr is MessageBoxResult.Yes;
        }
    }
}
