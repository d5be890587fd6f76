/*
 * Binding converter that turns a byte count into display text through Helper.FormattedSize; it
 * converts one way only.
 */
using System;
using System.Windows.Data;
using System.Windows;
using MaploaderLibrary;

namespace Maploader.FrameworkExtensions
{
    /// <summary>
    /// Converts a size in bytes into its formatted text.
    /// </summary>
    public class SizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed ulong; any other type, including null, makes this cast
            // throw.
            return Helper.FormattedSize((ulong)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
