using System.Linq;
using System.Reflection;
using Xunit;
using ZalmeVo.Api;
using ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.LabTech.Server;

namespace ZalmeVo.Tests
{
    /// <summary>
    /// The timed jobs end to end: Sync2 started on the host database stand-in with its sample
    /// clients and computers, credentials granted against the API stand-in.
    /// </summary>
    public class CacheDataTests
    {
        /// <summary>
        /// A first start installs the plug-in; the credentials are then granted as the settings
        /// page grants them, and the server starts again.
        /// </summary>
        private static Sync2 Start(out MockControlCenter6 host, out ApiModel model)
        {
            host = TestHost.NewDatabase();
            TestHost.Load("sample_host.sql");
            Restart(host);
            model = TestHost.GrantedApiModel(host);
            // The plug-in sample rows are loaded only after the first start has run. The second
            // start then runs with both these rows and the granted credentials.
            TestHost.Load("sample_plugin.sql");
            return Restart(host);
        }

        private static Sync2 Restart(MockControlCenter6 host)
        {
            var sync2 = new Sync2();
            // Every start is followed straight away by Decommision. The timed jobs are then run by
            // hand through RunTimedAction.
            sync2.Initialize(host);
            sync2.Decommision();
            return sync2;
        }

        private static void RunTimedAction(Sync2 sync2, string method)
        {
            // The jobs are found by name among the private instance methods. A misspelt name makes
            // GetMethod return null, so Invoke fails with a NullReferenceException. An exception
            // thrown inside the job arrives wrapped in a TargetInvocationException.
            typeof(Sync2).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sync2, null);
        }

        [Fact]
        public void CacheSitesCachesEverySiteAndGrantsTheApiUserAccess()
        {
            using (new ApiStandIn())
            {
                var host = TestHost.NewDatabase();
                Restart(host);
                var model = TestHost.GrantedApiModel(host);
                // Before the second start, the API user has no groups on the Northwind site.
                Assert.Empty(new ApiCaller(model).GetBelnetiaGroups(ApiStandIn.NorthwindSite));

                // This start has credentials, so it both caches the sites and gives the API user
                // access to Northwind, as the two checks below show.
                Restart(host);

                Assert.Equal("Contoso Main,Fabrikam Branch,Northwind Remote,Old Tenant", TestHost.Scalar("SELECT GROUP_CONCAT(SiteName ORDER BY SiteName) FROM plugin_belnetia3_sites"));
                // Adding 0 turns the Deactivated column into a number, so Old Tenant reads as "1".
                Assert.Equal("1", TestHost.Scalar("SELECT Deactivated + 0 FROM plugin_belnetia3_sites WHERE SiteName = 'Old Tenant'"));
                Assert.NotEmpty(new ApiCaller(model).GetBelnetiaGroups(ApiStandIn.NorthwindSite));
            }
        }

        [Fact]
        public void CacheDataWritesStatusEndpointsAndThreatsThenReconcilesUninstalled()
        {
            using (new ApiStandIn())
            {
                var sync2 = Start(out _, out _);

                RunTimedAction(sync2, "CacheAllData");

                // Computer 2 must be matched to endpoint e-1002, take its policy name, be marked
                // infected with 2 active threats and get a refresh time.
                var infected = TestHost.Rows("SELECT * FROM plugin_belnetia3_computers WHERE ComputerId = 2").Rows[0];
                Assert.Equal("e-1002", infected["EndpointId"]);
                Assert.Equal("Global Server", infected["PolicyName"]);
                Assert.Equal("1", infected["Infected"].ToString());
                Assert.Equal("2", infected["ActiveThreats"].ToString());
                Assert.False(string.IsNullOrEmpty(infected["LastDataRefresh"].ToString()));
                Assert.Equal("e-3001", TestHost.Scalar("SELECT EndpointId FROM plugin_belnetia3_computers WHERE ComputerId = 6"));
                // Only the current threats of computer 2 remain, and the older old.exe entry is
                // gone from the history.
                Assert.Equal("invoice.exe,update.js", TestHost.Scalar("SELECT GROUP_CONCAT(FileName ORDER BY FileName) FROM plugin_belnetia3_threathistory WHERE ComputerId = 2"));
                Assert.Equal("0", TestHost.Scalar("SELECT COUNT(*) FROM plugin_belnetia3_threathistory WHERE FileName = 'old.exe'"));
                // Computer 10 is left with an empty MachineId, and no row remains for ComputerId
                // 999.
                Assert.Equal("", TestHost.Scalar("SELECT MachineId FROM plugin_belnetia3_computers WHERE ComputerId = 10"));
                Assert.Equal("0", TestHost.Scalar("SELECT COUNT(*) FROM plugin_belnetia3_computers WHERE ComputerId = 999"));
            }
        }

