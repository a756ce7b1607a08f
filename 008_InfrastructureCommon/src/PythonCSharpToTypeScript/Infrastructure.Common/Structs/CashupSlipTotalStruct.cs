/*
 * Carries one cash-up's totals for a slip. Most amounts are held as strings, so any arithmetic has
 * to be done before they are stored here. Payments and refunds stay as separate lists of
 * CashupPaymentsList items.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct CashupSlipTotalStruct
    {
        public int CashupNumberID { get; set; }
        public string Sales { get; set; }
        public string Posting { get; set; }
        public string Returns { get; set; }
        public string Expenses { get; set; }
        public string Revenue { get; set; }
        public List<CashupPaymentsList> Payments { get; set; }
        public List<CashupPaymentsList> Refunds { get; set; }
        public string Grautities { get; set; }
        public string Balance { get; set; }
        public string EmployeeCommissions { get; set; }
        public string floatReceived { get; set; }
        public string cashupTotal { get; set; }
        public string Over { get; set; }
        public string PostedExpenses { get; set; }
        public string CashOnHand { get; set; }
        public string TotalPayments { get; set; }
        public string TotalRefunds { get; set; }
        public string PostedPayments { get; set; }
        public string GratuitiesPosted { get; set; }
        public string PostedRevenue { get; set; }
        public string ReturnsPosted { get; set; }
        /// <summary>
        /// False by default, so an unfilled slip can be told apart from one whose amounts are zero.
        /// </summary>
        public bool HasData { get; set; }
    }
}
