/*
 * Reads, computes and stores month-end records in SdlMonthEnds, and runs the checks that decide
 * whether a month may be closed. loadMonthEnds lists the stored month-ends. The GenerateBalances
 * overloads take an opening balance from the previous month-end that has transactions, derive the
 * month's movement from five transaction sums, and save both. Two check methods report open
 * refunds, unpaid gratuities, open POS tabs and pending reservations through a ResponseStruct
 * whose Result and CaptionText tell the caller whether to stop. doMonthEnd blocks on async
 * helpers: it first neutralises duplicate reversals, then assigns a new month-end ID when none was
 * given.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Logging;

namespace BelraBex
{
    /// <summary>
    /// Holds no state: every member is static and no fields are shared, so each call works only
    /// through the database and SdlCache.
    /// </summary>
    public class MonthEndAnalysisClass
    {
        /// <summary>
        /// Returns month-end rows for display, with amounts as two-decimal strings. A pFrom of zero
        /// or more returns one page of up to 30 rows numbered by MonthEndDate newest first, so
        /// pFrom 31 covers RowNum 31 to 60. A negative pFrom returns every row.
        /// </summary>
        public static async Task<List<MonthEndDataTableModel>> loadMonthEnds(int pFrom)
        {
            string UserName = "";
            List<MonthEndDataTableModel> data = new List<MonthEndDataTableModel>();
            MonthEndDataTableModel Item = new MonthEndDataTableModel();
            try
            {
                string SQLstr = "SELECT MonthEndID,MonthEndDate,DateCreated,UserID,OpenBalance,CloseBalance,GLOpenBalance,GLCloseBalance,DateExported";
                if (pFrom >= 0)
                {
                    // RowNum decides which rows make up the page and follows MonthEndDate
                    // descending. The page itself is then sorted by MonthEndID descending.
                    SQLstr = SQLstr + " FROM(SELECT ROW_NUMBER() OVER(ORDER BY MonthEndDate DESC) AS RowNum, * FROM SdlMonthEnds WITH (NOLOCK)) AS MonthEnds " +
                              " WHERE RowNum >= " + pFrom.ToString() +
                              " AND RowNum < " + (pFrom + 30).ToString() +
                              " ORDER BY MonthEndID DESC";
                }
                else
                {
                    SQLstr = SQLstr + " FROM SdlMonthEnds WITH (NOLOCK) ORDER BY MonthEndID DESC";
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int monthEndID = await DB.SQLGetId(SQLdta, 0);
                            DateTime monthEndDate = await DB.SQLGetDateTime(SQLdta, 1);
                            DateTime dateEntered = await DB.SQLGetDateTime(SQLdta, 2);
                            int userID = await DB.SQLGetId(SQLdta, 3);
                            decimal openBal = await DB.SQLGetDecimal(SQLdta, 4);
                            decimal closeBal = await DB.SQLGetDecimal(SQLdta, 5);
                            decimal glOpenBal = await DB.SQLGetDecimal(SQLdta, 6);
                            decimal glCloseBal = await DB.SQLGetDecimal(SQLdta, 7);
                            // The creator's name is looked up with a separate synchronous call for
                            // each row read.
                            UserName = SdlUser.GetUserFirstLastName(userID);
                            Item.ID = monthEndID;
                            Item.CreatedBy = UserName;
                            Item.DateClosed = monthEndDate;
                            Item.DateCreated = dateEntered;
                            Item.OpeningBalance = openBal.ToString("0.00");
                            // MonthTotal is the month's movement: an opening of 100.00 and a
                            // closing of 250.50 give "150.50".
                            Item.MonthTotal = (closeBal - openBal).ToString("0.00");
                            Item.CloseBalance = closeBal.ToString("0.00");
                            DateTime dateExported = await DB.SQLGetDateTime(SQLdta, 8);
                            // Only a date later than the smallest SQL Server datetime counts as
                            // exported; anything else leaves DateExported empty.
                            // GetLastMonthEndDate returns the same minimum value when no month-end
                            // exists.
                            if (dateExported > SqlDateTime.MinValue.Value)
                            {
                                Item.DateExported = dateExported.ToString("dd MMM yyyy HH:mm:ss");
                            }
                            else
                            {
                                Item.DateExported = "";
                            }
                            // Tag carries the month-end ID a second time, for the caller's use.
                            Item.Tag = monthEndID;
                            data.Add(Item);
                        }
                    }
                }
                return data;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load Month-ends", Ex);
            }
        }

        /// <summary>
        /// Recomputes both balances. The opening balance comes from the previous month-end's stored
        /// closing balance, and the movement comes from the transaction sums.
        /// </summary>
        public static async Task<bool> GenerateBalances(int pMonthEndID)
        {
            int monthEndID = pMonthEndID;
            decimal openBalance = await getPreviousClosingBalance(pMonthEndID);
            decimal closeBalance = await calculateClosingBalance(pMonthEndID);
            return await GenerateBalances(monthEndID, openBalance, closeBalance);
        }

        /// <summary>
        /// Keeps one supplied value and recomputes the other. With pIsOpenBalance true, pBalance
        /// becomes the opening balance. Otherwise pBalance is passed on as the movement, which the
        /// private overload adds to the recomputed opening balance.
        /// </summary>
        public static async Task<bool> GenerateBalances(int pMonthEndID, decimal pBalance, bool pIsOpenBalance = false)
        {
            int monthEndID = pMonthEndID;
            decimal openBalance;
            decimal closeBalance;
            if (pIsOpenBalance)
            {
                openBalance = pBalance;
                closeBalance = await calculateClosingBalance(pMonthEndID);
            
            }
            else
            {
                openBalance = await getPreviousClosingBalance(pMonthEndID);
                closeBalance = pBalance;
            }
            return await GenerateBalances(monthEndID, openBalance, closeBalance);
        }

        /// <summary>
        /// Writes both balances to one month-end row. pCloseBalance is a movement, not a total: the
        /// stored CloseBalance is opening plus movement. For example, opening 1000.005 and movement
        /// 250 store OpenBalance 1000.01 and CloseBalance 1250.01, each rounded to two places with
        /// midpoints rounded away from zero. Returns true on success; failures throw.
        /// </summary>
        private async static Task<bool> GenerateBalances(int pMonthEndID, decimal pOpenBalance, decimal pCloseBalance)
        {
            try
            {
                // The ID is an int, so concatenating it adds only digits to the SQL; the two
                // balances are bound as parameters.
                string SQLstr = "UPDATE SdlMonthEnds SET OpenBalance=@OpenBalance,CloseBalance=@CloseBalance WHERE MonthEndID=" + pMonthEndID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    DB.AddParameter("@OpenBalance", DbType.Decimal, Math.Round(pOpenBalance, 2, MidpointRounding.AwayFromZero), ParameterDirection.Input);
                    DB.AddParameter("@CloseBalance", DbType.Decimal, Math.Round(pOpenBalance + pCloseBalance, 2, MidpointRounding.AwayFromZero), ParameterDirection.Input);
                   
                    await DB.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not save balances", Ex);
            }
        }

        /// <summary>
        /// Returns the CloseBalance of the nearest earlier month-end that has transactions. Returns
        /// 0 when there is no such month-end or its row yields nothing.
        /// </summary>
        private async static Task<decimal> getPreviousClosingBalance(int pMonthEndID)
        {
            decimal total = 0;
            try
            {
                int previousMonthEndID = await getPreviousMonthEndID(pMonthEndID);
                // getPreviousMonthEndID returns -1 when no month-end qualifies, which stops here
                // and gives an opening balance of 0.
                if (previousMonthEndID <= 0)
                {
                    return total;
                }

                string SQLstr = "SELECT CloseBalance FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + previousMonthEndID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            total = await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
                
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not get closing balance", Ex);
            }
            return total;
        }

        /// <summary>
        /// Finds the highest MonthEndID below the given one that appears on at least one
        /// SdTransactions row, so month-ends without transactions are skipped. Only the first row
        /// of the descending result is read, and -1 is returned when none matches.
        /// </summary>
        private async static Task<int> getPreviousMonthEndID(int pMonthEndID)
        {
            int monthEndID = -1;
            try
            {
                string SQLstr = "SELECT MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID<" + pMonthEndID.ToString()+" AND MonthEndID IN (SELECT MonthEndID FROM SdTransactions) ORDER BY MonthEndID DESC";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                   

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            monthEndID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
                
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load Month-end ID", Ex);
            }
            return monthEndID;
        }

        /// <summary>
        /// Derives the month's movement from five SUM queries over SdTransactions. Each query is
        /// filtered by a WHERE clause that SdlPastelExport builds for this month-end ID and date.
        /// Charges and levies together form sales, and the total is sales plus expenses plus
        /// payments minus reversals: sales 500, expenses 100, payments 50 and reversals 20 give
        /// 630.
        /// </summary>
        private async static Task<decimal> calculateClosingBalance(int pMonthEndID)
        {
            decimal sales = 0;
            decimal expenses = 0;
            decimal payments = 0;
            decimal reversals = 0;
            decimal total = 0;
            SdlPastelExport mExport = new SdlPastelExport();
            try
            {
                // The month-end date must be read first, because the export filters are built from
                // it.
                DateTime monthEndDate = await getMonthEndDate(pMonthEndID);
                mExport = new SdlPastelExport(pMonthEndID, monthEndDate, false);
                string SQLstr;
                SQLstr = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";
                SQLstr = SQLstr + mExport.GetChargesSQLWhere();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                   

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            sales = await DB.SQLGetDecimal(SQLDta, 0); ;
                        }
                    }
                }
                SQLstr = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";

                SQLstr = SQLstr + mExport.GetLeviesSQLWhere();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                   

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            // Levies are added to the charges sum rather than replacing it.
                            sales = sales + await DB.SQLGetDecimal(SQLDta, 0);
                        }
                    }
                }
                SQLstr = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";

                SQLstr = SQLstr + mExport.GetExpensesSQLWhere();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                   

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            expenses = await DB.SQLGetDecimal(SQLDta, 0);
                        }
                    }
                }
                SQLstr = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";

                SQLstr = SQLstr + mExport.GetPaymentsSQLWhere();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            payments = await DB.SQLGetDecimal(SQLDta, 0);
                        }
                    }
                }
                SQLstr = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";

                SQLstr = SQLstr + mExport.GetReversalsSQLWhere();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    // Only the reversals query binds @DateChanged, set to the month-end date, for
                    // the clause that GetReversalsSQLWhere appends.
                    DB.AddParameter("@DateChanged", DbType.DateTime, monthEndDate, ParameterDirection.Input);
                  

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            reversals = await DB.SQLGetDecimal(SQLDta, 0);
                        }
                    }
                }
                // Reversals are subtracted by negating their sum.
                total = sales + expenses + payments + (reversals * -1);
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not get closing balance", Ex);
            }
            return total;
        }

        /// <summary>
        /// Returns the last second of the month before the current date. A current date in March
        /// yields the last day of February at 23:59:59, leap years included, because DaysInMonth
        /// supplies the day.
        /// </summary>
        public static DateTime getCurrentMonthEndDate()
        {
            DateTime monthEndDate;
            DateTime prevMonthDate = Methods.GetCurrentDate().Date.AddMonths(-1);
            monthEndDate = new DateTime(prevMonthDate.Year, Methods.GetCurrentDate().Date.AddMonths(-1).Month, DateTime.DaysInMonth(prevMonthDate.Year, prevMonthDate.Month));
            // Stepping forward to the next midnight and back one second gives 23:59:59 on the
            // month's last day.
            monthEndDate = monthEndDate.AddDays(1);
            monthEndDate = monthEndDate.AddSeconds(-1);
            return monthEndDate;
        }

        /// <summary>
        /// Applies the same end-of-month calculation to any given date. Every day of a month maps
        /// to that month's last day at 23:59:59, and the time of day passed in is discarded.
        /// </summary>
        public static DateTime getMonthEndDateTime(DateTime pDate)
        {
            pDate = new DateTime(pDate.Year, pDate.Month, DateTime.DaysInMonth(pDate.Year, pDate.Month));
            pDate = pDate.AddDays(1);
            pDate = pDate.AddSeconds(-1);
            return pDate;
        }

        /// <summary>
        /// Returns the stored MonthEndDate for an ID, falling back to the current date when the ID
        /// has no row. If several rows were returned, the last one read would win.
        /// </summary>
        private async static Task<DateTime> getMonthEndDate(int pMonthEndID)
        {
            DateTime monthEndDate = Methods.GetCurrentDate();
            try
            {
                string SQLstr = "SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                   

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        while (await SQLDta.ReadAsync())
                        {
                            monthEndDate = await DB.SQLGetDateTime(SQLDta, 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not get Month-end Date", Ex);
            }
            return monthEndDate;
        }

        /// <summary>
        /// Returns the MonthEndDate of the highest MonthEndID. When the table is empty it returns
        /// the smallest SQL Server datetime, which callers can test against SqlDateTime.MinValue.
        /// </summary>
        public async static Task<DateTime> GetLastMonthEndDate()
        {
            string SQLstr;
            DateTime monthEndDate = SqlDateTime.MinValue.Value;
            try
            {
                SQLstr = "SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) ORDER BY MonthEndID DESC";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                   
                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            monthEndDate = await DB.SQLGetDateTime(SQLDta, 0);
                        }
                    }
                }
                

            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load Month-end Date", Ex);
            }
            return monthEndDate;
        }

        /// <summary>
        /// Runs checks before closing a month. The first column sums uncancelled reservation
        /// transactions on the active venue's account. The second column counts uncancelled, unpaid
        /// gratuity transactions dated on or before pCompareMonthDate. When preCheck is false, both
        /// values are read but never tested, and the response stays successful.
        /// </summary>
        public async static Task<ResponseStruct> allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            // The active venue comes from SdlCache, and its AccountID is concatenated into the
            // SQL.
            SdlVenueInfoModel mVenue = SdlCache.ActiveVenue;
            // The response defaults to allowed. Each failed check sets Result false with an Error
            // caption and returns at once, so refunds are reported before gratuities.
            ResponseStruct response = new ResponseStruct()
            {
                ID = 1,
                Result = true,
                MessageText = string.Empty,
                CaptionText = string.Empty
            };
            try
            {
                string SQLstr = "SELECT";
                SQLstr = SQLstr + " (SELECT ISNULL(SUM(SdTransactions.Amount), 0) FROM SdTransactions WITH (NOLOCK) INNER JOIN SdReservations AS SdReservations WITH (NOLOCK) ON SdReservations.ReservationID=SdTransactions.ReservationID " +
                                  " WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID=" + mVenue.AccountID.ToString() + ")";
                SQLstr = SQLstr + ",(SELECT COUNT(TransactionID) FROM SdTransactions WITH (NOLOCK)" +
                                  " WHERE ((SdTransactions.ProductID = " + ((int)ProductCategory.Gratuity).ToString() + ") OR (SdTransactions.ExpenseTypeID = " + ((int)ExpenseCategory.ComplimentaryGratuities).ToString() + "))" +
                                  " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TipPaid=" + DatabaseHandler.SQLBoolean(false) +
                                  " AND DateEffective <= @StartDate)";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    DB.AddParameter("@StartDate", DbType.DateTime, pCompareMonthDate, ParameterDirection.Input);
                   

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            if (preCheck)
                            {
                                decimal total = await DB.SQLGetDecimal(SQLDta, 0);
                                // Any positive outstanding total blocks the close; a total of zero
                                // or below passes.
                                if (total > 0)
                                {
                                    response.MessageText = "Please process all refunds before closing the month";
                                    response.CaptionText = "Error";
                                    response.Result = false;
                                    return response;
                                }
                                int numTipsNotPaid = 0;
                                // A -1 from SQLGetId is treated as no unpaid gratuities.
                                if (await DB.SQLGetId(SQLDta, 1) == -1)
                                {
                                    numTipsNotPaid = 0;
                                }
                                else
                                {
                                    numTipsNotPaid = Convert.ToInt32(await DB.SQLGetId(SQLDta, 1));
                                }
                                if (numTipsNotPaid > 0)
                                {
                                    response.MessageText = "Please process all gratuities before closing the month";
                                    response.Result = false;
                                    response.CaptionText = "Error";
                                    return response;
                                }
                            }
                        }
                    }
                }
                return response;
            }
            catch (Exception Ex)
            {
                // Failures are logged against the active venue before being wrapped and rethrown.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, response.MessageText, Ex);
                throw new Exception("Could not check Month-end", Ex);
            }
        }

        /// <summary>
        /// Checks the month of pCompareMonthDate: open POS tabs first, then pending reservations
        /// arriving by the month's end, then unpaid gratuities dated within the month. Pending
        /// reservations return Result true with an Information caption and a question. The caller
        /// must therefore read CaptionText, not only Result, to tell this prompt from a plain pass.
        /// </summary>
        public async static Task<ResponseStruct> allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            SdlVenueInfoModel mVenue = SdlCache.ActiveVenue;
            ResponseStruct response = new ResponseStruct()
            {
                ID = 1,
                Result = true,
                MessageText = string.Empty,
                CaptionText = string.Empty
            };
            string SQLstr;
            DateTime CompareMonthDate;
            try
            {
                // The date handed to DBUtils.Exists is one month later less one day. A compare
                // date on the 1st therefore gives the last day of that month, at the same time of
                // day. Any unclosed tab created before that date blocks the close.
                if (await DBUtils.Exists("SdPosTabs", pCompareMonthDate.AddMonths(1).AddDays(-1), "WHERE DateCreated < @Date AND Closed=" + DatabaseHandler.SQLBoolean(false)))
                {
                    response.MessageText = "Please close all open POS tables before closing the month!";
                    response.CaptionText = "Error";
                    response.Result = false;
                    return response;
                }

                // Column 0 adds three counts over active reservations arriving by @EndDate. The
                // first counts non-no-shows that are unconfirmed or confirmed. The second counts
                // no-shows that are unconfirmed or confirmed. The third counts no-shows in any
                // status other than checked out or cancelled.
                SQLstr = "SELECT (SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@EndDate AND (ReservationStatusID = " + ((int)ReservationStatusCategory.Unconfirmed).ToString() + " OR ReservationStatusID = " + ((int)ReservationStatusCategory.Confirmed).ToString() + ")) " +
                                "+(SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(true) + " AND DateArrival<=@EndDate AND (ReservationStatusID = " + ((int)ReservationStatusCategory.Unconfirmed).ToString() + " OR ReservationStatusID = " + ((int)ReservationStatusCategory.Confirmed).ToString() + ")) ";
                SQLstr = SQLstr + "+(SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(true) + " AND DateArrival<=@EndDate AND ReservationStatusID <> " + ((int)ReservationStatusCategory.Checkout).ToString() + " AND ReservationStatusID <> " + ((int)ReservationStatusCategory.Cancelled).ToString() + ") ";
                // Column 1 counts uncancelled, unpaid gratuity or complimentary-gratuity
                // transactions whose DateEffective falls inside the month.
                SQLstr = SQLstr + ",(SELECT COUNT(TransactionID) FROM SdTransactions WITH (NOLOCK)" +
                                  " WHERE ((SdTransactions.ProductID = " + ((int)ProductCategory.Gratuity).ToString() + ") OR (SdTransactions.ExpenseTypeID = " + ((int)ExpenseCategory.ComplimentaryGratuities).ToString() + "))" +
                                  " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TipPaid=" + DatabaseHandler.SQLBoolean(false) +
                                  " AND DateEffective >= @StartDate AND DateEffective <= @EndDate)";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    // @EndDate is the last second of the compare month and @StartDate is midnight
                    // on its first day. The gratuity window therefore covers the whole calendar
                    // month, whatever day pCompareMonthDate falls on.
                    CompareMonthDate = new DateTime(pCompareMonthDate.Year, pCompareMonthDate.Month, DateTime.DaysInMonth(pCompareMonthDate.Year, pCompareMonthDate.Month));
                    CompareMonthDate = CompareMonthDate.AddDays(1);
                    DateTime EndMonthDate = CompareMonthDate.AddSeconds(-1);

                    DB.AddParameter("@StartDate", DbType.DateTime, new DateTime(pCompareMonthDate.Year, pCompareMonthDate.Month, 1), ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, EndMonthDate, ParameterDirection.Input);
                 

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            await DB.SQLGetId(SQLDta, 1);
                            int numReservations = Convert.ToInt32(await DB.SQLGetId(SQLDta, 0));
                            // Reservations are reported before gratuities, so unpaid gratuities go
                            // unreported while any pending reservation remains.
                            if (numReservations > 0)
                            {
                                response.MessageText = "There are provisional, confirmed and/or no-show reservations that fall within the Month-end period.\n\nWould you like to process these reservations now ? ";
                                response.CaptionText = "Information";
                                response.Result = true;
                                return response;
                            }
                            int numTipsNotPaid = await DB.SQLGetId(SQLDta, 1);
                            if (numTipsNotPaid > 0)
                            {
                                response.MessageText = "Please process all gratuities before closing the month!";
                                response.Result = false;
                                response.CaptionText = "Error";
                                return response;
                            }
                        }
                    }
                } 
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not check Month-end", Ex);
            }
            return response;
        }

        /// <summary>
        /// Runs a month-end synchronously by blocking on async calls. Duplicate reversals are
        /// neutralised first. Then, only when pMonthEndID is zero or negative, a new ID is taken
        /// from the SdlMonthEnds sequence, written back through the ref parameter, and passed to
        /// GarletorMonthEnds.UpdateMonthEndID with the month's closing time and the loaded user. A
        /// positive ID is left unchanged. Returns true; failures are logged and rethrown.
        /// </summary>
        public static bool doMonthEnd(ref int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            try
            {
                // The closing time is the last second of pMonthEndDate's month, whatever day was
                // passed.
                DateTime closeDateTime = getMonthEndDateTime(pMonthEndDate);
                SdlUserModel mUser = SdlUser.Load(pActiveUserID).Result;

                // This runs before any new ID is assigned, so the zeroed duplicates already carry
                // ExcludeMonthEnds by then.
                CheckReversals().Wait();

                if (pMonthEndID <= 0)
                {
                    pMonthEndID = SdlSequence.GetNextValue("SdlMonthEnds").Result;
                    GarletorMonthEnds.UpdateMonthEndID(pMonthEndID, closeDateTime, mUser).Wait();
                }                
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex);
                throw new Exception("Could not run Month-end", Ex);
            }
            // The activity entry is written outside the try block. It is added only after the
            // steps above succeed, and a failure in writing it is not wrapped.
            SdlActivityLog.AddActivity("User performed Month-end", ActivityCategory.Reports, -1, pActiveUserID).Wait();
            return true;
        }

        /// <summary>
        /// Where more than one transaction names the same Cancel_TransactionID, keeps the one that
        /// the cancelled transaction points back to and zeroes the rest. For example, if 11 and 12
        /// both cancel 10 and row 10 has Cancel_TransactionID 11, row 12 gets Amount and every tax
        /// column set to 0 and ExcludeMonthEnds set to true, while row 11 is untouched.
        /// </summary>
        private async static Task CheckReversals()
        {
            try
            {
                // The correlated subquery yields NULL when the cancelled transaction has no
                // back-pointer or does not exist. The <> comparison is then unknown, so no row in
                // that group is changed.
                string SQLstr = "UPDATE SdTransactions SET Amount=0,Tax=0,Tax1=0,Tax2=0,Tax3=0,Tax4=0,Tax5=0,ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(true) + " WHERE Cancel_TransactionID IN (SELECT x.Cancel_TransactionID FROM SdTransactions x WITH (NOLOCK) WHERE x.Cancel_TransactionID IS NOT NULL GROUP BY x.Cancel_TransactionID HAVING (count(*)>1)) AND TransactionID <> (SELECT t.Cancel_TransactionID FROM SdTransactions t WITH (NOLOCK) WHERE t.TransactionID = SdTransactions.Cancel_TransactionID)";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                   
                    await DB.ExecuteNonQuery();
                    return;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not verify Month-end reversals", Ex);
            }
        }

        
    }
}
