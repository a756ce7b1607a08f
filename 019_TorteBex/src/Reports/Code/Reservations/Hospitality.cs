/*
 * Builds the Hospitality report, which lists each reservation whose stay overlaps the chosen
 * period under a header row for every day from the start date to the end date. HospitalityReport
 * drives the flow. loadReservations runs the query from getReportSql and maps each record to a
 * ReservationRow. buildSection then creates the columns, turns each reservation into cell texts
 * and groups those rows by day. The cell formatter in mCellText is created after loading and
 * before buildSection, and every getCellText call depends on it.
 */
using ClosedXML;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using static Infrastructure.Common.Models.ReportModel;
using Logging;
using BelraBex;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using ExcelNumberFormat;

namespace TorteBex.Reservations
{
    public class Hospitality
    {
        #region Private Constants
        private const string Header = "Hospitality";
        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        private const string GeneralFormat = "General";
        private const string TextFormat = "@";
        private const string WholeNumberFormat = "0";
        private const string DayFormat = "dddd";
        private const string DateFormat = "dd/MM/yyyy";
        /// <summary>
        /// Column widths are given in characters and multiplied by this, so a width of 15 becomes
        /// 135.
        /// </summary>
        private const int PixelsPerCharacter = 9;
        #endregion

        #region Private Fields
        private readonly ReportBuilder mBuilder = new ReportBuilder();
        /// <summary>
        /// Formats the integer Pax value with no decimals, separately from the per-column text
        /// formatter.
        /// </summary>
        private readonly NumberFormat mWholeNumberFormatter = new NumberFormat(WholeNumberFormat);
        /// <summary>
        /// Null until HospitalityReport assigns it, so getCellText and the builders that call it
        /// must only run after that assignment.
        /// </summary>
        private ClosedXML mCellText;
        #endregion

        #region Public Methods
        /// <summary>
        /// The day count is the whole-day difference plus one, so 1 to 7 March gives 6 + 1 = 7 day
        /// groups. If the end is before the start, the count can be zero or negative and no day
        /// rows are produced.
        /// </summary>
        public async Task<ReportModel> HospitalityReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Description
            List<string> description = new List<string>() {
                "This report selects all conference venue and room reservations where the arrival or departure date falls between the user selected period.",
                "Both dates are inclusive",
                "This report gives you an overview of all your incoming guests as well as the details of the bookings." };

            // Get the data
            List<ReservationRow> reservations = await loadReservations(pStartDate, pEndDate);

            // Initialise
            mCellText = ClosedXML.CreateCellTextFormatter();

            // Section
            Section section = buildSection(reservations, pStartDate, pEndDate.Subtract(pStartDate).Days + 1);

            // Report
            ReportModel report = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate, false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"),
                HideDefaultPage = false
            };
            report.AddSection(section);
            return report;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Lays out the section as the column headers, a row of empty cells, and then for each day
        /// a day row followed by that day's reservation rows.
        /// </summary>
        private Section buildSection(List<ReservationRow> pReservations, DateTime pStartDate, int pDays)
        {
            List<ReportColumn> columns = buildColumns();

            Section section = mBuilder.NewSection();
            addColumns(section, columns);

            // This one array serves the blank row and every day row. Only Day and Date are
            // overwritten per day, so the other entries stay empty from clearTexts. newRow reads
            // the strings as it builds each row, so the later changes do not alter rows already
            // added.
            string[] texts = new string[Col.Count];
            clearTexts(texts);
            section.Rows.Add(newRow(columns, texts));

            // The text list and the reservation list share the same order, which groupByDay relies
            // on to pair text r with reservation r.
            List<string[]>[] n = groupByDay(buildReservationTexts(pReservations, columns), pReservations, pStartDate, pDays);
            for (int d = 0; d < n.Length; d++)
            {
                // The same date string is formatted once with the Day column's "dddd" format and
                // once with the Date column's "dd/MM/yyyy" format.
                string day = pStartDate.AddDays(d).ToString();
                texts[Col.Day] = getCellText(day, columns[Col.Day]);
                texts[Col.Date] = getCellText(day, columns[Col.Date]);
                section.Rows.Add(newRow(columns, texts));

                // A reservation spanning several days is the same text array in several day lists,
                // so it is repeated under each of those days.
                foreach (string[] reservationsText in n[d])
                {
                    section.Rows.Add(newRow(columns, reservationsText));
                }
            }

            return section;
        }

