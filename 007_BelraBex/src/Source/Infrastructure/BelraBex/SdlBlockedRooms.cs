/*
 * Handles out-of-service room blocks, which are stored as ordinary reservations with status 5 that
 * belong to a placeholder contact named "Blocked" "Out of Service". GetBlockableRooms lists
 * candidate products from the cache and flags the ones already booked. LoadBlockedRoomReservations
 * queries the existing blocks that overlap a period. BlockRooms, ChangeDates and
 * RemoveBlockedRooms create, move and deactivate blocks through SdhReservation and record each
 * change in the activity log. Before saving, creating and moving both run checkAvail, which counts
 * clashing reservations through SdlVenueInfo.CountReservationsOnProduct while leaving out the
 * reservation's own ID.
 */
namespace BelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Data;
    using System.Data.Common;

    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;

    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Enums;

    using Logging;

    public class BlockedRoomsClass
    {
        // 12/07/01 - 07:10:31 - GetBlockableRooms
        /// <summary>
        /// Get all the rooms that are blockable
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <returns></returns>
        public static async Task<List<BlockableRoom>> GetBlockableRooms(
            DateTime pStartDate, DateTime pEndDate,
            ShAppTypes pCurrentApp, int pVenueID)
        {
            // The venue's default arrival and departure times are the starting values. Only the
            // conference branch replaces them, taking the times of day from the requested start
            // and end.
            string timeArrive = SdlCache.ActiveVenue.TimeArrive;
            string timeDepart = SdlCache.ActiveVenue.TimeDepart;
            List<SdhProductModel> vProds;
            // Conferences list active, visible conference products for pVenueID only. Reception
            // lists active, visible accommodation products that are 24-hour, with no venue filter.
            // Any other app lists every cached product.
            if (pCurrentApp == ShAppTypes.Conferences)
            {
                timeArrive = pStartDate.ToString("HH:mm");
                timeDepart = pEndDate.ToString("HH:mm");
                vProds = SdlCache.Products.Where(
                                      P => SdhProduct.IsTypeConference( P.ProductTypeID )
                                            && P.VenueID == pVenueID
                                            && P.IsActive == true
                                            && P.IsHidden == false).ToList();
            }
            else if (pCurrentApp == ShAppTypes.Reception)
            {
                timeArrive = SdlCache.ActiveVenue.TimeArrive;
                timeDepart = SdlCache.ActiveVenue.TimeDepart;
                vProds = SdlCache.Products.Where(
                                      P => SdhProduct.IsTypeAccommodation(P.ProductTypeID)
                                            && SdhProduct.Is24Hours(P.ProductID)
                                            && P.IsActive == true
                                            && P.IsHidden == false).ToList();
            }
            else
            {
                vProds = SdlCache.Products.ToList();
            }

            List<BlockableRoom> blockable = new List<BlockableRoom>();
            foreach (var P in vProds)
            {

                BlockableRoom B = new BlockableRoom();
                B.ProductID = P.ProductID;
                B.ProductTypeID = P.ProductTypeID;
                B.Name = P.Name;
                B.Description = P.Description;
                // One count query runs per product, one after another. The -1 sits in the argument
                // that checkAvail fills with the reservation's own ID, so no reservation is left
                // out of the count here.
                int count = await SdlVenueInfo.CountReservationsOnProduct(pStartDate, pEndDate,
                                                                   timeArrive, timeDepart,
                                                                           P.ProductID, -1);
                B.HasReservation =  count > 0 ;
                blockable.Add(B);
            }
            return blockable;
        }


        // 12/07/01 - 07:10:31 - GetBlockedRooms
        /// <summary>
        /// Get all the rooms that are blocked
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <returns></returns>
        public static async Task<List<BlockedReservation>> GetBlockedRooms(
            DateTime pStartDate, DateTime pEndDate,
            ShAppTypes pCurrentApp, int pVenueID)
        {
            // This simply delegates to LoadBlockedRoomReservations; pVenueID is not passed on.
            return await LoadBlockedRoomReservations( pStartDate, pEndDate, pCurrentApp );
        }

        // 12/01/08 - 07:14:37 - LoadBlockedRoomReservations
        /// <summary>
        /// Queries the blocked room reservations.
        /// </summary>
        /// <param name="pFromDate">From Date.</param>
        /// <param name="pToDate">To Date.</param>
        /// <returns>Returns an array of Reservations.</returns>   
        public static async Task<List<BlockedReservation>> LoadBlockedRoomReservations(
            DateTime pFromDate, DateTime pToDate,
            ShAppTypes pCurrentApp)
        {
            List<BlockedReservation> blockRoomArray = new List<BlockedReservation>();

            try
            {
                // A reservation is selected when its start is before @DateArrivalTo and its end is
                // after @DateArrivalFrom, with the time string appended to the date when one is
                // present. For a range of 10:00–12:00, a block from 11:00 to 13:00 is included,
                // but a block from 12:00 to 14:00 is not, because 12:00 is not before 12:00.
                // Status 5 is the value BlockRooms saves. ProductTypeType is 2 for conferences and
                // 0 for any other app.
                string SQLstr = "SELECT R.ProductID,R.ReservationID,R.DateArrival,R.DateDepart,R.StartTime,R.EndTime,"
                    + "R.Remarks,R.ChannelID,A.Name,PT.ProductTypeID "
                    + "FROM SdReservations R WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON R.ProductID = P.ProductID"
                        + "\tINNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID"
                        + " LEFT JOIN SdAccounts A WITH (NOLOCK) ON R.Other_AccountID = A.AccountID"
                    + " WHERE (   CONVERT(DATETIME,     CASE WHEN R.StartTime IS NULL "
                                    + "         THEN R.DateArrival "
                                    + "         ELSE R.DateArrival + ' ' + R.StartTime END   ) < @DateArrivalTo AND" 
                                    + "   CONVERT(DATETIME,     CASE WHEN R.EndTime IS NULL "
                                    + "         THEN R.DateDepart "
                                    + "         ELSE R.DateDepart + ' ' + R.EndTime END   ) > @DateArrivalFrom )"
                    + " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true)
                    + " AND R.ReservationStatusID = " + (5).ToString()
                    + " AND PT.ProductTypeType=" + (pCurrentApp == ShAppTypes.Conferences ? "2" : "0");
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@DateArrivalFrom", DbType.DateTime, pFromDate, ParameterDirection.Input);
                    DB.AddParameter("@DateArrivalTo", DbType.DateTime, pToDate, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            BlockedReservation blockRoom = new BlockedReservation();
                            int prodID = await DB.SQLGetId( SQLdta, 0);
                            blockRoom.ProductID = prodID;
                            int resID = await DB.SQLGetId(SQLdta, 1);
                            blockRoom.ReservationID = resID;
                            // The name and description come from the cached product data, not from
                            // the query.
                            blockRoom.Name = SdhProduct.GetProductName(blockRoom.ProductID);
                            blockRoom.Description = SdhProduct.GetProductDescription(blockRoom.ProductID);
                            blockRoom.DateArrival = SQLdta.GetDateTime(2);
                            blockRoom.DateDeparture = SQLdta.GetDateTime(3);
                            // When a start-time string exists, it is parsed and only its hour,
                            // minute and second are placed onto the arrival date. For example, 5
                            // June with "09:30" gives 5 June 09:30:00. The departure date is
                            // handled the same way below.
                            if (!await SQLdta.IsDBNullAsync(4))
                            {
                                blockRoom.DateArrival = new DateTime(blockRoom.DateArrival.Year
                                                                , blockRoom.DateArrival.Month
                                                                , blockRoom.DateArrival.Day
                                                                , Convert.ToDateTime(SQLdta.GetString(4)).Hour
                                                                , Convert.ToDateTime(SQLdta.GetString(4)).Minute
                                                                , Convert.ToDateTime(SQLdta.GetString(4)).Second);
                            }
                            if (!await SQLdta.IsDBNullAsync(5))
                            {
                                blockRoom.DateDeparture = new DateTime(blockRoom.DateDeparture.Year
                                                                , blockRoom.DateDeparture.Month
                                                                , blockRoom.DateDeparture.Day
                                                                , Convert.ToDateTime(SQLdta.GetString(5)).Hour
                                                                , Convert.ToDateTime(SQLdta.GetString(5)).Minute
                                                                , Convert.ToDateTime(SQLdta.GetString(5)).Second);
                            }
                            string remarks = await DB.SQLGetString(SQLdta, 6);
                            blockRoom.Remarks = remarks;
                            resID = await DB.SQLGetId(SQLdta, 7);
                            blockRoom.ChannelID = resID;
                            remarks = await DB.SQLGetString(SQLdta, 8);
                            blockRoom.BookedByAccountName = remarks;
                            resID = await DB.SQLGetId(SQLdta, 9);
                            blockRoom.ProductTypeID = resID;
                            blockRoomArray.Add(blockRoom);
                            blockRoom = new BlockedReservation();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are wrapped and rethrown without being logged here.
                throw new Exception("Error checking blocked room", ex);
            }
            return blockRoomArray;
        }

        // 11/11/98 - 10:15:06 - AddBlockedRoom
        /// <summary>
        /// Block the room out
        /// </summary>
        /// <param name="pBlockedRooms"></param>
        /// <param name="pCurrentApp"></param>
        /// <param name="pActiveUserID"></param>
        public static async Task<bool> BlockRooms(List<BlockedReservation> pBlockedRooms, ShAppTypes pCurrentApp, int pActiveUserID)
        {
            // This finds or creates the placeholder contact. When it yields no positive ID,
            // nothing is blocked and the method still returns true.
            int contactID = await GetBlockedRoomContactID(pActiveUserID);
            if (contactID > 0)
            {
                foreach (var R in pBlockedRooms)
                {
                    // Each block is a new reservation for the active venue. It is tied to the
                    // placeholder contact and given status 5 and reservation type 1.
                    SdhReservationModel res = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                    await SdhReservation.AddContact(res, contactID);
                    res.ProductID = R.ProductID;
                    res.ReservationStatusID = 5;
                    res.ResTypeID = 1;
                    res.DateArrival = R.DateArrival;
                    res.DateDeparture = R.DateDeparture;
                    res.Remarks = R.Remarks;
                    if (pCurrentApp == ShAppTypes.Conferences)
                    {
                        res.IsConfRoom = true;
                    }
                    // Start and end times are set only for products that are not 24-hour.
                    // Conferences use the times of day from each block's own dates, and other apps
                    // use the venue defaults.
                    if (!SdhProduct.Is24Hours(res.ProductID))
                    {
                        if (pCurrentApp == ShAppTypes.Conferences)
                        {
                            res.StartTime = R.DateArrival.ToString("HH:mm");
                            res.EndTime = R.DateDeparture.ToString("HH:mm");
                        }
                        else
                        {
                            res.StartTime = SdlCache.ActiveVenue.TimeArrive;
                            res.EndTime = SdlCache.ActiveVenue.TimeDepart;
                        }
                    }
                    // The first block that clashes with an existing reservation makes the method
                    // return false at once. Blocks earlier in the list are already saved and stay
                    // saved, because no transaction spans the loop.
                    bool valid = await checkAvail(res);
                    if (valid)
                    {
                        // When a save reports Saved as false, nothing is logged for that block and
                        // the loop moves on to the next one.
                        res = await SdhReservation.Save(res, pActiveUserID);
                        if (res.Saved)
                        {
                            if (pCurrentApp == ShAppTypes.Conferences)
                            {
                                // ReservationID is only known after the first save, so conference
                                // blocks are saved a second time with ConfResID pointing to
                                // themselves. The activity is logged only when this second save
                                // succeeds.
                                res.ConfResID = res.ReservationID;
                                res = await SdhReservation.Save(res, pActiveUserID);
                                if (res.Saved)
                                {
                                    await SdlActivityLog.AddActivity("User made room " + SdhProduct.GetProductName(res.ProductID)
                                                        + " Out of Service for  Start Date:" + res.DateArrival.ToShortDateString()
                                                        + " to End Date:" + res.DateDeparture.ToShortDateString(), ActivityCategory.Reservation, -1, pActiveUserID);

                                }
                            }
                            else
                            {
                                await SdlActivityLog.AddActivity("User made room " + SdhProduct.GetProductName(res.ProductID)
                                                        + " Out of Service for  Start Date:" + res.DateArrival.ToShortDateString()
                                                        + " to End Date:" + res.DateDeparture.ToShortDateString(), ActivityCategory.Reservation, -1, pActiveUserID);

                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// This moves every listed block to the same new period. Blocks that cannot be loaded are
        /// skipped.
        /// </summary>
        public static async Task<bool> ChangeDates(List<BlockedReservation> pBlockedRooms, DateTime pFromDate, DateTime pToDate,
                                                                int pActiveUserID, bool pCheckTimes)
        {
            foreach (var B in pBlockedRooms)
            {
                var res = await SdhReservation.Load(B.ReservationID);
                if (res != null)
                {
                    // A block is left alone when its dates already match. When pCheckTimes is set,
                    // its "HH:mm" start and end times must match as well.
                    if (res.DateArrival.Date == pFromDate.Date
                            && res.DateDeparture.Date == pToDate.Date
                            && (!pCheckTimes
                                || (res.StartTime == pFromDate.ToString("HH:mm")
                                    && res.EndTime == pToDate.ToString("HH:mm"))))
                    {
                        //nothing to update so skip it.
                    }
                    else
                    {
                        // The dates and the times both come from the new range. For example,
                        // moving to 5 June 09:00 through 7 June 17:00 gives StartTime "09:00" and
                        // EndTime "17:00".
                        res.DateArrival = pFromDate;
                        res.DateDeparture = pToDate;
                        res.StartTime = pFromDate.ToString("HH:mm");
                        res.EndTime = pToDate.ToString("HH:mm");
                        // The availability check leaves out this reservation's own ID, so the
                        // block does not count as clashing with itself.
                        bool valid = await checkAvail(res);
                        if (valid)
                        {
                            if ((await SdhReservation.Save(res, pActiveUserID)).Saved)
                            {
                                await SdlActivityLog.AddActivity("User changed Out of Service dates for room "
                                                    + SdhProduct.GetProductName(res.ProductID)
                                                    + " for Start Date: " + res.DateArrival.ToShortDateString()
                                                    + " to End Date: " + res.DateDeparture.ToShortDateString(), ActivityCategory.Reservation
                                                                    , -1, pActiveUserID);
                            }
                        }
                        else
                        {
                            // The method stops at the first clash and returns false. Blocks moved
                            // earlier in the list keep their new dates.
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This removes blocks by setting IsActive to false and saving them, rather than deleting
        /// rows. An empty list returns true without opening a connection.
        /// </summary>
        public static async Task<bool> RemoveBlockedRooms(List<BlockedReservation> pBlockedRooms, int pActiveUserID)
        {
            if (pBlockedRooms.Count > 0)
            {
                // One handler is shared by each Load, Save and activity-log call in the loop, so
                // they all run on a single connection, without a transaction.
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    foreach (var B in pBlockedRooms)
                    {
                        var res = await SdhReservation.Load(B.ReservationID, DB);
                        res.IsActive = false;
                        res = await SdhReservation.Save(res, pActiveUserID, DB);
                        await SdlActivityLog.AddActivity("User removed an Out of Service room "
                                            + SdhProduct.GetProductName(res.ProductID) + " for Start Date: "
                                            + res.DateArrival.ToShortDateString() + " to End Date: "
                                            + res.DateDeparture.ToShortDateString(),
                                                ActivityCategory.Reservation, -1, pActiveUserID, DB);
                    }
                }
            }
            // The method returns true whatever each save reports.
            return true;
        }
        /// <summary>
        /// This looks up the active individual contact with the placeholder name. When none is
        /// found, it saves a new one with the venue's default title, so later calls can find and
        /// reuse it.
        /// </summary>
        public static async Task<int> GetBlockedRoomContactID(int pActiveUserID)
        {
            int contID = -1;
            string SQLstr = "SELECT ContactID FROM "+ SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE Firstname='Blocked' AND "
                                    + " Lastname='Out of Service' AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND "
                                    + " ContactTypeID=" + ((int)ContactType.ContactIndividual).ToString();
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(SQLstr);
                // ExecuteScalar returns the first column of the first row, so if several
                // placeholder contacts match, only one ID is used.
                object result = await DB.ExecuteScalar();
                if ((result != null) && (result != System.DBNull.Value))
                {
                    // The direct cast requires the ContactID column to come back as a 32-bit
                    // integer.
                    contID = (Int32)result;
                }
            }
            if (contID <= 0)
            {
                SdlContactModel con = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                con.TitleID = SdlCache.ActiveVenue.DefaultTitleID;
                con.Firstname = "Blocked";
                con.Lastname = "Out of Service";
                con = await SdlContact.Save(con, pActiveUserID);
                return con.ContactID;
            }
            return contID;
        }
        /// <summary>
        /// This returns true only when no other reservation on the product overlaps the period. The
        /// check runs against the venue's default arrival and departure times and leaves out the
        /// reservation's own ID.
        /// </summary>
        private static async Task<bool> checkAvail(SdhReservationModel pRes)
        {
            // Check current reservations to make sure there is no double booking.
            int count = await SdlVenueInfo.CountReservationsOnProduct(pRes.DateArrival, pRes.DateDeparture,
                                                                                SdlCache.ActiveVenue.TimeArrive, SdlCache.ActiveVenue.TimeDepart,
                                                                            pRes.ProductID, pRes.ReservationID);
            return count <= 0;
        }


    }
}
