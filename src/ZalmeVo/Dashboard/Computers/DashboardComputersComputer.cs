/*
 * Holds one computer's row for the computers dashboard, filled either from a DataRow or with
 * random sample values from CreateRandom. Only EndpointKeycode and PolicyName raise
 * PropertyChanged, and only when their value actually changes. Every other property is a plain
 * auto-property, so bound views will not see later changes to those properties.
 */
using System;
using System.ComponentModel;
using System.Data;
using ZalmeVo.Annotations;
using ZalmeVo.Core;
using ZalmeVo.Dashboard.Computers.Interfaces;

namespace ZalmeVo.Dashboard.Computers
{
    public class DashboardComputersComputer : IDashboardComputersComputer, INotifyPropertyChanged
    {
        #region Property
        public string ClientName { get; set; }
        public string ComputerName { get; set; }
        public string LocationName { get; set; }
        public bool AutoDeploy { get; set; }
        public bool AutomateScans { get; set; }

        public string InstallationStatus { get; set; }
        public string AgentVersion { get; set; }
        public bool AttentionRequired { get; set; }
        public bool RealtimeShield { get; set; }
        public bool Infected { get; set; }
        public bool RemediationEnabled { get; set; }
        public int ActiveThreats { get; set; }

        public bool BelnetiaInstalled { get; set; }
        public string EndpointId { get; set; }
        public int ComputerId { get; set; }
        public string ClientId { get; set; }
        public string BelnetiaSiteId { get; set; }
        public string LastSeen { get; set; }
        public string OS { get; set; }
        public bool Is64Bit { get; set; }
        public string GsmStatus { get; set; }

        public string BelnetiaSiteKeycode { get; set; }
        private string _endpointKeycode;
        public string EndpointKeycode {
            get { return _endpointKeycode; }
            set
            {
                // String == compares by value, so assigning an equal keycode raises no event.
                if (value == _endpointKeycode) return;
                _endpointKeycode = value;
                OnPropertyChanged(nameof(EndpointKeycode));
            }
        }

        private string _policyName;
        public string PolicyName
        {
            get { return _policyName; }
            set
            {
                // Same early return as EndpointKeycode, so setting an unchanged policy name does
                // not notify listeners.
                if (value == _policyName) return;
                _policyName = value;
                OnPropertyChanged(nameof(PolicyName));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills a subset of properties with random sample values. InstallationStatus,
        /// ActiveThreats, LastSeen and the site, client and OS fields are left as they were. Each
        /// index passed to random.Next(n) uses n equal to the array length, so it stays in range;
        /// for example, random.Next(7) yields 0–6 for the seven client names.
        /// </summary>
        public void CreateRandom(Random random)
        {
            // Every randomly generated computer gets the same id, 1.
            ComputerId = 1;
            ClientName = new[] {"Allergan", "Ciena", "Emcor", "Fisher", "Genzyme", "Ingram", "Kroger"}[random.Next(7)];
            ComputerName = new[] {"OfficeI7", "BobsCompy", "BillsLabtop", "ChrisesDesktop"}[random.Next(4)];
            // random.Next() is never negative, so %2 is 0 or 1 and each flag is true about half
            // the time.
            AutoDeploy = random.Next()%2 == 0;
            AutomateScans = random.Next()%2 == 0;
            AgentVersion = new[] {"9.6.7.0", "8.7.6.5", "2.3.4.5", "9.6.7.5", "9.7.6.8", "8.9.7.8", "7.8.9.8" }[random.Next(7)];
            AttentionRequired = random.Next()%2 == 0;
            RealtimeShield = random.Next()%2 == 0;
            Infected = random.Next()%2 == 0;
            RemediationEnabled = random.Next()%2 == 0;
            // Goes through the notifying setter, so a bound view sees the new policy.
            PolicyName = new[] { "Default", "Limited", "FullScan", "Coropate", "Other", "JimsPolicy", "SamplePartnerPolicy" }[random.Next(7)];
            BelnetiaInstalled = random.Next()%2 == 0;
            EndpointId = new[] {"19610772-e301-4cad-a474-86e77a4f05e2", "5fa9b793-33b7-47b7-9740-da2ce1a75f32"}[random.Next(2)];
        }

        #endregion

        #region Constructors

        public DashboardComputersComputer()
        {
        }

        /// <summary>
        /// Reads each column by name, so a missing column makes the DataRow indexer throw. For a
        /// DBNull value, ToString() gives an empty string, so string properties become "" rather
        /// than null.
        /// </summary>
        public DashboardComputersComputer(DataRow row)
        {
            // No handler can be attached during construction, so this setter's notification
            // reaches no one.
            EndpointKeycode = row["EndpointKeycode"].ToString();
            // The value goes through its string form first, so an empty or DBNull cell makes
            // Convert.ToInt32 throw a FormatException.
            ActiveThreats = Convert.ToInt32(row["ActiveThreats"].ToString());
            AutoDeploy = HelperMethods.StringToBoolean(row["AutoDeploy"].ToString());
            AutomateScans = HelperMethods.StringToBoolean(row["AutomateScans"].ToString());
            AttentionRequired = HelperMethods.StringToBoolean(row["AttentionRequired"].ToString());
            RealtimeShield = HelperMethods.StringToBoolean(row["RealtimeShield"].ToString());
            Infected = HelperMethods.StringToBoolean(row["Infected"].ToString());
            RemediationEnabled = HelperMethods.StringToBoolean(row["RemediationEnabled"].ToString());
            BelnetiaInstalled = HelperMethods.StringToBoolean(row["BelnetiaInstalled"].ToString());
            ComputerName = row["ComputerName"].ToString();
            AgentVersion = row["AgentVersion"].ToString();
            InstallationStatus = row["InstallationStatus"].ToString();
            EndpointId = row["EndpointId"].ToString();
            PolicyName = row["PolicyName"].ToString();
            LastSeen = row["LastSeen"].ToString();

            ClientName = row["ClientName"].ToString();
            ClientId = row["ClientId"].ToString();
            // This is an unboxing cast, so the column must hold an actual int; DBNull or any other
            // numeric type throws InvalidCastException.
            ComputerId = (int) row["ComputerID"];

            BelnetiaSiteId = row["BelnetiaSiteId"].ToString();
            OS = row["OS"].ToString();
            Is64Bit = HelperMethods.StringToBoolean(row["Is64Bit"].ToString());
        }

        #endregion

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave it null. The ?. then skips the call when
            // there are no subscribers.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