        /// <summary>
        /// The order here must match the Col indices, because cells are looked up by those indices.
        /// </summary>
        private List<ReportColumn> buildColumns()
        {
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var center = ReportBuilder.XLDrawingHorizontalAlignment.center;
            return new List<ReportColumn>()
            {
                newColumn("Day", 15, left, DayFormat, true),
                newColumn("Date", 15, left, DateFormat, true),
                newColumn("Conference Venue | Room Number", 33, left, GeneralFormat, false),
                newColumn("CMS = Conference Type | RES = Room Name", 40, left, GeneralFormat, false),
                newColumn("Booking Name ", 20, left, GeneralFormat, false),
                newColumn("PAX", 5, center, WholeNumberFormat, false),
                newColumn("ETA", 10, left, TextFormat, false),
                newColumn("Employee", 10, left, GeneralFormat, false),
                newColumn("Remarks", 60, left, GeneralFormat, false),
                newColumn("Booked By  / Guest Name & Telephone Number", 50, left, GeneralFormat, false)
            };
        }

        private ReportColumn newColumn(string pHeader, int pWidth, ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat, bool pBold)
        {
            return new ReportColumn()
            {
                Header = pHeader,
                Width = pWidth * PixelsPerCharacter,
                Alignment = pAlignment,
                NumberFormat = pNumberFormat,
                Bold = pBold
            };
        }

        /// <summary>
        /// Produces one text array per reservation with Day and Date left blank, so these rows sit
        /// beneath their day row.
        /// </summary>
        private List<string[]> buildReservationTexts(List<ReservationRow> pReservations, List<ReportColumn> pColumns)
        {
            List<string[]> reservationTexts = new List<string[]>(pReservations.Count);
            foreach (ReservationRow reservation in pReservations)
            {
                string[] texts = new string[Col.Count];
                texts[Col.Day] = "";
                texts[Col.Date] = "";
                texts[Col.Product] = getCellText(reservation.Product, pColumns[Col.Product]);
                texts[Col.TypeName] = getCellText(reservation.TypeName, pColumns[Col.TypeName]);
                texts[Col.BookingName] = getCellText(reservation.BookingName, pColumns[Col.BookingName]);
                // Pax is an int, so it bypasses getCellText and uses the whole-number formatter
                // with invariant culture, for example 3 becomes "3".
                texts[Col.Pax] = mWholeNumberFormatter.Format((double)reservation.Pax, CultureInfo.InvariantCulture);
                texts[Col.Eta] = getCellText(reservation.Eta, pColumns[Col.Eta]);
                texts[Col.Employee] = getCellText(reservation.Employee, pColumns[Col.Employee]);
                texts[Col.Remarks] = getCellText(reservation.Remarks, pColumns[Col.Remarks]);
                texts[Col.BookedBy] = getCellText(reservation.BookedBy, pColumns[Col.BookedBy]);
                reservationTexts.Add(texts);
            }
            return reservationTexts;
        }

        /// <summary>
        /// Reservation r lands on day d when the instant pStartDate plus d days falls within its
        /// arrival and departure, both inclusive. It is clamped to the report's days.
        /// </summary>
        private List<string[]>[] groupByDay(List<string[]> pReservationTexts, List<ReservationRow> pReservations, DateTime pStartDate, int pDays)
        {
            // A zero or negative pDays yields an empty array, so no reservation is placed.
            List<string[]>[] dayTexts = new List<string[]>[Math.Max(pDays, 0)];
            for (int i = 0; i < dayTexts.Length; i++)
            {
                dayTexts[i] = new List<string[]>();
            }

            for (int r = 0; r < pReservations.Count; r++)
            {
                // For example, with a start of 1 March 00:00 and an arrival of 3 March 00:00, the
                // difference is exactly 2 days, so iStart is 2. An arrival before the start gives
                // a negative value, which is raised to 0.
                int iStart = Math.Max(0, ceilingDays(pReservations[r].DateArrival.Ticks - pStartDate.Ticks));
                // A departure past the last day is cut to the last index. When the departure comes
                // before iStart, iStop is smaller and the loop adds nothing.
                int iStop = Math.Min(dayTexts.Length - 1, floorDays(pReservations[r].DateDepart.Ticks - pStartDate.Ticks));
                for (int d = iStart; d <= iStop; d++)
                {
                    dayTexts[d].Add(pReservationTexts[r]);
                }
            }

            return dayTexts;
        }

