namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The possible Tranaction Statuses that are available
    /// </summary>
    public enum TransactionStatus
    {
        Active = 0,
        InActive = 1,
        Reversed = 2,
        OnCreditNote = 3,
        Transferred = 4,
        // the names SdhTransaction.CheckTransactionQuery gives them: the active ones, the cancelled (reversed) ones,
        // the active ones on a credit note, the moved (transferred) ones
        ACTIVE = Active,
        CANCELLED = Reversed,
        INCLUDES_CREDITNOTES = OnCreditNote,
        MOVED = Transferred,
        // the cancelled ones not transferred (no number in the code: the next free one)
        CANCELLEDCURRENT = 5,
    }
}
