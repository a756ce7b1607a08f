/*
 * Answers availability questions for a venue's rooms and products: which sleeping-room products
 * are free over a date or time range, and how many reservations touch each product in an interval.
 * It also loads the list of void reasons and infers the deployment environment from a configured
 * server address. Each static method opens its own database handle, builds SQL that mixes literal
 * flags from DatabaseHandler.SQLBoolean with bound parameters, reads the rows, and in most cases
 * merges consecutive rows into grouped results. The methods share only what they read from
 * SdlCache (the active venue and the interfaces settings) and need no particular call order.
 * Database failures are logged under the active venue's ID and rethrown wrapped in a new Exception
 * with a short message.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Environment = Infrastructure.Common.Enums.Environment;

namespace BelraBex
{
    public partial class SdlVenueInfo
    {
        #region Private Method
        /// <summary>
        /// Function to load products that are booked for a specific interval.
        /// </summary>
        /// <param name="arrive">Arrival date.</param>
        /// <param name="depart">Departure date.</param>
        /// <param name="startTime">Start time.</param>
        /// <param name="endTime">End time.</param>
        /// <param name="pWhereStr">What to extra evaluate the query against, like group or RatePlan..</param>
        /// <param name="ignoreResID">Reservation ID to ignore in the query. If this value is -1 then no reservations are omitted.</param>
        /// <returns>Returns a list containing products that are booked during the specified interval.</returns>
        private static async Task<List<AvailableProductType>> getReservationsOnAllProducts(DateTime arrive, DateTime depart, string startTime, string endTime, int ignoreResID, string pWhereStr)
        {
            // The result holds one entry per booked product. It stays empty when no reservation
            // matches.
            List<AvailableProductType> tmpProducts = new List<AvailableProductType>();

            // Cuts time strings to their first five characters, which is the HH:mm part. For
            // example "14:30:00" becomes "14:30". A string shorter than five characters is left as
            // it is.
            if (startTime != null && endTime != null && startTime.Length >= 5 && endTime.Length >= 5)
            {
                startTime = startTime.Substring(0, 5).Trim();
                endTime = endTime.Substring(0, 5).Trim();
            }

            // This is computed before the venue defaults below are filled in, so @pHasTimes is
            // true only when the caller passed both times. When it is false, the SQL CASE
            // expressions read the venue's own times from SdVenues, and the two time parameters
            // are sent but not compared.
            bool hasTimes = !string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime);
            if (string.IsNullOrEmpty(startTime))
            {
                // Filling the blanks from the cached venue keeps the @pTimeArr and @pTimeDepart
                // parameters from being null, even though the SQL ignores them when hasTimes is
                // false.
                startTime = SdlCache.ActiveVenue.TimeArrive;
            }

            if (string.IsNullOrEmpty(endTime))
            {
                endTime = SdlCache.ActiveVenue.TimeDepart;
            }

            try
            {
                // Uses old-style comma joins. The WHERE clause links each reservation to its
                // product and each product to its type, so PT.ProductTypeType is available to the
                // time CASE expressions further down.
                string sql = "SELECT P.ProductID, P.ProductTypeID, COUNT(ReservationID) AS ResersOnProduct FROM SdReservations " +
                    " R, SdlProducts P, SdlProductTypes PT WITH (NOLOCK)" +
                    " WHERE R.ProductID = P.ProductID AND PT.ProductTypeID = P.ProductTypeID";

                // pWhereStr must not be null, because Trim is called on it; a null value throws
                // inside the try and comes back out as the wrapped exception. It is appended
                // untrimmed straight after the join conditions, so it has to begin with its own "
                // AND ...".
                if (!string.IsNullOrEmpty(pWhereStr.Trim()))
                {
                    sql += pWhereStr;
                }

                // Only active reservations count. No-shows and temporary-storage rows are left
                // out.
                sql += " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true);
                sql += " AND R.NoShow = " + DatabaseHandler.SQLBoolean(false);
                sql += " AND R.TempStorage = " + DatabaseHandler.SQLBoolean(false);
                sql += " AND R.VenueID = " + SdlCache.ActiveVenue.VenueID;
                // Excludes the caller's own reservation, so that one can be checked against
                // everything else.
                sql += " AND R.ReservationID <> " + ignoreResID;
                // 24-hour reservations are matched by nights. A reservation overlaps if it departs
                // after the search arrival and arrives on or before the day before the search
                // departure. Same-day (non-24-hour) reservations are matched by a set of date
                // cases and then by time. Times are compared as HH:mm strings, which sort in time
                // order when zero-padded. Without caller times, Meeting product types use the
                // venue's CMS times and all other types use its normal arrive and depart times.
                // GROUP BY then yields one row per product, holding its count of matching
                // reservations.
                sql += " AND P.ProductID IS NOT NULL AND ( (R.Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " AND R.DateDepart > @pDateArr AND R.DateArrival<=DATEADD(D,-1,@pDateDep)) OR (R.Is24Hours=" + DatabaseHandler.SQLBoolean(false) + " AND ( (R.DateArrival = R.DateDepart AND  R.DateArrival = @pDateArr AND R.DateDepart = @pDateDep AND (R.EndTime >= (CASE WHEN (@pHasTimes = " + DatabaseHandler.SQLBoolean(true) + ") THEN @pTimeArr ELSE (SELECT CASE WHEN (PT.ProductTypeType = " + (int)ProductTypes.Meeting + ") THEN V.CMSTimeArrive ELSE V.TimeArrive end AS timeArr FROM SdVenues V WITH (NOLOCK) WHERE V.VenueID = " + SdlCache.ActiveVenue.VenueID + ") end) AND R.StartTime <= (CASE WHEN (@pHasTimes = " + DatabaseHandler.SQLBoolean(true) + ") THEN @pTimeDepart ELSE (SELECT CASE WHEN (PT.ProductTypeType = " + (int)ProductTypes.Meeting + ") THEN V.CMSTimeDepart ELSE V.TimeDepart end AS timeArr FROM SdVenues V WHERE V.VenueID = " + SdlCache.ActiveVenue.VenueID + ") end))) OR (R.DateArrival = R.DateDepart AND R.DateArrival = @pDateArr AND R.DateArrival <> @pDateDep AND (R.EndTime > (CASE WHEN (@pHasTimes = " + DatabaseHandler.SQLBoolean(true) + ") THEN @pTimeArr ELSE (SELECT CASE WHEN (PT.ProductTypeType = " + (int)ProductTypes.Meeting + ") THEN V.CMSTimeArrive ELSE V.TimeArrive end AS timeArr FROM SdVenues V WITH (NOLOCK) WHERE V.VenueID = " + SdlCache.ActiveVenue.VenueID + ") end))) OR (R.DateArrival = R.DateDepart AND R.DateArrival = @pDateDep AND R.DateArrival <> @pDateArr AND (R.StartTime < (CASE WHEN (@pHasTimes = " + DatabaseHandler.SQLBoolean(true) + ") THEN @pTimeDepart ELSE (SELECT CASE WHEN (PT.ProductTypeType = " + (int)ProductTypes.Meeting + ") THEN V.CMSTimeDepart ELSE V.TimeDepart end AS timeArr FROM SdVenues V WITH (NOLOCK) WHERE V.VenueID = " + SdlCache.ActiveVenue.VenueID + ") end))) OR ((R.DateArrival < @pDateArr AND R.DateDepart > @pDateDep) OR (R.DateArrival > @pDateArr AND R.DateDepart < @pDateDep) OR (R.DateArrival <> R.DateDepart AND R.DateArrival = @pDateArr AND R.DateDepart = @pDateDep)) OR (R.DateArrival = @pDateArr AND R.DateArrival = @pDateDep AND R.DateDepart <> @pDateArr AND (R.StartTime < (CASE WHEN (@pHasTimes = " + DatabaseHandler.SQLBoolean(true) + ") THEN @pTimeDepart ELSE (SELECT CASE WHEN (PT.ProductTypeType = " + (int)ProductTypes.Meeting + ") THEN V.CMSTimeDepart ELSE V.TimeDepart end AS timeArr FROM SdVenues V WITH (NOLOCK) WHERE V.VenueID = " + SdlCache.ActiveVenue.VenueID + ") end))) OR (R.DateArrival <> @pDateArr AND R.DateArrival = @pDateDep AND R.DateDepart <> @pDateArr AND R.DateDepart <> @pDateDep AND (R.StartTime < (CASE WHEN (@pHasTimes = " + DatabaseHandler.SQLBoolean(true) + ") THEN @pTimeDepart ELSE (SELECT CASE WHEN (PT.ProductTypeType = " + (int)ProductTypes.Meeting + ") THEN V.CMSTimeDepart ELSE V.TimeDepart end AS timeArr FROM SdVenues V WITH (NOLOCK) WHERE V.VenueID = " + SdlCache.ActiveVenue.VenueID + ") end))) OR (R.DateArrival = @pDateArr AND R.DateArrival <> @pDateDep AND R.DateDepart <> @pDateArr AND R.DateDepart <> @pDateDep) OR (R.DateDepart = @pDateArr AND R.DateDepart = @pDateDep AND R.DateArrival <> @pDateArr AND R.DateArrival <> @pDateDep AND (R.EndTime > (CASE WHEN (@pHasTimes = " + DatabaseHandler.SQLBoolean(true) + ") THEN @pTimeArr ELSE (SELECT CASE WHEN (PT.ProductTypeType = " + (int)ProductTypes.Meeting + ") THEN V.CMSTimeArrive ELSE V.TimeArrive end AS timeArr FROM SdVenues V WITH (NOLOCK) WHERE V.VenueID = " + SdlCache.ActiveVenue.VenueID + ") end))) OR (R.DateDepart <> @pDateArr AND R.DateDepart = @pDateDep AND R.DateArrival <> @pDateArr AND R.DateArrival <> @pDateDep) OR (R.DateDepart = @pDateArr AND R.DateDepart <> @pDateDep AND R.DateArrival <> @pDateArr AND R.DateArrival <> @pDateDep AND (R.EndTime > (CASE WHEN (@pHasTimes = " + DatabaseHandler.SQLBoolean(true) + ") THEN @pTimeArr ELSE (SELECT CASE WHEN (PT.ProductTypeType = " + (int)ProductTypes.Meeting + ") THEN V.CMSTimeArrive ELSE V.TimeArrive end AS timeArr FROM SdVenues V WITH (NOLOCK) WHERE V.VenueID = " + SdlCache.ActiveVenue.VenueID + ") end)))))) GROUP BY P.ProductID, P.ProductTypeID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("DiningLIMSQL"))
                {
                    DB.CreateCommand(sql, null);
                    // Only the date part takes part in the equality tests above, so callers are
                    // expected to pass midnight-based dates. A time component would make the
                    // equality cases miss.
                    DB.AddParameter("@pDateArr", System.Data.DbType.DateTime, arrive, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@pDateDep", System.Data.DbType.DateTime, depart, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@pHasTimes", System.Data.DbType.Boolean, hasTimes, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@pTimeArr", System.Data.DbType.String, startTime, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@pTimeDepart", System.Data.DbType.String, endTime, System.Data.ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // This single list is created once and handed to every row's Rooms. The
                        // method never adds anything to it.
                        List<string> pRooms = new List<string>();

                        while (await SQLdta.ReadAsync())
                        {
                            AvailableProductType prod = new AvailableProductType();
                            prod.ProductID = new List<int>();
                            // Each entry carries exactly one product ID, because the query groups
                            // by product.
                            prod.ProductID.Add(await DB.SQLGetId(SQLdta, 0));

                            prod.ProductTypeID = await DB.SQLGetId(SQLdta, 1);
                            // Column 2 is COUNT(ReservationID), the number of overlapping
                            // reservations on that product.
                            prod.Count = SQLdta.GetInt32(2);
                            prod.Rooms = pRooms;
                            prod.Description = "";
                            tmpProducts.Add(prod);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the error first, then throws a new exception that names the date range and
                // keeps the original as its inner exception. ToShortDateString formats the dates
                // with the current culture.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
                throw new Exception("Could not count reservations for all the Products from " + arrive.ToShortDateString() + " to " + depart.ToShortDateString(), ex);
            }

            return tmpProducts;
        }
        #endregion Private Method

        /// <summary>
        /// A static method to get all product types that have open rooms in the selected date range.
        /// </summary>
        /// <param name="pVenueID">Venue ID</param>
        /// <param name="pStartDate">Arrive date</param>
        /// <param name="pEndDate">Depart date</param>
        /// <param name="pIs24Hours">Is the date range for a 24 hour based day</param>
        /// <returns>A list of products that are available</returns>
        public static async Task<List<AvailableProductType>> GetAvailWizardProductTypes(int pVenueID, DateTime pStartDate, DateTime pEndDate, bool pIs24Hours)
        {
            // One entry per sleeping-room product type that has at least one free product, in
            // ProductTypeID order.
            List<AvailableProductType> productTypes = new List<AvailableProductType>();
            // This is the accumulator for the current product type. A ProductTypeID of -1 marks it
            // as empty, so the first row never triggers a flush.
            AvailableProductType prodType = new AvailableProductType();

            try
            {
                prodType.ProductID = new List<int>();
                prodType.Count = 0;
                prodType.Rooms = new List<string>();
                prodType.Description = "";
                prodType.Name = "";
                prodType.ProductTypeID = -1;

                // The INNER JOIN keeps only active sleeping-room types of this venue whose
                // Is24Hours flag matches the search. Each row also carries the product name and
                // the type's description and name.
                string sql = @"SELECT P.ProductID, P.ProductTypeID, P.Name, PT.Description, PT.Name
                                FROM SdlProducts P WITH (NOLOCK)" +
                                string.Format(@" INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID=P.ProductTypeID AND PT.ProductTypeType={0} AND PT.VenueID=@VenueID AND PT.Is24Hours=@Is24Hours AND PT.IsActive={1}", (int)ProductTypes.SleepingRoom, DatabaseHandler.SQLBoolean(true)) +
                                @" WHERE P.VenueID = @VenueID AND P.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                                @" AND P.IsHidden = " + DatabaseHandler.SQLBoolean(false) +
                                @" AND P.ProductID NOT IN (
                                SELECT SdReservations.ProductID FROM SdReservations WITH (NOLOCK) 
                                WHERE SdReservations.DateDepart > @DateDepart 
                                AND SdReservations.DateArrival <= @DateArrival 
                                AND SdReservations.VenueID = @VenueID 
                                AND SdReservations.Is24Hours=@Is24Hours
                                AND SdReservations.TempStorage = " + DatabaseHandler.SQLBoolean(false) +
                                @" AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) +
                                @" AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                                @" AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) +
                                ")";
                // Repeats the type filter as an IN subquery. It has the same conditions as the
                // join.
                sql += string.Format(@" AND P.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) 
                                WHERE SdlProductTypes.ProductTypeType = {0} 
                                AND SdlProductTypes.VenueID = @VenueID 
                                AND SdlProductTypes.Is24Hours=@Is24Hours
                                AND SdlProductTypes.IsActive = {1})", (int)ProductTypes.SleepingRoom, DatabaseHandler.SQLBoolean(true));
                // The grouping loop below merges only consecutive rows, so ordering by
                // ProductTypeID is what gathers each type into a single entry.
                sql += " ORDER BY P.ProductTypeID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("DiningLIMSQL"))
                {
                    DB.CreateCommand(sql, null);
                    // Overlap by nights works like this. For a stay from day 10 to day 13,
                    // @DateDepart is 10 and @DateArrival is 12. A reservation for days 12 to 14
                    // blocks the product (14 > 10 and 12 <= 12). One ending on day 10 does not (10
                    // > 10 is false), so a checkout day can be a new arrival day.
                    DB.AddParameter("@DateDepart", System.Data.DbType.DateTime, pStartDate.Date, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@DateArrival", System.Data.DbType.DateTime, pEndDate.AddDays(-1).Date, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@VenueID", System.Data.DbType.Int32, pVenueID, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@Is24Hours", System.Data.DbType.Boolean, pIs24Hours, System.Data.ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int prodID = await DB.SQLGetId(SQLdta, 0);
                            int typeID = await DB.SQLGetId(SQLdta, 1);
                            string roomNames = await DB.SQLGetString(SQLdta, 2);
                            string prodTypeDescr = await DB.SQLGetString(SQLdta, 3);
                            string prodTypeName = await DB.SQLGetString(SQLdta, 4);

                            // A change of type ID closes the current group. For example, rows with
                            // types 3, 3, 5 produce one entry for type 3 with Count 2 and two
                            // product IDs, then one entry for type 5.
                            if (prodType.ProductTypeID > 0 && prodType.ProductTypeID != typeID)
                            {
                                // Adds the finished group, then resets the accumulator fields so
                                // the next type starts fresh.
                                productTypes.Add(prodType);
                                prodType.ProductID = new List<int>();
                                prodType.Count = 0;
                                prodType.Rooms = new List<string>();
                                prodType.Description = "";
                                prodType.Name = "";
                                prodType.ProductTypeID = -1;
                            }

                            prodType.ProductID.Add(prodID);
                            prodType.Count++;
                            prodType.Rooms.Add(roomNames);
                            // The description and name come from the type join, so they are the
                            // same on every row of one group.
                            prodType.Description = prodTypeDescr;
                            prodType.Name = prodTypeName;
                            prodType.ProductTypeID = typeID;
                        }

                        // Adds the last group, which has no following row to trigger its flush.
                        // When the query returns no rows, ProductTypeID is still -1 and the result
                        // is empty.
                        if (prodType.ProductTypeID > 0)
                        {
                            productTypes.Add(prodType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
                // The message is the same one used by the other availability searches, so the
                // logged inner exception is what tells them apart.
                throw new Exception("Could not count product types", ex);
            }

            return productTypes;
        }

        /// <summary>
        /// A static method to get the rooms that are available in two ways depending on if the search is 24 hour based or not.
        /// </summary>
        /// <param name="pVenueID">Venue ID</param>
        /// <param name="pStartDate">Arrive date</param>
        /// <param name="pEndDate">Depart date</param>
        /// <param name="pIs24Hours">Is the search 24 hour based or not</param>
        /// <returns>A complete list of rooms that are free in the search interval</returns>
        public static async Task<List<AllAvailableWizardRooms>> GetAvailableWizardRooms(int pVenueID, DateTime pStartDate, DateTime pEndDate, bool pIs24Hours)
        {
            // Holds one entry per run of consecutive rows that share a value in column 0, which is
            // ProductID. The sort order is ProductTypeID.
            List<AllAvailableWizardRooms> allRooms = new List<AllAvailableWizardRooms>();
            // This is the accumulator. A ProductID of -1 means nothing has been collected yet.
            AllAvailableWizardRooms rooms = new AllAvailableWizardRooms();
            try
            {
                rooms.Count = 0;
                rooms.Rooms = "";
                rooms.Description = "";
                rooms.ProductID = -1;
                rooms.ProductTypeID = -1;
                rooms.Is24Hour = true;

                // Chooses how a reservation blocks a product. In 24-hour mode it is night overlap,
                // as in the other searches. Otherwise only same-day reservations on the start date
                // count, and they must have parseable times that overlap the requested window. For
                // example, a search from 10:00 to 12:00 is blocked by a reservation from 11:30 to
                // 13:00, but not by one from 12:00 to 13:00, because 12:00 > 12:00 is false. The
                // ISDATE checks skip rows whose StartTime or EndTime will not form a valid time
                // before CONVERT runs.
                string sqlReservations = pIs24Hours ?
                    "WHERE DateDepart > @DateDepart AND DateArrival <= @DateArrival" +
                    " AND VenueID = " + pVenueID +
                    " AND SdReservations.Is24Hours = " + DatabaseHandler.SQLBoolean(pIs24Hours) +
                    " AND TempStorage = " + DatabaseHandler.SQLBoolean(false) +
                    " AND NoShow = " + DatabaseHandler.SQLBoolean(false) +
                    " AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                    " AND IsConference = " + DatabaseHandler.SQLBoolean(false) + ") " :
                    "WHERE DateDepart = @DateDepart AND DateArrival = @DateDepart" +
                    " AND VenueID = " + pVenueID +
                    " AND SdReservations.Is24Hours = " + DatabaseHandler.SQLBoolean(pIs24Hours) +
                    " AND TempStorage = " + DatabaseHandler.SQLBoolean(false) +
                    " AND NoShow = " + DatabaseHandler.SQLBoolean(false) +
                    " AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                    " AND IsConference = " + DatabaseHandler.SQLBoolean(false) +
                    " AND ISDATE('1900-01-01 ' + StartTime + ':00') = 1 " +
                    " AND ISDATE('1900-01-01 ' + EndTime + ':00') = 1 " +
                    " AND CONVERT(TIME, @StartTime) < CONVERT(TIME, EndTime + ':00') " +
                    " AND CONVERT(TIME, @EndTime) > CONVERT(TIME, StartTime + ':00')" +
                    ")";

                // The fifth column looks up the product type's Is24Hours flag for each product.
                // The final IN restricts products to active sleeping-room types of this venue with
                // the requested 24-hour flag.
                string sql = "SELECT ProductID,Name,Description,ProductTypeID,(SELECT PT.Is24Hours FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID=SdlProducts.ProductTypeID) FROM SdlProducts WITH (NOLOCK) " +
                             "WHERE VenueID = " + pVenueID +
                             " AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                             " AND IsHidden = " + DatabaseHandler.SQLBoolean(false) +
                             " AND ProductID NOT IN " +
                             "(SELECT ProductID FROM SdReservations WITH (NOLOCK) " +
                             sqlReservations +
                             " AND ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes " +
                             "WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType = " +
                             (int)ProductTypes.SleepingRoom +
                             " AND VenueID = " + pVenueID +
                             " AND Is24Hours=" + DatabaseHandler.SQLBoolean(pIs24Hours) +
                             " AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                             ") ORDER BY ProductTypeID";


                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("DiningLIMSQL"))
                {
                    DB.CreateCommand(sql, null);
                    DB.AddParameter("@DateDepart", System.Data.DbType.DateTime, pStartDate.Date, System.Data.ParameterDirection.Input);
                    // In the non-24-hour branch only @DateDepart, which is the start date, is
                    // referenced. In the 24-hour branch both dates form the night range.
                    DB.AddParameter("@DateArrival", System.Data.DbType.DateTime, pEndDate.AddDays(-1).Date, System.Data.ParameterDirection.Input);

                    // The time parameters are added only when the query text refers to them, which
                    // is the same-day branch.
                    if (!pIs24Hours)
                    {
                        // Formats the time in 24-hour form to match the "HH:mm" strings stored in
                        // StartTime and EndTime. For example, 09:05 stays "09:05".
                        string startTime = pStartDate.ToString("HH:mm");
                        string endTime = pEndDate.ToString("HH:mm");

                        DB.AddParameter("@StartTime", System.Data.DbType.String, startTime, System.Data.ParameterDirection.Input);
                        DB.AddParameter("@EndTime", System.Data.DbType.String, endTime, System.Data.ParameterDirection.Input);
                    }

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int typeID = await DB.SQLGetId(SQLdta, 0);

                            // Check on change
                            if (rooms.ProductID > 0 && rooms.ProductID != typeID)
                            {
                                // Stores the finished entry, then resets every field to its
                                // starting value before the current row is accumulated.
                                allRooms.Add(rooms);
                                rooms.Count = 0;
                                rooms.Rooms = "";
                                rooms.Description = "";
                                rooms.ProductID = -1;
                                rooms.ProductTypeID = -1;
                                rooms.Is24Hour = true;
                            }

                            rooms.Count++;
                            // Room names are appended directly onto the existing Rooms string,
                            // with no separator added.
                            rooms.Rooms = rooms.Rooms + await DB.SQLGetString(SQLdta, 1);
                            rooms.Description = await DB.SQLGetString(SQLdta, 2);
                            // ProductID > 0 is what marks the accumulator as filled, for both the
                            // change check and the final add.
                            rooms.ProductID = typeID;
                            rooms.ProductTypeID = await DB.SQLGetId(SQLdta, 3);
                            // Records whether the product's type is 24-hour based, read from the
                            // subquery column.
                            rooms.Is24Hour = await DB.SQLGetBoolean(SQLdta, 4);
                        }
                        // Add last
                        if (rooms.ProductID > 0)
                        {
                            // Adds the last group. It is skipped when no rows came back.
                            allRooms.Add(rooms);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
                throw new Exception("Could not count product types", ex);
            }

            return allRooms;
        }

        /// <summary>
        /// Search the database for 24 hour based sleeping room products that are available in a specified time period, grouped by product type.
        /// </summary>
        /// <param name="pVenueID">Venue ID</param>
        /// <param name="pStartDate">Select startdate</param>
        /// <param name="pEndDate">Select enddate</param>
        /// <param name="pOrderBy">Order by (optional)</param>
        /// <returns>Returns a new list of AvailableProductType</returns>
        public static async Task<List<AvailableProductType>> GetAvailProductTypes(int pVenueID, DateTime pStartDate, DateTime pEndDate, string pOrderBy = "Description")
        {
            // Holds one entry per run of consecutive rows with the same ProductTypeID, in the
            // order that pOrderBy produces.
            List<AvailableProductType> productTypes = new List<AvailableProductType>();
            AvailableProductType prodType = new AvailableProductType();
            try
            {
                prodType.ProductID = new List<int>();
                prodType.Count = 0;
                prodType.Rooms = new List<string>();
                prodType.Description = "";
                prodType.ProductTypeID = -1;

                // pOrderBy is pasted directly into the ORDER BY clause. Anything that is blank, or
                // that contains a character other than letters, digits, underscore, comma or
                // space, falls back to "Description". For example, "Name, Description" passes, but
                // "Name;" is replaced.
                if (string.IsNullOrWhiteSpace(pOrderBy) || !Regex.IsMatch(pOrderBy, @"^[A-Za-z0-9_, ]+$"))
                {
                    pOrderBy = "Description";
                }

                // Unlike the wizard searches, this query is fixed to 24-hour sleeping-room types
                // and 24-hour reservations. It also reads the product's own Description column
                // rather than a type description.
                string sql = "SELECT ProductID,ProductTypeID,Name,Description FROM SdlProducts WITH (NOLOCK) WHERE " +
                             "VenueID = " + pVenueID + " AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                             " AND IsHidden = " + DatabaseHandler.SQLBoolean(false) +
                             " AND ProductID NOT IN " +
                             "(SELECT ProductID FROM SdReservations WITH (NOLOCK) " +
                             "WHERE DateDepart > @DateDepart " +
                             "AND DateArrival <= @DateArrival" +
                             " AND VenueID = " + pVenueID +
                             " AND SdReservations.Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
                             " AND TempStorage = " + DatabaseHandler.SQLBoolean(false) +
                             " AND NoShow = " + DatabaseHandler.SQLBoolean(false) +
                             " AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                             " AND IsConference = " + DatabaseHandler.SQLBoolean(false) + ") " +
                             "AND ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) " +
                             "WHERE SdlProductTypes.ProductTypeType = " + (int)ProductTypes.SleepingRoom +
                             " AND VenueID = " + pVenueID +
                             " AND Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
                             " AND IsActive = " + DatabaseHandler.SQLBoolean(true) + ") ORDER BY " + pOrderBy;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("DiningLIMSQL"))
                {

                    DB.CreateCommand(sql, null);
                    // Uses the same night-overlap rule as the wizard searches. The start date is
                    // the first blocked night and the end date minus one day is the last.
                    DB.AddParameter("@DateDepart", System.Data.DbType.DateTime, pStartDate.Date, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@DateArrival", System.Data.DbType.DateTime, pEndDate.AddDays(-1).Date, System.Data.ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {

                            int prodID = await DB.SQLGetId(SQLdta, 0);
                            int typeID = await DB.SQLGetId(SQLdta, 1);
                            string roomName = await DB.SQLGetString(SQLdta, 2);

                            // Check on change
                            if (prodType.ProductTypeID > 0 && prodType.ProductTypeID != typeID)
                            {
                                // Grouping merges only adjacent rows. If the chosen ordering does
                                // not keep a type's products together, that type shows up as more
                                // than one entry.
                                productTypes.Add(prodType);
                                prodType.ProductID = new List<int>();
                                prodType.Count = 0;
                                prodType.Rooms = new List<string>();
                                prodType.Description = "";
                                prodType.ProductTypeID = -1;
                            }

                            prodType.ProductID.Add(prodID);
                            prodType.Count++;
                            prodType.Rooms.Add(roomName);

                            // The description stored for a group is the one read from the last row
                            // merged into it.
                            string prodDescr = await DB.SQLGetString(SQLdta, 3);
                            prodType.Description = prodDescr;
                            prodType.ProductTypeID = typeID;
                        }
                        // Add last
                        if (prodType.ProductTypeID > 0)
                        {
                            // Adds the group still open when the reader ends. It is skipped when
                            // no product matched.
                            productTypes.Add(prodType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
                throw new Exception("Could not count product types", ex);
            }

            return productTypes;
        }

        /// <summary>
        /// Load all Void reasons
        /// </summary>
        public static async Task<List<string>> LoadAllVoidReasons()
        {
            // Returns the reasons in whatever order the database gives them, because the query has
            // no ORDER BY. An empty table gives an empty list.
            List<string> reasons = new List<string>();

            try
            {
                string sql = @"SELECT POSVoidReason FROM SdlPOSVoidReasons WITH (NOLOCK)";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("DiningLIMSQL"))
                {
                    DB.CreateCommand(sql, null);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            reasons.Add(await DB.SQLGetString(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
                // The log call above reads SdlCache.ActiveVenue, even though this query does not
                // depend on a venue.
                throw new Exception("Could not load void reasons", ex);
            }

            return reasons;
        }

        /// <summary>
        /// Get the actual environment used by the database/application.
        /// </summary>
        /// <returns>The Environment enumeration value matching the database/application.</returns>
        public static Environment GetEnvironment()
        {
            // The value must not be null, because Contains is called on it and this method has no
            // try block.
            string server = SdlCache.Interfaces.CRSAddress;

            // The checks run in order, the first match wins, and the match is case-sensitive. For
            // example, an address containing both "beta" and "demo" returns Demo, and "Localhost"
            // matches none of the checks.
            if (server.Contains("localhost"))
            {
                return Environment.Local;
            }
            else if (server.Contains("demo"))
            {
                return Environment.Demo;
            }
            else if (server.Contains("debug"))
            {
                return Environment.Development;
            }
            else if (server.Contains("beta"))
            {
                return Environment.Beta;
            }
            else
            {
                // Any address that contains none of the markers is treated as Production.
                return Environment.Production;
            }
        }
    }
}
