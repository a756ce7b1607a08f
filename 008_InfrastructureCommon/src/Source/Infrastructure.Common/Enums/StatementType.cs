namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Types of Statements
    /// </summary>
    public enum StatementType
    {
        All = 0,
        Custom = 1,
        Current = 2,
        // the statements' names: the standard statement is the date range (custom) one, the outstanding balances the current one
        Standard = Custom,
        WithOutstandingBalances = Current,
        // no number in the code: the next free ones
        GUEST = 3,
        Invoice = 4,
        // the self-service (pre check-in) document's electronic account statement (no number in the code: the next
        // free one)
        eAccount = 5,
    }
}
