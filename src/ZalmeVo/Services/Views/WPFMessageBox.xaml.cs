/*
 * A modal window that shows a message through its view model and returns the result the view model
 * holds when it closes.
 */
using System.Windows;

using ZalmeVo.Services.ViewModels;

namespace ZalmeVo.Services.Views
{
    public partial class WPFMessageBox : Window
    {
        public WPFMessageBox()
        {
            InitializeComponent();
        }

        public MessageBoxValue Result { get; set; }

        public MessageBoxValue Show(string title, string message, MessageBoxType buttonOption, MessageBoxImage image, string details = null, string hyperLinkAddress = null, string hyperLinkText = null)
        {
            var dialogViewModel = new MessageBoxViewModel(title, message, buttonOption, image, details, hyperLinkAddress, hyperLinkText);
            dialogViewModel.RequestClose += (sender, args) => Close();
            DataContext = dialogViewModel;
            // This call blocks until the view model raises RequestClose and the window closes, so
            // Result is final when read.
            ShowDialog();

            return dialogViewModel.Result;
        }
    }
}
