/*
 * Builds a staff accounts ageing report as of pStartDate that adds a 7 Days bucket and a trailing
 * Comments column to the staff layout, making nine columns in all. Entries from SdhDebtor's staff
 * ageing analysis are kept only when the balance is non-zero and the matching cached account has
 * type 7. Each kept entry becomes one row and adds to the per-bucket totals. The data rows are
 * sorted as one block, a bold totals row is written below them, and the sheet goes to
 * Converter.ConvertFromExcel. mExcelView, mRow and col are write cursors reset at the start of
 * each call.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLinq = ClosedXML.Excel.XLDrawingHorizontalAlignment;

namespace TorteBex.Debtors
{
    public class StaffAccountsCustom
    {
        private ClosedXML mExcelView;
        private int col;
        private int mRow;
        private decimal mTotalUnInvTax;
        private decimal mTotalUnInvAmount;

        /// <summary>
        /// No sub-headers are built or passed to the converter; pStartDate is used for both date
        /// arguments.
        /// </summary>
        public async Task<ReportModel> StaffAccountsCustomReport(DateTime pStartDate)
        {
            var description = new List<string>();
            var header = "Staff Accounts";
            description.Add("Staff Accounts");
            description.Add("Analysis of staff accounts. Includes ageing for current, 7 Days, 30 Days, 60 Days, 90 Days, 120 Days. ");
            mExcelView = new ClosedXML("Staff Accounts");

            mRow = 1;
            col = 1;
            // Row 1 is registered as the column-header range; ageing columns get the currency
            // format for the whole column.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, col, "Debtor Name"); mExcelView.setColAlignment(col, XLinq.Left); mExcelView.setColWidth(col, 15); col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "120 Days"); mExcelView.setColAlignment(col, XLinq.Right);
            mExcelView.setColWidth(col, 15); col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "90 Days"); mExcelView.setColAlignment(col, XLinq.Right);
            mExcelView.setColWidth(col, 15); col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "60 Days"); mExcelView.setColAlignment(col, XLinq.Right);
            mExcelView.setColWidth(col, 15); col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "30 Days"); mExcelView.setColAlignment(col, XLinq.Right);
            mExcelView.setColWidth(col, 15); col++;

            // The 7 Days column gets no column format here; its cells take the currency format
            // only through setRowFormat on each data row and on the totals row.
            mExcelView.setCellValue(mRow, col, "7 Days"); mExcelView.setColAlignment(col, XLinq.Right);
            mExcelView.setColWidth(col, 15); col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Current"); mExcelView.setColAlignment(col, XLinq.Right);
            mExcelView.setColWidth(col, 15); col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Total Due"); mExcelView.setColAlignment(col, XLinq.Right);
            mExcelView.setColWidth(col, 15); col++;

            // Comments is the ninth and last column, left-aligned and wider than the amount
            // columns.
            mExcelView.setCellValue(mRow, col, "Comments"); mExcelView.setColAlignment(col, XLinq.Left);
            mExcelView.setColWidth(col, 25); col++;
            mRow++;

            // Row 2 is left blank and data starts at row 3, the top of the block sorted later.
            var dataStart = ++mRow;
            decimal totBalance, totDays120, totDays90, totDays60, totDays30, totDays7, totCurrent;
            totBalance = totDays120 = totDays90 = totDays60 = totDays30 = totDays7 = totCurrent = 0;

            var isAccPr0 = false;
            var DebtorAgeingAnalysis = await BelraBex.SdhDebtor.GetDebtorAgeingAnalysis(false, pStartDate, false, false, true, false, Infrastructure.Common.Enums.AccountTypeConsts.Staff);
            for (int i = 0; i < DebtorAgeingAnalysis.Count; i++)
            {
                isAccPr0 = false;
                var recData = DebtorAgeingAnalysis[i];
                // Entries whose balance IsZero reports as zero are dropped before the account
                // lookup.
                if (!GarletorCache.IsZero(recData.Balance))
                {
                    if (GarletorCache.Accounts != null)
                    {
                        // The first cached account with a matching ID decides the entry; no match,
                        // or a null cache, leaves the entry out.
                        for (var j1 = 0; j1 < GarletorCache.Accounts.Count; j1++)
                        {
                            if (GarletorCache.Accounts[j1].mAccountID == recData.AccountID)
                            {
                                if (GarletorCache.Accounts[j1].mAccountTypeID != 7)
                                    break;
                                else //This means its a staff account
                                    isAccPr0 = true;
                                break;
                            }
                        }
                    }
                    if (isAccPr0)
                    {
                        // The tag takes AccountID with type Debtor when the account ID is
                        // positive, and otherwise ReservationID with type GuestDebtor.
                        var Tag = initTag();
                        if (recData.AccountID > 0)
                        {
                            Tag.mID = recData.AccountID;
                            Tag.mType = debtorType.Debtor;
                        }
                        else
                        {
                            Tag.mID = recData.ReservationID;
                            Tag.mType = debtorType.GuestDebtor;
                        }

                        // Totals include Days7 here because this layout has a 7 Days column to
                        // show it in.
                        totCurrent += recData.Current;
                        totDays7 += recData.Days7;
                        totDays30 += recData.Days30;
                        totDays60 += recData.Days60;
                        totDays90 += recData.Days90;
                        totDays120 += recData.Days120;
                        totBalance += recData.Balance;

                        col = 1;
                        // Reservation-only debtors show their reservation number, e.g. "X (1234)"
                        // for ReservationID 1234 and AccountID 0.
                        if (recData.ReservationID > 0 && recData.AccountID <= 0)
                            mExcelView.setCellValue(mRow, col, recData.DebtorName.Trim() + " (" + recData.ReservationID + ")");
                        else
                            mExcelView.setCellValue(mRow, col, recData.DebtorName.Trim());
                        mExcelView.setRowFontSize(mRow, 10);
                        col++;
                        mExcelView.setCellValue(mRow, col, recData.Days120);
                        col++;
                        mExcelView.setCellValue(mRow, col, recData.Days90);
                        col++;
                        mExcelView.setCellValue(mRow, col, recData.Days60);
                        col++;
                        mExcelView.setCellValue(mRow, col, recData.Days30);
                        col++;
                        mExcelView.setCellValue(mRow, col, recData.Days7);
                        col++;
                        mExcelView.setCellValue(mRow, col, recData.Current);
                        col++;
                        mExcelView.setCellValue(mRow, col, recData.Balance);
                        col++;
                        // A null Comments becomes an empty cell; any other value is converted to
                        // text and trimmed.
                        mExcelView.setCellValue(mRow, col, recData.Comments != null ? recData.Comments.ToString().Trim() : "");
                        col++;
                        // Currency format covers the whole row; the name and comment cells hold
                        // text, so they display as written.
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        mRow++;
                    }
                }
            }

            // col - 1 is 9 here, so each row's Comments cell is sorted together with that row's
            // amounts.
            mExcelView.Sort(
                dataStart, 1,
                mRow - 1, col - 1,
                1, true);

            // Totals fill columns 2 to 8; column 1 and the Comments column stay empty on this row.
            col = 2;
            mExcelView.setCellValue(mRow, col, totDays120); col++;
            mExcelView.setCellValue(mRow, col, totDays90); col++;
            mExcelView.setCellValue(mRow, col, totDays60); col++;
            mExcelView.setCellValue(mRow, col, totDays30); col++;
            mExcelView.setCellValue(mRow, col, totDays7); col++;
            mExcelView.setCellValue(mRow, col, totCurrent); col++;
            mExcelView.setCellValue(mRow, col, totBalance); col++;
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        private enum debtorType { Unspecified, Debtor, GuestDebtor };
        private struct tagStruct
        {
            public int mID;
            public debtorType mType;
        }

        /// <summary>
        /// Returns a tag with mID -1 and type Unspecified, the starting values before the loop sets
        /// the ID and type.
        /// </summary>
        private tagStruct initTag()
        {
            tagStruct R;
            R.mID = -1;

            R.mType = debtorType.Unspecified;
            return R;
        }
    }
}
