/*
 * Finds reservations overlapping a date range whose combined guest and company balances are still
 * outstanding, and renders them either as a ReportModel section or as spreadsheet bytes. Both
 * public entry points share loadOutstandingReservations, which runs the batch from getReportSql,
 * maps each result row with readReservation and keeps only rows that isOutstanding accepts. The
 * report path fills the currency formatter, zero-amount text and cell text formatter fields before
 * buildSection, which reads them. The workbook path writes raw values and leaves display to column
 * formats. Both layouts emit one row per reservation, then a blank row, then a bold totals row.
 */
using ClosedXML.Excel;
using ExcelNumberFormat;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using static DatabaseHandlers.DatabaseHandler;

namespace TorteBex.Reservations
{
    public class OutstandingBalances
    {
        private const string Header = "Reservations with outstanding balances for a specified period";

        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        private const string GeneralFormat = "General";
        private const string NoFormat = "";
        private const string DateFormat = "dd/MM/yyyy";

        private const string NoProductText = "Not Specified";
        private const string NoGuestText = "None";
        private const string NoAccountText = "<Guest>";
        private const string TotalsText = "Totals:";

        private const int AllStatuses = -1;

        /// <summary>
        /// Converts character widths to section column widths, e.g. the Folio width 9 becomes 81;
        /// the workbook uses the raw character widths instead.
        /// </summary>
        private const int PixelsPerCharacter = 9;

        /// <summary>
        /// Decimal constructor with low word 1 and scale 2, i.e. 0.01; in #Alloc, account groups
        /// whose absolute allocated total is below this are dropped.
        /// </summary>
        private static readonly decimal MinAllocation = new decimal(1, 0, 0, false, 2);

        /// <summary>
        /// Set by OutstandingBalancesReport on each call and read by formatAmount; the workbook
        /// path never touches these two fields.
        /// </summary>
        private ExcelNumberFormat.NumberFormat mCurrencyFormatter;
        private string mZeroAmountText;

        /// <summary>
        /// Created in OutstandingBalancesReport and used by getCellText, so buildSection must run
        /// only after that assignment.
        /// </summary>
        private ClosedXML mCellText;
        private readonly ReportBuilder mBuilder = new ReportBuilder();

        /// <summary>
        /// Per-column settings shared by the header and by every cell in that column.
        /// </summary>
        private sealed class ReportColumn
        {
            public string Header;
            public int Width;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
            public string NumberFormat;
        }

        /// <summary>
        /// One reservation after balance resolution; BalanceCompany already includes the allocated
        /// amount read in readReservation.
        /// </summary>
        private sealed class ReservationBalance
        {
            public int ReservationID;
            public string ProductName;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public string GuestName;
            public string Company;
            public decimal BalanceGuest;
            public decimal BalanceCompany;
        }

        /// <summary>
        /// Indexes into both the text array and the column list, so these values must follow the
        /// order in which buildColumns adds columns; Count sizes the text array.
        /// </summary>
        private static class Col
        {
            public const int Folio = 0;
            public const int Product = 1;
            public const int Arrival = 2;
            public const int Departure = 3;
            public const int Guest = 4;
            public const int BookedBy = 5;
            public const int BalanceGuest = 6;
            public const int BalanceCompany = 7;
            public const int Total = 8;

            public const int Count = 9;
        }

        /// <summary>
        /// Builds the on-screen report: loads the data, prepares the currency formatting fields,
        /// then builds the single section.
        /// </summary>
        public async Task<ReportModel> OutstandingBalancesReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            List<string> description = new List<string>
            {
                Header,
                "This report creates a list of all reservations that fall between a user specified time period that have outstanding balances due.",
                "The report includes No Show bookings with outstanding balances."
            };

