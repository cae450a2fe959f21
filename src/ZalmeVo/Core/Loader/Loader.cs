/*
 * Runs an action on a background task and can show a modal loading overlay over a control until
 * the action and an optional completion callback have finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Shared.Core.Logging;
using ZalmeVo.Core.Modal;

namespace ZalmeVo.Core.Loader
{
    public class Loader
    {
        private readonly Modal.Modal _modal;

        public Loader()
        {
            // With no control given, nothing is shown and only the task runs.
            _modal = null;
        }

        public Loader(UserControl userControl, string message) : this()
        {
            _modal = new Modal.Modal(userControl, new LoaderView(message));
        }

        public void RunAsync(Action action, Action onCompleteAction = null)
        {
            try
            {
                // When a synchronization context exists, such as the UI thread, the continuation
                // uses it, so the completion callback and Hide run there.
                var context =
    SynchronizationContext.Current != null
        ? TaskScheduler.FromCurrentSynchronizationContext()
        : TaskScheduler.Current;
                _modal?.Show();
                // The continuation runs even if the action throws, and logs that fault; the catch
                // covers only failures while starting.
                Task.Factory.StartNew(action).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        FrameworkLogger.Instance.Error(task.Exception, "Error running Async operation: " + action.Method.Name);
                    }
                    onCompleteAction?.Invoke();
                    _modal?.Hide();
                }, context);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error running Async operation: " + action.Method.Name);
                _modal?.Hide();
            }
        }

     
    }
}
