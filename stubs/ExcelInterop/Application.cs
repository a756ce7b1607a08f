// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel), a host program that can't run here.
// It only declares the members TorteBex's ExcelApplication calls and keeps what is set on it in memory;
// saving a workbook needs Excel itself and throws NotSupportedException.
using System;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public Worksheet ActiveSheet => ActiveWorkbook?.ActiveSheet;

        public RangeAccessor Range => new RangeAccessor(this);

        public Range Union(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null,
            object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null,
            object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null,
            object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            var union = new Range(Arg1.Worksheet) { Address = Arg1.Address + "," + Arg2.Address };
            return union;
        }

        public void Quit()
        {
            Workbooks.Close();
        }

        // Application.Range["A1", "B2"]: the range between two cell addresses of the active sheet.
        public class RangeAccessor
        {
            private readonly Application mApplication;
            internal RangeAccessor(Application pApplication) { mApplication = pApplication; }
            public Range this[object Cell1, object Cell2 = null]
            {
                get
                {
                    var address = Cell2 == null || Cell2 == Type.Missing ? Convert.ToString(Cell1) : Cell1 + ":" + Cell2;
                    return new Range(mApplication.ActiveSheet) { Address = address };
                }
            }
        }
    }
}
