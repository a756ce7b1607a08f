/*
 * Defines an invoice with its buyer, ESD, cancellation and linked-record fields, and a struct that
 * pairs a save error message with the invoice.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A struct, so it is copied on assignment, and each copy refers to the same Invoice object; a
    /// default instance has both members null.
    /// </summary>
    public struct InvoiceSaveResponseStruct
    {
        public string ErrorMessage { get; set; }
        public SdhInvoiceModel Invoice { get; set; }
    }
    public class SdhInvoiceModel
    {
        public SdhInvoiceModel() { }
        /// <summary>
        /// Sets VenueID only; the other properties still get their initialisers, which run before
        /// the body of either constructor.
        /// </summary>
        public SdhInvoiceModel(int pVenueID)
        {
            VenueID = pVenueID;
        }

        public int InvoiceID { get; set; } = -1;
        public int VenueID { get; set; }
        public int ReservationID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public int AccountID { get; set; } = -1;
        public int ConfResID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public int PrintCount { get; set; }
        public string Comments { get; set; } = string.Empty;
        /// <summary>
        /// IssueDate and DateCreated are each taken from Methods.GetCurrentDate at construction.
        /// </summary>
        public DateTime IssueDate { get; set; } = Methods.GetCurrentDate();
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();

        /// <summary>
        /// The ESD and buyer text fields start empty, not null, while the buyer code integers start
        /// at -1.
        /// </summary>
        public string ESDVerificationCode { get; set; } = string.Empty;
        public string FiscalCode { get; set; } = string.Empty;
        public bool ESDPrinted { get; set; }
        public string ESDInvoiceCode { get; set; } = string.Empty;
        public string ESDInvoiceNumber { get; set; } = string.Empty;
        public string ESDInvoiceDate { get; set; } = string.Empty;
        public string ESDInvoiceID { get; set; } = string.Empty;
        public string BuyerLPONumber { get; set; } = string.Empty;
        public string BuyerTPIN { get; set; } = string.Empty;
        public string BuyerRegName { get; set; } = string.Empty;
        public string BuyerTaxAccName { get; set; } = string.Empty;
        public string BuyerAddress { get; set; } = string.Empty;
        public int BuyerTPINSource { get; set; } = -1;
        public int BuyerType { get; set; } = -1;
        public int BuyerInvoiceType { get; set; } = -1;
        public string BuyerProjectName { get; set; } = string.Empty;
        public string BuyerCertificateNumber { get; set; } = string.Empty;
        /// <summary>
        /// The only boolean in this class that defaults to true.
        /// </summary>
        public bool UseGroupPax { get; set; } = true;
        public string ESDErrorMessage { get; set; } = string.Empty;
        public bool ESDRequireAuthenticationCode { get; set; }
        public bool ESDHasNoLineItems { get; set; }
        /// <summary>
        /// The four lists are not created here and stay null until assigned.
        /// </summary>
        public List<int> TransIDs { get; set; }
        public List<InvoiceList> Invoices { get; set; }
        public List<SdhCreditNoteModel> CreditNotes { get; set; }
        public List<SdhTransactionModel> Transactions { get; set; }
        /// <summary>
        /// Filled with the construction time even on an invoice that is not cancelled, so this date
        /// alone does not show a cancellation; IsCancelled carries that.
        /// </summary>
        public DateTime CancelDate { get; set; } = Methods.GetCurrentDate();
        public string CancelReason { get; set; } = string.Empty;
        public int CancelByUserID { get; set; } = -1;
        public bool IsCancelled { get; set; }
        public bool Saved { get; set; }
    }
}
