/*
 * Declares one call that shows a message box with chosen buttons and icon and returns the button
 * pressed.
 */
using System.Windows;

namespace ZalmeVo.Services
{
    public interface IMessageBoxService
    {
        MessageBoxValue ShowMessage(string message, string caption, MessageBoxType messageType, MessageBoxImage image, string moreInfo = null, string hyperLinkAddress = null, string hyperLinkText = null);
    }
}
