/*
 * Builds a spreadsheet of patron account balances aged into 120, 90, 60 and 30 day and current
 * buckets, then turns it into a report model. One method writes a bold header row, fetches the
 * ageing list, leaves out zero balances and any account the cache does not list as a patron
 * account, and writes one currency row per debtor while adding up the bucket sums. The data rows
 * are then sorted and a bold totals row goes directly below them. The sheet and the row and column
 * cursors are instance fields shared through the whole run.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using static Infrastructure.Common.Models.ReportModel;

namespace TorteBex.Debtors
{
    public class PatronAccounts
    {
        private ClosedXML mExcelView;
        private int col;
        private int mRow;

        private decimal mTotalUnInvTax;
        private decimal mTotalUnInvAmount;

        public async System.Threading.Tasks.Task<ReportModel> PatronAccountsReport(DateTime pStartDate)
        {
            int i, j;
            List<String> description = new List<String>();
            string header = "Debtor Credit Balance Report";

            description.Add("Analysis of patron accounts. Includes ageing for current, 30 Days, 60 Days, 90 Days, 120 Days.");

            mExcelView = new ClosedXML("DebtorCreditBalanceReport");
            // Rows and columns count from 1; the header goes in row 1.
            mRow = 1; col = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "120 Days"); mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "90 Days"); mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "60 Days"); mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "30 Days"); mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Current"); mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Total Due"); mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(col, 15);
            col++;

            mRow++;
            // Row 2 is left blank, so data starts in row 3.
            int dataStart = ++mRow;

            decimal totBalance = 0, totDays120 = 0, totDays90 = 0, totDays60 = 0, totDays30 = 0, totDays7 = 0, totCurrent = 0;
            tagStruct tag = new tagStruct(); ;
            List<DebtorAgeing> DebtorOutstanding = await SdhDebtor.GetDebtorAgeingAnalysis(false, pStartDate, false, false, true, false, AccountTypeConsts.PatronAccount);

            for (i = 0; i < DebtorOutstanding.Count; i++)
            {
                bool validDebtor = false;
                DebtorAgeing lineitem = DebtorOutstanding[i];

                // Debtors whose balance the cache helper treats as zero get no row.
                if (BelraBex.SdlCache.IsZero(lineitem.Balance))
                {
                    continue;
                }

                // A debtor is kept only when the cache holds its account ID with the patron
                // account type; if the cache is null or the ID is not found, validDebtor stays
                // false and the line is skipped.
                if (SdlCache.Accounts != null)
                {
                    for (j = 0; j < SdlCache.Accounts.Count; j++)
                    {
                        if (SdlCache.Accounts[j].mAccountID == lineitem.AccountID)
                        {
                            if (SdlCache.Accounts[j].mAccountTypeID != (int)AccountTypeConsts.PatronAccount)
                            {
                                break;
                            }
                            validDebtor = true;
                            break;
                        }
                    }
                }

                if (!validDebtor)
                {
                    continue;
                }

                tag = initTag();

                // A positive account ID marks an account debtor; otherwise the line is keyed by
                // its reservation ID.
                if (lineitem.AccountID > 0)
                {
                    tag.mID = lineitem.AccountID;
                    tag.mType = debtorType.Debtor;
                }
                else
                {
                    tag.mID = lineitem.ReservationID;
                    tag.mType = debtorType.GuestDebtor;
                }

                totCurrent = totCurrent + lineitem.Current;
                totDays7 = totDays7 + lineitem.Days7;
                totDays30 = totDays30 + lineitem.Days30;
                totDays60 = totDays60 + lineitem.Days60;
                totDays90 = totDays90 + lineitem.Days90;
                totDays120 = totDays120 + lineitem.Days120;
                totBalance = totBalance + lineitem.Balance;

                col = 1;
                // Debtors known only by reservation get the reservation ID in brackets after the
                // name, for example "Name (1234)".
                if (lineitem.ReservationID > 0 && lineitem.AccountID <= 0)
                {
                    mExcelView.setCellValue(mRow, col, lineitem.DebtorName.Trim() + " (" + lineitem.ReservationID + ")");
                }
                else
                {
                    mExcelView.setCellValue(mRow, col, lineitem.DebtorName.Trim());
                }
                mExcelView.setRowFontSize(mRow, 10);
                col++;

                // Values go in header order, columns 2 to 7, with Balance under Total Due.
                mExcelView.setCellValue(mRow, col, lineitem.Days120); col++;
                mExcelView.setCellValue(mRow, col, lineitem.Days90); col++;
                mExcelView.setCellValue(mRow, col, lineitem.Days60); col++;
                mExcelView.setCellValue(mRow, col, lineitem.Days30); col++;
                mExcelView.setCellValue(mRow, col, lineitem.Current); col++;
                mExcelView.setCellValue(mRow, col, lineitem.Balance); col++;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mRow++;
            }
            // Sorts rows dataStart to mRow - 1 across columns 1 to col - 1, which is 7 after a
            // full row, so the totals written next stay at the bottom.
            mExcelView.Sort(dataStart, 1, mRow - 1, col - 1, 1, true);

            // Totals go in row mRow, straight below the last data row, with column 1 left blank.
            col = 2;
            mExcelView.setCellValue(mRow, col, totDays120); col++;
            mExcelView.setCellValue(mRow, col, totDays90); col++;
            mExcelView.setCellValue(mRow, col, totDays60); col++;
            mExcelView.setCellValue(mRow, col, totDays30); col++;
            mExcelView.setCellValue(mRow, col, totCurrent); col++;
            mExcelView.setCellValue(mRow, col, totBalance); col++;
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            // The report date is passed as both the start and end of its period.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        /// <summary>
        /// Returns a tag with ID -1 and Unspecified type, before a line is classified.
        /// </summary>
        private tagStruct initTag()
        {
            tagStruct tag;
            tag.mID = -1;
            tag.mType = debtorType.Unspecified;
            return tag;
        }

        private enum debtorType
        {
            Unspecified = 0,
            Debtor,
            GuestDebtor,
        }

        /// <summary>
        /// Pairs an ID with a debtorType, which tells an account ID apart from a reservation ID.
        /// </summary>
        private struct tagStruct
        {
            public int mID;
            public debtorType mType;         //debtor or guests  
        }
    }
}
