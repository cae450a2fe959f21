/*
 * Plain data holders for audit records: an action with id, name and level, and a user history
 * entry holding a message, action code and undo text.
 */
using LabTech.Interfaces;

namespace ZalmeVo.Core.Audit
{
    public class AuditActions 
    {
        public int ActionId { get; set; }
        public string Name { get; set; }

        private AuditActionLevel _level;
        public int Level
        {
            // Stored as AuditActionLevel but exposed as int; the cast accepts any int unchecked.
            get { return (int)_level; }
            set { _level = (AuditActionLevel)value; }
        }
    }


    public class H_Users
    {
        public int HisID { get; set; }
        public int UserID { get; set; }
        public string Message { get; set; }
        public int ID { get; set; }
        public int AuditAction { get; set; }
        public string Undo { get; set; }
    }
}
