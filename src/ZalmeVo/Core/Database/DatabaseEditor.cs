/*
 * Maps model objects to and from rows of one named table by reflection, building SQL text and
 * passing it to the host's database access object. The ModelType setter caches a type's public
 * instance properties, minus those marked NotMapped. GetColumns, GetPairs, InsertChildList and
 * DictToObject all read that cache, so ModelType must be set before they run; the constructor does
 * this. Insert flattens an object into column/value pairs with GetPairs, turns each value into a
 * parameter string with ValueToSql, and then writes list properties of DatabaseModel types through
 * child editors kept in childTableList. The select methods turn result rows into column-name
 * dictionaries and fill new ModelType instances with DictToObject, decrypting SecureString columns
 * through the Security object that Insert used to encrypt them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using Shared.Core.Logging;
using ZalmeVo.Annotations;
using Attribute = System.Attribute;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ZalmeVo.Core.Database
{
    using Interfaces = global::LabTech.Interfaces;

    public class DatabaseEditor
    {
        /// <summary>
        /// Table name, concatenated directly into every statement this editor builds.
        /// </summary>
        public readonly string Table;

        private Interfaces.IDatabaseAccess _host;
        /// <summary>
        /// Encrypts SecureString values in GetPairs and decrypts them in DictToObject. It is null
        /// when the constructor gets no argument; those calls then throw inside their try blocks,
        /// the error is logged, and the value is skipped.
        /// </summary>
        private readonly Security _security;

        /// <summary>
        /// One editor per child table name, created on demand by ChildTable and reused by later
        /// inserts.
        /// </summary>
        private List<DatabaseEditor> childTableList { get; set; }

        private Type _modelType;

        /// <summary>
        /// Property cache keyed by model type. Entries are added once and never replaced, so a
        /// type's property list is fixed at its first use.
        /// </summary>
        private Dictionary<Type, PropertyInfo[]> _models = new Dictionary<Type, PropertyInfo[]>();

        public Type ModelType
        {
            get { return _modelType; }
            set
            {
                _modelType = value;
                // A type already seen keeps its cached list; only a new type triggers reflection.
                if (!_models.ContainsKey(value))
                    _models.Add(value,
                        value.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Where(pi => pi.GetCustomAttributes(typeof(NotMappedAttribute), true).Length == 0)
                            .ToArray());
            }
        }

        /// <summary>
        /// Throws, so every instance has to come through the public constructor, which assigns
        /// ModelType and fills the cache.
        /// </summary>
        protected DatabaseEditor()
        {
            throw new NotImplementedException("Default constructor for " + GetType().ToString() +
                                              " is protected and not implemented");
        }

        public DatabaseEditor(string table, Type modelType, Interfaces.IDatabaseAccess host, Security security = null)
        {
            _host = host;
            Table = table;
            // Assigned through the property, not the field, so _models[ModelType] exists before
            // any other method indexes it.
            ModelType = modelType;
            childTableList = new List<DatabaseEditor>();
            _security = security;
        }

        private List<string> GetColumns()
        {
            // Skips every property whose type's full name contains "List". For example, Id
            // (System.Int32) and Tags (System.Collections.Generic.List`1[...]) yield just ["Id"];
            // list properties are handled by GetPairs and InsertChildList instead.
            return _models[ModelType].Where(x => !x.PropertyType.ToString().Contains("List")).Select(p => p.Name).ToList();
        }

        /// <summary>
        /// Builds the name/value pairs that become INSERT columns and parameters. When called
        /// recursively for a nested object, it gets that object's public properties directly,
        /// without the NotMapped filter.
        /// </summary>
        private List<KeyValuePair<string, object>> GetPairs(object obj, PropertyInfo[] properties = null)
        {
            var pairs = new List<KeyValuePair<string, object>>();

            if (properties == null)
            {
                properties = _models[ModelType];
            }

            foreach (PropertyInfo pi in properties)
            {

                dynamic v = pi.GetValue(obj);
                // A value whose runtime type is defined in this assembly is an embedded
                // sub-object. Its properties are flattened into the same pair list as extra
                // columns, not stored as one column.
                if (v != null && InAssembly(v.GetType()))
                {
                    var innerProperties = v.GetType().GetProperties();
                    List<KeyValuePair<string, object>> innerPair = GetPairs(v, innerProperties);
                    // Flattened names must not clash with keys already collected. For example, a
                    // container pair Name followed by a sub-object that also has Name makes the
                    // insert fail with an exception.
                    IEnumerable<string> intersections = pairs.Select(x => x.Key).Intersect(innerPair.Select(y => y.Key));
                    if (!intersections.Any())
                    {
                        pairs.AddRange(innerPair);
                    }
                    else
                    {
                        throw new Exception(string.Format("Error Building SQL - Sub-Class contains duplicate property name of container: {0}", intersections.ToList()));
                    }
                }
                else if (v != null)
                {
                    // A list whose first item is a type from outside this assembly becomes one
                    // comma-joined column; for example, List<int> {1, 2, 3} gives "1,2,3". Empty
                    // lists and lists of this assembly's types add no pair here; InsertChildList
                    // writes the latter to their own tables.
                    if (v.GetType().Name.StartsWith("List"))
                    {
                        if (v.Count > 0 && !InAssembly(v[0].GetType()))
                        {
                            StringBuilder sb = new StringBuilder();
                            bool first = true;
                            foreach (var o in v)
                            {
                                if (first)
                                    sb.AppendFormat("{0}", o);
                                else
                                    sb.AppendFormat(",{0}", o);
                                first = false;
                            }
                            pairs.Add(new KeyValuePair<string, object>(pi.Name, sb.ToString()));
                        }
                    }
                    else if (v is SecureString)
                    {
                        // The secret is turned into plain text, encrypted and stored as a Base64
                        // string. If any step throws, the error is logged and the column is left
                        // out of the insert.
                        try
                        {
                            pairs.Add(new KeyValuePair<string, object>(pi.Name, _security.EncryptToBase64String(CustomStringExtensions.ToPlainString(v as SecureString))));
                        }
                        catch (Exception e)
                        {
                            FrameworkLogger.Instance.Error(e, "Adding SecureString as plain text");
                        }
                    }
                    else
                    {
                        pairs.Add(new KeyValuePair<string, object>(pi.Name, v));
                    }
                }
                else if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) || pi.PropertyType == typeof(SecureString))
                {
                    pairs.Add(new KeyValuePair<string, object>(pi.Name, DBNull.Value));
                }
                else if (pi.GetCustomAttributes(false).Any(y => y is CanBeNullAttribute))
                {
                    pairs.Add(new KeyValuePair<string, object>(pi.Name, DBNull.Value));
                }
            }

            return pairs;
        }

        /// <summary>
        /// GetPairs and InsertChildList use this test to tell the application's nested model
        /// objects apart from framework values.
        /// </summary>
        private bool InAssembly(Type type)
        {
            // Compared by the type's own assembly: listing every type of the plug-in would load its
            // WPF classes too, which a server without WPF cannot.
            return type.Assembly == Assembly.GetExecutingAssembly();
        }

        public void Insert<T>(T obj, bool onDuplicateUpdate)
        {
            StringBuilder sqlBuilder = new StringBuilder("INSERT INTO " + Table);
            StringBuilder columnBuilder = new StringBuilder("(");
            StringBuilder valueBuilder = new StringBuilder("(");
            StringBuilder constraintUpdateBuilder = new StringBuilder(" ON DUPLICATE KEY UPDATE ");

            List<KeyValuePair<string, object>> pairs = GetPairs(obj);

            foreach (KeyValuePair<string, object> pair in pairs)
            {
                try
                {
                    columnBuilder.AppendFormat(" `{0}`", pair.Key);
                    valueBuilder.AppendFormat(" @{0}", pair.Key);
                    constraintUpdateBuilder.AppendFormat(" `{0}` = VALUES(`{0}`)", pair.Key);
                    // A comma follows every pair except the one whose key matches the last pair.
                    // For pairs A, B, C, commas go after A and B.
                    if (!pairs.Last().Key.Equals(pair.Key))
                    {
                        columnBuilder.Append(",");
                        valueBuilder.Append(",");
                        constraintUpdateBuilder.Append(",");
                    }
                }
                catch (Exception e)
                {
                    FrameworkLogger.Instance.Error(e);
                }
            }

            columnBuilder.Append(")");
            valueBuilder.Append(")");
            sqlBuilder.AppendFormat(" {0} VALUES {1}", columnBuilder.ToString(), valueBuilder.ToString());
            // Without onDuplicateUpdate, the update clause is built but not appended.
            if (onDuplicateUpdate)
            {
                sqlBuilder.AppendFormat(" {0}", constraintUpdateBuilder.ToString());
            }
            sqlBuilder.Append(";");

            var queryParameters = new List<Interfaces.IQueryParameter>();
            // Each value passes through ValueToSql, so parameters carry strings or null rather
            // than the original CLR types.
            queryParameters.AddRange(pairs.Select(pair => new Interfaces.QueryParameter("@" + pair.Key, ValueToSql(pair.Value))));
            var query = new Interfaces.ParameterizedQuery()
            {
                Query = sqlBuilder.ToString(),
                Parameters = queryParameters
            };

            _host.ParameterizedNonQuery(query);

            // Runs after the parent row is written, so child rows are inserted once the parent
            // exists.
            InsertChildList<T>(obj);
        }

        /// <summary>
        /// Takes the child table name from the type's DatabaseModel attribute and throws
        /// NotImplementedException if the type has none. An editor already held for that table has
        /// its ModelType reset to the given type, which also caches that type's properties.
        /// </summary>
        DatabaseEditor ChildTable(Type modelType)
        {
            var childTable = modelType.GetCustomAttributes(true).Where(x => x is DatabaseModel).Select(x => (x as DatabaseModel)?.Table).FirstOrDefault();
            if (childTable == null)
            {
                throw new NotImplementedException("Class missing Database Attribute");
            }
            DatabaseEditor childTableEditor = childTableList.FirstOrDefault(x => x.Table == childTable);
            if (childTableEditor == null)
            {
                childTableEditor = new DatabaseEditor(childTable, modelType, _host, _security);
                childTableList.Add(childTableEditor);
            }
            else
            {
                childTableEditor.ModelType = modelType;
            }

            return childTableEditor;
        }

        /// <summary>
        /// For each cached property whose type name starts with "List" and whose first item is a
        /// type from this assembly marked DatabaseModel, rows are written to that item type's
        /// table. Lists that are null, empty, or lack either key attribute are skipped.
        /// </summary>
        private void InsertChildList<T>(T obj)
        {
            foreach (PropertyInfo pi in _models[ModelType].Where(x => x.PropertyType.Name.StartsWith("List")))
            { //Find "list" Properties
                object val = pi.GetValue(obj);
                if (val != null && ((IList)val).Count > 0 && InAssembly(((IList)val)[0].GetType()))
                {
                    bool isDatabaseModel = false;
                    var vType = ((IList)val)[0].GetType();
                    foreach (var attribute in vType.GetCustomAttributes(true))
                    {
                        if (attribute is DatabaseModel)
                        {
                            isDatabaseModel = true;
                            break;
                        }
                    }
                    if (isDatabaseModel)
                    {
                        // The parent key is the first property marked Key, found with
                        // GetProperties rather than the cache, so NotMapped properties are
                        // searched too. The child link is the item type's first property marked
                        // ForeignKey.
                        var modelProperty = ModelType.GetProperties().Where(x => x.GetCustomAttributes(true).Any(y => y is KeyAttribute)).FirstOrDefault();
                        var idProperty =
                            vType.GetProperties().Where(x => x.GetCustomAttributes(true).Any(y => y is ForeignKeyAttribute))
                                .FirstOrDefault();
                        if (modelProperty != null && idProperty != null)
                        {
                            DatabaseEditor childTableEditor = ChildTable(vType);

                            foreach (var childObject in ((IList)val))
                            {
                                // Copies the parent's key into each child before upserting it.
                                // Each child Insert runs its own InsertChildList, so nested lists
                                // cascade down further tables.
                                idProperty.SetValue(childObject, modelProperty.GetValue(obj));
                                childTableEditor.Insert<dynamic>(childObject, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a value to its parameter text. DBNull and null become null, and bool becomes
        /// "1" or "0". DateTime becomes a 14-digit yyyyMMddHHmmss string, and everything else uses
        /// ToString.
        /// </summary>
        private string ValueToSql(object value)
        {
            if (value == DBNull.Value)
            {
                return null;
            }
            if (value == null)
            {
                return null;
            }
            if (value is bool)
            {
                return Convert.ToInt32(value).ToString();
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyyMMddHHmmss");
            }
            if (value is TimeSpan)
            {
                var ts = (TimeSpan)value;
                // A TimeSpan of one day or more folds the days into hours; for example, 1 day 2 h
                // 3 m 4 s gives "26:3:4", without zero padding. Shorter spans fall through to
                // ToString, for example "02:03:04".
                if (ts.Days > 0)
                {
                    int totalHours = ts.Days * 24 + ts.Hours;
                    return string.Format("{0}:{1}:{2}", totalHours, ts.Minutes, ts.Seconds);
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// Selects one row by an integer id written as a quoted literal. With no columns given, the
        /// "*" is replaced by the mapped columns; for example, Id and Name give "SELECT `Id`,
        /// `Name` FROM T WHERE id = '5';". It returns null when there is no row.
        /// </summary>
        public dynamic SelectOne(int id = 1, string idColumnName = "id", bool returnDict = false, params string[] columnsToSelect)
        {
            string query = $"SELECT * FROM {Table} WHERE {idColumnName} = '{id}';";
            if (columnsToSelect.Length == 0)
            {
                columnsToSelect = GetColumns().Select(x => "`" + x + "`").ToArray();
            }
            // Still empty only when the model has no non-list properties; the query then keeps
            // "*".
            if (columnsToSelect.Length != 0)
            {
                query = query.Replace("*", string.Join(", ", columnsToSelect));
            }
            var getByIdQuery = new Interfaces.ParameterizedQuery
            {
                Query = query
            };

            var result = _host.ParameterizedQuery(getByIdQuery);
            if (result != null && result.Tables.Count > 0)
            {
                var dt = result.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    // Only the first row is read. The dictionary maps each result column to its
                    // raw cell value, DBNull included.
                    var dict = dt.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column.ColumnName]);
                    if (returnDict)
                    {
                        // With returnDict, the raw column dictionary is returned and no model
                        // object is built.
                        return dict;
                    }
                    dynamic obj = Activator.CreateInstance(ModelType);
                    DictToObject(dict, obj);
                    return obj;
                }
            }

            return null;
        }

        public dynamic SelectOne(string id, string idColumnName = "id", params string[] columnsToSelect)
        {
            string query = "SELECT * FROM " + Table + " WHERE " + idColumnName + " = @id;";
            if (columnsToSelect.Length == 0)
            {
                columnsToSelect = GetColumns().Select(x => "`" + x + "`").ToArray();
            }
            if (columnsToSelect.Length != 0)
            {
                query = query.Replace("*", string.Join(", ", columnsToSelect));
            }
            var getByIdQuery = new Interfaces.ParameterizedQuery
            {
                Query = query,
                Parameters = new List<Interfaces.IQueryParameter> { new Interfaces.QueryParameter("@id", id) }
            };

            var result = _host.ParameterizedQuery(getByIdQuery);
            if (result != null && result.Tables.Count > 0)
            {
                var dt = result.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    var dict = dt.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column.ColumnName]);
                    dynamic obj = Activator.CreateInstance(ModelType);
                    DictToObject(dict, obj);
                    return obj;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the raw cell of the named column from the first matching row, which may be
        /// DBNull.Value. It returns null when no row matches.
        /// </summary>
        public object SelectString(string columnName, int id = 1, string idColumnName = "id")
        {
            string query = $"SELECT `{columnName}` FROM {Table} WHERE {idColumnName} = '{id}';";

            var getByIdQuery = new Interfaces.ParameterizedQuery
            {
                Query = query
            };

            var result = _host.ParameterizedQuery(getByIdQuery);
            if (result != null && result.Tables.Count > 0)
            {
                var dt = result.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    return dt.Rows[0][columnName];
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the given SQL unchanged as a non-query with an empty parameter list.
        /// </summary>
        public void ImportQuery(string sql)
        {
            var query = new Interfaces.ParameterizedQuery
            {
                Query = sql,
                Parameters = new List<Interfaces.IQueryParameter>()
            };

            _host.ParameterizedNonQuery(query);
        }

        /// <summary>
        /// Decodes byte arrays as UTF-8 and uses ToString for every other value.
        /// </summary>
        string LocalConvertBytes(dynamic o)
        {
            if (o is byte[])
            {
                return System.Text.Encoding.UTF8.GetString(o);
            }
            return o.ToString();
        }

        /// <summary>
        /// Maps every row of the table to a new ModelType instance. It returns an empty list when
        /// the host returns no result table.
        /// </summary>
        public IList<dynamic> SelectAll(params string[] columnsToSelect)
        {
            string query = "SELECT * FROM " + Table + ";";
            if (columnsToSelect.Length == 0)
            {
                columnsToSelect = GetColumns().Select(x => "`" + x + "`").ToArray();
            }
            if (columnsToSelect.Length != 0)
            {
                query = query.Replace("*", string.Join(", ", columnsToSelect));
            }
            var getAllQuery = new Interfaces.ParameterizedQuery
            {
                Query = query
            };

            IList<dynamic> objs = new List<dynamic>();
            var result = _host.ParameterizedQuery(getAllQuery);
            if (result != null && result.Tables.Count > 0)
            {
                var dt = result.Tables[0];
                // KeyValuePair's Key and Value properties are read-only, so this model is built
                // from the Key and Value columns directly instead of through DictToObject.
                if (ModelType == typeof(KeyValuePair<string, int>))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        objs.Add(new KeyValuePair<string, int>(Convert.ToString(row["Key"]), Convert.ToInt32(row["Value"])));
                    }
                }
                else
                {
                    var dicts = dt.Rows.Cast<DataRow>().Select(row => dt.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column.ColumnName])).ToList();
                    foreach (var dict in dicts)
                    {
                        dynamic obj = Activator.CreateInstance(ModelType);
                        DictToObject(dict, obj);
                        objs.Add(obj);
                    }
                }
            }

            return objs;
        }

        /// <summary>
        /// The where clause is appended verbatim after the table name and must include the WHERE
        /// keyword itself; for example, "WHERE x = 1" gives "SELECT `A` FROM T  WHERE x = 1;".
        /// </summary>
        public IList<dynamic> SelectAll(string whereClause, params string[] columnsToSelect)
        {
            string query = "SELECT * FROM " + Table + "  " + whereClause + ";";
            if (columnsToSelect.Length == 0)
            {
                columnsToSelect = GetColumns().Select(x => "`" + x + "`").ToArray();
            }
            if (columnsToSelect.Length != 0)
            {
                query = query.Replace("*", string.Join(", ", columnsToSelect));
            }
            var getAllQuery = new Interfaces.ParameterizedQuery
            {
                Query = query
            };

            IList<dynamic> objs = new List<dynamic>();
            var result = _host.ParameterizedQuery(getAllQuery);
            if (result != null && result.Tables.Count > 0)
            {
                var dt = result.Tables[0];
                if (ModelType == typeof(KeyValuePair<string, int>))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        objs.Add(new KeyValuePair<string, int>(Convert.ToString(row["Key"]), Convert.ToInt32(row["Value"])));
                    }
                }
                else
                {
                    var dicts = dt.Rows.Cast<DataRow>().Select(row => dt.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column.ColumnName])).ToList();
                    foreach (var dict in dicts)
                    {
                        dynamic obj = Activator.CreateInstance(ModelType);
                        DictToObject(dict, obj);
                        objs.Add(obj);
                    }
                }
            }
            return objs;
        }

        public void Delete(List<KeyValuePair<string, dynamic>> andedCriteria)
        {
            StringBuilder criteria = new StringBuilder();
            var parameters = new List<Interfaces.IQueryParameter>();
            criteria.Append("WHERE ");
            foreach (var kv in andedCriteria)
            {
                // "WHERE " is six characters long, so the length passes 7 only after the first
                // criterion; from then on, each later criterion is prefixed with AND.
                if (criteria.Length > 7)
                {
                    criteria.Append(" AND ");
                }

                if (kv.Value is string)
                {
                    string parameterName = "@criteria" + parameters.Count;
                    criteria.AppendFormat(" {0} = {1}", kv.Key, parameterName);
                    parameters.Add(new Interfaces.QueryParameter(parameterName, (string)kv.Value));
                }
                else if (kv.Value is int || kv.Value is long || kv.Value is float || kv.Value is double)
                    criteria.AppendFormat(" {0} = {1}", kv.Key, kv.Value);
                else if (kv.Value is DateTime)
                    criteria.AppendFormat(" {0} = '{1}'", kv.Key, (kv.Value as DateTime?)?.ToString("yyyy-MM-dd HH:mm:ss"));
                else
                {
                    string parameterName = "@criteria" + parameters.Count;
                    criteria.AppendFormat(" {0} = {1}", kv.Key, parameterName);
                    // Other values are converted with ValueToSql first; a bool, for example, is
                    // sent as "1" or "0".
                    parameters.Add(new Interfaces.QueryParameter(parameterName, ValueToSql((object)kv.Value)));
                }
            }

            string sql = $"Delete FROM {Table}  {criteria};";

            var deleteQuery = new Interfaces.ParameterizedQuery
            {
                Query = sql,
                Parameters = parameters
            };

            _host.ParameterizedNonQuery(deleteQuery);
        }

        /// <summary>
        /// Deletes rows whose column value is in the list. An empty list returns before any query
        /// is sent.
        /// </summary>
        public void DeleteIn(string ColumnName, List<dynamic> Values)
        {
            StringBuilder criteria = new StringBuilder();
            var parameters = new List<Interfaces.IQueryParameter>();
            if (!Values.Any())
                return;

            // The branch depends on whether any value has a given type. If even one string is
            // present, every value is sent as a string parameter named @value0, @value1 and so on.
            if (Values.OfType<string>().Any())
            {
                criteria.AppendFormat("WHERE {0} in ({1})", ColumnName, string.Join(", ", Values.Select((s, i) => "@value" + i).ToArray()));
                parameters.AddRange(Values.Select((s, i) => new Interfaces.QueryParameter("@value" + i, Convert.ToString((object)s))));
            }
            else if (Values.OfType<int>().Any() || Values.OfType<long>().Any() || Values.OfType<float>().Any() || Values.OfType<double>().Any())
            {
                // Numbers are joined inline; for example, [1, 2, 3] gives "WHERE Id in (1, 2, 3)".
                criteria.AppendFormat("WHERE {0} in ({1})", ColumnName, string.Join(", ", Values.ToArray()));
            }
            else if (Values.OfType<DateTime>().Any())
            {
                criteria.AppendFormat("WHERE {0} in ({1})", ColumnName, string.Join(", ", Values.Select(s => $"'{(s as DateTime?)?.ToString("yyyy-MM-dd HH:mm:ss")}'").ToArray()));
            }
            else
            {
                criteria.AppendFormat("WHERE {0} in ({1})", ColumnName, string.Join(", ", Values.Select((s, i) => "@value" + i).ToArray()));
                parameters.AddRange(Values.Select((s, i) => new Interfaces.QueryParameter("@value" + i, ValueToSql((object)s))));
            }

            string sql = string.Format("Delete FROM {0}  {1};", Table, criteria);

            var deleteQuery = new Interfaces.ParameterizedQuery
            {
                Query = sql,
                Parameters = parameters
            };
            _host.ParameterizedNonQuery(deleteQuery);
        }

        /// <summary>
        /// Mirror of DeleteIn using NOT IN, with the same per-type choice of parameters or inline
        /// values.
        /// </summary>
        public void DeleteNotIn(string ColumnName, List<dynamic> Values)
        {
            StringBuilder criteria = new StringBuilder();
            var parameters = new List<Interfaces.IQueryParameter>();
            if (Values.OfType<string>().Any())
            {
                criteria.AppendFormat("WHERE {0} not in ({1})", ColumnName, string.Join(", ", Values.Select((s, i) => "@value" + i).ToArray()));
                parameters.AddRange(Values.Select((s, i) => new Interfaces.QueryParameter("@value" + i, Convert.ToString((object)s))));
            }
            else if (Values.OfType<int>().Any() || Values.OfType<long>().Any() || Values.OfType<float>().Any() || Values.OfType<double>().Any())
            {
                criteria.AppendFormat("WHERE {0} not in ({1})", ColumnName, string.Join(", ", Values.ToArray()));
            }
            else if (Values.OfType<DateTime>().Any())
            {
                criteria.AppendFormat("WHERE {0} not in ({1})", ColumnName, string.Join(", ", Values.Select(s => $"'{(s as DateTime?)?.ToString("yyyy-MM-dd HH:mm:ss")}'").ToArray()));
            }
            else
            {
                criteria.AppendFormat("WHERE {0} not in ({1})", ColumnName, string.Join(", ", Values.Select((s, i) => "@value" + i).ToArray()));
                parameters.AddRange(Values.Select((s, i) => new Interfaces.QueryParameter("@value" + i, ValueToSql((object)s))));
            }

            string sql = string.Format("Delete FROM {0}  {1};", Table, criteria);

            var deleteQuery = new Interfaces.ParameterizedQuery
            {
                Query = sql,
                Parameters = parameters
            };
            _host.ParameterizedNonQuery(deleteQuery);
        }

        /// <summary>
        /// Empties the whole table through the host with TRUNCATE TABLE. A SqlException from the
        /// host is rethrown to the caller.
        /// </summary>
        public void TruncateTable()
        {
            try
            {
                string sql = "TRUNCATE TABLE " + Table + " ;";
                var query = new Interfaces.ParameterizedQuery
                {
                    Query = sql
                };
                _host.ParameterizedNonQuery(query);
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills obj from a column dictionary for each cached property that has a matching key.
        /// Properties with no column keep their constructor values. DBNull sets null, and a
        /// value-type property then receives its default.
        /// </summary>
        private void DictToObject<T>(IDictionary<string, dynamic> dict, T obj)
        {
            foreach (PropertyInfo propertyInfo in _models[ModelType])
            {
                if (dict.ContainsKey(propertyInfo.Name))
                {
                    dynamic value = dict[propertyInfo.Name];
                    if (value is DBNull)
                        propertyInfo.SetValue(obj, null);
                    else if (propertyInfo.PropertyType == typeof(int))
                        propertyInfo.SetValue(obj, Convert.ToInt32(value));
                    else if (propertyInfo.PropertyType == typeof(long))
                        propertyInfo.SetValue(obj, Convert.ToInt64(value));
                    else if (propertyInfo.PropertyType == typeof(int?) || propertyInfo.PropertyType == typeof(long?))
                    {
                        // Reached only with non-DBNull values. An empty string gives null, and
                        // other values convert by the nullable's underlying type; for example,
                        // "42" gives 42.
                        if ((object)value != DBNull.Value)
                        {
                            if ((value as string) == "")
                                propertyInfo.SetValue(obj, null);
                            else if (propertyInfo.PropertyType == typeof(int?))
                                propertyInfo.SetValue(obj, Convert.ToInt32(value));
                            else
                                propertyInfo.SetValue(obj, Convert.ToInt64(value));
                        }
                        else
                            propertyInfo.SetValue(obj, null);
                    }
                    else if (propertyInfo.PropertyType == typeof(double))
                        propertyInfo.SetValue(obj, Convert.ToDouble(value));
                    else if (propertyInfo.PropertyType == typeof(decimal))
                        propertyInfo.SetValue(obj, Convert.ToDecimal(value));
                    else if (propertyInfo.PropertyType == typeof(ulong))
                        propertyInfo.SetValue(obj, Convert.ToUInt64(value));
                    else if (propertyInfo.PropertyType == typeof(uint))
                        propertyInfo.SetValue(obj, Convert.ToUInt32(value));
                    else if (propertyInfo.PropertyType == typeof(string))
                        propertyInfo.SetValue(obj, Convert.ToString(value));
                    else if (propertyInfo.PropertyType == typeof(Boolean) ||
                             propertyInfo.PropertyType == typeof(Boolean?))
                        propertyInfo.SetValue(obj, Convert.ToBoolean(Convert.ToInt32(value)));
                    else if (propertyInfo.PropertyType == typeof(DateTime))
                        propertyInfo.SetValue(obj, Convert.ToDateTime(value));

                    else if (propertyInfo.PropertyType == typeof(SecureString))
                    {
                        // A string cell is Base64 ciphertext and is decrypted directly. A byte[]
                        // cell is first decoded with Encoding.Default. Any failure is logged and
                        // leaves the property unset.
                        try
                        {
                            if (value is string)
                                propertyInfo.SetValue(obj, DBNull.Value.Equals(value) ? CustomStringExtensions.ToSecureString("") : CustomStringExtensions.ToSecureString(_security.DecryptFromBase64String(value)));
                            else
                                propertyInfo.SetValue(obj, DBNull.Value.Equals(value) ? CustomStringExtensions.ToSecureString("") : CustomStringExtensions.ToSecureString(_security.DecryptFromBase64String(Encoding.Default.GetString(value as byte[]))));
                        }
                        catch (Exception e)
                        {
                            FrameworkLogger.Instance.Error(e, "Setting SecureString value to dictionary");
                        }
                    }
                    else
                        propertyInfo.SetValue(obj, value, null);
                }
            }
        }
    }
}
