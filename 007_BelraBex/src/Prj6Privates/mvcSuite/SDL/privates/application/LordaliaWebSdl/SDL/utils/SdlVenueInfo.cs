/*
 * Counts reservations on products for the active venue, and writes a venue's expiry value and
 * licence flags to SdVenues. Every counting method reads the venue ID, and often the default
 * arrival and departure times, from the shared SdlCache.ActiveVenue, so a venue must be cached
 * before any of them runs. The save methods replace or clear that cached venue after writing. The
 * per-product count picks one of three queries: a date-only query for 24-hour products, a
 * time-overlap query for conference products (one day, or day by day), and a full datetime-overlap
 * query for other products. The all-product methods call getReservationsOnAllProducts and line its
 * results up with SdlCache.Products, filling gaps with zero entries.
 */
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;
using Logging;
using System.Threading.Tasks;
using System.Data.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;

namespace BelraBex
{
	public partial class SdlVenueInfo
	{
        #region Serial

        /// <summary>
        /// Writes the same ExpiryValue to every venue row with a positive VenueID. It returns true
        /// only when exactly one row was affected.
        /// </summary>
        public static async Task<bool> UpdateSerial(string pSerial)
        {
            // The handler from GetDatabaseHandler("") is disposed by the using block once the
            // update finishes.
            using(IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                //  CREATE COMMAND
                DB.CreateCommand("UPDATE SdVenues SET " +
                                "ExpiryValue = " + DBUtils.SQLString(pSerial, false) +
                                " WHERE VenueID > 0");
                // If two or more venue rows change, the method returns false and leaves the cached
                // venue as it was. The cache is cleared only on a single-row update.
                if (await DB.ExecuteNonQuery() == 1)
                {
                    // clear session cache
                    SdlCache.ActiveVenue = null;
                    return true;
                }
                else
                {
                    return false;
                }
                
            }
        }

        /// <summary>
        /// Save Venue info based on VenueID.
        /// </summary>
        public static async Task<bool> saveSerial(SdlVenueInfoModel pModel)
        {
            // The result stays false unless the update touches exactly one row, so a VenueID with
            // no matching row returns false without throwing.
            bool lfRetValue = false;

            // Only ExpiryValue is bound as a parameter. The three flags are formatted by
            // DatabaseHandler.SQLBoolean and the VenueID number is joined into the text.
            string lvSQLQry = "UPDATE SdVenues " +
                               "SET ExpiryValue = @ExpiryValue," +
                               "IsTrail = " + DatabaseHandler.SQLBoolean(pModel.IsTrail) + "," +
                               "SuppOpt1 = " + DatabaseHandler.SQLBoolean(pModel.HasSupport1) + "," +
                               "DisallowUpgrade = " + DatabaseHandler.SQLBoolean(pModel.DisallowUpgrade) +
                               " WHERE VenueID=" + pModel.VenueID;

            try
            {
                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // CREATE COMMAND
                    DB.CreateCommand(lvSQLQry);
                    // ExpiryValue is trimmed before binding. A null ExpiryValue throws at Trim,
                    // which the catch below logs and wraps.
                    DB.AddParameter("@ExpiryValue", DbType.String, pModel.ExpiryValue.Trim(), ParameterDirection.Input);

                    lfRetValue = await DB.ExecuteNonQuery() == 1;
                }

                // Whenever any venue is cached, it is replaced by the model. This happens whether
                // or not the update affected a row and whether or not the IDs match.
                if (SdlCache.ActiveVenue != null)    // was the session venue updated
                    SdlCache.ActiveVenue = pModel;

            }
            catch (Exception ex)
            {
                // The log entry is keyed by the cached venue's ID rather than the model's.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);

                // The inner exception is kept, so callers see the database error beneath the
                // message with the VenueID.
                throw new Exception("Could not save Venue information for VenueID=" + pModel.VenueID, ex);
            }

            return lfRetValue;
        }
        #endregion

