/*
 * Builds the stock planner list from current goods on hand. LoadProducts first reads one summed
 * available balance per product and storage area from the database. It then walks the cached
 * product list with matching filters and attaches those balances to each product as storage-area
 * entries. A product with no balance row falls back to the storage area that the terminal maps to
 * its category, through getCategoryStorageArea. Database errors are logged rather than thrown, so
 * the list is still built, and then every product goes through the fallback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Enums;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using DatabaseHandlers;

namespace BelraBex
{
	public class StockPlanner
	{
        /// <summary>
        /// Returns one planner entry for each qualifying cached product, with reorder level,
        /// measurement text and a storage-area list. Order quantities start at zero. The terminal
        /// number only affects the fallback storage area.
        /// </summary>
        public static async Task<List<Infrastructure.Common.Structs.StockPlannerProduct>> LoadProducts(string pTerminalNo)
        {
            List<Infrastructure.Common.Structs.StockInfo> stockItems = new List<Infrastructure.Common.Structs.StockInfo>();

            try
            {
                // The product flags here match the cache filter below, so stock rows exist only
                // for products the loop can accept. SUM collapses several goods-on-hand rows for
                // the same product and area into one balance.
                string sqlQuery = "SELECT  G.ProductID, G.StorageAreaID, SUM(G.BalanceAvail) " +
                                  "FROM SdlGoodsOnHand AS G WITH (NOLOCK) INNER JOIN SdlProducts AS P WITH (NOLOCK) ON G.ProductID = P.ProductID " +
                                  "WHERE P.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND P.CanBePurchased = " + DatabaseHandler.SQLBoolean(true) +
                                  " AND P.StockItem = " + DatabaseHandler.SQLBoolean(true) + " AND P.IsSmallProduct = " + DatabaseHandler.SQLBoolean(false) +
                                  " AND P.IsRecipe = " + DatabaseHandler.SQLBoolean(false);
                sqlQuery += " GROUP BY G.ProductID, G.StorageAreaID ORDER BY G.ProductID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlQuery, null);
                    using (var SQLDta = await DB.ExecuteReader())
                    {
                        if (SQLDta.HasRows)
                        {
                            while (await SQLDta.ReadAsync())
                            {
                                stockItems.Add(new Infrastructure.Common.Structs.StockInfo()
                                {
                                    ProductID = await DB.SQLGetId(SQLDta,0),
                                    StorageAreaID = await DB.SQLGetId(SQLDta, 1),
                                    BalanceAvail = await DB.SQLGetDecimal(SQLDta, 2)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. stockItems keeps whatever rows were read before
                // the failure, and the method carries on to the planner build below.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseException, string.Empty, ex);
            }

            // The terminal is loaded once here and used only when a product has no stock row.
            SdhTerminalModel Terminal = await SdhTerminal.Load(pTerminalNo);

            List<Infrastructure.Common.Structs.StockPlannerProduct> resultStockPlannerList = new List<Infrastructure.Common.Structs.StockPlannerProduct>();

            foreach (Infrastructure.Common.Models.SdhProductModel P in SdlCache.Products)
            {
                // Product IDs below 1000 and accommodation products are excluded in addition to
                // the flags that the SQL query also applies.
                if (P.ProductID >= 1000 && P.IsActive && P.IsStockItem && P.CanBePurchased && 
                    !P.IsSmallProduct && !P.IsRecipe && SdhProduct.IsNonAccommodation(P.ProductID))
                {
                    
                    Infrastructure.Common.Structs.StockPlannerProduct stockListItem = new Infrastructure.Common.Structs.StockPlannerProduct();

                    stockListItem.ProductID = P.ProductID;
                    stockListItem.ProductName = P.Name;
                    stockListItem.ProductDescription = P.Description;
                    stockListItem.ProductTypeID = P.ProductTypeID;
                    stockListItem.ProductTypeName = SdhProductType.GetName(P.ProductTypeID);
                    stockListItem.ReOrderLevel = P.ReOrderLevel;
                    // The reorder level goes through the same database-to-units conversion as the
                    // stock balances, so the two can be compared directly.
                    stockListItem.ReOrderLevelUnits = GoodsOnHand.GetDbBalanceAsUnits(P, P.ReOrderLevel);
                    stockListItem.OrderQty = 0;
                    stockListItem.MeasurementString = SdhProduct.GetProductMeasurementString(P);
                    stockListItem.StorageAreas = new List<StockPlannerStorageAreaInfo>();
                    bool isFound = false;
                    // Every stock row is scanned for every product. A product held in three
                    // storage areas gets three StorageAreas entries, each with both the raw
                    // database balance and its unit form.
                    foreach (Infrastructure.Common.Structs.StockInfo stockInfo in stockItems)
                    {
                        if (stockInfo.ProductID == P.ProductID)
                        {
                            isFound = true;
                            stockListItem.StorageAreas.Add(new Infrastructure.Common.Structs.StockPlannerStorageAreaInfo()
                            {
                                StorageAreaID = stockInfo.StorageAreaID,
                                StorageAreaName = StorageArea.GetStorageAreaName(stockInfo.StorageAreaID),
                                StockOnHandDB = stockInfo.BalanceAvail,
                                StockOnHand = GoodsOnHand.GetDbBalanceAsUnits(P, stockInfo.BalanceAvail)
                            });
                        }
                    }

                    // A product with no goods-on-hand row still shows a storage area, with zero
                    // stock, when its terminal category has one assigned.
                    if (!isFound)
                    {
                        Infrastructure.Common.Structs.StockPlannerStorageAreaInfo sa = getCategoryStorageArea(Terminal, P);
                        // A non-positive ID means no category mapping was found, and the -1 set by
                        // getCategoryStorageArea also lands here. In that case the product is
                        // listed with an empty StorageAreas list.
                        if (sa.StorageAreaID > 0)
                        {
                            stockListItem.StorageAreas.Add(sa);
                        }
                    }
                    resultStockPlannerList.Add(stockListItem);
                }
            }
            return resultStockPlannerList;
        }

        /// <summary>
        /// Builds a zero-stock storage-area entry from the terminal's category mapping for the
        /// product's type. With a null terminal the new entry is returned with its fields left at
        /// their initial values.
        /// </summary>
        private static StockPlannerStorageAreaInfo getCategoryStorageArea(SdhTerminalModel pTerminal, SdhProductModel pProduct)
        {
            Infrastructure.Common.Structs.StockPlannerStorageAreaInfo stockLocation = new Infrastructure.Common.Structs.StockPlannerStorageAreaInfo();

            if(pTerminal != null)
            {
                // The ID stays -1 when the terminal has no category mapping list or the list is
                // empty, so the caller's check then rejects the entry.
                int storageAreaID = -1;
                if(pTerminal.CategoryStoragePrinterList != null && pTerminal.CategoryStoragePrinterList.Count > 0)
                {
                    // The terminal's entry is matched on CategoryID against the product's
                    // ProductTypeID.
                    storageAreaID = pTerminal.CategoryStoragePrinterList.Find(p => p.CategoryID == pProduct.ProductTypeID).StorageAreaID;                    
                }
                stockLocation.StorageAreaID = storageAreaID;
                stockLocation.StorageAreaName = StorageArea.GetStorageAreaName(storageAreaID);
                // There is no goods-on-hand row behind this entry, so both balances are set to
                // zero.
                stockLocation.StockOnHandDB = 0;
                stockLocation.StockOnHand = 0;
            }

            return stockLocation;
        }
    }
}
