using System;
using System.Collections.Generic;
using System.Linq;
using LabTech.Interfaces;
using Shared.Core.Logging;
using Shared.Models;
using ZalmeVo.Api;
using ZalmeVo.Api.Models;
using ZalmeVo.Core.Database;
using ZalmeVo.Database;
using ZalmeVo.Properties;

namespace ZalmeVo.Core
{
    /// <summary>
    /// Copies what the API knows into the plug-in's tables: the GSM sites, and for the computers
    /// the endpoint status, the GSM endpoint and policy, and the threat history. Runs in the server
    /// process, so it works only through the host it is handed.
    /// </summary>
    public class CacheData
    {
        private readonly ApiModel _apiModel;
        private readonly DatabaseContext _databaseContext;
        private readonly ComputersRepository _computersRepository;
        private readonly ClientsRepository _clientsRepository;

        public CacheData(IDatabaseAccess host)
        {
            _apiModel = new ApiModel(host);
            _databaseContext = new DatabaseContext(host, Resources.AesKey, Resources.AesIV);
            _computersRepository = new ComputersRepository(host);
            _clientsRepository = new ClientsRepository(host);
        }

        /// <summary>
        /// Writes every site the API lists into plugin_belnetia3_sites, updating sites already
        /// there.
        /// </summary>
        public void CacheSites()
        {
            _apiModel.Load(false);
            var sites = new ApiCaller(_apiModel).GetBelnetiaSites();

            var sitesTable = _databaseContext.Table("plugin_belnetia3_sites", typeof(BelnetiaGsmSite));
            foreach (var site in sites)
            {
                sitesTable.Insert(site, true);
            }

            FrameworkLogger.Instance.Info($"Cached {sites.Count} sites.", Verbosity.All);
        }

        /// <summary>
        /// Makes the API user an admin of every cached site, so the site's groups, policies,
        /// endpoints and threat history can be read. The API user is the console admin whose
        /// e-mail is the user name the credentials log in with.
        /// </summary>
        public void GrantAccessToSites()
        {
            _apiModel.Load(false);
            var apiCaller = new ApiCaller(_apiModel);

            var apiUser = apiCaller.GetAdmins()
                .FirstOrDefault(a => string.Equals(a.Email, _apiModel.Username, StringComparison.OrdinalIgnoreCase));
            if (apiUser == null)
            {
                FrameworkLogger.Instance.Info($"API user {_apiModel.Username} is not among the console admins; no site access granted.", Verbosity.All);
                return;
            }

            IDictionary<string, string> errors = null;
            foreach (BelnetiaGsmSite site in _databaseContext.Table("plugin_belnetia3_sites", typeof(BelnetiaGsmSite)).SelectAll())
            {
                errors = apiCaller.GrantUserAdminAccess(site.SiteId, apiUser.UserId);
            }

            // The error map is shared by all the calls above, so it is read once at the end.
            if (errors != null)
            {
                foreach (var error in errors)
                {
                    FrameworkLogger.Instance.Error($"Granting site admin access: {error.Key}");
                }
            }
        }

