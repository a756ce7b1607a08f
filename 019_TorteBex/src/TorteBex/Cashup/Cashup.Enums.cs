namespace TorteBex.Cashup
{
    // which transactions a cash-up summary section reads (CashupSummary.getSummaryReportNewDataTable)
    public enum summaryReportTransType
    {
        Charges,
        Levies,
        Expenses,
        Gratuities,
        Payments,
        Reversed
    }

    // the filter a cash-up summary section adds to its transactions (CashupSummary.getTransactionFilter)
    public enum transFilter
    {
        All,
        ChargesNotPosted,
        PostedToAccount,
        PostedToReservation,
        POS,
        Reservations,
        Conference,
        Accounts
    }

    // active transactions, reversed ones, or both (CashupSummary/CashupDetailed/CashupConsolidated.getNewCashupString); All and Both are the same selection
    public enum TranType
    {
        All,
        Active,
        Reversals,
        Both = All
    }
}
