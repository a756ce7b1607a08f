/*
 * Holds a credit note against an invoice; its IDs start at -1, DateCreated at the construction
 * time, and the linked transaction and invoice models at null until assigned.
 */
using Infrastructure.Common.Utilities;
using System;

namespace Infrastructure.Common.Models
{
    public class SdhCreditNoteModel
    {
        public int CreditNoteID { get; set; } = -1;
        public int InvoiceID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();
        public string Comments { get; set; }= string.Empty;
        public SdhTransactionModel mTrans { get; set; }
        public SdhInvoiceModel mInvoice { get; set; }
        public bool Saved { get;  set; }
    }
}
