/*
 * Log entry recording that an automated report, identified by AutomatedReportID, was sent under a
 * given name at DateSent.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class AutomatedReportsSentModel
    {
        public int AutomatedReportsSentID { get; set; }
        public int AutomatedReportID { get; set; }
        public string ReportName { get; set; }
        public DateTime DateSent { get; set; }
    }
}
