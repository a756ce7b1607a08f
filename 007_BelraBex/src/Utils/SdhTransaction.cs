/*
 * Builds SQL filters and queries over the transaction and invoice tables to void, cancel, transfer
 * and check transactions. The cancellation paths load transactions with a hand-built JOIN and
 * WHERE suffix through LoadTransactions. They then either void each distinct invoice those
 * transactions sit on, or cancel each transaction into a shared TransactionEditBatch whose
 * balances are applied at the end. The invoice, export and cancel-state checks split a list of IDs
 * into batches of 1000 and query each batch on its own database handler, all at once, then merge
 * the results. The transfer overloads either funnel single IDs into the list-based TransferTrans,
 * or load one transaction, reassign its folio, contact or account, and save it through
 * EditTransaction. Many methods take an optional IDatabase and DbTransaction so they can run
 * inside a transaction the caller already has open.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        #region Cancel

        /// <summary>Voids every invoice that holds one of the reservation's cancellable transactions,
        /// once per invoice. An invoice that cannot be voided is logged and its transactions stay active.</summary>
        public static async Task VoidCancellationInvoices(int pReservationID, string pReason, int pActiveUserID, bool pIsCancellation)
        {
            // A reservation ID that is zero or negative means there is nothing to void, so the
            // method returns without touching the database.
            if (pReservationID <= 0) return;
            try
            {
                // The clause selects the reservation's transactions that are not yet cancelled.
                // When pIsCancellation is false, the payment, refund and fee filters are left out
                // of the clause.
                List<SdhTransactionModel> transactions = await LoadTransactions(getCancelAllWhereClause(pReservationID, pIsCancellation));
                if (transactions == null) return;

                // One invoice model for the active venue is created here and passed by ref to
                // every VoidInvoice call, so the loop reuses it instead of building one per
                // invoice.
                SdhInvoiceModel invoiceModel = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                // Several transactions can share one invoice. HashSet.Add returns false for a
                // repeat, so the second transaction found on invoice 42 skips the void.
                HashSet<int> processedInvoiceIDs = new HashSet<int>();
                foreach (SdhTransactionModel transaction in transactions)
                {
                    // A transaction with no non-cancelled invoice link is skipped. Each check is a
                    // separate query on a freshly opened handler.
                    if (!IsOnInvoice(transaction.TransactionID, out int invoiceID)) continue;
                    if (!processedInvoiceIDs.Add(invoiceID)) continue; // one void per invoice

                    // A failed void is only logged and the loop continues, so the remaining
                    // invoices are still attempted.
                    if (!SdhInvoice.VoidInvoice(ref invoiceModel, invoiceID, pReason, pActiveUserID, true))
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Important,
                            "Could not void invoice #" + invoiceID + " for cancellation of reservation #" + pReservationID + " - its transactions stay active");
                }
            }
            catch (Exception ex)
            {
                // A load or lookup failure is wrapped and rethrown. Invoices already voided
                // earlier in the loop stay voided.
                throw new Exception("Could not void invoices for cancellation", ex);
            }
        }

        /// <summary>
        /// Returns a JOIN plus WHERE suffix for LoadTransactions. A row matches when it belongs to
        /// the reservation, or was transferred from it without a POS tab. If its reservation is in
        /// a group, the row is kept only when the group is this reservation, or the row was not
        /// moved between reservations, or it was moved but carries a package rate or is not a
        /// daily-usage product. Rows on reservations outside any group are kept whenever the first
        /// test matches.
        /// </summary>
        private static string getCancelAllWhereClause(int pReservationID, bool pIsCancellation)
        {
            // The reservation ID is an int, so concatenating it can only add digits to the SQL.
            // NOLOCK reads reservations without waiting on row locks.
            string _clause = " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID = SdReservations.ReservationID" +
                " WHERE (SdTransactions.ReservationID=" + pReservationID + 
                    " OR (SdTransactions.TransferedFrom_ReservationID=" + pReservationID + " AND SdTransactions.PosTabID IS NULL))" +
                " AND ((SdReservations.Group_ReservationID IS NOT NULL AND (SdReservations.Group_ReservationID = " + pReservationID + 
                " OR (SdTransactions.ReservationID = SdTransactions.TransferedFrom_ReservationID) " + 
                " OR (SdTransactions.ReservationID != SdTransactions.TransferedFrom_ReservationID AND Package_RateNameID IS NOT NULL";
            // The closing brackets end the daily-usage test, the group-member alternatives and the
            // group branch, in that order. The next line supplies the non-group alternative.
            _clause += " OR SdTransactions.ProductTypeType != " + (int)ProductTypeRecord.DailyUsage + ")))";
            _clause += " OR SdReservations.Group_ReservationID IS NULL) ";

            //As AccountID is already taken bu the PaymentResponsibility, recheck them here too          
            _clause += " AND (AccountID IS NULL OR AccountID<>" + SdlCache.ActiveVenue.AccountID + ")";

            // On cancellation a row passes the payment filter when it is not a payment, or when it
            // is a positive payment whose payment type has ShowRefund set to false. Refund
            // products and early-checkout fee expenses are excluded as well.
            if (pIsCancellation) //only cancel payments on cancellation (not checkout)
                _clause += " AND ((SdTransactions.PaymentTypeID IS NULL) OR ((SdTransactions.Amount > 0) AND ((SELECT P.ShowRefund FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=SdTransactions.PaymentTypeID) =" + DatabaseHandler.SQLBoolean(false) + ")))" +
                " AND ((SdTransactions.ProductID IS NULL) OR (SdTransactions.ProductID<>" + (int)OperatingProduct.REFUND + "))" +
                " AND (SdTransactions.ExpenseTypeID IS NULL OR (SdTransactions.ExpenseTypeID<>" + (int)ExpenseTypes.EarlyChkOutFee + "))";

            // This filter is appended last so every path excludes rows already cancelled. A second
            // run over the same reservation therefore skips anything already reversed.
            _clause += " AND Cancel_TransactionID IS NULL";
            return _clause;
        }

        /// <summary>
        /// Cancels every non-cancelled transaction on reservations whose Conf_ReservationID is
        /// pConfID. All cancellations share one batch, so balances are recalculated once at the end
        /// rather than once per transaction.
        /// </summary>
        public static async Task CancelConferenceTransactions(int pConfID, int pActiveUserID, bool pIsCancellation = true, IDatabase? DB = null, DbTransaction? pDBTran = null)
        {
            if (pConfID <= 0) return;
            // The batch is created outside the try block so the catch block can still apply
            // balance changes gathered before a failure.
            TransactionEditBatch batch = new TransactionEditBatch();
            try
            {
                string _clause = " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID" +
                    " WHERE SdReservations.Conf_ReservationID=" + pConfID + " AND SdTransactions.Cancel_TransactionID IS NULL";

                //As AccountID is already taken bu the PaymentResponsibility, recheck them here too          
                _clause += " AND (AccountID IS NULL OR AccountID<>" + SdlCache.ActiveVenue.AccountID + ")";

                if (pIsCancellation)//only cancel payments on cancellation (not checkout)
                    _clause += " AND SdTransactions.PaymentTypeID IS NULL";

                // The caller's DB and DbTransaction are passed to the load and to each
                // cancellation, so with an outer transaction all reads and writes run inside it.
                List<SdhTransactionModel>? transactions = await LoadTransactions(_clause, DB: DB, pDBTran: pDBTran);
                if (transactions != null)
                {
                    foreach (SdhTransactionModel transaction in transactions)
                    {
                        await cancelTransaction(transaction, "Conference Cancelled", false, pActiveUserID, false, DB:DB, pDBTran:pDBTran, pBatch:batch);
                    }
                }
                // The batch's balances are applied only after every transaction in the loop has
                // been cancelled.
                updateBatchBalances(batch, DB, pDBTran);
            }
            catch (Exception ex)
            {
                // On failure, the balances for the transactions already cancelled are applied, but
                // only when no outer DbTransaction was given. With an outer transaction nothing is
                // applied here, and the wrapped exception goes to the caller.
                if (pDBTran == null) updateBatchBalances(batch, DB, null);
                throw new Exception("Could not cancel conference transactions", ex);
            }
        }

        /// <summary>
        /// Returns true only for a positive ID whose row in the shared transactions table has a
        /// non-null export ID. Zero or a negative ID returns false without a query.
        /// </summary>
        public static async Task<bool> IsExported(int pTranID, IDatabase? DB = null, DbTransaction? pDBTran = null)
        {
            bool _exist = pTranID > 0;
            if (_exist)
            {
                // The table name comes from SdlCache.GetSharedTableName rather than a literal, so
                // this check reads the same table as getExportedTransactionIDsBatch.
                _exist = await DBUtils.Exists(SdlCache.GetSharedTableName("SdTransactions"), "WHERE Pastel_ExportID IS NOT NULL AND TransactionID = " + pTranID, DB: DB, pDBTran: pDBTran);
            }
            return _exist;
        }
        
        /// <summary>
        /// Sets ChannelID either on every transaction in a point-of-sale batch or on one
        /// transaction, depending on pModel.Selection.
        /// </summary>
        public static async Task<bool> SaveChannelComms(SdhTransactionModel pModel)
        {
            string _Selection = string.Empty;
            // Only "Update_Batches" targets the batch ID. Any other value, including null, falls
            // to the default and updates a single TransactionID.
            switch (pModel.Selection)
            {
                case "Update_Batches":
                    _Selection = " WHERE PointOfSaleBatchID=" + pModel.PointOfSaleBatchID;
                    break;
                default: //Update transaction types by default
                    _Selection = " WHERE TransactionID=" + pModel.TransactionID;
                    break;
            }

            // OUTPUT ... INTO writes the TransactionID of each row this statement actually changes
            // into SdTransactionsUpdated, as part of the same statement.
            string _Command = "UPDATE SdTransactions" +
                " SET ChannelID=" + pModel.ChannelID +
                " OUTPUT INSERTED.TransactionID INTO SdTransactionsUpdated" +
                _Selection;
            return await DBUtils.Execute(_Command);
        }

        #endregion
        /// <summary>
        /// Same result as the two-argument IsOnInvoice; the invoice ID is discarded.
        /// </summary>
        public static bool IsInvoiced(int pTranID, IDatabase? DB = null, DbTransaction? pDBTran = null)
        {
            return IsOnInvoice(pTranID, DB: DB, pDBTran: pDBTran);
        }

        public static bool IsOnInvoice(int pTransactionID, IDatabase? DB = null, DbTransaction? pDBTran = null)
        {
            // Returns false for an ID that is zero or negative before calling the overload that
            // reports the invoice ID.
            return pTransactionID > 0 ? IsOnInvoice(pTransactionID, out _, DB: DB, pDBTran: pDBTran) : false;
        }

        /// <summary>
        /// Finds one non-cancelled invoice link for the transaction and returns its invoice ID
        /// through pInvoiceID, or -1 if there is none. When DB is null it opens and disposes its
        /// own handler; a handler passed in by the caller is left open.
        /// </summary>
        public static bool IsOnInvoice(int pTranID, out int pInvoiceID, IDatabase? DB = null, DbTransaction? pDBTran = null)
        {
            pInvoiceID = -1;
            if (pTranID <= 0) return false;
            // _Del records whether this method owns the handler, so the finally block disposes
            // only a handler it created.
            bool _Del = (DB == null);
            try
            {
                if (_Del) DB = DatabaseHandler.GetDatabaseHandler("");
                // TOP 1 with no ORDER BY means that if the transaction is linked to several
                // non-cancelled invoices, which invoice ID comes back is not fixed.
                string _Command = "SELECT TOP 1 I.InvoiceID " +
                    "FROM SdInvoices I WITH (NOLOCK) " +
                    "WHERE EXISTS ( " +
                    "SELECT 1 FROM SxInvoiceTransaction SX WITH (NOLOCK) " +
                    "WHERE SX.InvoiceID = I.InvoiceID AND SX.TransactionID = @TransactID " +
                    "AND SX.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                    " );";
                DB!.CreateCommand(_Command, pDBTran);
                DB.AddParameter("@TransactID", DbType.Int32, pTranID, ParameterDirection.Input);
                // The method is synchronous, so it waits on the ExecuteScalar task with .Result.
                object _Result = DB.ExecuteScalar().Result;
                // When no row comes back or the value is DBNull, pInvoiceID keeps its value of -1
                // and the method returns false.
                if (_Result != null && _Result != DBNull.Value) pInvoiceID = (int)_Result;
            }
            catch (Exception ex) { throw new Exception("Could not get details", ex); }
            finally { if (_Del && DB != null) DB.Dispose(); }
            return pInvoiceID > 0;
        }

        /// <summary>
        /// Checks the whole list in one query. The IDs are joined into an IN list, so [3, 7]
        /// becomes "IN (3,7)".
        /// </summary>
        public static async Task<bool> IsAnyOnInvoice(List<int> pTranIDs, IDatabase? DB = null, DbTransaction? pDBTran = null)
        {
            return await DBUtils.RowsExist("SxInvoiceTransaction", "TransactionID", " WHERE TransactionID IN (" + string.Join(",",pTranIDs.Select(x => x.ToString()).ToArray()) + ") AND IsCancelled=" + DatabaseHandler.SQLBoolean(false), DB: DB, pDBTran: pDBTran);
        }

        /// <summary>Returns the subset of the supplied transaction IDs that are on a non-cancelled invoice,
        /// checked in batches of 1000 that run in parallel.
        /// Returns an empty list when no input transactions are invoiced or any ID is not positive.</summary>
        public static async Task<List<int>> IsAllOnInvoice(List<int> pTranIDs)
        {
            List<int> invoicedTrans = new List<int>();

            if (!pTranIDs.Any() || pTranIDs.Any(T => T <= 0))
                return invoicedTrans;

            // Create tasks for each batch
            const int batchSize = 1000;
            List<Task<List<int>>> batchTasks = new List<Task<List<int>>>();

            // With 2500 IDs the loop takes the ranges 0-999, 1000-1999 and 2000-2499. Math.Min
            // stops the last GetRange from running past the end of the list.
            for (int i = 0; i < pTranIDs.Count; i += batchSize)
            {
                var batchIDs = pTranIDs.GetRange(i, Math.Min(batchSize, pTranIDs.Count - i));
                // Each batch task starts as soon as it is called. Every batch opens its own
                // handler, so the queries run concurrently.
                batchTasks.Add(isAllOnInvoiceBatch(batchIDs));
            }

            try
            {
                // Execute all batch tasks in parallel
                await Task.WhenAll(batchTasks);
            }
            catch (Exception ex)
            {
                // If any batch fails, the wrapped exception replaces the whole result, and the IDs
                // found by the other batches are discarded.
                throw new Exception("Could not check if all trans invoiced", ex);
            }

            // Combine results
            foreach (Task<List<int>> batchTask in batchTasks)
            {
                // All tasks have already completed here, so .Result does not block. Results are
                // appended in batch order; an ID linked to two non-cancelled invoices appears
                // twice.
                invoicedTrans.AddRange(batchTask.Result);
            }

            return invoicedTrans;
        }

        /// <summary>
        /// Joining to SdInvoices keeps only link rows whose invoice still exists. IsCancelled drops
        /// links that were cancelled.
        /// </summary>
        private static async Task<List<int>> isAllOnInvoiceBatch(List<int> pBatchIDs)
        {
            List<int> result = new List<int>();
            string _Command = "SELECT SxInvoiceTransaction.TransactionID" +
                " FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID" +
                " WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.TransactionID IN (" + string.Join(", ", pBatchIDs) + ")";

            using IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            DB.CreateCommand(_Command, null);
            using DbDataReader SQLdta = await DB.ExecuteReader();
            while (await SQLdta.ReadAsync())
            {
                result.Add(await DB.SQLGetId(SQLdta, 0));
            }
            return result;
        }

        /// <summary>Returns the subset of the supplied transaction IDs that already carry a
        /// Pastel export mark. One database round trip per 1000 IDs, run in parallel - the
        /// bulk counterpart of IsExported.</summary>
        private static async Task<HashSet<int>> getExportedTransactionIDs(List<int> pTranIDs)
        {
            // Unlike IsAllOnInvoice, the result is a HashSet, so duplicate IDs collapse and
            // non-positive IDs are not rejected up front.
            HashSet<int> result = new HashSet<int>();

            if (!pTranIDs.Any())
                return result;

            const int batchSize = 1000;
            List<Task<List<int>>> batchTasks = new List<Task<List<int>>>();

            for (int i = 0; i < pTranIDs.Count; i += batchSize)
            {
                var batchIDs = pTranIDs.GetRange(i, Math.Min(batchSize, pTranIDs.Count - i));
                batchTasks.Add(getExportedTransactionIDsBatch(batchIDs));
            }

            try
            {
                await Task.WhenAll(batchTasks);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not bulk-check exported transactions", ex);
            }

            foreach (Task<List<int>> batchTask in batchTasks)
            {
                // UnionWith merges the batch results without duplicates.
                result.UnionWith(batchTask.Result);
            }

            return result;
        }

        /// <summary>
        /// Returns the IDs in this batch that have a non-null export ID, using one query on its own
        /// handler.
        /// </summary>
        private static async Task<List<int>> getExportedTransactionIDsBatch(List<int> pBatchIDs)
        {
            List<int> result = new List<int>();
            string _Command = "SELECT TransactionID" +
                " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK)" +
                " WHERE Pastel_ExportID IS NOT NULL AND TransactionID IN (" + string.Join(", ", pBatchIDs) + ")";

            using IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            DB.CreateCommand(_Command, null);
            using DbDataReader SQLdta = await DB.ExecuteReader();
            while (await SQLdta.ReadAsync())
            {
                result.Add(await DB.SQLGetId(SQLdta, 0));
            }
            return result;
        }

        /// <summary>Fetches Cancel_TransactionID for the not yet cancelled rows in the supplied
        /// list in 1000-row batches and patches the model back into the list.</summary>
        private static async Task refreshCancelStateAsync(List<SdhTransactionModel>? pTransList)
        {
            // A null or empty list returns at once with no query.
            if (pTransList == null || pTransList.Count == 0) return;

            // Only rows with a positive ID that the list still shows as not cancelled are re-read.
            // Distinct avoids querying the same ID twice when it appears in several entries.
            List<int> ids = pTransList
                .Where(t => t.TransactionID > 0 && t.CancelTransactionID <= 0)
                .Select(t => t.TransactionID)
                .Distinct()
                .ToList();

            if (ids.Count == 0) return;

            const int batchSize = 1000;
            List<Task<Dictionary<int, int>>> batchTasks = new List<Task<Dictionary<int, int>>>();

            for (int i = 0; i < ids.Count; i += batchSize)
            {
                var batchIDs = ids.GetRange(i, Math.Min(batchSize, ids.Count - i));
                batchTasks.Add(refreshCancelStateBatch(batchIDs));
            }

            try
            {
                await Task.WhenAll(batchTasks);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not refresh transaction cancel state", ex);
            }

            Dictionary<int, int> refreshed = new Dictionary<int, int>();
            foreach (Task<Dictionary<int, int>> batchTask in batchTasks)
            {
                foreach (var kvp in batchTask.Result)
                    refreshed[kvp.Key] = kvp.Value;
            }

            // If none of the queried transactions are cancelled in the database, the list is left
            // as it is.
            if (refreshed.Count == 0) return;

            // Every entry that is still shown as not cancelled and whose ID came back gets the
            // cancelling transaction's ID. Duplicate entries for one ID all receive the same
            // value.
            for (int i = 0; i < pTransList.Count; i++)
            {
                var t = pTransList[i];
                if (t.TransactionID > 0 && t.CancelTransactionID <= 0
                    && refreshed.TryGetValue(t.TransactionID, out int newCancelID))
                {
                    t.CancelTransactionID = newCancelID;
                }
            }
        }

        /// <summary>
        /// The query filters on Cancel_TransactionID IS NOT NULL, so only cancelled rows come back.
        /// Each maps its TransactionID to the ID of the transaction that cancelled it.
        /// </summary>
        private static async Task<Dictionary<int, int>> refreshCancelStateBatch(List<int> pBatchIDs)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            string _Command = "SELECT TransactionID, Cancel_TransactionID" +
                " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK)" +
                " WHERE Cancel_TransactionID IS NOT NULL AND TransactionID IN (" + string.Join(", ", pBatchIDs) + ")";

            using IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
            DB.CreateCommand(_Command, null);
            using DbDataReader SQLdta = await DB.ExecuteReader();
            while (await SQLdta.ReadAsync())
            {
                int tranID = await DB.SQLGetId(SQLdta, 0);
                int cancelTranID = await DB.SQLGetId(SQLdta, 1);
                // Rows whose ID reads as zero or negative are ignored.
                if (tranID > 0)
                    result[tranID] = cancelTranID;
            }
            return result;
        }

        /// <summary>
        /// Returns a suffix starting with AND, meant to be appended to an existing WHERE clause;
        /// every case restricts rows to pVenueID. CANCELLED includes transferred rows, while
        /// CANCELLEDCURRENT excludes them. INCLUDES_CREDITNOTES keeps only active rows that carry a
        /// credit note. MOVED keeps active rows that were transferred.
        /// </summary>
        public static string CheckTransactionQuery(TransactionStatus pStatus, int pVenueID)
        {
            switch (pStatus)
            {
                case TransactionStatus.ACTIVE:
                    return " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.VenueID=" + pVenueID;
                case TransactionStatus.CANCELLED:
                    return " AND SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.VenueID=" + pVenueID;
                case TransactionStatus.CANCELLEDCURRENT:
                    return " AND SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.VenueID=" + pVenueID;
                case TransactionStatus.INCLUDES_CREDITNOTES:
                    return " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.CreditNoteID IS NOT NULL AND SdTransactions.VenueID=" + pVenueID;
                case TransactionStatus.MOVED:
                    return " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.VenueID=" + pVenueID;
                // CURRENT and any status not listed above get this filter: not cancelled, not
                // transferred, and not linked to a credit note.
                default:// TransactionStatus.CURRENT:
                    return " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.CreditNoteID IS NULL AND SdTransactions.VenueID=" + pVenueID;
            }
        }

        /// <summary>
        /// Returns false without loading anything when either ID is zero or negative. Otherwise it
        /// loads the transaction and cancels it with the reason "Credit Note Updated"; a null load
        /// also returns false.
        /// </summary>
        private static async Task<bool> cancelCreditNoteTransactions(int pCreditNoteID, int pTransactionID, int pActiveUserID)
        {
            bool okay = false;
            if (pCreditNoteID <= 0) return okay;
            if (pTransactionID <= 0) return okay;
            SdhTransactionModel? _Model = await Load(pTransactionID, null);
            if (_Model != null)
            {
                okay = await CancelTransaction(_Model, "Credit Note Updated", pActiveUserID, -1);
            }

            return okay;
        }

        /// <summary>
        /// Returns the IDs of the reservation's non-cancelled transactions. When there are none it
        /// returns null rather than an empty list.
        /// </summary>
        public static async Task<List<int>?> GetResTransIDs(int pResID)
        {
            List<int> tmpArr = new List<int>();
            try
            {
                string _Clause = " WHERE ReservationID=" + pResID + " AND Cancel_TransactionID IS NULL";
                string _Command = "SELECT TransactionID FROM SdTransactions WITH (NOLOCK)" + _Clause;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_Command);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            tmpArr.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex) { throw new Exception("Could not load transactions", ex); }
            // An empty result is turned into null here.
            return tmpArr.Count <= 0 ? null : tmpArr;
        }

        /// <summary>
        /// Same as the four-argument overload with pIsConf false, so ConfResID is cleared to -1.
        /// </summary>
        public static async Task TransferTrans(int pTranID, int pResID, int pActiveUserID)
        {
            await TransferTrans(pTranID, pResID, false, pActiveUserID);
        }
        /// <summary>
        /// Moves one transaction onto reservation pResID and bills it to that reservation's payment
        /// responsibility, unless it is an early-checkout transaction. Non-positive IDs return
        /// without loading anything.
        /// </summary>
        public static async Task TransferTrans(int pTranID, int pResID, bool pIsConf, int pActiveUserID)
        {
            if (pResID <= 0) return;
            if (pTranID <= 0) return;
            SdhTransactionModel? tran = await Load(pTranID, null);
            
            //defect 1768
            if (tran!.PaymentTypeID > 0)
                tran.OriginalReservationID = -1;

            // ConfResID is set to the target reservation only for a conference move; otherwise it
            // is cleared.
            tran.ConfResID = pIsConf ? pResID : -1;

            if (tran.ExpenseTypeID != (int)ExpenseTypes.EarlyChkOut) //EC trans always get contact after Ec processing
            {
                // Contact and account are both cleared first, so exactly one is set from the
                // responsibility. A responsibility ID of zero or less means the contact is used;
                // otherwise the responsibility ID becomes the AccountID.
                tran.ContactID = -1;
                tran.AccountID = -1;
                PaymentResponsibility _Resp = await SdhReservation.GetPaymentResponsibility(pResID);
                if (_Resp.PaymentResponsibilityID <= 0)
                    tran.ContactID = _Resp.ContactID;
                else 
                    tran.AccountID = _Resp.PaymentResponsibilityID;
            }

			// A transaction that has been moved onto a reservation is no longer marked as a cash
			// sale.
			tran.IsCashSale = false;

			tran.ReservationID = pResID;
            // EditTransaction saves the change with a reason naming the target; for reservation
            // 123 the text is "Folio changed to 123".
            tran = await EditTransaction(tran, "Folio changed to " + pResID, pActiveUserID, true, false);
        }
        /// <summary>
        /// Sets IgnoreRateRule on only the newest eligible transaction for the POS tab and product.
        /// A transaction is eligible when it has no POS rate rule or rate rule link and is not
        /// already flagged. Returns true when a row was updated.
        /// </summary>
        public static async Task<bool> UpdateTransToIgnoreRateRule(int pPosTabID, int pChargedProductID)
        {
            try
            {
                // The subquery repeats the outer filters, so MAX picks among eligible rows only.
                // If none match, no row is updated and the method returns false.
                string _Command =
                    "UPDATE SdTransactions SET IgnoreRateRule=" + DatabaseHandler.SQLBoolean(true) +
                    " WHERE PosTabID=@PosTabID AND ProductID=@ProductID AND POSRateRuleID IS NULL AND POSRateRuleLinkID IS NULL AND IgnoreRateRule = " + DatabaseHandler.SQLBoolean(false) +
                    " AND TransactionID = (SELECT MAX(TransactionID) FROM SdTransactions WITH (NOLOCK) WHERE PosTabID=@PosTabID AND ProductID=@ProductID AND POSRateRuleID IS NULL AND POSRateRuleLinkID IS NULL AND IgnoreRateRule=" + DatabaseHandler.SQLBoolean(false) + ");";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_Command);
                    DB.AddParameter("@PosTabID", DbType.String, pPosTabID, ParameterDirection.Input);
                    DB.AddParameter("@ProductID", DbType.String, pChargedProductID, ParameterDirection.Input);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception en)
            {
                // The failure is logged as a data error and then rethrown, so the caller still
                // sees it.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DataError, "Could not update transactions to ignore rate rule", en);
                throw new Exception("Could not update transactions to ignore rate rule", en);
            }

        }

        /// <summary>
        /// Reassigns only the contact and account, and at least one of them must be positive. Both
        /// values are stored as given, so passing -1 for one clears that field.
        /// </summary>
        public static async Task TransferTrans(int pTranID, int pContactID, int pAccountID, int pActiveUserID)
        {
            if (pContactID <= 0 && pAccountID <= 0) return;
            if (pTranID <= 0) return;
            SdhTransactionModel? tran = await Load(pTranID, null);

            //defect 1768
            if (tran!.PaymentTypeID > 0)
                tran.OriginalReservationID = -1;

            tran.ContactID = pContactID;
            tran.AccountID = pAccountID;
            tran = await EditTransaction(tran, "Account / Contact changed", pActiveUserID, true, false);
        }

        /// <summary>
        /// Same as the full overload with pUpdateStock set to true.
        /// </summary>
        public static async Task TransferTrans(int pTranID, int pContactID, int pAccountID, int pResID, int pActiveUserID)
        {
            await TransferTrans(pTranID, pContactID, pAccountID, pResID, pActiveUserID, true);
        }
        /// <summary>
        /// Wraps the single ID in a list and forwards it, with false for the flag before pTermno.
        /// </summary>
        public static async Task TransferTrans(int pTranID, int pContactID, int pAccountID, int pResID, int pActiveUserID, bool pUpdateStock, int pOriginator_UserID = -1, string pTermno = "")
        {
            await TransferTrans(new List<int> { pTranID }, pContactID, pAccountID, pResID, pActiveUserID, pUpdateStock, pOriginator_UserID, false, pTermno);
        }
        /// <summary>
        /// Forwards to the list-based TransferTrans with pActiveUserID in the originator position
        /// and with false for the flag before pTermno. pLoadedTrans is passed through unchanged.
        /// </summary>
        public static async Task TransferPOSTrans(List<int> pTranIDs, int pContactID, int pAccountID, int pResID, int pActiveUserID, bool pUpdateStock, int pOriginator_UserID = -1, string pTermno = "", List<SdhTransactionModel>? pLoadedTrans = null)
        {
            await TransferTrans(pTranIDs, pContactID, pAccountID, pResID, pActiveUserID, pUpdateStock, pActiveUserID, false, pTermno, pLoadedTrans);
        }

    }

}
