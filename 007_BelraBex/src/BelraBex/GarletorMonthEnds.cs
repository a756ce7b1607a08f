/*
 * Builds the data for an accounting summary export from database queries. One method reads a
 * single balances row from caller-supplied SQL. The other first looks up the current and previous
 * month-end dates for a reconciliation ID. It passes them as parameters to caller-supplied
 * transaction SQL and maps each row into an AccountingTransStruct. A second pass then enriches
 * each record with follow-up queries: it resolves the original transaction of refunds and
 * cancellations, totals original payments and estimates refunded amounts. Each method opens one
 * database handler and runs its commands one after another on it, disposing each reader before the
 * next CreateCommand.
 */
using System;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Structs;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlTypes;

    public partial class GarletorMonthEnds
    {
        /// <summary>
        /// Runs balancesSQLstr unchanged and maps the first row by column position: 0 debtor, 1
        /// opening balance, 2 closing balance, then close, previous close and from dates in 3 to 5.
        /// The SQL must return its columns in that order.
        /// </summary>
        private static async Task<AccountingExportBalances> getAccountingSummaryBalances(string balancesSQLstr)
        {
            // A default instance is returned when the query yields no row, so callers get an empty
            // balances object rather than null.
            var Balances = new AccountingExportBalances();
            using (var DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
            {
                DB.CreateCommand(balancesSQLstr);
                // Only the first row is consumed; any further rows the SQL returns are ignored.
                using (var SQLdta = await DB.ExecuteReader())
                    if (await SQLdta.ReadAsync())
                    {
                        Balances = new AccountingExportBalances();

                        var S = await DB.SQLGetString(SQLdta,
                            0); //Debtor
                        Balances.Debtor = S;
                        var D = await DB.SQLGetDecimal(SQLdta,
                            1); //OpeningBalance
                        Balances.OpeningBalance = D;
                        D = await DB.SQLGetDecimal(SQLdta,
                            2); //ClosingBalance
                        Balances.ClosingBalance = D;
                        var DT =
                            await DB.SQLGetDateTime(SQLdta,
                                3); //CloseDate
                        Balances.CloseDate = DT;
                        DT = await DB.SQLGetDateTime(SQLdta,
                            4); //PrevCloseDate
                        Balances.PrevCloseDate = DT;
                        DT = await DB.SQLGetDateTime(SQLdta,
                            5); //FromDate
                        Balances.FromDate = DT;
                    }
            }

            return Balances;
        }

        private static async Task<List<AccountingTransStruct>> getAccountingSummaryTransactions(string SQLstr,
            int pReconID, ReportAccountingType pType)
        {
            var Transactions = new List<AccountingTransStruct>();
            using (var DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
            {
                // The first column is the date of the month end whose ID equals pReconID. The
                // second is the date of the highest lower ID. For example, with IDs 10, 11 and 12
                // and pReconID 12, the second column is the date of 11. With no lower ID,
                // @MonthEndDate stays NULL.
                var sql =
                    $"DECLARE @MonthEndDate AS DATETIME; SET @MonthEndDate = (SELECT TOP 1 MonthEndDate FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID<{pReconID} ORDER BY MonthEndID DESC); SELECT R1.MonthEndDate,@MonthEndDate FROM {GarletorCache.GetSharedTableName("GarletorMonthEnds")} R1 WITH (NOLOCK) WHERE R1.MonthEndID={pReconID}";
                DB.CreateCommand(sql);
                // Both the date lookup and the main transaction query set the same zero timeout on
                // the handler before executing.
                DB.SetCommandTimeout(0);
                // SqlDateTime.MinValue is the sentinel for an unknown date. It is passed on as-is
                // when the lookup returns no row. The same sentinel is compared against later for
                // ReturnedDate and OrigTranCloseDate.
                var ReconDate = SqlDateTime.MinValue.Value;
                var PrevReconDate = SqlDateTime.MinValue.Value;
                using (var SQLdta = await DB.ExecuteReader())
                    if (await SQLdta.ReadAsync())
                    {
                        var DT = await DB.SQLGetDateTime(SQLdta,
                            0);
                        ReconDate = DT;
                        DT = await DB.SQLGetDateTime(SQLdta,
                            1);
                        PrevReconDate = DT;
                    }

                // The main query reuses the handler after the date reader is disposed. The timeout
                // and both date parameters are set after CreateCommand, so they apply to this
                // command.
                DB.CreateCommand(SQLstr);
                DB.SetCommandTimeout(0);
                DB.AddParameter("@SalesReconDate", DbType.DateTime,
                    ReconDate, ParameterDirection.Input);
                DB.AddParameter("@PrevSalesReconDate", DbType.DateTime,
                    PrevReconDate, ParameterDirection.Input);
                using (var SQLdta = await DB.ExecuteReader())
                {
                    // Each row becomes one record, appended in reader order. All reads are by
                    // ordinal, so changing the column order in SQLstr silently shifts every field.
                    while (await SQLdta.ReadAsync())
                    {
                        var data = new AccountingTransStruct();
                        var S = await DB.SQLGetString(SQLdta, 1); //GLCode
                        data.GLCode = S;
                        S = await DB.SQLGetString(SQLdta, 2); //GLDescription
                        data.GLDescription = S;
                        var D = await DB.SQLGetDecimal(SQLdta, 3); //Amount
                        data.Amount = D;
                        D = await DB.SQLGetDecimal(SQLdta, 4); //TaxAmount
                        data.TaxAmount = D;
                        // The tax percentage is read through an extension on the raw column value
                        // rather than through the handler like the other numeric columns.
                        data.TaxPercentage = SQLdta[5].SQLGetDouble(); //TaxPercentage
                        var I = await DB.SQLGetId(SQLdta, 6); //PaymentTypeID
                        data.PaymentTypeID = I;
                        I = await DB.SQLGetId(SQLdta, 7); //ExpenseTypeID
                        data.ExpenseTypeID = I;
                        I = await DB.SQLGetId(SQLdta, 8); //InvoiceID
                        data.InvoiceID = I;
                        I = await DB.SQLGetId(SQLdta, 9); //ProductID
                        data.ProductID = I;
                        I = await DB.SQLGetId(SQLdta, 10); //CreditNoteID
                        data.CreditNoteID = I;
                        S = await DB.SQLGetString(SQLdta, 11); //Description
                        data.Description = S;
                        // Boolean columns are read the same way throughout: DBNull gives false,
                        // and any other value goes through Convert.ToBoolean. Bit or bool values,
                        // non-zero numbers and "True"/"False" strings all convert.
                        var B = !await SQLdta.IsDBNullAsync(12) && Convert.ToBoolean(SQLdta.GetValue(12));
                        data.IsReFund = B;
                        I = await DB.SQLGetId(SQLdta, 13); //TransactionID
                        data.TransactionID = I;
                        var DT = await DB.SQLGetDateTime(SQLdta, 14); //EffectiveDate
                        data.EffectiveDate = DT;
                        DT = await DB.SQLGetDateTime(SQLdta, 15); //BankDate
                        data.BankDate = DT;
                        DT = await DB.SQLGetDateTime(SQLdta, 16); //CreatedDate
                        data.CreatedDate = DT;
                        I = await DB.SQLGetId(SQLdta, 17); //ReservationID
                        data.ReservationID = I;
                        I = await DB.SQLGetId(SQLdta, 18); //AccountID
                        data.AccountID = I;
                        S = await DB.SQLGetString(SQLdta, 19); //CompanyName
                        data.CompanyName = S;
                        S = await DB.SQLGetString(SQLdta, 20); //GuestName
                        data.GuestName = S;
                        B = !await SQLdta.IsDBNullAsync(21) && Convert.ToBoolean(SQLdta.GetValue(21));
                        data.IsReversal = B;
                        // Reversals are stored with both amounts negated. For example, Amount 150
                        // and TaxAmount 15 become -150 and -15. Every later sign test on Amount,
                        // such as the credit-transfer check and the refund cap, sees the negated
                        // value.
                        if (data.IsReversal)
                        {
                            data.Amount *= decimal.MinusOne;
                            data.TaxAmount *= decimal.MinusOne;
                        }

                        I = await DB.SQLGetId(SQLdta, 22); //LevyID
                        data.LevyID = I;
                        I = await DB.SQLGetId(SQLdta, 23); //ReconID
                        data.ReconID = I;
                        I = await DB.SQLGetId(SQLdta, 24); //DebtorsDayEnd
                        data.DebtorsDayEnd = I;
                        I = await DB.SQLGetId(SQLdta, 25); //InHouseDayEnd
                        data.InHouseDayEnd = I;
                        // When the main GL code is empty, column 26 is used instead. "Undefined"
                        // is used only if both are empty, and the description gets the same
                        // fallback.
                        if (string.IsNullOrEmpty(data.GLCode))
                        {
                            var gl = await DB.SQLGetString(SQLdta, 26); //GLNumber (if any)
                            if (string.IsNullOrEmpty(gl))
                                data.GLCode = "Undefined";
                            else
                                data.GLCode = gl;
                        }

                        if (string.IsNullOrEmpty(data.GLDescription)) data.GLDescription = "Undefined";
                        DT = await DB.SQLGetDateTime(SQLdta, 27); //ReturnedDate
                        data.ReturnedDate = DT;
                        // IsReturned is true whenever the returned date differs from the
                        // SqlDateTime.MinValue sentinel.
                        data.IsReturned = data.ReturnedDate != SqlDateTime.MinValue.Value;
                        I = await DB.SQLGetId(SQLdta, 28); //TaxID
                        data.TaxID = I;
                        I = await DB.SQLGetId(SQLdta, 29); //PosRevenueID
                        data.PosRevenueID = I;
                        // Zero and negative revenue IDs are both normalised to -1, so later code
                        // needs only one "none" value.
                        if (data.PosRevenueID <= 0) data.PosRevenueID = -1;
                        I = await DB.SQLGetId(SQLdta, 30); //RefundID
                        data.RefundID = I;
                        I = await DB.SQLGetId(SQLdta, 31); //CancellationID
                        data.CancellationID = I;
                        I = await DB.SQLGetId(SQLdta, 32); //OrigTranDebtorsDayEnd
                        data.OrigTranDebtorsDayEnd = I;
                        I = await DB.SQLGetId(SQLdta, 33); //OrigTranReconID
                        data.OrigTranReconID = I;
                        B = !await SQLdta.IsDBNullAsync(34) && Convert.ToBoolean(SQLdta.GetValue(34));
                        data.Refunded = B;
                        B = !await SQLdta.IsDBNullAsync(35) && Convert.ToBoolean(SQLdta.GetValue(35));
                        data.CreditNotePaid = B;
                        I = await DB.SQLGetId(SQLdta, 36); //ContactID
                        data.ContactID = I;
                        I = await DB.SQLGetId(SQLdta, 37); //LevySourceTranID
                        data.LevySourceTranID = I;
                        I = await DB.SQLGetId(SQLdta, 38); //ReverseReconID
                        data.ReverseReconID = I;
                        DT = await DB.SQLGetDateTime(SQLdta, 39); //OrigTranEffectiveDate
                        data.OrigTranEffectiveDate = DT;
                        DT = await DB.SQLGetDateTime(SQLdta, 40); //OrigTranCloseDate
                        data.OrigTranCloseDate = DT;
                        D = await DB.SQLGetDecimal(SQLdta, 41); //RefundedAmount
                        data.RefundedAmount = D;
                        D = await DB.SQLGetDecimal(SQLdta, 42); //OrigTranAmount
                        data.OrigTranAmount = D;
                        B = !await SQLdta.IsDBNullAsync(43) && Convert.ToBoolean(SQLdta.GetValue(43));
                        data.OrigTranIsDeposit = B;
                        DT = await DB.SQLGetDateTime(SQLdta, 44); //DateChanged
                        data.DateChanged = DT;
                        var g = await DB.SQLGetGuid(SQLdta, 45); //OrigTranGUID
                        data.OrigTranGUID = g;
                        // After this loop every row is in the list; the second pass below only
                        // changes records already in it.
                        Transactions.Add(data);
                    }
                }

                // The enrichment pass runs extra queries per record, one after another on the same
                // handler. Records that are neither payments nor product 3 are only written back
                // unchanged.
                if (!GarletorCache.ListIsNullOrEmpty(Transactions))
                {
                    for (var i = 0; i < Transactions.Count; i++)
                    {
                        var data = (AccountingTransStruct)Transactions[i];
                        // A reversal that is not itself tied to a refund gets OrigTranCloseDate
                        // from the GarletorMonthEnds row for its own ReconID, whatever pType is.
                        // If no row matches, the value read from the main query is kept.
                        if (data.RefundID <= 0 && data.IsReversal)
                        {
                            //Reversed transaction, use the reconid assigned to the reversal
                            sql =
                                $"SELECT M.MonthEndDate FROM {GarletorCache.GetSharedTableName("GarletorMonthEnds")} M WITH (NOLOCK) WHERE M.MonthEndID={data.ReconID}";
                            DB.CreateCommand(sql);
                            using (var SQLdta = await DB.ExecuteReader())
                                if (await SQLdta.ReadAsync())
                                {
                                    var DT =
                                        await DB.SQLGetDateTime(SQLdta,
                                            0);
                                    data.OrigTranCloseDate = DT; //MonthEndDate
                                }
                        }

                        // This branch is for records with a payment type. For type 31 on a
                        // reservation with a negative (possibly reversal-negated) amount, IsReFund
                        // is cleared before any of the checks below.
                        if (data.PaymentTypeID > 0)
                        {
                            //payment or refund transaction
                            if (data.PaymentTypeID == 31 && data.ReservationID > 0 &&
                                data.Amount < decimal.Zero)
                                //Credit transfer as a refund
                                data.IsReFund = false;
                            // Records already flagged as refunded by column 34 skip all refund
                            // resolution and estimation.
                            if (!data.Refunded)
                            {
                                //transaction is not yet refunded so if not an original transaction, need to locate it
                                if (data.IsReFund && data.RefundID <= 0 && data.ReservationID > 0)
                                {
                                    //this is a refund transaction, need to locate the original transaction it is a refund of
                                    if (data.PaymentTypeID != 31 ||
                                        (data.Amount > decimal.Zero && !data.IsReversal))
                                    {
                                        //REFUND transaction
                                        sql = GetPaymentIDString(data.ReconID.ToString(),
                                            data.ReservationID.ToString(),
                                            data.ContactID <= 0 ? null : data.ContactID.ToString(),
                                            data.AccountID <= 0 ? null : data.AccountID.ToString(), "T",
                                            ReportAccountingType.REPORT_ACCOUNTING_SALES);
                                        // The first column of the first row of the query built by
                                        // GetPaymentIDString becomes RefundID. Sales report tables
                                        // are always used here, whatever pType is, and no row
                                        // leaves RefundID unchanged.
                                        DB.CreateCommand(sql);
                                        using (var SQLdta = await DB.ExecuteReader())
                                            if (await SQLdta.ReadAsync())
                                            {
                                                var I = await DB.SQLGetId(SQLdta,
                                                    0);
                                                data.RefundID = I;
                                            }
                                    }
                                }

                                // A refund that resolves to its own transaction is treated as
                                // having no original, so the block below is skipped for it.
                                if (data.RefundID == data.TransactionID)
                                    data.RefundID = -1;
                                // For a resolved refund, details of the original transaction are
                                // fetched only when the main query gave no OrigTranReconID. The
                                // original amount is totalled only when it is still zero.
                                if (data.RefundID > 0)
                                {
                                    //this is a refund transaction
                                    if (data.OrigTranReconID <= 0)
                                    {
                                        sql = string.Empty;
                                        // pType picks the table that holds the original's
                                        // reconciliation ID and date. Any other type returns the
                                        // list immediately. This record and every later one then
                                        // keep the values from the main query.
                                        switch (pType)
                                        {
                                            case ReportAccountingType.REPORT_ACCOUNTING_MONTHENDS:
                                                // The month-end variant has no debtors day-end
                                                // column and selects NULL in its place.
                                                // OrigTranDebtorsDayEnd then gets whatever the
                                                // handler returns for a null ID.
                                                sql =
                                                    $"SELECT T2.MonthEndID, NULL, T2.DateEffective, M.MonthEndDate FROM {GarletorCache.GetSharedTableName("SdTransactions")} T2 WITH (NOLOCK) INNER JOIN GarletorMonthEnds M WITH (NOLOCK) ON M.MonthEndID=T2.MonthEndID WHERE T2.TransactionID={data.RefundID}";
                                                break;
                                            case ReportAccountingType.REPORT_ACCOUNTING_SALES:
                                                sql =
                                                    $"SELECT T2.SalesReconID, T2.Debtors_DayEnd, T2.DateEffective, (SELECT D.SalesReconDate FROM SdSalesRecon D WITH (NOLOCK) WHERE D.SalesReconID=T2.SalesReconID) FROM {GarletorCache.GetSharedTableName("SdTransactions")} T2 WITH (NOLOCK) WHERE T2.TransactionID={data.RefundID}";
                                                break;
                                            default:
                                                return Transactions;
                                        }

                                        // Result columns are ID, debtors day-end, effective date
                                        // and close date, in that order, for both report types. No
                                        // row leaves the existing values untouched.
                                        DB.CreateCommand(sql);
                                        using (var SQLdta = await DB.ExecuteReader())
                                            if (await SQLdta.ReadAsync())
                                            {
                                                var I = await DB.SQLGetId(SQLdta,
                                                    0); //MonthEndID
                                                data.OrigTranReconID = I;
                                                I = await DB.SQLGetId(SQLdta, 1); //Debtors_DayEnd
                                                data.OrigTranDebtorsDayEnd = I;
                                                var DT = await DB.SQLGetDateTime(SQLdta,
                                                    2); //DateEffective
                                                data.OrigTranEffectiveDate = DT;
                                                DT = await DB.SQLGetDateTime(SQLdta, 3); //MonthEndDate
                                                data.OrigTranCloseDate = DT;
                                            }
                                    }

                                    // The total covers payment types whose ShowRefund flag is
                                    // false, in reconciliations up to and including pReconID.
                                    if (data.OrigTranAmount == decimal.Zero)
                                    {
                                        sql =
                                            $"SELECT SUM(T2.Amount) FROM {GarletorCache.GetSharedTableName("SdTransactions")} T2 WITH (NOLOCK) INNER JOIN GarletorPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID=T2.PaymentTypeID WHERE T2.SalesReconID IS NOT NULL AND T2.SalesReconID<={pReconID} AND P.ShowRefund={
                                                    DatabaseHandler.SQLBoolean(false)
                                                }";
                                        // The scope is the reservation, narrowed to its contact if
                                        // one is set, otherwise the account. With neither, no
                                        // scope filter is added and the sum covers every matching
                                        // transaction.
                                        if (data.ReservationID > 0)
                                        {
                                            sql +=
                                                $" AND T2.ReservationID={data.ReservationID}";
                                            if (data.ContactID > 0)
                                                sql += $" AND T2.ContactID={data.ContactID}";
                                        }
                                        else if (data.AccountID > 0)
                                        {
                                            sql +=
                                                $" AND T2.AccountID={data.AccountID}";
                                        }

                                        DB.CreateCommand(sql);
                                        using (var SQLdta = await DB.ExecuteReader())
                                            if (await SQLdta.ReadAsync())
                                            {
                                                var D = await DB.SQLGetDecimal(SQLdta,
                                                    0);
                                                data.OrigTranAmount = D;
                                            }
                                    }
                                }
                                else if (!data.IsReFund && data.ReservationID > 0)
                                {
                                    //attempt to calc possible refunds
                                    sql =
                                        $"SELECT Amount,T.SalesReconID,T.PaymentTypeID FROM {GarletorCache.GetSharedTableName("SdTransactions")} T WITH (NOLOCK) " +
                                        " INNER JOIN GarletorPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID=T.PaymentTypeID WHERE" +
                                        $" T.SalesReconID IS NOT NULL AND T.SalesReconID<{pReconID}" +
                                        $" AND (T.Reversed_SalesReconID IS NULL OR T.Reversed_SalesReconID>{pReconID})" + (data.DebtorsDayEnd != 0 &&
                                            data.DebtorsDayEnd < pReconID
                                                ? $" AND T.SalesReconID<{data.DebtorsDayEnd}"
                                                : string.Empty) +
                                        $" AND (T.ReservationID={data.ReservationID})" +
                                        " AND (T.AccountID" + (data.AccountID <= 0 ? " is NULL" : "=" + data.AccountID) +
                                        ") AND (T.ContactID" + (data.ContactID <= 0 ? " is NULL" : "=" + data.ContactID) + ")" +
                                        $" AND T.TransactionID<>{data.TransactionID}" +
                                        " AND (" +
                                        $" ((PT.ShowRefund={DatabaseHandler.SQLBoolean(true)}) AND ((T.Refund_TransactionID IS NULL) OR (T.Refund_TransactionID={data.TransactionID})))" +
                                        " OR ((PT.ShowRefund=" + DatabaseHandler.SQLBoolean(false) +
                                        ") AND T.DateCreated < @Date))";
                                    // This estimates how much of an original reservation payment
                                    // has been refunded. The query gathers earlier transactions
                                    // for the same reservation, account and contact, excluding
                                    // this transaction. They must come from before pReconID and
                                    // not be reversed by then. Rows qualify either as refund-type
                                    // payments not yet linked to another refund or already linked
                                    // to this one, or as ordinary payments created before this
                                    // record.
                                    decimal refunds = 0, prevPayments = 0;
                                    DB.CreateCommand(sql);
                                    // @Date carries this record's CreatedDate. Only ordinary
                                    // payments created before it count toward prevPayments.
                                    DB.AddParameter("@Date", DbType.DateTime, DBUtils.SQLSetDateTimeParm(data.CreatedDate),
                                        ParameterDirection.Input);
                                    using (var SQLdta = await DB.ExecuteReader())
                                    {
                                        while (await SQLdta.ReadAsync())
                                        {
                                            var I = await DB.SQLGetId(SQLdta,
                                                1); //SalesReconID
                                            // A row counts only if DebtorsDayEnd is unset, lies
                                            // after pReconID, or the row's SalesReconID is earlier
                                            // than it. This repeats the cut-off the SQL adds when
                                            // DebtorsDayEnd is below pReconID.
                                            if (data.DebtorsDayEnd == 0 || data.DebtorsDayEnd > pReconID ||
                                                (I < data.DebtorsDayEnd))
                                            {
                                                I = await DB.SQLGetId(SQLdta, 2); //PaymentTypeID
                                                var payID = I;
                                                // Rows of type 31 with a positive amount, and other
                                                // types that SdlPaymentType.IsRefund reports as
                                                // refunds, add to refunds. Everything else adds to
                                                // prevPayments, including rows with a non-positive
                                                // payment type.
                                                if (payID > 0 && ((payID == 31 &&
                                                                   (await DB.SQLGetDecimal(SQLdta, 0) >
                                                                    decimal.Zero)) ||
                                                                  (payID != 31 &&
                                                                   SdlPaymentType.IsRefund(payID))))
                                                {
                                                    var D = refunds;
                                                    var D2 = await DB.SQLGetDecimal(SQLdta, 0); //Amount
                                                    refunds = D + D2;
                                                }
                                                else
                                                {
                                                    var D = prevPayments;
                                                    var D2 = await DB.SQLGetDecimal(SQLdta, 0); //Amount
                                                    prevPayments = D + D2;
                                                }
                                            }
                                        }
                                    }

                                    // The second query adds to refunds the amounts of earlier
                                    // product-3 transactions not cancelled by a different
                                    // transaction. It also adds levies whose source transaction is
                                    // such a product-3 row. The same reservation, account, contact
                                    // and DebtorsDayEnd cut-offs apply, though the SQL cut-off
                                    // here also applies when DebtorsDayEnd equals pReconID.
                                    sql = "SELECT Amount,T.SalesReconID FROM " +
                                          GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE" +
                                          $" T.SalesReconID IS NOT NULL AND T.SalesReconID<{pReconID}" +
                                          $" AND T.TransactionID<>{data.TransactionID}" + (data.DebtorsDayEnd != 0 &&
                                              data.DebtorsDayEnd <= pReconID
                                                  ? $" AND T.SalesReconID<{data.DebtorsDayEnd}"
                                                  : string.Empty) +
                                          $" AND (T.ReservationID={data.ReservationID})" +
                                          " AND (T.AccountID" + (data.AccountID <= 0 ? " is NULL" : "=" + data.AccountID) +
                                          ") AND (T.ContactID" + (data.ContactID <= 0 ? " is NULL" : "=" + data.ContactID) + ") AND (" +
                                          $" ((T.ProductID=3) AND (T.Cancellation_TransactionID IS NULL OR T.Cancellation_TransactionID={data.TransactionID})) OR " +
                                          "((T.LevySource_TransactionID IS NOT NULL) AND (T.ReservationID IS NOT NULL) AND " +
                                          $"((SELECT CF.ProductID FROM SdTransactions CF WITH (NOLOCK) WHERE CF.TransactionID=T.LevySource_TransactionID AND (CF.Cancellation_TransactionID IS NULL OR CF.Cancellation_TransactionID={data.TransactionID}))=3)" +
                                          "))";
                                    DB.CreateCommand(sql);
                                    using (var SQLdta = await DB.ExecuteReader())
                                    {
                                        while (await SQLdta.ReadAsync())
                                        {
                                            var I = await DB.SQLGetId(SQLdta,
                                                1); //SalesReconID
                                            if (data.DebtorsDayEnd == 0 || data.DebtorsDayEnd > pReconID ||
                                                (I < data.DebtorsDayEnd))
                                            {
                                                var D = refunds;
                                                var D2 = await DB.SQLGetDecimal(SQLdta, 0); //Amount
                                                refunds = D + D2;
                                            }
                                        }
                                    }

                                    // Refunds that at least cancel out all previous payments are
                                    // dropped. For example, refunds -250 against prevPayments 200
                                    // gives -250 <= -200, so refunds becomes 0 and the record is
                                    // not marked.
                                    if (refunds <= decimal.MinusOne * prevPayments)
                                        refunds = 0;
                                    // Otherwise the net is capped at this record's size. Example:
                                    // refunds -50 and prevPayments 100 give 50. With Amount 80 the
                                    // RefundedAmount is 50. With Amount 30 it is capped to 30, and
                                    // with Amount -30 it is also 30.
                                    if (refunds != decimal.Zero)
                                    {
                                        refunds += prevPayments;
                                        if (data.Amount > decimal.Zero && refunds > data.Amount)
                                            data.RefundedAmount = data.Amount;
                                        else if (data.Amount < decimal.Zero &&
                                                 refunds > decimal.MinusOne * data.Amount)
                                            data.RefundedAmount = decimal.MinusOne * data.Amount;
                                        else
                                            data.RefundedAmount = refunds;
                                        // RefundedAmount is stored as a positive figure, even when
                                        // the net of refunds and previous payments is negative.
                                        if (data.RefundedAmount < decimal.Zero)
                                            data.RefundedAmount = decimal.MinusOne * data.RefundedAmount;
                                        data.Refunded = true;
                                    }

                                    // A reversal still lacking a close date takes the date of its
                                    // own reconciliation, read from the table that matches pType.
                                    if (data.IsReversal && data.OrigTranCloseDate <= SqlDateTime.MinValue.Value)
                                    {
                                        var sql2 = string.Empty;
                                        // Unsupported report types return the list here as well,
                                        // leaving this and later records unenriched.
                                        switch (pType)
                                        {
                                            case ReportAccountingType.REPORT_ACCOUNTING_MONTHENDS:
                                                sql2 =
                                                    $"SELECT M.MonthEndDate FROM GarletorMonthEnds M WITH (NOLOCK) WHERE M.MonthEndID={data.ReconID}";
                                                break;
                                            case ReportAccountingType.REPORT_ACCOUNTING_SALES:
                                                sql2 =
                                                    $"SELECT D.SalesReconDate FROM SdSalesRecon D WITH (NOLOCK) WHERE D.SalesReconID={data.ReconID}";
                                                break;
                                            default:
                                                return Transactions;
                                        }

                                        DB.CreateCommand(sql2);
                                        using (var SQLdta = await DB.ExecuteReader())
                                            if (await SQLdta.ReadAsync())
                                            {
                                                var DT = await DB.SQLGetDateTime(SQLdta,
                                                    0); //ReportDateCreated
                                                data.OrigTranCloseDate = DT;
                                            }
                                    }
                                }
                            }
                        }
                        else if (data.ProductID == 3)
                        {
                            // Product 3 records on a reservation without a CancellationID try to
                            // find it through GetPaymentIDString, using the sales report type. The
                            // first column of the first row becomes the ID.
                            if (data.CancellationID <= 0 && data.ReservationID > 0)
                            {
                                //attempt to locate original transaction when the total refunded or voided is the same as the transaction
                                sql = GetPaymentIDString(data.ReconID.ToString(),
                                    data.ReservationID.ToString(),
                                    data.ContactID <= 0 ? null : data.ContactID.ToString(),
                                    data.AccountID <= 0 ? null : data.AccountID.ToString(), "T",
                                    ReportAccountingType.REPORT_ACCOUNTING_SALES);
                                DB.CreateCommand(sql);
                                using (var SQLdta = await DB.ExecuteReader())
                                    if (await SQLdta.ReadAsync())
                                    {
                                        var I = await DB.SQLGetId(SQLdta,
                                            0);
                                        data.CancellationID = I;
                                    }
                            }

                            // Once a CancellationID is known, the original's details are read as
                            // in the refund branch. OrigTranIsDeposit is then recomputed: true
                            // when the effective date is later than the close date.
                            if (data.CancellationID > 0)
                            {
                                sql = string.Empty;
                                switch (pType)
                                {
                                    case ReportAccountingType.REPORT_ACCOUNTING_MONTHENDS:
                                        sql =
                                            $"SELECT T2.MonthEndID, NULL, T2.DateEffective, M.MonthEndDate FROM {GarletorCache.GetSharedTableName("SdTransactions")} T2 WITH (NOLOCK) INNER JOIN GarletorMonthEnds M WITH (NOLOCK) ON M.MonthEndID=T2.MonthEndID WHERE T2.TransactionID={data.CancellationID}";
                                        break;
                                    case ReportAccountingType.REPORT_ACCOUNTING_SALES:
                                        sql =
                                            $"SELECT T2.SalesReconID, T2.Debtors_DayEnd, T2.DateEffective, (SELECT D.SalesReconDate FROM SdSalesRecon D WITH (NOLOCK) WHERE D.SalesReconID=T2.SalesReconID) FROM {GarletorCache.GetSharedTableName("SdTransactions")} T2 WITH (NOLOCK) WHERE T2.TransactionID={data.CancellationID}";
                                        break;
                                    default:
                                        return Transactions;
                                }

                                DB.CreateCommand(sql);
                                using (var SQLdta = await DB.ExecuteReader())
                                    if (await SQLdta.ReadAsync())
                                    {
                                        var I = await DB.SQLGetId(SQLdta,
                                            0); //MonthEndID
                                        data.OrigTranReconID = I;
                                        I = await DB.SQLGetId(SQLdta, 1); //Debtors_DayEnd
                                        data.OrigTranDebtorsDayEnd = I;
                                        var DT = await DB.SQLGetDateTime(SQLdta,
                                            2); //DateEffective
                                        data.OrigTranEffectiveDate = DT;
                                        DT = await DB.SQLGetDateTime(SQLdta, 3); //MonthEndDate
                                        data.OrigTranCloseDate = DT;
                                        data.OrigTranIsDeposit =
                                            data.OrigTranEffectiveDate > data.OrigTranCloseDate;
                                    }

                                // Unlike the refund branch, this total is always recalculated here
                                // and replaces any OrigTranAmount read from the main query. The
                                // scope rules are the same: reservation and contact, else account,
                                // else none.
                                sql =
                                    $"SELECT SUM(T2.Amount) FROM {GarletorCache.GetSharedTableName("SdTransactions")} T2 WITH (NOLOCK) INNER JOIN GarletorPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID=T2.PaymentTypeID WHERE T2.SalesReconID IS NOT NULL AND T2.SalesReconID<={pReconID} AND P.ShowRefund={
                                            DatabaseHandler.SQLBoolean(false)
                                        }";
                                if (data.ReservationID > 0)
                                {
                                    sql +=
                                        $" AND T2.ReservationID={data.ReservationID}";
                                    if (data.ContactID > 0)
                                        sql += $" AND T2.ContactID={data.ContactID}";
                                }
                                else if (data.AccountID > 0)
                                {
                                    sql +=
                                        $" AND T2.AccountID={data.AccountID}";
                                }

                                DB.CreateCommand(sql);
                                using (var SQLdta = await DB.ExecuteReader())
                                    if (await SQLdta.ReadAsync())
                                    {
                                        var D = await DB.SQLGetDecimal(SQLdta,
                                            0); //Original Payments
                                        data.OrigTranAmount = D;
                                    }
                            }
                        }

                        // Each enriched record is stored back into the list at its index. This
                        // keeps the changes made to data if AccountingTransStruct is a value type.
                        Transactions[i] = data;
                    }
                }
            }

            return Transactions;
        }

        /// <summary>
        /// Delegates to the overload of the same name that takes two ints, passing pReconID for
        /// both arguments.
        /// </summary>
        private static async Task<List<AccountingTransStruct>> getAccountingSummaryTransactions(int pReconID)
        {
            return await getAccountingSummaryTransactions(pReconID,
                pReconID);
        }
    }
}
