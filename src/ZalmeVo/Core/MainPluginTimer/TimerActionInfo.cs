/*
 * Timing state that decides when an interval action should run next.
 */
using System;

namespace ZalmeVo.Core.MainPluginTimer
{
    public class TimerActionInfo
    {
        public bool ExecuteNow { get; set; }
        public TimeSpan Interval { get; set; }
        public DateTime LastExecution { get; set; }
    }
}
