/*
 * A WPF binding converter that inverts a boolean into visibility: true collapses the element,
 * while false, null or any non-bool value shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxnoTec.Converter
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both convert back to true.
            return value is Visibility visibility && visibility != Visibility.Visible;
        }
    }
}
