/*
 * Reads single reservation facts, builds invoices in bulk for uninvoiced history and cancels
 * reservations, all through the DatabaseHandler wrapper. The three invoicing methods share one
 * pattern: a stored procedure streams transaction rows, consecutive rows with the same grouping
 * key are added to one SdhInvoiceModel, and that invoice is saved whenever the key changes and
 * once more after the last row. The cancellation overloads that take a reservation model hand
 * their reversal work to saveCancelledWithReversals as a delegate. That method runs the reversals
 * and the reservation save on one connection and one DbTransaction, so both commit or both roll
 * back, and pushes the result externally only after a commit. Failures there become
 * CancellationFailedException carrying a message built by LogCancelFailure, which callers return
 * as a ResponseStruct.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Returns the GroupName of the conference reservation, or an empty string for a
        /// non-positive id, no matching row or a NULL name.
        /// </summary>
        public static async Task<string> GetConferenceName(int pConfID)
        {
            if (pConfID <= 0)
                return string.Empty;

            try
            {
                // pConfID is an int, so the concatenated value can only be a number.
                string _sql = "SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE Conf_ReservationID=" + pConfID;
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(_sql);
                    using (DbDataReader SQLdta = (await DB.ExecuteReader(true)) as DbDataReader)
                    {
                        // The loop returns on the first row, so only that row's name is ever read.
                        while (await SQLdta.ReadAsync())
                        {
                            return await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get name", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns -1 when no row matches; if several rows match, the last one read wins.
        /// </summary>
        public static async Task<int> GetRateNameID(int pReservationID)
        {
            int rateNameID = -1;

            try
            {
                string _sql = "SELECT RateNameID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pReservationID;
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(_sql);
                    using (DbDataReader SQLdta = (await DB.ExecuteReader(true)) as DbDataReader)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            rateNameID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get RateNameID", ex);
            }
            return rateNameID;
        }

        /// <summary>
        /// Builds one cash-sale invoice per point-of-sale key (id and reference) from the rows
        /// returned by UnInvoicedPOSTrans between the two dates. Returns true on success and
        /// rethrows any failure after logging it.
        /// </summary>
        public static async Task<bool> InvoiceAllPOSHistory(DateTime pStartDate, DateTime pEndDate, int pActiveUserID)
        {
            SdhInvoiceModel inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);

            try
            {
                var _procName = "UnInvoicedPOSTrans";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(_procName);                
                    DB.AddParameter("@StartDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pStartDate.Date), ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pEndDate.Date), ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    using (DbDataReader SQLdta = (await DB.ExecuteReader(true)) as DbDataReader)
                    {
                        // prevPosDate starts at the current date but is always overwritten by the
                        // first row before any save can use it.
                        int prevPosID = 0;
                        string prevPosRef = "";
                        DateTime prevPosDate = Methods.GetCurrentDate();
                        while (await SQLdta.ReadAsync())
                        {
                            int tranID = await DB.SQLGetId(SQLdta, 0);
                            int posID = await DB.SQLGetId(SQLdta, 1);
                            string posRef = await DB.SQLGetString(SQLdta, 2);
                            DateTime transDate = await DB.SQLGetDateTime(SQLdta, 3);

                            // On the first row both previous values are still empty, so nothing is
                            // saved yet. A row with POS id 0 and an empty reference also never
                            // closes the running invoice, so its transactions merge into the next
                            // row's invoice.
                            if (prevPosID > 0 || !string.IsNullOrEmpty(prevPosRef))
                            {
                                // Grouping only compares with the previous row, so rows for one
                                // POS key must arrive adjacent. For example, keys A, A, B, A give
                                // three invoices: A (2 transactions), B, then A again.
                                if (prevPosID != posID || prevPosRef != posRef)
                                {
                                    // A non-null Transactions list is the sign that at least one
                                    // transaction was added to this invoice.
                                    if (inv.Transactions != null)
                                    {
                                        // The label uses the numeric POS id when it is positive
                                        // and otherwise the reference. For example, posID 0 with
                                        // reference "T12" gives "Cash Sale - T12".
                                        inv.Comments = "Cash Sale - " + (prevPosID > 0 ? prevPosID.ToString() : prevPosRef);
                                        string _errMess;
                                        // The invoice is dated with the last row's transaction
                                        // date for this group. The saved model is then replaced
                                        // with a fresh one for the next group.
                                        inv = SdhInvoice.SaveInvoice(inv, pActiveUserID, prevPosDate, out _errMess, false);
                                        inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                                    }
                                }
                            }
                            // The current row becomes the group key that the next row is compared
                            // with. The transaction is added only after any save, so it always
                            // goes into the invoice for its own key.
                            prevPosID = posID;
                            prevPosRef = posRef;
                            prevPosDate = transDate;
                            SdhInvoice.AddTransaction(ref inv, tranID);                            
                        }
                        // Saves the last group, which no later key change could close.
                        if (inv.Transactions != null)
                        {
                            inv.Comments = "Cash Sale - " + (prevPosID > 0 ? prevPosID.ToString() : prevPosRef);
                            string _errMess;
                            inv = SdhInvoice.SaveInvoice(inv, pActiveUserID, prevPosDate, out _errMess, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.InvoiceQueueType, "", ex);
                throw new Exception("Could not create invoices", ex);
            }

            return true;
        }

        /// <summary>
        /// Does the same grouping as the POS method, but for UnInvoicedTrans rows up to pInvDate,
        /// keyed on reservation, account and contact together. It returns false with a message
        /// instead of throwing. This method is synchronous and waits on each asynchronous call with
        /// .Result or .Wait().
        /// </summary>
        public static bool InvoiceAllHistory(DateTime pInvDate, int pActiveUserID, out string pErrMessage)
        {
            SdhInvoiceModel inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
            pErrMessage = "";
            try
            {
                int prevResID = 0;
                int prevAccID = 0;
                int prevConID = 0;
                DateTime prevTransDate = Methods.GetCurrentDate();

                var _procName = "UnInvoicedTrans";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(_procName);
                    DB.AddParameter("@InvoiceDate", DbType.DateTime, pInvDate.Date, ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);

                    using (DbDataReader SQLdta = DB.ExecuteReader(true).Result as DbDataReader)
                    {
                        while (SQLdta.Read())
                        {
                            int tranID = DB.SQLGetId(SQLdta, 0).Result;
                            int resID = DB.SQLGetId(SQLdta, 1).Result;
                            int accID = DB.SQLGetId(SQLdta, 2).Result;
                            int conID = DB.SQLGetId(SQLdta, 3).Result;
                            DateTime transDate = DB.SQLGetDateTime(SQLdta, 4).Result;

                            // The first row is skipped because prevResID is still 0. Rows with
                            // reservation id 0 never trigger a save of the group before them.
                            if (prevResID > 0)
                            {
                                // A change in any one of the three ids starts a new invoice. For
                                // example, rows (res 5, acc 1), (res 5, acc 2) produce two folio
                                // invoices for reservation 5.
                                if (prevResID != resID || prevAccID != accID || prevConID != conID)
                                {
                                    if (inv.Transactions != null)
                                    {
                                        // The invoice takes the key of the group just finished,
                                        // not the current row's key.
                                        inv.ReservationID = prevResID;
                                        inv.AccountID = prevAccID;
                                        inv.ContactID = prevConID;
                                        inv.Comments = "Folio " + inv.ReservationID;
                                        string _errMess;
                                        inv = SdhInvoice.SaveInvoice(inv, pActiveUserID, prevTransDate, out _errMess);
                                        inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                                    }
                                }
                            }
                            prevResID = resID;
                            prevAccID = accID;
                            prevConID = conID;
                            prevTransDate = transDate;

                            SdhInvoice.AddTransaction(ref inv, tranID);
                        }
                    }
                }
                // The final save runs after the reader and connection above have been disposed.
                if (inv.Transactions != null)
                {
                    inv.ReservationID = prevResID;
                    inv.AccountID = prevAccID;
                    inv.ContactID = prevConID;
                    inv.Comments = "Folio " + inv.ReservationID;
                    string _errMess;
                    inv = SdhInvoice.SaveInvoice(inv, pActiveUserID, prevTransDate, out _errMess);
                }

                // Written only after every invoice has been saved, so a failure part-way through
                // leaves no activity entry.
                SdlActivityLog.AddActivity(String.Format("All reservations older than {0:dd/MM/yyyy} were invoiced using the Invoice History Transactions function.", pInvDate.Date), ActivityCategory.Admin, -1, pActiveUserID).Wait();
            }
            catch (Exception ex)
            {
                // This exact message means an object named UserData already exists. It is reported
                // as a run already in progress, and the table is left where it is.
                if (string.Equals(ex.InnerException?.Message, "There is already an object named 'UserData' in the database."))
                {
                    pErrMessage = "Invoice history transactions is currently busy excecuting, please try again later.\nIf the the problem persists please contact lordalia support for assistance.";
                    return false;
                }
                // For any other failure the UserData table is dropped, so a later run is not
                // turned away with the busy message above.
                pErrMessage = "Could not create invoices";
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.InvoiceHistoryException, "", ex);
                dropTableUserData().Wait();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops UserData only if it exists. Its own errors are logged and swallowed, so the
        /// caller's false result is what gets reported.
        /// </summary>
        private static async Task dropTableUserData()
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    var _sql = "IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'UserData')) BEGIN DROP TABLE UserData END";
                    DB.CreateCommand(_sql);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.InvoiceHistoryException, "", ex);
            }
        }

        /// <summary>
        /// Invoices uninvoiced cancellation fees from UnInvoicedCancellationFees, grouped by
        /// reservation, account and contact as in InvoiceAllHistory. A date later than today
        /// returns true without querying.
        /// </summary>
        public static async Task<bool> InvoiceAllHistoryCancellationFees(DateTime pDate, int pActiveUserID)
        {
            if (pDate.Date > Methods.GetCurrentDate().Date)
                return true;

            SdhInvoiceModel inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);

            try
            {
                int prevResID = 0;
                int prevAccID = 0;
                int prevConID = 0;
                DateTime prevTransDate = Methods.GetCurrentDate();

                var _procName = "UnInvoicedCancellationFees";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(_procName);
                    DB.AddParameter("@StartDate", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    using (DbDataReader SQLdta = (await DB.ExecuteReader(true)) as DbDataReader)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int tranID = await DB.SQLGetId(SQLdta, 0);
                            int resID = await DB.SQLGetId(SQLdta, 1);
                            int accID = await DB.SQLGetId(SQLdta, 2);
                            int conID = await DB.SQLGetId(SQLdta, 3);
                            DateTime transDate = await DB.SQLGetDateTime(SQLdta, 4);

                            // Uses the same first-row and key-change rules as InvoiceAllHistory,
                            // so rows for one reservation, account and contact must be adjacent to
                            // share an invoice.
                            if (prevResID > 0)
                            {
                                if (prevResID != resID || prevAccID != accID || prevConID != conID)
                                {
                                    if (inv.Transactions != null)
                                    {
                                        inv.ReservationID = prevResID;
                                        inv.AccountID = prevAccID;
                                        inv.ContactID = prevConID;
                                        inv.Comments = "Folio " + inv.ReservationID;
                                        string _errMess;
                                        inv = SdhInvoice.SaveInvoice(inv, pActiveUserID, prevTransDate, out _errMess, false);
                                        inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                                    }
                                }
                            }
                            prevResID = resID;
                            prevAccID = accID;
                            prevConID = conID;
                            prevTransDate = transDate;
                            SdhInvoice.AddTransaction(ref inv, tranID);
                        }
                    }
                }
                if (inv.Transactions != null)
                {
                    inv.ReservationID = prevResID;
                    inv.AccountID = prevAccID;
                    inv.ContactID = prevConID;
                    inv.Comments = "Folio " + inv.ReservationID;
                    string _errMess;
                    inv = SdhInvoice.SaveInvoice(inv, pActiveUserID, prevTransDate, out _errMess, false);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create invoices for cancellation fees", ex);
            }

            return true;
        }

        /// <summary>
        /// Returns one row per day from pStartDate up to, but not including, pEndDate. Each row
        /// gives the number of active products of the type, minus those booked that night. A
        /// non-positive product type returns an empty list; a database error is logged and whatever
        /// rows were already read are returned.
        /// </summary>
        public static async Task<List<Availability>> GetAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID, string pUploadedProductIDs = "")
        {
            List<Availability> avail = new List<Availability>();
            if (pProductTypeID <= 0)
                return avail;
   
            try
            {
                // mycte generates the dates recursively. For start = 1st and end = 4th it yields
                // the 1st, 2nd and 3rd. If start is on or after end, the anchor row still yields
                // the start date alone.
                string _sql = @"WITH
                        mycte AS (
	                        SELECT CAST(@StartDate AS DATETIME) AS DateValue
	                        UNION ALL
	                        SELECT DateValue + 1
	                        FROM mycte
	                        WHERE DateValue + 1 < @EndDate),
                        EligibleProducts AS (
	                        SELECT ProductID
	                        FROM SdlProducts WITH (NOLOCK)
	                        WHERE ProductTypeID = @ProductTypeID AND IsActive=" + DatabaseHandler.SQLBoolean(true) + (string.IsNullOrEmpty(pUploadedProductIDs) ? string.Empty : " AND ProductID IN (" + toSqlIdList(pUploadedProductIDs) + ")") + @"),
                        RelevantReservations AS (
	                        SELECT r.ProductID, r.DateArrival, r.DateDepart
	                        FROM SdReservations r WITH (NOLOCK)
	                        INNER JOIN EligibleProducts ep ON ep.ProductID = r.ProductID
	                        WHERE r.IsActive="+ DatabaseHandler.SQLBoolean(true)+" AND r.TempStorage="+ DatabaseHandler.SQLBoolean(false) +" AND r.NoShow="+ DatabaseHandler.SQLBoolean(false) +@" AND r.DateArrival < @EndDate AND r.DateDepart > @StartDate),
                        OccupiedPerDay AS (
	                        SELECT d.DateValue, COUNT(DISTINCT rr.ProductID) AS OccupiedCount
	                        FROM mycte d
	                        INNER JOIN RelevantReservations rr ON rr.DateArrival <= d.DateValue AND rr.DateDepart > d.DateValue
	                        GROUP BY d.DateValue)
                        SELECT d.DateValue, (SELECT COUNT(*) FROM EligibleProducts) - ISNULL(op.OccupiedCount, 0)
                        FROM mycte d
                        LEFT JOIN OccupiedPerDay op ON op.DateValue = d.DateValue
                        ORDER BY d.DateValue OPTION (MAXRECURSION 0);";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(_sql);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@ProductTypeID", DbType.Int32, pProductTypeID, ParameterDirection.Input);

                    using (DbDataReader SQLdta = (await DB.ExecuteReader(true)) as DbDataReader)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            avail.Add(new Availability()
                            {
                                Date = await DB.SQLGetDateTime(SQLdta, 0),
                                Available = await DB.SQLGetId(SQLdta, 1)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.InvoiceHistoryException, "", ex);
            }

            return avail;
        }

        //keeps only the numeric ids of a comma separated list so it can be placed in an IN clause
        private static string toSqlIdList(string pIDs)
        {
            List<string> _ids = new List<string>();
            // A null input is treated as empty. Blank or non-numeric parts are dropped, so "12,
            // x,7" becomes "12,7".
            foreach (string _part in (pIDs ?? string.Empty).Split(','))
            {
                int _id;
                if (int.TryParse(_part.Trim(), out _id))
                    _ids.Add(_id.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            // "NULL" is returned when nothing parses, so the IN clause stays valid SQL and simply
            // matches no rows.
            return _ids.Count > 0 ? string.Join(",", _ids) : "NULL";
        }

        /// <summary>
        /// For a quote, reads every product on the quote. Otherwise reads the product on the
        /// reservation row. Ids of zero or less are left out, so the list can be empty.
        /// </summary>
        public static async Task<List<int>> GetProductID(int pReservationID, bool pIsQoute)
        {
            List<int> prodIds = new List<int>();
            try
            {
                string _sql = pIsQoute ?
                    "SELECT ProductID FROM SdQuoteProducts WITH (NOLOCK) WHERE QuoteID=@ReservationID" :
                    "SELECT ProductID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=@ReservationID";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(_sql);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = (await DB.ExecuteReader(true)) as DbDataReader)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var pid = await DB.SQLGetId(SQLdta, 0);
                            if (pid > 0)
                                prodIds.Add(pid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not see if converted", ex);
            }

            return prodIds;
        }

        /// <summary>
        /// Defaults to true when no row matches. A NULL IsActive makes GetBoolean throw, which is
        /// rethrown wrapped.
        /// </summary>
        public static async Task<bool> GetIsActiveStatus(int pReservationID)
        {
            bool isActive = true;

            try
            {
                string _sql = "SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE ReservationID=@ReservationID";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(_sql);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = (await DB.ExecuteReader(true)) as DbDataReader)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            isActive = SQLdta.GetBoolean(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get status", ex);
            }
            return isActive;
        }

        /// <summary>
        /// Cancels every transaction on the reservation (or group), marks the reservation inactive
        /// and restores availability, all inside one database transaction. Returns false without
        /// doing anything if the id, reason or user is missing.
        /// </summary>
        public static async Task<bool> CancelResAndTrans(int pReservationID, bool pIsGroup, string pReason, string pTransactionReason, int pActiveUserID)
        {
            if (pReservationID <= 0 || string.IsNullOrEmpty(pReason) || pActiveUserID <= 0)
                return false;

            IDatabase DB = null;
            DbTransaction dbTran = null;
            try
            {
                DB = DatabaseHandler.GetDatabaseHandler();
                dbTran = await DB.BeginTransaction();

                await SdhTransaction.CancelAllTransactions(pReservationID, pIsGroup, pTransactionReason, false, pActiveUserID, true, DB, dbTran);

                // WebUpdated is reset to false together with the cancel fields, in the same
                // update.
                string _sql = "UPDATE SdReservations SET IsActive=" + DatabaseHandler.SQLBoolean(false) + ",CancelDate=@CancelDate,Cancel_UserID=@CancelUserID,CancelReason=@CancelReason,WebUpdated=" + DatabaseHandler.SQLBoolean(false) + " WHERE ReservationID=@ReservationID";
                DB.CreateCommand(_sql, dbTran);
                // Only the date part of the current time is stored as the cancel date.
                DB.AddParameter("@CancelDate", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                DB.AddParameter("@CancelUserID", DbType.Int32, pActiveUserID, ParameterDirection.Input);
                DB.AddParameter("@CancelReason", DbType.String, pReason, ParameterDirection.Input);
                DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                await DB.ExecuteNonQuery();

                // Availability is restored on the same transaction, so it commits or rolls back
                // together with the cancellation.
                await SRSInterface.AddAvail(pReservationID, DB, dbTran);

                dbTran.Commit();
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.InvoiceHistoryException, "CancelResAndTrans failed for reservation #" + pReservationID + " - rolled back", ex);
                // After a commit or an earlier rollback, a transaction's Connection is null. The
                // check keeps Rollback from being called on a transaction that is already
                // finished.
                if (dbTran?.Connection != null)
                    dbTran.Rollback();
                throw new Exception("Could not cancel reservation #" + pReservationID + " and its transactions", ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            // Runs only after a successful commit, because every failure above ends in a throw.
            await pushCancelledResToZanGateway(pReservationID);

            return true;
        }

        /// <summary>
        /// Cancels the reservation model and reverses its transactions through
        /// saveCancelledWithReversals. Every failure is returned as a ResponseStruct with a
        /// guest-facing message rather than thrown. The database copy loaded first is passed to the
        /// post-save automation as the state before cancellation.
        /// </summary>
        public static async Task<ResponseStruct> CancelResAndTrans(SdhReservationModel pRes, string pReason, int pActiveUserID)
        {
            if (pRes == null || pRes.ReservationID <= 0 || string.IsNullOrEmpty(pReason) || pActiveUserID <= 0)
                return new ResponseStruct() { Result = false, MessageText = "The cancellation request was incomplete. Please try again." };

            SdhReservationModel DBReservation = await Load(pRes.ReservationID);
            if (DBReservation == null)
                return new ResponseStruct() { Result = false, MessageText = "This reservation could not be found. Please refresh and try again." };

            // Channel bookings that are not a conference master reverse their transactions under
            // the venue's interface user. For example, ChannelID 3 on an ordinary booking uses
            // InterfaceUserID, while a conference master or a direct booking uses pActiveUserID.
            int tranUserID = pRes.ChannelID > 0 && !isConferenceMaster(pRes) ? SdlCache.ActiveVenue.InterfaceUserID : pActiveUserID;
            pRes.IsActive = false;
            pRes.CancelReason = pReason;

            // The values are copied into locals before the delegate is built, because pRes is
            // reassigned with the saved model once the delegate has run.
            bool reverseConference = isConferenceMaster(pRes);
            int resID = pRes.ReservationID;
            int confResID = pRes.ConfResID;

            try
            {
                pRes = await saveCancelledWithReversals(pRes, async (DB, dbTran) =>
                {
                    // A conference master reverses every transaction of the conference by its
                    // ConfResID. Any other reservation reverses only its own transactions.
                    if (reverseConference)
                        await SdhTransaction.CancelConferenceTransactions(confResID, tranUserID, true, DB, dbTran);
                    else
                        await SdhTransaction.CancelAllTransactions(resID, false, pReason, false, tranUserID, true, DB, dbTran);
                }, pActiveUserID, "CancelResAndTrans");
            }
            catch (CancellationFailedException ex)
            {
                return new ResponseStruct() { Result = false, MessageText = ex.Message };
            }

            // Post-cancel entries and automation run only after a successful commit.
            await DoPostCancelEntries(pRes, pActiveUserID);
            startPostSaveAutomation(DBReservation, pRes, pActiveUserID, false);

            return new ResponseStruct() { Result = true, ID = pRes.ReservationID };
        }

        /// <summary>
        /// Finishes a channel cancellation for a model that is already flagged inactive. It throws
        /// otherwise, and also rethrows a CancellationFailedException from the shared save.
        /// </summary>
        public static async Task<SdhReservationModel> SaveChannelCancelResAndTrans(SdhReservationModel pRes, string pTransactionReason, int pTransactionUserID, int pActiveUserID)
        {
            if (pRes == null || pRes.ReservationID <= 0 || pRes.IsActive)
                throw new Exception("SaveChannelCancelResAndTrans requires an existing reservation flagged as cancelled");

            // The cancellation invoices are voided first. This call is not given the shared
            // connection and transaction opened later.
            await SdhTransaction.VoidCancellationInvoices(pRes.ReservationID, pTransactionReason, pTransactionUserID, true);

            int resID = pRes.ReservationID;
            return await saveCancelledWithReversals(pRes, (DB, dbTran) => SdhTransaction.CancelAllTransactions(resID, false, pTransactionReason, false, pTransactionUserID, true, DB, dbTran), pActiveUserID, "SaveChannelCancelResAndTrans");
        }

        /// <summary>
        /// Cancels an online reservation. When commission was deducted, only the group transactions
        /// not yet cancelled are reversed one by one; otherwise everything is cancelled in bulk.
        /// </summary>
        public static async Task<ResponseStruct> CancelOnlineResAndTrans(SdhReservationModel pRes, string pReason, bool pCommissionDeducted, int pActiveUserID)
        {
            if (pRes == null || pRes.ReservationID <= 0 || string.IsNullOrEmpty(pReason) || pActiveUserID <= 0)
                return new ResponseStruct() { Result = false, MessageText = "The cancellation request was incomplete. Please try again." };

            SdhReservationModel DBReservation = await Load(pRes.ReservationID);
            if (DBReservation == null)
                return new ResponseStruct() { Result = false, MessageText = "This reservation could not be found. Please refresh and try again." };

            int resID = pRes.ReservationID;
            // The group's transactions are read before the database transaction is opened, so the
            // reversal works on this list.
            List<SdhTransactionModel> deductTrans = pCommissionDeducted ? await SdhTransaction.GetResGroupTrans(resID, false, false) : null;

            pRes.IsActive = false;
            pRes.CancelReason = pReason;

            try
            {
                pRes = await saveCancelledWithReversals(pRes, async (DB, dbTran) =>
                {
                    if (pCommissionDeducted)
                        await reverseDeductDepositTransactions(deductTrans, pReason, pActiveUserID, DB, dbTran);
                    else
                        await SdhTransaction.CancelAllTransactions(resID, false, pReason, false, pActiveUserID, false, DB, dbTran);
                }, pActiveUserID, "CancelOnlineResAndTrans");
            }
            catch (CancellationFailedException ex)
            {
                return new ResponseStruct() { Result = false, MessageText = ex.Message };
            }

            startPostSaveAutomation(DBReservation, pRes, pActiveUserID, false);

            return new ResponseStruct() { Result = true, ID = pRes.ReservationID };
        }

        //Turns a raw exception into a guest-facing failure message and leaves a reference behind for support
        internal static string LogCancelFailure(string pLogMessage, string pFailedStep, Exception pException)
        {
            // Takes the first 8 of the GUID's 32 hex digits, in upper case, so the guest message
            // and the log entry can be matched.
            string _ref = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.InvoiceHistoryException, pLogMessage + " - rolled back [Ref " + _ref + "]", pException);

            // For example, a deadlock during the save step gives "The system was busy. Nothing was
            // changed - please try again. ..." rather than the step text.
            string _headline = isDatabaseBusy(pException) ? "The system was busy" : pFailedStep;
            return _headline + ". Nothing was changed - please try again. If it keeps failing, contact Lordalia support with error reference " + _ref + ".";
        }

        //finds a deadlock or timeout anywhere down the exception chain, since the failing statement is usually wrapped by several layers
        private static bool isDatabaseBusy(Exception pException)
        {
            // 1205 is SQL Server's deadlock-victim error number, and -2 is the number SqlClient
            // reports for a command timeout.
            const int DeadlockVictim = 1205;
            const int Timeout = -2;

            for (Exception _ex = pException; _ex != null; _ex = _ex.InnerException)
            {
                if (_ex is TimeoutException)
                    return true;

                if (_ex is SqlException _sqlEx && (_sqlEx.Number == DeadlockVictim || _sqlEx.Number == Timeout))
                    return true;
            }

            return false;
        }

        private static async Task reverseDeductDepositTransactions(List<SdhTransactionModel> pTrans, string pReason, int pActiveUserID, IDatabase DB, DbTransaction pDBTran)
        {
            if (pTrans == null)
                return;

            foreach (SdhTransactionModel _tran in pTrans)
            {
                // A positive CancelTransactionID marks a transaction that is already reversed, so
                // it is skipped and not reversed twice.
                if (_tran.CancelTransactionID <= 0)
                    await SdhTransaction.CancelTransaction(_tran, pReason, pActiveUserID, -1, DB, pDBTran);
            }
        }

        //Cancels the reservation and reverses its transactions as one unit - on any failure everything is rolled back and the booking
        //comes out untouched (no IsActive=false left behind with transactions that are still live)
        private static async Task<SdhReservationModel> saveCancelledWithReversals(SdhReservationModel pRes, Func<IDatabase, DbTransaction, Task> pReverseTransactions, int pActiveUserID, string pCallerName)
        {
            IDatabase DB = null;
            DbTransaction dbTran = null;
            // _failedStep is moved forward before each stage, so the message names the stage that
            // was running when the exception occurred.
            string _failedStep = "The cancellation could not be started";
            try
            {
                DB = DatabaseHandler.GetDatabaseHandler();
                dbTran = await DB.BeginTransaction();

                _failedStep = "The transactions on this reservation could not be reversed";
                await pReverseTransactions(DB, dbTran);

                _failedStep = "The reservation could not be saved as cancelled";
                pRes = await Save(pRes, pActiveUserID, DB, dbTran);
                // A save that returns without Saved is turned into an exception, so it rolls back
                // the reversals already made in this transaction.
                if (!pRes.Saved)
                    throw new Exception("Reservation #" + pRes.ReservationID + " could not be saved as cancelled");

                _failedStep = "The cancellation could not be completed";
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                string _guestMessage = LogCancelFailure(pCallerName + " failed for reservation #" + pRes.ReservationID, _failedStep, ex);
                if (dbTran?.Connection != null)
                    dbTran.Rollback();
                // Callers catch this type to turn the guest message into a response. The original
                // exception stays available as the inner exception.
                throw new CancellationFailedException(_guestMessage, ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            // Pushed externally only after commit and disposal, so a rolled-back cancellation is
            // never sent out.
            await pushSavedReservationExternally(pRes, false);
            return pRes;
        }

        private static bool isConferenceMaster(SdhReservationModel pRes)
        {
            // A reservation is the conference master when its ConfResID is positive and equals its
            // own id. For example, ReservationID 50 with ConfResID 50 is the master, while
            // ConfResID 0 or 40 is not.
            return pRes.ConfResID > 0 && pRes.ReservationID == pRes.ConfResID;
        }
    }
}
