/*
 * Builds and runs one SQL query listing active reservations with a given status (or no-shows)
 * together with each one's guest, product, stay dates and rounded balance, or only counts them.
 * The query text is put together piece by piece, with booleans and enum values written in as
 * literals and the date bounds passed as parameters. Each row is read by column position into a
 * DebtorReservationsByStatus. A private DebtorKey struct gives equality for matching debtors,
 * either by account alone or by reservation and contact.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;


namespace BelraBex
{
    public partial class SdhDebtor
    {
        //Get debtors by reservation status.
        static public async Task<List<DebtorReservationsByStatus>> GetWebResDebtorsByResStatus(bool pDoCount, bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            List<DebtorReservationsByStatus> allReservationDebtors = new List<DebtorReservationsByStatus>();

            StringBuilder sql = new StringBuilder();
            StringBuilder sql_sub = new StringBuilder();

            try
            {
                // This correlated subquery sums allocated, non-cancelled payment amounts on
                // non-cancelled invoices that belong to the outer reservation; ISNULL turns an
                // empty set into 0 so the balance addition below never yields NULL.
                sql_sub.Append("(SELECT ISNULL(SUM(SxInvoiceTransaction.Amount), 0) FROM SxInvoiceTransaction WITH (NOLOCK)");

                sql_sub.Append(" INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID");
                sql_sub.Append(" INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID");

                sql_sub.Append(" WHERE (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                sql_sub.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                sql_sub.Append(" AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SdTransactions.PaymentTypeID IS NOT NULL) AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ")");
                sql_sub.Append(" AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                sql_sub.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                sql_sub.Append(" OR (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                sql_sub.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                sql_sub.Append(" AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdInvoices.AccountID IS NOT NULL)");
                sql_sub.Append(" AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID) AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")");
                sql_sub.Append(" AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdTransactions.ExpenseTypeID IS NOT NULL))");

                // Count mode returns a single COUNT column and skips every select-list subquery.
                if (pDoCount)
                    sql.Append("SELECT COUNT(SdReservations.ReservationID)");
                else
                {
                    sql.Append("SELECT SdReservations.ReservationID");

                    // Null first or last names become empty strings, so a contact with only a last
                    // name gives " Smith" rather than NULL.
                    sql.Append(",(SELECT ISNULL(Firstname,'') + ' ' + ISNULL(Lastname,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID)");

                    sql.Append(",(SELECT P.Name + ' - ' + P.Description FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdReservations.ProductID)");

                    sql.Append(",SdReservations.DateArrival");
                    sql.Append(",SdReservations.DateDepart");

                    // The balance sums every non-cancelled transaction of the reservation, limited
                    // to one account only when pAccountID is positive.
                    string qry_sql_sum_balance = "SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID" + (pAccountID > 0 ? " AND SdTransactions.AccountID = " + pAccountID.ToString() : "");
                    // ROUND with a nonzero third argument truncates instead of rounding, so a
                    // balance of 12.349 becomes 12.34.
                    sql.Append(",ROUND(((" + qry_sql_sum_balance + ") + " + sql_sub.ToString() + "), 2, 1)");

                    // The select-list order here must match the ordinals of
                    // tDebtorReservationByStatus used when reading rows.
                    sql.Append(",SdReservations.ReservationStatusID");
                }
                sql.Append(" FROM SdReservations WITH (NOLOCK)");

                sql.Append(" INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdReservations.ReservationStatusID=SdlReservationStatuses.ReservationStatusID");

                sql.Append(" WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true));

                // A status of -2 asks for no-show reservations of any status except Cancelled; any
                // other value asks for that exact status, excluding no-shows.
                if (pReservationStatusID == -2)
                    sql.Append(" AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationStatuses.ReservationStatusID <>" + (int)Infrastructure.Base.Enums.ReservationStatusID.Cancelled);
                else
                    sql.Append(" AND SdReservations.ReservationStatusID=" + pReservationStatusID.ToString() + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false));

                // A positive account narrows the list to reservations booked by that agent
                // account; zero or negative leaves all agents in.
                if (pAccountID > 0)
                    sql.Append(" AND SdReservations.Agent_AccountID=" + pAccountID.ToString());

                if (pVerifyZeroValueAccom) // Verify the balance of debtors with 0 net accom.
                {
                    // @DateArrival carries pStartDate and @DateDepart carries pEndDate, so this
                    // keeps stays that arrive on or before the start and depart after the end; for
                    // a range of 1st to 5th, a stay from 1st to 6th passes and one from 2nd to 6th
                    // does not.
                    sql.Append(" AND SdReservations.DateDepart>@DateDepart AND SdReservations.DateArrival<=@DateArrival");
                    // Only reservations whose type is active and not complimentary are kept.
                    sql.Append(" AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false));
                    sql.Append(" AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")");
                    // A reservation is kept when its nights outnumber its non-zero, non-cancelled
                    // accommodation transactions; arriving on the 1st and departing on the 4th
                    // gives 3 nights, so with only 2 such transactions the row stays.
                    sql.Append(" AND (DATEDIFF(dd, SdReservations.DateArrival, SdReservations.DateDepart) >"); // Total nights.
                    sql.Append(" (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK)"); // Total nights with Accom > 0.
                    sql.Append(" INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID");
                    sql.Append(" INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID");
                    sql.Append(" WHERE SdlProductTypes.ProductTypeType=" + ((int)Infrastructure.Base.Enums.tProductTypes.ptAccommodation).ToString());
                    sql.Append(" AND SdTransactions.Amount<>0 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransferedFrom_ReservationID=SdReservations.ReservationID))");
                }
                else // Dont verify the balance of debtors with 0 net accom and just include them in the result - this is faster.
                {
                    // DateTime.MinValue and DateTime.MaxValue act as "no bound"; the range filter
                    // applies only when both ends are set.
                    if (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date) // Filter by the from and to date.
                    {
                        // This keeps stays that overlap the range: departing on or after the start
                        // and arriving before the end, so a range of 3rd to 5th includes a stay
                        // from 1st to 3rd but not one arriving on the 5th.
                        sql.Append(" AND SdReservations.DateDepart >= @DateArrival AND SdReservations.DateArrival < @DateDepart");
                        sql.Append(" AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false));
                        sql.Append(" AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")");
                    }
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler("")) 
                {
                    DB.CreateCommand(sql.ToString(), null);
                    // The parameter conditions repeat the ones that added the date placeholders
                    // above, so a parameter is bound only when the query text refers to it.
                    if (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date) // Filter by the from and to date.
                        DB.AddParameter("@DateArrival", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    if (pVerifyZeroValueAccom || (pStartDate.Date != DateTime.MinValue.Date && pEndDate.Date != DateTime.MaxValue.Date)) // Filter by the from and to date.
                        DB.AddParameter("@DateDepart", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            DebtorReservationsByStatus reservationWdr = new DebtorReservationsByStatus();
                            // Values are read by column position through the
                            // tDebtorReservationByStatus ordinals, not by column name.
                            int new_ReservationID = await DB.SQLGetId(SQLdta, (int)tDebtorReservationByStatus.ReservationID);
                            string new_GuestName = await DB.SQLGetString(SQLdta, (int)tDebtorReservationByStatus.GuestName);
                            string new_ProductName = await DB.SQLGetString(SQLdta, (int)tDebtorReservationByStatus.ProductName);
                            DateTime new_DateArrival = await DB.SQLGetDateTime(SQLdta, (int)tDebtorReservationByStatus.DateArrival);
                            DateTime new_DateDepart = await DB.SQLGetDateTime(SQLdta, (int)tDebtorReservationByStatus.DateDepart);
                            decimal new_Amount = await DB.SQLGetDecimal(SQLdta, (int)tDebtorReservationByStatus.BalanceAmount);
                            int new_ReservationStatusID = await DB.SQLGetId(SQLdta, (int)tDebtorReservationByStatus.ReservationStatusID);
                            
                            reservationWdr.ReservationID = new_ReservationID;
                            reservationWdr.GuestName = new_GuestName;
                            reservationWdr.ProductName = new_ProductName;
                            reservationWdr.DateArrival = new_DateArrival;
                            reservationWdr.DateDepart = new_DateDepart;
                            reservationWdr.Amount = new_Amount;
                            reservationWdr.ReservationStatusID = new_ReservationStatusID;

                            allReservationDebtors.Add(reservationWdr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while reading rows, is rethrown with the method name
                // and the original exception kept as the inner exception.
                throw new Exception("BelraBex.SdhDebtors : Error GetWebResDebtorsByResStatus()...", ex);
            }
            // With no matching rows the result is an empty list, never null.
            return allReservationDebtors;
        }

        /// <summary>
        /// Only to filter debtors.
        /// </summary>
        private struct DebtorKey : IEquatable<DebtorKey>
        {
            public readonly int AccountID;
            public readonly int ReservationID;
            public readonly int ContactID;

            /// <summary>
            /// Keys built from (5, 10, 20) and (5, 11, 21) both become (5, -1, -1) and are equal,
            /// while (0, 10, 20) and (-3, 10, 20) both become (-1, 10, 20) and are equal too.
            /// </summary>
            public DebtorKey(int pAccountID, int pReservationID, int pContactID)
            {
                if (pAccountID > 0)
                {
                    this.AccountID = pAccountID;
                    this.ReservationID = -1;
                    this.ContactID = -1;
                }
                else
                {
                    this.AccountID = -1;
                    this.ReservationID = pReservationID;
                    this.ContactID = pContactID;
                }
            }

            public bool Equals(DebtorKey pOther)
            {
                // Because the constructor fills the unused fields with -1, comparing all three
                // fields compares only the part that matters for each kind of key.
                return this.AccountID == pOther.AccountID &&
                       (this.ReservationID == pOther.ReservationID && this.ContactID == pOther.ContactID);
            }

            public override bool Equals(object pObj)
            {
                // Boxed comparisons unbox and go through the typed Equals, so any object that is
                // not a DebtorKey, including null, is unequal.
                return pObj is DebtorKey && Equals((DebtorKey)pObj);
            }
        }
    }
}
