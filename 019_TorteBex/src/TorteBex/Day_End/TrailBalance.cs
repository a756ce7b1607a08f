/*
 * Builds a one-section trial balance report for a day-end close as a ReportModel.
 * doTrailBalanceExportPrint sets the title, a two-line footer and thirteen header columns, then
 * asks LoadData for the rows. LoadData writes one row per top-level entry from itemData.Rows. Each
 * entry that has a Debtor is followed by the child rows whose SubRowDropDownName and
 * SubRowDropDownGLCode match its Debtor and GLCode. Child rows come from SubItemData when it has
 * content; otherwise they are fetched entry by entry through DayEndAnalysisClass, with one
 * AccountingExportStruct passed along from each call to the next. Both methods build every
 * section, column, row and cell through the single ReportBuilder created in the constructor.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Linq;
using BelraBex;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using System.Threading.Tasks;

namespace TorteBex.Day_End
{
    /// <summary>
    /// Turns trial balance data that is already prepared into a printable or exportable report. It
    /// keeps no state between calls apart from the builder, so each call of
    /// doTrailBalanceExportPrint starts from fresh lists.
    /// </summary>
    public class TrailBalance
    {
        /// <summary>
        /// Makes every section, column, row and cell of the report. It is assigned once in the
        /// constructor, so it is set before any method of an instance can run.
        /// </summary>
        private ReportBuilder mBuilder = null;

        /// <summary>
        /// Creates the builder up front so that both doTrailBalanceExportPrint and LoadData can use
        /// it without checking for null.
        /// </summary>
        public TrailBalance()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Returns a report with one section whose columns are fixed here and whose rows come from
        /// LoadData. The footer reads itemData.Labels.CloseNumber and Date as they are given. A
        /// null label value prints as empty text through string concatenation, but a null argument,
        /// itemData or Labels throws NullReferenceException before any report is made.
        /// </summary>
        public async Task<ReportModel> doTrailBalanceExportPrint(ExportTrailBalancePrintingData pExportTrailBalancePrintingData)
        {
            // The only handler rethrows, so any failure in building the report or loading rows
            // reaches the caller unchanged.
            try
            {
                // The footer holds two lines in this order: the close number with its date label,
                // then the time the report was generated.
                var footer = new List<string>();
                // CloseNumber and Date are inserted as text, with " - " between them and nothing
                // validated.
                footer.Add("Trial Balance: Day-end: " + pExportTrailBalancePrintingData.itemData.Labels.CloseNumber + " - " + pExportTrailBalancePrintingData.itemData.Labels.Date);
                // The date is written day/month/four-digit year, followed by two spaces and a
                // 24-hour time with seconds. DateGenerated below uses a single space in the same
                // pattern.
                footer.Add("Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss"));

                // This one timestamp is passed as both date arguments of ReportModel and reused
                // for DateGenerated, so those three values agree. The footer line above reads the
                // clock in its own call.
                var currentDate = Methods.GetCurrentDate();

                //Create Report
                var report = new ReportModel(
                    "Trial Balance Report",
                    new List<string>(),
                    footer,
                    currentDate,
                    currentDate);

                // The text form of currentDate, with one space between date and time.
                report.DateGenerated = currentDate.ToString("dd/MM/yyyy HH:mm:ss");

                //Create Section TrailBalance
                var TrailBalance = mBuilder.NewSection();

                #region Create Columns
                //Create Columns
                TrailBalance.Columns.Add(mBuilder.NewColumn("Debtor", true, false, "", "", 0, 0, 150, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                // Every column is made with the same flag and numeric arguments. Only the header
                // text, the width (150, 120, 90) and the alignment differ from one column to
                // another.
                TrailBalance.Columns.Add(mBuilder.NewColumn("GL Code", true, false, "", "", 0, 0, 120, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                TrailBalance.Columns.Add(mBuilder.NewColumn("GL Description", true, false, "", "", 0, 0, 150, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                TrailBalance.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                TrailBalance.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 120, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                TrailBalance.Columns.Add(mBuilder.NewColumn("Bank  Date", true, false, "", "", 0, 0, 120, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                TrailBalance.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 120, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                // The three tax amount columns and Tax % are right-aligned, which matches the
                // alignment LoadData gives their cells in parent rows.
                TrailBalance.Columns.Add(mBuilder.NewColumn("Excl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                TrailBalance.Columns.Add(mBuilder.NewColumn("Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                TrailBalance.Columns.Add(mBuilder.NewColumn("Incl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                TrailBalance.Columns.Add(mBuilder.NewColumn("Tax %", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                // The Dr and Cr columns are centred, and so are the cells LoadData writes under
                // them.
                TrailBalance.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                TrailBalance.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                #endregion

                // LoadData adds cells to each row in the same thirteen-column order declared
                // above. A column added, removed or moved here must be changed in both of its cell
                // blocks as well, or values will fall under the wrong headers. The rows are
                // awaited before the section is added to the report, so the section is complete
                // when AddSection runs.
                TrailBalance.Rows.AddRange(await LoadData(pExportTrailBalancePrintingData));

                //Adding the Trial Balance Section
                report.AddSection(TrailBalance);

                // The returned report holds exactly one section.
                return report;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so the caller sees the exception
                // exactly as it was raised inside the try.
                throw;
            }
        }

        /// <summary>
        /// Flattens the trial balance into a list of report rows: each top-level entry in order,
        /// directly followed by its matching child rows. The result is in display order, parents
        /// first. Each row carries thirteen cells in column order.
        /// </summary>
        private async Task<List<ReportModel.Row>> LoadData(ExportTrailBalancePrintingData pExportTrailBalancePrintingData)
        {
            // This list collects parent and child rows in the order they will print.
            var Rows = new List<ReportModel.Row>();

            // The top-level entries. They are looped over twice below, so a null list throws when
            // either loop reaches it.
            var list = pExportTrailBalancePrintingData.itemData.Rows;
            // A list of lists of child rows, usually one inner list per top-level entry. Only its
            // flattened contents matter, because the grouping below ignores which inner list a row
            // came from.
            var data = pExportTrailBalancePrintingData.SubItemData;

            // Null and empty both trigger a fresh fetch. A non-empty SubItemData is used as given,
            // even if it covers only some entries, and no fetch is made for the rest.
            if (data == null || data.Count <= 0)
            {
                // A new list replaces the local reference only. The caller's SubItemData stays
                // null or empty.
                data = new List<List<TrailBalanceRow>>();
                // One struct is shared by the whole loop. Each call receives the struct returned
                // by the previous call, so the order in which entries are processed can affect the
                // results.
                var subs = new AccountingExportStruct();
                var model = pExportTrailBalancePrintingData.itemData;
                var label = model.Labels;
                // CloseNumber is converted only on this fetch path. When SubItemData is supplied,
                // the value is never parsed. If it cannot be converted to an int, Convert.ToInt32
                // throws and the whole report fails.
                var closeDayNumber = Convert.ToInt32(label.CloseNumber);
                foreach(var row in list)
                {
                    // Entries without a Tag get no fetch and add no inner list. They are still
                    // printed as parent rows later, but they can only get children that an earlier
                    // fetch produced with a matching key.
                    if(row.Tag == null)
                    {
                        continue;
                    }
                    // Fetches the child rows for one entry as a trial balance. The call returns a
                    // tuple: the rows, and the updated struct for the next call.
                    var expand = await BelraBex.DayEndAnalysisClass.TrailBalancePrintReportSubItems(row, closeDayNumber, ReportAccountingType.TrialBalance, subs);
                    // Carries the returned struct into the next iteration. Without this, every
                    // call would start from the first, unchanged struct.
                    var result = expand.Item1; subs = expand.Item2;
                    // Adds one inner list for each entry that has a Tag, in the order the entries
                    // appear.
                    data.Add(result);
                }
            }

            // Groups all child rows by name and GL code joined with a pipe. For example, rows with
            // SubRowDropDownName "ABC" and SubRowDropDownGLCode "1000" share the key "ABC|1000". A
            // null part becomes empty text, so a null name gives "|1000". A lookup returns an
            // empty sequence for a missing key, so the loop below needs no existence check.
            var groups = data.SelectMany(subList => subList).ToLookup(s => s.SubRowDropDownName + "|" + s.SubRowDropDownGLCode);

            // Each entry becomes one parent row, in list order, whether or not it has children.
            foreach (var item in list)
            {
                // A parent row takes its bold setting from the entry. The other style arguments
                // are fixed, with a row height of 30.
                ReportModel.Row RowTrailBalance = mBuilder.NewRow(-1,(ReportModel.EntityTypeEnum) (-1),item.FontBold, pUnderline: false, pFontColor: "", pBackColor: "", pFontSize: 0, pHeight: 30);

                #region Cells Debtor
                // Text cells in parent rows use the General format and left alignment. Only the
                // value differs from block to block, and the block order must stay the same as the
                // column order.
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.Debtor,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum) (-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                    pCellFormat: "General",
                    pIsChecked: false));

                #endregion

                #region Cells GLCode
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.GLCode,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                #region Cells GLDescription
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.GLDescription,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                #region Cells Folio
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.Folio,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                #region Cells EffectiveDate
                // The three date cells, Effective, Bank and Capture, use the dd/MM/yyyy format.
                // Every other cell uses General.
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.EffectiveDate,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                    pCellFormat: "dd/MM/yyyy",
                    pIsChecked: false));
                #endregion

                #region Cells BankDate
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.BankDate,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                    pCellFormat: "dd/MM/yyyy",
                    pIsChecked: false));
                #endregion

                #region Cells CaptureDate
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.CaptureDate,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                    pCellFormat: "dd/MM/yyyy",
                    pIsChecked: false));
                #endregion

                #region Cells ExclTax
                // The amount cells in parent rows are right-aligned with the General format. No
                // number format is applied here, so values appear however the report output
                // renders them.
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.ExclTax,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                #region Cells Tax
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.Tax,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                #region Cells InclTax
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.InclTax,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                #region Cells TaxPercentage
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.TaxPercentage,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                #region Cells TrailBalanceDR
                // The Dr and Cr cells are centred, matching their column headers.
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.TrailBalanceDR,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.center,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                #region Cells TrailBalanceCR
                RowTrailBalance.Cells
                    .Add(mBuilder
                    .NewCell(
                    pCellValue: item.TrailBalanceCR,
                    pCellColumnNo: -1,
                    pCellType: (ReportModel.EntityTypeEnum)(-1),
                    pCellFontBold: false,
                    pCellFontUnderline: false,
                    pCellStyleID: "",
                    pCellStyleName: "",
                    pCellFontSize: 0,
                    pCellRowSpan: 0,
                    pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.center,
                    pCellFormat: "General",
                    pIsChecked: false));
                #endregion

                // The parent row is added before its children, so the children print directly
                // beneath it.
                Rows.Add(RowTrailBalance);
                // A null Debtor gives no children. Without this check the key would become "|"
                // plus the GL code, and could pick up child rows whose name is null or empty.
                if(item.Debtor != null)
                {
// Fill the inner child lists
                    foreach (var inner in groups[item.Debtor + "|" + item.GLCode])
                    {
                        // Reuses the variable for each child row. The parent has already been
                        // added to Rows, so reassigning the variable leaves it unchanged. A child
                        // row's bold setting comes from the child itself. The lookup is not
                        // consumed, so two parents with the same Debtor and GLCode each get the
                        // same children.
                        RowTrailBalance = mBuilder.NewRow(-1, (ReportModel.EntityTypeEnum)(-1), inner.FontBold, pUnderline: false, pFontColor: "", pBackColor: "", pFontSize: 0, pHeight: 30);

#region Cells Debtor
                        // Child cells mirror the parent cells field for field and in the same
                        // column order, so both blocks must be kept in step with the columns.
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.Debtor,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                            pCellFormat: "General",
                            pIsChecked: false));

#endregion

#region Cells GLCode
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.GLCode,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

#region Cells GLDescription
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.GLDescription,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

#region Cells Folio
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.Folio,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

#region Cells EffectiveDate
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.EffectiveDate,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                            pCellFormat: "dd/MM/yyyy",
                            pIsChecked: false));
#endregion

#region Cells BankDate
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.BankDate,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                            pCellFormat: "dd/MM/yyyy",
                            pIsChecked: false));
#endregion

#region Cells CaptureDate
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.CaptureDate,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.left,
                            pCellFormat: "dd/MM/yyyy",
                            pIsChecked: false));
#endregion

#region Cells ExclTax
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.ExclTax,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

#region Cells Tax
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.Tax,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

#region Cells InclTax
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.InclTax,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.right,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

#region Cells TaxPercentage
                        // In child rows the Tax % cell is centred, while the same cell in parent
                        // rows is right-aligned.
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.TaxPercentage,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.center,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

#region Cells TrailBalanceDR
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.TrailBalanceDR,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.center,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

#region Cells TrailBalanceCR
                        RowTrailBalance.Cells
                            .Add(mBuilder
                            .NewCell(
                            pCellValue: inner.TrailBalanceCR,
                            pCellColumnNo: -1,
                            pCellType: (ReportModel.EntityTypeEnum)(-1),
                            pCellFontBold: false,
                            pCellFontUnderline: false,
                            pCellStyleID: "",
                            pCellStyleName: "",
                            pCellFontSize: 0,
                            pCellRowSpan: 0,
                            pCellHorizontalAlignment: ReportBuilder.XLDrawingHorizontalAlignment.center,
                            pCellFormat: "General",
                            pIsChecked: false));
#endregion

                        // Sets the font colour of the child row from its transaction type: charges
                        // are green, payments blue and CreditActual orange. Any other type keeps
                        // the default colour given by NewRow.
                        if (inner.TransTypeID == tranType.charges)
                        {
                            RowTrailBalance.Style.FontColor = "green";
                        }
                        else if (inner.TransTypeID == tranType.payments)
                        {
                            RowTrailBalance.Style.FontColor = "blue";
                        }
                        else if (inner.TransTypeID == tranType.CreditActual)
                        {
                            RowTrailBalance.Style.FontColor = "orange";
                        }

                        // The child row is added after its colour is set, so its style is final
                        // when it joins the list.
                        Rows.Add(RowTrailBalance);
                    }
                }
            }

            // The list holds parents and children in display order. If itemData.Rows is empty, the
            // list is empty and the section has headers only.
            return Rows;
        }
    }
}
