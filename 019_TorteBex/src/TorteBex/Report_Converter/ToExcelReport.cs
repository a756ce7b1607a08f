/*
 * Turns a ReportModel into an Excel workbook: the constructor creates the ClosedXML wrapper and
 * renders everything at once, and GetBytes then returns the workbook bytes. Rendering walks the
 * model top down with mRow and mCol as a shared write cursor. printHeader writes the venue and
 * title block, printSections writes each section's column captions and rows, and printRows
 * recurses into sub-rows and groups them. Cell text is inspected to decide whether it is written
 * as a decimal, a date or text, and row, cell and column styles are copied onto the sheet, with
 * merged cells advancing the column cursor.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using static Infrastructure.Common.Models.ReportModel;
using Column = Infrastructure.Common.Models.ReportModel.Column;

namespace TorteBex.ReportConverter
{
    public class ToExcelReport
    {
        //Constants
        public const string ExcelDateFormat = @"dd""/""MM""/""yyyy";
        /// <summary>
        /// Both formats quote their separators, which makes them literal to Excel and to .NET
        /// alike. The same string therefore serves as the Excel number format and as the
        /// TryParseExact pattern, whatever the culture's date separator.
        /// </summary>
        public const string ExcelDateTimeFormat = @"dd""/""MM""/""yyyy HH"":""mm"":""ss";

        public ClosedXML mExcelView;
        private ReportModel mReport;
        /// <summary>
        /// mCol and mRow are the 1-based cursor that every helper reads and advances.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Columns that already received a date column format during the current printSections
        /// call.
        /// </summary>
        private readonly HashSet<int> mColFormatsApplied = new HashSet<int>();
        /// <summary>
        /// Rendering happens inside the constructor, so the model must be complete before
        /// construction; later changes to it do not reach the workbook.
        /// </summary>
        public ToExcelReport(ReportModel pReport)
        {
            mReport = pReport;
            mExcelView = new ClosedXML(mReport.Header);
            mCol = 1;
            mRow = 1;
            mExcelView.setAllContentAlignment(ContentAlignment.MiddleLeft);
            convertToExcel();
        }

        private void convertToExcel()
        {
            printHeader();
            // With pages, the model's own Sections form a first sheet unless HideDefaultPage is
            // set, and each page gets a sheet of its own.
            if (mReport.Pages != null && mReport.Pages.Count > 0)
            {
                // Tracks the 1-based index of the sheet being filled so that sheet can be
                // activated before its rows are adjusted.
                int tPageNum = 1;
                Boolean sheetUsed = false;
                if (mReport.HideDefaultPage == false)
                {
                    printSections(mReport.Sections);
                    sheetUsed = true;
                }
                foreach (ReportModel.Page page in mReport.Pages)
                {
                    mCol = 1;
                    // Example: with the default page shown and two pages, the pages land on sheets
                    // 2 and 3. With it hidden, the first page renames sheet 1, which already
                    // carries the header, and the second page becomes sheet 2.
                    if (sheetUsed)
                    {
                        // A new sheet restarts the cursor at row 1 and repeats the header block.
                        mExcelView.addSheet(page.Name);
                        mRow = 1;
                        tPageNum += 1;
                        mExcelView.setAllContentAlignment(ContentAlignment.MiddleLeft);
                        printHeader();
                    }
                    else
                    {
                        // mRow is not reset here, so the header already printed on sheet 1 stays
                        // above this page's sections.
                        mExcelView.setActiveSheetName(page.Name);
                        sheetUsed = true;
                        mExcelView.setAllContentAlignment(ContentAlignment.MiddleLeft);
                    }
                    printSections(page.Sections);
                    mExcelView.setActiveSheet(tPageNum);
                    adjustToContents();
                }
                // Makes the first sheet the active one once all pages are written.
                mExcelView.setActiveSheet(1);
            }
            else
            {
                printSections(mReport.Sections);
                adjustToContents();
            }
        }

        private void adjustToContents()
        {
            mExcelView.adjustRowsToContents();
        }

        /// <summary>
        /// Excel column width is the number of characters that can be shown in the cell (in the standard font) 
        /// multiplied by something
        /// </summary>
        public double GetColWidthAsExcelUnits(double pWidth)
        {
            // Divides by 9 and rounds to a whole number with Convert.ToInt32, so a width of 100
            // gives 11.
            double tScaleFactor = 9;
            return Convert.ToInt32(pWidth / tScaleFactor);
        }

        private void printHeader()
        {
            // Row layout is the venue name in bold size 10, then one blank row, then the title
            // block, then one blank row after it.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Name);
            mRow++;
            mRow++;
            mCol = 1;



            //***********DISPLAY HEADER DEPENDING ON THE REPORT********//
            if (mReport.Header.ToLower().Contains("trial balance"))
            {
                // When the header contains "trial balance" in any letter case, the descriptions in
                // bold replace the title line. The header itself is used only when there are no
                // descriptions.
                if (mReport.Description != null && mReport.Description.Count > 0)
                {
                    foreach (String description in mReport.Description)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, description);
                        mRow++;
                    }
                }
                else
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, mReport.Header);
                    mRow++;
                }
            }
            else
            {
                // Other reports get the header, every sub-header and the generation time in bold,
                // followed by a blank row and the plain description lines if there are any.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, mReport.Header);
                mRow++;

                foreach (String tSubHeader in mReport.SubHeaders)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, tSubHeader);
                    mRow++;
                }
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Generated on " + mReport.DateGenerated);
                mRow++;
                if (mReport.Description != null && mReport.Description.Count > 0)
                {
                    mExcelView.setCellValue(mRow, mCol, "");
                    mRow++;
                    foreach (String description in mReport.Description)
                    {
                        mExcelView.setCellValue(mRow, mCol, description);
                        mRow++;
                    }
                }
            }

            mRow++;
        }

        private void printSections(List<Section> pSections)
        {
            // Clearing here lets the columns of each new sheet receive their date format again.
            mColFormatsApplied.Clear();

            // loop through sections and get their columns and print
            foreach (Section tSection in pSections)
            {
                printColumns(tSection);
                printRows(tSection.Rows);

                // Two blank rows separate consecutive sections.
                mRow++;
                mRow++;
            }
        }

        private void printColumns(Section pSection)
        {
            mCol = 1;
            foreach (Column tCol in pSection.Columns)
            {
                mExcelView.setCellValue(mRow, mCol, "'" + tCol.Text);
                setColumnStyles(tCol.Style);
                // setColumnStyles may already have moved mCol onto the end of a merged caption, so
                // this increment puts the next caption after the merged range.
                mCol++;
            }

            mRow++;
        }

        private void printRows(List<Row> pRows)
        {
            foreach (Row tRow in pRows)
            {
                // The row style is applied before the cells, so each cell's own style, set later,
                // overrides it.
                setRowStyles(tRow.Style);
                printRowCells(tRow.Cells);
                // Sub-rows are written directly under their parent, recursing for deeper levels,
                // then grouped starting at tStart and collapsed. Example: a parent on row 10 with
                // three plain sub-rows puts them on rows 11 to 13 and calls group(11, 14), and the
                // next parent row is 15.
                int tStart = mRow + 1;
                if (tRow.SubRows != null && tRow.SubRows.Count > 0)
                {
                    mRow++;
                    printRows(tRow.SubRows);
                    mExcelView.group(tStart, tStart + tRow.SubRows.Count);
                    mExcelView.collapseRows();
                }
                mRow++;
            }
        }

        private void printRowCells(List<Cell> pRowCells)
        {
            mCol = 1;
            string tCellText = String.Empty;

            foreach (Cell tCell in pRowCells)
            {
                tCellText = tCell.Text;
                // Empty text leaves the cell unwritten and unstyled but still uses up a column.
                if (string.IsNullOrEmpty(tCellText))
                {
                    mCol++;
                    continue;
                }
                // tcheck and tvalue carry a parsed currency amount from the checks below to the
                // write step.
                bool tcheck = false;
                decimal tvalue = 0;


                //Save any money values back in their decimal format.
                if (tCellText.StartsWith("+"))
                {//Checks for plus numbers...
                    mExcelView.setCellFormatText(mRow, mCol);
                }
                else if (tCellText.StartsWith(GarletorCache.ActiveVenue.CurrencySymbol + " "))
                {//Checks for currency...
                    // This branch runs only for text starting with the venue's currency symbol and
                    // a space. It strips the symbol, spaces and thousands commas and parses with
                    // the invariant culture: with symbol "$", "$ 1,234.50" becomes 1234.50. Text
                    // that fails to parse is written as text.
                    var tsText = string.IsNullOrEmpty(GarletorCache.ActiveVenue.CurrencySymbol) ? tCellText.Replace(" ", string.Empty).Replace(",", string.Empty).Trim() : tCellText.Replace(GarletorCache.ActiveVenue.CurrencySymbol, "").Replace(" ", string.Empty).Replace(",", string.Empty).Trim();
                    decimal value;
                    if (decimal.TryParse(tsText, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        tcheck = true;
                        tvalue = value;
                    }
                }
                else
                {
                    // Text with a colon or a minus but no slash covers times and negative numbers.
                    // The next checks catch strings of 7 to 15 characters without slash, comma or
                    // dot, and comma decimals such as "12,5" that parse once the comma becomes a
                    // dot.
                    if ((tCellText.Contains(":") || tCellText.Contains("-")) && !tCellText.Contains("/"))
                    {//Checks for time or negative numbers...
                        mExcelView.setCellFormatText(mRow, mCol);
                    }
                    else if (!tCellText.Contains("/") && !tCellText.Contains(",") && !tCellText.Contains(".") && tCellText.Length >= 7 && tCellText.Length <= 15)
                    {//Checks for phonenumbers...
                        mExcelView.setCellFormatText(mRow, mCol);
                    }
                    else if (tCellText.Contains(",") && double.TryParse(tCellText.Replace(",","."), NumberStyles.Any, CultureInfo.InvariantCulture, out var dTemp))
                    {//Checks for doubles
                        mExcelView.setCellFormatText(mRow, mCol);
                    }
                }



                // Dates are chosen by the cell's number format as well as its text. A format
                // containing hh:mm:ss with text matching ExcelDateTimeFormat is written as a
                // DateTime, and likewise for dd/mm/yyyy with ExcelDateFormat. Otherwise the value
                // falls through to the currency or text write.
                var tNumberFormat = tCell.Style.NumberFormat?.ToLower() ?? "";
                if (tNumberFormat.Contains("hh:mm:ss") && DateTime.TryParseExact(tCell.Text.Trim(), ExcelDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var tDateTime))
                {
                    mExcelView.setCellValue(mRow, mCol, tDateTime);
                    mExcelView.setCellFormat(mRow, mCol, ExcelDateTimeFormat);
                    // HashSet.Add returns true only the first time, so the column format is set
                    // once per column per printSections call.
                    if (mColFormatsApplied.Add(mCol))
                    {
                        mExcelView.setColFormat(mCol, ExcelDateTimeFormat);
                    }
                }
                else if (tNumberFormat.Contains("dd/mm/yyyy") && DateTime.TryParseExact(tCell.Text.Trim(), ExcelDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var tDateOnly))
                {
                    mExcelView.setCellValue(mRow, mCol, tDateOnly);
                    mExcelView.setCellFormat(mRow, mCol, ExcelDateFormat);
                    if (mColFormatsApplied.Add(mCol))
                    {
                        mExcelView.setColFormat(mCol, ExcelDateFormat);
                    }
                }
                else
                {
                    // A parsed currency amount is used only when neither date case matched.
                    if (tcheck == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, tvalue);
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat()); // tell excel it is a number followed by a dollar and decimal
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol, tCellText);
                    }

                }
                // Wrapping is set on every written cell. The cell style follows and may merge
                // cells and move mCol.
                mExcelView.setCellWrapText(mRow, mCol);
                setCellStyles(tCell.Style);

                mCol++;
            }
        }

        /// <summary>
        /// Applies bold, size, underline, colours and height to the whole current row. Zero or
        /// empty style values leave the row unchanged, and colour strings that fail to convert are
        /// skipped.
        /// </summary>
        private void setRowStyles(RowStyle pRowStyle)
        {
            if (pRowStyle.Bold)
            {
                mExcelView.setRowFontBold(mRow);
            }
            if (pRowStyle.FontSize > 0)
            {
                mExcelView.setRowFontSize(mRow, pRowStyle.FontSize);
            }
            if (pRowStyle.Underline)
            {
                mExcelView.setRowFontUnderline(mRow);
            }

            // convert color
            if (!string.IsNullOrEmpty(pRowStyle.FontColor))
            {
                try
                {
                    Color tFontColor = getColorFromViewer(pRowStyle.FontColor);
                    mExcelView.setRowFontColor(mRow, tFontColor);
                }
                catch
                { } // when all else fails, still want it to print, so continue
            }
            if (!string.IsNullOrEmpty(pRowStyle.BackColor))
            {
                try
                {
                    Color tBackColor = getColorFromViewer(pRowStyle.BackColor);
                    // A transparent background is not written, so the row keeps its existing fill.
                    if (tBackColor.Name != "Transparent")
                    {
                        mExcelView.setRowColor(mRow, tBackColor);
                    }
                }
                catch
                { } // when all else fails, still want it to print, so continue
            }

            if (pRowStyle.Height > 0)
            {
                mExcelView.setRowHeight(mRow, pRowStyle.Height);
            }


        }

        /// <summary>
        /// Styles the cell at the cursor, and a null style does nothing. An alignment other than
        /// left, center or right stays Left, and Left is also the merge alignment when no alignment
        /// is given.
        /// </summary>
        private void setCellStyles(CellStyle pCellStyle)
        {
            if (pCellStyle == null)
            {
                return;
            }
            if (pCellStyle.Bold)
            {
                mExcelView.setCellFontBold(mRow, mCol);
            }
            XLDrawingHorizontalAlignment tAlign = XLDrawingHorizontalAlignment.Left;
            if (!string.IsNullOrEmpty(pCellStyle.Alignment))
            {
                switch (pCellStyle.Alignment)
                {
                    case "left":
                        tAlign = XLDrawingHorizontalAlignment.Left;
                        break;
                    case "center":
                        tAlign = XLDrawingHorizontalAlignment.Center;
                        break;
                    case "right":
                        tAlign = XLDrawingHorizontalAlignment.Right;
                        break;
                }

                mExcelView.setCellAlignment(mRow, mCol, tAlign);
            }
            if (pCellStyle.FontSize > 0)
            {
                mExcelView.setCellFontSize(mRow, mCol, pCellStyle.FontSize);
            }
            if (pCellStyle.Underline)
            {
                mExcelView.setCellFontUnderline(mRow, mCol);
            }

            // convert color
            if (!string.IsNullOrEmpty(pCellStyle.FontColor))
            {
                try
                {
                    Color tFontColor = getColorFromViewer(pCellStyle.FontColor);
                    mExcelView.setCellFontColor(mRow, mCol, tFontColor);
                }
                catch { } // when all else fails, still want it to print, so continue
            }
            if (!string.IsNullOrEmpty(pCellStyle.BackColor))
            {

                try
                {
                    Color tBackColor = getColorFromViewer(pCellStyle.BackColor);
                    if (tBackColor.Name != "Transparent")
                    {
                        mExcelView.setCellColor(mRow, mCol, tBackColor);
                    }
                }
                catch
                {

                } // when all else fails, still want it to print, so continue
            }

            // The style's own number format is set last, over any date or currency format written
            // before it.
            if (!string.IsNullOrEmpty(pCellStyle.NumberFormat))
            {
                mExcelView.setCellFormat(mRow, mCol, pCellStyle.NumberFormat);
            }

            //merge cells
            if (pCellStyle.MergeCols > 1)
            {
                // Merges MergeCols cells starting at the cursor and moves mCol onto the last of
                // them, so the increment in printRowCells lands after the range. For example, mCol
                // 2 with MergeCols 3 merges columns 2 to 4, and the next cell goes to 5.
                int tAdditionalMergeCols = pCellStyle.MergeCols - 1; // add one for adjacent
                mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + tAdditionalMergeCols, tAlign, XLDrawingVerticalAlignment.Center);
                mCol = mCol + tAdditionalMergeCols; // advance the column pointer
            }
        }

        /// <summary>
        /// Styles a caption cell and its column. Alignment and font size apply to the whole column,
        /// colours only to the caption cell, and the caption row is bolded on every call. A
        /// positive Width is converted through GetColWidthAsExcelUnits.
        /// </summary>
        private void setColumnStyles(ColStyle pColStyle)
        {
            mExcelView.setRowFontBold(mRow);
            if (!string.IsNullOrEmpty(pColStyle.Alignment))
            {
                switch (pColStyle.Alignment)
                {
                    case "left":
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                        break;
                    case "center":
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        break;
                    case "right":
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        break;
                }

            }

            if (pColStyle.FontSize > 0)
            {
                mExcelView.setColFontSize(mCol, pColStyle.FontSize);
            }

            // convert color
            if (!string.IsNullOrEmpty(pColStyle.FontColor))
            {
                try
                {
                    Color tFontColor = getColorFromViewer(pColStyle.FontColor);
                    mExcelView.setCellFontColor(mRow, mCol, tFontColor);
                }
                catch { } // when all else fails, still want it to print, so continue
            }
            if (!string.IsNullOrEmpty(pColStyle.BackColor))
            {
                try
                {
                    Color tBackColor = getColorFromViewer(pColStyle.BackColor);
                    if (tBackColor.Name != "Transparent")
                    {
                        mExcelView.setCellColor(mRow, mCol, tBackColor);
                    }
                }
                catch { } // when all else fails, still want it to print, so continue
            }
            if (pColStyle.Width > 0)
            {
                double tExcelWidth = GetColWidthAsExcelUnits(pColStyle.Width);
                mExcelView.setColWidth(mCol, tExcelWidth);
            }

            //merge cells
            if (pColStyle.MergeCols > 1)
            {
                // Merged captions use MergedWidths and are centred unless the alignment is left or
                // right, including when none is given. mCol then moves to the last merged column,
                // as in setCellStyles.
                int tAdditionalMergeCols = pColStyle.MergeCols - 1; // add one for adjacent
                if (pColStyle.Alignment == "left")
                {
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + tAdditionalMergeCols, pColStyle.MergedWidths, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                }
                else if (pColStyle.Alignment == "right")
                {
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + tAdditionalMergeCols, pColStyle.MergedWidths, XLDrawingHorizontalAlignment.Right, XLDrawingVerticalAlignment.Center);
                }
                else
                {
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + tAdditionalMergeCols, pColStyle.MergedWidths, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                }

                mCol = mCol + tAdditionalMergeCols; // advance the column pointer
            }

        }

        /// <summary>
        /// Strings containing # are parsed by ColorConverter, e.g. "#FF0000", and any other string
        /// is looked up as a named colour. Conversion errors propagate to the callers, which ignore
        /// them.
        /// </summary>
        private Color getColorFromViewer(string pStringColor)
        {
            if (pStringColor.Contains("#"))
            {
                return (Color)new ColorConverter().ConvertFromString(pStringColor);
            }
            else
            {
                return Color.FromName(pStringColor);
            }
        }

        /// <summary>
        /// Called by Converter.ConvertToExcel. The workbook is already complete because rendering
        /// ran in the constructor.
        /// </summary>
        internal byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
