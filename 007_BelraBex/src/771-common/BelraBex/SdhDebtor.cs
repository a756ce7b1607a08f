/*
 * Private helpers of the debtor class read outstanding-invoice rows, load a debtor's uninvoiced
 * charge transactions, and build the SQL text used for ageing balances. readOutstandingInvoice
 * maps one reader row to a DebtorOutstandingInvoice by column position. The two loaders each run
 * one query and append every row to the model through addTransToArray. The SQL builders return
 * query strings that the caller must execute with @Date1 and, for every bucket except Next7Days
 * and Next8Days, @Date2 bound. allocationsSumSQL also needs @AccountID and @ReservationID.
 * invoicesSQL, reservationsSQL, chargesSQL, paymentsSQL and expensesSQL all return the same eleven
 * columns in the same order, and allocationsSQL adds three more after them.
 */
#region Using Directives

using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Common;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;
#endregion

namespace BelraBex
{
    public partial class SdhDebtor
    {
        /// <summary>
        /// Reads columns 0 to 23 strictly by ordinal, so the caller's SELECT must list them in
        /// exactly this order. Columns 0 to 16 fill the DebtorInvoice and columns 17 to 23 fill the
        /// outer wrapper. Column 1 is read with GetDateTime and no null check, so a NULL there
        /// throws. Columns 7, 8 and 16 are null-checked first.
        /// </summary>
        private static async Task<DebtorOutstandingInvoice> readOutstandingInvoice(IDatabase pDB, DbDataReader pReader)
        {
            DebtorInvoice lInvoice = new DebtorInvoice();
            lInvoice.mInvoiceID = await pDB.SQLGetId(pReader, 0);
            lInvoice.mDate = pReader.GetDateTime(1);
            lInvoice.mDescription = await pDB.SQLGetString(pReader, 2);
            lInvoice.mCharges = await pDB.SQLGetDecimal(pReader, 3);
            lInvoice.mPayments = await pDB.SQLGetDecimal(pReader, 4);
            lInvoice.mExpenses = await pDB.SQLGetDecimal(pReader, 5);
            lInvoice.mTotal = await pDB.SQLGetDecimal(pReader, 6);
            // A NULL date becomes SqlDateTime.MinValue, which is 1753-01-01, the earliest SQL
            // Server datetime, rather than DateTime.MinValue. The same sentinel is used for the
            // departure date and the creation date.
            lInvoice.mArrivalDate = (await pReader.IsDBNullAsync(7)) == false ? pReader.GetDateTime(7) : SqlDateTime.MinValue.Value;
            lInvoice.mDateDeparture = (await pReader.IsDBNullAsync(8)) == false ? pReader.GetDateTime(8) : SqlDateTime.MinValue.Value;
            lInvoice.mGuestName = await pDB.SQLGetString(pReader, 9);
            lInvoice.mReservationID = await pDB.SQLGetId(pReader, 10);
            lInvoice.mPayResp = await pDB.SQLGetString(pReader, 11);
            lInvoice.mVoucher = await pDB.SQLGetString(pReader, 12);
            lInvoice.mESDPrinted = await pDB.SQLGetBoolean(pReader, 13);
            lInvoice.mESDRequireAuthenticationCode = await pDB.SQLGetBoolean(pReader, 14);
            lInvoice.mESDHasNoLineItems = await pDB.SQLGetBoolean(pReader, 15);
            lInvoice.mDateCreated = (await pReader.IsDBNullAsync(16)) == false ? pReader.GetDateTime(16) : SqlDateTime.MinValue.Value;

            // The filled DebtorInvoice is nested inside the result. The booked-by contact fields
            // are then read from the remaining columns of the same row.
            DebtorOutstandingInvoice Invoice = new DebtorOutstandingInvoice { Invoice = lInvoice };
            Invoice.AccountID = await pDB.SQLGetId(pReader, 17);
            Invoice.BookedByContactID = await pDB.SQLGetId(pReader, 18);
            // First and last name come from separate columns and are joined with one space, so
            // "Ann" and "Lee" become "Ann Lee".
            Invoice.BookedByName = (await pDB.SQLGetString(pReader, 19)) + " " + (await pDB.SQLGetString(pReader, 20));
            Invoice.BookedByTelNumberWork = await pDB.SQLGetString(pReader, 21);
            Invoice.BookedByFaxNumberWork = await pDB.SQLGetString(pReader, 22);
            Invoice.BookedByEmailAddress = await pDB.SQLGetString(pReader, 23);
            return Invoice;
        }

