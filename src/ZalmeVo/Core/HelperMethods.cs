using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace ZalmeVo.Core
{
    /// <summary>
    /// Conversions between the plug-in's values and the text the database and the API expect.
    /// </summary>
    public static class HelperMethods
    {
        /// <summary>
        /// A boolean as the database stores it: "1" or "0".
        /// </summary>
        public static string BooleanToString(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// "1" or "true" (any case) is true; anything else is false.
        /// </summary>
        public static bool StringToBoolean(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static string GetAssemblyFileVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Reads a date written in the given layout (for example "MM/DD/YYYY HH:MM:SS", where MM
        /// is the month in the date and the minutes in the time) and returns it as SQL's
        /// "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static string ToSqlDateTime(string dateTime, string format)
        {
            var parts = format.Split(' ');
            var netFormat = parts[0].Replace("DD", "dd").Replace("YYYY", "yyyy");
            if (parts.Length > 1)
            {
                netFormat += " " + parts[1].Replace("MM", "mm").Replace("SS", "ss");
            }

            return DateTime.ParseExact(dateTime, netFormat, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
