/*
 * Produces the posting-summary report as a ReportModel built with ReportBuilder rather than
 * writing spreadsheet cells directly. doExportSummaryPrint composes the title and date range and
 * defines twelve columns. It then fills them with one row per top-level entry from LoadData. The
 * column list and the cell order in LoadData must stay in step, because cells are matched to
 * columns by position.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using static Infrastructure.Common.Models.ReportModel;

namespace TorteBex.Accounting_Close_and_Post
{
    public class ExportSummary
    {
        /// <summary>
        /// One builder is created per instance and shared by doExportSummaryPrint and LoadData for
        /// every section, column, row and cell they create.
        /// </summary>
        ReportBuilder mBuilder;

        public ExportSummary()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// pFromExportID of -1 means a single export: it is replaced by pExportID, so the title
        /// shows one number and no range suffix.
        /// </summary>
        public ReportModel doExportSummaryPrint(int pFromExportID, int pExportID, AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {
            try
            {

                if (pFromExportID == -1)
                {
                    pFromExportID = pExportID;
                }
                var dteTo = pGuestLedgerPrintingData.itemData.ReportData.Balances.CloseDate;
                // Passed to the report model as an empty list, alongside a second empty list.
                List<string> incl = new();
                var dteFrom = pGuestLedgerPrintingData.itemData.ReportData.Balances.FromDate;

                string title = "Sales - ";
                switch (pGuestLedgerPrintingData.itemData.ReportData.Balances.ReportAccountingType)
                {
                    case Infrastructure.Common.Enums.ReportAccountingType.MonthEnd:
                        title += "Month-end";
                        break;
                    case Infrastructure.Common.Enums.ReportAccountingType.DayEnd:
                        title += "Day-end";
                        break;
                    case Infrastructure.Common.Enums.ReportAccountingType.CloseAndPost:
                        title += "Close-and-post";
                        break;
                    default:
                        break;
                }

                // Example: DayEnd with from 3 and export 6 gives "Sales - Day-end #3 to #6". Here
                // "to" is lower case, unlike the sheet export.
                title += " #" + pFromExportID.ToString();
                if (pFromExportID != pExportID)
                {
                    title += " to #" + pExportID.ToString();
                }

                // The generated time uses the same dd/MM/yyyy HH:mm:ss text format as the detail
                // sheet export.
                var bd = new ReportModel(title, incl, new List<string>(), dteFrom, dteTo, false) { DateGenerated = Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss") };

                var section = mBuilder.NewSection();

                // These columns define the order that LoadData must follow. Debtor through Folio
                // are left-aligned. The three date columns and all amount columns are
                // right-aligned.
                section.Columns.Add(mBuilder.NewColumn("Debtor", true, false, "", "", 0, 0, 150, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Code", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Description", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Bank Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Excl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Incl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax %", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Total Credit", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));



                // Only the rows returned by LoadData are added, so sub-rows never appear in this
                // report.
                section.Rows.AddRange(LoadData(pGuestLedgerPrintingData));

                bd.AddSection(section);

                return bd;
            }
            catch (System.Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Builds one report row per top-level entry, in input order. The bold flag is copied from
        /// each entry, and nested SubRows are ignored. An empty Rows list gives an empty section.
        /// </summary>
        private List<Row> LoadData(AccountingSummaryExportPrintingData pGuestLedgerPrintingData, bool subrow = false)
        {
            List<Row> dataRows = [];

            foreach (var row in pGuestLedgerPrintingData.itemData.Rows)
            {

                var _row = mBuilder.NewRow();
                _row.FontBold = row.FontBold;

                // Cells are added in the same order as the section's columns. Adding, removing or
                // reordering a cell here shifts every later value under the wrong heading.
                _row.Cells.Add(
                    mBuilder.NewCell(row.Debtor)
                );

                _row.Cells.Add(
                    mBuilder.NewCell(row.GLCode)
                );

                _row.Cells.Add(
                    mBuilder.NewCell(row.GLDescription)
                );

                _row.Cells.Add(
                    mBuilder.NewCell(row.Folio)
                );

                _row.Cells.Add(
                    mBuilder.NewCell(row.EffectiveDate)
                    );
                _row.Cells.Add(
                    mBuilder.NewCell(row.BankDate)
                    );

                _row.Cells.Add(
                    mBuilder.NewCell(row.CaptureDate)
                    );

                // The amount cells carry a "0.00" format and right alignment at cell level. Tax %
                // is right-aligned with no number format.
                _row.Cells.Add(
                    mBuilder.NewCell(row.ExclTax, format: "0.00", alignment: ReportBuilder.XLDrawingHorizontalAlignment.right)
                    );

                _row.Cells.Add(
                    mBuilder.NewCell(row.Tax, format: "0.00", alignment: ReportBuilder.XLDrawingHorizontalAlignment.right)
                    );


                _row.Cells.Add(
                    mBuilder.NewCell(row.InclTax, format: "0.00", alignment: ReportBuilder.XLDrawingHorizontalAlignment.right)
                    );

                _row.Cells.Add(
                    mBuilder.NewCell(row.TaxPercentage, alignment: ReportBuilder.XLDrawingHorizontalAlignment.right)
                    );

                _row.Cells.Add(
                    mBuilder.NewCell(row.TotalCredit, format: "0.00", alignment: ReportBuilder.XLDrawingHorizontalAlignment.right)
                    );
                dataRows.Add(_row);
            }

            return dataRows;
        }
    }
}
