/*
 * Builds and edits report spreadsheets through ClosedXML, keeping one workbook and one active
 * worksheet that nearly every method reads or writes. The public constructor picks a timestamped
 * .xlsx path under the reports folder, creates a workbook with an 8-point default font and adds a
 * first sheet. Callers then fill cells, formulas, styles, row groups and named ranges on whichever
 * sheet addSheet, setActiveSheet or SetWorkBook selected last, always with 1-based row and column
 * numbers. The result leaves either through SaveExcel, which can password-protect each sheet and
 * returns the saved path, or through GetAsStreamBytes as an in-memory file. Apart from the report
 * workbook, GetCellText renders loose text through a private one-cell staging workbook, so it also
 * works on the workbook-less instance from CreateCellTextFormatter.
 */
using System;
using System.Linq;
using System.Drawing;
using Infrastructure.Common.Utilities;
using BelraBex;
// using BelraBex.CurrencyCodes;
using System.IO;
using System.Collections.Generic;
using ClosedXML.Excel;
using Logging;
using TorteBex.ReportConverter;
using Infrastructure.Common.Models;
using System.Globalization;

namespace TorteBex
{
	public class ClosedXML
	{
        /// <summary>
        /// Chooses which edge setBorders and setBordersThin draw; because the style is set on the
        /// range, each side is applied to every cell in it, so Top on a three-row range draws a
        /// line above each of the three rows, unlike the perimeter-only setBorderOutside.
        /// </summary>
        public enum BorderSide { Top, Bottom, Right, Left, All }

        #region Attributes
        /// <summary>
        /// Highest column number written through setCellValue; it only ever grows, and inserting or
        /// deleting rows or columns does not adjust it.
        /// </summary>
        int mLastCol;
        /// <summary>
        /// Highest row number written through setCellValue or setRow; like mLastCol it never
        /// shrinks and is not shifted by InsertRowsBelow, InsertRowsAbove or any delete.
        /// </summary>
        int mLastRow;
        /// <summary>
        /// Longest trimmed text without any digit that mayConvertText still tests as a number;
        /// longer digitless text is returned by GetCellText unchanged, without any parse being
        /// tried.
        /// </summary>
        const int MaxDigitlessNumberLength = 12;
        /// <summary>
        /// Full .xlsx path chosen by the public constructor and used by SaveExcel; on instances
        /// from CreateCellTextFormatter it stays null.
        /// </summary>
        String mFileName;
        /// <summary>
        /// Workbook that all sheet operations work on; set by the public constructor or
        /// SetWorkBook, and set to null when the constructor or SaveExcel catches an exception.
        /// </summary>
        XLWorkbook mWorkBook;
        /// <summary>
        /// Target of nearly every method; addSheet, setActiveSheet, SetWorkBook and
        /// getColumnHeadersRanges all replace it, so which sheet a call changes depends on which of
        /// these ran last.
        /// </summary>
        IXLWorksheet mWorkSheet;
        /// <summary>
        /// Separate workbook created lazily by getTextCell, so formatting text in GetCellText never
        /// touches the report's own sheets or its high-water marks.
        /// </summary>
        XLWorkbook mTextWorkBook;
        /// <summary>
        /// Cell A1 of that staging workbook, reused and fully cleared on every GetCellText call;
        /// null until the first call that needs it.
        /// </summary>
        IXLCell mTextCell;
        public int LastCol
        {
            get
            {
                return (mLastCol);
            }
        }
        public int LastRow
        {
            get
            {
                return (mLastRow);
            }
        }
        /// <summary>
        /// Hands out the live workbook itself; it is null after a failed construction or save and
        /// on instances from CreateCellTextFormatter.
        /// </summary>
        public XLWorkbook WorkBook
        {
            get
            {
                return (mWorkBook);
            }
        }
        public List<SdhProduct> AddedProducts { get; set; }
        public List<SdhProduct> ExistingProducts { get; set; }
		#endregion

        /// <summary>
        /// Leaves every field at its default, so the object has neither workbook nor worksheet nor
        /// file name; within this class it is called from CreateCellTextFormatter.
        /// </summary>
        ClosedXML()
        { }


        /// <summary>
        /// Returns an instance with no workbook or worksheet; GetCellText still works on it because
        /// it stages values in its own lazily created workbook rather than in mWorkBook.
        /// </summary>
        public static ClosedXML CreateCellTextFormatter()
        {
            return new ClosedXML();
        }
        // instatiate the object
        public ClosedXML(String pReportName)
        {
            // probably not needed anymore
            if (pReportName.Contains("/"))
            {
                // The name feeds both the file path, where a slash would be read as a folder
                // separator, and the first sheet's name, so slashes become dashes before either is
                // built.
                pReportName = pReportName.Replace('/', '-');
            }

            // Any exception while building the path, deleting an old file or creating the workbook
            // is caught below; the instance is still returned, with a null workbook and worksheet,
            // and the error is only logged, not rethrown.
            try
            {
                // Date parts are appended in day, month, year, hour, minute, second order without
                // zero padding, so 9 minutes past gives "_9" rather than "_09"; the same report
                // name built twice within one second maps to the same path.
                var now = Methods.GetCurrentDate();
                // The base folder comes from GarletorCache.DefaultReportsPath with the Custom\Temp
                // subfolder joined by plain string concatenation, with no separator added between
                // them.
                mFileName = GarletorCache.DefaultReportsPath + @"Custom\Temp\" + pReportName + "_";
                mFileName = mFileName + now.Day.ToString() + "_";
                mFileName = mFileName + now.Month.ToString() + "_";
                mFileName = mFileName + now.Year.ToString() + "_";
                mFileName = mFileName + now.Hour.ToString() + "_";
                mFileName = mFileName + now.Minute.ToString() + "_";
                mFileName += now.Second.ToString();
                mFileName += ".xlsx";

                // A file can only already exist here when the same report name was built again
                // within the same second, and that earlier file is removed before the new workbook
                // is created.
                if (File.Exists(mFileName))
                {
                    // delete existing file
                    File.Delete(mFileName);
                }

                // create workbook
                mWorkBook = new XLWorkbook();
                // Sets the workbook-wide default font to 8 points before the first sheet is added,
                // so cells start at that size unless a later font-size call changes them.
                mWorkBook.Style.Font.FontSize = 8;

                // The cleaned report name also becomes the first sheet's name, and addSheet makes
                // that sheet the active one that later calls write to.
                addSheet(pReportName);
            }
            catch (Exception ex)
            {
                // create failed
                mWorkBook = null;
                mWorkSheet = null;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
            }
        }

