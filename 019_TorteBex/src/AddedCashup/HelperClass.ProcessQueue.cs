namespace TorteBex
{
    using System.Collections.Concurrent;
    using System.Text;

    using Infrastructure.Common.Structs;

    /// <summary>
    /// A report posted to be printed (on the printer named), and archived and e-mailed when asked
    /// </summary>
    public class ReportProcessJob
    {
        public string Unit { get; set; }
        public string JobType { get; set; }
        public string Title { get; set; }
        public string Report { get; set; }
        public bool Archive { get; set; }
        public bool Email { get; set; }
        public string Printer { get; set; }
        public string Format { get; set; }
        public System.DateTime DateQueued { get; set; }
    }

    public partial class HelperClass
    {
        /// <summary>
        /// The reports posted for processing (printing, archiving, e-mailing), oldest first
        /// </summary>
        public static ConcurrentQueue<ReportProcessJob> mPosting = new ConcurrentQueue<ReportProcessJob>();

        /// <summary>
        /// Posts a report to a process queue and returns its job
        /// </summary>
        public static ReportProcessJob AddJobToProcessQueue(ConcurrentQueue<ReportProcessJob> pQueue, string pUnit, string pJobType, string pTitle, string pReport,
                                                            bool pArchive, bool pEmail, string pPrinter, string pFormat)
        {
            ReportProcessJob job = new ReportProcessJob
            {
                Unit = pUnit,
                JobType = pJobType,
                Title = pTitle,
                Report = pReport,
                Archive = pArchive,
                Email = pEmail,
                Printer = pPrinter,
                Format = pFormat,
                DateQueued = Infrastructure.Common.Utilities.Methods.GetCurrentDate()
            };
            pQueue.Enqueue(job);
            return job;
        }

        /// <summary>
        /// The text a report prints: its title and currency, its lines, then its grand total and, when there is
        /// one, its total in the foreign currency
        /// </summary>
        public static string GetPrinterReport(string[] pLines, DisplayFinalTotal pTotals, string pTitle, string pCurrency, decimal pForeignCurrTotal)
        {
            StringBuilder report = new StringBuilder();
            report.AppendLine(pTitle);
            report.AppendLine("Currency: " + pCurrency);
            foreach (string line in pLines)
            {
                report.AppendLine(line);
            }
            report.AppendLine(string.Format("{0,8}", pTotals.GrandTotal) + " = Total");
            if (pForeignCurrTotal != 0)
            {
                report.AppendLine(string.Format("{0,8}", pForeignCurrTotal) + " = Foreign Currency Total");
            }
            return report.ToString();
        }
    }
}
