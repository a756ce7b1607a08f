/*
 * Reads and writes clock-in and clock-out rows of the SdTimeAndAttendance table and maps each row
 * onto a TimeAndAttendanceModel. Two readers return either one user's latest row or every row
 * whose clock-in falls in a date range. Saving inserts or updates a list of models inside one
 * transaction. For updates, the list first passes through resolveConflicts, which compares each
 * model with its stored row. DateTime.MinValue and any value on DateTime.MaxValue's calendar day
 * are written as the SqlDateTime bounds. A clock-out on that maximum day is treated as not yet
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Linq;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Static data access for time and attendance records. Each method opens its own IDatabase
    /// handler, so the methods share no state between calls.
    /// </summary>
    public class TimeAndAttendance
    {

        ///<Summary>
        ///Get ClockIn and ClockOut times per users
        ///</Summary>
        public static async Task<TimeAndAttendanceModel> GetClockInOutPerUsers(int pUserID)
        {
            // The model is created before the query, so a user with no rows gets back a default
            // model instead of null.
            TimeAndAttendanceModel Users = new TimeAndAttendanceModel();
            try
            {
                // TOP 1 with ORDER BY DateTimeClockin DESC picks the user's most recent clock-in.
                // The column order fixes the ordinals 0 to 11 that the reader uses below.
                string sSQL = "SELECT TOP 1 TimeAndAttendanceID,UserID ,DateTimeClockin ,DateTimeClockout ,ClockOutUserID ,ChangedClockInUserID ,ChangedClockOutUserID ,ClockinChangedDate ,ClockoutChangedDate ,OriginalClockInDate ,OriginalClockOutDate ,Rate " +
                    " FROM SdTimeAndAttendance WITH (NOLOCK)" +
                    " WHERE UserID=" + pUserID.ToString() + 
                    " ORDER BY DateTimeClockin DESC";

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sSQL);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))

                    if (await SQLdta.ReadAsync())
                    {
                        Users.TimeAndAttendanceID = SQLdta.GetInt32(0);
                        Users.UserID = SQLdta.GetInt32(1);
                        Users.DateTimeClockin = await DB.SQLGetDateTime(SQLdta, 2);
                        Users.DateTimeClockout = await DB.SQLGetDateTime(SQLdta, 3);
                        // Nullable user ID columns become -1 when NULL, so callers test for -1
                        // instead of null.
                        Users.ClockOutUserID = await SQLdta.IsDBNullAsync(4) ? -1 : SQLdta.GetInt32(4);
                        Users.ChangedClockInUserID = await SQLdta.IsDBNullAsync(5) ? -1 : SQLdta.GetInt32(5);
                        Users.ChangedClockOutUserID = await SQLdta.IsDBNullAsync(6) ? -1 : SQLdta.GetInt32(6);
                        Users.ClockinChangedDate = await DB.SQLGetDateTime(SQLdta, 7);
                        Users.ClockoutChangedDate = await DB.SQLGetDateTime(SQLdta, 8);
                        Users.OriginalClockInDate = await DB.SQLGetDateTime(SQLdta, 9);
                        Users.OriginalClockOutDate = await DB.SQLGetDateTime(SQLdta, 10);
                        // Unlike LoadAllClockedInUsers, the stored Rate is read as is, with no
                        // fallback to the user's hourly rate.
                        Users.Rate = await DB.SQLGetDecimal(SQLdta,11);
                    }
                }
            }
            catch (Exception Ex)
            { throw new Exception("Error loading data", Ex); }
            return Users;
        }

        /// <summary>
        /// Returns every attendance row whose clock-in lies between the start of pStartDate's day
        /// and the last second of pEndDate's day, newest clock-in first.
        /// </summary>
        public static async Task<List<TimeAndAttendanceModel>> LoadAllClockedInUsers(DateTime pStartDate, DateTime pEndDate)
        {
            List<TimeAndAttendanceModel> users = new List<TimeAndAttendanceModel>();
            try
            {
                // When a row's Rate is NULL, ISNULL substitutes the PerHourRate of the matching
                // SdUsers row. The returned Rate therefore reflects the user's current rate for
                // such rows.
                string sSQL =
                    "SELECT U.TimeAndAttendanceID,U.UserID ,U.DateTimeClockin ,U.DateTimeClockout ,U.ClockOutUserID ,U.ChangedClockInUserID ,U.ChangedClockOutUserID ,U.ClockinChangedDate ,U.ClockoutChangedDate ,U.OriginalClockInDate ,U.OriginalClockOutDate ,ISNULL(U.Rate, (SELECT SdUsers.PerHourRate FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=U.UserID)) " +

                    "FROM SdTimeAndAttendance U WITH (NOLOCK)  " +
                    "WHERE U.DateTimeClockin != @MaxDate AND U.DateTimeClockin >= @StartDate AND U.DateTimeClockin <= @EndDate " +
                    "ORDER BY U.DateTimeClockin DESC";

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sSQL);

                    // Rows whose clock-in equals SqlDateTime.MaxValue are excluded, so the
                    // maximum-value marker is never reported as a real clock-in.
                    DB.AddParameter("@MaxDate", DbType.DateTime, SqlDateTime.MaxValue, ParameterDirection.Input);
                    // Taking .Date drops the time part, so the range starts at midnight whatever
                    // time the caller passes.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    // Extends the end bound to the last whole second of the day. For example, an
                    // end date at 14:30 becomes 23:59:59 on the same day, so clock-ins that
                    // afternoon and evening are included.
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))

                        while (await SQLdta.ReadAsync())
                        {
                            // Each row becomes a new model with the same mapping as
                            // GetClockInOutPerUsers. NULL user ID columns become -1.
                            users.Add(new TimeAndAttendanceModel()
                            {
                                TimeAndAttendanceID = SQLdta.GetInt32(0),
                                UserID = SQLdta.GetInt32(1),
                                DateTimeClockin = await DB.SQLGetDateTime(SQLdta, 2),
                                DateTimeClockout = await DB.SQLGetDateTime(SQLdta, 3),
                                ClockOutUserID = await SQLdta.IsDBNullAsync(4) ? -1 : SQLdta.GetInt32(4),
                                ChangedClockInUserID = await SQLdta.IsDBNullAsync(5) ? -1 : SQLdta.GetInt32(5),
                                ChangedClockOutUserID = await SQLdta.IsDBNullAsync(6) ? -1 : SQLdta.GetInt32(6),
                                ClockinChangedDate = await DB.SQLGetDateTime(SQLdta, 7),
                                ClockoutChangedDate = await DB.SQLGetDateTime(SQLdta, 8),
                                OriginalClockInDate = await DB.SQLGetDateTime(SQLdta, 9),
                                OriginalClockOutDate = await DB.SQLGetDateTime(SQLdta, 10),
                                Rate = await DB.SQLGetDecimal(SQLdta,11)
                            });
                        }
                }
            }
            catch (Exception ex)
            { throw new Exception("Error loading data", ex); }
            // An empty list, never null, is returned when no rows match.
            return users;
        }

        #region Save

        /// <Summary>
        /// If pUpdate is true the data wil be modified otherwise inserted into Database
        /// If pActiveUserID is not -1 the user is causing this change in Time and Attendace
        /// </Summary>
        public static async Task<List<TimeAndAttendanceModel>> SaveUserTimeAndAttendance(List<TimeAndAttendanceModel> pUserInfo, bool pUpdate, int pActiveUserID)
        {
            // Updates are reconciled against the stored rows first. The list returned here can be
            // shorter than the one passed in, because only models whose TimeAndAttendanceID exists
            // in the table are kept.
            if (pUpdate)
                pUserInfo = await resolveConflicts(pUserInfo);

            // One handler and one transaction cover every model in the list. Both are disposed in
            // the finally block.
            IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");

            DbTransaction dbTran = await DB.BeginTransaction();

            try
            {
                foreach (var model in pUserInfo)
                {
                    if (model.UserID <= 0)
                        return pUserInfo;

                    string sSQL;
                    // pUpdate selects an UPDATE keyed on UserID and TimeAndAttendanceID or an
                    // INSERT. The date values and Rate go in as parameters, and the IDs are built
                    // into the SQL text through DBUtils.SQLSetIdStr.
                    if (pUpdate)
                    {
                        sSQL = "UPDATE SdTimeAndAttendance SET UserID=" + DBUtils.SQLSetIdStr(model.UserID) +
                                          " ,DateTimeClockin=@DateTimeClockin" +
                                          " ,DateTimeClockout=@DateTimeClockout" +
                                          " ,ClockOutUserID=" + DBUtils.SQLSetIdStr(model.ClockOutUserID) +
                                          " ,ChangedClockInUserID=" + DBUtils.SQLSetIdStr(model.ChangedClockInUserID) +
                                          " ,ChangedClockOutUserID=" + DBUtils.SQLSetIdStr(model.ChangedClockOutUserID) +
                                          " ,ClockinChangedDate=@ClockinChangedDate" +
                                          " ,ClockoutChangedDate=@ClockoutChangedDate" +
                                          " ,OriginalClockInDate=@OriginalClockInDate" +
                                          " ,OriginalClockOutDate=@OriginalClockOutDate" +
                                          " ,Rate=@Rate" +
                                          " WHERE UserID=" + model.UserID +
                                          "AND TimeAndAttendanceID=" + model.TimeAndAttendanceID;
                    }
                    else
                    {
                        // An insert takes its key from the SdTimeAndAttendance sequence and writes
                        // it back onto the model, so the caller sees the new ID in the returned
                        // list.
                        model.TimeAndAttendanceID = await SdlSequence.GetNextValue("SdTimeAndAttendance");

                        sSQL = "INSERT INTO SdTimeAndAttendance (" +
                                    "TimeAndAttendanceID" +
                                    ",UserID" +
                                    ",DateTimeClockin" +
                                    ",DateTimeClockout" +
                                    ",ClockOutUserID" +
                                    ",ChangedClockInUserID" +
                                    ",ChangedClockOutUserID" +
                                    ",ClockinChangedDate" +
                                    ",ClockoutChangedDate" +
                                    ",OriginalClockInDate" +
                                    ",OriginalClockOutDate" +
                                    ",Rate)" +
                            " VALUES (" +
                                    model.TimeAndAttendanceID +
                                    "," + DBUtils.SQLSetIdStr(model.UserID) +
                                    ",@DateTimeClockin" +
                                    ",@DateTimeClockout" +
                                    "," + DBUtils.SQLSetIdStr(model.ClockOutUserID) +
                                    "," + DBUtils.SQLSetIdStr(model.ChangedClockInUserID) +
                                    "," + DBUtils.SQLSetIdStr(model.ChangedClockOutUserID) + 
                                    ",@ClockinChangedDate" +
                                    ",@ClockoutChangedDate" +
                                    ",@OriginalClockInDate" +
                                    ",@OriginalClockOutDate" +
                                    ",@Rate)";
                    }

                    // Every statement is created on the shared transaction, so all rows of the
                    // batch are written on one connection.
                    DB.CreateCommand(sSQL, dbTran);

                    // DateTime.MinValue lies below the range SQL datetime accepts, so it is sent
                    // as SqlDateTime.MinValue. The same mapping applies to the other clock-in
                    // style dates below.
                    DB.AddParameter("@DateTimeClockin", DbType.DateTime,
                        (model.DateTimeClockin == DateTime.MinValue) ? SqlDateTime.MinValue : model.DateTimeClockin,
                        ParameterDirection.Input);

                    // The comparison uses only year, month and day, so a value anywhere on
                    // DateTime.MaxValue's calendar day, whatever its time, is stored as
                    // SqlDateTime.MaxValue. The same rule covers the other two clock-out dates.
                    DB.AddParameter("@DateTimeClockout", DbType.DateTime,
                        model.DateTimeClockout.ToString("yyyy MM dd") == DateTime.MaxValue.ToString("yyyy MM dd")
                            ? SqlDateTime.MaxValue
                            : model.DateTimeClockout,
                        ParameterDirection.Input);

                    DB.AddParameter("@ClockinChangedDate", DbType.DateTime,
                        (model.ClockinChangedDate == DateTime.MinValue) ? SqlDateTime.MinValue : model.ClockinChangedDate,
                        ParameterDirection.Input);

                    DB.AddParameter("@ClockoutChangedDate", DbType.DateTime,
                        model.ClockoutChangedDate.ToString("yyyy MM dd") == DateTime.MaxValue.ToString("yyyy MM dd")
                            ? SqlDateTime.MaxValue
                            : model.ClockoutChangedDate,
                        ParameterDirection.Input);

                    DB.AddParameter("@OriginalClockInDate", DbType.DateTime,
                        (model.OriginalClockInDate == DateTime.MinValue) ? SqlDateTime.MinValue : model.OriginalClockInDate,
                        ParameterDirection.Input);

                    DB.AddParameter("@OriginalClockOutDate", DbType.DateTime,
                        model.OriginalClockOutDate.ToString("yyyy MM dd") == DateTime.MaxValue.ToString("yyyy MM dd")
                            ? SqlDateTime.MaxValue
                            : model.OriginalClockOutDate,
                        ParameterDirection.Input);

                    // A negative rate is stored as 0. Zero and positive rates pass through
                    // unchanged.
                    DB.AddParameter("@Rate",DbType.Decimal, (model.Rate < 0) ? 0 : model.Rate,ParameterDirection.Input);

                    // Saved is true only when the statement affected at least one row. An UPDATE
                    // whose UserID and TimeAndAttendanceID match nothing leaves Saved false.
                    model.Saved = (await DB.ExecuteNonQuery() > 0);

                    // The first model that saves nothing rolls back the transaction, which undoes
                    // the earlier rows of this batch too, and ends the loop.
                    if (!model.Saved)
                    {
                        dbTran.Rollback();
                        break;
                    }

                    // When an acting user is given, each pass writes one activity entry per model
                    // in the list, through the same handler and transaction. Each entry names the
                    // acting user and the user whose times changed.
                    if(pActiveUserID != -1)
                        foreach (TimeAndAttendanceModel tOutModel in pUserInfo)
                            await SdlActivityLog.AddActivity(SdlUser.GetUserFirstLastName(pActiveUserID) + " changed Time & Attendance Clockin/out times for " + SdlUser.GetUserFirstLastName(tOutModel.UserID)
                                , ActivityCategory.DatabaseChange, pActiveUserID, pActiveUserID, DB, dbTran);
                }

                dbTran.Commit();
            }
            catch (Exception Ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,LordaliaLogType.Error,"",Ex);
                // After a commit or rollback the transaction reports a null Connection, so this
                // check rolls back only a transaction that is still open.
                if (dbTran?.Connection != null)
                    dbTran.Rollback();
                // The error is logged against the active venue before the wrapped exception is
                // thrown to the caller.
                throw new Exception("Could not save Time and Attendances", Ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return pUserInfo;
        }

    /// <summary>
    /// Loads the stored rows for the given IDs and returns the matching input models. A model that
    /// still has an open clock-out is aligned with a row that has already been clocked out.
    /// </summary>
    static async Task<List<TimeAndAttendanceModel>> resolveConflicts(List<TimeAndAttendanceModel> pUserInfo)
        {
            List<TimeAndAttendanceModel> results = new List<TimeAndAttendanceModel>();
            List<TimeAndAttendanceModel> actualuserInfo = new List<TimeAndAttendanceModel>();

            // IDs are joined as text into the IN list. Duplicate IDs match the same stored row,
            // and each duplicate model is still returned.
            string[] pIDs = pUserInfo.Select(T => T.TimeAndAttendanceID.ToString()).ToArray();

            string sSQL = "SELECT TimeAndAttendanceID,UserID ,DateTimeClockin ,DateTimeClockout ,ClockOutUserID ,ChangedClockInUserID ,ChangedClockOutUserID ,ClockinChangedDate ,ClockoutChangedDate ,OriginalClockInDate ,OriginalClockOutDate ,Rate " +
                        " FROM SdTimeAndAttendance WITH (NOLOCK)" +
                        " WHERE TimeAndAttendanceID IN(" + string.Join(",", pIDs) + ")";

            try
            {
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sSQL);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))

                    while (await SQLdta.ReadAsync())
                    {
                        // Stored rows are mapped exactly as in the readers, so the comparison
                        // below works on the same sentinel values.
                        TimeAndAttendanceModel tUserAttendance = new TimeAndAttendanceModel()
                        {
                            TimeAndAttendanceID = SQLdta.GetInt32(0),
                            UserID = SQLdta.GetInt32(1),
                            DateTimeClockin = await DB.SQLGetDateTime(SQLdta, 2),
                            DateTimeClockout = await DB.SQLGetDateTime(SQLdta, 3),
                            ClockOutUserID = await SQLdta.IsDBNullAsync(4) ? -1 : SQLdta.GetInt32(4),
                            ChangedClockInUserID = await SQLdta.IsDBNullAsync(5) ? -1 : SQLdta.GetInt32(5),
                            ChangedClockOutUserID = await SQLdta.IsDBNullAsync(6) ? -1 : SQLdta.GetInt32(6),
                            ClockinChangedDate = await DB.SQLGetDateTime(SQLdta, 7),
                            ClockoutChangedDate = await DB.SQLGetDateTime(SQLdta, 8),
                            OriginalClockInDate = await DB.SQLGetDateTime(SQLdta, 9),
                            OriginalClockOutDate = await DB.SQLGetDateTime(SQLdta, 10),
                            Rate = await DB.SQLGetDecimal(SQLdta, 11)
                        };

                        actualuserInfo.Add(tUserAttendance);
                    }
                }

                // Results follow the order in which the stored rows are read. Input models with no
                // stored row are dropped.
                foreach (var first in actualuserInfo)
                {
                    foreach (var second in pUserInfo)
                    {
                        if (first.TimeAndAttendanceID == second.TimeAndAttendanceID)
                        {
                            // Only stored rows whose clock-out is already a real time can change
                            // the incoming model.
                            if ((SqlDateTime)first.DateTimeClockout != SqlDateTime.MaxValue)
                            {
                                // The incoming clock-out still lies on DateTime.MaxValue's day,
                                // meaning the caller has not recorded a clock-out.
                                if (second.DateTimeClockout.ToString("yyyy MM dd") == DateTime.MaxValue.ToString("yyyy MM dd"))
                                {
                                    // An incoming clock-in at or after the stored one is moved to
                                    // the stored clock-out. For example, stored 08:00 to 16:00
                                    // with an incoming open 09:00 gives 16:00 to 16:00. An
                                    // incoming 07:00 keeps 07:00 and ends at 16:00.
                                    if (second.DateTimeClockin >= first.DateTimeClockin)
                                        second.DateTimeClockin = first.DateTimeClockout;

                                    second.DateTimeClockout = first.DateTimeClockout;    
                                }
                            }

                            // Every matched input model is added, whether or not it was changed.
                            results.Add(second);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not load time and attendances",ex);
                // A bare throw passes the original exception and stack trace on to
                // SaveUserTimeAndAttendance, which logs it again and wraps it.
                throw;
            }
            return results;
        }

        #endregion
    }
}
