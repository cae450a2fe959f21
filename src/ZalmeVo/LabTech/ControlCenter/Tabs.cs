using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using LabTech.Interfaces;
using Shared.Core.Logging;
using ZalmeVo.Core;
using ZalmeVo.Dashboard;
using ZalmeVo.Properties;
using ZalmeVo.Tabs.Computer.Navigation;
using ZalmeVo.Tabs.Location;
using MessageBox = System.Windows.MessageBox;

namespace ZalmeVo.LabTech.ControlCenter
{
    /// <summary>
    /// Adds the plug-in's tab to the computer view (its threat history) and to the location view
    /// (its auto-deploy exclusion); every other Init hook returns null and every Close hook does
    /// nothing.
    /// </summary>
    public class Tabs : ITabs
    {
        private IControlCenter Host { get; set; }

        /// <summary>
        /// Initializes ITabs interface object.
        /// </summary>
        /// <param name="host">IControlCenter instance.</param>
        public void Initialize( IControlCenter host )
        {
            Host = host;
        }

        /// <summary>
        /// Runs when the tab is attached to a parent, and adds the dashboard icon to the parent
        /// TabControl's image list.
        /// </summary>
        private void OnTabLoad( object sender, EventArgs e)
        {
            try
            {
                var tab = (TabPage) sender;
                var parent = (TabControl) tab.Parent;
                // Hosts whose parent type is named WinFormsAdapter are skipped, so no icon is
                // added there.
                if ( parent?.Parent != null && !parent.Parent.GetType().Name.Equals( "WinFormsAdapter" ) )
                {
                    if ( parent.ImageList == null )
                    {
                        parent.ImageList = new ImageList();
                    }
                    // The icon is appended on each reparenting, and the tab points at the last
                    // index, so repeated attaches grow the image list.
                    parent.ImageList.Images.Add( Resources.dashboard_icon );
                    tab.ImageIndex = parent.ImageList.Images.Count - 1;
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Decommisions ITabs interface object. Executed when LabTech service shuts down.
        /// </summary>
        public void Decommision()
        {
            return;
        }

        /// <summary>
        /// Executed after the client is opened.
        /// </summary>
        /// <param name="clientId">Client ID of the client that was opened.</param>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage ClientInit( int clientId )
        {
            return null;
        }

        /// <summary>
        /// Executed after the client is closed.
        /// </summary>
        /// <param name="clientId">Client ID of the client that was closed.</param>
        public void ClientClose( int clientId )
        {
            return;
        }

        /// <summary>
        /// Executed after the location is opened.
        /// </summary>
        /// <param name="locationId">Location ID of the location that was opened.</param>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage LocationInit( int locationId )
        {
            // Zero or negative IDs get no tab.
            if(locationId <= 0)
            {
                return null;
            }

            return CreateTab(() => new LocationTabLocationsUserControl(locationId));
        }

        /// <summary>
        /// Executed after the location is closed.
        /// </summary>
        /// <param name="locationId">Location ID of the location that was opened.</param>
        public void LocationClose( int locationId )
        {
            return;
        }

        /// <summary>
        /// Executed after the computer is opened
        /// </summary>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage ComputerInit( int computerId )
        {
            // Zero or negative IDs get no tab.
            if(computerId <= 0)
            {
                return null;
            }

            return CreateTab(() => new ComputerTabNavigationUserControl(computerId));
        }

        /// <summary>
        /// A tab that hosts the WPF control made by createControl.
        /// </summary>
        private TabPage CreateTab(Func<UIElement> createControl)
        {
            var tabPage = new TabPage(Resources.PluginName);
            
            UserControl tabUserControl = new UserControl();
            // The WPF control must be created on the WPF application's dispatcher thread. Invoke
            // blocks until it is built, so tabPage is complete when it is returned.
            // Application.Current must be non-null here.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {          
                ElementHost elementHost = new ElementHost();
                elementHost.Child = createControl();
                elementHost.BringToFront();
                elementHost.Dock = DockStyle.Fill;

                tabUserControl.Controls.Add(elementHost);
                tabUserControl.Dock = DockStyle.Fill;

                // The handler is attached before the tab is added to any parent, so the first
                // ParentChanged is seen.
                tabPage.ParentChanged += OnTabLoad;
                tabPage.Controls.Add(tabUserControl);
            });
            return tabPage;
        }

        /// <summary>
        /// Executed after the computer is closed.
        /// </summary>
        /// <param name="computerId">Computer ID of the computer that was closed.</param>
        public void ComputerClose( int computerId )
        {
            return;
        }

        /// <summary>
        /// Executed after the ticket is opened.
        /// </summary>
        /// <param name="ticketId">Ticket ID of a ticket that was opened.</param>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage TicketInit( int ticketId )
        {
            return null;
        }

        /// <summary>
        /// Executed after the ticket is closed.
        /// </summary>
        /// <param name="ticketId">Ticket ID of the ticket that was closed.</param>
        public void TicketClose( int ticketId )
        {
            return;
        }

        /// <summary>
        /// Executed after the device is opened
        /// </summary>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage DeviceInit( int deviceId )
        {
            return null;
        }

        /// <summary>
        /// Executed after the device is closed.
        /// </summary>
        /// <param name="deviceId">Device ID of the device that was closed.</param>
        public void DeviceClose( int deviceId )
        {
            return;
        }

        /// <summary>
        /// Executed after the group is opened.
        /// </summary>
        /// <param name="groupId">Group ID of the group that was opened.</param>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage GroupInit( int groupId )
        {
            return null;
        }

        /// <summary>
        /// Executed after the group is closed.
        /// </summary>
        /// <param name="groupId">Group ID of the group that was closed.</param>
        public void GroupClose( int groupId )
        {
            return;
        }

        /// <summary>
        /// Executed after the config tab is opened.
        /// </summary>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage ConfigInit()
        {
            return null;
        }

        /// <summary>
        /// Executed after the config tab is closed.
        /// </summary>
        public void ConfigClose()
        {
            return;
        }

        /// <summary>
        /// Executed after the search tab is opened.
        /// </summary>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage SearchInit()
        {
            return null;
        }

        /// <summary>
        /// Executed after the search tab is closed.
        /// </summary>
        public void SearchClose()
        {
            return;
        }

        /// <summary>
        /// Executed after the alerts tab is opened.
        /// </summary>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage AlertsInit()
        {
            return null;
        }

        /// <summary>
        /// Executed after the alerts tab is closed.
        /// </summary>
        public void AlertsClose()
        {
            return;
        }

        /// <summary>
        /// Executed after the monitors tab is opened.
        /// </summary>
        /// <returns>The created tab or NULL if no tab was created.</returns>
        public TabPage MonitorsInit()
        {
            return null;
        }

        /// <summary>
        /// Executed after the monitors tab is closed.
        /// </summary>
        public void MonitorsClose()
        {
            return;
        }

        /// <summary>
        /// Get this tab item's name.
        /// </summary>
        /// <returns>A string containing the tab plugin's name.</returns>
        public string Name { get { return Resources.PluginName + " - Tabs"; } }
    }
}
