/*
 * Holds the login, store, server, update and sync settings that MongoDB stores as one document. A
 * first start fills it with the defaults below.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace IxnoTec.Models
{
    /// <summary>
    /// The settings document in MongoDB a_app_settings. A first start stores new AppSettings().
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Maps Id onto the document's _id field.
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string Token { get; set; } = "";
        /// <summary>
        /// MongoDB stores dates as UTC; this option turns them back into local time when the
        /// document is read.
        /// </summary>
        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime ValidTill { get; set; }
        public string StoreCode { get; set; } = "";
        public string ServerHost { get; set; } = "";
        public int ServerPort { get; set; }
        public bool EnableLocalSync { get; set; }
        public bool AutoLogin { get; set; }
        public bool EnableAutoMarkSold { get; set; }
        public string Version { get; set; } = "";
        public string ApiVersion { get; set; } = "";
        public string UpdateUrl { get; set; } = "";
        public string ApiUpdateUrl { get; set; } = "";
        [BsonDateTimeOptions(Kind = DateTimeKind.Local)]
        public DateTime? LastSync { get; set; }
        /// <summary>Seconds between two sync passes.</summary>
        public int SyncInterval { get; set; } = 300;
        /// <summary>
        /// Defaults to 500 and is the same kind of value as JsonSerialSoldInfoPost.BatchSize.
        /// </summary>
        public int BatchSize { get; set; } = 500;
        public bool AlwaysFullSync { get; set; }
    }
}
