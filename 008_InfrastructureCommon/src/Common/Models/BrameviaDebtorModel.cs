/*
 * Gathers a debtor account's transaction lists and four reservation summaries, each summary a
 * Function that holds a description, a function kind, a count and an amount.
 */
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhDebtorModel
    {
        public int AccountID { get; set; } = -1;
        public int ReservationID { get; set; } = -1;
        /// <summary>
        /// None of these lists is created here, so each stays null until filled.
        /// </summary>
        public List<DebtorTrans> InvoiceRefunds { get; set; }
        public List<DebtorTrans> PaymentAllocations { get; set; }
        public List<DebtorTrans> PaymentRefunds { get; set; }
        public List<ResTrans> DepositTrans { get; set; }
        public List<DebtorInvoice> DebtorInvoices { get; set; }
        public List<DebtorTrans> DebtorPayments { get; set; }
        public List<DebtorTrans> DebtorTransactions { get; set; }
        public List<DebtorTrans> DebtorExpenses { get; set; }
        public List<DebtorCommTrans> DebtorCommisionsPaid { get; set; }

        public Function InhouseRes { get; set; }
        public Function ProvisionalRes { get; set; }
        public Function ConfirmedRes { get; set; }
        public Function mctiveoutRes { get; set; }
    }

    /// <summary>
    /// Summary for one group of reservations; mDescription starts as an empty string and mCount and
    /// mAmount at 0.
    /// </summary>
    public class Function
    {
        public string mDescription { get; set; } = "";
        public Enums.functions mFunction { get; set; }
        public int mCount { get; set; }
        public decimal mAmount { get; set; }
    }
}
