// Stands in for sharpPDF, which isn't served by any package registry: tables drawn as rows of text cells.
using System;
using System.Collections.Generic;
using sharpPDF.Enumerators;
using sharpPDF.Fonts;

namespace sharpPDF.Tables
{
    /// <summary>Font, size and colours of a table's text.</summary>
    public class pdfTableStyle
    {
        public pdfTableStyle(pdfAbstractFont pFont, int pFontSize, pdfColor pFontColor, pdfColor pBgColor)
        {
            fontReference = pFont;
            fontSize = pFontSize;
            fontColor = pFontColor ?? new pdfColor(0, 0, 0);
            bgColor = pBgColor ?? new pdfColor(255, 255, 255);
        }

        public pdfAbstractFont fontReference { get; set; }
        public int fontSize { get; set; }
        public pdfColor fontColor { get; set; }
        public pdfColor bgColor { get; set; }
    }

    /// <summary>A column: its width and how its cells' text is aligned.</summary>
    public class pdfTableColumn
    {
        internal pdfTableColumn(int pWidth, predefinedAlignment pAlign, predefinedVerticalAlignment pVerticalAlign)
        {
            columnWidth = pWidth;
            columnAlign = pAlign;
            columnVerticalAlign = pVerticalAlign;
        }

        public int columnWidth { get; set; }
        public predefinedAlignment columnAlign { get; set; }
        public predefinedVerticalAlignment columnVerticalAlign { get; set; }
    }

    /// <summary>The table's columns.</summary>
    public class pdfTableHeader
    {
        private readonly List<pdfTableColumn> mColumns = new List<pdfTableColumn>();

        internal pdfTableHeader(pdfTableStyle pStyle)
        {
            rowStyle = pStyle;
        }

        public pdfTableStyle rowStyle { get; set; }

        public int columnsCount => mColumns.Count;

        public pdfTableColumn this[int pIndex] => mColumns[pIndex];

        public void addColumn(int pColumnWidth, predefinedAlignment pColumnAlign, predefinedVerticalAlignment pColumnVerticalAlign)
        {
            mColumns.Add(new pdfTableColumn(pColumnWidth, pColumnAlign, pColumnVerticalAlign));
        }
    }

    /// <summary>A cell: lines of text, each in its own font, size and colour.</summary>
    public class pdfTableCell
    {
        internal readonly List<(string Text, pdfAbstractFont Font, int Size, pdfColor Color)> texts = new List<(string, pdfAbstractFont, int, pdfColor)>();

        public void addText(string pText, pdfAbstractFont pFont, int pFontSize)
        {
            addText(pText, pFont, pFontSize, null);
        }

        public void addText(string pText, pdfAbstractFont pFont, int pFontSize, pdfColor pColor)
        {
            texts.Add((pText ?? "", pFont, pFontSize, pColor));
        }

        /// <summary>The lines this cell takes in a column of the given width, with the font, size and colour of each.</summary>
        internal List<(string Text, pdfAbstractFont Font, int Size, pdfColor Color)> layout(double pWidth, pdfTableStyle pStyle)
        {
            var lines = new List<(string, pdfAbstractFont, int, pdfColor)>();
            foreach (var t in texts)
            {
                var font = t.Font ?? pStyle?.fontReference;
                int size = t.Size > 0 ? t.Size : (pStyle?.fontSize ?? 8);
                var color = t.Color ?? pStyle?.fontColor ?? new pdfColor(0, 0, 0);
                if (font == null)
                {
                    continue;
                }
                foreach (var line in pdfText.Wrap(t.Text, font, size, pWidth))
                {
                    lines.Add((line, font, size, color));
                }
            }
            return lines;
        }
    }

    /// <summary>A row of cells, one a column.</summary>
    public class pdfTableRow
    {
        private readonly pdfTable mTable;
        private readonly List<pdfTableCell> mCells = new List<pdfTableCell>();
        private int mRowHeight;

        internal pdfTableRow(pdfTable pTable)
        {
            mTable = pTable;
        }

        /// <summary>The cell of a column.</summary>
        public pdfTableCell this[int pIndex]
        {
            get
            {
                if (pIndex < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(pIndex));
                }
                while (mCells.Count <= pIndex)
                {
                    mCells.Add(new pdfTableCell());
                }
                return mCells[pIndex];
            }
        }

        internal int cellsCount => mCells.Count;

