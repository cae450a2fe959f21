/*
 * Brings a MySQL database in line with an XML schema string, sending DDL through IDatabaseAccess.
 * The constructor parses the schema. CreateDatabase then reads the name prefix into _prefix and
 * walks the Table, Trigger, View, Event and Index elements. Tables are created, keyed,
 * column-synced and seeded in four separate passes. Triggers, views and events are dropped and
 * recreated on each run, while indexes are added only when missing. Failures inside the try blocks
 * are logged through FrameworkLogger and processing goes on.
 */
using LabTech.Interfaces;
using Shared.Core.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ZalmeVo.Core.Database
{
    public class FrameworkDatabaseCreator
    {
        private readonly IDatabaseAccess _dbAccess;
        private readonly XDocument _schema;
        /// <summary>
        /// Set by CreateDatabase from the Database element's prefix attribute; a null value
        /// concatenates as an empty string, so names stay unprefixed when the attribute is missing.
        /// </summary>
        private string _prefix = null;

        public FrameworkDatabaseCreator(string databaseSchema, IDatabaseAccess dbAccess)
        {
            _dbAccess = dbAccess;
            try
            {
                // When parsing fails, the error is only logged and _schema stays null, so a later
                // CreateDatabase call throws on its first line.
                _schema = XDocument.Parse(databaseSchema);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error parsing schema");
            }
        }
        protected FrameworkDatabaseCreator()
        {
            // Any subclass constructor that chains to this one throws, so working instances come
            // only from the public constructor.
            throw new NotImplementedException("Default constructor for " + GetType().ToString() + " is protected and not implemented");
        }

        public void CreateDatabase()
        {
            // ElementAt(0) needs at least one Database element; without one it throws before any
            // SQL runs.
            _prefix = _schema.Descendants("Database").ElementAt(0).Attribute("prefix")?.Value;

            var tables = _schema.Descendants("Table").ToList();
            // Each pass covers every table before the next starts. Tables must exist before keys,
            // column sync and default rows touch them. The key is added before AddColumns can
            // MODIFY a column to AUTO_INCREMENT, which MySQL allows only on a key column.
            tables.ForEach(CreateTable);
            tables.ForEach(AddKeys);
            tables.ForEach(AddColumns);
            // AddDefaults runs after AddColumns so that its INSERT can name every schema column,
            // including columns just added.
            tables.ForEach(AddDefaults);

            var triggers = _schema.Descendants("Trigger").ToList();
            // Triggers, views and events come after the table passes because they refer to those
            // tables; indexes are handled last.
            triggers.ForEach(AddTriggers);

            var views = _schema.Descendants("View").ToList();
            views.ForEach(AddViews);

            var events = _schema.Descendants("Event").ToList();
            events.ForEach(AddEvents);

            var indexes = _schema.Descendants("Index").ToList();
            indexes.ForEach(AddIndexes);
        }

        /// <summary>
        /// Adds an index to the database if it doesn't exist already
        /// </summary>
        /// <param name="index">An index element to add</param>
        private void AddIndexes(XElement index)
        {
            try
            {
                // Existence is checked only by name, so an index whose columns changed in the
                // schema but whose name stayed the same is left untouched.
                var table = index.Attribute("table")?.Value;
                var name = index.Attribute("name")?.Value;
                var type = index.Attribute("type")?.Value;

                var columns = index.Descendants("Column").ToList();
                var colString = String.Join(", ", columns.Select(x => x.Attribute("name")?.Value));

                if (!IndexExists(_prefix + table, name ?? ""))
                {
                    // For type="UNIQUE", name "ix_code", table "items" and columns code and site,
                    // this yields "CREATE UNIQUE INDEX  ix_code ON <prefix>items (code, site)"; a
                    // missing type gives a plain index.
                    var indexSQL = "CREATE " + type + " INDEX  " + name + " ON " + _prefix + table + " (" + colString + ")";
                    if (!String.IsNullOrEmpty(indexSQL))
                    {
                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = indexSQL });
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged and the remaining indexes are still processed.
                FrameworkLogger.Instance.Error(e);
            }
        }

        private void AddEvents(XElement eventElement)
        {
            // drop if exists
            try
            {
                // The event is always dropped and recreated, so changes to the schedule or body
                // take effect on every run; its name is the prefix plus "e_" plus the name
                // attribute.
                var dropquery = "DROP EVENT IF EXISTS " + _prefix + "e_" + eventElement.Attribute("name")?.Value;
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = dropquery });
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error dropping event " + eventElement.Attribute("name")?.Value);
            }

            // create event

            try
            {
                // The frequency attribute goes verbatim after ON SCHEDULE and the first Query
                // element becomes the body; without a Query element, FirstOrDefault returns null,
                // reading Value throws, and the catch logs it.
                var sql = "CREATE EVENT " +
                _prefix + "e_" + eventElement.Attribute("name")?.Value +
                " ON SCHEDULE  " + eventElement.Attribute("frequency")?.Value +
                " DO " + eventElement.Descendants("Query").FirstOrDefault().Value + " ;";

                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error creating event " + eventElement.Attribute("name")?.Value);
            }
        }

        private void AddTriggers(XElement trigger)
        {
            //drop if exists
            try
            {
                // A fullname attribute is used as the trigger name verbatim, with no prefix;
                // otherwise the name is the prefix plus "t_" plus the name attribute.
                if (trigger.Attribute("fullname") != null)
                {
                    var dropquery = "DROP TRIGGER IF EXISTS " + trigger.Attribute("fullname")?.Value;
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = dropquery });
                }
                else
                {
                    var dropquery = "DROP TRIGGER IF EXISTS " + _prefix + "t_" + trigger.Attribute("name")?.Value;
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = dropquery });
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, trigger.Attribute("fullname") != null ? "Error dropping trigger " + trigger.Attribute("fullname")?.Value : "Error dropping trigger " + trigger.Attribute("name")?.Value);
            }

            // create trigger
            try
            {
                // A drop attribute, whatever its value, turns this into a removal only: the
                // trigger dropped above is not recreated.
                if (trigger.Attribute("drop") == null)
                {
                    if (trigger.Attribute("fullname") != null)
                    {
                        // The when and frequency attributes are placed verbatim around ON
                        // <prefix><tablename>, and the first Query element forms the BEGIN ... END
                        // body.
                        var sql = "CREATE TRIGGER " + trigger.Attribute("fullname")?.Value + " " +
                                  trigger.Attribute("when")?.Value +
                                  " ON  " + _prefix + trigger.Attribute("tablename")?.Value + "  " +
                                  trigger.Attribute("frequency")?.Value +
                                  " BEGIN " + trigger.Descendants("Query").FirstOrDefault().Value + " END";

                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
                    }
                    else
                    {
                        var sql = "CREATE TRIGGER " + _prefix +"t_" + trigger.Attribute("name")?.Value + " " +
                                  trigger.Attribute("when")?.Value +
                                  " ON  " + _prefix + trigger.Attribute("tablename")?.Value + "  " +
                                  trigger.Attribute("frequency")?.Value +
                                  " BEGIN " + trigger.Descendants("Query").FirstOrDefault().Value + " END";

                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
                    }
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, trigger.Attribute("fullname") != null ? "Error dropping trigger " + trigger.Attribute("fullname")?.Value : "Error dropping trigger " + trigger.Attribute("name")?.Value);
            }
        }

        private void AddViews(XElement view)
        {
            //drop if exists
            try
            {
                // Views are dropped and recreated each run under the prefix plus "v_" plus the
                // name; the separate try blocks let the create go ahead even when the drop failed.
                var dropquery = "DROP VIEW IF EXISTS " + _prefix + "v_" + view.Attribute("name")?.Value;
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = dropquery });
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error dropping view " + view.Attribute("name")?.Value);
            }

            // create view
            try
            {
                var sql = "CREATE VIEW " + _prefix + "v_" + view.Attribute("name")?.Value +
                          " AS " + view.Descendants("Query").FirstOrDefault().Value + " ";

                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = sql });
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e, "Error creating view " + view.Attribute("name")?.Value);
            }
        }

        private void AddKeys(XElement table)
        {
            // The primaryKey attribute is compared as text with the column name that the database
            // reports for the table's PRIMARY index.
            var keyname = table.Attribute("primaryKey")?.Value;
            var tablename = table.Attribute("name")?.Value;
            var currentkey = GetPrimaryKeyFromSchema(_prefix + tablename, keyname ?? "");
            var query = "";

            // An empty result means no primary key was found, so one is added; a different name
            // means the old key is dropped and the schema's key is added.
            if (String.IsNullOrEmpty(currentkey))
            {
                try
                {
                    query = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " ADD PRIMARY KEY(" + keyname + ")";
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = query });
                }
                catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                }
            }
            else if (currentkey != keyname)
            {
                try
                {
                    query = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " DROP PRIMARY KEY";
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = query });
                }
                catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                }
                // The add has its own try block, so it is still attempted when the drop fails, and
                // each failure is logged separately.
                try
                {
                    query = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " ADD PRIMARY KEY(" + keyname + ")";
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = query });
                }
                catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                }
            }
        }

        private void CreateTable(XElement table)
        {
            var columns = table.Descendants("Column");

            // For columns id int and label varchar(20) this gives "CREATE TABLE IF NOT EXISTS
            // <prefix>items (`id` int,`label` varchar(20));". Only name and type are used here;
            // null, identity and default settings are applied later by the MODIFY pass in
            // AddColumns where they differ. There is no try block, so a failure here stops
            // CreateDatabase.
            var createSql = "CREATE TABLE IF NOT EXISTS " + _prefix + table.Attribute("name")?.Value + " (" + string.Join(",", columns.Select(c => "`" + (c.Attribute("name")?.Value) + "` " + (c.Attribute("type")?.Value))) + ");";

            _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = createSql });
        }

        private string GetTableName(XElement table)
        {
            return _prefix + table.Attribute("name")?.Value;
        }

        private void AddColumns(XElement table)
        {
            var columns = table.Descendants("Column").ToList();
            // The table's current columns come from information_schema for the connected database,
            // matched on the exact prefixed table name.
            var checkQuery =
                    "SELECT COLUMN_NAME, COLUMN_DEFAULT, IS_NULLABLE, COLUMN_TYPE, EXTRA FROM information_schema.COLUMNS WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME='" +
                    _prefix + table.Attribute("name")?.Value + "';";

            var tableSchema = _dbAccess.ParameterizedQuery(new ParameterizedQuery { Query = checkQuery }).Tables[0];

            var alterSql = "";

            var tableColumns = new List<String>();
            foreach (DataRow r in tableSchema.Rows)
            {
                tableColumns.Add((r["COLUMN_NAME"] as string));
            }

            // add columns
            foreach (var column in columns)
            {
                try
                {
                    // Columns named in the schema but absent from the database are added; each
                    // ALTER statement is appended to alterSql instead of being run at once.
                    if (!tableColumns.Contains(column.Attribute("name")?.Value))
                    {
                        alterSql += GetAlterColumnSql("ADD", _prefix + table.Attribute("name")?.Value, column);
                    }
                }
                catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                    FrameworkLogger.Instance.Info(column.Name.ToString(), Verbosity.All);
                }
            }

            // modify columns        
            foreach (DataRow row in tableSchema.Rows)
            {
                try
                {
                    var res = new StringBuilder();
                    foreach (DataColumn c in tableSchema.Columns)
                    {
                        res.AppendFormat("{0} ", row[c]);
                    }
                    res.AppendLine();

                    // Each existing database column is looked up in the schema by name; a database
                    // column with no schema entry makes [0] throw, and the catch logs it before
                    // moving to the next row.
                    var curCol = columns.Where(c => c.Attribute("name")?.Value == row["COLUMN_NAME"].ToString()).ToList()[0];

                    // A missing null or identity attribute counts as false; text other than true
                    // or false makes Convert.ToBoolean throw, which is logged in the catch.
                    var isnullstr = Convert.ToBoolean(curCol.Attribute("null")?.Value) ? "YES" : "NO";
                    var curColIdent = Convert.ToBoolean(curCol.Attribute("identity")?.Value) ? true : false;

                    // A column is modified when its type differs ignoring case, its nullability
                    // differs from IS_NULLABLE's YES or NO, AreEqual finds the defaults different,
                    // or its identity flag differs from whether any field in the row equals
                    // "auto_increment".
                    if (curCol.Attribute("type")?.Value.ToLower() != row["COLUMN_TYPE"].ToString().ToLower()
                        || row["IS_NULLABLE"].ToString() != isnullstr ||
                        !AreEqual(curCol.Attribute("default")?.Value, row["COLUMN_DEFAULT"])
                        || curColIdent != row.ItemArray.Contains("auto_increment"))
                    {
                        alterSql += GetAlterColumnSql("MODIFY", _prefix + table.Attribute("name")?.Value, curCol);
                    }
                }
                catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                    FrameworkLogger.Instance.Info(alterSql, Verbosity.All);
                    FrameworkLogger.Instance.Info(table.Value, Verbosity.All);
                }
            }

            if (!String.IsNullOrEmpty(alterSql))
            {
                // All collected ADD and MODIFY statements, each ending in " ;", are sent together
                // in one call.
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = alterSql });
            }
        }

        private string GetAlterColumnSql(string action, string tableName, XElement column)
        {
            // For name="qty", type="int", null="true", default="0" and no identity, the ADD form
            // returns "ALTER TABLE <table> ADD COLUMN `qty` int NULL  DEFAULT 0 ;", where the
            // empty identity part leaves a double space.
            var nullstr = Convert.ToBoolean(column.Attribute("null")?.Value) ? "NULL" : "NOT NULL";
            var ident = Convert.ToBoolean(column.Attribute("identity")?.Value) ? "AUTO_INCREMENT" : "";
            var def = String.IsNullOrEmpty(column.Attribute("default")?.Value) ? "" : "DEFAULT " + column.Attribute("default")?.Value;

            return "ALTER TABLE " + tableName + " " + action + " COLUMN " + "`" + column.Attribute("name")?.Value + "` " + column.Attribute("type")?.Value + " " + nullstr + " " + ident + " " + def + " ;";
        }

        private bool IsNullable<T>(T obj)
        {
            // Returns true for null, for reference types and for Nullable<T>; only a non-nullable
            // value type gives false.
            if (obj == null) return true;
            var type = typeof(T);
            if (!type.IsValueType) return true;
            if (Nullable.GetUnderlyingType(type) != null) return true;
            return false;
        }

        private bool AreEqual(string a, object b)
        {
            // Because b is passed as object, T is object and IsNullable returns true for any b, so
            // this branch is taken only when b is a string. There, an empty or missing a matches
            // an empty string, and otherwise the two strings must be equal. In the other case, the
            // defaults are equal only when the schema default is missing or "NULL" and the
            // database reports DBNull.
            if (b is string || !IsNullable(b))
            {
                if (String.IsNullOrEmpty(a))
                    return String.IsNullOrEmpty(b.ToString());
                return Object.Equals(a, b);
            }
            return (a == null || a == "NULL") && b == DBNull.Value;
        }

        private void AddDefaults(XElement table)
        {
            // A row is added only when defaultRow reads true; a missing attribute counts as false.
            var hasDefaultRow = Convert.ToBoolean(table.Attribute("defaultRow")?.Value);
            if (hasDefaultRow)
            {
                var columns = table.Descendants("Column").ToList();

                // Every column is given DEFAULT, so the row is built from the column defaults.
                // INSERT IGNORE turns a duplicate-key conflict, such as an existing default row,
                // into a skipped insert instead of an error. There is no try block here, so other
                // failures propagate.
                var checkSQL = "INSERT IGNORE INTO " + _prefix + table.Attribute("name")?.Value + " (" + string.Join(",", columns.Select(c => c.Attribute("name")?.Value)) + ") VALUES (" + string.Join(",", columns.Select(c => "DEFAULT")) + ");";

                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery { Query = checkSQL });
            }
        }

        /// <summary>
        /// Gets the column name of the primary key of a table
        /// </summary>
        /// <param name="table">The table name</param>
        /// <param name="index">The primary key if it were to exist</param>
        /// <returns></returns>
        public string GetPrimaryKeyFromSchema(string table, string index)
        {
            // Reads the PRIMARY index's column for the table in the schema named in this query;
            // only the first row is used, and "" is returned when nothing is found.
            const string gatherSql = @"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.STATISTICS WHERE table_schema = 'labtech' AND table_name = '{0}' AND index_name = 'PRIMARY';";

            var sql = string.Format(gatherSql, table);
            var ptable = new ParameterizedQuery { Query = sql };

            // The query runs twice, once for the null check and once to read the data.
            if (_dbAccess.ParameterizedQuery(ptable) != null)
            {
                using (var dataTable = _dbAccess.ParameterizedQuery(ptable).Tables[0])
                {

                    if (dataTable.Rows.Count > 0)
                    {
                        var result = dataTable.Rows[0];
                        if (dataTable.Columns.Count > 0)
                        {
                            {
                                return result["COLUMN_NAME"].ToString();
                            }
                        }
                    }
                }
            }
            return "";
        }

        public bool IndexExists(string table, string index)
        {
            // COUNT(1) returns a single row, so the result is true when that count is not "0"; the
            // table and index names are matched in the current database.
            const string gatherSql = @"SELECT COUNT(1) indexExists FROM INFORMATION_SCHEMA.STATISTICS WHERE table_schema = DATABASE() AND table_name = '{0}' AND index_name = '{1}';";

            var sql = string.Format(gatherSql, table, index);
            var ptable = new ParameterizedQuery { Query = sql };

            if (_dbAccess.ParameterizedQuery(ptable) != null)
            {
                using (var dataTable = _dbAccess.ParameterizedQuery(ptable).Tables[0])
                {

                    if (dataTable.Rows.Count > 0)
                    {
                        var result = dataTable.Rows[0];
                        if (dataTable.Columns.Count > 0)
                        {
                            return result["indexExists"].ToString() != "0";
                        }
                    }
                }
            }
            return false;
        }
    }
}
