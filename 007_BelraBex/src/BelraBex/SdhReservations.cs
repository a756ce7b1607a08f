/*
 * Provides reservation data-access helpers that run SQL directly through a database handler. One
 * helper bulk checks out reservations that departed before a given date, setting each to ActiveOut
 * or CheckedOut and writing activity log entries in a single transaction. Others read reservations
 * and their account contacts into API models, find a reservation ID from a web reference, list
 * current 24-hour reservations with contact details, and pick out reservations whose contact has
 * no email address. Venue IDs for logging and for the models come from the shared
 * SdlCache.ActiveVenue. Most public methods open and dispose their own handler, while the private
 * contact loader reuses the one its caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Works in two phases: it first reads the candidate reservations outside any transaction,
        /// then opens one transaction for all status updates and log entries. The returned model
        /// counts newly ActiveOut and CheckedOut reservations. On any failure the error is logged,
        /// the transaction is rolled back and a wrapped exception is thrown, so the model is only
        /// returned after a commit.
        /// </summary>
        public static async Task<CheckedOutPastReservationsModel> CheckOutPastReservations(DateTime pDateDepart, int pActiveUserID)
        {
            DataTable dt = new DataTable();
            CheckedOutPastReservationsModel checkedOutReservations = new CheckedOutPastReservationsModel();
            // Each key is a new StringBuilder, so keys compare by reference and never collide,
            // even if two messages read the same; the value is the reservation ID the log entry
            // belongs to.
            Dictionary<System.Text.StringBuilder, int> activityLogs = new Dictionary<System.Text.StringBuilder, int>();
            DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            // Stays null during the first query, so the candidate read runs outside the
            // transaction.
            System.Data.Common.DbTransaction dbTran = null;
            try
            {
                // For each reservation, counts transactions that are not cancelled, are neither
                // accommodation nor discount expenses, are not payments, are not tied to an
                // account, and are not linked to a non-cancelled invoice. COALESCE turns "no such
                // transactions" into 0. Only active reservations are taken, and each must be
                // Provisional, Confirmed, InHouse or ActiveOut, depart before the cutoff, and have
                // a contact with HaveAccount set. Several account contacts can multiply the sum,
                // but only whether it exceeds zero is used.
                string sql = "SELECT R.ReservationID, R.ReservationStatusID, COALESCE(SUM(Uninvoiced), 0) AS TotalUninvoiced FROM SxReservationContacts C WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = C.ReservationID " +
                    "LEFT JOIN (SELECT T.ReservationID, COUNT(*) AS Uninvoiced FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SxInvoiceTransaction X WITH (NOLOCK) ON T.TransactionID = X.TransactionID LEFT JOIN SdInvoices I WITH (NOLOCK) ON X.InvoiceID = I.InvoiceID " +
                    "WHERE T.Cancel_TransactionID IS NULL AND (T.ExpenseTypeID IS NULL OR (T.ExpenseTypeID <> " + (int)ExpenseTypes.Accommodation + " AND T.ExpenseTypeID <> " + (int)ExpenseTypes.Discount + ")) AND T.PaymentTypeID IS NULL AND T.AccountID IS NULL " +
                    "AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND X.InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE i.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")) " +
                    "GROUP BY T.ReservationID) AS UninvoicedCount ON R.ReservationID = UninvoicedCount.ReservationID WHERE C.HaveAccount = " + DatabaseHandler.SQLBoolean(true) +
                    " AND C.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE (Group_ReservationID IS NOT NULL AND Group_ReservationID = R.ReservationID) OR ReservationID = R.ReservationID AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                    ") AND (ReservationStatusID IN (" + (int)ReservationStatuses.Provisional + ", " + (int)ReservationStatuses.Confirmed + ", " + (int)ReservationStatuses.InHouse + ", " + (int)ReservationStatuses.ActiveOut + ")) " +
                    "AND DateDepart < @DateDepart AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " GROUP BY R.ReservationID, R.ReservationStatusID;";
                DB.CreateCommand(sql, dbTran);
                DB.SetCommandTimeout(0);
                // Only the date part is sent, so the cutoff is midnight. For example, 15th 14:00
                // becomes 15th 00:00, and reservations departing on the 15th are not included.
                DB.AddParameter("@DateDepart", DbType.DateTime, pDateDepart.Date, ParameterDirection.Input);
                // Loading into a DataTable buffers every row and closes the reader before the same
                // handler is reused for the updates.
                using (var SQLdta = await DB.ExecuteReader())
                    dt.Load(SQLdta);
                sql = string.Empty;
                if (dt.Rows != null)
                {
                    // The transaction starts only after all candidates are in memory, so every
                    // update and log entry commits or rolls back together.
                    dbTran = await DB.BeginTransaction();
                    foreach (DataRow drRes in dt.Rows)
                    {
                        int reservationID = Convert.ToInt32(drRes[0]);
                        int prevReservationStatusID = Convert.ToInt32(drRes[1]);
                        int totalUninvoiced = Convert.ToInt32(drRes[2]);
                        // Any uninvoiced item keeps the guest ActiveOut. For example, a total of 3
                        // gives ActiveOut and a total of 0 gives CheckedOut.
                        int reservationStatus = totalUninvoiced > 0 ? (int)ReservationStatuses.ActiveOut : (int)ReservationStatuses.CheckedOut;
                        sql = "UPDATE SdReservations SET ReservationStatusID=" + reservationStatus + " WHERE ReservationID=" + reservationID;
                        DB.CreateCommand(sql, dbTran);
                        // Only reservations whose row was actually updated are counted and logged.
                        if (await DB.ExecuteNonQuery() > 0)
                        {
                            // A reservation that was already ActiveOut is rewritten with the same
                            // status and still logged, but it is not counted again.
                            if (reservationStatus == (int) ReservationStatuses.ActiveOut && prevReservationStatusID != (int) ReservationStatuses.ActiveOut)
                                checkedOutReservations.ActiveOut += 1;
                            if (reservationStatus == (int)ReservationStatuses.CheckedOut)
                                checkedOutReservations.CheckedOut += 1;
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.Append("Reservation status changed from ");
                            // The query only returns these four statuses, so one of the cases
                            // matches for every row.
                            switch (prevReservationStatusID)
                            {
                                case (int) ReservationStatuses.Provisional:
                                    sb.Append("Provisional");
                                    break;
                                case (int) ReservationStatuses.Confirmed:
                                    sb.Append("Confirmed");
                                    break;
                                case (int) ReservationStatuses.InHouse:
                                    sb.Append("In House");
                                    break;
                                case (int) ReservationStatuses.ActiveOut:
                                    sb.Append("Active Out");
                                    break;
                            }
                            // Produces, for example, "Reservation status changed from In House to
                            // Checked Out using the Check-out Reservations function."
                            sb.Append(" to " + (reservationStatus == (int)ReservationStatuses.CheckedOut ? "Checked Out" : "Active Out") + " using the Check-out Reservations function.");
                            activityLogs.Add(sb, reservationID);
                        }
                    }
                    // Set before logging and commit. If either of those throws, the exception is
                    // rethrown and the caller never receives this model.
                    checkedOutReservations.Saved = true;
                    foreach (KeyValuePair<System.Text.StringBuilder, int> entry in activityLogs)
                        await SdlActivityLog.AddActivity(entry.Key.ToString(), ActivityCategory.Reservations, entry.Value, pActiveUserID, DB, dbTran);
                    // The summary entry goes under the Maintenance category with -1 as its ID. The
                    // slashes are escaped in the format so they stay literal instead of taking the
                    // culture's date separator, e.g. 05/03/2024.
                    await SdlActivityLog.AddActivity("All reservations older than " + string.Format(@"{0:dd\/MM\/yyyy}", pDateDepart)
                        + " were checked out using the Check-out Reservations function.", ActivityCategory.Maintenance, -1, pActiveUserID, DB, dbTran);
                    dbTran.Commit();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UserReservationFailure, "", ex);
                // dbTran is null when the failure came before BeginTransaction, and after a
                // successful commit ADO.NET clears Connection, so rollback runs only on an open,
                // uncommitted transaction.
                if (dbTran?.Connection != null)
                    dbTran.Rollback();
                // Rethrows with the original exception as the inner exception, so callers see a
                // single message and keep the cause.
                throw new Exception("Could not check out reservations", ex);
            }
            finally
            {
                // Runs on both success and failure; the handler is disposed after its transaction.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return checkedOutReservations;
        }

        /// <summary>
        /// Returns an empty list for a null or empty ID list and null when anything fails, so
        /// callers can tell "nothing requested" from "error". Each reservation row is mapped and
        /// then gets its account contacts through the same handler.
        /// </summary>
        public static async Task<List<OpenAPIPMSResModel>> GetPMSReservations(List<int> pReservationIDs)
        {
            List<OpenAPIPMSResModel> result = new List<OpenAPIPMSResModel>();
            if (pReservationIDs == null || pReservationIDs.Count <= 0)
                return result;

            try
            {
                String sql = "SELECT " +
                    " SDR.ReservationID," +
                    " SDR.WebResNumber," +
                    " SDR.ChannelID," +
                    " SDR.ReservationStatusID," +
                    " SDR.Adults,"+
                    " SDR.Child1,"+
                    " SDR.Child2,"+
                    " SDR.Child3," +
                    " SDR.DateCreated," +
                    " SDR.DateArrival," +
                    " SDR.DateDepart," +
                    " SDR.DateChanged," +
                    " SDR.Agent_AccountID," +
                    " SDR.Other_AccountID," +
                    " SDA.[Name] AS 'ÂccountName'," +
                    " SDR.AccomodationTotal," +
                    " SDR.DepositAmount," +
                    " SDR.ProductID," +
                    " SDP.[Description] AS 'Product Description'," +
                    " SDR.Account_ContactID," +
                    " SDR.RateNameID," +
                    " SDR.Remarks," +
                    " SDR.NoShow," +
                    " SDR.UserID," +
                    " SDU.Username," +
                    " SDR.ReferalID," +
                    " SLR.[Name] AS 'Referal Name'," +
                    " SDR.ReservationTypeID," +
                    " SRT.[Description] AS 'ResType'," +
                    " SDR.IntTourOperatorID," +
                    " (SELECT SDA2.[Name] FROM SdAccounts SDA2 WITH (NOLOCK) WHERE SDA2.AccountID = SDR.IntTourOperatorID)," +
                    " SDP.ProductTypeID," +
                    " SPT.[Name] AS 'ProductType'," +
                    " SDR.GroupName" +
                    " FROM " +
                    " SdReservations SDR WITH(NOLOCK) FULL JOIN SdAccounts SDA WITH(NOLOCK)" +
                    "	ON SDA.AccountID	= SDR.Other_AccountID" +
                    " FULL JOIN SdUsers SDU WITH(NOLOCK)" +
                    "	ON SDU.UserID		= SDR.UserID" +
                    " FULL JOIN SdlReferals SLR WITH(NOLOCK)" +
                    "	ON SLR.ReferalID	= SDR.ReferalID" +
                    " FULL JOIN SdlReservationTypes	SRT WITH(NOLOCK) ON SRT.ReservationTypeID	= SDR.ReservationTypeID" +
                    " FULL JOIN SdlProducts SDP WITH (NOLOCK) ON SDP.ProductID	= SDR.ProductID" +
                    " FULL JOIN SdlProductTypes SPT WITH (NOLOCK) ON SPT.ProductTypeID= SDP.ProductTypeID " +
                    " WHERE " +
                    " ReservationID IN (<resIDS>);";  
                // The IDs are joined into the IN list, so [12, 15] becomes "ReservationID IN
                // (12,15)".
                sql = sql.Replace("<resIDS>", string.Join(",",pReservationIDs));
                
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Map the reservation
                            OpenAPIPMSResModel res = new OpenAPIPMSResModel();

                            // A negative ID from SQLGetId is stored as 0.
                            res.ReservationID = await DB.SQLGetId(SQLdta, 0) < 0 ? 0 : await DB.SQLGetId(SQLdta, 0);

                            res.WebResNumber = await DB.SQLGetString(SQLdta, 1);
                            // The venue comes from the cached active venue, not from the query.
                            res.VenueID = SdlCache.ActiveVenue.VenueID;

                            res.ChannelID = await DB.SQLGetId(SQLdta, 2);
                            res.ReservationStatusID = await DB.SQLGetId(SQLdta, 3);
                            // These occupancy columns are read with GetInt16 directly rather than
                            // through a helper. A NULL value throws, and the method then returns
                            // null.
                            res.Adults = SQLdta.GetInt16(4);
                            res.Child1 = SQLdta.GetInt16(5);
                            res.Child2 = SQLdta.GetInt16(6);
                            res.Child3 = SQLdta.GetInt16(7);

                            res.DateCreated = await DB.SQLGetDateTime(SQLdta, 8);
                            res.DateArrival = await DB.SQLGetDateTime(SQLdta, 9);
                            res.DateDeparture = await DB.SQLGetDateTime(SQLdta, 10);
                            res.DateChanged = await DB.SQLGetDateTime(SQLdta, 11);

                            res.AccountID = await DB.SQLGetId(SQLdta, 12);
                            res.BookedByID = await DB.SQLGetId(SQLdta, 13);
                            res.BookedByName = await DB.SQLGetString(SQLdta, 14);
                            res.AccommodationTotal = await DB.SQLGetDecimal(SQLdta, 15);
                            res.DepositTotal = await DB.SQLGetDecimal(SQLdta, 16);
                            res.ProductID = await DB.SQLGetId(SQLdta, 17);
                            res.ProductDescription = await DB.SQLGetString(SQLdta, 18);

                            res.BookedByContactID = await DB.SQLGetId(SQLdta, 19);
                            res.RateNameID = await DB.SQLGetId(SQLdta, 20);
                            res.Remarks = await DB.SQLGetString(SQLdta, 21);
                            // Also read directly, so a NULL NoShow ends in the catch block as
                            // well.
                            res.NoShow = SQLdta.GetBoolean(22);
                            res.UserID = await DB.SQLGetId(SQLdta, 23);
                            res.UserName = await DB.SQLGetString(SQLdta, 24);
                            res.ReferalID = await DB.SQLGetId(SQLdta, 25);
                            res.ReferalName = await DB.SQLGetString(SQLdta, 26);
                            res.ReservationTypeID = await DB.SQLGetId(SQLdta, 27);
                            res.ReservationType = await DB.SQLGetString(SQLdta, 28);
                            res.IntTourOperatorID = await DB.SQLGetId(SQLdta, 29);
                            res.IntTourOperatorName = await DB.SQLGetString(SQLdta, 30);
                            res.ProductTypeID = await DB.SQLGetId(SQLdta, 31);
                            res.ProductType = await DB.SQLGetString(SQLdta, 32);
                            res.ConfGroupName = await DB.SQLGetString(SQLdta, 33);

                            res.Contacts = new List<OpenAPIPMSGuestModel>();
                            // Runs one extra query per reservation on the same handler while this
                            // reader is still open.
                            res.Contacts = await getPMSReservationContacts(DB, res.ReservationID);

                            result.Add(res);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UserReservationFailure, "Error in GetPMSReservations", ex);
                // Null, rather than an empty list, signals failure to the caller.
                return null;
            }
            return result;
        }

        /// <summary>
        /// Returns the contacts flagged HaveAccount for one reservation, using the caller's
        /// handler. On error it logs and returns the contacts read so far, which may be a partial
        /// list.
        /// </summary>
        private static async Task<List<OpenAPIPMSGuestModel>> getPMSReservationContacts(DatabaseHandlers.DatabaseInterface.IDatabase DB, int pReservationID)
        {
            List<OpenAPIPMSGuestModel> result = new List<OpenAPIPMSGuestModel>();
            try
            {
                string sql = "SELECT " +
                    " SRC.ContactID, " +
                    " SDC.IDNo, " +
                    " SDC.PassportNo, " +
                    " SDC.Firstname, " +
                    " SDC.Lastname, " +
                    " SDC.EmailAddress, " +
                    " SDC.TelNumberCell, " +
                    " SDC.TelNumberHome, " +
                    " SDC.Birthdate, " +
                    " SDC.AddressHomeAddress, " +
                    " SDC.AddressHomeCode, " +
                    " SDC.AddressHomeCity, " +
                    " SDC.AddressHomeCntryID, " +
                    " SLC.[Name] AS 'Country', " +
                    " SDC.CountryID, " +
                    " (SELECT SLC2.[Name] FROM SlCountries SLC2 WITH (NOLOCK) WHERE SLC2.CountryID = SDC.CountryID) " +
                    " FROM " +
                    " SxReservationContacts SRC WITH(NOLOCK) " +
                    " FULL JOIN SdContacts SDC WITH(NOLOCK) " +
                    "	ON SDC.ContactID = SRC.ContactID" +
                    " FULL JOIN SlCountries SLC WITH (NOLOCK) ON SLC.CountryID = SDC.AddressHomeCntryID" +
                    " WHERE " +
                    " HaveAccount = 1 " +
                    " AND ReservationID = " + pReservationID + ";";
                DB.CreateCommand(sql);

                using (var SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // AddressHomeCntry takes the joined home-country name at index 13, and
                        // Nationality takes the subquery's country name at index 15.
                        result.Add(new OpenAPIPMSGuestModel()
                        {
                            ContactID = await DB.SQLGetId(SQLdta, 0),
                            IDNo = await DB.SQLGetString(SQLdta, 1),
                            PassportNo = await DB.SQLGetString(SQLdta, 2),
                            Firstname = await DB.SQLGetString(SQLdta, 3),
                            Lastname = await DB.SQLGetString(SQLdta, 4),
                            EmailAddress = await DB.SQLGetString(SQLdta, 5),
                            TelNumberCell = await DB.SQLGetString(SQLdta, 6),
                            TelNumberHome = await DB.SQLGetString(SQLdta, 7),
                            Birthdate = await DB.SQLGetDateTime(SQLdta, 8),
                            AddressHomeAddress = await DB.SQLGetString(SQLdta, 9),
                            AddressHomeCode = await DB.SQLGetString(SQLdta, 10),
                            AddressHomeCity = await DB.SQLGetString(SQLdta, 11),
                            AddressHomeCntry = await DB.SQLGetString(SQLdta,13),
                            NationalityID = await DB.SQLGetId(SQLdta, 14),
                            Nationality = await DB.SQLGetString(SQLdta, 15)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UserReservationFailure, "Error in getPMSReservationContacts", ex);
                // Returns what was read before the failure, so callers cannot tell a partial list
                // from a complete one.
                return result;
            }
            return result;
        }

        /// <summary>
        /// Returns the ReservationID for a web reservation number, or -1 when no row matches or the
        /// query fails. A null reference is sent as an empty string.
        /// </summary>
        public static async Task<int> GetFolioFromWebRef(string pWebRes)
        {

            try
            {
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string sql = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE WebResNumber=@WebResNumber;";
                    DB.CreateCommand(sql);
                    DB.AddParameter("@WebResNumber", DbType.String, (object)pWebRes ?? string.Empty, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // Only the first row is read; with duplicate web numbers the one returned
                        // first wins, because the query has no ORDER BY.
                        if (await SQLdta.ReadAsync())
                            return await DB.SQLGetId(SQLdta, 0); 
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UserReservationFailure, "Error in GetFolioFromWebRef", ex);
            }
            return -1;
        }

        /// <summary>
        /// Lists active, non-no-show, 24-hour reservations that have a product, arrive on or before
        /// their departure, and depart after today, ordered by reservation ID. On error it logs and
        /// returns the rows already added.
        /// </summary>
        public static async Task<List<NBIntAvailability>> GetNBIntAvailability()
        {
            List<NBIntAvailability> result = new List<NBIntAvailability>();

            try
            { 
                // Shared tables are resolved through SdlCache.GetSharedTableName. The title
                // subquery uses the contact's own title when set, otherwise the active venue's
                // default title.
                string sql = "SELECT ReservationID,ProductID,SdReservations.ContactID,ReservationStatusID,DateArrival,DateDepart,Adults,Child1,Child2,Child3," +
                    "Firstname,Lastname,(SELECT " + SdlCache.GetSharedTableName("SdlTitles") + ".Name FROM " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) WHERE " +
                    "((" + SdlCache.GetSharedTableName("SdContacts") + ".TitleID IS NOT NULL AND " + SdlCache.GetSharedTableName("SdlTitles") + ".TitleID=" + SdlCache.GetSharedTableName("SdContacts") + ".TitleID) " +
                    "OR (" + SdlCache.GetSharedTableName("SdContacts") + ".TitleID IS NULL " +
                    "AND " + SdlCache.GetSharedTableName("SdlTitles") + ".TitleID = (SELECT DefaultTitleID FROM SdVenues WITH (NOLOCK) WHERE VenueID = " + SdlCache.ActiveVenue.VenueID + ")))),"+
                    SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress," +
                    SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell," +
                    SdlCache.GetSharedTableName("SdContacts") + ".TelNumberHome," +
                    SdlCache.GetSharedTableName("SdContacts") + ".TelNumberWork";
                sql += " FROM SdReservations WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") 
                    + " WITH (NOLOCK) ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID " +
                    " WHERE DateArrival<=DateDepart" +
                    " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                    " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                    " AND DateDepart>@DateDepart " +
                    " AND Is24Hours=" + DatabaseHandler.SQLBoolean(true) +
                    " AND ProductID IS NOT NULL" +
                    " ORDER BY SdReservations.ReservationID";

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    // The cutoff is today's midnight from Methods.GetCurrentDate. If today is the
                    // 10th, a departure on the 11th is included, but one at the 10th 00:00 is not.
                    DB.AddParameter("@DateDepart", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            NBIntAvailability avail = new NBIntAvailability();
                            avail.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            avail.ProductID = await DB.SQLGetId(SQLdta, 1);
                            avail.ContactID = await DB.SQLGetId(SQLdta, 2);
                            avail.ReservationStatusID = await DB.SQLGetId(SQLdta, 3);
                            avail.DateArrival = await DB.SQLGetDateTime(SQLdta, 4);
                            avail.DateDeparture = await DB.SQLGetDateTime(SQLdta, 5);
                            avail.Adults = SQLdta.GetInt16(6);
                            avail.Child1 = SQLdta.GetInt16(7);
                            avail.Child2 = SQLdta.GetInt16(8);
                            avail.Child3 = SQLdta.GetInt16(9);
                            avail.Firstname = await DB.SQLGetString(SQLdta, 10);
                            avail.Lastname = await DB.SQLGetString(SQLdta, 11);
                            avail.Title = await DB.SQLGetString(SQLdta, 12);
                            avail.Email = await DB.SQLGetString(SQLdta, 13);

                            NBIntAvailability row = avail;

                            // Picks the first non-null number in the order cell, home, then work,
                            // and falls back to an empty string. For example, a NULL cell and a
                            // set home number gives the home number.
                            row.TelNumber = !await SQLdta.IsDBNullAsync(14) ? await DB.SQLGetString(SQLdta, 14) : !await SQLdta.IsDBNullAsync(15) ? await DB.SQLGetString(SQLdta, 15) : !await SQLdta.IsDBNullAsync(16) ? await DB.SQLGetString(SQLdta, 16) : "";

                            result.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.UserReservationFailure, "Error in GetNBIntAvailability, returning empty list.", ex);
            }
            return result;
        }

        /// <summary>
        /// Loads each reservation's contact one at a time and returns, in input order, the IDs
        /// whose contact email is null, empty or whitespace. A null input list throws.
        /// </summary>
        public static async Task<List<int>> GetResersWithoutEmail(List<Infrastructure.Common.Structs.EmailDocResInfo> pReservations)
        {
            List<int> passIDs = new List<int>();
            foreach (EmailDocResInfo reser in pReservations)
            {
                var actContact = await SdlContact.Load(reser.ContactID);
                if (string.IsNullOrWhiteSpace(actContact.EmailAddress))
                    passIDs.Add(reser.ReservationID);
            }
            return passIDs;
        }
    }
}
