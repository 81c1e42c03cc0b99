/*
 * Error page after a failed update. It shows the logs folder path and the message of the exception
 * reported in the updater's status, and offers to copy the path or close the app.
 */
using ObtaTro.Commands;
using ObtaTro.Constants;
using ObtaTro.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Input;

namespace ObtaTro.ViewModels
{
    public sealed class UpdateErrorViewModel : ObservableObject, INavigateableViewModel
    {
        public ICommand CloseAppCommand { get; }

        public ICommand CopyToClipboardCommand { get; }

        public ICommand OpenInExplorerCommand { get; }

        public string LogPath { get; }

        public string ErrorMessage { get; }

        public UpdateErrorViewModel(IUpdaterService updaterService)
        {
            CloseAppCommand = new CloseApplicationCommand();
            CopyToClipboardCommand = new RelayCommand(CopyPathToClipboard);
            OpenInExplorerCommand = new OpenInExplorerCommand();

            LogPath = PathConstants.LogsFolderPath;
            // Null when the status carries no exception.
            ErrorMessage = updaterService.GetStatus().Exception?.Message;
        }

        private void CopyPathToClipboard()
        {
            // Nothing is copied when the path is null or empty.
            if (string.IsNullOrEmpty(LogPath))
            {
                return;
            }

            Clipboard.SetText(LogPath);
        }
    }
}
