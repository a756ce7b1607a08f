/*
 * Builds an Excel report through Office Interop: callers write values and formatting into the
 * worksheet held in mExcelWorksheet, add charts over cell ranges, and finally call
 * GetAsStreamBytes to obtain the saved workbook as bytes. The fields mExcelApplication,
 * mExcelWorksheet and mActiveVenue must already be set before any of these methods run, because
 * none of them checks for null. setCellValue records the largest row and column it has written.
 * GetAsStreamBytes closes the workbooks and quits Excel, so it has to be the last call on an
 * instance.
 */
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using System;
using System.IO;
using System.Reflection;
using Infrastructure.Common.Models;
// using Infrastructure.Database.Interfaces;

namespace TorteBex
{
    public partial class ExcelApplication
    {
        private Microsoft.Office.Interop.Excel.Application mExcelApplication;
        private Worksheet mExcelWorksheet;
        /// <summary>
        /// Highest column index written by setCellValue; it only grows and starts at 0 before any
        /// write.
        /// </summary>
        private int mLastCol = 0;
        /// <summary>
        /// Highest row index written by setCellValue; it only grows and starts at 0 before any
        /// write.
        /// </summary>
        private int mLastRow = 0;

        private string mReportName;

        /// <summary>
        /// Source of the currency symbol and venue ID that decide how currency cells are formatted.
        /// </summary>
        private SdlVenueInfoModel mActiveVenue;

        /// <summary>
        /// Turns free text into a legal worksheet name. Excel forbids the characters removed or
        /// substituted here and limits names to 31 characters. For example "Sales: Q1/Q2 [net]"
        /// becomes "Sales Q1-Q2 (net)".
        /// </summary>
        private string doReplace(string pStr)
        {
            string doReplaceRet = pStr;

            doReplaceRet = doReplaceRet.Replace(":", "");
            doReplaceRet = doReplaceRet.Replace("\\", "-");
            doReplaceRet = doReplaceRet.Replace("/", "-");
            doReplaceRet = doReplaceRet.Replace("?", "");
            doReplaceRet = doReplaceRet.Replace("*", "");
            doReplaceRet = doReplaceRet.Replace("[", "(");
            doReplaceRet = doReplaceRet.Replace("]", ")");
            // Trimming before the cut lets leading spaces not count against the 31 characters, and
            // the second trim drops a space the cut may leave at the end.
            doReplaceRet = doReplaceRet.Trim();

            if (doReplaceRet.Length > 31)
            {
                doReplaceRet = doReplaceRet.Substring(0, 31);
            }

            return doReplaceRet.Trim();
        }

        /// <summary>
        /// Uses the active venue's own symbol, so mActiveVenue must be set first.
        /// </summary>
        public string getCurrencyFormat()
        {
            return getCurrencyFormat(mActiveVenue.CurrencySymbol);
        }

        /// <summary>
        /// Returns an Excel number format with a positive section and a negative section separated
        /// by ";". With symbol "R" the general case gives "[$R] # ### ### ##0.00;[$R] -# ### ###
        /// ##0.00". A null or empty symbol leaves the symbol out, as in "0.00;-0.00".
        /// </summary>
        public string getCurrencyFormat(string pCurrencySymbol)
        {
            string currSymb = "";

            string baseFormat;

            // Venue 15964 gets a bare symbol prefix and no digit grouping, so "R" gives
            // "R0.00;R-0.00".
            if (mActiveVenue.VenueID == 15964)
            {
                if (!string.IsNullOrEmpty(pCurrencySymbol)) currSymb = pCurrencySymbol;
                baseFormat = "0.00";
            }
            else
            {
                if (!string.IsNullOrEmpty(pCurrencySymbol)) currSymb = "[$" + pCurrencySymbol + "] ";
                baseFormat = "# ### ### ##0.00";
            }
            return currSymb + baseFormat + ";" + currSymb + "-" + baseFormat;
        }

