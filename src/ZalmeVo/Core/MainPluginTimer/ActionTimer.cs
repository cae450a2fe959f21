using System;
using System.Threading;

namespace ZalmeVo.Core.MainPluginTimer
{
    /// <summary>
    /// Runs an action once after a delay; Restart arms it again for the same delay, so an action
    /// that restarts its timer recurs.
    /// </summary>
    public class ActionTimer : IDisposable
    {
        private Timer _timer;
        private Action _action;
        private double _intervalMilliseconds;

        public void Run(Action action, double intervalMilliseconds)
        {
            _action = action;
            _intervalMilliseconds = intervalMilliseconds;
            if (_timer == null)
            {
                _timer = new Timer(state => _action());
            }

            Restart();
        }

        public void Restart()
        {
            _timer?.Change(TimeSpan.FromMilliseconds(_intervalMilliseconds), Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
