/*
 * Builds an in-memory model of the tables and unique indexes described by an XML schema document.
 * The constructor stores the document and calls Initialize. Initialize walks every Table element,
 * turns it into a DatabaseTable with its columns and column renames, and adds one DatabaseIndex
 * for each table that carries a unique attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ZalmeVo.Core.Database
{
    public class DatabaseInformation : IDatabaseInformation
    {

        public DatabaseInformation(XDocument xDocument)
        {
            XDocument = xDocument;
            Initialize();
        }

        public XDocument XDocument { get; }

        public void Initialize()
        {
            // Fresh lists are created here, so calling Initialize again rebuilds the model rather
            // than appending duplicates.
            Tables = new List<IDatabaseTable>();
            Indexes = new List<IDatabaseIndex>();
            foreach (var descendant in XDocument.Descendants("Table"))
            {
                var name = descendant.Attribute("name");
                var hasDefaultRow = descendant.Attribute("defaultRow");

                // A Table element without a name attribute is skipped entirely, including any
                // unique index it declares.
                if (name != null)
                {
                    // Table names are lowercased; defaultRow must read true or false in any case,
                    // and any other text makes Convert.ToBoolean throw and stops Initialize.
                    var currentTable = new DatabaseTable() { Name = name.Value.ToLower(), HasDefaultRow = hasDefaultRow != null && Convert.ToBoolean(hasDefaultRow.Value.ToLower()) };
                    currentTable.AddColumns(descendant.Descendants("Column"));
                    currentTable.AddColumnRenames(descendant.Descendants("ColumnRename"));
                    Tables.Add(currentTable);

                    var uniqueAttribute = descendant.Attribute("unique");
                    if (uniqueAttribute != null)
                    {
                        var dbIndex = new DatabaseIndex()
                        {
                            Columns = new List<IDatabaseColumn>(),
                            Table = currentTable,
                            Type = "unique",
                            Name = currentTable.Name + "_unique"
                        };

                        // For unique="code, site" the index is named "<table>_unique" with trimmed
                        // columns "code" and "site"; each column object carries only its name.
                        var columns = uniqueAttribute.Value.Split(',');
                        foreach (var columnName in columns)
                        {
                            dbIndex.Columns.Add(new DatabaseColumn() { Name = columnName.Trim() });
                        }

                        Indexes.Add(dbIndex);
                    }
                }
            }
        }

        public IList<IDatabaseTable> Tables { get; set; }
        public IList<IDatabaseIndex> Indexes { get; set; }
    }
}
