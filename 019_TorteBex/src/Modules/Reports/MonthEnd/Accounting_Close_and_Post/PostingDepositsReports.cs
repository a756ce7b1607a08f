/*
 * Writes a one-sheet deposits listing to Excel in one of three layouts, chosen by the report type.
 * The constructor picks a sheet title and stores the type. It then writes the header row and the
 * data rows in that order, sharing the mRow and mCol cursor. The refunded-on-hand type adds refund
 * and cancellation-fee columns after the amount, and the other types print a single Amount column.
 * GetBytes returns the serialised workbook.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;

namespace TorteBex.Accounting_Close_and_Post
{
    public class PostingDepositsReports
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// Stored before the headers are written because printReportHeaders and loadData both
        /// branch on it to decide how many amount columns to use.
        /// </summary>
        private AccountingSummaryDepositsReportType mReportType;
        private int mCol = 1, mRow = 1;

        public PostingDepositsReports(AccountingSummaryDepositsReportType pReportType, List<AccountingSummaryDepositsModel> pReportdata)
        {
            // A report type that matches none of the branches leaves the sheet title empty. Both
            // on-hand variants use the same title.
            string title = "";

            if (pReportType == AccountingSummaryDepositsReportType.DepsApplied)
            {
                title = "Deposits Applied";
            }
            else if (pReportType == AccountingSummaryDepositsReportType.DepsOnHand)
            {
                title = "Deposits On Hand";
            }
            else if (pReportType == AccountingSummaryDepositsReportType.RefundedDepsOnHand)
            {
                title = "Deposits On Hand";
            }

            mReportType = pReportType;
            mExcelView = new ClosedXML(title);

            mCol = 1;
            mRow = 1;

            try
            {


                // print report data and headers
                printReportHeaders();
                loadData(pReportdata);

            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes bold headers on row 1 and leaves mRow there. loadData moves to the next row
        /// before writing each entry.
        /// </summary>
        private void printReportHeaders()
        {
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Payment Description");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest/Company Name");

            // Width and right alignment for the first amount column are set before the branch, so
            // both layouts share them. In the refunded layout this column is labelled Deposit
            // Amount.
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            if (mReportType == AccountingSummaryDepositsReportType.RefundedDepsOnHand)
            {
                mExcelView.setCellValue(mRow, mCol++, "Deposit Amount");
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Refund Amount");

                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");

            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, "Amount");
            }


        }

        /// <summary>
        /// Load data to the sheet
        /// </summary>
        /// <param name="pReportdata">Data to load to the sheet</param>
        private void loadData(List<AccountingSummaryDepositsModel> pReportdata)
        {
            try
            {

                string currencyFormat = mExcelView.getCurrencyFormat();
                foreach (var row in pReportdata)
                {
                    mCol = 1;

                    // The row is advanced before writing, so the first entry lands on row 2, just
                    // under the headers.
                    mRow++;

                    // Summary lines are recognised by a Folio of "Total", ignoring surrounding
                    // spaces, and only those rows are bolded.
                    if (!string.IsNullOrEmpty(row.Folio) && row.Folio.Trim() == "Total")
                    {
                        // print total
                        mExcelView.setRowFontBold(mRow);
                    }
                    mExcelView.setCellValue(
                        mRow,
                        mCol++,
                        row.Folio
                        );

                    mExcelView.setCellValue(
                        mRow,
                        mCol++,
                        row.EffectiveDate
                        );

                    mExcelView.setCellValue(
                        mRow,
                        mCol++,
                        row.BankDate
                        );
                    mExcelView.setCellValue(
                        mRow,
                        mCol++,
                        row.CaptureDate
                        );
                    mExcelView.setCellValue(
                        mRow,
                        mCol++,
                        row.PaymentDescription
                        );
                    // Guest and company names are joined with one space. If both are null the cell
                    // holds a single space. If only one is set, the space is left as a leading or
                    // trailing space.
                    mExcelView.setCellValue(
                        mRow,
                        mCol++,
                        row.GuestName + " " + row.CompanyName
                        );

                    // The currency format is set on the amount cell before its value is written,
                    // and only on that cell in the row.
                    mExcelView.setCellFormat(mRow,
                        mCol,
                        currencyFormat
                        );

                    mExcelView.setCellValue(
                        mRow,
                        mCol++,
                        string.IsNullOrEmpty(row.Amount) ? "" : row.Amount.Replace(",", "")
                        );

                    // The extra amounts are written only in the refunded layout, matching the two
                    // extra headers. They are cleaned of commas in the same way as the amount.
                    if (mReportType == AccountingSummaryDepositsReportType.RefundedDepsOnHand)
                    {
                        mExcelView.setCellValue(
                            mRow,
                            mCol++,
                            string.IsNullOrEmpty(row.RefundAmount) ? "" : row.RefundAmount.Replace(",", "")
                            );

                        mExcelView.setCellValue(
                            mRow,
                            mCol++,
                            string.IsNullOrEmpty(row.CancellationFee) ? "" : row.CancellationFee.Replace(",", "")
                            );

                    }

                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }


        public byte[] GetBytes()
        {
            // The bytes reflect the sheet as completed by the constructor.
            return mExcelView.GetAsStreamBytes();
        }
    }
}
