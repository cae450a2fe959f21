using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LabTech.Interfaces;
using Shared.Core.Logging;
using ZalmeVo.Core;
using ZalmeVo.LabTech.ControlCenter;

namespace ZalmeVo.Dashboard.Computers
{
    /// <summary>
    /// The computers page: a client filter, the four computer filters, a button for each command
    /// of DashboardComputersDataContext, the computers grid and the time of the last refresh.
    /// </summary>
    public partial class DashboardComputersUserControl : UserControl
    {
        private readonly DashboardComputersDataContext _context;

        public DashboardComputersUserControl()
        {
            InitializeComponent();

            _context = (DashboardComputersDataContext)DataContext;
            _context.ParentUserControl = this;
            _context.BestFitColumnsAction = BestFitColumns;
            _context.LoadCancelled = LoadClients;

            LoadClients();
        }

        /// <summary>
        /// Fills the client filter with "All Clients" (id 0) and the user's clients by name. A new
        /// list also clears the selection, which is how a cancelled load shows no client.
        /// </summary>
        private void LoadClients()
        {
            var clients = new List<ClientsFilterComboBoxItem> { new ClientsFilterComboBoxItem { Id = 0, Name = "All Clients" } };

            try
            {
                var query = new ParameterizedQuery
                {
                    Query = "SELECT `ClientID`, `Name` FROM `clients` WHERE FIND_IN_SET(`ClientID`, @ClientIds) ORDER BY `Name`;",
                    Parameters = new List<IQueryParameter> { new QueryParameter("@ClientIds", ControlCenterInstance.UserSecClientsList) }
                };

                foreach (DataRow row in ControlCenterInstance.DatabaseAccess.ParameterizedQuery(query).Tables[0].Rows)
                {
                    clients.Add(new ClientsFilterComboBoxItem { Id = Convert.ToInt32(row["ClientID"]), Name = row["Name"].ToString() });
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error loading clients ");
            }

            ClientsComboBox.ItemsSource = clients;
        }

        /// <summary>
        /// Runs after the grid has taken the new rows, so each column fits its header and cells.
        /// </summary>
        private void BestFitColumns()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                foreach (var column in ComputersDataGrid.Columns)
                {
                    column.Width = 0;
                }
                ComputersDataGrid.UpdateLayout();
                foreach (var column in ComputersDataGrid.Columns)
                {
                    column.Width = DataGridLength.Auto;
                }
            }));
        }

        private void DashboardComputersUserControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            _context.LoadedCommand.Execute(null);
        }

        private void ClientsComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _context.SelectedClient = ClientsComboBox.SelectedItem as ClientsFilterComboBoxItem;
            _context.ClientSelectionChanged();
        }

        private void ComputersDataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _context.SelectedComputers.Clear();
            foreach (var computer in ComputersDataGrid.SelectedItems.OfType<DashboardComputersComputer>())
            {
                _context.SelectedComputers.Add(computer);
            }
        }
    }
}
