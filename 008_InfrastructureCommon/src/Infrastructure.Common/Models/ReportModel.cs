/*
 * Describes a report as data: a header, subheaders, description lines and dates, with content held
 * either as a flat list of Sections or as named Pages of sections. Each section has columns and
 * rows, rows carry cells and nested sub-rows, and each level has its own style class. The full
 * constructor fills the headings and formats the dates as dd/MM/yyyy strings, while AddSection and
 * AddPage append content and create their list on first use. Row.FontBold and Row.Height are
 * marked JsonIgnore and only forward into the row's Style, so only Style is serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Threading;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;

namespace Infrastructure.Common.Models
{
    public partial class ReportModel
    {
        /// <summary>
        /// Several names share one value: Enum.Parse of "UNKNOWN", "Null" or "Generic" yields None
        /// (-1), and "ConferenceReservation" yields Reservation (0). Going the other way, which of
        /// the shared names ToString returns for -1 or 0 is not fixed. Only the four primary
        /// members carry a Display name.
        /// </summary>
        public enum EntityTypeEnum
        {
            [Display(Name = "Not applicable")]
            None = -1,

            [Display(Name = "Reservation")]
            Reservation = 0,

            [Display(Name = "Statement")]
            Account = 1,

            [Display(Name = "Contact")]
            Contact = 2,
            Unspecified = None,
            // the names the reports (019) give them: no entity; a conference booking is a reservation
            none = None,
            Unknown = None,
            UNKNOWN = None,
            UNDEFINED = None,
            Null = None,
            Generic = None,
            ConferenceReservation = Reservation,
        }

        public string DateGenerated { get; set; }

        public string Header { get; set; }

        public List<string> SubHeaders { get; set; }

        public List<string> Description { get; set; }

        public List<Section> Sections { get; set; }

        public List<Page> Pages { get; set; }

        public bool Oversize { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

        public bool HideDefaultPage { get; set; }

        public string[] FlagType { get; set; }

        public string CacheKey { get; set; }

        /// <summary>
        /// Leaves every list null. AddSection and AddPage create their own list when first called,
        /// but SubHeaders and Description stay null.
        /// </summary>
        public ReportModel()
        {
        }

        public ReportModel(string pHeader, List<string> pSubHeaders, List<string> pDescription, DateTime pStartDate,
            DateTime pEndDate, bool pExcludeGeneratedForText = false)
        {
            // Switches the whole calling thread to the invariant culture, not just this object. It
            // makes the "/" and ":" in the format strings below come out literally, and it stays
            // in force for later code on that thread.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Header = pHeader;

            SubHeaders = new List<string>();
            Description = new List<string>();

            // When kept, the generated-for line is always the first subheader, ahead of the
            // caller's.
            if (pExcludeGeneratedForText == false)
                SubHeaders.Add(getGeneratedForText(pStartDate, pEndDate));

            // Null subheader or description lists are skipped. The entries are copied into new
            // lists, so later changes to the caller's lists do not reach the report.
            if (pSubHeaders != null)
                foreach (var s in pSubHeaders)
                    SubHeaders.Add(s);

            if (pDescription != null)
                foreach (var s in pDescription)
                    Description.Add(s);

            DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");
            // Sections starts empty here, while Pages stays null until AddPage is called.
            Sections = new List<Section>();

            StartDate = pStartDate.ToString("dd/MM/yyyy");
            EndDate = pEndDate.ToString("dd/MM/yyyy");
        }

        private string getGeneratedForText(DateTime pStartDate, DateTime pEndDate)
        {
            // Compares calendar dates only, so a range that starts and ends on the same day at
            // different times gives the single-date form.
            return pStartDate.Date == pEndDate.Date
                ? $"Generated for {pStartDate:dd/MM/yyyy}"
                : $"Generated for {pStartDate:dd/MM/yyyy} to {pEndDate:dd/MM/yyyy}";
        }

        public void AddSection(Section pSection)
        {
            // initialize list if null
            if (Sections == null)
                Sections = new List<Section>();

            // add section
            Sections.Add(pSection);
        }

        public void AddPage(string pName, Section pSection)
        {
            AddPage(pName, new List<Section>
            {
                pSection
            });
        }

        /// <summary>
        /// A null or empty name becomes "Page". The sections list is stored as passed, not copied,
        /// and repeated page names are not checked.
        /// </summary>
        public void AddPage(string pName, List<Section> pSections)
        {
            // initialize list if null
            if (Pages == null)
                Pages = new List<Page>();

            // add page
            var page = new Page
            {
                Name = string.IsNullOrEmpty(pName) ? "Page" : pName,
                Sections = pSections
            };

            Pages.Add(page);
        }

        public class Page
        {
            public string Name { get; set; }

            public List<Section> Sections { get; set; }
        }

        public class Section
        {
            public List<Column> Columns { get; set; }

            public List<Row> Rows { get; set; }
        }

        public class Column
        {
            public string Text { get; set; }

            public ColStyle Style { get; set; }
        }

        public class Row
        {
            public int Tag { get; set; }

            public EntityTypeEnum EntityEnum { get; set; }

            public RowStyle Style { get; set; }

            public List<Cell> Cells { get; set; }

            public List<Row> SubRows { get; set; }

            /// <summary>
            /// The row's bold font and height as the reports (019) set them: held in the row's style
            /// </summary>
            [JsonIgnore]
            public bool FontBold
            {
                // Reading returns false without creating a style; writing first creates a RowStyle
                // if Style is null.
                get { return Style != null && Style.Bold; }
                set { if (Style == null) Style = new RowStyle(); Style.Bold = value; }
            }

            [JsonIgnore]
            public int Height
            {
                // Reads 0 when Style is null; as with FontBold, a write creates the style.
                get { return Style != null ? Style.Height : 0; }
                set { if (Style == null) Style = new RowStyle(); Style.Height = value; }
            }
        }

        public partial class Cell
        {
            public int Tag { get; set; }

            public EntityTypeEnum EntityEnum { get; set; }

            public CellStyle Style { get; set; }

            public string Text { get; set; }
        }

        public class ColStyle
        {
            public bool Bold { get; set; }

            public string Alignment { get; set; }

            public int FontSize { get; set; }

            public bool Underline { get; set; }

            public string FontColor { get; set; }

            public string BackColor { get; set; }

            public int Width { get; set; }

            public List<int> MergedWidths { get; set; }

            public int Height { get; set; }

            public int MergeCols { get; set; }

            public bool Sticky { get; set; }
        }

        public class RowStyle
        {
            public bool Bold { get; set; }

            public int FontSize { get; set; }

            public bool Underline { get; set; }

            public string FontColor { get; set; }

            public string BackColor { get; set; }

            public int Height { get; set; }

            public bool Sticky { get; set; }
        }

        public class CellStyle
        {
            public bool Bold { get; set; }

            public string Alignment { get; set; }

            public int FontSize { get; set; }

            public bool WrapText { get; set; }

            public bool Underline { get; set; }

            public string FontColor { get; set; }

            public string BackColor { get; set; }

            public int MergeCols { get; set; }

            public string NumberFormat { get; set; }

            public string BorderBottom { get; set; }
        }
    }
}
