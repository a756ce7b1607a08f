/*
 * Reports which active contacts have birthdays, either as a yes/no check for the current date or
 * as a detailed list for a date range. Both queries read the shared contacts table through the
 * same style of WHERE clause, which is built by one of two private helpers and bound to
 * @CurrentDate and, for the range query, @StartDate and @EndDate. GetBirthdays can run on a
 * caller's open connection and transaction, or open and dispose its own.
 */
namespace BelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;

    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;

    using Infrastructure.Common.Models;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;

    using Logging;

    public class SdlBirthdays
    {
        // 15/10/98 - 17:27:55 - CheckExist
        /// <summary>
        /// Checks if any birthdays exist on the current day
        /// </summary>
        /// <returns>True if they exist</returns>
        public static async Task<bool> Exist()
        {
            // Any exception is logged and swallowed, so a false result can mean either that no
            // birthday matched or that the query failed.
            try
            {
                // The outer CASE WHEN EXISTS makes the query return exactly one row holding 1 or
                // 0, whichever way the match turns out.
                string SQLstr =
                    " SELECT CASE WHEN EXISTS ( SELECT 1 "
                    + " FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) "
                    + getCurrentWhereSQLStr()
                    + ") THEN 1 ELSE 0 END;";
                // This handler is opened and disposed here, so the check never joins a caller's
                // transaction.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    DB.SetCommandTimeout(0); // no timeout
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The row holds 1 when any contact matched and 0 otherwise, so only
                            // the 1 case returns true.
                            return ((await DB.SQLGetId(SQLdta, 0)) > 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not check Birthdays exist", ex);
            }
            return false; // failure.
        }

        // 06/09/98 - 15:29:06 - GetBirthdays
        /// <summary>
        /// GetBirthdays returns an arrary of CelebsType records based
        /// on the pStartDate - pEndDate range. 
        /// </summary>
        /// <param name="pStartDate">The start date for the search</param>
        /// <param name="pEndDate">The End Date for the search</param>
        /// <param name="DB">Open Databse Connection</param>
        /// <param name="pDBTran">Open Transaction to perform query on</param>
        /// <returns>A specific date for only the relevant venue</returns>   
        public async static Task<List<BirthdaysStruct>> GetBirthdays(
            DateTime pStartDate, DateTime pEndDate,
            IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            List<BirthdaysStruct> birthdays = new List<BirthdaysStruct>();
            // The handler is disposed only when it was created here; a handler passed in by the
            // caller stays open for further use on its connection and transaction.
            bool doDispose = DB == null;
            try
            {
                // Column order is fixed and the reader below reads by index: 0 first name, 1 last
                // name, 2 birthdate, 3 email, 4 red flag, 5 latest arrival date, 6 count of active
                // reservations, 7 contact ID. The rows come back with the earliest birth year
                // first.
                string SQLstr =
                    " SELECT C.Firstname"
                    + ",C.Lastname"
                    + ",C.Birthdate"
                    + ",C.EmailAddress"
                    + ",C.RedFlag"
                    + ",(SELECT TOP 1 DateArrival"
                        + " FROM SdReservations WITH (NOLOCK)"
                        + " WHERE SdReservations.ContactID=C.ContactID"
                        + " ORDER BY DateArrival Desc)"
                    + ",(SELECT COUNT(*) FROM SdReservations WITH (NOLOCK)"
                        + " WHERE SdReservations.ContactID=C.ContactID"
                        + " AND SdReservations.IsActive= "
                        + DatabaseHandler.SQLBoolean(true)
                        + ")"
                    + ",C.ContactID"
                    + " FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) "
                    + getWhereSQLStr() + " ORDER BY YEAR(C.Birthdate) ASC";
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler("");
                }
                // pDBTran is passed on so that the query runs inside the caller's transaction when
                // one is given.
                DB.CreateCommand(SQLstr, pDBTran);
                DB.SetCommandTimeout(0); // no timeout
                DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                // This becomes the last second of the end day; for example, 10 March 14:00 gives
                // 10 March 23:59:59.
                DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.Date.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
                DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        BirthdaysStruct b = new BirthdaysStruct();

                        string firstName = await DB.SQLGetString(SQLdta, 0);
                        string LastName = await DB.SQLGetString(SQLdta, 1);
                        b.GuestName = firstName + " " + LastName;
                        b.BirthDate = await DB.SQLGetDateTime(SQLdta, 2);
                        // Age is the difference in calendar years only. Someone born in 1990 shows
                        // 34 for any current date in 2024, whether or not the birthday has passed
                        // yet.
                        b.Age = Methods.GetCurrentDate().Year - b.BirthDate.Year;
                        string emailAddr = await DB.SQLGetString(SQLdta, 3);
                        b.EmailAddress = emailAddr;
                        // The red-flag column is read directly, with no null check, and is turned
                        // into the text "Yes" or "No".
                        b.BlackListed = (SQLdta.GetBoolean(4) ? "Yes" : "No");
                        b.LastVisitDate = await DB.SQLGetDateTime(SQLdta, 5);
                        int visits = await DB.SQLGetId(SQLdta, 6);
                        // The active-reservation count is narrowed to a 16-bit value. A count
                        // above 32767 throws, and the catch below turns that into the "Could not
                        // load Birthdays" exception.
                        b.Visits = Convert.ToInt16(visits);
                        // The visits variable is reused here to hold the contact ID from column 7.
                        visits = await DB.SQLGetId(SQLdta, 7);
                        b.ContactID = visits;
                        birthdays.Add(b);
                        b = new BirthdaysStruct();
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not load Birthdays", ex);
                // The error is logged and then rethrown wrapped, unlike Exist, which returns
                // false.
                throw new Exception("Could not load Birthdays", ex);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            return birthdays;
        }
        /// <summary>
        /// This range filter skips contacts with no birthdate and contact 1, and keeps only
        /// contacts whose birth year is at least two years before the current year.
        /// </summary>
        private static string getWhereSQLStr()
        {
            string retStr = " WHERE C.Birthdate IS NOT NULL"
               + " AND C.ContactID<>" + (1).ToString()
               + " AND IsActive=" + DatabaseHandler.SQLBoolean(true)
               + " AND ( (DATEPART(Year, @CurrentDate) - DATEPART(Year, C.Birthdate)) > 1 "
                + " AND FORMAT(C.Birthdate, 'MMdd') BETWEEN FORMAT(@StartDate, 'MMdd') AND FORMAT(@EndDate, 'MMdd')"
                + ")";
            return retStr;
        }

        private static string getCurrentWhereSQLStr()
        {
            string CalcDBYears = "(DATEPART(Year, @CurrentDate) - DATEPART(Year, C.Birthdate))";
            string selDate = "@CurrentDate";
            string retStr = " WHERE C.Birthdate IS NOT NULL"
               + " AND C.ContactID<>" + (1).ToString()
               + " AND IsActive=" + DatabaseHandler.SQLBoolean(true)
               + " AND ( (" + CalcDBYears + " > 1) "
                    + "AND DATEPART(MONTH,"+ selDate +")=DATEPART(MONTH, C.Birthdate) "
                    + "AND DATEPART(DAY,"+ selDate +")=DATEPART(DAY, C.Birthdate)"
                + ")";
            return retStr;
        }

    }
}
