using Infrastructure.Common.Enums;
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace PrintingService.SlipPrinters
{
    /// <summary>
    /// Sends slips and dockets to the printers installed on this station (the Windows spooler).
    /// Each Print returns an empty string when the job was handed to the printer, else the reason it was not.
    /// </summary>
    public class FormattedPrinting
    {
        private const float mSlipFontSize = 8f;

        /// <summary>
        /// Prints a document built by a formatted slip (e.g. DocketSlip.GetPrintDocument) on the printer it names.
        /// </summary>
        public string Print(PrintDocument pDocument)
        {
            if (pDocument == null)
            {
                return "Nothing to print";
            }
            try
            {
                if (!pDocument.PrinterSettings.IsValid)
                {
                    return "Printer not found: " + pDocument.PrinterSettings.PrinterName;
                }
                pDocument.Print();
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? ex.InnerException.Message : ex.Message;
            }
        }

        /// <summary>
        /// Prints the text of a slip (lines already laid out to the slip width) in a fixed-pitch font on the named printer.
        /// </summary>
        public string Print(SlipTypes pSlipType, string pPrinterName, string pSlipText)
        {
            if (string.IsNullOrEmpty(pPrinterName))
            {
                return "No printer set for " + pSlipType.ToString() + " slip";
            }
            if (string.IsNullOrEmpty(pSlipText))
            {
                return "Nothing to print";
            }

            string[] lines = pSlipText.Replace("\r", "").Split('\n');
            int nextLine = 0;
            try
            {
                using (var document = new PrintDocument())
                using (var font = new Font(FontFamily.GenericMonospace, mSlipFontSize, FontStyle.Regular, GraphicsUnit.Point))
                {
                    document.PrinterSettings.PrinterName = pPrinterName;
                    document.DocumentName = pSlipType.ToString();
                    if (!document.PrinterSettings.IsValid)
                    {
                        return "Printer not found: " + pPrinterName;
                    }
                    document.PrintPage += (sender, args) =>
                    {
                        float y = 0;
                        float lineHeight = font.GetHeight(args.Graphics);
                        float bottom = args.PageBounds.Height > 0 ? args.PageBounds.Height : float.MaxValue;
                        while (nextLine < lines.Length)
                        {
                            if (y + lineHeight > bottom && y > 0)
                            {
                                args.HasMorePages = true;
                                return;
                            }
                            args.Graphics.DrawString(lines[nextLine], font, Brushes.Black, 0, y);
                            y += lineHeight;
                            nextLine++;
                        }
                        args.HasMorePages = false;
                    };
                    document.Print();
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? ex.InnerException.Message : ex.Message;
            }
        }
    }
}