        /// <summary>
        /// Updates the plugin_belnetia3_computers rows whose MachineId the API knows, and adds the
        /// threat records of the clients' sites to plugin_belnetia3_threathistory. Records of
        /// machines that match no computer are skipped.
        /// </summary>
        public void CacheAll()
        {
            _apiModel.Load(false);
            var apiCaller = new ApiCaller(_apiModel);

            var machineIdComputerIds = _computersRepository.GetMachineIdComputerIdDictionary();
            var siteIds = _clientsRepository.GetSiteIds();
            var computersTable = _databaseContext.Table("plugin_belnetia3_computers", typeof(PluginBelnetia3ComputersNullable));
            var computers = computersTable.SelectAll()
                .Cast<PluginBelnetia3ComputersNullable>()
                .Where(c => c.ComputerId.HasValue)
                .ToDictionary(c => c.ComputerId.Value);
            var updatedComputers = new Dictionary<int, PluginBelnetia3ComputersNullable>();

            // Returns the row of the computer with that machine id, or null.
            Func<string, PluginBelnetia3ComputersNullable> findComputer = machineId =>
            {
                int computerId;
                PluginBelnetia3ComputersNullable computer;
                if (string.IsNullOrEmpty(machineId)
                    || !machineIdComputerIds.TryGetValue(machineId.ToLower(), out computerId)
                    || !computers.TryGetValue(computerId, out computer))
                {
                    return null;
                }

                updatedComputers[computerId] = computer;
                return computer;
            };

            // Endpoint status, for the whole GSM console and for each client's site keycode.
            var statuses = apiCaller.GetBelnetiaSkyStatusEndpoints().ToList();
            foreach (var keycode in _clientsRepository.GetAllSiteKeycodes().Distinct())
            {
                statuses.AddRange(apiCaller.GetBelnetiaSkyStatusSites(keycode));
            }

            foreach (var status in statuses)
            {
                var computer = findComputer(status.MachineId);
                if (computer == null)
                {
                    continue;
                }

                computer.EndpointKeycode = status.Keycode;
                computer.AgentVersion = status.AgentVersion;
                computer.AttentionRequired = status.AttentionRequired;
                computer.Infected = status.Infected;
                computer.ActiveThreats = status.ActiveThreats;
                computer.IsExpired = status.IsExpired;
                computer.LastSeen = status.LastSeen?.ToString("yyyy-MM-dd HH:mm:ss");
                computer.SystemStateUpdated = status.SystemStateUpdated?.ToString("yyyy-MM-dd HH:mm:ss");
                computer.RealtimeShield = status.RealtimeShield;
                computer.RemediationEnabled = status.RemediationEnabled;
                computer.IdShieldEnabled = status.IdShieldEnabled;
                computer.OfflineShieldEnabled = status.OfflineShieldEnabled;
                computer.PhishingShieldEnabled = status.PhishingShieldEnabled;
                computer.RootkitShieldEnabled = status.RootkitShieldEnabled;
                computer.UsbShieldEnabled = status.UsbShieldEnabled;
                computer.WebThreatShieldEnabled = status.WebThreatShieldEnabled;
                computer.SignatureUpdate = status.SignatureUpdate;
                computer.ExpirationDate = status.ExpirationDate;
                computer.DaysRemaining = status.DaysRemaining;
                computer.SilentInstall = status.SilentInstall;
                computer.LastScan = status.LastScan;
                computer.LastScanDuration = status.LastScanDuration;
                computer.FilesScanned = status.FilesScanned;
                computer.ScheduledScanEnabled = status.ScheduledScanEnabled;
                computer.ScheduledScanTime = status.ScheduledScanTime;
                computer.TotalScans = status.TotalScans;
                computer.TotalThreatsRemoved = status.TotalThreatsRemoved;
            }

            // GSM endpoints of the clients' sites: the endpoint id and the policy it runs.
            var endpointMachineIds = new Dictionary<string, string>();
            foreach (var siteId in siteIds)
            {
                foreach (var endpoint in apiCaller.GetBelnetiaConsoleGsmEndpointsForSite(siteId))
                {
                    endpointMachineIds[endpoint.EndpointId] = endpoint.MachineId;

                    var computer = findComputer(endpoint.MachineId);
                    if (computer == null)
                    {
                        continue;
                    }

                    computer.EndpointId = endpoint.EndpointId;
                    computer.PolicyName = endpoint.PolicyName;
                }
            }

            var lastDataRefresh = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (var computer in updatedComputers.Values)
            {
                computer.LastDataRefresh = lastDataRefresh;
                computersTable.Insert(computer, true);
            }

            FrameworkLogger.Instance.Info($"Cached data of {updatedComputers.Count} computers.", Verbosity.All);

            // Threat history; a record without a machine id is matched through its endpoint id.
            var threatHistoryTable = _databaseContext.Table("plugin_belnetia3_threathistory", typeof(PluginBelnetia3ThreatHistory));
            var threatCount = 0;
            foreach (var threat in apiCaller.GetBelnetiaGsmEndpointThreatHistory(siteIds))
            {
                string machineId = threat.MachineId;
                if (string.IsNullOrEmpty(machineId) && !string.IsNullOrEmpty(threat.EndpointId))
                {
                    endpointMachineIds.TryGetValue(threat.EndpointId, out machineId);
                }

                int computerId;
                if (string.IsNullOrEmpty(machineId) || !machineIdComputerIds.TryGetValue(machineId.ToLower(), out computerId))
                {
                    continue;
                }

                threatHistoryTable.Insert(new PluginBelnetia3ThreatHistory
                {
                    ComputerId = computerId,
                    EndpointId = threat.EndpointId,
                    MachineId = machineId,
                    FileName = threat.FileName,
                    PathName = threat.PathName,
                    MalwareGroup = threat.MalwareGroup,
                    FirstSeen = threat.FirstSeen,
                    LastSeen = threat.LastSeen
                }, true);
                threatCount++;
            }

            FrameworkLogger.Instance.Info($"Cached {threatCount} threat records.", Verbosity.All);
        }
    }
}