        /// <summary>
        /// Null values and rows or columns below 1 are ignored without error, and they leave
        /// mLastRow and mLastCol unchanged.
        /// </summary>
        public void setCellValue(int pRow, int pCol, object pCellValue)
        {
            if (pCellValue != null)
            {
                if (pRow > 0 && pCol > 0)
                {
                    Range excelCell = (Range)mExcelWorksheet.Cells[pRow, pCol];
                    string excelCellFormat = excelCell.NumberFormat;
                    // When the cell already has a day-month-year format, the text is parsed into a
                    // real DateTime so Excel stores a date rather than a string.
                    if (excelCellFormat.Contains("dd") && excelCellFormat.Contains("mm") && excelCellFormat.Contains("yyyy"))
                    {
                        try
                        {
                            // Excel's "mm" month code becomes .NET's "MM", so "dd/mm/yyyy" is
                            // parsed as "dd/MM/yyyy". A null provider means the current culture is
                            // used.
                            excelCellFormat = excelCellFormat.Replace("mm", "MM");
                            DateTime cellDate = DateTime.ParseExact(pCellValue.ToString(), excelCellFormat, null);
                            excelCell.Value = cellDate;
                        }
                        catch // Invalid format - keep original text
                        {
                            excelCell.Value = pCellValue.ToString();
                        }
                    }
                    else
                    {
                        excelCell.Value = pCellValue.ToString();
                    }
                    mExcelWorksheet.Cells[pRow, pCol] = excelCell;

                    // Keeps the written extent so later code can learn the last used row and
                    // column.
                    if (pCol > mLastCol)
                    {
                        mLastCol = pCol;
                    }
                    if (pRow > mLastRow)
                    {
                        mLastRow = pRow;
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from PageSetup is swallowed, so the orientation is simply left as it was
        /// and the report still gets built.
        /// </summary>
        public void setPageOrientation(bool pIsLandscape)
        {
            try
            {
                if (pIsLandscape)
                {
                    mExcelWorksheet.PageSetup.Orientation = Microsoft.Office.Interop.Excel.XlPageOrientation.xlLandscape;
                }
                else
                {
                    mExcelWorksheet.PageSetup.Orientation = Microsoft.Office.Interop.Excel.XlPageOrientation.xlPortrait;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Changes the whole worksheet row; rows below 1 are ignored.
        /// </summary>
        public void setRowFontSize(int pRow, int pFontSize)
        {
            if (pRow > 0)
            {
                Microsoft.Office.Interop.Excel.Range wsRow = mExcelWorksheet.Rows[pRow, System.Type.Missing];
                wsRow.Font.Size = pFontSize;
            }
        }

        public void setColFontSize(int pCol, int pFontSize)
        {
            if (pCol > 0)
            {
                Microsoft.Office.Interop.Excel.Range wsCol = mExcelWorksheet.Columns[pCol, System.Type.Missing];
                wsCol.Font.Size = pFontSize;
            }
        }

        public void setRowFontBold(int pRow)
        {
            if (pRow > 0)
            {
                Microsoft.Office.Interop.Excel.Range wsRow = mExcelWorksheet.Rows[pRow, System.Type.Missing];
                wsRow.Font.Bold = true;
            }
        }

        /// <summary>
        /// A width of 0.09 makes the column almost invisible without setting its Hidden property.
        /// </summary>
        public void setColWidthHidden(int pCol)
        {
            setColWidth(pCol, 0.09);
        }

        public void setColWidth(int pCol, int pWidth)
        {
            setColWidth(pCol, (double)pWidth);
        }

        public void setColWidth(int pCol, Double pWidth)
        {
            if (pCol > 0)
            {
                Microsoft.Office.Interop.Excel.Range wsCol = mExcelWorksheet.Columns[pCol, System.Type.Missing];
                wsCol.ColumnWidth = pWidth;
            }
        }

        /// <summary>
        /// Translates a ClosedXML alignment value into the Interop one. Values other than Left,
        /// Right and Center leave the alignment unchanged. Unlike the width and font methods, pCol
        /// is not checked for being positive.
        /// </summary>
        public void setColAlignment(int pCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment pAlign)
        {
            Microsoft.Office.Interop.Excel.Range wsCol = mExcelWorksheet.Columns[pCol, System.Type.Missing];
            if (pAlign == global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left)
            {
                wsCol.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
            }
            else if (pAlign == global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right)
            {
                wsCol.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight;
            }
            else if (pAlign == global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center)
            {
                wsCol.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            }
        }

        public void setCellAlignment(int pRow, int pCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment pAlign)
        {
            Microsoft.Office.Interop.Excel.Range wsCol = mExcelWorksheet.Cells[pRow, pCol];
            if (pAlign == global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left)
            {
                wsCol.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
            }
            else if (pAlign == global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right)
            {
                wsCol.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight;
            }
            else if (pAlign == global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center)
            {
                wsCol.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            }
        }

        /// <summary>
        /// "@" is Excel's Text format, so a value written later is kept as text instead of being
        /// turned into a number or date.
        /// </summary>
        public void setCellFormatText(int pRow, int pCol)
        {
            Range wsCell = mExcelWorksheet.Cells[pRow, pCol];
            wsCell.NumberFormat = "@";
        }

        public void setColFormat(int pCol, string pFormat)
        {
            Microsoft.Office.Interop.Excel.Range wsCol = mExcelWorksheet.Columns[pCol, System.Type.Missing];
            // A "@" request is turned into "General" here, whereas setColFormatText sets "@" on
            // the column.
            wsCol.NumberFormat = (pFormat == "@" ? "General" : pFormat);
        }

        public void setColFormatText(int pCol)
        {
            Microsoft.Office.Interop.Excel.Range wsCol = mExcelWorksheet.Columns[pCol, System.Type.Missing];
            wsCol.NumberFormat = "@";
        }

        /// <summary>
        /// Each member is matched by name to the Interop chart type of the same name in the private
        /// CreateChart.
        /// </summary>
        public enum ChartTypes
        {
            xl3DPie,
            xlLineStacked100
        }


        public void CreateChart(int pLeft, int pTop, int pWidth, int pHeight, string pStartRow, string pEndRow, string pFirstCol, string pSecondCol, string pGraphTitle, ChartTypes pChartType)
        {
            CreateChart(pLeft, pTop, pWidth, pHeight, pStartRow, pEndRow, pFirstCol, pSecondCol, "", pGraphTitle, pChartType);
        }

        /// <summary>
        /// Builds the chart source from column letters and row numbers given as strings. With first
        /// "A", second "B", rows "2" to "10" the ranges are A2:A10 and B2:B10. Adding third "D"
        /// widens the second range to B2:D10. An empty pThirdCol selects the two-column form.
        /// </summary>
        public void CreateChart(int pLeft, int pTop, int pWidth, int pHeight, string pStartRow, string pEndRow, string pFirstCol, string pSecondCol, string pThirdCol,
            string pGraphTitle, ChartTypes pChartType)
        {
            Microsoft.Office.Interop.Excel.Range oRng1 = null;
            Microsoft.Office.Interop.Excel.Range oRng2 = null;
            Microsoft.Office.Interop.Excel.Range oRange = null;

            if (pThirdCol != "")
            {
                oRng1 = mExcelApplication.Range[pFirstCol + pStartRow, pFirstCol + pEndRow];
                oRng2 = mExcelApplication.Range[pSecondCol + pStartRow, pThirdCol + pEndRow];
            }
            else
            {
                oRng1 = mExcelApplication.Range[pFirstCol + pStartRow, pFirstCol + pEndRow];
                oRng2 = mExcelApplication.Range[pSecondCol + pStartRow, pSecondCol + pEndRow];
            }
            // Union takes thirty optional arguments after the two ranges, and Interop needs every
            // one of them passed, here as Type.Missing.
            oRange = mExcelApplication.Union(oRng1, oRng2, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);

            CreateChart(pLeft, pTop, pWidth, pHeight, oRange, pGraphTitle, pChartType);
        }

        /// <summary>
        /// Adds an embedded chart at the given position and size on mExcelWorksheet and fills it
        /// from pChartRange.
        /// </summary>
        private void CreateChart(int pLeft, int pTop, int pWidth, int pHeight, Microsoft.Office.Interop.Excel.Range pChartRange, string pGraphTitle, ChartTypes pChartType)
        {
            Microsoft.Office.Interop.Excel.Chart oChart = mExcelWorksheet.ChartObjects(System.Type.Missing).Add(pLeft, pTop, pWidth, pHeight).Chart;

            oChart.SetSourceData(pChartRange, System.Type.Missing);
            switch (pChartType)
            {
                case ChartTypes.xl3DPie:
                    oChart.ChartType = Microsoft.Office.Interop.Excel.XlChartType.xl3DPie;
                    oChart.HasLegend = false;
                    // Pie charts get data labels in place of the legend that is hidden on the line
                    // above.
                    oChart.ApplyDataLabels(Microsoft.Office.Interop.Excel.XlDataLabelsType.xlDataLabelsShowLabel, System.Type.Missing, true, true, false, true, false, true, true, System.Type.Missing);
                    break;
                case ChartTypes.xlLineStacked100:
                    oChart.ChartType = Microsoft.Office.Interop.Excel.XlChartType.xlLineStacked100;
                    oChart.HasLegend = false;
                    break;
            }

            Microsoft.Office.Interop.Excel.SeriesCollection seriesCollection = (SeriesCollection)oChart.SeriesCollection();
            Microsoft.Office.Interop.Excel.Series series = seriesCollection.Item(seriesCollection.Count);

            // The title is set after the type, so it stays no matter which chart type was chosen.
            oChart.HasTitle = true;
            oChart.ChartTitle.Text = pGraphTitle;
        }


        #region  Finilizing

        /// <summary>
        /// Saves the workbook and then shuts down Excel for good. The application field is set to
        /// null, so any later call on this instance fails.
        /// </summary>
        internal byte[] GetAsStreamBytes()
        {
            // GetTempFileName creates an empty file, and SaveCopyAs then writes over it.
            string tempFileName = Path.GetTempFileName();

            try
            {
                // Turns off Excel prompts, such as the one about overwriting the existing temp
                // file, which would otherwise stop the save.
                mExcelApplication.DisplayAlerts = false;

                // Makes sheet 1 active before saving, so the saved file opens on it.
                setActiveSheet(1);
                mExcelApplication.ActiveWorkbook.SaveCopyAs(tempFileName);
                return File.ReadAllBytes(tempFileName);
            }
            finally
            {
                // Cleanup runs even when saving or reading fails: the temp file is removed and
                // Excel is closed so no Excel process is left running.
                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }
                mExcelApplication.Workbooks.Close();
                mExcelApplication.Quit();
                mExcelApplication = null;
            }
        }

        #endregion
    }
}
