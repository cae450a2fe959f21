/*
 * Holds one table's name, columns and column renames as read from schema XML elements, plus a flag
 * for a default row. Each Add method replaces its list rather than appending, so a second call
 * discards what the first one added.
 */
namespace ZalmeVo.Core.Database
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class DatabaseTable : IDatabaseTable
    {
        public string Name { get; set; }
        public IList<IDatabaseColumn> Columns { get; set; }
        public IList<IDatabaseColumnRename> ColumnRenames { get; set; }

        public void AddColumns(IEnumerable<XElement> columns)
        {
            // Each Column element needs both name and definition attributes; when one is missing,
            // Attribute returns null and reading Value throws.
            Columns = new List<IDatabaseColumn>();
            foreach (XElement column in columns)
            {
                var currentColumn = new DatabaseColumn()
                {
                    Name = column.Attribute("name").Value,
                    Definition = column.Attribute("definition").Value
                };
                Columns.Add(currentColumn);
            }
        }

        public void AddColumnRenames(IEnumerable<XElement> columnRenames)
        {
            // Each ColumnRename element needs oldColumnName, newColumnName and definition, or
            // reading Value throws in the same way.
            ColumnRenames = new List<IDatabaseColumnRename>();
            foreach (XElement columnRename in columnRenames)
            {
                var currentColumnRename = new DatabaseColumnRename()
                {
                    OldColumnName = columnRename.Attribute("oldColumnName").Value,
                    NewColumnName = columnRename.Attribute("newColumnName").Value,
                    Definition = columnRename.Attribute("definition").Value
                };
                ColumnRenames.Add(currentColumnRename);
            }
        }

        public bool HasDefaultRow { get; set; }
    }

}
