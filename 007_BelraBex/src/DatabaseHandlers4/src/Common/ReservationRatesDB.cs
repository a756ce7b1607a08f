/*
 * Reads, writes and deletes per-day rate rows in the SxReservationRates table, and fits a list of
 * such rows to the dates of a stay. Load and GetReservationRatesModel read the rows of one
 * reservation or quote product in date order. Save inserts or updates a single row, and Delete
 * removes one row or all rows of an owner. Each database method either uses a caller's handler and
 * transaction or opens and disposes its own. The two ForStay overloads copy stay details into a
 * DayRateStay, and forStay then trims the day rates to the stay's dates and adds rows for any
 * dates it lacks.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public class ReservationRates
    {
        /// <summary>
        /// Reads the rows owned by a reservation; returns null rather than an empty list when none
        /// exist.
        /// </summary>
        public static async Task<List<ReservationRatesModel>> LoadReservationRates(int pReservationID, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            return await Load(pReservationID, false, DB, pDBTran);
        }
        public static async Task<List<ReservationRatesModel>> LoadQuoteRates(int QuoteProductID, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            return await Load(QuoteProductID, true, DB, pDBTran);
        }
        /// <summary>
        /// Only the filtered column name changes with pIsQuote, so one parameter serves both
        /// owners. Rows come back oldest date first, and the result is null when the reader is null
        /// or yields no rows. A handler passed in by the caller is left open for the caller to
        /// dispose, so several calls can share one connection and transaction.
        /// </summary>
        public static async Task<List<ReservationRatesModel>> Load(int pReservationID, bool pIsQuote, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            var reservationRates = new List<ReservationRatesModel>();
            // True only when this method creates the handler, so only that handler is disposed in
            // the finally block.
            bool doDispose = (DB == null);
            try
            {
                // The NOLOCK hint lets this read go ahead without waiting on locks held by other
                // transactions.
                string sql = "SELECT LinkID,Date,ReservationID,QuoteProductID,RateName,"
                           + "RateNameID,CustomRateID,Adults,Child1,Child2,Child3 "
                           + "FROM SxReservationRates WITH (NOLOCK) "
                           + "WHERE " + (pIsQuote ? "QuoteProductID=" : "ReservationID=") + "@ReservationID ORDER BY DATE ASC";

                if (doDispose)
                {
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
                }

                DB.CreateCommand(sql, pDBTran);
                DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);

                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (SQLdta != null)
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // The column ordinals 0 to 10 follow the order of the SELECT list,
                                // so any change to that list must shift these indices too.
                                reservationRates.Add(new ReservationRatesModel { LinkID = await DB.SQLGetId(SQLdta, 0), Date = await DB.SQLGetDateTime(SQLdta, 1), ReservationID = await DB.SQLGetId(SQLdta, 2), QuoteProductID = await DB.SQLGetId(SQLdta, 3), RateName = await DB.SQLGetString(SQLdta, 4), RateNameID = await DB.SQLGetId(SQLdta, 5), CustomRateID = await DB.SQLGetId(SQLdta, 6), Adults = await DB.SQLGetId(SQLdta, 7), Child1 = await DB.SQLGetId(SQLdta, 8), Child2 = await DB.SQLGetId(SQLdta, 9), Child3 = await DB.SQLGetId(SQLdta, 10) });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The original error is kept as the inner exception, and the message names the
                // owner kind and ID.
                throw new Exception("Could not load the reservation rates for " + (pIsQuote ? "Quote - " : "Reservation - ") + pReservationID.ToString(), ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }

            return (reservationRates.Count <= 0 ? null : reservationRates);
        }

        /// <summary>
        /// Takes the insert path when LinkID is zero or below and the update path otherwise. The
        /// passed model is changed in place and returned. Saved is true only if at least one row
        /// was affected, so an update whose LinkID matches no row comes back with Saved false and
        /// no exception.
        /// </summary>
        public static async Task<ReservationRatesModel> Save(ReservationRatesModel pModel, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            bool doDispose = (DB == null);
            // Reset first, so the flag stays false if any step below throws.
            pModel.Saved = false;

            string SQLstr;

            // The choice of statement has to be made before the sequence value is assigned below;
            // once LinkID holds that value, this test would pick UPDATE for a row that does not
            // exist yet.
            if (pModel.LinkID <= 0)
            {
                SQLstr = " INSERT INTO SxReservationRates ( LinkID,Date,ReservationID,QuoteProductID,RateName,RateNameID,CustomRateID,Adults,Child1,Child2,Child3) "
                       + "VALUES (@LinkID,@Date,@ReservationID,@QuoteProductID,@RateName,@RateNameID,@CustomRateID,@Adults,@Child1,@Child2,@Child3)";
            }
            else
            {
                SQLstr = "UPDATE SxReservationRates SET "
                       + "Date=@Date,ReservationID=@ReservationID,QuoteProductID=@QuoteProductID,RateName=@RateName,"
                       + "RateNameID=@RateNameID,CustomRateID=@CustomRateID,Adults=@Adults,Child1=@Child1,"
                       + "Child2=@Child2,Child3=@Child3 WHERE LinkID=@LinkID";
            }

            if (pModel.LinkID <= 0)
            {
                // The next key comes from the named sequence, and it is fetched outside the try,
                // so a failure here is not wrapped.
                pModel.LinkID = await BelraBex.SdlSequence.GetNextValue("SxReservationRates");
            }

            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
                }

                DB.CreateCommand(SQLstr, pDBTran);
                DB.AddParameter("@LinkID", DbType.Int32, pModel.LinkID, ParameterDirection.Input);
                DB.AddParameter("@Date", DbType.DateTime, pModel.Date, ParameterDirection.Input);
                DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);
                DB.AddParameter("@QuoteProductID", DbType.Int32, pModel.QuoteProductID, ParameterDirection.Input);
                DB.AddParameter("@RateName", DbType.String, pModel.RateName, ParameterDirection.Input);
                DB.AddParameter("@RateNameID", DbType.Int32, pModel.RateNameID, ParameterDirection.Input);
                DB.AddParameter("@CustomRateID", DbType.Int32, pModel.CustomRateID, ParameterDirection.Input);
                DB.AddParameter("@Adults", DbType.Int32, pModel.Adults, ParameterDirection.Input);
                DB.AddParameter("@Child1", DbType.Int32, pModel.Child1, ParameterDirection.Input);
                DB.AddParameter("@Child2", DbType.Int32, pModel.Child2, ParameterDirection.Input);
                DB.AddParameter("@Child3", DbType.Int32, pModel.Child3, ParameterDirection.Input);
                // The row count decides Saved; an error goes to the catch below instead.
                pModel.Saved = (await DB.ExecuteNonQuery() > 0);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the reservation rates for " + (pModel.QuoteProductID <= 0 ? "Reservation - " + pModel.ReservationID : "Quote - " + pModel.QuoteProductID), ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }

            return pModel;
        }

        /// <summary>
        /// Holds the stay fields that forStay needs, so that the reservation and the charge-info
        /// overloads can share one implementation.
        /// </summary>
        private sealed class DayRateStay
        {
            public int ReservationID { get; set; }
            public int ProductID { get; set; }
            public bool IsConfRoom { get; set; }
            public DateTime DateArrival { get; set; }
            public DateTime DateDeparture { get; set; }
            public int RateNameID { get; set; }
            public int CustomRateID { get; set; }
            public int Adults { get; set; }
            public int Child1 { get; set; }
            public int Child2 { get; set; }
            public int Child3 { get; set; }
        }

        /// <summary>
        /// Fits the given day rates to the stay of the given reservation model.
        /// </summary>
        public static List<ReservationRatesModel> ForStay(SdhReservationModel pRes, List<ReservationRatesModel> pDayRates)
        {
            return forStay(pDayRates, new DayRateStay
            {
                ReservationID = pRes.ReservationID,
                ProductID = pRes.ProductID,
                IsConfRoom = pRes.IsConfRoom,
                DateArrival = pRes.DateArrival,
                DateDeparture = pRes.DateDeparture,
                RateNameID = pRes.RateNameID,
                CustomRateID = pRes.CustomRateID,
                Adults = pRes.Adults,
                Child1 = pRes.Child1,
                Child2 = pRes.Child2,
                Child3 = pRes.Child3
            });
        }

        /// <summary>
        /// Quotes get -1 as the reservation ID on any rows added for missing dates; otherwise the
        /// original reservation ID is used.
        /// </summary>
        public static List<ReservationRatesModel> ForStay(Infrastructure.Common.Structs.ChargeInfo pChargeInfo)
        {
            return forStay(pChargeInfo.ReservationRates, new DayRateStay
            {
                ReservationID = (pChargeInfo.IsQuote ? -1 : pChargeInfo.Original_ReservationID),
                ProductID = pChargeInfo.ProductID,
                IsConfRoom = pChargeInfo.IsConfRoom,
                DateArrival = pChargeInfo.DateArrival,
                DateDeparture = pChargeInfo.DateDeparture,
                RateNameID = pChargeInfo.RateNameID,
                CustomRateID = pChargeInfo.CustomRateID,
                Adults = pChargeInfo.Adults,
                Child1 = pChargeInfo.Child1,
                Child2 = pChargeInfo.Child2,
                Child3 = pChargeInfo.Child3
            });
        }

        /// <summary>
        /// Returns null or an empty input unchanged. Rates before arrival are dropped, and so are
        /// those on or after departure, unless the departure day counts as part of the stay. When
        /// several rates share a date, only the first in list order is kept. Each date from
        /// GarletorCache.GetDates that no rate covers then gets a new row. If nothing was dropped
        /// and nothing was added, the same list instance is returned in its original order;
        /// otherwise a new list sorted by date is returned.
        /// </summary>
        private static List<ReservationRatesModel> forStay(List<ReservationRatesModel> pDayRates, DayRateStay pStay)
        {
            if (pDayRates == null || pDayRates.Count == 0) { return pDayRates; }


            var arrival = pStay.DateArrival.Date;
            var departure = pStay.DateDeparture.Date;
            // Conference rooms and products that are not 24-hour include the departure date. For
            // example, with arrival on the 1st and departure on the 4th, a 24-hour room keeps
            // rates dated the 1st to the 3rd, and a conference room keeps the 1st to the 4th.
            bool isDepartureInStay = (pStay.IsConfRoom || !SdhProduct.Is24Hours(pStay.ProductID));

            var rtrn = pDayRates.Where(RR =>
            {
                if (RR.Date.Date < arrival) { return false; }

                return isDepartureInStay ? RR.Date.Date <= departure : RR.Date.Date < departure;
            }).GroupBy(RR => RR.Date.Date).Select(dateGroup => dateGroup.First()).ToList();

            bool isChargeable = SdhRateName.IsChargeableRate(pStay.RateNameID, pStay.CustomRateID);

            // When the rate is chargeable and no existing rate falls inside the stay, an empty
            // list is returned and no dates are filled in.
            if (rtrn.Count == 0 && isChargeable) { return rtrn; }

            var rtrnDates = new HashSet<DateTime>(rtrn.Select(RR => RR.Date.Date));
            // Missing dates on a non-chargeable rate copy the rate with the latest date inside the
            // stay, or the latest of all given rates if none falls inside. Neither sequence can be
            // empty here, because the input was checked to be non-empty, so Aggregate has a seed.
            var latestDayRate = (isChargeable ? null : (rtrn.Count > 0 ? rtrn : pDayRates).Aggregate((latest, RR) => (RR.Date > latest.Date ? RR : latest)));

            int newDayRateCount = 0;
            foreach (var date in GarletorCache.GetDates(arrival, departure, pStay.IsConfRoom))
            {
                if (!rtrnDates.Contains(date.Date))
                {
                    // Chargeable stays build each new row from the stay's own rate and occupancy;
                    // the others copy the latest existing row.
                    rtrn.Add(isChargeable ? newStayDayRate(date.Date, pStay) : copyDayRate(date.Date, pStay.ReservationID, latestDayRate));
                    ++newDayRateCount;
                }
            }

            // No rows were added and the count is unchanged, so the filter and the duplicate check
            // dropped nothing and the caller gets its own list back.
            if (newDayRateCount == 0 && rtrn.Count == pDayRates.Count) { return pDayRates; }

            return rtrn.OrderBy(RR => RR.Date).ToList();
        }

        /// <summary>
        /// LinkID and QuoteProductID are not set, so Save takes the insert path for this row as
        /// long as LinkID stays at zero or below.
        /// </summary>
        private static ReservationRatesModel newStayDayRate(DateTime pDate, DayRateStay pStay)
        {
            return new ReservationRatesModel
            {
                Date = pDate,
                ReservationID = pStay.ReservationID,
                RateNameID = pStay.RateNameID,
                RateName = SdhRateName.GetRateName(pStay.RateNameID),
                CustomRateID = pStay.CustomRateID,
                Adults = pStay.Adults,
                Child1 = pStay.Child1,
                Child2 = pStay.Child2,
                Child3 = pStay.Child3
            };
        }

        /// <summary>
        /// Copies the rate and occupancy from pSource and gives the copy the new date and owner.
        /// The rate name is looked up again from the rate name ID, not copied from the source.
        /// </summary>
        private static ReservationRatesModel copyDayRate(DateTime pDate, int pReservationID, ReservationRatesModel pSource)
        {
            return new ReservationRatesModel
            {
                Date = pDate,
                ReservationID = pReservationID,
                RateNameID = pSource.RateNameID,
                RateName = SdhRateName.GetRateName(pSource.RateNameID),
                CustomRateID = pSource.CustomRateID,
                Adults = pSource.Adults,
                Child1 = pSource.Child1,
                Child2 = pSource.Child2,
                Child3 = pSource.Child3
            };
        }

        /// <summary>
        /// Removes every row owned by the reservation, using a handler of its own and no
        /// transaction.
        /// </summary>
        public static async Task<bool> DeleteReservationRates(int pReservationID)
        {
            return await Delete(pReservationID, false);
        }
        /// <summary>
        /// A pLinkID of zero or more deletes that one row, whatever pReservationID and pIsQuote
        /// are. Otherwise every row of the reservation or quote product is deleted. Both parameters
        /// are always bound, even though the chosen statement uses only one of them. The result is
        /// true when at least one row was removed.
        /// </summary>
        public static async Task<bool> Delete(int pReservationID, bool pIsQuote, int pLinkID = -1, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            bool doDispose = (DB == null);
            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
                }

                string sql = "DELETE FROM SxReservationRates WHERE " + (pLinkID > -1 ? " LinkID=@LinkID":((pIsQuote ? "QuoteProductID" : "ReservationID") +"=@ReservationID"));
                DB.CreateCommand(sql, pDBTran);

                DB.AddParameter("@ReservationID", System.Data.DbType.Int32, pReservationID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@LinkID", System.Data.DbType.Int32, pLinkID, System.Data.ParameterDirection.Input);

                return (await DB.ExecuteNonQuery() > 0);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete the reservation rates for " + (pIsQuote ? "Quote - " : "Reservation - ") + pReservationID.ToString(), ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs the same query as Load, but always on a handler of its own with no transaction. The
        /// handler is disposed by the using block. An empty result likewise becomes null.
        /// </summary>
        public static async Task<List<ReservationRatesModel>> GetReservationRatesModel(int pReservationID, bool pIsQuote = false)
        {
            var reservationRates = new List<ReservationRatesModel>();
            try
            {
                string sql = "SELECT LinkID,Date,ReservationID,QuoteProductID,RateName,RateNameID,CustomRateID,Adults,Child1,Child2,Child3 "
                           + "FROM SxReservationRates WITH (NOLOCK) WHERE " + (pIsQuote ? "QuoteProductID=" : "ReservationID=") + "@ReservationID ORDER BY DATE ASC";

                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql, null);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            if (SQLdta.HasRows)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // The ordinals here must match the SELECT list above in the
                                    // same way as in Load.
                                    reservationRates.Add(new ReservationRatesModel { LinkID = await DB.SQLGetId(SQLdta, 0), Date = await DB.SQLGetDateTime(SQLdta, 1), ReservationID = await DB.SQLGetId(SQLdta, 2), QuoteProductID = await DB.SQLGetId(SQLdta, 3), RateName = await DB.SQLGetString(SQLdta, 4), RateNameID = await DB.SQLGetId(SQLdta, 5), CustomRateID = await DB.SQLGetId(SQLdta, 6), Adults = await DB.SQLGetId(SQLdta, 7), Child1 = await DB.SQLGetId(SQLdta, 8), Child2 = await DB.SQLGetId(SQLdta, 9), Child3 = await DB.SQLGetId(SQLdta, 10) });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the reservation rates for " + (pIsQuote ? "Quote - " : "Reservation - ") + pReservationID.ToString(), ex);
            }

            // Callers must test for null, since no rows gives null rather than an empty list.
            return (reservationRates.Count <= 0 ? null : reservationRates);
        }
    }
}
