/*
 * Reads a reservation's debtor invoices and transactions, and the transactions pending
 * verification, from the database. Each of the three static methods opens its own IDatabase from
 * DatabaseHandler, builds SQL text, sets it with CreateCommand and reads the result either row by
 * row through ExecuteReader or in bulk through CreateAdapter. Columns are always read by ordinal,
 * so each SELECT list and its reading code must change together. The first two methods fill
 * caller-supplied objects passed by ref, and the third returns a DataTable. Any failure is
 * rethrown as a new Exception with the original kept as its inner exception.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Threading.Tasks;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        #region Public Methods
        /// <summary>
        /// Fills the invoice, payment, expense and allocation lists on pResAllocDetails for one
        /// reservation and one debtor, and also the commission list when IsStatement is set. When
        /// pAccountID is positive the account filter is used and pContactID is ignored; otherwise
        /// the contact filter is used. All queries run in sequence on a single handler, and each
        /// list is replaced with a new instance, not appended to.
        /// </summary>
        public static void LoadGuestDebtorDetailsForReservation(int pResID, int pContactID, int pAccountID, ref ReservationAllocateDetails pResAllocDetails)
        {
            // A reservation is required, plus at least one positive debtor ID. For example,
            // pResID=10 with pContactID=0 and pAccountID=0 returns at once, and every list on
            // pResAllocDetails keeps its previous value, which may be null.
            if (pResID <= 0 || (pContactID <= 0 && pAccountID <= 0))
            {
                return;
            }

            try
            {
                // The one handler serves every query below. Each reader is closed by its using
                // block before the next CreateCommand replaces the command.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The list is created before the query runs, so a reservation with no invoices
                    // gives an empty list and not a null one.
                    pResAllocDetails.DebtorInvoices = new List<DebtorInvoice>();

                    // Each invoice gets four sums over its non-cancelled invoice links whose
                    // transaction is not cancelled. Charges covers transactions with neither a
                    // payment nor an expense type and has no ISNULL wrapper, so it is NULL when
                    // the invoice has none. Payments and Expenses cover the typed transactions.
                    // Total counts only unallocated links, whatever their type. The remaining
                    // columns add the reservation dates, the guest name (a NULL first name becomes
                    // empty, so "Lee" gives " Lee"), the agent account name, the voucher and the
                    // ID of the active credit-note transaction.
                    string SQLCommand = "SELECT " +
                            "SdInvoices.InvoiceID, " +
                            "SdInvoices.IssueDate," +
                            "SdInvoices.Comments," +
                            "(SELECT SUM(i.Amount) " +
                            "FROM SxInvoiceTransaction AS i WITH (NOLOCK) " +
                            "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL) AS Charges, " +
                            "IsNULL((SELECT SUM(i.Amount) " +
                            "FROM SxInvoiceTransaction AS i WITH (NOLOCK) " +
                            "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NOT NULL), 0) AS Payments, " +
                            "IsNULL((SELECT SUM(i.Amount) " +
                            "FROM SxInvoiceTransaction AS i WITH (NOLOCK) " +
                            "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.ExpenseTypeID IS NOT NULL), 0) AS Expenses, " +
                            "IsNULL((SELECT SUM(i.Amount) " +
                            "FROM SxInvoiceTransaction AS i WITH (NOLOCK) " +
                            "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID), 0) AS Total, " +
                            "SdReservations.DateArrival," +
                            "SdReservations.DateDepart," +
                            "(SELECT ISNULL(C.FirstName,'') + ' ' + C.LastName FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID)," +
                            "SdInvoices.ReservationID," +
                            "(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=SdReservations.Agent_AccountID)," +
                            "(SELECT Voucher FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID), " +
                            "(SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.CreditNote_InvoiceID = SdInvoices.InvoiceID AND SdTransactions.Cancel_TransactionID IS NULL) " +
                            "FROM SdInvoices WITH (NOLOCK) " +
                            " FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID " +
                            "WHERE SdInvoices.ReservationID = " + pResID.ToString() + " AND " +(pAccountID > 0 ? "SdInvoices.AccountID = " + pAccountID.ToString() : "SdInvoices.ContactID = " + pContactID.ToString()) +
                            " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                            " ORDER BY SdInvoices.IssueDate";

                    DB.CreateCommand(SQLCommand, null);
                    // ExecuteReader returns a task. Calling .Result blocks until the reader is
                    // ready.
                    using (DbDataReader DR = DB.ExecuteReader(true).Result)
                    {
                        while (DR.Read())
                        {
                            // The ordinals follow the SELECT order above. IssueDate is read with
                            // no null check. The arrival and departure dates fall back to
                            // SqlDateTime.MinValue, the smallest SQL Server datetime, when they
                            // are NULL.
                            pResAllocDetails.DebtorInvoices.Add(new DebtorInvoice
                            {
                                mInvoiceID = DB.SQLGetId(DR, 0).Result,
                                mDate = DR.GetDateTime(1),
                                mDescription = DB.SQLGetString(DR, 2).Result,
                                mCharges = DB.SQLGetDecimal(DR, 3).Result,
                                mPayments = DB.SQLGetDecimal(DR, 4).Result,
                                mExpenses = DB.SQLGetDecimal(DR, 5).Result,
                                mTotal = DB.SQLGetDecimal(DR, 6).Result,
                                mArrivalDate = (!DR.IsDBNull(7) ? DR.GetDateTime(7) : SqlDateTime.MinValue.Value),
                                mDateDeparture = (!DR.IsDBNull(8) ? DR.GetDateTime(8) : SqlDateTime.MinValue.Value),
                                mGuestName = DB.SQLGetString(DR, 9).Result,
                                mReservationID = DB.SQLGetId(DR, 10).Result,
                                mPayResp = DB.SQLGetString(DR, 11).Result,
                                mVoucher = DB.SQLGetString(DR, 12).Result,
								mCreditNoteTransID = DB.SQLGetId(DR, 13).Result
                            });
                        }
                    }

                    pResAllocDetails.DebtorPayments = new List<DebtorTrans>();

                    // Active payment transactions for the reservation, ordered by bank date. In
                    // contact mode, only transactions with no account count as the guest's. A
                    // payment linked to any unallocated, non-cancelled invoice line is excluded,
                    // while allocated payments remain. The last column sums the active
                    // transactions whose Refund_ or Cancellation_TransactionID points at this
                    // payment.
                    SQLCommand = "SELECT " +
                        "SdTransactions.TransactionID," +
                        "SdTransactions.BankDate," +
                        "SdTransactions.Comments," +
                        "SdTransactions.Amount," +
                        "SdTransactions.ReservationID," +
                        "SdTransactions.CreditNotePaid," +
                        "SdTransactions.PaymentTypeID," +
                        "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID) AND T.Cancel_TransactionID IS NULL) " +
                        "FROM SdTransactions WITH (NOLOCK) " +
                        "WHERE SdTransactions.ReservationID = " + pResID.ToString() + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") + " " +
                        " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL " +
                        " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                        "ORDER BY BankDate";

                    DB.CreateCommand(SQLCommand, null);
                    using (DbDataReader DR = DB.ExecuteReader(true).Result)
                    {
                        while (DR.Read())
                        {
                            // CreditNotePaid is read with GetBoolean, so a NULL in that column
                            // throws. The refunded amount goes through SQLGetDecimal because the
                            // sum is NULL when nothing refers back to the payment.
                            pResAllocDetails.DebtorPayments.Add(new DebtorTrans
                            {
                                mTransactionID = DB.SQLGetId(DR, 0).Result,
                                mDate = DR.GetDateTime(1),
                                mDescription = DB.SQLGetString(DR, 2).Result,
                                mAmount = DB.SQLGetDecimal(DR, 3).Result,
                                mReservationID = DB.SQLGetId(DR, 4).Result,
                                mCreditNotePaid = DR.GetBoolean(5),
                                mPaymentTypeID = DB.SQLGetId(DR, 6).Result,
                                mRefundedAmount = DB.SQLGetDecimal(DR, 7).Result,
                                mType = TransType.Payment
                            });
                        }
                    }

                    pResAllocDetails.DebtorExpenses = new List<DebtorTrans>();
                    // Built the same way as the payment query, but for transactions with an
                    // expense type, ordered by effective date. The expense type ID is also
                    // returned so that it can be stored on each row.
                    SQLCommand = "SELECT " +
                        "SdTransactions.TransactionID," +
                        "SdTransactions.DateEffective," +
                        "SdTransactions.Comments," +
                        "SdTransactions.Amount," +
                        "SdTransactions.ReservationID," +
                        "SdTransactions.CreditNotePaid," +
                        "SdTransactions.ExpenseTypeID " +
                        "FROM SdTransactions WITH (NOLOCK) " +
                        "WHERE SdTransactions.ReservationID = " + pResID.ToString() + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") + " " +
                        " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL " +
                        " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                        "ORDER BY DateEffective";

                    DB.CreateCommand(SQLCommand, null);
                    using (DbDataReader DR = DB.ExecuteReader(true).Result)
                    {
                        while (DR.Read())
                        {
                            pResAllocDetails.DebtorExpenses.Add(new DebtorTrans
                            {
                                mTransactionID = DB.SQLGetId(DR, 0).Result,
                                mDate = DR.GetDateTime(1),
                                mDescription = DB.SQLGetString(DR, 2).Result,
                                mAmount = DB.SQLGetDecimal(DR, 3).Result,
                                mReservationID = DB.SQLGetId(DR, 4).Result,
                                mCreditNotePaid = DR.GetBoolean(5),
                                mExpenseTypeID = DB.SQLGetId(DR, 6).Result,
                                mType = TransType.Expense
                            });
                        }
                    }

                    // Allocations link invoice lines to transactions. Each one carries an invoice
                    // ID and no date.
                    pResAllocDetails.PaymentAllocations = new List<DebtorTrans>();
                    // Starts from the non-cancelled payment links on this debtor's non-cancelled
                    // invoices for the reservation. The reservation and debtor filters match the
                    // invoice query above.
                    SQLCommand = "SELECT " +
                                 "SxInvoiceTransaction.TransactionID," +
                                 "SxInvoiceTransaction.InvoiceID," +
                                 "SxInvoiceTransaction.Amount," +
                                 "SdTransactions.Comments," +
                                 "SdTransactions.ExpenseTypeID " +
                                "FROM SxInvoiceTransaction WITH (NOLOCK) " +
                                 "INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID " +
                                 "INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID " +
                                "WHERE SdInvoices.ReservationID=" + pResID.ToString() + " AND " + (pAccountID > 0 ? "SdInvoices.AccountID=" + pAccountID.ToString() : "SdInvoices.ContactID=" + pContactID.ToString()) + " AND " +
                                "SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                                " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true);

                    // Keeps only allocated links whose transaction is active and is either a
                    // payment or an expense. Because these are all AND conditions, restating the
                    // invoice and link flags does not change the result.
                    SQLCommand += " AND SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.PaymentTypeID IS NOT NULL OR " +
                                  " (SdTransactions.ExpenseTypeID IS NOT NULL)) " +
                                  " AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) +
                                   " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                                   " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true);

                    DB.CreateCommand(SQLCommand, null);
                    using (DbDataReader DR = DB.ExecuteReader(true).Result)
                    {
                        while (DR.Read())
                        {
                            // The ordinals differ from the SELECT order: description is 3, amount
                            // is 2 and invoice is 1. The date is set to SqlDateTime.MinValue
                            // because the query returns none. The type is Expense when the expense
                            // type ID read is positive and Payment otherwise.
                            pResAllocDetails.PaymentAllocations.Add(new DebtorTrans
                            {
                                mTransactionID = DB.SQLGetId(DR, 0).Result,
                                mDate = SqlDateTime.MinValue.Value,
                                mDescription = DB.SQLGetString(DR, 3).Result,
                                mAmount = DB.SQLGetDecimal(DR, 2).Result,
                                mInvoiceID = DB.SQLGetId(DR, 1).Result,
                                mType = DB.SQLGetId(DR, 4).Result > 0 ? TransType.Expense : TransType.Payment
                            });
                        }
                    }

                    // In statement mode, the DebtorExpenses list built above is replaced by one
                    // from a query without the ExpenseTypeID column, so mExpenseTypeID keeps its
                    // default on these rows. The commission list is loaded only in this mode.
                    if (pResAllocDetails.IsStatement)
                    {
                        pResAllocDetails.DebtorExpenses = new List<DebtorTrans>();
                        SQLCommand = "SELECT " +
                            "SdTransactions.TransactionID," +
                            "SdTransactions.DateEffective," +
                            "SdTransactions.Comments," +
                            "SdTransactions.Amount," +
                            "SdTransactions.ReservationID," +
                            "SdTransactions.CreditNotePaid " +
                            "FROM SdTransactions WITH (NOLOCK) " +
                            "WHERE SdTransactions.ReservationID=" + pResID.ToString() + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") + " " +
                            " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL " +
                            " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + 
                            " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                            "ORDER BY DateEffective";

                        DB.CreateCommand(SQLCommand, null);
                        using (DbDataReader DR = DB.ExecuteReader(true).Result)
                        {
                            while (DR.Read())
                            {
                                pResAllocDetails.DebtorExpenses.Add(new DebtorTrans
                                {
                                    mTransactionID = DB.SQLGetId(DR, 0).Result,
                                    mDate = DR.GetDateTime(1),
                                    mDescription = DB.SQLGetString(DR, 2).Result,
                                    mAmount = DB.SQLGetDecimal(DR, 3).Result,
                                    mReservationID = DB.SQLGetId(DR, 4).Result,
                                    mCreditNotePaid = DR.GetBoolean(5),
                                    mType = TransType.Expense
                                });
                            }
                        }

                        pResAllocDetails.DebtorCommisionsPaid = new List<DebtorCommTrans>();
                        // Commission rows are active expense transactions of type Comm or CommVAT,
                        // or of type Levy only when CommissionPaid is true. As with the other
                        // lists, rows linked to an unallocated invoice line are left out, and the
                        // rows are ordered by TransactionID. The second column is the creation
                        // date of the transaction whose Comm_TransactionID points back at this
                        // one.
                        SQLCommand = "SELECT " +
                            "SdTransactions.DateEffective," +
                            "(SELECT DateCreated FROM SdTransactions WITH (NOLOCK) WHERE Comm_TransactionID=SdTransactions.TransactionID)," +
                            "SdTransactions.Comments," +
                            "SdTransactions.Amount," +
                            "SdTransactions.CommissionPaid " +
                            "FROM SdTransactions WITH (NOLOCK) " +
                            "WHERE SdTransactions.ReservationID = " + pResID.ToString() + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") + " " +
                            " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND (SdTransactions.ExpenseTypeID = " + ((int)ExpenseType.Comm).ToString() + " OR SdTransactions.ExpenseTypeID = " + ((int)ExpenseType.CommVAT).ToString() + " OR " +
                            "(SdTransactions.ExpenseTypeID = " + ((int)ExpenseType.Levy).ToString() + " AND CommissionPaid=" + DatabaseHandler.SQLBoolean(true) + ")) " +
                            " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                            " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                            "ORDER BY SdTransactions.TransactionID";

                        DB.CreateCommand(SQLCommand, null);
                        using (DbDataReader DR = DB.ExecuteReader(true).Result)
                        {
                            while (DR.Read())
                            {
                                // When no transaction points back, the paid date falls back to
                                // today's date with the time stripped.
                                DebtorCommTrans DT = new DebtorCommTrans
                                {
                                    mDate = DR.GetDateTime(0),
                                    mDatePaid = (DR.IsDBNull(1) ? Methods.GetCurrentDate().Date : DR.GetDateTime(1)),
                                    mDescription = DB.SQLGetString(DR, 2).Result,
                                    mAmount = DB.SQLGetDecimal(DR, 3).Result,
                                    mIsPaid = DR.GetBoolean(4)
                                };
                                // Each list is assigned before its query runs. If a later query
                                // fails, lists that were already filled stay on pResAllocDetails.
                                pResAllocDetails.DebtorCommisionsPaid.Add(DT);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, including a failed .Result wait, is rethrown with this generic
                // message and the original kept as the inner exception.
                throw new Exception("Could not load details", ex);
            }
        }

        /// <summary>
        /// Appends one InvoiceDetailsStruct for each non-cancelled invoice that matches the
        /// optional filters. The list is never created or cleared here, so the caller must pass one
        /// that is already initialised. A pResID of zero or below skips the reservation filter, and
        /// a pID of zero or below skips the debtor filter. With both at zero, every non-cancelled
        /// invoice is added.
        /// </summary>
        public static void LoadInvoiceDetailsForGuestOrAcc(int pResID, int pID, bool pIsAccount, ref List<InvoiceDetailsStruct> pInvDetailsList, bool pOnlyAllocated, bool pGroup)
        {
            try
            {
                string SQLCommand;
                // The column order is InvoiceID, Payments, Expenses, Total, Charges, which differs
                // from the first method's. pOnlyAllocated limits Payments and Expenses to
                // allocated links, while Total always counts only unallocated links. Expenses also
                // leaves out transactions that carry a WriteOff_InvoiceID. pGroup matches the
                // reservation's Group_ReservationID instead of the invoice's own ReservationID,
                // and pIsAccount chooses AccountID or ContactID.
                SQLCommand = "SELECT " +
                        "SdInvoices.InvoiceID,IsNULL((SELECT SUM(i.Amount)" +
                            " FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                            " WHERE i.IsCancelled=" + "  0" + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NOT NULL" + (pOnlyAllocated ? " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) : "") + " " +
                                "), 0) AS Payments," +
                        "ISNULL((SELECT SUM(i.Amount) " +
                            "FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.ExpenseTypeID IS NOT NULL" + (pOnlyAllocated ? " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) : "") + " " +
                            "AND t.WriteOff_InvoiceID IS NULL), 0) AS Expenses," +
                        "IsNULL((SELECT SUM(i.Amount) " +
                            "FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID), 0) AS Total, " +
                        "ISNULL((SELECT SUM(i.Amount) " +
                            "FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                            "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL), 0) AS Charges " +
                        "FROM SdInvoices WITH (NOLOCK) " +
                        " FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID " +
                        "WHERE SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + (pResID > 0 ? ((pGroup) ? " AND SdReservations.Group_ReservationID=" + pResID.ToString() : " AND SdInvoices.ReservationID=" + pResID.ToString()) : "") + (pID > 0 ? (pIsAccount ? " AND SdInvoices.AccountID = " + pID.ToString() : " AND SdInvoices.ContactID = " + pID.ToString()) : "") +
                            " ORDER BY SdInvoices.IssueDate";

                // The SQL is fully built before the connection opens, and the handler is disposed
                // once the reader is drained.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLCommand, null);
                    using (DbDataReader DR = DB.ExecuteReader(true).Result)
                    {
                        while (DR.Read())
                        {
                            pInvDetailsList.Add(new InvoiceDetailsStruct
                            {
                                InvoiceID = DB.SQLGetId(DR, 0).Result,
                                Payments = DB.SQLGetDecimal(DR, 1).Result,
                                Expenses = DB.SQLGetDecimal(DR, 2).Result,
                                Total = DB.SQLGetDecimal(DR, 3).Result,
                                Charges = DB.SQLGetDecimal(DR, 4).Result
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load invoices for guest or account", ex);
            }
        }

        public static async Task<DataTable> GetVerificationTransactionsDataTable(bool pDoCount, TransactionsVerifyStruct pTransVerify)
        {
            DataTable verificationTransTable = new DataTable();
            StringBuilder SQLCommand = new StringBuilder();
            try
            {
                // The helper's third argument is true when either the start date or the end date
                // is unset, meaning its Date equals DateTime.MinValue.
                if (pTransVerify.pVerifyZeroValueAccom)
                {
                    //******************************************************************************
                    // Add zero value accommodation transactions to verification...
                    //******************************************************************************
                    SQLCommand.Append(getVerificationTransStatusSQLString(false, pDoCount, (pTransVerify.pStartDate.Date == DateTime.MinValue || pTransVerify.pEndDate.Date == DateTime.MinValue)));
                }
                else
                {
                    // In count mode the result is a single cell. The ORDER BY below is skipped
                    // because T.AccountID is not valid next to a bare aggregate.
                    if (pDoCount)
                        SQLCommand.Append("SELECT COUNT(T.ReservationID)");                 // Just get the TransIDs for a count...
                    else
                    {
                        // Output columns are the reservation, the account name (or 'Guest' when
                        // the transaction has no account), the payment type name or expense type
                        // name, and the amount.
                        SQLCommand.Append("SELECT T.ReservationID");
                        SQLCommand.Append(",ISNULL((SELECT A.Name FROM SdAccounts A WITH (NOLOCK) WHERE A.AccountID = T.AccountID),'Guest')");
                        SQLCommand.Append(",CASE WHEN T.PaymentTypeID IS NOT NULL THEN (SELECT P.Name FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID) ELSE (SELECT E.Name FROM SdlExpenseTypes E WHERE E.ExpenseTypeID = T.ExpenseTypeID) END");
                        SQLCommand.Append(",T.Amount");
                    }
                    SQLCommand.Append(" FROM SdTransactions T WITH (NOLOCK)");
                    SQLCommand.Append(" WHERE T.Cancel_TransactionID IS NULL AND T.ReservationID IS NOT NULL");					// Trans must be active...
                    // The reservation must be active and must have departed before the current
                    // date. For an inactive or missing reservation the subquery gives NULL, the
                    // comparison is not true, and the transaction is left out.
                    SQLCommand.Append(" AND (SELECT R.DateDepart FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationID = T.ReservationID) < @CurrentDate");
                    // When neither flag is set, no type filter is added, so transactions of any
                    // type qualify. For example, pPayments true and pExpenses false gives payments
                    // only.
                    if ((pTransVerify.pPayments) && (pTransVerify.pExpenses))
                        SQLCommand.Append(" AND ((T.PaymentTypeID IS NOT NULL) OR (T.ExpenseTypeID IS NOT NULL))");		// Trans is a PAYMENT or is an EXPENSE...
                    else if (pTransVerify.pPayments)
                        SQLCommand.Append(" AND T.PaymentTypeID IS NOT NULL");		// Trans is a PAYMENT ONLY...
                    else if (pTransVerify.pExpenses)
                        SQLCommand.Append(" AND T.ExpenseTypeID IS NOT NULL");		// Trans is an EXPENSE ONLY...
                    // Unlike the first method, any non-cancelled invoice link excludes the
                    // transaction, whether or not it is allocated.
                    SQLCommand.Append(" AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")"); // NOT already invoiced...
                    // @DateArrival carries pStartDate. It becomes an upper bound on the effective
                    // date only when a start date is given.
                    if (pTransVerify.pStartDate.Date != DateTime.MinValue)
                        SQLCommand.Append(" AND T.DateEffective <= @DateArrival");
                    if (!pDoCount)
                        SQLCommand.Append(" ORDER BY T.AccountID,T.ReservationID");
                }

                // Both date parameters are bound even when the SQL text does not use @DateArrival.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLCommand.ToString(), null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    // DateTime.MinValue lies below the SQL Server datetime range, so an unset
                    // start date is sent as SqlDateTime.MinValue.
                    DB.AddParameter("@DateArrival", DbType.DateTime, (pTransVerify.pStartDate.Date == DateTime.MinValue) ? SqlDateTime.MinValue.Value : pTransVerify.pStartDate.Date, ParameterDirection.Input);
                    //******************************************************************************
                    // Add zero value accommodation transactions to verification...
                    //******************************************************************************
                    if (pTransVerify.pVerifyZeroValueAccom)
                        DB.AddParameter("@DateDepart", DbType.DateTime, (pTransVerify.pEndDate.Date == DateTime.MinValue) ? SqlDateTime.MinValue.Value : pTransVerify.pEndDate.Date, ParameterDirection.Input);

                    DataSet dataSet = new DataSet();
                    // The adapter is obtained asynchronously. Fill then runs the prepared command
                    // synchronously and adds the result as a table in dataSet.
                    using (DbDataAdapter DA = await DB.CreateAdapter())
                    {
                        DA.Fill(dataSet);
                    }

                    // Only the first table is used. Otherwise the empty table created at the start
                    // is returned.
                    if (dataSet != null)
                        if (dataSet.Tables != null)
                            if (dataSet.Tables.Count > 0)
                                verificationTransTable = dataSet.Tables[0];
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, so the real SQL or
                // connection error can still be found.
                throw new Exception("BelraBex.SdhDebtors : Error getting Verification Transactions DataSet...", ex);
            }
            return verificationTransTable;
        }
        #endregion
    }
}
