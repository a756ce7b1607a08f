/*
 * Reads and updates money data tied to reservations and debtor accounts through SQL Server queries
 * built as strings, with record ids concatenated straight into the SQL text. The refund methods
 * pull candidate, pending or processed refunds from SdTransactions and its related tables. The
 * balance methods recalculate a reservation's guest and company balances and write them back. The
 * revenue-centre helpers resolve a transaction's revenue centre from a POS terminal's category
 * setup, falling back from subcategory to category to terminal. Methods that accept an optional
 * IDatabase open and dispose their own handler only when none is passed in; otherwise they reuse
 * the caller's connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers;
using System.Data;
using Infrastructure.Common.Structs;
using System.Linq;
using Logging;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Convenience overload for callers that need the balances written to SdReservations but
        /// not returned. The locals exist only because ref arguments must be definitely assigned;
        /// the ref overload resets them to zero before calculating.
        /// </summary>
        public static void UpdateBalances(int pReservationID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            decimal lGuestBalance = 0;
            decimal lAccountBalance = 0;
            UpdateBalances(pReservationID, ref lGuestBalance, ref lAccountBalance, DB, pDBTran);
        }

        /// <summary>
        /// Sums Amount over every non-cancelled transaction of the reservation. NOLOCK reads
        /// without shared locks, so uncommitted rows can be counted. SUM without GROUP BY returns
        /// one row even when nothing matches, so the first read normally succeeds and the value
        /// comes from SQLGetDecimal. The 0 at the end is returned only if no row is read at all.
        /// </summary>
        public static async Task<decimal> GetRefundReservationBalance(int pResID)
        {
            decimal lResult;
            string lStrSQL = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL " +
                                "AND SdTransactions.ReservationID=" + pResID.ToString();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lStrSQL);
                    // Passes 0 as the timeout. On an ADO.NET command this means the query waits
                    // without limit.
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed connection, is rethrown under this message, with
                // the original exception kept as the inner exception.
                throw new Exception("Could not Get Refund Balance", ex);
            }


            lResult = 0;

            return lResult;
        }

        /// <summary>
        /// Lists the non-cancelled transactions of one reservation that are due for refund: every
        /// transaction when the reservation is inactive, or only those flagged MustRefund when it
        /// is still active. The column order in the SELECT must match the ordinals read below.
        /// </summary>
        public static async Task<List<RefundTransactions>> GetRefundTransactions(int pResID)
        {
            List<RefundTransactions> trans = new List<RefundTransactions>();

            // Column 6 is the payer name. It is the agent account's name when Agent_AccountID is
            // above zero; otherwise it is the contact's title, first name and last name joined
            // with spaces, looked up in the shared contact and title tables.
            string lStrSQL = "SELECT TransactionID," +
                                    "R.ContactID," +
                                    "R.Agent_AccountID," +
                                    "Comments," +
                                    "Amount," +
                                    "PaymentTypeID," +
                                    "(CASE WHEN (R.Agent_AccountID > 0) THEN (SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=R.Agent_AccountID) " +
                                            "ELSE (SELECT T.Name + ' ' + ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON C.TitleID=T.TitleID WHERE C.ContactID=R.ContactID) END)," +
                                    "RefundAmount," +
                                    "CancellationAmount " +
                                "FROM SdTransactions WITH (NOLOCK) " +
                                    "INNER JOIN SdReservations R WITH (NOLOCK) ON (R.ReservationID = SdTransactions.ReservationID) " +
                                "WHERE SdTransactions.Cancel_TransactionID IS NULL " +
                                "AND SdTransactions.ReservationID=" + pResID.ToString() + " " +
                                "AND ((R.IsActive=" + DatabaseHandler.SQLBoolean(false) + ") OR ((R.IsActive=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.MustRefund=" + DatabaseHandler.SQLBoolean(true) + "))";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lStrSQL);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            RefundTransactions newTrans = new RefundTransactions();
                            newTrans.TransactionID = await DB.SQLGetId(SQLdta, 0);
                            newTrans.ContactID = await DB.SQLGetId(SQLdta, 1);
                            int lAccountID = await DB.SQLGetId(SQLdta, 2);
                            newTrans.AccountID = lAccountID;
                            string lComments = await DB.SQLGetString(SQLdta, 3);
                            newTrans.Description = lComments;
                            decimal lAmount = await DB.SQLGetDecimal(SQLdta, 4);
                            newTrans.Balance = lAmount;
                            int lPaymentTypeID = await DB.SQLGetId(SQLdta, 5);
                            newTrans.PaymentTypeID = lPaymentTypeID;
                            string lPaidBy = await DB.SQLGetString(SQLdta, 6);
                            // Trimmed because the name concatenation pads with spaces. For
                            // example, title "Mr" with empty first and last names gives "Mr  ",
                            // which becomes "Mr".
                            newTrans.PaymentBy = lPaidBy.Trim();

                            // A second RefundTransactions only carries the refund and cancellation
                            // amounts from columns 7 and 8. These are then added onto newTrans's
                            // own RefundAmount and CancellationFee; refund itself is never stored.
                            RefundTransactions refund = new RefundTransactions();

                            refund.RefundAmount = await DB.SQLGetDecimal(SQLdta, 7);
                            refund.CancellationFee = await DB.SQLGetDecimal(SQLdta, 8);

                            newTrans.RefundAmount += refund.RefundAmount;


                            newTrans.CancellationFee += refund.CancellationFee;

                            trans.Add(newTrans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps reader and conversion failures the same way as the balance query, with the
                // original as the inner exception.
                throw new Exception("Could not Get Refund Transactions", ex);
            }

            return trans;
        }

        /// <summary>
        /// Builds the refund worklist across all inactive reservations. A SELECT INTO first fills
        /// the temp table #RefundedTransactions. UPDATE statements then add invoiced, refunded and
        /// fee totals and a debtor name. The rows are read back and filtered in C# into either the
        /// pending or the processed view, then sorted newest first.
        /// </summary>
        public static async Task<List<RefundTransactions>> GetRefundTransactions(bool pShowProcessed)
        {
            List<RefundTransactions> trans = new List<RefundTransactions>();
            // Selects transactions that are not cancelled, are not themselves refunds of another
            // transaction, and have a payment type. Each must either be a negative Refund-type
            // amount on a reservation, or use a payment type whose ShowRefund is false. The
            // CAST(NULL ...) columns create typed placeholders for the later UPDATEs to fill.
            // Conf_ReservationID is -1 for non-conference reservations. pShowProcessed chooses
            // whether LastRefunded holds the real LastRefunded date or DateCreated.
            string lStrSQL = "SELECT TransactionID," +
                                        "SdTransactions.ContactID," +
                                        "SdTransactions.AccountID," +
                                        "Comments," +
                                        "Amount," +
                                        "SdTransactions.PaymentTypeID," +
                        "(SELECT CAST(NULL AS NVARCHAR(250))) AS Debtor," +
                        "R.ReservationID, " +
                        "(case when (R.IsConference = 1) then (SELECT R.Conf_ReservationID) else (SELECT -1) end) AS Conf_ReservationID," +
                        "(SELECT CAST(NULL AS DECIMAL(18,2))) AS InvoicedAmount," +
                        "(SELECT CAST(NULL AS DECIMAL(18,2))) AS RefundedAmount, " +
                        "(SELECT CAST(NULL AS DECIMAL(18,2))) AS AddedCancellationFee, " +
                        "SdTransactions.RefundAmount,SdTransactions.CancellationAmount,SdTransactions.RefundMethod," + (pShowProcessed ? "SdTransactions.LastRefunded" : "SdTransactions.DateCreated") + " AS LastRefunded,SdTransactions.Refunded," +
                        "(SELECT CAST(NULL AS DECIMAL(18,2))) AS InvoicedCancellationFee " +
                        "INTO #RefundedTransactions " +
                    "FROM SdTransactions WITH (NOLOCK) " +
                        "INNER JOIN SdReservations R WITH (NOLOCK) ON (R.ReservationID = SdTransactions.ReservationID) " +
                        "INNER JOIN SdlPaymentTypes P WITH (NOLOCK) ON (P.PaymentTypeID = SdTransactions.PaymentTypeID) " +
                    "WHERE SdTransactions.Cancel_TransactionID IS NULL " +
                        "AND SdTransactions.Refund_TransactionID IS NULL " +
                        "AND SdTransactions.PaymentTypeID IS NOT NULL " +
                        "AND (((SdTransactions.PaymentTypeID=" + ((int)PaymentTypeConsts.Refund).ToString() + ") AND (SdTransactions.Amount < 0) AND (SdTransactions.ReservationID IS NOT NULL)) " +
                            "OR (P.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + ")) " +
                        "AND (R.IsActive=" + DatabaseHandler.SQLBoolean(false) + ")";

			try
			{
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					// Everything runs as one batch on one command. The temp table is scoped to the
					// session, so every statement sees it, and the DROP at the end removes it.
					// InvoicedAmount sums live invoice links. RefundedAmount sums transactions
					// whose Refund_TransactionID points at the row. AddedCancellationFee sums
					// those whose Cancellation_TransactionID points at it. InvoicedCancellationFee
					// sums only the invoiced fees. Rows with no match keep NULL.
					DB.CreateCommand(lStrSQL + @" UPDATE #RefundedTransactions SET InvoicedAmount=R.Amount 
                        FROM (SELECT R.TransactionID,SUM(X.Amount) AS Amount FROM #RefundedTransactions R 
                            INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.TransactionID", "R.TransactionID", false, false) + @" 
                            WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + @" 
                            GROUP BY R.TransactionID) R 
                        WHERE #RefundedTransactions.TransactionID=R.TransactionID;" +
                            @" UPDATE #RefundedTransactions SET RefundedAmount=R.Amount
                        FROM (SELECT R.TransactionID,SUM(T.Amount) AS Amount FROM #RefundedTransactions R 
                            INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.Refund_TransactionID", "R.TransactionID", false, false) + @" 
                            WHERE T.Cancel_TransactionID IS NULL 
                            GROUP BY R.TransactionID) R 
                        WHERE #RefundedTransactions.TransactionID=R.TransactionID;" +
                            @" UPDATE #RefundedTransactions SET AddedCancellationFee=R.Amount 
                        FROM (SELECT R.TransactionID,SUM(T.Amount) AS Amount FROM #RefundedTransactions R 
                            INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.Cancellation_TransactionID", "R.TransactionID", false, false) + @" 
                            WHERE T.Cancel_TransactionID IS NULL 
                            GROUP BY R.TransactionID) R 
                        WHERE #RefundedTransactions.TransactionID=R.TransactionID;" +
                             @" UPDATE #RefundedTransactions SET InvoicedCancellationFee=R.Amount
                        FROM (SELECT R.TransactionID,SUM(T.Amount) AS Amount FROM #RefundedTransactions R 
                            INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.Cancellation_TransactionID", "R.TransactionID", false, false) + @" 
                            INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.TransactionID", "T.TransactionID", false, false) + @" 
                            WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + @"  AND T.Cancel_TransactionID IS NULL 
                            GROUP BY R.TransactionID) R 
                        WHERE #RefundedTransactions.TransactionID=R.TransactionID;" +
                                @" UPDATE #RefundedTransactions SET Debtor=R.Debtor 
                        FROM (SELECT R.AccountID,A.Name AS Debtor FROM #RefundedTransactions R 
                            INNER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + @" A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "R.AccountID", false, false) + @" 
                            WHERE R.AccountID IS NOT NULL) R 
                        WHERE #RefundedTransactions.AccountID=R.AccountID;" +
                                @" UPDATE #RefundedTransactions SET Debtor=R.Debtor 
                        FROM (SELECT R.ContactID,(T.Name + ' ' + ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')) AS Debtor FROM #RefundedTransactions R 
                            INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + @" C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "R.ContactID", false, false) + @" FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + @" T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.TitleID", "T.TitleID", false, false) + @" 
                            WHERE R.ContactID IS NOT NULL) R 
                        WHERE #RefundedTransactions.ContactID=R.ContactID;" +
                            "SELECT TransactionID,ContactID,AccountID,Comments,Amount,PaymentTypeID,Debtor,ReservationID," +
                            "Conf_ReservationID,InvoicedAmount,RefundedAmount,AddedCancellationFee,RefundAmount,CancellationAmount,RefundMethod,LastRefunded,Refunded,InvoicedCancellationFee " +
                            "FROM #RefundedTransactions; DROP TABLE #RefundedTransactions;");
					DB.SetCommandTimeout(0);
					// The reader consumes the final SELECT of the batch. Ordinals 0 to 17 follow
					// its column list, not the order of the earlier SELECT INTO.
					using (var SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							RefundTransactions newTrans = new RefundTransactions();
							int lTranID = await DB.SQLGetId(SQLdta, 0);
							int lContactID = await DB.SQLGetId(SQLdta, 1);
							int lAccountID = await DB.SQLGetId(SQLdta, 2);
							newTrans.TransactionID = lTranID;
							newTrans.ContactID = lContactID;
							newTrans.AccountID = lAccountID;
							string lComments = await DB.SQLGetString(SQLdta, 3);
							newTrans.Description = lComments;
							decimal lAmount = await DB.SQLGetDecimal(SQLdta, 4);
							newTrans.Balance = lAmount;
							int lPaymentTypeID = await DB.SQLGetId(SQLdta, 5);
							newTrans.PaymentTypeID = lPaymentTypeID;

							string lPaidBy = await DB.SQLGetString(SQLdta, 6);
							newTrans.PaymentBy = lPaidBy.Trim();

							int lReservationID = await DB.SQLGetId(SQLdta, 7);
							newTrans.ReservationID = lReservationID;
							int lConferenceID = await DB.SQLGetId(SQLdta, 8);
							newTrans.ConferenceID = lConferenceID;

							// refund is filled with the invoice and refund totals, filtered,
							// completed and then stored. newTrans.Balance, the original amount, is
							// what the filters compare against.
							RefundTransactions refund = newTrans;
							// Column 9, the invoiced total, becomes ProcessedAmount.
							decimal lProcessedAmount = await DB.SQLGetDecimal(SQLdta, 9);
							refund.ProcessedAmount = lProcessedAmount;
							decimal lRefundedAmount = await DB.SQLGetDecimal(SQLdta, 10);
							refund.RefundedAmount = lRefundedAmount;
							decimal lAddedCancellationFee = await DB.SQLGetDecimal(SQLdta, 11);
							refund.AddedCancellationFee = lAddedCancellationFee;
							// When nothing is invoiced and no fee was added but money was
							// refunded, the refund counts as processed, negated to match the sign
							// of the balance. For example, RefundedAmount 200 gives
							// ProcessedAmount -200.
							if (refund.ProcessedAmount == 0 && refund.AddedCancellationFee == 0 && refund.RefundedAmount > 0)
								refund.ProcessedAmount = -1 * refund.RefundedAmount;
							// The processed view keeps only rows that are fully settled. A
							// non-zero ProcessedAmount must equal Balance, and a non-zero
							// refunded-plus-fee total must equal -Balance. Example: Balance -200,
							// refunded 150, fee 50 and nothing invoiced: 150 + 50 = 200 equals
							// 200, so the row is kept.
							if (pShowProcessed == true)
							{
								if ((refund.ProcessedAmount != 0 && newTrans.Balance != refund.ProcessedAmount) || ((refund.RefundedAmount + refund.AddedCancellationFee != 0) && ((-1 * newTrans.Balance) != (refund.RefundedAmount + refund.AddedCancellationFee))))
									continue;
								// A row with neither an invoiced nor a refunded amount has nothing
								// processed, so it is left out of the processed view.
								if (refund.ProcessedAmount == 0 && refund.RefundedAmount == 0)
									continue;
							}
							else
							{
								// The pending view drops a row if either completion test matches.
								// Example: Balance -200 and refunded 200 give a derived
								// ProcessedAmount of -200, which equals Balance, so the row is
								// skipped here and shown only in the processed view.
								if ((refund.ProcessedAmount != 0 && newTrans.Balance == refund.ProcessedAmount) || ((refund.RefundedAmount + refund.AddedCancellationFee != 0) && ((-1 * newTrans.Balance) == (refund.RefundedAmount + refund.AddedCancellationFee))))
									continue;
							}
                            // The remaining columns are read only for rows that passed the filter.
                            decimal lRefundAmount = await DB.SQLGetDecimal(SQLdta, 12);
                            refund.RefundAmount = lRefundAmount;
                            decimal lCancellationFee = await DB.SQLGetDecimal(SQLdta, 13);
                            refund.CancellationFee = lCancellationFee;
                            int lRefundMethod = await DB.SQLGetId(SQLdta, 14);
                            refund.RefundMethod = lRefundMethod;
                            DateTime lLastRefunded = await DB.SQLGetDateTime(SQLdta, 15);
                            refund.LastRefunded = lLastRefunded;
                            // A set Refunded flag is shown as "+" in RefundMethodString. When the
                            // flag is not set, the field keeps its initial value.
                            if ((await DB.SQLGetBoolean(SQLdta, 16)))
                                refund.RefundMethodString = "+";
                            decimal lInvoicedCancellationFee= await DB.SQLGetDecimal(SQLdta, 17);
                            refund.InvoicedCancellationFee = lInvoicedCancellationFee;


                            // Each entry starts with an empty RefundedTrans list.
                            refund.RefundedTrans = new List<RefundTransactions>();

							trans.Add(refund);
						}
					}
				}

				// Sorts newest first. In the pending view LastRefunded holds DateCreated, so the
				// order there follows creation time.
				return trans.OrderByDescending(T => T.LastRefunded).ToList();
			}
			catch (Exception ex)
			{
				throw new Exception("Could not Get Refund Transactions", ex);
			}
		}

		/// <summary>
		/// Lists the non-cancelled transactions that refund a payment or charge a cancellation fee
		/// against it, oldest first. The user name is taken as ProcessedBy. Unlike the other
		/// readers, this method has no catch, so database errors reach the caller unwrapped.
		/// </summary>
		public static async Task<List<RefundTransactions>> GetRefundedTransactions(int pPaymentTranID)
		{
			List<RefundTransactions> refundedTrans = new List<RefundTransactions>();
			string lStrSQL = @"SELECT Amount,PaymentTypeID,(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID=T.UserID),ReservationID FROM SdTransactions T WITH (NOLOCK) WHERE ((T.Refund_TransactionID=" + pPaymentTranID.ToString() + ") OR (T.Cancellation_TransactionID=" + pPaymentTranID.ToString() + ")) AND T.Cancel_TransactionID IS NULL ORDER BY T.DateCreated";
			using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
			{
				DB.CreateCommand(lStrSQL);
				DB.SetCommandTimeout(0);
				using (var SQLdta = await DB.ExecuteReader())
				{
					while (await SQLdta.ReadAsync())
					{
						RefundTransactions newTrans = new RefundTransactions();
						decimal lAmount = await DB.SQLGetDecimal(SQLdta, 0);
						newTrans.Balance = lAmount;
						int lPaymentTypeID = await DB.SQLGetId(SQLdta, 1);
						newTrans.PaymentTypeID = lPaymentTypeID;
						string lProcessedBy = await DB.SQLGetString(SQLdta, 2);
						// The user name is joined with a space, so a user with no first or last
						// name gives " ", which trims to an empty string.
						newTrans.ProcessedBy = lProcessedBy.Trim();
						int lReservationID = await DB.SQLGetId(SQLdta, 3);
						newTrans.ReservationID = lReservationID;
						RefundTransactions Refund = newTrans;
						Refund.RefundMethodString = SdlPaymentType.GetPaymentTypeName(Refund.PaymentTypeID);
						// A positive payment type marks an actual refund, and the amount goes to
						// RefundedAmount. Any other value is treated as a cancellation fee and
						// goes to AddedCancellationFee.
						if (Refund.PaymentTypeID > 0)
							Refund.RefundedAmount = Refund.Balance;
						else
							Refund.AddedCancellationFee = Refund.Balance;

						refundedTrans.Add(Refund);
					}
				}
			}

			return refundedTrans;
		}

		/// <summary>
		/// Returns an account's transactions that are not cancelled, not tied to a reservation, not
		/// on any live invoice and not of Refund type, ordered by DateEffective. Commission
		/// expenses are left out unless pShowComm is true. The rows are loaded through a DataSet
		/// and DataTable rather than a reader.
		/// </summary>
		public static async Task<List<DebtorUninvoicedTransactions>> GetDebtorUninvoicedTransactions(int pAccountID, bool pShowComm)
		{
			List<DebtorUninvoicedTransactions> trans = new List<DebtorUninvoicedTransactions>();

			try
			{

                DataTable dt = new DataTable();
                DataSet dataSet = new DataSet();
                string lStrSQL = "SELECT SdTransactions.TransactionID," +
                                                "SdTransactions.DateEffective," +
                                                "(CASE WHEN SdTransactions.ProductID IS NOT NULL THEN " +
                                                        "(SELECT P.Description FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = SdTransactions.ProductID) END) AS ProductDescription," +
                                                "(CASE WHEN SdTransactions.PaymentTypeID IS NOT NULL THEN " +
                                                        "(SELECT PT.Description FROM SdlPaymentTypes PT WITH (NOLOCK) WHERE PT.PaymentTypeID = SdTransactions.PaymentTypeID) END) AS PaymentDescription," +
                                                "(CASE WHEN SdTransactions.LevyID IS NOT NULL THEN " +
                                                        "(SELECT L.Description FROM SdlLevies L WITH (NOLOCK) WHERE L.LevyID = SdTransactions.LevyID) END) AS LevyDescription," +
                                                "SdTransactions.Comments," +
                                                "SdTransactions.Amount " +
                                        "FROM SdTransactions WITH (NOLOCK) " +
                                        "WHERE Cancel_TransactionID IS NULL " +
                                        "AND AccountID=" + pAccountID.ToString() + " " +
                                        "AND ReservationID IS NULL " +
                                        "AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") " +
                                        "AND (SdTransactions.PaymentTypeID IS NULL OR SdTransactions.PaymentTypeID<>" + ((int)PaymentTypeConsts.Refund).ToString() + ")";
				if (!pShowComm) // Correction for Corporate who have commission.
                    lStrSQL += " AND (SdTransactions.ExpenseTypeID IS NULL OR SdTransactions.ExpenseTypeID<>" + ((int)ExpenseTypeConsts.Commissions).ToString() + ")";
                // ORDER BY is appended last so it follows the optional commission filter.
                lStrSQL += " ORDER BY SdTransactions.DateEffective";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lStrSQL);
                    using (var ldbAdap = await DB.CreateAdapter())
                        ldbAdap.Fill(dataSet);
                    // Fill places the single result set in Tables[0].
                    if (dataSet != null && dataSet.Tables != null)
                        dt = dataSet.Tables[0];
                }
                if (dt.Rows != null)
                {
                    // Columns in order: 0 id, 1 effective date, 2 product description, 3 payment
                    // description, 4 levy description, 5 comments, 6 amount.
                    foreach (DataRow row in dt.Rows)
                    {
                        DebtorUninvoicedTransactions newTrans = new DebtorUninvoicedTransactions()
                        {
                            TransactionID = Convert.ToInt32(row[0]),
                            DateEffective = Convert.ToDateTime(row[1])
                        };
                        // The row is classified by the first non-empty description, in the order
                        // product, payment, levy; if none is present, it is a comment.
                        // Convert.ToString turns DBNull into an empty string, so NULL columns fail
                        // the check. Example: product "Breakfast" with comments "Room 4" gives
                        // ProductDesc "Breakfast - Room 4".
                        if (!string.IsNullOrEmpty(Convert.ToString(row[2])))
                        {
                            newTrans.ProductDesc = Convert.ToString(row[2]) + " - " + Convert.ToString(row[5]);
                            newTrans.IsProduct = true;
                            newTrans.LevyDesc = "";
                            newTrans.PaymentDesc = "";
                        }
                        else if (!string.IsNullOrEmpty(Convert.ToString(row[3])))
                        {
                            newTrans.PaymentDesc = Convert.ToString(row[3]) + " - " + Convert.ToString(row[5]);
                            newTrans.IsPayment = true;
                            newTrans.LevyDesc = "";
                            newTrans.ProductDesc = "";
                        }
                        else if (!string.IsNullOrEmpty(Convert.ToString(row[4])))
                        {
                            newTrans.LevyDesc = Convert.ToString(row[4]) + " - " + Convert.ToString(row[5]);
                            newTrans.IsLevy = true;
                            newTrans.ProductDesc = "";
                            newTrans.PaymentDesc = "";
                        }
                        else
                        {
                            // A comment-only row clears every other flag and description, so
                            // exactly one of the Is flags is true for each row.
                            newTrans.IsComment = true;
                            newTrans.LevyDesc = "";
                            newTrans.IsLevy = false;
                            newTrans.PaymentDesc = "";
                            newTrans.IsPayment = false;
                            newTrans.ProductDesc = "";
                            newTrans.IsProduct = false;
                        }
                        newTrans.Comments = Convert.ToString(row[5]);

                        newTrans.Selected = false;
                        newTrans.Amount = Convert.ToDecimal(row[6]);
                        trans.Add(newTrans);
                    }
                }
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load Transactions", ex);
			}

			return trans;
        }

        /// <summary>
        /// A null or empty list returns an empty list without querying. Otherwise the ids form an
        /// IN clause; for example, [5, 9] gives "WHERE TransactionID IN(5, 9)", which is passed to
        /// LoadTransactions. Failures are wrapped with the original as the inner exception.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetTransactions(List<int> pTranIDs)
        {
            if (pTranIDs == null || pTranIDs.Count <= 0)
            {
                return new List<SdhTransactionModel>();
            }
            try
            {
                return await LoadTransactions("WHERE TransactionID IN(" + string.Join(", ", pTranIDs.Select(x => x.ToString()).ToArray()) + ")");
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Transactions", ex);
            }
        }

        /// <summary>
        /// Zeroes both outputs first, so when MayCalculateBalance is false the caller gets 0 and
        /// SdReservations is left untouched. CalcReservationBalance fills the two balances, which
        /// are then written as Currency parameters. The handler is disposed in finally only when
        /// this method opened it; a caller's DB and transaction stay open.
        /// </summary>
        public static void UpdateBalances(int pReservationID, ref decimal pGuestBalance, ref decimal pAccountBalance, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			bool lMyDB = DB == null;

			pGuestBalance = 0;
			pAccountBalance = 0;

			if (!MayCalculateBalance)
				return;

			try
			{
				if (lMyDB)
					DB = DatabaseHandler.GetDatabaseHandler();
				CalcReservationBalance(pReservationID, ref pGuestBalance, ref pAccountBalance, false, DB, pDBTran);

				decimal lLocalGuestBalance = pGuestBalance;
				decimal lLocalAccountBalance = pAccountBalance;
				string lUpdateReservationQuery = @"UPDATE SdReservations SET BalanceGuest=@BalanceGuest,BalanceCompany=@BalanceCompany WHERE ReservationID=" + pReservationID.ToString();
				// Passing pDBTran makes the update part of the caller's transaction, so it commits
				// or rolls back with the caller's other changes.
				DB.CreateCommand(lUpdateReservationQuery, pDBTran);
				DB.AddParameter("@BalanceGuest", DbType.Currency, lLocalGuestBalance, ParameterDirection.Input);
				DB.AddParameter("@BalanceCompany", DbType.Currency, lLocalAccountBalance, ParameterDirection.Input);
				// Blocks on the async call. A failure surfaces as an AggregateException wrapping
				// the database error.
				DB.ExecuteNonQuery().Wait();
			}
			finally
			{
				if (lMyDB && DB != null)
					DB.Dispose();
			}
		}

		/// <summary>
		/// Appends the receipt id in brackets to the given comments and stores the result on the
		/// transaction. For example, "Deposit" with receipt 1042 becomes "Deposit (1042)". The
		/// value is formatted by Tables.SQLString for the Comments column. The handler follows the
		/// same ownership rule as UpdateBalances.
		/// </summary>
		private static async Task updateReceiptID(int pReceiptID, int pTransactionID, string pComments, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			string lUpdateQuery = "UPDATE SdTransactions SET Comments=" + await Tables.SQLString("SdTransactions", "Comments", pComments + " (" + pReceiptID.ToString() + ")", true) + " WHERE TransactionID=" + pTransactionID.ToString();

			bool lMyDB = DB == null;
			try
			{
				if (lMyDB)
					DB = DatabaseHandler.GetDatabaseHandler();
				DB.CreateCommand(lUpdateQuery, pDBTran);
				await DB.ExecuteNonQuery();
			}
			finally
			{
				if (lMyDB)
					DB?.Dispose();
			}
        }
        
        /// <summary>
        /// Resolves two revenue centres through ref parameters. A blank terminal returns at once
        /// and leaves both unchanged. The transaction's centre is only overwritten when a match is
        /// found, and the &lt;= 0 checks below see whatever value the caller passed in, so a
        /// positive incoming value skips the category and terminal fallbacks. Errors are logged,
        /// not thrown.
        /// </summary>
        public static void GetTransRevenueCenter(string pPosTerminal, int pCategoryID, int pSubCategoryID, ref int pRevenueCenrtreID, ref int pMainTerminalRevenueCenrtreID, string pTerminalNo = "")
        {
            // pPosTerminal wins when it is set; pTerminalNo is used only as the fallback.
            string lPosTerminal = !string.IsNullOrEmpty(pPosTerminal) ? pPosTerminal : pTerminalNo;

            // Added error handling for blank POS Terminal
            if (string.IsNullOrEmpty(lPosTerminal))
            {
                return;
            }

            try
            {
                List<CategoryStoragePrinter> lLstTerminalCategories = new List<CategoryStoragePrinter>();
                // Blocks on the async category lookup.
                lLstTerminalCategories = SdhTerminal.GetTerminalCategoryList(lPosTerminal).Result;

                // If categories not found, then revenue will link directly with Terminals revenue centres
                if (lLstTerminalCategories == null || lLstTerminalCategories.Count <= 0)
                {
                    // A terminal with no category setup uses its own revenue group for both
                    // outputs.
                    getTerminalRevenueIDForTrans(lPosTerminal, ref pRevenueCenrtreID);
                    pMainTerminalRevenueCenrtreID = pRevenueCenrtreID;
                    return;
                }

                // First check, if SubCategory is available with Transactions then it is sure that
                // we need to check Revenue centre against SubCategory

                if(pSubCategoryID > 0)
                {
                    // If no terminal category matches pCategoryID, Find returns null and the
                    // property access below throws. The catch logs it, and both outputs keep the
                    // values set so far.
                    CategoryStoragePrinter lCategory = lLstTerminalCategories.Find(T => T.CategoryID == pCategoryID);
                    // A null or empty subcategory list iterates nothing. If several subcategories
                    // match, the last one wins.
                    foreach (TerminalSubCategoryInfo lSubCategory in (lCategory.SubCategories != null && lCategory.SubCategories.Count > 0 ? lCategory.SubCategories : new List<TerminalSubCategoryInfo>()))
                    {
                        if(lSubCategory.SubCategoryID == pSubCategoryID)
                        {
                            pRevenueCenrtreID = lSubCategory.RevenueCentreID;
                        }
                    }
                    if (pRevenueCenrtreID <= 0)
                    {
                        getCategoryRevenueIDForTrans(lLstTerminalCategories, pCategoryID, ref pRevenueCenrtreID);
                        if (pRevenueCenrtreID <= 0)
                            getTerminalRevenueIDForTrans(lPosTerminal, ref pRevenueCenrtreID);
                    }
                }
                else if (pCategoryID > 0)
                {
                    getCategoryRevenueIDForTrans(lLstTerminalCategories, pCategoryID, ref pRevenueCenrtreID);
                    if (pRevenueCenrtreID <= 0)
                        getTerminalRevenueIDForTrans(lPosTerminal, ref pRevenueCenrtreID);
                }
                else if(!string.IsNullOrEmpty(lPosTerminal))
                {
                    getTerminalRevenueIDForTrans(lPosTerminal, ref pRevenueCenrtreID);
                }

                // Get Terminal Revenue.
                if (!string.IsNullOrEmpty(lPosTerminal))
                    getTerminalRevenueIDForTrans(lPosTerminal, ref pMainTerminalRevenueCenrtreID);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not get transactions revenue center ID", ex);
            }
        }

        /// <summary>
        /// Sets the centre from the terminal category's CategoryRevenueCentreID only when the found
        /// category's id is above zero. If no category matches, the resulting exception is caught
        /// and logged, and the ref keeps its value.
        /// </summary>
        private static void getCategoryRevenueIDForTrans(List<CategoryStoragePrinter> pTerminalCats, int pCategoryID, ref int pRevenueCenterID)
        {
            try
            {
                CategoryStoragePrinter lTerminalCat = pTerminalCats.Find(T => T.CategoryID == pCategoryID);

                if (lTerminalCat.CategoryID > 0)
                    pRevenueCenterID = lTerminalCat.CategoryRevenueCentreID;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not getCategoryRevenueIDForTrans", ex);
            }
        }

        private static void getTerminalRevenueIDForTrans(string pPosTerminal, ref int pRevenueCenterID)
        {
            try
            {
                // Looks the terminal up in the cached SdlCache.Terminals by exact TermNo match. If
                // no terminal is found, the ref keeps its incoming value.
                SdhTerminalModel lTerminal = SdlCache.Terminals.Find(T => T.TermNo == pPosTerminal);

                if (lTerminal != null)
                    pRevenueCenterID = lTerminal.RevGroup;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not getTerminalRevenueIDForTrans", ex);
            }
        }

        /// <summary>
        /// Returns 0 for a non-positive group id without calculating. Otherwise it returns the
        /// guest and account balances from calcReservationBalance added together; for example,
        /// guest 120 and account -20 give 100.
        /// </summary>
        public static decimal CalcBalanceOnGroup(int pGroupResID)
        {
            decimal pGuestBalance = 0;
            decimal pAccountBalance = 0;
            if (pGroupResID <= 0)
                return 0;

            calcReservationBalance(pGroupResID, ref pGuestBalance, ref pAccountBalance, true, false, -1, -1, null, null);

            return pGuestBalance + pAccountBalance;
        }
    }
}
