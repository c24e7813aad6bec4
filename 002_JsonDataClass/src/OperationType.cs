/*
 * Lists document operations, each paired with a past-tense Description label that differs from the
 * member name; for example, New is shown as "Created". Values run from 0 (New) to 19
 * (DorvanixPost).
 */
using System.ComponentModel;

namespace JsonDataClass
{
    public enum OperationType
    {
        [Description("Created")]
        New,
        [Description("Edited")]
        Edit,
        [Description("Doc Cancelled")]
        CancelDoc,
        [Description("Line Cancelled")]
        CancelLine,
        [Description("Closed")]
        Close,
        [Description("Printed")]
        Print,
        [Description("Received")]
        Receive,
        [Description("Receive Cancelled")]
        CancelReceive,
        /// <summary>
        /// Putaway is the only member whose label matches its name.
        /// </summary>
        [Description("Putaway")]
        Putaway,
        [Description("Partial Received")]
        PartialReceive,
        [Description("Generated")]
        Generate,
        [Description("Partial Generated")]
        PartialGenerate,
        [Description("Delivery Order Issued")]
        IssueDO,
        [Description("Picking Cancelled")]
        CancelPicking,
        [Description("Picked")]
        PickSerial,
        [Description("Unpicked")]
        UnpickSerial,
        [Description("Order Issued")]
        IssueOrder,
        /// <summary>
        /// The Dorvanix members' labels drop that prefix, so DorvanixPost is shown only as
        /// "Posted".
        /// </summary>
        [Description("PGI Cancelled")]
        DorvanixCancelPGI,
        [Description("PGR Cancelled")]
        DorvanixCancelPGR,
        [Description("Posted")]
        DorvanixPost
    }
}
