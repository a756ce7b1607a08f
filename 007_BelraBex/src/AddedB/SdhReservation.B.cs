/*
 * Lists the active checked-out reservations that departed on or after a start date and still hold
 * a transaction that no invoice covers, returning either their IDs in ascending order or just how
 * many there are.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// The checked-out reservations (departed from pStartDate on) that still have transactions on no invoice
        /// (SxInvoiceTransaction): only charges when pOnlyCharges, else charges, expenses and payments. pDoCount: their
        /// number (the dashboard's alert), else their ReservationIDs.
        /// </summary>
        public static async Task<object> GetUnInvoicedCheckedOutResers(bool pDoCount, DateTime pStartDate, bool pOnlyCharges)
        {
            // Filled only by the query, so when it fails the error is logged and the caller gets 0
            // or an empty list instead of an exception.
            List<int> reservationIDs = new List<int>();
            try
            {
                // Transactions with Cancel_TransactionID set are skipped. A transaction counts as
                // invoiced only through an SxInvoiceTransaction row that is not cancelled, so a
                // cancelled invoice leaves it un-invoiced. EXISTS yields each reservation once
                // however many such transactions it has.
                string sql = "SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK)" +
                             " WHERE R.ReservationStatusID=" + (int)ReservationStatusConsts.CheckedOut +
                             " AND R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                             " AND R.DateDepart>=@StartDate" +
                             " AND EXISTS(SELECT 1 FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID" +
                             " AND T.Cancel_TransactionID IS NULL" +
                             (pOnlyCharges ? " AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL" : "") +
                             " AND NOT EXISTS(SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=T.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + "))" +
                             " ORDER BY R.ReservationID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    // Only the date part is bound, so a start of 14:30 still matches reservations
                    // departing earlier that same day.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                            reservationIDs.Add(await DB.SQLGetId(SQLdta, 0));
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "SdhReservation.GetUnInvoicedCheckedOutResers", ex);
            }
            // The result is an int when counting, else a List<int>, so callers must cast by the
            // flag they passed.
            if (pDoCount)
                return reservationIDs.Count;
            return reservationIDs;
        }
    }
}
