/*
 * Reads reservation data for several callers and hands two jobs on to other classes.
 * GetUnInvoicedCheckedOutResers builds one SQL query whose un-invoiced test is used both to filter
 * reservations and to sum their amounts, then reads the rows by column position into a list or its
 * count. GetTotalTransInGeneralLedger counts a reservation's exported transactions with a scalar
 * query. CheckCommissionForReservation and GetBillingAccounts first load the reservation with
 * Load, stop when no reservation with a positive ID comes back, and otherwise pass it to
 * SdhCommission or SdhConferenceReservation. Each method opens and disposes its own database
 * handler, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// The reservations departed from pStartDate on, in the statuses asked for (active out, in house, checked out), that still
        /// have transactions on no invoice, as the data table lists them (018 GetUnInvoicedCheckedOutResersDataTable): folio,
        /// guest, room, dates, the un-invoiced amount, group, status and agent. pDoCount: their number instead.
        /// </summary>
        public static async Task<object> GetUnInvoicedCheckedOutResers(bool pDoCount, DateTime pStartDate, bool pInclActiveOut, bool pInclInHouse, bool pInclCheckedOut)
        {
            List<UnInvoicedCheckedOutReservations> list = new List<UnInvoicedCheckedOutReservations>();
            // The status values go into the query's IN list as integer text; when all three flags
            // are false no query runs and the result is an empty list, or 0 when counting.
            List<string> statuses = new List<string>();
            if (pInclActiveOut) statuses.Add(((int)ReservationStatusConsts.ActiveOut).ToString());
            if (pInclInHouse) statuses.Add(((int)ReservationStatusConsts.InHouse).ToString());
            if (pInclCheckedOut) statuses.Add(((int)ReservationStatusConsts.CheckedOut).ToString());
            if (statuses.Count > 0)
            {
                // Shared FROM/WHERE tail used twice below: under SUM for the amount column and
                // under EXISTS so only reservations with at least one such transaction are
                // returned. A transaction counts as un-invoiced when it has no
                // Cancel_TransactionID and no link to an invoice that is not cancelled, so a
                // transaction linked only to a cancelled invoice counts again.
                string unInvoiced = " FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID AND T.Cancel_TransactionID IS NULL" +
                                    " AND NOT EXISTS(SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=T.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";
                // Column order must match the reader's ordinals 0 to 8. LTRIM removes the leading
                // space when the first name is null, so null and "Smith" give "Smith". The room is
                // the product name through a LEFT JOIN, so a reservation without a product is
                // still listed, with a null room.
                string sql = "SELECT R.ReservationID, LTRIM(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')), P.Name, R.DateArrival, R.DateDepart," +
                             " (SELECT ISNULL(SUM(T.Amount),0)" + unInvoiced + "), R.GroupName, R.ReservationStatusID, R.Agent_AccountID" +
                             " FROM SdReservations R WITH (NOLOCK)" +
                             " LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID=R.ContactID" +
                             " LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID" +
                             " WHERE R.ReservationStatusID IN (" + string.Join(",", statuses) + ")" +
                             " AND R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                             " AND R.DateDepart>=@StartDate" +
                             " AND EXISTS(SELECT 1" + unInvoiced + ")" +
                             " ORDER BY R.ReservationID";
                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(sql);
                        // Only the date part of pStartDate is used, so a reservation departing at
                        // any time on that day is included.
                        DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // The status is read once because it is used twice: as the number
                                // and as the enum name; a number with no matching enum member
                                // gives its digits as the name.
                                int statusID = await DB.SQLGetZeroId(SQLdta, 7);
                                list.Add(new UnInvoicedCheckedOutReservations
                                {
                                    Folio = await DB.SQLGetId(SQLdta, 0),
                                    GuestName = await DB.SQLGetString(SQLdta, 1),
                                    Room = await DB.SQLGetString(SQLdta, 2),
                                    ArrivalDate = await DB.SQLGetDateTime(SQLdta, 3),
                                    DepartureDate = await DB.SQLGetDateTime(SQLdta, 4),
                                    Amount = await DB.SQLGetDecimal(SQLdta, 5),
                                    GroupName = await DB.SQLGetString(SQLdta, 6),
                                    ReservationStatusID = statusID,
                                    ReservationStatus = ((ReservationStatusConsts)statusID).ToString(),
                                    AgentAccountID = await DB.SQLGetId(SQLdta, 8),
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown, so the caller gets the rows read
                    // before the failure, or their count.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "SdhReservation.GetUnInvoicedCheckedOutResers", ex);
                }
            }
            // The return type is object: an int when counting, otherwise the list.
            if (pDoCount)
                return list.Count;
            return list;
        }

        /// <summary>How many of the reservation's transactions are already in the general ledger (exported to the accounting system).</summary>
        public static async Task<int> GetTotalTransInGeneralLedger(int pReservationID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                // Only transactions with a positive Pastel_ExportID are counted; there is no
                // filter on cancelled transactions.
                DB.CreateCommand("SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=@ReservationID AND Pastel_ExportID>0");
                DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                object value = await DB.ExecuteScalar();
                // A null or DBNull scalar gives 0.
                return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Checks the reservation's commission against the transactions the caller holds (SdhCommission.CheckCommissionForReservation:
        /// adds, changes or removes the commission transaction); false when the reservation does not stand.
        /// </summary>
        public static async Task<bool> CheckCommissionForReservation(List<Infrastructure.Common.Models.SdhTransactionModel> pTranArray, int pResID, int pActiveUserID)
        {
            Infrastructure.Common.Models.SdhReservationModel res = await Load(pResID, null, null);
            if (res == null || res.ReservationID <= 0)
            {
                return false;
            }
            // A null list becomes an empty one. Changes the callee makes to the list's contents
            // reach the caller's list when one was passed, but a list the callee puts in its place
            // through ref is not handed back.
            List<Infrastructure.Common.Models.SdhTransactionModel> tranArray = pTranArray ?? new List<Infrastructure.Common.Models.SdhTransactionModel>();
            SdhCommission.CheckCommissionForReservation(ref tranArray, res, pActiveUserID);
            // True only means the reservation was found and the check ran, not that any commission
            // changed.
            return true;
        }

        /// <summary>Who may be billed on the reservation (agent, other account, main guest, the added bill accounts), as SdhConferenceReservation.LoadBillingAccounts lists them.</summary>
        public static async Task<List<BillAccount>> GetBillingAccounts(int pReservationID)
        {
            Infrastructure.Common.Models.SdhReservationModel res = await Load(pReservationID, null, null);
            if (res == null || res.ReservationID <= 0)
            {
                // A reservation that does not load gives an empty list rather than null.
                return new List<BillAccount>();
            }
            return await SdhConferenceReservation.LoadBillingAccounts(res);
        }
    }
}
