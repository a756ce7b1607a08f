/*
 * One uninvoiced debtor transaction, with four description/flag pairs (product, payment, levy,
 * comment) and a Selected flag; the struct does not enforce that only one Is flag is set or that
 * it matches its description.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct DebtorUninvoicedTransactions
    {
        public int TransactionID { get; set; }
        public DateTime DateEffective { get; set; }
        public string ProductDesc { get; set; }
        public bool IsProduct { get; set; }
        public string PaymentDesc { get; set; }
        public bool IsPayment { get; set; }
        public string LevyDesc { get; set; }
        public bool IsLevy { get; set; }
        public string Comments { get; set; }
        public bool IsComment { get; set; }
        public decimal Amount { get; set; }
        public bool Selected { get; set; }
    }
}
