/*
 * Reads and updates rows of the SdTransactions table through IDatabase handlers from
 * DatabaseHandler.GetDatabaseHandler(), building SQL by concatenating IDs and flags into the text.
 * Most methods open and dispose their own handler. UpdateCommPaid and checkForCommission can
 * instead use a caller's handler and DbTransaction, and they dispose only a handler they created
 * themselves. The larger flows (un-allocating accommodation, moving a credit note onto a
 * reservation, and cancelling a reservation) load transaction models with Load, change fields, and
 * write them back through EditTransaction, SaveReservationTransaction or CancelTransaction.
 * Failures are either rethrown wrapped in a new Exception with the original as the inner
 * exception, or logged through CustomLogger and turned into a return value.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers.Extensions;
using Infrastructure.Common;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.RevmaxInvoice;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;

#endregion

namespace BelraBex
{
    //Deprecated SqlDataReader Replaced by DbDataReader :
    public partial class SdhTransaction
    {
        #region Methods

        /// <summary>
        /// Un-allocates the accommodation.
        /// </summary>
        /// <param name="pRreservationID">The rerervation id.</param>
        /// <param name="pActiveUserID">The active user id.</param>
        /// <returns></returns>
        public static async Task<bool> UnAllocateAccommodation(int pRreservationID, int pActiveUserID)
        {
            // A non-positive reservation ID returns false without touching the database; otherwise
            // the method returns true once every edit has run, or throws.
            if (pRreservationID <= 0)
                return false;

            try
            {
                // Maps each accommodation transaction ID to its summed levy amount, so each
                // transaction is loaded and edited once even if the reader returns its ID on
                // several rows.
                Dictionary<int, decimal> transactionsToUpdate = new Dictionary<int, decimal>();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Selects uncancelled accommodation-type transactions that are either booked
                    // directly on the reservation (not transferred) or transferred from it. Column
                    // 1 is a correlated subquery summing uncancelled levy rows whose
                    // LevySource_TransactionID points at that transaction, skipping levies whose
                    // rate type for the row's rate name is FixedPerReservation.
                    DB.CreateCommand("SELECT SdTransactions.TransactionID " +
                     " ,(SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.Cancel_TransactionID IS NULL " +
                     " AND ((ReservationID=" + pRreservationID + " AND TransferedFrom_ReservationID IS NULL) " +
                     " OR TransferedFrom_ReservationID=" + pRreservationID + ") AND T.LevyID IS NOT NULL AND T.LevySource_TransactionID = SdTransactions.TransactionID" +
                     " AND ((SELECT TOP 1 (LevyRateType) FROM SxRateNameLevy WITH (NOLOCK) WHERE " +
                     " SxRateNameLevy.LevyID = T.LevyID AND SxRateNameLevy.RateNameID = T.RateNameID)" +
                     " <> " + (int)LevyRateType.FixedPerReservation + "))" +
                     " FROM SdTransactions WITH (NOLOCK)" +
                     " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                     " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                     " WHERE SdTransactions.Cancel_TransactionID IS NULL AND ((ReservationID=" + pRreservationID + " AND TransferedFrom_ReservationID IS NULL) OR TransferedFrom_ReservationID=" + pRreservationID + ")" +
                     " AND SdlProductTypes.ProductTypeType=" + (int)ProductType.Accommodation, (DbTransaction)null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int transactionId = await DB.SQLGetId(SQLdta, 0);
                            decimal levyAmount = await DB.SQLGetDecimal(SQLdta, 1);

                            // Repeated IDs are added together rather than making Add throw, e.g.
                            // rows (10, 5.00) and (10, 2.50) leave key 10 holding 7.50.
                            if (transactionsToUpdate.ContainsKey(transactionId))
                            {
                                transactionsToUpdate[transactionId] += levyAmount;
                            }
                            else
                            {
                                transactionsToUpdate.Add(transactionId, levyAmount);
                            }
                        }
                    }
                }

                // The reader and handler are already disposed here, so Load and EditTransaction
                // run on their own connections.
                foreach (KeyValuePair<int, decimal> transToUpdate in transactionsToUpdate)
                {
                    int transactionID = transToUpdate.Key;
                    decimal levyAmount = transToUpdate.Value;

                    // IDs whose Load returns null are skipped without error.
                    SdhTransactionModel tran = await Load(transactionID);
                    if (tran != null)
                    {
                        tran.Comments = "Unallocated";
                        // ProductID becomes 1 and the non-fixed levy total is folded into the
                        // amount, e.g. an amount of 100 with levies of 7.50 is saved as 107.50.
                        tran.ProductID = 1;
                        tran.Amount += levyAmount;

                        tran = await EditTransaction(tran, "Removed from calendar", pActiveUserID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the query, a load or an edit surfaces as this wrapped exception
                // instead of a false result.
                throw new Exception("Could not un-allocate transactions", ex);
            }

            return true;
        }

        /// <summary>
        /// Updates the POS printed.
        /// </summary>
        /// <param name="pPosTabID">The pos tab ID.</param>
        /// <param name="pMarkPaymentsLeviesExpencesOnly">if set to <c>true</c> [mark payments levies expences only].</param>
        public static async Task UpdatePOSPrinted(int pPosTabID, bool pMarkPaymentsLeviesExpencesOnly = false)
        {
            // Only uncancelled rows of the tab that are not yet printed are matched, so a repeated
            // call touches only rows added since the last one.
            string query = "UPDATE SdTransactions SET " +
                " IsPOSPrinted=" + DatabaseHandler.SQLBoolean(true) +
                " WHERE PosTabID=" + pPosTabID +
                " AND Cancel_TransactionID IS NULL AND IsPOSPrinted=" + DatabaseHandler.SQLBoolean(false);

            // With the flag set, the update is limited to rows without a product.
            if (pMarkPaymentsLeviesExpencesOnly)
                query += " AND ProductID IS NULL";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(query, null);
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Repoints references from one transaction to another: every uncancelled row whose
        /// Refund_TransactionID or Cancellation_TransactionID equals pOldTranID gets pNewTranID.
        /// Both updates run on the caller's handler and pDBTran, and the caller keeps ownership of
        /// DB.
        /// </summary>
        public static async Task UpdateRefunCancellationID(int pNewTranID, int pOldTranID, IDatabase DB, DbTransaction pDBTran)
        {
            string query = "UPDATE SdTransactions SET " + string.Format(" Refund_TransactionID={0}", pNewTranID) +
                string.Format(" WHERE Refund_TransactionID={0}", pOldTranID) + " AND Cancel_TransactionID IS NULL";
            DB.CreateCommand(query, pDBTran);
            await DB.ExecuteNonQuery();

            query = "UPDATE SdTransactions SET " + string.Format(" Cancellation_TransactionID={0}", pNewTranID) +
                string.Format(" WHERE Cancellation_TransactionID={0}", pOldTranID) + " AND Cancel_TransactionID IS NULL";
            DB.CreateCommand(query, pDBTran);
            await DB.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the POS plated.
        /// </summary>
        /// <param name="pPosTabID">The pos tab ID.</param>
        /// <param name="pTrans">The trans.</param>
        public static async Task updatePOSPlated(int pPosTabID, List<SdhTransactionModel> pTrans)
        {
            // Returns early on a non-positive tab, a null list or an empty list; an empty list
            // would otherwise produce an empty IN () list.
            if (pPosTabID <= 0 || pTrans == null || pTrans.Count <= 0)
                return;

            // Example: tab 12 with transactions 5 and 9 gives "WHERE PosTabID=12 AND TransactionID
            // IN (5,9)"; listed IDs that belong to another tab are left unchanged.
            var query = "UPDATE SdTransactions SET " +
                " HasBeenPlated=" + DatabaseHandler.SQLBoolean(true) +
                " WHERE PosTabID=" + pPosTabID +
                " AND TransactionID IN (" + string.Join(",", pTrans.Select(T => T.TransactionID.ToString()).ToArray()) + ")";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(query, null);
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the credit note paid.
        /// </summary>
        /// <param name="pTranID">The tran ID.</param>
        public static async Task UpdateCreditNotePaid(int pTranID)
        {
            // Besides setting CreditNotePaid, a Pastel_ExportID of 0 is turned into NULL and any
            // other value is kept.
            var query = "UPDATE SdTransactions SET" +
                " CreditNotePaid=" + DatabaseHandler.SQLBoolean(true) + ", Pastel_ExportID=(CASE WHEN Pastel_ExportID = 0 THEN NULL ELSE Pastel_ExportID END) WHERE TransactionID=" + pTranID;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(query, null);
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the comm paid.
        /// </summary>
        /// <param name="pIsPaid">if set to <c>true</c> [is paid].</param>
        /// <param name="pTransactionID">The transaction ID.</param>
        public static async Task UpdateCommPaid(bool pIsPaid, int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var query = "UPDATE SdTransactions SET" +
                " CommissionPaid=" + DatabaseHandler.SQLBoolean(pIsPaid) +
                " WHERE TransactionID=" + pTransactionID;

            // Only a handler created here is disposed in finally; a caller-supplied DB stays open
            // so the caller can keep using it within pDBTran.
            var doDispose = DB == null;
            try
            {
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand(query, pDBTran);
                await DB.ExecuteNonQuery();
            }
            finally
            {
                if (doDispose && DB != null)
                {
                    DB.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks for commission.
        /// </summary>
        /// <param name="pTranID">The tran ID.</param>
        /// <returns></returns>
        static async Task<int> checkForCommission(int pTranID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Follows the same handler ownership rule as UpdateCommPaid. Returns the ID of the
            // first non-income row whose Comm_TransactionID is pTranID, or 0 when none exists;
            // cancelled rows are not filtered out here.
            var doDispose = DB == null;
            try
            {
                var query = "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE Comm_TransactionID=" + pTranID + " AND IsIncome=" + DatabaseHandler.SQLBoolean(false);
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                DB.CreateCommand(query, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Could not check value", ex);
            }
            finally
            {
                if (doDispose && DB != null)
                {
                    DB.Dispose();
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Checks for Commission.
        /// </summary>
        /// <param name="pResID">The reservation ID.</param>
        /// <returns></returns>
        public static async Task<int> CheckCommission(int pResID)
        {

            try
            {
                // Finds the first uncancelled non-income commission expense on the reservation and
                // returns its ID, or -1 when there is none, unlike checkForCommission's 0.
                var query = "SELECT TransactionID FROM SdTransactions WITH (NOLOCK)" +
                " WHERE ReservationID=" + pResID +
                " AND ExpenseTypeID=" + (int)ExpenseType.Commission +
                " AND Cancel_TransactionID IS NULL AND IsIncome=" + DatabaseHandler.SQLBoolean(false);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Could not check value", ex);
            }

            return -1;
        }

        /// <summary>
        /// Reverses the comm.
        /// </summary>
        /// <param name="pTranID">The tran ID.</param>
        /// <param name="pActiveUserID">The active user ID.</param>
        public static async Task ReverseComm(int pTranID, int pActiveUserID)
        {
            // A transaction that cannot be loaded is ignored; otherwise it is cancelled with the
            // reason "Commission Updated".
            var tran = await SdhTransaction.Load(pTranID);
            if (tran != null)
            {
                await SdhTransaction.CancelTransaction(tran, "Commission Updated", pActiveUserID);
            }
        }

        /// <summary>
        /// Allocates the credit note to reservation.
        /// </summary>
        /// <param name="pResID">The res ID.</param>
        /// <param name="pTranID">The tran ID.</param>
        /// <param name="pActiveUserID">The active user ID.</param>
        /// <param name="pTerminalID">The terminal ID.</param>
        /// <returns></returns>
        public static async Task<bool> AllocateCreditNoteToReservation(int pResID, int pTranID, int pActiveUserID, string pTerminalID)
        {
            // Returns false when the transaction cannot be loaded, pResID is not positive, either
            // save fails, or the reservation row is not found. The transaction is saved twice:
            // first with its amount inverted, then with its loaded sign and the reservation's
            // details.
            var tran = await SdhTransaction.Load(pTranID);
            if (tran != null && pResID > 0)
            {
                //We need to INVERT the tran amount to allocate it to the reservation
                tran.Amount *= -1;

                // Keeps the original comments so the second save can restore them after the first
                // save used a generated description.
                string comments = tran.Comments;

                //Update The tran details
                tran.Comments = SdlPaymentType.GetPaymentTypeDescription(31) + " - (" + pResID + " - " + await SdhReservation.GetGuestName(pResID) + ")";
                // The first save is dated today; the second uses the reservation's arrival date
                // instead.
                tran.DateEffective = Methods.GetCurrentDate();

                //Save the tran
                if (SdhTransaction.SaveReservationTransaction(ref tran, pActiveUserID))
                {
                    //Switch off credit note
                    await SdhTransaction.UpdateCreditNotePaid(pTranID);
                    // tran.TransactionID as it stands after the first save is marked paid
                    // alongside the original pTranID.
                    await SdhTransaction.UpdateCreditNotePaid(tran.TransactionID);

                    //Get reservation details
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        // Reads the arrival date, agent account, contact, conference link and
                        // conference flag; the column order here fixes the ordinals read below.
                        DB.CreateCommand("SELECT DateArrival, Agent_AccountID, ContactID, Conf_ReservationID, IsConfRoom FROM SdReservations WITH (NOLOCK) WHERE ReservationID= " + pResID, null);

                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                // Flips the amount back to its loaded sign, e.g. a loaded 150 was
                                // saved as -150 first and is 150 again for the second save.
                                tran.Amount *= -1;

                                tran.DateEffective = await DB.SQLGetDateTime(SQLdta, 0);
                                tran.AccountID = await DB.SQLGetId(SQLdta, 1);

                                // The contact is taken only when the reservation has no agent
                                // account, so an agent-booked reservation carries the agent
                                // account instead.
                                if (tran.AccountID <= 0)
                                    tran.ContactID = await DB.SQLGetId(SQLdta, 2);
                                tran.OriginalAccountID = -1;
                                tran.ReservationID = pResID;

                                // Sort out conference reservations (or not!)
                                tran.ConfResID = await DB.SQLGetId(SQLdta, 3);
                                // The transaction moves to the conference reservation only when
                                // the conference link is positive and IsConfRoom is true; e.g.
                                // ConfResID 40 with IsConfRoom false keeps ReservationID at pResID
                                // while ConfResID stays 40.
                                bool isConferenceReservation = tran.ConfResID > 0;
                                if(isConferenceReservation)
                                {
                                    isConferenceReservation = await DB.SQLGetBoolean(SQLdta, 4);
                                }
                                if (isConferenceReservation)
                                {
                                    tran.ReservationID = tran.ConfResID;
                                }

                                tran.TerminalID = pTerminalID;
                                tran.PaymentTypeID = 31;
                                tran.Comments = comments;

                                //Save the tran
                                if (SdhTransaction.SaveReservationTransaction(ref tran, pActiveUserID))
                                    return true;
                            }
                        }
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Updates the revmax fields.
        /// </summary>
        /// <param name="pData">The data.</param>
        /// <param name="pTransactionIDs">The transaction i ds.</param>
        /// <returns></returns>
        public static async Task<bool> UpdateRevmaxFields(RevmaxSaveResponse pData, List<int> pTransactionIDs)
        {
            // An empty list returns false without a query; pTransactionIDs must not be null.
            if (pTransactionIDs.Count.Equals(0))
                return false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {

                    // Column names come from nameof on the struct and model properties, so those
                    // property names must match SdTransactions columns. Each value goes through
                    // SQLString(true), and ReceiptGlobalNo is converted to a string first. Returns
                    // true only when at least one row changed.
                    var tranQuery = $@"UPDATE SdTransactions SET
                                        {nameof(ESDTranDetailStruct.ESDInvoiceDate)} = {pData.FiscalDay.SQLString(true)},
                                        {nameof(SdhTransactionModel.ESDVerificationCode)} = {pData.QRCode.SQLString(true)},
                                        {nameof(ESDTranDetailStruct.ESDInvoiceNumber)} = {pData.ReceiptGlobalNo.ToString().SQLString(true)},
                                        {nameof(ESDTranDetailStruct.ESDInvoiceCode)} = {pData.VerificationCode.SQLString(true)},
                                        {nameof(ESDTranDetailStruct.FiscalCode)} = {pData.VerificationLink.SQLString(true)}
                                        WHERE {nameof(SdhTransactionModel.TransactionID)} IN ({string.Join(",", pTransactionIDs)})";
                    DB.CreateCommand(tranQuery, null);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, and the method then returns true, so a
                // false result only means an empty list or no matching rows.
                CustomLogger.CreateLog(
                        SdlCache.ActiveVenue.VenueID,
                        Infrastructure.Common.Enums.LordaliaLogType.LordaliaException,
                        "Could not update Revmax Transaction ESD details.",
                        ex, false);
            }
            return true;
        }

        /// <summary>
        /// Processes the cancellation of a reservation.
        /// </summary>
        /// <param name="pData">The cancellation data.</param>
        /// <returns></returns>
        public static async Task<bool> ProcessCancellation(ProcessCancellationStruct pData)
        {
            try
            {
                // A conference master reservation (its own ID equals ConfResID) cancels
                // transactions across the conference. Any other reservation cancels only its own
                // transactions, attributed to the venue's interface user when it came through a
                // channel (ChannelID > 0).
                if (pData.Res.ConfResID > 0 && pData.Res.ReservationID == pData.Res.ConfResID)
                {
                    await CancelConferenceTransactions(pData.Res.ConfResID, pData.ActiveUserID);
                }
                else
                {
                    await CancelAllTransactions(pData.Res.ReservationID, false, pData.CancelReason, pData.Res.ChannelID > 0 ? SdlCache.ActiveVenue.InterfaceUserID : pData.ActiveUserID);
                }

                //If the reservation becomes 0 balance and Cancelled, we then need to invoice 
                await InvoiceRefundedZeroBalancedBooking(pData.Res, pData.ActiveUserID);
            }
            catch (Exception ex)
            {
                // Any failure in cancelling or invoicing is logged, makes the method return false,
                // and skips the activity entry below.
                CustomLogger.CreateLog(
                        SdlCache.ActiveVenue.VenueID,
                        Infrastructure.Common.Enums.LordaliaLogType.CancellationException,
                        "ProcessCancellation() failed", ex, false);
                return false;
            }
            // The activity is recorded only after cancellation and invoicing have both completed.
            await SdlActivityLog.AddActivity("User cancelled reservation", ActivityCategory.Reservation, pData.Res.ReservationID, pData.ActiveUserID);
            return true;
        }
        #endregion
    }
}
