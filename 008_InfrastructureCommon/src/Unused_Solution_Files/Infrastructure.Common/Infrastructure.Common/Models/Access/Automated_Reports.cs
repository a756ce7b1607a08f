/*
 * Flat record of one scheduled report: which report to run, how often, on which weekdays and at
 * what time, a date window given as start and end day counts with before flags, the recipient
 * email, a product filter, options, and the created and sent dates.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class AutomatedReportsModel
    {
        /// <summary>
        /// No property has an initializer. IDs and counts start at 0, strings including
        /// ReportOptionsJson start null, and both DateTime values start at DateTime.MinValue.
        /// </summary>
        public int AutomatedReportID { get; set; }
        public int AutomatedReportType { get; set; }
        public int ReportID { get; set; }
        public string ReportName { get; set; }
        public int Frequency { get; set; }
        public string Weekdays { get; set; }
        public string Time { get; set; }
        public int StartDays { get; set; }
        public int EndDays { get; set; }
        public bool StartBefore { get; set; }
        public bool EndBefore { get; set; }
        public string Email { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        /// <summary>
        /// The six boolean options sit beside ReportOptionsJson. Nothing in this class keeps the
        /// two in step.
        /// </summary>
        public bool ReportOption1 { get; set; }
        public bool ReportOption2 { get; set; }
        public bool ReportOption3 { get; set; }
        public bool ReportOption4 { get; set; }
        public bool ReportOption5 { get; set; }
        public bool ReportOption6 { get; set; }
        public string ReportOptionsJson { get; set; }
        public int Interval { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateSent { get; set; }
        public bool Saved { get; set; }
    }
}
