/*
 * Reads, cancels and deletes purchase orders, and builds PurchaseOrderTableInfo grid rows from
 * goods-received lines, existing order lines or purchasable products. Each public method builds
 * its SQL text and then opens its own handler from DatabaseHandler.GetDatabaseHandler inside a
 * using block, so no connection or state is kept between calls. Product names, measurement types
 * and cached volume and weight lists come from SdhProduct and SdlCache while rows are read. The
 * row builders then pass their prices through the private tax helpers. Most methods log failures
 * and return false or the rows read so far, but GetNewPOProducts wraps the exception and rethrows
 * it.
 */
#region USING DIRECTIVES
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System.Threading.Tasks;
#endregion

namespace BelraBex
{
    /// <summary>
    /// The class holds only static methods and no fields. Each call is independent, and callers
    /// need no particular order of calls.
    /// </summary>
    public  class PurchaseOrderDetails
    {
        /// <summary>
        /// Sends two UPDATE statements as one command batch: the header gets CompletedIndicator set
        /// from DBUtils.SQLSetIdStr(3), and every detail line of the order is flagged cancelled
        /// with a time and the given employee ID. Returns true only when ExecuteNonQuery reports a
        /// positive count, so an order number that matches no rows yields false.
        /// </summary>
        public static async Task<bool> Cancel(string pOrderNo, int pActiveUserID)
        {
            string sSQL;
            sSQL = "UPDATE SdlPurchaseOrderHeader " +
                   "SET CompletedIndicator=" + DBUtils.SQLSetIdStr(3) + " " +
                   "WHERE OrderNumber=" + DBUtils.SQLString(pOrderNo) + " " +
                   "UPDATE SdlPurchaseOrderDetail " +
                   "SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " " +
                   ",DateTimeCancelled=@DateTimeCancelled " +
                   ",CancelledEmployeeID=" + DBUtils.SQLSetIdStr(pActiveUserID) + " " +
                   "WHERE OrderNumber=" + DBUtils.SQLString(pOrderNo);
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sSQL);
                    // The command text refers to @DateTimeCancelled, so this parameter must be
                    // added after CreateCommand and before ExecuteNonQuery, or the batch cannot
                    // run.
                    DB.AddParameter("@DateTimeCancelled", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged against the cached active venue and not rethrown. The
                // caller sees false, the same result as when no rows matched.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GRV_CancelledPurchaseOrder, "", ex);
            }
            return false;
        }

