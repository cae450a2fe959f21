/*
 * Adds ParentID, Parents and Children to the base master group row; both classes map to
 * mastergroups and read from a Table element.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Monitors
{
    [XmlRoot(ElementName = "Table")]
    [DatabaseModel("mastergroups")]
    public class MasterGroup : MasterGroupWithoutIds
    {
        [Key]
        public int? ParentID { get; set; }
        public string Parents { get; set; }
        public string Children { get; set; }
    }
}
