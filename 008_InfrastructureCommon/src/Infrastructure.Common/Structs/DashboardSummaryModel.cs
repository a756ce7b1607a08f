/*
 * ManagementAlerts gathers status date strings and alert counts for a dashboard summary, and
 * GetTotal adds the counts into one alert figure.
 */
namespace Infrastructure.Common.Structs
{
    #region using
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Utilities;
    using System;
    #endregion using

    public class ManagementAlerts
    {
        #region fields

        public string LastBackupDate { get; set; }
        public string LastDayEnd { get; set; }
        public string LastStockClose { get; set; }
        public int UnInvoicedCheckedOut { get; set; }
        public int UnAllocatedPaymentsExpenses { get; set; }
        public int UnprocessedConfirmedProvisional { get; set; }
        public string ZeroAccomBalanceReservations { get; set; }
        public int ActiveOutReservations { get; set; }
        public int OutOfDateNotes { get; set; }
        public int SuperUserCount { get; set; }
        public int ExpiringRates { get; set; }
        public int IncompleteStockTakes { get; set; }
        public int ProductsNoCostPrice { get; set; }
        #endregion fields

        #region methods
        /// <summary>
        /// get the total management alerts
        /// </summary>
        /// <returns></returns>
        public int GetTotal()
        {
            // Adds nine alert counts, with ZeroAccomBalanceReservations converted from its string.
            // A null string converts to 0, and non-numeric text makes Convert.ToInt32 throw
            // FormatException. SuperUserCount and the three date strings are left out, so counts
            // of 2, 1, 0, "3", 0, 4, 0, 1 and 0 in field order give 11.
            return UnInvoicedCheckedOut + UnAllocatedPaymentsExpenses + UnprocessedConfirmedProvisional + Convert.ToInt32(ZeroAccomBalanceReservations) + ActiveOutReservations + OutOfDateNotes + ExpiringRates + IncompleteStockTakes + ProductsNoCostPrice;
        }
        #endregion
    }
}
