/*
 * Builds an Excel debtor credit-balance sheet and converts it into a ReportModel.
 * PatronAccountsCustomReport writes a bold header row of ageing buckets and fetches the ageing
 * analysis for pStartDate. It keeps only debtors with a non-zero balance whose cached account has
 * type 2, and writes one row per kept debtor while summing each bucket. It then sorts the data
 * rows and appends an unlabelled totals row. The worksheet and its row and column cursor live in
 * instance fields, and every call starts a fresh worksheet at row 1.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteBex.Debtors
{
    public class PatronAccountsCustom
    {

        /// <summary>
        /// Kind of ID held in a tagStruct: Unspecified (0) is the starting value from initTag,
        /// Debtor marks an account ID and GuestDebtor a reservation ID.
        /// </summary>
        enum debtorType
        {
            Unspecified = 0,
            Debtor,
            GuestDebtor
        }

        /// <summary>
        /// Pairs a debtor's identifying ID with its debtorType, set for each written row from the
        /// debtor's AccountID or ReservationID.
        /// </summary>
        struct tagStruct
        {
            public int mID;
            public debtorType mType;
        }

        /// <summary>
        /// Worksheet and cursor are shared by the whole build; PatronAccountsCustomReport replaces
        /// mExcelView and resets mRow and col, so overlapping calls on one instance would write
        /// through the same cursor.
        /// </summary>
        private ClosedXML mExcelView;
        private int col;
        private int mRow = 0;
        private decimal mTotalUnInvTax;
        private decimal mTotalUnInvAmount;

        /// <summary>
        /// pStartDate serves as the ageing date for the analysis and as both the start and end date
        /// handed to the converter.
        /// </summary>
        public async Task<ReportModel> PatronAccountsCustomReport(DateTime pStartDate)
        {
            List<string> description = new List<string>();
            string header = "Debtor Credit Balance Report";
            description.Add("Analysis of patron accounts. Includes ageing for current, 7 Days, 30 Days, 60 Days, 90 Days, 120 Days.");

            mExcelView = new ClosedXML("DebtorCreditBalanceReport");

            //add Headings
            mRow = 1;
            col = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            col++;

            // Columns 2 to 8 hold the buckets oldest first, then Total Due, each set up with width
            // 15 and right alignment before any data is written.
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "120 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "90 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "60 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "30 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setCellValue(mRow, col, "7 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Current");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Total Due");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;

            mRow++;

            tagStruct tag;
            int venueIndex;
            bool isDependent;
            List<Infrastructure.Common.Structs.DebtorAgeing> debtors;
            Infrastructure.Common.Structs.DebtorAgeing debtor;

            // mRow is 1 after the header, ++ makes it 2 and += 1 makes it 3, so data starts at row
            // 3 and row 2 stays blank; dataStart keeps that first data row for the sort.
            int dataStart = mRow += 1;

            decimal totBalance = 0;
            decimal totDays120 = 0;
            decimal totDays90 = 0;
            decimal totDays60 = 0;
            decimal totDays30 = 0;
            decimal totDays7 = 0;
            decimal totCurrent = 0;

            isDependent = false;

            debtors = await SdhDebtor.GetDebtorAgeingAnalysis(false, pStartDate, false, false, true, false, Infrastructure.Common.Enums.AccountTypeConsts.Travel);

            for (int j = 0; j < debtors.Count; j++)
            {
                // Reset for every debtor so a match on an earlier debtor does not carry over.
                isDependent = false;

                debtor = debtors[j];

                // Debtors whose balance GarletorCache.IsZero treats as zero are skipped entirely
                // and add nothing to the totals.
                if (!GarletorCache.IsZero(debtor.Balance))
                {

                    if (GarletorCache.Accounts != null)
                    {
                        // Linear search for the debtor's account: the first cached account with
                        // the same ID ends the search, and only account type 2 marks the debtor
                        // for output. A null cache or no match leaves isDependent false, so the
                        // debtor is not written.
                        for (venueIndex = 0; venueIndex < GarletorCache.Accounts.Count; venueIndex++)
                        {
                            if (GarletorCache.Accounts[venueIndex].mAccountID == debtor.AccountID)
                            {
                                if (GarletorCache.Accounts[venueIndex].mAccountTypeID == 2)
                                {
                                    isDependent = true;
                                    break;
                                }
                                break;
                            }
                        }

                    }

                    if (isDependent)
                    {
                        // The tag starts at -1 and Unspecified, then takes the account ID when it
                        // is positive, otherwise the reservation ID.
                        tag = initTag();
                        if (debtor.AccountID > 0)
                        {
                            tag.mID = debtor.AccountID;
                            tag.mType = debtorType.Debtor;
                        }
                        else
                        {
                            tag.mID = debtor.ReservationID;
                            tag.mType = debtorType.GuestDebtor;
                        }

                        // Bucket totals grow only for written rows, so the totals row matches the
                        // rows above it.
                        totCurrent += debtor.Current;
                        totDays7 += debtor.Days7;
                        totDays30 += debtor.Days30;
                        totDays60 += debtor.Days60;
                        totDays90 += debtor.Days90;
                        totDays120 += debtor.Days120;
                        totBalance += debtor.Balance;

                        col = 1;
                        // Debtors with a reservation but no positive account ID get the
                        // reservation number in brackets, e.g. name "A" with reservation 42
                        // becomes "A (42)".
                        if (debtor.ReservationID > 0 && debtor.AccountID <= 0)
                        {
                            mExcelView.setCellValue(mRow, col, debtor.DebtorName.Trim() + " (" + debtor.ReservationID.ToString() + ")");
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, col, debtor.DebtorName.Trim());
                        }
                        mExcelView.setRowFontSize(mRow, 10);

                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.Days120);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.Days90);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.Days60);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.Days30);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.Days7);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.Current);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.Balance);
                        col++;
                        // Comments go in column 9, one past Total Due, which has no header; a null
                        // comment writes an empty string.
                        mExcelView.setCellValue(mRow, col, debtor.Comments != null ? debtor.Comments.ToString().Trim() : "");

                        col++;

                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());

                        mRow++;
                    }
                }
            }

            // Sorts the block from row dataStart to mRow-1 and columns 1 to col-1; after a data
            // row col is 10, so the block reaches the comments column. It runs before the totals
            // row exists, so the totals stay at the bottom.
            mExcelView.Sort(dataStart, 1, mRow - 1, col - 1, 1, true);

            // Totals row sits directly under the last data row, starting at column 2 so column 1
            // stays blank, in the header's bucket order.
            col = 2;
            mExcelView.setCellValue(mRow, col, totDays120);
            col++;
            mExcelView.setCellValue(mRow, col, totDays90);
            col++;
            mExcelView.setCellValue(mRow, col, totDays60);
            col++;
            mExcelView.setCellValue(mRow, col, totDays30);
            col++;
            mExcelView.setCellValue(mRow, col, totDays7);
            col++;
            mExcelView.setCellValue(mRow, col, totCurrent);
            col++;
            mExcelView.setCellValue(mRow, col, totBalance);
            col++;

            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        /// <summary>
        /// Returns the starting tag, ID -1 with type Unspecified, which the caller then overwrites.
        /// </summary>
        private tagStruct initTag()
        {
            tagStruct tag;

            tag.mID = -1;
            tag.mType = debtorType.Unspecified;

            return tag;
        }
    }
}
