/*
 * Fills AllLocations either with 25 randomly generated locations or with the locations of the
 * clients listed in ControlCenterInstance.UserSecClientsList, then sets LastDataRefreshDate from
 * the newest computer refresh time. The client ids are not bound as a parameter: SanitizeIdList
 * reduces them to integer tokens, which are written into the query text. As in the computers
 * model, list setters notify only when a new instance is assigned, and items are added in place
 * after Clear.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using LabTech.Interfaces;
using ZalmeVo.Annotations;
using ZalmeVo.Core;
using ZalmeVo.Dashboard.Locations.Interfaces;
using ZalmeVo.LabTech.ControlCenter;

namespace ZalmeVo.Dashboard.Locations
{
    public class DashboardLocationsModel : IDashboardLocationsModel
    {
        private IList<IDashboardLocationsLocation> _displayedLocations;
        /// <summary>
        /// Clear sets this to an empty list, and Load adds nothing to it.
        /// </summary>
        public IList<IDashboardLocationsLocation> DisplayedLocations
        {
            get { return _displayedLocations; }
            set
            {
                // For List<T> this compares references, so only a different instance raises
                // PropertyChanged. Adding to the current list does not.
                if (Equals(value, _displayedLocations)) return;
                _displayedLocations = value;
                OnPropertyChanged("DisplayedLocations");
            }
        }

        private IList<IDashboardLocationsLocation> _allLocations;
        public IList<IDashboardLocationsLocation> AllLocations
        {
            get { return _allLocations; }
            set
            {
                if (Equals(value, _allLocations)) return;
                _allLocations = value;
                OnPropertyChanged("AllLocations");
            }
        }

        /// <summary>
        /// New instances are assigned, so each assignment raises PropertyChanged.
        /// LastDataRefreshDate is not reset.
        /// </summary>
        public void Clear()
        {
            DisplayedLocations = new List<IDashboardLocationsLocation>();
            AllLocations = new List<IDashboardLocationsLocation>();

        }

        /// <summary>
        /// Appends to the existing AllLocations, so Clear or another assignment must run first to
        /// give a non-null list.
        /// </summary>
        public void LoadMock()
        {
            for (var i = 0; i < 25; i++)
            {
                var newLocation = new DashboardLocationsLocation();
                newLocation.CreateRandom(ControlCenterInstance.RandomNumberGenerator);
                AllLocations.Add(newLocation);
            }
        }

        /// <summary>
        /// Unlike the computers model, the refresh time is read after both paths, so loading mock
        /// data still queries the database for it.
        /// </summary>
        public void Load(bool loadMock)
        {
            Clear();
            if (loadMock)
            {
                LoadMock();
            }
            else
            {
                // Each location of a listed client gives one row. The left joins keep locations
                // that have no plugin_belnetia3_locations or plugin_belnetia3_clients row, with
                // AutoDeploy falling back to 0 and BelnetiaSiteId coming back null.
                ParameterizedQuery parameterizedQuery = new ParameterizedQuery()
                {
                    Query = string.Format("SELECT C.Name AS ClientName, C.ClientID as ClientId, L.LocationId, IFNULL(PL.AutoDeploy, 0) AS AutoDeploy,PC.BelnetiaSiteId, L.Name AS LocationName " +
                                          "FROM locations L " +
                                          "INNER JOIN clients C ON L.ClientID = C.ClientID " +
                                          "LEFT OUTER JOIN plugin_belnetia3_locations PL ON PL.LocationId = L.LocationID " +
                                          "LEFT OUTER JOIN plugin_belnetia3_clients PC ON PC.ClientId = C.ClientID " +
                                          "WHERE C.ClientId IN({0})", SanitizeIdList(ControlCenterInstance.UserSecClientsList))
                };
                foreach (DataRow row in ControlCenterInstance.DatabaseAccess.ParameterizedQuery(parameterizedQuery).Tables[0].Rows)
                {
                    // LocationId is unboxed with a cast, which throws InvalidCastException unless
                    // the column holds an int. A null BelnetiaSiteId arrives as DBNull, whose
                    // ToString gives an empty string.
                    DashboardLocationsLocation newLocation = new DashboardLocationsLocation()
                    {
                        AutoDeploy = (HelperMethods.StringToBoolean(row["AutoDeploy"].ToString())),
                        ClientName = (row["ClientName"].ToString()),
                        LocationName = (row["LocationName"].ToString()),
                        LocationId = ((int)row["LocationId"]),
                        BelnetiaSiteId=(row["BelnetiaSiteId"].ToString())

                    };
                    AllLocations.Add(newLocation);
                }
      }
            UpdateLastRefreshDateTimeStamp();
        }

        /// <summary>
        /// Keeps only the comma-separated entries that parse as int after trimming. For example, "
        /// 3, x,7 " becomes "3,7". When none is left, or the input is null or empty, it gives
        /// "NULL", which matches no client.
        /// </summary>
        private static string SanitizeIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids)) return "NULL";
            int id;
            // Tokens are kept as trimmed text, not reformatted. Because int.TryParse accepts a
            // sign, " +5" and "-2" pass through as "+5" and "-2". A token outside the int range
            // fails the parse and is dropped.
            var list = string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => int.TryParse(s, out id)));
            return list == "" ? "NULL" : list;
        }

        private string _lastDataRefreshDate;
        public string LastDataRefreshDate
        {
            get { return _lastDataRefreshDate; }
            set
            {
                if (value == _lastDataRefreshDate) return;
                _lastDataRefreshDate = value;
                OnPropertyChanged("LastDataRefreshDate");
            }
        }
        /// <summary>
        /// Same query and handling as in the computers model: the newest LastDataRefresh over all
        /// computers, "N/A" for a null, empty or "-9999" result, and an uncaught FormatException if
        /// the text cannot be parsed.
        /// </summary>
        private void UpdateLastRefreshDateTimeStamp()
        {
                ParameterizedQuery getTimeStampQuery = new ParameterizedQuery();
                getTimeStampQuery.Query = "SELECT LastDataRefresh FROM plugin_belnetia3_computers ORDER BY LastDataRefresh DESC LIMIT 1";
                string timestamp = ControlCenterInstance.ControlCenter6.ParameterizedScalarQuery(getTimeStampQuery);

                if (string.IsNullOrEmpty(timestamp) || timestamp == "-9999") { LastDataRefreshDate = "N/A"; return; }

                System.DateTime dt = System.Convert.ToDateTime(timestamp);

                // Uses the current culture's general pattern. The UTC label is text only and no
                // conversion is done.
                LastDataRefreshDate = string.Format("{0} UTC",dt.ToString(Thread.CurrentThread.CurrentCulture));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

     
    }
}
