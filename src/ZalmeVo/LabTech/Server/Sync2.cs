/*
 * Installs, migrates and maintains the plugin's data in the host database, and keeps its API
 * access and caches current through timers. Initialize does all of this in a fixed order: it
 * builds the database helpers, prunes outdated monitors, creates the schema, scripts, search,
 * groups, monitors, remote monitor and audit action, adds the default settings row, copies data
 * from older `plugin_belnetia_` tables and applies numbered migrations. It then refreshes the
 * access token, starts a timer that repeats the refresh, caches sites, and registers the
 * temporary-policy reset, the full data cache and the site cache on a main plugin timer. Several
 * steps depend on earlier ones: the group needs the search's SensID, the remote monitor needs the
 * group, and the migration-state methods need settings row Id 1. Most steps catch and log their
 * own exceptions, so one failure does not stop the rest. Decommision stops both timers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Shared.Core.Logging;
using Shared.Models;
using ZalmeVo.Api;
using ZalmeVo.Core;
using ZalmeVo.Core.Audit;
using ZalmeVo.Core.Database;
using ZalmeVo.Core.MainPluginTimer;
using ZalmeVo.Database;
using ZalmeVo.Database.Models;
using ZalmeVo.LabTech.Monitors;
using ZalmeVo.LabTech.Scripts;
using ZalmeVo.Properties;
using LabTech.Interfaces;

namespace ZalmeVo.LabTech.Server
{
    /// <summary>
    /// Implements ISync2. The public members are Initialize, Decommision, Syncronize,
    /// CreateRemoteCommand and Name. Every other member is reached either from Initialize or from a
    /// timer callback that Initialize registers.
    /// </summary>
    public class Sync2 : ISync2
    {
        /// <summary>
        /// Host database access, used for almost every raw query in this class. It is null if the
        /// host passed to Initialize does not implement IDatabaseAccess.
        /// </summary>
        private IDatabaseAccess _host;
        /// <summary>
        /// The host as given to Initialize. It is kept so that ResetTempPolicies can send the poll
        /// command to endpoints through SendCommand.
        /// </summary>
        private IControlCenter _controlCenter;
        /// <summary>
        /// Pulls data from the API into the database. It is driven by CacheSites and CacheAllData,
        /// both at start-up and from the main plugin timer.
        /// </summary>
        private CacheData _cacheData;
        /// <summary>
        /// Runs the three interval actions registered in Initialize, and is stopped and disposed by
        /// Decommision.
        /// </summary>
        private MainPluginTimer _mainPluginTimer;
        /// <summary>
        /// Repeats the token refresh. The callback restarts this timer after every attempt, whether
        /// the attempt succeeded, failed or threw.
        /// </summary>
        private ActionTimer _tokenRefreshTimer;
        /// <summary>
        /// Typed editor over `plugin_belnetia3_computer_policies`. It is assigned in Initialize's
        /// timer block and read by ResetTempPolicies, which casts each row it returns to
        /// PluginBelnetia3ComputerPolicy.
        /// </summary>
        private DatabaseEditor _computerPolicyDatabaseEditor;
        /// <summary>
        /// Table-level access built with the AES key and IV from resources. It is used by
        /// CreateMonitors, CreateAuditActionDefinitions and ReconcileUninstalled.
        /// </summary>
        private DatabaseContext _databaseContext;
        /// <summary>
        /// Shared API state. Each refresh and each policy reset reloads it, and the refresh methods
        /// set HasConnection from the result of the last refresh.
        /// </summary>
        private ApiModel _apiModel;

        /// <summary>
        /// Start-up entry point. It runs every install and migration step in sequence, then starts
        /// the timers and registers the remote command. It returns without rethrowing from any step
        /// wrapped in its own try. However, CreateSearches, CreateAuditActionDefinitions and
        /// MigrateAutoDeploy have no try of their own, so an exception raised in any of them leaves
        /// Initialize early.
        /// </summary>
        public void Initialize(IControlCenter host)
        {
            // If a constructor here throws, the remaining fields stay null. The later steps still
            // run, and each one that has its own try logs its own failure.
            try
            {
                _controlCenter = host;
                // The `as` cast yields null rather than throwing when the host does not provide
                // database access. In that case every later query fails at the point where it is
                // used.
                _host = host as IDatabaseAccess;
                _cacheData = new CacheData(_host);
                _apiModel = new ApiModel(_host);
                // HasConnection starts as true. It is overwritten by the token refresh a few steps
                // later, according to whether that refresh succeeds.
                _apiModel.HasConnection = true;
                _databaseContext = new DatabaseContext(_host, Resources.AesKey, Resources.AesIV); 
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
           
            // This runs before CreateMonitors so the old "Belnetia 3 - ..." monitors are removed
            // before the new ones are installed. It also runs before MigrateAutoDeploy stores the
            // current migration version, so it only fires while the stored version is below 2.
            DeleteNotInstalledActiveInfectionsStaleAgentsMonitors();
            // Creates the plugin's tables from the schema resource. The settings table that
            // InsertDefaultRowsIntoDatabase and the migration helpers use has to come from this
            // step.
            CreateDatabase();
            CreateScripts();
            CreateSearches();
            // Must run after CreateSearches, because the child group's AutoJoinScript is the
            // SensID of the search created there.
            CreateGroups();
            CreateMonitors();
            // Must run after CreateGroups, because it looks up the child group by name and uses
            // that group's ID and AutoJoinScript.
            CreateRemoteMonitors();
            CreateAuditActionDefinitions();
            // Ensures that settings row Id 1 exists. The migration readers and writers further
            // down only touch `WHERE Id=1`, so their updates change nothing without this row.
            InsertDefaultRowsIntoDatabase();


            // The older tables are searched with escaped underscores, so only names containing the
            // literal "plugin_belnetia_" match and the plugin_belnetia3_ tables never count as old
            // ones. The MigrationComplete flag keeps the copy from running again on later
            // start-ups.
            if (V25TablesExist() && !Check25To30MigrationComplete())
            {
                // Copies the old settings, clients, computers and locations into the new tables.
                // On success, it marks MigrationComplete so the copy does not run again.
                Migrate25To30Database();
                // Runs after the copy so that it can overwrite the empty keycodes the copy left
                // for auto-deploy clients. It uses ON DUPLICATE KEY UPDATE on the rows the copy
                // already created.
                MigrateGlobalKey();
            }    
            
            // Runs after the copy. While the stored migration version is below 1, the AutoDeploy
            // values that were just copied are inverted here before the version is stored.
            MigrateAutoDeploy();
            // Records the running assembly's version in the settings table on every start-up.
            SetDatabaseVersion();

            try
            {
                // A single immediate refresh, so that HasConnection reflects the real state before
                // the timer's first run.
                RefreshAccessToken(); 
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Refreshed access token");
            }
            try
            {
                // RefreshAccessTokenWithTimerReset calls Restart on this timer. It therefore
                // relies on this field being assigned before the first tick.
                _tokenRefreshTimer = new ActionTimer();
                // The timer calls the refresh variant that also restarts this timer.
                _tokenRefreshTimer.Run(RefreshAccessTokenWithTimerReset, 270000);

               FrameworkLogger.Instance.Info("Created Refresh Timer", Verbosity.All);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Failed to create refresh timer.");
            }

            try
            {
                // The first site cache runs here at start-up. The same method is also registered
                // below as the "CacheSites" interval action.
                CacheSites();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Failed to cache sites.");
            }


            try
            {
                // Each action added below is given its name, its callback, the database access,
                // the settings table and the plugin GUID. The actions run only once Start has been
                // called.
                _mainPluginTimer = new MainPluginTimer(30);
                _mainPluginTimer.AddIntervalTimedAction(new AutomateIntervalTimedAction("PolicyReset", ResetTempPolicies, _host, "plugin_belnetia3_settings", Resources.PluginGuid)); // Kept settings name for anyone already using the old plugin.
                _mainPluginTimer.AddIntervalTimedAction(new AutomateIntervalTimedAction("CacheData", CacheAllData, _host, "plugin_belnetia3_settings", Resources.PluginGuid)); // Kept settings name for anyone already using the old plugin.
                _mainPluginTimer.AddIntervalTimedAction(new AutomateIntervalTimedAction("CacheSites", CacheSites, _host, "plugin_belnetia3_settings", Resources.PluginGuid)); // Kept settings name for anyone already using the old plugin.
                _mainPluginTimer.Start();

                // Created after the timer has started, inside the same try. If any call earlier in
                // this block throws, the field stays null.
                _computerPolicyDatabaseEditor = new DatabaseEditor("plugin_belnetia3_computer_policies", typeof(PluginBelnetia3ComputerPolicy), _host);
                FrameworkLogger.Instance.Info("Created Main Plugin Timer", Verbosity.All);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Failed to create main plugin action timer.");
            }

            try
            {
                // Registers the command number that PollManagementConsole sends. Because of the
                // upsert in CreateRemoteCommand, running this again on every start-up updates the
                // existing row.
                CreateRemoteCommand("Belnetia Poll Manage Console", Resources.PollManagmentConsoleSvcCommandNumber, "Command the endpoint to poll the Belnetia SecureAnywhere management console.");
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// The "CacheData" interval action. It has no try of its own, so an exception from CacheAll
        /// skips ReconcileUninstalled and passes up to whatever invoked the action.
        /// </summary>
        private void CacheAllData()
        {
            _cacheData.CacheAll();
            FrameworkLogger.Instance.Info("Cached data from api", Verbosity.All);

            // Reconciliation runs after the cache, so it works on the computer rows that were just
            // refreshed.
            ReconcileUninstalled();
        }

        /// <summary>
        /// The "CacheSites" interval action, also called once at start-up. Any exception from the
        /// three calls is logged here and not rethrown.
        /// </summary>
        private void CacheSites()
        {
            try
            {
                _cacheData.CacheSites();
                _cacheData.GrantAccessToSites();
                // The cache is taken both before and after GrantAccessToSites. As a result, what
                // stays cached is the state after the grant.
                _cacheData.CacheSites();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Failed to cache sites or grant admin access.");
            }
        }

        /// <summary>
        /// The "PolicyReset" interval action. It moves every expired temporary policy back to the
        /// policy that was assigned before it. Each row has its own try, so a failure on one
        /// computer does not stop the others.
        /// </summary>
        private void ResetTempPolicies()
        {
            // Reloads the API model so this pass uses the current stored settings and token, and
            // builds a single caller that is shared by all rows.
            _apiModel.Load(false);
            var apiCaller = new ApiCaller(_apiModel);
            foreach (var computerPolicyObj in _computerPolicyDatabaseEditor.SelectAll())
            {
                var computerPolicy = (PluginBelnetia3ComputerPolicy) computerPolicyObj;
                try
                {
                    // Both conditions are required. For example, a temporary assignment expiring
                    // at 10:00 UTC is reset by the first pass at or after 10:00, while a row that
                    // is not temporary is skipped whatever its expiry time.
                    if (computerPolicy.IsPolicyAssignmentTemporary && computerPolicy.TemporaryPolicyExpireTimeUtc < DateTime.UtcNow)
                    {
                        FrameworkLogger.Instance.Info($"Resetting temp policy { computerPolicy.CurrentlyAssignedPolicyName } on Computer ID: { computerPolicy.ComputerId} back to { computerPolicy.PreviouslyAssignedPolicyName}", Verbosity.All);
                        // The API call comes before any database write. If it throws, the row
                        // stays temporary and expired, so the next pass tries it again.
                        apiCaller.SetComputerPolicy(computerPolicy.BelnetiaSiteId, computerPolicy.PreviouslyAssignedPolicyId, computerPolicy.EndpointId);
                        // Marks the computer row as having a computer-level policy and restores
                        // the previous policy name. The integer ComputerId is written straight
                        // into the WHERE clause.
                        ParameterizedQuery query = new ParameterizedQuery
                        {
                            Query = $"UPDATE `plugin_belnetia3_computers` " +
                                    " SET `ComputerLevelPolicySetting`=@ComputerLevelPolicySetting, `PolicyName`=@PolicyName " +
                                   $"WHERE `ComputerId` = {computerPolicy.ComputerId};",
                            Parameters = new List<IQueryParameter>
                            {
                                new QueryParameter("@ComputerLevelPolicySetting", "1"),
                                new QueryParameter("@PolicyName", computerPolicy.PreviouslyAssignedPolicyName)
                            }
                        };
                        _host.ParameterizedNonQuery(query);

                        // Rewrites the policy row into its non-temporary form. The current policy
                        // becomes the previous one, and the "previous" fields are emptied.
                        computerPolicy.IsPolicyAssignmentTemporary = false;
                        computerPolicy.CurrentlyAssignedPolicyId = computerPolicy.PreviouslyAssignedPolicyId;
                        computerPolicy.CurrentlyAssignedPolicyName = computerPolicy.PreviouslyAssignedPolicyName;
                        computerPolicy.PreviouslyAssignedPolicyId = "";
                        computerPolicy.PreviouslyAssignedPolicyName = "";
                        // MinValue together with the cleared flag means no temporary assignment is
                        // pending for this computer.
                        computerPolicy.TemporaryPolicyExpireTimeUtc = DateTime.MinValue;
                        // The same Insert call with true is used elsewhere in this class to write
                        // back rows that already exist.
                        _computerPolicyDatabaseEditor.Insert(computerPolicy, true);
                        // The poll command is sent last, only after both the API and the database
                        // show the restored policy.
                        PollManagementConsole(_controlCenter, computerPolicy.ComputerId, computerPolicy.Is64Bit);
                    }
                }
                catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                }
            }
        }

        /// <summary>
        /// Sends the configured command number to one computer. The argument is "true" or "false",
        /// because bool.ToString gives "True" or "False" and ToLower lowercases it. Convert.ToInt32
        /// throws if the resource is not numeric.
        /// </summary>
        private void PollManagementConsole(IControlCenter controlCenter, int computerId, bool is64Bit)
        {
            controlCenter.SendCommand(computerId, Convert.ToInt32(Resources.PollManagmentConsoleSvcCommandNumber), is64Bit.ToString().ToLower());
        }

        /// <summary>
        /// Writes the assembly version into the `DatabaseVersion` column. The UPDATE has no WHERE
        /// clause, so every settings row receives the value. Failures are only logged.
        /// </summary>
        private void SetDatabaseVersion()
        {
            try
            {
                string query = $"UPDATE `plugin_belnetia3_settings` SET `DatabaseVersion` = '{Assembly.GetExecutingAssembly().GetName().Version}'";
                _host.ParameterizedNonQuery(new ParameterizedQuery { Query = query });
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error setting database version");
            }
        }

        /// <summary>
        /// Returns true when at least one table name matches the old prefix. A query error is
        /// logged and returns false, so Initialize then skips the old-table migration.
        /// </summary>
        private bool V25TablesExist()
        {
            try
            {
                var query = new ParameterizedQuery { Query = "Show Tables like '%plugin\\_belnetia\\_%'" };
                var dataset = _host.ParameterizedQuery(query);
                // SHOW TABLES returns one row per matching table. Zero rows, or no result table at
                // all, both mean that no old tables exist.
                return dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0;
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
                return false;
            }
        }

        /// <summary>
        /// DatabaseCreator receives the whole schema resource. Errors are logged, and the later
        /// steps still run even if tables are missing.
        /// </summary>
        private void CreateDatabase()
        {
            try
            {
                DatabaseCreator databaseCreator = new DatabaseCreator(Resources.DatabaseSchema, _host);
                databaseCreator.CreateDatabase();
                FrameworkLogger.Instance.Info("Database created", Verbosity.All);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Hands seven script resources to ScriptsManager and installs them. A failure is logged
        /// and does not stop the later steps.
        /// </summary>
        private void CreateScripts()
        {
            try
            {
                ScriptsManager scriptsManager = new ScriptsManager(_host, new List<string> { Resources.Install, Resources.Uninstall, Resources.DeepScan, Resources.FullScan, Resources.ScanCleanup, Resources.RebootNeededScript, Resources.CustomerSupportDiagnostics });
                scriptsManager.Install();
                FrameworkLogger.Instance.Info("Scripts installed", Verbosity.All);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Creates or corrects one remote monitor in the child group made by CreateGroups. The two
        /// alert templates and the group are looked up by name. If one of them is missing, the null
        /// it returns causes an exception on use, which is logged by the catch at the end.
        /// </summary>
        private void CreateRemoteMonitors()
        {
            try
            {
                DatabaseEditor alertTemplatesEditor = new DatabaseEditor("AlertTemplate", typeof(AlertTemplate), _host);
                DatabaseEditor groupsEditor = new DatabaseEditor("mastergroups", typeof(MasterGroup), _host);
                DatabaseEditor groupAgentsEditor = new DatabaseEditor("groupagents", typeof(GroupAgents), _host);

                // Both alert templates and the "Belnetia SecureAnywhere" group are looked up by
                // name. The group is created earlier in CreateGroups and must already exist.
                var alertTemplateAutofixRestart = (AlertTemplate)alertTemplatesEditor.SelectOne("~Autofix Action Restart Service", "Name");
                var alertTemplateTicketCreation = (AlertTemplate)alertTemplatesEditor.SelectOne("Default - Create Automate Ticket", "Name");

                var group = (MasterGroup)groupsEditor.SelectOne("Belnetia SecureAnywhere", "Name");

                var remoteMonitorProcessNotRunning = (GroupAgents)groupAgentsEditor.SelectOne("Belnetia Process Not Running", "Name");
                if (remoteMonitorProcessNotRunning == null)
                {
                    // SearchID is the group's AutoJoinScript, which CreateGroups set to the
                    // antivirus search's SensID. The monitor and the group therefore share one
                    // search.
                    remoteMonitorProcessNotRunning = new GroupAgents
                    {
                        GroupID = group.GroupID.Value,
                        SearchID = group.AutoJoinScript,
                        Name = "Belnetia Process Not Running",
                        CheckAction = 6,
                        AlertAction = alertTemplateTicketCreation.AlertActionID,
                        AlertMessage = "%NAME% %STATUS% on %CLIENTNAME%\\%COMPUTERNAME% at %LOCATIONNAME% for %FIELDNAME% result %RESULT%.!!!%NAME% %STATUS% on %CLIENTNAME%\\%COMPUTERNAME% at %LOCATIONNAME% for %FIELDNAME% result %RESULT%.",
                        ContactID = 0,
                        Interval = 300,
                        Where = "127.0.0.1",
                        What = "5",
                        DataOut = "wrsa",
                        Comparor = 1,
                        DataIn = "1",
                        IDField = "",
                        AlertStyle = 1,
                        ScriptID = 0,
                        DataCollector = "",
                        Category = 9,
                        TicketCategory = 100,
                        ScriptTarget = 1
                    };
                    // Insert with false adds a new row. It is only reached when no monitor with
                    // this name exists.
                    groupAgentsEditor.Insert(remoteMonitorProcessNotRunning, false);

                    FrameworkLogger.Instance.Info($"Created remote monitor (Belnetia Process Not Running) in group Belnetia SecureAnywhere", Verbosity.All);
                }
                else
                {
                    // An existing monitor is left as it is, apart from two corrections. The group
                    // is moved back if it differs, and the autofix alert action is replaced by the
                    // ticket action.
                    bool update = false;
                    if (remoteMonitorProcessNotRunning.GroupID != group.GroupID.Value)
                    {
                        remoteMonitorProcessNotRunning.GroupID = group.GroupID.Value;
                        update = true;
                        FrameworkLogger.Instance.Info($"Moving remote monitor (Belnetia Process Not Running) to group Belnetia SecureAnywhere", Verbosity.All);
                    }
                    // Only the autofix template's action is swapped. Any other alert action that
                    // was chosen for the monitor is kept.
                    if (remoteMonitorProcessNotRunning.AlertAction == alertTemplateAutofixRestart.AlertActionID)
                    {
                        remoteMonitorProcessNotRunning.AlertAction = alertTemplateTicketCreation.AlertActionID;
                        update = true;
                        FrameworkLogger.Instance.Info($"Changing remote monitor (Belnetia Process Not Running) alert template to Default - Create Automate Ticket", Verbosity.All);
                    }


                    // Writes back only when at least one of the two corrections applied, so an
                    // unchanged monitor causes no database write.
                    if (update)
                    {
                        groupAgentsEditor.Insert(remoteMonitorProcessNotRunning, true);
                    }
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Defines six internal monitors and installs them through MonitorManager. Every monitor
        /// has Overwrite set to false.
        /// </summary>
        private void CreateMonitors()
        {
            try
            {
                // Three monitors carry an alert template name, an INSERT for that template, a
                // script name and a numeric argument. Whether and when the INSERT runs is left to
                // Monitor and MonitorManager.
                string alertTemplateSql = "INSERT INTO " +
                "`alerttemplate` (" +
                "`Name`, " +
                "`Comment`, " +
                "`Last_User`, " +
                "`Last_Date`, " +
                "`Permission`, " +
                "`EditPermission`, " +
                "`GUID`" +
                ") values(" +
                "'Belnetia - Active Threat'," +
                "'Creates ticket and issues a scan with cleanup.'," +
                "'Admin'," +
                "'2013-09-20 11:18:14'," +
                "'','', " +
                "'427d449d-4c6d-4679-9dd5-295b87c6014f')";

                Monitor monitorActiveInfections = new Monitor(Resources.Active_Infections, 
                                                              "Belnetia - Active Threat", 
                                                              alertTemplateSql, 
                                                              "Belnetia 3.0 - Trigger Scan With Cleanup",  
                                                              1536)
                {
                    Overwrite = false
                };

                Monitor monitorNotInstalled = new Monitor(Resources.Not_Installed, 
                                                          "Belnetia - Install Agent", 
                                                          "INSERT INTO " +
                                                                        "`alerttemplate` (" +
                                                                        "`Name`, " +
                                                                        "`Comment`, " +
                                                                        "`Last_User`, " +
                                                                        "`Last_Date`, " +
                                                                        "`Permission`, " +
                                                                        "`EditPermission`, " +
                                                                        "`GUID`" +
                                                                        ") values(" +
                                                                        "'Belnetia - Install Agent'," +
                                                                        "'Install Belnetia SecureAnywhere agent on endpoint.'," +
                                                                        "'Admin'," +
                                                                        "'2013-09-20 11:18:14'," +
                                                                        "'','', " +
                                                                        "'206d5a23-d148-42d1-984b-b5bc475a90e8')",
                                                                        "Belnetia 3.0 - Install SecureAnywhere", 
                                                                        512)
                {
                    Overwrite = false
                };

                Monitor monitorRebootNeeded = new Monitor(Resources.Reboot_Needed, 
                                                          "Belnetia - Reboot", 
                                                          "INSERT INTO " +
                                                                        "`alerttemplate` (" +
                                                                        "`Name`, " +
                                                                        "`Comment`, " +
                                                                        "`Last_User`, " +
                                                                        "`Last_Date`, " +
                                                                        "`Permission`, " +
                                                                        "`EditPermission`, " +
                                                                        "`GUID`" +
                                                                        ") values(" +
                                                                        "'Belnetia - Reboot', " +
                                                                        "'Prompts user for reboot.', " +
                                                                        "'Admin', " +
                                                                        "'2017-02-08 14:01:43', " +
                                                                        "'', " +
                                                                        "'', " +
                                                                        "'a76d2514-6e09-4fb5-b1a4-2c1f5254c6c0')",
                                                                        "Belnetia 3.0 - Reboot Needed", 
                                                                        512)
                {
                    Overwrite = false
                };

                // The other three monitors pass null for the template, the SQL and the script, and
                // -1 for the number.
                Monitor monitorAttentionRequired = new Monitor(Resources.Attention_Required, null, null, null, -1)
                {
                    Overwrite = false
                };

                Monitor monitorLicenseExpired = new Monitor(Resources.License_Expired, null, null, null, -1)
                {
                    Overwrite = false
                };

                Monitor monitorStaleAgents = new Monitor(Resources.Stale_Agents, null, null, null, -1)
                {
                    Overwrite = false
                };

                List<Monitor> monitors = new List<Monitor>
                { 
                    monitorActiveInfections, 
                    monitorAttentionRequired,
                    monitorLicenseExpired, 
                    monitorNotInstalled, 
                    monitorRebootNeeded,
                    monitorStaleAgents
                };
                // The monitors are installed through the DatabaseContext, not the raw host access.
                MonitorManager monitorManager = new MonitorManager(monitors, _databaseContext);
                monitorManager.Install();
                FrameworkLogger.Instance.Info("Monitors installed", Verbosity.All);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Creates or repairs the 'Antivirus Software' search folder and the antivirus search that
        /// finds computers with a WRSVC service. There is no try, so an exception passes into
        /// Initialize.
        /// </summary>
        private void CreateSearches()
        {
            FrameworkLogger.Instance.Info("Starting search installation", Verbosity.All);

            // search folder
            var query = new ParameterizedQuery
            {
                Query = "SELECT `FolderID` FROM `searchfolders` WHERE `Name` = 'Antivirus Software'"
            };
            // ParameterizedScalarQuery returns a string. A null or empty result is treated as
            // meaning that the folder does not exist.
            var folderId = _host.ParameterizedScalarQuery(query);
            if (string.IsNullOrEmpty(folderId))
            {
                FrameworkLogger.Instance.Info("Adding AntiVirus Software folder", Verbosity.All);
                string sql = "INSERT INTO `searchfolders` (`Name`, `GUID`) VALUES ('Antivirus Software', 'ed8d6b5a-e312-44a6-aa3f-14ff17eb3228');";
                _host.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
            }
            // The same lookup is run again so that the folder ID is known even when it was only
            // just inserted.
            var searchFolderId = _host.ParameterizedScalarQuery(query);

            query = new ParameterizedQuery { Query = "SELECT `FolderID` FROM `sensorchecks` WHERE `Name` = 'Anti Virus - Belnetia SecureAnywhere'" };
            // The search's FolderID is compared with the folder's ID to decide whether the search
            // has to be moved.
            string currentSearchFolderId = _host.ParameterizedScalarQuery(query);
            if (string.IsNullOrEmpty(currentSearchFolderId))
            {
                FrameworkLogger.Instance.Info("Adding Anti Virus - Belnetia SecureAnywhere search", Verbosity.All);
                // The folder ID is concatenated into the VALUES list. If both lookups came back
                // empty, the FolderID slot is left blank.
                string addSearch = "INSERT INTO `sensorchecks` (`Name`, `SQL`, `QueryType`, `ListDATA`, `FolderID`, `GUID`) VALUES ('Anti Virus - Belnetia SecureAnywhere', 'Select DISTINCT Computers.ComputerID, Clients.Name as `Client Name`, Computers.Name as ComputerName, Computers.Domain, Computers.UserName, Services.`Name` as `Services_Name` from Computers, Clients, Services Where Computers.ClientID = Clients.ClientID and Services.ComputerID = Computers.ComputerID and ((Services.`Name` = \"WRSVC\"))', 4, 'Related - Services|Name (Services)|=|WRSVC|=||=|^', " + searchFolderId + ", '39f22a45-1869-4568-9d67-12079eccb252');";
                FrameworkLogger.Instance.Info(addSearch, Verbosity.All);
                _host.ParameterizedNonQuery(new ParameterizedQuery { Query = addSearch });
            }
            else if (!currentSearchFolderId.Equals(searchFolderId))
            {
                FrameworkLogger.Instance.Info("Updating Anti Virus - Belnetia SecureAnywhere search folder location", Verbosity.All);
                // Only FolderID is changed. The search's SQL and list data keep whatever values
                // they already have.
                string updateSearch = "UPDATE `sensorchecks` SET `FolderID` = '" + searchFolderId + "' WHERE `Name` = 'Anti Virus - Belnetia SecureAnywhere'";
                _host.ParameterizedNonQuery(new ParameterizedQuery { Query = updateSearch });
            }
            else
            {
                FrameworkLogger.Instance.Info("Anti Virus - Belnetia SecureAnywhere search already exists", Verbosity.All);
            }
        }

        /// <summary>
        /// Builds a two-level group tree: a parent group 'AntiVirus Management' and a child group
        /// beneath it that auto-joins through the antivirus search. The method returns early when
        /// the search or the parent group cannot be found.
        /// </summary>
        private void CreateGroups()
        {
            try
            {
                FrameworkLogger.Instance.Info("Starting groups installation", Verbosity.All);

                string query = "SELECT `SensID` FROM `sensorchecks` WHERE `Name` = 'Anti Virus - Belnetia SecureAnywhere'";
                ParameterizedQuery sensorCheckQuery = new ParameterizedQuery { Query = query };
                string sensId = _host.ParameterizedScalarQuery(sensorCheckQuery);
                // Without the search there is nothing to auto-join on, so no group is created or
                // changed. CreateRemoteMonitors will then find no group either.
                if (string.IsNullOrEmpty(sensId))
                {
                    FrameworkLogger.Instance.Info("Cannot continue group installation as there is no Anti Virus - Belnetia SecureAnywhere, which is required for the AutoJoinScript", Verbosity.All);
                    return;
                }
                string autoJoinScript = sensId;

                query = "SELECT `groupid` FROM `mastergroups` WHERE `Name` = 'AntiVirus Management'";
                ParameterizedQuery groupSQLQuery = new ParameterizedQuery { Query = query };
                string groupId = _host.ParameterizedScalarQuery(groupSQLQuery);

                if (string.IsNullOrEmpty(groupId))
                {
                    FrameworkLogger.Instance.Info("Adding Anti-Virus Management group", Verbosity.All);
                    // The parent is created as a top-level group: ParentID 0, depth 0, Parents ','
                    // and AutoJoinScript 0.
                    query = "INSERT INTO `mastergroups` (`ParentID`, `Parents`, `Children`, `depth`, `Name`, `FullName`, `Permissions`, `Template`, `AutoJoinScript`, `Master`, `LimitToParent`, `Control`, `ControlID`, `MaintenanceID`, `GroupType`, `Priority`, `GUID`) VALUES (0, ',', ',', 0, 'AntiVirus Management', 'AntiVirus Management', 0, 0, 0, 2, 0, 0, 0, 0, 0, 5, '34fceb1e-adb5-424e-a518-dbd2081fe3b5')";
                    _host.ParameterizedNonQuery(new ParameterizedQuery { Query = query });
                }
                else
                {
                    // Lets clear out the AutoJoinScript in case an old version is set in there from previous versions
                    query = "UPDATE `mastergroups` SET `AutoJoinScript` = '0' WHERE `Name` = 'AntiVirus Management'";
                    _host.ParameterizedNonQuery(new ParameterizedQuery { Query = query });
                }

                // The parent ID is re-read after the insert or update, so the child can reference
                // a parent that was just created.
                string parentId = _host.ParameterizedScalarQuery(groupSQLQuery);
                if (string.IsNullOrEmpty(parentId))
                {
                    FrameworkLogger.Instance.Info("cannot create groups, the AntiVirus Management group does not exist.", Verbosity.All);
                    return;
                }

                query = "SELECT `groupid` FROM `mastergroups` WHERE `Name` = 'Belnetia SecureAnywhere'";
                groupSQLQuery = new ParameterizedQuery { Query = query };
                groupId = _host.ParameterizedScalarQuery(groupSQLQuery);

                if (string.IsNullOrEmpty(groupId))
                {
                    FrameworkLogger.Instance.Info("Adding Belnetia SecureAnywhere group", Verbosity.All);
                    // For a parent ID of 42, the child gets ParentID 42, Parents ',42,', depth 1,
                    // and the FullName 'AntiVirus Management.' followed by its own name.
                    query = "INSERT INTO `mastergroups` (`ParentID`, `Parents`, `Children`, `depth`, `Name`, `FullName`, `Permissions`, `Template`, `AutoJoinScript`, `Master`, `LimitToParent`, `Control`, `ControlID`, `MaintenanceID`, `GroupType`, `Priority`, `GUID`) VALUES (" + parentId +", '," + parentId + ",', ',', 1, 'Belnetia SecureAnywhere', 'AntiVirus Management.Belnetia SecureAnywhere', 0, 0, '" + autoJoinScript + "', 0, 1, 0, 0, 0, 0, 5, 'e5406f3e-fdd9-11e2-a4a0-0050568b6e7c')";
                    _host.ParameterizedNonQuery(new ParameterizedQuery { Query = query });
                }
                else
                {
                    // Update autojoin & group names
                    query = "UPDATE `mastergroups` SET `AutoJoinScript` = '" + autoJoinScript + "', `ParentID` = '" + parentId + "', `Parents` = '," + parentId + ",' WHERE `Name` = 'Belnetia SecureAnywhere'";
                    _host.ParameterizedNonQuery(new ParameterizedQuery { Query = query });
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Adds the deactivate-computer audit action at Level 3 unless an action with that name
        /// already exists. There is no try, so an exception passes into Initialize.
        /// </summary>
        private void CreateAuditActionDefinitions()
        {
            // The name from resources is concatenated into the WHERE filter. The variable is
            // declared dynamic because FirstOrDefault returns object here.
            dynamic deactivateComputerAction = _databaseContext.Table("auditactions", typeof(AuditActions)).SelectAll("WHERE Name = '" + Resources.DeactivateComputer + "'").FirstOrDefault();
            if (deactivateComputerAction == null)
            {
                deactivateComputerAction = new AuditActions
                {
                    Name = Resources.DeactivateComputer,
                    Level = 3
                };

                _databaseContext.Table("auditactions", typeof(AuditActions)).Insert(deactivateComputerAction, false);
            }
        }

        /// <summary>
        /// Stops and disposes the main plugin timer first, then the token refresh timer. Both
        /// fields must have been assigned by Initialize.
        /// </summary>
        public void Decommision()
        {
            FrameworkLogger.Instance.Info("Disposing MPT", Verbosity.All);
            _mainPluginTimer.Stop();
            _mainPluginTimer.Dispose();

            FrameworkLogger.Instance.Info("Disposing Token Refresh Timer", Verbosity.All);
            _tokenRefreshTimer.Stop();
            _tokenRefreshTimer.Dispose();
        }

        public void Syncronize()
        {
        }

        /// <summary>
        /// Upserts one row into `remotecommands`, always at Level 0. When the key already exists,
        /// ON DUPLICATE KEY UPDATE overwrites the name, description and level, so repeated calls do
        /// not add rows.
        /// </summary>
        public void CreateRemoteCommand(string name, string id, string description)
        {
            var query = new ParameterizedQuery
            {
                Query = "INSERT INTO `remotecommands` (`ID`, `Name`, `Description`, `Level`) VALUES (@ID, @Name, @Description, @Level) ON DUPLICATE KEY UPDATE `ID`=@ID, `Name`=@Name, `Description`=@Description, `Level`=@Level;",
                Parameters = new List<IQueryParameter>
                        {
                            new QueryParameter("@ID", id),
                            new QueryParameter("@Name", name),
                            new QueryParameter("@Description", description),
                            new QueryParameter("@Level", "0")
                        }
            };

            _host.ParameterizedNonQuery(query);
        }

        /// <summary>
        /// Adds settings row Id 1 if it is missing. INSERT IGNORE leaves an existing row untouched,
        /// so this is safe to run on every start-up.
        /// </summary>
        private void InsertDefaultRowsIntoDatabase()
        {
            try
            {
                ParameterizedQuery query = new ParameterizedQuery();
                query.Query = $"INSERT IGNORE INTO {DatabaseSchema.Settings} (Id) VALUES (1);";
                _host.ParameterizedNonQuery(query);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Gives the old global key to every old client that had auto-deploy switched on but no
        /// keycode of its own.
        /// </summary>
        private void MigrateGlobalKey()
        {
            try
            {
                ParameterizedQuery query = new ParameterizedQuery();
                query.Query = "SELECT `Value` FROM `properties` WHERE `Name`='plugin_belnetia_key';";
                DataSet dataSet = _host.ParameterizedQuery(query);
                // Any missing property row, missing result table or empty key ends the method
                // without making changes.
                if (dataSet.Tables.Count <= 0)
                    return;

                List<string> clientIds = new List<string>();
                string globalKey = "";
                
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    globalKey = dataSet.Tables[0].Rows[0]["Value"].ToString();
                    if (string.IsNullOrEmpty(globalKey))
                        return;
                    
                    query = new ParameterizedQuery { Query = "SELECT * FROM `plugin_belnetia_clientsettings`;" };
                    dataSet = _host.ParameterizedQuery(query);
                    if (dataSet.Tables.Count <= 0)
                        return;

                    if (dataSet.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow row in dataSet.Tables[0].Rows)
                        {
                            // Only the exact string "1" counts as enabled. For example, client 7
                            // with autoDeploy "1" and an empty Keycode gets the global key, while
                            // client 8 with autoDeploy "0" is skipped.
                            if ((row["autoDeploy"].ToString() == "1") && (string.IsNullOrEmpty(row["Keycode"].ToString())))
                                clientIds.Add(row["ClientID"].ToString());
                        }
                    }

                    foreach (string clientId in clientIds)
                    {
                        // ON DUPLICATE KEY UPDATE changes only the keycode. The client's other
                        // columns, such as the AutoDeployEnabled value copied by
                        // Migrate25To30Database, are left as they are.
                        ParameterizedQuery query2 = new ParameterizedQuery
                        {
                            Query = $"INSERT INTO `plugin_belnetia3_clients` (`ClientId`, `BelnetiaSiteKeycode`) VALUES (@ClientId, @BelnetiaSiteKeycode) ON DUPLICATE KEY UPDATE `BelnetiaSiteKeycode`=VALUES(BelnetiaSiteKeycode);",
                            Parameters = new List<IQueryParameter>
                            {
                                new QueryParameter("@ClientId", clientId),
                                new QueryParameter("@BelnetiaSiteKeycode", globalKey)
                            }
                        };
                        _host.ParameterizedNonQuery(query2);
                    }
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Copies five old tables into the new schema, then copies the old group names onto the
        /// clients. Any exception in the outer try ends the copy before SetMigrationComplete, so
        /// the whole copy runs again on the next start-up.
        /// </summary>
        private void Migrate25To30Database()
        {
            try
            {
                // The unique identifier defaults to "0". Its lookup has its own try, so a missing
                // or unreadable property still lets the rest of the copy proceed.
                string uid = "0";
                try
                {
                    ParameterizedQuery uidQuery = new ParameterizedQuery
                    {
                        Query = "SELECT `value` FROM `properties` WHERE `Name`='plugin_belnetia_uid';"
                    };
                    DataSet uidDataSet = _host.ParameterizedQuery(uidQuery);
                    if (uidDataSet.Tables.Count > 0 && uidDataSet.Tables[0].Rows.Count > 0)
                    {
                        uid = uidDataSet.Tables[0].Rows[0]["value"].ToString();
                    }
                } catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                }

                // The five statements return one result table each, in the order listed. Indexes 0
                // to 4 below depend on that order.
                ParameterizedQuery query = new ParameterizedQuery
                {
                    Query = "SELECT * FROM `plugin_belnetia_globalsettings`;" +
                            "SELECT * FROM `plugin_belnetia_clientsettings`;" +
                            "SELECT * FROM `plugin_belnetia_computerdata`;" +
                            "SELECT * FROM `plugin_belnetia_computersettings`;" +
                            "SELECT * FROM `plugin_belnetia_locationsettings`;"
                };
                DataSet dataSet = _host.ParameterizedQuery(query);
                // With no result tables, the method returns before SetMigrationComplete, so the
                // copy is tried again on the next start-up.
                if (dataSet.Tables.Count <= 0)
                    return;

                if (dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0)
                {
                    // The old global settings are taken from their first row only; an empty table
                    // has none to copy.
                    DataRow globalSettingsRow = dataSet.Tables[0].Rows[0];
                    // Each old setting is copied into its renamed new column. The uid is stored as
                    // EnableUniqueIdentifier.
                    var query2 = new ParameterizedQuery
                    {
                        Query = "INSERT INTO `plugin_belnetia3_settings` (`EnableAlertsAttentionRequired`, `EnableRebootPopupsAttentionRequired`, `EnableAlertsWhenInfected`, `EnableAlertsWhenInfectedHoursSelected`, `EnableAlertsWhenEndpointStale`, `EnableAlertsWhenEndpointStaleDaysSelected`, `EnableExpiredLicenseAlerts`, `EnableUniqueIdentifier`)" + " " +
                                "VALUES (@EnableAlertsAttentionRequired, @EnableRebootPopupsAttentionRequired, @EnableAlertsWhenInfected, @EnableAlertsWhenInfectedHoursSelected, @EnableAlertsWhenEndpointStale, @EnableAlertsWhenEndpointStaleDaysSelected, @EnableExpiredLicenseAlerts, @EnableUniqueIdentifier)" + " " +
                                "ON DUPLICATE KEY UPDATE `EnableAlertsAttentionRequired`=VALUES(`EnableAlertsAttentionRequired`), `EnableRebootPopupsAttentionRequired`=VALUES(`EnableRebootPopupsAttentionRequired`), `EnableAlertsWhenInfected`=VALUES(`EnableAlertsWhenInfected`), `EnableAlertsWhenInfectedHoursSelected`=VALUES(`EnableAlertsWhenInfectedHoursSelected`), `EnableAlertsWhenEndpointStale`=VALUES(`EnableAlertsWhenEndpointStale`), `EnableAlertsWhenEndpointStaleDaysSelected`=VALUES(`EnableAlertsWhenEndpointStaleDaysSelected`), `EnableExpiredLicenseAlerts`=VALUES(`EnableExpiredLicenseAlerts`), `EnableUniqueIdentifier`=VALUES(`EnableUniqueIdentifier`);",
                        Parameters = new List<IQueryParameter>
                            {
                                new QueryParameter("@EnableAlertsAttentionRequired", globalSettingsRow["needsattentionenabled"].ToString()),
                                new QueryParameter("@EnableRebootPopupsAttentionRequired", globalSettingsRow["rebootpopupenabled"].ToString()),
                                new QueryParameter("@EnableAlertsWhenInfected", globalSettingsRow["stayinfectedenabled"].ToString()),
                                new QueryParameter("@EnableAlertsWhenInfectedHoursSelected", globalSettingsRow["stayinfectedtime"].ToString()),
                                new QueryParameter("@EnableAlertsWhenEndpointStale", globalSettingsRow["staleendpointenabled"].ToString()),
                                new QueryParameter("@EnableAlertsWhenEndpointStaleDaysSelected", globalSettingsRow["staleendpointtime"].ToString()),
                                new QueryParameter("@EnableExpiredLicenseAlerts", globalSettingsRow["expiredlicenseenabled"].ToString()),
                                new QueryParameter("@EnableUniqueIdentifier", uid)
                            }
                    };
                    _host.ParameterizedNonQuery(query2);
                }

                if (dataSet.Tables[1] != null)
                {
                    foreach (DataRow row in dataSet.Tables[1].Rows)
                    {
                        // ON DUPLICATE KEY UPDATE means a client that already exists in the new
                        // table has its keycode and auto-deploy value replaced by the old values.
                        ParameterizedQuery query2 = new ParameterizedQuery
                        {
                            Query = "INSERT INTO `plugin_belnetia3_clients` (`ClientId`, `BelnetiaSiteKeycode`, `AutoDeployEnabled`)" + " " +
                                    "VALUES (@ClientId, @BelnetiaSiteKeycode, @AutoDeployEnabled)" + " " +
                                    "ON DUPLICATE KEY UPDATE `BelnetiaSiteKeycode`=VALUES(`BelnetiaSiteKeycode`), `AutoDeployEnabled`=VALUES(`AutoDeployEnabled`);",
                            Parameters = new List<IQueryParameter>
                            {
                                new QueryParameter("@ClientId", row["ClientId"].ToString()),
                                new QueryParameter("@BelnetiaSiteKeycode", row["Keycode"].ToString()),
                                new QueryParameter("@AutoDeployEnabled", row["autoDeploy"].ToString())
                            }
                        };
                        _host.ParameterizedNonQuery(query2);
                    }
                }

                // The two computer tables both write into plugin_belnetia3_computers and update
                // different columns, so neither overwrites the other.
                if (dataSet.Tables[2] != null)
                {
                    foreach (DataRow row in dataSet.Tables[2].Rows)
                    {
                        ParameterizedQuery query2 = new ParameterizedQuery
                        {
                            Query = "INSERT INTO `plugin_belnetia3_computers` (`ComputerId`, `SystemStateUpdated`)" + " " +
                                    "VALUES (@ComputerId, @SystemStateUpdated)" + " " +
                                    "ON DUPLICATE KEY UPDATE `SystemStateUpdated`=VALUES(`SystemStateUpdated`);",
                            Parameters = new List<IQueryParameter>
                            {
                                new QueryParameter("@ComputerId", row["ComputerID"].ToString()),
                                new QueryParameter("@SystemStateUpdated", HelperMethods.ToSqlDateTime(Convert.ToDateTime(row["lastUpdate"].ToString()).ToString(CultureInfo.InvariantCulture), "MM/DD/YYYY HH:MM:SS"))
                            }
                        };
                        _host.ParameterizedNonQuery(query2);
                    }
                }

                if (dataSet.Tables[3] != null)
                {
                    foreach (DataRow row in dataSet.Tables[3].Rows)
                    {
                        ParameterizedQuery query2 = new ParameterizedQuery
                        {
                            Query = "INSERT INTO `plugin_belnetia3_computers` (`ComputerId`, `AutoDeploy`, `AutomateScans`)" + " " +
                                    "VALUES (@ComputerId, @AutoDeploy, @AutomateScans)" + " " +
                                    "ON DUPLICATE KEY UPDATE `AutoDeploy`=VALUES(`AutoDeploy`), `AutomateScans`=VALUES(`AutomateScans`);",
                            Parameters = new List<IQueryParameter>
                            {
                                new QueryParameter("@ComputerId", row["ComputerID"].ToString()),
                                new QueryParameter("@AutoDeploy", row["WRInstall"].ToString()),
                                new QueryParameter("@AutomateScans", row["WRScan"].ToString())
                            }
                        };
                        _host.ParameterizedNonQuery(query2);
                    }
                }

                if (dataSet.Tables[4] != null)
                {
                    foreach (DataRow row in dataSet.Tables[4].Rows)
                    {
                        // The old per-location auto-deploy flag is upserted into the new locations
                        // table by LocationId.
                        ParameterizedQuery query2 = new ParameterizedQuery
                        {
                            Query = "INSERT INTO `plugin_belnetia3_locations` (`LocationId`, `AutoDeploy`)" + " " +
                                    "VALUES (@LocationId, @AutoDeploy)" + " " +
                                    "ON DUPLICATE KEY UPDATE `AutoDeploy`=VALUES(`AutoDeploy`);",
                            Parameters = new List<IQueryParameter>
                            {
                                new QueryParameter("@LocationId", row["LocationID"].ToString()),
                                new QueryParameter("@AutoDeploy", row["autoDeploy"].ToString())
                            }
                        };
                        _host.ParameterizedNonQuery(query2);
                    }
                }

                // Set Group Name onto Client
                query = new ParameterizedQuery { Query = "SELECT `ClientId`, `BelnetiaGroup` as `BelnetiaGroupName` FROM `plugin_belnetia_clientsettings`;" };
                // A second query, separate from the five above, reads the old group name under an
                // alias.
                dataSet = _host.ParameterizedQuery(query);
                if (dataSet.Tables.Count <= 0)
                    return;

                if (dataSet.Tables[0] != null)
                {
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        string groupName = row["BelnetiaGroupName"].ToString();
                        // Clients whose old group name is empty keep whatever group names they
                        // already have in the new table.
                        if (groupName != "" )
                        {
                            string clientId = row["ClientId"].ToString();

                            // The single old group name is written to both the workstation and the
                            // server group-name columns.
                            ParameterizedQuery query2 = new ParameterizedQuery
                            {
                                Query = "UPDATE `plugin_belnetia3_clients` SET `WorkstationBelnetiaGroupName`=@BelnetiaGroupName, `ServerBelnetiaGroupName`=@BelnetiaGroupName WHERE `ClientId`=@ClientId;",
                                Parameters = new List<IQueryParameter>
                                {
                                    new QueryParameter("@ClientId", clientId),
                                    new QueryParameter("@BelnetiaGroupName", groupName)
                                }
                            };

                            _host.ParameterizedNonQuery(query2);
                        }
                    }
                }

                // Marked complete only when every step above went through; after a step threw,
                // the copy is tried again on the next start-up.
                SetMigrationComplete();
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Inverts every stored AutoDeploy flag while the migration version is below 1, then always
        /// stores Resources.PluginMigrationVersion. Because of this, the inversion repeats on a
        /// later start-up only if that stored value is below 1.
        /// </summary>
        private void MigrateAutoDeploy()
        {
            if (GetMigrationVersion() < 1)
            {
                InvertAutoDeploySettings();
            }

            UpdateMigrationVersion(Resources.PluginMigrationVersion);
        }

        /// <summary>
        /// Removes the three monitors with these exact names while the stored migration version is
        /// below 2. The version check itself is outside the try, so an exception from that check
        /// passes into Initialize.
        /// </summary>
        private void DeleteNotInstalledActiveInfectionsStaleAgentsMonitors()
        {
            if (GetMigrationVersion() < 2)
            {
                try
                {
                    // LIKE patterns without wildcards match whole names, so only these three names
                    // are deleted. All three statements are sent in one call.
                    string sql = "DELETE FROM `agents` WHERE `Name` LIKE 'Belnetia 3 - Not Installed'; " +
                                 "DELETE FROM `agents` WHERE `Name` LIKE 'Belnetia 3 - Active Infection'; " +
                                 "DELETE FROM `agents` WHERE `Name` LIKE 'Belnetia 3 - Stale Agents';";
                    _host.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
                }
                catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                }
            }
        }

        /// <summary>
        /// Updates only row Id 1. If that row does not exist, the update changes nothing and the
        /// version stays unrecorded.
        /// </summary>
        private void UpdateMigrationVersion(string migrationVersion)
        {
            ParameterizedQuery query = new ParameterizedQuery
            {
                Query = "UPDATE `plugin_belnetia3_settings` SET `MigrationVersion`=@MigrationVersion WHERE `Id`=1;",
                Parameters = new List<IQueryParameter>
                {
                    new QueryParameter("@MigrationVersion", migrationVersion)
                }
            };
            _host.ParameterizedNonQuery(query);
        }

        /// <summary>
        /// Returns the stored migration version, or 0 when the column is missing, no result table
        /// comes back, or the value is NULL or empty.
        /// </summary>
        private int GetMigrationVersion()
        {
            // The column is checked first because a settings table from before the column existed
            // would make the SELECT fail.
            if (MigrationVersionColumnExists())
            {
                ParameterizedQuery query = new ParameterizedQuery
                {
                    Query = "SELECT `MigrationVersion` FROM `plugin_belnetia3_settings` WHERE `Id`=1;",
                };
                DataSet dataSet = _host.ParameterizedQuery(query);
                if (dataSet.Tables.Count <= 0)
                    return 0;

                if (dataSet.Tables[0] != null)
                {
                    // Expects row Id 1 to exist. With no rows, Rows[0] throws. A non-numeric value
                    // makes Convert.ToInt32 throw.
                    if (!string.IsNullOrEmpty(dataSet.Tables[0].Rows[0]["MigrationVersion"].ToString()))
                    {
                        return Convert.ToInt32(dataSet.Tables[0].Rows[0]["MigrationVersion"].ToString());
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Looks the column up in information_schema, restricted to the schema named 'labtech'.
        /// Under any other schema name this returns false, and the migration version reads as 0.
        /// </summary>
        private bool MigrationVersionColumnExists()
        {
            ParameterizedQuery query = new ParameterizedQuery
            {
                Query = "SELECT * FROM information_schema.columns WHERE table_schema = 'labtech' AND table_name = 'plugin_belnetia3_settings' AND column_name = 'MigrationVersion' LIMIT 1;"
            };
            DataSet dataSet = _host.ParameterizedQuery(query);
            if (dataSet.Tables.Count <= 0)
                return false;

            if (dataSet.Tables[0] != null)
            {
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                    
            }
            
            return false;
        }

        /// <summary>
        /// Flips AutoDeploy on every location and computer row: 1 becomes 0, and any other number
        /// becomes 1. For example, 0 becomes 1, 1 becomes 0 and 2 becomes 1.
        /// </summary>
        private void InvertAutoDeploySettings()
        {
            ParameterizedQuery query = new ParameterizedQuery { Query = "SELECT * FROM `plugin_belnetia3_locations`; SELECT * FROM `plugin_belnetia3_computers`;" };
            DataSet dataSet = _host.ParameterizedQuery(query);
            if (dataSet.Tables.Count <= 0)
            { 
                return;
            }

            if (dataSet.Tables[0] != null)
            {
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    ParameterizedQuery query2 = new ParameterizedQuery
                    {
                        Query = $"UPDATE `plugin_belnetia3_locations` SET `AutoDeploy`=@AutoDeploy WHERE `LocationId`={row["LocationId"]};",
                        Parameters = new List<IQueryParameter>
                        {
                            new QueryParameter("@AutoDeploy", Convert.ToInt32(row["AutoDeploy"].ToString()) == 1 ? "0" : "1" )
                        }
                    };
                    _host.ParameterizedNonQuery(query2);
                }
            }

            if (dataSet.Tables[1] != null)
            {
                foreach (DataRow row in dataSet.Tables[1].Rows)
                {
                    ParameterizedQuery query2 = new ParameterizedQuery
                    {
                        Query = $"UPDATE `plugin_belnetia3_computers` SET `AutoDeploy`=@AutoDeploy WHERE `ComputerId`={row["ComputerId"]};",
                        Parameters = new List<IQueryParameter>
                        {
                            new QueryParameter("@AutoDeploy", Convert.ToInt32(row["AutoDeploy"].ToString()) == 1 ? "0" : "1" )
                        }
                    };
                    _host.ParameterizedNonQuery(query2);
                }
            }
        }

        /// <summary>
        /// Sets MigrationComplete to 1 on row Id 1. Check25To30MigrationComplete reads this flag on
        /// the next start-up.
        /// </summary>
        private void SetMigrationComplete()
        {
            ParameterizedQuery query = new ParameterizedQuery
            {
                Query = "UPDATE `plugin_belnetia3_settings` SET `MigrationComplete`=@MigrationComplete WHERE `Id`=1;",
                Parameters = new List<IQueryParameter>
                {
                    new QueryParameter("@MigrationComplete", "1")
                }
            };
            _host.ParameterizedNonQuery(query);
        }

        /// <summary>
        /// True only when row Id 1 holds exactly "1". A NULL reads as an empty string and returns
        /// false, so the copy runs. The method expects the row to exist, because Rows[0] throws
        /// when there is none.
        /// </summary>
        private bool Check25To30MigrationComplete()
        {
            ParameterizedQuery query = new ParameterizedQuery
            {
                Query = "SELECT `MigrationComplete` FROM `plugin_belnetia3_settings` WHERE `Id`=1;",
            };
            DataSet dataSet = _host.ParameterizedQuery(query);
            if (dataSet.Tables.Count <= 0)
                return false;

            if (dataSet.Tables[0] != null)
            {
                if (dataSet.Tables[0].Rows[0]["MigrationComplete"].ToString() == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// The timer callback. It works like RefreshAccessToken, but restarts the timer both after
        /// a normal attempt and after an exception, so refreshing continues after errors.
        /// </summary>
        private void RefreshAccessTokenWithTimerReset()
        {
            try
            {
                _apiModel.Load(false);
                ApiCaller apiCaller = new ApiCaller(_apiModel);
                if (apiCaller.RefreshAccessToken())
                {
                    _apiModel.HasConnection = true;
                    FrameworkLogger.Instance.Info("Refreshed access token.", Verbosity.All);
                }
                else
                {
                    // A refresh that returns false clears HasConnection. An exception leaves
                    // HasConnection at its previous value.
                    _apiModel.HasConnection = false;
                }

                _tokenRefreshTimer.Restart();
            }
            catch (Exception e)
            {
                _tokenRefreshTimer.Restart();

                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// The one-off refresh at start-up. It reloads the model, sets HasConnection from the
        /// result, and logs exceptions instead of throwing them.
        /// </summary>
        private void RefreshAccessToken()
        {
            try
            {
                _apiModel.Load(false);
                ApiCaller apiCaller = new ApiCaller(_apiModel);
                if (apiCaller.RefreshAccessToken())
                {
                    _apiModel.HasConnection = true;
                    FrameworkLogger.Instance.Info("Refreshed access token.", Verbosity.All);
                }
                else
                {
                    _apiModel.HasConnection = false;
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Cleans plugin data for computers that are in the uninstalled view or no longer exist in
        /// `computers`. The two reads here are outside every try, so their exceptions pass up to
        /// CacheAllData. Each of the three sections has its own try, so a failure in one does not
        /// stop the others.
        /// </summary>
        private void ReconcileUninstalled()
        {
            var uninstalled = _databaseContext.Table("plugin_belnetia3_v_uninstalled", typeof(Uninstalled)).SelectAll().Cast<Uninstalled>().ToList();
            // Computer IDs are boxed to object because DeleteNotIn and DeleteIn take a list of
            // objects.
            var computerIds = _databaseContext.Table("computers", typeof(Computers)).SelectAll().Cast<Computers>().ToList().Select(u => (object)u.ComputerID).ToList();

            // Reconcile computers
            try
            {
                if (uninstalled.Any())
                {
                    // The IDs are joined into an IN list. For example, uninstalled computers 2 and
                    // 5 give "2,5".
                    string uninstalledIdsString = string.Join(",", uninstalled.Select(u => u.ComputerID));
                    var uninstalledComputers = _databaseContext.Table("plugin_belnetia3_computers", typeof(PluginBelnetia3ComputersNullable))
                                                               .SelectAll($"WHERE ComputerId IN ({uninstalledIdsString})")
                                                               .Cast<PluginBelnetia3ComputersNullable>()
                                                               .ToList();
                    // Uninstalled computers keep their row, but every agent field is cleared.
                    // ComputerLevelPolicySetting is set to 0 rather than null.
                    foreach (PluginBelnetia3ComputersNullable uninstalledComputer in uninstalledComputers)
                    {
                        uninstalledComputer.ActiveThreats = null;
                        uninstalledComputer.AttentionRequired = null;
                        uninstalledComputer.RealtimeShield = null;
                        uninstalledComputer.Infected = null;
                        uninstalledComputer.RemediationEnabled = null;
                        uninstalledComputer.AgentVersion = null;
                        uninstalledComputer.PolicyName = null;
                        uninstalledComputer.ComputerLevelPolicySetting = 0;
                        uninstalledComputer.IsExpired = null;
                        uninstalledComputer.SystemStateUpdated = null;
                        uninstalledComputer.MachineId = null;
                        uninstalledComputer.EndpointId = null;
                        uninstalledComputer.LastDataRefresh = null;
                        uninstalledComputer.LastSeen = null;
                        uninstalledComputer.IdShieldEnabled = null;
                        uninstalledComputer.OfflineShieldEnabled = null;
                        uninstalledComputer.PhishingShieldEnabled = null;
                        uninstalledComputer.RootkitShieldEnabled = null;
                        uninstalledComputer.UsbShieldEnabled = null;
                        uninstalledComputer.WebThreatShieldEnabled = null;
                        uninstalledComputer.SignatureUpdate = null;
                        uninstalledComputer.ExpirationDate = null;
                        uninstalledComputer.DaysRemaining = null;
                        uninstalledComputer.SilentInstall = null;
                        uninstalledComputer.LastScan = null;
                        uninstalledComputer.LastScanDuration = null;
                        uninstalledComputer.FilesScanned = null;
                        uninstalledComputer.ScheduledScanEnabled = null;
                        uninstalledComputer.ScheduledScanTime = null;
                        uninstalledComputer.TotalScans = null;
                        uninstalledComputer.TotalThreatsRemoved = null;
                        uninstalledComputer.EndpointKeycode = null;
                        
                        _databaseContext.Table("plugin_belnetia3_computers", typeof(PluginBelnetia3ComputersNullable)).Insert(uninstalledComputer, true);
                    }
                }

                // Rows whose computer no longer exists are deleted. For example, with computers
                // {1,2,3} and uninstalled {2}, row 2 is kept with its fields cleared and a row for
                // computer 4 is deleted.
                _databaseContext.Table("plugin_belnetia3_computers", typeof(PluginBelnetia3ComputersNullable)).DeleteNotIn("ComputerID", computerIds);
                
                FrameworkLogger.Instance.Info("Reconciled computer data.", Verbosity.All);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            // Reconcile threat history
            try
            {
                if (uninstalled.Any())
                {
                    // Unlike the computer rows, threat history for uninstalled computers is
                    // deleted outright, along with history for computers that no longer exist.
                    _databaseContext.Table("plugin_belnetia3_threathistory", typeof(PluginBelnetia3ThreatHistory)).DeleteIn("ComputerID", uninstalled.Select(u => (object)u.ComputerID).ToList());
                }

                _databaseContext.Table("plugin_belnetia3_threathistory", typeof(PluginBelnetia3ThreatHistory)).DeleteNotIn("ComputerID", computerIds);

                FrameworkLogger.Instance.Info("Reconciled threat history.", Verbosity.All);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            // Reconcile Policies
            try
            {
                if (uninstalled.Any())
                {
                    // Policy rows are deleted for uninstalled computers and for computers that no
                    // longer exist. Because of this, ResetTempPolicies never sees policies for
                    // those computers.
                    _databaseContext.Table("plugin_belnetia3_computer_policies", typeof(PluginBelnetia3ComputerPolicy)).DeleteIn("ComputerID", uninstalled.Select(u => (object)u.ComputerID).ToList());
                }

                _databaseContext.Table("plugin_belnetia3_computer_policies", typeof(PluginBelnetia3ComputerPolicy)).DeleteNotIn("ComputerID", computerIds);

                FrameworkLogger.Instance.Info("Reconciled policy data.", Verbosity.All);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

        }

        /// <summary>
        /// The plugin name from resources with " - Sync2" appended.
        /// </summary>
        public string Name => String.Concat(Resources.PluginName, " - Sync2");
    }
}
