using System;

namespace ZalmeVo.Core.MainPluginTimer
{
    /// <summary>
    /// A named action that MainPluginTimer runs when its interval has passed.
    /// </summary>
    public abstract class IntervalTimedAction
    {
        protected IntervalTimedAction(string timedActionName, Action actionToExecute)
        {
            TimedActionName = timedActionName;
            ActionToExecute = actionToExecute;
        }

        public string TimedActionName { get; }

        public Action ActionToExecute { get; }
    }
}
