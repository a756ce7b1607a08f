/*
 * Builds a single Excel workbook that lists transactions for a recon-ID range (day-end or
 * month-end) or a date range, grouped into department sections, with per-block DR/CR totals and
 * balances, then grand totals. A static CreateAsync factory fills the parameters and awaits
 * generateReport. That method has the nested DataHelper load every matching transaction once, then
 * walks a shared row cursor down the sheet, calling section printers that ask DataHelper for
 * filtered, grouped lists and write them through printCategory and printTransactions. Those two
 * methods feed running DR/CR and income accumulators, which the callers read and reset between
 * blocks. GetViewer and GetBytes expose the finished workbook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseInterface = DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Day_End
{
    /// <summary>
    /// Management By Department report.
    ///
    /// Produces a detailed management report that lists all transactions for a given day-end, month-end or date range
    /// and splits them into departments:
    ///   - Accommodation
    ///   - Conference
    ///   - Debtors
    ///   - POS (by Revenue Centre and by Terminal)
    ///   - Other transactions
    ///
    /// For each department it shows:
    ///   Room/product sales by sub-category, extras, levies, expenses, gratuities, payments, and refunds.
    /// </summary>
    public class ManagementByDepartmentNew
    {
       /// <summary>
       /// Workbook name, the start of the sub-heading built in getHeaderAndDescription, and the
       /// report name passed to the converter in GetViewer.
       /// </summary>
       private readonly string mReportName = "Manage by Department";

        /// <summary>
        /// Created in generateReport. Instances returned by the early-exit branches of CreateAsync
        /// never run generateReport, so on those instances this stays null.
        /// </summary>
        private ClosedXML mExcelView;
        private DataHelper mDataHelper;

        /// <summary>
        /// Shared 1-based row and column cursor. Every print method writes at mRow and leaves it on
        /// the next free row, so the next block continues directly underneath. Methods that can
        /// delete their own block take the row returned by DeleteRangeRows as the new cursor.
        /// </summary>
        private int mRow = 1;
        private int mCol = 1;

        /// <summary>
        /// Initial values only. generateReport reassigns them while writing headings: eleven
        /// columns come before DR (label, Product, Description, Folio, three dates, Excl, Tax,
        /// Incl, Tax %), so DR lands on 12 and CR on 13. mLastCol bounds the coloured fill of
        /// heading and total rows.
        /// </summary>
        private int mDRCol = 12;
        private int mCRCol = 13;
        private int mLastCol = 13;

        /// <summary>
        /// Replaced by each factory. Parameters is a struct, so the DataHelper built from it
        /// receives its own copy.
        /// </summary>
        private Parameters mParameters = new Parameters();
        /// <summary>
        /// Only the recon-range and date-range factories can set this. The single-recon factory
        /// always leaves it false, so no title block is written.
        /// </summary>
        private bool mPrintHeader = false;

        /// <summary>
        /// Running per-block sums filled by printTransactions. Rows with negative incl-tax go into
        /// mTotalDR, so it is zero or negative; zero and positive rows go into mTotalCR. Each block
        /// method reads these into locals and then zeroes them. If a reset is dropped, the amounts
        /// carry into the next block's total.
        /// </summary>
        private decimal mTotalDR = 0;
        private decimal mTotalCR = 0;
        /// <summary>
        /// Set only by printOpeningBalance, so it stays 0 for date-range runs. It is added to the
        /// grand excl and incl totals but not to the tax total.
        /// </summary>
        private decimal mOpeningBalance = 0;

        /// <summary>
        /// Whole-report accumulators that are never reset. Every row printed by printTransactions
        /// adds to them, including rows printed with negated amounts inside the POS terminal
        /// department blocks. Only the grand total rows read them.
        /// </summary>
        private decimal mTotalExclIncome = 0;
        private decimal mTotalInclIncome = 0;
        private decimal mTotalVatIncome = 0;

        /// <summary>
        /// Blue fill for department and section headings. The lighter fill marks revenue and
        /// payment subtotals, and the grey fill marks balance rows.
        /// </summary>
        private readonly Color mHeaderFillColor = Color.FromArgb(68, 114, 196);
        private readonly Color mTotalsFillColor = Color.FromArgb(220, 230, 241);
        private readonly Color mBalanceFillColor = Color.FromArgb(205, 205, 205);
        /// <summary>
        /// Kept private so instances come only from the factories, which either return it empty or
        /// fill mParameters through an object initialiser.
        /// </summary>
        private ManagementByDepartmentNew() { }

        #region Constructors

        /// <summary>
        /// Constructor from Day-end or Month-end range.
        /// pFromID = -2 is used if the day-end/month-end for that day/month has not yet taken place.
        /// </summary>
        public static async Task<ManagementByDepartmentNew> CreateAsync(int pFromID, int pToID, bool pIsDayEnd, bool pPrintHeader = false)
        {
            // Rejects the call only when both IDs are non-positive and neither is -2. For example,
            // (0,0) returns an empty instance with no workbook, while (-2,-2) continues as a recon
            // run.
            if (pFromID <= 0 && pToID <= 0 && pFromID != -2 && pToID != -2) return new ManagementByDepartmentNew();

            // Ordering the pair lets loadAllTransactions use plain >= FromID and <= ToID tests.
            // For example, (15,12) becomes 12..15, and (5,-2) becomes -2..5.
            if (pFromID > pToID)
            {
                var temp = pFromID;
                pFromID = pToID;
                pToID = temp;
            }

            DateTime lStartOfTime;
            // Both dates are set to the SQL minimum so GetViewer can recognise a recon-based run
            // by checking that StartDate and EndDate both equal this value.
            lStartOfTime = SqlDateTime.MinValue.Value;

            ManagementByDepartmentNew report = new ManagementByDepartmentNew
            {
                mParameters = new Parameters
                {
                    FromID = pFromID,
                    ToID = pToID,
                    IsDayEnd = pIsDayEnd,
                    StartDate = lStartOfTime,
                    EndDate = lStartOfTime,
                    PayByEff = false
                },
                mPrintHeader = pPrintHeader
            };

            // The whole workbook is built before the factory returns, so callers receive a
            // finished report or an exception from the data load.
            await report.generateReport();
            return report;
        }

        /// <summary>
        /// Constructor from a single recon ID.
        /// </summary>
        public static async Task<ManagementByDepartmentNew> CreateAsync(int pReconID)
        {
            // Only IDs of 1 or more are accepted here; unlike the range factory, -2 gives an empty
            // instance. FromID and ToID are set equal, so the sub-heading shows one number.
            if (pReconID <= 0) return new ManagementByDepartmentNew();

            DateTime lStartOfTime;
            lStartOfTime = SqlDateTime.MinValue.Value;

            ManagementByDepartmentNew report = new ManagementByDepartmentNew
            {
                mParameters = new Parameters
                {
                    FromID = pReconID,
                    ToID = pReconID,
                    IsDayEnd = true,
                    StartDate = lStartOfTime,
                    EndDate = lStartOfTime,
                    PayByEff = false
                }
            };

            await report.generateReport();
            return report;
        }

        /// <summary>
        /// Constructor from a date range.
        /// </summary>
        public static async Task<ManagementByDepartmentNew> CreateAsync(DateTime pStartDate, DateTime pEndDate, bool pPayByEff, bool pPrintHeader = false)
        {
            // Only StartDate is tested against DateTime.MinValue. FromID of -1 fails every "FromID
            // > 0 || FromID == -2" test, which sends the header, opening balance and SQL down
            // their date-range branches.
            if (pStartDate == DateTime.MinValue) return new ManagementByDepartmentNew();

            ManagementByDepartmentNew report = new ManagementByDepartmentNew
            {
                mParameters = new Parameters
                {
                    StartDate = pStartDate,
                    EndDate = pEndDate,
                    PayByEff = pPayByEff,
                    IsDayEnd = true,
                    FromID = -1,
                    ToID = -1
                },
                mPrintHeader = pPrintHeader
            };

            await report.generateReport();
            return report;
        }

        #endregion

        /// <summary>
        /// Runs once per instance. The order matters: DataHelper must hold all transactions before
        /// any section prints, and the heading row must be written first because it sets mDRCol and
        /// mCRCol, which every later DR/CR write uses.
        /// </summary>
        private async Task generateReport()
        {
            mDataHelper = new DataHelper(mParameters);
            await mDataHelper.InitialiseAsync();

            mExcelView = new ClosedXML(mReportName);

            if (mPrintHeader)
            {
                getHeaderAndDescription(out List<string> lSubHeadings, out List<string> lDescription);

                // Title rows start at row 1: venue name, the sub-headings (none for date-range
                // runs) and the generated timestamp, each on its own row.
                mExcelView.setCellValue(mRow++, mCol, SdlCache.ActiveVenue.Name);
                foreach (string heading in lSubHeadings)
                    mExcelView.setCellValue(mRow++, mCol, heading);

                mExcelView.setCellValue(mRow++, mCol, "Report generated on the " + Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss"));

                //Format the rows so far
                for (int lRowNo = 1; lRowNo < mRow; lRowNo++)
                {
                    // Only the rows written so far, from row 1 up to just before mRow, get bold
                    // 10pt. The description lines written next keep the default style.
                    mExcelView.setRowFontBold(lRowNo);
                    mExcelView.setRowFontSize(lRowNo, 10);
                }

                // One blank row separates the title from the description, and two blank rows
                // follow it before the column headings.
                mRow++;
                foreach (var lDescrRow in lDescription)
                    mExcelView.setCellValue(mRow++, mCol, lDescrRow);

                mRow++;
                mRow++;
            }

            // Print Column Headings
            mCol = 1;
            // Each heading call also sets width, alignment and number format for its whole column.
            // Detail rows written later inherit them: date formats in columns 5–7 and currency in
            // 8–10 and DR/CR.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColFontBold(mCol);
            mExcelView.setCellValue(mRow, mCol++, "");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product Description");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Excl. Tax");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Incl. Tax");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // This column gets no currency format because printTransactions writes text such as
            // "15.0 %" into it.
            mExcelView.setCellValue(mRow, mCol++, "Tax %");

            // DR/CR columns
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "DR");
            // The DR and CR positions are captured here rather than hard-coded, so inserting a
            // column before them moves both the detail values and the SUM formulas together.
            mDRCol = mCol++;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "CR");
            mCRCol = mCol++;
            mLastCol = mCRCol;

            // Two increments leave a blank row under the headings.
            mRow++;
            mRow++;

            // Prints only for recon runs. The following increment still runs for date-range runs,
            // leaving a blank row there too.
            await printOpeningBalance();
            mRow++;

            // Each section method starts at column 1 and leaves mRow below its block. Sections
            // that print nothing delete their rows, so the next section moves up.
            mCol = 1;

            // ---- Accommodation section ----
            await printSection(DepartmentSection.Accommodation);

            // ---- Conference section ----
            await printSection(DepartmentSection.Conference);

            // ---- Debtors section ----
            await printSection(DepartmentSection.Debtors);

            // ---- POS section (grouped by revenue centre then by terminal) ----
            await printPosSection();

            // ---- Other transactions not linked to any department ----
            await printOtherTransactions();

            // Two blank rows separate the last section from the summary.
            mRow++;
            mRow++;

            // Grand total summary
            mCol = 8;
            // Labels in columns 8–10 sit directly above the Excl, Tax and Incl figures of the next
            // row, matching the detail columns.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 11);
            mExcelView.setCellValue(mRow, mCol, "Excl. Tax");
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Tax");
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Incl. Tax");
            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 11);
            mExcelView.setCellValue(mRow, mCol, "Grand Total");
            mCol = 8;

            // Opening balance is added to excl and incl but not to tax. For example, opening 1000,
            // excl 870, tax 130 and incl 1000 print as 1870.00, 130.00 and 2000.00. The figures
            // are written as text with two decimals.
            mExcelView.setCellValue(mRow, mCol, (mTotalExclIncome + mOpeningBalance).ToString("0.00"));
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalVatIncome.ToString("0.00"));
            mCol++;
            mExcelView.setCellValue(mRow++, mCol, ((mTotalInclIncome + mOpeningBalance).ToString("0.00")));
            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 11);
            // The label depends on IsDayEnd. Two increments move the cursor from 8 to 10, so this
            // total sits under Incl. Tax and excludes the opening balance.
            mExcelView.setCellValue(mRow, mCol, (mParameters.IsDayEnd ? "Day-End Total" : "Month Total"));
            mCol = 8;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol, ((mTotalInclIncome).ToString("0.00")));

            // Called last so that every row group created by groupAndPrintSummaryHeader already
            // exists when it runs.
            mExcelView.collapseRows();
        }

        #region Printing — Sections

        /// <summary>
        /// Shared by generateReport and GetViewer. A sub-heading is produced only for recon runs;
        /// -2 is shown as 0. For example, FromID 10 and ToID 12 on a day-end run gives "Manage by
        /// Department Report for Day-end no: 10 - 12".
        /// </summary>
        private void getHeaderAndDescription(out List<string> subHeadings, out List<string> description)
        {
            subHeadings = new List<string>();
            description = new List<string>();

            if (mParameters.FromID > 0 || mParameters.FromID == -2)
            {
                // Recon ID range
                subHeadings.Add(mReportName + " Report for " + (mParameters.IsDayEnd ? "Day-end" : "Month-end") +
                                " no: " + (mParameters.FromID == -2 ? 0 : mParameters.FromID).ToString() + (mParameters.FromID != mParameters.ToID ? " - " +
                                    mParameters.ToID.ToString() : ""));
                
            }

            // The two description lines are the same for every run; only the Day-end/Month-end
            // word changes.
            description.Add("This report displays all transactions on the selected " + (mParameters.IsDayEnd ? "Day-end" : "Month-end") + 
                            " and splits it into Accommodation, Conference and POS sections.");
            description.Add("POS is listed by terminal enabling separation of different POS areas such as Bar and Restaurant.");
        }

        /// <summary>
        /// Queries with FromID only, so a range 10–12 shows the opening balance of recon 10. Any
        /// failure is logged and rethrown, which stops the whole report.
        /// </summary>
        private async Task printOpeningBalance()
        {
            // Only available for Day-end / Month-end based runs
            if (mParameters.FromID <= 0 && mParameters.FromID != -2) return;

            mCol = 1;

            decimal openingBalance = 0;
            string query;
            // Day-end runs read SdSalesRecon and month-end runs read SdlMonthEnds. Both use SUM,
            // which yields one row holding the value for that ID.
            if (mParameters.IsDayEnd)
                query = @"SELECT SUM(OpeningBalance)
                          FROM SdSalesRecon WITH (NOLOCK)
                          WHERE SalesReconID = @FromID";
            else
                query = @"SELECT SUM(OpenBalance)
                          FROM SdlMonthEnds WITH (NOLOCK)
                          WHERE MonthEndID = @FromID";

            try
            {
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);
                    DB.AddParameter("@FromID", DbType.Int32, mParameters.FromID, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The value is kept locally for the printed line and copied into
                            // mOpeningBalance for the grand totals.
                            openingBalance = DBUtils.SQLObjectGetDecimal(SQLdta[0]);
                            mOpeningBalance = openingBalance;
                        }
                    }
                }
            }
            catch (Exception lException)
            {
                // Logged against the active venue, then wrapped in a new exception so the caller
                // sees the same message with the original as inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not load opening balance", lException);
                throw new Exception("Could not load opening balance", lException);
            }

            // N2 with a space group separator and a dot decimal point, so 12345.6 prints as "12
            // 345.60", whatever the current culture.
            string lString = openingBalance.ToString("N2", new System.Globalization.NumberFormatInfo()
            {
                NumberGroupSeparator = " ",
                NumberDecimalSeparator = "."
            });

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Opening Balance: " + lString);
            mRow++;
        }

        /// <summary>
        /// Prints a named department section header and iterates over each product sub-category,
        /// printing room sales, extras and levies. Then prints the section's expenses (gratuities and other),
        /// and finally the section's payments and refunds.
        /// </summary>
        private async Task printSection(DepartmentSection pSectionEnum)
        {
            // Reset at the start so amounts left over from the previous section or terminal do not
            // enter this section's first total.
            mTotalDR = 0;
            mTotalCR = 0;

            mCol = 1;

            mExcelView.setCellValue(mRow, mCol, pSectionEnum.ToString());
            mExcelView.setRowFontColor(mRow, Color.White);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mHeaderFillColor);
            mRow++;

            // Product Sub-Category breakdown

            // Debtors has no sales room
            if(pSectionEnum != DepartmentSection.Debtors)
            {
                // The Debtors section skips room sales; every other sub-block below runs for all
                // three departments.
                await printRoomSales(pSectionEnum);
            }

            // No reset happens between these calls, so the "Total <section>" row sums room sales,
            // extras, swopped-in POS items, POS sales posted here, levies and cancellation fees
            // together.
            await printExtras(pSectionEnum);
            await printSwoppedInPOS(pSectionEnum);
            await printPosSalesPostedTo(pSectionEnum);
            await printLevies(pSectionEnum);
            await printCancellationFees(pSectionEnum);

            // Sales totals are captured before the reset. The reset lets the expense calls below
            // start counting from zero.
            decimal lTotalAccomDR = mTotalDR;
            decimal lTotalAccomCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, $"Total {pSectionEnum}");
            mExcelView.setCellValue(mRow, mDRCol, lTotalAccomDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalAccomCR);

            mRow++;
            mRow++;

            // Expenses
            await printExpense(pSectionEnum, 26, "Gratuities");
            // Own and POS-posted expenses of the type labelled Gratuities come first.
            // printExpenses then covers every other type except that one and the type labelled
            // Commissions Paid, which GetExpenses leaves out when asked for all types.
            await printExpensePostedTo(pSectionEnum, 26, "Gratuities");

            await printExpenses(pSectionEnum);
            await printExpensesPostedTo(pSectionEnum);

            // Revenue is sales plus expenses, taken side by side. For example, sales DR -20 and CR
            // 900 plus expenses DR -30 and CR 0 give DR -50 and CR 900.
            decimal lTotalAccomExpRevDR = lTotalAccomDR + mTotalDR;
            decimal lTotalAccomExpRevCR = lTotalAccomCR + mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, $"Total {pSectionEnum} Revenue");
            mExcelView.setCellValue(mRow, mDRCol, lTotalAccomExpRevDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalAccomExpRevCR);

            mRow++;
            mRow++;

            // Payments & Refunds
            await printPayments(pSectionEnum);
            await printPaymentsPostedTo(pSectionEnum);
            await printRefunds(pSectionEnum);
            await printRefundsPostedTo(pSectionEnum);
            // Commissions Paid is counted in the payments block rather than with the other
            // expenses, so it affects the payment total and the balance.
            await printExpense(pSectionEnum, 6, "Commissions Paid");

            decimal lTotalAccomPaymentsDR = mTotalDR;
            decimal lTotalAccomPaymentsCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, $"Total Payments, Refunds & Commissions Paid");
            mExcelView.setCellValue(mRow, mDRCol, lTotalAccomPaymentsDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalAccomPaymentsCR);

            mRow++;
            mRow++;

            // CR sums minus the absolute value of the DR sums. For example, revenue CR 500 and DR
            // -50 with payments CR 0 and DR -450 gives 500 - 500 = 0.
            decimal lBalance = lTotalAccomExpRevCR + lTotalAccomPaymentsCR - Math.Abs(lTotalAccomExpRevDR + lTotalAccomPaymentsDR);

            // Totals
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mBalanceFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, $"Balance {pSectionEnum}");
            // A positive balance goes in the CR column. Zero or negative goes in the DR column, so
            // the 0 in the example above shows as DR.
            mExcelView.setCellValue(mRow, (lBalance > 0 ? mCRCol : mDRCol), lBalance);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Prints all POS terminals grouped by Revenue Centre
        /// </summary>
        private async Task printPosSection()
        {
            // Without terminals nothing is written, not even the POS headings.
            if (SdlCache.Terminals.Count <= 0) return;

            bool lPrintedTerminal = false;

            // Remembered so the whole revenue-centre block, heading included, can be removed if no
            // group printed anything.
            int lStartROW = mRow;

            List<SdhTerminalModel> lPosTerminals = SdlCache.Terminals.ToList();

            mTotalDR = 0;
            mTotalCR = 0;

            mCol = 1;
            mExcelView.setCellValue(mRow, mCol, "POS (Revenue Centres)");
            mExcelView.setRowFontColor(mRow, Color.White);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mHeaderFillColor);
            mRow++;

            // Terminals are ordered by RevGroup and only the first terminal of each group is
            // passed on. With pUseRevGroup set, matching uses the transaction's TermRevGroup, so
            // one call covers every terminal in that group. For example, A(2), B(2) and C(5) give
            // two blocks.
            var added = new List<int>();

            foreach (var T in from t in lPosTerminals where t.RevGroup > 0 orderby t.RevGroup select t)
            {
                if(!added.Contains(T.RevGroup))
                {
                    if (await printPosTerminal(T, true))
                        lPrintedTerminal = true;

                    added.Add(T.RevGroup);
                }
            }

            if(!lPrintedTerminal)
            {
                // DeleteRangeRows returns the row that becomes the new cursor, so the terminal
                // block starts where the removed rows began.
                mRow = mExcelView.DeleteRangeRows(lStartROW, mRow);
            }


            lPrintedTerminal = false;

            lStartROW = mRow;

            mExcelView.setCellValue(mRow, mCol, "POS (Terminals)");
            mExcelView.setRowFontColor(mRow, Color.White);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mHeaderFillColor);
            mRow++;

            // Terminals outside any revenue centre are printed one by one, matched on TermNo
            // against the transaction's POSTerminalIDs.
            foreach (var T in from t in lPosTerminals where t.RevGroup <= 0 select t)
            {
                if (await printPosTerminal(T))
                    lPrintedTerminal = true;
            }

            // The two spacer rows are added before the check, so they are removed together with an
            // empty terminal block.
            mRow++;
            mRow++;

            if (!lPrintedTerminal)
            {
                mRow = mExcelView.DeleteRangeRows(lStartROW, mRow);
            }
        }



        /// <summary>
        /// Prints POS terminal by Revenue Centre or specific terminal
        /// </summary>
        private async Task<bool> printPosTerminal(SdhTerminalModel pPosTerminal, bool pUseRevGroup = false)
        {
            // The start row and flag let the whole block be deleted when no sub-block returns
            // true. The flag is also the return value used by printPosSection.
            int lStartROW = mRow;
            bool lPrintedTransactions = false;

            mTotalDR = 0;
            mTotalCR = 0;


            mCol = 1;
            // Lighter blue used only for the terminal or revenue-centre name row.
            Color lPosNameFillColor = Color.FromArgb(197, 217, 241);

            string lName;

            if(pUseRevGroup)
            {
                // With pUseRevGroup the revenue centre name is looked up; otherwise the terminal's
                // own name is used.
                lName = await SdhPosTab.GetPosRevenueCenterName(pPosTerminal.RevGroup);
            }
            else
            {
                lName = pPosTerminal.TermName;
            }

            mExcelView.setCellValue(mRow, mCol, lName);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, lPosNameFillColor);
            mRow++;
            mRow++;

            // Casual extras
            if (await printExtras(DepartmentSection.POS, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Casual levies
            if (await printLevies(DepartmentSection.POS, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // The casual blocks above take only POS-tab transactions with no reservation and no
            // account. Their DR/CR sums are taken here, then zeroed for the expense blocks.
            decimal lTotalTTDR = mTotalDR;
            decimal lTotalTTCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Casual Sales - " + lName);
            mExcelView.setCellValue(mRow, mDRCol, lTotalTTDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalTTCR);
            mRow++;

            mRow++;

            // Expenses (Gratuities)
            if (await printExpense(DepartmentSection.POS, 26, "Gratuities", pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Other Expenses
            if (await printExpenses(DepartmentSection.POS, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Casual revenue is casual sales plus casual gratuities and other expenses. The
            // lTotalTT* locals are reused for the posted blocks further down.
            decimal lTotalTTRevenueDR = lTotalTTDR + mTotalDR;
            decimal lTotalTTRevenueCR = lTotalTTCR + mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Casual POS Revenue - " + lName);
            mExcelView.setCellValue(mRow, mDRCol, lTotalTTRevenueDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalTTRevenueCR);
            mRow++;

            mRow++;

            // Payments
            if (await printPayments(DepartmentSection.POS, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Refunds
            if (await printRefunds(DepartmentSection.POS, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            decimal lTotalTTPaymentsDR = mTotalDR;
            decimal lTotalTTPaymentsCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Casual Payments, Refunds - " + lName);
            mExcelView.setCellValue(mRow, mDRCol, lTotalTTPaymentsDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalTTPaymentsCR);
            mRow++;

            mRow++;

            mTotalDR = 0;
            mTotalCR = 0;

            // The casual balance row shows DR and CR sums in their own columns instead of netting
            // them the way the final balance does.
            decimal lBalance = lTotalTTRevenueDR + lTotalTTPaymentsDR;
            decimal lBalance2 = lTotalTTRevenueCR + lTotalTTPaymentsCR;
            // Totals
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mBalanceFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Casual Balance POS - " + lName);
            mExcelView.setCellValue(mRow, mDRCol, lBalance);
            mExcelView.setCellValue(mRow, mCRCol, lBalance2);
            mRow++;

            mRow++;

            // Starts the posted blocks from zero: POS-tab transactions that carry a reservation or
            // an account.
            mTotalDR = 0;
            mTotalCR = 0;

            // Extras posted to a folio or account
            if (await printExtras(DepartmentSection.POS, pPosTerminal, pUseRevGroup, true))
                lPrintedTransactions = true;

            // Levies posted to a folio or account
            if (await printLevies(DepartmentSection.POS, pPosTerminal, pUseRevGroup, true))
                lPrintedTransactions = true;

            // Reassigning the casual locals here means the final balance below uses the posted
            // figures, not the casual ones.
            lTotalTTDR = mTotalDR;
            lTotalTTCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Sales Posted - " + lName);
            mExcelView.setCellValue(mRow, mDRCol, lTotalTTDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalTTCR);
            mRow++;

            mRow++;

            // Expenses (Gratuities)
            if (await printExpensePostedTo(DepartmentSection.POS, 26, "Gratuities", pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Other Expenses
            if (await printExpensePostedTo(DepartmentSection.POS, -1, "Expenses", pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Posted revenue is posted sales plus the posted expenses of both expense calls above.
            lTotalTTRevenueDR = lTotalTTDR + mTotalDR;
            lTotalTTRevenueCR = lTotalTTCR + mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total POS Revenue Posted - " + lName);
            mExcelView.setCellValue(mRow, mDRCol, lTotalTTRevenueDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalTTRevenueCR);
            mRow++;

            mRow++;

            // Payments
            if (await printPaymentsPostedTo(DepartmentSection.POS, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Refunds
            if (await printRefundsPostedTo(DepartmentSection.POS, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            lTotalTTPaymentsDR = mTotalDR;
            lTotalTTPaymentsCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Payments, Refunds Posted - " + lName);
            mExcelView.setCellValue(mRow, mDRCol, lTotalTTPaymentsDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalTTPaymentsCR);
            mRow++;

            mRow++;

            mRow++;

            // From here, every terminal-aware DataHelper query returns negated copies of its rows.
            // The same department postings that appear positive in the department sections
            // therefore show with opposite sign under this terminal. TranItem is a struct, so
            // mAllTransactions itself keeps the original signs.
            mDataHelper.InvertAmounts = true;

            // Accommodation
            if (await printSwoppedInPOS(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // These department calls are not separated by resets, so Accommodation, Conference and
            // Debtors postings all add into the one mTotalDR/mTotalCR pair read after the flag is
            // cleared.
            if (await printPosSalesPostedTo(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Expenses (Gratuities)
            if (await printExpensePostedTo(DepartmentSection.Accommodation, 26, "Gratuities", pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Other Expenses
            if (await printExpensesPostedTo(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Payments
            if (await printPaymentsPostedTo(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Refunds
            if (await printRefundsPostedTo(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Conference

            if (await printSwoppedInPOS(DepartmentSection.Conference, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            if (await printPosSalesPostedTo(DepartmentSection.Conference, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Expenses (Gratuities)
            if (await printExpensePostedTo(DepartmentSection.Conference, 26, "Gratuities", pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Other Expenses
            if (await printExpensesPostedTo(DepartmentSection.Conference, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Payments
            if (await printPaymentsPostedTo(DepartmentSection.Conference, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Refunds
            if (await printRefundsPostedTo(DepartmentSection.Conference, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Debtors

            if (await printSwoppedInPOS(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            if (await printPosSalesPostedTo(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Expenses (Gratuities)
            if (await printExpensePostedTo(DepartmentSection.Debtors, 26, "Gratuities", pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Other Expenses
            if (await printExpensesPostedTo(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Payments
            if (await printPaymentsPostedTo(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Refunds
            if (await printRefundsPostedTo(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup))
                lPrintedTransactions = true;

            // Must be cleared before any later query. The DataHelper is shared, and otherwise the
            // next terminal and the Other section would also get negated rows from the calls that
            // check the flag.
            mDataHelper.InvertAmounts = false;

            decimal lTotalTTDepartment = mTotalDR;
            decimal lTotalTTDepartment2 = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            // Adds posted revenue, posted payments and the negated department postings. For
            // example, DR -100 + -50 + 0 and CR 300 + 0 + -150 give 150 - 150 = 0, placed in DR.
            lBalance = lTotalTTRevenueDR + lTotalTTPaymentsDR + lTotalTTDepartment;
            lBalance2 = lTotalTTRevenueCR + lTotalTTPaymentsCR + lTotalTTDepartment2;

            decimal lActualBalance = lBalance2 - Math.Abs(lBalance);

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mBalanceFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Balance POS - " + lName);
            mExcelView.setCellValue(mRow, (lActualBalance > 0 ? mCRCol : mDRCol), lActualBalance);
            mRow++;

            mRow++;

            if (!lPrintedTransactions)
            {
                // An empty terminal block, heading and totals included, is removed, and mRow goes
                // back to where the block began.
                mRow = mExcelView.DeleteRangeRows(lStartROW, mRow);
            }


            return lPrintedTransactions;
        }

        /// <summary>
        /// Prints any transactions that have no recon link
        /// </summary>
        private async Task printOtherTransactions()
        {
            // Same structure as printSection, but only for transactions tied to no reservation,
            // account or POS tab. Deleted entirely when none of its four queries finds rows.
            int lStartROW = mRow;
            bool lPrintedTransactions = false;

            mTotalDR = 0;
            mTotalCR = 0;

            mCol = 1;
            mExcelView.setCellValue(mRow, mCol, "Other Transactions");
            mExcelView.setRowFontColor(mRow, Color.White);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mHeaderFillColor);
            mRow++;

            

            if (await printOtherExtras())
                lPrintedTransactions = true;

            if (await printOtherLevies())
                lPrintedTransactions = true;

            // The Other sales total covers only extras and levies; other expenses are counted
            // separately below.
            decimal lTotalOtherSalesDR = mTotalDR;
            decimal lTotalOtherSalesCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Other");
            mExcelView.setCellValue(mRow, mDRCol, lTotalOtherSalesDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalOtherSalesCR);

            mRow++;

            mRow++;

            // Other Expenses
            if (await printOtherExpenses())
                lPrintedTransactions = true;

            // Other revenue is other sales plus other expenses, side by side for DR and CR.
            decimal lTotalOtherRevenueDR = lTotalOtherSalesDR + mTotalDR;
            decimal lTotalOtherRevenueCR = lTotalOtherSalesCR + mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Other Revenue");
            mExcelView.setCellValue(mRow, mDRCol, lTotalOtherRevenueDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalOtherRevenueCR);
            mRow++;

            mRow++;

            // Payments
            if (await printOtherPayments())
                lPrintedTransactions = true;

            decimal lTotalOtherPaymentsDR = mTotalDR;
            decimal lTotalOtherPaymentsCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Other Payments");
            mExcelView.setCellValue(mRow, mDRCol, lTotalOtherPaymentsDR);
            mExcelView.setCellValue(mRow, mCRCol, lTotalOtherPaymentsCR);
            mRow++;
            mRow++;

            // Same sign rule as the department balance: CR minus the absolute DR sum, and positive
            // goes to the CR column.
            decimal lOtherBalance = lTotalOtherRevenueCR + lTotalOtherPaymentsCR - Math.Abs(lTotalOtherRevenueDR + lTotalOtherPaymentsDR);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mBalanceFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Balance Other");
            mExcelView.setCellValue(mRow, (lOtherBalance > 0 ? mCRCol : mDRCol), lOtherBalance);

            mRow++;

            if (!lPrintedTransactions)
            {
                mRow = mExcelView.DeleteRangeRows(lStartROW, mRow);
            }
        }

        #endregion

        #region Printing — Sub-section helpers

        /// <summary>
        /// Room sales for the given section, split by product type.
        /// </summary>
        private async Task<bool> printRoomSales(DepartmentSection pSection)
        {
            // Each print helper writes nothing and returns false when DataHelper gives null or an
            // empty list. Otherwise it prints a category, leaves one blank row and returns true;
            // callers use that result to decide whether a block is deleted.
            var lSales = await mDataHelper.GetRoomSales(pSection);
            if (lSales == null || lSales.Count <= 0) return false;

            printCategory("Sales", lSales);

            mRow++;

            return true;
        }

        private async Task<bool> printExtras(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false, bool pPostedFromPOS = false)
        {
            var lExtras = await mDataHelper.GetExtras(pSection, pPosTerminal, pUseRevGroup, pPostedFromPOS);
            if (lExtras == null || lExtras.Count <= 0) return false;

            // The heading reads "Extras Posted" for POS-posted rows and "Extras " with a trailing
            // space otherwise. The same pattern is used for levies.
            printCategory("Extras " + (pPostedFromPOS ? "Posted" : ""), lExtras);

            mRow++;

            return true;
        }

        private async Task<bool> printLevies(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false, bool pPostedFromPOS = false)
        {
            var lSales = await mDataHelper.GetLevies(pSection, pPosTerminal, pUseRevGroup, pPostedFromPOS);
            if (lSales == null || lSales.Count <= 0) return false;

            printCategory("Levies " + (pPostedFromPOS ? "Posted" : ""), lSales);

            mRow++;

            return true;
        }

        private async Task<bool> printCancellationFees(DepartmentSection pSection)
        {
            // Only Accommodation, Conference and Debtors get rows. For POS, GetCancellationFees
            // returns an empty list and nothing prints.
            var lSales = await mDataHelper.GetCancellationFees(pSection);
            if (lSales == null || lSales.Count <= 0) return false;

            printCategory("Cancellation Fee", lSales);

            mRow++;

            return true;
        }

        private async Task<bool> printRefunds(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            // The false flag asks for refunds not tied to a POS tab, except in the POS section,
            // where it means casual POS refunds.
            var lPays = await mDataHelper.GetRefunds(pSection, false, pPosTerminal, pUseRevGroup);
            if (lPays == null || lPays.Count <= 0) return false;

            printCategory("Refunds", lPays);

            mRow++;

            return true;
        }

        private async Task<bool> printRefundsPostedTo(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            var lPays = await mDataHelper.GetRefunds(pSection, true, pPosTerminal, pUseRevGroup);
            if (lPays == null || lPays.Count <= 0) return false;

            string lTranName = "Refunds";

            // The heading names the direction: department sections show POS refunds posted into
            // them, and the POS section labels its posted refunds. Any other enum value keeps
            // "Refunds".
            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:

                    lTranName = $"POS Refunds Posting to {pSection}";

                    break;
                case DepartmentSection.POS:

                    lTranName = $"Refunds Posted {pSection}";

                    break;
            }

            printCategory(lTranName, lPays);

            mRow++;

            return true;
        }

        private async Task<bool> printExpense(DepartmentSection pSection, int pExpenseTypeID, string pExpenseName, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            // A positive pExpenseTypeID restricts the query to that one expense type, and the
            // heading is the given name.
            var lExps = await mDataHelper.GetExpenses(pSection, false, pExpenseTypeID, pPosTerminal, pUseRevGroup);
            if (lExps == null || lExps.Count <= 0) return false;

            printCategory(pExpenseName, lExps);

            mRow++;

            return true;
        }

        private async Task<bool> printExpenses(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            // -1 asks GetExpenses for every expense type except the two printed separately and any
            // type flagged ShowAsRefund.
            var lExps = await mDataHelper.GetExpenses(pSection, false, -1, pPosTerminal, pUseRevGroup);
            if (lExps == null || lExps.Count <= 0) return false;

            printCategory("Expenses", lExps);

            mRow++;

            return true;
        }

        private async Task<bool> printExpensePostedTo(DepartmentSection pSection, int pExpenseTypeID, string pExpenseName, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            var lExps = await mDataHelper.GetExpenses(pSection, true, pExpenseTypeID, pPosTerminal, pUseRevGroup);
            if (lExps == null || lExps.Count <= 0) return false;

            // The heading is built the same way as in printRefundsPostedTo, but the incoming name
            // is reused, giving for example "POS Gratuities Posting to Conference" or "Gratuities
            // Posted".
            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:

                    pExpenseName = $"POS {pExpenseName} Posting to {pSection}";
                    
                    break;
                case DepartmentSection.POS:

                    pExpenseName += " Posted";
                   
                    break;
            }

            printCategory(pExpenseName, lExps);

            mRow++;

            return true;
        }

        private async Task<bool> printExpensesPostedTo(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            var lExps = await mDataHelper.GetExpenses(pSection, true, -1, pPosTerminal, pUseRevGroup);
            if (lExps == null || lExps.Count <= 0) return false;

            string lTranName = "Expenses";

            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:

                    lTranName = $"POS Expenses Posting to {pSection}";

                    break;
                case DepartmentSection.POS:

                    lTranName = $"Expenses Posted {pSection}";

                    break;
            }

            printCategory(lTranName, lExps);

            mRow++;

            return true;
        }

        private async Task<bool> printPayment(DepartmentSection pSection, int pPaymentTypeID, string pPaymentName, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            // Restricts payments to one payment type when pPaymentTypeID is positive, with the
            // given name as heading.
            var lPays = await mDataHelper.GetPayments(pSection, false, pPaymentTypeID, pPosTerminal, pUseRevGroup);
            if (lPays == null || lPays.Count <= 0) return false;

            printCategory(pPaymentName, lPays);

            mRow++;

            return true;
        }

        private async Task<bool> printPayments(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            // -1 lists every payment type not flagged ShowAsRefund, one sub-group per type.
            var lPays = await mDataHelper.GetPayments(pSection, false, -1, pPosTerminal, pUseRevGroup);
            if (lPays == null || lPays.Count <= 0) return false;

            printCategory("Payments", lPays);

            mRow++;

            return true;
        }

        private async Task<bool> printPaymentPostedTo(DepartmentSection pSection, int pPaymentTypeID, string pPaymentName, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            // Single-type variant of the posted payments helper; the heading follows the same
            // department/POS pattern as printExpensePostedTo.
            var lPays = await mDataHelper.GetPayments(pSection, true, pPaymentTypeID, pPosTerminal, pUseRevGroup);
            if (lPays == null || lPays.Count <= 0) return false;

            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:

                    pPaymentName = $"POS {pPaymentName} Posting to {pSection}";

                    break;
                case DepartmentSection.POS:

                    pPaymentName += " Posted";

                    break;
            }

            printCategory(pPaymentName, lPays);

            mRow++;

            return true;
        }

        private async Task<bool> printPaymentsPostedTo(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            var lPays = await mDataHelper.GetPayments(pSection, true, -1, pPosTerminal, pUseRevGroup);
            if (lPays == null || lPays.Count <= 0) return false;

            string lTranName = "Payments";

            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:

                    lTranName = $"POS Payments Posting to {pSection}";

                    break;
                case DepartmentSection.POS:

                    // The POS case gives a plain "Payments Posted" heading, without the section
                    // name that the refund and expense variants append.
                    lTranName = $"Payments Posted";

                    break;
            }

            printCategory(lTranName, lPays);

            mRow++;

            return true;
        }

        private async Task<bool> printSwoppedInPOS(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            var lItems = await mDataHelper.GetSwoppedInPOS(pSection, pPosTerminal, pUseRevGroup);
            if (lItems == null || lItems.Count <= 0) return false;

            // With a terminal the heading names the department the item was swopped into; without
            // one it is a plain label.
            printCategory(((pPosTerminal != null) ? $"Swopped In POS - ({pSection})" : "Swopped In POS" ), lItems);

            mRow++;

            return true;
        }

        private async Task<bool> printPosSalesPostedTo(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
        {
            var lItems = await mDataHelper.GetPosSalesPostedTo(pSection, pPosTerminal, pUseRevGroup);
            if (lItems == null || lItems.Count <= 0) return false;

            // "Posting to" is used under a terminal and "Posted to" inside a department section,
            // so the two views of the same postings can be told apart.
            printCategory(((pPosTerminal != null) ? $"POS Sales Posting to {pSection}" : $"POS Sales Posted to {pSection}"), lItems);

            mRow++;

            return true;
        }

        private async Task<bool> printOtherExtras()
        {
            // The four Other helpers take no section or terminal and ignore InvertAmounts,
            // printing the unlinked transactions with their stored signs.
            var lItems = await mDataHelper.GetOtherExtras();
            if (lItems == null || lItems.Count <= 0) return false;

            printCategory("Other Extras", lItems);

            mRow++;

            return true;
        }

        private async Task<bool> printOtherLevies()
        {
            var lItems = await mDataHelper.GetOtherLevies();
            if (lItems == null || lItems.Count <= 0) return false;

            printCategory("Other Levies", lItems);

            mRow++;

            return true;
        }

        private async Task<bool> printOtherExpenses()
        {
            var lItems = await mDataHelper.GetOtherExpenses();
            if (lItems == null || lItems.Count <= 0) return false;

            printCategory("Other Expenses", lItems);

            mRow++;

            return true;
        }

        private async Task<bool> printOtherPayments()
        {
            var lItems = await mDataHelper.GetOtherPayments();
            if (lItems == null || lItems.Count <= 0) return false;

            printCategory("Other Payments", lItems);

            mRow++;

            return true;
        }

        #endregion

        #region Excel printing

        /// <summary>
        /// Reserves the current row for the category header, writes one row per transaction below
        /// it, then fills the header with SUM formulas. Every row also adds to the grand income
        /// totals and to the block DR/CR sums.
        /// </summary>
        private void printTransactions(DataHelper.SummaryTranItem pSummaryItem, string pSubHeader = "")
        {
            int lStartRow = mRow;
            mRow++;

            foreach (DataHelper.TranItem T in pSummaryItem.Transactions)
            {
                mTotalExclIncome += T.ExclTax;
                mTotalVatIncome += T.Tax;
                mTotalInclIncome += T.InclTax;

                mCol = 2;

                // Reversed rows, including the negated copy of a transaction recorded and reversed
                // in the same range, get a red font for the whole row.
                if (T.Reversed)
                    mExcelView.setRowFontColor(mRow, Color.Red);

                mExcelView.setCellValue(mRow, mCol++, T.Product);
                // Applied after the increment, so the wrap lands on column 3, the product
                // description.
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, T.ProductDescr);
                mExcelView.setCellValue(mRow, mCol++, T.ReservationID);
                mExcelView.setCellValue(mRow, mCol++, T.EffectiveDate);
                mExcelView.setCellValue(mRow, mCol++, T.BankDate);
                mExcelView.setCellValue(mRow, mCol++, T.CaptureDate);
                mExcelView.setCellValue(mRow, mCol++, T.ExclTax);
                mExcelView.setCellValue(mRow, mCol++, T.Tax);
                mExcelView.setCellValue(mRow, mCol++, T.InclTax);
                mExcelView.setCellValue(mRow, mCol++, T.TaxPerc.ToString("0.0") + " %");

                //DR or CR
                if (T.InclTax < decimal.Zero)
                {
                    // The sign picks the column. For example, InclTax -50 goes to DR and lowers
                    // mTotalDR by 50, while InclTax 120 goes to CR and raises mTotalCR by 120. The
                    // figure is written as text through ToString.
                    mTotalDR = mTotalDR + T.InclTax;

                    mExcelView.setCellValue(mRow, mCol++, T.InclTax.ToString());
                    mExcelView.setCellValue(mRow, mCol++, "");
                }
                else
                {
                    mTotalCR = mTotalCR + T.InclTax;

                    mExcelView.setCellValue(mRow, mCol++, "");
                    mExcelView.setCellValue(mRow, mCol++, T.InclTax.ToString());
                }

                mRow++;
            }

            // Group & Print Category Header
            groupAndPrintSummaryHeader(pSubHeader, lStartRow, lStartRow + 1, mRow);

            // Leaves a blank row after each sub-group and returns the cursor to column 1 for the
            // next category.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Groups the data rows and puts SUM formulas in the header row for Excl (8), Tax (9), Incl
        /// (10), DR and CR. pLastRow is the row after the last transaction, still empty when the
        /// formulas are built.
        /// </summary>
        private void groupAndPrintSummaryHeader(string pSubHeader, int pHeaderRow, int pDataStartRow, int pLastRow)
        {
            // Group rows 
            mExcelView.group(pDataStartRow, pLastRow);

            //Print category row
            mExcelView.setRowFontSize(pHeaderRow, 9);
            mExcelView.setRowFontBold(pHeaderRow);
            mExcelView.setCellValue(pHeaderRow, 2, pSubHeader);

            mExcelView.setCellSumFormula1(pHeaderRow, 8, "=SUM(" + mExcelView.getCellName(pDataStartRow, 8) + ":" + mExcelView.getCellName(pLastRow, 8) + ")");
            mExcelView.setCellSumFormula1(pHeaderRow, 9, "=SUM(" + mExcelView.getCellName(pDataStartRow, 9) + ":" + mExcelView.getCellName(pLastRow, 9) + ")");
            mExcelView.setCellSumFormula1(pHeaderRow, 10, "=SUM(" + mExcelView.getCellName(pDataStartRow, 10) + ":" + mExcelView.getCellName(pLastRow, 10) + ")");

            mExcelView.setCellSumFormula1(pHeaderRow, mDRCol, "=SUM(" + mExcelView.getCellName(pDataStartRow, mDRCol) + ":" + mExcelView.getCellName(pLastRow, mDRCol) + ")");
            mExcelView.setCellSumFormula1(pHeaderRow, mCRCol, "=SUM(" + mExcelView.getCellName(pDataStartRow, mCRCol) + ":" + mExcelView.getCellName(pLastRow, mCRCol) + ")");
        }

        /// <summary>
        /// Writes one bold 9pt heading row, then each sub-group through printTransactions under its
        /// own Header. The caller adds the blank row after the category.
        /// </summary>
        private void printCategory(string pCategoryName, List<DataHelper.SummaryTranItem> pSummaryItems)
        {
            mCol = 1;
            //Print category row
            mExcelView.setRowFontSize(mRow, 9);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, pCategoryName);
            mRow++;

            // Print sub category
            if (pSummaryItems != null && pSummaryItems.Count > 0)
            {
                foreach (DataHelper.SummaryTranItem S in pSummaryItems)
                {
                    printTransactions(S, S.Header);
                }
            }
        }

        #endregion

        public ReportModel GetViewer()
        {
            // Rebuilds the header lines because they are not stored. The last argument is true
            // only for recon-based runs, whose dates were set to the SQL minimum by the factories.
            getHeaderAndDescription(out List<string> lSubHeadings, out List<string> lDescription);

            return Converter.ConvertFromExcel(mExcelView, mReportName, lSubHeadings, lDescription, mParameters.StartDate, mParameters.EndDate, 
                (mParameters.StartDate == SqlDateTime.MinValue.Value && mParameters.EndDate == SqlDateTime.MinValue.Value));
        }

        public byte[] GetBytes()
        {
            // Serialises the workbook built in generateReport.
            return mExcelView.GetAsStreamBytes();
        }

        #region DataHelper

        /// <summary>
        /// Loads reference lists and every matching transaction once, then serves all section
        /// queries by filtering that in-memory list. The query methods do no I/O and return
        /// already-completed Tasks through Task.FromResult.
        /// </summary>
        public class DataHelper
        {
            private Parameters mParameters;
            private List<SdhProductTypeModel> mProductTypes;
            private List<SdlExpenseTypeModel> mExpenseTypes;
            private List<LevyInfo> mLevies;
            private List<SdlPaymentTypeModel> mPayments;

            /// <summary>
            /// Can hold two entries for one TransactionID when a transaction was both recorded and
            /// reversed inside the recon range.
            /// </summary>
            private List<TranItem> mAllTransactions;

            // TransactionID mapped to POSTerminalIDs
            private Dictionary<int, string> mTransactionPOSTerminalIDs;

            /// <summary>
            /// When true, GetExtras, GetSwoppedInPOS, GetPosSalesPostedTo, GetLevies, GetExpenses,
            /// GetPayments and GetRefunds negate the amounts they return. GetRoomSales,
            /// GetCancellationFees and the Other queries ignore it. Only the outer report toggles
            /// it.
            /// </summary>
            public bool InvertAmounts { get; internal set; }

            // TransactionID mapped to terminal revenue group
            private Dictionary<int, int> mTransactionRevGroups;

            /// <summary>
            /// Stores the parameters only; nothing is loaded until InitialiseAsync is awaited.
            /// </summary>
            public DataHelper(Parameters pParameters)
            {
                mParameters = pParameters;
            }

            public async Task InitialiseAsync()
            {
                // Reference lists are ordered by name, then description. Every query also sorts
                // its output by Header, so this order mainly decides which items are grouped
                // first.
                var lProductTypes = await SdhProductType.LoadAll();
                mProductTypes = lProductTypes.OrderBy(pt => pt.Name).ThenBy(pt => pt.Description).ToList();

                var lExpenseTypes = await SdlExpenseType.LoadAll(false);
                mExpenseTypes = lExpenseTypes.OrderBy(pt => pt.Name).ThenBy(pt => pt.Description).ToList();

                var lLevies = await SdhLevies.LoadAll(false);
                mLevies = lLevies.OrderBy(pt => pt.mName).ThenBy(pt => pt.mDescription).ToList();

                var lPayments = await SdlPaymentType.LoadAll(false);
                mPayments = lPayments.OrderBy(pt => pt.Name).ThenBy(pt => pt.Description).ToList();

                // Loaded after the reference lists; the two lookup dictionaries below are built
                // from this result.
                mAllTransactions = await loadAllTransactions();

                // Grouping before ToDictionary keeps the two copies of a recorded-and-reversed
                // transaction, which share an ID, from causing a duplicate-key exception. The
                // first entry's terminal is kept. Only transactions loaded by this run can be
                // found as levy sources.
                mTransactionPOSTerminalIDs = mAllTransactions
                    .Where(t => !string.IsNullOrEmpty(t.POSTerminalIDs) && t.TransactionID > 0)
                    .GroupBy(t => t.TransactionID)
                    .ToDictionary(g => g.Key, g => g.First().POSTerminalIDs);

                // Revenue group per transaction, from the terminal join, again taking the first
                // entry per ID. Used when a levy's revenue centre is judged through its source
                // transaction.
                mTransactionRevGroups = mAllTransactions
                    .Where(t => t.TermRevGroup > 0 && t.TransactionID > 0)
                    .GroupBy(t => t.TransactionID)
                    .ToDictionary(g => g.Key, g => g.First().TermRevGroup);
            }

            /// <summary>
            /// Builds one TranItem per row, except that a transaction recorded and reversed inside
            /// the recon range yields two. A load failure is logged and rethrown.
            /// </summary>
            private async Task<List<TranItem>> loadAllTransactions()
            {
                var lItems = new List<TranItem>();

                // Columns are read by position below: 0 reversing recon ID, 1–2 product name and
                // comment, 3 reservation, 4–6 dates, 7–9 amounts, 10 transaction ID, 11 recording
                // recon ID, 26–29 conference flags of the target and source reservations, 30
                // terminal revenue group. The terminal join uses POSTerminalIDs when it is
                // non-empty, otherwise TerminalID.
                string lFrom = @"SELECT T.Reversed_SalesReconID ,P.Name ,T.Comments ,T.ReservationID ,T.DateEffective ,T.BankDate ,T.DateCreated ,ISNULL(T.Amount, 0) AS Amount
                                ,ISNULL(T.Tax1, 0) AS Tax1 ,ISNULL(T.Tax1Perc, 0) AS Tax1Perc ,T.TransactionID ,T.SalesReconID ,ISNULL(P.ProductTypeID, 0)
                                ,T.LevyID ,T.ExpenseTypeID ,T.PaymentTypeID ,T.PosTabID ,T.AccountID ,T.MainCategoryID ,T.Cancel_TransactionID ,T.ConsumedIndicator
                                ,T.TransferedFrom_ReservationID ,T.ProductID ,T.LevySource_TransactionID
                                ,T.POSTerminalIDs ,T.TerminalID ,ResTo.IsConference ,ResTo.IsConfRoom ,ResFrom.IsConference ,ResFrom.IsConfRoom ,PSDT.RevGroup
                              FROM SdTransactions AS T WITH (NOLOCK)
                              LEFT OUTER JOIN SdlProducts AS P WITH (NOLOCK) ON T.ProductID = P.ProductID 
                              LEFT JOIN SdReservations ResTo WITH (NOLOCK) ON ResTo.ReservationID = T.ReservationID 
                              LEFT JOIN SdReservations ResFrom WITH (NOLOCK) ON ResFrom.ReservationID = T.TransferedFrom_ReservationID
                              LEFT JOIN SdPOSTerminals PSDT WITH (NOLOCK) ON PSDT.TerminalNo = CASE WHEN T.POSTerminalIDs IS NOT NULL AND T.POSTerminalIDs <> '' THEN T.POSTerminalIDs ELSE T.TerminalID END";

                string query;

                if (mParameters.FromID > 0 || mParameters.FromID == -2)
                {
                    // Picks rows recorded or reversed within the range, so reversals of older
                    // postings are included.
                    query = lFrom + @" WHERE ((T.SalesReconID >= @FromID AND T.SalesReconID <= @ToID) OR (T.Reversed_SalesReconID >= @FromID AND T.Reversed_SalesReconID <= @ToID))";
                    // Because "Reversed_SalesReconID" contains "SalesReconID", the first Replace
                    // already rewrites both column names, in the WHERE clause and in the select
                    // list. In month-end mode, columns 0 and 11 then carry month-end IDs.
                    if (!mParameters.IsDayEnd) query = query.Replace("SalesReconID", "MonthEndID").Replace("Reversed_SalesReconID", "Reversed_MonthEndID");
                }
                else
                {
                    query = lFrom + @" WHERE ";

                    // PayByEff filters every row by effective date. Otherwise only non-payments
                    // use effective date and payments use bank date.
                    if (mParameters.PayByEff)
                    {
                        query += " T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate";
                    }
                    else
                    {
                        // non-payments by effective date, payments by bank date
                        query += " ((T.PaymentTypeID IS NULL AND T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate)";
                        query += " OR (T.PaymentTypeID IS NOT NULL AND T.BankDate >= @StartDate AND T.BankDate < @EndDate))";
                    }

                    // Rows carrying a Cancel_TransactionID are left out only in date-range mode;
                    // recon-range queries keep them.
                    query += " AND T.Cancel_TransactionID IS NULL"; // do not want cancellations
                }

                // Orders by product, then newest reservation first; the grouped output keeps this
                // order inside each sub-group.
                query += " ORDER BY P.Name, P.Description, T.ReservationID DESC";

                try
                {
                    using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(query);

                        if (mParameters.FromID > 0 || mParameters.FromID == -2)
                        {
                            DB.AddParameter("@FromID", DbType.Int32, mParameters.FromID, ParameterDirection.Input);
                            DB.AddParameter("@ToID", DbType.Int32, mParameters.ToID, ParameterDirection.Input);
                        }
                        else
                        {
                            // Dates are passed as the start date's date part and EndDate passed
                            // through ToEndOfDay.
                            DB.AddParameter("@StartDate", DbType.Date, mParameters.StartDate.Date, ParameterDirection.Input);
                            DB.AddParameter("@EndDate", DbType.Date, mParameters.EndDate.ToEndOfDay(), ParameterDirection.Input);
                        }

                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (SQLdta.HasRows)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // Each row starts from a zeroed struct, so any field not read
                                    // below stays 0, null or false.
                                    TranItem lItem = default(TranItem);

                                    int lReconID = await DB.SQLGetId(SQLdta, 11);
                                    int lTransactionReconID = await DB.SQLGetId(SQLdta, 0);

                                    bool lRecordedAndReversedNow = false; //Used for when both are in recon.. we need to cancel the posting..
                                    
                                    lItem.Reversed = false;

                                    if (mParameters.FromID > 0 || mParameters.FromID == -2)
                                    {
                                        // Worked cases for range 10–12. Recorded 11, reversed 12:
                                        // both in range, two rows are emitted. Recorded 8,
                                        // reversed 11: Reversed, shown negated. Recorded 11,
                                        // reversed 15: stays a normal positive row.
                                        if (lReconID >= mParameters.FromID && lReconID <= mParameters.ToID  && lTransactionReconID >= mParameters.FromID && lTransactionReconID <= mParameters.ToID)
                                        {
                                            lRecordedAndReversedNow = true;
                                        }
                                        else if (lReconID <= mParameters.ToID && lTransactionReconID >= mParameters.FromID && lTransactionReconID <= mParameters.ToID)
                                        {
                                            lItem.Reversed = true;
                                        }
                                        else if(lTransactionReconID > mParameters.ToID)
                                        {
                                            lItem.Reversed = false;
                                        }

                                      
                                    }

                                    lItem.Product = await DB.SQLGetString(SQLdta, 1);
                                    lItem.ProductDescr = await DB.SQLGetString(SQLdta, 2);

                                    var lResID = await DB.SQLGetId(SQLdta, 3);
                                    lItem.ReservationIDInt = lResID;
                                    // The string form is blank for IDs of 0 or less and is only
                                    // displayed; every section filter uses ReservationIDInt.
                                    lItem.ReservationID = lResID > 0 ? lResID.ToString() : "";

                                    lItem.EffectiveDate = await DB.SQLGetDateTime(SQLdta, 4);
                                    lItem.BankDate = await DB.SQLGetDateTime(SQLdta, 5);
                                    lItem.CaptureDate = await DB.SQLGetDateTime(SQLdta, 6);

                                    lItem.InclTax = await DB.SQLGetDecimal(SQLdta, 7);
                                    lItem.Tax = await DB.SQLGetDecimal(SQLdta, 8);
                                    lItem.TaxPerc = DBUtils.SQLGetDouble(SQLdta[9]);
                                    // Excl is derived, not read. For example, Amount 115 with Tax1
                                    // 15 gives ExclTax 100.
                                    lItem.ExclTax = lItem.InclTax - lItem.Tax;

                                    lItem.TransactionID = await DB.SQLGetId(SQLdta, 10);
                                    lItem.SalesReconID = lReconID;
                                    lItem.ProductTypeID = await DB.SQLGetId(SQLdta, 12);
                                    lItem.LevyID = await DB.SQLGetId(SQLdta, 13);
                                    lItem.ExpenseTypeID = await DB.SQLGetId(SQLdta, 14);
                                    lItem.PaymentTypeID = await DB.SQLGetId(SQLdta, 15);
                                    lItem.PosTabID = await DB.SQLGetId(SQLdta, 16);
                                    lItem.AccountID = await DB.SQLGetId(SQLdta, 17);
                                    lItem.MainCategoryID = await DB.SQLGetId(SQLdta, 18);
                                    lItem.CancelTransactionID = await DB.SQLGetId(SQLdta, 19);
                                    // NULL flags read as false, so rows without a joined
                                    // reservation count as neither conference nor conference room.
                                    lItem.ConsumedIndicator = !SQLdta.IsDBNull(20) && Convert.ToBoolean(SQLdta[20]);
                                    lItem.TransferedFrom_ReservationID = await DB.SQLGetId(SQLdta, 21);
                                    lItem.ProductID = await DB.SQLGetId(SQLdta, 22);
                                    lItem.LevySource_TransactionID = await DB.SQLGetId(SQLdta, 23);

                                    lItem.POSTerminalIDs = await DB.SQLGetString(SQLdta, 24);
                                    lItem.TerminalID = await DB.SQLGetString(SQLdta, 25);

                                    lItem.Res_IsConference = !SQLdta.IsDBNull(26) && Convert.ToBoolean(SQLdta[26]);
                                    lItem.Res_IsConfRoom = !SQLdta.IsDBNull(27) && Convert.ToBoolean(SQLdta[27]);

                                    lItem.From_IsConference = !SQLdta.IsDBNull(28) && Convert.ToBoolean(SQLdta[28]);
                                    lItem.From_IsConfRoom = !SQLdta.IsDBNull(29) && Convert.ToBoolean(SQLdta[29]);

                                    lItem.TermRevGroup = await DB.SQLGetId(SQLdta, 30);

                                    // A reversal is stored with negated amounts, so a reversed 100
                                    // sale shows as -100 and lands in the DR column.
                                    if (lItem.Reversed)
                                        lItem = negateAmounts(lItem);

                                    // Emits the original with Reversed cleared, then a negated
                                    // copy marked Reversed. Because TranItem is a struct, the
                                    // first Add keeps the positive copy unchanged. The pair nets
                                    // to zero in every total.
                                    if (lRecordedAndReversedNow)
                                    {
                                        lItem.Reversed = false;
                                        lItems.Add(lItem);
                                        lItem = negateAmounts(lItem);
                                        lItem.Reversed = true;
                                        lItems.Add(lItem);

                                    }
                                    else
                                    {
                                        lItems.Add(lItem);
                                    }
                                }
                            }

                        }
                    }
                }
                catch (Exception lException)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "Could not load transactions", lException);
                    throw new Exception("Could not load transactions", lException);
                }

                return lItems;
            }

            /// <summary>
            /// Does the transaction belong to the given POS terminal or revenue centre
            /// </summary>
            private bool matchesPosTerminal(TranItem t, SdhTerminalModel pPosTerminal, bool pUseRevGroup)
            {
                // No terminal means no terminal filter, as used by the department sections.
                if (pPosTerminal == null)
                    return true;

                // Revenue-centre matching requires a positive group on both sides of the
                // comparison.
                if (pUseRevGroup)
                    return t.TermRevGroup > 0 && t.TermRevGroup == pPosTerminal.RevGroup;

                // Exact string comparison of the terminal number against the transaction's
                // POSTerminalIDs.
                return t.POSTerminalIDs == pPosTerminal.TermNo;
            }

            /// <summary>
            /// Does the levy belong to the given POS terminal or revenue centre, judged by the levy's source transaction
            /// </summary>
            private bool matchesLevyPosTerminal(TranItem t, SdhTerminalModel pPosTerminal, bool pUseRevGroup)
            {
                // Levies are placed under a terminal by their source transaction, not by their own
                // terminal columns.
                if (pPosTerminal == null)
                    return true;

                string levySourcePOSTerminal = null;
                if (t.LevySource_TransactionID > 0)
                    mTransactionPOSTerminalIDs.TryGetValue(t.LevySource_TransactionID, out levySourcePOSTerminal);

                if (pUseRevGroup)
                {
                    int revGroup = 0;
                    // The source's revenue group is used only when a source terminal was found;
                    // otherwise the levy's own TermRevGroup decides. An ID missing from the
                    // dictionary leaves revGroup at 0, which never matches.
                    if (!string.IsNullOrEmpty(levySourcePOSTerminal) && t.LevySource_TransactionID > 0)
                        mTransactionRevGroups.TryGetValue(t.LevySource_TransactionID, out revGroup);
                    else
                        revGroup = t.TermRevGroup;

                    return revGroup > 0 && revGroup == pPosTerminal.RevGroup;
                }

                // Without a source terminal this compares null with TermNo. The callers have
                // already returned null for empty TermNo, so such levies are not placed under a
                // terminal.
                return levySourcePOSTerminal == pPosTerminal.TermNo;
            }

            /// <summary>
            /// Works on the struct copy passed in and returns it, so the caller must use the return
            /// value; the original in mAllTransactions is untouched.
            /// </summary>
            private TranItem negateAmounts(TranItem pItem)
            {
                pItem.InclTax = -pItem.InclTax;
                pItem.Tax = -pItem.Tax;
                pItem.ExclTax = -pItem.ExclTax;
                return pItem;
            }

            // --- Data retrieval methods ---

            internal Task<List<SummaryTranItem>> GetRoomSales(DepartmentSection pSection)
            {
                // Accommodation and Conference keep only product types of their own kind. No
                // reservation, POS or account filter is applied; transactions are matched by
                // product type alone.
                var result = new List<SummaryTranItem>();

                foreach (var PT in mProductTypes)
                {
                    if (pSection == DepartmentSection.Accommodation && PT.ProductTypeType != ProductTypeTypes.Accommodation) continue;
                    if (pSection == DepartmentSection.Conference && PT.ProductTypeType != ProductTypeTypes.Conference) continue;

                    // A transaction belongs to a product type through MainCategoryID when that is
                    // set (> 0), otherwise through its own ProductTypeID. This rule recurs in
                    // every product-based query.
                    var lLst = mAllTransactions.Where(t =>
                        (t.MainCategoryID <= 0 && t.ProductTypeID == PT.ProductTypeID) ||
                        (t.MainCategoryID > 0 && t.MainCategoryID == PT.ProductTypeID)).ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(PT.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetExtras(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false, bool pPostedFromPOS = false)
            {
                // With a terminal, a missing revenue group or terminal number makes the query
                // return null, which the print helpers treat as nothing to print.
                if (pPosTerminal != null)
                {
                    if (pUseRevGroup && pPosTerminal.RevGroup <= 0) return Task.FromResult<List<SummaryTranItem>>(null);
                    if (!pUseRevGroup && string.IsNullOrEmpty(pPosTerminal.TermNo)) return Task.FromResult<List<SummaryTranItem>>(null);
                }

                var result = new List<SummaryTranItem>();

                foreach (var PT in mProductTypes)
                {
                    if (PT.ProductTypeType != ProductTypeTypes.Extras) continue;

                    Func<TranItem, bool> sectionFilter;
                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool isConf = pSection == DepartmentSection.Conference;
                            // Department extras are those transferred from another reservation,
                            // classed by the source reservation's conference and conference-room
                            // flags, and never on a POS tab.
                            sectionFilter = isConf
                                ? (Func<TranItem, bool>)(t => t.TransferedFrom_ReservationID > 0 && (t.From_IsConference || t.From_IsConfRoom) && t.PosTabID <= 0)
                                : (t => t.TransferedFrom_ReservationID > 0 && !t.From_IsConference && !t.From_IsConfRoom && t.PosTabID <= 0);
                            break;
                        case DepartmentSection.Debtors:
                            sectionFilter = t =>
                                t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID <= 0;
                            break;
                        case DepartmentSection.POS:
                            // POS extras split into casual (on a tab with no reservation or
                            // account) and posted (on a tab with a reservation or account), chosen
                            // by pPostedFromPOS.
                            sectionFilter = pPostedFromPOS
                                ? (Func<TranItem, bool>)(t => t.PosTabID > 0 && (t.ReservationIDInt > 0 || t.AccountID > 0))
                                : (t => t.PosTabID > 0 && t.ReservationIDInt <= 0 && t.AccountID <= 0);
                            break;
                        default:
                            continue;
                    }

                    var lLst = mAllTransactions.Where(t =>
                            t.ProductID != 3 && // cancellation fees are listed separately
                            ((t.MainCategoryID <= 0 && t.ProductTypeID == PT.ProductTypeID) ||
                           (t.MainCategoryID > 0 && t.MainCategoryID == PT.ProductTypeID)) &&
                           sectionFilter(t) &&
                           matchesPosTerminal(t, pPosTerminal, pUseRevGroup))
                        .ToList();

                    // Negation runs after filtering, on struct copies produced by Select, so only
                    // this result carries the flipped signs.
                    if (InvertAmounts)
                        lLst = lLst.Select(t => negateAmounts(t)).ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(PT.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            /// <summary>
            /// Consumed extras on a reservation or account. The POS section has no case and always
            /// gets an empty list.
            /// </summary>
            internal Task<List<SummaryTranItem>> GetSwoppedInPOS(DepartmentSection pSection, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
            {
                if (pPosTerminal != null)
                {
                    if (pUseRevGroup && pPosTerminal.RevGroup <= 0) return Task.FromResult<List<SummaryTranItem>>(null);
                    if (!pUseRevGroup && string.IsNullOrEmpty(pPosTerminal.TermNo)) return Task.FromResult<List<SummaryTranItem>>(null);
                }

                var result = new List<SummaryTranItem>();

                foreach (var PT in mProductTypes)
                {
                    if (PT.ProductTypeType != ProductTypeTypes.Extras) continue;

                    Func<TranItem, bool> sectionFilter;
                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:

                            bool isConf = pSection == DepartmentSection.Conference;
                            // Only Res_IsConference is compared here; Res_IsConfRoom is not
                            // checked, unlike the transferred-extras filter. There is also no
                            // POS-tab condition for departments.
                            sectionFilter = t =>
                                t.ReservationIDInt > 0 && (t.Res_IsConference == isConf) && t.ConsumedIndicator; 
                            break;

                        case DepartmentSection.Debtors:

                            sectionFilter = t =>
                                t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID > 0 && t.ConsumedIndicator; 
                            break;
                        default:
                            continue;
                    }

                    var lLst = mAllTransactions.Where(t =>
                            ((t.MainCategoryID <= 0 && t.ProductTypeID == PT.ProductTypeID) ||
                           (t.MainCategoryID > 0 && t.MainCategoryID == PT.ProductTypeID)) &&
                           sectionFilter(t) &&
                           matchesPosTerminal(t, pPosTerminal, pUseRevGroup)).ToList();

                    if (InvertAmounts)
                        lLst = lLst.Select(t => negateAmounts(t)).ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(PT.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetPosSalesPostedTo(DepartmentSection pSection, SdhTerminalModel pPosTerminal, bool pUseRevGroup)
            {
                if (pPosTerminal != null)
                {
                    if (pUseRevGroup && pPosTerminal.RevGroup <= 0) return Task.FromResult<List<SummaryTranItem>>(null);
                    if (!pUseRevGroup && string.IsNullOrEmpty(pPosTerminal.TermNo)) return Task.FromResult<List<SummaryTranItem>>(null);
                }

                var result = new List<SummaryTranItem>();

                foreach (var PT in mProductTypes)
                {
                    if (PT.ProductTypeType != ProductTypeTypes.Extras) continue;

                    Func<TranItem, bool> sectionFilter;
                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:

                            bool isConf = pSection == DepartmentSection.Conference;
                            sectionFilter = t =>
                                t.ReservationIDInt > 0 && (t.Res_IsConference == isConf) && t.PosTabID > 0;
                            break;

                        case DepartmentSection.Debtors:

                            sectionFilter = t =>
                                t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID > 0;
                            break;
                        default:
                            continue;
                    }

                    // Extras posted from a POS tab. For MainCategoryID rows, consumed items are
                    // skipped, which keeps them out of this list and in the swopped-in list.
                    var lLst = mAllTransactions.Where(t =>
                            t.ProductID != 3 && // cancellation fees are listed separately
                            ((t.MainCategoryID <= 0 && t.ProductTypeID == PT.ProductTypeID) ||
                           (t.MainCategoryID > 0 && t.MainCategoryID == PT.ProductTypeID && !t.ConsumedIndicator)) &&
                           sectionFilter(t) &&
                           matchesPosTerminal(t, pPosTerminal, pUseRevGroup)).ToList();

                    if (InvertAmounts)
                        lLst = lLst.Select(t => negateAmounts(t)).ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(PT.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetLevies(DepartmentSection pSection, SdhTerminalModel pPosTerminal, bool pUseRevGroup, bool pPostedFromPOS = false)
            {
                if (pPosTerminal != null)
                {
                    if (pUseRevGroup && pPosTerminal.RevGroup <= 0) return Task.FromResult<List<SummaryTranItem>>(null);
                    if (!pUseRevGroup && string.IsNullOrEmpty(pPosTerminal.TermNo)) return Task.FromResult<List<SummaryTranItem>>(null);
                }

                var result = new List<SummaryTranItem>();

                // One sub-group per levy definition, matched on LevyID. Terminal placement goes
                // through matchesLevyPosTerminal instead of matchesPosTerminal.
                foreach (var L in mLevies)
                {
                    Func<TranItem, bool> sectionFilter;
                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool isConf = pSection == DepartmentSection.Conference;
                            // Department levies are those on a reservation of the right conference
                            // kind and not on a POS tab; POS-tab levies are handled by the POS
                            // cases.
                            sectionFilter = t =>
                                t.PosTabID <= 0 && t.ReservationIDInt > 0 && t.Res_IsConference == isConf;
                            break;
                        case DepartmentSection.Debtors:
                            sectionFilter = t =>
                                t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID <= 0 ;
                            break;
                        case DepartmentSection.POS:
                            sectionFilter = pPostedFromPOS
                                ? (Func<TranItem, bool>)(t => t.PosTabID > 0 && (t.ReservationIDInt > 0 || t.AccountID > 0))
                                : (t => t.PosTabID > 0 && t.ReservationIDInt <= 0 && t.AccountID <= 0);
                            break;
                        default:
                            continue;
                    }

                    var lLst = mAllTransactions.Where(t =>
                            t.LevyID > 0 &&
                            t.LevyID == L.mLevyID &&
                            sectionFilter(t) &&
                            matchesLevyPosTerminal(t, pPosTerminal, pUseRevGroup))
                        .ToList();

                    if (InvertAmounts)
                        lLst = lLst.Select(t => negateAmounts(t)).ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(L.mName, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetCancellationFees(DepartmentSection pSection)
            {
                Func<TranItem, bool> sectionFilter;
                switch (pSection)
                {
                    case DepartmentSection.Accommodation:
                    case DepartmentSection.Conference:
                        bool isConf = pSection == DepartmentSection.Conference;
                        sectionFilter = t =>
                            t.PosTabID <= 0 && t.ReservationIDInt > 0 && t.Res_IsConference == isConf;
                        break;
                    case DepartmentSection.Debtors:
                        sectionFilter = t =>
                            t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID <= 0;
                        break;
                    default:
                        return Task.FromResult(new List<SummaryTranItem>());
                }

                // Cancellation fees are identified by product ID 3 alone and grouped under that
                // product's name. A single unsorted sub-group is returned, or an empty list.
                var lLst = mAllTransactions.Where(t =>
                        t.ProductID == 3 && sectionFilter(t))
                                 .ToList();

                var result = new List<SummaryTranItem>();
                if (lLst.Count > 0)
                    result.Add(new SummaryTranItem(BelraBex.SdhProduct.GetProductName(3), lLst));

                return Task.FromResult(result);
            }

            internal Task<List<SummaryTranItem>> GetExpenses(DepartmentSection pSection, bool pPostedTo, int pExpenseTypeID, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
            {
                if (pPosTerminal != null)
                {
                    if (pUseRevGroup && pPosTerminal.RevGroup <= 0) return Task.FromResult<List<SummaryTranItem>>(null);
                    if (!pUseRevGroup && string.IsNullOrEmpty(pPosTerminal.TermNo)) return Task.FromResult<List<SummaryTranItem>>(null);
                }

                // These two expense types are printed by their own calls, so the "all types" query
                // (ID ≤ 0) skips them to avoid listing them twice.
                var gratuityOrCommsTypeIds = new List<int> { 26, 6 };
                var result = new List<SummaryTranItem>();

                foreach (var E in mExpenseTypes)
                {
                    // Expense types flagged ShowAsRefund are never returned by this method,
                    // whatever ID is asked for.
                    if (E.ShowAsRefund) continue;

                    if (pExpenseTypeID > 0)
                    {
                        if (E.ExpenseTypeID != pExpenseTypeID) continue;
                    }
                    else
                    {
                        if (gratuityOrCommsTypeIds.Contains(E.ExpenseTypeID)) continue; // printed separately
                    }

                    Func<TranItem, bool> sectionFilter;
                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool isConf = pSection == DepartmentSection.Conference;
                            // pPostedTo picks POS-tab rows (posted from a POS) versus non-tab rows
                            // within the same department.
                            sectionFilter = pPostedTo
                                ? (Func<TranItem, bool>)(t => t.ReservationIDInt > 0 && t.Res_IsConference == isConf && t.PosTabID > 0)
                                : (t => t.ReservationIDInt > 0 && t.Res_IsConference == isConf && t.PosTabID <= 0);
                            break;

                        case DepartmentSection.Debtors:
                            sectionFilter = pPostedTo 
                                ? (Func<TranItem, bool>)(t => t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID > 0)
                                : t => t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID <= 0;
                            break;

                        case DepartmentSection.POS:
                            sectionFilter = pPostedTo
                                ? (Func<TranItem, bool>)(t => t.PosTabID > 0 && (t.ReservationIDInt > 0 || t.AccountID > 0))
                                : (t => t.PosTabID > 0 && t.ReservationIDInt <= 0 && t.AccountID <= 0); 
                            break;

                        default: continue;
                    }

                    var lLst = mAllTransactions.Where(t => t.ExpenseTypeID == E.ExpenseTypeID && sectionFilter(t) && matchesPosTerminal(t, pPosTerminal, pUseRevGroup)).ToList();

                    if (InvertAmounts)
                        lLst = lLst.Select(t => negateAmounts(t)).ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(E.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetPayments(DepartmentSection pSection, bool pPostedTo, int pPaymentTypeID, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
            {
                if (pPosTerminal != null)
                {
                    if (pUseRevGroup && pPosTerminal.RevGroup <= 0) return Task.FromResult<List<SummaryTranItem>>(null);
                    if (!pUseRevGroup && string.IsNullOrEmpty(pPosTerminal.TermNo)) return Task.FromResult<List<SummaryTranItem>>(null);
                }

                var result = new List<SummaryTranItem>();

                foreach (var P in mPayments)
                {
                    if (P.ShowAsRefund) continue;
                    // Types flagged as refunds are left to GetRefunds. A positive ID limits the
                    // result to one payment type.
                    if (pPaymentTypeID > 0 && P.PaymentTypeID != pPaymentTypeID) continue;

                    Func<TranItem, bool> sectionFilter;
                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool isConf = pSection == DepartmentSection.Conference;
                            sectionFilter = pPostedTo
                                ? (Func<TranItem, bool>)(t => t.ReservationIDInt > 0 && t.Res_IsConference == isConf && t.PosTabID > 0)
                                : (t => t.ReservationIDInt > 0 && t.Res_IsConference == isConf && t.PosTabID <= 0);
                            break;

                        case DepartmentSection.Debtors:
                            sectionFilter = pPostedTo
                                ? (Func<TranItem, bool>)(t => t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID > 0)
                                : t => t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID <= 0;
                            break;

                        case DepartmentSection.POS:
                            sectionFilter = pPostedTo
                                ? (Func<TranItem, bool>)(t => t.PosTabID > 0 && (t.AccountID > 0 || t.ReservationIDInt > 0))
                                : (t => t.PosTabID > 0 && t.AccountID <= 0 && t.ReservationIDInt <= 0);
                            break;

                        default: continue;
                    }

                    var lLst = mAllTransactions.Where(t => t.PaymentTypeID == P.PaymentTypeID && sectionFilter(t) && matchesPosTerminal(t, pPosTerminal, pUseRevGroup)).ToList();

                    if (InvertAmounts)
                        lLst = lLst.Select(t => negateAmounts(t)).ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(P.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetRefunds(DepartmentSection pSection, bool pPostedTo, SdhTerminalModel pPosTerminal = null, bool pUseRevGroup = false)
            {
                if (pPosTerminal != null)
                {
                    if (pUseRevGroup && pPosTerminal.RevGroup <= 0) return Task.FromResult<List<SummaryTranItem>>(null);
                    if (!pUseRevGroup && string.IsNullOrEmpty(pPosTerminal.TermNo)) return Task.FromResult<List<SummaryTranItem>>(null);
                }

                var result = new List<SummaryTranItem>();

                foreach (var P in mPayments)
                {
                    // The inverse of GetPayments: only payment types flagged ShowAsRefund, with
                    // the same department and POS filters.
                    if (!P.ShowAsRefund) continue;
                    Func<TranItem, bool> sectionFilter;
                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool isConf = pSection == DepartmentSection.Conference;
                            sectionFilter = pPostedTo
                                ? (Func<TranItem, bool>)(t => t.ReservationIDInt > 0 && t.Res_IsConference == isConf && t.PosTabID > 0)
                                : (t => t.ReservationIDInt > 0 && t.Res_IsConference == isConf && t.PosTabID <= 0);
                            break;

                        case DepartmentSection.Debtors:
                            sectionFilter = pPostedTo
                                ? (Func<TranItem, bool>)(t => t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID > 0)
                                : t => t.AccountID > 0 && t.ReservationIDInt <= 0 && t.PosTabID <= 0;
                            break;

                        case DepartmentSection.POS:
                            sectionFilter = pPostedTo
                                ? (Func<TranItem, bool>)(t => t.PosTabID > 0 && (t.ReservationIDInt > 0 || t.AccountID > 0))
                                : (t => t.PosTabID > 0 && t.ReservationIDInt <= 0 && t.AccountID <= 0);
                            break;

                        default: continue;
                    }

                    var lLst = mAllTransactions.Where(t => t.PaymentTypeID == P.PaymentTypeID && sectionFilter(t) && matchesPosTerminal(t, pPosTerminal, pUseRevGroup)).ToList();

                    if (InvertAmounts)
                        lLst = lLst.Select(t => negateAmounts(t)).ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(P.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetOtherExtras()
            {
                var result = new List<SummaryTranItem>();

                foreach (var PT in mProductTypes)
                {
                    if (PT.ProductTypeType != ProductTypeTypes.Extras) continue;

                    // Other means no reservation, no account and no POS tab. Cancellation-fee rows
                    // are still left out here.
                    var lLst = mAllTransactions.Where(t =>
                            t.ReservationIDInt <= 0 && t.AccountID <= 0 && t.PosTabID <= 0 &&
                            t.ProductID != 3 && // cancellation fees are listed separately
                            ((t.MainCategoryID <= 0 && t.ProductTypeID == PT.ProductTypeID) ||
                           (t.MainCategoryID > 0 && t.MainCategoryID == PT.ProductTypeID)))
                        .ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(PT.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetOtherLevies()
            {
                var result = new List<SummaryTranItem>();

                foreach (var L in mLevies)
                {
                    var lLst = mAllTransactions.Where(t =>
                            t.ReservationIDInt <= 0 && t.AccountID <= 0 && t.PosTabID <= 0 &&
                            t.LevyID > 0 &&
                            t.LevyID == L.mLevyID)
                        .ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(L.mName, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetOtherExpenses()
            {
                var result = new List<SummaryTranItem>();

                foreach (var E in mExpenseTypes)
                {
                    // Unlike GetExpenses, every expense type is scanned, including refund-flagged
                    // types and the two printed separately elsewhere.
                    var lLst = mAllTransactions.Where(t =>
                            t.ReservationIDInt <= 0 && t.AccountID <= 0 && t.PosTabID <= 0 &&
                            t.ExpenseTypeID == E.ExpenseTypeID)
                        .ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(E.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            internal Task<List<SummaryTranItem>> GetOtherPayments()
            {
                var result = new List<SummaryTranItem>();

                foreach (var P in mPayments)
                {
                    var lLst = mAllTransactions.Where(t =>
                            t.ReservationIDInt <= 0 && t.AccountID <= 0 && t.PosTabID <= 0 &&
                            t.PaymentTypeID == P.PaymentTypeID)
                        .ToList();

                    if (lLst.Count > 0)
                        result.Add(new SummaryTranItem(P.Name, lLst));
                }

                return Task.FromResult(result.OrderBy(s => s.Header).ToList());
            }

            /// <summary>
            /// One sub-group: a heading and its transactions. The totals are computed once at
            /// construction, so later changes to the list are not reflected in them.
            /// </summary>
            public class SummaryTranItem
            {
                public string Header;
                public List<TranItem> Transactions;

                public decimal TotalExclTax;
                public decimal TotalTax;
                public decimal TotalInclTax;
                public double TotalTaxPerc;

                public SummaryTranItem(string pHeader, List<TranItem> pTransactions)
                {
                    Header = pHeader;
                    Transactions = pTransactions;

                    // Totals start at zero and stay zero for a null or empty list; TotalTaxPerc is
                    // never summed.
                    TotalExclTax = TotalTax = TotalInclTax = 0;
                    TotalTaxPerc = 0;

                    if (Transactions != null && Transactions.Count > 0)
                    {
                        foreach (var t in Transactions)
                        {
                            TotalExclTax += t.ExclTax;
                            TotalTax += t.Tax;
                            TotalInclTax += t.InclTax;
                        }
                    }
                }
            }

            /// <summary>
            /// A value type, so every assignment, Select or method argument makes a copy. That is
            /// what lets negateAmounts flip signs without touching mAllTransactions.
            /// </summary>
            public struct TranItem
            {
                public bool Reversed;
                public string Product;
                public string ProductDescr;
                public string ReservationID;
                public DateTime EffectiveDate;
                public DateTime BankDate;
                public DateTime CaptureDate;
                public decimal ExclTax;
                public decimal Tax;
                public decimal InclTax;
                public double TaxPerc;
                public int TransactionID;
                public int SalesReconID;
                public int ProductID;
                public int ProductTypeID;
                public int LevyID;
                public int ExpenseTypeID;
                public int PaymentTypeID;
                public int PosTabID;
                public int AccountID;
                public int MainCategoryID;
                public int CancelTransactionID;
                public int ReservationIDInt;
                public int TransferedFrom_ReservationID;
                public bool ConsumedIndicator;
                public bool Res_IsConference;
                public bool Res_IsConfRoom;
                public bool From_IsConference;
                public bool From_IsConfRoom;
                public int LevySource_TransactionID;
                public string POSTerminalIDs;
                public string TerminalID;
                public int TermRevGroup;
            }
        }

        #endregion

        #region Report Enums/Structs

        /// <summary>
        /// Member names are printed as section headings through ToString and string interpolation,
        /// so renaming a member changes the report text.
        /// </summary>
        public enum DepartmentSection
        {
            Accommodation = 0,
            Conference = 1,
            Debtors = 2,
            POS = 3
        }

        /// <summary>
        /// FromID &gt; 0, or -2, selects recon mode throughout; any other FromID means date mode.
        /// IsDayEnd chooses the recon tables and labels, and PayByEff matters only in date mode.
        /// </summary>
        public struct Parameters
        {
            public int FromID;
            public int ToID;
            public bool IsDayEnd;
            public DateTime StartDate;
            public DateTime EndDate;
            public bool PayByEff;
        }

        #endregion
    }
}
