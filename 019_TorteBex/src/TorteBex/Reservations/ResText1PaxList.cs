/*
 * Builds a day-by-day pax list for the active venue. Reservations overlapping the chosen period
 * are loaded and spread over each day they cover, grouped by market category. They are then laid
 * out in a grid of cell strings with one label column plus five columns per day. That grid is
 * trimmed to its used area and turned into a single report section. ResText1PaxListReport runs
 * loadBookings (readBooking per row), then buildSheet (addCategoryBlock per active category), then
 * buildSection. The mCellTexts cache is shared by every getCellText call on the instance.
 */
using ExcelNumberFormat;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using static DatabaseHandlers.DatabaseHandler;
using static TorteBex.ReportBuilder;
using static BelraBex.SdlCache;
using static BelraBex.SdhProduct;

namespace TorteBex.Reservations
{
  /// <summary>
  /// Generates an overview of all reservations between the specified dates.
  /// </summary>
  public class ResText1PaxList
  {
    private const string FontColor = "Black";
    private const string BackColor = "Transparent";
    private const string DateHeaderFormat = "dd MMMM yyyy";
    /// <summary>
    /// Separates the number format from the text in cache keys, so format "a" with text "bc" and
    /// format "ab" with text "c" get different keys unless the text itself contains this character.
    /// </summary>
    private const char CacheKeySeparator = '\x1F';
    /// <summary>
    /// A day block is spacer, Room, Guest, Ad and Ch, matching the five entries of DayHeaders and
    /// DayWidths; day 2 therefore starts at column 1 + 2 * 5 = 11.
    /// </summary>
    private const int ColumnsPerDay = 5;
    private const int FirstDayColumn = 1;
    /// <summary>
    /// An adult or child count equal to this is shown as 0 by formatCount.
    /// </summary>
    private const int NoCount = -1;
    /// <summary>
    /// Column widths in characters are scaled by this into pixels, e.g. a Guest column is 15 * 9 =
    /// 135.
    /// </summary>
    private const int PixelsPerCharacter = 9;
    private const int LabelWidth = 25;
    private const int SpacerWidth = 2;
    private const int TextWidth = 15;
    private const int CountWidth = 3;
    /// <summary>
    /// Entry 0 is the spacer column, which buildSheet never writes.
    /// </summary>
    private static readonly string[] DayHeaders = { "", "Room", "Guest", "Ad", "Ch" };
    private static readonly int[] DayWidths = { SpacerWidth, TextWidth, TextWidth, CountWidth, CountWidth };

    private readonly ReportBuilder mBuilder = new ReportBuilder();
    private readonly NumberFormat mGeneralFormatter = new NumberFormat("General");
    private readonly ClosedXML mCellText = ClosedXML.CreateCellTextFormatter();
    /// <summary>
    /// Grows by one entry for each distinct format and text pair and lives as long as the instance.
    /// </summary>
    private readonly Dictionary<string, string> mCellTexts = new Dictionary<string, string>();

    #region Public methods

    /// <summary>
    /// Generates the report that shows a day by day overview of the reservations in a specified period.
    /// </summary>
    /// <param name="pStartDate"> First day of the report. </param>
    /// <param name="pEndDate"> Last day of the report. </param>
    /// <returns> A report showing the reserved rooms, guests and pax per day. </returns>
    public async Task<ReportModel> ResText1PaxListReport(DateTime pStartDate, DateTime pEndDate)
    {
      var header = $"{ActiveVenue.ReservationText1} Pax List";
      var description = new List<string>
      {
        "Generates a day by day overview of reservations between the user specified dates.",
        "Included are the reserved rooms, the names of the guests as well as the pax."
      };

      // Inclusive day count using whole days only: 1 Mar 10:00 to 3 Mar 08:00 gives 1 + 1 = 2
      // days. An end before the start gives zero or less, which later loops skip and array sizes
      // clamp to 0.
      var dayCount = (pEndDate - pStartDate).Days + 1;
      var bookingsByCategory = await loadBookings(pStartDate, pEndDate, dayCount);
      var sheet = buildSheet(pStartDate, dayCount, bookingsByCategory);
      // Without days there are no header rows, so no row is bold.
      var section = buildSection(sheet, dayCount > 0);

      //Get a report object with no table hidden
      var reportData = new ReportModel(header, new List<string>(), description, pStartDate, pEndDate, false)
      {
        //Set when it was generated
        DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"),
        HideDefaultPage = false
      };

      // A null section means the grid held no text at all.
      if (section != null)
        reportData.AddSection(section);
      return reportData;
    }

