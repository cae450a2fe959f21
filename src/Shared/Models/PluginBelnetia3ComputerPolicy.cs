using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    /// <summary>
    /// A row of plugin_belnetia3_computer_policies: the policy assigned to one computer's endpoint,
    /// and the one to go back to when a temporary assignment expires.
    /// </summary>
    public class PluginBelnetia3ComputerPolicy
    {
        /// <summary>
        /// primary key to plugin_belnetia3_computer_policies ComputerId
        /// </summary>
        [Key]
        public int ComputerId { get; set; }

        /// <summary>
        /// Belnetia site ID
        /// </summary>
        public string BelnetiaSiteId { get; set; }

        /// <summary>
        /// Belnetia endpoint ID
        /// </summary>
        public string EndpointId { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool Is64Bit { get; set; }

        /// <summary>
        /// true/false
        /// </summary>
        public bool IsPolicyAssignmentTemporary { get; set; }

        /// <summary>
        /// Policy ID
        /// </summary>
        public string CurrentlyAssignedPolicyId { get; set; }

        public string CurrentlyAssignedPolicyName { get; set; }

        /// <summary>
        /// Policy ID, empty when the assignment is not temporary
        /// </summary>
        public string PreviouslyAssignedPolicyId { get; set; }

        public string PreviouslyAssignedPolicyName { get; set; }

        /// <summary>
        /// DateTime.MinValue when the assignment is not temporary
        /// </summary>
        public DateTime TemporaryPolicyExpireTimeUtc { get; set; }
    }
}
