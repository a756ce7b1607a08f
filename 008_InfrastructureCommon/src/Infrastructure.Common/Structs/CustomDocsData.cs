using System;
using System.Linq;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct CustomDocsData
    {
        /// <summary>
        /// Document data from ReadSdhHtmlDoc
        /// </summary>
        public int HTMLDocID { get; set; }
        public HTMLDocType HTMLDocType { get; set; }
        /// <summary>
        /// 2414
        /// </summary>
        public InvoiceType InvoiceType { get; set; }
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public bool UseGroupPax { get; set; }
        public bool Email { get; set; }
        public int InvoiceID { get; set; }
        public int TranID { get; set; }
        public StatementType StatementType  { get; set; }
        public DateTime EndDate { get; set; }
        public bool StatementFromRes { get; set; }
        public string CustomTranIDs { get; set; }
        public DateTime StartDate { get; set; }
        public int ActiveUserID { get; set; }
        public Guid CustomDocGUIDno { get; set; }
        public string OrderNumber { get; set; }

        /// <summary>
        /// Allowing for quotes in Email
        /// </summary>
        public int QuoteID { get; set; }

        /// <summary>
        /// Used for gift vouchers
        /// </summary>
        public string DocumentText { get; set; }
        /// <summary>
        /// Used for credit notes
        /// </summary>
        public int? CreditNoteID { get; set; }
    }
}
