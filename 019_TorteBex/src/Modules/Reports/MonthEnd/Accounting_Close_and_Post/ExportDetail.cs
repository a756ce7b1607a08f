/*
 * Builds the posting details Excel sheet for one accounting export or a range of exports.
 * CreateAsync loads the export data: close-and-post uses one source, and the other types use a
 * source that takes the start and end IDs. It then fills in sub-rows for any row that has none and
 * passes everything to the constructor. The constructor writes a title block, a header row and the
 * data rows into one ClosedXML sheet. It does this with a shared row and column cursor, so the
 * order of the calls sets the layout. GetBytes and GetExcelView hand out the finished sheet.
 */
using ClosedXML.Excel;
using System;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using static BelraBex.DayEndAnalysisClass;
using Newtonsoft.Json.Linq;
using static BelraBex.SdlCache;
using static BelraBex.GarletorMonthEnds;
using static BelraBex.SdlAccountingExports;
using Infrastructure.Common.Utilities;

namespace TorteBex.Accounting_Close_and_Post
{
    public class ExportDetail
    {
        /// <summary>
        /// The sheet is created once in the constructor and never replaced. GetExcelView returns
        /// this same instance and GetBytes serialises it, so changes made through GetExcelView show
        /// up in the bytes.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// A shared write cursor that is 1-based. The constructor, printReportHeaders and loadData
        /// each read and advance it, so each step starts where the previous one stopped.
        /// </summary>
        private int mCol = 1, mRow = 1;

        /// <summary>
        /// Async factory that gathers the data before the synchronous constructor runs.
        /// pStartReconID and pReconID bound the export range, and pDisplayRevCentres is passed
        /// through to both print-report builders.
        /// </summary>
        public static async Task<ExportDetail> CreateAsync(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            AccountingExportStruct reportdata;

            // Close-and-post data is fetched for pReconID alone, and the start ID plays no part in
            // the fetch. The other types fetch the summary across the pStartReconID to pReconID
            // range.
            if (AccountingType == ReportAccountingType.CloseAndPost)
            {
                var response = await GetAccountingExportData(pReconID, true);

                // Only the first tuple element, the export data, is kept.
                reportdata = response.Item1;
            }
            else
            {
                reportdata = await GetAcountingSummaryData(AccountingType, pStartReconID, pReconID);
            }

            // Turns the raw export data into labelled rows and totals. Only the Labels, Rows and
            // Totals of this result are carried into the printing data.
            var detailExportPrintingData = AccountingSummaryExportPrintReport(reportdata, pStartReconID, pReconID, AccountingType, pDisplayRevCentres);

            for (int i = 0; i < detailExportPrintingData.Rows.Count; i++)
            {
                var tempRow = detailExportPrintingData.Rows[i];
                // Sub-rows are fetched only for rows that arrive with none, whether null or empty.
                // A row that already has sub-rows keeps them unchanged. Each fetch is awaited in
                // turn, so rows are filled one after another.
                if (ListIsNullOrEmpty(tempRow.SubRows))
                {
                    var secondarAgingExportData = await AccountingSummaryExportPrintReportSubItems(tempRow, pStartReconID, pReconID, AccountingType, pDisplayRevCentres, reportdata);
                    tempRow.SubRows = secondarAgingExportData;
                }

                // Storing the row back at index i keeps the list holding the updated row. If the
                // row type is a value type, changing the local copy alone would leave the list
                // unchanged.
                detailExportPrintingData.Rows[i] = tempRow;
            }

            // pReconID goes in as the export ID and pStartReconID as the start. The constructor
            // therefore sees a range and can print both IDs in the title.
            return new ExportDetail(
               pReconID,
               new AccountingSummaryExportPrintingData
               {
                   itemData =
                   {
                       Labels = detailExportPrintingData.Labels,
                       ReportData = reportdata,
                       Rows = detailExportPrintingData.Rows,
                       Totals = detailExportPrintingData.Totals

                   }
               },
               pStartReconID);
        }

