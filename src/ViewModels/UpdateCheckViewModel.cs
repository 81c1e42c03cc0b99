/*
 * Runs the update check and routes to the next page. A non-null check result is shown on the
 * result page; null means nothing blocks the update, so the flow continues to the update page.
 */
using ObtaTro.Services;
using ObtaTro.Services.Updater;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;

namespace ObtaTro.ViewModels
{
    public sealed class UpdateCheckViewModel : ObservableObject, INavigateableViewModel
    {
        private readonly IUpdateCheckerService _updateCheckerService = default;
        private readonly INavigationService _navigationService = default;

        public UpdateCheckViewModel(INavigationService navigationService, IUpdateCheckerService updateCheckerService)
        {
            _navigationService = navigationService;
            _updateCheckerService = updateCheckerService;
            RunChecksCommand = new AsyncRelayCommand(RunChecksAsync);
        }

        public IAsyncRelayCommand RunChecksCommand { get; }

        private async Task RunChecksAsync()
        {
            var checkResult = await _updateCheckerService.CheckAsync();
            if (checkResult is not null)
            {
                // The result travels as CheckResultData to CheckResultViewModel.SetData.
                _navigationService.Navigate<CheckResultViewModel, CheckResultData>(new(checkResult));
                return;
            }

            _navigationService.Navigate<UpdateViewModel>();
        }
    }
}
