/*
 * Builds T-SQL text for reports on reservation debtors and verification, runs it through the
 * IDatabase handler, and returns typed struct lists or DataTables. A shared private builder,
 * getVerificationTransStatusSQLString, produces a query over active reservations grouped by
 * status. That query serves the zero-value accommodation path of GetWebVerificationTransactions
 * and both "all reservations" methods. The other path of GetWebVerificationTransactions builds its
 * own query over reservation transactions that are not on any invoice, and
 * GetResDebtorsByResStatusDataTable lists single reservations for one status. Each public method
 * creates a command, adds the date parameters its SQL may use, then reads or fills the results,
 * and rethrows any failure wrapped with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Text;
using System.Threading.Tasks;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        #region GetVerificationTransactions

        /// <summary>
        /// The pTransVerify.pVerifyZeroValueAccom flag picks between two unrelated queries, and the
        /// reading loop below uses a different column layout for each. pDoCount asks for a COUNT
        /// query instead of detail rows.
        /// </summary>
        public static async Task<List<VerifyTransactionsStruct>> GetWebVerificationTransactions(bool pDoCount, TransactionsVerifyStruct pTransVerify)
        {
            List<VerifyTransactionsStruct> trans = new List<VerifyTransactionsStruct>();
            StringBuilder SQLStr = new StringBuilder();
            StringBuilder SQLStatus = new StringBuilder();

            try
            {

                if (pTransVerify.pVerifyZeroValueAccom)//Zero Value Accomodations
                {
                    // The third argument is true when either date is unset (DateTime.MinValue),
                    // which makes the builder use the historic filter R.DateDepart<@DateArrival
                    // instead of the arrival/departure window.
                    SQLStr.Append(getVerificationTransStatusSQLString(false, pDoCount, pTransVerify.pStartDate.Date == DateTime.MinValue.Date || pTransVerify.pEndDate.Date == DateTime.MinValue.Date));
                }
                else//Verify Transactions
                {
                    if (pDoCount)
                        SQLStr.Append("SELECT COUNT(T.ReservationID)");
                    else
                    {
                        // The four selected columns are, in order, the reservation ID, the account
                        // name (or 'Guest' when there is no account row), the payment or expense
                        // type name, and the amount. The reads at the end of the loop depend on
                        // this order.
                        SQLStr.Append("SELECT T.ReservationID");
                        SQLStr.Append(",ISNULL((SELECT A.Name FROM SdAccounts A WITH (NOLOCK) WHERE A.AccountID = T.AccountID),'Guest')");
                        // When the transaction has a payment type, its name is shown; otherwise
                        // the name is looked up from the expense type.
                        SQLStr.Append(",CASE WHEN T.PaymentTypeID IS NOT NULL THEN (SELECT P.Name FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID) ELSE (SELECT E.Name FROM SdlExpenseTypes E WHERE E.ExpenseTypeID = T.ExpenseTypeID) END");
                        SQLStr.Append(",T.Amount");
                    }

                    SQLStr.Append(" FROM SdTransactions T WITH (NOLOCK)");
                    // Reversed transactions (those with a Cancel_TransactionID) and transactions
                    // not tied to a reservation are dropped.
                    SQLStr.Append(" WHERE T.Cancel_TransactionID IS NULL AND T.ReservationID IS NOT NULL");
                    // The correlated subquery yields NULL when the reservation is inactive, so the
                    // comparison fails and the transaction is excluded. Only reservations that
                    // departed before @CurrentDate remain.
                    SQLStr.Append(" AND (SELECT R.DateDepart FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationID = T.ReservationID) < @CurrentDate");
                    // If neither pPayments nor pExpenses is set, no type filter is added and
                    // transactions of every type pass.
                    if (pTransVerify.pPayments && pTransVerify.pExpenses)
                        SQLStr.Append(" AND ((T.PaymentTypeID IS NOT NULL) OR (T.ExpenseTypeID IS NOT NULL))");
                    else if (pTransVerify.pPayments)
                        SQLStr.Append(" AND T.PaymentTypeID IS NOT NULL");
                    else if (pTransVerify.pExpenses)
                        SQLStr.Append(" AND T.ExpenseTypeID IS NOT NULL");
                    // A transaction that appears on any non-cancelled invoice link is treated as
                    // already verified and left out.
                    SQLStr.Append(" AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")");

                    // The effective-date cutoff is applied only when a start date was given. The
                    // @DateArrival parameter itself is always added below.
                    if (pTransVerify.pStartDate.Date != DateTime.MinValue.Date)
                        SQLStr.Append(" AND T.DateEffective <= @DateArrival");

                    // ORDER BY is added only for the detail query, because the count query has no
                    // GROUP BY for these columns.
                    if (!pDoCount)
                        SQLStr.Append(" ORDER BY T.AccountID,T.ReservationID");
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr.ToString());
                    // An unset start date is sent as SqlDateTime.MinValue, because DbType.DateTime
                    // maps to SQL datetime, which cannot store DateTime.MinValue.
                    DB.AddParameter("@DateArrival", DbType.DateTime, ((pTransVerify.pStartDate.Date == DateTime.MinValue) ? SqlDateTime.MinValue.Value : pTransVerify.pStartDate.Date), ParameterDirection.Input);
                    // @CurrentDate is referenced only by the departure filter of the transaction
                    // path.
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    // @DateDepart is added only on the zero-value path, whose builder SQL can
                    // reference it in the non-historic window.
                    if (pTransVerify.pVerifyZeroValueAccom)
                        DB.AddParameter("@DateDepart", DbType.DateTime, ((pTransVerify.pEndDate.Date == DateTime.MinValue) ? SqlDateTime.MinValue.Value : pTransVerify.pEndDate.Date), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            VerifyTransactionsStruct tran = new VerifyTransactionsStruct();

                            if (pTransVerify.pVerifyZeroValueAccom)//Zero Value Accomodations
                            {
                                // Builder layout: column 0 is the NoShow flag and is skipped.
                                // Column 1 is the status ID (the no-show status when NoShow = 1),
                                // 2 is the status name, 3 is the reservation count and 4 is the
                                // truncated balance.
                                tran.StatusID = await DB.SQLGetId(SQLdta, 1);
                                tran.Status = await DB.SQLGetString(SQLdta, 2);
                                // A value of -1 from SQLGetId is stored as 0. Otherwise the column
                                // is read a second time for the stored value.
                                tran.Reservations = ((await DB.SQLGetId(SQLdta, 3)) == -1) ? 0 : await DB.SQLGetId(SQLdta, 3);
                                tran.AmountDuo = await DB.SQLGetDecimal(SQLdta, 4);
                            }
                            else//Verify Transactions
                            {
                                // Reads the four detail columns in the order they were appended to
                                // the SELECT.
                                tran.ReservationID = await DB.SQLGetId(SQLdta, 0);
                                tran.DebtorName = await DB.SQLGetString(SQLdta, 1);
                                tran.ReservationType = await DB.SQLGetString(SQLdta, 2);
                                tran.AmountDuo = await DB.SQLGetDecimal(SQLdta, 3);
                            }

                            trans.Add(tran);
                            tran = new VerifyTransactionsStruct();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception; only the outer message is
                // fixed.
                throw new Exception("BelraBex.SdhDebtors : Error getting Verification Transactions DataSet...", ex);
            }

            return trans;
        }


        #endregion GetVerificationTransactions


        #region GetAllReservationTransactions

        /// <summary>
        /// Returns the builder's all-statuses summary as a DataTable. If the fill produces no
        /// table, an empty DataTable is returned.
        /// </summary>
        public static async Task<DataTable> GetAllReservationTransactionsDataTable()
        {
            DataTable allReservationTransactions = new DataTable();  
            StringBuilder SQLStr = new StringBuilder();

            try
            {
                // With pAllReservationsByStatus true, the builder adds no date filter, so the SQL
                // has no parameters and none are added.
                SQLStr.Append(getVerificationTransStatusSQLString(true, false));

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr.ToString());
                    DataSet ds = new DataSet();
                    using (DbDataAdapter Adapter = await DB.CreateAdapter())
                    {
                        // Fill runs synchronously even though the adapter itself is obtained with
                        // await.
                        Adapter.Fill(ds);
                    }
                    if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                    {
                        allReservationTransactions = ds.Tables[0];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("BelraBex.SdhDebtors : Error getting Verification Transactions DataSet...", ex);
            }

            return allReservationTransactions;
        }

        /// <summary>
        /// Builds one query, grouped by NoShow and reservation status, that returns the count and
        /// balance of active reservations. The WHERE clause is written against the alias "R." and
        /// later rewritten to the table name. In the detail form, NoShow = 1 rows take the no-show
        /// status ID and the name 'No Show'. Their original status stays in the GROUP BY, so
        /// no-shows can come back as several rows, one per original status. ROUND(..., 2, 1)
        /// truncates instead of rounding: 10.567 becomes 10.56.
        /// </summary>
        private static string getVerificationTransStatusSQLString(bool pAllReservationsByStatus, bool pDoCount, bool pOnlyHistoric = false)
        {
            string SQLStr = "";

            // The count form uses COUNT(NoShow) under the same GROUP BY, so it returns one count
            // per group rather than a single total.
            if (pDoCount)
                SQLStr += "SELECT COUNT (NoShow)";
            else
                SQLStr += "SELECT DISTINCT (NoShow)," +
                    "case when NoShow = 1 then " + ((int)Infrastructure.Common.Enums.ReservationStatuses.NoShowReservation) + " else SdlReservationStatuses.ReservationStatusID end," +
                    "case when NoShow = 1 then 'No Show' else SdlReservationStatuses.Description end," +
                    "COUNT(ReservationID)," +
                    "ROUND(SUM(BalanceCompany) + SUM(BalanceGuest), 2, 1)";

            // House-status reservations and inactive rows are always excluded.
            string SQLWhere = " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                              " AND R.ReservationStatusID <> " + ((int)Infrastructure.Common.Enums.ReservationStatuses.HouseStatus);


            // The all-statuses variant excludes only cancelled reservations and keeps no-shows.
            // Otherwise the query drops no-shows and complimentary or inactive reservation types.
            // It then keeps only stays whose night count exceeds the number of non-zero,
            // unreversed room-only charges transferred from the reservation. For example, a
            // 3-night stay with 2 such charges is kept, while one with 3 charges is dropped.
            if (pAllReservationsByStatus)
                SQLWhere += " AND R.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.CancelledReservation); //Don''''t Count Calcelled
            else
                SQLWhere += " AND R.NoShow=" + DatabaseHandler.SQLBoolean(false) + //No Shows Handled Differently
                            " AND R.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID" +
                            " FROM SdlReservationTypes WITH (NOLOCK)" +
                            " WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false) + 
                            " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")" +
                            " AND (DATEDIFF(dd, R.DateArrival, R.DateDepart) " +
                            " > (SELECT COUNT(*)" +
                            " FROM SdTransactions WITH (NOLOCK)" +
                            " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                            " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                            " WHERE SdlProductTypes.ProductTypeType=" + ((int)Infrastructure.Common.Enums.ProductTypes.RoomOnly) +
                            " AND SdTransactions.Amount<>0 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransferedFrom_ReservationID=R.ReservationID))";

            // The all-statuses variant gets no date condition. The historic form uses @DateArrival
            // only, and the window form uses both @DateArrival and @DateDepart.
            if (!pAllReservationsByStatus && pOnlyHistoric)
                SQLWhere += " AND R.DateDepart<@DateArrival"; //Historic Transactions
            else if (!pAllReservationsByStatus)
                SQLWhere += " AND R.DateDepart>@DateDepart AND R.DateArrival<=@DateArrival";


            // Replace rewrites every "R." substring in the WHERE text, so any clause added to
            // SQLWhere must not contain another identifier ending in R followed by a dot.
            SQLStr += " FROM SdReservations WITH (NOLOCK) " +
                      " INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdReservations.ReservationStatusID=SdlReservationStatuses.ReservationStatusID" +
                      SQLWhere.Replace("R.", "SdReservations.") + " GROUP BY NoShow,SdlReservationStatuses.ReservationStatusID,SdlReservationStatuses.Description";

            return SQLStr;
        }

        /// <summary>
        /// Reads the all-statuses summary into structs. When pFormTypeAllReservations is set, all
        /// no-show rows are merged into one "No Shows" row appended at the end of the list.
        /// </summary>
        public static async Task<List<AllResersTransactionsStruct>> GetAllWebReservationTransactions(bool pFormTypeAllReservations)
        {
            List<AllResersTransactionsStruct> trans = new List<AllResersTransactionsStruct>();
            StringBuilder SQLStr = new StringBuilder();
            StringBuilder SQLStatus = new StringBuilder();
            try
            {
                SQLStr.Append(getVerificationTransStatusSQLString(true, false));

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr.ToString());
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            AllResersTransactionsStruct tran = new AllResersTransactionsStruct();
                            // Column 0 (NoShow) is skipped. Columns 1 to 4 follow the builder's
                            // SELECT order.
                            tran.ReservationStatusID = await DB.SQLGetId(SQLdta, 1);
                            tran.ReservationStatusName = await DB.SQLGetString(SQLdta, 2);
                            tran.ReservationsCount = await DB.SQLGetId(SQLdta, 3);
                            tran.AmountDuo = await DB.SQLGetDecimal(SQLdta, 4);

                            trans.Add(tran);
                            tran = new AllResersTransactionsStruct();
                        }
                    }
                }

                //Consolidate No Shows
                if (pFormTypeAllReservations)
                {
                    // For example, no-show rows with counts 2 and 3 and amounts 100 and 50 become
                    // one row with count 5 and amount 150. The merged row is appended even when
                    // there are no no-show rows, with count 0 and amount 0.
                    int total = 0;
                    decimal amount = 0;
                    List<AllResersTransactionsStruct> nsTotal = new List<AllResersTransactionsStruct>();

                    // Copies the no-show rows aside before they are removed from trans.
                    for (int i = 0; i < trans.Count; i++)
                    {
                        if (trans[i].ReservationStatusID == Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.NoShowReservation))
                            nsTotal.Add(trans[i]);
                    }

                    for (int i = 0; i < trans.Count; i++)
                    {
                        if (trans[i].ReservationStatusID == Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.NoShowReservation))
                        {
                            trans.Remove(trans[i]);
                            // Stepping the index back after Remove keeps the next element, which
                            // shifted into slot i, from being skipped.
                            --i;
                        }
                    }

                    for (int i = 0; i < nsTotal.Count; i++)
                    {
                        if (nsTotal[i].ReservationStatusID == Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.NoShowReservation))
                        {
                            amount = amount + nsTotal[i].AmountDuo;
                            // The counts are summed as int, so the merged total is limited to the
                            // int range.
                            total = total + Convert.ToInt32(nsTotal[i].ReservationsCount);
                        }
                    }

                    AllResersTransactionsStruct tr = new AllResersTransactionsStruct();
                    tr.ReservationStatusID = Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.NoShowReservation);
                    tr.ReservationStatusName = "No Shows";
                    tr.ReservationsCount = total;
                    tr.AmountDuo = amount;

                    trans.Add(tr);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("BelraBex.SdhDebtors : Error getting Verification Transactions DataSet...", ex);
            }

            return trans;
        }

        #endregion GetAllReservationTransactions

        #region GetResDebtorsByResStatusDataTable

        /// <summary>
        /// Returns one row per reservation with the given status. Optional filters are an agent
        /// account, the zero-value accommodation rule, or an arrival/departure overlap window. The
        /// columns are reservation ID, contact full name, product "name - description", arrival
        /// date, departure date, balance and status ID.
        /// </summary>
        public static async Task<DataTable> GetResDebtorsByResStatusDataTable(bool pDoCount, bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            DataTable allReservationDebtors = new DataTable();
            StringBuilder SQLStr = new StringBuilder();

            try
            {
                // This correlated subquery sums allocated, non-cancelled payment links on
                // non-cancelled invoices for the outer reservation. Because AND binds tighter than
                // OR, the repeated WHERE reads as two alternatives. One requires a payment type on
                // the transaction; the other requires an expense type.
                StringBuilder SQLPayments = new StringBuilder();
                SQLPayments.Append("(SELECT ISNULL(SUM(SxInvoiceTransaction.Amount), 0) FROM SxInvoiceTransaction WITH (NOLOCK)");
                SQLPayments.Append(" INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID");
                SQLPayments.Append(" INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID");
                SQLPayments.Append(" WHERE (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                SQLPayments.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                SQLPayments.Append(" AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SdTransactions.PaymentTypeID IS NOT NULL) AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ")");
                SQLPayments.Append(" AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                SQLPayments.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                SQLPayments.Append(" OR (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                SQLPayments.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                SQLPayments.Append(" AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdInvoices.AccountID IS NOT NULL)");
                SQLPayments.Append(" AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID) AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")");
                SQLPayments.Append(" AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdTransactions.ExpenseTypeID IS NOT NULL))");

                if (pDoCount)
                    SQLStr.Append("SELECT COUNT(SdReservations.ReservationID)");
                else
                {
                    SQLStr.Append("SELECT SdReservations.ReservationID");
                    // ISNULL turns a missing first or last name into an empty string on either
                    // side of the space. The contacts table name comes from
                    // SdlCache.GetSharedTableName rather than a literal.
                    SQLStr.Append(",(SELECT ISNULL(Firstname,'') + ' ' + ISNULL(Lastname,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID)");//This View Is Murky - Use Only In This Instance
                    SQLStr.Append(",(SELECT P.Name + ' - ' + P.Description FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdReservations.ProductID)");
                    SQLStr.Append(",SdReservations.DateArrival");
                    SQLStr.Append(",SdReservations.DateDepart");
                    // Sums the unreversed transactions of the reservation. When pAccountID is
                    // positive, only that account's transactions are counted, and the same ID also
                    // filters the agent below.
                    string amount = "SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID" + (pAccountID > 0 ? " AND SdTransactions.AccountID = " + pAccountID : "");
                    // The balance column is the transaction sum plus the allocated payment sum
                    // from SQLPayments.
                    SQLStr.Append(",((" + amount + ") + " + SQLPayments.ToString() + ")");
                    SQLStr.Append(",SdReservations.ReservationStatusID");
                }

                SQLStr.Append(" FROM SdReservations WITH (NOLOCK)");//We Need To Use the Contacts View To Have Access To the Shared Database - So C# Will Wort in a Web Enviroment
                SQLStr.Append(" INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdReservations.ReservationStatusID=SdlReservationStatuses.ReservationStatusID");
                SQLStr.Append(" WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true));

                // Asking for the no-show status returns every non-cancelled reservation flagged
                // NoShow, whatever its stored status. This matches the builder's mapping of NoShow
                // rows to that ID. Any other status matches exactly and excludes no-shows.
                if (pReservationStatusID == (int)Infrastructure.Common.Enums.ReservationStatuses.NoShowReservation)
                    SQLStr.Append(" AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationStatuses.ReservationStatusID <>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.CancelledReservation));
                else
                    SQLStr.Append(" AND SdReservations.ReservationStatusID=" + pReservationStatusID + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false));

                // A pAccountID of zero or less leaves the agent filter off.
                if (pAccountID > 0)
                    SQLStr.Append(" AND SdReservations.Agent_AccountID=" + pAccountID);

                if (pVerifyZeroValueAccom)
                {
                    // This repeats the builder's non-historic window and room-night rule, so the
                    // rows match the zero-value summary counts.
                    SQLStr.Append(" AND SdReservations.DateDepart>@DateDepart AND SdReservations.DateArrival<=@DateArrival");
                    SQLStr.Append(" AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID");
                    SQLStr.Append(" FROM SdlReservationTypes WITH (NOLOCK)");
                    SQLStr.Append(" WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false));// No Charge
                    SQLStr.Append(" AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")"); // Only Active Types
                    SQLStr.Append(" AND (DATEDIFF(dd, SdReservations.DateArrival, SdReservations.DateDepart) >");
                    SQLStr.Append(" (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK)");
                    SQLStr.Append(" INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID");
                    SQLStr.Append(" INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID");
                    SQLStr.Append(" WHERE SdlProductTypes.ProductTypeType=" + ((int)Infrastructure.Common.Enums.ProductTypes.RoomOnly));
                    SQLStr.Append(" AND SdTransactions.Amount<>0 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransferedFrom_ReservationID=SdReservations.ReservationID))");
                }
                else if (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date)
                {
                    // Overlap test: a reservation is kept if it departs on or after the start and
                    // arrives before the end. With a range of day 10 to day 15, a stay departing
                    // on day 10 is kept, but one arriving on day 15 is not.
                    SQLStr.Append(" AND SdReservations.DateDepart >= @DateArrival AND SdReservations.DateArrival < @DateDepart");
                    SQLStr.Append(" AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID");
                    SQLStr.Append(" FROM SdlReservationTypes WITH (NOLOCK)");
                    SQLStr.Append(" WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false));// No Charge
                    SQLStr.Append(" AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")"); // Only Active Types
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {

                    DB.CreateCommand(SQLStr.ToString());

                    // @DateArrival is added only when both dates are set, the same condition that
                    // selects the overlap branch above.
                    if (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date)
                        DB.AddParameter("@DateArrival", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);

                    // @DateDepart is needed by both the zero-value branch and the overlap branch,
                    // so it is added for either.
                    if (pVerifyZeroValueAccom || (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date))
                        DB.AddParameter("@DateDepart", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);

                    DataSet ds = new DataSet();

                    using (DbDataAdapter Adapter = await DB.CreateAdapter())
                    {
                        Adapter.Fill(ds);
                    }
                    if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                    {
                        allReservationDebtors = ds.Tables[0];
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, whether in building the SQL, executing it or filling the
                // table, and keeps the cause as the inner exception.
                throw new Exception("BelraBex.SdhDebtors : Error getting Res DebtorsBy Res Status DataTable...", ex);
            }

            return allReservationDebtors;
        }

        #endregion GetResDebtorsByResStatusDataTable
    }
}
