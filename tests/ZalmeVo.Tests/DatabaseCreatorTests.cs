/*
 * Checks how DatabaseCreator behaves when run again on an existing database. An index whose
 * columns differ from the schema must be put back to the schema's columns. A trigger addon must
 * merge into a host trigger, and a revert must remove only the addon.
 */
using System.Resources;
using Xunit;
using ZalmeVo.Core.Database;
using ZalmeVo.LabTech.ControlCenter;

namespace ZalmeVo.Tests
{
    public class DatabaseCreatorTests
    {
        [Fact]
        public void ARerunRecreatesAnIndexWhoseColumnsDifferFromTheSchema()
        {
            var host = TestHost.NewPluginDatabase();
            // Replaces the index with one on ComputerId alone, so that it differs from the schema.
            TestHost.Execute("DROP INDEX plugin_belnetia3_threat ON plugin_belnetia3_threathistory;" +
                             "CREATE UNIQUE INDEX plugin_belnetia3_threat ON plugin_belnetia3_threathistory (ComputerId);");

            // The schema text is the DatabaseSchema resource of the plug-in assembly.
            var schema = new ResourceManager("ZalmeVo.Properties.Resources", typeof(Plugin).Assembly).GetString("DatabaseSchema");
            new DatabaseCreator(schema, host).CreateDatabase();

            // The index columns are read in index order through SEQ_IN_INDEX.
            Assert.Equal("ComputerId,FirstSeen,FileName,PathName", TestHost.Scalar(
                "SELECT GROUP_CONCAT(COLUMN_NAME ORDER BY SEQ_IN_INDEX) FROM information_schema.STATISTICS " +
                "WHERE TABLE_SCHEMA = DATABASE() AND INDEX_NAME = 'plugin_belnetia3_threat'"));
        }

        [Fact]
        public void AnAddonJoinsAHostTriggerAndARevertTakesItOutWithTheHostBodyWhole()
        {
            var host = TestHost.NewDatabase();
            TestHost.Execute("CREATE TRIGGER host_computers BEFORE UPDATE ON computers FOR EACH ROW " +
                             "BEGIN IF NEW.Name = 'renamed' THEN SET NEW.Domain = 'host'; END IF; END;" +
                             "INSERT INTO computers (ComputerID, Name) VALUES (1, 'pc');");
            // With addToTrigger set, the query is added to the existing host_computers trigger
            // instead of making a new trigger.
            var creator = new DatabaseCreator(
                "<Database prefix=\"plugin_belnetia3_\"><Trigger fullname=\"host_computers\" addToTrigger=\"true\" frequency=\"FOR EACH ROW\">" +
                "<Query>SET NEW.UserName = 'addon';</Query></Trigger></Database>", host);
            // The rename clears Domain and UserName, so the result shows only what the triggers
            // set.
            const string rename = "UPDATE computers SET Name = 'renamed', Domain = '', UserName = ''; ";
            const string result = "SELECT CONCAT(Domain, '|', UserName) FROM computers";

            creator.CreateDatabase();
            // Running a second time checks that a rerun still leaves both parts of the trigger
            // working.
            creator.CreateDatabase();
            TestHost.Execute(rename);
            Assert.Equal("host|addon", TestHost.Scalar(result));

            creator.RevertTriggers();
            TestHost.Execute(rename);
            // After the revert, the host's own part still sets Domain, but UserName stays empty.
            Assert.Equal("host|", TestHost.Scalar(result));
        }
    }
}
