/*
 * Totals for a set of transactions: decimal invoice, tax, payment, payout, change, gratuity and
 * discount amounts, a dictionary of payment amounts keyed by integer, and summarised levy
 * transactions; both collections start null.
 */
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct TranTotals
    {
        public decimal InvChg { get; set; }
        public decimal Inv { get; set; }
        public decimal InvTax { get; set; }
        public decimal InvPay { get; set; }
        public decimal InvPayOuts { get; set; }
        public decimal InvChange { get; set; }
        public decimal Gratuity { get; set; }
        public decimal Discount { get; set; }
        public Dictionary<int, decimal> PaymentsDictionary { get; set; }
        public List<SdhTransactionModel> SummarisedLevyList { get; set; }
    }
}
