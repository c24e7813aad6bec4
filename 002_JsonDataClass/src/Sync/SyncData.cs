/*
 * Gives the JSON shapes that the sync exchanges with the server: login credentials, reader
 * settings, serial ranges and batches, sold serials to post, RFID stations with their readers and
 * antenna settings, and a reader and antenna status report. Most replies carry a Success flag and
 * a Message beside their payload.
 */
namespace JsonDataClass.Sync
{
    public class JsonAuth
    {
        /// <summary>
        /// Username and Password match the fields of the same names in AppSettings.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class JsonPostingResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class JsonReaderCfgResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public List<JsonReaderCfg> Readers { get; set; }
    }

    /// <summary>
    /// Has the same fields as ReaderModel in a_rfid_reader, apart from its Id.
    /// </summary>
    public class JsonReaderCfg
    {
        public string Model { get; set; }
        public int BufferTime { get; set; }
        public string WarehouseCode { get; set; }
    }

    /// <summary>
    /// Carries only the Success flag.
    /// </summary>
    public class JsonBatchRangeResponse
    {
        public bool Success { get; set; }
    }

    public class JsonSerialInfoResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class JsonSerialCountResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// StartId and EndId are long, so serial ids beyond the int range fit.
        /// </summary>
        public long StartId { get; set; }
        public long EndId { get; set; }
        public List<int> ItemBrandIds { get; set; }
        public List<string> WarehouseList { get; set; }
    }

    /// <summary>
    /// The dates are nullable, so an unset value is sent as null rather than as DateTime.MinValue.
    /// BatchSize is an int, like AppSettings.BatchSize.
    /// </summary>
    public class JsonSerialSoldInfoPost
    {
        public DateTime? LastSyncDate { get; set; }
        public int BatchSize { get; set; }
        public long LastId { get; set; }
        public DateTime? LastBatchTimestamp { get; set; }
    }

    public class JsonSerialSoldInfoResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public List<JsonSerialSoldInfo> Serials { get; set; }
    }

    /// <summary>
    /// Covers SerialModel's fields and adds ItemSerialId and ItemBrandId, which SerialModel lacks.
    /// UpdatedDate is a DateTime here but a DateTimeOffset in SerialModel.
    /// </summary>
    public class JsonSerialSoldInfo
    {
        public long ItemSerialId { get; set; }
        public string Epc { get; set; }
        public string ItemMasterCode { get; set; }
        public string ItemUomCode { get; set; }
        public string WarehouseCode { get; set; }
        public int ItemBrandId { get; set; }
        public bool IsReceived { get; set; }
        public bool IsSold { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }

    public class JsonPosting
    {
        public List<JsonSerialInfo> Serials { get; set; }
        public string StoreCode { get; set; }
    }

    /// <summary>
    /// Has MarkSoldSerialModel's fields plus WarehouseCode. CreatedDate is not nullable here, so a
    /// missing value becomes DateTime.MinValue.
    /// </summary>
    public class JsonSerialInfo
    {
        public string Epc { get; set; }
        public string ItemMasterCode { get; set; }
        public string Remark { get; set; }
        public int Qty { get; set; }
        public DateTime CreatedDate { get; set; }
        public string PosId { get; set; }
        public string WarehouseCode { get; set; }
    }

    public class RfidStationResp
    {
        public bool Success { get; set; }
        public List<RfidStation> Stations { get; set; }
    }

    public class RfidStation
    {
        public int StationId { get; set; }
        public string StationName { get; set; }
        public string Description { get; set; }
        public List<RfidReader> ReaderList { get; set; }
    }

    public class RfidReader
    {
        public int ReaderId { get; set; }
        public string Model { get; set; }
        public string IPAddress { get; set; }
        public List<RfidAntennaConfig> Configs { get; set; }
    }

    /// <summary>
    /// Its fields line up in kind with AntennaModel: AntNo with AntennaId (int against ushort),
    /// Power, Enable with IsEnabled, SeenCount with TagCount, RSSI with Rssi, Mode, and
    /// TagHoldSecond with HoldSec.
    /// </summary>
    public class RfidAntennaConfig
    {
        public int AntNo { get; set; }
        public decimal Power { get; set; }
        public bool Enable { get; set; }
        public int SeenCount { get; set; }
        public int RSSI { get; set; }
        public int Mode { get; set; }
        public int TagHoldSecond { get; set; }
    }

    public class RfidReaderStatusPost
    {
        /// <summary>
        /// Starting with an empty list lets callers Add readers at once. A deserialiser that sets
        /// Readers replaces this list.
        /// </summary>
        public RfidReaderStatusPost()
        {
            Readers = new List<RfidReaderStatus>();
        }

        public List<RfidReaderStatus> Readers { get; set; }
        public DateTime SyncDate { get; set; }
        public DateTime CloudSyncDate { get; set; }
    }

    /// <summary>
    /// Antennas has no initial list and stays null until it is set.
    /// </summary>
    public class RfidReaderStatus
    {
        public int ReaderId { get; set; }
        public bool IsOnline { get; set; }
        public List<RfidAntennaStatus> Antennas { get; set; }
    }

    public class RfidAntennaStatus
    {
        public int AntNo { get; set; }
        public bool IsOnline { get; set; }
    }
}
