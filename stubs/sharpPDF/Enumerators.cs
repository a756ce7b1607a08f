// Stands in for sharpPDF, which isn't served by any package registry: the enumerations its callers (007 BelraBex, 009) name.
namespace sharpPDF.Enumerators
{
    /// <summary>The standard PDF fonts the callers ask for (no embedding needed).</summary>
    public enum predefinedFont
    {
        times_regular,
        times_bold,
        courier,
        Arial,
        Arial_Bold,
        Arial_Italic
    }

    /// <summary>Horizontal alignment of a table column (both spellings the callers use).</summary>
    public enum predefinedAlignment
    {
        left,
        right,
        Left = left,
        Right = right
    }

    /// <summary>Vertical alignment of a table column (both spellings the callers use).</summary>
    public enum predefinedVerticalAlignment
    {
        top,
        Middle
    }
}