    #endregion

    #region Build the Excel sheet

    /// <summary>Builds the worksheet as a grid of cell strings with the given dimensions in columns.</summary>
    private List<string[]> buildSheet(DateTime pStartDate, int pDayCount, Dictionary<int, List<Booking>[]> pBookingsByCategory)
    {
      // One label column plus five per day; 3 days give 16 columns, and a non-positive day count
      // gives 1.
      var width = FirstDayColumn + Math.Max(pDayCount, 0) * ColumnsPerDay;
      // Row 0 holds the dates and row 1 the column headers, so category blocks start at row 2.
      var sheet = new List<string[]> { new string[width], new string[width] };

      for (var day = 0; day < pDayCount; day++)
      {
        var column = dayColumn(day);
        // The date is written over the Room column, leaving each day's spacer column empty.
        sheet[0][column + 1] = getCellText(pStartDate.AddDays(day).ToString(DateHeaderFormat), DateHeaderFormat);
        for (var j = 1; j < DayWidths.Length; j++)
          sheet[1][column + j] = getCellText(DayHeaders[j], "");
      }

      sheet[1][0] = getCellText(ActiveVenue.ReservationText1, "");

      var categories = MarketCategories;
      // Without categories the sheet keeps only its two header rows.
      if (categories == null) return sheet;

      foreach (var category in categories)
        if (category.IsActive)
        {
          // A category with no bookings leaves bookingsByDay null but still gets its label row.
          // Bookings whose category is inactive or not listed are never shown.
          pBookingsByCategory.TryGetValue(category.MarketCategoryID, out var bookingsByDay);
          addCategoryBlock(sheet, width, category.Name, bookingsByDay);
        }

      return sheet;
    }

    /// <summary>Adds a category label row and, for every day with bookings, that day's booking rows.</summary>
    private void addCategoryBlock(List<string[]> pSheet, int pWidth, string pName, List<Booking>[] pBookingsByDay)
    {
      // The first booking of each day shares the label row. A block is as tall as its busiest day:
      // 3 bookings on day 0 and 1 on day 1 give 3 rows.
      var headerRowIndex = pSheet.Count;
      pSheet.Add(new string[pWidth]);
      pSheet[headerRowIndex][0] = getCellText(pName, "");

      if (pBookingsByDay == null) return;

      for (var day = 0; day < pBookingsByDay.Length; day++)
      {
        var bookings = pBookingsByDay[day];
        if (bookings == null) continue;

        var column = dayColumn(day) + 1;
        for (var j = 0; j < bookings.Count; j++)
        {
          while (pSheet.Count <= headerRowIndex + j) pSheet.Add(new string[pWidth]);
          var cells = pSheet[headerRowIndex + j];
          cells[column] = bookings[j].Room;
          cells[column + 1] = bookings[j].GuestName;
          cells[column + 2] = bookings[j].Adults;
          cells[column + 3] = bookings[j].Children;
        }
      }
    }

    /// <summary>First grid column of a day: column 0 holds the category labels.</summary>
    private static int dayColumn(int pDay)
    {
      return FirstDayColumn + pDay * ColumnsPerDay;
    }

    /// <summary>Converts the worksheet grid into its <see cref="ReportModel.Section"/>.</summary>
    private ReportModel.Section buildSection(List<string[]> pSheet, bool pHasDays)
    {
      // -1 and int.MaxValue mean no non-empty cell has been found yet.
      var firstRow = -1;
      var lastRow = -1;
      var firstColumn = int.MaxValue;
      var lastColumn = -1;

      for (var rowIndex = 0; rowIndex < pSheet.Count; rowIndex++)
      {
        var cells = pSheet[rowIndex];
        for (var columnIndex = 0; columnIndex < cells.Length; columnIndex++)
        {
          if (string.IsNullOrEmpty(cells[columnIndex])) continue;

          // Rows are scanned in order, so only the first non-empty row sets firstRow.
          firstRow = firstRow < 0 ? rowIndex : firstRow;
          lastRow = rowIndex;
          firstColumn = Math.Min(firstColumn, columnIndex);
          lastColumn = Math.Max(lastColumn, columnIndex);
        }
      }

      if (firstRow < 0) return null;

      var section = mBuilder.NewSection();
      for (var columnIndex = firstColumn; columnIndex <= lastColumn; columnIndex++)
      {
        // The first used row becomes the column titles. With days this is the date row. Widths and
        // alignment use the untrimmed column index, so they stay correct after trimming.
        var column = mBuilder.NewColumn(pSheet[firstRow][columnIndex] ?? "", isBoldRow(firstRow, pHasDays), false, 
                                        FontColor, BackColor, 0, 0, columnWidth(columnIndex) * PixelsPerCharacter, 1, 
                                        columnAlignment(columnIndex));
        section.Columns.Add(column);
      }

      // Empty rows between the first and last used rows are kept as blank rows.
      for (var rowIndex = firstRow + 1; rowIndex <= lastRow; rowIndex++)
      {
        var row = mBuilder.NewRow();
        for (var columnIndex = firstColumn; columnIndex <= lastColumn; columnIndex++)
          row.Cells.Add(mBuilder.NewCell(pSheet[rowIndex][columnIndex] ?? "", -1, ReportModel.EntityTypeEnum.None,
                                         isBoldRow(rowIndex, pHasDays), false, FontColor, BackColor, 0, 1,
                                         columnAlignment(columnIndex)));
        section.Rows.Add(row);
      }

      return section;
    }

