/*
 * Gives the shape of the login reply: a Success flag and a message, plus an AuthHeader with a
 * token, its expiry, the warehouse, the auto-mark-sold switch and version and link fields.
 */
namespace JsonDataClass
{
    public class JsonAuthResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public JsonAuthHeader AuthHeader { get; set; }
    }

    public class JsonAuthHeader
    {
        public string Token { get; set; }
        public DateTime ValidTill { get; set; }
        public string Warehouse { get; set; }
        public bool EnableAutoMarkSold { get; set; }
        public string MWVersion { get; set; }
        public string ApiVersion { get; set; }
        public string MWLink { get; set; }
        public string ApiLink { get; set; }
    }
}

namespace JsonDataClass.HHT
{
    /// <summary>
    /// Has no members, so it serialises as an empty object.
    /// </summary>
    public class JsonLocation
    {
    }
}
