/*
 * Plain name-and-definition pair describing one database column.
 */
namespace ZalmeVo.Core.Database
{
    public class DatabaseColumn : IDatabaseColumn
    {
        public string Name { get; set; }
        public string Definition { get; set; }
    }
}