        /// <summary>
        /// Integer division truncates toward zero, so negative values are stepped down one: -1.5
        /// days of ticks gives -1, then -2.
        /// </summary>
        private int floorDays(long pTicks)
        {
            long ticksPerDay = TimeSpan.TicksPerDay;
            long days = pTicks / ticksPerDay;
            if (pTicks < 0 && pTicks % ticksPerDay != 0)
            {
                days--;
            }
            return (int)days;
        }

        /// <summary>
        /// Uses ceil(x) = -floor(-x), so 1.5 days gives -floor(-1.5) = -(-2) = 2, while exactly 2
        /// days stays 2.
        /// </summary>
        private int ceilingDays(long pTicks)
        {
            return -floorDays(-pTicks);
        }

        private void addColumns(Section pSection, List<ReportColumn> pColumns)
        {
            foreach (ReportColumn column in pColumns)
            {
                ReportModel.Column newColumn = mBuilder.NewColumn(column.Header, true, false, FontColor, BackColor, 0, 0, column.Width, 1, column.Alignment, new List<int>());
                // Every header column is marked sticky.
                newColumn.Style.Sticky = true;
                pSection.Columns.Add(newColumn);
            }
        }

        private Row newRow(List<ReportColumn> pColumns, string[] pTexts)
        {
            Row row = mBuilder.NewRow(-1, EntityTypeEnum.None, false, false, "", "", 0, 30);
            // Reads pTexts by column index, so the array must be at least as long as the column
            // list. Col.Count and the ten built columns keep them equal.
            for (int i = 0; i < pColumns.Count; i++)
            {
                ReportColumn column = pColumns[i];
                row.Cells.Add(mBuilder.NewCell(pTexts[i], -1, EntityTypeEnum.None, column.Bold, false, FontColor, BackColor, 0, 1, column.Alignment, column.NumberFormat, "", false));
            }
            return row;
        }

        private void clearTexts(string[] pTexts)
        {
            for (int i = 0; i < pTexts.Length; i++)
            {
                pTexts[i] = "";
            }
        }

        /// <summary>
        /// Formats a value using the column's number format through mCellText, which must already
        /// be created.
        /// </summary>
        private string getCellText(string pText, ReportColumn pColumn)
        {
            return mCellText.GetCellText(pText, pColumn.NumberFormat);
        }

