/*
 * Builds the table-permission grant that the host asks for. Each listed plugin table and view gets
 * SELECT, INSERT, UPDATE and DELETE, whatever user id, super-admin flag or classes are passed in.
 * Initialize only sets up assembly resolution on the current app domain and logs. Name adds a
 * suffix to the plugin's resource name. Any exception raised while building the grant is logged,
 * and an empty table is returned instead.
 */
using System;
using System.Collections;
using LabTech.Interfaces;
using Shared.Core.Logging;
using ZalmeVo.Core;
using ZalmeVo.Properties;

namespace ZalmeVo.LabTech.Server
{
    public class Permissions : IPermissions
    {
        public void Initialize(IControlCenter host)
        {
            ResolveAssemblies.SetupAssemblyResolveOnCurrentAppDomain();
            FrameworkLogger.Instance.Info("Permissions initalized", Verbosity.All);
        }

        public void Decommision()
        {
        }

        /// <summary>
        /// None of the three parameters is read, so every caller gets the same grant set.
        /// </summary>
        public Hashtable GetPermissionSet(int userId, bool isSuperAdmin, string userClasses)
        {
            try
            {
                Hashtable permissions = new Hashtable();

                string[] tables = 
                {
                    "plugin_belnetia3_threathistory",
                    "plugin_belnetia3_settings",
                    "plugin_belnetia3_locations",
                    "plugin_belnetia3_sites",
                    "plugin_belnetia3_computer_policies",
                    "plugin_belnetia3_computers",
                    "plugin_belnetia3_clients",
                    "plugin_belnetia3_api",
                    "plugin_belnetia3_v_allclients",
                    "plugin_belnetia3_v_clientsdatagrid",
                    "plugin_belnetia3_v_computersdatagrid",
                    "plugin_belnetia3_v_locationsdatagrid",
                    "plugin_belnetia3_v_overviewagentversion",
                    "plugin_belnetia3_v_overviewclientsattentionrequired",
                    "plugin_belnetia3_v_overviewclientsinfected",
                    "plugin_belnetia3_v_overviewclientsbelnetiaassigned",
                    "plugin_belnetia3_v_overviewcomputersattentionrequired",
                    "plugin_belnetia3_v_overviewcomputersinfected",
                    "plugin_belnetia3_v_overviewcomputersbelnetiainstalled",
                    "plugin_belnetia3_v_overviewcomputerswithbelnetiaclient",
                    "plugin_belnetia3_v_overviewthreathistory"
                };

                // Hashtable.Add throws on a repeated key, so a name listed twice would send
                // control to the catch. The caller would then get an empty table, not a partial
                // one.
                foreach (string table in tables)
                {
                    // Each table name maps to a single comma-separated string of verbs.
                    permissions.Add(table, @"SELECT,INSERT,UPDATE,DELETE");
                }

                return permissions;
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex);
            }

            return new Hashtable();
        }

        public string Name { get { return Resources.PluginName + " - Permissions"; } }
    }
}