        [Fact]
        public void PolicyResetRevertsAnExpiredTemporaryPolicyAndKeepsOneNotExpired()
        {
            using (new ApiStandIn())
            {
                var sync2 = Start(out _, out var model);
                var apiCaller = new ApiCaller(model);
                // The API is set first so that it agrees with the temporary rows inserted below:
                // e-1001 on p-101 and e-1002 on p-103.
                apiCaller.SetComputerPolicy(ApiStandIn.ContosoSite, "p-101", "e-1001");
                apiCaller.SetComputerPolicy(ApiStandIn.ContosoSite, "p-103", "e-1002");
                // Computer 1's temporary policy expired a minute ago and names p-102, Global
                // Workstation, as the one before it. Computer 2's policy runs an hour longer. The
                // INSERT gives no column list, so the values follow the table's column order.
                // UTC_TIMESTAMP keeps the expiry times in UTC.
                TestHost.Execute(
                    "UPDATE plugin_belnetia3_computers SET ComputerLevelPolicySetting = 1, PolicyName = 'Global Server' WHERE ComputerId = 1;" +
                    "INSERT INTO plugin_belnetia3_computer_policies VALUES " +
                    $"(1, '{ApiStandIn.ContosoSite}', 'e-1001', 1, 1, 'p-101', 'Global Server', 'p-102', 'Global Workstation', UTC_TIMESTAMP() - INTERVAL 1 MINUTE)," +
                    $"(2, '{ApiStandIn.ContosoSite}', 'e-1002', 1, 1, 'p-103', 'Silent Audit', 'p-101', 'Global Server', UTC_TIMESTAMP() + INTERVAL 1 HOUR);");

                RunTimedAction(sync2, "ResetTempPolicies");

                var endpoints = apiCaller.GetBelnetiaConsoleGsmEndpointsForSite(ApiStandIn.ContosoSite);
                Assert.Equal("Global Workstation", endpoints.Single(e => e.EndpointId == "e-1001").PolicyName);
                Assert.Equal("Silent Audit", endpoints.Single(e => e.EndpointId == "e-1002").PolicyName);
                Assert.Equal("Global Workstation", TestHost.Scalar("SELECT PolicyName FROM plugin_belnetia3_computers WHERE ComputerId = 1"));
                // In MySQL, CONCAT gives NULL if any argument is NULL. The trailing empty part of
                // "0|p-102|" therefore shows PreviouslyAssignedPolicyId was set to an empty
                // string, not NULL, while the temporary flag was cleared.
                Assert.Equal("0|p-102|", TestHost.Scalar("SELECT CONCAT(IsPolicyAssignmentTemporary, '|', CurrentlyAssignedPolicyId, '|', PreviouslyAssignedPolicyId) FROM plugin_belnetia3_computer_policies WHERE ComputerId = 1"));
                // The policy that has not expired stays temporary and stays on p-103, both here
                // and in the API.
                Assert.Equal("1|p-103", TestHost.Scalar("SELECT CONCAT(IsPolicyAssignmentTemporary, '|', CurrentlyAssignedPolicyId) FROM plugin_belnetia3_computer_policies WHERE ComputerId = 2"));
            }
        }
    }
}