        /// <summary>
        /// Opens a handler, binds the period and the flag values the query compares against, and
        /// reads every record into a ReservationRow in query order.
        /// </summary>
        private async Task<List<ReservationRow>> loadReservations(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Prepare the SQL
                    DB.CreateCommand(getReportSql(), null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    // The true/false, zero account and zero children values are passed as
                    // parameters and used in the SQL comparisons.
                    DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
                    DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@NoAccountID", DbType.Int32, 0, ParameterDirection.Input);
                    DB.AddParameter("@NoChildren", DbType.Int16, (short)0, ParameterDirection.Input);

                    // Execute
                    List<ReservationRow> reservations = new List<ReservationRow>();
                    using (DbDataReader reader = await DB.ExecuteReader(true))
                    {
                        while (await reader.ReadAsync())
                        {
                            reservations.Add(await readReservation(DB, reader));
                        }
                    }

                    return reservations;
                }
            }
            catch (Exception ex)
            {
                string logMessage = "The Hospitality report could not load its data.";
                // The failure is logged with the original exception, then rethrown wrapped in a
                // new exception with the same message, keeping the cause as its inner exception.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ConsoleSelectReport,
                    logMessage, ex, false, LordaliaLogCategory.Logs);
                throw new Exception(logMessage, ex);
            }
        }

        /// <summary>
        /// The ordinals 0 to 9 follow the SELECT column order, with Username read into Employee.
        /// Pax uses GetInt32 directly because the query casts it to INT.
        /// </summary>
        private async Task<ReservationRow> readReservation(IDatabase pDB, DbDataReader pReader)
        {
            return new ReservationRow
            {
                DateArrival = await pDB.SQLGetDateTime(pReader, 0),
                DateDepart = await pDB.SQLGetDateTime(pReader, 1),
                Product = await pDB.SQLGetString(pReader, 2),
                TypeName = await pDB.SQLGetString(pReader, 3),
                BookingName = await pDB.SQLGetString(pReader, 4),
                Pax = pReader.GetInt32(5),
                Eta = await pDB.SQLGetString(pReader, 6),
                Employee = await pDB.SQLGetString(pReader, 7),
                Remarks = await pDB.SQLGetString(pReader, 8),
                BookedBy = await pDB.SQLGetString(pReader, 9)
            };
        }
        #endregion

        #region Private Methods
        private string getReportSql()
        {
            string contactsTable = GarletorCache.GetSharedTableName("SdContacts");
            string accountsTable = GarletorCache.GetSharedTableName("SdAccounts");

            // Conference-room rows take their type and responsible user from the linked conference
            // reservation. Their remarks come from the temp table entry sharing their
            // Conf_ReservationID. Other rows use the product type, the contact's last name and
            // their own remarks. Pax adds adults to three child counts, with nulls counted as 0,
            // so 2 adults and Child1 = 1 give 3. BookedBy uses the account name and work number
            // when an account is set, otherwise the contact's names and cell number. Under SQL
            // Server's default null concatenation, a null part drops out together with its
            // trailing space.
            return $@"
SET NOCOUNT ON;
CREATE TABLE #ConfRemarks (Conf_ReservationID INT NULL, Remarks VARCHAR(MAX) COLLATE DATABASE_DEFAULT NULL);
INSERT INTO #ConfRemarks (Conf_ReservationID, Remarks) SELECT Conf_ReservationID, Remarks FROM SdReservations WITH (NOLOCK) WHERE IsConference = @True;
SELECT R.DateArrival, R.DateDepart, P.Name AS Product,
CASE WHEN R.IsConfRoom = @True THEN CT.Name ELSE PT.Name END AS TypeName,
CASE WHEN R.IsConfRoom = @True THEN R.GroupName ELSE ISNULL(C.LastName, '') END AS BookingName,
CAST(R.Adults + ISNULL(R.Child1, @NoChildren) + ISNULL(R.Child2, @NoChildren) + ISNULL(R.Child3, @NoChildren) AS INT) AS Pax,
CASE WHEN R.IsConfRoom = @True THEN R.StartTime ELSE R.ETA END AS Eta,
U.Username,
CASE WHEN R.IsConfRoom = @True THEN (SELECT X.Remarks FROM #ConfRemarks X WHERE X.Conf_ReservationID = R.Conf_ReservationID) ELSE ISNULL(R.Remarks, '') END AS Remarks,
CASE WHEN R.Other_AccountID > @NoAccountID THEN ISNULL(A.Name + ' ', '') + ISNULL(A.TelNumberWork + ' ', '')
ELSE ISNULL(C.FirstName + ' ', '') + ISNULL(C.LastName + ' ', '') + ISNULL(C.TelNumberCell, '') END AS BookedBy
FROM SdReservations R WITH (NOLOCK)
LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID
LEFT JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID
LEFT JOIN SdReservations CR WITH (NOLOCK) ON CR.ReservationID = R.Conf_ReservationID
LEFT JOIN GarletorConferenceTypes CT WITH (NOLOCK) ON CT.ConferenceTypeID = CR.ConferenceTypeID
LEFT JOIN {contactsTable} C WITH (NOLOCK) ON C.ContactID = R.ContactID
LEFT JOIN {accountsTable} A WITH (NOLOCK) ON A.AccountID = R.Other_AccountID
LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = CASE WHEN R.IsConfRoom = @True THEN CR.Responsible_UserID ELSE R.Responsible_UserID END
WHERE R.IsConference = @False AND R.IsActive = @True AND R.NoShow = @False AND R.DateDepart >= @StartDate AND R.DateArrival <= @EndDate
ORDER BY R.ReservationID;
DROP TABLE #ConfRemarks;
";
        }

        /// <summary>
        /// Holds one query record. Field order mirrors the SELECT columns read by readReservation.
        /// </summary>
        private sealed class ReservationRow
        {
            public DateTime DateArrival;
            public DateTime DateDepart;
            public string Product;
            public string TypeName;
            public string BookingName;
            public int Pax;
            public string Eta;
            public string Employee;
            public string Remarks;
            public string BookedBy;
        }

        private sealed class ReportColumn
        {
            public string Header;
            public int Width;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
            public string NumberFormat;
            public bool Bold;
        }

        /// <summary>
        /// Cell positions shared by the text arrays and the column list. Count sizes each text
        /// array and equals the number of columns buildColumns creates.
        /// </summary>
        private static class Col
        {
            #region Public Constants
            public const int Day = 0;
            public const int Date = 1;
            public const int Product = 2;
            public const int TypeName = 3;
            public const int BookingName = 4;
            public const int Pax = 5;
            public const int Eta = 6;
            public const int Employee = 7;
            public const int Remarks = 8;
            public const int BookedBy = 9;
            public const int Count = 10;
            #endregion
        }
        #endregion
    }
}
