using System;
using System.Collections.Generic;
using System.Data;
using LabTech.Interfaces;

namespace ZalmeVo.Core.MainPluginTimer
{
    /// <summary>
    /// A timed action whose interval ({Name}TimerInterval), last run in UTC
    /// (Last{Name}ExecutionUTC) and execute-now flag (Execute{Name}Now) are kept in the settings
    /// row with Id 1 of the plug-in's settings table.
    /// </summary>
    public class AutomateIntervalTimedAction : IntervalTimedAction, IUpdateTimerActionInfo
    {
        private readonly IDatabaseAccess _host;
        private readonly string _settingsTable;

        public AutomateIntervalTimedAction(string name, Action action, IDatabaseAccess host, string settingsTable, string pluginGuid)
            : base(name, action)
        {
            _host = host;
            _settingsTable = settingsTable;
            PluginGuid = pluginGuid;
        }

        public string PluginGuid { get; }

        /// <summary>
        /// The action can run once its settings can be read.
        /// </summary>
        public bool CanExecute()
        {
            return GetTimerActionInfo() != null;
        }

        public TimerActionInfo GetTimerActionInfo()
        {
            var dataSet = _host.ParameterizedQuery(new ParameterizedQuery
            {
                Query = $"SELECT `{TimedActionName}TimerInterval` AS `Interval`, `Last{TimedActionName}ExecutionUTC` AS `LastExecution`, `Execute{TimedActionName}Now` AS `ExecuteNow` FROM `{_settingsTable}` WHERE `Id`=1;"
            });
            if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
            {
                return null;
            }

            DataRow row = dataSet.Tables[0].Rows[0];
            return new TimerActionInfo
            {
                Interval = row["Interval"] is TimeSpan interval ? interval : TimeSpan.Parse(row["Interval"].ToString()),
                // An action that never ran has no last run, so it is due at once.
                LastExecution = row["LastExecution"] is DateTime lastExecution ? lastExecution : DateTime.MinValue,
                ExecuteNow = HelperMethods.StringToBoolean(row["ExecuteNow"].ToString())
            };
        }

        public void UpdateLastActionExecution()
        {
            _host.ParameterizedNonQuery(new ParameterizedQuery
            {
                Query = $"UPDATE `{_settingsTable}` SET `Last{TimedActionName}ExecutionUTC`=@LastExecution WHERE `Id`=1;",
                Parameters = new List<IQueryParameter> { new QueryParameter("@LastExecution", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")) }
            });
        }

        public void SetExecuteNow(bool executeNow)
        {
            _host.ParameterizedNonQuery(new ParameterizedQuery
            {
                Query = $"UPDATE `{_settingsTable}` SET `Execute{TimedActionName}Now`=@ExecuteNow WHERE `Id`=1;",
                Parameters = new List<IQueryParameter> { new QueryParameter("@ExecuteNow", HelperMethods.BooleanToString(executeNow)) }
            });
        }
    }
}
