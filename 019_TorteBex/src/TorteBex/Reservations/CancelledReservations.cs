/*
 * Produces the Cancelled Reservations report: inactive, non-conference-room, non-conference
 * reservations whose cancel date falls in the period and whose status is not Blocked, with guest,
 * pax, balances, cancelling user and reason, followed by a blank row and a bold totals row.
 * CancelledReservationsReport must set the currency formatter and zero-amount text before any row
 * is formatted, because formatAmount reads both. loadReservations reads the whole result into
 * ReservationRow objects before the connection is disposed, and addReservationRows then formats
 * them through ExcelNumberFormat and the ClosedXML helper while summing the balances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;

namespace TorteBex.Reservations
{
    public class CancelledReservations
    {
        private const string Header = "Cancelled Reservations";

        private const string FontColor = "Black";
        private const string BackColor = "Transparent";

        /// <summary>
        /// Empty format placed on text columns and passed to GetCellText; folio and pax numbers use
        /// mGeneralFormatter instead.
        /// </summary>
        private const string GeneralFormat = "";
        private const string DateFormat = "dd/MM/yyyy";
        private const string DateTimeFormat = "dd/MM/yyyy HH:mm:ss";

        /// <summary>
        /// Serves as the Guest column heading and as the Booked By text when a reservation has no
        /// account name.
        /// </summary>
        private const string NoAccountText = "Guest";
        private const string TotalsText = "Totals:";

        /// <summary>
        /// Widths are in characters, so the 35-character Reason column becomes 315 pixels.
        /// </summary>
        private const int PixelsPerCharacter = 9;

        private readonly ReportBuilder mBuilder = new ReportBuilder();
        /// <summary>
        /// Excel General formatter for the folio, adult and child counts.
        /// </summary>
        private readonly ExcelNumberFormat.NumberFormat mGeneralFormatter =
            new ExcelNumberFormat.NumberFormat("General");

        /// <summary>
        /// Built from the active venue's currency symbol on each report run; null before
        /// CancelledReservationsReport first runs, so formatAmount must not be called earlier.
        /// </summary>
        private ExcelNumberFormat.NumberFormat mCurrencyFormatter;
        /// <summary>
        /// Zero formatted once with the currency format; formatAmount returns it for zero amounts.
        /// </summary>
        private string mZeroAmountText;

        /// <summary>
        /// Dates are compared inclusively at both ends in the SQL. Currency setup comes first, then
        /// columns, then rows from the loaded reservations.
        /// </summary>
        public async Task<ReportModel> CancelledReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            var description = new List<string>
            {
                Header,
                "This report generates a list of all cancelled reservations where the reservation cancelation date " +
                    "falls between the user specified time period.",
                "Start & End dates are inclusive.",
                "All the reservations details are included in the report, such as guests name, pax, guest balance, " +
                    "reason for cancellation, arrival/departure dates and date reservation was cancelled on."
            };

            var currencyFormat = ClosedXML.BuildCurrencyFormat(GarletorCache.ActiveVenue.CurrencySymbol);
            mCurrencyFormatter = new ExcelNumberFormat.NumberFormat(currencyFormat);
            mZeroAmountText = mCurrencyFormatter.Format(0d, System.Globalization.CultureInfo.InvariantCulture);

            var columns = buildColumns(currencyFormat);
            var section = mBuilder.NewSection();
            addColumns(section, columns);

            var reservations = await loadReservations(pStartDate, pEndDate);
            // Only its GetCellText is used here, to format the free-text cells.
            var excel = new ClosedXML(Header);

            addReservationRows(section, columns, reservations, excel);

            var reportModel = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate, false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString(DateTimeFormat),
                HideDefaultPage = false
            };
            reportModel.AddSection(section);
            return reportModel;
        }

        /// <summary>
        /// Cell positions within a row; buildColumns must list columns in this order and Count must
        /// equal its length, since newRow reads pTexts by column index.
        /// </summary>
        private static class Col
        {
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
            public const int DateCancelled = 10;
            public const int Reason = 11;
            public const int BusinessSource = 12;
            public const int DateCreated = 13;
            public const int Count = 14;
        }

        /// <summary>
        /// One column's heading, width in characters, alignment and cell number format.
        /// </summary>
        private sealed class ReportColumn
        {
            public string Header;
            public int Width;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
            public string NumberFormat;
        }

        /// <summary>
        /// One query row, held so the connection can be closed before formatting starts.
        /// </summary>
        private sealed class ReservationRow
        {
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
            public DateTime CancelDate;
            public string CancelReason;
        }

        /// <summary>
        /// Order must match Col. The two balance columns take the venue currency format passed in;
        /// date columns carry date formats although formatDate already writes their text.
        /// </summary>
        private List<ReportColumn> buildColumns(string pCurrencyFormat)
        {
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var center = ReportBuilder.XLDrawingHorizontalAlignment.center;
            var right = ReportBuilder.XLDrawingHorizontalAlignment.right;

            return new List<ReportColumn>
            {
                newColumn("Folio", 8, left, GeneralFormat),
                newColumn("Arrival", 11, left, DateFormat),
                newColumn("Departure", 11, left, DateFormat),
                newColumn(NoAccountText, 20, left, GeneralFormat),
                newColumn("Adults", 8, center, GeneralFormat),
                newColumn("Children", 10, center, GeneralFormat),
                newColumn("Booked By", 20, left, GeneralFormat),
                newColumn("Guest Balance", 14, right, pCurrencyFormat),
                newColumn("Company Balance", 17, right, pCurrencyFormat),
                newColumn("Username", 20, left, GeneralFormat),
                newColumn("Date Cancelled", 17, left, DateFormat),
                newColumn("Reason", 35, left, GeneralFormat),
                newColumn("Business Source", 13, left, GeneralFormat),
                newColumn("Date Created", 18, left, DateTimeFormat)
            };
        }

        private ReportColumn newColumn(
            string pHeader, int pWidth, ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat)
        {
            return new ReportColumn
            {
                Header = pHeader,
                Width = pWidth,
                Alignment = pAlignment,
                NumberFormat = pNumberFormat
            };
        }

        /// <summary>
        /// Adds one sticky header per definition in list order, so header positions line up with
        /// cell positions in every row.
        /// </summary>
        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
        {
            foreach (var column in pColumns)
            {
                var reportColumn = mBuilder.NewColumn(
                    column.Header, true, false, FontColor, BackColor,
                    0, 0, column.Width * PixelsPerCharacter, 1, column.Alignment, new List<int>());
                reportColumn.Style.Sticky = true;
                pSection.Columns.Add(reportColumn);
            }
        }

        /// <summary>
        /// One text array is reused; each reservation overwrites all fourteen slots. After the loop
        /// the array is cleared and added as a blank spacer row, then only Booked By and the two
        /// balance cells are set for the bold totals row. Totals add the unformatted decimals, so
        /// with no reservations the report is the spacer plus a totals row of zero amounts.
        /// </summary>
        private void addReservationRows(ReportModel.Section pSection, List<ReportColumn> pColumns,
            List<ReservationRow> pReservations, ClosedXML pExcel)
        {
            var texts = new string[Col.Count];
            var totalGuestBalance = 0m;
            var totalCompanyBalance = 0m;

            foreach (var reservation in pReservations)
            {
                texts[Col.Folio] = formatGeneral(reservation.ReservationID);
                texts[Col.Arrival] = formatDate(reservation.DateArrival, DateFormat);
                texts[Col.Departure] = formatDate(reservation.DateDepart, DateFormat);
                texts[Col.Guest] = pExcel.GetCellText(reservation.Guest, GeneralFormat);
                texts[Col.Adults] = formatGeneral(reservation.Adults);
                texts[Col.Children] = formatGeneral(reservation.Children);
                // A null, empty or whitespace account name shows as Guest.
                texts[Col.BookedBy] =
                    pExcel.GetCellText(string.IsNullOrWhiteSpace(reservation.Account) ? NoAccountText : reservation.Account, GeneralFormat);
                texts[Col.GuestBalance] = formatAmount(reservation.GuestBalance);
                texts[Col.CompanyBalance] = formatAmount(reservation.CompanyBalance);
                texts[Col.UserName] = pExcel.GetCellText(reservation.UserName, GeneralFormat);
                texts[Col.DateCancelled] = formatDate(reservation.CancelDate, DateFormat);
                texts[Col.Reason] = pExcel.GetCellText(reservation.CancelReason, GeneralFormat);
                texts[Col.BusinessSource] = pExcel.GetCellText(reservation.BusinessSource, GeneralFormat);
                // Date Created keeps the time of day, while the other date cells show the date
                // only.
                texts[Col.DateCreated] = formatDate(reservation.DateCreated, DateTimeFormat);

                pSection.Rows.Add(newRow(pColumns, texts, false));
                totalGuestBalance += reservation.GuestBalance;
                totalCompanyBalance += reservation.CompanyBalance;
            }

            clearTexts(texts);
            // The spacer row receives its own strings, so filling the totals texts afterwards
            // leaves it blank.
            pSection.Rows.Add(newRow(pColumns, texts, false));

            texts[Col.BookedBy] = TotalsText;
            texts[Col.GuestBalance] = formatAmount(totalGuestBalance);
            texts[Col.CompanyBalance] = formatAmount(totalCompanyBalance);
            pSection.Rows.Add(newRow(pColumns, texts, true));
        }

        /// <summary>
        /// Adds one cell per column from the same index of pTexts, with that column's alignment and
        /// number format; bold comes only from pBold, so it applies to the whole row.
        /// </summary>
        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
        {
            var row = mBuilder.NewRow(-1, (ReportModel.EntityTypeEnum) (-1), false, false, "", "", 0, 30);

            for (int index = 0; index < pColumns.Count; index++)
            {
                var column = pColumns[index];
                row.Cells.Add(mBuilder.NewCell(
                    pTexts[index], -1, (ReportModel.EntityTypeEnum) (-1), pBold, false,
                    FontColor, BackColor, 0, 1, column.Alignment, column.NumberFormat, "", false));
            }

            return row;
        }

        private void clearTexts(string[] pTexts)
        {
            for (int index = 0; index < pTexts.Length; index++)
            {
                pTexts[index] = "";
            }
        }

        /// <summary>
        /// Int values are widened to double and formatted with the General format under the
        /// invariant culture, so a folio of 1042 gives 1042.
        /// </summary>
        private string formatGeneral(double pValue)
        {
            return mGeneralFormatter.Format(pValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops sub-second precision by subtracting the remainder of Ticks modulo 10,000,000, one
        /// second, keeping Kind; for example 10:15:30.750 becomes 10:15:30.000. The result is then
        /// written with the invariant culture.
        /// </summary>
        private string formatDate(DateTime pDate, string pFormat)
        {
            var ticks = pDate.Ticks - pDate.Ticks % 10000000;
            var date = new DateTime(ticks, pDate.Kind);
            return date.ToString(pFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Non-zero amounts go from decimal to invariant text to double, so -125.5m becomes the
        /// double -125.5 and is formatted with the venue currency format.
        /// </summary>
        private string formatAmount(decimal pAmount)
        {
            if (pAmount == decimal.Zero)
            {
                return mZeroAmountText;
            }

            return mCurrencyFormatter.Format(
                double.Parse(pAmount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Binds the period, false for the three flag comparisons and the Blocked status id, then
        /// reads all rows before the connection is disposed. Any failure is logged for the active
        /// venue and rethrown wrapped with the same message, so no report is built.
        /// </summary>
        private async Task<List<ReservationRow>> loadReservations(DateTime pStartDate, DateTime pEndDate)
        {
            const string logMessage = "The Cancelled Reservations report could not load its reservations.";

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(getReservationsSql(), null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@Blocked", DbType.Int32, (int)ReservationStatusEnum.Blocked,
                        ParameterDirection.Input);

                    using (var reader = await DB.ExecuteReader(true))
                    {
                        return await readReservations(DB, reader);
                    }
                }
            }
            catch (Exception pExc)
            {
                var message = logMessage;
                CustomLogger.CreateLog(
                    GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Report, message, pExc, false, LordaliaLogCategory.CommandApplication);
                throw new Exception(message, pExc);
            }
        }

        /// <summary>
        /// Reads by ordinal in the select-list order of getReservationsSql, so changing that list
        /// means changing these indexes. Balances can arrive as NULL, because SUM over no matching
        /// transactions gives NULL, so their values then depend on SQLGetDecimal.
        /// </summary>
        private async Task<List<ReservationRow>> readReservations(IDatabase pDB, System.Data.Common.DbDataReader pReader)
        {
            var reservations = new List<ReservationRow>();

            while (await pReader.ReadAsync())
            {
                reservations.Add(new ReservationRow
                {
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
                    BusinessSource = await pDB.SQLGetString(pReader, 11),
                    CancelDate = await pDB.SQLGetDateTime(pReader, 12),
                    CancelReason = await pDB.SQLGetString(pReader, 13)
                });
            }

            return reservations;
        }

        /// <summary>
        /// Contacts and accounts use shared table names from GarletorCache, other tables fixed
        /// names. Guest is the contact's last name, Children adds three child counts and UserName
        /// is the cancelling user's last then first name. OUTER APPLY sums non-cancelled
        /// transactions per reservation into a guest balance where AccountID is null and a company
        /// balance otherwise. The inner join on GarletorReferals keeps only reservations with a
        /// matching referal.
        /// </summary>
        private string getReservationsSql()
        {
            var contactsTable = GarletorCache.GetSharedTableName("SdContacts");
            var accountsTable = GarletorCache.GetSharedTableName("SdAccounts");

            return
                "SELECT R.ReservationID, R.DateArrival, R.DateDepart, " +
                    "(SELECT ISNULL(C.Lastname, '') FROM " + contactsTable + " C WITH (NOLOCK) " +
                        "WHERE C.ContactID = R.ContactID) AS Guest, " +
                    "CAST(R.Adults AS INT) AS Adults, CAST(R.Child1 + R.Child2 + R.Child3 AS INT) AS Children, " +
                    "(SELECT A.Name FROM " + accountsTable + " A WITH (NOLOCK) WHERE A.AccountID = R.Other_AccountID) AS Account, " +
                    "T.GuestBalance, T.CompanyBalance, R.DateCreated, " +
                    "(SELECT ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = R.Cancel_UserID) AS UserName, " +
                    "F.Name AS BusinessSource, R.CancelDate, R.CancelReason " +
                "FROM SdReservations R WITH (NOLOCK) " +
                    "INNER JOIN GarletorReferals F WITH (NOLOCK) ON F.ReferalID = R.ReferalID " +
                    "OUTER APPLY (SELECT SUM(CASE WHEN X.AccountID IS NULL THEN X.Amount END) AS GuestBalance, " +
                        "SUM(CASE WHEN X.AccountID IS NOT NULL THEN X.Amount END) AS CompanyBalance " +
                        "FROM SdTransactions X WITH (NOLOCK) WHERE X.ReservationID = R.ReservationID AND X.Cancel_TransactionID IS NULL) T " +
                "WHERE R.CancelDate >= @StartDate AND R.CancelDate <= @EndDate " +
                    "AND R.IsActive = @False AND R.IsConfRoom = @False AND R.IsConference = @False " +
                    "AND R.ReservationStatusID <> @Blocked " +
                "ORDER BY R.ReservationID";
        }
    }
}
