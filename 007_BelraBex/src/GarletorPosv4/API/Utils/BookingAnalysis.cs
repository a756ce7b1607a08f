/*
 * Queries reservation data for the dashboard's booking analysis, building T-SQL as strings and
 * running it through the IDatabase handler. GetBookingAnalysisCount runs a server-side WHILE loop
 * that issues one SELECT per day of the range, then reads one row from each result set to give a
 * nightly count of accommodation reservations. GetBookingAnalysis maps a type ID to a display
 * column, lookup table and join keys for getBookingAnalysis. GetReservationDetails lists the
 * reservations behind one group of that analysis and shares its status and date filter with
 * getResWhereStr. Both query methods bind @DateArrival to the start date's midnight and
 * @DateDepart to the end date passed through ToEndOfDay.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class Dashboard
    {
        public partial class BookingAnalysis
        {
            private static string getResWhereStr(string pTableAlias = "SdReservations")
            {
                return pTableAlias + ".IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND " + 
                    pTableAlias + ".NoShow = " + DatabaseHandler.SQLBoolean(false) + " AND " + 
                    pTableAlias + ".TempStorage = " + DatabaseHandler.SQLBoolean(false) + " AND " + 
                    pTableAlias + ".ReservationStatusID<>" + ((int)ReservationStatusType.CheckedOut).ToString() +
                    " AND R.DateArrival <= @DateDepart AND R.DateDepart > @DateArrival";
            }

            /// <summary>
            /// Returns one BookingAnalysisCount per calendar day from pStartDate to pEndDate, in
            /// date order.
            /// </summary>
            public static async Task<List<BookingAnalysisCount>> GetBookingAnalysisCount(DateTime pStartDate, DateTime pEndDate)
            {
                List<BookingAnalysisCount> resers = new List<BookingAnalysisCount>();

                try
                {
                    string sqlStr = string.Empty;

                    // @DateArrival doubles as the loop counter, so each pass counts the day it
                    // currently holds. Because @DateDepart is end-of-day, the last day is
                    // included: a range from the 1st to the 3rd yields three result sets.
                    sqlStr += "WHILE(@DateArrival <= @DateDepart) BEGIN";
                    // The nested subqueries resolve each reservation's product to its product
                    // type, and only Accommodation counts. A reservation counts for a day when it
                    // arrived on or before that day and departs after its start, meaning it is
                    // in-house that night.
                    sqlStr += " SELECT @DateArrival, COUNT(R.ReservationID) FROM SdReservations AS R WITH (NOLOCK) WHERE " +
                        "(SELECT PT.ProductTypeType FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID=(SELECT P.ProductTypeID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID))=" +
                        ((int)ProductTypeTypes.Accommodation).ToString() +
                        " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND R.NoShow = " + DatabaseHandler.SQLBoolean(false) + " AND R.TempStorage = " + DatabaseHandler.SQLBoolean(false) + " AND R.ReservationStatusID<>" +
                        ((int)ReservationStatusType.CheckedOut).ToString() +
                        " AND R.DateArrival <= @DateArrival AND R.DateDepart > @DateArrival";
                    
                    // Advancing the date is what ends the loop. Without it the batch would keep
                    // returning the same day.
                    sqlStr += " SET @DateArrival = DATEADD(DAY, 1, @DateArrival) END";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sqlStr, null);
                        DB.AddParameter("@DateArrival", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        DB.AddParameter("@DateDepart", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            if (SQLdta != null)
                            {
                                // The first result set is already current when the reader opens,
                                // so it is read before NextResultAsync. COUNT without GROUP BY
                                // always returns exactly one row, with 0 when nothing matches.
                                if (await SQLdta.ReadAsync())
                                {
                                    BookingAnalysisCount res = new BookingAnalysisCount();

                                    DateTime Date = await DB.SQLGetDateTime(SQLdta, 0);
                                    res.Date = Date;
                                    res.Reservations = await SQLdta.IsDBNullAsync(1) ? 0 : SQLdta.GetInt32(1);

                                    resers.Add(res);
                                }

                                // Each further result set holds the single row for the next day.
                                while (await SQLdta.NextResultAsync())
                                {
                                    if (await SQLdta.ReadAsync())
                                    {
                                        BookingAnalysisCount res = new BookingAnalysisCount();

                                        DateTime Date = await DB.SQLGetDateTime(SQLdta, 0);
                                        res.Date = Date;
                                        res.Reservations = await SQLdta.IsDBNullAsync(1) ? 0 : SQLdta.GetInt32(1);

                                        resers.Add(res);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown with the original exception as InnerException.
                    throw new Exception("Reservations Count Error", ex);
                }

                return resers;
            }

            /// <summary>
            /// Each case passes the display column, the lookup table with its alias, the
            /// reservation's foreign-key column and the lookup key. ByBookedBy links
            /// Other_AccountID to SdAccounts.AccountID. An unrecognised pTypeID returns an empty
            /// list instead of throwing.
            /// </summary>
            public static async Task<List<BookingAnalysisModel>> GetBookingAnalysis(int pTypeID, DateTime pStartDate, DateTime pEndDate)
            {
                switch (pTypeID)
                {
                    case (int)BookingAnalysisTypes.ByType:
                        return await getBookingAnalysis(
                            BookingAnalysisTypes.ByType, pStartDate, pEndDate, "RT.Code", "GarletorReservationTypes AS RT", "ReservationTypeID", "RT.ReservationTypeID");
                    case (int)BookingAnalysisTypes.ByReferal:
                        return await getBookingAnalysis(
                            BookingAnalysisTypes.ByReferal, pStartDate, pEndDate, "RF.Name", "GarletorReferals AS RF", "ReferalID", "RF.ReferalID");
                    case (int)BookingAnalysisTypes.ByReason:
                        return await getBookingAnalysis(
                            BookingAnalysisTypes.ByReason, pStartDate, pEndDate, "RR.Description", "GarletorReservationReasons AS RR", "ReservationReasonID", "RR.ReservationReasonID");
                    case (int)BookingAnalysisTypes.ByBookedBy:
                        return await getBookingAnalysis(
                            BookingAnalysisTypes.ByBookedBy, pStartDate, pEndDate, "A.Name", "SdAccounts AS A", "Other_AccountID", "A.AccountID");
                }

                List<BookingAnalysisModel> categories = new List<BookingAnalysisModel>();

                return categories;
            }

            /// <summary>
            /// Lists every reservation overlapping the range that belongs to one analysis group,
            /// ordered by arrival date. pTypeID picks the grouping column and pID picks the value
            /// within it.
            /// </summary>
            public static async Task<List<ReservationDetails>> GetReservationDetails(DateTime pStartDate, DateTime pEndDate, int pTypeID, int pID)
            {
                List<ReservationDetails> resDetails = new List<ReservationDetails>();

                string sqlStr = string.Empty;
                string whereStr = string.Empty;

                switch (pTypeID)
                {
                    case (int)BookingAnalysisTypes.ByType:
                        // For type and referral, a negative pID returns the empty list without
                        // querying. Zero or more filters by equality.
                        if (pID < 0) return resDetails;
                        whereStr = " AND R.ReservationTypeID = " + pID.ToString();
                        break;
                    case (int)BookingAnalysisTypes.ByReferal:
                        if (pID < 0) return resDetails;
                        whereStr = " AND R.ReferalID = " + pID.ToString();
                        break;
                    case (int)BookingAnalysisTypes.ByReason:
                        // For reason and booked-by, a positive pID filters by equality and
                        // anything else matches reservations with no value. For example, pID 0
                        // under ByBookedBy lists reservations with no booking account.
                        whereStr = " AND R.ReservationReasonID " + (pID > 0 ? "=" + pID.ToString() : "IS NULL");
                        break;
                    case (int)BookingAnalysisTypes.ByBookedBy:
                        whereStr = " AND R.Other_AccountID " + (pID > 0 ? "=" + pID.ToString() : "IS NULL");
                        break;
                    default:
                        // Any other type adds no group filter, so every reservation passing
                        // getResWhereStr is listed.
                        whereStr = "";
                        break;
                }

                try
                {
                    // The select-list order must match the ordinals 0 to 7 read below. The guest
                    // name joins first and last name with ISNULL so a missing part does not null
                    // the whole name. The company name comes from a subquery on Other_AccountID.
                    sqlStr += "SELECT R.ReservationID,R.ProductID,R.DateArrival,R.DateDepart,(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')),(SELECT Name FROM SdAccounts WITH (NOLOCK) WHERE AccountID = R.Other_AccountID)";
                    // The accommodation value is the sum of non-cancelled transactions for this
                    // reservation on non-Extras products, effective within the range. ISNULL turns
                    // an empty sum into 0.
                    sqlStr += " ,(SELECT ISNULL(SUM(T.Amount), 0)  FROM SdTransactions AS T WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID=GarletorProducts.ProductID " +
                        "INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID AND GarletorProductTypes.ProductTypeType <> " + ((int)ProductTypeTypes.Extras).ToString() +
                        " AND T.Cancel_TransactionID IS NULL AND T.ProductID IS NOT NULL AND T.DateEffective >= @DateArrival AND T.DateEffective <= @DateDepart AND T.ReservationID=R.ReservationID)";

                    // This is the same sum restricted to Extras products and is reported as other
                    // sales.
                    sqlStr += " ,(SELECT ISNULL(SUM(T.Amount), 0)  FROM SdTransactions AS T WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID=GarletorProducts.ProductID " +
                        "INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID AND GarletorProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Extras).ToString() +
                        " AND T.Cancel_TransactionID IS NULL AND T.ProductID IS NOT NULL AND T.DateEffective >= @DateArrival AND T.DateEffective <= @DateDepart AND T.ReservationID=R.ReservationID)";

                    // The inner join on contacts drops any reservation whose ContactID has no
                    // matching contact.
                    sqlStr += " FROM SdReservations R WITH (NOLOCK) INNER JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                        "WHERE " + getResWhereStr("R") + whereStr +
                        " ORDER BY R.DateArrival ASC";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sqlStr, null);
                        DB.AddParameter("@DateArrival", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        DB.AddParameter("@DateDepart", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                ReservationDetails resers = new ReservationDetails();

                                int ResID = await DB.SQLGetId(SQLdta, 0);
                                resers.Folio = ResID;

                                // The reservation's ProductID is what is stored as RoomCode.
                                int RoomCode = await DB.SQLGetId(SQLdta, 1);
                                resers.RoomCode = RoomCode;

                                DateTime ArrivalDate = await DB.SQLGetDateTime(SQLdta, 2);
                                resers.ArrivalDate = ArrivalDate;

                                DateTime DepartureDate = await DB.SQLGetDateTime(SQLdta, 3);
                                resers.DepartureDate = DepartureDate;

                                string GuestName = await DB.SQLGetString(SQLdta, 4);
                                resers.GuestName = GuestName;

                                string CompanyName = "";
                                // When column 5 reads as an empty string the company is labelled
                                // Guest. Otherwise the column is read again and used as is.
                                if (await DB.SQLGetString(SQLdta, 5) == "")
                                {
                                    CompanyName = "Guest";
                                }
                                else
                                {
                                    CompanyName = await DB.SQLGetString(SQLdta, 5);
                                }
                                resers.CompanyName = CompanyName;

                                decimal AccomValue = await DB.SQLGetDecimal(SQLdta, 6);
                                resers.AccomValue = AccomValue;

                                decimal OtherSales = await DB.SQLGetDecimal(SQLdta, 7);
                                resers.OtherSales = OtherSales;

                                resDetails.Add(resers);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any query or read failure with the original exception as
                    // InnerException.
                    throw new Exception("BelraBex.Dashboard : Error in DashboardItems table, could not GetReservationsDetails...", ex);
                }

                return resDetails;
            }
        }
    }
}
