/*
 * Value converter for WPF bindings that turns a bool into a solid brush: false gives pure red,
 * true gives pure green, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace IxnoTec.Converter
{
    public class StatusToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush brush = new();
            brush.Color = Color.FromRgb(0, 0, 0);
            // The unboxing cast throws if the bound value is null or is not a bool.
            if (!(bool)value)
            {
                brush.Color = Color.FromRgb(0xff, 0x00, 0x00);
            }
            else
            {
                brush.Color = Color.FromRgb(0x00, 0xff, 0x00);
            }
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
