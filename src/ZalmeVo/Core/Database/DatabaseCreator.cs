/*
 * Brings a MySQL database in line with an XML schema. The schema is parsed once at construction,
 * and CreateDatabase walks its Table, Trigger, View, Event and Index elements, turning each into
 * SQL text sent through IDatabaseAccess. Tables get four passes (create, primary key, columns,
 * default row) before triggers, views, events and indexes are built, so later objects find their
 * tables in place. Object names come from the schema's name attributes plus the Database element's
 * prefix, which CreateDatabase stores in _prefix for every builder, RevertTriggers included.
 * Existing state is read back from information_schema and SHOW TRIGGERS to decide whether to add,
 * modify, drop or skip, and most steps catch and log their own errors so one bad element does not
 * stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Shared.Core.Logging;
using LabTech.Interfaces;

namespace ZalmeVo.Core.Database
{
    /// <summary>
    /// An instance is tied to one schema string and one database wrapper; besides those it keeps
    /// only the prefix read from the schema.
    /// </summary>
    public class DatabaseCreator
    {
        /// <summary>
        /// Every statement goes through this wrapper as a ParameterizedQuery whose Query text is
        /// the whole statement; no parameters are set anywhere in this class.
        /// </summary>
        private readonly IDatabaseAccess _dbAccess;
        /// <summary>
        /// Stays null when the constructor's parse fails; the public methods read it without a
        /// check, so they throw NullReferenceException in that case.
        /// </summary>
        private readonly XDocument _schema;
        /// <summary>
        /// Set only by CreateDatabase from the first Database element's prefix attribute; until
        /// then, or when the attribute is missing, it is null, and string concatenation treats null
        /// as empty, so names go out unprefixed.
        /// </summary>
        private string _prefix;
        private readonly string _kEventSchedulerDesiredState = "ON";
        /// <summary>
        /// Marker line that fences the block this class appends to an existing trigger; finding it
        /// in a trigger's statement tells AddTriggers and RevertTrigger where the earlier block
        /// lies.
        /// </summary>
        private readonly string _kTriggerUpdateSignifier = "##TriggerAddon";

        public DatabaseCreator(string databaseSchema, IDatabaseAccess dbAccess)
        {
            _dbAccess = dbAccess;

            try
            {
                _schema = XDocument.Parse(databaseSchema);
            }
            catch (Exception ex)
            {
                // A parse error is logged, not thrown, so construction succeeds even with
                // malformed XML and the failure shows up only when the schema is first used.
                FrameworkLogger.Instance.Error(ex, "Error parsing schema");
            }
        }

        protected DatabaseCreator()
        {
            // Forces callers to supply a schema and a database wrapper; a subclass that chains to
            // this constructor fails at once.
            throw new NotImplementedException("Default constructor for " + GetType() +
                                              " is protected and not implemented");
        }

        public void CreateDatabase()
        {
            // ElementAt(0) throws when the schema has no Database element; the prefix is read
            // afresh on every call.
            _prefix = _schema.Descendants("Database").ElementAt(0).Attribute("prefix")?.Value;

            // The table list is built once so the four passes see the same elements in document
            // order; each pass finishes for all tables before the next begins, so keys, columns
            // and default rows are applied only after every table exists.
            var tables = _schema.Descendants("Table").ToList();
            tables.ForEach(CreateTable);
            tables.ForEach(AddKeys);
            tables.ForEach(AddColumns);
            tables.ForEach(AddDefaults);
            // Triggers, views, events and indexes follow the tables because their SQL names those
            // tables. Descendants finds these elements at any depth in the document.
            _schema.Descendants("Trigger").ToList().ForEach(AddTriggers);
            _schema.Descendants("View").ToList().ForEach(AddViews);
            _schema.Descendants("Event").ToList().ForEach(AddEvents);
            _schema.Descendants("Index").ToList().ForEach(AddIndexes);
        }

        //This method drops and recreates any index on the tables specified in the schema
        private void AddIndexes(XElement index)
        {
            // Declared outside the try so the catch can log the CREATE statement that failed; it
            // is still empty if the failure came earlier.
            string sql = string.Empty;
            var tableName = index.Attribute("table")?.Value;
            var indexName = index.Attribute("name")?.Value;
            var indexType = index.Attribute("type")?.Value;
            // Only the lower-cased text "true" marks a host table, whose name is used as given;
            // anything else, or a missing attribute, gives "" and the table name gets the prefix.
            // The index name is prefixed in both cases.
            var isOnLabTechTable = index.Attribute("labtechtable") != null
                ? index.Attribute("labtechtable")?.Value.ToLower()
                : "";
            try
            {
                // Columns are joined with ", " in document order, so columns a and b give "a, b";
                // string.Join turns a Column without a name into an empty entry.
                var columnList = string.Join(", ",
                    index.Descendants("Column").ToList().Select(x => x.Attribute("name")?.Value));

                // The index is looked up under the prefixed name it is created with, on the bare
                // and the prefixed table name, and an index found under either is dropped.
                if (IndexExists(tableName ?? "", _prefix + indexName) ||IndexExists(_prefix + tableName, _prefix + indexName)) //drop index
                {
                    // Drops on the table form this index belongs to, even when the existence check
                    // matched the other form. A failed drop is logged and the method carries on to
                    // the create step.
                    string dropIdxSql = isOnLabTechTable == "true"
                        ? "DROP INDEX " + _prefix + indexName + " ON " + tableName + " ;"
                        : "DROP INDEX  " + _prefix + indexName + " ON " + _prefix + tableName + " ;";
                    try
                    {
                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = dropIdxSql
                        });
                    }
                    catch (Exception ex)
                    {

                        FrameworkLogger.Instance.Error(ex, "Error dropping index. Sql: " + dropIdxSql);

                    }
                }

                //Create index 
                if (isOnLabTechTable == "true")
                {
                    // On a host table the existence check looks for the prefixed index name, as the
                    // drop above does.
                    if (!IndexExists(tableName ?? "", _prefix + indexName))
                    {
                        // In this branch the condition is already true, so the first arm is built.
                        // Example: prefix zv_, name ix1, type UNIQUE, table orders gives "CREATE
                        // UNIQUE INDEX  zv_ix1 ON orders (a, b)"; without a type attribute the
                        // text reads "CREATE  INDEX".
                        sql =isOnLabTechTable == "true"
                            ? "CREATE " + indexType + " INDEX  " + _prefix + indexName + " ON " + tableName +
                              " (" + columnList + ")"
                            : "CREATE " + indexType + " INDEX  " + _prefix + indexName + " ON " + _prefix +
                              tableName + " (" + columnList + ")";
                        if (!string.IsNullOrEmpty(sql))
                        {
                            _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                            {
                                Query = sql
                            });
                        }

                    }
                }
                else
                {
                    // The existence check runs again after the drop, so the CREATE is skipped only
                    // when the index is still there. Off a host table both the table and the index
                    // names carry the prefix.
                    if (!IndexExists(_prefix + tableName, _prefix + indexName))
                    {
                        // Example: prefix zv_, name ix1, type UNIQUE, table orders gives "CREATE
                        // UNIQUE INDEX  zv_ix1 ON zv_orders (a, b)".
                        sql =isOnLabTechTable == "true"
                            ? "CREATE " + indexType + " INDEX  " + _prefix + indexName + " ON " + tableName +
                              " (" + columnList + ")"
                            : "CREATE " + indexType + " INDEX  " + _prefix + indexName + " ON " + _prefix +
                              tableName + " (" + columnList + ")";
                        
                        if (!string.IsNullOrEmpty(sql))
                        {
                            _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                            {
                                Query = sql
                            });
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure in the lookups or the CREATE lands here; the error is logged twice
                // and the last SQL text, possibly empty, goes to debug.
                FrameworkLogger.Instance.Error(ex, "Error creating index " + index.Attribute("name")?.Value);
                FrameworkLogger.Instance.Error(ex);
                //Log the sql
                FrameworkLogger.Instance.Debug(sql);
            }
        }

        /// <summary>
        /// Replaces one scheduled event by dropping the name prefix + "e_" + name and creating it
        /// again. A failed drop is logged and the create is still tried.
        /// </summary>
        private void AddEvents(XElement eventElement)
        {
            var dropEventSql = "DROP EVENT IF EXISTS " + _prefix + "e_" + eventElement.Attribute("name")?.Value;
            try
            {
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = dropEventSql
                });
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex, "Error dropping event " + eventElement.Attribute("name")?.Value);
                FrameworkLogger.Instance.Debug(dropEventSql);
            }

            // Built outside any try, so an Event with no Query child throws NullReferenceException
            // out of CreateDatabase and stops the steps after it. Example: prefix zv_, name purge,
            // frequency "EVERY 1 DAY" gives "CREATE EVENT zv_e_purge ON SCHEDULE  EVERY 1 DAY DO
            // <query> ;".
            var sql = "CREATE EVENT " + _prefix + "e_" +eventElement.Attribute("name")?.Value + " ON SCHEDULE  " +
                      eventElement.Attribute("frequency")?.Value + " DO " +
                      eventElement.Descendants("Query").FirstOrDefault().Value +" ;";

            try
            {
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = sql
                });
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex, "Error creating event " + eventElement.Attribute("name")?.Value);
                FrameworkLogger.Instance.Debug(sql);
            }
        }

        /// <summary>
        /// Works in two modes chosen by addToTrigger: splicing a fenced block into a trigger that
        /// already exists, or dropping and creating a trigger of its own.
        /// </summary>
        private void AddTriggers(XElement trigger)
        {
            var sql = string.Empty;
            var triggerName = "";
            // A fullname attribute is used exactly as given; otherwise the name is prefix + "t_" +
            // name, such as zv_t_audit for prefix zv_ and name audit.
            if (trigger.Attribute("fullname") != null)
                triggerName = trigger.Attribute("fullname")?.Value;
            else
                triggerName = _prefix + "t_" + trigger.Attribute("name")?.Value;

            // addToTrigger="false" makes an ordinary trigger, dropped and created below.
            if (string.Equals(trigger.Attribute("addToTrigger")?.Value.Trim(), "true", StringComparison.OrdinalIgnoreCase))
            {
                if (bool.TryParse(trigger.Attribute("addToTrigger")?.Value, out bool addToExisting))
                {
                    if (addToExisting)
                    {
                        
                        //get existing trigger script
                        try
                        {
                            // Single quotes and backslashes in the name are doubled before it goes
                            // into the LIKE literal. The first matching row supplies the
                            // statement, timing, event and table for the rebuild.
                            var selectQuery = "show triggers where `trigger` like '" + EscapeSqlLiteral(triggerName) + "'";

                            var dataSet = _dbAccess.ParameterizedQuery(new ParameterizedQuery
                            {
                                Query = selectQuery
                            });

                            // When no trigger of that name exists, no rows come back and nothing
                            // is created or logged; add-to mode does not create a trigger from
                            // scratch.
                            if (dataSet != null)
                            {
                                if (dataSet.Tables.Count > 0)
                                {
                                    var triggerTable = dataSet.Tables[0];
                                    if (triggerTable.Rows.Count > 0)
                                    {
                                        var drow = triggerTable.Rows[0];

                                        //check to see if we've already added to this trigger
                                        var newTriggerScript = "";
                                        // A marker already present means an earlier run added a
                                        // block; that block is cut out so running again replaces
                                        // it instead of stacking a second copy.
                                        if (drow["Statement"].ToString().Contains(_kTriggerUpdateSignifier))
                                        {
                                            // Only the body's outer "BEGIN" and "END" are taken
                                            // off; the pair is added back around the whole body
                                            // further down.
                                            newTriggerScript = RemoveOuterBeginEnd(drow["Statement"].ToString());
                                            var firstMarkerIndex = newTriggerScript.IndexOf(_kTriggerUpdateSignifier);
                                            var lastMarkerIndex = newTriggerScript.LastIndexOf(_kTriggerUpdateSignifier);
                                            // The cut starts one character before the first
                                            // marker, at the newline written ahead of it, and runs
                                            // to the end of the last marker. Example: markers at
                                            // 10 and 30 with the 14-character marker give
                                            // Remove(9, 35), dropping characters 9 through 43; the
                                            // newline after the last marker stays and is trimmed
                                            // below.
                                            newTriggerScript = newTriggerScript.Remove(firstMarkerIndex - 1,
                                                lastMarkerIndex - firstMarkerIndex + _kTriggerUpdateSignifier.Length + 1);
                                        }
                                        else
                                        {
                                            newTriggerScript = RemoveOuterBeginEnd(drow["Statement"].ToString());
                                        }
                                        //trim whitespace
                                        newTriggerScript=  newTriggerScript.Trim();
                                        //add script                                        
                                        newTriggerScript = newTriggerScript + "\n" + _kTriggerUpdateSignifier + "\n" +
                                                           trigger.Descendants("Query").FirstOrDefault().Value + "\n" +
                                                           _kTriggerUpdateSignifier+"\n";
                                        //re add being end
                                        newTriggerScript = "BEGIN " + newTriggerScript + " END";

                                        // For an existing body "x;" the new body is "BEGIN
                                        // x;\n##TriggerAddon\n<query>\n##TriggerAddon\n END".
                                        // Name, timing, event and table come from the existing
                                        // trigger's row; the schema's frequency goes between the
                                        // table and the body. Drop and create are sent as one
                                        // batch wrapped in START TRANSACTION and COMMIT.
                                        var createQuery = "START TRANSACTION;\n" +
                                            "DROP TRIGGER IF EXISTS " + triggerName + ";\n" +
                                            string.Format("CREATE TRIGGER {0} {1} {2} ON  {3}  {4} {5} ;\n", drow["Trigger"],
                                                drow["Timing"], drow["Event"], drow["Table"],
                                                trigger.Attribute("frequency")?.Value, newTriggerScript)
                                            + "COMMIT;\n";

                                        // A failure in the lookup or this batch is caught below
                                        // and logged with the trigger name, and CreateDatabase
                                        // carries on.
                                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                                        {
                                            Query = createQuery
                                        });
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            FrameworkLogger.Instance.Error(ex, "Error adding to trigger: " + triggerName);
                        }
                    }
                }
            }
            else
            {
                //drop trigger                       
                try
                {
                    // Ordinary mode drops first whatever the drop attribute says, so a trigger
                    // marked drop is removed and not recreated. A failed drop is logged and the
                    // create is still tried.
                    sql = "DROP TRIGGER IF EXISTS " + triggerName;
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = sql
                    });
                }
                catch (Exception ex)
                {
                    FrameworkLogger.Instance.Error(ex, trigger.Attribute("fullname") != null ? "Error dropping trigger " + trigger.Attribute("fullname")?.Value : "Error dropping trigger " + trigger.Attribute("name")?.Value);
                    FrameworkLogger.Instance.Debug(sql);
                }



                //Create trigger if we're not dropping
                sql = string.Empty;
                try
                {
                    // A drop attribute with any value skips the create.
                    if (trigger.Attribute("drop") == null)
                    {
                        var q = _prefix + "t_" + trigger.Attribute("name")?.Value;
                        // The table name is prefixed unless onlabtechtable is "true" in any letter
                        // case, in which case the bare tablename is used; the trigger name follows
                        // the same fullname rule as triggerName above.
                        var tablename = _prefix + trigger.Attribute("tablename")?.Value;
                        //write a fullname
                        if (trigger.Attribute("fullname") != null)
                        {
                            q = trigger.Attribute("fullname")?.Value ?? "";
                        }
                        //change what we write if it's for a ltadmin table.
                        if (trigger.Attribute("onlabtechtable") != null)
                        {
                            if (trigger.Attribute("onlabtechtable")?.Value.ToLower() == "true")
                            {
                                tablename = trigger.Attribute("tablename")?.Value ?? "";
                            }
                        }
                        // The when attribute fills the slot after the trigger name and frequency
                        // the slot after the table, with the Query text as body. Example: prefix
                        // zv_, name audit, when "AFTER INSERT", tablename orders, frequency "FOR
                        // EACH ROW" gives "CREATE TRIGGER zv_t_audit AFTER INSERT ON  zv_orders
                        // FOR EACH ROW <query>".
                        sql = "CREATE TRIGGER " + q + " " + trigger.Attribute("when")?.Value + " ON  " +
                              tablename + "  " + trigger.Attribute("frequency")?.Value + " " +
                              trigger.Descendants("Query").FirstOrDefault().Value + "";
                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                }
                catch (Exception ex)
                {
                    FrameworkLogger.Instance.Error(ex, trigger.Attribute("fullname") != null ? "Error creating trigger " + trigger.Attribute("fullname")?.Value : "Error creating trigger " + trigger.Attribute("name")?.Value);
                    FrameworkLogger.Instance.Debug(sql);
                }
            }
        }

        /// <summary>
        /// Takes out the blocks that add-to mode spliced into existing triggers; triggers created
        /// in ordinary mode are left in place. Names built from the name attribute use _prefix, so
        /// before any CreateDatabase call they go out unprefixed.
        /// </summary>
        public void RevertTriggers()
        {
            _schema.Descendants("Trigger").ToList().ForEach(RevertTrigger);
            FrameworkLogger.Instance.Info("Reverted all triggers.", Verbosity.All);
        }

        private void RevertTrigger(XElement trigger)
        {
            var triggerName = "";
            if (trigger.Attribute("fullname") != null)
                triggerName = trigger.Attribute("fullname")?.Value;
            else
                triggerName = _prefix + "t_" + trigger.Attribute("name")?.Value;

            // Only elements whose addToTrigger parses as true are acted on; any other trigger
            // element returns without a query.
            if (trigger.Attribute("addToTrigger") != null)
            {
                if (bool.TryParse(trigger.Attribute("addToTrigger")?.Value, out bool addToExisting))
                {
                    if (addToExisting)
                    {

                        //get existing trigger script
                        try
                        {
                            var selectQuery = "show triggers where `trigger` like '" + EscapeSqlLiteral(triggerName) + "'";

                            var dataSet = _dbAccess.ParameterizedQuery(new ParameterizedQuery
                            {
                                Query = selectQuery
                            });

                            if (dataSet != null)
                            {
                                if (dataSet.Tables.Count > 0)
                                {
                                    var triggerTable = dataSet.Tables[0];
                                    if (triggerTable.Rows.Count > 0)
                                    {
                                        var drow = triggerTable.Rows[0];

                                        //check to see if we've already added to this trigger
                                        var newTriggerScript = "";
                                        // A trigger without the marker is still dropped and
                                        // recreated, its body unwrapped and rewrapped but
                                        // otherwise unchanged.
                                        if (drow["Statement"].ToString().Contains(_kTriggerUpdateSignifier))
                                        {
                                            newTriggerScript = RemoveOuterBeginEnd(drow["Statement"].ToString());
                                            var firstMarkerIndex = newTriggerScript.IndexOf(_kTriggerUpdateSignifier);
                                            var lastMarkerIndex = newTriggerScript.LastIndexOf(_kTriggerUpdateSignifier);
                                            // Same cut as in AddTriggers: from the character
                                            // before the first marker through the end of the last,
                                            // which takes out every fenced block and whatever lies
                                            // between them.
                                            newTriggerScript = newTriggerScript.Remove(firstMarkerIndex - 1,
                                                lastMarkerIndex - firstMarkerIndex + _kTriggerUpdateSignifier.Length + 1);
                                        }
                                        else
                                        {
                                            newTriggerScript = RemoveOuterBeginEnd(drow["Statement"].ToString());
                                        }
                                       
                                        //re add being end
                                        newTriggerScript = "BEGIN " + newTriggerScript + " END";

                                        // Rebuilds the trigger from its own SHOW TRIGGERS row and
                                        // the schema's frequency, in the same drop-and-create
                                        // batch that AddTriggers sends.
                                        var createQuery = "START TRANSACTION;\n" +
                                            "DROP TRIGGER IF EXISTS " + triggerName + ";\n" +
                                            string.Format("CREATE TRIGGER {0} {1} {2} ON  {3}  {4} {5} ;\n", drow["Trigger"],
                                                drow["Timing"], drow["Event"], drow["Table"],
                                                trigger.Attribute("frequency")?.Value, newTriggerScript)
                                            + "COMMIT;\n";

                                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                                        {
                                            Query = createQuery
                                        });
                                    }
                                }
                            }

                            return;
                        }
                        catch (Exception ex)
                        {
                            // On failure the error is logged and the trigger stays as the database
                            // holds it.
                            FrameworkLogger.Instance.Error(ex, "Error adding to trigger: " + triggerName);
                        }
                    }
                }
            }          
        }

        /// <summary>
        /// Replaces a view: drop prefix + "v_" + name if present, then create it AS the first Query
        /// child's text. Both steps log and carry on after an error, so a missing Query child is
        /// logged here instead of thrown.
        /// </summary>
        private void AddViews(XElement view)
        {
            string sql = string.Empty;
            try
            {
                sql = "DROP VIEW IF EXISTS " + _prefix + "v_" + view.Attribute("name")?.Value;
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = sql
                });
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex, "Error dropping view " + view.Attribute("name")?.Value);
                FrameworkLogger.Instance.Debug(sql);
            }

            try
            {
                // Example: prefix zv_ and name totals give "CREATE VIEW zv_v_totals AS <query> ".
                sql = "CREATE VIEW " + _prefix + "v_" + view.Attribute("name")?.Value + " AS " +
                          view.Descendants("Query").FirstOrDefault().Value + " ";
                _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                {
                    Query = sql
                });
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex, "Error creating view " + view.Attribute("name")?.Value);
                FrameworkLogger.Instance.Debug(sql);
            }
        }

        /// <summary>
        /// Makes the table's primary key match the primaryKey attribute; a table without that
        /// attribute is left as it is, though the lookup below still runs.
        /// </summary>
        private void AddKeys(XElement table)
        {
            var keyField = table.Attribute("primaryKey")?.Value;
            var tableName = table.Attribute("name")?.Value;

            // Looks up the prefixed table name. A composite key comes back as its columns in key
            // order, joined by commas, and is compared without the schema's spaces.
            var key = GetPrimaryKeyFromSchema(_prefix + tableName, keyField ?? "");

            var sql = "";
            // Example: primaryKey "a, b" against a database key returned as "a,b" matches once
            // spaces are removed, so nothing runs; against a key of just a it differs, so that key
            // is dropped and the new one added.
            if (!string.IsNullOrEmpty(keyField))
            {
                // No primary key exists in the database yet, so one is added directly.
                if (string.IsNullOrEmpty(key))
                {
                    try
                    {
                        sql = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " ADD PRIMARY KEY(" +
                              keyField + ")";

                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                    catch (Exception ex)
                    {
                        FrameworkLogger.Instance.Error(ex);
                    }
                }
                else if (key != keyField.Replace(" ", ""))
                {
                    //Drop existing key
                    try
                    {
                        // The old key is dropped and the new one added as two separate statements;
                        // a failed drop is logged and the add is still tried.
                        sql = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " DROP PRIMARY KEY";
                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                    catch (Exception ex)
                    {
                        FrameworkLogger.Instance.Error(ex);
                    }

                    //Create new key
                    try
                    {
                        sql = "ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " ADD PRIMARY KEY(" +
                              keyField + ")";
                        _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                        {
                            Query = sql
                        });
                    }
                    catch (Exception ex)
                    {
                        FrameworkLogger.Instance.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the table with column names and types only; keys come later from AddKeys and
        /// nullability, identity and defaults from AddColumns. IF NOT EXISTS leaves an existing
        /// table untouched. With no catch here, a failure propagates out of CreateDatabase.
        /// Example: prefix zv_, table orders, columns id int and note text gives "CREATE TABLE IF
        /// NOT EXISTS zv_orders (`id` int,`note` text);".
        /// </summary>
        private void CreateTable(XElement table)
        {
            var columns = table.Descendants("Column");
            string sql = "CREATE TABLE IF NOT EXISTS " + _prefix + table.Attribute("name")?.Value + " (" +
                         string.Join(",",
                             columns.Select(c => "`" + c.Attribute("name")?.Value + "` " + c.Attribute("type")?.Value)) +
                         ");";
            FrameworkLogger.Instance.Debug(sql);
            _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
            {
                Query = sql
            });
        }

        private string GetTableName(XElement table)
        {
            return _prefix + table.Attribute("name")?.Value;
        }

        /// <summary>
        /// Reads the table's current columns from information_schema, then sends one batch of ADD
        /// and MODIFY statements and after it one ALTER TABLE dropping the columns missing from the
        /// schema. Column names match case-insensitively throughout.
        /// </summary>
        private void AddColumns(XElement table)
        {
            //Get the columns for the table
            var columns = table.Descendants("Column").ToList();

            //Create query
            var sql = new StringBuilder(
                    "SELECT COLUMN_NAME, COLUMN_DEFAULT, IS_NULLABLE, COLUMN_TYPE, EXTRA FROM information_schema.COLUMNS WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME='")
                .AppendFormat("{0}{1}';", EscapeSqlLiteral(_prefix), EscapeSqlLiteral(table.Attribute("name")?.Value));

            //Run
            var result = _dbAccess.ParameterizedQuery(new ParameterizedQuery
            {
                Query = sql.ToString()
            });

            // The lookup and this read sit outside the try, and result is used without a null
            // check, so a failure here throws out of CreateDatabase.
            var dt = result.Tables[0];

            //Create sql
            sql = new StringBuilder("");
            try
            {
                // Names as the database reports them; used both to find schema columns to add and
                // database columns to drop.
                var existingColumns = new List<string>();
                foreach (DataRow row in dt.Rows)
                {
                    existingColumns.Add(row["COLUMN_NAME"] as string);
                }

                //App any colums that are in the schema but not in the db
                foreach (var column in columns)
                {
                    try
                    {
                        // Only missing columns are added here, with the full definition from
                        // GetAlterColumnSql; existing ones are checked in the loop below.
                        if (!existingColumns.Contains(column.Attribute("name")?.Value,
                                StringComparer.OrdinalIgnoreCase))
                            sql.Append(GetAlterColumnSql("ADD", _prefix + table.Attribute("name")?.Value, column));
                    }
                    catch (Exception ex)
                    {
                        FrameworkLogger.Instance.Error(ex);
                        FrameworkLogger.Instance.Info(column.Name.ToString(), Verbosity.All);
                    }
                }

                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        // Matches the database column to a schema column by lower-cased name; a
                        // column with no schema entry is skipped here and handled by the drop
                        // step.
                        var schemaColumn = columns.Where(c => c.Attribute("name")?.Value.ToLower() == row["COLUMN_NAME"].ToString().ToLower()).ToList().FirstOrDefault();

                        if (schemaColumn != null)
                        {
                            // Convert.ToBoolean turns a missing attribute into false ("NO", no
                            // identity) and throws FormatException for text other than true or
                            // false, which the per-row catch below handles.
                            string nullable = Convert.ToBoolean(schemaColumn.Attribute("null")?.Value) ? "YES" : "NO";
                            bool identity = Convert.ToBoolean(schemaColumn.Attribute("identity")?.Value);

                            // A MODIFY is queued when any of four things differ: type text
                            // ignoring case (int(11) against int counts as different),
                            // nullability, the default as judged by AreEqual, or identity, which
                            // counts as present when any field of the row equals exactly
                            // "auto_increment".
                            if ((schemaColumn.Attribute("type")?.Value.ToLower() != row["COLUMN_TYPE"].ToString().ToLower())
                                || (row["IS_NULLABLE"].ToString() != nullable)
                                || (!AreEqual(schemaColumn.Attribute("default")?.Value, row["COLUMN_DEFAULT"]))
                                || (identity != row.ItemArray.Contains("auto_increment"))
                            )
                            {
                                sql.Append(GetAlterColumnSql("MODIFY", _prefix + table.Attribute("name")?.Value,
                                    schemaColumn));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        FrameworkLogger.Instance.Error(ex);
                        FrameworkLogger.Instance.Info(sql.ToString(), Verbosity.All);
                        FrameworkLogger.Instance.Info(table.Attribute("name")?.Value, Verbosity.All);
                        // A failure on any row throws away every ADD and MODIFY gathered so far
                        // for this table, not only that row's, and checking goes on with the next
                        // row.
                        sql = new StringBuilder(string.Empty);
                        FrameworkLogger.Instance.Debug(sql.ToString());
                    }
                }

                // All statements are sent as one text, each ending in " ;"; nothing is sent when
                // the table already matches.
                if (!string.IsNullOrEmpty(sql.ToString()))
                {
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = sql.ToString()
                    });
                }

                //STart building drop statement
                var columnsToDrop = existingColumns
                    .Where(
                        p =>
                            !columns.Any(
                                p2 =>
                                    string.Equals(p2.Attribute("name")?.Value, p,
                                        StringComparison.OrdinalIgnoreCase)));

                // columnsToDrop is a lazy query, evaluated again on every Count call. Example:
                // database columns id, note and old against schema columns id and note give one
                // ALTER TABLE on the prefixed table with " DROP COLUMN old ".
                if (columnsToDrop.Count() > 0)
                {
                    var dropSql = new StringBuilder();
                    dropSql.AppendLine("ALTER TABLE " + _prefix + table.Attribute("name")?.Value + " ");

                    int i = 0;
                    foreach (var col in columnsToDrop)
                    {
                        dropSql.Append(" DROP COLUMN " + col + " ");
                        // The comma goes only between drops: after the last column ++i equals the
                        // count and none is added.
                        if (++i < columnsToDrop.Count())
                        {
                            dropSql.Append(", ");
                        }
                    }

                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = dropSql.ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                // The sql logged here is whatever ADD and MODIFY text was built, not the drop
                // statement.
                FrameworkLogger.Instance.Error(ex,
                    "Error updating columns for " + table.Attribute("name")?.Value);
                FrameworkLogger.Instance.Info(sql.ToString(), Verbosity.All);
                FrameworkLogger.Instance.Debug(sql.ToString());
            }
        }

        /// <summary>
        /// Builds one ALTER statement for ADD or MODIFY with the column's full definition. Example:
        /// table zv_users, column id, type int, no null attribute, identity true, no default gives
        /// "ALTER TABLE zv_users ADD COLUMN `id` int NOT NULL AUTO_INCREMENT  ;". The default
        /// attribute is inserted verbatim, without quoting.
        /// </summary>
        private string GetAlterColumnSql(string action, string tableName, XElement column)
        {
            string nullable = Convert.ToBoolean(column.Attribute("null")?.Value) ? "NULL" : "NOT NULL";
            string identity = Convert.ToBoolean(column.Attribute("identity")?.Value) ? "AUTO_INCREMENT" : "";
            string defaultVal = string.IsNullOrEmpty(column.Attribute("default")?.Value)
                ? ""
                : "DEFAULT " + column.Attribute("default")?.Value;

            return "ALTER TABLE " + tableName + " " + action + " COLUMN `" + column.Attribute("name")?.Value +
                   "` " + column.Attribute("type")?.Value +
                   " " + nullable + " " + identity + " " + defaultVal + " ;";
        }

        /// <summary>
        /// Reports whether a value of static type T can hold null: a null argument, any reference
        /// type and Nullable&lt;T&gt; give true; only non-nullable value types give false.
        /// </summary>
        private bool IsNullable<T>(T obj)
        {
            // Null references
            if (obj == null)
                return true;

            Type type = typeof(T);

            // Reference types
            if (!type.IsValueType)
                return true;

            // Nullable<T>
            if (Nullable.GetUnderlyingType(type) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Compares a schema default string with a COLUMN_DEFAULT value. b arrives typed as object,
        /// so IsNullable sees T as object and returns true, and the string test alone picks the
        /// first branch.
        /// </summary>
        private bool AreEqual(string a, object b)
        {
            //Is this a string, or is this not nullable
            if (b is string || !IsNullable(b))
            {
                // An empty or missing schema default matches an empty database default.
                if (string.IsNullOrEmpty(a))
                {
                    return string.IsNullOrEmpty(b.ToString());
                }

                // With a string on both sides, Equals compares the text exactly, letter case
                // included.
                return Equals(a, b);
            }

            // A database default that is not a string, such as DBNull for no default, matches only
            // when the schema has no default or says NULL. Example: a = "NULL" with DBNull gives
            // true; a = "0" with DBNull gives false.
            return (a == null || a == "NULL") && b == DBNull.Value;
        }

        /// <summary>
        /// When defaultRow is true, inserts one row with every column set to DEFAULT, such as
        /// "INSERT IGNORE INTO zv_orders (id,note) VALUES (DEFAULT,DEFAULT);". INSERT IGNORE skips
        /// a row that would clash with a unique key, so later runs on a table with such a key add
        /// no copies.
        /// </summary>
        private void AddDefaults(XElement table)
        {
            string sql = string.Empty;
            try
            {
                if (Convert.ToBoolean(table.Attribute("defaultRow")?.Value))
                {
                    var columns = table.Descendants("Column").ToList();
                    sql = "INSERT IGNORE INTO " + _prefix + table.Attribute("name")?.Value + " (" +
                          string.Join(",", columns.Select(c => c.Attribute("name")?.Value)) + ") VALUES (" +
                          string.Join(",", columns.Select(c => "DEFAULT")) + ");";
                    _dbAccess.ParameterizedNonQuery(new ParameterizedQuery
                    {
                        Query = sql
                    });
                    
                   
                }
            }
            catch (Exception ex)
            {
                FrameworkLogger.Instance.Error(ex,
                    "Error updating defaults for " + table.Attribute("name")?.Value);
                FrameworkLogger.Instance.Info(sql, Verbosity.All);
                FrameworkLogger.Instance.Debug(sql);
            }
        }

        /// <summary>
        /// Returns the table's primary key columns in key order, joined by commas without spaces,
        /// or "" when there is none. Unlike IndexExists it looks in the schema named labtech, not
        /// the connection's current database. The query is run twice, once for the null check and
        /// once to read the rows.
        /// </summary>
        public string GetPrimaryKeyFromSchema(string table, string index)
        {
            var query = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.STATISTICS " +
                        "WHERE table_schema = 'labtech' AND table_name = '" + EscapeSqlLiteral(table) +
                        "' AND index_name = 'PRIMARY' ORDER BY SEQ_IN_INDEX;";

            var pq = new ParameterizedQuery
            {
                Query = query
            };

            if (_dbAccess.ParameterizedQuery(pq) != null)
            {
                using (DataTable dt = _dbAccess.ParameterizedQuery(pq).Tables[0])
                {
                    if (dt.Rows.Count > 0)
                    {
                        var dr = dt.Rows[0];
                        if (dt.Columns.Count > 0)
                        {
                            // Example: a key on (a, b) yields rows a then b by SEQ_IN_INDEX and
                            // returns "a,b".
                            return string.Join(",", dt.Rows.Cast<DataRow>().Select(row => row["COLUMN_NAME"].ToString()));
                        }
                    }
                }
            }
            return "";
        }

        public bool IndexExists(string table, string index)
        {
            // COUNT(1) returns one row even when nothing matches, so the answer is true whenever
            // the count is not "0"; the match is on the current database, the table and the index
            // name.
            var query = "SELECT COUNT(1) indexExists FROM INFORMATION_SCHEMA.STATISTICS " +
                        "WHERE table_schema = DATABASE() AND table_name = '" + EscapeSqlLiteral(table) +
                        "' AND index_name = '" + EscapeSqlLiteral(index) +
                        "';";

            var pq = new ParameterizedQuery
            {
                Query = query
            };

            if (_dbAccess.ParameterizedQuery(pq) != null)
            {
                // The query runs again here instead of reusing the first result; the table it
                // returns is disposed when the block ends.
                using (DataTable dt = _dbAccess.ParameterizedQuery(pq).Tables[0])
                {
                    if (dt.Rows.Count > 0)
                    {
                        var dr = dt.Rows[0];
                        if (dt.Columns.Count > 0)
                        {
                            return dr["indexExists"].ToString() != "0";
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Takes off the BEGIN and END that wrap a trigger body, leaving any inside it, such as an
        /// END IF; a body without them comes back trimmed.
        /// </summary>
        private static string RemoveOuterBeginEnd(string statement)
        {
            var body = statement.Trim();
            if (body.StartsWith("BEGIN", StringComparison.OrdinalIgnoreCase) && body.EndsWith("END", StringComparison.OrdinalIgnoreCase))
            {
                // Example: "BEGIN x; END" has length 12, so Substring(5, 4) keeps " x; ", dropping
                // five characters for BEGIN and three for END.
                body = body.Substring(5, body.Length - 8);
            }

            return body;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles backslashes and single quotes so the value can sit inside a single-quoted
            // MySQL literal: a'b\c becomes a''b\\c. Null stays null, and concatenating it adds
            // nothing.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
