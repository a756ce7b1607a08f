// Stands in for sharpPDF, which isn't served by any package registry: a document of pages written as a real PDF 1.4 file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using sharpPDF.Enumerators;
using sharpPDF.Fonts;
using sharpPDF.Tables;

namespace sharpPDF
{
    /// <summary>An RGB colour (0..255 a channel).</summary>
    public class pdfColor
    {
        public pdfColor(int pRed, int pGreen, int pBlue)
        {
            red = Math.Max(0, Math.Min(255, pRed));
            green = Math.Max(0, Math.Min(255, pGreen));
            blue = Math.Max(0, Math.Min(255, pBlue));
        }

        public int red { get; }
        public int green { get; }
        public int blue { get; }

        internal bool isWhite => red == 255 && green == 255 && blue == 255;

        internal string toOperands()
        {
            return pdfText.Num(red / 255.0) + " " + pdfText.Num(green / 255.0) + " " + pdfText.Num(blue / 255.0);
        }
    }

    /// <summary>The PDF document: its pages, fonts and images; createPDF writes it to a file.</summary>
    public class pdfDocument
    {
        private readonly string mTitle;
        private readonly string mAuthor;
        private readonly List<pdfPage> mPages = new List<pdfPage>();
        private readonly Dictionary<string, pdfAbstractFont> mFonts = new Dictionary<string, pdfAbstractFont>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, pdfImageReference> mImages = new Dictionary<string, pdfImageReference>(StringComparer.OrdinalIgnoreCase);

        public pdfDocument(string pTitle, string pAuthor)
        {
            mTitle = pTitle ?? "";
            mAuthor = pAuthor ?? "";
        }

        /// <summary>Adds a page of the given height and width in points.</summary>
        public pdfPage addPage(int pHeight, int pWidth)
        {
            var page = new pdfPage(this, pHeight, pWidth);
            mPages.Add(page);
            return page;
        }

        /// <summary>Embeds a TrueType font file under a name that getFontReference(name) returns.</summary>
        public void addTrueTypeFont(string pFontPath, string pFontReference)
        {
            var font = new pdfTrueTypeFont(pFontPath, pFontReference);
            font.resourceName = "F" + (mFonts.Count + 1);
            mFonts[pFontReference] = font;
        }

        /// <summary>A font added with addTrueTypeFont.</summary>
        public pdfAbstractFont getFontReference(string pFontReference)
        {
            if (mFonts.TryGetValue(pFontReference, out var font))
            {
                return font;
            }
            throw new ArgumentException("Font '" + pFontReference + "' was not added to the document", nameof(pFontReference));
        }

        /// <summary>One of the standard fonts.</summary>
        public pdfAbstractFont getFontReference(predefinedFont pFont)
        {
            var font = pdfStandardFont.Create(pFont);
            if (mFonts.TryGetValue(font.baseFont, out var known))
            {
                return known;
            }
            font.resourceName = "F" + (mFonts.Count + 1);
            mFonts[font.baseFont] = font;
            return font;
        }

        /// <summary>Loads an image file (JPEG or BMP) under a name that getImageReference(name) returns.</summary>
        public void addImageReference(string pImagePath, string pImageName)
        {
            var image = pdfImageReference.FromFile(pImagePath);
            image.resourceName = "Im" + (mImages.Count + 1);
            mImages[pImageName] = image;
        }

        public pdfImageReference getImageReference(string pImageName)
        {
            if (mImages.TryGetValue(pImageName, out var image))
            {
                return image;
            }
            throw new ArgumentException("Image '" + pImageName + "' was not added to the document", nameof(pImageName));
        }

        /// <summary>Writes the document as a PDF file.</summary>
        public void createPDF(string pOutputFile)
        {
            using (var file = new FileStream(pOutputFile, FileMode.Create, FileAccess.Write))
            {
                createPDF(file);
            }
        }

