/*
 * Loads one ledger's movement summary and transaction rows for a sales reconciliation in a single
 * SQL batch. The batch runs the stored procedure GetLedgerTransactions twice: first over the
 * previous period only to get its closing balance, which is carried forward as the opening
 * balance, then over the requested period for the full detail. The first result set fills a
 * LedgerMovements object and two dates. The second result set becomes AccountingTransStruct items.
 * Failures are logged, and whatever had been built by then is returned.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class GarletorMonthEnds
    {
        /// <summary>
        /// Returns the transactions, the movement summary, the opening balance, the reconciliation
        /// date and the previous reconciliation date. If an exception is caught, the values read so
        /// far are returned. When nothing was read, that is an empty list, a new LedgerMovements, 0
        /// and DateTime.MinValue for both dates.
        /// </summary>
        public static async Task<(List<AccountingTransStruct> ,DayEndAnalysisClass.LedgerMovements, decimal ,DateTime,DateTime)> GetLedgerTransactions(int pReconID, LedgerType pLedgerType)
        {
            List<AccountingTransStruct> transactions = new List<AccountingTransStruct>();
            DayEndAnalysisClass.LedgerMovements moveMent =new DayEndAnalysisClass.LedgerMovements();
            decimal openingBal = 0;
            var reconDate = DateTime.MinValue;
            var prevReconDate = DateTime.MinValue;
            // The previous reconciliation is the highest SalesReconID below the requested one, and
            // the one before it is the highest below that. The first EXECUTE sets
            // @DoOnlyClosingBal to 1 and only supplies @ClosingBal as the opening balance. Its
            // rows are truncated so they do not appear in the second result set. The CATCH block
            // re-raises the error, so it reaches the C# catch below.
            var cSql = @"
					BEGIN TRY
						IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;

						DECLARE @OpeningBal						DECIMAL(18,2);
						DECLARE @ClosingBal						DECIMAL(18,2);
						DECLARE @TransferredtoARDR		DECIMAL(18,2);
						DECLARE @TransferredtoARCR		DECIMAL(18,2);
						DECLARE @Sales							DECIMAL(18,2);
						DECLARE @Expenses							DECIMAL(18,2);
						DECLARE @DepositsReceived			DECIMAL(18,2);
						DECLARE @DepositsApplied			DECIMAL(18,2);
						DECLARE @Payments							DECIMAL(18,2);
						DECLARE @Refunds							DECIMAL(18,2);
						DECLARE @DoVerify							BIT = 1;
						DECLARE @DoOnlyClosingBal			BIT = 1;

						DECLARE @PrevReconID					INT = (SELECT MAX(SalesReconID) FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<@SalesReconID);
						DECLARE @PrePrevReconID				INT = (SELECT MAX(SalesReconID) FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<@PrevReconID);
						DECLARE @PrevReconDate				DATETIME = (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=@PrevReconID);
						DECLARE @ReconDate						DATETIME = (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=@SalesReconID);
										
						CREATE TABLE #TempLedgerTransactions (
										Section INT, TransactionID INT, ReservationID INT, PaymentTypeID INT, ExpenseTypeID INT, ReconID INT, FromSalesReconID INT,
										DateEffective DATETIME, Amount DECIMAL(18,2), Comments NVARCHAR(255), Reversed_ReconID INT, IsRefund BIT, PayTypeDescription NVARCHAR(255), 
										ToSalesReconID INT, Refund_TransactionID INT, Cancellation_TransactionID INT, LedgerTypeID INT, OrigTranResID INT, Refunded DECIMAL(18,2), 
										ProductID INT, AccountID INT, ContactID INT, LevyID INT, LevySource_TransactionID INT, DateCreated DATETIME, RefundedAmount DECIMAL(18,2),
										RefundedNowAmount DECIMAL(18,2), OrigTranEffectiveDate DATETIME, OrigTranAmount DECIMAL(18,2), BankDate DATETIME
								);
			
							INSERT INTO #TempLedgerTransactions
							EXECUTE [dbo].[GetLedgerTransactions] 
									@PrevReconID, @PrePrevReconID, @LedgerType, @DoVerify, @DoOnlyClosingBal, 
									@ClosingBal OUTPUT, @TransferredtoARDR OUTPUT, @TransferredtoARCR OUTPUT, 
									@Sales OUTPUT, @Expenses OUTPUT, @DepositsReceived OUTPUT, 
									@DepositsApplied OUTPUT, @Payments OUTPUT, @Refunds OUTPUT;

							TRUNCATE TABLE #TempLedgerTransactions;
							SET @OpeningBal = @ClosingBal;
							SET @DoOnlyClosingBal = 0;

							INSERT INTO #TempLedgerTransactions
							EXECUTE [dbo].[GetLedgerTransactions] 
									@SalesReconID, @PrevReconID, @LedgerType, @DoVerify, @DoOnlyClosingBal, 
									@ClosingBal OUTPUT, @TransferredtoARDR OUTPUT, @TransferredtoARCR OUTPUT, 
									@Sales OUTPUT, @Expenses OUTPUT, @DepositsReceived OUTPUT, 
									@DepositsApplied OUTPUT, @Payments OUTPUT, @Refunds OUTPUT;

							SELECT @OpeningBal, @TransferredtoARDR, @TransferredtoARCR, 
									@Sales, @Expenses, @DepositsReceived, 
									@DepositsApplied, @Payments, @Refunds, @ClosingBal, @ReconDate, @PrevReconDate;

							SELECT Section, TransactionID, ReservationID, PaymentTypeID, ExpenseTypeID, ReconID, 
										 FromSalesReconID, DateEffective, Amount, Comments, Reversed_ReconID, IsRefund, 
										 PayTypeDescription, ToSalesReconID, Refund_TransactionID, Cancellation_TransactionID, 
										 LedgerTypeID, OrigTranResID, Refunded, ProductID, AccountID, ContactID, LevyID, 
										 LevySource_TransactionID, DateCreated, RefundedAmount, RefundedNowAmount, 
										 OrigTranEffectiveDate, OrigTranAmount, BankDate
							FROM #TempLedgerTransactions WHERE Section<>@ClosingSection
							ORDER BY TransactionID, Section;

							IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;
						END TRY
						BEGIN CATCH
							IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;

							DECLARE @ErrorMessage NVARCHAR(4000),
													@ErrorSeverity INT,
													@ErrorState INT;
							SELECT 
									@ErrorMessage = ERROR_MESSAGE(),
									@ErrorSeverity = ERROR_SEVERITY(),
									@ErrorState = ERROR_STATE();
							RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);
						END CATCH
					";
			try
			{
				using (var DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(cSql);
					DB.SetCommandTimeout(0);
					DB.AddParameter("@SalesReconID", DbType.Int32, pReconID);
					DB.AddParameter("@LedgerType", DbType.Int32, (int)pLedgerType);
					// Rows whose Section equals this value are excluded from the transaction
					// result set, so section 0 rows are never returned.
					DB.AddParameter("@ClosingSection", DbType.Int32, 0);

					using (var SQLdta = await DB.ExecuteReader())
					{
						if (SQLdta.HasRows)
						{
							// The summary result set holds a single row, so only one read is made.
							if (await SQLdta.ReadAsync())
							{
								var ob = await DB.SQLGetDecimal(SQLdta, 0);
								openingBal = ob;
								// Columns 1 and 2 both add to Movement. TransfToDebtors keeps
								// column 2 as the key and column 1 as the value.
								var u = await DB.SQLGetDecimal(SQLdta, 1);
							    moveMent.Movement += u;
								var tarct = await DB.SQLGetDecimal(SQLdta, 2);
								moveMent.Movement += tarct;
								moveMent.TransfToDebtors = new KeyValuePair<decimal, decimal>(tarct, u);
								var e=await DB.SQLGetDecimal(SQLdta, 3);
								// Amounts are split by sign: a positive amount goes into Value and
								// zero or a negative amount goes into Key. For example, 150.00
								// gives (0, 150.00) and -40.00 gives (-40.00, 0). Sales is not
								// added to Movement here, unlike the categories below.
								if (e > 0) moveMent.Sales = new KeyValuePair<decimal, decimal>(0, e);
								else moveMent.Sales = new KeyValuePair<decimal, decimal>(e, 0);
								e = await DB.SQLGetDecimal(SQLdta, 4);
								moveMent.Movement += e;
								if (e > 0) moveMent.Expenses = new KeyValuePair<decimal, decimal>(0, e);
								else moveMent.Expenses = new KeyValuePair<decimal, decimal>(e, 0);
								e = await DB.SQLGetDecimal(SQLdta, 5);
								moveMent.Movement += e;
								if (e > 0) moveMent.DepositsReceived = new KeyValuePair<decimal, decimal>(0, e);
								else moveMent.DepositsReceived = new KeyValuePair<decimal, decimal>(e, 0);	
								e = await DB.SQLGetDecimal(SQLdta, 6);
								moveMent.Movement += e;
								if (e > 0) moveMent.DepositsApplied =  new KeyValuePair<decimal, decimal>(0, e);
								else moveMent.DepositsApplied = new KeyValuePair<decimal, decimal>(e, 0);
								e = await DB.SQLGetDecimal(SQLdta, 7);
								moveMent.Movement += e;
								if (e > 0) moveMent.Payments = new KeyValuePair<decimal, decimal>(0, e);
								else moveMent.Payments = new KeyValuePair<decimal, decimal>(e, 0);
								e = await DB.SQLGetDecimal(SQLdta, 8);
								moveMent.Movement += e;
								if (e > 0) moveMent.Refunds = new KeyValuePair<decimal, decimal>(0, e);
								else moveMent.Refunds = new KeyValuePair<decimal, decimal>(e, 0);
								e = await DB.SQLGetDecimal(SQLdta, 9);
								// The second EXECUTE overwrote @ClosingBal, so this is the
								// requested period's closing balance and not the opening balance
								// read in column 0.
								moveMent.ClosingBal = e;
								var z = await DB.SQLGetDateTime(SQLdta, 10);
								reconDate = z;
								z = await DB.SQLGetDateTime(SQLdta, 11);
								prevReconDate = z;
							}

							// Moves to the second result set, the per-transaction rows ordered by
							// TransactionID and then Section.
							if (SQLdta.NextResult())
							{
								while (await SQLdta.ReadAsync())
								{
									AccountingTransStruct trans = new AccountingTransStruct(); 
									var c=await DB.SQLGetId(SQLdta, 0);
									trans.Section = c;
									c = await DB.SQLGetId(SQLdta, 1);
									trans.TransactionID = c;
									c = await DB.SQLGetId(SQLdta, 2);
									trans.ReservationID = c;
									c = await DB.SQLGetId(SQLdta, 3);
									trans.PaymentTypeID = c;
									c = await DB.SQLGetId(SQLdta, 4);
									trans.ExpenseTypeID = c;
									c = await DB.SQLGetId(SQLdta, 5);
									trans.ReconID = c;
									c = await DB.SQLGetId(SQLdta, 6);
									trans.FromSalesReconID = c;
									var d = await DB.SQLGetDateTime(SQLdta, 7);
									trans.EffectiveDate = d;
									var amt=await DB.SQLGetDecimal(SQLdta, 8);
									trans.Amount = amt;
									// cSql is reused only as a string holder, because the command
									// text has already been sent.
									cSql = await DB.SQLGetString(SQLdta, 9);
									trans.Description = cSql;
									c = await DB.SQLGetId(SQLdta, 10);
									trans.ReverseReconID = c;
									// A row counts as a reversal only when it was reversed in the
									// reconciliation being loaded.
									trans.IsReversal = (trans.ReverseReconID == pReconID);
									// A NULL IsRefund is read as false.
									if (SQLdta.IsDBNull(11)) trans.IsReFund = false;
									else trans.IsReFund = System.Convert.ToBoolean(SQLdta.GetValue(11));
									cSql = await DB.SQLGetString(SQLdta, 12);
									trans.PaymentTypeDescription = cSql;
									c = await DB.SQLGetId(SQLdta, 13);
									trans.ToSalesReconID = c;
									c = await DB.SQLGetId(SQLdta, 14);
									trans.RefundID = c;
									c = await DB.SQLGetId(SQLdta, 15);
									trans.CancellationID = c;
									c = await DB.SQLGetId(SQLdta, 16);
									trans.LedgerTypeID = c;
									c = await DB.SQLGetId(SQLdta, 17);
									// Kept local because it is only used for the deposit test
									// further down.
									var OrigTranResID = c;
									// Refunded is a DECIMAL column, so any nonzero amount becomes
									// true and NULL becomes false.
									if (SQLdta.IsDBNull(18)) trans.Refunded = false;
									else trans.Refunded = System.Convert.ToBoolean(SQLdta.GetValue(18));
									c = await DB.SQLGetId(SQLdta, 19);
									trans.ProductID = c;
									c = await DB.SQLGetId(SQLdta, 20);
									trans.AccountID = c;
									c = await DB.SQLGetId(SQLdta, 21);
									trans.ContactID = c;
									c = await DB.SQLGetId(SQLdta, 22);
									trans.LevyID = c;
									c = await DB.SQLGetId(SQLdta, 23);
									trans.LevySourceTranID = c;
									d = await DB.SQLGetDateTime(SQLdta, 24);
									trans.CreatedDate = d;
									var rea=await DB.SQLGetDecimal(SQLdta, 25);
									trans.RefundedAmount = rea;
									rea = await DB.SQLGetDecimal(SQLdta, 26);
									trans.RefundedNowAmount = rea;
									d = await DB.SQLGetDateTime(SQLdta, 27);
									trans.OrigTranEffectiveDate = d;
									rea = await DB.SQLGetDecimal(SQLdta, 28);
									trans.OrigTranAmount = rea;
									// The original transaction counts as a deposit when it has a
									// reservation (ID above 0) and its effective date is later
									// than the previous reconciliation date. For example, with
									// prevReconDate of 31 Jan, a reservation transaction dated 5
									// Feb is flagged. This relies on prevReconDate having been
									// read from the first result set.
									if ((OrigTranResID > 0) && (trans.OrigTranEffectiveDate > prevReconDate)) trans.OrigTranIsDeposit = true;
									else trans.OrigTranIsDeposit = false;
									d = await DB.SQLGetDateTime(SQLdta, 29);
									trans.BankDate = d;
									transactions.Add(trans);
									trans = new AccountingTransStruct();
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are only logged, against the active venue, and not rethrown, so callers
				// cannot tell a failure from a period with no transactions.
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
			}
			return (transactions,moveMent,openingBal,reconDate,prevReconDate);
		}
	}
}
