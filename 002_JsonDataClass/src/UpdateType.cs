/*
 * Update kinds with EnumMember names, which StringEnumConverter uses when writing and reading JSON
 * strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JsonDataClass
{
    public enum UpdateType
    {
        [EnumMember(Value = "Update")]
        [JsonConverter(typeof(StringEnumConverter))]
        Update,
        [EnumMember(Value = "Cancel")]
        [JsonConverter(typeof(StringEnumConverter))]
        Cancel,
        [EnumMember(Value = "Close")]
        [JsonConverter(typeof(StringEnumConverter))]
        Close,
        /// <summary>
        /// Posting is written as "Unknown", and "Unknown" reads back as Posting; Deactivate and
        /// Reactivate use their own names.
        /// </summary>
        [EnumMember(Value = "Unknown")]
        [JsonConverter(typeof(StringEnumConverter))]
        Posting,
        Deactivate,
        Reactivate
    }
}
