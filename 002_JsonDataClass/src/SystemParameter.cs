using System.ComponentModel;

namespace JsonDataClass
{
    /// <summary>
    /// Each DefaultValue gives the setting used when no stored value exists. Its type varies by
    /// member: string, bool or int. Readers must convert to the matching type, and members named in
    /// ObsoleteSystemParameter must keep those names.
    /// </summary>
    public enum SystemParameter
    {
        [DefaultValue("en-GB")]
        SystemLanguage,
        [DefaultValue(false)]
        HideWarehouseInventoryPalletTab,
        [DefaultValue(true)]
        ShowSearch,
        [DefaultValue(false)]
        EnableReprintCompleted,
        [DefaultValue(false)]
        Enable_POC_Posting,
        [DefaultValue(false)]
        ShowUserGuide,
        [DefaultValue(false)]
        GlobalSearchSelectList,
        [DefaultValue(false)]
        EnableSphinx,
        [DefaultValue(true)]
        EnableSameUserLogin,
        [DefaultValue(false)]
        EnableUserConnectionLimit,
        [DefaultValue(9999)]
        MaxUserConnection,
        [DefaultValue(120)]
        ReplenishmentAlertIntervalMinutes,
        /// <summary>
        /// An empty string default means no endpoint is set until one is configured.
        /// </summary>
        [DefaultValue("")]
        BackendEndpoint,
        [DefaultValue(false)]
        EnableNotification,
        [DefaultValue(600)]
        RfidOfflineBufferSeconds,

        [DefaultValue("RCV")]
        ReceivingPrefix,
        /// <summary>
        /// The same format pattern is shared by the receiving, order, picking, delivery, adjustment
        /// and discrepancy number series.
        /// </summary>
        [DefaultValue("yyyyMMcccc")]
        ReceivingFormat,
        [DefaultValue(0)]
        ReceivingLabelRunningNo,
        [DefaultValue(true)]
        IsReceivingUploadGroupSameSku,

        [DefaultValue(true)]
        IsOrderUploadGroupSameSku,

        [DefaultValue(true)]
        IsPickingOrderUploadGroupSameSku,

        [DefaultValue(true)]
        IsTransferOrderUploadGroupSameSku,

        [DefaultValue("ORD")]
        OrderPrefix,
        [DefaultValue("yyyyMMcccc")]
        OrderFormat,
        [DefaultValue(3)]
        OrderCancelThresholdDays,


        [DefaultValue("PCK")]
        PickingPrefix,
        [DefaultValue("yyyyMMcccc")]
        PickingFormat,

        /// <summary>
        /// WarehousePickingPrefix uses the same "WPCK" default, so the two series can produce
        /// matching prefixes unless one is changed.
        /// </summary>
        [DefaultValue("WPCK")]
        WavePickingPrefix,
        [DefaultValue("yyyyMMcccc")]
        WavePickingFormat,
        [DefaultValue(false)]
        EnableWavePicking,


        [DefaultValue("DO")]
        DeliveryOrderPrefix,
        [DefaultValue("yyyyMMcccc")]
        DeliveryOrderFormat,
        /// <summary>
        /// Order cancel threshold defaults to 3 days, while this and the other cancel thresholds
        /// default to -1.
        /// </summary>
        [DefaultValue(-1)]
        DeliveryOrderCancelThresholdDays,


        [DefaultValue("WORD")]
        WarehouseOrderPrefix,
        [DefaultValue("yyyyMMcccc")]
        WarehouseOrderFormat,


        [DefaultValue("WPCK")]
        WarehousePickingPrefix,
        [DefaultValue("yyyyMMcccc")]
        WarehousePickingFormat,


        [DefaultValue(true)]
        EnableInterWarehouseIssuance,
        [DefaultValue(true)]
        EnableInterWarehouseReceiving,
        [DefaultValue(true)]
        EnableCancelInterWarehouseIssuance,


        [DefaultValue("ADJ")]
        AdjustmentPrefix,
        [DefaultValue("yyyyMMcccc")]
        AdjustmentFormat,
        [DefaultValue(-1)]
        AdjustmentCancelThresholdDays,

        [DefaultValue("DP")]
        DisposalPrefix,
        [DefaultValue(-1)]
        DisposalCancelThresholdDays,

        [DefaultValue("WRO")]
        WriteOffPrefix,
        [DefaultValue(-1)]
        WriteOffCancelThresholdDays,

        [DefaultValue("DCP")]
        DiscrepancyPrefix,
        /// <summary>
        /// Lookups by name must match this spelling exactly.
        /// </summary>
        [DefaultValue("yyyyMMcccc")]
        DiscreapncyFormat,

        [DefaultValue("STK")]
        StockCountPrefix,


        [DefaultValue(false)]
        EnableCreateNewUserButton,
        [DefaultValue(false)]
        EnableUploadNewUserTab,


        /// <summary>
        /// Unlike most Enable flags this one defaults to an empty string, not a bool.
        /// </summary>
        [DefaultValue("")]
        EnableCustomDashboard,


        [DefaultValue("Standard")]
        DashboardType,

        [DefaultValue(2)]
        ReceivingKPIHours,
        [DefaultValue(2)]
        PutawayKPIHours,
        [DefaultValue(2)]
        PickingKPIHours,
        [DefaultValue(2)]
        IssuanceKPIHours,

