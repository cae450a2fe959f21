/*
 * A WPF value converter that shows a date as text in the culture captured at construction, with "
 * UTC" appended. An empty string, "N/A", or DateTime.MinValue becomes "N/A". ConvertBack always
 * returns null.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

namespace ZalmeVo.Core.Converters
{
    public class NullToEmptyDatetimeConverter : IValueConverter
    {
        private readonly CultureInfo _currentCulture;

        public NullToEmptyDatetimeConverter()
        {
            // The culture comes once from the creating thread, and the culture argument passed to
            // Convert is ignored.
            _currentCulture = Thread.CurrentThread.CurrentCulture;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, string.Empty))
            {
                return "N/A";
            }

            if (Equals(value, "N/A"))
            {
                return "N/A";
            }

            // Convert.ToDateTime(null) yields DateTime.MinValue, so a null value becomes "N/A"
            // here. A non-date string throws FormatException.
            var checkMin = System.Convert.ToDateTime(value);

            if (checkMin == DateTime.MinValue)
            {
                return "N/A";
            }

            if (value != null)
            {
                DateTime dateValue = System.Convert.ToDateTime(value);
                var adjustedTime = dateValue.ToString(_currentCulture);
                return adjustedTime + " UTC";
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
