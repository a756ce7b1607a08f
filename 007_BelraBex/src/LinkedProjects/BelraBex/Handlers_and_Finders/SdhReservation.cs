/*
 * Loads reservation rows from the SdReservations table into SdhReservationModel objects. The Load
 * overloads turn a web GUID, an ID, a list of IDs or a caller's WHERE text into a query string,
 * then pass it to doLoad along with optional parameters, database handler and transaction. The
 * LoadReservations wrappers forward to those overloads. LoadForForecast and LoadRes instead open
 * their own database handler, run inline SQL and fill each model column by column. Both read the
 * active venue's default rate name when a row's RateNameID is missing.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Resources;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Forwards to Load(List&lt;int&gt;), so an empty ID list gives an empty list without any
        /// query.
        /// </summary>
        public static async Task<List<SdhReservationModel>> LoadReservations(List<int> pResIDs, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await Load(pResIDs, DB, pDBTran);
        }

        /// <summary>
        /// Forwards the WHERE text, parameters, handler and transaction to Load(string, ...).
        /// </summary>
        public static async Task<List<SdhReservationModel>> LoadReservations(string pWhere
            , List<DBParam> pParams = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (string.IsNullOrEmpty(pWhere))
                new List<SdhReservationModel>();

            return await Load(pWhere, pParams, DB, pDBTran);
        }

        public static async Task<SdhReservationModel> Load(Guid pWebGUID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // An empty GUID yields a fresh model bound to the active venue's VenueID, with no
            // database call.
            if (Guid.Equals(pWebGUID, Guid.Empty))
                return new SdhReservationModel(SdlCache.ActiveVenue.VenueID);

            List<SdhReservationModel> result = await doLoad(selectQueryString(pWebGUID), null, DB, pDBTran);
            // The first row doLoad returns is taken as the match.
            return result[0];
        }

        public static async Task<SdhReservationModel> Load(int pResID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Zero or negative IDs yield a new model for the active venue instead of null, as does
            // a query that finds no row.
            if (pResID <= 0)
                return new SdhReservationModel(SdlCache.ActiveVenue.VenueID);

            List<SdhReservationModel> result = await doLoad(selectQueryString(pResID), null, DB, pDBTran);

            return result.Count > 0 ? result[0] : new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
        }

        public static async Task<List<SdhReservationModel>> Load(string pWhere, List<DBParam> pParams = null
            , IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (string.IsNullOrEmpty(pWhere))
                return new List<SdhReservationModel>();

            // pWhere is appended directly to getQueryString() with no separator added, and pParams
            // go to doLoad with it. Null or empty text returns an empty list.
            return await doLoad(getQueryString() + pWhere, pParams, DB, pDBTran);
        }

        public static async Task<List<SdhReservationModel>> Load(List<int> pReserIDs, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // An empty list returns at once; otherwise selectQueryString builds a single query for
            // all the IDs.
            if (pReserIDs.Count <= 0)
                return new List<SdhReservationModel>();

            return await doLoad(selectQueryString(pReserIDs), null, DB, pDBTran);
        }

        /// <summary>
        /// Returns a dictionary keyed by ReservationID that holds only the fields needed for
        /// forecasting. IDs that match no row, and rows with a null balance, are absent from it.
        /// The handler opened here is disposed when loading ends.
        /// </summary>
        public static async Task<Dictionary<int, SdhReservationModel>> LoadForForecast(List<int> pReservationIDs)
        {
            Dictionary<int, SdhReservationModel> result = new Dictionary<int, SdhReservationModel>();

            if (pReservationIDs.Count <= 0)
                return result;

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                var start = 0;
                while (start < pReservationIDs.Count)
                {
                    // IDs are sent in batches of at most 500. For example, 1203 IDs give batches
                    // starting at 0, 500 and 1000, the last with cnt = 1203 - 1000 = 203. start
                    // then moves to 1500, which ends the loop.
                    var cnt = Math.Min(500, pReservationIDs.Count - start);

                    // The integer IDs are joined into the IN list text, for example 12,15,40.
                    var sub = string.Join(",", pReservationIDs.GetRange(start, cnt));

                    DB.CreateCommand("SELECT ReservationID, ProductID, RateNameID, CustomRateID, Adults, Child1, Child2, Child3, DateArrival, DateDepart, " +
                        "BalanceGuest, BalanceCompany FROM SdReservations WITH (NOLOCK) WHERE ReservationID IN (" + sub + ")", null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            bool IsDBnull = false;

                            //company and guest balances must be non db null
                            IsDBnull = await SQLdta.IsDBNullAsync(10);
                            // Column 11 is checked only when column 10 is not null. A row with
                            // either balance null is skipped entirely, yet the balance values
                            // themselves are never copied into the model.
                            if (!IsDBnull)
                                IsDBnull = await SQLdta.IsDBNullAsync(11);

                            if (!IsDBnull)
                            {
                                SdhReservationModel res = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                                res.ReservationID = SQLdta.GetInt32(0);
                                res.ProductID = await DB.SQLGetId(SQLdta, 1);
                                res.RateNameID = await DB.SQLGetId(SQLdta, 2);
                                if (res.RateNameID <= 0) //!!Hotfix... Some old reservations don't have this field set, so set it to default...
                                    res.RateNameID = SdlCache.ActiveVenue.DefaultReservationRateNameID;
                                res.CustomRateID = await DB.SQLGetId(SQLdta, 3);

                                res.Adults = SQLdta.GetInt16(4);
                                res.Child1 = SQLdta.GetInt16(5);
                                res.Child2 = SQLdta.GetInt16(6);
                                res.Child3 = SQLdta.GetInt16(7);
                                res.DateArrival = SQLdta.GetDateTime(8);
                                res.DateDeparture = SQLdta.GetDateTime(9);

                                // Assigning through the indexer means a repeated ID overwrites the
                                // earlier entry instead of throwing.
                                result[res.ReservationID] = res;
                            }
                        }
                    }

                    start += 500;
                }
            }

            return result;
        }

        public static async Task<List<SdhReservationModel>> LoadResers(string pWhere)
        {
            return await LoadRes(pWhere);
        }

        /// <summary>
        /// pWhere is appended after the FROM clause with one space, so it must carry its own WHERE
        /// keyword. An empty string loads every row of SdReservations.
        /// </summary>
        public static async Task<List<SdhReservationModel>> LoadRes(string pWhere)
        {
            List<SdhReservationModel> resers = new List<SdhReservationModel>();

            string sql = "SELECT ReservationID,VenueID,Agent_AccountID,ProductID,RateNameID,DateCreated,DateArrival,DateDepart,Adults,Child1,Child2,Child3,IsActive,CancelDate,AccomodationTotal,CustomRateID"
                + " FROM SdReservations WITH (NOLOCK)"
                + " " + pWhere;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Unlike the other loaders, the model is built with the parameterless
                            // constructor, and VenueID comes from column 1.
                            SdhReservationModel res = new SdhReservationModel();

                            res.ReservationID = SQLdta.GetInt32(0);
                            res.VenueID = SQLdta.GetInt32(1);

                            res.AgentID = await DB.SQLGetId(SQLdta, 2);
                            res.ProductID = await DB.SQLGetId(SQLdta, 3);
                            res.RateNameID = await DB.SQLGetId(SQLdta, 4);
                            if (res.RateNameID <= 0) //!!Hotfix... Some old reservations don't have this field set, so set it to default...
                                res.RateNameID = SdlCache.ActiveVenue.DefaultReservationRateNameID;

                            res.DateCreated = SQLdta.GetDateTime(5);
                            res.DateArrival = SQLdta.GetDateTime(6);
                            res.DateDeparture = SQLdta.GetDateTime(7);

                            res.Adults = SQLdta.GetInt16(8);
                            res.Child1 = SQLdta.GetInt16(9);
                            res.Child2 = SQLdta.GetInt16(10);
                            res.Child3 = SQLdta.GetInt16(11);

                            res.IsActive = SQLdta.GetBoolean(12);
                            // A null CancelDate is filled with Methods.GetCurrentDate(), and a
                            // null AccomodationTotal with 0.
                            res.CancelDate = await SQLdta.IsDBNullAsync(13) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(13);
                            res.AccommodationTotal = await SQLdta.IsDBNullAsync(14) ? 0M : SQLdta.GetDecimal(14);
                            res.CustomRateID = await DB.SQLGetId(SQLdta, 15);

                            // Saved is set only when an active venue exists.
                            if (SdlCache.ActiveVenue != null)
                                res.Saved = true;

                            // OriginalClass keeps a Clone() taken after all fields are set. The
                            // list receives a further Clone() result, not res itself.
                            res.OriginalClass = res.Clone();

                            resers.Add(res.Clone());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged as DBError against the active venue, then rethrown so callers
                // still see the failure.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DBError, "", ex);
                throw;
            }
            return resers;
        }
    }
}
