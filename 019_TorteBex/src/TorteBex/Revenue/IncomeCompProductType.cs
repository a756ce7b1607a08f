/*
 * Builds a four-column spreadsheet report. It compares income, levies, expenses, refunds and
 * payments for the chosen date range against the same range one month earlier and one year
 * earlier, and adds room and bed statistics for each of those three periods.
 * IncomeCompProductTypeReport normalises the dates, loads the product types and stores every input
 * in instance fields. getIncomeComparisonByCategory then writes the sections downward from row 2,
 * each section's detail rows coming from one grouped SQL query in getIncomeComparison that returns
 * a value per period. The subtotals it reads back from the sheet feed printStatistics, which runs
 * once per period and fills column 2, 3 or 4 of a statistics block inserted above the income
 * sections. Every helper shares mRow as the write cursor and the date fields as period bounds, so
 * they only work after the entry method has set them, and the calls must stay in the shown order.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Keeps all report state in instance fields, so one instance runs one report at a time. Each
    /// call of the entry method overwrites those fields, except mOccupancyCounter, which is kept
    /// once it has been built.
    /// </summary>
    public class IncomeCompProductType
    {
        // Global report variables
        private ReportParams mReportParams;
        /// <summary>
        /// Worksheet wrapper the whole report is written into; a fresh one is created for each
        /// report and handed to Converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        /// <summary>
        /// Shared write cursor. Section writers advance it before writing a row, so after each call
        /// it holds the last row that call wrote or inserted.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Start of the current period at midnight; the last-month and last-year periods start one
        /// month and one year before it.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// End of the current period, at one second before midnight on the chosen end date, so the
        /// &lt;= bounds in the queries take in that whole day.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// End of the last-month comparison period, derived from mEndDate in the entry method.
        /// </summary>
        private DateTime mLastMonthEnd;
        /// <summary>
        /// Every room product type loaded for the report; used for conference detection, the hourly
        /// check and the product-type test in the SQL filter.
        /// </summary>
        private List<SdhProductTypeModel> mProductTypes;
        /// <summary>
        /// Subset of mProductTypes chosen in the report parameters after the ghost and hourly
        /// filters; drives every room count and the product filter in the SQL.
        /// </summary>
        private List<SdhProductTypeModel> mSelectedProductTypes;
        /// <summary>
        /// Built on first use by getOccupancyCounter and reused for all three periods.
        /// </summary>
        private OccupancyDayCounter mOccupancyCounter;
        /// <summary>
        /// While true, conference-room products pass the product filter in
        /// getSelectedParametersString; both assignments shown set it to true.
        /// </summary>
        private bool mIncludeConf = true;
        /// <summary>
        /// The values 2, 3 and 4 equal the sheet columns each period fills, but getColIdxForPeriod
        /// maps them explicitly. Only Current inserts statistics rows; the other two periods reuse
        /// them.
        /// </summary>
        private enum PeriodEnum
        {
            Current = 2,
            LastMonth = 3,
            LastYear = 4
        }

        /// <summary>
        /// Normalises the date range, loads and filters product types, builds the whole sheet and
        /// converts it into a ReportModel. The end-of-month adjustment must run after mEndDate is
        /// set, because mLastMonthEnd is derived from it.
        /// </summary>
        public async Task<ReportModel> IncomeCompProductTypeReport(ReportParams pParams)
        {
            string lHeaderText = "Income Comparison by Categories";
            List<string> lDescriptionText = new List<string>();
            lDescriptionText.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by categories.");
            lDescriptionText.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for now, last month and last year so that figures can be compared.");

            mReportParams = pParams;
            mReportParams.StartDate = pParams.StartDate.Date;
            // Moves the end to one second before the next midnight, so every <= comparison against
            // it includes the whole final day.
            mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);
            mProductTypes = await IncomeCompProduct.GetAllRoomProductTypes();
            mSelectedProductTypes = getSelectedProductTypes(mProductTypes);
            mIncludeConf = true;
            mStartDate = mReportParams.StartDate;
            mEndDate = mReportParams.EndDate;
            // AddMonths clamps to the length of the target month, so an end on the 31st of a month
            // lands on the last day of a shorter previous month, keeping its 23:59:59 time.
            mLastMonthEnd = mEndDate.AddMonths(-1);

            // When HelperClass.IsLastDayOfMonth is true for the end date, the last-month end is
            // passed through ToEndOfMonth. Without this step, a range ending on the 30th of a
            // 30-day month would be compared with one ending on the 30th of a 31-day month.
            if (HelperClass.IsLastDayOfMonth(mEndDate))
            {
                mLastMonthEnd = mLastMonthEnd.Date.ToEndOfMonth();
            }

            // A fresh sheet and cursor for each run; the income sections start at row 2 and row 1
            // is left for the statistics header.
            mExcelView = new ClosedXML("Income by Categories");
            mCol = 1;
            mRow = 1;

            // Must finish before the conversion below, since it writes every cell the converter
            // reads.
            await getIncomeComparisonByCategory();

            return Converter.ConvertFromExcel(mExcelView, lHeaderText, lDescriptionText, mStartDate, mEndDate);
        }

        /// <summary>
        /// Writes the sheet in a fixed order: charges by category (room, an optional conference
        /// block and extras) with subtotal rows, a Total income formula, levies, expenses, a GP
        /// formula, refunds, two payment views, and finally the statistics. Subtotal row numbers
        /// are kept in locals because the formulas and the statistics read-back refer to them
        /// later.
        /// </summary>
        private async Task getIncomeComparisonByCategory()
        {
            decimal totalPeriod;
            decimal totalLastMonth;
            decimal totalLastYear;
            bool isByProduct = false;
            // Statistics go in row 1 and grow by inserting rows below it, so the income sections,
            // which start at row 2, are pushed down as statistics rows are added.
            int rowIndexStartStatistics = 1;
            int rowIndexAfterStatistics = 2;
            int totalRoomIncomeRow;
            int totalIncomeRow;
            int totalConfIncomeRow = 0;
            // Columns 2, 3 and 4 hold the current, last-month and last-year values in every
            // section.
            int[] currencyCols = new[] { 2, 3, 4 };
            int totalExtraIncomeRow = 0;
            int totalExpRow = 0;

            // Conference income gets its own section only when the device check passes and at
            // least one loaded product type is conference-flagged in any of the three ways tested.
            bool mExInclConference = (await Devices.MayExecuteApp(128) && mProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Conference || PT.IsConference || PT.IsConferenceRoom));
            mExcelView.setColFormat(1, "@");
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(1, 65);
            mExcelView.setColWidth(2, 16);
            mExcelView.setColWidth(3, 25);
            mExcelView.setColWidth(4, 25);
            mRow = rowIndexAfterStatistics;
            // Runs while mRow is 2, so only row 1 gets the "0" cell format on top of the currency
            // format of the column.
            setFormats(currencyCols);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");

            // Accommodation pass: onlyAccom is true, so only Ordinary product types are listed,
            // one row per product type, with the selected-product clause also applied to the outer
            // transactions.
            getIncomeComparison("ProductID", "DateEffective", true, isByProduct, false, out totalPeriod, out totalLastMonth, out totalLastYear, true, false);
            // The subtotal row goes below the last category row, and its row number is kept for
            // the Total income formula and for the read-back used by the statistics.
            if (totalPeriod != -1)
            {
                //Display the income per accom type category
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total Room income");
                mExcelView.setCellValue(mRow, 2, totalPeriod);
                mExcelView.setCellValue(mRow, 3, totalLastMonth);
                mExcelView.setCellValue(mRow, 4, totalLastYear);
                totalRoomIncomeRow = mRow;
                mRow++;
            }
            else
            {
                // With no subtotal written, the reference points at the current row instead.
                totalRoomIncomeRow = mRow;
            }

            if (mExInclConference)
            {
                // Conference pass: onlyAccom, the exclusion flag and the extra flag are all false,
                // so the query keeps Conference product types and applies the selected-product
                // clause.
                getIncomeComparison("ProductID", "DateEffective", false, isByProduct, false, out totalPeriod, out totalLastMonth, out totalLastYear, false, false);
                if (totalPeriod != -1)
                {
                    //Display the income per conference type category
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Conference income");
                    mExcelView.setCellValue(mRow, 2, totalPeriod);
                    mExcelView.setCellValue(mRow, 3, totalLastMonth);
                    mExcelView.setCellValue(mRow, 4, totalLastYear);
                    totalConfIncomeRow = mRow;
                    mRow++;
                }
                else
                {
                    // Taken together, these three steps advance the cursor by exactly one row and
                    // leave totalConfIncomeRow pointing at that row, so the Total income formula
                    // still has a cell to reference.
                    mRow++;
                    totalConfIncomeRow = mRow++;
                    mRow--;
                }
            }
            //Display the income per extra category
            getIncomeComparison("ProductID", "DateEffective", false, isByProduct, false, out totalPeriod, out totalLastMonth, out totalLastYear, true, true);
            // The extra pass has just run with conferences excluded and onlyExstra set. It lists
            // Extra product types, and its product clause uses alias R, so that clause only acts
            // inside the reservation subquery. The subtotal is handled the same way as the room
            // subtotal.
            if (totalPeriod != -1)
            {
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total Extra income");
                mExcelView.setCellValue(mRow, 2, totalPeriod);
                mExcelView.setCellValue(mRow, 3, totalLastMonth);
                mExcelView.setCellValue(mRow, 4, totalLastYear);
                totalExtraIncomeRow = mRow;
                mRow++;
            }
            else
            {
                mRow++;
                totalExtraIncomeRow = mRow;
            }

            //Display the totals row of all the income categories
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total income");

            // The Total income formulas add the subtotal cells column by column; the conference
            // term is included only when that section exists.
            if (mExInclConference)
            {
                mExcelView.setCellFormula(mRow, 2, totalRoomIncomeRow, 2, "+", totalConfIncomeRow, 2, "+", totalExtraIncomeRow, 2);
                mExcelView.setCellFormula(mRow, 3, totalRoomIncomeRow, 3, "+", totalConfIncomeRow, 3, "+", totalExtraIncomeRow, 3);
                mExcelView.setCellFormula(mRow, 4, totalRoomIncomeRow, 4, "+", totalConfIncomeRow, 4, "+", totalExtraIncomeRow, 4);
            }
            else
            {
                mExcelView.setCellFormula(mRow, 2, totalRoomIncomeRow, 2, "+", totalExtraIncomeRow, 2);
                mExcelView.setCellFormula(mRow, 3, totalRoomIncomeRow, 3, "+", totalExtraIncomeRow, 3);
                mExcelView.setCellFormula(mRow, 4, totalRoomIncomeRow, 4, "+", totalExtraIncomeRow, 4);
            }

            // Kept for the GP formula and for reading back the total income of each period.
            totalIncomeRow = mRow;

            //Display the levy income section header
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");

            //Display the income per other income category
            getIncomeComparison("LevyID", "DateEffective", out totalPeriod, out totalLastMonth, out totalLastYear, false);
            // Levies, expenses, refunds and payments use the short overload, which lists one row
            // per ID and skips IDs whose three rounded values are all zero. The total row is
            // always written, showing 0 for an empty section.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total levies");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            //Display the expenses section header
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Expenses");

            //Display the income per other income category
            getIncomeComparison("ExpenseTypeID", "DateEffective", out totalPeriod, out totalLastMonth, out totalLastYear, false);
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total expenses");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);
            // Kept so the GP row can reference the expense totals.
            totalExpRow = mRow;

            //Display the GP totals row
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");
            // Each GP cell is a formula built as =(X+Y) from the cell names getCellName returns
            // for the Total income and Total expenses cells of that period column.
            mExcelView.setCellFormula1(mRow, 2, "=(" + mExcelView.getCellName(totalIncomeRow, 2) + "+" + mExcelView.getCellName(totalExpRow, 2) + ")");
            mExcelView.setCellFormula1(mRow, 3, "=(" + mExcelView.getCellName(totalIncomeRow, 3) + "+" + mExcelView.getCellName(totalExpRow, 3) + ")");
            mExcelView.setCellFormula1(mRow, 4, "=(" + mExcelView.getCellName(totalIncomeRow, 4) + "+" + mExcelView.getCellName(totalExpRow, 4) + ")");

            //Display the refund income section header
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Refunds");

            //Display the income per other income category
            getIncomeComparison("PaymentTypeID", "DateEffective", out totalPeriod, out totalLastMonth, out totalLastYear, true);
            // Refunds: pIsRefunds keeps only the four listed refund payment types and any type
            // whose ShowRefund flag is set. Both payment sections below use the opposite filter,
            // once by capture date (DateCreated) and once by BankDate.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total refunds");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            //Display the payment income section header
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");

            //Display the income per other income category
            getIncomeComparison("PaymentTypeID", "DateCreated", out totalPeriod, out totalLastMonth, out totalLastYear, false);
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total payments recorded");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            //Display the payment income section header
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");

            //Display the income per other income category
            getIncomeComparison("PaymentTypeID", "BankDate", out totalPeriod, out totalLastMonth, out totalLastYear, false);
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            //Get the total amounts for the selected income period
            int lIdx = getColIdxForPeriod(PeriodEnum.Current);
            // The subtotals are read back before any statistics row is inserted, so
            // totalRoomIncomeRow and totalIncomeRow still point at the rows that were written.
            // TryParse leaves a value at 0 when the cell text does not parse as a decimal.
            decimal.TryParse(mExcelView.getCellText(totalRoomIncomeRow, lIdx), out decimal totalRoomIncome);
            decimal.TryParse(mExcelView.getCellText(totalIncomeRow, lIdx), out decimal totalIncome);

            //Get the total amounts for the last month income period
            lIdx = getColIdxForPeriod(PeriodEnum.LastMonth);
            decimal.TryParse(mExcelView.getCellText(totalRoomIncomeRow, lIdx), out decimal totalRoomIncomeLM);
            decimal.TryParse(mExcelView.getCellText(totalIncomeRow, lIdx), out decimal totalIncomeLM);

            //Get the total amounts for the last year income period
            lIdx = getColIdxForPeriod(PeriodEnum.LastYear);
            decimal.TryParse(mExcelView.getCellText(totalRoomIncomeRow, lIdx), out decimal totalRoomIncomeLY);
            decimal.TryParse(mExcelView.getCellText(totalIncomeRow, lIdx), out decimal totalIncomeLY);

            //Print statistics
            mRow = rowIndexStartStatistics;
            // Row 1 columns 3 and 4 are switched to text format so the period labels written below
            // stay text.
            mExcelView.setCellFormatText(mRow, 3);
            mExcelView.setCellFormatText(mRow, 4);

            string lLMPeriod = "";
            string lLYPeriod = "";
            // When the start's ToEndOfDay equals mEndDate, each comparison column shows a single
            // date. Otherwise it shows a from-to range, and the last-month range ends at
            // mLastMonthEnd.
            if (mStartDate.ToEndOfDay().Equals(mEndDate))
            {
                lLMPeriod = mStartDate.AddMonths(-1).ToString("dd/MM/yyyy");
                lLYPeriod = mStartDate.AddYears(-1).ToString("dd/MM/yyyy");
            }
            else
            {
                lLMPeriod = mStartDate.AddMonths(-1).ToString("dd/MM/yyyy") + " to " + mLastMonthEnd.ToString("dd/MM/yyyy");
                lLYPeriod = mStartDate.AddYears(-1).ToString("dd/MM/yyyy") + " to " + mEndDate.AddYears(-1).ToString("dd/MM/yyyy");
            }

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Statistics");
            mExcelView.setCellValue(mRow, 2, "Period");
            mExcelView.setCellValue(mRow, 3, lLMPeriod);
            mExcelView.setCellValue(mRow, 4, lLYPeriod);

            // The first getNextRow call inserts a row under the header. Every statistics row
            // created for the current period therefore pushes the income sections down by one.
            mRow = getNextRow(PeriodEnum.Current);
            int startPeriodDataRow = mRow;
            // Order matters: the Current pass inserts all the statistics rows. LastMonth and
            // LastYear restart at startPeriodDataRow and only walk over rows already inserted,
            // filling their own columns.
            await printStatistics(PeriodEnum.Current, totalRoomIncome, totalIncome, startPeriodDataRow);
            await printStatistics(PeriodEnum.LastMonth, totalRoomIncomeLM, totalIncomeLM, startPeriodDataRow);
            await printStatistics(PeriodEnum.LastYear, totalRoomIncomeLY, totalIncomeLY, startPeriodDataRow);
        }

        /// <summary>
        /// Applies the currency format to the given columns, then sets the "0" format on each of
        /// their cells in every row above mRow.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            foreach (int lCol in pCols)
            {
                mExcelView.setColFormat(lCol, mExcelView.getCurrencyFormat());
            }
            for (int lRow = 1; lRow < mRow; lRow++)
            {
                foreach (int lCol in pCols)
                {
                    mExcelView.setCellFormat(lRow, lCol, "0");
                }
            }
        }

        /// <summary>
        /// A denominator of zero or below is replaced by 1, so the numerator comes back unchanged.
        /// For example, 1500 of income over 0 sold rooms shows 1500 rather than throwing.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            decimal lDenominator = (pDenominator > 0) ? pDenominator : 1;
            return pNumerator / lDenominator;
        }

        /// <summary>
        /// Keeps each loaded product type whose ID appears in the parameter list. Ghost types are
        /// dropped unless InclGhostRooms is set, and non-24-hour types are dropped unless
        /// InclHourlyRooms is set, though conference types pass that hourly test regardless. A type
        /// listed twice in the parameters is added twice. Returns an empty list when either list is
        /// null.
        /// </summary>
        private List<SdhProductTypeModel> getSelectedProductTypes(List<SdhProductTypeModel> pAllProductTypes)
        {
            List<SdhProductTypeModel> lResult = new List<SdhProductTypeModel>();

            if (mReportParams.ProductTypes == null || pAllProductTypes == null)
            {
                return new List<SdhProductTypeModel>();
            }

            for (int i = 0; i < pAllProductTypes.Count; i++)
            {
                if (mReportParams.InclGhostRooms || !pAllProductTypes[i].IsGhostRoom)
                {
                    if (mReportParams.InclHourlyRooms || pAllProductTypes[i].Is24Hours || pAllProductTypes[i].IsConference || pAllProductTypes[i].IsConferenceRoom)
                    {
                        for (int j = 0; j < mReportParams.ProductTypes.Count; j++)
                        {
                            if (pAllProductTypes[i].ProductTypeID == mReportParams.ProductTypes[j].TypeID)
                            {
                                lResult.Add(pAllProductTypes[i]);
                            }
                        }
                    }
                }
            }

            return lResult;
        }

        /// <summary>
        /// Advances the cursor one row and resets that row to regular font. For the current period
        /// it first inserts a new row below the cursor, which moves the income sections down; the
        /// other periods only move over rows that already exist.
        /// </summary>
        private int getNextRow(PeriodEnum pPeriodEnum = PeriodEnum.Current)
        {
            if (pPeriodEnum == PeriodEnum.Current)
            {
                mExcelView.InsertRowsBelow(mRow, 1);
            }

            mRow++;
            mExcelView.setRowFontRegular(mRow);
            return mRow;
        }

        /// <summary>
        /// Current, and any value not listed, falls through to column 2.
        /// </summary>
        private int getColIdxForPeriod(PeriodEnum pPeriodEnum)
        {
            switch (pPeriodEnum)
            {
                case PeriodEnum.Current:
                    break;
                case PeriodEnum.LastMonth:
                    return 3;
                case PeriodEnum.LastYear:
                    return 4;
            }

            return 2;
        }

        /// <summary>
        /// Inclusive day count for the chosen period, never below 1. With the start at midnight and
        /// the end at 23:59:59, a 31-day month spans 30 days and 23:59:59, so Days is 30 and the
        /// result is 31.
        /// </summary>
        private int getDaysInPeriod(PeriodEnum pPeriodEnum)
        {
            int result = (mEndDate - mStartDate).Days + 1;

            if (result <= 0)
            {
                result = 1;
            }

            switch (pPeriodEnum)
            {
                case PeriodEnum.LastMonth:
                    // Measured from one month before the start to mLastMonthEnd, so the count can
                    // differ from the current period's, for example when the previous month is
                    // shorter.
                    result = (mLastMonthEnd - mStartDate.AddMonths(-1)).Days + 1;

                    if (result <= 0)
                    {
                        result = 1;
                    }

                    break;
                case PeriodEnum.LastYear:
                    // Both ends move back one year, so the count matches the current period except
                    // across a 29 February.
                    result = (mEndDate.AddYears(-1) - mStartDate.AddYears(-1)).Days + 1;

                    if (result <= 0)
                    {
                        result = 1;
                    }

                    break;
                case PeriodEnum.Current:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Shifts the period start by pDaysToAdd days; every call shown passes 0, which gives the
        /// first day of the period.
        /// </summary>
        private DateTime getPeriodDateVal(PeriodEnum pPeriodEnum, int pDaysToAdd)
        {
            DateTime result;

            switch (pPeriodEnum)
            {
                case PeriodEnum.Current:
                    result = mStartDate.AddDays(pDaysToAdd);
                    break;
                case PeriodEnum.LastMonth:
                    result = mStartDate.AddMonths(-1).AddDays(pDaysToAdd);
                    break;
                case PeriodEnum.LastYear:
                    result = mStartDate.AddYears(-1).AddDays(pDaysToAdd);
                    break;
                default:
                    result = mStartDate.AddDays(pDaysToAdd);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Fills one column of the statistics block for one period, starting at pStartRow. All
        /// counts are gathered first, then rows are written in a fixed order. The optional rows
        /// (ghost, complimentary, hourly) depend only on report flags and loaded product types, so
        /// every period produces the same layout that the Current pass inserted.
        /// </summary>
        private async Task printStatistics(PeriodEnum pPeriodEnum, decimal pTotalRoomIncome, decimal pTotalIncome, int pStartRow)
        {
            mRow = pStartRow;
            int cIdx = getColIdxForPeriod(pPeriodEnum);

            getTotalRooms(pPeriodEnum, out int lTotalRooms, out int lTotalBeds);
            getTotalGhostRooms(pPeriodEnum, out int lTotalGhostRooms, out int lTotalGhostBeds);
            // Only the hourly room count is used; the bed count is discarded.
            getTotalHourlyRooms(pPeriodEnum, out int lTotalHourlyRooms, out int _);

            RoomBedCounts lTotalBlockedRooms = await getTotalBlockedRooms(pPeriodEnum);

            SoldRoomsCounts lTotalSoldRooms = await getTotalSoldRooms(pPeriodEnum);

            RoomBedCounts lTotalSoldComplimentaryRooms = await getTotalSoldComplimentaryRooms(pPeriodEnum);

            RoomBedCounts lTotalSoldGhostRooms = await getTotalSoldGhostRooms(pPeriodEnum);

            RoomBedCounts lTotalSoldHourlyRooms = await getTotalSoldHourlyRooms(pPeriodEnum);

            //Print number of days in period
            mExcelView.setCellValue(mRow, 1, "No. of Days");
            // The first row is written at pStartRow itself, and every later row comes from
            // getNextRow.
            mExcelView.setCellValue(mRow, cIdx, getDaysInPeriod(pPeriodEnum));

            //Print the rooms statisitics
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "Total Rooms");
            mExcelView.setCellValue(mRow, cIdx, lTotalRooms);

            mRow = getNextRow(pPeriodEnum);

            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                mExcelView.setCellValue(mRow, cIdx, lTotalGhostRooms);

                mRow = getNextRow(pPeriodEnum);
            }

            mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
            mExcelView.setCellValue(mRow, cIdx, lTotalBlockedRooms.Rooms);

            mRow = getNextRow(pPeriodEnum);

            // Available room-nights. Ghost rooms are subtracted even when their row is hidden, but
            // with InclGhostRooms off the selected types contain no ghost types, so that term is
            // 0. Example: 310 total, 31 ghost and 12 blocked gives 267.
            int lAvailableRooms = lTotalRooms - lTotalGhostRooms - lTotalBlockedRooms.Rooms;

            mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
            mExcelView.setCellValue(mRow, cIdx, lAvailableRooms);

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
            mExcelView.setCellValue(mRow, cIdx, lTotalSoldRooms.SoldRooms);

            mRow = getNextRow(pPeriodEnum);

            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                mExcelView.setCellValue(mRow, cIdx, lTotalSoldGhostRooms.Rooms);

                mRow = getNextRow(pPeriodEnum);
            }

            if (mReportParams.InclComplimentaryTypes)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                mExcelView.setCellValue(mRow, cIdx, lTotalSoldComplimentaryRooms.Rooms);

                mRow = getNextRow(pPeriodEnum);
            }

            //Print the bed statistics
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "Total Beds");
            mExcelView.setCellValue(mRow, cIdx, lTotalBeds);

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Guests");
            mExcelView.setCellValue(mRow, cIdx, lTotalSoldRooms.SoldBeds);

            mRow = getNextRow(pPeriodEnum);

            if (mReportParams.InclComplimentaryTypes)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                mExcelView.setCellValue(mRow, cIdx, lTotalSoldComplimentaryRooms.Beds);

                mRow = getNextRow(pPeriodEnum);
            }

            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                mExcelView.setCellValue(mRow, cIdx, lTotalSoldGhostRooms.Beds);

                mRow = getNextRow(pPeriodEnum);
            }

            mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
            mExcelView.setCellValue(mRow, cIdx, lTotalSoldRooms.UnSoldBeds);

            mRow = getNextRow(pPeriodEnum);

            // Beds left after sold beds, and after complimentary and ghost guests when those rows
            // are shown. For example, 620 beds minus 400 guests minus 20 complimentary guests
            // gives 200.
            int lAvailableBeds = lTotalBeds - lTotalSoldRooms.SoldBeds;
            if (mReportParams.InclComplimentaryTypes)
            {
                lAvailableBeds = lAvailableBeds - lTotalSoldComplimentaryRooms.Beds;
            }
            if (mReportParams.InclGhostRooms)
            {
                lAvailableBeds = lAvailableBeds - lTotalSoldGhostRooms.Beds;
            }

            mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
            mExcelView.setCellValue(mRow, cIdx, lAvailableBeds);

            //Print the revpar, revpor and room rate statistics
            mRow = getNextRow(pPeriodEnum);
            // Two advances in a row leave a blank spacer row before the money rows.
            mRow = getNextRow(pPeriodEnum);

            decimal denominator = 1;

            // Money rows get the currency format across the row. Average Room Rate and both RevPOR
            // rows divide by sold plus complimentary rooms, whether or not the complimentary row
            // is shown. Both RevPAR rows divide by available rooms. Example: 90000 of room income
            // over 300 occupied room-nights gives 300.
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Average Room Rate");
            denominator = (lTotalSoldRooms.SoldRooms + lTotalSoldComplimentaryRooms.Rooms);
            mExcelView.setCellValue(mRow, cIdx, getSafeDivisionResult(pTotalRoomIncome, denominator));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");
            denominator = lAvailableRooms;
            mExcelView.setCellValue(mRow, cIdx, getSafeDivisionResult(pTotalRoomIncome, denominator));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
            denominator = lAvailableRooms;
            mExcelView.setCellValue(mRow, cIdx, getSafeDivisionResult(pTotalIncome, denominator));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
            denominator = (lTotalSoldRooms.SoldRooms + lTotalSoldComplimentaryRooms.Rooms);
            mExcelView.setCellValue(mRow, cIdx, getSafeDivisionResult(pTotalRoomIncome, denominator));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
            denominator = (lTotalSoldRooms.SoldRooms + lTotalSoldComplimentaryRooms.Rooms);
            mExcelView.setCellValue(mRow, cIdx, getSafeDivisionResult(pTotalIncome, denominator));

            //Print the billed per guest statistics
            mRow = getNextRow(pPeriodEnum);
            // Guest denominator: sold beds, plus complimentary and ghost guests only when their
            // flags are set. A total of 0 makes getSafeDivisionResult return the income itself.
            denominator = lTotalSoldRooms.SoldBeds;
            if (mReportParams.InclComplimentaryTypes)
            {
                denominator += lTotalSoldComplimentaryRooms.Beds;
            }
            if (mReportParams.InclGhostRooms)
            {
                denominator += lTotalSoldGhostRooms.Beds;
            }

            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
            mExcelView.setCellValue(mRow, cIdx, getSafeDivisionResult(pTotalRoomIncome, denominator));

            mRow = getNextRow(pPeriodEnum);
            denominator = lTotalSoldRooms.SoldBeds;
            if (mReportParams.InclComplimentaryTypes)
            {
                denominator += lTotalSoldComplimentaryRooms.Beds;
            }
            if (mReportParams.InclGhostRooms)
            {
                denominator += lTotalSoldGhostRooms.Beds;
            }

            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
            mExcelView.setCellValue(mRow, cIdx, getSafeDivisionResult(pTotalIncome, denominator));

            //Print the occupany % statistics
            mRow = getNextRow(pPeriodEnum);
            // Occupancy cells are text rows holding a rounded percentage string. For example, 250
            // occupied over 1000 available rooms gives 0.25 * 100 = 25.00, written as 25.00%. With
            // 0 or fewer available rooms the divisor becomes 1, so the percentage is the occupied
            // count times 100.
            mExcelView.setRowFormatText(mRow);
            mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
            denominator = (lTotalSoldRooms.SoldRooms + lTotalSoldComplimentaryRooms.Rooms);
            int lAvailRooms = lAvailableRooms;
            mExcelView.setCellValue(mRow, cIdx, string.Format("{0}%", Math.Round((getSafeDivisionResult(denominator, lAvailRooms) * 100), 2)));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormatText(mRow);
            mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
            // Bed occupancy uses only sold beds over total beds, without complimentary or ghost
            // guests.
            mExcelView.setCellValue(mRow, cIdx, string.Format("{0}%", Math.Round((getSafeDivisionResult(lTotalSoldRooms.SoldBeds, lTotalBeds) * 100), 2)));

            // Two more advances leave a blank row before the hourly block. That block appears only
            // when hourly rooms are included and at least one loaded type is not 24-hour.
            mRow = getNextRow(pPeriodEnum);
            mRow = getNextRow(pPeriodEnum);

            //Print the hourly rooms statistics
            if (mReportParams.InclHourlyRooms)
            {
                if (mProductTypes.Any(PT => !PT.Is24Hours))
                {
                    mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
                    mExcelView.setCellValue(mRow, cIdx, lTotalHourlyRooms);

                    mRow = getNextRow(pPeriodEnum);
                    mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
                    mExcelView.setCellValue(mRow, cIdx, lTotalSoldHourlyRooms.Rooms);

                    mRow = getNextRow(pPeriodEnum);
                    mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
                    mExcelView.setCellValue(mRow, cIdx, lTotalSoldHourlyRooms.Beds);

                    mRow = getNextRow(pPeriodEnum);
                }
            }
        }

        /// <summary>
        /// Counts room-nights and bed-nights for selected, active, 24-hour, Ordinary,
        /// non-conference types. Each active product of such a type adds one room and its type's
        /// MaxPax beds, then both totals are multiplied by the period's day count. Example: 10
        /// active rooms of a type with MaxPax 2 over 31 days give 310 rooms and 620 beds. Selected
        /// ghost types are included.
        /// </summary>
        private void getTotalRooms(PeriodEnum pPeriodEnum, out int pTotalRooms, out int pTotalBeds)
        {
            int lDays = getDaysInPeriod(pPeriodEnum);

            pTotalRooms = 0;
            pTotalBeds = 0;

            var lSelectedProductTypes = mSelectedProductTypes.ToList();

            if (lSelectedProductTypes == null || SdlCache.Products == null)
            {
                return;
            }
            foreach (var lSelectedProductType in lSelectedProductTypes)
            {
                if (lSelectedProductType.IsActive && lSelectedProductType.Is24Hours && !lSelectedProductType.IsConferenceRoom && !lSelectedProductType.IsConference && lSelectedProductType.ProductTypeType == ProductTypeTypes.Ordinary)
                {
                    var products = SdlCache.Products;
                    foreach (var product in products)
                    {
                        if (product.IsActive && lSelectedProductType.ProductTypeID == product.ProductTypeID)
                        {
                            pTotalRooms++;
                            pTotalBeds += lSelectedProductType.MaxPax;
                        }
                    }
                }
            }

            pTotalRooms *= lDays;
            pTotalBeds *= lDays;
        }

        /// <summary>
        /// Same count limited to ghost-room types, so for the same period it is always part of what
        /// getTotalRooms counts.
        /// </summary>
        private void getTotalGhostRooms(PeriodEnum pPeriodEnum, out int pTotalRooms, out int pTotalBeds)
        {
            int lDays = getDaysInPeriod(pPeriodEnum);

            pTotalRooms = 0;
            pTotalBeds = 0;

            var lSelectedProductTypes = mSelectedProductTypes.ToList();

            if (lSelectedProductTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (var lSelectedProductType in lSelectedProductTypes)
            {
                if (lSelectedProductType.IsActive && !lSelectedProductType.IsConferenceRoom && !lSelectedProductType.IsConference && lSelectedProductType.IsGhostRoom && lSelectedProductType.Is24Hours && lSelectedProductType.ProductTypeType == ProductTypeTypes.Ordinary)
                {
                    var products = SdlCache.Products;
                    foreach (var product in products)
                    {
                        if (product.IsActive && lSelectedProductType.ProductTypeID == product.ProductTypeID)
                        {
                            pTotalRooms++;
                            pTotalBeds += lSelectedProductType.MaxPax;
                        }
                    }
                }
            }

            pTotalRooms *= lDays;
            pTotalBeds *= lDays;
        }

        /// <summary>
        /// Same count for non-24-hour Ordinary types, which getTotalRooms never counts.
        /// </summary>
        private void getTotalHourlyRooms(PeriodEnum pPeriodEnum, out int pTotalHourlyRooms, out int pTotalHourlyBeds)
        {
            int lDays = getDaysInPeriod(pPeriodEnum);

            pTotalHourlyRooms = 0;
            pTotalHourlyBeds = 0;

            var lSelectedProductTypes = mSelectedProductTypes.ToList();

            if (lSelectedProductTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (var lSelectedProductType in lSelectedProductTypes)
            {
                if (lSelectedProductType.IsActive && !lSelectedProductType.IsConferenceRoom && !lSelectedProductType.IsConference && !lSelectedProductType.Is24Hours && lSelectedProductType.ProductTypeType == ProductTypeTypes.Ordinary)
                {
                    var lProducts = SdlCache.Products;
                    foreach (var product in lProducts)
                    {
                        if (product.IsActive && lSelectedProductType.ProductTypeID == product.ProductTypeID)
                        {
                            pTotalHourlyRooms++;
                            pTotalHourlyBeds = pTotalHourlyBeds + lSelectedProductType.MaxPax;
                        }
                    }
                }
            }

            pTotalHourlyRooms *= lDays;
            pTotalHourlyBeds *= lDays;
        }

        /// <summary>
        /// Built with both product lists the first time it is needed, then reused by every period
        /// and every category count on this instance.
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
        /// Each of these wrappers asks the shared counter for one category, starting on the
        /// period's first day and running for its day count, and copies the results into a local
        /// struct.
        /// </summary>
        private async Task<RoomBedCounts> getTotalBlockedRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts lOccupCounts = await getOccupancyCounter().CountBlockedRoomsAsync(getPeriodDateVal(pPeriodEnum, 0), getDaysInPeriod(pPeriodEnum));

            return new RoomBedCounts() { Rooms = lOccupCounts.Rooms, Beds = lOccupCounts.Beds };
        }

        /// <summary>
        /// Sold rooms also carry UnsoldBeds, which is shown as available beds in existing
        /// reservations.
        /// </summary>
        private async Task<SoldRoomsCounts> getTotalSoldRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts lOccupCounts = await getOccupancyCounter().CountSoldRoomsAsync(getPeriodDateVal(pPeriodEnum, 0), getDaysInPeriod(pPeriodEnum));

            return new SoldRoomsCounts() { SoldRooms = lOccupCounts.Rooms, SoldBeds = lOccupCounts.Beds, UnSoldBeds = lOccupCounts.UnsoldBeds };
        }

        private async Task<RoomBedCounts> getTotalSoldComplimentaryRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts lOccupCounts = await getOccupancyCounter().CountSoldComplimentaryRoomsAsync(getPeriodDateVal(pPeriodEnum, 0), getDaysInPeriod(pPeriodEnum));

            return new RoomBedCounts() { Rooms = lOccupCounts.Rooms, Beds = lOccupCounts.Beds };
        }

        private async Task<RoomBedCounts> getTotalSoldGhostRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts lOccupCounts = await getOccupancyCounter().CountSoldGhostRoomsAsync(getPeriodDateVal(pPeriodEnum, 0), getDaysInPeriod(pPeriodEnum));

            return new RoomBedCounts() { Rooms = lOccupCounts.Rooms, Beds = lOccupCounts.Beds };
        }

        private async Task<RoomBedCounts> getTotalSoldHourlyRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts lOccupCounts = await getOccupancyCounter().CountSoldHourlyRoomsAsync(getPeriodDateVal(pPeriodEnum, 0), getDaysInPeriod(pPeriodEnum));

            return new RoomBedCounts() { Rooms = lOccupCounts.Rooms, Beds = lOccupCounts.Beds };
        }

        /// <summary>
        /// Short form used by the levy, expense, refund and payment sections. It never restricts to
        /// accommodation, always groups by the raw ID column, and applies neither the conference
        /// exclusion nor the extra-only filter.
        /// </summary>
        private void getIncomeComparison(string IDFieldName, string DateFieldName, out decimal totalPeriod, out decimal totalLastMonth, out decimal totalLastYear, bool pIsRefunds)
        {
            getIncomeComparison(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPeriod, out totalLastMonth, out totalLastYear, false, false);
        }

        /// <summary>
        /// Builds and runs one SQL query that returns, for each group key, three correlated sums
        /// over that key for the current, last-month and last-year windows. It then writes one
        /// sheet row per group and accumulates the totals. Product IDs group by product type unless
        /// pIsByProduct is set; any other ID field groups by that column of SdTransactions.
        /// Transactions with Cancel_TransactionID set are excluded from both the outer rows and the
        /// sums.
        /// </summary>
        private void getIncomeComparison(string IDFieldName, string DateFieldName, bool onlyAccom, bool pIsByProduct, bool pIsRefunds, out decimal totalPeriod, out decimal totalLastMonth, out decimal totalLastYear, bool pExcludeConferences = false, bool onlyExstra = false)
        {
            int fieldID = -1;
            int prodTypeID = -1;
            decimal periodVal;
            decimal lastMonthVal;
            decimal lastYearVal;
            string sql2;
            string colNos;

            sql2 = "";
            colNos = "";
            // Totals start at 0 and grow only by the rows written, so a section with no rows
            // reports 0 for all three periods.
            totalPeriod = totalLastMonth = totalLastYear = 0;

            try
            {
                // VAT-inclusive reports sum Amount; otherwise Tax1 is subtracted from each
                // transaction before summing.
                if (mReportParams.ShowAmountsVatIncl)
                {
                    sql2 = "SELECT SUM(sumTrans.Amount)";
                }
                else
                {
                    sql2 = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
                }

                // Category mode: each sum takes transactions whose product belongs to the outer
                // row's product type, looked up through a subquery on SdlProducts.
                if ((IDFieldName.ToLower() == "productid") && (!pIsByProduct))
                {
                    sql2 = sql2 + " FROM SdTransactions AS sumTrans WITH (NOLOCK)" + " WHERE sumTrans.Cancel_TransactionID IS NULL AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK)" + " WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                }
                else
                {
                    sql2 = sql2 + " FROM SdTransactions AS sumTrans WITH (NOLOCK)" + " WHERE sumTrans.Cancel_TransactionID IS NULL AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }

                if ((IDFieldName.ToLower() == "productid") && (!pIsByProduct))
                {
                    colNos = "SELECT SdlProducts.ProductTypeID,";
                }
                else
                {
                    colNos = "SELECT SdTransactions_1." + IDFieldName + ",";
                }

                // Three copies of the sum, each closed with its own inclusive date window on
                // DateFieldName, become result columns 1 to 3; column 0 is the group key.
                colNos = colNos + "(" + sql2 + " AND sumTrans." + DateFieldName + " >= @PeriodStart AND sumTrans." + DateFieldName + " <= @PeriodEnd)," + "(" + sql2 + " AND sumTrans." + DateFieldName + " >= @LastMonthStart AND sumTrans." + DateFieldName + " <= @LastMonthEnd)," + "(" + sql2 + " AND sumTrans." + DateFieldName + " >= @LastYearStart AND sumTrans." + DateFieldName + " <= @LastYearEnd) FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                if (IDFieldName.ToLower() == "productid")
                {
                    // Product queries join the products and product types so the ProductTypeType
                    // filters below can be applied.
                    colNos = colNos + " INNER JOIN SdlProducts WITH (NOLOCK)" + " ON SdTransactions_1.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                }

                colNos = colNos + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";

                // The selected-product clause targets SdTransactions_1 for the accommodation and
                // conference passes and for every short-form call. It targets alias R only when
                // pExcludeConferences is true and onlyAccom is false, which is the extra pass.
                string str = getSelectedParametersString(onlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
                if (!string.IsNullOrEmpty(str.Trim()))
                {
                    // Drops the leading " AND" (four characters) so the clause can be OR-ed inside
                    // the reservation subquery; " AND (R.ProductID = 7)" becomes " (R.ProductID =
                    // 7)".
                    str = str.Substring(4, (str.Length - 4));
                    // Transactions with no reservation always pass. Otherwise the reservation must
                    // be found in SdReservations through the OR of the conference flag, the
                    // correlated reservation, payment and expense tests, and the product clause.
                    colNos = colNos + " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " OR " + " (R.ReservationID = SdTransactions_1.ReservationID OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + str + ")))";
                }

                if (IDFieldName.ToLower() == "productid")
                {
                    // The accommodation pass keeps Ordinary types and the conference pass keeps
                    // Conference types, and both also apply the product clause to the outer
                    // transaction. The extra pass keeps Extra types with no outer product clause.
                    if (onlyAccom)
                    {
                        colNos = colNos + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Ordinary).ToString() + ")";

                        if (!string.IsNullOrEmpty(str.Trim()))
                        {
                            colNos = colNos + " AND" + str;
                        }

                    }
                    else if (onlyExstra)
                    {
                        colNos = colNos + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Extra).ToString() + ")";
                    }
                    else if (!pExcludeConferences)
                    {
                        colNos = colNos + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Conference).ToString() + ")";

                        if (!string.IsNullOrEmpty(str.Trim()))
                        {
                            colNos = colNos + " AND" + str;
                        }
                    }

                }

                if (IDFieldName.ToLower() == "paymenttypeid")
                {
                    if (pIsRefunds)
                    {
                        // Refund mode keeps the four listed refund types plus every payment type
                        // flagged ShowRefund; the else branch excludes exactly the same set.
                        colNos = colNos + " AND ((SdTransactions_1.PaymentTypeID = " + ((int)PaymentTypes.Refund).ToString() + ") OR " + "(SdTransactions_1.PaymentTypeID = " + ((int)PaymentTypes.EftRefund).ToString() + ") OR " + "(SdTransactions_1.PaymentTypeID = " + ((int)PaymentTypes.CreditCardRefundManual).ToString() + ") OR " + "(SdTransactions_1.PaymentTypeID = " + ((int)PaymentTypes.CreditCardRefundMonetica).ToString() + ") OR " + "(SdTransactions_1.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        colNos = colNos + " AND ((SdTransactions_1.PaymentTypeID <> " + ((int)PaymentTypes.Refund).ToString() + ") AND " + "(SdTransactions_1.PaymentTypeID <> " + ((int)PaymentTypes.EftRefund).ToString() + ") AND " + "(SdTransactions_1.PaymentTypeID <> " + ((int)PaymentTypes.CreditCardRefundManual).ToString() + ") AND " + "(SdTransactions_1.PaymentTypeID <> " + ((int)PaymentTypes.CreditCardRefundMonetica).ToString() + ") AND " + "(SdTransactions_1.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                }

                // Grouping and ordering use the same key as the first selected column, so result
                // column 0 is always that key.
                if ((IDFieldName.ToLower() == "productid") && (!pIsByProduct))
                {
                    colNos += " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                }
                else
                {
                    colNos += " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                }


                // Six date parameters bound to the period bounds. The last-month window runs from
                // one month before the start to mLastMonthEnd, and the last-year window moves both
                // ends back a year.
                var lSqlParams = new System.Collections.Generic.List<DBParam>();
                lSqlParams.Add(new DBParam
                {
                    Name = "@PeriodStart",
                    DBType = System.Data.DbType.DateTime,
                    Value = mStartDate
                });

                lSqlParams.Add(new DBParam
                {
                    Name = "@PeriodEnd",
                    DBType = System.Data.DbType.DateTime,
                    Value = mEndDate
                });

                lSqlParams.Add(new DBParam
                {
                    Name = "@LastMonthStart",
                    DBType = System.Data.DbType.DateTime,
                    Value = mStartDate.AddMonths(-1)
                });

                lSqlParams.Add(new DBParam
                {
                    Name = "@LastMonthEnd",
                    Value = mLastMonthEnd
                });

                lSqlParams.Add(new DBParam
                {
                    Name = "@LastYearStart",
                    DBType = System.Data.DbType.DateTime,
                    Value = mStartDate.AddYears(-1)
                });

                lSqlParams.Add(new DBParam
                {
                    Name = "@LastYearEnd",
                    DBType = System.Data.DbType.DateTime,
                    Value = mEndDate.AddYears(-1)
                });

                var lSqlRes = HelperClass.GetDataSet2(colNos, lSqlParams);
                var lTable = HelperClass.GetDataSetTable(lSqlRes.Result);

                foreach (DataRow lRow in lTable.Rows)
                {
                    if (IDFieldName == "ProductID")
                    {
                        if (pIsByProduct)
                        {
                            fieldID = DBUtils.SQLObjectGetId(lRow[0]);
                            periodVal = DBUtils.SQLObjectGetDecimal(lRow[1]);
                            lastMonthVal = DBUtils.SQLObjectGetDecimal(lRow[2]);
                            lastYearVal = DBUtils.SQLObjectGetDecimal(lRow[3]);

                            // Rows whose three values all round to zero are skipped, except in the
                            // accommodation pass, where every room category is listed even with no
                            // income.
                            if (mayNotShow(periodVal, lastMonthVal, lastYearVal) && !onlyAccom)
                            {
                                continue;
                            }

                            mRow++;
                            // The label is the cached name and description. An ID missing from the
                            // cache makes Find return null, and the member access then throws,
                            // which the catch below wraps.
                            mExcelView.setCellValue(mRow, 1, SdlCache.Products.Find(P => P.ProductID == fieldID).Name + " - " + SdlCache.Products.Find(P => P.ProductID == fieldID).Description);
                            mExcelView.setCellValue(mRow, 2, periodVal);
                            mExcelView.setCellValue(mRow, 3, lastMonthVal);
                            mExcelView.setCellValue(mRow, 4, lastYearVal);
                            totalPeriod = totalPeriod + periodVal;
                            totalLastMonth = totalLastMonth + lastMonthVal;
                            totalLastYear = totalLastYear + lastYearVal;
                        }
                        else
                        {
                            prodTypeID = DBUtils.SQLObjectGetId(lRow[0]);
                            periodVal = DBUtils.SQLObjectGetDecimal(lRow[1]);
                            lastMonthVal = DBUtils.SQLObjectGetDecimal(lRow[2]);
                            lastYearVal = DBUtils.SQLObjectGetDecimal(lRow[3]);

                            if (!onlyAccom && mayNotShow(periodVal, lastMonthVal, lastYearVal))
                            {
                                continue;
                            }

                            mRow++;
                            mExcelView.setCellValue(mRow, 1, SdlCache.ProductTypes.Find(PT => PT.ProductTypeID == prodTypeID).Name + " - " + SdlCache.ProductTypes.Find(PT => PT.ProductTypeID == prodTypeID).Description);
                            mExcelView.setCellValue(mRow, 2, periodVal);
                            mExcelView.setCellValue(mRow, 3, lastMonthVal);
                            mExcelView.setCellValue(mRow, 4, lastYearVal);
                            totalPeriod = totalPeriod + periodVal;
                            totalLastMonth = totalLastMonth + lastMonthVal;
                            totalLastYear = totalLastYear + lastYearVal;
                        }
                    }
                    else
                    {
                        // Levy, expense and payment rows use the raw ID as their key, and the same
                        // rounding rule always skips empty rows.
                        fieldID = DBUtils.SQLObjectGetId(lRow[0]);
                        periodVal = DBUtils.SQLObjectGetDecimal(lRow[1]);
                        lastMonthVal = DBUtils.SQLObjectGetDecimal(lRow[2]);
                        lastYearVal = DBUtils.SQLObjectGetDecimal(lRow[3]);

                        if (mayNotShow(periodVal, lastMonthVal, lastYearVal))
                        {
                            continue;
                        }

                        mRow++;
                        // The label comes from the cache matching the ID field; any other field
                        // name gets an empty label but its values and totals are still written.
                        if (IDFieldName == "LevyID")
                        {
                            mExcelView.setCellValue(mRow, 1, SdlCache.Levies.Find(L => L.mLevyID == fieldID).mName + " - " + SdlCache.Levies.Find(L => L.mLevyID == fieldID).mDescription);
                        }
                        else if (IDFieldName == "ExpenseTypeID")
                        {
                            mExcelView.setCellValue(mRow, 1, SdlCache.ExpenseTypes.Find(E => E.ExpenseTypeID == fieldID).Name + " - " + SdlCache.ExpenseTypes.Find(E => E.ExpenseTypeID == fieldID).Description);
                        }
                        else if (IDFieldName == "PaymentTypeID")
                        {
                            mExcelView.setCellValue(mRow, 1, SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == fieldID).Name + " - " + SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == fieldID).Description);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, 1, "");
                        }
                        mExcelView.setCellValue(mRow, 2, periodVal);
                        mExcelView.setCellValue(mRow, 3, lastMonthVal);
                        mExcelView.setCellValue(mRow, 4, lastYearVal);
                        totalPeriod = totalPeriod + periodVal;
                        totalLastMonth = totalLastMonth + lastMonthVal;
                        totalLastYear = totalLastYear + lastYearVal;
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure in building, running or writing is rethrown as a new Exception
                // carrying the same message, with the original as the inner exception.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Returns a clause that starts with " AND ", matching the selected products on
        /// pTableAlias, and optionally excludes complimentary reservations. With an empty or blank
        /// alias the column names are left unprefixed.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias)
        {
            var lSelectedProductTypes = mSelectedProductTypes;
            bool lInclCompTypes = mReportParams.InclComplimentaryTypes;

            string lSQLWhere = "";

            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias = pTableAlias + ".";
            }

            if (lSelectedProductTypes.Count > 0)
            {
                foreach (SdhProductModel lProduct in SdlCache.Products)
                {
                    if (lProduct.IsActive)
                    {
                        var pt = mProductTypes.FirstOrDefault(PT => PT.ProductTypeID == lProduct.ProductTypeID);
                        // A product qualifies when it is active, its type is Ordinary or
                        // Conference, and its type is selected. With mIncludeConf true, conference
                        // rooms are not excluded.
                        if (pt != null && ((pt.ProductTypeType == ProductTypeTypes.Ordinary) || (pt.ProductTypeType == ProductTypeTypes.Conference)) && ((mIncludeConf) || (!pt.IsConferenceRoom)) && lSelectedProductTypes.Any(lType => lType.ProductTypeID == lProduct.ProductTypeID))
                        {
                            lSQLWhere = lSQLWhere + pTableAlias + "ProductID = " + lProduct.ProductID.ToString() + " OR ";
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(lSQLWhere.Trim()))
            {
                // Removes the trailing " OR " (four characters); "X.ProductID = 7 OR X.ProductID =
                // 9 OR " becomes "X.ProductID = 7 OR X.ProductID = 9" before it is wrapped in
                // brackets.
                lSQLWhere = lSQLWhere.Substring(0, (lSQLWhere.Length - 4));
                lSQLWhere = " AND (" + lSQLWhere + ")";
            }
            else
            {
                // With no qualifying product the clause becomes "ProductID IS NULL", so only rows
                // without a product match it.
                lSQLWhere = " AND " + pTableAlias + "ProductID IS NULL";
            }

            // The complimentary exclusion is added only for an alias that does not contain
            // SdTransactions, which in the shown calls means R.
            if (!lInclCompTypes && !pTableAlias.Contains("SdTransactions"))
            {
                lSQLWhere += " AND " + pTableAlias + "ReservationTypeID <>" + ((int)ReservationTypes.Complimentary).ToString();
            }

            return lSQLWhere;
        }

        /// <summary>
        /// True when all three values round to 0.00 at two decimals; 0.004 counts as zero, while
        /// 0.01 in any one period keeps the row.
        /// </summary>
        private bool mayNotShow(decimal pPeriod, decimal pLastMonth, decimal pLastYear)
        {
            return (Decimal.Round(pPeriod, 2) == 0) && (Decimal.Round(pLastMonth, 2) == 0) && (Decimal.Round(pLastYear, 2) == 0);
        }

        /// <summary>
        /// Room and bed counts for one category over a period, copied from the occupancy counter.
        /// </summary>
        private struct RoomBedCounts
        {
            public int Rooms;
            public int Beds;
        }

        /// <summary>
        /// Sold counts also carry beds left unsold in existing reservations.
        /// </summary>
        private struct SoldRoomsCounts
        {
            public int SoldRooms;
            public int SoldBeds;
            public int UnSoldBeds;
        }
    }
}
