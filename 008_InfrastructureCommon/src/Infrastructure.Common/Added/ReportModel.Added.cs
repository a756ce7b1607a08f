using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// Turns a fixed-layout report (the heading blocks ReportHeadingA/B and the content blocks DynamicContentA/B,
        /// filled line by line) into the plain report model that printers and viewers take: a section of heading
        /// rows (caption, value) and one section for each content block, a cell's text being its lines.
        /// </summary>
        public static ReportModel ProcessHeadTagsToPrinterDataModel(ReportModel pReportModel)
        {
            if (pReportModel == null)
                return null;

            var result = new ReportModel
            {
                ReportTitle = pReportModel.ReportTitle,
                Header = string.IsNullOrEmpty(pReportModel.ReportTitle) ? pReportModel.Header : pReportModel.ReportTitle,
                DateGenerated = pReportModel.DateGenerated,
                SubHeaders = pReportModel.SubHeaders,
                Description = pReportModel.Description,
                StartDate = pReportModel.StartDate,
                EndDate = pReportModel.EndDate,
                Sections = new List<Section>()
            };

            var captions = pReportModel.ReportHeadingA?.Lines ?? new List<string>();
            var values = pReportModel.ReportHeadingB?.Lines ?? new List<string>();
            var heading = new Section { Rows = new List<Row>() };
            for (int i = 0; i < System.Math.Max(captions.Count, values.Count); i++)
            {
                string caption = i < captions.Count ? captions[i] : string.Empty;
                string value = i < values.Count ? values[i] : string.Empty;
                if (string.IsNullOrWhiteSpace(caption) && string.IsNullOrWhiteSpace(value))
                    continue;

                heading.Rows.Add(new Row
                {
                    Cells = new List<Cell>
                    {
                        new Cell { Text = caption, Style = new CellStyle { Bold = true, MergeCols = pReportModel.ReportHeadingA?.Span ?? 0 } },
                        new Cell { Text = value, Style = new CellStyle { MergeCols = pReportModel.ReportHeadingB?.Span ?? 0 } }
                    }
                });
            }
            result.Sections.Add(heading);

            foreach (var content in new[] { pReportModel.DynamicContentA, pReportModel.DynamicContentB })
            {
                var section = new Section { Columns = content?.Columns, Rows = new List<Row>() };
                foreach (var row in content?.Rows ?? new List<Row>())
                {
                    if (row?.Cells == null)
                        continue;

                    var cells = row.Cells.Select(c => new Cell
                    {
                        Tag = c?.Tag ?? 0,
                        EntityEnum = c?.EntityEnum ?? EntityTypeEnum.Unspecified,
                        Style = c?.Style,
                        Text = cellText(c)
                    }).ToList();

                    if (cells.All(c => string.IsNullOrWhiteSpace(c.Text)))
                        continue;

                    section.Rows.Add(new Row { Tag = row.Tag, EntityEnum = row.EntityEnum, Style = row.Style, Cells = cells });
                }
                result.Sections.Add(section);
            }

            return result;
        }

        /// <summary>
        /// A cell's lines as one text, without the empty lines it was left with at its end
        /// </summary>
        private static string cellText(Cell pCell)
        {
            if (pCell == null)
                return string.Empty;

            if (pCell.Lines == null || pCell.Lines.Count == 0)
                return pCell.Text ?? string.Empty;

            var lines = pCell.Lines.Select(l => l ?? string.Empty).ToList();
            while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[lines.Count - 1]))
                lines.RemoveAt(lines.Count - 1);

            return string.Join("\n", lines);
        }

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
