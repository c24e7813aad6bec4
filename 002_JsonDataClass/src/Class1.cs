/*
 * Plain data classes, spread over several namespaces, that carry request and response payloads as
 * JSON-friendly properties with no behaviour of their own. Some constructors create their lists up
 * front, so a new instance starts with empty collections instead of null. The only logic is in
 * JsonDoc, whose three public helpers all route through GetDescription to turn BinType values into
 * their Description text by reflection. No state is shared and no call order is required.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;


namespace JsonDataClass
{
    public class childSerial
    {
        public string Serial { get; set; }
        public string EpcNo { get; set; }
    }

    public class JsonVersionResponse
    {
        public bool Success { get; set; }
        public string ApkUrl { get; set; }
        public string MWUrl { get; set; }
        public string ApiUrl { get; set; }
        public string ApkVersion { get; set; }
        public string MWVersion { get; set; }
        public string ApiVersion { get; set; }
    }

    public class JsonBatchResponseOrder
    {
        public string OrderNo { get; set; }
        public bool IsComplete { get; set; }
    }

    
}


namespace JsonDataClass.Pelvilix
{
    class DiscrepancyCronModel
    {

    }

    public class IntegrationDiscrepancyFormat
    {
        public string DocId { get; set; }
        public string DocNo { get; set; }
        public string DocType { get; set; }
        public int WarehouseId { get; set; }
        public string Warehouse { get; set; }
        public string SKU { get; set; }
        public int OrderQty { get; set; }
        public int ReceivedQty { get; set; }
        public int PostedQty { get; set; }
    }

    public class PelvilixJsonStockCount
    {
        /// <summary>
        /// A new instance starts with an empty list, so callers can add count types straight away,
        /// although the setter can still replace it with null.
        /// </summary>
        public PelvilixJsonStockCount()
        {
            StockCountTypeList = new List<PelvilixJsonStockCountType>();
        }

        public List<PelvilixJsonStockCountType> StockCountTypeList { get; set; }
    }

    public class PelvilixJsonStockCountType
    {
        public int Attempt { get; set; }
        public bool WholeWarehouse { get; set; }
        /// <summary>
        /// None of these filter lists is initialised, so each stays null until assigned and readers
        /// must check for null before iterating.
        /// </summary>
        public List<int> ZoneIds { get; set; }
        public List<int> BinIds { get; set; }
        public List<int> ItemGroupIds { get; set; }
        public List<int> SubGroupIds { get; set; }
        public List<int> SubGroup2Ids { get; set; }
        public List<int> ItemMasterIds { get; set; }
        public List<int> ItemBrandIds { get; set; }
        public List<string> VirtualZones { get; set; }
    }
}


namespace JsonDataClass.Dorvanix.SAP
{
    public class DorvanixZoneMovementDetailJson
    {
        public DorvanixZoneMovementDetailJson()
        {
            // Creates the list here, so a new container can take movements without a null check.
            MovementDetails = new List<DorvanixZoneMovementJson>();
        }

        public List<DorvanixZoneMovementJson> MovementDetails { get; set; }
    }

    public class DorvanixZoneMovementJson
    {
        public DorvanixZoneMovementJson()
        {
            Details = new List<DorvanixZoneMovementItemDetailJson>();
        }

        public string OperatingSite { get; set; }
        public string FromZone { get; set; }
        public string ToZone { get; set; }
        /// <summary>
        /// A DateTime cannot be null, so an unset posting date reads as DateTime.MinValue rather
        /// than as missing.
        /// </summary>
        public DateTime PostingDate { get; set; }
        public List<DorvanixZoneMovementItemDetailJson> Details { get; set; }
    }
    public class DorvanixZoneMovementItemDetailJson
    {
        public string Sku { get; set; }
        public int Qty { get; set; }
    }
}

namespace JsonDataClass.PRILENOR
{
    public class JsonDoc
    {
        /// <summary>
        /// Each member carries the text that GetDescription returns for it; a member added without
        /// a Description would be reported by its name.
        /// </summary>
        public enum BinType
        {
            [Description("Ground bin type")]
            Ground = 0,
            [Description("Rack bin type")]
            Rack = 1,
        }

        /// <summary>
        /// Enum.GetValues returns members in ascending numeric order, so the result is "Ground bin
        /// type" then "Rack bin type".
        /// </summary>
        public static List<string> GetBinTypes()
        {
            var result = new List<string>();
            foreach (var item in Enum.GetValues(typeof(BinType)))
            {
                result.Add(JsonDoc.GetDescription((Enum)item));
            }

            return result;
        }

        public static string GetGroundBinType()
        {
            return JsonDoc.GetDescription(BinType.Ground);
        }

        public static string GetRackBinType()
        {
            return JsonDoc.GetDescription(BinType.Rack);
        }


        public static string GetDescription(Enum value)
        {
            // GetField finds a field only for a named member; for an undefined value such as
            // (BinType)5, ToString gives "5", GetField returns null, and the method returns "5".
            var info = value.GetType().GetField(value.ToString());
            if (info != null)
            {
                var da = (DescriptionAttribute)Attribute.GetCustomAttribute(info,
                    typeof(DescriptionAttribute));
                // A named member with no Description attribute falls back to its name, so the
                // result is never null.
                return da?.Description ?? value.ToString();
            }

            else
                return value.ToString();
        }
    }

    public class JsonPetabytesResponse
    {
        /// <summary>
        /// The property names are lower case, and serializers that keep property names write them
        /// in this exact case.
        /// </summary>
        public bool success { get; set; }
        public string message { get; set; }
        public List<string> identifier { get; set; }
        /// <summary>
        /// Unlike the HHT request and response classes, this class has no constructor, so
        /// identifier and errors stay null until set.
        /// </summary>
        public List<Errors> errors { get; set; }
    }

    public class Errors
    {
        public string RefNo { get; set; }
        public string Serial { get; set; }
        public string error { get; set; }
    }
}

namespace JsonDataClass.HHT
{
    public class JsonStockCountProgressRequest
    {
        public JsonStockCountProgressRequest()
        {
            // ScannedEpcDetails starts empty, so EPC values can be appended without a null check.
            ScannedEpcDetails = new List<ulong>();
        }

        public int WarehouseId { get; set; }
        public long StockCountId { get; set; }
        public ulong ItemMasterId { get; set; }
        public ulong BinId { get; set; }
        public ulong ParentSerialId { get; set; }
        public List<ulong> ScannedEpcDetails { get; set; }
    }

    public class JsonLocationResponse
    {
        public JsonLocationResponse()
        {
            // Locations starts as an empty list, so a response with no matches still has a list to
            // iterate.
            Locations = new List<JsonLocation>();
        }
        public bool Success { get; set; }
        /// <summary>
        /// Until set, StatusCode holds 0, which is not one of the named HttpStatusCode values.
        /// </summary>
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string Message { get; set; }
        public List<JsonLocation> Locations { get; set; }
    }
}

namespace JsonDataClass
{
    /// <summary>
    /// Values start at 1, so an unset field of this type holds 0 and matches no member.
    /// </summary>
    public enum NewStockCountType
    {
        FullWarehouse = 1,
        RecentMovement = 2,
        HighValueItem = 3,
        SecurityEvent = 4,
        Custom = 5
    }

    /// <summary>
    /// As with NewStockCountType, 0 is left unused, so the default value names no member.
    /// </summary>
    public enum StockCountBroughForwardType
    {
        Both = 1,
        Rfid = 2,
        NonRfid = 3
    }
}
