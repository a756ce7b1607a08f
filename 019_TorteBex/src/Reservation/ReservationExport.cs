/*
 * Builds the Reservation Export report. One SQL batch fills temp tables and returns four result
 * sets: reservations, up to two payments each, contact links and contact details. loadData reads
 * these in that order into ExportReservation and ExportContact objects. buildReport then turns
 * each reservation into a flat array of cell texts whose positions must match the column list from
 * buildColumns, because addText picks each cell's number format from the array's current length.
 * Name lookups from SdlCache and per-instance caches of account names and formatted cell texts
 * feed those arrays. buildSection then sizes the columns to the widest row, pads with unheaded
 * columns, and wraps everything in a ReportModel.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using ExcelNumberFormat;
using Logging;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
  /// <summary> Builds the Reservation Export report. </summary>
  public class ReservationExport
  {
    private const string Header = "Reservation Export";
    private const string FontColor = "Black";
    private const string BackColor = "Transparent";
    private const string GeneralFormat = "";
    /// <summary>
    /// Excel's text number format, given to the phone number columns.
    /// </summary>
    private const string TextFormat = "@";
    /// <summary>
    /// Used both as a column number format and to build mDateFormatter; DateTimeFormat with ":ss"
    /// appended also stamps the generation time.
    /// </summary>
    private const string DateFormat = "dd/MM/yyyy";
    private const string DateTimeFormat = "dd/MM/yyyy HH:mm";

    /// <summary>
    /// Cells per extra guest block. This must equal the nine addText calls in addGuest and the nine
    /// columns added per ordinal in buildColumns.
    /// </summary>
    private const int GuestColumnCount = 9;
    /// <summary>
    /// Cells per printed payment: type, capture date and amount, in the order addPayments writes
    /// them.
    /// </summary>
    private const int PaymentColumnCount = 3;
    private const int PrintedPaymentCount = 2;
    /// <summary>
    /// Column widths in buildColumns are given in characters and multiplied by this; for example, a
    /// width of 15 becomes 135.
    /// </summary>
    private const int PixelsPerCharacter = 9;
    /// <summary>
    /// Width for columns past the headed list, used when a reservation has more than four other
    /// guests.
    /// </summary>
    private const int UnheadedColumnWidth = 76;

    private static readonly ReportBuilder.XLDrawingHorizontalAlignment Left = ReportBuilder.XLDrawingHorizontalAlignment.left;
    private static readonly ReportBuilder.XLDrawingHorizontalAlignment Center = ReportBuilder.XLDrawingHorizontalAlignment.center;
    /// <summary>
    /// Shared empty contact returned by findContact when an ID is not in the contact set. Its blank
    /// strings and TitleID of -1 produce empty cells, and nothing here writes to it.
    /// </summary>
    private static readonly ExportContact MissingContact = new ExportContact();

    /// <summary>
    /// Creates the section, column, row and cell models that make up the report.
    /// </summary>
    private readonly ReportBuilder mBuilder = new ReportBuilder();
    /// <summary>
    /// The General formatter handles guest counts and amounts; the two below handle dates and
    /// payment date times with the patterns above.
    /// </summary>
    private readonly ExcelNumberFormat.NumberFormat mGeneralFormatter = new ExcelNumberFormat.NumberFormat("General");
    private readonly ExcelNumberFormat.NumberFormat mDateFormatter = new ExcelNumberFormat.NumberFormat(DateFormat);
    private readonly ExcelNumberFormat.NumberFormat mDateTimeFormatter = new ExcelNumberFormat.NumberFormat(DateTimeFormat);
    /// <summary>
    /// Turns a raw text plus a column number format into the text stored in a cell; getCellText
    /// memoizes its results in mCellTexts.
    /// </summary>
    private readonly ClosedXML mCellText = ClosedXML.CreateCellTextFormatter();
    /// <summary>
    /// Cache keyed by number format and raw text, so a value repeated across rows, such as a
    /// country name, is formatted once. It lives as long as the instance, so it carries over
    /// between report builds on the same object.
    /// </summary>
    private readonly Dictionary<(string NumberFormat, string Text), string> mCellTexts
      = new Dictionary<(string NumberFormat, string Text), string>();
    /// <summary>
    /// Account ID to name cache filled by getAccountName, so each account is fetched once per
    /// instance even when many reservations share it.
    /// </summary>
    private readonly Dictionary<int, string> mAccountNames = new Dictionary<int, string>();

    /// <summary>
    /// Column definitions in presentation order, rebuilt by buildReport. addText and getColumn read
    /// it, so it must be set before any row is built.
    /// </summary>
    private List<ReportColumn> mColumns;
    /// <summary>
    /// These lookups are replaced by loadNameLookups at the start of each build, so they reflect
    /// SdlCache at that moment.
    /// </summary>
    private Dictionary<int, string> mTitleNames;
    private Dictionary<int, string> mMarketCategoryNames;
    private Dictionary<int, string> mReservationText3Names;
    private Dictionary<int, string> mCountryNames;
    private Dictionary<int, string> mRateNames;
    private Dictionary<int, string> mPaymentTypeNames;
    private Dictionary<int, string> mReferalNames;

    /// <summary>
    /// Builds the report as a ReportModel.
    /// </summary>
    /// <param name="pStartDate">Report Start Date.</param>
    /// <param name="pEndDate">Report End Date.</param>
    /// <param name="pReservationByStruct">The struct which states a reservation date option that should be used.</param>
    /// <returns>The report model.</returns>
    public async Task<ReportModel> ReservationExportReport(
      DateTime pStartDate,
      DateTime pEndDate,
      ReservationByStruct pReservationByStruct)
    {
      // Any failure while building is logged against the active venue. It is then rethrown with a
      // generic message, keeping the original exception as the inner exception.
      try
      {
        return await buildReport(pStartDate, pEndDate, pReservationByStruct);
      }
      catch (Exception Exception)
      {
        const string genericErrorMessage = "The Reservation Export report could not be built.";

        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReportStagingProcedureFailed,
          genericErrorMessage, Exception);

        /* Rethrow as a generic error */
        throw new Exception(genericErrorMessage, Exception);
      }
    }

    /// <summary> Build the report after performing validations and initial setup. </summary>
    /// <param name="pStartDate">Report Start Date.</param>
    /// <param name="pEndDate">Report End Date.</param>
    /// <param name="pReservationByStruct">The struct which states a reservation date option that should be used.</param>
    /// <returns>The report model.</returns>
    private async Task<ReportModel> buildReport(
      DateTime pStartDate,
      DateTime pEndDate,
      ReservationByStruct pReservationByStruct)
    {
      List<string> lDescription = new List<string>
      {
        "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.",
        " This report only display the main contact on a reservation."
      };
      // Columns and lookups must exist before rows are built, because addText reads mColumns for
      // each cell's format and the detail methods read the lookups.
      mColumns = buildColumns();
      loadNameLookups();
      // Returns reservations in ReservationID order, each with its payments and linked contact IDs
      // attached, plus a dictionary of every contact they refer to.
      ExportData data = await loadData(pStartDate, pEndDate, pReservationByStruct);

      List<string[]> lRows = new List<string[]>(data.Reservations.Count);
      // Each row is awaited before the next starts, so the shared account and cell text caches are
      // only touched by one row at a time.
      foreach (ExportReservation lReservation in data.Reservations)
      {
        lRows.Add(await buildRowTexts(lReservation, data.Contacts));
      }

      // buildSection widens the column set when any row is longer than the headed columns.
      ReportModel.Section lReport = buildSection(lRows);

      // The subtitle list is empty, and the start and end dates are passed so the model carries
      // the selected period. DateGenerated uses the pattern dd/MM/yyyy HH:mm:ss.
      ReportModel mReportModel = new ReportModel(Header, new List<string>(), lDescription, pStartDate, pEndDate)
      {
        DateGenerated = Methods.GetCurrentDate().ToString(DateTimeFormat + ":ss"),
        HideDefaultPage = false
      };
      mReportModel.AddSection(lReport);

      return mReportModel;
    }

    /// <summary> Loads name lookups relevant for building the report.  </summary>
    private void loadNameLookups()
    {
      // These three use ToDictionary, which needs a non-null source with unique IDs. The lookups
      // below go through toNameLookup instead, which accepts a null source and keeps the first
      // name per ID.
      mTitleNames = SdlCache.LuLookupTitles.List.ToDictionary(t => t.ID, t => t.name);
      mMarketCategoryNames = SdlCache.MarketCategories.ToDictionary(mc => mc.MarketCategoryID, mc => mc.Name);
      mReservationText3Names = SdlCache.ReservationText3s.ToDictionary(t => t.ReservationText3ID, t => t.Name);
      // IDs of zero or less are left out of the country, payment type and referal lookups, so an
      // unset ID of 0 gives a blank cell through findName.
      mCountryNames = toNameLookup(SdlCache.Countries?.Where(c => c.ID > 0), c => c.ID, c => c.Name);
      mRateNames = toNameLookup(SdlCache.RateNames, r => r.RateNameID, r => r.Name);
      mPaymentTypeNames = toNameLookup(SdlCache.PaymentTypes?.Where(p => p.PaymentTypeID > 0), p => p.PaymentTypeID, p => p.Name);
      mReferalNames = toNameLookup(SdlCache.Referals?.Where(r => r.ReferalID > 0), r => r.ReferalID, r => r.Name);
    }

    /// <summary> Builds a name lookup based on the supplied getters. </summary>
    private static Dictionary<int, string> toNameLookup<T>(IEnumerable<T> pItems, Func<T, int> pGetID, Func<T, string> pGetName)
    {
      Dictionary<int, string> lNames = new Dictionary<int, string>();
      // A null source gives an empty lookup, so findName then returns blank for every ID.
      if (pItems == null) 
        return lNames;

      foreach (T lItem in pItems)
      {
        int lID = pGetID(lItem);
        // When an ID repeats, the first name seen is kept and later ones are skipped rather than
        // throwing.
        if (!lNames.ContainsKey(lID))
          lNames.Add(lID, pGetName(lItem));
      }

      return lNames;
    }
    
    /// <summary> Finds text in a name lookup. </summary>
    private static string findName(Dictionary<int, string> pNames, int pID)
    {
      // A missing ID gives an empty string, which getCellText turns into an empty cell.
      return pNames.TryGetValue(pID, out string lName) ? lName : "";
    }

    /// <summary> Builds the column configuration for the report table. </summary>
    private List<ReportColumn> buildColumns()
    {
      // This order defines cell order. The texts added by addContactDetails, addReservationDetails
      // and addPayments must follow these 47 columns one for one, or cells end up under the wrong
      // header with the wrong number format.
      List<ReportColumn> lColumns = new List<ReportColumn>
      {
        newColumn("Title", 8),
        newColumn("First Name", 15),
        newColumn("Last Name", 15),
        newColumn("Cell Number", 15, TextFormat),
        newColumn("Tel Number Home", 15, TextFormat),
        newColumn("Tel Number Work", 15, TextFormat),
        newColumn("Email Address", 20),
        newColumn("Nationality", 20),
        newColumn("Special Requirements", 20),
        newColumn("Reservation Remarks", 30),
        
        newColumn("Postal Country", 15),
        newColumn("Postal Province/State", 15),
        newColumn("Postal City/Town", 15),
        newColumn("Postal Address", 20),
        newColumn("Postal Code/Zip", 7),
        newColumn("Residential Country", 15),
        newColumn("Residential Province/State", 15),
        newColumn("Residential City/Town", 15),
        newColumn("Residential Address", 15),
        newColumn("Residential Code/Zip", 15),

        newColumn("Arrival Date", 12, DateFormat),
        newColumn("Departure Date", 12, DateFormat),
        newColumn("Room Number", 10),
        newColumn("Adult", 7, pAlignment: Center),
        newColumn("Child 1", 7, pAlignment: Center),
        newColumn("Child 2", 7, pAlignment: Center),
        newColumn("Child 3", 7, pAlignment: Center),
        newColumn("Booked By Name", 7),
        newColumn("Booked By Contact First Name", 7),
        newColumn("Booked By Contact Last Name", 7),
        newColumn("Rate Name", 7),
        newColumn("Accommodation Total", 7),
        newColumn("Payment Responsible", 7),
        newColumn("Payment Resp First Name", 7),
        newColumn("Payment Resp Last Name", 7),

        newColumn("Payment Type 1", 7),
        newColumn("Payment Capture Date 1 ", 7, DateTimeFormat),
        newColumn("Payment Amount 1", 7),
        newColumn("Payment Type 2", 7),
        newColumn("Payment Capture Date 2", 7, DateTimeFormat),
        newColumn("Payment Amount 2", 7),

        newColumn("Business Source", 7),
        newColumn("Status", 15),
        newColumn("ReservationText1", 15),
        newColumn("ReservationText2", 15),
        newColumn("ReservationText3", 15),
        newColumn("ReservationText4", 15)
      };

      // Appends four guest blocks of nine columns each, for 83 headed columns in all. The field
      // order inside a block must match addGuest.
      foreach (string lOrdinal in new[] { "2nd", "3rd", "4th", "5th" })
      {
        lColumns.Add(newColumn($"{lOrdinal} Guest Title", 7));
        lColumns.Add(newColumn($"{lOrdinal} Guest First Name", 15));
        lColumns.Add(newColumn($"{lOrdinal} Guest Last Name", 15));
        lColumns.Add(newColumn($"{lOrdinal} Guest Cell Number", 15, TextFormat));
        lColumns.Add(newColumn($"{lOrdinal} Guest Tel Number Home", 15, TextFormat));
        lColumns.Add(newColumn($"{lOrdinal} Guest Tel Number Work", 15, TextFormat));
        lColumns.Add(newColumn($"{lOrdinal} Guest Email Address", 20));
        lColumns.Add(newColumn($"{lOrdinal} Guest Nationality", 20));
        lColumns.Add(newColumn($"{lOrdinal} Guest Special Requirements", 20));
      }

      return lColumns;
    }

    /// <summary> Builds a new report columns. </summary>
    private ReportColumn newColumn(string pHeader, int pWidth, string pNumberFormat = GeneralFormat,
      ReportBuilder.XLDrawingHorizontalAlignment? pAlignment = null)
    {
      // Width is stored in pixels, and alignment is left unless a value is given.
      return new ReportColumn
      {
        Header = pHeader,
        Width = pWidth * PixelsPerCharacter,
        Alignment = pAlignment ?? Left,
        NumberFormat = pNumberFormat
      };
    }

    /// <summary> Returns the <see cref="ReportColumn"/> for the given index
    /// or a column if the index is out of range. </summary>
    private ReportColumn getColumn(int pIndex)
    {
      // Indices past the headed columns get a blank-headed, left-aligned column in the general
      // format. For example, a reservation with six other guests fills cells up to index 100 (47 +
      // 6 × 9 = 101 cells), so indices 83 to 100 come from here.
      return pIndex < mColumns.Count
        ? mColumns[pIndex]
        : new ReportColumn
        {
          Header = "",
          Width = UnheadedColumnWidth,
          Alignment = Left,
          NumberFormat = GeneralFormat
        };
    }

    /// <summary> Builds the <see cref="ReportModel"/> report section. </summary>
    private ReportModel.Section buildSection(List<string[]> pRows)
    {
      // Starts at the headed column count, so every header appears even when no row is that wide,
      // then grows to the widest used row.
      int lColumnCount = mColumns.Count;

      foreach (string[] lRow in pRows)
        lColumnCount = Math.Max(lColumnCount, getUsedWidth(lRow));

      List<ReportColumn> lColumns = new List<ReportColumn>(lColumnCount);
      for (int lIndex = 0; lIndex < lColumnCount; lIndex++)
        lColumns.Add(getColumn(lIndex));

      ReportModel.Section lSection = mBuilder.NewSection();

      foreach (ReportColumn lColumn in lColumns)
      {
        // Each column is created from the ReportColumn's header, pixel width and alignment, with
        // font and back colours from the constants.
        ReportModel.Column lReportColumn = mBuilder.NewColumn(lColumn.Header, true, false, FontColor, BackColor, 0, 0,
          lColumn.Width, 1, lColumn.Alignment, new List<int>());
        lReportColumn.Style.Sticky = true;
        lSection.Columns.Add(lReportColumn);
      }

      // newRow pads shorter rows with empty cells, so every row has one cell per column.
      foreach (string[] lRowTexts in pRows)
        lSection.Rows.Add(newRow(lColumns, lRowTexts));

      return lSection;
    }

    /// <summary> Returns the number of populated columns in a row's text array. </summary>
    private int getUsedWidth(string[] pTexts)
    {
      // Scans from the end for the last non-empty text. For example, a row whose last filled cell
      // is at index 60 returns 61, and an all-empty row returns 0.
      for (int lColumnIndex = pTexts.Length - 1; lColumnIndex >= 0; lColumnIndex--)
        if (!string.IsNullOrEmpty(pTexts[lColumnIndex]))
          return lColumnIndex + 1;

      return 0;
    }

    /// <summary> Builds a default row. </summary>
    private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts)
    {
      ReportModel.Row lRow = mBuilder.NewRow(-1, (ReportModel.EntityTypeEnum)(-1), false, false, "", "", 0, 30);

      for (int lIndex = 0; lIndex < pColumns.Count; lIndex++)
      {
        ReportColumn lColumn = pColumns[lIndex];

        // Each cell takes the number format and alignment of its column; a position with no text
        // becomes an empty cell.
        lRow.Cells.Add(mBuilder.NewCell(lIndex < pTexts.Length ? pTexts[lIndex] : "", -1,
          (ReportModel.EntityTypeEnum)(-1), false, false, FontColor, BackColor, 0, 1, lColumn.Alignment,
          lColumn.NumberFormat));
      }

      return lRow;
    }

    /// <summary> Builds a row and returns the done texts. </summary>
    private async Task<string[]> buildRowTexts(ExportReservation pReservation,
      Dictionary<int, ExportContact> pContacts)
    {
      // Capacity is an estimate: the column count plus nine cells per other guest.
      List<int> lGuestIDs = getOtherGuestIDs(pReservation);
      List<string> lTexts = new List<string>(mColumns.Count + lGuestIDs.Count * GuestColumnCount);

      // The main contact is the reservation's own ContactID. An unknown ID falls back to the
      // shared empty contact, which gives blank contact cells.
      ExportContact lContact = findContact(pContacts, pReservation.ContactID);

      // The order matters: contact details fill cells 0 to 19, reservation details fill cells 20
      // to 46, and each other guest then adds nine cells from 47 on.
      addContactDetails(lTexts, lContact, pReservation.Remarks);
      await addReservationDetails(lTexts, pReservation);

      foreach (int lGuestID in lGuestIDs)
        addGuest(lTexts, findContact(pContacts, lGuestID));

      return lTexts.ToArray();
    }

    /// <summary> Returns contact IDs for the booker and guests
    /// excluding the main guest to whom the reservation is linked. </summary>
    private List<int> getOtherGuestIDs(ExportReservation pReservation)
    {
      // With zero or one linked contact, no extra guest cells are filled, whatever that single
      // link's ID is.
      if (pReservation.LinkedContactIDs.Count <= 1)
        return new List<int>();

      // Otherwise every linked ID other than the main contact is kept, in the LinkID order from
      // the query. For example, links 5, 8 and 9 with main contact 8 give guests 5 and 9.
      return pReservation.LinkedContactIDs.Where(id => id != pReservation.ContactID).ToList();
    }

    /// <summary> Finds the contact with the given ID. </summary>
    private ExportContact findContact(Dictionary<int, ExportContact> pContacts, int pContactID)
    {
      return pContacts.TryGetValue(pContactID, out ExportContact lContact) ? lContact : MissingContact;
    }

    /// <summary> Adds contact details to the text array. </summary>
    private void addContactDetails(List<string> pTexts, ExportContact pContact, string pRemarks)
    {
      // The first nine cells use the same layout as addGuest, so the main contact and each other
      // guest line up field for field.
      addText(pTexts, getTitleName(pContact.TitleID));
      addText(pTexts, pContact.Firstname);
      addText(pTexts, pContact.Lastname);
      addText(pTexts, pContact.TelNumberCell);
      addText(pTexts, pContact.TelNumberHome);
      addText(pTexts, pContact.TelNumberWork);
      addText(pTexts, pContact.EmailAddress);
      // Nationality is looked up from CountryID, while the postal and residential countries
      // further down arrive as names from the query.
      addText(pTexts, findName(mCountryNames, pContact.CountryID));
      // The contact's Comment fills the Special Requirements column.
      addText(pTexts, pContact.Comment);

      // Reservation remarks sit between the contact's own fields and the addresses, matching the
      // Reservation Remarks column.
      addText(pTexts, pRemarks);

      addText(pTexts, pContact.PostalCountry);
      addText(pTexts, pContact.PostalProvince);
      addText(pTexts, pContact.PostalCity);
      addText(pTexts, pContact.PostalAddress);
      addText(pTexts, pContact.PostalCode);
      addText(pTexts, pContact.HomeCountry);
      addText(pTexts, pContact.HomeProvince);
      addText(pTexts, pContact.HomeCity);
      addText(pTexts, pContact.HomeAddress);
      addText(pTexts, pContact.HomeCode);
    }

    /// <summary> Adds contact details to the reservation array. </summary>
    private async Task addReservationDetails(List<string> pTexts, ExportReservation pReservation)
    {
      // Arrival Date
      pTexts.Add(formatDate(pReservation.DateArrival, mDateFormatter));
      // Departure Date
      pTexts.Add(formatDate(pReservation.DateDepart, mDateFormatter));
      // Room Number
      addText(pTexts, SdlCache.ProductsDict.TryGetValue(pReservation.ProductID, out SdhProductModel lProduct)
        ? lProduct.Name
        : null);
      // Adult
      pTexts.Add(formatNumber(pReservation.Adults));
      // Child 1
      pTexts.Add(formatNumber(pReservation.Child1));
      // Child 2
      pTexts.Add(formatNumber(pReservation.Child2));
      // Child 3
      pTexts.Add(formatNumber(pReservation.Child3));

      // Booked By Name
      addText(pTexts, await getAccountName(pReservation.BookedByAccountID));
      // Booked By Contact First Name
      addText(pTexts, pReservation.BookedByFirstName);
      // Booked By Contact Last Name
      addText(pTexts, pReservation.BookedByLastName);
      // Rate Name
      addText(pTexts, findName(mRateNames, pReservation.RateNameID));
      // Accommodation Total
      pTexts.Add(formatAmount(pReservation.AccommodationTotal));
      // Payment Responsible
      addText(pTexts, await getAccountName(pReservation.PayByAccountID));
      // Payment Resp First Name
      addText(pTexts, pReservation.PayByFirstName);
      // Payment Resp Last Name
      addText(pTexts, pReservation.PayByLastName);

      // Payment columns
      addPayments(pTexts, pReservation.Payments);

      // Business Source
      addText(pTexts, findName(mReferalNames, pReservation.ReferalID));
      // Status
      addText(pTexts, pReservation.ReservationStatusID.ToString());
      // ReservationText1
      addText(pTexts, mMarketCategoryNames.TryGetValue(pReservation.MarketCategoryID, out string lMarketCategoryName) ? lMarketCategoryName : "");
      // ReservationText2
      addText(pTexts, pReservation.UserText1);
      // ReservationText3
      addText(pTexts, mReservationText3Names.TryGetValue(pReservation.ReservationText3ID, out string lReservationText3Name) ? lReservationText3Name : "");
      // ReservationText4
      addText(pTexts, pReservation.UserText3);
    }

    /// <summary> Adds any applicable payment details to the text array. </summary>
    private void addPayments(List<string> pTexts, List<ExportPayment> pPayments)
    {
      // Always writes two payment slots of three cells each, so the columns after the payments
      // stay aligned whatever the payment count. For example, one payment gives type, capture date
      // and amount, then three empty cells.
      for (int lIndex = 0; lIndex < PrintedPaymentCount; lIndex++)
      {
        if (lIndex >= pPayments.Count)
        {
          for (int lColumnIndex = 0; lColumnIndex < PaymentColumnCount; lColumnIndex++)
            pTexts.Add("");

          continue;
        }

        ExportPayment lPayment = pPayments[lIndex];
        // The type goes through the name lookup, the capture date uses the date-time pattern, and
        // the amount goes through the General number format.
        addText(pTexts, findName(mPaymentTypeNames, lPayment.PaymentTypeID));
        pTexts.Add(formatDate(lPayment.DateCreated, mDateTimeFormatter));
        pTexts.Add(formatAmount(lPayment.Amount));
      }
    }

    /// <summary> Adds guest details to the text array. </summary>
    private void addGuest(List<string> pTexts, ExportContact pContact)
    {
      // Writes nine cells, matching GuestColumnCount and one ordinal block in buildColumns.
      addText(pTexts, getTitleName(pContact.TitleID));
      addText(pTexts, pContact.Firstname);
      addText(pTexts, pContact.Lastname);
      addText(pTexts, pContact.TelNumberCell);
      addText(pTexts, pContact.TelNumberHome);
      addText(pTexts, pContact.TelNumberWork);
      addText(pTexts, pContact.EmailAddress);
      addText(pTexts, findName(mCountryNames, pContact.CountryID));
      addText(pTexts, pContact.Comment);
    }

    /// <summary> Returns a cached title name. </summary>
    private string getTitleName(int pTitleID)
    {
      // Returns null rather than an empty string for an unknown title; addText treats both as an
      // empty cell.
      return mTitleNames.TryGetValue(pTitleID, out string lName) ? lName : null;
    }

    /// <summary> Returns a cached account name. </summary>
    private async Task<string> getAccountName(int pAccountID)
    {
      // Checks the cache first. On a miss it awaits GarletorAccount.GetName and stores whatever
      // comes back, so the same ID is not fetched again on this instance.
      if (!mAccountNames.TryGetValue(pAccountID, out string lName))
      {
        lName = await GarletorAccount.GetName(pAccountID);
        mAccountNames.Add(pAccountID, lName);
      }

      return lName;
    }

    /// <summary> Adds value of the data point to its text array. </summary>
    private void addText(List<string> pTexts, string pText)
    {
      // The column is chosen by the list's current length, which is the index this text will take.
      // Every addText and direct Add call therefore decides the next cell's format; for example,
      // the fourth text (index 3) gets the Cell Number column's text format.
      pTexts.Add(getCellText(pText, getColumn(pTexts.Count).NumberFormat));
    }

    /// <summary> Returns the report text for the given cell text and number format. </summary>
    private string getCellText(string pText, string pNumberFormat)
    {
      // Null and empty texts become empty cells without calling the formatter or touching the
      // cache.
      if (string.IsNullOrEmpty(pText))
        return "";

      (string NumberFormat, string Text) lKey = (pNumberFormat, pText);

      // The first time a format and text pair appears, mCellText is asked and the result stored;
      // later identical pairs reuse it.
      if (!mCellTexts.TryGetValue(lKey, out string lCellText))
      {
        lCellText = mCellText.GetCellText(pText, pNumberFormat);
        mCellTexts.Add(lKey, lCellText);
      }

      return lCellText;
    }

    /// <summary> Returns a formatted date string. </summary>
    private string formatDate(DateTime? pDate, ExcelNumberFormat.NumberFormat pFormatter)
    {
      // A null date gives an empty cell. Otherwise the ExcelNumberFormat formatter applies its
      // pattern with the invariant culture.
      return pDate == null ? "" : pFormatter.Format(pDate.Value, CultureInfo.InvariantCulture);
    }

    /// <summary> Returns a formatted number string. </summary>
    private string formatNumber(double pValue)
    {
      // Guest counts widen from short to double and use the General format, so a count of 2 prints
      // as 2.
      return mGeneralFormatter.Format(pValue, CultureInfo.InvariantCulture);
    }

    /// <summary> Returns a formatted amount string. </summary>
    private string formatAmount(decimal pAmount)
    {
      // The decimal passes through its invariant string to a double because formatNumber takes a
      // double. For example, 1250.50 becomes the double 1250.5 and is then formatted as General.
      return formatNumber(double.Parse(pAmount.ToString(CultureInfo.InvariantCulture),
        CultureInfo.InvariantCulture));
    }

    /// <summary> Loads the report data. </summary>
    private async Task<ExportData> loadData(DateTime pStartDate, DateTime pEndDate,
      ReservationByStruct pReservationByStruct)
    {
      // One database handle runs the whole batch and is disposed only after all four result sets
      // are read.
      using (IDatabase lDB = DatabaseHandler.GetDatabaseHandler(""))
      {
        // The date filter is spliced into the SQL text, while the dates and every other value go
        // in as parameters.
        lDB.CreateCommand(getReportSql(getDateFilter(pReservationByStruct)));
        lDB.SetCommandTimeout(0);
        lDB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
        lDB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
        // The boolean, status, venue and product type values are compared inside the SQL; for
        // example, @Blocked excludes room-blocked reservations from #Res.
        lDB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
        lDB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
        lDB.AddParameter("@Blocked", DbType.Int32, (int)LordaliaReservationStatus.RoomBlocked, ParameterDirection.Input);
        lDB.AddParameter("@VenueID", DbType.Int32, SdlCache.ActiveVenue.VenueID, ParameterDirection.Input);
        lDB.AddParameter("@Accommodation", DbType.Byte, (byte)ProductTypeTypes.Accommodation,
          ParameterDirection.Input);
        // Passed as Int64 to match the ROW_NUMBER value it is compared with in the payments query.
        lDB.AddParameter("@PaymentCount", DbType.Int64, (long)PrintedPaymentCount, ParameterDirection.Input);

        ExportData lData = new ExportData();

        using (DbDataReader lReader = await lDB.ExecuteReader())
        {
          // Result sets must be read in the SQL's order. Reservations come first, because payments
          // and links attach to them through this ID lookup, and contacts come last.
          Dictionary<int, ExportReservation> lReservationsByID = await readReservations(lDB, lReader, lData.Reservations);
          
          // Each NextResultAsync moves to the next SELECT, so moving or adding a SELECT in
          // getReportSql needs the same change here.
          await lReader.NextResultAsync();
          await readPayments(lDB, lReader, lReservationsByID);
          
          await lReader.NextResultAsync();
          await readContactLinks(lDB, lReader, lReservationsByID);
          
          await lReader.NextResultAsync();
          await readContacts(lDB, lReader, lData.Contacts);
        }
        
        return lData;
      }
    }

    /// <summary> Reads a date that may be null. </summary>
    private async Task<DateTime?> readNullableDate(DbDataReader pReader, int pIndex)
    {
      // A null date gives null, so formatDate can write an empty cell.
      return await pReader.IsDBNullAsync(pIndex) ? (DateTime?)null : pReader.GetDateTime(pIndex);
    }

    /// <summary> Reads a short that may be null, returning zero for null. </summary>
    private async Task<short> readNullableShort(DbDataReader pReader, int pIndex)
    {
      // Null child counts read as zero, which then prints as 0 rather than blank.
      return await pReader.IsDBNullAsync(pIndex) ? (short)0 : pReader.GetInt16(pIndex);
    }

    /// <summary> Reads the reservations result set. Returns a lookup from ID to reservation. </summary>
    private async Task<Dictionary<int, ExportReservation>> readReservations(IDatabase pDB, DbDataReader pReader,
      List<ExportReservation> pReservations)
    {
      // Reservation IDs come from the #Res primary key, so Add never meets a duplicate.
      Dictionary<int, ExportReservation> lReservationsByID = new Dictionary<int, ExportReservation>();

      while (await pReader.ReadAsync())
      {
        // Column indexes follow the SELECT list in getReservationsSql. For example, index 2 is
        // R.Other_AccountID read as BookedByAccountID, index 3 is R.Agent_AccountID read as
        // PayByAccountID, and index 23 is the accommodation total.
        ExportReservation lReservation = new ExportReservation
        {
          ReservationID = pReader.GetInt32(0), ContactID = await pDB.SQLGetId(pReader, 1),
          BookedByAccountID = await pDB.SQLGetId(pReader, 2), PayByAccountID = await pDB.SQLGetId(pReader, 3),
          ProductID = await pDB.SQLGetId(pReader, 4), ReferalID = await pDB.SQLGetId(pReader, 5),
          RateNameID = await pDB.SQLGetId(pReader, 6), ReservationStatusID = pReader.GetInt32(7),
          DateArrival = await readNullableDate(pReader, 8), DateDepart = await readNullableDate(pReader, 9),
          Adults = pReader.GetInt16(10), Child1 = await readNullableShort(pReader, 11),
          Child2 = await readNullableShort(pReader, 12), Child3 = await readNullableShort(pReader, 13),
          Remarks = await pDB.SQLGetString(pReader, 14), UserText1 = await pDB.SQLGetString(pReader, 15),
          UserText3 = await pDB.SQLGetString(pReader, 16), MarketCategoryID =
            await pReader.IsDBNullAsync(17) ? 0 : pReader.GetInt32(17),
          ReservationText3ID = await pReader.IsDBNullAsync(18) ? 0 : pReader.GetInt32(18),
          BookedByFirstName = (await pDB.SQLGetString(pReader, 19)).Trim(),
          BookedByLastName = (await pDB.SQLGetString(pReader, 20)).Trim(),
          PayByFirstName = (await pDB.SQLGetString(pReader, 21)).Trim(),
          PayByLastName = (await pDB.SQLGetString(pReader, 22)).Trim(),
          AccommodationTotal = await pDB.SQLGetDecimal(pReader, 23)
        };

        // A rate of zero or less falls back to the venue's default rate name before the name
        // lookup.
        if (lReservation.RateNameID <= 0)
          lReservation.RateNameID = SdlCache.ActiveVenue.DefaultReservationRateNameID;

        // The list keeps the query's ReservationID order, which becomes the row order.
        pReservations.Add(lReservation);
        lReservationsByID.Add(lReservation.ReservationID, lReservation);
      }

      return lReservationsByID;
    }

    /// <summary> Reads the payments result set. </summary>
    private async Task readPayments(IDatabase pDB, DbDataReader pReader,
      Dictionary<int, ExportReservation> pReservationsByID)
    {
      while (await pReader.ReadAsync())
      {
        // Payment rows come only from reservations in #Res, the same set returned above, so the
        // indexer finds each one. They arrive in payment number order, so index 0 is the first
        // payment.
        List<ExportPayment> lPayments = pReservationsByID[pReader.GetInt32(0)].Payments;

        lPayments.Add(new ExportPayment
        {
          PaymentTypeID = await pDB.SQLGetId(pReader, 1),
          DateCreated = pReader.GetDateTime(2),
          Amount = pReader.GetDecimal(3)
        });
      }
    }

    /// <summary> Reads the contact links result set. </summary>
    private async Task readContactLinks(IDatabase pDB, DbDataReader pReader,
      Dictionary<int, ExportReservation> pReservationsByID)
    {
      while (await pReader.ReadAsync())
      {
        // Links are appended in LinkID order per reservation, which fixes the order of the guest
        // blocks.
        List<int> lContactIDs = pReservationsByID[pReader.GetInt32(0)].LinkedContactIDs;
        int lContactID = await pDB.SQLGetId(pReader, 1);
        lContactIDs.Add(lContactID);
      }
    }

    /// <summary> Reads the contacts result set. </summary>
    private async Task readContacts(IDatabase pDB, DbDataReader pReader,
      Dictionary<int, ExportContact> pContacts)
    {
      while (await pReader.ReadAsync())
      {
        // Index 0 is the dictionary key, and the rest follow getContactsSql's SELECT list. Indexes
        // 10 and 15 are country names taken from subqueries.
        pContacts.Add(pReader.GetInt32(0), new ExportContact
        {
          TitleID = await pDB.SQLGetId(pReader, 1),
          Firstname = await pDB.SQLGetString(pReader, 2),
          Lastname = await pDB.SQLGetString(pReader, 3),
          TelNumberCell = await pDB.SQLGetString(pReader, 4),
          TelNumberHome = await pDB.SQLGetString(pReader, 5),
          TelNumberWork = await pDB.SQLGetString(pReader, 6),
          EmailAddress = await pDB.SQLGetString(pReader, 7),
          CountryID = await pDB.SQLGetId(pReader, 8),
          Comment = await pDB.SQLGetString(pReader, 9),
          PostalCountry = await pDB.SQLGetString(pReader, 10),
          PostalProvince = await pDB.SQLGetString(pReader, 11),
          PostalCity = await pDB.SQLGetString(pReader, 12),
          PostalAddress = await pDB.SQLGetString(pReader, 13),
          PostalCode = await pDB.SQLGetString(pReader, 14),
          HomeCountry = await pDB.SQLGetString(pReader, 15),
          HomeProvince = await pDB.SQLGetString(pReader, 16),
          HomeCity = await pDB.SQLGetString(pReader, 17),
          HomeAddress = await pDB.SQLGetString(pReader, 18),
          HomeCode = await pDB.SQLGetString(pReader, 19)
        });
      }
    }

    /// <summary> Returns the filtered date range SQL based on the struct given. </summary>
    private string getDateFilter(ReservationByStruct pReservationByStruct)
    {
      // Checks the flags in the order Arrival, ArrivalAndStayOver, Departure, Capture, and the
      // first one set wins. With none set, no date condition is added and every active reservation
      // qualifies.
      if (pReservationByStruct.Arrival)
        return " AND R.DateArrival >= @StartDate AND R.DateArrival <= @EndDate";

      // This is an overlap test: the reservation departs after the start and arrives on or before
      // the end. For a range of day 10 to day 12, a stay from day 8 to day 11 matches, but one
      // leaving on day 10 does not.
      if (pReservationByStruct.ArrivalAndStayOver)
        return " AND R.DateDepart > @StartDate AND R.DateArrival <= @EndDate";

      if (pReservationByStruct.Departure)
        return " AND R.DateDepart >= @StartDate AND R.DateDepart <= @EndDate";

      // Filters on the reservation's creation date.
      if (pReservationByStruct.Capture)
        return " AND R.DateCreated >= @StartDate AND R.DateCreated <= @EndDate";

      return "";
    }

    /// <summary> Returns the report SQL for the date filter. </summary>
    private string getReportSql(string pDateFilter)
    {
      // The contacts and countries table names are resolved at run time and spliced into the SQL.
      // #Res collects active, non-blocked, non-conference reservations that pass the date filter,
      // with IsGroup set when Group_ReservationID is present.
      string lContacts = SdlCache.GetSharedTableName("SdContacts");
      string lCountries = SdlCache.GetSharedTableName("SlCountries");

      // #Tx takes uncancelled venue transactions: for non-group rows from the reservation itself,
      // and for group rows from reservations whose Group_ReservationID points at it. The
      // accommodation total sums, rounded to two places, the rows flagged as accommodation or
      // whose levy source is accommodation, and is zero when there are none. Both temp tables are
      // dropped at the end.
      return
        $@"
SET NOCOUNT ON;

CREATE TABLE #Res
(
  ReservationID INT NOT NULL PRIMARY KEY,
  IsGroup       BIT NOT NULL,
  ContactID     INT NULL
);

INSERT INTO #Res (ReservationID, IsGroup, ContactID)
SELECT R.ReservationID,
       CASE WHEN R.Group_ReservationID IS NOT NULL THEN @True ELSE @False END,
       R.ContactID
  FROM SdReservations R WITH (NOLOCK)
 WHERE R.IsActive = @True
   AND R.ReservationStatusID <> @Blocked
   AND R.IsConfRoom = @False AND R.IsConference = @False{
          pDateFilter
        };

{getAccommodationSql()}
{getReservationsSql(lContacts)}
{getPaymentsSql()}

SELECT L.ReservationID, L.ContactID
  FROM #Res X
 INNER JOIN SxReservationContacts L WITH (NOLOCK) ON L.ReservationID = X.ReservationID
 ORDER BY L.ReservationID, L.LinkID;

{getContactsSql(lContacts, lCountries)}

DROP TABLE #Tx;
DROP TABLE #Res;
";
    }

    /// <summary> Returns the accommodation transactions SQL. </summary>
    private string getAccommodationSql() =>
