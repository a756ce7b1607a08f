/*
 * Builds a monthly income and occupancy worksheet: one column per calendar month in the requested
 * range plus a total column, listing room, conference and extra charges per product, levies,
 * expenses, refunds and payments from SQL queries, with a statistics block of rooms, beds, rates
 * and occupancy above them. IncomeCompProductMonthlyReport sets the parameters and the
 * product-type selection, and incomeComparisonByProductMonthly then makes one pass per month. Each
 * pass calls getIncomeComparisonMonthly for every transaction section, then goes back to row 1 to
 * write that month's statistics. The cursor, month window, flags and worksheet are fields shared
 * by all these methods, so within a pass the month window must be set before any query or
 * occupancy count runs. On the first pass getNextRow inserts a worksheet row for each statistics
 * line, pushing the sections already written down, and later passes write into the rows that
 * already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using ClosedXML.Excel;

using TorteBex;
using BelraBex;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using static Infrastructure.Common.Models.SdlReportModels;
using DatabaseHandlers;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
    /// <summary>
    /// One instance carries one report run. The worksheet, the row and column cursor, the current
    /// month window and the lazily built occupancy counter all live in fields, so the methods below
    /// read and move that shared state rather than passing it to each other.
    /// </summary>
    public class IncomeCompProductMonthly
    {
        /// <summary>
        /// Parameters for the run, with StartDate and EndDate normalized on entry to whole days.
        /// </summary>
        private ReportParams mReportParams;
        /// <summary>
        /// Worksheet wrapper that every section writes into; the entry method creates it fresh and
        /// hands it to ReportConverter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column of the month being written: 2 for the first month and one more for each later
        /// month. After the loop it points at the total column.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Next row to write. Section writers and getIncomeComparisonMonthly advance it as they add
        /// rows, and the month loop resets it to the top of each block.
        /// </summary>
        private int mRow;
        /// <summary>
        /// These hold the parameter dates at first; the builder then truncates both to the first
        /// day of their months before counting months.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// First month of the range; each month's window is derived from it by adding whole months.
        /// </summary>
        private DateTime mStartMonth;
        /// <summary>
        /// Only its Month is read, to count months when start and end fall in the same year.
        /// </summary>
        private DateTime mEndMonth;
        /// <summary>
        /// Window of the month being written. The start is midnight on the first; the end is one
        /// second after the next month begins. The query subtracts two seconds from the end, so the
        /// window closes at the month's last second.
        /// </summary>
        private DateTime mSelectedStartMonth;
        private DateTime mSelectedEndMonth;
        /// <summary>
        /// True when the range spans one month; then no total column and no SUM formulas are
        /// written.
        /// </summary>
        private bool mIsOneMonth;
        /// <summary>
        /// Number of month columns; the total column sits at mMonths + 2.
        /// </summary>
        private int mMonths;
        /// <summary>
        /// True on the last month's pass, when the total-row labels, bold and currency formats are
        /// written and empty product rows are marked for deletion.
        /// </summary>
        private bool mIsLastCol;

        /// <summary>
        /// Every room product type as loaded by IncomeCompProduct. The conference and hourly checks
        /// read this list, so they ignore the user's selection.
        /// </summary>
        private List<SdhProductTypeModel> mProductTypes;
        /// <summary>
        /// The subset chosen in the parameters after the ghost and hourly filters; drives the
        /// capacity counts, the SQL product filter and the occupancy counter.
        /// </summary>
        private List<SdhProductTypeModel> mSelectedProductTypes;
        /// <summary>
        /// Set whenever a product row is added to the RowsToDelete named range.
        /// </summary>
        private bool mHasRowsToDelete;
        /// <summary>
        /// When false, conference-room product types are left out of the SQL product filter; the
        /// entry method sets it to true for each run.
        /// </summary>
        private bool mIncludeConf = true;
        /// <summary>
        /// Built on first use by getOccupancyCounter and reused for every month of the run.
        /// </summary>
        private OccupancyDayCounter mOccupancyCounter;

        /// <summary>
        /// Room and bed figures copied from the occupancy counter for the blocked, complimentary,
        /// ghost and hourly counts.
        /// </summary>
        private struct RoomBedCounts
        {
            public int Rooms;
            public int Beds;
        }

        /// <summary>
        /// Sold-room figures, plus the beds left unused inside sold reservations, shown as
        /// available beds in existing reservations.
        /// </summary>
        private struct SoldRoomCounts
        {
            public int Rooms;
            public int Beds;
            public int UnSoldBeds;
        }

        /// <summary>
        /// Entry point: normalizes the dates, resolves the product-type selection, writes the whole
        /// sheet through incomeComparisonByProductMonthly and converts it to a ReportModel. The
        /// selection must be set before the sheet is built, because the capacity counts, the SQL
        /// filter and the occupancy counter all read mSelectedProductTypes.
        /// </summary>
        public async Task<ReportModel> IncomeCompProductMonthlyReport(ReportParams pParams) // (IncomeCompProductMonthly)
        {
            mReportParams = pParams;
            // Start becomes midnight of its day and end the last second of its day. For example,
            // an end at 14:30 becomes 23:59:59 that day, so a range ending on a date includes the
            // whole date.
            mReportParams.StartDate = pParams.StartDate.Date;
            mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);

            // Loads every room product type, then narrows it to the parameter selection. An empty
            // selection makes the SQL product filter fall back to ProductID IS NULL.
            mProductTypes = await IncomeCompProduct.GetAllRoomProductTypes();
            mSelectedProductTypes = getSelectedProductTypes(mProductTypes);

            mIncludeConf = true;
            // Copies the normalized dates; the builder later moves them to the first of their
            // months, and the sub-header prints only month and year.
            mStartDate = mReportParams.StartDate;
            mEndDate = mReportParams.EndDate;

            //Generate header and body details
            List<string> header = new List<string>();
            string title = "Income by Products Monthly";
            header.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products.");
            header.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected.");

            List<string> headDates;
            getSubHeaderDates(out headDates);

            // Fresh worksheet with the cursor at the top-left. The builder depends on the
            // statistics block starting at row 1 and the sections at row 2.
            mExcelView = new ClosedXML("Income by Products Monthly");
            mCol = 1;
            mRow = 1;
            await incomeComparisonByProductMonthly();

            // The converter gets the normalized day-level start and end, not the month-aligned
            // dates used for the columns.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, title, headDates, header, mReportParams.StartDate, mReportParams.EndDate, true);
        }

        /// <summary>
        /// Builds the single sub-header line from month and year only.
        /// </summary>
        private void getSubHeaderDates(out List<string> pos_SubHeaderDates)
        {
            pos_SubHeaderDates = new List<string>();

            // Both month and year must match, so a range from one month to the same month a year
            // later still prints as a range.
            if (mStartDate.Month == mEndDate.Month && mStartDate.Year == mEndDate.Year)
            {
                pos_SubHeaderDates.Add("Generated for " + mStartDate.ToString("MM/yyyy"));
            }
            else
            {
                pos_SubHeaderDates.Add("Generated for " + mStartDate.ToString("MM/yyyy") + " to " + mEndDate.ToString("MM/yyyy"));
            }
        }

        /// <summary>
        /// Returns the types in pAllProductTypes whose IDs appear in the parameters' ProductTypes.
        /// Ghost types are dropped unless InclGhostRooms is set, and hourly types are dropped
        /// unless InclHourlyRooms is set. The result keeps the order of pAllProductTypes, not the
        /// order of the parameter list.
        /// </summary>
        private List<SdhProductTypeModel> getSelectedProductTypes(List<SdhProductTypeModel> pAllProductTypes)
        {
            List<SdhProductTypeModel> lSelectedProductTypes = new List<SdhProductTypeModel>();

            // A missing parameter list or type list gives an empty list rather than null, so
            // callers can read Count without a null check.
            if (this.mReportParams.ProductTypes == null || pAllProductTypes == null) { return new List<SdhProductTypeModel>(); }

            for (int i = 0; i < pAllProductTypes.Count; i++)
            {
                if (!this.mReportParams.InclGhostRooms &&
                    pAllProductTypes[i].IsGhostRoom)
                { continue; }

                // Here hourly means not 24-hour and neither conference flag set. Conference types
                // that are not 24-hour stay in even when hourly rooms are excluded.
                if (!this.mReportParams.InclHourlyRooms &&
                    !pAllProductTypes[i].Is24Hours &&
                    !pAllProductTypes[i].IsConference &&
                    !pAllProductTypes[i].IsConferenceRoom)
                { continue; }

                // Each matching entry in the parameter list adds the type again, so a TypeID
                // listed twice there adds that type twice.
                for (int j = 0; j < this.mReportParams.ProductTypes.Count; j++)
                {
                    if (pAllProductTypes[i].ProductTypeID == this.mReportParams.ProductTypes[j].TypeID)
                    {
                        lSelectedProductTypes.Add(pAllProductTypes[i]);
                    }
                }
            }

            return lSelectedProductTypes;
        }

        /// <summary>
        /// Divides by the denominator, but a zero or negative denominator is replaced by 1, so the
        /// numerator comes back unchanged. For example, 500 / 0 gives 500 and 500 / 4 gives 125.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            return pNumerator / (pDenominator <= 0 ? 1 : pDenominator);
        }
        /// <summary>
        /// Moves the cursor one row down in the statistics block and sets that row to regular
        /// weight. On the first month it first inserts a row below the current one, so each
        /// statistics line pushes that pass's transaction sections down by one row. Later months
        /// write into the rows already inserted.
        /// </summary>
        private int getNextRow(bool pIsFirstMonth)
        {
            if (pIsFirstMonth)
            {
                mExcelView.InsertRowsBelow(mRow, 1);
            }

            mRow++;

            mExcelView.setRowFontRegular(mRow);

            return mRow;
        }

        /// <summary>
        /// Row buffers for query results: one product, product-type or other ID with its summed
        /// amount for the month.
        /// </summary>
        public struct HasProductAmounts
        {
            public int ProdID;
            public decimal Amount;
        }

        public struct HasProductTypeAmounts
        {
            public int ProdTypeID;
            public decimal Amount;
        }

        public struct HasTypeAmounts
        {
            public int TypesID;
            public decimal Amount;
        }

        /// <summary>
        /// Name of the worksheet range that collects rows to delete; this class only adds rows to
        /// it.
        /// </summary>
        private string ROWS_TO_DELETE_RANGE { get { return "RowsToDelete"; } }
        /// <summary>
        /// Writes the whole sheet, one pass per month. Each pass writes the transaction sections
        /// downward from rowIndexAfterStatistics, then returns to row 1 and writes the statistics
        /// block above them. Every month starts its sections at the same row, and the queries
        /// return the same IDs in the same order each month, so a given row refers to the same item
        /// in every month column.
        /// </summary>
        private async Task incomeComparisonByProductMonthly()
        {
            // Statistics start on row 1 and transaction sections one row below them. The second
            // index moves down as the first month inserts statistics rows.
            int rowIndexStartStatistics = 1;

            int rowIndexAfterStatistics = 2;

            // Columns 2 to 4 get a currency format up front; other month columns are formatted row
            // by row as they are written.
            int[] currencyCols = new int[] { 2, 3, 4 };

            decimal totRoom = 0;
            decimal totConf = 0;
            decimal totExtra = 0;
            // Receives each section's monthly total from getIncomeComparisonMonthly.
            decimal holdMonthlyPeriod = 0;

            decimal totIncome = 0;

            // Conference income gets its own section only when the app check passes and at least
            // one product type, selected or not, is a conference type.
            bool hasConferenceRooms = (await Devices.MayExecuteApp(128)) && mProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Conference || PT.IsConference || PT.IsConferenceRoom);

            // Column 1 holds the item labels as text.
            mExcelView.setColFormat(1, "@");
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(1, 65);
            mExcelView.setColWidth(2, 16);
            mExcelView.setColWidth(3, 16);
            mExcelView.setColWidth(4, 16);

            mRow = rowIndexAfterStatistics;

            // At this point mRow is 2, so the per-cell "0" format covers only row 1 of columns 2
            // to 4.
            setFormats(currencyCols);
            // From here both dates are the first of their months, with the time part dropped.
            mStartDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);
            mEndDate = new DateTime(mEndDate.Year, mEndDate.Month, 1);
            mStartMonth = mStartDate;
            // With the end on day 1, this lands two days before the next month's first, for
            // example the 30th of a 31-day month. Only the Month of the result is read below.
            mEndMonth = mEndDate.AddMonths(1).AddDays(-(mEndDate.Day + 1));

            int months = 0;
            // Across years, months are counted on one scale of year*12+month. For example,
            // November of year Y to February of Y+1 gives (12(Y+1)+2) - (12Y+11) = 3. Within one
            // year the month numbers are simply subtracted.
            if (mStartDate.Year != mEndDate.Year)
            {
                months = (((mEndDate.Year * 12) + mEndDate.Month) - ((mStartDate.Year * 12) + mStartDate.Month));
            }
            else
            {
                months = (mEndMonth.Month - mStartMonth.Month);
            }

            mCol = 2;
            // The difference counts gaps, so one is added to count columns: November to February
            // gives 4. Months then fill columns 2 to 5 and the total goes in column 6.
            mMonths = months += 1;
            int totalColumn = months + 2;
            int monthDays = 0;
            // Remembers this month's column so that writers which step mCol can restore it.
            int tempCol = mCol;
            mIsOneMonth = (months == 1 ? true : false);

            // One pass per month column, from left to right.
            for (int i = 0; i < months; i++)
            {
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

                // Each month after the first moves the window forward one month from the previous
                // start.
                if (i > 0)
                {
                    mSelectedStartMonth = mSelectedStartMonth.AddMonths(1);
                    mSelectedEndMonth = mSelectedStartMonth.AddMonths(1).AddSeconds(1);
                }
                else
                {
                    mSelectedStartMonth = mStartMonth.Date;
                    mSelectedEndMonth = mSelectedStartMonth.AddMonths(1).AddSeconds(1);
                }

                // Whole days between start and end. One month plus one second yields the month's
                // day count, for example 30 for a 30-day month. This is the multiplier for the
                // room-night and bed-night capacities.
                monthDays = (mSelectedEndMonth - mSelectedStartMonth).Days;
                // Keeps the capacity and occupancy counts from using a zero or negative day span.
                if (monthDays <= 0) { monthDays = 1; }

                // The last pass writes the labels and formats of the total rows and, inside
                // getIncomeComparisonMonthly, marks empty product rows for deletion.
                mIsLastCol = (i == months - 1);

                // Transaction sections start at the same row every month, directly under the
                // statistics block.
                mRow = rowIndexAfterStatistics;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");

                // The section heading row is added to the deletion range on every pass.
                mExcelView.addRowToNamedRange(mRow, ROWS_TO_DELETE_RANGE);

                // Room charges: product rows limited to Room-type products in the selection,
                // selected by effective date. The call writes one row per product below a spacer
                // row and leaves mRow on the row after the last product, where the total goes.
                getIncomeComparisonMonthly("ProductID", "DateEffective", true, true, false, out holdMonthlyPeriod, true);
                // Earlier months write only the value. The last month also writes the label, bold,
                // the currency format and the SUM across the month columns into the total column.
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                    // Kept for the total-income row and for the room-only rates in the statistics
                    // block.
                    totRoom = holdMonthlyPeriod;
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                    totRoom = holdMonthlyPeriod;
                    mExcelView.setCellValue(mRow, 1, "Total Room income");
                    mExcelView.setRowFontBold(mRow);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                mRow += 1;

                if (hasConferenceRooms)
                {
                    // Conference charges use the same call with onlyAccom off and conferences not
                    // excluded, which selects Conference product types.
                    getIncomeComparisonMonthly("ProductID", "DateEffective", false, true, false, out holdMonthlyPeriod);
                    if (!mIsLastCol)
                    {
                        mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                        totConf = holdMonthlyPeriod;
                    }
                    else if (mIsLastCol)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                        totConf = holdMonthlyPeriod;
                        mExcelView.setCellValue(mRow, 1, "Total Conference income");
                        if (!mIsOneMonth)
                        {
                            mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                        }
                    }
                    mRow += 1;
                }

                // Extra charges: with onlyExstra set, the query keeps Extras product types. The
                // product filter is applied through the reservation alias R instead of the
                // transaction row.
                getIncomeComparisonMonthly("ProductID", "DateEffective", false, true, false, out holdMonthlyPeriod, true, true);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                    totExtra = holdMonthlyPeriod;
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Extra income");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }

                    totExtra = holdMonthlyPeriod;
                }
                mRow += 1;

                // One blank row before the income total.
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                // Unlike the section totals, the label, bold and formula are written on every
                // pass.
                mExcelView.setCellValue(mRow, 1, "Total income");
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // Sum of the three section totals for this month; totConf stays 0 when the
                // conference section is not shown.
                mExcelView.setCellValue(mRow, mCol, (totRoom + totConf + totExtra));
                totIncome = totRoom + totConf + totExtra;
                mRow += 1;

                decimal prevExpenses = 0;
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");

                // Levies grouped by levy ID. The four-argument overload turns off the
                // accommodation, extras and conference-type filters.
                getIncomeComparisonMonthly("LevyID", "DateEffective", out holdMonthlyPeriod, false);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total levies");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow += 1;
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Expenses");

                // Expenses grouped by expense type, selected by effective date.
                getIncomeComparisonMonthly("ExpenseTypeID", "DateEffective", out holdMonthlyPeriod, false);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total expenses");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                mRow += 1;
                // Kept for the GP row.
                prevExpenses = holdMonthlyPeriod;

                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // GP for this month is totIncome plus the expense section total, exactly as the
                // query summed it.
                mExcelView.setCellValue(mRow, mCol, (totIncome + prevExpenses));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow += 1;
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Refunds");

                // Refunds: payment types in the refund set, selected by effective date.
                getIncomeComparisonMonthly("PaymentTypeID", "DateEffective", out holdMonthlyPeriod, true);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total refunds");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow += 1;
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");
                // Payments by capture date, excluding the refund set. Here the label and formats
                // are written on every pass.
                getIncomeComparisonMonthly("PaymentTypeID", "DateCreated", out holdMonthlyPeriod, false);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total payments recorded");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow += 1;
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");

                // Same payment query, selected by the bank date column instead.
                getIncomeComparisonMonthly("PaymentTypeID", "BankDate", out holdMonthlyPeriod, false);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, holdMonthlyPeriod);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow += 1;

                // Back to row 1 for this month's statistics block.
                mRow = rowIndexStartStatistics;
                int totalRooms = 0;
                int totalBeds = 0;

                int totalGhostRooms = 0;
                int totalGhostRoomsPax = 0;
                int totalHourlyRooms = 0;
                int totalHourlyRoomsPax = 0;

                // Capacities from the product cache, expressed as room-nights and bed-nights over
                // monthDays.
                getTotalRooms(monthDays, out totalRooms, out totalBeds);
                getTotalGhostRooms(monthDays, out totalGhostRooms, out totalGhostRoomsPax);
                getTotalHourlyRooms(monthDays, out totalHourlyRooms, out totalHourlyRoomsPax);

                int totalBlockedRooms = 0;

                int totalSoldRooms = 0;
                int totalSoldRoomsBeds = 0;
                int totalSoldRoomsUnSoldBeds = 0;

                int totalSoldComplimentaryRooms = 0;
                int totalSoldComplimentaryRoomsBeds = 0;

                int totalSoldGhostRooms = 0;
                int totalSoldGhostRoomsBeds = 0;

                int totalSoldHourlyRooms = 0;
                int totalSoldHourlyRoomsBeds = 0;

                // Occupancy figures for the current window. Each call reads mSelectedStartMonth,
                // so these calls must run after the window is set for this pass.
                var blockedCounts = await getTotalBlockedRooms(monthDays);
                totalBlockedRooms = blockedCounts.Rooms;

                var soldCounts = await getTotalSoldRooms(monthDays);
                totalSoldRooms = soldCounts.Rooms;
                totalSoldRoomsBeds = soldCounts.Beds;
                totalSoldRoomsUnSoldBeds = soldCounts.UnSoldBeds;

                var compCounts = await getTotalSoldComplimentaryRooms(monthDays);
                totalSoldComplimentaryRooms = compCounts.Rooms;
                totalSoldComplimentaryRoomsBeds = compCounts.Beds;

                var ghostCounts = await getTotalSoldGhostRooms(monthDays);
                totalSoldGhostRooms = ghostCounts.Rooms;
                totalSoldGhostRoomsBeds = ghostCounts.Beds;

                var hourlyCounts = await getTotalSoldHourlyRooms(monthDays);
                totalSoldHourlyRooms = hourlyCounts.Rooms;
                totalSoldHourlyRoomsBeds = hourlyCounts.Beds;

                // Header row: it is registered as a column-header row on every pass, and the month
                // label goes in this month's column.
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                mExcelView.setCellValue(mRow, 1, "Statistics");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                // printIncomeComparisonByMonthsHeaders moves mCol past the cell it writes, so mCol
                // is put back to this month's column.
                printIncomeComparisonByMonthsHeaders(mStartMonth.AddMonths(i).ToString("MMM yyyy"));
                mCol = tempCol;

                // From here each getNextRow call adds one statistics line. On the first month it
                // also inserts a worksheet row, pushing the transaction sections down.
                mRow = getNextRow(i == 0);
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Days");
                // Calendar days of this month, written as text; the value equals monthDays.
                mExcelView.setCellValue(mRow, mCol, DateTime.DaysInMonth(mStartDate.AddMonths(i).Year, mStartDate.AddMonths(i).Month).ToString());
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow(i == 0);
                mCol = tempCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "Total Rooms");
                // Total Rooms leaves ghost rooms out of the 24-hour capacity.
                mExcelView.setCellValue(mRow, mCol, (totalRooms - totalGhostRooms));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                if (mReportParams.InclGhostRooms)
                {
                    mCol = tempCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                    mExcelView.setCellValue(mRow, mCol, totalGhostRooms);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                    mRow = getNextRow(i == 0);
                }

                mCol = tempCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
                mExcelView.setCellValue(mRow, mCol, totalBlockedRooms);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                // Sellable room-nights are capacity less ghost and out-of-service rooms, for
                // example 300 - 30 - 20 = 250. This is the divisor for the RevPAR rows and for
                // room occupancy.
                int totalRoomsToSell = (totalRooms - totalGhostRooms - totalBlockedRooms);

                mCol = tempCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalRoomsToSell);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                mCol = tempCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalSoldRooms);

                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                if (mReportParams.InclGhostRooms)
                {
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, mCol, totalSoldGhostRooms);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                    mRow = getNextRow(i == 0);
                }

                if (mReportParams.InclComplimentaryTypes)
                {
                    mCol = tempCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                    mExcelView.setCellValue(mRow, mCol, totalSoldComplimentaryRooms);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                    mRow = getNextRow(i == 0);
                }

                // The extra getNextRow call leaves a blank line before the bed figures.
                mRow = getNextRow(i == 0);
                mCol = tempCol;
                mExcelView.setCellValue(mRow, 1, "Total Beds");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalBeds);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                mCol = tempCol;
                mExcelView.setCellValue(mRow, 1, "No. of Guests");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalSoldRoomsBeds);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                if (mReportParams.InclComplimentaryTypes)
                {
                    mCol = tempCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldComplimentaryRoomsBeds);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                    mRow = getNextRow(i == 0);
                }

                if (mReportParams.InclGhostRooms)
                {
                    mCol = tempCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldGhostRoomsBeds);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                    mRow = getNextRow(i == 0);
                }

                mCol = tempCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
                mExcelView.setCellValue(mRow, mCol, totalSoldRoomsUnSoldBeds);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                // Beds still free are bed capacity less sold beds, less complimentary and ghost
                // beds when those are included. For example, 600 - 240 - 10 = 350.
                int totalBedsSell = totalBeds - totalSoldRoomsBeds;
                if (mReportParams.InclComplimentaryTypes)
                {
                    totalBedsSell -= totalSoldComplimentaryRoomsBeds;
                }
                if (mReportParams.InclGhostRooms)
                {
                    totalBedsSell -= totalSoldGhostRoomsBeds;
                }

                mCol = tempCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
                mExcelView.setCellValue(mRow, mCol, totalBedsSell);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                mRow = getNextRow(i == 0);
                decimal div = 1;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Average Room Rate");

                // Average Room Rate divides room income by paid plus complimentary rooms sold.
                // With both at 0 the divisor becomes 1, and the rate equals room income.
                div = totalSoldRooms + totalSoldComplimentaryRooms;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, div));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, div));
                    if (!mIsOneMonth)
                    {
                        // In the last column the total cell averages the monthly rates: the SUM
                        // over the month columns divided by the month count, for example
                        // =SUM(B5:D5)/3 for three months.
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")" + "/" + months);
                    }
                }

                mRow = getNextRow(i == 0);
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");
                // RevPAR divides by sellable room-nights; its total column sums the monthly
                // values.
                div = totalRoomsToSell;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, div));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, div));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow = getNextRow(i == 0);
                div = totalRoomsToSell;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);

                mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
                // Same divisor applied to all income; written and summed on every pass.
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, div));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow(i == 0);
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
                // RevPOR divides by rooms sold, counting complimentary rooms too.
                div = (totalSoldRooms + totalSoldComplimentaryRooms);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, div));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, div));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow = getNextRow(i == 0);
                div = (decimal)(totalSoldRooms + totalSoldComplimentaryRooms);
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, div));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow(i == 0);
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
                // Guests for the per-guest rates are sold beds plus complimentary and ghost beds
                // when those are included.
                div = (decimal)totalSoldRoomsBeds;
                if (mReportParams.InclComplimentaryTypes)
                {
                    div += totalSoldComplimentaryRoomsBeds;
                }
                if (mReportParams.InclGhostRooms)
                {
                    div += totalSoldGhostRoomsBeds;
                }
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, div));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, div));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow = getNextRow(i == 0);
                div = (decimal)totalSoldRoomsBeds;
                if (mReportParams.InclComplimentaryTypes)
                {
                    div += totalSoldComplimentaryRoomsBeds;
                }
                if (mReportParams.InclGhostRooms)
                {
                    div += totalSoldGhostRoomsBeds;
                }
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, div));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow(i == 0);
                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
                // Room occupancy is rooms sold (paid plus complimentary) over sellable
                // room-nights, written as text with a % sign. For example, 50 of 200 gives 25
                // percent. The percentage rows get no total formula.
                decimal numerator = (decimal)(totalSoldRooms + totalSoldComplimentaryRooms);
                div = (decimal)totalRoomsToSell;
                mExcelView.setCellValue(mRow, mCol, string.Format("{0}%", Math.Round(getSafeDivisionResult(numerator, div) * 100, 2)));

                mRow = getNextRow(i == 0);
                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
                // Bed occupancy compares sold beds with the full bed capacity, not with the
                // sellable beds.
                mExcelView.setCellValue(mRow, mCol, string.Format("{0}%", Math.Round(getSafeDivisionResult(totalSoldRoomsBeds, totalBeds) * 100, 2)));

                // Two getNextRow calls leave a blank line before the hourly section.
                mRow = getNextRow(i == 0);
                mRow = getNextRow(i == 0);

                // Hourly rows appear only when they are included and some product type, selected
                // or not, is not 24-hour. The test gives the same result on every pass, which
                // keeps the block height equal across months.
                if (mReportParams.InclHourlyRooms)
                {
                    if (mProductTypes.Any(PT => !PT.Is24Hours))
                    {
                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
                        mExcelView.setCellValue(mRow, mCol, totalHourlyRooms);
                        if (!mIsOneMonth)
                        {
                            mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                        }

                        mRow = getNextRow(i == 0);
                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
                        mExcelView.setCellValue(mRow, mCol, totalSoldHourlyRooms);
                        if (!mIsOneMonth)
                        {
                            mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                        }

                        mRow = getNextRow(i == 0);
                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
                        mExcelView.setCellValue(mRow, mCol, totalSoldHourlyRoomsBeds);
                        if (!mIsOneMonth)
                        {
                            mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                        }

                        mRow = getNextRow(i == 0);
                    }
                }

                // Steps past the statistics block, moves to the next month column, and starts the
                // next pass's sections at the row below the block, where the first month's inserts
                // pushed them.
                mRow += 1;
                mCol += 1;
                tempCol = mCol;
                rowIndexAfterStatistics = mRow;
            }

            // After the loop mCol is one past the last month, which is the total column, for
            // example 6 for four months.
            if (!mIsOneMonth)
            {
                mExcelView.setRowFontBold(rowIndexStartStatistics);
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setCellValue(rowIndexStartStatistics, mCol, "Total");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            }
        }

        /// <summary>
        /// Applies the currency format to whole columns, then overrides the cells in rows 1 to mRow
        /// - 1 with the "0" format.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            foreach (int col in pCols)
            {
                mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            }
            for (int row = 1; row < mRow; row++)
            {
                foreach (int col in pCols)
                {
                    mExcelView.setCellFormat(row, col, "0");
                }
            }
        }
        /// <summary>
        /// Writes the month label at mCol and leaves mCol one column to the right.
        /// </summary>
        private void printIncomeComparisonByMonthsHeaders(String pSourceHeader)
        {
            int tempcol = mCol;
            mCol = tempcol;
            mExcelView.setCellValue(mRow, mCol++, pSourceHeader.ToString());
        }

        /// <summary>
        /// Counts active products of the selected active 24-hour Room types, skipping conference
        /// types, and counts beds as MaxPax per room. Both totals are then multiplied by the days;
        /// for example, 10 rooms of MaxPax 2 over 30 days give 300 rooms and 600 beds.
        /// </summary>
        private void getTotalRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;

            var holdProductTypeSelected = mSelectedProductTypes.ToList();
            // A missing product cache leaves both counts at zero.
            if (holdProductTypeSelected == null || SdlCache.Products == null) { return; }
            foreach (var pt in holdProductTypeSelected)
            {
                if (!pt.IsActive) { continue; }
                if (!pt.Is24Hours) { continue; }
                if (pt.IsConferenceRoom || pt.IsConference) { continue; }
                if (pt.ProductTypeType != ProductTypeTypes.Room) { continue; }
                foreach (var p in SdlCache.Products)
                {
                    if (!p.IsActive) { continue; }
                    if (pt.ProductTypeID != p.ProductTypeID) { continue; }

                    outTotalRooms += 1;
                    outTotalBeds += pt.MaxPax;
                }
            }
            // The multiplication by days happens once, after all types are counted.
            outTotalRooms = outTotalRooms * pDaysInMonth;
            outTotalBeds = outTotalBeds * pDaysInMonth;
        }

        /// <summary>
        /// Same counting for selected ghost Room types; the statistics block subtracts the ghost
        /// rooms from the 24-hour capacity.
        /// </summary>
        private void getTotalGhostRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;

            var holdProductTypeSelected = mSelectedProductTypes.ToList();
            if (holdProductTypeSelected == null || SdlCache.Products == null) { return; }
            foreach (var pt in holdProductTypeSelected)
            {
                if (!pt.IsActive) { continue; }
                if (pt.IsConferenceRoom || pt.IsConference) { continue; }
                // The condition reduces to IsGhostRoom, so ghost types are counted whether or not
                // they are 24-hour.
                if (!(pt.IsGhostRoom || (pt.IsGhostRoom && !pt.Is24Hours))) { continue; }
                if (pt.ProductTypeType != ProductTypeTypes.Room) { continue; }
                foreach (var p in SdlCache.Products)
                {
                    if (!p.IsActive) { continue; }
                    if (pt.ProductTypeID != p.ProductTypeID) { continue; }

                    outTotalRooms += 1;
                    outTotalBeds += pt.MaxPax;
                }
            }
            outTotalRooms = outTotalRooms * pDaysInMonth;
            outTotalBeds = outTotalBeds * pDaysInMonth;
        }

        /// <summary>
        /// Same counting for selected hourly Room types: active, not 24-hour, not ghost and not
        /// conference.
        /// </summary>
        private void getTotalHourlyRooms(int pDaysInMonth, out int outTotalHourlyRooms, out int outTotalHourlyBeds)
        {
            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;

            var holdProductTypeSelected = mSelectedProductTypes.ToList();
            if (holdProductTypeSelected == null || SdlCache.Products == null) { return; }
            foreach (var pt in holdProductTypeSelected)
            {
                if (!pt.IsActive) { continue; }
                if (pt.IsConferenceRoom || pt.IsConference) { continue; }
                if (pt.IsGhostRoom) { continue; }
                if (pt.Is24Hours) { continue; }
                if (pt.ProductTypeType != ProductTypeTypes.Room) { continue; }
                foreach (var p in SdlCache.Products)
                {
                    if (!p.IsActive) { continue; }
                    if (pt.ProductTypeID != p.ProductTypeID) { continue; }

                    outTotalHourlyRooms += 1;
                    outTotalHourlyBeds += pt.MaxPax;
                }
            }
            outTotalHourlyRooms = outTotalHourlyRooms * pDaysInMonth;
            outTotalHourlyBeds = outTotalHourlyBeds * pDaysInMonth;
        }

        /// <summary>
        /// Creates the counter once per instance from the product lists as they stand at the first
        /// call; later months reuse it.
        /// </summary>
        private OccupancyDayCounter getOccupancyCounter()
        {
            if (mOccupancyCounter == null)
            {
                mOccupancyCounter = new OccupancyDayCounter(mProductTypes, mSelectedProductTypes);
            }
            return mOccupancyCounter;
        }

        /// <summary>
        /// This and the following wrappers pass the current month's start and day count to the
        /// occupancy counter and copy its figures into this class's count structs.
        /// </summary>
        private async Task<RoomBedCounts> getTotalBlockedRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountBlockedRoomsAsync(mSelectedStartMonth, pDaysInMonth);
            return new RoomBedCounts { Rooms = counts.Rooms, Beds = counts.Beds };
        }

        private async Task<SoldRoomCounts> getTotalSoldRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountSoldRoomsAsync(mSelectedStartMonth, pDaysInMonth);
            return new SoldRoomCounts { Rooms = counts.Rooms, Beds = counts.Beds, UnSoldBeds = counts.UnsoldBeds };
        }

        private async Task<RoomBedCounts> getTotalSoldComplimentaryRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountSoldComplimentaryRoomsAsync(mSelectedStartMonth, pDaysInMonth);
            return new RoomBedCounts { Rooms = counts.Rooms, Beds = counts.Beds };
        }

        private async Task<RoomBedCounts> getTotalSoldGhostRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountSoldGhostRoomsAsync(mSelectedStartMonth, pDaysInMonth);
            return new RoomBedCounts { Rooms = counts.Rooms, Beds = counts.Beds };
        }

        private async Task<RoomBedCounts> getTotalSoldHourlyRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountSoldHourlyRoomsAsync(mSelectedStartMonth, pDaysInMonth);
            return new RoomBedCounts { Rooms = counts.Rooms, Beds = counts.Beds };
        }

        // IncomeComparisonMonthly
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, out decimal totalPerMonth, bool pIsRefunds)
        {
            // Overload for levies, expenses, refunds and payments: no accommodation, extras or
            // conference-type filter, with rows grouped by the given ID column.
            getIncomeComparisonMonthly(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPerMonth, false, false);
        }

        /// <summary>
        /// Builds and runs one monthly SQL query, writes one worksheet row per returned ID in
        /// column mCol from mRow onward, and returns the month total through totalPerMonth. The
        /// outer SELECT lists every non-cancelled ID that matches the filters, with no date
        /// condition. A correlated subquery sums only the rows whose date column falls inside the
        /// month window. As a result, each month yields the same IDs in ID order, and a month with
        /// no activity still gets a row.
        /// </summary>
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, bool onlyAccom, bool pIsByProduct,
                                                bool pIsRefunds, out decimal totalPerMonth, bool pExcludeConferences = false,
                                                bool onlyExstra = false)
        {
            int outintvalue = -1;
            int outhldintvalue = -1;
            decimal outdecvalue = 0;
            string inSQL = "";
            string sqlstring = "";

            totalPerMonth = 0;
            try
            {
                // Amounts include tax when the parameters ask for it; otherwise Tax1 is taken off
                // each amount before summing.
                if (mReportParams.ShowAmountsVatIncl)
                    inSQL = "SELECT SUM(sumTrans.Amount)";
                else
                    inSQL = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";

                // Grouping by product type (pIsByProduct false) matches the subquery rows through
                // their product's type; every other case matches on the ID column itself.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    inSQL = inSQL + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                }
                else
                {
                    inSQL = inSQL + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }

                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    sqlstring = "SELECT SdlProducts.ProductTypeID,";
                }
                else
                {
                    sqlstring = "SELECT SdTransactions_1." + IDFieldName + ",";
                }

                // The window is closed at both ends; @mSelectedEndMonth is bound below to one
                // second before the next month.
                sqlstring = sqlstring + "(" + inSQL + " AND sumTrans." + DateFieldName + " >= @mSelectedStartMonth AND sumTrans." + DateFieldName + " <= @mSelectedEndMonth) FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                // Product queries join products and product types so the filters below can read
                // ProductTypeType.
                if (IDFieldName.ToLower() == "productid")
                {
                    sqlstring += " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                }

                // Only non-cancelled transactions that carry the grouping ID are listed.
                sqlstring = sqlstring + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";
                // Add product type
                string extrasql = getSelectedParametersString(onlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
                if (!string.IsNullOrEmpty(extrasql.Trim()))
                {
                    // getSelectedParametersString returns text that begins with " AND". Dropping
                    // the first four characters leaves a fragment such as " (…)" or " X.ProductID
                    // IS NULL", which can follow OR here and " AND" below.
                    extrasql = extrasql.Substring(4, extrasql.Length - 4);

                    // A transaction passes when it has no reservation, or when its reservation is
                    // returned by the SdReservations subquery.
                    sqlstring = sqlstring + " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR  (R.ReservationID = SdTransactions_1.ReservationID OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + extrasql + ")))";
                }
                if (IDFieldName.ToLower() == "productid")
                {
                    // Room calls keep Room-type products, extras calls keep Extras, and the
                    // remaining product calls keep Conference types. Room and conference calls
                    // also repeat the product filter on the transaction itself.
                    if (onlyAccom)
                    {
                        sqlstring = sqlstring + " AND (SdlProductTypes.ProductTypeType = " + Convert.ToInt32(ProductTypeTypes.Room).ToString() + ")";
                        if (!string.IsNullOrEmpty(extrasql.Trim()))
                        {
                            sqlstring = sqlstring + " AND" + extrasql;
                        }
                    }
                    else if (onlyExstra)
                    {
                        sqlstring = sqlstring + " AND (SdlProductTypes.ProductTypeType = " + Convert.ToInt32(ProductTypeTypes.Extras).ToString() + ")";
                    }
                    else if (!pExcludeConferences)
                    {
                        sqlstring = sqlstring + " AND (SdlProductTypes.ProductTypeType = " + Convert.ToInt32(ProductTypeTypes.Conference).ToString() + ")";
                        if (!string.IsNullOrEmpty(extrasql.Trim()))
                        {
                            sqlstring = sqlstring + " AND" + extrasql;
                        }
                    }
                }

                // Payment rows are split into the refund set, which is the four refund payment
                // types plus any type flagged ShowRefund, and everything else.
                if (IDFieldName.ToLower() == "paymenttypeid")
                {
                    if (pIsRefunds)
                    {
                        sqlstring = sqlstring + " AND ((SdTransactions_1.PaymentTypeID = " + Convert.ToInt32(PaymentTypesEnum.REFUND_CASH).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + Convert.ToInt32(PaymentTypesEnum.REFUND_CARD).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + Convert.ToInt32(PaymentTypesEnum.REFUND_EFT).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + Convert.ToInt32(PaymentTypesEnum.REFUND_CHEQUE).ToString() + ") OR (SdTransactions_1.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        sqlstring = sqlstring + " AND ((SdTransactions_1.PaymentTypeID <> " + Convert.ToInt32(PaymentTypesEnum.REFUND_CASH).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + Convert.ToInt32(PaymentTypesEnum.REFUND_CARD).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + Convert.ToInt32(PaymentTypesEnum.REFUND_EFT).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + Convert.ToInt32(PaymentTypesEnum.REFUND_CHEQUE).ToString() + ") AND (SdTransactions_1.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                }

                // Rows come back ordered by ID, which keeps row positions the same from month to
                // month.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    sqlstring += " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                }
                else
                {
                    sqlstring = sqlstring + " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                }

                List<DBParam> holdParams = new List<DBParam>();
                DBParam holdParam;
                holdParam = new DBParam();
                holdParam.Name = "@mSelectedStartMonth";
                holdParam.DBType = DbType.DateTime;
                holdParam.Value = mSelectedStartMonth;
                holdParams.Add(holdParam);
                holdParam = new DBParam();
                holdParam.Name = "@mSelectedEndMonth";
                holdParam.DBType = DbType.DateTime;
                // End of window less two seconds is the start plus one month minus one second, the
                // last second of the month.
                holdParam.Value = mSelectedEndMonth.AddSeconds(-2);
                holdParams.Add(holdParam);

                List<int> lAmountRowsForRefund = new List<int>();
                // The buffers are structs, so each Add stores a copy, and reusing one variable in
                // the loop is enough.
                HasProductAmounts prodAmounts;
                prodAmounts = new HasProductAmounts();
                List<HasProductAmounts> mProdAmounts = new List<HasProductAmounts>();
                HasProductTypeAmounts prodTypeAmounts;
                prodTypeAmounts = new HasProductTypeAmounts();
                List<HasProductTypeAmounts> mProdTypeAmounts = new List<HasProductTypeAmounts>();
                HasTypeAmounts typeAmounts;
                typeAmounts = new HasTypeAmounts();
                List<HasTypeAmounts> mTypesAmounts = new List<HasTypeAmounts>();
                // Runs the query synchronously by reading .Result on the returned task.
                DataTable dataTableLocal = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlstring, holdParams).Result);

                // Total column, two past the month count, matching totalColumn in the builder.
                int colLast = mMonths + 2;

                int counter = 0;

                mProdAmounts.Clear();
                mProdTypeAmounts.Clear();
                mTypesAmounts.Clear();

                if (dataTableLocal.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow dr in dataTableLocal.Rows)
                    {
                        counter += 1;
                        // The exact-case comparison with "ProductID" matches the name the builder
                        // passes.
                        if (IDFieldName == "ProductID")
                        {
                            if (pIsByProduct)
                            {
                                outintvalue = DBUtils.SQLObjectGetId(dr[0]);
                                outdecvalue = DBUtils.SQLObjectGetDecimal(dr[1]);
                                prodAmounts.ProdID = outintvalue;
                                prodAmounts.Amount = outdecvalue;
                                mProdAmounts.Add(prodAmounts);
                            }
                            else
                            {
                                outhldintvalue = DBUtils.SQLObjectGetId(dr[0]);
                                outdecvalue = DBUtils.SQLObjectGetDecimal(dr[1]);
                                prodTypeAmounts.ProdTypeID = outhldintvalue;
                                prodTypeAmounts.Amount = outdecvalue;
                                mProdTypeAmounts.Add(prodTypeAmounts);
                            }
                        }
                        else
                        {
                            outintvalue = DBUtils.SQLObjectGetId(dr[0]);
                            outdecvalue = DBUtils.SQLObjectGetDecimal(dr[1]);
                            typeAmounts.TypesID = outintvalue;
                            typeAmounts.Amount = outdecvalue;
                            mTypesAmounts.Add(typeAmounts);
                        }
                    }
                }

                // Writing splits three ways: per product, per product type, or per levy, expense
                // or payment ID.
                if (IDFieldName == "ProductID")
                {
                    if (pIsByProduct)
                    {
                        if (mProdAmounts != null)
                        {
                            // The spacer leaves a blank line under the section heading; the first
                            // product goes on the row after it.
                            mRow += 1; // add spacer
                            foreach (HasProductAmounts ha in mProdAmounts)
                            {
                                // Positive amounts are written as numbers in the currency format.
                                // Zero or negative amounts are written as the text "0.00", while
                                // the real amount still goes into totalPerMonth.
                                if (ha.Amount > 0)
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProduct.GetProductName(ha.ProdID) + " - " + SdhProduct.GetProductDescription(ha.ProdID));
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, ha.Amount);
                                    if (!mIsOneMonth)
                                    {
                                        // Each pass writes the same SUM formula over all month
                                        // columns into the total column.
                                        mExcelView.setCellSumFormula1(mRow, colLast,
                                            "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, (colLast - 1)) + ")");
                                    }
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellWrapText(mRow, colLast);
                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProduct.GetProductName(ha.ProdID) + " - " + SdhProduct.GetProductDescription(ha.ProdID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, "0.00");
                                    if (!mIsOneMonth)
                                    {
                                        mExcelView.setCellSumFormula1(mRow, colLast,
                                        "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, (colLast - 1)) + ")");
                                    }
                                }
                                // Each written row is remembered so the last pass can look for
                                // rows whose total is empty or zero.
                                lAmountRowsForRefund.Add(mRow);
                                mRow += 1;
                                totalPerMonth += ha.Amount;
                            }

                            // Check rows for deletion
                            if (mIsLastCol && lAmountRowsForRefund.Count > 0)
                            {
                                int rowMIN = lAmountRowsForRefund.Min();
                                int rowMAX = lAmountRowsForRefund.Max();

                                try
                                {
                                    // Walks from the last product row up to, but not including,
                                    // the first, reading the text in the total column. Rows
                                    // holding text other than empty, "0.00" or "0" are kept; the
                                    // others join the deletion range. Any error in this walk is
                                    // ignored.
                                    for (int rIndex = lAmountRowsForRefund.Min(); rowMAX > rIndex; rowMAX--)
                                    {
                                        string cellText = mExcelView.getCellText(rowMAX, colLast);
                                        if (!string.IsNullOrEmpty(cellText) && cellText != "0.00" && cellText != "0") { continue; }
                                        mHasRowsToDelete = true;
                                        mExcelView.addRowToNamedRange(rowMAX, ROWS_TO_DELETE_RANGE);
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        if (mProdTypeAmounts != null)
                        {
                            mRow += 1; // add spacer
                            foreach (HasProductTypeAmounts ha in mProdTypeAmounts)
                            {
                                // A type row shows its amount when it is room income or rounds to
                                // non-zero. Otherwise the text "0.00" is written, and on the last
                                // pass the row is marked for deletion when its total cell is
                                // empty.
                                if (onlyAccom || !mayNotShowMonthly(ha.Amount))
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProductType.GetName(ha.ProdTypeID) + " - " + SdhProductType.GetDescription(ha.ProdTypeID));
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, ha.Amount);
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    if (!mIsOneMonth)
                                    {
                                        mExcelView.setCellSumFormula1(mRow, colLast,
                                            "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, (colLast - 1)) + ")");
                                    }
                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProductType.GetName(ha.ProdTypeID) + " - " + SdhProductType.GetDescription(ha.ProdTypeID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, "0.00");

                                    if (mIsLastCol && mExcelView.getCellText(mRow, colLast) == "")
                                    {
                                        mHasRowsToDelete = true;
                                        mExcelView.addRowToNamedRange(mRow, ROWS_TO_DELETE_RANGE);
                                    }
                                }
                                mRow += 1;
                                totalPerMonth += ha.Amount;
                            }
                        }
                    }
                }
                else
                {
                    if (mTypesAmounts != null)
                    {
                        mRow += 1; // add spacer
                        foreach (HasTypeAmounts ha in mTypesAmounts)
                        {
                            // Labels come from the levy, expense-type or payment-type lookups for
                            // the ID. An unknown field name gets an empty label but still adds a
                            // row and its amount.
                            if (IDFieldName == "LevyID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdhLevies.GetLevyName(ha.TypesID) + " - " + SdhLevies.GetLevyDescription(ha.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, ha.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, colLast,
                                        "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, (colLast - 1)) + ")");
                                }
                            }
                            else if (IDFieldName == "ExpenseTypeID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdlExpenseType.GetExpenseTypeName(ha.TypesID) + " - " + SdlExpenseType.GetExpenseTypeDescription(ha.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, ha.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, colLast,
                                        "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, (colLast - 1)) + ")");
                                }
                            }
                            else if (IDFieldName == "PaymentTypeID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdlPaymentType.GetPaymentTypeName(ha.TypesID) + " - " + SdlPaymentType.GetPaymentTypeDescription(ha.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, ha.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, colLast,
                                        "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, (colLast - 1)) + ")");
                                }
                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, 1, "");
                            }
                            mRow += 1;
                            totalPerMonth += ha.Amount;
                        }
                    }
                }
                // End
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the same message, with the original exception kept
                // as the inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// True when the amount rounds to zero at two decimals: 0.004 gives true and 0.006 gives
        /// false.
        /// </summary>
        private bool mayNotShowMonthly(decimal pPeriod)
        {
            return Math.Round(pPeriod, 2) == 0;
        }

        /// <summary>
        /// Builds a SQL fragment that restricts ProductID to the active products of selected Room
        /// or Conference types. For alias A it returns " AND (A.ProductID = 1 OR A.ProductID = 2)",
        /// or " AND A.ProductID IS NULL" when none qualify, so an empty selection matches no
        /// product rows.
        /// </summary>
        private String getSelectedParametersString(String pTableAlias)
        {
            var selectedProductTypeList = mSelectedProductTypes;
            bool includeComplementaryTypes = mReportParams.InclComplimentaryTypes;
            bool includeGhostRooms = mReportParams.InclGhostRooms;
            bool includeHourlyRooms = mReportParams.InclHourlyRooms;

            String outstring = "";
            // A blank alias leaves bare column names.
            if (!String.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias += ".";
            }

            // An empty selection skips the loop and falls through to the IS NULL form.
            if (selectedProductTypeList.Count > 0)
            {
                foreach (var P in SdlCache.Products)
                {
                    if (!P.IsActive) { continue; }

                    // The type is looked up in all product types, and a product whose type is
                    // missing there is skipped.
                    var spt = mProductTypes.FirstOrDefault(PT => PT.ProductTypeID == P.ProductTypeID);
                    if (spt == null) { continue; } // could be race condition with data from cache
                    if (!(spt.ProductTypeType == ProductTypeTypes.Room || spt.ProductTypeType == ProductTypeTypes.Conference)) { continue; }

                    if (!mIncludeConf && spt.IsConferenceRoom) { continue; }
                    if (!selectedProductTypeList.Any(pt => pt.ProductTypeID == P.ProductTypeID)) { continue; }

                    // Each qualifying product adds one OR term; the trailing " OR " is cut below.
                    outstring += pTableAlias + "ProductID" + " = " + P.ProductID.ToString() + " OR ";
                }
            }

            if (!String.IsNullOrEmpty(outstring.Trim()))
            {
                // Removes the last four characters, which are the trailing " OR ".
                outstring = outstring.Substring(0, (outstring.Length - 4));
                outstring = " AND " + "(" + outstring + ")";
            }
            else
            {
                outstring = " AND " + pTableAlias + "ProductID" + " IS NULL";
            }

            // Complimentary reservation types are excluded only for aliases that do not contain
            // "SdTransactions", that is the reservation alias R, where ReservationTypeID is read.
            if (!includeComplementaryTypes && !pTableAlias.Contains("SdTransactions"))
            {
                outstring += " AND " + pTableAlias + "ReservationTypeID" + "<>" + Convert.ToInt32(ReservationTypes.Complimentary).ToString();
            }

            return outstring;
        }
    }
}
