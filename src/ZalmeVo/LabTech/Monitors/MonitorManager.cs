/*
 * Installs monitors into the Agents table through a DatabaseContext, then resets their agents.
 * VerifyMonitor writes the agent row for XML monitors, or runs the monitor's SQL only when no
 * agent of that name exists, and returns the agent found by name afterwards. For XML monitors with
 * a custom template, GetOrCreateAlertTemplate ensures the template and its schedule exist, and
 * AttachAlertTemplateToMonitor stores the template's AlertActionID on the agent. ResetMonitor then
 * clears the agent's database alerts and backdates its LastScan.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Monitors
{
    public class MonitorManager
    {
        private DatabaseContext _databaseContext;
        public List<Monitor> MonitorCollection { get; }

        public MonitorManager(List<Monitor> monitorCollection, DatabaseContext databaseContext)
        {
            _databaseContext = databaseContext;
            MonitorCollection = monitorCollection;
        }

        /// <summary>
        /// Handles monitors in list order. An agent still not found by name after install is not
        /// reset, while an existing SQL-form agent is reset whenever Overwrite is true.
        /// </summary>
        public void Install()
        {
            foreach (var monitor in MonitorCollection)
            {
                var agent = VerifyMonitor(monitor);

                if (agent != null && monitor.Overwrite)
                {
                    ResetMonitor(agent);
                }
            }
        }

        private Agent VerifyMonitor(Monitor monitor)
        {
            Agent agent;

            // Agents are matched by Name only, so monitors sharing a name resolve to the same
            // agent.
            agent = _databaseContext.Table("Agents", typeof(Agent)).SelectOne(monitor.MonitorName, "Name");

            if (monitor.IsAutomateXmlMonitor)
            {

                // Both Monitor constructors set Overwrite, so unless a caller clears it this
                // branch runs for every XML monitor.
                if (agent == null || monitor.Overwrite)
                {
                    if (agent == null)
                    {
                        // No agent exists yet, so the row is written without an id.
                        monitor.MonitorDatabaseModel.AgentID = null;
                        _databaseContext.Table("Agents", typeof(AgentUpdate)).Insert(monitor.MonitorDatabaseModel, true);
                    }
                    else
                    {
                        // Carries the existing agent's id in the written row.
                        monitor.MonitorDatabaseModel.AgentID = agent.AgentID;
                        _databaseContext.Table("Agents", typeof(AgentUpdate)).Insert(monitor.MonitorDatabaseModel, true);
                    }

                    if (monitor.HasCustomAlertTemplate)
                    {
                        AlertTemplate alertTemplate = GetOrCreateAlertTemplate(monitor);
                        // Selects again because the agent was null before a first insert, and the
                        // attach step needs the stored row.
                        agent = _databaseContext.Table("Agents", typeof(Agent)).SelectOne(monitor.MonitorName, "Name");
                        AttachAlertTemplateToMonitor(monitor, agent, alertTemplate);
                    }
                    else
                    {
                        agent = _databaseContext.Table("Agents", typeof(Agent)).SelectOne(monitor.MonitorName, "Name");
                    }
                }
            }
            else
            {
                if (agent == null)
                {
                    // If this SQL does not create an agent with exactly MonitorName, the re-select
                    // stays null and Install skips the reset.
                    _databaseContext.ImportQuery(monitor.MonitorSql);
                    agent = _databaseContext.Table("Agents", typeof(Agent)).SelectOne(monitor.MonitorName, "Name");
                }
            }

            return agent;

        }

        /// <summary>
        /// The name check always passes here, because HasCustomAlertTemplate is set only with a
        /// non-null name. A null agent from a failed re-select throws NullReferenceException.
        /// </summary>
        private void AttachAlertTemplateToMonitor(Monitor monitor, Agent agent, AlertTemplate alertTemplate)
        {
            if (monitor.AlertTemplateName != null)
            {
                agent.AlertAction = alertTemplate.AlertActionID;
                _databaseContext.Table("Agents", typeof(Agent)).Insert(agent, true);
            }
        }

        private AlertTemplate GetOrCreateAlertTemplate(Monitor monitor)
        {

            AlertTemplate alertTemplate;

            // Runs AlertTemplateSql only when no template has this name; if it is still missing
            // afterwards, reading AlertActionID throws NullReferenceException.
            alertTemplate = _databaseContext.Table("AlertTemplate", typeof(AlertTemplate)).SelectOne(monitor.AlertTemplateName, "Name");
            if (alertTemplate == null)
            {
                _databaseContext.ImportQuery(monitor.AlertTemplateSql);
                alertTemplate = _databaseContext.Table("AlertTemplate", typeof(AlertTemplate)).SelectOne(monitor.AlertTemplateName, "Name");
            }
            // Fetched before the schedule check but used only for a new schedule. A missing script
            // throws there, and a null ScriptId converts to 0.
            LtScript script = _databaseContext.Table("lt_scripts", typeof(LtScript)).SelectOne(monitor.AlertTemplateScriptName, "ScriptName");

            // An existing schedule is left unchanged, so a different AlertAction or script in the
            // monitor does not update it.
            AlertTemplates alertSchedule = _databaseContext.Table("AlertTemplates", typeof(AlertTemplates)).SelectOne(alertTemplate.AlertActionID, "AlertActionID", false);

            if (alertSchedule == null)
            {
                // A new schedule spans 00:00:00 to 23:59:00 with DayOfWeek 127, ContactID 1 and
                // UserID 0, and takes AlertAction from the monitor; AlertID is null for a new row.
                alertSchedule = new AlertTemplates
                {
                    AlertID = null,
                    AlertActionID = alertTemplate.AlertActionID,
                    DayOfWeek = 127,
                    TimeStart = "00:00:00",
                    TimeEnd = "23:59:00",
                    AlertAction = monitor.AlertAction,
                    ContactID = 1,
                    UserID = 0,
                    ScriptID = Convert.ToInt32(script.ScriptId),
                    Message = "",
                    Trump = 0
                };
                _databaseContext.Table("AlertTemplates", typeof(AlertTemplates)).Insert(alertSchedule, false);
            }

            return alertTemplate;
        }
        private void ResetMonitor(Agent agent)
        {
            // Both statements run in one ImportQuery: the agent's databasealerts rows are deleted,
            // then LastScan is set to now minus the agent's own interval in seconds, so an
            // interval of 300 gives five minutes ago. AgentID is an int, so only a number is
            // interpolated.
            string query = $"DELETE FROM `databasealerts` WHERE `AgentID`={agent.AgentID}; UPDATE `Agents` SET `LastScan`=Date_SUB(now(),INTERVAL `interval` SECOND) WHERE `AgentID`={agent.AgentID};";
            _databaseContext.ImportQuery(query);

        }
    }
}
