namespace BelraBex
{
    /// <summary>
    /// One line of the debtors-based-on-transactions report (SdhDebtors.DebtorsBasedOnTransactions.GetReportData):
    /// an account (AccountID, the others -1) or a guest on a reservation (ReservationID and ContactID, AccountID -1),
    /// with its charges, expenses, refunds and payments up to the report date.
    /// </summary>
    public class DebtorsBasedOnTransactionsItem
    {
        public int AccountID { get; set; } = -1;
        public int ReservationID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public string Name { get; set; } = "";
        public decimal Charges { get; set; }
        public decimal Expenses { get; set; }
        public decimal Refunds { get; set; }
        public decimal Payments { get; set; }
    }
}
