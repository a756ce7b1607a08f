/*
 * Loads one recon's ledger transactions for a ledger type from a stored procedure, and totals the
 * ledger movements from the procedure's output parameters. GetLedgerTransactions opens a database
 * handler and binds the recon ids, the ledger type and two flags as inputs, along with nine
 * decimal outputs. It maps each result row into an AccountingTransStruct. Once the reader has
 * closed, it reads the outputs into a LedgerMovements whose Movement is their running sum. Any
 * exception is logged against the active venue, and whatever was gathered up to that point is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using static BelraBex.DayEndAnalysisClass;
using static System.FormattableString;
using static BelraBex.SdlCache;
using static Logging.CustomLogger;

namespace BelraBex
{
	public partial class GarletorMonthEnds
	{
		#region GetLedgerTransactions
		/// <summary>Gets the ledger transactions and the ledger movements for the specified recon and ledger type.</summary>
		public static async System.Threading.Tasks.Task<(List<AccountingTransStruct> Transactions, LedgerMovements LedgerMove)> GetLedgerTransactions(int pReconID, LedgerType pLedgerType, int pPrevReconID, System.DateTime pPrevReconDate,
			bool pDoOnlyClosingBal = false, bool pDoVerify = false)
		{
			LedgerMovements move = new LedgerMovements();
			List<AccountingTransStruct> transactions = new List<AccountingTransStruct>();
			// A recon id of -1 returns an empty list and a default LedgerMovements at once,
			// without opening a database handler.
			if (pReconID == -1)
			{
				return (transactions, move);
			}
			try
			{
				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					transactions = new List<AccountingTransStruct>();

					DB.CreateCommand("GetLedgerTransactions", null);
					DB.SetCommandType(CommandType.StoredProcedure);
					DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
					DB.AddParameter("@PrevSalesReconID", DbType.Int32, pPrevReconID, ParameterDirection.Input);
					DB.AddParameter("@LedgerType", DbType.Int32, (int)pLedgerType, ParameterDirection.Input);
					DB.AddParameter("@DoVerify", DbType.Boolean, pDoVerify, ParameterDirection.Input);
					DB.AddParameter("@DoOnlyClosingBal", DbType.Boolean, pDoOnlyClosingBal, ParameterDirection.Input);
					// Output parameters start at 0m. Their values are read back only after the
					// reader's block has ended, because ADO.NET fills output parameters once the
					// reader is closed.
					DB.AddParameter("@ClosingBal", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.AddParameter("@TransferredtoARDR", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.AddParameter("@TransferredtoARCR", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.AddParameter("@Sales", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.AddParameter("@Expenses", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.AddParameter("@DepositsReceived", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.AddParameter("@DepositsApplied", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.AddParameter("@Payments", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.AddParameter("@Refunds", DbType.Decimal, 0m, ParameterDirection.Output);
					DB.SetCommandTimeout(0);

					// Each row becomes one transaction, added to the list in the order the
					// procedure returns the rows.
					using (DbDataReader SQLdta = await DB.ExecuteReader(false))
					{
						while (await SQLdta.ReadAsync())
						{
							AccountingTransStruct trans = new AccountingTransStruct();

							// Columns are read by position, 0 to 29, so this mapping must match
							// the column order of the procedure's result set exactly.
							trans.Section = await DB.SQLGetId(SQLdta, 0);
							trans.TransactionID = await DB.SQLGetId(SQLdta, 1);
							trans.ReservationID = await DB.SQLGetId(SQLdta, 2);
							trans.PaymentTypeID = await DB.SQLGetId(SQLdta, 3);
							trans.ExpenseTypeID = await DB.SQLGetId(SQLdta, 4);
							trans.ReconID = await DB.SQLGetId(SQLdta, 5);
							trans.FromSalesReconID = await DB.SQLGetId(SQLdta, 6);
							trans.EffectiveDate = await DB.SQLGetDateTime(SQLdta, 7);
							trans.Amount = await DB.SQLGetDecimal(SQLdta, 8);
							trans.Description = await DB.SQLGetString(SQLdta, 9);
							trans.ReverseReconID = await DB.SQLGetId(SQLdta, 10);
							// A row counts as a reversal when its reverse recon is the recon being
							// loaded, for example ReverseReconID 57 with pReconID 57.
							trans.IsReversal = (trans.ReverseReconID == pReconID);
							// This column and column 18 are read as false when they are NULL; any
							// other value goes through Convert.ToBoolean.
							trans.IsReFund = (SQLdta.IsDBNull(11)? false: Convert.ToBoolean(SQLdta.GetValue(11)));
							trans.PaymentTypeDescription = await DB.SQLGetString(SQLdta, 12);
							trans.ToSalesReconID = await DB.SQLGetId(SQLdta, 13);
							trans.RefundID = await DB.SQLGetId(SQLdta, 14);
							trans.CancellationID = await DB.SQLGetId(SQLdta, 15);
							trans.LedgerTypeID = await DB.SQLGetId(SQLdta, 16);
							// The original transaction's reservation id is not stored on the
							// struct; it is only used below to derive OrigTranIsDeposit.
							int origTranResID = await DB.SQLGetId(SQLdta, 17);
							trans.Refunded = (SQLdta.IsDBNull(18)? false: Convert.ToBoolean(SQLdta.GetValue(18)));
							trans.ProductID = await DB.SQLGetId(SQLdta, 19);
							trans.AccountID = await DB.SQLGetId(SQLdta, 20);
							trans.ContactID = await DB.SQLGetId(SQLdta, 21);
							trans.LevyID = await DB.SQLGetId(SQLdta, 22);
							trans.LevySourceTranID = await DB.SQLGetId(SQLdta, 23);
							trans.CreatedDate = await DB.SQLGetDateTime(SQLdta, 24);
							trans.RefundedAmount = await DB.SQLGetDecimal(SQLdta, 25);
							trans.RefundedNowAmount = await DB.SQLGetDecimal(SQLdta, 26);
							trans.OrigTranEffectiveDate = await DB.SQLGetDateTime(SQLdta, 27);
							trans.OrigTranAmount = await DB.SQLGetDecimal(SQLdta, 28);
							//to include deposit receipts in on account balances, we
							//must first know if this receipt has been applied first!
							trans.OrigTranIsDeposit = (origTranResID > 0) && (trans.OrigTranEffectiveDate > pPrevReconDate);
							// For example, origTranResID 12 with an original effective date after
							// pPrevReconDate gives true; a date on or before pPrevReconDate, or an
							// id of 0, gives false.
							trans.BankDate = await DB.SQLGetDateTime(SQLdta, 29);

							transactions.Add(trans);
							trans = new AccountingTransStruct();
						}
					}

					// The output values are now available. tars holds the half of TransfToDebtors
					// being set, and debs keeps the half already stored.
					decimal tars = 0m, debs = 0m;
					dynamic parameters = DB.GetParameters(true);
					for (int i = 0; i < parameters.Count; i++)
					{
						string parameterName = parameters[i].ParameterName as string;
						switch (parameterName)
						{
							case "@ClosingBal":
								// ClosingBal is stored on its own and, unlike the other outputs,
								// is not added to Movement.
								move.ClosingBal = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								break;
							case "@TransferredtoARDR":
								tars = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								// The debit transfer fills the Value of TransfToDebtors and keeps
								// its Key; the credit transfer below fills the Key and keeps the
								// Value. So the two results combine correctly whichever order the
								// parameters come in.
								move.Movement += tars;
								debs = move.TransfToDebtors.Key;
								move.TransfToDebtors = new KeyValuePair<decimal, decimal>(debs, tars);
								break;
							case "@TransferredtoARCR":
								tars = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								move.Movement += tars;
								debs = move.TransfToDebtors.Value;
								move.TransfToDebtors = new KeyValuePair<decimal, decimal>(tars, debs);
								break;
							case "@Sales":
								decimal sale = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								move.Movement += sale;
								// Each signed total is split into a pair: a positive amount goes
								// to Value, while zero or a negative amount goes to Key. For
								// example, -150 gives (-150, 0) and 200 gives (0, 200); a total of
								// zero gives (0, 0) through the else branch. The same split is
								// used for expenses, payments, refunds and deposits.
								if (sale > 0)
								{
									move.Sales = new KeyValuePair<decimal, decimal>(0m, sale);
								}
								else
								{
									move.Sales = new KeyValuePair<decimal, decimal>(sale, 0m);
								}
								break;
							case "@Expenses":
								decimal expn = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								move.Movement += expn;
								if (expn > 0)
								{
									move.Expenses = new KeyValuePair<decimal, decimal>(0m, expn);
								}
								else
								{
									move.Expenses = new KeyValuePair<decimal, decimal>(expn, 0m);
								}
								break;
							case "@Payments":
								decimal pays = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								move.Movement += pays;
								if (pays > 0)
								{
									move.Payments = new KeyValuePair<decimal, decimal>(0m, pays);
								}
								else
								{
									move.Payments = new KeyValuePair<decimal, decimal>(pays, 0m);
								}
								break;
							case "@Refunds":
								decimal rfds = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								move.Movement += rfds;
								if (rfds > 0)
								{
									move.Refunds = new KeyValuePair<decimal, decimal>(0m, rfds);
								}
								else
								{
									move.Refunds = new KeyValuePair<decimal, decimal>(rfds, 0m);
								}
								break;
							case "@DepositsApplied": //we leave this as Deposits.
													 //all deposits applied = all deposits for DaysEndClass !
								decimal depa = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								move.Movement += depa;
								if (depa > 0)
								{
									move.DepositsApplied = new KeyValuePair<decimal, decimal>(0m, depa);
								}
								else
								{
									move.DepositsApplied = new KeyValuePair<decimal, decimal>(depa, 0m);
								}
								break;
							case "@DepositsReceived":
								decimal depr = (parameters[i].Value != null) ? (decimal)parameters[i].Value : 0m;
								move.Movement += depr;
								if (depr > 0)
								{
									move.DepositsApplied = new KeyValuePair<decimal, decimal>(0m, depr);
								}
								else
								{
									move.DepositsApplied = new KeyValuePair<decimal, decimal>(depr, 0m);
								}
								break;
							// Parameter names not listed above, including the input parameters,
							// are skipped and add nothing to Movement.
							default:
								break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// The failure is logged, not rethrown, so the caller gets the transactions and
				// totals filled in so far and cannot tell a failed load from a short one.
				CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Application, "", ex, false, default(LordaliaLogCategory));
			}
			return (transactions, move);
		}
		#endregion
	}
}
