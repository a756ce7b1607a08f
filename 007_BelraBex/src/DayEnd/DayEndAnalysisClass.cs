/*
 * Builds the figures behind day-end accounting reports: a table of transactions that cannot be
 * posted to the venue's accounting system, deposit allocated and outstanding amounts, a list of
 * past sales reconciliations, and a venue's force day-end setting. Queries are built by joining
 * integer IDs into SQL text and run through an IDatabase reader, with columns read by ordinal
 * position. The active venue in SdlCache is read for its accounting system type and venue ID.
 * AccountingManualAdjustments logs failures and returns what it has built, while the listing and
 * lookup methods wrap failures in a new exception and rethrow.
 */
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Xml.Linq;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Logging;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Loads summary data with pReconID as both ends of the range and keeps only the
        /// transactions that CanPostToAccountingSystem rejects. It turns each one into a row with a
        /// sign-flipped amount and then appends a bold adjustments total, a blank row and a bold
        /// sales total.
        /// </summary>
        public static async Task<(List<AccountingManualAdjustmentsModel>, decimal)> AccountingManualAdjustments(AccountingExportStruct ReportData, ReportAccountingType pAccountingType, int pReconID)
        {
            List<AccountingManualAdjustmentsModel> items = new List<AccountingManualAdjustmentsModel>();
            // Returned alongside the rows; if an exception occurs, it holds the sum reached before
            // the failure.
            decimal total = 0;

            try
            {
                // Accumulates exactly the same amounts as total in this loop, so the two summary
                // rows always show equal figures.
                decimal totalapplied = 0;

                AccountingExportStruct summaryData = await GarletorMonthEnds.GetAcountingSummaryData(pAccountingType, pReconID, pReconID);
                for (int i = 0; i < summaryData.Transactions.Count; i++)
                {
                    // For DayEnd and SalesRecon reports, transactions belonging to another
                    // reconciliation are skipped unless they are reversals. AccountingExport
                    // reports consider every transaction returned.
                    if (pAccountingType != ReportAccountingType.AccountingExport)
                    {
                        if (summaryData.Transactions[i].ReconID != pReconID)
                        {
                            if (!summaryData.Transactions[i].IsReversal)
                            {
                                continue;
                            }
                        }
                    }

                    // The close date of the loaded balances is passed along, so the same
                    // transaction can be postable or not depending on the period being closed.
                    if (!SdlAccountingExports.CanPostToAccountingSystem(SdlCache.ActiveVenue.AccountingSystem, summaryData.Transactions[i], summaryData.Balances.CloseDate))
                    {
                        // The displayed amount is the negative of the transaction amount, so a
                        // 50.00 payment shows as -50.00.
                        decimal amount = decimal.MinusOne * summaryData.Transactions[i].Amount;

                        // For a refund or cancellation, the related payment amounts are added
                        // back. For example, Amount 100 with payments of 30 gives -100 + 30 = -70.
                        if (summaryData.Transactions[i].RefundID > 0 || summaryData.Transactions[i].CancellationID > 0)
                        {
                            decimal paymentamount = getPaymentAmounts(summaryData.Transactions, summaryData.Transactions[i], pReconID);
                            amount += paymentamount;
                        }

                        int folio = summaryData.Transactions[i].ReservationID;

                        AccountingManualAdjustmentsModel row = new AccountingManualAdjustmentsModel();
                        // A reservation ID of zero or below leaves the folio column blank.
                        row.Folio = folio > 0 ? folio.ToString() : "";
                        row.Tag = summaryData.Transactions[i].TransactionID.ToString();
                        // All three dates are formatted day-first with no time part.
                        row.EffectiveDate = summaryData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                        row.BankDate = summaryData.Transactions[i].BankDate.ToString("dd/MM/yyyy");
                        row.CaptureDate = summaryData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                        row.PaymentDescription = summaryData.Transactions[i].Description;
                        row.GuestName = summaryData.Transactions[i].GuestName;
                        row.CompanyName = summaryData.Transactions[i].CompanyName;

                        total += amount;
                        row.Amount = formatStringForDayEnd(amount);
                        // AmountNumber keeps the raw transaction amount, not the negated and
                        // adjusted figure shown in Amount.
                        row.AmountNumber = summaryData.Transactions[i].Amount;

                        row.FontBold = false;
                        totalapplied += amount;

                        items.Add(row);
                    }
                }

                // Summary rows use the text fields to carry labels and blank the date and name
                // columns so they read as footer lines.
                AccountingManualAdjustmentsModel totalrow = new AccountingManualAdjustmentsModel();

                totalrow.Folio = "Total Adjustments";
                totalrow.Tag = "Total Adjustments";
                totalrow.FontBold = true;
                totalrow.EffectiveDate = string.Empty;
                totalrow.BankDate = string.Empty;
                totalrow.CaptureDate = string.Empty;

                totalrow.PaymentDescription = string.Empty;
                totalrow.CompanyName = string.Empty;
                totalrow.GuestName = string.Empty;
                totalrow.Amount = formatStringForDayEnd(totalapplied);

                // Adding the row here lets the variable be reused below for a second, separate
                // total row.
                items.Add(totalrow);

                //Add blank row and total transaction amount
                items.Add(new AccountingManualAdjustmentsModel());

                totalrow = new AccountingManualAdjustmentsModel();

                totalrow.Folio = "Total";
                totalrow.Tag = "Total Sales";
                totalrow.FontBold = true;
                totalrow.EffectiveDate = string.Empty;
                totalrow.BankDate = string.Empty;
                totalrow.CaptureDate = string.Empty;

                totalrow.PaymentDescription = string.Empty;
                totalrow.CompanyName = string.Empty;
                totalrow.GuestName = string.Empty;
                totalrow.Amount = formatStringForDayEnd(total);

                items.Add(totalrow);
            }
            catch (Exception ex)
            {
                // Only the venue and the exception are logged. Rows added before the failure are
                // still returned, possibly without the total rows.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), "", ex);
            }

            return (items, total);
        }

        /// <summary>
        /// Returns zeros unless the venue's accounting system is 2. Otherwise it reads
        /// DepStillToAllocate as the outstanding amount and derives allocated as |pTotal| minus
        /// outstanding. For example, pTotal -500 with 120 still to allocate gives 380 allocated and
        /// 120 outstanding.
        /// </summary>
        public static async Task<DepAppliedAndOutstandingStruct> GetXeroDepAllocatedAndOutstanding(ReportAccountingType pAccountingType, int pReconID, decimal pTotal)
        {
            DepAppliedAndOutstandingStruct depStruct = new DepAppliedAndOutstandingStruct();
            depStruct.AmountAllocated = decimal.Zero;
            depStruct.AmountOutstanding = decimal.Zero;

            if (SdlCache.ActiveVenue.AccountingSystem != 2)
                return depStruct;

            string SQL = "SELECT DepStillToAllocate FROM ";

            // The report type picks the table and its key column; pReconID is the key value in
            // each case.
            switch (pAccountingType)
            {
                case ReportAccountingType.DayEnd:
                    SQL += "SdlMonthEnds" + " WITH (NOLOCK)" + " WHERE MonthEndID=" + pReconID.ToString();
                    break;
                case ReportAccountingType.SalesRecon:
                    SQL += "SdSalesRecon" + " WITH (NOLOCK)" + " WHERE SalesReconID=" + pReconID.ToString();
                    break;
                case ReportAccountingType.AccountingExport:
                    SQL += "SdlAccountingExports" + " WITH (NOLOCK)" + " WHERE AccountingExportID=" + pReconID.ToString();
                    break;
            }

            decimal amountNotAllocated = 0;

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(SQL, null);
                using (var SQLDta = await DB.ExecuteReader(true))
                {
                    while (await SQLDta.ReadAsync())
                    {
                        // Values from every row returned are summed, although each branch filters
                        // on a single ID.
                        amountNotAllocated += await DB.SQLGetDecimal(SQLDta, 0);
                    }
                }
            }

            // Only the size of pTotal matters, so a negative total is made positive before the
            // subtraction.
            if (pTotal < 0)
                pTotal = decimal.MinusOne * pTotal;

            depStruct.AmountAllocated = pTotal - amountNotAllocated;
            depStruct.AmountOutstanding = amountNotAllocated;

            return depStruct;
        }

        /// <summary>
        /// Builds an SQL fragment to append to an existing WHERE clause, restricting pDBField by
        /// export ID. For field F, recon 12 and NewRecord, it returns " AND F IS NOT NULL AND
        /// F&lt;=12". HasBeenAccountedForAlready excludes 0 and 12 itself.
        /// </summary>
        private static string getExportIDString(string pDBField, AccountingSummaryDepositsReportType pReportType, int pReconID)
        {
            string retval = string.Empty;

            retval += " AND " + pDBField + " IS NOT NULL";

            switch (pReportType)
            {
                case AccountingSummaryDepositsReportType.HasBeenAccountedForAlready:
                    retval += " AND " + pDBField + "<>0";
                    retval += " AND " + pDBField + "<" + pReconID.ToString();
                    break;
                case AccountingSummaryDepositsReportType.NewRecord:
                    retval += " AND " + pDBField + "<=" + pReconID.ToString();
                    break;
                default:
                    // Any other report type returns an empty fragment, discarding the IS NOT NULL
                    // condition added above.
                    return string.Empty;
            }

            return retval;
        }

        /// <summary>
        /// Holds a ledger check outcome with the opening balances of the deposit, in-house and
        /// debtor ledgers and the report data they came from.
        /// </summary>
        private class verifyDayEndLedgersResponse
        {
            public bool Verified { get; set; }
            public decimal DepositLedgerOpening { get; set; }
            public decimal InHouseLedgerOpening { get; set; }
            public decimal DebtorLedgerOpening { get; set; }

            public AccountingExportStruct Reportdata { get; set; }
            public AccountingReconStruct GuestLedgerReportData { get; set; }
            public AccountingReconStruct DebtorLedgerReportData { get; set; }
        }

        /// <summary>
        /// Returns an SQL expression that strips the time from a datetime column. It counts whole
        /// days since day 0 and adds them back, which yields midnight of the same date.
        /// </summary>
        public static string SQLSetDateNoTimeStr(string pDBField)
        {
            return "DATEADD(dd, DATEDIFF(dd, 0, " + pDBField + "), 0)";
        }

        /// <summary>
        /// Pairs a debtor ledger row with a list of sub-rows printed beneath it.
        /// </summary>
        public struct DebtorLedgerPrintReportSubItemsModel
        {
            public DebtorLedgerRow Item;
            public List<DebtorLedgerRow> Items;
        }

        /// <summary>
        /// Groups per-category ledger movements, each held as a pair of decimals, together with the
        /// overall movement, tax movement and closing balance.
        /// </summary>
        public struct LedgerMovements
        {
            public KeyValuePair<decimal, decimal> DepositsApplied;
            public KeyValuePair<decimal, decimal> DepositsReceived;
            public KeyValuePair<decimal, decimal> TransfToDebtors;
            public KeyValuePair<decimal, decimal> Sales;
            public KeyValuePair<decimal, decimal> Expenses;
            public KeyValuePair<decimal, decimal> Payments;
            public KeyValuePair<decimal, decimal> Refunds;
            public decimal Movement;
            public decimal TaxMovement;
            public decimal ClosingBal;
        }

        /// <summary>
        /// Lists sales reconciliations newest first as display strings. A non-negative pFrom
        /// returns a page of 30 by row number, and a negative pFrom returns every row.
        /// </summary>
        public static async Task<List<DayEndDataTableModel>> SpReturnDayEndSummaryAll(int pFrom, string pSpecialText)
        {
            List<DayEndDataTableModel> items = new List<DayEndDataTableModel>();

            try
            {
                // Column ordinals used below: 8 is the creator's full name from a subquery, 10 is
                // 'X' when closing stock exists for that reconciliation, 11 to 15 are the TB
                // figures, and 16 is DateExported.
                string GetSummaryData = "SELECT SalesReconID,SalesReconDate,OpeningBalance,ClosingBalance,TotalExpenses,TotalSales,TotalPayments,DayEndTotal,(SELECT (SdUsers.Username + ' ' +  SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=DayEnds.CreatedUserID),CreatedDate,(SELECT CASE WHEN EXISTS (SELECT SalesReconID FROM SdClosingStockList WITH (NOLOCK) WHERE SalesReconID = DayEnds.SalesReconID) THEN 'X' END),TB_Opening,TB_Revenue,TB_NonRevenue,TB_Deposit,TB_Closing,DateExported";

                if (pFrom >= 0)
                    GetSummaryData += " FROM(SELECT ROW_NUMBER() OVER(ORDER BY SalesReconID DESC) AS RowNum, * FROM SdSalesRecon) AS DayEnds WHERE RowNum >= " + pFrom.ToString() + " AND RowNum < " + (pFrom + 30).ToString() + " ORDER BY RowNum";
                else
                    GetSummaryData += " FROM SdSalesRecon AS DayEnds WITH (NOLOCK) ORDER BY SalesReconID DESC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(GetSummaryData, null);
                    using (var SQLDta = await DB.ExecuteReader(true))
                    {
                        while (await SQLDta.ReadAsync())
                        {
                            DayEndDataTableModel pStruct = new DayEndDataTableModel();
                            int pID = await DB.SQLGetId(SQLDta, 0);
                            // Rows are kept only when the ID read is non-negative or exactly -2,
                            // and -2 is displayed as 0.
                            if (pID >= 0 || pID == -2)
                            {
                                string pStockClosed = await DB.SQLGetString(SQLDta, 10);

                                // The closing-stock marker is swapped for the caller's
                                // pSpecialText, compared case-insensitively after trimming; any
                                // other value passes through unchanged.
                                if(!string.IsNullOrEmpty(pStockClosed) &&pStockClosed.ToLower().Trim() == "x")
                                    pStockClosed = pSpecialText;

                                DateTime pDateCreated = await DB.SQLGetDateTime(SQLDta, 9);
                                DateTime pDateExported = await DB.SQLGetDateTime(SQLDta, 16);

                                pStruct.ID = (pID == -2 ? 0 : pID).ToString();
                                pStruct.DateClosed = (await DB.SQLGetDateTime(SQLDta, 1)).ToString("dd MMM yyyy HH:mm:ss");
                                pStruct.OpeningBalance = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 2));
                                pStruct.totalsales = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 5));
                                pStruct.totalexpenses = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 4));
                                pStruct.totalpayments = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 6));
                                pStruct.dayendtotal = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 7));
                                pStruct.closingbalance = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 3));
                                pStruct.CreatedUser = await DB.SQLGetString(SQLDta, 8);
                                // Dates at or before the SQL Server minimum are shown as blank
                                // instead of as a date string.
                                pStruct.dateCreated = pDateCreated <= SqlDateTime.MinValue ? "" : pDateCreated.ToString();
                                pStruct.dateExported = pDateExported <= SqlDateTime.MinValue ? "" : pDateExported.ToString();
                                pStruct.StockClosed = pStockClosed;
                                pStruct.TBOpeningBalance = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 11));
                                pStruct.Revenue = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 12));
                                pStruct.NonRevenue = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 13));
                                pStruct.DepositActivity = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 14));
                                pStruct.TBClosingBalance = formatStringForDayEnd(await DB.SQLGetDecimal(SQLDta, 15));

                                items.Add(pStruct);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a database error, is rethrown with a fixed message and
                // the original as inner exception.
                throw new Exception("Could not load Day-ends", ex);
            }

            return items;
        }

        /// <summary>
        /// Returns -1 when the venue has no row; otherwise it returns the ForceDayEndDays value as
        /// read by SQLGetId.
        /// </summary>
        public static async Task<int> GetDayEndForceDays(int pVenueID)
        {
            int forceDayEndDays = -1;
            try
            {
                string GetSummaryData = " SELECT ForceDayEndDays FROM SdVenues WITH (NOLOCK) WHERE VenueID=" + pVenueID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(GetSummaryData, null);
                    using (var SQLDta = await DB.ExecuteReader(true))
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            forceDayEndDays = await DB.SQLGetId(SQLDta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are wrapped and rethrown, so -1 is returned only for a missing row,
                // never for an error.
                throw new Exception("Could not load Force Day-end days", ex);
            }

            return forceDayEndDays;
        }
    }
}
