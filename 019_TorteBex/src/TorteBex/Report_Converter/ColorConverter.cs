using System.Drawing;

namespace TorteBex.ReportConverter
{
    // System.Drawing's ColorConverter is not in the netstandard2.0 build of System.Drawing.Common: the same conversion from
    // a colour string ("#RRGGBB", "#AARRGGBB" or a colour name) that ToExcelReport asks of it.
    public class ColorConverter
    {
        public object ConvertFromString(string pText)
        {
            return ColorTranslator.FromHtml(pText.Trim());
        }
    }
}
