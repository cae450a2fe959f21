using System;
using System.Data;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using LabTech.Interfaces;
using Shared.Core.Logging;
using ZalmeVo.Api;
using ZalmeVo.Core;
using ZalmeVo.Dashboard;
using ZalmeVo.Properties;
using MessageBox = System.Windows.MessageBox;
using System.ComponentModel;

namespace ZalmeVo.LabTech.ControlCenter
{
    /// <summary>
    /// Toolbar entry point; it sets up shared state in ControlCenterInstance that the tabs and
    /// dashboard read, and opens at most one dashboard window at a time.
    /// </summary>
    public class Menu : IMenu2
    {
        /// <summary>
        /// Holds reference to the dashboard and is only set if the window is open/focused.
        /// </summary>
        private DashboardWindow _dashboardWindow;

        /// <summary>
        /// ToolStrip(top toolbar) Button that opens up the dashboard window
        /// </summary>
        private ToolStripButton _mainToolStripButton;

        #region IMenu2 Implementation
        /// <summary>
        /// Initializes IMenu interface object.
        /// </summary>
        /// <param name="host">IControlCenter instance.</param>
        public void Initialize( IControlCenter host )
        {
            try
            {
                // Assembly resolution is hooked first so that later steps loading plug-in
                // dependencies can find them.
                ResolveAssemblies.SetupAssemblyResolveOnCurrentAppDomain();
                ControlCenterInstance.RandomNumberGenerator = new Random();
                // The casts give null if the host lacks these interfaces; ApiModel and the
                // database checks then get a null accessor.
                ControlCenterInstance.DatabaseAccess = host as IDatabaseAccess;
                ControlCenterInstance.ControlCenter6 = host as IControlCenter6;
                // Convert.ToBoolean on a string only accepts "True" or "False" (any case); any
                // other resource value throws and lands in the catch.
                ControlCenterInstance.UseMockData = Convert.ToBoolean( Resources.UseMockData );
                ControlCenterInstance.ApiModel = new ApiModel( ControlCenterInstance.DatabaseAccess );
                // The null-conditional leaves UserId null when the host is not IControlCenter6.
                ControlCenterInstance.UserId = ControlCenterInstance.ControlCenter6?.UserID;

                // IsInitialized is set only after Load returns, so the click handler refuses to
                // open the dashboard until loading has finished.
                ControlCenterInstance.ApiModel.Load( false );

                ControlCenterInstance.IsInitialized = true;
            }
            catch ( Exception ex )
            {
                // Any failure leaves the flag false, so the toolbar button keeps showing the
                // "still initializing" message.
                ControlCenterInstance.IsInitialized = false;
                FrameworkLogger.Instance.Error( ex );
                FrameworkLogger.Instance.Info( "Plugin failed to initialize." );
            }
        }

        /// <summary>
        /// Decommisions IMenu interface object. Executed when LabTech service shuts down.
        /// </summary>
        public void Decommision()
        {
            return;
        }
        #endregion

        #region IMenu Implementation

        /// <summary>
        /// Create an array of menu items for the tools menu.
        /// </summary>
        /// <returns>Array of menu items.</returns>
        public MenuItem[] CreateToolsMenu()
        {
            // Null means this plug-in adds no Tools menu items.
            return null;
        }

        /// <summary>
        /// Create an array of menu items for the View menu.
        /// </summary>
        /// <returns>Array of menu items.</returns>
        public MenuItem[] CreateViewMenu()
        {
            return null;
        }

        /// <summary>
        /// Creates an array of Main menu items.
        /// </summary>
        /// <returns>Array of main menu items.</returns>
        public MenuItem[] CreateMainMenu()
        {
            return null;
        }

        /// <summary>
        /// Get this menu item's name.
        /// </summary>
        /// <returns>A string containing the menu plugin's name.</returns>
        public string Name { get { return Resources.PluginName + " - Menu"; } }

