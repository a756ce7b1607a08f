/*
 * Lists company and guest accounts with an outstanding balance as of a chosen day, built from raw
 * transactions. The service returns one row per account or folio/account pair. Each row whose
 * charges, expenses, refunds and payments add up to a non-zero amount becomes a sheet row with
 * those four amounts and their sum as the balance. A bold total row then holds SUM formulas over
 * the data rows for every amount column.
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

    public class DebtorsBasedOnTransactions
    {
        /// <summary>
        /// Sheet being built; recreated per call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based cursors; after the header mCol is 8, one past the Balance column.
        /// </summary>
        private int mCol, mRow;

        /// <summary>
        /// Only the date part of pStartDate matters; the time of day is replaced by the end-of-day
        /// cut-off below.
        /// </summary>
        public async Task<ReportModel> DebtorsBasedOnTransactionsReport(DateTime pStartDate)
        {
            var description = new List<string>();
            string header = "Debtors Based on Transactions – Including Guest Debtors";
            description.Add("Debtors Based on Transactions – Including Guest Debtors");
            description.Add("The outstanding accounts report will show all your company and guest account where there is still an outstanding balance.");
            description.Add("The report looks at transactions and will include transactions not invoiced.");
            description.Add("This report displays outstanding debtor accounts from a selected date");
            description.Add("It is based on transactions recorded on an account that form part of a reservation or recorded directly onto the account.");
            description.Add("The date determines the debtors situation as of the date selected.");
            description.Add("Accounts with outstanding balances are displayed.");
            description.Add("One line per account or folio/account combination.");

            mExcelView = new ClosedXML("Debtors Based on Transactions – Including Guest Debtors");

            mCol = 1;
            mRow = 1;

            mCol = 1;
            // Row 1 is the header: name, folio, four amount columns and balance (seven columns).
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setCellValue(mRow, mCol, "Account or Guest Name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol++, 30);
            mExcelView.setCellValue(mRow, mCol, "Folio");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setCellValue(mRow, mCol, "Charges");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setCellValue(mRow, mCol, "Expenses");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setCellValue(mRow, mCol, "Refunds");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setCellValue(mRow, mCol, "Payments");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setCellValue(mRow, mCol, "Balance");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setPageOrientation(true);
            // lastCol is 8 here, which bounds the formula loop at the end.
            var lastCol = mCol;
            mRow++;

            // Taking the date, adding a day and subtracting a second gives 23:59:59 on the chosen
            // day, so every transaction on that day is included.
            var servResult = await BelraBex.SdhDebtors.DebtorsBasedOnTransactions.GetReportData(pStartDate.Date.AddDays(1).AddSeconds(-1));

            // First data row (2), used as the top of each SUM range.
            int firstRow = mRow;
            foreach (var row in servResult)
            {
                // The sum is rounded to 2 decimals before the zero test. For example, amounts
                // totalling 0.004 round to 0.00 and the row is skipped, but the Balance cell below
                // holds the unrounded sum.
                if (BelraBex.GarletorCache.IsZero(Math.Round(row.Charges + row.Expenses + row.Refunds + row.Payments, 2)))
                    continue;

                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, row.Name);
                // Rows without a reservation get an empty Folio cell.
                mExcelView.setCellValue(mRow, mCol++, (row.ReservationID > 0) ? row.ReservationID.ToString() : "");
                mExcelView.setCellValue(mRow, mCol++, row.Charges);
                mExcelView.setCellValue(mRow, mCol++, row.Expenses);
                mExcelView.setCellValue(mRow, mCol++, row.Refunds);
                mExcelView.setCellValue(mRow, mCol++, row.Payments);
                // mCol is not incremented here, so it ends on the Balance column for this row.
                mExcelView.setCellValue(mRow, mCol, row.Charges + row.Expenses + row.Refunds + row.Payments);
                mRow++;
            }

            // The "Total:" label goes in the Folio column, leaving column 1 empty.
            mCol = 2;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Total:");

            // Writes formulas for columns 3 to 7. Example: data in rows 2 to 6 puts the totals on
            // row 7, each summing rows 2 to 6 of its own column.
            while (mCol < lastCol)
            {
                mExcelView.setCellSumFormula(mRow, mCol, firstRow, mCol, mRow - 1, mCol);
                mCol++;
            }

            // The current date is passed for both report dates, although the data cut-off is
            // pStartDate.
            return Converter.ConvertFromExcel(mExcelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }
    }
}