        /// <summary>Writes the document as PDF to a stream.</summary>
        public void createPDF(Stream pOutput)
        {
            var writer = new pdfObjectWriter();
            // 1: catalog, 2: pages tree; written last, numbers reserved now
            int catalog = writer.Reserve();
            int pagesTree = writer.Reserve();

            foreach (var font in mFonts.Values)
            {
                font.write(writer);
            }
            foreach (var image in mImages.Values)
            {
                image.write(writer);
            }

            var fontResources = new StringBuilder();
            foreach (var font in mFonts.Values)
            {
                fontResources.Append("/").Append(font.resourceName).Append(" ").Append(font.objectNumber).Append(" 0 R ");
            }
            var imageResources = new StringBuilder();
            foreach (var image in mImages.Values)
            {
                imageResources.Append("/").Append(image.resourceName).Append(" ").Append(image.objectNumber).Append(" 0 R ");
            }
            string resources = "<< /ProcSet [/PDF /Text /ImageC /ImageB] /Font << " + fontResources + ">> /XObject << " + imageResources + ">> >>";

            var kids = new StringBuilder();
            if (mPages.Count == 0)
            {
                addPage(842, 595);
            }
            foreach (var page in mPages)
            {
                int content = writer.WriteStream("", Encoding.ASCII.GetBytes(page.content.ToString()), true);
                int pageObj = writer.WriteObject("<< /Type /Page /Parent " + pagesTree + " 0 R /MediaBox [0 0 " + page.width + " " + page.height + "] /Resources " + resources + " /Contents " + content + " 0 R >>");
                kids.Append(pageObj).Append(" 0 R ");
            }
            writer.WriteObject(pagesTree, "<< /Type /Pages /Kids [" + kids + "] /Count " + mPages.Count + " >>");
            writer.WriteObject(catalog, "<< /Type /Catalog /Pages " + pagesTree + " 0 R >>");
            int info = writer.WriteObject("<< /Title " + pdfText.Literal(mTitle) + " /Author " + pdfText.Literal(mAuthor) +
                " /Producer (sharpPDF stand-in) /CreationDate (D:" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ") >>");
            writer.Finish(pOutput, catalog, info);
        }
    }

    /// <summary>One page; coordinates in points from the bottom-left corner.</summary>
    public class pdfPage
    {
        private readonly pdfDocument mDocument;
        internal readonly StringBuilder content = new StringBuilder();

        internal pdfPage(pdfDocument pDocument, int pHeight, int pWidth)
        {
            mDocument = pDocument;
            height = pHeight;
            width = pWidth;
        }

        public int height { get; }
        public int width { get; }

        /// <summary>Writes one line of text with its baseline at (x, y).</summary>
        public void addText(string pText, int pX, int pY, pdfAbstractFont pFont, int pFontSize)
        {
            addText(pText, pX, pY, pFont, pFontSize, new pdfColor(0, 0, 0));
        }

        /// <summary>Writes one line of text with its baseline at (x, y).</summary>
        public void addText(string pText, int pX, int pY, pdfAbstractFont pFont, int pFontSize, pdfColor pColor)
        {
            writeText(pText, pX, pY, pFont, pFontSize, pColor);
        }

        internal void writeText(string pText, double pX, double pY, pdfAbstractFont pFont, int pFontSize, pdfColor pColor)
        {
            if (string.IsNullOrEmpty(pText) || pFont == null)
            {
                return;
            }
            content.Append("BT /").Append(pFont.resourceName).Append(' ').Append(pFontSize).Append(" Tf ")
                .Append((pColor ?? new pdfColor(0, 0, 0)).toOperands()).Append(" rg ")
                .Append(pdfText.Num(pX)).Append(' ').Append(pdfText.Num(pY)).Append(" Td ")
                .Append(pdfText.Literal(pText)).Append(" Tj ET\n");
        }

        /// <summary>Writes a text wrapped to a width; y is the top of the paragraph, each line lineHeight below the last.</summary>
        public void addParagraph(string pText, int pX, int pY, pdfAbstractFont pFont, int pFontSize, int pLineHeight, int pWidth)
        {
            double baseline = pY - pFontSize;
            foreach (var line in pdfText.Wrap(pText, pFont, pFontSize, pWidth))
            {
                writeText(line, pX, baseline, pFont, pFontSize, null);
                baseline -= pLineHeight;
            }
        }

