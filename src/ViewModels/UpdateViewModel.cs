using ObtaTro.Models;
using ObtaTro.Services;
using ObtaTro.Sinks;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;

namespace ObtaTro.ViewModels
{
    /// <summary>
    /// Runs the update on a background task, shows its status and progress, and streams log
    /// messages into a FlowDocument, newest first. When the updater reports completion, it stops
    /// listening to the log and navigates to the error or success page.
    /// </summary>
    public sealed class UpdateViewModel : ObservableObject, INavigateableViewModel
    {
        private readonly INavigationService _navigationService = default;
        private readonly IUpdaterService _updaterService = default;
        private readonly LogSinkSubscriber _logSinkSubscriber = default;

        public ICommand RunUpdateCommand { get; }

        public FlowDocument LogDocument { get; }

        private string textStatus = string.Empty;
        public string TextStatus
        {
            get => textStatus;
            private set => SetProperty(ref textStatus, value);
        }

        private int progress = default;
        public int Progress
        {
            get => progress;
            private set => SetProperty(ref progress, value);
        }

        public UpdateViewModel(INavigationService navigationService, IUpdaterService updaterService,
            LogEmitterSink logEmitterSink)
        {
            _navigationService = navigationService;
            _updaterService = updaterService;
            // The subscription starts at construction, so messages logged before the run also
            // appear; it ends in OnStatusChange on completion.
            _logSinkSubscriber = new LogSinkSubscriber(i => AddLogMessage(i.Message), null, null, logEmitterSink);

            LogDocument = CreateLogDocument();
            RunUpdateCommand = new AsyncRelayCommand(RunUpdateAsync);
        }

        private async Task RunUpdateAsync()
        {
            // Created on the UI thread, so Progress posts OnStatusChange back through the captured
            // context rather than the worker thread.
            var progress = new Progress<UpdateStatus>(x => OnStatusChange(x));
            await Task.Run(() => _updaterService.Run(progress));
        }

        private void AddLogMessage(string message)
        {
            // Log events can come from the worker thread, and FlowDocument may only be changed on
            // the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var time = DateTime.Now.ToString("HH:mm:ss");
                var messageWithTime = time + " " + message;
                var firstBlock = LogDocument.Blocks.FirstBlock;
                var paragraph = CreateParagraph(messageWithTime);

                // Each new paragraph goes before the first block, so the latest message is on top.
                // An empty document takes the first one via Add.
                if (firstBlock is not null)
                {
                    LogDocument.Blocks.InsertBefore(firstBlock, paragraph);
                    return;
                }

                LogDocument.Blocks.Add(paragraph);
            });
        }

        private void OnStatusChange(UpdateStatus status)
        {
            TextStatus = status.Text;
            Progress = status.Progress;
            // Intermediate reports only update the text and bar. The page is left only once a
            // status is complete and not running.
            if (status.IsRunning || !status.IsComplete)
            {
                return;
            }

            // Unsubscribes before navigating, so no further log messages reach this page's
            // document.
            _logSinkSubscriber.Unsubscribe();
            if (status.IsError)
            {
                _navigationService.Navigate<UpdateErrorViewModel>();
                return;
            }

            _navigationService.Navigate<UpdateSuccessViewModel>();
        }

        private static FlowDocument CreateLogDocument()
        {
            return new()
            {
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 12,
                PagePadding = new Thickness(5),
                OverridesDefaultStyle = true
            };
        }

        private static Paragraph CreateParagraph(string text)
        {
            return new Paragraph(new Run(text))
            {
                LineHeight = 1,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
        }
    }
}
