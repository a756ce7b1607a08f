/*
 * Builds the deposit ledger report for one reconciliation ID. It fetches the recon data, has
 * DayEndAnalysisClass shape it into labelled rows, and lays them out in one six-column ReportModel
 * section. Every summary row is expanded here, not just selected categories. Each sub-item lookup
 * receives the same AccountingReconStruct that was first fetched, so no state passes from one
 * row's lookup to the next. Detail rows follow their parent row and are coloured by transaction
 * type, and exceptions are rethrown to the caller.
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
    public class DepositLedger
    {
        private ReportBuilder mBuilder;

        public DepositLedger()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Uses Item1 of the fetched tuple, builds the labels and columns, then awaits LoadData
        /// before adding the section to the report.
        /// </summary>
        public async Task<ReportModel> doDepositLedgerPrint(int pReconID)
        {
            try
            {
                var reportData = await GarletorMonthEnds.GetDepositLedgerReportData(pReconID);
                var pReportData = reportData.Item1;

                DepositLedgerPrintingData DepositLedgerPrintingData = new DepositLedgerPrintingData();

                DepositLedgerPrintingData.itemData = DayEndAnalysisClass.DepositLedgerPrintReport(pReportData, pReconID);

                List<string> subtitles = new List<string>();
                // Subtitles take the DpLabel and Date labels produced by DepositLedgerPrintReport,
                // so that call must come first.
                subtitles.Add("Deposit Ledger for:" + DepositLedgerPrintingData.itemData.Labels.DpLabel);
                subtitles.Add("Day-end Date:" + DepositLedgerPrintingData.itemData.Labels.Date);

                DateTime currentDateTime = Methods.GetCurrentDate();
                ReportModel report = new ReportModel("Deposit Ledger Report", new List<string>(), subtitles, currentDateTime, currentDateTime);
                // Generation time is stamped day first with a 24-hour clock, and the same value
                // fills both date arguments of the model.
                report.DateGenerated = currentDateTime.ToString("dd/MM/yyyy HH:mm:ss");

                ReportModel.Section DepositLedger = mBuilder.NewSection();
                // The six columns are in the same order as the six cells each row gets in
                // LoadData. The Capture Date column sits between Folio and Effective Date.
                DepositLedger.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150));
                DepositLedger.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90));
                DepositLedger.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90));
                DepositLedger.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90));
                DepositLedger.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                DepositLedger.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));

                // Here LoadData takes the struct before the recon ID.
                DepositLedger.Rows.AddRange(await LoadData(DepositLedgerPrintingData, pReportData, pReconID));

                report.AddSection(DepositLedger);
                return report;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task<List<ReportModel.Row>> LoadData(DepositLedgerPrintingData DepositLedgerPrintingData, AccountingReconStruct pReportData, int pReconID)
        {
            try
            {
                List<ReportModel.Row> Rows = new List<ReportModel.Row>();

                foreach (DepositLedgerRow r in DepositLedgerPrintingData.itemData.Rows)
                {
                    // The block below builds and adds the summary row before its sub-items are
                    // fetched, so the summary always precedes its details.
                    ReportModel.Row row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, r.FontBold);
                    {
                        // Summary rows show OBHeader and leave the folio cell empty, keeping the
                        // six-cell layout lined up with the columns.
                        row.Cells.Add(mBuilder.NewCell(r.OBHeader, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        row.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        row.Cells.Add(mBuilder.NewCell(r.CaptureDate, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        row.Cells.Add(mBuilder.NewCell(r.EffectiveDate, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        row.Cells.Add(mBuilder.NewCell(r.DR, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        row.Cells.Add(mBuilder.NewCell(r.CR, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                        Rows.Add(row);
                    }
                    // Called for every summary row with the original pReportData. An empty result
                    // adds nothing beneath that row.
                    var subitems = await DayEndAnalysisClass.DepositLedgerPrintReportSubItems(pReportData, r, pReconID);

                    foreach (DepositLedgerRow _article1 in subitems)
                    {
                        var row1 = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, _article1.FontBold);

                        row1.Cells.Add(mBuilder.NewCell(_article1.Description, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        row1.Cells.Add(mBuilder.NewCell(_article1.Folio, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        row1.Cells.Add(mBuilder.NewCell(_article1.CaptureDate, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        row1.Cells.Add(mBuilder.NewCell(_article1.EffectiveDate, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                        // Detail-row amounts are right-aligned to sit under the right-aligned Dr
                        // and Cr headers, while summary-row amounts are left-aligned.
                        row1.Cells.Add(mBuilder.NewCell(_article1.DR, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));
                        row1.Cells.Add(mBuilder.NewCell(_article1.CR, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));

                        // Charges are green, payments blue and actual credits orange; any other
                        // type keeps the default colour.
                        if (_article1.TransTypeID == tranType.charges)
                        {
                            row1.Style.FontColor = "green";
                        }
                        else if (_article1.TransTypeID == tranType.Payment) { row1.Style.FontColor = "blue"; }
                        else if (_article1.TransTypeID == tranType.CreditActual)
                        { row1.Style.FontColor = "orange"; }
                        Rows.Add(row1);
                    }
                }

                // Each summary row is followed by its own detail rows, in source order.
                return Rows;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
