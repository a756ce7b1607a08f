/*
 * Cancels transactions and the transactions linked to them, then reverses their payment
 * allocations, refreshes reservation balances and returns sold stock to goods received at cost
 * price. The single cancel path marks the row through Cancel_TransactionID and walks the links to
 * tip, levy, retained credit, commission, changed and recipe credit transactions, calling the
 * public overload recursively for each one. CancelReservationTransactions sorts a batch of IDs
 * into processed, closed and invoiced groups, cancels the rest and builds one message for the rows
 * it refused. UpdateID rewrites the product, payment type or folio of a row and renames the levy
 * rows that hang off it. Where a caller supplies a database handler and DbTransaction, they are
 * passed on to every nested call; a handler created locally is disposed before the method returns.
 */
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        #region Public Functions

        /// <summary>
        /// Cancel the transaction identified by the model <paramref name="pModel"/>
        /// </summary>
        public static async Task<bool> CancelTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, int pSuperVisorUserID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Cancels a single transaction and its linked transactions with no stock update, no
            // edit context and no batch, so reservation balances are updated at once.
            return await cancelTransaction(pModel, pReason, false, pActiveUserID, false, pSuperVisorUserID, false, DB, pDBTran, null);
        }

        public static async Task<bool> CancelTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Like the overload above but with no supervisor, and the caller chooses whether
            // StockExcluded is cleared on the cancelled row.
            return await cancelTransaction(pModel, pReason, false, pActiveUserID, pUpdateStock, -1, false, DB, pDBTran);
        }

        /// <summary>
        /// Cancel the transaction identified by the model <paramref name="pModel"/>
        /// </summary>
        private static async Task<bool> cancelTransaction(SdhTransactionModel pModel, string pReason, bool pFromEditTranFunction, int pActiveUserID, bool pUpdateStock, int pSuperVisorUserID = -1, bool pSkipStockLoss = false, IDatabase DB = null, DbTransaction pDBTran = null, TransactionEditBatch pBatch = null)
        {
            // True only when the caller passed no handler. In that case a handler is created just
            // before the UPDATE and disposed in finally. A handler supplied by the caller is left
            // open.
            bool _doDispose = (DB == null);

            // Used as the message of the wrapping exception in the catch block. It is switched
            // further down so that failures while restoring stock are reported apart from failures
            // of the cancel itself.
            string errorMessage = "Could not update the transaction";

            // Linked transactions are cancelled before the row itself. Only one of the three
            // branches runs: product rows first, then expense rows, then reservation payments of
            // type 31.
            try
            {
                // Cancel extra transaction if needed
                if (pModel.ProductID > 0)
                {
                    // 1. Tip payment: Cancel transaction that is linked to TipPaid_TransactionID
                    if (pModel.ProductID == 2)
                        await CancelExtraTransactions(pReason, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE TipPaid_TransactionID=" + pModel.TransactionID + " AND TransactionID<>" + pModel.TransactionID, pActiveUserID, DB: DB, pDBTran: pDBTran);

                    // 2. Remaining balance resulting from levy: Cancel levy transactions that are linked to the original transaction
                    await CancelExtraTransactions(pReason, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE LevySource_TransactionID=" + pModel.TransactionID + " AND TransactionID<>" + pModel.TransactionID, pActiveUserID, DB: DB, pDBTran: pDBTran, pBatch: pBatch);
                }
                else if (pModel.ExpenseTypeID > 0)
                {
                    // 3. Tip payment: Cancel transaction that is linked to TipPaid_TransactionID
                    if (pModel.ExpenseTypeID == 26)
                        await CancelExtraTransactions(pReason, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE TipPaid_TransactionID=" + pModel.TransactionID + " AND TransactionID<>" + pModel.TransactionID, pActiveUserID, DB: DB, pDBTran: pDBTran);
                }
                else if (pModel.ReservationID > 0 && pModel.PaymentTypeID == 31)
                {
                    // 4. Cancel retained credit spending in target alongside with source retained credit transaction
                    await CancelExtraTransactions(pReason, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE RetainedCreditSource_TransactionID=" + pModel.TransactionID + " AND TransactionID<>" + pModel.TransactionID, pActiveUserID, DB: DB, pDBTran: pDBTran);
                }

                // Is the transaction linked to a changed transaction?
                SdhTransactionModel sTran = await Load(pModel.TransactionID, DB, pDBTran);

                // If the row cannot be loaded, nothing is updated and the method falls through to
                // return false.
                if (sTran != null)
                {
                    // A value of zero or less means the row is not cancelled yet. Otherwise the
                    // else branch only copies the existing cancellation ID into the model and
                    // false is returned.
                    if (sTran.CancelTransactionID <= 0)
                    {
                        // A transaction that is already invoiced is not cancelled, and false is
                        // returned.
                        if (IsInvoiced(sTran.TransactionID, DB, pDBTran))
                            return false;

                        // Set transaction cancellation data
                        string szSQL = "UPDATE SdTransactions SET Cancel_TransactionID=" + pModel.TransactionID + ",DateChanged=@DateChanged,Change_UserID=" + DBUtils.SQLSetIdStr(pActiveUserID) + ",Override_UserID=" + DBUtils.SQLSetIdStr(pSuperVisorUserID) + ",ChangeReason=" + DBUtils.SQLString(pReason, true);

                        // StockExcluded is cleared when the caller asks for a stock update, or for
                        // a tab sale charged to a reservation or account while stock loss is not
                        // skipped. This is the same condition that records a stock loss further
                        // down.
                        if(pUpdateStock || (pModel.PosTabID > 0 && pSkipStockLoss == false && (pModel.ReservationID > 0 || pModel.AccountID > 0)))
                            szSQL += ",StockExcluded = " + DatabaseHandler.SQLBoolean(false);

                        // The IS NULL guard means a row that was cancelled in the meantime matches
                        // no row, so ExecuteNonQuery returns 0 instead of overwriting the earlier
                        // cancellation.
                        szSQL += " WHERE TransactionID=" + pModel.TransactionID + " AND Cancel_TransactionID IS NULL";

                        if(_doDispose)
                            DB = DatabaseHandler.GetDatabaseHandler();

                        // Set transaction to cancelled
                        DB.CreateCommand(szSQL, pDBTran);
                        // The change date comes from Methods.GetCurrentDate and is bound as a
                        // parameter, not concatenated into the SQL.
                        DB.AddParameter("@DateChanged", System.Data.DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                        // The model is updated and the payment allocation reversed only when
                        // exactly one row changed. The cascade and balance steps below run either
                        // way.
                        if (await DB.ExecuteNonQuery() == 1)
                        {
                            // Update model
                            pModel.CancelTransactionID = pModel.TransactionID;

                            // The supervisor is credited with the reversal when one was given (ID
                            // above zero); otherwise the active user is.
                            await SdhInvoice.ReversePaymentAllocation(pModel.TransactionID, (pSuperVisorUserID > 0 ? pSuperVisorUserID : pActiveUserID), DB: DB, pDBTran: pDBTran);
                        }

                        // Update commission
                        if (pModel.CommTransID > 0)
                        {
                            // When this row carries a commission link, the linked transaction is
                            // loaded and UpdateCommPaid is called with false for it. When there is
                            // no link, checkForCommission looks for a commission transaction and
                            // cancels it instead.
                            sTran = await Load(pModel.CommTransID, DB, pDBTran);

                            if (sTran != null)
                                await UpdateCommPaid(false, sTran.TransactionID, DB, pDBTran);
                        }
                        else
                        {
                            // Is the transaction linked the a commission transaction?
                            int iTranID = await checkForCommission(pModel.TransactionID, DB, pDBTran);

                            if (iTranID > 0)
                            {
                                // Load the commission transaction
                                sTran = await Load(iTranID, DB, pDBTran);

                                // Recursive cancel through the public overload: no supervisor, no
                                // stock update and no batch, but the same handler and
                                // DbTransaction.
                                if (sTran != null)
                                    await CancelTransaction(sTran, pReason, pActiveUserID, -1, DB, pDBTran);
                            }
                        }

                        // Is the transaction linked the a changed transaction?
                        if (!pFromEditTranFunction && sTran.ChangeTransactionID > 0)
                        {
                            // Load the changed transaction
                            sTran = await Load(sTran.ChangeTransactionID, DB, pDBTran);

                            // This link is followed only outside the edit path
                            // (pFromEditTranFunction false). The changed transaction is cancelled
                            // with the same reason.
                            if (sTran != null)
                                await CancelTransaction(sTran, pReason, pActiveUserID, -1, DB, pDBTran);
                        }

                        // Is the transaction linked the a recipe credit transaction?
                        if (sTran.RecipeCredit_TransactionID > 0)
                        {
                            // Load the recipe credit transaction & Cancel it
                            sTran = await Load(sTran.RecipeCredit_TransactionID, DB, pDBTran);

                            // The recipe credit transaction is cancelled recursively in the same
                            // way.
                            if (sTran != null)
                                await CancelTransaction(sTran, pReason, pActiveUserID, -1, DB, pDBTran);
                        }

                        // With a batch, the affected reservations are only recorded so the batch
                        // can refresh them later. Without one, balances are refreshed now, and the
                        // second reservation only when it differs from the first.
                        if (pBatch != null)
                        {
                            pBatch.AddAffectedReservation(pModel.ReservationID);
                            pBatch.AddAffectedReservation(sTran.ReservationID);
                        }
                        else
                        {
                            // Update Reservation balances and history
                            UpdateBalances(pModel.ReservationID, DB, pDBTran);

                            if (sTran.ReservationID != pModel.ReservationID)
                                UpdateBalances(sTran.ReservationID, DB, pDBTran);
                        }

                        // From here on, failures are reported as cost price errors.
                        errorMessage = "Error re-entering cost price";

                        // Re-enter cost price
                        if(pModel.ProductID > 0 && SdhProduct.IsNonAccommodation(pModel.ProductID))
                        {
                            // Stock is restored only for non-accommodation products that carry a
                            // cost price above zero.
                            if (pModel.CostPrice > 0)
                            {
                                SdhProductModel sProduct = SdhProduct.GetProduct(pModel.ProductID);

                                if (sProduct != null)
                                {
                                    if(sProduct.IsRecipe == false)
                                    {
                                        // The quantity is converted into the unit in which goods
                                        // received holds stock. Bulk ml product, quantity 2: 2 ×
                                        // 1000 = 2000. Non-bulk ml product with SalesQuantity 330,
                                        // quantity 3: 990. Units products keep the raw quantity.
                                        decimal dTotalQty = pModel.Quantity;

                                        switch(sProduct.MeasurementTypeID)
                                        {
                                            case (int)MeasurementType.ml:
                                                dTotalQty = sProduct.IsBulkProduct ? (pModel.Quantity * 1000) : pModel.Quantity * sProduct.SalesQuantity;
                                                break;
                                            case (int)MeasurementType.mg:
                                                dTotalQty = sProduct.IsBulkProduct ? (pModel.Quantity * 1000000) : pModel.Quantity * sProduct.SalesQuantity;
                                                break;
                                        }

                                        await reEnterCostPrice(pModel, sProduct, dTotalQty, DB, pDBTran);
                                        // A stock loss record is written for tab sales on a
                                        // reservation or account unless the caller skips it. Its
                                        // data comes from sTran, the most recently loaded
                                        // transaction.
                                        if(pModel.PosTabID > 0 && pSkipStockLoss == false && (pModel.ReservationID > 0 || pModel.AccountID > 0))
                                            await StockLoss.Save(new StockLossModel() { TransactionID = sTran.TransactionID, ProductID = sTran.ProductID, StorageAreaID = sTran.StorageAreaID, SalesDepartmentID = sTran.SalesDepartmentID, PosTabID = sTran.PosTabID, Quantity = sTran.Quantity, Reason = pReason }, DB, pDBTran);
                                    }
                                    else
                                    {
                                        // Recipe ingredients are read as they stood on the
                                        // transaction's creation date. Each ingredient is restored
                                        // separately instead of the recipe product itself.
                                        List<RecipeProductDetails> recipeProducts = await Recipes.GetRecipeProductsDetails(sProduct.ProductID, sTran.DateCreated);

                                        for (int l = 0; l < recipeProducts.Count; l++)
                                        {
                                            SdhProductModel recipeProduct = SdhProduct.GetProduct(recipeProducts[l].ProductId);
                                            // Ingredient quantity is the recipe quantity per item
                                            // times the items sold. For example, 0.5 × 4 = 2,
                                            // which becomes 2000 when the ingredient is measured
                                            // in mg.
                                            decimal qty = recipeProducts[l].Qty * pModel.Quantity;

                                            if (recipeProduct != null)
                                            {
                                                // Double calculation
                                                if (recipeProduct.MeasurementTypeID == (int)MeasurementType.mg)
                                                    qty = qty * 1000;
                                            }

                                            // The model's CostPrice is overwritten with each
                                            // ingredient's cost, because reEnterCostPrice reads
                                            // the price from the model. After the loop the
                                            // caller's model holds the cost of the last
                                            // ingredient.
                                            pModel.CostPrice = recipeProducts[l].CostPrice;


                                            // If the ingredient product was not found,
                                            // recipeProduct is null; reEnterCostPrice logs this
                                            // and returns.
                                            await reEnterCostPrice(pModel, recipeProduct, qty, DB, pDBTran);
                                        }
                                    }
                                }
                            }
                        }

                        // True is returned once the cancel path has run, even if the UPDATE
                        // matched no row.
                        return true;
                    }
                    else
                    {
                        // Already cancelled or changed
                        pModel.CancelTransactionID = sTran.CancelTransactionID;
                    }
                }
            }
            catch (Exception _ex)
            {
                // Every failure, including a false result from nested cancels that threw, is
                // rethrown with the current errorMessage and the original as inner exception.
                throw new Exception(errorMessage, _ex);
            }
            finally
            {
                // Dispose SDL database handler instance
                if (_doDispose && DB != null)
                    DB.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Cancels a set of reservation transactions and reports the ones that could not be
        /// reversed in one message, instead of failing on the first.
        /// </summary>
        public static async Task<ReservationTransCanceledStruct> CancelReservationTransactions(List<int> pTranIDs, string pReason, int pReservationID, int pActiveUserID)
        {
            bool depositReversed = false;
            var canceledTransIDs = new List<int>();
            var editedResIDs = new List<int>();

            var transactionsInvoiced = new List<string>();
            var transactionsClosed = new List<string>();
            var transactionsProcessed = new List<string>();

            try
            {
                // All requested IDs are loaded with a single IN query.
                List<SdhTransactionModel> transacts = await LoadTransactions($"WHERE SdTransactions.TransactionID IN (" + String.Join(", ", pTranIDs.Select(x => x.ToString()).ToArray()) + ")", 0);
                // The permission check runs once for the whole batch and decides whether credit
                // notes may be reversed.
                bool canReverseCreditNotes = await SdhUserSecurity.UserMayExecute(pActiveUserID, PwSecPropertyID.AkSetGuestAccount);//Either Reversing Payments, or "Guest Accounts" level

                #region Step 1: Split IDs

                foreach (var trans in transacts)
                {
                    // A row is skipped when its refund or cancellation transaction is also in the
                    // batch.
                    if (trans.RefundID > 0 && transacts.Any(T => T.TransactionID == trans.RefundID)) continue;
                    if (trans.CancellationID > 0 && transacts.Any(T => T.TransactionID == trans.CancellationID)) continue;

                    // Rows are classified in order: tip-paid rows go to processed, exported rows
                    // go to closed, and only the rest are considered for cancellation. Groups are
                    // keyed by Comments, so rows with the same description give one message line.
                    if (trans.TipPaid)
                    {
                        if (!transactionsProcessed.Contains(trans.Comments))
                        {
                            transactionsProcessed.Add(trans.Comments);
                        }
                    }
                    else if (await IsExported(trans.TransactionID))
                    {
                        if (!transactionsClosed.Contains(trans.Comments))
                        {
                            transactionsClosed.Add(trans.Comments);
                        }
                    }
                    else
                    {
                        var isCreditNote = trans.ExpenseTypeID == (int)ExpenseType.InvoicePayment && trans.CreditNote_InvoiceID > 0;
                        bool invoiced = IsInvoiced(trans.TransactionID);

                        // When the ESD interface is active, invoiced rows are skipped without a
                        // message. When it is inactive, invoiced rows other than credit notes land
                        // in the invoiced group.
                        if (!SdlCache.Interfaces.ESDActive || !invoiced)
                        {
                            if (isCreditNote && canReverseCreditNotes)
                            {
                                // The allocated invoice-transaction row of the credit note is
                                // flagged cancelled on its own handler, outside any DbTransaction
                                // and before the cancel attempt.
                                var szSQL = "UPDATE " + SdlCache.GetSharedTableName("SxInvoiceTransaction") + " SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE InvoiceID=" + trans.CreditNote_InvoiceID + " AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND TransactionID = " + trans.TransactionID;
                                using (var DB = DatabaseHandler.GetDatabaseHandler())
                                {
                                    DB.CreateCommand(szSQL, null);
                                    await DB.ExecuteNonQuery();
                                }

                            }

                            if (!isCreditNote && invoiced)
                            {
                                if (!transactionsInvoiced.Contains(trans.Comments))
                                {
                                    transactionsInvoiced.Add(trans.Comments);
                                }
                            }
                            else
                            {
                                //Check if Payment is previously refunded
                                List<SdhTransactionModel> RefundedTrans;

                                // CheckRefundedPaymentForCancel decides whether the payment may be
                                // cancelled. It returns the related refund rows and can add
                                // entries to the invoiced and closed groups through the ref lists.
                                if (CheckRefundedPaymentForCancel(trans, out RefundedTrans, ref transactionsInvoiced, ref transactionsClosed))
                                {
                                    // Only rows whose cancel returns true are listed as cancelled.
                                    // Activity logging and balance tracking below still run when
                                    // it returns false.
                                    if (await CancelTransaction(trans, pReason, pActiveUserID, RefundedTrans, pSuperVisorUserID: -1))
                                    {
                                        canceledTransIDs.Add(trans.TransactionID);
                                    }

                                    if (!depositReversed) depositReversed = trans.IsDeposit && trans.PaymentTypeID > 0;//i.e. is deposit Reversed

                                    if (isCreditNote)
                                    {
                                        await SdlActivityLog.AddActivity("User reversed Credit Note", ActivityCategory.SdlFunction, pReservationID, pActiveUserID);
                                    }

                                    // Each reservation is collected once, so step 2 refreshes
                                    // every touched reservation exactly once.
                                    if (!editedResIDs.Contains(trans.ReservationID))
                                    {
                                        editedResIDs.Add(trans.ReservationID);
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Step 2: Update balances and log

                // Balances are refreshed once for all collected reservations, and a single
                // activity entry covers the whole batch.
                UpdateBalances(editedResIDs);
                await SdlActivityLog.AddActivity("User reversed transaction(s)", ActivityCategory.SdlFunction, pReservationID, pActiveUserID);

                #endregion

                #region Step 3: Prepare Bucket for All Failed Cancellations

                // The message lists processed, then closed, then invoiced rows, one per line. For
                // example, a closed "Bar" and an invoiced "Spa" give "'Bar' has been closed", a
                // new line, "'Spa' has been invoiced", a blank line and " and may not be
                // reversed."
                var sFailMesg = string.Empty;

                if (transactionsProcessed != null && transactionsProcessed.Count > 0)
                {
                    for (var s = 0; s < transactionsProcessed.Count; s++)
                    {
                        if (!string.IsNullOrEmpty(sFailMesg)) sFailMesg += Environment.NewLine;

                        sFailMesg += "'" + transactionsProcessed[s] + "' has been processed";
                    }
                }

                if (transactionsClosed != null && transactionsClosed.Count > 0)
                {
                    for (var s = 0; s < transactionsClosed.Count; s++)
                    {
                        if (!string.IsNullOrEmpty(sFailMesg)) sFailMesg += Environment.NewLine;

                        sFailMesg += "'" + transactionsClosed[s] + "' has been closed";
                    }
                }

                if (transactionsInvoiced != null && transactionsInvoiced.Count > 0)
                {
                    for (var s = 0; s < transactionsInvoiced.Count; s++)
                    {
                        if (!string.IsNullOrEmpty(sFailMesg)) sFailMesg += Environment.NewLine;

                        sFailMesg += "'" + transactionsInvoiced[s] + "' has been invoiced";
                    }
                }
                if (!string.IsNullOrEmpty(sFailMesg)) sFailMesg += Environment.NewLine + Environment.NewLine + " and may not be reversed.";


                #endregion

                // Canceled is true whenever no exception occurred. Refused rows show up only in
                // Message, which is empty when every row was handled.
                return new ReservationTransCanceledStruct() { Canceled = true, CanceledTransactionIDs = canceledTransIDs, Message = sFailMesg };
            }
            catch (Exception _ex)
            {
                // Any failure wraps the original exception and discards the lists collected so
                // far.
                throw new Exception("Error reversing reservation transactions", _ex);
            }
        }


        #region Update Cost Price

        /// <summary>
        /// Returns the quantity <paramref name="pTotalQty"/> of a cancelled transaction to the goods received stock at its cost price
        /// </summary>
        private static async Task reEnterCostPrice(SdhTransactionModel pModel, SdhProductModel pProduct, decimal pTotalQty, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Without a product there is nothing to book the stock against, so the method logs the
            // transaction ID and returns.
            if (pProduct == null)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Stock, "reEnterCostPrice skipped for TransactionID " + pModel.TransactionID + ": product not found", null);
                return;
            }

            bool _doDispose = (DB == null);

            try
            {
                // Small products keep their stock on the master product's goods received lines.
                int iProductID = pProduct.IsSmallProduct ? pProduct.MasterProductID : pProduct.ProductID;

                // When the product has no goods received line at all, no stock is restored.
                if (!await DBUtils.Exists("SdlGoodsReceivedDetail", "WHERE ProductId=" + DBUtils.SQLSetIdStr(iProductID), null, DB, pDBTran))
                    return;

                List<DetailsStruct> goodsReceivedList = new List<DetailsStruct>();
                decimal costPrice = pModel.CostPrice;

                // Convert the cost price to the unit of the master product
                if (pProduct.IsSmallProduct && pProduct.MasterProductID > 0)
                {
                    SdhProductModel masterProduct = SdhProduct.GetProduct(pProduct.MasterProductID);

                    if (masterProduct.IsBulkProduct)
                    {
                        switch (masterProduct.MeasurementTypeID)
                        {
                            case (int)MeasurementType.ml:
                                costPrice = 1000m / pProduct.SalesQuantity * costPrice;
                                break;
                            case (int)MeasurementType.mg:
                                costPrice = 1000000m / pProduct.SalesQuantity * costPrice;
                                break;
                        }
                    }
                    else if (masterProduct.SalesQuantity > 0)
                    {
                        costPrice = masterProduct.SalesQuantity / pProduct.SalesQuantity * costPrice;
                    }
                }

                // Add the quantity to an existing goods received line with the same cost price
                if (await DBUtils.Exists("SdlGoodsReceivedDetail", "WHERE ProductId=" + DBUtils.SQLSetIdStr(iProductID) + " AND UnitPrice=" + costPrice.ToString(CultureInfo.InvariantCulture), null, DB, pDBTran))
                {
                    if (_doDispose)
                        DB = DatabaseHandler.GetDatabaseHandler();

                    // TOP (1) adds the quantity to only one line, even when several lines share
                    // that price.
                    string szSQL = "UPDATE TOP (1) SdlGoodsReceivedDetail SET GoodsOnHand=(GoodsOnHand + @QtyUnits) WHERE ProductId=" + DBUtils.SQLSetIdStr(iProductID) + " AND UnitPrice=@CostPrice";

                    DB.CreateCommand(szSQL, pDBTran);
                    DB.AddParameter("@QtyUnits", DbType.Decimal, pTotalQty, ParameterDirection.Input);
                    DB.AddParameter("@CostPrice", DbType.Decimal, costPrice, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                    return;
                }

                // Otherwise enter a new goods received line
                DetailsStruct goodsReceived = new DetailsStruct() { ProductID = pModel.ProductID, TaxPercentage = pModel.Tax1Perc, TotalGoodsOnHand = pTotalQty, UnitPrice = costPrice, TotalUnits = Convert.ToInt32(pTotalQty), UnitsReceived = pModel.Quantity };

                // MeasurementID is taken from the first cached weight or volume whose amount
                // equals the sales quantity. It is left unset when nothing matches.
                if (pProduct.MeasurementTypeID == (int)MeasurementType.mg)
                {
                    foreach (SdlProductWeightModel weight in SdlCache.ProductWeights.Where(a => (decimal)a.AmountInMG == pProduct.SalesQuantity))
                    {
                        goodsReceived.MeasurementID = weight.WeightID;
                        break;
                    }
                }
                else if (pProduct.MeasurementTypeID == (int)MeasurementType.ml)
                {
                    foreach (SdlProductVolumeModel volume in SdlCache.ProductVolumes.Where(a => (decimal)a.AmountInML == pProduct.SalesQuantity))
                    {
                        goodsReceived.MeasurementID = volume.VolumeID;
                        break;
                    }
                }
                else if (pProduct.MeasurementTypeID == (int)MeasurementType.Units)
                {
                    goodsReceived.MeasurementID = 0;
                }

                goodsReceivedList.Add(goodsReceived);
                await GoodsReceived.GoodsReceivedDetails.Save(goodsReceivedList, DB, pDBTran);
            }
            catch (Exception _ex)
            {
                // Errors are logged and swallowed so that a cancel still completes without
                // restored stock. Database errors are the exception when a caller's DbTransaction
                // is active: they are rethrown so that transaction fails as a whole.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Stock, "reEnterCostPrice failed for TransactionID " + pModel.TransactionID, _ex);

                // A database error inside a database transaction must abort the transaction
                if (pDBTran != null && isDatabaseError(_ex))
                    throw new Exception("Could not restore stock for TransactionID " + pModel.TransactionID, _ex);
            }
            finally
            {
                if (_doDispose && DB != null)
                    DB.Dispose();
            }
        }

        /// <summary>
        /// Checks whether <paramref name="pException"/> or one of its inner exceptions is a database exception
        /// </summary>
        private static bool isDatabaseError(Exception pException)
        {
            // Walks the InnerException chain, so a DbException wrapped by the helpers at any depth
            // is still found.
            for (Exception ex = pException; ex != null; ex = ex.InnerException)
            {
                if (ex is DbException)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Updates <paramref name="pTranID"/> with <paramref name="pNewID"/>.
        /// </summary>
        public static async Task<bool> UpdateID(UpdateType pType, int pTranID, int pNewID, int pOriginalReservationID = -1)
        {
            bool ok = false;

            // Non-positive IDs are rejected with false before any SQL is built.
            if (pTranID <= 0)
                return ok;

            try
            {
                // Update transaction with the new product id
                string szSQL = "UPDATE SdTransactions";

                // Product and payment type changes also rewrite Comments with the new description.
                // A folio change moves only the ReservationID.
                switch (pType)
                {
                    case UpdateType.Product: szSQL += " SET ProductID=" + DBUtils.SQLSetIdStr(pNewID) + ",Comments = " + await Tables.SQLString("SdTransactions", "Comments", SdhProduct.GetProductDescription(pNewID), true); break;
                    case UpdateType.PaymentType: szSQL += " SET PaymentTypeID=" + DBUtils.SQLSetIdStr(pNewID) + ",Comments = " + await Tables.SQLString("SdTransactions", "Comments", SdlPaymentType.GetPaymentTypeDescription(pNewID), true); break;
                    case UpdateType.Folio: szSQL += " SET ReservationID=" + DBUtils.SQLSetIdStr(pNewID); break;
                }

                // The source reservation is recorded only when one is given (above zero).
                if (pOriginalReservationID > 0)
                    szSQL += ",TransferedFrom_ReservationID=" + DBUtils.SQLSetIdStr(pOriginalReservationID);

                szSQL += " WHERE TransactionID=@TranId";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(szSQL, null);
                    DB.AddParameter("@TranId", DbType.Int32, pTranID, ParameterDirection.Input);

                    int iAffected = await DB.ExecuteNonQuery();

                    // Check response
                    ok = (iAffected > 0);
                }
                
                // Level related transaction?
                if (ok && pType == UpdateType.Product)
                    await updateLevySourceTrans(pTranID, pNewID);
            }
            catch (Exception _ex)
            {
                throw new Exception("Could not update transaction", _ex);
            }

            return ok;
        }

        /// <summary>
        /// Update levy transactions that is linked by <paramref name="pTranID"/>.
        /// </summary>
        private static async Task updateLevySourceTrans(int pTranID, int pNewProductID)
        {
            if (pTranID <= 0)
                return;

            try
            {
                // Only levy rows that are not cancelled and are linked to this transaction are
                // renamed.
                string szSQL = "SELECT TransactionID,LevyID FROM SdTransactions WITH (NOLOCK) WHERE LevySource_TransactionID=" + pTranID + " AND Cancel_TransactionID IS NULL";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(szSQL, null);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Read tran id
                            int iTranID = await DB.SQLGetId(SQLdta, 0);

                            if (iTranID > 0)
                            {
                                // Get the description of the levy transaction (read levy id)
                                int iLevyID = await DB.SQLGetId(SQLdta, 1);

                                // Update transaction with the new product description
                                szSQL = "UPDATE SdTransactions SET Comments = " + await Tables.SQLString("SdTransactions", "Comments", SdhLevies.GetLevyName(iLevyID) + "(" + SdhProduct.GetProductName(pNewProductID) + ")", true) + " WHERE TransactionID=" + iTranID;
                                DB.CreateCommand(szSQL, null);
                                await DB.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // Any failure is wrapped, and rows already renamed stay renamed because no
                // DbTransaction is used.
                throw new Exception("Could not change transactions", _ex);
            }
        }
        #endregion

        /// <summary>
        /// Sets information of the transaction identified by <paramref name="pModel"/> to edited and re-enters the current data as a transaction (for right rec)
        /// </summary>
        public static async Task<SdhTransactionModel> EditTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Defaults to updating stock, with no supervisor.
            return await EditTransaction(pModel, pReason, pActiveUserID, true, -1, DB, pDBTran);
        }

        /// <summary>
        /// Sets information of the transaction identified by <paramref name="pModel"/> to edited and re-enters the current data as a transaction (for right rec)
        /// </summary>
        public static async Task<SdhTransactionModel> EditTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock, int pSuperVisorUserID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Forwards to the full overload, passing false for the two flags this overload does
            // not expose.
            return await EditTransaction(pModel, pReason, pActiveUserID, pUpdateStock, false, pSuperVisorUserID, false, DB, pDBTran);
        }

        #endregion
    }
}
