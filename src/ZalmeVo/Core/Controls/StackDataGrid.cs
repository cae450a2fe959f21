/*
 * A DataGrid that keeps its sort order across runs. After every user sort it serializes
 * Items.SortDescriptions to an XML file in the per-user application data folder. When the grid is
 * initialized it reads that file back and replaces the current sort descriptions. Both directions
 * go through SortDescriptionPath, which rebuilds the path and creates the folder on every access.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;


namespace ZalmeVo.Core.Controls
{
    public class StackDataGrid : DataGrid
    {
        /// <summary>
        /// The file name is "&lt;parent Name&gt;_&lt;grid Name&gt;_SortDescription.xml", read by
        /// reflection from the parent. It falls back to "&lt;grid Name&gt;_SortDescription.xml", so
        /// grids with the same name and unnamed or no parents share one file.
        /// </summary>
        private string SortDescriptionPath
        {
            get
            {
                var filename = string.Empty;

                var parentProp = this.Parent?.GetType().GetProperty("Name");
                if (parentProp != null && parentProp.GetValue(this.Parent, null) != null && parentProp.GetValue(this.Parent, null).ToString() != string.Empty)
                {
                    filename = parentProp.GetValue(this.Parent, null) + "_" +this.Name + "_SortDescription.xml";
                }
                else
                {
                    filename = this.Name + "_SortDescription.xml";
                }

                // The folder is ApplicationData plus the executing assembly's name;
                // CreateDirectory does nothing when it already exists, so calling it on every get
                // is fine.
                var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Assembly.GetExecutingAssembly().GetName().Name);
                Directory.CreateDirectory(appDataFolder);
                return Path.Combine(appDataFolder, filename);
            }
        }

        private void SaveSortInfo()
        {
            // The file is created or overwritten each time, so it holds only the latest sort; a
            // grid with no sort writes an empty collection.
            using (var writer = new XmlTextWriter(SortDescriptionPath, Encoding.UTF8))
            {
                var serializer = new XmlSerializer(this.Items.SortDescriptions.GetType());
                serializer.Serialize(writer, this.Items.SortDescriptions);
            }
        }

        private void LoadSortInfo()
        {
            if (File.Exists(SortDescriptionPath))
            {
                using (var reader = new XmlTextReader(new StreamReader(SortDescriptionPath, Encoding.UTF8)))
                {
                    // Prohibiting DTDs makes the reader throw on a file that declares one instead
                    // of processing it.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    var serializer = new XmlSerializer(this.Items.SortDescriptions.GetType());
                    var sortDescriptions = (SortDescriptionCollection)serializer.Deserialize(reader);
                    // Clearing first makes the stored sort replace, rather than extend, any sort
                    // already set; when the file is absent the existing sort is left as it is.
                    this.Items.SortDescriptions.Clear();

                    foreach (var sortDescription in sortDescriptions)
                        this.Items.SortDescriptions.Add(sortDescription);
                }
            }
        }

        protected override void OnSorting(DataGridSortingEventArgs e)
        {
            // The base call applies the new sort to Items.SortDescriptions, so saving after it
            // records the order the user just chose.
            base.OnSorting(e);
            this.SaveSortInfo();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.LoadSortInfo();
        }
    }
}
