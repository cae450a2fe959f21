/*
 * Lets plugin code use the host database: it runs raw SQL through the host, builds prefixed table
 * names from an XML schema to grant rights on them, and hands out one cached DatabaseEditor per
 * table.
 */
using LabTech.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ZalmeVo.Core.Database
{
    public class DatabaseContext
    {
        private readonly Security _security;
        private readonly IDatabaseAccess _host;

        /// <summary>
        /// Only the public constructor gives a usable context; this one always throws.
        /// </summary>
        protected DatabaseContext()
        {
            throw new NotImplementedException("Default constructor for " + this.GetType().ToString() + " is protected and not implemented");
        }

        public DatabaseContext(IDatabaseAccess host, string aesKey, string aesIV)
        {
            editorList = new List<DatabaseEditor>();

            _security = new Security(aesKey, aesIV);
            _host = host;
        }

        private List<DatabaseEditor> editorList { get; set; }

        /// <summary>
        /// The SQL goes out unchanged with an empty parameter list, so any values must already be
        /// in the text.
        /// </summary>
        public void ImportQuery(string sql)
        {
            var p = new ParameterizedQuery()
            {
                Query = sql,
                Parameters = new List<IQueryParameter>()
            };

            _host.ParameterizedNonQuery(p);
        }

        /// <summary>
        /// Each name is the prefix attribute of the first Database element plus a suffix; with no
        /// suffixes, the name attribute of every Table element is used, so prefix "plugin_" and
        /// table "users" give "plugin_users".
        /// </summary>
        private IList<string> GetTables(string schema, params string[] suffixes)
        {
            if (suffixes == null || suffixes.Length == 0)
            {
                return XDocument.Parse(schema)
                    .Descendants("Table")
                    .Select(d => d.Attribute("name"))
                    .Select(suffix => XDocument.Parse(schema).Descendants("Database").ElementAt(0).Attribute("prefix")?.Value + suffix?.Value)
                    .ToList();
            }

            return suffixes.Select(suffix => XDocument.Parse(schema).Descendants("Database").ElementAt(0).Attribute("prefix")?.Value + suffix).ToList();
        }

        /// <summary>
        /// A table name that appears twice makes Hashtable.Add throw.
        /// </summary>
        public Hashtable GetPermissions(string schema)
        {
            Hashtable tables = new Hashtable();
            foreach (var table in GetTables(schema))
            {
                tables.Add(table, "SELECT,INSERT,UPDATE,DELETE");
            }

            return tables;
        }

        public DatabaseEditor Table(string table, System.Type modelType)
        {
            // A repeat call for the same table returns the existing editor and only replaces its
            // model type.
            var result = editorList.FirstOrDefault(x => x.Table == table);

            if (result == null)
            {
                result = new DatabaseEditor(table, modelType, _host, null);

                editorList.Add(result);
            }
            else
            {
                result.ModelType = modelType;
            }

            return result;
        }
    }
}
