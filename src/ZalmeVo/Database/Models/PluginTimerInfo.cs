using System;

namespace ZalmeVo.Database.Models
{
    /// <summary>
    /// Used to store info for the plugin.
    /// </summary>
    public class PluginTimerInfo
    {
        /// <summary>
        /// Set to run the site caching at once instead of waiting for the interval.
        /// </summary>
        public bool ExecuteCacheSitesNow { get; set; }
        public TimeSpan CacheSitesTimerInterval { get; set; }
        /// <summary>
        /// Kept in UTC, so comparisons with the interval are unaffected by local time changes.
        /// </summary>
        public DateTime LastCacheSitesExecutionUtc { get; set; }
    }
}
