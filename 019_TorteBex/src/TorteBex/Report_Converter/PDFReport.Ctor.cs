using Infrastructure.Common.Models;

namespace TorteBex.ReportConverter
{
    public partial class PdfReport
    {
        public PdfReport(ReportModel pReport)
        {
            mReport = pReport;
        }
    }
}
