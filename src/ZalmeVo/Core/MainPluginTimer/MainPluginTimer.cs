/*
 * Runs registered named actions, each on its own interval, from a single repeating timer. On every
 * tick, ExecuteAll checks each action's timing info and runs it when its interval has passed or it
 * is flagged to run now. After a successful run it records the run time and clears the flag. The
 * main interval is handed to the timer in Start.
 */
using System;
using System.Collections.Generic;
using Shared.Core.Logging;

namespace ZalmeVo.Core.MainPluginTimer
{
    public class MainPluginTimer : IDisposable
    {
        private readonly ActionTimer _mainIntervalTimer;
        private double _mainIntervalTimerSeconds;
        /// <summary>
        /// Keyed by TimedActionName, so names must be unique.
        /// </summary>
        private readonly Dictionary<string, IntervalTimedAction> _intervalTimedActions; 

        public bool LogStats;

        /// <summary>
        /// Leaves the timer and the action dictionary null.
        /// </summary>
        protected MainPluginTimer()
        {
        }

        public MainPluginTimer(int mainTimerIntervalSeconds)
        {
            _mainIntervalTimer = new ActionTimer();
            _mainIntervalTimerSeconds = mainTimerIntervalSeconds;
            _intervalTimedActions = new Dictionary<string, IntervalTimedAction>();
            LogStats = false;
        }

        /// <summary>
        /// Only the stored value changes; the timer receives it in Start.
        /// </summary>
        public void UpdateMainPluginTimerInterval(TimeSpan mainPluginTimerInterval)
        {
            _mainIntervalTimerSeconds = mainPluginTimerInterval.TotalSeconds;
        }

        public void Start()
        {
            // Seconds become milliseconds, so 30 becomes 30000.
            _mainIntervalTimer.Run(ExecuteAll, _mainIntervalTimerSeconds * 1000);
        }

        public void Stop()
        {
            _mainIntervalTimer.Stop();
        }

        public void AddIntervalTimedAction(IntervalTimedAction intervalTimedAction)
        {
            // Adding a second action with the same name makes Dictionary.Add throw.
            _intervalTimedActions.Add(intervalTimedAction.TimedActionName, intervalTimedAction);
        }

        private void ExecuteAll()
        {
            try
            {
                if (_mainIntervalTimer != null)
                {
                    if (LogStats)
                        FrameworkLogger.Instance.Info("Main Plugin Interval Tick...", Verbosity.All);
                    foreach (IntervalTimedAction intervalTimedAction in _intervalTimedActions.Values)
                    {
                        // An action that does not implement IUpdateTimerActionInfo throws here,
                        // and the outer catch ends this tick without reaching Restart.
                        var updatedTimerAction = (IUpdateTimerActionInfo)intervalTimedAction;
                        if (updatedTimerAction.CanExecute())
                        {
                            var timerActionInfo = updatedTimerAction.GetTimerActionInfo();
                            if (LogStats)
                            {
                                FrameworkLogger.Instance.Info(
                                    $"Execute now for '{intervalTimedAction.TimedActionName}': {timerActionInfo.ExecuteNow}",
                                    Verbosity.All);
                                FrameworkLogger.Instance.Info(
                                    $"Last {intervalTimedAction.TimedActionName} execution was at {timerActionInfo.LastExecution:T} UTC",
                                    Verbosity.All);
                                FrameworkLogger.Instance.Info(
                                    $"Last {intervalTimedAction.TimedActionName} execution was {DateTime.UtcNow.Subtract(timerActionInfo.LastExecution):T} ago",
                                    Verbosity.All);
                            }
                            try
                            {
                                // With a 60-second interval, a last run 90 seconds ago runs now
                                // and one 30 seconds ago waits, unless ExecuteNow is set.
                                if ((DateTime.UtcNow.Subtract(timerActionInfo.LastExecution).TotalSeconds >=
                                    timerActionInfo.Interval.TotalSeconds)
                                    || timerActionInfo.ExecuteNow)
                                {
                                    intervalTimedAction.ActionToExecute.Invoke();
                                    // If the action throws, these updates are skipped, so the
                                    // action is tried again on the next tick.
                                    updatedTimerAction.UpdateLastActionExecution();
                                    updatedTimerAction.SetExecuteNow(false);
                                }
                            }
                            catch (Exception ex)
                            {
                                FrameworkLogger.Instance.Error(ex);
                            }

                        }
                    }
                    // Restarts the timer after all actions are checked, so the next interval is
                    // counted from the end of this pass.
                    _mainIntervalTimer.Restart();
                }
                else
                {
                    FrameworkLogger.Instance.Error(
                        new Exception(
                            "The Main Plugin action timer must be initialized for the interval cache to work."));
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        public void Dispose()
        {
            _mainIntervalTimer.Dispose();
        }
    }
}
