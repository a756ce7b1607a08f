/*
 * Serves the dashboard's data: it reads the catalog of dashboard items and a user's chosen layout,
 * saves that layout, and builds reservation, arrival/departure, deposit and income summaries from
 * the database. Every query is built as SQL text, run through a handler from
 * DatabaseHandler.GetDatabaseHandler(), and read row by row into lists or a model. Saving and
 * removing a layout use the caller's IDatabase and DbTransaction, so the caller owns the commit
 * and rollback. The summaries and private helpers share cached data in SdlCache: the active venue,
 * products, product types and reservation statuses. GetIncomeAnalysisData walks a date range one
 * day at a time, calls the private helpers for each day, and derives percentages from the summed
 * totals only after the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class Dashboard
    {
        /// <summary>
        /// Returns one DashboardItem per row of DashboardItems, in the order the database returns
        /// them, and an empty list when the table has no rows. Any failure is rethrown as a new
        /// Exception that keeps the original as InnerException.
        /// </summary>
        public static async Task<List<DashboardItem>> LoadAllDashboardItems()
        {
            var dashboardItems = new List<DashboardItem>();

            try
            {
                // The handler is disposed when this block ends, so the reader has to be fully read
                // inside it.
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // WITH (NOLOCK) lets SQL Server return rows that other transactions have not
                    // yet committed.
                    var SQLstr = "SELECT DashboardItemID,ItemName,ItemDescription FROM DashboardItems WITH (NOLOCK)";

                    DB.CreateCommand(SQLstr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The column ordinals follow the SELECT list: 0 is the id, 1 the name
                            // and 2 the description.
                            dashboardItems.Add(new DashboardItem
                            {
                                DashboardItemID = await DB.SQLGetId(SQLdta, 0),
                                Name = await DB.SQLGetString(SQLdta, 1),
                                Description = await DB.SQLGetString(SQLdta, 2)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("BelraBex.Dashboard : Error in DashboardItems table, could not load the dashboard Items...", ex);
            }

            return dashboardItems;
        }

        /// <summary>
        /// Returns the items stored for one user, sorted by DisplayIndex ascending. Each row's name
        /// and description come from correlated subqueries on DashboardItems that match on
        /// DashboardItemID.
        /// </summary>
        public static async Task<List<DashboardItem>> LoadUsersDashboardSetup(int pUserID)
        {
            var dashboardItems = new List<DashboardItem>();

            // pUserID is an int, so it is written into the SQL as plain digits. Because of the
            // ORDER BY, callers get the items already in display order.
            var SQLstr = "SELECT DashboardItemID,DisplayIndex"
                        + ",(SELECT DI.ItemName FROM DashboardItems DI WITH (NOLOCK) WHERE DI.DashboardItemID=SxDashboardItems.DashboardItemID)"
                        + ",(SELECT DI.ItemDescription FROM DashboardItems DI WITH (NOLOCK) WHERE DI.DashboardItemID=SxDashboardItems.DashboardItemID)"
                        + " FROM SxDashboardItems WITH (NOLOCK) WHERE UserID=" + pUserID + " ORDER BY DisplayIndex ASC";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The ordinals are 0 id, 1 DisplayIndex, 2 name and 3 description,
                            // matching the order of the SELECT list.
                            dashboardItems.Add(new DashboardItem
                            {
                                DashboardItemID = await DB.SQLGetId(SQLdta, 0),
                                DisplayIndex = await DB.SQLGetId(SQLdta, 1),
                                Name = await DB.SQLGetString(SQLdta, 2),
                                Description = await DB.SQLGetString(SQLdta, 3)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged under SdlCache.ActiveVenue.VenueID before it is rethrown, so
                // the active venue has to be set when this runs.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, ex.Message, ex);
                throw new Exception("BelraBex.Dashboard : Error in DashboardItems table, could not load users dashboard Items...", ex);
            }

            return dashboardItems;
        }

        /// <summary>
        /// Replaces a user's saved layout on the caller's connection and transaction: it deletes
        /// the user's existing rows and then sends one batch of INSERTs. It returns true when that
        /// batch reports more than zero affected rows. The caller decides whether to commit.
        /// </summary>
        public static async Task<bool> SaveUsersDashboardSetup(List<DashboardItem> pDashboardItems, int pUserID, IDatabase pDB, DbTransaction pDBTran)
        {
            if ((pDashboardItems == null) || (pDashboardItems.Count <= 0))
            {
                // A null or empty list only clears the layout. The result is
                // RemoveUsersDashboardItems' value, which is true whenever that method returns.
                return await RemoveUsersDashboardItems(pUserID, pDB, pDBTran);
            }
            else
            {
                try
                {
                    // Deleting first means saving the same items again does not leave duplicate
                    // link rows. The delete's own result is ignored here.
                    await RemoveUsersDashboardItems(pUserID, pDB, pDBTran);

                    var SQLstr = "";

                    foreach (var dashboardItem in pDashboardItems)
                    {
                        // Each item gets a fresh LinkID from SdlSequence before anything runs. For
                        // example, three items make three sequence calls and join three INSERT
                        // statements into one string.
                        var _linkID = await SdlSequence.GetNextValue("SxDashboardItems");
                        SQLstr += " INSERT INTO SxDashboardItems (LinkID,DashboardItemID,UserID,DisplayIndex) VALUES (" +
                                     _linkID + "," + dashboardItem.DashboardItemID + "," + pUserID + "," + dashboardItem.DisplayIndex + ");";
                    }

                    // The whole batch is one command bound to pDBTran, so the earlier delete and
                    // these inserts succeed or roll back together.
                    pDB.CreateCommand(SQLstr, pDBTran);

                    // The value compared is the count ExecuteNonQuery reports for the whole batch.
                    return (await pDB.ExecuteNonQuery() > 0);
                }
                catch (Exception ex)
                {
                    throw new Exception("BelraBex.Dashboard : Error in DashboardItems table, could not save users dashboard Items...", ex);
                }
            }
        }

        /// <summary>
        /// Deletes all SxDashboardItems rows for the user inside the caller's transaction. A user
        /// id of zero or less skips the delete and still returns true. A database error is rethrown
        /// wrapped.
        /// </summary>
        public static async Task<bool> RemoveUsersDashboardItems(int pUserID, IDatabase pDB, DbTransaction pDBTran)
        {
            if (pUserID > 0)
            {
                try
                {
                    pDB.CreateCommand("DELETE FROM SxDashboardItems WHERE UserID=" + pUserID, pDBTran);
                    await pDB.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new Exception("BelraBex.Dashboard : Error in DashboardItems table, could not remove users dashboard Items...", ex);
                }
            }

            return true;
        }

        /// <summary>
        /// Counts accommodation reservations whose stay overlaps the date range, for six fixed
        /// reservation statuses, using one batch of six statements. Each result set adds at most
        /// one entry, so the list holds zero to six entries in the order the statements are listed.
        /// </summary>
        public static async Task<List<AllReservationsStruct>> GetAllReservationsSummary(DateTime pStartDate, DateTime pEndDate)
        {
            var allReservationsSummary = new List<AllReservationsStruct>();

            try
            {
                // Shared filter: the reservation is active, not a no-show and not in temporary
                // storage, its product's type is Accommodation, and the stay overlaps the range.
                // For example, with a range of the 10th to the 12th, a stay from the 12th to the
                // 14th matches. The string ends in "ReservationStatusID = " so that each statement
                // can append its own status number.
                var commonString = " R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                       " AND R.NoShow = " + DatabaseHandler.SQLBoolean(false) +
                                       " AND R.TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                       " AND (SELECT PT.ProductTypeType FROM SdlProductTypes PT WHERE PT.ProductTypeID = " +
                                             "(SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = R.ProductID))=" + (int)ProductTypeTypes.Accommodation +
                                       " AND R.DateArrival <= @EndDate AND R.DateDepart >= @StartDate AND R.ReservationStatusID = ";

                // The six statements run in this order: MinusAll, ZeroValue, BalanceOwning,
                // BalanceInCredit, MinimumPayment, NotConfirmed. Each is limited to one status, so
                // its GROUP BY yields at most one row. The text eja returns sits after
                // ReservationCount, and the reader takes column 2 as a decimal GrandTotal.
                var SQLstr = " SELECT R.ReservationStatusID,COUNT(*) AS ReservationCount"
                                     + eja(ReservationStatusConsts.MinusAll)
                                     + " FROM SdReservations R WITH (NOLOCK) WHERE " + commonString + ((int)ReservationStatusConsts.MinusAll)
                                     + " GROUP BY R.ReservationStatusID; SELECT R.ReservationStatusID,COUNT(*) AS ReservationCount"
                                     + eja(ReservationStatusConsts.ZeroValue)
                                     + " FROM SdReservations R WITH (NOLOCK) WHERE " + commonString + ((int)ReservationStatusConsts.ZeroValue)
                                     + " GROUP BY R.ReservationStatusID; SELECT R.ReservationStatusID,COUNT(*) AS ReservationCount"
                                     + eja(ReservationStatusConsts.BalanceOwning)
                                     + " FROM SdReservations R WITH (NOLOCK) WHERE " + commonString + ((int)ReservationStatusConsts.BalanceOwning)
                                     + "  GROUP BY R.ReservationStatusID; SELECT R.ReservationStatusID,COUNT(*) AS ReservationCount"
                                     + eja(ReservationStatusConsts.BalanceInCredit)
                                     + " FROM SdReservations R WITH (NOLOCK) WHERE " + commonString + ((int)ReservationStatusConsts.BalanceInCredit)
                                     + " GROUP BY R.ReservationStatusID; SELECT R.ReservationStatusID,COUNT(*) AS ReservationCount"
                                     + eja(ReservationStatusConsts.MinimumPayment)
                                     + " FROM SdReservations R WITH (NOLOCK) WHERE " + commonString + ((int)ReservationStatusConsts.MinimumPayment)
                                     + " GROUP BY R.ReservationStatusID; SELECT R.ReservationStatusID,COUNT(*) AS ReservationCount"
                                     + eja(ReservationStatusConsts.NotConfirmed)
                                     + " FROM SdReservations R WITH (NOLOCK) WHERE " + commonString + ((int)ReservationStatusConsts.NotConfirmed)
                                     + " GROUP BY R.ReservationStatusID;";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    // All six statements share these two parameters. @StartDate is midnight of the
                    // start date, and @EndDate is whatever ToEndOfDay returns for the end date.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // The do-while reads the first result set before NextResultAsync moves on,
                        // and only the first row of each set is read.
                        do
                        {
                            // A status with no matching reservations gives an empty result set and
                            // adds nothing to the list.
                            if (await SQLdta.ReadAsync())
                            {
                                var resDetails = new AllReservationsStruct();

                                resDetails.StatusID = await DB.SQLGetId(SQLdta, 0);
                                resDetails.Count = await DB.SQLGetId(SQLdta, 1);
                                resDetails.GrandTotal = SQLdta.GetDecimal(2);

                                // The status id is looked up in the cached ReservationStatuses to
                                // get its display name and colors.
                                var sqlReservationStatusModel = SdlCache.ReservationStatuses.FirstOrDefault(S => S.ReservationStatusID == resDetails.StatusID);

                                resDetails.StatusName = sqlReservationStatusModel.Description;
                                // The colors are written as CSS rgba() text, with the components
                                // joined in R, G, B, A order.
                                resDetails.HtmlForeColor = "rgba(" + sqlReservationStatusModel.FontColor.R + "," + sqlReservationStatusModel.FontColor.G + "," +
                                                                 sqlReservationStatusModel.FontColor.B + "," + sqlReservationStatusModel.FontColor.A + ")";
                                resDetails.HtmlBackColor = "rgba(" + sqlReservationStatusModel.FillColor.R + "," + sqlReservationStatusModel.FillColor.G + "," +
                                                                  sqlReservationStatusModel.FillColor.B + "," + sqlReservationStatusModel.FillColor.A + ")";

                                allReservationsSummary.Add(resDetails);
                            }
                        } while (await SQLdta.NextResultAsync());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("BelraBex.Dashboard : Could not GetAllReservationsSummary...", ex);
            }

            return allReservationsSummary;
        }

        /// <summary>
        /// Returns up to three entries, for arrivals, stay-overs and departures of accommodation
        /// reservations that are not NotConfirmed. A count of zero adds no entry, so the list may
        /// be empty.
        /// </summary>
        public static async Task<List<ArrivalsDeparturesStruct>> GetArrivalDeparturesSummary(DateTime pStartDate, DateTime pEndDate)
        {
            var arrivalDeparturesSummary = new List<ArrivalsDeparturesStruct>();

            try
            {
                // This is the same base filter as in GetAllReservationsSummary, but it drops
                // NotConfirmed reservations instead of selecting one status. It uses the full
                // table name because the subqueries have no alias.
                var commonString = " SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) +
                                       " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                                       " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                       " AND (SELECT PT.ProductTypeType FROM SdlProductTypes PT WHERE PT.ProductTypeID = " +
                                             "(SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = SdReservations.ProductID))=" + (int)ProductTypeTypes.Accommodation +
                                       " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusConsts.NotConfirmed;

                // Arrivals arrive within the range. StayOvers depart after @StartDate, arrive by
                // @EndDate and did not arrive exactly at @StartDate. Departures depart within the
                // range. For one day, the 10th, with dates stored at midnight: a stay from the 9th
                // to the 11th is a stay-over only, an arrival on the 10th counts only as an
                // arrival, and a departure on the 10th counts only as a departure.
                var SQLstr = " SELECT (SELECT COUNT(*) FROM SdReservations WITH (NOLOCK) WHERE" + commonString + " AND SdReservations.DateArrival>=@StartDate AND SdReservations.DateArrival<=@EndDate) AS Arrivals" +
                             ",(SELECT COUNT(*) FROM SdReservations WITH (NOLOCK) WHERE" + commonString + "  AND SdReservations.DateDepart>@StartDate AND SdReservations.DateArrival<=@EndDate AND SdReservations.DateArrival<>@StartDate) AS StayOvers" +
                             ",(SELECT COUNT(*) FROM SdReservations WITH (NOLOCK) WHERE" + commonString + " AND SdReservations.DateDepart>=@StartDate AND SdReservations.DateDepart<=@EndDate) AS Departures";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // The query always returns one row with three count columns.
                        if (await SQLdta.ReadAsync())
                        {
                            // Each count is read once for the test and again when it is stored in
                            // Count.
                            if (await DB.SQLGetId(SQLdta, 0) > 0)
                            {
                                var arrivals = new ArrivalsDeparturesStruct();
                                arrivals.StatusID = (int)ReservationBreakdownType.Arrivals;
                                // StatusName is the name of the enum member, such as "Arrivals".
                                arrivals.StatusName = ReservationBreakdownType.Arrivals.ToString();
                                arrivals.Count = await DB.SQLGetId(SQLdta, 0);

                                arrivalDeparturesSummary.Add(arrivals);
                            }

                            if (await DB.SQLGetId(SQLdta, 1) > 0)
                            {
                                var stayOvers = new ArrivalsDeparturesStruct();
                                stayOvers.StatusID = (int)ReservationBreakdownType.StayOvers;
                                stayOvers.StatusName = ReservationBreakdownType.StayOvers.ToString();
                                stayOvers.Count = await DB.SQLGetId(SQLdta, 1);

                                arrivalDeparturesSummary.Add(stayOvers);
                            }

                            if (await DB.SQLGetId(SQLdta, 2) > 0)
                            {
                                var departures = new ArrivalsDeparturesStruct();
                                departures.StatusID = (int)ReservationBreakdownType.Departures;
                                departures.StatusName = ReservationBreakdownType.Departures.ToString();
                                departures.Count = await DB.SQLGetId(SQLdta, 2);

                                arrivalDeparturesSummary.Add(departures);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("BelraBex.Dashboard : Could not GetArrivalDeparturesSummary...", ex);
            }

            return arrivalDeparturesSummary;
        }

        /// <summary>
        /// Lists the deposit transactions that are linked to a reservation, filtered either by a
        /// day-end id or by creation date.
        /// </summary>
        public static async Task<List<DepositAnalysisStruct>> GetDepositAnalysisSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            var transactions = new List<DepositAnalysisStruct>();

            try
            {
                var currencySymbol = SdlCache.ActiveVenue.CurrencySymbol;
                // The guest is FirstName, a space, then LastName, with a NULL part turned into an
                // empty string. If only LastName is set, the text starts with a space. The company
                // is the name of the linked account.
                var SQLstr = "SELECT ReservationID,PaymentTypeID"
                                 + ",(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM SdContacts WITH (NOLOCK) WHERE SdContacts.ContactID = SdTransactions.ContactID)"
                                 + ",(SELECT Name FROM SdAccounts WITH (NOLOCK) WHERE SdAccounts.AccountID = SdTransactions.AccountID)"
                                 + ",Amount FROM SdTransactions "
                                 + "WITH (NOLOCK) WHERE " + SdhTransaction.GetIsDepositString() + " AND ReservationID IS NOT NULL";
                // A positive day-end id filters on SalesReconID and the dates are not used. Any
                // other id filters on DateCreated within the range.
                if (pDayEndID > 0)
                    SQLstr += " AND SalesReconID=" + pDayEndID;
                else
                    SQLstr += " AND DateCreated >= @StartDate AND DateCreated <= @EndDate";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    // Both parameters are added in either branch, even though the day-end SQL does
                    // not reference them.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var trans = new DepositAnalysisStruct();

                            trans.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            trans.PaymentTypeID = await DB.SQLGetId(SQLdta, 1);
                            trans.Guest = await DB.SQLGetString(SQLdta, 2);
                            // Trimming removes the padding space left when one part of the name is
                            // missing.
                            if (!string.IsNullOrEmpty(trans.Guest))
                                trans.Guest = trans.Guest.Trim();

                            trans.Company = await DB.SQLGetString(SQLdta, 3);

                            trans.Amount = await DB.SQLGetDecimal(SQLdta, 4);
                            // Math.Round on a decimal rounds a midpoint to the even digit, so
                            // 2.345 becomes 2.34.
                            trans.Amount = Math.Round(trans.Amount, 2);
                            // The currency symbol is read once from the active venue before the
                            // query and is the same for every row.
                            trans.Currency = currencySymbol;

                            transactions.Add(trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.List, "", ex);
                throw new Exception("BelraBex.Dashboard : Could not GetDepositAnalysisSummary...", ex);
            }

            return transactions;
        }

        /// <summary>
        /// Builds the income model by adding up daily statistics for each day from the start date
        /// to the end date, both included. The per-day helpers run synchronously. All percentages
        /// and occupancy figures are worked out from the summed totals after the loop.
        /// </summary>
        public static async Task<IncomeAnalysisModel> GetIncomeAnalysisData(int pDayEndID, DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes)
        {
            var availBeds = 0;
            var totalAllResers = 0;
            var totalAllGuests = 0;

            // A day-end id is turned into that recon's date, and the range shrinks to that single
            // day. If the lookup returns DateTime.MinValue, the given range is kept.
            if(pDayEndID > 0)
            {
                var salesReconDate = await BelraBex.Dashboard.GetSalesReconDate(pDayEndID);
                if(salesReconDate != DateTime.MinValue)
                {
                    pStartDate = salesReconDate;
                    pEndDate = pStartDate;
                }
            }

            var retVal = new IncomeAnalysisModel()
            {
                RoomsDetail = new IncomeAnalysisModel.Rooms(),
                GuestsDetail = new IncomeAnalysisModel.Guests()
            };

            int totalRooms;
            int totalMaxPax;
            // The room and bed totals come from the cache once but are added again for every day.
            // For example, 20 rooms over 3 days give RoomsDetail.Total = 60, so the percentages
            // are over room-nights.
            getTotalRooms(out totalRooms, out totalMaxPax);

            // The do-while runs at least once, even when the start date is later than the end
            // date.
            do
            {
                int rooms;
                getAvailStatistics(pStartDate, pIncludeCompTypes, out rooms);

                int roomsBlocked;
                int paxOnRoomsBlocked;
                int oosRooms;
                int paxOOSRooms;
                getBlockedStatistics(pStartDate, pIncludeCompTypes, out roomsBlocked, out paxOnRoomsBlocked, out oosRooms, out paxOOSRooms);

                int date_checkIn, date_stayOvers, date_checkOut;
                int date_checkInPax, date_stayOversPax, date_checkOutPax;
                getReservedStatistics(pStartDate, pIncludeCompTypes, out date_checkIn, out date_checkInPax, out date_stayOvers, out date_stayOversPax, out date_checkOut, out date_checkOutPax);

                decimal date_accommSales, date_conferenceSales, date_otherSales;
                decimal date_expenses;
                decimal date_paymentCash, date_paymentCC, date_paymentForex, date_paymentChange, date_paymentOther, date_paymentBankTrans;
                getFinancialStats(pDayEndID, pStartDate, out date_accommSales, out date_conferenceSales, out date_otherSales, out date_expenses, out date_paymentCash, out date_paymentCC, out date_paymentForex, out date_paymentChange, out date_paymentOther, out date_paymentBankTrans);

                // availBeds is not reset each day; it keeps adding the day's maximum beds minus
                // the beds on blocked and out-of-service rooms.
                availBeds += totalMaxPax - paxOnRoomsBlocked - paxOOSRooms;

                // Each day's amount is rounded to 2 decimals before it is added, so every total is
                // a sum of rounded daily values.
                retVal.Accommodation += System.Math.Round(date_accommSales, 2);
                retVal.Conference += System.Math.Round(date_conferenceSales, 2);
                retVal.OtherSales += System.Math.Round(date_otherSales, 2);
                retVal.TotalSales += System.Math.Round(date_accommSales + date_conferenceSales + date_otherSales, 2);

                retVal.Expenses += System.Math.Round(date_expenses, 2);

                retVal.Cash += System.Math.Round(date_paymentCash, 2);
                retVal.CreditCard += System.Math.Round(date_paymentCC, 2);
                retVal.Forex += System.Math.Round(date_paymentForex, 2);
                retVal.Change += System.Math.Round(date_paymentChange, 2);
                retVal.OtherPayments += System.Math.Round(date_paymentOther, 2);
                retVal.BankTransfer += System.Math.Round(date_paymentBankTrans, 2);
                // TotalPayments includes Change as well as the other five payment kinds.
                retVal.TotalPayments += System.Math.Round(date_paymentCash + date_paymentCC + date_paymentForex + date_paymentChange + date_paymentOther + date_paymentBankTrans, 2);

                retVal.RoomsDetail.Total += totalRooms;
                retVal.RoomsDetail.Available += rooms;
                retVal.RoomsDetail.OutOfService += oosRooms;
                retVal.RoomsDetail.CheckingIn += date_checkIn;
                retVal.RoomsDetail.InHouse += date_stayOvers;
                retVal.RoomsDetail.CheckingOut += date_checkOut;

                retVal.GuestsDetail.MaximumBeds += totalMaxPax;
                retVal.GuestsDetail.CheckingIn += date_checkInPax;
                retVal.GuestsDetail.InHouse += date_stayOversPax;
                retVal.GuestsDetail.CheckingOut += date_checkOutPax;
                retVal.GuestsDetail.AvailableBeds += availBeds;

                // The daily blocked rooms and their guests are summed to feed the two Occupancy
                // figures.
                totalAllResers += roomsBlocked;
                totalAllGuests += paxOnRoomsBlocked;

                // The loop steps one day at a time and compares the full DateTime with pEndDate. A
                // range from the 10th to the 12th processes the 10th, the 11th and the 12th.
                pStartDate = pStartDate.AddDays(1);

            } while (pStartDate <= pEndDate);

            // getPercentage returns 0 when the total is 0 and otherwise rounds to 2 decimals.
            retVal.RoomsDetail.CheckingInPercentage = getPercentage(retVal.RoomsDetail.CheckingIn, retVal.RoomsDetail.Total);
            retVal.RoomsDetail.InHousePercentage = getPercentage(retVal.RoomsDetail.InHouse, retVal.RoomsDetail.Total);
            retVal.RoomsDetail.CheckingOutPercentage = getPercentage(retVal.RoomsDetail.CheckingOut, retVal.RoomsDetail.Total);
            retVal.RoomsDetail.OutOfServicePercentage = getPercentage(retVal.RoomsDetail.OutOfService, retVal.RoomsDetail.Total);
            retVal.RoomsDetail.AvailablePercentage = getPercentage(retVal.RoomsDetail.Available, retVal.RoomsDetail.Total);
            // Occupancy is computed directly and is not rounded. For example, 45 blocked
            // room-nights over a Total of 60 gives 75. The guest Occupancy below works the same
            // way against MaximumBeds.
            retVal.RoomsDetail.Occupancy = ((decimal)totalAllResers / retVal.RoomsDetail.Total) * 100;

            retVal.GuestsDetail.CheckingInPercentage = getPercentage(retVal.GuestsDetail.CheckingIn, retVal.GuestsDetail.MaximumBeds);
            retVal.GuestsDetail.InHousePercentage = getPercentage(retVal.GuestsDetail.InHouse, retVal.GuestsDetail.MaximumBeds);
            retVal.GuestsDetail.CheckingOutPercentage = getPercentage(retVal.GuestsDetail.CheckingOut, retVal.GuestsDetail.MaximumBeds);
            retVal.GuestsDetail.AvailableBedsPercentage = getPercentage(availBeds, retVal.GuestsDetail.MaximumBeds);
            retVal.GuestsDetail.Occupancy = ((decimal)totalAllGuests / retVal.GuestsDetail.MaximumBeds) * 100;

            return retVal;
        }

        /// <summary>
        /// Returns the date of the given sales recon. It returns DateTime.MinValue when no row
        /// exists or any error occurs, because the exception is swallowed, and
        /// GetIncomeAnalysisData checks for that value.
        /// </summary>
        public static async Task<DateTime> GetSalesReconDate(int pDayEndID)
        {
            var sqlSalesReconDate = "SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pDayEndID;
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlSalesReconDate);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                            return await DB.SQLGetDateTime(SQLdta, 0);
                    }
                }
            }
            catch { }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns pVal as a percentage of pTotal, rounded to 2 decimals. For example, 3 of 8 gives
        /// 37.5, and a total of 0 gives 0.
        /// </summary>
        private static decimal getPercentage(decimal pVal, decimal pTotal)
        {
            if (pTotal == decimal.Zero)
            {
                return decimal.Zero;
            }

            return System.Math.Round(((pVal / pTotal) * 100), 2);
        }

        /// <summary>
        /// Counts the active, visible products whose type is active, 24-hour and Accommodation, and
        /// adds that type's MaxPax once per product. For example, 5 such products of a type with
        /// MaxPax 2 give 5 rooms and 10 pax. Both results stay 0 when either cached list is null.
        /// </summary>
        private static void getTotalRooms(out int pTotalRooms, out int pTotalMaxPax)
        {
            pTotalRooms = 0;
            pTotalMaxPax = 0;

            if ((SdlCache.Products != null) && (SdlCache.ProductTypes != null))
            {
                foreach (var productType in SdlCache.ProductTypes)
                {
                    if (productType.IsActive && productType.Is24Hours && (productType.ProductTypeType == ProductTypeTypes.Accommodation))
                    {
                        foreach (var product in SdlCache.Products)
                        {
                            if ((productType.ProductTypeID == product.ProductTypeID) && product.IsActive && !product.IsHidden)
                            {
                                pTotalRooms += 1;
                                pTotalMaxPax += productType.MaxPax;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the rooms with no reservation on a single day, from midnight to the next
        /// midnight. .Result blocks until the asynchronous count finishes.
        /// </summary>
        private static void getAvailStatistics(DateTime pForDate, bool pIncludeCompTypes, out int pRooms)
        {
            List<int> productsTotals;

            pRooms = 0;

            var start = pForDate.Date;
            var end = start.AddDays(1);

            // Each position in productsTotals is taken to be the product at the same index in
            // SdlCache.Products, so both lists must have the same order.
            if ((productsTotals = SdlVenueInfo.CountReservationsOnAllProducts(start, end, "", "",-1,  getSelectedParametersString("R", pIncludeCompTypes)).Result) != null)
            {
                for (var i = 0; i < productsTotals.Count; i++)
                {
                    // A product counts only if it has zero reservations and is active and visible.
                    // Its type must also be active, 24-hour and Accommodation, and belong to the
                    // active venue.
                    if ((productsTotals[i] == 0) && SdlCache.Products[i].IsActive && !SdlCache.Products[i].IsHidden)
                    {
                        foreach (var productType in SdlCache.ProductTypes)
                        {
                            if (productType.ProductTypeID == SdlCache.Products[i].ProductTypeID)
                            {
                                if (!productType.IsActive || !productType.Is24Hours || (productType.ProductTypeType != ProductTypeTypes.Accommodation) || (productType.VenueID != SdlCache.ActiveVenue.VenueID))
                                {
                                    // Both breaks stop the search at the first type whose id
                                    // matches, whether or not the product was counted.
                                    break;
                                }

                                pRooms += 1;

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a SQL condition that starts with " AND " and limits rows to the active, visible
        /// accommodation products. It can also exclude comp reservations. For example, alias "R"
        /// with products 5 and 7 gives " AND (R.ProductID = 5 OR R.ProductID = 7)" followed by the
        /// comp exclusion.
        /// </summary>
        private static string getSelectedParametersString(string pTableAlias, bool pIncludeCompTypes)
        {
            string SQLstr = "";

            // A blank alias gets no dot, so the column names are used without a prefix.
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias += ".";
            }

            foreach (var product in SdlCache.Products)
            {
                if (product.IsActive && !product.IsHidden && !SdhProduct.IsNonAccommodation(product.ProductID))
                {
                    SQLstr += pTableAlias + "ProductID = " + product.ProductID + " OR ";
                }
            }

            if (!string.IsNullOrEmpty(SQLstr.Trim()))
            {
                // Removes the trailing " OR ", which is exactly 4 characters, before the list is
                // wrapped in parentheses.
                SQLstr = SQLstr.Substring(0, SQLstr.Length - 4);
                SQLstr = " AND (" + SQLstr + ")";
            }
            else
            {
                // With no qualifying products, the condition matches only rows whose ProductID is
                // NULL, not every row.
                SQLstr = " AND " + pTableAlias + "ProductID IS NULL";
            }

            if (!pIncludeCompTypes)
            {
                // Comp reservations are filtered out unless the caller asks to include them.
                SQLstr += " AND " + pTableAlias + "ReservationTypeID <>" + ((int)ReservationTypes.Comp);
            }

            return SQLstr;
        }
    }
}
