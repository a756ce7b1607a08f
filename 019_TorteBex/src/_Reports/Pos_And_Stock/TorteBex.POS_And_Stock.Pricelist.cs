/*
 * Builds one of two spreadsheet reports and converts it into a ReportModel. The first is a price
 * list of the products in a rate, showing cost, selling prices and gross profit. The second is a
 * stock-on-hand sheet with one row per product that has a balance. Both read today's price from
 * the month rates loaded for the rate, strip tax using a percentage looked up by product type, and
 * use SdlCache.CalculateAmountsFromPriceIncl for GP amounts and percentages. The instance holds
 * the workbook, a row and column cursor, and lazily filled caches of last prices, balances and tax
 * percentages, so one instance reuses lookups across all products it processes.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    /// <summary> Pricelist report </summary>
    public class Pricelist
    {
        /// <summary>
        /// Workbook wrapper, replaced by a new one on every PricelistReport call. GetBytes reads
        /// from it, so it stays null until a report has been built.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// The row and column cursor is used only by the stock-on-hand branch; the price list
        /// branch tracks its position in the locals headerRow and colHeader instead.
        /// </summary>
        private int row;
        private int col;

        /// <summary>
        /// Last price per product ID, loaded in one query on the first getProductLastPrice call and
        /// then kept for the life of this instance.
        /// </summary>
        private Dictionary<int, decimal> mLastPrices;
        /// <summary>
        /// Balance per product ID across all storage areas, filled once by
        /// getBalanceInAllStorageAreas and then reused for every later product.
        /// </summary>
        private Dictionary<int, decimal> mBalancesByProduct;
        /// <summary> Builds the price list or the stock on hand report for a rate </summary> 
        public async Task<ReportModel> PricelistReport(int pRateID, bool pStockOnHandOnly, int pActiveUserID, bool pPrintHeader = false, bool pRecalculate = false)
        {
            // Both are assigned once per output row; profit feeds the GP columns in both branches,
            // and discount is used only in the stock branch.
            BelraBex.SdlCache.CalculationType profit;
            BelraBex.SdlCache.CalculationType discount;

            var reportName = string.Empty;
            var items = new List<string>();

            // The venue default read here is overwritten on the next line, so every lookup below
            // uses pRateID.
            var rateNameID = BelraBex.SdlCache.ActiveVenue.DefaultRateNameID;
            rateNameID = pRateID;
            // Null when no rate name has this ID; the stock branch checks for null before it reads
            // ProductIDs.
            var rateName = BelraBex.SdlCache.RateNames.FirstOrDefault(R => R.RateNameID == rateNameID);
            // Resetting the cursor lets a reused instance start its next sheet at the top-left
            // cell.
            this.row = 1;
            this.col = 1;

            if (!pStockOnHandOnly)
            {
                reportName = "Pricelist for all products";
                items.Add("Rate Selected: " + BelraBex.SdhRateName.GetRateDescription(pRateID));
                items.Add("This report displays a list of all products in a selected rate with the Cost Price, Selling Price, GP% and GP Amount");

                // Each run starts a fresh workbook, so nothing from an earlier report carries
                // over.
                this.excelView = new ClosedXML("Pricelist for all products");
                var rates = new SdhMonthRatesModel();
                // Loads the rates for the current month and year; the daily price is picked later
                // by day of month.
                this.loadMonthRates(ref rates, pRateID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);

                var headerRow = 1;
                var colHeader = 1;
                // Worked example: if setHeader returns 3, the description goes in row 2, headerRow
                // ends at 5 after the increments here and below, and the column headers sit in row
                // 5. Without a printed header they sit in row 2.
                if (pPrintHeader)
                {
                    headerRow = this.excelView.setHeader("Price List");
                    --headerRow;
                    colHeader = 1;
                    this.excelView.setCellValue(headerRow++, colHeader, $"Rate Selected: {SdhRateName.GetRateDescription(pRateID)}\nThis report displays a list of all products in a selected rate with the Cost Price, Selling Price, GP% and GP Amount");
                    ++headerRow;
                }
                ++headerRow;
                // Registers this row as the sheet's column-header range before its cells are
                // filled in.
                this.excelView.addRowToColumnHeadersRange(headerRow);
                this.excelView.setRowFontBold(headerRow);
                this.excelView.setColWidth(colHeader, 20);
                this.excelView.setColAlignment(colHeader, XLDrawingHorizontalAlignment.Left);
                this.excelView.setCellValue(headerRow,colHeader, "Name");
                ++colHeader;
                this.excelView.setColWidth(colHeader, 20);
                this.excelView.setColAlignment(colHeader, XLDrawingHorizontalAlignment.Left);
                this.excelView.setCellValue(headerRow,colHeader, "Description");
                ++colHeader;
                this.excelView.setColWidth(colHeader, 20);
                this.excelView.setColAlignment(colHeader, XLDrawingHorizontalAlignment.Right);
                this.excelView.setCellValue(headerRow,colHeader, "Last Cost Price (Excl.)");
                // The currency format is set on the whole column, so the data rows written below
                // inherit it.
                this.excelView.setColFormat(colHeader, this.excelView.getCurrencyFormat());
                ++colHeader;
                this.excelView.setColWidth(colHeader, 20);
                this.excelView.setColAlignment(colHeader, XLDrawingHorizontalAlignment.Right);
                this.excelView.setCellValue(headerRow, colHeader, "Selling Price (Excl.)");
                this.excelView.setColFormat(colHeader, this.excelView.getCurrencyFormat());
                ++colHeader;
                this.excelView.setColWidth(colHeader, 20);
                this.excelView.setColAlignment(colHeader, XLDrawingHorizontalAlignment.Right);
                this.excelView.setCellValue(headerRow, colHeader, "Selling Price (Incl.)");
                this.excelView.setColFormat(colHeader, this.excelView.getCurrencyFormat());
                ++colHeader;
                this.excelView.setColWidth(colHeader, 20);
                this.excelView.setColFontSize(colHeader, 8);
                this.excelView.setColAlignment(colHeader, XLDrawingHorizontalAlignment.Right);
                this.excelView.setCellValue(headerRow, colHeader, "Gross Profit (Excl.)");
                this.excelView.setColFormat(colHeader, this.excelView.getCurrencyFormat());
                ++colHeader;
                this.excelView.setColWidth(colHeader, 20);
                this.excelView.setColFontSize(colHeader, 8);
                this.excelView.setColAlignment(colHeader, XLDrawingHorizontalAlignment.Right);
                this.excelView.setCellValue(headerRow, colHeader, "Gross Profit % (Excl.)");
                this.excelView.setColFormat(colHeader, "0.00%");
                ++colHeader;
                // Data rows start directly under the column headers.
                ++headerRow;

                // With no rate values, the sheet keeps only its headers and no product rows are
                // written.
                if (rates.mRateVals != null)
                {
                    var recipes = new List<RecipeStruct>();
                    // With recalculation, UpdateRecipesCostPrices refreshes the costs and returns
                    // the recipes in Item2; otherwise all recipes are loaded as of today.
                    if (pRecalculate)
                    {
                        var result = await BelraBex.Recipes.UpdateRecipesCostPrices(pActiveUserID);
                        recipes = result.Item2;
                    }
                    else
                        recipes = await BelraBex.Recipes.LoadAll(true, Methods.GetCurrentDate());

                    // Sorting by name makes the rows appear alphabetically.
                    var products = SdlCache.Products.OrderBy(p => p.Name).ToList();
                    foreach (var product in products)
                    {
                        colHeader = 1;
                        // A product gets a row only if it has a value in the rate, is active, is
                        // not NeverSold, has ProductTypeID other than 1, counts as
                        // non-accommodation, is either not a small product or is one with a
                        // master, and has ProductID other than 2.
                        if (rates.mRateVals.Any(R => R.mProductID == product.ProductID) && product.IsActive && !product.NeverSold && product.ProductTypeID != 1 && BelraBex.SdhProduct.IsNonAccommodation(product.ProductID) && (!product.IsSmallProduct || product.MasterProductID > 0) && product.ProductID != 2)
                        {

                            // A recipe's cost is the sum of CostPrice over every loaded recipe
                            // whose RecipeID equals the product ID, so it stays 0 when none match.
                            // Other products take their cost from getLastCostPrice.
                            var avgCostPriceExcl = 0.0m;
                            if (product.IsRecipe)
                            {
                                if (!BelraBex.SdlCache.ListIsNullOrEmpty(recipes))
                                {
                                    for (var i = 0; i < recipes.Count; ++i)
                                    {
                                        var recipe = recipes[i];
                                        if (recipe.RecipeID == product.ProductID)
                                            avgCostPriceExcl = avgCostPriceExcl + recipe.CostPrice;
                                    }
                                }
                            }
                            else
                                avgCostPriceExcl = await this.getLastCostPrice(product);
                            // The percentage is cached per product type, so only the first product
                            // of each type causes a query.
                            var taxPercent = await this.getTaxPercent(product.ProductTypeID);

                            // mUnit is indexed by day of month minus one, so on the 1st it reads
                            // index 0. The stored price includes tax; for example, 115 at 15%
                            // becomes 100 after removeTax.
                            var sellingPriceExcl = rates.mRateVals.Where(t => t.mProductID == product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                            sellingPriceExcl = this.removeTax(sellingPriceExcl, taxPercent);
                            // The inclusive price is the stored rate value, used unchanged.
                            var sellingPriceIncl = rates.mRateVals.Where(t => t.mProductID == product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                            var taxablePrice = sellingPriceIncl;
                            var costPrice = avgCostPriceExcl;

                            // This repeat lookup is answered from mTaxPercentCache.
                            taxPercent = await this.getTaxPercent(product.ProductTypeID);
                            // GP is derived from the tax-inclusive price, the cost and the tax
                            // percentage; IsTaxable is passed through for the calculation to use.
                            profit = BelraBex.SdlCache.CalculateAmountsFromPriceIncl(taxablePrice, costPrice, taxPercent, product.IsTaxable);

                            this.excelView.setCellValue(headerRow, colHeader, product.Name);
                            ++colHeader;
                            this.excelView.setCellValue(headerRow, colHeader, product.Description);
                            ++colHeader;
                            // A negative cost shows as "Not Specified", while zero is written as
                            // 0. The value is written as text rather than as a number.
                            this.excelView.setCellValue(headerRow, colHeader, avgCostPriceExcl >= 0 ? avgCostPriceExcl.ToString() : "Not Specified");
                            ++colHeader;
                            // Only the exclusive price is forced to two decimals; the other price
                            // columns use the decimal's default string.
                            this.excelView.setCellValue(headerRow, colHeader, sellingPriceExcl >= 0 ? sellingPriceExcl.ToString("0.00") : "Not Specified");
                            ++colHeader;
                            this.excelView.setCellValue(headerRow, colHeader, sellingPriceIncl >= 0 ? sellingPriceIncl.ToString() : "Not Specified");
                            ++colHeader;
                            this.excelView.setCellValue(headerRow, colHeader, profit.mGpAmount);
                            ++colHeader;
                            // For example, a GP percentage of 35 becomes 0.35, which the column's
                            // percentage format displays as 35.00%.
                            this.excelView.setCellValue(headerRow, colHeader, profit.mGpPercentage / 100);
                            ++colHeader;
                            // The row only advances for products that passed the filter, so
                            // skipped products leave no gaps.
                            ++headerRow;
                        }
                    }
                }


            }
            else
            {
                // The stock branch writes 17 header columns. Each data row below writes its cells
                // with col++ in exactly the same order, so headers and writes must be kept in
                // step.
                reportName = "Stock On Hand Per Products";
                items.Add("Rate Selected: " + BelraBex.SdhRateName.GetRateDescription(pRateID));

                this.excelView = new ClosedXML("Stock On Hand Per Products");

                // first makes sure the "Bulk Products" heading is written once. This relies on the
                // ORDER BY putting non-bulk rows before bulk ones.
                var first = true;
                var totalCost = 0.0m;
                var totalSelling = 0.0m;
                var totalGp = 0.0m;
                // Column headers go on row 1, with the widths, fonts and formats applied to whole
                // columns.
                this.excelView.setRowFontBold(this.row);
                this.excelView.setColWidth(this.col, 20);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Left);
                this.excelView.setCellValue(this.row, this.col, "Product");
                
                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 20);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Left);
                this.excelView.setCellValue(this.row, this.col, "Product Description");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 18);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Left);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Selling Price (Including)");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 14);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Left);
                this.excelView.setCellValue(this.row, this.col, "Units Available");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 20);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setCellValue(this.row, this.col, "Smaller Units Available");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 20);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Left);
                this.excelView.setCellValue(this.row, this.col, "Portions Available");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 25);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Total Cost Value (Excl.)");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 20);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Average Cost Price (Excl.)");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 16);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Last Cost Price (Excl.)");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 28);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Total Selling Value (Excl.) / Smaller Unit");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 23);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Selling Price (Excl.) / Smaller Unit");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 25);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Total Selling Value (Excl.)");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 20);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Selling Price (Excl.)");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 25);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Gross Profit (Excl.) / Smaller Unit");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 25);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                this.excelView.setCellValue(this.row, this.col, "Gross Profit (Excl.)");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 25);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setCellValue(this.row, this.col, "Gross Profit % / Smaller Unit");

                this.col = this.col + 1;
                this.excelView.setColWidth(this.col, 25);
                this.excelView.setColFontSize(this.col, 8);
                this.excelView.setColAlignment(this.col, XLDrawingHorizontalAlignment.Right);
                this.excelView.setCellValue(this.row, this.col, "Gross Profit % (Excl.)");

                // The row is advanced twice, leaving row 2 blank; the "Non-Bulk Products" label
                // lands on row 3 and data starts on row 4.
                this.row = this.row + 1;

                this.row = this.row + 1;
                this.excelView.setRowFontBold(this.row);

                this.excelView.setColFontSize(1, 8);
                this.excelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
                // The post-increment writes the label and then moves to the first data row.
                this.excelView.setCellValue(this.row++, 1, "Non-Bulk Products");
                var rates = new SdhMonthRatesModel();

                // Lists each product that has a nonzero BalanceAvail row in SdlGoodsOnHand,
                // together with its name and bulk flag. ProductID comes first because dr[0] is
                // read as the ID later.
                var sql = "SELECT DISTINCT SdlGoodsOnHand.ProductID,SdlProducts.Name,SdlProducts.IsBulkProduct FROM SdlGoodsOnHand WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdlGoodsOnHand.ProductID = SdlProducts.ProductID WHERE BalanceAvail <> 0";
                var dbParams = new List<Infrastructure.Common.Structs.DBParam>();
                // When the rate lists product IDs, extra statements are put in front that load
                // those IDs from an XML parameter into a table variable. An AND clause is then
                // appended to the existing WHERE so that only those products are kept.
                if (rateName != null && rateName.ProductIDs.Count > 0)
                {
                    sql = @"SET NOCOUNT ON; " +
                          "DECLARE @ProductIDsXml XML = CAST(@ProductIDs AS XML); " +
                          "DECLARE @RateProducts TABLE (ProductID INT PRIMARY KEY); " +
                          "INSERT INTO @RateProducts (ProductID) " +
                          "SELECT DISTINCT ids.id.value('(./text())[1]', 'INT') " +
                          "FROM @ProductIDsXml.nodes('/i') AS ids(id); " +
                           sql +
                          " AND SdlProducts.ProductID IN (SELECT ProductID FROM @RateProducts)";

                    // For example, IDs 5 and 9 become "<i>5</i><i>9</i>", which nodes('/i') splits
                    // back into rows 5 and 9.
                    dbParams.Add(new DBParam
                    {
                        Name = "@ProductIDs",
                        DBType = DbType.String,
                        Value = "<i>" + string.Join("</i><i>", rateName.ProductIDs) + "</i>"
                    });
                }
                
                // The ORDER BY is appended after the optional filter. Sorting IsBulkProduct
                // ascending puts non-bulk products first, which the first flag depends on.
                sql += " ORDER BY SdlProducts.IsBulkProduct,SdlProducts.Name";
                DataSet dsProducts = await HelperClass.GetDataSetWithParameters(sql, dbParams);
                DataTable dtProducts = HelperClass.GetDataSetTable(dsProducts);
                // Rates are only loaded when there are rows; with no rows the loop below does not
                // run.
                if (dtProducts.Rows.Count > 0)
                {
                    this.loadMonthRates(ref rates, rateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);
                }

                foreach (DataRow dr in dtProducts.Rows)
                {
                    this.col = 1;
                    var unit = "";
                    var roundValue = "";
                    SdhProductModel smallProd = null;
                    // dr[0] is the ProductID column from the query.
                    var product = BelraBex.SdhProduct.GetProduct(BelraBex.DBUtils.SQLObjectGetId(dr[0]));
                    // orgval keeps the raw balance for the cost calculations, while units is
                    // rescaled for display.
                    var orgval = await this.getBalanceInAllStorageAreas(product.ProductID);
                    var units = orgval;
                    var sellPriceExcl = 0.0m;
                    // The bulk heading is written before the zero-balance check, so it appears
                    // even if the first bulk product is then skipped.
                    if (first == true && product.IsBulkProduct == true)
                    {
                        first = false;
                        this.row = this.row + 1;
                        this.row = this.row + 1;
                        this.excelView.setRowFontBold(this.row);
                        this.excelView.setCellValue(this.row, this.col, "Bulk Products");
                        this.row = this.row + 1;
                    }
                    // A product whose summed balance is zero gets no row.
                    if (units == 0)
                        continue;
                    // This converts the balance into sales units; for example, 3000 with
                    // SalesQuantity 750 gives 4.
                    if (product.MeasurementTypeID > 0 && product.SalesQuantity > 0)
                        units = units / product.SalesQuantity;
                    // sellPriceExcl holds a quantity of smaller units here, not a price. For
                    // example, 4 units × 750 / small SalesQuantity 25 gives 120. Without a
                    // smaller-units product, it equals units.
                    if (product.SmallUnitsProductID > 0)
                    {
                        smallProd = BelraBex.SdhProduct.GetProduct(product.SmallUnitsProductID);
                        if (product.SalesQuantity > 0)
                            sellPriceExcl = (units * product.SalesQuantity) / smallProd.SalesQuantity;
                        else
                            sellPriceExcl = units / smallProd.SalesQuantity;
                    }
                    else
                        sellPriceExcl = units;
                    // Bulk quantities are divided again: by 1000 for Kg and by 1,000,000 for
                    // Litres.
                    if (product.IsBulkProduct)
                    {
                        if (product.MeasurementTypeID == (int)MeasurementTypes.Kg)
                            units = units / 1000;
                        else if (product.MeasurementTypeID == (int)MeasurementTypes.Litres)
                            units = units / 1000000;
                    }

                    this.excelView.setCellValue(this.row, this.col++, product.Name);
                    this.excelView.setCellValue(this.row, this.col++, product.Description);

                    var sellPriceIncl = rates.mRateVals.Where(t => t.mProductID == product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                    // A price of zero or below shows as "Not Specified".
                    this.excelView.setCellValue(this.row, this.col++, sellPriceIncl > 0 ? sellPriceIncl.ToString("0.00") : "Not Specified");

                    var cost = 0.0m;

                    // units, cost and smallProd are passed by reference, so the cells written
                    // after this call use whatever values doStockProductFractionUnits leaves in
                    // them.
                    BelraBex.SdhProduct.doStockProductFractionUnits(product, ref units, ref cost, ref smallProd);

                    unit = "";
                    // When the measurement string is "UNITS" (ignoring case and surrounding
                    // spaces), the fraction is cut off rather than rounded: 12.75 is shown as
                    // "12". Other measurements keep two decimals.
                    roundValue = units.ToString("0.00");

                    if (BelraBex.SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                    {
                        if (roundValue.Contains("."))
                        {
                            unit = roundValue.Substring(0, roundValue.IndexOf("."));
                        }
                        else
                        {
                            unit = roundValue;
                        }
                    }
                    else
                    {
                        unit = roundValue;
                    }
                    this.excelView.setCellValue(this.row, this.col++, unit + " x " + BelraBex.SdhProduct.GetProductMeasurementString(product));
                    this.excelView.setCellValue(this.row, this.col++, cost.ToString("0.00") + (smallProd != null ? " x " + BelraBex.SdhProduct.GetProductMeasurementString(smallProd) : ""));
                    // The suffix is the measurement type when there is no smaller product, and " x
                    // " plus the smaller product's name when there is one.
                    var measureString = smallProd == null ? " " + BelraBex.SdhProduct.GetProductMeasurementType(product.ProductID).ToString() : " x " + smallProd.Name;
                    if (product.MeasurementTypeID == (int)MeasurementTypes.Kg && product.SmallUnitsProductID < 0)
                    {
                        if (product.IsBulkProduct)
                        {
                            this.excelView.setCellValue(this.row, this.col++, (sellPriceExcl / 1000) + " x 1 litre");
                        }
                        else
                        {
                            this.excelView.setCellValue(this.row, this.col++, sellPriceExcl + " x " + (product.SalesQuantity < 1000 ? product.SalesQuantity + " ml" : product.SalesQuantity / 1000 + " litre"));
                        }
                    }
                    else if (product.MeasurementTypeID == (int)MeasurementTypes.Litres && product.SmallUnitsProductID < 0)
                    {
                        // For non-bulk products, SalesQuantity 1,500,000 shows as "1.5 kg", 2500
                        // as "2.5 g" and 500 as "500 mg".
                        if (product.IsBulkProduct)
                        {
                            this.excelView.setCellValue(this.row, this.col++, (sellPriceExcl / 1000000) + " x 1 kg");
                        }
                        else
                        {
                            this.excelView.setCellValue(this.row, this.col++, sellPriceExcl + " x " + (product.SalesQuantity >= 1000000 ? product.SalesQuantity / 1000000 + " kg" : (product.SalesQuantity > 999 ? product.SalesQuantity / 1000 + " g" : product.SalesQuantity + " mg")));
                        }
                    }
                    else if (!sellPriceExcl.ToString().Contains("."))
                    {
                        // Whole quantities are written as they are, followed by the measurement
                        // suffix.
                        this.excelView.setCellValue(this.row, this.col++, sellPriceExcl.ToString() + measureString);
                    }
                    else
                    {
                        // The fractional digits decide the format: 2.5 is written as "2.5".
                        // Anything with two or more digits is formatted to two decimals, so 2.333
                        // becomes "2.33", or "2" for UNITS products.
                        var val = sellPriceExcl.ToString().Split(System.Convert.ToChar("."));
                        if (val[1].Length == 1)
                        {
                            this.excelView.setCellValue(this.row, this.col++, sellPriceExcl.ToString("0.0") + measureString);
                        } else
                        {
                            unit = "";
                            roundValue = sellPriceExcl.ToString("0.00");

                            if (BelraBex.SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                            {
                                if (roundValue.Contains("."))
                                {
                                    unit = roundValue.Substring(0, roundValue.IndexOf("."));
                                }
                                else
                                {
                                    unit = roundValue;
                                }
                            }
                            else
                            {
                                unit = roundValue;
                            }

                            this.excelView.setCellValue(this.row, this.col++, unit + measureString);
                        }
                    }

                    // The cost quantity starts from the raw balance. Non-bulk Kg or Litres
                    // products divide it by SalesQuantity; bulk ones divide by 1000 or 1,000,000,
                    // so 5000 in bulk Kg gives 5. Other measurement types use the balance
                    // unchanged.
                    var unitsForCost = orgval;
                    if (product.MeasurementTypeID == (int)MeasurementTypes.Kg || product.MeasurementTypeID == (int)MeasurementTypes.Litres)
                    {
                        if (!product.IsBulkProduct)
                            unitsForCost = orgval / product.SalesQuantity;
                        else
                            unitsForCost = orgval / (product.MeasurementTypeID == (int)MeasurementTypes.Kg ? 1000 : 1000000);
                    }

                    // The average price is looked up for the raw, unscaled balance.
                    var avgCostPrice = await BelraBex.SdhProduct.GetAvgPrice(product, orgval);
                    // Despite its name, this is the total cost value, average × quantity; for
                    // example, 12.00 × 5 gives 60.00. It fills the Total Cost Value column and is
                    // added to totalCost.
                    var costPricePercentage = avgCostPrice * unitsForCost;

                    // This is served from the mLastPrices cache after the first product.
                    var lastCostPrice = await this.getProductLastPrice(product.ProductID);

                    var taxPercentage = await this.getTaxPercent(product.ProductTypeID);
                    // Same daily lookup as the price list: today's stored price for the product,
                    // with tax removed.
                    var sellingPriceExcl = rates.mRateVals.Where(t => t.mProductID == product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                    sellingPriceExcl = this.removeTax(sellingPriceExcl, taxPercentage);
                    // This remains zero in the code shown, so totalCost is the sum of the cost
                    // values alone.
                    var costTaxAmount = 0.0m;

                    decimal smallProdSelPrice = 0.0m;
                    decimal smallProdMult = 0.0m;
                    decimal smallProdSelPriceTot = 0.0m;

                    // smallProdSelPriceTot is the master's last cost scaled to one smaller unit.
                    // For bulk Kg, small SalesQuantity 250 and last cost 80 give 0.25 × 80 = 20.
                    // For non-bulk, 25 / 750 × 30 gives 1. It stays 0 when no case applies.
                    if (smallProd != null)
                    {
                        // A zero or negative SalesQuantity becomes 0, which makes every scaled
                        // cost below zero.
                        smallProdMult = smallProd.SalesQuantity > 0 ? smallProd.SalesQuantity : 0;

                        if (product.IsBulkProduct)
                        {
                            if (product.MeasurementTypeID == (int)MeasurementTypes.Kg)
                            {
                                smallProdSelPriceTot = ((smallProdMult / 1000) * lastCostPrice);
                            }
                            else if (product.MeasurementTypeID == (int)MeasurementTypes.Litres)
                            {
                                smallProdSelPriceTot = ((smallProdMult / 1000000) * lastCostPrice);
                            }
                        }
                        else
                        {
                            if (product.SalesQuantity > 0)
                            {
                                smallProdSelPriceTot = ((smallProdMult / product.SalesQuantity) * lastCostPrice);
                            }

                        }

                        // This uses the smaller product's own tax type; sellingPriceExcl was
                        // already computed with the master's rate above.
                        taxPercentage = await this.getTaxPercent(smallProd.ProductTypeID);
        
                        // If the smaller product has no value in the rate, this is 0, and the
                        // small-unit columns show "Not Specified".
                        decimal smallProdSellPrice = rates.mRateVals.Where(t => t.mProductID == smallProd.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                        smallProdSellPrice = this.removeTax(smallProdSellPrice, taxPercentage);
                        
                        smallProdSelPrice = smallProdSellPrice;

                    }
                    this.excelView.setCellValue(this.row, this.col++, costPricePercentage.ToString("0.00"));
                    this.excelView.setCellValue(this.row, this.col++, avgCostPrice.ToString("0.00"));
                    this.excelView.setCellValue(this.row, this.col++, lastCostPrice.ToString("0.00"));
                    // Total small-unit selling value is the smaller-unit quantity × the small-unit
                    // price; for example, 120 × 2.00 gives 240.00.
                    this.excelView.setCellValue(this.row, this.col++, smallProdSelPrice > 0 ? (sellPriceExcl * smallProdSelPrice).ToString("0.00") : "Not Specified");
                    this.excelView.setCellValue(this.row, this.col++, smallProdSelPrice > 0 ? smallProdSelPrice.ToString("0.00") : "Not Specified");
                    // Total selling value is the display quantity × the master's tax-exclusive
                    // price.
                    this.excelView.setCellValue(this.row, this.col++, sellingPriceExcl > 0 ? (units * sellingPriceExcl).ToString("0.00") : "Not Specified");
                    this.excelView.setCellValue(this.row, this.col++, sellingPriceExcl > 0 ? sellingPriceExcl.ToString("0.00") : "Not Specified");
                    // Small-unit GP compares the small selling price with the small-unit cost,
                    // passing zero tax and not taxable. When there is no small price, a freshly
                    // constructed CalculationType is used instead.
                    if (smallProdSelPrice > 0)
                        profit = BelraBex.SdlCache.CalculateAmountsFromPriceIncl(smallProdSelPrice, smallProdSelPriceTot, 0.0m, false);
                    else
                        profit = new BelraBex.SdlCache.CalculationType();

                    totalGp += profit.mGpAmount;

                    this.excelView.setCellValue(this.row, this.col++, profit.mGpAmount);
                    // Master GP compares the tax-exclusive selling price with the last cost price,
                    // using zero tax.
                    if (sellingPriceExcl > 0)
                        discount = BelraBex.SdlCache.CalculateAmountsFromPriceIncl(sellingPriceExcl, lastCostPrice, 0.0m, false);
                    else
                        discount = new BelraBex.SdlCache.CalculationType();
                    this.excelView.setCellValue(this.row, this.col++, discount.mGpAmount);
                    // The percentages are written as text with a "%" suffix, unlike the numeric
                    // percentage format in the price list.
                    this.excelView.setCellValue(this.row, this.col++, profit.mGpPercentage.ToString("0.00") + "%");
                    this.excelView.setCellValue(this.row, this.col++, discount.mGpPercentage.ToString("0.00") + "%");

                    // The totals are accumulated only for products that produced a row.
                    totalCost += costPricePercentage + costTaxAmount;
                    // Total selling value matches the two value columns written above: the
                    // master's value plus the small-unit value.
                    totalSelling += units * sellingPriceExcl + sellPriceExcl * smallProdSelPrice;
                    totalGp += discount.mGpAmount;

                    this.row = this.row + 1;
                }
                // Two increments leave one blank row between the last product and the totals row.
                this.row = this.row + 1;

                this.row++;
                this.excelView.setRowFontBold(this.row);
                // The totals sit in columns 5, 7 and 9. The " 0.00" format adds a space after the
                // currency symbol.
                this.excelView.setCellValue(this.row, 5, "Total Cost Value: "+BelraBex.SdlCache.ActiveVenue.CurrencySymbol + totalCost.ToString(" 0.00"));
                this.excelView.setCellValue(this.row, 7, "Total Selling Value: " + BelraBex.SdlCache.ActiveVenue.CurrencySymbol + totalSelling.ToString(" 0.00"));
                // Here the currency symbol is placed inside the format string itself rather than
                // concatenated as in the two cells before.
                this.excelView.setCellValue(this.row, 9, "Total Gross Profit (Excl.): " + totalGp.ToString(BelraBex.SdlCache.ActiveVenue.CurrencySymbol+" 0.00"));
                rates = null;
            }
            // Both the start and end dates passed to the converter are the current date.
            return ReportConverter.Converter.ConvertFromExcel(this.excelView, reportName, items, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Tax percentage per product type, kept for the life of the instance and never cleared.
        /// </summary>
        private readonly Dictionary<int, decimal> mTaxPercentCache = new Dictionary<int, decimal>();
        /// <summary>
        /// Waits synchronously on the load through Result. Callers ignore the returned Saved flag
        /// and check mRateVals instead.
        /// </summary>
        private bool loadMonthRates(ref SdhMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            pMonthRates = SdhMonthRates.Load(pRateNameID, pMonth, pYear).Result;
            return pMonthRates.Saved;
        }

        /// <summary>
        /// The first call loads every last price in one query; all later calls only look up the
        /// dictionary.
        /// </summary>
        private async Task<decimal> getProductLastPrice(int pProductID)
        {
            if (mLastPrices == null)
            {
                mLastPrices = await StockReportLookups.LoadLastPrices();
            }
            return StockReportLookups.GetLastPrice(mLastPrices, pProductID);
        }

        /// <summary>
        /// Same lazy pattern as the last prices: the balances are loaded once and reused for every
        /// product.
        /// </summary>
        private async Task<decimal> getBalanceInAllStorageAreas(int pProductID)
        {
            if (mBalancesByProduct == null)
            {
                mBalancesByProduct = await StockReportLookups.LoadBalancesByProduct();
            }
            return StockReportLookups.GetBalance(mBalancesByProduct, pProductID);
        }

        /// <summary>
        /// A small product with a master and a positive SalesQuantity is costed from the master's
        /// last price, scaled to one small unit. For a bulk Kg master at 80 and small SalesQuantity
        /// 250, this gives 80 / (1000 / 250) = 20. For a non-bulk master at 30 with SalesQuantity
        /// 750, a small product of 25 gives 30 / 30 = 1. A bulk master of another measurement type,
        /// or a non-bulk master whose SalesQuantity is 0 or below, leaves the price unscaled. Every
        /// other product uses its own last price.
        /// </summary>
        private async Task<decimal> getLastCostPrice(SdhProductModel pProduct)
        {
            var lastPriceProduct = (pProduct.IsSmallProduct && pProduct.MasterProductID > 0 && pProduct.SalesQuantity > 0 ? pProduct.MasterProductID : pProduct.ProductID);
            var lastPrice = await getProductLastPrice(lastPriceProduct);
            
            if (pProduct.IsSmallProduct && pProduct.MasterProductID > 0 && pProduct.SalesQuantity > 0)
            {
                var masterProd = SdhProduct.GetProduct(pProduct.MasterProductID);
                if (masterProd.IsBulkProduct)
                {
                    switch (masterProd.MeasurementTypeID)
                    {
                        case (int)MeasurementTypes.Kg:
                            lastPrice = lastPrice / (new decimal(1000) / pProduct.SalesQuantity);
                            break;
                        case (int)MeasurementTypes.Litres:
                            lastPrice = lastPrice / (new decimal(1000000) / pProduct.SalesQuantity);
                            break;
                    }
                }
                else if (masterProd.SalesQuantity > 0)
                {
                    lastPrice = lastPrice / (masterProd.SalesQuantity / pProduct.SalesQuantity);
                }
            }
            return lastPrice;
        }

        /// <summary>
        /// Both hits and misses end up in mTaxPercentCache, so each product type is queried at most
        /// once per instance.
        /// </summary>
        private async Task<decimal> getTaxPercent(int pProductTypeID)
        {
            if (mTaxPercentCache.TryGetValue(pProductTypeID, out decimal cachedPercent))
            {
                return cachedPercent;
            }
            var percent = await loadTaxPercent(pProductTypeID);
            mTaxPercentCache[pProductTypeID] = percent;
            return percent;
        }

        /// <summary>
        /// Reads the non-main-category tax percentages linked to the product type. If several rows
        /// come back, the last one wins; no rows or an empty value give 0.
        /// </summary>
        private async Task<decimal> loadTaxPercent(int pProductTypeID)
        {
            decimal taxPercent = new decimal();
            // The boolean literal is built into the SQL text, while the product type goes in as a
            // typed parameter.
            var sql = "SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false);
            var dbParams = new List<DBParam>();
            dbParams.Add(new DBParam { Name = "@ProductTypeID", DBType = DbType.Int32, Value = pProductTypeID });

            var taxTable = await HelperClass.GetDataSetWithParameters(sql, dbParams);
            DataTable dtTax = HelperClass.GetDataSetTable(taxTable);

            foreach (DataRow drPC in dtTax.Rows)
            {
                taxPercent = drPC[0].ToString().Length > 0 ? Decimal.Parse(drPC[0].ToString()) : 0;
            }

            return taxPercent;
        }

        /// <summary>
        /// Divides out an inclusive percentage: 115 at 15% gives 115 / 1.15 = 100, and 0% returns
        /// the amount unchanged.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            return pAmmount / (1 + (pTaxPercentage / 100));
        }

        /// <summary>
        /// Returns the workbook from the most recent PricelistReport call, so it must be called
        /// after a report has been built.
        /// </summary>
        public byte[] GetBytes()
        {
            return this.excelView.GetAsStreamBytes();
        }
    }
}
