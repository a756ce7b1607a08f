/*
 * Converts a workbook held by a ClosedXML wrapper into a ReportModel of sections, columns, rows
 * and cells, and does all the parsing inside the constructor. A workbook with one sheet becomes
 * one section on the default page. A workbook with several sheets becomes one named page per
 * sheet, with the default page hidden. For each sheet, the first row of the used range becomes the
 * columns and every later row becomes a report row. Merged cells collapse into single cells with a
 * column span. Cell text goes through a cached number-format parser, colours become HTML colour
 * strings, and callers read the finished model through GetReportViewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ExcelNumberFormat;
using ClosedXML.Excel;
using BelraBex;

using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using ReportBuilder = TorteBex.ReportBuilder;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TorteBex.ReportConverter
{
    internal class FromExcelReport
    {
        /// <summary>
        /// Parsed formats keyed by their format string, kept for the life of this instance so each
        /// distinct format is parsed once; formats that turn out invalid are cached too and just
        /// fall back on every lookup.
        /// </summary>
        private Dictionary<string, NumberFormat> mNumberFormats = new Dictionary<string, NumberFormat>();

        private ClosedXML mExcelView;
        private ReportModel mReportViewer;

        private ReportBuilder mBuilder;

        /// <summary>
        /// Maps a getCellKey value to the column span of the merged range that contains the cell;
        /// every cell of the range is entered, not only its top-left one. Reassigned per sheet in
        /// convertSheetToSection before its rows are read.
        /// </summary>
        private Dictionary<long, int> mMergedColSpans;

        public FromExcelReport(ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, bool pExcludeGeneratedForText = false)
        {
            if (string.IsNullOrEmpty(pHeader))
            {
                // The fallback title is read before setActiveSheet(1) runs below, so it comes from
                // whichever sheet is active when the wrapper is passed in.
                pHeader = pExcelView.getActiveSheetName();
            }

            mExcelView = pExcelView;
            mReportViewer = new ReportModel(pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate, pExcludeGeneratedForText);
            mReportViewer.DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");
            mBuilder = new ReportBuilder();
            mExcelView.setActiveSheet(1);

            // Runs last because it writes into mReportViewer and uses mBuilder, both of which must
            // already exist.
            parseExcelToViewer();
        }

        private void parseExcelToViewer()
        {
            var worksheets = mExcelView.WorkBook.Worksheets;

            if (worksheets.Count == 1)
            {
                // A single sheet shows on the default page, so it is added as a plain section
                // rather than a named page.
                mReportViewer.HideDefaultPage = false;

                IXLWorksheet worksheetRead;
                var section = getWorksheetAsSection(1, out worksheetRead);
                // A section whose Rows or Columns is null is left out of the report rather than
                // added empty.
                if (section.Rows != null && section.Columns != null)
                {
                    mReportViewer.AddSection(section);
                }
            }
            else
            {
                mReportViewer.HideDefaultPage = true;

                // ClosedXML worksheet positions are 1-based, hence the inclusive loop from 1.
                for (int i = 1; i <= worksheets.Count; i++)
                {
                    IXLWorksheet worksheet;
                    var section = getWorksheetAsSection(i, out worksheet);
                    if (section.Rows != null && section.Columns != null)
                    {
                        mReportViewer.AddPage(worksheet.Name, section);
                    }
                }
            }
        }

        private ReportModel.Section getWorksheetAsSection(int pWorksheetIndex, out IXLWorksheet worksheet)
        {
            var section = new ReportModel.Section();

            var worksheets = mExcelView.WorkBook.Worksheets;
            worksheet = worksheets.Worksheet(pWorksheetIndex);
            // An unnamed or missing sheet yields the plain new Section created above, which the
            // caller then checks for null Rows or Columns.
            if (worksheet != null && !string.IsNullOrEmpty(worksheet.Name))
            {
                section = convertSheetToSection(worksheet);
            }

            return section;
        }

        private ReportModel.Section convertSheetToSection(IXLWorksheet pWorksheet)
        {
            var section = mBuilder.NewSection();

            // Counts how many columns of the current merge are still to be consumed; 1 means no
            // merge is in progress.
            int mergedCells = 0;
            bool isFirstRow = true;

            IXLRange usedRange;
            IXLRanges headerRanges;

            // Any exception while finding the used bounds or header ranges returns the builder's
            // section as it is, with no columns or rows added.
            try
            {
                var firstrow = 0;
                var lastrow = 0;
                var firstcol = 0;
                var lastcol = 0;
                var firstrowUsed = pWorksheet.FirstRowUsed();
                var firstcolUsed = pWorksheet.FirstColumnUsed();

                if (pWorksheet != null && firstrowUsed != null
                    && firstcolUsed != null)
                {
                    firstrow = pWorksheet.FirstRowUsed().RowNumber();
                    lastrow = pWorksheet.LastRowUsed().RowNumber();
                    firstcol = pWorksheet.FirstColumnUsed().ColumnNumber();
                    lastcol = pWorksheet.LastColumnUsed().ColumnNumber();
                }
                usedRange = pWorksheet.Range(firstrow, firstcol, lastrow, lastcol);

                // Ranges the wrapper reports as column headers; rows or header cells whose whole
                // row matches one of them are marked sticky.
                headerRanges = mExcelView.getColumnHeadersRanges(pWorksheet);
            }
            catch (Exception)
            {
                return section;
            }

            var rows = usedRange.Rows().ToList();

            // Must be rebuilt here because the lookup is keyed by row and column only, so entries
            // from a previous sheet would be wrong for this one.
            mMergedColSpans = buildMergedColSpans(pWorksheet);

            // iterate over table rows and convert them to printable rows
            foreach (var row in rows)
            {
                // Reset per row so a merge never carries over from the end of one row into the
                // next.
                mergedCells = 1;

                // if we are at the first row, we parse the excel row using 'Columns' sections.
                // Otherwise, we use 'Rows' sections.
                if (isFirstRow)
                {
                    isFirstRow = false;

                    // iterate over header cells and convert them to columns, and then add them to the report view
                    var cols = row.Cells().ToList();
                    IXLCell curMergedCol = null;
                    var mergedColWidth = 0;
                    var mergedColsWidths = new List<int>();
                    foreach (var col in cols)
                    {
                        var colWidthAsPixels = getCellWidthAsPixels(col);
                        try
                        {
                            var isColumnMerged = col.IsMerged();
                            // Trace for one merge over A to C: at A the span 3 is stored and A is
                            // held as the source; at B the count drops to 2 and the cell is
                            // skipped; at C the count drops to 1 and one column is emitted. That
                            // column has span 3, A's title and style, and the widths gathered from
                            // A, B and C.
                            if (mergedCells == 1 && isColumnMerged)
                            {
                                mergedCells = col.MergedRange().RangeAddress.ColumnSpan;
                                mergedColWidth = mergedCells;
                                curMergedCol = col;
                                mergedColsWidths.Add(colWidthAsPixels);
                                continue;
                            }
                            else if (mergedCells == 2 && isColumnMerged)
                            {
                                mergedColsWidths.Add(colWidthAsPixels);
                                mergedCells--;
                            }
                            else if (isColumnMerged && mergedCells > 2)
                            {
                                mergedCells--;
                                mergedColsWidths.Add(colWidthAsPixels);
                                continue;
                            }
                        }
                        catch (Exception exp)
                        {
                            // The failure is logged against the active venue and then rethrown, so
                            // conversion of the whole workbook stops.
                            int nVenueId = GarletorCache.ActiveVenue.VenueID;
                            Logging.CustomLogger.CreateLog(nVenueId, LordaliaLogType.Error, "Error in converting sheet to section:" + exp.ToString(), exp);
                            throw;
                        }

                        // Only for an unmerged cell does this stay 1; the merged branch below
                        // replaces it with the stored span.
                        var colSpan = mergedCells;

                        var mergedCols = new List<int>();

                        var colTitle = string.Empty;
                        var isBold = false;
                        var isUnderline = false;
                        var type = 0;
                        var foreColor = string.Empty;
                        var backColor = string.Empty;
                        var textAlignment = ReportBuilder.XLDrawingHorizontalAlignment.left;

                        if (curMergedCol == null)
                        {
                            colTitle = col.GetFormattedString();
                            isBold = col.Style.Font.Bold;
                            isUnderline = col.Style.Font.Underline != XLFontUnderlineValues.None;
                            type = 0;

                            textAlignment = getCellAlignment(col);
                            getCellColor(col.Style.Font, col.Style.Fill, out foreColor, out backColor);
                        }
                        else
                        {
                            // The title, styles and span come from the merge's first cell, because
                            // in a merged range that is where ClosedXML keeps the value and
                            // format; the width argument below is still that of the last merged
                            // cell.
                            colSpan = mergedColWidth;
                            mergedCols = mergedColsWidths;

                            colTitle = curMergedCol.GetFormattedString();
                            isBold = curMergedCol.Style.Font.Bold;
                            isUnderline = curMergedCol.Style.Font.Underline != XLFontUnderlineValues.None;
                            type = 0;

                            textAlignment = getCellAlignment(curMergedCol);
                            getCellColor(curMergedCol.Style.Font, curMergedCol.Style.Fill, out foreColor, out backColor);
                        }

                        var column = mBuilder.NewColumn(colTitle, isBold, isUnderline, foreColor, backColor,
                            type, 0, colWidthAsPixels, colSpan > 0 ? colSpan : 0, textAlignment, mergedCols);
                        // Cleared so that the next unmerged header cell uses its own text and
                        // style.
                        curMergedCol = null;

                        column.Style.Sticky = checkIfRangeIsHeader(headerRanges, row.AsRange());

                        section.Columns.Add(column);
                    }
                }
                // if we are not on the first row, then read it as a row
                else
                {
                    // initialize new rows
                    var rowView = mBuilder.NewRow(-1, (ReportModel.EntityTypeEnum)(-1), false, false,
                        "", "", 0, 30);

                    // iterate over the table row and convert it to a printable row
                    var rowCells = row.Cells().ToList();
                    for (int i2 = 0; i2 < rowCells.Count; i2++)
                    {
                        var cell = rowCells[i2];
                        // Every cell of a merged range is in the lookup, so each row of a
                        // vertically merged block also gets its own spanning cell.
                        var isMergedCol = mMergedColSpans.TryGetValue(getCellKey(cell.Address.RowNumber, cell.Address.ColumnNumber), out int mergedForwardWidth);
                        // Trace for a span of 3 starting at B: at B the count becomes 3 and one
                        // cell with span 3 is emitted. C and D only count down to 1 and are
                        // skipped. E, unmerged, is emitted with span 1.
                        if (mergedCells == 1 && isMergedCol)
                        {
                            mergedCells = mergedForwardWidth;
                        }
                        else if (mergedCells != 1 && isMergedCol)
                        {
                            mergedCells--;
                            continue;
                        }

                        var style = cell.Style;
                        // The raw format string is used both to render the text and, passed to
                        // NewCell, to travel with the cell.
                        var numberFormat = style.NumberFormat.Format;
                        var txt = getFormattedString(cell, numberFormat);
                        var isBold = style.Font.Bold;
                        var isUnderline = style.Font.Underline != XLFontUnderlineValues.None;
                        var type = 0;
                        var textAlignment = getCellAlignment(style);

                        string foreColor;
                        string backColor;
                        getCellColor(style.Font, style.Fill, out foreColor, out backColor);

                        var cellView = mBuilder.NewCell(txt, -1, (ReportModel.EntityTypeEnum)(-1), isBold, isUnderline,
                            foreColor, backColor, type, mergedCells > 0 ? mergedCells : 0, textAlignment, numberFormat);

                        rowView.Cells.Add(cellView);
                    }

                    // A row is sticky only when its whole used-range row equals one of the header
                    // ranges.
                    rowView.Style.Sticky = checkIfRangeIsHeader(headerRanges, row.AsRange());

                    section.Rows.Add(rowView);
                }
            }

            return section;
        }

        private bool checkIfRangeIsHeader(IXLRanges pHeaderRanges, IXLRange pRange)
        {
            if (pHeaderRanges != null && pHeaderRanges.Count > 0 && pHeaderRanges.Contains(pRange))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes empty rows at the top, which shifts later rows up, until row 1 has content. This
        /// changes the worksheet itself, and the re-read row number is then returned.
        /// </summary>
        private int startOnFirstDataRow(IXLWorksheet pWorksheet)
        {
            var firstRow = pWorksheet.FirstRowUsed().RowNumber();
            if (firstRow != 1)
            {
                while (pWorksheet.Row(1).IsEmpty())
                {
                    pWorksheet.Row(1).Delete();
                }

                firstRow = pWorksheet.FirstRowUsed().RowNumber();
            }

            return firstRow;
        }

        private int getCellWidthAsPixels(IXLCell cell)
        {
            // Column width is scaled by 9 and rounded; for example, a width of 8.43 gives 75.87,
            // which becomes 76.
            var conversionConstant = 9;

            var pixelWidth = Convert.ToInt32(cell.WorksheetColumn().Width * conversionConstant);

            return pixelWidth;
        }

        private Dictionary<long, int> buildMergedColSpans(IXLWorksheet pWorksheet)
        {
            var mergedColWidths = new Dictionary<long, int>();

            // Each cell in the range gets the range's column span; the row span is not stored.
            foreach (var mergedRange in pWorksheet.MergedRanges)
            {
                var rangeAddress = mergedRange.RangeAddress;
                var columnSpan = rangeAddress.ColumnSpan;

                for (int row = rangeAddress.FirstAddress.RowNumber; row <= rangeAddress.LastAddress.RowNumber; row++)
                {
                    for (int col = rangeAddress.FirstAddress.ColumnNumber; col <= rangeAddress.LastAddress.ColumnNumber; col++)
                    {
                        mergedColWidths[getCellKey(row, col)] = columnSpan;
                    }
                }
            }

            return mergedColWidths;
        }

        private static long getCellKey(int pRow, int pCol)
        {
            // Row goes in the bits above bit 20 and the column in the low 20 bits. Excel's 16384
            // columns fit in 14 bits, so no two cells share a key; for example, row 2, column 3
            // gives 2 × 1048576 + 3 = 2097155.
            return ((long)pRow << 20) | (uint)pCol;
        }

        private string getFormattedString(IXLCell pCell, string pNumberFormat)
        {
            // With no explicit format, ClosedXML's own formatted text is used and the cache is not
            // touched.
            if (string.IsNullOrWhiteSpace(pNumberFormat))
            {
                return pCell.GetFormattedString();
            }

            if (!mNumberFormats.TryGetValue(pNumberFormat, out NumberFormat numberFormat))
            {
                numberFormat = new NumberFormat(pNumberFormat);
                mNumberFormats[pNumberFormat] = numberFormat;
            }

            if (!numberFormat.IsValid)
            {
                return pCell.GetFormattedString();
            }

            object value;
            // A formula cell's value is only recomputed when it is a single-column SUM; any other
            // formula keeps ClosedXML's formatted text.
            if (pCell.HasFormula)
            {
                if (!tryGetColumnSum(pCell, out double columnSum))
                {
                    return pCell.GetFormattedString();
                }

                value = columnSum;
            }
            else
            {
                value = pCell.Value;
            }

            return FormatValue(pCell, value, numberFormat);
        }

        /// <summary>
        /// Formats with the invariant culture, so decimal and group separators do not depend on the
        /// machine's locale. Any exception from the formatter falls back to ClosedXML's text
        /// instead of failing the report.
        /// </summary>
        internal static string FormatValue(IXLCell pCell, object pValue, NumberFormat pNumberFormat)
        {
            if (!pNumberFormat.IsValid)
            {
                return pCell.GetFormattedString();
            }

            try
            {
                return pNumberFormat.Format(pValue, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return pCell.GetFormattedString();
            }
        }

        /// <summary>
        /// Matches a whole formula such as SUM($B$2:B9), with optional dollar signs, case ignored
        /// and surrounding spaces allowed. The backreference requires both ends to name the same
        /// column, so SUM(B2:C9) does not match; for SUM($B$2:B9) the groups are B, 2 and 9.
        /// </summary>
        private static readonly Regex mSingleColumnSum = new Regex(
            @"^\s*SUM\(\$?([A-Z]{1,3})\$?(\d+):\$?\1\$?(\d+)\)\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static bool tryGetColumnSum(IXLCell pCell, out double pSum)
        {
            pSum = 0;

            var match = mSingleColumnSum.Match(pCell.FormulaA1);
            if (!match.Success)
            {
                return false;
            }

            int column = XLHelper.GetColumnNumberFromLetter(match.Groups[1].Value);
            // NumberStyles.None accepts digits only, which is all the pattern can capture, and
            // TryParse fails on numbers too large for an int.
            if (!int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int firstRow)
                || !int.TryParse(match.Groups[3].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int lastRow))
            {
                return false;
            }

            // Rejects columns or rows outside the sheet's limits and reversed ranges such as
            // SUM(B9:B2).
            if (column < 1 || column > XLHelper.MaxColumnNumber
                || firstRow < 1 || lastRow > XLHelper.MaxRowNumber
                || firstRow > lastRow)
            {
                return false;
            }

            double sum = 0;
            // Only used cells are visited, so blank cells add nothing. For example, B2 = 5, B3 =
            // 7.5 and an empty B4 give 12.5.
            foreach (var target in pCell.Worksheet.Range(firstRow, column, lastRow, column).CellsUsed())
            {
                // A formula inside the range is not evaluated, so the whole sum gives up and the
                // caller falls back to ClosedXML's text.
                if (target.HasFormula)
                {
                    return false;
                }

                var value = target.Value;
                if (target.DataType == XLDataType.Number && value is double valueAsDouble)
                {
                    sum += valueAsDouble;
                }
                else if (!(target.DataType == XLDataType.Text
                    && value is string valueAsString && valueAsString.Length == 0))
                {
                    return false;
                }
            }

            pSum = sum;
            return true;
        }

        private ReportBuilder.XLDrawingHorizontalAlignment getCellAlignment(IXLCell cell)
        {
            return getCellAlignment(cell.Style);
        }

        /// <summary>
        /// Only Center and Right are mapped; General, Justify, Fill and every other horizontal
        /// value render as left.
        /// </summary>
        private ReportBuilder.XLDrawingHorizontalAlignment getCellAlignment(IXLStyle pStyle)
        {
            ReportBuilder.XLDrawingHorizontalAlignment textAlignment;
            switch (pStyle.Alignment.Horizontal)
            {
                case XLAlignmentHorizontalValues.Center:
                    textAlignment = ReportBuilder.XLDrawingHorizontalAlignment.center;
                    break;

                case XLAlignmentHorizontalValues.Right:
                    textAlignment = ReportBuilder.XLDrawingHorizontalAlignment.right;
                    break;

                default:
                    textAlignment = ReportBuilder.XLDrawingHorizontalAlignment.left;
                    break;
            }

            return textAlignment;
        }

        private void getCellColor(IXLFont pFont, IXLFill pFill, out string outFontColor, out string outBackColor)
        {
            outFontColor = getColorFromExcel(pFont.FontColor, true);
            outBackColor = getColorFromExcel(pFill.BackgroundColor, false);
        }

        private string getColorFromExcel(XLColor pExcelColor, bool pIsForeColor)
        {
            // Defaults are black text and a transparent background; they remain when the colour
            // type or theme colour matches none of the cases below.
            string result = "";

            if (pIsForeColor)
            {
                result = Color.Black.ToHtmlColor();
            }
            else
            {
                result = Color.Transparent.ToHtmlColor();
            }

            switch (pExcelColor.ColorType)
            {
                case XLColorType.Color:
                    result = pExcelColor.Color.ToHtmlColor();
                    break;

                // An indexed colour is read through the same Color property as an explicit one.
                case XLColorType.Indexed:
                    result = pExcelColor.Color.ToHtmlColor();
                    break;

                case XLColorType.Theme:
                    // A theme colour is looked up in this workbook's theme. Any tint on the
                    // XLColor is not applied, only the base theme colour.
                    var theme = mExcelView.WorkBook.Theme;

                    switch (pExcelColor.ThemeColor)
                    {
                        case XLThemeColor.Background1:
                            result = theme.Background1.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Text1:
                            result = theme.Text1.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Background2:
                            result = theme.Background2.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Text2:
                            result = theme.Text2.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Accent1:
                            result = theme.Accent1.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Accent2:
                            result = theme.Accent2.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Accent3:
                            result = theme.Accent3.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Accent4:
                            result = theme.Accent4.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Accent5:
                            result = theme.Accent5.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Accent6:
                            result = theme.Accent6.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.Hyperlink:
                            result = theme.Hyperlink.Color.ToHtmlColor();
                            break;

                        case XLThemeColor.FollowedHyperlink:
                            result = theme.FollowedHyperlink.Color.ToHtmlColor();
                            break;

                    }

                    break;
            }

            return result;
        }

        #region Properties
        /// <summary>
        /// Returns the model filled during construction; there is no separate build step to call
        /// first.
        /// </summary>
        internal ReportModel GetReportViewer()
        {
            return mReportViewer;
        }
        #endregion
    }
}
