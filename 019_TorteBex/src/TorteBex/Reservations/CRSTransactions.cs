/*
 * Produces the CRS Transactions report model: one section with eight sticky columns, one row per
 * transaction returned by a single SQL batch, and a bold total row. CRSTransactionsReport sets the
 * order: buildColumns defines widths, formats and alignments, addColumns turns them into headers,
 * and addTransactionRows runs the query, fills cell texts through fillTexts and sums tax and
 * amount for newTotalRow. Cell texts pass through two per-instance caches, one of formatted texts
 * and one of parsed number formats, which last as long as the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;
using ExcelNumberFormat;

namespace TorteBex.Reservations
{
    public class CRSTransactions
    {
        private const string Header = "CRS Transactions";

        private const string FontColor = "Black";
        private const string BackColor = "Transparent";

        private const string FolioFormat = "0";
        private const string GeneralFormat = "General";
        private const string DateFormat = "dd/MM/yyyy";
        private const string DateTimeFormat = "dd/MM/yyyy  HH:mm:ss";

        private const string TotalText = "Total";

        /// <summary>
        /// Widths are given in characters and multiplied by this to get pixels, so the 50-character
        /// Description column becomes 450.
        /// </summary>
        private const int PixelsPerCharacter = 9;

        private readonly ReportBuilder mBuilder = new ReportBuilder();
        private readonly ClosedXML mCellText = ClosedXML.CreateCellTextFormatter();
        /// <summary>
        /// Formatted cell texts keyed by number format and input text, filled by getCellText so a
        /// repeated value is formatted once per instance.
        /// </summary>
        private readonly Dictionary<(string NumberFormat, string InvariantText), string> mCellTexts =
            new Dictionary<(string NumberFormat, string InvariantText), string>();
        /// <summary>
        /// Parsed ExcelNumberFormat formatters keyed by format string; formatNumber adds only
        /// formats that parse.
        /// </summary>
        private readonly Dictionary<string, NumberFormat> mNumberFormats = new Dictionary<string, NumberFormat>();

        /// <summary>
        /// Columns are built before rows because each row's cells are formatted with the matching
        /// column's number format. A query failure surfaces as an exception from
        /// addTransactionRows, so no model is returned for it.
        /// </summary>
        public async Task<ReportModel> CRSTransactionsReport(DateTime pStartDate, DateTime pEndDate,
            bool pPayments, bool pExtras)
        {
            var description = new List<string>()
            {
                "Current Reservations", "This report generates a list of all accommodation transactions " + 
                "for reservations created by external channels, where the effective date " + 
                "falls between the user specified period.", "The option is given to include payments and " + 
                "extras created by these channels."
            };

            var columns = buildColumns();
            var section = mBuilder.NewSection();
            addColumns(section, columns);
            await addTransactionRows(section, columns, pStartDate, pEndDate, pPayments, pExtras);

            var reportModel = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate, false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"), HideDefaultPage = false
            };

            reportModel.AddSection(section);
            return reportModel;
        }

        /// <summary>
        /// Cell positions within a row. Count sizes the text arrays and must equal the number of
        /// columns from buildColumns, since newRow reads pTexts by column index.
        /// </summary>
        private static class Col
        {
            public const int CrsFolio = 0;
            public const int PmsFolio = 1;
            public const int Description = 2;
            public const int Tax = 3;
            public const int Amount = 4;
            public const int EffectiveDate = 5;
            public const int BankDate = 6;
            public const int CaptureDate = 7;
            public const int Count = 8;
        }

        /// <summary>
        /// Ordinals of the final SELECT in getTransactionsSql; they must follow its select list,
        /// for example Tax is 3 and reads T.Tax1.
        /// </summary>
        private static class Field
        {
            public const int CrsFolio = 0;
            public const int ReservationID = 1;
            public const int Comments = 2;
            public const int Tax = 3;
            public const int Amount = 4;
            public const int DateEffective = 5;
            public const int BankDate = 6;
            public const int DateCreated = 7;
        }

        /// <summary>
        /// One column's layout plus the number format and bold flag that newRow applies to each of
        /// its cells.
        /// </summary>
        private sealed class ReportColumn
        {
            public string Header;
            public int Width;
            public string NumberFormat;
            public bool Bold;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
        }

        /// <summary>
        /// List order must match Col. Tax and Amount get a currency format built from the active
        /// venue's currency symbol when the report runs; both folio columns are bold on every row.
        /// </summary>
        private List<ReportColumn> buildColumns()
        {
            var currencyFormat = ClosedXML.BuildCurrencyFormat(GarletorCache.ActiveVenue.CurrencySymbol);
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var right = ReportBuilder.XLDrawingHorizontalAlignment.right;

            return new List<ReportColumn>
            {
                newColumn("CRS Folio", 16, FolioFormat, true, left),
                newColumn("PMS Folio", 16, FolioFormat, true, left),
                newColumn("Description", 50, GeneralFormat, false, left),
                newColumn("Tax", 16, currencyFormat, false, right),
                newColumn("Amount", 16, currencyFormat, false, right),
                newColumn("Effective Date", 16, DateFormat, false, left),
                newColumn("Bank Date", 16, DateFormat, false, left),
                newColumn("Capture Date", 17, DateTimeFormat, false, left)
            };
        }

        private ReportColumn newColumn(string pHeader, int pWidth, string pNumberFormat,
            bool pBold, ReportBuilder.XLDrawingHorizontalAlignment pAlignment)
        {
            return new ReportColumn
            {
                Header = pHeader, Width = pWidth, NumberFormat = pNumberFormat,
                Bold = pBold, Alignment = pAlignment
            };
        }

        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
        {
            foreach (var column in pColumns)
            {
                var reportColumn = mBuilder.NewColumn(
                    column.Header, true, false, FontColor, BackColor, 0, 0,
                    column.Width * PixelsPerCharacter, 1, column.Alignment, new List<int>());
                reportColumn.Style.Sticky = true;
                pSection.Columns.Add(reportColumn);
            }
        }

        /// <summary>
        /// Streams the results into rows, then appends the total row after the connection is
        /// disposed. Totals add the decimals as read, not the formatted texts. Any exception is
        /// logged for the active venue and rethrown wrapped with the same message, and no total row
        /// is added.
        /// </summary>
        private async Task addTransactionRows(ReportModel.Section pSection, List<ReportColumn> pColumns,
            DateTime pStartDate, DateTime pEndDate, bool pPayments, bool pExtras)
        {
            var totalTax = 0m;
            var totalAmount = 0m;

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(getTransactionsSql(pPayments, pExtras), null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    // @Accommodation is compared with PT.ProductTypeType in the final SELECT to
                    // keep accommodation products.
                    DB.AddParameter("@Accommodation", DbType.Byte, (byte)ProductTypeTypes.Accommodation,
                        ParameterDirection.Input);

                    using (var reader = await DB.ExecuteReader(true))
                    {
                        // One array is reused for every row; fillTexts overwrites all eight slots,
                        // so nothing carries over from the previous row.
                        var texts = new string[Col.Count];

                        while (await reader.ReadAsync())
                        {
                            // Read here rather than in fillTexts so the same decimals feed both
                            // the cells and the running totals.
                            var tax = DBUtils.SQLObjectGetDecimal(reader.GetValue(Field.Tax));
                            var amount = DBUtils.SQLObjectGetDecimal(reader.GetValue(Field.Amount));

                            fillTexts(texts, pColumns, reader, tax, amount);
                            pSection.Rows.Add(newRow(pColumns, texts, false));

                            totalTax += tax;
                            totalAmount += amount;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                const string message = "The CRS Transactions report could not be built.";
                var venueId = GarletorCache.ActiveVenue.VenueID;
                CustomLogger.CreateLog(venueId, LordaliaLogType.Report, message, e, false,
                    LordaliaLogCategory.CommandApplication);
                throw new Exception(message, e);
            }

            // An empty result still gets a total row, showing zero tax and amount.
            pSection.Rows.Add(newTotalRow(pColumns, totalTax, totalAmount));
        }

        /// <summary>
        /// Fills every cell text for the current reader row. A CRS folio that SQLObjectGetId gives
        /// as zero or less leaves the cell blank, while the PMS folio is formatted whatever its
        /// value; null dates come out blank through formatDate.
        /// </summary>
        private void fillTexts(string[] pTexts, List<ReportColumn> pColumns, System.Data.Common.DbDataReader pReader,
            decimal pTax, decimal pAmount)
        {
            var crsFolio = DBUtils.SQLObjectGetId(pReader.GetValue(Field.CrsFolio));
            pTexts[Col.CrsFolio] = crsFolio > 0 ? getCellText(crsFolio.ToString(), FolioFormat) : "";

            var reservationId = DBUtils.SQLObjectGetId(pReader.GetValue(Field.ReservationID));
            pTexts[Col.PmsFolio] = formatNumber(reservationId.ToString(CultureInfo.InvariantCulture), FolioFormat);
            pTexts[Col.Description] = getCellText(DBUtils.SQLObjectGetString(pReader.GetValue(Field.Comments)),
                pColumns[Col.Description].NumberFormat);
            pTexts[Col.Tax] = formatAmount(pTax, pColumns[Col.Tax].NumberFormat);
            pTexts[Col.Amount] = formatAmount(pAmount, pColumns[Col.Amount].NumberFormat);
            pTexts[Col.EffectiveDate] =
                formatDate(pReader.GetValue(Field.DateEffective), pColumns[Col.EffectiveDate].NumberFormat);
            pTexts[Col.BankDate] = formatDate(pReader.GetValue(Field.BankDate), pColumns[Col.BankDate].NumberFormat);
            pTexts[Col.CaptureDate] = 
                formatDate(pReader.GetValue(Field.DateCreated), pColumns[Col.CaptureDate].NumberFormat);
        }

        /// <summary>
        /// Every cell starts empty; the first holds the Total label and only Tax and Amount carry
        /// the sums in their column currency format.
        /// </summary>
        private ReportModel.Row newTotalRow(List<ReportColumn> pColumns, decimal pTotalTax, decimal pTotalAmount)
        {
            var texts = new string[Col.Count];

            for (int index = 0; index < Col.Count; index++)
            {
                texts[index] = "";
            }

            texts[Col.CrsFolio] = TotalText;
            texts[Col.Tax] = formatAmount(pTotalTax, pColumns[Col.Tax].NumberFormat);
            texts[Col.Amount] = formatAmount(pTotalAmount, pColumns[Col.Amount].NumberFormat);

            return newRow(pColumns, texts, true);
        }

        /// <summary>
        /// Adds one cell per column in column order, taking text from the same index of pTexts,
        /// which needs at least as many entries as there are columns. A cell is bold when the row
        /// or its column is bold.
        /// </summary>
        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
        {
            var row = mBuilder.NewRow(-1, (ReportModel.EntityTypeEnum) (-1), false, false, "", "", 0, 30);

            for (int index = 0; index < pColumns.Count; index++)
            {
                var column = pColumns[index];
                var text = pTexts[index];
                row.Cells.Add(mBuilder.NewCell(
                    text, -1, (ReportModel.EntityTypeEnum) (-1), pBold || column.Bold, false,
                    FontColor, BackColor, 0, 1, column.Alignment, column.NumberFormat, "", false));
            }

            return row;
        }

        /// <summary>
        /// Null and DBNull give an empty cell. Other values become DateTime, are written with the
        /// current culture's default pattern and then passed to getCellText with the column's date
        /// format.
        /// </summary>
        private string formatDate(object pValue, string pNumberFormat)
        {
            if (pValue == null || pValue == DBNull.Value)
            {
                return "";
            }

            return getCellText(Convert.ToDateTime(pValue).ToString(), pNumberFormat);
        }

        /// <summary>
        /// Zero of any scale, such as 0.00m, is sent as "0"; other amounts use invariant text, so
        /// 12.50m becomes "12.50", which formatNumber parses as a double.
        /// </summary>
        private string formatAmount(decimal pAmount, string pNumberFormat)
        {
            var invariantText = pAmount == decimal.Zero ? "0" :
                pAmount.ToString(CultureInfo.InvariantCulture);

            return formatNumber(invariantText, pNumberFormat);
        }

        /// <summary>
        /// Null or empty text gives an empty cell without calling the formatter. Otherwise the
        /// (format, text) pair is looked up and formatted through the ClosedXML helper only on a
        /// miss; entries are never removed.
        /// </summary>
        private string getCellText(string pText, string pNumberFormat)
        {
            if (string.IsNullOrEmpty(pText))
            {
                return "";
            }

            var key = (pNumberFormat, pText);

            if (!mCellTexts.TryGetValue(key, out string formatted))
            {
                formatted = mCellText.GetCellText(pText, pNumberFormat);
                mCellTexts.Add(key, formatted);
            }

            return formatted;
        }

        /// <summary>
        /// A format string that ExcelNumberFormat cannot parse throws InvalidOperationException and
        /// is not cached. The text is parsed as an invariant double, so it must use a dot as
        /// decimal separator.
        /// </summary>
        private string formatNumber(string pInvariantText, string pNumberFormat)
        {
            if (!mNumberFormats.TryGetValue(pNumberFormat, out var formatter))
            {
                formatter = new NumberFormat(pNumberFormat);

                if (!formatter.IsValid)
                {
                    throw new InvalidOperationException("Invalid number format " + pNumberFormat + ".");
                }

                mNumberFormats.Add(pNumberFormat, formatter);
            }

            return formatter.Format(
                double.Parse(pInvariantText, CultureInfo.InvariantCulture),
                CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds one batch. #Res keeps every reservation that has a channel, with its CRS folio.
        /// #Cand gathers non-cancelled transactions of those reservations that are product postings
        /// effective in the period or rows passing candidateFilter, which also requires a product
        /// when pPayments is false. The final SELECT rejoins candidates to reservations and product
        /// types and keeps rows in the period, payments by bank date and others by effective date,
        /// that are accommodation products or, when pPayments or pExtras is set, CRS-linked
        /// payments or extras.
        /// </summary>
        private static string getTransactionsSql(bool pPayments, bool pExtras)
        {
            var candidateFilter = pPayments
                ? "A.PaymentTypeID IS NOT NULL"
                : "A.PaymentTypeID IS NOT NULL AND A.ProductID IS NOT NULL";

            // SET NOCOUNT ON stops the temp-table inserts from reporting row counts; rows come
            // back in TransactionID order and both temp tables are dropped at the end.
            return
                "SET NOCOUNT ON; " +

                "CREATE TABLE #Res (ReservationID INT NOT NULL PRIMARY KEY, CRSFolio INT NULL); " +
                "INSERT INTO #Res (ReservationID, CRSFolio) " +
                    "SELECT R.ReservationID, R.CRSFolio " +
                    "FROM SdReservations R WITH (NOLOCK) WHERE R.ChannelID IS NOT NULL; " +

                "CREATE TABLE #Cand (TransactionID INT NOT NULL PRIMARY KEY); " +
                "INSERT INTO #Cand (TransactionID) " +
                    "SELECT A.TransactionID " +
                    "FROM SdTransactions A WITH (NOLOCK) " +
                        "INNER JOIN SdTransactions B WITH (NOLOCK) ON B.TransactionID = A.TransactionID " +
                        "INNER JOIN #Res S ON S.ReservationID = B.ReservationID " +
                    "WHERE A.Cancel_TransactionID IS NULL AND B.Cancel_TransactionID IS NULL " +
                        "AND ((A.PaymentTypeID IS NULL AND A.ProductID IS NOT NULL " +
                            "AND A.DateEffective >= @StartDate AND A.DateEffective <= @EndDate) " +
                        "OR (" + candidateFilter + ")); " +

                "SELECT S.CRSFolio, T.ReservationID, T.Comments, T.Tax1, T.Amount, " +
                    "T.DateEffective, T.BankDate, T.DateCreated " +
                "FROM #Cand C " +
                    "INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = C.TransactionID " +
                    "INNER JOIN #Res S ON S.ReservationID = T.ReservationID " +
                    "LEFT JOIN GarletorProducts PR WITH (NOLOCK) ON PR.ProductID = T.ProductID " +
                    "LEFT JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = PR.ProductTypeID " +
                "WHERE T.Cancel_TransactionID IS NULL " +
                    "AND ((T.PaymentTypeID IS NOT NULL AND T.BankDate >= @StartDate AND T.BankDate <= @EndDate) " +
                    "OR (T.PaymentTypeID IS NULL AND T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate)) " +
                    "AND ((T.ProductID IS NOT NULL AND PT.ProductTypeType = @Accommodation)" +
                    (pPayments ? " OR (T.PaymentTypeID IS NOT NULL AND T.CRS_TransactionID IS NOT NULL)" : "") +
                    (pExtras ? " OR (T.ProductID IS NOT NULL AND T.CRS_TransactionID IS NOT NULL)" : "") + ") " +
                "ORDER BY T.TransactionID; " +

                "DROP TABLE #Res; DROP TABLE #Cand;";
        }
    }
}
