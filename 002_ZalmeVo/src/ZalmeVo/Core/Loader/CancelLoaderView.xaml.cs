using System.Windows.Controls;

namespace ZalmeVo.Core.Loader
{
    public partial class CancelLoaderView
    {
        /// <summary>
        /// Overlay view for cancellable work; its markup declares no child elements.
        /// </summary>
        public CancelLoaderView()
        {
            InitializeComponent();
        }
    }
}
