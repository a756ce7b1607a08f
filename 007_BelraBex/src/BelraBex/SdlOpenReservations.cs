/*
 * Tracks which user holds a reservation open by keeping rows in the SsOpenReservations table, each
 * linking a reservation ID and its group folio to a user ID. ReservationExist decides whether
 * another user already holds a reservation and can hand it over to the active user by deleting
 * that user's row and inserting a new one through addReservation. addReservation checks
 * resAlreadyExist first, so the active user gets at most one row per reservation or group. Each
 * method opens and disposes its own database handler and wraps failures in a new Exception
 * carrying the original as the inner exception.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    using DatabaseHandlers;
    using Infrastructure.Common;
    using Infrastructure.Common.Models;
    using DatabaseHandlers.DatabaseInterface;

    public class SdlOpenReservations
    {        
        /// <summary>
        /// Returns true only when pUserID is positive and the reservation is left with that user.
        /// With pUserID 7 and pResetToActive false, it returns true without touching the database.
        /// With pResetToActive true, user 7's row is deleted and a row for pActiveUserID is
        /// inserted; the result is false if the insert succeeds and true if it does not. A pUserID
        /// of 0 or less inserts for the active user and always returns false.
        /// </summary>
        public static async Task<bool> ReservationExist(SdhReservationModel pRes, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            if ((pRes == null)||(pRes.ReservationID <= 0))
                return false;
            int lResID = pRes.ReservationID;
            if (pUserID > 0)
            {
                if (pResetToActive)
                {
                    //If it exist for another user or equal to active user then remove it and update it to active user                 
                    await RemoveReservation(lResID, pUserID);
                    
                    if(await addReservation(pRes, pActiveUserID))
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (await addReservation(pRes, pActiveUserID))
                {
                    return false;
                }
            }
            // Also reached when the insert is skipped or fails, so the result depends only on
            // whether a holder was passed in.
            return (pUserID > 0);
        }

        /// <summary>
        /// Returns the user ID of a row for this reservation that belongs to someone other than
        /// pActiveUserID, or -1 when no such row exists.
        /// </summary>
        public static async Task<int> GetUserID(int pResID, int pGroupResID, int pActiveUserID)
        {
            int lRetUserID = -1;
            try
            {
                using(IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    String lSqlStr = "SELECT UserID FROM SsOpenReservations WITH (NOLOCK)";
                    // A positive group ID matches on Group_ReservationID alone and ignores pResID.
                    if (pGroupResID > 0)
                    {
                        lSqlStr += " WHERE UserID!=" + pActiveUserID.ToString() +" AND Group_ReservationID=" + pGroupResID.ToString();
                    }
                    else
                    {
                        lSqlStr += " WHERE UserID!=" + pActiveUserID.ToString() + " AND ReservationID=" + pResID.ToString();
                    }
                    DB.CreateCommand(lSqlStr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Every matching row overwrites the result, so with several holders the
                        // last row read wins.
                        while (await SQLdta.ReadAsync())
                        {
                            lRetUserID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load user details", Ex);
            }

            return lRetUserID;
        }

        /// <summary>
        /// Returns false when the active user already has a matching row; otherwise returns true
        /// only if the insert reports exactly one affected row.
        /// </summary>
        private static async Task<bool> addReservation(SdhReservationModel pRes, int pActiveUserID)
        {
            if(await resAlreadyExist(pRes, pActiveUserID))
            {
                return false;   //Reservation is already saved for open reservation
            }
            if (pRes == null)
                return false;

            string lSqlStr;

            // The new row's OpenReservationID is taken from the shared sequence kept for this
            // table, not from the table itself.
            int lNextAlertValue = await SdlSequence.GetNextValue("SsOpenReservations");

            lSqlStr = "INSERT INTO SsOpenReservations (OpenReservationID,ReservationID,Group_ReservationID,UserID) VALUES (" +
                lNextAlertValue.ToString() + "," +
                DBUtils.SQLSetIdStr(pRes.ReservationID) + "," +
                DBUtils.SQLSetIdStr(pRes.GroupReservationFolio) + "," +
                DBUtils.SQLSetIdStr(pActiveUserID) + ")";

            IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            try
            {
                DB.CreateCommand(lSqlStr, null);
                Int32 lResult = await DB.ExecuteNonQuery(); 
                return (lResult == 1);
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not add user reservations", Ex);
            }
            finally
            {
                // The handler is created outside a using block, so it is disposed here on both
                // success and failure.
                DB?.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when pResID is 0 or less.
        /// </summary>
        public static async Task RemoveReservation(int pResID, int pUserID)
        {
            if (pResID > 0)
            {
                try
                {
                    // TOP(1) deletes at most one matching row, even if duplicate rows exist for
                    // the same reservation and user.
                    String lSqlStr = "DELETE TOP(1) FROM SsOpenReservations WHERE ReservationID=" + DBUtils.SQLSetIdParm(pResID) +
                        " AND UserID=" + DBUtils.SQLSetIdParm(pUserID);

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(lSqlStr, null);
                        await DB.ExecuteNonQuery();
                    }
                }
                catch (Exception Ex)
                {
                    throw new Exception("Could not remove reservation", Ex);
                }
            }
        }

        /// <summary>
        /// With a positive group folio, any row of the same group counts as existing. For example,
        /// with folio 12 and reservation 40, a row holding reservation 41 in group 12 for the same
        /// user gives true.
        /// </summary>
        public static async Task<bool> resAlreadyExist(SdhReservationModel pRes, int pActiveUserID)
        {
            if (pRes.GroupReservationFolio <= 0)
            {              
                return await DBUtils.Exists("SsOpenReservations", "WHERE ReservationID=" + pRes.ReservationID.ToString() + " AND UserID = " + pActiveUserID.ToString());
            }
            else
            {
                return await DBUtils.Exists("SsOpenReservations", "WHERE (ReservationID=" + pRes.ReservationID.ToString() + " OR Group_ReservationID=" + pRes.GroupReservationFolio.ToString() + " )  AND UserID = " + pActiveUserID.ToString());
            }

        }

        /// <summary>
        /// Deletes every row held by the given user, whatever the reservation or group.
        /// </summary>
        public static async Task RemoveUserReservations(int pActiveUserID)
        {
            try
            {
                String lSqlStr = "DELETE FROM SsOpenReservations WHERE UserID=" + DBUtils.SQLSetIdParm(pActiveUserID);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSqlStr, null);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not remove user reservations", Ex);
            }
        }

        /// <summary>
        /// Empties the whole table, clearing the entries of every user.
        /// </summary>
        public static async Task RemoveAllReservations()
        {
            try
            {
                String lSqlStr = "DELETE FROM SsOpenReservations";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSqlStr, null);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not remove reservations", Ex);
            }
        }
    }
}
