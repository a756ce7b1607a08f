/*
 * Builds a spreadsheet report over a date range, with one column per day, a blank gap column and a
 * totals column. Rows list products, levies, payment types and expense types whose amounts over
 * the period add up to non-zero, followed by deposits applied and received, and the finished sheet
 * goes to Converter.ConvertFromExcel. Every print method writes through the shared cursor mRow and
 * mCol and the per-run totals arrays, so the sections must run in the order DepartmentalPerDay
 * calls them, each starting where the previous one left mRow. The per-product layout takes all its
 * amounts from one stored-procedure result, indexed by day, result column and ID. The other layout
 * runs one SUM query per item per day through getEffectiveDateAmount. Each deposit row comes from
 * one grouped query keyed by the day's offset from the start date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using static BelraBex.DBUtils;



namespace TorteBex.Transactions
{
    /// <summary>
    /// All methods to create the Sales per Day by Product Report
    /// </summary>
    public class PerDayByProduct
    {
        // const values for the columns
        private const int cProductColumn = 2;
        /// <summary>
        /// These three constants and cProductColumn name the result-set columns of the
        /// ProductPerDayReport tables that hold product, payment type, expense type and levy IDs,
        /// and indexDayAmounts keys on the same numbers 2 to 5. cProductColumn also serves as the
        /// first sheet column that holds a day, because column 1 carries the row labels.
        /// </summary>
        private const int cPaymentTypeColumn = 3;
        private const int cExpenseTypeColumn = 4;
        private const int cLevyColumn = 5;

        /// <summary>
        /// Sheet being filled; PerDayByProductReport creates a new one before any print method
        /// runs, so no rows from an earlier run on this instance are carried over.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by all print methods. A section reads mRow where the previous one
        /// left it and moves it on. mCol is set to 1 for a label, stepped once per day cell, then
        /// stepped once more to skip the gap column before the totals column.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Day-only bounds of the report with the time stripped. Loops run (mEndDate -
        /// mStartDate).Days + 1 times, so an end before the start produces no day columns at all.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Running totals indexed by the order in which rows are printed, not by position in the
        /// cache list. They are sized to the cache count plus one so that the query-based sections
        /// can store their grand total in the slot after the last printed row.
        /// </summary>
        private decimal[] mProductTotals;
        private decimal[] mProductTypeTotals;
        private decimal[] mLeviesTotals;
        private decimal[] mPaymentTotals;
        private decimal[] mExpenseTotals;
        /// <summary>
        /// Grand totals of the two deposit rows; DepartmentalPerDay sets them to zero and only
        /// their print methods add to them.
        /// </summary>
        private decimal mDepositsAppliedTotals;
        private decimal mDepositsReceivedTotals;
        /// <summary>
        /// When false, inactive products and inactive product types are left out of the report.
        /// </summary>
        private bool mIncInActive;

        /// <summary>
        /// The main method of this class, will extract all the information and places it in an excel sheet.
        /// </summary>
        /// <returns>A table with the information</returns>
        public async Task<Infrastructure.Common.Models.ReportModel> PerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
        {
            // The dates are truncated to midnight so that day arithmetic and the per-day
            // dictionary keys compare whole days.
            mIncInActive = pIncInActive;
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;
            List<string> description = new List<string>();
            string header = "Per Day by Product";
            description.Add("Departmental values for Products (summarised daily by product), Payments, Expenses and Deposits Applied and Received." +
                            (pIncInActive ? " (InActive products included)" : " (InActive products excluded)"));
            // The sheet is named Departmental; each call starts a new sheet instead of appending
            // to an earlier one.
            mExcelView = new ClosedXML("Departmental");

            // Only the per-product layout is requested here; DepartmentalPerDay fills mExcelView
            // completely before the conversion below reads it.
            await DepartmentalPerDay(true);
            // The untruncated arguments, not mStartDate and mEndDate, are passed on as the report
            // period.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Creates the report to include the sales by products per day document.
        /// </summary>
        /// <param name="pIsPerProduct">Is per product display</param>
        /// <returns>awaitable task</returns>
        private async Task DepartmentalPerDay(bool pIsPerProduct)
        {
            // Lays out the header row of day columns and the totals column, then runs the sections
            // in a fixed order on which the shared cursor depends; iter walks the days for the
            // header only.
            DateTime iter = mStartDate;
            // The deposit totals must start at zero, because their print methods only add to them
            // and then test them for non-zero.
            mDepositsAppliedTotals = mDepositsReceivedTotals = 0.0M;
            if (pIsPerProduct)
            {
                // Only the totals array for the chosen layout is allocated, with one slot beyond
                // the cache count.
                if (SdlCache.Products != null) mProductTotals = new decimal[SdlCache.Products.Count + 1];
            }
            else
            {
                if (SdlCache.ProductTypes != null)
                    mProductTypeTotals = new decimal[SdlCache.ProductTypes.Count + 1];
            }

            // New arrays for each run mean no running totals survive from an earlier report on the
            // same instance.
            if (SdlCache.Levies != null) mLeviesTotals = new decimal[SdlCache.Levies.Count + 1];
            if (SdlCache.PaymentTypes != null) mPaymentTotals = new decimal[SdlCache.PaymentTypes.Count + 1];
            if (SdlCache.ExpenseTypes != null) mExpenseTotals = new decimal[SdlCache.ExpenseTypes.Count + 1];
            // Row 1 is the header row and day columns begin at column 2, the same number used as
            // cProductColumn.
            mRow = 1;
            mCol = cProductColumn;

            // Column 1 holds the row labels, so it is made bold, text-formatted with "@" and 19
            // wide.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColFontBold(1);
            mExcelView.setColFormat(1, "@");
            mExcelView.setColWidth(1, 19);
            // One header cell per day, both ends included; three days put dates in columns 2 to 4
            // and leave mCol at 5.
            while (iter <= mEndDate)
            {
                printPerDayDate(iter);
                iter = iter.AddDays(1);
            }
            // add column for totals
            int tmpRow = mRow;
            // This step leaves one blank gap column, so with three days the Totals header goes in
            // column 6. Every data row makes the same step after its last day, so its total lands
            // under this header.
            mCol++;
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontBold(mCol);
            mExcelView.setCellValue(mRow, mCol, "Totals");

            //-------------------------------- Products -------------------------------//
            if (pIsPerProduct)
            {
                // In the per-product layout, products, levies, payments and expenses all come from
                // this single call; the other layout fetches each section separately.
                await printProductsPerDay(mStartDate, mEndDate);
            }
           
            else
            {
                //------------------------- Product Types --------------------------------//
                await printProductTypesPerDay(mStartDate, mEndDate);

                //------------------------------- Levies ---------------------------------//
                await printLevyPerDay(mStartDate, mEndDate, pIsPerProduct);

                //----------------------------- Payments ---------------------------------//
                await printPaymentTypesPerDay(mStartDate, mEndDate, pIsPerProduct);

                //------------------------------ Expenses --------------------------------//
                await printExpenseTypesPerDay(mStartDate, mEndDate, pIsPerProduct);
            }

            //------------------------- Deposits Applied --------------------------------//
            await printDepositsAppliedPerDay(mStartDate, mEndDate);

            //------------------------- Deposits Received -------------------------------//
            await printDepositsReceivedPerDay(mStartDate, mEndDate);


            // tmpRow was taken while mRow was still 1, so both branches put the cursor back on the
            // header row. mCol is then stepped once more from wherever the last section left it.
            if (pIsPerProduct)
            {
                mRow = tmpRow;
            }
            else
            {
                mRow = 1;
            }
            mCol++;
        }


        /// <summary>
        /// Prints the date out on the document.
        /// </summary>
        /// <param name="pDate">Date to print</param>
        private void printPerDayDate(DateTime pDate)
        {
            // Writes one header date at the cursor and advances the column. The cell gets a
            // day/month/year format and bold font, the column is right-aligned and 16 wide, and
            // the value written is the string from DateTime.ToString().
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
            mExcelView.setCellFontBold(mRow, mCol);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol, pDate.ToString());
            mCol++;

        }

        /// <summary>
        /// Prints the product amounts per day for the specified dates.
        /// </summary>
        /// <param name="pStartDate">Date to start displaying</param>
        /// <param name="pEndDate">End date of period</param>
        /// <returns>awaitable task</returns>
        private async Task printProductsPerDay(DateTime pStartDate, DateTime pEndDate)
        {
            // Writes four blocks in turn: products, levies, payment types and expense types. Each
            // block has one row per item with a non-zero period sum, followed by a total row of
            // SUM formulas. columnIndex counts printed rows within a block, and firstCollapseRow
            // marks the block's first row for those formulas.
            int columnIndex = 0, firstCollapseRow;
            decimal amount = default(decimal);
            // The stored procedure receives the truncated day bounds as @StartDate and @EndDate.
            List<DBParam> parametersList = new List<DBParam>();
            List<decimal> products = new List<decimal>();
            List<decimal> levies = new List<decimal>();
            List<decimal> payments = new List<decimal>();
            List<decimal> expenseTypes = new List<decimal>();

            DBParam parameter = new DBParam();
            parameter.Name = "@StartDate";
            parameter.DBType = DbType.DateTime;
            parameter.Value = pStartDate;
            parametersList.Add(parameter);

            DBParam p = new DBParam();
            p.Name = "@EndDate";
            p.DBType = DbType.DateTime;
            p.Value = pEndDate;
            parametersList.Add(p);

            DataSet dataSet = await HelperClass.GetDataSetStoredProcedure2("ProductPerDayReport", parametersList);

            // Turns the result into a lookup from (day, result column, ID) to amount, so each cell
            // below costs a dictionary hit rather than a query.
            Dictionary<(DateTime day, int column, int id), object> dayAmounts = indexDayAmounts(dataSet);
            
            // Data starts on row 2, directly under the header row.
            mRow = 2;
            firstCollapseRow = mRow;
            foreach (SdhProductModel currentProduct in SdlCache.Products)
            {
                // Inactive products are skipped unless the report was asked to include them.
                if (mIncInActive || currentProduct.IsActive)
                {
                    mCol = cProductColumn;
                    // The slot for the next printed row is cleared before it accumulates.
                    mProductTotals[columnIndex] = 0;
                    

                    // Builds one amount per day and uses 0 where the result has no entry for this
                    // product on that day, so with three days the list always holds three values.
                    for (int amountIndex = 0; amountIndex <= (mEndDate - mStartDate).Days; amountIndex++)
                    {
                        Dictionary<(DateTime day, int column, int id), object> tmpD = dayAmounts;
                        DateTime tmpDay = pStartDate.AddDays(amountIndex);
                        if (tryGetDayAmount(tmpD, tmpDay.Date, cProductColumn, currentProduct.ProductID, out amount))
                        {
                            products.Add(amount);
                        }
                        else
                            products.Add(0);
                    }
                    // A product whose daily amounts add up to zero is not printed, even when
                    // single days are non-zero, such as +5 on one day and -5 on another. Its row
                    // and totals slot are then reused by the next product.
                    if (products.Sum() != 0)
                    {
                        mCol = 1;
                        // Names shorter than three characters are followed by " - " and the
                        // product's description.
                        if (currentProduct.Name.Length >= 3)
                            mExcelView.setCellValue(mRow, mCol, currentProduct.Name);
                        else
                            mExcelView.setCellValue(mRow, mCol, currentProduct.Name + " - " + currentProduct.Description);
                        mCol++;
                        // Day values fill columns 2 onward in the same order as the header dates,
                        // and each one is added to this row's total.
                        foreach (decimal val in products)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, val);
                            mCol++;
                            mProductTotals[columnIndex] += val;
                        }
                        // Skips the gap column so that the bold row total lands under the Totals
                        // header.
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFontBold(mRow, mCol);
                        mExcelView.setCellValue(mRow, mCol, mProductTotals[columnIndex]);
                        // columnIndex and mRow advance only for printed rows, which keeps the
                        // block contiguous.
                        columnIndex++;
                        mRow++;
                    }
                    // The buffer is shared across products, so it is emptied whether or not the
                    // row was printed.
                    products.Clear();
                }

            }
            // The block total appears only when the printed product totals add up to non-zero.
            // Each day cell sums its own column from the block's first row to the row above, so
            // with products on rows 2 to 4 it covers rows 2 to 4.
            if (mProductTotals.Sum() != 0)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Total Products");
                mCol++;
                for (int day = 0; day <= (mEndDate - mStartDate).Days; day++)
                {
                    mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(firstCollapseRow, mCol)
                        + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mCol++;
                }
                // After the last day the gap column is skipped, and the totals column gets a SUM
                // over the per-product totals above it.
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellFontBold(mRow, mCol);
                mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(firstCollapseRow, mCol)
                    + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");

                //move to new row to add levies
                mRow++;
                // Together with the step above, this leaves one blank row before the levies block.
                mRow++;
            }

            // get the levies paid per day, if none exist don't display the total or any rows
            firstCollapseRow = mRow;
            // firstCollapseRow now marks the first row of the levies block, and columnIndex
            // restarts so that mLeviesTotals fills from slot 0.
            columnIndex = 0;
            // Levies are not filtered by any active flag, and their IDs are looked up in result
            // column 5.
            foreach (LevyInfo currentLevy in SdlCache.Levies)
            {
                {
                    mCol = cProductColumn;
                    mLeviesTotals[columnIndex] = 0;
                    for (int amountIndex = 0; amountIndex <= (mEndDate - mStartDate).Days; amountIndex++)
                    {
                        Dictionary<(DateTime day, int column, int id), object> tmpD = dayAmounts;
                        DateTime tmpDay = pStartDate.AddDays(amountIndex);
                        if (tryGetDayAmount(tmpD, tmpDay.Date, cLevyColumn, currentLevy.mLevyID, out amount))
                        {
                            levies.Add(amount);
                        }
                        else
                            levies.Add(0);
                    }
                    // The same zero-sum rule applies as for products: a levy row is written only
                    // if its daily amounts add up to non-zero.
                    if (levies.Sum() != 0)
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, currentLevy.mName);
                        mCol++;
                        foreach (decimal val in levies)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, val);
                            mCol++;
                            mLeviesTotals[columnIndex] += val;
                        }
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFontBold(mRow, mCol);
                        mExcelView.setCellValue(mRow, mCol, mLeviesTotals[columnIndex]);
                        columnIndex++;
                        mRow++;
                    }
                    levies.Clear();
                }
            }
            // If no levy row was printed, every slot is 0 and neither the total row nor the blank
            // row is added, so the payments block starts on the same row.
            if (mLeviesTotals.Sum() != 0)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Total Levies");
                mCol++;
                for (int day = 0; day <= (mEndDate - mStartDate).Days; day++)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(firstCollapseRow, mCol)
                                                                   + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                    mExcelView.setCellFontBold(mRow, mCol);
                    mCol++;
                }
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellFontBold(mRow, mCol);
                mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(firstCollapseRow, mCol)
                                                               + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");

                mRow++;
                mRow++;
            }

            firstCollapseRow = mRow;
            columnIndex = 0;
            // Payment types are looked up in result column 3 and follow the same row, total and
            // spacing pattern as levies.
            foreach (SdlPaymentTypeModel paymentType in SdlCache.PaymentTypes)
            {
                {
                    mCol = cProductColumn;
                    mPaymentTotals[columnIndex] = 0;
                    for (int amountIndex = 0; amountIndex <= (mEndDate - mStartDate).Days; amountIndex++)
                    {
                        Dictionary<(DateTime day, int column, int id), object> tmpD = dayAmounts;
                        DateTime tmpDay = pStartDate.AddDays(amountIndex);
                        if (tryGetDayAmount(tmpD, tmpDay.Date, cPaymentTypeColumn, paymentType.PaymentTypeID, out amount))
                        {
                            payments.Add(amount);
                        }
                        else
                            payments.Add(0);
                    }
                    if (payments.Sum() != 0)
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, paymentType.Name);
                        mCol++;
                        foreach (decimal val in payments)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, val);
                            mCol++;
                            mPaymentTotals[columnIndex] += val;
                        }
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFontBold(mRow, mCol);
                        mExcelView.setCellValue(mRow, mCol, mPaymentTotals[columnIndex]);
                        columnIndex++;
                        mRow++;
                    }
                    payments.Clear();
                }

            }

            // Total row for payments, written on the same terms as the levy total above.
            if (mPaymentTotals.Sum() != 0)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Total Payments");
                mCol++;
                for (int day = 0; day <= (mEndDate - mStartDate).Days; day++)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(firstCollapseRow, mCol)
                                                                   + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                    mExcelView.setCellFontBold(mRow, mCol);
                    mCol++;
                }
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellFontBold(mRow, mCol);
                mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(firstCollapseRow, mCol)
                                                               + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                mRow++;
                mRow++;
            }


            firstCollapseRow = mRow;
            columnIndex = 0;
            // Expense types are looked up in result column 4 and also follow the same pattern.
            foreach (SdlExpenseTypeModel expenseType in SdlCache.ExpenseTypes)
            {
                {
                    mCol = cProductColumn;
                    mExpenseTotals[columnIndex] = 0;
                    for (int amountIndex = 0; amountIndex <= (mEndDate - mStartDate).Days; amountIndex++)
                    {
                        Dictionary<(DateTime day, int column, int id), object> tmpD = dayAmounts;
                        DateTime tmpDay = pStartDate.AddDays(amountIndex);
                        if (tryGetDayAmount(tmpD, tmpDay.Date, cExpenseTypeColumn, expenseType.ExpenseTypeID, out amount))
                        {
                            expenseTypes.Add(amount);
                        }
                        else
                            expenseTypes.Add(0);
                    }
                    if (expenseTypes.Sum() != 0)
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, expenseType.Name);
                        mCol++;
                        foreach (decimal val in expenseTypes)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, val);
                            mCol++;
                            mExpenseTotals[columnIndex] += val;
                        }
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFontBold(mRow, mCol);
                        mExcelView.setCellValue(mRow, mCol, mExpenseTotals[columnIndex]);
                        columnIndex++;
                        mRow++;
                    }
                    expenseTypes.Clear();
                }

            }

            // Unlike the earlier blocks, no blank row is added after the expense total here; the
            // steps at the end of the method handle that spacing.
            if (mExpenseTotals.Sum() != 0)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Expense Types Total");
                mCol++;
                for (int day = 0; day <= (mEndDate - mStartDate).Days; day++)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(firstCollapseRow, mCol)
                                                                   + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                    mExcelView.setCellFontBold(mRow, mCol);
                    mCol++;
                }
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellFontBold(mRow, mCol);
                mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(firstCollapseRow, mCol)
                                                               + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
            }
            // Moves the cursor below the last written row. The deposit methods step mRow once more
            // before writing, so at least one blank row always separates them from this block.
            mCol = cProductColumn;
            mRow++;
        }

        /// <summary>
        /// Populates a dictionary of amounts. Dictionary Key: Date, column, ID (of specified column); Value: the amount.
        /// </summary>
        /// <param name="pDataSet">The dataset retrieved from the stored procedure</param>
        private static Dictionary<(DateTime day, int column, int id), object> indexDayAmounts(DataSet pDataSet)
        {
            // Expects tables whose rows carry the amount in column 0, a date in column 1 and IDs
            // in columns 2 to 5. Each non-null ID cell becomes a key (day, column, ID) mapped to
            // that row's amount, so a row carrying both a product ID and a levy ID is indexed
            // under both.
            Dictionary<(DateTime, int, int), object> tmpDayAmounts = new Dictionary<(DateTime, int, int), object>();
            // Tracks days already indexed; a later table whose first row has the same day is
            // ignored entirely.
            HashSet<DateTime> addedDays = new HashSet<DateTime>();
            int[] columns = { 2, 3, 4, 5 };
            foreach (DataTable table in pDataSet.Tables)
            {
                // An empty table has no first row to take a date from, so it is skipped.
                if (table.Rows.Count == 0)
                    continue;
                // The day comes from the first row only and is applied to every row of the table.
                DateTime day = SQLObjectGetDateTime(table.Rows[0].ItemArray[1]).Date;
                if (!addedDays.Add(day))
                    continue;
                foreach (DataRow row in table.Rows)
                {

                    foreach (int column in columns)
                    {
                        // A null ID means the row does not belong to that category.
                        if (row[column] == DBNull.Value)
                        {
                            continue;
                        }
                        (DateTime day, int column, int id) index = (day, column, (int)row[column]);

                        // If the same key appears twice, the first amount is kept and later ones
                        // are dropped, not added together.
                        if (!tmpDayAmounts.ContainsKey(index))
                        {
                            // The amount is stored boxed and later unboxed as decimal, so column 0
                            // must hold a decimal value, just as the ID columns must hold int for
                            // the cast above.
                            tmpDayAmounts.Add(index, row[0]);
                        }
                    }
                }
            }
            return tmpDayAmounts;
        }

        /// <summary>
        /// Tries to retrieve an amount from the dictionary index.
        /// </summary>
        /// <param name="pDayAmounts">The dictionary created from the stored procedure result date set,
        /// using indexDayAmounts().</param>
        /// <param name="pDay">The day</param>
        /// <param name="pColumn">The column (Product, levy, payment, or expense type)</param>
        /// <param name="pID">The Product/levy/payment/expense ID</param>
        /// <param name="pAmount">The amount</param>
        /// <returns>True if successful false if not.</returns>
        private static bool tryGetDayAmount(
            Dictionary<(DateTime day, int column, int id), object> pDayAmounts, DateTime pDay, int pColumn, int pID, out decimal pAmount)
        {
            // On a miss pAmount is 0, which the callers also write as that day's value.
            pAmount = default(decimal);
            if (!pDayAmounts.TryGetValue((pDay, pColumn, pID), out object amount))
                return false;
            // Unboxing requires the stored object to be a decimal; any other type throws
            // InvalidCastException.
            pAmount = (decimal)amount;
            return true;
        }


        /// <summary>
        /// Sets the product types info on the excel document.
        /// </summary>
        /// <param name="pStartDate">Date to start displaying</param>
        /// <param name="pEndDate">End date of period</param>
        /// <returns>awaitable task</returns>
        private async Task printProductTypesPerDay(DateTime pStartDate, DateTime pEndDate)
        {
            // In the query-based layout, one SUM query is run for each product type and each day,
            // so 10 types over 7 days make 70 queries. Nothing is written if either cache list is
            // null.
            if (SdlCache.ProductTypes != null && SdlCache.Products != null)
            {
                // startRow records where the block begins. Rows are written after a pre-increment,
                // so the first one is startRow + 1.
                int columnIndex = 0, startRow;
                string query = "";
                decimal amount = 0, totalRowAmount = 0, productTypeAmount = 0;
                startRow = mRow;
                List<decimal> amounts = new List<decimal>();
                foreach (SdhProductTypeModel ProdT in SdlCache.ProductTypes)
                {
                    if (mIncInActive || ProdT.IsActive)
                    {
                        productTypeAmount = 0;
                        for (DateTime date = pStartDate; date <= pEndDate; date = date.AddDays(1))
                        {
                            // A transaction counts for this type if it has no category and its
                            // product's type matches, or if its category equals the type ID. The
                            // IN subquery is left open here so that the optional active filter can
                            // go in before the closing parenthesis.
                            query = "AND SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " +
                                    ProdT.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + ProdT.ProductTypeID + ")))";

                            if (!mIncInActive)
                            {
                                // Placed before the closing parenthesis, so this condition is part
                                // of the subquery.
                                query += " AND IsActive =" + DatabaseHandler.SQLBoolean(true);
                            }
                            query += ")";

                            // Start and end are the same day, and getEffectiveDateAmount widens
                            // the end to the last second of that day.
                            amount = await getEffectiveDateAmount(date, date, query);
                            productTypeAmount += amount;
                            // totalRowAmount gathers every type and day, including rows that end
                            // up unprinted. Those rows add up to zero, so it equals the sum of the
                            // printed rows.
                            totalRowAmount += amount;
                            amounts.Add(amount);
                        }
                        // A type row is written only when its daily amounts add up to non-zero.
                        if (amounts.Sum() != 0)
                        {
                            mCol = 1;
                            mRow++;
                            mExcelView.setCellValue(mRow, mCol, ProdT.Name);
                            mCol++;
                            foreach (decimal val in amounts)
                            {
                                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, mCol, val);
                                mCol++;
                            }

                            // The row total goes into the slot for this printed row; in this
                            // layout the total cell is not bold, unlike the per-product rows.
                            mProductTypeTotals[columnIndex] += productTypeAmount;
                            mCol++;
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, mProductTypeTotals[columnIndex]);
                            columnIndex++;
                        }
                        amounts.Clear();
                    }
                }
                // The total row's day cells are SUM formulas over startRow + 1 to the row above,
                // while its totals column holds the computed number rather than a formula.
                if (totalRowAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, "Total Products");
                    mCol++;
                    for (int day = 0; day <= (mEndDate - mStartDate).Days; day++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol)
                                                                       + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }
                    // The grand total takes the slot after the last printed row, which is what the
                    // spare array slot is for.
                    mProductTypeTotals[columnIndex] += totalRowAmount;
                    columnIndex++;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                    // Leaves mRow on the row after the total; the next section pre-increments,
                    // which leaves a blank row in between.
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Sets the Levies info on the excel document.
        /// </summary>
        /// <param name="pStartDate">Date to start displaying</param>
        /// <param name="pEndDate">End date of period</param>
        /// <returns>awaitable task</returns>
        private async Task printLevyPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            // Same layout as printProductTypesPerDay, applied to levies: transactions are filtered
            // by LevyID, with no active flag, and one query runs per levy per day.
            int columnIndex = 0, startRow;
            string query = "";
            decimal amount = 0, totalRowAmount = 0, levyamount = 0;
            startRow = mRow;
            List<decimal> amounts = new List<decimal>();

            if (SdlCache.Levies != null)
            {
                foreach (LevyInfo Levy in SdlCache.Levies)
                {
                    levyamount = 0;
                    for (DateTime date = pStartDate; date <= pEndDate; date = date.AddDays(1))
                    {
                        query = " AND SdTransactions.LevyID = " + Levy.mLevyID;

                        amount = await getEffectiveDateAmount(date, date, query);
                        levyamount += amount;
                        totalRowAmount += amount;
                        amounts.Add(amount);
                    }
                    if (amounts.Sum() != 0)
                    {
                        mRow++;
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, Levy.mName);
                        mCol++;
                        foreach (decimal val in amounts)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, val);
                            mCol++;
                        }
                        // Levy rows accumulate into mLeviesTotals by printed-row index.
                        mLeviesTotals[columnIndex] += levyamount;
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        // The totals cell goes in the column after the gap, and the post-increment
                        // moves mCol past it.
                        mExcelView.setCellValue(mRow, mCol++, mLeviesTotals[columnIndex]);
                        columnIndex++;
                    }
                    amounts.Clear();
                }
                if (totalRowAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, "Total Levies");
                    mCol++;
                    for (int day = 0; day <= (mEndDate - mStartDate).Days; day++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol)
                                                                       + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }
                    // Here the grand total is assigned rather than added. The slot is untouched
                    // since the array was created for this run, so the result is the same.
                    mLeviesTotals[columnIndex] = totalRowAmount;
                    columnIndex++;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Sets the payment types info on the excel document.
        /// </summary>
        /// <param name="pStartDate">Date to start displaying</param>
        /// <param name="pEndDate">End date of period</param>
        /// <returns>awaitable task</returns>
        private async Task printPaymentTypesPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            // Payment types follow the same pattern, with transactions filtered by PaymentTypeID
            // and one query per type per day.
            int columnIndex = 0, startRow;
            string query = "";
            decimal amount = 0, totalRowAmount = 0, paymentamount = 0;
            startRow = mRow;
            List<decimal> amounts = new List<decimal>();

            if (SdlCache.PaymentTypes != null)
            {
                foreach (SdlPaymentTypeModel PayT in SdlCache.PaymentTypes)
                {
                    paymentamount = 0;
                    for (DateTime date = pStartDate; date <= pEndDate; date = date.AddDays(1))
                    {
                        query = " AND SdTransactions.PaymentTypeID = " + PayT.PaymentTypeID;

                        amount = await getEffectiveDateAmount(date, date, query);
                        paymentamount += amount;
                        totalRowAmount += amount;
                        amounts.Add(amount);
                    }
                    if (amounts.Sum() != 0)
                    {
                        mRow++;
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, PayT.Name);
                        mCol++;
                        foreach (decimal val in amounts)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, val);
                            mCol++;
                        }
                        // Accumulates into the slot of this printed row, then writes that total
                        // after the gap column.
                        mPaymentTotals[columnIndex] += paymentamount;
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol++, mPaymentTotals[columnIndex]);
                        columnIndex++;
                    }
                    amounts.Clear();
                }
                if (totalRowAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, "Total Payments");
                    mCol++;
                    for (int day = 0; day <= (mEndDate - mStartDate).Days; day++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol)
                                                                       + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }
                    mPaymentTotals[columnIndex] += totalRowAmount;
                    columnIndex++;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Sets the expense types info on the excel document.
        /// </summary>
        /// <param name="pStartDate">Date to start displaying</param>
        /// <param name="pEndDate">End date of period</param>
        /// <returns>awaitable task</returns>
        private async Task printExpenseTypesPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            // Expense types follow the same pattern, filtered by ExpenseTypeID; the label of their
            // total row ends in a space.
            int columnIndex = 0, startRow;
            string query = "";
            decimal amount = 0, totalRowAmount = 0, expenseTypeAmount = 0;
            startRow = mRow;
            List<decimal> amounts = new List<decimal>();


            if (SdlCache.ExpenseTypes != null)
            {
                foreach (SdlExpenseTypeModel ExpT in SdlCache.ExpenseTypes)
                {
                    expenseTypeAmount = 0;
                    for (DateTime date = pStartDate; date <= pEndDate; date = date.AddDays(1))
                    {
                        query = " AND SdTransactions.ExpenseTypeID = " + ExpT.ExpenseTypeID;

                        amount = await getEffectiveDateAmount(date, date, query);
                        expenseTypeAmount += amount;
                        totalRowAmount += amount;
                        amounts.Add(amount);
                    }
                    if (amounts.Sum() != 0)
                    {
                        mRow++;
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, ExpT.Name);
                        mCol++;
                        foreach (decimal val in amounts)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, val);
                            mCol++;
                        }
                        // Accumulates into the slot of this printed row, then writes it after the
                        // gap column without bold.
                        mExpenseTotals[columnIndex] += expenseTypeAmount;
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, mExpenseTotals[columnIndex]);
                        columnIndex++;
                    }
                    amounts.Clear();
                }
                if (totalRowAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, "Total Expenses ");
                    mCol++;

                    for (int day = 0; day <= (mEndDate - mStartDate).Days; day++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol)
                                                                       + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }
                    mExpenseTotals[columnIndex] += totalRowAmount;
                    columnIndex++;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Used to find the amounts per day that had a balance applied to them, from the start date entered to the end date.
        /// The method then inserts the amounts into the excel sheet.
        /// </summary>
        /// <param name="pStartDate">Date to start filtering</param> 
        /// <param name="pEndDate">Date to stop filtering</param>
        /// <returns>awaitable task</returns>
        private async Task printDepositsAppliedPerDay(DateTime pStartDate, DateTime pEndDate)
        {
            // Deposits applied are grouped by effective date; one grouped query covers the whole
            // range, and the loop turns it into one amount per day.
            decimal depositApplied;
            List<decimal> amounts = new List<decimal>();
            Dictionary<int, decimal> day_amounts = await getDepositAmountsPerDay(pStartDate, pEndDate, "DateEffective");

            //Go through each day in between both dates (including both the start and end date)
            for (DateTime currentDate = pStartDate; currentDate <= pEndDate; currentDate = currentDate.AddDays(1))
            {
                // The key is the day's offset from the start, so the start day is 0 and the third
                // day is 2. This matches DATEDIFF(DAY, @StartDate, ...) in the query, and days
                // without a row count as 0.
                depositApplied = day_amounts.TryGetValue((currentDate - pStartDate).Days, out decimal amount) ? amount : 0;
                amounts.Add(depositApplied); //Add the amount of the day to the list
            }

            if (amounts.Sum() != 0)
            {
                // The pre-increment puts this row below the last row of the previous section.
                mRow++;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Deposits Applied");
                mCol++;

                //Iterate through each amount of the days
                foreach (decimal val in amounts)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat()); //Set the cell format
                    mExcelView.setCellValue(mRow, mCol, val); //Set the value in the correct cell
                    mCol++;
                    // The total only collects this row's amounts, so it ends up non-zero exactly
                    // when the row was printed.
                    mDepositsAppliedTotals += val;

                }
            }
            amounts.Clear();

            // Relies on mCol still sitting just after the last day column; one step skips the gap,
            // so the total lands under the Totals header. This cell is not bold.
            if (mDepositsAppliedTotals != 0)
            {
                // Go to next cell to the right to determine the total for all days
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, mDepositsAppliedTotals);
                mRow++;
            }
        }


        /// <summary>
        /// Used to find the amounts per day that were received, from the start date entered to the end date. 
        /// The method then inserts the amounts into the excel sheet.
        /// </summary>
        /// <param name="pStartDate">Date to start filtering</param> 
        /// <param name="pEndDate">Date to stop filtering</param>
        /// <returns>awaitable task</returns>
        private async Task printDepositsReceivedPerDay(DateTime pStartDate, DateTime pEndDate)
        {
            decimal depositReceived;
            List<decimal> amounts = new List<decimal>();
            // Deposits received are grouped by creation date instead of effective date; the rest
            // mirrors the applied row.
            Dictionary<int, decimal> dayAmounts = await getDepositAmountsPerDay(pStartDate, pEndDate, "DateCreated");

            //Go through each day in between both dates (including both the start and end date)
            for (DateTime currentDate = pStartDate; currentDate <= pEndDate; currentDate = currentDate.AddDays(1))
            {
                depositReceived = dayAmounts.TryGetValue((currentDate - pStartDate).Days, out decimal amount) ? amount : 0;
                amounts.Add(depositReceived); //Add the amount of the day to the list
            }

            // The row is written only if the day amounts add up to non-zero.
            if (amounts.Sum() != 0)
            {
                mRow++;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Deposits Received");
                mCol++;

                foreach (decimal val in amounts)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat()); //Set the cell format
                    mExcelView.setCellValue(mRow, mCol, val); //Set the value in the correct cell
                    mCol++;
                    mDepositsReceivedTotals += val;

                }
            }
            amounts.Clear();

            // As above, this is non-zero only when the row was printed, and the total goes after
            // the gap column.
            if (mDepositsReceivedTotals != 0)
            {
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, mDepositsReceivedTotals);
                mRow++;
            }
        }

        /// <summary>
        /// Determines the amount that was being sold for that day ,in other words, the effective date.
        /// </summary>
        /// <param name="pStartDate">Date to start calculation</param>
        /// <param name="pEndDate">Date to end calculation</param>
        /// <param name="pWhere">Extra requirements used in the SqlQuery</param>
        /// <returns>Sales amount</returns>
        private async Task<decimal> getEffectiveDateAmount(DateTime pStartDate, DateTime pEndDate, string pWhere)
        {
            // Returns the sum of non-cancelled transaction amounts for the active venue whose
            // effective date lies in the range, narrowed further by pWhere. pWhere is appended as
            // raw SQL and must begin with AND.
            decimal amount = 0;

            // Change the end date time to the end of the day
            DateTime tmpDate = pEndDate.Date;
            // The end becomes the last whole second of the end day, so a day D runs until D
            // 23:59:59.
            tmpDate = tmpDate.AddDays(1);
            pEndDate = tmpDate.AddSeconds(-1);
            try
            {
                // The date bounds are passed as parameters, while the venue ID and pWhere are
                // concatenated into the text.
                string query = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) "
                               + " WHERE SdTransactions.DateEffective >= @StartDate"
                               + " AND SdTransactions.DateEffective <= @EndDate"
                               + " AND SdTransactions.Cancel_TransactionID IS NULL"
                               + " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID + " " + pWhere;

                List<DBParam> ParamList = new List<DBParam>();
                DBParam parameter = new DBParam();
                parameter.Name = "@StartDate";
                parameter.DBType = DbType.DateTime;
                parameter.Value = pStartDate.Date;
                ParamList.Add(parameter);

                parameter = new DBParam();
                parameter.Name = "@EndDate";
                parameter.DBType = DbType.DateTime;
                parameter.Value = pEndDate;
                ParamList.Add(parameter);

                DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, ParamList));
                // The SUM query yields a single row, whose value is read through
                // SQLObjectGetDecimal.
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    amount = SQLObjectGetDecimal(dataRow[0]);
                }
            }
            catch (Exception ex)
            {
                // Rethrown with the same message, with the caught exception kept as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
            return amount;
        }

        /// <summary>
        /// Gets the balance amounts per day
        /// </summary>
        /// <param name="pStartDate">Date to start counting</param>
        /// <param name="pEndDate">Date to end counting</param>
        /// <param name="pDateColumn">the dateEffective or dateCreatedOn specified by the report buttons</param>
        /// <returns>The deposit amounts per day index</returns>
        private async Task<Dictionary<int, decimal>> getDepositAmountsPerDay(DateTime pStartDate, DateTime pEndDate, string pDateColumn)
        {
            // Returns a map from day offset (0 for the start day) to that day's summed deposit
            // amounts, containing only offsets that have rows. pDateColumn is concatenated into
            // the SQL as a column of SdTransactions, so it must be a plain column name such as
            // DateEffective or DateCreated.
            Dictionary<int, decimal> amounts = new Dictionary<int, decimal>();
            string col_name = "SdTransactions." + pDateColumn;

            try
            {
                // The inner query tags each transaction with its day offset from @StartDate and
                // filters by date range, cancellation, venue and the deposit condition from
                // GetIsDepositString. The outer query then sums the amounts per offset.
                string Query = "SELECT X.DayIndex, SUM(X.Amount) FROM (" +
                               "SELECT DATEDIFF(DAY, @StartDate, " + col_name + ") AS DayIndex, SdTransactions.Amount FROM SdTransactions WITH (NOLOCK) WHERE " +
                               col_name + " >= @StartDate AND " + col_name +
                               " <= @EndDate AND " + col_name + " <= DATEADD(SECOND, -1, DATEADD(DAY, DATEDIFF(DAY, 0, " + col_name + ") + 1, 0))" +
                               " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = @VenueID AND " +
                               BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") +
                               ") X GROUP BY X.DayIndex";

                List<DBParam> Params = new List<DBParam> { new DBParam()
                { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date } };
                // @EndDate is the last second of the end day, the same bound that
                // getEffectiveDateAmount uses.
                Params.Add(new DBParam()
                { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) });
                Params.Add(new DBParam()
                { Name = "@VenueID", DBType = DbType.Int32, Value = SdlCache.ActiveVenue.VenueID });

                DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(Query, Params));
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // Offsets are read with SQLObjectGetId and amounts with SQLObjectGetDecimal;
                    // GROUP BY returns each offset once, so each key is set once.
                    amounts[SQLObjectGetId(dataRow[0])] = SQLObjectGetDecimal(dataRow[1]);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged against the active venue and rethrown with a fixed message,
                // so they propagate through the print methods to the caller of
                // PerDayByProductReport.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.IndependantHandler, "Per Day by Product: could not load the deposit amounts per day", ex);
                throw new Exception("Per Day by Product: could not load the deposit amounts per day", ex);
            }
            return amounts;
        }
    }
}
