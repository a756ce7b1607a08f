/*
 * Builds a debtor ageing analysis by joining three to seven SELECT statements into one SQL batch,
 * running it with one shared @Date parameter, and folding every result set into one entry per
 * debtor. Each row carries an amount and a date, and the date picks one of five buckets counted
 * back from the end of the report day. Rows for the same account, or for the same reservation and
 * contact when there is no account, are added into the first entry seen for that debtor.
 * getAccountTypeFilter supplies the optional account-type clause, whose parameter is bound only
 * when a type is given, and readDebtorName picks each row's display name. LoadDebtorUnInvoiced
 * runs two loaders side by side and adds their entries to a running total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// This Handler class is used to respond to Debtor events in the SuperDebtor Solution
    /// </summary>
    public partial class SdhDebtor
    {
        /// <summary>
        /// This method is called to retrieve the debtor's balance ageing Analysis
        /// </summary>
        /// <param name="pIncludeGuests">Whether to include guests or just Accounts</param>
        /// <param name="pDate">The date to Retrieve the balances for</param>
        /// <param name="pIncludeUnallocatedExpenses">Whether to include not yet allocated expenses in the balance</param>
        /// <param name="pExcludeDeposits">Whether to exclude deposits or not</param>
        /// <param name="pIncludeRetainCredit">Whether to include retained credits / deposits in the balance</param>
        /// <param name="pIncludeUnInvoicedTrans">Whether to ignore transactions which are not invoiced</param>
        /// <param name="pAccountType">Only include Debtors with this account type</param>
        /// <returns>Returns a list of the debtors, their balances and various balance details</returns>
        public static async Task<List<DebtorAgeing>> GetDebtorAgeingAnalysis(bool pIncludeGuests, DateTime pDate, bool pIncludeUnallocatedExpenses, bool pExcludeDeposits, bool pIncludeRetainCredit, bool pIncludeUnInvoicedTrans = false, AccountTypeConsts? pAccountType = null)
        {
            var sql = "";
            var debtors = new List<DebtorAgeing>();
            // Keys are "A" plus the account ID, or "G" plus reservation and contact IDs. The value
            // is the entry's position in debtors, so merging a row is a dictionary lookup rather
            // than a scan of the list.
            var debtorIndex = new Dictionary<string, int>(); // Maps debtor identifier to index in list
            // Account and contact tables are looked up by name in the shared cache and pasted into
            // the SQL text. The other tables are named directly.
            string tblAccount = SdlCache.GetSharedTableName("SdAccounts");
            string tblContact = SdlCache.GetSharedTableName("SdContacts");
            // Two versions of the same filter are needed: one against the invoice alias used in
            // the invoiced batch, and one against SdTransactions used in every other batch. Both
            // are empty strings when pAccountType is null.
            string cAccountType = getAccountTypeFilter(pAccountType, "i.AccountID", tblAccount);
            string cAccountTypeTrans = getAccountTypeFilter(pAccountType, "SdTransactions.AccountID", tblAccount);
            // This is a correlated FROM/WHERE tail tied to the outer SdTransactions row. It
            // matches the transaction's non-cancelled invoice links that are either unallocated
            // and tied to a non-cancelled invoice issued by @Date, or allocated and created by
            // @Date. Because of the LEFT JOIN, an unallocated link whose invoice is cancelled or
            // issued later leaves i.InvoiceID null and does not match.
            string cUninvoiced = " FROM SxInvoiceTransaction x WITH (NOLOCK) LEFT JOIN SdInvoices i WITH (NOLOCK) ON i.InvoiceID=x.InvoiceID AND i.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                                 " AND i.IssueDate<=@Date WHERE x.TransactionID=SdTransactions.TransactionID AND x.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + 
                                 " AND ((x.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND i.InvoiceID IS NOT NULL) OR (x.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND x.DateCreated<=@Date))";
            // Appended to a WHERE clause, this is true only when the transaction has no link
            // matched by cUninvoiced.
            string cTransNotInv = " AND NOT EXISTS (SELECT 1" + cUninvoiced + ")";
            // "SELECT TOP 1 1 ... IS NULL" is true exactly when no matching link row exists. That
            // is the same test as cTransNotInv, written in another form.
            string cTransInvoiced = " AND (SELECT TOP 1 1" + cUninvoiced + ") IS NULL";

            // Any failure while building or reading, including database errors, is rethrown as
            // "Could not load ageing" with the original exception as the inner one.
            try
            {
                // Moves the cut-off to the last second of the given day. For example, a date at
                // midnight becomes 23:59:59 on that day, so rows stamped any time that day still
                // pass every "<=@Date" test.
                pDate = pDate.Date.AddDays(1).AddSeconds(-1);
                // CancelTransactionID added to bypass credit transactions that is a cancelling transactions
                // These transactions true the balance in this debtors ageing analysis
                // Invoiced invoices
                sql = "select p.AccountID,p.ReservationID,p.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),SUM(p.Amount),p.IssueDate,A.Comment AS Comments,Res.IsActive FROM " +
                      "(SELECT i.InvoiceID, i.AccountID, i.ReservationID, i.ContactID, i.IssueDate, SUM(x.Amount) AS Amount FROM SxInvoiceTransaction AS x WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON x.TransactionID=t.TransactionID INNER JOIN SdInvoices AS i WITH (NOLOCK) ON i.InvoiceID=x.InvoiceID " +
                      "WHERE x.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL " +
                      " AND (x.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " or (x.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND ((t.PaymentTypeID IS NOT NULL AND t.BankDate<=@Date) OR (t.ExpenseTypeID IS NOT NULL AND t.DateEffective<=@Date)) and x.DateCreated<=@Date)) " +
                      "AND ((t.PaymentTypeID IS NOT NULL) OR ((t.PaymentTypeID IS NULL) AND (t.DateEffective<=@Date))) " +
                      "AND i.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND i.IssueDate<=@Date";
                // The inner query above totals each invoice's non-cancelled links to transactions
                // that cancel nothing. Unallocated links always count. Allocated links count only
                // when the payment's bank date, or the expense's effective date, and the link's
                // creation date are all by @Date. With pExcludeDeposits, payments must also have
                // effective and bank dates by @Date.
                if (pExcludeDeposits)
                {
                    sql += " AND (t.PaymentTypeID IS NULL OR (t.PaymentTypeID IS NOT NULL AND t.DateEffective<=@Date AND t.BankDate<=@Date))";
                }
                // With guests included, invoices that have only a reservation also count.
                // Otherwise an account is required.
                if (pIncludeGuests)
                {
                    sql += " AND ((i.AccountID IS NOT NULL) OR (i.ReservationID IS NOT NULL))";
                }
                else
                {
                    sql += " AND i.AccountID IS NOT NULL";
                }
                // The type filter tests i.AccountID with IN. A guest invoice with a null AccountID
                // never satisfies IN, so a type filter also removes reservation-only invoices.
                sql += cAccountType;
                // Groups first per invoice, then per debtor and issue date, and drops zero totals.
                // Each row's date is therefore the invoice issue date used for ageing. The next
                // SELECT is added after a space, so the batch returns one result set per
                // statement, in the order they are appended.
                sql += " GROUP BY i.InvoiceID, i.AccountID, i.ReservationID, i.ContactID, i.IssueDate" +
                       ") p LEFT JOIN " + tblAccount + " A WITH (NOLOCK) ON A.AccountID = p.AccountID LEFT JOIN " + tblContact + " C WITH (NOLOCK) ON C.ContactID = p.ContactID LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = p.ReservationID " +
                       "GROUP BY p.AccountID,p.ReservationID, p.ContactID, p.IssueDate, A.Name, A.Comment, C.Firstname, C.Lastname, Res.IsActive HAVING SUM(p.Amount) <> 0 ORDER BY p.AccountID,p.ReservationID,p.ContactID";
                // Completed payments
                sql += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount),SdTransactions.BankDate,A.Comment AS Comments,Res.IsActive " +
                       "FROM SdTransactions AS SdTransactions WITH (NOLOCK) LEFT JOIN " + tblAccount + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                       "LEFT JOIN " + tblContact + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                       "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                       "WHERE SdTransactions.Cancel_TransactionID IS NULL";
                // This second result set is completed payments, aged by bank date. With
                // pExcludeDeposits, payments effective after @Date are left out.
                if (pExcludeDeposits)
                {
                    sql += " AND SdTransactions.DateEffective<=@Date";
                }
                // The same guest rule as the invoiced batch, here applied to the transaction's own
                // account and reservation columns.
                if (pIncludeGuests)
                {
                    sql += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                }
                else
                {
                    sql += " AND SdTransactions.AccountID IS NOT NULL";
                }
                sql += cAccountTypeTrans;
                // Keeps payments created by @Date that have no qualifying invoice link. A payment
                // already counted through an invoice is not counted twice. PaymentTypeID 31 is
                // excluded here and read only by the retained-credit batch.
                sql += " AND SdTransactions.DateCreated<=@Date AND SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID<>" + "31" + cTransInvoiced;
                // Grouping includes BankDate, so one debtor can return several rows, one per bank
                // date. Each row lands in its own ageing bucket.
                sql += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.BankDate,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                       " HAVING SUM(SdTransactions.Amount) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";

                // Unallocated Expenses
                if (pIncludeUnallocatedExpenses)
                {
                    // Expense transactions not yet on any qualifying invoice, aged by effective
                    // date. This batch is sent only when pIncludeUnallocatedExpenses is set.
                    sql += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount),SdTransactions.DateEffective,A.Comment AS Comments,Res.IsActive " +
                           "FROM SdTransactions AS SdTransactions WITH (NOLOCK) LEFT JOIN " + tblAccount + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                           "LEFT JOIN " + tblContact + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                           "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                           "WHERE SdTransactions.Cancel_TransactionID IS NULL";
                    // Guest rule for unallocated expenses, matching the other transaction batches.
                    if (pIncludeGuests)
                    {
                        sql += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                    }
                    else
                    {
                        sql += " AND SdTransactions.AccountID IS NOT NULL";
                    }
                    sql += cAccountTypeTrans;
                    // Expenses must be effective by @Date and, through cTransInvoiced, have no
                    // qualifying invoice link.
                    sql += " AND SdTransactions.DateEffective<=@Date AND SdTransactions.ExpenseTypeID IS NOT NULL" + cTransInvoiced;
                    sql += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.DateEffective,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                           " HAVING SUM(SdTransactions.Amount) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";
                }

                // Allocated Deposits
                sql += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount) - " +
                       "(select SUM(SxInvoiceTransaction.amount) from SxInvoiceTransaction where SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID and SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date),SdTransactions.BankDate,A.Comment AS Comments,Res.IsActive " +
                       "FROM SdTransactions AS SdTransactions WITH (NOLOCK) LEFT JOIN " + tblAccount + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                       "LEFT JOIN " + tblContact + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                       "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                       "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID is not null and SdTransactions.DateCreated<=@Date AND SdTransactions.PaymentTypeID<>" + "31";
                // The allocated-deposits batch above reports what is left of each payment after
                // subtracting its allocated links created by @Date. For example, a payment of 1000
                // with 600 allocated yields 400. If no allocated link is created by @Date, the
                // subquery SUM is NULL, and the HAVING test on the NULL difference drops the row.
                if (pExcludeDeposits)
                {
                    sql += " AND SdTransactions.DateEffective<=@Date";
                }
                // Guest rule for allocated deposits.
                if (pIncludeGuests)
                {
                    sql += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                }
                else
                {
                    sql += " AND SdTransactions.AccountID IS NOT NULL";
                }
                sql += cAccountTypeTrans;
                // Only transactions with at least one non-cancelled allocated link are candidates.
                // The link's creation date is not tested here, only in the subtraction.
                sql += " AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")";
                // TransactionID is in the GROUP BY so the correlated subtraction applies to one
                // transaction at a time. The HAVING clause repeats the whole expression because
                // SQL cannot refer to the unnamed select column.
                sql += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.BankDate,SdTransactions.TransactionID,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive" +
                       " HAVING (sum(SdTransactions.Amount) - (select SUM(amount) from SxInvoiceTransaction where SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID and SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";

                // Allocated Expenses
                if (pIncludeUnallocatedExpenses)
                {
                    // The allocated-expenses batch is also sent only when
                    // pIncludeUnallocatedExpenses is set. It uses the same remainder arithmetic as
                    // allocated deposits but dates rows by effective date, and pExcludeDeposits
                    // has no effect on it.
                    sql += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount) - " +
                           "(select SUM(SxInvoiceTransaction.amount) from SxInvoiceTransaction where SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID and SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date),SdTransactions.DateEffective,A.Comment AS Comments,Res.IsActive " +
                           "FROM SdTransactions AS SdTransactions WITH (NOLOCK) LEFT JOIN " + tblAccount + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                           "LEFT JOIN " + tblContact + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                           "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                           "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID is not null and SdTransactions.DateEffective<=@Date";
                    // Guest rule for allocated expenses.
                    if (pIncludeGuests)
                    {
                        sql += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                    }
                    else
                    {
                        sql += " AND SdTransactions.AccountID IS NOT NULL";
                    }
                    // The account-type filter uses the SdTransactions column, like every batch
                    // after the invoiced one.
                    sql += cAccountTypeTrans;
                    // The same candidate restriction as allocated deposits: the transaction must
                    // have a non-cancelled allocated link.
                    sql += " AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")";
                    // TransactionID is grouped here for the same per-transaction subtraction. Rows
                    // with no remainder, or with a NULL remainder, are dropped.
                    sql += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.DateEffective,SdTransactions.TransactionID,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive" +
                           " HAVING (sum(SdTransactions.Amount) - (select SUM(amount) from SxInvoiceTransaction where SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID and SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";
                }

                // Retained Credit 
                if (pIncludeRetainCredit)
                {
                    // Retained-credit rows are the PaymentTypeID 31 transactions excluded from the
                    // payment batches. They are aged by creation date, not bank or effective date.
                    sql += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount),SdTransactions.DateCreated,A.Comment AS Comments,Res.IsActive " +
                           "FROM SdTransactions AS SdTransactions WITH (NOLOCK) LEFT JOIN " + tblAccount + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                           "LEFT JOIN " + tblContact + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                           "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                           "WHERE SdTransactions.Cancel_TransactionID IS NULL";
                    // Guest rule for retained credit.
                    if (pIncludeGuests)
                    {
                        sql += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                    }
                    else
                    {
                        sql += " AND SdTransactions.AccountID IS NOT NULL";
                    }
                    sql += cAccountTypeTrans;
                    // Like completed payments, only rows created by @Date with no qualifying
                    // invoice link are counted.
                    sql += " AND SdTransactions.DateCreated<=@Date AND SdTransactions.PaymentTypeID=" + "31" + cTransInvoiced;
                    // Grouped by DateCreated, so each creation date gives its own row and bucket.
                    sql += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.DateCreated,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                           " HAVING SUM(SdTransactions.Amount) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";
                }
                // This code can be used to produce only debtors which have unInvoiced transactions 
                if (pIncludeUnInvoicedTrans)
                {
                    // Product and levy charges with no qualifying invoice link, aged by effective
                    // date. This batch runs only when pIncludeUnInvoicedTrans is set, which is
                    // false unless the caller passes it.
                    sql += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount),SdTransactions.DateEffective,A.Comment AS Comments,Res.IsActive " +
                           "FROM SdTransactions AS SdTransactions WITH (NOLOCK) LEFT JOIN " + tblAccount + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                           "LEFT JOIN " + tblContact + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                           "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                           "WHERE SdTransactions.Cancel_TransactionID IS NULL";
                    // Guest rule for uninvoiced charges.
                    if (pIncludeGuests)
                    {
                        sql += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                    }
                    else
                    {
                        sql += " AND SdTransactions.AccountID IS NOT NULL";
                    }
                    sql += cAccountTypeTrans;
                    // Uses cTransNotInv. As noted above, it applies the same no-link test as
                    // cTransInvoiced.
                    sql += " AND SdTransactions.DateEffective<=@Date AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL)" + cTransNotInv;
                    // Zero totals per debtor and effective date are dropped, like the other
                    // batches.
                    sql += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.DateEffective,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                           " HAVING SUM(SdTransactions.Amount) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";
                }

                // The whole multi-statement batch goes out as one command, and every statement
                // reads the same @Date value.
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    // pDate is already moved to the end of the day, so this value is the cut-off
                    // for every statement.
                    DB.AddParameter("@Date", DbType.DateTime, pDate);
                    // @AccountTypeID is bound only when a type is given. That is exactly when
                    // getAccountTypeFilter adds text that refers to it.
                    if (pAccountType.HasValue)
                    {
                        DB.AddParameter("@AccountTypeID", DbType.Int32, (int)pAccountType);
                    }
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // These working variables are shared by both read loops and reset for
                        // every row.
                        DebtorAgeing debtor;
                        decimal amount;
                        DateTime invDate;
                        string debtorKey; // Used to detect if we already have this debtor in the list
                        // Reads the first result set, the invoiced batch. The remaining sets are
                        // read by the NextResultAsync loop below. Both loops rely on every SELECT
                        // listing its nine columns in the same order.
                        while (await SQLdta.ReadAsync())
                        {
                            // Each row starts as a fresh entry. The entry is kept only if its key
                            // is new; otherwise only its amounts are merged.
                            debtor = new DebtorAgeing
                            {
                                AccountID = await DB.SQLGetId(SQLdta, 0),
                                ReservationID = await DB.SQLGetId(SQLdta, 1),
                                ContactID = await DB.SQLGetId(SQLdta, 2),
                                DebtorName = await readDebtorName(SQLdta, 3, 4)
                            };
                            // A null amount counts as zero. A null date becomes DateTime.MinValue,
                            // which always falls into the oldest bucket.
                            amount = !await SQLdta.IsDBNullAsync(5) ? SQLdta.GetDecimal(5) : decimal.Zero;
                            invDate = !await SQLdta.IsDBNullAsync(6) ? SQLdta.GetDateTime(6) : DateTime.MinValue;
                            // Column 7 is the account comment. Guest rows have no account, so the
                            // comment comes from a null column.
                            debtor.Comments = await DB.SQLGetString(SQLdta, 7);
                            // Check if reservation was checked out or cancelled
                            if (debtor.DebtorName != null && !debtor.DebtorName.Contains("(Cancelled)"))
                            {
                                // Column 8 is the reservation's IsActive flag. A non-null false
                                // marks the name "(Cancelled)". Account rows with no reservation
                                // have a null flag and are left as they are. The Contains test
                                // above keeps the suffix from being added twice.
                                if (!await SQLdta.IsDBNullAsync(8) && !SQLdta.GetBoolean(8)) debtor.DebtorName = debtor.DebtorName + " (Cancelled)";
                            }
                            // Balance always receives the full amount, whichever bucket the date
                            // falls in.
                            debtor.Balance = debtor.Balance + amount;
                            // Buckets are checked from oldest to newest, so the first boundary the
                            // date meets wins. For example, a date 70 days before the cut-off is
                            // later than AddMonths(-3) but not later than AddMonths(-2), so it
                            // goes to Days60. Boundaries use calendar months, not fixed day
                            // counts.
                            if (invDate <= pDate.AddMonths(-4))
                            {
                                debtor.Days120 = debtor.Days120 + amount;
                            }
                            else if (invDate <= pDate.AddMonths(-3))
                            {
                                debtor.Days90 = debtor.Days90 + amount;
                            }
                            else if (invDate <= pDate.AddMonths(-2))
                            {
                                debtor.Days60 = debtor.Days60 + amount;
                            }
                            else if (invDate <= pDate.AddMonths(-1))
                            {
                                debtor.Days30 = debtor.Days30 + amount;
                            }
                            else
                            {
                                debtor.Current = debtor.Current + amount;
                            }

                            // A zero or negative account ID is treated as no account. The key is
                            // then built from reservation and contact. For example, reservation 5
                            // and contact 9 give "G5_9", while account 12 gives "A12".
                            if (debtor.AccountID <= 0)
                                debtorKey = "G" + debtor.ReservationID + "_" + debtor.ContactID;
                            else
                                debtorKey = "A" + debtor.AccountID;

                            int debtorIndexNr;
                            // When the key is already present, the row's amounts are added to the
                            // earlier entry. That entry's name and comments stay as they were
                            // first read.
                            if (debtorIndex.TryGetValue(debtorKey, out debtorIndexNr))
                            {
                                // Found
                                DebtorAgeing exDeb = debtors[debtorIndexNr];
                                exDeb.Balance = exDeb.Balance + debtor.Balance;
                                exDeb.Days120 = exDeb.Days120 + debtor.Days120;
                                exDeb.Days90 = exDeb.Days90 + debtor.Days90;
                                exDeb.Days60 = exDeb.Days60 + debtor.Days60;
                                exDeb.Days30 = exDeb.Days30 + debtor.Days30;
                                exDeb.Current = exDeb.Current + debtor.Current;
                                // If DebtorAgeing is a value type, the list indexer returns a
                                // copy, and this assignment is what stores the sums back. Without
                                // it, the changes would be lost.
                                debtors[debtorIndexNr] = exDeb; // Write back modified struct
                            }
                            else
                            {
                                // Record in index and push to results
                                debtorIndex[debtorKey] = debtors.Count;
                                // The index is recorded before Add, so it equals the new entry's
                                // position in the list.
                                debtors.Add(debtor);
                            }
                        }
                        // Moves through the rest of the batch's result sets in the order the
                        // SELECTs were appended. The mapping, bucketing and merging must stay
                        // identical to the first loop, so any change to columns or buckets has to
                        // be made in both.
                        while (await SQLdta.NextResultAsync()) // Get the next debtors
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                debtor = new DebtorAgeing
                                {
                                    AccountID = await DB.SQLGetId(SQLdta, 0),
                                    ReservationID = await DB.SQLGetId(SQLdta, 1),
                                    ContactID = await DB.SQLGetId(SQLdta, 2),
                                    DebtorName = await readDebtorName(SQLdta, 3, 4)
                                };
                                // Same null handling as the first loop: a missing amount is zero
                                // and a missing date is aged as oldest.
                                amount = !await SQLdta.IsDBNullAsync(5) ? SQLdta.GetDecimal(5) : decimal.Zero;
                                invDate = !await SQLdta.IsDBNullAsync(6) ? SQLdta.GetDateTime(6) : DateTime.MinValue;
                                debtor.Comments = await DB.SQLGetString(SQLdta, 7);
                                // Check if reservation was checked out or cancelled
                                if (debtor.DebtorName != null && !debtor.DebtorName.Contains("(Cancelled)"))
                                {
                                    // Same "(Cancelled)" rule: reservations with IsActive false
                                    // are flagged, and names already holding the suffix are not
                                    // changed.
                                    if (!await SQLdta.IsDBNullAsync(8) && !SQLdta.GetBoolean(8)) debtor.DebtorName = debtor.DebtorName + " (Cancelled)";
                                }
                                debtor.Balance = debtor.Balance + amount;
                                // Same calendar-month buckets measured back from the end-of-day
                                // cut-off.
                                if (invDate <= pDate.AddMonths(-4))
                                {
                                    debtor.Days120 = debtor.Days120 + amount;
                                }
                                else if (invDate <= pDate.AddMonths(-3))
                                {
                                    debtor.Days90 = debtor.Days90 + amount;
                                }
                                else if (invDate <= pDate.AddMonths(-2))
                                {
                                    debtor.Days60 = debtor.Days60 + amount;
                                }
                                else if (invDate <= pDate.AddMonths(-1))
                                {
                                    debtor.Days30 = debtor.Days30 + amount;
                                }
                                else
                                {
                                    debtor.Current = debtor.Current + amount;
                                }

                                // Same key rule, so a payment row merges into the debtor created
                                // from an invoice row in an earlier result set.
                                if (debtor.AccountID <= 0)
                                    debtorKey = "G" + debtor.ReservationID + "_" + debtor.ContactID;
                                else
                                    debtorKey = "A" + debtor.AccountID;

                                int debtorIndexNr;
                                // Adds to the existing entry when the key was seen in any earlier
                                // result set or row.
                                if (debtorIndex.TryGetValue(debtorKey, out debtorIndexNr))
                                {
                                    // Found
                                    DebtorAgeing exDeb = debtors[debtorIndexNr];
                                    exDeb.Balance = exDeb.Balance + debtor.Balance;
                                    exDeb.Days120 = exDeb.Days120 + debtor.Days120;
                                    exDeb.Days90 = exDeb.Days90 + debtor.Days90;
                                    exDeb.Days60 = exDeb.Days60 + debtor.Days60;
                                    exDeb.Days30 = exDeb.Days30 + debtor.Days30;
                                    exDeb.Current = exDeb.Current + debtor.Current;
                                    // The copy is stored back into the list so the merged totals
                                    // are kept.
                                    debtors[debtorIndexNr] = exDeb; // Write back modified struct
                                }
                                else
                                {
                                    // Record in index and push to results
                                    debtorIndex[debtorKey] = debtors.Count;
                                    // A debtor first seen in a later result set is appended here
                                    // with its name and comments from this row.
                                    debtors.Add(debtor);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception. No partial list is
                // returned once reading has failed.
                throw new Exception("Could not load ageing", ex);
            }
            // Remove unnecessary debtors (eg. allocated charges/credits cancelling out)
            return debtors.Where((D) => (D.Balance != decimal.Zero)).ToList();
        }

        private static string getAccountTypeFilter(AccountTypeConsts? pAccountType, string pAccountIDColumn, string pAccountsTable)
        {
            if (!pAccountType.HasValue) return "";

            return " AND " + pAccountIDColumn + " IN (SELECT AccountID FROM " + pAccountsTable + " WITH (NOLOCK) WHERE AccountTypeID=@AccountTypeID)";
        }

        /// <summary>
        /// Prefers the account name column, then the contact name column, and falls back to
        /// "Unspecified". A null, empty or whitespace-only value is skipped. Since the contact
        /// column is built as first name, a space and last name, a contact with no names yields " "
        /// and falls through to "Unspecified".
        /// </summary>
        private static async Task<string> readDebtorName(DbDataReader pReader, int pAccountNameCol, int pContactNameCol)
        {
            if (!await pReader.IsDBNullAsync(pAccountNameCol))
            {
                var s = pReader.GetString(pAccountNameCol);
                if (!string.IsNullOrWhiteSpace(s)) return s;
            }
            if (!await pReader.IsDBNullAsync(pContactNameCol))
            {
                var s = pReader.GetString(pContactNameCol);
                if (!string.IsNullOrWhiteSpace(s)) return s;
            }
            return "Unspecified";
        }

        /// <summary>
        /// Starts the uninvoiced-charges and partially-invoiced loaders together, waits for both,
        /// then appends their entries to one list. Every entry's Balance is added to a running
        /// total that starts at pRunningTotal. For example, a starting total of 100 with entries of
        /// 20 and -5 gives 115. A failure in either loader surfaces from the WhenAll await.
        /// </summary>
        public static async Task<DebtorUninvoicedReservationsStruct> LoadDebtorUnInvoiced(int pAccountID, DateTime pStartDate, DateTime pEndDate, decimal pRunningTotal,bool pCustomChecked)
        {
            // The running total starts from the caller's value, so totals can carry across
            // repeated calls.
            var debtorReseres = new DebtorUninvoicedReservationsStruct
            {
                RunningTotal = pRunningTotal,
                DebtorReservations = new List<DebtorUninvoicedReservations>()
            };
            var uninvoicedTask = loadUnInvoicedCharges(pAccountID, pStartDate, pEndDate, pCustomChecked);
            var partialTask = loadPartiallyInvoiced(pAccountID, pStartDate, pEndDate, pCustomChecked);
            // Both tasks are complete after this line, so reading Result below does not block.
            await Task.WhenAll(uninvoicedTask, partialTask);
            // Uninvoiced entries are appended first, then partially invoiced ones. The list keeps
            // that order.
            foreach (var v in uninvoicedTask.Result)
            {
                debtorReseres.RunningTotal += v.Balance;
                debtorReseres.DebtorReservations.Add(v);
            }
            // Partially invoiced entries add to the same total after the uninvoiced ones.
            foreach (var d in partialTask.Result)
            {
                debtorReseres.RunningTotal += d.Balance;
                debtorReseres.DebtorReservations.Add(d);
            }
            return debtorReseres;
        }
    }
}
