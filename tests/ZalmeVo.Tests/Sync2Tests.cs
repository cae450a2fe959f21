/*
 * Integration tests that run Sync2's start-up against a fresh database from TestHost and check
 * what it leaves in the host tables. Each test calls Initialize and then Decommision, so the
 * install work is done and the timers it started are stopped before the assertions query anything.
 * Several tests start a second Sync2 on the same database to show that a repeated start-up adds,
 * copies or overwrites nothing. One test drives MainPluginTimer directly through the settings
 * row's flags, and one uses reflection to reach private timer fields and see that Decommision
 * clears them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using ZalmeVo.Core.MainPluginTimer;
using ZalmeVo.LabTech.Server;

namespace ZalmeVo.Tests
{
    public class Sync2Tests
    {
        /// <summary>
        /// Tables whose row counts Counts compares before and after a second start-up. Duplicate
        /// inserts into a table left out of this list would go unnoticed by the repeat-start test.
        /// </summary>
        private static readonly string[] HostTables =
        {
            "lt_scripts", "scriptfolders", "searchfolders", "sensorchecks", "mastergroups", "agents", "alerttemplate",
            "alerttemplates", "groupagents", "auditactions", "remotecommands", "plugin_belnetia3_settings"
        };

        private static string Counts()
        {
            // Joins the row count of each of the twelve tables, in HostTables order, into one
            // comma-separated string, so a single string equality compares every count at once.
            // The order must be the same for the before and after calls.
            return string.Join(",", HostTables.Select(t => TestHost.Scalar($"SELECT COUNT(*) FROM {t}")));
        }

        [Fact]
        public void InitializeInstallsEverythingOnceAndASecondStartAddsNothing()
        {
            var host = TestHost.NewDatabase();
            var sync2 = new Sync2();
            // Decommision right after Initialize stops the timers that start-up began, so nothing
            // runs in the background while the assertions read the database.
            sync2.Initialize(host);
            sync2.Decommision();

            // SHOW FULL TABLES also lists views, which is why the two v_ names can be found. The
            // backslashes escape the underscores, which LIKE would otherwise treat as
            // single-character wildcards.
            var tables = TestHost.Rows("SHOW FULL TABLES LIKE 'plugin\\_belnetia3\\_%'").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToList();
            foreach (var table in new[] { "settings", "api", "sites", "clients", "locations", "computers", "computer_policies", "threathistory", "v_computersdatagrid", "v_uninstalled" })
            {
                Assert.Contains("plugin_belnetia3_" + table, tables);
            }
            // The join on FolderId counts only scripts placed in the plug-in's own script folder,
            // so scripts created in any other folder do not satisfy the expected seven.
            Assert.Equal("7", TestHost.Scalar("SELECT COUNT(*) FROM lt_scripts s JOIN scriptfolders f ON f.FolderID = s.FolderId WHERE f.Name = 'Belnetia SecureAnywhere'"));
            Assert.Equal("1", TestHost.Scalar("SELECT COUNT(*) FROM sensorchecks c JOIN searchfolders f ON f.FolderID = c.FolderID WHERE f.Name = 'Antivirus Software' AND c.Name = 'Anti Virus - Belnetia SecureAnywhere'"));
            // This matches only if the group hangs under the management parent and its
            // AutoJoinScript points at an existing sensor check. An AutoJoinScript of 0 or a
            // missing ParentID makes the count 0.
            Assert.Equal("1", TestHost.Scalar("SELECT COUNT(*) FROM mastergroups g JOIN mastergroups p ON p.GroupID = g.ParentID JOIN sensorchecks s ON s.SensID = g.AutoJoinScript WHERE g.Name = 'Belnetia SecureAnywhere' AND p.Name = 'AntiVirus Management'"));
            // The database holds six agents in total after start-up, and the next query requires
            // that three of them use the plug-in's three named alert templates.
            Assert.Equal("6", TestHost.Scalar("SELECT COUNT(*) FROM agents"));
            Assert.Equal("3", TestHost.Scalar("SELECT COUNT(*) FROM agents a JOIN alerttemplate t ON t.AlertActionID = a.AlertAction WHERE t.Name IN ('Belnetia - Active Threat', 'Belnetia - Install Agent', 'Belnetia - Reboot')"));
            // Counting DISTINCT ids checks that rows exist for three alert actions, however many
            // rows each action has.
            Assert.Equal("3", TestHost.Scalar("SELECT COUNT(DISTINCT AlertActionID) FROM alerttemplates"));
            Assert.Equal("1", TestHost.Scalar("SELECT COUNT(*) FROM groupagents a JOIN alerttemplate t ON t.AlertActionID = a.AlertAction WHERE a.Name = 'Belnetia Process Not Running' AND t.Name = 'Default - Create Automate Ticket'"));
            Assert.Equal("1", TestHost.Scalar("SELECT COUNT(*) FROM auditactions WHERE Name = 'Belnetia Deactivate Computer'"));
            // The remote command is looked up by its fixed ID, so start-up must insert it under
            // exactly that ID.
            Assert.Equal("Belnetia Poll Manage Console", TestHost.Scalar("SELECT Name FROM remotecommands WHERE ID = 5004"));
            var settings = TestHost.Rows("SELECT * FROM plugin_belnetia3_settings").Rows;
            Assert.Equal(1, settings.Count);
            // MigrationVersion 2 and DatabaseVersion record what start-up has applied. The
            // expected DatabaseVersion is read from the Sync2 assembly at run time, so it matches
            // whatever version the build stamps.
            Assert.Equal("2", settings[0]["MigrationVersion"].ToString());
            Assert.Equal(typeof(Sync2).Assembly.GetName().Version.ToString(), settings[0]["DatabaseVersion"].ToString());

            // A second Sync2 on the same database must leave every counted table unchanged, so
            // each install step has to detect what already exists.
            var before = Counts();
            var again = new Sync2();
            again.Initialize(host);
            again.Decommision();
            Assert.Equal(before, Counts());
        }

        [Fact]
        public void The25TablesAreCopiedOnce()
        {
            var host = TestHost.NewDatabase();
            // Creates the older plug-in's five tables and two properties rows. Client 2 is given
            // an empty keycode and an empty group so that the fallback to the global key can be
            // seen.
            TestHost.Execute(
                "CREATE TABLE plugin_belnetia_globalsettings (needsattentionenabled INT, rebootpopupenabled INT, stayinfectedenabled INT, stayinfectedtime INT, staleendpointenabled INT, staleendpointtime INT, expiredlicenseenabled INT);" +
                "INSERT INTO plugin_belnetia_globalsettings VALUES (0, 1, 0, 48, 0, 14, 0);" +
                "CREATE TABLE plugin_belnetia_clientsettings (ClientID INT, Keycode VARCHAR(64), autoDeploy INT, BelnetiaGroup VARCHAR(64));" +
                "INSERT INTO plugin_belnetia_clientsettings VALUES (1, 'KEY-ONE', 1, 'Servers'), (2, '', 1, '');" +
                "CREATE TABLE plugin_belnetia_computerdata (ComputerID INT, lastUpdate DATETIME);" +
                "INSERT INTO plugin_belnetia_computerdata VALUES (1, '2020-05-06 07:08:09');" +
                "CREATE TABLE plugin_belnetia_computersettings (ComputerID INT, WRInstall INT, WRScan INT);" +
                "INSERT INTO plugin_belnetia_computersettings VALUES (1, 1, 0);" +
                "CREATE TABLE plugin_belnetia_locationsettings (LocationID INT, autoDeploy INT);" +
                "INSERT INTO plugin_belnetia_locationsettings VALUES (1, 1);" +
                "INSERT INTO properties (Name, Value) VALUES ('plugin_belnetia_uid', 'UID-7'), ('plugin_belnetia_key', 'GLOBAL-KEY');");

            var sync2 = new Sync2();
            sync2.Initialize(host);
            sync2.Decommision();

            var settings = TestHost.Rows("SELECT * FROM plugin_belnetia3_settings").Rows;
            Assert.Equal(1, settings.Count);
            // The old stayinfectedtime value of 48 lands in EnableAlertsWhenInfectedHoursSelected,
            // and the plugin_belnetia_uid property value lands in EnableUniqueIdentifier.
            Assert.Equal("48", settings[0]["EnableAlertsWhenInfectedHoursSelected"].ToString());
            Assert.Equal("UID-7", settings[0]["EnableUniqueIdentifier"].ToString());
            Assert.Equal("1", settings[0]["MigrationComplete"].ToString());
            Assert.Equal("KEY-ONE|Servers", TestHost.Scalar("SELECT CONCAT(BelnetiaSiteKeycode, '|', WorkstationBelnetiaGroupName) FROM plugin_belnetia3_clients WHERE ClientId = 1"));
            // Client 2's empty keycode is replaced by the value of the plugin_belnetia_key
            // property.
            Assert.Equal("GLOBAL-KEY", TestHost.Scalar("SELECT BelnetiaSiteKeycode FROM plugin_belnetia3_clients WHERE ClientId = 2"));
            // The old lastUpdate carries over as SystemStateUpdated. AutoDeploy and AutomateScans
            // both come out 0 for computer 1, although its old computersettings row has WRInstall
            // = 1.
            Assert.Equal("2020-05-06 07:08:09|0|0", TestHost.Scalar("SELECT CONCAT(DATE_FORMAT(SystemStateUpdated, '%Y-%m-%d %H:%i:%s'), '|', AutoDeploy, '|', AutomateScans) FROM plugin_belnetia3_computers WHERE ComputerId = 1"));

            // The old keycode is changed before a second start-up. Because MigrationComplete is
            // already 1, the copy does not run again and the new table still holds KEY-ONE.
            TestHost.Execute("UPDATE plugin_belnetia_clientsettings SET Keycode = 'CHANGED' WHERE ClientID = 1;");
            var again = new Sync2();
            again.Initialize(host);
            again.Decommision();
            Assert.Equal("KEY-ONE", TestHost.Scalar("SELECT BelnetiaSiteKeycode FROM plugin_belnetia3_clients WHERE ClientId = 1"));
        }

        [Fact]
        public void AnOldCopyThatFailsIsNotMarkedCompleteAndRunsAgain()
        {
            var host = TestHost.NewDatabase();
            // The old global settings table has only one column and computer 1's lastUpdate is
            // NULL. With this input the first copy leaves MigrationComplete at 0.
            TestHost.Execute(
                "CREATE TABLE plugin_belnetia_globalsettings (needsattentionenabled INT);" +
                "CREATE TABLE plugin_belnetia_clientsettings (ClientID INT, Keycode VARCHAR(64), autoDeploy INT, BelnetiaGroup VARCHAR(64));" +
                "INSERT INTO plugin_belnetia_clientsettings VALUES (1, 'KEY-ONE', 0, '');" +
                "CREATE TABLE plugin_belnetia_computerdata (ComputerID INT, lastUpdate DATETIME);" +
                "INSERT INTO plugin_belnetia_computerdata VALUES (1, NULL);" +
                "CREATE TABLE plugin_belnetia_computersettings (ComputerID INT, WRInstall INT, WRScan INT);" +
                "CREATE TABLE plugin_belnetia_locationsettings (LocationID INT, autoDeploy INT);");

            var sync2 = new Sync2();
            sync2.Initialize(host);
            sync2.Decommision();
            // The client row is copied even though the copy as a whole is not marked complete, so
            // a partly finished copy is visible in the new tables.
            Assert.Equal("KEY-ONE", TestHost.Scalar("SELECT BelnetiaSiteKeycode FROM plugin_belnetia3_clients WHERE ClientId = 1"));
            Assert.Equal("0", TestHost.Scalar("SELECT MigrationComplete FROM plugin_belnetia3_settings"));

            // Once lastUpdate has a value, the next start-up repeats the copy, sets
            // MigrationComplete to 1 and fills SystemStateUpdated for the computer row.
            TestHost.Execute("UPDATE plugin_belnetia_computerdata SET lastUpdate = '2020-05-06 07:08:09';");
            var again = new Sync2();
            again.Initialize(host);
            again.Decommision();
            Assert.Equal("1", TestHost.Scalar("SELECT MigrationComplete FROM plugin_belnetia3_settings"));
            Assert.Equal("1", TestHost.Scalar("SELECT COUNT(*) FROM plugin_belnetia3_computers WHERE SystemStateUpdated IS NOT NULL"));
        }

        [Fact]
        public void StartUpMendsWhatAnOlderVersionLeft()
        {
            var host = TestHost.NewDatabase();
            // Seeds what an older version left behind: three agents whose names start with the
            // prefix the mend removes, the sensor check in a folder named Elsewhere, auto-join
            // script 77 on the parent group, no ParentID on the child group, and the process alert
            // on group 999 with the restart-service template.
            TestHost.Execute(
                "INSERT INTO agents (Name) VALUES ('Belnetia 3 - Not Installed'), ('Belnetia 3 - Active Infection'), ('Belnetia 3 - Stale Agents');" +
                "INSERT INTO searchfolders (Name) VALUES ('Elsewhere');" +
                "INSERT INTO sensorchecks (Name, FolderID) VALUES ('Anti Virus - Belnetia SecureAnywhere', LAST_INSERT_ID());" +
                "INSERT INTO mastergroups (Name, AutoJoinScript) VALUES ('AntiVirus Management', 77), ('Belnetia SecureAnywhere', 0);" +
                "INSERT INTO groupagents (GroupID, Name, AlertAction) SELECT 999, 'Belnetia Process Not Running', AlertActionID FROM alerttemplate WHERE Name = '~Autofix Action Restart Service';");

            var sync2 = new Sync2();
            sync2.Initialize(host);
            sync2.Decommision();

            // After start-up the prefixed agents are gone, the sensor check has moved to Antivirus
            // Software, the parent's auto-join is reset to 0 and the child group sits under the
            // parent.
            Assert.Equal("0", TestHost.Scalar("SELECT COUNT(*) FROM agents WHERE Name LIKE 'Belnetia 3 - %'"));
            Assert.Equal("Antivirus Software", TestHost.Scalar("SELECT f.Name FROM sensorchecks c JOIN searchfolders f ON f.FolderID = c.FolderID"));
            Assert.Equal("0", TestHost.Scalar("SELECT AutoJoinScript FROM mastergroups WHERE Name = 'AntiVirus Management'"));
            Assert.Equal("AntiVirus Management", TestHost.Scalar("SELECT p.Name FROM mastergroups g JOIN mastergroups p ON p.GroupID = g.ParentID WHERE g.Name = 'Belnetia SecureAnywhere'"));
            // Group 999 has no mastergroups row, so a row from this join shows the process alert
            // now belongs to the plug-in group and uses the ticket template. Scalar reads only the
            // first row.
            Assert.Equal("Belnetia SecureAnywhere|Default - Create Automate Ticket", TestHost.Scalar(
                "SELECT CONCAT(g.Name, '|', t.Name) FROM groupagents a JOIN mastergroups g ON g.GroupID = a.GroupID JOIN alerttemplate t ON t.AlertActionID = a.AlertAction"));
        }

        [Fact]
        public void MainTimerRunsAnActionFlaggedNowAndSkipsOneNotDue()
        {
            var host = TestHost.NewDatabase();
            var sync2 = new Sync2();
            sync2.Initialize(host);
            sync2.Decommision();
            // Both actions are stamped as run just now, so neither is due by its interval. Only
            // CacheData is flagged to run at once.
            TestHost.Execute("UPDATE plugin_belnetia3_settings SET ExecuteCacheDataNow = 1, LastCacheDataExecutionUTC = UTC_TIMESTAMP(), " +
                             "ExecuteCacheSitesNow = 0, LastCacheSitesExecutionUTC = UTC_TIMESTAMP() WHERE Id = 1;");
            int cacheDataRuns = 0, cacheSitesRuns = 0;

            var timer = new MainPluginTimer(1);
            // Each action finds its flag and last-run columns in the named settings table by its
            // action name. For CacheData these are ExecuteCacheDataNow and
            // LastCacheDataExecutionUTC, as the UPDATE above and the final assertion show.
            timer.AddIntervalTimedAction(new AutomateIntervalTimedAction("CacheData", () => cacheDataRuns++, host, "plugin_belnetia3_settings", "guid"));
            timer.AddIntervalTimedAction(new AutomateIntervalTimedAction("CacheSites", () => cacheSitesRuns++, host, "plugin_belnetia3_settings", "guid"));
            timer.Start();
            // The sleep gives the timer time to tick. CacheData running exactly once and its flag
            // reading 0 afterwards show that the flag is reset when the action runs.
            Thread.Sleep(3500);
            timer.Stop();
            timer.Dispose();

            Assert.Equal(1, cacheDataRuns);
            Assert.Equal(0, cacheSitesRuns);
            // Adding 0 makes MySQL return the flag as a number, so Scalar gives "0" whatever
            // numeric or bit type the column has.
            Assert.Equal("0", TestHost.Scalar("SELECT ExecuteCacheDataNow + 0 FROM plugin_belnetia3_settings WHERE Id = 1"));
        }

        [Fact]
        public void DecommisionStopsAndDisposesBothTimers()
        {
            var host = TestHost.NewDatabase();
            var sync2 = new Sync2();
            sync2.Initialize(host);
            // Reaches the private timers by reflection, going through the main plugin timer to its
            // inner interval timer, so that their _timer fields can be checked before and after
            // Decommision.
            var mainTimer = Field(Field(sync2, "_mainPluginTimer"), "_mainIntervalTimer");
            var refreshTimer = Field(sync2, "_tokenRefreshTimer");
            Assert.NotNull(Field(mainTimer, "_timer"));
            Assert.NotNull(Field(refreshTimer, "_timer"));

            sync2.Decommision();

            // Decommision must set both inner _timer fields to null.
            Assert.Null(Field(mainTimer, "_timer"));
            Assert.Null(Field(refreshTimer, "_timer"));
        }

        /// <summary>
        /// Reads a private instance field by name. GetField with these flags does not search base
        /// classes for private fields, so a field that is missing or declared on a base type
        /// returns null, and the GetValue call then throws NullReferenceException.
        /// </summary>
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
