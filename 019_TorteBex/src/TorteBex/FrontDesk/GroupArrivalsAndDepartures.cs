/*
 * Builds a spreadsheet report of group reservations that arrive or depart within a date range,
 * then passes it to Converter.ConvertFromExcel to get a ReportModel.
 * GroupArrivalsAndDeparturesReport creates the sheet. For each requested section it writes a bold
 * title row, calls printHouseListHeader for the column headings, then calls getReservations to
 * query the reservations and write one block of rows per reservation, followed by a totals row.
 * All of these write through the shared mExcelView and the mRow/mCol cursor fields, so the header
 * writer and the data writer must place optional columns in the same order. getAccomAmountSum and
 * its SQL builder total accommodation transactions for the optional value columns.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using ExcelAlignment = ClosedXML.Excel.XLDrawingHorizontalAlignment;

using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Keeps its writing cursor and running totals in instance fields rather than per call, so two
    /// report calls running at once on one instance would share the same cursor, sheet and totals.
    /// </summary>
    public class GroupArrivalsAndDepartures
    {
        /// <summary>
        /// Running sum of nights for the section being written. getReservations resets it, and it
        /// is written into that section's totals row.
        /// </summary>
        private int tmpNights = 0;
        /// <summary>
        /// Running sum of adults for the current section, reset together with the children total at
        /// the start of getReservations.
        /// </summary>
        private int tmpAdults = 0;
        /// <summary>
        /// Running sum of children (all three child counts) for the current section.
        /// </summary>
        private int tmpChildren = 0;
        /// <summary>
        /// Sheet being built. Each report call replaces it, and every writer method reads it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based column cursor. Writers advance it after each cell and set it back to 1 at the
        /// end of a row or block.
        /// </summary>
        private int mCol;
        /// <summary>
        /// One-based row cursor pointing at the next row to write.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Row that receives the totals. It is set per reservation to the row just below that
        /// reservation's guest rows, so after the loop it belongs to the last reservation written.
        /// </summary>
        private int lastRow;
        /// <summary>
        /// Column of the Adults value for the last reservation written. The totals row places its
        /// label and sums at offsets from it.
        /// </summary>
        private int lastCol;
        
        /// <summary>
        /// Entry point. pArrival and pDeparture choose which sections appear, always arrivals
        /// first. pCheckResStatus tightens the status filter differently per section, and
        /// pArrivalDepartStruct switches the optional columns on. Both sections use the same date
        /// range and the same ordering. If both section flags are false, only an empty sheet is
        /// converted.
        /// </summary>
        public async Task<ReportModel> GroupArrivalsAndDeparturesReport(DateTime pStartDate, DateTime pEndDate, bool pArrival, bool pDeparture, bool pCheckResStatus, ArrivalDepartStruct pArrivalDepartStruct)
        {
            List<string> description = new List<string>();
            string header = "Group Arrivals and Departures";
            description.Add("This report generates a list of all group reservations and their respective arrival/departure dates.");
            description.Add("It includes all arrivals and departures where the arrival/departure date falls on or between the user specified dates.");
            description.Add("As well as this,the report gives an indication as to how many adults & children arrived and departed between the user specified dates that were in a group booking/reservation.");
            // The date-range note is added only when the Accom Value column is on. That column is
            // the one limited to the report dates; Total Accom uses each reservation's own stay.
            if (pArrivalDepartStruct.AccomVal)
            {
                description.Add("The \"Accom Value\" column includes accommodation values for " + pStartDate.ToString("dd/MM/yyyy") + " to  " + pEndDate.ToString("dd/MM/yyyy"));
            }
            // A new sheet is created per call, so output from an earlier report on this instance
            // does not carry over.
            this.mExcelView = new ClosedXML("Arrivals and Departures");
            string str = "";
            string pOrderByStr = "";
            // Cursor starts at the top-left cell, row 1 and column 1.
            this.mRow = 1;
            this.mCol = 1;
            // Arrivals section: title row, heading row, then the reservation blocks and totals.
            if (pArrival == true)
            {
                // Arrival filter: only reservations linked to a group, arriving on or between the
                // two dates (bound later as @Date1/@Date2), and not cancelled. getReservations
                // appends this string directly after its own WHERE conditions, so it must begin
                // with AND.
                str = " AND SdReservations.Group_ReservationID IS NOT NULL AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString();
                // With pCheckResStatus, arrivals are limited to reservations whose status value is
                // numerically below InHouse.
                if (pCheckResStatus == true)
                    str = str + " AND SdReservations.ReservationStatusID<" + ((int)Infrastructure.Common.Enums.ReservationStatuses.InHouse).ToString();
                // Sorting by group name and then arrival date keeps each group's members next to
                // each other.
                pOrderByStr = " Order By SdReservations.GroupName ASC, SdReservations.DateArrival ASC";
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Arrivals");
                ++this.mRow;
                // The heading row goes directly under the title. printHouseListHeader leaves mRow
                // on the first data row and mCol at 1, which getReservations expects.
                this.printHouseListHeader(pArrivalDepartStruct);
                // pIsActive is passed as true, so only reservations flagged active are listed.
                await this.getReservations(pStartDate, pEndDate, true, str, pOrderByStr, pArrivalDepartStruct);
                // After getReservations has moved past its totals row, this step leaves one blank
                // row before the next section.
                ++this.mRow;
                this.mCol = 1;
            }
            // Departures section, built the same way as arrivals and written below them on the
            // same sheet.
            if (pDeparture == true)
            {
                // Departure filter mirrors the arrival filter but tests DateDepart against the
                // range instead of DateArrival.
                str = " AND SdReservations.Group_ReservationID IS NOT NULL AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString();
                // With pCheckResStatus, departures are limited to reservations whose status equals
                // InHouse, unlike the below-InHouse rule for arrivals.
                if (pCheckResStatus == true)
                    str = str + " AND SdReservations.ReservationStatusID=" + ((int)Infrastructure.Common.Enums.ReservationStatuses.InHouse).ToString();
                // Departures are still ordered by arrival date within each group, not by departure
                // date.
                pOrderByStr = " Order By SdReservations.GroupName ASC, SdReservations.DateArrival ASC";
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Departures");
                ++this.mRow;
                this.printHouseListHeader(pArrivalDepartStruct);
                await this.getReservations(pStartDate, pEndDate, true, str, pOrderByStr, pArrivalDepartStruct);
                ++this.mRow;
                this.mCol = 1;
            }
            // The converter receives the finished sheet together with the header text, the
            // description lines and the report range.
            return Converter.ConvertFromExcel(this.mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Runs one query for a section and writes each reservation as a block. The block's first
        /// row holds the reservation-level values. Guest-level values (name, phones, car
        /// registration, visits and the optional contact fields) run down one row per contact
        /// returned by SdhReservation.GetContactsArray. Column positions come from mCol in the same
        /// order printHouseListHeader used, so adding, removing or moving a column means changing
        /// both methods together.
        /// </summary>
        private async Task getReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr, ArrivalDepartStruct pArrivalDepartStruct)
        {
            // Records whether the query returned any row; the totals row is written only in that
            // case.
            bool found = false;
            // Totals start from zero on every call, so arrivals and departures are summed
            // separately.
            this.tmpNights = 0;
            this.mCol = 1;
            this.tmpAdults = this.tmpChildren = 0;
            // Positional SELECT: rows are read later by index, so the order here fixes each index.
            // 0 is ReservationID, 1 ProductID, 3/4 arrival/departure, 5 Adults, 6–8 child counts,
            // 9/10 ETA/ETD or start/end time by Is24Hours, 11 RateNameID, 12 Other_AccountID, 13
            // Agent_AccountID, 14 GroupName, 16 UserField1, 17 text-3 name, 18 UserField3, 19
            // product Postings, 20 remarks, 21/22 balances, 23 responsible user, 24 status, 25
            // market category, 26 reason. Inserting an expression shifts every later index.
            string sqlSelect = "SELECT SdReservations.ReservationID,SdReservations.ProductID,SdReservations.ContactID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE SdReservations.StartTime END,CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE SdReservations.EndTime END,SdReservations.RateNameID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.GroupName," +
                "(SELECT TOP 1 " + GarletorCache.GetSharedTableName("SlCountries") + ".Name FROM " + GarletorCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) " +
                "WHERE " + GarletorCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) " +
                "WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID) )AS Country, " +
                "SdReservations.UserField1,(SELECT T.Name FROM GarletorReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID),SdReservations.UserField3,(Select TOP 1 Postings from GarletorProducts WITH (NOLOCK) where GarletorProducts.ProductID = SdReservations.ProductID),(case when IsConfRoom = 1 then(select remarks from SdReservations R1 where R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else Remarks end),BalanceGuest AS gbalance,BalanceCompany AS cbalance," +
                "(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) " +
                "FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp," +
                "(SELECT TOP 1 GarletorReservationStatuses.Description " +
                "FROM GarletorReservationStatuses WITH (NOLOCK) WHERE GarletorReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus, " +
                "(SELECT TOP 1 Name FROM GarletorMarketCategories WITH (NOLOCK) WHERE GarletorMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat," +
                "(SELECT TOP 1 reason.Description FROM GarletorReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason," +
                "(SELECT TOP 1 " + GarletorCache.GetSharedTableName("SdContacts") + ".EmailAddress FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +
                "(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(false) + " OR NoShow =" + DatabaseHandler.SQLBoolean(true) + ")), " +
                "SdReservations.DateCreated, " +
                "(SELECT TOP 1 " + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +
                " (SELECT " + GarletorCache.GetSharedTableName("SdContacts") + ".TelNumberCell FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +
                " (Select Name FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdReservations.ProductID), " +
                "(Select MC.Name FROM GarletorMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID) " +
                "FROM SdReservations WITH (NOLOCK) " +
                " LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID" +
                " WHERE  SdReservations.IsActive= " +
                DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() + " AND SdReservations.ProductID IS NOT NULL" + pWhereStr + pOrderByStr;
            // Only the two dates are bound as parameters. Both are cut to their date part, so
            // @Date2 is midnight at the start of the end day.
            List<DBParam> pParams = new List<DBParam>();
            DBParam dbParams1 = new DBParam();
            dbParams1.Name = "@Date1";
            dbParams1.DBType = DbType.DateTime;
            dbParams1.Value = (object)pDate1.Date;
            pParams.Add(dbParams1);
            DBParam dbParams2 = new DBParam();
            dbParams2.Name = "@Date2";
            dbParams2.DBType = DbType.DateTime;
            dbParams2.Value = (object)pDate2.Date;
            pParams.Add(dbParams2);
            // GetDataSet2 runs the query with the parameters, and rows are handled in query order:
            // group name, then arrival date.
            foreach (System.Data.DataRow pSelectRow1 in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlSelect, pParams)).Rows)
            {
                found = true;
                // Index 0, the reservation ID, feeds the Folio cell, the contact lookup and the
                // accommodation sums.
                int id = DBUtils.SQLObjectGetId(pSelectRow1[0]);
                // Wrap text is turned on for the reservation's first row before its cells are
                // filled.
                this.mExcelView.setRowWrapText(this.mRow);
                // Optional leading columns each write at mCol and then post-increment it. A column
                // that is switched off therefore shifts later cells left, just as the header does.
                if (pArrivalDepartStruct.Folio == true)
                {
                    ClosedXML mExcelView1 = this.mExcelView;
                    int mRow1 = this.mRow;
                    int num1 = this.mCol++;
                    int id1 = id;
                    mExcelView1.setCellValue(mRow1, num1, (object)id1);
                }
                if (pArrivalDepartStruct.RoomName == true)
                {
                    ClosedXML mExcelView2 = this.mExcelView;
                    int mRow2 = this.mRow;
                    int num2 = this.mCol++;
                    // The Product column shows the product name for index 1, and the
                    // always-present Description column that follows shows its description.
                    string name = SdhProduct.GetProductName(DBUtils.SQLObjectGetId(pSelectRow1[1]));
                    mExcelView2.setCellValue(mRow2, num2, (object)name);
                }
                // Description is always written. The column after it, called C here, becomes the
                // anchor for the guest block.
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(pSelectRow1[1])));
                ++this.mCol;
                // tmpRow walks down one row per contact while mRow stays on the reservation's
                // first row.
                int tmpRow = this.mRow;
                // Contacts are fetched once per reservation and reused for three passes: guest
                // details, visit counts and the optional contact fields.
                List<GuestInfo> contacts = await SdhReservation.GetContactsArray(id);
                foreach (GuestInfo guestInfo in contacts)
                {
                    // With Guest at column C, each contact's mobile, home phone and first car
                    // registration go to C+2, C+3 and C+4. C+1 is left for Group Name, which only
                    // the reservation's first row gets.
                    this.mExcelView.setCellValue(tmpRow, this.mCol, (object)guestInfo.Name);
                    this.mExcelView.setCellValue(tmpRow, this.mCol + 2, (object)guestInfo.Cell);
                    this.mExcelView.setCellValue(tmpRow, this.mCol + 3, (object)guestInfo.Tel);
                    this.mExcelView.setCellValue(tmpRow, this.mCol + 4, (object)guestInfo.CarReg1No);
                    ++tmpRow;
                }
                // Four increments move mCol from C to C+4, the car registration column, so the
                // cells that follow line up with the header.
                ++this.mCol;
                ++this.mCol;
                ++this.mCol;
                ++this.mCol;
                // After the loop, tmpRow is the row just below the last contact. It marks the end
                // of this block and the start of the next reservation.
                int nextRow = tmpRow;
                // mCol-3 is C+1, the Group Name column. Index 14 holds the group name, trimmed.
                this.mExcelView.setCellValue(this.mRow, this.mCol - 3, (object)DBUtils.SQLObjectGetString(pSelectRow1[14]).Trim());
                // Steps to C+5, the Arrival column, where the arrival date is written as
                // dd/MM/yyyy text.
                ++this.mCol;
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)DBUtils.SQLObjectGetDateTime(pSelectRow1[3]).ToString("dd/MM/yyyy"));
                ++this.mCol;
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)DBUtils.SQLObjectGetDateTime(pSelectRow1[4]).ToString("dd/MM/yyyy"));
                ++this.mCol;
                // Nights counts whole calendar days between the date parts, ignoring times. For
                // example, arriving on the 3rd and departing on the 6th gives 3.
                int num3 = (DBUtils.SQLObjectGetDateTime(pSelectRow1[4]).Date - DBUtils.SQLObjectGetDateTime(pSelectRow1[3]).Date).Days;
                this.tmpNights += num3;
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)num3);
                ++this.mCol;
                // Adults comes from index 5. Convert.ToInt16 throws on DBNull, so this line
                // requires a value.
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Convert.ToInt16(pSelectRow1[5]));
                ++this.mCol;
                // lastRow and lastCol are overwritten for every reservation, so after the loop
                // they refer to the last one. lastCol is the Adults column, C+8 when Guest is at
                // C.
                this.lastRow = tmpRow;
                this.lastCol = this.mCol - 1;
                ClosedXML mExcelView3 = this.mExcelView;
                int mRow3 = this.mRow;
                int num4 = this.mCol++;
                // The Children value is the sum of the three child columns 6–8. For example, 1 + 0
                // + 2 writes 3.
                int num5 = (int)Convert.ToInt16(pSelectRow1[6]) + (int)Convert.ToInt16(pSelectRow1[7]) + (int)Convert.ToInt16(pSelectRow1[8]);
                mExcelView3.setCellValue(mRow3, num4, (object)num5);
                // Adults and children accumulate into the section totals alongside nights.
                this.tmpAdults += Convert.ToInt16(pSelectRow1[5]);
                this.tmpChildren += (int)Convert.ToInt16(pSelectRow1[6]) + (int)Convert.ToInt16(pSelectRow1[7]) + (int)Convert.ToInt16(pSelectRow1[8]);
                ClosedXML mExcelView4 = this.mExcelView;
                int mRow4 = this.mRow;
                int num6 = this.mCol++;
                // Index 26, the reservation reason description, fills the Reason column.
                string reason = DBUtils.SQLObjectGetString(pSelectRow1[26]);
                mExcelView4.setCellValue(mRow4, num6, (object)reason);
                // Second pass restarts at the block's first row and puts each contact's visit
                // count in the Visits column, one row per contact.
                tmpRow = this.mRow;
                foreach (GuestInfo guestInfo in contacts)
                {
                    this.mExcelView.setCellValue(tmpRow, this.mCol, (object)guestInfo.Visits);
                    ++tmpRow;
                }
                // Steps past Visits. From here the optional reservation-level columns follow in
                // the header's order.
                ++this.mCol;
                if (pArrivalDepartStruct.Eta == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // Index 9 holds ETA when the reservation is a 24-hour one and its start time
                    // otherwise. Index 10 follows the same rule for ETD and end time.
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[9]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.Etd == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[10]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.RateSelect == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // Rate name comes from the cached rate list through getRateName, which gives
                    // "Unspecified" for an unknown or non-positive ID.
                    string str = this.getRateName(DBUtils.SQLObjectGetId(pSelectRow1[11]));
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.AccomVal == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // Accom Value sums accommodation transactions for this reservation and its
                    // product, restricted to the report's date range. The where fragment begins
                    // with AND, as getAccomAmountSumSQLStr expects.
                    decimal num8 = await GroupArrivalsAndDepartures.getAccomAmountSum(pDate1, pDate2, " AND SdTransactions.ReservationID = " + DBUtils.SQLObjectGetId(pSelectRow1[0]).ToString() + " AND SdTransactions.ProductID= " + DBUtils.SQLObjectGetId(pSelectRow1[1]).ToString(), true);
                    // Written as a two-decimal string. For example, 1250.5 becomes "1250.50".
                    string mValue = num8.ToString("0.00");
                    mExcelView5.setCellValue(mRow5, num7, (object)mValue);
                }
                if (pArrivalDepartStruct.TotalAccomVal == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    DateTime pDate1_1 = DBUtils.SQLObjectGetDateTime(pSelectRow1[3]);
                    DateTime pDate2_1 = DBUtils.SQLObjectGetDateTime(pSelectRow1[4]);
                    // Total Accom uses the reservation's own arrival and departure dates instead
                    // of the report range, so it covers transactions dated anywhere within the
                    // stay.
                    decimal num8 = await GroupArrivalsAndDepartures.getAccomAmountSum(pDate1_1, pDate2_1, " AND SdTransactions.ReservationID = " + DBUtils.SQLObjectGetId(pSelectRow1[0]).ToString() + " AND SdTransactions.ProductID= " + DBUtils.SQLObjectGetId(pSelectRow1[1]).ToString(), true);
                    string mValue = num8.ToString("0.00");
                    mExcelView5.setCellValue(mRow5, num7, (object)mValue);
                }
                if (pArrivalDepartStruct.BookedBy == true)
                {
                    // An account ID at or below -1 at index 12 is shown as "Guest". Otherwise the
                    // account name is looked up.
                    if (DBUtils.SQLObjectGetId(pSelectRow1[12]) <= -1)
                    {
                        ClosedXML mExcelView5 = this.mExcelView;
                        int mRow5 = this.mRow;
                        int num7 = this.mCol++;
                        string str = "Guest";
                        mExcelView5.setCellValue(mRow5, num7, (object)str);
                    }
                    else
                    {
                        ClosedXML mExcelView5 = this.mExcelView;
                        int mRow5 = this.mRow;
                        int num7 = this.mCol++;
                        // The name lookup is awaited inside the row loop, adding one call for each
                        // reservation that has an account.
                        string name = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(pSelectRow1[12]), (IDatabase)null, (System.Data.Common.DbTransaction)null);
                        mExcelView5.setCellValue(mRow5, num7, (object)name);
                    }
                }
                if (pArrivalDepartStruct.PayResp == true)
                {
                    // Pay Responsibility reads index 13 and uses the same -1 rule as Booked By.
                    if (DBUtils.SQLObjectGetId(pSelectRow1[13]) <= -1)
                    {
                        ClosedXML mExcelView5 = this.mExcelView;
                        int mRow5 = this.mRow;
                        int num7 = this.mCol++;
                        string str = "Guest";
                        mExcelView5.setCellValue(mRow5, num7, (object)str);
                    }
                    else
                    {
                        ClosedXML mExcelView5 = this.mExcelView;
                        int mRow5 = this.mRow;
                        int num7 = this.mCol++;
                        string name = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(pSelectRow1[13]), (IDatabase)null, (System.Data.Common.DbTransaction)null);
                        mExcelView5.setCellValue(mRow5, num7, (object)name);
                    }
                }
                if (pArrivalDepartStruct.ResText1 == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // The first reservation-text column is filled from index 25, the market
                    // category name, while its heading is the venue's ReservationText1 label.
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[25]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.ResText2 == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // The second reservation-text column reads index 16, UserField1.
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[16]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.ResText3 == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // The third reservation-text column reads index 17, the name found through
                    // ReservationText3ID.
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[17]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.TelExtension == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // Tel. Ext. reads index 19, the Postings value of the reservation's product.
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[19]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.RespEmployee == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // Index 23 is the responsible user's first and last name joined by a space,
                    // with a missing part treated as empty.
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[23]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.Status == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // Index 24 is the status description matched on ReservationStatusID.
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[24]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.Remarks == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // Index 20 holds the remarks. When the row is a conference room, they come
                    // from the conference reservation that shares its Conf_ReservationID.
                    string str = DBUtils.SQLObjectGetString(pSelectRow1[20]).Trim();
                    mExcelView5.setCellValue(mRow5, num7, (object)str);
                }
                if (pArrivalDepartStruct.GuestBalance == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // Balances are written as decimals rather than strings, so the currency format
                    // set on the column in the header applies.
                    object obj = (object)DBUtils.SQLObjectGetDecimal(pSelectRow1[21]);
                    mExcelView5.setCellValue(mRow5, num7, obj);
                }
                if (pArrivalDepartStruct.CompanyBalance == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    object obj = (object)DBUtils.SQLObjectGetDecimal(pSelectRow1[22]);
                    mExcelView5.setCellValue(mRow5, num7, obj);
                }
                if (pArrivalDepartStruct.ResText4 == true)
                {
                    ClosedXML mExcelView5 = this.mExcelView;
                    int mRow5 = this.mRow;
                    int num7 = this.mCol++;
                    // The fourth reservation-text column reads index 18, UserField3, and is
                    // written without Trim, unlike the other text columns.
                    string mValue = DBUtils.SQLObjectGetString(pSelectRow1[18]);
                    mExcelView5.setCellValue(mRow5, num7, (object)mValue);
                }
                // Third pass: the optional contact-level fields start again at the block's first
                // row, one row per contact.
                tmpRow = this.mRow;
                foreach (GuestInfo guestInfo in contacts)
                {
                    // Each contact row starts at the same column. Only switched-on fields take a
                    // column, so the order here must match the header's sequence from ContactText1
                    // to ResidentialAdd.
                    int col = this.mCol;
                    if (pArrivalDepartStruct.ContactText1 == true)
                    {
                        this.mExcelView.setCellValue(tmpRow, col, (object)guestInfo.ContactText1);
                        ++col;
                    }
                    if (pArrivalDepartStruct.ContactText2 == true)
                    {
                        this.mExcelView.setCellValue(tmpRow, col, (object)guestInfo.ContactText2);
                        ++col;
                    }
                    if (pArrivalDepartStruct.CarRegNo2 == true)
                    {
                        this.mExcelView.setCellValue(tmpRow, col, (object)guestInfo.CarReg2No);
                        ++col;
                    }
                    if (pArrivalDepartStruct.Nationality == true)
                    {
                        this.mExcelView.setCellValue(tmpRow, col, (object)guestInfo.Nationality);
                        ++col;
                    }
                    if (pArrivalDepartStruct.Email == true)
                    {
                        this.mExcelView.setCellValue(tmpRow, col, (object)guestInfo.Email);
                        ++col;
                    }
                    if (pArrivalDepartStruct.Id == true)
                    {
                        this.mExcelView.setCellValue(tmpRow, col, (object)guestInfo.IDNumber);
                        ++col;
                    }
                    if (pArrivalDepartStruct.Passport == true)
                    {
                        this.mExcelView.setCellValue(tmpRow, col, (object)guestInfo.Passport);
                        ++col;
                    }
                    if (pArrivalDepartStruct.ResidentialAdd == true)
                    {
                        // Address parts that are null or empty are dropped before joining. For
                        // example, only a street and a code give "street | code", and all parts
                        // empty give an empty cell.
                        List<string> list = new List<string>();
                        if (!string.IsNullOrEmpty(guestInfo.AddressHomeAddress))
                            list.Add(guestInfo.AddressHomeAddress);
                        if (!string.IsNullOrEmpty(guestInfo.AddressHomeCity))
                            list.Add(guestInfo.AddressHomeCity);
                        if (!string.IsNullOrEmpty(guestInfo.AddressHomeProv))
                            list.Add(guestInfo.AddressHomeProv);
                        if (!string.IsNullOrEmpty(guestInfo.AddressHomeCode))
                            list.Add(guestInfo.AddressHomeCode);
                        this.mExcelView.setCellValue(tmpRow, col, (object)string.Join(" | ", (IEnumerable<string>)list));
                        ++col;
                    }
                    ++tmpRow;
                }
                // Moves the cursor below this reservation's block and resets the column for the
                // next reservation.
                this.mRow = nextRow;
                this.mCol = 1;
            }
            // The totals row sits at lastRow, below the final reservation's contacts, with the
            // label two columns left of Adults. With Folio and Product off, Adults is column 10,
            // so "Totals:" goes in 8 (Departure), nights in 9, adults in 10 and children in 11.
            if (found)
            {
                this.mExcelView.setRowFontBold(this.lastRow);
                this.mExcelView.setCellValue(this.lastRow, this.lastCol - 2, (object)"Totals:");
                this.mExcelView.setCellValue(this.lastRow, this.lastCol - 1, (object)this.tmpNights);
                this.mExcelView.setCellValue(this.lastRow, this.lastCol, (object)this.tmpAdults);
                this.mExcelView.setCellValue(this.lastRow, this.lastCol + 1, (object)this.tmpChildren);
                // Advances past the totals row, so the caller's extra increment leaves a single
                // blank row.
                ++this.mRow;
            }
        }

        /// <summary>
        /// Resolves a rate name by a linear search of the cached rate names. IDs of zero or less,
        /// and IDs not found in the cache, both return "Unspecified".
        /// </summary>
        private string getRateName(int pRateNameID)
        {
            if (pRateNameID <= 0)
                return "Unspecified";
            foreach (SdhRateNameModel rateName in GarletorCache.RateNames)
            {
                if (rateName.RateNameID == pRateNameID)
                    return rateName.Name;
            }
            return "Unspecified";
        }

        /// <summary>
        /// Writes the bold heading row at mRow. For each column it sets width, font size, alignment
        /// and number format before writing the title. Optional headings appear only when their
        /// flag is on, and their order defines where getReservations must write. Leaves mRow on the
        /// next row and mCol at 1.
        /// </summary>
        private void printHouseListHeader(ArrivalDepartStruct pArrivalDepartStruct)
        {
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.addRowToColumnHeadersRange(this.mRow);
            if (pArrivalDepartStruct.Folio == true)
            {
                // Each heading follows the same steps: set the column's width, font size,
                // alignment and format, then write the title and advance mCol.
                this.mExcelView.setColWidth(this.mCol, 10.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "0");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Folio");
            }
            if (pArrivalDepartStruct.RoomName == true)
            {
                this.mExcelView.setColWidth(this.mCol, 8.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                // "@" is the spreadsheet text format. It is set per column here and for the other
                // "@" columns below.
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Product");
            }
            // Description through Visits are always present. With Folio and Product off, they
            // occupy columns 1 to 13.
            this.mExcelView.setColWidth(this.mCol, 15.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Description");
            this.mExcelView.setColWidth(this.mCol, 20.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Guest");
            this.mExcelView.setColWidth(this.mCol, 20.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormatText(this.mCol);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Group Name");
            this.mExcelView.setColWidth(this.mCol, 20.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormatText(this.mCol);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Mobile");
            this.mExcelView.setColWidth(this.mCol, 20.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormatText(this.mCol);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Home Phone");
            this.mExcelView.setColWidth(this.mCol, 20.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Car Reg1. No.");
            this.mExcelView.setColWidth(this.mCol, 10.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Arrival");
            this.mExcelView.setColWidth(this.mCol, 10.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Departure");
            this.mExcelView.setColWidth(this.mCol, 8.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Center);
            this.mExcelView.setColFormat(this.mCol, "0");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Nights");
            this.mExcelView.setColWidth(this.mCol, 8.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Center);
            this.mExcelView.setColFormat(this.mCol, "0");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Adults");
            this.mExcelView.setColWidth(this.mCol, 8.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Center);
            this.mExcelView.setColFormat(this.mCol, "0");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Children");
            this.mExcelView.setColWidth(this.mCol, 10.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
            this.mExcelView.setColFormatText(this.mCol);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Reason");
            this.mExcelView.setColWidth(this.mCol, 8.0);
            this.mExcelView.setColFontSize(this.mCol, 8.0);
            this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Center);
            this.mExcelView.setColFormatText(this.mCol);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Visits");
            // Optional reservation-level headings start here, in the same order getReservations
            // fills them after the Visits column.
            if (pArrivalDepartStruct.Eta == true)
            {
                this.mExcelView.setColWidth(this.mCol, 5.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormatText(this.mCol);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"ETA");
            }
            if (pArrivalDepartStruct.Etd == true)
            {
                this.mExcelView.setColWidth(this.mCol, 5.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormatText(this.mCol);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"ETD");
            }
            if (pArrivalDepartStruct.RateSelect == true)
            {
                this.mExcelView.setColWidth(this.mCol, 8.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Rate");
            }
            if (pArrivalDepartStruct.AccomVal == true)
            {
                this.mExcelView.setColWidth(this.mCol, 13.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Right);
                // Currency columns take their format string from getCurrencyFormat and are
                // right-aligned.
                this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Accom Value");
            }
            if (pArrivalDepartStruct.TotalAccomVal == true)
            {
                this.mExcelView.setColWidth(this.mCol, 13.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Right);
                this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Total Accom");
            }
            if (pArrivalDepartStruct.BookedBy == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Booked By");
            }
            if (pArrivalDepartStruct.PayResp == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Pay Responsibility");
            }
            if (pArrivalDepartStruct.ResText1 == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                // Reservation-text headings use the active venue's configured labels, so their
                // wording depends on the venue.
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)GarletorCache.ActiveVenue.ReservationText1);
            }
            if (pArrivalDepartStruct.ResText2 == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)GarletorCache.ActiveVenue.ReservationText2);
            }
            if (pArrivalDepartStruct.ResText3 == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)GarletorCache.ActiveVenue.ReservationText3);
            }
            if (pArrivalDepartStruct.TelExtension == true)
            {
                this.mExcelView.setColWidth(this.mCol, 10.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormatText(this.mCol);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Tel. Ext.");
            }
            if (pArrivalDepartStruct.RespEmployee == true)
            {
                this.mExcelView.setColWidth(this.mCol, 15.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Resp. Employee");
            }
            if (pArrivalDepartStruct.Status == true)
            {
                this.mExcelView.setColWidth(this.mCol, 11.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Status");
            }
            if (pArrivalDepartStruct.Remarks == true)
            {
                this.mExcelView.setColWidth(this.mCol, 70.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Remarks");
                // Wrap text on the heading row is turned on only when Remarks is shown.
                this.mExcelView.setRowWrapText(this.mRow);
            }
            if (pArrivalDepartStruct.GuestBalance == true)
            {
                this.mExcelView.setColWidth(this.mCol, 13.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Right);
                this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Guest Balance");
            }
            if (pArrivalDepartStruct.CompanyBalance == true)
            {
                this.mExcelView.setColWidth(this.mCol, 13.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Right);
                this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Comp. Balance");
            }
            if (pArrivalDepartStruct.ResText4 == true)
            {
                this.mExcelView.setColWidth(this.mCol, 13.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)GarletorCache.ActiveVenue.ReservationText4);
            }
            // The contact-level headings from here on come last, because getReservations writes
            // them after every reservation-level column.
            if (pArrivalDepartStruct.ContactText1 == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)GarletorCache.ActiveVenue.ContactText1);
            }
            if (pArrivalDepartStruct.ContactText2 == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)GarletorCache.ActiveVenue.ContactText2);
            }
            if (pArrivalDepartStruct.CarRegNo2 == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Car Reg2. No.");
            }
            if (pArrivalDepartStruct.Nationality == true)
            {
                this.mExcelView.setColWidth(this.mCol, 20.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Nationality");
            }
            if (pArrivalDepartStruct.Email == true)
            {
                this.mExcelView.setColWidth(this.mCol, 25.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormatText(this.mCol);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Email");
            }
            if (pArrivalDepartStruct.Id == true)
            {
                this.mExcelView.setColWidth(this.mCol, 25.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormatText(this.mCol);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"ID Number");
            }
            if (pArrivalDepartStruct.Passport == true)
            {
                this.mExcelView.setColWidth(this.mCol, 25.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormatText(this.mCol);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Passport");
            }
            if (pArrivalDepartStruct.ResidentialAdd == true)
            {
                this.mExcelView.setColWidth(this.mCol, 50.0);
                this.mExcelView.setColFontSize(this.mCol, 8.0);
                this.mExcelView.setColAlignment(this.mCol, ExcelAlignment.Left);
                this.mExcelView.setColFormatText(this.mCol);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Residential Address");
            }
            ++this.mRow;
            this.mCol = 1;
        }

        public static async Task<decimal> getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            decimal amount = 0M;
            string sqlSelect = GroupArrivalsAndDepartures.getAccomAmountSumSQLStr(pStartDate, pEndDate, pWhereStr, pEffectiveDate);
            List<DBParam> pParams = new List<DBParam>();
            DBParam dbParams1 = new DBParam();
            dbParams1.Name = "@StartDate";
            dbParams1.DBType = DbType.DateTime;
            dbParams1.Value = (object)pStartDate.Date;
            pParams.Add(dbParams1);
            DBParam dbParams2 = new DBParam();
            dbParams2.Name = "@EndDate";
            dbParams2.DBType = DbType.DateTime;
            dbParams2.Value = (object)pEndDate.Date;
            pParams.Add(dbParams2);
            foreach (System.Data.DataRow row in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlSelect, pParams)).Rows)
                amount += DBUtils.SQLObjectGetDecimal(row[0]);
            return amount;
        }

        /// <summary>
        /// Builds the accommodation-sum query. Transactions are joined to reservations through
        /// TransferedFrom_ReservationID and limited to non-NonAccommodation product types, product
        /// IDs above 1, uncancelled transactions, the active venue and non-cancelled reservations.
        /// pWhereStr (which must begin with AND) comes next, then an inclusive DateEffective range
        /// whose two parameters the caller binds.
        /// </summary>
        public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            return "SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID  INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID=GarletorProductTypes.ProductTypeID WHERE GarletorProductTypes.ProductTypeType <> " + ((int)Infrastructure.Common.Enums.ProductTypeTypes.NonAccommodation).ToString() + " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID <> " + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() + " " + pWhereStr + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
        }
    }
}
