/*
 * Builds a spreadsheet-style income report that lists sale transactions between two dates, grouped
 * by revenue centre name, and hands the result to ReportConverter as a ReportModel.
 * IncomeByRevenueCentreReport sets the date window and a fresh sheet, then awaits
 * printRevenueCentreReport. That method writes a 16-column header, runs a filtered SQL query and
 * streams one sheet row per transaction. Whenever the revenue centre name changes it inserts a
 * subtotal row, and after the last row it writes a final subtotal and a grand total. The mRow/mCol
 * cursor and the date fields are instance state shared by both methods, so one instance should run
 * one report at a time.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Stateful report builder; each call to IncomeByRevenueCentreReport replaces the sheet and
    /// resets the cursor before printing.
    /// </summary>
    public class IncomeByRevenueCentre
    {
        /// <summary>
        /// Sheet being filled; recreated on every report run and read by ReportConverter
        /// afterwards.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current column of the write cursor, 1-based, advanced with mCol++ after each cell so the
        /// call order fixes the column layout.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Current row of the write cursor, 1-based; header is row 1 and data starts at row 2.
        /// </summary>
        private int mRow;

        private DateTime mStart, mEnd;

        /// <summary>
        /// Entry point: pRevenueCentreID of -1 or less means every centre, while category and
        /// product filters apply only when greater than 0.
        /// </summary>
        public async Task<ReportModel> IncomeByRevenueCentreReport(DateTime pStartDate, DateTime pEndDate
          , int pRevenueCentreID, int pCategoryID, int pProductID)
        {
            mStart = pStartDate.Date;
            // Stretches the end to the last second of the chosen day, so an end date of any time
            // on a day becomes 23:59:59 that day and the <= @End filter keeps the whole day.
            mEnd = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<String> description = new List<String>();
            String header = "Income by Revenue Centres";
            description.Add("This report displays a list of all sale transactions (excluding Accommodation and Conference charges) which are effective between the user specified dates per revenue centre (as set up per Terminal). Use this report to measure your revenue for revenue groups.");
            description.Add("Items are grouped by products.");

            // A new sheet per run, so rows from an earlier call on this instance never carry over.
            mExcelView = new ClosedXML("Income by Revenue Centres");
            mCol = 1;
            mRow = 1;

            // Must finish before conversion, since the converter reads the filled mExcelView.
            await printRevenueCentreReport(pRevenueCentreID, pCategoryID, pProductID);

            // Passes the caller's original dates, not the widened mStart/mEnd, to the converter.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the header, queries the transactions and prints detail, subtotal and grand total
        /// rows; any failure is rethrown wrapped as "Could not run report".
        /// </summary>
        private async Task printRevenueCentreReport(
          int pRevenueCentreID, int pCategoryID, int pProductID)
        {
            // Header row layout: each column's width, alignment and format are set before its
            // title, then mCol++ moves on, giving columns 1 to 16 in this exact order; the total
            // column indexes further down depend on it.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, "Revenue Centre");
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Terminal Id");
            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Column 4 gets a date format, although the query already returns the effective date
            // as dd/MM/yyyy text.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Effective");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Category");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Sub Category");
            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setCellValue(mRow, mCol++, "Quantity");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Columns 10 to 15 use the sheet's currency format.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Cost Price / Unit (Excl.)");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Unit Price (Incl.)");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Unit Price (Excl.)");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Total Sales (Excl.)");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Total Sales (Incl.)");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Gross Profit (Excl.)");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Column 16 shows the fraction from getGpPercentage as a percentage, so 0.25 displays
            // as 25.00%.
            mExcelView.setColFormat(mCol, "0.00%");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Gross Profit % (Excl.)");
            // Move the cursor to row 2, column 1 for the first detail row.
            mRow++;
            mCol = 1;

            try
            {
                // Reader indexes used below follow the trailing index comments on each selected
                // column, so inserting or reordering a column shifts every reader[n] lookup.
                // Terminal is POSTerminalIDs when present, else TerminalID. The user name is
                // trimmed on the left so a missing first name leaves no leading space. Category
                // and sub category come from the sales tables when ProductTypeType is 1 and from
                // the main tables otherwise, and the join conditions make only one side match.
                // Example: Amount 115, Tax1 15, CostPrice 40, Quantity 2 gives AmountExcl 100,
                // GrossProfit 100 - 80 = 20, UnitPriceExcl 50.
                String SelectStr = "SELECT"
              + "      ISNULL(PR.Name, '< Unspecified >') AS RevenueCentreName" //0
              + "      ,CASE WHEN T.POSTerminalIDs IS NULL THEN T.TerminalID ELSE T.POSTerminalIDs END AS TerminalID" // 1
              + "      ,LTRIM(ISNULL(U.FirstName, '') + ' ' + ISNULL(U.LastName, '')) AS Users" // 2
              + "      ,FORMAT(T.DateEffective, 'dd/MM/yyyy') as DateEffective" // 3
              + "      ,T.ReservationId" //4
              + "      ,CASE WHEN T.ProductTypeType <> 1"
              + "        THEN PT.Name"
              + "        ELSE SPT.Name"
              + "      END AS Category" //5
              + "      ,CASE WHEN T.ProductTypeType <> 1"
              + "      THEN SC.Name"
              + "        ELSE SSC.Name"
              + "      END AS SubCategory" //6
              + "      ,ISNULL(P.Description, '') AS ProdName" //7
              + "      ,T.Quantity" //8
              + "      ,T.UnitPrice" //9
              + "      ,(T.Amount-T.Tax1) AS AmountExcl" //10
              + "      ,T.CostPrice" //11
              + "      ,(T.Amount - T.Tax1) - (T.CostPrice * T.Quantity) AS GrossProfit" //12
              + "      ,TX.Percentage" //13
              + "      ,P.IsTaxable" //14
              + "      ,((T.Amount - T.Tax1)) / T.Quantity AS UnitPriceExcl" //15
              + "      ,(T.Amount) AS Amount" // 16
              + "    FROM SdTransactions T WITH (NOLOCK) "
              + "    LEFT JOIN GarletorPOSRevenueCentres PR WITH (NOLOCK) ON PR.POSRevenueId = T.RevenueCentreID"
              + "    LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserId = T.UserId"
              + "    LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID"
              + "    LEFT JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = T.MainCategoryID AND T.ProductTypeType <> 1"
              + "    LEFT JOIN GarletorSalesProductTypes SPT WITH (NOLOCK) ON SPT.SalesProductTypeID = T.CategoryID AND T.ProductTypeType = 1"
              + "    LEFT JOIN GarletorSubCategories SC WITH (NOLOCK) ON SC.SubCategoryID = T.MainSubCategoryID AND T.ProductTypeType <> 1"
              + "    LEFT JOIN GarletorSalesSubCategories SSC WITH (NOLOCK) ON SSC.SalesSubCategoryID = T.SubCategoryID AND T.ProductTypeType = 1"
              + "    LEFT JOIN SxProductTypeTax PTT WITH (NOLOCK) ON PTT.ProductTypeID = T.CategoryID AND PTT.IsMainCategory = 0"
              + "    LEFT JOIN GarletorTaxes TX WITH (NOLOCK) ON TX.TaxID = PTT.TaxID"
              + "    WHERE T.DateEffective >= @Start AND T.DateEffective <= @End"
              + "      AND T.ProductId IS NOT NULL"
              + "      AND T.Cancel_TransactionId IS NULL";

                // Each optional filter appended here must be matched by the identically guarded
                // AddParameter call below, or the command gets an undeclared or unused parameter.
                // A centre id of 0 still filters.
                if (pRevenueCentreID > -1)
                {
                    SelectStr += " AND T.RevenueCentreID = @RevenueCentreID";
                }
                if (pCategoryID > 0)
                {
                    SelectStr += " AND T.CategoryID = @CategoryID";
                }
                else
                {
                    SelectStr += " AND T.ProductID IS NOT NULL";
                }
                if (pProductID > 0)
                {
                    SelectStr += " AND T.ProductID = @ProductID";
                }
                // Rows are ordered by centre id, but group breaks in the loop compare the centre
                // display name.
                SelectStr += " ORDER BY T.RevenueCentreID,T.POSTerminalIds,Category,SubCategory,T.DateEffective";

                // Running totals for the current revenue centre group; written as a subtotal row
                // and reset on each name change.
                decimal grandTotal = 0;
                decimal totalQty = 0;
                decimal totalUnitPriceIncl = 0;
                decimal totalUnitPriceExcl = 0;
                decimal totalMainExcl = 0;
                decimal totalMainIncl = 0;
                decimal totalCostPrice = 0;

                // Grand totals, fed only when a group's subtotal is written, so they stay 0 when
                // no rows are read.
                decimal GgrandTotal = 0;
                decimal GtotalQty = 0;
                decimal GtotalUnitPriceIncl = 0;
                decimal GtotalUnitPriceExcl = 0;
                decimal GtotalMainExcl = 0;
                decimal GtotalMainIncl = 0;
                decimal GtotalCostPrice = 0;

                // Sheet columns for subtotal cells, matching the header order: 8 Product holds the
                // label, 9 Quantity, 10 Cost, 11 and 12 unit prices, 13 and 14 sales, 15 Gross
                // Profit, 16 GP %.
                Int32 totalColTextIndex = 8;
                Int32 totalColAmountIndex = 15;
                Int32 totalColAmountQty = 9;
                Int32 totalColAmountCostPiceExcl = 10;
                Int32 totalColAmountUnitPriceIncl = 11;
                Int32 totalColAmountUnitPriceExcl = 12;
                Int32 totalColAmountTotalMainExcl = 13;
                Int32 totalColAmountTotalMainIncl = 14;
                Int32 totalColAmountGrossProfitPerc = 16;
                // False until the first group starts, so no empty subtotal is printed above the
                // first centre.
                Boolean printTotals = false;
                Boolean hasRows = false;
                // Name of the group being accumulated; starts empty so the first row always counts
                // as a change.
                String tempRevName = "";

                // The database handler is disposed at the end of this block, after the reader loop
                // finishes.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SelectStr);
                    DB.SetCommandTimeout(0);
                    // mEnd already ends at 23:59:59 of the end day, so @End includes that whole
                    // day.
                    DB.AddParameter("@Start", DbType.DateTime, mStart, ParameterDirection.Input);
                    DB.AddParameter("@End", DbType.DateTime, mEnd, ParameterDirection.Input);
                    if (pRevenueCentreID > -1)
                    {
                        DB.AddParameter("@RevenueCentreID", DbType.Int32, pRevenueCentreID, ParameterDirection.Input);
                    }
                    if (pCategoryID > 0)
                    {
                        DB.AddParameter("@CategoryID", DbType.Int32, pCategoryID, ParameterDirection.Input);
                    }
                    if (pProductID > 0)
                    {
                        DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
                    }
                    // Rows are streamed one at a time and written straight to the sheet; nothing
                    // is buffered.
                    DbDataReader reader = await DB.ExecuteReader(false);

                    // Each pass writes one detail row at mRow and adds its values to the current
                    // group's totals.
                    while (await reader.ReadAsync())
                    {
                        hasRows = true;
                        mCol = 1;

                        // An empty name becomes "< None >"; a null name already arrives as "<
                        // Unspecified >" from the query.
                        String RevGrpName = DBUtils.SQLObjectGetString(reader[0]) == "" ? "< None >" : DBUtils.SQLObjectGetString(reader[0]).Trim();
                        if (RevGrpName != tempRevName)
                        {
                            // Closes the previous group: writes its subtotal row, folds its totals
                            // into the grand totals, resets them, then skips a row so a blank line
                            // separates the groups.
                            if (printTotals)
                            {
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellAlignment(mRow, totalColTextIndex, XLDrawingHorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, totalColTextIndex, "Total: ");
                                mExcelView.setCellFormat(mRow, totalColAmountQty, "0");
                                mExcelView.setCellFormat(mRow, totalColAmountGrossProfitPerc, " 0.00 % ");
                                mExcelView.setCellValue(mRow, totalColAmountIndex, grandTotal);
                                mExcelView.setCellValue(mRow, totalColAmountQty, totalQty);
                                mExcelView.setCellValue(mRow, totalColAmountCostPiceExcl, totalCostPrice);
                                mExcelView.setCellValue(mRow, totalColAmountUnitPriceIncl, totalUnitPriceIncl);
                                mExcelView.setCellValue(mRow, totalColAmountUnitPriceExcl, totalUnitPriceExcl);
                                mExcelView.setCellValue(mRow, totalColAmountTotalMainExcl, totalMainExcl);
                                mExcelView.setCellValue(mRow, totalColAmountTotalMainIncl, totalMainIncl);
                                // GP % for the group is its gross profit total divided by its
                                // sales excluding tax.
                                mExcelView.setCellValue(mRow, totalColAmountGrossProfitPerc, getGpPercentage(grandTotal, totalMainExcl));

                                // Grand totals are added here and once more after the loop for the
                                // last group, so each group is counted exactly once.
                                GgrandTotal += grandTotal;
                                GtotalQty += totalQty;
                                GtotalCostPrice += totalCostPrice;
                                GtotalUnitPriceIncl += totalUnitPriceIncl;
                                GtotalUnitPriceExcl += totalUnitPriceExcl;
                                GtotalMainExcl += totalMainExcl;
                                GtotalMainIncl += totalMainIncl;

                                grandTotal = 0;
                                totalQty = 0;
                                totalCostPrice = 0;
                                totalUnitPriceIncl = 0;
                                totalUnitPriceExcl = 0;
                                totalMainExcl = 0;
                                totalMainIncl = 0;

                                // Two increments: one past the subtotal row and one blank spacer
                                // row before the next group's first detail row.
                                mRow++;
                                mRow++;
                            }
                            else { printTotals = true; }
                            tempRevName = RevGrpName;
                        }

                        // Reader indexes follow the SELECT order: 16 is the amount including tax,
                        // 10 the amount excluding tax, and 12 the gross profit, which is held in
                        // the variable named Amount.
                        Int32 ResId = DBUtils.SQLObjectGetId(reader[4]);
                        decimal ProdIncl = DBUtils.SQLObjectGetDecimal(reader[16]);
                        decimal ProdExcl = DBUtils.SQLObjectGetDecimal(reader[10]);
                        decimal Amount = DBUtils.SQLObjectGetDecimal(reader[12]);
                        decimal CostPrice = DBUtils.SQLObjectGetDecimal(reader[11]);
                        decimal taxPerc = DBUtils.SQLObjectGetDecimal(reader[13]);
                        Boolean taxable = DBUtils.SQLGetObjectBoolean(reader[14]);
                        decimal UnitPriceExcl = DBUtils.SQLObjectGetDecimal(reader[15]);
                        decimal quantity = DBUtils.SQLObjectGetDecimal(reader[8]);
                        decimal UnitPrice = DBUtils.SQLObjectGetDecimal(reader[9]);

                        mExcelView.setCellValue(mRow, mCol++, RevGrpName);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(reader[1]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(reader[2]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(reader[3]));
                        // A folio id of 0 or less is shown as an empty cell.
                        mExcelView.setCellValue(mRow, mCol++, ResId > 0 ? ResId.ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(reader[5]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(reader[6]));
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(reader[7]));
                        mExcelView.setCellValue(mRow, mCol++, quantity);
                        mExcelView.setCellValue(mRow, mCol++, CostPrice);
                        mExcelView.setCellValue(mRow, mCol++, UnitPrice);
                        mExcelView.setCellValue(mRow, mCol++, UnitPriceExcl);
                        mExcelView.setCellValue(mRow, mCol++, ProdExcl);
                        mExcelView.setCellValue(mRow, mCol++, ProdIncl);
                        mExcelView.setCellValue(mRow, mCol++, Amount);
                        // Row GP % is gross profit over sales excluding tax; for the example above
                        // 20 / 100 = 0.20, shown as 20.00%.
                        mExcelView.setCellValue(mRow, mCol++, getGpPercentage(Amount, ProdExcl));

                        // Unit price and cost columns are summed row by row as stored, not
                        // weighted by quantity.
                        totalQty = totalQty + quantity;
                        totalCostPrice = totalCostPrice + CostPrice;
                        totalUnitPriceIncl = totalUnitPriceIncl + UnitPrice;
                        totalUnitPriceExcl = totalUnitPriceExcl + UnitPriceExcl;
                        totalMainExcl = totalMainExcl + ProdExcl;
                        totalMainIncl = totalMainIncl + ProdIncl;

                        // grandTotal accumulates gross profit (reader[12]) and is written to
                        // column 15, Gross Profit.
                        grandTotal = grandTotal + Amount;
                        mRow++;
                    }
                } //using ends
                // The last group never sees a name change inside the loop, so its subtotal is
                // written here; skipped entirely when the query returned no rows.
                if (hasRows)
                {
                    // Cursor placed on the Product column for the label.
                    mCol = 8;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Total: ");
                    // After the label mCol is 9, so this sets the Quantity cell of the subtotal
                    // row to a whole-number format.
                    mExcelView.setCellFormat(mRow, mCol++, "0");

                    mExcelView.setCellValue(mRow, totalColAmountIndex, grandTotal);
                    mExcelView.setCellValue(mRow, totalColAmountQty, totalQty);
                    mExcelView.setCellValue(mRow, totalColAmountCostPiceExcl, totalCostPrice);
                    mExcelView.setCellValue(mRow, totalColAmountUnitPriceIncl, totalUnitPriceIncl);
                    mExcelView.setCellValue(mRow, totalColAmountUnitPriceExcl, totalUnitPriceExcl);
                    mExcelView.setCellValue(mRow, totalColAmountTotalMainExcl, totalMainExcl);
                    mExcelView.setCellValue(mRow, totalColAmountTotalMainIncl, totalMainIncl);
                    mExcelView.setCellValue(mRow, totalColAmountGrossProfitPerc, getGpPercentage(grandTotal, totalMainExcl));

                    GgrandTotal += grandTotal;
                    GtotalQty += totalQty;
                    GtotalCostPrice += totalCostPrice;
                    GtotalUnitPriceIncl += totalUnitPriceIncl;
                    GtotalUnitPriceExcl += totalUnitPriceExcl;
                    GtotalMainExcl += totalMainExcl;
                    GtotalMainIncl += totalMainIncl;
                }

                // The grand total row is always written, one row below the last subtotal, or at
                // row 3 with all zeros when there were no rows.
                mRow++;
                mCol = 8;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Grand Total :");
                // Again formats column 9, the grand total quantity, as a whole number.
                mExcelView.setCellFormat(mRow, mCol++, "0");

                mExcelView.setCellValue(mRow, totalColAmountIndex, GgrandTotal);
                mExcelView.setCellValue(mRow, totalColAmountQty, GtotalQty);
                mExcelView.setCellValue(mRow, totalColAmountCostPiceExcl, GtotalCostPrice);
                mExcelView.setCellValue(mRow, totalColAmountUnitPriceIncl, GtotalUnitPriceIncl);
                mExcelView.setCellValue(mRow, totalColAmountUnitPriceExcl, GtotalUnitPriceExcl);
                mExcelView.setCellValue(mRow, totalColAmountTotalMainExcl, GtotalMainExcl);
                mExcelView.setCellValue(mRow, totalColAmountTotalMainIncl, GtotalMainIncl);
                mExcelView.setCellValue(mRow, totalColAmountGrossProfitPerc, getGpPercentage(GgrandTotal, GtotalMainExcl));
            }
            catch (Exception e)
            {
                // Any failure from query building, database access or sheet writing surfaces as
                // this message, with the original exception kept as the inner exception.
                throw new Exception("Could not run report", e);
            }
        }

        /// <summary>
        /// Returns gross profit as a fraction of sales excluding tax, for the percent-formatted
        /// column 16.
        /// </summary>
        private decimal getGpPercentage(decimal pGpAmount, decimal pSalesExcl)
        {
            // A zero sales amount would divide by zero, so 0 is returned instead; a zero profit
            // yields 0 either way.
            if (pGpAmount == 0 || pSalesExcl == 0) { return 0; }
            // Example: profit 30 over sales 120 gives 0.25, displayed as 25.00%. A loss gives a
            // negative fraction.
            return (pGpAmount / pSalesExcl);
        }
    }
}
