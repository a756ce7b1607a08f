/*
 * Reads broker-commission and deposit transactions for a debtor account from SdTransactions and
 * appends them to lists on an SdhDebtorModel. Each loader builds its SQL with enum values and
 * boolean literals written into the text, binds the account (and, in the AccOnRes variants, the
 * reservation) as parameters, and maps each row into a DebtorCommTrans or ResTrans. Each mapped
 * row goes to an add…ToArray helper that creates the target list on first use. The model is
 * changed in place and also returned. The deposit loaders clear DepositTrans first, while the
 * commission loaders add to whatever DebtorCommisionsPaid already holds. Any failure is rethrown
 * as an Exception with a fixed message and the original as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        /// <summary>
        /// Collects commission rows across every reservation of the account, ordered by
        /// TransactionID, into DebtorCommisionsPaid.
        /// </summary>
        private static async Task<SdhDebtorModel> loadCommsPaid(SdhDebtorModel pModel)
        {
            try
            {
                // Rows qualify when not cancelled, tied to a reservation, and of type
                // BrokerCommission or BrokerCommissionOnVAT whatever their paid flag, or
                // BrokerCommissionIncVAT only when CommissionPaid is true. Rows are dropped while
                // they have an SxInvoiceTransaction entry that is neither cancelled nor allocated.
                // The second column comes from a subquery and can be NULL.
                string SQLstrng = "SELECT SdTransactions.DateEffective,(SELECT DateCreated FROM SdTransactions WITH (NOLOCK) WHERE Comm_TransactionID=SdTransactions.TransactionID),SdTransactions.Comments,SdTransactions.Amount,SdTransactions.CommissionPaid FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND (SdTransactions.ExpenseTypeID = " + (int)ExpenseTypeEnum.BrokerCommission + " OR SdTransactions.ExpenseTypeID = " + (int)ExpenseTypeEnum.BrokerCommissionOnVAT + " OR (SdTransactions.ExpenseTypeID = " + (int)ExpenseTypeEnum.BrokerCommissionIncVAT + " AND CommissionPaid=" + DatabaseHandler.SQLBoolean(true) + ")) AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY SdTransactions.TransactionID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstrng, null);
                    // Only the account is a parameter here; the expense types and boolean values
                    // are already inlined in the SQL text.
                    DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            DebtorCommTrans tran = new DebtorCommTrans();

                            tran.mDate = SQLdta.GetDateTime(0);
                            // A NULL paid date is replaced by today's date with the time part cut
                            // off, so mDatePaid always holds a date. For example, a row with no
                            // match read at 15:20 gets today at 00:00.
                            tran.mDatePaid = (await SQLdta.IsDBNullAsync(1) ? Methods.GetCurrentDate().Date : SQLdta.GetDateTime(1));
                            tran.mDescription = await DB.SQLGetString(SQLdta, 2);
                            tran.mAmount = await DB.SQLGetDecimal(SQLdta, 3);
                            // GetBoolean reads CommissionPaid directly with no NULL check, so the
                            // column must hold a value for every returned row.
                            tran.mIsPaid = SQLdta.GetBoolean(4);

                            // The helper returns the same model it was given, so this reassignment
                            // keeps pModel pointing at the same object.
                            pModel = addCommsPaidToArray(pModel, tran);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // The message says "expenses" although commission rows are read here; the original
                // error is kept as the inner exception.
                throw new Exception("Could not load expenses", ee);
            }

            return pModel;
        }

        /// <summary>
        /// Same filter and mapping as loadCommsPaid, narrowed to pModel.ReservationID. Both methods
        /// append to DebtorCommisionsPaid and neither clears it, so calling both on one model lists
        /// the reservation's rows twice.
        /// </summary>
        private static async Task<SdhDebtorModel> loadCommsPaidAccOnRes(SdhDebtorModel pModel)
        {
            try
            {
                // Identical to the account-wide query except that ReservationID must equal
                // @ReservationID instead of merely being non-null.
                string SQLstrng = "SELECT SdTransactions.DateEffective,(SELECT DateCreated FROM SdTransactions WITH (NOLOCK) WHERE Comm_TransactionID=SdTransactions.TransactionID),SdTransactions.Comments,SdTransactions.Amount,SdTransactions.CommissionPaid FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID=@ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND (SdTransactions.ExpenseTypeID = " + (int)ExpenseTypeEnum.BrokerCommission + " OR SdTransactions.ExpenseTypeID = " + (int)ExpenseTypeEnum.BrokerCommissionOnVAT + " OR (SdTransactions.ExpenseTypeID = " + (int)ExpenseTypeEnum.BrokerCommissionIncVAT + " AND CommissionPaid=" + DatabaseHandler.SQLBoolean(true) + ")) AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY SdTransactions.TransactionID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstrng, null);
                    DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
                    // pModel.ReservationID is bound as Int32 alongside the account.
                    DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            DebtorCommTrans tran = new DebtorCommTrans();

                            tran.mDate = SQLdta.GetDateTime(0);
                            // As in the account-wide loader, a missing paid date falls back to
                            // today's date at midnight.
                            tran.mDatePaid = (await SQLdta.IsDBNullAsync(1) ? Methods.GetCurrentDate().Date : SQLdta.GetDateTime(1));
                            tran.mDescription = await DB.SQLGetString(SQLdta, 2);
                            tran.mAmount = await DB.SQLGetDecimal(SQLdta, 3);
                            tran.mIsPaid = SQLdta.GetBoolean(4);

                            pModel = addCommsPaidToArray(pModel, tran);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Wraps any database or mapping failure with a message naming this load.
                throw new Exception("Could not load account commissions paid", ee);
            }

            return pModel;
        }

        /// <summary>
        /// Loads current and future deposits on all reservations of the account, with reservation
        /// status, the contact's name and the amount refunded so far, into DepositTrans.
        /// </summary>
        public static async Task<SdhDebtorModel> LoadDepositTransactions(SdhDebtorModel pModel)
        {
            // Clearing first makes the result hold only this query's rows. When nothing matches,
            // DepositTrans stays null rather than becoming an empty list.
            pModel.DepositTrans = null;

            try
            {
                // Deposits are chosen by SdhTransaction.GetIsDepositString, must not be cancelled,
                // must be dated today or later, and must have no non-cancelled
                // SxInvoiceTransaction entry. The contacts table name comes from
                // GarletorCache.GetSharedTableName. The tenth column is 0 when PaymentTypeID is
                // NULL or Refunded is false. Otherwise it is the sum of positive, non-cancelled
                // transactions that point back at this one through Refund_TransactionID or
                // Cancellation_TransactionID. The GROUP BY lists every selected base column, which
                // merges identical rows.
                string SQLstrng = "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.PaymentTypeID,SdReservations.ReservationID,SdReservations.ReservationStatusID," + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname," + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname,(CASE WHEN (SdTransactions.PaymentTypeID IS NULL OR SdTransactions.Refunded=" + DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)) OR ((T.Refund_TransactionID IS NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID))) END)  FROM SdTransactions WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID INNER JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NOT NULL AND " + SdhTransaction.GetIsDepositString("SdTransactions") + " AND SdTransactions.DateEffective>=@DateEffective AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") GROUP BY SdReservations.ReservationID,SdTransactions.DateEffective,SdTransactions.TransactionID,SdTransactions.Refunded,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.PaymentTypeID,SdReservations.ReservationStatusID," + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname," + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstrng, null);
                    DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
                    // The cutoff is today's date at 00:00, so deposits dated earlier today still
                    // match. For example, at 14:30 a deposit dated 09:00 today is included and one
                    // dated yesterday is not.
                    DB.AddParameter("@DateEffective", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Column 4 (PaymentTypeID) is selected but not mapped. mType is always
                            // Deposit, and mResDetails joins first name and last name with one
                            // space.
                            ResTrans trans = new ResTrans() { mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                                              mDate = SQLdta.GetDateTime(1),
                                                              mDescription = await DB.SQLGetString(SQLdta, 2),
                                                              mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                                              mType = TransType.Deposit,
                                                              mReservationID = await DB.SQLGetId(SQLdta, 5),
                                                              mResStatusID = await DB.SQLGetId(SQLdta, 6),
                                                              mResDetails = await DB.SQLGetString(SQLdta, 7) + " " + await DB.SQLGetString(SQLdta, 8),
                                                              mRefundedAmount = await DB.SQLGetDecimal(SQLdta, 9)
                            };

                            // Each row is appended in reader order, since the query has no ORDER
                            // BY.
                            pModel = addResDepositToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Wraps any failure from the query or the mapping with this message.
                throw new Exception("Could not load transactions", ee);
            }

            return pModel;
        }

        /// <summary>
        /// Deposit load for a single reservation of the account. Its query has no refund-sum
        /// column, so every ResTrans keeps the default mRefundedAmount.
        /// </summary>
        private static async Task<SdhDebtorModel> loadDepositTransactionsAccOnRes(SdhDebtorModel pModel)
        {
            // Resets DepositTrans so results from an earlier load do not mix with this
            // reservation's rows.
            pModel.DepositTrans = null;

            try
            {
                // Same deposit, date and invoice filters as LoadDepositTransactions, with
                // ReservationID bound to one value and Refunded left out of the GROUP BY.
                string SQLstrng = "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.PaymentTypeID,SdReservations.ReservationID,SdReservations.ReservationStatusID," + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname," + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname FROM SdTransactions WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID INNER JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID=@ReservationID AND " + SdhTransaction.GetIsDepositString("SdTransactions") + " AND SdTransactions.DateEffective>=@DateEffective AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") GROUP BY SdReservations.ReservationID,SdTransactions.DateEffective,SdTransactions.TransactionID,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.PaymentTypeID,SdReservations.ReservationStatusID," + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname," + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstrng, null);
                    DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);
                    // Uses the same midnight-of-today cutoff as the account-wide deposit load.
                    DB.AddParameter("@DateEffective", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The mapping matches LoadDepositTransactions except that
                            // mRefundedAmount is not set.
                            ResTrans trans = new ResTrans()
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mType = TransType.Deposit,
                                mReservationID = await DB.SQLGetId(SQLdta, 5),
                                mResStatusID = await DB.SQLGetId(SQLdta, 6),
                                mResDetails = await DB.SQLGetString(SQLdta, 7) + " " + await DB.SQLGetString(SQLdta, 8)
                            };

                            pModel = addResDepositToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Rethrows with a message naming the account deposit load.
                throw new Exception("Could not load account deposit transactions", ee);
            }

            return pModel;
        }

        /// <summary>
        /// Unlike the model-based helpers, this works on a bare list. When null is passed, a new
        /// list is created and returned, so the caller must use the return value.
        /// </summary>
        private static List<DebtorInvoice> addInvoiceToArray(List<DebtorInvoice> pInvoiceArray, DebtorInvoice pInvoice)
        {
            if (pInvoiceArray == null) pInvoiceArray = new List<DebtorInvoice>();

            // Adds without checking for duplicates, as do all the helpers below.
            pInvoiceArray.Add(pInvoice);

            return pInvoiceArray;
        }

        /// <summary>
        /// Creates DebtorTransactions on first use, then appends; returns the same model.
        /// </summary>
        private static SdhDebtorModel addTransToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            if (pModel.DebtorTransactions == null) pModel.DebtorTransactions = new List<DebtorTrans>();

            pModel.DebtorTransactions.Add(trans);

            return pModel;
        }

        /// <summary>
        /// Creates InvoiceRefunds on first use, then appends.
        /// </summary>
        private static SdhDebtorModel addInvRefundToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            if (pModel.InvoiceRefunds == null) pModel.InvoiceRefunds = new List<DebtorTrans>();

            pModel.InvoiceRefunds.Add(trans);

            return pModel;
        }

        /// <summary>
        /// Creates DebtorPayments on first use, then appends.
        /// </summary>
        private static SdhDebtorModel addPaymentToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            if (pModel.DebtorPayments == null) pModel.DebtorPayments = new List<DebtorTrans>();

            pModel.DebtorPayments.Add(trans);

            return pModel;
        }

        /// <summary>
        /// Creates PaymentAllocations on first use, then appends.
        /// </summary>
        private static SdhDebtorModel addPaymentAllocationToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            if (pModel.PaymentAllocations == null) pModel.PaymentAllocations = new List<DebtorTrans>();

            pModel.PaymentAllocations.Add(trans);

            return pModel;
        }

        /// <summary>
        /// Creates PaymentRefunds on first use, then appends.
        /// </summary>
        private static SdhDebtorModel addPaymentRefundsToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            if (pModel.PaymentRefunds == null) pModel.PaymentRefunds = new List<DebtorTrans>();

            pModel.PaymentRefunds.Add(trans);

            return pModel;
        }

        /// <summary>
        /// Creates DebtorExpenses on first use, then appends.
        /// </summary>
        private static SdhDebtorModel addExpenseToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            if (pModel.DebtorExpenses == null) pModel.DebtorExpenses = new List<DebtorTrans>();

            pModel.DebtorExpenses.Add(trans);

            return pModel;
        }

        /// <summary>
        /// Used by both commission loaders, so rows from separate calls build up in the one
        /// DebtorCommisionsPaid list.
        /// </summary>
        private static SdhDebtorModel addCommsPaidToArray(SdhDebtorModel pModel, DebtorCommTrans trans)
        {
            if (pModel.DebtorCommisionsPaid == null) pModel.DebtorCommisionsPaid = new List<DebtorCommTrans>();

            pModel.DebtorCommisionsPaid.Add(trans);

            return pModel;
        }

        /// <summary>
        /// Used by both deposit loaders. Because they null DepositTrans before reading, the list
        /// here is created fresh by the first row of each load.
        /// </summary>
        private static SdhDebtorModel addResDepositToArray(SdhDebtorModel pModel, ResTrans trans)
        {
            if (pModel.DepositTrans == null) pModel.DepositTrans = new List<ResTrans>();

            pModel.DepositTrans.Add(trans);

            return pModel;
        }

    }
}
