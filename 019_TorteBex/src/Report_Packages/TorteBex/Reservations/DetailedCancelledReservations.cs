/*
 * Builds a two-page Excel report of the active venue's reservations that are no longer active,
 * together with the transactions tied to them. The public entry point reads currency settings from
 * the venue cache and runs one SQL batch through loadReportData, which returns a reservation
 * result set followed by a transaction result set. Each list is then turned into a ReportModel
 * section with fixed-width, styled columns. Cell texts come from a ClosedXML cell-text formatter
 * and from number formatters held in fields, so those fields must be set before any section is
 * built. The transaction page has a variable number of columns because each transaction adds one
 * cell per non-empty product, levy, payment or expense label, and the page ends with a bold totals
 * row.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using ExcelNumberFormat;


namespace TorteBex.Reservations
{
    /// <summary>
    /// Holds per-run formatting state in fields, so one instance builds one report at a time. The
    /// entry point resets the currency fields and the cell formatter on each call, while the date
    /// text cache carries over between calls.
    /// </summary>
    public class DetailedCancelledReservations
    {
        // Design constants. **************************************************************

        private const string Header = "Cancelled Reservations with Transactions"; // Report title.
        private const string WorkbookName = "Cancelled With Transaction Details"; // Excel document name.
        private const string TransactionsPageName = "Detailed Transactions";      // Excel tab name.
        private const int MaxSheetNameLength = 31;                                // Excel tab name length limit.

        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        private const string TextFormat = "@";
        private const string GeneralFormat = "General";
        private const string NoFormat = "";

        /// <summary>
        /// Used both as a cell number format and to format the adult and child counts, so a count
        /// of 2 is written as "2".
        /// </summary>
        private const string WholeNumberFormat = "0";

        private const string DateFormat = "dd/MM/yyyy";
        private const string DateTimeFormat = "dd/MM/yyyy HH:mm:ss";

        /// <summary>
        /// Doubles as the header of the guest column and as the text shown when the booked-by or
        /// payment-responsibility account is missing.
        /// </summary>
        private const string NoAccountText = "Guest";
        private const string NoRateText = "Unspecified";
        private const string TotalText = "Total";

        /// <summary>
        /// newColumn multiplies every character width by this, so a width of 15 characters becomes
        /// 135 pixels.
        /// </summary>
        private const int PixelsPerCharacter = 9;
        private const int UnstyledColumnWidth = 76; // Header columns will stick out by 1 character's width.

        // Report-specific object references.
        private NumberFormat mCurrencyFormatter;
        /// <summary>
        /// Built from the venue's currency symbol at the start of each report. formatAmount
        /// compares a column's format to this string to decide whether to apply currency
        /// formatting.
        /// </summary>
        private string mCurrencyFormat;
        /// <summary>
        /// The currency formatter's text for zero, computed once per report so that zero amounts
        /// skip the formatter call.
        /// </summary>
        private string mZeroAmountText;

        /// <summary>
        /// Created only after the data has loaded. getCellText and getDateCellText use it, so a
        /// section built before it is set would hit a null reference.
        /// </summary>
        private ClosedXML mCellText;
        private readonly ReportBuilder mBuilder = new ReportBuilder();
        private readonly NumberFormat mGeneralFormatter = new NumberFormat(GeneralFormat);
        private readonly NumberFormat mWholeNumberFormatter = new NumberFormat(WholeNumberFormat);
        /// <summary>
        /// Caches the cell text per distinct DateTime value, so a date repeated across many rows is
        /// converted only once. Entries are keyed on the full value, including the time.
        /// </summary>
        private readonly Dictionary<DateTime, string> mDateTexts = new Dictionary<DateTime, string>();

        // A table row as it is retrieved from the database.
        private sealed class ReservationRow
        {
            /// <summary>
            /// Field order mirrors the reader ordinals 0 to 13 in readReservations and the select
            /// list of the first query.
            /// </summary>
            public int ReservationID;
            public string Product;
            public string Guest;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public int Adults;
            public int Children;
            public string RateName;
            public string BookedBy;
            public string PayResponsibility;
            public string UserName;

            /// <summary>
            /// Compared against SqlDateTime.MinValue when rows are built; a match is shown as an
            /// empty cell.
            /// </summary>
            public DateTime CancelDate;
            public string CancelReason;
            public int ReservationStatusID;
        }

        /// <summary>
        /// One row of the second result set. Tax is read from the Tax1 column, and Product holds
        /// the product name and description joined by a space.
        /// </summary>
        private sealed class TransactionRow
        {
            public int ReservationID;
            public DateTime DateEffective;
            public DateTime DateCreated;
            public string Product;
            public string Levy;
            public string Payment;
            public string Expense;
            public string Comments;
            public decimal Tax;
            public decimal Amount;
            public string UserName;
        }

        /// <summary>
        /// Holds the two result sets of one batch, kept in the order in which the queries sorted
        /// them.
        /// </summary>
        private sealed class ReportData
        {
            public List<ReservationRow> Reservations = new List<ReservationRow>();
            public List<TransactionRow> Transactions = new List<TransactionRow>();
        }

        /// <summary>
        /// Width is in pixels, already multiplied by PixelsPerCharacter. NumberFormat is the cell
        /// format, and it also decides how formatAmount renders amounts.
        /// </summary>
        private sealed class ReportColumn
        {
            public string Header;
            public int Width;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
            public string NumberFormat;
        }

        /// <summary>
        /// Chooses which date, if any, the query compares with the user's period. None adds no date
        /// condition, so the period parameters are passed but not used.
        /// </summary>
        private enum DateFilter
        {
            None,
            Arrival,
            Cancelled
        }

        /// <summary>
        /// Order matters here. The currency format and zero text must exist before
        /// buildTransactionColumns and formatAmount run, and mCellText must be created before
        /// either section is built. When no reservations come back, no sections are built and the
        /// report falls back to its default page with one empty section, so transactions are never
        /// shown without reservations.
        /// </summary>
        public async Task<ReportModel> DetailedCancelledReservationsReport(DateTime pStartDate, DateTime pEndDate, bool pByArrival, bool pByCancelled)
        {
            var description = new List<string>
            {
                "Cancelled Reservations",
                "All reservations cancelled between the user specified dates including the transactions of those cancelled reservations.",
                "User has the option to select whether cancelled reservations must be displayed on the report where the arrival date of the reservation falls within the specified user period or where the cancellation date falls within the user specified period."
            };

            // Build number formatters.
            mCurrencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);
            mCurrencyFormatter = new NumberFormat(mCurrencyFormat);
            mZeroAmountText = mCurrencyFormatter.Format(0.0, System.Globalization.CultureInfo.InvariantCulture);

            var data = await loadReportData(pStartDate, pEndDate, getDateFilter(pByArrival, pByCancelled));

            mCellText = ClosedXML.CreateCellTextFormatter();

            ReportModel.Section reservationPage = null, transactionPage = null;
            if (data.Reservations.Count > 0) // No point, otherwise.
            {
                reservationPage = buildReservationSection(data.Reservations);
                transactionPage = buildTransactionSection(data.Transactions);
            }

            var report = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate, false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString(DateTimeFormat)
            };
            if (reservationPage == null)
            {
                report.HideDefaultPage = false;
                report.AddSection(mBuilder.NewSection());
            }
            else
            {
                report.HideDefaultPage = true;
                // Substring throws if WorkbookName is shorter than MaxSheetNameLength; the current
                // 34-character name keeps its first 31 characters.
                report.AddPage(WorkbookName.Substring(0, MaxSheetNameLength), reservationPage);
                report.AddPage(TransactionsPageName, transactionPage);
            }

            return report;
        }

        /// <summary>
        /// Arrival takes precedence, so with both flags true the filter is Arrival. With neither
        /// flag set, the report covers every inactive reservation of the venue regardless of dates.
        /// </summary>
        private DateFilter getDateFilter(bool pByArrival, bool pByCancelled)
        {
            if (pByArrival)
                return DateFilter.Arrival;
            if (pByCancelled)
                return DateFilter.Cancelled;
            return DateFilter.None;
        }

        // Page-level. *****************************************************************

        private ReportModel.Section buildReservationSection(List<ReservationRow> pReservations)
        {
            // Column positions in this list must match the ResCol indexes used below to fill texts
            // and to pick each column's format.
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var center = ReportBuilder.XLDrawingHorizontalAlignment.center;

            var columns = new List<ReportColumn>
            {
                newColumn("Folio",          8, left,   TextFormat),
                newColumn("Product",        8, left,   GeneralFormat),
                newColumn(NoAccountText,   15, left,   GeneralFormat),
                newColumn("Arrival",       11, left,   DateFormat),
                newColumn("Departure",     11, left,   DateFormat),
                newColumn("Adults",         6, center, WholeNumberFormat),
                newColumn("Children",       8, center, WholeNumberFormat),
                newColumn("Rate",          10, left,   GeneralFormat),
                newColumn("Booked By",     15, left,   GeneralFormat),
                newColumn("Payment Resp.", 15, left,   GeneralFormat),
                newColumn("User",          15, left,   GeneralFormat),
                newColumn("Cancel Date",   15, left,   DateFormat),
                newColumn("Cancel Reason", 20, left,   GeneralFormat),
                newColumn("Status",        20, left,   GeneralFormat)
            };

            var page = mBuilder.NewSection();
            addColumns(page, columns);

            // One buffer is reused for every row. Each row writes all 14 slots, so no clearing is
            // needed, and newRow reads the buffer before the next iteration overwrites it.
            var texts = new string[columns.Count];
            foreach (var reservation in pReservations)
            {
                texts[ResCol.Folio] = reservation.ReservationID.ToString(System.Globalization.CultureInfo.InvariantCulture);
                texts[ResCol.Product] = getCellText(reservation.Product.Trim(), columns[ResCol.Product]);
                texts[ResCol.Guest] = getCellText(reservation.Guest.Trim(), columns[ResCol.Guest]);
                texts[ResCol.Arrival] = getDateCellText(reservation.DateArrival);
                texts[ResCol.Departure] = getDateCellText(reservation.DateDepart);
                texts[ResCol.Adults] = mWholeNumberFormatter.Format((double)reservation.Adults, System.Globalization.CultureInfo.InvariantCulture);
                texts[ResCol.Children] = mWholeNumberFormatter.Format((double)reservation.Children, System.Globalization.CultureInfo.InvariantCulture);
                // orDefault replaces null or empty values with a placeholder, so a reservation
                // with no rate shows "Unspecified" and one with no booking account shows "Guest".
                texts[ResCol.Rate] = getCellText(orDefault(reservation.RateName, NoRateText), columns[ResCol.Rate]);
                texts[ResCol.BookedBy] = getCellText(orDefault(reservation.BookedBy, NoAccountText), columns[ResCol.BookedBy]);
                texts[ResCol.PayResponsibility] = getCellText(orDefault(reservation.PayResponsibility, NoAccountText), columns[ResCol.PayResponsibility]);
                texts[ResCol.User] = getCellText(reservation.UserName.Trim(), columns[ResCol.User]);
                texts[ResCol.CancelDate] = reservation.CancelDate == SqlDateTime.MinValue.Value ? "" : getDateCellText(reservation.CancelDate);
                texts[ResCol.CancelReason] = getCellText(reservation.CancelReason.Trim(), columns[ResCol.CancelReason]);
                // A status id that is missing from the cached status list produces an empty
                // description.
                texts[ResCol.Status] = getCellText(getStatusDescription(reservation.ReservationStatusID), columns[ResCol.Status]);

                page.Rows.Add(newRow(columns, texts, false));
            }

            return page;
        }

        /// <summary>
        /// Detail rows are filled into a buffer sized to the widest transaction, and then a bold
        /// total row sums Tax and Amount across all transactions.
        /// </summary>
        private ReportModel.Section buildTransactionSection(List<TransactionRow> pTransactions)
        {
            var columns = buildTransactionColumns(getTransactionColumnCount(pTransactions));
            var page = mBuilder.NewSection();
            addColumns(page, columns);

            var texts = new string[columns.Count];
            decimal totalTax = 0;
            decimal totalAmount = 0;

            foreach (var transaction in pTransactions)
            {
                // Cleared for every row because a row with fewer labels leaves its trailing cells
                // unwritten, and those cells would otherwise keep the previous row's text.
                clearTexts(texts);
                texts[TranCol.Folio] = transaction.ReservationID.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Effective goes through the cached date formatter and shows the date only, while
                // Captured keeps the time, truncated to whole seconds.
                texts[TranCol.Effective] = getDateCellText(transaction.DateEffective);
                texts[TranCol.Captured] = formatDate(transaction.DateCreated, DateTimeFormat);

                // Labels fill consecutive cells from column 3, and comment, tax, amount and user
                // follow the last label. With one label they land under the Code, Comment, Tax,
                // Amount and User headers (columns 3 to 7). With three labels the comment moves to
                // column 6 and the user to column 9.
                int index = TranCol.Code;
                foreach (var label in getLabels(transaction))
                {
                    texts[index] = getCellText(label.Trim(), columns[index]);
                    index++;
                }
                texts[index] = getCellText(transaction.Comments.Trim(), columns[index]);
                // formatAmount checks the target column's format, so an amount that lands in a
                // non-currency column is written with the general format instead of the currency
                // one.
                texts[index + 1] = formatAmount(transaction.Tax, columns[index + 1]);
                texts[index + 2] = formatAmount(transaction.Amount, columns[index + 2]);
                // The user cell is written only when the column count, set by the widest
                // transaction, leaves room at index + 3.
                if (index + 3 < columns.Count)
                    texts[index + 3] = getCellText(transaction.UserName.Trim(), columns[index + 3]);

                page.Rows.Add(newRow(columns, texts, false));
                totalTax += transaction.Tax;
                totalAmount += transaction.Amount;
            }

            // The total row always uses the fixed Tax and Amount columns (5 and 6), which carry
            // the currency format, whatever positions the detail rows used.
            clearTexts(texts);
            texts[TranCol.Folio] = TotalText;
            texts[TranCol.Tax] = formatAmount(totalTax, columns[TranCol.Tax]);
            texts[TranCol.Amount] = formatAmount(totalAmount, columns[TranCol.Amount]);
            page.Rows.Add(newRow(columns, texts, true));

            return page;
        }

        // Removes number formats from columns appearing right of Amount because there's no data.
        private List<ReportColumn> buildTransactionColumns(int pColumnCount)
        {
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var right = ReportBuilder.XLDrawingHorizontalAlignment.right;

            // The eight fixed headers match TranCol.Count. Extra columns needed by transactions
            // with more labels are appended with no header, a fixed pixel width and no number
            // format.
            var columns = new List<ReportColumn>
            {
                newColumn("Folio",            8, left,  TextFormat),
                newColumn("Effective",       11, left,  DateFormat),
                newColumn("Captured",        17, left,  DateTimeFormat),
                newColumn("Code",             8, left,  GeneralFormat),
                newColumn("Comment",         15, left,  GeneralFormat),
                newColumn("Tax",             11, right, mCurrencyFormat),
                newColumn("Amount Incl. Tax",15, right, mCurrencyFormat),
                newColumn("User",            15, left,  GeneralFormat)
            };
            while (columns.Count < pColumnCount)
                columns.Add(new ReportColumn { Header = NoFormat, Width = UnstyledColumnWidth, Alignment = left, NumberFormat = NoFormat });

            return columns;
        }

        /// <summary>
        /// Starts from the eight fixed columns and widens to fit the longest row. A row's last used
        /// index is 3 + label count + 3 when it has a user name, or one less without one, and the
        /// count is that index plus one. For example, three labels and a user give 3 + 3 + 3 = 9,
        /// so 10 columns; the same row with a blank user gives 9.
        /// </summary>
        private int getTransactionColumnCount(List<TransactionRow> pTransactions)
        {
            // The user column won't be present if there's nothing in it.
            int columnCount = TranCol.Count;
            foreach (var transaction in pTransactions)
            {
                int subTotalled = TranCol.Code +
                                  getLabels(transaction).Count() +
                                  3;
                int rowCount = transaction.UserName.Trim().Length > 0 ? subTotalled : subTotalled - 1;
                columnCount = Math.Max(columnCount, rowCount + 1);
            }
            return columnCount;
        }

        /// <summary>
        /// Yields the product, levy, payment and expense names in that fixed order, skipping null
        /// or empty ones. Both the column count and the cell filling call this, so they agree on
        /// how many label cells a transaction uses.
        /// </summary>
        private IEnumerable<string> getLabels(TransactionRow pTransaction)
        {
            foreach (var name in new[] { pTransaction.Product, pTransaction.Levy, pTransaction.Payment, pTransaction.Expense })
            {
                if (!string.IsNullOrEmpty(name))
                    yield return name;
            }
        }

        /// <summary>
        /// Converts a width given in characters to pixels; for example, 11 characters become 99
        /// pixels.
        /// </summary>
        private ReportColumn newColumn(string pHeader, int pWidth, ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat)
        {
            return new ReportColumn
            {
                Header = pHeader,
                Width = pWidth * PixelsPerCharacter,
                Alignment = pAlignment,
                NumberFormat = pNumberFormat
            };
        }

        /// <summary>
        /// Adds one bold, non-italic, sticky header per column in list order, so header positions
        /// match the text indexes used for rows.
        /// </summary>
        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
        {
            foreach (var column in pColumns)
            {
                const bool xlBolded = true;
                const bool xlItalicized = false;
                const int xlMerge_columns = 0;
                const int xlMerge_rows = 0;
                const int xlMerge_indexes = 1;
                var xlDisplayOrderIndexes = new List<int>();

                var newColumn = mBuilder.NewColumn(column.Header, xlBolded, xlItalicized, FontColor, BackColor,
                                                   xlMerge_columns, xlMerge_rows, column.Width, xlMerge_indexes,
                                                   column.Alignment, xlDisplayOrderIndexes);
                newColumn.Style.Sticky = true;

                pSection.Columns.Add(newColumn);
            }
        }

        /// <summary>
        /// Builds one row with a cell per column from pTexts, which must hold at least as many
        /// entries as there are columns. Each cell takes its column's alignment and number format,
        /// and pBold applies to every cell of the row.
        /// </summary>
        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
        {
            const int xlBreaks = 0;          // Manual page breaks.
            const bool xlInsertBlankLines = false;
            const bool xlIsCustomRow = false;

            const ReportModel.EntityTypeEnum xlEntityTypeId = unchecked((ReportModel.EntityTypeEnum)(-1));
            const int xlEntityId = -1; // Unused.

            const bool xlCustomCells = false;
            const bool xlItalicized = false;  // Italics.
            const int xlMerge_column = 0;
            const int xlMerge_rows = 1;
            const string xlNoFormatting = "";
            const string xlEmptyCellStyles = ""; // Unused.
            const string xlNoClass = "";         // Unused.

            var row = mBuilder.NewRow(xlEntityId, xlEntityTypeId, xlCustomCells, xlIsCustomRow,
                                      xlEmptyCellStyles,    // Styles.
                                      xlNoClass,            // Classes.
                                      xlBreaks, 30);
            for (int i = 0; i < pColumns.Count; i++)
            {
                var column = pColumns[i];
                row.Cells.Add(mBuilder.NewCell(pTexts[i],  // Text.
                                               xlEntityId, xlEntityTypeId,
                                               pBold, xlItalicized,
                                               FontColor, BackColor,
                                               xlMerge_column, xlMerge_rows,
                                               column.Alignment, column.NumberFormat,
                                               xlNoFormatting, xlInsertBlankLines));
            }

            return row;
        }

        /// <summary>
        /// Resets every slot to NoFormat so that cells a row does not write carry no text from the
        /// row before.
        /// </summary>
        private void clearTexts(string[] pTexts)
        {
            for (int i = 0; i < pTexts.Length; i++)
                pTexts[i] = NoFormat;
        }

        /// <summary>
        /// Only null or empty values fall back to the default; a value made only of spaces is
        /// trimmed to an empty string instead.
        /// </summary>
        private string orDefault(string pText, string pDefault)
        {
            return string.IsNullOrEmpty(pText) ? pDefault : pText.Trim();
        }

        /// <summary>
        /// Performs a linear search of the cached status list on every call; an id with no match
        /// yields an empty string.
        /// </summary>
        private string getStatusDescription(int pReservationStatusID)
        {
            var status = SdlCache.ReservationStatuses.FirstOrDefault(RS => RS.ReservationStatusID == pReservationStatusID);
            return status == null ? "" : status.Description;
        }

        /// <summary>
        /// Passes the column's number format so that the cell formatter can render the text for
        /// that format.
        /// </summary>
        private string getCellText(string pText, ReportColumn pColumn)
        {
            return mCellText.GetCellText(pText, pColumn.NumberFormat);
        }

        /// <summary>
        /// The date is turned into text with the current culture's ToString and then handed to the
        /// cell formatter with DateFormat. The result is cached per DateTime value.
        /// </summary>
        private string getDateCellText(DateTime pDate)
        {
            string text;
            if (!mDateTexts.TryGetValue(pDate, out text))
            {
                text = mCellText.GetCellText(pDate.ToString(), DateFormat);
                mDateTexts.Add(pDate, text); // Assumes date ticks can have no fraction of a second.
            }
            return text;
        }

        /// <summary>
        /// Drops any fraction of a second before formatting, so 14:05:09.750 becomes 14:05:09 and
        /// the text ends in 14:05:09 under DateTimeFormat. The Kind of the date is kept.
        /// </summary>
        private string formatDate(DateTime pDate, string pFormat)
        {
            var date = new DateTime(pDate.Ticks - pDate.Ticks % TimeSpan.TicksPerSecond, pDate.Kind);
            return date.ToString(pFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Chooses the format by the column. Non-currency columns get the general format, while
        /// currency columns get mZeroAmountText for zero and the currency formatter otherwise. For
        /// example, an amount written into the Comment column because its transaction had no labels
        /// comes out in general format.
        /// </summary>
        private string formatAmount(decimal pAmount, ReportColumn pColumn)
        {
            if (pColumn.NumberFormat != mCurrencyFormat)
                return mGeneralFormatter.Format(toDouble(pAmount), System.Globalization.CultureInfo.InvariantCulture);
            return pAmount == 0 ? mZeroAmountText : mCurrencyFormatter.Format(toDouble(pAmount), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts through the invariant-culture decimal text, so 12.50m becomes "12.50" and
        /// parses to 12.5.
        /// </summary>
        private double toDouble(decimal pAmount)
        {
            // Eliminate madness of binary representation - work with string formatted as decimal.
            return double.Parse(pAmount.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs one batch and reads its two result sets in a fixed order: reservations first, then
        /// transactions, with NextResultAsync in between. Any failure is logged for the active
        /// venue and rethrown, wrapped in an exception with the same message, so callers see one
        /// error type.
        /// </summary>
        private async Task<ReportData> loadReportData(DateTime pStartDate, DateTime pEndDate, DateFilter pFilter)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(getReportSql(pFilter), null);
                    DB.SetCommandTimeout(0);
                    // The period is widened to whole days. The start becomes midnight of its day
                    // and the end becomes 23:59:59 of the end day, matching the inclusive
                    // comparisons in getDateFilterSql.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
                    // @False feeds the IsActive test, and @NoChildren replaces null child counts
                    // in the batch.
                    DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@VenueID", DbType.Int32, SdlCache.ActiveVenue.VenueID, ParameterDirection.Input);
                    DB.AddParameter("@NoChildren", DbType.Int16, (short)0, ParameterDirection.Input);

                    var data = new ReportData();

                    using (var reader = await DB.ExecuteReader(true))
                    {
                        // Columns are read by ordinal, so the field order in readReservations and
                        // readTransactions must match the select lists in getReportSql.
                        await readReservations(DB, reader, data.Reservations);
                        await reader.NextResultAsync();
                        await readTransactions(DB, reader, data.Transactions);
                    }

                    return data;
                }
            }
            catch (Exception exc)
            {
                string error = "The Cancelled Reservations with Transactions report could not load its data.";
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReportLogging, error, exc, false);
                throw new Exception(error, exc);
            }
        }

        /// <summary>
        /// Reads every row of the current result set by ordinals 0 to 13. Adults and Children are
        /// read directly as Int32 because the query casts them to INT.
        /// </summary>
        private async Task readReservations(IDatabase pDB, DbDataReader pReader, List<ReservationRow> pReservations)
        {
            while (await pReader.ReadAsync())
            {
                pReservations.Add(new ReservationRow
                {
                    ReservationID = await pDB.SQLGetId(pReader, 0),
                    Product = await pDB.SQLGetString(pReader, 1),
                    Guest = await pDB.SQLGetString(pReader, 2),
                    DateArrival = await pDB.SQLGetDateTime(pReader, 3),
                    DateDepart = await pDB.SQLGetDateTime(pReader, 4),
                    Adults = pReader.GetInt32(5),
                    Children = pReader.GetInt32(6),
                    RateName = await pDB.SQLGetString(pReader, 7),
                    BookedBy = await pDB.SQLGetString(pReader, 8),
                    PayResponsibility = await pDB.SQLGetString(pReader, 9),
                    UserName = await pDB.SQLGetString(pReader, 10),
                    CancelDate = await pDB.SQLGetDateTime(pReader, 11),
                    CancelReason = await pDB.SQLGetString(pReader, 12),
                    ReservationStatusID = await pDB.SQLGetId(pReader, 13)
                });
            }
        }

        /// <summary>
        /// Reads every row of the current result set by ordinals 0 to 10, matching the transaction
        /// select list.
        /// </summary>
        private async Task readTransactions(IDatabase pDB, DbDataReader pReader, List<TransactionRow> pTransactions)
        {
            while (await pReader.ReadAsync())
            {
                pTransactions.Add(new TransactionRow
                {
                    ReservationID = await pDB.SQLGetId(pReader, 0),
                    DateEffective = await pDB.SQLGetDateTime(pReader, 1),
                    DateCreated = await pDB.SQLGetDateTime(pReader, 2),
                    Product = await pDB.SQLGetString(pReader, 3),
                    Levy = await pDB.SQLGetString(pReader, 4),
                    Payment = await pDB.SQLGetString(pReader, 5),
                    Expense = await pDB.SQLGetString(pReader, 6),
                    Comments = await pDB.SQLGetString(pReader, 7),
                    Tax = await pDB.SQLGetDecimal(pReader, 8),
                    Amount = await pDB.SQLGetDecimal(pReader, 9),
                    UserName = await pDB.SQLGetString(pReader, 10)
                });
            }
        }

        // Row and column constants. *********************************************

        private static class ResCol
        {
            /// <summary>
            /// Indexes into the reservation column list and text buffer; they must follow the order
            /// of columns in buildReservationSection.
            /// </summary>
            public const int Folio = 0;
            public const int Product = 1;
            public const int Guest = 2;
            public const int Arrival = 3;
            public const int Departure = 4;
            public const int Adults = 5;
            public const int Children = 6;
            public const int Rate = 7;
            public const int BookedBy = 8;
            public const int PayResponsibility = 9;
            public const int User = 10;
            public const int CancelDate = 11;
            public const int CancelReason = 12;
            public const int Status = 13;
            public const int Count = 14;
        }

        /// <summary>
        /// Fixed positions on the transaction page. Code is where the first label goes, Tax and
        /// Amount are used by the total row, and Count is the minimum number of columns.
        /// </summary>
        private static class TranCol
        {
            public const int Folio = 0;
            public const int Effective = 1;
            public const int Captured = 2;
            public const int Code = 3;
            // Description is variable.
            public const int Tax = 5;
            public const int Amount = 6;
            public const int Count = 8;
        }

        // Database queries. *****************************************************

        private string getDateFilterSql(DateFilter pFilter)
        {
            // Both ends are inclusive, and with EndDate set to 23:59:59 the whole end day is
            // covered. None returns NoFormat, leaving the WHERE clause with only the active and
            // venue tests.
            switch (pFilter)
            {
                case DateFilter.Arrival: return " AND R.DateArrival >= @StartDate AND R.DateArrival <= @EndDate";
                case DateFilter.Cancelled: return " AND R.CancelDate >= @StartDate AND R.CancelDate <= @EndDate";
                default: return NoFormat;
            }
        }

        // Produces ordered result sets for:
        // - Reservations     - ordered by DateArrival, ReservationID
        // - Transactions     - ordered by DateArrival, ReservationID, Product, Levy, Payment, Expense, TransactionID
        private string getReportSql(DateFilter pFilter)
        {
            // The contacts and accounts table names come from the cache and are concatenated into
            // the SQL text, while the dates and venue go in as parameters.
            string sdContacts = SdlCache.GetSharedTableName("SdContacts");
            string sdAccounts = SdlCache.GetSharedTableName("SdAccounts");

            // The batch stages ids in temporary tables. #Res gets the venue's inactive
            // reservations that match the date filter, and its select returns reservation details
            // sorted by arrival and id. #Tran then collects the transactions of those reservations
            // whose Cancel_TransactionID is set, copying the arrival date so that the transaction
            // select sorts in the same reservation order. Lookups are scalar subqueries that yield
            // NULL when no row matches, and names are built as last name, a space, then first
            // name.
            return
            "SET NOCOUNT ON;" +

            "CREATE TABLE #Res" +
            "(" +
              "ReservationID INT      NOT NULL PRIMARY KEY," +
              "DateArrival   DATETIME     NULL" +
            ");" +

            "CREATE TABLE #Tran" +
            "(" +
              "TransactionID INT      NOT NULL PRIMARY KEY," +
              "ReservationID INT      NOT NULL," +
              "DateArrival   DATETIME     NULL" +
            ");" +

            "INSERT INTO #Res (ReservationID, DateArrival) " +
            "SELECT R.ReservationID, R.DateArrival " +
            "FROM   SdReservations R WITH (NOLOCK) " +
            "WHERE  R.IsActive = @False " +
              "AND  R.VenueID = @VenueID" + getDateFilterSql(pFilter) + ";" +

            "SELECT R.ReservationID," +
                   "(SELECT P.Description" +
                   " FROM   SdlProducts P WITH (NOLOCK)" +
                   " WHERE  P.ProductID = R.ProductID) AS Product," +
                   "(SELECT ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '')" +
                   " FROM   " + sdContacts + " C WITH (NOLOCK)" +
                   " WHERE  C.ContactID = R.ContactID) AS Guest," +
                   "R.DateArrival, R.DateDepart," +
                   "CAST(R.Adults AS INT) AS Adults," +
                   "CAST(ISNULL(R.Child1, @NoChildren) + ISNULL(R.Child2, @NoChildren) + ISNULL(R.Child3, @NoChildren) AS INT) AS Children," +
                   "(SELECT N.Name" +
                   " FROM   SdlRateNames N WITH (NOLOCK)" +
                   " WHERE  N.RateNameID = R.RateNameID) AS RateName," +
                   "(SELECT A.Name" +
                   " FROM   " + sdAccounts + " A WITH (NOLOCK)" +
                   " WHERE  A.AccountID = R.Other_AccountID) AS BookedBy," +
                   "(SELECT A.Name" +
                   " FROM   " + sdAccounts + " A WITH (NOLOCK)" +
                   " WHERE  A.AccountID = R.Agent_AccountID) AS PayResp," +
                   "(SELECT ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '')" +
                   " FROM   SdUsers U WITH (NOLOCK)" +
                   " WHERE  U.UserID = R.Cancel_UserID) AS UserName," +
                   "R.CancelDate, R.CancelReason," +
                   "R.ReservationStatusID" +
            " FROM #Res X" +
            " INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = X.ReservationID" +
            " ORDER BY X.DateArrival, X.ReservationID;" +

            "INSERT INTO #Tran (TransactionID, ReservationID, DateArrival) " +
            "SELECT T.TransactionID, X.ReservationID, X.DateArrival " +
            "FROM   #Res X " +
            "INNER JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = X.ReservationID " +
            "WHERE  T.Cancel_TransactionID IS NOT NULL;" +

            "SELECT T.ReservationID, T.DateEffective, T.DateCreated," +
                   "(SELECT P.Name + ' ' + P.Description" +
                   " FROM   SdlProducts P WITH (NOLOCK)" +
                   " WHERE  P.ProductID = T.ProductID) AS Product," +
                   "(SELECT L.Name" +
                   " FROM   SdlLevies L WITH (NOLOCK)" +
                   " WHERE  L.LevyID = T.LevyID) AS Levy," +
                   "(SELECT Y.Name" +
                   " FROM   SdlPaymentTypes Y WITH (NOLOCK)" +
                   " WHERE  Y.PaymentTypeID = T.PaymentTypeID) AS Payment," +
                   "(SELECT E.Name" +
                   " FROM   SdlExpenseTypes E WITH (NOLOCK)" +
                   " WHERE  E.ExpenseTypeID = T.ExpenseTypeID) AS Expense," +
                   "T.Comments, T.Tax1, T.Amount," +
                   "(SELECT ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '')" +
                   " FROM   SdUsers U WITH (NOLOCK)" +
                   " WHERE  U.UserID = T.UserID) AS UserName" +
            " FROM #Tran X" +
            " INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = X.TransactionID" +
            " WHERE T.VenueID = @VenueID" +
            " ORDER BY X.DateArrival, X.ReservationID," +   // Deterministic display.
            " Product, Levy, Payment, Expense, X.TransactionID;";
        }
    }
}
