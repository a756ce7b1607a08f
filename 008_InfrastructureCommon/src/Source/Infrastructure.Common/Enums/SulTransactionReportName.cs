namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The types of Sales Transaction Report Name
    /// </summary>
    public enum SulTransactionReportName
    {
        /// <summary>
        /// Sales Transaction
        /// </summary>
        Transaction = 0,
        /// <summary>
        /// POS Revenue
        /// </summary>
        POSRevenue = 1,
        RateOccupancy = 2,
        IncomeBySalesType = 3,
        CashFlowForecast = 4,
        ManageByDept = 5
    }
}
