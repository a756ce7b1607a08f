/*
 * Finds unpaid commission expense transactions and settles them one at a time. GetTransactions
 * builds a single SQL query for candidate commissions, optionally for one account, and maps each
 * row into the model's CommissionTransactions list. AutoPayComms first checks the CommissionPaid
 * flag in the database, then loads the transaction and hands it to createCommPayment.
 * createCommPayment saves an offsetting transaction and may build an invoice. Only when that
 * payment is saved is the original flagged as paid. createCommPayment blocks on the async
 * SdhTransaction and SdhAccReceivable calls with .Result and .Wait() rather than awaiting them.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System.Data;

namespace BelraBex
{
    public class SdhCommissionTransactions
    {
        /// <summary>
        /// Column order in the SELECT fixes the reader indexes used below: 0 TransactionID, 1
        /// ReservationID, 2 AccountID, 3 account name from the shared accounts table, 4
        /// DateEffective, 5 Amount. A null Amount becomes 0.
        /// </summary>
        public static async Task<SdhCommissionTransactionsModel> GetTransactions(int pAccID)
        {
            SdhCommissionTransactionsModel model = new SdhCommissionTransactionsModel();
            try
            {
                // A row qualifies when it is a non-income commission expense that is not yet paid
                // and not cancelled. Its reservation's other and agent accounts must differ, with
                // nulls mapped to -1, so two nulls count as equal and exclude it. It must also
                // have no account, or have an account and a rate name where either the matching
                // agent rate does not deduct commission (a missing rate falls back to 0) or the
                // reservation has no web reservation number. It must not sit on any invoice that
                // is not cancelled.
                string SQLstr = "SELECT SdTransactions.TransactionID,SdTransactions.ReservationID,SdTransactions.AccountID," +
                    "(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdTransactions.AccountID),"
                    + "SdTransactions.DateEffective,SdTransactions.Amount " +
                    "FROM SdTransactions WITH (NOLOCK) " +
                    "WHERE" +
                    " SdTransactions.IsIncome=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdTransactions.ExpenseTypeID=" + (int)TransactionExpenseTypes.CommissionExpense +
                    " AND SdTransactions.CommissionPaid=" + DatabaseHandler.SQLBoolean(false) +
                    " AND (SELECT isnull(Other_AccountID, -1) FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdTransactions.ReservationID)" +
                    "<>(SELECT isnull(Agent_AccountID, -1) FROM SdReservations WHERE ReservationID = SdTransactions.ReservationID)" +
                    " AND (SdTransactions.AccountID IS NULL OR " +
                    "(SdTransactions.AccountID IS NOT NULL AND ((SELECT RateNameID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID) IS NOT NULL) " +
                    "AND (ISNULL((SELECT TOP 1 SdlAgentRates.CommDeducted FROM SdlAgentRates " +
                        "WITH (NOLOCK) WHERE SdlAgentRates.AccountID=SdTransactions.AccountID AND " +
                        "SdlAgentRates.RateNameID=(SELECT RateNameID FROM SdReservations WHERE ReservationID=SdTransactions.ReservationID)), 0)=" + DatabaseHandler.SQLBoolean(false) +
                        " OR ((SELECT WebResNumber FROM SdReservations WITH (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID) IS NULL)))) " +
                        " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransactionID NOT IN " +
                        "(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" +
                        DatabaseHandler.SQLBoolean(false) + ")";
                // Zero or a negative pAccID leaves the account filter off, so every account's
                // commissions are returned.
                if (pAccID > 0)
                    SQLstr = SQLstr + " AND SdTransactions.AccountID=" + pAccID.ToString();
                // Sorting by account, then reservation, then date keeps each account's commissions
                // together and in date order within a reservation.
                SQLstr += " ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.DateEffective";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {

                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            model.CommissionTransactions.Add(new CommTransactions
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mReservationID = await DB.SQLGetId(SQLdta, 1),
                                mAccountID = await DB.SQLGetId(SQLdta, 2),
                                mAccountName = await DB.SQLGetString(SQLdta, 3),
                                mEffectiveDate = SQLdta.GetDateTime(4),
                                mAmount = (await SQLdta.IsDBNullAsync(5) ? 0 : SQLdta.GetDecimal(5))
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any database or mapping failure is rethrown wrapped, so callers never receive a
                // partly filled model.
                throw new Exception("Could not get commission transactions", ex);
            }
            return model;
        }
        /// <summary>
        /// Returns the new payment transaction, or null when the ID is not positive, the commission
        /// is already paid, the transaction cannot be loaded, or the payment fails to save.
        /// </summary>
        public static async Task<SdhTransactionModel> AutoPayComms(int pTransactionID, string pReferenceText, bool pIsWriteOff, int pActiveUserID, int pDepBalDueID)
        {
            if (pTransactionID <= 0)
                return null;
            // This check stops a second payment being created for a commission that is already
            // flagged as paid.
            if (await checkIfCommissionIsPaid(pTransactionID))
                return null;
            SdhTransactionModel model = await SdhTransaction.Load(pTransactionID);
            SdhTransactionModel comPay;
            if (model != null && createCommPayment(model, pReferenceText, pIsWriteOff, out comPay, pActiveUserID, pDepBalDueID))
            {
                // The paid flag is written only after the payment saved, so a failed save leaves
                // the commission visible to GetTransactions.
                await SdhTransaction.UpdateCommPaid(true, model.TransactionID);
                return comPay;
            }
            return null;
        }
        /// <summary>
        /// Reads the CommissionPaid flag directly from the table. A missing row or a null flag both
        /// count as unpaid, so the method returns false.
        /// </summary>
        private static async Task<bool> checkIfCommissionIsPaid(int pTransactionID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string SQLstr = "SELECT CommissionPaid FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTransactionID.ToString();

                    DB.CreateCommand(SQLstr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return (!(await SQLdta.IsDBNullAsync(0)) && SQLdta.GetBoolean(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not update the transaction amounts", ex);
            }
            return false;
        }
        /// <summary>
        /// The new transaction mirrors the commission with the amount negated, for example 150.00
        /// becoming -150.00. It is linked back through CommTransID and marked as commission paid.
        /// Its expense type is CommissionWriteOffExpense for a write-off and PayExpense otherwise.
        /// It is saved under the original's account, reservation, product and payment type. The
        /// method returns only whether that save succeeded, regardless of what happens to the
        /// invoice.
        /// </summary>
        private static bool createCommPayment(SdhTransactionModel pTran, string refTxt, bool pIsWriteOff, out SdhTransactionModel pRefTran, int pActiveUserID, int pDepBalDueID)
        {
            pRefTran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Normal);
            if (pIsWriteOff)
                pRefTran.ExpenseTypeID = (int)TransactionExpenseTypes.CommissionWriteOffExpense;
            else
                pRefTran.ExpenseTypeID = (int)TransactionExpenseTypes.PayExpense;
            pRefTran.CommissionPaid = true;
            pRefTran.Amount = pTran.Amount * -1;
            pRefTran.CommTransID = pTran.TransactionID;
            pRefTran.DateEffective = pTran.DateEffective;
            pRefTran.Comments = refTxt;
            pRefTran.ContactID = pTran.ContactID;
            // .Result blocks the calling thread until the save finishes, and pRefTran is replaced
            // by the model the save returns.
            pRefTran = SdhTransaction.SaveNew(pRefTran, pTran.AccountID, pTran.ReservationID, pTran.ProductID, pTran.PaymentTypeID, false, pActiveUserID).Result;
            // An invoice is built only if the payment saved and the original commission is not
            // already on one.
            if (pRefTran.Saved && !SdhTransaction.IsInvoiced(pTran.TransactionID))
            {
                SdhInvoiceModel lInvModel = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                lInvModel.ReservationID = pTran.ReservationID;
                lInvModel.AccountID = pTran.AccountID;
                lInvModel.ContactID = pTran.ContactID;
                lInvModel.Comments = "Folio: " + pTran.ReservationID;
                SdhInvoice.AddTransaction(ref lInvModel, pTran);
                // A write-off is not added as an invoice line; instead it is allocated to the
                // saved invoice further down.
                if (!pIsWriteOff)
                    SdhInvoice.AddTransaction(ref lInvModel, pRefTran);
                string errorMessage;
                // When a deposit or balance-due transaction ID is supplied, that transaction is
                // loaded and put on the same invoice.
                if (pDepBalDueID > 0)
                {
                    SdhTransactionModel DepBalDueModel = SdhTransaction.Load(pDepBalDueID).Result;
                    SdhInvoice.AddTransaction(ref lInvModel, DepBalDueModel);
                }
                lInvModel = SdhInvoice.SaveInvoice(lInvModel, pActiveUserID, out errorMessage, false);

                // An empty error message from SaveInvoice is treated as success; the write-off
                // allocation runs only in that case.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    if (pIsWriteOff)
                        SdhAccReceivable.SavePaymentAllocation(pRefTran.TransactionID, lInvModel.InvoiceID, pRefTran.Amount, Methods.GetCurrentDate()).Wait();
                }
            }
            return pRefTran.Saved;
        }
    }
}