    /// <summary>Only the day header and column header rows are bold.</summary>
    private static bool isBoldRow(int pRow, bool pHasDays)
    {
      // With days, the date row and the column header row are bold. Without days, row 1 only holds
      // the label text and stays plain.
      return pHasDays && pRow <= 1;
    }

    /// <summary>Width in characters of the grid column, computed from the widths of its day block.</summary>
    private static int columnWidth(int pColumn)
    {
      // Column 13 gives (13 - 1) % 5 = 2, the Guest width of 15, and column 11 gives 0, the spacer
      // width of 2.
      return pColumn < FirstDayColumn ? LabelWidth : DayWidths[(pColumn - FirstDayColumn) % ColumnsPerDay];
    }

    /// <summary>Text is left aligned in the label and spacer columns and centered in the other columns.</summary>
    private static XLDrawingHorizontalAlignment columnAlignment(int pColumn)
    {
      // The date header sits in the Room column, so it is centered.
      return pColumn < FirstDayColumn || (pColumn - FirstDayColumn) % ColumnsPerDay == 0
               ? XLDrawingHorizontalAlignment.left
               : XLDrawingHorizontalAlignment.center;
    }
    #endregion

    #region Load the reservations

    private async Task<Dictionary<int, List<Booking>[]>> loadBookings(DateTime pStartDate, DateTime pEndDate, int pDayCount)
    {
      var bookingsByCategory = new Dictionary<int, List<Booking>[]>();
      try
      {
        using (var DB = GetDatabaseHandler(""))
        {
          DB.CreateCommand(getBookingsSql(), null);
          DB.SetCommandTimeout(0);
          DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
          DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
          DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
          DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
          DB.AddParameter("@VenueID", DbType.Int32, ActiveVenue.VenueID, ParameterDirection.Input);
          // Reservations with the Blocked status are left out through the ReservationStatusID
          // filter.
          DB.AddParameter("@Blocked", DbType.Int32, (int) ReservationStatusConsts.Blocked, ParameterDirection.Input);
          
          using (var reader = await DB.ExecuteReader(true))
          {
            while (await reader.ReadAsync())
              await readBooking(DB, reader, pStartDate, pDayCount, bookingsByCategory);
          }
        }
      }
      catch (Exception ex)
      {
        var message = $"The {ActiveVenue.ReservationText1} Pax List report could not load its reservations.";
        CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.SQLError, message, ex, false);
        throw new Exception(message, ex);
      }

      return bookingsByCategory;
    }

