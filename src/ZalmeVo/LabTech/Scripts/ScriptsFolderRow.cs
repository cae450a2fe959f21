/*
 * Holds an all-string scriptfolders row, filled by reflection from a ScriptFolder's Table element,
 * one property per element name.
 */
using System.Xml.Serialization;
using LabTech.Interfaces;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Scripts
{
    public class ScriptsFolderRow : IScriptsFolderRow
    {
        public string FolderID { get; set; }
        public string ParentID { get; set; }
        public string Name { get; set; }
        public string GUID { get; set; }
    }
}
