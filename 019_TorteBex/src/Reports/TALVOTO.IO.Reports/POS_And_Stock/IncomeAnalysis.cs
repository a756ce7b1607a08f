/*
 * Builds an income analysis spreadsheet for a date range and returns it as a ReportModel. It first
 * writes a 16-column header row, then runs one SQL batch. That batch returns one row per product
 * and category group, and every row repeats the period-wide discount and voided totals. Each
 * result row becomes a sheet row with quantities, average and total cost, average and total sales,
 * and gross profit, where adjacent rows for the same product and category are merged. A totals row
 * and a summary block of gross profit, discounts, voided amounts and net profit follow, and the
 * converter packages the sheet with the headers and footers. The sheet and the row and column
 * cursors are instance fields that each call resets, so calls on one instance must not overlap.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Report builder that owns the sheet being written; the tax helpers at the end work on plain
    /// decimals and are independent of the sheet.
    /// </summary>
    public class IncomeAnalysis
    {
        /// <summary>
        /// Sheet under construction; it is replaced at the start of every report call and handed to
        /// the converter at the end.
        /// </summary>
        private ClosedXML excelView;

        /// <summary>
        /// Column cursor, used only while the header row is written; data rows address their
        /// columns by fixed numbers 1 to 16.
        /// </summary>
        private int col;
        /// <summary>
        /// Row cursor shared by the header, data, totals and summary sections; the summary formulas
        /// find the totals row by counting back from it.
        /// </summary>
        private int row;

        /// <summary>
        /// Period bounds copied from the call's arguments so the query parameters can be built from
        /// them.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Produces the report. A category or subcategory ID of -1 turns that filter off in the
        /// SQL, and a pGroupBy of 1 sorts rows by product name while any other value sorts by
        /// category and then subcategory.
        /// </summary>
        public async Task<ReportModel> IncomeAnalysisReport(
            DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pSubCategoryID, int pGroupBy)
        {
            // Parameters for the SQL batch; each name must match a variable that the statement
            // below uses.
            List<DBParam> dbParamList = new List<DBParam>();

            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> footers = new List<string>();
            List<string> headers = new List<string>();
            // Dates are shown as day/month/year with hours and minutes, because the period is
            // bounded by date and time.
            headers.Add("Generated for " + pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));
            string sheetname = "Income Analysis";

            footers.Add("This report produces an analysis by product for a selected period.");
            footers.Add("Income and expenses occurred for each product is analysed and displayed.");
            footers.Add("The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent.");

            // New sheet for each call, so no cells carry over from an earlier report.
            excelView = new ClosedXML("Income Analysis");

            // Row 1 holds the header cells. Each block below sets one column's width, font size,
            // alignment and currency format before writing its title, and then advances col.
            col = 1; row = 1;
            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);
            excelView.setColWidth(col, 24);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Product");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Category");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Sub Category");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Sales");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            // Untitled column 5 holds the received-fraction text written per product in the data
            // loop.
            excelView.setCellValue(row, col++, "");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Cost / Unit (Excl.)");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Cost / Unit (Incl.)");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Cost (All Units) (Excl.)");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Cost (All Units) (Incl.)");

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Sales Price / Unit (Excl.)");

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Sales Price / Unit (Incl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Sales (Excl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Sales (Incl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Gross Profit (Excl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Gross Profit (Incl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            // The last header uses col without incrementing it, so col stays at 16; row then moves
            // to 2, where the data starts.
            excelView.setCellValue(row, col, "Gross Profit %");
            row++;

            // One batch that the loop reads by column ordinal (see the numbered aliases), so
            // reordering or inserting select columns breaks the C# indexes. Discount and voided
            // totals are scalars repeated on every row. GRV, Issued and TaxPct pre-aggregate per
            // product or product type before the join. NULLIF turns zero quantities into NULL
            // averages rather than a division error. RECOMPILE builds the plan for the actual
            // filter values.
            var lStatement = @"
				DECLARE @TotalDiscounts MONEY, @TotalDiscountsExcl MONEY;
				SELECT @TotalDiscounts     = ISNULL(SUM(Amount),        0),
				       @TotalDiscountsExcl = ISNULL(SUM(Amount - Tax1), 0)
				FROM   SdTransactions
				WHERE  ExpenseTypeID = @DiscountTypeID
				  AND  DateEffective >= @StartDate AND DateEffective <= @EndDate
				  AND  PosTabID IS NOT NULL;

				DECLARE @TotalVoided MONEY, @TotalVoidedExcl MONEY;
				SELECT @TotalVoided     = ISNULL(SUM(t.Amount),          0),
				       @TotalVoidedExcl = ISNULL(SUM(t.Amount - t.Tax1), 0)
				FROM   SdTransactions t
				INNER JOIN SdlStockLoss sl ON t.TransactionID = sl.TransactionID
				WHERE  sl.DateCreated >= @StartDate AND sl.DateCreated <= @EndDate;
				
				WITH GRV AS (
				    SELECT d.ProductID,
				           SUM(d.NumUnitsReceived)               AS UnitsReceived,
				           SUM(d.NumUnitsReceived * d.UnitPrice) AS GRVCost,
				           SUM(d.TotUnitsReceived)               AS UnitsReceivedAll,
				           AVG(d.UnitPrice)                      AS AvgUnitPrice
				    FROM SdlGoodsReceivedDetail d
				    INNER JOIN SdlGoodsReceivedHeader h ON d.OrderNumber = h.OrderNumber
				    WHERE h.DateTimeReceived >= @StartDate AND h.DateTimeReceived <= @EndDate
				    GROUP BY d.ProductID),
				Issued AS (
				    SELECT p.ProductID, ISNULL(SUM(s.Quantity), 0) AS IssuedQty
				    FROM SdlProducts p
				    INNER JOIN SdlIssuedStock s
				        ON s.ProductID = ISNULL(p.MasterProductID, p.ProductID)
				    WHERE s.DateIssued >= @StartDate AND s.DateIssued < @EndDate
				    GROUP BY p.ProductID),
				TaxPct AS (
				    SELECT sxt.ProductTypeID, MAX(tax.Percentage) AS Percentage
				    FROM SxProductTypeTax sxt
				    INNER JOIN SdlTaxes tax ON tax.TaxID = sxt.TaxID
				    WHERE sxt.IsMainCategory = 0
				    GROUP BY sxt.ProductTypeID)
				SELECT
				    t.ProductID                                                  AS ProductID,        -- 0
				    SUM(t.Quantity)                                              AS QtySold,          -- 1
				    ISNULL(grv.AvgUnitPrice, 0)                                  AS AvgUnitPrice,     -- 2
				    ISNULL(grv.UnitsReceived, 0)                                 AS UnitsReceived,    -- 3
				    ISNULL(grv.GRVCost, 0)                                       AS GRVCost,          -- 4
				    ISNULL(SUM(t.Amount), 0)                                     AS Sales,            -- 5
				    @TotalDiscounts                                              AS Discounts,        -- 6
				    @TotalVoided                                                 AS Voided,           -- 7
				    CAST(NULL AS INT)                                            AS Reserved,         -- 8
				    AVG(t.CostPrice)                                             AS AvgCost,          -- 9
				    grvSmall.UnitsReceivedAll                                    AS SmallGRV,         -- 10
				    SUM(t.Amount) / NULLIF(SUM(t.Quantity), 0)                   AS AvgSellIncl,      -- 11
				    (SUM(t.Amount) - SUM(t.Tax1)) / NULLIF(SUM(t.Quantity), 0)   AS AvgSellExcl,      -- 12
				    ISNULL(iss.IssuedQty, 0)                                     AS IssuedQty,        -- 13
				    tax.Percentage                                               AS TaxPct,           -- 14
				    p.IsTaxable                                                  AS IsTaxable,        -- 15
				    p.IsSmallProduct                                             AS IsSmallProduct,   -- 16
				    p.MasterProductID                                            AS MasterProductID,  -- 17
				    p.Name                                                       AS ProductName,      -- 18
				    spt.[Name]                                                   AS CategoryName,     -- 19
				    ssc.[Name]                                                   AS SubCategoryName,  -- 20
				    @TotalDiscountsExcl                                          AS DiscountsExcl,    -- 21
				    @TotalVoidedExcl                                             AS VoidedExcl        -- 22
				FROM SdTransactions t
				LEFT JOIN SdlProducts            p        ON t.ProductID            = p.ProductID
				LEFT JOIN GRV                    grv      ON grv.ProductID          = t.ProductID
				LEFT JOIN GRV                    grvSmall ON grvSmall.ProductID     = p.MasterProductID
				LEFT JOIN Issued                 iss      ON iss.ProductID          = t.ProductID
				LEFT JOIN SdlSalesProductTypes   spt      ON spt.SalesProductTypeID = t.CategoryID
				LEFT JOIN SdlSalesSubCategories  ssc      ON ssc.SalesSubCategoryID = t.SubCategoryID
				LEFT JOIN TaxPct                 tax      ON tax.ProductTypeID      = p.ProductTypeID
				WHERE t.DateEffective >= @StartDate AND t.DateEffective <= @EndDate
				  AND t.Cancel_TransactionID IS NULL
				  AND (@CategoryID    = -1 OR ISNULL(t.CategoryID,    p.ProductTypeID) = @CategoryID)
				  AND (@SubCategoryID = -1 OR ISNULL(t.SubCategoryID, p.SubCategoryID) = @SubCategoryID)
				GROUP BY t.ProductID, p.Name, p.MasterProductID, p.IsTaxable, p.IsSmallProduct,
				         grv.AvgUnitPrice, grv.UnitsReceived, grv.GRVCost,
				         grvSmall.UnitsReceivedAll, iss.IssuedQty, tax.Percentage,
				         spt.[Name], ssc.[Name]
				ORDER BY CASE WHEN @GroupBy = 1 THEN p.Name END,
				         CASE WHEN @GroupBy <> 1 AND spt.[Name] IS NULL THEN 1 ELSE 0 END,
				         CASE WHEN @GroupBy <> 1 THEN spt.[Name] END,
				         CASE WHEN @GroupBy <> 1 AND ssc.[Name] IS NULL THEN 1 ELSE 0 END,
				         CASE WHEN @GroupBy <> 1 THEN ssc.[Name] END,
				         t.ProductID
				OPTION (RECOMPILE);";

            // Start and end bounds are inclusive in the transaction, discount, voided and
            // goods-received filters.
            dbParamList.Add(new DBParam
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = mStartDate
            });
            dbParamList.Add(new DBParam
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = mEndDate
            });
            // -1 passes every category; any other value is compared with the transaction category,
            // falling back to the product type.
            dbParamList.Add(new DBParam
            {
                Name = "@CategoryID",
                DBType = DbType.Int32,
                Value = pCategoryID
            });
            dbParamList.Add(new DBParam
            {
                Name = "@SubCategoryID",
                DBType = DbType.Int32,
                Value = pSubCategoryID
            });
            // Chooses the ORDER BY branch; the merge test in the loop relies on rows for one
            // product and category being adjacent.
            dbParamList.Add(new DBParam
            {
                Name = "@GroupBy",
                DBType = DbType.Int32,
                Value = pGroupBy
            });
            // Fixed value that the discount total compares with SdTransactions.ExpenseTypeID.
            dbParamList.Add(new DBParam
            {
                Name = "@DiscountTypeID",
                DBType = DbType.Int32,
                Value = 5
            });

            // Result table whose rows arrive in the chosen sort order; an empty result still
            // produces the totals and summary rows.
            DataTable incomeExpenseReportTable = HelperClass.GetDataSetTable(
                await HelperClass.GetDataSet2(lStatement, dbParamList));
            decimal lTotalSales = 0;
            decimal lTotalGP = 0;
            decimal lTotalGPIncl = 0;
            decimal lTotalGrvCost = 0;
            decimal lDiscountIncl = 0;
            decimal lDiscountExcl = 0;
            decimal lGRVCost = 0;
            decimal lVoidedIncl = 0;
            decimal lVoidedExcl = 0;
            decimal lTotalQty = 0;
            decimal lVatPercentage = 0;

            decimal lTotalGRVSalesValueExcl = 0;
            decimal lTotalGRVSalesValueIncl = 0;

            // -2 marks that no row has been processed yet, so the first product takes the
            // accumulate branch without advancing row and lands on row 2.
            int lCurrentProduct = -2;
            int lMasterProduct = 0;
            decimal lGpExcl = 0;
            decimal lMasterGpIncl = 0;

            string categoryFilter = "";
            string subCategoryFilter = "";

            string oldCategoryFilter = "";
            string oldSubCategoryFilter = "";

            // First data row, used as the top of every SUM range in the totals row.
            int firstRow = row;
            decimal avgCostPrice;
            decimal lProductGrvCost = 0;

            string salesString = "";
            string salesStringIncl = "";

            foreach (DataRow lRow in incomeExpenseReportTable.Rows)
            {
                avgCostPrice = 0;
                // Rows whose product ID has no product skip the entire block below, so they add no
                // sheet row, sales or cost. Only the discount values are still read from them.
                var lProduct = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(lRow[0]));
                // Discount totals are identical on every row, so the values kept after the loop
                // are those of the last row; with no rows they stay 0.
                lDiscountIncl = Convert.ToDecimal(lRow[6]);
                lDiscountExcl = Convert.ToDecimal(lRow[21]);
                if (lProduct != null)
                {
                    lVatPercentage = DBUtils.SQLObjectGetDecimal(lRow[14]);
                    lVoidedIncl = Convert.ToDecimal(lRow[7]);
                    lVoidedExcl = Convert.ToDecimal(lRow[22]);
                    // Missing category or subcategory names become "< None >" before the
                    // comparison, so NULL and empty names count as the same group.
                    categoryFilter = string.IsNullOrEmpty(DBUtils.SQLObjectGetString(lRow[19])) ? "< None >" : DBUtils.SQLObjectGetString(lRow[19]);
                    subCategoryFilter = string.IsNullOrEmpty(DBUtils.SQLObjectGetString(lRow[20])) ? "< None >" : DBUtils.SQLObjectGetString(lRow[20]);
                    // Same product, category and subcategory as the previous row: quantity and
                    // cost are added and the same sheet row is rewritten. Example: qty 3 at cost
                    // 10, then qty 2 at cost 12, gives lTotalQty 5 and cost 54, so the average is
                    // 10.8. Otherwise both restart from this row and row advances.
                    if ((categoryFilter == oldCategoryFilter &&
                        subCategoryFilter == oldSubCategoryFilter &&
                        lProduct.ProductID == lCurrentProduct) || lCurrentProduct == -2)
                    {
                        lTotalQty += Convert.ToDecimal(lRow[1]);
                        // Cost is the average transaction cost price times quantity sold; a NULL
                        // cost adds nothing.
                        lProductGrvCost += lRow[9] != DBNull.Value ? Convert.ToDecimal(lRow[9]) * Convert.ToDecimal(lRow[1]) : 0;
                        lGRVCost += lRow[9] != DBNull.Value ? Convert.ToDecimal(lRow[9]) * Convert.ToDecimal(lRow[1]) : 0;
                    }
                    else
                    {
                        lTotalQty = Convert.ToDecimal(lRow[1]);
                        lProductGrvCost = lRow[9] != DBNull.Value ? Convert.ToDecimal(lRow[9]) * Convert.ToDecimal(lRow[1]) : 0;
                        lGRVCost += lRow[9] != DBNull.Value ? Convert.ToDecimal(lRow[9]) * Convert.ToDecimal(lRow[1]) : 0;
                        // A new group moves to the next sheet row; the first row skips this
                        // because of the -2 sentinel.
                        row++;
                    }

                    // Saves the count before doStockProductFractionUnits can rewrite lTotalQty
                    // through ref. Recipe cost and both sales totals use this saved count.
                    decimal lsmallItemsCount = lTotalQty;
                    // Recipes, and items that are neither stock nor small products, get "0.00"
                    // text in the total cost columns instead of a computed cost.
                    bool noGrvData = (lProduct.IsRecipe || (!lProduct.IsStockItem && !lProduct.IsSmallProduct));
                    decimal lReceivedFractions;
                    SdhProductModel lProductBuyBy;
                    lReceivedFractions = 0;
                    lProductBuyBy = null;
                    // Recipes get an "(R)" suffix and small products a "---" prefix, so both can
                    // be told apart in the product column.
                    excelView.setCellValue(row, 1, lProduct.IsRecipe ? lProduct.Name + "(R)" : lProduct.IsSmallProduct ? "---" + lProduct.Name : lProduct.Name);
                    excelView.setCellValue(row, 2, categoryFilter);
                    excelView.setCellValue(row, 3, subCategoryFilter);
                    lTotalSales += Convert.ToDecimal(lRow[5]);
                    // May change lTotalQty and fill the received fractions and buy-by product
                    // through ref. Column 4 shows the resulting quantity with the product's unit,
                    // and column 5 shows fractions with the buy-by unit only when they are above
                    // zero.
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lTotalQty, ref lReceivedFractions, ref lProductBuyBy);
                    excelView.setCellValue(row, 4, lTotalQty.ToString() + " x " + SdhProduct.GetProductMeasurementString(lProduct));
                    excelView.setCellValue(row, 5, lReceivedFractions > 0M ? lReceivedFractions.ToString() + (lProductBuyBy != null ? " x " + SdhProduct.GetProductMeasurementString(lProductBuyBy) : "") : "");

                    // Uses the quantity after conversion; a zero quantity makes decimal division
                    // throw DivideByZeroException. Example: cost 54 over quantity 5 gives 10.8,
                    // and addTax at 15% gives 12.42.
                    avgCostPrice = lProductGrvCost / lTotalQty;
                    var lAvgCostIncl = avgCostPrice;
                    excelView.setCellValue(row, 6, avgCostPrice);
                    lAvgCostIncl = addTax(avgCostPrice, lVatPercentage);
                    excelView.setCellFormat(row, 7, excelView.getCurrencyFormat());
                    excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, 7, lAvgCostIncl);

                    // Total cost excl: recipes multiply by the saved count, no-GRV items show
                    // "0.00", and all others multiply by the converted quantity.
                    if (lProduct.IsRecipe)
                    {
                        excelView.setCellValue(row, 8, lsmallItemsCount * avgCostPrice);
                    }
                    else if (noGrvData)
                    {
                        excelView.setCellValue(row, 8, "0.00");
                    }
                    else
                    {
                        excelView.setCellValue(row, 8, lTotalQty * avgCostPrice);
                    }

                    if (lProduct.IsRecipe)
                    {
                        excelView.setCellValue(row, 9, lsmallItemsCount * lAvgCostIncl);
                    }
                    else if (noGrvData)
                    {
                        excelView.setCellValue(row, 9, "0.00");
                    }
                    else
                    {
                        excelView.setCellValue(row, 9, lTotalQty * lAvgCostIncl);
                    }

                    // Average sell prices come straight from the SQL and are NULL when the summed
                    // quantity is zero.
                    excelView.setCellValue(row, 10, DBUtils.SQLObjectGetDecimal(lRow[12]));
                    excelView.setCellValue(row, 11, DBUtils.SQLObjectGetDecimal(lRow[11]));

                    //Income avg sell excl
                    var lGrossSalesExcl = BelraBex.SdlCache.CalculateAmountsFromPriceIncl(DBUtils.SQLObjectGetDecimal(lRow[12]), avgCostPrice, 0, false);
                    lGpExcl = lGrossSalesExcl.mGpAmount;


                    // Adds up gross profit across consecutive rows of the same product ID,
                    // regardless of category, and restarts on a new product.
                    if (lProduct.ProductID == lCurrentProduct || lCurrentProduct == -2)
                    {
                        lMasterGpIncl = lMasterGpIncl + lGpExcl;
                    }
                    else
                    {
                        lMasterGpIncl = lGpExcl;
                    }

                    lTotalGPIncl += lGpExcl;
                    lTotalGP += lGpExcl;
                    lTotalGrvCost += (lTotalGP - avgCostPrice);
                    // Saves the product ID for the merge tests of the next row.
                    lCurrentProduct = lProduct.ProductID;
                    lMasterProduct++;
                    //Income qty excl
                    var lSaleQty = DBUtils.SQLObjectGetDecimal(lRow[1]);

                    // Total sales are the saved count times the average sell price. Example: 5 ×
                    // 11.50 gives 57.50 excl.
                    lTotalGRVSalesValueExcl += lsmallItemsCount * DBUtils.SQLObjectGetDecimal(lRow[12]);
                    excelView.setCellValue(row, 12, lsmallItemsCount * DBUtils.SQLObjectGetDecimal(lRow[12]));
                    lTotalGRVSalesValueIncl += lsmallItemsCount * DBUtils.SQLObjectGetDecimal(lRow[11]);
                    excelView.setCellValue(row, 13, lsmallItemsCount * DBUtils.SQLObjectGetDecimal(lRow[11]));
                    // Gross profit columns are live formulas, sales minus total cost, so they
                    // recalculate if the sheet is edited.
                    excelView.setCellSumFormula1(row, 14, "=" + excelView.getCellName(row, 12) + "-" + excelView.getCellName(row, 8));
                    excelView.setCellSumFormula1(row, 15, "=" + excelView.getCellName(row, 13) + "-" + excelView.getCellName(row, 9));
                    // The percentage is written as text with a "%" sign, so the later percent
                    // column format does not rescale it.
                    excelView.setCellValue(row, 16, lGrossSalesExcl.mGpPercentage.ToString("0.00") + "%");
                    // Saves the group names for the merge test of the next row.
                    oldCategoryFilter = categoryFilter;
                    oldSubCategoryFilter = subCategoryFilter;
                }
            }
            // Moves past the last data row to the totals row. With no data rows, row goes from 2
            // to 3 and each SUM covers only the empty row 2.
            row++;


            excelView.setRowFontBold(row);
            excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 7, "Totals :");
            // Sums columns 8 to 13 over firstRow to the row above. Columns 8 to 11 use literal SUM
            // formulas, and 12 and 13 use the library's sum helper.
            excelView.setCellSumFormula1(row, 8, "=Sum(" + excelView.getCellName(firstRow, 8) + ":" + excelView.getCellName((row - 1), 8) + ")");
            excelView.setCellSumFormula1(row, 9, "=Sum(" + excelView.getCellName(firstRow, 9) + ":" + excelView.getCellName((row - 1), 9) + ")");
            excelView.setCellSumFormula1(row, 10, "=Sum(" + excelView.getCellName(firstRow, 10) + ":" + excelView.getCellName((row - 1), 10) + ")");
            excelView.setCellSumFormula1(row, 11, "=Sum(" + excelView.getCellName(firstRow, 11) + ":" + excelView.getCellName((row - 1), 11) + ")");
            excelView.setCellSumFormula(row, 12, firstRow, 12, row - 1, 12, 0);
            excelView.setCellSumFormula(row, 13, firstRow, 13, row - 1, 13, 0);

            salesString = salesString + "+(" + excelView.getCellName(row, 12)+"-"+excelView.getCellName(row, 8)+")";
            salesStringIncl = salesStringIncl + "+(" + excelView.getCellName(row, 13) + "-" + excelView.getCellName(row, 9) + ")";
            // Total gross profit is recomputed from the totals row, sales minus cost, rather than
            // summed from the per-row formulas.
            excelView.setCellSumFormula1(row, 14, "=" + excelView.getCellName(row, 12) + "-" + excelView.getCellName(row, 8));
            excelView.setCellSumFormula1(row, 15, "=" + excelView.getCellName(row, 13) + "-" + excelView.getCellName(row, 9));
            // Percent format for column 16, so the totals ratio 0.25 displays as 25.00%.
            excelView.setColFormat(16, "0.00%".ToString());
            // Gross profit over sales excl; IFERROR shows 0 when total sales is zero.
            excelView.setCellSumFormula1(row, 16, "=IFERROR(" + excelView.getCellName(row, 14) + "/" + excelView.getCellName(row, 12) + ",0)");

            lTotalGRVSalesValueExcl = 0;
            lTotalGRVSalesValueIncl = 0;
            lTotalGP = 0;


            // Leaves one blank row, so the summary starts two rows below the totals row T.
            row++;
            row++;


            // References T at row - 2; the later offsets of 3, 9 and 10 point to the same totals
            // row.
            var profitCalc = "=(" + excelView.getCellName((row - 2), 12) + "-" + excelView.getCellName((row - 2), 8) + ")";

            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Gross Profit (Excl.):");
            excelView.setCellSumFormula1(row, 3, profitCalc);
            row++;

            // One row further down, so T is now row - 3.
            profitCalc = "=(" + excelView.getCellName((row - 3), 13) + "-" + excelView.getCellName((row - 3), 9) + ")";

            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Gross Profit (Incl.):");
            excelView.setCellSumFormula1(row, 3, profitCalc);
            row++;

            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Discounts (Excl.):");
            // Discount and voided summary cells hold the values read from the result rows as fixed
            // numbers, not formulas.
            excelView.setCellValue(row, 3, lDiscountExcl);
            row++;


            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Discounts (Incl.):");
            excelView.setCellValue(row, 3, lDiscountIncl);
            row++;

            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Voided (Excl.):");
            excelView.setCellValue(row, 3, lVoidedExcl);
            row++;

            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Voided (Incl.):");
            excelView.setCellValue(row, 3, lVoidedIncl);
            row++;

            // Extra blank row before net profit. After the four discount and voided rows, net
            // profit sits at T + 9, which is why the next formula looks back 9 rows.
            row++;

            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Net Profit(Excl.):");
            // Net profit = (total sales excl − total cost excl) − the excl discount total embedded
            // as a constant with two decimals. Adding or removing any summary row above changes
            // the 9 and 10 offsets needed.
            excelView.setCellSumFormula1(row, 3, "=(" + excelView.getCellName((row - 9), 12) + "-" + excelView.getCellName((row - 9), 8) + ")-" + lDiscountExcl.ToString("0.00"));
            row++;

            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Net Profit(Incl.):");
            // Same as the excl version, using the incl columns 13 and 9, with the offset one row
            // larger.
            excelView.setCellSumFormula1(row, 3, "=(" + excelView.getCellName((row - 10), 13) + "-" + excelView.getCellName((row - 10), 9) + ")-" + lDiscountIncl.ToString("0.00"));

            // Hands over the finished sheet with its name, headers, footers and period; the
            // returned model is the report result.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, sheetname, headers, footers, pStartDate, pEndDate, true);
        }

        /// <summary>
        /// Looks up the non-main-category tax percentage for a product type. When several rows
        /// match, the last one read wins; no rows or an empty value give 0. The boolean is spliced
        /// into the SQL text through SQLBoolean, and decimal.Parse uses the current culture.
        /// </summary>
        private async Task<decimal> getTaxPercent(int productTypeID)
        {
            decimal taxPercent = 0;
            var lStatement = "SELECT Percentage" +
                " FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID" +
                " WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
            List<DBParam> dbParamList = new List<DBParam>();
            dbParamList.Add(new DBParam { Name = "@ProductTypeID", DBType = DbType.Int32, Value = productTypeID });
            foreach (DataRow lRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSetWithParameters(lStatement, dbParamList)).Rows)
            {
                taxPercent = lRow[0].ToString().Length > 0 ? decimal.Parse(lRow[0].ToString()) : (decimal)0.00M;
            }
            return taxPercent;
        }

        /// <summary>
        /// Inverse of addTax. Example: 115 at 15% gives 115 / 1.15 = 100; a percentage of -100
        /// divides by zero.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            // tax excluded amount
            return pAmmount / (1M + (pTaxPercentage / 100M));
        }

        /// <summary>
        /// Grosses an amount up by a percentage. Example: 100 at 15% gives 115; 0% returns the
        /// amount unchanged.
        /// </summary>
        private decimal addTax(decimal pAmmount, decimal pTaxPercentage)
        {
            // tax included amount
            return pAmmount * (1M + (pTaxPercentage / 100M));
        }
    }
}
