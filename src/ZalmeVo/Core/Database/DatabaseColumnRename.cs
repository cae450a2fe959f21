/*
 * Holds a column's old name, new name and the definition it keeps after renaming.
 */
using System.Linq.Expressions;

namespace ZalmeVo.Core.Database
{
    public class DatabaseColumnRename : IDatabaseColumnRename
    {
        public string OldColumnName { get; set; }
        public string NewColumnName { get; set; }
        public string Definition { get; set; }

    }
}