        /// <summary>
        /// Loads account-level charges that are still uninvoiced. Each row has no reservation, has
        /// not been cancelled, carries a product or a levy, and has no non-cancelled invoice link.
        /// Rows come back oldest DateEffective first and are appended to pModel in that order. Any
        /// failure is rethrown wrapped with the original as the inner exception.
        /// </summary>
        private static async Task<SdhDebtorModel> loadTransactions(SdhDebtorModel pModel)
        {
            try
            {
                string SQLSelect = "SELECT " +
                                        "SdTransactions.TransactionID," +
                                        "SdTransactions.DateEffective," +
                                        "SdTransactions.Comments," +
                                        "SdTransactions.Amount," +
                                        "SdTransactions.ReservationID," +
                                        "SdTransactions.Cancellation_TransactionID," +
                                        "SdTransactions.PosTabID " +
                                    "FROM SdTransactions WITH (NOLOCK) " +
                                    "WHERE SdTransactions.AccountID=@AccountID " +
                                        "AND SdTransactions.ReservationID IS NULL " +
                                        "AND SdTransactions.Cancel_TransactionID IS NULL " +
                                        "AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) " +
                                        "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") " +
                                        "ORDER BY DateEffective";

                // The reader is nested inside the handler's using block, so it is disposed before
                // the handler.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLSelect);
                    // Only the account ID is bound as a parameter; the boolean flag inside the NOT
                    // EXISTS is concatenated into the SQL text.
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            DebtorTrans Trans = new DebtorTrans();
                            Trans.mTransactionID = await DB.SQLGetId(SQLdta, 0);
                            // DateEffective is read without a null check, so a NULL value makes
                            // the whole load fail with the wrapped exception.
                            Trans.mDate = SQLdta.GetDateTime(1);
                            Trans.mDescription = await DB.SQLGetString(SQLdta, 2);
                            Trans.mAmount = await DB.SQLGetDecimal(SQLdta, 3);
                            Trans.mReservationID = await DB.SQLGetId(SQLdta, 4);
                            // Every transaction loaded here is tagged Normal whatever its amount
                            // or sign.
                            Trans.mType = TransType.Normal;
                            Trans.mCancellationID = await DB.SQLGetId(SQLdta, 5);
                            // PosTabID is selected only by this loader. The reservation variant
                            // leaves mPosTabID at its default.
                            Trans.mPosTabID = await DB.SQLGetId(SQLdta, 6);

                            // addTransToArray returns the model, and the loop keeps that return
                            // value for the next row.
                            pModel = addTransToArray(pModel, Trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load transactions", ex);
            }
            return pModel;
        }

        /// <summary>
        /// Same as loadTransactions but restricted to one reservation on the account: it matches
        /// ReservationID instead of requiring it to be NULL. PosTabID is not selected, and failures
        /// are wrapped with a different message.
        /// </summary>
        private static async Task<SdhDebtorModel> loadTransactionsAccOnRes(SdhDebtorModel pModel)
        {
            try
            {
                string SQLSelect = "SELECT " +
                                        "SdTransactions.TransactionID," +
                                        "SdTransactions.DateEffective," +
                                        "SdTransactions.Comments," +
                                        "SdTransactions.Amount," +
                                        "SdTransactions.ReservationID," +
                                        "SdTransactions.Cancellation_TransactionID " +
                                    "FROM SdTransactions WITH (NOLOCK) " +
                                    "WHERE SdTransactions.AccountID=@AccountID " +
                                        "AND SdTransactions.ReservationID=@ReservationID " +
                                        "AND SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) " +
                                        "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") " +
                                        "ORDER BY DateEffective";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLSelect);
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID);
                    // pModel.ReservationID is bound as Int32, just like the account ID.
                    DB.AddParameter("@ReservationID", System.Data.DbType.Int32, pModel.ReservationID);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            DebtorTrans Trans = new DebtorTrans();
                            Trans.mTransactionID = await DB.SQLGetId(SQLdta, 0);
                            Trans.mDate = SQLdta.GetDateTime(1);
                            Trans.mDescription = await DB.SQLGetString(SQLdta, 2);
                            Trans.mAmount = await DB.SQLGetDecimal(SQLdta, 3);
                            Trans.mReservationID = await DB.SQLGetId(SQLdta, 4);
                            Trans.mType = TransType.Normal;
                            Trans.mCancellationID = await DB.SQLGetId(SQLdta, 5);

