/*
 * Builds a printable guest ledger report for one reconciliation ID. doGuestLedgerPrint fetches the
 * recon data and turns it into header rows through DayEndAnalysisClass. It then adds two title
 * labels and a six-column section, and LoadData fills that section's rows. For each header whose
 * Tag has a Description, LoadData fetches that header's sub-rows, appends them straight after it
 * and colours them by transaction type. Both methods share the one ReportBuilder created in the
 * constructor.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace TorteBex.Day_End
{
    public class GuestLedger
    {
        /// <summary>
        /// Created once per GuestLedger and reused for every section, column, row and cell that
        /// both methods build.
        /// </summary>
        private ReportBuilder mBuilder;
        public GuestLedger()
        {
            mBuilder = new ReportBuilder();
        }
        public async Task<ReportModel> doGuestLedgerPrint(int pReconID)
        {
            try
            {
                // Only Item1 of the returned tuple is used; pReconID is passed on again to both
                // row-building calls.
                var res = await GarletorMonthEnds.GetGuestLedgerReportData(pReconID);
                AccountingReconStruct data = res.Item1;
                // itemData supplies both the Labels used for the two title lines and the header
                // Rows that LoadData walks.
                GuestLedgerPrintingData _GuestLedgerPrintingData = new GuestLedgerPrintingData() { itemData = DayEndAnalysisClass.GuestLedgerPrintReport(data, pReconID) };
                List<string> labels = new List<string>();
                labels.Add("Guest Ledger for:" + _GuestLedgerPrintingData.itemData.Labels.GuestLabel);
                labels.Add("Day-end Date:" + _GuestLedgerPrintingData.itemData.Labels.Date);

                // One timestamp fills both date arguments of the ReportModel and the DateGenerated
                // text, so they always agree; the text is day/month/year with a 24-hour time.
                DateTime date_generated = Methods.GetCurrentDate();
                ReportModel report = new ReportModel("Guest Ledger Report", new List<string>(), labels, date_generated, date_generated, false);
                report.DateGenerated = date_generated.ToString("dd/MM/yyyy HH:mm:ss");

                var GuestLedger = mBuilder.NewSection();
                // Description is 150 wide and the other five columns are 90, with Dr and Cr
                // right-aligned. Every row built in LoadData adds its six cells in this same
                // column order.
                GuestLedger.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                GuestLedger.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                GuestLedger.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                GuestLedger.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                GuestLedger.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                GuestLedger.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));

                // LoadData is awaited before the section is added, so the returned report already
                // holds every header and sub-row.
                GuestLedger.Rows.AddRange(await LoadData(_GuestLedgerPrintingData, data, pReconID));
                report.AddSection(GuestLedger);

                return report;
            }
            catch (Exception)
            {
                // The bare throw passes any failure to the caller with its original stack trace.
                throw;
            }

        }

        private async Task<List<ReportModel.Row>> LoadData(GuestLedgerPrintingData pGuestLedgerPrintingData, AccountingReconStruct pReportData, int pReconID)
        {
            List<ReportModel.Row> ret = new List<ReportModel.Row>();

            // Rows come out in the order of itemData.Rows, and each header is followed at once by
            // its own sub-rows.
            foreach (GuestLedgerRow gl_row in pGuestLedgerPrintingData.itemData.Rows)
            {
                ReportModel.Row new_row;

                new_row = mBuilder.NewRow();
                new_row.FontBold = gl_row.FontBold;
                new_row.Height = 30;
                new_row.Cells.Add(mBuilder.NewCell(gl_row.Header, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                // Header rows have no folio, so an empty cell keeps the later cells under their
                // columns.
                new_row.Cells.Add(mBuilder.NewCell(""));
                new_row.Cells.Add(mBuilder.NewCell(gl_row.CaptureDate, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                new_row.Cells.Add(mBuilder.NewCell(gl_row.EffectiveDate, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                new_row.Cells.Add(mBuilder.NewCell(gl_row.DR, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                new_row.Cells.Add(mBuilder.NewCell(gl_row.CR, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                ret.Add(new_row);

                // Only headers with both a non-null Tag and a non-null Tag.Description get
                // sub-rows, and Tag is checked first so a null Tag is never dereferenced. Each
                // such header costs one awaited fetch, and these fetches run one after another.
                if (gl_row.Tag != null && gl_row.Tag.Description != null)
                {
                    List<GuestLedgerRow> lst = await DayEndAnalysisClass.GuestLedgerPrintReportSubItems(pReportData, gl_row, pReconID);
                    foreach (GuestLedgerRow glsub_row in lst)
                    {
                        new_row = mBuilder.NewRow();
                        new_row.FontBold = glsub_row.FontBold;
                        new_row.Height = 30;
                        new_row.Cells.Add(mBuilder.NewCell(glsub_row.Description, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                        new_row.Cells.Add(mBuilder.NewCell(glsub_row.Folio, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                        new_row.Cells.Add(mBuilder.NewCell(glsub_row.CaptureDate, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                        new_row.Cells.Add(mBuilder.NewCell(glsub_row.EffectiveDate, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                        new_row.Cells.Add(mBuilder.NewCell(glsub_row.DR, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));
                        new_row.Cells.Add(mBuilder.NewCell(glsub_row.CR, alignment: ReportBuilder.XLDrawingHorizontalAlignment.left));

                        // Sub-rows for charges show green, payments blue and CreditActual orange;
                        // any other transaction type keeps the default font colour, and header
                        // rows are never coloured.
                        if (glsub_row.TransTypeID == tranType.charges)
                        {
                            new_row.Style.FontColor = "green";
                        }
                        else if (glsub_row.TransTypeID == tranType.payments)
                        {
                            new_row.Style.FontColor = "blue";
                        }
                        else if (glsub_row.TransTypeID == tranType.CreditActual)
                        {
                            new_row.Style.FontColor = "orange";
                        }
                        ret.Add(new_row);
                    }
                }
            }

            return ret;
        }
    }
}
