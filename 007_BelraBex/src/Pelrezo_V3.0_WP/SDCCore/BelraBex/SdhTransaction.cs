/*
 * Reads and reshapes a reservation's transactions. Single-value lookups each open their own
 * database handler, run one query, and fall back to a default (0, -1 or an empty string) when no
 * usable value comes back. The list helpers flatten transactions and their levy children into one
 * list and drop cancelled entries. The account-switch path loads a reservation's or group's
 * transactions, looks up all invoiced and exported IDs in bulk, then moves the rest to a new
 * account or contact through UpdateAccountID. The date-check overloads choose which transaction
 * set to load and pass the reservation's fields to a longer overload.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using System.Linq;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Services that check if an accommodation charge already exist
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pEffectiveDate"></param>
        /// <param name="pUseOriginal"></param>
        /// <param name="pContactID"></param>
        /// <returns></returns>
        public static async Task<bool> AccomChargeExist(int pResID, DateTime pEffectiveDate, bool pUseOriginal, int pContactID)
        {
            // Starts at -1 so that "no row" and "null result" both end up below the
            // greater-than-zero test at the return.
            object objResult = -1;
            try
            {
                string sql = "SELECT TOP 1 SdTransactions.TransactionID "
                         + "FROM SdTransactions WITH (NOLOCK) "
                         + "INNER JOIN SdlProducts WITH (NOLOCK) "
                         + "ON SdTransactions.ProductID=SdlProducts.ProductID "
                         + "INNER JOIN SdlProductTypes WITH (NOLOCK) "
                         + "ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID "
                         + "WHERE SdTransactions.Cancel_TransactionID IS NULL "
                         + "AND (SdlProductTypes.ProductTypeType=" + Convert.ToInt32(SdlProductTypes.AccommodationCharge).ToString()
                         + " OR SdlProductTypes.ProductTypeType=" + Convert.ToInt32(SdlProductTypes.Package).ToString() + ")";
                // With pUseOriginal set, transactions moved away from this reservation also count,
                // matched through TransferedFrom_ReservationID as well as ReservationID.
                if (pUseOriginal)
                {
                    sql += " AND (SdTransactions.TransferedFrom_ReservationID=" + pResID.ToString()
                        + " OR SdTransactions.ReservationID=" + pResID.ToString() + ")";
                }
                else
                {
                    sql += " AND SdTransactions.ReservationID=" + pResID.ToString();
                }
                // SqlDateTime.MinValue acts as the "no date" marker. This test and the one before
                // AddParameter must stay in step, so that the @DateEffective placeholder and its
                // parameter are either both present or both absent.
                if (pEffectiveDate != SqlDateTime.MinValue.Value)
                {
                    sql += " AND SdTransactions.DateEffective=@DateEffective";
                }
                // A contact ID of zero or below leaves the query open to every contact on the
                // reservation.
                if (pContactID > 0)
                {
                    sql += " AND SdTransactions.ContactID=" + pContactID.ToString();
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    if (pEffectiveDate != SqlDateTime.MinValue.Value)
                    {
                        // Only the date part is passed, so an effective date of 14:30 on a day
                        // matches transactions stored for that day at midnight.
                        DB.AddParameter("@DateEffective", DbType.DateTime, pEffectiveDate.Date, ParameterDirection.Input);
                    }
                    objResult = await DB.ExecuteScalar();
                }
                /* Check final result */
                if ((objResult != null) && (objResult != DBNull.Value) && (objResult.GetType() == typeof(int)))
                {
                    objResult = (int)objResult;
                }
                // ExecuteScalar yields null when TOP 1 finds no row; mapping it to -1 makes the
                // method return false.
                if (objResult == null)
                {
                    objResult = -1;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not check if accommodation charges exist", e);
            }
            // Any positive TransactionID means a live accommodation or package charge was found;
            // the -1 default gives false.
            return ((int)objResult > 0);
        }

        /// <summary>
        /// Rebuilds the caller's list in place. Cancelled entries are dropped, and any levy
        /// children still attached are flattened in through AddTranToTranArray.
        /// </summary>
        public static void RefreshTranArray(ref List<SdhTransactionModel> pTranArr)
        {
            List<SdhTransactionModel> tTranArrFinal = null;
            tTranArrFinal = pTranArr;
            // Nulling the caller's reference makes AddTranToTranArray start a fresh list, while
            // the old list is kept in tTranArrFinal to be walked. For example, [A cancelled, B]
            // becomes a new list [B].
            pTranArr = null;
            if (tTranArrFinal != null)
            {
                for (int i = 0; i < tTranArrFinal.Count; i++)
                {
                    if (!tTranArrFinal[i].IsCancelled)
                    {
                        AddTranToTranArray(tTranArrFinal[i], ref pTranArr);
                    }
                }
            }
        }

        /// <summary>
        /// The caller always gets a non-null list back, even when pTrans is null and nothing is
        /// added.
        /// </summary>
        public static void AddTransToTranArray(List<SdhTransactionModel> pTrans, ref List<SdhTransactionModel> pTranArr)
        {
            if (pTranArr == null)
            {
                pTranArr = new List<SdhTransactionModel>();
            }
            if (pTrans == null)
            {
                return;
            }
            for (int i = 0; i < pTrans.Count; i++)
            {
                AddTranToTranArray(pTrans[i], ref pTranArr);
            }
        }

        /// <summary>
        /// pTrans must not be null. A cancelled transaction is skipped together with all its
        /// levies, because they are only reached through it.
        /// </summary>
        public static void AddTranToTranArray(SdhTransactionModel pTrans, ref List<SdhTransactionModel> pTranArr)
        {
            if (pTranArr == null)
            {
                pTranArr = new List<SdhTransactionModel>();
            }
            if (pTrans.IsCancelled)
            {
                return;
            }
            // LevyTrans is detached before the parent is stored, so the list holds flat entries.
            // Passing the same model again later adds only the parent, not its levies a second
            // time.
            List<SdhTransactionModel> levyTrans = pTrans.LevyTrans;
            pTrans.LevyTrans = null;
            pTranArr.Add(pTrans);
            // Levies are flattened only for a parent with a product. Otherwise they are not added,
            // and they are no longer attached to the parent either.
            if ((pTrans.ProductID > 0) && (levyTrans != null))
            {
                foreach (SdhTransactionModel levyTran in levyTrans)
                {
                    // Each levy takes the parent's reservation, account, conference reservation
                    // and contact, so it follows its parent's ownership. The recursive call then
                    // flattens any levies of the levy.
                    levyTran.ReservationID = pTrans.ReservationID;
                    levyTran.AccountID = pTrans.AccountID;
                    levyTran.ConfResID = pTrans.ConfResID;
                    levyTran.ContactID = pTrans.ContactID;
                    AddTranToTranArray(levyTran, ref pTranArr);
                }
            }
        }

        /// <summary>
        /// Delegates to EditTransaction on the caller's open database and transaction, with text
        /// built from the new amount. For example, 12.5 gives "Amount changed to 12.50" in a
        /// culture that uses a dot as its decimal separator.
        /// </summary>
        public static async Task<SdhTransactionModel> UpdateCommissionAmount(SdhTransactionModel pModel, int pActiveUserID,
                                                     IDatabase DB, DbTransaction pDBTran)
        {
            return await EditTransaction(pModel,
                                   "Amount changed to " + pModel.Amount.ToString("0.00"),
                                   pActiveUserID, DB, pDBTran);
        }

        ///<summary>
        ///Service that requests a receipt ID for a specific TransactionID</summary>
        /// <param name="pTranID">Transcation number</param>
        public static async Task<int> GetReceiptID(int pTranID)
        {
            try
            {
                string sql = "SELECT ReceiptID"
                             + " FROM SdReceipts WITH (NOLOCK)"
                             + " WHERE TransactionID=" + pTranID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    object dbResult = await DB.ExecuteScalar();
                    // A missing receipt row, a NULL or a non-int value all fall through to the 0
                    // returned at the end.
                    if ((dbResult != null) && (dbResult != DBNull.Value) && (dbResult.GetType() == typeof(int)))
                    {
                        return (int)dbResult;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get receipt ID", e);
            }
            return 0;
        }

        ///<summary>
        ///Service that requests a expense type ID for a specific TransactionID</summary>
        /// <param name="pTranID">Transcation number</param>
        public static async Task<int> GetExpenseTypeID(int pTranID)
        {
            try
            {
                string sql = "SELECT ExpenseTypeID"
                             + " FROM SdTransactions WITH (NOLOCK)"
                             + " WHERE TransactionID=" + pTranID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    object dbResult = await DB.ExecuteScalar();
                    // A transaction with no expense type, or no matching row, yields 0.
                    if ((dbResult != null) && (dbResult != DBNull.Value) && (dbResult.GetType() == typeof(int)))
                    {
                        return (int)dbResult;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get expense type ID", e);
            }
            return 0;
        }

        /// <summary>
        /// Service that send a credit card reference for a specific TransactionID
        /// </summary>
        /// <param name="pTranID"></param>
        /// <returns></returns>
        public static async Task<string> GetCreditCardReference(int pTranID)
        {
            string oid = "";
            try
            {
                string sql = "SELECT CreditCardReference"
                         + " FROM SdTransactions WITH (NOLOCK)"
                         + " WHERE TransactionID=" + pTranID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // If several rows came back, the last one read wins; with no rows the
                        // empty string set above is returned.
                        while (await SQLdta.ReadAsync())
                        {
                            oid = await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get credit card reference", e);
            }
            return oid;
        }

        public static async Task<string> GetCreditNoteReason(int pInvoiceID)
        {
            // A non-positive invoice ID returns empty without touching the database.
            if (pInvoiceID <= 0)
            {
                return string.Empty;
            }
            try
            {
                string sql = "SELECT CreditNote_Reason"
                               + " FROM SdTransactions WITH (NOLOCK)"
                               + " WHERE CreditNote_InvoiceID=" + pInvoiceID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first matching row's reason is read; any further rows for the
                        // same invoice are ignored.
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get credit card reference", e);
            }
            return string.Empty;
        }

        /// <summary>
        /// Service that send a ProductID for a specific TransactionID
        /// </summary>
        /// <param name="pTranID"></param>
        /// <returns></returns>
        public static async Task<int> GetProductID(int pTranID)
        {
            try
            {
                string sql = "SELECT ProductID"
                         + " FROM SdTransactions WITH (NOLOCK)"
                         + " WHERE TransactionID=" + pTranID.ToString();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    object dbResult = await DB.ExecuteScalar();
                    // A NULL ProductID, or no matching row, yields 0.
                    if ((dbResult != null) && (dbResult != DBNull.Value) && (dbResult.GetType() == typeof(int)))
                    {
                        return (int)dbResult;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get product ID", e);
            }
            return 0;
        }

        /// <summary>
        /// Maps TransactionID to ProductID for many IDs at once. IDs with no product, or not found,
        /// are simply absent from the dictionary rather than mapped to 0.
        /// </summary>
        private static async Task<Dictionary<int, int>> getProductIDsByTransIDs(IReadOnlyCollection<int> pTransactionIDs)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            if (pTransactionIDs == null || pTransactionIDs.Count == 0)
            {
                return result;
            }
            // Copied into a List so GetRange can cut it into slices of up to 1000 IDs. For
            // example, 2500 IDs give three batches: 0–999, 1000–1999 and 2000–2499.
            List<int> tIDs = new List<int>(pTransactionIDs);
            List<Task<Dictionary<int, int>>> batchTasks = new List<Task<Dictionary<int, int>>>();
            for (int tStart = 0; tStart < tIDs.Count; tStart += 1000)
            {
                List<int> tBatch = tIDs.GetRange(tStart, Math.Min(1000, tIDs.Count - tStart));
                // Each batch query starts at once with its own handler, so the batches run
                // concurrently.
                batchTasks.Add(getProductIDsByTransIDsBatch(tBatch));
            }
            try
            {
                // If any batch fails, the failure is logged for the active venue and rethrown
                // wrapped, and no partial dictionary is returned.
                await Task.WhenAll(batchTasks);
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error,
              "Could not bulk-load ProductIDs by TransactionIDs", e);
                throw new Exception("Could not bulk-load ProductIDs by TransactionIDs", e);
            }
            foreach (Task<Dictionary<int, int>> pBatchTask in batchTasks)
            {
                // Every task has completed by this point, so Result does not block. The batches
                // hold disjoint slices, and an ID repeated in the input maps to the same product
                // anyway.
                foreach (KeyValuePair<int, int> pair in pBatchTask.Result)
                {
                    result[pair.Key] = pair.Value;
                }
            }
            return result;
        }

        private static async Task<Dictionary<int, int>> getProductIDsByTransIDsBatch(List<int> pBatchIDs)
        {
            var result = new Dictionary<int, int>();
            // The IN list is built from integers. The batch loop above never produces an empty
            // batch, so the list is never empty.
            string sql = "SELECT " + "TransactionID, ProductID " + "FROM SdTransactions WITH (NOLOCK) WHERE ProductID IS NOT NULL" + " AND TransactionID IN (" + string.Join(",", pBatchIDs) + ")";
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(sql, null);
                using (var reader = await DB.ExecuteReader(true))
                {
                    while (await reader.ReadAsync())
                    {
                        var tranID = await DB.SQLGetId(reader, 0);
                        var productID = await DB.SQLGetId(reader, 1);
                        // Rows whose ID or product reads as zero or below are left out of the
                        // result.
                        if (tranID > 0 && productID > 0)
                        {
                            result[tranID] = productID;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Service that send a true if changes transaction succeeds or false if it fails
        /// </summary>
        /// <param name="pOldAccountID"></param>
        /// <param name="pNewAccountID"></param>
        /// <param name="pReser"></param>
        /// <returns></returns>
        public static async Task<bool> ChangeTransResponsable(int pOldAccountID, int pNewAccountID,
                                                        SdhReservationModel pReser, int pActiveUserID)
        {
            List<SdhTransactionModel> tTransList;
            // A group reservation loads the whole folio's transactions (second argument true);
            // otherwise only this reservation's transactions are loaded.
            if (pReser.GroupReservationFolio > 0)
            {
                tTransList = await SdhTransaction.GetResGroupTrans(pReser.GroupReservationFolio, true, false, null, null);
                /* We didn't charge groupmaster, but used it as an overall account to pay things */
            } else {
                tTransList = await SdhTransaction.GetResGroupTrans(pReser.ReservationID, false, false, null, null);
            }
            // Returns false only when no transaction list could be loaded.
            return await changeTransResponsable(pOldAccountID, pNewAccountID, pReser, tTransList, pActiveUserID);
        }

        private static async Task<bool> changeTransResponsable(int pOldAccountID, int pNewAccountID,
                                                        SdhReservationModel pReser, List<SdhTransactionModel> pTransList,
                                                        int pActiveUserID)
        {
            // A null list is the only case that returns false. Otherwise the method returns true
            // however many transactions were, or were not, moved.
            if (pTransList == null)
            {
                return false;
            }



            //By default transactions of meeting are still switched, even if they're invoiced. (Somehow).
            //The below change avoids that.
            var allIDs = pTransList.Select(t => t.TransactionID).ToList();

            // The invoiced and exported IDs are fetched once for the whole list and put in hash
            // sets, so each transaction in the loop is checked without another query.
            List<int> tmpResult = await IsAllOnInvoice(allIDs);
            HashSet<int> invoicedSet = new HashSet<int>(tmpResult);
            HashSet<int> exportedSet = await getExportedTransactionIDs(allIDs);

            for (int i = 0; i < pTransList.Count; i++)
            {
                // Levies are skipped here because their ownership is copied from the parent when
                // the list is flattened by AddTranToTranArray.
                if (pTransList[i].LevyID > 0) // Levy has parent, move with parent
                {
                    continue;
                }
                else
                {
                    // On a conference, each transaction carries its own rate name; otherwise the
                    // reservation's rate name decides whether the rate is a package.
                    int rateNameID = pReser.IsConference ? pTransList[i].RateNameID : pReser.RateNameID;

                    // When moving from a contact (no old account) to an account, non-accommodation
                    // charges stay with the contact unless the rate is a package.
                    if (pOldAccountID <= 0 && pNewAccountID > 0
                        && SdhProduct.IsNonAccommodation(pTransList[i].ProductID)
                        && !SdhRateName.IsPackage(rateNameID))
                    {
                        continue;
                    }

                    // A transaction that is already invoiced or exported is never moved, in either
                    // branch below.
                    bool canChange = !invoicedSet.Contains(pTransList[i].TransactionID)
                                  && !exportedSet.Contains(pTransList[i].TransactionID);

                    // Personal expenses ignore the old and new account. They move to the
                    // reservation's other account, and only when one is set and the transaction is
                    // not already on it.
                    if (pTransList[i].ExpenseTypeID == SdlExpenseTypes.Personal)
                    {
                        if (pReser.OtherAccID > 0 && pTransList[i].AccountID != pReser.OtherAccID && canChange)
                        {
                            pTransList[i].ContactID = -1;
                            pTransList[i].AccountID = pReser.OtherAccID;
                            pTransList[i] = await UpdateAccountID(pTransList[i], pReser.OtherAccID, pActiveUserID);
                        }
                    }
                    else if (((pOldAccountID > 0) && (pTransList[i].AccountID == pOldAccountID))
                          || ((pOldAccountID <= 0) && (pTransList[i].ContactID == pReser.ContactID)))
                    {
                        if (canChange)
                        {
                            // The contact is kept only when there is no new account. For example,
                            // old 0 and new 55 gives ContactID -1 and AccountID 55, while old 55
                            // and new 0 gives the reservation's contact and AccountID 0.
                            pTransList[i].ContactID = (pNewAccountID <= 0) ? pReser.ContactID : -1;
                            pTransList[i].AccountID = pNewAccountID;
                            // The list entry is replaced with the model that UpdateAccountID
                            // returns, so later steps see what was saved.
                            pTransList[i] = await UpdateAccountID(pTransList[i], pNewAccountID, pActiveUserID);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Service that send the datechange check for accommodation charges
        /// </summary>
        /// <param name="pReser"></param>
        /// <returns></returns>
        public static async Task<CheckTransactionDatesResult> CheckTransactionDatesAsync(SdhReservationModel pReser, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            List<SdhTransactionModel> tTransList;
            // The conference reservation takes priority. The group folio is used only when the
            // master is charged, and otherwise the reservation's own transactions are loaded.
            if (pReser.ConfResID > 0)
            {
                tTransList = await SdhTransaction.GetResGroupTrans(pReser.ConfResID, false, false, null, null);
            } else if (pReser.GroupReservationFolio > 0 && pReser.ChargeMaster) {
                tTransList = await SdhTransaction.GetResGroupTrans(pReser.GroupReservationFolio, true, false, null, null);
            } else {
                tTransList = await SdhTransaction.GetResGroupTrans(pReser.ReservationID, false, false, null, null);
            }
            return await CheckTransactionDatesAsync(pReser.ReservationID, pReser.Is24Hours, pReser.IsConfRoom, pReser.IsConference, pReser.DateArrival, pReser.DateDeparture, tTransList, pActiveUserID, pOriginalDateArrival);
        }

        /// <summary>
        /// Service that send the datechange check for accommodation charges
        /// </summary>
        /// <param name="pReser"></param>
        /// <param name="pTransList"></param>
        /// <returns></returns>
        public static async Task<CheckTransactionDatesResult> CheckTransactionDatesAsync(SdhReservationModel pReser,
                                                                     List<SdhTransactionModel> pTransList, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            // Uses the caller's transaction list as given, without loading anything from the
            // database.
            return await CheckTransactionDatesAsync(pReser.ReservationID, pReser.Is24Hours, pReser.IsConfRoom, pReser.IsConference, pReser.DateArrival, pReser.DateDeparture, pTransList, pActiveUserID, pOriginalDateArrival);
        }
    }
}