        /// <summary>
        /// pStartReconID defaults to -1, which means a single export. In that case the start is set
        /// to pExportID, the title shows only one number, and the range suffix is left off.
        /// </summary>
        public ExportDetail(int pExportID, AccountingSummaryExportPrintingData pGuestLedgerPrintingData, int pStartReconID = -1)
        {
            mExcelView = new ClosedXML("Posting details report");

            if (pStartReconID == -1)
            {
                pStartReconID = pExportID;
            }

            mCol = 1;
            mRow = 1;

            try
            {
                // print venue name
                mExcelView.setRowFontBold(mRow);
                // The title block uses rows 1 to 5. Row 1 holds the venue name and row 2 is left
                // empty. The title, the date range and the generated timestamp follow on rows 3, 4
                // and 5. The extra increment at the end leaves the cursor at row 7 for the
                // headers.
                mExcelView.setCellValue(mRow++, mCol, ActiveVenue.Name);
                // empty row
                ++mRow;

                string title = "Sales - ";
                // Accounting types not listed in the switch leave the title as "Sales - " with no
                // type name before the ID suffix.
                switch (pGuestLedgerPrintingData.itemData.ReportData.Balances.ReportAccountingType)
                {
                    case ReportAccountingType.MonthEnd:
                        title += "Month-end";
                        break;
                    case ReportAccountingType.DayEnd:
                        title += "Day-end";
                        break;
                    case ReportAccountingType.CloseAndPost:
                        title += "Close-and-post";
                        break;
                    default:
                        break;
                }

                // Example: a MonthEnd export with start 5 and export 8 gives "Sales - Month-end #5
                // To #8". With start 8 and export 8 it gives "Sales - Month-end #8".
                title += " #" + pStartReconID.ToString();
                if (pStartReconID != pExportID)
                {
                    title += " To #" + pExportID.ToString();
                }

                // print exec detail title
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, title);

                // print Export date range
                mExcelView.setRowFontBold(mRow);
                var dteFrom = pGuestLedgerPrintingData.itemData.ReportData.Balances.FromDate;
                var dteTo = pGuestLedgerPrintingData.itemData.ReportData.Balances.CloseDate;
                string strTitleDate = "Generated for ";

                // The from date is printed only when it is set, meaning not DateTime.MinValue, and
                // falls on an earlier day than the close date. A range on a single day, or an
                // unset from date, prints only the close date after "Generated for ".
                if ((dteFrom != DateTime.MinValue) && (dteFrom.Date < dteTo.Date))
                {
                    strTitleDate += dteFrom.ToString("dd/MM/yyyy") + " To ";
                }

                strTitleDate += dteTo.ToString("dd/MM/yyyy");

                mExcelView.setCellValue(mRow++, mCol, strTitleDate);

                // print current date and Time
                mExcelView.setRowFontBold(mRow);
                // The timestamp comes from Methods.GetCurrentDate rather than DateTime.Now, so it
                // follows whatever clock that helper supplies.
                mExcelView.setCellValue(mRow++, mCol, "Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"));

                ++mRow;

                // print report data and headers
                printReportHeaders();
                loadData(pGuestLedgerPrintingData);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the 12 header labels across the current row and sets each column's width and
        /// alignment. This method does not move mRow. It leaves mCol at 13, one past the last
        /// column, which is why loadData resets mCol for each row.
        /// </summary>
        private void printReportHeaders()
        {
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Debtor");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "GL Code");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "GL Description");

            mExcelView.setColWidth(mCol, 10);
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

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The three money columns and Total Credit get the "0.00" format at column level. The
            // Tax % column gets only right alignment and no number format.
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Excl. Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Incl. Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax %");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Total Credit");
        }

