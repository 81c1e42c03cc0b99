/*
 * Shows the outcome of the update check as a title, a message and a coloured icon. SetData is the
 * only entry point: it looks up texts in the Codes resources by result code, prefers a message
 * carried on the result, and derives the colour from the chosen icon.
 */
using ObtaTro.Commands;
using ObtaTro.Models;
using ObtaTro.Resources;
using ObtaTro.Services;
using ObtaTro.Services.Updater;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace ObtaTro.ViewModels
{
    public record CheckResultData(CheckResult Result);
    /// <summary>
    /// Receives its data through SetData after navigation; until then all four bound properties
    /// hold their defaults.
    /// </summary>
    public sealed class CheckResultViewModel : ObservableObject, INavigateableViewModelWithData<CheckResultData>
    {
        private const string RemoveIcon = "\uEFB4";
        private const string OkIcon = "\uEA5E";

        private string title = default;
        private string message = default;
        private string icon = default;
        private Color iconColor = default;

        public CheckResultViewModel(INavigationService navigationService)
        {
            CloseAppCommand = new CloseApplicationCommand();
        }

        public ICommand CloseAppCommand { get; }

        public string Title
        {
            get => title;
            private set => SetProperty(ref title, value);
        }

        public string Message
        {
            get => message;
            private set => SetProperty(ref message, value);
        }

        public string Icon
        {
            get => icon;
            private set => SetProperty(ref icon, value);
        }

        public Color IconColor
        {
            get => iconColor;
            private set => SetProperty(ref iconColor, value);
        }

        #region IDataViewModel

        public void SetData(CheckResultData data)
        {
            // The key is built from the enum name, e.g. code IsUpToDate gives
            // "ResultCode.Title.IsUpToDate". A code without a matching resource leaves Title null.
            Title = Codes.ResourceManager.GetString($"ResultCode.Title.{data.Result.Code}");
            Message = GetMessage(data);
            Icon = GetIcon(data.Result.Code);
            // The colour follows the icon, so Icon must be set first. Codes that map to an empty
            // icon get the non-RemoveIcon colour.
            IconColor = (Color)ColorConverter.ConvertFromString(GetColorMapping(Icon));
        }

        private string GetMessage(CheckResultData data)
        {
            // A non-empty message on the result wins over the resource text, e.g. a path-specific
            // message.
            if (!string.IsNullOrEmpty(data.Result.Message))
            {
                return data.Result.Message;
            }

            string resourceKey = data.Result.Code.ToString();
            // Unlike the title, a missing message resource falls back to an empty string.
            return Codes.ResourceManager.GetString($"ResultCode.Message.{resourceKey}") ?? string.Empty;
        }

        private static string GetIcon(ResultCode code)
        {
            return code switch
            {
                ResultCode.NotInstalled or ResultCode.UrlNotReachable or ResultCode.PathDoesNotExist
                    => RemoveIcon,
                ResultCode.IsUpToDate
                    => OkIcon,
                _ => string.Empty
            };
        }

        private static string GetColorMapping(string icon) => icon == RemoveIcon ? "#FFE22020" : "#FF28A506";

        #endregion
    }
}
