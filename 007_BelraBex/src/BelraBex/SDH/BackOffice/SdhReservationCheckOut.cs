/*
 * Supports a reservation check-out workflow. Search and GetDepartures each run a query that
 * returns only the IDs of active, checked-in reservations that are not no-shows and have linked
 * contacts, then pass those IDs to SdhReservation.Load to build the full models. Save writes the
 * guest's email to the shared contacts table and, only when that write changed a row, moves the
 * reservation to the checked-out status with the given remarks. Each method opens and disposes its
 * own database handler. SdlCache supplies the shared contacts table name and the venue ID used for
 * logging. Failures are logged and rethrown wrapped in a new Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
namespace BelraBex
{
    /// <summary>
    /// Holds no state: apart from the empty constructor, every member is static.
    /// </summary>
    public class SdhReservationCheckOut
    {

        public SdhReservationCheckOut()
        {
        }
        /// <summary>
        /// Returns the same model instance, with Saved reporting the outcome. Saved ends true only
        /// when the email update and the reservation update each changed at least one row. For
        /// example, ContactID 1, ContactID 0 or an empty EmailAddress skips the email step and
        /// leaves Saved false, so the reservation is never set to checked out.
        /// </summary>
        public static async Task<SdhReservationCheckOutModel> Save(SdhReservationCheckOutModel pModel)
        {
            pModel.Saved = false;

            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    string strsql;

                    // ContactID 1 is excluded along with non-positive IDs, so that contact's email
                    // is never written by this method.
                    if (!string.IsNullOrEmpty(pModel.EmailAddress) && pModel.ContactID > 0 && pModel.ContactID != 1)
                    {
                        strsql = "UPDATE " + SdlCache.GetSharedTableName("SdContacts") +
                        " SET EmailAddress=@EmailAddress" +
                        " WHERE ContactID=@ContactID";
                        DB.CreateCommand(strsql);
                        DB.AddParameter("@EmailAddress", DbType.String, await Tables.SQLStringParm("SdContacts", "EmailAddress", pModel.EmailAddress, true), ParameterDirection.Input);
                        DB.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactID), ParameterDirection.Input);
                        pModel.Saved = await DB.ExecuteNonQuery() > 0;
                    }

                    // The status change depends on the email update having succeeded; moving this
                    // block ahead of it would let a reservation be checked out without its email
                    // being recorded.
                    if (pModel.Saved)
                    {
                        if (pModel.ReservationID > 0)
                        {
                            strsql =
                            "UPDATE SdReservations" +
                            " SET ReservationStatusID = @ReservationStatusID " +
                                ",Remarks=@Remarks" +
                            " WHERE ReservationID=@ReservationID";
                            DB.CreateCommand(strsql);
                            DB.AddParameter("@Remarks", DbType.String, pModel.Remarks, ParameterDirection.Input);
                            DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pModel.ReservationID), ParameterDirection.Input);
                            //CheckedOut = 4
                            DB.AddParameter("@ReservationStatusID", DbType.Int32, (int)Infrastructure.Common.Enums.LordaliaReservationStatus.CheckedOut, ParameterDirection.Input);
                            pModel.Saved = await DB.ExecuteNonQuery() > 0;
                        }
                        else
                        {
                            // By this point the email update has already been executed, so a
                            // missing reservation ID reports Saved false even though the contact
                            // row was changed.
                            pModel.Saved = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SDL_Exception, "", ex);
                throw new Exception("Error while checking out !", ex);
            }
            return pModel;
        }

        /// <summary>
        /// Finds checked-in reservations for one guest that are due to leave by today.
        /// pSearchString may be a folio (reservation or group reservation) number, a room (product)
        /// name or a web reference, and pLastName must exactly equal the last name of a linked
        /// contact. Both arguments are dereferenced before the try block, so a null throws without
        /// being logged.
        /// </summary>
        public static async Task<List<SdhReservationModel>> Search(string pSearchString, string pLastName)
        {
            var resers = new List<SdhReservationModel>();
            var resIDs = new List<int>();
            ReservationCheckInOutSearchStruct CheckoutStruct = default(ReservationCheckInOutSearchStruct);
            // A non-numeric search string gives folio -1. For example, "1204" yields folio 1204
            // and also room and web reference "1204". "A12" yields folio -1 with room and web
            // reference "A12". The ORs in the query let any one of these match.
            CheckoutStruct.FolioNumber = int.TryParse(pSearchString, out int folioNumber) ? folioNumber : -1;
            CheckoutStruct.RoomNumber = pSearchString.ToString().Trim();
            CheckoutStruct.WebReference = pSearchString.ToString().Trim();
            CheckoutStruct.GuestLastName = pLastName.ToString().Trim();


            try
            {
                // DATEADD(day, DATEDIFF(day, 0, @CurrentDate), 0) truncates the current date to
                // midnight, so DateDepart must fall on or before the start of today; overdue
                // reservations that are still checked in are included. The room subquery compares
                // SdlProducts.Name, and if several products share that name SQL Server raises an
                // error because the subquery returns more than one row.
                string sqlString = @"SELECT  ReservationID FROM SdReservations WITH (NOLOCK)" +
                " WHERE (ReservationID=@ReservationID OR Group_ReservationID=@ReservationID OR ProductID = (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE Name=@ProductID) OR WebResNumber=@WebResNumber)" +
                " AND IsActive=@IsActive AND NoShow=@NoShow AND ReservationStatusID = @ReservationStatusID" +
                " AND DateDepart <= (DATEADD(day, DATEDIFF(day, 0, @CurrentDate), 0))" +
                " AND SdReservations.ReservationID IN" +
                " (SELECT DISTINCT(ResCont.ReservationID) FROM SxReservationContacts AS ResCont WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " AS Contacts WITH (NOLOCK) ON Contacts.ContactID = ResCont.ContactID" +
                " WHERE ResCont.ReservationID=SdReservations.ReservationID" +
                " AND Contacts.Lastname = @GuestLastName)";

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlString);
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(CheckoutStruct.FolioNumber), ParameterDirection.Input);
                    DB.AddParameter("@ProductID", DbType.String, CheckoutStruct.RoomNumber, ParameterDirection.Input);
                    DB.AddParameter("@WebResNumber", DbType.String, CheckoutStruct.WebReference, ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.String, DatabaseHandlers.DatabaseHandler.SQLBoolean(true), ParameterDirection.Input);
                    DB.AddParameter("@NoShow", DbType.String, DatabaseHandlers.DatabaseHandler.SQLBoolean(false), ParameterDirection.Input);
                    DB.AddParameter("@ReservationStatusID", DbType.Int32, (int)Infrastructure.Common.Enums.LordaliaReservationStatus.CheckedIn, ParameterDirection.Input);
                    DB.AddParameter("@GuestLastName", DbType.String, CheckoutStruct.GuestLastName, ParameterDirection.Input);
                    // Only column 0, the reservation ID, is read here; the full reservation data
                    // comes from SdhReservation.Load.
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            resIDs.Add(SQLdta.GetInt32(0));
                        }
                    }
                }

                // Load is skipped for an empty ID list, so a search with no matches returns an
                // empty list rather than null.
                if (resIDs.Count > 0)
                {
                    resers = await SdhReservation.Load(resIDs);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SDL_Exception, "Error while Searching Reservations for Check Out App !", ex);
                throw new Exception("Error while Searching Reservations for Check Out App !", ex);
            }

            return resers;
        }

        /// <summary>
        /// Lists active, checked-in reservations that are not no-shows and whose DateDepart equals
        /// pDate. The test is equality on a DateTime, so pDate's time component must match the
        /// stored value exactly. The contact subquery only requires at least one linked contact,
        /// with no name filter.
        /// </summary>
        public static async Task<List<SdhReservationModel>> GetDepartures(DateTime pDate)
        {
            var resers = new List<SdhReservationModel>();
            var reservationIDs = new List<int>();

            try
            {
                string sqlString = @"SELECT  ReservationID FROM SdReservations WITH (NOLOCK)" +
                " WHERE DateDepart=@Date" +
                " AND IsActive=@IsActive AND NoShow=@NoShow AND ReservationStatusID = @ReservationStatusID" +
                " AND SdReservations.ReservationID IN" +
                " (SELECT DISTINCT(ResCont.ReservationID) FROM SxReservationContacts AS ResCont WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " AS Contacts WITH (NOLOCK) ON Contacts.ContactID = ResCont.ContactID" +
                " WHERE ResCont.ReservationID=SdReservations.ReservationID)";

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlString);
                    DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.String, DatabaseHandlers.DatabaseHandler.SQLBoolean(true), ParameterDirection.Input);
                    DB.AddParameter("@NoShow", DbType.String, DatabaseHandlers.DatabaseHandler.SQLBoolean(false), ParameterDirection.Input);
                    DB.AddParameter("@ReservationStatusID", DbType.Int32, (int)Infrastructure.Common.Enums.LordaliaReservationStatus.CheckedIn, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // A null or row-less reader leaves reservationIDs empty, so the method
                        // returns an empty list.
                        if (SQLdta != null && SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                reservationIDs.Add(SQLdta.GetInt32(0));
                            }
                        }
                    }
                }

                if (reservationIDs.Count > 0)
                {
                    resers = await SdhReservation.Load(reservationIDs);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SDL_Exception, "Error while Loading Departure Reservations for Check Out App !", ex);
                throw new Exception("Error while Loading Departure Reservations for Check Out App !", ex);
            }

            return resers;
        }
    }
}
