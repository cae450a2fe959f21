/*
 * Holds a typed lt_scripts row, mapped by DatabaseModel and readable from a Table element.
 * MonitorManager selects one by ScriptName to get the ScriptId for a new alert schedule. Unlike
 * the all-string LtScriptsRow, it stores ids, version and flags as numbers and the script kinds as
 * booleans.
 */
using System;
using System.Xml.Serialization;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Monitors
{
    [XmlRoot(ElementName = "Table")]
    [DatabaseModel("lt_scripts")]
    public class LtScript
    {
        public int? ScriptId { get; set; }
        public int? FolderId { get; set; }
        public string ScriptName { get; set; }
        public string ScriptNotes { get; set; }
        public string Permission { get; set; }
        public string EditPermission { get; set; }
        public bool ComputerScript { get; set; }
        public bool LocationScript { get; set; }
        public bool MaintenanceScript { get; set; }
        public bool FunctionScript { get; set; }
        public string LicenseData { get; set; }
        public string ScriptData { get; set; }
        public int ScriptVersion { get; set; }
        public string ScriptGuid { get; set; }
        public int ScriptFlags { get; set; }
        public string Parameters { get; set; }
        public string Last_User { get; set; }
        public DateTime Last_Date { get; set; }
    }
}
