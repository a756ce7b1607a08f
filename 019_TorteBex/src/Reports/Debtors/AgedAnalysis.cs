/*
 * Builds a debtors aged-analysis spreadsheet and turns it into a report model. AgedAnalysisReport
 * writes a header row and fetches ageing rows from SdhDebtor. It keeps rows with a non-zero
 * balance that pass the account-type filter and writes one sheet row per debtor. It then sorts the
 * data block by name and appends a totals row directly beneath it. The sheet and the current row
 * and column live in fields that the method resets at its start. Each write step relies on the
 * position left by the step before.
 */
using BelraBex;
using System;
using System.Collections.Generic;
using ClosedXML.Excel;
using System.Threading.Tasks;
using TorteBex.ReportConverter;
using Infrastructure.Common.Models;

namespace TorteBex.Debtors
{
    /// <summary>
    /// One call to AgedAnalysisReport builds a whole sheet from scratch and returns it converted.
    /// </summary>
    public class AgedAnalysis
    {
        #region public interface

        /// <summary>
        /// Says what a tag's ID refers to: an account for Debtor, a reservation for GuestDebtor.
        /// </summary>
        enum debtorType
        {
            Unspecified,
            Debtor,
            GuestDebtor
        }

        /// <summary>
        /// Pairs an ID with the debtorType that tells which kind of ID it holds.
        /// </summary>
        struct tagStruct
        {
            public int mID;
            public debtorType mType;
        }

        /// <summary>
        /// The filter flags are tested in the order pAll, pGuestOnly, pCompaniesOnly, and the first
        /// one set wins. If none is set, no debtor row is written and the sheet holds only the
        /// header and a totals row of zeros.
        /// </summary>
        public async Task<ReportModel> AgedAnalysisReport(System.DateTime pStartDate
                                                                , bool pExcludeDeposits
                                                                , bool pInclRetainCredit
                                                                , bool pInclExpenses
                                                                , bool pAll
                                                                , bool pGuestOnly
                                                                , bool pCompaniesOnly
                                                                , bool pIncludeUnInvoicedTrans)
        {


            List<string> description = new List<string>();
            string header = @"Aged Analysis";
            description.Add("Aged Analysis");
            description.Add("The age analysis report consists of all invoices where an outstanding balance exists after allocation of any payment and/or expense has been processed, between the user specified time period.");
            description.Add("It also reports on any payments and expenses that have been recorded and not allocated.");
            description.Add("The ageing is done using the invoice creation date as the measure of how old the debt is, and includes ageing debt for current, 30 days, 60 days, 90 days and 120 days.");
            description.Add("User is given the option of displaying all account types, only guest accounts or only company accounts.");

            // Rows and columns are 1-based. The header goes on row 1, and col moves one to the
            // right after each column block.
            mExcelView = new ClosedXML("Debtors Aged Analysis");
            col = 1;
            mRow = 1;

            // set the column headers
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setCellValue(mRow, col, @"Debtor Name");
            mExcelView.setColWidth(col, 25);

            // note that the column header rows have a row format - there is no need to
            // set these details
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            col += 1;

            // The currency format is set on the whole column, so amounts written later in data and
            // totals rows take it without per-cell formatting.
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, @"120 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, @"90 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, @"60 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, @"30 Days");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, @"Current");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, @"Total Due");
            mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;


            // Row 2 stays empty: mRow moves to 2, then dataStart and mRow both become 3, the first
            // data row.
            mRow += 1;

            int dataStart = mRow += 1;

            decimal totBalance = 0M;


            // Running sums per ageing bucket, written to the totals row after the loop.
            decimal totDays120, totDays90, totDays60, totDays30, totDays7, totCurrent;

            totDays120 = totDays90 = totDays60 = totDays30 = totDays7 = totCurrent = 0M;

            tagStruct st;

            bool incl = false;

            // Guest ageing is asked for when all accounts or only guests are wanted. For a
            // companies-only report the first argument is false.
            List<Infrastructure.Common.Structs.DebtorAgeing> ageing = await BelraBex.SdhDebtor.GetDebtorAgeingAnalysis((pAll || pGuestOnly), pStartDate, pInclExpenses, pExcludeDeposits, pInclRetainCredit, pIncludeUnInvoicedTrans);

            for (int i = 0; i < ageing.Count; i++)
            {
                incl = false;
                Infrastructure.Common.Structs.DebtorAgeing a = ageing[i];
                // Debtors whose balance IsZero are skipped entirely, so they add nothing to the
                // totals.
                if (!GarletorCache.IsZero(a.Balance))
                {
                    if (pAll)
                    {
                        incl = true;
                    }
                    else if (pGuestOnly)
                    {
                        // An AccountID of zero or below marks a guest debtor, and above zero a
                        // company account.
                        incl = (a.AccountID <= 0);
                    }
                    else if (pCompaniesOnly)
                    {
                        incl = (a.AccountID > 0);
                    }

                    if (incl)
                    {
                        // The tag takes AccountID when it is positive, otherwise ReservationID.
                        st = initTag();
                        if (a.AccountID > 0)
                        {
                            st.mID = a.AccountID;
                            st.mType = debtorType.Debtor;
                        }
                        else
                        {
                            st.mID = a.ReservationID;
                            st.mType = debtorType.GuestDebtor;
                        }

                            // Sums grow only for rows that are written, so the totals row matches
                            // the listed rows.
                            totCurrent += a.Current;
                            totDays7 += a.Days7;
                            totDays30 += a.Days30;
                            totDays60 += a.Days60;
                            totDays90 += a.Days90;
                            totDays120 += a.Days120;
                            totBalance += a.Balance;
                            col = 1;
                            // if guest, show res number - so user can open it)
                            if (a.ReservationID > 0 && a.AccountID <= 0)
                            {
                                // Example: name "Smith " with ReservationID 42 and AccountID 0 is
                                // shown as "Smith (42)".
                                mExcelView.setCellValue(mRow, col, a.DebtorName.Trim() + " (" + a.ReservationID.ToString() + ")");
                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, col, a.DebtorName.Trim());
                            }

                            mExcelView.setRowFontSize(mRow, 10);

                            col += 1;
                            // Values must follow the header order: 120, 90, 60 and 30 days,
                            // Current, then Balance under Total Due.
                            mExcelView.setCellValue(mRow, col, a.Days120);
                            col += 1;
                            mExcelView.setCellValue(mRow, col, a.Days90);
                            col += 1;
                            mExcelView.setCellValue(mRow, col, a.Days60);
                            col += 1;
                            mExcelView.setCellValue(mRow, col, a.Days30);
                            col += 1;
                            mExcelView.setCellValue(mRow, col, a.Current);
                            col += 1;
                            mExcelView.setCellValue(mRow, col, a.Balance);


                            col += 1;
                            // After each row col is 8 and mRow points one past the last data row.
                            // The sort then covers rows dataStart to mRow-1 and columns 1 to 7.
                            // Example: two debtors on rows 3 and 4 leave mRow at 5. With no
                            // debtors the end row (2) is below dataStart (3).
                            mRow += 1;
                    }
                }

            }


