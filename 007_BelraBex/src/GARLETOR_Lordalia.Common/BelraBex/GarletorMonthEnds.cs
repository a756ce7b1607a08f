/*
 * Builds T-SQL fragments and runs queries for closing accounting periods: day-ends (sales recons),
 * month-ends and accounting exports. The static Get...String helpers return boolean or scalar SQL
 * expressions over a transactions table alias, and they build on each other: the refund and
 * cancellation ID expressions fall back to GetPaymentIDString to find the payment a row offsets,
 * and the levy expression reuses the cancellation one. CanExport runs one single-row query to
 * decide whether a period may be exported and explains why not, while UpdateDateExported stamps a
 * period as exported only once its predecessor carries an export date. ListDayEnds and
 * ListDayEndTransactions read day-end headers and their lines into models. Exceptions in the query
 * methods are logged and swallowed, so callers get whatever was built before the failure.
 */
namespace BelraBex
{
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Structs;
    using Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlTypes;
    using System.Threading.Tasks;
    using Utilities = Infrastructure.Common.Utilities;

    public partial class GarletorMonthEnds
    {
        /// <summary>
        /// Returns a boolean SQL expression that is true when the row under pTableAlies is a
        /// payment on a reservation whose refund flag equals pShowRefund. For correction entries
        /// the sign of Amount decides: Amount &gt; 0 counts as a refund, Amount &lt; 0 as a
        /// non-refund, and an Amount of 0 matches neither value of pShowRefund. Other payment types
        /// compare their ShowRefund flag, read from pPaymentTableAlias when it is given, or else
        /// through a correlated subquery on GarletorPaymentTypes. Example: pShowRefund false, alias
        /// "S": a correction entry of -50 matches, one of +50 does not.
        /// </summary>
        public static string GetIsRefundString(bool pShowRefund, string pTableAlies = "T", string pPaymentTableAlias = "")
        {
            // The whole expression is wrapped in parentheses so callers can AND it straight into a
            // join or WHERE clause without changing its grouping.
            return "((" + pTableAlies + ".PaymentTypeID IS NOT NULL) AND ("
                + pTableAlies + ".ReservationID IS NOT NULL) AND (" 
                + (pShowRefund ? string.Format("({0}.PaymentTypeID={1} AND {2}.Amount > 0) OR ", pTableAlies, ((int)LordaliaPaymentType.CorrectionEntry), pTableAlies) : string.Format("({0}.PaymentTypeID={1} AND {2}.Amount < 0) OR ", pTableAlies, ((int)LordaliaPaymentType.CorrectionEntry), pTableAlies)) + string.Format("({0}.PaymentTypeID<>{1}", pTableAlies, ((int)LordaliaPaymentType.CorrectionEntry)) + " AND ("
                + (string.IsNullOrEmpty(pPaymentTableAlias) ? "(SELECT GarletorPaymentTypes.ShowRefund FROM GarletorPaymentTypes WITH (NOLOCK) WHERE " + pTableAlies + ".PaymentTypeID=GarletorPaymentTypes.PaymentTypeID)" : pPaymentTableAlias + ".ShowRefund") + "=" + DatabaseHandler.SQLBoolean(pShowRefund) + "))))";
        }

        /// <summary>
        /// Scalar SQL expression giving the payment that a refund row offsets. A stored
        /// Refund_TransactionID wins. Otherwise, if the row counts as a refund, GetPaymentIDString
        /// searches for a matching payment, using the row's own SalesReconID as the upper period
        /// bound. Any other row yields NULL. The "T." column arguments are rewritten to pTableAlias
        /// inside GetPaymentIDString.
        /// </summary>
        public static string GetRefundIDString(string pTableAlias = "T")
        {
            return "(CASE WHEN (" + pTableAlias + ".Refund_TransactionID IS NOT NULL) THEN (SELECT " + pTableAlias + ".Refund_TransactionID) ELSE " + "CASE WHEN (" + GetIsRefundString(true, pTableAlias, "") + ") THEN " + GetPaymentIDString(pTableAlias + ".SalesReconID", "T.ReservationID", "T.ContactID", "T.AccountID", pTableAlias) + " ELSE (SELECT NULL) END END)";
        }

