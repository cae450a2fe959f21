/*
 * Fills AllComputers either with 50 randomly generated computers or from one SQL query limited to
 * the client ids in ControlCenterInstance.UserSecClientsList, then derives the installed,
 * attention-required and infected lists from it. Load sets the order: Clear swaps every list for a
 * new empty instance, one source adds to AllComputers in place, and the subsets are filtered last.
 * Each list property raises PropertyChanged only when a different instance is assigned, so adding
 * items to the current list raises nothing. Only the database path also reads the newest refresh
 * time into LastDataRefreshDate.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using LabTech.Interfaces;
using ZalmeVo.Annotations;
using ZalmeVo.Core;
using ZalmeVo.Dashboard.Computers.Interfaces;
using ZalmeVo.LabTech.ControlCenter;

namespace ZalmeVo.Dashboard.Computers
{
    public class DashboardComputersModel : IDashboardComputersModel
    {
        private IList<IDashboardComputersComputer> _displayedComputers;
        /// <summary>
        /// Clear sets this to an empty list, and Load adds nothing to it.
        /// </summary>
        public IList<IDashboardComputersComputer> DisplayedComputers
        {
            get { return _displayedComputers; }
            set
            {
                // Equals is object.Equals, which List<T> does not override, so this compares
                // references: assigning a new list, even an empty one, always notifies, while
                // assigning the same instance again does not.
                if (Equals(value, _displayedComputers)) return;
                _displayedComputers = value;
                OnPropertyChanged("DisplayedComputers");
            }
        }

        private IList<IDashboardComputersComputer> _allComputers;
        public IList<IDashboardComputersComputer> AllComputers
        {
            get { return _allComputers; }
            set
            {
                if (Equals(value, _allComputers)) return;
                _allComputers = value;
                OnPropertyChanged("AllComputers");
            }
        }

        private IList<IDashboardComputersComputer> _belnetiaInstalledComputers;
        public IList<IDashboardComputersComputer> BelnetiaInstalledComputers
        {
            get { return _belnetiaInstalledComputers; }
            set
            {
                if (Equals(value, _belnetiaInstalledComputers)) return;
                _belnetiaInstalledComputers = value;
                OnPropertyChanged("BelnetiaInstalledComputers");
            }
        }

        private IList<IDashboardComputersComputer> _attentionRequiredComputers;
        public IList<IDashboardComputersComputer> AttentionRequiredComputers
        {
            get { return _attentionRequiredComputers; }
            set
            {
                if (Equals(value, _attentionRequiredComputers)) return;
                _attentionRequiredComputers = value;
                OnPropertyChanged("AttentionRequiredComputers");
            }
        }

        private IList<IDashboardComputersComputer> _infectedComputers;
        public IList<IDashboardComputersComputer> InfectedComputers
        {
            get { return _infectedComputers; }
            set
            {
                if (Equals(value, _infectedComputers)) return;
                _infectedComputers = value;
                OnPropertyChanged("InfectedComputers");
            }
        }

        /// <summary>
        /// Each list is replaced by a new instance rather than emptied, so all five assignments
        /// raise PropertyChanged and anyone holding an old list keeps its items.
        /// LastDataRefreshDate is left unchanged.
        /// </summary>
        public void Clear()
        {
            DisplayedComputers = new List<IDashboardComputersComputer>();
            AllComputers = new List<IDashboardComputersComputer>();
            BelnetiaInstalledComputers = new List<IDashboardComputersComputer>();
            AttentionRequiredComputers = new List<IDashboardComputersComputer>();
            InfectedComputers = new List<IDashboardComputersComputer>();
        }

        /// <summary>
        /// Adds to the current AllComputers list, so that list must already be non-null, which
        /// Clear ensures when Load calls this. No change event is raised because the list instance
        /// stays the same.
        /// </summary>
        public void LoadMock()
        {
            for (var i = 0; i < 50; i++)
            {
                var newComputer = new DashboardComputersComputer();
                newComputer.CreateRandom(ControlCenterInstance.RandomNumberGenerator);
                AllComputers.Add(newComputer);
            }
        }

        /// <summary>
        /// Calling this again discards earlier results, because Clear runs first and every list is
        /// rebuilt rather than merged.
        /// </summary>
        public void Load(bool loadMock)
        {
            Clear();
            if (loadMock)
            {
                LoadMock();
            }
            else
            {
                // Only the user's clients that have a BelnetiaSiteKeycode are included, as in the
                // locations query. DISTINCT removes only rows that are identical in every column.
                // The software, processes and services joins can still give one computer several
                // rows, for example two matching services in different states. InstallationStatus
                // maps Running to "Installed", Stopped to "Installed with Issues", and any other
                // state, including no matching service, to "Not Installed". AutoDeploy defaults to
                // 1 here. GSMStatus is "N/A" for any OS containing MAC.
                ParameterizedQuery parameterizedQuery = new ParameterizedQuery()
                {
                    Query = "SELECT DISTINCT " +
                            "computers.Name AS ComputerName, computers.ComputerID, computers.OS," +
                                "(software.Name IS NOT NULL) AS SoftwareInstalled, " +
                                "CONVERT(IF(services.state = 'Running','Installed', IF(services.state = 'Stopped','Installed with Issues','Not Installed')) USING utf8) AS `InstallationStatus`, " +
                                "IFNULL(plugin_belnetia3_computers.AutoDeploy, 1) AS AutoDeploy, " +
                                "IF(computers.ComputerID IN( " +
                                    "SELECT `ComputerID` FROM `computers` " +
                                    "WHERE `OS` LIKE '%x64%'), '1', '0') AS Is64Bit, " +
                                "CONVERT(IF(plugin_belnetia3_computers.PolicyName != '',IF(OS LIKE '%MAC%', 'N/A', 'GSM'), IF(OS LIKE '%MAC%', 'N/A', 'non-GSM')) USING utf8) AS `GSMStatus`, " +
                                "plugin_belnetia3_computers.IsNonGsmEndpoint, plugin_belnetia3_computers.AutomateScans, plugin_belnetia3_computers.AgentVersion, plugin_belnetia3_computers.EndpointId, plugin_belnetia3_computers.LastSeen, plugin_belnetia3_computers.AttentionRequired, plugin_belnetia3_computers.RealtimeShield, plugin_belnetia3_computers.Infected, plugin_belnetia3_computers.RemediationEnabled, plugin_belnetia3_computers.ActiveThreats, plugin_belnetia3_computers.PolicyName, plugin_belnetia3_computers.EndpointKeycode, " +
                                "( " +
                                    "SELECT COUNT(ComputerId) " +
                                    "FROM `services` s " +
                                    "WHERE s.`Name` LIKE '%WRSVC%' " +
                                    "AND OS LIKE '%Microsoft%' " +
                                    "AND s.`computerid` = computers.ComputerID" +
                                ") AS BelnetiaInstalled, " +
                                "clients.Name AS ClientName, " +
                                "clients.ClientID AS ClientId, " +
                                "computers.ComputerID, " +
                                "plugin_belnetia3_clients.BelnetiaSiteId " +
                        "FROM computers " +
                            "INNER JOIN clients ON computers.ClientID = clients.ClientID " +
                            "LEFT OUTER JOIN software ON computers.ComputerID = software.ComputerID AND software.name LIKE '%belnetia%' " +
                            "LEFT OUTER JOIN processes ON computers.ComputerID = processes.ComputerID AND processes.name LIKE '%wrsa%' " +
                            "LEFT OUTER JOIN services ON computers.computerid = services.computerid AND services.name IN ('wrsvc','wsdaemon') " +
                            "LEFT OUTER JOIN plugin_belnetia3_computers ON plugin_belnetia3_computers.ComputerId = computers.ComputerID " +
                            "LEFT OUTER JOIN plugin_belnetia3_clients ON clients.clientID = plugin_belnetia3_clients.ClientID " +
                        "WHERE plugin_belnetia3_clients.BelnetiaSiteKeycode IS NOT NULL " +
                            "AND FIND_IN_SET(clients.ClientID, @ClientIds)",
                    Parameters = new List<IQueryParameter> { new QueryParameter("@ClientIds", ControlCenterInstance.UserSecClientsList) }
                };
                // Only the first result table is read, and each row becomes its own entry. A
                // computer returned in several rows, as the comment above describes, appears that
                // many times in AllComputers and in every subset filtered from it. Reading the
                // columns is left to the DashboardComputersComputer constructor.
                foreach (DataRow row in ControlCenterInstance.DatabaseAccess.ParameterizedQuery(parameterizedQuery).Tables[0].Rows)
                {
                    IDashboardComputersComputer newComputer = new DashboardComputersComputer(row);
                    
                        AllComputers.Add(newComputer);
                }
            // Runs only on the database path. After LoadMock, LastDataRefreshDate keeps whatever
            // value it had before.
            UpdateLastRefreshDateTimeStamp();
            }
            // These subsets are built after either path, so mock data fills them too. A computer
            // counts as installed only if its BelnetiaInstalled flag is set and its AgentVersion
            // is non-empty.
            BelnetiaInstalledComputers = AllComputers.Where(c => c.BelnetiaInstalled && !string.IsNullOrEmpty(c.AgentVersion)).ToList();
            // The subsets are new lists filtered at this moment, so later additions to
            // AllComputers do not reach them. Comparing with true keeps only a true flag and drops
            // null if the flag is a nullable bool.
            AttentionRequiredComputers = AllComputers.Where(c => c.AttentionRequired == true).ToList();
            InfectedComputers = AllComputers.Where(c => c.Infected == true).ToList();
        }

        private string _lastDataRefreshDate;
        /// <summary>
        /// Holds "N/A" or the formatted refresh time. The setter compares strings by value, so
        /// writing the same text again raises nothing.
        /// </summary>
        public string LastDataRefreshDate
        {
            get { return _lastDataRefreshDate; }
            set
            {
                if (value == _lastDataRefreshDate) return;
                _lastDataRefreshDate = value;
                OnPropertyChanged("LastDataRefreshDate");
            }
        }
        /// <summary>
        /// Reads the single newest LastDataRefresh across all rows of plugin_belnetia3_computers
        /// with no client filter, so the time shown can come from a computer that is not in
        /// AllComputers.
        /// </summary>
        private void UpdateLastRefreshDateTimeStamp ()
        {
                    ParameterizedQuery getTimeStampQuery = new ParameterizedQuery();
                getTimeStampQuery.Query = "SELECT LastDataRefresh FROM plugin_belnetia3_computers ORDER BY LastDataRefresh DESC LIMIT 1";
                string timestamp = ControlCenterInstance.ControlCenter6.ParameterizedScalarQuery(getTimeStampQuery);

                // A null or empty result, or the exact text "-9999", is shown as "N/A" instead of
                // being parsed.
                if (string.IsNullOrEmpty(timestamp) || timestamp == "-9999") { LastDataRefreshDate = "N/A"; return; }

                // Convert.ToDateTime parses with the current culture and throws FormatException
                // for text it cannot read. Nothing here catches that exception, so it leaves Load
                // after AllComputers is filled but before the subsets are built.
                System.DateTime dt = System.Convert.ToDateTime(timestamp);

                // Formats with the current culture's general date and time pattern. The " UTC"
                // suffix is appended as text only, and no time zone conversion is done.
                LastDataRefreshDate = string.Format("{0} UTC", dt.ToString(Thread.CurrentThread.CurrentCulture));

        }
       

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass property names as string literals, so renaming a property means
        /// changing its string too. With no subscribers nothing is raised.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }


    }
}
