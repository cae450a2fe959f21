/*
 * Shows each message in a new modal WPF dialog and returns the value set by the user's choice.
 */
using System.Windows;
using System.Windows.Forms;
using ZalmeVo.Services.Views;

namespace ZalmeVo.Services
{
    public class MessageBoxService : IMessageBoxService
    {
        public MessageBoxValue ShowMessage(string message, string caption, MessageBoxType messageType, MessageBoxImage image, string moreInfo = null, string hyperLinkAddress = null, string hyperLinkText = null)
        {
            var messageBox = new WPFMessageBox();
            // Show takes the caption before the message, so the order is swapped here.
            return messageBox.Show(caption, message, messageType, image, moreInfo, hyperLinkAddress, hyperLinkText);
        }
    }
}
