using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using ZalmeVo.Api;
using ZalmeVo.Api.Models;

namespace ZalmeVo.Tests
{
    public class ApiCallerTests
    {
        [Fact]
        public void GrantCredentialAccessStoresTheTokensAndARefusedGrantStoresNothing()
        {
            var host = TestHost.NewPluginDatabase();
            ApiModel granted;
            using (new ApiStandIn())
            {
                var refused = new ApiModel(host)
                {
                    ClientId = ApiStandIn.ClientId, ClientSecret = ApiStandIn.ClientSecret,
                    Username = ApiStandIn.Username, Password = "wrong", ParentGsmKeyCode = ApiStandIn.GsmKeyCode
                };
                // A wrong password makes the grant return false, leaves HasConnection false and
                // writes no row into plugin_belnetia3_api.
                Assert.False(new ApiCaller(refused).GrantCredentialAccess());
                Assert.False(refused.HasConnection);
                Assert.Equal("0", TestHost.Scalar("SELECT COUNT(*) FROM plugin_belnetia3_api"));

                granted = TestHost.GrantedApiModel(host);

                // A second model loaded from the database must come back with the same password
                // and tokens, which shows the grant stored them rather than only holding them in
                // the granted model.
                var stored = new ApiModel(host);
                stored.Load(false);
                Assert.True(stored.HasConnection);
                Assert.Equal(ApiStandIn.Password, stored.Password);
                Assert.Equal(granted.ApiAccessTokenResponse.AccessToken, stored.ApiAccessTokenResponse.AccessToken);
                Assert.Equal(granted.ApiAccessTokenResponse.RefreshToken, stored.ApiAccessTokenResponse.RefreshToken);
                // The stored ClientSecret and Password columns, joined, must not contain the plain
                // password, even though Load gives it back in plain form.
                Assert.DoesNotContain(ApiStandIn.Password, TestHost.Scalar("SELECT CONCAT(ClientSecret, Password) FROM plugin_belnetia3_api"));
                Assert.True(new ApiCaller(granted).TestConnection());
            }

            // With no server answering, the ping fails.
            Assert.False(new ApiCaller(granted).TestConnection());
            // A failed ping also clears HasConnection on the model it was made with.
            Assert.False(granted.HasConnection);
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedOnceAndTheCallRetried()
        {
            var host = TestHost.NewPluginDatabase();
            using (new ApiStandIn(tokenLifetimeSeconds: 1))
            {
                var model = TestHost.GrantedApiModel(host);
                var firstToken = model.ApiAccessTokenResponse.AccessToken;
                // Sleeping 1.5 s lets the 1-second token lifetime run out. GetBelnetiaSites then
                // meets an expired token. Getting all 4 sites together with a new access token
                // shows the token was refreshed and the call went through.
                Thread.Sleep(1500);

                var sites = new ApiCaller(model).GetBelnetiaSites();

                Assert.Equal(4, sites.Count);
                Assert.NotEqual(firstToken, model.ApiAccessTokenResponse.AccessToken);
            }
        }

        [Fact]
        public void EndpointPagesAndStatusContinuationsAllArrive()
        {
            var host = TestHost.NewPluginDatabase();
            using (new ApiStandIn())
            {
                var apiCaller = new ApiCaller(TestHost.GrantedApiModel(host));

                var endpoints = apiCaller.GetBelnetiaConsoleGsmEndpointsForSite(ApiStandIn.ContosoSite);
                var statuses = apiCaller.GetBelnetiaSkyStatusEndpoints();

                Assert.Equal(55, endpoints.Select(e => e.EndpointId).Distinct().Count());
                Assert.Equal(58, statuses.Select(s => s.MachineId).Distinct().Count());
                // Rows whose MachineId begins with MID-FILL are left out, and 3 real sites must
                // remain for that key.
                Assert.Equal(3, apiCaller.GetBelnetiaSkyStatusSites("SA10-AAAA-AAAA-0001").Count(s => !s.MachineId.StartsWith("MID-FILL")));
            }
        }

        [Fact]
        public void ACreatedSiteASetPolicyAndADeactivationShowInLaterReads()
        {
            var host = TestHost.NewPluginDatabase();
            using (new ApiStandIn())
            {
                var apiCaller = new ApiCaller(TestHost.GrantedApiModel(host));

                var siteId = apiCaller.CreateBelnetiaGsmSite(new BelnetiaGsmCreateSite { SiteName = "Created Site", Seats = 5 });
                apiCaller.SetComputerPolicy(ApiStandIn.ContosoSite, "p-101", "e-1001");
                Assert.True(apiCaller.SetClientPolicy(ApiStandIn.ContosoSite, "p-103"));
                apiCaller.PostDeactivateEndpoint(new List<string> { "e-1003" }, ApiStandIn.ContosoSite);

                // The site created above must appear by its returned id and name in a fresh read
                // of the sites.
                Assert.Contains(apiCaller.GetBelnetiaSites(), s => s.SiteId == siteId && s.SiteName == "Created Site");
                var endpoints = apiCaller.GetBelnetiaConsoleGsmEndpointsForSite(ApiStandIn.ContosoSite);
                // Endpoint e-1001 was given p-101, which reads back under its name, Global Server.
                Assert.Equal("Global Server", endpoints.Single(e => e.EndpointId == "e-1001").PolicyName);
                // The deactivated endpoint is no longer listed for its site.
                Assert.DoesNotContain(endpoints, e => e.EndpointId == "e-1003");
                Assert.Equal("p-103", apiCaller.GetSiteDefaultPolicy(ApiStandIn.ContosoSite).PolicyId);
            }
        }
    }
}
