/*
 * Builds a workbook-style report listing, for each night in a date range, the reservations in
 * residence that night, grouped by room type. ActivityScheduleReport clamps the range, queries the
 * reservations for the chosen product types once, and runs their text through the cell formatter.
 * It then slices that list into one section per night and attaches the sections to a ReportModel.
 * The text array, column list and reservation rows are shared between the helpers and mutated in
 * place. Text preparation must therefore finish before pages are built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using ExcelNumberFormat;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Holds a ReportBuilder and a number formatter as instance fields, so each instance reuses
    /// them across calls.
    /// </summary>
    public class ActivitySchedule
    {
        #region Public methods

        /// <summary>
        /// Returns a ReportModel whose pages are named by date. An empty type list, or a start date
        /// later than the end date, gives no reservations, and addPages then adds one empty
        /// section.
        /// </summary>
        public async Task<ReportModel> ActivityScheduleReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            var description = new List<string>
            {
                "Activity Schedule",
                "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive.",
                "There will be a separate spread sheet for each day the report is generated for. Reservations will not display on their date of departure.",
                "Example: If a reservation arrives on 01-04-2020 and departs on the 04-06-2020, then the reservation will not show on the spreadsheet for 04-06-2020."
            };

            // The reports can only cope with 256 pages. The nights start at zero, since it's a difference between dates, but that's 256 different days, not one.
            if (pEndDate > pStartDate.AddDays(MaxDaysAfterStart).Date) { pEndDate = pStartDate.AddDays(MaxDaysAfterStart); }

            // Nights run from the start to the (possibly clamped) end date inclusive, so the clamp
            // yields at most 256 nights.
            var nights         = buildNights(pStartDate, pEndDate);
            var reservations   = new List<ReservationRow>();
            var anyTypes       = !GarletorCache.ListIsNullOrEmpty(pProductTypes);
            var anyNights      = nights.Count > 0;
            // The query covers the whole range in one round trip; buildPages later filters the
            // result per night.
            if (anyTypes && anyNights) { reservations = await loadReservations(nights[0], nights[nights.Count - 1], pProductTypes); }

            var columns        = buildColumns();
            var cellText       = ClosedXML.CreateCellTextFormatter();
            // Must run before buildPages, because it overwrites the row and header strings that
            // the sections copy.
            prepareTexts(reservations, columns, cellText);

            var pages          = buildPages(nights, reservations, columns);
            var generatedDate  = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");

            var report         = new ReportModel("Activity Schedule", new List<string>(), description, pStartDate, pEndDate, false);
            report.DateGenerated = generatedDate;
            addPages(report, pages);

            return report;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Steps one day at a time, keeping the start date's time of day. For example, 1st to 3rd
        /// gives three entries. It returns an empty list when start is after end.
        /// </summary>
        private List<DateTime> buildNights(DateTime pStartDate, DateTime pEndDate)
        {
            var nights = new List<DateTime>();
            for (var day = pStartDate; day <= pEndDate; day = day.AddDays(1)) { nights.Add(day); }
            return nights;
        }

        /// <summary>
        /// With no pages, an empty section goes on the default page. A single night also uses the
        /// default page. Only two or more nights hide it and add one named page per night.
        /// </summary>
        private void addPages(ReportModel pReport, List<KeyValuePair<string, ReportModel.Section>> pPages)
        {
            if (pPages.Count == 0)
            {
                pReport.HideDefaultPage = false;
                pReport.AddSection(mBuilder.NewSection());
            }
            else if (pPages.Count == 1)
            {
                pReport.HideDefaultPage = false;
                pReport.AddSection(pPages[0].Value);
            }
            else
            {
                pReport.HideDefaultPage = true;
                foreach (var page in pPages) { pReport.AddPage(page.Key, page.Value); }
            }
        }

        /// <summary>
        /// The order of these entries must match the indices in Col, since cells are filled by
        /// position. Widths are in characters and are converted to pixels in addHeaderColumns.
        /// Three headers come from the active venue, with null shown as blank.
        /// </summary>
        private List<ReportColumn> buildColumns()
        {
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var centre = ReportBuilder.XLDrawingHorizontalAlignment.center;

            return new List<ReportColumn>
            {
                newColumn("Tent #",                                                    19.71,  left,   ""),
                newColumn("Guest Name",                                                16,     left,   ""),
                newColumn("Agent",                                                     23,     left,   ""),
                newColumn("Date In",                                                   9,      left,   DateFormat),
                newColumn("Date Out",                                                  9,      left,   DateFormat),
                newColumn("Nights",                                                    5,      centre, ""),
                newColumn(GarletorCache.ActiveVenue.ReservationText2 ?? "",                20,     left,   ""),
                newColumn("Notes",                                                     25,     left,   ""),
                newColumn("Pickup",                                                    5,      left,   ""),
                newColumn(GarletorCache.ActiveVenue.ReservationText3 ?? "",                 15,      left,   ""),
                newColumn("Nationality",                                               16,     left,   ""),
                newColumn("Menu",                                                      5,      left,   ""),
                newColumn("Waiter",                                                    5,      left,   ""),
                newColumn("Lunch",                                                     5,      left,   ""),
                newColumn("Game Drive",                                                8,      left,   ""),
                newColumn("Boat Cruise",                                               8,      left,   ""),
                newColumn("Game Walk",                                                 8,      left,   ""),
                newColumn("PAX",                                                       8,      centre, ""),
                newColumn(GarletorCache.ActiveVenue.ReservationText4 ?? "",                8,      left,   "")
            };
        }

        /// <summary>
        /// Formats headers and display fields in place. RoomType is left unformatted because
        /// buildNightSection compares it for grouping, and the formatted copy goes to RoomTypeText
        /// instead. Guests and Nationalities are decoded by decodeList before formatting.
        /// </summary>
        private void prepareTexts(List<ReservationRow> pReservations, List<ReportColumn> pColumns, ClosedXML pCellText)
        {
            foreach (var column in pColumns) { column.Header = pCellText.GetCellText(column.Header, ""); }
            foreach (var row in pReservations)
            {
                row.RoomTypeText    = pCellText.GetCellText(row.RoomType, "");
                row.Room            = pCellText.GetCellText(row.Room, "");
                row.Guests          = pCellText.GetCellText(decodeList(row.Guests), "");
                row.Agent           = pCellText.GetCellText(row.Agent, "");
                row.ReservationText2  = pCellText.GetCellText(row.ReservationText2, "");
                row.Remarks         = pCellText.GetCellText(row.Remarks, "");
                row.ReservationText3  = pCellText.GetCellText(row.ReservationText3, "");
                row.Nationalities   = pCellText.GetCellText(decodeList(row.Nationalities), "");
                row.ReservationText4  = pCellText.GetCellText(row.ReservationText4, "");
            }
        }

        private ReportColumn newColumn(string pHeader, double pWidth, ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat)
        {
            return new ReportColumn
            {
                Header         = pHeader,
                Width          = pWidth,
                Alignment      = pAlignment,
                NumberFormat   = pNumberFormat
            };
        }

        /// <summary>
        /// Each night gets a page only if at least one reservation covers it. Nights with nobody in
        /// residence are skipped entirely, so page count can be lower than night count.
        /// </summary>
        private List<KeyValuePair<string, ReportModel.Section>> buildPages(List<DateTime> pNights, List<ReservationRow> pReservations, List<ReportColumn> pColumns)
        {
            var results = new List<KeyValuePair<string, ReportModel.Section>>();
            foreach (var night in pNights)
            {
                // Arrival counts but departure does not. A stay from the 1st to the 4th appears on
                // the 1st, 2nd and 3rd, not the 4th.
                var reservations = pReservations.FindAll(r => r.DateArrival <= night && r.DateDepart > night);
                if (reservations.Count != 0) { results.Add(new KeyValuePair<string, ReportModel.Section>(getPageName(night), buildNightSection(reservations, pColumns))); }
            }

            return results;
        }

        /// <summary>
        /// Turns e.g. 05/03/2021 into 05-03-2021, since Excel sheet names cannot contain a slash.
        /// </summary>
        private string getPageName(DateTime pNight)
        {
            return pNight.ToString(DateFormat).Replace("/", "-");
        }

        /// <summary>
        /// Lays out a blank row, a bold header row, then the reservations. A bold room-type heading
        /// row starts each group. Grouping only works because the query sorts rows by product type.
        /// </summary>
        private ReportModel.Section buildNightSection(List<ReservationRow> pReservations, List<ReportColumn> pColumns)
        {
            var section  = mBuilder.NewSection();
            // Sized to Col.Count. newRow indexes this array by column position, so pColumns must
            // not have more entries than Col.Count.
            var texts    = new string[Col.Count];

            clearTexts(texts);
            section.Rows.Add(newRow(pColumns, texts, false));

            for (var i = 0; i < pColumns.Count; i++) { texts[i] = pColumns[i].Header; }
            section.Rows.Add(newRow(pColumns, texts, true));

            var paxSum = 0;
            string lastRoomType = null;
            foreach (var reservation in pReservations)
            {
                // Skipped for the first group, so a spacer row appears only between groups, not
                // before the first one.
                if (lastRoomType != null && lastRoomType != reservation.RoomType)
                {
                    // Bit of blank space at the end of each room's list
                    clearTexts(texts);
                    section.Rows.Add(newRow(pColumns, texts, false));
                }

                if (lastRoomType != reservation.RoomType)
                {
                    clearTexts(texts);
                    texts[0] = reservation.RoomTypeText;
                    section.Rows.Add(newRow(pColumns, texts, true));
                    lastRoomType  = reservation.RoomType;
                }

                fillReservationTexts(texts, reservation);
                section.Rows.Add(newRow(pColumns, texts, false));
                // Accumulates the night's total head count for the summary in addHeaderColumns.
                paxSum += reservation.Pax;
            }

            addHeaderColumns(section, pColumns, paxSum);
            return section;
        }

        /// <summary>
        /// Defines the section's columns and puts the night's summary in their header text: the
        /// label in the first column and the pax total, centred, in the second. Pixel width is
        /// characters times PixelsPerCharacter, so 19.71 becomes 177.39, which Convert.ToInt32
        /// rounds to 177.
        /// </summary>
        private void addHeaderColumns(ReportModel.Section pSection, List<ReportColumn> pColumns, int pTotalPax)
        {
            for (var i = 0; i < pColumns.Count; i++)
            {
                var text      = "";
                var alignment = pColumns[i].Alignment;

                if      (i == Col.Room)    { text       = TotalPaxText; }
                else if (i == Col.Guests)  { text       = formatGeneral(pTotalPax); alignment = ReportBuilder.XLDrawingHorizontalAlignment.center; }

                var column = mBuilder.NewColumn(text, true, false, FontColor, BackColor, 0, 0, Convert.ToInt32(pColumns[i].Width * PixelsPerCharacter), 1, alignment, new List<int>());
                pSection.Columns.Add(column);
            }
        }

        /// <summary>
        /// Clears first, so that columns with no source field (Pickup, Menu, Waiter, Lunch and the
        /// three activity columns) stay blank rather than keeping the previous row's text.
        /// </summary>
        private void fillReservationTexts(string[] pTexts, ReservationRow pReservation)
        {
            clearTexts(pTexts);
            pTexts[Col.Room]              = pReservation.Room;
            pTexts[Col.Guests]            = pReservation.Guests;
            pTexts[Col.Agent]             = pReservation.Agent;
            // The invariant culture keeps the slashes in the date text regardless of the machine's
            // regional settings.
            pTexts[Col.Arrival]           = pReservation.DateArrival.ToString(DateFormat, CultureInfo.InvariantCulture);
            pTexts[Col.Departure]         = pReservation.DateDepart.ToString(DateFormat, CultureInfo.InvariantCulture);
            // Nights are whole days between arrival and departure: arriving on the 1st and
            // departing on the 4th gives 3.
            pTexts[Col.Nights]            = formatGeneral((pReservation.DateDepart - pReservation.DateArrival).Days);
            pTexts[Col.ReservationText2]  = pReservation.ReservationText2;
            pTexts[Col.Remarks]           = pReservation.Remarks;
            pTexts[Col.ReservationText3]  = pReservation.ReservationText3;
            pTexts[Col.Nationality]       = pReservation.Nationalities;
            pTexts[Col.Pax]               = formatGeneral(pReservation.Pax);
            pTexts[Col.ReservationText4]  = pReservation.ReservationText4;
        }

        /// <summary>
        /// The query builds each list by prefixing every entry with CHAR(10) and uses FOR XML PATH,
        /// which entity-escapes characters. HtmlDecode undoes that escaping, and Substring(1) drops
        /// the leading newline. For example, "\nAnn Lee\nBo Ng" becomes the two names on separate
        /// lines.
        /// </summary>
        private string decodeList(string pList)
        {
            return string.IsNullOrEmpty(pList) ? "" : WebUtility.HtmlDecode(pList).Substring(1);
        }

        /// <summary>
        /// Builds one cell per column, taking the alignment and number format from the column
        /// definition. Date format only affects the two date columns.
        /// </summary>
        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
        {
            var row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);

            for (var i = 0; i < pColumns.Count; i++)
            {
                var column = pColumns[i];
                row.Cells.Add(mBuilder.NewCell(pTexts[i], -1, ReportModel.EntityTypeEnum.None, pBold, false, FontColor, BackColor, 0, 1, column.Alignment, column.NumberFormat, "", false));
            }

            return row;
        }

        /// <summary>
        /// The same array is reused for every row in a section, so every slot has to be reset
        /// between rows.
        /// </summary>
        private void clearTexts(string[] pTexts)
        {
            for (var i = 0; i < pTexts.Length; i++) { pTexts[i] = ""; }
        }

        /// <summary>
        /// Uses Excel's General format with invariant culture, so integers render without
        /// separators, e.g. 12 becomes "12".
        /// </summary>
        private string formatGeneral(double pValue)
        {
            return mGeneralFormatter.Format(pValue, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Sql

        /// <summary>
        /// Callers must pass at least one product type, otherwise the generated IN list is empty.
        /// Any failure is logged against the active venue and rethrown wrapped, so the report is
        /// never built from partial data.
        /// </summary>
        private async Task<List<ReservationRow>> loadReservations(DateTime pFirstNight, DateTime pLastNight, List<TypeStruct> pProductTypes)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The SQL and the @Type parameters below are both generated from the same
                    // count, so their names @Type0 … @TypeN-1 line up.
                    DB.CreateCommand(getReservationsSql(pProductTypes.Count));
                    DB.SetCommandTimeout(0);  // Never time out
                    DB.AddParameter("@FirstNight",  DbType.DateTime, pFirstNight);
                    DB.AddParameter("@LastNight",   DbType.DateTime, pLastNight);
                    DB.AddParameter("@IsActive",    DbType.Boolean,  true);
                    DB.AddParameter("@NoShow",      DbType.Boolean,  false);

                    for (var i = 0; i < pProductTypes.Count; i++) { DB.AddParameter("@Type" + i, DbType.Int32, pProductTypes[i].TypeID); }
                    using (var reader = await DB.ExecuteReader(true))
                    {
                        // The reader is read to the end inside the using blocks so the connection
                        // stays open while rows are fetched.
                        return await readReservations(DB, reader);
                    }
                }
            }
            catch (Exception e)
            {
                const string description = "The Activity Schedule report could not load its reservations.";
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ReportError, description, e, false);

                throw new Exception(description, e);
            }
        }

        /// <summary>
        /// Ordinals 0–11 follow the column order of the second SELECT in getReservationsSql;
        /// reordering either one breaks the other.
        /// </summary>
        private async Task<List<ReservationRow>> readReservations(IDatabase pDB, DbDataReader pReader)
        {
            var reservations = new List<ReservationRow>();
            while (await pReader.ReadAsync())
                reservations.Add(new ReservationRow
                {
                    RoomType   = await pDB.SQLGetString(pReader, 0),   // The type is used for sorting and grouping. Remains undecorated.
                    Room       = await pDB.SQLGetString(pReader, 1),
                    Guests     = await pDB.SQLGetString(pReader, 2),
                    Agent      = await pDB.SQLGetString(pReader, 3),
                    DateArrival  = await pDB.SQLGetDateTime(pReader, 4),
                    DateDepart   = await pDB.SQLGetDateTime(pReader, 5),
                    ReservationText2 = await pDB.SQLGetString(pReader, 6),
                    Remarks    = await pDB.SQLGetString(pReader, 7),
                    ReservationText3 = await pDB.SQLGetString(pReader, 8),
                    Nationalities = await pDB.SQLGetString(pReader, 9),
                    Pax        = await pDB.SQLGetId(pReader, 10),
                    ReservationText4 = await pDB.SQLGetString(pReader, 11),
                });
            return reservations;
        }

        /// <summary>
        /// The first statement copies active, shown-up reservations that overlap the range into a
        /// temp table. Overlap means departing after the first night and arriving on or before the
        /// last. The second statement joins products and names, filters by type, and then drops the
        /// table.
        /// </summary>
        private string getReservationsSql(int pTypeCount)
        {
            const string ws                     = " WITH (NOLOCK)";
            const string inner                  = " INNER JOIN ";

            var accounts            = GarletorCache.GetSharedTableName("SdAccounts");
            var contacts            = GarletorCache.GetSharedTableName("SdContacts");

            var types               = new System.Text.StringBuilder();
            // A count of 3 produces "@Type0, @Type1, @Type2".
            for (var i = 0; i < pTypeCount; i++) { types.Append(i == 0 ? "@Type" : ", @Type").Append(i); }

            // Pax sums adults and the three child counts, and becomes 0 if the sum is null. Guests
            // and Nationalities are built by FOR XML PATH concatenation, each ordered by contact
            // id. The final ORDER BY on type then product name is what buildNightSection relies on
            // for grouping.
            return "SELECT R.ReservationID, R.ProductID, R.Other_AccountID, R.DateArrival, R.DateDepart,"
                 + " R.UserField1, R.Remarks, R.ReservationText3ID, ISNULL(CAST(R.Adults + R.Child1 + R.Child2 + R.Child3 AS INT), 0) AS Pax, R.UserField3 INTO #Res"
                 + " FROM SdReservations R" + ws
                 + " WHERE R.DateDepart > @FirstNight AND R.DateArrival <= @LastNight AND R.IsActive = @IsActive AND R.NoShow = @NoShow;"
                 + " SELECT PT.Name AS RoomType, P.Name AS Room,"
                 + " (SELECT CHAR(10) + ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '') FROM " + contacts + " C" + ws
                 + inner + "SxReservationContacts X" + ws + " ON X.ContactID = C.ContactID WHERE X.ReservationID = R.ReservationID ORDER BY X.ContactID FOR XML PATH ('')) AS Guests,"
                 + " (SELECT A.Name FROM " + accounts + " A" + ws + " WHERE A.AccountID = R.Other_AccountID) AS Agent,"
                 + " R.DateArrival, R.DateDepart, R.UserField1, R.Remarks,"
                 + " (SELECT T.Name FROM GarletorReservationText3s T" + ws + " WHERE T.ReservationText3ID = R.ReservationText3ID) AS ReservationText3,"
                 + " (SELECT CHAR(10) + K.Name FROM SlCountries K" + ws + inner + contacts + " C"
                 + ws + " ON C.CountryID = K.CountryID" + inner + "SxReservationContacts X" + ws + " ON X.ContactID = C.ContactID WHERE X.ReservationID = R.ReservationID ORDER BY X.ContactID FOR XML PATH ('')) AS Nationalities,"
                 + " R.Pax, R.UserField3"
                 + " FROM #Res R INNER JOIN GarletorProducts P" + ws + " ON P.ProductID = R.ProductID"
                 + " LEFT JOIN GarletorProductTypes PT" + ws + " ON PT.ProductTypeID = P.ProductTypeID"
                 + " WHERE P.ProductTypeID IN (" + types + ")"
                 + " ORDER BY P.ProductTypeID, P.Name, R.ReservationID; DROP TABLE #Res;";
        }

        #endregion

        #region Private data

        /// <summary>
        /// Shared by every section, row, cell and column this instance creates.
        /// </summary>
        private readonly ReportBuilder mBuilder =          new ReportBuilder();
        private readonly NumberFormat  mGeneralFormatter = new NumberFormat("General");

        /// <summary>
        /// Cell positions for each report column. They must match the order in buildColumns, and
        /// Count sizes the per-row text array.
        /// </summary>
        private static class Col
        {
            public const  int Room             = 0;
            public const  int Guests           = 1;
            public const  int Agent            = 2;
            public const  int Arrival          = 3;
            public const  int Departure        = 4;
            public const  int Nights           = 5;
            public const  int ReservationText2 = 6;
            public const  int Remarks          = 7;
            public const  int Pickup           = 8;
            public const  int ReservationText3 = 9;
            public const  int Nationality      = 10;
            public const  int Menu             = 11;
            public const  int Waiter           = 12;
            public const  int Lunch            = 13;
            public const  int GameDrive        = 14;
            public const  int BoatCruise       = 15;
            public const  int GameWalk         = 16;
            public const  int Pax              = 17;
            public const  int ReservationText4 = 18;
            public const  int Count            = 19;
        }

        #region Data classes

        /// <summary>
        /// Filled by readReservations, then overwritten in place by prepareTexts before any page is
        /// built.
        /// </summary>
        private sealed class ReservationRow
        {
            // Public
            public string   RoomType;  // This is the room type, but decoupled from display text. Not shown.
            public string   RoomTypeText;  // Used only to display the room type name.
            public string   Room;
            public string   Guests;
            public string   Agent;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public string   ReservationText2;
            public string   Remarks;
            public string   ReservationText3;
            public string   Nationalities;
            public int      Pax;
            public string   ReservationText4;
        }

        /// <summary>
        /// Width is in characters. addHeaderColumns converts it to pixels, while newRow reads only
        /// Alignment and NumberFormat.
        /// </summary>
        private sealed class ReportColumn
        {
            // Public
            public string  Header;
            public double  Width;
            public ReportBuilder.XLDrawingHorizontalAlignment  Alignment;
            public string  NumberFormat;
        }

        #endregion

        #endregion

        #region Private constants

        private const string  FontColor                     = "Black";
        private const string  BackColor                     = "Transparent";
        private const string  GeneralFormat                 = "";
        private const string  DateFormat                    = "dd/MM/yyyy";
        private const string  TotalPaxText                  = "TOTAL PAX IN-HOUSE";
        /// <summary>
        /// The clamp allows 255 days after the start, which gives 256 nights counting the start
        /// itself.
        /// </summary>
        private const int     MaxDaysAfterStart             = 255;
        /// <summary>
        /// Scales the column widths, which are in characters, into pixels for the section's column
        /// definitions.
        /// </summary>
        private const int     PixelsPerCharacter            = 9;

        #endregion
    }
}
