using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZalmeVo.Core;

namespace ZalmeVo.Services.ViewModels
{
    /// <summary>
    /// What WPFMessageBox shows: title, message, icon, the buttons of the type, optional details
    /// and an optional link. A button sets Result and raises RequestClose.
    /// </summary>
    public class MessageBoxViewModel
    {
        public MessageBoxViewModel(string title, string message, MessageBoxType buttonOption, MessageBoxImage image, string details = null, string hyperLinkAddress = null, string hyperLinkText = null)
        {
            Title = title;
            Message = message;
            Details = details;
            HyperLinkAddress = hyperLinkAddress;
            // The address stands in for the link text when no text is given.
            HyperLinkText = string.IsNullOrEmpty(hyperLinkText) ? hyperLinkAddress : hyperLinkText;
            Image = ToImageSource(image);

            ShowOk = buttonOption == MessageBoxType.Ok || buttonOption == MessageBoxType.OkCancel;
            ShowYesNo = buttonOption == MessageBoxType.YesNo || buttonOption == MessageBoxType.YesNoCancel;
            ShowCancel = buttonOption == MessageBoxType.OkCancel || buttonOption == MessageBoxType.YesNoCancel;
            Result = MessageBoxValue.None;
        }

        public string Title { get; }
        public string Message { get; }
        public string Details { get; }
        public bool HasDetails => !string.IsNullOrEmpty(Details);
        public string HyperLinkAddress { get; }
        public string HyperLinkText { get; }
        public bool HasHyperLink => !string.IsNullOrEmpty(HyperLinkAddress);
        public ImageSource Image { get; }
        public bool HasImage => Image != null;
        public bool ShowOk { get; }
        public bool ShowYesNo { get; }
        public bool ShowCancel { get; }

        public MessageBoxValue Result { get; private set; }

        public event EventHandler RequestClose;

        /// <summary>
        /// The command parameter is the MessageBoxValue of the pressed button.
        /// </summary>
        public ICommand ButtonCommand => new RelayCommand(parameter =>
        {
            Result = (MessageBoxValue)parameter;
            RequestClose?.Invoke(this, EventArgs.Empty);
        });

        public ICommand OpenHyperLinkCommand => new RelayCommand(_ => Process.Start(HyperLinkAddress));

        private static ImageSource ToImageSource(MessageBoxImage image)
        {
            // Error, Warning, Information and Question share values with Hand, Exclamation,
            // Asterisk and the like, so these four cases cover every named value.
            switch (image)
            {
                case MessageBoxImage.Error:
                    return SystemIcons.Error.ToImageSource();
                case MessageBoxImage.Warning:
                    return SystemIcons.Warning.ToImageSource();
                case MessageBoxImage.Information:
                    return SystemIcons.Information.ToImageSource();
                case MessageBoxImage.Question:
                    return SystemIcons.Question.ToImageSource();
                default:
                    return null;
            }
        }
    }
}
