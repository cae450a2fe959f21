using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalmeVo.Core.Modal
{
    /// <summary>
    /// Shows a child control in a borderless window centred over the parent's window, and keeps
    /// the parent disabled while it is shown. Show returns at once, so callers attach their
    /// handlers after it. With no parent, or a parent not in an open window, the child is centred
    /// on the screen.
    /// </summary>
    public class Modal
    {
        private readonly UserControl _parent;
        private readonly FrameworkElement _child;
        private Window _window;

        public Modal(UserControl parent, FrameworkElement child)
        {
            _parent = parent;
            _child = child;
        }

        public FrameworkElement GetChild()
        {
            return _child;
        }

        public void Show()
        {
            if (_window == null)
            {
                var owner = _parent == null ? null : Window.GetWindow(_parent);
                // A parent whose window has been closed cannot own the modal.
                if (owner != null && PresentationSource.FromVisual(owner) == null)
                {
                    owner = null;
                }
                _window = new Window
                {
                    Content = _child,
                    Owner = owner,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInTaskbar = false,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
                };
                // As for the dashboard window: a modeless WPF window in the WinForms host needs
                // this for its text boxes to receive keyboard input.
                System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(_window);
            }

            if (_parent != null)
            {
                _parent.IsEnabled = false;
            }

            _window.Show();
        }

        public void Hide()
        {
            _window?.Hide();

            if (_parent != null)
            {
                _parent.IsEnabled = true;
            }
        }
    }
}
