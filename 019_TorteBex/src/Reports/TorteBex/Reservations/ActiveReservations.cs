/*
 * Builds an "Active Reservations" report model for a date range. ActiveReservationsReport first
 * prepares a currency formatter from the active venue's currency symbol and then builds a fixed
 * column layout, adding those columns as sticky header columns to one section. It then loads the
 * reservations from the database and turns each one into a row of preformatted text cells,
 * followed by a blank row and a bold totals row. Column positions are shared between the list from
 * buildColumns and the Col index constants, so both must keep the same order. mCurrencyFormatter
 * and mZeroAmountText are set at the start of each report call and must be set before any amount
 * is formatted.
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
using BelraBex;
using static Infrastructure.Common.Models.ReportModel.EntityTypeEnum;
using static TorteBex.ReportBuilder;

namespace TorteBex.Reservations {
    public class ActiveReservations {
        // Styling
        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        // Number formats
        private const string GeneralFormat = "";
        private const string DateFormat = "dd/MM/yyyy";
        private const string DateTimeFormat = "dd/MM/yyyy HH:mm:ss";
        // Row texts
        private const string NoAccountText = "Guest";
        private const string TotalsText = "Totals:";

        /// <summary>
        /// Converts a width given in characters to pixels for NewColumn, e.g. the Folio width of 8
        /// becomes 72.
        /// </summary>
        private const int PixelsPerCharacter = 9;

        private readonly ReportBuilder mBuilder = new ReportBuilder();
        private readonly NumberFormat mGeneralFormatter = new NumberFormat("General");

        /// <summary>
        /// Assigned in ActiveReservationsReport before any rows are built; formatAmount relies on
        /// both fields being set.
        /// </summary>
        private NumberFormat mCurrencyFormatter;
        private string mZeroAmountText;

        public async Task<ReportModel> ActiveReservationsReport(DateTime pStartDate, DateTime pEndDate) {
            var DescriptionList = new List<string> {"Active Reservations", "All active reservations between user selected dates (not cancelled reservations)."};

            var lCurrencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);
            mCurrencyFormatter = new NumberFormat(lCurrencyFormat);
            // The zero text is computed once per report so formatAmount can return it for an exact
            // zero without a conversion.
            mZeroAmountText = mCurrencyFormatter.Format(0d, CultureInfo.InvariantCulture);

            // The same column list drives both the header columns and every row, because newRow
            // pairs text i with column i.
            var lColumns = buildColumns(lCurrencyFormat);

            var lSection = mBuilder.NewSection();
            addColumns(lSection, lColumns);

            // Columns are added before loading, but a load failure rethrows from loadReservations,
            // so no report is returned in that case.
            var lReservations = await loadReservations(pStartDate, pEndDate);

            var CellText = ClosedXML.CreateCellTextFormatter();
            addReservationRows(lSection, lColumns, lReservations, CellText);

            // DateGenerated uses ToString with only a format, so separators follow the current
            // culture, while formatDate uses the invariant culture.
            var lReport = new ReportModel("Active Reservations", new List<string>(), DescriptionList, pStartDate, pEndDate, false) {
                DateGenerated = Methods.GetCurrentDate().ToString(DateTimeFormat)
              , HideDefaultPage = false
            };

            lReport.AddSection(lSection);

            return lReport;
        }

        // ===================================================================== Columns, Rows
        private List<ReportColumn> buildColumns(string pCurrencyFormat) {
            var left = XLDrawingHorizontalAlignment.left;
            var center = XLDrawingHorizontalAlignment.center;
            var right = XLDrawingHorizontalAlignment.right;
            // The order here must match the Col constants; the "Guest" header reuses
            // NoAccountText, the same text used for a blank Booked By.
            return new List<ReportColumn> {
                newColumn("Folio", 8, left, GeneralFormat)
              , newColumn("Arrival", 11, left, DateFormat)
              , newColumn("Departure", 11, left, DateFormat)
              , newColumn(NoAccountText, 20, left, GeneralFormat)
              , newColumn("Adults", 8, center, GeneralFormat)
              , newColumn("Children", 10, center, GeneralFormat)
              , newColumn("Booked By", 20, left, GeneralFormat)
              , newColumn("Guest Balance", 14, right, pCurrencyFormat)
              , newColumn("Company Balance", 17, right, pCurrencyFormat)
              , newColumn("Username", 20, left, GeneralFormat)
              , newColumn("Business Source", 13, left, GeneralFormat)
              , newColumn("Date Created", 18, left, DateTimeFormat)
            };
        }

        private ReportColumn newColumn(string pHeader, int pWidth, XLDrawingHorizontalAlignment pAlignment, string pNumberFormat) {
            return new ReportColumn {Header = pHeader, Width = pWidth, Alignment = pAlignment, NumberFormat = pNumberFormat};
        }

        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns) {
            foreach (var reportColumn in pColumns) {
                // Width is the character count times PixelsPerCharacter; Sticky is set on the
                // style after the column is created.
                var lColumn = mBuilder.NewColumn(reportColumn.Header, true, false, FontColor, BackColor, 0, 0, reportColumn.Width * PixelsPerCharacter, 1, reportColumn.Alignment, new List<int>());
                lColumn.Style.Sticky = true;

                pSection.Columns.Add(lColumn);
            }
        }

        /// <summary>
        /// One text array is reused for every row, and each reservation assigns all twelve slots,
        /// so no value carries over between reservations. Balances are summed as decimals, e.g.
        /// 100.50 and -20.25 give a guest total of 80.25.
        /// </summary>
        private void addReservationRows(ReportModel.Section pSection, List<ReportColumn> pColumns, List<ReservationRow> pReservations, ClosedXML pCellText) {
            var lTexts = new string[Col.Count];
            decimal lTotalGuestBalance = 0;
            decimal lTotalCompanyBalance = 0;

            foreach (var reservation in pReservations) {
                lTexts[Col.Folio] = formatGeneral(reservation.ReservationID);
                lTexts[Col.Arrival] = formatDate(reservation.DateArrival, DateFormat);
                lTexts[Col.Departure] = formatDate(reservation.DateDepart, DateFormat);
                lTexts[Col.Guest] = pCellText.GetCellText(reservation.Guest);
                lTexts[Col.Adults] = formatGeneral(reservation.Adults);
                lTexts[Col.Children] = formatGeneral(reservation.Children);
                // A null, empty or whitespace account name falls back to NoAccountText.
                lTexts[Col.BookedBy] = pCellText.GetCellText(String.IsNullOrWhiteSpace(reservation.Account) ? NoAccountText : reservation.Account);
                lTexts[Col.GuestBalance] = formatAmount(reservation.GuestBalance);
                lTexts[Col.CompanyBalance] = formatAmount(reservation.CompanyBalance);
                lTexts[Col.UserName] = pCellText.GetCellText(reservation.UserName);
                lTexts[Col.BusinessSource] = pCellText.GetCellText(reservation.BusinessSource);
                lTexts[Col.DateCreated] = formatDate(reservation.DateCreated, DateTimeFormat);

                pSection.Rows.Add(newRow(pColumns, lTexts, false));

                lTotalGuestBalance += reservation.GuestBalance;
                lTotalCompanyBalance += reservation.CompanyBalance;
            }

            // Without clearing, the spacer and totals rows would repeat the last reservation's
            // texts; with no reservations it turns the array's initial nulls into empty strings.
            clearTexts(lTexts);
            pSection.Rows.Add(newRow(pColumns, lTexts, false));

            // Only Booked By and the two balance columns are filled in the totals row; the other
            // cells stay empty.
            lTexts[Col.BookedBy] = TotalsText;
            lTexts[Col.GuestBalance] = formatAmount(lTotalGuestBalance);
            lTexts[Col.CompanyBalance] = formatAmount(lTotalCompanyBalance);
            pSection.Rows.Add(newRow(pColumns, lTexts, true));
        }

        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold) {
            // The loop runs over pColumns.Count, so pTexts must have at least that many entries;
            // Col.Count gives 12, matching the 12 built columns.
            var lRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, String.Empty, string.Empty, 0, 30);
            for (var i = 0; i < pColumns.Count; i++) {
                var lReportColumn = pColumns[i];
                // Each cell takes its column's alignment and number format, and pBold applies to
                // every cell in the row.
                lRow.Cells.Add(mBuilder.NewCell(pTexts[i], -1, ReportModel.EntityTypeEnum.None, pBold, false, FontColor, BackColor, 0, 1, lReportColumn.Alignment, lReportColumn.NumberFormat));
            }

            return lRow;
        }

        // ===================================================================== Utils
        private void clearTexts(string[] pTexts) {
            for (var i = 0; i < pTexts.Length; i++) {
                pTexts[i] = "";
            }
        }

        /// <summary>
        /// Integer counts and IDs widen implicitly to double here and are formatted with the
        /// "General" format.
        /// </summary>
        private string formatGeneral(double pValue) {
            return mGeneralFormatter.Format(pValue, CultureInfo.InvariantCulture);
        }

        private string formatDate(DateTime pDate, string pFormat) {
            // Remove any milliseconds, because Excel's date functions completely drops them
            var lDate = new DateTime(pDate.Ticks - pDate.Ticks % TimeSpan.TicksPerSecond, pDate.Kind);
            return lDate.ToString(pFormat, CultureInfo.InvariantCulture);
        }

        private string formatAmount(decimal pAmount) {
            // An exact zero returns the cached zero text.
            if (pAmount == 0) {
                return mZeroAmountText;
            }

            // The decimal is turned into a double through its invariant string, e.g. 1234.5m
            // becomes "1234.5" and then 1234.5d, because the formatter takes a double.
            var lInvariant = pAmount.ToString(CultureInfo.InvariantCulture);
            var lNumber = double.Parse(lInvariant, CultureInfo.InvariantCulture);
            return mCurrencyFormatter.Format(lNumber, CultureInfo.InvariantCulture);
        }

        // ===================================================================== Load data

        private async Task<List<ReservationRow>> loadReservations(DateTime pStartDate, DateTime pEndDate) {
            // Any failure is logged against the active venue and rethrown with the same message,
            // keeping the original exception as the inner exception.
            try {
                using (var DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(getReservationsSql());
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    DB.AddParameter("@IsActive", DbType.Boolean, true, ParameterDirection.Input);
                    // The query excludes reservations whose ReservationStatusID equals this value.
                    DB.AddParameter("@Blocked", DbType.Int32, 5, ParameterDirection.Input);
                    // All rows are read inside the using blocks, so the reader and database
                    // handler are disposed only after the list is complete.
                    using (var Reader = await DB.ExecuteReader(true)) {
                        return await readReservations(DB, Reader);
                    }
                }
            }
            catch (Exception lEx) {
                var lMessage = "The Active Reservations report could not load its reservations.";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, lMessage, lEx);
                throw new Exception(lMessage, lEx);
            }
        }

        /// <summary>
        /// Reader ordinals 0 to 11 must match the column order of the SELECT in getReservationsSql.
        /// </summary>
        private async Task<List<ReservationRow>> readReservations(IDatabase pDB, DbDataReader pReader) {
            var reservations = new List<ReservationRow>();
            while (await pReader.ReadAsync()) {
                reservations.Add(new ReservationRow {
                    ReservationID = await pDB.SQLGetId(pReader, 0),
                    DateArrival = await pDB.SQLGetDateTime(pReader, 1),
                    DateDepart = await pDB.SQLGetDateTime(pReader, 2),
                    Guest = await pDB.SQLGetString(pReader, 3),
                    Adults = await pDB.SQLGetZeroId(pReader, 4),
                    Children = await pDB.SQLGetZeroId(pReader, 5),
                    Account = await pDB.SQLGetString(pReader, 6),
                    GuestBalance = await pDB.SQLGetDecimal(pReader, 7),
                    CompanyBalance = await pDB.SQLGetDecimal(pReader, 8),
                    DateCreated = await pDB.SQLGetDateTime(pReader, 9),
                    UserName = await pDB.SQLGetString(pReader, 10),
                    BusinessSource = await pDB.SQLGetString(pReader, 11)
                });
            }

            return reservations;
        }

        /// <summary>
        /// Contact and account tables are resolved through shared table names, while the other
        /// tables are named directly.
        /// </summary>
        private string getReservationsSql() {
            var lContactTable = SdlCache.GetSharedTableName("SdContacts");
            var lAccountTable = SdlCache.GetSharedTableName("SdAccounts");
            // A reservation overlaps the range when it departs after StartDate and arrives on or
            // before EndDate. For example, with a range of 1 Mar to 31 Mar, a 25 Feb to 3 Mar stay
            // is included, while one departing exactly at StartDate is not. The inner join drops
            // reservations with no matching referral row. OUTER APPLY sums non-cancelled
            // transactions, putting rows without an AccountID into GuestBalance and rows with one
            // into CompanyBalance.
            return $"SELECT R.ReservationID, R.DateArrival, R.DateDepart, (SELECT ISNULL(C.Lastname, '') FROM {lContactTable} C WITH (NOLOCK) WHERE C.ContactID = R.ContactID) AS Guest, CAST(R.Adults AS INT) AS Adults, CAST(R.Child1 + R.Child2 + R.Child3 AS INT) AS Children, (SELECT A.Name FROM {lAccountTable} A WITH (NOLOCK) WHERE A.AccountID = R.Other_AccountID) AS Account, T.GuestBalance, T.CompanyBalance, R.DateCreated, (SELECT ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = R.UserID) AS UserName, F.Name AS BusinessSource FROM SdReservations R WITH (NOLOCK) INNER JOIN SdlReferals F WITH (NOLOCK) ON F.ReferalID = R.ReferalID OUTER APPLY (SELECT SUM(CASE WHEN X.AccountID IS NULL THEN X.Amount END) AS GuestBalance, SUM(CASE WHEN X.AccountID IS NOT NULL THEN X.Amount END) AS CompanyBalance FROM SdTransactions X WITH (NOLOCK) WHERE X.ReservationID = R.ReservationID AND X.Cancel_TransactionID IS NULL) T WHERE R.DateDepart > @StartDate AND R.DateArrival <= @EndDate AND R.IsActive = @IsActive AND R.ReservationStatusID <> @Blocked ORDER BY R.ReservationID";
        }

        /// <summary>
        /// Holds one result row; fields are filled by readReservations from reader ordinals 0 to
        /// 11.
        /// </summary>
        private sealed class ReservationRow {
            public int ReservationID;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public string Guest;
            public int Adults;
            public int Children;
            public string Account;
            public decimal GuestBalance;
            public decimal CompanyBalance;
            public DateTime DateCreated;
            public string UserName;
            public string BusinessSource;
        }

        /// <summary>
        /// Width is in characters, and NumberFormat is passed unchanged to every cell in that
        /// column.
        /// </summary>
        private sealed class ReportColumn {
            public string Header;
            public int Width;
            public XLDrawingHorizontalAlignment Alignment;
            public string NumberFormat;
        }

        /// <summary>
        /// Indexes into the row text array; Count sizes that array and must equal the number of
        /// columns built.
        /// </summary>
        private static class Col {
            public const int Folio = 0;
            public const int Arrival = 1;
            public const int Departure = 2;
            public const int Guest = 3;
            public const int Adults = 4;
            public const int Children = 5;
            public const int BookedBy = 6;
            public const int GuestBalance = 7;
            public const int CompanyBalance = 8;
            public const int UserName = 9;
            public const int BusinessSource = 10;
            public const int DateCreated = 11;

            public const int Count = 12;
        }
    }
}