@" CREATE TABLE #Tx (ReservationID INT NOT NULL, Amount MONEY NULL, IsAccommodation BIT NOT NULL, LevySourceID INT NULL);

 INSERT INTO #Tx (ReservationID, Amount, IsAccommodation, LevySourceID)
 SELECT M.ReservationID,
        T.Amount,
        CASE WHEN T.ProductTypeType = @Accommodation OR T.Package_RateNameID > 0
          THEN @True ELSE @False END,
        CASE WHEN T.LevyID IS NOT NULL THEN T.LevySource_TransactionID END
   FROM (SELECT X.ReservationID, X.ReservationID AS ChargeID FROM #Res X WHERE X.IsGroup = @False
         UNION ALL
         SELECT X.ReservationID, G.ReservationID FROM #Res X INNER JOIN SdReservations G WITH (NOLOCK) ON G.Group_ReservationID = X.ReservationID WHERE X.IsGroup = @True
        ) M
  INNER JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = M.ChargeID
  WHERE T.VenueID = @VenueID AND T.Cancel_TransactionID IS NULL;";

    /// <summary> Returns the main reservation data SQL. </summary>
    private string getReservationsSql(string pContacts) =>
@" SELECT R.ReservationID,
       R.ContactID,
       R.Other_AccountID,
       R.Agent_AccountID,
       R.ProductID,
       R.ReferalID,
       R.RateNameID,
       R.ReservationStatusID,
       R.DateArrival,
       R.DateDepart,
       R.Adults,
       R.Child1,
       R.Child2,
       R.Child3,
       R.Remarks,
       R.UserField1,
       R.UserField3,
       R.MarketCategoryID,
       R.ReservationText3ID,
       BC.Firstname,
       BC.Lastname,
       PC.Firstname,
       PC.Lastname,
       ISNULL(A.AccommodationTotal, 0) FROM #Res X INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = X.ReservationID LEFT JOIN " + pContacts + @" BC WITH (NOLOCK) ON BC.ContactID = R.Account_ContactID LEFT JOIN " + pContacts + @" PC WITH (NOLOCK) ON PC.ContactID = R.Payment_ContactID LEFT JOIN (SELECT T.ReservationID, ROUND(SUM(T.Amount), 2) AS AccommodationTotal FROM #Tx T LEFT JOIN SdTransactions S WITH (NOLOCK) ON S.TransactionID = T.LevySourceID WHERE T.IsAccommodation = @True OR S.ProductTypeType = @Accommodation GROUP BY T.ReservationID) A ON A.ReservationID = X.ReservationID ORDER BY R.ReservationID;";

    /// <summary> Returns the payments SQL. </summary>
    private string getPaymentsSql() =>
