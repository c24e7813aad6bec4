/*
 * Three TPO in-house kinds, Full, Partial and Loose, each with a Description code.
 */
using System.ComponentModel;

namespace JsonDataClass.APSFennodex
{
    public enum TPOInHouseAdjustmentType
    {
        [Description("TPO IHF")]
        InHouse_Full,
        [Description("TPO IHP")]
        InHouse_Partial,
        [Description("TPO IHL")]
        InHouse_Loose
    }
}