        /// <summary>
        /// Writes the workbook to the path chosen at construction and returns that path, or an
        /// empty string when no file exists there afterwards or when anything throws.
        /// </summary>
        public string SaveExcel()
        {
            try
            {
                // The if governs the whole foreach even without braces: when the active venue has
                // ProtectReports set, each sheet not yet protected is locked with the daily
                // password from BelraBex.Utils, and sheets already protected keep their own
                // protection.
                if(GarletorCache.ActiveVenue.ProtectReports)
                foreach (IXLWorksheet wb in mWorkBook.Worksheets)
                {
                    if(!wb.Protection.IsProtected)
                    wb.Protect(BelraBex.Utils.getDailyLordaliaPassword());
                }

                //return back to first sheet
                setActiveSheet(1);

                // setActiveSheet(1) above only moves this object's mWorkSheet back to the first
                // sheet; it does not change which tab Excel opens on.
                mWorkBook.SaveAs(mFileName);

                // The path is returned only when the file is found on disk after saving, so an
                // empty return always means there is no file at mFileName.
                if (File.Exists(mFileName))
                {
                    return mFileName;
                }

            }
            catch (Exception ex)
            {
                //save failed
                mWorkBook = null;
                // After a caught failure both the workbook and the sheet are set to null, so this
                // instance holds nothing to edit or save afterwards.
                mWorkSheet = null;
                // The logged message tells the two cases apart: a file present at the path is
                // worded as a problem opening it, a missing one as a problem saving it.
                string msg = "There was a problem while " + (File.Exists(mFileName) ? "Opening the file at: " + mFileName : "Saving the file.");
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, msg, ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Serialises the whole workbook into a memory stream and returns its bytes, with nothing
        /// written to disk and no sheet protection applied, unlike SaveExcel; on any exception it
        /// logs and returns an empty array rather than null, and keeps the workbook.
        /// </summary>
        public byte[] GetAsStreamBytes()
        {
            try
            {

                using (var ms = new MemoryStream())
                {
                    mWorkBook.SaveAs(ms);
                    ms.Position = 0;

                    return ms.ToArray();
                }

            }
            catch (Exception ex)
            {
                //save failed
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
                return new byte[0];
            }
        }

        /// <summary>
        /// Populates the WorkSheet with first Sheet from Spreadsheet from filepath
        /// </summary>
        /// <param name="pFilePath"></param>
        public void SetWorkBook(string pFilePath)
        {
            // Replaces the current workbook with one loaded from pFilePath and makes its first
            // sheet active; mLastRow and mLastCol keep their earlier values rather than being read
            // from the file, and load errors are not caught here.
            mWorkBook = new XLWorkbook(pFilePath);
            var workSheets = mWorkBook.Worksheets;
            mWorkSheet = workSheets.Worksheet(1);
        }

        // sort cells in a row
        public void Sort(int pRow1, int pCol1, int pRow2, int pCol2, int pSortCol, Boolean pAscending)
        {
            // check vals
            if (pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
            {
                // Nothing is sorted unless all four bounds are positive; the false and true
                // arguments make ClosedXML's range sort case-insensitive and ignore blank cells.
                mWorkSheet.Range(pRow1, pCol1, pRow2, pCol2).Sort(pSortCol, 
                    (pAscending ? XLSortOrder.Ascending : XLSortOrder.Descending), false, true);
            }
        }

        // fit a single worksheet nicely onto one page when printing
        public void FitToPage()
        {
            // Sets fixed margins, A4 paper and a one-page-wide by one-page-tall fit on the active
            // sheet only, so other sheets keep their own page setup; failures are logged, not
            // thrown.
            try
            {
                mWorkSheet.PageSetup.Margins.Top = 2;
                mWorkSheet.PageSetup.Margins.Bottom = 2;
                mWorkSheet.PageSetup.Margins.Left = 0.64;
                mWorkSheet.PageSetup.Margins.Right = 0.64;
                mWorkSheet.PageSetup.PaperSize = XLPaperSize.A4Paper;
                mWorkSheet.PageSetup.FitToPages(1, 1);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
            }
        }

        /// <summary>
        /// Same page setup as FitToPage but with caller-given margins, each negative value raised
        /// to 0, so left -1 becomes 0 while right 0.5 stays 0.5; it also forces A4 and a one-page
        /// fit, replacing any earlier FitToPagesWide setting.
        /// </summary>
        public void SetMargins(double left, double right, double top, double bottom)
        {
            try
            {
                mWorkSheet.PageSetup.Margins.Top = ((top < 0) ? 0 : top);
                mWorkSheet.PageSetup.Margins.Bottom = ((bottom < 0) ? 0 : bottom);
                mWorkSheet.PageSetup.Margins.Left = ((left < 0) ? 0 : left);
                mWorkSheet.PageSetup.Margins.Right = ((right < 0) ? 0 : right);
                mWorkSheet.PageSetup.PaperSize = XLPaperSize.A4Paper;
                mWorkSheet.PageSetup.FitToPages(1, 1);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
            }
        }

        // return the last Row used on this sheet: zero if no rows
        public int getLastRowUsed()
        {
            // Reads the number of the last row ClosedXML counts as used on the active sheet, which
            // can differ from mLastRow since that only tracks writes made through this class.
            return (mWorkSheet.LastRowUsed().RowNumber());
        }

        // get an Excel Row as an object
        public object getRow(int pRow)
        {
            // init
            object tRetCell = new object();

            // check value
            if (pRow > 0)
            {
                // For a positive row this is the live IXLRow of the active sheet, the type setRow
                // casts its value to; for zero or negative rows the caller gets the plain object
                // created above.
                tRetCell = mWorkSheet.Row(pRow);
            }

            // return it
            return (tRetCell);
        }

        // takes a cut row, could be from stock_Selection or from other excel sheet: selection, and inserts at pRow
        public void setRow(int pRow, object value, Boolean pDeleteExisting)
        {
            // init
            if (pRow <= 0)
                return;
            // Only mLastRow is raised here, not mLastCol. The source row is copied into column A
            // of pRow before any delete, because deleting first would remove the data being
            // copied; the delete uses the source row's number on the active sheet and shifts the
            // rows below it up.
            if (pRow > mLastRow)
                mLastRow = pRow;

            // cast as irow
            IXLRow row = ((IXLRow)value);
            // insert it
            mWorkSheet.Cell(pRow, 1).Value = row.AsRange();

            // delete?
            if (pDeleteExisting)
            {
                // do it
                DeleteRow(row.RowNumber());
            }
        }

        // cell value
        public String getCellValue(int pRow, int pCol)
        {
            // init
            String tStr = "";

            // check values
            if (pRow > 0 && pCol > 0)
            {
                // Non-positive coordinates return an empty string without touching the sheet;
                // otherwise the result is ToString of the cell object itself, whereas getCellText
                // converts the cell's Value.
                tStr = mWorkSheet.Cell(pRow, pCol).ToString();
            }

            // return it
            return (tStr);
        }

        public String getCellText(int pRow, int pCol)
        {
            // init
            String tStr = "";

            // check values
            if (pRow > 0 && pCol > 0)
            {
                // Converts the stored value, so a number comes back as its raw value rather than
                // as the cell's number format would display it; GetCellText is the method that
                // applies a format.
                tStr = mWorkSheet.Cell(pRow, pCol).Value.ToString();
            }

            // return it
            return (tStr);
        }

        // set a cell to be a formula, uses A1 notation , NB: this formula sets a relative reference!
        public void setCellFormula(int pRow, int pCol, int pRow1, int pCol1, String pFormula, int pRow2, int pCol2)
        {
            // check vals
            if (pRow > 0 && pCol > 0 && pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
                mWorkSheet.Cell(pRow, pCol).FormulaA1 = "=(" + getCellName(pRow1, pCol1) + pFormula + getCellName(pRow2, pCol2) + ")";
        }

        /// <summary>
        /// Three-operand form of the bracketed formula: cells (2,1), (2,3) and (2,4) with "+" and
        /// "-" give =(A2+C2-D2). All eight coordinates must be positive or no formula is set, and
        /// the operators are inserted as given without checks.
        /// </summary>
        public void setCellFormula(int pRow, int pCol, int pRow1, int pCol1, String pFormula, int pRow2, int pCol2, String mFormula, int pRow3, int pCol3)
        {
            // check vals
            if (pRow > 0 && pCol > 0 && pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0 && pRow3 > 0 && pCol3 > 0)
                mWorkSheet.Cell(pRow, pCol).FormulaA1 = "=(" + getCellName(pRow1, pCol1) + pFormula + getCellName(pRow2, pCol2) + mFormula +
                    getCellName(pRow3, pCol3) + ")";
        }

        /// <summary>
        /// Sets pFormula exactly as given in A1 notation with no checks on its content;
        /// setCellSumFormula1 does the same.
        /// </summary>
        public void setCellFormula1(int pRow, int pCol, String pFormula)
        {
            // check vals
            if (pRow > 0 && pCol > 0)
                mWorkSheet.Cell(pRow, pCol).FormulaA1 = pFormula;
        }
        /// <summary>
        /// Like setCellFormula1 but the text is read as R1C1 notation, where references are written
        /// relative to the target cell, such as R[-1]C for the cell directly above.
        /// </summary>
        public void setCellFormulaR1C1(int pRow, int pCol, String pFormula)
        {
            // check vals
            if (pRow > 0 && pCol > 0)
                mWorkSheet.Cell(pRow, pCol).FormulaR1C1 = pFormula;
        }

        /// <summary>
        /// Builds a formula with a constant right operand: cell (3,2), "*" and 1.5 give =(B3*1.5).
        /// The decimal goes through decimal.ToString(), so it is written with the current culture's
        /// decimal separator.
        /// </summary>
        public void setCellFormulaWithVar(int pRow, int pCol, int pRow1, int pCol1, String pFormula, decimal pVar)
        {
            // check vals
            if (pRow > 0 && pCol > 0 && pRow1 > 0 && pCol1 > 0)
                mWorkSheet.Cell(pRow, pCol).FormulaA1 = "=(" + getCellName(pRow1, pCol1) + pFormula + pVar.ToString() + ")";
        }

        // Sets the cell equal to the result of the `=SUM(parameterStart:parameterEnd)` formula
        public void setCellSumFormula(int pRow, int pCol, int pRow1, int pCol1, int pRow2, int pCol2, int pDevide = 0)
        {
            // check vals
            if (pRow > 0 && pCol > 0 && pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
            {
                // A positive pDevide appends a division after the SUM, so (2,3) to (10,3) with 4
                // gives =SUM(C2:C10) / 4; zero or a negative divisor leaves the plain sum.
                if (pDevide > 0)
                    mWorkSheet.Cell(pRow, pCol).FormulaA1 = "=SUM(" + getCellName(pRow1, pCol1) + ":" + getCellName(pRow2, pCol2) + ") / " + pDevide;
                else
                    mWorkSheet.Cell(pRow, pCol).FormulaA1 = "=SUM(" + getCellName(pRow1, pCol1) + ":" + getCellName(pRow2, pCol2) + ")";
            }
        }
        // pFormula is the complete A1 formula that is set on the cell
        public void setCellSumFormula1(int pRow, int pCol, String pFormula)
        {
            // check vals
            if (pRow > 0 && pCol > 0)
            {
                mWorkSheet.Cell(pRow, pCol).FormulaA1 = pFormula;
            }
        }

        //Function for custom Memberships
        public string getDivideStringMonth(string numerator, string denominator)
        {            
            Double numeratorDec = 0;
            Double denominatorDec = 0;
            
            try
            {
                denominatorDec = Convert.ToDouble(mWorkSheet.Cell(denominator).Value);
                numeratorDec = Convert.ToDouble(numerator);
                                
                // A zero or negative denominator becomes 1, so the result equals the numerator,
                // e.g. "250" over a cell holding 0 returns "250".
                if (denominatorDec <= 0)
                {
                    denominatorDec = 1;
                }                
                // Checked after the denominator fix: a zero or negative numerator always returns
                // "0", so negative ratios are never produced.
                if(numeratorDec <= 0)
                    return "0";

                // Formatted by double.ToString() in the current culture, so 7 over a cell holding
                // 2 returns "3.5" or "3,5" depending on that culture.
                return ((numeratorDec / denominatorDec).ToString());
            }
            catch (Exception ex)
            {
                // A conversion failure, such as a non-numeric cell or numerator text, is logged as
                // several entries carrying both inputs and whatever was converted before the
                // failure, then "0" is returned. The logged ratio uses doubles, so a value still
                // at 0 gives NaN or Infinity instead of throwing inside the catch.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "numerator - " + numerator, ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "denominator - " + denominator, ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "numeratorDec - " + numeratorDec, ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "denominatorDec - " + denominatorDec, ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, (numeratorDec / denominatorDec).ToString(), ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
                return "0";
            }
        }

        // Divides the value of two cell references and returns the numerator / denominator
        // numerator and denominator should be formatted as the letter of the column, followed directly by the row number e.g. "A13", "Z2", "M4"
        public string getDivideString(string numerator, string denominator)
        {
            // Both operands are cell addresses read from the active sheet, e.g. "A13" holding 9
            // over "B13" holding 4 returns "2.25" in a culture with a dot separator; the
            // non-positive and failure rules are the same as in getDivideStringMonth.
            Double denominatorDec = 0;
            Double numeratorDec = 0;
            try
            {
                denominatorDec = Convert.ToDouble(mWorkSheet.Cell(denominator).Value);
                numeratorDec = Convert.ToDouble(mWorkSheet.Cell(numerator).Value);

                if (denominatorDec <= 0)
                {
                    denominatorDec = 1;
                }
                if (numeratorDec <= 0)
                    return "0";

                return ((numeratorDec / denominatorDec).ToString());

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "numerator - " + numerator, ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "denominator - " + denominator, ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "numeratorDec - " + numeratorDec, ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "denominatorDec - " + denominatorDec,ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, (numeratorDec / denominatorDec).ToString(), ex);
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
                return "0";
            }
        }

        // start a group, first & last of a bunch of rows, so user can shrink them down
        public void group(int pRow1, int pRow2)
        {
            // check vals
            if (pRow1 > 0 && pRow2 > 0)
                mWorkSheet.Rows(pRow1, pRow2).Group();
        }

        /// <summary>
        /// Collapses every row group on the active sheet, hiding the detail rows that group marked.
        /// </summary>
        public void collapseRows()
        {
            mWorkSheet.CollapseRows();
        }

        // set a class of cells to be bordered
        public void setBorders(int pRow1, int pCol1, int pRow2, int pCol2, System.Drawing.Color pColor, BorderSide pSide = BorderSide.All)
        {
            // check vals
            if (pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
            {
                // Get Range
                IXLRange range = mWorkSheet.Range(pRow1, pCol1, pRow2, pCol2);

                // set params
                switch (pSide)
                {
                    // All gives every cell in the range four Medium edges, so inner cell
                    // boundaries get lines too, not just the outer frame; the colour is passed
                    // with its alpha channel through XLColor.FromArgb.
                    case BorderSide.All:
                        range.Style.Border.TopBorder = range.Style.Border.LeftBorder = range.Style.Border.RightBorder = 
                            range.Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                        range.Style.Border.TopBorderColor = range.Style.Border.LeftBorderColor = range.Style.Border.RightBorderColor = 
                            range.Style.Border.BottomBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                    // Each single side is likewise set on every cell of the range, so a line
                    // appears on that side of each row or column in it.
                    case BorderSide.Top:
                        range.Style.Border.TopBorder = XLBorderStyleValues.Medium;
                        range.Style.Border.TopBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                    case BorderSide.Bottom:
                        range.Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                        range.Style.Border.BottomBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                    case BorderSide.Left:
                        range.Style.Border.LeftBorder = XLBorderStyleValues.Medium;
                        range.Style.Border.LeftBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                    case BorderSide.Right:
                        range.Style.Border.RightBorder = XLBorderStyleValues.Medium;
                        range.Style.Border.RightBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                }
            }
        }
        /// <summary>
        /// Same side handling as setBorders, drawing Thin lines instead of Medium ones.
        /// </summary>
        public void setBordersThin(int pRow1, int pCol1, int pRow2, int pCol2, System.Drawing.Color pColor, BorderSide pSide = BorderSide.All)
        {
            // check vals
            if (pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
            {
                // Get Range
                IXLRange range = mWorkSheet.Range(pRow1, pCol1, pRow2, pCol2);

                // set params
                switch (pSide)
                {
                    case BorderSide.All:
                        range.Style.Border.TopBorder = range.Style.Border.LeftBorder = range.Style.Border.RightBorder =
                            range.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        range.Style.Border.TopBorderColor = range.Style.Border.LeftBorderColor = range.Style.Border.RightBorderColor =
                            range.Style.Border.BottomBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                    case BorderSide.Top:
                        range.Style.Border.TopBorder = XLBorderStyleValues.Thin;
                        range.Style.Border.TopBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                    case BorderSide.Bottom:
                        range.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        range.Style.Border.BottomBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                    case BorderSide.Left:
                        range.Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                        range.Style.Border.LeftBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                    case BorderSide.Right:
                        range.Style.Border.RightBorder = XLBorderStyleValues.Thin;
                        range.Style.Border.RightBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
                        break;
                }
            }
        }
        /// <summary>
        /// Draws thin left and right lines in the given colour and then sets the top, bottom and
        /// inside borders to None, so any such lines earlier calls drew on the range are removed.
        /// </summary>
        public void setBorderVerticalThin(int pRow1, int pCol1, int pRow2, int pCol2, System.Drawing.Color pColor)
        {
            // check vals
            if (pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
            {
                // Get Range
                IXLRange range = mWorkSheet.Range(pRow1, pCol1, pRow2, pCol2);

                // set params
                range.Style.Border.LeftBorder = range.Style.Border.RightBorder=
                    XLBorderStyleValues.Thin;
                range.Style.Border.LeftBorderColor = range.Style.Border.RightBorderColor= 
                    XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);

                range.Style.Border.TopBorder = range.Style.Border.BottomBorder = range.Style.Border.InsideBorder = 
                    XLBorderStyleValues.None;

            }
        }
        /// <summary>
        /// Styles only the perimeter of the range with Medium lines; inner cells keep whatever
        /// borders they already have, unlike setBorders with All.
        /// </summary>
        public void setBorderOutside(int pRow1, int pCol1, int pRow2, int pCol2, System.Drawing.Color pColor)
        {
            // check vals
            if (pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
            {
                // Get Range
                IXLRange range = mWorkSheet.Range(pRow1, pCol1, pRow2, pCol2);

                range.Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
                range.Style.Border.OutsideBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
            }
        }
        /// <summary>
        /// Thin-line version of setBorderOutside, again touching only the range's perimeter.
        /// </summary>
        public void setBorderOutsideThin(int pRow1, int pCol1, int pRow2, int pCol2, System.Drawing.Color pColor)
        {
            // check vals
            if (pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
            {
                // Get Range
                IXLRange range = mWorkSheet.Range(pRow1, pCol1, pRow2, pCol2);

                range.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                range.Style.Border.OutsideBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
            }
        }
        /// <summary>
        /// Frames a single cell with a Medium outline in the given colour; non-positive coordinates
        /// are ignored.
        /// </summary>
        public void setCellBorders(int pRow, int pCol, System.Drawing.Color pColor)
        {
            if (pRow > 0 && pCol > 0)
            {
                // Get Range
                IXLCell cell = mWorkSheet.Cell(pRow, pCol);
                // set params
                cell.Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
                cell.Style.Border.OutsideBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
            }
        }
        public void setCellFontBold(int pRow, int pCol)
        {
            if (pRow > 0 && pCol > 0)
            {
                // Get Range
                IXLCell cell = mWorkSheet.Cell(pRow, pCol);
                cell.Style.Font.Bold = true;
            }
        }
        /// <summary>
        /// Lets long text break into several lines within the column width; the row height is not
        /// changed here, which adjustToContents or expandRowHeightForLineCount can do.
        /// </summary>
        public void setCellWrapText(int pRow, int pCol)
        {
            if (pRow > 0 && pCol > 0)
            {
                // Get Range
                IXLCell cell = mWorkSheet.Cell(pRow, pCol);
                cell.Style.Alignment.WrapText = true;
            }
        }
        /// <summary>
        /// Thin-line version of setCellBorders for one cell.
        /// </summary>
        public void setCellBordersThin(int pRow, int pCol, System.Drawing.Color pColor)
        {
            if (pRow > 0 && pCol > 0)
            {
                // Get Range
                IXLCell cell = mWorkSheet.Cell(pRow, pCol);
                // set params
                cell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                cell.Style.Border.OutsideBorderColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
            }
        }

        // set the page orientation
        public void setPageOrientation(Boolean pIsLandscape)
        {
            // set
            try
            {
                // Any exception in this try is swallowed without logging, so on failure the
                // orientation simply stays as it was.
                if (pIsLandscape)
                {
                    // set
                    mWorkSheet.PageSetup.PageOrientation = XLPageOrientation.Landscape;
                }
                else
                {
                    // set
                    mWorkSheet.PageSetup.PageOrientation = XLPageOrientation.Portrait;
                }
            }
            catch
            { }
        }

        // fits all columns onto 1 page, uses the existing width of the rows, doesn't change that
        public void FitToPagesWide()
        {
            // check
            try
            {
                // Forces A4 and one page wide while reading PagesTall back from the current setup,
                // so an earlier page-height setting is kept; exceptions are swallowed.
                mWorkSheet.PageSetup.PaperSize = XLPaperSize.A4Paper;
                mWorkSheet.PageSetup.FitToPages(1, mWorkSheet.PageSetup.PagesTall);

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Turns a possibly null object into text, giving "" for null and ToString otherwise.
        /// </summary>
        private string getValue(object pObject)
        {
            if (pObject != null)
            {
                return pObject.ToString();
            }

            return "";
        }

        /// <summary>
        /// A null value gives DateTime.MinValue; any other value is read from its ToString text.
        /// </summary>
        private DateTime getDateValue(object pObject)
        {
            if (pObject != null)
            {
                string val = pObject.ToString();
                // When the third character is a slash or dash, the text is read by fixed positions
                // as day from characters 0-1, month from 3-4 and year from 6-9, so that path needs
                // at least ten characters.
                if (val.Substring(2, 1) == "/" || val.Substring(2, 1) == "-")
                {
                    var day = Convert.ToInt32(val.Substring(0, 2));
                    var month = Convert.ToInt32(val.Substring(3, 2));
                    return new DateTime(Convert.ToInt32(val.Substring(6, 4)), month, day);
                }
                else
                {
                    // Text without a separator in that position is left to DateTime.Parse under
                    // the current culture, which throws on text it cannot read.
                    return DateTime.Parse(val);
                }
            }

            return DateTime.MinValue;
        }

        // add a new worksheet to this workbook
        public void addSheet(String pName)
        {
            // check
            if (string.IsNullOrEmpty(pName))
                pName = "Sheet" + (mWorkBook.Worksheets.Count).ToString() + 1;

            // do it
            mWorkSheet = mWorkBook.Worksheets.Add(doReplace(pName));
            // The new sheet has become the active one; placing outline summaries at the top means
            // that for rows grouped with group the summary row sits above its detail rows rather
            // than below them.
            mWorkSheet.Outline.SummaryVLocation = XLOutlineSummaryVLocation.Top;

        }

        // insert a value into a cell
        public void setCellValue(int pRow, String pColName, object value)
        {
            // get it
            int tCol = getColNum(pColName);

            // do it
            setCellValue(pRow, tCol, value);
        }

        // leave a cell empty (the column is skipped)
        public void setCellValue(int pRow, int pCol)
        {
            // Writes an empty string through the main overload, so the cell is cleared yet still
            // raises mLastRow and mLastCol.
            setCellValue(pRow, pCol, "");
        }

        // insert a value into a cell
        public void setCellValue(int pRow, int pCol, object value)
        {
            // check
            if (pRow > 0 && pCol > 0)
            {
                // increment
                if (pCol > mLastCol)
                    mLastCol = pCol;
                // Both high-water marks only move upward and only for positive coordinates; a
                // write with a zero or negative row or column changes nothing at all.
                if (pRow > mLastRow)
                    mLastRow = pRow;

                // do it
                mWorkSheet.Cell(pRow, pCol).Value = value;
            }
        }

        /// <summary>
        /// Inserts pNumRows empty rows under pRow on the active sheet and shifts the rows below
        /// down; mLastRow is not adjusted.
        /// </summary>
        public void InsertRowsBelow(int pRow, int pNumRows = 1)
        {
            mWorkSheet.Row(pRow).InsertRowsBelow(pNumRows);
        }

        /// <summary>
        /// Inserts pNumRows empty rows above pRow, shifting pRow and everything below it down;
        /// mLastRow is not adjusted.
        /// </summary>
        public void InsertRowsAbove(int pRow, int pNumRows = 1)
        {
            mWorkSheet.Row(pRow).InsertRowsAbove(pNumRows);
        }

        // get the excel column name for set position integer values (A2, B4 etc)
        public String getCellName(int pRow, int pCol)
        {
            // init
            String tRetVal = string.Empty;

            // check
            int dividend = pCol;
            // Converts the 1-based column to letters in base 26 with no zero digit: each step
            // takes (n-1) mod 26 as the letter and continues with (n-mod)/26. For 28: 27 mod 26 =
            // 1 gives B, (28-1)/26 = 1 then gives A, so "AB"; 26 gives "Z" alone. A non-positive
            // row or column yields no letters, only the row number.
            if (pRow > 0 && pCol > 0)
            {
                while (dividend > 0)
                {
                    int modulo = (dividend - 1) % 26;
                    // 65 is the character code of A, so a remainder of 0 maps to A and 25 to Z,
                    // and each new letter is put in front of those already found.
                    tRetVal = Convert.ToChar(65 + modulo).ToString() + tRetVal;
                    dividend = (int)((dividend - modulo) / 26);
                }
            }
            // return it
            return (tRetVal + pRow.ToString());
        }

        /// <summary>
        /// Renames the active sheet after the same cleaning addSheet applies.
        /// </summary>
        public void setActiveSheetName(String pName)
        {
                mWorkSheet.Name = doReplace(pName);
        }

        public String getActiveSheetName()
        {
            return (mWorkSheet.Name);
        }

        // point to a sheet
        public void setActiveSheet(int pNum)
        {
            // Sheet numbers are 1-based; only this object's active sheet changes, not the tab
            // Excel shows when the file opens.
            mWorkSheet = mWorkBook.Worksheet(pNum);
        }

        // point to a sheet, by name
        public void setActiveSheet(String pName)
        {
                // The name passed here is not cleaned first, so it must match the stored name
                // exactly as doReplace produced it.
                mWorkSheet = mWorkBook.Worksheet(pName);
        }

        /// <summary>
        /// Makes a string usable as a sheet name: drops colons, question marks and asterisks, turns
        /// slashes into dashes and square brackets into round ones, trims, then trims again after
        /// the length cut since it may end on a space. "Q1: Sales/Returns [draft]?" becomes "Q1
        /// Sales-Returns (draft)".
        /// </summary>
        private String doReplace(String pStr)
        {
            // init
            String tRetStr = pStr;

            // clean it
            tRetStr = tRetStr.Replace(":", "");
            tRetStr = tRetStr.Replace(@"\", "-");
            tRetStr = tRetStr.Replace(@"/", "-");
            tRetStr = tRetStr.Replace("?", "");
            tRetStr = tRetStr.Replace("*", "");
            tRetStr = tRetStr.Replace("[", "(");
            tRetStr = tRetStr.Replace("]", ")");
            tRetStr = tRetStr.Trim();

            // also can only be 31 chars
            if (tRetStr.Length > 31)
                tRetStr = tRetStr.Substring(0, 31);

            // return it
            return (tRetStr.Trim());
        }

        #region Cell and Column Sizing and Style
		public void setRowFontBold(int pRow)
		{
			// check
			if(pRow > 0)
			{
			    mWorkSheet.Row(pRow).Style.Font.Bold = true;
			}
		}

        /// <summary>
        /// Sets bold to false on the row's style, undoing setRowFontBold for that row.
        /// </summary>
        public void setRowFontRegular(int pRow)
        {
            // check
            if (pRow > 0)
            {
                mWorkSheet.Row(pRow).Style.Font.Bold = false;
            }
        }

        // set column width
        public void setColWidth(int pCol, int pWidth)
        {
            // check params
            if (pCol > 0)
            {
                // cast it
                mWorkSheet.Column(pCol).Width = pWidth;
            }
        }
        /// <summary>
        /// Double overload for fractional widths in Excel's column width units; non-positive
        /// columns are ignored.
        /// </summary>
        public void setColWidth(int pCol, double pWidth)
        {
            // check params
            if (pCol > 0)
            {
                // cast it
                mWorkSheet.Column(pCol).Width = pWidth;
            }
        }
        
        /// <summary>
        /// Builds an excel currency format string, which is used in the NumberFormat.Format property, the string will be built so that it is venue specific for currency symbol
        /// </summary>
        /// <returns></returns>
        public string getCurrencyFormat()
        {
            // Reads the currency symbol of the active venue from GarletorCache, so the format
            // follows whichever venue is active at call time.
            return getCurrencyFormat(BelraBex.GarletorCache.ActiveVenue.CurrencySymbol);
        }
        public string getCurrencyFormat(string pCurrencySymbol)
        {
            return BuildCurrencyFormat(pCurrencySymbol);
        }
        /// <summary>
        /// Returns a two-section Excel number format, positive then negative, with the minus placed
        /// after the symbol. For symbol "R" it gives "[$R] # ### ### ##0.00;[$R] -# ### ###
        /// ##0.00"; an empty or null symbol gives "# ### ### ##0.00;-# ### ### ##0.00".
        /// </summary>
        public static string BuildCurrencyFormat(string pCurrencySymbol)
        {
            string positiveFormat = "";
            try
            {
                string mainFormat;
                // if Denmark, we cannot do a thousands separator or the number WILL parse incorrectly into a number format
                if (BelraBex.GarletorCache.ActiveVenue.VenueID == 15964)
                {
                    // For this venue ID the symbol is put in front bare, without the [$...]
                    // wrapper, and the pattern has no grouping, so symbol "R" gives
                    // "R0.00;R-0.00".
                    if (!string.IsNullOrEmpty(pCurrencySymbol))
                    {
                        positiveFormat = pCurrencySymbol;
                    }
                    mainFormat = "0.00";
                }
                else
                {
                    // if string is valid, prepend it to the Currency Format so it is venue specific
                    if (!string.IsNullOrEmpty(pCurrencySymbol))
                    {
                        positiveFormat = "[$" + pCurrencySymbol + "] ";
                    }
                    // The spaces here are literal characters between digit placeholders, so digits
                    // are grouped with spaces rather than the culture's thousands separator.
                    mainFormat = "# ### ### ##0.00";
                }
                string negativeFormat = positiveFormat + "-" + mainFormat;
                return positiveFormat + mainFormat + ";" + negativeFormat;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", ex);
                // Rethrown after logging, unlike the catch blocks elsewhere in this class, so the
                // caller sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Renders text the way a cell with the given number format would show it. Text that cannot
        /// be a boolean, number, date or time is returned as is, with null becoming ""; other text
        /// is written to the staging cell, the format applied and the displayed string built from
        /// it.
        /// </summary>
        public string GetCellText(string pText, string pNumberFormat = "")
        {
            if (!mayConvertText(pText))
            {
                return pText ?? "";
            }

            IXLCell pCell = getTextCell();
            // The same staging cell is reused on every call, so clearing everything first keeps
            // the previous call's value and format from carrying over.
            pCell.Clear(XLClearOptions.All);
            if (!string.IsNullOrEmpty(pNumberFormat))
            {
                pCell.Style.NumberFormat.Format = pNumberFormat;
            }

            pCell.Value = pText;
            // The format is read back from the cell after the value is set; when none is present
            // ClosedXML's own formatted string is returned.
            var pCellFormat = pCell.Style.NumberFormat.Format;
            if (string.IsNullOrWhiteSpace(pCellFormat))
            {
                return pCell.GetFormattedString();
            }

            // A non-empty format is parsed by ExcelNumberFormat and applied through
            // FromExcelReport.FormatValue together with the cell and its value.
            var format = new ExcelNumberFormat.NumberFormat(pCellFormat);
            return FromExcelReport.FormatValue(pCell, pCell.Value, format);
        }

        /// <summary>
        /// Builds an excel currency format string, which is used in the NumberFormat.Format property
        /// </summary>
        /// <returns></returns>
        public string getCurrencyFormatCommaNoDecimals()
        {
            // Generate the Main Format string to be used, note that both are culture agnostic to override Excel doing the conversion
            string mainFormat = (BelraBex.GarletorCache.ActiveVenue.VenueID == 15964 ? "0" : "# ### ### ##0");
            // As above, add the negative formatting
            return mainFormat + ";-" + mainFormat;
        }
        // set font size in a cell
        public void setCellFontSize(int pRow, int pCol, int pFontSize)
        {
            // check params
            if (pRow > 0 && pCol > 0)
            {
                // cast it
                IXLFontBase cellFont = mWorkSheet.Cell(pRow, pCol).Style.Font as IXLFontBase;
                // The as-cast gives the cell's font typed as IXLFontBase, and setting FontSize on
                // it changes that cell's style directly.
                cellFont.FontSize = pFontSize;
            }
        }

        // set font size in a row
        public void setRowFontSize(int pRow, int pFontSize)
        {
            // check params
            if (pRow > 0)
            {
                // cast it
                IXLFontBase rowFont = mWorkSheet.Row(pRow).Style.Font as IXLFontBase;
                // Applied through the row's style, so every cell of the row takes this size,
                // including cells beyond the report's last column.
                rowFont.FontSize = pFontSize;
            }
        }
        // set font size in a Col
        public void setColFontSize(int pCol, int pFontSize)
        {
            // check params
            if (pCol > 0)
            {
                // cast it
                IXLFontBase rowFont = mWorkSheet.Column(pCol).Style.Font as IXLFontBase;
                // Integer overload; setColFontSize(int, double) allows fractional point sizes.
                rowFont.FontSize = pFontSize;
            }
        }

        // set font size in a Col
        public void setColFontSize(int pCol, double pFontSize)
        {
            // check params
            if (pCol > 0)
            {
                // cast it
                IXLFontBase rowFont = mWorkSheet.Column(pCol).Style.Font as IXLFontBase;
                rowFont.FontSize = pFontSize;
            }
        }

        // set font size in a row
        public void setRowFontSize(int pRow, double pFontSize)
        {
            // check params
            if (pRow > 0)
            {
                // cast it
                IXLFontBase rowFont = mWorkSheet.Row(pRow).Style.Font as IXLFontBase;
                rowFont.FontSize = pFontSize;
            }
        }

        // set font Bold in a Col
        public void setColFontBold(int pCol)
        {
            // check params
            if (pCol > 0)
            {
                // cast it
                IXLFontBase rowFont = mWorkSheet.Column(pCol).Style.Font as IXLFontBase;
                // Sets bold on the column's style for the whole column, not just cells already
                // holding values.
                rowFont.Bold = true;
            }
        }

        // set font underline
        public void setRowFontUnderline(int pRow)
        {
            // check params
            if (pRow > 0)
            {
                // cast it
                IXLFontBase rowFont = mWorkSheet.Row(pRow).Style.Font as IXLFontBase;
                rowFont.Underline = XLFontUnderlineValues.Single;
            }
        }
		// wrap text
		public void setRowWrapText(int pRow)
		{
			// check params
			if(pRow >0)
			{
				// cast it
				IXLRow rowCast = mWorkSheet.Row(pRow);
				// Row-wide counterpart of setCellWrapText; row heights are again left to the
				// adjust methods.
				rowCast.Style.Alignment.WrapText = true;
			}
		}
		
        public void setColFontUnderline(int pCol)
        {
            // check params
            if (pCol > 0)
            {
                // cast it
                IXLFontBase colFont = mWorkSheet.Column(pCol).Style.Font as IXLFontBase;
                colFont.Underline = XLFontUnderlineValues.Single;
            }
        }

        // set font underline
        public void setCellFontUnderline(int pRow, int pCol)
        {
            // check params
            if (pRow > 0)
            {
                // cast it
                IXLFontBase rowFont = mWorkSheet.Cell(pRow, pCol).Style.Font as IXLFontBase;
                rowFont.Underline = XLFontUnderlineValues.Single;
            }
        }

        // set font color
        public void setRowFontColor(int pRow, System.Drawing.Color pColor)
        {
            // check params
            if (pRow > 0)
            {
                // cast it
                IXLFontBase rowFont = mWorkSheet.Row(pRow).Style.Font as IXLFontBase;
                // The colour is converted with its alpha channel through XLColor.FromArgb, as in
                // the other colour setters.
                rowFont.FontColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
            }
        }

        // set font color
        public void setColFontColor(int pCol, System.Drawing.Color pColor)
        {
            // check params
            if (pCol > 0)
            {
                // cast it
                IXLFontBase colFont = mWorkSheet.Column(pCol).Style.Font as IXLFontBase;
                colFont.FontColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
            }
        }
        // set row height
        public void setRowHeight(int pRow, int pHeight)
        {
            // check
            if (pRow > 0)
            {
                // do it
                mWorkSheet.Row(pRow).Height = pHeight;
            }
        }

        // set row height
        public void setRowHeight(int pRow, double pHeight)
        {
            // check
            if (pRow > 0)
            {
                // do it
                mWorkSheet.Row(pRow).Height = pHeight;
            }
        }


        //Adjust the rows to correct height as per their text
        public void adjustToContents()
        {
            // Rows are sized before columns here, so row heights are measured against the column
            // widths in place at that moment; adjustToContentsUniformRows sizes columns first.
            mWorkSheet.Rows().AdjustToContents();
            mWorkSheet.Columns().AdjustToContents();
        }

        /// <summary>
        /// Sizes columns to their contents, then measures the header rows and the first content row
        /// and copies that row's height to every later row, so data rows share one height instead
        /// of each being measured.
        /// </summary>
        public void adjustToContentsUniformRows(int pHeaderRows)
        {
            mWorkSheet.Columns().AdjustToContents();

            var lastRow = mWorkSheet.LastRowUsed();
            // A null last row is treated as row 0, so an empty sheet takes the early branch below.
            var lastRowNumber = lastRow == null ? 0 : lastRow.RowNumber();
            var firstContentRowNumber = pHeaderRows + 1;

            // With pHeaderRows 2 the first content row is 3; when the last used row is 3 or less
            // there is nothing to copy onto, so all rows are sized normally and the method
            // returns.
            if (lastRowNumber <= firstContentRowNumber)
            {
                mWorkSheet.Rows().AdjustToContents();
                return;
            }

            // With the last used row at 20, rows 1 to 3 are measured here and row 3's height is
            // then set on rows 4 to 20.
            mWorkSheet.Rows(1, firstContentRowNumber).AdjustToContents();
            double contentRowHeight = mWorkSheet.Row(firstContentRowNumber).Height;
            for (int row = firstContentRowNumber + 1; row <= lastRowNumber; ++row)
            {
                mWorkSheet.Row(row).Height = contentRowHeight;
            }

        }

        //Adjust all rows to correct height as per their text
        public void adjustRowsToContents()
        {
            // Rows only; column widths stay as they were set.
            mWorkSheet.Rows().AdjustToContents();
        }

        /// <summary>
        /// Multiplies the row's current height, so 15 points with 3 lines becomes 45; line counts
        /// of 0 or 1 and non-positive rows change nothing, and calling it twice multiplies twice.
        /// </summary>
        public void expandRowHeightForLineCount(int pRow, int pLineCount)
        {
            if (pRow > 0 && pLineCount > 1)
            {
                var height = mWorkSheet.Row(pRow).Height;
                mWorkSheet.Row(pRow).Height = height * pLineCount;
            }
        }

        //Adjust specific range to correct height and width as per their text
        public void adjustRangeToContents(int pRowStart, int pRowEnd, int pColStart, int pColEnd)
        {
            // Rows and columns are checked separately, so -1 for both row bounds sizes only the
            // columns and the reverse; a bound of 0 still passes the check.
            if (pRowStart >= 0 && pRowEnd >= 0)
                mWorkSheet.Rows(pRowStart, pRowEnd).AdjustToContents();

            if (pColStart >= 0 && pColEnd >= 0)
                mWorkSheet.Columns(pColStart, pColEnd).AdjustToContents();
        }

        //Adjust specific rows to correct height as per their text
        public void adjustRangeRowToContents(int firstRow, int lastRow)
        {
            // Rows only; any negative bound skips the call.
            if (firstRow >= 0 && lastRow >= 0)
                mWorkSheet.Rows(firstRow, lastRow).AdjustToContents();
        }

        /// <summary>
        /// Hides by zero width, whereas setColHidden sets the column's hidden flag and keeps its
        /// width.
        /// </summary>
        public void setColWidthHidden(int pCol)
        {
            setColWidth(pCol, 0);
        }

        public void setColHidden(int pCol)
        {
            // check params
            if (pCol > 0)
            {
                mWorkSheet.Column(pCol).Hide();
            }
        }

        // set cell background color, only if the cell has none yet
        public void setCellColor(int pRow, int pCol, System.Drawing.Color pColor)
        {
            // check params
            if (Convert.ToInt32(mWorkSheet.Cell(pRow, pCol).Style.Fill.BackgroundColor.Color.ToArgb() ) == 16777215)
            {
                // cast it
                mWorkSheet.Cell(pRow, pCol).Style.Fill.BackgroundColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
            }
        }
        // set font color
        public void setCellFontColor(int pRow, int pCol, System.Drawing.Color pColor)
        {
            // Coordinates go straight to ClosedXML without the positive check that the other cell
            // setters apply.
            IXLFontBase cellFont = mWorkSheet.Cell(pRow, pCol).Style.Font as IXLFontBase;
            cellFont.FontColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
        }
		
        /// <summary>
        /// Delegates with an empty width list, so no column widths are changed and only alignment
        /// and merging happen.
        /// </summary>
        public void mergeAndAlign(int pRow1, int pCol1, int pRow2, int pCol2, XLDrawingHorizontalAlignment pHorizonAllign = XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment pVerticalAllign = XLDrawingVerticalAlignment.Center)
        {
            mergeAndAlign(pRow1, pCol1, pRow2, pCol2, new List<int>(), pHorizonAllign, pVerticalAllign);
        }

            // merge 
        public void mergeAndAlign(int pRow1, int pCol1, int pRow2, int pCol2, List<int> pChildWidths, XLDrawingHorizontalAlignment pHorizonAllign = XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment pVerticalAllign = XLDrawingVerticalAlignment.Center)
        {
            // check
            XLAlignmentHorizontalValues horizAlligne = getHorizontalAllignment(pHorizonAllign);
            XLAlignmentVerticalValues vertAlligne = getVerticalAllignment(pVerticalAllign);

            // Alignment is set on the top-left cell before merging, since a merged area shows that
            // cell's value and style.
            if (pRow1 > 0 && pCol1 > 0 && pRow2 > 0 && pCol2 > 0)
            {
                // set alignments
                mWorkSheet.Cell(pRow1, pCol1).Style.Alignment.Horizontal = horizAlligne;
                mWorkSheet.Cell(pRow1, pCol1).Style.Alignment.Vertical = vertAlligne;
                // pChildWidths needs one entry per column from pCol1 to pCol2, read at index i -
                // pCol1, so columns 3 to 5 use entries 0, 1 and 2.
                if (pChildWidths != null && pChildWidths.Count > 0)
                {
                    // A ToExcelReport over an empty ReportModel is built here and used for nothing
                    // but its GetColWidthAsExcelUnits conversion.
                    ToExcelReport tER = new ToExcelReport(new ReportModel("", new List<string>(), new List<string>(), default(DateTime), default(DateTime), false));
                    for (var i = pCol1; i <= pCol2; i++)
                    {
                        double displayUnitWidth = tER.GetColWidthAsExcelUnits(pChildWidths[i - pCol1]);
                        mWorkSheet.Column(i).Width = displayUnitWidth;
                    }
                }
                // Merging runs after the widths and alignment are in place on the cells it covers.
                mWorkSheet.Range(pRow1, pCol1, pRow2, pCol2).Merge(true);
            }
        }
        /// <summary>
        /// Maps the drawing alignment to a cell alignment; any value other than Left, Center or
        /// Right falls back to Center.
        /// </summary>
        private XLAlignmentHorizontalValues getHorizontalAllignment(XLDrawingHorizontalAlignment pHorizonAllign)
        {
            XLAlignmentHorizontalValues value = XLAlignmentHorizontalValues.Center;
            switch (pHorizonAllign)
            {
                case XLDrawingHorizontalAlignment.Left:
                    value = XLAlignmentHorizontalValues.Left;
                    break;
                case XLDrawingHorizontalAlignment.Center:
                    value = XLAlignmentHorizontalValues.Center;
                    break;
                case XLDrawingHorizontalAlignment.Right:
                    value = XLAlignmentHorizontalValues.Right;
                    break;
            }
            return value;
        }
        /// <summary>
        /// Any value other than Top, Center or Bottom falls back to Center.
        /// </summary>
        private XLAlignmentVerticalValues getVerticalAllignment(XLDrawingVerticalAlignment pVerticalAllign)
        {
            XLAlignmentVerticalValues value = XLAlignmentVerticalValues.Center;
            switch (pVerticalAllign)
            {
                case XLDrawingVerticalAlignment.Top:
                    value = XLAlignmentVerticalValues.Top;
                    break;
                case XLDrawingVerticalAlignment.Center:
                    value = XLAlignmentVerticalValues.Center;
                    break;
                case XLDrawingVerticalAlignment.Bottom:
                    value = XLAlignmentVerticalValues.Bottom;
                    break;
            }
            return value;
        }
        // set row color
        public void setRowColor(int pRow, System.Drawing.Color pColor)
        {
            // Fills the whole row, including cells beyond the report's last column;
            // setRangeRowColor limits the fill to a span of columns.
            IXLRow row = mWorkSheet.Row(pRow);
            row.Style.Fill.BackgroundColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
        }
        public void setRangeRowColor(int pRow, int pColStart, int pColEnd, System.Drawing.Color pColor)
        {
            IXLRange range = mWorkSheet.Range(pRow, pColStart, pRow, pColEnd);
            range.Style.Fill.BackgroundColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
        }
        /// <summary>
        /// Fills one column between pRowStart and pRowEnd, both inclusive.
        /// </summary>
        public void setRangeColColor(int pCol, int pRowStart, int pRowEnd, System.Drawing.Color pColor)
        {
            IXLRange range = mWorkSheet.Range(pRowStart, pCol, pRowEnd, pCol);
            range.Style.Fill.BackgroundColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
        }
        // set col color
        public void setColColor(int pCol, System.Drawing.Color pColor)
        {
            // Fills the entire column, including rows beyond the report's last row.
            IXLColumn col = mWorkSheet.Column(pCol);
            col.Style.Fill.BackgroundColor = XLColor.FromArgb(pColor.A, pColor.R, pColor.G, pColor.B);
        }

        /// <summary>
        /// Values other than Left, Right or Center leave the column's horizontal alignment
        /// unchanged.
        /// </summary>
        public void setColAlignment(int pCol, XLDrawingHorizontalAlignment pAlign)
        {
            IXLColumn col = mWorkSheet.Column(pCol);

            if (pAlign == XLDrawingHorizontalAlignment.Left)
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            }
            else if (pAlign == XLDrawingHorizontalAlignment.Right)
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            }
            else if (pAlign == XLDrawingHorizontalAlignment.Center)
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            }
        }


        /// <summary>
        /// Values other than Center, Top or Bottom leave the column's vertical alignment unchanged.
        /// </summary>
        public void setColAlignmentVertical(int pCol, XLDrawingVerticalAlignment pAlign)
        {
            IXLColumn col = mWorkSheet.Column(pCol);

            if (pAlign == XLDrawingVerticalAlignment.Center)
            {
                col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            }
            else if (pAlign == XLDrawingVerticalAlignment.Top)
            {
                col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
            }
            else if (pAlign == XLDrawingVerticalAlignment.Bottom)
            {
                col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
            }
        }

        // set column alignment
        public void setColContentAlignment(int pCol, System.Drawing.ContentAlignment pAlign)
        {
            // Each of the nine ContentAlignment values sets both a horizontal and a vertical
            // alignment: the left, right or centre group is picked first, then bottom, middle or
            // top within it, so MiddleRight gives Right and Center.
            IXLColumn col = mWorkSheet.Column(pCol);

            // do the horizontal alignment first
            if ((pAlign == ContentAlignment.BottomLeft) || (pAlign == ContentAlignment.MiddleLeft) ||
                (pAlign == ContentAlignment.TopLeft))
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                if (pAlign == ContentAlignment.BottomLeft)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleLeft)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopLeft)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
            else if ((pAlign == ContentAlignment.BottomRight) || (pAlign == ContentAlignment.MiddleRight) ||
                    (pAlign == ContentAlignment.TopRight))
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                if (pAlign == ContentAlignment.BottomRight)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleRight)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopRight)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
            else if ((pAlign == ContentAlignment.BottomCenter) || (pAlign == ContentAlignment.MiddleCenter) ||
                (pAlign == ContentAlignment.TopCenter))
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                if (pAlign == ContentAlignment.BottomCenter)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleCenter)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopCenter)
                {
                    col.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
        }
        // set row alignment
        public void setRowContentAlignment(int pRow, System.Drawing.ContentAlignment pAlign)
        {
            // Same nine-way mapping as setColContentAlignment, applied to the row's style.
            IXLRow row = mWorkSheet.Row(pRow);

            // do the horizontal alignment first
            if ((pAlign == ContentAlignment.BottomLeft) || (pAlign == ContentAlignment.MiddleLeft) ||
                (pAlign == ContentAlignment.TopLeft))
            {
                row.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                if (pAlign == ContentAlignment.BottomLeft)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleLeft)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopLeft)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
            else if ((pAlign == ContentAlignment.BottomRight) || (pAlign == ContentAlignment.MiddleRight) ||
                    (pAlign == ContentAlignment.TopRight))
            {
                row.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                if (pAlign == ContentAlignment.BottomRight)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleRight)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopRight)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
            else if ((pAlign == ContentAlignment.BottomCenter) || (pAlign == ContentAlignment.MiddleCenter) ||
                (pAlign == ContentAlignment.TopCenter))
            {
                row.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                if (pAlign == ContentAlignment.BottomCenter)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleCenter)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopCenter)
                {
                    row.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
        }
        // set row alignment
        public void setRowAlignment(int pRow, XLDrawingHorizontalAlignment pAlign)
        {
            // Values other than Left, Right or Center leave the row's horizontal alignment
            // unchanged.
            IXLRow row = mWorkSheet.Row(pRow);

            if (pAlign == XLDrawingHorizontalAlignment.Left)
            {
                row.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            }
            else if (pAlign == XLDrawingHorizontalAlignment.Right)
            {
                row.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            }
            else if (pAlign == XLDrawingHorizontalAlignment.Center)
            {
                row.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            }
        }
        // set specific Cell Alignment
        public void setCellAlignment(int pRow, int pCol, XLDrawingHorizontalAlignment pAlign)
        {
            // No positive check on the coordinates; unmatched values leave the cell's alignment
            // unchanged.
            IXLCell cell = mWorkSheet.Cell(pRow, pCol);

            if (pAlign == XLDrawingHorizontalAlignment.Left)
            {
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            }
            else if (pAlign == XLDrawingHorizontalAlignment.Right)
            {
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            }
            else if (pAlign == XLDrawingHorizontalAlignment.Center)
            {
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            }
        }

        // set content alignment for all cells
        public void setAllContentAlignment(System.Drawing.ContentAlignment pAlign)
        {
            // do the horizontal alignment first
            if ((pAlign == ContentAlignment.BottomLeft) || (pAlign == ContentAlignment.MiddleLeft) ||
                (pAlign == ContentAlignment.TopLeft))
            {
                // Same nine-way mapping, applied to the style of the active worksheet as a whole.
                mWorkSheet.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                if (pAlign == ContentAlignment.BottomLeft)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleLeft)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopLeft)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
            else if ((pAlign == ContentAlignment.BottomRight) || (pAlign == ContentAlignment.MiddleRight) ||
                    (pAlign == ContentAlignment.TopRight))
            {
                mWorkSheet.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                if (pAlign == ContentAlignment.BottomRight)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleRight)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopRight)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
            else if ((pAlign == ContentAlignment.BottomCenter) || (pAlign == ContentAlignment.MiddleCenter) ||
                (pAlign == ContentAlignment.TopCenter))
            {
                mWorkSheet.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                if (pAlign == ContentAlignment.BottomCenter)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleCenter)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopCenter)
                {
                    mWorkSheet.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
        }

        // set cell content alignment
        public void setCellContentAlignment(int pRow, int pCol, System.Drawing.ContentAlignment pAlign)
        {
            // Same nine-way mapping for one cell, again without a positive check on its
            // coordinates.
            IXLCell cell = mWorkSheet.Cell(pRow, pCol);

            // do the horizontal alignment first
            if ((pAlign == ContentAlignment.BottomLeft) || (pAlign == ContentAlignment.MiddleLeft) ||
                (pAlign == ContentAlignment.TopLeft))
            {
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                if (pAlign == ContentAlignment.BottomLeft)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleLeft)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopLeft)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
            else if ((pAlign == ContentAlignment.BottomRight) || (pAlign == ContentAlignment.MiddleRight) ||
                    (pAlign == ContentAlignment.TopRight))
            {
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                if (pAlign == ContentAlignment.BottomRight)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleRight)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopRight)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
            else if ((pAlign == ContentAlignment.BottomCenter) || (pAlign == ContentAlignment.MiddleCenter) ||
                (pAlign == ContentAlignment.TopCenter))
            {
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                if (pAlign == ContentAlignment.BottomCenter)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
                }
                else if (pAlign == ContentAlignment.MiddleCenter)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                }
                else if (pAlign == ContentAlignment.TopCenter)
                {
                    cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
                }
            }
        }

        // set cell format
        public void setCellFormat(int pRow, int pCol, String pFormat)
        {
            // "@" is Excel's text format; here it is replaced with General, so a cell can only be
            // set to text through setCellFormatText, which writes "@" directly.
            IXLNumberFormatBase format = mWorkSheet.Cell(pRow, pCol).Style.NumberFormat as IXLNumberFormatBase;
            format.Format = (pFormat == "@" ? "General" : pFormat);
        }

        // set cell format
        public void setCellFormatText(int pRow, int pCol)
        {
            IXLNumberFormatBase format = mWorkSheet.Cell(pRow, pCol).Style.NumberFormat as IXLNumberFormatBase;
            format.Format = "@";
        }

        // set row format
        public void setRowFormat(int pRow, String pFormat)
        {
            // As in setCellFormat, "@" becomes General; setRowFormatText is the way to make the
            // row text.
            IXLNumberFormatBase format = mWorkSheet.Row(pRow).Style.NumberFormat as IXLNumberFormatBase;
            format.Format = (pFormat == "@" ? "General" : pFormat);
        }

        // set row format
        public void setRowFormatText(int pRow)
        {
            IXLNumberFormatBase format = mWorkSheet.Row(pRow).Style.NumberFormat as IXLNumberFormatBase;
            format.Format = "@";
        }

        // set col format
        public void setColFormat(int pCol, String pFormat)
        {
            // As in setCellFormat, "@" becomes General; setColFormatText is the way to make the
            // column text.
            IXLNumberFormatBase format = mWorkSheet.Column(pCol).Style.NumberFormat as IXLNumberFormatBase;
            format.Format = (pFormat == "@" ? "General" : pFormat);
        }



        // delete a column
        public void DeleteCol(int pCol)
        {
            // Removes the whole column from the active sheet and shifts the columns to its right
            // left; mLastCol is not reduced.
            mWorkSheet.Column(pCol).Delete();
        }

        // delete a row
        public void DeleteRow(int pRow)
        {
            // Removes the whole row and shifts lower rows up, which is why DeleteRangeRows works
            // from the bottom upward; mLastRow is not reduced.
            mWorkSheet.Row(pRow).Delete();
        }

        /// <summary>
        /// Delete a range of rows
        /// StartIndex is 1-based and inclusive
        /// </summary>
        /// <param name="pStartRow">startIndex of rows to be deleted</param>
        /// <param name="pEndRow">inclusive endIndex of rows</param>
        public int DeleteRangeRows(int pStartRow, int pEndRow)
        {
            // Either bound at 0 or below returns 0 with nothing deleted; a start after the end
            // deletes nothing yet still returns pStartRow.
            if (pStartRow <= 0 || pEndRow <= 0)
                return 0;
            // Count backwards... to avoid index shifts
            for (var rowNum = pEndRow + 1; rowNum-- > pStartRow; )
            {
                // The counter is decremented in the loop condition: for rows 3 to 5 it starts at
                // 6, deletes 5, 4 and 3, and stops once the check 3 > 3 fails.
                DeleteRow(rowNum);
            }
            return pStartRow;
        }

        // set colum format text
        public void setColFormatText(int pCol)
        {
            IXLNumberFormatBase format = mWorkSheet.Column(pCol).Style.NumberFormat as IXLNumberFormatBase;
            format.Format = "@";
        }

        // do everything to a col : width, format: NB: this only effects the entire column, individual cells over-ride
        public void setColProperties(int pCol, int pWidth, int pFontSize, String pFormat, XLDrawingHorizontalAlignment pAlignment)
        {
            // Width, number format, font size and horizontal alignment are all set on the column's
            // style; "@" is again mapped to General, and an unmatched alignment leaves the
            // horizontal setting as it was.
            IXLColumn col = mWorkSheet.Column(pCol);

            // do width first
            col.Width = pWidth;

            // do format
            IXLNumberFormatBase format = col.Style.NumberFormat as IXLNumberFormatBase;
            format.Format = (pFormat == "@" ? "General" : pFormat);

            // do font size
            IXLFontBase font = col.Style.Font as IXLFontBase;
            font.FontSize = pFontSize;

            // do alignment
            if (pAlignment == XLDrawingHorizontalAlignment.Left)
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            }
            else if (pAlignment == XLDrawingHorizontalAlignment.Right)
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            }
            else if (pAlignment == XLDrawingHorizontalAlignment.Center)
            {
                col.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            }
        }


        // includes all the header info, like date, time , venue
        public int setHeader(string pDescription = "")
        {
            // insert title
            setCellValue(1, 1, GarletorCache.ActiveVenue.Name);
            // Row 1 holds the active venue's name in 10-point bold; row 2 is left empty.
            setRowFontSize(1, 10);
            setRowFontBold(1);
            //Set specific Header Info
            setCellValue(3, 1, (string.IsNullOrEmpty(pDescription) ? mWorkSheet.Name : pDescription));
            // Row 3 shows pDescription, or the active sheet's name when pDescription is null or
            // empty.
            setRowFontSize(3, 10);
            setRowFontBold(3);
            // Row 4 is made bold before its timestamp is written; the order does not matter
            // because the bold belongs to the row's style.
            setRowFontBold(4);
            // insert Generation time
            setCellValue(4, 1, "Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss"));
            // The timestamp uses dd/MM/yyyy, two spaces, then 24-hour time; the returned 6 leaves
            // row 5 blank as a gap before the caller's first row.
            setCellAlignment(4, 1, XLDrawingHorizontalAlignment.Left);

            // return the end row
            return (6);
        }
		
		//Add Comments to Excel sheet
		public void addComments(int pRow, int pCol, String pComments)
		{
			// AddText appends to the cell's comment, so repeated calls add text to one comment
			// rather than replacing it.
			mWorkSheet.Cell (pRow , pCol).Comment.AddText(pComments);
		}
		
        // get the column number from the column string
        public int getColNum(String pColumnName)
        {
            // Null or empty names throw ArgumentNullException instead of returning a column
            // number.
            if (string.IsNullOrEmpty(pColumnName))
                throw new ArgumentNullException("pColumnName");

            int sum = 0;
            // find the position, add 
            pColumnName = pColumnName.ToUpperInvariant();
            // Letters are read as base-26 digits from 1 to 26 after upper-casing, so "AB" gives
            // 1*26 + 2 = 28 and "c" gives 3; this is the inverse of the letters getCellName
            // builds.
            for (int i = 0; i < pColumnName.Length; i++)
            {
                sum *= 26;
                sum += (pColumnName[i] - 'A' + 1);
            }
            return sum;
        }
        #endregion

        /// <summary>
        /// Keeps a worksheet-scoped named range called Column_Headers on the active sheet, so each
        /// sheet holds its own set of header rows.
        /// </summary>
        public void addRowToColumnHeadersRange(int pRow)
        {
            if (pRow > 0)
            {
                addRowToNamedRange(pRow, "Column_Headers", XLScope.Worksheet);
            }
        }
        public IXLRanges getColumnHeadersRanges(IXLWorksheet pWorksheet)
        {
            // Makes pWorksheet the active sheet as a side effect and leaves it there, so later
            // calls act on that sheet; the null-conditional returns null when the sheet has no
            // Column_Headers range.
            setActiveSheet(pWorksheet.Name);
            var namedRange = getNamedRange("Column_Headers", XLScope.Worksheet);
            return namedRange?.Ranges;
        }

        /// <summary>
        /// Adds a row to a named range
        /// </summary>
        /// <param name="pRow">Row number to be added</param>
        /// <param name="pRangeName">Name of the range to which the row will be added</param>
        /// <param name="pScope">Whether the range is a WorkBook scoped Range, or a WorkSheet scoped Range</param>
        public void addRowToNamedRange(int pRow, String pRangeName, XLScope pScope = XLScope.Workbook)
        {
            // AddToNamed adds the row to the named range, creating it on first use; the default
            // scope here is the whole workbook, while addRowToColumnHeadersRange asks for sheet
            // scope.
            if (pRow > 0)
            {
                mWorkSheet.Row(pRow).AddToNamed(pRangeName, pScope);
            }
        }

        /// <summary>
        /// Returns all Named Ranges from the Appropriate Scope
        /// </summary>
        /// <param name="pScope">Whether the range is a WorkBook scoped Range, or a WorkSheet scoped Range</param>
        /// <returns>All Named Ranges from the Appropriate Scope</returns>
        public IXLNamedRanges getNamedRanges(XLScope pScope = XLScope.Workbook)
        {
            // Worksheet scope means the named ranges of the active sheet only.
            switch (pScope)
            {
                case XLScope.Workbook:
                    return mWorkBook.NamedRanges;
                case XLScope.Worksheet:
                    return mWorkSheet.NamedRanges;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns an Named Range from the Appropriate Scope
        /// </summary>
        /// <param name="pScope">Whether the range is a WorkBook scoped Range, or a WorkSheet scoped Range</param>
        /// <param name="pRangeName">Name of the range</param>
        /// <returns>An Named Range from the Appropriate Scope</returns>
        public IXLNamedRange getNamedRange(string pRangeName, XLScope pScope = XLScope.Workbook)
        {
            // Worksheet scope searches only the active sheet, so the same name can give different
            // results depending on which sheet was selected last.
            IXLNamedRange foundRange = null;
            switch (pScope)
            {
                case XLScope.Workbook:
                    foundRange = mWorkBook.NamedRange(pRangeName);
                    break;
                case XLScope.Worksheet:
                    foundRange = mWorkSheet.NamedRange(pRangeName);
                    break;
            }
            return foundRange;
        }

        /// <summary>
        /// Deletes the cells of each range in the named range and shifts the cells below upward; a
        /// missing named range gives an empty loop and nothing changes.
        /// </summary>
        public void RemoveNamedRangeContent(string pRangeName, XLScope pScope = XLScope.Workbook)
        {
            var namedRange = getNamedRange(pRangeName, pScope);
            foreach (var range in namedRange?.Ranges ?? Enumerable.Empty<IXLRange>())
            {
                range.Delete(XLShiftDeletedCells.ShiftCellsUp);
            }
        }

        // Text is staged in the first cell of a worksheet in its own workbook
        private IXLCell getTextCell()
        {
            // Created once per instance on first use and then kept, so later calls share the same
            // workbook and cell.
            if (mTextCell == null)
            {
                mTextWorkBook = new XLWorkbook();
                mTextCell = mTextWorkBook.AddWorksheet("Text").Cell(1, 1);
            }
            return mTextCell;
        }

        // Checks whether the text may be a boolean, number, date or time, so that formatting it through a cell is worthwhile
        private bool mayConvertText(String pText)
        {
            // Null and empty text never go through the staging cell.
            if (string.IsNullOrEmpty(pText))
            {
                return false;
            }
            // Excel uses a leading apostrophe to mark literal text, and such input is always
            // passed through the cell.
            if (pText[0] == '\'')
            {
                return true;
            }
            // bool.TryParse ignores case, so "true" and "FALSE" both qualify.
            if (bool.TryParse(pText, out bool booleanValue))
            {
                return true;
            }
            // Text without any digit counts only when short and numeric in one of the two
            // cultures; the length check runs first, so a 20-character word is rejected before any
            // parse.
            if (!hasDigit(pText))
            {
                return pText.Trim().Length <= MaxDigitlessNumberLength && isNumberText(pText);
            }
            // Text containing a digit qualifies if it parses as a number or as a date or time,
            // e.g. "12.5" or "10:30".
            return isNumberText(pText) || isDateOrTimeText(pText);
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
        /// </summary>
        bool hasDigit(String pText)
        {
            foreach (char tNextChar in pText)
            {
                if (char.IsDigit(tNextChar))
                {
                    return true;
                }
            }
            return false;
        }

        bool isNumberText(String pText)
        {
            // NumberStyles.Any allows signs, currency symbols, grouping, parentheses and
            // exponents; the current culture is tried first and then the invariant one, so
            // "1,234.5" passes even where the current culture uses a comma as the decimal
            // separator.
            return double.TryParse(pText, NumberStyles.Any, CultureInfo.CurrentCulture, out double numberValue) ||
                   double.TryParse(pText, NumberStyles.Any, CultureInfo.InvariantCulture, out numberValue);
        }

        /// <summary>
        /// Checks if passed string is a valid datetime or timespan string definition
        /// </summary>
        /// <param name="pText">String to be test</param>
        /// <returns>If passed string is a valid datetime or timespan string definition</returns>
        bool isDateOrTimeText(String pText)
        {
            // TimeSpan forms are tried before DateTime forms, each in the current and then the
            // invariant culture; the first success makes the text worth formatting.
            return TimeSpan.TryParse(pText, CultureInfo.CurrentCulture, out TimeSpan timespanValue) ||
                   TimeSpan.TryParse(pText, CultureInfo.InvariantCulture, out timespanValue) ||
                   DateTime.TryParse(pText, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime datetimeValue) ||
                   DateTime.TryParse(pText, CultureInfo.InvariantCulture, DateTimeStyles.None, out datetimeValue);
        }
    }
}