                            pModel = addTransToArray(pModel, Trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load account transactions", ex);
            }
            return pModel;
        }

        private static string invoicesSQL(totAgeing pAgeing, int pAccountID)
        {
            string InnerQuery = "SELECT inv.AccountID,inv.ReservationID,inv.ContactID,ISNULL(SUM(CASE WHEN t.Cancel_TransactionID IS NULL THEN i.Amount ELSE NULL END), 0) AS Balance " +
                                  $"FROM SdInvoices inv WITH (NOLOCK) LEFT JOIN SxInvoiceTransaction i WITH (NOLOCK) ON i.InvoiceID=inv.InvoiceID AND i.IsCancelled={DatabaseHandler.SQLBoolean(false)} AND i.IsAllocated={DatabaseHandler.SQLBoolean(false)} LEFT JOIN SdTransactions t WITH (NOLOCK) ON t.TransactionID=i.TransactionID " +
                                  "WHERE inv.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND inv.IssueDate<=@Date1";

            // Only get the next days documents for 0-7days
            if (pAgeing != totAgeing.Next7Days && pAgeing != totAgeing.Next8Days)
                InnerQuery += " AND inv.IssueDate>@Date2";
            // A positive account ID is embedded as a literal integer and limits the query to that
            // account. Zero or a negative value keeps every invoice that has an account or a
            // reservation.
            if (pAccountID > 0)
                InnerQuery += " AND inv.AccountID IS NOT NULL AND inv.AccountID = " + pAccountID.ToString();
            else
                InnerQuery += " AND (inv.AccountID IS NOT NULL OR inv.ReservationID IS NOT NULL)";
            // The HAVING clause repeats the same expression as the Balance column, because a
            // SELECT alias cannot be referenced there.
            InnerQuery +=
                " GROUP BY inv.AccountID, inv.ReservationID, inv.ContactID " +
                "HAVING ISNULL(SUM(CASE WHEN t.Cancel_TransactionID IS NULL THEN i.Amount ELSE NULL END), 0) <> 0";

            // Names, group and remarks are joined after aggregation so each group is looked up
            // once. LEFT JOINs keep groups whose account, contact or reservation row is missing.
            // In that case the contact name column is a single space.
            string MainQuery = 
                "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID " +
                $"FROM ({InnerQuery}) AS Agg LEFT JOIN {SdlCache.GetSharedTableName("SdAccounts")} A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN {SdlCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) ON C.ContactID = Agg.ContactID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID " +
                "ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";

            return MainQuery;
        }

        /// <summary>
        /// Totals uninvoiced transactions per account and reservation, using only
        /// reservation-linked, non-cancelled transactions that have no non-cancelled invoice link.
        /// The ageing window applies to the reservation's departure date, not to the transaction
        /// dates. ContactID is returned as NULL, and the contact name comes from the reservation's
        /// own contact.
        /// </summary>
        private static string reservationsSQL(totAgeing pAgeing, int pAccountID)
        {
            // A positive account ID is embedded as a literal integer; otherwise every account is
            // included.
            string AccountFilter = pAccountID > 0 ? " AND t.AccountID = " + pAccountID.ToString() : "";
            string InnerQuery = "SELECT t.AccountID,t.ReservationID,SUM(t.Amount) AS Balance " +
                                "FROM SdTransactions t WITH (NOLOCK) " +
                                "WHERE t.Cancel_TransactionID IS NULL AND t.AccountID IS NOT NULL" + AccountFilter + " AND t.ReservationID IS NOT NULL " +
                                "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=t.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") " +
                                "GROUP BY t.AccountID, t.ReservationID " +
                                "HAVING SUM(t.Amount) <> 0";

            // The WHERE on R.DateDepart drops groups whose reservation row is missing or has no
            // departure date, because a comparison with NULL is never true.
            string MainQuery =
                "SELECT Agg.AccountID,Agg.ReservationID,NULL,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID " +
                $"FROM ({InnerQuery}) AS Agg LEFT JOIN {SdlCache.GetSharedTableName("SdAccounts")} A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID LEFT JOIN {SdlCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) ON C.ContactID = R.ContactID WHERE (R.DateDepart <= @Date1)";

            // Only get the next days documents for 0-7days
            if (pAgeing != totAgeing.Next7Days && pAgeing != totAgeing.Next8Days)
                MainQuery += " AND (R.DateDepart > @Date2)";

            // ORDER BY is appended last, so it follows the optional @Date2 condition.
            return MainQuery + " ORDER BY Agg.AccountID, Agg.ReservationID";
        }

        private static string allocationsSumSQL(int pAccountID, int pResID)
        {
            string AccountFilter;
            if (pAccountID <= 0)
            {
                // Invoices without account but with a reservation - check the transaction account's on the reservation
                AccountFilter = " AND SdInvoices.AccountID IS NOT NULL";
                // CROSS APPLY VALUES turns the reservation's three account columns into rows, so
                // NULL ones can be filtered out. UNION then adds the reservation's bill accounts.
                // The transaction's account must be in that set.
                if (pResID > 0)
                    AccountFilter +=
                        $" AND SdTransactions.AccountID IN (SELECT a.AccountID FROM SdReservations r WITH (NOLOCK) CROSS APPLY (VALUES (r.Other_AccountID), (r.Agent_AccountID), (r.Agent2_AccountID)) a(AccountID) WHERE r.ReservationID = @ReservationID AND a.AccountID IS NOT NULL UNION SELECT X.AccountID FROM SxReservationBillAccounts X WITH (NOLOCK) WHERE X.ReservationID = @ReservationID)"; // Any account
            }
            else
            {
                // With an account given, both the invoice and the transaction must belong to that
                // same account.
                AccountFilter = " AND SdInvoices.AccountID = @AccountID AND SdTransactions.AccountID = @AccountID";
            }

            // This condition is added in both branches, so a reservation always limits the
            // invoices to that reservation.
            if (pResID > 0)
                AccountFilter += " AND SdInvoices.ReservationID = @ReservationID ";

            string FromClause;
            string QueryHints;
            if (pResID > 0)
            {
                // Force the query into doing reservation invoices only first (since transaction on cancelled reservation will mess us up)
                FromClause = " FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID";
                // OPTION (FORCE ORDER) makes SQL Server join the tables in the order written,
                // starting from SdInvoices filtered by reservation.
                QueryHints = " OPTION (FORCE ORDER)";
            }
            else
            {
                FromClause = " FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID";
                QueryHints = "";
            }

            // The 0.01 threshold drops groups that only hold rounding remainders. For example,
            // groups of 50.00, 0.004 and -20.00 give 30.00.
            string SQLSelect =
                $"SELECT ISNULL(SUM(g.Balance), 0) FROM (SELECT SUM(SxInvoiceTransaction.Amount) AS Balance{FromClause} WHERE SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + AccountFilter + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND BankDate<@Date1 AND (SdTransactions.PaymentTypeID IS NOT NULL OR SdTransactions.ExpenseTypeID IS NOT NULL) AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " GROUP BY SdInvoices.AccountID, SdInvoices.ReservationID, SdInvoices.ContactID) g WHERE ABS(g.Balance)>=0.01" + QueryHints;

            return SQLSelect;
        }

        private static string chargesSQL(totAgeing pAgeing, int pAccountID)
        {
            // A positive account ID is embedded as a literal integer; otherwise all accounts with
            // an account ID are included.
            string FilterStr = pAccountID > 0 ? " AND SdTransactions.AccountID = " + pAccountID.ToString() + " " : "";

            string InnerQuery = "SELECT SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,(SUM(Amount)) AS Balance " +
                                "FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.Cancel_TransactionID IS NULL) AND SdTransactions.AccountID IS NOT NULL" + FilterStr + " AND SdTransactions.ReservationID IS NULL AND DateEffective<@Date1";

            // Only get the next days documents for 0-7days
            if (pAgeing != totAgeing.Next7Days && pAgeing != totAgeing.Next8Days)
                InnerQuery += " AND DateEffective>@Date2";

            InnerQuery +=
                " AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) " +
                "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") " +
                "GROUP BY SdTransactions.AccountID, SdTransactions.ReservationID, SdTransactions.ContactID " +
                "HAVING SUM(Amount) <> 0";

            // The output columns and joins match invoicesSQL, so the caller receives the same
            // eleven-column layout.
            string MainQuery = 
                "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID " +
                $"FROM ({InnerQuery}) AS Agg LEFT JOIN {SdlCache.GetSharedTableName("SdAccounts")} A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN {SdlCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) ON C.ContactID = Agg.ContactID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID " +
                "ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";

            return MainQuery;
        }

        /// <summary>
        /// Totals account-level payments, dated by BankDate rather than DateEffective. A payment is
        /// excluded only when it has a non-cancelled, non-allocated invoice link. A payment whose
        /// only live links are allocated therefore still counts here, and its amount is also picked
        /// up by allocationsSQL.
        /// </summary>
        private static string paymentsSQL(totAgeing pAgeing, int pAccountID)
        {
            string FilterStr = pAccountID > 0 ? " AND SdTransactions.AccountID = " + pAccountID.ToString() + " " : "";

            string InnerQuery = "SELECT SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,(SUM(Amount)) AS Balance " +
                                "FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.Cancel_TransactionID IS NULL) AND SdTransactions.AccountID IS NOT NULL" + FilterStr + " AND SdTransactions.ReservationID IS NULL AND BankDate<@Date1";

            // Only get the next days documents for 0-7days
            if (pAgeing != totAgeing.Next7Days && pAgeing != totAgeing.Next8Days)
                InnerQuery += " AND BankDate>@Date2";

            // Only PaymentTypeID is tested, so expense transactions are left to expensesSQL.
            InnerQuery +=
                " AND (SdTransactions.PaymentTypeID IS NOT NULL) " +
                "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                "GROUP BY SdTransactions.AccountID, SdTransactions.ReservationID, SdTransactions.ContactID " +
                "HAVING SUM(Amount) <> 0";

            string MainQuery = 
                    "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID " +
                    $"FROM ({InnerQuery}) AS Agg LEFT JOIN {SdlCache.GetSharedTableName("SdAccounts")} A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN {SdlCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) ON C.ContactID = Agg.ContactID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID " +
                    "ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";


            return MainQuery;
        }

        /// <summary>
        /// Same shape as chargesSQL but for expense transactions, dated by DateEffective. The NOT
        /// EXISTS clause matches paymentsSQL, so expenses with only allocated links are still
        /// included.
        /// </summary>
        private static string expensesSQL(totAgeing pAgeing, int pAccountID)
        {
            string FilterStr = pAccountID > 0 ? " AND SdTransactions.AccountID = " + pAccountID.ToString() + " " : "";

            string InnerQuery = "SELECT SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,(SUM(Amount)) AS Balance " +
                                "FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.Cancel_TransactionID IS NULL) AND SdTransactions.AccountID IS NOT NULL" + FilterStr + " AND SdTransactions.ReservationID IS NULL AND DateEffective<@Date1";

            // Only get the next days documents for 0-7days
            if (pAgeing != totAgeing.Next7Days && pAgeing != totAgeing.Next8Days)
                InnerQuery += " AND DateEffective>@Date2";

            InnerQuery +=
                " AND SdTransactions.ExpenseTypeID IS NOT NULL " +
                "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                "GROUP BY SdTransactions.AccountID, SdTransactions.ReservationID, SdTransactions.ContactID " +
                "HAVING SUM(Amount) <> 0";

            string MainQuery =
                    "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID " +
                    $"FROM ({InnerQuery}) AS Agg LEFT JOIN {SdlCache.GetSharedTableName("SdAccounts")} A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN {SdlCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) ON C.ContactID = Agg.ContactID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID " +
                    "ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";

            return MainQuery;
        }

        private static string allocationsSQL(totAgeing pAgeing, int pAccountID, int pResID)
        {
            string FilterStr;
            if (pAccountID <= 0)
            {
                FilterStr = " AND SdInvoices.AccountID IS NOT NULL";
                // Each scalar subquery returns NULL when the reservation is absent or the column
                // is empty. The equality then fails, so that branch of the OR matches nothing.
                if (pResID > 0)// Cannot be undefined
                    FilterStr +=
                            " AND (SdTransactions.AccountID = (SELECT other_accountid FROM sdreservations WITH (NOLOCK) WHERE reservationid = " + pResID.ToString() + ")" +
                            " OR SdTransactions.AccountID = (SELECT agent_accountid FROM sdreservations WITH (NOLOCK) WHERE reservationid = " + pResID.ToString() + ")" +
                            " OR SdTransactions.AccountID = (SELECT agent2_accountid FROM sdreservations WITH (NOLOCK) WHERE reservationid = " + pResID.ToString() + ")" +
                            " OR SdTransactions.AccountID in (SELECT X.AccountID FROM SxReservationBillAccounts X WITH (NOLOCK) WHERE X.ReservationID = " + pResID.ToString() + "))";
            }
            else
                FilterStr = " AND SdInvoices.AccountID = " + pAccountID.ToString() + " AND SdTransactions.AccountID = " + pAccountID.ToString();

            if (pResID > 0)
                FilterStr += " AND SdInvoices.ReservationID = " + pResID.ToString() + " ";

            // Lookups use correlated subqueries instead of joins. The fragments returned by
            // getDebtorInvoicesSQLString and getDebtorReservationSQLString go straight after
            // AccountTypeID and are aliased InvoiceIDs and ReservationIDs. ContactInfo picks one
            // contact of the account with TOP 1 and no ORDER BY. With the default null handling,
            // any NULL part makes ContactInfo NULL.
            string MainQuery = 
                "SELECT SdInvoices.AccountID,SdInvoices.ReservationID,SdInvoices.ContactID,(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdInvoices.AccountID),(SELECT ISNULL(Firstname,'') + ' ' + ISNULL(Lastname,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = SdInvoices.ContactID),(SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdInvoices.ReservationID),(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdInvoices.ReservationID),(SELECT Comment FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdInvoices.AccountID),(SELECT Remarks FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdInvoices.ReservationID),(SUM(SxInvoiceTransaction.Amount)) AS Balance,(SELECT AccountTypeID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdInvoices.AccountID)" +
                                getDebtorInvoicesSQLString("SdInvoices.AccountID", "SdInvoices.ContactID", "SdInvoices.ReservationID") + " AS InvoiceIDs" +
                                getDebtorReservationSQLString("SdInvoices.AccountID", "SdInvoices.ReservationID") + " AS ReservationIDs" +
                                ",(CASE WHEN SdInvoices.AccountID IS NOT NULL THEN (SELECT TOP 1 (Firstname + ' ' + Lastname + ' - ' + TelNumberWork + ' / ' + TelNumberCell) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE AccountID = SdInvoices.AccountID) END) AS ContactInfo " +
                                "FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID WHERE SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + FilterStr + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND BankDate<@Date1";

            // Only get the next days documents for 0-7days
            if (pAgeing != totAgeing.Next7Days && pAgeing != totAgeing.Next8Days)
                MainQuery += " AND BankDate>@Date2";

            // Only links marked as allocated are counted, which is the opposite of the filter used
            // in invoicesSQL.
            MainQuery += " AND (SdTransactions.PaymentTypeID IS NOT NULL OR SdTransactions.ExpenseTypeID IS NOT NULL) AND IsAllocated=" + DatabaseHandler.SQLBoolean(true);

            // Grouping matches the three key columns returned first, and rows are ordered by them.
            MainQuery += " GROUP BY SdInvoices.AccountID, SdInvoices.ReservationID, SdInvoices.ContactID ORDER BY SdInvoices.AccountID, SdInvoices.ReservationID, SdInvoices.ContactID";

            return MainQuery;
        }
    }
}
