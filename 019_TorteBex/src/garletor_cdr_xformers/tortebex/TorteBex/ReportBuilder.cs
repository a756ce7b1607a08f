/*
 * Builds the report model's sections, columns, rows and cells with their lists and style objects
 * already created, so callers never start from a null collection or style. NewEmptyRow builds on
 * NewRow, and the two value-based NewCell overloads turn a value into text with cellText before
 * handing off to the full NewCell. Null colour and border strings are stored as empty strings.
 * Alignment is stored as the enum member's name.
 */
using System.Collections.Generic;
using static Infrastructure.Common.Models.ReportModel;

namespace TorteBex
{
    public class ReportBuilder
    {
        /// <summary>
        /// Member names are lowercase because ToString() of the chosen member is what lands in the
        /// style's Alignment text, e.g. "center".
        /// </summary>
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

        /// <summary>
        /// Returns a row with NewRow's defaults (height 30, no tag) and pColumns blank cells; for
        /// example 3 gives three cells with Text "", while 0 or a negative count gives an empty
        /// cell list.
        /// </summary>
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

        /// <summary>
        /// The merged widths list is stored as given, so it stays null when omitted; the alignment
        /// becomes its name text, such as "left".
        /// </summary>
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
            // A tag is kept only when it is positive and paired with a real entity; pTag 5 with
            // none gives Tag -1, and pTag 0 with an entity gives Tag -1 and entity none.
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

        /// <summary>
        /// Unlike NewRow, tag and entity are stored without checks, and a null text or number
        /// format is kept as null rather than replaced.
        /// </summary>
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

        /// <summary>
        /// A cell of a value, aligned as given; a number format other than "General" formats the value's text as well.
        /// </summary>
        public Cell NewCell(object pValue, XLDrawingHorizontalAlignment alignment, string format = "General")
        {
            // The same format string both shapes the text and is stored as the cell's
            // NumberFormat; a null format gives plain ToString() text and a null NumberFormat.
            return NewCell(cellText(pValue, format), pAlignment: alignment, pNumberFormat: format);
        }

        /// <summary>
        /// A cell given field by field: the column number is the cell's tag and the cell type its entity; a row span, style ID/name
        /// and check mark have no place in the cell's style and are not kept.
        /// </summary>
        public Cell NewCell(object pCellValue, int pCellColumnNo, EntityTypeEnum pCellType, bool pCellFontBold, bool pCellFontUnderline, string pCellStyleID, string pCellStyleName, int pCellFontSize, int pCellRowSpan, XLDrawingHorizontalAlignment pCellHorizontalAlignment, string pCellFormat, bool pIsChecked)
        {
            // A null or empty format is stored as "General", while the text still comes from plain
            // ToString(); colours are passed as empty and merge as 0.
            return NewCell(cellText(pCellValue, pCellFormat), pCellColumnNo, pCellType, pCellFontBold, pCellFontUnderline, "", "", pCellFontSize, 0, pCellHorizontalAlignment, string.IsNullOrEmpty(pCellFormat) ? "General" : pCellFormat);
        }

        /// <summary>
        /// A null value yields ""; a formattable value with a format other than empty or "General"
        /// uses that format with the current culture, so 3.5 with "0.00" gives "3.50" or "3,50";
        /// anything else uses ToString().
        /// </summary>
        private static string cellText(object pValue, string pFormat)
        {
            if (pValue == null)
                return "";

            if (pValue is System.IFormattable formattable && !string.IsNullOrEmpty(pFormat) && pFormat != "General")
                return formattable.ToString(pFormat, null);

            return pValue.ToString();
        }

    }
}
