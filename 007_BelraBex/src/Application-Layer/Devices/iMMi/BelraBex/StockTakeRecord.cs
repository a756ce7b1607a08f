/*
 * Reads and saves stock take recordings for a schedule. GetStockTakeProductsList builds the
 * product models, each paired with an optional smaller-unit product, and labels them with
 * GetMeasurementName. Save converts the recorded units to stored quantities and writes every
 * recording in one transaction. When a custom record date is chosen, it also writes the balance as
 * it stood just before that date. It then marks the schedule complete and logs activity.
 * GetLatestStockTakeRecordableDate gives the latest date already fixed by other stock takes or
 * stock closings.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using System.Data.SqlTypes;
using System.Data.Common;

namespace BelraBex
{
    public class StockTakeRecord
    {
        /// <summary>
        /// Returns the most recent of all stock-taken times of other schedules and all closing
        /// dates. The schedule passed in is excluded, so its own earlier time does not count.
        /// </summary>
        public static async Task<DateTime> GetLatestStockTakeRecordableDate(int pScheduleID)
        {
            // UNION ALL merges both date columns into one column so that a single MAX can cover
            // both tables.
            string query = "SELECT MAX(Date) AS LatestDate "
                + "FROM ( SELECT StockTakenDateTime AS Date FROM SdlStockSchedule WITH (NOLOCK) WHERE ScheduleID!=@ScheduleID "
                + "UNION ALL "
                + " SELECT CloseDate AS Date FROM SdClosingStockList WITH (NOLOCK) ) AS Dates";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(query, null);
                DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID, ParameterDirection.Input);

                using (var SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        return await DB.SQLGetDateTime(SQLdta, 0);
                    }
                }
            }
            // Reached only when the reader returns no row. The SQL Server minimum date then stands
            // for "no earlier date".
            return SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Builds the recording models for the products in a schedule, reading products, type names
        /// and sub-categories from the cache. Any failure is rethrown wrapped with a message.
        /// </summary>
        public static async Task<List<StockTakeRecordProductModel>> GetStockTakeProductsList(int pScheduleID)
        {
            var stockRecordProducts = new List<StockTakeRecordProductModel>();
            try
            {
                var productIDs = await StockTakeSchedule.GetProductsInStockTake(pScheduleID);

                // Schedule product IDs with no cached product produce no model.
                foreach (SdhProductModel product in SdlCache.Products.Where(P => productIDs.Contains(P.ProductID)))
                {
                    SdhProductModel smallProduct = null;
                    if (product.SmallUnitsProductID > 0)
                    {
                        smallProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);
                    }
                    StockTakeRecordProductModel stockProduct = new StockTakeRecordProductModel(product, smallProduct);

                    stockProduct.ProductTypeName = SdhProductType.GetProductTypeNameFromProductTypeID(product.ProductTypeID);
                    stockProduct.SubCategoryName = SdlCache.SubCategories.FirstOrDefault(
                        SC => SC.SubCategoryID == product.SubCategoryID)?.Name ?? string.Empty;

                    // The main product's measurement label comes from its own sales quantity and
                    // bulk and small flags.
                    stockProduct.MeasurementType = GetMeasurementName(stockProduct.MeasurementTypeID, stockProduct.SalesQuantity, stockProduct.IsBulkProduct, stockProduct.IsSmallProduct);

                    if (smallProduct != null)
                    {
                        StockTakeRecordProductModel smallStockProduct = new StockTakeRecordProductModel(product, smallProduct);
                        // The smaller-unit label uses the main product's measurement type together
                        // with the small product's own quantity and flags.
                        stockProduct.SmallerUnitProduct.MeasurementType = GetMeasurementName(stockProduct.MeasurementTypeID, smallProduct.SalesQuantity, smallProduct.IsBulkProduct, smallProduct.IsSmallProduct);
                    }

                    stockRecordProducts.Add(stockProduct);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Product List for stock take record", ex);
            }

            return stockRecordProducts;
        }

        /// <summary>
        /// Saves all recorded counts for one storage area and completes the schedule, all in one
        /// transaction. It returns true on success and otherwise throws after rolling back.
        /// </summary>
        public static async Task<bool> Save(int pScheduleID, int pStorageAreaID, DateTime pRecordDate, bool pChangeRecordDate, int pActiveUserID, List<StockTakeRecordProductModel> pProducts)
        {
            // Unless the caller explicitly chooses a date, the recording is stamped with the
            // current date.
            if (!pChangeRecordDate)
            {
                pRecordDate = Methods.GetCurrentDate();
            }

            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                foreach (StockTakeRecordProductModel stp in pProducts)
                {
                    decimal newSaleQuantity = 0;
                    decimal smallProductQty = 0;
                    // The small-unit count is converted to a quantity by that product's sales
                    // quantity. A sales quantity of zero or less counts as 1. This part is added
                    // after the bulk scaling, so it is not scaled.
                    if (stp.SmallerUnitProduct != null && stp.SmallerUnitProduct.RecordedUnits > 0)
                    {
                        var smallProduct = SdhProduct.GetProduct(stp.SmallUnitsProductID);
                        smallProductQty = stp.SmallerUnitProduct.RecordedUnits * (smallProduct.SalesQuantity > 0 ? smallProduct.SalesQuantity : 1);
                    }

                    SdhProductModel product = SdhProduct.GetProduct(stp.ProductID);
                    if (stp.RecordedUnits > 0)
                    {
                        // Recorded units times sales quantity, with 1 when the sales quantity is
                        // not positive. For example, 4 units at 750 give 3000.
                        newSaleQuantity = stp.RecordedUnits * (product.SalesQuantity > 0 ? product.SalesQuantity : 1);
                    }
                    if (newSaleQuantity < 0)
                    {
                        newSaleQuantity = 0;
                    }

                    // Bulk products are counted in litres or kilograms, so they are scaled to the
                    // millilitre and milligram amounts that GetMeasurementName treats as the
                    // stored units.
                    if (product.IsBulkProduct)
                    {
                        //If Recorded in MLs
                        if (product.MeasurementTypeID == 1)
                        {
                            newSaleQuantity *= 1000;
                        }
                        //If Recorded in MGs
                        else if (product.MeasurementTypeID == 2)
                        {
                            newSaleQuantity *= 1000000;
                        }
                    }

                    // For example, a bulk type-1 product with 2.5 recorded and sales quantity 0
                    // gives 2.5 × 1 × 1000 = 2500. Adding 3 small units at 330 (990) stores 3490.
                    newSaleQuantity = newSaleQuantity + smallProductQty;
                    await StockTakeSchedule.SaveStockTakeRecording(pScheduleID, product, pActiveUserID, pRecordDate, newSaleQuantity, pStorageAreaID, DB, dbTran);

                    if (pChangeRecordDate)
                    {
                        // The balance is taken one second before the chosen date and ignores this
                        // schedule's own records. It is then stored as the schedule row's
                        // available balance for this product and area.
                        decimal stockOnHandAtRecordDate = await getBalanceAvailableOnDate(product, pStorageAreaID, pRecordDate.AddSeconds(-1), pScheduleID, DB, dbTran);
                        await setBalanceAvailableOnDate(product.ProductID, pScheduleID, pStorageAreaID, stockOnHandAtRecordDate, DB, dbTran);
                    }
                }

                if (pChangeRecordDate)
                {
                    // The chosen date is logged only when the caller supplied one. Completion
                    // itself is always logged next.
                    await SdlActivityLog.AddActivity("User selected a stock take recorded date of \"" + pRecordDate.ToString("dd/MM/yyyy HH:mm:ss") + "\", for stock take #" + pScheduleID, ActivityCategory.Stock, -1, pActiveUserID, DB, dbTran);
                }
                await StockTakeSchedule.CompleteStockTake(pScheduleID, pActiveUserID, pRecordDate, DB, dbTran);
                await SdlActivityLog.AddActivity("User completed stock take #" + pScheduleID, ActivityCategory.Stock, -1, pActiveUserID, DB, dbTran);

                // Nothing is committed until every product and both log entries have been written.
                dbTran.Commit();
            }
            catch(Exception ex)
            {
                // Rollback is attempted only while the transaction still has a connection.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not Save stock take record", ex);
            }
            finally
            {
                // The transaction and the handler are disposed on both the success path and the
                // failure path.
                dbTran.Dispose();
                DB.Dispose();
            }
            return true;
        }

        private static async Task<decimal> getBalanceAvailableOnDate(SdhProductModel pProduct, int pStorageAreaID, DateTime pForDate, int pIgnoreScheduleID, IDatabase DB, DbTransaction pDBTran)
        {


            // With no storage area, or a date at or before the SQL Server minimum, the balance is
            // 0 and no stock query runs.
            if (pStorageAreaID <= 0 || pForDate <= SqlDateTime.MinValue.Value)
            {
                return 0;
            }

            var reCalculateResults = await GoodsOnHand.GetStockOnHandForProductForDate(pProduct.ProductID, pStorageAreaID, pForDate, DB, pDBTran, pIgnoreScheduleID);
            // Only the first value of the result is used as the balance.
            return reCalculateResults[0];
        }

        /// <summary>
        /// Overwrites BalanceAvailable on the schedule's rows for one product and storage area,
        /// inside the caller's transaction. It returns true when any row changed and false for a
        /// non-positive storage area.
        /// </summary>
        private static async Task<bool> setBalanceAvailableOnDate(int pProductID, int pScheduleID, int pStorageAreaID, decimal pStockOnHandAtDate, IDatabase DB, DbTransaction pDBTran)
        {
            if(pStorageAreaID <= 0)
            {
                return false;
            }

            string updateQuery = "UPDATE SdlStockTake SET BalanceAvailable=@BalanceAvailable" +
                " WHERE ScheduleID=@ScheduleID" +
                " AND StorageAreaID=@StorageAreaID" +
                " AND ProductID=@ProductID";

            DB.CreateCommand(updateQuery, pDBTran);
            DB.AddParameter("@BalanceAvailable", DbType.Decimal, pStockOnHandAtDate, ParameterDirection.Input);
            DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID, ParameterDirection.Input);
            DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
            DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
            int res = await DB.ExecuteNonQuery();
            return res > 0;
        }

        /// <summary>
        /// Produces a display label for a measurement type. Type 1 is volume with quantities in
        /// millilitres and type 2 is weight in milligrams. Any other type returns "Units".
        /// </summary>
        public static string GetMeasurementName(int pMeasurementTypeID, decimal pSalesQty, bool pIsBulk, bool pIsSmall)
        {
            switch (pMeasurementTypeID)
            {
                case 1:
                    if (pIsBulk)
                    {
                        return "Bulk Volume (litre)";
                    }
                    else if(pIsSmall && pSalesQty > 0)
                    {
                        // For example, a small product with sales quantity 330 gives "330 ml".
                        return pSalesQty.ToString("0.##") + " ml";
                    }
                    // For other products, the first cached volume whose millilitre amount equals
                    // the sales quantity names the label. With no match, the break leads to an
                    // empty string.
                    foreach (SdlProductVolumeModel pv in SdlCache.ProductVolumes.Where(PV => pSalesQty == PV.AmountInML))
                    {
                        return pv.Name;
                    }
                    break;
                case 2:
                    if (pIsBulk)
                    {
                        return "Bulk Weight (kg)";
                    }
                    else if (pIsSmall && pSalesQty > 0)
                    {
                        // The quantity is in milligrams, so 2500 gives "2.5 gram".
                        return (pSalesQty / 1000).ToString("0.##") + " gram";
                    }
                    foreach (SdlProductWeightModel pw in SdlCache.ProductWeights.Where(PW => pSalesQty == PW.AmountInMG))
                    {
                        return pw.Name;
                    }
                    break;
                default:
                    return "Units";
            }

            // Reached only when a volume or weight product matches no cached entry.
            return "";
        }
    }
}
