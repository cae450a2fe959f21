/*
 * View model behind the cancel overlay: its command marks the work as cancelling, which raises a
 * change notification, and then runs the caller's CancelAction.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZalmeVo.Annotations;

namespace ZalmeVo.Core.Loader
{
    public class CancelLoaderViewModel : INotifyPropertyChanged
    {
        private bool _cancelling;

        public Action CancelAction { get; set; }
        public bool Cancelling
        {
            get { return _cancelling; }
            set
            {
                // Raises PropertyChanged only when the value really changes.
                if (value == _cancelling) return;
                _cancelling = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new command is built on every read of the property.
        /// </summary>
        public RelayCommand CancelCommand => new RelayCommand(_ => Cancel());

        public CancelLoaderViewModel()
        {
            Cancelling = false;
        }

        /// <summary>
        /// CancelAction must be set before the command runs, because it is invoked without a null
        /// check.
        /// </summary>
        private void Cancel()
        {
            Cancelling = true;
            CancelAction.Invoke();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
