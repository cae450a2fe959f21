using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    /// <summary>
    /// A row of plugin_belnetia3_threathistory: one threat record from the Belnetia API, matched to
    /// a computer. The table's key is its own Id; a unique index on ComputerId, FirstSeen, FileName
    /// and PathName lets the same record be written again without a second row.
    /// </summary>
    public class PluginBelnetia3ThreatHistory
    {
        /// <summary>
        /// computers.ComputerID
        /// </summary>
        public int ComputerId { get; set; }

        /// <summary>
        /// Belnetia endpoint ID
        /// </summary>
        public string EndpointId { get; set; }

        /// <summary>
        /// Machine ID
        /// </summary>
        public string MachineId { get; set; }

        public string FileName { get; set; }

        public string PathName { get; set; }

        public string MalwareGroup { get; set; }

        /// <summary>
        /// UTC
        /// </summary>
        public DateTime FirstSeen { get; set; }

        /// <summary>
        /// UTC
        /// </summary>
        public DateTime LastSeen { get; set; }
    }
}