    private async Task readBooking(IDatabase pDB, DbDataReader pReader, DateTime pStartDate, int pDayCount,
                                   Dictionary<int, List<Booking>[]> pBookingsByCategory)
    {
      // Ordinals 0 to 7 follow the columns array in getBookingsSql. All four fields are stored as
      // finished cell text.
      var booking = new Booking
      {
        Adults = formatCount(await pDB.SQLGetId(pReader, 0)),
        Children = formatCount(await pDB.SQLGetId(pReader, 1)),
        Room = getCellText(GetProductName(await pDB.SQLGetId(pReader, 2)), ""),
        GuestName = getCellText(await pDB.SQLGetString(pReader, 4), "")
      };
      var categoryID = await pDB.SQLGetId(pReader, 3);
      var arrival = await pDB.SQLGetDateTime(pReader, 5);
      var departure = await pDB.SQLGetDateTime(pReader, 6);
      var is24Hours = await pDB.SQLGetBoolean(pReader, 7);

      // A category's day array is created on its first booking, with one slot per report day.
      if (!pBookingsByCategory.TryGetValue(categoryID, out var byDay))
      {
        byDay = new List<Booking>[Math.Max(pDayCount, 0)];
        pBookingsByCategory.Add(categoryID, byDay);
      }

      // Whole days from the start to the arrival: arrival 2 Mar 14:00 with start 1 Mar 00:00 gives
      // floor(1.58) = 1. Arrivals before the start give a negative value, clamped to day 0.
      var firstDay = (int) Math.Floor((arrival - pStartDate).TotalDays);
      for (var day = Math.Max(firstDay, 0); day < pDayCount; day++)
      {
        var date = pStartDate.AddDays(day);
        // With that 14:00 arrival, day 1 (2 Mar 00:00) is skipped because the arrival is later,
        // and the booking first shows on day 2.
        if (arrival > date) continue;

        // Dates only increase, so once the guest has left no later day can match.
        if (!isStaying(departure, date, is24Hours)) break;
        if (byDay[day] == null) byDay[day] = new List<Booking>();
        byDay[day].Add(booking);
      }
    }

    private static bool isStaying(DateTime pDeparture, DateTime pDate, bool pIs24Hour)
    {
      // For a departure at 3 Mar 00:00 and a date of 3 Mar 00:00, a 24-hour booking is not
      // staying, while any other booking still is.
      return pIs24Hour ? pDeparture > pDate : pDeparture >= pDate;
    }

    /// <summary>Adult and child counts as text.</summary>
    private string formatCount(int pCount)
    {
      // Counts are formatted with the General number format in the invariant culture.
      return mGeneralFormatter.Format(pCount == NoCount ? 0 : pCount, CultureInfo.InvariantCulture);
    }
    #endregion

    #region Build the cells

    /// <summary>
    /// Gets the plain text used by a cell. The text is only calculated the first time it occurs for a number format.
    /// </summary>
    private string getCellText(string pText, string pNumberFormat)
    {
      // Null and empty text both give "" and are never cached.
      if (string.IsNullOrEmpty(pText)) return "";

      var cacheKey = pNumberFormat + CacheKeySeparator + pText;
      if (!mCellTexts.TryGetValue(cacheKey, out var cellText))
      {
        // Only computed on a cache miss, so repeated room names, guest names and headers are
        // formatted once per instance.
        cellText = mCellText.GetCellText(pText, pNumberFormat);
        mCellTexts.Add(cacheKey, cellText);
      }
      return cellText;
    }

    private string getBookingsSql()
    {
      // Ordinals: 0 adults, 1 summed children, 2 product, 3 market category, 4 guest name, 5
      // arrival, 6 departure, 7 Is24Hours.
      string[] columns =
      {
        "CAST(R.Adults AS INT)",
        "CAST((R.Child1 + R.Child2 + R.Child3) AS INT)",
        "R.ProductID",
        "R.MarketCategoryID",
        $"(SELECT (C.Firstname + ' ' + C.Lastname) FROM {GetSharedTableName("SdContacts")} C WITH (NOLOCK) WHERE C.ContactID = R.ContactID)",
        "R.DateArrival",
        "R.DateDepart",
        "R.Is24Hours"
      };
      // Selects every reservation overlapping the period; readBooking then narrows each one to the
      // days it covers.
      string[] filter =
      {
        "R.DateDepart >= @StartDate",
        "R.DateArrival <= @EndDate",
        "R.IsActive = @True",
        "R.IsConfRoom = @False",
        "R.IsConference = @False",
        "R.NoShow = @False",
        "R.TempStorage = @False",
        "R.VenueID = @VenueID",
        "R.ReservationStatusID <> @Blocked"
      };

      // Ordering by ReservationID fixes the order of bookings within each day, and so their rows
      // in the grid.
      return $"SELECT {string.Join(", ", columns)} FROM SdReservations R WITH (NOLOCK) " +
             $"WHERE {string.Join(" AND ", filter)} ORDER BY R.ReservationID";
    }
    #endregion

    /// <summary>
    /// Holds finished cell strings. One instance is added to the list of every day it covers.
    /// </summary>
    private sealed class Booking
    {
      public string Room;
      public string GuestName;
      public string Adults;
      public string Children;
    }
  }
}
