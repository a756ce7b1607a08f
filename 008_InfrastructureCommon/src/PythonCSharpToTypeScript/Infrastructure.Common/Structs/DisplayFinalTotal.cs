/*
 * Holds the final decimal totals of a cash-up: one figure per category, per-payment-type lists for
 * payments and refunds, the float received, the cash denomination, the short or over amount and a
 * grand total. Nothing here computes or checks these figures, so GrandTotal and ShortOver hold
 * whatever the caller assigns. Both lists start null.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public partial struct DisplayFinalTotal
    {
        public decimal TotalSales { get; set; }
        public decimal TotalExpense { get; set; }
        public decimal TotalRevenue { get; set; }
        public decimal TotalPostedSales { get; set; }
        public decimal TotalPostedExpenses { get; set; }
        public List<CashupFinalTotalPaymentAndExpensesModel> TotalPayments { get; set; }
        public List<CashupFinalTotalPaymentAndExpensesModel> TotalRefunds { get; set; }
        public decimal TotalPostedPayments { get; set; }
        public decimal TotalGratuities { get; set; }
        public decimal TotalPostedGratuities { get; set; }
        public decimal TotalEmployeeCommissions { get; set; }
        public decimal TotalBalance { get; set; }
        public decimal FloatReceived { get; set; }
        public decimal TotalReturns { get; set; }
        public decimal TotalPostedReturns { get; set; }
        public decimal CashDenomination { get; set; }
        public decimal ShortOver { get; set; }
        public decimal GrandTotal { get; set; }
    }
}
