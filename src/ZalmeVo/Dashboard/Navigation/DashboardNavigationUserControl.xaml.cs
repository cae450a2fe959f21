using System.Windows.Controls;
using ZalmeVo.LabTech.ControlCenter;

namespace ZalmeVo.Dashboard.Navigation
{
    /// <summary>
    /// The dashboard's content, the computers page. It registers itself in ControlCenterInstance
    /// so that the dashboard's dialogs are shown over it.
    /// </summary>
    public partial class DashboardNavigationUserControl : UserControl
    {
        public DashboardNavigationUserControl()
        {
            ControlCenterInstance.DashboardNavigationUserControl = this;
            InitializeComponent();
        }
    }
}
