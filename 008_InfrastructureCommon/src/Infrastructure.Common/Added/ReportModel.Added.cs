using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public partial class ReportModel
    {
        /// <summary>
        /// Title under which a printed report is queued
        /// </summary>
        public string ReportTitle { get; set; }

        /// <summary>
        /// Left and right heading blocks of a fixed-layout report (e.g. the cashup slip)
        /// </summary>
        public ReportHeader ReportHeadingA { get; set; }

        public ReportHeader ReportHeadingB { get; set; }

        /// <summary>
        /// The two content blocks of a fixed-layout report, filled cell by cell
        /// </summary>
        public Section DynamicContentA { get; set; }

        public Section DynamicContentB { get; set; }

        public partial class Cell
        {
            /// <summary>
            /// Text lines of a cell in a fixed-layout report
            /// </summary>
            public List<string> Lines { get; set; } = new List<string>();
        }
    }

    /// <summary>
    /// A heading block of a report: its lines and the number of columns it spans
    /// </summary>
    public class ReportHeader
    {
        public int Span { get; set; }

        public List<string> Lines { get; set; } = new List<string>();
    }
}
