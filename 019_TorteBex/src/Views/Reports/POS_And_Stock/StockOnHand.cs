/*
 * Builds the stock on hand spreadsheet report: StockOnHandReport writes an 18-column header,
 * queries the distinct product and storage-area pairs with a non-zero balance, then writes one row
 * per pair with unit counts, cost values, tax-exclusive selling prices and gross profit, and ends
 * with a totals row before converting the sheet to a ReportModel. Balances, last prices and active
 * product-area pairs are bulk-loaded once before the row loop, and month rates come from the
 * active venue's default rate. The helpers give tax percentages cached per product type, strip tax
 * from prices and value a small-units product's stock at average cost. The excelView, row and col
 * fields form a write cursor that the report steps advance in turn.
 */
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

using BelraBex;
using Logging;


namespace TorteBex.POS_And_Stock
{
    public class StockOnHand
    {
        /// <summary>
        /// Tax percentage per product type, filled on first lookup by getTaxPercent. It is never
        /// cleared, so it lasts for the life of the instance and across report calls, and a
        /// looked-up 0 is cached like any other value.
        /// </summary>
        private readonly Dictionary<int, decimal> mTaxPercentCache = new Dictionary<int, decimal>();
        #region Members

        /// <summary>
        /// Sheet being built by the current report call. It is replaced at the start of each
        /// StockOnHandReport call.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Current 1-based row cursor. Every write uses it, and it is advanced after headings, data
        /// rows and blank spacer rows.
        /// </summary>
        private int row;
        /// <summary>
        /// Current 1-based column cursor. It is reset to 1 for the header and for each data row,
        /// and incremented after each cell, so the write order must match the header order.
        /// </summary>
        private int col;

        #endregion

        /// <summary>
        /// A value of -1 or lower for any ID parameter means no filter on it; 0 and above adds an
        /// AND clause. The bulk flag is always applied, so one call lists either bulk or non-bulk
        /// products, never both.
        /// </summary>
        public async System.Threading.Tasks.Task<ReportModel> StockOnHandReport(int pStorageAreaID, int pCategoryID, int pSubCategoryID, bool pShowBulkProducts)
        {
            #region Variable Declaration
            // Accumulates extra WHERE clauses, each starting with " AND ", which are appended
            // after the fixed BalanceAvail <> 0 condition of the items query.
            string paramValues = "";
            List<string> PageInfo = new List<string>();
            string ReportName = "Stock On Hand";
            // Page text passed to the report converter together with the sheet.
            PageInfo.Add("This report lists all products where there is stock on hand available for the product. " +
				"Included in the report are the products ordered by category, the storage areas, units available, " +
				"portions available (smaller unit products),  measurements, total cost value of the available stock, " +
				"average cost price of the available stock, latest cost price (taken from the latest goods received entry), " +
				"total selling value and the selling price ( from the default rate).");
            excelView = new ClosedXML(ReportName);
            // The cursor starts at cell (1,1), so the column headers occupy row 1.
            col = 1;
            row = 1;
            #endregion

            #region SQL

            // Every filter value goes in as a named parameter. Only the fixed clause text is
            // concatenated into the SQL.
            var paramaters = new List<DBParam>();
            

            if (pCategoryID > -1)
            {
                paramValues = paramValues + " AND GarletorProducts.ProductTypeID=@CategoryID";
                paramaters.Add(new DBParam { Name = "@CategoryID", DBType = DbType.Int32, Value = pCategoryID, });
            }
            if (pSubCategoryID > -1)
            {
                paramValues = paramValues + " AND GarletorProducts.SubCategoryID=@SubCategoryID";
                paramaters.Add(new DBParam { Name = "@SubCategoryID", DBType = DbType.Int32, Value = pSubCategoryID });
            }
            if (pStorageAreaID > -1)
            {		
				paramValues = paramValues + " AND GarletorGoodsOnHand.StorageAreaID=@StorageAreaID";        		
                paramaters.Add(new DBParam { Name = "@StorageAreaID", DBType = DbType.Int32, Value = pStorageAreaID });
            }

            // Always added, so pShowBulkProducts = false returns only non-bulk products and true
            // returns only bulk ones.
            paramValues = paramValues + " AND GarletorProducts.IsBulkProduct=@ShowBulkProducts";
            paramaters.Add(new DBParam { Name = "@ShowBulkProducts", DBType = DbType.Boolean, Value = pShowBulkProducts });

            #endregion
			
            // Controls the one-time group heading written before the first listed row.
            bool showingNonBulkProducts = true;
            decimal costValueAmount = 0.0M;
            decimal sellValueAmoun = 0.0M;
            // Collects both gross profit figures of each row: the small-unit one and the main-unit
            // one.
            decimal grossprofitvalue = 0.0M;

            // Row 1 is bolded and registered as the column-header range before any header text is
            // written.
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product"); col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description"); col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area"); col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Full Master Units"); col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Measurement"); col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);

