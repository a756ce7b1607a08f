/*
 * Builds a one-section in-house guest balance report. It reads every in-house reservation that has
 * no Conf_ReservationID and has a non-zero guest or company balance, turns each into a row of
 * display texts, and appends a bold total row. InHouseGuestBalanceReport first stores the currency
 * format, the zero-amount text and the cell-text formatter in instance fields. buildColumns,
 * formatAmount and getCellText read those fields, so that setup has to run before the section is
 * built. Col holds the indexes shared by the column list and the per-row text array.
 */
namespace TorteBex.Reservations {
  using ExcelNumberFormat;
  using Infrastructure.Common.Enums;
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

  public class InHouseGuestBalance {
    private const string Header = "In-House Guest Balance Report";
    private const string FontColor = "Black";
    private const string BackColor = "Transparent";
    private const string GeneralFormat = "General";
    private const string DateFormat = "dd/MM/yyyy";
    private const string TotalText = "Total";
    /// <summary>
    /// Column widths are given in characters and multiplied by this in newColumn, so a width of 17
    /// becomes 153 pixels.
    /// </summary>
    private const int PixelsPerCharacter = 9;
    private NumberFormat mCurrencyFormatter;
    private string mCurrencyFormat;
    private string mZeroAmountText;
    private ClosedXML mCellText;

    public async Task<ReportModel> InHouseGuestBalanceReport() {
      var vDescription = new List<string>() {
        "In-House Guest Balance",
        "This report generates a list of all reservations where the status of ",
        "the reservation is in-house and the reservation has a balance.",
      };
      // The currency format string is kept in a field because buildColumns, reached through
      // buildSection, puts it on both balance columns, so it must be set before buildSection runs.
      this.mCurrencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);
      this.mCurrencyFormatter = new NumberFormat(this.mCurrencyFormat);
      // Zero is formatted once here so that formatAmount can return this cached text for every
      // zero balance instead of converting and formatting it again.
      this.mZeroAmountText = this.mCurrencyFormatter.Format(0D, CultureInfo.InvariantCulture);
      List<ReservationRow> vReservations = await this.loadReservations();
      // The cell-text formatter has to exist before buildSection runs, since getCellText uses it
      // for the room, description and date cells.
      this.mCellText = ClosedXML.CreateCellTextFormatter();
      var vSingleSection = this.buildSection(vReservations);
      var vNow = Methods.GetCurrentDate();
      // The report has no chosen period, so the current date is passed as both the start and the
      // end date.
      var vReportModel = new ReportModel(InHouseGuestBalance.Header, new List<string>(), vDescription, vNow, vNow, false) {
        DateGenerated = Methods.GetCurrentDate().ToString(DateFormat + " HH:mm:ss"),
        HideDefaultPage = false,
      };
      vReportModel.AddSection(vSingleSection);
      return vReportModel;
    }

    private ReportModel.Section buildSection(List<ReservationRow> pReservations) {
      var vColumns = this.buildColumns();
      var vSection = this.mBuilder.NewSection();
      this.addColumns(vSection, vColumns);

      // One text buffer is reused for every row; newRow copies each entry into a new cell, and the
      // loop overwrites all seven slots for each reservation, so no value carries over between
      // rows.
      var vTexts = new string[Col.Count];
      // Totals are summed in decimal and only converted to double when formatted, so adding many
      // balances keeps exact cents.
      decimal vTotalGuestBalance = 0;
      decimal vTotalCompanyBalance = 0;
      foreach (var vReservation in pReservations) {
        vTexts[Col.Folio] = vReservation.ReservationID.ToString(CultureInfo.InvariantCulture);
        vTexts[Col.Room] = this.getCellText(vReservation.Room, vColumns[Col.Room]);
        vTexts[Col.RoomDescription] = this.getCellText(vReservation.RoomDescription, vColumns[Col.RoomDescription]);
        vTexts[Col.Arrival] = this.getCellText(vReservation.DateArrival.ToString(), vColumns[Col.Arrival]);
        vTexts[Col.Departure] = this.getCellText(vReservation.DateDepart.ToString(), vColumns[Col.Departure]);
        vTexts[Col.BalanceGuest] = this.formatAmount(vReservation.BalanceGuest);
        vTexts[Col.BalanceCompany] = this.formatAmount(vReservation.BalanceCompany);
        vSection.Rows.Add(this.newRow(vColumns, vTexts, false));
        vTotalGuestBalance += vReservation.BalanceGuest;
        vTotalCompanyBalance += vReservation.BalanceCompany;
      }
      // Clearing the buffer keeps the last reservation's room, description and dates off the total
      // row, which fills only Folio and the two balance cells.
      for (int i = 0; i < vTexts.Length; ++i) {
        vTexts[i] = "";
      }
      vTexts[Col.Folio] = InHouseGuestBalance.TotalText;
      vTexts[Col.BalanceGuest] = this.formatAmount(vTotalGuestBalance);
      vTexts[Col.BalanceCompany] = this.formatAmount(vTotalCompanyBalance);
      vSection.Rows.Add(this.newRow(vColumns, vTexts, true));
      return vSection;
    }

