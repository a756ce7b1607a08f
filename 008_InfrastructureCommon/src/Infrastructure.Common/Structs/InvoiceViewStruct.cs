/*
 * A class despite its name, so instances are shared by reference. It describes one invoice for
 * display: amounts, credit note, write-off and allocation totals, a balance and three ESD flags.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public class InvoiceViewStruct
    {
        public int InvoiceID { get; set; }

        public string IssueDate { get; set; }

        public string Comments { get; set; }

        public string InvoiceTo { get; set; }

        public decimal Amount { get; set; }

        public bool IsCancelled { get; set; }

        public decimal CreditNote { get; set; }

        public decimal WriteOff { get; set; }

        public decimal Allocations { get; set; }

        /// <summary>
        /// Balance is stored, not computed, so nothing here keeps it equal to Amount less the
        /// credit notes, write-offs and allocations.
        /// </summary>
        public decimal Balance { get; set; }

        public bool ESDPrinted { get; set; }

        public bool ESDRequireAuthenticationCode { get; set; }

        public bool ESDHasNoLineItems { get; set; }

        public DateTime DateCreated { get; set; }
    }
}
