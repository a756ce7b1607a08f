// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel), a host program that can't run here.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        private readonly ChartObjects mChartObjects = new ChartObjects();

        internal Worksheet(Workbook pWorkbook)
        {
            Parent = pWorkbook;
            Cells = new Range(this) { Address = "Cells" };
            Rows = new Range(this) { Address = "Rows" };
            Columns = new Range(this) { Address = "Columns" };
        }

        public Workbook Parent { get; }
        public string Name { get; set; }
        public Range Cells { get; }
        public Range Rows { get; }
        public Range Columns { get; }
        public PageSetup PageSetup { get; } = new PageSetup();

        public void Activate()
        {
            Parent.ActiveSheet = this;
        }

        public ChartObjects ChartObjects(object Index = null)
        {
            return mChartObjects;
        }
    }

    public class PageSetup
    {
        public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;
    }

    public class Font
    {
        public object Size { get; set; }
        public object Bold { get; set; }
    }

    public class Range
    {
        private readonly Dictionary<string, Range> mItems = new Dictionary<string, Range>();

        internal Range(Worksheet pWorksheet) { Worksheet = pWorksheet; }

        public Worksheet Worksheet { get; }
        public string Address { get; internal set; }
        public object Value { get; set; }
        public string NumberFormat { get; set; } = "General";
        public object ColumnWidth { get; set; }
        public object HorizontalAlignment { get; set; }
        public Font Font { get; } = new Font();

        // Cells[row, col], Rows[row, Missing], Columns[col, Missing]: the same range object each time it is asked for.
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                var key = Convert.ToString(RowIndex) + "," + (ColumnIndex == null || ColumnIndex == Type.Missing ? "" : Convert.ToString(ColumnIndex));
                if (!mItems.TryGetValue(key, out var range))
                {
                    range = new Range(Worksheet) { Address = Address + "[" + key + "]" };
                    mItems[key] = range;
                }
                return range;
            }
            set
            {
                var key = Convert.ToString(RowIndex) + "," + (ColumnIndex == null || ColumnIndex == Type.Missing ? "" : Convert.ToString(ColumnIndex));
                mItems[key] = value;
            }
        }
    }
}
