/*
 * Eight order kinds, from ReceivingOrder (0) through AdjustmentOrder (7).
 */
namespace JsonDataClass
{
    public enum OrderType
    {
        ReceivingOrder,
        DeliveryOrder,
        ReservationOrder,
        PickingOrder,
        MiscOrder,
        DisposalOrder,
        DiscrepancyOrder,
        AdjustmentOrder
    }
}
