/*
 * Builds an Excel income analysis of non-accommodation sales for a date range, grouped by sales
 * category, and returns it as a ReportModel through the report converter. One query returns a row
 * per product and category, and each row also carries the period-wide discount and voided totals.
 * Those rows are matched to the cached product list and written one per line, and each category
 * block is closed by a totals row of SUM formulas. The sheet cursors live in fields, so cells are
 * written strictly top to bottom. The gross-profit term from every totals row is appended to a
 * formula string, and those strings feed the summary block at the bottom.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    // Non-accommodation categories only: ProductTypeType = nonAccom, CategoryID from SdlSalesProductTypes.
    public class IncomeAnalByCategory
    {
        /// <summary>
        /// Sheet wrapper for the report being built; a new one is created on each call to the
        /// report method.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Current write cursor. The report method and its category-break logic both advance it, so
        /// one instance should run one report at a time.
        /// </summary>
        private int row;
        private int col;

        /// <summary>
        /// Period bounds copied from the arguments so the query parameters can read them.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;


        /// <summary>
        /// Writes the header row, runs the sales query, writes one row per cached product with
        /// per-category totals, then adds the gross profit, discount, voided and net profit summary
        /// lines before converting the sheet. The start and end times are inclusive bounds in the
        /// query.
        /// </summary>
        public async Task<ReportModel> IncomeAnalByCategoryReport(DateTime pStartDate, DateTime pEndDate)
        {
            string lTitle;
            List<string> lDetail = new List<string>();
            List<string> lDetail2 = new List<string>();
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            // The title and both description lists are passed to the converter at the end;
            // lDetail2 holds the generated-for line.
            lTitle = "Income Analysis by Category";
            lDetail.Add("This report produces an analysis by product per category for a selected period.");
            lDetail.Add("Income and expenses occurred for each product is analysed and displayed.");
            lDetail.Add("The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent.");
            // Both ends are shown with day, month, year and 24-hour time, because the filter
            // compares full timestamps and not whole days.
            lDetail2.Add("Generated for " + pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));
            excelView = new ClosedXML("Income Analysis by Category");
            row = 1;
            col = 1;
            // Row 1 is the column header row; the final column layout is 1 product, 2 sales
            // quantity, 3 units, 4-5 average cost, 6-7 total cost, 8-9 average sales price, 10-11
            // total sales, 12-13 gross profit, 14 gross profit percent.
            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);
            excelView.setColWidth(col, 24);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Sales");
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            // Column 3 has no header text; data rows fill it with the fractional units text built
            // further down.
            excelView.setCellValue(row, col++, "");
            // Extra columns: Average Cost / Unit, Total Cost (All Units), Average Sales Price / Unit
            excelView.setColWidth(col, 22);
            // From column 4 on, the columns get a currency format at column level, so data cells
            // written later pick it up without being formatted one by one.
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost / Unit (Excl.)"); col++;
            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost / Unit (Incl.)"); col++;
            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost (All Units) (Excl.)"); col++;
            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost (All Units) (Incl.)"); col++;
            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Sales Price / Unit (Excl.)"); col++;
            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Sales Price / Unit (Incl.)"); col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Sales (Excl.)"); col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Sales (Incl.)"); col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.)"); col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Incl.)"); col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            // Column 14 gets no currency format here; it receives a percentage format just before
            // the final totals row.
            excelView.setCellValue(row, col, "Gross Profit%");
            // Data starts on row 2. The first category label moves one row further, leaving row 2
            // blank.
            row++;

            // Discount and Voided totals per date range (for footer summary) – Incl. and Excl., plus sales per product
            const string discountVoidedQuery = @"
				DECLARE @TotalDiscountsIncl MONEY, @TotalDiscountsExcl MONEY;
				SELECT @TotalDiscountsIncl = ISNULL(SUM(Amount),        0),
				       @TotalDiscountsExcl = ISNULL(SUM(Amount - Tax1), 0)
				FROM   SdTransactions WITH (NOLOCK)
				WHERE  ExpenseTypeID = @DiscountTypeID
				  AND  DateEffective >= @StartDate AND DateEffective <= @EndDate
				  AND  PosTabID IS NOT NULL;

				DECLARE @TotalVoidedIncl MONEY, @TotalVoidedExcl MONEY;
				SELECT @TotalVoidedIncl = ISNULL(SUM(t.Amount),          0),
				       @TotalVoidedExcl = ISNULL(SUM(t.Amount - t.Tax1), 0)
				FROM   SdTransactions t WITH (NOLOCK)
				INNER JOIN SdlStockLoss sl WITH (NOLOCK) ON t.TransactionID = sl.TransactionID
				WHERE  sl.DateCreated >= @StartDate AND sl.DateCreated <= @EndDate;

				WITH Sales AS (
				    SELECT t.ProductID,
				           CASE WHEN spt.SalesProductTypeID IS NOT NULL THEN t.CategoryID ELSE NULL END AS CategoryID,
				           SUM(t.Quantity)                                              AS QtySold,
				           SUM(t.Amount)        / NULLIF(SUM(t.Quantity), 0)            AS AvgSellIncl,
				           (SUM(t.Amount) - SUM(t.Tax1)) / NULLIF(SUM(t.Quantity), 0)   AS AvgSellExcl,
				           SUM(t.CostPrice * t.Quantity) / NULLIF(SUM(t.Quantity), 0)   AS CostPriceWeighted
				    FROM   SdTransactions t WITH (NOLOCK)
				    LEFT JOIN SdlSalesProductTypes spt WITH (NOLOCK) ON spt.SalesProductTypeID = t.CategoryID
				    WHERE  t.DateEffective >= @StartDate AND t.DateEffective <= @EndDate
				      AND  t.Cancel_TransactionID IS NULL
				      AND  t.ProductTypeType = @NonAccomType
				    GROUP BY t.ProductID,
				             CASE WHEN spt.SalesProductTypeID IS NOT NULL THEN t.CategoryID ELSE NULL END
				),
				TaxPct AS (
				    SELECT sxt.ProductTypeID, MAX(tax.Percentage) AS Percentage
				    FROM   SxProductTypeTax sxt WITH (NOLOCK)
				    INNER JOIN SdlTaxes tax WITH (NOLOCK) ON tax.TaxID = sxt.TaxID
				    WHERE  sxt.IsMainCategory = 0
				    GROUP BY sxt.ProductTypeID
				)
				SELECT
				    s.ProductID                AS ProductID,           -- 0
				    spt.[Name]                 AS CategoryName,        -- 1
				    s.QtySold                  AS QtySold,             -- 2
				    s.AvgSellIncl              AS AvgSellIncl,         -- 3
				    s.AvgSellExcl              AS AvgSellExcl,         -- 4
				    s.CostPriceWeighted        AS CostPriceWeighted,   -- 5
				    ISNULL(tax.Percentage, 0)  AS TaxPct,              -- 6
				    @TotalDiscountsIncl        AS TotalDiscountsIncl,  -- 7
				    @TotalDiscountsExcl        AS TotalDiscountsExcl,  -- 8
				    @TotalVoidedIncl           AS TotalVoidedIncl,     -- 9
				    @TotalVoidedExcl           AS TotalVoidedExcl      -- 10
				FROM Sales s
				LEFT JOIN SdlProducts          p   WITH (NOLOCK) ON p.ProductID            = s.ProductID
				LEFT JOIN SdlSalesProductTypes spt WITH (NOLOCK) ON spt.SalesProductTypeID = s.CategoryID
				LEFT JOIN TaxPct               tax               ON tax.ProductTypeID     = p.ProductTypeID
				ORDER BY CASE WHEN spt.[Name] IS NULL THEN 0 ELSE 1 END,
				         spt.[Name],
				         p.[Name]
				OPTION (RECOMPILE);";
            // The date bounds use DateTime so time of day counts. The type IDs are bound as
            // parameters rather than written into the SQL text.
            List<DBParam> lDiscParams = new List<DBParam>
            {
                new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate },
                new DBParam { Name = "@DiscountTypeID", DBType = DbType.Int32, Value = 5 },
                new DBParam { Name = "@NonAccomType", DBType = DbType.Int32, Value = 1 }
            };
            // The query keeps a category ID only when it matches a sales product type; otherwise
            // the category is NULL, so all unmatched products group together. NULLIF turns a zero
            // total quantity into NULL averages instead of a divide error. Cost is weighted by
            // quantity: 2 units at 10 and 3 at 20 give (20+60)/5 = 16. Tax uses the highest
            // non-main percentage for the product type, or 0 if there is none. Rows sort NULL
            // categories first, then by category name and product name, which the grouping loop
            // below depends on.
            DataTable dtDesc = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(discountVoidedQuery, lDiscParams));
            // Lookup of cached products by ID; if the cache holds the same ID twice, the later
            // entry wins.
            Dictionary<int, SdhProductModel> productsById = new Dictionary<int, SdhProductModel>();
            foreach (SdhProductModel product in SdlCache.Products)
                productsById[product.ProductID] = product;

            decimal lTotalDiscountsIncl = 0m, lTotalDiscountsExcl = 0m, lTotalVoidedIncl = 0m, lTotalVoidedExcl = 0m;
            // Discount and voided totals repeat on every result row, so the first row is enough.
            // With no sales rows they stay at 0 even if discounts occurred.
            if (dtDesc.Rows.Count > 0)
            {
                var firstRow = dtDesc.Rows[0];
                lTotalDiscountsIncl = Convert.ToDecimal(firstRow[7]);
                lTotalDiscountsExcl = Convert.ToDecimal(firstRow[8]);
                lTotalVoidedIncl = Convert.ToDecimal(firstRow[9]);
                lTotalVoidedExcl = Convert.ToDecimal(firstRow[10]);
            }

            // Null means no category block has been opened yet. The value is compared with the raw
            // category name, not with the "Unspecified" label.
            string lLastName = null;
            string lCategory = "";
            // Each category totals row appends one "+(sales-cost)" term to these strings. For the
            // summary, the leading plus is stripped and an equals sign is added.
            string lGpExclsFormula = "";
            string lGpInclFormula = "";
            // First data row of the current category block, used as the top of every SUM range;
            // with no data it stays at row 2.
            int firstDataRow = row;

            foreach (DataRow lRow in dtDesc.Rows)
            {
                int lProductId = DBUtils.SQLObjectGetId(lRow[0]);
                // Products missing from the cache are skipped before any cell or category state
                // changes, so they never open or close a block.
                if (!productsById.TryGetValue(lProductId, out SdhProductModel lProduct) || lProduct == null)
                    continue;

                lCategory = DBUtils.SQLObjectGetString(lRow[1]);
                // Null or empty category names are shown as "Unspecified"; the SQL sort puts them
                // first.
                string lCategoryLabel = string.IsNullOrEmpty(lCategory) ? "Unspecified" : lCategory;
                decimal lItemsSold = DBUtils.SQLObjectGetDecimal(lRow[2]);
                decimal lUnitCostExcl = DBUtils.SQLObjectGetDecimal(lRow[5]);
                decimal lTaxPercent = DBUtils.SQLObjectGetDecimal(lRow[6]);

                // The first written product opens a block: a bold label row, then the product goes
                // on the next row, which becomes the block's first data row.
                if (lLastName == null)
                {
                    row++;
                    excelView.setRowFontBold(row);
                    excelView.setCellValue(row, 1, lCategoryLabel);
                    row++;
                    firstDataRow = row;
                }
                else if (lCategory != lLastName)
                {
                    // A category change closes the previous block. The totals row sits directly
                    // under its last product, and its sums run from firstDataRow to row - 1.
                    row++;
                    excelView.setRowFontBold(row);
                    excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, 5, "Totals :");
                    excelView.setCellSumFormula1(
                        row,
                        6,
                        "=Sum(" + excelView.getCellName(firstDataRow, 6) + ":" + excelView.getCellName(row - 1, 6) + ")");
                    excelView.setCellSumFormula1(
                        row,
                        7,
                        "=Sum(" + excelView.getCellName(firstDataRow, 7) + ":" + excelView.getCellName(row - 1, 7) + ")");
                    excelView.setCellSumFormula1(
                        row,
                        8,
                        "=Sum(" + excelView.getCellName(firstDataRow, 8) + ":" + excelView.getCellName(row - 1, 8) + ")");
                    excelView.setCellSumFormula1(
                        row,
                        9,
                        "=Sum(" + excelView.getCellName(firstDataRow, 9) + ":" + excelView.getCellName(row - 1, 9) + ")");
                    // Columns 10 and 11 are summed through the range overload; the others are
                    // built as SUM formula text.
                    excelView.setCellSumFormula(row, 10, firstDataRow, 10, row - 1, 10);
                    excelView.setCellSumFormula(row, 11, firstDataRow, 11, row - 1, 11);
                    // The term uses this totals row's total sales minus total cost, so the summary
                    // is a sum of category gross profits. For two categories with totals on rows
                    // R1 and R2, the string becomes "+(J R1-F R1)+(J R2-F R2)" in the wrapper's
                    // cell-name form.
                    lGpExclsFormula += "+(" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6) + ")";
                    lGpInclFormula += "+(" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7) + ")";
                    excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
                    excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));
                    // IFERROR turns a division by zero total sales into 0.
                    excelView.setCellSumFormula1(row, 14, "=IFERROR(" + excelView.getCellName(row, 12) + "/" + excelView.getCellName(row, 10) + ",0)");
                    // Skips one blank row between the totals and the next category label.
                    row += 2;
                    excelView.setRowFontBold(row);
                    excelView.setCellValue(row, 1, lCategoryLabel);
                    row++;
                    firstDataRow = row;
                }
                else
                {
                    // Same category: the product goes on the next row, with no blank line.
                    row++;
                }

                // True for recipes, and for products that are neither stock items nor small
                // products.
                bool lRecipeOrSmall = lProduct.IsRecipe || (!lProduct.IsStockItem && !lProduct.IsSmallProduct);
                decimal unitsInCat = 0;
                SdhProductModel lProd = null;
                // Recipes get an "(R)" suffix and small products a "---" prefix; a recipe flag
                // takes precedence.
                excelView.setCellValue(row, 1, lProduct.IsRecipe ? lProduct.Name + "(R)" : lProduct.IsSmallProduct ? "---" + lProduct.Name : lProduct.Name);
                // The helper gets the quantity by reference and may rewrite it, together with the
                // units count and the related product used for column 3. Everything below uses the
                // adjusted quantity.
                SdhProduct.doStockProductFractionUnits(lProduct, ref lItemsSold, ref unitsInCat, ref lProd);
                // Column 2 shows the quantity followed by the product's measurement text, for
                // example "3 x" plus that text.
                excelView.setCellValue(row, 2, lItemsSold + " x " + SdhProduct.GetProductMeasurementString(lProduct));
                // Column 3 is only filled when the helper reports units; the related product's
                // measurement text is added only when it returned one.
                excelView.setCellValue(
                    row,
                    3,
                    unitsInCat > 0
                        ? unitsInCat + (lProd != null ? " x " + SdhProduct.GetProductMeasurementString(lProd) : "")
                        : "");

                excelView.setCellValue(row, 4, lUnitCostExcl);
                // Incl. cost is derived here from the weighted excl. cost and the query's tax
                // percentage rather than read from the database.
                decimal lUnitCostIncl = addTax(lUnitCostExcl, lTaxPercent);
                excelView.setCellFormat(row, 5, excelView.getCurrencyFormat());
                excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, 5, lUnitCostIncl);
                // Copied after the helper call, so it equals the adjusted quantity.
                decimal lTotalSalesForProductExcl = lItemsSold;
                // Recipes and ordinary stock or small products get quantity × unit cost.
                // Non-recipe products that are neither stock nor small get the text "0.00" instead
                // of a number.
                if (lProduct.IsRecipe)
                    excelView.setCellValue(row, 6, lTotalSalesForProductExcl * lUnitCostExcl);
                else if (lRecipeOrSmall)
                    excelView.setCellValue(row, 6, "0.00");
                else
                    excelView.setCellValue(row, 6, lItemsSold * lUnitCostExcl);
                if (lProduct.IsRecipe)
                    excelView.setCellValue(row, 7, lTotalSalesForProductExcl * lUnitCostIncl);
                else if (lRecipeOrSmall)
                    excelView.setCellValue(row, 7, "0.00");
                else
                    excelView.setCellValue(row, 7, lItemsSold * lUnitCostIncl);

                // Average sales price per unit from SQL: column 4 is excl., column 3 is incl.
                decimal lCostIncl = DBUtils.SQLObjectGetDecimal(lRow[4]);
                // Both values come straight from the per-product averages in the query, with no
                // further tax calculation.
                decimal lCostExcl = DBUtils.SQLObjectGetDecimal(lRow[3]);

                excelView.setCellValue(row, 8, lCostIncl);
                excelView.setCellValue(row, 9, lCostExcl);

                // Only the mGpPercentage member of the result is used below.
                SdlCache.CalculationType lCostCalc = SdlCache.CalculateAmountsFromPriceIncl(lCostIncl, lUnitCostExcl, decimal.Zero, false);
                // Total Sales (Excl.)
                excelView.setCellValue(row, 10, lTotalSalesForProductExcl * lCostIncl);
                // Total Sales (Incl.)
                excelView.setCellValue(row, 11, lTotalSalesForProductExcl * lCostExcl);

                // Gross Profit (Excl.) = Total Sales (Excl) - Total Cost (Excl)
                excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
                // Gross Profit (Incl.) = Total Sales (Incl) - Total Cost (Incl)
                excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));

                // Product rows show the percentage as preformatted text with a "%" sign. Totals
                // rows instead use a formula ratio under the column's percentage format.
                excelView.setCellValue(row, 14, lCostCalc.mGpPercentage.ToString("0.00") + "%");

                // Updated only for rows that were written, so skipped products cannot trigger a
                // category break.
                lLastName = lCategory;
            }

            // Closes the last block. It runs even with no data rows, so the formula strings always
            // receive at least one term before the summary strips the leading plus.
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 5, "Totals :");
            excelView.setCellSumFormula1(
                row,
                6,
                "=Sum(" + excelView.getCellName(firstDataRow, 6) + ":" + excelView.getCellName(row - 1, 6) + ")");
            excelView.setCellSumFormula1(
                row,
                7,
                "=Sum(" + excelView.getCellName(firstDataRow, 7) + ":" + excelView.getCellName(row - 1, 7) + ")");
            excelView.setCellSumFormula1(
                row,
                8,
                "=Sum(" + excelView.getCellName(firstDataRow, 8) + ":" + excelView.getCellName(row - 1, 8) + ")");
            excelView.setCellSumFormula1(
                row,
                9,
                "=Sum(" + excelView.getCellName(firstDataRow, 9) + ":" + excelView.getCellName(row - 1, 9) + ")");
            excelView.setCellSumFormula(row, 10, firstDataRow, 10, row - 1, 10);
            excelView.setCellSumFormula(row, 11, firstDataRow, 11, row - 1, 11);
            lGpExclsFormula += "+(" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6) + ")";
            lGpInclFormula += "+(" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7) + ")";
            excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
            excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));
            // Applied to the whole column just before the final totals, so the IFERROR ratio
            // displays as a percentage.
            excelView.setColFormat(14, "0.00%");
            excelView.setCellSumFormula1(row, 14, "=IFERROR(" + excelView.getCellName(row, 12) + "/" + excelView.getCellName(row, 10) + ",0)");
            // Together with the next increment, leaves one blank row between the last totals row
            // and the summary block.
            row++;

            row++;
            // Gross profit summary
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Gross Profit (Excl.):");
            // Strips the leading "+" from the first term: "+(a)+(b)" becomes "=(a)+(b)". This is
            // safe because the final totals row always appends a term.
            lGpExclsFormula = "=" + lGpExclsFormula.Remove(0, 1);
            excelView.setCellSumFormula1(row, 2, lGpExclsFormula);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Gross Profit (Incl.):");
            lGpInclFormula = "=" + lGpInclFormula.Remove(0, 1);
            excelView.setCellSumFormula1(row, 2, lGpInclFormula);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Discounts (Excl.):");
            // Discount and voided figures are written as plain values from the query, not as
            // formulas.
            excelView.setCellValue(row, 2, lTotalDiscountsExcl);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Discounts (Incl.):");
            excelView.setCellValue(row, 2, lTotalDiscountsIncl);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Voided (Excl.):");
            excelView.setCellValue(row, 2, lTotalVoidedExcl);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Voided (Incl.):");
            excelView.setCellValue(row, 2, lTotalVoidedIncl);

            // Leaves one blank row before the net profit lines.
            row++;

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Net Profit (Excl.):");
            // Net profit reuses the gross profit formula and appends the discount total as a
            // literal with two decimals, fixed when the sheet is generated. A negative total
            // yields "+-", which Excel evaluates as adding a negative number.
            excelView.setCellSumFormula1(row, 2, lGpExclsFormula + "+" + lTotalDiscountsExcl.ToString("0.00"));

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Net Profit (Incl.):");
            excelView.setCellSumFormula1(row, 2, lGpInclFormula + "+" + lTotalDiscountsIncl.ToString("0.00"));
            // The converter receives the finished sheet, title, both description lists and period
            // bounds, and builds the ReportModel that is returned.
            return Converter.ConvertFromExcel(excelView, lTitle, lDetail2, lDetail, pStartDate, pEndDate, true);
        }
        /// <summary>
        /// Reads the tax percentage for a product type from its non-main tax links. With several
        /// matches the last row read wins; with none, or an empty value, the result is 0.
        /// </summary>
        private async Task<decimal> getTaxPercent(int productTypeID)
        { 
            decimal taxPercent = 0;
            string sqlData = "SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
                
            List<DBParam> lparams1 = new List<DBParam>()
            {
            new DBParam {Name="@ProductTypeID",DBType=DbType.Int32,Value=productTypeID}};
            DataTable dt5  = HelperClass.GetDataSetTable(await HelperClass.GetDataSetWithParameters(sqlData, lparams1));
            foreach (DataRow row in dt5.Rows)
            {
                // decimal.Parse uses the current culture when reading the stored percentage text.
                taxPercent = row[0].ToString().Length > 0 ? decimal.Parse(row[0].ToString()) : decimal.Zero;
            }
            return taxPercent;
        }
        private decimal addTax(decimal pAmmount, decimal pTaxPercentage)
        {
            // Adds a percentage on top of an amount: 100 at 15 gives 100 × 1.15 = 115.
            decimal lVal = pAmmount * (1 + (pTaxPercentage / 100));
            return lVal;
        }
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            // Reverses addTax by dividing: 115 at 15 gives 115 / 1.15 = 100. A percentage of -100
            // would divide by zero.
            decimal lVal = pAmmount / (1 + (pTaxPercentage / 100));
            return lVal;
        }
    }
}
