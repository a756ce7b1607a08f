namespace TorteBex
{
    // named column widths for ClosedXML.setColWidth (characters)
    public static class ColumnWidth
    {
        public const int w10 = 10;
        public const int w14 = 14;
        public const int w15 = 15;
        public const int w17 = 17;
        public const int w20 = 20;
        public const int w25 = 25;
    }

    // named font sizes for ClosedXML.setColFontSize / setRowFontSize (points)
    public static class ColumnFontSize
    {
        public const int s08 = 8;
    }
}
