/*
 * Loading view that shows the message passed to its constructor.
 */
using System.Windows.Controls;

namespace ZalmeVo.Core.Loader
{
    public partial class LoaderView
    {
        public LoaderView(string message)
        {
            InitializeComponent();

            ProgressMessage.Text = message;
        }
    }
}
