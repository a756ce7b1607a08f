/*
 * Builds a Reservation Contact report: one section with a row per active reservation whose stay
 * overlaps the chosen dates, listing dates, guest contact details and six venue-defined text
 * fields. The public method defines and adds the columns, then runs one query and reads each
 * result row into cells. The Col constants tie together three orderings that must stay aligned:
 * the query's SELECT list, the column list from buildColumns and the texts array that readRows
 * fills. Cell texts are formatted once per distinct format and text pair and cached on the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using ExcelNumberFormat;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
// using TorteBex.Shared;
using BelraBex;

namespace TorteBex.Reservations
{
    public class ReservationContact
    {
        private readonly ReportBuilder mBuilder = new ReportBuilder();
        /// <summary>
        /// Used only for the folio number, written in General format with invariant culture.
        /// </summary>
        private readonly NumberFormat mGeneralFormatter = new NumberFormat("General");
        private readonly ClosedXML mCellText = ClosedXML.CreateCellTextFormatter();
        /// <summary>
        /// Cache of formatted texts keyed by number format and text; it is shared by headers and
        /// data cells and grows for the life of the instance.
        /// </summary>
        private readonly Dictionary<string, string> mCellTexts = new Dictionary<string, string>();
        private const string Header = "Reservation Contact";
        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        /// <summary>
        /// The empty string, so these columns carry no explicit number format.
        /// </summary>
        private const string GeneralFormat = "";
        private const string TextFormat = "@";
        private const string DateFormat = "dd/MM/yyyy";
        private const string OutOfServiceLastName = "Out of Service";
        private const char CacheKeySeparator = '\u001F';
        /// <summary>
        /// Widths below are in characters and converted to pixels in addColumns, e.g. 15 becomes
        /// 135.
        /// </summary>
        private const int PixelsPerCharacter = 9;

        // Generates this report as requested by the user.

        public async Task<ReportModel> ReservationContactReport(DateTime pStartDate, DateTime pEndDate)
        {
            var description = new List<string>
            {
                Header,
                "A list of no show reservations arriving between the user specified dates, along with the reservation details.",
                "Items are arranged in ascending numerical order according to the folio number of each no show."
            };

            List<ReportColumn> columns = buildColumns();
            ReportModel.Section section = mBuilder.NewSection();

            addColumns(section, columns);
            await addReservationRows(section, columns, pStartDate, pEndDate);

            var report = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate)
            {
                DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"),
                HideDefaultPage = false
            };

            report.AddSection(section);
            return report;
        }

        // Defines what columns this report has.

        private List<ReportColumn> buildColumns()
        {
            // Order must match Col and the query; the last six headers are the active venue's
            // custom labels, and their values are, in order, the contact text 1 and 2 names, the
            // market category name, user field 1, the reservation text 3 name and user field 3.
            return new List<ReportColumn>
            {
                newColumn("Folio", 10, GeneralFormat),
                newColumn("Arrival Date", 15, DateFormat),
                newColumn("Departure Date", 15, DateFormat),
                newColumn("Guest Name", 15, GeneralFormat),
                newColumn("Guest Surname", 15, GeneralFormat),
                newColumn("Mobile Number", 15, TextFormat),
                newColumn("Email Address", 15, GeneralFormat),
                newColumn("City/Town", 15, GeneralFormat),
                newColumn(SdlCache.ActiveVenue.ContactText1, 15, GeneralFormat),
                newColumn(SdlCache.ActiveVenue.ContactText2, 15, GeneralFormat),
                newColumn(SdlCache.ActiveVenue.ReservationText1, 15, GeneralFormat),
                newColumn(SdlCache.ActiveVenue.ReservationText2, 15, GeneralFormat),
                newColumn(SdlCache.ActiveVenue.ReservationText3, 15, GeneralFormat),
                newColumn(SdlCache.ActiveVenue.ReservationText4, 15, GeneralFormat),
            };
        }

        // Creates and returns a new column definition.

        private ReportColumn newColumn(string pHeader, int pWidth, string pNumberFormat)
        {
            // Alignment is not stored because every header and cell in this report is
            // left-aligned.
            return new ReportColumn {Header = pHeader, Width = pWidth, NumberFormat = pNumberFormat};
        }

        // Adds a number of report columns to the specified section as defined by the specified controls.

        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
        {
            foreach (ReportColumn column in pColumns)
            {
                // Headers also pass through getCellText with their column's format, so an empty
                // venue label yields an empty header.
                ReportModel.Column newColumn = mBuilder.NewColumn(getCellText(column.Header, column.NumberFormat),
                            true, false, FontColor, BackColor, 0, 0, column.Width * PixelsPerCharacter, 1,
                            ReportBuilder.XLDrawingHorizontalAlignment.left, new List<int>());

                newColumn.Style.Sticky = true;
                pSection.Columns.Add(newColumn);
            }
        }

        // Loads data for this report from the user selected dates and adds some rows to the specified report section.

        private async Task addReservationRows(ReportModel.Section pSection, List<ReportColumn> pColumns,
            DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(getReservationsSql());
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
                    DB.AddParameter("@OutOfService", DbType.String, OutOfServiceLastName, ParameterDirection.Input);

                    // readRows consumes the whole reader inside both using blocks, so reading
                    // finishes before the reader and database handler are disposed.
                    using (DbDataReader reader = await DB.ExecuteReader(true))
                    {
                        await readRows(DB, reader, pSection, pColumns);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure is logged against the active venue and rethrown wrapped in an
                // exception carrying this message.
                string description = "The Reservation Contact report could not load its reservations.";

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReportError, description, exception);
                throw new Exception(description, exception);
            }
        }

        // Reads the next available row from the specified reader and adds the containing data to this report section.

        private async Task readRows(IDatabase pDB, DbDataReader pReader, ReportModel.Section pSection,
            List<ReportColumn> pColumns)
        {
            // One array serves every row; each slot is overwritten per row before newRow reads it.
            var texts = new string[Col.Count];

            while (await pReader.ReadAsync())
            {
                // Reader ordinals are the Col values, which match both the SELECT list order and
                // the column positions.
                texts[Col.Folio] = mGeneralFormatter.Format(await pDB.SQLGetId(pReader, Col.Folio),
                    CultureInfo.InvariantCulture);
                // Dates become short-date strings in the current culture, then cell text with the
                // dd/MM/yyyy format.
                texts[Col.Arrival] = getCellText((await pDB.SQLGetDateTime(pReader, Col.Arrival)).ToShortDateString(),
                    DateFormat);
                texts[Col.Departure] = getCellText((await pDB.SQLGetDateTime(pReader, Col.Departure)).ToShortDateString(),
                    DateFormat);

                // Every column from the first name onward is read as a string and formatted with
                // its column's number format; null or empty values become empty text.
                for (int i = Col.FirstName; i < Col.Count; i++)
                {
                    texts[i] = getCellText(await pDB.SQLGetString(pReader, i), pColumns[i].NumberFormat);
                }

                pSection.Rows.Add(newRow(pColumns, texts));
            }
        }

        // Creates and returns a new report model row from the specified column definitions and texts.

        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts)
        {
            ReportModel.Row row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);

            // newRow reads pTexts up to the column count, so the texts array must be at least as
            // long as the column list; both hold 14 entries.
            for (int c = 0; c < pColumns.Count; c++)
            {
                row.Cells.Add(mBuilder.NewCell(pTexts[c], -1, ReportModel.EntityTypeEnum.None, false, false, FontColor,
                    BackColor, 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, pColumns[c].NumberFormat, "",
                    false));
            }

            return row;
        }

        // Returns the specified raw text formatted for use in this report, using
        // this report's internal cache and into that cache if specified text has
        // not been previously formatted.

        private string getCellText(string pText, string pNumberFormat)
        {
            // Null or empty text returns at once, so it is never formatted or cached.
            if (string.IsNullOrEmpty(pText))
            {
                return "";
            }

            var cacheKey = pNumberFormat + CacheKeySeparator + pText;
            string result;

            if (!mCellTexts.TryGetValue(cacheKey, out result))
            {
                result = mCellText.GetCellText(pText, pNumberFormat);
                mCellTexts.Add(cacheKey, result);
            }

            return result;
        }

        // Returns the SQL query used to load data for this report.

        private string getReservationsSql()
        {
            string contacts = SdlCache.GetSharedTableName("SdContacts");
            string text1 = SdlCache.GetSharedTableName("SdlContactText1s");
            string text2 = SdlCache.GetSharedTableName("SdlContactText2s");
            string cat = SdlCache.GetSharedTableName("SdlMarketCategories");

            // Overlap test: a stay is included when it departs after the start and arrives before
            // the end, so with a start of the 10th a stay departing on the 10th is left out. City
            // falls back to the home city when the postal city is null, and each lookup subquery
            // gives null when no matching name exists.
            return "SELECT R.ReservationID, R.DateArrival, R.DateDepart, C.FirstName, C.LastName, C.TelNumberCell, " +
                   "C.EmailAddress, ISNULL(C.AddressPostalCity, C.AddressHomeCity), " +
                       "(SELECT T.Name FROM " + text1 + " T WITH (NOLOCK) WHERE T.ContactText1ID = C.ContactText1ID), " +
                       "(SELECT T.Name FROM " + text2 + " T WITH (NOLOCK) WHERE T.ContactText2ID = C.ContactText2ID), " +
                       "(SELECT M.Name FROM " + cat + " M WITH (NOLOCK) WHERE M.MarketCategoryID = R.MarketCategoryID), " +
                       "R.UserField1, (SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID = R.ReservationText3ID), " +
                       "R.UserField3 " +
                "FROM SdReservations R WITH (NOLOCK) " +
                "INNER JOIN " + contacts + " C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                "WHERE R.DateDepart > @StartDate AND R.DateArrival < @EndDate AND R.IsActive = @True " +
                    "AND C.Lastname != @OutOfService " +
                "ORDER BY R.ReservationID";
        }

        // Defines properties that are used to define this report's columns.

        private sealed class ReportColumn
        {
            public string Header;
            /// <summary>
            /// Width in characters; addColumns converts it to pixels.
            /// </summary>
            public int Width;
            public string NumberFormat;
        }

        // Enumerates a cell's column position.

        private static class Col
        {
            /// <summary>
            /// Each value is a position shared by the query's SELECT list, the column list and the
            /// texts array.
            /// </summary>
            public const int Folio = 0;
            public const int Arrival = 1;
            public const int Departure = 2;
            public const int FirstName = 3;
            public const int LastName = 4;
            public const int Mobile = 5;
            public const int Email = 6;
            public const int City = 7;
            public const int ContactText1 = 8;
            public const int ContactText2 = 9;
            public const int ReservationText1 = 10;
            public const int ReservationText2 = 11;
            public const int ReservationText3 = 12;
            public const int ReservationText4 = 13;
            /// <summary>
            /// Number of columns; it sizes the texts array and ends the string-reading loop.
            /// </summary>
            public const int Count = 14;
        }
    }
}
