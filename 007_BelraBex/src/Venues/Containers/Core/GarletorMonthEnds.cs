/*
 * Assembles report data for the deposit, guest and debtor ledgers of one reconciliation, along
 * with helpers for day-end dates and per-ledger movement totals. The deposit path first settles
 * the current and previous reconciliation dates. It then either takes transactions and an opening
 * balance from GetLedgerTransactions (report type 2) or reads rows from the
 * GetAccountingSummaryTransactions stored procedure. The guest and debtor paths hand the work to
 * GetLedgerTransactions and copy its tuple into an AccountingReconStruct. Each public reader
 * catches its own exceptions, logs them against the active venue and returns whatever was filled
 * in before the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using static BelraBex.DayEndAnalysisClass;

namespace BelraBex
{
    public partial class GarletorMonthEnds
    {
        /// <summary>
        /// pReconID is read as a month-end ID for report type 1, a sales recon ID for type 2 and an
        /// accounting export ID for type 3. Passing -1 as pPrevReconID makes the method look up the
        /// previous ID and both dates itself; any other value makes it use the supplied dates as
        /// given.
        /// </summary>
        public static async Task<(AccountingReconStruct, LedgerMovements)> GetDepositLedgerReportData(int pReconID, DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate, int pAccountingReportType = 2, int pLedgerID = 0)
        {
            // Stays an empty LedgerMovements unless report type 2 replaces it, so other report
            // types always return it empty.
            LedgerMovements moveMent = new LedgerMovements();

            AccountingReconStruct depositLedgerReportData = new AccountingReconStruct();

            try
            {
                // For any report type other than 1, 2 or 3, the switch below leaves this query as
                // the command text.
                string strSQL = "SELECT MIN (SalesReconID) FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) WHERE DebtorLedger_Opening IS NOT NULL";
                // -1 marks the minimum as not yet found; the catch block lifts a negative value to
                // 0.
                depositLedgerReportData.MinReconID = -1;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Each batch finds the nearest lower ID in its table and returns (previous ID,
                    // current date, previous date). For example, pReconID 57 with rows 55 and 57
                    // present gives (55, date of 57, date of 55).
                    switch (pAccountingReportType)
                    {
                        case 1:
                            strSQL = "DECLARE @MonthEndID AS INT; SET @MonthEndID = (SELECT TOP 1 MonthEndID FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID<" + pReconID.ToString() + " ORDER BY MonthEndID DESC); DECLARE @MonthEndDate AS DATETIME; SET @MonthEndDate = (SELECT MonthEndDate FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID=@MonthEndID); SELECT @MonthEndID,R1.MonthEndDate,@MonthEndDate FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " R1 WITH (NOLOCK) WHERE R1.MonthEndID=" + pReconID.ToString();
                            break;
                        case 2:
                            strSQL = "DECLARE @SalesReconID AS INT; SET @SalesReconID = (SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<" + pReconID.ToString() + " ORDER BY SalesReconID DESC); DECLARE @SalesReconDate AS DATETIME; SET @SalesReconDate = (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=@SalesReconID); SELECT @SalesReconID,R1.SalesReconDate,@SalesReconDate FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R1 WITH (NOLOCK) WHERE R1.SalesReconID=" + pReconID.ToString();
                            break;
                        case 3:
                            strSQL = "DECLARE @Pastel_ExportID AS INT; SET @Pastel_ExportID = (SELECT TOP 1 AccountingExportID FROM GarletorAccountingExports WITH (NOLOCK) WHERE AccountingExportID<" + pReconID.ToString() + " ORDER BY AccountingExportID DESC); DECLARE @DateClosed AS DATETIME; SET @DateClosed = (SELECT DateClosed FROM GarletorAccountingExports WITH (NOLOCK) WHERE AccountingExportID=@Pastel_ExportID); SELECT @Pastel_ExportID,R1.DateClosed,@DateClosed FROM " + GarletorCache.GetSharedTableName("GarletorAccountingExports") + " R1 WITH (NOLOCK) WHERE R1.AccountingExportID=" + pReconID.ToString();
                            break;
                    }
                    DB.CreateCommand(strSQL, null);
                    DB.SetCommandTimeout(0);
                    DbDataReader SQLdta;
                    int iTemp;
                    DateTime dTemp;
                    // The command is only executed when the caller gave no previous ID. If no row
                    // comes back, pPrevReconID stays -1 and both dates keep the struct's defaults,
                    // which also blocks the opening-balance step below.
                    if (pPrevReconID == -1)
                    {
                        pPrevReconID = -1;
                        using (SQLdta = await DB.ExecuteReader())
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                iTemp = await DB.SQLGetId(SQLdta, 0);
                                pPrevReconID = iTemp;
                                dTemp = await DB.SQLGetDateTime(SQLdta, 1);
                                depositLedgerReportData.ReconDate = dTemp;
                                dTemp = await DB.SQLGetDateTime(SQLdta, 2);
                                depositLedgerReportData.PrevReconDate = dTemp;
                            }
                        }
                    }
                    else
                    {
                        depositLedgerReportData.ReconDate = pReconDate;
                        depositLedgerReportData.PrevReconDate = pPrevReconDate;
                    }
                    decimal balances;
                    balances = 0;
                    // An opening balance is only worked out for the whole ledger (pLedgerID 0)
                    // under report type 2 with a known previous recon. It is the deposit closing
                    // balance of the previous recon, and computing that needs the recon before it.
                    if (pLedgerID == 0 && pAccountingReportType == 2 && pPrevReconID != -1)
                    {
                        int prevReconID = -1;
                        DateTime prevReconDate = SqlDateTime.MinValue.Value, reconDate;
                        LedgerMovements moveMentsFor;
                        // For pPrevReconID 0 the lookup is skipped, so prevReconID stays -1 and
                        // prevReconDate keeps SqlDateTime.MinValue. For 55 it might return 53, and
                        // the call below then closes recon 55 against 53, giving recon 57's
                        // opening.
                        if (pPrevReconID > 0)
                        {
                            (reconDate, prevReconID, prevReconDate) = await GetDayEndDates(pPrevReconID);
                        }
                        (_, moveMentsFor) = await GetLedgerTransactions(pPrevReconID, LedgerType.Deposit, prevReconID, prevReconDate, true, false);
                        balances = moveMentsFor.ClosingBal;
                    }
                    // Starts as an empty list so Transactions is non-null even when the procedure
                    // returns no rows; report type 2 replaces it entirely.
                    depositLedgerReportData.Transactions = new List<AccountingTransStruct>();
                    if (pAccountingReportType == 2)
                    {

                        (depositLedgerReportData.Transactions, moveMent) = await GetLedgerTransactions(pReconID, LedgerType.Deposit, pPrevReconID, depositLedgerReportData.PrevReconDate, false, false);
                    }
                    else
                    {

                        // The same pReconID goes in as both start and end recon, and the date
                        // range comes from the dates resolved above rather than from the caller's
                        // parameters.
                        DB.CreateCommand("GetAccountingSummaryTransactions", null);
                        DB.SetCommandType(CommandType.StoredProcedure);
                        DB.AddParameter("@StartSalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                        DB.AddParameter("@SalesReconID", DbType.UInt32, pReconID, ParameterDirection.Input);
                        DB.AddParameter("@LedgerID", DbType.UInt32, pLedgerID, ParameterDirection.Input);
                        DB.AddParameter("@ReportType", DbType.Int32, pAccountingReportType, ParameterDirection.Input);
                        DB.AddParameter("@PrevSalesReconDate", DbType.DateTime, depositLedgerReportData.PrevReconDate, ParameterDirection.Input);
                        DB.AddParameter("@SalesReconDate", DbType.DateTime, depositLedgerReportData.ReconDate, ParameterDirection.Input);
                        DB.SetCommandTimeout(0);
                        using (SQLdta = await DB.ExecuteReader())
                        {
                            try
                            {
                                // Columns are read by position, and 28 to 36 are skipped before
                                // BankDate at 37, so the procedure's column order must match these
                                // indexes exactly.
                                while (await SQLdta.ReadAsync())
                                {
                                    AccountingTransStruct trans = new AccountingTransStruct();
                                    iTemp = await DB.SQLGetId(SQLdta, 0);
                                    trans.TransactionID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 1);
                                    trans.ReservationID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 2);
                                    trans.PaymentTypeID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 3);
                                    trans.ExpenseTypeID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 4);
                                    trans.ReconID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 5);
                                    trans.FromSalesReconID = iTemp;
                                    dTemp = await DB.SQLGetDateTime(SQLdta, 6);
                                    trans.EffectiveDate = dTemp;
                                    decimal decTemp = await DB.SQLGetDecimal(SQLdta, 7);
                                    trans.Amount = decTemp;
                                    string strtemp = await DB.SQLGetString(SQLdta, 8);
                                    trans.Description = strtemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 9);
                                    trans.ReverseReconID = iTemp;
                                    // A row counts as a reversal when the recon that reversed it
                                    // is the one being reported.
                                    trans.IsReversal = (trans.ReverseReconID == pReconID);
                                    // A NULL refund flag reads as false; Convert.ToBoolean accepts
                                    // a bit or a numeric value here.
                                    trans.IsReFund = !SQLdta.IsDBNull(10) && Convert.ToBoolean(SQLdta.GetValue(10));
                                    strtemp = await DB.SQLGetString(SQLdta, 11);
                                    trans.PaymentTypeDescription = strtemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 12);
                                    trans.ToSalesReconID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 13);
                                    trans.RefundID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 14);
                                    trans.CancellationID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 15);
                                    trans.LedgerTypeID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 16);
                                    // Kept only as a local: it decides OrigTranIsDeposit below and
                                    // is not stored on the row.
                                    int origTranResID = iTemp;
                                    trans.Refunded = !SQLdta.IsDBNull(17) && Convert.ToBoolean(SQLdta.GetValue(17));
                                    iTemp = await DB.SQLGetId(SQLdta, 18);
                                    trans.ProductID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 19);
                                    trans.AccountID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 20);
                                    trans.ContactID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 21);
                                    trans.LevyID = iTemp;
                                    iTemp = await DB.SQLGetId(SQLdta, 22);
                                    trans.LevySourceTranID = iTemp;
                                    dTemp = await DB.SQLGetDateTime(SQLdta, 23);
                                    trans.CreatedDate = dTemp;
                                    decTemp = await DB.SQLGetDecimal(SQLdta, 24);
                                    trans.RefundedAmount = decTemp;
                                    decTemp = await DB.SQLGetDecimal(SQLdta, 25);
                                    trans.RefundedNowAmount = decTemp;
                                    dTemp = await DB.SQLGetDateTime(SQLdta, 26);
                                    trans.OrigTranEffectiveDate = dTemp;
                                    decTemp = await DB.SQLGetDecimal(SQLdta, 27);
                                    trans.OrigTranAmount = decTemp;
                                    dTemp = await DB.SQLGetDateTime(SQLdta, 37);
                                    trans.BankDate = dTemp;
                                    // Rows posted under another recon that are not refunds are
                                    // sign-flipped. Reading recon 57, a 500.00 row with ReconID 55
                                    // is stored as -500.00, while a row of recon 57 or a refund
                                    // keeps its sign.
                                    if (trans.ReconID != pReconID && !trans.IsReFund)
                                    {
                                        trans.Amount *= -1;
                                    }
                                    // True only when the original transaction has a positive
                                    // reservation ID and took effect after the previous recon
                                    // date, which was resolved before the procedure ran.
                                    trans.OrigTranIsDeposit = origTranResID > 0 && trans.OrigTranEffectiveDate > depositLedgerReportData.PrevReconDate;
                                    depositLedgerReportData.Transactions.Add(trans);
                                    trans = new AccountingTransStruct();
                                }
                            }
                            catch (Exception)
                            {
                                // Rethrown to the outer handler, which logs it; rows already added
                                // stay in Transactions and are returned.
                                throw;
                            }
                        }
                    }
                    // Stays 0 unless the type-2 whole-ledger branch above computed a previous
                    // closing balance.
                    depositLedgerReportData.DepositLedgerOpening = balances;
                    depositLedgerReportData.ReconID = pReconID;
                }
            }
            catch (Exception ex)
            {
                // Reached for any failure in the lookup, the opening balance or the row reading;
                // the exception is logged, not passed to the caller.
                if (depositLedgerReportData.MinReconID < 0)
                {
                    depositLedgerReportData.MinReconID = 0;
                }
                CustomLogger.CreateLog((int)GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.Unspecified);
            }
            // After a failure this holds only what was filled in before the exception, so callers
            // cannot rely on ReconID or the opening balance being set.
            return (depositLedgerReportData, moveMent);
        }
        /// <summary>
        /// Returns SQL text that truncates a date column to midnight by counting whole days from
        /// day 0 and adding them back. For example, "T.EffectiveDate" becomes DATEADD(dd,
        /// DATEDIFF(dd, 0, T.EffectiveDate), 0), so a 14:30 value maps to 00:00 the same day. The
        /// field text is inserted verbatim.
        /// </summary>
        public static string SQLSetDateNoTimeStr(String pDBField)
        {
            return "DATEADD(dd, DATEDIFF(dd, 0, " + pDBField + "), 0)";
        }

        /// <summary>
        /// Passes -1 and DateTime.MinValue, but the four-argument overload reads only pReconID, so
        /// these values have no effect on the result.
        /// </summary>
        public static async Task<(AccountingReconStruct, LedgerMovements)> GetGuestLedgerReportData(int pReconID)
        {
            (AccountingReconStruct res, LedgerMovements movements) = await GarletorMonthEnds.GetGuestLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue);

            return (res, movements);
        }


        /// <summary>
        /// Only pReconID is used. The dates and the in-house opening balance all come from
        /// GetLedgerTransactions' five-value tuple, and the other parameters are ignored.
        /// </summary>
        public static async Task<(AccountingReconStruct, LedgerMovements)> GetGuestLedgerReportData(int pReconID, DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate)
        {
            LedgerMovements moveMent = new LedgerMovements();

            AccountingReconStruct guestLedgerReportData = new AccountingReconStruct();
            try
            {
                // -1 marks the minimum as not yet found; the catch below raises a negative value
                // to 0.
                guestLedgerReportData.MinReconID = -1;
                List<AccountingTransStruct> transactions;
                decimal guestLedgerOpening;
                DateTime reconDate, prevReconDate;
                (transactions, moveMent, guestLedgerOpening, reconDate, prevReconDate) = await GetLedgerTransactions(pReconID, LedgerType.Guest);

                guestLedgerReportData.Transactions = transactions;
                guestLedgerReportData.ReconDate = reconDate;
                guestLedgerReportData.PrevReconDate = prevReconDate;
                guestLedgerReportData.InHouseLedgerOpening = guestLedgerOpening;
                guestLedgerReportData.ReconID = pReconID;
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and the struct is returned with whatever
                // fields were set before it.
                if (guestLedgerReportData.MinReconID < 0)
                {
                    guestLedgerReportData.MinReconID = 0;
                }
                CustomLogger.CreateLog((int)GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.Unspecified);
            }
            return (guestLedgerReportData, moveMent);
        }
        /// <summary>
        /// Builds a WHERE fragment for in-house rows of pReconID. A row qualifies if it was never
        /// moved to debtors (Debtors_DayEnd 0), or if it was moved in a later recon but posted in
        /// this one. It also qualifies if it was reversed in this recon and is not in the debtor
        /// set that getSQLDebtorString builds. With alias T and recon 57, a row with Debtors_DayEnd
        /// 60 and SalesReconID 57 matches. The inner subquery always uses alias T2.
        /// </summary>
        private static string getSQLInHouseString(string pTableAlias, int pReconID)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("(");
            sb.Append("((" + pTableAlias + ".Debtors_DayEnd = 0) OR ((" + pTableAlias + ".Debtors_DayEnd > " + pReconID.ToString() + ") AND (" + pTableAlias + ".SalesReconID = " + pReconID.ToString() + "))) OR ");
            sb.Append("((" + pTableAlias + ".Reversed_SalesReconID = " + pReconID.ToString() + ") AND (" + pTableAlias + ".TransactionID NOT IN (SELECT TransactionID FROM SdTransactions T2 WITH (NOLOCK) WHERE " + getSQLDebtorString("T2", pReconID) + ")))");
            sb.Append(")");
            return sb.ToString();
        }
        /// <summary>
        /// Builds a WHERE fragment for debtor rows of pReconID. A row qualifies if it moved to
        /// debtors in this recon, or was reversed here after an earlier move or without a
        /// reservation, or was posted here without a reservation and never moved. With recon 57, a
        /// row reversed in 57 with Debtors_DayEnd 40 matches, while one with Debtors_DayEnd 0 and a
        /// reservation does not.
        /// </summary>
        private static string getSQLDebtorString(string pTableAlias, int pReconID)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("(");
            sb.Append("(" + pTableAlias + ".Debtors_DayEnd = " + pReconID.ToString() + ") OR ");
            sb.Append("((" + pTableAlias + ".Reversed_SalesReconID = " + pReconID.ToString() + ") AND (((" + pTableAlias + ".Debtors_DayEnd > 0) AND (" + pTableAlias + ".Debtors_DayEnd < " + pReconID.ToString() + ")) OR (" + pTableAlias + ".ReservationID IS NULL))) OR ");
            sb.Append("((" + pTableAlias + ".Debtors_DayEnd = 0) AND (" + pTableAlias + ".ReservationID IS NULL) AND (" + pTableAlias + ".SalesReconID = " + pReconID.ToString() + "))");
            sb.Append(")");
            return sb.ToString();
        }
        /// <summary>
        /// Passes -1 and DateTime.MinValue, which the four-argument overload ignores.
        /// </summary>
        public static async Task<(AccountingReconStruct, LedgerMovements)> GetDebtorLedgerReportData(int pReconID)
        {
            return (await GetDebtorLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue));
        }

        /// <summary>
        /// As with the guest ledger, only pReconID is used; the dates and the debtor opening
        /// balance come from GetLedgerTransactions.
        /// </summary>
        public static async Task<(AccountingReconStruct, LedgerMovements)> GetDebtorLedgerReportData(int pReconID, DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate)
        {
            LedgerMovements moveMent = new LedgerMovements();
            AccountingReconStruct debtorsLedgerReportData = new AccountingReconStruct();
            try
            {
                decimal debtorLedgerOpening;
                DateTime reconDate, prevReconDate;

                (debtorsLedgerReportData.Transactions, moveMent, debtorLedgerOpening, reconDate, prevReconDate) = await GetLedgerTransactions(pReconID, LedgerType.Debtor);

                debtorsLedgerReportData.ReconDate = reconDate;
                debtorsLedgerReportData.PrevReconDate = prevReconDate;
                debtorsLedgerReportData.DebtorLedgerOpening = debtorLedgerOpening;
                debtorsLedgerReportData.ReconID = pReconID;
            }
            catch (Exception ex)
            {
                // Lifts an unset negative minimum to 0 before logging; the struct is still
                // returned, not thrown.
                if (debtorsLedgerReportData.MinReconID < 0)
                {
                    debtorsLedgerReportData.MinReconID = 0;
                }
                CustomLogger.CreateLog((int)GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.Unspecified);
            }
            return (debtorsLedgerReportData, moveMent);
        }

        /// <summary>
        /// The CTE picks the recon with the highest ID below pReconID and cross-joins it with the
        /// current recon's row. If either side is empty the join yields no row, so the method
        /// returns -1 with SqlDateTime.MinValue for both dates. For example, recons 53, 55 and 57
        /// with pReconID 57 give (date of 57, 55, date of 55).
        /// </summary>
        public static async Task<(DateTime ReconDate, int PrevReconID, DateTime PrevReconDate)> GetDayEndDates(int pReconID)
        {
            string strSQL;
            DateTime reconDate = SqlDateTime.MinValue.Value, prevReconDate = SqlDateTime.MinValue.Value;
            int prevReconID = -1;

            strSQL = string.Format(@"WITH PreviousRecon AS (
										SELECT TOP 1 SalesReconID, SalesReconDate
										FROM {0} WITH (NOLOCK)
										WHERE SalesReconID < {1}
										ORDER BY SalesReconID DESC
									)
									SELECT 
										p.SalesReconID AS PrevReconID,
										p.SalesReconDate AS PrevReconDate,
										c.SalesReconDate AS CurrentReconDate
									FROM {2} c WITH (NOLOCK)
									CROSS JOIN PreviousRecon p
									WHERE c.SalesReconID = {3};
									",
									GarletorCache.GetSharedTableName("SdSalesRecon"),   // {0}
									pReconID,                                       // {1}
									GarletorCache.GetSharedTableName("SdSalesRecon"),   // {2}
									pReconID                                       // {3}
				);
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(strSQL, null);
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLData = await DB.ExecuteReader())
                {
                    if (await SQLData.ReadAsync())
                    {
                        prevReconID = await DB.SQLGetId(SQLData, 0);
                        prevReconDate = await DB.SQLGetDateTime(SQLData, 1);
                        reconDate = await DB.SQLGetDateTime(SQLData, 2);
                    }
                }
                // The tuple order (current date, previous ID, previous date) differs from the
                // column order read above, so callers must deconstruct by this order.
                return (reconDate, prevReconID, prevReconDate);
            }
        }

        /// <summary>
        /// Returns the deposit, in-house and debtor movement totals for one recon in a single
        /// database call. pReconID -1 returns three zeros without opening a connection.
        /// </summary>
        public static async Task<(decimal depMovement, decimal iHMovement, decimal aRMovement)> GetLedgerMovements(
            int pReconID)
        {
            decimal depMovement = 0, iHMovement = 0, aRMovement = 0;
            if (pReconID == -1)
                return (depMovement, iHMovement, aRMovement);
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The batch finds the previous recon as the MAX ID below @ReconID and calls
                    // GetLedgerTransactions with @AllLedgerMovements = 1. Only the three movement
                    // outputs are selected; the other output variables are discarded. If the TRY
                    // block fails, its CATCH selects nothing, so no row is read and all three
                    // values stay 0.
                    string strSQL = @"
										BEGIN TRY
											DECLARE @DepMovement	DECIMAL(18,2) = 0;
											DECLARE @IHMovement	DECIMAL(18,2) = 0;
											DECLARE @ARMovement	DECIMAL(18,2) = 0;
											DECLARE @PrevReconID	INT = (SELECT MAX(SalesReconID) FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<@ReconID);
											DECLARE @ClosingBal						DECIMAL(18,2);
											DECLARE @TransferredtoARDR		DECIMAL(18,2);
											DECLARE @TransferredtoARCR		DECIMAL(18,2);
											DECLARE @Sales								DECIMAL(18,2);
											DECLARE @Expenses							DECIMAL(18,2);
											DECLARE @DepositsReceived			DECIMAL(18,2);
											DECLARE @DepositsApplied			DECIMAL(18,2);
											DECLARE @Payments							DECIMAL(18,2);
											DECLARE @Refunds							DECIMAL(18,2);

											/*All three ledgers in one call: the setup runs once instead of once per ledger*/
											EXECUTE [dbo].[GetLedgerTransactions]
												@ReconID, @PrevReconID, 0, 1, 0,
												@ClosingBal OUTPUT, @TransferredtoARDR OUTPUT, @TransferredtoARCR OUTPUT,
												@Sales OUTPUT, @Expenses OUTPUT, @DepositsReceived OUTPUT,
												@DepositsApplied OUTPUT, @Payments OUTPUT, @Refunds OUTPUT,
												@AllLedgerMovements = 1, @DepMovement = @DepMovement OUTPUT, @IHMovement = @IHMovement OUTPUT, @ARMovement = @ARMovement OUTPUT;

											SELECT @DepMovement, @IHMovement, @ARMovement;
										END TRY
										BEGIN CATCH
										END CATCH
										";
                    DB.CreateCommand(strSQL, null);
                    // @ReconID is the only parameter bound; the batch uses it both for the
                    // previous-recon lookup and as the procedure's first argument.
                    DB.AddParameter("@ReconID", System.Data.DbType.Int32, pReconID, System.Data.ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(false))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            depMovement = await DB.SQLGetDecimal(SQLdta, 0);
                            iHMovement = await DB.SQLGetDecimal(SQLdta, 1);
                            aRMovement = await DB.SQLGetDecimal(SQLdta, 2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the method still returns, giving zeros for any values
                // not read before the failure.
                CustomLogger.CreateLog((int)GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.Unspecified);
            }
            return (depMovement, iHMovement, aRMovement);
        }
    }
}
