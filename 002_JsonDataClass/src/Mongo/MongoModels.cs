using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace JsonDataClass.Mongo
{
    /// <summary>
    /// a_item_serial: one item serial of the store, keyed by Epc.
    /// </summary>
    public class SerialModel
    {
        [BsonId, BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }
        public string Epc { get; set; }
        public string ItemMasterCode { get; set; }
        public string ItemUomCode { get; set; }
        public string WarehouseCode { get; set; }
        public bool IsReceived { get; set; }
        public bool IsSold { get; set; }
        public DateTimeOffset? UpdatedDate { get; set; }
    }

    /// <summary>
    /// a_sold_serial: a serial sold in the store, waiting to be posted to the server.
    /// </summary>
    public class MarkSoldSerialModel
    {
        [BsonId, BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }
        public string Epc { get; set; }
        public string ItemMasterCode { get; set; }
        public string Remark { get; set; }
        public int Qty { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string PosId { get; set; }
    }

    /// <summary>
    /// a_anti_theft_log: one alarm record of a gate, waiting to be posted to the server.
    /// </summary>
    public class AntiTheftLogModel
    {
        [BsonId, BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }
        public string Epc { get; set; }
        public string StoreCode { get; set; }
        public string ReaderIdentifier { get; set; }
        public bool IsAlarmTriggered { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// a_rfid_reader: the settings of one reader model, kept by Model.
    /// </summary>
    public class ReaderModel
    {
        [BsonId, BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }
        public string Model { get; set; }
        public int BufferTime { get; set; }
        public string WarehouseCode { get; set; }
    }
}
