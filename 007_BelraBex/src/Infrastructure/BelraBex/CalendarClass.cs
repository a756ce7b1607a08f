/*
 * Builds calendar data for reservations, conference bookings, rooms, waitlists, availability and
 * displayed rates. The reservation, waitlist and availability loaders each open one database
 * handler, run a parameterised SQL query over a date window and map reader columns by ordinal.
 * They fill names, colours and room details from the in-memory GarletorCache lists. Room, room
 * type and status lists come from the cache alone. Rate display loads month rates for each
 * configured rate ID, appends the next month when the week crosses into it, then merges package
 * add-on values into their base product-type values.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Holds only static members. Many of them read shared state from GarletorCache (active venue,
    /// products, product types, statuses), so their results depend on that cache being loaded
    /// first.
    /// </summary>
    public class CalendarClass
    {
        /// <summary>
        /// Returns conference-room bookings that overlap a window starting at pDate, with the
        /// window's length set by pView. pConfTypeID and pLocationID narrow the result only when
        /// positive, and they are applied in code after each row is mapped, not in the SQL.
        /// </summary>
        public static async Task<List<ConferenceCalenderReservation>> GetConfDayCalReservations(DateTime pDate, int pConfTypeID, int pLocationID, int pView)
        {
            ConferenceCalenderReservation lConfCalenderReservation;
            DateTime lEndDate = new DateTime();
            // View 0 adds one month, 1 adds seven days and 2 keeps the same day; any other value
            // leaves lEndDate at the default DateTime. Example: a weekly view from the 10th ends
            // on the 17th.
            switch (pView)
            {
                case 0:               //Monthly view
                    lEndDate = pDate.AddMonths(1);
                    break;
                case 1:               //Weekly View
                    lEndDate = pDate.AddDays(7);
                    break;
                case 2:               //Daily View
                    lEndDate = pDate;
                    break;
            }

            List<ConferenceCalenderReservation> lConfReservations = new List<ConferenceCalenderReservation>();
            try
            {
                // The overlap test is inclusive at both ends, so a booking departing on pDate or
                // arriving on the end date is returned. Only active rows with a conference
                // reservation ID, IsConfRoom true and IsConference false are read. The contacts
                // table name is resolved through the shared-table lookup.
                string sql = "SELECT ReservationID,StartTime,EndTime,DateArrival,DateDepart,ReservationStatusID,Adults,ProductID,Conf_ReservationID,Lastname,Remarks,GroupName,ColForeR,ColForeG,ColForeB,ColBackR,ColBackG,ColBackB,IsTentative FROM SdReservations WITH (NOLOCK) INNER JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID "
                              + " WHERE SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND DateDepart>=@DateArrival AND DateArrival<=@DateDepart AND Conf_ReservationID IS NOT NULL AND IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql.ToString(), null);
                    // Only the date parts are bound, so any time of day on pDate does not narrow
                    // the window.
                    DB.AddParameter("@DateArrival", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                    // With the daily view both bounds are the same date, so only bookings covering
                    // pDate match.
                    DB.AddParameter("@DateDepart", DbType.DateTime, lEndDate.Date, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Columns are read by ordinal in the SELECT order. The colour bytes at 12
                        // to 17 and the flag at 18 use typed getters that need non-null values.
                        while (await SQLdta.ReadAsync())
                        {
                            lConfCalenderReservation = new ConferenceCalenderReservation();
                            lConfCalenderReservation.ReservationID = await DB.SQLGetId(SQLdta, 0); ;
                            // A null or empty start or end time string falls back to the active
                            // venue's default arrive or depart time. When the string is non-empty,
                            // the column is read a second time to assign it.
                            lConfCalenderReservation.FromTime = string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 1)) ? GarletorCache.ActiveVenue.CMSTimeArrive : await DB.SQLGetString(SQLdta, 1);
                            lConfCalenderReservation.ToTime = string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 2)) ? GarletorCache.ActiveVenue.CMSTimeDepart : await DB.SQLGetString(SQLdta, 2);
                            lConfCalenderReservation.DateArrival = await DB.SQLGetDateTime(SQLdta, 3);
                            lConfCalenderReservation.DateDepart = await DB.SQLGetDateTime(SQLdta, 4);
                            lConfCalenderReservation.ReservationStatusID = await DB.SQLGetId(SQLdta, 5);
                            // The status is found by a linear search of the cached statuses, and
                            // its Code becomes the display name.
                            var lReservationStatus = getReservationStatus(lConfCalenderReservation.ReservationStatusID);
                            lConfCalenderReservation.ReservationStatusName = lReservationStatus.Code;

                            //Use the ForeColor saved on reservation if we found an RGB
                            byte lColForeR = SQLdta.GetByte(12);
                            byte lColForeG = SQLdta.GetByte(13);
                            byte lColForeB = SQLdta.GetByte(14);
                            byte lColBackR = SQLdta.GetByte(15);
                            byte lColBackG = SQLdta.GetByte(16);
                            byte lColBackB = SQLdta.GetByte(17);
                            bool lReservationIsTentative = SQLdta.GetBoolean(18);

                            // The stored reservation colour is used when any of the six bytes is
                            // non-zero. When all six are zero, the status colours from the cache
                            // apply instead. Tentative bookings swap fore and back. Example: fore
                            // 255,255,255 and back 0,0,128 on a tentative booking give BackColor
                            // #FFFFFF and ForeColor #000080.
                            if (lColForeR != 0 || lColForeG != 0 || lColForeB != 0 || lColBackR != 0 || lColBackG != 0 || lColBackB != 0) //Just check for something there, no need for checking for nulls,
                            {
                                if (lReservationIsTentative)                                                                              //the bytes cannot be -1, so can only be null or data
                                {
                                    lConfCalenderReservation.BackColor = ColorTranslator.ToHtml(Color.FromArgb((int)lColForeR, (int)lColForeG, (int)lColForeB));
                                    lConfCalenderReservation.ForeColor = ColorTranslator.ToHtml(Color.FromArgb((int)lColBackR, (int)lColBackG, (int)lColBackB));
                                }
                                else
                                {
                                    lConfCalenderReservation.ForeColor = ColorTranslator.ToHtml(Color.FromArgb((int)lColForeR, (int)lColForeG, (int)lColForeB));
                                    lConfCalenderReservation.BackColor = ColorTranslator.ToHtml(Color.FromArgb((int)lColBackR, (int)lColBackG, (int)lColBackB));

                                }
                            }
                            else
                            {
                                //Use the Reservation status color
                                foreach (var rstat in GarletorCache.ReservationStatuses)
                                {
                                    // The first status whose ID matches supplies both colours.
                                    // With no match, ForeColor and BackColor keep the model's
                                    // defaults.
                                    if (rstat.ReservationStatusID == lConfCalenderReservation.ReservationStatusID)
                                    {
                                        lConfCalenderReservation.ForeColor = rstat.HTMLFontColor;
                                        lConfCalenderReservation.BackColor = rstat.HTMLFillColor;
                                        break;
                                    }
                                }
                            }
                            // Pax comes only from the Adults column (ordinal 6), read as a 16-bit
                            // integer.
                            lConfCalenderReservation.Pax = SQLdta.GetInt16(6);
                            lConfCalenderReservation.ProductID = await DB.SQLGetId(SQLdta, 7);
                            lConfCalenderReservation.ConfReservationID = await DB.SQLGetId(SQLdta, 8);
                            // Room name and description come from the cached product, not from the
                            // query.
                            var lProduct = SdhProduct.GetProduct(lConfCalenderReservation.ProductID);
                            lConfCalenderReservation.RoomName = lProduct.Name;
                            lConfCalenderReservation.Description = lProduct.Description;
                            // Quote bookings show the contact's last name. Every other status
                            // shows the reservation's group name.
                            if (lConfCalenderReservation.ReservationStatusID == (int)GarletorStatus.IsQuote)
                            {
                                lConfCalenderReservation.Name = await DB.SQLGetString(SQLdta, 9); //Lastname
                            }
                            else
                            {
                                lConfCalenderReservation.Name = await DB.SQLGetString(SQLdta, 11);
                            }
                            lConfCalenderReservation.Remarks = await DB.SQLGetString(SQLdta, 10);
                            // The type filter compares the product's type ID, and the location
                            // filter compares the product's LocationID. Example: pConfTypeID 0
                            // with pLocationID 5 keeps rows of any type whose product sits at
                            // location 5.
                            if ((pConfTypeID <= 0 || SdhProduct.GetProductTypeID(lConfCalenderReservation.ProductID) == pConfTypeID)
                                && (pLocationID <= 0 || pLocationID == lProduct.LocationID))
                            {
                                lConfReservations.Add(lConfCalenderReservation);
                                lConfCalenderReservation = new ConferenceCalenderReservation();
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // Any failure, including one partway through the loop, discards the partial list
                // and surfaces as one wrapped exception.
                throw new Exception("Could not load Reservations", er);
            }
            return lConfReservations;
        }

        /// <summary>
        /// Lists active product types that SdhProductType reports as conference types, in cache
        /// order, as ID and name pairs.
        /// </summary>
        public static List<ConferenceRoomTypeStruct> GetConferenceRoomTypes()
        {
            var lConfRoomTypes = new List<ConferenceRoomTypeStruct>();
            foreach (var lConfType in GarletorCache.ProductTypes)
            {
                if (lConfType.IsActive && SdhProductType.IsTypeConference(lConfType.ProductTypeID))
                    lConfRoomTypes.Add(new ConferenceRoomTypeStruct { TypeID = lConfType.ProductTypeID, Name = lConfType.Name });
            }
            return lConfRoomTypes;
        }



        /// <summary>
        /// With pIsConf false, returns active, visible products of the active venue whose type is
        /// accommodation; with pIsConf true, returns those whose type is conference. Each product
        /// becomes a CalendarRoom with colours, status colours and type names, and the list is
        /// sorted by DisplaySequence.
        /// </summary>
        public static List<CalendarRoom> LoadAllRooms(bool pIsConf = false)
        {
            List<CalendarRoom> lCalendarRooms = new List<CalendarRoom>();
            try
            {
                foreach (SdhProductModel lProduct in GarletorCache.Products)
                {
                    // Hidden, inactive and other-venue products are excluded before any type
                    // check.
                    if (lProduct.IsActive && !lProduct.IsHidden && lProduct.VenueID == GarletorCache.ActiveVenue.VenueID)
                    {
                        // The two nested tests choose the type check by flag. False skips this
                        // test and needs IsTypeAccommodation below. True needs IsTypeConference
                        // here and skips the next test.
                        if (!pIsConf || SdhProductType.IsTypeConference(lProduct.ProductTypeID))
                        {
                            if (pIsConf || SdhProductType.IsTypeAccommodation(lProduct.ProductTypeID))
                            {

                                CalendarRoom lCalendarRoom = new CalendarRoom();
                                lCalendarRoom.ProductID = lProduct.ProductID;
                                lCalendarRoom.ProductTypeID = lProduct.ProductTypeID;
                                lCalendarRoom.Name = lProduct.Name;
                                lCalendarRoom.Description = lProduct.Description;
                                // Every colour in this method is built with alpha 0; only the RGB
                                // parts come from the product and status records.
                                lCalendarRoom.StatusColorC = Color.FromArgb(0, 255, 255, 255); // default color, in case of error
                                                                                               //Default foreground and background
                                lCalendarRoom.ForeColorC = Color.FromArgb(0, lProduct.ForeColorR, lProduct.ForeColorG, lProduct.ForeColorB);
                                lCalendarRoom.BackColorC = Color.FromArgb(0, lProduct.BackColorR, lProduct.BackColorG, lProduct.BackColorB);


                                // Organise the color of the status ....
                                if (lProduct.ProductStatusID >= 0 && GarletorCache.ProductStatuses != null)
                                {
                                    foreach (SdhProductStatusModel lProdStatus in GarletorCache.ProductStatuses)
                                    {
                                        if (lProduct.ProductStatusID == lProdStatus.ProductStatusID)
                                        {
                                            lCalendarRoom.StatusColorC = Color.FromArgb(0, lProdStatus.BackColorR, lProdStatus.BackColorG, lProdStatus.BackColorB);
                                            lCalendarRoom.StatusForeColorC = Color.FromArgb(0, lProdStatus.ForeColorR, lProdStatus.ForeColorG, lProdStatus.ForeColorB);
                                            break;
                                        }
                                    }
                                }

                                //First load the room ( without checking for status or if in maintenance )
                                lCalendarRoom.ProductTypeName = "?";
                                // "?" stays as the type name and description when no cached type
                                // matches, and Is24Hours then keeps its default.
                                lCalendarRoom.ProductTypeDescription = "?";

                                foreach (SdhProductTypeModel productType in GarletorCache.ProductTypes)
                                {
                                    if (productType.ProductTypeID == lProduct.ProductTypeID)
                                    {
                                        lCalendarRoom.Is24Hours = productType.Is24Hours;
                                        lCalendarRoom.ProductTypeName = productType.Name;
                                        lCalendarRoom.ProductTypeDescription = productType.Description;
                                        break;
                                    }
                                }

                                // DisplaySequence drives the sort applied on return.
                                lCalendarRoom.DisplayIndex = lProduct.DisplaySequence;

                                lCalendarRoom.HouseKeepingLocation = lProduct.LocationID; //Could be -1 if not set

                                lCalendarRooms.Add(lCalendarRoom);
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                throw new Exception("Could not get Calendar Rooms", er);
            }
            // OrderBy is stable, so rooms with equal DisplayIndex keep their cache order.
            return lCalendarRooms.OrderBy(R => R.DisplayIndex).ToList();
        }

        /// <summary>
        /// Returns active accommodation types labelled "Name - Description", sorted by that label.
        /// A null type cache gives an empty list.
        /// </summary>
        public static List<TypeStruct> LoadAllRoomTypes()
        {
            List<TypeStruct> lCalendarRoomTypes = new List<TypeStruct>();
            if (GarletorCache.ProductTypes != null)
            {
                foreach (var productType in GarletorCache.ProductTypes)
                {
                    if (productType.IsActive && productType.IsAccommodation)
                    {
                        lCalendarRoomTypes.Add(new TypeStruct { TypeID = productType.ProductTypeID, TypeName = productType.Name + " - " + productType.Description });
                    }
                }
            }
            return lCalendarRoomTypes.OrderBy(R => R.TypeName).ToList();
        }


        /// <summary>
        /// Loads reservations on the given products for the active venue that overlap pStartDate to
        /// pEndDate, optionally narrowed by pCalendarType. Display colours, balances and start/end
        /// times are then finished in code. A null or empty product list returns an empty list
        /// without touching the database.
        /// </summary>
        public static async Task<List<CalendarReservation>> LoadAllReservations(DateTime pStartDate, DateTime pEndDate, CalendarType pCalendarType, List<int> pProductIDs)
        {
            List<CalendarReservation> reservations = new List<CalendarReservation>();
            if (pProductIDs == null || pProductIDs.Count <= 0)
                return reservations;

            try
            {
                // Contacts and accounts are shared tables whose names come from the cache lookup.
                // Products are LEFT JOINed, so a reservation whose product row is missing still
                // appears, with a null room name column.
                string sdContacts = GarletorCache.GetSharedTableName("SdContacts");
                string sdAccounts = GarletorCache.GetSharedTableName("SdAccounts");
                StringBuilder lSql = new StringBuilder();

                lSql.Append("SELECT");
                lSql.Append(" R.ReservationID");
                lSql.Append(",R.Group_ReservationID");
                lSql.Append(",R.ProductID");
                lSql.Append(",R.ReservationStatusID");
                lSql.Append(",R.DateArrival");
                lSql.Append(",R.DateDepart");
                lSql.Append(",R.Adults");
                lSql.Append(",R.Child1");
                lSql.Append(",R.Child2");
                lSql.Append(",R.Child3");
                lSql.Append(",R.ColForeR");
                lSql.Append(",R.ColForeG");
                lSql.Append(",R.ColForeB");
                lSql.Append(",R.ColBackR");
                lSql.Append(",R.ColBackG");
                lSql.Append(",R.ColBackB");
                lSql.Append(",R.SpecialColor");
                lSql.Append(",C.Firstname");
                lSql.Append(",C.Lastname");
                lSql.Append(",R.Is24Hours");
                lSql.Append(",R.IsTentative");
                lSql.Append(",R.GroupName");
                lSql.Append(",R.BalanceGuest");
                lSql.Append(",R.BalanceCompany");
                lSql.Append(",R.Remarks");
                lSql.Append(",P.Name");
                lSql.Append(",R.ContactID");
                lSql.Append(",R.Conf_ReservationID");
                lSql.Append(",R.StartTime");
                lSql.Append(",R.EndTime");
                lSql.Append(",R.Agent_AccountID");
                lSql.Append(",R.Other_AccountID");
                lSql.Append(",R.ChannelID");
                lSql.Append(",A.Name");
                lSql.Append(" FROM SdReservations R WITH (NOLOCK)");
                lSql.Append(" INNER JOIN " + sdContacts + " C WITH (NOLOCK) ON R.ContactID=C.ContactID");
                lSql.Append(" LEFT JOIN " + sdAccounts + " A WITH (NOLOCK) ON R.Other_AccountID=A.AccountID");
                lSql.Append(" LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID");
                // Rows whose arrival falls after their departure are excluded.
                lSql.Append(" WHERE R.DateArrival<=R.DateDepart");
                lSql.Append(" AND R.NoShow=@IsNoShow");
                lSql.Append(" AND R.IsActive=@IsActive");
                lSql.Append(" AND R.VenueID=@VenueID");
                lSql.Append(" AND R.TempStorage=@IsTempStorage");
                // Departure must be strictly after the start date, and arrival on or before the
                // end date. Example: a window from the 1st to the 7th keeps a stay arriving on the
                // 7th but drops one departing on the 1st.
                lSql.Append(" AND R.DateDepart>@DateDepart");
                lSql.Append(" AND R.DateArrival<=@DateArrival");
                lSql.Append(" AND R.ProductID IS NOT NULL");
                // The IDs are ints joined into the IN list as text; for example 3, 8 and 12 become
                // IN (3,8,12).
                lSql.Append(" AND R.ProductID IN (" + string.Join(",", pProductIDs.Select(x => x.ToString())) + ")");

                // Each calendar type adds at most one condition. Status types compare against the
                // enum's integer value, Web needs a web reservation number, and Outstanding needs
                // a non-zero combined balance. A type not listed here adds nothing.
                switch (pCalendarType)
                {
                    case CalendarType.Web:
                        lSql.Append(" AND R.WebResNumber IS NOT NULL");
                        break;
                    case CalendarType.Pending:
                        lSql.Append(" AND R.ReservationStatusID=" + (int)ReservationStatusIDEnum.IsPending);
                        break;
                    case CalendarType.Confirmed:
                        lSql.Append(" AND R.ReservationStatusID=" + (int)ReservationStatusIDEnum.IsConfirmed);
                        break;
                    case CalendarType.Inhouse:
                        lSql.Append(" AND R.ReservationStatusID=" + (int)ReservationStatusIDEnum.IsInhouse);
                        break;
                    case CalendarType.Departed:
                        lSql.Append(" AND R.ReservationStatusID=" + (int)ReservationStatusIDEnum.IsDeparted);
                        break;
                    case CalendarType.Cancelled:
                        lSql.Append(" AND R.ReservationStatusID=" + (int)ReservationStatusIDEnum.IsCancelled);
                        break;
                    case CalendarType.Outstanding:
                        lSql.Append(" AND (R.BalanceGuest + R.BalanceCompany)<>0");
                        break;
                }

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSql.ToString(), null);
                    DB.SetCommandTimeout(0);
                    // @DateArrival carries the end date and @DateDepart carries the start date,
                    // matching how the WHERE clause compares them. Only date parts are bound.
                    DB.AddParameter("@DateArrival", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@DateDepart", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@IsNoShow", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.Boolean, true, ParameterDirection.Input);
                    DB.AddParameter("@IsTempStorage", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@VenueID", DbType.Int32, GarletorCache.ActiveVenue.VenueID, ParameterDirection.Input);

                    // Rows map to columns by ordinal, so the SELECT order above must stay in step
                    // with every index used below.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            CalendarReservation reservation = new CalendarReservation();
                            reservation.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            reservation.GroupReservationFolio = await DB.SQLGetId(SQLdta, 1);
                            reservation.ProductID = await DB.SQLGetId(SQLdta, 2);
                            reservation.ReservationStatusID = await DB.SQLGetId(SQLdta, 3);
                            reservation.DateArrival = await DB.SQLGetDateTime(SQLdta, 4);
                            reservation.DateDeparture = await DB.SQLGetDateTime(SQLdta, 5);
                            // Guest counts use GetInt16, so these columns must be non-null
                            // smallint values. The colour bytes and flags below are read with
                            // GetByte and GetBoolean under the same non-null requirement.
                            reservation.Adults = SQLdta.GetInt16(6);
                            reservation.Child1 = SQLdta.GetInt16(7);
                            reservation.Child2 = SQLdta.GetInt16(8);
                            reservation.Child3 = SQLdta.GetInt16(9);
                            Color lColor = Color.FromArgb(0, SQLdta.GetByte(10), SQLdta.GetByte(11), SQLdta.GetByte(12));
                            reservation.ForeColor = lColor.ToString();
                            lColor = Color.FromArgb(0, SQLdta.GetByte(13), SQLdta.GetByte(14), SQLdta.GetByte(15));
                            reservation.BackColor = lColor.ToString();
                            reservation.IsSpecialColor = SQLdta.GetBoolean(16);
                            reservation.FirstName = await DB.SQLGetString(SQLdta, 17);
                            reservation.LastName = await DB.SQLGetString(SQLdta, 18);
                            reservation.Is24Hours = SQLdta.GetBoolean(19);
                            reservation.IsTentative = SQLdta.GetBoolean(20);
                            reservation.GroupName = await DB.SQLGetString(SQLdta, 21);

                            // When either stored balance is null, both are recomputed for this
                            // reservation through SdhTransaction.UpdateBalances, starting from
                            // zero. Otherwise both come straight from the row.
                            if (await SQLdta.IsDBNullAsync(22) ||
                                await SQLdta.IsDBNullAsync(23))
                            {
                                decimal lBalanceGuest = 0;  //Use to catch values that are needed
                                decimal lBalanceCompany = 0;

                                SdhTransaction.UpdateBalances(reservation.ReservationID, ref lBalanceGuest, ref lBalanceCompany, null, null);

                                reservation.BalanceGuest = lBalanceGuest;
                                reservation.BalanceCompany = lBalanceCompany;
                            }
                            else
                            {
                                reservation.BalanceGuest = await DB.SQLGetDecimal(SQLdta, 22);
                                reservation.BalanceCompany = await DB.SQLGetDecimal(SQLdta, 23);
                            }

                            // Outstanding rows get a second check in code: the summed balance is
                            // rounded to 2 places and the row is dropped if the result lies within
                            // 0.001 of zero. Example: guest 0.004 and company 0 pass the SQL <>0
                            // test but round to 0.00 and are skipped; 0.006 rounds to 0.01 and
                            // stays.
                            if (pCalendarType == CalendarType.Outstanding)
                            {
                                double lCalc = (double)reservation.BalanceCompany + (double)reservation.BalanceGuest;
                                lCalc = Math.Round(lCalc, 2);
                                if ((lCalc <= .001) && (lCalc >= -.001))
                                {
                                    continue;
                                }
                            }
                            reservation.Remarks = await DB.SQLGetString(SQLdta, 24);
                            reservation.RoomName = await DB.SQLGetString(SQLdta, 25);
                            reservation.ContactID = await DB.SQLGetId(SQLdta, 26);
                            reservation.ConfReservationFolio = await DB.SQLGetId(SQLdta, 27);
                            reservation.StartTime = await DB.SQLGetString(SQLdta, 28);
                            reservation.EndTime = await DB.SQLGetString(SQLdta, 29);
                            // A non-empty StartTime or EndTime is parsed as a TimeSpan and added
                            // to its date; for example "14:30" turns a midnight arrival into 14:30
                            // that day. A string that fails to parse is ignored, and if only
                            // EndTime fails, the start time has already been applied.
                            try
                            {
                                if (!string.IsNullOrEmpty(reservation.StartTime))
                                {
                                    TimeSpan lStartTime = TimeSpan.Parse(reservation.StartTime);
                                    reservation.DateArrival = reservation.DateArrival.Add(lStartTime);
                                }
                                if (!string.IsNullOrEmpty(reservation.EndTime))
                                {
                                    TimeSpan lEndTime = TimeSpan.Parse(reservation.EndTime);
                                    reservation.DateDeparture = reservation.DateDeparture.Add(lEndTime);
                                }
                            }
                            catch { /*catch if times are not correct DateTime format*/ }
                            // The default colours are CSS rgb() strings taken from the booking's
                            // status, replacing the Color strings assigned earlier.
                            var lReservationStatus = getReservationStatus(reservation.ReservationStatusID);
                            reservation.ReservationStatus = lReservationStatus;
                            reservation.ForeColor = "rgb(" + lReservationStatus.ColFontR.ToString() + "," + lReservationStatus.ColFontG.ToString() + "," + lReservationStatus.ColFontB.ToString() + ")";
                            reservation.BackColor = "rgb(" + lReservationStatus.ColFillR.ToString() + "," + lReservationStatus.ColFillG.ToString() + "," + lReservationStatus.ColFillB.ToString() + ")";
                            // A stored special colour wins for statuses below IsDeparted. For
                            // departed and later statuses it wins only when the venue's
                            // ResetReserColor is off. Reader bytes 10 to 15 are read again to
                            // build it.
                            if (reservation.IsSpecialColor)
                            {
                                bool lIsOk = true;
                                if (reservation.ReservationStatusID < (int)ReservationStatusIDEnum.IsDeparted)
                                {
                                    lIsOk = true;
                                }
                                else if (reservation.ReservationStatusID >= (int)ReservationStatusIDEnum.IsDeparted)
                                {
                                    lIsOk = !GarletorCache.ActiveVenue.ResetReserColor;
                                }
                                if (lIsOk)
                                {
                                    reservation.ForeColor = "rgb(" + SQLdta.GetByte(10).ToString() + "," + SQLdta.GetByte(11).ToString() + "," + SQLdta.GetByte(12).ToString() + ")";
                                    reservation.BackColor = "rgb(" + SQLdta.GetByte(13).ToString() + "," + SQLdta.GetByte(14).ToString() + "," + SQLdta.GetByte(15).ToString() + ")";
                                }
                            }
                            // Tentative bookings swap whatever colours were chosen above, so this
                            // step must stay after the special-colour step.
                            if (reservation.IsTentative)
                            {
                                string tempColor = reservation.ForeColor;
                                string tempBackColor = reservation.BackColor;
                                reservation.ForeColor = tempBackColor;
                                reservation.BackColor = tempColor;
                            }

                            // Agent, other account, channel and the other account's name are read
                            // last. The name column is null in SQL when no account matches the
                            // LEFT JOIN. Rows skipped by the Outstanding check never reach this
                            // point.
                            reservation.AgentID = await DB.SQLGetId(SQLdta, 30);
                            reservation.OtherAccountID = await DB.SQLGetId(SQLdta, 31);
                            reservation.ChannelID = await DB.SQLGetId(SQLdta, 32);
                            reservation.BookedByAccountName = await DB.SQLGetString(SQLdta, 33);

                            reservations.Add(reservation);
                            reservation = new CalendarReservation();
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // Wraps any failure, and rows already read are discarded.
                throw new Exception("Could not get Reservation ReasonID", er);
            }

            return reservations;
        }

        /// <summary>
        /// Linear search of the cached statuses by ID; returns the first match, or null when none
        /// matches.
        /// </summary>
        private static SdlReservationStatusModel getReservationStatus(int pReservationStatusID)
        {
            foreach (var reservationStatus in GarletorCache.ReservationStatuses)
            {
                if (reservationStatus.ReservationStatusID == pReservationStatusID)
                    return reservationStatus;
            }

            return null;
        }



        /// <summary>
        /// Removes old allocations before reading, so every load also writes. The read is limited
        /// to the active venue.
        /// </summary>
        public static async Task<List<AllocationModel>> LoadAllAllocations(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                //Remove old allocations first
                await Allocation.RemoveOldAllocations();

                // Both calls share one try block, so a failure in the removal step stops the read
                // and is wrapped the same way.
                return await Allocation.GetAllocations(pStartDate, pEndDate, GarletorCache.ActiveVenue.VenueID);
            }
            catch (Exception er)
            {
                throw new Exception("Could not get LoadAllAllocations", er);
            }

        }

        /// <summary>
        /// Returns active, unconverted waitlist quotes that overlap the window. It uses the same
        /// strict-departure, inclusive-arrival test as LoadAllReservations and maps only the ID and
        /// the two dates.
        /// </summary>
        public static async Task<List<CalendarWaitlist>> LoadAllWaitlists(DateTime pStartDate, DateTime pEndDate)
        {
            List<CalendarWaitlist> waitlists = new List<CalendarWaitlist>();

            try
            {
                StringBuilder lSql = new StringBuilder();
                lSql.Append("SELECT");
                lSql.Append(" QuoteID");
                lSql.Append(",DateArrival");
                lSql.Append(",DateDeparture");
                lSql.Append(" FROM SdQuotes WITH (NOLOCK)");
                lSql.Append(" WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true));
                lSql.Append(" AND IsWaitlist=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true));
                lSql.Append(" AND IsConverted=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false));
                lSql.Append(" AND DateDeparture>@DateDeparture AND DateArrival<=@DateArrival");

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSql.ToString(), null);
                    // The end date goes into @DateArrival and the start date into @DateDeparture,
                    // as in the reservation query.
                    DB.AddParameter("@DateArrival", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@DateDeparture", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            waitlists.Add(new CalendarWaitlist
                            {
                                WaitlistID = await DB.SQLGetId(SQLdta, 0),
                                DateArrival = await DB.SQLGetDateTime(SQLdta, 1), // Actual arrival date
                                DateDeparture = await DB.SQLGetDateTime(SQLdta, 2), // Actual departure date
                            });
                        }
                    }
                }
            }
            catch (Exception er)
            {
                throw new Exception("Could not get Reservation ReasonID", er);
            }

            return waitlists;
        }



        /// <summary>
        /// Maps each active cached product status to CSS rgba() strings with the alpha slot fixed
        /// at 255. Inactive statuses are left out.
        /// </summary>
        public static List<CalendarRoomStatus> GetRoomStatuses()
        {
            var lRoomStatuses = new List<CalendarRoomStatus>();
            foreach (var lStatus in GarletorCache.ProductStatuses)
            {
                if (lStatus.IsActive)
                    lRoomStatuses.Add(
                        new CalendarRoomStatus
                        {
                            ProductStatusID = lStatus.ProductStatusID,
                            Name = lStatus.Name,
                            Description = lStatus.Description,
                            ForeColor = $"rgba({lStatus.ForeColorR}, {lStatus.ForeColorG}, {lStatus.ForeColorB}, 255)",
                            BackColor = $"rgba({lStatus.BackColorR}, {lStatus.BackColorG}, {lStatus.BackColorB}, 255)"
                        });
            }
            return lRoomStatuses;
        }

        /// <summary>
        /// Pass-through to SdlUser that returns one user's saved calendar settings.
        /// </summary>
        public static async Task<CalendarProperties> GetUsersCalendarProperties(int pUserID)
        {
            return await SdlUser.GetCalendarProperties(pUserID);
        }
        /// <summary>
        /// Pass-through to SdlUser that stores the settings and returns its success flag.
        /// </summary>
        public static async Task<bool> SaveUsersCalendarProperties(CalendarProperties pCalendarProperties)
        {
            return await SdlUser.SaveCalendarProperties(pCalendarProperties);
        }

        /// <summary>
        /// Returns one available-room count per day from pStartDate to pEndDate inclusive, for each
        /// active accommodation type. All counting happens in one SQL batch; the code only regroups
        /// the rows.
        /// </summary>
        public static async Task<List<CalendarRoomTypeAvailability>> GetAvailability(DateTime pStartDate, DateTime pEndDate)
        {
            List<CalendarRoomTypeAvailability> availabilities = new List<CalendarRoomTypeAvailability>();
            try
            {
                // The batch first fills a table variable with consecutive dates; the cross-joined
                // CTEs yield at most 65,536 numbers, so longer ranges are cut short. Example: the
                // 1st to the 3rd gives DATEDIFF 2 plus 1, so 3 rows. Each type's TotalInventory
                // counts its active products. A booking counts on a day when it arrives on or
                // before that day and departs after it, and it must be a 24-hour, active,
                // non-temporary, non-no-show booking. Example: 10 rooms with 3 such bookings on a
                // day give RoomsAvailable 7.
                string sql = $@"

					-- 1. Generate every day for the month
					DECLARE @DateSeries AS TABLE ( ReportDate DATE PRIMARY KEY NOT NULL );

					WITH L0 AS (SELECT 1 AS c UNION ALL SELECT 1),                    -- 2 rows
						 L1 AS (SELECT 1 AS c FROM L0 AS A CROSS JOIN L0 AS B),      -- 4 rows
						 L2 AS (SELECT 1 AS c FROM L1 AS A CROSS JOIN L1 AS B),      -- 16 rows
						 L3 AS (SELECT 1 AS c FROM L2 AS A CROSS JOIN L2 AS B),      -- 256 rows
						 L4 AS (SELECT 1 AS c FROM L3 AS A CROSS JOIN L3 AS B),      -- 65,536 rows
						 Nums AS (SELECT ROW_NUMBER() OVER(ORDER BY (SELECT NULL)) AS n FROM L4)

					INSERT INTO @DateSeries
					SELECT DATEADD(day, n - 1, @StartDate) AS ReportDate
					FROM Nums
					WHERE n <= DATEDIFF(day, @StartDate, @EndDate) + 1;

					-- 2. Get room types
					WITH RoomTypes AS (
						SELECT
							(SELECT COUNT(*) FROM GarletorProducts P WHERE P.ProductTypeID = PT.ProductTypeID AND P.IsActive = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}) AS TotalInventory,
							PT.*
						FROM
							GarletorProductTypes PT
						WHERE
							PT.ProductTypeType = @ProductTypeType
							AND PT.IsActive = 1
					),
					-- 3. Create date grid for each room type
					RoomDateGrid AS (
					SELECT 
							D.ReportDate,
							RT.ProductTypeID,
							RT.Name,
							RT.TotalInventory
						FROM
							@DateSeries D
						CROSS JOIN
							RoomTypes RT
					)
					-- 4. Get availability for each date in date grid for room types
					SELECT 
						G.ProductTypeID,
						G.ReportDate,
						G.TotalInventory AS TotalRooms,
						COUNT(r.ReservationID) AS RoomsBooked,
						(G.TotalInventory - COUNT(R.ReservationID)) AS RoomsAvailable
					FROM
						RoomDateGrid G
					LEFT JOIN
						GarletorProducts P ON G.ProductTypeID = P.ProductTypeID
						AND P.IsActive = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}
					LEFT JOIN
						SdReservations R ON P.ProductID = R.ProductID
						AND G.ReportDate >= R.DateArrival
						AND G.ReportDate < R.DateDepart
						AND R.Is24Hours = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}
						AND R.IsActive = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}
						AND R.TempStorage = {DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}
						AND R.NoShow = {DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}
					GROUP BY 
						G.ReportDate, 
						G.ProductTypeID, 
						G.TotalInventory
					ORDER BY 
						G.ProductTypeID, 
						G.ReportDate
				";


                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql, null);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, (pEndDate).Date, ParameterDirection.Input);
                    // The type filter is passed as an Int32 parameter.
                    DB.AddParameter("@ProductTypeType", DbType.Int32, ProductTypeTypes.Accommodation, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Starts with a sentinel group whose ID is -1. It is never added, because
                        // a group is added only when its ProductTypeID is positive.
                        CalendarRoomTypeAvailability roomTypeAvailability = new CalendarRoomTypeAvailability
                        {
                            ProductTypeID = -1,
                            Name = string.Empty,
                            Description = string.Empty,
                            Availability = new List<CalendarAvailability>()
                        };

                        int idxProductTypeID = -1;
                        // Rows arrive ordered by type and then by date, so a change in column 0
                        // closes the current group and opens a new one. Example: rows for types
                        // 4,4,4,7,7 produce two groups, and the group for 4 is added when the
                        // first row for 7 is read.
                        while (await SQLdta.ReadAsync())
                        {
                            int productTypeID = SQLdta.GetInt32(0);
                            if (idxProductTypeID == -1 || productTypeID != idxProductTypeID)
                            {
                                // change of index
                                if (roomTypeAvailability.ProductTypeID > 0)
                                {
                                    availabilities.Add(roomTypeAvailability);
                                }
                                idxProductTypeID = productTypeID;

                                // First throws when the cache lacks the type, and the catch below
                                // wraps that exception.
                                var productType = GarletorCache.ProductTypes.First(type => type.ProductTypeID == idxProductTypeID);
                                if (productType == null)
                                {
                                    throw new Exception("Could not find product type");
                                }
                                // RoomCount is taken from the first row of each group, since
                                // TotalRooms is the same on every row of a type.
                                roomTypeAvailability = new CalendarRoomTypeAvailability
                                {
                                    ProductTypeID = idxProductTypeID,
                                    RoomCount = SQLdta.GetInt32(2),
                                    Name = productType.Name,
                                    Description = productType.Description,
                                    Availability = new List<CalendarAvailability>()
                                };
                            }
                            // Column 1 is the report date and column 4 is RoomsAvailable, which
                            // goes negative when more bookings match than there are rooms.
                            CalendarAvailability calendarAvailability = new CalendarAvailability
                            {
                                Date = SQLdta.GetDateTime(1),
                                Available = SQLdta.GetInt32(4)
                            };
                            roomTypeAvailability.Availability.Add(calendarAvailability);
                        }

                        // The last group has no later change to close it, so it is added here.
                        // When there are no rows, only the sentinel exists and nothing is added.
                        if (roomTypeAvailability.ProductTypeID > 0)
                        {
                            // add the last one
                            availabilities.Add(roomTypeAvailability);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                throw new Exception("Could not get Room Types Availability", er);
            }
            return availabilities;
        }

        /// <summary>
        /// Builds the rates to show for a product type from the comma-separated rate IDs in the
        /// venue's CalendarDisplay setting. Each ID loads its month of rates, and possibly the next
        /// month, before package rates are merged. An empty setting returns an empty list.
        /// </summary>
        public static async Task<List<RoomDisplayRate>> GetRoomDisplayRate(DateTime pDate, int pProductTypeID)
        {
            var rates = new List<RoomDisplayRate>();
            try
            {
                var ratesStr = GarletorCache.ActiveVenueFromDB.CalendarDisplay;
                if (string.IsNullOrEmpty(ratesStr))
                    return rates;

                // Entries that are not integers are skipped silently, and an ID listed twice is
                // loaded twice.
                var rateIDs = ratesStr.Split(new char[] { ',' });
                if (rateIDs.Length == 0)
                    return rates;

                // The next month is needed when the seven-day view from pDate ends in a later
                // month number. Example: starting on the 28th of a 30-day month ends in the next
                // month, so its rates are appended.
                var nextMonth = pDate.AddMonths(1);
                var endDateTime = pDate.AddDays(7);
                bool loadNextMonth = pDate.Month < endDateTime.Month;

                List<RoomDisplayRate> allRates = new List<RoomDisplayRate>();

                foreach (var rateIDStr in rateIDs)
                {
                    if (int.TryParse(rateIDStr, out int rateID))
                    {                        
                        RoomDisplayRate rate = await processRate(rateID, pDate, nextMonth, loadNextMonth, pProductTypeID);
                        allRates.Add(rate);
                    }
                }

                // Package merging runs once over all loaded rates and reorders them, so the result
                // need not follow the setting's order.
                rates = processPackageRates(allRates);
            }
            catch (Exception er)
            {
                throw new Exception("Could not get Rates to display on calendar", er);
            }
            return rates;
        }

        /// <summary>
        /// Loads one rate name's values for the month, keeps those for the requested type or tied
        /// to a specific product, and extends each with next month's values. RateType ends up
        /// reflecting the type of the last value kept.
        /// </summary>
        private static async Task<RoomDisplayRate> processRate(int pRateID, DateTime pDate, DateTime pNextMonth, bool pLoadNextMonth, int pProductTypeID)
        {
            SdhMonthRatesModel monthRates = await SdhMonthRates.Load(pRateID, pDate.Month, pDate.Year);
            var lRateName = SdhRateName.LoadRateName(pRateID);
            var calendarRate = new RoomDisplayRate
            {
                MonthRates = monthRates,
                RateNameID = pRateID,
                RateName = lRateName.Name,
                IsPackageInclusive = lRateName.IsPackageInclusive,
                IsPackage = lRateName.IsPackage,
                ProductTypeIDs = lRateName.ProductTypeIDs
            };

            // With no values for the month, the rate is returned without a RateType and the next
            // month is never loaded.
            if (monthRates?.mRateVals == null || monthRates.mRateVals.Count == 0)
            {
                return calendarRate;
            }

            SdhMonthRatesModel nextMonthRates = pLoadNextMonth ? await SdhMonthRates.Load(pRateID, pNextMonth.Month, pNextMonth.Year) : null;

            // Product-specific values (mProductID above 0) are kept whatever their type; these
            // become the add-on rates in package merging.
            var filteredRateVals = monthRates.mRateVals
                .Where(rv => rv.mProductID > 0 || rv.mProductTypeID == pProductTypeID)
                .ToList();
            List<SdhMonthRatesModel.kRateVals> processedRateVals = new List<SdhMonthRatesModel.kRateVals>();
            foreach (var rateVal in filteredRateVals)
            {
                // processRateVal edits the value in place and returns that same object.
                SdhMonthRatesModel.kRateVals procRateVal = processRateVal(rateVal, nextMonthRates);

                processedRateVals.Add(procRateVal);
                calendarRate.RateType = getRateTypeString(rateVal.mRateType);
            }            
            // calendarRate.MonthRates points at this same model, so the caller sees the replaced
            // list.
            monthRates.mRateVals = processedRateVals;

            return calendarRate;
        }

        /// <summary>
        /// Appends the next month's daily values onto this month's lists when the next month has a
        /// value with the same product type and rate name ID. Otherwise the value is returned
        /// unchanged. The match ignores mProductID.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals processRateVal(SdhMonthRatesModel.kRateVals pMonthRateVal, SdhMonthRatesModel pNextMonthRates)
        {
            if (pNextMonthRates?.mRateVals == null || pNextMonthRates.mRateVals.Count == 0)
            {
                return pMonthRateVal;
            }

            var matchingRateVal = pNextMonthRates.mRateVals
                .FirstOrDefault(rv => rv.mProductTypeID == pMonthRateVal.mProductTypeID && rv.mRateNameID == pMonthRateVal.mRateNameID);

            if (matchingRateVal == null)
            {
                return pMonthRateVal;
            }

            // Only the lists for the value's own rate type are extended; a value of any other type
            // passes through unchanged.
            if (pMonthRateVal.mRateType == (int)SdhMonthRatesModel.RateTypes.SlidingRate)
            {
                concatenateSlidingRates(pMonthRateVal, matchingRateVal);
            }
            else if (pMonthRateVal.mRateType == (int)SdhMonthRatesModel.RateTypes.PerPerson)
            {
                concatenatePerPersonRates(pMonthRateVal, matchingRateVal);
            }
            else if (pMonthRateVal.mRateType == (int)SdhMonthRatesModel.RateTypes.UnitRate)
            {
                // A unit rate has a single list, so it is concatenated directly; for example 30
                // values plus 31 give 61.
                pMonthRateVal.mUnit = pMonthRateVal.mUnit.Concat(matchingRateVal.mUnit).ToList();
            }

            return pMonthRateVal;
        }

        /// <summary>
        /// Replaces each named list with this month's values followed by next month's, found by
        /// reflection. A missing property or a null list on either side leaves that list as it was.
        /// mUnit is not in this set.
        /// </summary>
        private static void concatenateSlidingRates(SdhMonthRatesModel.kRateVals pMonthRateVal, SdhMonthRatesModel.kRateVals pNextMonthRateVal)
        {
            var propertyNames = new string[] {
            "mAdult1", "mAdult2", "mAdult3", "mAdult4", "mAdult5",
            "mAdult6", "mAdult7", "mAdult8", "mAdult9p",
            "mChild1", "mChild2", "mChild3"
        };

            foreach (string propName in propertyNames)
            {
                var prop = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);
                var nextProp = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);

                // The as-cast also skips any property whose type is not List<decimal>.
                var currentList = prop?.GetValue(pMonthRateVal) as List<decimal>;
                if (currentList != null)
                {
                    var nextList = nextProp?.GetValue(pNextMonthRateVal) as List<decimal>;
                    if (nextList != null)
                    {
                        prop.SetValue(pMonthRateVal, currentList.Concat(nextList).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Same append as concatenateSlidingRates, over the per-person lists only.
        /// </summary>
        private static void concatenatePerPersonRates(SdhMonthRatesModel.kRateVals pMonthRateVal, SdhMonthRatesModel.kRateVals pNextMonthRateVal)
        {
            var ppProperties = new string[] { "mAdultpp", "mChild1pp", "mChild2pp", "mChild3pp" };

            foreach (string propName in ppProperties)
            {
                var prop = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);
                var nextProp = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);

                var currentList = prop?.GetValue(pMonthRateVal) as List<decimal>;
                if (currentList != null)
                {
                    var nextList = nextProp?.GetValue(pNextMonthRateVal) as List<decimal>;
                    if (nextList != null)
                    {
                        prop.SetValue(pMonthRateVal, currentList.Concat(nextList).ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Merges package rates that share a rate name ID into one entry. Its values are the base
        /// product-type values, with product-specific add-ons summed in unless the package is
        /// inclusive. Merged packages come first in the result, followed by all non-package rates
        /// in their original order.
        /// </summary>
        private static List<RoomDisplayRate> processPackageRates(List<RoomDisplayRate> pAllRates)
        {
            List<RoomDisplayRate> processedResult = new List<RoomDisplayRate>();
                        
            // Grouping means a package listed twice in the setting yields one entry, with the
            // values from every copy pooled.
            var packageGroups = pAllRates
                .Where(r => r.IsPackage)
                .GroupBy(r => r.RateNameID);
                      
            foreach (var packageGroup in packageGroups)
            {                
                // Base values are set at product-type level (type set, no product); add-on values
                // are tied to a product.
                var baseRates = packageGroup
                    .SelectMany(r => r.MonthRates?.mRateVals ?? new List<SdhMonthRatesModel.kRateVals>()) 
                    .Where(rv => rv.mProductTypeID > 0 && rv.mProductID <= 0)
                    .ToList();

                var additionalRates = packageGroup
                    .SelectMany(r => r.MonthRates?.mRateVals ?? new List<SdhMonthRatesModel.kRateVals>()) 
                    .Where(rv => rv.mProductID > 0)
                    .ToList();
                                
                for (int i = 0; i < baseRates.Count; i++)
                {
                    var baseRate = baseRates[i];
                    
                    // Add-ons match a base by rate name ID only, so every product-specific value
                    // of that rate name is added to each base value.
                    var matchingAdditionalRates = additionalRates
                        .Where(ar => ar.mRateNameID == baseRate.mRateNameID)
                        .ToList();

                    if (matchingAdditionalRates.Count > 0)
                    {
                        // The combined value replaces the base in the list. The inclusive flag
                        // comes from the group's first entry.
                        baseRate = combinePackageRates(baseRate, matchingAdditionalRates, packageGroup.First().IsPackageInclusive);
                        baseRates[i] = baseRate;
                    }
                }
                
                var firstPackage = packageGroup.First();
                // The merged values are stored on the group's first rate: the bases first, then
                // any add-ons whose rate name and product type match no base.
                firstPackage.MonthRates.mRateVals = baseRates
                    .Concat(additionalRates.Where(ar => !baseRates.Any(br => br.mRateNameID == ar.mRateNameID && br.mProductTypeID == ar.mProductTypeID)))
                    .ToList();

                processedResult.Add(firstPackage);
            }
                        
            // Non-package rates are appended unchanged after the packages.
            processedResult.AddRange(pAllRates.Where(r => !r.IsPackage));

            return processedResult;
        }

        /// <summary>
        /// Inclusive packages keep the base as it is. Otherwise the base is cloned, so its original
        /// lists stay untouched, and each add-on is folded in turn. Example: a sliding base with
        /// mAdult1 [100,100] plus a sliding add-on with [20,20] gives [120,120].
        /// </summary>
        private static SdhMonthRatesModel.kRateVals combinePackageRates(
            SdhMonthRatesModel.kRateVals pBaseRate,
            List<SdhMonthRatesModel.kRateVals> pAdditionalRates,
            bool pIsPackageInclusive)
        {
            if (pIsPackageInclusive) // no changes if package inclusive rate name
            {
                return pBaseRate;
            }
            
            var combinedRate = cloneRateVal(pBaseRate);
                                                
            foreach (var additionalRate in pAdditionalRates)
            {
                combinedRate = addRateVals(combinedRate, additionalRate);
            }

            return combinedRate;
        }

        /// <summary>
        /// Dispatches on the base's rate type; a base of any other type is returned unchanged.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addRateVals(
            SdhMonthRatesModel.kRateVals baseRate,
            SdhMonthRatesModel.kRateVals additionalRate)
        {
            switch (baseRate.mRateType)
            {
                case (int)SdhMonthRatesModel.RateTypes.SlidingRate:
                    return addToSlidingRate(baseRate, additionalRate);
                case (int)SdhMonthRatesModel.RateTypes.PerPerson:
                    return addToPerPersonRate(baseRate, additionalRate);
                case (int)SdhMonthRatesModel.RateTypes.UnitRate:
                    return addToPerUnitRate(baseRate, additionalRate);
                default:
                    return baseRate;
            }
        }

        /// <summary>
        /// For each listed property, replaces the base list with the element-wise sum when both
        /// lists exist and have equal length. Unequal lengths, such as 30 against 61 values, leave
        /// that list as it was. This method also runs for a per-person base with a sliding add-on.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addSlidingRates(SdhMonthRatesModel.kRateVals pBaseRate, SdhMonthRatesModel.kRateVals pAdditionalRate)
        {
            var propertyNames = new string[] {
            "mUnit",
            "mAdult1", "mAdult2", "mAdult3", "mAdult4", "mAdult5",
            "mAdult6", "mAdult7", "mAdult8", "mAdult9p",
            "mChild1", "mChild2", "mChild3"
        };

            foreach (string propName in propertyNames)
            {
                var baseProp = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);
                var addProp = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);

                var baseList = baseProp?.GetValue(pBaseRate) as List<decimal>;
                if (baseList != null)
                {
                    var addList = addProp?.GetValue(pAdditionalRate) as List<decimal>;
                    if (addList != null && baseList.Count == addList.Count)
                    {
                        var combinedList = baseList.Zip(addList, (b, a) => b + a).ToList();
                        baseProp.SetValue(pBaseRate, combinedList);
                    }
                }
            }

            return pBaseRate;
        }

        /// <summary>
        /// Same element-wise sum over the per-person lists. It is also reached for a sliding base
        /// with a per-person add-on.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addPerPersonRates(SdhMonthRatesModel.kRateVals baseRate, SdhMonthRatesModel.kRateVals additionalRate)
        {
            var propertyNames = new string[] {
            "mAdultpp", "mChild1pp", "mChild2pp", "mChild3pp"
        };

            foreach (string propName in propertyNames)
            {
                var baseProp = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);
                var addProp = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);

                var baseList = baseProp?.GetValue(baseRate) as List<decimal>;
                if (baseList != null)
                {
                    var addList = addProp?.GetValue(additionalRate) as List<decimal>;
                    if (addList != null && baseList.Count == addList.Count)
                    {
                        var combinedList = baseList.Zip(addList, (b, a) => b + a).ToList();
                        baseProp.SetValue(baseRate, combinedList);
                    }
                }
            }

            return baseRate;
        }

        /// <summary>
        /// Copies the IDs and rate type and makes a new list for every value group, so later
        /// in-place edits affect only the copy. Every list on the original must be non-null, since
        /// the List&lt;decimal&gt; copy constructor throws on null.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals cloneRateVal(SdhMonthRatesModel.kRateVals pOriginal)
        {
            return new SdhMonthRatesModel.kRateVals
            {
                mRateNameID = pOriginal.mRateNameID,
                mProductTypeID = pOriginal.mProductTypeID,
                mProductID = pOriginal.mProductID,
                mRateType = pOriginal.mRateType,
                mAdult1 = new List<decimal>(pOriginal.mAdult1),
                mAdult2 = new List<decimal>(pOriginal.mAdult2),
                mAdult3 = new List<decimal>(pOriginal.mAdult3),
                mAdult4 = new List<decimal>(pOriginal.mAdult4),
                mAdult5 = new List<decimal>(pOriginal.mAdult5),
                mAdult6 = new List<decimal>(pOriginal.mAdult6),
                mAdult7 = new List<decimal>(pOriginal.mAdult7),
                mAdult8 = new List<decimal>(pOriginal.mAdult8),
                mAdult9p = new List<decimal>(pOriginal.mAdult9p),
                mChild1 = new List<decimal>(pOriginal.mChild1),
                mChild2 = new List<decimal>(pOriginal.mChild2),
                mChild3 = new List<decimal>(pOriginal.mChild3),
                mAdultpp = new List<decimal>(pOriginal.mAdultpp),
                mChild1pp = new List<decimal>(pOriginal.mChild1pp),
                mChild2pp = new List<decimal>(pOriginal.mChild2pp),
                mChild3pp = new List<decimal>(pOriginal.mChild3pp),
                mUnit = new List<decimal>(pOriginal.mUnit)
            };
        }

        /// <summary>
        /// Label used for RoomDisplayRate.RateType; an unknown type gives an empty string.
        /// </summary>
        private static string getRateTypeString(int pRateType)
        {
            switch (pRateType)
            {
                case (int)SdhMonthRatesModel.RateTypes.SlidingRate:
                    return "Sliding";
                case (int)SdhMonthRatesModel.RateTypes.PerPerson:
                    return "Per person";
                case (int)SdhMonthRatesModel.RateTypes.UnitRate:
                    return "Unit";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// For a sliding base, sliding add-ons are summed list by list, unit add-ons add each day's
        /// value to every list, and per-person add-ons go through the per-person sum.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addToSlidingRate(
            SdhMonthRatesModel.kRateVals pBaseRate,
            SdhMonthRatesModel.kRateVals additionalRate)
        {
            if (additionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.SlidingRate)
            {
                return addSlidingRates(pBaseRate, additionalRate);
            }
            else if (additionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.UnitRate)
            {
                return addUnitRateToSlidingRates(pBaseRate, additionalRate);
            }
            else if (additionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.PerPerson)
            {
                return addPerPersonRates(pBaseRate, additionalRate);
            }

            return pBaseRate;
        }

        /// <summary>
        /// Adds the unit value for day i to day i of every sliding list that has that day, editing
        /// the lists in place. Example: unit [15,15] and mAdult1 [100,110] give [115,125]. A list
        /// shorter than the unit list gets only its first entries raised.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addUnitRateToSlidingRates(
            SdhMonthRatesModel.kRateVals pBaseRate,
            SdhMonthRatesModel.kRateVals pUnitRate)
        {
            if (pUnitRate.mUnit == null || pUnitRate.mUnit.Count == 0)
            {
                return pBaseRate;
            }

            var propertyNames = new string[] {
            "mAdult1", "mAdult2", "mAdult3", "mAdult4", "mAdult5",
            "mAdult6", "mAdult7", "mAdult8", "mAdult9p",
            "mChild1", "mChild2", "mChild3"
        };

            for (int i = 0; i < pUnitRate.mUnit.Count; i++)
            {
                decimal unitValue = pUnitRate.mUnit[i];
                
                foreach (string propName in propertyNames)
                {
                    var prop = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);
                    var values = prop?.GetValue(pBaseRate) as List<decimal>;
                    
                    if (values != null && i < values.Count)
                    {
                        values[i] += unitValue;
                    }
                }
            }

            return pBaseRate;
        }

        /// <summary>
        /// For a per-person base, the dispatch mirrors the sliding case with the per-person and
        /// sliding roles swapped.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addToPerPersonRate(
            SdhMonthRatesModel.kRateVals pBaseRate,
            SdhMonthRatesModel.kRateVals pdditionalRate)
        {
            if (pdditionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.PerPerson)
            {
                return addPerPersonRates(pBaseRate, pdditionalRate);
            }
            else if (pdditionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.UnitRate)
            {
                return addUnitRateToPerPersonRates(pBaseRate, pdditionalRate);
            }
            else if (pdditionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.SlidingRate)
            {
                return addSlidingRates(pBaseRate, pdditionalRate);
            }

            return pBaseRate;
        }

        /// <summary>
        /// Same per-day addition as addUnitRateToSlidingRates, applied to the per-person lists.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addUnitRateToPerPersonRates(
            SdhMonthRatesModel.kRateVals pBaseRate,
            SdhMonthRatesModel.kRateVals pUnitRate)
        {
            if (pUnitRate.mUnit == null || pUnitRate.mUnit.Count == 0)
            {
                return pBaseRate;
            }

            var propertyNames = new string[] {
            "mAdultpp", "mChild1pp", "mChild2pp", "mChild3pp"
        };

            for (int i = 0; i < pUnitRate.mUnit.Count; i++)
            {
                decimal unitValue = pUnitRate.mUnit[i];
                
                foreach (string propName in propertyNames)
                {
                    var prop = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);
                    var values = prop?.GetValue(pBaseRate) as List<decimal>;
                    
                    if (values != null && i < values.Count)
                    {
                        values[i] += unitValue;
                    }
                }
            }

            return pBaseRate;
        }

        /// <summary>
        /// For a unit base, a unit add-on is summed per day only when both lists exist and have
        /// equal length. Sliding and per-person add-ons add their largest value for each day.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addToPerUnitRate(
            SdhMonthRatesModel.kRateVals pBaseRate,
            SdhMonthRatesModel.kRateVals pAdditionalRate)
        {
            if (pAdditionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.UnitRate)
            {
                if (pBaseRate.mUnit != null && pAdditionalRate.mUnit != null &&
                    pBaseRate.mUnit.Count == pAdditionalRate.mUnit.Count)
                {
                    // The base lists are edited in place; on this path the base is already a
                    // clone.
                    for (int i = 0; i < pBaseRate.mUnit.Count; i++)
                    {
                        pBaseRate.mUnit[i] += pAdditionalRate.mUnit[i];
                    }
                }
            }
            else  if (pAdditionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.SlidingRate)
            {
                return addSlidingRateToUnitRates(pBaseRate, pAdditionalRate);
            }
            else if (pAdditionalRate.mRateType == (int)SdhMonthRatesModel.RateTypes.PerPerson)
            {
                return addPerPersonRateToUnitRates(pBaseRate, pAdditionalRate);
            }

            return pBaseRate;
        }

        /// <summary>
        /// For each day in the unit list, adds the largest sliding value that any listed property
        /// has for that day. The maximum starts at 0, so negative sliding values add nothing.
        /// Example: mAdult1 100, mAdult2 150 and mChild1 40 on a day add 150 to that day's unit
        /// value.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addSlidingRateToUnitRates(
            SdhMonthRatesModel.kRateVals pBaseRate,
            SdhMonthRatesModel.kRateVals slidingRate)
        {
            if (pBaseRate.mUnit == null || pBaseRate.mUnit.Count == 0)
            {
                return pBaseRate;
            }

            var propertyNames = new string[] {
            "mAdult1", "mAdult2", "mAdult3", "mAdult4", "mAdult5",
            "mAdult6", "mAdult7", "mAdult8", "mAdult9p",
            "mChild1", "mChild2", "mChild3"
        };
                        
            // Loops over the base's unit days, so sliding days beyond the end of the unit list are
            // ignored.
            for (int i = 0; i < pBaseRate.mUnit.Count; i++)
            {
                decimal maxSlidingValue = 0;
                
                foreach (string propName in propertyNames)
                {
                    var prop = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);
                    var values = prop?.GetValue(slidingRate) as List<decimal>;
                    
                    if (values != null && i < values.Count)
                    {
                        decimal slidingValue = values[i];
                        if (slidingValue > maxSlidingValue)
                        {
                            maxSlidingValue = slidingValue;
                        }
                    }
                }
                
                pBaseRate.mUnit[i] += maxSlidingValue;
            }

            return pBaseRate;
        }

        /// <summary>
        /// Same per-day maximum as addSlidingRateToUnitRates, taken over the per-person lists. A
        /// null or empty unit list is returned unchanged.
        /// </summary>
        private static SdhMonthRatesModel.kRateVals addPerPersonRateToUnitRates(
            SdhMonthRatesModel.kRateVals pBaseRate,
            SdhMonthRatesModel.kRateVals pPerPersonRate)
        {
            if (pBaseRate.mUnit == null || pBaseRate.mUnit.Count == 0)
            {
                return pBaseRate;
            }

            var propertyNames = new string[] {
            "mAdultpp", "mChild1pp", "mChild2pp", "mChild3pp"
        };
            
            for (int i = 0; i < pBaseRate.mUnit.Count; i++)
            {
                decimal maxPerPersonValue = 0;
                
                foreach (string propName in propertyNames)
                {
                    var prop = typeof(SdhMonthRatesModel.kRateVals).GetProperty(propName);
                    var values = prop?.GetValue(pPerPersonRate) as List<decimal>;
                    
                    if (values != null && i < values.Count)
                    {
                        decimal perPersonValue = values[i];
                        if (perPersonValue > maxPerPersonValue)
                        {
                            maxPerPersonValue = perPersonValue;
                        }
                    }
                }
                
                pBaseRate.mUnit[i] += maxPerPersonValue;
            }

            return pBaseRate;
        }

    }
}
