/*
 * An invoice for a reservation, contact, account, venue and channel, with its amount, tax,
 * recipient text, cancellation details and transactions.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineInvoiceModel
    {
        public int InvoiceID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public int Cancel_UserID { get; set; } = -1;
        public int Row_ReservationID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public int AccountID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public DateTime DateCreated { get; set; } = System.DateTime.Now;
        /// <summary>
        /// Cancel_Date starts at the construction time even when nothing is cancelled, so the date
        /// alone does not show whether a cancellation happened.
        /// </summary>
        public DateTime Cancel_Date { get; set; } = System.DateTime.Now;
        public string Cancel_Reason { get; set; } = string.Empty;
        /// <summary>
        /// Transactions has no initialiser and stays null until a list is assigned.
        /// </summary>
        public List<OnlineTransactionModel> Transactions { get; set; }
        public decimal Amount { get; set; }
        public decimal Tax { get; set; }
        public string InvoiceTo { get; set; } = string.Empty;

        public bool Saved { get; set; }
    }
}
