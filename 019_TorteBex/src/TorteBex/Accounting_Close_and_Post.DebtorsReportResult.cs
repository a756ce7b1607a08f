using Infrastructure.Common.Models;

namespace TorteBex.Accounting_Close_and_Post
{
    // what DebtorsReports.GetReport gives back: the report and the total of the outstanding debtors it lists
    public class DebtorsReportResult
    {
        public ReportModel Report { get; set; }
        public decimal Total { get; set; }
    }
}
