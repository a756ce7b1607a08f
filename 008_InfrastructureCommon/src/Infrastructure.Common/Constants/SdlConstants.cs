namespace Infrastructure.Common.Constants
{
    /// <summary>
    /// SQL fragments shared by the transaction loaders
    /// </summary>
    public static class SdlConstants
    {
        /// <summary>
        /// The order in which transactions are listed: by effective date, then in the order they were captured
        /// </summary>
        public const string TRANSACTIONSSQLORDERCLAUSE = "ORDER BY SdTransactions.DateEffective, SdTransactions.TransactionID";
    }
}
