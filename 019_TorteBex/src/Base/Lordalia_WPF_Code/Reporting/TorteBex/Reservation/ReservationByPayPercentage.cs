/*
 * Builds a Payment Percentage report model for reservations whose stay falls wholly within the
 * chosen dates. The public method sets up the currency formatter and defines the column list,
 * recording in a ColumnIndexes object where the computed money, percentage and label columns land.
 * It adds those columns to one section, then runs one SQL batch and turns each result row into a
 * report row. Charges and payments are summed as rows are read and written out as a final totals
 * row. Conference charges get a column and count toward the percentage only when the caller asks
 * for them.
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
    /// <summary>
    /// An instance keeps its cell-text cache and the currency formatter set by the last report it
    /// built.
    /// </summary>
    public class ReservationByPayPercentage
    {
        private readonly ReportBuilder mBuilder = new ReportBuilder();
        /// <summary>
        /// Turns raw text into cell text for a given number format; its results are memoised in
        /// mCellTexts.
        /// </summary>
        private readonly ClosedXML mCellText = ClosedXML.CreateCellTextFormatter();
        private readonly NumberFormat mPercentFormatter = new NumberFormat("0.00%");
        /// <summary>
        /// Cache of formatted cell texts keyed by number format and raw text joined by a unit
        /// separator; it only grows for the life of the instance.
        /// </summary>
        private readonly Dictionary<string, string> mCellTexts = new Dictionary
            <string, string>();
        /// <summary>
        /// Not readonly because it depends on the active venue's currency symbol; it is assigned at
        /// the start of each report and must be set before formatAmount runs.
        /// </summary>
        private NumberFormat mCurrencyFormatter;
        private const string Header = "Payment Percentage";
        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        private const string NoFormat = "";
        private const string TextFormat = "@";
        private const string DateFormat = "dd/MM/yyyy";
        private const string PercentFormat = "0.00%";
        private const string NoAccountText = "< Guest >";
        /// <summary>
        /// Reservations whose contact has this last name are left out of the report.
        /// </summary>
        private const string OutOfServiceLastName = "Out of Service";
        private const string TotalText = "Total";
        /// <summary>
        /// Column widths are given in characters and multiplied by this to get pixels, so a width
        /// of 8 becomes 72.
        /// </summary>
        private const int PixelsPerCharacter = 9;

        // Generates this report as requested by the user.

        public async Task<ReportModel> ReservationByPayPercentageReport(DateTime pStartDate, DateTime pEndDate,
            bool mInclConfRes)
        {
            var description = new List<string>
            {
                Header,
                "This report lists all reservations with payment percentage dates specified by the user."
            };
            // The currency format comes from the active venue's symbol and serves both as the
            // money columns' number format and to build mCurrencyFormatter.
            string currencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);

            // Assigned here, before any rows are added, because fillTexts and the totals row
            // format amounts through this field.
            mCurrencyFormatter = new NumberFormat(currencyFormat);

            // buildColumns fills these indexes, and fillTexts and the totals code later use them
            // to place computed values.
            var columnIndexes = new ColumnIndexes();
            List<ReportColumn> columns = buildColumns(mInclConfRes, currencyFormat, columnIndexes);
            ReportModel.Section section = mBuilder.NewSection();

            addColumns(section, columns);
            // Rows are added only after the columns, and addReservationRows appends the totals row
            // last.
            await addReservationRows(section, columns, columnIndexes, pStartDate, pEndDate, mInclConfRes);

            var report = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate)
            {
                DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"),
                HideDefaultPage = false
            };

            report.AddSection(section);
            return report;
        }

        // Defines what columns this report has.

        private List<ReportColumn> buildColumns(bool pIncludeConference, string pCurrencyFormat,
            ColumnIndexes pColumnIndexes)
        {
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var center = ReportBuilder.XLDrawingHorizontalAlignment.center;
            var right = ReportBuilder.XLDrawingHorizontalAlignment.right;
            var columns = new List<ReportColumn>();

            // Each special column records columns.Count just before it is added, which is its
            // zero-based position; Folio is always 0.
            pColumnIndexes.Folio = columns.Count;
            // Computed columns have no direct source field; fillTexts fills them from named reader
            // ordinals.
            columns.Add(newColumn(Field.Computed, "Folio", 8, left, NoFormat));

            // For non-computed columns the source field is the ordinal of that value in the report
            // query's SELECT list, so the Field constants must match the query's column order.
            columns.Add(newColumn(Field.Room, "Room", 8, left, NoFormat));
            columns.Add(newColumn(Field.RoomType, "Room Type", 10, left, NoFormat));
            columns.Add(newColumn(Field.BookedBy, "Booked By", 15, left, TextFormat));
            columns.Add(newColumn(Field.PayResponsibility, "Pay Responsebility", 15, left, NoFormat));
            columns.Add(newColumn(Field.Guest, "Guest", 20, left, NoFormat));
            columns.Add(newColumn(Field.Group, "Group", 15, left, NoFormat));
            columns.Add(newColumn(Field.Rooms, "Number of rooms", 12, center, NoFormat));

            columns.Add(newColumn(Field.DateCreated, "Created", 15, left, DateFormat));
            columns.Add(newColumn(Field.DateArrival, "Arrival", 13, left, DateFormat));
            columns.Add(newColumn(Field.DateDepart, "Departure", 13, left, DateFormat));

            // The totals row puts its Total label in the Pax column, so TotalLabel points here.
            pColumnIndexes.TotalLabel = columns.Count;
            columns.Add(newColumn(Field.Pax, "Pax", 8, center, NoFormat));

            pColumnIndexes.Accommodation = columns.Count;
            columns.Add(newColumn(Field.Computed, "Accom Charge", 13, right, pCurrencyFormat));

            // Including conference adds one column, which shifts Payment, Percentage and Remarks
            // one place to the right; otherwise Conference stays -1.
            if (pIncludeConference)
            {
                pColumnIndexes.Conference = columns.Count;
                columns.Add(newColumn(Field.Computed, "Conference Charge", 15, right, pCurrencyFormat));
            }

            pColumnIndexes.Payment = columns.Count;
            columns.Add(newColumn(Field.Computed, "Payment", 13, right, pCurrencyFormat));

            pColumnIndexes.Percentage = columns.Count;
            columns.Add(newColumn(Field.Computed, "Payment %", 10, right, PercentFormat));

            pColumnIndexes.Remarks = columns.Count;
            columns.Add(newColumn(Field.Remarks, "Remarks", 30, left, NoFormat));

            return columns;
        }

        // Creates and returns a new column definition.

        private ReportColumn newColumn(int pSourceField, string pHeader, int pWidth,
            ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat)
        {
            // Width is converted from characters to pixels here, e.g. 13 characters becomes 117
            // pixels.
            return new ReportColumn
            {
                SourceField = pSourceField,
                Header = pHeader,
                Width = pWidth * PixelsPerCharacter,
                Alignment = pAlignment,
                NumberFormat = pNumberFormat
            };
        }

        // Adds a number of report columns to the specified section as defined by the specified controls.

        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
        {
            foreach (ReportColumn column in pColumns)
            {
                // The header takes the stored pixel width and alignment; the number format is not
                // given here and is applied to each cell in newRow.
                ReportModel.Column newColumn = mBuilder.NewColumn(column.Header, true, false, FontColor, BackColor,
                    0, 0, column.Width, 1, column.Alignment, new List<int>());

                newColumn.Style.Sticky = true;
                pSection.Columns.Add(newColumn);
            }
        }

        // Loads data for this report from the user selected dates and adds some rows to the specified report section.

        private async Task addReservationRows(ReportModel.Section pSection, List<ReportColumn> pColumns,
            ColumnIndexes pColumnIndexes, DateTime pStartDate, DateTime pEndDate, bool pIncludeConference)
        {
            // One text array is reused for every data row; fillTexts overwrites each slot on each
            // row, and cells receive the string references, so earlier rows keep their values.
            var texts = new string[pColumns.Count];
            // Totals are summed from the same parsed values that each row displays.
            double totalAccommodation = 0;
            double totalConference = 0;
            double totalPayments = 0;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The batch's final SELECT returns columns in Field order; per reservation it
                    // sums uncancelled transactions into accommodation (type @Accommodation or
                    // carrying a levy), conference (type @Conference) and payment totals, with
                    // missing sums becoming 0, and for a charge-master group head counts the rooms
                    // and adds the pax of all reservations pointing at it.
                    DB.CreateCommand(getReportSql(pIncludeConference));
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    // Boolean and byte constants are passed as parameters; @Accommodation and
                    // @Conference are compared with the product type's type code.
                    DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
                    DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@OutOfService", DbType.String, OutOfServiceLastName, ParameterDirection.Input);
                    DB.AddParameter("@NoAccount", DbType.String, NoAccountText, ParameterDirection.Input);
                    DB.AddParameter("@Accommodation", DbType.Byte, (byte)0,
                        ParameterDirection.Input);
                    DB.AddParameter("@Conference", DbType.Byte, (byte)2, ParameterDirection.Input);

                    // The reader's first result set is the final SELECT, since SET NOCOUNT ON and
                    // the temporary-table statements return no result set.
                    using (DbDataReader reader = await DB.ExecuteReader(true))
                    {
                        while (await reader.ReadAsync())
                        {
                            double accommodation;
                            double conference;
                            double payments;

                            // fillTexts writes this row's texts and hands back the numeric charges
                            // and payments so they can be added to the totals.
                            fillTexts(texts, pColumns, reader, pColumnIndexes, pIncludeConference,
                                out accommodation, out conference, out payments);

                            pSection.Rows.Add(newRow(pColumns, texts, false));

                            totalAccommodation += accommodation;
                            totalConference += conference;
                            totalPayments += payments;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure while querying or reading is logged against the active venue and
                // rethrown wrapped with this message, so no totals row is added.
                string description = "The Payment Percentage report could not load its reservations.";

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReportError, description, exception);
                throw new Exception(description, exception);
            }

            // Blank every slot first so the totals row shows only the label, amounts and
            // percentage, not leftovers from the last data row.
            clearTexts(texts);
            texts[pColumnIndexes.TotalLabel] = TotalText;
            texts[pColumnIndexes.Accommodation] = formatAmount(totalAccommodation);

            if (pIncludeConference)
            {
                texts[pColumnIndexes.Conference] = formatAmount(totalConference);
            }

            texts[pColumnIndexes.Payment] = formatAmount(totalPayments);

            // Same charge base as the rows: accommodation plus conference when conference is
            // included, otherwise accommodation only.
            texts[pColumnIndexes.Percentage] = formatTotalPercentage(totalPayments,
                pIncludeConference ? totalConference + totalAccommodation : totalAccommodation);

            // Only the totals row passes true, which newRow hands to every cell as its bold flag.
            pSection.Rows.Add(newRow(pColumns, texts, true));
        }

        // Fills the specified array of texts using the specified source data reader and column indexes.

        private void fillTexts(string[] pTexts, List<ReportColumn> pColumns, DbDataReader pReader,
            ColumnIndexes pColumnIndexes, bool pIncludeConference, out double pAccommodation, out double pConference,
            out double pPayments)
        {
            // Every column with a real source field is read by its ordinal and turned into cached
            // cell text using that column's number format.
            for (int column = 0; column < pColumns.Count; column++)
            {
                ReportColumn reportColumn = pColumns[column];

                if (reportColumn.SourceField != Field.Computed)
                {
                    pTexts[column] = getCellText(DBUtils.SQLObjectGetString(pReader.GetValue(reportColumn.SourceField)),
                        reportColumn);
                }
            }

            // The folio number is the reservation ID read from ordinal 0 and written with
            // invariant culture.
            pTexts[pColumnIndexes.Folio] = DBUtils.SQLObjectGetId(pReader.GetValue(Field.ReservationID)).ToString(
                CultureInfo.InvariantCulture);
            pAccommodation = toDouble(DBUtils.SQLObjectGetDecimal(pReader.GetValue(Field.Accommodation)));
            pTexts[pColumnIndexes.Accommodation] = formatAmount(pAccommodation);
            // Conference defaults to 0 so that, when excluded, it adds nothing to the row's
            // charges or the running total even though the query still returns that value.
            pConference = 0;

            if (pIncludeConference)
            {
                pConference = toDouble(DBUtils.SQLObjectGetDecimal(pReader.GetValue(Field.Conference)));
                pTexts[pColumnIndexes.Conference] = formatAmount(pConference);
            }

            pPayments = toDouble(DBUtils.SQLObjectGetDecimal(pReader.GetValue(Field.Payments)));
            pTexts[pColumnIndexes.Payment] = formatAmount(pPayments);

            // Example: accommodation 1000, conference 500 and payments -750 with conference
            // included gives -750 / 1500 * -1 = 0.5, shown as 50.00%.
            pTexts[pColumnIndexes.Percentage] = formatRowPercentage(pPayments,
                pIncludeConference ? pConference + pAccommodation : pAccommodation);
        }

        // Returns the specified payment and total charge values formatted as a percentage,
        // or an empty string if the charge value is zero.

        private string formatRowPercentage(double pPayments, double pCharges)
        {
            // A row with no charges gets an empty percentage cell instead of a division by zero.
            if (pCharges == 0)
            {
                return NoFormat;
            }

            // The quotient is negated, so payments and charges of opposite sign give a positive
            // percentage.
            return formatPercentage(pPayments / pCharges * -1);
        }

        // Returns the specified payment and total charge values formatted as a percentage.

        private string formatTotalPercentage(double pPayments, double pCharges)
        {
            // Unlike a single row, the totals row always shows a percentage, 0.00% when there are
            // no charges.
            if (pCharges == 0)
            {
                return formatPercentage(0);
            }

            return formatPercentage(pPayments / pCharges * -1);
        }

        // Returns the specified value formatted as a percentage.

        private string formatPercentage(double pValue)
        {
            // Comparing with 0 is also true for negative zero, which arises when zero payments are
            // negated (0 / 1000 * -1 = -0); returning the literal 0 passes plain zero on instead.
            double value = pValue == 0 ? 0 : pValue;

            return mPercentFormatter.Format(value, CultureInfo.InvariantCulture);
        }

        // Returns the specified value formatted as currency.

        private string formatAmount(double pAmount)
        {
            // Uses the formatter built from the venue's currency symbol; the field is null until
            // the public report method has run.
            return mCurrencyFormatter.Format(pAmount, CultureInfo.InvariantCulture);
        }

        // Converts the specified decimal to a double.

        private double toDouble(decimal pAmount)
        {
            // The decimal is converted by writing it out and parsing it back with invariant
            // culture, e.g. 1234.50m becomes the double 1234.5.
            return double.Parse(pAmount.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        // Creates and returns a new report model row from the specified column definitions and texts.

        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
        {
            ReportModel.Row row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);

            // Each cell takes its alignment and number format from the matching column definition,
            // so pTexts must hold one entry per column.
            for (int c = 0; c < pColumns.Count; c++)
            {
                ReportColumn column = pColumns[c];

                row.Cells.Add(mBuilder.NewCell(pTexts[c], -1, ReportModel.EntityTypeEnum.None, pBold, false, FontColor,
                    BackColor, 0, 1, column.Alignment, column.NumberFormat, "", false));
            }

            return row;
        }

        // Clears the specified texts.

        private void clearTexts(string[] pTexts)
        {
            for (int c = 0; c < pTexts.Length; c++)
            {
                pTexts[c] = NoFormat;
            }
        }

        // Returns the specified raw text formatted for use in this report, using
        // this report's internal cache and into that cache if specified text has
        // not been previously formatted.

        private string getCellText(string pText, ReportColumn pColumn)
        {
            // The separator keeps different pairs apart: format "@" with text "x" and format ""
            // with text "@x" would both give "@x" without it.
            var cacheKey = pColumn.NumberFormat + "\u001F" + pText;
            string result;

            if (!mCellTexts.TryGetValue(cacheKey, out result))
            {
                // Only the first occurrence of a format and text pair is formatted; later ones
                // reuse the cached result.
                result = mCellText.GetCellText(pText, pColumn.NumberFormat);
                mCellTexts.Add(cacheKey, result);
            }

            return result;
        }

        // Returns the SQL query used to load data for this report.

        private string getReportSql(bool pIncludeConference)
        {
            // Contact and account tables are resolved through the shared-table name lookup, while
            // reservation, transaction and product tables are named directly.
            string contacts = SdlCache.GetSharedTableName("SdContacts");
            string accounts = SdlCache.GetSharedTableName("SdAccounts");

            // The batch first collects qualifying IDs into #Res: active stays arriving on or after
            // the start and departing on or before the end, not conference rooms and not for the
            // out-of-service contact. Grouped reservations qualify only as charge-master group
            // heads or when they are not charge masters, and conference-linked group members other
            // than the head are dropped. Conference reservations are dropped entirely when
            // conference is excluded.
            return
                "SET NOCOUNT ON; " +
                "CREATE TABLE #Res (ReservationID INT NOT NULL PRIMARY KEY); " +
                "INSERT INTO #Res (ReservationID) " +
                    "SELECT R.ReservationID " +
                    "FROM SdReservations R WITH (NOLOCK) " +
                    "INNER JOIN " + contacts + " C1 WITH (NOLOCK) ON C1.ContactID = R.ContactID " +
                    "WHERE R.DateArrival >= @StartDate AND R.DateDepart <= @EndDate AND R.IsActive = @True " +
                        "AND R.IsConfRoom = @False AND C1.Lastname != @OutOfService " +
                        "AND (R.Group_ReservationID IS NULL OR (R.ReservationID = R.Group_ReservationID " +
                            "AND R.ChargeMaster = @True) OR R.ChargeMaster = @False) " +
                        "AND (R.Conf_ReservationID IS NULL OR R.Group_ReservationID IS NULL " +
                            "OR R.ReservationID = R.Group_ReservationID)" + (pIncludeConference
                        ? "" : " AND R.IsConference = @False") + "; " +
                "SELECT R.ReservationID, P.Name, " +
                    "CASE WHEN R.IsConference = @True THEN R.GroupName ELSE PT.Description END, " +
                    "ISNULL((SELECT A.Name FROM " + accounts + " A WITH (NOLOCK) " +
                        "WHERE A.AccountID = R.Other_AccountID), @NoAccount), " +
                    "ISNULL((SELECT A.Name FROM " + accounts + " A WITH (NOLOCK) " +
                        "WHERE A.AccountID = R.Agent_AccountID), @NoAccount), " +
                    "C1.FirstName + ' ' + C1.LastName, R.GroupName, " +
                    "CASE WHEN R.Group_ReservationID = R.ReservationID AND R.ChargeMaster = @True " +
                        "THEN G.Rooms ELSE 1 END, R.DateCreated, R.DateArrival, R.DateDepart, " +
                    "CASE WHEN R.ChargeMaster = @True AND R.Group_ReservationID IS NOT NULL " +
                        "THEN G.Pax ELSE (R.Adults + R.Child1 + R.Child2 + R.Child3) END, " +
                    "ISNULL(T.Accom, 0), ISNULL(T.Conf, 0), ISNULL(T.Payments, 0), R.Remarks " +
                    "FROM #Res S " +
                    "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = S.ReservationID " +
                    "INNER JOIN " + contacts + " C1 WITH (NOLOCK) ON C1.ContactID = R.ContactID " +
                    "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID " +
                    "LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID " +
                    "LEFT JOIN (SELECT X.ReservationID, " +
                            "SUM(CASE WHEN X.PaymentTypeID IS NULL AND X.ExpenseTypeID IS NULL " +
                                "AND (XT.ProductTypeType = @Accommodation OR X.LevyID IS NOT NULL) " +
                                "THEN X.Amount END) AS Accom, " +
                            "SUM(CASE WHEN X.PaymentTypeID IS NULL AND X.ExpenseTypeID IS NULL " +
                                "AND XT.ProductTypeType = @Conference THEN X.Amount END) AS Conf, " +
                            "SUM(CASE WHEN X.PaymentTypeID IS NOT NULL THEN X.Amount END) AS Payments " +
                            "FROM #Res S2 " +
                            "INNER JOIN SdTransactions X WITH (NOLOCK) ON X.ReservationID = S2.ReservationID " +
                            "LEFT JOIN SdlProducts XP WITH (NOLOCK) ON XP.ProductID = X.ProductID " +
                            "LEFT JOIN SdlProductTypes XT WITH (NOLOCK) ON XT.ProductTypeID = XP.ProductTypeID " +
                            "WHERE X.Cancel_TransactionID IS NULL " +
                            "GROUP BY X.ReservationID) T ON T.ReservationID = R.ReservationID " +
                    "LEFT JOIN (SELECT X.Group_ReservationID, COUNT(*) AS Rooms, " +
                            "SUM(X.Adults + X.Child1 + X.Child2 + X.Child3) AS Pax " +
                            "FROM #Res S3 " +
                            "INNER JOIN SdReservations M WITH (NOLOCK) ON M.ReservationID = S3.ReservationID " +
                            "INNER JOIN SdReservations X WITH (NOLOCK) ON X.Group_ReservationID = M.ReservationID " +
                            "WHERE M.ChargeMaster = @True AND M.Group_ReservationID = M.ReservationID " +
                            "GROUP BY X.Group_ReservationID) G ON G.Group_ReservationID = R.ReservationID " +
                    "ORDER BY R.ReservationID; " +
                "DROP TABLE #Res;";
        }

        // Defines properties that are used to define this report's columns.

        private sealed class ReportColumn
        {
            /// <summary>
            /// For data columns, the ordinal to read from the query; Field.Computed for columns
            /// filled in code.
            /// </summary>
            public int SourceField;
            public string Header;
            /// <summary>
            /// Width in pixels, already multiplied by PixelsPerCharacter.
            /// </summary>
            public int Width;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
            /// <summary>
            /// Format used both when building cell text and on the cell itself; empty means no
            /// format.
            /// </summary>
            public string NumberFormat;
        }

        // Keeps the representative column indexes of special columns.

        private sealed class ColumnIndexes
        {
            /// <summary>
            /// Every index starts at -1 and is set by buildColumns; Conference stays -1 when
            /// conference charges are excluded and is only read when they are included.
            /// </summary>
            public int Folio = -1;
            public int Accommodation = -1;
            public int Conference = -1;
            public int Payment = -1;
            public int Percentage = -1;
            public int TotalLabel = -1;
            public int Remarks = -1;
        }

        // Enumerates the values of a ReportColumn's SourceField.

        private static class Field
        {
            /// <summary>
            /// Marks columns that the query does not feed directly.
            /// </summary>
            public const int Computed = -1;
            /// <summary>
            /// The other values are ordinals in the report query's SELECT list; ReservationID and
            /// the three amount ordinals are read by fillTexts directly, not through a column's
            /// SourceField.
            /// </summary>
            public const int ReservationID = 0;
            public const int Room = 1;
            public const int RoomType = 2;
            public const int BookedBy = 3;
            public const int PayResponsibility = 4;
            public const int Guest = 5;
            public const int Group = 6;
            public const int Rooms = 7;
            public const int DateCreated = 8;
            public const int DateArrival = 9;
            public const int DateDepart = 10;
            public const int Pax = 11;
            public const int Accommodation = 12;
            public const int Conference = 13;
            public const int Payments = 14;
            public const int Remarks = 15;
        }
    }
}
