/*
 * Reads the plug-in's machine ID table and returns the machine IDs lower-cased, either as a plain
 * list or as a map from machine ID to computer ID. Both methods query the host directly, and a
 * failure of the query itself is logged and rethrown. The map builder instead logs and skips any
 * row it cannot add, so one bad row does not stop the rest.
 */
using System;
using System.Collections.Generic;
using LabTech.Interfaces;
using Shared.Core.Logging;
using System.Data.SqlClient;
using System.Data;
using ZalmeVo.Database.Interfaces;

namespace ZalmeVo.Database
{
    /// <summary>
    /// Reads machine identifiers from plugin_belnetia3_computers. Identifiers are lower-cased so
    /// lookups ignore case.
    /// </summary>
    public class ComputersRepository : IComputersRepository
    {
        #region "Fields"
        private readonly IDatabaseAccess _host;
        #endregion

        #region "Constructors"
        public ComputersRepository(IDatabaseAccess host)
        {
            _host = host;
        }
        #endregion

        #region "Methods"
        public IList<string> GetMachineIdsList()
        {
            try
            {
                var results = new List<string>();
                var parameterizedQuery = new ParameterizedQuery
                {
                    Query = "SELECT `MachineId` FROM plugin_belnetia3_computers;"
                };

                foreach ( DataRow row in _host.ParameterizedQuery( parameterizedQuery ).Tables[ 0 ].Rows )
                {
                    // A NULL column becomes an empty string through ToString, so NULL and empty
                    // IDs are both skipped, while repeated IDs stay in the list.
                    if ( !string.IsNullOrEmpty( row[ "MachineId" ].ToString() ) )
                    {
                        results.Add( row["MachineId"].ToString().ToLower());
                    }
                }
                return results;
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Computerid instead of computercacheid as the sites may no longer exist in cwaas.
        /// </summary>
        public IDictionary<string, int> GetMachineIdComputerIdDictionary()
        {
            try
            {
                var results = new Dictionary<string, int>();
                // The left join keeps rows whose ComputerId has no match in computers. Name is
                // then NULL, and it is used only in the duplicate log message.
                var parameterizedQuery = new ParameterizedQuery
                {
                    Query = "SELECT wrc.MachineId, wrc.ComputerId, c.Name FROM plugin_belnetia3_computers wrc " +
                            "left outer join computers c on wrc.ComputerId = c.ComputerID;"
                };

                foreach ( DataRow row in _host.ParameterizedQuery( parameterizedQuery ).Tables[ 0 ].Rows )
                {
                    try
                    {
                        if ( !string.IsNullOrEmpty(row[ "MachineId" ].ToString()))
                        {
                            // Keys are lower-cased, so "ABC" and "abc" collide: Add throws
                            // ArgumentException on the second, and the first ComputerId stays in
                            // the map.
                            results.Add( row[ "MachineId" ].ToString().ToLower(), Convert.ToInt32( row[ "ComputerId" ].ToString() ) );
                        }
                    }
                    catch ( ArgumentException ex )
                    {
                        // Looks up the ComputerId already stored under this key so the log names
                        // both computers that share the machine ID.
                        int existingComputerId;
                        results.TryGetValue(row["MachineId"].ToString().ToLower(), out existingComputerId);
                        FrameworkLogger.Instance.Error( ex );
                        FrameworkLogger.Instance.Info( string.Format( "Duplicate Machine Id({0}) found for {1}. Processing will not continue for this computer. Duplication for these ComputerID's:  {2} {3}", row[ "MachineId" ], row[ "Name" ], existingComputerId, row[ "ComputerId" ] ) );
                    }
                    catch ( Exception ex )
                    {
                        // Other per-row failures, such as a ComputerId that Convert.ToInt32 cannot
                        // parse, are logged, and only that row is dropped.
                        FrameworkLogger.Instance.Error( ex );
                    }
                }
                return results;
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex);
                throw;
            }
        }
        
        #endregion
    }
}
