using System;
namespace ZalmeVo.Core.Database
{
    /// <summary>
    /// Restricted to classes; Table holds the table name given to the constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DatabaseModel : Attribute
    {
        public string Table { get; set; }

        /// <summary>
        /// Used to mark a viewmodel as the viewmodel for db table creation, allows for the table to be automatically created
        /// </summary>
        /// <param name="TableName">The database table</param>
        public DatabaseModel(string TableName) { Table = TableName; }
    }
}
