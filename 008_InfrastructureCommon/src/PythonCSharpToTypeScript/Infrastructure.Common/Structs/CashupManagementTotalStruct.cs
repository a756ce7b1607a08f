/*
 * Gathers one user's cash-up totals for a management view: identifiers, date and time, decimal
 * sales, expense, payment and gratuity figures, a per-payment-type list, and a HasData flag. A
 * copy of the struct shares its lists with the original.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct CashupManagementTotalStruct
    {
        public int UserID { get; set; }
        public string Username { get; set; }
        public int CashupNumber { get; set; }
        /// <summary>
        /// Summary cash-up numbers appear twice, as display text here and as an ID list below; they
        /// are separate members and nothing here keeps them in step.
        /// </summary>
        public string SummaryCashupNumbersString { get; set; }
        public List<int> SummaryCashupNumberIDs { get; set; }
        public string Time { get; set; }
        public DateTime CashUpDate { get; set; }
        public decimal SalesInclPosting { get; set; }
        public decimal Expenses { get; set; }
        public decimal Returns { get; set; }
        public decimal Revenue { get; set; }
        public decimal PostedSales { get; set; }
        public decimal PostedExenses { get; set; }
        public decimal CashOnHand { get; set; }
        public List<CashupPaymentsList> Payments { get; set; }
        public decimal TotalPayments { get; set; }
        public decimal TotalRefunds { get; set; }
        public decimal PostedPayments { get; set; }
        public decimal Gratuities { get; set; }
        public decimal PostedGratuities { get; set; }
        public decimal PostedToAndFromOtherRevs { get; set; }
        public decimal Balance { get; set; }
        public decimal EmployeeCommissions { get; set; }
        public decimal FloatReceived { get; set; }
        public decimal ShortOver { get; set; }
        /// <summary>
        /// False in a default instance, where every number is also zero, so it can separate an
        /// empty record from one whose totals really are zero.
        /// </summary>
        public bool HasData { get; set; }
    }
}
