/*
 * Sets up the first accounting export, numbered 1, as of a cutoff date. Inside one database
 * transaction it runs a fixed sequence of UPDATE statements that stamp Pastel_ExportID with 0 or 1
 * on invoices, transactions, invoice-transaction links and goods records. It then inserts the
 * export header row. Most statements only touch rows whose Pastel_ExportID is still NULL, so the
 * order of the statements decides which tag a row ends up with. Once the transaction is committed,
 * UpdateBalances runs for the same export ID.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Data.SqlClient;
using Infrastructure.Common.Enums;
using Logging;
using Infrastructure.Common;
using System.Security.Authentication;

using static DatabaseHandlers.DatabaseHandler;

namespace BelraBex
{
	public partial class SdlAccountingExports
	{
        #region Private Properties

        /// <summary>
        /// These flags and IDs are static, so one value is shared by every caller in the process
        /// rather than held per instance.
        /// </summary>
        private static bool mIsPost { get; set; }

        private static bool mRePost { get; set; }

        private static long mOldAccTaxTypeID { get; set; }

        private static long mOldTaxTypeID { get; set; }

        private static long mOldLongTaxTypeID { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cuts a name to at most 100 characters: a 150-character name returns its first 100, and a
        /// shorter name comes back unchanged. pName must not be null, because Length is read on it
        /// directly.
        /// </summary>
        private static string trimName(string pName)
		{
			if(pName.Length > 100)
			{
				pName = pName.Substring(0, 100);
			}

			return pName;
		}

		#endregion

		#region Public Methods

		public static async Task<bool> Create(DateTime pDateCreated, int pUserID)
		{
			// When DBUtils.Exists returns true for SdlAccountingExports, nothing is tagged or
			// inserted, so a repeat call returns true without touching any rows.
			if(await BelraBex.DBUtils.Exists("SdlAccountingExports", ""))
			{
				return true;
			}

			bool yReturn = false;

			DbTransaction trans = null;

			// The value 1 serves as the tag written by several statements, as the
			// AccountingExportID of the header row and as the argument to UpdateBalances.
			var exportID = 1;

			using(IDatabase DB = DatabaseHandler.GetDatabaseHandler())
			{
				try
				{
					// Every statement below runs on this transaction, so the tags and the header
					// row are committed together or not at all.
					trans = await DB.BeginTransaction();
					// Uncancelled invoices up to the cutoff that have neither a reservation nor an
					// account get 0 first. The allocation pass that follows only picks NULL rows,
					// so these invoices can never receive 1.
					string sCommText = "UPDATE SdInvoices SET Pastel_ExportID=0 WHERE Pastel_ExportID IS NULL AND IssueDate<= @Date AND ReservationID IS NULL AND AccountID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(false);
					DB.CreateCommand(sCommText, trans);
					// The command and its timeout are set again before each statement, and @Date
					// is added again to every statement that uses it.
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					//allocate invoices to accounts, where the transactions have been posted and the invoice have a values
					//The AccountBalance update assumes that only invoice transactions that are equal to 0 are included into accounts
					sCommText = @"WITH InvoiceTotal AS (
									SELECT 
										InvoiceID, 
										SUM(Amount) AS TotalAmount
									FROM SxInvoiceTransaction WITH (NOLOCK)
									WHERE IsCancelled = 0 
										AND (IsAllocated = 0 
												 OR (IsAllocated = 1 AND DateCreated <= @Date 
																	 AND TransactionID IN (SELECT TransactionID 
																							FROM SdTransactions  WITH (NOLOCK)
																							WHERE (ExpenseTypeID IS NOT NULL AND DateEffective <= @Date) 
																								 OR (PaymentTypeID IS NOT NULL AND BankDate <= @Date))))
									GROUP BY InvoiceID
								),
							TransactionTotal AS (
									SELECT SUM(Amounts.Amount) AS TotalAmount,AccountID, ReservationID, ContactID FROM 
										(SELECT 
										AccountID, 
										(CASE WHEN (AccountID IS NOT NULL) THEN (SELECT NULL) ELSE (SELECT ReservationID) END) AS ReservationID, 
										(CASE WHEN (AccountID IS NOT NULL) THEN (SELECT NULL) ELSE (SELECT ContactID) END) AS ContactID, 
										(Amount)
										FROM SdTransactions WITH (NOLOCK)
										WHERE Cancel_TransactionID IS NULL 
											AND ((PaymentTypeID IS NULL AND DateEffective <= @Date) 
												 OR (PaymentTypeID IS NOT NULL AND BankDate <= @Date))
										) Amounts
									GROUP BY AccountID, ReservationID, ContactID
							)
							UPDATE SdInvoices
							SET SdInvoices.Pastel_ExportID = 1
							FROM SdInvoices
							LEFT JOIN InvoiceTotal it 
										ON it.InvoiceID = SdInvoices.InvoiceID
							LEFT JOIN TransactionTotal tt
										ON ((tt.AccountID IS NOT NULL AND SdInvoices.AccountID = tt.AccountID)
										 OR (SdInvoices.AccountID is null and ISNULL(SdInvoices.ReservationID, -1) = ISNULL(tt.ReservationID, -1)
										 AND ISNULL(SdInvoices.ContactID, -1) = ISNULL(tt.ContactID, -1)))
							WHERE SdInvoices.Pastel_ExportID IS NULL
								AND SdInvoices.IssueDate <= @Date
								AND SdInvoices.IsCancelled = 0
								AND it.TotalAmount <> 0
								AND tt.TotalAmount <> 0;";
					// Gives 1 to NULL, uncancelled invoices up to the cutoff whose qualifying
					// links sum to non-zero and whose owner's transaction total up to the cutoff
					// is also non-zero. The owner is the account, or the reservation and contact
					// pair when there is no account; ISNULL(...,-1) makes two NULL IDs match. For
					// example, an invoice with links of 100 and -100 sums to 0, stays NULL here
					// and gets 0 in the date pass.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					//tag transactions belonging to the invoices
					sCommText = @"UPDATE SdTransactions SET Pastel_ExportID=0 " +
								"WHERE Pastel_ExportID IS NULL " +
									"AND Cancel_transactionID IS NULL " +
									"AND SdTransactions.TransactionID IN " +
										"(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.InvoiceID IN " +
											  "(SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID=" + exportID.ToString() + ") AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)))";
					// Transactions reached through uncancelled links of invoices tagged 1 get 0,
					// provided each link is unallocated or was allocated on or before the cutoff.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					//tag invoices by date
					sCommText = "UPDATE SdInvoices SET Pastel_ExportID=0 WHERE Pastel_ExportID IS NULL AND IssueDate<=@Date AND IsCancelled=" + DatabaseHandler.SQLBoolean(false);
					// All remaining uncancelled invoices up to the cutoff get 0, including those
					// the allocation pass skipped. Invoices issued after the cutoff stay NULL.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					//tag cancelled invoices
					sCommText = "UPDATE SdInvoices SET Pastel_ExportID=0 WHERE Pastel_ExportID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(true);
					// Cancelled invoices get 0 whatever their date, so this statement needs no
					// @Date parameter.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					await DB.ExecuteNonQuery();

					//tag invoice transactions belonging to the invoices
					sCommText = @"UPDATE SxInvoiceTransaction SET Pastel_ExportID=0 " +
												"WHERE Pastel_ExportID IS NULL " +
													"AND SxInvoiceTransaction.InvoiceID IN " +
														"(SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID=0)";
					// Every link of an invoice tagged 0 gets 0. Links of invoices tagged 1 are
					// left NULL by this step.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					await DB.ExecuteNonQuery();

					//tag transactions belonging to the invoices
					sCommText = "UPDATE SdTransactions SET Pastel_ExportID=0 " +
									"WHERE Pastel_ExportID IS NULL " +
										"AND Cancel_transactionID IS NULL " +
										"AND SdTransactions.TransactionID IN " +
											"(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.InvoiceID IN " +
												  "(SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID=0))";
					// Uncancelled transactions behind uncancelled links of invoices tagged 0 get
					// 0.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					await DB.ExecuteNonQuery();

					sCommText = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=0 " +
												"WHERE Pastel_ExportID IS NULL " +
													"AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
													"AND SxInvoiceTransaction.TransactionID IN " +
														"(SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.Pastel_ExportID=0)";
					// This works in the reverse direction: an uncancelled link still NULL whose
					// transaction now holds 0 gets 0, even when its invoice holds 1 or is still
					// NULL.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					await DB.ExecuteNonQuery();

					//tag payments by bank date
					sCommText = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString() + " " +
								"WHERE Pastel_ExportID IS NULL " +
									"AND Cancel_transactionID IS NULL " +
									"AND PaymentTypeID IS NOT NULL " +
									"AND DateEffective>@Date " +
									"AND BankDate<=@Date";
					// Payments banked by the cutoff but effective after it get 1. With a cutoff of
					// 31 March, a payment effective 2 April and banked 30 March is tagged here.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					//tag internal payments
					sCommText = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString() + " " +
								"WHERE Pastel_ExportID IS NULL " +
									"AND Cancel_transactionID IS NULL " +
									"AND PaymentTypeID IS NOT NULL " +
									"AND BankDate<=@Date " +
									"AND SdTransactions.TransactionID IN " +
										"(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.InvoiceID IN " +
										  "((SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND (SdInvoices.IssueDate > @Date OR SdInvoices.Pastel_ExportID = 1))))";
					// Payments banked by the cutoff that are linked to uncancelled invoices either
					// issued after the cutoff or tagged 1 get 1.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					sCommText = @"WITH SumAmounts AS (SELECT SUM(Amounts.Amount) AS TotalAmount,AccountID, ReservationID, ContactID FROM
													(SELECT 
													AccountID, 
													(CASE WHEN (AccountID IS NOT NULL) THEN (SELECT NULL) ELSE (SELECT ReservationID) END) AS ReservationID, 
													(CASE WHEN (AccountID IS NOT NULL) THEN (SELECT NULL) ELSE (SELECT ContactID) END) AS ContactID, 
													(Amount)
													FROM SdTransactions WITH (NOLOCK)
													WHERE Cancel_TransactionID IS NULL 
														AND ((PaymentTypeID IS NULL AND DateEffective <= @Date) 
																OR (PaymentTypeID IS NOT NULL AND BankDate <= @Date))
													) Amounts
													GROUP BY AccountID, ReservationID, ContactID
									)
									UPDATE SdTransactions
									SET SdTransactions.Pastel_ExportID = {0}
									FROM SdTransactions WITH (NOLOCK)
									LEFT JOIN sxinvoicetransaction sxi  WITH (NOLOCK)
											ON sxi.transactionid = SdTransactions.Transactionid 
											AND sxi.iscancelled = {1}
									LEFT JOIN SdReservations sr  WITH (NOLOCK)
											ON sr.ReservationID = SdTransactions.ReservationID
									LEFT JOIN SumAmounts SA WITH (NOLOCK)
											ON ((SdTransactions.AccountID IS NOT NULL AND SA.AccountID = SdTransactions.AccountID)
												 OR (SA.AccountID is null and ISNULL(SA.ReservationID, -1) = ISNULL(SdTransactions.ReservationID, -1)
												 AND ISNULL(SA.ContactID, -1) = ISNULL(SdTransactions.ContactID, -1)))
									WHERE SdTransactions.Pastel_ExportID IS NULL
									AND SdTransactions.Cancel_transactionID IS NULL
									AND SdTransactions.PaymentTypeID IS NOT NULL
									AND SdTransactions.BankDate <= @Date
									AND (SdTransactions.AccountID IS NOT NULL OR SdTransactions.ReservationID IS NOT NULL)
									AND sxi.transactionid IS NULL
									AND (SdTransactions.ReservationID IS NULL OR sr.IsActive = {2})
									AND SA.TotalAmount <> 0;";
					// The placeholders are filled as {0} = exportID, {1} = the SQL form of false
					// and {2} = the SQL form of true. The statement tags a payment 1 when it has
					// no uncancelled link, is banked by the cutoff, belongs to an account or to an
					// active reservation, and its owner group's total up to the cutoff is
					// non-zero.
					DB.CreateCommand(string.Format(sCommText, exportID, DatabaseHandler.SQLBoolean(false), DatabaseHandler.SQLBoolean(true)), trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					// Goods-received headers dated up to the cutoff get 0.
					sCommText = "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID=0 WHERE Pastel_ExportID IS NULL AND DateTimeReceived<=@Date";
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					// Goods-returned details dated up to the cutoff get exportID, unlike the
					// received headers above, which get 0.
					sCommText = "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID=" + exportID.ToString() + " WHERE Pastel_ExportID IS NULL AND DateReturned<=@Date";
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					string sExtraFilter = "";

					//tag all transactions (loose not invoices transactions) by date before the specified date
					sCommText = "UPDATE SdTransactions SET Pastel_ExportID=0 " +
													"WHERE Pastel_ExportID IS NULL " +
													"AND Cancel_transactionID IS NULL " +
													"AND DateEffective<=@Date " +
													"AND TransactionID NOT IN " +
														"(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") " +
													"AND ((PaymentTypeID IS NULL) OR (PaymentTypeID IS NOT NULL AND BankDate<=@Date))" + sExtraFilter;
					// Transactions that appear in no uncancelled link and are effective by the
					// cutoff get 0. A payment must also be banked by the cutoff, so a payment
					// effective 31 March but banked 2 April stays NULL.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					//tag all expense transactions
					sCommText = "UPDATE SdTransactions SET Pastel_ExportID=0 " +
												"WHERE Pastel_ExportID IS NULL " +
													"AND Cancel_transactionID IS NULL " +
													"AND DateEffective<=@Date " +
													"AND (SdTransactions.ExpenseTypeID=" + ((int)Sdl.ExpenseTypeEnum.GoodsReceived).ToString() + " OR SdTransactions.ExpenseTypeID=" + ((int)Sdl.ExpenseTypeEnum.GoodsReturned).ToString() + " OR SdTransactions.ExpenseTypeID=" + ((int)Sdl.ExpenseTypeEnum.GoodsTraded).ToString() + " OR SdTransactions.ExpenseTypeID=" + ((int)Sdl.ExpenseTypeEnum.StockCheckedIn).ToString() + ")" + sExtraFilter;
					// The four stock-related expense types get 0 when effective by the cutoff,
					// whether or not they are linked to an invoice.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					//tag credit note interests expenses
					sCommText = "UPDATE SdTransactions SET Pastel_ExportID=0 " +
												"WHERE Pastel_ExportID IS NULL " +
													"AND Cancel_transactionID IS NULL " +
													"AND DateEffective<=@Date " +
													"AND SdTransactions.ExpenseTypeID=" + ((int)Sdl.ExpenseTypeEnum.Interests).ToString() + " " +
													"AND SdTransactions.CreditNote_InvoiceID IN " +
														"(SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.Pastel_ExportID > 0 AND I.Pastel_ExportID <= " + exportID.ToString() + ")" + sExtraFilter;
					// Interest expenses get 0 when their credit-note invoice holds a tag above 0
					// and at most exportID. With exportID 1, that means only credit notes tagged
					// 1.
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					await DB.ExecuteNonQuery();

					// Links to uncancelled payments get 0 when their invoice has exactly one
					// uncancelled link. This statement has no NULL or date condition, so it also
					// rewrites links that were already tagged.
					sCommText = "update X set Pastel_ExportID=0 from SxInvoiceTransaction X inner join SdTransactions T on X.TransactionID=T.TransactionID where X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and T.PaymentTypeID is not null and T.Cancel_TransactionID is null and X.InvoiceID in (select SxInvoiceTransaction.InvoiceID from SxInvoiceTransaction where SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " group by SxInvoiceTransaction.InvoiceID having COUNT(*) = 1)";
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					await DB.ExecuteNonQuery();

					// The header row stores the cutoff as DateClosed and all totals as 0.
					// DateCreated is taken from Methods.GetCurrentDate rather than from
					// pDateCreated.
					sCommText = "INSERT INTO SdlAccountingExports (AccountingExportID,DateClosed,UserID,OpenBalance,Sales,Payments,Expenses,CloseBalance,DateCreated) " +
									"SELECT " + exportID.ToString() + ",@Date," + pUserID.ToString() + ",0,0,0,0,0,@DateCreated";
					DB.CreateCommand(sCommText, trans);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@Date", DbType.DateTime, pDateCreated);
					DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate());
					// The result is true only when the insert reports exactly one affected row.
					yReturn = (await DB.ExecuteNonQuery() == 1);

					// A commit happens only after the single header row went in. Otherwise the
					// rollback undoes every tag written above, and UpdateBalances is skipped
					// because yReturn stays false.
					if(trans != null)
					{
						if(yReturn == true)
						{
							trans.Commit();
						}
						else
						{
							trans.Rollback();
						}
					}
				}
				catch(Exception Ex)
				{
					// The log entry is written against SdlCache.ActiveVenue.VenueID. A rollback is
					// tried only while the transaction still reports a connection, and any
					// exception makes the method return false.
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception_GeneralERROR, "", Ex);

					if(trans?.Connection != null)
					{
						trans.Rollback();
					}

					return false;
				}
				finally
				{
					// This runs on every path, including the early return from the catch block.
					trans?.Dispose();
				}
			}


			//update balances afterwards
			if(yReturn)
			{
                // This runs after the using block has released the database handle, so the balance
                // update is outside the transaction. If it reports false, the committed tags and
                // header row stay in place, and its first tuple item becomes the method's result.
                var updateToPost = await UpdateBalances(exportID, null);

                yReturn = updateToPost.Item1;
			}

			//return
			return yReturn;
		}

        #endregion
    }
}
