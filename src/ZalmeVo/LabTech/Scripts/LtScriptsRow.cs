/*
 * Holds an all-string lt_scripts row implementing ILtScriptsRow. ScriptsManager fills it by
 * reflection from an exported script's elements and writes each property back as a string query
 * parameter. Strings let any element text be copied in without conversion.
 */
using System.Xml.Serialization;
using LabTech.Interfaces;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Scripts
{
    public class LtScriptsRow : ILtScriptsRow
    {
        public string FolderId { get; set; }
        public string ScriptId { get; set; }
        public string ScriptName { get; set; }
        public string ScriptNotes { get; set; }
        public string Permission { get; set; }
        public string EditPermission { get; set; }
        public string ComputerScript { get; set; }
        public string LocationScript { get; set; }
        public string MaintenanceScript { get; set; }
        public string FunctionScript { get; set; }
        public string LicenseData { get; set; }
        public string ScriptData { get; set; }
        public string ScriptVersion { get; set; }
        public string ScriptGuid { get; set; }
        public string ScriptFlags { get; set; }
        public string Parameters { get; set; }
    }
}
