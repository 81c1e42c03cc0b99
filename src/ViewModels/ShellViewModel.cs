/*
 * Hosts the current page. It loads the settings, subscribes to navigation changes and shows the
 * start page.
 */
using ObtaTro.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObtaTro.ViewModels
{
    public sealed class ShellViewModel : ObservableObject
    {
        private readonly INavigationService _navigationService = default;
        private readonly ISettingsService _settingsService = default;

        public ShellViewModel(INavigationService navigationService, ISettingsService settingsService)
        {
            _navigationService = navigationService;
            _settingsService = settingsService;
            // Subscribes before Init, so the first navigation in Init already reaches
            // SelectedViewModel.
            _navigationService.OnViewChange += OnCurrentViewModelChange;

            Init();
        }

        private INavigateableViewModel _selectedViewModel;

        public INavigateableViewModel SelectedViewModel
        {
            get => _selectedViewModel;
            set => SetProperty(ref _selectedViewModel, value);
        }

        private void Init()
        {
            // Settings must be loaded before navigating, because StartViewModel reads Mode in its
            // constructor to choose its button text.
            _settingsService.Load();
            _navigationService.Navigate<StartViewModel>();
        }

        private void OnCurrentViewModelChange(INavigateableViewModel viewModel)
        {
            SelectedViewModel = viewModel;
        }
    }
}
