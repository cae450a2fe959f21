/*
 * Builds the plug-in tables with Sync2's start-up, seeds threat-history rows 90 and 89 days old,
 * then calls Sync.Syncronize and checks that only the 89-day row survives, so a row exactly 90
 * days old is deleted.
 */
using Xunit;
using ZalmeVo.LabTech.Server;

namespace ZalmeVo.Tests
{
    public class SyncTests
    {
        [Fact]
        public void SyncronizeDeletesThreatHistoryNinetyDaysOldAndKeepsNewer()
        {
            var host = TestHost.NewDatabase();
            var sync2 = new Sync2();
            sync2.Initialize(host);
            sync2.Decommision();
            TestHost.Execute("INSERT INTO plugin_belnetia3_threathistory (ComputerId, FileName, LastSeen) VALUES " +
                             "(1, 'old.exe', NOW() - INTERVAL 90 DAY), (1, 'recent.exe', NOW() - INTERVAL 89 DAY);");

            var sync = new Sync();
            sync.Initialize(host);
            sync.Syncronize();

            // GROUP_CONCAT joins every remaining file name, so any extra survivor would make the
            // string differ.
            Assert.Equal("recent.exe", TestHost.Scalar("SELECT GROUP_CONCAT(FileName) FROM plugin_belnetia3_threathistory"));
        }
    }
}
