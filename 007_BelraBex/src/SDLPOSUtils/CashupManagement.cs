/*
 * Reads cash-up data from the transaction tables and turns it into lists and totals for cash-up
 * management screens and slips: per-day cash-up counts, per-user and per-revenue-centre report
 * rows, a line-by-line breakdown of one cash-up, meal-period cover figures and a list of day ends.
 * Most methods build SQL as strings, run it through a handler from
 * DatabaseHandler.GetDatabaseHandler and read columns by position, so each private SQL builder and
 * the loop that reads its result must agree on column order. Figures are gathered twice, once for
 * rows cashed up under a number and once for rows reversed under it with amounts negated, and the
 * two are added before display. Payments come from separate queries and are merged into the totals
 * by payment type. Most public loaders log any exception and return whatever they had built by
 * then.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System.Threading.Tasks;
using Infrastructure.Common;
using System.Data.Common;

namespace BelraBex
{
    /// <summary>
    /// Static helpers only; there is no instance state, so every call opens its own database
    /// handler or uses the one passed in.
    /// </summary>
    public class CashupManagement
    {

        /// <summary>
        /// Builds the user picker list: a first entry with ID -1 and the text "&lt; ALL &gt;", then
        /// one entry per active user in the cached user list, in cache order, with the display name
        /// resolved through SdlUser.UserDisplayName.
        /// </summary>
        public static List<SearchUserComboModel> loadCashupUsers()
        {
            List<SearchUserComboModel> lst = new List<SearchUserComboModel>();
            SearchUserComboModel cbSpecification = new SearchUserComboModel();
            // -1 marks "all users"; loadCashUpManagement only adds a user filter when UserID is
            // greater than zero, so this entry leaves the query unfiltered.
            cbSpecification.ID = -1;
            cbSpecification.Description = "< ALL >";
            lst.Add(cbSpecification);
            // Inactive users are left out of the picker even if they have cash-ups in the period.
            foreach (SdlUserModel mUs in GarletorCache.Users.Where(U => U.IsActive))
            {
                cbSpecification = new SearchUserComboModel();
                cbSpecification.ID = mUs.UserID;
                cbSpecification.Description = SdlUser.UserDisplayName(mUs.UserID);
                lst.Add(cbSpecification);
            }
            return lst;
        }

        /// <summary>
        /// Returns one entry per calendar day on which cash-ups happened between FromDate and
        /// ToDate, with the number of result rows for that day in EmployeeCount. Each result row is
        /// one (day, cash-up number, user) group, so a user who cashed up twice on one day counts
        /// twice. Rows arrive ordered by day, and the loop emits a day's entry only when the next
        /// row's day differs, plus a final entry after the loop. On an exception the log is written
        /// and the entries built so far are returned.
        /// </summary>
        public static async Task<List<CashupManagementUsers>> loadCashUpManagement(CashUpManagementData pData)
        {
            List<CashupManagementUsers> CashUpUsers = new List<CashupManagementUsers>();
            try
            {
                int count = 0;
                DateTime currentDate = new DateTime();
                DateTime prevDate = new DateTime();
                List<int> mShowUserIDs = new List<int>();
                // The first column truncates DateCashedUp to midnight (days since day zero cast
                // back to datetime), which is what makes rows from the same day compare equal in
                // the loop below. The user filter is added only for a positive UserID, so the "<
                // ALL >" entry with ID -1 leaves it out. The second selected column is not read
                // below.
                string sql = "SELECT CAST(datediff(d,0,DateCashedUp) as datetime),(SELECT AuthApps FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdTransactions.UserID),UserID FROM SdTransactions WITH (NOLOCK) WHERE DateCashedUp IS NOT NULL AND DateCashedUp >= @DateStart AND DateCashedUp <= @EndDate" + (pData.UserID > 0 ? " AND UserID=" + DBUtils.SQLSetIdParm(pData.UserID) : "");
                // A null or empty revenue centre list adds no filter, so all revenue centres are
                // counted.
                if (pData.RevenueCentreIDs != null && pData.RevenueCentreIDs.Count > 0)
                {
                    sql += " AND RevenueCentreID IN(" + String.Join(",", (from x in pData.RevenueCentreIDs select x.ToString()).ToArray()) + ")";
                }
                // Grouping by day, cash-up number and user gives one row per user cash-up per day;
                // ordering by the day is required because the loop only detects a new day by
                // comparing with the previous row.
                sql += " GROUP BY CAST(datediff(d,0,DateCashedUp) as datetime), CashUpNumber, UserID ORDER BY CAST(datediff(d,0,DateCashedUp) as datetime)";
                // The empty string is passed straight through to GetDatabaseHandler; the handler
                // is disposed when the block ends, after the reader.
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@DateStart", DbType.DateTime, pData.FromDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pData.ToDate, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        CashupManagementUsers itemCashUpUsers;
                        while (await SQLdta.ReadAsync())
                        {
                            itemCashUpUsers = new CashupManagementUsers();
                            // Column 2 is UserID; each distinct ID is kept once, in first-seen
                            // order.
                            var userID = await DB.SQLGetId(SQLdta, 2);
                            if (!mShowUserIDs.Contains(userID))
                            {
                                mShowUserIDs.Add(userID);
                            }
                           
                            // Column 0 is the midnight-truncated cash-up date; it is kept outside
                            // the loop so the final group can be emitted after the last row.
                            currentDate = await DB.SQLGetDateTime(SQLdta, 0);

                            // prevDate still holds the default DateTime only before the first row,
                            // so this branch starts the first day's count at 1.
                            if (prevDate == DateTime.MinValue)
                            {
                                prevDate = currentDate;
                                count++;
                            }
                            else if (currentDate == prevDate)
                            {
                                prevDate = currentDate;
                                count++;
                            }
                            else
                            {
                                // A new day has started: the finished entry describes prevDate
                                // with the count gathered so far. Example: rows dated 1st, 1st,
                                // 2nd give an entry "yyyy/MM/dd" for the 1st with count 2 here,
                                // and the 2nd is emitted after the loop with count 1.
                                itemCashUpUsers.Employees = mShowUserIDs;
                                itemCashUpUsers.EmployeeCount = count.ToString();
                                itemCashUpUsers.Date = prevDate.ToString("yyyy/MM/dd");
                                CashUpUsers.Add(itemCashUpUsers);
                                prevDate = currentDate;
                                // The current row is the first of the new day, hence 1 rather than
                                // 0.
                                count = 1;
                            }
                        }
                        // currentDate stays at its default only when no row was read, so an empty
                        // result produces an empty list rather than a single zero-count entry.
                        if (currentDate != DateTime.MinValue)
                        {
                            itemCashUpUsers = new CashupManagementUsers();
                            itemCashUpUsers.Employees = mShowUserIDs;
                            itemCashUpUsers.EmployeeCount = count.ToString();
                            itemCashUpUsers.Date = currentDate.ToString("yyyy/MM/dd");
                            CashUpUsers.Add(itemCashUpUsers);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any failure, including in the query or reader, is logged and the method still
                // returns the list with whatever entries were added before the failure.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "", Ex, false, LordaliaLogCategory.Semooc);
            }
            return CashUpUsers;
        }

        private static string getCashupMngRepSql(int pUserID = -1, int pCashupNumber = -1, int pRevCentre = -1)
        {
            string sqlString = "";
            string crossRevCentreNetSQL = "";
            try
            {
                // The mode switch is repeated for each part of the statement; every pair must stay
                // in step, or the subqueries and the outer WHERE will describe different sets of
                // rows.
                if (pCashupNumber > 0)
                {
                    // Reversal mode: a deliberately unclosed subquery prefix that sums negated
                    // amounts of rows reversed under pCashupNumber in this revenue centre. Each
                    // later use appends its own extra conditions and then closes the subquery with
                    // a closing bracket and an alias.
                    crossRevCentreNetSQL = ",(SELECT SUM(Amount * -1) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.Reversed_CashUpNumber IS NOT NULL AND TT.Reversed_CashUpNumber=" + pCashupNumber + " AND TT.RevenueCentreID=" + DBUtils.SQLSetIdParm(pRevCentre);
                }
                else
                {
                    // Normal mode: the same unclosed prefix, but correlated to the outer row
                    // through TT.CashUpNumber = T.CashUpNumber, so each output row carries the
                    // sums for its own cash-up.
                    crossRevCentreNetSQL = ",(SELECT SUM(Amount) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber = T.CashUpNumber AND TT.RevenueCentreID=" + DBUtils.SQLSetIdParm(pRevCentre);
                }

                // Column 0 is UserID and column 1 the outer row's cash-up number; readers depend
                // on these two positions.
                sqlString = "SELECT UserID,T.CashUpNumber";
                if (pCashupNumber > 0)
                {
                    // Column 2, the cash-up time, is taken from any one row that carries the
                    // number, since TOP 1 has no ORDER BY.
                    sqlString += ",(SELECT TOP 1 DateCashedUp FROM SdTransactions TT WITH (NOLOCK) WHERE TT.Reversed_CashUpNumber=" + pCashupNumber + " )";
                }
                else
                {
                    sqlString += ",(SELECT TOP 1 DateCashedUp FROM SdTransactions TT WITH (NOLOCK) WHERE TT.CashUpNumber=T.CashUpNumber)";
                }

                // Appends columns 3 to 14 by reusing the open prefix with different conditions.
                // Rows count as not returned when ReturnedDate is null or equals 1753-01-01, the
                // smallest SQL Server datetime. CashedUpSales takes product or levy rows not
                // linked to a reservation or account, directly or through the tab's external IDs;
                // postings takes the linked ones. Expenses, Gratuities and EmployeeComissions
                // split expense rows by fixed ID lists; columns 8 and 9 sum FloatReceived and
                // Total from SXCashUps for the cash-up. Expensepostings, Paymentpostings and
                // GratuitiesPosting are the tab-linked counterparts, and ReturnsAmount sums
                // returned tab rows. Column 14 is the revenue centre name with "< Unspecified >"
                // for no match.
                sqlString += crossRevCentreNetSQL + " AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND  (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)) AS CashedUpSales" + crossRevCentreNetSQL + " AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND TT.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS postings" + crossRevCentreNetSQL + " AND TT.ExpenseTypeID IS NOT NULL AND TT.ExpenseTypeID NOT IN (6,27,28,29,19,17,18,26)) AS Expenses" + crossRevCentreNetSQL + " AND ((TT.ExpenseTypeID IN (19,17,18,26)))) AS Gratuities " + crossRevCentreNetSQL + " AND ((TT.ExpenseTypeID  IN (27,29,28)))) AS EmployeeComissions ,(SELECT SUM(FloatReceived) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber=T.CashUpNumber),(SELECT SUM(Total) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber=T.CashUpNumber)" + crossRevCentreNetSQL + " AND TT.ExpenseTypeID IS NOT NULL AND TT.ExpenseTypeID NOT IN (6,27,28,29,19,17,18,26) AND TT.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS Expensepostings" + crossRevCentreNetSQL + " AND TT.PaymentTypeID IS NOT NULL AND TT.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS Paymentpostings" + crossRevCentreNetSQL + " AND TT.ExpenseTypeID IS NOT NULL AND ((TT.ExpenseTypeID IN (19,17,18,26))) AND TT.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS GratuitiesPosting " + crossRevCentreNetSQL + " AND TT.PosTabID IS NOT NULL AND TT.ReturnedDate IS NOT NULL AND TT.ReturnedDate > CAST('1753-1-1' AS DATETIME)) AS ReturnsAmount  ,(ISNULL(RC.[Name], '< Unspecified >')) AS RevCentre ";

                // Column 15, CrossRevenueNet, adds two parts, each defaulting to 0 through ISNULL:
                // sales whose main terminal revenue centre is this centre but which were booked to
                // another centre, plus the negated sales booked to this centre from a terminal
                // whose main centre differs. Example in normal mode: 80 rung up here for another
                // centre and 30 rung up elsewhere for this centre give 80 + (-30) = 50.
                if (pCashupNumber > 0)
                {
                    sqlString += ",(ISNULL((SELECT SUM(Amount * -1) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.Reversed_CashUpNumber IS NOT NULL AND TT.Reversed_CashUpNumber=" + pCashupNumber + "  AND TT.MainTerminalRevenueCentreID =" + DBUtils.SQLSetIdParm(pRevCentre) + " AND TT.MainTerminalRevenueCentreID <> TT.RevenueCentreID AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)), 0) + ISNULL((SELECT SUM(Amount) * -1 FROM SdTransactions TT WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber = T.CashUpNumber AND TT.RevenueCentreID =" + DBUtils.SQLSetIdParm(pRevCentre) + "  AND TT.MainTerminalRevenueCentreID <> TT.RevenueCentreID AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)), 0)) AS CrossRevenueNet";
                }
                else
                {
                    // Normal-mode version of column 15, correlated to the outer cash-up number
                    // instead of using pCashupNumber.
                    sqlString += ",(ISNULL((SELECT SUM(Amount) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber = T.CashUpNumber AND TT.MainTerminalRevenueCentreID =" + DBUtils.SQLSetIdParm(pRevCentre) + " AND TT.MainTerminalRevenueCentreID <> TT.RevenueCentreID AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)), 0) + ISNULL((SELECT SUM(Amount) * -1 FROM SdTransactions TT WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber = T.CashUpNumber AND TT.RevenueCentreID =" + DBUtils.SQLSetIdParm(pRevCentre) + "  AND TT.MainTerminalRevenueCentreID <> TT.RevenueCentreID AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)), 0)) AS CrossRevenueNet";
                }

                // The full join to the revenue centre table supplies RC.[Name] for column 14 and
                // the GROUP BY; the WHERE on T.RevenueCentreID below drops rows without a
                // transaction.
                sqlString += " FROM SdTransactions T WITH (NOLOCK) FULL JOIN GarletorPOSRevenueCentres RC WITH (NOLOCK) ON T.RevenueCentreID = RC.POSRevenueID ";
                // Only reversal mode leaves the date range out; @FromDate and @ToDate are still
                // added as parameters by the callers, and normal mode needs them.
                if (pCashupNumber > 0)
                {
                    sqlString += " WHERE T.Reversed_CashUpNumber IS NOT NULL";
                }
                else
                {
                    sqlString += " WHERE T.CashUpNumber IS NOT NULL AND (CAST(T.DateCashedUp AS DATETIME) BETWEEN @FromDate AND @ToDate)";
                }
                // Reversed rows are matched to the user through Change_UserID, cashed-up rows
                // through UserID.
                if (pCashupNumber > 0)
                {
                    sqlString += " AND T.Change_UserID=" + DBUtils.SQLSetIdParm(pUserID);
                }
                else
                {
                    sqlString += " AND T.UserID=" + DBUtils.SQLSetIdParm(pUserID);
                }
                // DBUtils.SQLSetIdParm formats the ID for direct inclusion in the SQL text; it is
                // applied to user and revenue centre IDs, while pCashupNumber is appended as a
                // plain integer.
                sqlString += " AND T.RevenueCentreID=" + DBUtils.SQLSetIdParm(pRevCentre);
                if (pCashupNumber > 0)
                {
                    sqlString += " AND T.Reversed_CashUpNumber IS NOT NULL AND T.Reversed_CashUpNumber=" + pCashupNumber;
                }
                // Grouping by cash-up time, number, user and centre name gives one row per cash-up
                // in normal mode; in reversal mode the outer rows are all reversed under the same
                // number, so callers read only the first row.
                sqlString += " GROUP BY CAST(T.DateCashedUp as datetime), T.CashUpNumber, T.UserID, RC.[Name] ORDER BY T.CashUpNumber";
            }
            catch (Exception Ex)
            {
                // On failure the method returns an empty string, which LoadCashUpReportData checks
                // before running the reversal query.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in getCashupMngRepSql", Ex, false, LordaliaLogCategory.Semooc);
            }
            return sqlString;
        }

        /// <summary>
        /// Runs the payments-by-type query for one user and revenue centre on the caller's handler
        /// and returns one item per row. Normal mode (pCashupNumber at or below zero) returns rows
        /// for every cash-up of the user in the date range, grouped by cash-up and payment type.
        /// Reversal mode returns negated sums of payments reversed under pCashupNumber, grouped by
        /// payment type only, with the cash-up number echoed as a literal in column 0 so the caller
        /// can match the rows to that cash-up. The reader is closed before returning, so the caller
        /// may reuse DB for its next command. Errors are logged and the list built so far is
        /// returned.
        /// </summary>
        private static async Task<List<CashupPaymentsList>> getCashupMngPaymentsRepSql(DateTime pFromDate, DateTime pToDate, IDatabase DB, int pUserID = -1, int pCashupNumber = -1, int pRevCentre = -1)
        {
            string sqlString = "";
            string postingString = "";
            List<CashupPaymentsList> cashupPayments = new List<CashupPaymentsList>();
            try
            {
                if (pCashupNumber > 0)
                {
                    // Reversal prefix: negated sums of this payment type's rows reversed under
                    // pCashupNumber; closed by the text appended on the next lines.
                    postingString = ",(SELECT SUM(Amount * -1) FROM SdTransactions TT WHERE TT.Reversed_CashUpNumber IS NOT NULL AND TT.Reversed_CashUpNumber=" + pCashupNumber + " AND TT.RevenueCentreID=" + DBUtils.SQLSetIdParm(pRevCentre) + " AND TT.PaymentTypeID = T.PaymentTypeID";
                }
                else
                {
                    // Normal prefix: sums of this payment type's rows in the outer row's cash-up,
                    // so each output row gets its own cash-up's amount.
                    postingString = ",(SELECT SUM(Amount) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber = T.CashUpNumber AND TT.RevenueCentreID=" + DBUtils.SQLSetIdParm(pRevCentre) + " AND TT.PaymentTypeID = T.PaymentTypeID";
                }

                // Column 0 is the cash-up number. Reversal mode writes pCashupNumber into the SQL
                // as a constant because the outer rows are grouped by payment type only and have
                // no single CashUpNumber to select.
                sqlString = "SELECT " + (pCashupNumber > 0 ? pCashupNumber.ToString() : "T.CashupNumber") + ",T.PaymentTypeID";
                // The subquery is limited to payment type IDs present in the cached payment types,
                // and column 3 looks up the type name in the database.
                sqlString += postingString + " AND TT.PaymentTypeID IN (" + String.Join(",", (from P in GarletorCache.PaymentTypes select P.PaymentTypeID).ToArray()) + ")) ,(SELECT P.Name FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID)  FROM SdTransactions T WITH (NOLOCK)";
                if (pCashupNumber > 0)
                {
                    sqlString += " WHERE T.Reversed_CashUpNumber IS NOT NULL";
                }
                else
                {
                    sqlString += " WHERE T.CashUpNumber IS NOT NULL AND (CAST(T.DateCashedUp AS DATETIME) BETWEEN @FromDate AND @ToDate)";
                }
                if (pCashupNumber > 0)
                {
                    sqlString += " AND T.Change_UserID=" + DBUtils.SQLSetIdParm(pUserID);
                }
                else
                {
                    sqlString += " AND T.UserID=" + DBUtils.SQLSetIdParm(pUserID);
                }
                sqlString += " AND T.RevenueCentreID=" + DBUtils.SQLSetIdParm(pRevCentre);
                // Only payment rows are grouped; other transaction kinds have no PaymentTypeID.
                sqlString += " AND T.PaymentTypeID IS NOT NULL";
                if (pCashupNumber > 0)
                {
                    sqlString += " AND T.Reversed_CashUpNumber IS NOT NULL AND T.Reversed_CashUpNumber=" + pCashupNumber;
                }
                // The GROUP BY must match column 0: in reversal mode the number is constant, so
                // grouping by type alone is enough, while normal mode must group by cash-up number
                // to select it.
                if (pCashupNumber > 0)
                {
                    sqlString += " GROUP BY T.PaymentTypeID ORDER BY T.PaymentTypeID";
                }
                else
                {
                    sqlString += " GROUP BY T.CashUpNumber, T.UserID, T.PaymentTypeID ORDER BY T.CashUpNumber";
                }

                // The command replaces any previous one on the shared handler; the caller runs
                // this before setting up its own command so the two do not interfere.
                DB.CreateCommand(sqlString);
                DB.AddParameter("@FromDate", DbType.DateTime, pFromDate, ParameterDirection.Input);
                DB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);

                // Column order read here: 0 cash-up number, 1 payment type, 2 amount, 3 type name.
                using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                {
                    while (await SQLDta.ReadAsync())
                    {
                        CashupPaymentsList payment = new CashupPaymentsList();
                        payment.CashupID = await DB.SQLGetId(SQLDta, 0);
                        payment.PaymentTypeID = await DB.SQLGetId(SQLDta, 1);
                        payment.Amount = await DB.SQLGetDecimal(SQLDta, 2);
                        payment.PaymentTypeName = await DB.SQLGetString(SQLDta, 3);
                        // The refund flag comes from the cached payment type; it later decides
                        // whether an amount is counted in TotalPayments or TotalRefunds.
                        var cpt = GarletorCache.PaymentTypes.Find(P => P.PaymentTypeID == payment.PaymentTypeID);
                        payment.ShowRefund = cpt.ShowAsRefund;
                        cashupPayments.Add(payment);
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in getCashupMngPaymentsRepSql", Ex, false, LordaliaLogCategory.Semooc);
            }
            return cashupPayments;
        }

        /// <summary>
        /// Produces the four figures used for the short/over value: cash and payout amounts as
        /// recorded by the user (through CashupPayments.LoadUserCashPayments) and as summed from
        /// transactions (through getPaymentAmount). All four start at zero and stay zero when the
        /// user payments come back null. The asynchronous loaders are waited on with Result, so
        /// this method blocks until they finish.
        /// </summary>
        private static void getComputerUserValues(List<int> pCashUpIDs, out decimal userCashAmount, out decimal userPayoutAmount, out decimal computerCashAmount, out decimal computerPayoutAmount)
        {
            userCashAmount = 0;
            userPayoutAmount = 0;
            computerCashAmount = 0;
            computerPayoutAmount = 0;
            // The list holds the user's own entries per payment type for the given cash-ups.
            List<UserCashupPayments> userPayments = CashupPayments.LoadUserCashPayments(pCashUpIDs).Result;

            if (userPayments != null)
            {
                // Only entries whose type equals the Cash system payment type count here; any
                // other type adds 0 to the sum.
                userCashAmount = userPayments.Sum(p => (p.PaymentTypeID > 0) && ((int)p.PaymentTypeID == (int)SystemPaymentType.Cash) ? p.Amount : 0);
                userPayoutAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && ((int)p.PaymentTypeID == (int)SystemPaymentType.Payout) ? p.Amount : 0);
                // The transaction-side figures are fetched only when user entries exist, so a null
                // user list also leaves these at zero.
                computerCashAmount = getPaymentAmount((int)SystemPaymentType.Cash, pCashUpIDs).Result;
                computerPayoutAmount = getPaymentAmount((int)SystemPaymentType.Payout, pCashUpIDs).Result;
            }
        }

        /// <summary>
        /// Sums transaction amounts of one payment type across the given cash-ups, counting only
        /// users whose FloatControl flag is true, and returns the sum with a sign rule applied. It
        /// opens its own handler and has no exception handler, so database errors reach the caller.
        /// </summary>
        private static async Task<decimal> getPaymentAmount(int payTypeID, List<int> pCashupIDs)
        {
            decimal cashupAmount = 0;
            // The payment type ID and the SQLBoolean value are written straight into the SQL text;
            // the FloatControl subquery limits the sum to users with that flag set.
            string sqlstr = "SELECT SUM (Amount) FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID=" + payTypeID + " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")";
            // Example: cash-ups [7, 9] produce " AND CashUpNumber IN(7,9)".
            sqlstr += " AND CashUpNumber IN(" + string.Join(",", (from x in pCashupIDs select x.ToString()).ToArray()) + ")";

            using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(sqlstr);
                using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                {
                    // SUM without GROUP BY yields a single row, so the loop body runs once and
                    // keeps that value.
                    while (await SQLDta.ReadAsync())
                    {
                         cashupAmount = await DB.SQLGetDecimal(SQLDta, 0);
                    }
                }
            }

            // Positive sums for every type except Payout are turned negative; payouts and already
            // negative sums are left as they are. Example: a cash sum of 150 becomes -150, a
            // payout sum of 40 stays 40, a cash sum of -150 stays -150. Callers compare absolute
            // values, so only the magnitude matters for short/over.
            if (cashupAmount > 0 && payTypeID != (int)SystemPaymentType.Payout)
            {
                cashupAmount *= decimal.MinusOne;
            }

            return cashupAmount;
        }

        /// <summary>
        /// Accumulator for one user's total row in LoadCashUpReportData; each per-cash-up row adds
        /// its figures here, and the totals are copied into the summary row once all cash-ups of
        /// the user are read. Being a struct, it is held in a local variable and updated in place
        /// by +=.
        /// </summary>
        public struct DisplaySummarizedCashupModel
        {
            public string displayName { get; set; }
            public int userID { get; set; }
            public List<int> cashupNumbers { get; set; }
            public string time { get; set; }
            public decimal salesIncl { get; set; }
            public decimal returns { get; set; }
            public decimal expenses { get; set; }
            public decimal revenue { get; set; }
            public decimal postedSales { get; set; }
            public decimal postedExpense { get; set; }
            public decimal cash { get; set; }
            public decimal payoutPayments { get; set; }
            public decimal cashOnHand { get; set; }
            public decimal creditCard { get; set; }
            public decimal transfers { get; set; }
            public decimal otherPayments { get; set; }
            public decimal totalPayments { get; set; }
            public decimal postedPayments { get; set; }
            public decimal gratuities { get; set; }
            public decimal gratuitiesPosted { get; set; }
            public decimal PostedToAndFromOtherRevs { get; set; }
            public decimal Balance { get; set; }
            public decimal employeeCommissions { get; set; }
            public decimal floatReceived { get; set; }
            public decimal shortOver { get; set; }
            public decimal cashupTotal { get; set; }
        }

        /// <summary>
        /// Builds the cash-up management report: for each selected revenue centre and each selected
        /// user, one sub row per cash-up in the date range followed by one total row for the user.
        /// For every cash-up it reads the normal totals, adds the reversal totals for that cash-up
        /// number, merges reversed payments into the payment list, and derives sales, revenue and
        /// balance. A revenue centre appears in the result only if at least one row was added for
        /// it. Any exception is logged and the centres finished so far are returned.
        /// </summary>
        public async static Task<List<CashUpManagementReportData>> LoadCashUpReportData(CashUpManagementReportParams pData)
        {
            List<CashUpManagementReportData> result = new List<CashUpManagementReportData>();
            try
            {
                // This handler runs the per-user payment queries and the main report query;
                // reversal totals use a separate handler opened per cash-up.
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    foreach (POSItem revCentre in pData.RevCentres)
                    {
                        // Revenue centre entries with ID -1 are skipped, so only concrete centres
                        // are reported.
                        if (revCentre.ID != -1)
                        {
                            CashUpManagementReportData revCentreData = new CashUpManagementReportData()
                            {
                                RevenueCentre = revCentre.Name,
                                RCID = revCentre.ID,
                                UsersCashedUp = new List<ManagementUsersDataStruct>()

                            };
                            // Each user is processed separately; the lists and the accumulator
                            // below are created fresh for every user, so figures never carry over
                            // between users.
                            foreach (int userID in pData.Users)
                            {
                                ManagementUsersDataStruct userDataForRevCentre = new ManagementUsersDataStruct();
                                List<int> cashUpNumberIDs = new List<int>();
                                string cashUpIDs = "";
                                DisplaySummarizedCashupModel displayed = new DisplaySummarizedCashupModel();


                                // Normal-mode report SQL for this user and centre; -1 as the
                                // cash-up number selects the date-range mode.
                                string sql = getCashupMngRepSql(userID, -1, revCentre.ID);
                                // Payments are loaded before the report command is created on the
                                // same handler, because CreateCommand replaces the handler's
                                // current command and its date parameters must be added
                                // afterwards.
                                List<CashupPaymentsList> payments = await getCashupMngPaymentsRepSql(pData.FromDate, pData.ToDate, DB, userID, -1, revCentre.ID);
                                // @FromDate and @ToDate are the two placeholders in the
                                // normal-mode WHERE clause.
                                DB.CreateCommand(sql);
                                DB.AddParameter("@FromDate", DbType.DateTime, pData.FromDate, ParameterDirection.Input);
                                DB.AddParameter("@ToDate", DbType.DateTime, pData.ToDate, ParameterDirection.Input);

                                // Each row read here is one cash-up of this user in this centre,
                                // in cash-up number order.
                                using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                                {
                                    int i;
                                    while (await SQLDta.ReadAsync())
                                    {

                                        // Column 0 is the user; rows for users outside the
                                        // selection are skipped without touching any totals.
                                        i = await DB.SQLGetId(SQLDta, 0);
                                        if (!pData.Users.Contains(i))
                                        {
                                            continue;
                                        }

                                        // Column 1 is the cash-up number used to match payments
                                        // and to fetch reversals.
                                        int numberID = await DB.SQLGetId(SQLDta, 1);

                                        // Columns 3 to 13 follow the order produced by
                                        // getCashupMngRepSql: sales, postings, expenses,
                                        // gratuities, commissions, float, total, expense postings,
                                        // payment postings, gratuity postings, returns.
                                        decimal cashupSales = await DB.SQLGetDecimal(SQLDta, 3);
                                        decimal postings = await DB.SQLGetDecimal(SQLDta, 4);
                                        decimal expenses = await DB.SQLGetDecimal(SQLDta, 5);
                                        decimal gratuities = await DB.SQLGetDecimal(SQLDta, 6);
                                        decimal employeeCommissions = await DB.SQLGetDecimal(SQLDta, 7);
                                        decimal floatReceived = await DB.SQLGetDecimal(SQLDta, 8);
                                        decimal cashupTotal = await DB.SQLGetDecimal(SQLDta, 9);
                                        decimal expensePostings = await DB.SQLGetDecimal(SQLDta, 10);
                                        decimal paymentPostings = await DB.SQLGetDecimal(SQLDta, 11);
                                        decimal gratuityPostings = await DB.SQLGetDecimal(SQLDta, 12);
                                        decimal returns = await DB.SQLGetDecimal(SQLDta, 13);
                                        // Column 14, the centre name, is read and discarded; the
                                        // name shown comes from revCentre.Name.
                                        await DB.SQLGetString(SQLDta, 14);
                                        decimal postedToAndFromRevenueCentres = await DB.SQLGetDecimal(SQLDta, 15);

                                        // The list feeds both the short/over calculation below and
                                        // the comma-separated cash-up list on the total row.
                                        cashUpNumberIDs.Add(numberID);
                                        // Reversal-mode SQL for this cash-up number; its amount
                                        // columns are already negated, so they are simply added to
                                        // the normal figures.
                                        string reversalSql = getCashupMngRepSql(userID, numberID, revCentre.ID);
                                        // Reversed payments for this cash-up; column 0 carries
                                        // numberID, which lets the merge below match them against
                                        // payments of the same cash-up.
                                        List<CashupPaymentsList> reversePayments = await getCashupMngPaymentsRepSql(pData.FromDate, pData.ToDate, DB, userID, numberID, revCentre.ID);
                                        if (!String.IsNullOrEmpty(reversalSql))
                                        {
                                            // The reversal query uses its own handler while SQLDta
                                            // is still open on DB.
                                            using (IDatabase ReverseDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                            {
                                                ReverseDB.CreateCommand(reversalSql);
                                                ReverseDB.AddParameter("@FromDate", DbType.DateTime, pData.FromDate, ParameterDirection.Input);
                                                ReverseDB.AddParameter("@ToDate", DbType.DateTime, pData.ToDate, ParameterDirection.Input);
                                                using (DbDataReader ReverseSQLDta = await ReverseDB.ExecuteReader(true))
                                                {
                                                    // Only the first row is used; in reversal mode all
                                                    // outer rows share the same reversal number.
                                                    if (await ReverseSQLDta.ReadAsync())
                                                    {
                                                        cashupSales += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 3);
                                                        postings += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 4);
                                                        expenses += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 5);
                                                        gratuities += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 6);
                                                        employeeCommissions += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 7);
                                                        // The reversal float is always subtracted, whatever
                                                        // its stored sign: 200 and -200 both reduce
                                                        // floatReceived by 200.
                                                        floatReceived += -Math.Abs(await ReverseDB.SQLGetDecimal(ReverseSQLDta, 8));
                                                        cashupTotal += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 9);
                                                        expensePostings += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 10);
                                                        paymentPostings += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 11);
                                                        gratuityPostings += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 12);
                                                        returns += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 13);
                                                        // Column 14 is skipped again, so CrossRevenueNet is
                                                        // read from column 15.
                                                        postedToAndFromRevenueCentres += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 15);
                                                    }
                                                }
                                            }
                                        }

                                        // Merge Reversals into Payments
                                        if (reversePayments.Count > 0)
                                        {
                                            // Each reversed payment is added to the existing entry
                                            // with the same payment type and this cash-up number;
                                            // if none exists it is appended, so a type that
                                            // appears only in reversals still shows up.
                                            foreach (CashupPaymentsList P in reversePayments)
                                            {
                                                if (payments.Count > 0)
                                                {
                                                    // Matching on both type and cash-up keeps a reversal
                                                    // from being added to the same payment type of
                                                    // another cash-up of this user.
                                                    int index = payments.FindIndex(PP => (PP.PaymentTypeID == P.PaymentTypeID && PP.CashupID == numberID));
                                                    if (index != -1)
                                                    {
                                                        // The element is read, changed and stored back at
                                                        // the same index, which keeps the change in the list
                                                        // whether the element type is a value or a reference
                                                        // type.
                                                        CashupPaymentsList payment = payments[index];
                                                        payment.Amount += P.Amount;
                                                        payments[index] = payment;
                                                    }
                                                    else
                                                    {
                                                        payments.Add(P);
                                                    }
                                                }
                                                else
                                                {
                                                    payments.Add(P);
                                                }
                                            }
                                        }

                                        // Sales shown include postings, and revenue adds expenses
                                        // and returns to that. Example: sales 1000 and postings
                                        // 200 give 1200; with expenses -50 and returns -30 revenue
                                        // is 1120.
                                        decimal salesInclPosting = cashupSales + postings;
                                        decimal revenue = salesInclPosting + expenses + returns;

                                        userDataForRevCentre = new ManagementUsersDataStruct();
                                        userDataForRevCentre.UserID = i;
                                        // The display name is resolved from column 0 again; it is
                                        // the same value as i.
                                        userDataForRevCentre.User = SdlUser.UserDisplayName(await DB.SQLGetId(SQLDta, 0));
                                        userDataForRevCentre.CashupNumberID = numberID;
                                        // Only the time part of the cash-up date is shown on a sub
                                        // row.
                                        userDataForRevCentre.CashupDate = (await DB.SQLGetDateTime(SQLDta, 2)).ToString("HH:mm:ss");
                                        userDataForRevCentre.Sales = salesInclPosting.ToString("0.00");
                                        userDataForRevCentre.Expenses = expenses.ToString("0.00");
                                        userDataForRevCentre.Returns = returns.ToString("0.00");
                                        userDataForRevCentre.Revenue = revenue.ToString("0.00");
                                        // Posted sales, payments and gratuities are shown with
                                        // their sign flipped; the unflipped values are what the
                                        // balance formula subtracts.
                                        userDataForRevCentre.Posting = (-postings).ToString("0.00");
                                        userDataForRevCentre.PostedExpenses = expensePostings.ToString("0.00");
                                        // The payment list holds every cash-up of the user, so
                                        // each sub row takes only the entries of its own cash-up.
                                        userDataForRevCentre.Payments = payments.Where(P => P.CashupID == numberID).ToList();
                                        // Refund-type payments are kept out of TotalPayments and
                                        // shown in TotalRefunds instead; both read the merged
                                        // amounts.
                                        userDataForRevCentre.TotalPayments = payments.Where(P => P.CashupID == numberID && !P.ShowRefund).Sum(p => p.Amount).ToString("0.00");
                                        userDataForRevCentre.TotalRefunds = payments.Where(P => P.CashupID == numberID && P.ShowRefund).Sum(p => p.Amount).ToString("0.00");
                                        userDataForRevCentre.PostedPayments = (-paymentPostings).ToString("0.00");
                                        userDataForRevCentre.Grautities = gratuities.ToString("0.00");
                                        userDataForRevCentre.GratuitiesPosted = (-gratuityPostings).ToString("0.00");
                                        userDataForRevCentre.PostedToAndFromOtherRevs = postedToAndFromRevenueCentres.ToString("0.00");
                                        // Balance = revenue + gratuities + this cash-up's payments
                                        // + cross-centre net - (postings + expense, payment and
                                        // gratuity postings). Example: revenue 1120, gratuities
                                        // 20, payments -900, cross net 0, postings 200 and no
                                        // other postings give 1120 + 20 - 900 + 0 - 200 = 40.
                                        userDataForRevCentre.Balance = (revenue + gratuities + payments.Where(P => P.CashupID == numberID).Sum(p => p.Amount) + postedToAndFromRevenueCentres - (postings + expensePostings + paymentPostings + gratuityPostings)).ToString("0.00");
                                        userDataForRevCentre.EmployeeCommissions = employeeCommissions.ToString("0.00");
                                        userDataForRevCentre.floatReceived = floatReceived.ToString("0.00");
                                        // Over and cashupTotal start at "0.00"; Over is replaced
                                        // below only when a float was received, and cashupTotal is
                                        // always "0.00" on sub rows.
                                        userDataForRevCentre.Over = "0.00";
                                        userDataForRevCentre.cashupTotal = "0.00";

                                        decimal shortOrOver = 0;
                                        // Short/over is only worked out when a float was received
                                        // for the cash-up, counting the reversal float.
                                        if (floatReceived != decimal.Zero)
                                        {
                                            getComputerUserValues(cashUpNumberIDs, out decimal userCashAmount, out decimal userPayoutAmount, out decimal computerCashAmount, out decimal computerPayoutAmount);
                                            decimal cashAmount = userCashAmount + userPayoutAmount;
                                            decimal sdlcashamount = computerCashAmount + computerPayoutAmount;
                                            // Difference of magnitudes between the user's cash
                                            // plus payout and the transaction cash plus payout.
                                            // Example: user 500 + (-20) = 480, transactions -490 +
                                            // 0 = -490, so 480 - 490 = -10.
                                            shortOrOver = Math.Abs(cashAmount) - Math.Abs(sdlcashamount);
                                            userDataForRevCentre.Over = shortOrOver.ToString("0.00");
                                        }

                                        // SubRow true marks a per-cash-up line; the user's total
                                        // row is added with SubRow false.
                                        userDataForRevCentre.SubRow = true;
                                        revCentreData.UsersCashedUp.Add(userDataForRevCentre);

                                        // The total row takes its user ID and name from the last
                                        // row read; every row belongs to the same user because the
                                        // query filters on it.
                                        i = await DB.SQLGetId(SQLDta, 0);
                                        displayed.userID = i;
                                        displayed.displayName = SdlUser.UserDisplayName(await DB.SQLGetId(SQLDta, 0));
                                        displayed.time = "N/A";
                                        // The accumulator sums the same figures as the sub rows;
                                        // time stays "N/A" because a total spans several cash-ups.
                                        displayed.salesIncl += salesInclPosting;
                                        displayed.expenses += expenses;
                                        displayed.returns += returns;
                                        displayed.revenue += revenue;
                                        displayed.postedSales += postings;
                                        displayed.postedExpense += expensePostings;
                                        displayed.postedPayments += paymentPostings;
                                        displayed.gratuities += gratuities;
                                        displayed.gratuitiesPosted += gratuityPostings;
                                        displayed.PostedToAndFromOtherRevs += postedToAndFromRevenueCentres;
                                        // The same balance formula as the sub row, so the total
                                        // balance equals the sum of the sub row balances.
                                        displayed.Balance += revenue + gratuities + payments.Where(P => P.CashupID == numberID).Sum(p => p.Amount) + postedToAndFromRevenueCentres - (postings + expensePostings + paymentPostings + gratuityPostings);
                                        displayed.employeeCommissions += employeeCommissions;
                                        displayed.floatReceived += floatReceived;
                                        displayed.cashupTotal += cashupTotal;
                                        // Cash-ups without a float add 0 here, since shortOrOver
                                        // stays 0 for them.
                                        displayed.shortOver += shortOrOver;

                                    }

                                    //End of group
                                    displayed.cashupNumbers = cashUpNumberIDs;
                                    // Joins the cash-up numbers with ", " and no trailing
                                    // separator. Example: [12, 15, 19] gives "12, 15, 19"; a
                                    // single number gives just "12".
                                    for (int z = 0; z < displayed.cashupNumbers.Count; z++)
                                    {
                                        if (z == displayed.cashupNumbers.Count - 1)
                                        {
                                            cashUpIDs += displayed.cashupNumbers[z].ToString();
                                        }
                                        else
                                        {
                                            string add = cashUpIDs;
                                            i = displayed.cashupNumbers[z];
                                            cashUpIDs = add + i.ToString() + ", ";
                                        }

                                    }
                                }

                                // The string is empty only when no row was read for this user, so
                                // users without cash-ups in the period get no total row.
                                if (!string.IsNullOrEmpty(cashUpIDs))
                                {
                                    ManagementUsersDataStruct userDataTotalForRevenueCentre = new ManagementUsersDataStruct();

                                    userDataTotalForRevenueCentre.UserID = displayed.userID;
                                    userDataTotalForRevenueCentre.User = displayed.displayName;
                                    userDataTotalForRevenueCentre.CashupNumberIDs = cashUpIDs;
                                    userDataTotalForRevenueCentre.CashupDate = displayed.time;
                                    // The total row carries the full merged payment list, covering
                                    // all the user's cash-ups.
                                    userDataTotalForRevenueCentre.Payments = payments;
                                    userDataTotalForRevenueCentre.TotalPayments = payments.Where(p => !p.ShowRefund).Sum(p => p.Amount).ToString("0.00");
                                    userDataTotalForRevenueCentre.TotalRefunds = payments.Where(P => P.ShowRefund).Sum(p => p.Amount).ToString("0.00");
                                    userDataTotalForRevenueCentre.Sales = displayed.salesIncl.ToString("0.00");
                                    userDataTotalForRevenueCentre.Expenses = displayed.expenses.ToString("0.00");
                                    userDataTotalForRevenueCentre.Returns = displayed.returns.ToString("0.00");
                                    userDataTotalForRevenueCentre.Revenue = displayed.revenue.ToString("0.00");
                                    userDataTotalForRevenueCentre.PostedExpenses = displayed.postedExpense.ToString("0.00");
                                    // Posted values are negated for display here as on the sub
                                    // rows.
                                    userDataTotalForRevenueCentre.Posting = (-displayed.postedSales).ToString("0.00");
                                    userDataTotalForRevenueCentre.PostedPayments = (-displayed.postedPayments).ToString("0.00");
                                    userDataTotalForRevenueCentre.Grautities = displayed.gratuities.ToString("0.00");
                                    userDataTotalForRevenueCentre.GratuitiesPosted = (-displayed.gratuitiesPosted).ToString("0.00");
                                    userDataTotalForRevenueCentre.PostedToAndFromOtherRevs = displayed.PostedToAndFromOtherRevs.ToString("0.00");
                                    userDataTotalForRevenueCentre.Balance = displayed.Balance.ToString("0.00");
                                    userDataTotalForRevenueCentre.EmployeeCommissions = displayed.employeeCommissions.ToString("0.00");
                                    userDataTotalForRevenueCentre.floatReceived = displayed.floatReceived.ToString("0.00");
                                    userDataTotalForRevenueCentre.cashupTotal = displayed.cashupTotal.ToString("0.00");
                                    userDataTotalForRevenueCentre.Over = displayed.shortOver.ToString("0.00");
                                    // SubRow false marks the total line that follows the user's
                                    // sub rows.
                                    userDataTotalForRevenueCentre.SubRow = false;
                                    revCentreData.UsersCashedUp.Add(userDataTotalForRevenueCentre);
                                    // reset the struct
                                    displayed = new DisplaySummarizedCashupModel();
                                }
                            }

                            // Centres where none of the selected users cashed up are left out of
                            // the result.
                            if (revCentreData.UsersCashedUp.Count > 0)
                            {
                                result.Add(revCentreData);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The result holds the centres completed before the failure; a centre being built
                // when it failed is not added.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in LoadCashUpReportData", Ex, false, LordaliaLogCategory.Semooc);
            }
            return result;
        }
        /// <summary>
        /// Returns the line-by-line breakdown of one cash-up in a fixed order: product charges,
        /// levy charges, product credits, levy credits, then a Sales subtotal; expenses, expense
        /// reversals, then an Expenses subtotal; payments, payment reversals, then a Payments
        /// subtotal. Rows reversed under the cash-up number are negated and marked CreditActual. A
        /// number of zero or less returns an empty list. On an exception the log is written and the
        /// rows gathered so far are returned, so a failed call can end without its subtotals.
        /// </summary>
        public static async Task<List<CashUpManagementDetailedStruct>> loadDetailedCashUpManagement(int pcashUpID)
        {
            List<CashUpManagementDetailedStruct> detailedLoad = new List<CashUpManagementDetailedStruct>();
            decimal totalPay = 0;
            decimal totalExp = 0;
            decimal totalCharge = 0;
            string sql = "";
            int cashUpID = pcashUpID;
            CashUpManagementDetailedStruct item;
            // Non-positive numbers return at once without opening a database handler.
            if (cashUpID <= 0)
            {
                return detailedLoad;
            }
            try
            {
                // Product Charges
                sql = "SELECT GarletorProducts.ProductID, GarletorProducts.Name, GarletorProducts.Description,SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON GarletorProducts.ProductID=SdTransactions.ProductID WHERE SdTransactions.ProductID IS NOT NULL AND SdTransactions.CashUpNumber=" + cashUpID + " ORDER BY GarletorProducts.Name";
                // One handler runs all eight queries in sequence; each reader is disposed before
                // the next command is created.
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            item = new CashUpManagementDetailedStruct();
                            // Column 3 is the transaction amount, added unchanged to the charges
                            // total.
                            decimal total = await DB.SQLGetDecimal(SQLdta, 3);
                            // Names and descriptions are trimmed before display.
                            item.Product = (await DB.SQLGetString(SQLdta, 1)).Trim();
                            item.Description = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            item.Amount = total;
                            item.TransTypeID = tranType.Other;
                            detailedLoad.Add(item);
                            totalCharge += total;
                        }
                    }
                    // Product Levies
                    sql = "SELECT GarletorLevies.LevyID, GarletorLevies.Name, GarletorLevies.Description,SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorLevies WITH (NOLOCK) ON GarletorLevies.LevyID=SdTransactions.LevyID WHERE SdTransactions.LevyID IS NOT NULL AND SdTransactions.CashUpNumber=" + cashUpID + " ORDER BY GarletorLevies.Name";
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            item = new CashUpManagementDetailedStruct();
                            decimal total = await DB.SQLGetDecimal(SQLdta, 3);
                            item.Product = (await DB.SQLGetString(SQLdta, 1)).Trim();
                            item.Description = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            item.Amount = total;
                            item.TransTypeID = tranType.Other;
                            detailedLoad.Add(item);
                            totalCharge += total;
                        }
                    }

                    // Product Credits
                    sql = "SELECT GarletorProducts.ProductID, GarletorProducts.Name, GarletorProducts.Description,SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON GarletorProducts.ProductID=SdTransactions.ProductID WHERE SdTransactions.ProductID IS NOT NULL AND SdTransactions.Reversed_CashUpNumber=" + cashUpID + " ORDER BY GarletorProducts.Name";
                    // Products reversed under this cash-up number are matched through
                    // Reversed_CashUpNumber instead of CashUpNumber.
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            item = new CashUpManagementDetailedStruct();
                            // Reversed amounts are negated, so they reduce the sales subtotal.
                            // Example: charges of 100 and 20 plus a reversed 15 give a Sales
                            // subtotal of 100 + 20 - 15 = 105.
                            decimal total = -(await DB.SQLGetDecimal(SQLdta, 3));
                            item.Product = (await DB.SQLGetString(SQLdta, 1)).Trim();
                            item.Description = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            item.Amount = total;
                            item.TransTypeID = tranType.CreditActual;
                            detailedLoad.Add(item);
                            totalCharge += total;
                        }
                    }
                    // Product Levy Credits
                    sql = "SELECT GarletorLevies.LevyID, GarletorLevies.Name, GarletorLevies.Description,SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorLevies WITH (NOLOCK) ON GarletorLevies.LevyID=SdTransactions.LevyID WHERE SdTransactions.LevyID IS NOT NULL AND SdTransactions.Reversed_CashUpNumber=" + cashUpID + " ORDER BY GarletorLevies.Name";
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            item = new CashUpManagementDetailedStruct();
                            decimal total = -(await DB.SQLGetDecimal(SQLdta, 3));
                            item.Product = (await DB.SQLGetString(SQLdta, 1)).Trim();
                            item.Description = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            item.Amount = total;
                            item.TransTypeID = tranType.CreditActual;
                            detailedLoad.Add(item);
                            totalCharge += total;
                        }
                        // Sales Subtotal
                        item = new CashUpManagementDetailedStruct();
                        // The sales subtotal is added after both credit queries so it includes
                        // charges, levies and all credits.
                        item.Product = "Sales";
                        item.Description = "Total Sales";
                        item.Amount = totalCharge;
                        item.TransTypeID = tranType.SalesSubTotal;
                        detailedLoad.Add(item);
                    }
                    // Expenses
                    sql = "SELECT SdTransactions.ExpenseTypeID, GarletorExpenseTypes.Name, GarletorExpenseTypes.Description,SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorExpenseTypes WITH (NOLOCK) ON GarletorExpenseTypes.ExpenseTypeID=SdTransactions.ExpenseTypeID WHERE SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN " + SdlExpenseType.GetExpensePayments() + " AND SdTransactions.CashUpNumber=" + cashUpID + " ORDER BY GarletorExpenseTypes.Name";
                    // SdlExpenseType.GetExpensePayments is placed straight after NOT IN, so it
                    // must return a bracketed ID list; expense types in that list are reported
                    // with payments instead of expenses.
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            item = new CashUpManagementDetailedStruct();
                            decimal total = await DB.SQLGetDecimal(SQLdta, 3);
                            item.Product = (await DB.SQLGetString(SQLdta, 1)).Trim();
                            item.Description = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            item.Amount = total;
                            item.TransTypeID = tranType.Expense;
                            detailedLoad.Add(item);
                            totalExp += total;
                        }
                    }
                    // Expense Reversals
                    sql = "SELECT SdTransactions.ExpenseTypeID, GarletorExpenseTypes.Name, GarletorExpenseTypes.Description,SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorExpenseTypes WITH (NOLOCK) ON GarletorExpenseTypes.ExpenseTypeID=SdTransactions.ExpenseTypeID WHERE SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN " + SdlExpenseType.GetExpensePayments() + " AND SdTransactions.Reversed_CashUpNumber=" + cashUpID + " ORDER BY GarletorExpenseTypes.Name";
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            item = new CashUpManagementDetailedStruct();
                            // Reversed expenses are negated into the expense total in the same way
                            // as sales credits.
                            decimal total = -(await DB.SQLGetDecimal(SQLdta, 3));
                            item.Product = (await DB.SQLGetString(SQLdta, 1)).Trim();
                            item.Description = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            item.Amount = total;
                            item.TransTypeID = tranType.CreditActual;
                            detailedLoad.Add(item);
                            totalExp += total;
                        }
                        // Expense Subtotal
                        item = new CashUpManagementDetailedStruct();
                        // The expense subtotal covers expenses and their reversals only.
                        item.Product = "Expenses";
                        item.Description = "Expenses Made";
                        item.Amount = totalExp;
                        item.TransTypeID = tranType.ExpenseSubTotal;
                        detailedLoad.Add(item);
                    }
                    // Payments
                    sql = "SELECT SdTransactions.PaymentTypeID, isnull(GarletorPaymentTypes.Name,GarletorExpenseTypes.Name), isnull(GarletorPaymentTypes.Description,GarletorExpenseTypes.Description),SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorPaymentTypes WITH (NOLOCK) ON GarletorPaymentTypes.PaymentTypeID=SdTransactions.PaymentTypeID LEFT JOIN GarletorExpenseTypes WITH (NOLOCK) ON GarletorExpenseTypes.ExpenseTypeID=SdTransactions.ExpenseTypeID WHERE (SdTransactions.PaymentTypeID IS NOT NULL OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN " + SdlExpenseType.GetExpensePayments() + ")) AND SdTransactions.CashUpNumber=" + cashUpID + " ORDER BY GarletorPaymentTypes.Name,GarletorExpenseTypes.Name";
                    // Payments include real payment rows and expense rows whose type is in the
                    // expense-payment list. Left joins to both type tables let isnull pick the
                    // payment type name and description, falling back to the expense type ones.
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            item = new CashUpManagementDetailedStruct();
                            decimal total = await DB.SQLGetDecimal(SQLdta, 3);
                            item.Product = (await DB.SQLGetString(SQLdta, 1)).Trim();
                            item.Description = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            item.Amount = total;
                            item.TransTypeID = tranType.Payment;
                            detailedLoad.Add(item);
                            totalPay += total;
                        }
                    }
                    // Payment Reversals
                    sql = "SELECT SdTransactions.PaymentTypeID, isnull(GarletorPaymentTypes.Name,GarletorExpenseTypes.Name), isnull(GarletorPaymentTypes.Description,GarletorExpenseTypes.Description),SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorPaymentTypes WITH (NOLOCK) ON GarletorPaymentTypes.PaymentTypeID=SdTransactions.PaymentTypeID LEFT JOIN GarletorExpenseTypes WITH (NOLOCK) ON GarletorExpenseTypes.ExpenseTypeID=SdTransactions.ExpenseTypeID WHERE (SdTransactions.PaymentTypeID IS NOT NULL OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN " + SdlExpenseType.GetExpensePayments() + ")) AND SdTransactions.Reversed_CashUpNumber=" + cashUpID + " ORDER BY GarletorPaymentTypes.Name,GarletorExpenseTypes.Name";
                    // Same selection as the payments query, matched by Reversed_CashUpNumber;
                    // amounts are negated below.
                    DB.CreateCommand(sql);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            item = new CashUpManagementDetailedStruct();
                            decimal total = -(await DB.SQLGetDecimal(SQLdta, 3));
                            item.Product = (await DB.SQLGetString(SQLdta, 1)).Trim();
                            item.Description = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            item.Amount = total;
                            item.TransTypeID = tranType.CreditActual;
                            detailedLoad.Add(item);
                            totalPay += total;
                        }
                        // Payments Subtotal
                        item = new CashUpManagementDetailedStruct();
                        // The payment subtotal covers payment rows, expense-payment rows and their
                        // reversals.
                        item.Product = "Payments";
                        item.Description = "Total Payments Received";
                        item.Amount = totalPay;
                        item.TransTypeID = tranType.PaymentSubTotal;
                        detailedLoad.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in loadDetailedCashUpManagement", e, false, LordaliaLogCategory.Semooc);
            }
            return detailedLoad;
        }

        /// <summary>
        /// Returns covers, tables, revenue and product quantity for breakfast, lunch and dinner
        /// over the given day-end or cash-up numbers. pReconIDs is a comma-separated list of
        /// cash-up numbers; pRevCentreID filters one centre when greater than -3, and a non-empty
        /// pRevCentreIDs list replaces that filter. Each meal period is a separate result set of
        /// one row per closed tab, read into its own block of totals. Errors are logged and the
        /// totals reached so far are returned.
        /// </summary>
        public static async Task<DailyRevReportCoversData> GetCoverData(string pReconIDs, int pRevCentreID, List<int> pRevCentreIDs = null)

        {
            // Every total starts at zero, so a period with no rows reports zeros.
            DailyRevReportCoversData result = new DailyRevReportCoversData()
            {
                BreakfastCovers = 0,
                BreakfastTables = 0,
                BreakfastRevenue = 0,
                BreakfastProductQTY = 0,
                BreakfastOtherRevenue = 0,
                BreakfastOtherProductQTY = 0,

                LunchCovers = 0,
                LunchTables = 0,
                LunchRevenue = 0,
                LunchProductQTY = 0,
                LunchOtherRevenue = 0,
                LunchOtherProductQTY = 0,

                DinnerCovers = 0,
                DinnerTables = 0,
                DinnerRevenue = 0,
                DinnerProductQTY = 0,
                DinnerOtherRevenue = 0,
                DinnerOtherProductQTY = 0,
            };

            string sql, sqlWhere;
            DbDataAdapter adapter;
            DataSet returnResult;

            // IDs of -3 or less mean "no centre filter"; otherwise the centre goes in as the
            // @RevCentreID parameter. The condition ends in AND because the next condition in the
            // query follows directly.
            sqlWhere = pRevCentreID > -3 ? " T.RevenueCentreID = @RevCentreID AND " : "";
            if (pRevCentreIDs != null && pRevCentreIDs.Count > 0)
            {
                // A list of centres overrides the single ID; the IDs are joined into the SQL text,
                // e.g. [2, 5] gives "T.RevenueCentreID IN (2, 5) AND ".
                sqlWhere = " T.RevenueCentreID IN (" + string.Join(", ", pRevCentreIDs) + ") AND ";
            }
            // only whole numbers are passed on to the query
            string reconIDs = string.Join(",", (pReconIDs ?? "").Split(',').Select(id => id.Trim()).Where(id => int.TryParse(id, out int parsedID)));
            // reconIDs keeps only entries that parse as whole numbers after trimming, e.g. "12, x,
            // 15" becomes "12,15". Three statements follow, identical except for the meal category
            // time; each groups by tab, so each row holds one tab's covers, summed amount and
            // summed quantity, counting product rows only.
            sql = $@" SELECT 
						PT.Covers, 
						SUM(T.Amount) AS TableREV, 
						SUM(T.Quantity) AS ProdQTY 
						FROM SdPosTabs PT WITH (NOLOCK) 
						INNER JOIN SdTransactions T WITH (NOLOCK) ON PT.PosTabID = T.PosTabID 
						WHERE 
						{sqlWhere}
						PT.Closed = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} 
						AND (T.CashUpNumber > 0 AND (T.CashUpNumber IN ({reconIDs})))
						AND T.ProductID IS NOT NULL 
						AND T.MealCategoryTimeID IS NOT NULL 
						AND T.MealCategoryTimeID = {(int)SystemMealCategoryTime.Breakfast} 
						GROUP BY PT.PosTabID, PT.Covers; 

						SELECT 
						PT.Covers, 
						SUM(T.Amount) AS TableREV,
						SUM(T.Quantity) AS ProdQTY 
						FROM SdPosTabs PT WITH (NOLOCK) 
						INNER JOIN SdTransactions T WITH (NOLOCK) ON PT.PosTabID = T.PosTabID 
						WHERE 
						{sqlWhere}
						PT.Closed = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} 
						AND (T.CashUpNumber > 0 AND (T.CashUpNumber IN ({reconIDs}))) 
						AND T.ProductID IS NOT NULL 
						AND T.MealCategoryTimeID IS NOT NULL 
						AND T.MealCategoryTimeID = {(int)SystemMealCategoryTime.Lunch} 
						GROUP BY PT.PosTabID, PT.Covers; 

						SELECT 
						PT.Covers, 
						SUM(T.Amount) AS TableREV,
						SUM(T.Quantity) AS ProdQTY 
						FROM SdPosTabs PT WITH (NOLOCK) 
						INNER JOIN SdTransactions T WITH (NOLOCK) ON PT.PosTabID = T.PosTabID 
						WHERE 
						{sqlWhere}
						PT.Closed = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} 
						AND (T.CashUpNumber > 0 AND (T.CashUpNumber IN ({reconIDs})))
						AND T.ProductID IS NOT NULL 
						AND T.MealCategoryTimeID IS NOT NULL 
						AND T.MealCategoryTimeID = {(int)SystemMealCategoryTime.Dinner} 
						GROUP BY PT.PosTabID, PT.Covers; ";

            try
            {
                returnResult = new DataSet();
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    // The command timeout is set to 0 before running the three statements.
                    DB.SetCommandTimeout(0);

                    // The parameter is added whenever any centre filter is present, including the
                    // list case where the SQL does not reference it.
                    if (!string.IsNullOrWhiteSpace(sqlWhere))
                    {
                        DB.AddParameter("@RevCentreID", System.Data.DbType.Int32, pRevCentreID, System.Data.ParameterDirection.Input);
                    }
                    // The adapter fills one DataTable per statement, so Tables[0], [1] and [2] are
                    // breakfast, lunch and dinner in query order.
                    using (adapter = await DB.CreateAdapter())
                    {
                        returnResult = new DataSet();
                        adapter.Fill(returnResult);
                    }
                }
                // Breakfast data Table[0]
                foreach (DataRow breakfastResult in returnResult.Tables[0]?.Rows)
                {
                    // A tab with zero or negative covers counts only towards the "other" figures
                    // for the period; it is not counted as a table.
                    if (DBUtils.SQLObjectGetDecimal(breakfastResult[0]) <= 0)
                    {
                        // table without covers but with revenue, so add the values to the other revenue type.
                        result.BreakfastOtherRevenue += DBUtils.SQLObjectGetDecimal(breakfastResult[1]);
                        result.BreakfastOtherProductQTY += DBUtils.SQLObjectGetDecimal(breakfastResult[2]);
                    }
                    else
                    {
                        // Each tab with covers counts as one table. Example: tabs (2 covers, 50)
                        // and (0 covers, 10) give Tables 1, Covers 2, Revenue 50 and OtherRevenue
                        // 10.
                        result.BreakfastTables += 1;
                        result.BreakfastCovers += DBUtils.SQLObjectGetDecimal(breakfastResult[0]);
                        result.BreakfastRevenue += DBUtils.SQLObjectGetDecimal(breakfastResult[1]);
                        result.BreakfastProductQTY += DBUtils.SQLObjectGetDecimal(breakfastResult[2]);
                    }
                }
                //Lunch data Table[1]
                foreach (DataRow lunchResult in returnResult.Tables[1]?.Rows)
                {
                    // Lunch uses the same split between tabs with and without covers as breakfast.
                    if (DBUtils.SQLObjectGetDecimal(lunchResult[0]) <= 0)
                    {
                        // table without covers but with revenue, so add the values to the other revenue type.
                        result.LunchOtherRevenue += DBUtils.SQLObjectGetDecimal(lunchResult[1]);
                        result.LunchOtherProductQTY += DBUtils.SQLObjectGetDecimal(lunchResult[2]);
                    }
                    else
                    {
                        result.LunchTables += 1;
                        result.LunchCovers += DBUtils.SQLObjectGetDecimal(lunchResult[0]);
                        result.LunchRevenue += DBUtils.SQLObjectGetDecimal(lunchResult[1]);
                        result.LunchProductQTY += DBUtils.SQLObjectGetDecimal(lunchResult[2]);
                    }
                }
                //Dinner data Table[2]
                foreach (DataRow dinnerResult in returnResult.Tables[2]?.Rows)
                {
                    // Dinner uses the same split between tabs with and without covers as
                    // breakfast.
                    if (DBUtils.SQLObjectGetDecimal(dinnerResult[0]) <= 0)
                    {
                        // table without covers but with revenue, so add the values to the other revenue type.
                        result.DinnerOtherRevenue += DBUtils.SQLObjectGetDecimal(dinnerResult[1]);
                        result.DinnerOtherProductQTY += DBUtils.SQLObjectGetDecimal(dinnerResult[2]);
                    }
                    else
                    {
                        result.DinnerTables += 1;
                        result.DinnerCovers += DBUtils.SQLObjectGetDecimal(dinnerResult[0]);
                        result.DinnerRevenue += DBUtils.SQLObjectGetDecimal(dinnerResult[1]);
                        result.DinnerProductQTY += DBUtils.SQLObjectGetDecimal(dinnerResult[2]);
                    }
                }
            }
            catch (Exception Ex)
            {
                // A failure in any period leaves the remaining periods at the values reached so
                // far.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in CashupManagement getCoverData", Ex, false, LordaliaLogCategory.Semooc);
            }

            return result;
        }

        /// <summary>
        /// Builds cash-up slip totals for a set of cash-ups and users in one revenue centre. It
        /// runs the slip totals query for cashed-up rows and for reversed rows, adds them, merges
        /// reversed payments into the payment list by type, and formats every figure as text with
        /// two decimals. HasData is set only when the main totals query returns a row. On an
        /// exception the log is written and the struct is returned as far as it was filled.
        /// </summary>
        public async static Task<CashupSlipTotalStruct> LoadCashupsPerRevenueCentreData(List<int> pCashupIDs, List<int> pUserIDs, int pRevenueCentreID)
        {
            CashupSlipTotalStruct UsersData = new CashupSlipTotalStruct { HasData = false };
            try
            {

                // pIsCashupManagement false leaves out the CrossRevenueNet column, so the last
                // column read is 14, posted returns.
                string sql = getCashupSlipTotalFields(pCashupIDs, pUserIDs, false, pRevenueCentreID, false);
                string reversalSql = getCashupSlipTotalFields(pCashupIDs, pUserIDs, true, pRevenueCentreID, false);

                // Normal and reversed payments are both loaded up front, each by its own handler
                // inside getCashupSlipPayments.
                List<CashupPaymentsList> allPayments = await getCashupSlipPayments(pCashupIDs, pUserIDs, false, pRevenueCentreID);
                List<CashupPaymentsList> allReversePayments = await getCashupSlipPayments(pCashupIDs, pUserIDs, true, pRevenueCentreID);

                decimal cashupSales = 0;
                decimal salesPosting = 0;
                decimal expenses = 0;
                decimal gratuities = 0;
                decimal EmployeeCommissions = 0;
                decimal floatReceived = 0;
                decimal cashupTotal = 0;
                decimal expensePostings = 0;
                decimal paymentPostings = 0;
                decimal gratuityPostings = 0;
                decimal returns = 0;
                decimal returnsPostings = 0;
                decimal revenue = 0;
                decimal postedRevenue = 0;
                decimal shortOrOver = 0;

                // The main totals are read on this handler; reversal totals use a second handler
                // opened while this reader is open.
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);

                    using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is read. The amount subqueries are filtered by the
                        // whole cash-up list and not by the outer row, so every row carries the
                        // same totals and one row is enough.
                        if (await SQLDta.ReadAsync())
                        {
                            UsersData.HasData = true;
                            cashupSales += await DB.SQLGetDecimal(SQLDta, 3);
                            salesPosting += await DB.SQLGetDecimal(SQLDta, 4);
                            expenses += await DB.SQLGetDecimal(SQLDta, 5);
                            gratuities += await DB.SQLGetDecimal(SQLDta, 6);
                            EmployeeCommissions += await DB.SQLGetDecimal(SQLDta, 7);
                            // Float received is stored as a negative magnitude: 200 and -200 both
                            // give -200.
                            floatReceived += -Math.Abs(await DB.SQLGetDecimal(SQLDta, 8));
                            cashupTotal += await DB.SQLGetDecimal(SQLDta, 9);
                            expensePostings += await DB.SQLGetDecimal(SQLDta, 10);
                            paymentPostings += await DB.SQLGetDecimal(SQLDta, 11);
                            gratuityPostings += await DB.SQLGetDecimal(SQLDta, 12);
                            returns += await DB.SQLGetDecimal(SQLDta, 13);
                            // Column 14 is PostedReturnsAmount in slip mode.
                            returnsPostings += await DB.SQLGetDecimal(SQLDta, 14);
                            // The reversal totals are read only when the main query returned a row
                            // and the reversal SQL was built.
                            if (!string.IsNullOrEmpty(reversalSql))
                            {
                                using (IDatabase ReverseDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                {
                                    ReverseDB.CreateCommand(reversalSql);
                                    using (DbDataReader ReverseSQLDta = await ReverseDB.ExecuteReader(true))
                                    {
                                        if (await ReverseSQLDta.ReadAsync())
                                        {
                                            UsersData.HasData = true;
                                            cashupSales += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 3);
                                            salesPosting += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 4);
                                            expenses += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 5);
                                            gratuities += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 6);
                                            EmployeeCommissions += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 7);
                                            floatReceived += -Math.Abs(await ReverseDB.SQLGetDecimal(ReverseSQLDta, 8));
                                            cashupTotal += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 9);
                                            expensePostings += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 10);
                                            paymentPostings += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 11);
                                            gratuityPostings += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 12);
                                            returns += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 13);
                                            returnsPostings += await ReverseDB.SQLGetDecimal(ReverseSQLDta, 14);
                                        }
                                    }
                                }
                            }

                            // Revenue is sales plus expenses plus returns; the posted counterpart
                            // sums sales, expense and return postings. Both are added on the
                            // display line for revenue.
                            revenue += (cashupSales + expenses + returns);
                            postedRevenue += (salesPosting + expensePostings + returnsPostings);
                        }

                        // As in the report, short/over is only calculated when a float was
                        // received.
                        if (floatReceived != decimal.Zero)
                        {
                            getComputerUserValues(pCashupIDs, out decimal userCashAmount, out decimal userPayoutAmount, out decimal computerCashAmount, out decimal computerPayoutAmount);
                            decimal cashAmount = userCashAmount + userPayoutAmount;
                            decimal sdlcashamount = computerCashAmount + computerPayoutAmount;
                            shortOrOver = Math.Abs(cashAmount) - Math.Abs(sdlcashamount);
                        }

                        // Merge Reversals into Payments, payments first and refunds after
                        foreach (CashupPaymentsList P in allReversePayments.Where(R => !R.ShowRefund).Concat(allReversePayments.Where(R => R.ShowRefund)))
                        {
                            // Reversed payments are added by payment type alone, since the slip
                            // covers all the cash-ups together. Non-refund types are merged first
                            // and refund types after, so any new types are appended in that order.
                            if (allPayments.Count > 0)
                            {
                                // The first entry of the same type takes the reversal amount; a
                                // type seen only in reversals is appended as a new entry.
                                int index = allPayments.FindIndex(PP => PP.PaymentTypeID == P.PaymentTypeID);
                                if (index != -1)
                                {
                                    CashupPaymentsList payment = allPayments[index];
                                    payment.Amount += P.Amount;
                                    allPayments[index] = payment;
                                }
                                else
                                {
                                    allPayments.Add(P);
                                }
                            }
                            else
                            {
                                allPayments.Add(P);
                            }
                        }

                        UsersData.Sales = cashupSales.ToString("0.00");
                        UsersData.Expenses = expenses.ToString("0.00");
                        UsersData.Returns = returns.ToString("0.00");
                        // Revenue shown includes posted revenue, while PostedRevenue shows the
                        // posted part negated. Example: revenue 1000 and posted 150 give Revenue
                        // 1150 and PostedRevenue -150.
                        UsersData.Revenue = (revenue + postedRevenue).ToString("0.00");
                        UsersData.PostedRevenue = (-postedRevenue).ToString("0.00");
                        UsersData.PostedExpenses = expensePostings.ToString("0.00");
                        UsersData.ReturnsPosted = returnsPostings.ToString("0.00");
                        UsersData.Posting = (-salesPosting).ToString("0.00");
                        // Cash on hand is the merged amount of the Cash and Payout system payment
                        // types.
                        UsersData.CashOnHand = allPayments.Where(P => P.PaymentTypeID == (int)SystemPaymentType.Cash || P.PaymentTypeID == (int)SystemPaymentType.Payout).Sum(p => p.Amount).ToString("0.00");
                        // Payment entries are split into payments and refunds by the cached
                        // ShowAsRefund flag.
                        UsersData.Payments = allPayments.Where(P => !P.ShowRefund).ToList();
                        UsersData.Refunds = allPayments.Where(P => P.ShowRefund).ToList();
                        UsersData.TotalPayments = allPayments.Where(P => !P.ShowRefund).Sum(p => p.Amount).ToString("0.00");
                        UsersData.TotalRefunds = allPayments.Where(P => P.ShowRefund).Sum(p => p.Amount).ToString("0.00");
                        UsersData.PostedPayments = paymentPostings.ToString("0.00");
                        UsersData.Grautities = gratuities.ToString("0.00");
                        UsersData.GratuitiesPosted = gratuityPostings.ToString("0.00");
                        // Balance = revenue + posted revenue + payments + refunds + gratuities +
                        // gratuity postings - (sales, expense, payment and gratuity postings).
                        // Gratuity postings appear on both sides and cancel out. Example: revenue
                        // 1000, posted 150, payments -900, refunds 0, gratuities 20, sales
                        // postings 150, no others: 1000 + 150 - 900 + 20 - 150 = 120.
                        UsersData.Balance = (revenue + postedRevenue + allPayments.Where(P => !P.ShowRefund).Sum(p => p.Amount) + allPayments.Where(P => P.ShowRefund).Sum(p => p.Amount) + (gratuities + gratuityPostings) - (salesPosting + expensePostings + paymentPostings + gratuityPostings)).ToString("0.00");
                        UsersData.EmployeeCommissions = EmployeeCommissions.ToString("0.00");
                        UsersData.floatReceived = floatReceived.ToString("0.00");
                        UsersData.cashupTotal = cashupTotal.ToString("0.00");
                        UsersData.Over = shortOrOver.ToString("0.00");
                    }

                }
            }
            catch (Exception Ex)
            {
                // The struct is returned with HasData and whatever fields were set before the
                // failure.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in LoadCashupsPerRevenueCentreData", Ex, false, LordaliaLogCategory.Semooc);
            }
            return UsersData;
        }

        /// <summary>
        /// Numeric counterpart of the slip totals for the management screen: same queries with the
        /// CrossRevenueNet column added, same merging of reversals and payments, but figures are
        /// kept as decimals and ShortOver is always calculated when rows exist. HasData is set when
        /// either totals query returns a row. Errors are logged and the partly filled struct is
        /// returned.
        /// </summary>
        public async static Task<CashupManagementTotalStruct> LoadCashupManagementsPerRevenueCentreData(List<int> pCashupIDs, List<int> pUserIDs, int pRevenueCentreID)
        {
            CashupManagementTotalStruct data = new CashupManagementTotalStruct();
            try
            {

                // pIsCashupManagement true adds column 15, CrossRevenueNet, to both queries.
                string sql = getCashupSlipTotalFields(pCashupIDs, pUserIDs, false, pRevenueCentreID, true);
                string reversalSql = getCashupSlipTotalFields(pCashupIDs, pUserIDs, true, pRevenueCentreID, true);

                List<CashupPaymentsList> payments = await getCashupSlipPayments(pCashupIDs, pUserIDs, false, pRevenueCentreID);
                List<CashupPaymentsList> reversePayments = await getCashupSlipPayments(pCashupIDs, pUserIDs, true, pRevenueCentreID);

                decimal cashupSales = 0;
                decimal postings = 0;
                decimal expenses = 0;
                decimal gratuities = 0;
                decimal employeeComissions = 0;
                decimal floatReceived = 0;
                decimal cashupTotal = 0;
                decimal expensePostings = 0;
                decimal paymentPostings = 0;
                decimal gratuityPostings = 0;
                decimal returns = 0;
                decimal returnsPostings = 0;
                decimal salesInclPosting = 0;
                decimal revenue = 0;
                decimal cashOnHand = 0;
                decimal postedToAndFromRevenueCentres = 0;

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);

                    using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                    {
                        // Every row of the main query is added to the running totals, and each row
                        // triggers one reversal read.
                        while (await SQLDta.ReadAsync())
                        {
                            data.HasData = true;
                            cashupSales += await DB.SQLGetDecimal(SQLDta, 3);
                            postings += await DB.SQLGetDecimal(SQLDta, 4);
                            expenses += await DB.SQLGetDecimal(SQLDta, 5);
                            gratuities += await DB.SQLGetDecimal(SQLDta, 6);
                            employeeComissions += await DB.SQLGetDecimal(SQLDta, 7);
                            floatReceived += -Math.Abs(await DB.SQLGetDecimal(SQLDta, 8));
                            cashupTotal += await DB.SQLGetDecimal(SQLDta, 9);
                            expensePostings += await DB.SQLGetDecimal(SQLDta, 10);
                            paymentPostings += await DB.SQLGetDecimal(SQLDta, 11);
                            gratuityPostings += await DB.SQLGetDecimal(SQLDta, 12);
                            returns += await DB.SQLGetDecimal(SQLDta, 13);
                            returnsPostings += await DB.SQLGetDecimal(SQLDta, 14);
                            // Column 15 exists only because the SQL was built with
                            // pIsCashupManagement true.
                            postedToAndFromRevenueCentres += await DB.SQLGetDecimal(SQLDta, 15);
                            if (!String.IsNullOrEmpty(reversalSql))
                            {
                                // A separate handler is opened for the reversal totals while the
                                // main reader stays open.
                                using (IDatabase DB1 = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                {
                                    DB1.CreateCommand(reversalSql);
                                    using (DbDataReader SQLDta1 = await DB1.ExecuteReader(true))
                                    {
                                        while (await SQLDta1.ReadAsync())
                                        {
                                            data.HasData = true;
                                            cashupSales += await DB1.SQLGetDecimal(SQLDta1, 3);
                                            postings += await DB1.SQLGetDecimal(SQLDta1, 4);
                                            expenses += await DB1.SQLGetDecimal(SQLDta1, 5);
                                            gratuities += await DB1.SQLGetDecimal(SQLDta1, 6);
                                            employeeComissions += await DB1.SQLGetDecimal(SQLDta1, 7);
                                            // Float received is stored as a negative magnitude, as
                                            // in the slip loader.
                                            floatReceived += -Math.Abs(await DB1.SQLGetDecimal(SQLDta1, 8));
                                            cashupTotal += await DB1.SQLGetDecimal(SQLDta1, 9);
                                            expensePostings += await DB1.SQLGetDecimal(SQLDta1, 10);
                                            paymentPostings += await DB1.SQLGetDecimal(SQLDta1, 11);
                                            gratuityPostings += await DB1.SQLGetDecimal(SQLDta1, 12);
                                            returns += await DB1.SQLGetDecimal(SQLDta1, 13);
                                            returnsPostings += await DB1.SQLGetDecimal(SQLDta1, 14);
                                            postedToAndFromRevenueCentres += await DB1.SQLGetDecimal(SQLDta1, 15);
                                            // Only the first reversal row is used; the loop ends
                                            // after one pass.
                                            break;
                                        }
                                    }
                                }
                            }

                            // Sales including postings, then revenue as that plus expenses and
                            // returns, both accumulated per row.
                            salesInclPosting += cashupSales + postings;
                            revenue += (salesInclPosting + expenses + returns);

                            // Short/over is calculated for each row over all the requested
                            // cash-ups; ShortOver holds the value from the last row.
                            getComputerUserValues(pCashupIDs, out decimal userCashAmount, out decimal userPayoutAmount, out decimal computerCashAmount, out decimal computerPayoutAmount);
                            decimal cashAmount = userCashAmount + userPayoutAmount;
                            decimal sdlcashamount = computerCashAmount + computerPayoutAmount;
                            decimal shortOrOver = Math.Abs(cashAmount) - Math.Abs(sdlcashamount);
                            // Stored with the opposite sign of the report's short/over. Example:
                            // user cash 480 against transaction cash 490 gives -10 there and 10
                            // here.
                            data.ShortOver = -shortOrOver;
                        }

                        // Merge Reversals into Payments
                        if (reversePayments.Count > 0)
                        {
                            foreach (CashupPaymentsList P in reversePayments)
                            {
                                if (payments.Count > 0)
                                {
                                    // Reversed payments are matched by payment type alone;
                                    // unmatched types are appended.
                                    int index = payments.FindIndex(PP => PP.PaymentTypeID == P.PaymentTypeID);
                                    if (index != -1)
                                    {
                                        CashupPaymentsList payment = payments[index];
                                        payment.Amount += P.Amount;
                                        payments[index] = payment;
                                    }
                                    else
                                    {
                                        payments.Add(P);
                                    }
                                }
                                else
                                {
                                    payments.Add(P);
                                }
                            }
                        }

                        // Cash on hand is the merged Cash plus Payout amount.
                        cashOnHand += payments.Where(P => P.PaymentTypeID == (int)SystemPaymentType.Cash || P.PaymentTypeID == (int)SystemPaymentType.Payout).Sum(p => p.Amount);
                        data.SalesInclPosting = salesInclPosting;
                        data.Expenses = expenses;
                        data.Returns = returns;
                        data.Revenue = revenue;
                        // Posted sales, expenses and payments are stored negated; posted
                        // gratuities keep their sign.
                        data.PostedSales = -postings;
                        data.PostedExenses = -expensePostings;
                        data.CashOnHand = cashOnHand;
                        data.Payments = payments;
                        data.TotalPayments = payments.Where(P => !P.ShowRefund).Sum(p => p.Amount);
                        data.TotalRefunds = payments.Where(P => P.ShowRefund).Sum(p => p.Amount);
                        data.PostedPayments = -paymentPostings;
                        data.Gratuities = gratuities;
                        data.PostedGratuities = gratuityPostings;
                        data.PostedToAndFromOtherRevs = postedToAndFromRevenueCentres;
                        // Balance = revenue + all merged payments + gratuities + gratuity postings
                        // - (postings + expense, payment and gratuity postings). Example: revenue
                        // 1120, payments -900, gratuities 20, postings 200: 1120 - 900 + 20 - 200
                        // = 40.
                        data.Balance = revenue + payments.Sum(p => p.Amount) + (gratuities + gratuityPostings) - (postings + expensePostings + paymentPostings + gratuityPostings);
                        data.EmployeeCommissions = employeeComissions;
                        data.FloatReceived = floatReceived;
                    }

                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in LoadCashupManagementsPerRevenueCentreData", Ex, false, LordaliaLogCategory.Semooc);
            }
            return data;
        }

        /// <summary>
        /// Builds the totals query for a set of cash-ups, users and one revenue centre. Unlike
        /// getCashupMngRepSql, every amount subquery filters on the whole cash-up list rather than
        /// the outer row, so each output row carries the totals for all the listed cash-ups.
        /// Columns: 0 UserID, 1 CashUpNumber, 2 DateCashedUp, 3 CashedUpSales, 4 postings, 5
        /// Expenses, 6 Gratuities, 7 EmployeeComissions, 8 float, 9 total, 10 Expensepostings, 11
        /// Paymentpostings, 12 GratuitiesPosting, 13 ReturnsAmount, 14 PostedReturnsAmount, and 15
        /// CrossRevenueNet only when pIsCashupManagement is true. pDoReversals switches to rows
        /// reversed under the listed numbers with negated amounts. Returns an empty string on
        /// failure.
        /// </summary>
        private static string getCashupSlipTotalFields(List<int> pCashupIDs, List<int> pUserIDs, bool pDoReversals, int pRevenueCentreID, bool pIsCashupManagement)
        {
            string sqlString = "";
            string crossRevCentreNetSQL = "";
            try
            {
                // The unclosed subquery prefix; each column below adds its own conditions and
                // closes it. Example: cash-ups [7, 9] and centre 3 filter on IN (7,9) and the
                // formatted centre ID.
                if (pDoReversals)
                {
                    crossRevCentreNetSQL = ",(SELECT SUM(Amount * -1) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.Reversed_CashUpNumber IS NOT NULL AND TT.Reversed_CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.RevenueCentreID =" + DBUtils.SQLSetIdParm(pRevenueCentreID) + "";
                }
                else
                {

                    crossRevCentreNetSQL = ",(SELECT SUM(Amount) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.RevenueCentreID =" + DBUtils.SQLSetIdParm(pRevenueCentreID) + "";

                }

                // Columns 0 and 1 come from the outer row; readers skip them and start at column
                // 3.
                sqlString = "SELECT UserID,T.CashUpNumber";
                if (pDoReversals)
                {
                    // Column 2 is one cash-up time from any of the listed numbers in this centre,
                    // with no ordering.
                    sqlString += ",(SELECT TOP 1 DateCashedUp FROM SdTransactions TT WITH (NOLOCK) WHERE TT.Reversed_CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.RevenueCentreID = " + pRevenueCentreID + ")";
                }
                else
                {
                    sqlString += ",(SELECT TOP 1 DateCashedUp FROM SdTransactions TT WITH (NOLOCK) WHERE TT.CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.RevenueCentreID = " + pRevenueCentreID + ")";
                }

                // Same categories as the report query, with two differences: Expenses and
                // Gratuities here leave out rows linked to a reservation or account, and a final
                // PostedReturnsAmount column sums returned rows on tabs that are linked that way.
                sqlString += crossRevCentreNetSQL + " AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)) AS CashedUpSales" + crossRevCentreNetSQL + " AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND TT.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS postings" + crossRevCentreNetSQL + " AND TT.ExpenseTypeID IS NOT NULL AND TT.ExpenseTypeID NOT IN (6,27,28,29,19,17,18,26) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)) AS Expenses" + crossRevCentreNetSQL + " AND ((TT.ExpenseTypeID IN (19,17,18,26))) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)) AS Gratuities " + crossRevCentreNetSQL + " AND ((TT.ExpenseTypeID  IN (27,29,28)))) AS EmployeeComissions ,(SELECT SUM(FloatReceived) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ")),(SELECT SUM(Total) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + "))" + crossRevCentreNetSQL + " AND TT.ExpenseTypeID IS NOT NULL AND TT.ExpenseTypeID NOT IN (6,27,28,29,19,17,18,26) AND TT.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS Expensepostings" + crossRevCentreNetSQL + " AND TT.PaymentTypeID IS NOT NULL AND TT.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS Paymentpostings" + crossRevCentreNetSQL + " AND TT.ExpenseTypeID IS NOT NULL AND ((TT.ExpenseTypeID IN (19,17,18,26))) AND TT.PosTabID IS NOT NULL AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS GratuitiesPosting " + crossRevCentreNetSQL + " AND TT.PosTabID IS NOT NULL AND TT.ReturnedDate IS NOT NULL AND TT.ReturnedDate > CAST('1753-1-1' AS DATETIME)) AS ReturnsAmount" + crossRevCentreNetSQL + " AND TT.PosTabID IS NOT NULL AND TT.ReturnedDate IS NOT NULL AND TT.ReturnedDate > CAST('1753-1-1' AS DATETIME)AND (((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NOT NULL) OR (TT.ReservationID IS NOT NULL OR TT.AccountID IS NOT NULL)))) AS PostedReturnsAmount";

                // CrossRevenueNet follows the same two-part sum as in the report query, over the
                // whole cash-up list.
                if (pIsCashupManagement)
                {
                    if (pDoReversals)
                    {
                        sqlString += ",(ISNULL((SELECT SUM(Amount * -1) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.Reversed_CashUpNumber IS NOT NULL AND TT.Reversed_CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.MainTerminalRevenueCentreID =" + DBUtils.SQLSetIdParm(pRevenueCentreID) + " AND TT.MainTerminalRevenueCentreID <> TT.RevenueCentreID AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)), 0) + ISNULL((SELECT SUM(Amount) * -1 FROM SdTransactions TT WHERE TT.Reversed_CashUpNumber IS NOT NULL AND TT.Reversed_CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.RevenueCentreID =" + DBUtils.SQLSetIdParm(pRevenueCentreID) + "  AND TT.MainTerminalRevenueCentreID <> TT.RevenueCentreID AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)), 0)) AS CrossRevenueNet";
                    }
                    else
                    {
                        sqlString += ",(ISNULL((SELECT SUM(Amount) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ")  AND TT.MainTerminalRevenueCentreID =" + DBUtils.SQLSetIdParm(pRevenueCentreID) + " AND TT.MainTerminalRevenueCentreID <> TT.RevenueCentreID AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)), 0) + ISNULL((SELECT SUM(Amount) * -1 FROM SdTransactions TT WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.RevenueCentreID =" + DBUtils.SQLSetIdParm(pRevenueCentreID) + "  AND TT.MainTerminalRevenueCentreID <> TT.RevenueCentreID AND (TT.ReturnedDate IS NULL OR TT.ReturnedDate = CAST('1753-1-1' AS DATETIME)) AND (TT.ProductID IS NOT NULL OR TT.LevyID IS NOT NULL) AND (TT.PosTabID IS NULL OR TT.ReservationID IS NULL) AND (TT.PosTabID IS NULL OR TT.AccountID IS NULL) AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL) AND ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = TT.PosTabID) IS NULL)), 0)) AS CrossRevenueNet";
                    }
                }

                // No revenue centre join here, so the column list ends with PostedReturnsAmount or
                // CrossRevenueNet.
                sqlString += " FROM SdTransactions T WITH (NOLOCK)";
                if (pDoReversals)
                {
                    // Reversal mode first requires a reversal number; the exact list filter is
                    // added after the user and centre filters.
                    sqlString += " WHERE T.Reversed_CashUpNumber IS NOT NULL";
                }
                else
                {
                    sqlString += " WHERE T.CashUpNumber IS NOT NULL AND T.CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ")";
                }
                // User IDs are joined straight into an IN list.
                sqlString += " AND T.UserID IN (" + String.Join(",", (from x in pUserIDs select x).ToArray()) + ")";
                // The centre ID is appended as a plain integer in the outer WHERE, without
                // SQLSetIdParm.
                sqlString += " AND T.RevenueCentreID =" + pRevenueCentreID;
                if (pDoReversals)
                {
                    sqlString += " AND T.Reversed_CashUpNumber IS NOT NULL AND T.Reversed_CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ")";
                }
                // One row per cash-up and user; because the totals are not per row, loaders read
                // just one row or stop after the first.
                sqlString += " GROUP BY T.CashUpNumber, T.UserID ORDER BY T.CashUpNumber";
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in getCashupSlipTotalFields", Ex, false, LordaliaLogCategory.Semooc);
            }
            return sqlString;
        }

        /// <summary>
        /// Returns payment totals by type for a set of cash-ups, users and one revenue centre, one
        /// entry per payment type. With pDoReversals the sums cover rows reversed under the listed
        /// numbers and are negated. Names and refund flags come from the cached payment types. The
        /// query runs on its own handler; errors are logged and the list built so far is returned.
        /// </summary>
        private static async Task<List<CashupPaymentsList>> getCashupSlipPayments(List<int> pCashupIDs, List<int> pUserIDs, bool pDoReversals, int pRevenueCentreID)
        {
            List<CashupPaymentsList> cashupPayments = new List<CashupPaymentsList>();
            try
            {
                string postingString = "";
                string sqlString = "";
                if (pDoReversals)
                {
                    // Reversal prefix: negated sums for the outer row's payment type over all
                    // listed reversal numbers in this centre.
                    postingString = ",(SELECT SUM(Amount * -1) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.Reversed_CashUpNumber IS NOT NULL AND TT.Reversed_CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.RevenueCentreID =" + pRevenueCentreID + " AND TT.PaymentTypeID = T.PaymentTypeID";
                }
                else
                {
                    postingString = ",(SELECT SUM(Amount) FROM SdTransactions TT WITH (NOLOCK) WHERE TT.CashUpNumber IS NOT NULL AND TT.CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ") AND TT.RevenueCentreID =" + pRevenueCentreID + " AND TT.PaymentTypeID = T.PaymentTypeID";
                }

                // Column 0 is the payment type and column 1 its sum; no cash-up number is selected
                // because results are grouped by type alone.
                sqlString = "SELECT T.PaymentTypeID";
                sqlString += postingString + " AND TT.PaymentTypeID IN (" + String.Join(",", (from P in GarletorCache.PaymentTypes select P.PaymentTypeID).ToArray()) + ")) FROM SdTransactions T WITH (NOLOCK)";
                if (pDoReversals)
                {
                    sqlString += " WHERE T.Reversed_CashUpNumber IS NOT NULL";
                }
                else
                {
                    sqlString += " WHERE T.CashUpNumber IS NOT NULL AND T.CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ")";
                }
                sqlString += " AND T.UserID IN (" + String.Join(",", (from x in pUserIDs select x).ToArray()) + ")";
                sqlString += " AND T.RevenueCentreID =" + pRevenueCentreID;
                sqlString += " AND T.PaymentTypeID IS NOT NULL";
                if (pDoReversals)
                {
                    sqlString += " AND T.Reversed_CashUpNumber IS NOT NULL AND T.Reversed_CashUpNumber IN (" + String.Join(",", (from x in pCashupIDs select x).ToArray()) + ")";
                }
                // Grouping and ordering by type give at most one entry per payment type, so the
                // merge in the callers finds each type once.
                sqlString += " GROUP BY T.PaymentTypeID ORDER BY T.PaymentTypeID";

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sqlString);
                    using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                    {
                        while (await SQLDta.ReadAsync())
                        {
                            CashupPaymentsList payment = new CashupPaymentsList();
                            // The payment type is the key used to merge reversals and to look up
                            // the cached name and refund flag.
                            payment.PaymentTypeID = await DB.SQLGetId(SQLDta, 0);
                            payment.Amount = await DB.SQLGetDecimal(SQLDta, 1);
                            // A type missing from the cache gets an empty name instead of a lookup
                            // failure on this line.
                            payment.PaymentTypeName = GarletorCache.PaymentTypes.Find(P => P.PaymentTypeID == payment.PaymentTypeID)?.Name ?? "";
                            payment.ShowRefund = GarletorCache.PaymentTypes.Find(P => P.PaymentTypeID == payment.PaymentTypeID).ShowAsRefund;
                            cashupPayments.Add(payment);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaUI, "Error in getCashupSlipPayments", Ex, false, LordaliaLogCategory.Semooc);
            }
            return cashupPayments;
        }

        #region DayEndPicker
        /// <summary>
        /// Supplies the list of day ends for selection, newest first.
        /// </summary>
        public class DayEndPicker
        {
            /// <summary>
            /// Reads every sales reconciliation with its date and returns them ordered by ID from
            /// highest to lowest. There is no exception handler, so database errors reach the
            /// caller.
            /// </summary>
            public static async Task<List<DayEndInfoStruct>> GetDayEndList()
            {
                List<DayEndInfoStruct> dayEnds = new List<DayEndInfoStruct>();

                // Ordering by descending ID puts the most recent day end first.
                string sql = "SELECT SalesReconID, SalesReconDate FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconID DESC";

                int salesReconID = 0;
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            salesReconID = await DB.SQLGetId(SQLdta, 0);
                            // Rows whose ID reads as zero or less are skipped, so only positive
                            // reconciliation IDs are offered.
                            if (salesReconID > 0)
                            {
                                DateTime time = await DB.SQLGetDateTime(SQLdta, 1);
                                dayEnds.Add(new DayEndInfoStruct { SalesReconID = salesReconID, SalesReconDate = time });
                            }
                        }
                    }
                }
                return dayEnds;
            }
        }
        #endregion
    }
}