        /// <summary>
        /// Same pattern for cancellations: a stored Cancellation_TransactionID wins. A
        /// cancellation-fee product row on a reservation falls back to the payment found by
        /// GetPaymentIDString. Anything else gives NULL.
        /// </summary>
        public static string GetCancellationIDString(string pTableAlias = "T")
        {
            return "(CASE WHEN (" + pTableAlias + ".Cancellation_TransactionID IS NOT NULL) THEN (SELECT " + pTableAlias + ".Cancellation_TransactionID) ELSE " +
                 "CASE WHEN " + string.Format("(({0}.ProductID={1}) AND ({2}.ReservationID IS NOT NULL)) THEN {3} ELSE (SELECT NULL) END END)", pTableAlias, (int)ProductConsts.CancellationFee, pTableAlias, GetPaymentIDString(pTableAlias + ".SalesReconID", "T.ReservationID", "T.ContactID", "T.AccountID", pTableAlias));
        }

        /// <summary>
        /// Yields the row's own TransactionID when it has a levy source and a reservation, and its
        /// LevySource_TransactionID equals the cancellation ID that GetCancellationIDString
        /// computes for the same alias. Otherwise it yields NULL.
        /// </summary>
        public static string GetLevyOnCancellationIDString(string pTableAlias = "T")
        {
            return "(CASE WHEN ((" + pTableAlias + ".LevySource_TransactionID IS NOT NULL) AND (" + pTableAlias + ".ReservationID IS NOT NULL)) THEN (CASE WHEN (" + GetCancellationIDString(pTableAlias) + "=" + pTableAlias + ".LevySource_TransactionID) THEN (SELECT " + pTableAlias + ".TransactionID) ELSE (SELECT NULL) END) ELSE (SELECT NULL) END)";
        }

        /// <summary>
        /// Boolean predicate: the row has a levy source on a reservation, and that source
        /// transaction's ProductID is the cancellation-fee product. If LevySource_TransactionID
        /// points at no row, the subquery returns NULL and the comparison is not true.
        /// </summary>
        public static string GetISLevyOnCancellationString(string pTableAlias = "T")
        {
            return "((" + pTableAlias + ".LevySource_TransactionID IS NOT NULL) AND (" + pTableAlias + ".ReservationID IS NOT NULL) AND " + string.Format("((SELECT CF.ProductID FROM SdTransactions CF WITH (NOLOCK) WHERE CF.TransactionID={0}.LevySource_TransactionID)={1})", pTableAlias, (int)ProductConsts.CancellationFee) + ")";
        }

        /// <summary>
        /// Predicate for rows outside GetISLevyOnCancellationString: no levy source, no
        /// reservation, or a source with another product. A levy source that points at no row makes
        /// the subquery NULL, so this predicate is not true either.
        /// </summary>
        public static string GetISNotLevyOnCancellationString(string pTableAlias = "T")
        {
            return "((" + pTableAlias + ".LevySource_TransactionID IS NULL) OR (" + pTableAlias + ".ReservationID IS NULL) OR " + string.Format("((SELECT CF.ProductID FROM SdTransactions CF WITH (NOLOCK) WHERE CF.TransactionID={0}.LevySource_TransactionID)<>{1})", pTableAlias, (int)ProductConsts.CancellationFee) + ")";
        }

