/*
 * Imports exported script documents into lt_scripts through IDatabaseAccess. Install parses each
 * string in ScriptsList as XML, creates any declared script folders that are missing, then writes
 * the script row with REPLACE INTO, reusing the existing ScriptId when a row with the same
 * ScriptGuid exists. After all scripts it deletes two fixed scripts by GUID. Rows are copied from
 * XML by reflection, so every property name must match an element name in the document.
 * GetScriptIdForGuid looks up an installed script's id.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Reflection;
using LabTech.Interfaces;

namespace ZalmeVo.LabTech.Scripts
{
    public class ScriptsManager
    {
        private readonly IDatabaseAccess _databaseAccess;
        public readonly List<string> ScriptsList;

        public ScriptsManager(IDatabaseAccess databaseAccess, List<string> scriptsList)
        {
            _databaseAccess = databaseAccess;
            ScriptsList = scriptsList;
        }

        /// <summary>
        /// A parse or lookup failure throws, leaving earlier scripts written and skipping the final
        /// delete. The method returns true whenever it finishes and never returns false.
        /// </summary>
        public bool Install()
        {
            foreach (string script in ScriptsList)
            {
                XDocument scriptXDocument = XDocument.Parse(script);
                // Folders are written before the script, so the folder lookup in VerifyScript can
                // find a folder declared by this same document.
                VerifyFolders(scriptXDocument);
                VerifyScript(scriptXDocument);
            }

            ParameterizedQuery scriptQuery = new ParameterizedQuery
            {
                Query = "DELETE FROM `lt_scripts` WHERE `ScriptGuid` IN ('325552f2-2224-11e3-912a-0050568b6e7c','2cc0a942-2224-11e3-912a-0050568b6e7c')",
                Parameters = new List<IQueryParameter>()
            };
            _databaseAccess.ParameterizedNonQuery(scriptQuery);

            return true;
        }

        private void VerifyScript(XDocument scriptXDocument)
        {
            ILtScriptsRow ltScript = GetScript(scriptXDocument);
            // GUIDs hold only hex digits and hyphens, so LIKE here acts as equality.
            string ltScriptScriptIdQuery =
                "SELECT ScriptId FROM `lt_scripts` WHERE `ScriptGuid` LIKE @ScriptGuid";
            {
                string scriptId =
                    _databaseAccess.ParameterizedScalarQuery(new ParameterizedQuery
                    {
                        Query = ltScriptScriptIdQuery,
                        Parameters = new List<IQueryParameter> { new QueryParameter("@ScriptGuid", ltScript.ScriptGuid) }
                    });
                // An empty result and the value "-9999" both give a null ScriptId in the written
                // row; otherwise the existing id is reused.
                ltScript.ScriptId = string.IsNullOrEmpty(scriptId) || scriptId == "-9999" ? null : scriptId;
            }

            // The folder is always looked up by this fixed name, whatever folder the document
            // declares.
            string ltScriptFolderIdQuery = "SELECT FolderId FROM scriptfolders WHERE `Name` = 'Belnetia SecureAnywhere'";
            string folderId =
                _databaseAccess.ParameterizedScalarQuery(new ParameterizedQuery { Query = ltScriptFolderIdQuery });
            ltScript.FolderId = folderId;

            // Columns and placeholders come from the same property list in the same order.
            // Properties FolderId and ScriptId give "(FolderId, ScriptId, …) VALUES (@FolderId,
            // @ScriptId, …)".
            ParameterizedQuery scriptQuery = new ParameterizedQuery
            {
                Query = $"REPLACE INTO `lt_scripts` ({string.Join(", ", typeof(ILtScriptsRow).GetProperties().Select(p => p.Name))})" +
                        $" VALUES (@{string.Join(", @", typeof(ILtScriptsRow).GetProperties().Select(p => p.Name))})",
                Parameters = new List<IQueryParameter>()
            };
            // LtScriptsRow has every interface property, so each placeholder gets a parameter with
            // a matching name.
            foreach (PropertyInfo propertyInfo in typeof(LtScriptsRow).GetProperties())
            {
                object value = propertyInfo.GetValue(ltScript, null);
                // ReSharper disable once PossibleNullReferenceException
                QueryParameter parameter = new QueryParameter($"@{propertyInfo.Name}", value as string);
                scriptQuery.Parameters.Add(parameter);
            }
            _databaseAccess.ParameterizedNonQuery(scriptQuery);
        }

        /// <summary>
        /// Skips a folder when any row matches its GUID or its Name, so a same-named folder with
        /// another GUID also blocks the insert.
        /// </summary>
        private void VerifyFolders(XDocument scriptXDocument)
        {
            List<IScriptsFolderRow> scriptFolders = GetScriptFolders(scriptXDocument);
            foreach (IScriptsFolderRow scriptFolder in scriptFolders)
            {
                ParameterizedQuery folderQuery = new ParameterizedQuery();
                folderQuery.Parameters = new List<IQueryParameter>
                {
                    new QueryParameter("@GUID", scriptFolder.GUID),
                    new QueryParameter("@Name", scriptFolder.Name),
                    new QueryParameter("@ParentId", scriptFolder.ParentID)
                };
                folderQuery.Query = "SELECT COUNT(FolderId) FROM scriptfolders WHERE `GUID` = @GUID OR `Name` = @Name;";
                bool scriptFolderExists =
                    Convert.ToBoolean(
                        Convert.ToInt32(_databaseAccess.ParameterizedScalarQuery(folderQuery)));
                if (!scriptFolderExists)
                {
                    // The same query object is reused, so the insert gets the three parameters
                    // already bound.
                    folderQuery.Query =
                        "INSERT INTO scriptfolders (ParentId, Name, GUID) VALUES (@ParentId, @Name, @GUID);";
                    _databaseAccess.ParameterizedNonQuery(folderQuery);
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the document has no ScriptFolder elements. A ScriptFolder
        /// without a Table descendant, or without a matching child element, throws
        /// NullReferenceException.
        /// </summary>
        private List<IScriptsFolderRow> GetScriptFolders(XDocument scriptXDocument)
        {
            List<IScriptsFolderRow> scriptFolders = new List<IScriptsFolderRow>();
            /* ScriptFolders: */
            IEnumerable<XElement> scriptFolderElements = scriptXDocument.Descendants("ScriptFolder");
            foreach (XElement scriptFolderElement in scriptFolderElements)
            {
                XElement xDataScriptFolder = scriptFolderElement.Descendants("Table").FirstOrDefault();
                ScriptsFolderRow scriptFolder = new ScriptsFolderRow();
                // ReSharper disable once PossibleNullReferenceException
                foreach (PropertyInfo propertyInfo in typeof(ScriptsFolderRow).GetProperties())
                {
                    // ReSharper disable once PossibleNullReferenceException
                    propertyInfo.SetValue(scriptFolder,
                        xDataScriptFolder.Element(propertyInfo.Name).Value, null);
                }

                scriptFolders.Add(scriptFolder);
            }

            return scriptFolders;
        }

        /// <summary>
        /// Treats the parent of the first ScriptData element as the script row. A document without
        /// ScriptData, or missing an element for any interface property, throws
        /// NullReferenceException.
        /// </summary>
        private static ILtScriptsRow GetScript(XDocument scriptXDocument)
        {
            LtScriptsRow script = new LtScriptsRow();
            XElement xDataScript = scriptXDocument.Descendants("ScriptData").FirstOrDefault().Parent;
            // ReSharper disable once PossibleNullReferenceException
            foreach (PropertyInfo propertyInfo in typeof(ILtScriptsRow).GetProperties())
            {
                propertyInfo.SetValue(script, xDataScript.Element(propertyInfo.Name).Value, null);
            }

            return script;
        }

        /// <summary>
        /// Matches the GUID exactly and returns the raw scalar string, without VerifyScript's
        /// mapping of empty and "-9999" results to null.
        /// </summary>
        public string GetScriptIdForGuid(string scriptGuid)
        {
            string ltScriptScriptIdQuery = "SELECT `ScriptId` From `lt_scripts` WHERE `ScriptGUID` = @ScriptGuid;";
            string scriptId =
                _databaseAccess.ParameterizedScalarQuery(new ParameterizedQuery
                {
                    Query = ltScriptScriptIdQuery,
                    Parameters = new List<IQueryParameter> { new QueryParameter("@ScriptGuid", scriptGuid) }
                });
            return scriptId;
        }
    }
}
