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
        Transferred = 4
    }
}
