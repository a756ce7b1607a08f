/*
 * Describes an HTML document template and which documents it serves, chosen by a row of boolean
 * flags for ordinary and conference documents, with the account and product types it applies to.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhHTMLDocModel
    {
        public int HTMLDocID { get; set; } = -1;
        /// <summary>
        /// Text fields start as empty strings, not null.
        /// </summary>
        public string Name { get; set; } = "";
        public string Subject { get; set; } = "";
        public string HTMLBody { get; set; } = "";
        public string HTMLText { get; set; } = "";
        public bool WebOnly { get; set; }
        public bool PurchaseOrder { get; set; }
        public bool Invoice { get; set; }
        public bool Proforma { get; set; }
        public bool Deposit { get; set; }
        public bool Quote { get; set; }
        public bool Waitlist { get; set; }
        /// <summary>
        /// IsActive is the only flag here that starts true; every other flag starts false.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public bool AutomateDepositInvoice { get; set; }
        public bool GuestStatement { get; set; }
        public bool CompanyStatement { get; set; }
        public bool PaymentReceipt { get; set; }
        public bool DisplayHTMLInBody { get; set; }
        public bool InvoiceCasual { get; set; }
        public bool InvoiceDebtors { get; set; }
        public bool ProformaDebtors { get; set; }
        public bool AttachPDF { get; set; }
        /// <summary>
        /// Without an assignment this holds the enum's zero value.
        /// </summary>
        public AppliesToAccTypeEnum AppliesToAccType { get; set; }
        public bool IsBundle { get; set; }
        public bool Saved { get; set; }
        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public List<int> AppliesToProductTypeIDs { get; set; } = new List<int>();
        public List<PDFHTMLDoc> BundleIDs { get; set; } = new List<PDFHTMLDoc>();
        /// <summary>
        /// Likewise holds the enum's zero value until assigned.
        /// </summary>
        public HTMLDocAppType AppType { get; set; }
        /// <summary>
        /// The Conf-prefixed flags form a second set beside the plain ones, and each defaults to
        /// false.
        /// </summary>
        public bool ConfInvoice { get; set; }
        public bool ConfProforma { get; set; }
        public bool ConfDeposit { get; set; }
        public bool ConfQuote { get; set; }
        public bool ConfWaitlist { get; set; }
        public bool ConfInvoiceDebtors { get; set; }
        public bool ConfProformaDebtors { get; set; }
        public bool ConfCompanyStatement { get; set; }
        public bool ConfGuestStatement { get; set; }
        public bool ConfPaymentReceipt { get; set; }
        public bool ConfFunctionSheet { get; set; }
        public bool CreditNote { get; set; }
        public bool ConfCreditNote { get; set; }
        public bool CreditNoteGRV { get; set; }
        /// <summary>
        /// Starts as an empty string.
        /// </summary>
        public string WhatsAppUrl { get; set; } = "";
    }
 }
