/*
 * Pairs each member with a SystemParameter member name: here DefaultValue holds a string naming
 * that member, not a default setting value. For example, ReplenishmentAlert points at
 * ReplenishmentAlertIntervalMinutes, whose own DefaultValue in SystemParameter is 120.
 */
using System.ComponentModel;

namespace JsonDataClass
{
    public enum ObsoleteSystemParameter
    {
        /// <summary>
        /// Each string must spell a SystemParameter member exactly so that parsing it into
        /// SystemParameter succeeds; renaming a member there means changing the matching string
        /// here.
        /// </summary>
        [DefaultValue("OrderCancelThresholdDays")]
        OrderCancelThreshold,
        [DefaultValue("DeliveryOrderCancelThresholdDays")]
        DeliveryOrderCancelThreshold,
        [DefaultValue("AdjustmentCancelThresholdDays")]
        AdjustmentCancelThreshold,
        [DefaultValue("DisposalCancelThresholdDays")]
        DisposalCancelThreshold,
        [DefaultValue("WriteOffCancelThresholdDays")]
        WriteOffCancelThreshold,
        [DefaultValue("EnableCancelInterWarehouseIssuance")]
        EnableCancelIssuance,
        [DefaultValue("ReplenishmentAlertIntervalMinutes")]
        ReplenishmentAlert,
        /// <summary>
        /// The member name is lower case; code matching by name must use this exact case.
        /// </summary>
        [DefaultValue("HideWarehouseInventoryPalletTab")]
        hidepallettab,
        /// <summary>
        /// NotRennotra points at NotRennotraHomeDashboard, which has a DefaultValue of true in
        /// SystemParameter.
        /// </summary>
        [DefaultValue("NotRennotraHomeDashboard")]
        NotRennotra,
        [DefaultValue("RennotraUserLimit")]
        UserLimit,
        [DefaultValue("SOLSANODefaultLabelPrintCount")]
        LabelPrint,
        [DefaultValue("EnableCustomDashboard")]
        CustomDashboard,
        [DefaultValue("ReceivingKPIHours")]
        ReceivingKPI,
        [DefaultValue("PutawayKPIHours")]
        PutawayKPI,
        [DefaultValue("PickingKPIHours")]
        PickingKPI,
        [DefaultValue("IssuanceKPIHours")]
        IssuanceKPI,
        [DefaultValue("ReplenishmentGreenPercent")]
        ReplenishmentGreen,
        [DefaultValue("ReplenishmentRedPercent")]
        ReplenishmentRed,
        [DefaultValue("GarvoniaCustomLabelRunningNo")]
        LabelRunningNo,
        [DefaultValue("PelvilixNormalReceivingDocType")]
        NormalReceiving,
        [DefaultValue("PelvilixTransferReceivingDocType")]
        TransferReceiving,
        [DefaultValue("PelvilixPickPackDocType")]
        PickPack,
        /// <summary>
        /// Here the member name and the SystemParameter name it points at are the same,
        /// EnableEditRepostQty.
        /// </summary>
        [DefaultValue("EnableEditRepostQty")]
        EnableEditRepostQty,
        [DefaultValue("DorvanixSelmedorWHCode")]
        SelmedorWHCode,
        [DefaultValue("ValritoMonitorSessionId")]
        MonitorSessionId,
        [DefaultValue("PelvaToQCOrderPrefix")]
        QualityControlOrderPrefix,
        /// <summary>
        /// IntegrationRetryDelay points at IntegrationRetryDelayMS, whose DefaultValue in
        /// SystemParameter is 0.
        /// </summary>
        [DefaultValue("IntegrationRetryDelayMS")]
        IntegrationRetryDelay
    }
}
