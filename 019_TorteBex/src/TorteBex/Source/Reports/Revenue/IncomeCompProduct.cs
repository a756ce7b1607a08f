/*
 * Builds a four-column income comparison sheet for a date range and for the same range shifted
 * back one month and one year, then turns it into a report model. IncomeCompProductReport
 * normalises the dates, loads and filters room-like product types into fields, and then calls
 * incomeComparisonByProduct. That method writes the charges, levies, expenses, refunds and
 * payments sections by calling getIncomeComparison several times; each call builds a grouped SQL
 * query and writes its rows at the shared cursor mRow. Afterwards, statistics rows are inserted at
 * the top of the sheet: printStatistics fills one column per period from room counts and
 * OccupancyDayCounter results. The dates, product lists and row cursor are shared through fields,
 * so the calls must run in the order the entry point uses.
 */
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
    /// Holds per-run state in fields rather than passing it between methods. Every private method
    /// assumes IncomeCompProductReport has already set the dates, product type lists, worksheet and
    /// row cursor.
    /// </summary>
    public class IncomeCompProduct
    {
        /// <summary>
        /// The numeric values 2, 3 and 4 match the sheet columns that getColIdxForPeriod maps each
        /// period to. That method maps them explicitly in a switch and does not cast the enum.
        /// </summary>
        private enum PeriodEnum
        {
            Current = 2,
            LastMonth = 3,
            LastYear = 4,
        }

        /// <summary>
        /// Room and bed totals returned by the blocked, complimentary, ghost and hourly count
        /// wrappers. For blocked rooms, printStatistics reads only Rooms.
        /// </summary>
        private struct RoomBedCounts
        {
            public int Rooms;
            public int Beds;
        }

        /// <summary>
        /// Sold room result. UnsoldBeds is shown as the available beds inside existing
        /// reservations, separately from the overall available beds figure.
        /// </summary>
        private struct SoldRoomsResult
        {
            public int SoldRooms;
            public int SoldBeds;
            public int UnsoldBeds;
        }

        /// <summary>
        /// The caller's parameters object. IncomeCompProductReport writes the normalised StartDate
        /// and EndDate back into it, and the filter flags (ghost, hourly, complimentary, VAT) are
        /// read from it throughout.
        /// </summary>
        private ReportParams mReportParams;
        /// <summary>
        /// Worksheet builder. Column 1 holds labels, and columns 2, 3 and 4 hold the current
        /// period, last month and last year.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Shared row cursor. Section writers mostly increment it before writing, so between steps
        /// it usually points at the last row written rather than the next free row.
        /// </summary>
        private int mRow = 0;

        /// <summary>
        /// Midnight of the first report day, copied from the normalised parameters.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// Last second of the final report day, so that the &lt;= comparisons in SQL include that
        /// whole day.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// End of the comparison month. It is mEndDate minus one month, moved to the end of that
        /// month when mEndDate falls on the last day of its month.
        /// </summary>
        private DateTime mLastMonthEnd;

        /// <summary>
        /// Set to true on every run by IncomeCompProductReport. While it is true,
        /// getSelectedParametersString does not drop conference room types.
        /// </summary>
        private bool mIncludeConf;
        /// <summary>
        /// Active product types of type Room or Prod24Hours, before the report filters are applied.
        /// </summary>
        private List<SdhProductTypeModel> mProductTypes;
        /// <summary>
        /// Subset of mProductTypes that passes the ghost and hourly filters and appears in the
        /// requested ProductTypes. Room counts and SQL product filters use this subset.
        /// </summary>
        private List<SdhProductTypeModel> mSelectedProductTypes;

        // Shared occupancy calculator
        private OccupancyDayCounter mOccupancyCounter;

        /// <summary>
        /// Creates the report
        /// </summary>
        /// <param name="pParams">Parameters passed</param>
        /// <returns></returns>
        public async Task<ReportModel> IncomeCompProductReport(ReportParams pParams)
        {
            // The parameters must be stored first, because getSelectedProductTypes reads them two
            // steps later.
            this.mReportParams = pParams;
            // Drops the time from the start date so the range begins at 00:00:00 of the first day.
            this.mReportParams.StartDate = pParams.StartDate.Date;
            // Moves the end date to 23:59:59 of the chosen day. For example, an end date of the
            // 31st at 10:00 becomes the 31st at 23:59:59, which keeps getDaysInPeriod's (end -
            // start).Days + 1 equal to the number of calendar days.
            this.mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);

            // The full list must be loaded before selection, because getSelectedProductTypes
            // filters this list and later counting code uses both lists.
            this.mProductTypes = await GetAllRoomProductTypes();
            this.mSelectedProductTypes = this.getSelectedProductTypes(this.mProductTypes);
            this.mIncludeConf = true;

            DateTime startDate = this.mReportParams.StartDate;
            DateTime endDate = this.mReportParams.EndDate;
            this.mStartDate = startDate;
            this.mEndDate = endDate;
            // AddMonths clamps to the last valid day. An end on the 31st of a month whose previous
            // month has 30 days therefore gives the 30th.
            this.mLastMonthEnd = endDate.AddMonths(-1);
            // When the range ends on a month's last day, the comparison end is moved to the end of
            // the previous month. Without this, an end on the last day of a 30-day month would
            // compare against the 30th of a 31-day previous month and miss its final day.
            if (HelperClass.IsLastDayOfMonth(endDate))
            {
                this.mLastMonthEnd = this.mLastMonthEnd.Date.ToEndOfMonth();
            }

            string reportName = "Income Comparison by Product";

            List<string> introduction = new List<string>();
            introduction.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products.");
            introduction.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for now, last month and last year so that figures can be compared.");

            // A fresh worksheet per run. incomeComparisonByProduct then sets its own starting row.
            this.mExcelView = new ClosedXML("Income by Product");
            this.mRow = 1;
            // All sheet content is written here, and it must be complete before the conversion
            // below reads the sheet.
            await this.incomeComparisonByProduct();
            // Converts the finished sheet together with the title, introduction and normalised
            // dates into the returned ReportModel.
            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, reportName, introduction, this.mStartDate, this.mEndDate);
        }


        /// <summary>
        /// Static, so it uses no instance state. It keeps only active types whose ProductTypeType
        /// is Room or Prod24Hours and ignores all other kinds.
        /// </summary>
        public static async Task<List<SdhProductTypeModel>> GetAllRoomProductTypes()
        {
            return (from PT in (await SdhProductType.LoadAll())
                    where PT.IsActive && (PT.ProductTypeType == ProductTypeTypes.Room || PT.ProductTypeType == ProductTypeTypes.Prod24Hours)
                    select PT).ToList();
        }

        /// <summary>
        /// Writes the money sections from row 2 down and leaves row 1 for the statistics header.
        /// Once the money totals have been read back from their cells, statistics rows are inserted
        /// below row 1, which pushes the money sections further down the sheet.
        /// </summary>
        private async Task incomeComparisonByProduct()
        {
            // Row 1 is kept empty until the end, when it receives the statistics header.
            int rowIndexStartStatistics = 1;
            int rowIndexAfterStatistics = 1 + 1;

            // Columns 2 to 4 get a currency format, one column per compared period.
            int[] currencyCols = { 2, 3, 4 };

            // These row numbers are recorded as sections are written. The total income formulas
            // and the statistics read-back depend on them.
            int totalRoomIncomeRow = 0;
            int totalIncomeRow = 0;
            int totConfIncomeRow = 0;
            int totalExpensesRow = 0;
            decimal dPeriod, dLastMonth, dLastYear;

            // Conference income is shown only when Devices.MayExecuteApp(128) allows it and at
            // least one loaded type is Prod24Hours or flagged as a conference or conference room.
            // Both conditions must hold.
            bool hasConf = await Devices.MayExecuteApp(128)
                && this.mProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Prod24Hours || PT.IsConference || PT.IsConferenceRoom);

            // Column 1 gets the text format "@" so that product names made of digits stay as text.
            this.mExcelView.setColFormat(1, "@");
            this.mExcelView.setColAlignment(1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColAlignment(2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColAlignment(3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColAlignment(4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColWidth(1, 65);
            this.mExcelView.setColWidth(2, 16);
            this.mExcelView.setColWidth(3, 25);
            this.mExcelView.setColWidth(4, 25);

            // Money sections start directly below the reserved statistics row.
            this.mRow = rowIndexAfterStatistics;
            // Called while mRow is 2, so the per-cell "0" format loop in setFormats touches only
            // row 1.
            this.setFormats(currencyCols);

            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Charges (Sales) - (Selected by effective date)");


            // Accommodation income: onlyAccom restricts rows to Room-type products, and
            // pExcludeConferences is true. With onlyAccom, rows whose three amounts are all zero
            // are still listed.
            getIncomeComparison("ProductID", "DateEffective", true, true, false, out dPeriod, out dLastMonth, out dLastYear, true, false);
            // getIncomeComparison starts its totals at 0 and only adds amounts, so this branch is
            // skipped only when the period sum is exactly -1.
            if (dPeriod != -1)
            {
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, "Total Room income");
                this.mExcelView.setCellValue(this.mRow, 2, dPeriod);
                this.mExcelView.setCellValue(this.mRow, 3, dLastMonth);
                this.mExcelView.setCellValue(this.mRow, 4, dLastYear);
                // Recorded both for the total income formula and for reading room income back in
                // the statistics section.
                totalRoomIncomeRow = this.mRow;
                this.mRow++;
            }
            else
            {
                // With no total row written, this points at the last written row.
                totalRoomIncomeRow = this.mRow;
            }

            if (hasConf)
            {
                // Conference income: onlyAccom and pExcludeConferences are both false, so the
                // query keeps only Prod24Hours product types together with the selected product
                // filter.
                getIncomeComparison("ProductID", "DateEffective", false, true, false, out dPeriod, out dLastMonth, out dLastYear, false, false);
                if (dPeriod != -1)
                {

                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Total Conference income");
                    this.mExcelView.setCellValue(this.mRow, 2, dPeriod);
                    this.mExcelView.setCellValue(this.mRow, 3, dLastMonth);
                    this.mExcelView.setCellValue(this.mRow, 4, dLastYear);
                    totConfIncomeRow = this.mRow;
                    this.mRow++;
                }
                else
                {
                    // These three steps leave mRow one higher and totConfIncomeRow equal to it.
                    // For example, mRow 10 becomes 11, totConfIncomeRow is set to 11, mRow goes to
                    // 12 and then back to 11.
                    this.mRow++;
                    totConfIncomeRow = this.mRow++;

                    this.mRow--;
                }
            }


            // Extra income: onlyExstra limits rows to AdditionalCharge product types with no
            // product list filter. Because pExcludeConferences is true, the reservation filter is
            // built against alias R.
            getIncomeComparison("ProductID", "DateEffective", false, true, false, out dPeriod, out dLastMonth, out dLastYear, true, true);
            if (dPeriod != -1)
            {

                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, "Total Extra income");
                this.mExcelView.setCellValue(this.mRow, 2, dPeriod);
                this.mExcelView.setCellValue(this.mRow, 3, dLastMonth);
                this.mExcelView.setCellValue(this.mRow, 4, dLastYear);
                totalIncomeRow = this.mRow;
                this.mRow++;
            }
            else
            {
                this.mRow++;
                totalIncomeRow = this.mRow;
            }


            // The grand total row sums the section subtotal rows in each of the three period
            // columns. The conference row takes part only when hasConf is true.
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Total income");
            if (hasConf)
            {
                this.mExcelView.setCellFormula(this.mRow, 2, totalRoomIncomeRow, 2, "+", totConfIncomeRow, 2, "+", totalIncomeRow, 2);

                this.mExcelView.setCellFormula(this.mRow, 3, totalRoomIncomeRow, 3, "+", totConfIncomeRow, 3, "+", totalIncomeRow, 3);

                this.mExcelView.setCellFormula(this.mRow, 4, totalRoomIncomeRow, 4, "+", totConfIncomeRow, 4, "+", totalIncomeRow, 4);
            }
            else
            {
                this.mExcelView.setCellFormula(this.mRow, 2, totalRoomIncomeRow, 2, "+", totalIncomeRow, 2);

                this.mExcelView.setCellFormula(this.mRow, 3, totalRoomIncomeRow, 3, "+", totalIncomeRow, 3);

                this.mExcelView.setCellFormula(this.mRow, 4, totalRoomIncomeRow, 4, "+", totalIncomeRow, 4);
            }
            // From here on, totalIncomeRow points at the grand total. The GP formulas and the
            // statistics read this grand total, not the extra income subtotal.
            totalIncomeRow = this.mRow;
            this.mRow++;
            this.mRow++;
            // Between sections, two increments leave one blank row before the next heading.
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Levies - (Selected by effective date)");

            // Levies: the ID column is not ProductID, so no product-type join is made. The product
            // filter still applies through the reservation subquery using alias SdTransactions_1.
            getIncomeComparison("LevyID", "DateEffective", out dPeriod, out dLastMonth, out dLastYear, false);
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Total levies");
            this.mExcelView.setCellValue(this.mRow, 2, dPeriod);
            this.mExcelView.setCellValue(this.mRow, 3, dLastMonth);
            this.mExcelView.setCellValue(this.mRow, 4, dLastYear);

            this.mRow++;
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Expenses");
            // Expenses are grouped by ExpenseTypeID over the same effective-date ranges.
            getIncomeComparison("ExpenseTypeID", "DateEffective", out dPeriod, out dLastMonth, out dLastYear, false);
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Total expenses");
            this.mExcelView.setCellValue(this.mRow, 2, dPeriod);
            this.mExcelView.setCellValue(this.mRow, 3, dLastMonth);
            this.mExcelView.setCellValue(this.mRow, 4, dLastYear);
            totalExpensesRow = this.mRow;

            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "GP (Total income less total expenses)");
            // Each GP cell holds a text formula that adds the grand total income cell and the
            // total expenses cell of the same column. getCellName turns the row and column into a
            // cell reference.
            this.mExcelView.setCellFormula1(this.mRow, 2, "=(" + this.mExcelView.getCellName(totalIncomeRow, 2) + "+" + this.mExcelView.getCellName(totalExpensesRow, 2) + ")");
            this.mExcelView.setCellFormula1(this.mRow, 3, "=(" + this.mExcelView.getCellName(totalIncomeRow, 3) + "+" + this.mExcelView.getCellName(totalExpensesRow, 3) + ")");
            this.mExcelView.setCellFormula1(this.mRow, 4, "=(" + this.mExcelView.getCellName(totalIncomeRow, 4) + "+" + this.mExcelView.getCellName(totalExpensesRow, 4) + ")");

            this.mRow++;
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Refunds");
            // Refunds: pIsRefunds limits rows to the refund payment types and to payment types
            // with ShowRefund set.
            getIncomeComparison("PaymentTypeID", "DateEffective", out dPeriod, out dLastMonth, out dLastYear, true);
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Total expenses");
            this.mExcelView.setCellValue(this.mRow, 2, dPeriod);
            this.mExcelView.setCellValue(this.mRow, 3, dLastMonth);
            this.mExcelView.setCellValue(this.mRow, 4, dLastYear);

            this.mRow++;
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Payments (Income) recorded - (Selected by capture date)");
            // Payments are selected by DateCreated and exclude all refund payment types.
            getIncomeComparison("PaymentTypeID", "DateCreated", out dPeriod, out dLastMonth, out dLastYear, false);
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Total payments recorded");
            this.mExcelView.setCellValue(this.mRow, 2, dPeriod);
            this.mExcelView.setCellValue(this.mRow, 3, dLastMonth);
            this.mExcelView.setCellValue(this.mRow, 4, dLastYear);

            this.mRow++;
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Payments - by bank date - (Selected by bank date)");

            // The same payment query is run again with BankDate as the date column, so amounts
            // fall into periods by bank date.
            getIncomeComparison("PaymentTypeID", "BankDate", out dPeriod, out dLastMonth, out dLastYear, false);
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Total payments as they appear in your bank account");
            this.mExcelView.setCellValue(this.mRow, 2, dPeriod);
            this.mExcelView.setCellValue(this.mRow, 3, dLastMonth);
            this.mExcelView.setCellValue(this.mRow, 4, dLastYear);

            #region Statistics

            // The total amounts are read back from the sheet as text. If a cell's text does not
            // parse as a decimal, TryParse leaves the value at 0, so the ratios below then start
            // from zero income.
            int colIdx = this.getColIdxForPeriod(PeriodEnum.Current);

            // This must run before any statistics rows are inserted, because the recorded row
            // numbers stop matching once rows are added above them.
            decimal.TryParse(this.mExcelView.getCellText(totalRoomIncomeRow, colIdx), out decimal totalRoomIncome);
            decimal.TryParse(this.mExcelView.getCellText(totalIncomeRow, colIdx), out decimal totalIncome);



            colIdx = this.getColIdxForPeriod(PeriodEnum.LastMonth);
            decimal.TryParse(this.mExcelView.getCellText(totalRoomIncomeRow, colIdx), out decimal totalRoomIncomeLM);
            decimal.TryParse(this.mExcelView.getCellText(totalIncomeRow, colIdx), out decimal totalIncomeLM);

            colIdx = this.getColIdxForPeriod(PeriodEnum.LastYear);
            decimal.TryParse(this.mExcelView.getCellText(totalRoomIncomeRow, colIdx), out decimal totalRoomIncomeLY);
            decimal.TryParse(this.mExcelView.getCellText(totalIncomeRow, colIdx), out decimal totalIncomeLY);

            // The cursor goes back to row 1, which was reserved for the statistics header.
            this.mRow = rowIndexStartStatistics;

            // The last month and last year header cells are set to text so that the date-range
            // strings are not reinterpreted.
            this.mExcelView.setCellFormatText(this.mRow, this.getColIdxForPeriod(PeriodEnum.LastMonth));
            this.mExcelView.setCellFormatText(this.mRow, this.getColIdxForPeriod(PeriodEnum.LastYear));

            string monthRange = "";
            string yearRange = "";

            // This is a single-day range, because the end of the start day equals the normalised
            // end. In that case each comparison header shows just one shifted date.
            if (this.mStartDate.ToEndOfDay().Equals(this.mEndDate))
            {

                // The shifted start dates are formatted dd/MM/yyyy, the same way as the range
                // headers in the else branch.
                monthRange = this.mStartDate.AddMonths(-1).ToString("dd/MM/yyyy");
                yearRange = this.mStartDate.AddYears(-1).ToString("dd/MM/yyyy");

            }
            else
            {
                // The last month header ends at mLastMonthEnd, and the last year header ends at
                // mEndDate minus one year. These match the @LastMonthEnd and @LastYearEnd query
                // parameters.
                monthRange = this.mStartDate.AddMonths(-1).ToString("dd/MM/yyyy") + " to " + this.mLastMonthEnd.ToString("dd/MM/yyyy");
                yearRange = this.mStartDate.AddYears(-1).ToString("dd/MM/yyyy") + " to " + this.mEndDate.AddYears(-1).ToString("dd/MM/yyyy");

            }
            // Row 1 is added to the sheet's column header range and filled with the column titles
            // for the statistics block.
            this.mExcelView.addRowToColumnHeadersRange(this.mRow);
            this.mExcelView.setRowFontBold(this.mRow);

            this.mExcelView.setCellValue(this.mRow, 1, "Statistics");
            this.mExcelView.setCellValue(this.mRow, this.getColIdxForPeriod(PeriodEnum.Current), "Period");
            this.mExcelView.setCellValue(this.mRow, this.getColIdxForPeriod(PeriodEnum.LastMonth), monthRange);
            this.mExcelView.setCellValue(this.mRow, this.getColIdxForPeriod(PeriodEnum.LastYear), yearRange);

            // Because this is the Current period, getNextRow inserts a new row under the header
            // and moves to it. This is what makes room above the money sections.
            this.mRow = this.getNextRow(PeriodEnum.Current);
            // All three periods rewind to this row, so the last month and last year columns fill
            // the same rows that the current period inserted.
            int startPeriodDataRow = this.mRow;

            // Current must run first, because only Current inserts rows. The later periods only
            // move through rows that already exist.
            await this.printStatistics(PeriodEnum.Current, totalRoomIncome, totalIncome, startPeriodDataRow);
            await this.printStatistics(PeriodEnum.LastMonth, totalRoomIncomeLM, totalIncomeLM, startPeriodDataRow);
            await this.printStatistics(PeriodEnum.LastYear, totalRoomIncomeLY, totalIncomeLY, startPeriodDataRow);
            #endregion
        }

        /// <summary>
        /// Each listed column gets the currency format. Rows above the current cursor are then
        /// overridden with the "0" format.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            foreach (int ColIdx in pCols)
            {
                // The column-wide currency format applies to every money row written later in
                // these columns.
                this.mExcelView.setColFormat(ColIdx, this.mExcelView.getCurrencyFormat());
            }

            // Covers rows 1 to mRow - 1. In this file the method is called with mRow at 2, so only
            // row 1 is affected.
            for (int r = 1; r < this.mRow; r++)
            {
                foreach (int ColIdx in pCols)
                {
                    this.mExcelView.setCellFormat(r, ColIdx, "0");
                }
            }
        }

        /// <summary>
        /// Any denominator that is zero or negative is replaced by 1, so the result is the
        /// numerator itself. For example, 900 with -3 gives 900, while 900 with 4 gives 225.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            // If denominator is 0, then return the numerator
            return pNumerator / (pDenominator <= 0 ? 1 : pDenominator);
        }

        /// <summary>
        /// Gets all the products to report
        /// </summary>
        /// <param name="pAllProductTypes">All the products</param>
        /// <returns></returns>
        private List<SdhProductTypeModel> getSelectedProductTypes(List<SdhProductTypeModel> pAllProductTypes)
        {
            List<SdhProductTypeModel> Result = new List<SdhProductTypeModel>();

            // With no requested types, or no loaded types, the list is empty. The room counts then
            // become zero, and the SQL product filter becomes "ProductID IS NULL".
            if (this.mReportParams.ProductTypes == null || pAllProductTypes == null)
            {
                return new List<SdhProductTypeModel>();
            }

            for (int i = 0; i < pAllProductTypes.Count(); i++)
            {
                // Ghost room types are dropped unless the report includes them. This is why the
                // ghost counts become zero when the option is off.
                if (!this.mReportParams.InclGhostRooms && pAllProductTypes[i].IsGhostRoom)
                {
                    continue;
                }
                // When hourly rooms are excluded, this skips types that are neither 24-hour nor
                // conference types.
                if (!this.mReportParams.InclHourlyRooms && !pAllProductTypes[i].Is24Hours && !pAllProductTypes[i].IsConference && !pAllProductTypes[i].IsConferenceRoom)
                {
                    continue;
                }
                // Every match adds the type once more, so a TypeID that appears twice in
                // ProductTypes is added twice and later counted twice.
                for (int j = 0; j < this.mReportParams.ProductTypes.Count(); j++)
                {
                    if (pAllProductTypes[i].ProductTypeID == this.mReportParams.ProductTypes[j].TypeID)
                    {
                        Result.Add(pAllProductTypes[i]);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Moves the cursor one row down and returns it. For Current it first inserts a blank row
        /// below the cursor, so an existing row 2 becomes row 3 and the statistics occupy the new
        /// row 2.
        /// </summary>
        private int getNextRow(PeriodEnum pPeriodEnum = PeriodEnum.Current)
        {
            // Only Current inserts rows. The other periods rely on Current having already created
            // the same number of rows, which holds because all three periods check the same report
            // flags.
            if (pPeriodEnum == PeriodEnum.Current)
            {
                this.mExcelView.InsertRowsBelow(this.mRow, 1);

            }
            // The font is set to regular, presumably because the row may inherit bold from the row
            // above.
            this.mRow++;
            this.mExcelView.setRowFontRegular(this.mRow);
            return this.mRow;
        }

        /// <summary>
        /// Maps each period to its sheet column. The final return of 2 covers only values outside
        /// the three defined members.
        /// </summary>
        private int getColIdxForPeriod(PeriodEnum pPeriodEnum)
        {
            switch (pPeriodEnum)
            {
                case PeriodEnum.Current: return 2;
                case PeriodEnum.LastMonth: return 3;
                case PeriodEnum.LastYear: return 4;
            }
            return 2;
        }

        /// <summary>
        /// Counts calendar days inclusively. For example, the 1st at 00:00 to the 31st at 23:59:59
        /// gives .Days of 30, plus 1, which is 31. A result of zero or less is raised to 1.
        /// </summary>
        private int getDaysInPeriod(PeriodEnum pPeriodEnum)
        {
            // The current-period value is computed first and then replaced for the two comparison
            // periods.
            int daysInPeriod = (this.mEndDate - this.mStartDate).Days + 1;
            if (daysInPeriod <= 0)
            {
                daysInPeriod = 1;
            }

            switch (pPeriodEnum)
            {
                case PeriodEnum.LastMonth:
                    // Runs from start minus one month to mLastMonthEnd. For a range of the 1st to
                    // the 31st whose previous month has 30 days, the end becomes the 30th, giving
                    // 29 + 1 = 30 days.
                    daysInPeriod = (this.mLastMonthEnd - this.mStartDate.AddMonths(-1)).Days + 1;
                    if (daysInPeriod <= 0)
                    {
                        daysInPeriod = 1;
                    }
                    break;
                case PeriodEnum.LastYear:
                    // Shifting both ends back one year usually keeps the same length. It can
                    // differ by a day when the shifted range crosses a leap day.
                    daysInPeriod = (this.mEndDate.AddYears(-1) - this.mStartDate.AddYears(-1)).Days + 1;
                    if (daysInPeriod <= 0)
                    {
                        daysInPeriod = 1;
                    }
                    break;
            }

            return daysInPeriod;
        }

        /// <summary>
        /// Start of the range for the given period, plus an offset in days. The callers here always
        /// pass 0.
        /// </summary>
        private DateTime getPeriodDateVal(PeriodEnum pPeriodEnum, int pDaysToAdd)
        {
            switch (pPeriodEnum)
            {
                case PeriodEnum.Current: return this.mStartDate.AddDays(pDaysToAdd);
                case PeriodEnum.LastMonth: return this.mStartDate.AddMonths(-1).AddDays(pDaysToAdd);
                case PeriodEnum.LastYear: return this.mStartDate.AddYears(-1).AddDays(pDaysToAdd);
            }
            return this.mStartDate.AddDays(pDaysToAdd);
        }

        /// <summary>
        /// Calculate all the stats for this specific period for each row
        /// </summary>
        /// <param name="pPeriodEnum">The date range </param>
        /// <param name="pTotalRoomIncome">Rooms income</param>
        /// <param name="pTotalIncome">All income</param>
        /// <param name="pStartRow">The row to start adding values at</param>
        /// <returns></returns>
        private async Task printStatistics(PeriodEnum pPeriodEnum, decimal pTotalRoomIncome, decimal pTotalIncome, int pStartRow)
        {
            // Each period writes from the same first data row so that its column lines up with the
            // current period's rows.
            this.mRow = pStartRow;
            int colIdx = this.getColIdxForPeriod(pPeriodEnum);

            // All counts are gathered before anything is written. The fixed room counts are
            // per-day counts multiplied by the number of days in the period.
            this.getTotalRooms(pPeriodEnum, out int totalRooms, out int totalBeds);
            this.getTotalGhostRooms(pPeriodEnum, out int totalGhostRooms, out int totalGhostRoomsBeds);
            this.getTotalHourlyRooms(pPeriodEnum, out int totalHourlyRooms, out int totalHourlyBeds);
            RoomBedCounts blockedRoomResult = await this.getTotalBlockedRooms(pPeriodEnum);
            int totalBlockedRooms = blockedRoomResult.Rooms;
            SoldRoomsResult soldRoomsResult = await this.getTotalSoldRooms(pPeriodEnum);
            int totalSoldRooms = soldRoomsResult.SoldRooms;
            int totalSoldRoomsBeds = soldRoomsResult.SoldBeds;
            int totalSoldRoomsUnSoldBeds = soldRoomsResult.UnsoldBeds;
            RoomBedCounts soldComplimentaryResult = await this.getTotalSoldComplimentaryRooms(pPeriodEnum);
            int totalSoldComplimentaryRooms = soldComplimentaryResult.Rooms;
            int totalSoldComplimentaryRoomsBeds = soldComplimentaryResult.Beds;
            RoomBedCounts soldGhostResult = await this.getTotalSoldGhostRooms(pPeriodEnum);
            int totalSoldGhostRooms = soldGhostResult.Rooms;
            int totalSoldGhostRoomsBeds = soldGhostResult.Beds;
            RoomBedCounts soldHourlyResult = await this.getTotalSoldHourlyRooms(pPeriodEnum);
            int totalSoldHourlyRooms = soldHourlyResult.Rooms;
            int totalSoldHourlyRoomsBeds = soldHourlyResult.Beds;

            this.mExcelView.setCellValue(this.mRow, 1, "No. of Days");
            // The first statistics row overwrites the cursor row directly. Every later row is
            // reached through getNextRow.
            this.mExcelView.setCellValue(this.mRow, colIdx, this.getDaysInPeriod(pPeriodEnum));

            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setCellValue(this.mRow, 1, "Total Rooms");
            this.mExcelView.setCellValue(this.mRow, colIdx, totalRooms);

            this.mRow = this.getNextRow(pPeriodEnum);
            // Optional rows move the cursor only when their flag is set. This keeps all three
            // columns aligned, because every period checks the same flags.
            if (this.mReportParams.InclGhostRooms)
            {
                this.mExcelView.setCellValue(this.mRow, 1, "No. of Ghost/House Rooms");
                this.mExcelView.setCellValue(this.mRow, colIdx, totalGhostRooms);
                this.mRow = this.getNextRow(pPeriodEnum);
            }

            this.mExcelView.setCellValue(this.mRow, 1, "No. of Out of Service Rooms");
            this.mExcelView.setCellValue(this.mRow, colIdx, totalBlockedRooms);

            this.mRow = this.getNextRow(pPeriodEnum);
            // getTotalRooms includes ghost types, so they are taken out here. For example, 200
            // room-nights minus 20 ghost minus 5 blocked leaves 175. When ghost rooms are
            // excluded, the ghost count is already 0.
            int totalRoomsAccom = totalRooms - totalGhostRooms - totalBlockedRooms;
            //amount that can actually be sold if not reserved

            this.mExcelView.setCellValue(this.mRow, 1, "No. of Accom Rooms Available to Sell");
            this.mExcelView.setCellValue(this.mRow, colIdx, totalRoomsAccom);

            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setCellValue(this.mRow, 1, "No. of Accom Rooms Sold");
            this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldRooms);

            // The cursor moves after the sold rooms row; the ghost and complimentary rows that
            // follow are optional.
            this.mRow = this.getNextRow(pPeriodEnum);
            if (this.mReportParams.InclGhostRooms)
            {
                this.mExcelView.setCellValue(this.mRow, 1, "No. of Ghost/House Rooms Sold");
                this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldGhostRooms);
                this.mRow = this.getNextRow(pPeriodEnum);
            }

            if (this.mReportParams.InclComplimentaryTypes)
            {
                this.mExcelView.setCellValue(this.mRow, 1, "No. of Complimentary Rooms Sold");
                this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldComplimentaryRooms);
                this.mRow = this.getNextRow(pPeriodEnum);
            }

            // This extra step leaves one blank row between the room block and the bed block.
            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setCellValue(this.mRow, 1, "Total Beds");
            this.mExcelView.setCellValue(this.mRow, colIdx, totalBeds);

            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setCellValue(this.mRow, 1, "No. of Guests");
            this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldRoomsBeds);

            this.mRow = this.getNextRow(pPeriodEnum);
            if (this.mReportParams.InclComplimentaryTypes)
            {
                this.mExcelView.setCellValue(this.mRow, 1, "No. of Complimentary Guests");
                this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldComplimentaryRoomsBeds);
                this.mRow = this.getNextRow(pPeriodEnum);
            }

            if (this.mReportParams.InclGhostRooms)
            {
                this.mExcelView.setCellValue(this.mRow, 1, "No. of Ghost/House Guests");
                this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldGhostRoomsBeds);

                this.mRow = this.getNextRow(pPeriodEnum);
            }

            this.mExcelView.setCellValue(this.mRow, 1, "No. of Available Beds in Existing Reservations");
            this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldRoomsUnSoldBeds);

            this.mRow = this.getNextRow(pPeriodEnum);
            // Subtracts the guest beds that were sold, plus complimentary and ghost guest beds
            // when those are included, from the total bed capacity.
            int totalBedsAccom = totalBeds - totalSoldRoomsBeds;
            if (this.mReportParams.InclComplimentaryTypes)
            {
                totalBedsAccom -= totalSoldComplimentaryRoomsBeds;
            }
            if (this.mReportParams.InclGhostRooms)
            {
                totalBedsAccom -= totalSoldGhostRoomsBeds;
            }
            this.mExcelView.setCellValue(this.mRow, 1, "No. of Available Beds");
            this.mExcelView.setCellValue(this.mRow, colIdx, totalBedsAccom);

            this.mRow = this.getNextRow(pPeriodEnum);
            // Two steps leave a blank row before the currency ratios.
            this.mRow = this.getNextRow(pPeriodEnum);
            int totalRef = 1;
            // Ratio rows get a currency format row by row, because this block sits above the money
            // columns.
            this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, 1, "Average Room Rate");
            // Average room rate is room income divided by sold plus complimentary rooms. For
            // example, 30000 over 120 rooms gives 250. Complimentary rooms are counted whether or
            // not their row is shown.
            totalRef = totalSoldRooms + totalSoldComplimentaryRooms;
            this.mExcelView.setCellValue(this.mRow, colIdx, this.getSafeDivisionResult(pTotalRoomIncome, totalRef));


            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, 1, "RevPAR (Income per available room) – Rooms Only");
            // RevPAR divides room income by rooms available to sell. For example, 30000 over 175
            // gives about 171.43.
            totalRef = totalRoomsAccom;
            this.mExcelView.setCellValue(this.mRow, colIdx, this.getSafeDivisionResult(pTotalRoomIncome, totalRef));


            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, 1, "RevPAR (Revenue per available room) – All Income");
            totalRef = totalRoomsAccom;
            // The same divisor as above, but over the grand total income, which includes
            // conference and extra income.
            this.mExcelView.setCellValue(this.mRow, colIdx, this.getSafeDivisionResult(pTotalIncome, totalRef));


            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
            totalRef = totalSoldRooms + totalSoldComplimentaryRooms;
            this.mExcelView.setCellValue(this.mRow, colIdx, this.getSafeDivisionResult(pTotalRoomIncome, totalRef));


            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
            totalRef = totalSoldRooms + totalSoldComplimentaryRooms;
            this.mExcelView.setCellValue(this.mRow, colIdx, this.getSafeDivisionResult(pTotalIncome, totalRef));

            this.mRow = this.getNextRow(pPeriodEnum);
            // Guest divisor: sold guest beds, plus complimentary and ghost guest beds when those
            // options are on.
            totalRef = totalSoldRoomsBeds;
            if (this.mReportParams.InclComplimentaryTypes)
            {
                totalRef += totalSoldComplimentaryRoomsBeds;
            }
            if (this.mReportParams.InclGhostRooms)
            {
                totalRef += totalSoldGhostRoomsBeds;
            }
            this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, 1, "Income Per Guest – Rooms Only");
            this.mExcelView.setCellValue(this.mRow, colIdx, this.getSafeDivisionResult(pTotalRoomIncome, totalRef));

            this.mRow = this.getNextRow(pPeriodEnum);
            totalRef = totalSoldRoomsBeds;
            if (this.mReportParams.InclComplimentaryTypes)
            {
                totalRef += totalSoldComplimentaryRoomsBeds;
            }
            if (this.mReportParams.InclGhostRooms)
            {
                totalRef += totalSoldGhostRoomsBeds;
            }
            this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, 1, "Income Per Guest – All Income");
            this.mExcelView.setCellValue(this.mRow, colIdx, this.getSafeDivisionResult(pTotalIncome, totalRef));

            this.mRow = this.getNextRow(pPeriodEnum);
            // The occupancy values are strings ending in "%", so the row is set to text format.
            this.mExcelView.setRowFormatText(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Room Occupancy %");
            // Occupancy is (sold + complimentary) divided by available rooms, times 100, rounded
            // to 2 places. For example, 150 over 175 gives "85.71%". With no available rooms the
            // divisor becomes 1, so 150 would show "15000%".
            totalRef = totalSoldRooms + totalSoldComplimentaryRooms;
            int findRef = totalRoomsAccom;

            this.mExcelView.setCellValue(
                this.mRow,
                colIdx,
                string.Format("{0}%", Math.Round((this.getSafeDivisionResult(totalRef, findRef) * 100), 2))
            );

            this.mRow = this.getNextRow(pPeriodEnum);
            this.mExcelView.setRowFormatText(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Bed Occupancy %");

            // Bed occupancy uses only sold guest beds over total beds. For example, 300 over 400
            // shows "75%".
            this.mExcelView.setCellValue(
                this.mRow,
                colIdx,
                string.Format("{0}%", Math.Round((this.getSafeDivisionResult(totalSoldRoomsBeds, totalBeds) * 100), 2))
            );

            // Two steps leave a blank row before the hourly block.
            this.mRow = this.getNextRow(pPeriodEnum);
            this.mRow = this.getNextRow(pPeriodEnum);
            // The hourly rows are written only when hourly rooms are included and at least one
            // loaded type is not 24-hour. Both checks use the same data for every period, so the
            // rows stay aligned.
            if (this.mReportParams.InclHourlyRooms)
            {
                if (this.mProductTypes.Any(PT => !PT.Is24Hours))
                {
                    this.mExcelView.setCellValue(this.mRow, 1, "No. of Hourly Rooms");
                    this.mExcelView.setCellValue(this.mRow, colIdx, totalHourlyRooms);

                    this.mRow = this.getNextRow(pPeriodEnum);
                    this.mExcelView.setCellValue(this.mRow, 1, "No. of Hourly Reservations");
                    this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldHourlyRooms);

                    this.mRow = this.getNextRow(pPeriodEnum);
                    this.mExcelView.setCellValue(this.mRow, 1, "No. of Hourly Guests");
                    this.mExcelView.setCellValue(this.mRow, colIdx, totalSoldHourlyRoomsBeds);

                    this.mRow = this.getNextRow(pPeriodEnum);
                }
            }
        }




        /// <summary>
        /// Capacity count: for each selected active 24-hour Room type that is not a conference
        /// type, every active product of that type adds one room and MaxPax beds. For example, 10
        /// products with MaxPax 2 plus 5 with MaxPax 4 gives 15 rooms and 40 beds, or 105 and 280
        /// over 7 days.
        /// </summary>
        private void getTotalRooms(PeriodEnum pPeriodEnum, out int outTotalRooms, out int outTotalBeds)
        {
            int daysInPeriod = this.getDaysInPeriod(pPeriodEnum);

            outTotalRooms = 0;
            outTotalBeds = 0;

            List<SdhProductTypeModel> mProductTypes = this.mSelectedProductTypes.ToList();
            if (mProductTypes == null || GarletorCache.Products == null)
            {
                return;
            }
            foreach (SdhProductTypeModel PT in mProductTypes)
            {
                // Ghost types are not excluded here. printStatistics subtracts them separately.
                if (!PT.IsActive || !PT.Is24Hours || PT.IsConferenceRoom || PT.IsConference || PT.ProductTypeType != ProductTypeTypes.Room)
                {
                    continue;
                }
                // If GarletorCache.Products is null, the method has already returned zeros.
                foreach (SdhProductModel P in GarletorCache.Products)
                {
                    if (P.IsActive && PT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalRooms += 1;
                        outTotalBeds += PT.MaxPax;
                    }
                }
            }

            // Converts the per-day capacity into room-nights and bed-nights for the period.
            outTotalRooms *= daysInPeriod;
            outTotalBeds *= daysInPeriod;
        }

        /// <summary>
        /// Same counting as getTotalRooms, limited to ghost types. Because the selection drops
        /// ghost types when the report excludes them, this returns 0 in that case.
        /// </summary>
        private void getTotalGhostRooms(PeriodEnum pPeriodEnum, out int outTotalRooms, out int outTotalBeds)
        {
            int daysInPeriod = this.getDaysInPeriod(pPeriodEnum);

            outTotalRooms = 0;
            outTotalBeds = 0;

            List<SdhProductTypeModel> mProductTypes = this.mSelectedProductTypes.ToList();
            if (mProductTypes == null || GarletorCache.Products == null)
            {
                return;
            }
            foreach (SdhProductTypeModel PT in mProductTypes)
            {
                if (!PT.IsActive || PT.IsConferenceRoom || PT.IsConference || !PT.IsGhostRoom || !PT.Is24Hours || PT.ProductTypeType != ProductTypeTypes.Room)
                {
                    continue;
                }
                foreach (SdhProductModel P in GarletorCache.Products)
                {
                    if (P.IsActive && PT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalRooms += 1;
                        outTotalBeds += PT.MaxPax;
                    }
                }
            }

            outTotalRooms *= daysInPeriod;
            outTotalBeds *= daysInPeriod;
        }

        /// <summary>
        /// Same counting for Room types that are not 24-hour, giving hourly capacity per day times
        /// the number of days.
        /// </summary>
        private void getTotalHourlyRooms(PeriodEnum pPeriodEnum, out int outTotalHourlyRooms, out int outTotalHourlyBeds)
        {
            int daysInPeriod = this.getDaysInPeriod(pPeriodEnum);

            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;

            List<SdhProductTypeModel> mProductTypes = this.mSelectedProductTypes.ToList();
            if (mProductTypes == null || GarletorCache.Products == null)
            {
                return;
            }
            foreach (SdhProductTypeModel PT in mProductTypes)
            {
                if (!PT.IsActive || PT.IsConferenceRoom || PT.IsConference || PT.Is24Hours || PT.ProductTypeType != ProductTypeTypes.Room)
                {
                    continue;
                }
                foreach (SdhProductModel P in GarletorCache.Products)
                {
                    if (P.IsActive && PT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalHourlyRooms += 1;
                        outTotalHourlyBeds += PT.MaxPax;
                    }
                }
            }

            outTotalHourlyRooms *= daysInPeriod;
            outTotalHourlyBeds *= daysInPeriod;
        }

        /// <summary>
        /// Created on first use from both product type lists. It must not be reached before
        /// IncomeCompProductReport has filled those lists. Once created, it is kept for the rest of
        /// the instance's life.
        /// </summary>
        private OccupancyDayCounter getOccupancyCounter()
        {
            if (this.mOccupancyCounter == null)
            {
                this.mOccupancyCounter = new OccupancyDayCounter(this.mProductTypes, this.mSelectedProductTypes);
            }
            return this.mOccupancyCounter;
        }

        /// <summary>
        /// Each occupancy wrapper passes the shifted period start and its day count, then copies
        /// the counts into a local struct.
        /// </summary>
        private async Task<RoomBedCounts> getTotalBlockedRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts result = await this.getOccupancyCounter()
                .CountBlockedRoomsAsync(this.getPeriodDateVal(pPeriodEnum, 0), this.getDaysInPeriod(pPeriodEnum));

            return new RoomBedCounts { Rooms = result.Rooms, Beds = result.Beds };
        }

        /// <summary>
        /// Sold rooms also carry UnsoldBeds, the free beds inside existing reservations.
        /// </summary>
        private async Task<SoldRoomsResult> getTotalSoldRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts result = await this.getOccupancyCounter()
                .CountSoldRoomsAsync(this.getPeriodDateVal(pPeriodEnum, 0), this.getDaysInPeriod(pPeriodEnum));

            return new SoldRoomsResult
            {
                SoldRooms = result.Rooms,
                SoldBeds = result.Beds,
                UnsoldBeds = result.UnsoldBeds
            };
        }

        /// <summary>
        /// Complimentary, ghost and hourly sold counts follow the same call pattern through the
        /// shared counter.
        /// </summary>
        private async Task<RoomBedCounts> getTotalSoldComplimentaryRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts result = await this.getOccupancyCounter()
                .CountSoldComplimentaryRoomsAsync(this.getPeriodDateVal(pPeriodEnum, 0), this.getDaysInPeriod(pPeriodEnum));

            return new RoomBedCounts { Rooms = result.Rooms, Beds = result.Beds };
        }

        private async Task<RoomBedCounts> getTotalSoldGhostRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts result = await this.getOccupancyCounter()
                .CountSoldGhostRoomsAsync(this.getPeriodDateVal(pPeriodEnum, 0), this.getDaysInPeriod(pPeriodEnum));

            return new RoomBedCounts { Rooms = result.Rooms, Beds = result.Beds };
        }

        private async Task<RoomBedCounts> getTotalSoldHourlyRooms(PeriodEnum pPeriodEnum)
        {
            OccupancyDayCounter.OccupancyCounts result = await this.getOccupancyCounter()
                .CountSoldHourlyRoomsAsync(this.getPeriodDateVal(pPeriodEnum, 0), this.getDaysInPeriod(pPeriodEnum));

            return new RoomBedCounts { Rooms = result.Rooms, Beds = result.Beds };
        }


        /// <summary>
        /// Takes a look at the income produced by products and transactions, and levies added to a reservations
        /// </summary>
        /// <param name="IDFieldName">The name of the col to count the grouped totals by</param>
        /// <param name="DateFieldName">The date to count from (eg the Capture date or effective date)</param>
        /// <param name="totalPeriod">The totals for the period selected</param>
        /// <param name="totalLastMonth">The totals for last month based on the period date range - date passed</param>
        /// <param name="totalLastYear">The totals for last year based on the period date range - date passed</param>
        /// <param name="pIsRefunds">Is it for refunds?</param>
        private void getIncomeComparison(string IDFieldName,
                                        string DateFieldName,
                                        out decimal totalPeriod,
                                        out decimal totalLastMonth,
                                        out decimal totalLastYear,

                                        bool pIsRefunds)
        {
            // Short form for levies, expenses, refunds and payments. It calls the full overload
            // with onlyAccom false, by-product grouping, conferences included and no extra-only
            // filter.
            getIncomeComparison(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPeriod, out totalLastMonth, out totalLastYear, false, false);
        }

        /// <summary>
        /// Builds one SQL query whose outer part lists the distinct ID values and whose three
        /// correlated subqueries sum amounts for the current, last month and last year ranges. Each
        /// returned group is written as a sheet row at mRow + 1, and the written amounts are added
        /// to the three out totals.
        /// </summary>
        private void getIncomeComparison(string IDFieldName,
                                         string DateFieldName,
                                         bool onlyAccom,
                                         bool pIsByProduct,
                                        bool pIsRefunds,
                                        out decimal totalPeriod,
                                        out decimal totalLastMonth,
                                        out decimal totalLastYear
                                        , bool pExcludeConferences = false
                                        , bool onlyExstra = false)

        {
            // result holds the group ID read from each row and is reused for every row.
            int result = -1;
            decimal d1 = 0, d2 = 0, d3 = 0;
            string sumQuery = "";
            string query = "";

            // The totals start at zero. If no rows are returned, or all are hidden, the callers
            // receive zeros.
            totalPeriod = totalLastMonth = totalLastYear = 0;
            try
            {
                // When amounts are shown excluding VAT, Tax1 is subtracted from each transaction
                // amount.
                if (this.mReportParams.ShowAmountsVatIncl)
                {
                    sumQuery = "SELECT SUM(sumTrans.Amount)";
                }
                else
                {
                    sumQuery = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
                }

                // Group by product type, used only when pIsByProduct is false. Every call in this
                // file passes true, so rows are grouped by ProductID.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    sumQuery += " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND (SELECT ProdSum.ProductTypeID FROM GarletorProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = GarletorProducts.ProductTypeID";
                }
                else
                {
                    // Correlates each sum with the outer row by the same ID column and ignores
                    // transactions that have a Cancel_TransactionID.
                    sumQuery += " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }






                // The first selected column must match the GROUP BY column chosen below.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    query = "SELECT GarletorProducts.ProductTypeID,";
                }
                else
                {
                    query = "SELECT SdTransactions_1." + IDFieldName + ",";
                }



                // Three subselects with identical filters that differ only in their date
                // parameters, so each returned row carries the amounts for all three periods.
                query += "(" + sumQuery + " AND sumTrans." + DateFieldName + " >= @PeriodStart AND sumTrans." + DateFieldName + " <= @PeriodEnd),"
                      + "(" + sumQuery + " AND sumTrans." + DateFieldName + " >= @LastMonthStart AND sumTrans." + DateFieldName + " <= @LastMonthEnd),"
                      + "(" + sumQuery + " AND sumTrans." + DateFieldName + " >= @LastYearStart AND sumTrans." + DateFieldName + " <= @LastYearEnd) "

                      + "FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                // Product queries join products and product types so that the type filters below
                // can test ProductTypeType.
                if (IDFieldName.ToLower() == "productid")
                {
                    query += " INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID";
                }

                // The outer query has no date condition, so an ID with transactions only outside
                // the three ranges still returns, with empty sums. mayNotShow later hides such
                // rows.
                query += " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";

                // Alias choice: the accommodation call, the conference call and every call through
                // the short overload use SdTransactions_1. Only the extra-income call uses R, the
                // reservation alias in the subquery.
                string addOns = getSelectedParametersString(onlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
                if (!string.IsNullOrEmpty(addOns.Trim()))
                {
                    // Removes the leading " AND" (four characters), leaving for example "
                    // (SdTransactions_1.ProductID = 5)". It can be used after OR here and after "
                    // AND" below.
                    addOns = addOns.Substring(4, addOns.Length - 4);
                    // Transactions without a reservation are kept. Transactions with one are kept
                    // when the reservation subquery matches on the conference flag, its own ID, a
                    // payment or expense type, or the product filter.
                    query += " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)
                        + " OR  (R.ReservationID = SdTransactions_1.ReservationID OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL)" +
                                    " OR " + addOns + ")))";//<-- had to put this extra guff in here incase we have a reservationid that does not exist in the list of SdTransactions this will thn show values for this
                }
                if (IDFieldName.ToLower() == "productid")
                {
                    // Accommodation keeps only Room product types and repeats the product filter
                    // on the outer row.
                    if (onlyAccom)
                    {
                        query += " AND (GarletorProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Room).ToString() + ")";
                        if (!string.IsNullOrEmpty(addOns.Trim()))
                        {
                            query += " AND" + addOns;
                        }
                    }
                    else if (onlyExstra)
                    {
                        // Extra income keeps only AdditionalCharge types and adds no product list
                        // filter.
                        query += " AND (GarletorProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.AdditionalCharge).ToString() + ")";
                    }
                    else if (!pExcludeConferences)
                    {
                        // Conference income is Prod24Hours types restricted to the selected
                        // products. Product calls that exclude conferences and set neither flag
                        // get no type filter here.
                        query += " AND (GarletorProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Prod24Hours).ToString() + ")";
                        if (!string.IsNullOrEmpty(addOns.Trim()))
                        {
                            query += " AND" + addOns;
                        }
                    }
                }

                if (IDFieldName.ToLower() == "paymenttypeid")
                {
                    // Refunds are matched by four refund payment type values or by any payment
                    // type flagged ShowRefund.
                    if (pIsRefunds)
                    {
                        query += " AND ((SdTransactions_1.PaymentTypeID = " + ((int)ePaymentType.CashRefund).ToString() + ")"
                              + " OR (SdTransactions_1.PaymentTypeID = " + ((int)ePaymentType.CardRefund).ToString() + ")"
                              + " OR (SdTransactions_1.PaymentTypeID = " + ((int)ePaymentType.EFTRefund).ToString() + ")"
                              + " OR (SdTransactions_1.PaymentTypeID = " + ((int)ePaymentType.FundsTransferRefund).ToString() + ")"
                              + " OR (SdTransactions_1.PaymentTypeID IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        // The exact opposite of the refund filter, so ordinary payments never
                        // include refund types.
                        query += " AND ((SdTransactions_1.PaymentTypeID <> " + ((int)ePaymentType.CashRefund).ToString() + ")"
                              + " AND (SdTransactions_1.PaymentTypeID <> " + ((int)ePaymentType.CardRefund).ToString() + ")"
                              + " AND (SdTransactions_1.PaymentTypeID <> " + ((int)ePaymentType.EFTRefund).ToString() + ")"
                              + " AND (SdTransactions_1.PaymentTypeID <> " + ((int)ePaymentType.FundsTransferRefund).ToString() + ")"
                              + " AND (SdTransactions_1.PaymentTypeID NOT IN"
                              + " (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                }

                // Grouping and ordering use the same column as the first select column.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    query += " GROUP BY GarletorProducts.ProductTypeID ORDER BY GarletorProducts.ProductTypeID";
                }
                else
                {
                    query += " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                }

                DBParam DBP;
                List<DBParam> parameters = new List<DBParam>();
                DataTable setTable;

                // All six date bounds are passed as DateTime parameters and match the ranges used
                // for the sheet headers.
                DBP = new DBParam();
                DBP.Name = "@PeriodStart";
                DBP.DBType = DbType.DateTime;
                DBP.Value = this.mStartDate;
                parameters.Add(DBP);

                DBP = new DBParam();
                DBP.Name = "@PeriodEnd";
                DBP.DBType = DbType.DateTime;
                DBP.Value = this.mEndDate;
                parameters.Add(DBP);


                // Last month runs from start minus one month to mLastMonthEnd, not to end minus
                // one month.
                DBP = new DBParam();
                DBP.Name = "@LastMonthStart";
                DBP.DBType = DbType.DateTime;
                DBP.Value = this.mStartDate.AddMonths(-1);
                parameters.Add(DBP);

                DBP = new DBParam();
                DBP.Name = "@LastMonthEnd";
                DBP.DBType = DbType.DateTime;
                DBP.Value = this.mLastMonthEnd;
                parameters.Add(DBP);


                // Last year shifts both the start and the end back one year.
                DBP = new DBParam();
                DBP.Name = "@LastYearStart";
                DBP.DBType = DbType.DateTime;
                DBP.Value = this.mStartDate.AddYears(-1);
                parameters.Add(DBP);

                DBP = new DBParam();
                DBP.Name = "@LastYearEnd";
                DBP.DBType = DbType.DateTime;
                DBP.Value = this.mEndDate.AddYears(-1);
                parameters.Add(DBP);
                // Blocks on the asynchronous data call with .Result, because this method is
                // synchronous.
                setTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, parameters).Result);
                // Rows arrive ordered by ID, so the sheet lists groups in ID order.
                foreach (DataRow r in setTable.Rows)
                {
                    // The ID is compared case-sensitively here, unlike the ToLower checks used
                    // while building the query. Product rows are labelled with the product name
                    // and description.
                    if (IDFieldName == "ProductID")
                    {

                        result = BelraBex.DBUtils.SQLObjectGetId(r[0]);
                        d1 = BelraBex.DBUtils.SQLObjectGetDecimal(r[1]);
                        d2 = BelraBex.DBUtils.SQLObjectGetDecimal(r[2]);
                        d3 = BelraBex.DBUtils.SQLObjectGetDecimal(r[3]);

                        // Accommodation rows are written even when all three amounts round to
                        // zero. Other product rows are hidden in that case.
                        if (!this.mayNotShow(d1, d2, d3) || onlyAccom)
                        {
                            this.mRow += 1;
                            this.mExcelView.setCellValue(this.mRow, 1, BelraBex.SdhProduct.GetProductName(result) + " - " + BelraBex.SdhProduct.GetProductDescription(result));
                            this.mExcelView.setCellValue(this.mRow, 2, d1);
                            this.mExcelView.setCellValue(this.mRow, 3, d2);
                            this.mExcelView.setCellValue(this.mRow, 4, d3);

                            totalPeriod += d1;
                            totalLastMonth += d2;
                            totalLastYear += d3;
                        }
                    }
                    else
                    {
                        result = BelraBex.DBUtils.SQLObjectGetId(r[0]);
                        d1 = BelraBex.DBUtils.SQLObjectGetDecimal(r[1]);
                        d2 = BelraBex.DBUtils.SQLObjectGetDecimal(r[2]);
                        d3 = BelraBex.DBUtils.SQLObjectGetDecimal(r[3]);
                        // Rows whose three amounts all round to zero are left out, and their
                        // amounts are not added to the totals.
                        if (!this.mayNotShow(d1, d2, d3))
                        {
                            this.mRow += 1;

                            // The label comes from the lookup that matches the ID column. An ID
                            // column not listed here gets an empty label.
                            if (IDFieldName == "LevyID")
                            {
                                this.mExcelView.setCellValue(this.mRow, 1, BelraBex.SdhLevies.GetLevyName(result) + " - " + BelraBex.SdhLevies.GetLevyDescription(result));
                            }
                            else if (IDFieldName == "ExpenseTypeID")
                            {
                                this.mExcelView.setCellValue(this.mRow, 1, BelraBex.SdlExpenseType.GetExpenseTypeName(result) + " - " + BelraBex.SdlExpenseType.GetExpenseTypeDescription(result));
                            }
                            else if (IDFieldName == "PaymentTypeID")
                            {
                                this.mExcelView.setCellValue(this.mRow, 1, BelraBex.SdlPaymentType.GetPaymentTypeName(result) + " - " + BelraBex.SdlPaymentType.GetPaymentTypeDescription(result));
                            }
                            else
                            {
                                this.mExcelView.setCellValue(this.mRow, 1, "");
                            }
                            this.mExcelView.setCellValue(this.mRow, 2, d1);
                            this.mExcelView.setCellValue(this.mRow, 3, d2);
                            this.mExcelView.setCellValue(this.mRow, 4, d3);

                            totalPeriod += d1;
                            totalLastMonth += d2;
                            totalLastYear += d3;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }

        }


        /// <summary>
        /// Gets a string value depending on whether the filter parameters for the report are valid and active 
        /// adds " AND (field.productid = 1 OR field.productid = 10...) to the string
        /// </summary>
        /// <param name="pTableAlias">The table to check against</param>
        /// <returns>string</returns>
        private string getSelectedParametersString(string pTableAlias)
        {
            // Builds the product filter fragment. It starts with " AND", which callers either keep
            // or remove before use.
            List<SdhProductTypeModel> rt = this.mSelectedProductTypes;

            // Holds the complimentary flag. When it is false and the alias is not a transaction
            // alias, complimentary reservation types are excluded below.
            bool processConferences = this.mReportParams.InclComplimentaryTypes;

            string query = "";

            // A non-empty alias gets a trailing dot, so "R" produces "R.ProductID".
            pTableAlias = pTableAlias.Trim();
            if (!string.IsNullOrEmpty(pTableAlias))
            {
                pTableAlias += ".";
            }

            // With no selected types the loop is skipped, and the fragment falls through to the
            // ProductID IS NULL case.
            if (rt.Count > 0)
            {
                foreach (SdhProductModel P in BelraBex.GarletorCache.Products)
                {
                    if (!P.IsActive)
                    {
                        continue;
                    }
                    // Products whose type is not among the loaded room-like types, or whose type
                    // is neither Room nor Prod24Hours, are skipped.
                    SdhProductTypeModel PT = this.mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == P.ProductTypeID);
                    if (PT == null || (PT.ProductTypeType != ProductTypeTypes.Room && PT.ProductTypeType != ProductTypeTypes.Prod24Hours))
                    {
                        continue;
                    }
                    // Conference room types are skipped only when mIncludeConf is false.
                    // IncomeCompProductReport always sets it to true.
                    if (!this.mIncludeConf && PT.IsConferenceRoom)
                    {
                        continue;
                    }

                    // Each active product of a selected type adds one "alias.ProductID = n OR "
                    // term.
                    if (rt.Any(pt => pt.ProductTypeID == P.ProductTypeID))
                    {
                        query += pTableAlias + "ProductID = " + P.ProductID + " OR ";
                    }
                }
            }

            // Trims the final " OR " (four characters). For example, "X.ProductID = 5 OR
            // X.ProductID = 9 OR " becomes "X.ProductID = 9" at the end, and the whole is wrapped
            // in " AND (...)".
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                query = query.Substring(0, query.Length - 4);
                query = " AND (" + query + ")";
            }
            else
            {
                // With no matching products, the fragment matches only rows that have no product.
                query = " AND " + pTableAlias + "ProductID IS NULL";
            }

            // The complimentary exclusion is applied only with the R alias, because it reads
            // ReservationTypeID from the reservation row.
            if (!processConferences && !pTableAlias.Contains("SdTransactions"))
            {
                query += " AND " + pTableAlias + "ReservationTypeID <>" + ((int)ReservationTypes.Complimentary).ToString();
            }
            return query;
        }

        /// <summary>
        /// Returns true when all three amounts round to 0.00. Decimal.Round uses banker's rounding,
        /// so 0.004 and 0.005 both count as zero, while 0.015 rounds to 0.02 and the row is shown.
        /// </summary>
        private bool mayNotShow(decimal pPeriod, decimal pLastMonth, decimal pLastYear)
        {
            return Decimal.Round(pPeriod, 2) == 0 && Decimal.Round(pLastMonth, 2) == 0 && Decimal.Round(pLastYear, 2) == 0;
        }
    }//EO class IncomeCompProduct
}//EO namespace TorteBex.Revenue
