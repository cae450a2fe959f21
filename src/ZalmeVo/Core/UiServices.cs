using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZalmeVo.Core
{
    /// <summary>
    /// Shows the wait cursor until the UI thread is idle again.
    /// </summary>
    public static class UiServices
    {
        private static bool _isBusy;

        /// <summary>
        /// Sets the wait cursor; a timer at ApplicationIdle priority clears it once the dispatcher
        /// has finished the work queued before it.
        /// </summary>
        public static void SetBusyState()
        {
            SetBusyState(true);
        }

        private static void SetBusyState(bool busy)
        {
            if (busy == _isBusy)
            {
                return;
            }

            _isBusy = busy;
            Mouse.OverrideCursor = busy ? Cursors.Wait : null;

            if (busy)
            {
                new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, BusyTimerTick, Dispatcher.CurrentDispatcher);
            }
        }

        private static void BusyTimerTick(object sender, EventArgs e)
        {
            SetBusyState(false);
            ((DispatcherTimer)sender).Stop();
        }
    }
}
