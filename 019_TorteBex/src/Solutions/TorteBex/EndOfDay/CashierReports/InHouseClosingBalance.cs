/*
 * Builds a two-column sheet of guest-ledger closing balances for one day-end reconciliation and
 * converts it to a ReportModel. Account rows are written first, then guest rows, each skipping
 * balances GarletorCache.IsZero reports as zero, followed by a bold total row. Unlike the debtors
 * version, it has no casual-sales row, and the reconciliation date is only used in the diag line.
 * State lives in instance fields reset per call.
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

    public class InHouseClosingBalance
    {
        /// <summary>
        /// Sheet being built; recreated on each call and passed to Converter when finished.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based cursors for the next row and current column.
        /// </summary>
        private int mCol, mRow;

        /// <summary>
        /// pReconID selects the reconciliation for both the data fetch and the date shown in the
        /// diag line.
        /// </summary>
        public async Task<ReportModel> InHouseClosingBalanceReport(int pReconID)
        {
            var description = new List<string>();
            string header = "Guest Ledger Closing Balance";

            mExcelView = new ClosedXML("Guest Ledger Closing Balance");
            mCol = 1;
            mRow = 1;

            mCol = 1;
            // Row 1 becomes the column header row; data starts on row 2.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setCellValue(mRow, mCol, "Debtor");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            // Column 1 gets width 30 and the cursor then advances to column 2.
            mExcelView.setColWidth(mCol++, 30);
            mExcelView.setCellValue(mRow, mCol, "Balance");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setPageOrientation(true);
            var lastCol = mCol;
            mRow++;

            // Only printed in the diag line; GetReportData below takes just pReconID.
            var guestReconDate = await BelraBex.Dashboard.GetSalesReconDate(pReconID);

            var data = await BelraBex.SdhDebtors.InHouseClosingBalance.GetReportData(pReconID);

            int firstRow = mRow;
            decimal total = 0, balance;

            // Rows appear in the order the data returns them, accounts before guests; no sorting
            // is applied.
            for (int i = 0; i < data.Accounts.Count; i ++)
            {
                balance = data.Accounts[i].Balance;
                // Zero balances are neither written nor added to the total.
                if (BelraBex.GarletorCache.IsZero(balance))
                    continue;

                total += balance;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, data.Accounts[i].Debtor);
                // ++mCol puts the balance in column 2.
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

            // The total row follows the last written row; with no non-zero balances it is row 2
            // showing 0.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, mCol++, "Total:");
            mExcelView.setCellValue(mRow, mCol++, total);

            // A pReconID of -2 is shown as "#0"; any other value is shown as is.
            List<string> diag = new List<string>()
            {
                $"Generated for Day-end #{(pReconID == -2 ? 0 : pReconID)} {guestReconDate:dd/MM/yyyy HH:mm:ss}"
            };

            return Converter.ConvertFromExcel(mExcelView, header, diag, description, Methods.GetCurrentDate(), Methods.GetCurrentDate(), true);
        }
    }
}
