using LabTech.Interfaces;
using System;
using ZalmeVo.Properties;

namespace ZalmeVo.LabTech.ControlCenter
{
    /// <summary>
    /// Main Class for Belnetia Antivirus plugin
    /// </summary>
    public class Plugin : IPlugin
    {
        #region Plugin Installation Methods

        /// <summary>
        /// Called to check if the plugin is compatible before installation
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public bool IsCompatible(IControlCenter host)
        {
            // No host check is made, so installation proceeds on any control center version.
            return true;
        }

        /// <summary>
        /// Called to install plugin
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public bool Install(IControlCenter host)
        {
            // Nothing is set up here; returning true lets the host finish installing without
            // further steps.
            return true;
        }

        /// <summary>
        /// Called when uninstalling plugin
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public bool Remove(IControlCenter host)
        {
            // Nothing is torn down, so removal always reports success.
            return true;
        }

        #endregion Plugin Installation Methods

        #region Plugin License Methods

        /// <summary>
        /// Called when the host needs to check for plugin license
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public bool IsLicensed(IControlCenter host)
        {
            // Delegates to the parameterless check so both entry points give the same answer.
            return IsLicensed();
        }

        /// <summary>
        /// Parameterless license check
        /// </summary>
        /// <returns></returns>
        public bool IsLicensed()
        {
            // Licensing is unconditional; every host is treated as licensed.
            return true;
        }

        #endregion Plugin License Methods

        #region Plugin Information Methods & Properties

        /// <summary>
        /// Name of the plugin - this is used to identify it
        /// </summary>
        public string Name
        {
            get
            {
                // Used by the host to identify the plugin, so changing this resource changes the
                // plugin's identity.
                return Resources.PluginName;
            }
        }

        /// <summary>
        /// Plugin Author name - shown in plugin display
        /// </summary>
        public string Author
        {
            get
            {
                return Resources.PluginAuthor;
            }
        }

        /// <summary>
        /// Plugin Version number - shown in plugin display
        /// </summary>
        public int Version
        {
            get
            {
                // The resource must hold a whole number in Int32 range; text such as "1.2" throws
                // FormatException, and an out-of-range value throws OverflowException each time
                // the host reads it.
                return Convert.ToInt32(Resources.PluginVersion);
            }
        }

        /// <summary>
        /// Plugin comment field - a description, shown in plugin display
        /// </summary>
        public string About
        {
            get
            {
                return Resources.PluginAbout;
            }
        }

        #endregion Plugin Information Methods & Properties

        /// <summary>
        /// MD5 hash of the plugin's dll
        /// </summary>
        public string hMD5 { get; set; }

        /// <summary>
        /// Name of the plugin file
        /// </summary>
        public string Filename { get; set; }
    }
}
