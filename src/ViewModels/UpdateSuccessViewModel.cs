/*
 * Final page after a successful run. Download mode shows only the download-completed title,
 * leaving Description null. Other modes show the update-success title and description.
 */
using ObtaTro.Commands;
using ObtaTro.Models;
using ObtaTro.Resources;
using ObtaTro.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;

namespace ObtaTro.ViewModels
{
    public sealed class UpdateSuccessViewModel : ObservableObject, INavigateableViewModel
    {
        public ICommand CloseAppCommand { get; }

        public ICommand OpenInExplorerCommand { get; }

        public string Title { get; }

        public string Description { get; }

        public UpdateSuccessViewModel(ISettingsService settingsService)
        {
            CloseAppCommand = new CloseApplicationCommand();
            OpenInExplorerCommand = new OpenInExplorerCommand();

            if (settingsService.UserSettings.Mode == Mode.Download)
            {
                Title = Codes.DownloadCompleted;
                return;
            }

            Title = Codes.UpdateSuccess;
            Description = Codes.UpdateSuccessDescription;
        }
    }
}
