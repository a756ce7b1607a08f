/*
 * Builds a two-column Debtor/Balance sheet of closing balances for one day-end reconciliation and
 * turns it into a ReportModel. The one method writes a styled header row, looks up the
 * reconciliation date, and fetches account, guest and casual-sale balances for that
 * reconciliation. It then writes one row per non-zero balance in that fetched order and ends with
 * a bold total row. The sheet and the row/column cursors are instance fields reset on each call,
 * so concurrent calls on one instance would share them.
 */
namespace TorteBex.Debtors
{
    using global::ClosedXML.Excel;
    using Infrastructure.Common.Constants;
    using System;
    using Infrastructure.Common.Models;
    using TorteBex.ReportConverter;
    using Infrastructure.Common.Utilities;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using BelraBex;

    public class DebtorsClosingBalance
    {
        /// <summary>
        /// Sheet under construction; it is replaced at the start of every report call and handed to
        /// Converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based write cursors: mRow is the next row to fill, mCol the current column.
        /// </summary>
        private int mCol, mRow;

        /// <summary>
        /// Returns the converted report for pReconID; the same value also feeds the "Day-end #"
        /// line in the diag list.
        /// </summary>
        public async Task<ReportModel> DebtorsClosingBalanceReport(int pReconID)
        {
            var description = new List<string>();
            string header = "Debtors Ledger Closing Balance";

            mExcelView = new ClosedXML("Debtors Ledger Closing Balance");
            mCol = 1;
            mRow = 1;

            mCol = 1;
            // Row 1 is registered as the column header row before any data rows are written.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setCellValue(mRow, mCol, "Debtor");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            // The post-increment sets the width of column 1 and then moves the cursor to column 2
            // for the Balance header.
            mExcelView.setColWidth(mCol++, 30);
            mExcelView.setCellValue(mRow, mCol, "Balance");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setPageOrientation(true);
            var lastCol = mCol;
            mRow++;

            // The date is fetched first because GetReportData takes it as an argument, and it is
            // also printed in the diag line.
            var salesReconDate = await BelraBex.Dashboard.GetSalesReconDate(pReconID);

            var data = await BelraBex.SdhDebtors.DebtorsClosingBalance.GetReportData(pReconID, salesReconDate);

            int firstRow = mRow;
            decimal total = 0, balance;

            for (int i = 0; i < data.Accounts.Count; i ++)
            {
                balance = data.Accounts[i].Balance;
                // Zero balances produce no row and add nothing to the total; the same test is used
                // for guests and casual sales.
                if (BelraBex.GarletorCache.IsZero(balance))
                    continue;

                total += balance;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, data.Accounts[i].Debtor);
                // The prefix increment writes the balance into column 2 of the same row.
                mExcelView.setCellValue(mRow, ++mCol, balance);
                mRow++;
            }

            for (int i = 0; i < data.Guests.Count; i ++)
            {
                balance = data.Guests[i].Balance;
                if (BelraBex.GarletorCache.IsZero(balance))
                    continue;

                total += balance;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, data.Guests[i].Debtor);
                mExcelView.setCellValue(mRow, ++mCol, balance);
                mRow++;
            }

            // ClosingBalance is a single figure, written as one "Casual Sales" row after all
            // accounts and guests.
            balance = data.ClosingBalance;
            if (!BelraBex.GarletorCache.IsZero(balance))
            {
                total += balance;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Casual Sales");
                mExcelView.setCellValue(mRow, ++mCol, balance);
                mRow++;
            }

            // The total row sits directly below the last written row; if every balance is zero it
            // lands on row 2 with a total of 0.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, mCol++, "Total:");
            mExcelView.setCellValue(mRow, mCol++, total);

            // Example: pReconID 15 prints "Day-end #15"; pReconID -2 prints "Day-end #0". The date
            // is formatted day/month/year with a 24-hour time.
            List<string> diag = new List<string>()
            {
                $"Generated for Day-end #{(pReconID == -2 ? 0 : pReconID)} {salesReconDate:dd/MM/yyyy HH:mm:ss}"
            };

            // description is still empty here; the current date is passed for both date arguments.
            return Converter.ConvertFromExcel(mExcelView, header, diag, description, Methods.GetCurrentDate(), Methods.GetCurrentDate(), true);
        }
    }
}
