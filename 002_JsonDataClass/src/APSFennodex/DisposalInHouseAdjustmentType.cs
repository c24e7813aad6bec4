/*
 * Three in-house disposal kinds, Full, Partial and Loose, each carrying a short Description code.
 */
using System.ComponentModel;

namespace JsonDataClass.APSFennodex
{
    public enum DisposalInHouseAdjustmentType
    {
        [Description("DISP IHF")]
        InHouse_Full,
        [Description("DISP IHP")]
        InHouse_Partial,
        [Description("DISP IHL")]
        InHouse_Loose
    }
}
