using System.Windows;

namespace ZalmeVo.Dashboard
{
    /// <summary>
    /// The dashboard window the toolbar button opens; it holds the dashboard navigation.
    /// </summary>
    public partial class DashboardWindow : Window
    {
        public DashboardWindow()
        {
            InitializeComponent();
        }
    }
}
