/*
 * Holds an agent version, a count and a client ID, all filled at random by CreateRandom.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    public class AgentVersion
    {
        public int VersionCount { get; set; }
        public string Version { get; set; }
        public string ClientID { get; set; }

        public void CreateRandom(Random random)
        {
            var versions = new[] { "9.6.7.0", "8.7.6.5", "2.3.4.5", "9.6.7.5", "9.7.6.8", "8.9.7.8", "7.8.9.8" };
            var versionCounts = new[] { 1, 2, 3, 4, 5, 6, 7 };
            var clientIds = new[] { "1","2","3","4","5","6","7" };

            // Next(7) returns 0 to 6, matching each list's length, and each field draws
            // independently of the others.
            Version = versions[random.Next(7)];
            VersionCount = versionCounts[random.Next(7)];
            ClientID = clientIds[random.Next(7)];
        }
    }
}
