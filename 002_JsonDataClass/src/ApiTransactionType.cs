/*
 * Five API transaction kinds, numbered 0 to 4 in declaration order.
 */
namespace JsonDataClass
{
    public enum ApiTransactionType
    {
        PostScanningAmendment,
        PostOutboundScanning,
        PostOutletGRN,
        PostOutletRDOGIRPO,
        PostInventoryContainerTransfer,
    }
}
