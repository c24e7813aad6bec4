/*
 * Three sales-return disposal kinds, Full, Partial and Loose, each carrying a short Description
 * code.
 */
using System.ComponentModel;

namespace JsonDataClass.APSFennodex
{
    public enum DisposalSalesReturnAdjustmentType
    {
        [Description("DISP SRF")]
        SalesReturn_Full,
        [Description("DISP SRP")]
        SalesReturn_Partial,
        [Description("DISP SRL")]
        SalesReturn_Loose
    }
}
