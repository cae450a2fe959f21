namespace ZalmeVo.Database
{
    /// <summary>
    /// Table names are built from a shared prefix; Settings yields "plugin_belnetia3_settings".
    /// </summary>
    public class DatabaseSchema
    {
        private static string BaseTableName => "plugin_belnetia3_";

        public static string Settings => BaseTableName + "settings";
    }
}
