/*
 * Binding converter that turns an int byte count into a short size string with B, KB, MB or GB
 * units.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DorreTor.Module
{
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only boxed int values are formatted. Any other type returns null.
            if (value is int)
            {
                var size = (int)value;
                if (size < 1024)
                {
                    return size + "B";
                }
                if (size < 1024 * 1024)
                {
                    // Adding 0.4 before truncation rounds up from .6. For example, 1536 bytes
                    // gives 1.9, which displays as 1KB.
                    return (int)(size / 1024f + 0.4) + "KB";
                }
                // From here on, size holds kilobytes. For example, 5242880 bytes becomes 5120,
                // which displays as 5MB.
                size = size / 1024;
                if (size < 1024 * 1024)
                {
                    return (int)(size / 1024f + 0.4) + "MB";
                }
                size = size / 1024;
                if (size < 1024 * 1024)
                {
                    return (int)(size / 1024 + 0.4) + "GB";
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Supports only one-way bindings.
            throw new NotImplementedException();
        }
    }
}
