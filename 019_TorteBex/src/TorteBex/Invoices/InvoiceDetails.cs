/*
 * Produces the Invoice Details report, with one row per non-cancelled invoice in a date range and
 * a totals row after them. Each row shows reservation, guest and account details and ten amount
 * columns. GetInvoiceDetailsReport picks a date filter and stores the venue currency format in
 * instance fields. It then builds the column layout and loads rows through a three-step SQL batch,
 * writing each invoice as a row of text cells. buildColumns and addInvoiceRows must list columns
 * in the same order, because cells are matched to columns by position only. The currency fields
 * must be set before buildColumns and any amount formatting, since both read them.
 */
namespace TorteBex.Invoices {
  using System;
  using System.Collections.Generic;
  using System.Data.Common;
  using System.Data.SqlTypes;
  using System.Globalization;
  using System.Threading.Tasks;
  using DatabaseHandlers;
  using DatabaseHandlers.DatabaseInterface;
  using Infrastructure.Common.Models;
  using Logging;
  using BelraBex;

  public class InvoiceDetails {
    /// <summary>
    ///   Holds details of an invoice.
    /// </summary>
    private sealed class InvoiceRow {
      public int InvoiceID;
      public DateTime IssueDate;
      public DateTime DateCreated;
      public string UserName;
      /// <summary>
      /// A value of -1 is shown as an empty Folio cell.
      /// </summary>
      public int ReservationID;
      /// <summary>
      /// When Arrival or Departure equals SqlDateTime.MinValue, the Arrival, Departure and Nights
      /// cells are left blank.
      /// </summary>
      public DateTime Arrival;
      public DateTime Departure;
      public string Guest;
      public string Account;
      public decimal Expenses;
      public decimal Payments;
      public string ESDInvoiceNumber;
      public decimal AccommodationExcl;
      public decimal ExtrasExcl;
      public decimal Levies;
      public decimal TotalExcl;
      public decimal Tax;
      public decimal TotalIncl;
      /// <summary>
      /// Only shown when ESD columns are included, and a zero rate gives a blank cell.
      /// </summary>
      public decimal ExchangeRate;
      /// <summary>
      /// The query wraps this in ISNULL, so it is 0 for invoices with no allocated transactions.
      /// </summary>
      public decimal AllocatedAmount;
    }

    /// <summary>
    ///   Holds details of a report column.
    /// </summary>
    private sealed class ReportColumn {
      public string Header;
      /// <summary>
      /// Width in characters; addColumns multiplies it by PixelsPerCharacter, so 17 becomes 153
      /// pixels.
      /// </summary>
      public int Width;
      public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
      public string NumberFormat;
      /// <summary>
      /// Makes this column's cells bold on invoice rows only; the totals row is bold in every
      /// column regardless.
      /// </summary>
      public bool Bold;
    }

    /// <summary>
    ///   Holds details of an invoice-amount column.
    /// </summary>
    private sealed class AmountColumn {
      public string Header;
      public bool Bold;
      /// <summary>
      /// Picks or derives the amount for one invoice; the value is both printed and added to its
      /// column's running total.
      /// </summary>
      public Func<InvoiceRow, decimal> GetAmount;
    }

    /// <summary>
    ///   Holds details of the report columns layout.
    /// </summary>
    private sealed class ColumnLayout {
      /// <summary>
      /// Index of the first amount column: 10 without ESD columns, 11 with them; the totals row
      /// places its sums from here.
      /// </summary>
      public int FirstAmountColumn;
      public List<ReportColumn> Columns = new List<ReportColumn>();
    }

    private const string FontColor = "Black";

    private const string BackColor = "Transparent";
    private const string GeneralFormat = "General";

    private const string DateFormat = "dd/MM/yyyy";

    private const string NoValuesText = "No Values were returned.";

    private const int PixelsPerCharacter = 9;
    private readonly ReportBuilder mBuilder = new ReportBuilder();

    /// <summary>
    /// Formats invoice numbers, folio numbers, nights and exchange rates with the Excel General
    /// format.
    /// </summary>
    private readonly ExcelNumberFormat.NumberFormat mGeneralFormatter = new ExcelNumberFormat.NumberFormat(GeneralFormat);

