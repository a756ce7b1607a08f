/*
 * Builds a front-desk rooming list as a spreadsheet and turns it into a ReportModel.
 * RoomingListReport copies its flags into fields, then calls one writer per section (stay-overs,
 * arrivals, departures, available products), or only the group writer when a group folio is given.
 * Each section writes a bold title and then a column header row through printHouseListHeader. It
 * then calls getReservations, which gets rows from GetDataTableForRoomingReport and writes each
 * one through MapTomExcelView. All of these methods share the row and column cursor in mRow and
 * mCol, and the running totals in tmpNights, tmpAdults and tmpChildren, so the calls must run one
 * after another in the order RoomingListReport sets.
 */
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// The instance keeps the state of one report run in fields, so calls to RoomingListReport on
    /// the same instance must not overlap. Every section writer and row writer moves the same
    /// cursor and the same totals.
    /// </summary>
    public class RoomingList
    {
        /// <summary>
        /// Running sums of nights, adults and children across the rows of one section.
        /// MapTomExcelView adds to them for every row, including group rows. getReservations writes
        /// them into the totals row and then sets all three back to zero before the next section.
        /// </summary>
        private int tmpNights = 0;
        private int tmpAdults = 0;
        private int tmpChildren = 0;
        /// <summary>
        /// The sheet that every section writes into. RoomingListReport creates it anew for each
        /// run, and ReportConverter turns it into the returned model.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// The 1-based write cursor. printHouseListHeader and MapTomExcelView both advance it and
        /// then put mCol back to 1, so each section starts at the first column of the row below the
        /// previous output.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// The position for the totals row. MapTomExcelView sets lastRow to the row after the last
        /// contact line of the latest reservation, and sets lastCol to the Adults column.
        /// getReservations places the totals relative to these.
        /// </summary>
        private int lastRow;
        private int lastCol;

        /// <summary>
        /// Copies of the report's option flags. Each section writer reads its own flag and writes
        /// nothing at all when that flag is false.
        /// </summary>
        private bool AvailProdCheckBox;
        private bool DeparturesCheckBox;
        private bool UseStatusCheckBox;
        private bool HouseListCheckBox;
        private bool ArrivalsCheckBox;

        private DateTime mStartDate;
        private DateTime mEndDate;
        private bool mTotalAdded;
        // the daily rooming list of all reservations (no group), as the automated reports send it
        public async Task<ReportModel> RoomingListReport(DateTime pStartDate, bool pArrival, bool pDeparture,
                    bool pRoomingList, bool pAvailableProducts, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
        {
            // Runs the daily report with group folio 0, which makes the full overload write the
            // day's sections instead of a single group's list.
            return await RoomingListReport(pStartDate, pArrival, pDeparture, pRoomingList, pAvailableProducts, pCheckResStatus, pArrivalDepartStruct, 0, true);
        }

        public async Task<ReportModel> RoomingListReport(DateTime pStartDate, bool pArrival, bool pDeparture,
                    bool pRoomingList, bool pAvailableProducts,
                    bool pCheckResStatus,
                    ArrivalDepartStruct pArrivalDepartStruct, int pGroupFolio,
					bool pIsGeneralReport
                    )
        {
            // The start date and the end date are the same day.
            mStartDate = pStartDate;
            mEndDate = mStartDate;

            AvailProdCheckBox = pAvailableProducts;
            DeparturesCheckBox = pDeparture;
            UseStatusCheckBox = pCheckResStatus;
            HouseListCheckBox = pRoomingList;
            ArrivalsCheckBox = pArrival;

            var topRow = 0;
            // These strings are passed to the section writers by value. Each writer builds its own
            // filter and sort text locally, so these empty values are never changed by the calls.
            string whereStr = "";
            string orderByStr = "";
            var customheaders = false;
            List<string> description = new List<string>();
            string header = "Rooming List";

            //DESCRIPTION IN DAILY REPORT
			description.Add("This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date.");
			description.Add(" If the 'Check Reservation Status' Check box is selected, only in house reservations will display on the report.");
            description.Add("User is given the option of what extra columns to include on the report.");
            // The description mentions the report date only when the Accom Value column is
            // requested, because that column sums charges for that one date.
            if (pArrivalDepartStruct.AccomVal)
            {
                description.Add("The \"Accom Value\" column includes accommodation values for " + pStartDate.ToString("dd/MM/yyyy") + " only.");
            }    

            // A new sheet is created for every run, so this instance's fields start a new workbook
            // each time.
            mExcelView = new ClosedXML("Daily Reservations");

            // Rows and columns start at 1, the first cell of the sheet.
            mRow = 1;
            mCol = 1;

            //in house headers
            int stayRow = 0;
            // For the two venue IDs tested here, the order is stay-overs, then departures, then
            // arrivals. No available-products section is written, and the page fitting and margins
            // below are skipped. The section writers also leave out some titles and spacer rows
            // for these venues.
            if (BelraBex.SdlCache.ActiveVenue.VenueID == 17290 || BelraBex.SdlCache.ActiveVenue.VenueID == 15891)
                {
                DailyRoomingList(whereStr, orderByStr, customheaders, ref stayRow, pArrivalDepartStruct);
                await DailyDepartures(whereStr, orderByStr, customheaders, topRow, stayRow, pArrivalDepartStruct);
                DailyArrivals(whereStr, orderByStr, customheaders, ref topRow, pArrivalDepartStruct);
                }
            else
            {
                // A positive group folio writes only that group's reservations, under one header,
                // and ignores the stay-over, arrival, departure and product flags.
                if (pGroupFolio > 0)
                {
                    await DailyGroupListFromReservationComponent(pArrivalDepartStruct, orderByStr, pGroupFolio);
                }
                else
                {
                    // Each section leaves mRow below its last line, plus a spacer row where its
                    // writer adds one. The next section therefore starts below it. The order of
                    // these calls is the order of the sections in the sheet.
                    DailyRoomingList(whereStr, orderByStr, customheaders, ref stayRow, pArrivalDepartStruct);
					
                    DailyArrivals(whereStr, orderByStr, customheaders, ref topRow, pArrivalDepartStruct);

                    await DailyDepartures(whereStr, orderByStr, customheaders, topRow, stayRow, pArrivalDepartStruct);

                    await DailyAvailRooms(pArrivalDepartStruct);


                }
                
                // Fits the sheet to the page width and sets margins, for the non-special venues
                // only.
                mExcelView.FitToPagesWide();
                mExcelView.SetMargins(1, 0, 0, 0);
            }
            // The report date is passed as both the start and the end of the range shown with the
            // report.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }
        /// <summary>
        /// Writes the available-products section. It lists each active accommodation product whose
        /// entry in the availability result has a Count of zero.
        /// </summary>
        private async Task DailyAvailRooms(ArrivalDepartStruct pArrivalDepartStruct)
        {
            
            //Available Products
            var AvailProducts = new List<AvailableProductType>();
            if (AvailProdCheckBox)
            {
                // Bold section title on the current row, then the full column header row below it.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Available Products");
                mRow++;
                printHouseListHeader(pArrivalDepartStruct);
                // The range runs from the report date to the day after it, so it covers the single
                // report day.
                AvailProducts = await SdlVenueInfo.GetReservationsOnAllProducts(mStartDate, mEndDate.AddDays(1), "", "",
                                                    -1, "");

                if (AvailProducts != null)
                {
                    for (int i = 0; i < AvailProducts.Count; i++)
                    {
                        // Entries with a null or empty ProductID list are skipped. Only the first
                        // ID of each remaining entry is used to look up the product.
                        if (!SdlCache.ListIsNullOrEmpty(AvailProducts[i].ProductID))
                        {
                            // Only entries whose Count is zero are written.
                            if (AvailProducts[i].Count == 0)
                            {
                                SdhProductModel product = SdhProduct.GetProduct(AvailProducts[i].ProductID[0]);
                                //Important! we are not including non-accommodation products we want to keep the available products list view as set as is
                                if (!SdhProductType.IsTypeNonAccommodation(product.ProductTypeID) && product.IsActive)
                                {
                                    // Starts in column 2 when the Folio column is shown, so the
                                    // product name lines up under the Product heading. Otherwise
                                    // it starts in column 1. For example, with Folio off and Room
                                    // on, the name goes in column 1 and the description in column
                                    // 2, matching the header.
                                    if (pArrivalDepartStruct.Folio)
                                    {
                                        mCol = 2;
                                    }
                                    else
                                    {
                                        mCol = 1;
                                    }

                                    //Room
                                    if (pArrivalDepartStruct.RoomName)
                                    {
                                        // Name and description come from SdlCache.Products at
                                        // index i, the same position the entry has in
                                        // AvailProducts.
                                        mExcelView.setCellValue(mRow, mCol++, SdlCache.Products[i].Name);
                                    }
                                    

                                    //Description
                                    mExcelView.setCellValue(mRow, mCol, SdlCache.Products[i].Description);

                                    // One row per listed product. mCol is set again at the top of
                                    // the next pass.
                                    mRow++;
                                }
                            }
                        }
                    }
                }
                        
            }
         }
        /// <summary>
        /// Writes the departures section: reservations whose DateDepart equals the report date.
        /// </summary>
        private async Task DailyDepartures(string pWhereStr, string pOrderByStr, bool pCustomheaders, int pTopRow, int pStayRow, ArrivalDepartStruct pArrivalDepartStruct)
        {
            //Departures
            if (DeparturesCheckBox)
            {
                // Both bounds are @Date1, so only a DateDepart equal to the parameter value
                // passes.
                pWhereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date1";
                // With the status check on, only IN_HOUSE reservations are listed. Without it,
                // every status except CANCELLED is kept.
                if (UseStatusCheckBox)
                    pWhereStr += " AND SdReservations.ReservationStatusID=" + ((int)ReservationStatus.IN_HOUSE).ToString();
                else
                    pWhereStr += " AND SdReservations.ReservationStatusID<>" + ((int)ReservationStatus.CANCELLED).ToString();
                // Sorted by departure, then by the product display sequence. The sort applies only
                // to the non-group query built in GetDataTableForRoomingReport.
                pOrderByStr = " Order By SdReservations.DateDepart,SdlProducts.DispSequence";
				// The current row is made bold even when the title is skipped. For the two special
				// venues that row then becomes the header row.
				mExcelView.setRowFontBold(mRow);
                if (BelraBex.SdlCache.ActiveVenue.VenueID != 17290 && BelraBex.SdlCache.ActiveVenue.VenueID != 15891)
                {
                    mExcelView.setCellValue(mRow, mCol, "Departures");
                    mRow++;
                }
				
				printHouseListHeader(pArrivalDepartStruct);
                // Awaited, so the spacer row and the column reset below run after every row has
                // been written.
                await getReservations(mStartDate, mEndDate, true, pWhereStr, pOrderByStr, pArrivalDepartStruct, 0, true);
                if (BelraBex.SdlCache.ActiveVenue.VenueID != 17290 && BelraBex.SdlCache.ActiveVenue.VenueID != 15891)
                {
                    mRow++;
                }
                
                mCol = 1; 
            }
           

        }


        /// <summary>
        /// Writes the stay-over section: reservations that arrived on or before the report date and
        /// depart after it.
        /// </summary>
        private void DailyRoomingList(string pWhereStr, string pOrderByStr, bool pCustomheaders, ref int pStayRow, ArrivalDepartStruct pArrivalDepartStruct)
        {
            //Stay-Overs
            if (HouseListCheckBox)
            {
                // Without the status check, the filter also drops cancelled reservations and those
                // arriving on the report date. The arrivals section lists those, so a guest is not
                // shown twice. With the status check, only IN_HOUSE reservations remain, which are
                // added just below.
                if (UseStatusCheckBox)
                { pWhereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival<=@Date1"; }
                else
                { pWhereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival<=@Date1 " +
                        "AND SdReservations.ReservationStatusID<>" + ((int)ReservationStatus.CANCELLED).ToString() +
                        " AND SdReservations.DateArrival<>@Date1"; }
                if (UseStatusCheckBox)
                    pWhereStr += " AND SdReservations.ReservationStatusID=" + ((int)ReservationStatus.IN_HOUSE).ToString();
                pOrderByStr = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";
                // Only venue 15891 omits the title here, while the spacer row below is also
                // omitted for venue 17290.
                if (BelraBex.SdlCache.ActiveVenue.VenueID != 15891)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Stay Overs");
                    mRow++;
                }
                

                printHouseListHeader(pArrivalDepartStruct);
                // Blocks on the task so that mRow is final before the spacer row is added.
                getReservations(mStartDate, mEndDate, true, pWhereStr, pOrderByStr, pArrivalDepartStruct, 0, true).Wait();
				
				if (BelraBex.SdlCache.ActiveVenue.VenueID != 17290 && BelraBex.SdlCache.ActiveVenue.VenueID != 15891)
                    {
					mRow++;
                    }
				
                mCol = 1;  
            }
          }      

        /// <summary>
        /// Writes the list for a single group. It has no section title, only the header row and
        /// then the group's reservations.
        /// </summary>
        private async Task DailyGroupListFromReservationComponent(ArrivalDepartStruct pArrivalDepartStruct, string pOrderByStr, int pGroupFolio)
        {           
            pOrderByStr = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";
            printHouseListHeader(pArrivalDepartStruct);
            // DateTime.Now only fills the @Date1 parameter. The group query filters by
            // Group_ReservationID and not by date, so the date does not narrow the rows.
            // @AccomDate still comes from mStartDate.
            getReservations(DateTime.Now, DateTime.Now, false, null, 
                pOrderByStr, pArrivalDepartStruct, pGroupFolio, false).Wait();
            mRow++;
            mCol = 1;           
        }       

        /// <summary>
        /// Builds and runs one of three queries. The columns are read by position in
        /// MapTomExcelView, so all three must keep the same order (0 to 36). With pGroupFolio of 0,
        /// the query returns non-group reservations, filtered by pWhereStr, pWhereStrForResStatus
        /// and pOrderByStr. With any other value, it returns group rows, filtered only by
        /// groupFilter and pWhereStrForResStatus. The ChargeMaster flag on the struct picks which
        /// of the two group queries is used.
        /// </summary>
        public async Task<DataTable> GetDataTableForRoomingReport(ArrivalDepartStruct pArrivalDepartStruct, int pGroupFolio,
			bool pIsGroup, string pWhereStr, string pOrderByStr, DateTime? pDate1 = null, DateTime? pDate2 = null, 
			bool pIsGeneralReport = true, string pWhereStrForResStatus = null)
        {
            // Resets the column cursor so the caller's next row starts at column 1.
            mCol = 1;

            string Query;
            var isActive = true;

            // A positive folio selects that group's reservations. Any other value selects
            // reservations that arrived before @Date1 and depart after it, excluding cancelled
            // ones. The general query is built when the value is 0, so this date filter applies
            // only when a group query runs with a negative folio.
            string groupFilter = (pGroupFolio > 0)
                ? $"SdReservations.Group_ReservationID={pGroupFolio}"
                : $@"
					SdReservations.DateDepart > @Date1	
					AND SdReservations.DateArrival < @Date1
					AND SdReservations.ReservationStatusID<> {(int)ReservationStatus.CANCELLED}
				";

            // Non-group query. Group_ReservationID IS NULL keeps group members out, because
            // getReservations writes those separately from the group queries. Shared tables such
            // as contacts and countries are named through GetSharedTableName. Column 28 counts the
            // contact's linked reservations, excluding inactive and no-show ones. Columns 35 and
            // 36 are the two charge subqueries.
            if (pGroupFolio == 0)
            {
                Query =
                    $@"SELECT SdReservations.ReservationID,
                           SdReservations.ProductID,
                           SdReservations.ContactID,
                           SdReservations.DateArrival,
                           SdReservations.DateDepart,
                           SdReservations.Adults,
                           SdReservations.Child1,
                           SdReservations.Child2,
                           SdReservations.Child3,
                           CASE WHEN Is24Hours={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} THEN ETA ELSE SdReservations.StartTime END,
                           CASE WHEN Is24Hours={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} THEN ETD ELSE SdReservations.EndTime END,
                           SdReservations.RateNameID,
                           SdReservations.Other_AccountID,
                           SdReservations.Agent_AccountID,
                           SdReservations.GroupName,
                           (SELECT TOP 1 {BelraBex.SdlCache.GetSharedTableName("SlCountries")}.Name FROM {BelraBex.SdlCache.GetSharedTableName("SlCountries")} WITH (NOLOCK)
                             WHERE {BelraBex.SdlCache.GetSharedTableName("SlCountries")}.CountryID = (SELECT {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.CountryID
                                                           FROM {BelraBex.SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK)
                                                           WHERE {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID) )AS Country,
                           SdReservations.UserField1,
                           (SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID),
                           SdReservations.UserField3,
                           (Select TOP 1 Postings from SdlProducts WITH (NOLOCK) where SdlProducts.ProductID = SdReservations.ProductID),
                            (case
                              when IsConfRoom = 1 then
                                (select remarks
                                   from SdReservations R1
                                  where R1.Conf_ReservationID = SdReservations.Conf_ReservationID
                                    and IsConference = 1)
                              else
                                Remarks
                            end),
						   BalanceGuest AS gbalance,
						   BalanceCompany AS cbalance,
					      (SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers WITH (NOLOCK)
						    WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp,
						   (SELECT TOP 1 SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) 
						    WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus,
						   (SELECT TOP 1 Name FROM SdlMarketCategories WITH (NOLOCK) 
						    WHERE SdlMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat,
							 (SELECT TOP 1 reason.Description FROM SdlReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason,
						   (SELECT TOP 1 {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.EmailAddress FROM {BelraBex.SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) 
						    WHERE {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID),
					      (SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) 
						    WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID 
							NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)} OR NoShow ={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)})),
						   SdReservations.DateCreated,
						   (SELECT TOP 1 {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.Firstname + ' ' + {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.Lastname FROM {BelraBex.SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) 
						    WHERE {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID),  
						   (SELECT {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.TelNumberCell FROM {BelraBex.SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) 
						    WHERE {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID), 
							(Select Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID),
							(Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID),
							SdReservations.CustomRateID,
							{getRoomAccomValueSubQuery()} AS ACCOM,
							{getRoomTotalAccomSubQuery()} AS TOTAL_ACCOM

                    FROM SdReservations WITH (NOLOCK)

                    LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID
                    WHERE
						SdReservations.IsActive= {DatabaseHandlers.DatabaseHandler.SQLBoolean(isActive)}
                        AND SdReservations.NoShow= {DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}
						AND SdReservations.VenueID= {SdlCache.ActiveVenue.VenueID.ToString()}
						AND SdReservations.ReservationStatusID<>{ ((int)ReservationStatus.CANCELLED).ToString()}
                        AND SdReservations.ProductID IS NOT NULL 
                        AND SdReservations.Group_ReservationID IS NULL 
						{pWhereStr}
						{pWhereStrForResStatus}
						{pOrderByStr}";
            }
            else
            {
                // Query for groups flagged ChargeMaster. It reads SdReservations alone, with no
                // joins and no ORDER BY. The caller's extra filter arrives only through
                // pWhereStrForResStatus.
                if (pArrivalDepartStruct.ChargeMaster)
                {
                    Query = $@"
						SELECT
							SdReservations.ReservationID, --0
							SdReservations.ProductID, --1
							SdReservations.ContactID, --2
							SdReservations.DateArrival, --3
							SdReservations.DateDepart, -- 4
							SdReservations.Adults, --5
							SdReservations.Child1, -- 6
							SdReservations.Child2, --7
							SdReservations.Child3, --8
							CASE WHEN SdReservations.Is24Hours=1 THEN SdReservations.ETA ELSE SdReservations.StartTime END, --9
							CASE WHEN SdReservations.Is24Hours=1 THEN SdReservations.ETD ELSE SdReservations.EndTime END, --10
							SdReservations.RateNameID, --11
							SdReservations.Other_AccountID, --12
							SdReservations.Agent_AccountID, --13
							SdReservations.GroupName, -- 14
							(SELECT TOP 1 SlCountries.Name FROM SlCountries  WITH (NOLOCK) WHERE SlCountries.CountryID = (SELECT SdContacts.CountryID FROM SdContacts WITH (NOLOCK) WHERE SdContacts.ContactID = SdReservations.ContactID)) AS Country, -- 15
							SdReservations.UserField1, --16
							(SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID), --17
							SdReservations.UserField3, --18
							(Select TOP 1 Postings from SdlProducts P WITH (NOLOCK) where P.ProductID = SdReservations.ProductID), -- 19
							(case when SdReservations.IsConfRoom = 1 then(SELECT remarks FROM SdReservations R1 WITH (NOLOCK) WHERE R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else SdReservations.Remarks end), -- 20
							SdReservations.BalanceGuest AS gbalance, -- 21
							SdReservations.BalanceCompany AS cbalance, -- 22
							(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp, -- 23
							(SELECT TOP 1 SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus, --24
							(SELECT TOP 1 Name FROM SdlMarketCategories WITH (NOLOCK) WHERE SdlMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat, --25
							(SELECT TOP 1 reason.Description FROM SdlReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason, --26
							(SELECT TOP 1 SdContacts.EmailAddress FROM  SdContacts WITH (NOLOCK) WHERE SdContacts.ContactID = SdReservations.ContactID), --27
							(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive='false' OR NoShow ='true')),--28
							SdReservations.DateCreated, -- 29
							(SELECT TOP 1 SdContacts.Firstname + ' ' + SdContacts.Lastname FROM SdContacts WITH (NOLOCK) WHERE  SdContacts.ContactID = SdReservations.ContactID), --30
							(SELECT SdContacts.TelNumberCell FROM SdContacts  WITH (NOLOCK) WHERE SdContacts.ContactID = SdReservations.ContactID),  --31
							(Select Description FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = SdReservations.ProductID), --32
							(Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID), --33
							SdReservations.CustomRateID, -- 34
							{getRoomAccomValueSubQuery()} AS ACCOM, -- 35
							{getRoomTotalAccomSubQuery()} AS TOTAL_ACCOM -- 36

						FROM
							SdReservations WITH (NOLOCK)

						WHERE
							SdReservations.IsActive=1
							AND SdReservations.NoShow={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}
							AND SdReservations.ReservationStatusID <> {(int)ReservationStatus.CANCELLED}
							AND SdReservations.ProductID IS NOT NULL
							AND	{groupFilter}
							AND SdReservations.VenueID={SdlCache.ActiveVenue.VenueID}
							{pWhereStrForResStatus}
					";

                }
                else
                {

                    // Query for groups without the ChargeMaster flag. It joins transactions
                    // through the redirection described in the SQL comment below and collapses the
                    // joined rows with DISTINCT and GROUP BY. Every non-aggregated column in the
                    // select list has to stay in the GROUP BY for the query to run.
                    Query = $@"
						SELECT DISTINCT
							SdReservations.ReservationID, --0
							SdReservations.ProductID, --1
							SdReservations.ContactID, --2
							SdReservations.DateArrival, --3
							SdReservations.DateDepart,  --4
							SdReservations.Adults, --5
							SdReservations.Child1, --6
							SdReservations.Child2, --7
							SdReservations.Child3, --8
							CASE WHEN SdReservations.Is24Hours={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} THEN ETA ELSE SdReservations.StartTime END, --9
							CASE WHEN SdReservations.Is24Hours={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} THEN ETD ELSE SdReservations.EndTime END,  --10
							SdReservations.RateNameID, --11
							SdReservations.Other_AccountID, --12
							SdReservations.Agent_AccountID, --13
							SdReservations.GroupName,  --14
							(SELECT TOP 1 {BelraBex.SdlCache.GetSharedTableName("SlCountries")}.Name FROM {BelraBex.SdlCache.GetSharedTableName("SlCountries")} WITH (NOLOCK) WHERE {BelraBex.SdlCache.GetSharedTableName("SlCountries")}.CountryID = (SELECT {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.CountryID FROM {BelraBex.SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID)) AS Country,
							SdReservations.UserField1, -- 16
							(SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID), --17
							SdReservations.UserField3, -- 18
							(Select TOP 1 Postings from SdlProducts WITH (NOLOCK) where SdlProducts.ProductID = SdReservations.ProductID), --19
							(case when IsConfRoom = 1 then(SELECT remarks FROM SdReservations R1 WITH (NOLOCK) WHERE R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else Remarks end), --20
								-- SdReservations.Remarks, 
							BalanceGuest AS gbalance, -- 21
							BalanceCompany AS cbalance,  -- 22
							(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp, --23
							(SELECT TOP 1 SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus,  --24
							(SELECT TOP 1 Name FROM SdlMarketCategories WITH (NOLOCK) WHERE SdlMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat, --25
							(SELECT TOP 1 reason.Description FROM SdlReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason, --26
							(SELECT TOP 1 {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.EmailAddress FROM {BelraBex.SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID),  --27  
							(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)} OR NoShow={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} )), --28 not including visits for cancelled/NoShow reservations
							SdReservations.DateCreated, -- 29 
							(SELECT TOP 1 {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.Firstname + ' ' + {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.Lastname FROM {BelraBex.SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID), -- 30  
							(SELECT {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.TelNumberCell FROM {BelraBex.SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {BelraBex.SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID), -- 31  
							(Select Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID), --32
							(Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID), --33
							SdReservations.CustomRateID, -- 34
							{getRoomAccomValueSubQuery()} AS ACCOM, -- 35
							{getRoomTotalAccomSubQuery()} AS TOTAL_ACCOM -- 36


						FROM
							SdReservations WITH (NOLOCK)

						/*
						 * Same redirection as the ChargeMaster branch above: a room added to a group via a
						 * conference's own Accommodation tab, where that conference's own ChargeMaster
						 * flag is set, has its billing posted against the conference (Conf_ReservationID),
						 * not against the room's own
						 * ReservationID. The old INNER JOIN chain required a same-reservation accommodation
						 * transaction to exist, so every conference-charged room in a non-ChargeMaster group
						 * report was silently dropped - this is what produced a No data to display result for a
						 * group booked entirely through a conference. LEFT JOINs here so a room still
						 * appears even without a directly-matching transaction, and the previous
						 * ProductTypeType=IsAccommodation / Cancel_TransactionID requirements are dropped
						 * from the WHERE clause (they can no longer be enforced there without re-excluding
						 * exactly the rows this fix restores) since this report already only ever lists
						 * accommodation reservations that were explicitly added to the group.
						 */
						LEFT JOIN SdTransactions ON SdTransactions.ReservationID = (
								CASE WHEN SdReservations.Conf_ReservationID IS NOT NULL
									AND (SELECT R.ChargeMaster FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID = SdReservations.Conf_ReservationID) = 1
									THEN SdReservations.Conf_ReservationID
									ELSE SdReservations.ReservationID
								END)
							AND SdTransactions.ProductID = SdReservations.ProductID
							AND SdTransactions.Cancel_TransactionID IS NULL
						LEFT JOIN SdlProducts ON SdlProducts.ProductID = SdTransactions.ProductID
						LEFT JOIN SdlProductTypes ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID
						LEFT JOIN SxReservationContacts ON SdReservations.ContactID = SxReservationContacts.ContactID AND SxReservationContacts.ReservationID = SdReservations.ReservationID


						WHERE
							SdReservations.IsActive={DatabaseHandlers.DatabaseHandler.SQLBoolean(isActive)}
							AND	{groupFilter}
							AND SdReservations.NoShow={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}
							AND SdReservations.VenueID={SdlCache.ActiveVenue.VenueID}
							AND SdReservations.ReservationStatusID <> {(int)ReservationStatus.CANCELLED}
							AND SdReservations.ProductID IS NOT NULL
							{pWhereStrForResStatus}

						GROUP BY 
							SdReservations.ReservationID,
							SdReservations.ProductID,
							SdlProducts.ProductTypeID,
							SdTransactions.Amount,
							SdlProducts.ProductID,
							SdlProducts.Description,
							SdReservations.BalanceGuest,
							SdReservations.Group_ReservationID,


							SdReservations.ContactID,
							SdReservations.DateArrival,
							SdReservations.DateDepart,
							SdReservations.Adults,
							SdReservations.Child1,
							SdReservations.Child2,
							SdReservations.Child3,

							SdReservations.RateNameID,
							SdReservations.Other_AccountID,
							SdReservations.Agent_AccountID,
							SdReservations.GroupName,
							SdReservations.DateCreated,

							BalanceCompany,
							SdReservations.Is24Hours,
							SdReservations.ETA,
							SdReservations.ETD,

							SdReservations.StartTime,
							SdReservations.EndTime,
							SdReservations.UserField1,
							SdReservations.UserField3,
							SdReservations.ReservationText3ID,
							SdReservations.Conf_ReservationID,
							SdReservations.IsConfRoom,
							SdReservations.Remarks,
							SdReservations.MarketCategoryID,
							SdReservations.Responsible_UserID,
							SdReservations.ReservationStatusID,
							SdReservations.ReservationReasonID,
							SdlProducts.DispSequence,
							SdTransactions.ReservationID,
							SdReservations.CustomRateID
					";
                }

            }   


			// pDate1.Value is read without a check, so a date must always be passed. Every caller
			// in this class passes one. The subqueries from getRoomAccomValueSubQuery and
			// getRoomTotalAccomSubQuery refer to @AccomDate, so that parameter must be present
			// even when @Date1 goes unused.
			List<DBParam> dbparams = new List<DBParam>();
			DBParam param = new DBParam
			{
				Name = "@Date1",
				DBType = DbType.DateTime,
				Value = pDate1.Value
			};

			dbparams.Add(param);

			// The accommodation-value column always uses the report date in mStartDate, even when
			// pDate1 differs, as in the group list, which passes DateTime.Now.
			param = new DBParam
			{
				Name = "@AccomDate",
				DBType = DbType.Date,
				Value = mStartDate.Date
			};
			dbparams.Add(param);

			// Runs the query and returns the first table of the result set.
			DataTable dt = (HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(Query, dbparams)));
			return dt;
        }

		/// <summary>
		/// Selects the charges that count for the outer reservation: those moved from it to another
		/// reservation, plus those posted to it that were not moved from elsewhere. It relies on
		/// the transactions table being aliased T and the outer query naming SdReservations.
		/// </summary>
		private static string getRoomChargesWhere()
		{
			return $@"(T.TransferedFrom_ReservationID = SdReservations.ReservationID
					OR (T.ReservationID = SdReservations.ReservationID AND T.TransferedFrom_ReservationID IS NULL))";
		}

		/// <summary>
		/// Accommodation charged to the room on the trading date shown in the
		/// Rooming List (the start date of the report).
		/// </summary>
		private static string getRoomAccomValueSubQuery()
		{
			// ISNULL turns a day with no matching charges into 0 rather than NULL. The subquery
			// needs the @AccomDate parameter that GetDataTableForRoomingReport adds.
			return $@"(SELECT ISNULL(SUM(T.Amount), 0) FROM SdTransactions T WITH (NOLOCK)
				WHERE {getRoomChargesWhere()}
					AND T.DateEffective = @AccomDate
					AND T.ProductTypeType = {(int)ProductTypeTypes.IsAccommodation}
					AND T.Cancel_TransactionID IS NULL)";
		}

		/// <summary>
		/// Accommodation and non-accommodation charges across every trading date the stay
		/// covers.
		/// </summary>
		private static string getRoomTotalAccomSubQuery()
		{
			// The date window includes both the arrival day and the departure day. For example, an
			// arrival on the 10th and a departure on the 13th sums charges dated the 10th through
			// the 13th, four trading dates. Only products with an ID above 1 in the active venue
			// are counted, and ISNULL makes a stay with no charges give 0.
			return $@"(SELECT ISNULL(SUM(T.Amount), 0) FROM SdTransactions T WITH (NOLOCK)
				WHERE {getRoomChargesWhere()}
					AND T.ProductTypeType IN ({(int)ProductTypeTypes.IsAccommodation}, {(int)ProductTypeTypes.NonAccommodation})
					AND T.ProductID > 1
					AND T.Cancel_TransactionID IS NULL
					AND T.VenueID = {SdlCache.ActiveVenue.VenueID}
					AND T.DateEffective >= CAST(SdReservations.DateArrival AS DATE)
					AND T.DateEffective <= CAST(SdReservations.DateDepart AS DATE))";
		}

		/// <summary>
		/// Writes the arrivals section: reservations whose DateArrival equals the report date,
		/// excluding cancelled ones.
		/// </summary>
		private void DailyArrivals(string pWhereStr, string pOrderByStr, bool pCustomheaders, ref int pTopRow, ArrivalDepartStruct pArrivalDepartStruct)
        {
            //Arrivals   
            if (ArrivalsCheckBox)
            {
                pWhereStr =
                        " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date1"
                        + " AND SdReservations.ReservationStatusID<>" + ((int)ReservationStatus.CANCELLED).ToString();
                // With the status check on, only statuses whose numeric value is below IN_HOUSE
                // are kept, so guests who have already checked in drop out of the arrivals.
                if (UseStatusCheckBox)
                    pWhereStr += " AND SdReservations.ReservationStatusID<" + ((int)ReservationStatus.IN_HOUSE).ToString();
                pOrderByStr = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";

                // pCustomheaders is always false in this class, so the bold row is always set. The
                // title itself is skipped for the two special venues.
                if (!pCustomheaders)
                {
                    mExcelView.setRowFontBold(mRow);
                    if (BelraBex.SdlCache.ActiveVenue.VenueID != 17290 && BelraBex.SdlCache.ActiveVenue.VenueID != 15891)
                    {
                        mExcelView.setCellValue(mRow, mCol, "Arrivals");
                        mRow++;
                    }
                }                
                printHouseListHeader(pArrivalDepartStruct);
                // Blocks until all rows are written. Unlike the other sections, the spacer row
                // after it is added for every venue.
                getReservations(mStartDate, mEndDate, true, pWhereStr, pOrderByStr, pArrivalDepartStruct, 0, true).Wait();

                mRow++;
                mCol = 1; 
            }          
        } 

        /// <summary>
        /// Writes one header row and formats the whole column under each heading (width, font size
        /// 8, alignment, number format). MapTomExcelView must write its cells in this same column
        /// order, and both must apply the same ArrivalDepartStruct flags, or values land under the
        /// wrong heading. The fixed columns run from Description through Visits, and the optional
        /// ones follow in the order tested here.
        /// </summary>
        private void printHouseListHeader(ArrivalDepartStruct pArrivalDepartStruct)
        {
            mExcelView.setRowFontBold(mRow);
            // Adds this row to the sheet's column-header range. Each section calls this method, so
            // each of its header rows is added.
            mExcelView.addRowToColumnHeadersRange(mRow);

            //Folio
            if (pArrivalDepartStruct.Folio)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                // "0" is the whole-number format and "@" is the text format, so folio numbers show
                // without decimals and product names stay text.
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setCellValue(mRow, mCol++, "Folio");
            }

            //Room
            if (pArrivalDepartStruct.RoomName)
            {
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Product");
            }
  
            //Description
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Description");

            //Guest
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            //Cell
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Phone columns use the text format so the numbers stay as entered rather than being
            // treated as numbers.
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Mobile");

            //Tel
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Home Phone");

            //Car Registration
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Car Reg1. No.");


            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The date format applies to the column, while MapTomExcelView writes these dates as
            // already formatted dd/MM/yyyy strings.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Nights");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Adults");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Children");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Reason");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Visits");

            //Eta
            if (pArrivalDepartStruct.Eta)
            {
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "ETA");
            }

            //Etd
            if (pArrivalDepartStruct.Etd)
            {
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "ETD");
            }

            //Rate
            if (pArrivalDepartStruct.RateSelect)
            {
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Rate");
            }

			//Accom value
			if (pArrivalDepartStruct.AccomVal)
			{
				mExcelView.setColWidth(mCol, 13);
				mExcelView.setColFontSize(mCol, 8);
				mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
				// The currency columns take their format from the sheet's getCurrencyFormat.
				mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
				mExcelView.setCellValue(mRow, mCol++, "Accom Value");
			}

            //Total Accom
            if (pArrivalDepartStruct.TotalAccomVal)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Total Accom");
            }

            //Booked By
            if (pArrivalDepartStruct.BookedBy)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Booked By");
            }

            //Pay Responsibility
            if (pArrivalDepartStruct.PayResp)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Pay Responsibility");
            }

            //Group Name
            if (pArrivalDepartStruct.GroupName)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Group Name");
            }

            //Resevation Text 2
            if (pArrivalDepartStruct.ResText2)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                // The headings for reservation and contact text fields are the labels set on the
                // active venue, so they differ between venues.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ReservationText2);
            }

            //Resevation Text 3
            if (pArrivalDepartStruct.ResText3)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ReservationText3);
            }

            //Resevation Text 4
            if (pArrivalDepartStruct.ResText4)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ReservationText4);
            }

            //Tel Ext
            if (pArrivalDepartStruct.TelExtension)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "Tel. Ext.");
            }

            //Resp. Employee
            if (pArrivalDepartStruct.RespEmployee)
            {
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Resp. Employee");
            }

            //Status
            if (pArrivalDepartStruct.Status)
            {
                mExcelView.setColWidth(mCol, 11);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Status");
            }

            //Remarks
            if (pArrivalDepartStruct.Remarks)
            {
                mExcelView.setColWidth(mCol, 70);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Remarks");
                // Wrap text is set on the header row so the long Remarks heading fits the wide
                // column.
                mExcelView.setRowWrapText(mRow);
            }

            //Guest balance
            if (pArrivalDepartStruct.GuestBalance)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Guest Balance");
            }

            //Comp. balance
            if (pArrivalDepartStruct.CompanyBalance)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Comp. Balance");
            }

            //Reservation Text 1
            if (pArrivalDepartStruct.ResText1)
            {
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ReservationText1);
            }

            //Contact Text 1
            if (pArrivalDepartStruct.ContactText1)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ContactText1);
            }

            //Contact Text 2
            if (pArrivalDepartStruct.ContactText2)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ContactText2);
            }

            //Car Reg
            if (pArrivalDepartStruct.CarRegNo2)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Car Reg2. No.");
            }

            //Nationality
            if (pArrivalDepartStruct.Nationality)
            {
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Nationality");
            }

            //Email
            if (pArrivalDepartStruct.Email)
            {
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "Email");
            }

            // Leaves the cursor at column 1 of the row below the header, where the first
            // reservation row goes.
            mRow++;
            mCol = 1;
		}
        /// <summary>
        /// Lists the groups that have reservations matching pWhere, or only the group pGroupFolio
        /// when it is positive, together with each group's ChargeMaster flag. pWhere must be empty
        /// or start with AND, as the section filters do.
        /// </summary>
        private async Task<List<GroupReservationsForGeneralReport>> GetGroupReservationsIDAndChargeMaster(DateTime pDate1, string pWhere, int pGroupFolio)
        {
            // DISTINCT applies to the pair of values, so a group whose reservations carry
            // different ChargeMaster values gives one entry for each value.
            string Query = $@"
					SELECT DISTINCT
						Group_ReservationID,
						ChargeMaster
						
					FROM 
						SdReservations 
					WHERE 
						{((pGroupFolio > 0) ? $@"Group_ReservationID={pGroupFolio.ToString()}" : @"Group_ReservationID IS NOT NULL")}
						{pWhere}
			";
            List<DBParam> DbParam = new List<DBParam>
            {
                new DBParam
                {
                    Name = "@Date1",
                    DBType = DbType.DateTime,
                    Value = pDate1
                }
            };

			var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(Query, DbParam));

            List<GroupReservationsForGeneralReport> GroupReservationsForGeneralReportList = new List<GroupReservationsForGeneralReport>();
            foreach (DataRow dr in dt.Rows)
            {
                GroupReservationsForGeneralReport TempObj = new GroupReservationsForGeneralReport();
                TempObj.ChargeMaster = Convert.ToBoolean(dr["ChargeMaster"]);
                // A null group ID becomes 0. The IS NOT NULL and equality filters mean the rows
                // returned here carry an ID.
                TempObj.GroupReservationID = dr["Group_ReservationID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Group_ReservationID"]);
                GroupReservationsForGeneralReportList.Add(TempObj);
            }
            return GroupReservationsForGeneralReportList;


        }
        /// <summary>
        /// Writes one reservation starting at mRow, column 1. Each of its contacts gets its own row
        /// for the per-contact columns (guest details, visits and the contact fields at the end),
        /// while the other fields go on the first row only. Afterwards mRow moves past the last
        /// contact row and mCol goes back to 1. Data columns are read by position from the query in
        /// GetDataTableForRoomingReport.
        /// </summary>
        private async Task MapTomExcelView(ClosedXML pExcelView, DataRow pDR, ArrivalDepartStruct pArrivalDepartStruct, DateTime pDate1, DateTime pDate2, bool pAddTotal, int pGroupFolio)
        {
            // Column 0 is the reservation ID. Column 1 is the product ID, used for the Product and
            // Description cells.
            var reservationID = BelraBex.DBUtils.SQLObjectGetId(pDR[0]);
            int tmpProductType = Convert.ToInt16(pDR[1]);
            mExcelView.setRowWrapText(mRow);

            //Folio
            if (pArrivalDepartStruct.Folio)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(pDR[0]));
            }

            //Room
			if (pArrivalDepartStruct.RoomName)
			{
				mExcelView.setCellValue(mRow, mCol++, BelraBex.SdhProduct.GetProductName(BelraBex.DBUtils.SQLObjectGetId(pDR[1])));
			}
            
            //Description
            mExcelView.setCellValue(mRow, mCol, BelraBex.SdhProduct.GetProductDescription(BelraBex.DBUtils.SQLObjectGetId(pDR[1])));
            mCol++;

            // Contacts fill Guest, Mobile, Home Phone and Car Reg1 from mRow downward, one row per
            // contact. For example, a reservation with three contacts uses three rows for these
            // columns.
            int tmpRow = mRow;
            List<GuestInfo> contacts = await SdhReservation.GetContactsArray(reservationID);
            //Guest + Mobile + Tel + Car Reg
            foreach (GuestInfo ginfo in contacts)
            {
                mExcelView.setCellValue(tmpRow, mCol, ginfo.Name);
                mExcelView.setCellValue(tmpRow, mCol+1, ginfo.Cell);
                mExcelView.setCellValue(tmpRow, mCol+2, ginfo.Tel);
                mExcelView.setCellValue(tmpRow, mCol+3, ginfo.CarReg1No);
                tmpRow++;
            }
            // Skips the four contact columns just filled.
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            // The row after the last contact line. The next reservation starts there.
            int nextRow = tmpRow;

            mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(pDR[3]).ToString("dd/MM/yyyy"));//Arrival
            mCol++;
            mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetDateTime(pDR[4]).ToString("dd/MM/yyyy"));//Departure
            mCol++;

            // Nights are whole days between the departure date and the arrival date, with times
            // ignored. An arrival on the 10th and a departure on the 13th gives 3.
            int nights = (BelraBex.DBUtils.SQLObjectGetDateTime(pDR[4]).Date - BelraBex.DBUtils.SQLObjectGetDateTime(pDR[3]).Date).Days;
            tmpNights = tmpNights + nights;
            mExcelView.setCellValue(mRow, mCol, nights);//Night
            mCol++;

            mExcelView.setCellValue(mRow, mCol, Convert.ToInt16(pDR[5]));
            mCol++;

			//to set the total final values
			lastRow = tmpRow;
			// mCol is now on the Children column, so lastCol is the Adults column. getReservations
			// puts "Totals:" two columns to its left (Departure), the nights at lastCol-1, the
			// adults at lastCol and the children at lastCol+1.
			lastCol = mCol - 1;

			// Children is the sum of the three child counts. For example, 1, 0 and 2 give 3.
			mExcelView.setCellValue(mRow, mCol++, (Convert.ToInt16(pDR[6]) + Convert.ToInt16(pDR[7]) + Convert.ToInt16(pDR[8])));// Children
			tmpAdults = tmpAdults + Convert.ToInt16(pDR[5]);
			tmpChildren = tmpChildren + Convert.ToInt16(pDR[6]) + Convert.ToInt16(pDR[7]) + Convert.ToInt16(pDR[8]);

            // Column 26 is the reservation reason description.
            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[26]));//RES REASON
            //Total Visits
            tmpRow = mRow;
            // Visit counts go one per contact row, in the same order as the guest names above.
            foreach (GuestInfo ginfo in contacts)
            {
                mExcelView.setCellValue(tmpRow, mCol , ginfo.Visits);
                tmpRow++;
            }
            mCol++;

            //Eta
            if (pArrivalDepartStruct.Eta)
            {
                // Column 9 is ETA for 24-hour reservations and StartTime otherwise. Column 10
                // likewise holds ETD or EndTime.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[9]).Trim());
            }

            //Etd
            if (pArrivalDepartStruct.Etd)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[10]).Trim());
            }

            //Rate
            if (pArrivalDepartStruct.RateSelect)
            {
                // Column 11 is the rate name ID, resolved to a name through getRateName.
                mExcelView.setCellValue(mRow, mCol++, getRateName(BelraBex.DBUtils.SQLObjectGetId(pDR[11])));
            }

			// Accom
			if (pArrivalDepartStruct.AccomVal)
			{			
                // Written as a decimal, so the column's currency format applies.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(pDR[35]));
			}

            // Total Accom
            if (pArrivalDepartStruct.TotalAccomVal)
            {
                // Written as a string with two decimals. For example, 1250.5 becomes "1250.50".
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(pDR[36]).ToString("0.00"));
            }

            //Booked By
            if (pArrivalDepartStruct.BookedBy)
            {
                // Booked By reads column 12 (Other_AccountID) and Pay Responsibility reads column
                // 13 (Agent_AccountID). An ID of -1 or below is shown as "Guest", and any other ID
                // is looked up as an account name.
                if (BelraBex.DBUtils.SQLObjectGetId(pDR[12]) <= -1)
                    mExcelView.setCellValue(mRow, mCol++, "Guest");
                else
                    mExcelView.setCellValue(mRow, mCol++, await GarletorAccount.GetName(BelraBex.DBUtils.SQLObjectGetId(pDR[12])));
            }

            //Pay Responsibility
            if (pArrivalDepartStruct.PayResp)
            {
                if (BelraBex.DBUtils.SQLObjectGetId(pDR[13]) <= -1)
                    mExcelView.setCellValue(mRow, mCol++, "Guest");
                else
                    mExcelView.setCellValue(mRow, mCol++, await GarletorAccount.GetName(BelraBex.DBUtils.SQLObjectGetId(pDR[13])));
            }

            //Group Name
            if (pArrivalDepartStruct.GroupName)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[14]).Trim());
            }

            //Reservation Text 2
            if (pArrivalDepartStruct.ResText2)
            {
                // The reservation text columns read columns 16, 17 and 18 (UserField1, the
                // ReservationText3 name and UserField3).
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[16]).Trim());
            }

            //Reservation Text 3
            if (pArrivalDepartStruct.ResText3)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[17]).Trim());
            }

            //Reservation Text 4
            if (pArrivalDepartStruct.ResText4)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[18]));
            }

            //Tel Ext
            if (pArrivalDepartStruct.TelExtension)
            {
                // Tel. Ext. is filled from column 19, the product's Postings value.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[19]).Trim());
            }

            //Resp. Employee
            if (pArrivalDepartStruct.RespEmployee)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[23]).Trim());
            }

            //Status
            if (pArrivalDepartStruct.Status)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[24]).Trim());
            }

            //Remarks
            if (pArrivalDepartStruct.Remarks)
            {
                // Column 20 is the remarks, taken from the linked conference reservation when the
                // row is a conference room.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[20]).Trim());
            }

            //Guest balance
            if (pArrivalDepartStruct.GuestBalance)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(pDR[21]));
            }

            //Comp. balance
            if (pArrivalDepartStruct.CompanyBalance)
            {
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(pDR[22]));
            }

            //Reservation Text 1
            if (pArrivalDepartStruct.ResText1)
            {
                // Reservation Text 1 reads column 33, the market category name.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(pDR[33]).Trim());
            }

            //To loop Contact Display
            tmpRow = mRow;
            int tmpColumn;
            foreach (GuestInfo ginfo in contacts)
            {
                tmpColumn = mCol;
                //Contact Text 1
                if (pArrivalDepartStruct.ContactText1)
                {
                    mExcelView.setCellValue(tmpRow, tmpColumn++, ginfo.ContactText1);
                }

                //Contact Text 2
                if (pArrivalDepartStruct.ContactText2)
                {
                    mExcelView.setCellValue(tmpRow, tmpColumn++, ginfo.ContactText2);
                }

                //Car Reg
                if (pArrivalDepartStruct.CarRegNo2)
                {
                    mExcelView.setCellValue(tmpRow, tmpColumn++, ginfo.CarReg2No);
                }

                //Nationality
                if (pArrivalDepartStruct.Nationality)
                {
                    mExcelView.setCellValue(tmpRow, tmpColumn++, ginfo.Nationality);
                }

                //Email
                if (pArrivalDepartStruct.Email)
                {
                    mExcelView.setCellValue(tmpRow, tmpColumn++, ginfo.Email);
                }

                //ID Number
                if (pArrivalDepartStruct.Id)
                {
                    mExcelView.setCellValue(tmpRow, tmpColumn++, ginfo.IDNumber);
                }

                //Passport
                if (pArrivalDepartStruct.Passport)
                {
                    mExcelView.setCellValue(tmpRow, tmpColumn++, ginfo.Passport);
                }

                //Residential address
                if (pArrivalDepartStruct.ResidentialAdd)
                {
                    // Joins only the non-empty parts with " | ". For example, a street and a
                    // postal code with no city or province give "street | code".
                    List<string> residentialDetails = new List<string>();
                    if (!String.IsNullOrEmpty(ginfo.AddressHomeAddress))
                    {
                        residentialDetails.Add(ginfo.AddressHomeAddress);
                    }
                    if (!String.IsNullOrEmpty(ginfo.AddressHomeCity))
                    {
                        residentialDetails.Add(ginfo.AddressHomeCity);
                    }
                    if (!String.IsNullOrEmpty(ginfo.AddressHomeProv))
                    {
                        residentialDetails.Add(ginfo.AddressHomeProv);
                    }
                    if (!String.IsNullOrEmpty(ginfo.AddressHomeCode))
                    {
                        residentialDetails.Add(ginfo.AddressHomeCode);
                    }
                    mExcelView.setCellValue(tmpRow, tmpColumn++, String.Join(" | ", residentialDetails));
                }
               tmpRow++;
            }
            // Moves the cursor below every row this reservation used.
            mRow = nextRow;
            mCol = 1;
        }

		/// <summary>
		/// Writes the rows of one section. With a positive group folio it writes that group's rows.
		/// With a folio of 0 it first writes every matching group's rows, then the non-group rows,
		/// and then a totals row. The running totals are set back to zero at the end, whatever path
		/// ran.
		/// </summary>
		private async Task getReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr,
			ArrivalDepartStruct pArrivalDepartStruct, int pGroupFolio, bool pGeneralReport, bool pAddTotal = false)
		{
			var found = false;

            if(pGroupFolio > 0)
            {
                // pWhereStr is passed as both filters. The group queries use only the second,
                // pWhereStrForResStatus.
                var tempTable = await GetDataTableForRoomingReport(pArrivalDepartStruct, pGroupFolio, true, pWhereStr, pOrderByStr, pDate1, pDate2, false, pWhereStr);
                foreach (DataRow dr in tempTable.Rows)
                {
                    await MapTomExcelView(mExcelView, dr, pArrivalDepartStruct, pDate1, pDate2, pGroupFolio < 0, pGroupFolio);
                }
			}
            

			if (pGroupFolio == 0) 
			{
                // The section filter is used to find the groups with reservations in this section.
                // Their rows come first in the section.
                List<GroupReservationsForGeneralReport> GroupReservationIDs = await GetGroupReservationsIDAndChargeMaster(pDate1, pWhereStr, pGroupFolio);

                foreach (var TempObj in GroupReservationIDs)
                {
                    // Sets the ChargeMaster flag on the parameter, which makes
                    // GetDataTableForRoomingReport pick the matching group query.
                    pArrivalDepartStruct.ChargeMaster = TempObj.ChargeMaster;
                    var tempTable = await GetDataTableForRoomingReport(pArrivalDepartStruct, TempObj.GroupReservationID, true, pWhereStr, pOrderByStr, pDate1, pDate2, true, pWhereStr);

                    foreach (DataRow dr in tempTable.Rows)
                    {
                        await MapTomExcelView(mExcelView, dr, pArrivalDepartStruct, pDate1, pDate2, TempObj.GroupReservationID < 0, TempObj.GroupReservationID);
                    }
                }

                // Non-group reservations come after the group rows. This is the only query here
                // that uses pOrderByStr, and no status filter is passed for it.
                var data = await GetDataTableForRoomingReport(pArrivalDepartStruct, pGroupFolio, false, pWhereStr, pOrderByStr, pDate1, pDate2, true);
                foreach (DataRow dr in data.Rows)
				{
					// found and pAddTotal become true only when there is at least one non-group
					// row. A section that has only group rows therefore gets no totals row, though
					// its counts still go into the sums that are cleared below.
					found = true;
                    await MapTomExcelView(mExcelView, dr, pArrivalDepartStruct, pDate1, pDate2, true, pGroupFolio);
					pAddTotal = true;
				}
			}
			

			// The totals go into lastRow, the row just after the last reservation, which is where
			// mRow points. mRow then moves past the totals row.
			if (found & pAddTotal)
			{
				mExcelView.setRowFontBold(lastRow);
				mExcelView.setCellValue(lastRow, lastCol - 2, "Totals:");
				mExcelView.setCellValue(lastRow, lastCol - 1, tmpNights);
				mExcelView.setCellValue(lastRow, lastCol, tmpAdults);
				mExcelView.setCellValue(lastRow, lastCol + 1, tmpChildren);
				mRow++;
			}

            // A single-group report always writes the totals row.
            if(pGroupFolio > 0)
            {
				mExcelView.setRowFontBold(lastRow);
				mExcelView.setCellValue(lastRow, lastCol - 2, "Totals:");
				mExcelView.setCellValue(lastRow, lastCol - 1, tmpNights);
				mExcelView.setCellValue(lastRow, lastCol, tmpAdults);
				mExcelView.setCellValue(lastRow, lastCol + 1, tmpChildren);
				mRow++;
			}
            

			// Clears the sums so the next section starts counting from zero.
			tmpAdults = 0;
			tmpChildren = 0;
			tmpNights = 0;
		}

        /// <summary>
        /// Scans the cached rate names for a matching ID. An ID of 0 or below, or an ID with no
        /// match, gives "Unspecified".
        /// </summary>
        private string getRateName(int pRateNameID)
        {
            if (pRateNameID <= 0)
                return "Unspecified";

            foreach (SdhRateNameModel rateName in SdlCache.RateNames)
            {
                if (rateName.RateNameID == pRateNameID)
                    return rateName.Name;
            }
            return "Unspecified";
        }

        /// <summary>
        /// Holds one row from GetGroupReservationsIDAndChargeMaster. getReservations uses it to
        /// pick the group query for that group.
        /// </summary>
        private class GroupReservationsForGeneralReport
        {
            public int GroupReservationID { get; set; }
            public bool ChargeMaster { get; set; }
        }
    }
}
