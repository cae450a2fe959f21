/*
 * Status fields of one endpoint, which CacheData.CacheAll copies one by one into the computer row
 * whose MachineId matches, compared in lower case. The nullable members let a missing value reach
 * that row as null.
 */
using System;

namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// The status of one endpoint, from service/api/status. Dates are UTC.
    /// </summary>
    public class BelnetiaSkyStatusEndpoint
    {
        /// <summary>
        /// The match key; a status whose MachineId is null, empty or unknown updates no row.
        /// </summary>
        public string MachineId { get; set; }
        public string Keycode { get; set; }
        public string AgentVersion { get; set; }
        public bool? AttentionRequired { get; set; }
        public bool? Infected { get; set; }
        public int? ActiveThreats { get; set; }
        public bool? IsExpired { get; set; }
        /// <summary>
        /// CacheAll writes this and SystemStateUpdated as "yyyy-MM-dd HH:mm:ss" text, and a null
        /// stays null.
        /// </summary>
        public DateTime? LastSeen { get; set; }
        public DateTime? SystemStateUpdated { get; set; }
        public bool? RealtimeShield { get; set; }
        public bool? RemediationEnabled { get; set; }
        public bool? IdShieldEnabled { get; set; }
        public bool? OfflineShieldEnabled { get; set; }
        public bool? PhishingShieldEnabled { get; set; }
        public bool? RootkitShieldEnabled { get; set; }
        public bool? UsbShieldEnabled { get; set; }
        public bool? WebThreatShieldEnabled { get; set; }
        public DateTime? SignatureUpdate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// This and the other string counters are copied unchanged; they are not parsed as numbers.
        /// </summary>
        public string DaysRemaining { get; set; }
        public bool? SilentInstall { get; set; }
        public DateTime? LastScan { get; set; }
        public string LastScanDuration { get; set; }
        public string FilesScanned { get; set; }
        public bool? ScheduledScanEnabled { get; set; }
        public string ScheduledScanTime { get; set; }
        public string TotalScans { get; set; }
        public string TotalThreatsRemoved { get; set; }
    }
}
