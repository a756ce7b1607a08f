/*
 * Builds a spreadsheet rooming list for a group of reservations and returns it as a report model.
 * RoomingListGroupReport seeds the shared state: today's date, the group id and name, a fresh
 * sheet, and a 1-based row and column cursor. doReport then writes a bold header row through
 * printHouseListHeader and fills the data rows through getReservations, which reads rows from
 * GetDataTableForRoomingReport and looks up each reservation's contacts, amounts and account
 * names. The header and data writers use the same mRow/mCol cursor and must emit the optional,
 * flag-driven columns in the same order so that values sit under their captions. getAccomAmountSum
 * and getAccomAmountSumSQLStr are static and add up accommodation transaction amounts over a date
 * range.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Every instance method reads and moves the same sheet and cursor fields, so two reports
    /// running at once on one instance would write into each other's cells.
    /// </summary>
    public class RoomingListGroup
    {
        /// <summary>
        /// Sheet being built. It is created fresh in RoomingListGroupReport, filled by the header
        /// and data writers, and handed to the converter at the end.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Current 1-based column of the write cursor. Each write that uses mCol++ advances it by
        /// one, and every method resets it to 1 once it moves to a new row.
        /// </summary>
        int mCol;
        /// <summary>
        /// Current 1-based row of the write cursor. The header sits on row 1 and data begins on the
        /// row below it. Each reservation block moves the cursor past all of that block's contact
        /// rows.
        /// </summary>
        int mRow;
        /// <summary>
        /// Group name, used only in the report title.
        /// </summary>
        string mGroupReserName;
        /// <summary>
        /// Group reservation id. doReport uses it in its extra filter, and
        /// GetDataTableForRoomingReport overwrites it with its pFolio argument.
        /// </summary>
        int mGroupReserID;
        /// <summary>
        /// Report date: today with the time stripped. It is passed to getReservations as the date
        /// that the stay-over filter and the single-day accommodation sum use.
        /// </summary>
        DateTime mStartDate;
        /// <summary>
        /// Set equal to mStartDate, so the Accom Value range in getReservations spans a single day.
        /// </summary>
        DateTime mEndDate;

        /// <summary>
        /// Row that receives the totals line: the row just below the last reservation block's
        /// contact rows.
        /// </summary>
        int lastRow;
        /// <summary>
        /// Column of the Adults cell in the last data block. The totals label and sums are placed
        /// at fixed offsets from it.
        /// </summary>
        int lastCol;

        /// <summary>
        /// Entry point. Sets every shared field before doReport runs, waits for the sheet to be
        /// filled, then passes the sheet, title and description lines to the converter.
        /// </summary>
        public async Task<ReportModel> RoomingListGroupReport(int pGroupFolio, 
            string pGroupName, bool pCheckResStatus, 
            ArrivalDepartStruct pArrivalDepartStruct)
        {

            // .Date drops the time part, so the date is compared as midnight in the SQL filters.
            mStartDate = Methods.GetCurrentDate().Date;
            mEndDate = mStartDate;

            // The folio feeds the group filter built in doReport, and the name feeds the title
            // below.
            mGroupReserID = pGroupFolio;
            mGroupReserName = pGroupName;

            // These lines travel with the converted report as its description text; they do not
            // affect which rows are selected.
            List<String> description = new List<string>();
            String header = "Group List for " + mGroupReserName;

            description.Add("This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date.");
            description.Add(" If the 'Check Reservation Status' Check box is selected, only in house reservations will display on the report.");
            description.Add("User is given the option of what extra columns to include on the report.");

            // A fresh sheet. The cursor starts at row 1, column 1 so the header lands in the
            // top-left cell.
            mExcelView = new ClosedXML("Daily Reservations");
            mRow = 1;
            mCol = 1;

            // Must finish before conversion, because the sheet is filled asynchronously by the
            // awaited database calls.
            await doReport(pArrivalDepartStruct);

            // The current date is passed as both the start and end date of the converted report.
            return Converter.ConvertFromExcel(mExcelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Writes the header row, then the data rows and totals, then leaves the cursor one row
        /// further down at column 1.
        /// </summary>
        async Task doReport(ArrivalDepartStruct pArrivalDepartStruct)
        {

            string tmpExtraWhereStr;
            string tmpOrderByStr;

            tmpExtraWhereStr = "";
            // Clause that limits reservations to this group. It starts with AND so it can be
            // appended after an existing WHERE, and it is passed to getReservations as pWhereStr.
            tmpExtraWhereStr = "  AND SdReservations.Group_ReservationID = " + mGroupReserID.ToString();

            // Sorts rows by product display order.
            tmpOrderByStr = " Order By SdlProducts.DispSequence";

            // The header must come first: it sets the column widths and formats that the data
            // cells below inherit, and it moves mRow off the header row.
            printHouseListHeader(pArrivalDepartStruct);
            await getReservations(mStartDate, mEndDate, true, tmpExtraWhereStr, tmpOrderByStr, pArrivalDepartStruct);

            // Leaves one blank row after the data and totals.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes the caption row at mRow, setting each column's width, 8-point font, alignment and
        /// number format as it goes and advancing mCol per column. Description through Visits are
        /// always present; every other column appears only when its flag is set, so column numbers
        /// shift with the flags. Example: with Folio and RoomName both off, Description is column
        /// 1, Guest is 2 and Arrival is 6.
        /// </summary>
        void printHouseListHeader(ArrivalDepartStruct pArrivalDepartStruct)
        {
            // Bold applies to the whole header row.
            mExcelView.setRowFontBold(mRow);

            // Folio and Product come before Description, so when they are set they push every
            // later column to the right.
            if (pArrivalDepartStruct.Folio)
            {
                mExcelView.setColWidth(mCol, 5.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                // Format "0" shows the folio as a whole number with no decimals.
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setCellValue(mRow, mCol++, "Folio");
            }

            if (pArrivalDepartStruct.RoomName)
            {
                mExcelView.setColWidth(mCol, 8.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                // "@" is the Excel text format, so cell contents are shown as entered.
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Product");
            }

            mExcelView.setColWidth(mCol, 15.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Description");

            // The next four columns (Guest, Mobile, Home Phone and Car Reg1) are filled by
            // getReservations with one row per contact. They are always present, so the data
            // writer can skip over them as a fixed block of four.
            mExcelView.setColWidth(mCol, 20.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 20.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Mobile");

            mExcelView.setColWidth(mCol, 20.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Home Phone");

            mExcelView.setColWidth(mCol, 20.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Car Reg1. No.");

            mExcelView.setColWidth(mCol, 10.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // getReservations writes arrival and departure as text already formatted as
            // dd/MM/yyyy.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            // Nights, Adults and Children are centred integers. The totals row later writes its
            // sums into these same three columns.
            mExcelView.setColWidth(mCol, 10.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Nights");

            mExcelView.setColWidth(mCol, 8.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Adults");

            mExcelView.setColWidth(mCol, 8.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Children");

            // Reason and Visits are always present. Visits is filled per contact row, while Reason
            // is filled only on a block's first row.
            mExcelView.setColWidth(mCol, 10.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Reason");

            mExcelView.setColWidth(mCol, 8.0);
            mExcelView.setColFontSize(mCol, 8.0);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol++, "Visits");

            // From here on, each optional column must stay in the same order as the matching block
            // in getReservations, or captions and data drift apart.
            if (pArrivalDepartStruct.Eta)
            {
                mExcelView.setColWidth(mCol, 5.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "ETA");
            }

            if (pArrivalDepartStruct.Etd)
            {
                mExcelView.setColWidth(mCol, 5.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "ETD");
            }

            // Rate shows the resolved rate name, not the rate id.
            if (pArrivalDepartStruct.RateSelect)
            {
                mExcelView.setColWidth(mCol, 8.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Rate");
            }

            // Accom Value and Total Accom are right aligned and use the sheet's currency format.
            if (pArrivalDepartStruct.AccomVal)
            {
                mExcelView.setColWidth(mCol, 13.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Accom Value");
            }

            if (pArrivalDepartStruct.TotalAccomVal)
            {
                mExcelView.setColWidth(mCol, 13.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Total Accom");
            }

            // Booked By and Pay Responsibility show either an account name or the word Guest.
            if (pArrivalDepartStruct.BookedBy)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Booked By");
            }

            if (pArrivalDepartStruct.PayResp)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Pay Responsibility");
            }

            if (pArrivalDepartStruct.GroupName)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Group Name");
            }

            if (pArrivalDepartStruct.ResText2)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                // The ResText captions come from the active venue's configured labels, so the
                // heading text depends on the venue.
                mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText2);
            }

            if (pArrivalDepartStruct.ResText3)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText3);
            }

            if (pArrivalDepartStruct.ResText4)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText4);
            }

            // Tel. Ext. is filled from the product's Postings value in the query.
            if (pArrivalDepartStruct.TelExtension)
            {
                mExcelView.setColWidth(mCol, 10.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "Tel. Ext.");
            }

            if (pArrivalDepartStruct.RespEmployee)
            {
                mExcelView.setColWidth(mCol, 15.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Resp. Employee");
            }

            if (pArrivalDepartStruct.Status)
            {
                mExcelView.setColWidth(mCol, 11.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Status");
            }

            if (pArrivalDepartStruct.Remarks)
            {
                // Remarks gets the widest column of the sheet.
                mExcelView.setColWidth(mCol, 70.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Remarks");
                // When Remarks is included, wrapping is turned on for the header row.
                mExcelView.setRowWrapText(mRow);
            }

            if (pArrivalDepartStruct.GuestBalance)
            {
                mExcelView.setColWidth(mCol, 13.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Guest Balance");
            }

            if (pArrivalDepartStruct.CompanyBalance)
            {
                mExcelView.setColWidth(mCol, 13.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Comp. Balance");
            }

            // ResText1 comes after the balances rather than beside ResText2 to ResText4, and
            // getReservations writes it in that same position.
            if (pArrivalDepartStruct.ResText1)
            {
                mExcelView.setColWidth(mCol, 13.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText1);
            }

            // ContactText1 through Email are filled per contact row by getReservations, after
            // every reservation-level column.
            if (pArrivalDepartStruct.ContactText1)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ContactText1);
            }

            if (pArrivalDepartStruct.ContactText2)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ContactText2);
            }

            if (pArrivalDepartStruct.CarRegNo2)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Car Reg2. No.");
            }

            if (pArrivalDepartStruct.Nationality)
            {
                mExcelView.setColWidth(mCol, 20.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol++, "Nationality");
            }

            if (pArrivalDepartStruct.Email)
            {
                mExcelView.setColWidth(mCol, 25.0);
                mExcelView.setColFontSize(mCol, 8.0);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "Email");
            }

            // Moves the cursor to the first data row, column 1.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Builds and runs the rooming query and returns the first table. When pIsGroup is false,
        /// it selects reservations that belong to no group and appends pWhereStr,
        /// pWhereStrForResStatus and pOrderByStr. When pIsGroup is true, it picks one of two
        /// transaction-joined queries depending on the ChargeMaster flag. Callers read result
        /// columns by position, so the SELECT order in each query, numbered in the SQL comments, is
        /// a contract. pDate1 must have a value because it is cast to DateTime for the parameters.
        /// </summary>
        public async Task<DataTable> GetDataTableForRoomingReport(ArrivalDepartStruct pArrivalDepartStruct, int pFolio, bool pIsGroup, string pWhereStr, string pOrderByStr, DateTime? pDate1 = null, DateTime? pDate2 = null, bool pIsGeneralReport = true, string pWhereStrForResStatus = null)
        {
            // Resets the shared column cursor.
            mCol = 1;

            string tmpSQLStr;

            // The active flag is fixed to true, so inactive reservations are never returned.
            bool pActive = true;

            // Overwrites the shared group id with pFolio, so the group clause below always uses
            // the folio passed in.
            mGroupReserID = pFolio;

            // When pIsGeneralReport is true, this is a stay-over clause: a reservation qualifies
            // only if it arrived before @Date1, departs after it and is not cancelled. Example
            // with @Date1 on the 10th: arriving the 8th and departing the 12th qualifies, while
            // arriving or departing on the 10th does not. When false, the clause instead matches
            // every reservation whose Group_ReservationID equals the folio.
            string whenAccomOriginalSQLstr = pIsGeneralReport ? $@"
					SdReservations.DateDepart > @Date1	
					AND SdReservations.DateArrival < @Date1
					AND SdReservations.ReservationStatusID<> {(int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled}
					AND SdReservations.DateArrival <> @Date1
				" : $"SdReservations.Group_ReservationID={(mGroupReserID != 0 ? mGroupReserID : pFolio)}";

            // The same clause built a second time. It is used only inside the TOTAL_ACCOM subquery
            // of the non-ChargeMaster query.
            string whenAccomOriginalSQLstr2 = pIsGeneralReport ? $@"
					SdReservations.DateDepart > @Date1	
					AND SdReservations.DateArrival < @Date1
					AND SdReservations.ReservationStatusID<> {(int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled}
					AND SdReservations.DateArrival <> @Date1
				" : $"SdReservations.Group_ReservationID={(mGroupReserID != 0 ? mGroupReserID : pFolio)}";

            // Non-group branch. It reads SdReservations alone, without transactions.
            if (!pIsGroup)
            {
            // Uses correlated subqueries for lookups, with shared tables named through
            // SdlCache.GetSharedTableName. It excludes inactive, no-show and cancelled
            // reservations, rows with no product, and any reservation that belongs to a group. It
            // returns columns 0 to 33 only, with no ACCOM, TOTAL_ACCOM or GUEST_BALANCE columns.
            tmpSQLStr = "SELECT " +
                    "SdReservations.ReservationID," +
                    "SdReservations.ProductID," +
                    "SdReservations.ContactID," +
                    "SdReservations.DateArrival," +
                    "SdReservations.DateDepart," +
                    "SdReservations.Adults," +
                    "SdReservations.Child1," +
                    "SdReservations.Child2," +
                    "SdReservations.Child3," +
                    "CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE SdReservations.StartTime END," +
                    "CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE SdReservations.EndTime END," +
                    "SdReservations.RateNameID," +
                    "SdReservations.Other_AccountID," +
                    "SdReservations.Agent_AccountID," +
                    "SdReservations.GroupName," +
                    "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = " +
                    "(SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID) )" +
                    "AS Country, " +
                    "SdReservations.UserField1," +
                    "(SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID)," +
                    "SdReservations.UserField3," +
                    "(Select TOP 1 Postings from SdlProducts WITH (NOLOCK) where SdlProducts.ProductID = SdReservations.ProductID)," +
                    "(case when IsConfRoom = 1 then(select remarks from SdReservations R1 where R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else Remarks end)," +
                    "BalanceGuest AS gbalance," +
                    "BalanceCompany AS cbalance," +
                    "(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp," +
                    "(SELECT TOP 1 SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus, " +
                    "(SELECT TOP 1 Name FROM SdlMarketCategories WITH (NOLOCK) WHERE SdlMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat," +
                    "(SELECT TOP 1 reason.Description FROM SdlReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason," +
                    "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), " +
                    "(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(false) + " OR NoShow =" + DatabaseHandler.SQLBoolean(true) + ")), " +
                    "SdReservations.DateCreated, " +
                    "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID),  " +
                    "(SELECT " + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID),  " +
                    "(Select Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID), " +
                    "(Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID) " +
                    "FROM SdReservations WITH (NOLOCK) " +
                    " LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID " +
                    "WHERE " +
                    " SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pActive) +
                    " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID.ToString() +
                    " AND SdReservations.ReservationStatusID<>" + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() +
                    " AND SdReservations.ProductID IS NOT NULL " +
                    " AND SdReservations.Group_ReservationID IS NULL " +
                    pWhereStr +
                    pWhereStrForResStatus +
                    pOrderByStr;
            }
            else
            {
                // ChargeMaster group query: one row per reservation and transaction product, with
                // the amounts summed.
                if(pArrivalDepartStruct.ChargeMaster)
                {

                    // Joins transactions, products and product types. The INNER JOINs on the
                    // transaction's product mean a reservation with no qualifying non-cancelled
                    // transaction yields no row, and rows whose product type has ProductTypeType 1
                    // are left out. Grouping by product makes column 35 the per-product sum of
                    // amounts. Column 21 carries the guest balance only on rows whose transaction
                    // was transferred from the reservation's group, and 0 otherwise. Column 34 is
                    // always NULL, and the query has no ORDER BY.
                    tmpSQLStr = $@"

						SELECT 
							SdReservations.ReservationID, --0
							SdTransactions.ProductID, --1
							SdReservations.ContactID, --2
							SdReservations.DateArrival, --3
							SdReservations.DateDepart, -- 4
							SdReservations.Adults, --5
							SdReservations.Child1, -- 6
							SdReservations.Child2, --7
							SdReservations.Child3, --8
							CASE WHEN SdReservations.Is24Hours={DatabaseHandler.SQLBoolean(true)} THEN ETA ELSE SdReservations.StartTime END, --9
							CASE WHEN SdReservations.Is24Hours={DatabaseHandler.SQLBoolean(true)} THEN ETD ELSE SdReservations.EndTime END, --10
							SdReservations.RateNameID, --11
							SdReservations.Other_AccountID, --12
							SdReservations.Agent_AccountID, --13
							SdReservations.GroupName, -- 14
							(SELECT TOP 1 {SdlCache.GetSharedTableName("SlCountries")}.Name FROM {SdlCache.GetSharedTableName("SlCountries")}  WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SlCountries")}.CountryID = (SELECT {SdlCache.GetSharedTableName("SdContacts")}.CountryID FROM {SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID)) AS Country, -- 15
							SdReservations.UserField1, --16
							(SELECT T.Name FROM SdlReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID), --17
							SdReservations.UserField3, --18
							(Select TOP 1 Postings from SdlProducts WITH (NOLOCK) where SdlProducts.ProductID = SdReservations.ProductID), -- 19
							(case when IsConfRoom = 1 then(SELECT remarks FROM SdReservations R1 WITH (NOLOCK) WHERE R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else Remarks end), -- 20
							CASE WHEN SdTransactions.TransferedFrom_ReservationID = SdReservations.Group_ReservationID THEN SdReservations.BalanceGuest ELSE 0 END AS gbalance, -- 21
							BalanceCompany AS cbalance, -- 22
							(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp, -- 23
							(SELECT TOP 1 SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus, --24
							(SELECT TOP 1 Name FROM SdlMarketCategories WITH (NOLOCK) WHERE SdlMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat, --25
							(SELECT TOP 1 reason.Description FROM SdlReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason, --26
							(SELECT TOP 1 {SdlCache.GetSharedTableName("SdContacts")}.EmailAddress FROM  {SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID), --27
							(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive='false' OR NoShow ='true')),--28
							SdReservations.DateCreated, -- 29
							(SELECT TOP 1 {SdlCache.GetSharedTableName("SdContacts")}.Firstname + ' ' + {SdlCache.GetSharedTableName("SdContacts")}.Lastname FROM {SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE  {SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID), --30
							(SELECT {SdlCache.GetSharedTableName("SdContacts")}.TelNumberCell FROM {SdlCache.GetSharedTableName("SdContacts")}  WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID),  --31
							(Select Description FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID), --32
							(Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID), --33	

							(SELECT NULL) AS ACCOM, -- 34 Note: The ACCOM value is set using a function
							SUM(SdTransactions.Amount) AS TOTAL_ACCOM -- 35

						FROM 
							SdReservations 

						LEFT JOIN SdTransactions ON SdTransactions.ReservationID = SdReservations.ReservationID
						INNER JOIN SdlProducts ON SdlProducts.ProductID = SdTransactions.ProductID
						INNER JOIN SdlProductTypes ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID
						LEFT JOIN SxReservationContacts ON SdReservations.ContactID = SxReservationContacts.ContactID AND SxReservationContacts.ReservationID = SdReservations.ReservationID


						WHERE

							SdReservations.IsActive={(1)}
							AND {(whenAccomOriginalSQLstr)}
							AND SdReservations.VenueID={SdlCache.ActiveVenue.VenueID}
							AND SdTransactions.Cancel_TransactionID IS NULL
							AND SdlProductTypes.ProductTypeType <> {1}
							{pWhereStrForResStatus}

					GROUP BY 
						SdlProducts.ProductID,
						SdlProducts.Description,
						SdReservations.BalanceGuest,
						SdTransactions.TransferedFrom_ReservationID,
						SdReservations.Group_ReservationID,
						SdTransactions.ProductID,
						SdTransactions.ContactID,

						SdReservations.ReservationID,
						SdReservations.ProductID,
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
						SdlProducts.DispSequence

					";
				}
				else
				{

					// Non-ChargeMaster group query. It keeps only transactions whose product type
					// has ProductTypeType 0, and applies the same reservation filters as the
					// non-group query. TOTAL_ACCOM (column 35) is an uncorrelated subquery over
					// every venue reservation matching the second clause, so every row carries the
					// same figure. GUEST_BALANCE (column 36) sums the non-cancelled transactions
					// of the row's own reservation. Because SdTransactions.Amount is a grouping
					// key, a reservation whose transactions differ in amount yields one row per
					// distinct amount.
					tmpSQLStr = $@"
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
							CASE WHEN SdReservations.Is24Hours={DatabaseHandler.SQLBoolean(true)} THEN ETA ELSE SdReservations.StartTime END, --9
							CASE WHEN SdReservations.Is24Hours={DatabaseHandler.SQLBoolean(true)} THEN ETD ELSE SdReservations.EndTime END,  --10
							SdReservations.RateNameID, --11
							SdReservations.Other_AccountID, --12
							SdReservations.Agent_AccountID, --13
							SdReservations.GroupName,  --14
							(SELECT TOP 1 {SdlCache.GetSharedTableName("SlCountries")}.Name FROM {SdlCache.GetSharedTableName("SlCountries")} WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SlCountries")}.CountryID = (SELECT {SdlCache.GetSharedTableName("SdContacts")}.CountryID FROM {SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID)) AS Country,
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
							(SELECT TOP 1 {SdlCache.GetSharedTableName("SdContacts")}.EmailAddress FROM {SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID),  --27  
							(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive={DatabaseHandler.SQLBoolean(false)} OR NoShow={DatabaseHandler.SQLBoolean(true)} )), --28 not including visits for cancelled/NoShow reservations
							SdReservations.DateCreated, -- 29 
							(SELECT TOP 1 {SdlCache.GetSharedTableName("SdContacts")}.Firstname + ' ' + {SdlCache.GetSharedTableName("SdContacts")}.Lastname FROM {SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID), -- 30  
							(SELECT {SdlCache.GetSharedTableName("SdContacts")}.TelNumberCell FROM {SdlCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {SdlCache.GetSharedTableName("SdContacts")}.ContactID = SdReservations.ContactID), -- 31  
							(Select Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdReservations.ProductID), --32
							(Select MC.Name FROM SdlMarketCategories MC WITH (NOLOCK) WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID), --33
							(SELECT NULL) AS ACCOM, -- 34 Note: The ACCOM value is set using a function

							(
									SELECT
											SUM(Amount)
									FROM 
										SdReservations
									LEFT JOIN SdTransactions ON SdTransactions.ReservationID = SdReservations.ReservationID
									INNER JOIN SdlProducts ON SdlProducts.ProductID = SdTransactions.ProductID
									INNER JOIN SdlProductTypes ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID

									WHERE
										{(whenAccomOriginalSQLstr2)}
										AND SdReservations.VenueID={SdlCache.ActiveVenue.VenueID}
										AND SdlProductTypes.ProductTypeType = {(0)}
										AND SdTransactions.Cancel_TransactionID IS NULL
							) AS TOTAL_ACCOM, -- 35

							(SELECT SUM(T.Amount) FROM SdTransactions T WHERE T.ReservationID=SdTransactions.ReservationID AND T.Cancel_TransactionID IS NULL) AS GUEST_BALANCE -- 36


						FROM 
							SdReservations WITH (NOLOCK)

						LEFT JOIN SdTransactions ON SdTransactions.ReservationID = SdReservations.ReservationID
						INNER JOIN SdlProducts ON SdlProducts.ProductID = SdTransactions.ProductID
						INNER JOIN SdlProductTypes ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID
						LEFT JOIN SxReservationContacts ON SdReservations.ContactID = SxReservationContacts.ContactID AND SxReservationContacts.ReservationID = SdReservations.ReservationID


						WHERE
							SdReservations.IsActive={DatabaseHandler.SQLBoolean(pActive)}
							AND	{(whenAccomOriginalSQLstr)}
							AND SdReservations.NoShow={DatabaseHandler.SQLBoolean(false)} 
							AND SdReservations.VenueID={SdlCache.ActiveVenue.VenueID}
							AND SdReservations.ReservationStatusID <> {(int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled}
							AND SdReservations.ProductID IS NOT NULL
							AND SdTransactions.Cancel_TransactionID IS NULL
							AND SdlProductTypes.ProductTypeType = {0}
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
							SdTransactions.ReservationID
					";
				}
			}

			// Query parameters. The cast throws when pDate1 is null, so callers must pass a date
			// even when the clause in use does not refer to @Date1.
			List<DBParam> sp = new List<DBParam>()
				{
					new DBParam()
					{
						Name = "@Date1",
						DBType = DbType.DateTime,
						Value = (DateTime)pDate1
					},
					new DBParam()
					{
						Name = "@Date2",
						DBType = DbType.DateTime,
						Value = (DateTime)pDate1
					}
				};

			// Runs the query and takes its table through the helper.
			DataSet rooms = await HelperClass.GetDataSet2(tmpSQLStr, sp);
			DataTable roomTable = HelperClass.GetDataSetTable(rooms);

			return roomTable;
		}

        /// <summary>
        /// Writes one block per returned row, starting at mRow. Reservation-level cells go on the
        /// block's first row, while guest name, phones, car registration, visits and contact extras
        /// go on one row per contact below it. Running totals of nights, adults and children are
        /// kept and written on a bold row after the last block. Rows come from
        /// GetDataTableForRoomingReport with pIsGroup and pIsGeneralReport both true, so the
        /// transaction-joined group queries and the stay-over filter on pDate1 decide which
        /// reservations appear.
        /// </summary>
        public async Task getReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr, ArrivalDepartStruct pArrivalDepartStruct)
        {
            bool found;
            int tmpResID;
            int tmpNights;

            // Each call starts at column 1 of the current row.
            mCol = 1;
            found = false;

            int tmpAdults;
            int tmpChildren;

            // Totals start at zero on each call.
            tmpNights = 0;
            tmpAdults = 0;
            tmpChildren = 0;
            int tmpRow;
            int nextRow;

            List<DBParam> sp = new List<DBParam>()
				{
					new DBParam()
					{
						Name = "@Date1",
						DBType = DbType.DateTime,
						Value = pDate1.Date
					},
					new DBParam()
					{
						Name = "@Date2",
						DBType = DbType.DateTime,
						Value = pDate1.Date
					}
				};

			// The result is read by column index below. The numbers in the SQL comments are the
			// indexes these reads rely on.
			DataTable roomTable = await GetDataTableForRoomingReport(pArrivalDepartStruct, mGroupReserID, true, "", "", pDate1, pDate2, true);

			List<ChargeInfo> mChargeInfos = new List<ChargeInfo>();
			List<ReservationRatesModel> mNightlyInfos = new List<ReservationRatesModel>();

			// Each DataRow becomes one block. A reservation can fill more than one block when the
			// query returns several rows for it.
			foreach (DataRow drCurrentRow in roomTable.Rows)
            {
                found = true;
                // Column 0 is the reservation id. It drives the folio cell, the contact lookup and
                // both accommodation filters.
                tmpResID = DBUtils.SQLObjectGetId(drCurrentRow[0]);
                // Wrapping is set on the block's first row.
                mExcelView.setRowWrapText(mRow);

                if (pArrivalDepartStruct.Folio)
                {
                    mExcelView.setCellValue(mRow, mCol++, tmpResID);
                }

                if (pArrivalDepartStruct.RoomName)
                {
                    // Product name and description come from lookups on column 1, not from the
                    // query's own name columns.
                    mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductName(DBUtils.SQLObjectGetId(drCurrentRow[1])));
                }

                // Description is always written, directly after the optional Folio and Product
                // cells.
                mExcelView.setCellValue(mRow, mCol, SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(drCurrentRow[1])));
                mCol++;

                // Contact rows start on the block's first row, and tmpRow moves down one row per
                // contact.
                tmpRow = mRow;
                List<GuestInfo> contacts = await SdhReservation.GetContactsArray(tmpResID);
                foreach (GuestInfo contact in contacts)
                {
                    // The four values go into the Guest, Mobile, Home Phone and Car Reg1 columns,
                    // at fixed offsets from mCol.
                    mExcelView.setCellValue(tmpRow, mCol, contact.Name);
                    mExcelView.setCellValue(tmpRow, mCol + 1, contact.Cell);
                    mExcelView.setCellValue(tmpRow, mCol + 2, contact.Tel);
                    mExcelView.setCellValue(tmpRow, mCol + 3, contact.CarReg1No);
                    tmpRow++;
                }
                // Steps past the four guest columns whatever the number of contacts, so the cells
                // that follow stay under their captions.
                mCol++;
                mCol++;
                mCol++;
                mCol++;
                // The row after this block's last contact row. It becomes mRow once the block is
                // finished.
                nextRow = tmpRow;

                // Arrival (column 3) and departure (column 4) are written as formatted text, not
                // as dates.
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(drCurrentRow[3]).ToString("dd/MM/yyyy"));
                mCol++;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(drCurrentRow[4]).ToString("dd/MM/yyyy"));
                mCol++;

                // Nights is the number of whole days between the departure and arrival dates, with
                // times dropped. Example: arriving on the 3rd at 14:00 and departing on the 6th at
                // 10:00 gives 3.
                int nights = (DBUtils.SQLObjectGetDateTime(drCurrentRow[4]).Date - DBUtils.SQLObjectGetDateTime(drCurrentRow[3]).Date).Days;
                // Running total for the totals row.
                tmpNights += nights;
                mExcelView.setCellValue(mRow, mCol, nights);
                mCol++;

                // Adults comes from column 5.
                mExcelView.setCellValue(mRow, mCol, Convert.ToInt16(drCurrentRow[5]));
                mCol++;

                // Recorded on every iteration, so after the loop these values refer to the last
                // block. lastRow is the row below its contacts, and lastCol is its Adults column.
                lastRow = tmpRow;
                lastCol = mCol - 1;

                // Children is Child1 + Child2 + Child3 (columns 6 to 8). Example: 1, 0 and 2 give
                // 3, and that same sum is added to the children total.
                mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(drCurrentRow[6]) + Convert.ToInt16(drCurrentRow[7]) + Convert.ToInt16(drCurrentRow[8]));
                tmpAdults += Convert.ToInt16(drCurrentRow[5]);
                tmpChildren += Convert.ToInt16(drCurrentRow[6]) + Convert.ToInt16(drCurrentRow[7]) + Convert.ToInt16(drCurrentRow[8]);

                // Column 26 holds the reservation reason description.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[26]));

                // Each contact's visit count goes on that contact's own row.
                tmpRow = mRow;
                foreach (GuestInfo contact in contacts)
                {
                    mExcelView.setCellValue(tmpRow, mCol, contact.Visits);
                    tmpRow++;
                }
                mCol++;

                // The optional cells from here on follow the header order in printHouseListHeader.
                if (pArrivalDepartStruct.Eta)
                {
                    // Column 9 holds the ETA for 24-hour reservations and the start time
                    // otherwise. Trim removes padding.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[9]).Trim());
                }

                if (pArrivalDepartStruct.Etd)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[10]).Trim());
                }

                if (pArrivalDepartStruct.RateSelect)
                {
                    // The rate name is resolved from the cached rate names using column 11.
                    mExcelView.setCellValue(mRow, mCol++, getRateName(DBUtils.SQLObjectGetId(drCurrentRow[11])));
                }

                if (pArrivalDepartStruct.AccomVal)
                {
                    // Accommodation value for this reservation and product between pDate1 and
                    // pDate2. When called from doReport both dates are the report date, so this is
                    // the amount effective on that day. It is written as text with two decimals.
                    decimal accomAmount = await getAccomAmountSum(pDate1, pDate2,
                        " AND SdTransactions.ReservationID = " + DBUtils.SQLObjectGetId(drCurrentRow[0]).ToString() +
                        " AND SdTransactions.ProductID= " + DBUtils.SQLObjectGetId(drCurrentRow[1]).ToString(), true);
                    mExcelView.setCellValue(mRow, mCol++, accomAmount.ToString("0.00"));
                }

                if (pArrivalDepartStruct.TotalAccomVal)
                {
                    // The same sum taken over the whole stay, from the arrival date (column 3) to
                    // the departure date (column 4).
                    decimal totalAccomAmount = await getAccomAmountSum(DBUtils.SQLObjectGetDateTime(drCurrentRow[3]), DBUtils.SQLObjectGetDateTime(drCurrentRow[4]),
                        " AND SdTransactions.ReservationID = " + DBUtils.SQLObjectGetId(drCurrentRow[0]).ToString() +
                        " AND SdTransactions.ProductID= " + DBUtils.SQLObjectGetId(drCurrentRow[1]).ToString(), true);
                    mExcelView.setCellValue(mRow, mCol++, totalAccomAmount.ToString("0.00"));
                }

                if (pArrivalDepartStruct.BookedBy)
                {
                    // Column 12 is the other-account id. An id of -1 or less is shown as Guest;
                    // otherwise the account name is looked up.
                    if (DBUtils.SQLObjectGetId(drCurrentRow[12]) <= -1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Guest");
                    }
                    else
                    {
                        string accountName = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(drCurrentRow[12]), null, null);
                        mExcelView.setCellValue(mRow, mCol++, accountName);
                    }
                }

                if (pArrivalDepartStruct.PayResp)
                {
                    // Pay Responsibility uses column 13 by the same rule.
                    if (DBUtils.SQLObjectGetId(drCurrentRow[13]) <= -1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Guest");
                    }
                    else
                    {
                        string accountName = await GarletorAccount.GetName(DBUtils.SQLObjectGetId(drCurrentRow[13]), null, null);
                        mExcelView.setCellValue(mRow, mCol++, accountName);
                    }
                }

                if (pArrivalDepartStruct.GroupName)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[14]).Trim());
                }

                if (pArrivalDepartStruct.ResText2)
                {
                    // ResText2 to ResText4 read columns 16, 17 and 18.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[16]).Trim());
                }

                if (pArrivalDepartStruct.ResText3)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[17]).Trim());
                }

                if (pArrivalDepartStruct.ResText4)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[18]).Trim());
                }

                if (pArrivalDepartStruct.TelExtension)
                {
                    // Tel. Ext. reads column 19, the product's Postings value.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[19]).Trim());
                }

                if (pArrivalDepartStruct.RespEmployee)
                {
                    // Columns 23 and 24 are the responsible user's full name and the status
                    // description.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[23]).Trim());
                }

                if (pArrivalDepartStruct.Status)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[24]).Trim());
                }

                if (pArrivalDepartStruct.Remarks)
                {
                    // Column 20 holds the remarks. For conference rooms the query takes them from
                    // the linked conference reservation.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[20]).Trim());
                }

                if (pArrivalDepartStruct.GuestBalance)
                {
                    // Balances are written as decimals so the column's currency format applies.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(drCurrentRow[21]));
                }

                if (pArrivalDepartStruct.CompanyBalance)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(drCurrentRow[22]));
                }

                if (pArrivalDepartStruct.ResText1)
                {
                    // ResText1 reads column 25.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drCurrentRow[25]));
                }

                // Contact extras restart at the same column on each contact row. contactCol is
                // local, so mCol stays where the reservation-level cells ended.
                tmpRow = mRow;
                foreach (GuestInfo contact in contacts)
                {
                    int contactCol = mCol;

                    if (pArrivalDepartStruct.ContactText1)
                    {
                        mExcelView.setCellValue(tmpRow, contactCol++, contact.ContactText1);
                    }

                    if (pArrivalDepartStruct.ContactText2)
                    {
                        mExcelView.setCellValue(tmpRow, contactCol++, contact.ContactText2);
                    }

                    if (pArrivalDepartStruct.CarRegNo2)
                    {
                        mExcelView.setCellValue(tmpRow, contactCol++, contact.CarReg2No);
                    }

                    if (pArrivalDepartStruct.Nationality)
                    {
                        mExcelView.setCellValue(tmpRow, contactCol++, contact.Nationality);
                    }

                    if (pArrivalDepartStruct.Email)
                    {
                        mExcelView.setCellValue(tmpRow, contactCol++, contact.Email);
                    }

                    // Id, Passport and ResidentialAdd, when flagged, are written after Email.
                    if (pArrivalDepartStruct.Id)
                    {
                        mExcelView.setCellValue(tmpRow, contactCol++, contact.IDNumber);
                    }

                    if (pArrivalDepartStruct.Passport)
                    {
                        mExcelView.setCellValue(tmpRow, contactCol++, contact.Passport);
                    }

                    if (pArrivalDepartStruct.ResidentialAdd)
                    {
                        // Non-empty address parts are joined with " | ". Example: home address
                        // "A", city "B", an empty province and code "C" give "A | B | C".
                        List<string> addressParts = new List<string>();
                        if (!string.IsNullOrEmpty(contact.AddressHomeAddress))
                        {
                            addressParts.Add(contact.AddressHomeAddress);
                        }
                        if (!string.IsNullOrEmpty(contact.AddressHomeCity))
                        {
                            addressParts.Add(contact.AddressHomeCity);
                        }
                        if (!string.IsNullOrEmpty(contact.AddressHomeProv))
                        {
                            addressParts.Add(contact.AddressHomeProv);
                        }
                        if (!string.IsNullOrEmpty(contact.AddressHomeCode))
                        {
                            addressParts.Add(contact.AddressHomeCode);
                        }
                        mExcelView.setCellValue(tmpRow, contactCol++, string.Join(" | ", addressParts));
                    }

                    tmpRow++;
                }

                // The next block begins below this block's contact rows.
                mRow = nextRow;
                mCol = 1;
			}

			// Totals are written only when at least one row was processed.
			if (found == true)
            {
                mExcelView.setRowFontBold(lastRow);
                // Cells are placed relative to the Adults column. Example: with Folio and RoomName
                // off, Adults is column 9, so the label goes in column 7 (Departure), nights in 8,
                // adults in 9 and children in 10.
                mExcelView.setCellValue(lastRow, lastCol - 2, "Totals:");
                mExcelView.setCellValue(lastRow, lastCol - 1, tmpNights);
                mExcelView.setCellValue(lastRow, lastCol, tmpAdults);
                mExcelView.setCellValue(lastRow, lastCol + 1, tmpChildren);
                // Moves the cursor to the row after the totals row.
                mRow++;
            }
        }


        /// <summary>
        /// Finds a rate's name by a linear search of SdlCache.RateNames. An id of zero or less, or
        /// an id that is not found, gives "Unspecified".
        /// </summary>
        string getRateName(int pRateNameID)
        {
            if (pRateNameID <= 0)
            {
                return "Unspecified";
            }

            foreach (SdhRateNameModel rate in SdlCache.RateNames)
            {
                if (rate.RateNameID == pRateNameID)
                {
                    return rate.Name;
                }
            }
            return "Unspecified";
        }

        public static async Task<decimal> getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            decimal amount = 0;

            // pWhereStr must begin with AND, because it is appended after the fixed conditions.
            String sqlStr = getAccomAmountSumSQLStr(pStartDate, pEndDate, pWhereStr, pEffectiveDate);

			List<DBParam> sp = new List<DBParam>();
			// Both bounds are passed as .Date values, so a time part on the arguments has no
			// effect.
			sp.Add(new DBParam()
				{
					Name = "@StartDate",
					DBType = DbType.DateTime,
					Value = pStartDate.Date
				});

			sp.Add(new DBParam()
			{
				Name = "@EndDate",
				DBType = DbType.DateTime,
				Value = pEndDate.Date
			});

			DataTable tmpTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, sp));

			// The SUM query yields a single row; the loop adds whatever rows are returned.
			foreach (DataRow drCurrent in tmpTable.Rows)
            {
                amount += DBUtils.SQLObjectGetDecimal(drCurrent[0]);
            }

            return amount;
        }

        public static String getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            // Inclusive bounds on DateEffective. When run through getAccomAmountSum, both
            // parameters are midnight values.
            string tmpWhereStr = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

            // The right-hand side reads the date clause held in tmpWhereStr before the assignment
            // replaces it, so the date range ends up as the final clause after pWhereStr.
            tmpWhereStr = "SELECT SUM(Amount) FROM " +
                "SdTransactions " +
                " WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
                " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID " +
                " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID " +
                "WHERE SdlProductTypes.ProductTypeType <> " + ((int)Infrastructure.Common.Enums.ProductTypeTypes.NonAccommodation).ToString() +
                 " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL " +
                 " AND SdTransactions.ProductID IS NOT NULL " +
                 " AND SdTransactions.ProductID>1 " +
                 " AND SdTransactions.Cancel_TransactionID IS NULL " +  //only show transactions that have not been cancelled
                 " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                 " AND SdReservations.ReservationStatusID <> " + ((int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled).ToString() + " " +
                 pWhereStr + tmpWhereStr;

            return tmpWhereStr;
        }
    }
}
