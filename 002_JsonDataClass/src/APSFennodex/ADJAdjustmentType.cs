/*
 * Six adjustment kinds, three ADJI and three ADJO, each with a Description string that code can
 * read through reflection as its short code.
 */
using System.ComponentModel;

namespace JsonDataClass.APSFennodex
{
    public enum ADJAdjustmentType
    {
        [Description("ADJI IHF")]
        ADJI_InHouse_Full,
        [Description("ADJI IHP")]
        ADJI_InHouse_Partial,
        [Description("ADJI IHL")]
        ADJI_InHouse_Loose,
        [Description("ADJO IHF")]
        ADJO_InHouse_Full,
        [Description("ADJO IHP")]
        ADJO_InHouse_Partial,
        [Description("ADJO IHL")]
        ADJO_InHouse_Loose
    }
}