        /// <summary>
        /// Returns a parenthesised correlated subquery that selects one payment TransactionID for
        /// the same reservation, contact and account. The payment's period column must be at or
        /// below pReconID. The payment must not already be named as a refund or cancellation target
        /// by another row of the same contact and reservation. It must also be either a negative
        /// correction entry or a payment type whose ShowRefund is false. pReconID and the ID
        /// arguments are SQL expressions pasted in as text, not values.
        /// </summary>
        public static string GetPaymentIDString(string pReconID, string pResIDSTR = "T.ReservationID", string pContactID = "T.ContactID", string pAccountID = "T.AccountID", string pTableAlias = "T", ReportAccountingType pReportAccountingType = ReportAccountingType.SalesRecon)
        {
            // Only arguments that start with "T." are re-aliased, and Replace changes every "T."
            // in them. For example, with pTableAlias "S", "T.ContactID" becomes "S.ContactID",
            // while a caller's own expression such as "X.ContactID" is left as it is.
            if (pTableAlias != "T")
            {
                if (pResIDSTR.StartsWith("T."))
                {
                    pResIDSTR = pResIDSTR.Replace("T.", pTableAlias + ".");
                }
                if (pContactID.StartsWith("T."))
                {
                    pContactID = pContactID.Replace("T.", pTableAlias + ".");
                }
                if (pAccountID.StartsWith("T."))
                {
                    pAccountID = pAccountID.Replace("T.", pTableAlias + ".");
                }
            }
            // The period column on the payment row depends on the report type; any type not listed
            // in the switch keeps the SalesReconID column.
            string str = "pay.SalesReconID";
            switch (pReportAccountingType)
            {
                case ReportAccountingType.MonthEnd:
                    str = "pay.MonthEndID";
                    break;

                case ReportAccountingType.SalesRecon:
                    str = "pay.SalesReconID";
                    break;

                case ReportAccountingType.AccountingExport:
                    str = "pay.PastelExportID";
                    break;
            }
            string sharedTableName = GarletorCache.GetSharedTableName("SdTransactions");
            // The subquery is left open here; the clauses below are appended, and the closing
            // parenthesis is added in the return statement.
            string str3 = "(SELECT TOP 1 pay.TransactionID FROM " + sharedTableName + " pay WITH (NOLOCK) INNER JOIN GarletorPaymentTypes WITH (NOLOCK) ON pay.PaymentTypeID=GarletorPaymentTypes.PaymentTypeID WHERE pay.PaymentTypeID IS NOT NULL AND (" + str + "<=" + pReconID + ") AND pay.ReservationID=" + pResIDSTR;
            // A C# null means only payments with no contact match. Otherwise both sides NULL, or
            // the values equal, count as a match, because SQL "=" is never true for NULL.
            if (pContactID == null)
            {
                str3 += " AND pay.ContactID IS NULL";
            }
            else
            {
                str3 = str3 + " AND (((" + pContactID + " IS NULL) AND (pay.ContactID IS NULL)) OR (pay.ContactID=" + pContactID + "))";
            }
            if (pAccountID == null)
            {
                str3 += " AND pay.AccountID IS NULL";
            }
            else
            {
                str3 = str3 + " AND (((" + pAccountID + " IS NULL) AND (pay.AccountID IS NULL)) OR (pay.AccountID=" + pAccountID + "))";
            }
            // Excludes payments that some transaction already points to through
            // Refund_TransactionID or Cancellation_TransactionID, so one payment is not offset
            // twice.
            str3 = str3 + " AND (NOT EXISTS(SELECT (Ref.TransactionID) FROM " + sharedTableName + " Ref WITH (NOLOCK) WHERE Ref.ContactID=Pay.ContactID AND Ref.ReservationID=Pay.ReservationID AND ((Ref.Refund_TransactionID IS NOT NULL AND Ref.Refund_TransactionID=Pay.TransactionID) OR (Ref.Cancellation_TransactionID IS NOT NULL AND Ref.Cancellation_TransactionID=Pay.TransactionID))))";
            return (str3 + " AND ((pay.PaymentTypeID=" + ((int)LordaliaPaymentType.CorrectionEntry).ToString() + " AND pay.Amount < 0) OR GarletorPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + "))");
        }

        /// <summary>
        /// Awaits getExportDate for the period and hands that date to the three-argument overload.
        /// </summary>
        public static async Task<(bool Success, string Message)> CanExport(ReportAccountingType pReportAccountingType, int pExportID)
        {
            ReportAccountingType reportAccountingType = pReportAccountingType;
            int exportID = pExportID;
            return await CanExport(reportAccountingType, exportID, await getExportDate(pExportID, pReportAccountingType));
        }