    /// <summary>
    /// The order here fixes the order of the amount columns and each entry's index in the totals
    /// array. Balance is TotalIncl + Payments + AllocatedAmount + Expenses, so TotalIncl 1000,
    /// Payments -600 and the others 0 give 400.
    /// </summary>
    private static readonly AmountColumn[] AmountColumns = new[] {
      new AmountColumn {
                         Header = "Accommodation (Excl.)",
                         Bold = false,
                         GetAmount = pInvoice => pInvoice.AccommodationExcl
                       },
      new AmountColumn {
                         Header = "Other Charges (Excl.)",
                         Bold = false,
                         GetAmount = pInvoice => pInvoice.ExtrasExcl
                       },
      new AmountColumn {
                         Header = "Total (Excl.)",
                         Bold = false,
                         GetAmount = pInvoice => pInvoice.TotalExcl
                       },
      new AmountColumn {
                         Header = "Levies (Excl.)",
                         Bold = false,
                         GetAmount = pInvoice => pInvoice.Levies
                       },
      new AmountColumn {
                         Header = "Tax",
                         Bold = false,
                         GetAmount = pInvoice => pInvoice.Tax
                       },
      new AmountColumn {
                         Header = "Total (Incl.)",
                         Bold = true,
                         GetAmount = pInvoice => pInvoice.TotalIncl
                       },
      new AmountColumn {
                         Header = "Payments",
                         Bold = false,
                         GetAmount = pInvoice => pInvoice.Payments
                       },
      new AmountColumn {
                         Header = "Expenses",
                         Bold = false,
                         GetAmount = pInvoice => pInvoice.Expenses
                       },
      new AmountColumn {
                         Header = "Allocated Payments & Expenses",
                         Bold = false,
                         GetAmount = pInvoice => pInvoice.AllocatedAmount
                       },
      new AmountColumn {
                         Header = "Balance",
                         Bold = true,
                         GetAmount = pInvoice => pInvoice.TotalIncl + pInvoice.Payments + pInvoice.AllocatedAmount + pInvoice.Expenses
                       }
    };

    /// <summary>
    /// Set at the start of each GetInvoiceDetailsReport call from the active venue's currency
    /// symbol; buildColumns stamps it on the amount columns.
    /// </summary>
    private string mCurrencyFormat;
    private ExcelNumberFormat.NumberFormat mCurrencyFormatter;
    /// <summary>
    /// Holds the pre-formatted text for zero, which formatAmount returns without formatting again.
    /// </summary>
    private string mZeroAmountText;

    /// <summary>
    ///   Gets the invoice details report model.
    /// </summary>
    /// <param name="pStartDate">The report start date.</param>
    /// <param name="pEndDate">The report end date.</param>
    /// <param name="pByDate">0 for based on effective invoice period, 1 for based on capture date.</param>
    /// <returns>The invoice details report model.</returns>
    public async Task<ReportModel> GetInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate, bool pIncludeESD) {
      List<string> description = new List<string> { "This report lists all invoices per  reservation within a selected period.",
                                                    "The effective or creation date can be used as the selection criteria.",
                                                    "The effective date is the date that appears on the invoice. It is set as the creation date unless altered. ",
                                                    "The report displays the invoice number, effective and creation dates, user who created the invoice, " +
                                                    "folio number, arrival and departure dates, nights, guest name. account, charges, expenses, payments and the total." };
      // Maps pByDate to a filter that is pasted into the WHERE clause of the first SQL statement.
      // 0 filters on IssueDate, 1 on DateCreated and 2 on CancelDate, each against the inclusive
      // @StartDate to @EndDate range.
      string dateStr = "";
      if (pByDate == (int) ByDate.EffectiveDate)
        dateStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
      else if (pByDate == (int) ByDate.CreatedDate)
        dateStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
      else if (pByDate == (int) ByDate.Cancelled)
        dateStr = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";

      // Must run before buildColumns and before any amount is formatted.
      this.mCurrencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);
      this.mCurrencyFormatter = new ExcelNumberFormat.NumberFormat(this.mCurrencyFormat);
      this.mZeroAmountText = this.mCurrencyFormatter.Format(0d, CultureInfo.InvariantCulture);

      var layout = this.buildColumns(pIncludeESD);
      ReportModel.Section section = this.mBuilder.NewSection();
      this.addColumns(section, layout.Columns);
      // A failure here is logged and rethrown, so no report is returned.
      List<InvoiceRow> invoices = await this.loadInvoices(pStartDate, pEndDate, dateStr);
      this.addInvoiceRows(section, layout, invoices, pIncludeESD);

