using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using ZalmeVo.Api;
using ZalmeVo.Api.Models;
using ZalmeVo.Dashboard.Clients;
using ZalmeVo.Dashboard.Computers;
using ZalmeVo.Dashboard.Computers.Interfaces;
using ControlCenter = ZalmeVo.LabTech.ControlCenter;
using Shared.Models;
using ZalmeVo.Core;
using ZalmeVo.Core.Database;
using Shared.Core.Logging;
using LabTech.Interfaces;

namespace ZalmeVo.Service
{
    /// <summary>
    /// Applies antivirus policies to endpoints and client sites, keeping the local plugin tables in
    /// step with what the remote API was told.
    /// </summary>
    public class PolicyService
    {
        /// <summary>
        /// Sets the default policy Sorted by siteid
        /// </summary>
        /// <param name="computers"></param>
        public static void SetDefaultPolicyForComputers(ObservableCollection<DashboardComputersComputer> computers)
        {
            // Copies the collection to a list so the overload below works on a fixed snapshot of
            // the computers.
            SetDefaultPolicyForComputers(computers.ToList());

        }

        /// <summary>
        /// Sets the default policy Sorted by siteid
        /// </summary>
        /// <param name="computers"></param>
        public static void SetDefaultPolicyForComputers(IList<DashboardComputersComputer> computers)
        {

            // An empty list does nothing, not even creating an API caller.
            if (computers.Any())
            {
                // One caller is shared by every site in this run.
                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);

                //Get all unique site ids
                foreach (var siteId in computers.Select(c => c.BelnetiaSiteId).Distinct())
                {
                    //filter all computers in site
                    var computersInSite = computers.Where(x => x.BelnetiaSiteId == siteId).ToList();

                    // Always true because siteId was taken from these same computers.
                    if (computersInSite.Any())
                    {
                        // The split is a case-insensitive substring test on OS, so any OS string
                        // containing "server" counts as a server and every other one as a
                        // workstation; a null OS throws here.
                        var serverComputers = computersInSite.Where(x => x.OS.ToLower().Contains("server"));
                        var workstationComputers = computersInSite.Where(x => !x.OS.ToLower().Contains("server"));

                        // check if there are servers in the group
                        if (serverComputers.Any())
                        {
                            // The lookup gives null when it fails, and these servers are then left
                            // as they are while the other computers and sites go on.
                            // The policy is resolved from the first server's client only, so every
                            // server in the site is assumed to share that client's settings.
                            var serverPolicy = GetServerPolicyForClient(serverComputers.First());

                            if (serverPolicy != null)
                            {
                                // The remote call comes before the local update, so if it throws the
                                // local table keeps its old policy name.
                                apiCaller.SetComputerPolicy(siteId, serverPolicy.PolicyId, serverComputers.Select(c => c.EndpointId).ToList());

                                //Update local Database
                                var db = ControlCenter.ControlCenterInstance.DatabaseAccess;
                                // ComputerLevelPolicySetting=0 marks these computers as following the
                                // default rather than a per-computer policy. The policy name is
                                // escaped and spliced into the SQL text, not bound as a parameter.
                                var q = new ParameterizedQuery()
                                {
                                    Query = "UPDATE `plugin_belnetia3_Computers`  SET `ComputerLevelPolicySetting`=0, PolicyName='" + EscapeSqlString(serverPolicy.PolicyName) + "' WHERE `ComputerId` IN (" + String.Join(",", serverComputers.Select(c => c.ComputerId).ToList()) + ");"
                                };

                                db.ParameterizedNonQuery(q);
                            }
                        }

                        //check if there are workstations in the group
                        if (workstationComputers.Any())
                        {
                            // A failed lookup gives null, and these workstations are then left as
                            // they are.
                            // As with servers, only the first workstation's client decides the
                            // policy for every workstation in the site.
                            var workstationPolicy = GetWorkstationPolicyForClient(workstationComputers.First());

                            if (workstationPolicy != null)
                            {
                                apiCaller.SetComputerPolicy(siteId, workstationPolicy.PolicyId, workstationComputers.Select(c => c.EndpointId).ToList());

                                //Update local database 
                                var db = ControlCenter.ControlCenterInstance.DatabaseAccess;
                                var q = new ParameterizedQuery()
                                {
                                    Query = "UPDATE `plugin_belnetia3_Computers`  SET `ComputerLevelPolicySetting`=0, PolicyName='" + EscapeSqlString(workstationPolicy.PolicyName) + "' WHERE `ComputerId` IN (" + String.Join(",", workstationComputers.Select(c => c.ComputerId).ToList()) + ");"
                                };

                                db.ParameterizedNonQuery(q);
                            }
                        }


                    }
                }
            }

        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit inside a single-quoted SQL
        /// literal; null passes through unchanged.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            // Backslashes are doubled first so the quote doubling that follows is not undone by
            // them.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Gets the workstation policy name for a given client or parent client removing any computerlevel remnant.
        /// </summary>
        /// <param name="computer"></param>
        /// <returns></returns>
        private static BelnetiaPolicy GetWorkstationPolicyForClient(DashboardComputersComputer computer)
        {
            // Any failure (no client row, no matching policy, API error) is logged and gives null.
            try
            {
                // Order of precedence: the site default when ClientLevelPolicySetting is 1, then
                // the client's own workstation name, then the global setting, and last the literal
                // 'Global Server'.
                var query =
                                @"SELECT IF(ClientLevelPolicySetting = 1, SiteDefaultPolicyName, IF(WorkstationPolicyName IS NOT NULL AND WorkstationPolicyName != '', WorkstationPolicyName, IF((SELECT WorkstationPolicyName FROM plugin_belnetia3_settings) IS NOT NULL AND(SELECT WorkstationPolicyName FROM plugin_belnetia3_settings) != '', (SELECT WorkstationPolicyName FROM plugin_belnetia3_settings), 'Global Server') ) ) AS WorkstationPolicyName FROM plugin_belnetia3_clients WHERE ClientId = " + computer.ClientId;

                var dataTable = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(new ParameterizedQuery() { Query = query }).Tables[0];

                // Throws when the client has no row; the catch below turns that into null.
                var dataRow = dataTable.Rows[0];

                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);

                // First throws when the site has no policy with that exact name, so this also ends
                // as null.
                var policy = apiCaller.GetSitePolicies(computer.BelnetiaSiteId).First(x => x.PolicyName == dataRow["WorkstationPolicyName"].ToString());

                return policy;
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex, "Error getting workstation policy for client " + computer.ClientId);
            }

