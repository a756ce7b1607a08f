// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel), a host program that can't run here.
// The values are Excel's own.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlPageOrientation
    {
        xlPortrait = 1,
        xlLandscape = 2
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
        xlHAlignLeft = -4131,
        xlHAlignRight = -4152
    }

    public enum XlChartType
    {
        xl3DPie = -4102,
        xlLineStacked100 = 65
    }

    public enum XlDataLabelsType
    {
        xlDataLabelsShowNone = -4142,
        xlDataLabelsShowValue = 2,
        xlDataLabelsShowPercent = 3,
        xlDataLabelsShowLabel = 4
    }
}
