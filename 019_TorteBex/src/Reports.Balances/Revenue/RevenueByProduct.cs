/*
 * Builds a spreadsheet of transaction totals for one start date and converts it into a
 * ReportModel. Each section (products, levies, payment types, expense types) covers five periods:
 * the day, the same day last year, month to date, financial year to date and last financial year
 * to date. A section prints a header row, one row per item and a totals row, in that order. The
 * row/column cursor and the five running-total fields are shared instance state, so each section
 * must end with printRevenueTotals to clear the totals before the next section starts adding to
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using TorteBex.ReportConverter;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
    public class RevenueByProduct
    {
        /// <summary>
        /// Number of reporting periods. It must match the length of the periodStarts/periodEnds
        /// arrays and the five vals indexes that Revenue and getGroupedTaxAmounts read.
        /// </summary>
        private const int periodCount = 5;

        /// <summary>
        /// Spreadsheet that every print method writes into at the current mRow/mCol position.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        /// <summary>
        /// Chooses the date column that getTaxAmount filters on; the flags are tested in the order
        /// effective, capture, bank. As initialised, the effective date is used.
        /// </summary>
        private bool mIsByEffectiveDate = true;
        private bool mIsByCaptureDate = false;
        private bool mIsByBankDate = false;
        /// <summary>
        /// Running totals for the current section, one per period. printRevenueValues adds to them
        /// and printRevenueTotals prints them and then zeroes them.
        /// </summary>
        private TaxAmountStruct mCurrent;
        private TaxAmountStruct mCurrentLY;
        private TaxAmountStruct mMonthToDay;
        private TaxAmountStruct mYearToDay;
        private TaxAmountStruct mLYToDay;

        /// <summary>
        /// Entry point that builds the by-product variant of the report for the day of qStartDate.
        /// The same date is passed to the converter as both the start and the end of the range.
        /// </summary>
        public async System.Threading.Tasks.Task<ReportModel> RevenueByProductReport(DateTime qStartDate)
        {
            // Only the date part is kept, so every period below starts at midnight.
            mStartDate = qStartDate.Date;

            List<string> description = new List<string>();
            string header = "Revenue by Products";
            description.Add("This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of todays date, last month today and last year today.");
            description.Add("Items are grouped by products.");

            mExcelView = new ClosedXML("Revenue by Products");

            // The cursor starts at the top-left cell; the print methods move it down as they go.
            mCol = 1;
            mRow = 1;
            await Revenue(true);

            return Converter.ConvertFromExcel(mExcelView, header, description, qStartDate, qStartDate);
        }

        /// <summary>
        /// Works out the five period ranges, then writes each section. Products are grouped with
        /// one query, and product types use five queries per type. Levies, payment types and
        /// expense types follow, each only when its cache list is non-null.
        /// </summary>
        private async System.Threading.Tasks.Task Revenue(bool pIsByProduct)
        {
            string whereStr = "";
            DateTime yearEndDate;

            // Finds the last day of the financial year that contains the start date. For example,
            // with YearEnd 6 and a start in month 9 of year Y, 6 < 9, so the year ends on the last
            // day of month 6 of Y+1. If YearEnd is equal to or later than the start month, the
            // year ends in the same calendar year.
            if (GarletorCache.ActiveVenue.YearEnd >= mStartDate.Month)
                yearEndDate = new DateTime(mStartDate.Year, GarletorCache.ActiveVenue.YearEnd, 1).AddMonths(1).AddDays(-1);
            else
                yearEndDate = new DateTime(mStartDate.Year + 1, GarletorCache.ActiveVenue.YearEnd, 1).AddMonths(1).AddDays(-1);

            DateTime currentStart = mStartDate;
            // Every end is one second before the next midnight, so a period includes all of its
            // last day.
            DateTime currentEnd = currentStart.Date.AddDays(1).AddSeconds(-1);
            DateTime currentLYStart = mStartDate.AddYears(-1);
            DateTime currentLYEnd = currentLYStart.Date.AddDays(1).AddSeconds(-1);
            DateTime monthToDayStart = new DateTime(mStartDate.Year, mStartDate.Month, 1);
            DateTime monthToDayEnd = mStartDate.Date.AddDays(1).AddSeconds(-1);
            // The day after the previous year end. In the YearEnd 6 example, the last day of month
            // 6 of Y plus one day gives the first day of month 7 of Y.
            DateTime yearToDayStart = yearEndDate.AddYears(-1).AddDays(1);
            DateTime yearToDayEnd = mStartDate.Date.AddDays(1).AddSeconds(-1);
            // Same rule moved back one more year, paired with an end at the same day last year, so
            // both year-to-day figures cover matching spans.
            DateTime LYToDayStart = yearEndDate.AddYears(-2).AddDays(1);
            DateTime LYToDayEnd = mStartDate.AddYears(-1).Date.AddDays(1).AddSeconds(-1);

            // The order here sets the meaning of vals[0..4]: day, day last year, month to day,
            // year to day, last year to day. This matches the argument order of
            // printRevenueValues.
            DateTime[] periodStarts = new DateTime[] { currentStart, currentLYStart, monthToDayStart, yearToDayStart, LYToDayStart };
            DateTime[] periodEnds = new DateTime[] { currentEnd, currentLYEnd, monthToDayEnd, yearToDayEnd, LYToDayEnd };

            if (pIsByProduct)
            {
                printRevenueHeader("Products - By Effective Date");
                Dictionary<int, TaxAmountStruct[]> totals = await getGroupedTaxAmounts("ProductID", false, periodStarts, periodEnds);
                // Only active products are printed. A product with no transactions in any period
                // still gets a row of zeros from getTotalsForKey.
                foreach (SdhProductModel prod in GarletorCache.Products)
                {
                    if (prod.IsActive)
                    {
                        TaxAmountStruct[] vals = getTotalsForKey(totals, prod.ProductID);
                        printRevenueValues(prod.Name, prod.Description, vals[0], vals[1], vals[2], vals[3], vals[4]);
                    }
                }
                printRevenueTotals();
            }
            else
            {
                if (GarletorCache.ProductTypes != null)
                {
                    printRevenueHeader("Product Types - By Effective Date");
                    foreach (SdhProductTypeModel ProdT in GarletorCache.ProductTypes)
                    {
                        if (ProdT.IsActive)
                        {
                            // Transactions without a CategoryID are matched by their product's
                            // type through the join in getTaxAmount; those with a CategoryID are
                            // matched on that value instead.
                            whereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + ProdT.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + ProdT.ProductTypeID.ToString() + ")))";
                            // Five separate queries per product type, one for each period, in the
                            // same order as periodStarts.
                            TaxAmountStruct current = await getTaxAmount(currentStart, currentEnd, whereStr);
                            TaxAmountStruct currentLY = await getTaxAmount(currentLYStart, currentLYEnd, whereStr);
                            TaxAmountStruct monthToDay = await getTaxAmount(monthToDayStart, monthToDayEnd, whereStr);
                            TaxAmountStruct yearToDay = await getTaxAmount(yearToDayStart, yearToDayEnd, whereStr);
                            TaxAmountStruct LYToDay = await getTaxAmount(LYToDayStart, LYToDayEnd, whereStr);
                            printRevenueValues(ProdT.Name, ProdT.Description, current, currentLY, monthToDay, yearToDay, LYToDay);
                        }
                    }
                }
                // Runs even when ProductTypes is null, so the section still ends with a totals row
                // and the accumulators are zeroed.
                printRevenueTotals();
            }

            if (GarletorCache.Levies != null)
            {
                printRevenueHeader("Levies - By Effective Date");
                Dictionary<int, TaxAmountStruct[]> totals = await getGroupedTaxAmounts("LevyID", false, periodStarts, periodEnds);
                foreach (LevyInfo levy in GarletorCache.Levies)
                {
                    if (levy.mIsActive)
                    {
                        TaxAmountStruct[] vals = getTotalsForKey(totals, levy.mLevyID);
                        printRevenueValues(levy.mName, levy.mDescription, vals[0], vals[1], vals[2], vals[3], vals[4]);
                    }
                }
                printRevenueTotals();
            }

            if (GarletorCache.PaymentTypes != null)
            {
                printRevenueHeader("Payments - By Bank Date");
                // Payments are grouped on the bank date instead of the effective date. Every
                // payment type is listed, with no active check.
                Dictionary<int, TaxAmountStruct[]> totals = await getGroupedTaxAmounts("PaymentTypeID", true, periodStarts, periodEnds);
                foreach (SdlPaymentTypeModel pay in GarletorCache.PaymentTypes)
                {
                    TaxAmountStruct[] vals = getTotalsForKey(totals, pay.PaymentTypeID);
                    printRevenueValues(pay.Name, pay.Description, vals[0], vals[1], vals[2], vals[3], vals[4]);
                }
                printRevenueTotals();
            }

            if (GarletorCache.ExpenseTypes != null)
            {
                printRevenueHeader("Expenses - By Effective Date");
                Dictionary<int, TaxAmountStruct[]> totals = await getGroupedTaxAmounts("ExpenseTypeID", false, periodStarts, periodEnds);
                foreach (SdlExpenseTypeModel exp in GarletorCache.ExpenseTypes)
                {
                    // Expense types flagged ShowAsRefund are left out of this section.
                    if (exp.ShowAsRefund == false)
                    {
                        TaxAmountStruct[] vals = getTotalsForKey(totals, exp.ExpenseTypeID);
                        printRevenueValues(exp.Name, exp.Description, vals[0], vals[1], vals[2], vals[3], vals[4]);
                    }
                }
                printRevenueTotals();
            }
        }

        /// <summary>
        /// Writes a bold title row merged over the first two columns, then a bold column-header
        /// row. The cursor ends on the first data row.
        /// </summary>
        private void printRevenueHeader(string pItemsDescription)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol++, pItemsDescription);

            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Name");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Description");

            // These nine headers must stay in the same order as the values written in
            // printRevenueValues and printRevenueTotals.
            mExcelView.setCellValue(mRow, mCol++, "D Excl. Tax");
            mExcelView.setCellValue(mRow, mCol++, "D Tax");
            mExcelView.setCellValue(mRow, mCol++, "D Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, "LYD Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, "MTD Excl. Tax");
            mExcelView.setCellValue(mRow, mCol++, "MTD Tax");
            mExcelView.setCellValue(mRow, mCol++, "MTD Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, "YTD Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, "LYTD Incl.Tax");

            // After the eleven headers mCol is 12, so columns 3 to 11 (every amount column) get
            // currency format, right alignment and width 16.
            for (int i = 3; i < mCol; i++)
            {
                mExcelView.setColFormat(i, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(i, 16);
            }
            mRow++;
        }

        /// <summary>
        /// Totals for one period. A default value has all four fields at zero.
        /// </summary>
        public struct TaxAmountStruct
        {
            public int Quantity;
            public decimal ExclTax;
            public decimal InclTax;
            public decimal Tax;
        }

        /// <summary>
        /// Returns the stored period totals for a key. A key with no transactions has no entry, so
        /// it gets a new array of periodCount zeroed structs instead.
        /// </summary>
        private static TaxAmountStruct[] getTotalsForKey(Dictionary<int, TaxAmountStruct[]> pTotals, int pKey)
        {
            if (pTotals.TryGetValue(pKey, out TaxAmountStruct[] val))
                return val;
            return new TaxAmountStruct[periodCount];
        }

        // One query to get all period totals per key.
        private async System.Threading.Tasks.Task<Dictionary<int, TaxAmountStruct[]>> getGroupedTaxAmounts(string pKeyColumn, bool pIsByBankDate, DateTime[] pStartDates, DateTime[] pEndDates)
        {
            // The dictionary is keyed by the value in pKeyColumn, with one array of periodCount
            // totals per key.
            Dictionary<int, TaxAmountStruct[]> totals = new Dictionary<int, TaxAmountStruct[]>();
            string dateColumn = pIsByBankDate ? "SdTransactions.BankDate" : "SdTransactions.DateEffective";

            // Per period, seven columns are selected in this order: Amount, five tax columns, then
            // Quantity. The reading loop below depends on this layout.
            string[] taxFields = { "Amount", "Tax1", "Tax2", "Tax3", "Tax4", "Tax5", "Quantity" };
            List<Infrastructure.Common.Structs.DBParam> parms = new List<Infrastructure.Common.Structs.DBParam>();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT SdTransactions." + pKeyColumn);

            DateTime minStart = DateTime.MaxValue;
            DateTime maxEnd = DateTime.MinValue;

            // Each period adds seven conditional SUM columns plus its own @StartDateN/@EndDateN
            // parameters. The overall minimum start and maximum end are also tracked so the WHERE
            // clause can limit rows to the union of all periods.
            for (int period = 0; period < periodCount; period++)
            {
                DateTime startDate = pStartDates[period].Date;
                // Recomputes the end of day from the date part, so an end at 23:59:59 stays the
                // same.
                DateTime endDate = pEndDates[period].Date.AddDays(1).AddSeconds(-1);

                if (startDate < minStart)
                    minStart = startDate;

                if (endDate > maxEnd)
                    maxEnd = endDate;

                foreach (string taxField in taxFields)
                {
                    // A CASE with no ELSE adds nothing for rows outside the period. If no row of a
                    // group falls inside it, the SUM is NULL.
                    sql.Append(", SUM(CASE WHEN " + dateColumn + " >= @StartDate" + period.ToString() +
                               " AND " + dateColumn + " <= @EndDate" + period.ToString() +
                               " THEN SdTransactions." + taxField + " END)");
                }

                Infrastructure.Common.Structs.DBParam startParam = new Infrastructure.Common.Structs.DBParam();
                startParam.Name = "@StartDate" + period.ToString();
                startParam.DBType = DbType.DateTime;
                startParam.Value = startDate;
                parms.Add(startParam);

                Infrastructure.Common.Structs.DBParam endParam = new Infrastructure.Common.Structs.DBParam();
                endParam.Name = "@EndDate" + period.ToString();
                endParam.DBType = DbType.DateTime;
                endParam.Value = endDate;
                parms.Add(endParam);
            }

            // Rows with a null key are excluded, so dr[0] always holds a value. GROUP BY returns
            // one row per key, so each key is stored only once.
            sql.Append(" FROM SdTransactions WITH (NOLOCK)" +
                       " WHERE " + dateColumn + " >= @MinStart AND " + dateColumn + " <= @MaxEnd" +
                       " AND SdTransactions.Cancel_TransactionID IS NULL" +
                       " AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() +
                       " AND SdTransactions." + pKeyColumn + " IS NOT NULL" +
                       " GROUP BY SdTransactions." + pKeyColumn);

            Infrastructure.Common.Structs.DBParam minStartParam = new Infrastructure.Common.Structs.DBParam();
            minStartParam.Name = "@MinStart";
            minStartParam.DBType = DbType.DateTime;
            minStartParam.Value = minStart;
            parms.Add(minStartParam);

            Infrastructure.Common.Structs.DBParam maxEndParam = new Infrastructure.Common.Structs.DBParam();
            maxEndParam.Name = "@MaxEnd";
            maxEndParam.DBType = DbType.DateTime;
            maxEndParam.Value = maxEnd;
            parms.Add(maxEndParam);

            DataSet ds = await HelperClass.GetDataSet2(sql.ToString(), parms);
            foreach (DataRow dr in HelperClass.GetDataSetTable(ds).Rows)
            {
                // Column 0 is the key; period p starts at 1 + p * 7. For example, period 2 reads
                // Amount from column 15, taxes from 16 to 20 and Quantity from 21.
                TaxAmountStruct[] vals = new TaxAmountStruct[periodCount];

                for (int period = 0; period < periodCount; period++)
                {
                    int offset = 1 + (period * taxFields.Length);
                    // Amount is treated as tax-inclusive, and the excluding figure is derived from
                    // it. For example, Amount 115 with Tax1 15 and the other taxes 0 gives ExclTax
                    // 100.
                    vals[period].InclTax = DBUtils.SQLObjectGetDecimal(dr[offset]);
                    vals[period].Tax = DBUtils.SQLObjectGetDecimal(dr[offset + 1]);
                    vals[period].Tax += DBUtils.SQLObjectGetDecimal(dr[offset + 2]);
                    vals[period].Tax += DBUtils.SQLObjectGetDecimal(dr[offset + 3]);
                    vals[period].Tax += DBUtils.SQLObjectGetDecimal(dr[offset + 4]);
                    vals[period].Tax += DBUtils.SQLObjectGetDecimal(dr[offset + 5]);
                    vals[period].ExclTax = vals[period].InclTax - vals[period].Tax;
                    // An id result of -1 from SQLObjectGetId is read as a quantity of zero; any
                    // other result is converted directly.
                    vals[period].Quantity = DBUtils.SQLObjectGetId(dr[offset + 6]) == -1 ? 0 : Convert.ToInt32(dr[offset + 6]);
                }

                totals[Convert.ToInt32(dr[0])] = vals;
            }

            return totals;
        }

        /// <summary>
        /// Sums one period for the filter in pWhereStr. The filter is appended after the venue
        /// condition, so it must begin with " AND". The result stays all zeros if no row comes
        /// back.
        /// </summary>
        private async Task<TaxAmountStruct> getTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            TaxAmountStruct res = new TaxAmountStruct();
            string sql = "";

            // Moves the end to 23:59:59 of its own day, so callers can pass either midnight or end
            // of day.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            try
            {
                // The LEFT OUTER JOIN keeps transactions that have no matching product, so the
                // CategoryID branch of the product-type filter can still match them.
                sql = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity) FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID WHERE";
                if (mIsByEffectiveDate == true)
                    sql = sql + " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                else if (mIsByCaptureDate)
                    sql = sql + " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
                else if (mIsByBankDate)
                    sql = sql + " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";
                sql = sql + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString()
                    + " " + pWhereStr;

                var dbParamList = new List<DBParam>
{
    new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
    new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate }
};

                // The aggregate query returns a single row, so the loop sets res once. With no
                // matching transactions the SUMs are NULL.
                DataSet ds = HelperClass.GetDataSet2(sql, dbParamList).Result;
                foreach (DataRow dr in HelperClass.GetDataSetTable(ds).Rows)
                {
                    res.InclTax = DBUtils.SQLObjectGetDecimal(dr[0]);

                    res.Tax = DBUtils.SQLObjectGetDecimal(dr[1]);
                    res.Tax += DBUtils.SQLObjectGetDecimal(dr[2]);
                    res.Tax += DBUtils.SQLObjectGetDecimal(dr[3]);
                    res.Tax += DBUtils.SQLObjectGetDecimal(dr[4]);
                    res.Tax += DBUtils.SQLObjectGetDecimal(dr[5]);

                    res.ExclTax = res.InclTax - res.Tax;

                    res.Quantity = DBUtils.SQLObjectGetId(dr[6]) == -1 ? 0 : Convert.ToInt32(dr[6]);
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure in a new exception with the same message, keeping the original
                // as the inner exception.
                throw new Exception(ex.Message, ex);
            }

            return res;
        }

        /// <summary>
        /// Writes one item row in the header's column order, then adds all five periods to the
        /// section's running totals.
        /// </summary>
        private void printRevenueValues(string pName, string pDescription, TaxAmountStruct pCurrent, TaxAmountStruct pCurrentLY, TaxAmountStruct pMonthToDay, TaxAmountStruct pYearToDay, TaxAmountStruct pLYToDay)
        {
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, pName);
            mExcelView.setCellValue(mRow, mCol++, pDescription);
            mExcelView.setCellValue(mRow, mCol++, pCurrent.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, pCurrent.Tax);
            mExcelView.setCellValue(mRow, mCol++, pCurrent.InclTax);
            mExcelView.setCellValue(mRow, mCol++, pCurrentLY.InclTax);
            mExcelView.setCellValue(mRow, mCol++, pMonthToDay.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, pMonthToDay.Tax);
            mExcelView.setCellValue(mRow, mCol++, pMonthToDay.InclTax);
            mExcelView.setCellValue(mRow, mCol++, pYearToDay.InclTax);
            mExcelView.setCellValue(mRow, mCol++, pLYToDay.InclTax);
            mRow++;

            addToRevenueTotals(pCurrent, pCurrentLY, pMonthToDay, pYearToDay, pLYToDay);
        }

        /// <summary>
        /// Adds each period field by field. Quantity is accumulated too, although no column shows
        /// it.
        /// </summary>
        private void addToRevenueTotals(TaxAmountStruct pCurrent, TaxAmountStruct pCurrentLY, TaxAmountStruct pMonthToDay, TaxAmountStruct pYearToDay, TaxAmountStruct pLYToDay)
        {
            mCurrent.Quantity += pCurrent.Quantity;
            mCurrent.ExclTax += pCurrent.ExclTax;
            mCurrent.Tax += pCurrent.Tax;
            mCurrent.InclTax += pCurrent.InclTax;
            mCurrentLY.Quantity += pCurrentLY.Quantity;
            mCurrentLY.ExclTax += pCurrentLY.ExclTax;
            mCurrentLY.Tax += pCurrentLY.Tax;
            mCurrentLY.InclTax += pCurrentLY.InclTax;
            mMonthToDay.Quantity += pMonthToDay.Quantity;
            mMonthToDay.ExclTax += pMonthToDay.ExclTax;
            mMonthToDay.Tax += pMonthToDay.Tax;
            mMonthToDay.InclTax += pMonthToDay.InclTax;
            mYearToDay.Quantity += pYearToDay.Quantity;
            mYearToDay.ExclTax += pYearToDay.ExclTax;
            mYearToDay.Tax += pYearToDay.Tax;
            mYearToDay.InclTax += pYearToDay.InclTax;
            mLYToDay.Quantity += pLYToDay.Quantity;
            mLYToDay.ExclTax += pLYToDay.ExclTax;
            mLYToDay.Tax += pLYToDay.Tax;
            mLYToDay.InclTax += pLYToDay.InclTax;
        }

        /// <summary>
        /// Writes the bold totals row, skips a row to leave a blank line before the next section,
        /// then zeroes every accumulator field so the next section starts from zero.
        /// </summary>
        private void printRevenueTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Totals");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, mCurrent.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, mCurrent.Tax);
            mExcelView.setCellValue(mRow, mCol++, mCurrent.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mCurrentLY.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.Tax);
            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mYearToDay.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mLYToDay.InclTax);
            mRow++;
            mRow++;
            mCurrent.Quantity = mCurrentLY.Quantity = mMonthToDay.Quantity = mYearToDay.Quantity = mLYToDay.Quantity = 0;
            mCurrent.ExclTax = mCurrent.Tax = mCurrent.InclTax = mCurrentLY.ExclTax = mCurrentLY.Tax = mCurrentLY.InclTax = mMonthToDay.ExclTax = mMonthToDay.Tax = mMonthToDay.InclTax = mYearToDay.ExclTax = mYearToDay.Tax = mYearToDay.InclTax = mLYToDay.ExclTax = mLYToDay.Tax = mLYToDay.InclTax = 0;
        }
    }
}
