/*
 * Saves edited reservation or quote transaction lines and issues invoices for bookings and refunds
 * whose amounts net to zero. SaveEditedTransactions compares each incoming line with its stored
 * copy and records readable change notes. It then fixes the amount's sign, recomputes tax and
 * levies, and writes the line back. The change notes go to the activity log only after every line
 * has been written. The invoicing methods use getBalance and getAllTransactions (or
 * LoadTransactions) to find uninvoiced, uncancelled rows, save them as one invoice through
 * SdhInvoice, and, for refunds, allocate the payments to that invoice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        //This is the single function that handles edited transactions, changing transactions also created cancel transactions, ussualy when the transaction ID is 0
        public static async Task<bool> SaveEditedTransactions(List<SdhTransactionModel> pTrans, int pResID, int pRateNameID, string pTerminalNo, bool pCommissionRecalc, int pQuoteID, int pQuoteOtherAccID, int pActiveUserID)
        {
            // Stays true unless a quote insert or transaction edit reports Saved as false; a
            // failure on one line does not stop later lines from being processed.
            bool saved = true;
            // A null list, or an empty list with no quote, returns true at once. An empty list
            // with a quote ID also returns true, because the loop and the activity log have
            // nothing to do.
            if (pTrans == null || (pTrans.Count <= 0 && pQuoteID <= 0))
            {
                return saved;
            }
            List<String> changedString = new List<string>();
            // Built once per call and passed to the local ResolveMalawiESDTaxInfo, so lines that
            // share an account, contact and POS tab can reuse one cached lookup.
            Dictionary<string, TaxInfo> malawiESDTaxCache = new Dictionary<string, TaxInfo>();
            try
            {
                //Loop through all transactions
                for (int i = 0; i < pTrans.Count; i++)
                {
                    SdhTransactionModel dataBaseTrans = null;
                    // In quote mode the stored copy is read from the quote transactions; otherwise
                    // it comes from the normal transaction table. A line with no stored copy (for
                    // example TransactionID 0) leaves dataBaseTrans null and is handled as new,
                    // skipping the change check.
                    if (pQuoteID > 0)
                    {
                        var quoteTrans = await GetQuoteTransactions(-1, pTrans[i].TransactionID);
                        if (quoteTrans != null && quoteTrans.Count > 0)
                        {
                            dataBaseTrans = quoteTrans[0];
                        }
                    }
                    else
                    {
                        dataBaseTrans = await Load(pTrans[i].TransactionID);
                    }

                    if (dataBaseTrans != null)
                    {
                        // Label used only in the activity log text; it stays empty when the line
                        // has neither a product nor a levy.
                        string productFriendlyName = "";
                        bool hasChanged = false;
                        if (pTrans[i].ProductID > -1)
                        {
                            productFriendlyName = "product '" + SdlCache.Products.FirstOrDefault(P => P.ProductID == pTrans[i].ProductID)?.Name + "'";
                        }
                        else if (pTrans[i].LevyID > -1)
                        {
                            LevyInfo lLevy = SdlCache.Levies.FirstOrDefault(L => L.mLevyID == pTrans[i].LevyID);
                            productFriendlyName = "levy" + ((!String.IsNullOrEmpty(lLevy.mName)) ? " '" + lLevy.mName + "'" : " '< unspesified >'");
                        }

                        if (pTrans[i].DateEffective != dataBaseTrans.DateEffective)
                        {
                            AddChangedString("Effective Date", productFriendlyName, pTrans[i].DateEffective.ToString("dd/MM/yyyy"), dataBaseTrans.DateEffective.ToString("dd/MM/yyyy"));
                            hasChanged = true;
                        }

                        // A bank date change marks the line as changed so it gets saved, but it
                        // adds no activity log entry.
                        if (pTrans[i].BankDate != dataBaseTrans.BankDate)
                        {
                            hasChanged = true;
                        }

                        if (pTrans[i].Comments != dataBaseTrans.Comments)
                        {
                            AddChangedString("Description", productFriendlyName, pTrans[i].Comments.ToString(), dataBaseTrans.Comments.ToString());
                            hasChanged = true;
                        }
                        // Stored unit price derived from the total, preferring the levy-inclusive
                        // total. For example, AmountInclLevies 230 and Quantity 2 give 115.00;
                        // with AmountInclLevies 0 and Amount 200, the result is 100.00.
                        decimal UnitPrice = Math.Round(((dataBaseTrans.AmountInclLevies != 0) ?
                                            dataBaseTrans.AmountInclLevies : dataBaseTrans.Amount) / dataBaseTrans.Quantity, 2);
                        // At this point the incoming Amount is a unit price. It counts as changed
                        // only when it differs from both the stored UnitPrice and the derived
                        // value, so a line priced with levies included is not flagged for matching
                        // the inclusive figure.
                        if (Math.Round(pTrans[i].Amount, 2) != Math.Round(dataBaseTrans.UnitPrice, 2) && Math.Round(pTrans[i].Amount, 2) != UnitPrice)
                        {
                            AddChangedString("Price", productFriendlyName, String.Format("{0:0.00}", Math.Round(pTrans[i].Amount, 2)),
                                String.Format("{0:0.00}", (dataBaseTrans.AmountInclLevies > 0) ?
                                    Math.Round(UnitPrice, 2) : Math.Round(dataBaseTrans.UnitPrice, 2)));
                            hasChanged = true;
                        }
                        if (pTrans[i].Quantity != dataBaseTrans.Quantity)
                        {
                            AddChangedString("QTY", productFriendlyName, pTrans[i].Quantity.ToString(), dataBaseTrans.Quantity.ToString());
                            hasChanged = true;
                        }
                        // Existing lines with no detected difference are skipped entirely: no tax
                        // recalculation and no save.
                        if (!hasChanged)
                        {
                            continue;
                        }
                    }

                    if (pTrans[i].Amount != 0)
                    {
                        // Turns the unit price into a line total with the sign the line type
                        // needs. For example, unit -50 × qty 2 gives -100 and stays negative. A
                        // "General Discount" at 50 × 2 gives 100, which becomes -100. A non-credit
                        // 50 × qty -2 gives -100, which becomes 100.
                        bool isCredit = pTrans[i].Amount < 0 || (pTrans[i].Comments == "General Discount");
                        pTrans[i].Amount *= pTrans[i].Quantity;
                        if (isCredit && pTrans[i].Amount > 0)
                        {
                            pTrans[i].Amount *= -1;
                        }
                        else if (!isCredit && pTrans[i].Amount < 0)
                        {
                            pTrans[i].Amount *= -1;
                        }

                        // The expense type's credit flag has the final say on the sign and
                        // overrides the result of the step above.
                        if (pTrans[i].ExpenseTypeID > 0)
                        {
                            SdlExpenseTypeModel expType = SdlExpenseType.GetExpenseType(pTrans[i].ExpenseTypeID);
                            if ((expType.IsCredit && pTrans[i].Amount > 0) || (!expType.IsCredit && pTrans[i].Amount < 0))
                            {
                                pTrans[i].Amount *= -1;
                            }
                        }
                    }
                    else
                    {
                        // A zero amount also drops any tax, so a zeroed line carries no Tax1.
                        pTrans[i].Amount = 0;
                        pTrans[i].Tax1 = 0;
                        pTrans[i].Tax1ID = -1;
                        pTrans[i].Tax1Perc = 0;
                    }

                    // If edited value changed, then mark too
                    if (dataBaseTrans != null)
                    {
                        // Compared at two decimals as formatted strings. The incoming Amount is
                        // now the signed line total, so this compares total with stored total, not
                        // unit price with unit price.
                        pTrans[i].ValueChanged = ((dataBaseTrans.Quantity != pTrans[i].Quantity) ||
                                                  (dataBaseTrans.Amount.ToString("0.00") != pTrans[i].Amount.ToString("0.00")) ||
                                                  (dataBaseTrans.AmountInclLevies.ToString("0.00") != pTrans[i].AmountInclLevies.ToString("0.00")));
                    }

                    if (pTrans[i].ProductID > 0 || pTrans[i].LevyID > 0)
                    {
                        List<TaxInfo> taxes = null;
                        bool isMainCategory = SdhProduct.IsAccommodation(pTrans[i].ProductID) || SdhProduct.IsConference(pTrans[i].ProductID);
                        // Uses the line's own category when it has one; otherwise it falls back to
                        // the product's type ID.
                        int categoryID = pTrans[i].CategoryID > 0 ? pTrans[i].CategoryID : SdhProduct.GetProductTypeID(pTrans[i].ProductID);
                        if (pTrans[i].ProductID > 0)
                        {
                            taxes = await SdhTaxes.GetTaxInfos(categoryID, pResID, isMainCategory);
                        }
                        else if (pTrans[i].LevyID > 0)
                        {
                            taxes = await SdhTaxes.GetLevyTaxInfos(pTrans[i].LevyID);
                        }
                        // For an existing line, the stored account, contact and POS tab are used,
                        // so the tax override is resolved against where the line already lives
                        // rather than against edited values.
                        int accID = (dataBaseTrans != null) ? dataBaseTrans.AccountID : pTrans[i].AccountID;
                        int contactID = (dataBaseTrans != null) ? dataBaseTrans.ContactID : pTrans[i].ContactID;
                        int posTabID = (dataBaseTrans != null) ? dataBaseTrans.PosTabID : pTrans[i].PosTabID;
                        TaxInfo malawiESDTaxInfo = new TaxInfo();
                        bool resolvedMalawiESDTaxOverride = false;
                        // A failed override lookup is logged and does not abort the save. Because
                        // resolvedMalawiESDTaxOverride stays false, levy generation below is
                        // skipped for this line.
                        try
                        {
                            malawiESDTaxInfo = await ResolveMalawiESDTaxInfo(accID, contactID, posTabID);
                            resolvedMalawiESDTaxOverride = true;
                        }
                        catch (Exception ex)
                        {
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not resolve Malawi ESD tax override for TransactionID " + pTrans[i].TransactionID, ex);
                            malawiESDTaxInfo = new TaxInfo();
                            resolvedMalawiESDTaxOverride = false;
                        }

                        decimal lAmount = pTrans[i].Amount;
                        // Levy transactions are regenerated only when the override lookup
                        // succeeded and returned no tax ID (mTaxID <= 0). lAmount is a local copy
                        // of the amount passed by reference.
                        if (resolvedMalawiESDTaxOverride && malawiESDTaxInfo.mTaxID <= 0)
                        {
                            pTrans[i].LevyTrans = SdhTransactionGenerate.GenerateLevyTran(ref lAmount, pTrans[i].Quantity,
                                pResID, pTrans[i].ProductID, pTrans[i].DateEffective, await SdhLevies.GetLevies(pRateNameID), pTerminalNo, categoryID, isMainCategory);
                        }

                        if (taxes != null)
                        {
                            // Only the first tax in the list is applied, and only if it is active;
                            // any later entries are ignored.
                            for (int z = 0; z < taxes.Count; z++)
                            {
                                if (z == 0)
                                {
                                    if (taxes[z].mIsActive)
                                    {
                                        pTrans[i].Tax1ID = taxes[z].mTaxID;
                                        string rLabel = pTrans[i].TaxLabel;
                                        // Tax is computed on the signed line total from above. The
                                        // label is round-tripped through a local because a
                                        // property cannot be passed by ref.
                                        pTrans[i].Tax1 = SdhTaxes.CalculateTax(out bool isLongStay, pTrans[i].Amount, taxes[z].mTaxID, pTrans[i].ProductID,
                                                pTrans[i].DateEffective, ref rLabel, pTrans[i].Quantity, false, pTrans[i].RateNameID);
                                        pTrans[i].TaxLabel = rLabel;
                                        pTrans[i].Tax1Perc = taxes[z].mPercentage;
                                        pTrans[i].IsLongStay = isLongStay;
                                        // The override is applied after the standard tax, and only
                                        // when the configured ESD device ID equals 10.
                                        if (SdlCache.Interfaces.ESDDeviceID == 10)
                                        {
                                            BelraBex.ESD.Malawi.MalawiESD.ApplyTaxOverride(pTrans[i], malawiESDTaxInfo);
                                        }
                                    }
                                }
                            }
                        }
                        taxes = null;
                    }
                    else if (pTrans[i].ExpenseTypeID > 0)
                    {
                        // Tax fields are cleared first, so a non-taxable expense, or one whose
                        // first tax is inactive, is saved with no tax.
                        pTrans[i].Tax1 = 0;
                        pTrans[i].Tax1ID = -1;
                        pTrans[i].Tax1Perc = 0;

                        if (SdlExpenseType.GetExpenseTypeIsTaxable(pTrans[i].ExpenseTypeID))
                        {
                            List<TaxInfo> lTaxes = SdhTaxes.GetExpenseTaxInfos(pTrans[i].ExpenseTypeID);
                            if (lTaxes != null)
                            {
                                for (int j = 0; j < lTaxes.Count; j++)
                                {
                                    // As with products, only the first expense tax entry is
                                    // considered.
                                    if (lTaxes[j].mIsActive && j == 0)
                                    {
                                        if (lTaxes[j].mIsActive)
                                        {
                                            pTrans[i].Tax1ID = lTaxes[j].mTaxID;
                                            string lLabel = pTrans[i].TaxLabel;
                                            pTrans[i].Tax1 = SdhTaxes.CalculateTax(out bool lIsLongStay, pTrans[i].Amount, lTaxes[j].mTaxID, pTrans[i].ProductID,
                                                    pTrans[i].DateEffective, ref lLabel, pTrans[i].Quantity, false, pTrans[i].RateNameID);
                                            pTrans[i].TaxLabel = lLabel;
                                            pTrans[i].Tax1Perc = lTaxes[j].mPercentage;
                                            pTrans[i].IsLongStay = lIsLongStay;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (pTrans[i].PaymentTypeID > 0)
                    {
                        // A positive payment is stored as a credit (negative) unless its payment
                        // type is a refund, which keeps its positive sign.
                        if (pTrans[i].Amount > 0 && !SdlPaymentType.IsRefund(pTrans[i].PaymentTypeID))
                        {
                            pTrans[i].Amount = -pTrans[i].Amount;
                        }
                        pTrans[i].Tax1 = 0;
                        pTrans[i].Tax1ID = -1;
                        pTrans[i].Tax1Perc = 0;
                    }

                    // The first discount expense line switches commission recalculation off for
                    // the reservation. Clearing the parameter means SetCommissionRecalc runs at
                    // most once per call.
                    if (pTrans[i].ExpenseTypeID == (int) ProdExpenseType.Discount)
                    {
                        if (pCommissionRecalc)
                        {
                            pCommissionRecalc = false;
                            await SdhReservation.SetCommissionRecalc(pResID, pCommissionRecalc);
                        }
                    }

                    SdhTransactionModel tmpTran = pTrans[i];

                    // Quote lines are replaced rather than updated: the old row is deleted and a
                    // new one is inserted with the current date.
                    if (pQuoteID > 0)
                    {
                        await SdhQuote.DeleteTransaction(tmpTran.TransactionID);
                        tmpTran = await InsertQuote(tmpTran, Methods.GetCurrentDate(), pQuoteOtherAccID, pQuoteID, pActiveUserID);
                        if (!tmpTran.Saved) { saved = false; }
                    }
                    else
                    {
                        // The final flag passed to EditTransaction is true only for lines that
                        // belong to both a POS tab and a reservation.
                        tmpTran = await EditTransaction(tmpTran, "Transaction edited", pActiveUserID, true, false, -1, (tmpTran.PosTabID > 0) && (tmpTran.ReservationID > 0));
                        if (!tmpTran.Saved) { saved = false; }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with context. No activity entries are written in that
                // case, even for lines that were already saved.
                throw new Exception("Could not save edited transactions", ex);
            }

            // One activity entry is written per recorded change, and only after all lines have
            // been processed.
            if (changedString.Count > 0)
            {
                foreach (string str in changedString)
                {
                    await SdlActivityLog.AddActivity("Transaction(s) edited: " + str, ActivityCategory.Reservation, pResID, pActiveUserID);
                }
            }
            return saved;

            // Local helper that appends to the changedString list of the enclosing call.
            void AddChangedString(string pField, string pProduct, string pNewValue, string pOldValue)
            {
                changedString.Add(SetChangedString(pField, pProduct, pNewValue, pOldValue));
            }

            // Local wrapper that binds the per-call cache. The account and contact arguments are
            // passed in swapped order relative to this wrapper's own parameter order, with null in
            // the second slot.
            Task<TaxInfo> ResolveMalawiESDTaxInfo(int pAccID, int pContactID, int pPosTabID)
            {
                return SdhTaxes.ResolveMalawiESDTaxInfoCached(malawiESDTaxCache, null, pContactID, pAccID, pPosTabID);
            }
        }

        /// <summary>
        /// Returns the new invoice ID, or -1 when no invoice was created. It tries the guest
        /// portion (rows with no account) first and the account portion second, and each portion is
        /// invoiced only when its balance is exactly zero.
        /// </summary>
        public static async Task<int> InvoiceRefundedZeroBalancedBooking(SdhReservationModel pRes, int pActiveUserID, int pAccID = -1, bool pIsCancelledRes = false)
        {
            if (pRes.ReservationID <= 0)
            {
                return -1;
            }
            // With no account given, the reservation's agent is used as the account for the second
            // attempt.
            if (pAccID <= 0)
            {
                pAccID = pRes.AgentID;
            }

            // Any uncancelled payment on this reservation booked to the active venue's own account
            // blocks invoicing.
            if (await DBUtils.Exists("SdTransactions", " WHERE Cancel_TransactionID IS NULL AND PaymentTypeID IS NOT NULL AND ReservationID=" + pRes.ReservationID.ToString() + 
                " AND AccountID=" + SdlCache.ActiveVenue.AccountID.ToString()))
            {
                return -1;
            }

            // Guest portion: the sum of uncancelled rows with a null AccountID must be zero before
            // its uninvoiced rows are put on an invoice issued to the reservation's contact.
            if (await getBalance(pRes, false) == 0)
            {
                List<SdhTransactionModel> transactions = await getAllTransactions(pRes, -1);
                if (transactions != null && transactions.Count > 0)
                {
                    var lInvoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID) 
                    {
                        ReservationID = pRes.ReservationID, 
                        AccountID = -1, 
                        ContactID = await SdhReservation.GetContactID(pRes.ReservationID) , 
                        VenueID = SdlCache.ActiveVenue.VenueID, 
                        Comments = "Folio: " + pRes.ReservationID + " - " + await SdhReservation.GetGuestName(pRes.ReservationID), 
                        Transactions = transactions 
                    };
                    // An error from SaveInvoice does not end the method; it falls through and
                    // tries the account portion.
                    lInvoice = SdhInvoice.SaveInvoice(lInvoice, pActiveUserID, out string error, pIsCancelledRes);
                    if (String.IsNullOrEmpty(error))
                    {
                        return lInvoice.InvoiceID;
                    }
                }
            }
            if (pAccID > 0)
            {
                // getBalance(…, true) sums rows for every account, but getAllTransactions here
                // loads only rows for pAccID.
                if (await getBalance(pRes, true) == 0)
                {
                    List<SdhTransactionModel> transactions = await getAllTransactions(pRes, pAccID);
                    if (transactions != null && transactions.Count > 0)
                    {
                        // Inside this branch pAccID is positive, so the invoice always goes to the
                        // account, with no contact and the account's name in the comment.
                        SdhInvoiceModel lInvoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID)
                        {
                            ReservationID = pRes.ReservationID,
                            AccountID = (pAccID > 0) ? pAccID : -1,
                            ContactID = (pAccID > 0) ? -1 : await SdhReservation.GetContactID(pRes.ReservationID),
                            VenueID = SdlCache.ActiveVenue.VenueID,
                            Comments = "Folio: " + pRes.ReservationID + " - " + ((pAccID > 0) ? 
                                        await GarletorAccount.GetName(pAccID) : await SdhReservation.GetGuestName(pRes.ReservationID)),
                            Transactions = transactions
                        };
                        lInvoice = SdhInvoice.SaveInvoice(lInvoice, pActiveUserID, out string error, pIsCancelledRes);
                        if (String.IsNullOrEmpty(error))
                        {
                            return lInvoice.InvoiceID;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// For each given payment ID it loads that payment together with the rows that cancel or
        /// refund it. It invoices the product rows, allocates the payment rows to that invoice and
        /// returns the invoice ID. It returns after the first ID that produces a saved invoice, and
        /// returns -1 if none does.
        /// </summary>
        public static async Task<int> InvoiceRefundedPayments(List<int> pTransIDs, int pActiveUserID, int pAccID, int pContactID, int pResID)
        {
            if (SdlCache.ListIsNullOrEmpty(pTransIDs))
            {
                return -1;
            }

            foreach(int transID in pTransIDs)
            {
                List<SdhTransactionModel> transactions = await LoadTransactions(" WHERE (Cancellation_TransactionID=" + transID + " OR Refund_TransactionID=" + transID + " OR TransactionID=" + transID + ")", " ORDER BY TransactionID");
                // A set with no product rows has nothing to invoice, so that ID is skipped.
                if (transactions != null && transactions.Count > 0 && transactions.Any(T => T.ProductID > 0))
                {
                    SdhInvoiceModel invoice = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID){ReservationID = pResID, AccountID = pAccID };
                    if (pResID > 0)
                    {
                        // The reservation's contact wins, and pContactID is used only when the
                        // reservation has none.
                        invoice.ContactID = await SdhReservation.GetContactID(pResID);
                        if (invoice.ContactID <= 0 && pContactID > 0)
                        {
                            invoice.ContactID = pContactID;
                        }
                    }

                    invoice.VenueID = SdlCache.ActiveVenue.VenueID;
                    string name = String.Empty;
                    // The invoice name falls back from account to guest to contact, and stays
                    // empty if none of them resolve.
                    if (pAccID > 0)
                    {
                        name = await GarletorAccount.GetName(pAccID);
                    }
                    if (String.IsNullOrEmpty(name) && pResID > 0)
                    {
                        name = await SdhReservation.GetGuestName(pResID);
                    }
                    if (String.IsNullOrEmpty(name) && pContactID > 0)
                    {
                        name = await SdlContact.GetNameSurname(pContactID);
                    }
                    invoice.Comments = "Folio: " + pResID.ToString() + " - " + name;

                    invoice.Transactions = transactions.Where(T => T.ProductID > 0).ToList();
                    // Starts as the sum of the product amounts on the invoice and grows by each
                    // allocation in the loop below.
                    decimal balance = 0;
                    for (int i = 0; i < invoice.Transactions.Count; i++)
                    {
                        balance += invoice.Transactions[i].Amount;
                    }

                    invoice = SdhInvoice.SaveInvoice(invoice, pActiveUserID, out string error);
                    if (String.IsNullOrEmpty(error))
                    {
                        // Every payment row in the loaded set, including cancellations and
                        // refunds, is allocated to the new invoice.
                        for (int i = 0; i < transactions.Count; i++)
                        {
                            if (transactions[i].PaymentTypeID > 0)
                            {
                                decimal paymentBalance = transactions[i].Amount;
                                // The payment being processed is allocated the net of all other
                                // loaded rows, and is forced negative when it is itself negative.
                                // For example, a payment of -100 loaded with a product row of 100
                                // allocates -100, and the running balance goes from 100 to 0.
                                if (transactions[i].TransactionID == transID)
                                {
                                    paymentBalance = 0;
                                    for (int j = 0; j < transactions.Count; j++)
                                    {
                                        if (transactions[j].TransactionID != transactions[i].TransactionID)
                                        {
                                            paymentBalance += transactions[j].Amount;
                                        }
                                    }
                                    if (transactions[i].Amount < 0 && paymentBalance > 0)
                                    {
                                        paymentBalance *= -1;
                                    }
                                }

                                Invoice lInvoice = new Invoice();
                                lInvoice.Balance = balance;
                                lInvoice.ID = invoice.InvoiceID;
                                await SdhInvoice.AllocatePaymentToInvoices(new AllocatePaymentToInvoiceStruct
                                {
                                    Invoices = new List<Invoice>() { lInvoice },
                                    Balance = transactions[i].Amount,
                                    AmountToAllocate = paymentBalance,
                                    DateCreated = Methods.GetCurrentDate(),
                                    ReservationID = pResID,
                                    TransactionID = transactions[i].TransactionID
                                }, pActiveUserID);
                                balance += paymentBalance;
                            }
                        }
                        return invoice.InvoiceID;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Sums Amount over uncancelled rows of the reservation, using the conference reservation
        /// column for conferences. pAccount selects rows with an account (true) or guest rows
        /// without one (false).
        /// </summary>
        public static async Task<decimal> getBalance(SdhReservationModel pRes, bool pAccount)
        {
            decimal balance = 0;

            try
            {
                DataSet dataSet = new DataSet();
                // NOLOCK reads without taking shared locks, so the sum can include rows from
                // uncommitted transactions.
                String lQuery = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL";

                if (pRes.IsConference)
                {
                    lQuery += " AND SdTransactions.Conf_ReservationID = " + pRes.ReservationID.ToString();
                }
                else
                {
                    lQuery += " AND SdTransactions.ReservationID = " + pRes.ReservationID.ToString();
                }

                if (pAccount)
                {
                    lQuery += " AND SdTransactions.AccountID IS NOT NULL";
                }
                else
                {
                    lQuery += " AND SdTransactions.AccountID IS NULL";
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lQuery);
                    using (DbDataAdapter da = await DB.CreateAdapter())
                    {
                        da.Fill(dataSet);
                    }
                }
                DataTable lTable = new DataTable();
                if (dataSet != null && dataSet.Tables != null)
                {
                    lTable = dataSet.Tables[0];
                }
                // Only the first row is read. SUM over no matching rows returns NULL, which is
                // treated as a balance of 0.
                if (lTable.Rows != null)
                {
                    foreach (DataRow row in lTable.Rows)
                    {
                        if (!Convert.IsDBNull(row[0]))
                        {
                            balance = Convert.ToDecimal(row[0]);
                        }
                        else
                        {
                            balance = 0;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Database errors are rethrown with context instead of returning 0.
                throw new Exception("Could not get the balance", ex);
            }

            return balance;
        }

        /// <summary>
        /// Loads uncancelled rows of the reservation that are not on any non-cancelled invoice. A
        /// positive pAccID limits them to that account; otherwise only rows with a null account are
        /// returned.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> getAllTransactions(SdhReservationModel pRes, int pAccID)
        {
            String lSQL = " WHERE SdTransactions.Cancel_TransactionID IS NULL" + ((pAccID > 0) ? " AND SdTransactions.AccountID=" + pAccID.ToString() 
                    : " AND SdTransactions.AccountID IS NULL");
            if (pRes.IsConference)
            {
                lSQL += " AND SdTransactions.Conf_ReservationID = " + pRes.ReservationID.ToString();
            }
            else
            {
                lSQL += " AND SdTransactions.ReservationID = " + pRes.ReservationID.ToString();
            }
            // A row whose invoice line was cancelled counts as uninvoiced again, so it can be
            // invoiced once more.
            lSQL += " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SdTransactions.TransactionID = SxInvoiceTransaction.TransactionID AND IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")";

            return await LoadTransactions(lSQL);
        }

        /// <summary>
        /// Unlike getAllTransactions, this keeps payment rows from every account and ignores
        /// whether they are already invoiced.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> getAllPaymentTransaction(SdhReservationModel pRes)
        {
            String lSQL = " WHERE SdTransactions.Cancel_TransactionID IS NULL";
            if (pRes.IsConference)
            {
                lSQL += " AND SdTransactions.Conf_ReservationID = " + pRes.ReservationID.ToString();
            }
            else
            {
                lSQL += " AND SdTransactions.ReservationID = " + pRes.ReservationID.ToString();
            }
            lSQL += " AND SdTransactions.PaymentTypeID IS NOT NULL";

            return await LoadTransactions(lSQL);
        }
    }
}
