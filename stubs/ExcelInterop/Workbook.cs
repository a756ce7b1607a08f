// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel), a host program that can't run here.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbooks
    {
        private readonly Application mApplication;
        private readonly List<Workbook> mWorkbooks = new List<Workbook>();

        internal Workbooks(Application pApplication) { mApplication = pApplication; }

        public int Count => mWorkbooks.Count;

        public Workbook Add(object Template = null)
        {
            var workbook = new Workbook(mApplication);
            mWorkbooks.Add(workbook);
            mApplication.ActiveWorkbook = workbook;
            return workbook;
        }

        public void Close()
        {
            mWorkbooks.Clear();
            mApplication.ActiveWorkbook = null;
        }
    }

    public class Workbook
    {
        internal Workbook(Application pApplication)
        {
            Application = pApplication;
            Worksheets = new Sheets(this);
            Worksheets.Add();
        }

        public Application Application { get; }
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public Worksheet ActiveSheet { get; internal set; }

        public void SaveCopyAs(object Filename)
        {
            throw new NotSupportedException("Microsoft Excel is a host program that can't run here: the workbook can't be saved to " + Filename + ".");
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            Application.Workbooks.Close();
        }
    }

    public class Sheets
    {
        private readonly Workbook mWorkbook;
        private readonly List<Worksheet> mSheets = new List<Worksheet>();

        internal Sheets(Workbook pWorkbook) { mWorkbook = pWorkbook; }

        public int Count => mSheets.Count;

        // Excel numbers its sheets from 1.
        public Worksheet this[object Index] => mSheets[Convert.ToInt32(Index) - 1];

        public Worksheet Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var sheet = new Worksheet(mWorkbook) { Name = "Sheet" + (mSheets.Count + 1) };
            mSheets.Add(sheet);
            mWorkbook.ActiveSheet = sheet;
            return sheet;
        }
    }
}
