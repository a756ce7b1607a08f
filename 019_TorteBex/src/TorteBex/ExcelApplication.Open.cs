using System;
using BelraBex;

namespace TorteBex
{
    public partial class ExcelApplication
    {
        // instantiate the object: a new Excel workbook with one sheet named after the report
        public ExcelApplication(string pReportName)
        {
            mReportName = pReportName;
            mActiveVenue = GarletorCache.ActiveVenue;

            mExcelApplication = new Microsoft.Office.Interop.Excel.Application();
            mExcelApplication.Visible = false;
            mExcelApplication.DisplayAlerts = false;
            mExcelApplication.Workbooks.Add(System.Type.Missing);

            mExcelWorksheet = mExcelApplication.ActiveWorkbook.Worksheets[1];
            mExcelWorksheet.Name = doReplace(pReportName);
            mLastCol = 0;
            mLastRow = 0;
        }

        // point to a sheet, by number (Excel numbers its sheets from 1)
        public void setActiveSheet(int pNum)
        {
            mExcelWorksheet = mExcelApplication.ActiveWorkbook.Worksheets[pNum];
            mExcelWorksheet.Activate();
        }
    }
}
