/*
 * Builds the debtors (AR) ledger report for one reconciliation ID. It loads the recon data, has
 * DayEndAnalysisClass turn it into labelled printable rows, and lays those rows out in a single
 * five-column ReportModel section. doDebtorLedgerPrint is the entry point, and LoadData runs once
 * the header and columns are set, returning each category row followed by its expanded detail
 * rows. The AccountingReconStruct returned with each batch of sub-items replaces the one passed to
 * the next fetch, so that state flows through the loop in row order. Exceptions are rethrown
 * unchanged to the caller.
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
    public class DebtorsLedger
    {
        /// <summary>
        /// Created once in the constructor and used by both methods, so every section, column, row
        /// and cell comes from the same builder.
        /// </summary>
        private ReportBuilder mBuilder;

        public DebtorsLedger()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Only Item1 of the fetched tuple is used; that struct is passed to LoadData as the
        /// starting state for the sub-item lookups.
        /// </summary>
        public async Task<ReportModel> doDebtorLedgerPrint(int pReconID)
        {
            try
            {
                var reportData = await GarletorMonthEnds.GetDebtorLedgerReportData(pReconID);
                var pReportData = reportData.Item1;

                DebtorLedgerPrintingData DebtorLedgerPrintingData = new DebtorLedgerPrintingData();

                // The Labels on this result feed the subtitles and its Rows drive LoadData, so it
                // must be filled before either step.
                DebtorLedgerPrintingData.itemData = DayEndAnalysisClass.DebtorprintReport(pReportData, pReconID);

                List<string> subtitles = new List<string>();
                subtitles.Add("Debtors (AR) Ledger for:" + DebtorLedgerPrintingData.itemData.Labels.GuestLabel);
                subtitles.Add("Day-end Date:" + DebtorLedgerPrintingData.itemData.Labels.Date);

                DateTime currentDateTime = Methods.GetCurrentDate();
                // Both date arguments get the same current time, and DateGenerated is formatted
                // from it day first with a 24-hour clock.
                ReportModel report = new ReportModel("Debtor Ledger Report", new List<string>(), subtitles, currentDateTime, currentDateTime);
                report.DateGenerated = currentDateTime.ToString("dd/MM/yyyy HH:mm:ss");

                ReportModel.Section DebtorLedger = mBuilder.NewSection();
                // Column order must match the order in which LoadData adds cells to each row:
                // description, folio, effective date, debit, credit. Description is 150 wide and
                // the rest are 90.
                DebtorLedger.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150));
                DebtorLedger.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90));
                DebtorLedger.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90));
                DebtorLedger.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                DebtorLedger.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));

                // Awaited before the section is attached, so the returned report holds every row.
                DebtorLedger.Rows.AddRange(await LoadData(DebtorLedgerPrintingData, pReconID, pReportData));

                report.AddSection(DebtorLedger);
                return report;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task<List<ReportModel.Row>> LoadData(DebtorLedgerPrintingData DebtorLedgerPrintingData, int pReconID, AccountingReconStruct pReportData, bool subrow = false)
        {
            try
            {
                List<ReportModel.Row> Rows = new List<ReportModel.Row>();
                var reportData = pReportData;
                // Each ledger row becomes one report row, with its bold setting taken from the
                // source row.
                foreach (DebtorLedgerRow r in DebtorLedgerPrintingData.itemData.Rows)
                {
                    ReportModel.Row row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, r.FontBold);

                    // Summary rows put Header in the first column, while the detail rows further
                    // down use Description.
                    row.Cells.Add(mBuilder.NewCell(r.Header, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    row.Cells.Add(mBuilder.NewCell(r.Folio, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    row.Cells.Add(mBuilder.NewCell(r.EffectiveDate, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    row.Cells.Add(mBuilder.NewCell(r.DR, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    row.Cells.Add(mBuilder.NewCell(r.CR, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                    Rows.Add(row);
                    // Only rows tagged with one of these eight category names are expanded. A null
                    // Tag or any other description gives just the single summary row.
                    if (r.Tag != null && (r.Tag.Description == "Refunds Adjustments" ||
                        r.Tag.Description == "Deposits Applied Adjustments" ||
                        r.Tag.Description == "Payments Adjustments" || r.Tag.Description == "Deposits Applied" ||
                        r.Tag.Description == "Sales" ||
                        r.Tag.Description == "Expenses" ||
                        r.Tag.Description == "Payments" ||
                        r.Tag.Description == "Refunds"))
                    {
                        // Item2 replaces reportData, so the next category's lookup starts from the
                        // state this one left rather than from pReportData.
                        var data = await DayEndAnalysisClass.DebtorLedgerPrintReportSubItems(r, pReconID, reportData);
                        var subitems = data.Item1;
                        reportData = data.Item2;
                        // Detail rows are added straight after their category row, keeping each
                        // group together.
                        foreach (DebtorLedgerRow _article1 in subitems)
                        {
                            var row1 = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, _article1.FontBold);

                            row1.Cells.Add(mBuilder.NewCell(_article1.Description, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                            row1.Cells.Add(mBuilder.NewCell(_article1.Folio, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                            row1.Cells.Add(mBuilder.NewCell(_article1.EffectiveDate, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                            row1.Cells.Add(mBuilder.NewCell(_article1.DR, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                            row1.Cells.Add(mBuilder.NewCell(_article1.CR, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                            // Colour marks the transaction type: charges are green, payments blue
                            // and actual credits orange. Any other type keeps the default colour.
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
                }

                // Rows follow the order of itemData.Rows, with detail rows interleaved.
                return Rows;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
