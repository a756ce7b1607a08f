/*
 * Builds a spreadsheet of reservations that arrive or depart within a date range, then converts it
 * into a ReportModel. ArrivalsDeparturesCustomReport drives the work. For each section it asks
 * for, it writes a bold title, calls printHouseListHeader for the column headings, then calls
 * getReservations, which runs one SQL query and writes one row per reservation. All three methods
 * share the Excel view and the mRow/mCol cursor, and each leaves the cursor at column 1 of the
 * next free row, so they must run in that order. Adult and child totals pass from getReservations
 * back to the caller through instance fields.
 */
using ClosedXML.Excel;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// All report state lives in instance fields that each run resets or overwrites, so two reports
    /// running at once on one instance would write into the same sheet and cursor.
    /// </summary>
    public class ArrivalsDeparturesCustom
    {
        /// <summary>
        /// getReservations zeroes these counters at the start of each call and adds to them per
        /// row, and the caller reads tmpAdults and tmpChildren after the await to write each
        /// section's totals line.
        /// </summary>
        private int tmpNights, tmpAdults, tmpChildren;

        /// <summary>
        /// Created fresh by each report run and written to by all three methods through the shared
        /// cursor below.
        /// </summary>
        private ClosedXML mExcelView;        //The Excel View
        /// <summary>
        /// Shared write cursor, 1-based. The helper methods move it forward and leave mCol at 1
        /// when they finish, so the next writer starts at the left edge.
        /// </summary>
        private int mCol, mRow;        //The current row and column in the Excel View
        private int lastRow;
        private int lastCol;
        /// <summary>
        /// Each true flag adds one section. With both true, Arrivals comes first and Departures
        /// follows on the same sheet, each with its own headings and totals. With both false, only
        /// the header and description reach the converter. pResStatus narrows each section with an
        /// extra status filter.
        /// </summary>
        public async Task<ReportModel> ArrivalsDeparturesCustomReport(DateTime pStartDate, DateTime pEndDate, bool pResStatus, bool pArrivals, bool pDepartures)
        {
            var description = new List<string>();
            var header = "Arrivals and Departures (Custom)";
            description.Add("This report generates a list of all reservations where the arrival or departure date falls on or between the user specified time period.");
            description.Add("If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.");
            description.Add("User is given the option of displaying further additional columns.");

            // A new view per call, so a second run on the same instance does not append to the
            // previous sheet.
            mExcelView = new ClosedXML("Arrivals and Departures (Custom)");
            string mWhereStr = "";        //The part of the SQL string that holds the selection criteria 
            string mOrderByStr = "";          //The part of the SQL string that holds the OrderBy and GroupBy information
            mRow = 1;
            // Writing starts on row 2, so this class never writes to row 1.
            mRow++;
            mCol = 1;
            if (pArrivals)
            {
                // Each filter string starts with " AND" because getReservations appends it
                // directly after its own fixed WHERE conditions. @Date1 and @Date2 are bound there
                // to the start and end dates.
                mWhereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" + 5;
                if (pResStatus)
                    mWhereStr += " AND SdReservations.ReservationStatusID<" + 2;
                // SQL Server requires every non-aggregated column used in the select list to
                // appear in GROUP BY, which is why columns read only inside CASE or subqueries
                // (Is24Hours, ETA, Conf_ReservationID, IsConfRoom) are listed. Because
                // ReservationID is part of the grouping, each reservation still yields its own
                // row. Rows come back ordered by arrival date, then by departure date.
                mOrderByStr = " Group by SdReservations.GroupName,SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.ProductID, SdReservations.ContactID, SdReservations.ReservationID, SdReservations.Adults  " +
                                ", SdReservations.Child1, SdReservations.Child2, SdReservations.Child3, SdReservations.StartTime, SdReservations.ETA, SdReservations.Is24Hours, SdReservations.ETD, SdReservations.EndTime  " +
                                ", SdReservations.RateNameID, SdReservations.Other_AccountID,SdReservations.Agent_AccountID  , SdReservations.UserField1, SdReservations.ReservationText3ID, SdReservations.UserField3" +
                                ",SdReservations.Remarks,SdReservations.BalanceGuest,SdReservations.BalanceCompany,SdReservations.Responsible_UserID  , SdReservations.ReservationStatusID" +
                                ",SdReservations.MarketCategoryID,SdReservations.ReservationReasonID,SdReservations.DateCreated,SdReservations.Conf_ReservationID,SdReservations.IsConfRoom" +
                            "  Order By SdReservations.DateArrival ASC, SdReservations.DateDepart ASC";
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Arrivals");
                mRow++;

                //print the headings of the House List  
                printHouseListHeader();
                // Passing true restricts the query to reservations flagged active.
                await getReservations(pStartDate, pEndDate, true, mWhereStr, mOrderByStr);
                // When rows were found, getReservations advances the cursor one extra row, and
                // this step takes it back so the totals sit directly under the last reservation.
                mRow--;
                mExcelView.setRowFontBold(mRow);
                // Columns 5, 6 and 7 are Mobile, Adults and Children in the heading layout, so the
                // label lands in the Mobile column and the sums line up under their headings.
                mExcelView.setCellValue(mRow, 5, "Totals");
                mExcelView.setCellValue(mRow, 6, tmpAdults);
                mExcelView.setCellValue(mRow, 7, tmpChildren);
                mRow++;
                // Resets the cursor so the Departures title and headings start at the left edge.
                mCol = 1;
            }
            if (pDepartures)
            {
                // Same shape as the arrivals filter, but tested against DateDepart, so a
                // reservation that both arrives and departs in the range appears in both sections.
                mWhereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + 5;
                if (pResStatus)
                    mWhereStr += " AND SdReservations.ReservationStatusID=" + 2;
                mOrderByStr = " Group by SdReservations.GroupName,SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.ProductID, SdReservations.ContactID, SdReservations.ReservationID, SdReservations.Adults  " +
                              ", SdReservations.Child1, SdReservations.Child2, SdReservations.Child3, SdReservations.StartTime, SdReservations.ETA, SdReservations.Is24Hours, SdReservations.ETD, SdReservations.EndTime  " +
                              ",SdReservations.RateNameID, SdReservations.Other_AccountID,SdReservations.Agent_AccountID  , SdReservations.UserField1, SdReservations.ReservationText3ID, SdReservations.UserField3" +
                              ",SdReservations.Remarks,SdReservations.BalanceGuest,SdReservations.BalanceCompany,SdReservations.Responsible_UserID  , SdReservations.ReservationStatusID" +
                              ",SdReservations.MarketCategoryID,SdReservations.ReservationReasonID,SdReservations.DateCreated,SdReservations.Conf_ReservationID,SdReservations.IsConfRoom" +
                            "  Order By SdReservations.DateArrival ASC, SdReservations.DateDepart ASC";
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Departures");
                mRow++;

                //print the headings of the House List  
                printHouseListHeader();
                // Overwrites tmpAdults and tmpChildren, which is why the arrivals totals had to be
                // written out before this call.
                await getReservations(pStartDate, pEndDate, true, mWhereStr, mOrderByStr);        //Print all the active reservations, 
                mRow--;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, "Totals");
                mExcelView.setCellValue(mRow, 6, tmpAdults);
                mExcelView.setCellValue(mRow, 7, tmpChildren);
                mRow++;
                mCol = 1;
            }

            // The start and end dates are passed along unchanged for the converter to use
            // alongside the header and description.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
        /// <summary>
        /// Writes 11 headings across one row starting at mCol, which the caller has left at 1.
        /// Before each heading it sets the whole column's width, 8-point font, alignment and number
        /// format, so the data rows below pick up that styling. A second section repeats the same
        /// settings on the same columns. It finishes with the cursor at column 1 of the following
        /// row.
        /// </summary>
        private void printHouseListHeader()
        {
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Column formatting is applied before the heading text because setCellValue with
            // mCol++ moves on to the next column.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // In Excel, "@" is the Text number format, so values in these columns are shown as
            // entered rather than converted to numbers or dates.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Product");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Mobile");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Adults");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Children");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Group Name");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            // The heading for column 9 comes from the active venue's configured ReservationText4
            // label. getReservations fills this column with UserField3 (ordinal 18).
            mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ReservationText4);
            mExcelView.setColWidth(mCol, 70);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Remarks");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            // Column 11's heading is the venue's ReservationText1 label, while getReservations
            // fills this column with the market category name (ordinal 33).
            mExcelView.setCellValue(mRow, mCol++, BelraBex.SdlCache.ActiveVenue.ReservationText1);
            mRow++;
            mCol = 1;
        }
        /// <summary>
        /// Get the reservations and print them on the house list.  
        /// </summary>
        /// <param name="pDate1">Date start</param>
        /// <param name="pDate2">Date end</param>
        /// <param name="pIsActive">Whether the reservation needs to be active or not</param>
        /// <param name="pWhereStr">The where sql Condition</param>
        /// <param name="pOrderByStr">How the list should be ordered</param>
        private async Task getReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr)
        {
            // Becomes true on the first returned row, so the block after the loop runs only for a
            // non-empty result.
            bool found = false;
            tmpNights = 0;
            mCol = 1;
            tmpAdults = tmpChildren = 0;
            // Columns are read back by ordinal, not by name, so the numbered trailing comments are
            // the contract with the row-printing code below. Inserting or reordering a select item
            // shifts every later index. Only ordinals 3 to 8, 14, 18, 20 and 30 to 33 are written
            // to the sheet; the rest are fetched but not printed. Shared tables are named through
            // GetSharedTableName, while the other tables are named directly.
            string mSqlStr = "SELECT SdReservations.ReservationID" +                              //0 The ID of the reservation
                                   ",SdReservations.ProductID" +                                  //1 The product the reservation is for
                                   ",SdReservations.ContactID" +                                  //2 The contact who is staying
                                   ",SdReservations.DateArrival" +                                //3 Date Guest is arriving
                                   ",SdReservations.DateDepart" +                                 //4 Date guest is departing
                                   ",SdReservations.Adults" +                                     //5 Number of adults
                                   ",SdReservations.Child1" +                                     //6 How many children
                                   ",SdReservations.Child2" +                                     //7
                                   ",SdReservations.Child3" +                                     //8
                                   ",CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE SdReservations.StartTime END" +  //9 The time the guest plans to be there
                                   ",CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE SdReservations.EndTime END" +   //10 The time the guest plans to leave
                                   ",SdReservations.RateNameID" +                                 //11
                                   ",SdReservations.Other_AccountID" +                            //12
                                   ",SdReservations.Agent_AccountID" +                            //13
                                   ",SdReservations.GroupName" +                                  //14
                                   ",(SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") +
                                       " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " + BelraBex.SdlCache.GetSharedTableName("SdContacts") +
                                       ".CountryID FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID) )AS Country" +   //15 All countries
                                   ", SdReservations.UserField1" +                                   //16
                                   ",(SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID)" +//17
                                   ",SdReservations.UserField3" +                                   //18
                                   ",(Select TOP 1 Postings from SdlProducts WITH (NOLOCK) where SdlProducts.ProductID = SdReservations.ProductID)" +//19
                                   ",(case when IsConfRoom = 1 then(select remarks from SdReservations R1 where R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else Remarks end)" + //20
                                   ",BalanceGuest AS gbalance" +                                    //21
                                   ",BalanceCompany AS cbalance" +                                  //22
                                   ",(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp" + //23
                       ",(SELECT TOP 1 SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus" + //24
                       ", (SELECT TOP 1 Name FROM SdlMarketCategories WITH (NOLOCK) WHERE SdlMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat" + //25
                       ",(SELECT TOP 1 reason.Description FROM SdlReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason" + //26
                       ",(SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID)" + //27
                       ", (SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " OR NoShow =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "))" +//28
                       ", SdReservations.DateCreated" +                                 //29
                       ", (SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID)" + //30
                       ",  (SELECT " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID)" +  //31
                       ",  (Select Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID)" + //32
                       ", (Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID)" + //33
                       " FROM SdReservations WITH (NOLOCK) " +
                       " LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID" +
                       " WHERE " +
                       " SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) +
                       " AND SdReservations.NoShow= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                       " AND SdReservations.VenueID= " + BelraBex.SdlCache.ActiveVenue.VenueID +
                       " AND SdReservations.ReservationStatusID<>" + 5 +
                       " AND SdReservations.ProductID IS NOT NULL" + pWhereStr + pOrderByStr;

            // Both bounds are cut to midnight with .Date. For example, a start of 3 March at 14:00
            // becomes 3 March at 00:00, so arrivals dated that day at midnight still match the >=
            // test.
            var parameters = new List<DBParam>()
            {
                new DBParam
                {
                    Name = "@Date1",
                    DBType = DbType.DateTime,
                    Value = pDate1.Date
                },
                new DBParam
                {
                    Name = "@Date2",
                    DBType = DbType.DateTime,
                    Value = pDate2.Date
                }
            };

            // The query runs once, and rows are written in the order the ORDER BY returns them.
            foreach (DataRow rowview in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(mSqlStr, parameters)).Rows)
            {
                found = true;
                //Set values coming from the database into variables
                int mReservationID = BelraBex.DBUtils.SQLObjectGetId(rowview[0]);
                //Print all the data on the house list ..
                mExcelView.setRowWrapText(mRow);
                // The date goes in as text already formatted dd/MM/yyyy, the same pattern set on
                // the column by the heading code.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(rowview[3]).ToString("dd/MM/yyyy"));    //Arrival Date
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(rowview[4]).ToString("dd/MM/yyyy"));    //Departure Date
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(rowview[32]));                        //Product
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(rowview[30]));                        //Guest Name
                // A leading apostrophe is written in front of the mobile number.
                mExcelView.setCellValue(mRow, mCol++, "'" + BelraBex.DBUtils.SQLObjectGetString(rowview[31]));                  //Mobile
                // Convert.ToInt16 throws on DBNull, so a null Adults or Child value stops the
                // whole report instead of counting as zero.
                mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(rowview[5]));                                            //Number of Adults
                // The three child columns are added into one figure. For example, Child1 = 1,
                // Child2 = 2 and Child3 = 0 show as 3.
                mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(rowview[6]) + Convert.ToInt16(rowview[7]) + Convert.ToInt16(rowview[8]));     // Number of children
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(rowview[14]));                        //Group Name
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(rowview[18]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(rowview[20]));                        //Remarks
                // The post-increment moves the cursor down one row after this last cell, ready for
                // the next reservation.
                mExcelView.setCellValue(mRow++, mCol++, BelraBex.DBUtils.SQLObjectGetString(rowview[33]));                        //Marketing Category
                // The adults and children counts are re-read from the row and added to the section
                // totals, using the same sums that were printed in columns 6 and 7.
                tmpAdults += Convert.ToInt16(rowview[5]);
                tmpChildren += Convert.ToInt16(rowview[6]) + Convert.ToInt16(rowview[7]) + Convert.ToInt16(rowview[8]);
                int mTempRow = mRow;
                mCol = 1;
                mRow = mTempRow;
                mCol = 1;
            }
            if (found)
            {
                mExcelView.setRowFontBold(lastRow);
                mExcelView.setCellValue(lastRow, lastCol - 2, "Totals:");
                mExcelView.setCellValue(lastRow, lastCol - 1, tmpNights);
                mExcelView.setCellValue(lastRow, lastCol, tmpAdults);
                mExcelView.setCellValue(lastRow, lastCol + 1, tmpChildren);
                // Moves the cursor down one extra row; the caller's mRow-- after the await relies
                // on this advance.
                mRow++;
            }
        }
    }
}