        /// <summary>Draws an image with its bottom-left corner at (x, y), scaled to height x width.</summary>
        public void addImage(pdfImageReference pImage, int pX, int pY, int pHeight, int pWidth)
        {
            if (pImage == null)
            {
                return;
            }
            if (pHeight <= 0) pHeight = pImage.height;
            if (pWidth <= 0) pWidth = pImage.width;
            content.Append("q ").Append(pWidth).Append(" 0 0 ").Append(pHeight).Append(' ').Append(pX).Append(' ').Append(pY)
                .Append(" cm /").Append(pImage.resourceName).Append(" Do Q\n");
        }

        /// <summary>Draws a black line one point wide.</summary>
        public void drawLine(int pX1, int pY1, int pX2, int pY2)
        {
            strokeLine(pX1, pY1, pX2, pY2, new pdfColor(0, 0, 0), 1);
        }

        internal void strokeLine(double pX1, double pY1, double pX2, double pY2, pdfColor pColor, double pWidth)
        {
            content.Append("q ").Append(pColor.toOperands()).Append(" RG ").Append(pdfText.Num(pWidth)).Append(" w ")
                .Append(pdfText.Num(pX1)).Append(' ').Append(pdfText.Num(pY1)).Append(" m ")
                .Append(pdfText.Num(pX2)).Append(' ').Append(pdfText.Num(pY2)).Append(" l S Q\n");
        }

        internal void fillRectangle(double pX, double pY, double pWidth, double pHeight, pdfColor pColor)
        {
            content.Append("q ").Append(pColor.toOperands()).Append(" rg ")
                .Append(pdfText.Num(pX)).Append(' ').Append(pdfText.Num(pY)).Append(' ')
                .Append(pdfText.Num(pWidth)).Append(' ').Append(pdfText.Num(pHeight)).Append(" re f Q\n");
        }

        /// <summary>Draws a table with its top-left corner at (table.coordX, table.coordY).</summary>
        public void addTable(pdfTable pTable)
        {
            pTable?.render(this);
        }
    }

    /// <summary>An image loaded into the document (JPEG passed through, BMP decoded to RGB).</summary>
    public class pdfImageReference
    {
        private byte[] mData;
        private string mFilter;
        private string mColorSpace;

        public int width { get; private set; }
        public int height { get; private set; }

        internal string resourceName { get; set; }
        internal int objectNumber { get; private set; }

        internal static pdfImageReference FromFile(string pPath)
        {
            byte[] bytes = File.ReadAllBytes(pPath);
            if (bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8)
            {
                return fromJpeg(bytes);
            }
            if (bytes.Length > 54 && bytes[0] == (byte)'B' && bytes[1] == (byte)'M')
            {
                return fromBmp(bytes);
            }
            throw new NotSupportedException("Image format of '" + pPath + "' is not JPEG or BMP");
        }

        private static pdfImageReference fromJpeg(byte[] pBytes)
        {
            int i = 2;
            while (i + 9 < pBytes.Length)
            {
                if (pBytes[i] != 0xFF) { i++; continue; }
                byte marker = pBytes[i + 1];
                int length = (pBytes[i + 2] << 8) | pBytes[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    int components = pBytes[i + 9];
                    return new pdfImageReference
                    {
                        mData = pBytes,
                        mFilter = "/DCTDecode",
                        height = (pBytes[i + 5] << 8) | pBytes[i + 6],
                        width = (pBytes[i + 7] << 8) | pBytes[i + 8],
                        mColorSpace = components == 1 ? "/DeviceGray" : components == 4 ? "/DeviceCMYK" : "/DeviceRGB"
                    };
                }
                i += 2 + length;
            }
            throw new InvalidDataException("JPEG without a frame header");
        }

