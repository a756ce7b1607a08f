/*
 * Loads stock balances and last unit prices from GarletorGoodsOnHand with one query each, building
 * in-memory dictionaries that callers probe through the GetBalance and GetLastPrice helpers.
 * Balances are summed per product, or per product and storage area pair. Prices keep only the most
 * recently received row per product. Each loader opens its own database handle; on any failure it
 * logs a critical entry against the active venue and rethrows the error wrapped. The helpers
 * return zero for absent keys, and GetLastPrice first falls back to the product's cost price.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;
using BelraBex;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Batch loaders that snapshot GarletorGoodsOnHand once instead of issuing per-row queries.
    /// Failures are logged and propagated so the caller can surface a real error to the
    /// operator instead of serving blank data.
    /// </summary>
    internal static class StockReportLookups
    {
        /// <summary>
        /// Sums BalanceAvail over every goods on hand row of a product, across all storage areas.
        /// </summary>
        public static async Task<Dictionary<int, decimal>> LoadBalancesByProduct()
        {
            Dictionary<int, decimal> balances = new Dictionary<int, decimal>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("SELECT ProductID, BalanceAvail FROM GarletorGoodsOnHand WITH (NOLOCK)");
                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        while (await reader.ReadAsync())
                        {
                            int productID = reader.GetInt32(0);
                            decimal balance;
                            // When the product is not yet present, TryGetValue leaves balance at
                            // 0, so the first row seeds the total and later rows add to it. For
                            // example, rows of 5 and 2.5 for product 7 give 7.5.
                            balances.TryGetValue(productID, out balance);
                            balances[productID] = balance + reader.GetDecimal(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Critical, "Could not load goods on hand balances per product", ex, pLogCategory: LordaliaLogCategory.Venue);
                // The original exception is kept as the inner exception, so callers see both the
                // readable message and the underlying database error.
                throw new Exception("Could not load goods on hand balances per product", ex);
            }

            return balances;
        }

        /// <summary>
        /// Keys are (ProductID, StorageAreaID) tuples, so one product can have a separate total in
        /// each area.
        /// </summary>
        public static async Task<Dictionary<(int, int), decimal>> LoadBalancesByProductAndArea()
        {
            Dictionary<(int, int), decimal> balances = new Dictionary<(int, int), decimal>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Rows without a storage area are filtered out. The per-area totals for a
                    // product can therefore add up to less than its total from
                    // LoadBalancesByProduct.
                    DB.CreateCommand("SELECT ProductID, StorageAreaID, BalanceAvail FROM GarletorGoodsOnHand WITH (NOLOCK) WHERE StorageAreaID IS NOT NULL");
                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        while (await reader.ReadAsync())
                        {
                            (int, int) key = (reader.GetInt32(0), reader.GetInt32(1));
                            decimal balance;
                            balances.TryGetValue(key, out balance);
                            // Accumulates the same way as the per-product loader. Repeated rows
                            // for one product and area pair are summed.
                            balances[key] = balance + reader.GetDecimal(2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Critical, "Could not load goods on hand balances per storage area", ex, pLogCategory: LordaliaLogCategory.Venue);
                throw new Exception("Could not load goods on hand balances per storage area", ex);
            }

            return balances;
        }

        /// <summary>
        /// Load the most recent unit price for every product that has at least one
        /// goods on hand record. Uses ROW_NUMBER partitioned by ProductID so the database picks
        /// the latest receive per product in a single pass.
        /// </summary>
        public static async Task<Dictionary<int, decimal>> LoadLastPrices()
        {
            Dictionary<int, decimal> lastPrices = new Dictionary<int, decimal>();
            // RowNo = 1 keeps the single row with the latest DateTimeReceived in each ProductID
            // partition. If two rows share that timestamp, the database picks either one.
            const string Sql = "SELECT ProductID, UnitPrice FROM (SELECT ProductID, UnitPrice, ROW_NUMBER() OVER (PARTITION BY ProductID ORDER BY DateTimeReceived DESC) AS RowNo FROM GarletorGoodsOnHand WITH (NOLOCK)) LastReceived WHERE RowNo = 1";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(Sql);
                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        while (await reader.ReadAsync())
                        {
                            // A null UnitPrice is stored as 0, not skipped. The key is then
                            // present, so GetLastPrice returns 0 for that product instead of
                            // falling back to the cost price.
                            lastPrices[reader.GetInt32(0)] = reader.IsDBNull(1) ? 0m : reader.GetDecimal(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Critical, "Could not load last prices", ex, pLogCategory: LordaliaLogCategory.Venue);
                throw new Exception("Could not load last prices", ex);
            }

            return lastPrices;
        }

        public static decimal GetBalance(Dictionary<int, decimal> pBalances, int pProductID)
        {
            decimal balance;
            // A product with no goods on hand rows reads as a zero balance rather than throwing.
            return pBalances.TryGetValue(pProductID, out balance) ? balance : 0;
        }

        public static decimal GetBalance(Dictionary<(int, int), decimal> pBalances, int pProductID, int pStorageAreaID)
        {
            decimal balance;
            // Both ids must match a loaded pair. A product whose rows all lacked a storage area
            // reads as 0 here.
            return pBalances.TryGetValue((pProductID, pStorageAreaID), out balance) ? balance : 0;
        }

        public static decimal GetLastPrice(Dictionary<int, decimal> pLastPrices, int pProductID)
        {
            decimal price;
            // Only products missing from the loaded prices reach the product lookup. If that
            // lookup returns null or has no cost price, the result is 0.
            return pLastPrices.TryGetValue(pProductID, out price)
                ? price
                : SdhProduct.GetProduct(pProductID)?.CostPrice ?? 0;
        }
    }
}
