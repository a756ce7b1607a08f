/*
 * Builds a single-day revenue-centre income report. It runs the stored procedure CalcBudgets for
 * one revenue ID and date, writes the rows through a ClosedXML sheet object and hands that object
 * to ReportConverter to produce a ReportModel. A seven-column header row is written first, then
 * each returned row whose day plus month-to-date amount is non-zero becomes a detail row. Rows are
 * grouped by consecutive revenue centre name: each change of name closes the previous centre with
 * a total row and three budget lines. After the last row a final centre block and a grand total
 * block are written. The row and column cursors and the sheet object are instance fields, so each
 * call resets them and overlapping calls on one instance would share them.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Revenue {
    /// <summary>
    /// Revenue Centre income compared to budgets
    /// </summary>
    public class RevenueCompare {
        #region Members
        /// <summary>
        /// Current column cursor, 1-based; header and detail writing advance it with
        /// post-increment, so each call formats or fills the column before moving on.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Current row cursor, 1-based; it only moves forward, and every block below derives its
        /// row positions from it.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Sheet being built for the current call; replaced at the start of each report and passed
        /// to the converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        #endregion

        /// <summary>
        /// Build report
        /// </summary>
        /// <returns></returns>
        public async Task<ReportModel> GetRevenueCompareReport(int pRevenueID, DateTime pStartDate) {
            // Create Excel report
            mExcelView = new ClosedXML("Revenue Centre Income vs Budgets");

            // Reset so a second call on the same instance starts writing at the top-left cell
            // again.
            mRow = mCol = 1;

            // Set up description
            List<string> description = new List<string> {
                "This report produces an income analysis by revenue centre for a specific day as well as month-to date and year-to-date and compares it to the budgeted income for the month and year.",
                "The budget figures are taken from the budget data captured."
            };


            // Build column headers
            mRow = mCol = 1;
            // Row 1 holds the seven headers; width and alignment are set for each column before
            // its header text is written, with columns 1–4 left-aligned and 5–7 right-aligned.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Revenue Centre Name");
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "GL Code");
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "TerminalID");


            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Currency format applies to the whole column (columns 5–7), which later receive both
            // detail amounts written as "0.00" strings and decimal totals.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Day");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Month to Date Actual");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Year Actual");


            // Build reported data
            mRow++;
            // Data starts on row 2, directly under the header.
            mCol = 1;
            int passedRevID = pRevenueID;
            try {
                string tempRevName = "";
                // Pass parameters
                List<Infrastructure.Common.Structs.DBParam> prms = new List<Infrastructure.Common.Structs.DBParam> {
                    new Infrastructure.Common.Structs.DBParam { Name = "@RevID", DBType = DbType.Int32, Value = passedRevID },
                    new Infrastructure.Common.Structs.DBParam { Name = "@ReportEnd", DBType = DbType.DateTime, Value = pStartDate.Date },
                };

                DataTable dt;
                // Run the stored procedure
                using (DataSet ds = await HelperClass.GetDataSetStoredProcedure2("CalcBudgets", prms)) {
                    // The first table of the returned set is kept; its column positions 0–3 and
                    // 5–9 are read below, and position 4 is never read.
                    dt = HelperClass.GetDataSetTable(ds);
                }

                // Summary Totals
                decimal sDay = 0, sMTD = 0, sMTDBud = 0, sMTDTotal = 0, sYrBud = 0, sYrTotal = 0;

                // Revenue Centre Totals
                string tempRevCode = "";
                // Per-centre running totals, reset after each centre's block is written; the
                // s-prefixed totals above sum them across centres.
                decimal rDay = 0, rMTD = 0, rMTDBud = 0, rMTDTotal = 0, rYrBud = 0, rYrTotal = 0;

                int col1Ptr = 1;
                int col2Ptr = 4, col3Ptr = 5, col4Ptr = 6, col5Ptr = 7;
                int col6Ptr = 7, col7Ptr = 7, col8Ptr = 7;

                int SumLab = 4;
                // SumCol3 to SumCol6 all map to column 7, so every budget and variance figure
                // lands in the last column, beside labels written in column 6.
                int SumCol1 = 5, SumCol2 = 6, SumCol3 = 7, SumCol4 = 7, SumCol5 = 7, SumCol6 = 7;

                // False until the first centre name is seen, so the first name change opens a
                // block without closing one.
                bool newRev = false;
                // First detail row of the centre currently being written; used as the start of
                // each outline group.
                int revStart = mRow;
                // Counts name changes; it is 1 on the first change, so it is at least 2 whenever a
                // previous block is being closed.
                int revCount = 0;

                foreach (DataRow row in dt.Rows) {
                    mCol = 1;
                    // Revcentre Header Changed
                    string thisRevName = DBUtils.SQLObjectGetString(row[0]) == "" ? "< None >" : DBUtils.SQLObjectGetString(row[0]).Trim();
                    // Centres are detected by comparing with the previous row only, so a name that
                    // reappears after another name starts a second block with its own totals.
                    if (thisRevName != tempRevName) {
                        revCount++;
                        if (newRev) {
                            // Groups the finished centre's detail rows, from revStart up to the
                            // row just before its total.
                            mExcelView.group(revStart, mRow - 1);
                            revStart = mRow;

                            // Total
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellAlignment(mRow, col1Ptr, XLDrawingHorizontalAlignment.Left);
                            // Column 1 of the total row gets the raw, untrimmed name of the last
                            // row read, not thisRevName; an empty name stays blank here although
                            // its details show "< None >".
                            mExcelView.setCellValue(mRow, col1Ptr, tempRevCode);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellAlignment(mRow, SumLab, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, SumLab, "Total");
                            mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, SumCol1, rDay);
                            mExcelView.setCellAlignment(mRow, SumCol2, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, SumCol2, rMTD);
                            mExcelView.setCellAlignment(mRow, SumCol4, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, SumCol4, rMTDTotal);

                            mRow++;
                            mCol = 1;
                            // Leaves one blank row between the total row and the budget lines.
                            mRow++;

                            mExcelView.setCellValue(mRow, SumCol2, "Month to Date Budget");
                            mExcelView.setCellAlignment(mRow, SumCol3, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, SumCol3, rMTDBud);
                            // Bolds the current budget line, then moves the cursor to the next
                            // one.
                            mExcelView.setRowFontBold(mRow++);
                            mCol = 1;

                            mExcelView.setCellValue(mRow, SumCol2, "Year Budget");
                            mExcelView.setCellAlignment(mRow, SumCol4, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, SumCol4, rYrBud);
                            mExcelView.setRowFontBold(mRow++);
                            mCol = 1;

                            mExcelView.setCellValue(mRow, SumCol2, "Year Variance");
                            mExcelView.setCellAlignment(mRow, SumCol5, XLDrawingHorizontalAlignment.Right);
                            // Year variance is the year budget less this centre's summed Year
                            // Actual column; e.g. a budget of 1000 and actuals of 300 and 450 give
                            // 250.
                            mExcelView.setCellValue(mRow, SumCol5, rYrBud - rMTDTotal);
                            mExcelView.setRowFontBold(mRow++);

                            mRow++;

                            // Update Summary Totals
                            sDay += rDay;
                            sMTD += rMTD;
                            sMTDBud += rMTDBud;
                            sMTDTotal += rMTDTotal;
                            sYrBud += rYrBud;
                            sYrTotal += rYrTotal;

                            // Reset Rev Totals
                            rDay = rMTD = rMTDBud = rMTDTotal = rYrBud = rYrTotal = 0;
                            // Layout example: with the total on row 10, the budget lines sit on
                            // rows 12–14 and the cursor is now 17, leaving two blank rows before
                            // the next centre.
                            mRow++;

                            // Outline whole report once we have at least two outputs
                            if (revCount > 1) {
                                // Group bounds are taken relative to the total row held in
                                // revStart (plus 2) and the new cursor (minus 6); revStart then
                                // moves to the next centre's first row.
                                mExcelView.group(revStart + 2, mRow - 6);
                                revStart = mRow;
                            } else {
                                mExcelView.group(revStart, mRow - 1);
                                revStart = mRow;
                            }
                        } else {
                            // First centre: there is nothing to close yet.
                            newRev = true;
                        }
                        tempRevName = thisRevName;
                    }

                    // Get Values
                    tempRevCode = DBUtils.SQLObjectGetString(row[0]);
                    string glCode = DBUtils.SQLObjectGetString(row[1]);
                    string descr = DBUtils.SQLObjectGetString(row[2]);
                    string termID = DBUtils.SQLObjectGetString(row[3]);
                    decimal today = DBUtils.SQLObjectGetDecimal(row[5]);
                    decimal mtd = DBUtils.SQLObjectGetDecimal(row[6]);
                    decimal budget = DBUtils.SQLObjectGetDecimal(row[7]);
                    decimal mtdTotal = DBUtils.SQLObjectGetDecimal(row[8]);
                    decimal yrTotal = DBUtils.SQLObjectGetDecimal(row[9]);
                    decimal varience = yrTotal - mtdTotal;

                    // Report if values are non-zero
                    if (today + mtd != 0) {
                        mExcelView.setCellValue(mRow, mCol++, thisRevName);
                        mExcelView.setCellValue(mRow, mCol++, glCode == "" ? "Unspecified" : glCode.Trim());
                        mExcelView.setCellValue(mRow, mCol++, descr == "" ? "Unspecified" : descr.Trim());
                        mExcelView.setCellValue(mRow, mCol++, termID);
                        // Amounts are written as text with two decimals, e.g. 12.5 becomes
                        // "12.50".
                        mExcelView.setCellValue(mRow, mCol++, today.ToString("0.00"));
                        mExcelView.setCellValue(mRow, mCol++, mtd.ToString("0.00"));
                        mExcelView.setCellValue(mRow, mCol++, mtdTotal.ToString("0.00"));

                        // Update Revenue Centre totals
                        rDay += today;
                        rMTD += mtd;
                        // Budgets are assigned, not summed, so a centre's month and year budget
                        // come from its last reported row; e.g. two rows each with budget 500 give
                        // 500, not 1000.
                        rMTDBud = budget;
                        rMTDTotal += mtdTotal;
                        rYrBud = yrTotal;
                        rYrTotal += varience;

                        // Blank for next loop
                        today = mtd = mtdTotal = varience = 0;
                        mRow++;
                    }
                }

                // Last revenue centre Total
                if (dt.Rows.Count > 0) {
                    // Groups the last centre's detail rows.
                    mExcelView.group(revStart, mRow - 1);
                    revStart = mRow;

                    // Last Revenue Centre
                    // Total
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellAlignment(mRow, col1Ptr, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, col1Ptr, tempRevCode);
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellAlignment(mRow, SumLab, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, SumLab, "Total");
                    mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol1, rDay);
                    mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol2, rMTD);
                    mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol4, rMTDTotal);

                    mRow++;
                    mCol = 1;
                    // One blank row between this total and the budget lines, as in the loop.
                    mRow++;

                    mExcelView.setCellValue(mRow, SumCol2, "Month to Date Budget");
                    mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol3, rMTDBud);
                    mExcelView.setRowFontBold(mRow++);
                    mCol = 1;

                    mExcelView.setCellValue(mRow, SumCol2, "Year Budget");
                    mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol4, rYrBud);
                    mExcelView.setRowFontBold(mRow++);
                    mCol = 1;

                    mExcelView.setCellValue(mRow, SumCol2, "Year Variance");
                    mExcelView.setCellAlignment(mRow, SumCol5, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol5, rYrBud - rMTDTotal);
                    mExcelView.setRowFontBold(mRow++);

                    // Update Summary Totals
                    sDay += rDay;
                    sMTD += rMTD;
                    sMTDBud += rMTDBud;
                    sMTDTotal += rMTDTotal;
                    sYrBud += rYrBud;
                    sYrTotal += rYrTotal;

                    // Reset Rev Totals
                    rDay = rMTD = rMTDBud = rMTDTotal = rYrBud = rYrTotal = 0;
                    // Leaves one blank row between the last centre's variance line and the grand
                    // total.
                    mRow++;

                    // Report Grand Total
                    // Total
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellAlignment(mRow, SumLab, XLDrawingHorizontalAlignment.Left);
                    // Grand totals add up the centre totals; the budget sums add each centre's
                    // last-row budget, e.g. centres with 500 and 700 give 1200.
                    mExcelView.setCellValue(mRow, SumLab, "Grand Total");
                    mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol1, sDay);
                    mExcelView.setCellAlignment(mRow, SumCol2, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol2, sMTD);
                    mExcelView.setCellAlignment(mRow, SumCol4, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol4, sMTDTotal);

                    mRow++;
                    mCol = 1;
                    mRow++;

                    mExcelView.setCellValue(mRow, SumCol2, "Month to Date Budget");
                    mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, SumCol6, sMTDBud);
                    mExcelView.setRowFontBold(mRow++);
                    mCol = 1;

                    mExcelView.setCellValue(mRow, SumCol2, "Year Budget");
                    mExcelView.setCellAlignment(mRow, SumCol1, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, col7Ptr, sYrBud);
                    mExcelView.setRowFontBold(mRow++);
                    mCol = 1;

                    mExcelView.setCellValue(mRow, SumCol2, "Year Variance");
                    mExcelView.setCellAlignment(mRow, col8Ptr, XLDrawingHorizontalAlignment.Right);
                    // Grand year variance: summed year budgets less the summed Year Actual totals.
                    mExcelView.setCellValue(mRow, col8Ptr, sYrBud - sMTDTotal);
                    // The cursor is not advanced here, as this is the last row written.
                    mExcelView.setRowFontBold(mRow);
                }

            } catch (Exception e) {
                // Any failure while fetching data or writing rows is rethrown with a fixed
                // message, keeping the original as the inner exception.
                throw new Exception("Could not run report", e);
            }

            // Convert ClosedXML to Report Model
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Revenue Centre Income vs Budgets", description, pStartDate, pStartDate);
        }
    }
}
