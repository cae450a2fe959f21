/*
 * Holds one AlertTemplates schedule row for an alert template. MonitorManager looks one up by
 * AlertActionID and, if none exists, inserts a new one with a null AlertID.
 */
using System;
using LabTech.Interfaces;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Monitors
{
    public class AlertTemplates
    {
        public int? AlertID { get; set; }
        public int AlertActionID { get; set; }
        public int DayOfWeek { get; set; }
        public string TimeStart { get; set; }
        public string TimeEnd { get; set; }
        public int AlertAction { get; set; }
        public int ContactID { get; set; }
        public int UserID { get; set; }
        public int ScriptID { get; set; }
        public string Message { get; set; }
        public int Trump { get; set; }
        public string GUID { get; set; }
        public int WarningAction { get; set; }
    }
}
