using System.Windows;
using System.Windows.Input;
using ZalmeVo.Core;

namespace ZalmeVo.Dashboard.Computers
{
    /// <summary>
    /// Asks for the e-mail address the customer support diagnostics are sent to. Send is enabled
    /// only for a valid address; what Send and Cancel do is up to the handlers the caller sets.
    /// </summary>
    public partial class CustomerSupportDiagnosticsEmailUserControl
    {
        private readonly RegexUtilities _regexUtilities;

        /// <summary>
        /// The address starts as the given one, the API user name.
        /// </summary>
        public CustomerSupportDiagnosticsEmailUserControl(string email)
        {
            _regexUtilities = new RegexUtilities();
            Email = email;
            DataContext = this;
            InitializeComponent();
        }

        public string Email { get; set; }

        public RoutedEventHandler SendEventHandler { get; set; }

        public RoutedEventHandler CancelEventHandler { get; set; }

        public ICommand SendCommand
        {
            get
            {
                return new RelayCommand(
                    _ => SendEventHandler?.Invoke(this, new RoutedEventArgs()),
                    _ => _regexUtilities.IsValidEmail(Email));
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            CancelEventHandler?.Invoke(this, e);
        }
    }
}
