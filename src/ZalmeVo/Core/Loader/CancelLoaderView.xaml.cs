using System.Windows.Controls;

namespace ZalmeVo.Core.Loader
{
    public partial class CancelLoaderView
    {
        /// <summary>
        /// Overlay view for cancellable work: a loading text and a Cancel button bound to its
        /// CancelLoaderViewModel, which the markup sets as its data context.
        /// </summary>
        public CancelLoaderView()
        {
            InitializeComponent();
        }
    }
}