        private static pdfImageReference fromBmp(byte[] b)
        {
            Func<int, int> i32 = o => b[o] | (b[o + 1] << 8) | (b[o + 2] << 16) | (b[o + 3] << 24);
            Func<int, int> u16 = o => b[o] | (b[o + 1] << 8);
            int dataOffset = i32(10);
            int headerSize = i32(14);
            int w = i32(18);
            int h = i32(22);
            int bpp = u16(28);
            int compression = i32(30);
            bool bottomUp = h > 0;
            h = Math.Abs(h);
            if (compression != 0 && compression != 3)
            {
                throw new NotSupportedException("Compressed BMP images are not supported");
            }
            int paletteCount = bpp <= 8 ? (i32(46) == 0 ? 1 << bpp : i32(46)) : 0;
            int palette = 14 + headerSize;
            int stride = ((w * bpp + 31) / 32) * 4;
            var rgb = new byte[w * h * 3];
            for (int y = 0; y < h; y++)
            {
                int row = dataOffset + (bottomUp ? h - 1 - y : y) * stride;
                for (int x = 0; x < w; x++)
                {
                    int r, g, bl;
                    if (bpp == 24 || bpp == 32)
                    {
                        int p = row + x * (bpp / 8);
                        bl = b[p]; g = b[p + 1]; r = b[p + 2];
                    }
                    else if (bpp == 16)
                    {
                        int v = u16(row + x * 2);
                        r = ((v >> 10) & 31) * 255 / 31; g = ((v >> 5) & 31) * 255 / 31; bl = (v & 31) * 255 / 31;
                    }
                    else if (bpp == 8 || bpp == 4 || bpp == 1)
                    {
                        int bit = x * bpp;
                        int index = (b[row + bit / 8] >> (8 - bpp - bit % 8)) & ((1 << bpp) - 1);
                        int p = palette + 4 * Math.Min(index, paletteCount - 1);
                        bl = b[p]; g = b[p + 1]; r = b[p + 2];
                    }
                    else
                    {
                        throw new NotSupportedException("BMP with " + bpp + " bits a pixel is not supported");
                    }
                    int o = (y * w + x) * 3;
                    rgb[o] = (byte)r; rgb[o + 1] = (byte)g; rgb[o + 2] = (byte)bl;
                }
            }
            return new pdfImageReference { mData = rgb, mFilter = null, width = w, height = h, mColorSpace = "/DeviceRGB" };
        }

        internal void write(pdfObjectWriter pWriter)
        {
            string dict = "/Type /XObject /Subtype /Image /Width " + width + " /Height " + height + " /ColorSpace " + mColorSpace + " /BitsPerComponent 8";
            if (mFilter != null)
            {
                objectNumber = pWriter.WriteStream(dict + " /Filter " + mFilter, mData, false);
            }
            else
            {
                objectNumber = pWriter.WriteStream(dict, mData, true);
            }
        }
    }

    /// <summary>Text helpers: WinAnsi encoding, PDF string literals, numbers, word wrapping.</summary>
    internal static class pdfText
    {
        private const string High = "\u20AC\u0081\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u008D\u017D\u008F\u0090\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u009D\u017E\u0178";

        internal static byte[] Encode(string pText)
        {
            var bytes = new byte[pText.Length];
            for (int i = 0; i < pText.Length; i++)
            {
                char c = pText[i];
                if (c < 0x80 || (c >= 0xA0 && c <= 0xFF))
                {
                    bytes[i] = (byte)c;
                }
                else
                {
                    int k = High.IndexOf(c);
                    bytes[i] = k >= 0 ? (byte)(0x80 + k) : (byte)'?';
                }
            }
            return bytes;
        }

        internal static char Decode(byte pCode)
        {
            return pCode >= 0x80 && pCode < 0xA0 ? High[pCode - 0x80] : (char)pCode;
        }

        internal static string Literal(string pText)
        {
            var sb = new StringBuilder("(");
            foreach (byte b in Encode(pText ?? ""))
            {
                if (b == '(' || b == ')' || b == '\\') sb.Append('\\').Append((char)b);
                else if (b < 32 || b > 126) sb.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
                else sb.Append((char)b);
            }
            return sb.Append(')').ToString();
        }