    /// <summary>
    /// The list order must follow the Col indexes, because rows are filled by Col index and newRow
    /// pairs text i with column i.
    /// </summary>
    private List<ReportColumn> buildColumns() {
      var vLeft = XLDrawingHorizontalAlignment.left;
      var vRight = XLDrawingHorizontalAlignment.right;
      return new List<ReportColumn>() {
        this.newColumn("Folio", 10, vLeft, InHouseGuestBalance.GeneralFormat),
        this.newColumn("Room", 10, vLeft, InHouseGuestBalance.GeneralFormat),
        this.newColumn("Room Description", 17, vLeft, InHouseGuestBalance.GeneralFormat),
        this.newColumn("Arrival Date", 17, vLeft, InHouseGuestBalance.DateFormat),
        this.newColumn("Departure Date", 17, vLeft, InHouseGuestBalance.DateFormat),
        this.newColumn("Guest Balance", 15, vRight, this.mCurrencyFormat),
        this.newColumn("Company Balance", 15, vRight, this.mCurrencyFormat),
      };
    }

    private ReportColumn newColumn(string pHeader, int pWidth, XLDrawingHorizontalAlignment pAlignment, string pNumberFormat) {
      return new ReportColumn {
        Header = pHeader,
        Width = pWidth * InHouseGuestBalance.PixelsPerCharacter,
        Alignment = pAlignment,
        NumberFormat = pNumberFormat,
      };
    }

