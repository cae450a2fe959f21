/*
 * Carries one script row as sixteen string properties, one per column, with no defaults or checks,
 * so every value travels as text whatever it holds.
 */
namespace ZalmeVo.LabTech.Scripts
{
    /// <summary>
    /// The columns of an `lt_scripts` row; ScriptsManager builds its statements from these names.
    /// </summary>
    public interface ILtScriptsRow
    {
        string FolderId { get; set; }
        /// <summary>
        /// As text, ids compare as strings: "10" orders before "9".
        /// </summary>
        string ScriptId { get; set; }
        string ScriptName { get; set; }
        string ScriptNotes { get; set; }
        string Permission { get; set; }
        string EditPermission { get; set; }
        string ComputerScript { get; set; }
        string LocationScript { get; set; }
        string MaintenanceScript { get; set; }
        string FunctionScript { get; set; }
        string LicenseData { get; set; }
        string ScriptData { get; set; }
        string ScriptVersion { get; set; }
        string ScriptGuid { get; set; }
        string ScriptFlags { get; set; }
        string Parameters { get; set; }
    }
}
