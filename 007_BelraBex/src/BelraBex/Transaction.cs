/*
 * Moves existing transactions between folios, contacts, accounts and POS tabs, splits a percentage
 * of one transaction onto another contact or account, and builds the summary and tip lists used
 * for display. The transfer methods load rows through LoadTransactions or Load, overwrite the
 * ownership fields on each model, and save each one through EditTransaction, UpdateAccountID or
 * SaveNew with a log text and the acting user. GetViewedTransSummaryData works only on an already
 * loaded list and turns it into labelled total rows made by packInvoiceDetails.
 * GetTipTransactions, GetTransAllocatedToInvoice and getProductTypeTypeID query the database
 * directly through a DatabaseHandler reader. ProcessCards runs doProcessCards either on a new
 * background thread or on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using CurrencyCodes;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using sharpPDF;
using TCPClient;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Reassigns each transaction to the given reservation, contact, account, originator and
        /// terminal, and saves it through EditTransaction with a change-log text. A non-positive
        /// pResID makes the whole call a no-op.
        /// </summary>
        public static async Task TransferTrans(List<int> pTranIDs, int pContactID, int pAccountID, int pResID, int pActiveUserID, bool pUpdateStock, int pOriginator_UserID = -1, bool pExcludeLevies = false, string pTermno = "", List<SdhTransactionModel> pLoadedTrans = null)
        {
            if (pResID <= 0) return;
            List<SdhTransactionModel> transferTrans = new List<SdhTransactionModel>();            
                // A non-empty pLoadedTrans is used as is and pTranIDs is ignored. If both are
                // empty, the list stays empty and the method returns at the next check.
                if (pLoadedTrans ==  null || pLoadedTrans.Count <= 0)
                {
                    // The ids are joined into an IN list, so [12, 15] gives "IN (12, 15)". The
                    // ascending order matters for the levy re-linking below, because it needs a
                    // product row to be handled before the levy rows that follow it.
                    if (pTranIDs.Count > 0)
                    transferTrans = await LoadTransactions(" WITH (NOLOCK) WHERE SdTransactions.TransactionID IN (" + string.Join(", ", pTranIDs.Select(x => x.ToString()).ToArray()) + ") ORDER BY SdTransactions.TransactionID ASC");
                }
                else transferTrans = pLoadedTrans;

                if (transferTrans == null || transferTrans.Count <= 0) return;
                // This is queried once, because pResID is the same for every transaction in the
                // loop.
                var isConfRes = await SdhReservation.IsConferenceReservation(pResID);
                // Holds the saved id of the last product transaction handled in this loop, and
                // stays -1 until one is seen.
                var prevProdTranID = -1;
                for (var i = 0; i < transferTrans.Count; i++)
                {
                    // A transaction without a positive id ends the whole method. That entry and
                    // every later entry are left unchanged.
                    if (transferTrans[i].TransactionID <= 0) return;
                    // A payment row loses its OriginalReservationID link when it is moved.
                    if (transferTrans[i].PaymentTypeID > 0)
                    {
                        transferTrans[i].OriginalReservationID = -1;
                    }
                    // The guard at the top keeps pResID positive here. So every moved row stops
                    // being a cash sale, and for a conference reservation ConfResID is also set.
                    if (pResID > 0)
                    {
                        transferTrans[i].IsCashSale = false;
                        if (isConfRes)
                            transferTrans[i].ConfResID = pResID;
                    }

                    // The log joins up to three parts with " / ", for example "Folio changed from
                    // 10 to 20 / Contact changed from X to Y". It stays empty when nothing
                    // differs.
                    var changeLog = "";
                    if (transferTrans[i].ReservationID != pResID)
                        changeLog += "Folio changed from " + transferTrans[i].ReservationID.ToString() + " to " + pResID.ToString();

                    if (transferTrans[i].ContactID != pContactID)
                    {
                        if (changeLog != "")
                            changeLog += " / ";

                        // A non-positive pContactID is logged as a removal from the old contact
                        // rather than a change.
                        if (pContactID > 0)
                            changeLog += "Contact changed from " + await SdlContact.GetNameSurname(transferTrans[i].ContactID) + " to " + await SdlContact.GetNameSurname(pContactID);
                        else changeLog += "Removed from contact " + await SdlContact.GetNameSurname(transferTrans[i].ContactID);
                    }
                    if (transferTrans[i].AccountID != pAccountID)
                    {
                        if (changeLog != "")
                            changeLog += " / ";

                        // Unlike the folio and contact texts, this message names the new account
                        // before the old one.
                        if (pAccountID > 0)
                            changeLog += "Account changed to " + await GarletorAccount.GetName(pAccountID) + " from " + await GarletorAccount.GetName(transferTrans[i].AccountID);
                        else changeLog += "Removed from account " + await GarletorAccount.GetName(transferTrans[i].AccountID);
                    }
                    // The fields are overwritten only after the log is built, because the log
                    // compares them against their old values.
                    transferTrans[i].ReservationID = pResID;
                    transferTrans[i].ContactID = pContactID;
                    transferTrans[i].AccountID = pAccountID;
                    // Originator and terminal are always overwritten, even with the defaults of -1
                    // and "".
                    transferTrans[i].Originator_UserID = pOriginator_UserID;
                    transferTrans[i].TerminalID = pTermno;

                    // A levy row with no product that already points to a source transaction is
                    // re-pointed to the product transaction saved just before it in this loop.
                    // This keeps the levy attached to the id its product has after the edit.
                    if (transferTrans[i].LevyID > 0 && transferTrans[i].LevySource_TransactionID > 0 && transferTrans[i].ProductID <= 0 && prevProdTranID > 0)
                        transferTrans[i].LevySource_TransactionID = prevProdTranID;

                    // The model returned by EditTransaction replaces the list entry. Its
                    // TransactionID is what the next check records for later levy rows.
                    transferTrans[i] = await EditTransaction(transferTrans[i], changeLog, pActiveUserID, pUpdateStock, pExcludeLevies, -1, true);

                    if (transferTrans[i].ProductID > 0)
                        prevProdTranID = transferTrans[i].TransactionID;
                }
        }
        /// <summary>
        /// Creates a new transaction holding pPerc percent of an existing one, assigned to the
        /// given contact and account, with its first tax recalculated. Returns false when neither
        /// id is positive, when pPerc is not positive, or when the source cannot be loaded.
        /// Otherwise it returns the Saved flag from SaveNew.
        /// </summary>
        public static async Task<bool> Split(int pTransactionID, float pPerc, int pContactID, int pAccountID, short pQty, DateTime pDateArrival, DateTime pDateDeparture, int pActiveUserID,
                                        bool pForceLongStayRule, bool pIsFirstTran)
        {
            if (pContactID <= 0 && pAccountID <= 0) return false;
            if (pPerc <= 0) return false;
            SdhTransactionModel tran, tNewTrans;

            tran = await Load(pTransactionID);
            bool isAccommodation = tran != null && SdhProduct.IsAccommodation(tran.ProductID);
            if (tran != null)
            {
                // The base is AmountInclLevies when that is non-zero, otherwise Amount. For
                // example, 200 including levies with pPerc 25 gives 200 * 0.25 = 50.
                tran.Amount = (tran.AmountInclLevies != 0 ? tran.AmountInclLevies : tran.Amount) * (decimal)(pPerc / 100);
                // With pQty 4 and an amount of 50, Quantity is 4 and UnitPrice is 12.5. Any pQty
                // of 1 or less becomes quantity 1 with the unit price equal to the amount.
                if (pQty > 1)
                {
                    tran.Quantity = pQty;                                        
                    tran.UnitPrice = tran.Amount / (decimal)pQty;
                }
                else
                {
                    tran.Quantity = 1;                                        
                    tran.UnitPrice = tran.Amount;
                }
                List<TaxInfo> tTaxInfo = null;
                // The tax source is chosen by the kind of row: product first, then levy, then
                // expense type. For a product, a non-positive CategoryID falls back to the
                // product's type id. A row of none of these kinds keeps its loaded tax fields.
                if (tran.ProductID > 0)
                    tTaxInfo = await SdhTaxes.GetTaxInfos(tran.CategoryID > 0 ? tran.CategoryID : SdhProduct.GetProductTypeID(tran.ProductID), tran.ReservationID, isAccommodation);
                else if (tran.LevyID > 0)
                    tTaxInfo = await SdhTaxes.GetLevyTaxInfos(tran.LevyID);
                else if (tran.ExpenseTypeID > 0)
                    tTaxInfo = SdhTaxes.GetExpenseTaxInfos(tran.ExpenseTypeID);
                if (tTaxInfo != null)
                {
                    // Only the first tax entry is applied, and only when it is active. Later
                    // entries in the list change nothing here.
                    for (int tTaxInfoCount = 0; tTaxInfoCount < tTaxInfo.Count; tTaxInfoCount++)
                    {
                        if (tTaxInfoCount == 0)
                        {
                            if (tTaxInfo[tTaxInfoCount].mIsActive)
                            {
                                tran.Tax1ID = tTaxInfo[tTaxInfoCount].mTaxID;
                                // The label is passed by ref so CalcTax can replace it.
                                var taxLabel = tran.TaxLabel;  //Label is only needed for the first tax 2 and 3 need not be updated.
                                // The tax is computed on the split amount and quantity and the
                                // given stay dates. The out flag reports whether the long-stay
                                // rule applied, and is stored on the row.
                                var tTaxAmount = CalcTax(tran.Amount, tTaxInfo[tTaxInfoCount].mTaxID, tran.ProductID, tran.RateNameID,
                                                         pDateArrival, pDateDeparture, out bool tLongStayAccommodation,
                                                         pForceLongStayRule, ref taxLabel, tran.Quantity, false);
                                tran.Tax1 = tTaxAmount;
                                tran.Tax1Perc = tTaxInfo[tTaxInfoCount].mPercentage;
                                tran.IsLongStay = tLongStayAccommodation;
                                tran.TaxLabel = taxLabel;
                            }
                        }
                    }
                }
                // The copy is detached from the source id and given the new contact and account
                // before SaveNew stores it. The in-memory source model is reused, not the stored
                // source row.
                tran.TransactionID = -1;
                tran.ContactID = pContactID;
                tran.AccountID = pAccountID;
                tran.ValueChanged = true;
                tran.FromSplit = true;
                return (await SaveNew(tran, tran.AccountID, tran.ReservationID, tran.ProductID, tran.PaymentTypeID, tran.IsCashSale, pActiveUserID)).Saved;
            }
            return false;
        }
        /// <summary>
        /// Moves one transaction to another folio: it clears the cash-sale flag, sets ConfResID for
        /// a conference reservation, and saves with a "Folio changed to" log. Contact and account
        /// are left as they are. It does nothing for non-positive ids or when Load returns null.
        /// </summary>
        public static async Task TransferToReservation(int pTranID, int pResID, int pActiveUserID, int pOriginator_UserID = -1)
        {
            if (pResID <= 0) return;
            if (pTranID <= 0) return;
            SdhTransactionModel tran;

            tran = await Load(pTranID);
            if (tran != null)
            {
                if (await SdhReservation.IsConferenceReservation(pResID))
                    tran.ConfResID = pResID;

                tran.IsCashSale = false;
                tran.ReservationID = pResID;
                tran.Originator_UserID = pOriginator_UserID;
                tran = await EditTransaction(tran, "Folio changed to " + pResID.ToString(), pActiveUserID);
            }
        }
        /// <summary>
        /// Reassigns the account of each transaction through UpdateAccountID, using pLoadedTrans
        /// when it is non-empty and otherwise loading by id. Entries without a positive id are
        /// skipped and the loop goes on. A non-positive pAccID makes the call a no-op.
        /// </summary>
        public static async Task TransferToAccount(List<int> pTranIDs, int pAccID, int pActiveUserID, bool pUpdateStock, bool pExcludeLevies, int pOriginator_UserID = -1, string pTermno = "", List<SdhTransactionModel> pLoadedTrans = null)
        {
            if (pAccID <= 0) return;
            List<SdhTransactionModel> transferTrans = new List<SdhTransactionModel>();            
                if (pLoadedTrans == null || pLoadedTrans.Count <= 0)
                {
                    if (pTranIDs.Count > 0)
                        transferTrans = await LoadTransactions("WHERE SdTransactions.TransactionID IN (" + string.Join(", ", pTranIDs.Select(x => x.ToString()).ToArray()) + ")");
                }
                else transferTrans = pLoadedTrans;

                for (var i = 0; i < transferTrans.Count; i++)
                {
                    if (transferTrans[i].TransactionID > 0)
                        transferTrans[i] = await UpdateAccountID(transferTrans[i], pAccID, pActiveUserID, pUpdateStock, pExcludeLevies, pOriginator_UserID);
                }
        }
        /// <summary>
        /// Moves the listed uncancelled transactions onto tab pNewTabID and saves each with the
        /// supervisor id. Returns the id of the last transaction saved, or -1 when the id list is
        /// empty or nothing loads.
        /// </summary>
        public static async Task<int> TransferPOSTrans(List<int> pTranIDs, int pNewTabID, int pActiveUserID, int pSuperVisorUserID, int pNewModifierTransID)
        {
            int newTranID = -1;
            if (pTranIDs.Count <= 0) return newTranID;

            // Each id is appended with a trailing comma, then the last comma is cut off, so ids 5
            // and 7 give "IN (5,7)". The count check above guarantees there is a comma to remove
            // rather than the opening bracket.
            var tSQL = "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransactionID IN (";
            foreach (var tTranID in pTranIDs)
                tSQL += tTranID.ToString() + ",";
            tSQL = tSQL.Substring(0, tSQL.Length - 1);
            tSQL += ")";
            var tranArr = await LoadTransactions(tSQL); 
            if (tranArr != null)
            {
                for (var i = 0; i < tranArr.Count; i++)
                {
                    // Room_ProductID is cleared on every moved row.
                    tranArr[i].Room_ProductID = -1;
                    tranArr[i].PosTabID = pNewTabID;
                    // Only rows that already had a modifier link are re-pointed to
                    // pNewModifierTransID. Rows without one stay without one.
                    if (tranArr[i].Modifier_TransactionID > 0)
                        tranArr[i].Modifier_TransactionID = pNewModifierTransID;
                    tranArr[i] = await EditTransaction(tranArr[i], "POS transferred to " + await SdhPosTab.GetTableOwnerName(pNewTabID), pActiveUserID, true, pSuperVisorUserID);
                    newTranID = tranArr[i].TransactionID;
                }
            }            
            return newTranID;
        }
        /// <summary>
        /// Moves every uncancelled transaction on the old tab to the new tab and stops at the first
        /// save that fails. Returns whether every save succeeded.
        /// </summary>
        public static async Task<bool> CombinePOSTables(int pOldTabID, int pNewTabID, int pActiveUserID, int pSupervisorUserID)
        {
            // Transfer all trans to new tab id (update SdTransactions set PosTab=@newID where PosTab=@oldID)
            bool allSaved = true;            
                var tranArr = await LoadTransactions("WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PosTabID=" + pOldTabID.ToString());
                if (tranArr != null)
                {
                    for (var i = 0; i < tranArr.Count; i++)
                    {
                        tranArr[i].Room_ProductID = -1;
                        tranArr[i].PosTabID = pNewTabID;
                        tranArr[i] = await EditTransaction(tranArr[i], "POS table combined", pActiveUserID, true, pSupervisorUserID);
                        if (!tranArr[i].Saved)
                        {
                            allSaved = false;
                            break;
                        }
                    }
                }
            // The old tab is closed with the current date and user only when nothing failed, which
            // includes the case where it had no transactions. After a failure, rows already moved
            // stay on the new tab and the old tab stays open.
            if (allSaved)
            {
                var tPosTabModel = await SdhPosTab.Load(pOldTabID);
                tPosTabModel.Closed = true;
                tPosTabModel.Closed_Date = Methods.GetCurrentDate();
                tPosTabModel.Closed_UserID = pActiveUserID;
                await SdhPosTab.Save(tPosTabModel);
            }
            return allSaved;
        }

        /// <summary>
        /// Builds summary rows from pParam.pTransactions. It returns an empty list when
        /// pViewTransactionSummary is false or pParam.transactions is empty. Any exception is
        /// rethrown wrapped as "Could not load transactions".
        /// </summary>
        public static async Task<List<sTransDispInfo>> GetViewedTransSummaryData(ViewTransSummaryModel pParam, bool pShowAll, bool pOnAccount, bool pShowGroup, bool pViewTransactionSummary, SdhReservationModel pRes)
        {
            List<sTransDispInfo> ViewTransSummaryData = new List<sTransDispInfo>();

            try
            {
                if (pViewTransactionSummary)
                {
                    if (pParam.transactions.Count > 0)
                    {
                        decimal tCharge, tInvoice, tPayment, tExpense;
                        // The first pass totals only rows with no account (mAccountID -1). It
                        // keeps rows of pRes unless pShowGroup is set, and rows of the bill's
                        // contact unless pShowAll is set.
                        if ((pShowAll || !pOnAccount) || pShowGroup)
                        {
                            tExpense = tPayment = tInvoice = tCharge = 0;
                            for (int tCount = 0; tCount < pParam.pTransactions.Count; tCount++)
                            {
                                if (pParam.pTransactions[tCount].mAccountID == -1)
                                {
                                    if (!pShowGroup)
                                    {
                                        if (pRes.ReservationID != pParam.pTransactions[tCount].mReservationID)
                                            continue;
                                    }
                                    if (!pShowAll)
                                    {
                                        if (pParam.bill.ContactID != pParam.pTransactions[tCount].mContactID)
                                            continue;
                                    }
                                    // The invoiced total does not depend on the row's kind, so an
                                    // invoiced charge counts under both Charges and Invoiced.
                                    // Product or levy rows are charges; otherwise a payment type
                                    // makes a payment; otherwise an expense type makes an expense.
                                    if (IsInvoiced(pParam.pTransactions[tCount].mTransactionID))
                                        tInvoice += pParam.pTransactions[tCount].mAmount;

                                    if (pParam.pTransactions[tCount].mProductID > 0 || pParam.pTransactions[tCount].mLevyID > 0)
                                        tCharge += pParam.pTransactions[tCount].mAmount;
                                    else if (pParam.pTransactions[tCount].mPaymentTypeID > 0)
                                        tPayment += pParam.pTransactions[tCount].mAmount;
                                    else if (pParam.pTransactions[tCount].mExpenseTypeID > 0)
                                        tExpense += pParam.pTransactions[tCount].mAmount;
                                }
                            }
                            // The five rows are a blank separator, then Charges, Payments,
                            // Expenses and Invoiced. They are emitted only when the charge total
                            // is more than 0.005 in size, so payments with no charges produce
                            // nothing. The label is "All Guests" when showing all, otherwise the
                            // bill's text.
                            if (Math.Abs((double)tCharge) > 0.005)
                            {
                                ViewTransSummaryData.Add(packInvoiceDetails("", "", 0, -1));
                                ViewTransSummaryData.Add(packInvoiceDetails("Charges", pShowAll ? "All Guests" : pParam.bill.DisplayText, tCharge, -1));
                                ViewTransSummaryData.Add(packInvoiceDetails("Payments", pShowAll ? "All Guests" : pParam.bill.DisplayText, tPayment, -1));
                                ViewTransSummaryData.Add(packInvoiceDetails("Expenses", pShowAll ? "All Guests" : pParam.bill.DisplayText, tExpense, -1));
                                ViewTransSummaryData.Add(packInvoiceDetails("Invoiced", pShowAll ? "All Guests" : pParam.bill.DisplayText, tInvoice, -1));
                            }
                        }
                        // The single | on bools evaluates both sides but gives the same result as
                        // ||.
                        if (pShowAll | pOnAccount || pShowGroup)
                        {
                            // The second pass starts a tally at each row with a positive account.
                            // The row must match the bill's account unless all rows are shown, and
                            // match pRes unless groups are shown.
                            for (int tCount = 0; tCount < pParam.pTransactions.Count; tCount++)
                            {
                                bool tMatched = false;
                                if (pShowAll || pParam.bill.AccountID == pParam.pTransactions[tCount].mAccountID)
                                {
                                    if ((pShowGroup || pRes.ReservationID == pParam.pTransactions[tCount].mReservationID))
                                    {
                                        // The totals are reset for each starting row, so they hold
                                        // only that account's rows from this index onward.
                                        tExpense = tPayment = tInvoice = tCharge = 0;
                                        if (pParam.pTransactions[tCount].mAccountID > 0)
                                            tMatched = true;
                                        if (tMatched)
                                        {
                                            if (IsInvoiced(pParam.pTransactions[tCount].mTransactionID))
                                                tInvoice = pParam.pTransactions[tCount].mAmount;

                                            if (pParam.pTransactions[tCount].mProductID > 0 || pParam.pTransactions[tCount].mLevyID > 0)
                                                tCharge = pParam.pTransactions[tCount].mAmount;
                                            else if (pParam.pTransactions[tCount].mPaymentTypeID > 0)
                                                tPayment = pParam.pTransactions[tCount].mAmount;
                                            else if (pParam.pTransactions[tCount].mExpenseTypeID > 0)
                                                tExpense = pParam.pTransactions[tCount].mAmount;

                                            // Only rows after the starting row are added, and they
                                            // pass the same account and reservation filters as the
                                            // starting row.
                                            for (int tCount2 = tCount + 1; tCount2 < pParam.pTransactions.Count; tCount2++)
                                            {
                                                if (!pShowAll)
                                                {
                                                    if (pParam.bill.AccountID != pParam.pTransactions[tCount2].mAccountID)
                                                        continue;
                                                }
                                                if (!pShowGroup)
                                                {
                                                    if (pRes.ReservationID != pParam.pTransactions[tCount2].mReservationID)
                                                        continue;
                                                }
                                                if (pParam.pTransactions[tCount].mAccountID == pParam.pTransactions[tCount2].mAccountID)
                                                {
                                                    if (IsInvoiced(pParam.pTransactions[tCount2].mTransactionID))
                                                        tInvoice += pParam.pTransactions[tCount2].mAmount;

                                                    if (pParam.pTransactions[tCount2].mProductID > 0 || pParam.pTransactions[tCount2].mLevyID > 0)
                                                        tCharge += pParam.pTransactions[tCount2].mAmount;
                                                    else if (pParam.pTransactions[tCount2].mPaymentTypeID > 0)
                                                        tPayment += pParam.pTransactions[tCount2].mAmount;
                                                    else if (pParam.pTransactions[tCount2].mExpenseTypeID > 0)
                                                        tExpense += pParam.pTransactions[tCount2].mAmount;
                                                }
                                            }
                                            // The account name is looked up for every matched
                                            // starting row, even when no block is emitted for it.
                                            var tAccName = await GarletorAccount.GetName(pParam.pTransactions[tCount].mAccountID);
                                            // If the charge total is near zero, the outer loop
                                            // goes on to the next row, which may start a new,
                                            // shorter tally for the same account.
                                            if (Math.Abs((double)tCharge) > 0.005)
                                            {
                                                ViewTransSummaryData.Add(packInvoiceDetails("", "", 0, -1));
                                                ViewTransSummaryData.Add(packInvoiceDetails("Charges", tAccName, tCharge, pParam.pTransactions[tCount].mAccountID));
                                                ViewTransSummaryData.Add(packInvoiceDetails("Payments", tAccName, tPayment, pParam.pTransactions[tCount].mAccountID));
                                                ViewTransSummaryData.Add(packInvoiceDetails("Expenses", tAccName, tExpense, pParam.pTransactions[tCount].mAccountID));
                                                ViewTransSummaryData.Add(packInvoiceDetails("Invoiced", tAccName, tInvoice, pParam.pTransactions[tCount].mAccountID));
                                                // This sixth row takes its amount from
                                                // SdhDebtor.GetDebtorAlloctions for the starting
                                                // row's account and reservation.
                                                ViewTransSummaryData.Add(packInvoiceDetails("Payments/expenses allocated", tAccName, await SdhDebtor.GetDebtorAlloctions(pParam.pTransactions[tCount].mAccountID, pParam.pTransactions[tCount].mReservationID), pParam.pTransactions[tCount].mAccountID));
                                                // This break leaves the outer row loop, so at most
                                                // one account block is added per call.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return ViewTransSummaryData;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load transactions", ex);
            }
        }
        /// <summary>
        /// Builds a display row that carries only a description, an allocated label, an amount and
        /// a tag, which is stored in mAccountID. Every other id is -1, text is empty and dates are
        /// the current date, so the row maps to no stored transaction. The call ("", "", 0, -1)
        /// gives the blank separator row.
        /// </summary>
        private static sTransDispInfo packInvoiceDetails(string descrip, string allocated, decimal amount, int tag)
        {
            return new sTransDispInfo()
            {
                mReservationID = -1,
                mOriginalReservationID = -1,
                mTransactionID = -1,
                mAccountID = tag,
                mContactID = -1,
                mProductID = -1,
                mLevyID = -1,
                mPaymentTypeID = -1,
                mExpenseTypeID = -1,
                mPackageID = -1,
                mRateNameID = -1,
                mCategoryID = -1,
                mDateEffective = Methods.GetCurrentDate(),
                mDateCapture = Methods.GetCurrentDate(),
                mBankDate = Methods.GetCurrentDate(),
                mBankDateShort = "",
                mBankDateLong = "",
                mDateEffectiveShort = "",
                mDateCaptureShort = "",
                mDateEffectiveLong = "",
                mDateCaptureLong = "",
                mRoom = "",
                mName = "",
                mDescription = descrip,
                mAllocated = allocated,
                mUser = "",
                mReceipt = "",
                mInvoice = "",
                mQuantity = 0,
                mTax = -1,
                mAmount = Convert.ToDecimal(amount),
                mUnitPrice = -1,
                mLevies = 0,
                mTerminalID = "",
                mLevyTaxes = 0,
                mTransacts = null,
                mIsNonAccom = -1,
                mLevyIDs = null,
                mSubCategoryID = -1,
            };
        }
        /// <summary>
        /// Loads the reservation's transactions, including its group when GroupReservationFolio is
        /// positive. It lays them out with SdhTransactionLayout for the given view and the
        /// Reservation document type, then copies the resulting rows into a new list. The list is
        /// empty when nothing loads or the layout has no rows.
        /// </summary>
        public static async Task<List<sTransDispInfo>> GetPackedTransactions(SdhReservationModel pRes, TransactionViewConsts pViewType = TransactionViewConsts.subCategories)
        {
            List<SdhTransactionModel> tTransacts = await GetResGroupTrans(pRes.ReservationID, (pRes.GroupReservationFolio > 0));
            List<sTransDispInfo> tPackedTransacts = new List<sTransDispInfo>();
            if (tTransacts != null)
            {
                SdhTransactionLayout tTransactivity = new SdhTransactionLayout(pViewType, pRes, tTransacts, HTMLDocType.Reservation);
                if (tTransactivity != null)
                {
                    if ((tTransactivity.Transactions != null) && (tTransactivity.Transactions.Count > 0))
                    {
                        foreach (sTransDispInfo tListTran in tTransactivity.Transactions)
                        {
                            tPackedTransacts.Add(tListTran);
                        }
                    }
                }
            }
            return tPackedTransacts;
        }
        /// <summary>
        /// Reads uncancelled rows whose ProductID or ExpenseTypeID equals the fixed values in the
        /// query and whose TipPaid matches pTipPaid. When pAddDates is set, the rows are also
        /// limited by creation date. Results are ordered by tip user, creation date and paid flag.
        /// Any exception is rethrown wrapped.
        /// </summary>
        public static async Task<List<TipInfo>> GetTipTransactions(bool pTipPaid, bool pAddDates, DateTime pStartDate, DateTime pEndDate)
        {
            List<TipInfo> tTipInfos = new List<TipInfo>();
            try
            {
                // The reader below uses column ordinals, and the order is fixed. 0 is
                // DateEffective, 1 Tip_UserID, 2 POSTerminalIDs, 3 the terminal name, 4 Amount, 5
                // TransactionID, 6 TipPaid, 7 TipPaid_TransactionID, 8 ReservationID and 9
                // Tip_AccountID.
                var tSQL = "SELECT SdTransactions.DateEffective,SdTransactions.Tip_UserID,SdTransactions.POSTerminalIDs,(SELECT SdPosTerminals.TerminalName FROM SdPosTerminals WITH (NOLOCK) WHERE SdPosTerminals.TerminalNo = SdTransactions.POSTerminalIDs),SdTransactions.Amount,SdTransactions.TransactionID,SdTransactions.TipPaid,SdTransactions.TipPaid_TransactionID,SdTransactions.ReservationID,SdTransactions.Tip_AccountID ";
                tSQL += "FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.ProductID=" + 2.ToString() + " OR SdTransactions.ExpenseTypeID=" + 26.ToString() + ") AND SdTransactions.Cancel_TransactionID IS NULL";
                tSQL += " AND SdTransactions.TipPaid=" + DatabaseHandler.SQLBoolean(pTipPaid);
                if (pAddDates)                
                    tSQL += " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";                
                tSQL += " ORDER BY SdTransactions.Tip_UserID, SdTransactions.DateCreated, SdTransactions.TipPaid";
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(tSQL);
                    if (pAddDates)
                    {
                        // The range covers whole days. It starts at midnight on pStartDate and
                        // ends one second before midnight after pEndDate, so the 1st to the 3rd
                        // covers 00:00:00 on the 1st through 23:59:59 on the 3rd. pEndDate is not
                        // truncated, so a time part on it moves the end point by the same amount.
                        DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
                    }
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            TipInfo tTipInfo = default(TipInfo);

                            // A null DateEffective becomes SqlDateTime.MinValue rather than
                            // DateTime.MinValue.
                            tTipInfo.DateEffective = await SQLdta.IsDBNullAsync(0) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(0);
                            int tTipUserID = await DB.SQLGetId(SQLdta, 1);
                            int tTipAccountID = await DB.SQLGetId(SQLdta, 9);
                            // The staff name comes from the tip account when there is no tip user
                            // (-1) and the account is positive. Otherwise it comes from a positive
                            // user id. If neither holds, it is left at its default.
                            if (tTipUserID == -1 && tTipAccountID > 0)
                                tTipInfo.StaffMember = await GarletorAccount.GetName(tTipAccountID, DB);
                            else if (tTipUserID > 0)
                                tTipInfo.StaffMember = SdlUser.GetUserFirstLastName(tTipUserID);
                            // Shown as "terminal ids - terminal name", and either part is left out
                            // when it is null.
                            tTipInfo.POSTerminal = (await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2)) + (await SQLdta.IsDBNullAsync(3) ? "" : " - " + SQLdta.GetString(3));
                            tTipInfo.Amount = await SQLdta.IsDBNullAsync(4) ? 0 : SQLdta.GetDecimal(4);
                            tTipInfo.TransactionID = await DB.SQLGetId(SQLdta, 5);
                            tTipInfo.TipPaid = await SQLdta.IsDBNullAsync(6) ? false : SQLdta.GetBoolean(6);
                            tTipInfo.TipPaidTransactionID = await DB.SQLGetId(SQLdta, 7);
                            tTipInfo.ReservationID = await DB.SQLGetId(SQLdta, 8);
                            tTipInfos.Add(tTipInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load tip transactions", ex);
            }
            return tTipInfos;
        }

        public static async Task<List<SdhTransactionModel>> GetConfTrans(int pConfID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var tParams = new List<DBParam>
            {
                new DBParam
                {
                    Name = "@ConfID",
                    DBType = DbType.Int32,
                    Value = pConfID
                }
            };
            return await LoadTransactions(" WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.Conf_ReservationID=@ConfID", tParams, DB, pDBTran);
        }
        /// <summary>
        /// Reads IsAllocated from the first uncancelled row for this transaction in the shared
        /// invoice-transaction table. Returns false when there is no such row. If several rows
        /// match, only the first row the reader returns is used.
        /// </summary>
        public static async Task<bool> GetTransAllocatedToInvoice(int pTransactionID)
        {
            var tSQL = "SELECT IsAllocated FROM " + SdlCache.GetSharedTableName("SxInvoiceTransaction") + " WITH (NOLOCK) WHERE TransactionID=" + pTransactionID.ToString() + " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false);
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(tSQL);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync()) return SQLdta.GetBoolean(0);
                    return false;
                }
            }
        }        
        #region Send Exchange
        /// <summary>
        /// Returns the ProductTypeType of the product's type, read with GetByte so the column must
        /// be a single-byte type. Returns -1 when ProductID is not positive or no row is found.
        /// </summary>
        private static async Task<int> getProductTypeTypeID(SdhTransactionModel pModel)
        {
            if (pModel.ProductID > 0)
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    var tSQL = "SELECT PT.ProductTypeType FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID = (SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=" + pModel.ProductID.ToString() + ")";
                    DB.CreateCommand(tSQL);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync()) return SQLdta.GetByte(0);
                    }
                }
            }
            return -1;
        }
        #endregion
        #region process cards (hotcard, pos)
        /// <summary>
        /// When pAsync is true, doProcessCards runs on a new background thread at normal priority
        /// and the call returns at once. As a background thread it does not keep the process alive,
        /// and the caller cannot observe its errors. When pAsync is false, the work runs on the
        /// caller's thread.
        /// </summary>
        public static void ProcessCards(bool pAsync = true)
        {
            if (pAsync)
            {
                ThreadStart tThreadStart = new ThreadStart(doProcessCards);
                Thread tThread = new Thread(tThreadStart)
                {
                    Priority = ThreadPriority.Normal,
                    IsBackground = true
                };
                tThread.Start();
            }
            else doProcessCards();
        }        
        #endregion
    }
}
