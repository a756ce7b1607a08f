using System.Collections.Generic;
using Infrastructure.Common.Helpers.Extensions;
using Infrastructure.Common.Models.Response;
using static Infrastructure.Common.Models.ReportModel;

namespace TorteBex
{
    public class ReportBuilder
    {
        public enum XLDrawingHorizontalAlignment
        {
            left = 0,
            center = 1,
            right = 2
        }

        public Section NewSection()
        {
            return new Section()
            {
                Columns = new List<Column>(),
                Rows = new List<Row>()
            };
        }

        public Row NewEmptyRow(int pColumns = 0)
        {
            Row row = NewRow();
            row.Cells = new List<Cell>();
            for (var xi = 0; xi < pColumns; xi++)
            {
                Cell cell = new Cell();
                cell.Text = "";
                row.Cells.Add(cell);
            }
            return row;
        }

        public Column NewColumn(string pText, bool pBold = true, bool pUnderline = false, string pFontColor = "", string pBackColor = "", int pFontSize = 0, int pHeight = 0, int pWidth = 0, int pMergeCols = 0, XLDrawingHorizontalAlignment pAlignment = XLDrawingHorizontalAlignment.left, List<int> pMergedWidths = null)
        {
            return new Column()
            {
                Text = pText,
                Style = new ColStyle()
                {
                    Bold = pBold,
                    Underline = pUnderline,
                    Alignment = pAlignment.ToString(),
                    FontColor = pFontColor ?? "",
                    BackColor = pBackColor ?? "",
                    FontSize = pFontSize,
                    Height = pHeight,
                    Width = pWidth,
                    MergedWidths = pMergedWidths,
                    MergeCols = pMergeCols
                }
            };
        }


        /// <summary>
        /// Create a new row regardless of what the Row's content is.
        /// </summary>
        public Row NewRow(int pTag = -1, EntityTypeEnum pEntityEnum = EntityTypeEnum.none, bool pBold = false, bool pUnderline = false, string pFontColor = "", string pBackColor = "", int pFontSize = 0, int pHeight = 30)
        {
            return new Row()
            {
                Tag = (pTag > 0 && pEntityEnum != EntityTypeEnum.none) ? pTag : -1,
                EntityEnum = (pTag > 0) ? pEntityEnum : EntityTypeEnum.none,
                Style = new RowStyle()
                {
                    Bold = pBold,
                    Underline = pUnderline,
                    FontColor = pFontColor ?? "",
                    BackColor = pBackColor ?? "",
                    FontSize = pFontSize,
                    Height = pHeight
                },
                Cells = new List<Cell>(),
                SubRows = new List<Row>()
            };
        }

        public Cell NewCell(string pText, int pTag = -1, EntityTypeEnum pEntityEnum = EntityTypeEnum.none, bool pBold = false, bool pUnderline = false, string pFontColor = "", string pBackColor = "", int pFontSize = 0, int pMergeCols = 0, XLDrawingHorizontalAlignment pAlignment = XLDrawingHorizontalAlignment.left, string pNumberFormat = "General", string pBorderBottom = "", bool pWrapText = false)
        {
            return new Cell()
            {
                Text = pText,
                Tag = pTag,
                EntityEnum = pEntityEnum,
                Style = new CellStyle()
                {
                    Bold = pBold,
                    Underline = pUnderline,
                    Alignment = pAlignment.ToString(),
                    FontColor = pFontColor ?? "",
                    BackColor = pBackColor ?? "",
                    FontSize = pFontSize,
                    MergeCols = pMergeCols,
                    NumberFormat = pNumberFormat,
                    BorderBottom = pBorderBottom ?? "",
                    WrapText = pWrapText
                }
            };
        }

    }
}
