/*
 * Builds a spreadsheet-style report of the active venue's reservations whose balance is not zero,
 * with one totals row at the end. The public report method sets up the currency formatter,
 * declares fifteen column definitions and turns them into header columns. It then loads
 * reservation rows through one multi-statement SQL batch and writes one formatted row per
 * reservation before adding the totals. The column definitions, the `Col` index constants, the
 * text array and the reader's column ordinals all use the same fifteen-position order, so all four
 * must change together. The currency formatter is an instance field set at the start of each
 * report call, and every amount cell uses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using ExcelNumberFormat;
using BelraBex;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Each instance keeps one `ReportBuilder` and two formatters across calls. A report call
    /// replaces `mCurrencyFormatter`, so two calls running at once on one instance share that
    /// field.
    /// </summary>
    public class AllOutstandingBalances
    {
        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        private const string GeneralFormat = "";
        private const string InvoiceFormat = "General";
        private const string DateFormat = "dd/MM/yyyy";
        private const string CountFormat = "0";
        /// <summary>
        /// Shown in the Company column when the reservation has no agent company name, that is,
        /// when the name is null or empty.
        /// </summary>
        private const string NoCompanyText = "<Guest>";
        /// <summary>
        /// Shown in the Invoice column when the invoice ID read is zero or negative.
        /// </summary>
        private const string NoInvoiceText = "n/a";
        private const int AllStatuses = -1;
        /// <summary>
        /// A guest count equal to this value is shown as a blank cell instead of "-1".
        /// </summary>
        private const int NoCount = -1;
        /// <summary>
        /// Column widths are given in characters and turned into pixels, so a width of 20 becomes
        /// 180 pixels.
        /// </summary>
        private const int PixelsPerCharacter = 9;
        private readonly ReportBuilder mBuilder = new ReportBuilder();
        private readonly NumberFormat mGeneralFormatter = new NumberFormat("General");
        /// <summary>
        /// Left unset until `AllOutstandingBalancesReport` assigns it. `formatAmount` would fail if
        /// it were called before that.
        /// </summary>
        private NumberFormat mCurrencyFormatter;

        public async Task<ReportModel> AllOutstandingBalancesReport(int pReservationStatus)
        {
            var description = new List<string>
            {
                "All Reservations with outstanding balances",
                "All active reservations between selected dates (not cancelled reservations)."
            };

            // The currency format is built from the venue's currency symbol. The same string is
            // used for the amount columns' cell format and for the formatter that writes the
            // amount text, so both show the same symbol.
            var currencyFormat = ClosedXML.BuildCurrencyFormat(GarletorCache.ActiveVenue.CurrencySymbol);
            mCurrencyFormatter = new NumberFormat(currencyFormat);
            var columns = buildColumns(currencyFormat);
            var section = mBuilder.NewSection();

            addColumns(section, columns);
            // Rows are loaded only after the header columns are added to the section. Any loading
            // failure is logged and rethrown before a model is built.
            var reservations = await loadReservations(pReservationStatus);
            var cellText = ClosedXML.CreateCellTextFormatter();
            addReservationRows(section, columns, reservations, cellText);

            // The report has no date range of its own, so the generation time is used as both the
            // start and the end date.
            DateTime now = Methods.GetCurrentDate();
            var model = new ReportModel("All Reservations with outstanding balances", new List<string>(), description, now, now, false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"),
                HideDefaultPage = false
            };

            model.AddSection(section);
            return model;
        }

        /// <summary>
        /// Column order here sets each column's index. `Col` and `addReservationRows` rely on that
        /// order, for example Sales at index 8 and Remarks at index 14.
        /// </summary>
        private List<ReportColumn> buildColumns(string pCurrencyFormat)
        {
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var center = ReportBuilder.XLDrawingHorizontalAlignment.center;
            var right = ReportBuilder.XLDrawingHorizontalAlignment.right;

            return new List<ReportColumn>
            {
                newColumn("Folio", 10, left, GeneralFormat),
                newColumn("Invoice", 10, left, InvoiceFormat),
                newColumn("Arrival Date", 10, left, DateFormat),
                newColumn("Departure Date", 10, left, DateFormat),
                newColumn("Company", 15, left, GeneralFormat),
                newColumn("Guest", 15, left, GeneralFormat),
                newColumn("Adults", 8, center, CountFormat),
                newColumn("Children", 8, center, CountFormat),
                newColumn("Sales (charges)", 20, right, pCurrencyFormat),
                newColumn("Expenses ", 20, right, pCurrencyFormat),
                newColumn("Gross Profit (excluding Tax)", 20, right, pCurrencyFormat),
                newColumn("Gross Profit (Including  Tax)", 20, right, pCurrencyFormat),
                newColumn("Payments Received", 20, right, pCurrencyFormat),
                newColumn("Balance", 20, right, pCurrencyFormat),
                newColumn("Remarks", 20, left, pCurrencyFormat)
            };
        }

        private ReportColumn newColumn(string pHeader,
                                     int pWidth,
                                     ReportBuilder.XLDrawingHorizontalAlignment pAlignment,
                                     string pNumberFormat)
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
        /// Each definition becomes a bold header cell at layer 1, and the character width is scaled
        /// by `PixelsPerCharacter`.
        /// </summary>
        private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
        {
            foreach (var column in pColumns)
            {
                var reportColumn = mBuilder.NewColumn(column.Header,
                                                      true,
                                                      false,
                                                      FontColor,
                                                      BackColor,
                                                      0,
                                                      0,
                                                      column.Width * PixelsPerCharacter,
                                                      1, //Header is at layer 1.
                                                      column.Alignment,
                                                      new List<int>());
                reportColumn.Style.Sticky = true;
                pSection.Columns.Add(reportColumn);
            }
        }

        /// <summary>
        /// Writes one row for each reservation whose balance is not zero and adds up six amounts as
        /// it goes. It then adds a bold totals row that shows only those six sums. If no
        /// reservation remains, the totals row is still added, with every amount at 0.
        /// </summary>
        private void addReservationRows(ReportModel.Section pSection,
                                      List<ReportColumn> pColumns,
                                      List<ReservationRow> pReservations,
                                      ClosedXML pCellText)
        {
            // This one array is reused for every row. Each of the fifteen slots is overwritten
            // before `newRow` reads it, so nothing from a previous reservation carries over.
            var texts = new string[15];
            double salesTotal = 0;
            double expensesTotal = 0;
            double profitExclTaxTotal = 0;
            double profitInclTaxTotal = 0;
            double paymentsTotal = 0;
            double balanceTotal = 0;

            foreach (var reservation in pReservations)
            {
                // The SQL already drops zero balances, and this check drops them again using the
                // cache's zero test. Skipped rows are also left out of the totals.
                if (GarletorCache.IsZero(reservation.Balance))
                {
                    continue;
                }

                double sales = toDouble(reservation.Sales);
                double expenses = toDouble(reservation.Expenses);
                // Profit excluding tax adds the two tax-exclusive figures from the query, which
                // are sales minus sales tax and expenses minus expenses tax.
                double profitExclTax = toDouble(reservation.SalesExclTax + reservation.ExpensesExclTax);
                // Profit including tax is the plain sum of the two amounts as stored. For example,
                // sales 500 and expenses -120 give 380.
                double profitInclTax = sales + expenses;
                double payments = toDouble(reservation.Payments);
                double balance = toDouble(reservation.Balance);

                texts[Col.Folio] = formatGeneral(reservation.ReservationID);
                // For example, an invoice ID of 1042 is shown as "1042", while 0 is shown as
                // "n/a".
                texts[Col.Invoice] = reservation.InvoiceID > 0 ? reservation.InvoiceID.ToString(CultureInfo.InvariantCulture)
                                                               : NoInvoiceText;
                texts[Col.Arrival] = reservation.DateArrival.ToString(DateFormat, CultureInfo.InvariantCulture);
                texts[Col.Departure] = reservation.DateDepart.ToString(DateFormat, CultureInfo.InvariantCulture);
                // Company and Guest go through the cell-text formatter with the general format. An
                // empty company name is replaced with the placeholder first.
                texts[Col.Company] = pCellText.GetCellText(string.IsNullOrEmpty(reservation.Company) ? NoCompanyText 
                                                                                                     : reservation.Company, GeneralFormat);
                texts[Col.Guest] = pCellText.GetCellText(reservation.Guest, GeneralFormat);
                texts[Col.Adults] = formatCount(reservation.Adults);
                texts[Col.Children] = formatCount(reservation.Children);
                texts[Col.Sales] = formatAmount(sales);
                texts[Col.Expenses] = formatAmount(expenses);
                texts[Col.ProfitExclTax] = formatAmount(profitExclTax);
                texts[Col.ProfitInclTax] = formatAmount(profitInclTax);
                texts[Col.Payments] = formatAmount(payments);
                texts[Col.Balance] = formatAmount(balance);
                // Remarks are formatted with the Remarks column's own number format, which is the
                // format passed to `buildColumns`.
                texts[Col.Remarks] = pCellText.GetCellText(reservation.Remarks, pColumns[Col.Remarks].NumberFormat);
                pSection.Rows.Add(newRow(pColumns, texts, false));

                salesTotal += sales;
                expensesTotal += expenses;
                profitExclTaxTotal += profitExclTax;
                profitInclTaxTotal += profitInclTax;
                paymentsTotal += payments;
                balanceTotal += balance;
            }

            // All fifteen slots are blanked so that the totals row shows only the six summed
            // amount columns.
            clearTexts(texts);
            texts[Col.Sales] = formatAmount(salesTotal);
            texts[Col.Expenses] = formatAmount(expensesTotal);
            texts[Col.ProfitExclTax] = formatAmount(profitExclTaxTotal);
            texts[Col.ProfitInclTax] = formatAmount(profitInclTaxTotal);
            texts[Col.Payments] = formatAmount(paymentsTotal);
            texts[Col.Balance] = formatAmount(balanceTotal);
            // `true` makes every cell of the totals row bold.
            pSection.Rows.Add(newRow(pColumns, texts, true));
        }

        /// <summary>
        /// Builds one row with a cell for every column. Each cell takes its text from the same
        /// index in `pTexts`, and its alignment and number format from the column. `pTexts` must
        /// therefore hold at least as many entries as there are columns.
        /// </summary>
        private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
        {
            var row = mBuilder.NewRow(-1,
                                      (ReportModel.EntityTypeEnum)(-1),
                                      false,
                                      false,
                                      string.Empty,
                                      string.Empty,
                                      0,
                                      30);

            for (int i = 0; i < pColumns.Count; i++)
            {
                var column = pColumns[i];
                row.Cells.Add(mBuilder.NewCell(pTexts[i],
                                               -1,
                                               (ReportModel.EntityTypeEnum)(-1),
                                               pBold,
                                               false,
                                               FontColor,
                                               BackColor,
                                               0,
                                               1, //Content is at layer 1.
                                               column.Alignment,
                                               column.NumberFormat,
                                               string.Empty,
                                               false));
            }

            return row;
        }

        private void clearTexts(string[] pTexts)
        {
            for (int index = 0; index < pTexts.Length; index++)
            {
                pTexts[index] = string.Empty;
            }
        }

        /// <summary>
        /// For example, 2 becomes "2" and -1 becomes an empty string. Any other negative value is
        /// written as it is.
        /// </summary>
        private string formatCount(int pCount)
        {
            if (pCount == NoCount)
            {
                return string.Empty;
            }

            return pCount.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Applies the Excel "General" format with the invariant culture. The integer reservation
        /// ID is widened to a double to call it.
        /// </summary>
        private string formatGeneral(double pValue)
        {
            return mGeneralFormatter.Format(pValue, CultureInfo.InvariantCulture);
        }

        private string formatAmount(double pAmount)
        {
            return mCurrencyFormatter.Format(pAmount, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a decimal to a double by writing it as invariant text and parsing that text
        /// back. For example, 1234.50m becomes the text "1234.50" and then the double 1234.5.
        /// </summary>
        private double toDouble(decimal pAmount)
        {
            return double.Parse(pAmount.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Opens a database handle, runs the SQL batch with the venue and boolean parameters, and
        /// reads every returned row. The handle and reader are disposed when the method ends. Any
        /// failure is logged against the active venue and rethrown wrapped in an exception with the
        /// same message.
        /// </summary>
        private async Task<List<ReservationRow>> loadReservations(int pReservationStatus)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Whether the status clause goes into the SQL text is decided by the same test
                    // that later adds the matching parameter. These two must stay in step, or the
                    // query would reference a parameter that does not exist.
                    DB.CreateCommand(getReservationsSql(pReservationStatus != AllStatuses), null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@VenueID", DbType.Int32, GarletorCache.ActiveVenue.VenueID, ParameterDirection.Input);
                    DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
                    DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
                    if (pReservationStatus != AllStatuses)
                    {
                        DB.AddParameter("@ReservationStatusID", DbType.Int32, pReservationStatus, ParameterDirection.Input);
                    }

                    using (DbDataReader reader = await DB.ExecuteReader(pCloseSQLcmd: true))
                    {
                        // Reading happens inside the `using` blocks, so the reader and handle stay
                        // open until the whole list is built.
                        return await readReservations(DB, reader);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "The All Outstanding Balances report could not load its reservations.";
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DataError, message, ex);
                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Reads rows until the reader is exhausted. Ordinals 0 to 14 follow the column order of
        /// the final SELECT: ID, invoice, arrival, departure, company, guest, adults, children,
        /// sales, expenses, the two tax-exclusive amounts, payments, balance and remarks.
        /// </summary>
        private async Task<List<ReservationRow>> readReservations(IDatabase pDB, DbDataReader pReader)
        {
            var reservations = new List<ReservationRow>();
            while (await pReader.ReadAsync())
            {
                reservations.Add(new ReservationRow
                {
                    ReservationID = await pDB.SQLGetId(pReader, 0),
                    InvoiceID = await pDB.SQLGetId(pReader, 1),
                    DateArrival = await pDB.SQLGetDateTime(pReader, 2),
                    DateDepart = await pDB.SQLGetDateTime(pReader, 3),
                    Company = await pDB.SQLGetString(pReader, 4),
                    Guest = await pDB.SQLGetString(pReader, 5),
                    Adults = await pDB.SQLGetId(pReader, 6),
                    Children = await pDB.SQLGetId(pReader, 7),
                    Sales = await pDB.SQLGetDecimal(pReader, 8),
                    Expenses = await pDB.SQLGetDecimal(pReader, 9),
                    SalesExclTax = await pDB.SQLGetDecimal(pReader, 10),
                    ExpensesExclTax = await pDB.SQLGetDecimal(pReader, 11),
                    Payments = await pDB.SQLGetDecimal(pReader, 12),
                    Balance = await pDB.SQLGetDecimal(pReader, 13),
                    Remarks = await pDB.SQLGetString(pReader, 14),
                });
            }

            return reservations;
        }

        /// <summary>
        /// The account and contact table names come from the cache's shared-table lookup and are
        /// placed directly into the SQL text. Every other value in the batch is passed as a
        /// parameter.
        /// </summary>
        private string getReservationsSql(bool pFilterStatus)
        {
            string accountTableName = GarletorCache.GetSharedTableName("SdAccounts");
            string contactTableName = GarletorCache.GetSharedTableName("SdContacts");
            // The first statement totals non-cancelled transactions into `#Totals` by owning
            // reservation, using `Conf_ReservationID` when it is set. Its sales, expense and
            // payment sums count only this venue, while `Charges` counts every non-payment row.
            // The second statement puts allocated invoice payments for transactions without a
            // reservation into `#Allocated`. The final SELECT adds both together, takes the lowest
            // matching invoice ID, and keeps active non-conference reservations whose balance is
            // not zero, sorted by ID. The temp tables are dropped at the end.
            return "SELECT CASE WHEN X.Conf_ReservationID IS NULL THEN X.ReservationID ELSE X.Conf_ReservationID END AS OwnerID, " +
                          "SUM(CASE WHEN X.VenueID = @VenueID AND X.ProductID IS NOT NULL THEN X.Amount END) AS Sales, " +
                          "SUM(CASE WHEN X.VenueID = @VenueID AND X.ProductID IS NOT NULL THEN X.Tax1 END) AS SalesTax, " +
                          "SUM(CASE WHEN X.VenueID = @VenueID AND X.ExpenseTypeID IS NOT NULL THEN X.Amount END) AS Expenses, " +
                          "SUM(CASE WHEN X.VenueID = @VenueID AND X.ExpenseTypeID IS NOT NULL THEN X.Tax1 END) AS ExpensesTax, " +
                          "SUM(CASE WHEN X.VenueID = @VenueID AND X.PaymentTypeID IS NOT NULL THEN X.Amount END) AS Payments, " +
                          "SUM(CASE WHEN X.PaymentTypeID IS NULL THEN X.Amount END) AS Charges " +
                     "INTO #Totals " +
                     "FROM SdTransactions X WITH (NOLOCK) " +
                     "WHERE X.Cancel_TransactionID IS NULL " +
                     "  AND (X.ReservationID IS NOT NULL OR X.Conf_ReservationID IS NOT NULL) " +
                     "GROUP BY CASE WHEN X.Conf_ReservationID IS NULL THEN X.ReservationID ELSE X.Conf_ReservationID END; " +
                    "SELECT I.ReservationID, " +
                          "SUM(S.Amount) AS Allocated " +
                     "INTO #Allocated " +
                     "FROM SxInvoiceTransaction S WITH (NOLOCK) INNER JOIN SdInvoices I WITH (NOLOCK) " +
                       "ON I.InvoiceID = S.InvoiceID " +
                     "INNER JOIN SdTransactions X WITH (NOLOCK) ON X.TransactionID = S.TransactionID " +
                     "WHERE I.AccountID IS NOT NULL AND I.ReservationID IS NOT NULL " +
                       "AND I.IsCancelled = @False AND S.IsCancelled = @False AND S.IsPayment = @True AND S.IsAllocated = @True " +
                       "AND X.Cancel_TransactionID IS NULL AND X.ReservationID IS NULL " +
                       "AND (X.PaymentTypeID IS NOT NULL OR X.ExpenseTypeID IS NOT NULL) " +
                     "GROUP BY I.ReservationID; " +
                    "SELECT R.ReservationID, (SELECT TOP 1 V.InvoiceID " +
                              "FROM (SELECT N.InvoiceID FROM SdInvoices N WITH (NOLOCK) WHERE N.IsCancelled = @False " +
                                       "AND N.IsProforma = @False AND N.Conf_ReservationID IS NULL " +
                                       "AND N.ReservationID = R.ReservationID " +
                                     "UNION ALL " +
                                     "SELECT N.InvoiceID FROM SdInvoices N WITH (NOLOCK) " +
                                     "WHERE N.Conf_ReservationID = R.ReservationID) V ORDER BY V.InvoiceID) AS InvoiceID, " +
                           "R.DateArrival, R.DateDepart, " +
                           "(SELECT A.Name FROM " + accountTableName + " A WITH (NOLOCK) WHERE A.AccountID = R.Agent_AccountID) AS Company, " +
                           "(SELECT TOP (1) C.Firstname + ' ' + C.Lastname " +
                              "FROM " + contactTableName + " C WITH (NOLOCK) WHERE C.ContactID = R.ContactID) AS Guest, " +
                           "CAST(R.Adults AS INT) AS Adults, CAST(R.Child1 + R.Child2 + R.Child3 AS INT) AS Children, " +
                           "T.Sales, T.Expenses, " +
                           "T.Sales - T.SalesTax AS SalesExclTax, T.Expenses - T.ExpensesTax AS ExpensesExclTax, " +
                           "P.Payments, ISNULL(T.Charges, 0) + P.Payments AS Balance, R.Remarks " +
                     "FROM SdReservations R WITH (NOLOCK) " +
                     "LEFT JOIN #Totals T ON T.OwnerID = R.ReservationID " +
                     "LEFT JOIN #Allocated L ON L.ReservationID = R.ReservationID " +
                     "CROSS APPLY (SELECT ISNULL(T.Payments, 0) + ISNULL(L.Allocated, 0) AS Payments) P " +
                    "WHERE R.IsConfRoom = @False AND R.IsActive = @True " +
                      "AND ISNULL(T.Charges, 0) + P.Payments <> 0" + 
                          (pFilterStatus ? " AND R.ReservationStatusID = @ReservationStatusID" : string.Empty) + 
                   " ORDER BY R.ReservationID; " +
                    "DROP TABLE #Totals; DROP TABLE #Allocated;";
        }

        /// <summary>
        /// Array indexes for the fifteen report columns, matching the order in `buildColumns`.
        /// </summary>
        private static class Col
        {
            public const int Folio = 0;
            public const int Invoice = 1;
            public const int Arrival = 2;
            public const int Departure = 3;
            public const int Company = 4;
            public const int Guest = 5;
            public const int Adults = 6;
            public const int Children = 7;
            public const int Sales = 8;
            public const int Expenses = 9;
            public const int ProfitExclTax = 10;
            public const int ProfitInclTax = 11;
            public const int Payments = 12;
            public const int Balance = 13;
            public const int Remarks = 14;
            public const int Count = 15;
        }

        /// <summary>
        /// One row read from the query. The two tax-exclusive amounts come straight from the SQL,
        /// which computes them as the total minus its tax.
        /// </summary>
        private sealed class ReservationRow
        {
            public int ReservationID;
            public int InvoiceID;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public string Company;
            public string Guest;
            public int Adults;
            public int Children;
            public decimal Sales;
            public decimal Expenses;
            public decimal SalesExclTax;
            public decimal ExpensesExclTax;
            public decimal Payments;
            public decimal Balance;
            public string Remarks;
        }

        /// <summary>
        /// A column definition with its width in characters. `addColumns` turns it into a header,
        /// and `newRow` uses its alignment and number format for each cell.
        /// </summary>
        private sealed class ReportColumn
        {
            public string Header;
            public int Width;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
            public string NumberFormat;
        }
    }
}
