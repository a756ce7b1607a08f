/*
 * Value type for one bank transaction with its date, quantity, amount, contact and account. The
 * description property is spelled Desctioption, so any code that binds it by name must use that
 * spelling.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct BankTransaction
    {
        public int BankTransactionID { get; set; }
        public string Desctioption { get; set; }
        public DateTime TransactionDate { get; set; }
        public int Quantity { get; set; }
        public decimal Amount { get; set; }
        public int ContactID { get; set; }
        public string ContactName { get; set; }
        public int AccountID { get; set; }
    }
}
