/*
 * Three TPO sales-return kinds, Full, Partial and Loose, each with a Description code.
 */
using System.ComponentModel;

namespace JsonDataClass.APSFennodex
{
    public enum TPOSalesReturnAdjustmentType
    {
        [Description("TPO SRF")]
        SalesReturn_Full,
        [Description("TPO SRP")]
        SalesReturn_Partial,
        [Description("TPO SRL")]
        SalesReturn_Loose
    }
}
