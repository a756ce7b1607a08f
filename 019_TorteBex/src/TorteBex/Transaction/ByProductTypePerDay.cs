/*
 * Builds a per-day spreadsheet report for the active venue. It has one column per calendar day
 * from the start to the end date, a blank gap column, then a Totals column. Rows hold summed
 * transaction amounts by product type (or sales product type), levy, payment type and expense
 * type, followed by deposits applied and deposits received. GetPerDayProdTypeReport writes the
 * date header row, then awaits each section printer in a fixed order; each printer fetches per-day
 * sums through getAmountsPerDay, reads them back with getAmount and writes rows through the shared
 * ClosedXml view. All sections share the mRow and mCol cursor, so each one starts below whatever
 * the previous one wrote. The finished sheet goes to ReportConverter, which produces the returned
 * ReportModel.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ClosedXml = TorteBex.ClosedXML;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Holds all report state in fields that each GetPerDayProdTypeReport call replaces or resets
    /// before it writes anything.
    /// </summary>
    public class ByProductTypePerDay
    {
        #region Member Variables

        /// <summary>
        /// Worksheet wrapper created anew by each report call; every print method writes its cells,
        /// formats and formulas through it.
        /// </summary>
        private ClosedXml mExcelView;

        /// <summary>
        /// Running sum of the amounts printed in the Deposits Applied row, reset to zero at the
        /// start of each report and written to the Totals column when non-zero.
        /// </summary>
        private decimal mDepositsAppliedTotals;
        /// <summary>
        /// Running sum of the amounts printed in the Deposits Received row, handled the same way as
        /// the applied total.
        /// </summary>
        private decimal mDepositsReceivedTotals;
        /// <summary>
        /// One slot per printed row of a section, in print order, plus one extra slot for the
        /// section's overall total.
        /// </summary>
        private decimal[] mProductTypeTotals;
        private decimal[] mLeviesTotals;
        private decimal[] mPaymentTotals;
        private decimal[] mExpenseTotals;
        #endregion

        #region Constructors
        public ByProductTypePerDay()
        {
        }
        #endregion

        /// <summary>
        /// Day-truncated copies of the requested range; the total-row loops use them to count date
        /// columns, so they must match the range passed to the section printers.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        #region Generate

        /// <summary>
        /// Lays out the header row, then prints the sections top to bottom in a fixed order, and
        /// converts the sheet into a ReportModel.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> GetPerDayProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeInActive, bool pMainCategory)
        {
            mExcelView = new ClosedXml("Per Day by Categories");
            // Dropping the time makes the day loop and the day indices (whole days since the
            // start) line up with the DATEDIFF day count used in the query.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;

            List<string> lDescription = new List<string>
            {
                "Departmental values for Products (summarised daily by product type), Payments, Expenses and Deposits Applied and Received." + (pIncludeInActive ? " (InActive products included)" : " (InActive products excluded)")
            };

            DateTime lDate = mStartDate;

            // Deposit totals must start at zero because the deposit printers only ever add to
            // them.
            mDepositsAppliedTotals = mDepositsReceivedTotals = 0;

            // Each array gets one slot more than its cache count, for the section total after the
            // last row: 4 levies give an array of 5, and if all 4 print, the total goes into index
            // 4.
            if (SdlCache.ProductTypes != null)
                mProductTypeTotals = new decimal[SdlCache.ProductTypes.Count + 1];
            if (SdlCache.Levies != null)
                mLeviesTotals = new decimal[SdlCache.Levies.Count + 1];
            if (SdlCache.PaymentTypes != null)
                mPaymentTotals = new decimal[SdlCache.PaymentTypes.Count + 1];
            if (SdlCache.ExpenseTypes != null)
                mExpenseTotals = new decimal[SdlCache.ExpenseTypes.Count + 1];

            // Row 1 is the header row, and the dates start in column 2 because column 1 holds the
            // row names.
            mRow = 1;
            mCol = 2;
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Column 1 is text formatted, bold and wider because it carries the names of types,
            // levies and the total labels.
            mExcelView.setColFontBold(1);
            mExcelView.setColFormat(1, "@");
            mExcelView.setColWidth(1, 22);

            //Print the dates
            while (lDate <= mEndDate)
            {
                //print the date
                printPerDayDate(lDate);

                //get next date
                lDate = lDate.AddDays(1);
            }

            //Print Totals Column header
            _ = mRow;
            // After the date loop mCol already points one past the last date column; this extra
            // step leaves that column blank as a gap. With 3 days the dates fill columns 2 to 4,
            // column 5 stays empty and Totals lands in column 6, the same column where each
            // section writes its row totals.
            mCol++;
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontBold(mCol);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Totals");

            // Products
            await printProductTypesPerDay(mStartDate, mEndDate, pIncludeInActive, pMainCategory);


            // Levies            
            await printLevyPerDay(mStartDate, mEndDate, false);

            // Payments   
            await printPaymentTypesPerDay(mStartDate, mEndDate, false);

            // Expenses
            await printExpenseTypesPerDay(mStartDate, mEndDate, false);

            //Deposits Applied 
            await printDepositsAppliedPerDay(mStartDate, mEndDate);

            //Deposits Received
            await printDepositsReceivedPerDay(mStartDate, mEndDate);
            mRow = 7 + 0;
            mCol++;
            // The original parameters, not the truncated fields, are handed to the converter along
            // with the description.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Per Day by Categories", lDescription, pStartDate, pEndDate);
        }

        #endregion
        #region Printing Methods
        private int mCol = 1;
        private int mRow = 1;

        #region Dates
        /// <summary>
        /// Writes one header cell at the current column and advances mCol, so one call per day lays
        /// the dates out left to right from column 2.
        /// </summary>
        private void printPerDayDate(DateTime pDate)
        {
            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
            mExcelView.setCellFontBold(mRow, mCol);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, mCol, pDate.ToString());
            mCol++;
        }
        #endregion

        #region Product Types
        /// <summary>
        /// Prints one row per product type (or sales product type when pMainCategory is false)
        /// whose daily amounts net to non-zero, then a Total Products row.
        /// </summary>
        private async Task printProductTypesPerDay(DateTime pStartDate, DateTime pEndDate, bool pIncludeInActive, bool pMainCategory)
        {
            // Returns without writing anything, leaving mRow unchanged, when either cache list is
            // missing; the later sections then start directly below the header row.
            if (SdlCache.ProductTypes == null || SdlCache.Products == null)
                return;
            int i = 0;
            int startRow = mRow;
            decimal amount = 0;//used to print each amount
            decimal totalRowAmount = 0;//used to print product type totals
            decimal rowAmount = 0;//used to put totals in collumn
            List<decimal> amounts = new List<decimal>();
            // Empty when inactive products are wanted; otherwise an extra active-only condition
            // that is appended inside both product subqueries.
            string lActiveQuery = pIncludeInActive ? "" : (" AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true));
            if (pMainCategory)
            {
                // Keyed by product type: the inner join maps each transaction's ProductID to its
                // product's ProductTypeID, so a transaction whose product fails the active
                // condition drops out of the join.
                var lProductAmounts = await getAmountsPerDay(pStartDate, pEndDate, "DateEffective", "P.ProductTypeID",
                    " INNER JOIN (SELECT DISTINCT ProductID, ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE ProductID IS NOT NULL" + lActiveQuery + ") P ON P.ProductID = SdTransactions.ProductID", "");
                foreach (SdhProductTypeModel lProductType in SdlCache.ProductTypes)
                {
                    //check if it should be included
                    if (!pIncludeInActive && !lProductType.IsActive)
                        continue;


                    //calculate daily amount
                    rowAmount = 0;
                    //Print all the amounts whether or not we have to print it
                    for (DateTime lDate = pStartDate; lDate <= pEndDate; lDate = lDate.AddDays(1))
                    {
                        // The day index is whole days since the start date, matching the DayIndex
                        // computed in the query; a (type, day) pair with no transactions reads as
                        // 0.
                        amount = getAmount(lProductAmounts, lProductType.ProductTypeID, (lDate - pStartDate).Days);
                        rowAmount += amount;
                        totalRowAmount += amount;
                        amounts.Add(amount);
                    }

                    //cancel due to no amounts
                    if (amounts.Sum() == 0)
                    {
                        // A type whose daily amounts net to zero is not printed, even if single
                        // days are non-zero (for example +10 on one day and -10 on another); the
                        // list is reused, so it must be cleared before the next type.
                        amounts.Clear();
                        continue;
                    }
                    // Each printed row starts at column 1 with the name, followed by one currency
                    // cell per day.
                    mCol = 1;
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, (object)lProductType.Name);
                    mCol++;
                    //print
                    foreach (var a in amounts)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, a);
                        mCol++;
                    }
                    //store net amounts
                    mProductTypeTotals[i] += rowAmount;
                    // Skips the gap column so the row total lands under the Totals header.
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    // i counts printed rows only, so slot i belongs to this row; the array is new
                    // for each report, so the value written equals rowAmount.
                    mExcelView.setCellValue(mRow, mCol, mProductTypeTotals[i++]);
                    amounts.Clear();
                }
            }
            else
            {
                if (SdlCache.SalesProductTypes != null)
                {
                    // Keyed by SdTransactions.CategoryID and matched against SalesProductTypeID;
                    // the IN subquery keeps only transactions whose product passes the active
                    // condition, and transactions with no category are excluded.
                    var lSalesProdAmounts = await getAmountsPerDay(pStartDate, pEndDate, "DateEffective", "SdTransactions.CategoryID", "",
                    " AND SdTransactions.CategoryID IS NOT NULL AND SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE ProductID IS NOT NULL" + lActiveQuery + ")");
                    foreach (var lSalesProductType in SdlCache.SalesProductTypes)
                    {
                        //check if it should be included
                        if (!pIncludeInActive && !lSalesProductType.IsActive)
                            continue;


                        //calculate daily amount
                        rowAmount = 0;
                        //Print all the amounts whether or not we have to print it
                        for (DateTime lDate = pStartDate; lDate <= pEndDate; lDate = lDate.AddDays(1))
                        {
                            amount = getAmount(lSalesProdAmounts, lSalesProductType.SalesProductTypeID, (lDate - pStartDate).Days);
                            rowAmount += amount;
                            totalRowAmount += amount;
                            amounts.Add(amount);
                        }

                        //cancel due to no amounts
                        if (amounts.Sum() == 0)
                        {
                            amounts.Clear();
                            continue;
                        }
                        mCol = 1;
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, (object)lSalesProductType.Name);
                        mCol++;
                        //print
                        foreach (var a in amounts)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, a);
                            mCol++;
                        }
                        //store net amounts
                        mProductTypeTotals[i] += rowAmount;
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        // Same slot handling as the main-category branch: i advances only for rows
                        // that were printed.
                        mExcelView.setCellValue(mRow, mCol, mProductTypeTotals[i++]);
                        amounts.Clear();
                    }
                }
            }

            //Print the totals for the respective row
            if (totalRowAmount != 0)
            {
                // The total row is written only when the whole section nets to non-zero; otherwise
                // mRow stays on the last printed row and no gap row is added.
                mRow++;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, (object)"Total Products");
                mCol++;
                // One formula per date column covers rows startRow + 1 to mRow - 1: with startRow
                // 1 and three printed types in rows 2 to 4, the total row is 5 and each formula
                // spans rows 2 to 4.
                for (int lCount = 0; lCount < (mEndDate - mStartDate).Days + 1; lCount++)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                    mExcelView.setCellFontBold(mRow, mCol);
                    mCol++;
                }

                // The section total takes slot i, the one after the last printed row, and is
                // written as a fixed value rather than a formula.
                mProductTypeTotals[i++] += totalRowAmount;
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellFontBold(mRow, mCol);
                // After this cell is written, mRow moves down once more, leaving a blank row; the
                // next section takes that blank row as its start row, so its SUM ranges begin
                // below it.
                mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                //move to the next row
                mRow += 1;
            }
        }

        /// <summary>
        /// Prints one row per levy with a non-zero net amount and then a Total Levies row, using
        /// the same layout and skip rules as the product section.
        /// </summary>
        private async Task printLevyPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            int i = 0;
            // Start row for the total formulas: the row just above this section's first printed
            // row.
            int lStartRow = mRow;
            decimal amount = 0;//used to print each amount
            decimal totalRowAmount = 0;//used to print levy totals
            decimal rowAmount = 0;//used to put totals in collumn
            List<decimal> amounts = new List<decimal>();

            if (SdlCache.Levies != null)
            {

                // Keyed by SdTransactions.LevyID; transactions without a levy are excluded by the
                // extra condition.
                var lLevies = await getAmountsPerDay(pStartDate, pEndDate, "DateEffective", "SdTransactions.LevyID", "",
                    " AND SdTransactions.LevyID IS NOT NULL");
                foreach (LevyInfo lLevy in SdlCache.Levies)
                {

                    //calculate daily amount
                    rowAmount = 0;
                    //Print all the amounts whether or not we have to print it
                    for (DateTime lDate = pStartDate; lDate <= pEndDate; lDate = lDate.AddDays(1))
                    {
                        // Levies are matched by their mLevyID field and labelled with mName.
                        amount = getAmount(lLevies, lLevy.mLevyID, (lDate - pStartDate).Days);
                        rowAmount += amount;
                        totalRowAmount += amount;
                        amounts.Add(amount);
                    }

                    //cancel due to no amounts
                    if (amounts.Sum() == 0)
                    {
                        amounts.Clear();
                        continue;
                    }

                    mRow++;
                    mCol = 1;

                    mExcelView.setCellValue(mRow, mCol, (object)lLevy.mName);
                    mCol++;
                    //print
                    foreach (var a in amounts)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, a);
                        mCol++;
                    }
                    //store net amounts
                    mLeviesTotals[i] += rowAmount;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    // The post-increment of mCol has no effect on later rows because mCol is reset
                    // to 1 before each row.
                    mExcelView.setCellValue(mRow, mCol++, mLeviesTotals[i++]);
                    amounts.Clear();
                }

                //Print the totals for the respective row
                if (totalRowAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, (object)"Total Levies");
                    mCol++;
                    for (int lCount = 0; lCount < (mEndDate - mStartDate).Days + 1; lCount++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(lStartRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }

                    // Assigned rather than added; the result is the same because the array is new
                    // for each report.
                    mLeviesTotals[i++] = totalRowAmount;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                    //move to the next row
                    mRow += 1;
                }
            }
        }
        #endregion

        #region Payment Types
        /// <summary>
        /// Prints one row per payment type with a non-zero net amount and then a Total Payments
        /// row, in the same layout as the levy section.
        /// </summary>
        private async Task printPaymentTypesPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            int i = 0;
            int lStartRow = mRow;
            decimal amount = 0;//used to print each amount
            decimal totalRowAmount = 0;//used to print Payment totals
            decimal rowAmount = 0;//used to put totals in collumn
            List<decimal> amounts = new List<decimal>();

            if (SdlCache.PaymentTypes != null)
            {
                // Keyed by SdTransactions.PaymentTypeID, with transactions that have no payment
                // type excluded.
                var lPayments = await getAmountsPerDay(pStartDate, pEndDate, "DateEffective", "SdTransactions.PaymentTypeID", "",
                    " AND SdTransactions.PaymentTypeID IS NOT NULL");
                foreach (SdlPaymentTypeModel lPaymentType in SdlCache.PaymentTypes)
                {

                    //calculate daily amount
                    rowAmount = 0;
                    //Print all the amounts whether or not we have to print it
                    for (DateTime lDate = pStartDate; lDate <= pEndDate; lDate = lDate.AddDays(1))
                    {
                        amount = getAmount(lPayments, lPaymentType.PaymentTypeID, (lDate - pStartDate).Days);
                        rowAmount += amount;
                        totalRowAmount += amount;
                        amounts.Add(amount);
                    }

                    //cancel due to no amounts
                    if (amounts.Sum() == 0)
                    {
                        amounts.Clear();
                        continue;
                    }
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, (object)lPaymentType.Name);
                    mCol++;
                    //print
                    foreach (var a in amounts)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, a);
                        mCol++;
                    }
                    //store net amounts
                    mPaymentTotals[i] += rowAmount;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, mPaymentTotals[i++]);
                    amounts.Clear();
                }
                //Print the totals for the respective row
                if (totalRowAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, (object)"Total Payments");
                    mCol++;
                    for (int lCount = 0; lCount < (mEndDate - mStartDate).Days + 1; lCount++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        // As in the other sections, the formula spans from the row after lStartRow
                        // down to the row above the total.
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(lStartRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }

                    mPaymentTotals[i++] += totalRowAmount;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                    //move to the next row
                    mRow += 1;
                }
            }
        }
        #endregion

        #region Expense Types
        /// <summary>
        /// Prints one row per expense type with a non-zero net amount and then a Total Expenses
        /// row, in the same layout as the levy section.
        /// </summary>
        private async Task printExpenseTypesPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            int i = 0;
            int lStartRow = mRow;
            decimal amount = 0;//used to print each amount
            decimal totalRowAmount = 0;//used to print Expense totals
            decimal rowAmount = 0;//used to put totals in collumn
            List<decimal> amounts = new List<decimal>();

            if (SdlCache.ExpenseTypes != null)
            {
                // Keyed by SdTransactions.ExpenseTypeID, with transactions that have no expense
                // type excluded.
                var lExpenses = await getAmountsPerDay(pStartDate, pEndDate, "DateEffective", "SdTransactions.ExpenseTypeID", "",
                    " AND SdTransactions.ExpenseTypeID IS NOT NULL");
                foreach (SdlExpenseTypeModel lExpenseType in SdlCache.ExpenseTypes)
                {

                    //calculate daily amount
                    rowAmount = 0;
                    //Print all the amounts whether or not we have to print it
                    for (DateTime lDate = pStartDate; lDate <= pEndDate; lDate = lDate.AddDays(1))
                    {
                        amount = getAmount(lExpenses, lExpenseType.ExpenseTypeID, (lDate - pStartDate).Days);
                        rowAmount += amount;
                        totalRowAmount += amount;
                        amounts.Add(amount);
                    }

                    //cancel due to no amounts
                    if (amounts.Sum() == 0)
                    {
                        amounts.Clear();
                        continue;
                    }
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, (object)lExpenseType.Name);
                    mCol++;
                    //print
                    foreach (var a in amounts)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, a);
                        mCol++;
                    }

                    //store net amounts
                    mExpenseTotals[i] += rowAmount;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, mExpenseTotals[i++]);
                    amounts.Clear();
                }
                //Print the totals for the respective row
                if (totalRowAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, (object)"Total Expenses ");
                    mCol++;
                    for (int lCount = 0; lCount < (mEndDate - mStartDate).Days + 1; lCount++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(lStartRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }

                    mExpenseTotals[i++] += totalRowAmount;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                    //move to the next row
                    mRow += 1;
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns summed transaction amounts for the active venue, keyed by (entity key, day
        /// index), where the day index counts whole days from pStartDate.
        /// </summary>
        private async Task<Dictionary<(int, int), decimal>> getAmountsPerDay(DateTime pStartDate, DateTime pEndDate, string pDateColumn, string pKeyColumn, string pJoin, string pWhere)
        {
            Dictionary<(int, int), decimal> lAmounts = new Dictionary<(int, int), decimal>();

            // pDateColumn decides which transaction date places an amount on a day: DateEffective
            // for most sections, DateCreated for deposits received.
            string lDateColumn = "SdTransactions." + pDateColumn;

            //pick up the amounts now
            try
            {
                // The inner query computes each transaction's DayIndex and EntityKey; the outer
                // query sums amounts per pair. pJoin and pWhere are appended as given, so pJoin
                // must begin with a space and pWhere with " AND". Cancelled transactions (non-null
                // Cancel_TransactionID) are left out. The third date condition compares each value
                // with 23:59:59 of its own day.
                string lSql = "SELECT X.DayIndex, X.EntityKey, SUM(X.Amount) FROM (" +
                    "SELECT DATEDIFF(DAY, @StartDate, " + lDateColumn + ") AS DayIndex, "
                    + pKeyColumn + " AS EntityKey, SdTransactions.Amount " +
                    "FROM SdTransactions WITH (NOLOCK)" + pJoin + " WHERE " + lDateColumn + " >= @StartDate " +
                    "AND " + lDateColumn + " <= @EndDate AND " + lDateColumn + " <= DATEADD(SECOND, -1, DATEADD(DAY, DATEDIFF(DAY, 0, " + lDateColumn + ") + 1, 0))" +
                    " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = @VenueID" + pWhere +
                    ") X GROUP BY X.DayIndex, X.EntityKey";

                // @EndDate is one second before midnight after the end date, so times on the last
                // day up to 23:59:59 are included.
                List<DBParam> lSqlParam = new List<DBParam>
                {
                    new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                    new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) },
                    new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = SdlCache.ActiveVenue.VenueID }
                };

                var lResult = await HelperClass.GetDataSet2(lSql, lSqlParam);
                var lDataTable = HelperClass.GetDataSetTable(lResult);

                foreach (DataRow lAmount in lDataTable.Rows)
                {
                    // Result columns are DayIndex, EntityKey, sum, but the key is built as
                    // (EntityKey, DayIndex) to match getAmount. GROUP BY makes each pair unique,
                    // so no entry is overwritten. Example: key 7 with transactions of 25 and 15
                    // two days after the start becomes (7, 2) → 40.
                    lAmounts[(DBUtils.SQLObjectGetId(lAmount[1]), DBUtils.SQLObjectGetId(lAmount[0]))] = DBUtils.SQLObjectGetDecimal(lAmount[2]);
                }
            }
            catch (Exception lEx)
            {
                // The failure is logged and then rethrown wrapped, so a failed query aborts the
                // whole report instead of printing zeros.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.OperationalError, "Per Day by Categories: could not load the amounts per day", lEx);
                throw new Exception("Per Day by Categories: could not load the amounts per day", lEx);
            }

            return lAmounts;

        }

        /// <summary>
        /// Looks up one (key, day) sum; a missing pair returns 0, which is how days without
        /// transactions print as zero.
        /// </summary>
        private static decimal getAmount(Dictionary<(int, int), decimal> pAmounts, int pKey, int pDayIndex)
        {
            if (!pAmounts.TryGetValue((pKey, pDayIndex), out var lVal))
                return 0;
            return lVal;

        }

        #region DepositsAppliedPerDay

        /// <summary>
        /// Prints a single Deposits Applied row of per-day deposit sums dated by DateEffective,
        /// plus its total in the Totals column.
        /// </summary>
        private async Task printDepositsAppliedPerDay(DateTime pStartDate, DateTime pEndDate)
        {
            List<decimal> depositApplied = new List<decimal>();
            // The key column is the constant 0, so every deposit transaction falls under key 0 and
            // the result holds one summed amount per day.
            var lDeposits = await getAmountsPerDay(pStartDate, pEndDate, "DateEffective", "0", "",
                " AND " + SdhTransaction.GetIsDepositString("SdTransactions"));
            for (DateTime lCurrDate = pStartDate; lCurrDate <= pEndDate; lCurrDate = lCurrDate.AddDays(1))
            {
                var lAmount = getAmount(lDeposits, 0, (lCurrDate - pStartDate).Days);
                depositApplied.Add(lAmount);
            }
            //Only execute if there were deposits
            if (depositApplied.Sum() != 0)
            {
                // The row is written only when the days net to non-zero; unlike the other sections
                // there is no formula total row.
                mRow++;
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol, (object)"Deposits Applied");
                mCol++;
                foreach (decimal a in depositApplied)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, a);
                    mCol++;
                    // The running total grows only while printing, so it ends equal to the sum of
                    // this row.
                    mDepositsAppliedTotals += a;
                }
            }
            depositApplied.Clear();
            // Because the total was reset at report start and only grows above, this runs exactly
            // when the row was printed; the total goes on that same row after the gap column, then
            // mRow moves on so the next row starts below.
            if (mDepositsAppliedTotals != 0)
            {
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, (object)mDepositsAppliedTotals);
                mRow++;

            }
        }

        #endregion

        #region DepositsReceivedPerDay

        /// <summary>
        /// Prints a single Deposits Received row in the same way as Deposits Applied, except that
        /// amounts are placed on days by DateCreated.
        /// </summary>
        private async Task printDepositsReceivedPerDay(DateTime pStartDate, DateTime pEndDate)
        {
            List<decimal> depositReceived = new List<decimal>();
            // Same deposit filter and constant key 0 as the applied query, with only the date
            // column changed.
            var lDeposits = await getAmountsPerDay(pStartDate, pEndDate, "DateCreated", "0", "",
                " AND " + SdhTransaction.GetIsDepositString("SdTransactions"));

            for (DateTime lCurrDate = pStartDate; lCurrDate <= pEndDate; lCurrDate = lCurrDate.AddDays(1))
            {
                var lAmount = getAmount(lDeposits, 0, (lCurrDate - pStartDate).Days);
                depositReceived.Add(lAmount);
            }
            //Only execute if there were deposits
            if (depositReceived.Sum() != 0)
            {
                mRow++;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, (object)"Deposits Received");
                mCol++;
                foreach (decimal a in depositReceived)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, a);
                    mCol++;
                    mDepositsReceivedTotals += a;
                }
            }
            depositReceived.Clear();
            // As with deposits applied, this matches whether the row above was printed; the total
            // sits after the gap column and mRow then advances.
            if (mDepositsReceivedTotals != 0)
            {
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, (object)mDepositsReceivedTotals);
                mRow++;
            }
        }

        #endregion



        #endregion
    }
}
