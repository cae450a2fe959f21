/*
 * Reads client, site and computer data for the plug-in: each method runs one query through the
 * console's database access and turns the rows into a list. GetComputersForClient goes through a
 * DatabaseContext that the constructor builds from the same host. The two site methods send SQL
 * straight to the host. Every method logs any exception and rethrows it, so callers still see the
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LabTech.Interfaces;
using Shared.Core.Logging;
using System.Data.SqlClient;
using System.Data;
using ZalmeVo.Api.Models;
using ZalmeVo.Core.Database;
using ZalmeVo.Dashboard.Clients;
using ZalmeVo.Dashboard.Computers;
using ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.Properties;

namespace ZalmeVo.Database
{
    /// <summary>
    /// Reads client and site data from the plugin_belnetia3 tables through the console's database
    /// access.
    /// </summary>
    public class ClientsRepository
    {
        #region "Fields"
        private readonly DatabaseContext _databaseContext;
        private readonly IDatabaseAccess _host;
        #endregion

        #region "Constructors"
        public ClientsRepository( IDatabaseAccess host )
        {
            _host = host;
            // The context uses the host passed to this constructor.
            _databaseContext = new DatabaseContext( host, Resources.AesKey, Resources.AesIV );
        }
        #endregion

        #region "Methods"
        public IList<DashboardComputersComputer> GetComputersForClient( int clientId )
        {
            try
            {
                // Reads every row of the computers view and filters in memory afterwards, so the
                // cost grows with all computers, not just this client's.
                var computers = _databaseContext.Table( "plugin_belnetia3_v_computersdatagrid", typeof( DashboardComputersComputer ) )
                    .SelectAll()
                    .Cast<DashboardComputersComputer>()
                    .ToList();
                // ClientId is held as a string, so the match is textual: clientId 42 matches "42"
                // but not "042" or " 42".
                return computers
                    .Where( c => c.ClientId == clientId.ToString() )
                    .ToList();
            }
            catch ( Exception ex )
            {
                FrameworkLogger.Instance.Error( ex );
                throw;
            }
        }

        public IList<string> GetSiteIds()
        {
            try
            {
                var results = new List<string>();
                // The join keeps only site IDs whose site row has Deactivated = 0. DISTINCT
                // collapses clients that share a site into one entry, and NULL or empty IDs are
                // skipped.
                var parameterizedQuery = new ParameterizedQuery
                {
                    Query = "SELECT DISTINCT(BelnetiaSiteId) FROM plugin_belnetia3_clients cl " +
                            "JOIN plugin_belnetia3_sites s on s.SiteId = cl.BelnetiaSiteId " +
                            "WHERE BelnetiaSiteId IS NOT NULL AND BelnetiaSiteId <> '' AND s.Deactivated = 0;"
                };

                // Only the first result table is read, and an empty result gives an empty list.
                foreach ( DataRow row in _host.ParameterizedQuery( parameterizedQuery ).Tables[ 0 ].Rows )
                {
                    results.Add( row[ "BelnetiaSiteId" ].ToString() );
                }
                return results;
            }
            catch ( Exception ex )
            {
                FrameworkLogger.Instance.Error( ex );
                throw;
            }
        }

        public IList<string> GetAllSiteKeycodes()
        {
            try
            {
                var results = new List<string>();
                // This query has no DISTINCT and no site join, so a keycode set on two clients
                // appears twice, and keycodes of deactivated sites are included.
                var parameterizedQuery = new ParameterizedQuery
                {
                    Query = "SELECT `BelnetiaSiteKeycode` FROM plugin_belnetia3_clients cl " +
                            " WHERE BelnetiaSiteKeycode IS NOT NULL AND BelnetiaSiteKeycode <> '';"
                };

                foreach ( DataRow row in _host.ParameterizedQuery( parameterizedQuery ).Tables[ 0 ].Rows )
                {
                    results.Add( row[ "BelnetiaSiteKeycode" ].ToString() );
                }
                return results;
            }
            catch ( Exception ex )
            {
                FrameworkLogger.Instance.Error( ex );
                throw;
            }
        }
        #endregion
    }
}
