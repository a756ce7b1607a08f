/*
 * Builds the month-end report of debtor payments and expenses that have not been allocated to
 * invoices. It fetches the unallocated items from GarletorMonthEnds and writes them into a
 * ClosedXML worksheet wrapper: first a bold heading row with a format for each column, then one
 * row per item, then a bold totals row. The finished sheet, with a header, a description and
 * today's date as both start and end, goes to Converter.ConvertFromExcel, and the ReportModel it
 * produces is returned.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Infrastructure.Common.Utilities;
using ExcelNumberFormat;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Month_End {
    public class MonthEndOutstandingAllocations {

        #region "Fields and Properties"

        /// <summary>
        /// Worksheet being built; a new one replaces it at the start of each report call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor; starts at 1 and advances as cells are written.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Row cursor; starts at 1 and moves down one row per heading or item.
        /// </summary>
        private int mRow = 1;

        #endregion

        #region "Report Specific Methods"

        /// <summary>
        /// Running sums of the unallocated and received amounts build up while the rows are
        /// written, so the totals row needs no second pass over the data.
        /// </summary>
        public async Task<ReportModel> GetMonthOutstandingAllocationsReport() {
            //reset props
            mExcelView = new ClosedXML("All Outstanding Debtor Allocations");
            var jsonCriteria = new List<string> {
                "This report will display all payments and expenses that have been recorded on a debtor account and not allocated to invoices."
            };
            var data = await GarletorMonthEnds.GetUnallocatedPaymentsOrExpenses();
            decimal mTotalUnAllocated = 0; decimal mTotalReceived = 0;

            #region Column Headings
            // The seven headings fill columns 1 to 7 of row 1; afterwards mCol is 8 and mRow is 2,
            // so the first item lands on row 2.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Company Name");
            mCol += 1;
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Bank Date");
            mCol += 1;
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Date Effective");
            mCol += 1;
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Date Created");
            mCol += 1;
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 35);
            mExcelView.setCellValue(mRow, mCol, "Comments");
            mCol += 1;
            // Both amount columns take the wrapper's currency format and right alignment, which
            // also covers the totals written beneath them.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Unallocated Amount");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mCol += 1;
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Total Amount Received");
            mCol += 1;
            mRow += 1;
            #endregion

            foreach (var line in data) {
                // Each item restarts at column 1; the post-increments place its seven values in
                // the same order as the headings.
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, line.CompanyName);
                mExcelView.setCellValue(mRow, mCol++, line.BankDate.ToString());
                mExcelView.setCellValue(mRow, mCol++, line.DateEffective.ToString());
                mExcelView.setCellValue(mRow, mCol++, line.DateCreated.ToString());
                mExcelView.setCellValue(mRow, mCol++, line.Comments);
                mExcelView.setCellValue(mRow, mCol++, line.UnallocatedAmount);
                mExcelView.setCellValue(mRow, mCol++, line.TotalAmountReceived);
                mTotalUnAllocated += line.UnallocatedAmount;
                mTotalReceived += line.TotalAmountReceived;
                mRow += 1;
            }

            // totals row
            mCol = 5; mExcelView.setRowFontBold(mRow);
            // The column was just set to 5, the Comments column, so this label sits beside the
            // amount columns 6 and 7. With no items, this is row 2 and both totals are 0.
            mExcelView.setCellValue(mRow, mCol++, "Totals :");
            mExcelView.setCellValue(mRow, mCol++, mTotalUnAllocated);
            mExcelView.setCellValue(mRow, mCol++, mTotalReceived);


            // The report has no date range of its own, so the current date fills both ends.
            return Converter.ConvertFromExcel(
                pExcelView: mExcelView,
                pHeader: "All Outstanding Debtor Allocations",
                pDescriptions: jsonCriteria,
                pStartDate: Methods.GetCurrentDate(),
                pEndDate: Methods.GetCurrentDate()
                );
        }

        #endregion

    }
}
