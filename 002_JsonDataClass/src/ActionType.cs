/*
 * Lists the API actions as named values numbered from 0 in declaration order. Most names also
 * appear in ControllerType, but the order differs, so a value can pass between the two enums only
 * by name, not by cast.
 */
using System.ComponentModel;

namespace JsonDataClass
{
    public enum ActionType
    {
        /// <summary>
        /// Only this member has a Description attribute, and it is given no text argument; every
        /// other member lacks the attribute, so a description lookup on this enum must handle its
        /// absence.
        /// </summary>
        [Description]
        AutoMarkSoldApi,
        ReceivingApi,
        PickingApi,
        PackingApi,
        LoanReturnApi,
        MergeSplitApi,
        DisposalApi,
        StockTakeApi,
        PutawayApi,
        IssuanceApi,
        PalletApi,
        PairingApi,
        FreePairingApi,
        TransferApi,
        MarkSoldApi,
        SalesReturnApi,
        DataApi,
        CsrPcrApi,
        ChargeOutApi,
        GenerateApi,
        ReceivingPutawayApi,
        TransferPutawayApi,
        InventoryApi,
        TransferPickingApi,
        AdHocPairingApi,
        OrderIntegrationApi,
        /// <summary>
        /// MovemementSTApi and MovementSTApi are separate values here; only the second has a
        /// same-named member in ControllerType.
        /// </summary>
        MovemementSTApi,
        BinSTApi,
        FullSTApi,
        SkuSTApi,
        MergeApi,
        SplitApi,
        SplitPairingApi,
        SoldApi,
        MovementSTApi,
        MarkReturnApi,
        MigrationApi,
        EnableCYVERA,
        EnableCYVERAReceiving,
        EnableIxrovelReceiving,
        EnableVSReceiving,
        AmendmentApi,
        ContainerAmendmentApi,
        SkuSearchApi,
        RegisterApi,
        TagConvertApi,
        GS1PairingApi,
        VendorReturnApi,
        LocalSyncApi,
        SubWhTransferApi,
        ReturnReceivingApi,
        CrossWarehouseMigrationApi,
        ContainerMigrationApi,
        ECOMSalesReturnApi,
        STOIssuanceApi,
        WHRPOIssuanceApi,
        ECOMIssuanceApi,
        RDOIssuanceApi,
        GIIssuanceApi,
        OutletRPOIssuanceApi,
        STOAmendApi,
        ECOMAmendApi,
        WHRPOAmendApi,
        RDOAmendApi,
        GIAmendApi,
        OutletRPOAmendApi,
        ReceivingAmendApi,
        PosReceivingApi,
        TransferPairingApi,
        RfidQueryApi,
    }
}
