/*
 * Holds one order's number with its total, received and picked item quantities.
 */
namespace IxnoTec.ViewModels
{
    public class OrderSummary
    {
        public string OrderNo { get; set; }
        public int TotalQuantity { get; set; }
        public int ReceivedQuantity { get; set; }
        public int PickedQuantity { get; set; }
    }
}