            return null;
        }

        /// <summary>
        /// Gets the server policy name for a given client or parent client removing any computerlevel remnant.
        /// </summary>
        /// <param name="computer"></param>
        /// <returns></returns>
        private static BelnetiaPolicy GetServerPolicyForClient(DashboardComputersComputer computer)
        {
            try
            {
                // Same precedence as the workstation lookup, using the server columns.
                var query =
                                @"SELECT IF(ClientLevelPolicySetting = 1, SiteDefaultPolicyName, IF(ServerPolicyName IS NOT NULL AND ServerPolicyName != '', ServerPolicyName, IF((SELECT ServerPolicyName FROM plugin_belnetia3_settings) IS NOT NULL AND(SELECT ServerPolicyName FROM plugin_belnetia3_settings) != '', (SELECT ServerPolicyName FROM plugin_belnetia3_settings), 'Global Server') ) ) AS ServerPolicyName FROM plugin_belnetia3_clients WHERE ClientId = " + computer.ClientId;

                var dataTable = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(new ParameterizedQuery() { Query = query }).Tables[0];

                var dataRow = dataTable.Rows[0];

                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);

                // The "as String" cast gives null for a DBNull value, so no policy matches and the
                // lookup returns null.
                var policy = apiCaller.GetSitePolicies(computer.BelnetiaSiteId).First(x => x.PolicyName == dataRow["ServerPolicyName"] as String);

                return policy;

            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex, "Error getting server policy for client " + computer.ClientId);
            }

            return null;
        }

        /// <summary>
        /// Gets the left over client level policy name for a given endpoint
        /// </summary>
        /// <param name="computerId"></param>
        private static BelnetiaPolicy GetClientServerPolicy(int computerId, string siteId)
        {
            try
            {
                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);

                // When ClientLevelPolicySetting is 0, both columns come from the client's own
                // settings; otherwise both give the site default.
                var query = new ParameterizedQuery()
                {
                    Query = String.Format(@"SELECT IF(wclients.ClientLevelPolicySetting = 0, wclients.ServerPolicyName, wclients.SiteDefaultPolicyName) AS ServerPolicyName, IF(wclients.ClientLevelPolicySetting = 0, wclients.WorkstationPolicyName, wclients.SiteDefaultPolicyName) AS WorkstationPolicyName FROM plugin_belnetia3_clients wclients JOIN clients ON clients.clientId = wclients.ClientId JOIN computers ON computers.ClientID = clients.ClientID WHERE computers.ComputerId = {0};", computerId)
                };

                var dataTable = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(query).Tables[0];

                var dataRow = dataTable.Rows[0];

                // Only the server column is matched against the site's policies.
                var policy = apiCaller.GetSitePolicies(siteId).First(x => x.PolicyName == dataRow["ServerPolicyName"] as String);

                return policy;
            }
            catch { return null; }
        }

        /// <summary>
        /// Gets the left over Global level policy name
        /// </summary>
        private static BelnetiaPolicy GetGlobalServerPolicy()
        {
            try
            {
                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);

                var query = new ParameterizedQuery()
                {
                    Query = String.Format(@"SELECT ServerPolicyName FROM plugin_belnetia3_settings ")
                };

                var dataTable = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(query).Tables[0];

                var dataRow = dataTable.Rows[0];

                // Matches against all policies, not the site's, because the global setting is not
                // tied to one site.
                var policy = apiCaller.GetPolicies().First(x => x.PolicyName == dataRow["ServerPolicyName"] as String);

                return policy;
            }
            catch { return null; }
        }

        /// <summary>
        /// Gets the left over client level policy name for a given endpoint
        /// </summary>
        /// <param name="computerId"></param>
        private static BelnetiaPolicy GetClientWorkstationPolicy(int computerId, string siteId)
        {
            try
            {
                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);

                var query = new ParameterizedQuery()
                {
                    Query = String.Format(@"SELECT IF(wclients.ClientLevelPolicySetting = 0, wclients.ServerPolicyName, wclients.SiteDefaultPolicyName) AS ServerPolicyName, IF(wclients.ClientLevelPolicySetting = 0, wclients.WorkstationPolicyName, wclients.SiteDefaultPolicyName) AS WorkstationPolicyName FROM plugin_belnetia3_clients wclients JOIN clients ON clients.clientId = wclients.ClientId JOIN computers ON computers.ClientID = clients.ClientID WHERE computers.ComputerId = {0};", computerId)
                };

                var dataTable = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(query).Tables[0];

                var dataRow = dataTable.Rows[0];

                // Same query as the server variant; only the workstation column is used here.
                var policy = apiCaller.GetSitePolicies(siteId).First(x => x.PolicyName == dataRow["WorkstationPolicyName"] as String);

                return policy;
            }
            catch { return null; }
        }

        /// <summary>
        /// Gets the left over Global level policy name
        /// </summary>
        private static BelnetiaPolicy GetGlobalWorkstationPolicy()
        {
            try
            {
                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);

                var query = new ParameterizedQuery()
                {
                    Query = String.Format(@"SELECT WorkstationPolicyName FROM plugin_belnetia3_settings ")
                };

                var dataTable = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(query).Tables[0];

                var dataRow = dataTable.Rows[0];

                // A missing settings row or an unmatched name both end in null through the catch.
                var policy = apiCaller.GetPolicies().First(x => x.PolicyName == dataRow["WorkstationPolicyName"] as String);

                return policy;
            }
            catch { return null; }
        }

        /// <summary>
        /// The names of the policies that every site of the computers offers, in the order of the
        /// first site's list; for computers of one site, simply that site's policies.
        /// </summary>
        public static IList<string> GetPolicyNamesForComputers(IList<DashboardComputersComputer> computers)
        {
            var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);
            List<string> names = null;

            foreach (var siteId in computers.Select(c => c.BelnetiaSiteId).Distinct())
            {
                var siteNames = apiCaller.GetSitePolicies(siteId).Select(p => p.PolicyName).ToList();
                names = names == null ? siteNames : names.Intersect(siteNames).ToList();
            }

            return names ?? new List<string>();
        }

        /// <summary>
        /// Assigns the policy of this name, site by site, to the computers' endpoints through the
        /// API, marks their plugin_belnetia3_computers rows as having a computer-level policy, and
        /// writes their plugin_belnetia3_computer_policies rows. With hours, the assignment is
        /// temporary: the row keeps the policy to go back to and the UTC expiry at which
        /// Sync2.ResetTempPolicies reverts it. Without hours, the row holds the policy as
        /// permanent, so no earlier temporary assignment reverts it. The endpoints are polled so
        /// they fetch the policy at once. Computers without an endpoint cannot take a policy; their
        /// names are returned. An API failure throws and leaves that site's rows unchanged.
        /// </summary>
        public static IList<string> AssignComputerPolicy(IList<DashboardComputersComputer> computers, string policyName, int? temporaryHours)
        {
            var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);
            var db = ControlCenter.ControlCenterInstance.DatabaseAccess;
            var computerPolicyEditor = new DatabaseEditor("plugin_belnetia3_computer_policies", typeof(PluginBelnetia3ComputerPolicy), db);

            foreach (var siteId in computers.Select(c => c.BelnetiaSiteId).Distinct())
            {
                var computersInSite = computers.Where(c => c.BelnetiaSiteId == siteId && !string.IsNullOrEmpty(c.EndpointId)).ToList();
                if (!computersInSite.Any())
                {
                    continue;
                }

                var sitePolicies = apiCaller.GetSitePolicies(siteId);
                var policy = sitePolicies.First(p => p.PolicyName == policyName);

                apiCaller.SetComputerPolicy(siteId, policy.PolicyId, computersInSite.Select(c => c.EndpointId).ToList());

                foreach (var computer in computersInSite)
                {
                    db.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = "UPDATE `plugin_belnetia3_computers` SET `ComputerLevelPolicySetting`=1, `PolicyName`=@PolicyName WHERE `ComputerId`=@ComputerId;",
                        Parameters = new List<IQueryParameter>
                        {
                            new QueryParameter("@PolicyName", policy.PolicyName),
                            new QueryParameter("@ComputerId", computer.ComputerId.ToString())
                        }
                    });

                    var computerPolicy = new PluginBelnetia3ComputerPolicy
                    {
                        ComputerId = computer.ComputerId,
                        BelnetiaSiteId = siteId,
                        EndpointId = computer.EndpointId,
                        Is64Bit = computer.Is64Bit,
                        IsPolicyAssignmentTemporary = temporaryHours.HasValue,
                        CurrentlyAssignedPolicyId = policy.PolicyId,
                        CurrentlyAssignedPolicyName = policy.PolicyName,
                        PreviouslyAssignedPolicyId = "",
                        PreviouslyAssignedPolicyName = "",
                        TemporaryPolicyExpireTimeUtc = DateTime.MinValue
                    };

                    if (temporaryHours.HasValue)
                    {
                        SetPolicyToRevertTo(computerPolicy, computer, sitePolicies, db);
                        computerPolicy.TemporaryPolicyExpireTimeUtc = DateTime.UtcNow.AddHours(temporaryHours.Value);
                    }

                    computerPolicyEditor.Insert(computerPolicy, true);

                    BelnetiaAction.PollManagementConsole(db as IControlCenter5, computer);
                }
            }

            return computers.Where(c => string.IsNullOrEmpty(c.EndpointId)).Select(c => c.ComputerName).ToList();
        }

        /// <summary>
        /// A computer already on a temporary policy keeps the policy it was to go back to, so a
        /// second temporary choice still ends on the original one. Otherwise it goes back to the
        /// policy the grid shows for it, or to the site default when the site has no policy of
        /// that name.
        /// </summary>
        private static void SetPolicyToRevertTo(PluginBelnetia3ComputerPolicy computerPolicy, DashboardComputersComputer computer, IList<BelnetiaPolicy> sitePolicies, IDatabaseAccess db)
        {
            var existing = db.ParameterizedQuery(new ParameterizedQuery
            {
                Query = "SELECT `IsPolicyAssignmentTemporary`, `PreviouslyAssignedPolicyId`, `PreviouslyAssignedPolicyName` FROM `plugin_belnetia3_computer_policies` WHERE `ComputerId`=@ComputerId;",
                Parameters = new List<IQueryParameter> { new QueryParameter("@ComputerId", computer.ComputerId.ToString()) }
            }).Tables[0];

            if (existing.Rows.Count > 0 && HelperMethods.StringToBoolean(existing.Rows[0]["IsPolicyAssignmentTemporary"].ToString()))
            {
                computerPolicy.PreviouslyAssignedPolicyId = existing.Rows[0]["PreviouslyAssignedPolicyId"].ToString();
                computerPolicy.PreviouslyAssignedPolicyName = existing.Rows[0]["PreviouslyAssignedPolicyName"].ToString();
                return;
            }

            var previousPolicy = sitePolicies.FirstOrDefault(p => p.PolicyName == computer.PolicyName) ?? sitePolicies.FirstOrDefault(p => p.DefaultSetting);
            computerPolicy.PreviouslyAssignedPolicyId = previousPolicy?.PolicyId ?? "";
            computerPolicy.PreviouslyAssignedPolicyName = previousPolicy?.PolicyName ?? "";
        }

        /// <summary>
        /// Sets the default policy for client
        /// </summary>
        /// <param name="selectedClients"></param>
        public static void SetDefaultPolicyForClients(IList<DashboardClientsClient> selectedClients)
        {
            try
            {
                var apiCaller = new ApiCaller(ControlCenter.ControlCenterInstance.ApiModel);

                // Every selected client's site gets the policy named exactly "Global Server"; if
                // none exists, First throws and nothing is sent.
                BelnetiaPolicy policy = apiCaller.GetPolicies().First(x => x.PolicyName == "Global Server");

                // Distinct means each site gets one call even when several selected clients share
                // it.
                foreach (var siteId in selectedClients.Select(c => c.BelnetiaSiteId).Distinct())
                {
                    apiCaller.SetClientPolicy(siteId, policy.PolicyId);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so sites set before a failure stay changed.
                FrameworkLogger.Instance.Error(ex, null);
            }
        }
    }
}
