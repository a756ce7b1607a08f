/*
 * Loads trial balance data for one month-end or sales reconciliation period, chosen by pIsMonthEnd
 * and identified by pReconID. GetTrialBalanceReportData builds three SQL texts against the shared
 * tables named through SdlCache, then runs them in turn on a single database handle. The first
 * query fills one AccountingTransStruct per transaction row. The second fills guest ledger totals
 * and the opening balances stored on the period. The third fills the allocated and unallocated
 * accounts-receivable payment totals. All totals go into one TBLedgerBalances object that is
 * attached to the result only after every reader finishes, and any failure is logged and rethrown
 * wrapped.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Infrastructure.Common.Constants;

namespace BelraBex
{
    public partial class GarletorMonthEnds
    {
        /// <summary>
        /// Returns the period's transactions and ledger balances. The flag switches every period
        /// column, table and date between month-end and sales reconciliation, so pReconID must be
        /// an ID of the matching kind.
        /// </summary>
        public static async Task<TrialBalanceStruct> GetTrialBalanceReportData(int pReconID, bool pIsMonthEnd)
        {
            TrialBalanceStruct trialBalanceReportData = new TrialBalanceStruct();
            TBLedgerBalances LedgerBalances = new TBLedgerBalances();

            // Only these seven totals are reset here; the opening balances and AR totals keep
            // whatever the constructor gives them until the readers below assign them.
            LedgerBalances.Charges = 0;
            LedgerBalances.ChargeReversals = 0;
            LedgerBalances.Expenses = 0;
            LedgerBalances.ExpenseReversals = 0;
            LedgerBalances.Payments = 0;
            LedgerBalances.PaymentReversals = 0;
            LedgerBalances.Deposits = 0;

            trialBalanceReportData.Transactions = new List<AccountingTransStruct>();

            // The reader below reads these columns by index 0 to 15, so inserting a column shifts
            // every later index. Amount and Tax1 each add the value from the levy row whose
            // LevySource_TransactionID points at this transaction, and ISNULL turns a missing
            // value into 0. For example, an amount of 100 with a levy row of 5 reads as 105. GL
            // code and description are matched on payment type, expense type or product, or on
            // levy when the row has no product.
            string sqlStr = "SELECT "
                + (pIsMonthEnd ? "T.MonthEndID" : "T.SalesReconID")
                + ",T.TransactionID,T.AccountID,T.ProductID,T.ExpenseTypeID,T.PaymentTypeID,T.InvoiceID,T.DateEffective,"
                + "ISNULL(T.Amount,0) + ISNULL((SELECT L.Amount FROM " + SdlCache.GetSharedTableName("SdTransactions") + " L WITH (NOLOCK) WHERE L.LevySource_TransactionID = T.TransactionID),0),"
                + "(SELECT G.GLAccount FROM " + SdlCache.GetSharedTableName("SdlGlCodes") + " G WITH (NOLOCK) WHERE "
                + "(T.PaymentTypeID IS NOT NULL AND G.PaymentTypeID = T.PaymentTypeID) OR "
                + "(T.ExpenseTypeID IS NOT NULL AND G.ExpenseTypeID = T.ExpenseTypeID) OR "
                + "(T.ProductID IS NOT NULL AND G.ProductID = T.ProductID) OR "
                + "(T.ProductID IS NULL AND T.LevyID IS NOT NULL AND G.LevyID = T.LevyID)),"
                + "(SELECT G.GLAccountDescription FROM " + SdlCache.GetSharedTableName("SdlGlCodes") + " G WITH (NOLOCK) WHERE "
                + "(T.PaymentTypeID IS NOT NULL AND G.PaymentTypeID = T.PaymentTypeID) OR "
                + "(T.ExpenseTypeID IS NOT NULL AND G.ExpenseTypeID = T.ExpenseTypeID) OR "
                + "(T.ProductID IS NOT NULL AND G.ProductID = T.ProductID) OR "
                + "(T.ProductID IS NULL AND T.LevyID IS NOT NULL AND G.LevyID = T.LevyID)),"
                + "ISNULL(T.Tax1,0) + ISNULL((SELECT L.Tax1 FROM " + SdlCache.GetSharedTableName("SdTransactions") + " L WITH (NOLOCK) WHERE L.LevySource_TransactionID = T.TransactionID),0),T.Tax1Perc,T.Comments";

            // Column 14 is 0 when the row has no Cancel_TransactionID, or when its own period ID
            // is lower than that of the referenced transaction, and 1 otherwise. A row in period
            // 12 that references one in period 15 gives 0, but referencing period 10 gives 1. Here
            // a missing MonthEndID on the referenced row makes the comparison unknown, so the CASE
            // falls to 1.
            if (pIsMonthEnd)
            {
                sqlStr += ",(SELECT CASE WHEN ((T.Cancel_TransactionID IS NULL) OR (T.MonthEndID < (SELECT MonthEndID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " SDT WITH (NOLOCK) WHERE SDT.TransactionID = T.Cancel_TransactionID))) THEN (SELECT 0) ELSE (SELECT 1) END) AS 'IsReversal'";
            }
            else
            {
                // ISNULL makes a missing SalesReconID on the referenced row compare as 0, so for
                // positive IDs the row is flagged as a reversal.
                sqlStr += ",(SELECT CASE WHEN ((T.Cancel_TransactionID IS NULL) OR (T.SalesReconID < ISNULL((SELECT SalesReconID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " SDT WITH (NOLOCK) WHERE SDT.TransactionID = T.Cancel_TransactionID),0))) THEN (SELECT 0) ELSE (SELECT 1) END) AS 'IsReversal'";
            }

            // Column 15 is 1 only for payment rows whose payment type has ShowRefund set; the
            // literal for true comes from DatabaseHandler.SQLBoolean.
            sqlStr += ", (SELECT CASE WHEN ((T.PaymentTypeID IS NOT NULL) AND (T.PaymentTypeID IN (SELECT SdlPaymentTypes.PaymentTypeID FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.ShowRefund="
                + DatabaseHandler.SQLBoolean(true) + "))) THEN (SELECT 1) ELSE (SELECT 0) END)";

            // Levy rows are not selected as rows of their own, because their amount and tax are
            // already folded into their source transaction by the subqueries above.
            sqlStr += " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.LevyID IS NULL AND ";
            // A row is selected when any of three conditions holds. It belongs to this period. Or
            // it belongs to an earlier period, cancels nothing, is a payment, and its effective
            // date lies after the date of the highest-numbered earlier period and before this
            // period's date. Or its Cancel_TransactionID refers to a transaction in this period,
            // whatever period the row itself has. With no earlier period, the previous-date
            // subquery is NULL and the carry-over condition matches nothing.
            if (pIsMonthEnd)
            {
                sqlStr += "((T.MonthEndID = " + pReconID.ToString() + ") OR ((T.MonthEndID < " + pReconID.ToString() + ") AND ((T.Cancel_TransactionID IS NULL) AND (T.PaymentTypeID IS NOT NULL)"
                + " AND (T.DateEffective > (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM "
                + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + pReconID.ToString() + " ORDER BY ME.MonthEndID DESC)))"
                + " AND (T.DateEffective < (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = "
                + pReconID.ToString() + "))) OR ((T.Cancel_TransactionID IS NOT NULL) AND (T.Cancel_TransactionID IN (SELECT S.TransactionID FROM "
                + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.MonthEndID = " + pReconID.ToString() + ")))))";

            }
            else
            {
                // This is the same rule for sales reconciliations, except that the upper date
                // bound is inclusive, where the month-end version uses a strict less-than.
                sqlStr += "((T.SalesReconID = " + pReconID.ToString() + ") OR ((T.SalesReconID < " + pReconID.ToString() + ") AND ((T.Cancel_TransactionID IS NULL) AND (T.PaymentTypeID IS NOT NULL)"
                + " AND (T.DateEffective > (SELECT SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " S WITH (NOLOCK) WHERE S.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM "
                + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + pReconID.ToString() + " ORDER BY SR.SalesReconID DESC)))"
                + " AND (T.DateEffective <= (SELECT SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " M WITH (NOLOCK) WHERE M.SalesReconID = "
                + pReconID.ToString() + "))) OR ((T.Cancel_TransactionID IS NOT NULL) AND (T.Cancel_TransactionID IN (SELECT S.TransactionID FROM "
                + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.SalesReconID = " + pReconID.ToString() + ")))))";
            }

            // @CurrentDate holds this period's date and bounds the guest ledger rows and the
            // BankDate test below.
            string guestLedgerSQLstr = "DECLARE @CurrentDate AS DATETIME; SET @CurrentDate = " + (pIsMonthEnd ? "(SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + pReconID.ToString() + ");" : "(SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + pReconID.ToString() + ");");
            // Each sum filters S on the outer row's TransactionID, so it describes that single
            // transaction, and a category it does not match yields NULL. Column 6 repeats the
            // payments filter with BankDate before @CurrentDate and is read into Deposits. Columns
            // 7 to 9 come from the period row itself, so they are the same on every returned row.
            guestLedgerSQLstr += " SELECT (SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.ProductID IS NOT NULL AND S.ExpenseTypeID IS NULL AND S.PaymentTypeID IS NULL AND S.Cancel_TransactionID IS NULL) AS 'Charges',"
                + "(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.ProductID IS NOT NULL AND S.ExpenseTypeID IS NULL AND S.PaymentTypeID IS NULL AND S.Cancel_TransactionID IS NOT NULL) AS 'Charge Reversals',"
                + "(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.ExpenseTypeID IS NOT NULL AND S.Cancel_TransactionID IS NULL) AS 'Expenses',"
                + "(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.ExpenseTypeID IS NOT NULL AND S.Cancel_TransactionID IS NOT NULL) AS 'Expense Reversals',"
                + "(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.PaymentTypeID IS NOT NULL AND S.Cancel_TransactionID IS NULL) AS 'Payments',"
                + "(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.PaymentTypeID IS NOT NULL AND S.Cancel_TransactionID IS not NULL) AS 'Payment Reversals',"
                + "(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.PaymentTypeID IS NOT NULL AND S.Cancel_TransactionID IS NULL AND S.BankDate < @CurrentDate) AS 'Payments',"
                + "(SELECT TB_GuestLedgerOpeningBalance FROM " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") + " M WITH (NOLOCK) WHERE M." + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + "),"
                + "(SELECT TB_Opening FROM " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") + " M WITH (NOLOCK) WHERE M." + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + "),"
                + "(SELECT TB_HotelOpeningBalance FROM " + SdlCache.GetSharedTableName(pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon") + " M WITH (NOLOCK) WHERE M." + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + ")";

            guestLedgerSQLstr += " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE ";
            // Month-end rows must fall after the previous month end's date and on or before
            // @CurrentDate. They also need no invoice issued by then: a missing invoice or
            // IssueDate makes the subquery NULL and passes. The sales branch keeps the date window
            // but has no invoice test.
            if (pIsMonthEnd)
                guestLedgerSQLstr += "T.MonthEndID = " + pReconID.ToString() + " AND T.DateEffective <= @CurrentDate AND T.DateEffective > (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + pReconID.ToString() + " ORDER BY ME.MonthEndID DESC))"
                    + " AND (((SELECT IssueDate FROM " + SdlCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) IS NULL) OR ((SELECT IssueDate FROM " + SdlCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) > @CurrentDate))";
            else
                guestLedgerSQLstr += "T.SalesReconID = " + pReconID.ToString() + " AND T.DateEffective <= @CurrentDate AND T.DateEffective > (SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + pReconID.ToString() + " ORDER BY SR.SalesReconID DESC))";

            // Splits this period's uncancelled account transactions into invoice-linked amounts
            // (Allocated) and unlinked amounts (Un-Allocated), again summed per transaction row.
            string ARLedgerSQLstr = "SELECT (SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND InvoiceID IS NOT NULL) AS 'Allocated',"
                                    + "(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND InvoiceID IS NULL) AS 'Un-Allocated'"
                                    + " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE " + (pIsMonthEnd ? "T.MonthEndID = " + pReconID.ToString() : "T.SalesReconID = " + pReconID.ToString())
                                    + " AND T.AccountID IS NOT NULL AND T.Cancel_TransactionID IS NULL";
            try
            {
                // One handle runs all three commands in sequence, and each reader is disposed by
                // its using block before the next CreateCommand is issued.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlStr);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // Every returned row becomes one entry, so an empty result leaves
                        // Transactions as the empty list created above.
                        while (await SQLdta.ReadAsync())
                        {
                            var accStruct = new AccountingTransStruct();
                            // Index 0 is MonthEndID or SalesReconID, depending on the mode the
                            // query was built for.
                            accStruct.ReconID = await DB.SQLGetId(SQLdta, 0);
                            accStruct.TransactionID = await DB.SQLGetId(SQLdta, 1);
                            accStruct.AccountID = await DB.SQLGetId(SQLdta, 2);
                            accStruct.ProductID = await DB.SQLGetId(SQLdta, 3);
                            accStruct.ExpenseTypeID = await DB.SQLGetId(SQLdta, 4);
                            accStruct.PaymentTypeID = await DB.SQLGetId(SQLdta, 5);

                            accStruct.InvoiceID = await DB.SQLGetId(SQLdta, 6);

                            accStruct.EffectiveDate = await DB.SQLGetDateTime(SQLdta, 7);

                            accStruct.Amount = await DB.SQLGetDecimal(SQLdta, 8);

                            string glCode = await DB.SQLGetString(SQLdta, 9);
                            string glDesc = await DB.SQLGetString(SQLdta, 10);

                            accStruct.GLCode = glCode;
                            accStruct.GLDescription = glDesc;

                            accStruct.TaxAmount = await DB.SQLGetDecimal(SQLdta, 11);
                            accStruct.TaxPercentage = DBUtils.SQLGetDouble(SQLdta[12]);
                            // Amount and TaxAmount both include the levy row, and Amount is stored
                            // net of tax: a gross 115 with tax 15 is kept as 100.
                            accStruct.Amount = accStruct.Amount - accStruct.TaxAmount;
                            accStruct.Description = await DB.SQLGetString(SQLdta, 13);
                            // A NULL in column 14 or 15 counts as false instead of reaching
                            // Convert.ToBoolean.
                            accStruct.IsReversal = (!await SQLdta.IsDBNullAsync(14)) && Convert.ToBoolean(SQLdta.GetValue(14));
                            accStruct.IsReFund = (!await SQLdta.IsDBNullAsync(15)) && Convert.ToBoolean(SQLdta.GetValue(15));

                            trialBalanceReportData.Transactions.Add(accStruct);
                        }
                    }

                    DB.CreateCommand(guestLedgerSQLstr);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first returned row is read; with no rows the seven totals keep
                        // the zeros set above.
                        if (await SQLdta.ReadAsync())
                        {
                            decimal decVal = await DB.SQLGetDecimal(SQLdta, 0);
                            LedgerBalances.Charges = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 1);
                            LedgerBalances.ChargeReversals = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 2);
                            LedgerBalances.Expenses = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 3);
                            LedgerBalances.ExpenseReversals = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 4);
                            LedgerBalances.Payments = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 5);
                            LedgerBalances.PaymentReversals = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 6);
                            LedgerBalances.Deposits = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 7);
                            LedgerBalances.OpeningBalance = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 8);
                            LedgerBalances.TBOpeningBalance = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 9);
                            LedgerBalances.HotelOpeningBalance = decVal;
                        }
                    }

                    DB.CreateCommand(ARLedgerSQLstr);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // As with the guest ledger query, only the first row's Allocated and
                        // Un-Allocated values are used.
                        if (await SQLdta.ReadAsync())
                        {
                            decimal decVal = await DB.SQLGetDecimal(SQLdta, 0);
                            LedgerBalances.ARAllocatedPayments = decVal;

                            decVal = await DB.SQLGetDecimal(SQLdta, 1);
                            LedgerBalances.ARUnAllocatedPayments = decVal;
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                // Logs against the active venue, then rethrows with the original exception as the
                // inner one, so a failure never returns a partly filled result.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", excep);
                throw new Exception("Could not load Trial Balance Data", excep);
            }
            // Reached only after all three readers succeed, so LedgerBalances is attached exactly
            // once per successful call.
            trialBalanceReportData.LedgerBalances = LedgerBalances;

            

            return trialBalanceReportData;
        }

    }
}
