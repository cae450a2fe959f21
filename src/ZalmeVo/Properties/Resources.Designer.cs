// Strongly typed access to Resources.resx, in the form the resource designer writes.
namespace ZalmeVo.Properties
{
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("ZalmeVo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string PluginName
        {
            get { return ResourceManager.GetString("PluginName", resourceCulture); }
        }

        internal static string PluginNameWithoutUnity
        {
            get { return ResourceManager.GetString("PluginNameWithoutUnity", resourceCulture); }
        }

        internal static string PluginAuthor
        {
            get { return ResourceManager.GetString("PluginAuthor", resourceCulture); }
        }

        internal static string PluginVersion
        {
            get { return ResourceManager.GetString("PluginVersion", resourceCulture); }
        }

        internal static string PluginAbout
        {
            get { return ResourceManager.GetString("PluginAbout", resourceCulture); }
        }

        internal static string PluginGuid
        {
            get { return ResourceManager.GetString("PluginGuid", resourceCulture); }
        }

        internal static string PluginMigrationVersion
        {
            get { return ResourceManager.GetString("PluginMigrationVersion", resourceCulture); }
        }

        internal static string RemotePluginName
        {
            get { return ResourceManager.GetString("RemotePluginName", resourceCulture); }
        }

        internal static string RemotePluginGuid
        {
            get { return ResourceManager.GetString("RemotePluginGuid", resourceCulture); }
        }

        internal static string UseMockData
        {
            get { return ResourceManager.GetString("UseMockData", resourceCulture); }
        }

        internal static string AesKey
        {
            get { return ResourceManager.GetString("AesKey", resourceCulture); }
        }

        internal static string AesIV
        {
            get { return ResourceManager.GetString("AesIV", resourceCulture); }
        }

        internal static string PollManagmentConsoleSvcCommandNumber
        {
            get { return ResourceManager.GetString("PollManagmentConsoleSvcCommandNumber", resourceCulture); }
        }

        internal static string DeactivateComputer
        {
            get { return ResourceManager.GetString("DeactivateComputer", resourceCulture); }
        }

        internal static string DatabaseSchema
        {
            get { return ResourceManager.GetString("DatabaseSchema", resourceCulture); }
        }

        internal static string Install
        {
            get { return ResourceManager.GetString("Install", resourceCulture); }
        }

        internal static string Uninstall
        {
            get { return ResourceManager.GetString("Uninstall", resourceCulture); }
        }

        internal static string DeepScan
        {
            get { return ResourceManager.GetString("DeepScan", resourceCulture); }
        }

        internal static string FullScan
        {
            get { return ResourceManager.GetString("FullScan", resourceCulture); }
        }

        internal static string ScanCleanup
        {
            get { return ResourceManager.GetString("ScanCleanup", resourceCulture); }
        }

        internal static string RebootNeededScript
        {
            get { return ResourceManager.GetString("RebootNeededScript", resourceCulture); }
        }

        internal static string CustomerSupportDiagnostics
        {
            get { return ResourceManager.GetString("CustomerSupportDiagnostics", resourceCulture); }
        }

        internal static string Active_Infections
        {
            get { return ResourceManager.GetString("Active_Infections", resourceCulture); }
        }

        internal static string Not_Installed
        {
            get { return ResourceManager.GetString("Not_Installed", resourceCulture); }
        }

        internal static string Reboot_Needed
        {
            get { return ResourceManager.GetString("Reboot_Needed", resourceCulture); }
        }

        internal static string Attention_Required
        {
            get { return ResourceManager.GetString("Attention_Required", resourceCulture); }
        }

        internal static string License_Expired
        {
            get { return ResourceManager.GetString("License_Expired", resourceCulture); }
        }

        internal static string Stale_Agents
        {
            get { return ResourceManager.GetString("Stale_Agents", resourceCulture); }
        }

        internal static System.Drawing.Bitmap dashboard_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("dashboard_icon", resourceCulture); }
        }

        internal static System.Drawing.Icon favicon
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("favicon", resourceCulture); }
        }
    }
}
