/*
 * Builds a one-day rooming list spreadsheet and returns it as a report model. The entry method
 * fixes the report date, creates a fresh sheet wrapper, runs the section methods and converts the
 * sheet, adding a title and description lines. The stay-over, departure and arrival sections each
 * build their own date filter, write a title and a shared 23-column header, and pass the filter to
 * one query method that writes a block of reservation rows. A last section lists unreserved
 * products. Every section moves one shared row and column cursor, so the order in which sections
 * run decides where each block lands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Threading.Tasks;

using DatabaseHandlers;

using ClosedXML.Excel;


using BelraBex;

using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using Infrastructure.Common.Models;


namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Holds per-run state in fields: the sheet, the write cursor, the report date and the totals
    /// counters. The entry method resets the sheet and cursor on each call.
    /// </summary>
    public class RoomingListCustom2
    {
        private List<string> mStayColumns = new List<string>();

        private List<string> mArriveColumns = new List<string>();

        private List<string> mDepartColumns = new List<string>();



        /// <summary>
        /// Sheet wrapper that every section writes into. It is replaced at the start of each report
        /// run.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Shared write cursor, 1-based. Each method reads it as the starting point left by the
        /// previous one and leaves it where the next block should begin.
        /// </summary>
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;

        private int mealAdults;

        /// <summary>
        /// Counters reset at the start of each query block and written into that block's totals
        /// row.
        /// </summary>
        private int tmpNights;
        private int tmpAdults;
        private int tmpChildren;

        /// <summary>
        /// Row and column anchor for the totals row that is written after a block with at least one
        /// reservation.
        /// </summary>
        private int lastRow;
        private int lastCol;




        /// <summary>
        /// Sets the report date, starts the cursor at row 1, column 1, and builds the sheet. It
        /// then hands the sheet to the converter with the title, the description lines, and the
        /// report date as both range ends.
        /// </summary>
        public async Task<ReportModel> RoomingListCustom2Report(DateTime pStartDate)
        {
            mStartDate = pStartDate;
            mEndDate = pStartDate;
            List<string> description = new List<string>();
            String header = "Rooming List";

            description.Add("This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date.");
            description.Add("The Linen Date Change column will display every 2nd day after arrival remaining after the report start date.");
            description.Add("Staff Member, Housekeeping Checklist and Maintenance are used as custom user input fields and will always be blank by default.");

            mCol = 1;
            mRow = 1;
            mExcelView = new ClosedXML("Rooming List");

            // Passes false, so the section methods treat the columns as standard and write their
            // section titles where the venue rules allow.
            await DailyReservations(false);

            // Only runs after every section has awaited or waited on its queries, so the sheet is
            // complete before it is converted.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }


        /// <summary>
        /// This report lists the Stay Overs, Arrivals and Departures of the 
        /// report date and, for most venues, the Available Products. 
        /// </summary>
        /// <param name="customheaders">True if user defined custom columns otherwise false</param>
        private async Task DailyReservations(Boolean customheaders)
        {
            int topRow = 0;
            string whereStr = "";
            string orderByStr = "";
            int staytopRow = 0;

            // For the two venue IDs checked here, departures come before arrivals, and there is no
            // available-products section and no page fitting or margins. Any other venue gets stay
            // overs, arrivals, departures, available products, then page setup. Because all
            // sections share the cursor, reordering these calls moves the blocks on the sheet.
            if ((SdlCache.ActiveVenue.VenueID == 17290) || (SdlCache.ActiveVenue.VenueID == 15891))
            {
                DailyRoomingList(whereStr, orderByStr, customheaders, ref staytopRow);
                await DailyDepartures(whereStr, orderByStr, customheaders, topRow, staytopRow);
                DailyArrivals(whereStr, orderByStr, customheaders, ref topRow);
            }
            else
            {
                DailyRoomingList(whereStr, orderByStr, customheaders, ref staytopRow);
                DailyArrivals(whereStr, orderByStr, customheaders, ref topRow);
                await DailyDepartures(whereStr, orderByStr, customheaders, topRow, staytopRow);
                await DailyAvailRooms();

                // Page setup runs last so it covers every row the sections have written.
                mExcelView.FitToPagesWide();
                mExcelView.SetMargins(1.0, 0, 0, 0);
            }
        }

        /// <summary>
        /// This function generates the summary report of all stay overs for a single day of the rooming list custom
        /// </summary>
        /// <param name="pWhereStr">Where string, set within this function</param>
        /// <param name="pOrderByStr">Order by string, set within this function</param>        
        /// <param name="pCustomheaders">True if user defined custom columns otherwise false</param>        
        private void DailyRoomingList(string pWhereStr, string pOrderByStr, Boolean pCustomheaders, ref int pStayRow)
        {
            // Both parameters hold the report day, so this keeps reservations that arrived before
            // that day and depart after it. A guest arriving on day 10 and departing on day 13 is
            // a stay-over on days 11 and 12. They are not one on day 10, which the last condition
            // excludes, or on day 13, which the strict departure test excludes.
            pWhereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() + " AND SdReservations.DateArrival<>@Date1";
            // Rows come out grouped by arrival date, then by each product's display sequence.
            pOrderByStr = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";

            //This logic is venue specific. Please do not remove
            if (SdlCache.ActiveVenue.VenueID != 15891)
            {
                // For this one venue the block starts directly with its header row, with no "Stay
                // Overs" title row.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Stay Overs");
                mRow++;
            }

            printHouseListHeader();

            // Blocks until the query task finishes, so the cursor already points below the written
            // rows when the spacer row is added.
            getReservations(mStartDate, mEndDate, true, pWhereStr, pOrderByStr).Wait();
            // Leaves one blank spacer row between sections, except for the two venue IDs that also
            // change the section order.
            if (SdlCache.ActiveVenue.VenueID != 17290 && SdlCache.ActiveVenue.VenueID != 15891)
            {
                mRow++;
            }

            mCol = 1;
        }

        /// <summary>
        /// This function writes the column header row of a rooming list section
        /// </summary>
        private void printHouseListHeader()
        {
            // Registers the row as a column-header row and makes it bold. Then it writes 23
            // captions from the current column rightwards, so the caller must have the column
            // cursor at 1.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            // Products
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Adults");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 5);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Nights");

            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Remarks");

            // Wrapping is turned on for the header row before the long "Linen Date Change" caption
            // is written into it.
            mExcelView.setRowWrapText(mRow);
            mExcelView.setColWidth(mCol, 21);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Linen Date Change");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Staff Member");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Housekeeping Checklist");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Maintenance");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Phone columns use the wrapper's text format call, which keeps number-like values
            // from being shown as numbers.
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Mobile");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Home Phone");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Car Reg1. No.");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 5);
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

            // Moves the cursor to the first data row below the header. The column cursor is left
            // past the last caption, and the query method resets it to 1.
            mRow++;
        }


        /// <summary>
        /// This function fills the excel file with reservations matching a where string
        /// </summary>
        /// <param name="pDate1">First date for the where string</param>
        /// <param name="pDate2">Second date for the where string</param>
        /// <param name="pIsActive">Active reservations if true, inactive reservations if false</param>
        /// <param name="pWhereStr">Where string of the calling section</param>
        /// <param name="pOrderByStr">Order by string of the calling section</param>
        private async Task getReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr)
        {
            // Becomes true once at least one row is returned; only then is a totals row written.
            Boolean found = false;

            // Counters and the column cursor are reset for each call, so each section's block
            // starts at column 1 with fresh totals.
            tmpNights = 0;
            mCol = 1;

            tmpAdults = tmpChildren = 0;

            // The base filter keeps reservations with the requested active flag, that are not
            // no-shows, belong to the active venue, are not cancelled and have a product. The
            // caller's filter and ordering are appended verbatim, so they must start with " AND"
            // and " Order By". Result columns are read by position below (0, 1, 3, 4, 5, 20), so
            // adding or reordering selected columns shifts those indexes. Column 20 holds the
            // conference reservation's remarks for conference-room bookings and the reservation's
            // own remarks otherwise.
            string sql = "" +
                  "SELECT SdReservations.ReservationID,SdReservations.ProductID,SdReservations.ContactID,SdReservations.DateArrival,SdReservations.DateDepart," +
                         "SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3," +
                         "CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE SdReservations.StartTime END,CASE WHEN Is24Hours=" +
                         DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE SdReservations.EndTime END," +
                         "SdReservations.RateNameID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.GroupName," +
                         "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID) )AS Country, " +
                         "SdReservations.UserField1," +
                         "(SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID)," +
                         "SdReservations.UserField3," +
                         "(Select TOP 1 Postings from SdlProducts WITH (NOLOCK) where SdlProducts.ProductID = SdReservations.ProductID)," +
                         "(case when IsConfRoom = 1 then" +
                         "(select remarks from SdReservations R1 where R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else Remarks end)," +
                         "BalanceGuest AS gbalance,BalanceCompany AS cbalance," +

                         "(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp," +
                         "(SELECT TOP 1 SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus, " +
                         "(SELECT TOP 1 Name FROM SdlMarketCategories WITH (NOLOCK) WHERE SdlMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat," +

                         "(SELECT TOP 1 reason.Description FROM SdlReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason," +
                        "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +
                        "(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(false) + " OR NoShow =" + DatabaseHandler.SQLBoolean(true) + ")), " +
                        "SdReservations.DateCreated, " +
                        "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +
                        " (SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +

                        " (Select Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID), " +
                        "(Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID) " +


                         "FROM SdReservations WITH (NOLOCK) " +
                         " LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID " +

                         " WHERE " +
                         " SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) +
                         " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                         " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID +
                         " AND SdReservations.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() +
                         " AND SdReservations.ProductID IS NOT NULL" +
                         pWhereStr + pOrderByStr;

            // Both parameters are bound to the date part only, midnight of the day, and that is
            // what the callers' day comparisons are built on.
            List<DBParam> param = new List<DBParam>();

            DBParam P = new DBParam();
            P.Name = "@Date1";
            P.DBType = DbType.DateTime;
            P.Value = pDate1.Date;
            param.Add(P);

            P = new DBParam();
            P.Name = "@Date2";
            P.DBType = DbType.DateTime;
            P.Value = pDate2.Date;
            param.Add(P);

            // Runs the query with both date parameters. Each returned row becomes one reservation
            // entry starting at the current cursor row.
            DataTable T = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, param));

            foreach (DataRow R in T.Rows)
            {
                found = true;

                // Reservation ID from column 0; it is used to fetch the guest names.
                int reservationId = DBUtils.SQLObjectGetId(R[0]);

                mExcelView.setRowWrapText(mRow);
                // Column 1 shows the product name looked up from the product ID in result column
                // 1.
                mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductName(DBUtils.SQLObjectGetId(R[1])));

                // Guest names go down column 2, one row per contact, starting at the reservation's
                // first row. The other fields stay on that first row.
                int tmpRow = mRow;
                foreach (GuestInfo S in await SdhReservation.GetContactsArray(reservationId))
                {
                    mExcelView.setCellValue(tmpRow, mCol, S.Name);
                    tmpRow++;
                }
                mCol++;

                // Records the row just below the last guest, so the next reservation starts
                // beneath all of this one's guest names.
                Int32 tmpRow2 = tmpRow;

                // Adults count from result column 5, converted to a 16-bit integer.
                mExcelView.setCellValue(mRow, mCol, Convert.ToInt16(R[5]));
                mCol++;

                // Arrival and departure dates are written as day/month/year strings, not as date
                // values.
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(R[3]).ToString("dd/MM/yyyy"));
                mCol++;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(R[4]).ToString("dd/MM/yyyy"));
                mCol++;

                // Whole days between the two date parts, ignoring times. Arriving on day 10 and
                // departing on day 13 gives 3.
                int nights = (DBUtils.SQLObjectGetDateTime(R[4]).Date - DBUtils.SQLObjectGetDateTime(R[3]).Date).Days;
                mExcelView.setCellValue(mRow, mCol, nights);
                mCol++;

                // Remarks from result column 20, trimmed.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(R[20]).Trim());

                // Format Linen Date Change Column
                Int32 i = 0;
                String linenDateChangeStr = "";
                DateTime arrivalDate = DBUtils.SQLObjectGetDateTime(R[3]);
                DateTime departureDate = DBUtils.SQLObjectGetDateTime(R[4]);

                // Collects at most two linen-change dates, on every second day after arrival, that
                // fall strictly before departure and strictly after the report day. Example:
                // arrival day A, departure A+7, report day A+2. Step 2 gives A+2, which is not
                // after the report day, so it is skipped. Step 4 gives A+4, which is kept. Step 6
                // gives A+6, which is kept, and the loop stops at two.
                for (int chngeDate = 1; chngeDate <= nights; chngeDate++)
                {
                    if (chngeDate % 2 == 0)
                    {
                        if (arrivalDate.AddDays(chngeDate).Date < departureDate.Date)
                        {
                            if (arrivalDate.AddDays(chngeDate).Date > mStartDate.Date)
                            {
                                i++;
                                linenDateChangeStr += "," + arrivalDate.AddDays(chngeDate).ToString("dd/MM/yyyy");
                                if (i == 2) { break; }
                            }
                        }
                    }
                }

                // Each date is added with a leading comma, so the first character is dropped. A
                // stay with no qualifying date leaves the cell empty.
                if (!String.IsNullOrEmpty(linenDateChangeStr))
                {
                    mExcelView.setCellValue(mRow, mCol, linenDateChangeStr.Substring(1));
                }
                mCol++;

                //Back to the top
                mRow = tmpRow2;

                // Column cursor returns to 1 for the next reservation row.
                mCol = 1;
            }

            // Writes the bold "Totals:" label and the three counters across four adjacent cells at
            // the totals anchor. It then advances the cursor one row.
            if (found)
            {
                mExcelView.setRowFontBold(lastRow);
                mExcelView.setCellValue(lastRow, (lastCol - 2), "Totals:");
                mExcelView.setCellValue(lastRow, (lastCol - 1), tmpNights);
                mExcelView.setCellValue(lastRow, (lastCol), tmpAdults);
                mExcelView.setCellValue(lastRow, (lastCol + 1), tmpChildren);
                mRow++;
            }
        }

        /// <summary>
        /// This function generates the summary report of all departures for a user selected range
        /// </summary>
        /// <param name="pWhereStr">Where string, set within this function</param>
        /// <param name="pOrderByStr">Order by string, set within this function</param>        
        /// <param name="pCustomheaders">True if user defined custom columns otherwise false</param>        
        private async Task DailyDepartures(String pWhereStr, String pOrderByStr, Boolean pCustomheaders, int pTopRow, int pStayRow)
        {

            // Keeps reservations whose departure date is the report day.
            pWhereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString();
            pOrderByStr = " Order By SdReservations.DateDepart,SdlProducts.DispSequence";

            // The row is made bold even when no title is written into it, because the header row
            // is then written on that same row.
            mExcelView.setRowFontBold(mRow);
            // Only venues outside the two special IDs get the "Departures" title and, after the
            // block, a spacer row.
            if (SdlCache.ActiveVenue.VenueID != 17290 && SdlCache.ActiveVenue.VenueID != 15891)
            {
                mExcelView.setCellValue(mRow, mCol, "Departures");
                mRow++;
            }

            printHouseListHeader();

            // Awaited rather than blocked on, unlike the stay-over and arrival sections. Either
            // way the cursor is final before the spacer row is added.
            await getReservations(mStartDate, mEndDate, true, pWhereStr, pOrderByStr);
            if (SdlCache.ActiveVenue.VenueID != 17290 && SdlCache.ActiveVenue.VenueID != 15891)
            {
                mRow++;
            }
            mCol = 1;
        }

        /// <summary>
        /// This function generates the summary report of all arrivals for a user selected range
        /// </summary>
        /// <param name="pWhereStr">Where string, set within this function</param>
        /// <param name="pOrderByStr">Order by string, set within this function</param>        
        /// <param name="pCustomheaders">True if user defined custom columns otherwise false</param>        
        private void DailyArrivals(String pWhereStr, String pOrderByStr, Boolean pCustomheaders, ref int pTopRow)
        {
            // Keeps reservations whose arrival date is the report day.
            pWhereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2" +
                      " AND SdReservations.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString();
            pOrderByStr = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";

            // The entry path passes false, so the title logic always runs there. With true, only
            // the header row would be written.
            if (!pCustomheaders)
            {
                mExcelView.setRowFontBold(mRow);
                if (SdlCache.ActiveVenue.VenueID != 17290 && SdlCache.ActiveVenue.VenueID != 15891)
                {
                    mExcelView.setCellValue(mRow, mCol, "Arrivals");
                    mRow++;
                }
            }

            printHouseListHeader();
            getReservations(mStartDate, mEndDate, true, pWhereStr, pOrderByStr).Wait();
            // Adds a spacer row after arrivals for every venue, unlike the other two sections.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes a merged "Available Products" title, then one row per product that has no
        /// reservation in the one-day window starting on the report day. A product is listed only
        /// if it is active and not of a non-accommodation type.
        /// </summary>
        private async Task DailyAvailRooms()
        {
            List<AvailableProductType> products = new List<AvailableProductType>();
            mExcelView.setRowFontBold(mRow);
            // Columns 1 and 2 are merged on the title row and on each product row, so names can
            // span both columns.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Available Products");
            mRow++;

            // A null result leaves the section with only its title row.
            if ((products = await SdlVenueInfo.GetReservationsOnAllProducts(mStartDate, mEndDate.AddDays(1), "", "", -1, "")) != null)
            {
                for (int i = 0; i < products.Count; i++)
                {
                    // Entries with an empty or null product ID list are skipped; only the first ID
                    // in each list is looked up.
                    if (!SdlCache.ListIsNullOrEmpty(products[i].ProductID))
                    {
                        // A count of zero is what marks a product as available here.
                        if (products[i].Count == 0)
                        {
                            var prod = SdhProduct.GetProduct(products[i].ProductID[0]);

                            if (!(SdhProductType.IsTypeNonAccommodation(prod.ProductTypeID)) && prod.IsActive == true)
                            {
                                mCol = 1;
                                mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                                // The text written is the description from the cache's product
                                // list at the same index as the result entry, not from the product
                                // looked up above.
                                mExcelView.setCellValue(mRow, mCol, SdlCache.Products[i].Description);
                                mRow++;
                            }
                        }
                    }
                }
            }
        }
    }
}