        /// <summary>
        /// Deletes the header row and all detail rows of one order in a single batch. Returns true
        /// when the reported affected count is positive.
        /// </summary>
        public static async Task<bool> RemovePurchaseOrder(string pOrderNo)
        {
            string sSQL;
            // The filter is built once and appended to both DELETE statements, so the header and
            // the details are always matched on the same order number.
            string sFilter = "WHERE OrderNumber=" + DBUtils.SQLString(pOrderNo);
            sSQL = "DELETE FROM SdlPurchaseOrderHeader " + sFilter + " DELETE FROM SdlPurchaseOrderDetail " + sFilter;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sSQL);
                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the same log type that Cancel uses and then swallowed,
                // so the method returns false.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GRV_CancelledPurchaseOrder, "", ex);

            }
            return false;
        }

        /// <summary>
        /// Turns the goods-received detail lines of an order into grid rows. The stored UnitPrice
        /// is treated as excluding tax: tax is added to get the unit price including tax, and then
        /// removed again from the rounded line total.
        /// </summary>
        public static async Task<List<PurchaseOrderTableInfo>> GetGRVPurchaseOrderTableInfo(String pOrderNumber)
        {
            List<PurchaseOrderTableInfo> rows = new List<PurchaseOrderTableInfo>();
            // One row object is filled per reader record and replaced after it is added, so each
            // list entry is a separate object.
            PurchaseOrderTableInfo row = new PurchaseOrderTableInfo();

            try
            {
                String SQLCmd = "SELECT ProductID,MeasurementID,NumUnitsReceived,UnitPrice,TaxPerc,Discount "+
                                "FROM SdlGoodsReceivedDetail WITH (NOLOCK) "+
                                "WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);

                //Can be a SELECT or a procedure name (without the () braces)
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLCmd);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Every row built here gets GoodsID -1, the same value
                            // GetNewPOProducts uses.
                            row.GoodsID = -1;
                            row.ProductID = await DB.SQLGetId(SQLdta, 0);
                            row.Product = SdhProduct.GetProductName(row.ProductID);
                            row.Description = SdhProduct.GetProductDescription(row.ProductID);

                            // The product's measurement type decides how column 1 is read. For
                            // volume it is looked up as a VolumeID in SdlCache.ProductVolumes, and
                            // for weight as a WeightID in SdlCache.ProductWeights. An ID of zero
                            // or less falls back to "Litre" or "Kilogram", and any other type
                            // shows "Units".
                            MeasurementTypes MeasurementType = SdhProduct.GetProductMeasurementType(row.ProductID);
                            if (MeasurementType == MeasurementTypes.Volume)
                            {
                                row.MeasurementType = "ml";
                                int temp = (await DB.SQLGetId(SQLdta, 1));
                                row.Measurement = (temp > 0)
                                              ? SdlCache.ProductVolumes.Find(V => V.VolumeID == temp).Name.ToString()
                                              : "Litre";
                            }
                            else if (MeasurementType == MeasurementTypes.Weight)
                            {
                                row.MeasurementType = "mg";
                                int temp = (await DB.SQLGetId(SQLdta, 1));
                                row.Measurement = (temp > 0)
                                                  ? SdlCache.ProductWeights.Find(W => W.WeightID == temp).Name.ToString()
                                                  : "Kilogram";
                            }
                            else
                            {
                                row.MeasurementType = "Units";
                                row.Measurement = "Units";
                            }

                            // A null received count is read as 0. That sends the row to the
                            // zero-price branch below.
                            var UnitsCell = await SQLdta.IsDBNullAsync(2) ? Convert.ToDecimal(0.0f) : Convert.ToDecimal(SQLdta.GetValue(2));
                            var UnitPrice = await DB.SQLGetDecimal(SQLdta, 3);
                            decimal PriceExcl = UnitPrice;
                            Double TaxPerc = (Double)(DBUtils.SQLGetDouble(SQLdta[4])); await DB.SQLGetDecimal(SQLdta, 5);
                            // Disc holds the unit price with tax added. For example, UnitPrice 100
                            // with TaxPerc 15 gives AddTax 100 × 1.15 = 115.
                            decimal Disc = Convert.ToDecimal(AddTax(TaxPerc , Convert.ToDouble(PriceExcl)));
                            row.UnitsOrdered = UnitsCell;
                            // Prices are filled only when both the tax-inclusive price and the
                            // unit count are positive. Otherwise all three price fields are zero.
                            if (Disc > 0 && UnitsCell > 0)
                            {
                                row.UnitPriceIncl = Disc;
                                var Total = Disc * UnitsCell;
                                // The line total is rounded to two decimals by formatting and
                                // parsing it back. For example, 115 × 3 = 345.00. With 15% tax,
                                // RemoveTax gives 345 − (345 − 345 / 1.15) = 300.00, which is
                                // again rounded to two decimals.
                                decimal newTemp = Convert.ToDecimal(Total.ToString("0.00"));
                                row.TotalIncl = newTemp;
                                row.TotalExcl =
                                    Convert.ToDecimal(
                                        Convert.ToDecimal(RemoveTax(Convert.ToDecimal(TaxPerc), newTemp)).ToString(
                                            "0.00"));
                            }
                            else
                            {
                                row.UnitPriceIncl = 0;
                                row.TotalIncl = 0;
                                row.TotalExcl = 0;
                            }
                            // The received quantity is shown as both ordered and outstanding, and
                            // units received start at 0.
                            row.UnitsOutstanding = UnitsCell;
                            row.Remarks = "";
                            row.UnitsRecieved = 0;

                            rows.Add(row);
                            row = new PurchaseOrderTableInfo();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so any rows read before the failure are still
                // returned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GRV_CancelledPurchaseOrder, "", ex);
            }
            return rows;
        }

        /// <summary>
        ///method to populate existing purchase order in the gridview, can be used to copy Purchase Order aswell
        /// </summary>
        /// <param name="pOrderNumber">Purchase Order number</param>
        /// <param name="pCopyOrder"> if this method is used for copy purchases this should be true else false</param>
        /// <param name="pTaxPerc">Tax percentage used to calculate the amount excluding tax</param>
        /// <returns>Purchase order details for all products included in the purchase order</returns>
        public static async Task<List<PurchaseOrderTableInfo>> GetExistingPurchaseOrderTableInfo(String pOrderNumber, bool pCopyOrder, decimal pTaxPerc)
        {
            List<PurchaseOrderTableInfo> rows = new List<PurchaseOrderTableInfo>();
            PurchaseOrderTableInfo row = new PurchaseOrderTableInfo();
            try
            {
                // Unlike the GRV version, PriceIncl is read as the line total and divided by the
                // ordered units to get the unit price. ExcludeVat decides whether tax is removed
                // for the total excluding tax.
                String SQLCmd = "SELECT GoodsID,ProductID,MeasurementID,UnitsOrdered,UnitsReceived,PriceIncl,Remarks,ExcludeVat "+
                                "FROM SdlPurchaseOrderDetail WITH (NOLOCK) "+
                                "WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);

                //Can be a SELECT or a procedure name (without the () braces)
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLCmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Here GoodsID comes from the stored detail line, unlike the -1 used
                            // for received goods and new products.
                            row.GoodsID = await DB.SQLGetId(SQLdta, 0);

                            row.ProductID = await DB.SQLGetId(SQLdta, 1);
                            row.Product = SdhProduct.GetProductName(row.ProductID);
                            row.Description = SdhProduct.GetProductDescription(row.ProductID);

                            MeasurementTypes MeasurementType = SdhProduct.GetProductMeasurementType(row.ProductID);
                            if (MeasurementType == MeasurementTypes.Volume)
                            {
                                row.MeasurementType = "ml";
                                // Column 2 is resolved against the cached volumes or weights in
                                // the same way as in GetGRVPurchaseOrderTableInfo, with "Litre" or
                                // "Kilogram" when the ID is not positive.
                                int temp = (await DB.SQLGetId(SQLdta, 2));
                                row.Measurement = (temp > 0)
                                                      ? SdlCache.ProductVolumes.Find(V => V.VolumeID == temp).Name.ToString
                                                      ()
                                                      : "Litre";
                            }
                            else if (MeasurementType == MeasurementTypes.Weight)
                            {
                                row.MeasurementType = "mg";
                                int temp = (await DB.SQLGetId(SQLdta, 2));
                                row.Measurement = (temp > 0)
                                                      ? SdlCache.ProductWeights.Find(W => W.WeightID == temp).Name.ToString
                                                      ()
                                                      : "Kilogram";
                            }
                            else
                            {
                                row.MeasurementType = "Units";
                                row.Measurement = "Units";
                            }

                            var UnitsCell = await SQLdta.IsDBNullAsync(3) ? Convert.ToDecimal(0.0f) : Convert.ToDecimal(SQLdta.GetValue(3));
                            // When copying an order, units received are forced to 0, so the whole
                            // ordered quantity becomes outstanding. For example, 10 ordered and 4
                            // received gives 6 outstanding normally, or 10 for a copy.
                            var UnitsCell2 = !pCopyOrder?Convert.ToDecimal(SQLdta.GetValue(4)):0;
                            var UnitPrice = await DB.SQLGetDecimal(SQLdta, 5);
                            string Remarks = await DB.SQLGetString(SQLdta, 6);
                            var RemainingUnits = Convert.ToDecimal(UnitsCell) - Convert.ToDecimal(UnitsCell2);
                            bool exclVat = await DB.SQLGetBoolean(SQLdta, 7);
                            row.UnitsOrdered = UnitsCell;
                            // For example, PriceIncl 230 and 2 units give a unit price of 115 and
                            // a TotalIncl of 230. With pTaxPerc 15 and ExcludeVat false, TotalExcl
                            // = 230 − (230 − 230 / 1.15) = 200. An ExcludeVat line keeps 230 as
                            // its TotalExcl.
                            if (UnitPrice > 0 && UnitsCell > 0)
                            {
                                row.UnitPriceIncl = (UnitPrice / UnitsCell);
                                row.TotalIncl = UnitPrice;
                                row.TotalExcl = exclVat
                                    ? UnitPrice
                                    : RemoveTax(pTaxPerc, UnitPrice);
                            }
                            else
                            {
                                row.UnitPriceIncl = 0;
                                row.TotalIncl = 0;
                                row.TotalExcl = 0;
                            }
                            row.Remarks = Remarks;
                            row.UnitsRecieved = Convert.ToDecimal(UnitsCell2);
                            row.UnitsOutstanding = Convert.ToDecimal(RemainingUnits);
                            // Product type and subcategory are not in the query, so they are
                            // looked up per row through SdhProduct.
                            row.ProductTypeID = SdhProduct.GetProductTypeID(row.ProductID);
                            row.SubCategoryID = SdhProduct.GetSubCategoryID(row.ProductID);
                            row.ExclVat = exclVat;
                            rows.Add(row);
                            row = new PurchaseOrderTableInfo();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets only the rows read before
                // the failure.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GRV_CancelledPurchaseOrder, "", ex);
            }
            return rows;
        }

        /// <summary>
        /// Method to retrieve new products details to be filled in the purchase order.
        /// </summary>
        /// <param name="pTaxPercentage">Double value for tax percentage to be included to the unit price.</param>
        /// <returns>Returns a list of products to be shown in the new Purchase Order dialog</returns>
        public static async Task<List<PurchaseOrderTableInfo>> GetNewPOProducts(double pTaxPercentage)
        {
            List<PurchaseOrderTableInfo> products = new List<PurchaseOrderTableInfo>();
            try
            {
                String SQLCmd;
                // Selects active, purchasable products that are not small products or recipes,
                // with the product type and ID conditions below and a ProductTypeType of 1, sorted
                // by name. The LastPrice subquery takes the unit price from the most recently
                // received goods line, breaking ties by the highest price. The unnamed CASE column
                // picks "Units" or the first volume or weight name whose stored amount equals
                // SalesQuantity.
                SQLCmd = "SELECT  SDP.ProductID, "+
                                "SDP.[Name] AS 'ProdName', "+
                                "SDP.[Description] AS 'ProdDesc', "+
                                "SDP.ProductTypeID, "+
                                "SDP.SubCategoryID, "+
                                "SDP.MeasurementTypeID, "+
                                "SDP.IsBulkProduct, "+
                                "SDP.IsSmallProduct, "+
                                "SDP.SalesQuantity, "+
                                "SPT.ProductTypeType, " +
                                "(SELECT TOP 1 detail.UnitPrice FROM SdlGoodsReceivedDetail AS detail WITH (NOLOCK) "+
									"INNER JOIN SdlGoodsReceivedHeader AS header WITH (NOLOCK) "+
									"ON detail.OrderNumber=header.OrderNumber "+
									"WHERE detail.ProductID= SDP.ProductID "+
									"ORDER BY DateTimeReceived DESC, detail.UnitPrice DESC) AS 'LastPrice', "+
                                "CASE\t"+
                                    "WHEN SDP.MeasurementTypeID = 0 THEN "+
                                        "(SELECT 'Units' AS 'Measurement') "+
                                    "WHEN SDP.MeasurementTypeID = 1 THEN "+
                                        "(SELECT TOP 1 SPV1.[Name] AS 'Measurement' FROM SdlProductVolumes SPV1 WITH (NOLOCK) WHERE SPV1.AmountInML = SDP.SalesQuantity) "+
                                    "WHEN SDP.MeasurementTypeID = 2 THEN "+
                                        "(SELECT TOP 1 SPW1.[Name] AS 'Measurement' FROM SdlProductWeights SPW1 WITH (NOLOCK) WHERE SPW1.AmountInMG = SDP.SalesQuantity) "+
                                "END "+
                                "FROM "+
                                "SdlProducts SDP WITH (NOLOCK) "+
                                "FULL JOIN SdlProductTypes SPT WITH (NOLOCK)\t"+
				                "ON SPT.ProductTypeID =  SDP.ProductTypeID "+
                                "WHERE "+
                                "SDP.IsActive = 1 "+
                                "AND SDP.CanBePurchased = 1 "+
                                "AND SDP.IsSmallProduct = 0 "+
                                "AND SDP.IsRecipe = 0 "+
                                "AND (SDP.ProductTypeID > 1000 OR SDP.ProductID = 5) "+
                                "AND SPT.ProductTypeType = 1 " +
                                "ORDER BY SDP.[Name];";

                // The same object-per-record pattern is used here: a new object is created after
                // each Add, so list entries are distinct.
                PurchaseOrderTableInfo product = new PurchaseOrderTableInfo();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLCmd);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // MeasurementType and Measurement are blanked first and then filled
                            // further down from the measurement type ID.
                            product.GoodsID = -1;

                            product.ProductID = await DB.SQLGetId(SQLdta, 0);
                            product.Product = await DB.SQLGetString(SQLdta, 1);
                            product.Description = await DB.SQLGetString(SQLdta, 2);
                            product.ProductTypeID = await DB.SQLGetId(SQLdta, 3);
                            product.SubCategoryID = await DB.SQLGetId(SQLdta, 4);

                            product.MeasurementType = "";
                            product.Measurement = "";

                            product.UnitsOrdered = 0;

                            double taxRate = pTaxPercentage;
                            // LastPrice in column 10 is treated as excluding tax. For example, 50
                            // at 15% gives UnitPriceIncl 57.5, while UnitPriceExcl keeps 50.
                            product.UnitPriceIncl = Convert.ToDecimal(AddTax(taxRate, Convert.ToDouble(await DB.SQLGetDecimal(SQLdta, 10))));
                            product.UnitPriceExcl = Convert.ToDecimal(await DB.SQLGetDecimal(SQLdta, 10));
                            product.TotalIncl = 0;
                            product.TaxAmount = 0;
                            product.TotalExcl = 0;

                            product.Remarks = "";
                            product.UnitsRecieved = 0;
                            product.UnitsOutstanding = 0;

                            product.ExclVat = false;

                            product.Visible = true;

                            //properties often needed
                            int measurementTypeId = await DB.SQLGetId(SQLdta, 5);
                            bool isBulk = await DB.SQLGetBoolean(SQLdta, 6);
                            bool isSmall = await DB.SQLGetBoolean(SQLdta, 7);
                            decimal salesQty = await DB.SQLGetDecimal(SQLdta, 8);
                            string volumeWeightName = await DB.SQLGetString(SQLdta, 11);

                            // The displayed measurement comes from the helper below, built from
                            // the type ID, the bulk and small flags and the sales quantity.
                            product.Measurement = GetNewPOProductMeasurement(measurementTypeId, isBulk, isSmall, salesQty, volumeWeightName);

                            // Column 5 is read again to set the unit label. For volume and weight
                            // rows, a measurement text of "Unspecified" is replaced with a prompt
                            // to enter litres or kilograms. An ID outside 0 to 2 leaves
                            // MeasurementType empty.
                            var testValue = await DB.SQLGetId(SQLdta, 5);

                            switch (testValue)
                            {
                                case 0:
                                    product.MeasurementType = "Units";
                                    break;
                                case 1:
                                    product.MeasurementType = "ml";
                                    if (product.Measurement == "Unspecified")
                                    {
                                        product.Measurement = "Enter in Litre";
                                    } 
                                    break;
                                case 2:
                                    product.MeasurementType = "mg";
                                    if (product.Measurement == "Unspecified")
                                    {
                                        product.Measurement = "Enter in KG";
                                    } 
                                    break;
                            }

                            products.Add(product);
                            product = new PurchaseOrderTableInfo();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, failures are wrapped and rethrown. The caller gets an
                // exception instead of a partial list.
                throw new Exception("Could not get new grv products!", ex);
            }
            return products;
        }

        /// <summary>
        /// Builds the measurement text for a new order row. Bulk products get a bare unit, "kg" or
        /// "L". Small products get their sales quantity scaled to a readable unit. Other products
        /// get the name of the first cached weight or volume whose amount equals the sales
        /// quantity.
        /// </summary>
        private static string GetNewPOProductMeasurement(int pMeasurementTypeID, bool pIsBulkProduct, bool pIsSmallProduct, decimal pSalesQuantity, string pVolumeWeightName)
        {
            MeasurementTypes measurementType = (MeasurementTypes)pMeasurementTypeID;
            switch (measurementType)
            {
                case MeasurementTypes.Weight:
                    if (pIsBulkProduct)
                    {
                        return "kg";
                    }
                    else if (pIsSmallProduct)
                    {
                        // Weight quantities are in milligrams. For example, 2500000 gives "2.5
                        // kg", 500 gives "500 mg" and 2500 gives "2.5 g". A value between 999 and
                        // 1000, such as 999.5, falls to the gram branch as "0.9995 g".
                        if (pSalesQuantity >= 1000000)
                        {
                            return (pSalesQuantity / 1000000).ToString("0.####") + " kg";
                        }
                        else if (pSalesQuantity <= 999)
                        {
                            return pSalesQuantity.ToString("0.####") + " mg";
                        }
                        else
                        {
                            return (pSalesQuantity / 1000).ToString("0.####") + " g";
                        }
                    }
                    else
                    {
                        // Only the first matching cache entry is returned. With no match the loop
                        // ends and the break leads to the bare-number return at the end.
                        foreach (SdlProductWeightModel eachWeightSize in SdlCache.ProductWeights.Where(a => a.AmountInMG == pSalesQuantity))
                        {
                            return eachWeightSize.Name; // weight has the same name as the sales quantity so return that
                        }
                    }
                    break;

                case MeasurementTypes.Volume:
                    if (pIsBulkProduct)
                    {
                        return "L";
                    }
                    else if (pIsSmallProduct)
                    {
                        // Volume quantities are in millilitres. For example, 1500 gives "1.5 L"
                        // and 330 gives "330 ml".
                        if (pSalesQuantity >= 1000)
                        {
                            return (pSalesQuantity / 1000).ToString("0.####") + " L";
                        }
                        else
                        {
                            return pSalesQuantity.ToString("0.####") + " ml";
                        }
                    }
                    else
                    {
                        // As with weights, the first cached volume with an equal amount supplies
                        // the name. With no match, control falls through to the bare number.
                        foreach (SdlProductVolumeModel eachVolumeSize in SdlCache.ProductVolumes.Where(a => a.AmountInML == pSalesQuantity))
                        {
                            return eachVolumeSize.Name; // volume has the same name as the sales quantity so return that
                        }
                    }
                    break;

                case MeasurementTypes.Units:
                    return "Units";
            }
            // This line is reached for volume or weight products without a cache match, and for
            // any type ID outside the enum cases. For example, a weight of 750 with no match gives
            // "750".
            return pSalesQuantity.ToString("0.####"); //return just the number, no unit, if it doesn't fit into any of the above scenarios
        }

        /// <summary>
        /// Helper method to add percentage to a amount excl.
        /// </summary>
        /// <param name="pTaxPercentage">Tax percentage of country selected for the venue</param>
        /// <param name="pAmountExcl">Amount of the product excluding Tax given in a double</param>
        /// <returns></returns>
        private static double AddTax(double pTaxPercentage, double pAmountExcl)
        {
            // For example, an amount of 100 at 15% gives 100 × 1.15 = 115. A 0% rate returns the
            // amount unchanged.
            return (pAmountExcl * (1 + (pTaxPercentage / 100)));
        }

        /// <summary>
        /// helper method to calculate Amount excluding tax
        /// </summary>
        /// <param name="pTaxPercentage">Tax percentage of country selected for the venue</param>
        /// <param name="pAmountInc">Amount of the product including Tax given in a decimal</param>
        /// <returns></returns>
        private static decimal RemoveTax(decimal pTaxPercentage, decimal pAmountInc)
        {
            // For example, 115 at 15% has a tax portion of 15, which leaves 100. This undoes
            // AddTax for the same rate, apart from decimal rounding.
            decimal taxAmt = GetTaxAmount(pTaxPercentage, pAmountInc);
            decimal temp = pAmountInc - taxAmt;
            return temp;

        }

        /// <summary>
        /// Helper method to retrieve the total percentage tax amount
        /// </summary>
        /// <param name="pTaxPercentage">Tax percentage of country selected for the venue</param>
        /// <param name="pAmountIncl">Amount of the product including Tax given in a decimal</param>
        /// <returns></returns>
        private static decimal GetTaxAmount(decimal pTaxPercentage, decimal pAmountIncl)
        {
            // The tax portion is back-calculated from a tax-inclusive amount, not taken as a
            // percentage of it. For example, 115 / 1.15 = 100, so the tax is 15 and not 17.25. A
            // rate of 0 gives 0.
            return pAmountIncl - (pAmountIncl / (1 + (pTaxPercentage / 100)));
        }
    }

}
