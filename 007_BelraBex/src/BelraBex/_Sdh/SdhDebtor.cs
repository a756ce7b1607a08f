/*
 * Builds debtor ageing rows and loads one account's payments, payment allocations and expenses
 * from the SdTransactions, SxInvoiceTransaction and SdInvoices tables. getDebtors reads rows from
 * a reader the caller has already opened and turns each into a DebtorAgeing. It drops rows whose
 * amount is zero and merges a row into an existing entry for the same debtor. Each async loader
 * builds a fixed SQL string, binds @AccountID (and @ReservationID in the AccOnRes variants) and
 * opens its own handler. It then turns every row into a DebtorTrans and passes it to
 * addPaymentToArray, addPaymentAllocationToArray or addExpenseToArray, taking the returned model
 * as the new pModel. Any failure inside a loader is rethrown as an Exception with a fixed message
 * and the original error as its inner exception.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class SdhDebtor
	{
		/// <summary>
		/// Reads pSQLdta to its end but neither opens nor closes it. Expected columns: 0 account, 1
		/// reservation, 2 contact, 3 and 4 name candidates, 5 group, 6 arrival, 7 and 8 comment
		/// candidates, 9 the amount, 10 account type, 11 and 12 comma lists, 13 display text.
		/// Entries go into pDebtors, which may already hold rows from earlier calls, so repeated
		/// calls with different pAgeing values can fill several buckets of one debtor.
		/// </summary>
		private static void getDebtors(ref System.Collections.Generic.List<DebtorAgeing> pDebtors, IDatabase DB, System.Data.Common.DbDataReader pSQLdta, totAgeing pAgeing, bool pForceGuest)
		{
			while (pSQLdta.Read() == true)
			{
				DebtorAgeing debtor = new DebtorAgeing();

				// Each id getter is awaited synchronously through .Result, so this method blocks
				// the calling thread while reading.
				int accountId = DB.SQLGetId(pSQLdta, 0).Result;
				int reservationId = DB.SQLGetId(pSQLdta, 1).Result;
				int contactId = DB.SQLGetId(pSQLdta, 2).Result;
				// With pForceGuest every row gets AccountID -1. The group, arrival and merge rules
				// below then treat it as a debtor without an account, even when the raw accountId
				// is positive.
				debtor.AccountID = pForceGuest == true ? -1 : accountId;
				debtor.ReservationID = reservationId;
				debtor.ContactID = contactId;
				// Column 3 is used first, then column 4, and "Unspecified" only when both are
				// null.
				debtor.DebtorName = pSQLdta.IsDBNull(3) == true ? (pSQLdta.IsDBNull(4) == true ? "Unspecified" : pSQLdta.GetString(4)) : pSQLdta.GetString(3);
				// Account debtors always show "n/a", while debtors without an account use column
				// 5, or an empty string when it is null.
				debtor.GroupName = debtor.AccountID <= 0 ? (pSQLdta.IsDBNull(5) == true ? "" : pSQLdta.GetString(5)) : "n/a";
				// SqlDateTime.MinValue stands in for "no arrival" both for account debtors and
				// when column 6 is null.
				debtor.Arrival = (debtor.AccountID > 0) ? SqlDateTime.MinValue.Value : (pSQLdta.IsDBNull(6) == true ? SqlDateTime.MinValue.Value : pSQLdta.GetDateTime(6));
				debtor.Comments = pSQLdta.IsDBNull(7) == true ? (pSQLdta.IsDBNull(8) == true ? "" : pSQLdta.GetString(8)) : pSQLdta.GetString(7);

				// Column 9 fills exactly one bucket, chosen by pAgeing. The other buckets stay 0.
				// A pAgeing outside these seven cases sets no bucket at all.
				switch (pAgeing)
				{
					case totAgeing.Balance:
						debtor.Balance = pSQLdta.IsDBNull(9) == true ? 0 : pSQLdta.GetDecimal(9);
						break;

					case totAgeing.Current:
						debtor.Current = pSQLdta.IsDBNull(9) == true ? 0 : pSQLdta.GetDecimal(9);
						break;

					case totAgeing.Days7:
						debtor.Days7 = pSQLdta.IsDBNull(9) == true ? 0 : pSQLdta.GetDecimal(9);
						break;

					case totAgeing.Days30:
						debtor.Days30 = pSQLdta.IsDBNull(9) == true ? 0 : pSQLdta.GetDecimal(9);
						break;

					case totAgeing.Days60:
						debtor.Days60 = pSQLdta.IsDBNull(9) == true ? 0 : pSQLdta.GetDecimal(9);
						break;

					case totAgeing.Days90:
						debtor.Days90 = pSQLdta.IsDBNull(9) == true ? 0 : pSQLdta.GetDecimal(9);
						break;

					case totAgeing.Days120:
						debtor.Days120 = pSQLdta.IsDBNull(9) == true ? 0 : pSQLdta.GetDecimal(9);
						break;
				}

				debtor.AccountTypeID = DB.SQLGetId(pSQLdta, 10).Result;

				// SQLGetString's result is trimmed, then an empty value leaves InvoiceIDs unset.
				// Otherwise the last character is dropped before splitting, so "12,15," yields the
				// entries "12" and "15".
				string invoiceIds = DB.SQLGetString(pSQLdta, 11).Result.Trim();
				if (string.IsNullOrEmpty(invoiceIds) == false)
				{
					debtor.InvoiceIDs = invoiceIds.Substring(0, invoiceIds.Length - 1).Split(',');
				}
				// Same handling as the invoice list: "40,41," gives ReservationIDs "40" and "41",
				// and an empty value leaves the field unset.
				string reservationIds = DB.SQLGetString(pSQLdta, 12).Result.Trim();
				if (string.IsNullOrEmpty(reservationIds) == false)
				{
					debtor.ReservationIDs = reservationIds.Substring(0, reservationIds.Length - 1).Split(',');
				}

				// This tests the raw accountId rather than debtor.AccountID, so a forced guest row
				// with a real account still takes its display text from column 13.
				if (accountId > 0)
				{
					// Every "-  / " run is removed after trimming. What is left is blanked if it
					// equals "-  /", otherwise one trailing "/" or "-" is cut off, so "Acme/"
					// becomes "Acme".
					string debtorDisplayText = DB.SQLGetString(pSQLdta, 13).Result.Trim().Replace("-  / ", "");
					if (string.IsNullOrEmpty(debtorDisplayText) == false)
					{
						if (debtorDisplayText == $"-  /")
						{
							debtorDisplayText = "";
						}
						else if (debtorDisplayText.EndsWith("/") == true || debtorDisplayText.EndsWith("-") == true)
						{
							debtorDisplayText = debtorDisplayText.Substring(0, debtorDisplayText.Length - 1);
						}
					}
					debtor.ContactDisplayText = debtorDisplayText;
				}
				else
				{
					// Debtors without an account reuse column 4, the second name candidate,
					// trimmed, as their display text.
					debtor.ContactDisplayText = DB.SQLGetString(pSQLdta, 4).Result.Trim();
				}

				//do not show the ZER0 balances
				switch (pAgeing)
				{
					// The continue inside this switch applies to the enclosing while loop. A zero
					// amount in the selected bucket therefore skips the row entirely: it is
					// neither merged nor added. GarletorCache.IsZero decides what counts as zero.
					case totAgeing.Balance:
						if (GarletorCache.IsZero(debtor.Balance) == true)
							continue;
						break;

					case totAgeing.Current:
						if (GarletorCache.IsZero(debtor.Current) == true)
							continue;
						break;

					case totAgeing.Days7:
						if (GarletorCache.IsZero(debtor.Days7) == true)
							continue;
						break;

					case totAgeing.Days30:
						if (GarletorCache.IsZero(debtor.Days30) == true)
							continue;
						break;

					case totAgeing.Days60:
						if (GarletorCache.IsZero(debtor.Days60) == true)
							continue;
						break;

					case totAgeing.Days90:
						if (GarletorCache.IsZero(debtor.Days90) == true)
							continue;
						break;

					case totAgeing.Days120:
						if (GarletorCache.IsZero(debtor.Days120) == true)
							continue;
						break;
				}

				//see if account is already loaded
				bool accountAlreadyLoaded = false;
				// Linear search through the list for each row; the first matching entry takes the
				// amounts.
				for (int loop = 0; loop < pDebtors.Count; loop++)
				{
					DebtorAgeing da_loaded = pDebtors[loop];
					// Account debtors match on AccountID alone. Debtors without an account match
					// only another entry without an account that has the same positive
					// ReservationID and the same ContactID. A non-account row with ReservationID 0
					// or less is therefore always added as a new entry.
					if ((debtor.AccountID > 0 && da_loaded.AccountID == debtor.AccountID) || (debtor.AccountID <= 0 && da_loaded.AccountID <= 0 && debtor.ReservationID > 0 && da_loaded.ReservationID == debtor.ReservationID && da_loaded.ContactID == debtor.ContactID))
					{
						//same account
						accountAlreadyLoaded = true;
						// Every bucket is added, not only the selected one. The incoming row holds
						// its amount in a single bucket and zeros elsewhere, so this puts one
						// bucket's amount into the matched entry.
						da_loaded.Current += debtor.Current;
						da_loaded.Days7 += debtor.Days7;
						da_loaded.Days30 += debtor.Days30;
						da_loaded.Days60 += debtor.Days60;
						da_loaded.Days90 += debtor.Days90;
						da_loaded.Days120 += debtor.Days120;
						da_loaded.Balance += debtor.Balance;
						pDebtors[loop] = da_loaded;//needed because was a struct
						break;
					}
				}

				// The first row loaded for a debtor keeps its name, group, comments and lists;
				// later matching rows only add amounts.
				if (accountAlreadyLoaded == false)
				{
					//only add if account is not already loaded
					pDebtors.Add(debtor);
				}
			}
		}

		/// <summary>
		/// Selects payment transactions of pModel.AccountID that have no reservation and no
		/// Cancel_TransactionID. It leaves out any transaction that appears in a non-cancelled,
		/// non-allocated SxInvoiceTransaction row. Rows come ordered by BankDate and are added as
		/// ttPayment items carrying only id, date, comments, amount and reservation.
		/// </summary>
		private static async Task<SdhDebtorModel> getUnprocessedReservations(SdhDebtorModel pModel)
		{
			try
			{
				StringBuilder SQLStr = new StringBuilder();
				SQLStr.Append("SELECT ");
				SQLStr.Append("SdTransactions.TransactionID,");
				SQLStr.Append("SdTransactions.BankDate,");
				SQLStr.Append("SdTransactions.Comments,");
				SQLStr.Append("SdTransactions.Amount,");
				SQLStr.Append("SdTransactions.ReservationID ");
				SQLStr.Append("FROM SdTransactions WITH (NOLOCK) ");
				SQLStr.Append("WHERE SdTransactions.AccountID=@AccountID ");
				SQLStr.Append("AND SdTransactions.ReservationID IS NULL ");
				SQLStr.Append("AND SdTransactions.Cancel_TransactionID IS NULL ");
				SQLStr.Append("AND SdTransactions.PaymentTypeID IS NOT NULL ");
				SQLStr.Append("AND SdTransactions.TransactionID NOT IN ");
				SQLStr.Append("(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) ");
				// SQLBoolean's literal is written into the SQL text; only the account id goes in
				// as a parameter.
				SQLStr.Append("WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ");
				SQLStr.Append("AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ");
				SQLStr.Append("ORDER BY BankDate");

				// The handler is disposed after the reader's using block ends, so the reader is
				// closed before its connection goes away.
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLStr.ToString(), null);
					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync() == true)
						{
							// BankDate is read with GetDateTime directly, so a null there throws
							// and surfaces as the "Could not load payments" exception.
							DebtorTrans paymentItem = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),

								mType = TransType.ttPayment
							};

							// The returned model replaces pModel for the next row and is what the
							// method finally returns.
							pModel = addPaymentToArray(pModel, paymentItem);
						}
					}
				}
			}
			catch (Exception E)
			{
				// The inner exception keeps the original cause; the message does not say which
				// loader failed, since three of them use this same text.
				throw new Exception("Could not load payments", E);
			}

			return pModel;
		}

		/// <summary>
		/// Has the same filters as getUnprocessedReservations, written with NOT EXISTS, and also
		/// reads payment type, refunded amount, the CreditNotePaid flag, refund transaction id and
		/// PosTabID into each ttPayment item.
		/// </summary>
		private static async Task<SdhDebtorModel> loadPayments(SdhDebtorModel pModel)
		{
			try
			{
				StringBuilder SQLStr = new StringBuilder();
				SQLStr.Append("SELECT ");
				SQLStr.Append("SdTransactions.TransactionID,");
				SQLStr.Append("SdTransactions.BankDate,");
				SQLStr.Append("SdTransactions.Comments,");
				SQLStr.Append("SdTransactions.Amount,");
				SQLStr.Append("SdTransactions.ReservationID,");
				SQLStr.Append("SdTransactions.PaymentTypeID,");
				// The refunded amount is 0 when the transaction has no payment type or Refunded is
				// false. Otherwise it is a sum over SdTransactions rows that refer back to this
				// transaction through Refund_TransactionID or Cancellation_TransactionID.
				SQLStr.Append("(CASE WHEN (SdTransactions.PaymentTypeID IS NULL OR SdTransactions.Refunded=" + DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)) OR ((T.Refund_TransactionID IS NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID))) END) ,");
				SQLStr.Append("SdTransactions.CreditNotePaid,");
				SQLStr.Append("SdTransactions.Refund_TransactionID,");
				SQLStr.Append("SdTransactions.PosTabID ");
				SQLStr.Append("FROM SdTransactions WITH (NOLOCK) ");
				SQLStr.Append("WHERE SdTransactions.AccountID=@AccountID ");
				SQLStr.Append("AND SdTransactions.ReservationID IS NULL ");
				SQLStr.Append("AND SdTransactions.Cancel_TransactionID IS NULL ");
				SQLStr.Append("AND SdTransactions.PaymentTypeID IS NOT NULL ");
				SQLStr.Append("AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ");
				SQLStr.Append("ORDER BY BankDate");

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLStr.ToString(), null);
					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync() == true)
						{
							DebtorTrans paymentItem = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),
								mPaymentTypeID = await DB.SQLGetId(SQLdta, 5),

								mType = TransType.ttPayment,
								mRefundedAmount = await DB.SQLGetDecimal(SQLdta, 6),
								mCreditNotePaid = SQLdta.GetBoolean(7),
								mRefundID = await DB.SQLGetId(SQLdta, 8),
								mPosTabID = await DB.SQLGetId(SQLdta, 9)
							};

							pModel = addPaymentToArray(pModel, paymentItem);
						}
					}
				}
			}
			catch (Exception E)
			{
				throw new Exception("Could not load payments", E);
			}

			return pModel;
		}

		/// <summary>
		/// Loads payments of pModel.AccountID booked against pModel.ReservationID instead of those
		/// without a reservation. It uses the same cancel, payment type and allocation filters,
		/// ordered by BankDate, without payment type, refunded amount or PosTabID.
		/// </summary>
		private static async Task<SdhDebtorModel> loadPaymentsAccOnRes(SdhDebtorModel pModel)
		{
			try
			{
				StringBuilder SQLStr = new StringBuilder();
				SQLStr.Append("SELECT ");
				SQLStr.Append("SdTransactions.TransactionID,");
				SQLStr.Append("SdTransactions.BankDate,");
				SQLStr.Append("SdTransactions.Comments,");
				SQLStr.Append("SdTransactions.Amount,");
				SQLStr.Append("SdTransactions.ReservationID,");
				SQLStr.Append("SdTransactions.CreditNotePaid,");
				SQLStr.Append("SdTransactions.Refund_TransactionID ");
				SQLStr.Append("FROM SdTransactions WITH (NOLOCK) ");
				SQLStr.Append("WHERE SdTransactions.AccountID=@AccountID ");
				SQLStr.Append("AND SdTransactions.ReservationID=@ReservationID ");
				SQLStr.Append("AND SdTransactions.Cancel_TransactionID IS NULL ");
				SQLStr.Append("AND SdTransactions.PaymentTypeID IS NOT NULL ");
				SQLStr.Append("AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ");
				SQLStr.Append("ORDER BY BankDate");

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLStr.ToString(), null);

					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
					// Both parameters come from the model, so ReservationID must already be set
					// before this is called.
					DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync() == true)
						{
							DebtorTrans paymentItem = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),

								mType = TransType.ttPayment,
								mCreditNotePaid = await DB.SQLGetBoolean(SQLdta, 5),
								mRefundID = await DB.SQLGetId(SQLdta, 6)
							};

							pModel = addPaymentToArray(pModel, paymentItem);
						}
					}
				}
			}
			catch (Exception E)
			{
				throw new Exception("Could not load account payments", E);
			}

			return pModel;
		}

		/// <summary>
		/// Reads allocated, non-cancelled payment links of invoices that belong to
		/// pModel.AccountID. It filters on the invoice's account and not on the transaction's, and
		/// skips cancelled invoices and cancelled transactions. The amount and date come from the
		/// link row, not from the transaction. Expense transactions pass the filter too but are
		/// still tagged ttPayment. No ORDER BY is given, so row order is up to the database.
		/// </summary>
		private static async Task<SdhDebtorModel> loadPaymentAllocations(SdhDebtorModel pModel)
		{
			try
			{
				StringBuilder SQLStr = new StringBuilder();
				SQLStr.Append("SELECT ");
				SQLStr.Append("SxInvoiceTransaction.TransactionID,");
				SQLStr.Append("SxInvoiceTransaction.InvoiceID,");
				SQLStr.Append("SxInvoiceTransaction.Amount,");
				SQLStr.Append("SdTransactions.Comments,");
				SQLStr.Append("SxInvoiceTransaction.DateCreated,");
				// Same refunded amount expression as in loadPayments, computed against the joined
				// transaction.
				SQLStr.Append("(CASE WHEN (SdTransactions.PaymentTypeID IS NULL OR SdTransactions.Refunded=" + DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)) OR ((T.Refund_TransactionID IS NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID))) END) ,");
				SQLStr.Append("SdTransactions.PosTabID ");
				SQLStr.Append("FROM SxInvoiceTransaction WITH (NOLOCK) ");
				SQLStr.Append("INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID ");
				SQLStr.Append("INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID ");
				SQLStr.Append("WHERE SdInvoices.AccountID=@AccountID ");
				SQLStr.Append("AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ");
				SQLStr.Append("AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ");
				SQLStr.Append("AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " ");
				SQLStr.Append("AND SdTransactions.Cancel_TransactionID IS NULL ");
				SQLStr.Append("AND (SdTransactions.PaymentTypeID IS NOT NULL OR  (SdTransactions.ExpenseTypeID IS NOT NULL)) ");
				SQLStr.Append("AND IsAllocated=" + DatabaseHandler.SQLBoolean(true));

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLStr.ToString(), null);
					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync() == true)
						{
							DebtorTrans transityItem = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mInvoiceID = await DB.SQLGetId(SQLdta, 1),
								mAmount = await DB.SQLGetDecimal(SQLdta, 2),
								mDescription = await DB.SQLGetString(SQLdta, 3),
								mDate = await DB.SQLGetDateTime(SQLdta, 4),

								mType = TransType.ttPayment,
								mRefundedAmount = await DB.SQLGetDecimal(SQLdta, 5),
								mPosTabID = await DB.SQLGetId(SQLdta, 6)
							};

							// Allocation rows go through addPaymentAllocationToArray rather than
							// addPaymentToArray.
							pModel = addPaymentAllocationToArray(pModel, transityItem);
						}
					}
				}
			}
			catch (Exception E)
			{
				throw new Exception("Could not load payments", E);
			}

			return pModel;
		}

		/// <summary>
		/// Same link query as loadPaymentAllocations, narrowed to transactions booked on
		/// pModel.ReservationID. It reads neither the refunded amount nor PosTabID.
		/// </summary>
		private static async Task<SdhDebtorModel> loadPaymentAllocationsAccOnRes(SdhDebtorModel pModel)
		{
			try
			{
				StringBuilder SQLStr = new StringBuilder();
				SQLStr.Append("SELECT ");
				SQLStr.Append("SxInvoiceTransaction.TransactionID,");
				SQLStr.Append("SxInvoiceTransaction.InvoiceID,");
				SQLStr.Append("SxInvoiceTransaction.Amount,");
				SQLStr.Append("SdTransactions.Comments,");
				SQLStr.Append("SxInvoiceTransaction.DateCreated ");
				SQLStr.Append("FROM SxInvoiceTransaction WITH (NOLOCK) ");
				SQLStr.Append("INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID ");
				SQLStr.Append("INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID ");
				SQLStr.Append("WHERE SdInvoices.AccountID=@AccountID ");
				SQLStr.Append("AND SdTransactions.ReservationID=@ReservationID ");
				SQLStr.Append("AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ");
				SQLStr.Append("AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ");
				SQLStr.Append("AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " ");
				SQLStr.Append("AND SdTransactions.Cancel_TransactionID IS NULL ");
				SQLStr.Append("AND (SdTransactions.PaymentTypeID IS NOT NULL OR  (SdTransactions.ExpenseTypeID IS NOT NULL)) ");
				SQLStr.Append("AND IsAllocated=" + DatabaseHandler.SQLBoolean(true));

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLStr.ToString(), null);

					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);

					DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync() == true)
						{
							DebtorTrans transityItem = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mInvoiceID = await DB.SQLGetId(SQLdta, 1),
								mAmount = await DB.SQLGetDecimal(SQLdta, 2),
								mDescription = await DB.SQLGetString(SQLdta, 3),
								mDate = await DB.SQLGetDateTime(SQLdta, 4),

								mType = TransType.ttPayment
							};

							pModel = addPaymentAllocationToArray(pModel, transityItem);
						}
					}
				}
			}
			catch (Exception E)
			{
				// Shares its message with loadPaymentsAccOnRes, so the inner exception is the only
				// way to tell them apart.
				throw new Exception("Could not load account payments", E);
			}

			return pModel;
		}

		/// <summary>
		/// Loads expense transactions of pModel.AccountID that have no reservation and no
		/// Cancel_TransactionID. As with the payment loaders, it excludes those linked to a
		/// non-cancelled, non-allocated SxInvoiceTransaction row. Dates come from DateEffective,
		/// not BankDate, and the rows are ordered by it. Each row becomes a ttExpense item with the
		/// expense type and PosTabID.
		/// </summary>
		private static async Task<SdhDebtorModel> loadExpenses(SdhDebtorModel pModel)
		{
			try
			{
				StringBuilder SQLStr = new StringBuilder();
				SQLStr.Append("SELECT ");
				SQLStr.Append("SdTransactions.TransactionID,");
				SQLStr.Append("SdTransactions.DateEffective,");
				SQLStr.Append("SdTransactions.Comments,");
				SQLStr.Append("SdTransactions.Amount,");
				SQLStr.Append("SdTransactions.ReservationID,");
				SQLStr.Append("SdTransactions.CreditNotePaid,");
				SQLStr.Append("SdTransactions.ExpenseTypeID,");
				SQLStr.Append("SdTransactions.PosTabID ");
				SQLStr.Append("FROM SdTransactions WITH (NOLOCK) ");
				SQLStr.Append("WHERE SdTransactions.AccountID=@AccountID ");
				SQLStr.Append("AND SdTransactions.ReservationID IS NULL ");
				SQLStr.Append("AND SdTransactions.Cancel_TransactionID IS NULL ");
				SQLStr.Append("AND SdTransactions.ExpenseTypeID IS NOT NULL ");
				SQLStr.Append("AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ");
				SQLStr.Append("ORDER BY DateEffective");

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLStr.ToString(), null);
					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync() == true)
						{
							DebtorTrans expenseItem = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),
								mCreditNotePaid = SQLdta.GetBoolean(5),
								mExpenseTypeID = await DB.SQLGetId(SQLdta, 6),
								mPosTabID = await DB.SQLGetId(SQLdta, 7),
								mType = TransType.ttExpense
							};

							pModel = addExpenseToArray(pModel, expenseItem);
						}
					}
				}
			}
			catch (Exception E)
			{
				throw new Exception("Could not load expenses", E);
			}

			return pModel;
		}

		/// <summary>
		/// Expense counterpart of loadPaymentsAccOnRes: expenses of the account booked on
		/// pModel.ReservationID, ordered by DateEffective. It reads neither the expense type nor
		/// PosTabID.
		/// </summary>
		private static async Task<SdhDebtorModel> loadExpensesAccOnRes(SdhDebtorModel pModel)
		{
			try
			{
				StringBuilder SQLStr = new StringBuilder();
				SQLStr.Append("SELECT ");
				SQLStr.Append("SdTransactions.TransactionID,");
				SQLStr.Append("SdTransactions.DateEffective,");
				SQLStr.Append("SdTransactions.Comments,");
				SQLStr.Append("SdTransactions.Amount,");
				SQLStr.Append("SdTransactions.ReservationID,");
				SQLStr.Append("SdTransactions.CreditNotePaid ");
				SQLStr.Append("FROM SdTransactions WITH (NOLOCK) ");
				SQLStr.Append("WHERE SdTransactions.AccountID=@AccountID ");
				SQLStr.Append("AND SdTransactions.ReservationID=@ReservationID ");
				SQLStr.Append("AND SdTransactions.Cancel_TransactionID IS NULL ");
				SQLStr.Append("AND SdTransactions.ExpenseTypeID IS NOT NULL ");
				SQLStr.Append("AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ");
				SQLStr.Append("ORDER BY DateEffective");

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLStr.ToString(), null);
					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
					DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync() == true)
						{
							DebtorTrans expenseItem = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),
								mCreditNotePaid = SQLdta.GetBoolean(5),

								mType = TransType.ttExpense
							};

							// Expenses are added through addExpenseToArray, keeping them apart
							// from the payment lists.
							pModel = addExpenseToArray(pModel, expenseItem);
						}
					}
				}
			}
			catch (Exception E)
			{
				throw new Exception("Could not load account expenses", E);
			}

			return pModel;
		}
	}
}
