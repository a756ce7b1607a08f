/*
 * Two value types for invoice searches: SearchInvoicesStruct describes one found invoice, and
 * Criteria holds the filters, namely IDs, names, a date range and flags for the date filters.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct SearchInvoicesStruct
    {
        public int InvoiceID { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// This defaults to DateTime.MinValue when never assigned, and IsCancelled is kept as a
        /// separate flag.
        /// </summary>
        public DateTime CancelledDate { get; set; }
        public string Comments { get; set; }
        public string InvoiceTo { get; set; }
        public string User { get; set; }
        public bool IsCancelled { get; set; }
        public int ReservationID { get; set; }
        public bool ESDPrinted { get; set; }
        public bool ESDRequireAuthenticationCode { get; set; }
        public bool ESDHasNoLineItems { get; set; }
    }

    public struct Criteria
    {
        public int mInvoiceID { get; set; }
        public int mReservationID { get; set; }
        public int mAccountID { get; set; }
        public string mFirstName { get; set; }
        public string mLastName { get; set; }
        /// <summary>
        /// mOnDate, mOnCreated, mOnCancelled and mOnInvoiced are independent bools, so the struct
        /// alone does not stop several being set at once.
        /// </summary>
        public bool mOnDate { get; set; }
        public DateTime mFromDate { get; set; }
        public DateTime mToDate { get; set; }
        public bool mOnCreated { get; set; }
        public bool mOnCancelled { get; set; }
        public bool mOnInvoiced { get; set; }
    }
}
