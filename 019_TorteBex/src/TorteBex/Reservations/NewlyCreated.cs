/*
 * Builds a one-section report of reservations created within a date range, leaving out inactive
 * and blocked ones. Each row shows the guest, the party size, the booking account, balances summed
 * from uncancelled transactions, the creating user, the business source and the creation time.
 * NewlyCreatedReport sets up the currency formatter and zero text, builds the columns and the
 * section, and then loads the rows. It hands them with a cell-text formatter to
 * addReservationRows, which adds one row per reservation, an empty spacer row and a bold totals
 * row. Col indexes both the display columns and the first nine query columns.
 */
namespace TorteBex.Reservations {
  using ExcelNumberFormat;
  using Infrastructure.Common.Models;
  using Infrastructure.Common.Utilities;
  using Logging;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.Common;
  using System.Globalization;
  using System.Threading.Tasks;
  using ClosedXML = TorteBex.ClosedXML;
  using SdlCache = BelraBex.SdlCache;
  using XLDrawingHorizontalAlignment = ReportBuilder.XLDrawingHorizontalAlignment;

  public class NewlyCreated {
    private const string Header = "Newly Created";
    private const string FontColor = "Black";
    private const string BackColor = "Transparent";
    private const string GeneralFormat = "";
    private const string DateFormat = "dd/MM/yyyy";
    /// <summary>
    /// Appends a 24-hour time to the date format; it is used for the generated stamp and for the
    /// Date Created column.
    /// </summary>
    private const string DateTimeFormat = DateFormat + " HH:mm:ss";
    /// <summary>
    /// The same text serves as the Guest column header and as the Booked By text when a reservation
    /// has no account name.
    /// </summary>
    private const string NoAccountText = "Guest";
    private const string TotalsText = "Totals:";
    private const int PixelsPerCharacter = 9;
    private NumberFormat mCurrencyFormatter;
    private string mZeroAmountText;

    public async Task<ReportModel> NewlyCreatedReport(DateTime pStartDate, DateTime pEndDate) {
      var vDescription = new List<string>() {
        "This report generates a list of reservations where the date the reservation was created on falls between the user specified time period.",
        "All details of the listed reservation are displayed on the report.",
      };
      // The formatter and zero text must be set before addReservationRows runs, because its
      // formatAmount calls read them.
      string vCurrencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);
      this.mCurrencyFormatter = new NumberFormat(vCurrencyFormat);
      this.mZeroAmountText = this.mCurrencyFormatter.Format(0D, CultureInfo.InvariantCulture);
      List<ReportColumn> vColumns = this.buildColumns(vCurrencyFormat);
      var vSingleSection = this.mBuilder.NewSection();
      this.addColumns(vSingleSection, vColumns);
      List<ReservationRow> vReservations = await this.loadReservations(pStartDate, pEndDate);
      ClosedXML vCellText = ClosedXML.CreateCellTextFormatter();
      this.addReservationRows(vSingleSection, vColumns, vReservations, vCellText);
      // The requested start and end dates are passed through as the report model's period.
      var vReportModel = new ReportModel(NewlyCreated.Header, new List<string>(), vDescription, pStartDate, pEndDate, false) {
        DateGenerated = Methods.GetCurrentDate().ToString(NewlyCreated.DateTimeFormat),
        HideDefaultPage = false,
      };
      vReportModel.AddSection(vSingleSection);
      return vReportModel;
    }

    private List<ReportColumn> buildColumns(string pCurrencyFormat) {
      XLDrawingHorizontalAlignment vLeft = XLDrawingHorizontalAlignment.left;
      XLDrawingHorizontalAlignment vCenter = XLDrawingHorizontalAlignment.center;
      XLDrawingHorizontalAlignment vRight = XLDrawingHorizontalAlignment.right;
      // The entries must follow the Col order, since rows are filled by Col index and newRow pairs
      // text i with column i; widths here are in characters and addColumns converts them to
      // pixels.
      return new List<ReportColumn>() {
        this.newColumn("Folio", 8, vLeft, NewlyCreated.GeneralFormat),
        this.newColumn("Arrival", 11, vLeft, NewlyCreated.DateFormat),
        this.newColumn("Departure", 11, vLeft, NewlyCreated.DateFormat),
        this.newColumn(NewlyCreated.NoAccountText, 20, vLeft, NewlyCreated.GeneralFormat),
        this.newColumn("Adults", 8, vCenter, NewlyCreated.GeneralFormat),
        this.newColumn("Children", 10, vCenter, NewlyCreated.GeneralFormat),
        this.newColumn("Booked By", 20, vLeft, NewlyCreated.GeneralFormat),
        this.newColumn("Guest Balance", 14, vRight, pCurrencyFormat),
        this.newColumn("Company Balance", 17, vRight, pCurrencyFormat),
        this.newColumn("Username", 20, vLeft, NewlyCreated.GeneralFormat),
        this.newColumn("Business Source", 13, vLeft, NewlyCreated.DateFormat),
        this.newColumn("Date Created", 18, vLeft, NewlyCreated.DateTimeFormat),
      };
    }

