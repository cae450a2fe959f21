/*
 * Code-behind for a modal form that collects the fields for a new site, validates them and sends
 * them to the API to create it. The view is its own data context, so the XAML binds to the
 * properties here, and each property raises PropertyChanged only when its value changes. Choosing
 * a billing cycle rebuilds the day list and shows only the date combo boxes that cycle needs. On
 * submit, the selected date parts are joined into one BillingDate string. Loading the view fetches
 * policies and picks defaults, and CloseModalEventHandler closes the modal with the new site id on
 * success or an empty string on cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using ZalmeVo.Annotations;
using ZalmeVo.Api;
using ZalmeVo.Api.Models;
using ZalmeVo.Core;
using ControlCenter = ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.Properties;

namespace ZalmeVo.Dashboard.Clients
{
	/// <summary>
	///     Interaction logic for CreateNewBelnetiaSiteView.xaml
	/// </summary>
	public partial class CreateNewBelnetiaSiteView : INotifyPropertyChanged
	{
		#region Fields

		private IList<BelnetiaPolicy> _backgroundBelnetiaPolicies;
		private IList<BelnetiaPolicy> _belnetiaPolicies;
		private readonly RegexUtilities _regexUtilities;
		private readonly ApiCaller _apiCaller;
		private string _mostRecentNewlyCreatedSiteId;
		private BelnetiaPolicy _selectedBelnetiaPolicy;
		private bool _isTrial;
		private string _selectedBillingCycle;
		private IList<string> _billingDateMonthList;
		private string _selectedBillingDateMonth;
		private bool _showBillingDateMonthComboBox;
		private IList<string> _billingDateQuarterList;
		private string _selectedBillingDateQuarter;
		private bool _showBillingDateQuarterComboBox;
		private bool _showBillingDateDayComboBox;
		private IList<string> _billingDateDaysList;
		private string _selectedBillingDateDay;
		private bool _showBillingWeekDayComboBox;
		private IList<string> _billingWeekDaysList;
		private string _selectedBillingWeekDay;

		#endregion
		#region Properties

		public IList<BelnetiaPolicy> BelnetiaPolicies
		{
			get { return _belnetiaPolicies; }
			set
			{
				if (Equals(value, _belnetiaPolicies))
				{
					return;
				}
				_belnetiaPolicies = value;
				OnPropertyChanged();
			}
		}

		public BelnetiaPolicy SelectedBelnetiaPolicy
		{
			get { return _selectedBelnetiaPolicy; }
			set
			{
				if (Equals(value, _selectedBelnetiaPolicy))
				{
					return;
				}
				_selectedBelnetiaPolicy = value;
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// A fresh list is built on every read; its first entry, Annually, is the default that
		/// RefreshData selects.
		/// </summary>
		public List<string> BillingCycleList { get { return new List<string>() { "Annually", "Quarterly", "Monthly", "Weekly" }; } }

		public bool IsTrial
		{
			get { return _isTrial; }
			set
			{
				if (value == _isTrial)
				{
					return;
				}
				_isTrial = value;
				OnPropertyChanged();
			}
		}

		public string SelectedBillingCycle
		{
			get { return _selectedBillingCycle; }
			set
			{
				if (value == _selectedBillingCycle)
				{
					return;
				}
				// The field is stored before UpdateBillingDateComboBoxItems runs because that
				// method reads the new cycle back through this property.
				_selectedBillingCycle = value;
				UpdateBillingDateComboBoxItems();
				OnPropertyChanged();
			}
		}

		public IList<string> BillingDateMonthList { get { return new List<string>() { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" }; } }

		public string SelectedBillingDateMonth
		{
			get { return _selectedBillingDateMonth; }
			set
			{
				if (value == _selectedBillingDateMonth)
				{
					return;
				}
				_selectedBillingDateMonth = value;
				OnPropertyChanged();
			}
		}

		public bool ShowBillingDateMonthComboBox
		{
			get { return _showBillingDateMonthComboBox; }
			set
			{
				if (value == _showBillingDateMonthComboBox)
				{
					return;
				}
				_showBillingDateMonthComboBox = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Each entry names the months of one quarter, and only the month before the first comma is
		/// sent, so "Feb, May, Aug, Nov" becomes "Feb".
		/// </summary>
		public IList<string> BillingDateQuarterList { get { return new List<string>() { "Jan, Apr, Jul, Oct", "Feb, May, Aug, Nov", "Mar, Jun, Sep, Dec" }; } }
		
		public string SelectedBillingDateQuarter
		{
			get { return _selectedBillingDateQuarter; }
			set
			{
				if (value == _selectedBillingDateQuarter)
				{
					return;
				}
				_selectedBillingDateQuarter = value;
				OnPropertyChanged();
			}
		}

		public bool ShowBillingDateQuarterComboBox
		{
			get { return _showBillingDateQuarterComboBox; }
			set
			{
				if (value == _showBillingDateQuarterComboBox)
				{
					return;
				}
				_showBillingDateQuarterComboBox = value;
				OnPropertyChanged();
			}
		}
		
		public bool ShowBillingDateDayComboBox
		{
			get { return _showBillingDateDayComboBox; }
			set
			{
				if (value == _showBillingDateDayComboBox)
				{
					return;
				}
				_showBillingDateDayComboBox = value;
				OnPropertyChanged();
			}
		}

		public IList<string> BillingDateDaysList
		{
			get { return _billingDateDaysList; }
			set
			{
				// Lists are compared by reference, so each newly built day list replaces the old
				// one and notifies the binding.
				if (Equals(value, _billingDateDaysList))
				{
					return;
				}
				_billingDateDaysList = value;
				OnPropertyChanged();
			}
		}

		public string SelectedBillingDateDay
		{
			get { return _selectedBillingDateDay; }
			set
			{
				if (value == _selectedBillingDateDay)
				{
					return;
				}
				_selectedBillingDateDay = value;
				OnPropertyChanged();
			}
		}

		public bool ShowBillingWeekDayComboBox
		{
			get { return _showBillingWeekDayComboBox; }
			set
			{
				if (value == _showBillingWeekDayComboBox)
				{
					return;
				}
				_showBillingWeekDayComboBox = value;
				OnPropertyChanged();
			}
		}

		public IList<string> BillingWeekDaysList { get { return new List<string>() { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" }; } }

		public string SelectedBillingWeekDay
		{
			get { return _selectedBillingWeekDay; }
			set
			{
				if (value == _selectedBillingWeekDay)
				{
					return;
				}
				_selectedBillingWeekDay = value;
				OnPropertyChanged();
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// Resets the date pickers for the current cycle. The day list goes back to 1 to 28, the
		/// first entry of each list the cycle uses is selected, and the visibility flags leave only
		/// that cycle's combo boxes. Annually shows month and day, Quarterly shows quarter and day,
		/// Monthly shows day, and Weekly shows weekday. Any other cycle value only resets the day
		/// list.
		/// </summary>
		private void UpdateBillingDateComboBoxItems()
		{
			var dayList = new List<string>();
			for (int day = 1; day <= 28; day++)
			{
				dayList.Add(day.ToString());
			}
			BillingDateDaysList = dayList;
			
			if (Equals(SelectedBillingCycle, "Annually"))
			{
				// Jan is selected before ResetMonthDays runs, so the Annually day list grows to 31
				// entries.
				SelectedBillingDateMonth = BillingDateMonthList[0];
				SelectedBillingDateDay = BillingDateDaysList[0];

				ShowBillingDateMonthComboBox = true;
				ShowBillingWeekDayComboBox = false;
				ShowBillingDateQuarterComboBox = false;
				ShowBillingDateDayComboBox = true;
				ResetMonthDays();
			}
			else if (Equals(SelectedBillingCycle, "Quarterly"))
			{
				SelectedBillingDateQuarter = BillingDateQuarterList[0];
				SelectedBillingDateDay = BillingDateDaysList[0];

				ShowBillingDateQuarterComboBox = true;
				ShowBillingWeekDayComboBox = false;
				ShowBillingDateMonthComboBox = false;
				ShowBillingDateDayComboBox = true;
				ResetMonthDays();
			}
			else if (Equals(SelectedBillingCycle, "Monthly"))
			{
				SelectedBillingDateDay = BillingDateDaysList[0];

				ShowBillingDateMonthComboBox = false;
				ShowBillingWeekDayComboBox = false;
				ShowBillingDateQuarterComboBox = false;
				ShowBillingDateDayComboBox = true;
				ResetMonthDays();
			}
			else if (Equals(SelectedBillingCycle, "Weekly"))
			{
				SelectedBillingWeekDay = BillingWeekDaysList[0];

				ShowBillingWeekDayComboBox = true;
				ShowBillingDateMonthComboBox = false;
				ShowBillingDateQuarterComboBox = false;
				ShowBillingDateDayComboBox = false;
			}

		}

		#endregion
		#region Constructor

		public CreateNewBelnetiaSiteView(string clientName)
		{
			BelnetiaPolicies = new List<BelnetiaPolicy>();
			// The data context is set before InitializeComponent so the XAML bindings resolve
			// against this instance, and the text box is filled only after InitializeComponent has
			// created it.
			DataContext = this;
			_apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);
			_regexUtilities = new RegexUtilities();
			InitializeComponent();
			SiteNameTextBox.Text = clientName;
		}
		
		public RoutedEventHandler CloseModalEventHandler { get; set; }

		/// <summary>
		/// A new command is returned on each read, and its CanExecute runs ValidateFields, so
		/// creation is enabled only while every field passes.
		/// </summary>
		public ICommand CreateSiteCommand
		{
			get
			{
				return new RelayCommand(
					CreateSiteCommandAction,
					_ =>
					{
						return ValidateFields();
					});
			}
		}

		private void CreateSiteCommandAction(object obj)
		{
			UiServices.SetBusyState();
			// Validation runs again here so Seats is known to parse before Convert.ToInt32 below.
			if (!ValidateFields())
			{
				return;
			}

			var siteToCreate = new BelnetiaGsmCreateSite()
			{
				SiteName = SiteNameTextBox.Text,
				Seats = Convert.ToInt32(SeatsTextBox.Text),
				Comments = CommentsTextBox.Text,
				BillingCycle = SelectedBillingCycle,
				GlobalPolicies = GlobalPoliciesCheckbox.IsChecked.GetValueOrDefault(false),
				GlobalOverrides = GlobalOverrideCheckbox.IsChecked.GetValueOrDefault(false),
				PolicyId = (SelectedBelnetiaPolicy?.PolicyId),
				Emails = DistributionsListTextBox.Text,
				Trial = IsTrial
			};

			// Builds BillingDate from the pickers for the cycle. Annually with Mar and 15 gives
			// "Mar 15", and Quarterly with the first quarter entry and day 1 gives "Jan 1".
			// Monthly sends just the day, and Weekly just the weekday. Any other cycle leaves
			// BillingDate unset.
			switch (SelectedBillingCycle)
			{
				case "Annually":
					siteToCreate.BillingDate = SelectedBillingDateMonth + " " + SelectedBillingDateDay;
					break;
				case "Quarterly":
					siteToCreate.BillingDate = SelectedBillingDateQuarter.Split(',')[0].TrimEnd() + " " + SelectedBillingDateDay;
					break;
				case "Monthly":
					siteToCreate.BillingDate = SelectedBillingDateDay ?? "";
					break;
				case "Weekly":
					siteToCreate.BillingDate = SelectedBillingWeekDay ?? "";
					break;
			}
			
			// A null or empty id counts as failure, and the API caller's collected errors are
			// shown instead of closing the modal.
			_mostRecentNewlyCreatedSiteId = _apiCaller.CreateBelnetiaGsmSite(siteToCreate);
			if (!string.IsNullOrEmpty(_mostRecentNewlyCreatedSiteId))
			{
				MessageBox.Show("Site created successfully.  Please wait while new site is loaded.", Properties.Resources.PluginNameWithoutUnity, MessageBoxButton.OK);
				// The new site id is passed as the sender, so the handler receives which site was
				// created.
				CloseModalEventHandler?.Invoke(_mostRecentNewlyCreatedSiteId, new RoutedEventArgs());
			}
			else
			{
				_apiCaller.ShowErrors();
			}
		}

		private bool ValidateFields()
		{
			if (string.IsNullOrEmpty(SiteNameTextBox.Text)
				|| string.IsNullOrEmpty(CommentsTextBox.Text)
				|| string.IsNullOrEmpty(SeatsTextBox.Text)
				|| string.IsNullOrEmpty(DistributionsListTextBox.Text))
			{
				return false;
			}
			int seats;
			if (!int.TryParse(SeatsTextBox.Text, out seats))
			{
				return false;
			}
			foreach (var email in DistributionsListTextBox.Text.Split(','))
			{
				var formattedEmail = email.Trim();
				if (!_regexUtilities.IsValidEmail(formattedEmail))
				{
					return false;
				}
			}
			return true;
		}

		private void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			// An empty string as sender marks a close with no site created.
			CloseModalEventHandler?.Invoke("", e);
		}

		/// <summary>
		/// Loads the policies and selects the first one, or null when none come back. It then sets
		/// the cycle to Annually, which fills the date pickers through the SelectedBillingCycle
		/// setter. If the cycle is already Annually, the setter returns early and the current date
		/// choices are kept.
		/// </summary>
		public void RefreshData()
		{
			UiServices.SetBusyState();
			BelnetiaPolicies = _apiCaller.GetPolicies();
			SelectedBelnetiaPolicy = (BelnetiaPolicies.Count > 0) ? BelnetiaPolicies[0] : null;
			SelectedBillingCycle = BillingCycleList[0];
			_apiCaller.ShowErrors();
		}

		#endregion
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		private void CreateNewBelnetiaSiteView_OnLoaded(object sender, RoutedEventArgs e)
		{
			RefreshData();
		}

		private void Selector_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Keeps the day list in step with a changed selection, such as a new month under the
			// Annually cycle.
			ResetMonthDays();
		}

		/// <summary>
		/// Rebuilds the day list to fit the month. The count is 28 unless the cycle is Annually,
		/// where it comes from the selected month in 1998, a non-leap year, so Feb gives 28 and Apr
		/// (index 3, plus 1) gives 30. The list is rebuilt only when the selected month text is
		/// three characters long, as every entry in BillingDateMonthList is.
		/// </summary>
		private void ResetMonthDays()
		{
			int numValidDays = 28;
			if (Equals(SelectedBillingCycle, "Annually"))
			{
				numValidDays = DateTime.DaysInMonth(1998, BillingDateMonthList.IndexOf(SelectedBillingDateMonth) + 1);
			}
			if (SelectedBillingDateMonth.Length == 3)
			{
				var dayList = new List<string>();
				for (int day = 1; day <= numValidDays; day++)
				{
					dayList.Add(day.ToString());
				}
				BillingDateDaysList = dayList;
			}
		}
		
	}
}
