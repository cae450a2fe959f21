/*
 * Holds the full Agents row. XmlSerializer fills it from the Table element of an exported monitor,
 * and MonitorManager writes it back whole. AgentID is nullable: MonitorManager clears it when no
 * agent of that name exists and sets it to the existing agent's id otherwise.
 */
using System;
using System.Xml.Serialization;

namespace ZalmeVo.LabTech.Monitors
{
    [XmlRoot(ElementName = "Table")]
    public class AgentUpdate
    {
        public int? AgentID { get; set; }
        public string Name { get; set; }
        public int LocID { get; set; }
        public int ClientID { get; set; }
        public int ComputerID { get; set; }
        public string DriveID { get; set; }
        public int CheckAction { get; set; }
        public int AlertAction { get; set; }
        public string AlertMessage { get; set; }
        public int ContactID { get; set; }
        /// <summary>
        /// The lower-case name is needed because XmlSerializer matches element names
        /// case-sensitively, and ResetMonitor reads the same `interval` column.
        /// </summary>
        public int interval { get; set; }
        public string Where { get; set; }
        public string What { get; set; }
        public string DataOut { get; set; }
        public int Comparor { get; set; }
        public string DataIn { get; set; }
        public DateTime LastScan { get; set; }
        public DateTime LastFailed { get; set; }
        public int FailCount { get; set; }
        public string IDField { get; set; }
        public int AlertStyle { get; set; }
        public int Changed { get; set; }
        public DateTime Last_Date { get; set; }

        public string Last_User { get; set; }
        public int ReportCategory { get; set; }
        public int TicketCategory { get; set; }
        public int Flags { get; set; }
        public string GUID { get; set; }
        public string AgentDefaultGUID { get; set; }
        public int WarningCount { get; set; }
        public int DeviceId { get; set; }
    }
}