        /// <summary>
        /// Load data to the sheet
        /// </summary>
        /// <param name="pGuestLedgerPrintingData">Data to load to the sheet</param>
        private void loadData(AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {
            // Writes each top-level row and then its sub-rows directly below it. Each row fills
            // the same 12 columns in header order, starting from the current mRow.
            List<AccountingSummaryExportRow> rows = pGuestLedgerPrintingData.itemData.Rows;


            try
            {
                // go through data to print
                foreach (var row in rows)
                {
                    // mCol is reset to 1 for every row because the previous row left it at column
                    // 12.
                    mCol = 1;
                    // print cell value
                    mExcelView.setRowFontBold(mRow);

                    if (row.Debtor is not null)
                    {
                        var strDeb = row.Debtor;
                        // A leading sign is removed from the debtor and the rest is trimmed before
                        // printing. For example "- ACME" becomes "ACME" and "+ ACME" becomes
                        // "ACME". A debtor without a sign is printed unchanged.
                        if (!string.IsNullOrEmpty(strDeb) && (strDeb.StartsWith("-") || strDeb.StartsWith("+")))
                        {
                            mExcelView.setCellValue(mRow, mCol, strDeb.Substring(1).Trim());
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol, strDeb);

                        }
                    }

                    // The column always advances, even when a field is null. A missing value
                    // leaves an empty cell and the columns stay lined up under their headers.
                    mCol = mCol + 1;
                    if (row.GLCode is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.GLCode);
                    }

                    mCol = mCol + 1;
                    if (row.GLDescription is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.GLDescription);
                    }

                    mCol = mCol + 1;
                    if (row.Folio is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.Folio);
                    }

                    mCol = mCol + 1;
                    if (row.EffectiveDate is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.EffectiveDate);
                    }

                    mCol = mCol + 1;
                    if (row.BankDate is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.BankDate);
                    }

                    mCol = mCol + 1;
                    if (row.CaptureDate is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.CaptureDate);
                    }

                    mCol = mCol + 1;
                    if (row.ExclTax is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.ExclTax);
                    }

                    mCol = mCol + 1;
                    if (row.Tax is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.Tax);
                    }

                    mCol = mCol + 1;

                    if (row.InclTax is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.InclTax);
                    }

                    mCol = mCol + 1;
                    if (row.TaxPercentage is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.TaxPercentage);
                    }

                    mCol = mCol + 1;
                    if (row.TotalCredit is not null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.TotalCredit);
                    }

                    // Increment row
                    mRow++;

                    // Sub-rows are printed only when the list is present and non-empty. Each one
                    // takes its own sheet row directly under its parent.
                    if (row.SubRows is not null && row.SubRows.Count > 0)
                    {
                        foreach (var subrow in row.SubRows)
                        {
                            mCol = 1;
                            if (subrow.Debtor is not null)
                            {
                                // Sub-row debtors are written as they are, with no sign stripping.
                                mExcelView.setCellValue(mRow, mCol, subrow.Debtor);
                            }

                            mCol = mCol + 1;
                            if (subrow.GLCode is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.GLCode);
                            }

                            mCol = mCol + 1;
                            if (subrow.GLDescription is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.GLDescription);
                            }

                            mCol = mCol + 1;
                            if (subrow.Folio is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.Folio);
                            }

                            mCol = mCol + 1;
                            if (subrow.EffectiveDate is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.EffectiveDate);
                            }

                            mCol = mCol + 1;
                            if (subrow.BankDate is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.BankDate);
                            }

                            mCol = mCol + 1;
                            if (subrow.CaptureDate is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.CaptureDate);
                            }

                            mCol = mCol + 1;
                            if (subrow.ExclTax is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.ExclTax);
                            }

                            mCol = mCol + 1;
                            if (subrow.Tax is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.Tax);
                            }

                            mCol = mCol + 1;

                            if (subrow.InclTax is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.InclTax);
                            }

                            mCol = mCol + 1;
                            if (subrow.TaxPercentage is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.TaxPercentage);
                            }

                            mCol = mCol + 1;
                            if (subrow.TotalCredit is not null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.TotalCredit);
                            }

                            // Increment row
                            mRow++;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the live sheet object rather than a copy, so the caller can format it further
        /// before calling GetBytes.
        /// </summary>
        public ClosedXML GetExcelView()
        {
            return mExcelView;
        }

        public byte[] GetBytes()
        {
            // The bytes reflect the sheet as it is at the moment of the call.
            return this.mExcelView.GetAsStreamBytes();
        }
    }
}
