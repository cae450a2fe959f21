/*
 * Holds a groupagents row, bound to that table by the DatabaseModel attribute. It repeats many of
 * AgentUpdate's monitor columns and adds GroupID, SearchID, ScriptID, DataCollector, Category and
 * ScriptTarget. AgentID is the key and is nullable, so a row can be written with no id;
 * ScriptTarget is nullable too.
 */
using System.ComponentModel.DataAnnotations;
using LabTech.Interfaces;
using Newtonsoft.Json;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Monitors
{
    [DatabaseModel("groupagents")]
    public class GroupAgents
    {
        [Key]
        public int? AgentID { get; set; }
        public int GroupID { get; set; }
        public int SearchID { get; set; }
        public string Name { get; set; }
        public int CheckAction { get; set; }
        public int AlertAction { get; set; }
        public string AlertMessage { get; set; }
        public int ContactID { get; set; }
        public int Interval { get; set; }
        public string Where { get; set; }
        public string What { get; set; }
        public string DataOut { get; set; }
        public int Comparor { get; set; }
        public string DataIn { get; set; }
        public string IDField { get; set; }
        public int AlertStyle { get; set; }
        public int ScriptID { get; set; }
        public string DataCollector { get; set; }
        public int Category { get; set; }
        public int TicketCategory { get; set; }
        public int? ScriptTarget { get; set; }
        public string GUID { get; set; }
    }
}
