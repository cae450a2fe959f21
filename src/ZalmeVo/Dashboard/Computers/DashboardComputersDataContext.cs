/*
 * Backs a WPF dashboard grid of managed computers: it loads computer rows for the selected client
 * in the background, keeps the rows the user may see in BgComputers and the filtered view in
 * AllComputers, and runs bulk actions on SelectedComputers. Refresh is the hub: it shows a
 * cancellable loader dialog, runs RefreshData off the calling thread, and on completion calls
 * UpdateView to reapply the active filter, clear the selection and hide the loader. Most actions
 * either upsert flags in the plugin computers table or queue scripts in PendingScripts through
 * RunScript, then call Refresh so the grid shows stored state. Script and deactivation actions
 * group computers by site with GetComputerIdSiteIdList. Most handlers catch and log their own
 * exceptions rather than passing them to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LabTech.Interfaces;
using Shared.Core.Logging;
using ZalmeVo.Annotations;
using ZalmeVo.Api;
using ZalmeVo.Core;
using ZalmeVo.Core.Audit;
using ZalmeVo.Core.Database;
using ZalmeVo.Core.Interfaces;
using ZalmeVo.Core.Loader;
using ZalmeVo.Core.Modal;
using ZalmeVo.Dashboard.Computers.Interfaces;
using ControlCenter = ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.Properties;
using ZalmeVo.Service;
using ZalmeVo.Tabs.Computer.Navigation;
using Window = System.Windows.Window;

namespace ZalmeVo.Dashboard.Computers
{
    public class DashboardComputersDataContext : IDataContext, INotifyPropertyChanged, IClientFiltered
    {
        /// <summary>
        /// Built once in the constructor and used for the table-style reads in RefreshData, the
        /// timestamp lookup and the audit insert; it stays null if construction failed.
        /// </summary>
        private readonly DatabaseContext _databaseContext;
        private Modal _customerSupportDiagnosticsEmailModal;
        public CustomerSupportDiagnosticsEmailUserControl CustomerSupportDiagnosticsEmailUserControl { get; set; }
        private Modal _assignComputerPolicyModal;
        public AssignComputerPolicyUserControl AssignComputerPolicyUserControl { get; set; }
        private List<DashboardComputersComputer> _allComputers;
        /// <summary>
        /// The list the grid shows, derived from BgComputers by SetFilter. The setter notifies even
        /// when the same list is assigned again, so reapplying "Show All" still raises
        /// PropertyChanged.
        /// </summary>
        public List<DashboardComputersComputer> AllComputers
        {
            get => _allComputers;
            set
            {
                _allComputers = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Result of the last completed load, already limited to the user's clients; filters read
        /// from it and never change it, so switching filters needs no reload.
        /// </summary>
        private List<DashboardComputersComputer> _bgComputers;
        public List<DashboardComputersComputer> BgComputers
        {
            get => _bgComputers;
            set
            {
                _bgComputers = value;
                OnPropertyChanged();
            }
        }
        private string _lastDataRefreshDate;
        /// <summary>
        /// Display text: either "N/A" or a culture-formatted time followed by " UTC".
        /// </summary>
        public string LastDataRefreshDate
        {
            get => _lastDataRefreshDate;
            set
            {
                if (value == _lastDataRefreshDate)
                    return;
                _lastDataRefreshDate = value;
                OnPropertyChanged();
            }
        }

        private bool _isDefaultFilter;
        /// <summary>
        /// True only for the exact name "Show All"; an unknown filter name also shows all rows but
        /// leaves this false.
        /// </summary>
        public bool IsDefaultFilter
        {
            get => _isDefaultFilter;
            set
            {
                if (value == _isDefaultFilter)
                    return;
                _isDefaultFilter = value;
                OnPropertyChanged();
            }
        }

        private string _activeFilterStringName;
        public string ActiveFilterStringName
        {
            get => _activeFilterStringName;
            set
            {
                if (value == _activeFilterStringName)
                    return;
                _activeFilterStringName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rows picked in the grid; each bulk action iterates this collection at the moment it
        /// runs, and UpdateView empties it after every reload.
        /// </summary>
        public ObservableCollection<DashboardComputersComputer> SelectedComputers { get; set; }

        /// <summary>
        /// Each getter returns a new RelayCommand wrapping its handler, so every read of a command
        /// property yields a different instance.
        /// </summary>
        public RelayCommand SetFilterCommand => new RelayCommand(SetFilter);
        public RelayCommand LoadedCommand => new RelayCommand(Loaded);
        public RelayCommand RefreshCommand => new RelayCommand(Refresh);
        public RelayCommand PollManagementConsoleCommand => new RelayCommand(PollManagementConsole);
        public RelayCommand RunDeepScanCommand => new RelayCommand(RunDeepScan);
        public RelayCommand RunScanWithCleanupCommand => new RelayCommand(RunScanWithCleanup);
        public RelayCommand RunCustomerSupportDiagnosticCommand => new RelayCommand(RunCustomerSupportDiagnostic);
        /// <summary>
        /// Only this command has a CanExecute check; the others accept any selection, and with an
        /// empty one their loops do no work.
        /// </summary>
        public RelayCommand ShowAssignPolicyCommand => new RelayCommand(ShowAssignPolicy, CanShowAssignPolicy);
        public RelayCommand RemovePolicyCommand => new RelayCommand(RemovePolicy);
        public RelayCommand EnableAutoDeploymentCommand => new RelayCommand(EnableAutoDeployment);
        public RelayCommand DisableAutoDeploymentCommand => new RelayCommand(DisableAutoDeployment);
        public RelayCommand DisableAutomateScansCommand => new RelayCommand(DisableAutomateScans);
        public RelayCommand EnableAutomateScansCommand => new RelayCommand(EnableAutomateScans);
        public RelayCommand RetireBelnetiaSecureAnywhereCommand => new RelayCommand(RetireBelnetiaSecureAnywhere);
        public RelayCommand OpenComputerCommand => new RelayCommand(OpenComputer);

        /// <summary>
        /// Invoked directly from SetFilter's finally block, so the view must assign it before any
        /// filter is applied or any reload completes.
        /// </summary>
        public Action BestFitColumnsAction { get; set; }

        public ClientsFilterComboBoxItem SelectedClient { get; set; }
        /// <summary>
        /// Must be assigned before a load can be cancelled, since both CancelLoad and the load
        /// continuation invoke it directly.
        /// </summary>
        public Action LoadCancelled { get; set; }

        private bool _clientSelected;
        /// <summary>
        /// Written by ClientSelectionChanged and, after each load, by RefreshData, whose rule (Id
        /// above -1) decides the final value.
        /// </summary>
        public bool ClientSelected
        {
            get => _clientSelected;
            set 
            {
                _clientSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Owner for the loader modal; Refresh casts it with as UserControl, so any other type
        /// passes null to Modal.
        /// </summary>
        public object ParentUserControl { get; set; }

        public DashboardComputersDataContext()
        {
            try
            {
                // The selection collection is created before the database context so it exists
                // even if that constructor throws.
                SelectedComputers = new ObservableCollection<DashboardComputersComputer>();
                // A failure here is logged and leaves _databaseContext null, after which each read
                // through it throws and is logged by its caller's own handling.
                _databaseContext = new DatabaseContext(ControlCenter.ControlCenterInstance.DatabaseAccess, Resources.AesKey, Resources.AesIV);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error in constructor ");
            }
        }

        private void UpdateLastRefreshDateTimeStamp()
        {
            try
            {
                // Reads LastCacheDataExecutionUTC from the plugin settings table with key 1 on
                // column id; a null result stays null through ?. and is shown as N/A.
                string refreshString = _databaseContext.Table("plugin_belnetia3_settings", typeof(string)).SelectString("LastCacheDataExecutionUTC", 1, "id")?.ToString();

                if (string.IsNullOrEmpty(refreshString))
                {
                    LastDataRefreshDate = "N/A";
                }
                else
                {
                    // Convert.ToDateTime parses with the current culture; text it cannot parse
                    // throws, is logged below, and the previous display text is kept.
                    var datetime = Convert.ToDateTime(refreshString);
                    // No time-zone conversion happens: the stored value is formatted in the
                    // current culture and labelled UTC as it is.
                    LastDataRefreshDate = datetime.ToString(Thread.CurrentThread.CurrentCulture) + " UTC";
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error getting last refresh");
            }
        }

        public void UpdateView()
        {
            try
            {
                // Before any filter is chosen the name is null, so "Show All" is applied, which
                // also sets IsDefaultFilter.
                SetFilter(ActiveFilterStringName ?? "Show All");
                // Runs after every reload, so bulk actions never work on rows selected before that
                // reload.
                SelectedComputers.Clear();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error updating view");
            }
        }

        private void SetFilter(object obj)
        {
            try
            {
                // The command parameter must be a string; any other type throws
                // InvalidCastException, which is logged, and the column fit in finally still runs.
                ActiveFilterStringName = (string)obj;

                IsDefaultFilter = ActiveFilterStringName == "Show All";

                // Names must match the case labels exactly. Example: with BgComputers holding
                // three rows of which one has Infected set, "Show Infected" gives AllComputers a
                // new one-row list, while "Show All" assigns BgComputers itself.
                switch (ActiveFilterStringName)
                {
                    case "Show with Attention Required":
                        AllComputers = BgComputers.Where(x => x.AttentionRequired).ToList();
                        break;
                    case "Show with Belnetia Installed":
                        // A null InstallationStatus also differs from "Not Installed", so such
                        // rows count as installed here.
                        AllComputers = BgComputers.Where(x => x.InstallationStatus != "Not Installed").ToList();
                        break;
                    case "Show Infected":
                        AllComputers = BgComputers.Where(x => x.Infected).ToList();
                        break;
                    default:
                        // Shares the BgComputers instance rather than building a new list; a null
                        // BgComputers gives a null AllComputers here, while the filtering cases
                        // throw and are logged.
                        AllComputers = BgComputers;
                        break;
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error setting filter ");
            }
            finally
            {
                // Runs on success and failure alike, so the grid columns are refit to whatever
                // rows are now bound.
                BestFitColumnsAction();
            }
        }

        private void PollManagementConsole(object obj)
        {
            try
            {
                // Every selected computer is polled, whatever the poll of another returned.
                foreach (var c in SelectedComputers)
                    BelnetiaAction.PollManagementConsole(ControlCenter.ControlCenterInstance.DatabaseAccess as IControlCenter5, c);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error Running Poll Management Console ");
            }
        }

        private void RunDeepScan(object obj)
        {
            try
            {
                // Fetched once per action and indexed by the computer id as text; a selected
                // computer with no site row yields null, which is grouped as a site of its own and
                // still gets the script.
                var computerIdSiteIdList = GetComputerIdSiteIdList();

                var siteIds = new List<string>();

                // First pass collects distinct site ids in first-seen order. Example: A on site 1,
                // B on site 2 and C on site 1 give [1, 2].
                foreach (var computer in SelectedComputers)
                {
                    var siteId = computerIdSiteIdList[computer.ComputerId.ToString()];
                    if (!siteIds.Contains(siteId))
                        siteIds.Add(siteId);
                }

                // Second pass queues the script site by site, so the example above queues A, C,
                // then B. RunScript logs its own failures, so one failed insert does not stop the
                // rest.
                foreach (string siteId in siteIds)
                {
                    foreach (var computer in SelectedComputers)
                    {
                        if (computerIdSiteIdList[computer.ComputerId.ToString()] == siteId)
                        {
                            RunScript("7bdff968-e746-11e6-a3fd-0215a1a96f61",
                                computer.ComputerId.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error Running Deep Scan ");
            }
        }

        private void RunScanWithCleanup(object obj)
        {
            try
            {
                // Same site grouping as RunDeepScan, queuing a different script for each computer.
                var computerIdSiteIdList = GetComputerIdSiteIdList();
                var siteIds = new List<string>();

                foreach (var computer in SelectedComputers)
                {
                    var siteId = computerIdSiteIdList[computer.ComputerId.ToString()];
                    if (!siteIds.Contains(siteId))
                        siteIds.Add(siteId);
                }

                foreach (var siteId in siteIds)
                {
                    foreach (var computer in SelectedComputers)
                    {
                        if (computerIdSiteIdList[computer.ComputerId.ToString()] == siteId)
                        {
                            RunScript("002cb488-e747-11e6-a3fd-0215a1a96f61",
                                computer.ComputerId.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error Running Run Scan With Cleanup ");
            }
        }

        private void RunCustomerSupportDiagnostic(object obj)
        {
            try
            {
                // The API model is loaded first so the dialog control can be built with its
                // Username.
                var apiModel = ControlCenter.ControlCenterInstance.ApiModel;
                apiModel.Load(ControlCenter.ControlCenterInstance.UseMockData);
                CustomerSupportDiagnosticsEmailUserControl = new CustomerSupportDiagnosticsEmailUserControl(apiModel.Username);
                // Each call builds a new control and modal and overwrites the fields; the handlers
                // below read these members when they fire, so they act on the most recent dialog.
                _customerSupportDiagnosticsEmailModal = new Modal(ControlCenter.ControlCenterInstance.DashboardNavigationUserControl, CustomerSupportDiagnosticsEmailUserControl);
                _customerSupportDiagnosticsEmailModal.Show();
                // The send path reads SelectedComputers and the site map when Send fires, not when
                // the dialog opened.
                CustomerSupportDiagnosticsEmailUserControl.SendEventHandler += (sender, args) =>
                                                                               {
                                                                                   var computerIdSiteIdList = GetComputerIdSiteIdList();

                                                                                   var siteIds = new List<string>();

                                                                                   foreach (var computer in SelectedComputers)
                                                                                   {
                                                                                       var siteId = computerIdSiteIdList[computer.ComputerId.ToString()];
                                                                                       if (!siteIds.Contains(siteId))
                                                                                           siteIds.Add(siteId);
                                                                                   }

                                                                                   foreach (string siteId in siteIds)
                                                                                   {
                                                                                       foreach (var computer in SelectedComputers)
                                                                                       {
                                                                                           if (computerIdSiteIdList[computer.ComputerId.ToString()] == siteId)
                                                                                           {
                                                                                               // The entered address becomes the script parameters,
                                                                                               // stored by RunScript as
                                                                                               // "button=computer|email_address=" followed by the
                                                                                               // address.
                                                                                               RunScript("36a0e92c-825a-11e5-8d82-02c428c62907",
                                                                                                   computer.ComputerId.ToString(),
                                                                                                   "email_address=" + CustomerSupportDiagnosticsEmailUserControl.Email);
                                                                                           }
                                                                                       }
                                                                                   }
                                                                                   
                                                                                   // Send hides the modal but, unlike Cancel, leaves
                                                                                   // the fields set; the next call replaces them.
                                                                                   _customerSupportDiagnosticsEmailModal.Hide();
                                                                               };

                CustomerSupportDiagnosticsEmailUserControl.CancelEventHandler += (sender, args) =>
                                                                                 {
                                                                                     _customerSupportDiagnosticsEmailModal.Hide();
                                                                                     _customerSupportDiagnosticsEmailModal = null;
                                                                                     CustomerSupportDiagnosticsEmailUserControl = null;
                                                                                 };
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error Running Customer Support Diagnostic ");
            }
        }

        private void EnableAutoDeployment(object obj)
        {
            try
            {
                foreach (var computer in SelectedComputers)
                {
                    // The row object is updated first because the query parameter is read from
                    // computer.AutoDeploy.
                    computer.AutoDeploy = true;

                    // MySQL upsert: inserts a row, or on a duplicate key changes only AutoDeploy,
                    // leaving the other columns of an existing row as they were.
                    var query = new ParameterizedQuery
                    {
                        Query = "INSERT INTO plugin_belnetia3_computers(ComputerId, AutoDeploy) VALUES (@ComputerId , @AutoDeploy) ON DUPLICATE KEY UPDATE AutoDeploy = VALUES(AutoDeploy)",
                        Parameters =  new List<IQueryParameter>
                                                    {
                                                        new QueryParameter("@ComputerId",computer.ComputerId.ToString()),
                                                        new QueryParameter("@AutoDeploy", HelperMethods.BooleanToString(computer.AutoDeploy))
                                                    }
                    };

                    // An exception for one computer ends the loop, so earlier computers keep the
                    // new value, later ones are skipped, and the Refresh below is not reached.
                    ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedNonQuery(query);
                }
                // Reloads the whole grid so the view shows stored values, not only the in-memory
                // change.
                Refresh();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error enabling Auto Deploy ");
            }
        }

        private void DisableAutoDeployment(object obj)
        {
            try
            {
                foreach (var computer in SelectedComputers)
                {
                    // Same steps as EnableAutoDeployment with false, including the partial write
                    // when one computer's query throws.
                    computer.AutoDeploy = false;

                    var query = new ParameterizedQuery
                    {
                        Query = "INSERT INTO plugin_belnetia3_computers(ComputerId, AutoDeploy) VALUES (@ComputerId , @AutoDeploy) ON DUPLICATE KEY UPDATE AutoDeploy = VALUES(AutoDeploy)",
                        Parameters =  new List<IQueryParameter>
                                                    {
                                                        new QueryParameter("@ComputerId",computer.ComputerId.ToString()),
                                                        new QueryParameter("@AutoDeploy", HelperMethods.BooleanToString(computer.AutoDeploy))
                                                    }
                    };

                    ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedNonQuery(query);
                }
                Refresh();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error disabling Auto Deploy ");
            }
        }

        private void DisableAutomateScans(object obj)
        {
            try
            {
                foreach (var computer in SelectedComputers)
                {
                    // Same pattern as the auto-deploy handlers, writing the AutomateScans column
                    // instead.
                    computer.AutomateScans = false;

                    var query = new ParameterizedQuery
                    {
                        Query = "INSERT INTO plugin_belnetia3_computers(ComputerId, AutomateScans) VALUES (@ComputerId , @AutomateScans) ON DUPLICATE KEY UPDATE AutomateScans = VALUES(AutomateScans)",
                        Parameters = new List<IQueryParameter>
                                                                        {
                                                                            new QueryParameter("@ComputerId", computer.ComputerId.ToString()),
                                                                            new QueryParameter("@AutomateScans", HelperMethods.BooleanToString(computer.AutomateScans))
                                                                        }
                    };

                    ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedNonQuery(query);
                }
                Refresh();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error disabling Automate scans ");
            }
        }

        private void EnableAutomateScans(object obj)
        {
            try
            {
                foreach (var computer in SelectedComputers)
                {
                    computer.AutomateScans = true;

                    var query = new ParameterizedQuery
                    {
                        Query = "INSERT INTO plugin_belnetia3_computers(ComputerId, AutomateScans) VALUES (@ComputerId , @AutomateScans) ON DUPLICATE KEY UPDATE AutomateScans = VALUES(AutomateScans)",
                        Parameters = new List<IQueryParameter>
                                                                        {
                                                                            new QueryParameter("@ComputerId", computer.ComputerId.ToString()),
                                                                            new QueryParameter("@AutomateScans", HelperMethods.BooleanToString(computer.AutomateScans))
                                                                        }
                    };

                    ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedNonQuery(query);
                }
                Refresh();

            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error enabling Automate scans ");
            }
        }

        private void RetireBelnetiaSecureAnywhere(object obj)
        {
            try
            {
                UiServices.SetBusyState();

                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);
                // Site ids are needed because deactivation is posted once per site with that
                // site's endpoint ids.
                var computerIdSiteIdList = GetComputerIdSiteIdList();

                var computersToDeactivate = new List<string>();
                var nonGsmEndpoints = new List<string>();
                var siteIds = new List<string>();

                // Splits the selection: rows with an EndpointId become "name:id" entries, such as
                // "PC1:42", for the prompt and the audit text; rows without one go to
                // nonGsmEndpoints.
                foreach (var computer in SelectedComputers)
                {
                    if (!string.IsNullOrEmpty(computer.EndpointId))
                    {
                        computersToDeactivate.Add(computer.ComputerName + ":" + computer.ComputerId.ToString());

                        var siteId = computerIdSiteIdList[computer.ComputerId.ToString()];
                        if (!siteIds.Contains(siteId))
                            siteIds.Add(siteId);
                    }
                    else
                    {
                        nonGsmEndpoints.Add(computer.ComputerName + ":" + computer.ComputerId.ToString());
                    }
                }

                // The non-GSM notice below appears only when no selected computer has an endpoint;
                // in a mixed selection those rows are left out of the prompt and of deactivation.
                if (computersToDeactivate.Count > 0)
                {
                    if (MessageBox.Show("Are you sure you would like to Deactivate the the following computers?"
                        + Environment.NewLine + Environment.NewLine +
                        "Note: Deactivation disables Auto Deploy, sends an Uninstall command to the endpoint and removes the endpoint entry from the Management Portal, freeing a license seat." + Environment.NewLine
                        + Environment.NewLine
                        + string.Join(", ", computersToDeactivate) + " " + Environment.NewLine,
                        "Belnetia", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        UiServices.SetBusyState();
                        var error = false;
                        // Each site's endpoints are collected and its AutoDeploy rows written
                        // before a single PostDeactivateEndpoint call for that site.
                        foreach (var siteId in siteIds)
                        {
                            var endpoints = new List<string>();

                            foreach (var computer in SelectedComputers)
                            {
                                // Per-computer handling: a failure is logged and flagged, and the
                                // loop goes on with the next computer.
                                try
                                {
                                    if (computerIdSiteIdList[computer.ComputerId.ToString()] == siteId &&
                                        !string.IsNullOrEmpty(computer.EndpointId))
                                    {
                                        // The endpoint is added before the database write, so it
                                        // is still sent for deactivation if that write throws.
                                        endpoints.Add(computer.EndpointId);

                                        //Auto Deploy is no longer required because we are removing the endpoint electively

                                        var query = new ParameterizedQuery
                                        {
                                            Query = "INSERT INTO plugin_belnetia3_computers(ComputerId, AutoDeploy) VALUES (@ComputerId , @AutoDeploy) ON DUPLICATE KEY UPDATE AutoDeploy = VALUES(AutoDeploy)",
                                            Parameters = new List<IQueryParameter>
                                                                        {
                                                                            new QueryParameter("@ComputerId",computer.ComputerId.ToString()),
                                                                            new QueryParameter("@AutoDeploy", HelperMethods.BooleanToString(false))
                                                                        }
                                        };

                                        ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedNonQuery(query);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    FrameworkLogger.Instance.Error(ex, "Error deactivating endpoint " + computer.ComputerName + " ");
                                    error = true;
                                }
                            }

                            // Called for each site in siteIds even after failed writes; an
                            // exception here jumps to the outer catch and skips the audit, poll
                            // and Refresh below.
                            apiCaller.PostDeactivateEndpoint(endpoints, siteId);
                        }

                        // Requires an auditactions row whose Name equals
                        // Resources.DeactivateComputer, since its ActionId is read directly below.
                        AuditActions action =
                            _databaseContext.Table("auditactions", typeof(AuditActions))
                                .SelectAll("WHERE Name = '" + Resources.DeactivateComputer + "'")
                                .FirstOrDefault();

                        // Writes a single h_users audit row for the whole batch, with the host's
                        // current user id and the joined "name:id" list.
                        _databaseContext.Table("h_users", typeof(H_Users)).Insert(
                            new H_Users
                            {
                                AuditAction = action.ActionId,
                                UserID = Convert.ToInt32(ControlCenter.ControlCenterInstance.UserId),
                                Message = "Deactivated the following computers: " + string.Join(" , ", computersToDeactivate)
                            }, false);

                        // Polls every selected computer, including those without an endpoint,
                        // before Refresh reloads the grid.
                        foreach (var c in SelectedComputers)
                            BelnetiaAction.PollManagementConsole(ControlCenter.ControlCenterInstance.DatabaseAccess as IControlCenter5, c);

                        // Shown once for the whole batch when any per-computer write failed; the
                        // details are in the log.
                        if (error)
                        {
                            MessageBox.Show("Errors encountered during process. Check logs for more information.", "Belnetia", MessageBoxButton.OK);
                        }

                        UiServices.SetBusyState();
                        Refresh();
                    }
                }
                else if (nonGsmEndpoints.Count > 0)
                {
                    MessageBox.Show(
                        "Deactivation does not apply to the following non-GSM endpoint(s): " + Environment.NewLine +
                        string.Join(", ", nonGsmEndpoints), "Belnetia", MessageBoxButton.OK);
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error deactivating endpoints ");
            }
        }

        #region non-UI Methods

        /// <summary>
        /// Queues a script run by inserting into PendingScripts; the ScriptID comes from a subquery
        /// on lt_scripts by GUID, and the same computer id fills both ComputerID and
        /// TargetComputerID.
        /// </summary>
        public void RunScript(string scriptGuid, string computerId, string parameters = null)
        {
            try
            {
                string query = string.Empty;
                // Parameters are appended after "button=computer|": "email_address=x" is stored as
                // "button=computer|email_address=x". Without them the literal "button=computer|"
                // is stored.
                if (parameters != null)
                {
                    // NextRun is set one day before the database's NOW(), so its time has already
                    // passed when the row is inserted; ClientID and the repeat fields are '0' and
                    // Priority is '5'.
                    query = "Insert Into PendingScripts (ScheduledID,ScriptID,ComputerID,TargetComputerID,ClientID,NextRun,Priority,Parameters,RepeatCount,Offset) " +
                                "VALUES ('0',(SELECT `ScriptId` From `lt_scripts` WHERE `ScriptGUID` = @ScriptGuid),@ComputerId,@ComputerId" +
                                ",'0', NOW() - INTERVAL 1 DAY,'5',@Parameters,'0','0');";
                    ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = query,
                        Parameters = new List<IQueryParameter>
                                     {
                                         new QueryParameter("@ScriptGuid", scriptGuid),
                                         new QueryParameter("@ComputerId", computerId),
                                         new QueryParameter("@Parameters", "button=computer|" + parameters)
                                     }
                    });
                    // Returning here keeps the parameterless insert below from running as well.
                    return;
                }

                query = "Insert Into PendingScripts (ScheduledID,ScriptID,ComputerID,TargetComputerID,ClientID,NextRun,Priority,Parameters,RepeatCount,Offset) " +
                "VALUES ('0',(SELECT `ScriptId` From `lt_scripts` WHERE `ScriptGUID` = @ScriptGuid),@ComputerId,@ComputerId" +
                ",'0', NOW() - INTERVAL 1 DAY,'5','button=computer|','0','0');";
                ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = query,
                    Parameters = new List<IQueryParameter>
                                 {
                                     new QueryParameter("@ScriptGuid", scriptGuid),
                                     new QueryParameter("@ComputerId", computerId)
                                 }
                });
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the callers' loops continue with the next
                // computer.
                FrameworkLogger.Instance.Error(e, "Error running script ");
            }
        }

        /// <summary>
        /// Maps ComputerId to BelnetiaSiteId for every computer whose client has a plugin client
        /// row. The result is empty on a null result, no rows or an error. Callers index it by
        /// computer id, and a computer with no row gives null.
        /// </summary>
        public System.Collections.Specialized.NameValueCollection GetComputerIdSiteIdList()
        {
            var nameValueCollection = new System.Collections.Specialized.NameValueCollection();

            try
            {
                // Inner join, so a computer whose client has no plugin client row is absent from
                // the map.
                const string query = "SELECT c.`ComputerId`, wc.`BelnetiaSiteId` FROM  `computers` c JOIN `plugin_belnetia3_clients` wc ON c.ClientID = wc.ClientId;";

                var ds = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(new ParameterizedQuery { Query = query });
                if (ds == null)
                    return nameValueCollection;

                // An empty first table returns early; a result with no tables throws on Tables[0],
                // which is logged, and the empty map is returned.
                if (ds.Tables[0].Rows.Count < 1)
                    return nameValueCollection;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // The indexer replaces any earlier value, so a ComputerId returned twice keeps
                    // the last row's site; a database null BelnetiaSiteId becomes an empty string
                    // through ToString, not null.
                    nameValueCollection[row["ComputerId"].ToString()] = row["BelnetiaSiteId"].ToString();
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error getting site id list ");
            }
            return nameValueCollection;
        }

        private void OpenComputer(object obj)
        {
            // Each selected computer is opened on its own, and a failure for one does not stop the
            // others.
            foreach (var computer in SelectedComputers)
            {
                try
                {
                    ((IControlCenter5)ControlCenter.ControlCenterInstance.ControlCenter6).OpenComputerScreen(computer.ComputerId, Resources.PluginName);
                }
                catch (Exception)
                {
                    // When the host call throws for any reason, the computer opens instead in a
                    // standalone window hosting the plugin's own navigation control.
                    var win = new Window { Content = new ComputerTabNavigationUserControl(computer.ComputerId) };

                    win.Show();
                }
            }
        }

        public void ShowAssignPolicy(object obj)
        {
            try
            {
                // Passes the SelectedComputers collection itself to the dialog control.
                AssignComputerPolicyUserControl = new AssignComputerPolicyUserControl(SelectedComputers);

                _assignComputerPolicyModal = new Modal(ControlCenter.ControlCenterInstance.DashboardNavigationUserControl, AssignComputerPolicyUserControl);
                _assignComputerPolicyModal.Show();
                // Save closes the dialog, clears both members and reloads the grid so new
                // assignments show; Cancel below does the same without reloading.
                AssignComputerPolicyUserControl.SaveEventHandler += (sender, args) =>
                {
                    _assignComputerPolicyModal.Hide();

                    _assignComputerPolicyModal = null;
                    AssignComputerPolicyUserControl = null;

                    Refresh();
                };

                AssignComputerPolicyUserControl.CancelEventHandler += (sender, args) =>
                {
                    _assignComputerPolicyModal.Hide();

                    _assignComputerPolicyModal = null;
                    AssignComputerPolicyUserControl = null;
                };
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error showing policy dialog ");
            }
        }

        private bool CanShowAssignPolicy(object obj)
        {
            // True when every selected computer has a site id, which includes an empty selection;
            // one computer with a null or empty BelnetiaSiteId disables the command.
            return !SelectedComputers.Any(c => string.IsNullOrEmpty(c.BelnetiaSiteId));
        }

        public void RemovePolicy(object obj)
        {
            try
            {
                // PolicyService resets all selected computers to the default policy in one call,
                // and the grid then reloads.
                PolicyService.SetDefaultPolicyForComputers(SelectedComputers);
                Refresh();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error removing policy ");
            }
        }
        #endregion

        #region NotifyPropertyChanged Event

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region UI Methods
        private void Loaded(object obj)
        {
            // Runs the first load when the view is loaded.
            Refresh();
        }

        private void Refresh(object obj)
        {
            try
            {
                // Refresh() logs its own errors, so this catch only sees what escapes it.
                Refresh();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, null);
            }
        }

        #endregion

        #region loader animation

        /// <summary>
        /// SelectedClient.Id below 0, or a null SelectedClient, means no client, and the lifted
        /// comparison is false for null. Id 0 loads the computers of every client the user may
        /// see. A positive id filters the view, for example Id 12 gives "WHERE ClientID = 12".
        /// A load cancelled while it ran keeps what was shown before.
        /// </summary>
        public void RefreshData()
        {
            if (SelectedClient?.Id > -1)
            {
                var where = string.Empty;
                if (SelectedClient?.Id > 0)
                {
                    where = $"WHERE ClientID = {SelectedClient.Id}";
                }

                // SelectAll waits for the view query to return; cancellation is checked only
                // afterwards, so a cancelled load still waits for the query and then drops its
                // rows.
                var computers = _databaseContext.Table("plugin_belnetia3_v_computersdatagrid", typeof(DashboardComputersComputer)).SelectAll(where);
                if (_cancellationTokenSource?.IsCancellationRequested == true)
                    return;

                // UserSecClientsList is split on commas with no trimming, so ClientId must match
                // exactly: "3,7" keeps ClientId "7", but "3, 7" yields " 7", which does not match.
                var userClientIds = ControlCenter.ControlCenterInstance.UserSecClientsList.Split(',');
                BgComputers = computers.Cast<DashboardComputersComputer>().Where(c => userClientIds.Contains(c.ClientId)).ToList();

                // The timestamp is re-read only after a load that was not cancelled.
                UpdateLastRefreshDateTimeStamp();

                ClientSelected = true;
            }
            else
            {
                ClientSelected = false;
            }
        }

        #endregion

        #region Loader

        public void Refresh()
        {
            try
            {
                // A loader view is created on every call, but only the first one goes into the
                // dialog and is wired to CancelLoad; later calls show the existing dialog with its
                // first loader.
                var loader = new CancelLoaderView();

                if (_loaderDialog == null)
                {
                    _loaderDialog = new Modal(ParentUserControl as UserControl, loader);
                    (loader.DataContext as CancelLoaderViewModel).CancelAction = CancelLoad;
                }

                _loaderDialog.Show();

                // A new token source for each load; CancelLoad cancels whichever one is current.
                _cancellationTokenSource = new CancellationTokenSource();

                // RefreshData ignores the token it is handed and reads _cancellationTokenSource
                // directly.
                RunCancellableAsync(_ => { RefreshData(); }, _cancellationTokenSource.Token, () =>
                {
                    if (_cancellationTokenSource != null)
                    {
                        if (_cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            LoadCancelled();
                        }
                    }

                    // Runs after a cancel too, so the filter is reapplied to the BgComputers of
                    // the last completed load.
                    UpdateView();

                    var ctx = (_loaderDialog.GetChild() as CancelLoaderView)?.DataContext as CancelLoaderViewModel;
                    // Resets the cancelling flag so the reused loader starts clear on the next
                    // load.
                    if (ctx != null) ctx.Cancelling = false;

                    _loaderDialog.Hide();
                });
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error loading location data");
            }
        }

        public void CancelLoad()
        {
            try
            {
                // With no load started, the source is null; the resulting exception is logged and
                // the lines below do not run.
                _cancellationTokenSource.Cancel();
                // Marks the selected client as none, so ClientSelectionChanged and RefreshData
                // treat it as no selection until another client is picked.
                SelectedClient.Id = -1;
                LoadCancelled();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error cancelling load ");
            }
        }

        public void ClientSelectionChanged()
        {
            // Only Id -1 counts as no client here; another negative id passes this check, but
            // RefreshData, which requires Id above -1, then sets ClientSelected back to false.
            ClientSelected = SelectedClient != null && SelectedClient.Id != -1;
            if (ClientSelected)
            {
                Refresh(null);
            }
        }

        /// <summary>
        /// Replaced on each Refresh and read by RefreshData, the completion callback and
        /// CancelLoad.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Created on the first Refresh and reused by every later one.
        /// </summary>
        private Modal _loaderDialog;

        /// <summary>
        /// The continuation is attached without options, so it runs whether the load finished,
        /// threw or was cancelled, and it logs a fault. That is what always hides the loader
        /// dialog. When called from the UI thread, the captured synchronization context puts the
        /// continuation back on that thread.
        /// </summary>
        public void RunCancellableAsync(Action<object> action, CancellationToken ct, Action onCompleteAction = null)
        {
            try
            {
                TaskScheduler uiScheduler;
                // Without a synchronization context, for example off the UI thread, the
                // continuation uses the current scheduler instead.
                if (SynchronizationContext.Current != null)
                {
                    uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                }
                else
                {
                    uiScheduler = TaskScheduler.Current;
                }

                // The token is also passed to StartNew: if it is cancelled before the task starts,
                // the action never runs, yet the continuation still does.
                Task.Factory.StartNew(() => { action(ct); },
                                        ct)
                     .ContinueWith(task =>
                     {
                         if (task.IsFaulted)
                         {
                             FrameworkLogger.Instance.Error(task.Exception, "Error loading computer data ");
                         }
                         onCompleteAction?.Invoke();
                     }, uiScheduler);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, null);
            }
        }
        #endregion
    }
}