            // This column and the next get a width and font size but no explicit alignment.
            excelView.setCellValue(row, col, "Smaller Units (Excludes Full Units)"); col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);

            excelView.setCellValue(row, col, "Measurement"); col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Total Smaller Units (Smaller + Full)"); col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Measurement"); col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Value (Excl.)"); col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost Price (Excl.)"); col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Last Cost Price (Excl.)"); col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Selling Price (Excl.)"); col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Selling Value (Excl.)"); col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            // Each data row fills these 18 columns in this same order. The totals row addresses
            // columns by letter instead of using the cursor.
            excelView.setCellValue(row, col, "Gross Profit (Excl.) / Smaller Unit"); col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.)"); col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit % / Smaller Unit"); col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Gross Profit % (Excl.)"); col++;

            // Two increments leave row 2 blank, so data starts on row 3.
            row++;
            row++;

            var ratevalues = new SdhMonthRatesModel();
            var paramaters2 = new List<DBParam>();

            // Lists distinct product and storage-area pairs with a non-zero available balance,
            // after the optional filters. Ordering by IsBulkProduct then Name groups non-bulk
            // products first and sorts each group alphabetically.
            var ds = await HelperClass.GetDataSetWithParameters("SELECT DISTINCT GarletorGoodsOnHand.ProductID ,StorageAreaID ,GarletorProducts.Name ,GarletorProducts.IsBulkProduct FROM GarletorGoodsOnHand WITH (NOLOCK)INNER JOIN GarletorProducts WITH (NOLOCK)ON GarletorGoodsOnHand.ProductID = GarletorProducts.ProductID WHERE BalanceAvail <> 0 " + paramValues + " ORDER BY GarletorProducts.IsBulkProduct,GarletorProducts.Name", paramaters);
            var dtItems = HelperClass.GetDataSetTable(ds);


            // Pre-load balances — replaces 1 SQL call per row with 1 bulk call
            Dictionary<(int ProductID, int StorageAreaID), decimal> balancesByProductAndArea = null;
            Dictionary<int, decimal> lastPricesByProduct = null;
            HashSet<(int ProductID, int StorageAreaID)> activeProductAreas = null;

            // The rates and the three lookups are loaded only when there is at least one row. With
            // no rows they stay null or empty, but the loop body never runs.
            if (dtItems.Rows.Count > 0)
            {
				// Rates are loaded for the current month and year. Selling prices are then read
				// from today's day slot.
				loadMonthRates(ref ratevalues, GarletorCache.ActiveVenue.DefaultRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);
                activeProductAreas = await loadActiveProductAreas();
                balancesByProductAndArea = await StockReportLookups.LoadBalancesByProductAndArea();
                lastPricesByProduct = await StockReportLookups.LoadLastPrices();
            }

            // Each row is one product in one storage area: column 0 is ProductID and column 1 is
            // StorageAreaID.
            foreach (DataRow dr in dtItems.Rows)
            {
                col = 1;
                string smaletRowValue = "";
                string convertedScalableSmall = "";
                // Only show rows where the product is active in goodsonhand
                if (!activeProductAreas.Contains((DBUtils.SQLObjectGetId(dr[0]), DBUtils.SQLObjectGetId(dr[1]))))
                    continue;
                var smallProd = default(SdhProductModel);
                var product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(dr[0]));
                // Use pre-loaded balance — replaces per_product SQL call
                decimal quantity = StockReportLookups.GetBalance(balancesByProductAndArea, product.ProductID, DBUtils.SQLObjectGetId(dr[1]));
                decimal quantity2 = 0m;

                // The flag is cleared in both branches, so exactly one heading is written,
                // labelled from the first row that passes the active check. The heading is written
                // before the zero-quantity skip below, so it can appear even when that row then
                // produces no data.
                if (showingNonBulkProducts && !product.IsBulkProduct)
                {
                    showingNonBulkProducts = false;
                    excelView.setRowFontBold(row);
                    excelView.setCellValue(row, col, "Non-Bulk Products");
                    row++;
                }
                else if (showingNonBulkProducts && product.IsBulkProduct)
                {
                    showingNonBulkProducts = false;
                    excelView.setRowFontBold(row);
                    excelView.setCellValue(row, col, "Bulk Products");
                    row++;
                }

                // Rows whose preloaded balance is zero are dropped after the heading, with no
                // cells written.
                if (quantity == 0)
                {
                    continue;
                }

                // Converts the raw balance into full sales units. For example, a balance of 2250
                // with SalesQuantity 750 gives 3.
                if (product.MeasurementTypeID > 0 && product.SalesQuantity > 0)
                {
                    quantity = quantity / product.SalesQuantity;
                }

                // quantity2 is the count in small units. For example, 3 full units of 750 with a
                // small product of 25 gives 3 × 750 / 25 = 90. Without a small-units product,
                // quantity2 is the full-unit count.
                if (product.SmallUnitsProductID > 0)
                {
                    smallProd = SdhProduct.GetProduct(product.SmallUnitsProductID);

                    if (product.SalesQuantity > 0)
                    {
                        if (smallProd.SalesQuantity > 0)
                        {
                            quantity2 = product.SalesQuantity > 0 ? quantity * product.SalesQuantity / smallProd.SalesQuantity : (quantity / smallProd.SalesQuantity);
                        }
                        else
                        {
                            quantity2 = 0;
                        }
                    }

                }
                else
                {
                    quantity2 = quantity;
                }

                // Bulk products are scaled further by 1000 for millilitres or 1,000,000 for grams,
                // after the SalesQuantity division above.
                if(product.IsBulkProduct)
                {
                    if(product.MeasurementTypeID == (int)MeasurementTypes.Millilitres)
                    {
                        quantity = quantity / 1000;
                    }
                    else if (product.MeasurementTypeID == (int)MeasurementTypes.Grams)
                    {
                        quantity = quantity / 1000000;
                    }
                }
                
                string location = BelraBex.StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(dr[1]));

                excelView.setCellValue(row, col, product.Name); col++;
                excelView.setCellValue(row, col, product.Description); col++;
                excelView.setCellValue(row, col, location); col++;

                decimal tempTotlFullUnit = 0;
                // Passed by ref, so this call may change quantity, tempTotlFullUnit and smallProd
                // before they are written below.
                SdhProduct.doStockProductFractionUnits(product, ref quantity, ref tempTotlFullUnit, ref smallProd);

                smaletRowValue = "";

                convertedScalableSmall =  quantity.ToString("0.####"); 

                // For products measured in "UNITS", the fractional part is cut off rather than
                // rounded. For example, quantity 3.75 formats as "3.75" and is written as "3".
                if (SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                {
                    if (convertedScalableSmall.Contains("."))
                        smaletRowValue = convertedScalableSmall.Substring(0, convertedScalableSmall.IndexOf(".")); 
                    else
                        smaletRowValue = convertedScalableSmall;
                }
                else
                {
                    smaletRowValue = convertedScalableSmall;
                }
                 
                excelView.setCellValue(row, col, smaletRowValue); col++;
                excelView.setCellValue(row, col, SdhProduct.GetProductMeasurementString(product)); col++;
                // The small-unit count and its measurement are written only when a small-units
                // product is present; otherwise both cells are empty.
                excelView.setCellValue(row, col, smallProd != null ? tempTotlFullUnit.ToString("0.####") : ""); col++;
                excelView.setCellValue(row, col, smallProd != null ? SdhProduct.GetProductMeasurementString(smallProd) : ""); col++;

                 // Label for the small-unit measurement column. It joins the small product's
                 // SalesQuantity, or a space when there is none, with the main product's
                 // measurement-type text.
                 string small;
                if(smallProd != null)
                    small = smallProd.SalesQuantity.ToString("0.####");
                else
                    small = " ";
                small = small + SdhProduct.GetProductMeasurementTypeString(product.ProductID);

                // Millilitre and gram products without a small-units product fill the
                // total-small-units column from quantity2 with their own size label. Bulk products
                // are scaled to litres or kilograms.
                if(product.MeasurementTypeID == (int)MeasurementTypes.Millilitres && product.SmallUnitsProductID < 0)
                {
                    if (product.IsBulkProduct)
                    {
                        excelView.setCellValue(row, col, (quantity2 / 1000).ToString("0.####")); col++;
                        excelView.setCellValue(row, col, "1 litre"); col++;
                    }
                    else
                    {
                        excelView.setCellValue(row, col, quantity2.ToString("0.####")); col++;
                        // Non-bulk size label: below 1000 it shows ml, otherwise the size divided
                        // by 1000 in litres. For example, 750 gives "750 ml" and 2000 gives "2
                        // litre".
                        excelView.setCellValue(row, col, product.SalesQuantity < 1000 ? product.SalesQuantity + " ml" : (product.SalesQuantity / 1000) + " litre"); col++;
                    }
                }
                else if (product.MeasurementTypeID == (int)MeasurementTypes.Grams && product.SmallUnitsProductID < 0)
                {
                    if (product.IsBulkProduct)
                    {
                        excelView.setCellValue(row, col, (quantity2 / 1000000).ToString("0.####")); col++;
                        excelView.setCellValue(row, col, "1 kg"); col++;
                    }
                    else
                    {
                        excelView.setCellValue(row, col, quantity2.ToString("0.####")); col++;
                        // Sizes of 1,000,000 and up show as kg, 999 and below as mg, and anything
                        // between as g after dividing by 1000. For example, 500000 gives "500 g".
                        excelView.setCellValue(row, col, product.SalesQuantity >= 1000000 ? (product.SalesQuantity / 1000000) + " kg" : product.SalesQuantity <= 999 ? product.SalesQuantity + " mg" : (product.SalesQuantity / 1000) + " g"); col++;	
                    }
                }
                else if (product.MeasurementTypeID == (int)MeasurementTypes.None)
                {
                    excelView.setCellValue(row, col, ""); col++;
                    excelView.setCellValue(row, col, "");
                    col++;
                }
                else
                {
                    // Looks at the default string form of quantity2. With exactly one digit after
                    // the point, for example 2.5, the value is written with up to four decimals.
                    // Longer fractions go through the same "UNITS" truncation used for the
                    // full-unit column.
                    if (quantity2.ToString().Contains("."))
                    {
                        if (quantity2.ToString().Split(Convert.ToChar("."))[1].Length == 1)
                        {
                            excelView.setCellValue(row, col, (quantity2.ToString("0.####"))); col++; 
                            excelView.setCellValue(row, col, small);
                            col++;
                        }
                        else
                        {
                            smaletRowValue = "";

                            convertedScalableSmall = quantity2.ToString("0.####");

                            if (SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                            {
                                if (convertedScalableSmall.Contains("."))
                                    smaletRowValue = convertedScalableSmall.Substring(0, convertedScalableSmall.IndexOf("."));
                                else
                                    smaletRowValue = convertedScalableSmall;
                            }
                            else
                            {
                                smaletRowValue = convertedScalableSmall;
                            }


                            excelView.setCellValue(row, col, smaletRowValue); col++;
                            excelView.setCellValue(row, col, (small));
                            col++;
                        }

                    }
                    else
                    {
                        excelView.setCellValue(row, col, quantity2.ToString("0.####")); col++;
                        excelView.setCellValue(row, col, (small));
                        col++;
                    }
                }
                
                // Latest cost price from the preloaded lookup. It is used as the "Last Cost Price"
                // column and as the cost basis for the gross profit calculations.
                decimal cost = StockReportLookups.GetLastPrice(lastPricesByProduct, product.ProductID);
                decimal taxPercent = await getTaxPercent(product.ProductTypeID);

                // Today's rate for the product, read from mUnit at index day − 1. When the product
                // has no rate entry, FirstOrDefault gives 0, which later prints as "Not
                // Specified".
                decimal sellingPrice =
                    ratevalues.mRateVals == null
                        ? 0.0M
                        : (from t in ratevalues.mRateVals
                           where t.mProductID == product.ProductID
                           select t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                // Converts the tax-inclusive rate to an excluding-tax price using the product
                // type's tax percentage.
                sellingPrice = removeTax(sellingPrice, taxPercent);

                decimal sellingPriceSmallProd = 0.0M;
                decimal costvalue = 0.0M;
                decimal sellingPrice2 = 0.0M;
                
                // For a small-units product: costvalue is its stock valued at average cost, and
                // sellingPrice2 scales the main product's last cost down to one small unit. For
                // example, cost 30 for a 750 size and a small size of 25 gives 25 / 750 × 30 = 1.
                if (smallProd != null)
                {
                    costvalue = getValue(smallProd, DBUtils.SQLObjectGetId(dr[1]), balancesByProductAndArea);
                    decimal tempSalesQuant = smallProd.SalesQuantity > 0 ? smallProd.SalesQuantity : 0M;
                    if (product.IsBulkProduct)
                    {
                        if (product.MeasurementTypeID == (int)MeasurementTypes.Millilitres)
                        {
                            sellingPrice2 = ((tempSalesQuant) / 1000) * cost;
                        }
                        else if (product.MeasurementTypeID == (int)MeasurementTypes.Grams)
                        {
                            sellingPrice2 = ((tempSalesQuant) / 1000000) * cost;
                        }
                    }
                    else
                    {
                        if (product.SalesQuantity > 0)
                        {
                            sellingPrice2 = (tempSalesQuant / product.SalesQuantity) * cost;
                        }                        
                    }

                    // Tax is looked up again for the small product's own type, because it can
                    // differ from the main product's.
                    taxPercent = await getTaxPercent(smallProd.ProductTypeID);
                    sellingPriceSmallProd = ratevalues.mRateVals == null
                           ? 0.0M
                           : (from t in ratevalues.mRateVals
                              where t.mProductID == smallProd.ProductID
                              select t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                    sellingPriceSmallProd = removeTax(sellingPriceSmallProd, taxPercent);
                }

                // Cost prices are fetched one product at a time for this storage area and indexed
                // by ProductID. This assumes the returned dictionary contains that key.
                var costprice = BelraBex.GoodsOnHand.GetCostPricesForProducts(new List<int> { product.ProductID }, DBUtils.SQLObjectGetId(dr[1]))[product.ProductID];

                excelView.setCellValue(row, col, costprice.TotalCostPrice.ToString("0.00")); col++;
                excelView.setCellValue(row, col, costprice.AverageCostPrice.ToString("0.00")); col++;
                excelView.setCellValue(row, col, cost.ToString("0.00")); col++;

                // When a small-units product exists, the selling price and total selling value
                // come from the small product's price times the small-unit count. Otherwise they
                // use the main price times the full-unit quantity.
                if (smallProd != null)
                {
                    excelView.setCellValue(row, col, sellingPriceSmallProd > 0 ? sellingPriceSmallProd.ToString("0.00") : "Not Specified"); col++;
                    excelView.setCellValue(row, col, sellingPriceSmallProd > 0 ? (quantity2 * sellingPriceSmallProd).ToString("0.00") : "Not Specified"); col++;
                }
                else
                {
                    excelView.setCellValue(row, col, sellingPrice > 0 ? sellingPrice.ToString("0.00") : "Not Specified"); col++;
                    excelView.setCellValue(row, col, sellingPrice > 0 ? (quantity * sellingPrice).ToString("0.00") : "Not Specified"); col++;
                }
            
                GarletorCache.CalculationType costValueInfo = new GarletorCache.CalculationType();
                GarletorCache.CalculationType sellValueInfo = new GarletorCache.CalculationType();
				
				// Small-unit gross profit is calculated only when the small product has a price.
				// Otherwise its amount and percentage are set to 0.
				if (sellingPriceSmallProd > 0)
                {
                    sellValueInfo = GarletorCache.CalculateAmountsFromPriceIncl(sellingPriceSmallProd, sellingPrice2, 0.0M, false);
                }
                else
                {
                    sellValueInfo.mGpAmount = 0.0m;
                    sellValueInfo.mGpPercentage = 0.0m;
                }

                // The small-unit gross profit is added to the total here, and the main-unit gross
                // profit is added again after the row's cells are written.
                grossprofitvalue = grossprofitvalue + sellValueInfo.mGpAmount;

                excelView.setCellValue(row, col, sellValueInfo.mGpAmount); col++;

                // Main-unit gross profit compares the excluding-tax selling price with the last
                // cost price. It is zeroed when no price is set.
                if (sellingPrice > 0)
                {
                    costValueInfo = GarletorCache.CalculateAmountsFromPriceIncl(sellingPrice, cost, 0.0M, false);
                }
                else
                {
                    costValueInfo.mGpAmount = 0.0m;
                    costValueInfo.mGpPercentage = 0.0m;
                }
                excelView.setCellValue(row, col, costValueInfo.mGpAmount); col++;
                excelView.setCellValue(row, col, sellValueInfo.mGpPercentage.ToString("0.00") + "%"); col++;
                excelView.setCellValue(row, col, costValueInfo.mGpPercentage.ToString("0.00") + "%");

                // Running totals for the footer. Cost adds the stock cost plus the small product's
                // valued stock, and selling value adds both the full-unit and small-unit amounts.
                costValueAmount += costprice.TotalCostPrice + costvalue;
                sellValueAmoun += (quantity * sellingPrice) + (quantity2 * sellingPriceSmallProd);
                grossprofitvalue += costValueInfo.mGpAmount;

                // No further col increment is needed after the last cell, because col is reset at
                // the top of the next iteration.
                row++;
            }
            

            // Leaves one blank row after the data, then writes the bold totals row by column
            // letter.
            row++;
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellValue(row, "F", "Total Cost Value :");
            excelView.setCellValue(row, "G", costValueAmount);
            excelView.setCellValue(row, "J", "Total Selling Value : ");
            excelView.setCellValue(row, "K", sellValueAmoun);
            excelView.setCellValue(row, "L", "Total Gross Profit (Excl.) : ");
            excelView.setCellValue(row, "M", grossprofitvalue);

            // The current date is passed as both the start and the end of the report period.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, ReportName, PageInfo, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Blocks on the asynchronous load through .Result and replaces the caller's model by ref.
        /// It returns the loaded model's Saved flag.
        /// </summary>
        private bool loadMonthRates(ref SdhMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
			pMonthRates = BelraBex.SdhMonthRates.Load(pRateNameID, pMonth, pYear).Result;
            return pMonthRates.Saved;
        }

        // Loads all (ProductID, StorageAreaID) pairs linked to active products in a single query.
        // Prevents stock lines for deactivated products from appearing in the report.
        private async System.Threading.Tasks.Task<HashSet<(int ProductID, int StorageAreaID)>> loadActiveProductAreas()
        {
            // Only pairs of active products with a non-null storage area are collected, so
            // GetInt32 on column 1 never reads a NULL.
            var result = new HashSet<(int ProductID, int StorageAreaID)>();

            string sql =
                "SELECT DISTINCT goods.ProductID, goods.StorageAreaID " +
                "FROM GarletorProducts AS prod WITH (NOLOCK) " +
                "INNER JOIN GarletorGoodsOnHand AS goods WITH (NOLOCK) ON prod.ProductID=goods.ProductID " +
                "WHERE goods.StorageAreaID IS NOT NULL AND prod.IsActive=" + DatabaseHandler.SQLBoolean(true);

            // Any failure is logged under the active venue and rethrown wrapped, which aborts the
            // whole report rather than returning a partial set.
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader reader = await DB.ExecuteReader(true))
                    {
                        while (await reader.ReadAsync())
                        {
                            result.Add((reader.GetInt32(0), reader.GetInt32(1)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not load active products per storage area", ex);
                throw new Exception("Could not load active products per storage area", ex);
            }

            return result;
        }

        /// <summary>
        /// returns the tax percentage for the passed product type
        /// </summary>
        /// <param name="pProductTypeID"></param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<decimal> getTaxPercent(int pProductTypeID)
        {
            decimal result;
            // Returns the cached value when present; otherwise it queries once and stores the
            // result, including 0 when no tax row exists.
            if (mTaxPercentCache.TryGetValue(pProductTypeID, out result)) return result;
            decimal loaded = await loadTaxPercent(pProductTypeID);
            mTaxPercentCache[pProductTypeID] = loaded;
            return loaded;
        }

        private async System.Threading.Tasks.Task<decimal> loadTaxPercent(int pProductTypeID)
        {
            var strsql = "SELECT Percentage FROM GarletorTaxes sdt WITH (NOLOCK) " +
                         "INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID " +
                         "WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" +
                         DatabaseHandler.SQLBoolean(false);

            var ParamValues = new List<DBParam>
            {
                new DBParam {Name = "@ProductTypeID", DBType = DbType.Int32, Value = pProductTypeID}
            };

            var ds = await HelperClass.GetDataSetWithParameters(strsql, ParamValues);

            // Defaults to 0 when no rows match. When several rows match, the loop keeps the last
            // one, and an empty value is treated as 0.
            decimal taxPercent = 0.0m;

            foreach (DataRow dr in HelperClass.GetDataSetTable(ds).Rows)
            {
                taxPercent = (dr[0].ToString().Length > 0) ? (decimal.Parse(dr[0].ToString())) : (0.0M);
            }

            return taxPercent;
        }

        /// <summary>
        /// Returns the amount excluding tax
        /// </summary>
        /// <param name="pAmmount"></param>
        /// <param name="pTaxPercentage"></param>
        /// <returns></returns>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            // Divides the inclusive amount by 1 plus the rate. For example, 115 at 15% gives 115 /
            // 1.15 = 100, and a 0% rate returns the amount unchanged.
            return pAmmount / (1.0M + (pTaxPercentage / 100.0M));

        }

        #region Stock

        /// <summary>
        /// Values a product's stock in one storage area: its preloaded balance is converted to
        /// units and multiplied by the average cost price for that area.
        /// </summary>
        private decimal getValue(SdhProductModel pProduct, int pStorageAreaID,
            Dictionary<(int ProductID, int StorageAreaID), decimal> pBalancesByProductAndArea)
        {
            decimal quantity = 0;

            decimal onhand = StockReportLookups.GetBalance(pBalancesByProductAndArea, pProduct.ProductID, pStorageAreaID);

            MeasurementTypes measurementType = SdhProduct.GetProductMeasurementType(pProduct.ProductID);
            // Any measurement type other than millilitres or grams, including None, uses the raw
            // balance as the unit count.
            if (measurementType == MeasurementTypes.None ||
                (measurementType != MeasurementTypes.Millilitres && measurementType != MeasurementTypes.Grams))
            {
                quantity = onhand;
            }
            else
            {
                // Non-bulk millilitre and gram products divide the balance by their sales size.
                // Bulk ones divide by 1000 or 1,000,000 depending on the measurement type ID.
                if (!SdhProduct.GetProduct(pProduct.ProductID).IsBulkProduct)
                {
                    quantity = onhand / SdhProduct.GetProduct(pProduct.ProductID).SalesQuantity;
                }
                else
                {
                    if (SdhProduct.GetProduct(pProduct.ProductID).MeasurementTypeID == 1)
                        quantity = onhand / 1000;//its ml
                    else
                        quantity = onhand / 1000000; //its g
                }
            }

            ProductCostPrices costPricesForProductFromStock = GoodsOnHand.GetCostPricesForProducts(new List<int> { pProduct.ProductID }, pStorageAreaID)[pProduct.ProductID];

            // For example, an average cost of 20 with 3 units gives a value of 60.
            return costPricesForProductFromStock.AverageCostPrice * quantity;
        }
        #endregion
    }
}
