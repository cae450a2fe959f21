using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;

namespace Shared.Models
{
    /// <summary>
    /// object created from belnetia API
    /// </summary>
    public class PluginBelnetia3Computers
    {
        /// <summary>
        /// primary key to plugin_belnetia_3_computers computerID
        /// </summary>
        
        public int ComputerId { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        
        public bool AutoDeploy { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        
        public bool IsExpired { get; set; }

        /// <summary>
        /// Machine ID
        /// </summary>
        
        public string MachineId { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        
        public bool AutomateScans { get; set; }
        
        /// <summary>
        /// SystemStateUpdated
        /// </summary>
        
        public string SystemStateUpdated { get; set; }

        /// <summary>
        /// 6.0.0.210
        /// </summary>
        
        public string AgentVersion { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        
        public bool AttentionRequired { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool RealtimeShield { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        
        public bool Infected { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        
        public bool RemediationEnabled { get; set; }

        /// <summary>
        /// number
        /// </summary>
        public int ActiveThreats { get; set; }

        /// <summary>
        /// string
        /// </summary>
        
        public string PolicyName { get; set; }

        /// <summary>
        /// Policy ID
        /// </summary>
        public int ComputerLevelPolicySetting { get; set; }

        /// <summary>
        /// DateTime
        /// </summary>
        
        public string LastSeen { get; set; }

        /// <summary>
        /// NotMapped keeps this out of the Entity Framework mapping.
        /// </summary>
        [NotMapped]
        public bool IsNonGsmEndpoint { get; set; }

        /// <summary>
        /// Non-nullable bools read false when the source gave no value, so "off" and "unknown" look
        /// the same.
        /// </summary>
        public bool IdShieldEnabled { get; set; }
        public bool OfflineShieldEnabled { get; set; }

        public bool PhishingShieldEnabled { get; set; }
        public bool RootkitShieldEnabled { get; set; }
        public bool UsbShieldEnabled { get; set; }
        public bool WebThreatShieldEnabled { get; set; }

        /// <summary>
        /// An unset DateTime here is DateTime.MinValue rather than null, so check for it before
        /// showing or comparing dates.
        /// </summary>
        public DateTime SignatureUpdate { get; set; }

        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// number
        /// </summary>
        public string DaysRemaining { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool SilentInstall { get; set; }

        /// <summary>
        /// LastScan is DateTime.MinValue when no scan was recorded.
        /// </summary>
        public DateTime LastScan { get; set; }

        /// <summary>
        /// FORMATTED STRING
        /// </summary>
        public string LastScanDuration { get; set; }

        /// <summary>
        /// number
        /// </summary>
        public string FilesScanned { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool ScheduledScanEnabled { get; set; }

        /// <summary>
        /// HH:MM:SS FORMAT
        /// </summary>
        public string ScheduledScanTime { get; set; }

        /// <summary>
        /// number 
        /// </summary>
        public string TotalScans { get; set; }

        /// <summary>
        /// number
        /// </summary>
        public string TotalThreatsRemoved { get; set; }

        /// <summary>
        /// These strings carry no null annotation, yet they stay null unless assigned.
        /// </summary>
        public string EndpointId { get; set; }

        /// <summary>
        /// DateTime
        /// </summary>
        public string LastDataRefresh { get; set; }

        public string EndpointKeycode { get; set; }
    }
}