        /// <summary>
        /// Create an array of toolstrip items.
        /// </summary>
        /// <returns>Array of toolstrip items.</returns>
        public ToolStripItem[] CreateMainToolStrip()
        {
            // ImageScaling None draws the icon at its own size rather than scaling it to the
            // toolbar.
            _mainToolStripButton = new ToolStripButton( Resources.PluginName,
                                                        Resources.dashboard_icon,
                                                        ShowDashboardEventHandler )
                                       {
                                           ImageScaling = ToolStripItemImageScaling.None
                                       };
            return new ToolStripItem[] { _mainToolStripButton };
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Event that is fired when the dashboard ToolStrip button is clicked.
        /// </summary>
        /// <param name="sender">Object calling the event.</param>
        /// <param name="e">Argument of the event.</param>
        public void ShowDashboardEventHandler( object sender, EventArgs e )
        {
            // The checks run in order: this plug-in's initialization, which gives the database
            // access the others read, then the agent plug-in must be enabled, then its Remote
            // Agent setting. Each failure shows its own message and stops.
            if ( !ControlCenterInstance.IsInitialized )
            {
                MessageBox.Show( "Still initializing plugin, try again in a few seconds.", Resources.PluginNameWithoutUnity );
                return;
            }
            if ( !CheckRemoteDllEnabled() )
            {
                MessageBox.Show( "The remote agent is not enabled for the plugin. \nPlease enable " + Resources.RemotePluginName + " in the plugin manager.", Resources.PluginNameWithoutUnity );
                return;
            }
            if ( !CheckRemoteDllRemoteAgentEnabled() )
            {
                MessageBox.Show( "Please enable Remote Agent setting for\n" + Resources.RemotePluginName + " in the plugin manager.", Resources.PluginNameWithoutUnity );
                return;
            }

            // An open window is reused; a minimized one is restored before Activate, which would
            // not restore it by itself.
            if ( _dashboardWindow != null )
            {
                if ( WindowState.Minimized == _dashboardWindow.WindowState )
                {
                    _dashboardWindow.WindowState = WindowState.Normal;
                }
                _dashboardWindow.Activate();
                return;
            }

            _dashboardWindow = new DashboardWindow
            {
                Title = Resources.PluginName,
                Icon = Resources.favicon.ToImageSource()
            };
            // The WPF window is modeless inside a WinForms host; without this interop its text
            // boxes would not receive keyboard input correctly.
            ElementHost.EnableModelessKeyboardInterop( _dashboardWindow );

            // Closing clears the field, so the next click builds a new window rather than
            // activating a closed one.
            _dashboardWindow.Closing += DashboardWindowCloseHandler;

            _dashboardWindow.Show();
        }

        /// <summary>
        /// Clears the reference even if another Closing handler later cancels the close; the next
        /// click then opens a second window.
        /// </summary>
        private void DashboardWindowCloseHandler( object sender, CancelEventArgs e )
        {
            _dashboardWindow = null;
        }
        #endregion

        private bool CheckRemoteDllRemoteAgentEnabled()
        {
            // An empty result or a missing table row counts as disabled. The stored value is
            // parsed as an integer, so 0 is false and any nonzero is true.
            var query = new ParameterizedQuery {Query = "SELECT `RemoteAgent` FROM `Plugins` WHERE `GUID`='" + Resources.RemotePluginGuid + "'" };
            DataTable result = ControlCenterInstance.DatabaseAccess.ParameterizedQuery( query ).Tables[0];
            // A non-numeric RemoteAgent value throws FormatException out of the click handler.
            return result?.Rows.Count > 0 && Convert.ToBoolean( Convert.ToInt32( result.Rows[ 0 ][ "RemoteAgent" ].ToString() ) );
        }

        private bool CheckRemoteDllEnabled()
        {
            var query = new ParameterizedQuery { Query = "SELECT `Enable` FROM `Plugins` WHERE `GUID`='" + Resources.RemotePluginGuid + "'" };
            DataTable result = ControlCenterInstance.DatabaseAccess.ParameterizedQuery( query ).Tables[0];
            return result?.Rows.Count > 0 && Convert.ToBoolean( Convert.ToInt32( result.Rows[ 0 ][ "Enable" ].ToString() ) );
        }
    }
}
