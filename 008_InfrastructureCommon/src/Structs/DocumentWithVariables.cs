/*
 * Names a document to build and the ids, enums and options it needs: reservation, contact,
 * account, invoice, user, and the document, invoice and statement types.
 */
using System;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct DocumentWithVariables
    {
        public int HTMLDocID { get; set; }
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public int InvoiceID { get; set; }
        public int ActiveUserID { get; set; }
        public HTMLDocType HTMLDocType { get; set; }
        public InvoiceType InvoiceType { get; set; }

        public bool UseGroupPax { get; set; }
        public bool Email { get; set; }
        public int TranID { get; set; }

        /// <summary>
        /// StatementType and EndDate default to the enum's 0 value and DateTime.MinValue when
        /// unset.
        /// </summary>
        public StatementType StatementType { get; set; }
        public DateTime EndDate { get; set; }
    }
}
