/*
 * Holds one bank transaction for a client: amount, reference, cardholder contact details and card
 * number. Saved is a plain flag that starts false.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineBankTransactionModel
    {
        public int TransactionID { get; set; }
        public int ClientID { get; set; }
        public DateTime DateCreated { get; set; }
        public decimal Amount { get; set; }
        public string Reference { get; set; }
        public string HolderCell { get; set; }
        public string HolderEmail { get; set; }
        public string CardNumber { get; set; }
        public bool Saved { get; set; }
    }
}
