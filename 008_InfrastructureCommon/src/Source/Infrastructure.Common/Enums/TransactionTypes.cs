namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Service related transaction types.
    /// </summary>
    public enum TransactionTypes
    {
        Income = 0,
        Expense = 1,
        OpenBalance = 2
    }
}