        /// <summary>
        /// Green defaults to 80 and red to 20, both percentages.
        /// </summary>
        [DefaultValue(80)]
        ReplenishmentGreenPercent,
        [DefaultValue(20)]
        ReplenishmentRedPercent,

        [DefaultValue(180)]
        StockAgingThresholdDays,

        [DefaultValue(72)]
        OrderLeadTimeHours,

        [DefaultValue(2)]
        SOLSANODefaultLabelPrintCount,


        [DefaultValue(false)]
        Enable_Garvonia_Integration,

        [DefaultValue(0)]
        GarvoniaCustomLabelRunningNo,

        [DefaultValue(30)]
        GarvoniaWOApiRetryCount,


        [DefaultValue(false)]
        Enable_Ocean_Integration,


        [DefaultValue("INV")]
        DeliveryOrderInvoicePrefix,


        [DefaultValue(false)]
        IsPelvilix,

        /* Doc type for normal receiving */
        [DefaultValue("po")]
        PelvilixNormalReceivingDocType,

        /* Doc type for transfer receiving */
        [DefaultValue("dodn")]
        PelvilixTransferReceivingDocType,

        /* Doc type for pick then pack */
        [DefaultValue("pp")]
        PelvilixPickPackDocType,

        /* Used to indicate whether user is allowed to edit repost quantity. */
        [DefaultValue(true)]
        EnableEditRepostQty,

        /* Integration retry and timeout settings */
        [DefaultValue(1)]
        IntegrationRetryAttempt,
        /// <summary>
        /// Delay and timeout both default to 0 ms, and retry attempts default to 1.
        /// </summary>
        [DefaultValue(0)]
        IntegrationRetryDelayMS,
        [DefaultValue(0)]
        IntegrationTimeOutMS,
        /// <summary>
        /// Holds a token response as a string; empty until one is stored.
        /// </summary>
        [DefaultValue("")]
        OAuth2TokenResponse,


        /* Warehouse code used for a second SIA record, 
         * so that SIA records of a virtual warehouse go to this WH Code. */
        [DefaultValue("4205")]
        DorvanixSelmedorWHCode,


        /* This integration will create internal documents such as: 
         * IPU, OPU, CR and VR by using buffer to grab in-system posting att that was done in another system/server. */
        [DefaultValue(60)]
        WarehouseSyncBufferMinutes,


        /* Used to validate whether the session belongs to another user */
        [DefaultValue("")]
        ValritoMonitorSessionId,
        /* Added to determine supplier id used when create or edit PO*/
        [DefaultValue("")]
        ValritoSupplierId,
        /* Added to determine po type when create or edit PO*/
        [DefaultValue("")]
        ValritoPurchaseOrderType,
        /* Added to determine order row type when create or edit PO*/
        [DefaultValue("")]
        ValritoOrderRowType,
        /* Added to determine customer order type id when create or edit TN*/
        [DefaultValue("")]
        ValritoCustomerOrderTypeId,
        /* Used to indicate the last Part.Id when making API call for Part/GetList */
        [DefaultValue("")]
        ValritoLastPartId,


        /* Quality control order prefix */
        [DefaultValue("QCO")]
        PelvaToQCOrderPrefix,


        /* This variable defines the maximum number of users allowed */
        [DefaultValue(0)]
        RennotraUserLimit,
        
        [DefaultValue("MP")]
        MigrationPrefix,

        /* The key is used to validate whether the session belongs to another user.
         * Used when calling APS ERP API */
        [DefaultValue("")]
        ApsErpSessionId,

        [DefaultValue(false)]
        EnableExcessPicking,

        [DefaultValue(false)]
        IsLannedor,

        /// <summary>
        /// The Last and SessionId members below default to empty strings, meaning no value has been
        /// recorded yet.
        /// </summary>
        [DefaultValue("")]
        LannedorMonitorSessionId,

        [DefaultValue("")]
        LannedorLastEntityChangeLogId,

        [DefaultValue("")]
        LannedorLastPartId,

        [DefaultValue("")]
        LastGetPoTimeStamp,

        [DefaultValue("")]
        LastGetTnTimeStamp,

        [DefaultValue("")]
        LastGetSkuTimeStamp,

        [DefaultValue(false)]
        IsBinSuggestionPutaway,

        [DefaultValue(false)]
        EnableCartonPairing,

        [DefaultValue(false)]
        EnableOutgoingInvInfoView,

        [DefaultValue(false)]
        EnableIncomingInvInfoView,

        [DefaultValue(false)]
        EnableRegradedSerialNo,

        [DefaultValue(false)]
        EnableRegradedItemMasterId,

        [DefaultValue(true)]
        AllowEdit,

        [DefaultValue(true)]
        EnableReceivingGenerateTab,

        [DefaultValue(true)]
        EnableReceivingCreateButton,

        [DefaultValue(true)]
        EnableReceivingUploadButton,

        [DefaultValue(true)]
        EnableReceivingReceivingButton,

        [DefaultValue(true)]
        NotRennotraHomeDashboard,

        [DefaultValue(false)]
        EnableUploadLineNumber,

        [DefaultValue(false)]
        EnableOrderSumDuplicateSKU,

        [DefaultValue(false)]
        EnableAutoIssuance
    }
}
