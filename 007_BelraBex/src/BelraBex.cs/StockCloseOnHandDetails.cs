/*
 * Takes a snapshot of goods-on-hand balances, per product and storage area, into
 * SdClosingStockOnHandData rows for one closing stock list, and reads those rows back. Save calls
 * getStockOnHandProducts to build the rows. That method makes one set of bulk queries first:
 * summed balances, newest receipt price, non-main-category tax percent, cost prices per storage
 * area and the default month rate table. It then turns each balance into master and smaller units,
 * cost and selling prices, and gross profit figures. Save inserts the rows inside the caller's
 * transaction, while Load uses its own handler and derives TotalSellingPriceExcl, which isn't
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using System.Data;
using Infrastructure.Common.Enums;
//using Infrastructure.Common.Enums.PrintingServicePluginProps;
//using Infrastructure.Common.Enums.LordaliaUtilsEnums;
using Infrastructure.Common.Models;
//using Infrastructure.Common.Models.PluginProps;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
//using Infrastructure.Common.Utilities.Helpers;
//using Infrastructure.Common.Utilities.Helpers.Json;

namespace BelraBex
{
	public class StockCloseOnHandDetails
	{
		/// <summary>
		/// Runs every insert on the caller's pDB and pDBTran, so committing or rolling back is left
		/// to the caller. It returns true when all rows are written, including when there are no
		/// nonzero balances and nothing is inserted. Any failure is logged and rethrown wrapped, so
		/// false is never returned.
		/// </summary>
		public static async Task<bool> Save(int pClosingStockListID, IDatabase pDB, DbTransaction pDBTran)
		{
			try
			{
				List<StockCloseProduct> P = await StockCloseOnHandDetails.getStockOnHandProducts(pClosingStockListID, pDB, pDBTran);
				foreach (StockCloseProduct p in P)
				{
					string SQLStr = "INSERT INTO SdClosingStockOnHandData ( ClosingStockDataID,ClosingStockListID,ProductID,StorageAreaID,MasterUnits,SmallerUnits,TotalMasterAndSmallerUnits,AverageCostPriceExcl,TotalCostPriceExcl,LastCostPriceExcl,SellingPriceExcl,GrossProfitExcl,GrossProfitSmallerUnitExcl,GrossProfitPerc,GrossProfitPercSmallerUnit) VALUES ( @ClosingStockDataID,@ClosingStockListID,@ProductID,@StorageAreaID,@MasterUnits,@SmallerUnits,@TotalMasterAndSmallerUnits,@AverageCostPriceExcl,@TotalCostPriceExcl,@LastCostPriceExcl,@SellingPriceExcl,@GrossProfitExcl,@GrossProfitSmallerUnitExcl,@GrossProfitPerc,@GrossProfitPercSmallerUnit)";

					// The stored ClosingStockDataID comes from this sequence call, not from
					// p.ClosingStockDataID, which getStockOnHandProducts sets to -1. The call is
					// made without pDB or pDBTran.
					int ID = await SdlSequence.GetNextValue("SdClosingStockOnHandData");

					// A fresh command is created for each row before that row's fifteen parameters
					// are added. TotalSellingPriceExcl isn't among the columns.
					pDB.CreateCommand(SQLStr, pDBTran);
					pDB.AddParameter("@ClosingStockDataID", DbType.Int32, ID, ParameterDirection.Input);
					pDB.AddParameter("@ClosingStockListID", DbType.Int32, p.ClosingStockListID, ParameterDirection.Input);
					pDB.AddParameter("@ProductID", DbType.Int32, p.ProductID, ParameterDirection.Input);
					pDB.AddParameter("@StorageAreaID", DbType.Int32, p.StorageAreaID, ParameterDirection.Input);
					pDB.AddParameter("@MasterUnits", DbType.Decimal, p.MasterUnits, ParameterDirection.Input);
					pDB.AddParameter("@SmallerUnits", DbType.Decimal, p.SmallerUnits, ParameterDirection.Input);
					pDB.AddParameter("@TotalMasterAndSmallerUnits", DbType.Decimal, p.TotalMasterAndSmallerUnits, ParameterDirection.Input);
					pDB.AddParameter("@AverageCostPriceExcl", DbType.Decimal, p.AverageCostPriceExcl, ParameterDirection.Input);
					pDB.AddParameter("@TotalCostPriceExcl", DbType.Decimal, p.TotalCostPriceExcl, ParameterDirection.Input);
					pDB.AddParameter("@LastCostPriceExcl", DbType.Decimal, p.LastCostPriceExcl, ParameterDirection.Input);
					pDB.AddParameter("@SellingPriceExcl", DbType.Decimal, p.SellingPriceExcl, ParameterDirection.Input);
					pDB.AddParameter("@GrossProfitExcl", DbType.Decimal, p.GrossProfitExcl, ParameterDirection.Input);
					pDB.AddParameter("@GrossProfitSmallerUnitExcl", DbType.Decimal, p.GrossProfitSmallerUnitExcl, ParameterDirection.Input);
					pDB.AddParameter("@GrossProfitPerc", DbType.Decimal, p.GrossProfitPerc, ParameterDirection.Input);
					pDB.AddParameter("@GrossProfitPercSmallerUnit", DbType.Decimal, p.GrossProfitPercSmallerUnit, ParameterDirection.Input);
					await pDB.ExecuteNonQuery();
				}
				return true;
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.StockCloseClosedProductsFail, "", ex, false, LordaliaLogCategory.Debug);
				throw new Exception("Could not Save Stock Close For Stock On Hand - ", ex);
			}
		}

		/// <summary>
		/// Opens its own handler with no transaction. It returns an empty list when the list has no
		/// rows.
		/// </summary>
		public static async Task<List<StockCloseProduct>> Load(int pClosingStockListID)
		{
			List<StockCloseProduct> products = new List<StockCloseProduct>();

			// The correlated subquery orders rows by the product's IsBulkProduct flag first, then
			// by ClosingStockDataID.
			string SQLStr = "SELECT  ClosingStockDataID,ClosingStockListID,ProductID,StorageAreaID,MasterUnits,SmallerUnits,TotalMasterAndSmallerUnits,AverageCostPriceExcl,TotalCostPriceExcl,LastCostPriceExcl,SellingPriceExcl,GrossProfitExcl,GrossProfitSmallerUnitExcl,GrossProfitPerc,GrossProfitPercSmallerUnit FROM SdClosingStockOnHandData WITH (NOLOCK) WHERE ClosingStockListID = @ClosingStockListID ORDER BY (SELECT P.IsBulkProduct FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdClosingStockOnHandData.ProductID) , ClosingStockDataID";
			using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
			{
				DB.CreateCommand(SQLStr, null);
				DB.AddParameter("@ClosingStockListID", DbType.Int32, pClosingStockListID, ParameterDirection.Input);
				using (DbDataReader SQLdta = await DB.ExecuteReader(true))
				{
					StockCloseProduct stockCloseProduct;
					while (await SQLdta.ReadAsync())
					{
						// Fields are assigned on a default(StockCloseProduct) local, which only
						// works because the type is a value type, so each row is its own copy
						// before it is added.
						StockCloseProduct p = default(StockCloseProduct);
						p.ClosingStockDataID = await DB.SQLGetId(SQLdta, 0);
						p.ClosingStockListID = await DB.SQLGetId(SQLdta, 1);
						p.ProductID = await DB.SQLGetId(SQLdta, 2);
						p.StorageAreaID = await DB.SQLGetId(SQLdta, 3);
						p.MasterUnits = await DB.SQLGetDecimal(SQLdta, 4);
						p.SmallerUnits = await DB.SQLGetDecimal(SQLdta, 5);
						p.TotalMasterAndSmallerUnits = await DB.SQLGetDecimal(SQLdta, 6);
						p.AverageCostPriceExcl = await DB.SQLGetDecimal(SQLdta, 7);
						p.TotalCostPriceExcl = await DB.SQLGetDecimal(SQLdta, 8);
						p.LastCostPriceExcl = await DB.SQLGetDecimal(SQLdta, 9);
						p.SellingPriceExcl = await DB.SQLGetDecimal(SQLdta, 10);
						p.GrossProfitExcl = await DB.SQLGetDecimal(SQLdta, 11);
						p.GrossProfitSmallerUnitExcl = await DB.SQLGetDecimal(SQLdta, 12);
						p.GrossProfitPerc = await DB.SQLGetDecimal(SQLdta, 13);
						p.GrossProfitPercSmallerUnit = await DB.SQLGetDecimal(SQLdta, 14);
						stockCloseProduct = p;
						// Recomputed because it isn't saved. For example, 12 units at 2.50 gives
						// 30. A row saved with SellingPriceExcl -1 gets minus its total units
						// here.
						stockCloseProduct.TotalSellingPriceExcl = stockCloseProduct.TotalMasterAndSmallerUnits * stockCloseProduct.SellingPriceExcl;
						products.Add(stockCloseProduct);
					}
				}
			}
			return products;
		}

		/// <summary>
		/// Builds unsaved rows, one for each product and storage-area pair with a nonzero balance,
		/// and returns an empty list when there are none. The per-row work only looks values up in
		/// dictionaries filled before the loop.
		/// </summary>
		private static async Task<List<StockCloseProduct>> getStockOnHandProducts(int pClosingStockListID, IDatabase pDB, DbTransaction pDBTran)
		{
			List<StockCloseProduct> products = new List<StockCloseProduct>();

			DataTable stockOnHandBalances = await StockCloseOnHandDetails.getGoodsOnHandBalances(pDB, pDBTran);
			if (stockOnHandBalances.Rows.Count <= 0)
			{
				return new List<StockCloseProduct>();
			}

			// Get dictionaries for all values, avoards 1000's of calls to database
			Dictionary<int, decimal> lastPrices = await StockCloseOnHandDetails.getAllProductLastPrices(pDB, pDBTran);
			Dictionary<int, decimal> taxPercents = await StockCloseOnHandDetails.getAllTaxPercents(pDB, pDBTran);
			Dictionary<int, decimal> totalBalances = await StockCloseOnHandDetails.getAllProductTotalBalances(pDB, pDBTran);
			// Makes one GetCostPricesForProducts call per storage area, passing the distinct
			// product IDs that have a balance there. The rows later look these up by storage area
			// and then by product.
			Dictionary<int, Dictionary<int, ProductCostPrices>> costPricesBySA = new Dictionary<int, Dictionary<int, ProductCostPrices>>();
			foreach (System.Linq.IGrouping<int, DataRow> saGroup in from r in stockOnHandBalances.AsEnumerable() group r by DBUtils.SQLObjectGetId(r["StorageAreaID"]))
			{
				int storageAreaID = saGroup.Key;
				List<int> allProdIDs = saGroup.Select((DataRow r) => DBUtils.SQLObjectGetId(r["ProductID"])).Distinct<int>().ToList<int>();
				costPricesBySA[storageAreaID] = GoodsOnHand.GetCostPricesForProducts(allProdIDs, storageAreaID);
			}
			// Rates come from the venue's default rate name for the current month and year. Later
			// lookups read today's slot, mUnit[Day - 1]; on the 15th, for example, that is index
			// 14.
			SdhMonthRatesModel defaultRates = await SdhMonthRates.Load(SdlCache.ActiveVenue.DefaultRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year, null, null);

			// Declared outside the loop. Only mGpAmount and mGpPercentage are read from it, and
			// both branches of each profit step set them before they are read, so no values carry
			// over from the previous product.
			SdlCache.CalculationType cType = default(SdlCache.CalculationType);
			foreach (DataRow dr in stockOnHandBalances.Rows)
			{
				int productID = DBUtils.SQLObjectGetId(dr["ProductID"]);
				int storageAreaID = DBUtils.SQLObjectGetId(dr["StorageAreaID"]);

				StockCloseProduct P = default(StockCloseProduct);
				P.ClosingStockListID = pClosingStockListID;
				P.ClosingStockDataID = -1;

				SdhProductModel smallProd = null;

				SdhProductModel product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(productID));

				decimal masterUnitsBalance = DBUtils.SQLObjectGetDecimal(dr["Balance"]);

				decimal totalBalance;
				totalBalances.TryGetValue(product.ProductID, out totalBalance);

				decimal smallerUnitsBalance = decimal.Zero;
				decimal remainder = decimal.Zero;
				// A zero balance adds no row. The grouping query already drops zero sums.
				if (!(masterUnitsBalance == decimal.Zero))
				{
					// If we need to, we need to devide the masterunits balance by sales quantity
					if (product.MeasurementTypeID > 0 && (product.SalesQuantity > decimal.Zero))
					{
						// Measured products with a positive SalesQuantity are expressed in sales
						// units, so a balance of 3000 with SalesQuantity 750 becomes 4.
						masterUnitsBalance = masterUnitsBalance / product.SalesQuantity;
					}
					if (product.SmallUnitsProductID > 0)
					{
						smallProd = SdhProduct.GetProduct(product.SmallUnitsProductID);

						if (smallProd != null)
						{
							// We need to devide the total balance by the number of smaller units we have in the master unit
							if (product.SalesQuantity > decimal.Zero)
							{
								// Converts back to the base quantity and divides by the smaller
								// product's size. For example, 4 × 750 / 25 gives 120 smaller
								// units.
								smallerUnitsBalance = (masterUnitsBalance * product.SalesQuantity) / smallProd.SalesQuantity;
							}
							else
							{
								smallerUnitsBalance = (masterUnitsBalance) / smallProd.SalesQuantity;
							}
						}
					}
					else
					{
						// With no smaller-unit product (SmallUnitsProductID of 0 or less), the
						// smaller-unit figure is the master balance itself.
						smallerUnitsBalance = masterUnitsBalance;
					}

					// This runs after smallerUnitsBalance is set, so for bulk products
					// smallerUnitsBalance stays in grams or millilitres while the master balance
					// changes scale, e.g. 2500 becomes 2.5. Other measurement types are left
					// unchanged.
					if (product.IsBulkProduct)
					{
						if (product.MeasurementTypeID == 1)   //grams
						{
							masterUnitsBalance = masterUnitsBalance / 1000;  // convert grams to kg
						}
						else if (product.MeasurementTypeID == 2)  //mls
						{
							masterUnitsBalance = masterUnitsBalance / 1000000; // convert mls to litres
						}
					}

					P.ProductID = product.ProductID;
					P.StorageAreaID = storageAreaID;
					// The helper takes masterUnitsBalance, remainder and smallProd by ref.
					// Whatever they hold afterwards becomes MasterUnits and SmallerUnits, and
					// masterUnitsBalance is reused below for the master-unit selling total.
					SdhProduct.doStockProductFractionUnits(product, ref masterUnitsBalance, ref remainder, ref smallProd);
					P.MasterUnits = masterUnitsBalance;
					P.SmallerUnits = remainder;

					// Only a negative SmallUnitsProductID reaches the gram and millilitre
					// branches; 0 falls to the final else. Bulk grams are divided by 1000, so 2500
					// becomes 2.5, and bulk millilitres by 1000000.
					if ((product.MeasurementTypeID == 1) && (product.SmallUnitsProductID < 0))
					{
						if (product.IsBulkProduct)
						{
							P.TotalMasterAndSmallerUnits = smallerUnitsBalance / 1000;
						}
						else
						{
							P.TotalMasterAndSmallerUnits = smallerUnitsBalance;
						}
					}
					else if ((product.MeasurementTypeID == 2) && (product.SmallUnitsProductID < 0))
					{
						if (product.IsBulkProduct)
						{
							P.TotalMasterAndSmallerUnits = smallerUnitsBalance / 1000000;
						}
						else
						{
							P.TotalMasterAndSmallerUnits = smallerUnitsBalance;
						}
					}
					else
					{
						P.TotalMasterAndSmallerUnits = smallerUnitsBalance;
					}

					// Fetch last price 
					decimal lastPrice;
					// A missing key leaves the out value at zero, so a product with no receipts
					// has a last price of 0, and a product type with no tax has 0 percent.
					lastPrices.TryGetValue(product.ProductID, out lastPrice);

					decimal taxPercent;
					taxPercents.TryGetValue(product.ProductTypeID, out taxPercent);

					// Uses the first rate entry for this product and reads today's day slot. The
					// price is 0 when the table is null or has no entry for the product.
					decimal priceUsingTable = defaultRates.mRateVals == null ? decimal.Zero
						: defaultRates.mRateVals.Where((SdhMonthRatesModel.kRateVals t) => t.mProductID == product.ProductID).Select((SdhMonthRatesModel.kRateVals t) => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault<decimal>();

					// Rate prices are stored with tax included, so tax is taken off before any
					// comparison with cost.
					priceUsingTable = StockCloseOnHandDetails.removeTax(priceUsingTable, taxPercent);

					// Do for smaller units
					decimal lastSmallerPrice = decimal.Zero;
					decimal smallPriceUsingTable = decimal.Zero;
					if (smallProd != null)
					{
						// A size of zero or less is treated as 0, which makes lastSmallerPrice 0.
						decimal smallerUnitsQuantity = smallProd.SalesQuantity > decimal.Zero ? smallProd.SalesQuantity : decimal.Zero;
						if (product.IsBulkProduct)
						{
							if (product.MeasurementTypeID == 1)   //grams
							{
								// Scales the last master price down to one smaller unit. For
								// example, 250 g with a last price of 80 per kg gives 250 / 1000 ×
								// 80 = 20. A bulk product with any other measurement type keeps 0.
								lastSmallerPrice = smallerUnitsQuantity / 1000 * lastPrice;
							}
							else if (product.MeasurementTypeID == 2)  //mls
							{
								lastSmallerPrice = smallerUnitsQuantity / 1000000 * lastPrice;
							}
						}
						else
						{
							if (product.SalesQuantity > decimal.Zero)
							{
								// For non-bulk products, the scale is the ratio of the sizes, e.g.
								// 25 / 750 of the last price.
								lastSmallerPrice = smallerUnitsQuantity / product.SalesQuantity * lastPrice;
							}
						}

						decimal smallerUnitTaxPercent;
						taxPercents.TryGetValue(smallProd.ProductTypeID, out smallerUnitTaxPercent);

						smallPriceUsingTable = (defaultRates.mRateVals == null ? decimal.Zero
						: defaultRates.mRateVals.Where((SdhMonthRatesModel.kRateVals t) => t.mProductID == smallProd.ProductID).Select((SdhMonthRatesModel.kRateVals t) => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault<decimal>());

						smallPriceUsingTable = StockCloseOnHandDetails.removeTax(smallPriceUsingTable, smallerUnitTaxPercent);
					}

					ProductCostPrices pcp;
					Dictionary<int, ProductCostPrices> pcpDict;
					// When the storage area or the product has no cost prices, both cost fields
					// stay at their default of zero.
					if (costPricesBySA.TryGetValue(storageAreaID, out pcpDict))
					{
						if (pcpDict.TryGetValue(product.ProductID, out pcp))
						{
							P.AverageCostPriceExcl = pcp.AverageCostPrice;
							P.TotalCostPriceExcl = pcp.TotalCostPrice;
						}
					}

					P.LastCostPriceExcl = lastPrice;

					if (smallProd != null)
					{
						// -1 marks a missing rate price. When a smaller unit exists, its price and
						// the smaller-unit balance set the selling figures, even for bulk products
						// whose smaller balance is still in grams or millilitres.
						P.SellingPriceExcl = smallPriceUsingTable > decimal.Zero ? smallPriceUsingTable : -1;
						P.TotalSellingPriceExcl = smallPriceUsingTable > decimal.Zero ? smallerUnitsBalance * smallPriceUsingTable : -1;
					}
					else
					{
						P.SellingPriceExcl = priceUsingTable > decimal.Zero ? priceUsingTable : -1;
						P.TotalSellingPriceExcl = priceUsingTable > decimal.Zero ? masterUnitsBalance * priceUsingTable : -1;
					}

					// Total calculations (selling price for smaller unit)

					if (smallPriceUsingTable > decimal.Zero)
					{
						cType = SdlCache.CalculateAmountsFromPriceIncl(smallPriceUsingTable, lastSmallerPrice, decimal.Zero, false);
					}
					else
					{
						cType.mGpAmount = decimal.Zero;
						cType.mGpPercentage = decimal.Zero;
					}

					P.GrossProfitSmallerUnitExcl = cType.mGpAmount;
					P.GrossProfitPercSmallerUnit = cType.mGpPercentage;
					// Total calculations (selling price for master unit)
					if (priceUsingTable > decimal.Zero)
					{
						cType = SdlCache.CalculateAmountsFromPriceIncl(priceUsingTable, lastPrice, decimal.Zero, false);
					}
					else
					{
						cType.mGpAmount = decimal.Zero;
						cType.mGpPercentage = decimal.Zero;
					}
					P.GrossProfitExcl = cType.mGpAmount;
					P.GrossProfitPerc = cType.mGpPercentage;

					products.Add(P);
				}
			}
			return products;
		}

		/// <summary>
		/// Returns one row per product and storage area whose summed BalanceAvail isn't zero.
		/// Failures are logged as SqlError and rethrown wrapped.
		/// </summary>
		private static async Task<DataTable> getGoodsOnHandBalances(IDatabase pDB, DbTransaction pDBTran)
		{
			try
			{
				return await getDataTable("SELECT ProductID, StorageAreaID, SUM(BalanceAvail) AS Balance FROM SdlGoodsOnHand WITH (NOLOCK) GROUP BY ProductID, StorageAreaID HAVING SUM(BalanceAvail) <> 0", pDB, pDBTran);
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SqlError, "", ex, false, LordaliaLogCategory.Debug);
				throw new Exception("Could not Get Stock Close On Hand Balances - ", ex);
			}
		}

		/// <summary>
		/// Precalculate all last product prices.
		/// Uses the row number to get the 'latest' product receipt per product.
		/// Reduces SQL executions from one per product to 1.
		/// 
		/// [ProductID] = LastPrice
		/// </summary>
		private static async Task<Dictionary<int, decimal>> getAllProductLastPrices(IDatabase pDB, DbTransaction pDBTran)
		{
			Dictionary<int, decimal> prices = new Dictionary<int, decimal>();
			foreach (DataRow dr in (await getDataTable("SELECT ProductID, UnitPrice FROM (SELECT ProductID, UnitPrice, ROW_NUMBER() OVER (PARTITION BY ProductID ORDER BY DateTimeReceived DESC) AS rn FROM SdlGoodsOnHand WITH (NOLOCK)) t WHERE rn = 1", pDB, pDBTran)).Rows)
			{
				// ROW_NUMBER keeps one row per product, the one with the newest DateTimeReceived.
				// Receipts that tie on that time resolve in no defined order.
				prices[DBUtils.SQLObjectGetId(dr[0])] = DBUtils.SQLObjectGetDecimal(dr[1]);
			}
			return prices;
		}

		/// <summary>
		/// Precalculate all taxes which are not main categories.
		/// Grabs all taxes linked to product types and their percentages.
		/// 
		/// [ProductTypeID] = TaxPercentage
		/// </summary>
		private static async Task<Dictionary<int, decimal>> getAllTaxPercents(IDatabase pDB, DbTransaction pDBTran)
		{
			Dictionary<int, decimal> taxes = new Dictionary<int, decimal>();
			foreach (DataRow dr in (await getDataTable("SELECT sxt.ProductTypeID, sdt.Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.IsMainCategory=0", pDB, pDBTran)).Rows)
			{
				// If a product type has several non-main-category taxes, the indexer keeps the
				// last row read, so only one percentage is kept for that type.
				taxes[DBUtils.SQLObjectGetId(dr[0])] = DBUtils.SQLObjectGetDecimal(dr[1]);
			}
			return taxes;
		}

		/// <summary>
		/// Precalculate all product balances
		/// Reduces SQL executions from one per product to 1.
		/// 
		/// [ProductID] = TotalBalance
		/// </summary>
		private static async Task<Dictionary<int, decimal>> getAllProductTotalBalances(IDatabase pDB, DbTransaction pDBTran)
		{
			Dictionary<int, decimal> balances = new Dictionary<int, decimal>();
			foreach (DataRow dr in (await getDataTable("SELECT ProductID, SUM(BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) GROUP BY ProductID", pDB, pDBTran)).Rows)
			{
				balances[DBUtils.SQLObjectGetId(dr[0])] = DBUtils.SQLObjectGetDecimal(dr[1]);
			}
			return balances;
		}

		/// <summary>
		/// Returns at most one DateTimeReceived for the product in the storage area, and only for
		/// active products. With no ORDER BY, which matching lot's time comes back is not defined.
		/// </summary>
		private static async Task<DataTable> getGoodsOnHandDateTimeReceived(int pProductID, int pStorageAreaID, IDatabase pDB, DbTransaction pDBTran)
		{
			try
			{
				return await getDataTable("SELECT TOP 1 goods.DateTimeReceived FROM SdlProducts AS prod WITH (NOLOCK)  INNER JOIN SdlGoodsOnHand AS goods WITH (NOLOCK) ON prod.ProductID=goods.ProductID  WHERE goods.ProductID=" + pProductID.ToString() + " AND StorageAreaID=" + pStorageAreaID.ToString() + " AND prod.IsActive=" + DatabaseHandler.SQLBoolean(true), pDB, pDBTran);
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SqlError, "", ex, false, LordaliaLogCategory.Debug);
				throw new Exception("Could not Get Stock Close On Hand Products - ", ex);
			}
		}

		/// <summary>
		/// Lists each distinct product and storage pair that has at least one lot with a nonzero
		/// BalanceAvail, ordered by the bulk flag and then by name. This differs from
		/// getGoodsOnHandBalances, which filters on the summed balance.
		/// </summary>
		private static async Task<DataTable> getGoodsOnHandProductsWithBalance(IDatabase pDB, DbTransaction pDBTran)
		{
			try
			{
				return await getDataTable("SELECT DISTINCT SdlGoodsOnHand.ProductID ,StorageAreaID ,SdlProducts.Name ,SdlProducts.IsBulkProduct FROM SdlGoodsOnHand WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdlGoodsOnHand.ProductID = SdlProducts.ProductID WHERE BalanceAvail <> 0 ORDER BY SdlProducts.IsBulkProduct,SdlProducts.Name", pDB, pDBTran);
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SqlError, "", ex, false, LordaliaLogCategory.Debug);
				throw new Exception("Could not Get Stock Close On Hand Products - ", ex);
			}
		}

		/// <summary>
		/// Every bulk query goes through here on the caller's handler and transaction, with 0
		/// passed to SetCommandTimeout. It returns the first filled table, or an empty DataTable
		/// when the adapter produced none.
		/// </summary>
		private static async Task<DataTable> getDataTable(string pSQLStr, IDatabase DB, DbTransaction pDBTran)
		{
			DataTable dt = new DataTable();
			DB.CreateCommand(pSQLStr, pDBTran);
			DB.SetCommandTimeout(0);
			using (DataSet dataSet = new DataSet())
			{
				using (DbDataAdapter dbAdapter = await DB.CreateAdapter())
				{
					dbAdapter.Fill(dataSet);
				}
				if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
				{
					dt = dataSet.Tables[0];
				}
			}
			return dt;
		}

		/// <summary>
		/// Keeps the percentage from the last row read. It returns zero when there are no rows or
		/// the value is an empty string.
		/// </summary>
		private static async Task<decimal> getTaxPercent(int productTypeID, IDatabase pDB, DbTransaction pDBTran)
		{
			decimal taxPercent = decimal.Zero;
			using (DataTable dt = await getDataTable("SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = " + productTypeID.ToString() + " AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false), pDB, pDBTran))
			{
				foreach (DataRow dr in dt.Rows)
				{
					taxPercent = dr[0].ToString().Length > 0 ? decimal.Parse(dr[0].ToString()) : decimal.Zero;
				}
			}
			return taxPercent;
		}

		/// <summary>
		/// Divides out an added tax. For example, 115 at 15 percent gives 115 / 1.15 = 100, and 0
		/// percent returns the amount unchanged.
		/// </summary>
		private static decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
		{
			return pAmmount / (decimal.One + pTaxPercentage / new decimal(100));
		}

		/// <summary>
		/// Converts the storage-area balance into stock units and multiplies it by the average cost
		/// price. For example, a non-bulk gram product with a balance of 1500, SalesQuantity 500
		/// and an average cost of 10 gives 3 × 10 = 30. The switch uses the measurement enum, but
		/// the bulk divisor is chosen from MeasurementTypeID: 1 gives 1000 and anything else gives
		/// 1000000. The dictionary indexer throws KeyNotFoundException when no cost prices come
		/// back for the product.
		/// </summary>
		private static async Task<decimal> getAvgCostPriceForMeasurement(SdhProductModel pProduct, int pStorageAreaID)
		{
			decimal stockCost = decimal.Zero;
			decimal balanceInSA = await SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID, null, null);
			MeasurementTypes prodMeasurementEnum = SdhProduct.GetProductMeasurementType(pProduct.ProductID);
			switch (prodMeasurementEnum)
			{
				case MeasurementTypes.Grams:
				case MeasurementTypes.Millilitres:
					if (!pProduct.IsBulkProduct)
					{
						stockCost = balanceInSA / pProduct.SalesQuantity;
					}
					else
					{
						// divide by 1000 for grams and by 1000000 for millilitres
						int measurementDivideVal = pProduct.MeasurementTypeID == 1 ? 1000 : 1000000;
						stockCost = balanceInSA / measurementDivideVal;
					}
					break;
				case MeasurementTypes.Units:
				default:
					stockCost = balanceInSA;
					break;
			}

			// Get average cost price for the product in the storage area
			ProductCostPrices pCost = GoodsOnHand.GetCostPricesForProducts(new List<int>() { pProduct.ProductID }, pStorageAreaID)[pProduct.ProductID];

			return pCost.AverageCostPrice * stockCost;
		}
	}
}