            // Loading happens first, so if it throws, the formatter fields keep their values from
            // any earlier call.
            List<ReservationBalance> reservations = await loadOutstandingReservations(pStartDate, pEndDate, pReservationStatus);
            string currencyFormat = ClosedXML.BuildCurrencyFormat(GarletorCache.ActiveVenue.CurrencySymbol);
            mCurrencyFormatter = new ExcelNumberFormat.NumberFormat(currencyFormat);
            // Exact zero amounts are formatted once here and reused by formatAmount for every zero
            // cell.
            mZeroAmountText = mCurrencyFormatter.Format(0d, CultureInfo.InvariantCulture);
            mCellText = ClosedXML.CreateCellTextFormatter();

            ReportModel.Section section = buildSection(reservations, currencyFormat);

            // DateGenerated uses the date format plus a time, e.g. "05/03/2024 14:07:09".
            ReportModel report = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate, false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString(DateFormat + " HH:mm:ss"),
                HideDefaultPage = false
            };
            report.AddSection(section);
            return report;
        }

        /// <summary>
        /// Produces the spreadsheet from the same data as the report, without using the currency
        /// formatter fields.
        /// </summary>
        public async Task<byte[]> GetOutstandingBalancesWorkbook(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            List<ReservationBalance> reservations = await loadOutstandingReservations(pStartDate, pEndDate, pReservationStatus);
            ClosedXML workbook = buildWorkbook(reservations);
            return workbook.GetAsStreamBytes();
        }

        /// <summary>
        /// Fills a section with one row per reservation, a blank row, and a bold totals row whose
        /// amounts are the sums of the rows above.
        /// </summary>
        private ReportModel.Section buildSection(List<ReservationBalance> pReservations, string pCurrencyFormat)
        {
            List<ReportColumn> columns = buildColumns(pCurrencyFormat);

            var section = mBuilder.NewSection();
            addColumns(section, columns);

            // One array is reused for every row; every slot is overwritten each pass, and each
            // cell receives the string itself, so later overwrites do not change rows already
            // added.
            string[] texts = new string[Col.Count];

            decimal totalGuest = 0;
            decimal totalCompany = 0;
            decimal totalAll = 0;

            foreach (ReservationBalance r in pReservations)
            {
                // Row total, e.g. guest 120.50 plus company 30.00 gives 150.50; the same value
                // feeds the grand total.
                decimal totalRow = r.BalanceGuest + r.BalanceCompany;

                texts[Col.Folio] = r.ReservationID.ToString(CultureInfo.InvariantCulture);
                texts[Col.Product] = getCellText(orDefault(r.ProductName, NoProductText), columns[Col.Product]);
                // The date is turned into text with the current culture, then passed to the cell
                // text formatter with the column's date format.
                texts[Col.Arrival] = getCellText(r.DateArrival.ToString(), columns[Col.Arrival]);
                texts[Col.Departure] = getCellText(r.DateDepart.ToString(), columns[Col.Departure]);
                texts[Col.Guest] = getCellText(orDefault(r.GuestName, NoGuestText), columns[Col.Guest]);
                texts[Col.BookedBy] = getCellText(orDefault(r.Company, NoAccountText), columns[Col.BookedBy]);
                texts[Col.BalanceGuest] = formatAmount(r.BalanceGuest);
                texts[Col.BalanceCompany] = formatAmount(r.BalanceCompany);
                texts[Col.Total] = formatAmount(totalRow);

                section.Rows.Add(newRow(columns, texts, false));

                totalGuest += r.BalanceGuest;
                totalCompany += r.BalanceCompany;
                totalAll += totalRow;
            }

            // Blank separator row; clearing also leaves the non-amount columns empty in the totals
            // row below.
            clearTexts(texts);
            section.Rows.Add(newRow(columns, texts, false));

            // Only the label and the three amount columns are set, so the text columns of the
            // totals row stay empty.
            texts[Col.Folio] = TotalsText;
            texts[Col.BalanceGuest] = formatAmount(totalGuest);
            texts[Col.BalanceCompany] = formatAmount(totalCompany);
            texts[Col.Total] = formatAmount(totalAll);

            section.Rows.Add(newRow(columns, texts, true));

            return section;
        }

        /// <summary>
        /// Column order here must match the Col indexes; the three balance columns are right
        /// aligned and use the venue currency format.
        /// </summary>
        private List<ReportColumn> buildColumns(string pCurrencyFormat)
        {
            var alignmentLeft = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var alignmentRight = ReportBuilder.XLDrawingHorizontalAlignment.right;

            List<ReportColumn> columns = new List<ReportColumn>(Col.Count);

            columns.Add(newColumn("Folio", 9, alignmentLeft, GeneralFormat));
            columns.Add(newColumn("Product", 13, alignmentLeft, NoFormat));
            columns.Add(newColumn("Arrival Date", 20, alignmentLeft, DateFormat));
            columns.Add(newColumn("Departure Date", 20, alignmentLeft, DateFormat));
            columns.Add(newColumn("Guest", 16, alignmentLeft, NoFormat));
            columns.Add(newColumn("BookedBy", 16, alignmentLeft, NoFormat));
            columns.Add(newColumn("Guest Balance", 16, alignmentRight, pCurrencyFormat));
            columns.Add(newColumn("Company Balance", 16, alignmentRight, pCurrencyFormat));
            columns.Add(newColumn("Total", 16, alignmentRight, pCurrencyFormat));

            return columns;
        }

        /// <summary>
        /// Width is given in characters and stored scaled by PixelsPerCharacter.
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
        /// Adds one header column per entry, each marked sticky.
        /// </summary>
        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
        {
            foreach (ReportColumn column in pColumns)
            {
                var newColumn = mBuilder.NewColumn(
                    column.Header,
                    true,
                    false,
                    FontColor,
                    BackColor,
                    0,
                    0,
                    column.Width,
                    1,
                    column.Alignment,
                    new List<int>());
                newColumn.Style.Sticky = true;
                pSection.Columns.Add(newColumn);
            }
        }

        /// <summary>
        /// Builds one row with a cell per column, taking alignment and number format from that
        /// column; pTexts needs at least pColumns.Count entries.
        /// </summary>
        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
        {
            var row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
            for (int i = 0; i < pColumns.Count; i++)
            {
                ReportColumn column = pColumns[i];
                row.Cells.Add(mBuilder.NewCell(pTexts[i], -1, ReportModel.EntityTypeEnum.None, pBold, false, FontColor, BackColor, 0, 1, column.Alignment, column.NumberFormat, "", false));
            }
            return row;
        }

        /// <summary>
        /// Sets every slot to an empty string rather than null.
        /// </summary>
        private void clearTexts(string[] pTexts)
        {
            for (int i = 0; i < pTexts.Length; i++)
            {
                pTexts[i] = "";
            }
        }

        /// <summary>
        /// Null or empty text gets the default; whitespace-only text is kept as is.
        /// </summary>
        private string orDefault(string pText, string pDefault)
        {
            return string.IsNullOrEmpty(pText) ? pDefault : pText;
        }

        private string getCellText(string pText, ReportColumn pColumn)
        {
            return mCellText.GetCellText(pText, pColumn.NumberFormat);
        }

        /// <summary>
        /// Zero, including 0.00, returns the cached zero text; any other amount goes through the
        /// currency formatter as a double.
        /// </summary>
        private string formatAmount(decimal pAmount)
        {
            return pAmount == 0 ? mZeroAmountText : mCurrencyFormatter.Format(toDouble(pAmount), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts by writing and reparsing invariant text, e.g. 1234.5m becomes "1234.5" and then
        /// 1234.5.
        /// </summary>
        private double toDouble(decimal pAmount)
        {
            return double.Parse(pAmount.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the workbook with 1-based column numbers: title and description, a blank row, the
        /// column header, one row per reservation, a blank row, and a bold totals row.
        /// </summary>
        private ClosedXML buildWorkbook(List<ReservationBalance> pReservations)
        {
            ClosedXML workbook = new ClosedXML(Header);
            // setHeader returns a row index; it is decremented so the first description line goes
            // on that returned row minus one.
            int rowIndex = workbook.setHeader(Header);
            rowIndex--;
            workbook.setCellValue(rowIndex++, 1, "This report creates a list of all reservations that fall between "
                + "a user specified time period that have outstanding balances due.");
            workbook.setCellValue(rowIndex++, 1, "The report includes No Show bookings with outstanding balances.");
            // Leaves a blank row between the description and the column header.
            rowIndex++;

            addWorkbookHeader(workbook, rowIndex);
            rowIndex++;

            decimal totalGuest = 0, totalCompany = 0, totalAll = 0;
            foreach (var r in pReservations)
            {
                decimal totalRow = r.BalanceCompany + r.BalanceGuest;
                workbook.setCellValue(rowIndex, 1, r.ReservationID);
                workbook.setCellValue(rowIndex, 2, orDefault(r.ProductName, NoProductText));
                workbook.setCellValue(rowIndex, 3, r.DateArrival.ToString());
                // Dates are written as text, so they are aligned left explicitly.
                workbook.setCellAlignment(rowIndex, 3, XLDrawingHorizontalAlignment.Left);
                workbook.setCellValue(rowIndex, 4, r.DateDepart.ToString());
                workbook.setCellAlignment(rowIndex, 4, XLDrawingHorizontalAlignment.Left);
                workbook.setCellValue(rowIndex, 5, orDefault(r.GuestName, NoGuestText));
                workbook.setCellValue(rowIndex, 6, orDefault(r.Company, NoAccountText));
                workbook.setCellValue(rowIndex, 7, r.BalanceGuest);
                workbook.setCellAlignment(rowIndex, 7, XLDrawingHorizontalAlignment.Right);
                workbook.setCellValue(rowIndex, 8, r.BalanceCompany);
                workbook.setCellAlignment(rowIndex, 8, XLDrawingHorizontalAlignment.Right);
                workbook.setCellValue(rowIndex, 9, totalRow);
                workbook.setCellAlignment(rowIndex, 9, XLDrawingHorizontalAlignment.Right);

                totalGuest += r.BalanceGuest;
                totalCompany += r.BalanceCompany;
                totalAll += totalRow;

                rowIndex++;
            }

            // Skips one row so the totals stand apart from the last reservation.
            rowIndex++;
            workbook.setRowFontBold(rowIndex);
            workbook.setCellValue(rowIndex, 1, TotalsText);
            workbook.setCellValue(rowIndex, 7, totalGuest);
            workbook.setCellAlignment(rowIndex, 7, XLDrawingHorizontalAlignment.Right);
            workbook.setCellValue(rowIndex, 8, totalCompany);
            workbook.setCellAlignment(rowIndex, 8, XLDrawingHorizontalAlignment.Right);
            workbook.setCellValue(rowIndex, 9, totalAll);
            workbook.setCellAlignment(rowIndex, 9, XLDrawingHorizontalAlignment.Right);

            return workbook;
        }

        /// <summary>
        /// Styles the header row and the data columns: font size 8, bold header, widths in
        /// characters, right alignment and currency format for columns 7 to 9, text format for
        /// column 1 and the date format for columns 3 and 4.
        /// </summary>
        private void addWorkbookHeader(ClosedXML pWorkbook, int pRow)
        {
            for (int i = 0; i < 10; i++)
            {
                pWorkbook.setColFontSize(i, 8);
            }

            pWorkbook.addRowToColumnHeadersRange(pRow);
            pWorkbook.setRowFontBold(pRow);

            string[] headers = new string[] {"Folio", "Product", "Arrival Date", "Departure Date", "Guest", "BookedBy",
                    "Guest Balance", "Company Balance", "Total"};
            // Same character widths as buildColumns, without the pixel scaling used by the
            // section.
            int[] widths = new int[] { 9, 13, 20, 20, 16, 16, 16, 16, 16 };
            for (int colNumber = 1; colNumber <= headers.Length; colNumber++)
            {
                pWorkbook.setCellValue(pRow, colNumber, headers[colNumber - 1]);
                if (colNumber >= 7)
                {
                    pWorkbook.setColAlignment(colNumber, XLDrawingHorizontalAlignment.Right);
                }
                pWorkbook.setColWidth(colNumber, widths[colNumber - 1]);
            }

            pWorkbook.setColFormat(1, "@");
            pWorkbook.setColFormat(3, DateFormat);
            pWorkbook.setColFormat(4, DateFormat);
            pWorkbook.setColFormat(7, pWorkbook.getCurrencyFormat());
            pWorkbook.setColFormat(8, pWorkbook.getCurrencyFormat());
            pWorkbook.setColFormat(9, pWorkbook.getCurrencyFormat());
        }

        /// <summary>
        /// Runs the report batch and returns the reservations that pass isOutstanding, in
        /// ReservationID order; any failure is logged and rethrown wrapped with a fixed message.
        /// </summary>
        private async Task<List<ReservationBalance>> loadOutstandingReservations(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            const string SUBJECT_ERROR_MSG = "The Outstanding Balances report could not load its reservations.";

            try
            {
                using (var DB = GetDatabaseHandler(""))
                {
                    // The status filter is added only when a specific status is requested.
                    DB.CreateCommand(getReportSql(pReservationStatus != AllStatuses));
                    DB.SetCommandTimeout(0);

                    // Both dates are cut to midnight, so the overlap test in the batch compares
                    // against the start of each day.
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@ReservationStatusID", DbType.Int32, pReservationStatus, ParameterDirection.Input);
                    DB.AddParameter("@VenueID", DbType.Int32, GarletorCache.ActiveVenue.VenueID, ParameterDirection.Input);
                    // @Now limits allocated payments to those with a bank date before this moment.
                    DB.AddParameter("@Now", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
                    DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@MinAllocation", DbType.Currency, MinAllocation, ParameterDirection.Input);

                    List<ReservationBalance> reservations = new List<ReservationBalance>();
                    using (var reader = await DB.ExecuteReader(true))
                    {
                        while (await reader.ReadAsync())
                        {
                            // Filtering happens here rather than in SQL, so rows whose balances
                            // net to zero are read and then dropped.
                            ReservationBalance reservation = await readReservation(DB, reader);
                            if (isOutstanding(reservation))
                            {
                                reservations.Add(reservation);
                            }
                        }
                    }
                    return reservations;
                }
            }
            catch (Exception ex)
            {
                // Logs against the active venue, then throws a new exception with the same message
                // and the original as inner exception.
                const string MSG = SUBJECT_ERROR_MSG;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ReportGenerationFailed, MSG, ex);
                throw new Exception(MSG, ex);
            }
        }

        /// <summary>
        /// Keeps a reservation when at least one balance part is positive and the sum is not
        /// treated as zero by GarletorCache.IsZero; e.g. guest 50 and company -50 is dropped, as is
        /// guest -20 and company -5.
        /// </summary>
        private bool isOutstanding(ReservationBalance pReservation)
        {
            return (pReservation.BalanceGuest > 0 || pReservation.BalanceCompany > 0)
                && !GarletorCache.IsZero(pReservation.BalanceGuest + pReservation.BalanceCompany);
        }

        /// <summary>
        /// Reads the final SELECT by ordinal: 0 id, 1 product, 2 and 3 dates, 4 guest name, 5
        /// company name, 6 has-transactions flag, 7 guest sum, 8 company sum, 9 allocated. With no
        /// transactions, columns 7 and 8 are not read and both sums are 0. Column 9 is always added
        /// to the company balance, e.g. company 200.00 with allocated -150.00 gives 50.00.
        /// </summary>
        private async Task<ReservationBalance> readReservation(IDatabase pDB, System.Data.Common.DbDataReader pReader)
        {
            var hasTransactions = await pDB.SQLGetBoolean(pReader, 6);
            var guest = hasTransactions ? await pDB.SQLGetDecimal(pReader, 7) : 0;
            var company = hasTransactions ? await pDB.SQLGetDecimal(pReader, 8) : 0;
            return new ReservationBalance()
            {
                ReservationID = await pDB.SQLGetId(pReader, 0),
                ProductName = await pDB.SQLGetString(pReader, 1),
                DateArrival = await pDB.SQLGetDateTime(pReader, 2),
                DateDepart = await pDB.SQLGetDateTime(pReader, 3),
                GuestName = await pDB.SQLGetString(pReader, 4),
                Company = await pDB.SQLGetString(pReader, 5),
                BalanceGuest = guest,
                BalanceCompany = company + await pDB.SQLGetDecimal(pReader, 9)
            };
        }

        /// <summary>
        /// Builds one batch that uses temporary tables: #Res holds reservations overlapping the
        /// range, optionally of one status, flagged as conference when either conference column is
        /// true. #Own sums non-cancelled venue transactions for non-conference reservations,
        /// splitting those without an account (guest) from those with one (company). #Conf does the
        /// same for conference reservations, summing transactions of linked conference
        /// reservations. #Has marks reservations with any transaction. #Inv and #Alloc total
        /// allocated payments on non-cancelled account invoices per reservation.
        /// </summary>
        private string getReportSql(bool pFilterStatus)
        {
           // Guest sums are rounded after summing, while company amounts are rounded per
           // transaction before summing. In #Alloc, only payment allocations count whose
           // transaction has no reservation, matches one of the reservation's accounts or bill
           // accounts, and has a payment or expense type. The final SELECT joins everything to
           // #Res, taking conference or own sums according to the flag, builds the guest name as
           // first and last name with missing parts blank, orders by ReservationID, and drops all
           // temporary tables at the end.
           return "SET NOCOUNT ON; "
               + "CREATE TABLE #Res (ReservationID INT NOT NULL PRIMARY KEY, IsConf BIT NOT NULL, DateArrival DATETIME NULL, DateDepart DATETIME NULL, ProductID INT NULL, ContactID INT NULL, Other_AccountID INT NULL, Agent_AccountID INT NULL, Agent2_AccountID INT NULL); "
               + "INSERT INTO #Res (ReservationID, IsConf, DateArrival, DateDepart, ProductID, ContactID, Other_AccountID, Agent_AccountID, Agent2_AccountID) "
               + "SELECT R.ReservationID, CASE WHEN R.IsConference = @True OR R.IsConfRoom = @True THEN @True ELSE @False END, "
               + "R.DateArrival, R.DateDepart, R.ProductID, R.ContactID, R.Other_AccountID, R.Agent_AccountID, R.Agent2_AccountID "
               + "FROM SdReservations R WITH (NOLOCK) "
               + "WHERE R.DateArrival <= @EndDate AND R.DateDepart >= @StartDate" + (pFilterStatus ? " AND R.ReservationStatusID = @ReservationStatusID" : "") + "; "

               + "SELECT T.ReservationID, "
               + "ROUND(SUM(CASE WHEN T.AccountID IS NULL THEN T.Amount END), 2) AS Guest, "
               + "SUM(CASE WHEN T.AccountID IS NOT NULL THEN ROUND(T.Amount, 2) END) AS Company INTO #Own "
               + "FROM #Res X INNER JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = X.ReservationID "
               + "WHERE X.IsConf = @False AND T.VenueID = @VenueID AND T.Cancel_TransactionID IS NULL GROUP BY T.ReservationID; "

               + "SELECT S.Conf_ReservationID AS ReservationID, "
               + "ROUND(SUM(CASE WHEN T.AccountID IS NULL THEN T.Amount END), 2) AS Guest, "
               + "SUM(CASE WHEN T.AccountID IS NOT NULL THEN ROUND(T.Amount, 2) END) AS Company INTO #Conf "
               + "FROM SdReservations S WITH (NOLOCK) "
               + "INNER JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = S.ReservationID "
               + "WHERE S.Conf_ReservationID IN (SELECT X.ReservationID FROM #Res X WHERE X.IsConf = @True) "
               + "AND (S.IsConference = @True OR S.IsConfRoom = @True) "
               + "AND T.VenueID = @VenueID AND T.Cancel_TransactionID IS NULL GROUP BY S.Conf_ReservationID; "              

               + "SELECT X.ReservationID INTO #Has "
               + "FROM #Res X WHERE EXISTS (SELECT 1 FROM SdTransactions O WITH (NOLOCK) WHERE O.ReservationID = X.ReservationID); "

               + "SELECT I.InvoiceID, I.ReservationID, I.AccountID, I.ContactID INTO #Inv "
               + "FROM #Res X INNER JOIN SdInvoices I WITH (NOLOCK) ON I.ReservationID = X.ReservationID "
               + "WHERE I.IsCancelled = @False AND I.AccountID IS NOT NULL; "

               + "SELECT G.ReservationID, SUM(G.Allocated) AS Allocated INTO #Alloc FROM "
               + "(SELECT V.ReservationID, V.AccountID, V.ContactID, SUM(XI.Amount) AS Allocated FROM #Inv V "
               + "INNER LOOP JOIN #Res X ON X.ReservationID = V.ReservationID "
               + "INNER LOOP JOIN SxInvoiceTransaction XI WITH (NOLOCK) ON XI.InvoiceID = V.InvoiceID "
               + "INNER LOOP JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = XI.TransactionID "
               + "WHERE (T.AccountID = X.Other_AccountID OR T.AccountID = X.Agent_AccountID OR T.AccountID = X.Agent2_AccountID "
               + "OR T.AccountID IN (SELECT B.AccountID FROM SxReservationBillAccounts B WITH (NOLOCK) WHERE B.ReservationID = V.ReservationID)) "
               + "AND XI.IsCancelled = @False AND XI.IsPayment = @True AND XI.IsAllocated = @True AND T.Cancel_TransactionID IS NULL "
               + "AND T.ReservationID IS NULL AND T.BankDate < @Now AND (T.PaymentTypeID IS NOT NULL OR T.ExpenseTypeID IS NOT NULL) "
               + "GROUP BY V.ReservationID, V.AccountID, V.ContactID) G WHERE ABS(G.Allocated) >= @MinAllocation GROUP BY G.ReservationID; "

               + "SELECT X.ReservationID, P.Name + ' -  ' + P.Description AS ProductName, X.DateArrival, X.DateDepart, "
               + "CASE WHEN C.ContactID IS NULL THEN NULL ELSE ISNULL(C.Firstname, '') + ' - ' + ISNULL(C.Lastname, '') END AS GuestName, "
               + "A.Name AS Company, CASE WHEN H.ReservationID IS NULL THEN @False ELSE @True END AS HasTransactions, "
               + "CASE WHEN X.IsConf = @True THEN F.Guest ELSE W.Guest END as Guest, "
               + "CASE WHEN X.IsConf = @True THEN F.Company ELSE W.Company END as Company, L.Allocated "

               + "FROM #Res X "
               + "LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = X.ProductID "
               + "LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = X.ContactID "
               + "LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = X.Other_AccountID "
               + "LEFT JOIN #Has H ON H.ReservationID = X.ReservationID "
               + "LEFT JOIN #Own W ON W.ReservationID = X.ReservationID "
               + "LEFT JOIN #Conf F ON F.ReservationID = X.ReservationID "
               + "LEFT JOIN #Alloc L ON L.ReservationID = X.ReservationID "

               + "ORDER BY X.ReservationID; "

               + "DROP TABLE #Alloc; DROP TABLE #Inv; DROP TABLE #Has; DROP TABLE #Conf; DROP TABLE #Own; DROP TABLE #Res;";
        }

    }
}