        #region CountReservationStatusOnProduct
        /// <summary>
        /// Counts active, non-no-show reservations of the cached venue that have the given product
        /// and status. The reservation whose ID equals ignoreResID is left out.
        /// </summary>
        public static async Task<int> CountReservationStatusOnProduct(int prodID, int resStatusID, int ignoreResID)
        {
            // -1 is returned only when the query runs but its reader yields no row.
            int cnt = -1;
            // A non-positive prodID or a negative resStatusID returns 0 without any query. For
            // example, prodID 0 with status 2 gives 0.
            if ((prodID > 0) && (resStatusID >= 0))
            {
                try
                {
                    // All three arguments and the venue ID are concatenated as numbers into the
                    // SQL text. ignoreResID is always applied, so passing an ID that no
                    // reservation has excludes nothing.
                    string SQLqry = "SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK) " +
                                    "WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                    " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                    " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID +
                                    " AND ProductID=" + prodID +
                                    " AND ReservationStatusID=" + resStatusID +
                                    " AND ReservationID<>" + ignoreResID;
                    
                    using(IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        //  CREATE COMMAND
                        DB.CreateCommand(SQLqry);

                        // The first column of the first row holds COUNT, and it is returned
                        // directly from inside the using block.
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))

                            if (await SQLdta.ReadAsync())
                                return SQLdta.GetInt32(0);
                    }

                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);

