/*
 * Produces a list of debtors whose ageing balance is in credit as of a given date, with the
 * balance split into 120/90/60/30-day and current buckets. The ageing analysis is fetched once,
 * and each entry with a non-zero negative Balance becomes one row (name, five buckets, total due)
 * while column totals accumulate. After the loop the data rows are sorted by name and an
 * unlabelled bold totals row is written beneath them. Row 2 is left blank between the header and
 * the data.
 */
namespace TorteBex.Debtors
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::ClosedXML.Excel;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Utilities;
    using BelraBex;
    using TorteBex.ReportConverter;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Enums;
    public class CreditBalances
    {

        /// <summary>
        /// Sheet being built; recreated per call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current 1-based column; after the header it is 8, one past the last column.
        /// </summary>
        private int col;
        private int mRow;
        private decimal mTotalUnInvTax;
        private decimal mTotalUnInvAmount;


        /// <summary>
        /// pStartDate drives the ageing cut-off and is also passed as both report dates to the
        /// converter.
        /// </summary>
        public async Task<ReportModel> CreditBalancesReport(DateTime pStartDate)
        {
            var description = new List<string>();
            string header = "Credit Balances";
            description.Add("Credit Balances");
            description.Add("This report generates a list of all debtors accounts that are currently in credit and where refunds are due to those debtors up to the user specified date.");
            mExcelView = new ClosedXML("Credit Balances");
            mRow = 1;
            col = 1;
            // Row 1 is the header: column 1 is the name, columns 2 to 6 run oldest to newest
            // bucket, and column 7 is the total due.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(col, 25);
            col++;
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

            #region "Display transactions within date & time range"

            bool lUnInv;
            // mRow goes from 2 to 3, so data starts on row 3 and row 2 stays empty.
            int dataStart = mRow = mRow + 1;
            decimal totCurrent = decimal.Zero, totDays7 = decimal.Zero, totDays30 = decimal.Zero, totDays60 = decimal.Zero, totDays90 = decimal.Zero, totDays120 = decimal.Zero, totBalance = decimal.Zero;

            List<DebtorAgeing> transdata = new List<DebtorAgeing>();
            DebtorAgeing debtor;

            lUnInv = false;

            // pStartDate is the only variable argument; the boolean flags are fixed for this
            // report.
            transdata = await BelraBex.SdhDebtor.GetDebtorAgeingAnalysis(true, pStartDate, false, false, true);

            for (var i = 0; i < transdata.Count; i++)
            {
                lUnInv = false;

                debtor = transdata[i];

                // Zero balances are skipped before the sign test.
                if (GarletorCache.IsZero(debtor.Balance))
                    continue;

                // Only negative balances (money owed to the debtor) are written.
                if (debtor.Balance < 0)
                    lUnInv = true;

                if (lUnInv)
                {
                    var info = initTag();

                    if (debtor.AccountID > 0)
                    {
                        info.mID = debtor.AccountID;
                        info.mType = debtorType.Debtor;
                    }
                    else
                    {
                        info.mID = debtor.ReservationID;
                        info.mType = debtorType.GuestDebtor;
                    }

                    // Totals grow only for rows that are written, so they match the visible data.
                    totCurrent += debtor.Current;
                    totDays7 += debtor.Days7;
                    totDays30 += debtor.Days30;
                    totDays60 += debtor.Days60;
                    totDays90 += debtor.Days90;
                    totDays120 += debtor.Days120;
                    totBalance += debtor.Balance;
                    col = 1;

                    // A guest debtor with a reservation but no account gets its reservation number
                    // appended, e.g. "Name (1042)"; names are trimmed either way.
                    if (debtor.ReservationID > 0 && debtor.AccountID <= 0)
                        mExcelView.setCellValue(mRow, col, debtor.DebtorName.Trim() + " (" + debtor.ReservationID + ")");
                    else
                        mExcelView.setCellValue(mRow, col, debtor.DebtorName.Trim());
                    mExcelView.setRowFontSize(mRow, 10);
                    col++;


                    // Bucket columns follow the header order: 120, 90, 60, 30 days, then current.
                    mExcelView.setCellValue(mRow, col, debtor.Days120);
                    col++;

                    mExcelView.setCellValue(mRow, col, debtor.Days90);
                    col++;

                    mExcelView.setCellValue(mRow, col, debtor.Days60);
                    col++;

                    mExcelView.setCellValue(mRow, col, debtor.Days30);
                    col++;

                    mExcelView.setCellValue(mRow, col, debtor.Current);
                    col++;

                    mExcelView.setCellValue(mRow, col, debtor.Balance);
                    col++;

                    mRow++;

                }
            }

            // Sorts rows 3 to the last data row across columns 1 to 7 on column 1. This must run
            // before the totals row is written, so that row stays last.
            mExcelView.Sort(dataStart, 1, mRow - 1, col - 1, 1, true);
            // Totals start in column 2; column 1 of the totals row has no label.
            col = 2;
            mExcelView.setCellValue(mRow, col, totDays120);
            col++;
            mExcelView.setCellValue(mRow, col, totDays90);
            col++;
            mExcelView.setCellValue(mRow, col, totDays60);
            col++;
            mExcelView.setCellValue(mRow, col, totDays30);
            col++;
            mExcelView.setCellValue(mRow, col, totCurrent);
            col++;
            mExcelView.setCellValue(mRow, col, totBalance);
            col++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            #endregion

            // The same date is passed as both the start and the end of the report period.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);

        }

        /// <summary>
        /// Tells account debtors apart from guest (reservation) debtors; Unspecified is the
        /// starting value set by initTag.
        /// </summary>
        private enum debtorType
        {
            Unspecified = 0,
            Debtor = 1,
            GuestDebtor = 2
        }

        /// <summary>
        /// Pairs an ID with its debtorType.
        /// </summary>
        struct tagStruct
        {
            public int mID;
            public debtorType mType;
        }

        /// <summary>
        /// Starts with mID -1 and Unspecified until the caller fills in real values.
        /// </summary>
        private tagStruct initTag()
        {
            var info = new tagStruct();
            info.mID = -1;
            info.mType = debtorType.Unspecified;
            return info;
        }
    }
}
