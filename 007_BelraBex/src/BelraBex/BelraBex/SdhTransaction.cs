/*
 * Edits, cancels and counts rows of the SdTransactions table for one part of a partial class.
 * EditTransaction is the main path: it loads the stored row, then either rewrites a payment row in
 * place through updatePayment when mustEditPayment allows it, or refuses invoiced or exported
 * rows, or cancels the stored row and creates a replacement through CreateFromEdit before
 * re-pointing modifier and recipe rows at the new ID. A caller may pass in a database handle and
 * transaction to share; when it doesn't, EditTransaction opens its own and commits, rolls back and
 * disposes them itself. The remaining methods build SQL by string concatenation, open their own
 * handler, and either count rows or cancel a reservation's uninvoiced charges one by one.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;
using BelraBex;
using Infrastructure.Common;
using Wrapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Microsoft.SqlServer.Server;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhTransaction
    {
		/// <summary>
		/// Returns the model it was given, with Saved telling the caller whether the edit went
		/// through; when the stored row cannot be loaded, nothing is written and Saved stays false.
		/// </summary>
		public static async Task<SdhTransactionModel> EditTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock, bool pExcludeLevies, int pSuperVisorUserID = -1, bool pSkipStockLoss = false, IDatabase DB = null, DbTransaction pDBTran = null, bool onlyOrigRes = false)
		{
			pModel.Saved = false;
			// These flags record ownership: only a handle or transaction created here is
			// committed, rolled back or disposed, and a caller-supplied transaction is left for
			// the caller to finish.
			var disposeDB = (DB == null);
			var disposeDBTran = (pDBTran == null);

			// The stored version of the row is read using the arguments exactly as the caller
			// passed them, before any handler of its own is opened, and every later decision
			// compares the incoming model against it.
			var pTran = await Load(pModel.TransactionID, DB, pDBTran);

			try
			{
				if (disposeDB)
				{
					DB = DatabaseHandler.GetDatabaseHandler("");
				}

				if (disposeDBTran)
				{
					pDBTran = await DB.BeginTransaction();
				}

				if (pTran != null)
				{
					// Amounts are compared after rounding to two decimals, so 10.004 and 10.00
					// both become "10.00" and count as unchanged, while Quantity is compared
					// exactly.
					pModel.ValueChanged = (((pModel.Quantity != pTran.Quantity) || (pModel.Amount.ToString("0.00") != pTran.Amount.ToString("0.00")) || (pModel.AmountInclLevies.ToString("0.00") != pTran.AmountInclLevies.ToString("0.00"))));

					// A payment row whose dates, quantity, amount and unit price are unchanged is
					// updated in place instead of being cancelled and recreated.
					if (mustEditPayment(pModel, pTran))
					{
						pModel.Saved = await updatePayment(pModel, DB, pDBTran);

						// Commit only when the update touched at least one row and this method
						// owns the transaction; otherwise an owned transaction is rolled back.
						if ((pModel.Saved) && (disposeDBTran))
						{
							pDBTran?.Commit();
						}
						else if (disposeDBTran)
						{
							pDBTran?.Rollback();
						}

						return pModel;
					}

					// Rows already on an invoice or already exported are not edited; the caller
					// gets the model back with Saved false.
					if (IsInvoiced(pTran.TransactionID, DB, pDBTran) || await IsExported(pTran.TransactionID, DB, pDBTran))
					{
						pModel.Saved = false;
						if ((pModel.Saved) && (disposeDBTran))
						{
							pDBTran?.Commit();
						}
						else if (disposeDBTran)
						{
							pDBTran?.Rollback();
						}

						return pModel;
					}

					// The stored row is cancelled first, passing the reason, supervisor and stock
					// flags; a replacement is created only when the cancellation succeeds, and
					// otherwise an owned transaction is rolled back below.
					if (await cancelTransaction(pTran, pReason, true, pActiveUserID, pUpdateStock, pSuperVisorUserID, pSkipStockLoss, DB, pDBTran))
					{
						// The replacement keeps the terminal IDs of the stored row whenever that
						// row had them, overriding what the incoming model carries.
						if (!string.IsNullOrEmpty(pTran.POSTerminalID))
						{
							pModel.POSTerminalID = pTran.POSTerminalID;
						}

						if (!string.IsNullOrEmpty(pTran.TerminalID))
						{
							pModel.TerminalID = pTran.TerminalID;
						}

						// For expense type 2 the commission flag is cleared, so the replacement
						// starts out unpaid.
						if (pModel.ExpenseTypeID == 2)
						{
							pModel.CommissionPaid = false;
						}

						if (pModel.ProductID > 0)
						{
							// Tax is recalculated only for products that IsNonAccommodation
							// reports true for; CalcTax returns the tax amount and can rewrite the
							// label through the ref argument, which is copied back onto the model.
							if (SdhProduct.IsNonAccommodation(pModel.ProductID))
							{
								var labelStr = pModel.TaxLabel;
								bool taxResult;

								pModel.Tax1 = CalcTax(pModel.Amount, pModel.Tax1ID, pModel.ProductID, pModel.RateNameID, pModel.DateEffective, out taxResult, ref labelStr, pModel.Quantity, DB, pDBTran);
								pModel.TaxLabel = labelStr;
							}
						}

						// Created and changed dates are both set to the same current date, so the
						// replacement looks newly created.
						pModel.DateCreated = pModel.DateChanged = Methods.GetCurrentDate();
						// The reservation argument is OriginalReservationID when it is positive
						// and onlyOrigRes is false, otherwise ReservationID; for example
						// ReservationID 50 and OriginalReservationID 40 give 40, but give 50 when
						// onlyOrigRes is true.
						pModel = await CreateFromEdit(pModel, pModel.AccountID, pModel.ReservationID, ((pModel.OriginalReservationID > 0 && !onlyOrigRes) ? pModel.OriginalReservationID : pModel.ReservationID), pModel.ProductID, pModel.PaymentTypeID, pModel.IsCashSale, false, pModel.IsTransferred, false, pActiveUserID, pExcludeLevies, DB, pDBTran);

						if (pModel.Saved)
						{
							// When the stored row was a payment with a negative amount, the new
							// and old transaction IDs are linked by UpdateRefunCancellationID.
							if (pTran.PaymentTypeID > 0)
							{
								if (pTran.Amount < 0)
								{
									await UpdateRefunCancellationID(pModel.TransactionID, pTran.TransactionID, DB, pDBTran);
								}
							}

							// For POS tab rows this must run after the cancellation, because it
							// uses the stored row's CancelTransactionID to mark that row stock
							// processed and to move modifier rows onto the new ID.
							if (pModel.PosTabID > 0)
							{
								if (!pModel.IsStockProcessed)
								{
									DB.CreateCommand(@"UPDATE SdTransactions SET IsStockProcessed =" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID=" + pTran.CancelTransactionID, pDBTran);
									await DB.ExecuteNonQuery();
								}

								await ReAllocateModifierTransactions(pModel.PosTabID, pModel.TransactionID, pTran.CancelTransactionID, DB, pDBTran);
							}
						}

						if (pModel.Saved)
						{
							if (pTran.ProductID > 0)
							{
								// Recipe sales data is linked from the old transaction to the new
								// one only for products that are recipes.
								if (Recipes.IsProductRecipe(pTran.ProductID))
								{
									await Recipes.SaveRecipeProductSalesData(pModel.TransactionID, pTran.TransactionID, DB, pDBTran);
								}
							}
						}

						// The commit follows a successful cancellation regardless of the value of
						// pModel.Saved.
						if (disposeDBTran)
						{
							pDBTran?.Commit();
						}

						return pModel;
					}

					if (disposeDBTran)
					{
						pDBTran?.Rollback();
					}
				}
			}
			catch
			{
				if (disposeDBTran)
				{
					// An owned transaction is rolled back only while it still has a connection;
					// the exception is then rethrown unchanged.
					if ((pDBTran != null) && (pDBTran.Connection != null))
					{
						pDBTran.Rollback();
					}
				}

				throw;
			}
			finally
			{
				// Cleanup runs on every exit path, but only for resources this method created.
				if (disposeDBTran)
				{
					pDBTran?.Dispose();
				}

				if (disposeDB && (DB != null))
				{
					DB.Dispose();
				}
			}

			return pModel;
		}

		/// <summary>
		/// Moves modifier rows from a cancelled parent transaction to its replacement within the
		/// same POS tab. For example, with tab 12, cancelled ID 900 and new ID 905, rows with
		/// Modifier_TransactionID 900 and PosTabID 12 are updated to 905. Returns false for any
		/// non-positive ID, when no row matches, or on error.
		/// </summary>
		private static async Task<bool> ReAllocateModifierTransactions(int pPosTabID, int pTransactionID, int pCancelledTransactionID, IDatabase DB, DbTransaction pDBTran)
		{
			if ((pPosTabID <= 0) || (pTransactionID <= 0) || (pCancelledTransactionID <= 0))
			{
				return false;
			}

			try
			{
				// The same WHERE clause is used for both the existence check and the update, so
				// both address exactly the same rows.
				var whereStr = " WHERE Modifier_TransactionID=" + pCancelledTransactionID + " AND PosTabID=" + pPosTabID;
				if (!await DBUtils.Exists("SdTransactions", whereStr, null, DB, pDBTran))
				{
					return false;
				}

				var updateStr = "UPDATE SdTransactions SET Modifier_TransactionID=" + pTransactionID + " " + whereStr;
				DB.CreateCommand(updateStr, pDBTran);
				return (await DB.ExecuteNonQuery() > 0);
			}
			catch (Exception ex)
			{
				// Errors are logged under the daily sales log type and not rethrown, so the caller
				// continues and the enclosing transaction is not rolled back by this method.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DailySales, "", ex);
			}

			return false;
		}

		/// <summary>
		/// Overwrites every column of the existing row identified by the model's TransactionID with
		/// the model's values. IDs go through SQLSetIdStr, text through Tables.SQLString, and dates
		/// and money through parameters. Returns true when at least one row was updated.
		/// </summary>
		private static async Task<bool> updatePayment(SdhTransactionModel pModel, IDatabase DB, DbTransaction pDBTran)
		{
			if (pModel.TransactionID <= 0)
			{
				return false;
			}

			if (pModel.PaymentTypeID <= 0)
			{
				return false;
			}

			try
			{
				// IsIncome is derived from whether TransactionType is Sales. A negative Adults
				// value is written as 0 unless it is -2, which is kept; negative child counts
				// become 0. For example, Adults -1 is stored as 0, Adults -2 as -2 and Child1 -3
				// as 0.
				var SQLstring = "UPDATE SdTransactions SET " +
					"TransactionID=" + DBUtils.SQLSetIdStr(pModel.TransactionID) + "," +
					"ReservationID=" + DBUtils.SQLSetIdStr(pModel.ReservationID) + "," +
					"PosTabID=" + DBUtils.SQLSetIdStr(pModel.PosTabID) + "," +
					"VenueID=" + DBUtils.SQLSetIdStr(pModel.VenueID) + "," +
					"ProductID=" + DBUtils.SQLSetIdStr(pModel.ProductID) + "," +
					"UserID=" + DBUtils.SQLSetIdStr(pModel.UserID) + "," +
					"AccountID=" + DBUtils.SQLSetIdStr(pModel.AccountID) + "," +
					"ContactID=" + DBUtils.SQLSetIdStr(pModel.ContactID) + "," +
					"TransferedFrom_ReservationID=" + DBUtils.SQLSetIdStr(pModel.OriginalReservationID) + "," +
					"Original_AccountID=" + DBUtils.SQLSetIdStr(pModel.OriginalAccountID) + "," +
					"BankDate=@BankDate," + 
					"DateCreated=@DateCreated," + 
					"DateEffective=@DateEffective," + 
					"DateChanged=@DateChanged," +
					"ExportDate=@ExportDate," + 
					"ChangeReason=" + await Tables.SQLString("SdTransactions", "ChangeReason", pModel.ChangeReason, true) + "," + 
					"Comments=" + await Tables.SQLString("SdTransactions", "Comments", pModel.Comments, true) + "," +
					"Quantity=" + pModel.Quantity + "," + 
					"Amount=@Amount," +
					"InvRecp=" + await Tables.SQLString("SdTransactions", "InvRecp", pModel.InvRecp, true) + "," +
					"IsCashSale=" + DatabaseHandler.SQLBoolean(pModel.IsCashSale) + "," +
					"IsTransferred=" + DatabaseHandler.SQLBoolean(pModel.IsTransferred) + "," +
					"IsIncome=" + DatabaseHandler.SQLBoolean(pModel.TransactionType == TransactionTypes.Sales) + "," +
					"PaymentTypeID=" + DBUtils.SQLSetIdStr(pModel.PaymentTypeID) + "," +
					"Tax1_TaxID=" + DBUtils.SQLSetIdStr(pModel.Tax1ID) + "," +
					"Tax1=@Tax1," +
					"AmountInclLevies=@AmountInclLevies," +
					"Tomsa_TransactionID=" + DBUtils.SQLSetIdStr(pModel.TomsaTransID) + "," +
                    "Comm_TransactionID=" + DBUtils.SQLSetIdStr(pModel.CommTransID) + "," +
                    "Package_RateNameID=" + DBUtils.SQLSetIdStr(pModel.PackageID) + "," +
					"CreditNoteID=" + DBUtils.SQLSetIdStr(pModel.CreditNoteID) + "," +
					"BPayRefund_TransactionID=" + DBUtils.SQLSetIdStr(pModel.BPayRefundID) + "," +
					"LevyID=" + DBUtils.SQLSetIdStr(pModel.LevyID) + "," +
					"ExpenseTypeID=" + DBUtils.SQLSetIdStr(pModel.ExpenseTypeID) + "," +
					"CommissionPaid=" + DatabaseHandler.SQLBoolean(pModel.CommissionPaid) + "," +
					"IsOpenBalance=" + DatabaseHandler.SQLBoolean(pModel.IsOpenBalance) + "," +
					"Change_UserID=" + DBUtils.SQLSetIdStr(pModel.ChangeByUserID) + "," +
					"Conf_ReservationID=" + DBUtils.SQLSetIdStr(pModel.ConfResID) + "," +
					"IsPOSPrinted=" + DatabaseHandler.SQLBoolean(pModel.IsPOSPrinted) + "," +
					"POSComment=" + await Tables.SQLString("SdTransactions", "POSComment", pModel.POSComment, true) + "," +
					"Cancel_TransactionID=" + DBUtils.SQLSetIdStr(pModel.CancelTransactionID) + "," +
					"UnitPrice=@UnitPrice," +
					"Tax1Perc=" + pModel.Tax1Perc + "," +
					"CRSPaymentNo=" + DBUtils.SQLSetIdStr(pModel.CRSPaymentNo) + "," +
					"CRSChargeNo=" + DBUtils.SQLSetIdStr(pModel.CRSChargeNo) + "," +
					"POSRevenueID=" + DBUtils.SQLSetIdStr(pModel.POSRevenueID) + "," +
					"TipPaid=" + DatabaseHandler.SQLBoolean(pModel.TipPaid) + "," +
					"TipPaid_TransactionID=" + DBUtils.SQLSetIdStr(pModel.TipPaid_TransactionID) + "," +
					"PackageGroupID=" + DBUtils.SQLSetIdStr(pModel.PackageGroupID) + "," +
					"POSReceipt=" + await Tables.SQLString("SdTransactions", "POSReceipt", pModel.POSReceipt, true) + "," +
					"Tip_UserID=" + DBUtils.SQLSetIdStr(pModel.Tip_UserID) + "," +
					"Tip_TransactionID=" + DBUtils.SQLSetIdStr(pModel.Tip_TransactionID) + "," +
					"Adults=" + (((pModel.Adults < 0) && (pModel.Adults != -2)) ? 0 : pModel.Adults) + "," +
					"Child1=" + ((pModel.Child1 < 0) ? 0 : pModel.Child1) + "," +
					"Child2=" + ((pModel.Child2 < 0) ? 0 : pModel.Child2) + "," +
					"Child3=" + ((pModel.Child3 < 0) ? 0 : pModel.Child3) + "," + 
					"ForexCurrencyID=" + DBUtils.SQLSetIdStr(pModel.ForexCurrencyID) + "," +
					"ForexAmount=@ForexAmount," + 
					"ForexExchangeRate=@ForexExchangeRate," +
					"ForexSymbol=" + await Tables.SQLString("SdTransactions", "ForexSymbol", pModel.ForexSymbol, true) +
					", Change_TransactionID=" + DBUtils.SQLSetIdStr(pModel.ChangeTransactionID) +
					", LevySource_TransactionID=" + DBUtils.SQLSetIdStr(pModel.LevySource_TransactionID) +
					", RateNameID=" + DBUtils.SQLSetIdStr(pModel.RateNameID) +
					", CRS_TransactionID=" + DBUtils.SQLSetIdStr(pModel.CRS_TransactionID) + 
					", CRS_DateCreated=@CRS_DateCreated" + 
					", POSTerminalIDs=" + DBUtils.SQLString(pModel.POSTerminalID) +
					", SalesDepartmentID=" + DBUtils.SQLSetIdStr(pModel.SalesDepartmentID) +
                    ", StorageAreaID=" + DBUtils.SQLSetIdStr(pModel.StorageAreaID) +
                    ", StockUpdated=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.StockUpdated) +
                    ", StockExcluded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.StockExcluded) +
                    ", Room_ProductID=" + DBUtils.SQLSetIdStr(pModel.Room_ProductID) +
                    ", CostPrice=@CostPrice" +
					", IsPrePaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsPrePaid) +
					", CreditNote_InvoiceID=" + DBUtils.SQLSetIdStr(pModel.CreditNote_InvoiceID) +
					", WriteOff_InvoiceID=" + DBUtils.SQLSetIdStr(pModel.WriteOff_InvoiceID) +
					", IsLongStay=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.IsLongStay) +
					", CashChangeAmount=@CashChangeAmount" +
					", Modifier_TransactionID =" + DBUtils.SQLSetIdStr(pModel.Modifier_TransactionID) +
					", CategoryID =" + DBUtils.SQLSetIdStr(pModel.CategoryID) +
					", ConsumedIndicator =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ConsumedIndicator) +
					", PayoutReason =" + DBUtils.SQLString(pModel.PayoutReason) +
					", ChargedByUserID =" + DBUtils.SQLSetIdStr(pModel.ChargedByUserID) +
					", HasBeenPlated =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.HasBeenPlated) +
					", Barcode =" + DBUtils.SQLString(pModel.Barcode) +
					", Tip_AccountID =" + DBUtils.SQLSetIdStr(pModel.Tip_AccountID) +
					", SubCategoryID =" + DBUtils.SQLSetIdStr(pModel.SubCategoryID) +
					", ProductTypeType =" + ((int)pModel.ProductTypeType).ToString() + "" +
					", Refund_TransactionID =" + DBUtils.SQLSetIdStr(pModel.RefundID) +
					", Cancellation_TransactionID =" + DBUtils.SQLSetIdStr(pModel.CancellationID) +
                    ", OwnerCommissionPerc=@OwnerCommissionPerc"
					;

				// The WHERE clause uses the same TransactionID written in the SET list, so the
				// row's ID itself never changes.
				SQLstring += " WHERE TransactionID ="  + DBUtils.SQLSetIdStr(pModel.TransactionID);

				DB.CreateCommand(SQLstring, pDBTran);

				// Only the bank date is cut to its date part; the other dates keep their time of
				// day.
				DB.AddParameter("@BankDate", System.Data.DbType.DateTime, pModel.BankDate.Date, System.Data.ParameterDirection.Input);
				DB.AddParameter("@DateCreated", System.Data.DbType.DateTime, pModel.DateCreated, System.Data.ParameterDirection.Input);
				DB.AddParameter("@DateEffective", System.Data.DbType.DateTime, pModel.DateEffective, System.Data.ParameterDirection.Input);
				DB.AddParameter("@DateChanged", System.Data.DbType.DateTime, pModel.DateChanged, System.Data.ParameterDirection.Input);
				// ExportDate is written as NULL on every update made here.
				DB.AddParameter("@ExportDate", System.Data.DbType.DateTime, DBNull.Value, System.Data.ParameterDirection.Input);
				DB.AddParameter("@Amount", System.Data.DbType.Currency, pModel.Amount, System.Data.ParameterDirection.Input);
				DB.AddParameter("@Tax1", System.Data.DbType.Currency, pModel.Tax1, System.Data.ParameterDirection.Input);
				DB.AddParameter("@AmountInclLevies", System.Data.DbType.Currency, pModel.AmountInclLevies, System.Data.ParameterDirection.Input);
				DB.AddParameter("@UnitPrice", System.Data.DbType.Currency, pModel.UnitPrice, System.Data.ParameterDirection.Input);
				DB.AddParameter("@ForexAmount", System.Data.DbType.Currency, pModel.ForexAmount, System.Data.ParameterDirection.Input);
				DB.AddParameter("@ForexExchangeRate", System.Data.DbType.Currency, pModel.ForexExchangeRate, System.Data.ParameterDirection.Input);
				DB.AddParameter("@CRS_DateCreated", System.Data.DbType.DateTime, pModel.CRS_DateCreated, System.Data.ParameterDirection.Input);
				DB.AddParameter("@CostPrice", System.Data.DbType.Currency, pModel.CostPrice, System.Data.ParameterDirection.Input);
				DB.AddParameter("@CashChangeAmount", System.Data.DbType.Currency, pModel.CashChangeAmount, System.Data.ParameterDirection.Input);
				DB.AddParameter("@OwnerCommissionPerc", System.Data.DbType.Double, pModel.OwnerCommissionPerc, System.Data.ParameterDirection.Input);

				int recs = await DB.ExecuteNonQuery();

				return (recs > 0);
			}
			catch (Exception ex)
			{
				// The error is logged and then rethrown wrapped, so an owning EditTransaction
				// rolls back its transaction in its catch block.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.EditTransaction, "", ex);
				throw new Exception("Error saving transactions", ex);
			}
		}

		/// <summary>
		/// Decides whether an edit may update a payment row in place: it needs a positive
		/// TransactionID and PaymentTypeID, and, when a stored row exists, no difference in
		/// DateCreated, DateEffective, BankDate, Quantity, Amount or UnitPrice. Unlike
		/// ValueChanged, Amount is compared exactly here. When no stored row is given, only the ID
		/// checks apply.
		/// </summary>
		private static bool mustEditPayment(SdhTransactionModel pModel, SdhTransactionModel pTran) 
		{
			if (pModel.TransactionID <= 0)
			{
				return false;
			}

			if (pModel.PaymentTypeID <= 0)
			{
				return false;
			}

			if (pTran != null)
			{
				if ((pModel.DateCreated != pTran.DateCreated) || (pModel.DateEffective != pTran.DateEffective) || (pModel.BankDate != pTran.BankDate) || (pModel.Quantity != pTran.Quantity) || (pModel.Amount != pTran.Amount) || (pModel.UnitPrice != pTran.UnitPrice))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Cancels the uninvoiced charges recorded with TransferedFrom_ReservationID equal to the
		/// reservation in two passes: first CRS-linked rows that are not payments, then rows with a
		/// package rate or product type type 0. Each row is loaded again and skipped when invoiced.
		/// Returns false only for a non-positive reservation ID; errors are rethrown wrapped.
		/// </summary>
		public static async Task<bool> DeleteCRSTransactions(int pResID, int pUserID)
		{
			if (pResID <= 0)
			{
				return false;
			}

			try
			{
				// NOLOCK lets the read see uncommitted rows and avoids waiting on other writers.
				var SQLstring = String.Format(@"
						SELECT
							TransactionID
						FROM
							SdTransactions WITH (NOLOCK)
						WHERE
							Cancel_TransactionID IS NULL
							AND CRS_TransactionID IS NOT NULL
							AND PaymentTypeID IS NULL
							AND SdTransactions.TransferedFrom_ReservationID={0}
				", pResID);

				using (var DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLstring);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							var pTran = await Load(await DB.SQLGetId(SQLdta, 0));
							if (pTran != null)
							{
								if(!IsInvoiced(pTran.TransactionID))
								{
									// The cancellation is called without this handler, so each
									// cancellation runs apart from the handler whose reader is
									// still open here.
									await CancelTransaction(pTran, "reservation updated by SRS ", pUserID, -1);
								}
							}
						}
					}

					SQLstring = "SELECT TransactionID" +
								" FROM SdTransactions WITH (NOLOCK)" +
							" INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
							" INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
							" WHERE Cancel_TransactionID IS NULL AND SdTransactions.TransferedFrom_ReservationID=" + pResID +
							" AND ((SdTransactions.Package_RateNameID > 0) OR (SdlProductTypes.ProductTypeType=" + 0 + "))";
					// This second query runs on the same handler after the first reader has been
					// disposed.
					DB.CreateCommand(SQLstring);

					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							var pTran = await Load(await DB.SQLGetId(SQLdta, 0));
							if (pTran != null)
							{
								if(!IsInvoiced(pTran.TransactionID))
								{
									await CancelTransaction(pTran, "reservation updated by SRS ", pUserID, -1);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not cancel transactions", ex);
			}

			return true;
		}

		// Check if any accommodation or package transactions are part of an invoice
		public static async Task<bool> IsAccommodationChargeInvoiced(int pResID)
		{
			// Counts invoice links that are not cancelled, for uncancelled transactions of product
			// type type 0 or 2 on the reservation; returns true when that count is above zero and
			// false when the value is NULL or no row is read.
			var SQLstring = "SELECT Count(*) FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false)
							+ " AND TransactionID IN (SELECT TransactionID" +
								" FROM SdTransactions WITH (NOLOCK)" +
							" INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
							" INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
							" WHERE SdTransactions.Cancel_TransactionID IS NULL" +
							" AND (SdlProductTypes.ProductTypeType=" + 0 + " OR SdlProductTypes.ProductTypeType=" + 2 + ")" +
							" AND SdTransactions.ReservationID=" + DBUtils.SQLSetIdStr(pResID) + ")";

			try
			{
				using (var DB = DatabaseHandler.GetDatabaseHandler(""))
				{
                    DB.CreateCommand(SQLstring);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						if (await SQLdta.ReadAsync())
						{
							return ((!await SQLdta.IsDBNullAsync(0)) && (SQLdta.GetInt32(0) > 0));
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not cancel transactions", ex);
			}

			return false;
		}

		// Count the non cancelled transactions that are part of an invoice
		public static async Task<int> IsAllTransInvoiced(int pResID, int pAccID, int pContactID)
		{
			// The filter is chosen in order: a positive account ID restricts to that account, else
			// a positive contact ID restricts to rows with no account and that contact, else all
			// rows on the reservation count. Each branch appends the parenthesis that closes the
			// subquery; for example pAccID 0 and pContactID 7 add AccountID IS NULL AND
			// ContactID=7 and then the closing parenthesis.
			var SQLstring = " SELECT Count(*) FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false)
							+ " AND TransactionID IN (SELECT TransactionID" +
								" FROM SdTransactions WITH (NOLOCK)" +
							" WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID=" + pResID;
			if (pAccID > 0)
			{
				SQLstring = SQLstring + " AND AccountID=" + pAccID + ")";
			}
			else if (pContactID > 0)
			{
				SQLstring = SQLstring + " AND AccountID IS NULL AND ContactID=" + pContactID + ")";
			}
			else
			{
				SQLstring = SQLstring + ")";
			}

			try
			{
				using (var DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLstring);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						if (await SQLdta.ReadAsync())
						{
							return SQLdta.GetInt32(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load invoiced transactions", ex);
			}

			return 0;
		}

		// Count the non cancelled transactions still on the booking
		public static async Task<int> AllTransOnBooking(int pResID, int pAccID, int pContactID)
		{
			// Uses the same account-then-contact filter order as IsAllTransInvoiced, but counts
			// the transactions themselves rather than invoice links, and with no subquery to
			// close.
			var SQLstring = " SELECT Count(*) FROM SdTransactions WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND ReservationID=" + pResID;
			if (pAccID > 0)
			{
				SQLstring = SQLstring + " AND AccountID=" + pAccID;
			}
			else if (pContactID > 0)
			{
				SQLstring = SQLstring + " AND AccountID IS NULL AND ContactID=" + pContactID;
			}

			try
			{
				using (var DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLstring);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						if (await SQLdta.ReadAsync())
						{
							return SQLdta.GetInt32(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load reservation transactions", ex);
			}

			return 0;
		}

		/// <summary>
		/// Returns the uncancelled rows of a POS tab followed by the rows that
		/// getAllocatedTransOnAccOrRes returns for that tab; a null result from LoadTransactions is
		/// replaced by an empty list so the append still works, and any error is rethrown wrapped.
		/// </summary>
		public static async Task<List<SdhTransactionModel>> LoadPosTableTransactions(int pPosTabId)
		{
			List<SdhTransactionModel> transList = new List<SdhTransactionModel>();
			try
			{
				transList = await LoadTransactions("WHERE PosTabID=" + DBUtils.SQLSetIdStr(pPosTabId) + " AND Cancel_TransactionID IS NULL");
				if (transList == null)
				{
					transList = new List<SdhTransactionModel>();
				}
				transList.AddRange(await getAllocatedTransOnAccOrRes(pPosTabId));
			}
			catch (Exception ex)
			{
				throw new Exception("Could not get transactions", ex);
			}

			return transList;
		}

	}
}
