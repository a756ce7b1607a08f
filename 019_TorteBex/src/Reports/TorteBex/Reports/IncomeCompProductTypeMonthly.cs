/*
 * Builds a monthly income and statistics spreadsheet for the selected product types and returns it
 * converted to a ReportModel. The public entry method normalizes the date range, loads and filters
 * the product types, then getIncomeComparisonByCategoriesMonthly walks the range month by month,
 * writing one value column per month. For each income, levy, expense, refund and payment section,
 * getIncomeComparisonMonthly runs a grouped SQL query, and the occupancy helpers supply room and
 * bed counts. All methods share the sheet cursor in mRow and mCol and the current month window in
 * mSelectedStartMonth and mSelectedEndMonth, so the query and counter helpers rely on the loop
 * having set that window first. Rows that end up empty are collected in a named range and cleared
 * after the last month is written.
 */
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using BelraBex;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Revenue
{
    [Guid("A853B7DA-A112-4D96-8CEB-6D1626C14CBE")]
    public class IncomeCompProductTypeMonthly
    {
        #region PRIVATE MEMBERS

        /// <summary>
        /// Report parameters, with StartDate cut to midnight and EndDate moved to the last second
        /// of its day by the entry method.
        /// </summary>
        private ReportParams mReportParams;
        /// <summary>
        /// Sheet the report is written into; every write goes through it, and it is handed to the
        /// converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor: mCol is the value column of the month being written (2 for the first
        /// month) and mRow the current row; the helper methods read and advance mRow as they print.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Requested range; after the sub-header is built, both are reset to the first day of their
        /// months and drive the month count.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// mStartMonth is the first day of the first month and the base for each month's header;
        /// mEndMonth falls inside the last month and is only used to count months within a single
        /// year.
        /// </summary>
        private DateTime mStartMonth;
        private DateTime mEndMonth;
        /// <summary>
        /// Number of month columns; getIncomeComparisonMonthly uses it to place the total column at
        /// mMonths + 2.
        /// </summary>
        private int mMonths;
        /// <summary>
        /// Window of the month being written: the start is day 1 at midnight and the end is one
        /// second past the next month's start; the SQL parameters and the occupancy counter both
        /// read it.
        /// </summary>
        private DateTime mSelectedStartMonth;
        private DateTime mSelectedEndMonth;
        /// <summary>
        /// True while the last month's column is written; only then are total labels, the divided
        /// average and row-deletion marks set.
        /// </summary>
        private bool mIsLastCol;
        /// <summary>
        /// True when the range covers a single month, in which case no total column or SUM formulas
        /// are written.
        /// </summary>
        private bool mIsOneMonth;
        /// <summary>
        /// All room product types loaded from the store, and the subset kept by
        /// getSelectedProductTypes; the counts and SQL filters use the subset, while some checks
        /// look at the full list.
        /// </summary>
        private List<SdhProductTypeModel> mProductTypes;
        private List<SdhProductTypeModel> mSelectedProductTypes;
        /// <summary>
        /// Set when any row has been added to the RowsToDelete named range, so the entry method
        /// clears that range only when needed.
        /// </summary>
        private bool mHasRowsToDelete;
        /// <summary>
        /// Assigned only true in this class, so getSelectedParametersString keeps conference-room
        /// products in its filter.
        /// </summary>
        private bool mIncludeConf = true;
        /// <summary>
        /// Created on first use by getOccupancyCounter and reused for every month.
        /// </summary>
        private OccupancyDayCounter mOccupancyCounter;

        /// <summary>
        /// Name of the named range that collects rows to be cleared once all months are written.
        /// </summary>
        private string ROWS_TO_DELETE_RANGE
        {
            get
            {
                return "RowsToDelete";
            }
        }
        #endregion



        #region PUBLIC METHODS
        /// <summary>
        /// Runs the whole report: stores and normalizes the parameters, resolves the selected
        /// product types, prepares the headers, fills a fresh sheet month by month and converts it.
        /// The order matters, because getSelectedProductTypes reads mReportParams and
        /// getSubHeaderDates reads the dates before the monthly builder resets them to day 1.
        /// </summary>
        public async Task<ReportModel> IncomeCompProductTypeMonthlyReport(SdlReportModels.ReportParams pParams)
        {



            mReportParams = pParams;
            mReportParams.StartDate = pParams.StartDate.Date;
            // Moves the end to the last second of its day, so a chosen end day becomes that day at
            // 23:59:59 and transactions on the final day fall inside the range.
            mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);

            mProductTypes = await IncomeCompProduct.GetAllRoomProductTypes();
            // Filtering needs mReportParams already assigned, since it reads ProductTypes and the
            // include flags from it.
            mSelectedProductTypes = getSelectedProductTypes(mProductTypes);

            mIncludeConf = true;

            mStartDate = mReportParams.StartDate;
            mEndDate = mReportParams.EndDate;

            var reportSubHeaders = new List<string>();
            var reportName = "Income by Categories Monthly";
            reportSubHeaders.Add(reportName);
            reportSubHeaders.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by product type.");
            reportSubHeaders.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected.");

            List<string> subHeaderDates;
            // Built here while mStartDate and mEndDate still hold the requested days; the monthly
            // builder later overwrites both.
            getSubHeaderDates(out subHeaderDates);


            mExcelView = new ClosedXML("Income by Categories Monthly");
            mCol = 1;
            mRow = 1;

            await getIncomeComparisonByCategoriesMonthly();

            // Deletion waits until every month column is written, because rows are only marked
            // during the last column pass.
            if (mHasRowsToDelete)
            {
                mExcelView.RemoveNamedRangeContent(ROWS_TO_DELETE_RANGE);
            }

            // The converter receives the dates from mReportParams, which the builder leaves
            // unchanged; only the mStartDate and mEndDate fields are moved to day 1.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, reportName, subHeaderDates, reportSubHeaders, mReportParams.StartDate, mReportParams.EndDate, true);
        }
        #endregion


        #region PRIVATE METHODS

        /// <summary>
        /// Produces one line naming the month, or the first and last month, of the requested range
        /// in MM/yyyy form; the out list is created fresh and holds exactly one entry.
        /// </summary>
        private void getSubHeaderDates(out List<string> subHeaderDates)
        {
            subHeaderDates = new List<string>();


            if (mStartDate.Month == mEndDate.Month && mStartDate.Year == mEndDate.Year)
            {
                subHeaderDates.Add(string.Format("Generated for {0}", mStartDate.ToString("MM/yyyy")));
            }
            else
            {
                subHeaderDates.Add(string.Format("Generated for {0} to {1}", mStartDate.ToString("MM/yyyy"), mEndDate.ToString("MM/yyyy")));
            }
        }

        /// <summary>
        /// Keeps the product types that appear in the requested ProductTypes list. Ghost-room types
        /// are dropped when ghost rooms are excluded, and, when hourly rooms are excluded, so are
        /// types that are neither 24-hour nor conference types. Returns an empty list when either
        /// list is null, and adds a type once for each matching requested entry, so a type
        /// requested twice appears twice.
        /// </summary>
        private List<SdhProductTypeModel> getSelectedProductTypes(List<SdhProductTypeModel> pAllProductTypes)
        {
            var ret_val = new List<SdhProductTypeModel>();

            if (mReportParams.ProductTypes == null || pAllProductTypes == null)
            {
                return new List<SdhProductTypeModel>();
            }

            for (var i = 0; i < pAllProductTypes.Count; i++)
            {
                if (mReportParams.InclGhostRooms == false)
                {
                    if (pAllProductTypes[i].IsGhostRoom == true)
                    {
                        continue;
                    }
                }

                // A type counts as hourly here only when it is not 24-hour and not a conference or
                // conference-room type, so conference types pass this filter.
                if (mReportParams.InclHourlyRooms == false)
                {
                    if (pAllProductTypes[i].Is24Hours == false && pAllProductTypes[i].IsConference == false && pAllProductTypes[i].IsConferenceRoom == false)
                    {
                        continue;
                    }
                }

                for (var j = 0; j < mReportParams.ProductTypes.Count; j++)
                {
                    if (pAllProductTypes[i].ProductTypeID == mReportParams.ProductTypes[j].TypeID)
                    {
                        ret_val.Add(pAllProductTypes[i]);
                    }
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Divides with any zero or negative denominator replaced by 1, so the result is then the
        /// numerator itself; for example, 1200 over 0 gives 1200, and 1200 over 40 gives 30.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            return pNumerator / (pDenominator <= 0 ? 1 : pDenominator);
        }

        /// <summary>
        /// Advances mRow to the next statistics row and resets its font. On the first month it
        /// first inserts a row below the current one, so the income sections already written
        /// underneath move down; later months pass false and reuse the rows created in the first
        /// pass.
        /// </summary>
        private int getNextRow(bool pIsFirstMonth)
        {
            if (pIsFirstMonth)
            {
                mExcelView.InsertRowsBelow(mRow, 1);
            }
            mRow += 1;
            mExcelView.setRowFontRegular(mRow);
            return mRow;
        }

        /// <summary>
        /// Writes the whole sheet, one column per month. For each month it writes the income, levy,
        /// expense, GP, refund and payment sections starting at rowIndexAfterStatistics, then
        /// returns to row 1 to write the statistics block above them. Every month writes the same
        /// rows in the next column, and the total-column formulas are rewritten each month, with
        /// the last write standing.
        /// </summary>
        private async Task getIncomeComparisonByCategoriesMonthly()
        {



            /** GET ALL DATA */

            var isByProduct = false;
            // Statistics start at row 1. The income sections start at row 2 for the first month
            // and, once the first statistics block has pushed them down, at the row following that
            // block.
            var rowIndexStartStatistics = 1;
            var rowIndexAfterStatistics = 2;


            // Currency formatting is applied to columns 2 to 4 only, whatever the number of
            // months.
            var currencyCols = new[] { 2, 3, 4 };

            /** INIT COL WIDTHS */
            mExcelView.setColFormat(1, "@");
            mExcelView.setColAlignment(1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(1, 65);
            mExcelView.setColWidth(2, 16);
            mExcelView.setColWidth(3, 16);
            mExcelView.setColWidth(4, 16);

            decimal totRoom = 0;
            decimal totConf = 0;
            decimal totExtra = 0;
            decimal amount = 0;
            // Conference income is shown only when the CMS app may run and at least one of all
            // product types is a conference kind; the value is fixed before the loop, so every
            // month has the same row layout.
            bool hasConferenceRooms = await Devices.MayExecuteApp((int)ShAppTypes.CMS) && mProductTypes.Any(PT => PT.ProductTypeType == Infrastructure.Common.Enums.ProductTypeTypes.Conference || PT.IsConference || PT.IsConferenceRoom);

            // setFormats reads mRow as its row limit, so this assignment must come first; with
            // mRow at 2, only row 1 is formatted.
            mRow = rowIndexAfterStatistics;

            setFormats(currencyCols);
            // Both bounds are moved to day 1 of their months, so the query windows and the month
            // count work in whole months.
            mStartDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);
            mEndDate = new DateTime(mEndDate.Year, mEndDate.Month, 1);
            mStartMonth = mStartDate;
            // With mEndDate on day 1, this lands two days before the next month starts, which is
            // still inside the last month, so its Month matches that of mEndDate.
            mEndMonth = mEndDate.AddMonths(1).AddDays(-mEndDate.Day - 1);

            int months = 0;
            // Counts the month gap. Month 11 of one year to month 2 of the next gives 12 + 2 - 11
            // = 3, and months 3 to 5 of one year give 2; the increment below makes the range
            // inclusive, giving 4 and 3 columns.
            if (mStartDate.Year != mEndDate.Year)
            {
                months = (mEndDate.Year - mStartDate.Year) * 12 + mEndDate.Month - mStartDate.Month;
            }
            else
            {
                months = mEndMonth.Month - mStartMonth.Month;
            }



            mCol = 2;
            mMonths = ++months;
            // Month columns run from 2 to months + 1, so the total column is months + 2; for 4
            // months that is column 6.
            var totalColumn = months + 2;

            var monthDays = 0;

            // tempCol remembers the month's column, because printIncomeComparisonByMonthsHeaders
            // advances mCol.
            var tempCol = mCol;

            mIsOneMonth = months == 1;

            for (int i = 0; i < months; i++)
            {
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

                // Each month's window starts on day 1 and ends one second after the next month's
                // start; getIncomeComparisonMonthly subtracts two seconds, so its upper bound is
                // the last second of the month.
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

                // The extra second does not reach a whole day, so this is the month's day count,
                // for example 31 for a 31-day month; the guard keeps it at least 1.
                monthDays = (mSelectedEndMonth - mSelectedStartMonth).Days;

                if (monthDays <= 0)
                {
                    monthDays = 1;
                }

                mIsLastCol = (i == (months - 1));

                // Every month starts its income rows at the same row, so each month's values line
                // up in their own column.
                mRow = rowIndexAfterStatistics;



                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");

                // Room income grouped by product type, limited to Room types and the selected
                // products. The call writes one row per type below the heading and leaves mRow on
                // the row after them, where the month's total goes.
                getIncomeComparisonMonthly("ProductID", "DateEffective", true, isByProduct, false, out amount, true);
                // Earlier months write only the value; the last column pass also labels the total
                // row and adds the SUM across the month columns, so those labels appear once in
                // the finished sheet.
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, amount);
                    totRoom = amount;
                }
                else if (mIsLastCol == true)
                {
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, amount);

                    totRoom = amount;

                    mExcelView.setCellValue(mRow, 1, "Total Room income");
                    mExcelView.setRowFontBold(mRow);

                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow += 1;
                // totConf is only assigned inside this branch, so it stays 0 in the Total income
                // sum when conference rooms are not shown.
                if(hasConferenceRooms)
                {
                    // Conference income: with onlyAccom false and conferences not excluded, the
                    // query keeps Conference product types, filtered by the selected products.
                    getIncomeComparisonMonthly("ProductID", "DateEffective", false, isByProduct, false, out amount);
                    if (!mIsLastCol)
                    {
                        mExcelView.setCellValue(mRow, mCol, amount);
                        totConf = amount;
                    }
                    else if (mIsLastCol == true)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, amount);
                        totConf = amount;
                        mExcelView.setCellValue(mRow, 1, "Total Conference income");
                        if (!mIsOneMonth)
                        {
                            mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                        }
                    }
                    mRow += 1;
                }


                // Extra income: with conferences excluded and onlyExstra set, the query keeps
                // Extra product types, and the product filter is built against the alias R.
                getIncomeComparisonMonthly("ProductID", "DateEffective", false, isByProduct, false, out amount, true, true);

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, amount);
                    totExtra = amount;
                }
                else if (mIsLastCol == true)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Extra income");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, amount);

                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }

                    totExtra = amount;
                }

                mRow += 1;

                // Leaves one blank row before the Total income row.
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total income");
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // The month's total income is the sum of the three section totals; totIncome keeps
                // it for the GP, RevPAR, RevPOR and income-per-guest rows below.
                mExcelView.setCellValue(mRow, mCol, (totRoom + totConf + totExtra));
                var totIncome = totRoom + totConf + totExtra;
                mRow += 1;




                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");
                // The levy, expense, refund and payment sections use the short overload, which
                // groups by the named ID column directly and lists one row per ID.
                getIncomeComparisonMonthly("LevyID", "DateEffective", out amount, false);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, amount);
                }
                else if (mIsLastCol == true)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total levies");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, amount);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow += 1;



                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Expenses");
                getIncomeComparisonMonthly("ExpenseTypeID", "DateEffective", out amount, false);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, amount);
                }
                else if (mIsLastCol == true)
                {
                    mExcelView.setRowFontBold(mRow);

                    mExcelView.setCellValue(mRow, 1, "Total expenses");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, amount);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow += 1;

                var totExpences = amount;

                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, (totIncome + totExpences));

                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow += 1;


                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Refunds");
                // Refunds pass true, so only refund payment types are summed; the payment sections
                // below pass false and get every other payment type.
                getIncomeComparisonMonthly("PaymentTypeID", "DateEffective", out amount, true);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, amount);
                }
                else if (mIsLastCol == true)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total refunds");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, amount);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }

                mRow += 1;



                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");
                // The two payment sections filter on different date columns: this one by
                // DateCreated, the next by BankDate. Their total rows are labelled every month
                // rather than only on the last column.
                getIncomeComparisonMonthly("PaymentTypeID", "DateCreated", out amount, false);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total payments recorded");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, amount);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow += 1;



                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");
                getIncomeComparisonMonthly("PaymentTypeID", "BankDate", out amount, false);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, amount);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }
                mRow += 1;
                // Returns to the top row to write this month's statistics block above the income
                // sections.
                mRow = rowIndexStartStatistics;
                var totalRooms = 0;
                var totalBeds = 0;
                var totalGhostRooms = 0;
                var totalGhostBeds = 0;
                var totalHourlyRooms = 0;
                var totalHourlyBeds = 0;


                // Capacity figures are room-nights and bed-nights: product counts multiplied by
                // the days in the month.
                getTotalRooms(monthDays, out totalRooms, out totalBeds);
                getTotalGhostRooms(monthDays, out totalGhostRooms, out totalGhostBeds);
                getTotalHourlyRooms(monthDays, out totalHourlyRooms, out totalHourlyBeds);

                var totalBlockedRooms = 0;
                var totalSoldRooms = 0;
                var totalSoldRoomsBeds = 0;
                var totalSoldRoomsUnSoldBeds = 0;
                var totalSoldComplimentaryRooms = 0;
                var totalSoldComplimentaryRoomsBeds = 0;
                var totalSoldGhostRooms = 0;
                var totalSoldGhostRoomsBeds = 0;
                var totalSoldHourlyRooms = 0;
                var totalSoldHourlyBeds = 0;

                {
                    // The month's occupancy counts come from the shared counter, each using
                    // mSelectedStartMonth and the month's day count.
                    var tempData = await getTotalBlockedRooms(monthDays);
                    totalBlockedRooms = tempData.TotalRooms;
                }

                {
                    var tempData = await getTotalSoldRooms(monthDays); 
                    totalSoldRooms = tempData.TotalRooms;
                    totalSoldRoomsBeds = tempData.TotalBeds;
                    totalSoldRoomsUnSoldBeds = tempData.TotalUnsoldBeds;
                }

                {
                    var tempData = await getTotalSoldComplimentaryRooms(monthDays);
                    totalSoldComplimentaryRooms = tempData.TotalRooms;
                    totalSoldComplimentaryRoomsBeds = tempData.TotalBeds;
                }

                {
                    var tempData = await getTotalSoldGhostRooms(monthDays);
                    totalSoldGhostRooms = tempData.TotalRooms;
                    totalSoldGhostRoomsBeds = tempData.TotalBeds;
                }

                {
                    var tempData = await getTotalSoldHourlyRooms(monthDays);
                    totalSoldHourlyRooms = tempData.TotalRooms;
                    totalSoldHourlyBeds = tempData.TotalBeds;
                }

                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                mExcelView.setCellValue(mRow, 1, "Statistics");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                // Writes the month header in mCol and advances mCol, so the next line restores it
                // from tempCol.
                printIncomeComparisonByMonthsHeaders(mStartMonth.AddMonths(i).ToString("MMM yyyy"));

                mCol = tempCol;
                // On the first month, each getNextRow call with true inserts a row, which is what
                // pushes the income sections below the statistics block.
                mRow = getNextRow((i == 0));
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Days");
                // The day count is the calendar length of the month, written as text.
                mExcelView.setCellValue(mRow, mCol, (DateTime.DaysInMonth(mStartDate.AddMonths(i).Year, mStartDate.AddMonths(i).Month)).ToString());
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));
                mCol = tempCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "Total Rooms");
                // getTotalRooms also counts ghost room types that pass its filters, so they are
                // subtracted here and listed on their own row when included.
                mExcelView.setCellValue(mRow, mCol, (totalRooms - totalGhostRooms));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));
                if (mReportParams.InclGhostRooms == true)
                {
                    mCol = tempCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                    mExcelView.setCellValue(mRow, mCol, totalGhostRooms);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }

                    mRow = getNextRow((i == 0));
                }

                mCol = tempCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
                mExcelView.setCellValue(mRow, mCol, totalBlockedRooms);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));


                // Rooms available to sell leave out ghost and out-of-service rooms; this count is
                // the denominator for RevPAR and room occupancy.
                var totalSaleRooms = totalRooms - totalGhostRooms - totalBlockedRooms;

                mCol = tempCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalSaleRooms);

                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));

                mCol = tempCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalSoldRooms);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));
                if (mReportParams.InclGhostRooms == true)
                {
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, mCol, totalSoldGhostRooms);

                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }

                    mRow = getNextRow((i == 0));
                }

                if (mReportParams.InclComplimentaryTypes == true)
                {
                    mCol = tempCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                    mExcelView.setCellValue(mRow, mCol, totalSoldComplimentaryRooms);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }

                    mRow = getNextRow((i == 0));
                }


                // The row was already advanced above, so this extra call leaves a blank row before
                // the bed figures.
                mRow = getNextRow((i == 0));
                mCol = tempCol;
                mExcelView.setCellValue(mRow, 1, "Total Beds");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalBeds);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));
                mCol = tempCol;
                mExcelView.setCellValue(mRow, 1, "No. of Guests");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalSoldRoomsBeds);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));
                if (mReportParams.InclComplimentaryTypes == true)
                {
                    mCol = tempCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldComplimentaryRoomsBeds);

                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }

                    mRow = getNextRow((i == 0));
                }

                if (mReportParams.InclGhostRooms == true)
                {
                    mCol = tempCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldGhostRoomsBeds);
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }

                    mRow = getNextRow((i == 0));
                }

                mCol = tempCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
                mExcelView.setCellValue(mRow, mCol, totalSoldRoomsUnSoldBeds);

                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));
                // Available beds start from total bed-nights less sold beds, then also less
                // complimentary and ghost guest beds when those types are included; for example,
                // 600 - 400 - 20 = 180 with complimentary types included.
                var availBeds = totalBeds - totalSoldRoomsBeds;
                if (mReportParams.InclComplimentaryTypes == true)
                {
                    availBeds -= totalSoldComplimentaryRoomsBeds;
                }
                if (mReportParams.InclGhostRooms == true)
                {
                    availBeds -= totalSoldGhostRoomsBeds;
                }

                mCol = tempCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
                mExcelView.setCellValue(mRow, mCol, availBeds);
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));
                mRow = getNextRow((i == 0));

                var totOth = 1;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);


                mExcelView.setCellValue(mRow, 1, "Average Room Rate");
                // Average room rate is room income over sold plus complimentary rooms; a zero
                // count falls back to dividing by 1.
                totOth = totalSoldRooms + totalSoldComplimentaryRooms;

                // The total column gets a plain SUM each month; on the last column it is
                // overwritten with the SUM divided by the month count, so 100, 120 and 140 give
                // 360 / 3 = 120.
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, totOth));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, totOth));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")/" + months);
                    }
                }



                mRow = getNextRow((i == 0));

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");

                // RevPAR uses the rooms available to sell as its denominator; for example, 9000
                // room income over 300 saleable room-nights gives 30.
                totOth = totalSaleRooms;

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, totOth));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, totOth));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }



                mRow = getNextRow((i == 0));

                totOth = totalSaleRooms;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, totOth));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");

                // RevPOR divides by occupied rooms, counted as sold plus complimentary rooms.
                totOth = totalSoldRooms + totalSoldComplimentaryRooms;

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, totOth));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, totOth));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }


                mRow = getNextRow((i == 0));

                totOth = totalSoldRooms + totalSoldComplimentaryRooms;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, totOth));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }


                mRow = getNextRow((i == 0));

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
                // The guest count for income per guest adds complimentary and ghost guests only
                // when those types are included.
                totOth = totalSoldRoomsBeds;
                if (mReportParams.InclComplimentaryTypes == true)
                {
                    totOth = totOth + totalSoldComplimentaryRoomsBeds;
                }
                if (mReportParams.InclGhostRooms == true)
                {
                    totOth = totOth + totalSoldGhostRoomsBeds;
                }

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, totOth));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, totOth));
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                    }
                }


                mRow = getNextRow((i == 0));

                totOth = totalSoldRoomsBeds;
                if (mReportParams.InclComplimentaryTypes == true)
                {
                    totOth = totOth + totalSoldComplimentaryRoomsBeds;
                }
                if (mReportParams.InclGhostRooms == true)
                {
                    totOth = totOth + totalSoldGhostRoomsBeds;
                }

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, totOth));
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                }

                mRow = getNextRow((i == 0));

                // Occupancy is written as text with a percent sign, so it gets no SUM formula; for
                // example, 45 sold plus 5 complimentary over 200 saleable room-nights gives 25%.
                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
                totOth = totalSoldRooms + totalSoldComplimentaryRooms;
                var rooms = totalSaleRooms;
                mExcelView.setCellValue(mRow, mCol, string.Format("{0}%", Math.Round((getSafeDivisionResult(totOth, rooms) * 100), 2)));

                mRow = getNextRow((i == 0));

                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
                // Bed occupancy uses sold beds over all bed-nights and leaves complimentary and
                // ghost guests out.
                mExcelView.setCellValue(mRow, mCol, string.Format("{0}%", Math.Round((getSafeDivisionResult(totalSoldRoomsBeds, totalBeds) * 100), 2)));

                mRow = getNextRow((i == 0));
                mRow = getNextRow((i == 0));

                // Hourly rows appear only when hourly rooms are requested and at least one of all
                // product types is not 24-hour.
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

                        mRow = getNextRow((i == 0));

                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
                        mExcelView.setCellValue(mRow, mCol, totalSoldHourlyRooms);

                        if (!mIsOneMonth)
                        {
                            mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                        }

                        mRow = getNextRow((i == 0));

                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
                        mExcelView.setCellValue(mRow, mCol, totalSoldHourlyBeds);
                        if (!mIsOneMonth)
                        {
                            mExcelView.setCellSumFormula1(mRow, totalColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalColumn - 1) + ")");
                        }

                        mRow = getNextRow((i == 0));

                    }
                }

                // Moves on by one blank row and to the next month's column.
                mRow += 1;


                mCol += 1;
                tempCol = mCol;

                // After the first month, this is the row where the income sections now begin,
                // since each inserted statistics row moved them down by one.
                rowIndexAfterStatistics = mRow;
            }

            // After the loop, mCol has moved to months + 2, the total column, which gets its
            // header only when there is more than one month.
            if (!mIsOneMonth)
            {
                mExcelView.setRowFontBold(rowIndexStartStatistics);
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setCellValue(rowIndexStartStatistics, mCol, "Total");
                mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            }
        }
        #endregion

        #region HELPERS

        /// <summary>
        /// Gives the listed columns the currency format, then sets the number format "0" on those
        /// columns for every row above mRow; the caller sets mRow to 2 first, so only row 1
        /// changes.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            foreach (var col in pCols)
            {
                mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            }
            for (int i = 1; i < mRow; i++)
            {
                foreach (var col in pCols)
                {
                    mExcelView.setCellFormat(i, col, "0");
                }
            }
        }

        /// <summary>
        /// Writes the header text at the current cursor and advances mCol by one; the caller resets
        /// mCol afterwards.
        /// </summary>
        private void printIncomeComparisonByMonthsHeaders(string pSourceHeader)
        {
            var col = mCol;

            mCol = col;
            mExcelView.setCellValue(mRow, mCol++, pSourceHeader.ToString());

            col = mCol;
        }

        /// <summary>
        /// Blocked-room counts returned from the occupancy counter; the builder reads only
        /// TotalRooms.
        /// </summary>
        private struct BlockedRoomsResult
        {
            public int TotalRooms;
            public int TotalBeds;
        }

        /// <summary>
        /// Counts active products whose type is selected, active, 24-hour, not a conference kind
        /// and of Room type, adding each type's MaxPax as beds, then multiplies both by the days in
        /// the month. For example, 10 matching rooms with MaxPax 2 over 30 days give 300 rooms and
        /// 600 beds. Both outputs stay 0 when the product cache is null.
        /// </summary>
        private void getTotalRooms(
            int pDaysInMonth,
            out int outTotalRooms,
            out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;


            /** ITERATE THE PRODUCT TYPES */
            var productTypes = mSelectedProductTypes.ToList();
            if (productTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (var PT in productTypes)
            {
                if (PT.IsActive == false)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.Is24Hours == false)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.IsConferenceRoom == true)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.IsConference == true)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.ProductTypeType != Infrastructure.Common.Enums.ProductTypeTypes.Room)
                {
                    continue;
                }

                // Every active cached product is matched against the type, so rooms are counted
                // per product and beds per product at the type's MaxPax.
                foreach (var P in SdlCache.Products)
                {
                    if (P.IsActive == false)
                    {
                        continue;
                    }

                    if (PT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalRooms = outTotalRooms + 1;
                        outTotalBeds = outTotalBeds + PT.MaxPax;
                    }
                }
            }

            outTotalRooms = outTotalRooms * pDaysInMonth;
            outTotalBeds = outTotalBeds * pDaysInMonth;
        }

        /// <summary>
        /// Same counting as getTotalRooms but for ghost room types; it does not require the type to
        /// be 24-hour.
        /// </summary>
        private void getTotalGhostRooms(
            int pDaysInMonth,
            out int outTotalRooms,
            out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;


            /** ITERATE THE PRODUCT TYPES */
            var productTypes = mSelectedProductTypes.ToList();
            if (productTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (var PT in productTypes)
            {
                if (PT.IsActive == false)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.IsConferenceRoom == true)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.IsConference == true)
                {
                    continue;
                }

                if (PT.IsGhostRoom == false)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.ProductTypeType != Infrastructure.Common.Enums.ProductTypeTypes.Room)
                {
                    continue;
                }

                foreach (var P in SdlCache.Products)
                {
                    if (P.IsActive == false)
                    {
                        continue;
                    }

                    if (PT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalRooms = outTotalRooms + 1;
                        outTotalBeds = outTotalBeds + PT.MaxPax;
                    }
                }
            }

            outTotalRooms = outTotalRooms * pDaysInMonth;
            outTotalBeds = outTotalBeds * pDaysInMonth;
        }

        /// <summary>
        /// Same counting for hourly rooms: Room types that are neither 24-hour, ghost nor
        /// conference kinds.
        /// </summary>
        private void getTotalHourlyRooms(
            int pDaysInMonth,
            out int outTotalHourlyRooms,
            out int outTotalHourlyBeds)
        {
            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;


            /** ITERATE THE PRODUCT TYPES */
            var productTypes = mSelectedProductTypes.ToList();
            if (productTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (var PT in productTypes)
            {
                if (PT.IsActive == false)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.IsConferenceRoom == true)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.IsConference == true)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.IsGhostRoom == true)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.Is24Hours == true)
                {
                    continue;
                }

                //Select RESIDENTIAL ONLY
                if (PT.ProductTypeType != Infrastructure.Common.Enums.ProductTypeTypes.Room)
                {
                    continue;
                }

                foreach (var P in SdlCache.Products)
                {
                    if (P.IsActive == false)
                    {
                        continue;
                    }

                    if (PT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalHourlyRooms = outTotalHourlyRooms + 1;
                        outTotalHourlyBeds = outTotalHourlyBeds + PT.MaxPax;
                    }
                }
            }

            outTotalHourlyRooms = outTotalHourlyRooms * pDaysInMonth;
            outTotalHourlyBeds = outTotalHourlyBeds * pDaysInMonth;
        }

        /// <summary>
        /// Builds the counter once, from the two product lists as they stand at the first call; the
        /// entry method sets both before the builder runs.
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
        /// The month's out-of-service counts for the current window; mSelectedStartMonth must
        /// already hold the month being written.
        /// </summary>
        private async Task<BlockedRoomsResult> getTotalBlockedRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountBlockedRoomsAsync(mSelectedStartMonth, pDaysInMonth);

            return new BlockedRoomsResult
            {
                TotalRooms = counts.Rooms,
                TotalBeds = counts.Beds
            };
        }

        /// <summary>
        /// Result shapes for the sold counts; each wrapper copies the counter's figures into one of
        /// them.
        /// </summary>
        private struct SoldRoomsResult
        {
            public int TotalRooms;
            public int TotalBeds;
            public int TotalUnsoldBeds;
        }

        private struct SoldComplimentaryRoomsResult
        {
            public int TotalRooms;
            public int TotalBeds;
        }

        private struct SoldGhostRoomsResult
        {
            public int TotalRooms;
            public int TotalBeds;
        }

        private struct SoldHourlyRoomsResult
        {
            public int TotalRooms;
            public int TotalBeds;
        }

        /// <summary>
        /// Sold counts also carry UnsoldBeds, which the builder shows as available beds in existing
        /// reservations.
        /// </summary>
        private async Task<SoldRoomsResult> getTotalSoldRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountSoldRoomsAsync(mSelectedStartMonth, pDaysInMonth);

            return new SoldRoomsResult
            {
                TotalRooms = counts.Rooms,
                TotalBeds = counts.Beds,
                TotalUnsoldBeds = counts.UnsoldBeds
            };
        }

        private async Task<SoldComplimentaryRoomsResult> getTotalSoldComplimentaryRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountSoldComplimentaryRoomsAsync(mSelectedStartMonth, pDaysInMonth);

            return new SoldComplimentaryRoomsResult
            {
                TotalRooms = counts.Rooms,
                TotalBeds = counts.Beds
            };
        }

        private async Task<SoldGhostRoomsResult> getTotalSoldGhostRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountSoldGhostRoomsAsync(mSelectedStartMonth, pDaysInMonth);

            return new SoldGhostRoomsResult
            {
                TotalRooms = counts.Rooms,
                TotalBeds = counts.Beds
            };
        }

        private async Task<SoldHourlyRoomsResult> getTotalSoldHourlyRooms(int pDaysInMonth)
        {
            var counts = await getOccupancyCounter().CountSoldHourlyRoomsAsync(mSelectedStartMonth, pDaysInMonth);

            return new SoldHourlyRoomsResult
            {
                TotalRooms = counts.Rooms,
                TotalBeds = counts.Beds
            };
        }

        /// <summary>
        /// Shortcut for the sections other than products: onlyAccom false and grouping by the ID
        /// itself, so each distinct ID gets its own row.
        /// </summary>
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, out decimal totalPerMonth, bool pIsRefunds)
        {
            getIncomeComparisonMonthly(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPerMonth);
        }

        /// <summary>
        /// Row buffers for the query result: per product, per product type and per other ID.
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
        /// Builds and runs one grouped SQL query for the current month window, writes one row per
        /// returned ID below the current row, and returns the sum of the amounts in totalPerMonth.
        /// The outer query lists every ID with matching non-cancelled transactions without any date
        /// filter, and only the correlated SUM is limited to the month. Each month therefore
        /// returns the same IDs in the same order, so rows line up across month columns, and IDs
        /// with no transactions in a month give a null sum.
        /// </summary>
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, bool onlyAccom, bool pIsByProduct, bool pIsRefunds, out decimal totalPerMonth, bool pExcludeConferences = false, bool onlyExstra = false)
        {
            var ID = -1;
            var TypeID = -1;
            var Amount = 0.0M;
            var SelectString = "";
            var Str = "";

            totalPerMonth = 0;
            try
            {
                // Amounts include tax when VAT-inclusive display is requested; otherwise Tax1 is
                // subtracted per transaction.
                if (mReportParams.ShowAmountsVatIncl == true)
                {
                    SelectString = "SELECT SUM(sumTrans.Amount)";
                }
                else
                {
                    SelectString = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
                }
                // Product sections grouped by type sum every transaction whose product has the
                // outer row's product type; other sections match on the same ID column.
                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    SelectString = SelectString + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                }
                else
                {
                    SelectString = SelectString + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }

                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    Str = "SELECT SdlProducts.ProductTypeID,";
                }
                else
                {
                    Str = "SELECT SdTransactions_1." + IDFieldName + ",";
                }

                // Both date bounds are inclusive and come from the two parameters built below.
                Str = Str + "(" + SelectString + " AND sumTrans." + DateFieldName + " >= @mSelectedStartMonth AND sumTrans." + DateFieldName + " <= @mSelectedEndMonth)" + " FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                if (IDFieldName.ToLower() == "productid" == true)
                {
                    Str = Str + " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                }
                Str = Str + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";

                // The alias is SdTransactions_1 for the room, conference and short-overload calls,
                // and R only for the extra-income call, which is also the only case where the
                // complimentary filter can be added.
                var selectedParamsString = getSelectedParametersString((onlyAccom || !pExcludeConferences)? "SdTransactions_1" : "R");
                if (string.IsNullOrEmpty(selectedParamsString.Trim()) == false)
                {
                    // Strips the leading four characters " AND", so " AND (R.ProductID = 5)"
                    // becomes " (R.ProductID = 5)"; it can then sit inside the OR list and be
                    // prefixed with AND again below.
                    selectedParamsString = selectedParamsString.Substring(4, selectedParamsString.Length - 4);
                    Str = Str + " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR  (R.ReservationID = SdTransactions_1.ReservationID OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + selectedParamsString + ")))";
                }

                // Product sections are narrowed by product type kind: Room with the product
                // filter, Extra without it, or Conference with the product filter; a call matching
                // none of these keeps every type.
                if (IDFieldName.ToLower() == "productid")
                {
                    if (onlyAccom == true)
                    {
                        Str = Str + " AND (SdlProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Room + ")";
                        if (string.IsNullOrEmpty(selectedParamsString.Trim()) == false)
                        {
                            Str = Str + " AND" + selectedParamsString;
                        }
                    }
                    else if (onlyExstra == true)
                    {
                        Str = Str + " AND (SdlProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Extra + ")";
                    }
                    else if (pExcludeConferences == false)
                    {
                        Str = Str + " AND (SdlProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Conference + ")";
                        if (string.IsNullOrEmpty(selectedParamsString.Trim()) == false)
                        {
                            Str = Str + " AND" + selectedParamsString;
                        }
                    }
                }

                // Refund calls keep the listed payment type IDs and any type marked ShowRefund;
                // other payment calls keep everything except exactly those.
                if (IDFieldName.ToLower() == "paymenttypeid")
                {
                    if (pIsRefunds == true)
                    {
                        Str = Str + " AND ((SdTransactions_1.PaymentTypeID = " + 25 + ")" + " OR (SdTransactions_1.PaymentTypeID = " + 29 + ")" + " OR (SdTransactions_1.PaymentTypeID = " + 27 + ")" + " OR (SdTransactions_1.PaymentTypeID = " + 28 + ")" + " OR (SdTransactions_1.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        Str = Str + " AND ((SdTransactions_1.PaymentTypeID <> " + 25 + ") AND (SdTransactions_1.PaymentTypeID <> " + 29 + ") AND (SdTransactions_1.PaymentTypeID <> " + 27 + ") AND (SdTransactions_1.PaymentTypeID <> " + 28 + ") AND (SdTransactions_1.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                }

                // Grouping and ordering by the ID keeps the row order the same from month to
                // month.
                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    Str = Str + " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                }
                else
                {
                    Str = Str + " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;

                }
                var paramList = new List<DBParam>();
                DBParam tempParam;
                tempParam = new DBParam();
                tempParam.Name = "@mSelectedStartMonth";
                tempParam.DBType = DbType.DateTime;
                tempParam.Value = mSelectedStartMonth;
                paramList.Add(tempParam);
                tempParam = new DBParam();
                tempParam.Name = "@mSelectedEndMonth";
                tempParam.DBType = DbType.DateTime;
                // mSelectedEndMonth is one second past the next month's start, so subtracting two
                // seconds gives the last second of the month, 23:59:59 on its last day.
                tempParam.Value = mSelectedEndMonth.AddSeconds(-2);
                paramList.Add(tempParam);
                var PrintedRows = new List<int>();
                HasProductAmounts prodAmounts;
                var HasProductAmounts = new List<HasProductAmounts>();
                HasProductTypeAmounts prodTypeAmounts;
                var HasProductTypeAmounts = new List<HasProductTypeAmounts>();
                HasTypeAmounts typeAmounts;
                var HasTypeAmounts = new List<HasTypeAmounts>();
                System.Data.DataTable dataTable = null;
                // Waits on the query task's Result here, so this method stays synchronous.
                dataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(Str, paramList).Result);


                // Same total column as the builder uses: months + 2.
                var totColumn = mMonths + 2;
                var nrColumns = 0;

                HasProductAmounts.Clear();
                HasProductTypeAmounts.Clear();
                HasTypeAmounts.Clear();

                // Column 0 holds the ID and column 1 the month's sum; rows are buffered by the
                // kind of grouping.
                if (dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        nrColumns = nrColumns + 1;
                        if (IDFieldName == "ProductID")
                        {
                            if (pIsByProduct == true)
                            {
                                ID = DBUtils.SQLObjectGetId(dataRow.ItemArray[0]);
                                Amount = DBUtils.SQLObjectGetDecimal(dataRow.ItemArray[1]);
                                prodAmounts.ProdID = ID;
                                prodAmounts.Amount = Amount;
                                HasProductAmounts.Add(prodAmounts);
                            }
                            else
                            {
                                TypeID = DBUtils.SQLObjectGetId(dataRow.ItemArray[0]);
                                Amount = DBUtils.SQLObjectGetDecimal(dataRow.ItemArray[1]);
                                prodTypeAmounts.ProdTypeID = TypeID;
                                prodTypeAmounts.Amount = Amount;
                                HasProductTypeAmounts.Add(prodTypeAmounts);
                            }
                        }
                        else
                        {

                            ID = DBUtils.SQLObjectGetId(dataRow.ItemArray[0]);
                            Amount = DBUtils.SQLObjectGetDecimal(dataRow.ItemArray[1]);
                            typeAmounts.TypesID = ID;
                            typeAmounts.Amount = Amount;
                            HasTypeAmounts.Add(typeAmounts);

                        }
                    }
                }

                if (IDFieldName == "ProductID")
                {
                    if (pIsByProduct == true)
                    {
                        if (HasProductAmounts != null)
                        {
                            // Rows start one below the heading row, and after the loop mRow is
                            // left on the row after the last entry, where the caller writes the
                            // section total.
                            mRow = mRow + 1;
                            foreach (var hAmount in HasProductAmounts)
                            {
                                if (hAmount.Amount > 0)
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProduct.GetProductName(hAmount.ProdID) + " - " + SdhProduct.GetProductDescription(hAmount.ProdID));
                                    mExcelView.setCellValue(mRow, mCol, hAmount.Amount);
                                    if (!mIsOneMonth)
                                    {
                                        mExcelView.setCellSumFormula1(mRow, totColumn, ("=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totColumn - 1) + ")").ToString());
                                    }

                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellWrapText(mRow, totColumn);
                                }
                                else
                                {

                                    mExcelView.setCellValue(mRow, 1, SdhProduct.GetProductName(hAmount.ProdID) + " - " + SdhProduct.GetProductDescription(hAmount.ProdID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, mCol, "0.00");
                                    if (!mIsOneMonth)
                                    {
                                        mExcelView.setCellSumFormula1(mRow, totColumn, ("=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totColumn - 1) + ")").ToString());
                                    }
                                }

                                PrintedRows.Add(mRow);
                                mRow = mRow + 1;
                                totalPerMonth = totalPerMonth + hAmount.Amount;
                            }
                            // On the last column, printed rows whose total cell reads empty, 0.00
                            // or 0 are added to the deletion range, walking upward from the last
                            // printed row; errors while reading cells are ignored.
                            if (mIsLastCol == true && PrintedRows.Count > 0)
                            {
                                var minRow = PrintedRows.Min();
                                var maxRow = PrintedRows.Max();
                                try
                                {
                                    for (int r = maxRow; minRow < r; r--)
                                    {
                                        var label = mExcelView.getCellText(r, 1);
                                        var tot = mExcelView.getCellText(r, totColumn);
                                        if (string.IsNullOrEmpty(tot) || tot == "0.00" || tot == "0")
                                        {
                                            mHasRowsToDelete = true;
                                            mExcelView.addRowToNamedRange(r, ROWS_TO_DELETE_RANGE);
                                        }
                                    }
                                }
                                catch (Exception) { }
                            }
                        }

                    }
                    else
                    {
                        if (HasProductTypeAmounts != null)
                        {
                            mRow = mRow + 1;
                            foreach (var hAmount in HasProductTypeAmounts)
                            {
                                // Room rows are shown with their amount; other rows show it only
                                // when it rounds to a non-zero value at two decimals.
                                if (onlyAccom || mayNotShowMonthly(hAmount.Amount) == false)
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProductType.GetName(hAmount.ProdTypeID) + " - " + SdhProductType.GetDescription(hAmount.ProdTypeID));
                                    mExcelView.setCellValue(mRow, mCol, hAmount.Amount);
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    if (!mIsOneMonth)
                                    {
                                        mExcelView.setCellSumFormula1(mRow, totColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totColumn - 1) + ")");
                                    }

                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProductType.GetName(hAmount.ProdTypeID) + " - " + SdhProductType.GetDescription(hAmount.ProdTypeID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, mCol, "0.00");
                                    // A zero row is marked for deletion on the last column only
                                    // when its total cell is still empty, which happens when no
                                    // month took the branch above and wrote its SUM formula. With
                                    // one month no formulas are written, so every zero row is
                                    // marked.
                                    if (mIsLastCol && mExcelView.getCellText(mRow, totColumn) == "")
                                    {
                                        mHasRowsToDelete = true;
                                        mExcelView.addRowToNamedRange(mRow, ROWS_TO_DELETE_RANGE);
                                    }

                                }

                                mRow = mRow + 1;
                                totalPerMonth = totalPerMonth + hAmount.Amount;
                            }
                        }

                    }
                }
                else
                {
                    if (HasTypeAmounts != null)
                    {
                        mRow = mRow + 1;
                        foreach (var hAmount in HasTypeAmounts)
                        {
                            // Labels are looked up in the cache by ID, as name and description
                            // joined by " - ", with an empty part when the expense or payment type
                            // is not found.
                            if (IDFieldName == "LevyID")
                            {
                                var Levy = SdlCache.Levies.Where(L => L.mLevyID == hAmount.TypesID).FirstOrDefault();
                                mExcelView.setCellValue(mRow, 1, (Levy.mName != null ? Levy.mName : "") + " - " + (Levy.mDescription != null ? Levy.mDescription : ""));
                                mExcelView.setCellValue(mRow, mCol, hAmount.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, totColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totColumn - 1) + ")");
                                }

                            }
                            else if (IDFieldName == "ExpenseTypeID")
                            {
                                var ET = SdlCache.ExpenseTypes.Where(Et => Et.ExpenseTypeID == hAmount.TypesID).FirstOrDefault();
                                mExcelView.setCellValue(mRow, 1, (ET != null ? ET.Name : "") + " - " + (ET != null ? ET.Description : ""));
                                mExcelView.setCellValue(mRow, mCol, hAmount.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, totColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totColumn - 1) + ")");
                                }

                            }
                            else if (IDFieldName == "PaymentTypeID")
                            {
                                var PT = SdlCache.PaymentTypes.Where(P => P.PaymentTypeID == hAmount.TypesID).FirstOrDefault();
                                mExcelView.setCellValue(mRow, 1, (PT != null ? PT.Name : "") + " - " + (PT != null ? PT.Description : ""));
                                mExcelView.setCellValue(mRow, mCol, hAmount.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, totColumn, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totColumn - 1) + ")");
                                }

                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, 1, "");
                            }

                            mRow = mRow + 1;
                            // Every listed amount is added, so totalPerMonth is the sum of all
                            // rows for the month.
                            totalPerMonth = totalPerMonth + hAmount.Amount;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Rethrows with the same message, keeping the original exception as the inner
                // exception.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Returns true when the amount rounds to zero at two decimals; for example, 0.004 gives
        /// true and 0.006 gives false.
        /// </summary>
        private bool mayNotShowMonthly(decimal pPeriod)
        {
            var res = false;

            if (Math.Round(pPeriod, 2) == 0)
            {
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Builds an SQL fragment that limits rows to the selected products: an OR list of
        /// ProductID tests on the given alias, one for each active cached product whose type is a
        /// selected Room or Conference type, wrapped as " AND (...)". When nothing matches it
        /// becomes a ProductID IS NULL test. The result starts with " AND" in every case, which the
        /// caller relies on when it strips the first four characters.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias)
        {
            var ProductTypes = this.mSelectedProductTypes;
            var InclComplimentaryTypes = this.mReportParams.InclComplimentaryTypes;
            var InclGhostRooms = this.mReportParams.InclGhostRooms;
            var InclHourlyRooms = this.mReportParams.InclHourlyRooms;

            var retval = "";

            if (string.IsNullOrEmpty(pTableAlias.Trim()) == false)
            {
                pTableAlias = pTableAlias + ".";
            }

            if (ProductTypes.Count > 0)
            {
                foreach (var P in SdlCache.Products)
                {
                    if (P.IsActive == false)
                    {
                        continue;
                    }

                    // The type is looked up in the full list first, so products whose type is
                    // unknown are skipped before the selected-type test.
                    var SelPT = mProductTypes.Where(PT => PT.ProductTypeID == P.ProductTypeID).FirstOrDefault();

                    if (SelPT == null)
                    {
                        continue;
                    }

                    if (SelPT.ProductTypeType != Infrastructure.Common.Enums.ProductTypeTypes.Room && SelPT.ProductTypeType != Infrastructure.Common.Enums.ProductTypeTypes.Conference)
                    {
                        continue;
                    }

                    if (mIncludeConf == false && SelPT.IsConferenceRoom == true)
                    {
                        continue;
                    }

                    if (ProductTypes.Any(pt => pt.ProductTypeID == P.ProductTypeID))
                    {
                        retval = retval + pTableAlias + "ProductID = " + P.ProductID.ToString() + " OR ";
                    }
                }
            }

            if (string.IsNullOrEmpty(retval.Trim()) == false)
            {
                // Drops the trailing " OR ", so "R.ProductID = 5 OR R.ProductID = 7 OR " becomes
                // "R.ProductID = 5 OR R.ProductID = 7".
                retval = retval.Substring(0, retval.Length - 4);
                retval = " AND (" + retval + ")";
            }
            else
            {
                retval = " AND " + pTableAlias + "ProductID IS NULL";
            }

            // The complimentary exclusion is added only when complimentary types are excluded and
            // the alias does not contain SdTransactions, that is, for the R alias used for extra
            // income.
            if (InclComplimentaryTypes == false && pTableAlias.Contains("SdTransactions") == false)
            {
                retval = retval + " AND " + pTableAlias + "ReservationTypeID <>" + ((int)Infrastructure.Common.Enums.ReservationTypes.Complimentary).ToString();
            }

            return retval;
        }
        #endregion

    }
}