      var report = new ReportModel("Invoice Details", new List<string>(), description, pStartDate, pEndDate);
      report.AddSection(section);
      return report;
    }

    /// <summary>
    /// Builds 20 columns, or 22 when pIncludeESD adds the ESD invoice number as the second column
    /// and the exchange rate as the last. Amount columns get the currency format and right
    /// alignment.
    /// </summary>
    private ColumnLayout buildColumns(bool pIncludeESD) {
      const ReportBuilder.XLDrawingHorizontalAlignment left = ReportBuilder.XLDrawingHorizontalAlignment.left;
      const ReportBuilder.XLDrawingHorizontalAlignment right = ReportBuilder.XLDrawingHorizontalAlignment.right;

      var layout = new ColumnLayout();
      List<ReportColumn> columns = layout.Columns;
      columns.Add(this.newColumn("Inv. No.", 8, left, GeneralFormat, false));
      if (pIncludeESD)
        columns.Add(this.newColumn("ESD Invoice No.", 17, left, GeneralFormat, false));
      columns.Add(this.newColumn("Effective", 12, left, DateFormat, false));
      columns.Add(this.newColumn("Created", 12, left, DateFormat, false));
      columns.Add(this.newColumn("Created By", 12, left, GeneralFormat, false));
      columns.Add(this.newColumn("Folio", 7, left, GeneralFormat, false));
      columns.Add(this.newColumn("Arrival", 12, left, DateFormat, false));
      columns.Add(this.newColumn("Departure", 12, left, DateFormat, false));
      columns.Add(this.newColumn("Nights", 6, ReportBuilder.XLDrawingHorizontalAlignment.center, GeneralFormat, false));
      columns.Add(this.newColumn("Guest", 15, left, GeneralFormat, false));
      columns.Add(this.newColumn("Account", 17, left, GeneralFormat, false));
      // Recorded before the amount columns are appended, so it is the index of the first one.
      layout.FirstAmountColumn = columns.Count;
      foreach (AmountColumn amountField in AmountColumns)
        columns.Add(this.newColumn(amountField.Header, 17, right, this.mCurrencyFormat, amountField.Bold));
      // Exchange Rate comes after all amount columns, outside the range that gets totals.
      if (pIncludeESD)
        columns.Add(this.newColumn("Exchange Rate", 17, right, GeneralFormat, false));
      return layout;
    }

    private ReportColumn newColumn(string pHeader, int pWidth, ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat, bool pBold) {
      return new ReportColumn {
        Header = pHeader,
        Width = pWidth,
        Alignment = pAlignment,
        NumberFormat = pNumberFormat,
        Bold = pBold
      };
    }

    /// <summary>
    /// Adds one sticky header column per layout entry, converting each width from characters to
    /// pixels.
    /// </summary>
    private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns) {
      foreach (ReportColumn column in pColumns) {
        ReportModel.Column reportColumn = this.mBuilder.NewColumn(column.Header, true, false, FontColor, BackColor, 0, 0, column.Width * PixelsPerCharacter, 1, column.Alignment, new List<int>());
        reportColumn.Style.Sticky = true;
        pSection.Columns.Add(reportColumn);
      }
    }

    /// <summary>
    /// Fills a reused text array per invoice in exactly the column order of buildColumns and adds
    /// each amount to its column total. It then appends either a no-values row or a bold totals
    /// row.
    /// </summary>
    private void addInvoiceRows(ReportModel.Section pSection, ColumnLayout pLayout, List<InvoiceRow> pInvoices, bool pIncludeESD) {
      // One running total per entry in AmountColumns, at the same index.
      decimal[] totals = new decimal[AmountColumns.Length];
      // Reused for every row; each invoice overwrites every slot (20, or 22 with ESD), so no
      // clearing is needed between invoice rows.
      var texts = new string[pLayout.Columns.Count];

      foreach (InvoiceRow invoice in pInvoices) {
        int i = 0;
        texts[i++] = this.formatGeneral(invoice.InvoiceID);
        if (pIncludeESD)
          texts[i++] = invoice.ESDInvoiceNumber;
        texts[i++] = formatDate(invoice.IssueDate);
        texts[i++] = formatDate(invoice.DateCreated);
        texts[i++] = invoice.UserName;
        // A ReservationID of -1 gives an empty Folio cell.
        texts[i++] = invoice.ReservationID == -1 ? "" : this.formatGeneral(invoice.ReservationID);
        // Both dates must be set for Arrival, Departure and Nights to show. The three blanks in
        // the else branch keep the index in step with the columns either way.
        if (invoice.Arrival != SqlDateTime.MinValue && invoice.Departure != SqlDateTime.MinValue) {
          texts[i++] = formatDate(invoice.Arrival);
          texts[i++] = formatDate(invoice.Departure);
          // Nights counts whole days of the difference, so arrival on the 3rd and departure on the
          // 6th give 3.
          texts[i++] = this.formatGeneral((invoice.Departure - invoice.Arrival).Days);
        }
        else {
          texts[i++] = "";
          texts[i++] = "";
          texts[i++] = "";
        }
        // An empty guest shows as POS and an empty account as Guest.
        texts[i++] = string.IsNullOrEmpty(invoice.Guest) ? "POS" : invoice.Guest;
        texts[i++] = string.IsNullOrEmpty(invoice.Account) ? "Guest" : invoice.Account;


        // Amount cells start at FirstAmountColumn because the fixed columns above match
        // buildColumns one for one.
        for (int j = 0; j < AmountColumns.Length; j++) {
          var amount = AmountColumns[j].GetAmount(invoice);
          totals[j] += amount;
          texts[i++] = this.formatAmount(amount);
        }
        // Otherwise the rate is written with up to twelve decimals and no trailing zeros, then
        // parsed to double for the General formatter, so 1.250000 shows as 1.25.
        if (pIncludeESD)
          texts[i++] = invoice.ExchangeRate != decimal.Zero ? this.formatGeneral(double.Parse(invoice.ExchangeRate.ToString("0.############", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)) : "";

        pSection.Rows.Add(this.newRow(pLayout.Columns, texts, false, true));
      }

      // Blanks every cell so the final row shows only its label and, for totals, the sums.
      clearTexts(texts);
      // With no invoices, the message sits in the first column of a row that is not bold.
      if (pInvoices.Count == 0) {
        texts[0] = NoValuesText;
        pSection.Rows.Add(this.newRow(pLayout.Columns, texts, false, false));
      }
      else {
        // Totals go at FirstAmountColumn + i in AmountColumns order, and the Exchange Rate cell
        // stays blank.
        texts[0] = "Total";
        for (int i = 0; i < AmountColumns.Length; i++)
          texts[pLayout.FirstAmountColumn + i] = this.formatAmount(totals[i]);
        pSection.Rows.Add(this.newRow(pLayout.Columns, texts, true, false));
      }
    }

    private void clearTexts(string[] pTexts) {
      for (int i = 0; i < pTexts.Length; i++)
        pTexts[i] = "";
    }

    /// <summary>
    /// A cell is bold when the whole row is bold, or when it is an invoice row and its column is
    /// flagged bold (Total (Incl.) and Balance). Each cell carries its column's alignment and
    /// number format.
    /// </summary>
    private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold, bool pIsInvoiceRow) {
      ReportModel.Row reportRow = this.mBuilder.NewRow();
      for (int i = 0; i < pColumns.Count; i++) {
        ReportColumn column = pColumns[i];
        reportRow.Cells.Add(this.mBuilder.NewCell(pTexts[i], -1, (ReportModel.EntityTypeEnum) (-1), pBold || (pIsInvoiceRow && column.Bold), false, FontColor, BackColor, 0, 1, column.Alignment, column.NumberFormat));
      }
      return reportRow;
    }

    /// <summary>
    /// Int arguments widen to double implicitly.
    /// </summary>
    private string formatGeneral(double pValue) {
      return this.mGeneralFormatter.Format(pValue, CultureInfo.InvariantCulture);
    }

    private static string formatDate(DateTime pDate) {
      return pDate.ToString(DateFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Zero returns the cached text. Other amounts go through an invariant decimal string to a
    /// double, because the formatter takes a double.
    /// </summary>
    private string formatAmount(decimal pAmount) {
      if (pAmount == 0)
        return this.mZeroAmountText;
      return this.mCurrencyFormatter.Format(double.Parse(pAmount.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    /// <summary>
    ///   Loads invoice details.
    /// </summary>
    /// <param name="pStartDate">The report start date.</param>
    /// <param name="pEndDate">The report end date.</param>
    private async Task<List<InvoiceRow>> loadInvoices(DateTime pStartDate, DateTime pEndDate, string pDateStr) {
      // Builds the batch with the chosen date filter and runs it with parameters on a connection
      // that is disposed after the rows are read.
      string sSql = getInvoicesSql(pDateStr);
      try {
        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
          DB.CreateCommand(sSql, null);
          DB.SetCommandTimeout(0);
          // The range covers whole days, from midnight of pStartDate to 23:59:59 of pEndDate, so
          // an end date of 31 March includes all of that day.
          DB.AddParameter("@StartDate", System.Data.DbType.DateTime, pStartDate.Date, System.Data.ParameterDirection.Input);
          DB.AddParameter("@EndDate", System.Data.DbType.DateTime, pEndDate.Date.AddDays(1).AddSeconds(-1), System.Data.ParameterDirection.Input);
          // These flags and type bytes are the constants the SQL compares against: non-cancelled
          // links, allocated versus unallocated links, and product type 0 for accommodation and 1
          // for other products.
          DB.AddParameter("@IsCancelled", System.Data.DbType.Boolean, false, System.Data.ParameterDirection.Input);
          DB.AddParameter("@Allocated", System.Data.DbType.Boolean, true, System.Data.ParameterDirection.Input);
          DB.AddParameter("@Unallocated", System.Data.DbType.Boolean, false, System.Data.ParameterDirection.Input);
          DB.AddParameter("@AccommodationType", System.Data.DbType.Byte, (byte) 0, System.Data.ParameterDirection.Input);
          DB.AddParameter("@NonAccommodationType", System.Data.DbType.Byte, (byte) 1, System.Data.ParameterDirection.Input);

          // All rows are read into the list while the reader and connection are still open.
          using (DbDataReader reader = await DB.ExecuteReader(true))
            return await readInvoices(DB, reader);
        }
      }
      catch (Exception exception) {
        // Any failure in building, running or reading is logged against the active venue and
        // rethrown, wrapped with the same message.
        var message = "The Invoice Details report could not load its invoices.";
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Exceptions, message, exception, false);
        throw new Exception(message, exception);
      }
    }

    /// <summary>
    /// Reads by ordinal, so the indexes must follow the final SELECT's column order. Ordinals 9 to
    /// 12 (cancel date, cancel user, cancel reason, charges) are selected but not read.
    /// </summary>
    private async Task<List<InvoiceRow>> readInvoices(IDatabase pDB, DbDataReader pReader) {
      var invoices = new List<InvoiceRow>();
      while (await pReader.ReadAsync()) {
        invoices.Add(new InvoiceRow {
                                      InvoiceID = await pDB.SQLGetId(pReader, 0),
                                      IssueDate = await pDB.SQLGetDateTime(pReader, 1),
                                      DateCreated = await pDB.SQLGetDateTime(pReader, 2),
                                      UserName = await pDB.SQLGetString(pReader, 3),
                                      ReservationID = await pDB.SQLGetId(pReader, 4),
                                      Arrival = await pDB.SQLGetDateTime(pReader, 5),
                                      Departure = await pDB.SQLGetDateTime(pReader, 6),
                                      Guest = await pDB.SQLGetString(pReader, 7),
                                      Account = await pDB.SQLGetString(pReader, 8),
                                      Expenses = await pDB.SQLGetDecimal(pReader, 13),
                                      Payments = await pDB.SQLGetDecimal(pReader, 14),
                                      ESDInvoiceNumber = await pDB.SQLGetString(pReader, 15),
                                      AccommodationExcl = await pDB.SQLGetDecimal(pReader, 16),
                                      ExtrasExcl = await pDB.SQLGetDecimal(pReader, 17),
                                      Levies = await pDB.SQLGetDecimal(pReader, 18),
                                      TotalExcl = await pDB.SQLGetDecimal(pReader, 19),
                                      Tax = await pDB.SQLGetDecimal(pReader, 20),
                                      TotalIncl = await pDB.SQLGetDecimal(pReader, 21),
                                      ExchangeRate = await pDB.SQLGetDecimal(pReader, 22),
                                      AllocatedAmount = await pDB.SQLGetDecimal(pReader, 23)
                                    });
      }
      return invoices;
    }

    /// <summary>
    /// Returns a batch of three statements. It copies matching non-cancelled invoices into
    /// #Invoices and sums each invoice's linked transactions into #InvoiceTotals, one conditional
    /// SUM per amount. It then joins users, reservations, contacts and accounts, orders by
    /// InvoiceID and drops both temp tables.
    /// </summary>
    private string getInvoicesSql(string pDateStr) {
      // Contact and account table names come from SdlCache, while the other tables use fixed
      // names.
      string sdContactsName = SdlCache.GetSharedTableName("SdContacts");
      string sdAccountsName = SdlCache.GetSharedTableName("SdAccounts");
      // Invoices with no linked transactions still appear through the LEFT JOIN, with null amounts
      // except AllocatedAmount, which ISNULL turns into 0.
      return @"SET NOCOUNT ON; SELECT InvoiceID, IssueDate, DateCreated, UserID, ReservationID, AccountID, CancelDate, Cancel_UserID, CancelReason, ESDInvoiceNumber INTO #Invoices FROM SdInvoices WITH (NOLOCK) WHERE " +
             pDateStr +
             @" AND SdInvoices.IsCancelled = @IsCancelled; SELECT IT.InvoiceID, SUM(CASE WHEN IT.IsCancelled = @IsCancelled AND T.Cancel_TransactionID IS NULL AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) THEN IT.Amount END) AS Charges, SUM(CASE WHEN IT.IsCancelled = @IsCancelled AND T.Cancel_TransactionID IS NULL AND IT.IsAllocated = @Unallocated AND T.ExpenseTypeID IS NOT NULL THEN IT.Amount END) AS Expenses, SUM(CASE WHEN IT.IsCancelled = @IsCancelled AND T.Cancel_TransactionID IS NULL AND IT.IsAllocated = @Unallocated AND T.PaymentTypeID IS NOT NULL THEN IT.Amount END) AS Payments, SUM(CASE WHEN T.ProductTypeType = @AccommodationType AND T.Cancel_TransactionID IS NULL THEN T.Amount - T.Tax1 END) AS AccommodationExcl, SUM(CASE WHEN T.ProductTypeType = @NonAccommodationType AND T.Cancel_TransactionID IS NULL THEN T.Amount - T.Tax1 END) AS ExtrasExcl, SUM(CASE WHEN T.LevyID IS NOT NULL AND T.Cancel_TransactionID IS NULL THEN T.Amount - T.Tax1 END) AS Levies, SUM(CASE WHEN T.TransactionID IS NOT NULL AND T.LevyID IS NULL AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND IT.IsAllocated = @Unallocated AND T.Cancel_TransactionID IS NULL THEN T.Amount - T.Tax1 END) AS TotalExcl, SUM(CASE WHEN T.TransactionID IS NOT NULL AND T.ExpenseTypeID IS NULL AND IT.IsAllocated = @Unallocated AND T.Cancel_TransactionID IS NULL THEN T.Tax1 END) AS Tax, SUM(CASE WHEN T.TransactionID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND IT.IsAllocated = @Unallocated THEN T.Amount END) AS TotalIncl, SUM(CASE WHEN T.TransactionID IS NOT NULL AND IT.IsAllocated = @Allocated AND IT.IsCancelled = @IsCancelled AND T.Cancel_TransactionID IS NULL THEN IT.Amount END) AS AllocatedAmount INTO #InvoiceTotals FROM #Invoices I INNER JOIN SxInvoiceTransaction IT WITH (NOLOCK) ON IT.InvoiceID = I.InvoiceID LEFT JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = IT.TransactionID GROUP BY IT.InvoiceID; SELECT I.InvoiceID, I.IssueDate, I.DateCreated, U.Firstname AS UserName, I.ReservationID, R.DateArrival, R.DateDepart, (C.Lastname + ' - ' + C.Firstname) AS Guest, A.Name AS Account, I.CancelDate, CU.Firstname AS CancUserName, I.CancelReason, G.Charges, G.Expenses, G.Payments, I.ESDInvoiceNumber, G.AccommodationExcl, G.ExtrasExcl, G.Levies, G.TotalExcl, G.Tax, G.TotalIncl, R.CurrencyRate AS ExchangeRate, ISNULL(G.AllocatedAmount, 0) AS AllocatedAmount FROM #Invoices I LEFT JOIN #InvoiceTotals G ON G.InvoiceID = I.InvoiceID LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = I.UserID LEFT JOIN SdUsers CU WITH (NOLOCK) ON CU.UserID = I.Cancel_UserID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = I.ReservationID LEFT JOIN " +
             sdContactsName +
             " C WITH (NOLOCK) ON C.ContactID = R.ContactID LEFT JOIN " +
             sdAccountsName +
             " A WITH (NOLOCK) ON A.AccountID = I.AccountID ORDER BY I.InvoiceID; DROP TABLE #InvoiceTotals; DROP TABLE #Invoices;";
    }

    /// <summary>
    /// Values 0, 1 and 2 are compared with the pByDate argument.
    /// </summary>
    private enum ByDate {
      EffectiveDate,
      CreatedDate,
      Cancelled
    }
  }
}
