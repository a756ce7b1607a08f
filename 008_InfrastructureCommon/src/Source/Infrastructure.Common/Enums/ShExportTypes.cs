namespace Infrastructure.Common.Enums
{
    public enum ShExportTypes
    {
        /// <summary>
        /// Debit Entries
        /// </summary>
        Creditors = 1,
        /// <summary>
        /// Cash Deposits
        /// </summary>
        Debtors = 2,
        /// <summary>
        /// Sales And Tax
        /// </summary>
        Sales = 4,
        /// <summary>
        /// Credit Entries
        /// </summary>
        Receipts = 8,
        CasualSales = 16
    }
}
