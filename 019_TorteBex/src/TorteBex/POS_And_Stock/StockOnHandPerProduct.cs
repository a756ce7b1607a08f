/*
 * Builds the stock-on-hand spreadsheet report. It writes one row for each product with a nonzero
 * available balance, non-bulk products first and bulk products under their own heading, then a
 * totals row. StockOnHandPerProductReport writes a fixed 16-column header, queries the products
 * and preloads balances, last prices and the current month's rate table. For each product it turns
 * the raw balance into retail units, smaller units and portions, costs it with the average price,
 * and prices it with today's rate after removing tax. The instance fields hold the sheet and its
 * row and column cursor, so the header, body and footer are written in that order within one call.
 * Tax percentages come through a cache kept on the instance, and the finished sheet goes to the
 * report converter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using Enums = Infrastructure.Common.Enums;

namespace TorteBex.POS_And_Stock
{
    public class StockOnHandPerProduct
    {
        /// <summary>
        /// Sheet being built and its write cursor; each call to the report method creates a new
        /// sheet and resets both cursors to 1, and every cell write reads or advances them.
        /// </summary>
        private ClosedXML excelView;
        private int col;
        private int row;

        /// <summary>
        /// Tax percentage per product type ID, filled by getTaxPercent and not cleared, so later
        /// runs on the same instance reuse percentages loaded earlier.
        /// </summary>
        private readonly Dictionary<int, decimal> mTaxPercentCache = new Dictionary<int, decimal>();

        public async Task<ReportModel> StockOnHandPerProductReport()
        {

            // The active venue's default rate name selects which month-rate table supplies the
            // selling prices.
            var rateNameID = SdlCache.ActiveVenue.DefaultRateNameID;

            List<string> reportDescription = new List<string>();
            string reportName = "Stock On Hand Per Products";
            reportDescription.Add("This report lists all products where there is stock on hand available in any storage area for the product.");
            excelView = new ClosedXML("Stock On Hand Per Products");

            col = 1;
            row = 1;

            // Running totals over every product row written, printed in the footer.
            decimal lTotalCostValue = 0;
            decimal lTotalSellingValue = 0;
            decimal lTotalGrossProfit = 0;

            // Each header block sets width, font size, alignment and, for money columns, currency
            // format for the whole column, writes the title in row 1 and moves col right; the body
            // rows must write their cells in this same column order.
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Units Available");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            // No alignment is set for this column.
            excelView.setCellValue(row, col, "Smaller Units Available");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Portions Available");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Value (Excl.)");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost Price (Excl.)");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Last Cost Price (Excl.)");
            col++;

            excelView.setColWidth(col, 28);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Selling Value (Excl.) / Smaller Unit");
            col++;

            excelView.setColWidth(col, 23);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Selling Price (Excl.) / Smaller Unit");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Selling Value (Excl.)");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Selling Price (Excl.)");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.) / Smaller Unit");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.)");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // The percentage columns get no currency format because the body writes them as text
            // ending in %.
            excelView.setCellValue(row, col, "Gross Profit % / Smaller Unit");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Gross Profit % (Excl.)");
            // col is not advanced after the sixteenth header; the two row increments leave row 2
            // blank and start the body at row 3.
            row++;


            row++;
            excelView.setRowFontBold(row);

            excelView.setColFontSize(1, 8);
            excelView.setColAlignment(1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            // Post-increment writes the heading in row 3 and moves to row 4 for the first product.
            excelView.setCellValue(row++, 1, "Non-Bulk Products");

            var lMonthRates = new SdhMonthRatesModel();

            // Lists each product having at least one SdlGoodsOnHand row with nonzero BalanceAvail,
            // read with NOLOCK. Sorting on IsBulkProduct first puts every non-bulk product before
            // any bulk one, which the single Bulk Products heading in the loop relies on.
            var query = $@"SELECT DISTINCT SdlGoodsOnHand.ProductID,SdlProducts.Name,SdlProducts.IsBulkProduct FROM SdlGoodsOnHand WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdlGoodsOnHand.ProductID = SdlProducts.ProductID WHERE BalanceAvail <> 0" + $@" ORDER BY SdlProducts.IsBulkProduct,SdlProducts.Name";

            var dataset = await HelperClass.GetDataSet1(query, "");
            var dtProducts = HelperClass.GetDataSetTable(dataset);
            Dictionary<int, decimal> balances = null;
            Dictionary<int, decimal> lastPrices = null;

            // Rates and both lookup dictionaries load only when a product matched; with no rows
            // the loop is skipped, the dictionaries stay null, and only headers and zero totals
            // are written.
            if (dtProducts.Rows.Count > 0)
            {
                // Rates for the current month and year; each product's price is later read from
                // the slot for today's day.
                loadMonthRates(ref lMonthRates, rateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);

                balances = await StockReportLookups.LoadBalancesByProduct();
                lastPrices = await StockReportLookups.LoadLastPrices();
            }

            // Cleared at the first bulk product so the bulk heading is written once.
            bool isFirst = true;

            foreach (DataRow dr in dtProducts.Rows)
            {
                col = 1;
                string tempstr = "";
                string tempstr2 = "";
                SdhProductModel product = null;
                SdhProductModel smallProd = null;

                product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(dr[0]));

                // The balance comes from the preloaded dictionary, not from the query row.
                // altStockAvailable keeps this raw figure for costing because retailStockAvailable
                // is rescaled below.
                decimal retailStockAvailable = StockReportLookups.GetBalance(balances, product.ProductID);
                decimal altStockAvailable = retailStockAvailable;
                decimal portionsAvail = 0;

                // Two rows are skipped before the bulk heading. This runs before the zero-balance
                // check, so the heading is written even if that product is then skipped.
                if ((isFirst) && (product.IsBulkProduct))
                {
                    isFirst = false;

                    row++;
                    row++;
                    excelView.setRowFontBold(row);

                    excelView.setCellValue(row, col, "Bulk Products");
                    row++;
                }
                // A product whose looked-up balance is zero writes nothing and leaves row
                // unchanged, so no blank row appears.
                if (retailStockAvailable == 0)
                { continue; }

                // Converts the raw balance to retail units when the product has a measurement type
                // and a positive sales quantity: balance 3000 with SalesQuantity 750 gives 4.
                if ((product.MeasurementTypeID > 0) && (product.SalesQuantity > 0))
                {
                    retailStockAvailable = retailStockAvailable / product.SalesQuantity;
                }

                // With a linked smaller product, portions are counted in that product's sales
                // quantity; otherwise portions equal the retail figure.
                if (product.SmallUnitsProductID > 0)
                {
                    smallProd = SdhProduct.GetProduct(product.SmallUnitsProductID);
                    if (product.SalesQuantity > 0)
                    {
                        // Multiplying back by SalesQuantity recovers the raw balance before
                        // dividing by the smaller size: 4 x 750 / 25 = 120 portions. A zero
                        // smaller-unit sales quantity makes this division throw.
                        portionsAvail = (retailStockAvailable * product.SalesQuantity) / smallProd.SalesQuantity;
                    }
                    else
                    {
                        // Here the balance was never divided, so the raw figure is split directly
                        // into smaller units.
                        portionsAvail = (retailStockAvailable / smallProd.SalesQuantity);
                    }
                }
                else
                {
                    portionsAvail = retailStockAvailable;
                }

                // Bulk liquids and solids are scaled by 1000 and 1000000 only after portions were
                // taken, so portionsAvail keeps the unscaled figure and the portion column divides
                // it itself.
                if (product.IsBulkProduct)
                {
                    if (product.MeasurementTypeID == (int)Enums.MeasurementTypes.mteLiquids)
                    {
                        retailStockAvailable = retailStockAvailable / 1000;
                    }
                    else if (product.MeasurementTypeID == (int)Enums.MeasurementTypes.mteSolids)
                    {
                        retailStockAvailable = retailStockAvailable / 1000000;
                    }
                }

                excelView.setCellValue(row, col++, product.Name);
                excelView.setCellValue(row, col++, product.Description);

                decimal tempdec = 0;
                // The retail figure, the smaller-unit figure and the smaller product are passed by
                // reference; the values left in them fill the Units Available and Smaller Units
                // Available columns.
                SdhProduct.doStockProductFractionUnits(product, ref retailStockAvailable, ref tempdec, ref smallProd);

                tempstr = "";
                // Rounds to two decimals first; for products measured in UNITS the decimals are
                // then cut off, so 3.756 becomes 3.76 and then 3.
                tempstr2 = retailStockAvailable.ToString("0.00");
                if (SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                {
                    if (tempstr2.Contains("."))
                        tempstr = tempstr2.Substring(0, tempstr2.IndexOf("."));
                    else
                        tempstr = tempstr2;
                }
                else
                {
                    tempstr = tempstr2;
                }
                excelView.setCellValue(row, col++, tempstr + " x " + SdhProduct.GetProductMeasurementString(product));
                // The smaller-unit suffix is added only when a smaller product is set after the
                // call above.
                excelView.setCellValue(row, col++, tempdec.ToString("0.00") + (smallProd != null ? " x " + SdhProduct.GetProductMeasurementString(smallProd) : ""));

                // Suffix for the generic portion text: the measurement type name when there is no
                // smaller product, otherwise the smaller product's name.
                string str = smallProd == null ? " " + SdhProduct.GetProductMeasurementType(product.ProductID).ToString() : " x " + smallProd.Name;
                // These two branches compare MeasurementTypeID with the literals 1 and 2 and apply
                // only when SmallUnitsProductID is negative; an ID of 0 falls to the generic
                // branch.
                if ((product.MeasurementTypeID == 1) && (product.SmallUnitsProductID < 0))
                {
                    if (product.IsBulkProduct)
                    {
                        // Bulk portions are still the unscaled figure, so dividing by 1000
                        // expresses them per litre.
                        excelView.setCellValue(row, col++, (portionsAvail / 1000).ToString() + " x 1 litre");
                    }
                    else
                    {
                        // Label uses litres from 1000 up, else ml: SalesQuantity 750 shows 750 ml,
                        // 2000 shows 2 litre.
                        excelView.setCellValue(row, col++, (portionsAvail.ToString()) + " x " + (product.SalesQuantity >= 1000 ? ((product.SalesQuantity) / 1000).ToString() + " litre" : (product.SalesQuantity).ToString() + " ml"));
                    }
                }

                else if ((product.MeasurementTypeID == 2) && (product.SmallUnitsProductID < 0))
                {
                    if (product.IsBulkProduct)
                    {
                        excelView.setCellValue(row, col++, (portionsAvail / 1000000).ToString() + " x 1 kg");
                    }
                    else
                    {
                        // Label uses kg from 1000000, mg up to 999, g in between: 500 shows 500
                        // mg, 250000 shows 250 g.
                        excelView.setCellValue(row, col++, (portionsAvail.ToString()) + " x " + (product.SalesQuantity >= 1000000 ? ((product.SalesQuantity) / 1000000).ToString() + " kg" : (product.SalesQuantity <= 999 ? ((product.SalesQuantity)).ToString() + " mg" : ((product.SalesQuantity) / 1000).ToString() + " g")));
                    }
                }
                else
                {
                    // The text form decides the format: one digit after the point keeps one
                    // decimal, so 2.5 shows 2.5; more digits round to two and, for UNITS products,
                    // are cut to the whole part. The check looks for a period, so under a culture
                    // using a comma separator every value takes the last branch.
                    if (portionsAvail.ToString().Contains("."))
                    {

                        if (portionsAvail.ToString().Split(Convert.ToChar("."))[1].Length == 1)
                        {
                            excelView.setCellValue(row, col++, portionsAvail.ToString("0.0") + str);
                        }
                        else
                        {
                            tempstr = "";
                            tempstr2 = portionsAvail.ToString("0.00");

                            if (SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                            {
                                if (tempstr2.Contains("."))
                                    tempstr = tempstr2.Substring(0, tempstr2.IndexOf("."));
                                else
                                    tempstr = tempstr2;
                            }
                            else
                            {
                                tempstr = tempstr2;
                            }

                            excelView.setCellValue(row, col++, tempstr + str);
                        }
                    }
                    else
                    {
                        excelView.setCellValue(row, col++, portionsAvail.ToString() + str);
                    }
                }

                var baseHoh = altStockAvailable;

                var measureType = SdhProduct.GetProductMeasurementType(product.ProductID);

                // For liquids and solids the raw balance is divided by SalesQuantity for non-bulk
                // products and by 1000 or 1000000 for bulk ones; other measurement types are
                // costed on the raw balance.
                if (measureType == Enums.MeasurementTypes.mteLiquids || measureType == Enums.MeasurementTypes.mteSolids)
                {
                    var retailProd = SdhProduct.GetProduct(product.ProductID);

                    if (retailProd.IsBulkProduct == false)
                    {
                        // There is no SalesQuantity check here, so a zero value makes this
                        // division throw.
                        baseHoh = altStockAvailable / product.SalesQuantity;
                    }
                    else
                    {
                        int factor = (product.MeasurementTypeID == (int)Enums.MeasurementTypes.mteLiquids) ?
                                            1000 : 1000000;

                        baseHoh = altStockAvailable / factor;
                    }
                }

                // The average price is requested with the raw balance, and cost multiplies it by
                // the converted quantity: average 12.00 over 4 units gives 48.00.
                decimal avgCost = await SdhProduct.GetAvgPrice(product, altStockAvailable);

                decimal cost = avgCost * baseHoh;

                decimal lastPrice = StockReportLookups.GetLastPrice(lastPrices, product.ProductID);

                // - Costing: Use the average cost
                decimal taxPercentage = await getTaxPercent(product.ProductTypeID);

                // Today's rate for the product, read from mUnit at day of month minus one.
                // FirstOrDefault yields 0 when the product has no rate row, which the columns
                // below print as Not Specified.
                decimal tConversionPrice = lMonthRates.mRateVals.Where((t) => t.mProductID == product.ProductID).
            Select((t) => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                // Rates are treated as tax-inclusive and reduced to exclusive: 115 at 15% becomes
                // 100, and 0 stays 0.
                tConversionPrice = removeTax(tConversionPrice, taxPercentage);

                decimal tPack = 0;
                decimal sConversionPrice = 0;

                // tPack is the share of the last price that one smaller unit stands for. Non-bulk
                // with SalesQuantity 750, smaller quantity 25 and last price 90 gives 25/750 x 90
                // = 3. Bulk liquids and solids divide by 1000 or 1000000 instead; other bulk types
                // leave tPack at 0.
                if (smallProd != null)
                {
                    decimal sPack = (smallProd.SalesQuantity > 0) ? smallProd.SalesQuantity : 0;

                    if (product.IsBulkProduct)
                    {
                        switch (product.MeasurementTypeID)
                        {
                            case (int)Enums.MeasurementTypes.mteLiquids:

                                tPack = (sPack / 1000) * lastPrice;
                                break;
                            case (int)Enums.MeasurementTypes.mteSolids:
                                tPack = (sPack / 1000000) * lastPrice;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        if (product.SalesQuantity > 0)
                        {
                            tPack = (sPack / product.SalesQuantity) * lastPrice;
                        }
                    }

                    // taxPercentage is reused for the smaller product's own type, after the main
                    // rate has already been stripped.
                    taxPercentage = await getTaxPercent(smallProd.ProductTypeID);


                    sConversionPrice = lMonthRates.mRateVals.Where((t) => t.mProductID == smallProd.ProductID).
                    Select((t) => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                    sConversionPrice = removeTax(sConversionPrice, taxPercentage);
                }

                // Cells follow header order from column 6: cost, average, last price, then
                // smaller-unit and main selling values and prices.
                excelView.setCellValue(row, col++, cost.ToString("0.00"));
                excelView.setCellValue(row, col++, avgCost.ToString("0.00"));
                excelView.setCellValue(row, col++, lastPrice.ToString("0.00"));

                // Smaller-unit selling value is portions times the tax-exclusive smaller-unit
                // rate.
                excelView.setCellValue(row, col++, (sConversionPrice > 0) ? (portionsAvail * sConversionPrice).ToString("0.00") : "Not Specified");
                excelView.setCellValue(row, col++, (sConversionPrice > 0) ? sConversionPrice.ToString("0.00") : "Not Specified");

                excelView.setCellValue(row, col++, (tConversionPrice > 0) ? (retailStockAvailable * tConversionPrice).ToString("0.00") : "Not Specified");
                excelView.setCellValue(row, col++, (tConversionPrice > 0) ? tConversionPrice.ToString("0.00") : "Not Specified");

                // Gross profit for each price comes from SdlCache.CalculateAmountsFromPriceIncl
                // with the tax-exclusive rate and a cost (tPack for the smaller unit, lastPrice
                // for the main product); without a rate both fields are zero.
                SdlCache.CalculationType lpGp;
                SdlCache.CalculationType tpGp;

                if (sConversionPrice > 0)
                {
                    lpGp = SdlCache.CalculateAmountsFromPriceIncl(sConversionPrice, tPack, 0, false);
                }
                else
                {
                    lpGp.mGpAmount = 0;
                    lpGp.mGpPercentage = 0;
                }

                // The gross-profit total takes the smaller-unit amount here and the main amount
                // further down, so each product row adds both.
                lTotalGrossProfit += lpGp.mGpAmount;

                excelView.setCellValue(row, col++, lpGp.mGpAmount);

                if (tConversionPrice > 0)
                {
                    tpGp = SdlCache.CalculateAmountsFromPriceIncl(tConversionPrice, lastPrice, 0, false);
                }
                else
                {
                    tpGp.mGpAmount = 0;
                    tpGp.mGpPercentage = 0;
                }

                excelView.setCellValue(row, col++, tpGp.mGpAmount);

                // Percentages are written as text with a % sign.
                excelView.setCellValue(row, col++, lpGp.mGpPercentage.ToString("0.00") + "%");
                excelView.setCellValue(row, col++, tpGp.mGpPercentage.ToString("0.00") + "%");

                lTotalCostValue += (cost);
                // Selling total adds both selling values; a zero rate makes its product zero, so
                // Not Specified columns add nothing.
                lTotalSellingValue += ((retailStockAvailable * tConversionPrice) + (portionsAvail * sConversionPrice));
                lTotalGrossProfit += tpGp.mGpAmount;

                // Row advances only after a product row is written.
                row++;
            }

            // Two rows below the last product, the totals go into columns 5, 7 and 9 as text with
            // the venue currency symbol.
            row++;
            row++;
            excelView.setRowFontBold(row);

            excelView.setCellValue(row, 5, "Total Cost Value: " + SdlCache.ActiveVenue.CurrencySymbol + lTotalCostValue.ToString(" 0.00"));
            excelView.setCellValue(row, 7, "Total Selling Value: " + SdlCache.ActiveVenue.CurrencySymbol + lTotalSellingValue.ToString(" 0.00"));
            excelView.setCellValue(row, 9, "Total Gross Profit (Excl.): " + lTotalGrossProfit.ToString(SdlCache.ActiveVenue.CurrencySymbol + " 0.00"));
            // Converts the sheet into the report model, passing the current date as both dates.
            return Converter.ConvertFromExcel(excelView, reportName, reportDescription, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Loads the month-rate table by blocking on the Load task's Result, replaces the caller's
        /// model through ref, and returns its Saved flag. ApplicationException is rethrown
        /// unchanged.
        /// </summary>
        private bool loadMonthRates(
                                    ref SdhMonthRatesModel pMonthRates,
                                    int pRateNameID,
                                    int pMonth,
                                    int pYear)
        {
            try
            {
                pMonthRates = SdhMonthRates.Load(pRateNameID, pMonth, pYear).Result;

                return (pMonthRates.Saved);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the cached percentage for the product type or loads and stores it; a type with
        /// no tax rows caches 0, so the query runs once per type per instance.
        /// </summary>
        private async Task<decimal> getTaxPercent(int pProductTypeID)
        {
            if (mTaxPercentCache.TryGetValue(pProductTypeID, out decimal cached))
            {
                return cached;
            }

            var taxPercent = await loadTaxPercent(pProductTypeID);
            mTaxPercentCache[pProductTypeID] = taxPercent;
            return taxPercent;
        }

        private async Task<decimal> loadTaxPercent(int pProductTypeID)
        {

            decimal taxPercent = decimal.Zero;

            // Joins taxes to product-type links, keeping rows whose IsMainCategory is false; the
            // product type ID is bound as a parameter and the boolean literal comes from
            // DatabaseHandler.SQLBoolean.
            var query = "SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false);

            var paramList = new List<DBParam>();

            paramList.Add(new DBParam
            {
                Name = "@ProductTypeID",
                DBType = DbType.Int32,
                Value = pProductTypeID
            });

            var dataset = await HelperClass.GetDataSetWithParameters(query, paramList);
            var dtProducts = HelperClass.GetDataSetTable(dataset);

            // Each row overwrites the result, so the last row returned wins; an empty value gives
            // 0, and with no rows the result stays 0.
            foreach (DataRow dr in dtProducts.Rows)
            {
                taxPercent = dr[0].ToString().Length > 0 ? decimal.Parse(dr[0].ToString()) : decimal.Zero;
            }

            return taxPercent;
        }

        /// <summary>
        /// Removes an inclusive percentage as amount / (1 + percent/100): 230 at 15% gives 200, and
        /// 0% returns the amount unchanged.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            return (pAmmount / (1 + (pTaxPercentage / 100)));
        }
    }
}