        /// <summary>The row's height: the height set, or more where wrapped text needs it.</summary>
        public int rowHeight
        {
            get { return Math.Max(mRowHeight, contentHeight(mTable)); }
            set { mRowHeight = value; }
        }

        internal int contentHeight(pdfTable pTable)
        {
            double height = 0;
            var header = pTable.tableHeader;
            for (int c = 0; c < mCells.Count && c < header.columnsCount; c++)
            {
                double cellHeight = 0;
                foreach (var line in mCells[c].layout(header[c].columnWidth - 2 * pTable.cellpadding, pTable.rowStyle))
                {
                    cellHeight += line.Size * 1.2;
                }
                height = Math.Max(height, cellHeight);
            }
            return height <= 0 ? 0 : (int)Math.Ceiling(height + 2 * pTable.cellpadding);
        }
    }

    /// <summary>A table: columns, rows, and where it stands on the page (its top-left corner).</summary>
    public class pdfTable
    {
        private readonly List<pdfTableRow> mRows = new List<pdfTableRow>();

        public pdfTable(pdfDocument pDocument, int pBorderSize, pdfColor pBorderColor, int pCellpadding, pdfTableStyle pHeaderStyle, pdfTableStyle pRowStyle)
        {
            document = pDocument;
            borderSize = pBorderSize;
            borderColor = pBorderColor ?? new pdfColor(0, 0, 0);
            cellpadding = pCellpadding;
            tableHeader = new pdfTableHeader(pHeaderStyle);
            rowStyle = pRowStyle;
        }

        public pdfDocument document { get; }
        public int borderSize { get; set; }
        public pdfColor borderColor { get; set; }
        public int cellpadding { get; set; }
        public pdfTableHeader tableHeader { get; }
        public pdfTableStyle rowStyle { get; set; }
        public int coordX { get; set; }
        public int coordY { get; set; }

        public int rowsCount => mRows.Count;

        public pdfTableRow this[int pIndex] => mRows[pIndex];

        public pdfTableRow createRow()
        {
            return new pdfTableRow(this);
        }

        public void addRow(pdfTableRow pRow)
        {
            if (pRow != null)
            {
                mRows.Add(pRow);
            }
        }

        /// <summary>Draws the rows top-down from (coordX, coordY).</summary>
        internal void render(pdfPage pPage)
        {
            double top = coordY;
            foreach (var row in mRows)
            {
                int height = row.rowHeight;
                double x = coordX;
                for (int c = 0; c < tableHeader.columnsCount; c++)
                {
                    var column = tableHeader[c];
                    if (rowStyle != null && !rowStyle.bgColor.isWhite)
                    {
                        pPage.fillRectangle(x, top - height, column.columnWidth, height, rowStyle.bgColor);
                    }
                    if (c < row.cellsCount)
                    {
                        drawCell(pPage, row[c], column, x, top, height);
                    }
                    if (borderSize > 0)
                    {
                        pPage.strokeLine(x, top, x + column.columnWidth, top, borderColor, borderSize);
                        pPage.strokeLine(x, top - height, x + column.columnWidth, top - height, borderColor, borderSize);
                        pPage.strokeLine(x, top, x, top - height, borderColor, borderSize);
                        pPage.strokeLine(x + column.columnWidth, top, x + column.columnWidth, top - height, borderColor, borderSize);
                    }
                    x += column.columnWidth;
                }
                top -= height;
            }
        }

        private void drawCell(pdfPage pPage, pdfTableCell pCell, pdfTableColumn pColumn, double pX, double pTop, int pHeight)
        {
            double inner = pColumn.columnWidth - 2 * cellpadding;
            var lines = pCell.layout(inner, rowStyle);
            if (lines.Count == 0)
            {
                return;
            }
            double block = 0;
            foreach (var line in lines)
            {
                block += line.Size * 1.2;
            }
            double y = pTop - cellpadding;
            if (pColumn.columnVerticalAlign == predefinedVerticalAlignment.Middle)
            {
                y = pTop - Math.Max(0, (pHeight - block) / 2);
            }
            foreach (var line in lines)
            {
                double baseline = y - line.Size;
                double x = pX + cellpadding;
                if (pColumn.columnAlign == predefinedAlignment.right)
                {
                    x = pX + pColumn.columnWidth - cellpadding - line.Font.getWordWidth(line.Text, line.Size);
                }
                pPage.writeText(line.Text, x, baseline, line.Font, line.Size, line.Color);
                y -= line.Size * 1.2;
            }
        }
    }
}