    private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns) {
      foreach (var vColumn in pColumns) {
        var vColumnView = this.mBuilder.NewColumn(vColumn.Header, true, false, InHouseGuestBalance.FontColor, InHouseGuestBalance.BackColor, 0, 0, vColumn.Width, 1, vColumn.Alignment, new List<int>());
        vColumnView.Style.Sticky = true;
        pSection.Columns.Add(vColumnView);
      }
    }

    /// <summary>
    /// Pairs pTexts[i] with pColumns[i], so pTexts needs at least as many entries as there are
    /// columns; each cell takes its alignment and number format from its column, and pBold marks
    /// the total row.
    /// </summary>
    private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold) {
      var vRow = this.mBuilder.NewRow();
      for (int vIndex = 0; vIndex < pColumns.Count; ++vIndex) {
        var vColumn = pColumns[vIndex];
        vRow.Cells.Add(this.mBuilder.NewCell(pTexts[vIndex], -1, ReportModel.EntityTypeEnum.UNKNOWN, pBold, false, InHouseGuestBalance.FontColor, InHouseGuestBalance.BackColor, 0, 1, vColumn.Alignment, vColumn.NumberFormat, ""));
      }
      return vRow;
    }

    private string getCellText(string pText, ReportColumn pColumn) {
      return this.mCellText.GetCellText(pText, pColumn.NumberFormat);
    }

    /// <summary>
    /// A balance of 0 returns the cached zero text; any other value is converted to double for the
    /// formatter, e.g. 1234.50m becomes 1234.5 and is then written in the venue's currency format.
    /// </summary>
    private string formatAmount(decimal pAmount) {
      if (pAmount == 0) {
        return this.mZeroAmountText;
      }
      return this.mCurrencyFormatter.Format(this.toDouble(pAmount), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts by round-tripping through invariant-culture text, e.g. -75.25m gives "-75.25" and
    /// then -75.25.
    /// </summary>
    private double toDouble(decimal pAmount) {
      return double.Parse(pAmount.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Every row is read into memory before returning, so the reader and the database handler are
    /// disposed before any formatting starts.
    /// </summary>
    private async Task<List<ReservationRow>> loadReservations() {
      try {
        using (var vDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler()) {
          vDB.CreateCommand(this.getReportSql());
          vDB.SetCommandTimeout(0);
          // @InHouse carries the numeric value of the in-house status; @NoBalance is 0, so the
          // query keeps rows where either balance differs from zero.
          vDB.AddParameter("@InHouse", DbType.Int32, (int) ReservationStatusConsts.InHouse);
          vDB.AddParameter("@NoBalance", DbType.Currency, 0M);

          var vReservations = new List<ReservationRow>();
          using (var vReader = await vDB.ExecuteReader()) {
            while (await vReader.ReadAsync()) {
              vReservations.Add(await this.readReservation(vDB, vReader));
            }
          }
          return vReservations;
        }
      } catch (Exception vException) {
        var vMessage = "The In-House Guest Balance report could not load its data.";
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.STORED_PROCEDURE_ERROR, vMessage, vException);
        throw new Exception(vMessage, vException);
      }
    }

    /// <summary>
    /// Reads ordinals 0 to 6 in the same order as the SELECT list in getReportSql, so changing one
    /// means changing the other.
    /// </summary>
    private async Task<ReservationRow> readReservation(DatabaseHandlers.DatabaseInterface.IDatabase pDB, DbDataReader pReader) {
      return new ReservationRow {
        ReservationID = await pDB.SQLGetId(pReader, 0),
        Room = await pDB.SQLGetString(pReader, 1),
        RoomDescription = await pDB.SQLGetString(pReader, 2),
        DateArrival = await pDB.SQLGetDateTime(pReader, 3),
        DateDepart = await pDB.SQLGetDateTime(pReader, 4),
        BalanceGuest = await pDB.SQLGetDecimal(pReader, 5),
        BalanceCompany = await pDB.SQLGetDecimal(pReader, 6),
      };
    }

    /// <summary>
    /// The LEFT JOIN keeps reservations with no matching product, and for those the room and
    /// description columns are NULL in the result; rows are ordered by arrival, then departure,
    /// then reservation ID.
    /// </summary>
    private string getReportSql() {
      return
        "SELECT R.ReservationID, P.Name, P.Description, R.DateArrival, R.DateDepart, R.BalanceGuest, R.BalanceCompany " +
        "FROM SdReservations R WITH (NOLOCK) " +
        "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID " +
        "WHERE R.ReservationStatusID = @InHouse " +
        "AND (R.BalanceGuest <> @NoBalance OR R.BalanceCompany <> @NoBalance) " +
        "AND R.Conf_ReservationID IS NULL " +
        "ORDER BY R.DateArrival, R.DateDepart, R.ReservationID";
    }
    private readonly ReportBuilder mBuilder = new ReportBuilder();

    private sealed class ReservationRow {
      public int ReservationID;
      public string Room;
      public string RoomDescription;
      public DateTime DateArrival;
      public DateTime DateDepart;
      public decimal BalanceGuest;
      public decimal BalanceCompany;
    }

    private sealed class ReportColumn {
      public string Header;
      public int Width;
      public XLDrawingHorizontalAlignment Alignment;
      public string NumberFormat;
    }

    /// <summary>
    /// Indexes shared by the column list and the text buffer; each one is the previous plus one,
    /// and Count (7) sizes the buffer.
    /// </summary>
    private static class Col {
      public const int Folio = 0;
      public const int Room = Folio + 1;
      public const int RoomDescription = Room + 1;
      public const int Arrival = RoomDescription + 1;
      public const int Departure = Arrival + 1;
      public const int BalanceGuest = Departure + 1;
      public const int BalanceCompany = BalanceGuest + 1;
      public const int Count = BalanceCompany + 1;
    }
  }
}
