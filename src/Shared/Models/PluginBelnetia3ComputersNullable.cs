using System;
using System.Linq;
using ZalmeVo.Annotations;

namespace Shared.Models
{
    /// <summary>
    /// object created from belnetia API
    /// </summary>
    public class PluginBelnetia3ComputersNullable
    {
        /// <summary>
        /// primary key to plugin_belnetia_3_computers computerID
        /// </summary>
        public int? ComputerId { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? AutoDeploy { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? IsExpired { get; set; }

        /// <summary>
        /// Machine ID
        /// </summary>
        [CanBeNull]
        public string MachineId { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? AutomateScans { get; set; }

        /// <summary>
        /// SystemStateUpdated
        /// </summary>
        [CanBeNull]
        public string SystemStateUpdated { get; set; }

        /// <summary>
        /// 6.0.0.210
        /// </summary>
        [CanBeNull]
        public string AgentVersion { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? AttentionRequired { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? RealtimeShield { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? Infected { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? RemediationEnabled { get; set; }

        /// <summary>
        /// number
        /// </summary>
        public int? ActiveThreats { get; set; }

        /// <summary>
        /// string
        /// </summary>
        [CanBeNull]
        public string PolicyName { get; set; }

        /// <summary>
        /// Policy ID
        /// </summary>
        public int? ComputerLevelPolicySetting { get; set; }

        /// <summary>
        /// DateTime
        /// </summary>
        [CanBeNull]
        public string LastSeen { get; set; }

        /// <summary>
        /// NotMapped makes Entity Framework leave this property out of table mapping. It still
        /// exists on the object.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool? IsNonGsmEndpoint { get; set; }

        /// <summary>
        /// The shield flags are nullable, so a value the source never supplied stays null instead
        /// of reading as false.
        /// </summary>
        public bool? IdShieldEnabled { get; set; }
        public bool? OfflineShieldEnabled { get; set; }

        public bool? PhishingShieldEnabled { get; set; }
        public bool? RootkitShieldEnabled { get; set; }
        public bool? UsbShieldEnabled { get; set; }
        public bool? WebThreatShieldEnabled { get; set; }

        /// <summary>
        /// The date fields here are nullable DateTime, unlike the string LastSeen and
        /// LastDataRefresh. Parse those strings before comparing them with these dates.
        /// </summary>
        [CanBeNull]
        public DateTime? SignatureUpdate { get; set; }

        [CanBeNull]
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// number
        /// </summary>
        [CanBeNull]
        public string DaysRemaining { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? SilentInstall { get; set; }

        /// <summary>
        /// LastScan is null when no scan date was supplied. The non-nullable class holds
        /// DateTime.MinValue in that case instead.
        /// </summary>
        [CanBeNull]
        public DateTime? LastScan { get; set; }

        /// <summary>
        /// FORMATTED STRING
        /// </summary>
        [CanBeNull]
        public string LastScanDuration { get; set; }

        /// <summary>
        /// number
        /// </summary>
        [CanBeNull]
        public string FilesScanned { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool? ScheduledScanEnabled { get; set; }

        /// <summary>
        /// HH:MM:SS FORMAT
        /// </summary>
        [CanBeNull]
        public string ScheduledScanTime { get; set; }

        /// <summary>
        /// number 
        /// </summary>
        [CanBeNull]
        public string TotalScans { get; set; }

        /// <summary>
        /// number
        /// </summary>
        [CanBeNull]
        public string TotalThreatsRemoved { get; set; }

        /// <summary>
        /// Strings such as EndpointId and EndpointKeycode follow no enforced format, and any of
        /// them can be null.
        /// </summary>
        [CanBeNull]
        public string EndpointId { get; set; }

        /// <summary>
        /// DateTime
        /// </summary>
        [CanBeNull]
        public string LastDataRefresh { get; set; }

        [CanBeNull]
        public string EndpointKeycode { get; set; }
    }
}
