/*
 * Exposes an observable list of per-order summaries for views to bind.
 */
using System.Collections.ObjectModel;

namespace IxnoTec.ViewModels
{
    public interface IOrderSummaryViewModel
    {
        ObservableCollection<OrderSummary> OrderSummaryList { get; }
    }
}
