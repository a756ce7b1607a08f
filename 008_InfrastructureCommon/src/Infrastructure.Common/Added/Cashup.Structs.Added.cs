namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The cashup slip's totals as the new cashup report prints them: each text holds its amounts right-aligned,
    /// one after the other
    /// </summary>
    public partial struct DisplayFinalTotal
    {
        public decimal SDHRevenue { get; set; }
        public string Float { get; set; }
        public string ClosedToAccount { get; set; }
        public string ClosedToReservation { get; set; }
        public string CashDenominations { get; set; }
        public string ExpenseTotal { get; set; }
        public string StaffValue { get; set; }
        public string TerminalPrinted { get; set; }
        public string TransGrandTotal { get; set; }
        public string TransGrandTotalForeignCurr { get; set; }
        public string TransCashUpGrandTotal { get; set; }
        public string TransCashUpGrandTotal1 { get; set; }
        public string TransCashUpGrandTotalForeignCurr { get; set; }
        public string TransForeignCurrGrandTotal { get; set; }
    }

    public partial struct CashupContentRevenueModel
    {
        /// <summary>
        /// The revenue line's kind (e.g. "Dept 1 Revenue", "Communication Revenue") and its total
        /// </summary>
        public string TypeDesc { get; set; }
        public decimal TotalAmount { get; set; }
    }

    public partial struct CashupFinalTotalPaymentAndExpensesModel
    {
        /// <summary>
        /// The kind of the total (e.g. "Dept 1 Payments", "Dept 1 Refunds")
        /// </summary>
        public string Type { get; set; }
    }

    public partial struct TransCashupItem
    {
        /// <summary>
        /// The cashup line's kind (CashUpMessages: Make Change, Offer Cash…) and where it comes from (Supplier, Over, Short…)
        /// </summary>
        public string Type { get; set; }
        public string Source { get; set; }
    }

    public partial struct CashupReportDataPosting
    {
        /// <summary>
        /// Report the cashups together; archive and e-mail the printed report
        /// </summary>
        public bool Consolidated { get; set; }
        public bool Archive { get; set; }
        public bool Email { get; set; }
    }
}
