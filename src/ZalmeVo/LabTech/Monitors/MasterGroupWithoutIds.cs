/*
 * Holds a mastergroups row without the parent columns, used directly or as MasterGroup's base. It
 * carries XmlSerializer hints so the row reads cleanly from an exported Table element. SubGroups
 * can hold child MasterGroup objects to form a tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Monitors
{
    [XmlRoot(ElementName = "Table")]
    [DatabaseModel("mastergroups")]
    public class MasterGroupWithoutIds
    {
        [Key]
        public int? GroupID { get; set; }
        public int depth { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public int Permissions { get; set; }
        public int Template { get; set; }
        public int AutoJoinScript { get; set; }
        public int Master { get; set; }
        public int LimitToParent { get; set; }
        public int Control { get; set; }
        public int ControlID { get; set; }
        public string Notes { get; set; }
        public int MaintenanceID { get; set; }
        /// <summary>
        /// Skipped by XmlSerializer, so after deserialization it keeps the DateTime default.
        /// </summary>
        [XmlIgnore]
        public DateTime MaintWindowApplied { get; set; }
        public int GroupType { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Reads the GUID element, since the case-sensitive serializer would otherwise look for an
        /// element named Guid.
        /// </summary>
        [XmlElement(ElementName = "GUID")]
        public string Guid { get; set; }
        public int? AssetID { get; set; }
        public int? NetworkPermissions { get; set; }
        public int? NetworkJoin { get; set; }
        public int? NetworkJoinOptions { get; set; }
        public int? ContactPermissions { get; set; }
        public int? ContactJoin { get; set; }
        public int? ContactJoinOptions { get; set; }
        /// <summary>
        /// Nothing in this class fills this list.
        /// </summary>
        public List<MasterGroup> SubGroups { get; set; }
    }
}
