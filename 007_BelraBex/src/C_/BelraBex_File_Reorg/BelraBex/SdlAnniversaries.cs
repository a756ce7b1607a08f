/*
 * Finds active contacts, other than the default contact, whose anniversary date falls on today's
 * month and day or within a month-day range. Exist checks today only and logs any failure and
 * returns false. GetAnniversaries lists matching contacts with their latest arrival date, active
 * reservation count and years since the anniversary, and wraps failures in an exception. Both
 * build their WHERE clauses from the two private helpers and read from the shared contacts table
 * name returned by SdlCache.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Generic;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public class SdlAnniversaries
    {
        #region Public

        /// <summary>
        /// Returns true when at least one contact's anniversary month and day equal the current
        /// date's.
        /// </summary>
        public static async Task<bool> Exist()
        {
            try
            {
                // The CASE EXISTS query always yields one row holding 1 or 0.
                string SQLStr = " SELECT CASE WHEN EXISTS ( SELECT 1 FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) " + getCurrentWhereSQLStr() + ") THEN 1 ELSE 0 END;";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // If no row is read, control falls through to return false.
                        if (await SQLdta.ReadAsync())
                        {
                            return ((await DB.SQLGetId(SQLdta, 0) > 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not check Anniversaries exist", ex);
            }
            return false;
        }

        /// <summary>
        /// The year of both dates is ignored in the filter; only their month and day are compared.
        /// </summary>
        public static async Task<List<AnniversariesStruct>> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            List<AnniversariesStruct> birthdays = new List<AnniversariesStruct>();

            try
            {
                string SQLStr = " SELECT C.Firstname,C.Lastname,C.AnniversaryDate,C.EmailAddress,C.RedFlag,";
                // Latest arrival date across all of the contact's reservations, active or not.
                SQLStr += "(SELECT TOP 1 DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ContactID=C.ContactID ORDER BY DateArrival Desc),";
                // Only active reservations are counted as visits.
                SQLStr += "(SELECT COUNT(*) FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ContactID=C.ContactID AND SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) + "),";
                SQLStr += "C.ContactID";
                SQLStr += " FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) " + getWhereSQLStr();
                // Sorted by anniversary year ascending, so the earliest years come first. Order
                // within a year is not set.
                SQLStr += " ORDER BY YEAR(C.AnniversaryDate) ASC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLStr);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    // The end bound is moved to the last second of pEndDate. The MMdd comparison
                    // ignores the time, so this does not change which rows match.
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            AnniversariesStruct item = new AnniversariesStruct();
                            item.GuestName = (await DB.SQLGetString(SQLdta, 0)) + " " + (await DB.SQLGetString(SQLdta, 1));
                            var AnniversaryDate = (await DB.SQLGetDateTime(SQLdta, 2));
                            item.AnniversaryDate = AnniversaryDate;
                            var currentYear = Methods.GetCurrentDate().Year;
                            // Age uses only the years: current year minus anniversary year,
                            // whether or not the day has passed yet.
                            item.Age = currentYear - AnniversaryDate.Year;
                            item.EmailAddress = (await DB.SQLGetString(SQLdta, 3));
                            // GetBoolean is called directly on column 4, turning it into "Yes" or
                            // "No".
                            item.BlackListed = SQLdta.GetBoolean(4) ? "Yes" : "No";
                            item.LastVisitDate = (await DB.SQLGetDateTime(SQLdta, 5));
                            // The reservation count is narrowed to Int16.
                            item.Visits = Convert.ToInt16(await DB.SQLGetId(SQLdta, 6));
                            item.ContactID = (await DB.SQLGetId(SQLdta, 7));
                            birthdays.Add(item);
                            item = new AnniversariesStruct();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Anniversaries", ex);
            }

            return birthdays;
        }

        #endregion

        #region Support

        /// <summary>
        /// FORMAT turns each date into an MMdd string, and BETWEEN compares those strings. When the
        /// start's MMdd is later than the end's, as for a range crossing the new year, BETWEEN
        /// matches no rows. The default contact is excluded by the literal ID 1.
        /// </summary>
        private static string getWhereSQLStr()
        {
            return @" WHERE 
							C.AnniversaryDate IS NOT NULL 
							AND C.ContactID <> 1 
							AND IsActive = 1 
							AND FORMAT(C.AnniversaryDate, 'MMdd')
							    BETWEEN FORMAT(@StartDate, 'MMdd')
							        AND FORMAT(@EndDate, 'MMdd')";
        }

        private static string getCurrentWhereSQLStr()
        {
            return " WHERE C.AnniversaryDate IS NOT NULL AND C.ContactID<>" + ((int)MasterIdTypes.Contacts_DefaultContactID).ToString() + " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ( DATEPART(MONTH,@CurrentDate)=DATEPART(MONTH, C.AnniversaryDate) AND DATEPART(DAY,@CurrentDate)=DATEPART(DAY, C.AnniversaryDate))";
        }

        #endregion
    }
}
