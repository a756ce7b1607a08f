/*
 * Recalculates running balances stored on day-end (sales reconciliation) and month-end rows of the
 * shared tables, where each row's opening balances come from the previous row's closing balances.
 * UpdateTBBalances writes new opening figures onto one row and rebuilds that row's closing and
 * category totals from its transactions with a generated T-SQL batch. It then walks every later
 * row in ascending ID order so each one inherits the updated closing figures. The
 * UpdateReconBalances overload that takes a user ID wraps the stored-procedure overload with a
 * busy flag held through SdlInterfaces, an activity-log entry and a user note, and clears the flag
 * in its finally block once it was set.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common.Models;

namespace BelraBex
{
	public partial class GarletorMonthEnds
    {
        #region Trial Balance Operations

        /// <summary>
        /// Works on SdlMonthEnds rows keyed by MonthEndID when pIsMonthEnd is true, and otherwise
        /// on SdSalesRecon rows keyed by SalesReconID. pReconID is the row whose openings are
        /// replaced, and the three decimals become its new guest ledger, trial balance and hotel
        /// openings. Any failure is logged and rethrown wrapped in a new exception.
        /// </summary>
        public static async Task<bool> UpdateTBBalances(int pReconID, bool pIsMonthEnd, decimal pGL_Opening, decimal pTB_Opening, decimal pHotel_Opening)
        {
            bool success = false;

            try
            {
                // The first batch sets the target row's openings from the @GLOpening, @TBOpening
                // and @HotelOpening parameters, then stores the row's own date in @CurrentDate,
                // which bounds the transaction windows below. Table names go through
                // SdlCache.GetSharedTableName, and IDs are concatenated as integers.
                string SQL = "DECLARE " +
                "@CurrentDate AS DATETIME; " +
                "DECLARE " +
                "@GLAmount AS DECIMAL(18,2); " +
                "DECLARE " +
                "@TBAmount AS DECIMAL(18,2); " +
                "DECLARE " +
                "@HotelAmount AS DECIMAL(18,2); " +
                "UPDATE " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") +
                " SET TB_GuestLedgerOpeningBalance = @GLOpening,TB_Opening = @TBOpening,TB_HotelOpeningBalance = @HotelOpening" +
                " WHERE " + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + "; " +
                "SET @CurrentDate = " + (pIsMonthEnd ? "(SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + pReconID.ToString() : "(SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + pReconID.ToString()) + "); " +
                "SET @GLAmount = ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE ";

                // The guest ledger movement is the sum of this period's transactions dated after
                // the previous row's date (the row with the highest lower ID) and up to
                // @CurrentDate. In month-end mode, transactions are matched on MonthEndID and kept
                // only when their invoice has no issue date or was issued after @CurrentDate. When
                // no earlier row exists, the lower bound is NULL, the comparison matches nothing,
                // and ISNULL yields 0.
                if (pIsMonthEnd)
                {
                    SQL = SQL +
                    "T.MonthEndID = " + pReconID.ToString() + " " +
                    "AND T.DateEffective <= @CurrentDate " +
                    "AND T.DateEffective > (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + pReconID.ToString() + " ORDER BY ME.MonthEndID DESC)) " +
                    "AND (( " +
                            "(SELECT IssueDate FROM " + SdlCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) IS NULL) " +
                            "OR ( (SELECT IssueDate FROM " + SdlCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) > @CurrentDate))),0);";
                }
                else
                {
                    // Day-end mode uses the same date window against SdSalesRecon dates but has no
                    // invoice issue-date filter.
                    SQL += "T.SalesReconID = " + pReconID.ToString() + " AND T.DateEffective <= @CurrentDate " +
                            "AND T.DateEffective > (SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + pReconID.ToString() + " ORDER BY SR.SalesReconID DESC))),0);";
                }

                // @TBAmount adds three separate sums over transactions with this SalesReconID in
                // both modes: product or levy lines, expense lines and payment lines. A line
                // carrying more than one of these IDs is counted in each sum it matches.
                // @HotelAmount is the payments dated after the row's own date plus @GLAmount. The
                // UPDATE then sets each closing to its opening plus the movement; for example,
                // TB_Opening 1000.00 and @TBAmount 250.00 give TB_Closing 1250.00. It also
                // refreshes the revenue, non-revenue and deposit totals as Amount minus Tax1. The
                // trailing SELECT returns the smallest later ID, or 0 when there is none.
                SQL = SQL +
                                    " SET @TBAmount = ((ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID = " + pReconID.ToString() + " AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL)), 0)) + " +
                                    "(ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WHERE T.SalesReconID = " + pReconID.ToString() + " AND T.ExpenseTypeID IS NOT NULL), 0)) + " +
                                    "(ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WHERE T.SalesReconID = " + pReconID.ToString() + " AND T.PaymentTypeID IS NOT NULL), 0))); " +
                                    " SET @HotelAmount = ((ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID = " + pReconID.ToString() + " AND T.PaymentTypeID IS NOT NULL" +
                                    (pIsMonthEnd ? " AND T.DateEffective > (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + pReconID.ToString() + ")" :
                                    " AND T.DateEffective > (SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + pReconID.ToString() + ")") + "), 0)) + @GLAmount); " +
                                "UPDATE " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") +
                                " SET TB_GuestLedgerClosingBalance = (ISNULL(TB_GuestLedgerOpeningBalance,0) + @GLAmount) , TB_Revenue = ISNULL((SELECT SUM(Amount - Tax1) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK)  WHERE SalesReconID=" + pReconID.ToString() +
                                    " AND ExpenseTypeID IS NULL AND PaymentTypeID IS NULL AND ProductID IS NOT NULL), 0), " +
                                    "TB_NonRevenue = ISNULL((SELECT SUM(Amount - Tax1) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK)  WHERE SalesReconID=" + pReconID.ToString() +
                                    " AND ExpenseTypeID IS NOT NULL AND PaymentTypeID IS NULL AND ProductID IS NULL), 0), " +
                                    "TB_Deposit = ISNULL((SELECT SUM(Amount - Tax1) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK)  WHERE SalesReconID=" + pReconID.ToString() +
                                    " AND ExpenseTypeID IS NULL AND PaymentTypeID IS NOT NULL AND ProductID IS NULL AND DateEffective > BankDate), 0)," +
                                 "TB_HotelClosingBalance = (ISNULL(TB_HotelOpeningBalance,0) + @HotelAmount) ," +
                                "TB_Closing = (ISNULL(TB_Opening,0) + @TBAmount) WHERE " + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + "; " +
                                "SELECT ISNULL((MIN(" + (pIsMonthEnd ? "MonthEndID" : "SalesReconID") + ")),0) FROM " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") + " WITH (NOLOCK) WHERE " +
                                (pIsMonthEnd ? "MonthEndID" : "SalesReconID") + " > " + pReconID.ToString() + ";";

                // A single handler serves the first batch and every follow-up batch in the loop.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Seeded with pReconID and replaced by the ID read back from the batch's final
                    // SELECT.
                    int nextReconID = (int)pReconID;
                    DB.CreateCommand(SQL);
                    // Only the first batch takes parameters; the loop batches read their openings
                    // from the preceding row instead.
                    DB.AddParameter("@GLOpening", DbType.Decimal, pGL_Opening, ParameterDirection.Input);
                    DB.AddParameter("@TBOpening", DbType.Decimal, pTB_Opening, ParameterDirection.Input);
                    DB.AddParameter("@HotelOpening", DbType.Decimal, pHotel_Opening, ParameterDirection.Input);
                    // The reader's single row is the MIN aggregate, so 0 comes back once the
                    // target row is the last one.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // SQLGetId reads column 0 as the next row to cascade into.
                            nextReconID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }

                    // Rows are visited in ascending ID order, and each batch must write its
                    // closing figures before the next one runs, because the next row's openings
                    // are read from them. For example, after updating row 5 the SELECT yields 7 if
                    // 6 is absent; row 7 then takes row 5's closings as its openings. The loop
                    // ends when the SELECT finds no higher ID and returns 0.
                    while (nextReconID > 0)
                    {
                        // Each later row's guest ledger, hotel and trial balance openings are
                        // copied from the closing columns of the row with the highest lower ID.
                        // Its revenue, non-revenue and deposit totals are recomputed in this first
                        // UPDATE rather than in the closing UPDATE.
                        SQL = "DECLARE " +
                        "@CurrentDate AS DATETIME; " +
                        "DECLARE " +
                        "@GLAmount AS DECIMAL(18,2); " +
                        "DECLARE " +
                        "@TBAmount AS DECIMAL(18,2); " +
                        "DECLARE " +
                        "@HotelAmount AS DECIMAL(18,2); " +
                        "UPDATE " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") +
                        " SET TB_GuestLedgerOpeningBalance = " + (pIsMonthEnd ?
                                    "(SELECT M.TB_GuestLedgerClosingBalance FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + nextReconID.ToString() + " ORDER BY ME.MonthEndID DESC))" :
                                    "(SELECT R.TB_GuestLedgerClosingBalance FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + nextReconID.ToString() + " ORDER BY SR.SalesReconID DESC))") +
                                ", TB_Revenue = ISNULL((SELECT SUM(Amount - Tax1) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK) WHERE SalesReconID=" + nextReconID.ToString() +
                                    " AND ExpenseTypeID IS NULL AND PaymentTypeID IS NULL AND ProductID IS NOT NULL), 0), " +
                                    "TB_NonRevenue = ISNULL((SELECT SUM(Amount - Tax1) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK) WHERE SalesReconID=" + nextReconID.ToString() +
                                    " AND ExpenseTypeID IS NOT NULL AND PaymentTypeID IS NULL AND ProductID IS NULL), 0), " +
                                    "TB_Deposit = ISNULL((SELECT SUM(Amount - Tax1) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK) WHERE SalesReconID=" + nextReconID.ToString() +
                                    " AND ExpenseTypeID IS NULL AND PaymentTypeID IS NOT NULL AND ProductID IS NULL AND DateEffective > BankDate), 0)," +
                        "TB_HotelOpeningBalance = " + (pIsMonthEnd ?
                                    "(SELECT M.TB_HotelClosingBalance FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + nextReconID.ToString() + " ORDER BY ME.MonthEndID DESC))" :
                                    "(SELECT R.TB_HotelClosingBalance FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + nextReconID.ToString() + " ORDER BY SR.SalesReconID DESC))") +
                        ",TB_Opening = " + (pIsMonthEnd ?
                                    "(SELECT M.TB_Closing FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + nextReconID.ToString() + " ORDER BY ME.MonthEndID DESC))" :
                                    "(SELECT R.TB_Closing FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + nextReconID.ToString() + " ORDER BY SR.SalesReconID DESC))") +

                        " WHERE " + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + nextReconID.ToString() + "; " +
                        "SET @CurrentDate = " + (pIsMonthEnd ? "(SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + nextReconID.ToString() : "(SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + nextReconID.ToString()) + "); " +
                    "SET @GLAmount = ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE ";

                        // Uses the same month-end window and invoice filter as the first batch,
                        // now bounded by nextReconID and its predecessor.
                        if (pIsMonthEnd)
                        {
                            SQL = SQL +
                            "T.MonthEndID = " + nextReconID.ToString() + " " +
                            "AND T.DateEffective <= @CurrentDate " +
                            "AND T.DateEffective > (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + nextReconID.ToString() + " ORDER BY ME.MonthEndID DESC)) " +
                            "AND (( " +
                                    "(SELECT IssueDate FROM " + SdlCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) IS NULL) " +
                                    "OR ( (SELECT IssueDate FROM " + SdlCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) > @CurrentDate))),0);";
                        }
                        else
                        {
                            SQL += "T.SalesReconID = " + nextReconID.ToString() + " AND T.DateEffective <= @CurrentDate " +
                                    "AND T.DateEffective > (SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + nextReconID.ToString() + " ORDER BY SR.SalesReconID DESC))),0);";
                        }

                        // Closings are recomputed with the same formulas as the first batch. Only
                        // the three closing columns are written in this UPDATE, since the category
                        // totals were already set above.
                        SQL = SQL +
                                            " SET @TBAmount = ((ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID = " + nextReconID.ToString() + " AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL)), 0)) + " +
                                            "(ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WHERE T.SalesReconID = " + nextReconID.ToString() + " AND T.ExpenseTypeID IS NOT NULL), 0)) + " +
                                            "(ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WHERE T.SalesReconID = " + nextReconID.ToString() + " AND T.PaymentTypeID IS NOT NULL), 0))); " +
                                    " SET @HotelAmount = ((ISNULL((SELECT SUM(T.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID = " + nextReconID.ToString() + " AND T.PaymentTypeID IS NOT NULL" +
                                    (pIsMonthEnd ? " AND T.DateEffective > (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + nextReconID.ToString() + ")" :
                                    " AND T.DateEffective > (SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + nextReconID.ToString() + ")") + "), 0)) + @GLAmount); " +
                                "UPDATE " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") +
                                " SET TB_GuestLedgerClosingBalance = (ISNULL(TB_GuestLedgerOpeningBalance,0) + @GLAmount) ," +
                                 "TB_HotelClosingBalance = (ISNULL(TB_HotelOpeningBalance,0) + @HotelAmount) ," +
                                "TB_Closing = (ISNULL(TB_Opening,0) + @TBAmount) WHERE " + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + nextReconID.ToString() + ";";

                        // Appends the lookup for the next higher ID, which drives the loop's exit
                        // at 0.
                        SQL = SQL +
                                                        " SELECT ISNULL((MIN(" + (pIsMonthEnd ? "MonthEndID" : "SalesReconID") + ")),0) FROM " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") + " WITH (NOLOCK) WHERE " +
                                (pIsMonthEnd ? "MonthEndID" : "SalesReconID") + " > " + nextReconID.ToString() + ";";

                        // No parameters are added for these batches; all values are inline
                        // integers or subqueries.
                        DB.CreateCommand(SQL);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                nextReconID = await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry is tagged with the active venue's ID.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.ERROR, "", ex);

                // Wrapping keeps the original exception as the InnerException.
                throw new Exception("Could not update Trial Balance balances", ex);
            }

            return success;
        }

        #endregion

        /// <summary>
        /// Resets a day-end opening balance on behalf of pActiveUserID. It returns false without
        /// touching the data when the busy flag can't be set. It returns true once the stored
        /// procedure, activity entry and note have all completed. Otherwise it logs the error,
        /// tries to save an error note and throws.
        /// </summary>
        public static async Task<Boolean> UpdateReconBalances(int pReconID, decimal pOpeningBalance, int pActiveUserID)
        {
            bool success = false;
            bool apiUpdated = false;
            try
            {
                decimal openBal = 0;
                // The busy flag is raised first; apiUpdated records whether it was taken, and the
                // finally block clears it only in that case.
                apiUpdated = await SdlInterfaces.SetDayEndResetBalBusy(true, pActiveUserID);
                if (apiUpdated)
                {
                    try
                    {
                        using (var DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            // An ID of -1 skips the lookup, so the logged original opening balance
                            // stays 0.00.
                            if (pReconID != -1)
                            {
                                DB.CreateCommand("SELECT OpeningBalance FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=@SalesReconID");
                                DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                                using (var SQLdta = await DB.ExecuteReader(true))
                                {
                                    if (await SQLdta.ReadAsync())
                                    {
                                        // The balance read here is used only in the activity text
                                        // below.
                                        openBal = await DB.SQLGetDecimal(SQLdta, 0);
                                    }
                                }
                            }
                            
                        }
                        // Runs the stored procedure with reset enabled. Its exceptions are logged
                        // and wrapped here, then logged and wrapped again by the outer catch.
                        await UpdateReconBalances(pReconID, pOpeningBalance, true);
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.ERROR, "", ex);
                        throw new Exception("Could not update Trial Balance balances", ex);
                    }
                    // The activity text shows an ID of -2 as Day-End #0 and records the original
                    // and new opening balances to two decimals, for example 1500.00 and 1750.00.
                    await SdlActivityLog.AddActivity(String.Format("User reset day-end opening balance for Day-End #{0}:\n", pReconID == -2 ? 0 : pReconID) + "\nOriginal Opening Balance: " + openBal.ToString("0.00") + "\nNew Opening Balance: " + pOpeningBalance.ToString("0.00")
                        , Infrastructure.Common.Enums.ActivityCategory.TRANSACTION, -1, pActiveUserID);
                    // A user note due at the current date confirms the recalculation. A failure
                    // here reaches the outer handler after the data has already changed.
                    await SdlNote.Save(new SdlNoteModel()
                    {
                        Description = "Openening balances recalculated successfully.",
                        IsReminded = false,
                        UserID = pActiveUserID,
                        DueDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate(),
                        Saved = false
                    }, pActiveUserID);
                }
            }
            catch (Exception ex)
            {
                // The error note is saved inside its own try with an empty catch, so a failure
                // while saving it does not replace the original exception being rethrown.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.ERROR, "", ex);
                try
                {
                    SdlNote.Save(new SdlNoteModel()
                    {
                        Description = "Error recalculating opening balances. Contact Lordalia Support.",
                        IsReminded = false,
                        UserID = pActiveUserID,
                        DueDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate(),
                        Saved = false
                    }, pActiveUserID);
                }
                catch { }
                throw new Exception("Could not update Trial Balance balances", ex);
            }
            finally
            {
                // Clears the busy flag on both success and failure, but only if this call raised
                // it.
                if (apiUpdated)
                {
                    await SdlInterfaces.SetDayEndResetBalBusy(false, pActiveUserID);
                }
            }

            // The result is still false here only when SetDayEndResetBalBusy returned false.
            return success;
        }

        public static async Task UpdateReconBalances(int pReconID, decimal pOpeningBalance, Boolean pDoReset)
        {

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("UpdateReconBalances");
                DB.AddParameter("@DoReset", DbType.Boolean, pDoReset, ParameterDirection.Input);
                DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                // The debtor ledger opening is always sent as zero.
                DB.AddParameter("@DebtorLedgerOpening", DbType.Decimal, decimal.Zero, ParameterDirection.Input);
                DB.AddParameter("@OpeningBalance", DbType.Decimal, pOpeningBalance, ParameterDirection.Input);

                // Switches the command to a stored procedure after the parameters are added, and
                // the next line passes a timeout value of 0.
                DB.SetCommandType(CommandType.StoredProcedure);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
            }
        }
    }
}
