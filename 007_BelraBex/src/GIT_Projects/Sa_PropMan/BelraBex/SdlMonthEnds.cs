/*
 * Runs a day-end close. Inside one transaction it inserts an SdSalesRecon row for the given recon
 * ID and stamps that ID onto every unassigned transaction, expense, payment, goods-received and
 * goods-returned row dated up to the recon date. It also marks cancellations as reversed in this
 * run, sets the in-house and debtor day-end markers, and computes the recon's totals and balances.
 * Only after the transaction has been committed and disposed does it call UpdateReconBalances and,
 * if asked, close stock. A helper builds a WHERE fragment for a range of recon IDs, and a
 * single-recon overload forwards to GetAcountingSummaryData.
 */
#region Includes

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

#endregion

namespace BelraBex
{
	public partial class GarletorMonthEnds
	{

		/// <summary>
		/// pIncludeAccomm moves the cutoff for non-accommodation products and for package-rate
		/// rows. For example, with pReconDate at 23:00 on day D, true uses 00:00 on D for
		/// non-accommodation products and 23:00 on D for packages. False uses 00:00 on D-1 and
		/// 23:00 on D-1. The order of the UPDATEs matters, because each one only touches rows whose
		/// SalesReconID is still NULL.
		/// </summary>
		public static async Task UpdateDayEndID(int pReconID, bool pIncludeAccomm, DateTime pReconDate, int pCreatedUserID, bool pDoClosingStock)
		{
			// Set only after Commit succeeds, and checked before the stock close at the end.
			bool tranCommitted = false;
			IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
			// Every command below is enlisted in dbTran, so a failure in any step undoes the recon
			// insert and all stamping.
			DbTransaction dbTran = await DB.BeginTransaction();
			try
			{
				//Create the Day-End Record for this day-end run..
				DB.CreateCommand("INSERT INTO SdSalesRecon (SalesReconID,SalesReconDate,GuestAmount,DebtorAmount,DepositAmount,CreatedUserID,CreatedDate) VALUES (" + pReconID + ",@SalesReconDate,0.00,0.00,0.00," + pCreatedUserID + ",@CurrentDate)", dbTran);
				// The recon row starts with zero guest, debtor and deposit amounts; its totals are
				// filled in by the last two commands.
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Update transactions that must use the reconid..
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID + " WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND DateEffective<=@DateEffective AND ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType<>" + (int)ReportAccountingType.Accommodation + "))", dbTran);
				// For non-accommodation products the cutoff is truncated to midnight, so the time
				// part of pReconDate is ignored here.
				if (pIncludeAccomm)
				{
					DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate.Date, ParameterDirection.Input);
				}
				else
				{
					DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate.AddDays(-1).Date, ParameterDirection.Input);
				}
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Accommodation products use the full recon date and time for non-package rows,
				// while package-rate rows use the include flag's cutoff.
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID + " WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND ((DateEffective <= @DateEffective AND Package_RateNameID IS NULL) OR (DateEffective <= @DateEffectivePackage AND Package_RateNameID IS NOT NULL)) AND ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType=" + (int)ReportAccountingType.Accommodation + "))", dbTran);
				DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate, ParameterDirection.Input);
				if (pIncludeAccomm)
				{
					DB.AddParameter("@DateEffectivePackage", DbType.DateTime, pReconDate, ParameterDirection.Input);
				}
				else
				{
					DB.AddParameter("@DateEffectivePackage", DbType.DateTime, pReconDate.AddDays(-1), ParameterDirection.Input);
				}
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Levy rows of any product follow the same package and non-package cutoffs; rows
				// already stamped above are skipped by the NULL check.
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID + " WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND LevyID>0 AND ((DateEffective <= @DateEffective AND Package_RateNameID IS NULL) OR (DateEffective <= @DateEffectivePackage AND Package_RateNameID IS NOT NULL))", dbTran);
				DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate, ParameterDirection.Input);
				if (pIncludeAccomm)
				{
					DB.AddParameter("@DateEffectivePackage", DbType.DateTime, pReconDate, ParameterDirection.Input);
				}
				else
				{
					DB.AddParameter("@DateEffectivePackage", DbType.DateTime, pReconDate.AddDays(-1), ParameterDirection.Input);
				}
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Receipts/Refunds
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID + " WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND PaymentTypeID>0 AND DateCreated<=@BankDate", dbTran);
				// Receipts and refunds are cut off by the date they were created, not their
				// effective date.
				DB.AddParameter("@BankDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Expenses..
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID + " FROM SdTransactions INNER JOIN SdlExpenseTypes ON SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID> 0 AND DateEffective<=@DateEffective AND SdlExpenseTypes.RepByEffDate=" + DatabaseHandler.SQLBoolean(true), dbTran);
				// Expense types flagged RepByEffDate are cut off by effective date; the next
				// command handles unflagged types by creation date.
				DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID + " FROM SdTransactions INNER JOIN SdlExpenseTypes ON SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID> 0 AND DateCreated<=@DateCreated AND SdlExpenseTypes.RepByEffDate=" + DatabaseHandler.SQLBoolean(false), dbTran);
				DB.AddParameter("@DateCreated", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Cancellations/reversals..
				DB.CreateCommand("UPDATE SdTransactions SET Reversed_SalesReconID=" + pReconID + " WHERE SalesReconID IS NOT NULL AND Reversed_SalesReconID IS NULL AND Cancel_TransactionID IS NOT NULL AND SdTransactions.DateChanged <= @DateChanged", dbTran);
				// Only rows already stamped in some recon can be reversed. Because stamping
				// requires Cancel_TransactionID to be NULL, these are rows cancelled after an
				// earlier recon. A row booked at 100 in recon 5 and cancelled before recon 8 gets
				// Reversed_SalesReconID 8 and later counts as -100 in recon 8's totals.
				DB.AddParameter("@DateChanged", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Goods-received headers are stamped by receipt time, and the next command stamps
				// goods-returned details by return date.
				DB.CreateCommand("UPDATE SdlGoodsReceivedHeader SET SalesReconID=" + pReconID + " WHERE SalesReconID IS NULL AND SdlGoodsReceivedHeader.DateTimeReceived <= @DateChanged", dbTran);
				DB.AddParameter("@DateChanged", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				DB.CreateCommand("UPDATE SdlGoodsReturnedDetail SET SalesReconID=" + pReconID + " WHERE SalesReconID IS NULL AND SdlGoodsReturnedDetail.DateReturned <= @DateChanged", dbTran);
				DB.AddParameter("@DateChanged", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Set inhouse date..
				DB.CreateCommand("DECLARE @PrevSalesReconDate AS DATETIME; SET @PrevSalesReconDate = (SELECT TOP 1 (SalesReconDate) FROM SdSalesRecon R WITH (NOLOCK) WHERE R.SalesReconID < @SalesReconID ORDER BY R.SalesReconID DESC); UPDATE SdTransactions SET InHouse_DayEnd = @SalesReconID WHERE InHouse_DayEnd = 0 AND SalesReconID IS NOT NULL AND SalesReconID <= @SalesReconID AND SdTransactions.ReservationID IS NOT NULL AND ((@PrevSalesReconDate IS NULL) OR ((@PrevSalesReconDate IS NOT NULL) AND ((SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) > @PrevSalesReconDate))) AND ((SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) <= @SalesReconDate) AND (((SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) = " + DatabaseHandler.SQLBoolean(true) + ") OR (((SELECT CancelDate FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID) > @SalesReconDate)));", dbTran);
				DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Set Debtors date..
				DB.CreateCommand("DECLARE @PrevSalesReconDate AS DATETIME; SET @PrevSalesReconDate = (SELECT TOP 1 (SalesReconDate) FROM SdSalesRecon R WITH (NOLOCK) WHERE R.SalesReconID < @SalesReconID ORDER BY R.SalesReconID DESC); UPDATE SdTransactions SET Debtors_DayEnd = @SalesReconID WHERE Debtors_DayEnd = 0 AND SalesReconID IS NOT NULL AND SalesReconID <= @SalesReconID AND ((Reversed_SalesReconID IS NULL) OR ((Reversed_SalesReconID IS NOT NULL) AND (Reversed_SalesReconID > @SalesReconID))) AND ((SdTransactions.ReservationID IS NULL AND SdTransactions.SalesReconID = @SalesReconID) OR  ((SdTransactions.InHouse_DayEnd = 0) AND ((SdTransactions.DateEffective <= @SalesReconDate) AND ((@PrevSalesReconDate IS NULL) OR ((@PrevSalesReconDate IS NOT NULL) AND (SdTransactions.DateEffective > @PrevSalesReconDate)))) AND (((SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) > @SalesReconDate) OR (((SELECT IsActive FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID) = " + DatabaseHandler.SQLBoolean(false) + ") AND (((SELECT CancelDate FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID) <= @SalesReconDate))))) OR (SdTransactions.ReservationID IS NOT NULL AND ((SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) <= @SalesReconDate))); UPDATE SdTransactions SET InHouse_DayEnd = Debtors_DayEnd WHERE InHouse_DayEnd > Debtors_DayEnd; ", dbTran);
				// A row gets a debtor marker when it is stamped no later than this recon and not
				// reversed by it, and one of three things holds. It has no reservation and was
				// stamped in this run; or it is not in-house, its effective date falls between the
				// previous and current recon dates, and the reservation is not yet arrived or was
				// cancelled by the recon date; or its reservation has departed. The trailing
				// UPDATE runs on the whole table and keeps InHouse_DayEnd no later than
				// Debtors_DayEnd.
				DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Rows stamped in this recon add their Amount and rows reversed in it subtract it,
				// giving the sales, expenses, payments and overall day-end totals. Opening figures
				// come from the previous recon's closing figures, or 0 if there is none.
				// ClosingBalance is reset to 0 here.
				DB.CreateCommand("UPDATE SdSalesRecon SET OpeningBalance = ISNULL((SELECT ClosingBalance FROM SdSalesRecon WHERE SalesReconID=(SELECT TOP 1 SR.SalesReconID FROM SdSalesRecon SR WHERE SR.SalesReconID < " + pReconID + " ORDER BY SR.SalesReconID DESC)), 0), TotalSales = ISNULL((SELECT SUM(CASE WHEN SalesReconID = " + pReconID + " THEN Amount ELSE (Amount * -1) END) FROM SdTransactions WITH (NOLOCK) WHERE (SalesReconID = " + pReconID + " OR Reversed_SalesReconID = " + pReconID + ") AND (ProductID IS NOT NULL OR LevyID IS NOT NULL)), 0), TotalExpenses = ISNULL((SELECT SUM(CASE WHEN SalesReconID = " + pReconID + " THEN Amount ELSE (Amount * -1) END) FROM SdTransactions WITH (NOLOCK) WHERE (SalesReconID = " + pReconID + " OR Reversed_SalesReconID = " + pReconID + ") AND ExpenseTypeID IS NOT NULL), 0), TotalPayments = (ISNULL((SELECT SUM(CASE WHEN SalesReconID = " + pReconID + " THEN Amount ELSE (Amount * -1) END) FROM SdTransactions WITH (NOLOCK) WHERE (SalesReconID = " + pReconID + " OR Reversed_SalesReconID = " + pReconID + ") AND PaymentTypeID IS NOT NULL), 0)), DayEndTotal = ISNULL((SELECT SUM(CASE WHEN SalesReconID = " + pReconID + " THEN Amount ELSE (Amount * -1) END) FROM SdTransactions WITH (NOLOCK) WHERE (SalesReconID = " + pReconID + " OR Reversed_SalesReconID = " + pReconID + ")), 0), ClosingBalance = 0, DebtorLedger_Opening=(ISNULL((SELECT DebtorLedger_Closing FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=(SELECT TOP 1 SR.SalesReconID FROM SdSalesRecon SR WITH (NOLOCK) WHERE SR.SalesReconID < " + pReconID + " ORDER BY SR.SalesReconID DESC)), 0))  WHERE SalesReconID = " + pReconID, dbTran);
				DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Must run after the totals update because it reads OpeningBalance and
				// DayEndTotal; for example, 500 opening plus a DayEndTotal of 120 gives 620.
				DB.CreateCommand(" UPDATE SdSalesRecon SET ClosingBalance = ((ISNULL(OpeningBalance, 0)) + ISNULL(DayEndTotal, 0)) WHERE SalesReconID = @SalesReconID;", dbTran);
				DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				// Nothing is committed unless every step above succeeded.
				dbTran.Commit();
				tranCommitted = true;
			}
			catch (Exception ex)
			{
				// Logged as critical against the active venue before rolling back and rethrowing.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Critical, "", ex);
				// A DbTransaction's Connection is null once it has completed, so this check skips
				// rolling back a transaction that has already finished.
				if (dbTran?.Connection != null)
				{
					dbTran.Rollback();
				}
				// The original exception is kept as the inner exception, so callers see the
				// failing step's error.
				throw new Exception("Could not save Day-End number", ex);
			}
			finally
			{
				// Both the transaction and the database handler are released whether the run
				// succeeded or failed.
				dbTran?.Dispose();
				DB?.Dispose();
			}

			// Runs outside the transaction, so its work is not undone if it fails; it is only
			// reached when no exception was thrown above.
			await UpdateReconBalances(pReconID, 0, false);

			//Close the stock..
			if (tranCommitted)
			{
				if (pDoClosingStock)
				{
					// Stock is closed under the same recon ID and user, and only when the caller
					// asked for it.
					await StockClose.CloseStock(pCreatedUserID, pReconID);
				}
			}
		}

		/// <summary>
		/// Builds the filter for transactions that count in recons pStartReconID to pReconID. With
		/// alias T, start 3 and end 5, a row qualifies when it is stamped, is not reversed before
		/// recon 3, and was either stamped or reversed in recons 3 to 5. So a row stamped in 4 and
		/// reversed in 5 is included.
		/// </summary>
		private static string getTrialBalanceSqlWhere(string pTableAlias, int pStartReconID, int pReconID)
		{
			System.Text.StringBuilder sqlWhere = new System.Text.StringBuilder();
			sqlWhere.Append("(" + pTableAlias + ".SalesReconID IS NOT NULL) AND ((" + pTableAlias + ".Reversed_SalesReconID IS NULL) OR (" + pTableAlias + ".Reversed_SalesReconID >= " + pStartReconID + ")) AND (");
			sqlWhere.Append($"({pTableAlias}.SalesReconID>={pStartReconID} AND {pTableAlias}.SalesReconID<={pReconID}) OR ({pTableAlias}.Reversed_SalesReconID>={pStartReconID} AND {pTableAlias}.Reversed_SalesReconID<={pReconID})");
			sqlWhere.Append(")");
			return sqlWhere.ToString();
		}

		/// <summary>
		/// Treats a single recon as a range that starts and ends at pReconID by passing it twice to
		/// the three-argument overload.
		/// </summary>
		public static async Task<AccountingExportStruct> GetAcountingSummaryData(ReportAccountingType pType, int pReconID)
		{
			return (await GetAcountingSummaryData(pType, pReconID, pReconID));
		}
	}
}
