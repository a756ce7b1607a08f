/*
 * Builds SQL Server queries for three dashboard views (a reservation breakdown, a day-by-day
 * occupancy analysis and a three-month revenue summary) and maps the results into model objects.
 * The two query methods each open their own handler from DatabaseHandler.GetDatabaseHandler, bind
 * @StartDate and @EndDate, and read columns by ordinal, so the SELECT column order and the reader
 * indexes must change together. The revenue summary runs no SQL itself: it calls
 * getRevenueMonthData once for each of three months and each product type, then folds the results
 * into monthly and overall totals. Every public method wraps any failure in a new Exception that
 * keeps the original as its inner exception.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class Dashboard
    {
        #region Reservation Breakdown

        /// <summary>
        /// Returns one row per accommodation reservation that matches pResType within the date
        /// window. It carries the guest's contact details, who booked it, the party size, the stay
        /// dates, the number of nights and the summed charges. The list is empty when nothing
        /// matches.
        /// </summary>
        public static async Task<List<ReservationsBreakdownModel>> GetReservationsBreakdownData(ReservationBreakdownType pResType, DateTime pStartDate, DateTime pEndDate)
        {
            var resBreakDownList = new List<ReservationsBreakdownModel>();
            try
            {
                // ContactNo takes the first non-empty phone in the order cell, home, work, because
                // NULLIF turns an empty string into NULL. The correlated subquery sums the
                // reservation's transactions for the active venue, leaving out cancelled rows and
                // rows with a payment type, expense type or Conf_ReservationID. ISNULL makes that
                // sum 0 rather than NULL when nothing matches. The subquery is left open here so
                // the status filter below can be added inside it.
                var Sql = ""
                    + " SELECT R.ReservationID,C.Firstname,C.Lastname,C.EmailAddress,(CASE WHEN(COALESCE(NULLIF(C.TelNumberCell, ''), NULL) IS NULL) THEN (CASE WHEN(COALESCE (NULLIF(C.TelNumberHome, ''), NULL) IS NULL) THEN (CASE WHEN(COALESCE(NULLIF(C.TelNumberWork, ''), NULL) IS NULL) THEN NULL ELSE C.TelNumberWork END) ELSE C.TelNumberHome END) ELSE C.TelNumberCell END)"
                    + " AS ContactNo,(SELECT Name FROM SdAccounts WITH (NOLOCK) WHERE AccountID = R.Other_AccountID) AS BookedBy,R.GroupName,R.Adults,(R.Child1 + R.Child2 + R.Child3) AS Children,R.DateArrival,R.DateDepart,"
                    + $" (SELECT ISNULL(SUM(T.Amount), 0) "
                    + $" FROM SdTransactions T WITH (NOLOCK) " +
                    $"WHERE T.VenueID = {SdlCache.ActiveVenue.VenueID} AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ReservationID = R.ReservationID AND T.Conf_ReservationID IS NULL";
                // The first switch adds the date and status condition inside the charges subquery,
                // where the R columns refer to the outer reservation row.
                switch (pResType)
                {
                    case ReservationBreakdownType.Confirm:
                    case ReservationBreakdownType.RaisedCC:
                    case ReservationBreakdownType.Inhouse:
                    case ReservationBreakdownType.PartialChkOut:
                    case ReservationBreakdownType.Cancelled:
                    case ReservationBreakdownType.CheckedOut:
                        // For these statuses a stay qualifies when it overlaps the window at all,
                        // inclusive at both ends, and its ReservationStatusID equals the enum's
                        // integer value. The enum values must therefore match the stored status
                        // IDs.
                        Sql += $" AND R.DateArrival <= @EndDate AND R.DateDepart >= @StartDate AND ReservationStatusID={(int)pResType}";
                        break;
                    case ReservationBreakdownType.Scheduled:
                        // Scheduled counts only reservations whose arrival falls inside the
                        // window, whatever their status other than cancelled.
                        Sql += $" AND R.DateArrival >= @StartDate AND R.DateArrival <= @EndDate AND R.ReservationStatusID <> {(int)ReservationBreakdownType.Cancelled}";
                        break;
                    case ReservationBreakdownType.AvailableArrivals:
                        // Uses strict bounds, so a stay that departs exactly at @StartDate or
                        // arrives exactly at @EndDate is left out, unlike the inclusive overlap
                        // above.
                        Sql += $" AND R.DateArrival < @EndDate AND R.DateDepart > @StartDate AND R.ReservationStatusID <> {(int)ReservationBreakdownType.Cancelled}";
                        break;
                    case ReservationBreakdownType.AvailableDepartures:
                        // Selects reservations whose departure date lies inside the window,
                        // excluding cancelled ones.
                        Sql += $" AND R.DateDepart>=@StartDate AND R.DateDepart<=@EndDate AND R.ReservationStatusID <> {(int)ReservationBreakdownType.Cancelled}";
                        break;
                }
                // Closes the charges subquery before the outer FROM is appended.
                Sql += ")";
                Sql += " FROM SdReservations R WITH (NOLOCK) INNER JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = R.ContactID";
                // The second switch repeats the same condition as the outer WHERE. This keeps the
                // rows returned in step with the rows whose charges were summed.
                switch (pResType)
                {
                    case ReservationBreakdownType.Confirm:
                    case ReservationBreakdownType.RaisedCC:
                    case ReservationBreakdownType.Inhouse:
                    case ReservationBreakdownType.PartialChkOut:
                    case ReservationBreakdownType.Cancelled:
                    case ReservationBreakdownType.CheckedOut:
                        Sql += $" WHERE R.DateArrival <= @EndDate AND R.DateDepart >= @StartDate AND ReservationStatusID={ (int)pResType}";
                        break;
                    case ReservationBreakdownType.Scheduled:
                        Sql += $" WHERE R.DateArrival >= @StartDate AND R.DateArrival <= @EndDate AND R.ReservationStatusID <> {(int)ReservationBreakdownType.Cancelled}";
                        break;
                    case ReservationBreakdownType.AvailableArrivals:
                        Sql += $" WHERE R.DateArrival < @EndDate AND R.DateDepart > @StartDate AND R.ReservationStatusID <> {(int)ReservationBreakdownType.Cancelled}";
                        break;
                    case ReservationBreakdownType.AvailableDepartures:
                        Sql += $" WHERE R.DateDepart>=@StartDate AND R.DateDepart<=@EndDate AND R.ReservationStatusID <> {(int)ReservationBreakdownType.Cancelled}";
                        break;
                }
                // These conditions are appended after the WHERE from the switch. They keep only
                // active reservations that are not no-shows, not in temporary storage, and whose
                // product's type is an accommodation type. The type is looked up from product to
                // product type.
                Sql += $" AND R.IsActive={DatabaseHandler.SQLBoolean(true)} AND R.NoShow = {DatabaseHandler.SQLBoolean(false)}" +
                    $" AND R.TempStorage={DatabaseHandler.SQLBoolean(false)}" + $" AND (SELECT PT.ProductTypeType FROM SdlProductTypes PT WHERE PT.ProductTypeID = (SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = R.ProductID))={(int)ProductTypeTypes.Accommodation}";
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Sql);
                    // The start bound is truncated to midnight, and the end bound comes from the
                    // ToEndOfDay extension on pEndDate.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ReservationsBreakdownModel resBreakDown = new ReservationsBreakdownModel();
                            // Ordinals 0 to 11 follow the SELECT list exactly; adding or
                            // reordering a column in the SQL means renumbering every read below.
                            resBreakDown.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            resBreakDown.FirstName = await DB.SQLGetString(SQLdta, 1);
                            resBreakDown.LastName = await DB.SQLGetString(SQLdta, 2);
                            resBreakDown.EmailAddress = await DB.SQLGetString(SQLdta, 3);
                            resBreakDown.ContactNumber = await DB.SQLGetString(SQLdta, 4);
                            resBreakDown.BookedBy = await DB.SQLGetString(SQLdta, 5);
                            resBreakDown.GroupName = await DB.SQLGetString(SQLdta, 6);
                            // GetInt16 reads Adults and Children with no DBNull check, so these
                            // columns must be smallint and non-null or the read throws.
                            resBreakDown.Adults = SQLdta.GetInt16(7);
                            resBreakDown.Children = SQLdta.GetInt16(8);
                            resBreakDown.ArrivalDate = await DB.SQLGetDateTime(SQLdta, 9);
                            resBreakDown.DepartureDate = await DB.SQLGetDateTime(SQLdta, 10);
                            // The night count is the day difference rounded to the nearest whole
                            // number by Convert.ToInt16, with halves going to the even number. For
                            // example, arriving at 14:00 and departing at 10:00 three days later
                            // gives 2.83 days, stored as 3. A difference beyond the Int16 range
                            // throws OverflowException.
                            resBreakDown.NoOfDays = Convert.ToInt16((resBreakDown.DepartureDate - resBreakDown.ArrivalDate).TotalDays);
                            // Column 11 is the ISNULL-wrapped charges sum, so it is never DBNull
                            // here.
                            resBreakDown.TotalCharges = SQLdta.GetDecimal(11);
                            resBreakDownList.Add(resBreakDown);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether building the SQL, executing it or reading a row, is
                // rethrown with this message and the original exception as inner, so callers never
                // get a partial list.
                throw new Exception("BelraBex.Dashboard : Error in DashboardItems table, could not GetReservationsBreakdownData...", ex);
            }
            return resBreakDownList;
        }
        #endregion

        #region Occupancy Analysis
        /// <summary>
        /// Returns one entry per calendar day from pStartDate to pEndDate, sorted by date. Each
        /// entry holds arrival and departure counts for that day, plus guest counts for the day,
        /// the same day a month earlier and the same day a year earlier. When the start is after
        /// the end, the SQL loop never runs and the list is empty.
        /// </summary>
        public static async Task<List<OccupancyAnalysisModel>> GetOccupancyAnalysisData(DateTime pStartDate, DateTime pEndDate)
        {
            List<OccupancyAnalysisModel> occupancyAnalysis = new List<OccupancyAnalysisModel>();
            try
            {
                // Shared reservation filter appended to every subquery: active, not a no-show, not
                // cancelled, and with no Conf_ReservationID.
                string sqlPart = $" AND IsActive= {DatabaseHandler.SQLBoolean(true)} AND NoShow= {DatabaseHandler.SQLBoolean(false)} AND ReservationStatusID<>{ (int)ReservationBreakdownType.Cancelled} AND Conf_ReservationID IS NULL";
                // A T-SQL WHILE loop walks @StartDate forward one day at a time until it passes
                // @EndDate, and each pass issues its own SELECT. The server therefore returns one
                // single-row result set per day. For example, a range of the 1st to the 3rd yields
                // three result sets. The occupancy columns add two sums. The first is the guests
                // on reservations that overlap from the current day to the range end and have no
                // SxReservationRates row for that day. The second is the guests recorded on
                // SxReservationRates rows for that day. Days are compared on the first 11
                // characters of each value's default text form, which for datetime values begins
                // with the date and so drops the time. The month-ago and year-ago columns repeat
                // this with the bounds and day shifted by DATEADD. If either SUM finds no rows it
                // yields NULL, which makes the whole addition NULL.
                string Sql = " WHILE(@StartDate <= @EndDate) BEGIN (SELECT @StartDate ,"
                + $"(SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK) WHERE DateArrival=@StartDate{ sqlPart}) ,"
                + $"(SELECT COUNT(ReservationID) FROM SdReservations WITH (NOLOCK) WHERE DateDepart=@StartDate{ sqlPart}),"
                + $"( (SELECT SUM(R.Adults + R.Child1 + R.Child2 + R.Child3) FROM SdReservations R WITH (NOLOCK) WHERE R.DateArrival < @EndDate AND R.DateDepart > @StartDate{sqlPart} AND R.ReservationID NOT IN(SELECT SxR.ReservationID "
                + $"FROM SxReservationRates SxR WITH (NOLOCK) WHERE CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SxR.Date),0,12)) = CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,@StartDate),0,12))))"
                + $"+ (SELECT SUM(SxR.Adults + SxR.Child1 + SxR.Child2 + SxR.Child3) FROM SxReservationRates SxR WITH (NOLOCK) "
                + $"WHERE  CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SxR.Date),0,12)) = CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,@StartDate),0,12)))),"
                + $"( (SELECT SUM(R.Adults + R.Child1 + R.Child2 + R.Child3) FROM SdReservations R WITH (NOLOCK) WHERE R.DateArrival < DATEADD(MONTH, -1, @EndDate) AND R.DateDepart > DATEADD(MONTH, -1, @StartDate){ sqlPart}"
                + $" AND R.ReservationID NOT IN (SELECT SxR.ReservationID FROM SxReservationRates SxR WITH (NOLOCK) WHERE CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SxR.Date),0,12))=CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,DATEADD(MONTH, -1, @StartDate)),0,12))))"
                + $"+ (SELECT SUM(SxR.Adults + SxR.Child1 + SxR.Child2 + SxR.Child3) FROM SxReservationRates SxR WITH (NOLOCK) "
                + $"WHERE  CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SxR.Date),0,12))=CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,DATEADD(MONTH, -1, @StartDate)),0,12)))),"
                + $"( (SELECT SUM(R.Adults + R.Child1 + R.Child2 + R.Child3) FROM SdReservations R WITH (NOLOCK) WHERE R.DateArrival < DATEADD(YEAR, -1, @EndDate) AND R.DateDepart > DATEADD(YEAR, -1, @StartDate){ sqlPart}"
                + $" AND R.ReservationID NOT IN (SELECT SxR.ReservationID FROM SxReservationRates SxR WITH (NOLOCK) WHERE CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SxR.Date),0,12))=CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,DATEADD(YEAR, -1, @StartDate)),0,12))))"
                + $"+ (SELECT SUM(SxR.Adults + SxR.Child1 + SxR.Child2 + SxR.Child3) FROM SxReservationRates SxR WITH (NOLOCK) "
                + $"WHERE  CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,SxR.Date),0,12))=CONVERT(DATETIME,SUBSTRING(CONVERT(VARCHAR,DATEADD(YEAR, -1, @StartDate)),0,12)))) "
                + $") SET @StartDate = DATEADD(DAY, 1, @StartDate) END";

                // The handler is created and disposed per call, so nothing is shared between
                // dashboard requests.
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(Sql);
                    // @StartDate is also the loop variable that the SQL itself advances, so it
                    // starts at midnight. @EndDate from ToEndOfDay keeps the final day inside the
                    // loop.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // The first day's row sits in the reader's current result set, so it is
                        // read before any NextResultAsync call. Skipping this would drop the first
                        // day.
                        if (await SQLdta.ReadAsync())
                        {
                            OccupancyAnalysisModel daysData = new OccupancyAnalysisModel();
                            daysData.Date = await DB.SQLGetDateTime(SQLdta, 0);
                            // NULL counts or sums, such as a day with no guests, become 0 rather
                            // than throwing on GetInt32.
                            daysData.Arrivals = await SQLdta.IsDBNullAsync(1) ? 0 : SQLdta.GetInt32(1);
                            daysData.Departures = await SQLdta.IsDBNullAsync(2) ? 0 : SQLdta.GetInt32(2);
                            daysData.Occupancy = await SQLdta.IsDBNullAsync(3) ? 0 : SQLdta.GetInt32(3);
                            daysData.OccupancyMonthAgo = await SQLdta.IsDBNullAsync(4) ? 0 : SQLdta.GetInt32(4);
                            daysData.OccupancyYearAgo = await SQLdta.IsDBNullAsync(5) ? 0 : SQLdta.GetInt32(5);
                            occupancyAnalysis.Add(daysData);
                        }

                        // Each later day arrives as its own result set, so the reader advances
                        // result sets rather than rows. Each set is expected to hold one row.
                        while (await SQLdta.NextResultAsync())
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                OccupancyAnalysisModel daysData = new OccupancyAnalysisModel();
                                daysData.Date = await DB.SQLGetDateTime(SQLdta, 0);
                                daysData.Arrivals = await SQLdta.IsDBNullAsync(1) ? 0 : SQLdta.GetInt32(1);
                                daysData.Departures = await SQLdta.IsDBNullAsync(2) ? 0 : SQLdta.GetInt32(2);
                                daysData.Occupancy = await SQLdta.IsDBNullAsync(3) ? 0 : SQLdta.GetInt32(3);
                                daysData.OccupancyMonthAgo = await SQLdta.IsDBNullAsync(4) ? 0 : SQLdta.GetInt32(4);
                                daysData.OccupancyYearAgo = await SQLdta.IsDBNullAsync(5) ? 0 : SQLdta.GetInt32(5);
                                occupancyAnalysis.Add(daysData);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("BelraBex.Dashboard : Could not GetOccupancyAnalysisData...", ex);
            }
            // The sort by Date makes the order explicit before returning, independent of the order
            // the server sent the days.
            return occupancyAnalysis.OrderBy(A => A.Date).ToList();
        }
        #endregion

        #region Revenue report

        /// <summary>
        /// Produces the first instant of pDate's month and the last whole second of that month by
        /// stepping one month forward and back one second. For example, any day in March yields 1
        /// March 00:00:00 and 31 March 23:59:59.
        /// </summary>
        private static void getStartEndOfMonth(DateTime pDate, out DateTime pStartOfMonth, out DateTime pEndOfMonth)
        {

            pStartOfMonth = new DateTime(pDate.Year, pDate.Month, 1);
            pEndOfMonth = pStartOfMonth.AddMonths(1).AddSeconds(-1);
        }

        /// <summary>
        /// Builds a three-month revenue summary ending with the month of pStartDate, plus a Totals
        /// row. The incoming pEndDate is replaced by the end of that month, so only the start's
        /// month matters. Per-month figures from getRevenueMonthData are summed across the
        /// requested product types. The rates are then recomputed from those sums so they are
        /// weighted by availability.
        /// </summary>
        public static async Task<DashboardRevenueModel> GetRevenueSummaryReportData(List<int> pProductTypeID, bool pGross, DateTime pStartDate, DateTime pEndDate)
        {
            var revenueData = new DashboardRevenueModel();
            var revenueForProdType = new DashboardRevenueModel();

            int availability = 0;
            int occupied = 0;
            int outofservice = 0;
            decimal totalAccomRevenue = 0;
            decimal revPerAvailable = 0;
            decimal avNightRate = 0;
            decimal avOccupancy = 0;
            decimal revenue = 0;
            decimal discount = 0;
            decimal generalDiscount = 0;

            // These two lines compute the same month bounds as getStartEndOfMonth, inline, for the
            // current month.
            var CurrentMonth_1 = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            var CurrentMonth_2 = CurrentMonth_1.AddMonths(1).AddSeconds(-1);
            pStartDate = CurrentMonth_1;
            pEndDate = CurrentMonth_2;

            DateTime month1_start = pStartDate;
            DateTime month1_end = pEndDate;

            // The two preceding months, taken from the already snapped first day, become
            // SecondMonth and FirstMonth; ThirdMonth is the month of pStartDate.
            var prevMonth1 = pStartDate.AddMonths(-1);
            var prevMonth2 = pStartDate.AddMonths(-2);

            try
            {
                // An empty list, or one as long as the full product type list, is replaced by a
                // single -1 entry. Only one combined set of monthly figures is then fetched
                // instead of one per type. A null list throws here and is rethrown wrapped below.
                if (pProductTypeID.Count == 0 || pProductTypeID.Count == SdhProductType.GetProductTypes(true, true).Count)
                {
                    pProductTypeID = new List<int>();
                    pProductTypeID = pProductTypeID.Concat(new List<int> { -1 }).ToList();
                }

                foreach (var ProductType in pProductTypeID)
                {
                    // A positive ID appends that type's cached name and a comma to the heading; an
                    // ID not found in SdlCache.ProductTypes adds nothing.
                    if (ProductType > 0)
                    {
                        var traveltype = SdlCache.ProductTypes.FirstOrDefault(PT => PT.ProductTypeID == ProductType);
                        // The trailing ", " after the last name is kept in RoomTypeName.
                        revenueData.RoomTypeName += (traveltype == null ? "" : traveltype.Name + ", ");
                    }
                    else
                    {
                        // Any non-positive ID, including the -1 above, overwrites the heading with
                        // All.
                        revenueData.RoomTypeName = "All";
                    }

                    revenueForProdType = new DashboardRevenueModel();
                    // Only the current month's call passes true as the last argument.
                    // getStartEndOfMonth then reuses month1_start and month1_end for the two
                    // earlier months.
                    revenueForProdType.ThirdMonth = await getRevenueMonthData(ProductType, pGross, pStartDate, pEndDate, true);
                    getStartEndOfMonth(prevMonth1, out month1_start, out month1_end);
                    revenueForProdType.SecondMonth = await getRevenueMonthData(ProductType, pGross, month1_start, month1_end, false);
                    getStartEndOfMonth(prevMonth2, out month1_start, out month1_end);
                    revenueForProdType.FirstMonth = await getRevenueMonthData(ProductType, pGross, month1_start, month1_end, false);
                    // A month object is created only for the first product type. Its heading and
                    // its trade and general discounts, sign-flipped, come from that first type
                    // alone, while the counts and revenue below are summed over every type.
                    if (revenueData.FirstMonth == null)
                    {
                        revenueData.FirstMonth = new RevenueMonthData();
                        revenueData.FirstMonth.Headding = revenueForProdType.FirstMonth.Headding;
                        revenueData.FirstMonth.TradeDiscount = revenueForProdType.FirstMonth.TradeDiscount * -1;
                        revenueData.FirstMonth.GeneralDiscount = revenueForProdType.FirstMonth.GeneralDiscount * -1;
                    }

                    // Summing percentages and rates across types has no lasting effect, because
                    // they are all overwritten once the loop ends.
                    revenueData.FirstMonth.OccupancyPercentage += revenueForProdType.FirstMonth.OccupancyPercentage;
                    revenueData.FirstMonth.Available += revenueForProdType.FirstMonth.Available;
                    revenueData.FirstMonth.Occupied += revenueForProdType.FirstMonth.Occupied;
                    revenueData.FirstMonth.OutOfService += revenueForProdType.FirstMonth.OutOfService;
                    revenueData.FirstMonth.TotalAccomRevenue += revenueForProdType.FirstMonth.TotalAccomRevenue;
                    revenueData.FirstMonth.RevenuePerAvailable += revenueForProdType.FirstMonth.RevenuePerAvailable;
                    revenueData.FirstMonth.AverageNightRate += revenueForProdType.FirstMonth.AverageNightRate;
                    revenueData.FirstMonth.Revenue += revenueForProdType.FirstMonth.Revenue;
                    if (revenueData.SecondMonth == null)
                    {
                        revenueData.SecondMonth = new RevenueMonthData();
                        revenueData.SecondMonth.Headding = revenueForProdType.SecondMonth.Headding;
                        revenueData.SecondMonth.TradeDiscount = revenueForProdType.SecondMonth.TradeDiscount * -1;
                        revenueData.SecondMonth.GeneralDiscount = revenueForProdType.SecondMonth.GeneralDiscount * -1;
                    }

                    revenueData.SecondMonth.OccupancyPercentage += revenueForProdType.SecondMonth.OccupancyPercentage;
                    revenueData.SecondMonth.Available += revenueForProdType.SecondMonth.Available;
                    revenueData.SecondMonth.Occupied += revenueForProdType.SecondMonth.Occupied;
                    revenueData.SecondMonth.OutOfService += revenueForProdType.SecondMonth.OutOfService;
                    revenueData.SecondMonth.TotalAccomRevenue += revenueForProdType.SecondMonth.TotalAccomRevenue;
                    revenueData.SecondMonth.RevenuePerAvailable += revenueForProdType.SecondMonth.RevenuePerAvailable;
                    revenueData.SecondMonth.AverageNightRate += revenueForProdType.SecondMonth.AverageNightRate;
                    revenueData.SecondMonth.Revenue += revenueForProdType.SecondMonth.Revenue;
                    if (revenueData.ThirdMonth == null)
                    {
                        revenueData.ThirdMonth = new RevenueMonthData();
                        revenueData.ThirdMonth.Headding = revenueForProdType.ThirdMonth.Headding;
                        revenueData.ThirdMonth.TradeDiscount = revenueForProdType.ThirdMonth.TradeDiscount * -1;
                        revenueData.ThirdMonth.GeneralDiscount = revenueForProdType.ThirdMonth.GeneralDiscount * -1;
                    }

                    revenueData.ThirdMonth.OccupancyPercentage += revenueForProdType.ThirdMonth.OccupancyPercentage;
                    revenueData.ThirdMonth.Available += revenueForProdType.ThirdMonth.Available;
                    revenueData.ThirdMonth.Occupied += revenueForProdType.ThirdMonth.Occupied;
                    revenueData.ThirdMonth.OutOfService += revenueForProdType.ThirdMonth.OutOfService;
                    revenueData.ThirdMonth.TotalAccomRevenue += revenueForProdType.ThirdMonth.TotalAccomRevenue;
                    revenueData.ThirdMonth.RevenuePerAvailable += revenueForProdType.ThirdMonth.RevenuePerAvailable;
                    revenueData.ThirdMonth.AverageNightRate += revenueForProdType.ThirdMonth.AverageNightRate;
                    revenueData.ThirdMonth.Revenue += revenueForProdType.ThirdMonth.Revenue;
                }

                // Occupancy is recomputed from the combined counts. For example, 40 occupied out
                // of 100 available gives 40; when nothing is available the result is 0 instead of
                // dividing by zero.
                revenueData.FirstMonth.OccupancyPercentage = revenueData.FirstMonth.Available > 0 ? ((decimal)revenueData.FirstMonth.Occupied / (decimal)revenueData.FirstMonth.Available) * 100 : 0;
                // Revenue per available unit: 20000 of accommodation revenue over 100 available
                // gives 200. It is 0 when Available is 0.
                revenueData.FirstMonth.RevenuePerAvailable = revenueData.FirstMonth.Available > 0 ? revenueData.FirstMonth.TotalAccomRevenue / revenueData.FirstMonth.Available : 0;
                // Average night rate divides by occupied rather than available: 20000 over 40
                // occupied gives 500. It is 0 when nothing was occupied.
                revenueData.FirstMonth.AverageNightRate = revenueData.FirstMonth.Occupied > 0 ? revenueData.FirstMonth.TotalAccomRevenue / revenueData.FirstMonth.Occupied : 0;
                // Net revenue adds the sign-flipped discounts, so a discount stored as a positive
                // figure reduces it. For example, 20000 plus -1500 trade plus -500 general gives
                // 18000.
                revenueData.FirstMonth.Revenue = revenueData.FirstMonth.TotalAccomRevenue + revenueData.FirstMonth.TradeDiscount + revenueData.FirstMonth.GeneralDiscount;

                revenueData.SecondMonth.OccupancyPercentage = revenueData.SecondMonth.Available > 0 ? ((decimal)revenueData.SecondMonth.Occupied / (decimal)revenueData.SecondMonth.Available) * 100 : 0;
                revenueData.SecondMonth.RevenuePerAvailable = revenueData.SecondMonth.Available > 0 ? revenueData.SecondMonth.TotalAccomRevenue / revenueData.SecondMonth.Available : 0;
                revenueData.SecondMonth.AverageNightRate = revenueData.SecondMonth.Occupied > 0 ? revenueData.SecondMonth.TotalAccomRevenue / revenueData.SecondMonth.Occupied : 0;
                revenueData.SecondMonth.Revenue = revenueData.SecondMonth.TotalAccomRevenue + revenueData.SecondMonth.TradeDiscount + revenueData.SecondMonth.GeneralDiscount;

                revenueData.ThirdMonth.OccupancyPercentage = revenueData.ThirdMonth.Available > 0 ? ((decimal)revenueData.ThirdMonth.Occupied / (decimal)revenueData.ThirdMonth.Available) * 100 : 0;
                revenueData.ThirdMonth.RevenuePerAvailable = revenueData.ThirdMonth.Available > 0 ? revenueData.ThirdMonth.TotalAccomRevenue / revenueData.ThirdMonth.Available : 0;
                revenueData.ThirdMonth.AverageNightRate = revenueData.ThirdMonth.Occupied > 0 ? revenueData.ThirdMonth.TotalAccomRevenue / revenueData.ThirdMonth.Occupied : 0;
                revenueData.ThirdMonth.Revenue = revenueData.ThirdMonth.TotalAccomRevenue + revenueData.ThirdMonth.TradeDiscount + revenueData.ThirdMonth.GeneralDiscount;

                //Totals
                availability = revenueData.FirstMonth.Available + revenueData.SecondMonth.Available + revenueData.ThirdMonth.Available;
                occupied = revenueData.FirstMonth.Occupied + revenueData.SecondMonth.Occupied + revenueData.ThirdMonth.Occupied;
                outofservice = revenueData.FirstMonth.OutOfService + revenueData.SecondMonth.OutOfService + revenueData.ThirdMonth.OutOfService;
                totalAccomRevenue = revenueData.FirstMonth.TotalAccomRevenue + revenueData.SecondMonth.TotalAccomRevenue + revenueData.ThirdMonth.TotalAccomRevenue;
                // The total revenue per available unit and night rate are plain means of the three
                // monthly values, each month weighted equally regardless of its size.
                revPerAvailable = (revenueData.FirstMonth.RevenuePerAvailable + revenueData.SecondMonth.RevenuePerAvailable + revenueData.ThirdMonth.RevenuePerAvailable) / 3;
                avNightRate = (revenueData.FirstMonth.AverageNightRate + revenueData.SecondMonth.AverageNightRate + revenueData.ThirdMonth.AverageNightRate) / 3;
                avOccupancy = (revenueData.FirstMonth.OccupancyPercentage + revenueData.SecondMonth.OccupancyPercentage + revenueData.ThirdMonth.OccupancyPercentage) / 3;
                revenue = revenueData.FirstMonth.Revenue + revenueData.SecondMonth.Revenue + revenueData.ThirdMonth.Revenue;
                discount = revenueData.FirstMonth.TradeDiscount + revenueData.SecondMonth.TradeDiscount + revenueData.ThirdMonth.TradeDiscount;
                generalDiscount = revenueData.FirstMonth.GeneralDiscount + revenueData.SecondMonth.GeneralDiscount + revenueData.ThirdMonth.GeneralDiscount;

                revenueData.Totals = new RevenueMonthData();
                revenueData.Totals.Headding = "Totals";
                revenueData.Totals.Available = availability;
                revenueData.Totals.Occupied = occupied;
                revenueData.Totals.OutOfService = outofservice;
                revenueData.Totals.TotalAccomRevenue = totalAccomRevenue;
                revenueData.Totals.RevenuePerAvailable = revPerAvailable;
                revenueData.Totals.AverageNightRate = avNightRate;
                // Total occupancy, unlike the averaged rates, is recomputed from the summed counts
                // across all three months, with 0 when nothing was available.
                revenueData.Totals.OccupancyPercentage = availability > 0 ? ((decimal)occupied / (decimal)availability) * 100 : 0;
                revenueData.Totals.Revenue = revenue;
                // The Totals row carries the three month headings so the view can label its
                // columns from this one object.
                revenueData.Totals.FirstMonthDate = revenueData.FirstMonth.Headding;
                revenueData.Totals.SecondMonthDate = revenueData.SecondMonth.Headding;
                revenueData.Totals.ThirdMonthDate = revenueData.ThirdMonth.Headding;
                revenueData.Totals.TradeDiscount = discount;
                revenueData.Totals.GeneralDiscount = generalDiscount;
            }
            catch (Exception ex)
            {
                throw new Exception("BelraBex.Dashboard : Error in GetRevenueReportData(), could not get Data...", ex);
            }
            return revenueData;
        }
        #endregion
    }
}
