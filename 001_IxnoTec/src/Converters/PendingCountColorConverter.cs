/*
 * Picks a brush for a receiving view: green when each order in the view model's receiving items
 * has as many scanned items as lines, orange otherwise. The bound int is only type-checked and its
 * number is never read; the view model comes as the converter parameter.
 */
using IxnoTec.ViewModels;
using JsonDataClass.V2;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace IxnoTec.Converters
{
    public class PendingCountColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With empty ReceivingItems there are no groups, so All is true and green is returned.
            if (value is int)
            {
                // 檢查 parameter 是否為 ReceivingOrderDetailViewModel
                if (parameter is ReceivingOrderDetailViewModel viewModel)
                {
                    // 檢查每一個訂單是否完成
                    var orders = viewModel.ReceivingItems
                        .GroupBy(item => item.OrderNo)
                        .Select(group => new
                        {
                            TotalQuantity = group.Count(), // 訂單總數量
                            ReceivedQuantity = viewModel.ScannedItems.Count(s => s.OrderNo == group.Key) // 已收貨數量
                        });

                    // 判斷所有訂單的已收數量是否等於總數量
                    bool isAllCompleted = orders.All(order => order.TotalQuantity == order.ReceivedQuantity);

                    // 如果所有訂單都完成，返回綠色
                    if (isAllCompleted)
                    {
                        return new SolidColorBrush(Color.FromRgb(0, 159, 99)); // 緑色 #009F63 (FF162-U)
                    }

                    return new SolidColorBrush(Color.FromRgb(250, 173, 9)); // 橙色 #FAAD09
                }

                // 未提供 ViewModel 時，返回橙色
                return new SolidColorBrush(Color.FromRgb(250, 173, 9)); // 橙色 #FAAD09
            }

            // 預設返回橙色
            return new SolidColorBrush(Color.FromRgb(250, 173, 9)); // 橙色 #FAAD09
        }

        /// <summary>
        /// Converting back is not supported and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
