using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CsControlsLib.Converter
{
    /// <summary>
    /// Shows the four address bytes as dotted text ("192.168.0.1") and reads them back. Text that
    /// is not four numbers from 0 to 255 is not written back, so the bound bytes stay as they were.
    /// </summary>
    public class IpAddressBytesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            return bytes == null ? string.Empty : string.Join(".", bytes);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] parts = ((value as string) ?? string.Empty).Split('.');
            if (parts.Length != 4)
                return DependencyProperty.UnsetValue;

            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (!byte.TryParse(parts[i].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i]))
                    return DependencyProperty.UnsetValue;
            }
            return bytes;
        }
    }
}
