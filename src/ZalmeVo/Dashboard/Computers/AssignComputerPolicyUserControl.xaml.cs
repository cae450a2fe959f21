/*
 * Lets the user pick one policy for a fixed set of computers and apply it. The constructor copies
 * the computers and binds the control to itself. On Loaded it asks PolicyService for the policy
 * names that fit those computers and selects the first. The Save command reads SelectedPolicyName,
 * IsTemporary and Hours each time WPF requeries it, and Save passes the hours only when
 * IsTemporary is set. Failures are logged and, on Save, also shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Shared.Core.Logging;
using ZalmeVo.Annotations;
using ZalmeVo.Core;
using ZalmeVo.Service;

namespace ZalmeVo.Dashboard.Computers
{
    /// <summary>
    /// Chooses a policy of the computers' site and, optionally, the number of hours after which
    /// it reverts; Save applies it through PolicyService. What happens after Save or Cancel is up
    /// to the handlers the caller sets.
    /// </summary>
    public partial class AssignComputerPolicyUserControl : INotifyPropertyChanged
    {
        private readonly IList<DashboardComputersComputer> _computers;
        private IList<string> _policyNames;
        private string _selectedPolicyName;
        private bool _isTemporary;

        /// <summary>
        /// The computers are copied, so later changes to the grid's selection do not change what
        /// Save applies to.
        /// </summary>
        public AssignComputerPolicyUserControl(IEnumerable<DashboardComputersComputer> computers)
        {
            _computers = computers.ToList();
            PolicyNames = new List<string>();
            // Set before InitializeComponent, so the bindings the XAML creates find this control
            // as their source from the start.
            DataContext = this;
            InitializeComponent();
        }

        public RoutedEventHandler SaveEventHandler { get; set; }

        public RoutedEventHandler CancelEventHandler { get; set; }

        public IList<string> PolicyNames
        {
            get { return _policyNames; }
            set
            {
                // Lists compare by reference here: setting the same instance raises no change,
                // while a new list with equal items does.
                if (Equals(value, _policyNames))
                {
                    return;
                }
                _policyNames = value;
                OnPropertyChanged();
            }
        }

        public string SelectedPolicyName
        {
            get { return _selectedPolicyName; }
            set
            {
                if (value == _selectedPolicyName)
                {
                    return;
                }
                _selectedPolicyName = value;
                OnPropertyChanged();
            }
        }

        public bool IsTemporary
        {
            get { return _isTemporary; }
            set
            {
                if (value == _isTemporary)
                {
                    return;
                }
                _isTemporary = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hours raises no change event; the Save button still follows it because CanExecute reads
        /// it afresh on every requery.
        /// </summary>
        public string Hours { get; set; }

        /// <summary>
        /// Enabled once a policy is chosen and, for a temporary choice, a whole number of hours
        /// above zero is given.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                // Example: when temporary, Hours "12" enables Save, while "0", "abc" or "" keep it
                // disabled; when not temporary, Hours is ignored.
                return new RelayCommand(Save, _ => SelectedPolicyName != null && (!IsTemporary || TemporaryHours() > 0));
            }
        }

        private int TemporaryHours()
        {
            int hours;
            // Anything TryParse rejects, such as "1.5", blank text or a value past Int32.MaxValue,
            // becomes 0; "-3" parses as -3, which the greater-than-zero test also rejects.
            return int.TryParse(Hours, out hours) ? hours : 0;
        }

        private void Save(object obj)
        {
            UiServices.SetBusyState();
            try
            {
                // Returns the computers left out for lacking an endpoint; null hours are passed
                // for a choice that is not temporary.
                var withoutEndpoint = PolicyService.AssignComputerPolicy(_computers, SelectedPolicyName, IsTemporary ? TemporaryHours() : (int?)null);
                if (withoutEndpoint.Count > 0)
                {
                    MessageBox.Show("The policy does not apply to the following computer(s) without an endpoint: " + Environment.NewLine +
                                    string.Join(", ", withoutEndpoint), Properties.Resources.PluginNameWithoutUnity, MessageBoxButton.OK);
                }
                // Raised after a successful call even if some computers were left out; an
                // exception skips it, so the caller's save handler does not run.
                SaveEventHandler?.Invoke(this, new RoutedEventArgs());
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error assigning policy ");
                MessageBox.Show("The policy could not be assigned. Check logs for more information.", Properties.Resources.PluginNameWithoutUnity, MessageBoxButton.OK);
            }
        }

        private void AssignComputerPolicyUserControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            try
            {
                PolicyNames = PolicyService.GetPolicyNamesForComputers(_computers);
                // Null when no policy fits, which keeps Save disabled.
                SelectedPolicyName = PolicyNames.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // The list then stays the empty one set in the constructor, so no policy can be
                // chosen.
                FrameworkLogger.Instance.Error(ex, "Error loading policies ");
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            CancelEventHandler?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
