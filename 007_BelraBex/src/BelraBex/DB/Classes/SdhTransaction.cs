/*
 * Handles refunds and cancellation fees against earlier payments, and saves reservation
 * transactions. ProcessPaymentRefund runs its work inside one database transaction. It may reverse
 * earlier fee charges, then create refund payments and fee charges against the original
 * transactions in list order. It may then build an invoice and allocation for each original, and
 * finally record the refunded and fee totals back on each original. CreateRefund and
 * CreateCancellationFee do the single-transaction versions of the same steps. The SaveResTran
 * overloads pass through to doPrivateSave or Create, and one of them also prints qualifying
 * transactions to ESD. GetCheckInReservationExtras and AddGratuity read and write reservation
 * transactions directly.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        #region Public Methods

        /// <summary>
        /// Returns true after commit and false on any failed save or exception. Each
        /// OriginalTransactions entry pairs an original transaction ID with its remaining value,
        /// and that value is treated as negative. The method changes RefundAmount, CancellationFee
        /// and the list entries as it consumes them, so the caller sees the reduced figures
        /// afterwards. pInvoiceID keeps -1 unless an invoice is saved; when there are several, it
        /// holds the last one.
        /// </summary>
        public static bool ProcessPaymentRefund(ProcessRefundStruct pProcessRefund, out int pInvoiceID)
        {
            // Set first so that every early return leaves a known value.
            pInvoiceID = -1;
            // Captured before the loops below subtract from RefundAmount and CancellationFee,
            // because testing those fields afterwards would see the reduced values. It decides
            // whether invoices get built further down.
            bool cancellationFeeWillBeUnreversedOrInserted = pProcessRefund.CancelRes && (pProcessRefund.CancellationFee != 0 || pProcessRefund.RefundAmount != 0);
            List<SdhTransactionModel> CancellationFeeTransToAllocateToInvoice = new List<SdhTransactionModel>();
            List<SdhTransactionModel> TransToAllocateToInvoiceList = new List<SdhTransactionModel>();

            //this section is to see if we are reversing cancellation fee to pass onto invoicing
            if (pProcessRefund.CancelRes && pProcessRefund.ReservationID > 0)
            {
                //make sure you have refund amount + cancellation > 0 as it could be that we only want to return the payment
                if (pProcessRefund.CancellationFee != 0 || pProcessRefund.RefundAmount != 0)
                {
                    //get the list of cancellation fees used on this transaction
                    string tempTransIDList = string.Empty;
                    // Joins the original keys into a comma-separated list for the IN clauses, for
                    // example keys 10 and 11 give "10,11".
                    for (int i = 0; i < pProcessRefund.OriginalTransactions.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(tempTransIDList))
                        {
                            tempTransIDList += ",";
                        }
                        tempTransIDList += pProcessRefund.OriginalTransactions[i].Key;
                    }
                    // Picks uncancelled transactions of three kinds: fees whose
                    // Cancellation_TransactionID points at an original; refunds of an original;
                    // and the originals themselves, where these have no uncancelled invoice
                    // transaction row. Ordering by TransactionID keeps later lookups in creation
                    // order. The load happens before the database transaction opens and blocks on
                    // .Result.
                    CancellationFeeTransToAllocateToInvoice = LoadTransactions(" WHERE (Cancel_TransactionID IS NULL AND (Cancellation_TransactionID IN (" + tempTransIDList + ") OR ((Refund_TransactionID IN (" + tempTransIDList + ") OR TransactionID IN (" + tempTransIDList + ")) AND ((SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND IsCancelled=0) IS NULL))))", " ORDER BY TransactionID").Result;
                }
            }

            // Every save, log entry and allocation below shares this handler and transaction. A
            // failure anywhere rolls all of them back together, and the finally block disposes
            // both.
            var dbCrud = DatabaseHandler.GetDatabaseHandler("");
            var dbTran = dbCrud.BeginTransaction().Result;
            try
            {
                // Counts leading originals whose value has reached zero. Both loops start from
                // this index, so the fee loop resumes at the first original that still has a
                // balance.
                int fullyRefundedCount = 0;
                SdhTransactionModel cnRefTran = null;
                SdhTransactionModel cnCanFeeTran = null;
                //first reverse the cancellation fee(s) if we need to
                if (pProcessRefund.CancelCancellationFee)
                {
                    // Only entries with CancellationID above zero are fee charges and get
                    // cancelled here. The refunds and originals in the same list are kept for the
                    // invoice step.
                    if (!GarletorCache.ListIsNullOrEmpty(CancellationFeeTransToAllocateToInvoice))
                    {
                        for (int i = 0; i < CancellationFeeTransToAllocateToInvoice.Count; i++)
                        {
                            if (CancellationFeeTransToAllocateToInvoice[i].CancellationID > 0)
                            {
                                //cancellation fee, so we create our cancellation fee reversal
                                cancelTransaction(CancellationFeeTransToAllocateToInvoice[i], "User selected to reverse the cancellation fee via Refund Management", false, pProcessRefund.ActiveUserID, false, -1, false, dbCrud, dbTran).Wait();
                            }
                        }
                    }
                }

                //now reverse the refunds to the original payments, and create a cancellation fee if required
                if (pProcessRefund.RefundAmount != 0)
                {
                    // Looked up once and used as the prefix of every refund comment.
                    string payTypeDesc = SdlPaymentType.GetPaymentTypeDescription(pProcessRefund.RefundTypeID);
                    decimal refundAmount;

                    // One timestamp is shared, so all refunds created in this call carry the same
                    // DateEffective and RefundDate.
                    DateTime PaymentDate = Methods.GetCurrentDate();
                    for (int i = fullyRefundedCount; i < pProcessRefund.OriginalTransactions.Count; i++)
                    {
                        // Stops once the requested refund is used up. Any originals left over keep
                        // their value.
                        if (pProcessRefund.RefundAmount <= 0)
                        {
                            //break out of the do if we don't have any more to refund from the original payments
                            break;
                        }

                        // Takes the smaller of the outstanding refund and the original's remaining
                        // balance. For example, a refund of 150 against originals of -100 and -80
                        // gives 100, then 50. The second original is left at -30.
                        refundAmount = pProcessRefund.RefundAmount <= -1 * pProcessRefund.OriginalTransactions[i].Value ? pProcessRefund.RefundAmount : -1 * pProcessRefund.OriginalTransactions[i].Value;
                        pProcessRefund.RefundAmount -= refundAmount;

                        // RefundID links this payment to its original, and the totals step further
                        // down groups refunds by that link.
                        cnRefTran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.Payment)
                        {
                            Amount = refundAmount,
                            AccountID = pProcessRefund.AccountID,
                            OriginalAccountID = pProcessRefund.AccountID,
                            ReservationID = pProcessRefund.ReservationID,
                            PaymentTypeID = pProcessRefund.RefundTypeID,
                            DateEffective = PaymentDate,
                            RefundDate = PaymentDate,
                            RefundID = pProcessRefund.OriginalTransactions[i].Key,
                            TerminalID = pProcessRefund.TerminalID,
                            ConfResID = pProcessRefund.ConferenceID,
                            ContactID = pProcessRefund.ContactID
                        };
                        // For payment type 31, the original also becomes the retained-credit
                        // source of the refund.
                        if (cnRefTran.PaymentTypeID == 31)
                        {
                            cnRefTran.RetainedCreditSource_TransactionID = cnRefTran.RefundID;
                        }

                        //comments
                        cnRefTran.Comments = payTypeDesc;
                        // The comment takes the form "<type> - (<reservation> - <guest>)" when
                        // there is a reservation, or "<type> - (<original ID>)" otherwise. The
                        // guest name comes from the contact if one is given, otherwise from the
                        // reservation.
                        if (pProcessRefund.ReservationID > 0)
                        {
                            string guestName = string.Empty;
                            if (pProcessRefund.ContactID > 0)
                            {
                                guestName = SdlContact.GetNameSurname(pProcessRefund.ContactID, dbCrud, dbTran).Result;
                            }
                            else
                            {
                                guestName = SdhReservation.GetGuestName(pProcessRefund.ReservationID, dbCrud, dbTran).Result;
                            }
                            cnRefTran.Comments += " - (" + pProcessRefund.ReservationID + " - " + guestName + ")";
                        }
                        else
                        {
                            cnRefTran.Comments += " - (" + pProcessRefund.OriginalTransactions[i].Key + ")";
                        }

                        // Custom text longer than one character replaces the whole comment. It is
                        // appended directly to the type description with no separator.
                        if (!string.IsNullOrEmpty(pProcessRefund.CustomComments) && pProcessRefund.CustomComments.Length > 1)
                        {
                            cnRefTran.Comments = payTypeDesc + pProcessRefund.CustomComments;
                        }

                        // Saved with pCheckNegative false, unlike the fee charge below.
                        cnRefTran = SaveResTran(cnRefTran, pProcessRefund.ActiveUserID, false, dbCrud, dbTran).Result;
                        // Only saved refunds go into TransToAllocateToInvoiceList, which later
                        // drives the refunded totals on each original.
                        if (cnRefTran.Saved)
                        {
                            TransToAllocateToInvoiceList.Add(cnRefTran);

                            if (pProcessRefund.ReservationID > 0)
                            {
                                SdlActivityLog.AddActivity("User refunded client", ActivityCategory.Reservation, pProcessRefund.ReservationID, pProcessRefund.ActiveUserID, dbCrud, dbTran).Wait();
                            }
                            else if (pProcessRefund.AccountID > 0)
                            {
                                SdlActivityLog.AddActivity("User refunded account", ActivityCategory.Account, pProcessRefund.AccountID, pProcessRefund.ActiveUserID, dbCrud, dbTran).Wait();
                            }

                            // Refund type 30 also writes the new refund's ID onto the original
                            // transaction.
                            if (pProcessRefund.RefundTypeID == 30)
                            {
                                SetBPayRefundIDOnTrans(pProcessRefund.OriginalTransactions[i].Key, cnRefTran.TransactionID, dbCrud, dbTran).Wait();
                            }
                        }
                        else
                        {
                            // The rollback is guarded by the Connection check. After returning
                            // false, the finally block still disposes the handler.
                            if (dbTran?.Connection != null)
                            {
                                dbTran.Rollback();
                            }
                            return false;
                        }

                        // Adding the positive refund moves the negative balance toward zero. In
                        // the example, -100 + 100 = 0 counts as fully refunded, while -80 + 50 =
                        // -30 does not.
                        pProcessRefund.OriginalTransactions[i] = new KeyValuePair<int, decimal>(pProcessRefund.OriginalTransactions[i].Key, pProcessRefund.OriginalTransactions[i].Value + refundAmount);
                        if (pProcessRefund.OriginalTransactions[i].Value == 0)
                        {
                            fullyRefundedCount++;
                        }
                    }
                }

                //now if required, create the cancellation fee transaction and allocate
                if (pProcessRefund.CancellationFee != 0)
                {
                    // Product 3 supplies the fee charge's comment and product type. Both are read
                    // once for all iterations.
                    string cancellationComments = SdhProduct.GetProductDescription(3);
                    int cancellationProdTypeID = SdhProduct.GetProductTypeID(3);

                    // Starts at the first original with a balance left. If the balances run out
                    // first, the loop ends and the rest of the fee stays in CancellationFee.
                    for (int i = fullyRefundedCount; i < pProcessRefund.OriginalTransactions.Count; i++)
                    {
                        if (pProcessRefund.CancellationFee <= 0)
                        {
                            break;
                        }

                        // Same capping as the refund. Continuing the example, a fee of 40 against
                        // the remaining -30 charges 30 and leaves 10.
                        decimal cancellationFee = pProcessRefund.CancellationFee <= -1 * pProcessRefund.OriginalTransactions[i].Value ? pProcessRefund.CancellationFee : -1 * pProcessRefund.OriginalTransactions[i].Value;
                        pProcessRefund.CancellationFee -= cancellationFee;

                        // CancellationID ties the charge to its original, and the totals step
                        // counts the charge under that original's fee total.
                        cnCanFeeTran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.Charge) { Amount = cancellationFee, AccountID = pProcessRefund.AccountID, ContactID = pProcessRefund.ContactID, OriginalAccountID = pProcessRefund.AccountID, ReservationID = pProcessRefund.ReservationID, ProductID = 3, TerminalID = pProcessRefund.TerminalID, DateEffective = Methods.GetCurrentDate(), CancellationID = pProcessRefund.OriginalTransactions[i].Key, Comments = cancellationComments };
                        // Without a reservation, the original's ID is appended so the charge can
                        // be traced.
                        if (pProcessRefund.ReservationID <= 0)
                        {
                            cnCanFeeTran.Comments += " - (" + pProcessRefund.OriginalTransactions[i].Key + ")";
                        }
                        cnCanFeeTran.ConfResID = pProcessRefund.ConferenceID;

                        //Calc Tax for Cancellation Charge
                        List<TaxInfo> taxList = SdhTaxes.GetTaxInfos(cancellationProdTypeID, pProcessRefund.ReservationID).Result;
                        // Iterate through each tax
                        if (taxList != null)
                        {
                            // Only the first tax in the list is applied, and only when it is
                            // active. Any later entries are ignored.
                            for (int j = 0; j < taxList.Count; j++)
                            {
                                // Calc tax, using the applicable one for this line
                                if (j == 0)
                                {
                                    if (taxList[j].mIsActive)
                                    {
                                        cnCanFeeTran.Tax1ID = taxList[j].mTaxID;
                                        // The label is copied into a local so CalcTax can update
                                        // it by ref, then written back.
                                        string TaxLabel = cnCanFeeTran.TaxLabel;
                                        cnCanFeeTran.Tax1 = CalcTax(cnCanFeeTran.Amount, taxList[j].mTaxID, cnCanFeeTran.ProductID, cnCanFeeTran.RateNameID, cnCanFeeTran.DateEffective, out bool isLongStay, ref TaxLabel, cnCanFeeTran.Quantity);
                                        cnCanFeeTran.TaxLabel = TaxLabel;
                                        cnCanFeeTran.Tax1Perc = taxList[j].mPercentage;
                                        cnCanFeeTran.IsLongStay = isLongStay;
                                    }
                                }
                            }
                        }

                        // Saved with pCheckNegative true. A failed save rolls back everything
                        // created so far, including the refunds.
                        cnCanFeeTran = SaveResTran(cnCanFeeTran, pProcessRefund.ActiveUserID, true, dbCrud, dbTran).Result;
                        if (!cnCanFeeTran.Saved)
                        {
                            if (dbTran?.Connection != null)
                            {
                                dbTran.Rollback();
                            }
                            return false;
                        }
                        else
                        {
                            TransToAllocateToInvoiceList.Add(cnCanFeeTran);

                            if (pProcessRefund.ReservationID > 0)
                            {
                                SdlActivityLog.AddActivity("User added cancellation fee", ActivityCategory.Reservation, pProcessRefund.ReservationID, pProcessRefund.ActiveUserID, dbCrud, dbTran).Wait();
                            }
                            else if (pProcessRefund.AccountID > 0)
                            {
                                SdlActivityLog.AddActivity("User added cancellation fee", ActivityCategory.Account, pProcessRefund.AccountID, pProcessRefund.ActiveUserID, dbCrud, dbTran).Wait();
                            }
                        }

                        pProcessRefund.OriginalTransactions[i] = new KeyValuePair<int, decimal>(pProcessRefund.OriginalTransactions[i].Key, pProcessRefund.OriginalTransactions[i].Value + cancellationFee);
                        // Incremented whether or not this original reached zero.
                        fullyRefundedCount++;
                    }
                }

                //if there's nothing to refund/charge we need to create invoice/allocation anyways
                if (cancellationFeeWillBeUnreversedOrInserted)
                {
                    // One invoice is built and allocated for each original transaction.
                    for (int i = 0; i < pProcessRefund.OriginalTransactions.Count; i++)
                    {
                        // A blank charge stands in when neither the preloaded list nor the
                        // database supplies the original.
                        SdhTransactionModel originalTran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.Charge);
                        if (!GarletorCache.ListIsNullOrEmpty(CancellationFeeTransToAllocateToInvoice))
                        {
                            // Find returns null when the key is absent from the preloaded list,
                            // and that case falls through to the database load.
                            originalTran = CancellationFeeTransToAllocateToInvoice.Find(T => T.TransactionID == pProcessRefund.OriginalTransactions[i].Key);
                        }

                        if (originalTran == null || originalTran.TransactionID <= 0)
                        {
                            originalTran = Load(pProcessRefund.OriginalTransactions[i].Key, dbCrud, dbTran).Result;
                        }

                        SdhInvoiceModel tmpInv = new SdhInvoiceModel(GarletorCache.ActiveVenue.VenueID) { ReservationID = pProcessRefund.ReservationID };
                        // The invoice customer is chosen in order: the account, then the contact,
                        // then the reservation's contact, and finally the original's contact.
                        if (pProcessRefund.AccountID > 0)
                        {
                            tmpInv.AccountID = pProcessRefund.AccountID;
                        }
                        else if (pProcessRefund.ContactID > 0)
                        {
                            tmpInv.ContactID = pProcessRefund.ContactID;
                        }
                        else if (pProcessRefund.ReservationID > 0)
                        {
                            tmpInv.ContactID = SdhReservation.GetContactID(pProcessRefund.ReservationID, dbCrud, dbTran).Result;
                            if (tmpInv.ContactID <= 0 && originalTran.ContactID > 0)
                            {
                                tmpInv.ContactID = originalTran.ContactID;
                            }
                        }
                        tmpInv.VenueID = GarletorCache.ActiveVenue.VenueID;
                        string billToName = string.Empty;
                        // The bill-to name falls back from the account name, to the reservation
                        // guest name, to the original's contact.
                        if (pProcessRefund.AccountID > 0)
                        {
                            billToName = GarletorAccount.GetName(pProcessRefund.AccountID, dbCrud, dbTran).Result;
                        }
                        if (string.IsNullOrEmpty(billToName) && pProcessRefund.ReservationID > 0)
                        {
                            billToName = SdhReservation.GetGuestName(pProcessRefund.ReservationID, dbCrud, dbTran).Result;
                        }
                        if (string.IsNullOrEmpty(billToName) && originalTran.ContactID > 0)
                        {
                            billToName = SdlContact.GetNameSurname(originalTran.ContactID, dbCrud, dbTran).Result;
                        }

                        // Gives comments such as "Folio: <reservation> - <name>", or just the name
                        // when there is no reservation.
                        if (pProcessRefund.ReservationID > 0)
                        {
                            tmpInv.Comments += "Folio: " + pProcessRefund.ReservationID + " - ";
                        }
                        tmpInv.Comments += billToName;

                        //now add the transactions
                        tmpInv.Transactions = new List<SdhTransactionModel>();
                        // cnCanFeeTran and cnRefTran hold only the last charge and refund created
                        // above. Each invoice in this loop receives those same two.
                        if (cnCanFeeTran != null && cnCanFeeTran.TransactionID > 0)
                        {
                            tmpInv.Transactions.Add(cnCanFeeTran);
                        }
                        if (cnRefTran != null && cnRefTran.TransactionID > 0)
                        {
                            tmpInv.Transactions.Add(cnRefTran);
                        }
                        if (!GarletorCache.ListIsNullOrEmpty(CancellationFeeTransToAllocateToInvoice))
                        {
                            for (int j = 0; j < CancellationFeeTransToAllocateToInvoice.Count; j++)
                            {
                                // Adds any preloaded transaction that refunds this original or is
                                // a fee against it.
                                if (CancellationFeeTransToAllocateToInvoice[j].RefundID == originalTran.TransactionID || CancellationFeeTransToAllocateToInvoice[j].CancellationID == originalTran.TransactionID)
                                {
                                    tmpInv.Transactions.Add(CancellationFeeTransToAllocateToInvoice[j]);
                                }
                            }
                        }

                        // Sums the signed amounts on the invoice. For example, a 30 fee plus a 100
                        // refund gives 130.
                        decimal totalCredited = 0;
                        for (int j = 0; j < tmpInv.Transactions.Count; j++)
                        {
                            totalCredited += tmpInv.Transactions[j].Amount;
                        }

                        // An empty error string means the invoice saved. On any error, the
                        // allocation for this original is skipped and the loop continues.
                        tmpInv = SdhInvoice.SaveInvoice(tmpInv, pProcessRefund.ActiveUserID, out string invoiceError, true, dbCrud, dbTran);
                        if (string.IsNullOrEmpty(invoiceError))
                        {
                            // The invoice's balance is the credited total, and the original
                            // transaction's amount is passed as the payment balance to allocate
                            // from.
                            Invoice invoice = new Invoice() { Balance = totalCredited, ID = tmpInv.InvoiceID };
                            //now do the allocation
                            //1) Now allocate the refunds to the invoice
                            SdhInvoice.AllocatePaymentToInvoices(new AllocatePaymentToInvoiceStruct() { Invoices = new List<Invoice>() { invoice }, Balance = originalTran.Amount, AmountToAllocate = totalCredited, DateCreated = Methods.GetCurrentDate(), ReservationID = pProcessRefund.ReservationID, TransactionID = originalTran.TransactionID }, pProcessRefund.ActiveUserID, dbCrud, dbTran).Wait();

                            pInvoiceID = tmpInv.InvoiceID;
                        }
                    }
                }

                // Runs only when at least one refund or fee was saved in this call.
                if (!GarletorCache.ListIsNullOrEmpty(TransToAllocateToInvoiceList))
                {
                    for (int i = 0; i < pProcessRefund.OriginalTransactions.Count; i++)
                    {
                        // Starts at the SQL minimum date, so any real DateCreated replaces it and
                        // the value stays valid for SQL.
                        DateTime maxRefundedDate = SqlDateTime.MinValue.Value;
                        decimal totalRefunded = 0;
                        decimal totalCancFeeRefunded = 0;
                        for (int j = 0; j < TransToAllocateToInvoiceList.Count; j++)
                        {
                            // A transaction with a RefundID is counted as a refund even if it also
                            // has a CancellationID.
                            if (TransToAllocateToInvoiceList[j].RefundID > 0)
                            {
                                if (TransToAllocateToInvoiceList[j].RefundID == pProcessRefund.OriginalTransactions[i].Key)
                                {
                                    totalRefunded += TransToAllocateToInvoiceList[j].Amount;
                                    if (TransToAllocateToInvoiceList[j].DateCreated > maxRefundedDate)
                                    {
                                        maxRefundedDate = TransToAllocateToInvoiceList[j].DateCreated;
                                    }
                                }
                            }
                            else if (TransToAllocateToInvoiceList[j].CancellationID > 0)
                            {
                                if (TransToAllocateToInvoiceList[j].CancellationID == pProcessRefund.OriginalTransactions[i].Key)
                                {
                                    totalCancFeeRefunded += TransToAllocateToInvoiceList[j].Amount;
                                    if (TransToAllocateToInvoiceList[j].DateCreated > maxRefundedDate)
                                    {
                                        maxRefundedDate = TransToAllocateToInvoiceList[j].DateCreated;
                                    }
                                }
                            }
                        }

                        // Originals untouched by this call are left alone. For example, original
                        // 10 with one refund of 100 and no fee is set to 100 and 0.
                        if (totalRefunded != 0 || totalCancFeeRefunded != 0)
                        {
                            SetRefundedOnTrans(pProcessRefund.OriginalTransactions[i].Key, totalRefunded, totalCancFeeRefunded, maxRefundedDate, dbCrud, dbTran).Wait();
                        }
                    }
                }

                // Correspondence is sent once, for the last refund only, and is skipped when that
                // save came from an edit.
                if (cnRefTran != null)
                {
                    if (!cnRefTran.SaveIsCreateFromEdit)
                    {
                        AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.GeneralRefund, null, SdhReservation.Load(cnRefTran.ReservationID, dbCrud, dbTran).Result, cnRefTran, false, dbCrud, dbTran).Wait();
                    }
                }

                // Commits the refunds, fees, reversals, invoices and allocations together.
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // Any exception is logged, rolled back, and reported as false instead of being
                // thrown.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                return false;
            }
            finally
            {
                dbTran?.Dispose();
                dbCrud?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Saves one refund payment linked to pOriginalTranID and adds pAmount to that original's
        /// refunded total. A zero amount does nothing and still returns true. An unsaved refund is
        /// committed without updating the original. Exceptions are rethrown after rollback, unlike
        /// ProcessPaymentRefund.
        /// </summary>
        public static async Task<bool> CreateRefund(int pResID, int pAccID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID, int pOriginalTranID)
        {
            if (pAmount != 0)
            {
                var DB = DatabaseHandler.GetDatabaseHandler("");
                var dbTran = await DB.BeginTransaction();
                try
                {
                    DateTime PaymentDate = Methods.GetCurrentDate();
                    SdhTransactionModel t = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.Payment)
                    {
                        Amount = pAmount,
                        AccountID = pAccID,
                        OriginalAccountID = pAccID,
                        ReservationID = pResID,
                        PaymentTypeID = pRefundTypeID,
                        DateEffective = PaymentDate,
                        RefundDate = PaymentDate,
                        RefundID = pOriginalTranID,
                        TerminalID = pTerminalID,
                        ConfResID = pConfID,
                    };
                    // Always uses the reservation form of the comment, even when pResID is not a
                    // positive ID.
                    t.Comments = SdlPaymentType.GetPaymentTypeDescription(pRefundTypeID) + " - (" + pResID + " - " + await SdhReservation.GetGuestName(pResID, DB, dbTran) + ")";
                    SdhTransactionModel tran = t;
                    tran = await SaveResTran(tran, pActiveUserID, true, DB, dbTran);
                    if (tran.Saved)
                    {
                        // Passes 0 as the fee total, so only the refunded figure on the original
                        // changes.
                        await SetRefundedOnTrans(pOriginalTranID, pAmount, 0, tran.DateCreated, DB, dbTran);

                        // Refund type 30 also writes the refund ID onto the original, as in
                        // ProcessPaymentRefund.
                        if (pRefundTypeID == 30)
                        {
                            await SetBPayRefundIDOnTrans(pOriginalTranID, tran.TransactionID, DB, dbTran);
                        }
                    }
                    dbTran.Commit();
                }
                catch
                {
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    throw;
                }
                finally
                {
                    dbTran?.Dispose();
                    DB?.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a product 3 fee charge linked to pCancellationTransID, taxed with the first
        /// active tax for that product type and reservation. It then saves the charge and records
        /// pAmount as the original's fee total. A zero amount does nothing.
        /// </summary>
        public static async Task CreateCancellationFee(int pResID, int pAccID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID, int pCancellationTransID)
        {
            if (pAmount != 0)
            {
                var tran = new SdhTransactionModel(GarletorCache.ActiveVenue.VenueID, TransactionTypes.Charge) { Amount = pAmount, AccountID = pAccID, OriginalAccountID = pAccID, ReservationID = pResID, ProductID = 3, TerminalID = pTerminalID, DateEffective = Methods.GetCurrentDate(), CancellationID = pCancellationTransID, Comments = SdhProduct.GetProductDescription(3), ConfResID = pConfID };

                //Calc Tax for Cancellation Charge relative to the original transaction
                List<TaxInfo> taxList = await SdhTaxes.GetTaxInfos(SdhProduct.GetProductTypeID(tran.ProductID), pResID);
                // Iterate through each tax
                if (taxList != null)
                {
                    // Only index 0 is used, the same as in ProcessPaymentRefund.
                    for (int i = 0; i < taxList.Count; i++)
                    {
                        // Calc tax, using the applicable one for this line
                        if (i == 0)
                        {
                            if (taxList[i].mIsActive)
                            {
                                tran.Tax1ID = taxList[i].mTaxID;
                                string TaxLabel = tran.TaxLabel;
                                tran.Tax1 = CalcTax(tran.Amount, taxList[i].mTaxID, tran.ProductID, tran.RateNameID, tran.DateEffective, out bool isLongStay, ref TaxLabel, tran.Quantity);
                                tran.TaxLabel = TaxLabel;
                                tran.Tax1Perc = taxList[i].mPercentage;
                                tran.IsLongStay = isLongStay;
                            }
                        }
                    }
                }
                // The database transaction opens only after the tax work, so the tax lookups run
                // outside it.
                var DB = DatabaseHandler.GetDatabaseHandler("");
                var dbTran = await DB.BeginTransaction();
                try
                {

                    tran = await SaveResTran(tran, pActiveUserID, true, DB, dbTran);
                    if (tran.Saved)
                    {
                        // Passes 0 as the refund total and pAmount as the fee total.
                        SetRefundedOnTrans(pCancellationTransID, 0, pAmount, tran.DateCreated, DB, dbTran).Wait();
                    }
                    dbTran.Commit();
                }
                catch
                {
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    throw;
                }
                finally
                {
                    dbTran?.Dispose();
                    DB?.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists the restaurant items on a reservation group's statement for the check-in app. It
        /// returns an empty list when no transactions load.
        /// </summary>
        public static async Task<List<CheckInAppProducts>> GetCheckInReservationExtras(int pResID)
        {
            var products = new List<CheckInAppProducts>();
            List<SdhTransactionModel> transModels = await GetResGroupTrans(pResID, false, false);
            if (transModels != null)
            {
                SdhReservationModel res = await SdhReservation.Load(pResID);
                // The statement layout supplies the display rows with unit price, quantity and
                // amount already worked out.
                var layout = new SdhTransactionLayout(TransactionViewConsts.ReservationRows, res, transModels, HTMLDocType.Statement);
                if (layout != null
                    && layout.Transactions != null
                    && layout.Transactions.Count > 0)
                {
                    foreach (sTransDispInfo tran in layout.Transactions)
                    {
                        // Rows belonging to a package, or having no product, are excluded.
                        if (tran.mProductID > 0 && tran.mPackageID <= 0)
                        {
                            SdhProductModel prod = SdhProduct.GetProduct(tran.mProductID);
                            if (SdhProductType.GetProductType(prod.ProductTypeID).ProductTypeType == ProductTypeTypes.Restaurant)
                            {
                                //its a restaurant food item
                                products.Add(new CheckInAppProducts() { ProductName = prod.Name, ProductDescription = prod.Description, Qty = (int)tran.mQuantity, Price = tran.mUnitPrice, Total = tran.mAmount });
                            }
                        }
                    }
                }
            }

            return products;
        }

        /// <summary>
        /// Turns the passed model into a new payment and saves it. Setting TransactionID to -1 and
        /// clearing the product, levy and payment type make the save create a fresh row, and the
        /// caller's object is changed in place. The tip user and account are copied from the
        /// model's own user and account.
        /// </summary>
        public static async Task<SdhTransactionModel> AddGratuity(SdhTransactionModel pTran, decimal pAmount)
        {
            pTran.TransactionType = TransactionTypes.Payment;
            pTran.Comments = SdlExpenseType.GetExpenseTypeDescription(26);
            pTran.Amount = pAmount;
            pTran.TransactionID = -1;
            pTran.ProductID = pTran.LevyID = pTran.PaymentTypeID = -1;
            pTran.ExpenseTypeID = 26;
            pTran.AmountInclLevies = 0;
            pTran.Quantity = 1;
            pTran.DateEffective = Methods.GetCurrentDate();
            pTran.Tip_UserID = pTran.UserID;
            pTran.Tip_AccountID = pTran.AccountID;
            pTran.IsPOSPrinted = true;

            // Calc Tax
            List<TaxInfo> taxList = SdhTaxes.GetExpenseTaxInfos(26);
            // Iterate through each tax
            if (taxList != null)
            {
                // Only the first tax for expense type 26 is applied, and only when active. Its
                // rate is looked up for today's date rather than DateEffective.
                for (int i = 0; i < taxList.Count; i++)
                {
                    // Calc tax, using the applicable one for this line
                    if (i == 0)
                    {
                        if (taxList[i].mIsActive)
                        {
                            pTran.Tax1ID = taxList[i].mTaxID;
                            string TaxLabel = pTran.TaxLabel;
                            pTran.Tax1 = SdhTaxes.CalculateTax(out bool isLongStay, pTran.Amount, taxList[i].mTaxID, pTran.ProductID, Methods.GetCurrentDate().Date, ref TaxLabel, pTran.Quantity, false, pTran.RateNameID);
                            pTran.TaxLabel = TaxLabel;
                            pTran.Tax1Perc = taxList[i].mPercentage;
                            pTran.IsLongStay = isLongStay;
                        }
                    }
                }
            }

            // Passes the model's own account, reservation, product, payment type and user to
            // SaveNew.
            return await SaveNew(pTran, pTran.AccountID, pTran.ReservationID, pTran.ProductID, pTran.PaymentTypeID, pTran.IsCashSale, pTran.UserID);
        }

        /// <summary>
        /// The only overload that takes an outside database handler and transaction, so callers can
        /// include the save in their own transaction.
        /// </summary>
        public static async Task<SdhTransactionModel> SaveResTran(SdhTransactionModel pModel, int pActiveUserID, bool pCheckNegative = true, IDatabase DB = null, DbTransaction pDBTran = null) => await doPrivateSave(pModel, pModel.AccountID, pModel.ReservationID, pModel.ProductID, pModel.PaymentTypeID, false, false, false, false, pActiveUserID, pCheckNegative, DB, pDBTran);
        /// <summary>
        /// Passes a capture date through to doPrivateSave.
        /// </summary>
        public static async Task<SdhTransactionModel> SaveResTran(SdhTransactionModel pModel, int pActiveUserID, DateTime pCaptureDate, bool pCheckNegative = true) => await doPrivateSave(pModel, pModel.AccountID, pModel.ReservationID, pModel.ProductID, pModel.PaymentTypeID, false, false, false, false, pActiveUserID, pCaptureDate, pCheckNegative);
        /// <summary>
        /// Goes through Create, passing the reservation ID the transaction is created from.
        /// </summary>
        public static async Task<SdhTransactionModel> SaveResTran(SdhTransactionModel pModel, int pOriginalReserID, int pActiveUserID) => await Create(pModel, pModel.AccountID, pModel.ReservationID, pOriginalReserID, pModel.ProductID, pModel.PaymentTypeID, false, false, false, false, pActiveUserID);

        /// <summary>
        /// Saves through the first overload without a shared database transaction. When the ESD
        /// interface is active and the transaction qualifies, it then prints the linked invoice. It
        /// returns false without saving if a qualifying transaction finds ESD disconnected.
        /// </summary>
        public static bool SaveResTran(ref SdhTransactionModel pTran, int pActiveUserID)
        {
            if (canPrintToESD(pTran) && !InspurESDInterface.IsESDConnected())
            {
                return false;
            }

            pTran = SaveResTran(pTran, pActiveUserID).Result;
            if (pTran.Saved)
            {
                int pTransID = pTran.TransactionID;
                if (GarletorCache.Interfaces.ESDActive && canPrintToESD(pTran))
                {
                    // The transaction itself is passed to the printer only for expense type 14.
                    SdhTransactionModel tran = pTran.ExpenseTypeID == 14 ? pTran : null;
                    // The credit-note invoice takes precedence, and the write-off invoice is used
                    // when no credit-note invoice is set.
                    SdhInvoiceModel inv = SdhInvoice.Load(pTran.CreditNote_InvoiceID > 0 ? pTran.CreditNote_InvoiceID : pTran.WriteOff_InvoiceID).Result;
                    // Prints on the calling thread when RunPrintESDOnThread says not to use a
                    // thread.
                    if (!SdhInvoice.RunPrintESDOnThread(null))
                    {
                        SdhInvoice.PrintToESD(inv, pActiveUserID, pTransID, tran, "").Wait();
                    }
                    else
                    {
                        // The background thread is not awaited, so true is returned before
                        // printing finishes.
                        System.Threading.Thread printThread = new System.Threading.Thread(() =>
                        {
                            System.Threading.Thread.CurrentThread.IsBackground = true;
                            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                            SdhInvoice.PrintToESD(inv, pActiveUserID, pTransID, tran, "").Wait();
                        });

                        printThread.Start();
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Qualifies a credit-note transaction with expense type 24, or a write-off transaction
        /// with expense type 14. Each case requires its invoice ID to be positive.
        /// </summary>
        private static bool canPrintToESD(SdhTransactionModel pTran)
            => (pTran.CreditNote_InvoiceID > 0 && pTran.ExpenseTypeID == 24)
                || (pTran.WriteOff_InvoiceID > 0 && pTran.ExpenseTypeID == 14);

        #endregion Public Methods
    }
}