@" SELECT P.ReservationID, P.PaymentTypeID, P.DateCreated, P.Amount FROM (SELECT T.ReservationID, T.PaymentTypeID, T.DateCreated, T.Amount, ROW_NUMBER() OVER (PARTITION BY T.ReservationID ORDER BY T.AccountID, T.DateEffective, T.TransactionID) AS PaymentNo FROM #Res X INNER JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = X.ReservationID WHERE T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NOT NULL) P WHERE P.PaymentNo <= @PaymentCount ORDER BY P.ReservationID, P.PaymentNo;";

    /// <summary> Returns the contact details for the bookers and guests. </summary>
    private string getContactsSql(string pContacts, string pCountries) =>
@" SELECT C.ContactID, C.TitleID, C.Firstname, C.Lastname, C.TelNumberCell, C.TelNumberHome, C.TelNumberWork, C.EmailAddress, C.CountryID, C.Comment, (SELECT N.Name FROM " + pCountries + @" N WITH (NOLOCK) WHERE N.CountryID = C.AddressPostalCntryID), C.AddressPostalProv, C.AddressPostalCity, C.AddressPostalAddress, C.AddressPostalCode, (SELECT N.Name FROM " + pCountries + @" N WITH (NOLOCK) WHERE N.CountryID = C.AddressHomeCntryID), C.AddressHomeProv, C.AddressHomeCity, C.AddressHomeAddress, C.AddressHomeCode FROM " + pContacts + @" C WITH (NOLOCK) WHERE C.ContactID IN (SELECT X.ContactID FROM #Res X UNION SELECT L.ContactID FROM #Res X INNER JOIN SxReservationContacts L WITH (NOLOCK) ON L.ReservationID = X.ReservationID);";

    /// <summary> Report column in presentation order. </summary>
    private sealed class ReportColumn
    {
      public string Header;
      /// <summary>
      /// Width in pixels, that is characters times PixelsPerCharacter.
      /// </summary>
      public int Width;
      public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
      /// <summary>
      /// Excel number format for the column's cells; it is also part of the mCellTexts key.
      /// </summary>
      public string NumberFormat;
    }

    /// <summary> Reservation data the report needs. </summary>
    private sealed class ExportReservation
    {
      public int ReservationID;
      /// <summary>
      /// The main contact; other guests come from LinkedContactIDs.
      /// </summary>
      public int ContactID;
      /// <summary>
      /// Read from R.Other_AccountID, with its name resolved through getAccountName.
      /// </summary>
      public int BookedByAccountID;
      /// <summary>
      /// Read from R.Agent_AccountID, with its name resolved through getAccountName.
      /// </summary>
      public int PayByAccountID;
      public int ProductID;
      public int ReferalID;
      /// <summary>
      /// Replaced by the venue default when the query gives zero or less.
      /// </summary>
      public int RateNameID;
      /// <summary>
      /// Printed as its number in the Status column.
      /// </summary>
      public int ReservationStatusID;
      public DateTime? DateArrival;
      public DateTime? DateDepart;
      public short Adults;
      public short Child1;
      public short Child2;
      public short Child3;
      public string Remarks;
      /// <summary>
      /// Read from R.UserField1 and shown as ReservationText2.
      /// </summary>
      public string UserText1;
      /// <summary>
      /// Read from R.UserField3 and shown as ReservationText4.
      /// </summary>
      public string UserText3;
      /// <summary>
      /// Zero when null; shown as ReservationText1 through the market category lookup.
      /// </summary>
      public int MarketCategoryID;
      public int ReservationText3ID;
      public string BookedByFirstName;
      public string BookedByLastName;
      public string PayByFirstName;
      public string PayByLastName;
      /// <summary>
      /// Sum of matching #Tx amounts, or zero when there are none.
      /// </summary>
      public decimal AccommodationTotal;
      
      /// <summary>
      /// Holds at most PrintedPaymentCount entries, in payment number order; readPayments appends
      /// to it.
      /// </summary>
      public List<ExportPayment> Payments = new List<ExportPayment>();
      /// <summary>
      /// Contact IDs in LinkID order. It may include the main contact, which getOtherGuestIDs
      /// removes.
      /// </summary>
      public List<int> LinkedContactIDs = new List<int>();
    }

    /// <summary> Payment data the report needs. </summary>
    private sealed class ExportPayment
    {
      public int PaymentTypeID;
      /// <summary>
      /// Shown with the date-time pattern in a Payment Capture Date column.
      /// </summary>
      public DateTime DateCreated;
      public decimal Amount;
    }

    /// <summary> Contact data the report needs. </summary>
    private sealed class ExportContact
    {
      /// <summary>
      /// Zero by default, an ID left out of the country lookup, so an empty contact shows no
      /// nationality.
      /// </summary>
      public int CountryID;
      /// <summary>
      /// Set to -1 so an empty contact gets no title unless a title with ID -1 exists.
      /// </summary>
      public int TitleID = -1;
      /// <summary>
      /// Strings default to empty, so MissingContact yields blank cells.
      /// </summary>
      public string Firstname = "";
      public string Lastname = "";
      public string TelNumberCell = "";
      public string TelNumberHome = "";
      public string TelNumberWork = "";
      public string EmailAddress = "";
      public string Comment = "";
      
      /// <summary>
      /// The postal and home country fields hold names from the query, not IDs.
      /// </summary>
      public string PostalCountry = "";
      public string PostalProvince = "";
      public string PostalCity = "";
      public string PostalAddress = "";
      public string PostalCode = "";
      public string HomeCountry = "";
      public string HomeProvince = "";
      public string HomeCity = "";
      public string HomeAddress = "";
      public string HomeCode = "";
    }

    /// <summary> Pass out report data for building the report. </summary>
    private sealed class ExportData
    {
      /// <summary>
      /// Reservations are kept in query order, and contacts are keyed by ContactID for findContact.
      /// </summary>
      public readonly List<ExportReservation> Reservations = new List<ExportReservation>();
      public readonly Dictionary<int, ExportContact> Contacts = new Dictionary<int, ExportContact>();
    }
  }
}
