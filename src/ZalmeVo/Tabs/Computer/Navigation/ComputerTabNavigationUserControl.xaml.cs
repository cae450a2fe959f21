using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using LabTech.Interfaces;
using Shared.Core.Logging;
using ZalmeVo.Core;
using ZalmeVo.Dashboard.Computers;
using ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.Tabs.Computer.ThreatHistory;
using ZalmeVo.Tabs.Computer.ThreatHistory.Interfaces;

namespace ZalmeVo.Tabs.Computer.Navigation
{
    /// <summary>
    /// The plug-in's tab on a computer's screen: the threat history of that computer.
    /// </summary>
    public partial class ComputerTabNavigationUserControl : UserControl
    {
        private readonly int _computerId;
        private readonly IComputerTabThreatHistoryModel _model;

        public ComputerTabNavigationUserControl(int computerId)
        {
            _computerId = computerId;
            _model = new ComputerTabThreatHistoryModel();
            DataContext = _model;
            InitializeComponent();
        }

        /// <summary>
        /// The model fills the item list it has just created without telling the grid, so the
        /// grid is refreshed once the load is done.
        /// </summary>
        private void ComputerTabNavigationUserControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            try
            {
                _model.Computer = ReadComputer();
                _model.Load(ControlCenterInstance.UseMockData);
                ThreatHistoryDataGrid.Items.Refresh();
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex, "Error loading threat history ");
            }
        }

        /// <summary>
        /// The computer as the dashboard grid shows it; when its row is missing or cannot be read,
        /// a computer with only its id, which is all the threat history needs.
        /// </summary>
        private DashboardComputersComputer ReadComputer()
        {
            try
            {
                var query = new ParameterizedQuery
                {
                    Query = "SELECT * FROM `plugin_belnetia3_v_computersdatagrid` WHERE `ComputerId`=@ComputerId;",
                    Parameters = new List<IQueryParameter> { new QueryParameter("@ComputerId", _computerId.ToString()) }
                };
                var rows = ControlCenterInstance.DatabaseAccess.ParameterizedQuery(query).Tables[0].Rows;
                if (rows.Count > 0)
                {
                    return new DashboardComputersComputer(rows[0]);
                }
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex, "Error reading computer " + _computerId + " ");
            }

            return new DashboardComputersComputer { ComputerId = _computerId };
        }
    }
}
