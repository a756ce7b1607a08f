/*
 * Builds one ReservationAllocateDetails for a reservation and a single debtor, chosen as the
 * account when pAccountID is above zero and otherwise as the contact. It fills the lists in a
 * fixed order over one database handle: invoices with their summed totals, then payments,
 * expenses, payment allocations, and, only when IsStatement is set, a second expense list and paid
 * commissions. Each query is built by string concatenation, run through CreateCommand and
 * ExecuteReader, and its reader is fully read and disposed before the next command is created. Any
 * failure along the way surfaces as one wrapped exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using System.Data;
using Infrastructure.Common.Enums;

namespace BelraBex
{
	public partial class SdhDebtor
	{
		/// <summary>
		/// Static and stateless, so each call opens its own handler and returns a new result
		/// object; the three IDs are inserted into the SQL text as integers.
		/// </summary>
		public static async Task<ReservationAllocateDetails> LoadGuestDebtorDetailsWebForReservation(int pResID, int pContactID, int pAccountID)
		{
			// Created before the try block so that every list the queries fill hangs off the same
			// object that is returned at the end.
			ReservationAllocateDetails pResAllocDetails = new ReservationAllocateDetails();
			try
			{
				// The single handler serves every query below and is disposed when this block
				// ends, including when a query throws.
				using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
				{
					// Invoices
					pResAllocDetails.DebtorInvoices = new List<DebtorInvoice>();
					// Reads one row per uncancelled invoice of the reservation, ordered by
					// IssueDate. The correlated sums split the invoice's uncancelled links into
					// charges (transactions with neither a payment nor an expense type), payments
					// and expenses, while Total adds every uncancelled link whose IsAllocated is
					// false. Payments, Expenses and Total fall back to 0 through IsNULL, but
					// Charges does not. The debtor filter follows pAccountID: with pAccountID 0
					// and pContactID 57 the clause becomes "SdInvoices.ContactID = 57".
					string SQL = "SELECT SdInvoices.InvoiceID,SdInvoices.IssueDate,SdInvoices.Comments,(SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL) AS Charges,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NOT NULL), 0) AS Payments,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.ExpenseTypeID IS NOT NULL), 0) AS Expenses,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND i.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID), 0) AS Total,SdReservations.DateArrival,SdReservations.DateDepart,(ISNULL(C.FirstName,'') + ' ' + C.LastName),SdInvoices.ReservationID,A.Name,SdReservations.Voucher,(SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.CreditNote_InvoiceID = SdInvoices.InvoiceID AND SdTransactions.Cancel_TransactionID IS NULL) FROM SdInvoices WITH (NOLOCK) " +
						" FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID=SdReservations.Agent_AccountID FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID " +
						" WHERE SdInvoices.ReservationID = " + pResID.ToString() + " AND " + ((pAccountID > 0) ? "SdInvoices.AccountID = " + pAccountID.ToString() : "SdInvoices.ContactID = " + pContactID.ToString()) + " AND SdInvoices.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " ORDER BY SdInvoices.IssueDate";

					// CreateCommand must come before ExecuteReader, since the reader runs whatever
					// command the handler currently holds.
					DB.CreateCommand(SQL);
					using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							// Field ordinals follow the SELECT order: column 11 is the agent
							// account's name and column 13 is the uncancelled credit-note
							// transaction for the invoice. A missing arrival or departure date
							// becomes SqlDateTime.MinValue rather than a null.
							DebtorInvoice DbrInv = new DebtorInvoice
							{
								mInvoiceID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mCharges = await DB.SQLGetDecimal(SQLdta, 3),
								mPayments = await DB.SQLGetDecimal(SQLdta, 4),
								mExpenses = await DB.SQLGetDecimal(SQLdta, 5),
								mTotal = await DB.SQLGetDecimal(SQLdta, 6),
								mArrivalDate = ((await SQLdta.IsDBNullAsync(7) == true) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : SQLdta.GetDateTime(7)),
								mDateDeparture = ((await SQLdta.IsDBNullAsync(8) == true) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : SQLdta.GetDateTime(8)),
								mGuestName = await DB.SQLGetString(SQLdta, 9),
								mReservationID = await DB.SQLGetId(SQLdta, 10),
								mPayResp = await DB.SQLGetString(SQLdta, 11),
								mVoucher = await DB.SQLGetString(SQLdta, 12),
								mCreditNoteTransID = await DB.SQLGetId(SQLdta, 13)
							};
							pResAllocDetails.DebtorInvoices.Add(DbrInv);
						}
					}

					// Payments
					pResAllocDetails.DebtorPayments = new List<DebtorTrans>();
					// Payments are uncancelled transactions of the reservation that have a
					// PaymentTypeID, ordered by BankDate. Unlike the invoice query, the contact
					// branch also requires AccountID IS NULL, so contact-level reads leave out
					// account transactions. A transaction is skipped when an uncancelled invoice
					// link with IsAllocated false exists for it. Column 7 sums the uncancelled
					// refund or cancellation transactions that point back at this payment, under
					// the same link exclusion, and is NULL when none exist.
					SQL = "SELECT SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid,SdTransactions.PaymentTypeID,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID) AND T.Cancel_TransactionID IS NULL AND NOT EXISTS(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID=T.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) " +
						" FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = " + pResID.ToString() + " AND " +
						((pAccountID > 0) ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") +
						" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND NOT EXISTS(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") ORDER BY BankDate";
					DB.CreateCommand(SQL);
					using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							// Every row from this query is tagged as a receipt, whatever its
							// payment type.
							pResAllocDetails.DebtorPayments.Add(new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),
								mCreditNotePaid = await DB.SQLGetBoolean(SQLdta, 5),
								mPaymentTypeID = await DB.SQLGetId(SQLdta, 6),
								mRefundedAmount = await DB.SQLGetDecimal(SQLdta, 7),
								mType = TransType.Receipt
							});
						}
					}

					// Do expenses
					pResAllocDetails.DebtorExpenses = new List<DebtorTrans>();
					// Same debtor filter and link exclusion as the payments query, here written as
					// NOT IN, but selecting transactions that have an ExpenseTypeID, ordered by
					// DateEffective.
					SQL = "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid,SdTransactions.ExpenseTypeID " +
						" FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = " + pResID.ToString() +
						" AND " + ((pAccountID > 0) ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") +
						" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") ORDER BY DateEffective";
					DB.CreateCommand(SQL);
					using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							// CreditNotePaid is read with GetBoolean directly instead of the
							// handler helper, so a NULL in that column throws here and ends up in
							// the catch below.
							pResAllocDetails.DebtorExpenses.Add(new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),
								mCreditNotePaid = SQLdta.GetBoolean(5),
								mExpenseTypeID = await DB.SQLGetId(SQLdta, 6),
								mType = TransType.Expense
							});
						}
					}

					// Payments Allocations
					pResAllocDetails.PaymentAllocations = new List<DebtorTrans>();
					// Collects uncancelled links that are marked as both payment and allocated on
					// the reservation's uncancelled invoices, for payment or expense transactions.
					// The debtor filter matches the invoice query and has no AccountID IS NULL
					// check. The query has no ORDER BY, so the rows come back in no guaranteed
					// order.
					SQL = "SELECT SxInvoiceTransaction.TransactionID,SxInvoiceTransaction.InvoiceID,SxInvoiceTransaction.Amount,SdTransactions.Comments,SdTransactions.ExpenseTypeID " +
						" FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID" +
						" WHERE SdInvoices.ReservationID=" + pResID.ToString() + " AND " +
						((pAccountID > 0) ? "SdInvoices.AccountID=" + pAccountID.ToString() : "SdInvoices.ContactID=" + pContactID.ToString()) +
						" AND SdInvoices.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
						" AND SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.PaymentTypeID IS NOT NULL OR " +
						" (SdTransactions.ExpenseTypeID IS NOT NULL)) " +
						" AND IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
						" AND SdInvoices.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled=" +
						DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
					DB.CreateCommand(SQL);
					using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							// No date is selected, so mDate is filled with SqlDateTime.MinValue. A
							// positive ExpenseTypeID marks the allocation as an expense, and
							// anything else marks it as a receipt.
							pResAllocDetails.PaymentAllocations.Add(new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value,
								mDescription = await DB.SQLGetString(SQLdta, 3),
								mAmount = await DB.SQLGetDecimal(SQLdta, 2),
								mInvoiceID = await DB.SQLGetId(SQLdta, 1),
								mType = ((await DB.SQLGetId(SQLdta, 4) > 0) ? TransType.Expense : TransType.Receipt)
							});
						}
					}

					// Runs only when IsStatement is already true on the object created at the top;
					// nothing in this method sets it.
					if (pResAllocDetails.IsStatement)
					{
						// Do expenses
						pResAllocDetails.DebtorExpenses = new List<DebtorTrans>();
						// This replaces the DebtorExpenses list filled above. The query is the
						// same one without the ExpenseTypeID column, so mExpenseTypeID is left at
						// its default in this list.
						SQL = "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid " +
							" FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=" + pResID.ToString() +
							" AND " + ((pAccountID > 0) ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") +
							" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") ORDER BY DateEffective";
						// The earlier readers were disposed by their using blocks, so this handler
						// can take a new command.
						DB.CreateCommand(SQL);
						using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
						{
							while (await SQLdta.ReadAsync())
							{
								pResAllocDetails.DebtorExpenses.Add(new DebtorTrans
								{
									mTransactionID = await DB.SQLGetId(SQLdta, 0),
									mDate = SQLdta.GetDateTime(1),
									mDescription = await DB.SQLGetString(SQLdta, 2),
									mAmount = await DB.SQLGetDecimal(SQLdta, 3),
									mReservationID = await DB.SQLGetId(SQLdta, 4),
									mCreditNotePaid = SQLdta.GetBoolean(5),
									mType = TransType.Expense
								});
							}
						}

						// Do commisions
						pResAllocDetails.DebtorCommisionsPaid = new List<DebtorCommTrans>();
						// Selects uncancelled transactions of the debtor whose ExpenseTypeID is 2
						// or 6, or 14 with CommissionPaid set, ordered by TransactionID. The link
						// exclusion is the same one the expense queries use. Column 1 takes
						// DateCreated from the transaction whose Comm_TransactionID refers to this
						// one.
						SQL = ("SELECT SdTransactions.DateEffective,(SELECT DateCreated FROM SdTransactions WITH (NOLOCK) WHERE Comm_TransactionID=SdTransactions.TransactionID),SdTransactions.Comments,SdTransactions.Amount,SdTransactions.CommissionPaid FROM SdTransactions WITH (NOLOCK) WHERE "
							+ "SdTransactions.ReservationID = " + pResID.ToString() + " AND "
							+ ((pAccountID > 0) ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL")
							+ " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND "
							+ "(SdTransactions.ExpenseTypeID = " + 2.ToString() + " OR SdTransactions.ExpenseTypeID = " + 6.ToString() + " OR (SdTransactions.ExpenseTypeID = " + 14.ToString() + " AND CommissionPaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "))" +
							" AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") ORDER BY SdTransactions.TransactionID");
						DB.CreateCommand(SQL);
						using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
						{
							while (await SQLdta.ReadAsync())
							{
								// When no referring transaction exists, the paid date falls back
								// to the current date with its time part removed. CommissionPaid
								// is read with GetBoolean directly, so it must not be NULL.
								pResAllocDetails.DebtorCommisionsPaid.Add(new DebtorCommTrans
								{
									mDate = SQLdta.GetDateTime(0),
									mDatePaid = ((await SQLdta.IsDBNullAsync(1) == true) ? Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date : SQLdta.GetDateTime(1)),
									mDescription = await DB.SQLGetString(SQLdta, 2),
									mAmount = await DB.SQLGetDecimal(SQLdta, 3),
									mIsPaid = SQLdta.GetBoolean(4)
								});
							}
						}
					}
				}
			}
			catch (Exception pe)
			{
				// Every failure, including a failed connection or a NULL read, reaches callers as
				// a plain Exception with the original kept as InnerException, so callers cannot
				// catch the original exception type directly.
				throw new Exception("Could not load details", pe);
			}

			// Reached only when every query succeeded; the statement lists are null unless
			// IsStatement was true.
			return pResAllocDetails;
		}
	}
}