        /// <summary>
        /// Returns Success true exactly when message is empty. Each failing check sets one message,
        /// and the first check that fails wins. An exception is logged and leaves message empty, so
        /// the tuple then reports success.
        /// </summary>
        public static async Task<(bool Success, string Message)> CanExport(ReportAccountingType pReportAccountingType
                                                                         , int pExportID
                                                                         , DateTime pExportDate)
        {
            var message = string.Empty;

            try
            {
                // For these accounting systems, any export date other than the SQL minimum date is
                // accepted at once, without querying the database.
                if ((GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystem.Pastel 
                        || GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystem.Payroll
                        || GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystem.ExportToCSV
                        || GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystem.None)
                        && pExportDate != System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                {
                    return (true, message);
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Builds a single SELECT with no FROM, so it always returns exactly one row.
                    // Column 0 is the previous period's export date, @CurrentDate, or NULL.
                    // Columns 1 and 2 are the latest exported IDs of the two other period kinds.
                    // For month-end and day-end, column 3 is the export date of a later period of
                    // the same kind.
                    var CMDText = "SELECT";
                    switch (pReportAccountingType)
                    {
                        case ReportAccountingType.AccountingExport:
                            // If an earlier export exists, column 0 is that export's DateExported,
                            // which is NULL when it was never exported and so triggers the
                            // sequence message. With no earlier export, @CurrentDate lets the
                            // first export pass.
                            CMDText += "(CASE WHEN (SELECT TOP 1 AccountingExportID FROM GarletorAccountingExports WITH (NOLOCK) WHERE AccountingExportID < " + pExportID.ToString() + " ORDER BY AccountingExportID DESC) IS NOT NULL";
                            CMDText += " THEN (SELECT DateExported FROM GarletorAccountingExports E1 WITH (NOLOCK) WHERE E1.AccountingExportID = (SELECT TOP 1 E2.AccountingExportID FROM GarletorAccountingExports E2 WITH (NOLOCK) WHERE AccountingExportID < " + pExportID.ToString() + " ORDER BY AccountingExportID DESC))";
                            CMDText += " ELSE @CurrentDate END)";
                            CMDText += ",(SELECT TOP 1 MonthEndID FROM GarletorMonthEnds WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY MonthEndID DESC)";
                            CMDText += ",(SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY SalesReconID DESC)";
                            break;

                        case ReportAccountingType.MonthEnd:
                            // Column 0 for a month-end: with no earlier month-end, or none before
                            // it exported, it is @CurrentDate. Otherwise it is the immediately
                            // previous month-end's DateExported. Example: exporting 10 when 8 is
                            // exported and 9 is not gives 9's NULL date, so the sequence message
                            // appears.
                            CMDText += "(CASE WHEN (SELECT TOP 1 MonthEndID FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID < " + pExportID.ToString() + " ORDER BY MonthEndID DESC) IS NOT NULL";
                            CMDText += " THEN (CASE WHEN (SELECT TOP 1 MonthEndID FROM GarletorMonthEnds WITH (NOLOCK) WHERE DateExported IS NOT NULL AND MonthEndID < " + pExportID.ToString() + " ORDER BY MonthEndID DESC) IS NOT NULL";
                            CMDText += " THEN (SELECT DateExported FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID = (SELECT TOP 1 MonthEndID FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID < " + pExportID.ToString() + " ORDER BY MonthEndID DESC))";
                            CMDText += " ELSE @CurrentDate END) ELSE @CurrentDate END)";
                            CMDText += ",(SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY SalesReconID DESC)";
                            CMDText += ",(SELECT TOP 1 AccountingExportID FROM GarletorAccountingExports WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY AccountingExportID DESC)";
                            // Column 3 is the export date of the first month-end after pExportID
                            // that is exported and has transactions (booked or reversed in it).
                            // Non-null means a later month-end was already posted.
                            CMDText += ",(SELECT M.DateExported FROM GarletorMonthEnds M WHERE M.MonthEndID = "
                                     + "(SELECT TOP 1 M1.MonthEndID FROM GarletorMonthEnds M1 WHERE M1.DateExported IS NOT NULL AND M1.MonthEndID > " + pExportID.ToString()
                                     + " AND ((SELECT TOP 1 TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.MonthEndID = M1.MonthEndID OR T.Reversed_MonthEndID = M1.MonthEndID) IS NOT NULL) ORDER BY M1.MonthEndID))";
                            break;

                        case ReportAccountingType.SalesRecon:
                            // Like the month-end case, but only earlier day-ends with transactions
                            // (booked or reversed) count. Example: day-end 5 exported with
                            // transactions, 6 empty and unexported; exporting 7 compares against
                            // 5, so it passes.
                            CMDText += "(CASE WHEN (SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID < " + pExportID.ToString() + " ORDER BY SalesReconID DESC) IS NOT NULL";
                            CMDText += " THEN (CASE WHEN (SELECT TOP 1 S.SalesReconID FROM SdSalesRecon S WITH (NOLOCK) WHERE S.DateExported IS NOT NULL AND S.SalesReconID < " + pExportID.ToString()
                                     + " AND ((SELECT TOP 1 TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.SalesReconID = S.SalesReconID OR T.Reversed_SalesReconID = S.SalesReconID) IS NOT NULL) ORDER BY S.SalesReconID DESC) IS NOT NULL";
                            CMDText += " THEN (SELECT S.DateExported FROM SdSalesRecon S WHERE S.SalesReconID = "
                                     + "(SELECT TOP 1 S1.SalesReconID FROM SdSalesRecon S1 WHERE S1.SalesReconID < " + pExportID.ToString()
                                     + " AND ((SELECT TOP 1 TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.SalesReconID = S1.SalesReconID OR T.Reversed_SalesReconID = S1.SalesReconID) IS NOT NULL) ORDER BY S1.SalesReconID DESC))";
                            CMDText += " ELSE @CurrentDate END) ELSE @CurrentDate END)";
                            CMDText += ",(SELECT TOP 1 AccountingExportID FROM GarletorAccountingExports WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY AccountingExportID DESC)";
                            CMDText += ",(SELECT TOP 1 MonthEndID FROM GarletorMonthEnds WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY MonthEndID DESC)";
                            // Column 3 is the export date of the first later day-end that is
                            // exported and has transactions.
                            CMDText += ",(SELECT S.DateExported FROM SdSalesRecon S WITH (NOLOCK) WHERE S.SalesReconID = "
                                     + "(SELECT TOP 1 S1.SalesReconID FROM SdSalesRecon S1 WHERE S1.DateExported IS NOT NULL AND S1.SalesReconID > " + pExportID.ToString()
                                     + " AND ((SELECT TOP 1 TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.SalesReconID = S1.SalesReconID OR T.Reversed_SalesReconID = S1.SalesReconID) IS NOT NULL) ORDER BY S1.SalesReconID))";
                            break;
                    }
                    DB.CreateCommand(CMDText, null);
                    // @CurrentDate is used only as the non-null value that lets column 0 pass when
                    // there is no earlier period to check.
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Utilities.Methods.GetCurrentDate(), ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            switch (pReportAccountingType)
                            {
                                case ReportAccountingType.AccountingExport:
                                    // NULL in column 0 means the previous period was not exported,
                                    // so the order is enforced before the cross-kind checks.
                                    if (SQLdta.IsDBNull(0))
                                    {
                                        message = "Accounting periods closed must be exported in sequence. Please export your previous closed periods before continuing !";
                                    }
                                    else if (await DB.SQLGetId(SQLdta, 1) > 0)
                                    {
                                        message = "Export has already been done from Month-end";
                                    }
                                    else if (await DB.SQLGetId(SQLdta, 2) > 0)
                                    {
                                        message = "Export has already been done from Day-end";
                                    }
                                    break;

                                case ReportAccountingType.MonthEnd:
                                    if (SQLdta.IsDBNull(0))
                                    {
                                        message = "Accounting periods closed must be exported in sequence. Please export your previous closed periods before continuing !";
                                    }
                                    else if (await DB.SQLGetId(SQLdta, 1) > 0)
                                    {
                                        message = "Export has already been done from Day-end";
                                    }
                                    else if (await DB.SQLGetId(SQLdta, 2) > 0)
                                    {
                                        message = "Export has already been done from Close and Post";
                                    }
                                    else if (!SQLdta.IsDBNull(3))
                                    {
                                        message = "Future Month-end already posted !";
                                    }
                                    break;

                                case ReportAccountingType.SalesRecon:
                                    if (SQLdta.IsDBNull(0))
                                    {
                                        message = "Accounting periods closed must be exported in sequence. Please export your previous closed periods before continuing !";
                                    }
                                    else if (await DB.SQLGetId(SQLdta, 1) > 0)
                                    {
                                        message = "Export has already been done from Close and Post";
                                    }
                                    else if (await DB.SQLGetId(SQLdta, 2) > 0)
                                    {
                                        message = "Export has already been done from Month-end";
                                    }
                                    else if (!SQLdta.IsDBNull(3))
                                    {
                                        message = "Future Day-end already posted !";
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.System);
            }

            return (string.IsNullOrEmpty(message), message);
        }

        /// <summary>
        /// Reads every row of the shared SdSalesRecon table, with no filter and no ORDER BY, so
        /// rows come in whatever order the server returns them. The read positions 0 to 5 must
        /// match the SELECT column order.
        /// </summary>
        public static async Task<List<DayEndModel>> ListDayEnds()
        {
            var dayEnds = new List<DayEndModel>();

            try
            {
                string CMDText = "SELECT SalesReconID,SalesReconDate,DayEndTotal,TotalSales,TotalExpenses,TotalPayments"
                               + " FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK)";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(CMDText, null);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var dayEnd = new DayEndModel();
                            dayEnd.No = await DB.SQLGetId(SQLdta, 0);
                            dayEnd.Date = await DB.SQLGetDateTime(SQLdta, 1);
                            dayEnd.DayEndTotal = await DB.SQLGetDecimal(SQLdta, 2);
                            dayEnd.TotalSales = await DB.SQLGetDecimal(SQLdta, 3);
                            dayEnd.TotalExpenses = await DB.SQLGetDecimal(SQLdta, 4);
                            dayEnd.TotalPayments = await DB.SQLGetDecimal(SQLdta, 5);
                            dayEnds.Add(dayEnd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.System);
            }

            return dayEnds;
        }

        /// <summary>
        /// Lists the lines of day-end pDayEndNo: rows booked to it, plus rows reversed in it that
        /// are not correction entries. Rows that are reversals of another transaction
        /// (Reversed_TransactionID set) are left out. On an exception it returns the lines read so
        /// far.
        /// </summary>
        public static async Task<List<DayEndTransactionModel>> ListDayEndTransactions(int pDayEndNo)
        {
            var transactions = new List<DayEndTransactionModel>();

            try
            {
                // RIGHT(Field2, LEN-4) drops the first four characters of Field2 to form
                // CreditCardType. The reader below depends on this exact column order.
                string CMDText =
                    "SELECT S.TransactionID,S.TransactionDate,S.Date,S.SalesTime,S.TransactionTypeID,S.CustomerID"
                                 + ",S.Quantity,S.Amount,S.VAT,S.Nett,RIGHT(S.Field2,LEN(S.Field2)-4) AS CreditCardType"
                                 + ",S.Field2, S.Field3, S.Field4,S.LinkReference, S.IsKitchenMemo, (CASE WHEN S.Reversed_SalesReconID=" + pDayEndNo.ToString()
                                 + " AND S.PaymentTypeID <> " + ((int)LordaliaPaymentType.CorrectionEntry).ToString()
                                 + " THEN 1 ELSE 0 END) AS IsVoid"
                                 + ",U.FirstName AS User,TT.TransactionTypeName AS TransactionType"
                                 + ",C.ContactID,C.StandardClientInfo AS Client,C.Field2 AS Notify"
                                 + ",S.AccountID"
                    + ",A.Name AS Account"
                                 + ",CA.AccountTypeID"
                    + ",T.ReservationNumber,S.ProductID,P.Caption AS ProductName,S.Field1 AS ProductType,S.TableNumber"
                    + ",S.PaymentTypeID,PT.PaymentType,S.Field2 AS PaymentCCType,S.Field3 AS PaymentMemo,S.Field4 AS PaymentOrderNo"
                                 + ",C.Field1 AS ProductClient";

                string CMDFrom = " FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " S"
                                 + " INNER JOIN " + GarletorCache.GetSharedTableName("GarletorTransactionTypes") + " TT WITH (NOLOCK) ON S.TransactionTypeID=TT.TransactionTypeID"
                                 + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("ContactsBase") + " C WITH (NOLOCK) ON S.ContactID=C.ContactID"
                    + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("AccountsBase") + " A WITH (NOLOCK) ON S.AccountID=A.AccountID"
                    + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("GarletorAccountTypes") + " CA WITH (NOLOCK) ON A.AccountTypeID=CA.AccountTypeID"
                                 + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("Reservations") + " T ON S.ReservationID=T.ReservationID"
                    + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("GarletorProducts") + " P ON S.ProductID=P.ProductID"
                    + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("GarletorPaymentTypes") + " PT WITH (NOLOCK) ON S.PaymentTypeID=PT.PaymentTypeID AND " + GetIsRefundString(false, "S")
                    + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdUsers") + " U WITH (NOLOCK) ON S.UserID=U.UserID"
                                 + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdMealPeriods") + " M WITH (NOLOCK) ON (SELECT dbo.fnTimeInPeriod(S.SalesTime,M.StartTime,M.EndTime))=1";

                // Rows reversed in this day-end are included unless they are correction entries; a
                // NULL PaymentTypeID is tested explicitly, because "<>" on NULL would drop those
                // rows.
                var CMDWhere = " WHERE (S.Reversed_TransactionID IS NULL)"
                                 + " AND ((S.SalesReconID=@SalesReconID) OR (S.Reversed_SalesReconID=@Reversed_SalesReconID AND ((S.PaymentTypeID IS NULL) OR S.PaymentTypeID <> @PaymentTypeID)))";

                var CMD = CMDText + CMDFrom + CMDWhere;

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(CMD, null);
                    // The same day-end number is bound twice, once for booked rows and once for
                    // reversed rows.
                    DB.AddParameter("@SalesReconID", DbType.Int32, pDayEndNo, ParameterDirection.Input);
                    DB.AddParameter("@Reversed_SalesReconID", DbType.Int32, pDayEndNo, ParameterDirection.Input);
                    DB.AddParameter("@PaymentTypeID", DbType.Int32, (int)LordaliaPaymentType.CorrectionEntry, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var transaction = new DayEndTransactionModel();
                            transaction.ID = await DB.SQLGetId(SQLdta, 0);
                            transaction.TransactionDate = await DB.SQLGetDateTime(SQLdta, 1);
                            transaction.Date = await DB.SQLGetDateTime(SQLdta, 2);
                            transaction.SalesTime = await DB.SQLGetDateTime(SQLdta, 3);
                            transaction.TransactionTypeID = await DB.SQLGetId(SQLdta, 4);
                            transaction.CustomerID = await DB.SQLGetId(SQLdta, 5);
                            transaction.Quantity = await DB.SQLGetInt32(SQLdta, 6);
                            transaction.Amount = await DB.SQLGetDecimal(SQLdta, 7);
                            transaction.VAT = await DB.SQLGetDecimal(SQLdta, 8);
                            transaction.Nett = await DB.SQLGetDecimal(SQLdta, 9);
                            transaction.CCType = await DB.SQLGetString(SQLdta, 10);
                            transaction.Field2 = await DB.SQLGetString(SQLdta, 11);
                            transaction.Field3 = await DB.SQLGetString(SQLdta, 12);
                            transaction.Field4 = await DB.SQLGetString(SQLdta, 13);
                            transaction.LinkReference = await DB.SQLGetString(SQLdta, 14);
                            // IsKitchenMemo 1 maps to KitchenOrder; any other value maps to
                            // Dispatched.
                            transaction.Kitchen = (await DB.SQLGetInt32(SQLdta, 15)) == 1 ? LordaliaKitchenStatuses.KitchenOrder : LordaliaKitchenStatuses.Dispatched;
                            transaction.IsVoid = (await DB.SQLGetInt32(SQLdta, 16)) == 1;
                            transaction.User = await DB.SQLGetString(SQLdta, 17);
                            transaction.TransactionType = await DB.SQLGetString(SQLdta, 18);
                            transaction.ContactID = await DB.SQLGetId(SQLdta, 19);
                            transaction.Client = await DB.SQLGetString(SQLdta, 20);
                            transaction.Notify = await DB.SQLGetString(SQLdta, 21);
                            // Ordinal 22 (S.AccountID) is skipped; reading resumes at the account
                            // name.
                            transaction.Account = await DB.SQLGetString(SQLdta, 23);
                            // Values below 1 are raised to 1, so a line with no account type still
                            // gets type 1.
                            transaction.AccountTypeID = Math.Max(await DB.SQLGetId(SQLdta, 24), 1);
                            transaction.ResNo = await DB.SQLGetString(SQLdta, 25);
                            transaction.ProductID = await DB.SQLGetId(SQLdta, 26);
                            transaction.Product = await DB.SQLGetString(SQLdta, 27);
                            // The integer in Field1 is cast straight to ProductTypeTypes, with no
                            // range check.
                            transaction.ProductType = (ProductTypeTypes)(await DB.SQLGetInt32(SQLdta, 28));
                            transaction.TableNumber = await DB.SQLGetString(SQLdta, 29);

                            transaction.PaymentTypeID = await DB.SQLGetId(SQLdta, 30);
                            transaction.PPaymentType = await DB.SQLGetString(SQLdta, 31);
                            transaction.PCCType = await DB.SQLGetString(SQLdta, 32);
                            transaction.PMemo = await DB.SQLGetString(SQLdta, 33);
                            transaction.POrderNo = await DB.SQLGetString(SQLdta, 34);
                            transaction.ProductClient = await DB.SQLGetString(SQLdta, 35);

                            // For a positive day-end number, the joined payment-type name is
                            // replaced with getPaymentType's fixed text, or blanked when there is
                            // no payment type. For zero or negative numbers, the joined name is
                            // kept.
                            if (pDayEndNo > 0)
                            {
                                if (transaction.PaymentTypeID > 0)
                                {
                                    transaction.PPaymentType = getPaymentType(transaction.PaymentTypeID);
                                }
                                else
                                {
                                    transaction.PPaymentType = "";
                                }
                            }

                            transactions.Add(transaction);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.System);
            }

            return transactions;
        }

        /// <summary>
        /// Fixed map from payment type ID to display text. IDs that are not listed return an empty
        /// string, and IDs 3 and 22 both map to "Cheque".
        /// </summary>
        private static string getPaymentType(int paymentTypeID)
        {
            switch (paymentTypeID)
            {
                case 1:
                    return "Cash";

                case 2:
                    return "Credit Card";

                case 3:
                    return "Cheque";

                case 4:
                    return "Bank Transfer";

                case 5:
                    return "Postal Order";

                case 7:
                    return "Debit Card";

                case 8:
                    return "Internet Transfer";

                case 9:
                    return "Transfer";

                case 12:
                    return "Internet CC";

                case 14:
                    return "Forex Cash";

                case 15:
                    return "Forex Travellers Cheques";

                case 16:
                    return "Change";

                case 17:
                    return "mPay";

                case 22:
                    return "Cheque";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Sets DateExported to the current date for period pReconID. The row must still have no
        /// export date, and the period with the next lower ID must already have one. Returns true
        /// only when a row was updated.
        /// </summary>
        public static async Task<bool> UpdateDateExported(ReportAccountingType pAccountingType, int pReconID)
        {
            var updated = false;

            try
            {
                string Table = string.Empty,
                       Column = string.Empty;

                switch (pAccountingType)
                {
                    case ReportAccountingType.MonthEnd:
                        Table = "GarletorMonthEnds";
                        Column = "MonthEndID";
                        break;

                    case ReportAccountingType.SalesRecon:
                        Table = "SdSalesRecon";
                        Column = "SalesReconID";
                        break;

                    case ReportAccountingType.AccountingExport:
                        Table = "GarletorAccountingExports";
                        Column = "AccountingExportID";
                        break;

                    // Report types not handled here return false without touching the database.
                    default:
                        return false;
                }

                // The table and column names come only from the switch above, and pReconID is an
                // int, so only those values are pasted into the statement.
                var CMDText = "UPDATE " + Table + " SET " + Table + ".DateExported = @DateExported WHERE " + Table + "." + Column + " =" + pReconID.ToString() + " AND " + Table + ".DateExported IS NULL AND ((SELECT E1.DateExported FROM " + Table + " E1 WITH (NOLOCK) WHERE E1." + Column + " = (SELECT TOP 1 E2." + Column + " FROM " + Table + " E2 WITH (NOLOCK) WHERE E2." + Column + " <" + pReconID.ToString() + " ORDER BY E2." + Column + " DESC)) IS NOT NULL)";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(CMDText, null);
                    DB.AddParameter("@DateExported", DbType.DateTime, Utilities.Methods.GetCurrentDate(), ParameterDirection.Input);

                    var result = await DB.ExecuteNonQuery();
                    // Zero affected rows means the period was already stamped, does not exist, or
                    // its predecessor is not yet exported.
                    updated = result > 0;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.System);
            }

            return updated;
        }
    }
}
