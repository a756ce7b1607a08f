/*
 * Builds a stock movement report for one product or all products, in one storage area or all
 * areas, over a date window. GetStockMovementDetails fills a StockMovementModel by awaiting seven
 * private readers one after another: sales, stock-take variances, issues, transfers, losses, goods
 * received and returns. Each reader builds a SQL batch whose optional filters are added only for
 * positive IDs, and binds the same parameter names to match. It then walks the result sets in the
 * order the batch emits them, mapping columns by position into the model's structs. The sales,
 * loss and returns readers also look up the product's SmallUnitsProductID, so movements recorded
 * against that linked product are reported as well.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
	/// <summary>
	/// Stateless holder of static readers; no fields are shared, and each reader opens and disposes
	/// its own database handler.
	/// </summary>
	public class StockMovement
	{
		/// <summary>
		/// The calls are awaited in sequence, so one report makes seven separate round trips. A
		/// product or storage area ID of zero or below removes that filter. pSoldViaResConf changes
		/// only the sales query.
		/// </summary>
		public static async Task<StockMovementModel> GetStockMovementDetails(int pProductID, int pStorageAreaID, DateTime pFromDate,
																				DateTime pToDate, bool pSoldViaResConf)
		{
			StockMovementModel vObj = new StockMovementModel();
			vObj.Sales = await getSalesMovement(pProductID, pStorageAreaID, pFromDate, pToDate, pSoldViaResConf);
			vObj.Variances = await getStockTakeVariances(pProductID, pStorageAreaID, pFromDate, pToDate);
			vObj.Issues = await getIssuedOutMovement(pProductID, pStorageAreaID, pFromDate, pToDate);
			vObj.Transfers = await getTransferedMovement(pProductID, pStorageAreaID, pFromDate, pToDate);
			vObj.Losses = await getStockLoss(pProductID, pStorageAreaID, pFromDate, pToDate);
			vObj.GoodsRecieved = await getGoodsRecievedMovement(pProductID, pStorageAreaID, pFromDate, pToDate);
			vObj.Returns = await getReturnsMovement(pProductID, pStorageAreaID, pFromDate, pToDate);
			return vObj;
		}
		/// <summary>
		/// Returns every sales row from up to four result sets in one batch: direct sales, direct
		/// sales of the smaller-unit product, recipe ingredients, and smaller-unit recipe
		/// ingredients. The reader below consumes the sets strictly in that order.
		/// </summary>
		private static async Task<List<StockMovementModel.SalesStruct>> getSalesMovement(int pProductID, int pStorageAreaID, DateTime pFromDate,
																					DateTime pToDate, bool pSoldViaResConf)
		{
			List<StockMovementModel.SalesStruct> vSales = new List<StockMovementModel.SalesStruct>();
			// Loaded only when a product is given. It supplies the @SmallerUnitProductID value and
			// decides whether the second result set is kept.
			SdhProductModel vProduct = null;
			if (pProductID > 0)
				vProduct = SdhProduct.GetProduct(pProductID);
			// First set: direct sales of the product itself, with the quantity rounded to two
			// decimals and null money columns turned into zero.
			string vSelStmt = @" SELECT T.TransactionID,T.ProductID,T.DateCreated,ISNULL(CONVERT(DECIMAL(18, 2), T.Quantity), 0) AS SoldUnits,ISNULL(T.CostPrice, 0) AS CostPrice,ISNULL(T.Amount, 0) AS SalesAmount,T.Comments,ISNULL(T.Tax1, 0) AS SalesTax FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=T.ProductID WHERE ";
			// The flag picks one of two mutually exclusive row groups. True takes rows with
			// StockUpdated false and no PosTabID; false takes rows with StockUpdated true and a
			// PosTabID.
			if (pSoldViaResConf)
				vSelStmt += " T.StockUpdated = " + DatabaseHandler.SQLBoolean(false) + " AND T.PosTabID IS NULL";
			else
				vSelStmt += " T.StockUpdated = " + DatabaseHandler.SQLBoolean(true) + " AND T.PosTabID IS NOT NULL";
			// The window excludes its start and includes its end. Cancelled transactions, those
			// with a Cancel_TransactionID, are skipped.
			vSelStmt += " AND T.DateCreated > @FromDate AND T.DateCreated <= @ToDate AND T.Cancel_TransactionID IS NULL" +
						(pProductID > 0 ? " AND T.ProductID = @ProductID" : "") +
						(pStorageAreaID > 0 ? " AND T.StorageAreaID = @StorageAreaID" : "");
			// Rows count as not returned when ReturnedDate is null or no later than the SQL
			// datetime minimum. A real return date moves the row out of sales and into
			// getReturnsMovement.
			vSelStmt += " AND (T.ReturnedDate IS NULL OR T.ReturnedDate <= CAST('1753-1-1' AS DATETIME))";
			// Second set: the same filters aimed at the smaller-unit product. Its quantity is
			// multiplied by the product's SalesQuantity, with 1 used when that is zero, and then
			// converted by GetStockBalanceAsUnits. For example, a quantity of 3 with a
			// SalesQuantity of 6 passes 18 to the function.
			vSelStmt += " SELECT T.TransactionID,T.ProductID,T.DateCreated,dbo.GetStockBalanceAsUnits(T.ProductID, (ISNULL(T.Quantity, 0) * (CASE WHEN P.SalesQuantity <> 0 THEN P.SalesQuantity ELSE 1 END))) AS SoldUnits,ISNULL(T.CostPrice, 0) AS CostPrice,ISNULL(T.Amount, 0) AS SalesAmount,T.Comments,ISNULL(T.Tax1, 0) AS SalesTax FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=T.ProductID WHERE ";
			if (pSoldViaResConf)
				vSelStmt += " T.StockUpdated = " + DatabaseHandler.SQLBoolean(false) + " AND T.PosTabID IS NULL";
			else
				vSelStmt += " T.StockUpdated = " + DatabaseHandler.SQLBoolean(true) + " AND T.PosTabID IS NOT NULL";
			vSelStmt += " AND T.DateCreated > @FromDate AND T.DateCreated <= @ToDate AND T.Cancel_TransactionID IS NULL" +
						(pProductID > 0 ? " AND T.ProductID = @SmallerUnitProductID" : "") +
						(pStorageAreaID > 0 ? " AND T.StorageAreaID = @StorageAreaID" : "");
			vSelStmt += " AND (T.ReturnedDate IS NULL OR T.ReturnedDate <= CAST('1753-1-1' AS DATETIME))";

			// Third set: recipe ingredient usage per sale. When the line's QuantitySold is
			// nonzero, the units are QuantitySold times the transaction quantity. Otherwise the
			// recipe quantity in force on the sale date is used: the latest AppliedDate on or
			// before DateCreated, or else the earliest one on record. That value is converted by
			// GetStockBalanceAsUnits and multiplied by the transaction quantity. Column 7 here is
			// CategoryID, not a tax amount.
			string vSelRecStmt = " SELECT SdTransactions.TransactionID,TRP.ProductID,SdTransactions.DateCreated,CASE WHEN ISNULL(TRP.QuantitySold, 0) <> 0\tTHEN TRP.QuantitySold * SdTransactions.Quantity\tELSE dbo.GetStockBalanceAsUnits(TRP.ProductID, ISNULL(\t\t(SELECT TOP 1 RPQ.Quantity FROM SdlRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.ProductID = TRP.ProductID AND RPQ.RecipeID = TRP.RecipeID AND RPQ.AppliedDate <= SdTransactions.DateCreated ORDER BY RPQ.AppliedDate DESC),\t\t(SELECT TOP 1 RPQ2.Quantity FROM SdlRecipeProductsQty RPQ2 WITH (NOLOCK) WHERE RPQ2.ProductID = TRP.ProductID AND RPQ2.RecipeID = TRP.RecipeID ORDER BY RPQ2.AppliedDate ASC)\t)) * SdTransactions.Quantity END AS MeasurementQuantity,ISNULL(TRP.CostPrice, 0) AS CostPrice,ISNULL(TRP.SellingPrice, 0) AS SellingPrice,SdTransactions.Comments,SdTransactions.CategoryID FROM SdTransactions WITH (NOLOCK) INNER JOIN SxTransactionRecipeProducts TRP WITH (NOLOCK) ON TRP.TransactionID = SdTransactions.TransactionID" + (pProductID > 0 ? " AND TRP.ProductID = @ProductID" : "") + " WHERE ";
			// The same StockUpdated and PosTabID split as the direct sales sets. Here the product
			// filter sits in the join's ON clause, which has the same effect as a WHERE filter on
			// an inner join.
			if (pSoldViaResConf)
				vSelRecStmt += " SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.PosTabID IS NULL";
			else
				vSelRecStmt += " SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.PosTabID IS NOT NULL";
			vSelRecStmt += " AND SdTransactions.DateCreated > @FromDate AND SdTransactions.DateCreated <= @ToDate AND SdTransactions.Cancel_TransactionID IS NULL" +
						(pStorageAreaID > 0 ? " AND SdTransactions.StorageAreaID = @StorageAreaID" : "");
			vSelRecStmt += " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME))";
			// Fourth set: the same recipe query, but matching ingredient lines for the
			// smaller-unit product.
			vSelRecStmt += " SELECT SdTransactions.TransactionID,TRP.ProductID,SdTransactions.DateCreated,CASE WHEN ISNULL(TRP.QuantitySold, 0) <> 0\tTHEN TRP.QuantitySold * SdTransactions.Quantity\tELSE dbo.GetStockBalanceAsUnits(TRP.ProductID, ISNULL(\t\t(SELECT TOP 1 RPQ.Quantity FROM SdlRecipeProductsQty RPQ WITH (NOLOCK) WHERE RPQ.ProductID = TRP.ProductID AND RPQ.RecipeID = TRP.RecipeID AND RPQ.AppliedDate <= SdTransactions.DateCreated ORDER BY RPQ.AppliedDate DESC),\t\t(SELECT TOP 1 RPQ2.Quantity FROM SdlRecipeProductsQty RPQ2 WITH (NOLOCK) WHERE RPQ2.ProductID = TRP.ProductID AND RPQ2.RecipeID = TRP.RecipeID ORDER BY RPQ2.AppliedDate ASC)\t)) * SdTransactions.Quantity END AS MeasurementQuantity,ISNULL(TRP.CostPrice, 0) AS CostPrice,ISNULL(TRP.SellingPrice, 0) AS SellingPrice,SdTransactions.Comments,SdTransactions.CategoryID FROM SdTransactions WITH (NOLOCK) INNER JOIN SxTransactionRecipeProducts TRP WITH (NOLOCK) ON TRP.TransactionID = SdTransactions.TransactionID" + (pProductID > 0 ? " AND TRP.ProductID = @SmallerUnitProductID" : "") + " WHERE ";
			if (pSoldViaResConf)
				vSelRecStmt += " SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.PosTabID IS NULL";
			else
				vSelRecStmt += " SdTransactions.StockUpdated = " + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.PosTabID IS NOT NULL";
			vSelRecStmt += " AND SdTransactions.DateCreated > @FromDate AND SdTransactions.DateCreated <= @ToDate AND SdTransactions.Cancel_TransactionID IS NULL" +
						(pStorageAreaID > 0 ? " AND SdTransactions.StorageAreaID = @StorageAreaID" : "");
			vSelRecStmt += " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME))";
			// Appending the recipe statements fixes the final order of the four result sets in the
			// batch.
			vSelStmt += vSelRecStmt;

			using (IDatabase vDB = DatabaseHandler.GetDatabaseHandler())
			{
				vDB.CreateCommand(vSelStmt, null);
				vDB.SetCommandTimeout(0);
				// DateTime.MinValue lies outside the range of SQL datetime, so an unset start date
				// is sent as SqlDateTime.MinValue.
				vDB.AddParameter("@FromDate", DbType.DateTime, pFromDate == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue : pFromDate, ParameterDirection.Input);
				vDB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);
				if (pProductID > 0)
				{
					vDB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
					// @SmallerUnitProductID is bound only when the product lookup succeeded. The
					// batch references it whenever a product ID is given.
					if (vProduct != null && vProduct.ProductID > 0)
						vDB.AddParameter("@SmallerUnitProductID", DbType.Int32, vProduct.SmallUnitsProductID, ParameterDirection.Input);
				}
				if (pStorageAreaID > 0)
					vDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
				using (var vDR = await vDB.ExecuteReader(true))
				{
					// HasRows guards only the first set; each later set is reached through
					// NextResultAsync.
					if (vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.SalesStruct vSalesMov = new StockMovementModel.SalesStruct();
							vSalesMov.TransactionID = await vDB.SQLGetId(vDR, 0);
							vSalesMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vSalesMov.DateCreated = await vDB.SQLGetDateTime(vDR, 2);
							vSalesMov.Units = await vDB.SQLGetDecimal(vDR, 3);
							vSalesMov.CostPrice = await vDB.SQLGetDecimal(vDR, 4);

							decimal vSalesAmount = await vDB.SQLGetDecimal(vDR, 5);
							decimal vTax = await vDB.SQLGetDecimal(vDR, 7);

							// The net sales price is the stored amount minus Tax1. For example, an
							// Amount of 115 with a Tax1 of 15 gives a SalesPrice of 100.
							vSalesMov.SalesPrice = vSalesAmount - vTax;
							vSalesMov.Comments = await vDB.SQLGetString(vDR, 6);
							vSales.Add(vSalesMov);
						}
					}
					// When no product was given, this set has no product filter and returns the
					// same rows as the first. The check below then drops every row, so none is
					// counted twice.
					if (await vDR.NextResultAsync() && vDR.HasRows) // Smaller unit products sold
					{
						while (await vDR.ReadAsync())
						{
							// The reader still advances through each row it skips, so the next
							// NextResultAsync call lands on the recipe set.
							if (vProduct == null || vProduct.SmallUnitsProductID <= 0)
								continue;
							StockMovementModel.SalesStruct vSalesMov = new StockMovementModel.SalesStruct();
							vSalesMov.TransactionID = await vDB.SQLGetId(vDR, 0);
							vSalesMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vSalesMov.DateCreated = await vDB.SQLGetDateTime(vDR, 2);
							vSalesMov.Units = await vDB.SQLGetDecimal(vDR, 3);
							vSalesMov.CostPrice = await vDB.SQLGetDecimal(vDR, 4);

							decimal vSalesAmount = await vDB.SQLGetDecimal(vDR, 5);
							decimal vTax = await vDB.SQLGetDecimal(vDR, 7);
							vSalesMov.SalesPrice = vSalesAmount - vTax;
							vSalesMov.Comments = await vDB.SQLGetString(vDR, 6);
							vSales.Add(vSalesMov);
						}
					}
					// Recipe rows carry no tax column. Tax is recomputed from the row's CategoryID
					// and then taken off the selling price.
					if (await vDR.NextResultAsync() && vDR.HasRows) // Recipe products sold
					{
						while (await vDR.ReadAsync())
						{
							var vAmount = await vDB.SQLGetDecimal(vDR, 5);
							// Column 7 is resolved to a tax ID, then to a percentage with a -1
							// argument. CalcTax applies that percentage to the selling price.
							var vTaxID = await SdhTaxes.GetTaxID(await vDB.SQLGetId(vDR, 7));
							decimal vTaxCalc = SdhTaxes.GetTaxPercentage(vTaxID, -1);
							var vTaxAmountCalc = SdhTaxes.CalcTax(vAmount, vTaxCalc);

							StockMovementModel.SalesStruct vSalesMov = new StockMovementModel.SalesStruct();
							vSalesMov.TransactionID = await vDB.SQLGetId(vDR, 0);
							vSalesMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vSalesMov.DateCreated = await vDB.SQLGetDateTime(vDR, 2);
							vSalesMov.Units = await vDB.SQLGetDecimal(vDR, 3);
							vSalesMov.CostPrice = await vDB.SQLGetDecimal(vDR, 4);
							// Unlike direct sales, the price here is SellingPrice, column 5, minus
							// the computed tax, not Amount minus Tax1.
							vSalesMov.SalesPrice = vAmount - vTaxAmountCalc;
							vSalesMov.Comments = await vDB.SQLGetString(vDR, 6);
							vSales.Add(vSalesMov);
						}
					}
					// This block repeats the recipe mapping for ingredient lines of the
					// smaller-unit product, taking tax the same way.
					if (await vDR.NextResultAsync() && vDR.HasRows) // Smaller unit recipe products sold
					{
						while (await vDR.ReadAsync())
						{
							var vAmount = await vDB.SQLGetDecimal(vDR, 5);
							var vTaxID = await SdhTaxes.GetTaxID(await vDB.SQLGetId(vDR, 7));
							decimal vTaxCalc = SdhTaxes.GetTaxPercentage(vTaxID, -1);
							var vTaxAmountCalc = SdhTaxes.CalcTax(vAmount, vTaxCalc);

							StockMovementModel.SalesStruct vSalesMov = new StockMovementModel.SalesStruct();
							vSalesMov.TransactionID = await vDB.SQLGetId(vDR, 0);
							vSalesMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vSalesMov.DateCreated = await vDB.SQLGetDateTime(vDR, 2);
							vSalesMov.Units = await vDB.SQLGetDecimal(vDR, 3);
							vSalesMov.CostPrice = await vDB.SQLGetDecimal(vDR, 4);
							vSalesMov.SalesPrice = vAmount - vTaxAmountCalc;
							vSalesMov.Comments = await vDB.SQLGetString(vDR, 6);
							vSales.Add(vSalesMov);
						}
					}
				}
				// The list keeps the result-set order: direct, smaller-unit, recipe, then
				// smaller-unit recipe rows.
				return vSales;
			}
		}
		/// <summary>
		/// Reads stock-take lines whose schedule has a DateStockUpdated inside the window. The
		/// window includes both ends, unlike most other readers here.
		/// </summary>
		private static async Task<List<StockMovementModel.VarianceStruct>> getStockTakeVariances(int pProductID, int pStorageAreaID,
																									DateTime pFromDate, DateTime pToDate)
		{
			// Discard milliseconds from pFromDate, as the update dates are compared without them
			pFromDate = pFromDate.AddMilliseconds(-pFromDate.Millisecond);
			List<StockMovementModel.VarianceStruct> vItems = new List<StockMovementModel.VarianceStruct>();
			// The variance is UnitsRecorded minus BalanceAvailable, converted by
			// GetStockBalanceAsUnits. For example, 12 recorded against 15 available passes -3.
			// Style 120 formats the date to whole seconds, so 10:15:30.750 is compared as
			// 10:15:30.
			string vSelStmt = @" SELECT  SC.ScheduleID,ST.ProductID,SC.DateStockUpdated,dbo.GetStockBalanceAsUnits(ST.ProductID,(ST.UnitsRecorded - ST.BalanceAvailable)) AS Variance,ST.Reason,ST.CostPrice FROM SdlStockSchedule SC WITH (NOLOCK) INNER JOIN SdlStockTake ST WITH (NOLOCK) ON ST.ScheduleID = SC.ScheduleID WHERE SC.DateStockUpdated IS NOT NULL AND CONVERT(DATETIME, CONVERT(VARCHAR(20), SC.DateStockUpdated, 120)) >= @FromDate AND CONVERT(DATETIME, CONVERT(VARCHAR(20), SC.DateStockUpdated, 120)) <= @ToDate" +
								(pProductID > 0 ? " AND ST.ProductID = @ProductID" : "") +
								(pStorageAreaID > 0 ? " AND SC.StorageAreaID = @StorageAreaID" : "");
			using (IDatabase vDB = DatabaseHandler.GetDatabaseHandler())
			{
				vDB.CreateCommand(vSelStmt, null);
				vDB.SetCommandTimeout(0);
				vDB.AddParameter("@FromDate", DbType.DateTime, pFromDate == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue : pFromDate, ParameterDirection.Input);
				vDB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);
				if (pProductID > 0)
					vDB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
				if (pStorageAreaID > 0)
					vDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
				using (var vDR = await vDB.ExecuteReader(true))
				{
					// Each stock-take line becomes one entry. The schedule's DateStockUpdated
					// fills DateCreated.
					if (vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.VarianceStruct vVarMov = new StockMovementModel.VarianceStruct();
							vVarMov.ScheduleID = await vDB.SQLGetId(vDR, 0);
							vVarMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vVarMov.DateCreated = await vDB.SQLGetDateTime(vDR, 2);
							vVarMov.Variance = await vDB.SQLGetDecimal(vDR, 3);
							vVarMov.Reason = await vDB.SQLGetString(vDR, 4);
							vVarMov.CostPrice = await vDB.SQLGetDecimal(vDR, 5);
							vItems.Add(vVarMov);
						}
					}
				}
			}
			return vItems;
		}
		/// <summary>
		/// Reads issued stock in the window, start excluded and end included, optionally narrowed
		/// to one product or storage area.
		/// </summary>
		private static async Task<List<StockMovementModel.IssuedStruct>> getIssuedOutMovement(int pProductID, int pStorageAreaID,
																									DateTime pFromDate, DateTime pToDate)
		{
			List<StockMovementModel.IssuedStruct> vItems = new List<StockMovementModel.IssuedStruct>();
			// The quantity is rounded to two decimals in SQL before any scaling below.
			string vSelStmt = " SELECT I.IssueID,I.ProductID,I.DateIssued,CONVERT(DECIMAL(18, 2), I.Quantity),I.Reason,ISNULL(I.CostPrice, 0) AS CostPrice\tFROM SdlIssuedStock I WITH (NOLOCK)  WHERE I.DateIssued > @FromDate AND I.DateIssued <= @ToDate" +
								(pProductID > 0 ? " AND I.ProductID = @ProductID" : "") +
								(pStorageAreaID > 0 ? " AND I.StorageAreaID = @StorageAreaID" : "");
			using (IDatabase vDB = DatabaseHandler.GetDatabaseHandler())
			{
				vDB.CreateCommand(vSelStmt, null);
				vDB.SetCommandTimeout(0);
				vDB.AddParameter("@FromDate", DbType.DateTime, pFromDate == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue : pFromDate, ParameterDirection.Input);
				vDB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);
				if (pProductID > 0)
					vDB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
				if (pStorageAreaID > 0)
					vDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
				using (var vDR = await vDB.ExecuteReader(true))
				{
					if (vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.IssuedStruct vIsuMov = new StockMovementModel.IssuedStruct();
							vIsuMov.IssueID = await vDB.SQLGetId(vDR, 0);
							vIsuMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vIsuMov.DateIssued = await vDB.SQLGetDateTime(vDR, 2);

							// The product is looked up once per row to decide the scaling. The
							// code reads vProd without a null check.
							var vProd = SdhProduct.GetProduct(await vDB.SQLGetId(vDR, 1));
							decimal vIssueQty = await vDB.SQLGetDecimal(vDR, 3);
							// Only bulk products are scaled. ML divides by 1000 and L by 1000000,
							// so 2500 stored for an ML product becomes 2.5. Other types and
							// non-bulk products keep the stored quantity.
							if (vProd.IsBulkProduct)
							{
								if (vProd.MeasurementTypeID == (int)MeasurementTypes.ML)
									vIssueQty = vIssueQty / 1000;
								else if (vProd.MeasurementTypeID == (int)MeasurementTypes.L)
									vIssueQty = vIssueQty / 1000000;
							}
							vIsuMov.Quantitiy = vIssueQty;
							vIsuMov.Reason = await vDB.SQLGetString(vDR, 4);
							vIsuMov.CostPrice = await vDB.SQLGetDecimal(vDR, 5);
							vItems.Add(vIsuMov);
						}
					}
				}
			}
			return vItems;
		}
		/// <summary>
		/// Returns transfers split into Out, with the area as source, and In, with the area as
		/// destination. With no storage area given, both lists hold every transfer in the window.
		/// </summary>
		private static async Task<StockMovementModel.TransfersClass> getTransferedMovement(int pProductID, int pStorageAreaID,
																							DateTime pFromDate, DateTime pToDate)
		{
			List<StockMovementModel.TransferedStruct> vItems = new List<StockMovementModel.TransferedStruct>();
			StockMovementModel.TransfersClass vItemsList = new StockMovementModel.TransfersClass();
			// The cost price is the average goods-on-hand UnitPrice for the product in the source
			// area, taken over rows whose StockTransferID is later than this transfer's. If there
			// are none, the average over all such rows is used instead.
			string vSelStmt = " SELECT STFrom.StockTransferID,STFrom.ProductID,STFrom.ToStorageAreaID,STFrom.FromStorageAreaID,STFrom.TransferDate,ISNULL(STFrom.Units, 0) AS StockTransferFromUnits,ISNULL( (SELECT AVG(SdlGoodsOnHand.UnitPrice) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE SdlGoodsOnHand.StockTransferID>STFrom.StockTransferID AND SdlGoodsOnHand.StorageAreaID=STFrom.FromStorageAreaID AND SdlGoodsOnHand.ProductID=STFrom.ProductID),(SELECT AVG(SdlGoodsOnHand.UnitPrice) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE SdlGoodsOnHand.StorageAreaID=STFrom.FromStorageAreaID AND SdlGoodsOnHand.ProductID=STFrom.ProductID) ) AS CostPrice FROM SdlStockTransfer STFrom WITH (NOLOCK) WHERE STFrom.TransferDate > @FromDate AND STFrom.TransferDate <= @ToDate" +
							(pProductID > 0 ? " AND STFrom.ProductID = @ProductID" : "") +
							(pStorageAreaID > 0 ? " AND STFrom.FromStorageAreaID = @StorageAreaID" : "");
			// The second set filters on ToStorageAreaID but still prices from the source area's
			// goods on hand.
			vSelStmt += " SELECT STTo.StockTransferID,STTo.ProductID,STTo.ToStorageAreaID,STTo.FromStorageAreaID,STTo.TransferDate,ISNULL(STTo.Units, 0) AS StockTransferFromUnits," +
							"ISNULL( (SELECT AVG(SdlGoodsOnHand.UnitPrice) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE SdlGoodsOnHand.StockTransferID>STTo.StockTransferID AND SdlGoodsOnHand.StorageAreaID=STTo.FromStorageAreaID AND SdlGoodsOnHand.ProductID=STTo.ProductID)" +
							",(SELECT AVG(SdlGoodsOnHand.UnitPrice) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE SdlGoodsOnHand.StorageAreaID=STTo.FromStorageAreaID AND SdlGoodsOnHand.ProductID=STTo.ProductID) " +
							") AS CostPrice " +
							"FROM SdlStockTransfer STTo WITH (NOLOCK) WHERE STTo.TransferDate > @FromDate AND STTo.TransferDate <= @ToDate" +
							(pProductID > 0 ? " AND STTo.ProductID = @ProductID" : "") +
							(pStorageAreaID > 0 ? " AND STTo.ToStorageAreaID = @StorageAreaID" : "");
			using (IDatabase vDB = DatabaseHandler.GetDatabaseHandler())
			{
				vDB.CreateCommand(vSelStmt, null);
				vDB.SetCommandTimeout(0);
				vDB.AddParameter("@FromDate", DbType.DateTime, pFromDate == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue : pFromDate, ParameterDirection.Input);
				vDB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);
				if (pProductID > 0)
					vDB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
				if (pStorageAreaID > 0)
					vDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
				using (var vDR = await vDB.ExecuteReader(true))
				{
					// A new list is started for each direction so Out and In never share an
					// instance.
					vItems = new List<StockMovementModel.TransferedStruct>();
					if (vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.TransferedStruct vStMov = new StockMovementModel.TransferedStruct();
							vStMov.StockTransferID = await vDB.SQLGetId(vDR, 0);
							vStMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vStMov.ToStorageAreaID = await vDB.SQLGetId(vDR, 2);
							vStMov.FromStorageAreaID = await vDB.SQLGetId(vDR, 3);
							vStMov.TransferDate = await vDB.SQLGetDateTime(vDR, 4);
							vStMov.Quantitiy = await vDB.SQLGetDecimal(vDR, 5);
							vStMov.CostPrice = await vDB.SQLGetDecimal(vDR, 6);
							vItems.Add(vStMov);
						}
					}
					// Out is assigned even when the first set is empty, so callers get an empty
					// list rather than null.
					vItemsList.Out = vItems;

					// In likewise gets an empty list when the second set is missing or has no
					// rows.
					vItems = new List<StockMovementModel.TransferedStruct>();
					if (await vDR.NextResultAsync() && vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.TransferedStruct vStMov = new StockMovementModel.TransferedStruct();
							vStMov.StockTransferID = await vDB.SQLGetId(vDR, 0);
							vStMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vStMov.ToStorageAreaID = await vDB.SQLGetId(vDR, 2);
							vStMov.FromStorageAreaID = await vDB.SQLGetId(vDR, 3);
							vStMov.TransferDate = await vDB.SQLGetDateTime(vDR, 4);
							vStMov.Quantitiy = await vDB.SQLGetDecimal(vDR, 5);
							vStMov.CostPrice = await vDB.SQLGetDecimal(vDR, 6);
							vItems.Add(vStMov);
						}
					}
					vItemsList.In = vItems;
				}
			}
			return vItemsList;
		}
		/// <summary>
		/// Reads stock losses in the window from two sets: losses of the product and losses of its
		/// smaller-unit product. Both are appended to one list.
		/// </summary>
		private static async Task<List<StockMovementModel.LossStruct>> getStockLoss(int pProductID, int pStorageAreaID,
																					DateTime pFromDate, DateTime pToDate)
		{
			List<StockMovementModel.LossStruct> vItems = new List<StockMovementModel.LossStruct>();
			SdhProductModel vProduct = null;
			if (pProductID > 0)
				vProduct = SdhProduct.GetProduct(pProductID);
			// The cost price comes from the linked transaction row. The subquery yields null when
			// no transaction matches the loss's TransactionID.
			string vSelStmt = @"  SELECT SL.StockLossID ,SL.TransactionID ,SL.ProductID ,SL.StorageAreaID ,SL.DateCreated ,SL.Reason,ISNULL(SL.Quantity, 0) AS StockLossUnits,(SELECT ISNULL(SdTransactions.CostPrice, 0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.TransactionID = SL.TransactionID) AS CostPrice FROM SdlStockLoss SL WITH (NOLOCK) WHERE SL.DateCreated > @FromDate AND SL.DateCreated <= @ToDate" +
								(pProductID > 0 ? " AND SL.ProductID = @ProductID" : "") +
								(pStorageAreaID > 0 ? " AND SL.StorageAreaID = @StorageAreaID" : "");
			// The second set scales the quantity by the product's SalesQuantity, with 1 used when
			// that is zero, then converts it by GetStockBalanceAsUnits. This mirrors the
			// smaller-unit sales query.
			vSelStmt += @"  SELECT SL.StockLossID,SL.TransactionID,SL.ProductID,SL.StorageAreaID,SL.DateCreated,SL.Reason,dbo.GetStockBalanceAsUnits(SL.ProductID, ISNULL(CONVERT(DECIMAL(18, 2), SL.Quantity), 0) * (CASE WHEN P.SalesQuantity <> 0 THEN P.SalesQuantity ELSE 1 END)) AS StockLossUnits,(SELECT ISNULL(SdTransactions.CostPrice, 0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.TransactionID = SL.TransactionID) AS CostPrice FROM SdlStockLoss SL WITH (NOLOCK)  INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=SL.ProductID WHERE SL.DateCreated > @FromDate AND SL.DateCreated <= @ToDate" +
								(pProductID > 0 ? " AND SL.ProductID = @SmallerUnitProductID" : "") +
								(pStorageAreaID > 0 ? " AND SL.StorageAreaID = @StorageAreaID" : "");
			using (IDatabase vDB = DatabaseHandler.GetDatabaseHandler())
			{
				vDB.CreateCommand(vSelStmt, null);
				vDB.SetCommandTimeout(0);
				vDB.AddParameter("@FromDate", DbType.DateTime, pFromDate == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue : pFromDate, ParameterDirection.Input);
				vDB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);
				if (pProductID > 0)
				{
					vDB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
					// @SmallerUnitProductID is bound only after a successful product lookup, as in
					// the sales reader.
					if (vProduct != null && vProduct.ProductID > 0)
						vDB.AddParameter("@SmallerUnitProductID", DbType.Int32, vProduct.SmallUnitsProductID, ParameterDirection.Input);
				}
				if (pStorageAreaID > 0)
					vDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
				using (var vDR = await vDB.ExecuteReader(true))
				{
					if (vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.LossStruct vLosMov = new StockMovementModel.LossStruct();
							vLosMov.StockLossID = await vDB.SQLGetId(vDR, 0);
							vLosMov.TransactionID = await vDB.SQLGetId(vDR, 1);
							vLosMov.ProductID = await vDB.SQLGetId(vDR, 2);
							vLosMov.StorageAreaID = await vDB.SQLGetId(vDR, 3);
							vLosMov.DateCreated = await vDB.SQLGetDateTime(vDR, 4);
							vLosMov.Reason = await vDB.SQLGetString(vDR, 5);
							vLosMov.Quantitiy = await vDB.SQLGetDecimal(vDR, 6);
							vLosMov.CostPrice = await vDB.SQLGetDecimal(vDR, 7);
							vItems.Add(vLosMov);
						}
					}
					// Rows from the second set map to the same columns and structure as the first,
					// so callers cannot tell the two sources apart.
					if (await vDR.NextResultAsync() && vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.LossStruct vLosMov = new StockMovementModel.LossStruct();
							vLosMov.StockLossID = await vDB.SQLGetId(vDR, 0);
							vLosMov.TransactionID = await vDB.SQLGetId(vDR, 1);
							vLosMov.ProductID = await vDB.SQLGetId(vDR, 2);
							vLosMov.StorageAreaID = await vDB.SQLGetId(vDR, 3);
							vLosMov.DateCreated = await vDB.SQLGetDateTime(vDR, 4);
							vLosMov.Reason = await vDB.SQLGetString(vDR, 5);
							vLosMov.Quantitiy = await vDB.SQLGetDecimal(vDR, 6);
							vLosMov.CostPrice = await vDB.SQLGetDecimal(vDR, 7);
							vItems.Add(vLosMov);
						}
					}
				}
			}
			return vItems;
		}
		/// <summary>
		/// Reads goods-received lines whose header falls in the window, including both ends.
		/// </summary>
		private static async Task<List<StockMovementModel.GoodsRecievedStruct>> getGoodsRecievedMovement(int pProductID, int pStorageAreaID,
																											DateTime pFromDate, DateTime pToDate)
		{
			List<StockMovementModel.GoodsRecievedStruct> vItems = new List<StockMovementModel.GoodsRecievedStruct>();
			// The quantity is received minus returned units, so 10 received with 2 returned gives
			// 8. The date, product, area and order-number filters all sit in the join's ON clause.
			// Headers whose OrderNumber starts with the fixed prefix in the LIKE pattern are left
			// out.
			string vSelStmt = " SELECT D.GoodsID,H.OrderNumber,H.DateTimeReceived,D.ProductID,H.StorageAreaID,H.SupplierID,CONVERT(DECIMAL(18, 2), (D.NumUnitsReceived - D.NumUnitsReturned)) AS Quantity,CONVERT(DECIMAL(18, 2), D.UnitPrice) AS CostPrice FROM SdlGoodsReceivedDetail D WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.DateTimeReceived >= @FromDate AND H.DateTimeReceived <= @ToDate AND H.OrderNumber = D.OrderNumber" +
								(pProductID > 0 ? " AND D.ProductID = @ProductID" : "") +
								(pStorageAreaID > 0 ? " AND H.StorageAreaID = @StorageAreaID" : "") +
								" AND H.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
			using (IDatabase vDB = DatabaseHandler.GetDatabaseHandler())
			{
				vDB.CreateCommand(vSelStmt, null);
				vDB.SetCommandTimeout(0);
				vDB.AddParameter("@FromDate", DbType.DateTime, pFromDate == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue : pFromDate, ParameterDirection.Input);
				vDB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);
				if (pProductID > 0)
					vDB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
				if (pStorageAreaID > 0)
					vDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
				using (var vDR = await vDB.ExecuteReader(true))
				{
					if (vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							// Each detail line becomes one entry. OrderNumber, date, storage area
							// and supplier come from the header.
							StockMovementModel.GoodsRecievedStruct vGorMov = new StockMovementModel.GoodsRecievedStruct();
							vGorMov.GoodsID = await vDB.SQLGetId(vDR, 0);
							vGorMov.OrderNumber = await vDB.SQLGetString(vDR, 1);
							vGorMov.DateRecieved = await vDB.SQLGetDateTime(vDR, 2);
							vGorMov.ProductID = await vDB.SQLGetId(vDR, 3);
							vGorMov.StorageAreaID = await vDB.SQLGetId(vDR, 4);
							vGorMov.SupplierID = await vDB.SQLGetId(vDR, 5);
							vGorMov.Quantitiy = await vDB.SQLGetDecimal(vDR, 6);
							vGorMov.CostPrice = await vDB.SQLGetDecimal(vDR, 7);
							vItems.Add(vGorMov);
						}
					}
				}
			}
			return vItems;
		}
		/// <summary>
		/// Reads returned sales: transactions with a PosTabID, not cancelled, and with a
		/// ReturnedDate inside the window, including both ends. Two sets are read: one for the
		/// product and one for its smaller-unit product.
		/// </summary>
		private static async Task<List<StockMovementModel.ReturnsStruct>> getReturnsMovement(int pProductID, int pStorageAreaID, DateTime pFromDate, DateTime pToDate)
		{
			List<StockMovementModel.ReturnsStruct> vItems = new List<StockMovementModel.ReturnsStruct>();
			var vSelStmt = string.Empty;
			vSelStmt = @"SELECT  T.TransactionID,T.ProductID,ISNULL(CONVERT(DECIMAL(18, 2), T.Quantity), 0) AS SoldUnits,ISNULL(T.CostPrice, 0) AS CostPrice,ISNULL(T.Amount, 0) AS SalesAmount,T.Comments,T.ReturnedDate,T.ReturnedReason,T.ReturnedType,T.StockUpdated " +
						"FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=T.ProductID WHERE T.PosTabID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T.ReturnedDate IS NOT NULL AND T.ReturnedDate >= @FromDate AND T.ReturnedDate <= @ToDate";
			if (pProductID > 0)
				vSelStmt += " AND T.ProductID = @ProductID";
			if (pStorageAreaID > 0)
				vSelStmt += " AND T.StorageAreaID = @StorageAreaID";
			// The semicolon ends the first statement before the second is appended.
			vSelStmt += ";";
			// The second set converts the quantity the same way as the smaller-unit sales query:
			// quantity times SalesQuantity, or times 1 when that is zero, passed through
			// GetStockBalanceAsUnits.
			vSelStmt += @"SELECT  T.TransactionID,T.ProductID,dbo.GetStockBalanceAsUnits(T.ProductID, (ISNULL(T.Quantity, 0) * (CASE WHEN P.SalesQuantity <> 0 THEN P.SalesQuantity ELSE 1 END))) AS SoldUnits,ISNULL(T.CostPrice, 0) AS CostPrice,ISNULL(T.Amount, 0) AS SalesAmount,T.Comments,T.ReturnedDate,T.ReturnedReason,T.ReturnedType,T.StockUpdated " +
						"FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=T.ProductID WHERE T.PosTabID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T.ReturnedDate IS NOT NULL AND T.ReturnedDate >= @FromDate AND T.ReturnedDate <= @ToDate";
			if (pProductID > 0)
				vSelStmt += " AND T.ProductID = @SmallerUnitProductID";
			if (pStorageAreaID > 0)
				vSelStmt += " AND T.StorageAreaID = @StorageAreaID";
			// The lookup runs after the SQL is built. It is needed only to bind
			// @SmallerUnitProductID.
			SdhProductModel vProduct = null;
			if (pProductID > 0)
				vProduct = SdhProduct.GetProduct(pProductID);
			using (IDatabase vDB = DatabaseHandler.GetDatabaseHandler())
			{
				vDB.CreateCommand(vSelStmt, null);
				vDB.SetCommandTimeout(0);
				vDB.AddParameter("@FromDate", DbType.DateTime, pFromDate == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue : pFromDate, ParameterDirection.Input);
				vDB.AddParameter("@ToDate", DbType.DateTime, pToDate, ParameterDirection.Input);
				if (pProductID > 0)
				{
					vDB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
					if (vProduct != null && vProduct.ProductID > 0)
						vDB.AddParameter("@SmallerUnitProductID", DbType.Int32, vProduct.SmallUnitsProductID, ParameterDirection.Input);
				}
				if (pStorageAreaID > 0)
					vDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
				using (var vDR = await vDB.ExecuteReader(true))
				{
					if (vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.ReturnsStruct vretMov = new StockMovementModel.ReturnsStruct();
							vretMov.TransactionID = await vDB.SQLGetId(vDR, 0);
							vretMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vretMov.Units = await vDB.SQLGetDecimal(vDR, 2);
							vretMov.CostPrice = await vDB.SQLGetDecimal(vDR, 3);
							// SalesPrice takes the stored Amount as is; no tax is removed here,
							// unlike in the sales reader.
							vretMov.SalesPrice = await vDB.SQLGetDecimal(vDR, 4);
							vretMov.Comments = await vDB.SQLGetString(vDR, 5);
							vretMov.ReturnedDate = await vDB.SQLGetDateTime(vDR, 6);
							vretMov.ReturnedReason = await vDB.SQLGetString(vDR, 7);
							// ReturnedType is read with GetByte, so the column must come back as a
							// single byte for the cast to ReturnedTypes to work.
							vretMov.ReturnedType = (ReturnedTypes)vDR.GetByte(8);
							// StockReturned mirrors the transaction's StockUpdated flag.
							vretMov.StockReturned = await vDB.SQLGetBoolean(vDR, 9);
							vItems.Add(vretMov);
						}
					}
					// The second set is mapped exactly like the first and appended to the same
					// list.
					if (await vDR.NextResultAsync() && vDR.HasRows)
					{
						while (await vDR.ReadAsync())
						{
							StockMovementModel.ReturnsStruct vretMov = new StockMovementModel.ReturnsStruct();
							vretMov.TransactionID = await vDB.SQLGetId(vDR, 0);
							vretMov.ProductID = await vDB.SQLGetId(vDR, 1);
							vretMov.Units = await vDB.SQLGetDecimal(vDR, 2);
							vretMov.CostPrice = await vDB.SQLGetDecimal(vDR, 3);
							vretMov.SalesPrice = await vDB.SQLGetDecimal(vDR, 4);
							vretMov.Comments = await vDB.SQLGetString(vDR, 5);
							vretMov.ReturnedDate = await vDB.SQLGetDateTime(vDR, 6);
							vretMov.ReturnedReason = await vDB.SQLGetString(vDR, 7);
							vretMov.ReturnedType = (ReturnedTypes)vDR.GetByte(8);
							vretMov.StockReturned = await vDB.SQLGetBoolean(vDR, 9);
							vItems.Add(vretMov);
						}
					}
				}
			}
			return vItems;
		}
	}
}
