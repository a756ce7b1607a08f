using PrintingService.SlipPrinters;
using System;
using System.Drawing;
using System.Text;

namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    /// <summary>
    /// Base of the slips drawn with System.Drawing on a slip printer (e.g. DocketSlip): the fonts, the alignments,
    /// and the line, total and image helpers that lay text out down the slip, moving the y position as they go.
    /// Positions are in the printer's display units (1/100 inch); the printable slip is mSlipWidth wide.
    /// </summary>
    public abstract class FormattedSlip
    {
        protected const int mSlipWidth = 270;

        protected FormattedPrinting mPrintingService = new FormattedPrinting();

        protected Font mDetailsFont = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Point);
        protected Font mFont = new Font("Arial", 10, FontStyle.Regular, GraphicsUnit.Point);

        protected StringFormat mFormatNear = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near };
        protected StringFormat mFormatFar = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Near };
        protected StringFormat mFormatCenter = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near };

        /// <summary>
        /// The height a text takes in a font when wrapped to the slip width.
        /// </summary>
        protected float MeasureHeight(string pText, Font pFont, Graphics g)
        {
            if (string.IsNullOrEmpty(pText))
            {
                pText = " ";
            }
            return g.MeasureString(pText, pFont, mSlipWidth).Height;
        }

        /// <summary>
        /// The height of one line in the current font.
        /// </summary>
        protected int GetNewLineSpace(Graphics g)
        {
            return (int)Math.Ceiling(MeasureHeight("O", mFont, g));
        }

        /// <summary>
        /// Prints a text across the slip width in the current font, aligned by pFormat; blank lines may go before and after it.
        /// An empty text prints nothing.
        /// </summary>
        protected void PrintLine(string pText, StringFormat pFormat, Graphics g, ref float y, int pNewLinesAfter = 0, int pNewLinesBefore = 0)
        {
            if (string.IsNullOrEmpty(pText))
            {
                return;
            }
            int lineSpace = GetNewLineSpace(g);
            y += pNewLinesBefore * lineSpace;

            float height = MeasureHeight(pText, mFont, g);
            var rectangle = new RectangleF(0, y, mSlipWidth, height);
            g.DrawString(pText, mFont, Brushes.Black, rectangle, pFormat);
            y += height;

            y += pNewLinesAfter * lineSpace;
        }

        /// <summary>
        /// Prints a total line: the caption on the left, the value on the right, in the current font; blank lines may go before it.
        /// </summary>
        protected void PrintTotal(string pCaption, string pValue, Graphics g, ref float y, int pNewLinesBefore = 0)
        {
            int lineSpace = GetNewLineSpace(g);
            y += pNewLinesBefore * lineSpace;

            float captionHeight = MeasureHeight(pCaption, mFont, g);
            float valueHeight = MeasureHeight(pValue, mFont, g);
            float height = Math.Max(captionHeight, valueHeight);

            g.DrawString(pCaption ?? string.Empty, mFont, Brushes.Black, new RectangleF(0, y, mSlipWidth, height), mFormatNear);
            g.DrawString(pValue ?? string.Empty, mFont, Brushes.Black, new RectangleF(0, y, mSlipWidth, height), mFormatFar);
            y += height;
        }

        /// <summary>
        /// Draws an image centred across the slip (scaled down to the slip width if wider) and moves y below it.
        /// </summary>
        protected void DrawPosImage(Graphics g, Image pImage, ref float y)
        {
            if (pImage == null)
            {
                return;
            }
            float width = pImage.Width;
            float height = pImage.Height;
            if (width > mSlipWidth)
            {
                height = height * mSlipWidth / width;
                width = mSlipWidth;
            }
            float x = (mSlipWidth - width) / 2;
            g.DrawImage(pImage, x, y, width, height);
            y += height;
        }

        /// <summary>
        /// A text fit for one printed line: line breaks and tabs become spaces, other control characters go, runs of spaces shrink to one.
        /// </summary>
        protected static string CleanString(string pText)
        {
            if (string.IsNullOrEmpty(pText))
            {
                return string.Empty;
            }
            var sb = new StringBuilder(pText.Length);
            bool lastSpace = false;
            foreach (char c in pText)
            {
                char ch = c == '\r' || c == '\n' || c == '\t' ? ' ' : c;
                if (char.IsControl(ch))
                {
                    continue;
                }
                if (ch == ' ')
                {
                    if (lastSpace)
                    {
                        continue;
                    }
                    lastSpace = true;
                }
                else
                {
                    lastSpace = false;
                }
                sb.Append(ch);
            }
            return sb.ToString().Trim().Trim(',').Trim();
        }
    }
}
