/*
 * Describes one monitor to install and an optional alert template to attach, in one of two forms
 * chosen by constructor. The XML form parses an exported monitor, deserializes its
 * Monitor/NewDataSet/Table element into an AgentUpdate and takes the name from it. The SQL form
 * keeps a name and a statement for MonitorManager to run. Both set Overwrite and fill the template
 * fields only when a template name is given. Otherwise HasCustomAlertTemplate is false, the
 * template strings stay null and AlertAction stays 0 rather than the -1 default.
 */
using System;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ZalmeVo.LabTech.Monitors
{
    public class Monitor
    {
        public bool IsAutomateXmlMonitor { get; set; }
        public AgentUpdate MonitorDatabaseModel { get; set; }
        public bool Overwrite { get; set; }

        /// <summary>
        /// Expects a root element holding Monitor, then NewDataSet, then Table. Malformed XML makes
        /// XDocument.Parse throw, and a missing child makes Element return null, so the ToString
        /// call below throws NullReferenceException.
        /// </summary>
        public Monitor(string xmlMonitor, string alertTemplateName = null, string alertTemplateSql = null,
            string alertTemplateScriptName = null, int alertAction = -1)
        {
            XElement xmlMonitorData = XDocument.Parse(xmlMonitor).Root;
            if (xmlMonitorData != null)
            {
                // ToString gives the Table element's outer XML, which AgentUpdate's XmlRoot name
                // Table lets the serializer accept as its root.
                string tableXmlString = xmlMonitorData
                    .Element("Monitor").Element("NewDataSet").Element("Table").ToString();

                XmlSerializer serializer = new XmlSerializer(typeof(AgentUpdate));
                using (System.IO.TextReader reader = new System.IO.StringReader(tableXmlString))
                {
                    MonitorDatabaseModel = (AgentUpdate)serializer.Deserialize(reader);
                }

                IsAutomateXmlMonitor = true;
                Overwrite = true;
                MonitorName = MonitorDatabaseModel.Name;
                // Left empty because this form writes MonitorDatabaseModel directly instead of
                // running SQL.
                MonitorSql = "";

                if (alertTemplateName != null)
                {
                    HasCustomAlertTemplate = true;
                    AlertTemplateName = alertTemplateName;
                    AlertTemplateSql = alertTemplateSql;
                    AlertTemplateScriptName = alertTemplateScriptName;
                    // MonitorManager copies this value into a new alert schedule's AlertAction.
                    AlertAction = alertAction;
                }
                else
                {
                    HasCustomAlertTemplate = false;
                }
            }
            else
            {
                throw new Exception("Failed to parse XML Monitor!");
            }
        }
        /// <summary>
        /// Monitor defined by SQL; MonitorManager runs monitorSql only when no agent named
        /// monitorName exists yet.
        /// </summary>
        public Monitor(string monitorName, string monitorSql, string alertTemplateName = null, string alertTemplateSql = null, string alertTemplateScriptName = null, int alertAction = -1)
        {
            IsAutomateXmlMonitor = false;
            // For this form VerifyMonitor ignores Overwrite, but Install still resets an agent
            // that already existed.
            Overwrite = true;
            MonitorName = monitorName;
            MonitorSql = monitorSql;

            if (alertTemplateName != null)
            {
                HasCustomAlertTemplate = true;
                AlertTemplateName = alertTemplateName;
                AlertTemplateSql = alertTemplateSql;
                AlertTemplateScriptName = alertTemplateScriptName;
                AlertAction = alertAction;
            }
            else
            {
                HasCustomAlertTemplate = false;
            }
        }

        public string MonitorName { get; set; }
        public string MonitorSql { get; set; }
        public bool HasCustomAlertTemplate { get; set; }
        public string AlertTemplateName { get; set; }
        public string AlertTemplateSql { get; set; }
        public string AlertTemplateScriptName { get; set; }
        public int AlertAction { get; set; }
    }
}
