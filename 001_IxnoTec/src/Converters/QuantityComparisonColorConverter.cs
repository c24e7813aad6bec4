/*
 * Colors an order summary's text green when its total quantity equals its received quantity and
 * black otherwise; any other value, including null, also gives black.
 */
using IxnoTec.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace IxnoTec.Converters
{
    public class QuantityComparisonColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: total 5 and received 5 gives green; total 5 and received 4 gives black.
            if (value is OrderSummary order)
            {
                // 如果 TotalQuantity 等於 ReceivedQuantity，則文字顯示為緑色
                if (order.TotalQuantity == order.ReceivedQuantity)
                {
                    return new SolidColorBrush(Color.FromRgb(0, 159, 99)); // 緑色 #009F63 (FF162-U)
                }

                // 否則，文字顯示為黑色
                return new SolidColorBrush(Color.FromRgb(0, 0, 0)); // 黑色
            }

            // 預設值
            return new SolidColorBrush(Color.FromRgb(0, 0, 0)); // 黑色
        }

        /// <summary>
        /// Only one-way use is supported: converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