                    // The message names the product and status, and the original exception stays
                    // attached as the inner exception.
                    throw new Exception("Could not get reservation statuses on ProductID=" + prodID + " for ReservationStatusID=" + resStatusID, ex);
                }
            }
            else
                return 0;

            return cnt;

        }
        #endregion

        #region CountReservationsOnProduct
        /// <summary>
        /// Builds a product-to-count map for one time window. Each distinct ID in pProductIDs gets
        /// one call to the five-argument overload.
        /// </summary>
        public static async Task<Dictionary<int, int>> CountReservationsOnProduct(List<int> pProductIDs, DateTime pStartDate, DateTime pEndDate)
        {
            Dictionary<int, int> productsAvailability = new Dictionary<int, int>();

            // get start and end time
            string startTime = pStartDate.ToString("HH:mm");
            // Only the clock part of each date is passed as text. For example, a start at 14:30
            // gives "14:30". The dates themselves are passed unchanged.
            string endTime = pEndDate.ToString("HH:mm");

            foreach (int item in pProductIDs)
            {
                // Duplicate IDs are queried once; the first result is kept and later repeats are
                // skipped.
                if (!productsAvailability.ContainsKey(item))
                {
                    int count = await CountReservationsOnProduct(
                                pStartDate,
                                pEndDate,
                                startTime,
                                endTime,
                                item);
                    // Counts are awaited one product at a time, so the number of queries grows
                    // with the number of distinct IDs.
                    productsAvailability.Add(item, count);
                }
            }

            return productsAvailability;
        }
        #endregion

        #region CountReservationsOnProduct
        /// <summary>
        /// <para>Method used to count reservations based on product ID for a specific time and date range.</para>
        /// <para>Method handles both 24 hour and 23 hour products based on product ID received</para>
        /// <para>if product is not 24 hour and time parameters are invalid,
        /// default settings for venue are used.</para>
        /// </summary>
        public static async Task<int> CountReservationsOnProduct(DateTime arrive, DateTime depart, string startTime, string endTime, int prodID)
        {
            // Passes -1 as ignoreResID and no database handler or transaction. The full overload
            // therefore opens and disposes its own handler.
            return await CountReservationsOnProduct(arrive, depart, startTime, endTime, prodID, -1);
        }

        /// <summary>
        /// <para>Method used to count reservations based on product ID for a specific time and date range.</para>
        /// <para>Method handles both 24 hour and 23 hour products based on product ID received</para>
        /// <para>if product is not 24 hour and time parameters are invalid,
        /// default settings for venue are used.</para>
        /// </summary>
        public static async Task<int> CountReservationsOnProduct(DateTime arrive, DateTime depart, string startTime, string endTime, int prodID, int ignoreResID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // is this a 24 hour product y/n
            bool accommOvernight = SdhProduct.Is24Hours(prodID);

            // if the date range is at or below the lowest SQL date,
            // we can't perform a query for it
            if(accommOvernight && (arrive <= SqlDateTime.MinValue.Value || depart <= SqlDateTime.MinValue.Value))
            {
                // A 24-hour product with either date at or below the SQL Server minimum date
                // returns 0 before prodID is checked or any handler is opened.
                return 0;
            }

            // flag to indicate if DB command should be disposed
            bool doDispose = DB == null;

            // A non-positive prodID skips all querying and falls through to the final return of 0.
            if (prodID > 0)
            {
                // Caller times are kept only for products that are not 24-hour and only when both
                // times are non-empty. In every other case the venue's default times replace them.
                if (!accommOvernight && !string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))    // not a 24hour product & times have been supplied
                {
                    // Trimming happens only when both strings are at least five characters long.
                    // Shorter strings pass through as given.
                    if (startTime.Length >= 5 && endTime.Length >= 5)
                    {
                        startTime = startTime.Trim();
                        endTime = endTime.Trim();
                    }
                }
                else
                {
                    // product is a conference product
                    if (SdhProduct.IsConference(prodID))
                    {
                        // Conference products take the venue's CMS arrival and departure times as
                        // defaults.
                        startTime = SdlCache.ActiveVenue.CMSTimeArrive;
                        endTime = SdlCache.ActiveVenue.CMSTimeDepart;
                    }
                    else
                    {
                        // Other products, including every 24-hour product, take the venue's
                        // standard times. The 24-hour query below does not read these times.
                        startTime = SdlCache.ActiveVenue.TimeArrive;
                        endTime = SdlCache.ActiveVenue.TimeDepart;
                    }
                }
                
                try
                {
                    // When the caller passes a handler, it and pDBTran are reused and the handler
                    // is left open. Otherwise a handler is created here and disposed in the
                    // finally block.
                    if (doDispose)
                    {
                        DB = DatabaseHandler.GetDatabaseHandler("");
                    }

                    if (accommOvernight)     // 24 hour product
                    {
                        // A 24-hour reservation counts only if it is active, not a no-show, not in
                        // TempStorage, marked Is24Hours, for this product and venue, and not
                        // ignoreResID.
                        string SQLqry = "SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK) " +
                                        "WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + 
                                        " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID + 
                                        " AND DateDepart>@DateDepart AND DateArrival<=@DateArrival AND Is24Hours=" + DatabaseHandler.SQLBoolean(true) + 
                                        " AND ProductID=" + prodID + " AND ReservationID<>" + ignoreResID;

                        DB.CreateCommand(SQLqry, pDBTran);

                        // add arguments
                        DB.AddParameter("@DateDepart", DbType.DateTime, arrive.Date, ParameterDirection.Input);
                        // Overlap is tested by date alone: the stay departs after the arrive date
                        // and arrives on or before the day before depart. For example, arriving on
                        // day 10 and departing on day 12 counts stays that cover the nights of day
                        // 10 or day 11.
                        DB.AddParameter("@DateArrival", DbType.DateTime, depart.AddDays(-1).Date, ParameterDirection.Input);

                        // The count is read from the single aggregate row. An empty reader falls
                        // through to the final return of 0.
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))

                            if (await SQLdta.ReadAsync())
                                return SQLdta.GetInt32(0);

                    }
                    else if (SdhProduct.IsConference(prodID))
                    {
                        // check conference availability

                        // parse date string, only use Date section for max range
                        DateTime dtStartTime;
                        DateTime dtEndTime;

                        if (DateTime.TryParse(startTime, out dtStartTime))
                            dtStartTime = new DateTime(arrive.Year, arrive.Month, arrive.Day, dtStartTime.Hour,
                                                        dtStartTime.Minute, dtStartTime.Second, dtStartTime.Millisecond);

                        if (DateTime.TryParse(endTime, out dtEndTime))
                            dtEndTime = new DateTime(depart.Year, depart.Month, depart.Day, dtEndTime.Hour,
                                                        dtEndTime.Minute, dtEndTime.Second, dtEndTime.Millisecond);


                        // The session branch is chosen only when depart minus arrive spans at
                        // least one whole day. For example, 09:00 on day 1 to 08:00 on day 2 is 23
                        // hours, so Days is 0 and the single-day query runs instead.
                        TimeSpan dateDiff = depart - arrive;
                        #region SESSION BASED LOGIC
                        if (dateDiff.Days > 0)
                        {
                            // 
                            // handle sessions based on date range submitted
                            //
                            DataSet Sessions = new DataSet();
                            // iterate through range
                            DateTime currentDate = arrive;
                            // The loop starts at arrive and steps one day while currentDate is at
                            // or before depart. With equal clock times, arrive on day 1 and depart
                            // on day 3 queries days 1, 2 and 3.
                            int dayIndex = 1; // not zero based
                            while (currentDate <= depart)
                            {
                                // For each day, this returns the conference reservations that span
                                // that date and whose time window overlaps the requested one.
                                // Windows that only touch at an edge still count, because both
                                // comparisons are inclusive.
                                string SQLqry = $@"
								SELECT
									Conf_ReservationID,
									IsConfRoom,
									StartTime,
									EndTime,
									DateArrival,
									DateDepart

								FROM 
									SdReservations WITH (NOLOCK)

								WHERE
									SdReservations.NoShow = {DatabaseHandler.SQLBoolean(false)} AND
									SdReservations.TempStorage = {DatabaseHandler.SQLBoolean(false)} AND
									IsActive = {DatabaseHandler.SQLBoolean(true)} AND
									ProductID = {prodID} AND
									VenueID = {SdlCache.ActiveVenue.VenueID} AND
									@CurrentDate BETWEEN DateArrival AND DateDepart AND
									(StartTime <= @EndTime AND EndTime >= @StartTime) AND
									ReservationID <> {ignoreResID}
							";
                                // Each day opens its own handler without pDBTran, even when the
                                // caller supplied a handler and transaction.
                                using (IDatabase DBcommand = DatabaseHandler.GetDatabaseHandler(""))
                                {
                                    DBcommand.CreateCommand(SQLqry);
                                    // add arguments
                                    DBcommand.AddParameter("@CurrentDate", DbType.Date, currentDate, ParameterDirection.Input);
                                    // The raw startTime and endTime strings are bound as Time
                                    // values.
                                    DBcommand.AddParameter("@StartTime", DbType.Time, startTime, ParameterDirection.Input);
                                    DBcommand.AddParameter("@EndTime", DbType.Time, endTime, ParameterDirection.Input);
                                    DbDataReader SQLdta = await DBcommand.ExecuteReader(true);
                                    DataTable dt = new DataTable();
                                    // name table session based on date
                                    dt.TableName = $"Day_{dayIndex}_{currentDate:yyyy-MM-dd}";
                                    // Every matching row for the day is loaded into a table named
                                    // after the day index and date, so Sessions ends up with one
                                    // table per day.
                                    dt.Load(SQLdta);
                                    Sessions.Tables.Add(dt);
                                }
                                currentDate = currentDate.AddDays(1);
                                dayIndex++;
                            }

                            //
                            // return the number of rows from the range
                            //

                            int rowCount = 0;

                            // The result counts days that have at least one overlapping
                            // reservation, not reservations. For example, three days where day 1
                            // has two rows and day 3 has one row give 2.
                            foreach (var t in Sessions.Tables)
                            {
                                if (((DataTable)t).Rows.Count > 0)
                                    rowCount++;
                            }
                            return rowCount;
                        }
                        #endregion
                        else
                        {
                            #region SQL QUERY FOR CONFERENCE LOGIC IN ONE DAY----

                            // For a single-day range, counts conference reservations that span the
                            // arrive date and whose StartTime to EndTime window overlaps the
                            // requested times.
                            string oldConfSQL = $@"

							SELECT 
								COUNT(ReservationID)
							FROM
								SdReservations WITH (NOLOCK)

							WHERE
								SdReservations.NoShow = {DatabaseHandler.SQLBoolean(false)} AND
								SdReservations.IsActive={DatabaseHandler.SQLBoolean(true)} AND
								SdReservations.TempStorage={DatabaseHandler.SQLBoolean(false)} AND
								SdReservations.VenueID={SdlCache.ActiveVenue.VenueID} AND 
								ProductID={prodID} AND
								ReservationID<> {ignoreResID} AND
								DateArrival <= @CurrentDATE AND DateDepart >= @CurrentDATE
								AND (StartTime <= @EndTime AND EndTime >= @StartTime)
							
						";

                            // bind parameters for conference logic
                            DB.CreateCommand(oldConfSQL, pDBTran);

                            // The arrive value is bound with its time of day, and the two time
                            // strings are bound as DateTime parameters.
                            DB.AddParameter("@CurrentDate", DbType.DateTime, arrive, ParameterDirection.Input);
                            DB.AddParameter("@StartTime", DbType.DateTime, startTime, ParameterDirection.Input);
                            DB.AddParameter("@EndTime", DbType.DateTime, endTime, ParameterDirection.Input);

                            // The aggregate count is returned. An empty reader falls through to
                            // the final return of 0.
                            using (DbDataReader SQLdta = await DB.ExecuteReader(true))

                                if (await SQLdta.ReadAsync())
                                    return SQLdta.GetInt32(0);

                            #endregion SQL QUERY FOR CONFERENCE LOGIC IN ONE DAY----

                        }
                    }
                    else // 23 hour product (non conference)
                    {
                        // The arrive date is combined with the clock time from startTime. For
                        // example, day 5 with "14:00" gives day 5 at 14:00. A string that does not
                        // parse gives midnight on day 5.
                        DateTime arrival;

                        // build date time string for start time comparison
                        if (DateTime.TryParse(startTime, out arrival))
                            arrival = new DateTime(arrive.Year, arrive.Month, arrive.Day, arrival.Hour,
                                                        arrival.Minute, arrival.Second, arrival.Millisecond);
                        else
                            arrival = new DateTime(arrive.Year, arrive.Month, arrive.Day);

                        // The depart date is combined the same way with endTime, and falls back to
                        // midnight of the depart date.
                        DateTime depature;

                        // build date time string for end time comparison
                        if (DateTime.TryParse(endTime, out depature))
                            depature = new DateTime(depart.Year, depart.Month, depart.Day, depature.Hour,
                                                        depature.Minute, depature.Second, depature.Millisecond);
                        else
                            depature = new DateTime(depart.Year, depart.Month, depart.Day);

                        // A reservation counts when its start is before the requested departure
                        // and its end is after the requested arrival. The start is DateArrival
                        // plus StartTime, or the date alone when StartTime is null, and the end is
                        // built the same way. Both comparisons are strict, so a booking that ends
                        // at 11:00 does not clash with one that starts at 11:00.
                        string SQLqry = "SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK) " +
                                        "WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                        " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID +
                                        " AND Is24Hours=" + DatabaseHandler.SQLBoolean(false) +
                                        " AND ProductID=" + prodID + " AND ReservationID<>" + ignoreResID +
                                        " AND (CONVERT(DATETIME, (CASE WHEN StartTime IS NULL THEN (DateArrival) ELSE (DateArrival + ' ' + StartTime) END)) < @paramDateDep)" +
                                   " AND (CONVERT(DATETIME, (CASE WHEN EndTime IS NULL THEN (DateDepart) ELSE (DateDepart + ' ' + EndTime) END)) > @paramDateArr)";

                        // The caller's transaction, if any, is attached so the count sees that
                        // transaction's uncommitted rows.
                        DB.CreateCommand(SQLqry, pDBTran);

                        DB.AddParameter("@paramDateArr", DbType.DateTime, arrival, ParameterDirection.Input);

                        DB.AddParameter("@paramDateDep", DbType.DateTime, depature, ParameterDirection.Input);

                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))

                            if (await SQLdta.ReadAsync())
                                return SQLdta.GetInt32(0);

                    }
                }
                catch (Exception ex)
                {
                    // Every branch's failure is logged against the cached venue and rethrown with
                    // the product ID. The finally block disposes only a handler that this method
                    // created.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);

                    throw new Exception("Could not get reservations for ProductID=" + prodID, ex);
                }
                finally { if (doDispose) DB?.Dispose(); }
            }

            // Reached for a non-positive prodID or when a count query returns no row.
            return 0;

        }
        #endregion

        #region CountReservationsOnAllProducts
        /// <summary>
        /// Forwards an empty string as pWhereStr to the six-argument overload.
        /// </summary>
        public static async Task<List<int>> CountReservationsOnAllProducts(DateTime arrive, DateTime depart, string startTime, string endTime, int ignoreResID)
        {
            return await CountReservationsOnAllProducts(arrive, depart, startTime, endTime, ignoreResID, "");
        }

        /// <summary>
        /// Counts number of sold products based on time and date range
        /// Time can be left empty, the defaults will be taken from venue settings.
        /// This function uses the Get products function to determine number of products sold.
        /// <para> Function not, that function will return 0 for any products that have no sales count </para>
        /// </summary>
        public static async Task<List<int>> CountReservationsOnAllProducts(DateTime arrive, DateTime depart, string startTime, string endTime, int ignoreResID, string pWhereStr)
        {
            // Holds one count per product in SdlCache.Products, in that order, so an index in the
            // result matches an index in the cached product list.
            List<int> resersArr = new List<int>();
            List<AvailableProductType> tmpLstAvailProds = new List<AvailableProductType>();

            // Both times must be non-null and at least five characters for truncation. If only one
            // is long enough, neither is cut.
            if (startTime != null && endTime != null)
            {
                // times may be passed in with trailing text, keep only HH:mm
                if (startTime.Length >= 5 && endTime.Length >= 5)
                {
                    // Only the first five characters are kept, so "14:30:00" becomes "14:30".
                    startTime = startTime.Substring(0, 5).Trim();
                    endTime = endTime.Substring(0, 5).Trim();
                }
            }

            // Each time that is null or empty is replaced by the venue default on its own. A
            // caller can therefore supply only an end time.
            if (string.IsNullOrEmpty(startTime))
                startTime = SdlCache.ActiveVenue.TimeArrive;

            if (string.IsNullOrEmpty(endTime))
                endTime = SdlCache.ActiveVenue.TimeDepart;

            try
            {
                // The already-normalised times and the caller's filter string go to
                // getReservationsOnAllProducts. Its entries are then matched to cached products by
                // the first ID in each entry's ProductID list.
                tmpLstAvailProds = await getReservationsOnAllProducts(arrive, depart, startTime,
                                                                                endTime, ignoreResID, pWhereStr);
                foreach (SdhProductModel tmpProd in SdlCache.Products)
                {
                    bool productFound = false;

                    foreach (AvailableProductType tmpAvailProd in tmpLstAvailProds)
                    {
                        // Entries for which SdlCache.ListIsNullOrEmpty is true are skipped. The
                        // first entry whose first ProductID matches wins, and any later duplicates
                        // are ignored.
                        if (!SdlCache.ListIsNullOrEmpty(tmpAvailProd.ProductID) && tmpProd.ProductID == tmpAvailProd.ProductID[0])
                        {
                            productFound = true;

                            resersArr.Add(tmpAvailProd.Count);

                            break;
                        }

                    }//enf for

                    // Products with no matching entry get 0. For example, cached products A, B and
                    // C with a result only for B (count 4) give [0, 4, 0].
                    if (!productFound)
                        resersArr.Add(0);

                }//end foreach

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);

                // The message carries the date range in short-date form and keeps the original
                // exception as the inner exception.
                throw new Exception("Could not count reservations for all the Products from " + arrive.ToShortDateString() + " to " + depart.ToShortDateString(), ex);
            }

            return resersArr;
        }
        #endregion
		#region GetReservationsOnAllProducts
		/// <summary>
		/// Gets all available products based on time and date range
		/// Time can be left empty, the defaults will be taken from venue settings.
		/// </summary>
		public static async Task<List<AvailableProductType>> GetReservationsOnAllProducts(DateTime arrive, DateTime depart, string startTime, string endTime, int ignoreResID, string pWhereStr)
		{
			// Holds one AvailableProductType per cached product, in SdlCache.Products order.
			var resersArr = new List<AvailableProductType>();
			var TmpLstAvailProds = new List<AvailableProductType>();
			
			// The times are normalised exactly as in CountReservationsOnAllProducts: cut to five
			// characters when both are long enough.
			if (startTime != null && endTime != null)
			{
				// times may be passed in with trailing text, keep only HH:mm
				if (startTime.Length >= 5 && endTime.Length >= 5)
				{
					startTime = startTime.Substring(0, 5).Trim();
					endTime = endTime.Substring(0, 5).Trim();
				}
			}

			// Each time that is null or empty falls back to the venue default on its own.
			if (string.IsNullOrEmpty(startTime))
				startTime = SdlCache.ActiveVenue.TimeArrive;

			if (string.IsNullOrEmpty(endTime))
				endTime = SdlCache.ActiveVenue.TimeDepart;

			try
			{
				// The same fetch as the counting method, but here whole entries are kept rather
				// than just their Count values.
				TmpLstAvailProds = await getReservationsOnAllProducts(arrive, depart, startTime, endTime, ignoreResID, pWhereStr);

				foreach (SdhProductModel TmpProd in SdlCache.Products)
				{

					bool productFound = false;

					foreach (AvailableProductType TmpAvailProd in TmpLstAvailProds)
					{

						// Matching uses the first element of each entry's ProductID list. Entries
						// for which SdlCache.ListIsNullOrEmpty is true are passed over.
						if (!SdlCache.ListIsNullOrEmpty(TmpAvailProd.ProductID) && TmpProd.ProductID == TmpAvailProd.ProductID[0])
						{
							productFound = true;

							resersArr.Add(TmpAvailProd);

							break;
						}

					}//enf for

					// Unmatched products get a zero-count entry carrying the product's ID and
					// type, an empty room list and an empty description, so callers never meet a
					// gap.
					if (!productFound)
						resersArr.Add(new AvailableProductType { ProductID = new List<int>() { TmpProd.ProductID }, ProductTypeID = TmpProd.ProductTypeID, Count = 0, Rooms = new List<string>(), Description = ""});

				}//end foreach

			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);

				// Logged against the cached venue and rethrown with the date range, with the
				// original exception as the inner exception.
				throw new Exception("Could not count reservations for all the Products from " + arrive.ToShortDateString() + " to " + depart.ToShortDateString(), ex);
			}

			return resersArr;
		}
		#endregion
	}
}
