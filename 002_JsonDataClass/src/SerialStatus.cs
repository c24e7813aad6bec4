/*
 * Lists serial statuses, each with a readable Description label, such as "Missing in Transit" for
 * MissingTransit. Values run from 0 (NotActive) to 8 (MissingStockTake).
 */
using System.ComponentModel;
using System.Linq;

namespace JsonDataClass
{
    public enum SerialStatus
    {
        [Description("Not Active")]
        NotActive,
        [Description("Not Received")]
        NotReceived,
        [Description("Received")]
        Received,
        [Description("Picked")]
        Picked,
        [Description("In Transit")]
        InTransit,
        [Description("Missing in Transit")]
        MissingTransit,
        [Description("Issued")]
        Issued,
        [Description("Mark Sold")]
        MarkSold,
        [Description("Missing from Stock Take")]
        MissingStockTake
    }
}