            // sort the report by the debtor name
            mExcelView.Sort(dataStart, 1, mRow - 1, col - 1, 1, true);

            // add the totals to the row
            col = 2;
            // The totals row goes on mRow, directly below the sorted block, and is written after
            // the sort so it stays last. col restarts at 2 so each total sits under its bucket's
            // header.
            mExcelView.setCellValue(mRow, col, totDays120);
            col += 1;

            mExcelView.setCellValue(mRow, col, totDays90);
            col += 1;

            mExcelView.setCellValue(mRow, col, totDays60);
            col += 1;

            mExcelView.setCellValue(mRow, col, totDays30);
            col += 1;

            mExcelView.setCellValue(mRow, col, totCurrent);
            col += 1;

            mExcelView.setCellValue(mRow, col, totBalance);
            col += 1;

            // set the row format - note that we set the row that contains the data
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            // pStartDate is passed as both date arguments of the conversion.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }


        #endregion

        #region private

        /// <summary>
        /// Sheet being built, replaced at the start of each report call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current column, 1-based, shared by every write step in the report method.
        /// </summary>
        private int col;
        /// <summary>
        /// Current row, 1-based. After the loop it is the row the totals go on.
        /// </summary>
        private int mRow;


        /// <summary>
        /// Returns a tag with mID -1 and type Unspecified. The caller overwrites both fields.
        /// </summary>
        private tagStruct initTag()
        {
            tagStruct tempInitTag = new tagStruct();
            tempInitTag.mID = -1;
            tempInitTag.mType = debtorType.Unspecified;
            return tempInitTag;
        }

        #endregion
    }
}