        internal static string Num(double pValue)
        {
            return Math.Round(pValue, 3).ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>Splits a text into lines that fit a width (explicit line breaks kept, long words cut).</summary>
        internal static List<string> Wrap(string pText, pdfAbstractFont pFont, int pFontSize, double pWidth)
        {
            var lines = new List<string>();
            if (string.IsNullOrEmpty(pText))
            {
                return lines;
            }
            foreach (var paragraph in pText.Replace("\r", "").Split('\n'))
            {
                if (pWidth <= 0 || pFont.getWordWidth(paragraph, pFontSize) <= pWidth)
                {
                    lines.Add(paragraph);
                    continue;
                }
                var line = new StringBuilder();
                foreach (var word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (pFont.getWordWidth(candidate, pFontSize) <= pWidth)
                    {
                        line.Clear().Append(candidate);
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        lines.Add(line.ToString());
                        line.Clear();
                    }
                    string rest = word;
                    while (rest.Length > 1 && pFont.getWordWidth(rest, pFontSize) > pWidth)
                    {
                        int n = rest.Length - 1;
                        while (n > 1 && pFont.getWordWidth(rest.Substring(0, n), pFontSize) > pWidth) n--;
                        lines.Add(rest.Substring(0, n));
                        rest = rest.Substring(n);
                    }
                    line.Append(rest);
                }
                if (line.Length > 0)
                {
                    lines.Add(line.ToString());
                }
            }
            return lines;
        }
    }

    /// <summary>Writes numbered objects and the cross-reference table.</summary>
    internal sealed class pdfObjectWriter
    {
        private readonly MemoryStream mBody = new MemoryStream();
        private readonly Dictionary<int, long> mOffsets = new Dictionary<int, long>();
        private int mNext = 1;

        internal pdfObjectWriter()
        {
            raw("%PDF-1.4\n");
            mBody.Write(new byte[] { (byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' }, 0, 6);
        }

        private void raw(string pText)
        {
            var bytes = Encoding.ASCII.GetBytes(pText);
            mBody.Write(bytes, 0, bytes.Length);
        }

        internal int Reserve() => mNext++;

        internal int WriteObject(string pBody) => WriteObject(mNext++, pBody);

        internal int WriteObject(int pNumber, string pBody)
        {
            mOffsets[pNumber] = mBody.Position;
            raw(pNumber + " 0 obj\n" + pBody + "\nendobj\n");
            return pNumber;
        }

        internal int WriteStream(string pDictionaryEntries, byte[] pData, bool pCompress)
        {
            int number = mNext++;
            byte[] data = pCompress ? zlib(pData) : pData;
            mOffsets[number] = mBody.Position;
            raw(number + " 0 obj\n<< " + pDictionaryEntries + (pCompress ? " /Filter /FlateDecode" : "") + " /Length " + data.Length + " >>\nstream\n");
            mBody.Write(data, 0, data.Length);
            raw("\nendstream\nendobj\n");
            return number;
        }

        private static byte[] zlib(byte[] pData)
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
                {
                    deflate.Write(pData, 0, pData.Length);
                }
                uint a = 1, b = 0;
                foreach (byte d in pData)
                {
                    a = (a + d) % 65521;
                    b = (b + a) % 65521;
                }
                uint adler = (b << 16) | a;
                output.WriteByte((byte)(adler >> 24));
                output.WriteByte((byte)(adler >> 16));
                output.WriteByte((byte)(adler >> 8));
                output.WriteByte((byte)adler);
                return output.ToArray();
            }
        }

        internal void Finish(Stream pOutput, int pCatalog, int pInfo)
        {
            long xref = mBody.Position;
            int size = mNext;
            var sb = new StringBuilder();
            sb.Append("xref\n0 ").Append(size).Append("\n0000000000 65535 f \n");
            for (int i = 1; i < size; i++)
            {
                sb.Append(mOffsets.TryGetValue(i, out long offset) ? offset.ToString("D10") + " 00000 n \n" : "0000000000 65535 f \n");
            }
            sb.Append("trailer\n<< /Size ").Append(size).Append(" /Root ").Append(pCatalog).Append(" 0 R /Info ").Append(pInfo).Append(" 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            raw(sb.ToString());
            mBody.Position = 0;
            mBody.CopyTo(pOutput);
        }
    }
}
