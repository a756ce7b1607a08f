/*
 * Builds the stock-take variance view for a schedule and posts the counted variances to stock.
 * GetStockTakeVarianceProducts reads SdlStockTake rows and drops rows that were never counted,
 * deleting them from the schedule as it goes. It converts stored amounts into sales units, or
 * litres and kilograms for bulk products, splits them into main and smaller units, and prices each
 * variance through GetTotalVarianceCost. UpdateVariances and SaveVarianceReasons write user edits
 * back to the rows. UpdateStock applies the variances inside one transaction, creates a
 * goods-received order for the positive ones and stamps DateStockUpdated on the schedule so that
 * any later call returns early.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Linq;
using System.Data.Common;

namespace BelraBex
{
    /// <summary>
    /// Stateless helper; every member is static and reads shared product, venue and measurement
    /// data from SdlCache and SdhProduct.
    /// </summary>
    public class StockTakeVariance
    {
        /// <summary>
        ///     Return a List of <remarks>StockTakeVarianceProducts</remarks> for a schedule
        ///     sorted by stock take date &amp; time
        /// </summary>
        /// <param name="pScheduleID">Schedule ID</param>
        /// <param name="pStorageAreaID">Storage Area ID</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<StockTakeVarianceProductModel>> GetStockTakeVarianceProducts(int pScheduleID, int pStorageAreaID)
        {
            // Collects one model per SdlStockTake row of the schedule; rows are not filtered by
            // storage area here, pStorageAreaID is only used for costing further down.
            List<StockTakeVarianceProductModel> products = new List<StockTakeVarianceProductModel>();

            // IsTransCreated is cast to BIT so the reader yields a boolean; BalanceAvailCost is
            // read separately below and kept as a string, empty when the column is null.
            String SQL = "SELECT ProductID,StockTakeDateTime,BalanceAvailable,UnitsRecorded,CAST(IsTransCreated AS BIT) AS IsTransCreated,Reason,CostPrice,VarianceCost,ESDDatePosted,BalanceAvailCost FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID";

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQL);
                DB.AddParameter("@ScheduleID", System.Data.DbType.Int32, pScheduleID, System.Data.ParameterDirection.Input);

                // The reader is fully drained and closed before ValidateVarianceProductList runs,
                // because that method issues its own database calls.
                using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        products.Add(new StockTakeVarianceProductModel()
                        {
                            ProductID = await DB.SQLGetId(SQLdta, 0),
                            StockTakeDateTime = await DB.SQLGetDateTime(SQLdta, 1),
                            BalanceAvailable = await DB.SQLGetDecimal(SQLdta, 2),
                            UnitsRecorded = await DB.SQLGetDecimal(SQLdta, 3),
                            IsTransCreated = await DB.SQLGetBoolean(SQLdta, 4),
                            Reason = await DB.SQLGetString(SQLdta, 5),
                            CostPrice = await DB.SQLGetDecimal(SQLdta, 6),
                            VarianceCost = await DB.SQLGetDecimal(SQLdta, 7),
                            ESDDatePosted = await DB.SQLGetDateTime(SQLdta, 8),
                            BalanceAvailCost = (await SQLdta.IsDBNullAsync(9))? String.Empty : SQLdta.GetDecimal(9).ToString()
                        });
                    }
                }
            }

            // Filter already verified (manually added)  products
            products = await ValidateVarianceProductList(pScheduleID, products);

            // Declared outside the loop, so once any row has IsTransCreated set, this stays true
            // for every later row and they all take their entry cost from item.CostPrice.
            bool isTranCreated = false;
            foreach (StockTakeVarianceProductModel item in products)
            {
                // Stored balances and counts are in the product's base measure; the steps below
                // bring them to display units for this product.
                SdhProductModel product = SdhProduct.GetProduct(item.ProductID);

                // Divides by SalesQuantity, falling back to 1 when it is zero or negative; e.g. a
                // stored balance of 1500 with SalesQuantity 750 gives 2 units.
                decimal balanceAvailable = item.BalanceAvailable / (product.SalesQuantity > 0 ? product.SalesQuantity : 1);
                decimal unitsRecorded = item.UnitsRecorded / (product.SalesQuantity  > 0 ? product.SalesQuantity : 1);

                decimal smallBalanceAvailable = 0;
                decimal smallUnitsRecorded = 0;

                String productMeasurement = "";
                String smallerProductMeasurement = "";

                // Bulk products get a further scale-down so that volume shows in litres and weight
                // in kilograms, matching the "L" and "kg" labels set below.
                if (product.IsBulkProduct)
	            {
                    if (product.MeasurementTypeID == (int)MeasurementTypes.Volume)
	                {
                        // Volume: divide by 1000, e.g. 2500 becomes 2.5.
                        balanceAvailable = balanceAvailable / 1000;
                        unitsRecorded = unitsRecorded / 1000;
	                }
	                else if (product.MeasurementTypeID == (int)MeasurementTypes.Weight)
	                {
                        // Weight: divide by 1,000,000, e.g. 3,000,000 becomes 3.
                        balanceAvailable = balanceAvailable / (1000 * 1000);
                        unitsRecorded = unitsRecorded / (1000 * 1000);
	                }
	            }

                // The variance is taken in main units before any split into smaller units, so
                // recorded minus available gives a positive value for a surplus and a negative
                // value for a shortfall.
                decimal tmpVariance = unitsRecorded - balanceAvailable;
                decimal tmpSmallVariance = 0;

                SdhProductModel productSmall = null;
                // Each amount is passed by reference together with a smaller-unit counterpart that
                // starts at zero, and the same productSmall reference is shared by all three
                // calls.
                SdhProduct.doStockProductFractionUnits(product, ref balanceAvailable, ref smallBalanceAvailable, ref productSmall);
                SdhProduct.doStockProductFractionUnits(product, ref unitsRecorded, ref smallUnitsRecorded, ref productSmall);
                SdhProduct.doStockProductFractionUnits(product, ref tmpVariance, ref tmpSmallVariance, ref productSmall);

                // Falls back to the product's configured smaller-unit product when the calls above
                // left productSmall null.
                if (productSmall == null)
                    productSmall = SdhProduct.GetProduct(product.SmallUnitsProductID);

                if (productSmall != null)
                {
                    // The smaller-unit label uses the measurement type returned by
                    // GetProductMeasurementType, while the main label below switches on
                    // product.MeasurementTypeID.
                    var measurementType = SdhProduct.GetProductMeasurementType(product.ProductID);

                    switch (measurementType)
                    {
                        case MeasurementTypes.Volume:
                            // Volume label for the smaller unit: 1500 gives "1.5 litre"; 250 gives
                            // "250 ml".
                            if (productSmall.SalesQuantity >= 1000)
                                smallerProductMeasurement = (productSmall.SalesQuantity / 1000).ToString("0.####") + " litre";
                            else
                                smallerProductMeasurement = productSmall.SalesQuantity.ToString("0.####") + " ml";
                            break;

                        case MeasurementTypes.Weight:
                            // Weight label for the smaller unit: 2,000,000 gives "2 kg", 500 gives
                            // "500 mg", and 500,000 falls through to the grams branch as "500 g".
                            if (productSmall.SalesQuantity >= (1000 * 1000))
                                smallerProductMeasurement = (productSmall.SalesQuantity / (1000 * 1000)).ToString("0.####") + " kg";
                            else if (productSmall.SalesQuantity <= 999)
                                smallerProductMeasurement = (productSmall.SalesQuantity).ToString() + " mg";
                            else
                                smallerProductMeasurement = (productSmall.SalesQuantity / 1000).ToString("0.####") + " g";
                            break;
                    }
                }

                // Sets the main measurement label; any type other than weight, volume or quantity
                // leaves it empty.
                switch((MeasurementTypes)product.MeasurementTypeID)
                {
                    case MeasurementTypes.Weight:
                        if (product.IsBulkProduct)
                            productMeasurement = "kg";
                        else
                        {
                            // Non-bulk weight products take the name of the first active cached
                            // weight whose AmountInMG equals SalesQuantity; if none matches, the
                            // label stays empty.
                            foreach(SdlProductWeightModel pw in SdlCache.ProductWeights)
                            {
                                if(pw.IsActive && product.SalesQuantity == pw.AmountInMG)
                                {
                                    productMeasurement = pw.Name;
                                    break;
                                }
                            }
                        }
                        break;
                    case MeasurementTypes.Volume:
                        if (product.IsBulkProduct)
                            productMeasurement = "L";
                        else
                        {
                            // Same lookup for volume, matched on AmountInML; inactive entries are
                            // skipped.
                            foreach (SdlProductVolumeModel pw in SdlCache.ProductVolumes)
                            {
                                if (pw.IsActive && product.SalesQuantity == pw.AmountInML)
                                {
                                    productMeasurement = pw.Name;
                                    break;
                                }
                            }
                        }
                        break;
                    case MeasurementTypes.Quantity:
                        productMeasurement = "Units";
                        break;
                    default:
                        break;
                }

                // Copies product details onto the row so the view does not need to look the
                // product up again.
                item.Name = product.Name;
                item.Description = product.Description;
                item.IsBulkProduct = product.IsBulkProduct;
                item.MeasurementTypeID = product.MeasurementTypeID;

                // BalanceAvailable and VarianceUnits keep full precision, while the other amounts
                // are rounded to four decimal places.
                item.BalanceAvailable = balanceAvailable;
                item.ProductMeasurement = productMeasurement;
                item.SmallerUnitBalanceAvailable = Math.Round(smallBalanceAvailable, 4);
                item.SmallerProductMeasurement = smallerProductMeasurement;
                item.SmallerProductID =  ( productSmall != null ) ? productSmall.ProductID : -1;
                item.UnitsRecorded = Math.Round(unitsRecorded, 4);
                item.SmallerUnitsRecorded = Math.Round(smallUnitsRecorded, 4);
                item.VarianceUnits = tmpVariance;
                item.SmallerVarianceUnits = Math.Round(tmpSmallVariance, 4);

                float percProfit = 0;
                decimal totalVarianceCost = default(decimal);
                // Selling price comes from the active venue's default rate for today's date.
                decimal sellingPrice = await SdhMonthRates.GetProductPriceForDate(SdlCache.ActiveVenue.DefaultRateNameID, item.ProductID, Infrastructure.Common.Utilities.Methods.GetCurrentDate());
                item.SellingPrice = sellingPrice;

                decimal lastCostPrice = await SdhProduct.GetProductLastPrice(item.ProductID);
                item.LastCostPrice = lastCostPrice;
                try	
                {	        
                    // Profit is a fraction, not a percent: selling 12 against a last cost of 8
                    // gives (12 - 8) / 8 = 0.5. It stays 0 when there is no positive last cost.
                    if (lastCostPrice > 0)
				    {
                        percProfit = (float)((sellingPrice - lastCostPrice) / lastCostPrice);
				    }
				}
				catch
				{
					// Any failure in the calculation, for instance overflow on the float cast,
					// leaves the profit at 0.
					percProfit = 0;
				}
                item.PercentageProfit = percProfit;

                decimal varianceEntryCostPrice = default(decimal);
                // Entry cost order of choice: the row's stored cost once a transaction exists, the
                // last cost price for a positive variance, and otherwise the stored cost with a
                // current-cost lookup when it is zero or less.
                if(!isTranCreated)
                    isTranCreated = item.IsTransCreated;
                if (isTranCreated)
                    varianceEntryCostPrice = item.CostPrice;
                else if (tmpVariance > 0 || tmpSmallVariance > 0)
                    varianceEntryCostPrice = lastCostPrice;
                else
                {
                    // no variance, or a variance where stockmovement created already
                    varianceEntryCostPrice = item.CostPrice;
                    // get a cost if there is none against the stock take line
                    if (varianceEntryCostPrice <= 0)
                        varianceEntryCostPrice = await SdhProduct.GetProductCurrentCostPrice(product, 1, -1, false);
                }

                // Takes the first positive value among the entry cost, the product cost and the
                // last cost; when none is positive the result is 0, so it is never negative.
                decimal outCostPrice = (varianceEntryCostPrice > 0) ? varianceEntryCostPrice :  (product.CostPrice > 0) ? product.CostPrice : (lastCostPrice > 0) ? lastCostPrice : ((isTranCreated) ? 0 : 0);
                if (outCostPrice >= 0)
                {
                    // A positive VarianceCost stored on the row is passed as pCostPrice and used
                    // as the price directly; when it is zero, GetTotalVarianceCost looks up a
                    // current cost instead.
                    if (item.VarianceCost > 0)
                    {
                        item.NewCostPrice = item.VarianceCost;
                        totalVarianceCost = StockTakeVariance.GetTotalVarianceCost(item.VarianceUnits, item.SmallerVarianceUnits, product, pStorageAreaID, out outCostPrice, item.VarianceCost);
                    }
                    else
                    {
                        totalVarianceCost = StockTakeVariance.GetTotalVarianceCost(item.VarianceUnits, item.SmallerVarianceUnits, product, pStorageAreaID, out outCostPrice, item.VarianceCost);
                    }
                }
                // Total variance cost keeps the sign of the variance, so shortfalls give negative
                // totals.
                item.TotalVarianceCost = totalVarianceCost;
                // NewCostPrice ends up as the price returned through the out parameter of
                // GetTotalVarianceCost, which replaces the fallback price worked out above.
                item.NewCostPrice = outCostPrice;
            }

            return products;
        }

        /// <summary>
        /// Returns price times combined variance. The price comes from pCostPrice when it is
        /// non-null and non-zero, and otherwise from a current-cost lookup for the absolute change
        /// in base units. Returns 0 with a zero out price when getTotalVariance fails.
        /// </summary>
        public static decimal GetTotalVarianceCost(decimal pVarianceUnits, decimal pSmallerVarianceUnits, SdhProductModel pProduct, int pStorageAreaID, out decimal varianceCostPrice, decimal? pCostPrice = null)
        {
            decimal fVariance = 0;
            varianceCostPrice = 0;

            // Merges the smaller-unit variance into main units first, so that pricing works on one
            // signed number.
            if (getTotalVariance(pVarianceUnits, pSmallerVarianceUnits, pProduct , ref fVariance))
            {
                // The cost lookup gets a positive quantity; the direction is passed separately as
                // fVariance > 0.
                decimal change = Math.Abs(fVariance);

                if (pProduct.IsBulkProduct)
                {
                    // Bulk: 1.5 main units become 1500 base units.
                    change = change * 1000; //kg to grams, l to ml, etc
                }
                else
                {
                    if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Volume)
                    {
                        // Non-bulk volume: 2 units of SalesQuantity 750 give 1500.
                        change = change * pProduct.SalesQuantity;
                    }
                    else if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Weight)
                    {
                        // Non-bulk weight: SalesQuantity is divided by 1000 first, so 2 units of
                        // 500,000 give 1000.
                        change = change * (pProduct.SalesQuantity / 1000);
                    }
                }

                if ( pCostPrice == null || pCostPrice == 0 )
                    varianceCostPrice = SdhProduct.GetProductCurrentCostPrice(pProduct, change, pStorageAreaID, (fVariance > 0)).Result;
                else
                    varianceCostPrice = Convert.ToDecimal(pCostPrice);
            }

            // e.g. price 4 and variance -2.5 give -10.
            return varianceCostPrice * fVariance;
        }

        /// <summary>
        /// Expresses main plus smaller variance as one main-unit figure. Any exception zeroes the
        /// output and returns false, which makes the caller price the variance at 0.
        /// </summary>
        private static bool getTotalVariance(decimal pVarianceUnits, decimal pSmallerVarianceUnits, SdhProductModel pProduct, ref decimal pOutVariance)
        {
            try
            {
                pOutVariance = pVarianceUnits;

                decimal fSmallQty = pSmallerVarianceUnits;
                // Skipped when there is no smaller variance, so a missing smaller-unit product
                // only matters when that variance is non-zero.
                if (fSmallQty != 0)//can be a minus
                {
                    // Scales smaller units by the ratio of sales quantities: -2 small units of 25
                    // against a main SalesQuantity of 750 add -2 × 25 / 750 ≈ -0.0667. When the
                    // main SalesQuantity is not positive, the divisor is 1000 for type ID 1,
                    // 1,000,000 for type ID 2 and 1 otherwise.
                    pOutVariance += fSmallQty * SdhProduct.GetProduct(pProduct.SmallUnitsProductID).SalesQuantity / ((pProduct.SalesQuantity > 0) ? pProduct.SalesQuantity : (pProduct.MeasurementTypeID == 1 ? 1000 : (pProduct.MeasurementTypeID == 2 ? 1000000 : 1)));
                }

            }
            catch
            {
                // A failed lookup, such as a smaller-unit product that is not found, ends here.
                pOutVariance = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Final filter before returning Variance List for Stock Count View
        /// </summary>
        /// <param name="pProductsList"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<List<StockTakeVarianceProductModel>> ValidateVarianceProductList(int pScheduleID, List<StockTakeVarianceProductModel> pProductsList)
        {
            // Builds a new list rather than removing from the input while iterating over it.
            List<StockTakeVarianceProductModel> verifiedProducts = new List<StockTakeVarianceProductModel>();

            foreach (var item in pProductsList)
            {
                //If Stock take date time is empty or NULL, meaning product was manually added to schedule
                //in this case, product not yet verified by the user,
                //so we should remove the product from the Stock Take Schedule
                if (item.StockTakeDateTime == System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                {
                    await StockTakeSchedule.RemoveProductFromStockList(pScheduleID, item.ProductID);
                }
                else
                {
                    verifiedProducts.Add(item);
                }
            }

            return verifiedProducts;
        }

        /// <summary>
        /// Applies every variance of a schedule to stock on hand at most once. Returns false for
        /// invalid input, true if the schedule was already applied, and true after a successful
        /// commit. Any failure rolls back and rethrows.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> UpdateStock(UpdateStockVairanceData pStockTakeData)
        {
            // Every ID must be positive and at least one item must be present.
            if (pStockTakeData.ScheduleID <= 0 || pStockTakeData.StorageAreaID <= 0 || pStockTakeData.ActiveUserID <= 0 ||
                pStockTakeData.Items == null || pStockTakeData.Items.Count <= 0)
            {
                return false;
            }

            //Validate Date Stock updated
            //if Stock Has already been updated
            //the leave, do nothing, job was done
            DateTime dateStockUpdated = await getStockScheduleStockUpdatedDate(pStockTakeData.ScheduleID);
            // DateStockUpdated is stamped inside the same transaction as the stock changes, so a
            // later date here means the posting already committed and repeating it would double
            // the stock movements.
            if (dateStockUpdated > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                return true;
            }

            // Distinct removes only items that are equal as a whole; two items for one product
            // that differ in any field both remain.
            pStockTakeData.Items = pStockTakeData.Items.Distinct().ToList();

            //Convert small units variance to primary measurements as needed
            for (int i = 0; i < pStockTakeData.Items.Count; i++)
            {
                UpdateStockVairanceItem item = pStockTakeData.Items[i];
                // Folds the smaller-unit variance into Variance using the same ratio as
                // getTotalVariance, so the posting below deals with main units only.
                if (item.SmallVariance != 0)
                {
                    SdhProductModel product = SdhProduct.GetProduct(item.ProductID);
                    item.Variance += item.SmallVariance * SdhProduct.GetProduct(product.SmallUnitsProductID).SalesQuantity / ((product.SalesQuantity > 0) ? product.SalesQuantity : ((product.MeasurementTypeID == 1 )? 1000 : ( product.MeasurementTypeID == 2 ) ? 1000000: 1));
                    // Writing the item back keeps the change when the item type is a value type,
                    // since item would then be a copy.
                    pStockTakeData.Items[i] = item;
                }
            }

            SdlVenueInfoModel activeVenue = SdlCache.ActiveVenueFromDB;

            List<DetailsStruct> grDetailsList = new List<DetailsStruct>();
            double invoiceTotal = 0;

            // The order number is worked out before the transaction, with its own connection, from
            // the latest existing variance order.
            string nextVarianceOrderNumber = await getNextStockTakeGoodsRecievedOrderNumber();

            // Every write from here on passes DB and dbTran, so stock, stock-take rows, schedule
            // date and goods-received records commit or roll back together.
            var DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                foreach (UpdateStockVairanceItem item in pStockTakeData.Items)
                {
                    // Skips a product that already has a goods-received detail line; only positive
                    // variances add such lines, so this guards repeats of products whose surplus
                    // was already posted.
                    if (!grDetailsList.Any(D => D.ProductID == item.ProductID))
                    {
                        SdhProductModel product = SdhProduct.GetProduct(item.ProductID);

                        // update item on stock take record
                        bool update = await updateItemOnStockTake(pStockTakeData, item, product, DB, dbTran);

                        // Shortfalls reduce stock with no cost price and no order number; a zero
                        // variance matches neither branch, so it only updates the stock-take row.
                        if (item.Variance < 0)
                        {
                            //Negative variance, decrease stock
                            DateTime ESDDatePosted;
                            SdhProduct.UpdateStockOnHand(product, pStockTakeData.StorageAreaID, item.Variance,
                                                            item.Variance, true, pStockTakeData.ActiveUserID, 0, "", out ESDDatePosted, "", -1, DB, dbTran);

                            //Update the Date ESD Posted on Stock take Item
                            if (ESDDatePosted != System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                                await SetESDPostedOnStockTakeItem(pStockTakeData, ESDDatePosted, product, DB, dbTran);
                        }
                        else if (item.Variance > 0)
                        {
                            // Defaults of measurement 0 and amount 1 stay in place for quantity
                            // products and for sizes with no matching cache entry.
                            int measurementID = 0;
                            int productAmount = 1;

                            switch (SdhProduct.GetProductMeasurementType(product.ProductID))
                            {
                                case MeasurementTypes.Volume:
                                    // Bulk volume counts in 1000 base units per main unit; bulk
                                    // weight uses 1,000,000.
                                    if (product.IsBulkProduct)
                                    {
                                        measurementID = 0;
                                        productAmount = 1000;
                                    }
                                    else
                                    {
                                        // Unlike the display labels, this match does not check
                                        // IsActive.
                                        foreach (SdlProductVolumeModel pv in SdlCache.ProductVolumes)
                                        {
                                            if (product.SalesQuantity == pv.AmountInML)
                                            {
                                                measurementID = pv.VolumeID;
                                                productAmount = pv.AmountInML;
                                                break;
                                            }
                                        }
                                    }
                                    break;

                                case MeasurementTypes.Weight:
                                    if(product.IsBulkProduct)
                                    {
                                        measurementID = 0;
                                        productAmount = 1000000;
                                    }
                                    else
                                    {
                                        foreach (SdlProductWeightModel pw in SdlCache.ProductWeights)
                                        {
                                            if (product.SalesQuantity == pw.AmountInMG)
                                            {
                                                measurementID = pw.WeightID;
                                                productAmount = pw.AmountInMG;
                                                break;
                                            }
                                        }
                                    }
                                    break;
                            }

                            // TotalUnits is in base units: a bulk-volume surplus of 2.5 gives
                            // 2500, while UnitsReceived keeps the main-unit figure 2.5.
                            DetailsStruct detailsStruct = new DetailsStruct()
                            {
                                OrderNumber = nextVarianceOrderNumber, 
                                ProductID = product.ProductID, 
                                TaxPercentage = 0, 
                                TotalUnits = (long)(Math.Round(item.Variance * productAmount)),
                                TotalGoodsOnHand = Math.Round(item.Variance * productAmount), 
                                UnitPrice=item.NewCostPrice, 
                                MeasurementID = measurementID,
                                UnitsReceived = item.Variance
                            };

                            // Accumulates the invoice total as double from each surplus line, e.g.
                            // 2.5 × 4.00 adds 10.
                            invoiceTotal += (double)(item.NewCostPrice * item.Variance);

                            grDetailsList.Add(detailsStruct);

                            //Positive variance, increase stock
                            DateTime ESDDatePosted;
                            // Surpluses raise stock at NewCostPrice and are tied to the variance
                            // order number.
                            SdhProduct.UpdateStockOnHand(product, pStockTakeData.StorageAreaID, item.Variance,
                                                            item.Variance, true, pStockTakeData.ActiveUserID, item.NewCostPrice, nextVarianceOrderNumber, out ESDDatePosted, "", -1, DB, dbTran);

                            //Update the Date ESD Posted on Stock take Item
                            if (ESDDatePosted != System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                                await SetESDPostedOnStockTakeItem(pStockTakeData, ESDDatePosted, product, DB, dbTran);
                        }
                    }
                }

                //Set DatesStock updated on Stock Take Schedule
                await setStockScheduleStockUpdatedDate(pStockTakeData.ScheduleID, DB, dbTran);

                // No header is written when nothing was in surplus, so the order number is then
                // left unused.
                if (grDetailsList.Count > 0)
                {
                    GoodsReceivedHeaderModel grHeader = new GoodsReceivedHeaderModel();

                    grHeader.InvoiceInclTax = false;
                    grHeader.DeliveryIncludeTax = grHeader.DiscountInclTax = true;
                    grHeader.OrderNumber = nextVarianceOrderNumber;
                    grHeader.StorageAreaID = pStockTakeData.StorageAreaID;
                    grHeader.TaxPercentage = 0;
                    grHeader.SupplierDiscount = 0;
                    grHeader.DeliveryCost = 0;
                    grHeader.DeliveryTaxAmount = 0;
                    // The supplier is the venue's own account, loaded through the same
                    // transaction.
                    grHeader.Supplier = await GarletorAccount.Load(activeVenue.AccountID, false, null, DB, dbTran);
                    grHeader.VenueAccountNumber = "Venue Account";
                    grHeader.UserID = pStockTakeData.ActiveUserID;
                    grHeader.DeliveryDate = Methods.GetCurrentDate();

                    // The header is saved first, then its totals, then the detail lines that carry
                    // the same order number.
                    grHeader = await GoodsReceived.GoodsReceivedHeader.Save(grHeader, "", DB, dbTran);

                    await GoodsReceived.GoodsReceivedHeader.UpdateOrderTotals(nextVarianceOrderNumber, invoiceTotal, 0, DB, dbTran);
                    await GoodsReceived.GoodsReceivedDetails.Save(grDetailsList, DB, dbTran);
                }

                dbTran.Commit();
            }
            catch
            {
                // Rollback is attempted only while the transaction still has a connection; the
                // original exception is then rethrown unchanged.
                if(dbTran?.Connection != null)
                    dbTran.Rollback();

                throw;
            }
            finally
            {
                // Disposed here rather than through using blocks, because the handler and
                // transaction span the try, catch and finally blocks.
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Marks one stock-take row as transacted and saves its cost and reason. It runs on the
        /// caller's handler and transaction, and any error is logged and wrapped.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> updateItemOnStockTake(UpdateStockVairanceData pStockTakeData, UpdateStockVairanceItem pItem, SdhProductModel pProduct, IDatabase DB, DbTransaction pDBTran)
        {
            try
            {
                // The sign is flipped before scaling, so that a shortfall becomes a positive
                // quantity leaving stock for the cost lookup.
                decimal change = pItem.Variance * -1;
                if (pProduct.IsBulkProduct)
                {
                    // Same base-unit scaling as GetTotalVarianceCost.
                    change = change * 1000; //kg to grams, l to ml, etc
                }
                else
                {
                    if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Volume)
                    {
                        change = change * pProduct.SalesQuantity;
                    }
                    else if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Weight)
                    {
                        change = change * (pProduct.SalesQuantity / 1000);
                    }
                }

                decimal varianceCost = await SdhProduct.GetProductCurrentCostPrice(pProduct, change, pStockTakeData.StorageAreaID, false, DB, pDBTran);

                // Reason and VarianceCost are written only when present, so an empty reason or a
                // zero cost leaves the stored value as it was. IDs are inlined through
                // DBUtils.SQLSetIdStr while values are parameters.
                var SQL = "UPDATE SdlStockTake SET "
                            + " IsTransCreated = " + DatabaseHandler.SQLBoolean(true)
                            + ",CostPrice=@CostPrice"
                            + (string.IsNullOrEmpty(pItem.Reason) ? "" : ",Reason=@Reason")
                            + ((varianceCost > 0) ? ",VarianceCost=@VarianceCost" : "")
                            + " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pStockTakeData.ScheduleID)
                            + " AND ProductID=" + DBUtils.SQLSetIdStr(pProduct.ProductID);

                DB.CreateCommand(SQL, pDBTran);
                DB.AddParameter("@CostPrice", System.Data.DbType.Decimal, pItem.NewCostPrice, System.Data.ParameterDirection.Input);
                if (!string.IsNullOrEmpty(pItem.Reason))
                    DB.AddParameter("@Reason", System.Data.DbType.String, pItem.Reason, System.Data.ParameterDirection.Input);
                DB.AddParameter("@VarianceCost", System.Data.DbType.Decimal, varianceCost, System.Data.ParameterDirection.Input);

                // True only when at least one row matched the schedule and product.
                return await DB.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WindowsServiceError, "", ex, false);
                throw new Exception("Could not update Variance item on Stock Take", ex);
            }
        }

        /// <summary>
        /// Records the stock posting date returned by UpdateStockOnHand on the matching stock-take
        /// row, within the caller's transaction.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> SetESDPostedOnStockTakeItem(UpdateStockVairanceData pStockTakeData, DateTime pESDPosted, SdhProductModel pProduct, IDatabase DB, DbTransaction pDBTran)
        {
            try
            {
                var SQL = "UPDATE SdlStockTake SET "
                            + " ESDDatePosted = @ESDDatePosted"
                            + " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pStockTakeData.ScheduleID)
                            + " AND ProductID=" + DBUtils.SQLSetIdStr(pProduct.ProductID);

                DB.CreateCommand(SQL, pDBTran);
                DB.AddParameter("@ESDDatePosted", System.Data.DbType.DateTime, pESDPosted, System.Data.ParameterDirection.Input);

                return await DB.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WindowsServiceError, "", ex, false);
                throw new Exception("Could not update Variance item on Stock Take", ex);
            }
        }

        /// <summary>
        /// Produces the next variance order number by taking the most recently received order with
        /// the fixed prefix, stripping the prefix and adding one. When no such order exists, the
        /// count starts from 0 and gives suffix 1.
        /// </summary>
        private static async System.Threading.Tasks.Task<string> getNextStockTakeGoodsRecievedOrderNumber()
        {
            int varianceID = 0;

            try
            {

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {

                    // Orders by receive time, not by number, so "latest" means the most recently
                    // received variance order.
                    string SQL = "SELECT TOP 1 OrderNumber FROM SdlGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber LIKE 'LORDALIA VARIANCE%' ORDER BY DateTimeReceived DESC";

                    DB.CreateCommand(SQL);

                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {

                        if (SQLdta.HasRows && await SQLdta.ReadAsync())
                        {
                            // e.g. a suffix of 41 yields 42 below; a suffix that is not an integer
                            // throws, and the error is logged and wrapped.
                            varianceID = Convert.ToInt32((await DB.SQLGetString(SQLdta, 0)).Replace("LORDALIA VARIANCE", ""));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WindowsServiceError, "", ex, false);
                throw new Exception("Could not get VarianceID item on Stock Take", ex);
            }

            return "LORDALIA VARIANCE" + (++varianceID).ToString();
        }

        /// <summary>
        /// Writes today's date as DateStockUpdated; UpdateStock relies on this stamp to treat the
        /// schedule as posted.
        /// </summary>
        private static async System.Threading.Tasks.Task setStockScheduleStockUpdatedDate(int pScheduleID, IDatabase DB, DbTransaction pDBTran)
        {
            try
            {

                String SQL = "UPDATE SdlStockSchedule SET DateStockUpdated=@DateStockUpdated WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
                DB.CreateCommand(SQL, pDBTran);
                DB.AddParameter("@DateStockUpdated", System.Data.DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);

                await DB.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WindowsServiceError, "", ex, false);
                throw new Exception("Could not update Date Stock Updated on Stock Take Variance", ex);
            }
        }

        /// <summary>
        /// Reads the schedule's DateStockUpdated on its own connection, outside any transaction.
        /// </summary>
        private static async System.Threading.Tasks.Task<DateTime> getStockScheduleStockUpdatedDate(int pScheduleID)
        {
            String SQL;

            try
            {

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    SQL = "SELECT DateStockUpdated FROM SdlStockSchedule WITH (NOLOCK) WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
                    DB.CreateCommand(SQL);

                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows && await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetDateTime(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WindowsServiceError, "", ex, false);
                throw new Exception("Could not update Date Stock Updated on Stock Take Variance", ex);
            }

            // No row found: the minimum SQL date is returned, which UpdateStock reads as not yet
            // posted.
            return System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Save Variance Reasons
        /// </summary>
        /// <param name="pScheduleID">ScheduleID</param>
        /// <param name="pProductsList">List of products</param>
        /// <returns>bool - sueccess</returns>
        public static async System.Threading.Tasks.Task<bool> SaveVarianceReasons(int pScheduleID, List<StockTakeVarianceProductModel> pProductsList)
        {
            // Saves reasons only, as one batch without a transaction, and returns false for a
            // non-positive schedule or an empty list.
            try
            {
                if (pScheduleID <= 0)
                {
                    return false;
                }
                if (pProductsList == null || pProductsList.Count <= 0)
                {
                    return false;
                }

                string SQL = string.Empty;
                int reasonIndex = 0;
                foreach (StockTakeVarianceProductModel item in pProductsList)
                {
                    // Each row gets its own numbered parameter, @Reason0, @Reason1 and so on, so
                    // the whole list goes in one command.
                    SQL = SQL + " UPDATE SdlStockTake SET Reason=@Reason" + reasonIndex.ToString() + " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID) + " AND ProductID=" + DBUtils.SQLSetIdStr(item.ProductID);
                    reasonIndex++;
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {

                    DB.CreateCommand(SQL);

                    // Numbering restarts at 0 so parameters line up with the statements in list
                    // order.
                    reasonIndex = 0;
                    foreach (StockTakeVarianceProductModel item in pProductsList)
                    {
                        // A null reason is stored as DBNull, clearing the column.
                        DB.AddParameter("@Reason" + reasonIndex.ToString(), System.Data.DbType.String, (object)item.Reason ?? DBNull.Value, System.Data.ParameterDirection.Input);
                        reasonIndex++;
                    }

                    // True when the batch reports any affected rows, even if some products matched
                    // none.
                    return await DB.ExecuteNonQuery() > 0;

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WindowsServer, "", ex, false);
                throw new Exception("Could not update Variance Reasons on Stock Take", ex);
            }
        }
        
        /// <summary>
        ///  Save Variances update smaller units variances 
        /// </summary>
        /// <param name="pScheduleID">ScheduleID</param>
        /// <param name="pStorageAreaID">Storage Area ID</param>
        /// <param name="pActiveUserID">User performing the action </param>
        /// <param name="pProductsList">List of products</param>
        /// <returns>bool - success</returns>
        public static async System.Threading.Tasks.Task<bool> UpdateVariances(int pScheduleID, int pStorageAreaID, int pActiveUserID, List<StockTakeVarianceProductModel> pProductsList)
        {
            bool updated = true;

            if (pScheduleID <= 0)
            {
                return false;
            }
            if (pProductsList == null || pProductsList.Count <= 0)
            {
                return false;
            }

            // Loaded before the transaction starts, through GetStockTakeVarianceProducts and its
            // own connection.
            List<StockTakeVarianceProductModel> origionalVarianceList = await GetStockTakeVarianceProducts(pScheduleID, pStorageAreaID);

            var DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();

            try
            {
                foreach (StockTakeVarianceProductModel item in pProductsList)
                {
                    StockTakeVarianceProductModel origionalModel = origionalVarianceList.Find(P => P.ProductID == item.ProductID);

                    //if the user has changed the amount - update the total amount
                    if (origionalModel.UnitsRecorded != item.UnitsRecorded || origionalModel.SmallerUnitsRecorded != item.SmallerUnitsRecorded)
                    {
                        SdhProductModel product = SdhProduct.GetProduct(item.ProductID);

                        // Converts the display counts back into the stored base measure, the
                        // reverse of the scaling done when reading.
                        decimal totalUnits = getTotalInMeasurement(product, item.UnitsRecorded, item.SmallerUnitsRecorded);
                        decimal totalUnitsOriginal = getTotalInMeasurement(product, origionalModel.UnitsRecorded, origionalModel.SmallerUnitsRecorded);

                        // update item on stock take record
                        string SQL = "UPDATE SdlStockTake SET "
                        + " UnitsRecorded=@UnitsRecorded"
                        + " ,UserID=" + DBUtils.SQLSetIdStr(pActiveUserID)
                        + " WHERE ProductID=" + DBUtils.SQLSetIdStr(item.ProductID)
                        + " AND ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);

                        DB.CreateCommand(SQL, dbTran);
                        DB.AddParameter("@UnitsRecorded", System.Data.DbType.Decimal, totalUnits, System.Data.ParameterDirection.Input);

                        int num = await DB.ExecuteNonQuery();

                        // Holds the result of the last update only; it stays true when nothing was
                        // changed.
                        updated = (num > 0);

                        // add activity log
                        if (updated)
                        {
                            // Both quantities in the log are shown in display units, rebuilt from
                            // base units.
                            decimal amountOldFormatted = getFormattedAmountByMeasurement(item, product, totalUnitsOriginal);
                            decimal amountNewFormatted = getFormattedAmountByMeasurement(item, product, totalUnits);
                            string productMeasurement = !string.IsNullOrEmpty(item.ProductMeasurement) ? " x " + item.ProductMeasurement : string.Empty;

                            // The activity entry is written through the same transaction, so it is
                            // lost if a later product fails.
                            await SdlActivityLog.AddActivity("User adjusted variances for stock take #" + pScheduleID.ToString()
                                                                + ", Storage Area: " + StorageArea.GetStorageAreaName(pStorageAreaID)
                                                                + ", Stock Take Scheduled Date/Time: " + Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString()
                                                                + ", Product: " + product.Description
                                                                + ", PreviousQty: " + amountOldFormatted.ToString("0.###") + productMeasurement
                                                                + ", NewQty: " + amountNewFormatted.ToString("0.###") + productMeasurement,
                                                                ActivityCategory.StockControl, -1, pActiveUserID, DB, dbTran);

                        }
                    }

                }

                dbTran.Commit();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WindowsServiceError, "", ex, false);
                if(dbTran?.Connection != null)
                    dbTran.Rollback();
                throw new Exception("Could not update Variances on Stock Take", ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            // Commit has happened by now; a failure would have thrown instead of returning.
            return updated;
        }
        
        /// <summary>
        /// Turns a base-measure total back into display units for the activity log: quantity
        /// unchanged, bulk volume / 1000, bulk weight / 1,000,000, and everything else /
        /// SalesQuantity, which throws if SalesQuantity is zero.
        /// </summary>
        private static decimal getFormattedAmountByMeasurement(StockTakeVarianceProductModel pItem, SdhProductModel pProduct, decimal pTotalUnits)
        {
            decimal totalUnitsFormatted = 0;
            if(pItem.MeasurementTypeID == (int)MeasurementTypes.Quantity)
                totalUnitsFormatted = pTotalUnits;
            else if(pItem.IsBulkProduct)
            {
                if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Volume)
                    totalUnitsFormatted = pTotalUnits / 1000;
                else if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Weight)
                    totalUnitsFormatted = pTotalUnits / 1000000;
            }
            else
                totalUnitsFormatted = pTotalUnits / pProduct.SalesQuantity;

            return totalUnitsFormatted;
        }

        /// <summary>
        /// Rebuilds a stored total: main units times SalesQuantity, scaled up for bulk, plus
        /// smaller units times their SalesQuantity. e.g. 2 units of 750 and 3 small units of 25
        /// give 1500 + 75 = 1575.
        /// </summary>
        private static decimal getTotalInMeasurement(SdhProductModel pProduct, decimal pMasterUnits, decimal pSmallerUnits)
        {
            if (pProduct == null)
                return 0;

            SdhProductModel productSmall = null;
            // With no smaller-unit product configured, the smaller count is ignored.
            if (pProduct.SmallUnitsProductID > 0)
            {
                productSmall = SdhProduct.GetProduct(pProduct.SmallUnitsProductID);
            }

            decimal totalUnits = getAmountBySalesQty(pMasterUnits, pProduct.SalesQuantity);
            decimal smallUnitsTotal = 0;
            if(productSmall != null)
                smallUnitsTotal = getAmountBySalesQty(pSmallerUnits, productSmall.SalesQuantity);

            // A negative main amount is clamped to 0 before the smaller-unit total is added.
            if (totalUnits < 0)
                totalUnits = 0;

            // Bulk: 1.5 litres with SalesQuantity 1 become 1500.
            if (pProduct.IsBulkProduct)
            {
                if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Volume)
                    totalUnits = totalUnits * 1000;
                else if (pProduct.MeasurementTypeID == (int)MeasurementTypes.Weight)
                    totalUnits = totalUnits * 1000000;
            }

            totalUnits = totalUnits + smallUnitsTotal;

            return totalUnits;
        }

        /// <summary>
        /// A non-positive sales quantity counts as 1, matching the divisor fallback used when
        /// reading.
        /// </summary>
        private static decimal getAmountBySalesQty(decimal pAmount, decimal pSalesQuantity)
        {
            return pAmount * ((pSalesQuantity > 0) ? pSalesQuantity : 1);
        }
    }
}