    private ReportColumn newColumn(string pHeader, int pWidth, XLDrawingHorizontalAlignment pAlignment, string pNumberFormat) {
      return new ReportColumn {
        Header = pHeader,
        Width = pWidth,
        Alignment = pAlignment,
        NumberFormat = pNumberFormat,
      };
    }

    private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns) {
      foreach (ReportColumn vColumn in pColumns) {
        // Width is scaled at this point, e.g. the 20-character Guest column becomes 180 pixels.
        var vColumnView = this.mBuilder.NewColumn(vColumn.Header, true, false, NewlyCreated.FontColor, NewlyCreated.BackColor,
          0, 0, vColumn.Width * PixelsPerCharacter, 1, vColumn.Alignment, new List<int>());
        vColumnView.Style.Sticky = true;
        pSection.Columns.Add(vColumnView);
      }
    }

    private void addReservationRows(ReportModel.Section pSection, List<ReportColumn> pColumns, List<ReservationRow> pReservations, ClosedXML pCellText) {
      // A single buffer is reused for all rows; every one of the twelve slots is overwritten for
      // each reservation before newRow copies them into cells.
      string[] vTexts = new string[Col.Count];
      decimal vTotalGuestBalance = 0;
      decimal vTotalCompanyBalance = 0;
      foreach (ReservationRow vReservation in pReservations) {
        vTexts[Col.Folio] = this.formatGeneral(vReservation.ReservationID);
        vTexts[Col.Arrival] = this.formatDate(vReservation.DateArrival, NewlyCreated.DateFormat);
        vTexts[Col.Departure] = this.formatDate(vReservation.DateDepart, NewlyCreated.DateFormat);
        vTexts[Col.Guest] = pCellText.GetCellText(vReservation.Guest, NewlyCreated.GeneralFormat);
        vTexts[Col.Adults] = this.formatGeneral(vReservation.Adults);
        vTexts[Col.Children] = this.formatGeneral(vReservation.Children);
        // A null, empty or whitespace-only account name, such as when the account subquery finds
        // no row, is shown as "Guest".
        vTexts[Col.BookedBy] = pCellText.GetCellText((String.IsNullOrWhiteSpace(vReservation.Account)
          ? NewlyCreated.NoAccountText : vReservation.Account), NewlyCreated.GeneralFormat);
        vTexts[Col.GuestBalance] = this.formatAmount(vReservation.GuestBalance);
        vTexts[Col.CompanyBalance] = this.formatAmount(vReservation.CompanyBalance);
        vTexts[Col.UserName] = pCellText.GetCellText(vReservation.UserName, NewlyCreated.GeneralFormat);
        // Business source text is formatted with the number format stored on its column, so
        // changing that column's format also changes this text.
        vTexts[Col.BusinessSource] = pCellText.GetCellText(vReservation.BusinessSource, pColumns[Col.BusinessSource].NumberFormat);
        vTexts[Col.DateCreated] = this.formatDate(vReservation.DateCreated, NewlyCreated.DateTimeFormat);
        pSection.Rows.Add(this.newRow(pColumns, vTexts, false));
        // Totals are accumulated in decimal and converted to double only when formatted.
        vTotalGuestBalance += vReservation.GuestBalance;
        vTotalCompanyBalance += vReservation.CompanyBalance;
      }
      // The cleared buffer is added once as an all-empty row that separates the reservations from
      // the totals; the totals then fill only the Booked By and balance cells, and that row is
      // bold.
      this.clearTexts(vTexts);
      pSection.Rows.Add(this.newRow(pColumns, vTexts, false));
      vTexts[Col.BookedBy] = TotalsText;
      vTexts[Col.GuestBalance] = this.formatAmount(vTotalGuestBalance);
      vTexts[Col.CompanyBalance] = this.formatAmount(vTotalCompanyBalance);
      pSection.Rows.Add(this.newRow(pColumns, vTexts, true));
    }

    /// <summary>
    /// pTexts needs at least as many entries as there are columns; each cell takes its column's
    /// alignment and number format.
    /// </summary>
    private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold) {
      var vRow = this.mBuilder.NewRow();
      for (int vIndex = 0; vIndex < pColumns.Count; ++vIndex) {
        ReportColumn vColumn = pColumns[vIndex];
        vRow.Cells.Add(this.mBuilder.NewCell(pTexts[vIndex], -1, ReportModel.EntityTypeEnum.UNKNOWN,
          pBold, false, NewlyCreated.FontColor, NewlyCreated.BackColor, 0, 1, vColumn.Alignment, vColumn.NumberFormat, ""));
      }
      return vRow;
    }

    private void clearTexts(string[] pTexts) {
      for (int vIndex = 0; vIndex < pTexts.Length; ++vIndex) {
        pTexts[vIndex] = "";
      }
    }

    /// <summary>
    /// The int counts and IDs widen to double here and go through the "General" format, e.g. 3
    /// gives "3".
    /// </summary>
    private string formatGeneral(double pValue) {
      return this.mGeneralFormatter.Format(pValue, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Drops any fraction of a second while keeping the DateTime kind, e.g. 14:05:09.870 becomes
    /// 14:05:09, then formats with invariant culture.
    /// </summary>
    private string formatDate(DateTime pDate, string pFormat) {
      var vDate = new DateTime(pDate.Ticks - (pDate.Ticks % TimeSpan.TicksPerSecond), pDate.Kind);
      return vDate.ToString(pFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Zero returns the cached zero text; any other amount goes through invariant text to double,
    /// e.g. 980.40m to "980.40" to 980.4, and then through the currency format.
    /// </summary>
    private string formatAmount(decimal pAmount) {
      if (pAmount == 0) {
        return this.mZeroAmountText;
      }
      return this.mCurrencyFormatter.Format(double.Parse(pAmount.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Any failure while querying or reading is logged under the active venue and rethrown with the
    /// original exception as its inner exception.
    /// </summary>
    private async Task<List<ReservationRow>> loadReservations(DateTime pStartDate, DateTime pEndDate) {
      try {
        using (var vDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler()) {
          vDB.CreateCommand(this.getReservationsSql());
          vDB.SetCommandTimeout(0);
          vDB.AddParameter("@StartDate", DbType.DateTime, pStartDate);
          // The end bound is midnight of the day after the chosen end date and is compared with
          // <=. An end date of 10:00 on a given day therefore becomes 00:00:00 of the next day, so
          // every reservation created on the end date is included.
          vDB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.AddDays(1));
          vDB.AddParameter("@IsActive", DbType.Boolean, true);
          // Only active reservations are kept, and any whose status equals the numeric blocked
          // status is excluded.
          vDB.AddParameter("@Blocked", DbType.Int32, (int) Infrastructure.Common.Enums.ReservationStatusConsts.Blocked);
          using (DbDataReader vReader = await vDB.ExecuteReader()) {
            return await this.readReservations(vDB, vReader);
          }
        }
      } catch (Exception vException) {
        string vMessage = "The Newly Created report could not load its reservations.";
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.STORED_PROCEDURE_ERROR, vMessage, vException);
        throw new Exception(vMessage, vException);
      }
    }

    /// <summary>
    /// The first nine ordinals use Col constants because the SELECT list follows the display order
    /// up to CompanyBalance. The query returns DateCreated, UserName and BusinessSource at 9, 10
    /// and 11, while the display puts DateCreated last, so those three read literal ordinals.
    /// </summary>
    private async Task<List<ReservationRow>> readReservations(DatabaseHandlers.DatabaseInterface.IDatabase pDB, DbDataReader pReader) {
      var vReservations = new List<ReservationRow>();
      while (await pReader.ReadAsync()) {
        vReservations.Add(new ReservationRow {
          ReservationID = await pDB.SQLGetId(pReader, Col.Folio),
          DateArrival = await pDB.SQLGetDateTime(pReader, Col.Arrival),
          DateDepart = await pDB.SQLGetDateTime(pReader, Col.Departure),
          Guest = await pDB.SQLGetString(pReader, Col.Guest),
          Adults = await pDB.SQLGetZeroId(pReader, Col.Adults),
          Children = await pDB.SQLGetZeroId(pReader, Col.Children),
          Account = await pDB.SQLGetString(pReader, Col.BookedBy),
          GuestBalance = await pDB.SQLGetDecimal(pReader, Col.GuestBalance),
          CompanyBalance = await pDB.SQLGetDecimal(pReader, Col.CompanyBalance),
          DateCreated = await pDB.SQLGetDateTime(pReader, 9),
          UserName = await pDB.SQLGetString(pReader, 10),
          BusinessSource = await pDB.SQLGetString(pReader, 11),
        });
      }
      return vReservations;
    }

    /// <summary>
    /// The contact and account table names come from SdlCache's shared-table lookup and are joined
    /// into the text, while dates and flags go in as parameters. The OUTER APPLY sums each
    /// reservation's uncancelled transactions: amounts without an AccountID go to GuestBalance and
    /// those with one to CompanyBalance, and both sums are NULL when nothing matches. The INNER
    /// JOIN drops reservations without a matching referral row, and Children adds the three child
    /// counts.
    /// </summary>
    private string getReservationsSql() {
      var vContactsTableName = SdlCache.GetSharedTableName("SdContacts");
      var vAccountsTableName = SdlCache.GetSharedTableName("SdAccounts");
      return
        "SELECT " +
          "R.ReservationID, " +
          "R.DateArrival, " +
          "R.DateDepart, " +
          "(SELECT ISNULL(C.Lastname, '') FROM " + vContactsTableName + " C WITH (NOLOCK) WHERE C.ContactID = R.ContactID) AS Guest, " +
          "CAST(R.Adults AS INT) AS Adults, " +
          "CAST(R.Child1 + R.Child2 + R.Child3 AS INT) AS Children, " +
          "(SELECT A.Name FROM " + vAccountsTableName + " A WITH (NOLOCK) WHERE A.AccountID = R.Other_AccountID) AS Account, " +
          "T.GuestBalance, " +
          "T.CompanyBalance, " +
          "R.DateCreated, " +
          "(SELECT ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = R.UserID) AS UserName, " +
          "F.Name AS BusinessSource " +
        "FROM SdReservations R WITH (NOLOCK) " +
        "INNER JOIN SdlReferals F WITH (NOLOCK) ON F.ReferalID = R.ReferalID " +
        "OUTER APPLY (SELECT " +
          "SUM(CASE WHEN X.AccountID IS NULL THEN X.Amount END) AS GuestBalance, " +
          "SUM(CASE WHEN X.AccountID IS NOT NULL THEN X.Amount END) AS CompanyBalance " +
          "FROM SdTransactions X WITH (NOLOCK) " +
          "WHERE X.ReservationID = R.ReservationID " +
          "AND X.Cancel_TransactionID IS NULL" +
        ") T " +
        "WHERE R.DateCreated >= @StartDate " +
        "AND R.DateCreated <= @EndDate " +
        "AND R.IsActive = @IsActive " +
        "AND R.ReservationStatusID <> @Blocked " +
        "ORDER BY R.ReservationID";
    }
    private readonly ReportBuilder mBuilder = new ReportBuilder();
    private readonly NumberFormat mGeneralFormatter = new NumberFormat("General");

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

    private sealed class ReportColumn {
      public string Header;
      public int Width;
      public XLDrawingHorizontalAlignment Alignment;
      public string NumberFormat;
    }

    /// <summary>
    /// Count (12) sizes the text buffer; the first nine indexes also serve as query ordinals in
    /// readReservations.
    /// </summary>
    private static class Col {
      public const int Folio = 0;
      public const int Arrival = Folio + 1;
      public const int Departure = Arrival + 1;
      public const int Guest = Departure + 1;
      public const int Adults = Guest + 1;
      public const int Children = Adults + 1;
      public const int BookedBy = Children + 1;
      public const int GuestBalance = BookedBy + 1;
      public const int CompanyBalance = GuestBalance + 1;
      public const int UserName = CompanyBalance + 1;
      public const int BusinessSource = UserName + 1;
      public const int DateCreated = BusinessSource + 1;
      public const int Count = DateCreated + 1;
    }
  }
}
