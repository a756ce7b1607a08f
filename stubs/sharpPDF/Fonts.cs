// Stands in for sharpPDF, which isn't served by any package registry: fonts for the PDF writer
// (the standard Type 1 fonts, which a reader supplies, and TrueType files embedded whole).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace sharpPDF.Fonts
{
    /// <summary>A font a page can write text in.</summary>
    public abstract class pdfAbstractFont
    {
        protected readonly int[] mWidths = new int[256];

        internal pdfAbstractFont(string pFontReference, string pBaseFont)
        {
            fontReference = pFontReference;
            baseFont = pBaseFont;
        }

        /// <summary>The name the font goes by in the document (e.g. "Regular_ttf" or "Helvetica").</summary>
        public string fontReference { get; }

        /// <summary>The PostScript name of the font.</summary>
        public string baseFont { get; protected set; }

        /// <summary>The resource name in the page's font dictionary (F1, F2, ...).</summary>
        internal string resourceName { get; set; }

        internal int objectNumber { get; set; }

        /// <summary>The width of a text in points at the given size.</summary>
        public double getWordWidth(string pText, int pFontSize)
        {
            if (string.IsNullOrEmpty(pText))
            {
                return 0;
            }
            long units = 0;
            foreach (byte b in pdfText.Encode(pText))
            {
                units += mWidths[b];
            }
            return units * pFontSize / 1000.0;
        }

        /// <summary>Writes the font's objects; returns the number of the font dictionary.</summary>
        internal abstract void write(pdfObjectWriter pWriter);
    }

    /// <summary>One of the standard fonts every PDF reader carries.</summary>
    internal sealed class pdfStandardFont : pdfAbstractFont
    {
        // Widths (1/1000 em) of the printable ASCII characters 32..126, from the fonts' metrics.
        private static readonly int[] HelveticaWidths = { 278, 278, 355, 556, 556, 889, 667, 222, 333, 333, 389, 584, 278, 333, 278, 278, 556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556, 1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778, 667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556, 222, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556, 556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584 };
        private static readonly int[] HelveticaBoldWidths = { 278, 333, 474, 556, 556, 889, 722, 278, 333, 333, 389, 584, 278, 333, 278, 278, 556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 333, 333, 584, 584, 584, 611, 975, 722, 722, 722, 722, 667, 611, 778, 722, 278, 556, 722, 611, 833, 722, 778, 667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 333, 278, 333, 584, 556, 278, 556, 611, 556, 611, 556, 333, 611, 611, 278, 278, 556, 278, 889, 611, 611, 611, 611, 389, 556, 333, 611, 556, 778, 556, 556, 500, 389, 280, 389, 584 };
        private static readonly int[] TimesWidths = { 250, 333, 408, 500, 500, 833, 778, 333, 333, 333, 500, 564, 250, 333, 250, 278, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 278, 278, 564, 564, 564, 444, 921, 722, 667, 667, 722, 611, 556, 722, 722, 333, 389, 722, 611, 889, 722, 722, 556, 722, 667, 556, 611, 722, 722, 944, 722, 722, 611, 333, 278, 333, 469, 500, 333, 444, 500, 444, 500, 444, 333, 500, 500, 278, 278, 500, 278, 778, 500, 500, 500, 500, 333, 389, 278, 500, 500, 722, 500, 500, 444, 480, 200, 480, 541 };
        private static readonly int[] TimesBoldWidths = { 250, 333, 555, 500, 500, 1000, 833, 333, 333, 333, 500, 570, 250, 333, 250, 278, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 570, 570, 570, 500, 930, 722, 667, 722, 722, 667, 611, 778, 778, 389, 500, 778, 667, 944, 722, 778, 611, 778, 722, 556, 667, 722, 722, 1000, 722, 722, 667, 333, 278, 333, 581, 500, 333, 500, 556, 444, 556, 444, 333, 500, 556, 278, 333, 556, 278, 833, 556, 500, 556, 556, 444, 389, 333, 556, 500, 722, 500, 500, 444, 394, 220, 394, 520 };

        private pdfStandardFont(string pBaseFont, int[] pAsciiWidths, int pOtherWidth)
            : base(pBaseFont, pBaseFont)
        {
            for (int i = 0; i < 256; i++)
            {
                mWidths[i] = pAsciiWidths == null ? pOtherWidth : (i >= 32 && i <= 126 ? pAsciiWidths[i - 32] : pOtherWidth);
            }
        }

        internal static pdfStandardFont Create(Enumerators.predefinedFont pFont)
        {
            switch (pFont)
            {
                case Enumerators.predefinedFont.times_regular:
                    return new pdfStandardFont("Times-Roman", TimesWidths, 500);
                case Enumerators.predefinedFont.times_bold:
                    return new pdfStandardFont("Times-Bold", TimesBoldWidths, 500);
                case Enumerators.predefinedFont.courier:
                    return new pdfStandardFont("Courier", null, 600);
                case Enumerators.predefinedFont.Arial_Bold:
                    return new pdfStandardFont("Helvetica-Bold", HelveticaBoldWidths, 556);
                case Enumerators.predefinedFont.Arial_Italic:
                    return new pdfStandardFont("Helvetica-Oblique", HelveticaWidths, 556);
                default:
                    return new pdfStandardFont("Helvetica", HelveticaWidths, 556);
            }
        }

        internal override void write(pdfObjectWriter pWriter)
        {
            objectNumber = pWriter.WriteObject("<< /Type /Font /Subtype /Type1 /BaseFont /" + baseFont + " /Encoding /WinAnsiEncoding >>");
        }
    }

    /// <summary>A TrueType font file, embedded whole, with WinAnsi encoding.</summary>
    internal sealed class pdfTrueTypeFont : pdfAbstractFont
    {
        private readonly byte[] mFile;
        private int mUnitsPerEm = 1000;
        private int mXMin, mYMin, mXMax, mYMax, mAscent, mDescent, mItalicAngle;
        private bool mFixedPitch;

        internal pdfTrueTypeFont(string pPath, string pFontReference)
            : base(pFontReference, null)
        {
            mFile = File.ReadAllBytes(pPath);
            parse(Path.GetFileNameWithoutExtension(pPath));
        }

        private int u16(int pOffset) => (mFile[pOffset] << 8) | mFile[pOffset + 1];
        private int s16(int pOffset) => (short)u16(pOffset);
        private long u32(int pOffset) => ((long)mFile[pOffset] << 24) | ((long)mFile[pOffset + 1] << 16) | ((long)mFile[pOffset + 2] << 8) | mFile[pOffset + 3];
        private int scale(int pUnits) => (int)Math.Round(pUnits * 1000.0 / mUnitsPerEm);

        private void parse(string pFallbackName)
        {
            var tables = new Dictionary<string, int>();
            int numTables = u16(4);
            for (int i = 0; i < numTables; i++)
            {
                int rec = 12 + i * 16;
                string tag = Encoding.ASCII.GetString(mFile, rec, 4);
                tables[tag] = (int)u32(rec + 8);
            }
            if (!tables.ContainsKey("head") || !tables.ContainsKey("hhea") || !tables.ContainsKey("hmtx") || !tables.ContainsKey("cmap"))
            {
                throw new InvalidDataException("Not a TrueType font file: " + pFallbackName);
            }

            int head = tables["head"];
            mUnitsPerEm = u16(head + 18);
            mXMin = s16(head + 36); mYMin = s16(head + 38); mXMax = s16(head + 40); mYMax = s16(head + 42);

            int hhea = tables["hhea"];
            mAscent = s16(hhea + 4);
            mDescent = s16(hhea + 6);
            int numberOfHMetrics = u16(hhea + 34);

            if (tables.TryGetValue("post", out int post))
            {
                mItalicAngle = s16(post + 4);
                mFixedPitch = u32(post + 12) != 0;
            }

            baseFont = readPostScriptName(tables) ?? pFallbackName.Replace(" ", "");

            // Glyph advance widths
            int hmtx = tables["hmtx"];
            Func<int, int> advance = glyph => u16(hmtx + 4 * Math.Min(glyph, numberOfHMetrics - 1));

            // Unicode -> glyph through the (3,1) format 4 subtable
            int cmap = tables["cmap"];
            int sub = -1;
            int n = u16(cmap + 2);
            for (int i = 0; i < n; i++)
            {
                int rec = cmap + 4 + i * 8;
                int platform = u16(rec), encoding = u16(rec + 2);
                int offset = (int)u32(rec + 4);
                if (platform == 3 && (encoding == 1 || encoding == 0) && u16(cmap + offset) == 4)
                {
                    sub = cmap + offset;
                    break;
                }
            }
            int missing = scale(advance(0));
            for (int code = 0; code < 256; code++)
            {
                char c = pdfText.Decode((byte)code);
                int glyph = sub >= 0 ? lookup(sub, c) : 0;
                mWidths[code] = glyph == 0 ? missing : scale(advance(glyph));
            }
        }

        private int lookup(int pSub, char pChar)
        {
            int segX2 = u16(pSub + 6);
            int ends = pSub + 14, starts = ends + segX2 + 2, deltas = starts + segX2, rangeOffsets = deltas + segX2;
            for (int s = 0; s < segX2 / 2; s++)
            {
                int end = u16(ends + 2 * s);
                if (pChar > end) continue;
                int start = u16(starts + 2 * s);
                if (pChar < start) return 0;
                int delta = s16(deltas + 2 * s);
                int ro = u16(rangeOffsets + 2 * s);
                if (ro == 0) return (pChar + delta) & 0xFFFF;
                int at = rangeOffsets + 2 * s + ro + 2 * (pChar - start);
                int g = u16(at);
                return g == 0 ? 0 : (g + delta) & 0xFFFF;
            }
            return 0;
        }

        private string readPostScriptName(Dictionary<string, int> pTables)
        {
            if (!pTables.TryGetValue("name", out int name)) return null;
            int count = u16(name + 2), strings = name + u16(name + 4);
            for (int i = 0; i < count; i++)
            {
                int rec = name + 6 + i * 12;
                int platform = u16(rec), nameID = u16(rec + 6), length = u16(rec + 8), offset = u16(rec + 10);
                if (nameID != 6) continue;
                var sb = new StringBuilder();
                if (platform == 3 || platform == 0)
                {
                    for (int k = 0; k + 1 < length; k += 2) sb.Append((char)u16(strings + offset + k));
                }
                else
                {
                    for (int k = 0; k < length; k++) sb.Append((char)mFile[strings + offset + k]);
                }
                var ps = new StringBuilder();
                foreach (char ch in sb.ToString())
                {
                    if (ch > 32 && ch < 127 && "()<>[]{}/%#".IndexOf(ch) < 0) ps.Append(ch);
                }
                if (ps.Length > 0) return ps.ToString();
            }
            return null;
        }

        internal override void write(pdfObjectWriter pWriter)
        {
            int fileObj = pWriter.WriteStream("/Length1 " + mFile.Length, mFile, true);
            int flags = 32 | (mFixedPitch ? 1 : 0) | (mItalicAngle != 0 ? 64 : 0);
            int descriptor = pWriter.WriteObject("<< /Type /FontDescriptor /FontName /" + baseFont + " /Flags " + flags +
                " /FontBBox [" + scale(mXMin) + " " + scale(mYMin) + " " + scale(mXMax) + " " + scale(mYMax) + "]" +
                " /ItalicAngle " + mItalicAngle + " /Ascent " + scale(mAscent) + " /Descent " + scale(mDescent) +
                " /CapHeight " + scale(mAscent) + " /StemV 80 /FontFile2 " + fileObj + " 0 R >>");
            var widths = new StringBuilder();
            for (int i = 32; i < 256; i++)
            {
                widths.Append(mWidths[i]).Append(i < 255 ? " " : "");
            }
            objectNumber = pWriter.WriteObject("<< /Type /Font /Subtype /TrueType /BaseFont /" + baseFont +
                " /FirstChar 32 /LastChar 255 /Widths [" + widths + "] /Encoding /WinAnsiEncoding /FontDescriptor " + descriptor + " 0 R >>");
        }
    }
}
