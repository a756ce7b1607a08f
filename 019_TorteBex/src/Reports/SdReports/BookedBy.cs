/*
 * Builds two spreadsheet reports of reservation sales and occupancy for the active venue: one
 * grouped by booking account and one grouped by international tour operator. Each public entry
 * point sets shared instance fields (report kind, a normalised date range and the SQL column to
 * group on), creates a fresh ClosedXML sheet with its row and column cursor at 1,1, then fills it
 * through either the summary path (runReport) or the per-reservation path (detailBookBy). Both
 * paths append the same product-type and complimentary filter from getSelectedParametersString to
 * their SQL. The finished sheet, header text and description lines are handed to ReportConverter
 * to produce the ReportModel. All progress lives in fields, so two reports run at once on one
 * instance would share and overwrite the same cursor and sheet.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using Infrastructure.Common.Models;
using ClosedXML.Excel;
using BelraBex;
using DatabaseHandlers;

namespace TorteBex.Marketing
{
  /// <summary>
  /// Holds its working state in the fields at the bottom of the class; each public report method
  /// resets those fields before writing, so one instance can produce several reports one after
  /// another.
  /// </summary>
  public class BookedBy
  {
    // Types -------------------------------------------------------------
    public enum ReportName
    {
      /// <summary>
      /// Chooses the grouping behaviour: runReport leaves out rows whose account name is "GUEST"
      /// when this is IntTourOperator, and keeps them for BookedBy.
      /// </summary>
      BookedBy = 0,
      IntTourOperator = 1
    }

    /// <summary>
    /// Picks the heading labels that printReportHeading writes; anything other than Reservations
    /// leaves most heading cells blank.
    /// </summary>
    private enum dataType
    {
      Reservations = 0,
      Accounts,
      CasualSale
    }

    // Methods --------------------------------------------------------------
    public async Task<ReportModel> BookedByReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<TypeStruct> pProductTypes)
    {
      // Properties
      this.mReportName = ReportName.BookedBy;
      // The start is cut to midnight so that transactions and arrivals on the first selected day
      // are included.
      this.mStartDate = pStartDate.Date;
      // Moves the end to 23:59:59 of the selected day, so an end date of the 5th becomes the 5th
      // at 23:59:59 and the whole last day falls inside the @EndDate comparisons.
      this.mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
      // This column name is joined straight into the SQL text, both to look up the account name
      // and in the GROUP BY, so it has to be a real column of SdReservations.
      this.mFieldName = "Other_AccountID";

      // Excel Data
      List<string> description = new List<string>();
      string header = "Booked By";
      description.Add("Booked By");
      // The detailed report only defines BN, because its sheet has no percentage or average
      // columns; the summary branch explains every derived column that runReport writes.
      if (pDetailed)
      {
        description.Add("How this report works:");
        description.Add("This report selects all sales (charges) transactions where the effective date falls within the period selected (both dates inclusive).");
        description.Add("No show transactions are included. Conference accommodation charges are included, but all other conference transactions are excluded including conference venue charges.");
        description.Add("Abbreviations are calculated as follows: ");
        description.Add(" • BN = total number of pax per room per night for the period selected ");
      }
      else
      {
        description.Add("How this report works:");
        description.Add("This report selects all sales (charges) transactions where the effective date falls within the period selected (both dates inclusive).");
        description.Add("No show transactions are included. Conference accommodation charges are included, but all other conference transactions are excluded including conference venue charges.");
        description.Add("Abbreviations are calculated as follows: ");
        description.Add(" • % RN = is the RN expressed as a % of the maximum number of room nights available in the period selected (excluding out of service rooms)");
        description.Add(" • BN = total number of pax per room per night for the period selected ");
        description.Add(" • % BN = is the Bed nights expressed as a % of the maximum number of beds (beds = rooms * max pax)  available in that period (excluding out of service rooms)");
        description.Add(" • Ave Room Rate = Total Accommodation Value for the period / RN");
        description.Add(" • Ave Bed Rate = Total Accommodation Value / BN");
        description.Add(" • Turnover = Total Accommodation + Total extra charges for the period selected");
        description.Add(" • Ave Spent per Room = Total of all sales (charges) / RN)");
        description.Add(" • Ave spent per bed = Total of all sales (charges) / BN)");
        description.Add(" • Total available beds = max capacity less out of service and less occupied");
      }


      // A new sheet each run, with the cursor put back to row 1, column 1; leaving these out would
      // append the new report under the previous one.
      this.mExcelView = new ClosedXML("Booked By");
      this.mCol = 1;
      this.mRow = 1;

      // Run report
      if (pDetailed)
      {
        // Per-reservation listing, grouped under an account heading with sub totals.
        await detailBookBy(pProductTypes, pComplimentary);
      }
      else
      {
        // One line per account with totals and a venue occupancy block.
        await runReport(pProductTypes, pComplimentary);
      }
      // Return
       return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, header, description, pStartDate, pEndDate);
    }

    /// <summary>
    /// Does the same work as BookedByReport, but groups on the tour operator column and writes a
    /// shorter description.
    /// </summary>
    public async Task<ReportModel> TourOperatorReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<TypeStruct> pProductTypes)
    {
      // Properties
      this.mReportName = ReportName.IntTourOperator;
      this.mStartDate = pStartDate.Date;
      this.mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
      // Grouping on this column, together with mReportName set above, makes runReport drop the
      // 'Guest' group from its rows and totals.
      this.mFieldName = "IntTourOperatorID";

      // Excel Data
      List<string> description = new List<string>();
      string header = "International Tour Operator";
      description.Add("This report selects all sales (charges) transactions where the effective date falls within the user specified period (both dates inclusive).");
      description.Add("No show transactions are included.");
      description.Add("Conference accommodation charges are included, but all other conference transactions are excluded including conference venue charges.");

      // The sheet keeps the "Booked By" title; the text shown as the report header comes from the
      // header string passed to the converter.
      this.mExcelView = new ClosedXML("Booked By");
      this.mCol = 1;
      this.mRow = 1;

      // Run report
      if (pDetailed)
      {
        await detailBookBy(pProductTypes, pComplimentary);
      }
      else
      {
        await runReport(pProductTypes, pComplimentary);
      }

      // Return
       return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, header, description, pStartDate, pEndDate);
    }

    /// <summary>
    /// Returns a WHERE-clause fragment that starts with " AND", so callers can append it after
    /// their own conditions. It keeps reservations whose product is an active accommodation or
    /// conference product of a selected type, and it excludes complimentary reservations unless
    /// pComplimentary is true.
    /// </summary>
    private string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes, bool pComplimentary)
    {
      // Method Vars
      string lParameters = "";

      // Correct Alias
      if (!string.IsNullOrEmpty(pTableAlias.Trim()))
      {
        // An alias such as "R" becomes "R." so that it prefixes each column name; a blank alias
        // leaves the columns unqualified.
        pTableAlias = pTableAlias + ".";
      }

      // Product types
      if (pProductTypes.Count > 0)
      {
        // Loops over the cached product list rather than querying the database, so the IDs come
        // from SdlCache as it stood when the report ran.
        foreach (SdhProductModel Prod in SdlCache.Products)
        {
          if (Prod.IsActive)
          {
            if (SdhProduct.IsAccommodation(Prod.ProductID) || SdhProduct.IsConference(Prod.ProductID))
            {
              // Depends on Find returning a default element whose TypeID is 0 when no selected
              // type matches, so that a product of an unselected type is skipped.
              if (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
              {
                lParameters = lParameters + pTableAlias + "ProductID = " + Prod.ProductID.ToString() + " OR ";
              }
            }
          }
        }
      }

      if (!string.IsNullOrEmpty(lParameters.Trim()))
      {
        // Cuts the trailing " OR " (4 characters); with products 5 and 9 this gives " AND
        // (R.ProductID = 5 OR R.ProductID = 9)".
        lParameters = lParameters.Substring(0, lParameters.Length - 4);
        lParameters = " AND (" + lParameters + ")";
      }
      else
      {
        // When no product matched, or the type list was empty, only reservations with no product
        // can pass, which limits the report to those rows instead of widening it to every product.
        lParameters = " AND " + pTableAlias + "ProductID IS NULL";
      }

      if (!pComplimentary)
      {
        // The enum value is joined in as an integer, e.g. " AND R.ReservationTypeID <>" followed
        // by its number.
        lParameters = lParameters + " AND " + pTableAlias + "ReservationTypeID <>" + (int)Infrastructure.Common.Enums.ReservationTypes.Complimentary;
      }

      return lParameters;
    }

    /// <summary>
    /// Writes one summary line per group, then a bold totals line, then venue occupancy figures.
    /// The room and bed capacity worked out first is the denominator for every percentage, so
    /// capacity must be settled before the main query rows are written.
    /// </summary>
    private async Task runReport(List<TypeStruct> pProductTypes, bool pComplimentary)
    {
      // Vars
      string lAccountName = "";
      // Names ending in Total collect only the rows that are written; the Occupancy counters
      // collect every row the query returns, including skipped Guest rows.
      decimal lAccomAmount = 0, lAccomTotal = 0, lNonAccomAmount = 0, lNonAccomTotal = 0;
      int lRoomNights = 0, lRoomNightTotal = 0, lRoomNightOccupancy = 0;
      int lBedNights = 0, lBedNightTotal = 0, lBedNightOccupancy = 0;
      decimal lAvgRoomRate = 0, lAvgBedRate = 0, lAvgSpentRoom = 0, lAvgSpentBed = 0;
      decimal lTurnover, lTurnoverTotal = 0;
      int lAvailableRoomNights = 0, lAvailableBedNights = 0;
      int lRoomNightsBlocked = 0, lBedNightsBlocked = 0;

      // Head the columns
      mCol = 1;
      // Bold heading row, registered as the column-header range of the sheet.
      mExcelView.setRowFontBold(mRow);
      mExcelView.addRowToColumnHeadersRange(mRow);
      mExcelView.setCellValue(mRow, mCol++, "Booked By");
      mExcelView.setCellValue(mRow, mCol++, "Accom Value");
      mExcelView.setCellValue(mRow, mCol++, "Non-Accom Value");
      mExcelView.setCellValue(mRow, mCol++, "RN");
      mExcelView.setCellValue(mRow, mCol++, " % RN");
      mExcelView.setCellValue(mRow, mCol++, "BN");
      mExcelView.setCellValue(mRow, mCol++, " % BN");
      mExcelView.setCellValue(mRow, mCol++, "Ave Room Rate");
      mExcelView.setCellValue(mRow, mCol++, "Ave Bed Rate");
      mExcelView.setCellValue(mRow, mCol++, "TurnOver");
      mExcelView.setCellValue(mRow, mCol++, "Ave Spent-Room");
      mExcelView.setCellValue(mRow, mCol++, "Ave Spent-Bed");
      mRow = mRow + 1;

      // Format columns
      mCol = 1;
      mExcelView.setPageOrientation(true);
      // One formatting statement per heading above and in the same order: text for the name,
      // currency for money, "0" for counts and "0.0" for percentages; 8-point font throughout.
      mExcelView.setColFormat(mCol, "@"); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(mCol++, 30);
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 15);
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 15);
      mExcelView.setColFormat(mCol, "0"); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 7);
      mExcelView.setColFormat(mCol, "0.0"); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 10);
      mExcelView.setColFormat(mCol, "0"); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 7);
      mExcelView.setColFormat(mCol, "0.0"); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 10);
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 14);
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 13);
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 12);
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 15);
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColFontSize(mCol, 8); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(mCol++, 14);

      // Any failure is wrapped and rethrown at the end, so no partly written totals are left
      // behind without an error reaching the caller.
      try
      {
        // Create Report
        // Get total possible available rooms and beds
        foreach (SdhProductModel P in SdlCache.Products)
        {
          // Capacity counts each active accommodation product of the active venue whose type was
          // selected as one room per night.
          if (P.IsActive)
          {
            if (P.VenueID == SdlCache.ActiveVenue.VenueID)
            {
              if (SdhProduct.IsAccommodation(P.ProductID))
              {
                TypeStruct lProductType = pProductTypes.Find(PT => PT.TypeID == P.ProductTypeID);
                if (lProductType.TypeID > 0)
                {
                  // One room per qualifying product per day; the day multiplier is applied after
                  // the loop.
                  lAvailableRoomNights += 1;
                  foreach (SdhProductTypeModel PT in SdlCache.ProductTypes)
                  {
                    if (P.ProductTypeID == PT.ProductTypeID)
                    {
                      // Beds per room come from the MaxPax of the product type; the break stops at
                      // the first matching type.
                      lAvailableBedNights += (int)PT.MaxPax;
                      break;
                    }
                  }
                }
              }
            }
          }
        }
        // correct for number of days selected inclusive
        lAvailableRoomNights = lAvailableRoomNights * ((this.mEndDate.Date - this.mStartDate.Date).Days + 1);
        // The range is inclusive, so a start of the 3rd and an end of the 5th gives 2 + 1 = 3
        // days, and 10 rooms become 30 available room nights; bed nights are multiplied the same
        // way.
        lAvailableBedNights = lAvailableBedNights * ((this.mEndDate.Date - this.mStartDate.Date).Days + 1);

        // Get blocked rooms and beds out of service
        string lSQL = "SELECT "
                      + "ISNULL(SUM(singleRN),0) AS totalRNBlocked,"
                      + "ISNULL(SUM(singleBN),0) AS totalBNBlocked "
                      + "FROM SdReservations AS R WITH (NOLOCK) "
                      + "INNER JOIN ("
                      + "SELECT "
                      + "rnR.ReservationID,"
                      + "CASE WHEN ((@StartDate <= rnR.DateArrival) AND (@EndDate >= rnR.DateDepart)) THEN SUM(DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) ELSE CASE WHEN ((@StartDate > rnR.DateArrival) AND (@EndDate < rnR.DateDepart)) THEN SUM(DATEDIFF(DAY, @StartDate, @EndDate) + 1) ELSE CASE WHEN (@StartDate <= rnR.DateArrival) THEN SUM(DATEDIFF(DAY, rnR.DateArrival, @EndDate) + 1) ELSE CASE WHEN (@EndDate >= rnR.DateArrival) THEN SUM(DATEDIFF(DAY, @StartDate, rnR.DateDepart)) ELSE SUM(DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) END END END END AS singleRN,"
                      + "CASE WHEN ((@StartDate <= rnR.DateArrival) AND (@EndDate >= rnR.DateDepart)) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) ELSE CASE WHEN ((@StartDate > rnR.DateArrival) AND (@EndDate < rnR.DateDepart)) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * (DATEDIFF(DAY, @StartDate, @EndDate) + 1)) ELSE CASE WHEN (@StartDate <= rnR.DateArrival) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * (DATEDIFF(DAY, rnR.DateArrival, @EndDate) + 1)) ELSE CASE WHEN (@EndDate >= rnR.DateArrival) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, @StartDate, rnR.DateDepart)) ELSE SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) END END END END AS singleBN "
                      + "FROM SdReservations AS rnR WITH (NOLOCK) "
                      + "INNER JOIN "
                      + "(SELECT P.ProductID, (SELECT PT.MaxPax FROM SdlProductTypes AS PT WITH (NOLOCK) WHERE PT.ProductTypeID=P.ProductTypeID) AS maxPax FROM SdlProducts P WITH (NOLOCK)) P WITH (NOLOCK) ON rnR.ProductID = P.ProductID "
                      + "GROUP BY rnR.DateArrival, rnR.DateDepart, rnR.ReservationID"
                      + ") rnR ON rnR.ReservationID=R.ReservationID "
                      + "WHERE R.DateArrival <= @EndDate AND R.DateDepart >=@StartDate AND R.ReservationStatusID = "
                      + (int)Infrastructure.Common.Enums.EReservationStatusType.OutOfService
                      + " AND R.IsConfRoom = " + DatabaseHandler.SQLBoolean(false)
                      + " AND R.IsConference = " + DatabaseHandler.SQLBoolean(false)
                      + " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true)
                      + getSelectedParametersString("R", pProductTypes, pComplimentary);
        // Params
        List<DBParam> lParams = new List<DBParam>();
        // The query above sums room nights and pax-weighted bed nights of active, non-conference
        // out-of-service reservations that overlap the range. The nested CASE clips each stay to
        // the range: a stay arriving on the 3rd with the range ending on the 5th counts
        // DATEDIFF(3rd, 5th) + 1 = 3 nights, and DATEDIFF with DAY counts calendar boundaries, so
        // the 23:59:59 end time does not add a night.
        DBParam lParam = new DBParam();
        // @StartDate is midnight of the first day and @EndDate is the last second of the last day,
        // as set by the public method.
        lParam.Name = "@StartDate"; lParam.DBType = DbType.DateTime; lParam.Value = this.mStartDate.Date; lParams.Add(lParam);
        lParam.Name = "@EndDate"; lParam.DBType = DbType.DateTime; lParam.Value = this.mEndDate; lParams.Add(lParam);
        // Load the data
        foreach (DataRow R in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQL, lParams)).Rows)
        {
          // The query aggregates without GROUP BY, so it returns one row; ISNULL turns "no blocked
          // reservations" into 0 instead of a DBNull that Convert.ToInt32 could not read.
          lRoomNightsBlocked = Convert.ToInt32(R[0]);
          lBedNightsBlocked = Convert.ToInt32(R[1]);
        }
        // Calculate occupancy
        lAvailableRoomNights = lAvailableRoomNights - lRoomNightsBlocked;
        // Capacity minus out-of-service time is the denominator for every % RN, % BN and occupancy
        // figure written below; e.g. 300 room nights with 20 blocked leaves 280.
        lAvailableBedNights = lAvailableBedNights - lBedNightsBlocked;

        // Main query: one row per value of the grouping column, with the account name looked up in
        // the shared accounts table ("Guest" when there is none) and amounts, room nights, bed
        // nights, averages and turnover summed per group. Each average is protected by CASE so
        // that a zero divisor gives 0 instead of a SQL division error.
        lSQL = "SELECT " +
          "ISNULL((SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS A WITH (NOLOCK) WHERE A.AccountID = R." + mFieldName + "),'Guest') AS AccName, " +
          "ISNULL(SUM(singleAccomAmount),0) AS totalAccomAmount, " +
          "ISNULL(SUM(singleNonAccomAmount),0) AS totalNonAccomAmount, " +
          "ISNULL(SUM(singleRN),0) AS totalRN, " +
          "ISNULL(SUM(singleBN),0) AS totalBN, " +
          "(CASE WHEN (ISNULL(SUM(singleRN),0)=0) THEN 0 ELSE (ISNULL(SUM(singleAccomAmount),0)/SUM(singleRN)) END) AS totalAvgRoomRate, " +
          "(CASE WHEN (ISNULL(SUM(singleBN),0)=0) THEN 0 ELSE (ISNULL(SUM(singleAccomAmount),0)/SUM(singleBN)) END) AS totalAvgBedRate, " +
          "(ISNULL(SUM(singleAccomAmount),0) + ISNULL(SUM(singleNonAccomAmount),0)) AS turnOver, " +
          "(CASE WHEN (ISNULL(SUM(singleRN),0)=0) THEN 0 ELSE ((ISNULL(SUM(singleAccomAmount),0) + ISNULL(SUM(singleNonAccomAmount),0))/SUM(singleRN)) END) AS avgSpentRoom, " +
          "(CASE WHEN (ISNULL(SUM(singleBN),0)=0) THEN 0 ELSE ((ISNULL(SUM(singleAccomAmount),0) + ISNULL(SUM(singleNonAccomAmount),0))/SUM(singleBN)) END) AS avgSpentBed " +
          "FROM SdReservations AS R WITH (NOLOCK) "
          + "INNER JOIN ("
            + "SELECT rnR.ReservationID, "
              + "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate) AND T.ProductID IN (SELECT P.ProductID FROM SdlProducts AS P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT pT.ProductTypeID FROM SdlProductTypes AS pT WITH (NOLOCK) WHERE pT.ProductTypeType <> " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + ")) AND T.Cancel_TransactionID IS NULL AND T.TransferedFrom_ReservationID=rnR.ReservationID) AS singleAccomAmount, "
              + "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate) AND T.ProductID IN (SELECT P.ProductID FROM SdlProducts AS P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT pT.ProductTypeID FROM SdlProductTypes AS pT WITH (NOLOCK) WHERE pT.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + ")) AND T.Cancel_TransactionID IS NULL AND T.ReservationID=rnR.ReservationID) AS singleNonAccomAmount, "
              + "CASE WHEN ((@StartDate <= rnR.DateArrival) AND (@EndDate >= rnR.DateDepart)) THEN SUM(DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) ELSE CASE WHEN ((@StartDate > rnR.DateArrival) AND (@EndDate < rnR.DateDepart)) THEN SUM(DATEDIFF(DAY, @StartDate, @EndDate) + 1) ELSE CASE WHEN (@StartDate <= rnR.DateArrival) THEN SUM(DATEDIFF(DAY, rnR.DateArrival, @EndDate) + 1) ELSE CASE WHEN (@EndDate >= rnR.DateArrival) THEN SUM(DATEDIFF(DAY, @StartDate, rnR.DateDepart)) ELSE SUM(DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) END END END END AS singleRN, "
              + "CASE WHEN ((@StartDate <= rnR.DateArrival) AND (@EndDate >= rnR.DateDepart)) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) ELSE CASE WHEN ((@StartDate > rnR.DateArrival) AND (@EndDate < rnR.DateDepart)) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * (DATEDIFF(DAY, @StartDate, @EndDate) + 1)) ELSE CASE WHEN (@StartDate <= rnR.DateArrival) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * (DATEDIFF(DAY, rnR.DateArrival, @EndDate) + 1)) ELSE CASE WHEN (@EndDate >= rnR.DateArrival) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, @StartDate, rnR.DateDepart)) ELSE SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) END END END END AS singleBN, "
              + "SUM(rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) AS pax "
              + "FROM SdReservations AS rnR WITH (NOLOCK) GROUP BY rnR.DateArrival, rnR.DateDepart, rnR.ReservationID"
          +") rnR ON rnR.ReservationID=R.ReservationID "
          + "WHERE R.DateArrival <= @EndDate AND R.DateDepart >=@StartDate AND R.ReservationStatusID <> "
          + (int)Infrastructure.Common.Enums.EReservationStatusType.OutOfService
          + " AND R.IsConfRoom = " + DatabaseHandler.SQLBoolean(false)
          + " AND R.IsConference = " + DatabaseHandler.SQLBoolean(false)
          + " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true)
          + " AND R.TempStorage=" + DatabaseHandler.SQLBoolean(false)
          + " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID
          + getSelectedParametersString("R", pProductTypes, pComplimentary)
          + " GROUP BY R." + this.mFieldName;
        // Params
        lParams = new List<DBParam>();
        lParam.Name = "@StartDate"; lParam.DBType = DbType.DateTime; lParam.Value = this.mStartDate.Date; lParams.Add(lParam);
        lParam.Name = "@EndDate"; lParam.DBType = DbType.DateTime; lParam.Value = this.mEndDate; lParams.Add(lParam);
        // Load the data
        foreach (DataRow R in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQL, lParams)).Rows)
        {
          // Column order follows the SELECT list: 0 name, 1 and 2 amounts, 3 RN, 4 BN, 5 and 6
          // average rates, 7 turnover, 8 and 9 average spend.
          lAccountName = DBUtils.SQLObjectGetString(R[0]);
          // Chained assignment: lRoomNights takes the row value and the same value is added to the
          // venue-wide occupancy, which also counts rows skipped below.
          lRoomNightOccupancy += lRoomNights = Convert.ToInt32(R[3]);
          lBedNightOccupancy += lBedNights = Convert.ToInt32(R[4]);
          // The tour operator report drops the Guest group, meaning reservations with no tour
          // operator, from its lines and column totals, but its nights still count towards venue
          // occupancy.
          if ((mReportName == ReportName.IntTourOperator) && (lAccountName.ToUpper() == "GUEST"))
          {
          }
          else
          {
            // Only written groups add to the totals, so the totals line matches the visible lines.
            lAccomTotal += lAccomAmount = DBUtils.SQLObjectGetDecimal(R[1]);
            lNonAccomTotal += lNonAccomAmount = DBUtils.SQLObjectGetDecimal(R[2]);
            lRoomNightTotal += lRoomNights;
            lBedNightTotal += lBedNights;
            lAvgRoomRate = DBUtils.SQLObjectGetDecimal(R[5]);
            lAvgBedRate = DBUtils.SQLObjectGetDecimal(R[6]);
            lTurnoverTotal += lTurnover = DBUtils.SQLObjectGetDecimal(R[7]);
            lAvgSpentRoom = DBUtils.SQLObjectGetDecimal(R[8]);
            lAvgSpentBed = DBUtils.SQLObjectGetDecimal(R[9]);

            // Write line
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, lAccountName);
            mExcelView.setCellValue(mRow, mCol++, lAccomAmount);
            mExcelView.setCellValue(mRow, mCol++, lNonAccomAmount);
            mExcelView.setCellValue(mRow, mCol++, lRoomNights);
            // Percentage of the room nights left after blocking, e.g. 45 of 280 gives 16.07, shown
            // as 16.1 by the "0.0" column format; a capacity of 0 writes 0 instead of dividing by
            // zero.
            mExcelView.setCellValue(mRow, mCol++, (lAvailableRoomNights != 0) ? (decimal)lRoomNights / lAvailableRoomNights * 100 : 0);
            mExcelView.setCellValue(mRow, mCol++, lBedNights);
            mExcelView.setCellValue(mRow, mCol++, (lAvailableBedNights != 0) ? (decimal)lBedNights / lAvailableBedNights * 100 : 0);
            mExcelView.setCellValue(mRow, mCol++, lAvgRoomRate);
            mExcelView.setCellValue(mRow, mCol++, lAvgBedRate);
            mExcelView.setCellValue(mRow, mCol++, lTurnover);
            mExcelView.setCellValue(mRow, mCol++, lAvgSpentRoom);
            mExcelView.setCellValue(mRow, mCol++, lAvgSpentBed);
            mRow = mRow + 1;
          }
        }
        // Write column totals
        mCol = 1;
        // Totals row, written on the row after the last group line.
        mExcelView.setRowFontBold(mRow);
        mExcelView.setCellValue(mRow, mCol++, "Totals :");
        mExcelView.setCellValue(mRow, mCol++, lAccomTotal);
        mExcelView.setCellValue(mRow, mCol++, lNonAccomTotal);
        mExcelView.setCellValue(mRow, mCol++, lRoomNightTotal);
        mExcelView.setCellValue(mRow, mCol++, (lAvailableRoomNights != 0) ? (decimal)lRoomNightTotal / lAvailableRoomNights * 100 : 0);
        mExcelView.setCellValue(mRow, mCol++, lBedNightTotal);
        mExcelView.setCellValue(mRow, mCol++, (lAvailableBedNights != 0) ? (decimal)lBedNightTotal / lAvailableBedNights * 100 : 0);
        // Averages on the totals line are recomputed from the totals and not averaged from the row
        // values, e.g. 9000 accommodation over 45 RN gives 200, which keeps groups of different
        // sizes correctly weighted.
        mExcelView.setCellValue(mRow, mCol++, (lRoomNightTotal != 0) ? lAccomTotal / lRoomNightTotal : 0);
        mExcelView.setCellValue(mRow, mCol++, (lBedNightTotal != 0) ? lAccomTotal / lBedNightTotal : 0);
        mExcelView.setCellValue(mRow, mCol++, lTurnoverTotal);
        mExcelView.setCellValue(mRow, mCol++, (lRoomNightTotal != 0) ? (lAccomTotal + lNonAccomTotal) / lRoomNightTotal : 0);
        mExcelView.setCellValue(mRow, mCol++, (lBedNightTotal != 0) ? (lAccomTotal + lNonAccomTotal) / lBedNightTotal : 0);
        // Two increments leave one blank row between the totals and the occupancy block.
        mRow = mRow + 1;
        mRow = mRow + 1;

        // Print overall venue occupancy details
        mCol = 1;
        mExcelView.setRowFontBold(mRow);
        // Writes the block heading in column 1 and moves down one row without changing the column.
        mExcelView.setCellValue((mRow)++, mCol, "Total Venue Occupancy Details :");
        mExcelView.setCellValue(mRow, mCol++, "Total Room Nights Occupied :");
        mExcelView.setCellFormat(mRow, mCol, "0");
        // Each figure follows the same pattern: the label goes in column 1 and mCol++ moves to
        // column 2, the value goes in column 2, then mRow++ moves down and mCol-- returns to
        // column 1 for the next label.
        mExcelView.setCellValue((mRow)++, mCol--, lRoomNightOccupancy);
        mExcelView.setCellValue(mRow, mCol++, "Total Room Nights Out of Service :");
        mExcelView.setCellFormat(mRow, mCol, "0");
        mExcelView.setCellValue((mRow)++, mCol--, lRoomNightsBlocked);
        mExcelView.setCellValue(mRow, mCol++, "Total Room Nights Available :");
        mExcelView.setCellFormat(mRow, mCol, "0");
        // Available means capacity left after both blocking and occupancy, e.g. 280 - 45 = 235.
        mExcelView.setCellValue((mRow)++, mCol--, lAvailableRoomNights - lRoomNightOccupancy);
        mExcelView.setCellValue(mRow, mCol++, "Total Room Occupancy % :");
        mExcelView.setCellFormat(mRow, mCol, "0.0");
        mExcelView.setCellValue((mRow)++, mCol--, (lAvailableRoomNights != 0) ? (decimal)lRoomNightOccupancy / lAvailableRoomNights * 100 : 0);
        // An extra row separates the room figures from the bed figures.
        mRow = mRow + 1;
        mExcelView.setCellValue(mRow, mCol++, "Total Beds Occupied :");
        mExcelView.setCellFormat(mRow, mCol, "0");
        mExcelView.setCellValue((mRow)++, mCol--, lBedNightOccupancy);
        mExcelView.setCellValue(mRow, mCol++, "Totals Beds Out of Service :");
        mExcelView.setCellFormat(mRow, mCol, "0");
        mExcelView.setCellValue((mRow)++, mCol--, lBedNightsBlocked);
        mExcelView.setCellValue(mRow, mCol++, "Totals Available Beds :");
        mExcelView.setCellFormat(mRow, mCol, "0");
        mExcelView.setCellValue((mRow)++, mCol--, lAvailableBedNights - lBedNightOccupancy);
        mExcelView.setCellValue(mRow, mCol++, "Totals Bed Occupancy % :");
        mExcelView.setCellFormat(mRow, mCol, "0.0");
        mExcelView.setCellValue((mRow)++, mCol--, (lAvailableBedNights != 0) ? (decimal)lBedNightOccupancy / lAvailableBedNights * 100 : 0);
      }
      catch (Exception ex)
      {
        // The original exception becomes the inner exception, keeping its stack trace, and its
        // message is reused.
        throw new Exception(ex.Message, ex);
      }
    }

    /// <summary>
    /// Lists each matching reservation on its own line under a bold heading per account, with a
    /// running sub total after each group and grand totals at the end. Rows come ordered by
    /// Other_AccountID, and a group break is detected by a change of account name, so the heading
    /// and sub totals depend on that ordering.
    /// </summary>
    private async Task detailBookBy(List<TypeStruct> pProductTypes, bool pComplimentary)
    {
      // Vars
      int lProdID = -1;
      int lResID = -1;
      // F is the index of the next column to read from the current DataRow, and afterwards the
      // next sheet column for the totals.
      int F = 0;
      string lConfName = "", lBookBy = "", lAccountName = "";
      bool lHeaderAdded = false;
      DateTime lArrDate, lDepDate, lBDate;
      decimal lAccomAmount = 0, lNonAccomAmount = 0;
      decimal lRoomNights = 0;
      int lNumPax = 0;
      decimal lTotalAccom = 0, lTotalNonAccom = 0, lTotalBeds = 0, lTotalRooms = 0;
      int lTotalPax = 0;
      decimal lFinalBeds = 0, lFinalRooms = 0, lFinalAccom = 0, lFinalPax = 0, lFinalNonAccom = 0, lBedCount = 0;
      // Starts empty so that the first row always opens a group, unless its name is empty as well.
      string lOldAccName = "";

      // Lets the first heading of this run set column widths and formats, while later headings
      // leave them as they are.
      mHeadingColumnsFormatted = false;
      // Lives for one run only, so each account ID is looked up at most once per report.
      Dictionary<int, string> nameCache = new Dictionary<int, string>();


      try
      {
        // Load the data
        string lSQL =
          "SELECT R.ReservationID,R.ProductID,"
          + "ISNULL((SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS A WITH (NOLOCK) WHERE A.AccountID = R." + mFieldName + "),'Guest') AS AccName,"
          + "R.Other_AccountID, R.Agent_AccountID,R.DateCreated,R.DateArrival,R.DateDepart,"
          + "(SELECT TOP 1 ( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = R.ContactID),"
          + "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberWork FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE "
            + "((" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = R.ContactID) AND (R.Other_AccountID IS NULL))"
            + " OR ((" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = R.Account_ContactID) AND (R.Other_AccountID IS NOT NULL))"
          +"),"
          + "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE "
            + "((" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = R.ContactID) AND (R.Other_AccountID IS NULL))"
            + " OR ((" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = R.Account_ContactID) AND (R.Other_AccountID IS NOT NULL))"
          + "),"
          + "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE "
            + "((" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = R.ContactID) AND (R.Other_AccountID IS NULL))"
            + " OR ((" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = R.Account_ContactID) AND (R.Other_AccountID IS NOT NULL))"
          + "),"
           + "CASE WHEN ((@StartDate <= R.DateArrival) AND (@EndDate >= R.DateDepart)) THEN (DATEDIFF(DAY, R.DateArrival, R.DateDepart)) ELSE CASE WHEN ((@StartDate > R.DateArrival) AND (@EndDate < R.DateDepart)) THEN (DATEDIFF(DAY, @StartDate, @EndDate) + 1) ELSE CASE WHEN (@StartDate <= R.DateArrival) THEN (DATEDIFF(DAY, R.DateArrival, @EndDate) + 1) ELSE CASE WHEN (@EndDate >= R.DateArrival) THEN (DATEDIFF(DAY, @StartDate, R.DateDepart)) ELSE (DATEDIFF(DAY, R.DateArrival, R.DateDepart)) END END END END AS singleRN, "
           + "CASE WHEN ((@StartDate <= R.DateArrival) AND (@EndDate >= R.DateDepart)) THEN ((R.Adults + R.Child1 + R.Child2 + R.Child3) * DATEDIFF(DAY, R.DateArrival, R.DateDepart)) ELSE CASE WHEN ((@StartDate > R.DateArrival) AND (@EndDate < R.DateDepart)) THEN ((R.Adults + R.Child1 + R.Child2 + R.Child3) * (DATEDIFF(DAY, @StartDate, @EndDate) + 1)) ELSE CASE WHEN (@StartDate <= R.DateArrival) THEN ((R.Adults + R.Child1 + R.Child2 + R.Child3) * (DATEDIFF(DAY, R.DateArrival, @EndDate) + 1)) ELSE CASE WHEN (@EndDate >= R.DateArrival) THEN ((R.Adults + R.Child1 + R.Child2 + R.Child3) * DATEDIFF(DAY, @StartDate, R.DateDepart)) ELSE ((R.Adults + R.Child1 + R.Child2 + R.Child3) * DATEDIFF(DAY, R.DateArrival, R.DateDepart))  END END END END AS singleBN, "
           + "(R.Adults + R.Child1 + R.Child2 + R.Child3) AS pax,"
           + "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate) AND T.ProductID IN (SELECT P.ProductID FROM SdlProducts AS P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT pT.ProductTypeID FROM SdlProductTypes AS pT WITH (NOLOCK) WHERE pT.ProductTypeType <> " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + ")) AND T.Cancel_TransactionID IS NULL AND T.TransferedFrom_ReservationID=R.ReservationID) AS singleAccomAmount,"
           + "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate) AND T.ProductID IN (SELECT P.ProductID FROM SdlProducts AS P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT pT.ProductTypeID FROM SdlProductTypes AS pT WITH (NOLOCK) WHERE pT.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + ")) AND T.Cancel_TransactionID IS NULL AND T.ReservationID=R.ReservationID) AS singleNonAccomAmount "
           + "FROM SdReservations AS R WITH (NOLOCK) " +
          " WHERE R.DateArrival <= @EndDate AND R.DateDepart >=@StartDate AND R.ReservationStatusID <> "
          + (int)Infrastructure.Common.Enums.EReservationStatusType.OutOfService
          + " AND R.IsConfRoom = " + DatabaseHandler.SQLBoolean(false)
          + " AND R.IsConference = " + DatabaseHandler.SQLBoolean(false)
          + " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true)
          + " AND R.TempStorage=" + DatabaseHandler.SQLBoolean(false)
          + " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID
          + " AND R." + mFieldName + " IS NOT NULL"
          + getSelectedParametersString("R", pProductTypes, pComplimentary)
          + " ORDER BY R.Other_AccountID";
        // Params
        List<DBParam> lParams = new List<DBParam>();
        // The SQL needs both date parameters for its date window, night clipping and transaction
        // date filters.
        DBParam lParam = new DBParam();
        lParam.Name = "@StartDate"; lParam.DBType = DbType.DateTime; lParam.Value = this.mStartDate.Date; lParams.Add(lParam);
        lParam.Name = "@EndDate"; lParam.DBType = DbType.DateTime; lParam.Value = this.mEndDate; lParams.Add(lParam);
        // Load the data
        DataTable D = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQL, lParams));

        // Each row yields one sheet line; the cursor row moves down once per reservation.
        foreach (DataRow R in D.Rows)
        {
          mCol = 1;
          F = 0;
          lAccountName = Convert.ToString(DBUtils.SQLObjectGetString(R[2]));
          // A new account name closes the current group: the sub totals already written on the
          // current row are kept, a heading is written and the group counters go back to zero.
          if (lAccountName != lOldAccName)
          {
            // Moves past the row holding the previous group's sub totals so that the next heading
            // does not overwrite them.
            mRow += 1;
            lOldAccName = Convert.ToString(DBUtils.SQLObjectGetString(R[2]));
            printReportHeading(lAccountName, dataType.Reservations);
            lHeaderAdded = true;
            lTotalBeds = 0; lTotalRooms = 0; lTotalPax = 0;
            lTotalAccom = 0; lTotalNonAccom = 0;
          }
          // Wrap text is set before the cells are filled so that long contact values stay inside
          // their columns.
          mExcelView.setRowWrapText(mRow);
          // Columns are read in SELECT order: 0 reservation, 1 product, 2 account name, 3 and 4
          // account IDs, 5 to 7 dates, 8 to 11 contact details, 12 to 14 nights and pax, 15 and 16
          // amounts.
          lResID = DBUtils.SQLObjectGetId(R[F++]);
          lProdID = DBUtils.SQLObjectGetId((R[F++]));
          lConfName = DBUtils.SQLObjectGetString(R[F++]).Trim();
          // Both account IDs are resolved to names through the per-run cache instead of another
          // SQL join.
          lBookBy = await getAccountNameCached(DBUtils.SQLObjectGetId((R[F++])), nameCache);
          string lPaymentResp = await getAccountNameCached(DBUtils.SQLObjectGetId((R[F++])), nameCache);
          lBDate = DBUtils.SQLObjectGetDateTime(R[F++]);
          lArrDate = DBUtils.SQLObjectGetDateTime(R[F++]);
          lDepDate = DBUtils.SQLObjectGetDateTime(R[F++]);
          // Product and product type names come from the cached product helpers, keyed by the
          // product ID of the reservation.
          mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductName(lProdID));
          mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductTypeName(lProdID));
          mExcelView.setCellValue(mRow, mCol++, lConfName);
          // An empty name from the lookup is shown as "<Guest>".
          mExcelView.setCellValue(mRow, mCol++, (lBookBy == "") ? "<Guest>" : lBookBy);
          mExcelView.setCellValue(mRow, mCol++, (lPaymentResp == "") ? "<Guest>" : lPaymentResp);
          mExcelView.setCellValue(mRow, mCol++, lResID);
          mExcelView.setCellValue(mRow, mCol++, lBDate.ToString("dd/MM/yyyy"));
          mExcelView.setCellValue(mRow, mCol++, lArrDate.ToString("dd/MM/yyyy"));
          mExcelView.setCellValue(mRow, mCol++, lDepDate.ToString("dd/MM/yyyy"));
          // Contact name, then the work and cell numbers in the next two cells; the email value at
          // column 11 is not written.
          mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(R[F++]).Trim());
          mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(R[F++]).ToString());
          mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(R[F++]).ToString());
          // Number of Beds
          F++;
          // The statement before this one steps F past the email column; the next three values go
          // into both the group counters and the report-wide final counters.
          lTotalBeds += (lBedCount = (decimal)Convert.ToInt16(R[F++]));
          lTotalRooms += (lRoomNights = (decimal)Convert.ToInt16(R[F++]));
          lTotalPax += lNumPax = Convert.ToInt16(R[F++]);
          lFinalBeds += lBedCount;
          lFinalRooms += lRoomNights;
          lFinalPax += (decimal)lNumPax;
          mExcelView.setCellValue(mRow, mCol++, lBedCount);
          mExcelView.setCellValue(mRow, mCol++, lRoomNights);
          mExcelView.setCellValue(mRow, mCol++, lNumPax);
          // Spend Per Account/per reservation
          lFinalAccom += lAccomAmount = DBUtils.SQLObjectGetDecimal(R[F++]);
          // SQLObjectGetDecimal reads the SUM subquery results, which can be NULL when a
          // reservation has no matching transactions.
          lFinalNonAccom += lNonAccomAmount = DBUtils.SQLObjectGetDecimal(R[F++]);
          lTotalAccom += lAccomAmount;
          lTotalNonAccom += lNonAccomAmount;
          mExcelView.setCellValue(mRow, mCol++, lAccomAmount);
          mExcelView.setCellValue(mRow, mCol++, lNonAccomAmount);

          // New Line
          mRow += 1;

          // print sub total
          if (lHeaderAdded)
          {
            // Sub totals go on the row below the line just written, starting at column 12 under
            // "Contact Cell". The next reservation of the same account is written over this row in
            // columns 1 to 17, so only the sub totals after the last line of each group remain.
            F = 12;
            mExcelView.setCellValue(mRow, F++, "Totals : ");
            mExcelView.setCellValue(mRow, F++, lTotalBeds);
            mExcelView.setCellValue(mRow, F++, lTotalRooms);
            mExcelView.setCellValue(mRow, F++, lTotalPax);
            mExcelView.setCellValue(mRow, F++, lTotalAccom);
            mExcelView.setCellValue(mRow, F++, lTotalNonAccom);
          }
        }
        // Steps past the last group's sub totals and leaves one blank row before the grand totals.
        mRow += 1;
        mRow += 1;
        // Grand totals line up under the same columns as the sub totals: label in 12, then beds,
        // rooms, pax and the two amounts in 13 to 17.
        F = 12;
        mExcelView.setRowFontBold(mRow);
        mExcelView.setCellValue(mRow, F++, "Totals :");
        mExcelView.setCellValue(mRow, F++, lFinalBeds);
        mExcelView.setCellValue(mRow, F++, lFinalRooms);
        mExcelView.setCellValue(mRow, F++, lFinalPax);
        mExcelView.setCellValue(mRow, F++, lFinalAccom);
        mExcelView.setCellValue(mRow, F++, lFinalNonAccom);
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message, ex);
      }
    }

    /// <summary>
    /// Writes an optional bold group title, then a bold wrapped heading row of 17 columns matching
    /// the order detailBookBy writes its cells in, and leaves the cursor at column 1 of the row
    /// below.
    /// </summary>
    private void printReportHeading(string pGroupName, dataType pDataType)
    {
      // Read before any column is touched; the flag is set only at the end of the method, so every
      // column of the first heading is formatted.
      var lApplyFormat = !mHeadingColumnsFormatted;

      // A blank group name skips the title row, so the heading row goes directly at the current
      // row.
      if (pGroupName.Trim() != "")
      {
        mExcelView.setRowFontBold(mRow);
        mExcelView.setCellValue(mRow, 1, pGroupName.Trim());
        // The group title is merged across columns 1 and 2 so that a long account name has room to
        // show.
        mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
        mRow += 1;
      }
      mCol = 1;
      mExcelView.setRowFontBold(mRow);
      mExcelView.setRowWrapText(mRow);

      // Height 24 gives the wrapped heading labels a second line.
      mExcelView.setRowHeight(mRow, 24);

      // Each call sets format, font, alignment and width only while lApplyFormat is true; the
      // heading text is written on every call.
      formatHeadingColumn(lApplyFormat, mCol, "@", false, XLDrawingHorizontalAlignment.Left, 10);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Room" : "");

      formatHeadingColumn(lApplyFormat, mCol, "@", false, XLDrawingHorizontalAlignment.Left, 15);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Room Type " : "");

      formatHeadingColumn(lApplyFormat, mCol, "@", false, XLDrawingHorizontalAlignment.Left, 15);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Conf / Group Name" : "");

      formatHeadingColumn(lApplyFormat, mCol, "@", false, XLDrawingHorizontalAlignment.Left, 15);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Booked By" : "");

      formatHeadingColumn(lApplyFormat, mCol, "@", false, XLDrawingHorizontalAlignment.Left, 15);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Payment Resp." : "");

      formatHeadingColumn(lApplyFormat, mCol, "0", false, XLDrawingHorizontalAlignment.Left, 10);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Folio" : "");

      formatHeadingColumn(lApplyFormat, mCol, "dd/MM/yyyy", false, XLDrawingHorizontalAlignment.Left, 10);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Date Created" : "");

      formatHeadingColumn(lApplyFormat, mCol, "dd/MM/yyyy", false, XLDrawingHorizontalAlignment.Left, 10);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Arrival" : "");

      formatHeadingColumn(lApplyFormat, mCol, "dd/MM/yyyy", false, XLDrawingHorizontalAlignment.Left, 10);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Departure" : "");

      formatHeadingColumn(lApplyFormat, mCol, "@", false, XLDrawingHorizontalAlignment.Left, 20);
      // This column has a different label for each data type, unlike the columns around it, which
      // show blanks outside Reservations.
      if (pDataType == dataType.Reservations) { mExcelView.setCellValue(mRow, mCol++, "Guest"); }
      else if (pDataType == dataType.Accounts) { mExcelView.setCellValue(mRow, mCol++, "Account"); }
      else if (pDataType == dataType.CasualSale) { mExcelView.setCellValue(mRow, mCol++, "<Cash Sale>"); }

      // Contact numbers use text format so that they are shown exactly as stored and are not
      // turned into numbers.
      formatHeadingColumn(lApplyFormat, mCol, null, true, XLDrawingHorizontalAlignment.Left, 12);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Contact Work" : "");

      formatHeadingColumn(lApplyFormat, mCol, null, true, XLDrawingHorizontalAlignment.Left, 12);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Contact Cell" : "");

      formatHeadingColumn(lApplyFormat, mCol, "0", false, XLDrawingHorizontalAlignment.Center, 6);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Room Nights" : "");

      formatHeadingColumn(lApplyFormat, mCol, "0", false, XLDrawingHorizontalAlignment.Center, 6);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "Bed Nights" : "");

      formatHeadingColumn(lApplyFormat, mCol, "0", false, XLDrawingHorizontalAlignment.Center, 6);
      mExcelView.setCellValue(mRow, mCol++, (pDataType == dataType.Reservations) ? "PAX" : "");

      formatHeadingColumn(lApplyFormat, mCol, mExcelView.getCurrencyFormat(), false, XLDrawingHorizontalAlignment.Right, 15);
      mExcelView.setCellValue(mRow, mCol++, "Accom Value");

      formatHeadingColumn(lApplyFormat, mCol, mExcelView.getCurrencyFormat(), false, XLDrawingHorizontalAlignment.Right, 20);
      mExcelView.setCellValue(mRow, mCol++, "Non Accom Value");

      // From now on, later headings in this run leave column formats as the first heading set
      // them.
      mHeadingColumnsFormatted = true;
      mCol = 1;
      mRow += 1;
    }

    /// <summary>
    /// Returns the cached name for the ID, or fetches it once through GarletorAccount.GetName and
    /// stores the result, including an empty string, for repeat IDs.
    /// </summary>
    private static async Task<string> getAccountNameCached(int pAccountID, Dictionary<int, string> pCache)
    {
      // TryGetValue checks the cache and reads it in one lookup; a miss leaves name unset until
      // the fetch below.
      if (!pCache.TryGetValue(pAccountID, out var name))
      {
        name = await GarletorAccount.GetName(pAccountID, null, null);
        pCache[pAccountID] = name;
      }
      return name;
    }

    /// <summary>
    /// Formats one whole sheet column; when pApply is false it does nothing, so headings repeated
    /// for later groups do not reformat columns.
    /// </summary>
    private void formatHeadingColumn(bool pApply, int pCol, string pFormat, bool pTextFormat, XLDrawingHorizontalAlignment pAlign, int pWidth)
    {
      if (!pApply)
      {
        return;
      }

      // pTextFormat takes precedence over pFormat, which is passed as null for the text columns.
      if (pTextFormat)
      {
        mExcelView.setColFormatText(pCol);
      }
      else
      {
        mExcelView.setColFormat(pCol, pFormat);
      }

      mExcelView.setColFontSize(pCol, 8);
      mExcelView.setColAlignment(pCol, pAlign);
      mExcelView.setColWidth(pCol, pWidth);
    }

    // Properties -------------------------------------------------------------
    ReportName mReportName;
    /// <summary>
    /// The sheet being built; replaced at the start of each public report method.
    /// </summary>
    ClosedXML mExcelView;
    /// <summary>
    /// Write cursor shared by every method: mRow always points at the next row to fill, and mCol is
    /// reset to 1 before each line.
    /// </summary>
    int mCol, mRow;
    /// <summary>
    /// Midnight of the first selected day.
    /// </summary>
    DateTime mStartDate;
    /// <summary>
    /// Last second (23:59:59) of the last selected day.
    /// </summary>
    DateTime mEndDate;
    /// <summary>
    /// Column of SdReservations used to group and name accounts; it is put into the SQL text as it
    /// stands.
    /// </summary>
    string mFieldName = "";
    /// <summary>
    /// True once printReportHeading has formatted the columns in the current detail run;
    /// detailBookBy clears it at start.
    /// </summary>
    bool mHeadingColumnsFormatted;
  }
}
