/*
 * Holds static references that the rest of the program reads and writes: the dashboard window,
 * navigation controls, database access objects, a random number generator, some flags and the
 * current user id. Both UserSec properties build a usersec query from UserId on every read, run it
 * through ControlCenter6 and join the ids with commas, so ControlCenter6 must be set before either
 * is read.
 */
using System;
using System.Windows.Controls;
using LabTech.Interfaces;
using ZalmeVo.Core;
using ZalmeVo.Dashboard.Navigation;
using ZalmeVo.Properties;

namespace ZalmeVo.LabTech.ControlCenter
{
    public class ControlCenterInstance
    {
        public static Dashboard.DashboardWindow MainWindow { get; set; }
        public static DashboardNavigationUserControl DashboardNavigationUserControl { get; set; }
        public static Random RandomNumberGenerator { get; set; }
        // ReSharper disable once InconsistentNaming
        public static IDatabaseAccess DatabaseAccess { get; set; }
        public static IControlCenter6 ControlCenter6 { get; set; }
        public static bool UseMockData { get; set; }
        public static Api.ApiModel ApiModel { get; set; }
        public static bool IsInitialized { get; set; }
        public static ZalmeVo.Tabs.Computer.Navigation.ComputerTabNavigationUserControl ComputersTabNavigationUserControl { get; set; }
        public static string UserId { get; set; }
        /// <summary>
        /// Runs a fresh query on each read and caches nothing; rows with ClientId 3 and 7 give
        /// "3,7".
        /// </summary>
        public static string UserSecClientsList {
            get {
                string query = $"SELECT DISTINCT ClientId FROM usersec WHERE UserID = '{EscapeSqlString(UserId)}'";
                return string.Join(",", ControlCenter6.GetValues(query).ToArray());
            }
            }
        public static string UserSecComputerList
        {
            get
            {
                string query = $"SELECT DISTINCT ComputerId FROM usersec WHERE UserID = '{EscapeSqlString(UserId)}'";
                return string.Join(",", ControlCenter6.GetValues(query).ToArray());
            }
        }

        /// <summary>
        /// Doubles backslashes first, then single quotes, so a'b\c becomes a''b\\c; null stays null
        /// and interpolates as an empty id.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
