/*
 * Gives the JSON shapes for point-of-sale data. There is a reply that lists POS lines with their
 * EPCs, an update that groups item lines under one store and POS id, and one anti-theft alarm
 * entry.
 */
namespace JsonDataClass.Pelvilix
{
    public class PelvilixJsonGetPOSResp_V2
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public List<PelvilixJsonPOSDetail_V2> Details { get; set; }
    }

    public class PelvilixJsonPOSDetail_V2
    {
        /// <summary>
        /// Every line repeats its PosId and StoreCode rather than inheriting them from the reply.
        /// </summary>
        public string PosId { get; set; }
        public string StoreCode { get; set; }
        public string ItemCode { get; set; }
        public int Quantity { get; set; }
        public string EPC { get; set; }
    }

    public class PelvilixJsonPOSUpdate
    {
        public string StoreCode { get; set; }
        public string POSId { get; set; }
        public bool IsReturn { get; set; }
        public string RefNo { get; set; }
        /// <summary>
        /// Sales date and time are plain strings, so their format is whatever the caller writes.
        /// </summary>
        public string SalesDate { get; set; }
        public string SalesTime { get; set; }
        public List<POSUpdateDetails> Details { get; set; }
    }

    public class POSUpdateDetails
    {
        public string ItemCode { get; set; }
        public int Quantity { get; set; }
        public string EPC { get; set; }
    }

    /// <summary>
    /// Has the same five fields as AntiTheftLogModel from a_anti_theft_log, so one stored record
    /// maps field by field onto one entry.
    /// </summary>
    public class PelvilixJsonAntiTheftLoggingUpdate
    {
        public string Epc { get; set; }
        public string StoreCode { get; set; }
        public string ReaderIdentifier { get; set; }
        public bool IsAlarmTriggered { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
