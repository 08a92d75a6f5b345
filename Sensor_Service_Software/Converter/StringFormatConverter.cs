/*
 * Multi-value converter that formats the first bound value using the second bound value as a
 * composite format string, for example 3.5 with "{0} bar" gives "3.5 bar".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Sensor_Service_Software.Converter
{
    public class StringFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The culture argument is ignored, so string.Format uses the current culture, and
            // values[1] must be a string or the cast throws.
            return string.Format((string)values[1], values[0]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
