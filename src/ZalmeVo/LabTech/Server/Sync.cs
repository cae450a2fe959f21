/*
 * Runs the plugin's periodic sync, which purges old threat-history rows. Initialize must run
 * first: it casts the host to IDatabaseAccess and builds the DatabaseContext from the resource AES
 * key and IV. Errors in either step are logged, not rethrown.
 */
using System;
using LabTech.Interfaces;
using Shared.Core.Logging;
using ZalmeVo.Core.Database;
using ZalmeVo.Properties;

namespace ZalmeVo.LabTech.Server
{
    public class Sync : ISync
    {
        private IDatabaseAccess _host;
        private DatabaseContext _databaseContext;

        public void Initialize(IControlCenter host)
        {
            try
            {
                _host = host as IDatabaseAccess;
                _databaseContext = new DatabaseContext(_host, Resources.AesKey, Resources.AesIV);
                FrameworkLogger.Instance.Info("Init Sync", Verbosity.All);
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex);
            }
        }

        public void Decommision()
        {
        }

        public void Syncronize()
        {
            try
            {
                // If Initialize failed, _databaseContext is null, and the resulting
                // NullReferenceException lands in this catch.
                PurgeOldThreatHistory();
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex);
            }
        }

        private void PurgeOldThreatHistory()
        {
            // DATEDIFF yields whole days. For example, a row last seen 90 days ago is deleted, and
            // one last seen 89 days ago is kept.
            _databaseContext.ImportQuery("DELETE FROM plugin_belnetia3_threathistory WHERE DATEDIFF(CURRENT_DATE(), LastSeen) >= 90;");
        }

        public string Name { get { return Resources.PluginName + " - Sync"; } }
    }
}
