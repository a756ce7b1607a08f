/*
 * Builds a one-day rooming list workbook of stay overs, departures and arrivals for the active
 * venue, then hands it to a converter that returns a ReportModel. The entry method picks a flow by
 * venue ID. Venues 15891 and 17290 get preset header lists, a fixed-layout form sheet and one pass
 * covering the following day. Other venues get a first pass, then a header step that adds sheets
 * and switches sheet, then a second pass with totals. All methods write through one sheet wrapper
 * and share a row/column cursor, so call order decides where each block lands; adult counts
 * accumulate in mealAdults.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Report state lives in instance fields: the sheet wrapper, the row and column cursor, the
    /// report date, the running adult total and three header lists. The entry method replaces the
    /// wrapper and resets the cursor on every call. setLayout clears the lists before refilling
    /// them, and the top header step zeroes mealAdults. A second call on the same instance
    /// therefore starts from clean output, but it shares these fields with any call that is still
    /// running.
    /// </summary>
    public class RoomingListCustom1
    {
        /// <summary>
        /// Sheet wrapper for the whole report, replaced on each call of the entry method. Every
        /// writer below addresses cells through it by row and column. Every write lands on
        /// whichever sheet is active at that moment, so the setActiveSheet calls in the top header
        /// step decide which sheet the following sections fill.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Column cursor, 1-based. Header writers advance it with mCol++ as they place each header
        /// cell. Every section writer puts it back to 1 when it finishes, so the next section
        /// starts at the left edge.
        /// </summary>
        private int mCol;

        /// <summary>
        /// Row cursor, 1-based, shared by every section writer. Each method leaves it on the next
        /// free row for the method called after it, so changing one method's increments shifts
        /// every block written afterwards. The totals code in getReservationsCustom and the border
        /// ranges in DailyDepartures both compute rows relative to this value.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Report date chosen by the caller. Venues 15891 and 17290 query and label the following
        /// day; other venues use the date itself.
        /// </summary>
        private DateTime mStartDate;

        private DateTime mEndDate;

        /// <summary>
        /// Running total of adults across sections. The top header step sets it to 0 and
        /// getReservationsCustom adds each section's total to it. When departures print their
        /// total, it therefore already contains the stay overs written before them.
        /// </summary>
        private int mealAdults;

        private int tmpNights;

        private int tmpAdults;

        private int tmpChildren;

        private int lastRow;

        private int lastCol;

        /// <summary>
        /// Stay-over header texts in sheet column order, filled by setLayout. For venues 15891 and
        /// 17290, getReservationsCustom finds target columns with IndexOf(text) + 1, so index 0 is
        /// column 1. The list's Count (13 for those venues) also sets the border width of their
        /// data rows.
        /// </summary>
        private List<string> mStayColumns=new List<string>() ;

        /// <summary>
        /// Arrival header texts in column order. For the two special venues some entries are
        /// venue-configured labels, and data columns are looked up by those same labels, so a
        /// label's header and its value share a column. If two labels are equal, IndexOf returns
        /// the first match.
        /// </summary>
        private List<string> mArriveColumns = new List<string>();

        /// <summary>
        /// Departure header texts in column order. They are looked up the same way as the other two
        /// lists when departures are written for venues 15891 and 17290.
        /// </summary>
        private List<string> mDepartColumns = new List<string>();

        /// <summary>
        /// Builds the whole workbook for pStartDate, restricted to pProductTypes, and returns the
        /// converted report. Venues 15891 and 17290 run setLayout, the top header step and one data
        /// pass. Other venues first run a data pass on the initially active sheet. Next comes the
        /// top header step, which adds sheets and switches sheet. Then a second pass in
        /// custom-header mode writes stay overs and departures with totals, plus a placeholder
        /// block for arrivals.
        /// </summary>
        public async Task<ReportModel> RoomingListCustom1Report(DateTime pStartDate, List<TypeStruct> pProductTypes)
        {
            this.mStartDate = pStartDate;
            this.mEndDate = pStartDate;
            // Description lines handed to the converter along with the title; they are not written
            // into any sheet.
            List<string> list = new List<string>();
            string header = "Rooming List";
            list.Add("This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date.");
            list.Add(" If the 'Check Reservation Status' Check box is selected, only in house reservations will display on the report.");
            list.Add("User is given the option of what extra columns to include on the report.");
            // The cursor and wrapper are reset here, so each call starts at row 1, column 1 of a
            // new workbook whose first sheet is named after the report.
            this.mCol = 1;
            this.mRow = 1;
            this.mExcelView = new ClosedXML("Rooming List");
            // Both special-venue branches make the same calls in the same order; the per-venue
            // differences live inside the called methods. setLayout must run before the header
            // step, because the 17290 header sizes its border from mStayColumns.Count. It must
            // also run before the data pass, because column positions are looked up in the header
            // lists.
            if (GarletorCache.ActiveVenue.VenueID == 15891)
            {
                this.setLayout();
                this.HouseListCustomHeader(pBottom: false);
                await this.DailyReservations(false, pProductTypes);
            }
            else if (GarletorCache.ActiveVenue.VenueID == 17290)
            {
                this.setLayout();
                this.HouseListCustomHeader(pBottom: false);
                await this.DailyReservations(false, pProductTypes);
            }
            else
            {
                // First pass, before any extra sheet exists. It fills the initially active sheet
                // with Stay Overs, Arrivals and Departures in full.
                await this.DailyReservations(false, pProductTypes);
                // Adds the Meals and HK Daily sheets, activates sheet 2 and writes its title rows.
                // It also sets mRow to 3 and mealAdults to 0 for the pass below.
                this.HouseListCustomHeader(pBottom: false);
                // Second pass with custom headers. Stay overs and departures are queried again on
                // the newly active sheet, while arrivals only mark where the bottom label block
                // goes. Section totals are written when the active sheet is named Meals.
                await this.DailyReservations(true, pProductTypes);
            }
            // The start date is passed as both ends of the converter's range, matching the
            // single-day data.
            return Converter.ConvertFromExcel(this.mExcelView, header, list, pStartDate, pStartDate);
        }

        /// <summary>
        /// Fills the three header lists and the column formatting for the active venue. The entry
        /// method's special-venue branches call it before any data is written, so the IndexOf
        /// lookups in getReservationsCustom find the columns set here.
        /// </summary>
        private void setLayout()
        {
            // Clearing first keeps the lists at 13 entries if setLayout runs again on the same
            // instance. Without it, Count would double, and the 17290 title border and the data
            // borders would stretch across twice as many columns.
            this.mStayColumns.Clear();
            this.mDepartColumns.Clear();
            this.mArriveColumns.Clear();
            if (GarletorCache.ActiveVenue.VenueID == 15891)
            {
                // Venue 15891: every cell is left-aligned, then per-column number formats are set
                // to match mStayColumns below. Names and notes get text ('@'). Adults in column 3
                // and Nights in column 6 get whole numbers ('0'). Arrival and Departure in columns
                // 4 and 5 get day/month/year dates.
                this.mExcelView.setAllContentAlignment(ContentAlignment.MiddleLeft);
                this.mExcelView.setColFormat(1, "@");
                this.mExcelView.setColFormat(2, "@");
                this.mExcelView.setColFormat(3, "0");
                this.mExcelView.setColFormat(4, "dd/MM/yyyy");
                this.mExcelView.setColFormat(5, "dd/MM/yyyy");
                this.mExcelView.setColFormat(6, "0");
                this.mExcelView.setColFormat(7, "@");
                this.mExcelView.setColFormat(8, "@");
                this.mExcelView.setColFormat(9, "@");
                this.mExcelView.setColFormat(10, "@");
                this.mExcelView.setColFormat(11, "@");
                this.mExcelView.setColFormat(12, "@");
                this.mExcelView.setColFormat(13, "@");

                //Create Columns that can be used later to name required Values
                this.mStayColumns.Add("Product");
                this.mStayColumns.Add("Guest");
                this.mStayColumns.Add("Adults");
                this.mStayColumns.Add("Arrival");
                this.mStayColumns.Add("Departure");
                this.mStayColumns.Add("Nights");
                this.mStayColumns.Add("Car Reg1 No.");
                // Restaurant:, Pax:, Times:, Taxi: and Time in: fall in columns 9 to 13. These are
                // the same columns where the 15891 title step writes its row-2 labels and where
                // the departure banner writes its label row.
                this.mStayColumns.Add("Notes");
                this.mStayColumns.Add("Restaurant:");
                this.mStayColumns.Add("Pax:");
                this.mStayColumns.Add("Times:");
                this.mStayColumns.Add("Taxi:");
                this.mStayColumns.Add("Time in:");

                // The arrival layout shares columns 1 to 3 and Nights in column 6 with the stay
                // list, but puts Departure in column 4 and Reason in column 5. The empty entry at
                // index 10 leaves column 11 without a header, so ReservationText3 lands in column
                // 12 and ETD in column 13. This keeps the list at 13 columns, the width used for
                // borders.
                this.mArriveColumns.Add("Product");
                this.mArriveColumns.Add("Guest");
                this.mArriveColumns.Add("Adults");
                this.mArriveColumns.Add("Departure");
                this.mArriveColumns.Add("Reason");
                this.mArriveColumns.Add("Nights");
                // Venue-configured labels double as lookup keys. getReservationsCustom writes the
                // contact's ContactText2 value under whatever column this label occupies, here
                // column 7.
                this.mArriveColumns.Add(GarletorCache.ActiveVenue.ContactText2);
                this.mArriveColumns.Add("Notes");
                // ReservationText1's column (9) receives the market category name from the query,
                // and ETA's column (10) receives the ETA or start time.
                this.mArriveColumns.Add(GarletorCache.ActiveVenue.ReservationText1);
                this.mArriveColumns.Add("ETA");
                this.mArriveColumns.Add("");
                this.mArriveColumns.Add(GarletorCache.ActiveVenue.ReservationText3);
                this.mArriveColumns.Add("ETD");

                // The departure layout moves ReservationText3 and ETD into columns 4 and 5, where
                // the stay list has Arrival and Departure. Columns 6 to 13 stay identical to the
                // stay list, so the two sections line up on the same sheet.
                this.mDepartColumns.Add("Product");
                this.mDepartColumns.Add("Guest");
                this.mDepartColumns.Add("Adults");
                this.mDepartColumns.Add(GarletorCache.ActiveVenue.ReservationText3);
                this.mDepartColumns.Add("ETD");
                this.mDepartColumns.Add("Nights");
                this.mDepartColumns.Add("Car Reg1 No.");
                this.mDepartColumns.Add("Notes");
                this.mDepartColumns.Add("Restaurant:");
                this.mDepartColumns.Add("Pax:");
                this.mDepartColumns.Add("Times:");
                this.mDepartColumns.Add("Taxi:");
                this.mDepartColumns.Add("Time in:"); 

                // Thirteen widths, one per header entry. Column 2 (Guest) and columns 8 and 9
                // (Notes and Restaurant:) are the wide ones.
                this.mExcelView.setColWidth(1,8);
                this.mExcelView.setColWidth(2,30.83);
                this.mExcelView.setColWidth(3,6);
                this.mExcelView.setColWidth(4,13);
                this.mExcelView.setColWidth(5,13);
                this.mExcelView.setColWidth(6,5);
                this.mExcelView.setColWidth(7,13);
                this.mExcelView.setColWidth(8,37.5);
                this.mExcelView.setColWidth(9,31.83);
                this.mExcelView.setColWidth(10,10);
                this.mExcelView.setColWidth(11,10);
                this.mExcelView.setColWidth(12,15);
                this.mExcelView.setColWidth(13,10);

                // Returning here keeps the default layout below from being appended to the 15891
                // lists.
                return;
            }
            else if(GarletorCache.ActiveVenue.VenueID ==17290)
            {
                // Venue 17290 uses the same three header lists as 15891 but sets no per-column
                // number formats. It fits the sheet to page width with its own margins and uses
                // different widths for columns 1 and 8.
                this.mExcelView.FitToPagesWide();
                this.mExcelView.SetMargins(1.0, 0.0, 0.0, 0.0);
                this.mExcelView.setAllContentAlignment(ContentAlignment.MiddleLeft);
                this.mExcelView.setColWidth(1, 13);
                this.mExcelView.setColWidth(2, 30.83);
                this.mExcelView.setColWidth(3, 6);
                this.mExcelView.setColWidth(4, 13);
                this.mExcelView.setColWidth(5, 13);
                this.mExcelView.setColWidth(6, 5);
                this.mExcelView.setColWidth(7, 13);
                this.mExcelView.setColWidth(8, 32.5);
                this.mExcelView.setColWidth(9, 31.83);
                this.mExcelView.setColWidth(10, 10);
                this.mExcelView.setColWidth(11, 10);
                this.mExcelView.setColWidth(12, 15);
                this.mExcelView.setColWidth(13, 10);
                this.mStayColumns.Add("Product");
                this.mStayColumns.Add("Guest");
                this.mStayColumns.Add("Adults");
                this.mStayColumns.Add("Arrival");
                this.mStayColumns.Add("Departure");
                this.mStayColumns.Add("Nights");
                this.mStayColumns.Add("Car Reg1 No.");
                this.mStayColumns.Add("Notes");

                this.mStayColumns.Add("Restaurant:");
                this.mStayColumns.Add("Pax:");
                this.mStayColumns.Add("Times:");
                this.mStayColumns.Add("Taxi:");
                this.mStayColumns.Add("Time in:");

                this.mArriveColumns.Add("Product");
                this.mArriveColumns.Add("Guest");
                this.mArriveColumns.Add("Adults");
                this.mArriveColumns.Add("Departure");
                this.mArriveColumns.Add("Reason");
                this.mArriveColumns.Add("Nights");
                this.mArriveColumns.Add(GarletorCache.ActiveVenue.ContactText2);
                this.mArriveColumns.Add("Notes");
                this.mArriveColumns.Add(GarletorCache.ActiveVenue.ReservationText1);
                this.mArriveColumns.Add("ETA");
                this.mArriveColumns.Add("");
                this.mArriveColumns.Add(GarletorCache.ActiveVenue.ReservationText3);
                this.mArriveColumns.Add("ETD");

                this.mDepartColumns.Add("Product");
                this.mDepartColumns.Add("Guest");
                this.mDepartColumns.Add("Adults");
                this.mDepartColumns.Add(GarletorCache.ActiveVenue.ReservationText3);
                this.mDepartColumns.Add("ETD");
                this.mDepartColumns.Add("Nights");
                this.mDepartColumns.Add("Car Reg1 No.");
                this.mDepartColumns.Add("Notes");
                this.mDepartColumns.Add("Restaurant:");
                this.mDepartColumns.Add("Pax:");
                this.mDepartColumns.Add("Times:");
                this.mDepartColumns.Add("Taxi:");
                this.mDepartColumns.Add("Time in:");
               
                // Same early return as the 15891 branch, so all three lists stay at 13 entries.
                return;
            }
            this.mStayColumns.Add("Product");
            this.mStayColumns.Add("Guest");
            this.mStayColumns.Add("Adults");
            this.mStayColumns.Add("Arrival");
            this.mStayColumns.Add("Departure");
            this.mStayColumns.Add("Nights");
            this.mStayColumns.Add("Reason");
            this.mStayColumns.Add("Visits");
            this.mStayColumns.Add("Source");
            this.mStayColumns.Add("Car Reg1 No.");
            this.mStayColumns.Add("Notes");
            this.mStayColumns.Add("Restaurant:");
            this.mStayColumns.Add("Pax:");
            this.mStayColumns.Add("Times:");
            this.mStayColumns.Add("Taxi:");
            this.mStayColumns.Add("Time in:");
            this.mArriveColumns.Add("Product");
            this.mArriveColumns.Add("Guest");
            this.mArriveColumns.Add("Adults");
            this.mArriveColumns.Add("Arrival");
            this.mArriveColumns.Add("Departure");
            this.mArriveColumns.Add("Nights");
            this.mArriveColumns.Add("Reason");
            this.mArriveColumns.Add("Visits");
            this.mArriveColumns.Add("Source");
            this.mArriveColumns.Add("Car Reg1 No.");
            this.mArriveColumns.Add("Notes");
            this.mArriveColumns.Add(GarletorCache.ActiveVenue.ContactText1);
            this.mArriveColumns.Add(GarletorCache.ActiveVenue.ContactText2);
            this.mArriveColumns.Add(GarletorCache.ActiveVenue.ReservationText1);
            this.mArriveColumns.Add("ETA");
            this.mArriveColumns.Add(GarletorCache.ActiveVenue.ReservationText3);
            this.mArriveColumns.Add("ETD");
            this.mDepartColumns.Add("Product");
            this.mDepartColumns.Add("Guest");
            this.mDepartColumns.Add("Adults");
            this.mDepartColumns.Add(GarletorCache.ActiveVenue.ReservationText3);
            this.mDepartColumns.Add("ETD");
        }


        /// <summary>
        /// Writes the fixed, non-data parts of the workbook. With pBottom false, it creates the
        /// per-venue extra sheet, activates the data sheet, writes its title rows and sets mRow to
        /// where the next section starts. With pBottom true, reached from DailyArrivals in the
        /// second pass for other venues, it boxes the rows written so far and writes a bold label
        /// row two rows below mRow.
        /// </summary>
        private void HouseListCustomHeader(bool pBottom)
        {
            if (!pBottom)
            {
                // Other venues only. Two extra sheets are added, and the formatting that follows
                // goes to whichever sheet the wrapper then has active. It builds a staff grid of
                // 11 rows: the date on row 1, six column headings on row 2 and role labels down
                // column 2.
                if (GarletorCache.ActiveVenue.VenueID != 17290 && GarletorCache.ActiveVenue.VenueID != 15891)
                {
                    this.mExcelView.addSheet("Meals");
                    this.mExcelView.addSheet("HK Daily");
                    this.mExcelView.FitToPagesWide();
                    this.mExcelView.SetMargins(1.0, 0.0, 0.0, 0.0);
                    this.mExcelView.setPageOrientation(pIsLandscape: true);
                    this.mRow = 1;
                    this.mCol = 1;
                    // Two bordered blocks span rows 1 to 11: columns 1 and 2, and columns 4 to 7.
                    // Column 3 stays unbordered and is narrowed to width 5 further down, leaving a
                    // gap between the blocks.
                    this.mExcelView.setBordersThin(1, 1, 11, 2, Color.Black, ClosedXML.BorderSide.All);
                    this.mExcelView.setBordersThin(1, 4, 11, 7, Color.Black, ClosedXML.BorderSide.All);
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setRowHeight(this.mRow, 30);
                    this.mExcelView.setRowFontSize(this.mRow, 20);
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, "dd MMMM yyyy");
                    // The post-increment moves the cursor to row 2 for the headings. Each heading
                    // call below uses mCol++, so the next column's width and alignment are set
                    // before its text.
                    this.mExcelView.setCellValue(this.mRow++, this.mCol, this.mStartDate.ToString("dd MMMM yyyy"));
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setRowHeight(this.mRow, 18);
                    this.mExcelView.setRowFontSize(this.mRow, 10);
                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                    this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "PRE-BREAKFAST");
                    this.mExcelView.setColWidth(this.mCol, 23);
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                    this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "BREAKFAST");
                    // This is column 3, the gap column. Only its width is set and the cursor skips
                    // past it, so HK lands in column 4 and LATE SHIFT in column 7.
                    this.mExcelView.setColWidth(this.mCol++, 5);
                    this.mExcelView.setColWidth(this.mCol, 23);
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                    this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "HK");
                    this.mExcelView.setColWidth(this.mCol, 60);
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                    this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "ROOMS");
                    this.mExcelView.setColWidth(this.mCol, 30);
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                    this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "EXTRA DUTIES");
                    this.mExcelView.setColWidth(this.mCol, 23);
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                    this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                    // Post-incrementing both cursors here leaves mRow at 3 for the role rows and
                    // mCol at 8.
                    this.mExcelView.setCellValue(this.mRow++, this.mCol++, "LATE SHIFT");
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    this.mExcelView.setRowHeight(this.mRow, 68);
                    // Role labels go in column 2, one per row from row 3 to row 8, each row 68
                    // high and in 12-point font.
                    this.mExcelView.setCellValue(this.mRow++, 2, "CHEF");
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    this.mExcelView.setRowHeight(this.mRow, 68);
                    this.mExcelView.setCellValue(this.mRow++, 2, "WAITER 1");
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    this.mExcelView.setRowHeight(this.mRow, 68);
                    this.mExcelView.setCellValue(this.mRow++, 2, "WAITER 2");
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    this.mExcelView.setRowHeight(this.mRow, 68);
                    this.mExcelView.setCellValue(this.mRow++, 2, "SCULLERY");
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    this.mExcelView.setRowHeight(this.mRow, 68);
                    this.mExcelView.setCellValue(this.mRow++, 2, "RUNNER");
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    this.mExcelView.setRowHeight(this.mRow, 68);
                    this.mExcelView.setCellValue(this.mRow++, 2, "POOL");
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    // Rows 9 to 11 only get height and font size, with no label, so the bordered
                    // grid keeps the same row height down to its last row, 11.
                    this.mExcelView.setRowHeight(this.mRow++, 68);
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    this.mExcelView.setRowHeight(this.mRow++, 68);
                    this.mExcelView.setRowFontSize(this.mRow, 12);
                    this.mExcelView.setRowHeight(this.mRow++, 68);
                    // mCol is 8 at this point, the first column to the right of the grid.
                    this.mExcelView.setColWidth(this.mCol, 21);
                }
                // Venue 15891 gets a form on its own sheet: fixed column widths, row heights for
                // rows 1 to 46, borders, labels, grey fills and alignment, all at literal cell
                // positions. Only the date cell depends on input; nothing in this block reads mRow
                // or mCol.
                if (GarletorCache.ActiveVenue.VenueID == 15891)
                {
                    this.mExcelView.addSheet("Duty Managers Daily");
                    this.mExcelView.FitToPagesWide();
                    this.mExcelView.SetMargins(0.19, 0.15, 0.3, 0.4);
                    this.mExcelView.setColWidth(1, 16.0);
                    this.mExcelView.setColWidth(2, 11.0);
                    this.mExcelView.setColWidth(3, 16.0);
                    this.mExcelView.setColWidth(4, 11.0);
                    this.mExcelView.setColWidth(5, 11.67);
                    this.mExcelView.setColWidth(6, 11.0);
                    this.mExcelView.setColWidth(7, 09.67);
                    this.mExcelView.setColWidth(8, 12.17);
                    this.mExcelView.setColWidth(9, 08.5);
                    this.mExcelView.setColWidth(10, 09.5);
                    this.mExcelView.setColWidth(11, 18.17);

                    // Heights are set row by row for rows 1 to 46. Row 9, at 10.5, is the thin
                    // empty row between the top blocks and the room grid that starts on row 10.
                    this.mExcelView.setRowHeight(1, 15.75);
                    this.mExcelView.setRowHeight(2, 18);
                    this.mExcelView.setRowHeight(3, 18.75);
                    this.mExcelView.setRowHeight(4, 18.75);
                    this.mExcelView.setRowHeight(5, 18.75);
                    this.mExcelView.setRowHeight(6, 18.75);
                    this.mExcelView.setRowHeight(7, 18.75);
                    this.mExcelView.setRowHeight(8, 18.75);
                    this.mExcelView.setRowHeight(9, 10.5);
                    this.mExcelView.setRowHeight(10, 18.75);
                    this.mExcelView.setRowHeight(11, 19.00);
                    this.mExcelView.setRowHeight(12, 19.00);
                    this.mExcelView.setRowHeight(13, 19.00);
                    this.mExcelView.setRowHeight(14, 19.00);
                    this.mExcelView.setRowHeight(15, 19.00);
                    this.mExcelView.setRowHeight(16, 19.00);
                    this.mExcelView.setRowHeight(17, 19.00);
                    this.mExcelView.setRowHeight(18, 19.00);
                    this.mExcelView.setRowHeight(19, 19.00);
                    this.mExcelView.setRowHeight(20, 19.00);
                    this.mExcelView.setRowHeight(21, 19.00);
                    this.mExcelView.setRowHeight(22, 19.00);
                    this.mExcelView.setRowHeight(23, 19.00);
                    this.mExcelView.setRowHeight(24, 19.00);
                    this.mExcelView.setRowHeight(25, 19.00);
                    this.mExcelView.setRowHeight(26, 19.00);
                    this.mExcelView.setRowHeight(27, 19.00);
                    this.mExcelView.setRowHeight(28, 19.00);
                    this.mExcelView.setRowHeight(29, 19.00);
                    this.mExcelView.setRowHeight(30, 19.00);
                    this.mExcelView.setRowHeight(31, 19.00);
                    this.mExcelView.setRowHeight(32, 19.00);
                    this.mExcelView.setRowHeight(33, 19.00);
                    this.mExcelView.setRowHeight(34, 19.00);
                    this.mExcelView.setRowHeight(35, 19.00);
                    this.mExcelView.setRowHeight(36, 19.00);
                    this.mExcelView.setRowHeight(37, 19.00);
                    this.mExcelView.setRowHeight(38, 19.00);
                    this.mExcelView.setRowHeight(39, 19.00);
                    this.mExcelView.setRowHeight(40, 19.00);
                    this.mExcelView.setRowHeight(41, 19.00);
                    this.mExcelView.setRowHeight(42, 19.00);
                    this.mExcelView.setRowHeight(43, 19.00);
                    this.mExcelView.setRowHeight(44, 19.00);
                    this.mExcelView.setRowHeight(45, 19.00);
                    this.mExcelView.setRowHeight(46, 18.50);

                    //Borders
                    this.mExcelView.setBorderOutsideThin(1, 1, 1, 11, Color.Black); //1st Row TOP Border

                    this.mExcelView.setBordersThin(2, 1, 2, 11, Color.Black, ClosedXML.BorderSide.All); //2nd row Borders

                    this.mExcelView.setBordersThin(3, 1, 3, 3, Color.Black, ClosedXML.BorderSide.All); //2nd block Title Borders
                    this.mExcelView.setBorderOutsideThin(3, 5, 3, 7, Color.Black); //3rd block Title Borders
                    this.mExcelView.setBorderOutsideThin(3, 8, 3, 10, Color.Black); //4th block Title Borders

                    this.mExcelView.setBordersThin(4, 1, 7, 10, Color.Black, ClosedXML.BorderSide.All); //2nd block content Borders

                    // Row 8 holds the Scullery line of the breakfast block and is bordered
                    // separately from the rows 4 to 7 block above it.
                    this.mExcelView.setBordersThin(8, 1, 8, 4, Color.Black, ClosedXML.BorderSide.All);

                    //The column for rooms
                    this.mExcelView.setBordersThin(10, 1, 46, 6, Color.Black, ClosedXML.BorderSide.All);

                    //The Other Common Area
                    this.mExcelView.setBordersThin(10, 8, 46, 11, Color.Black, ClosedXML.BorderSide.All);

                    //Bold Titles
                    this.mExcelView.setRowFontBold(1);
                    // Column 4 of rows 4 to 8 holds the ':' complete markers of the breakfast
                    // block.
                    for (int row = 4; row <= 8; row++)
                    {
                        this.mExcelView.setCellFontBold(row, 4);
                    }
                    // Rooms occupy the odd rows 11 to 45, 18 rooms in all, each followed by a
                    // blank row. Columns 4 and 5 on those rows hold the Start and Complete ':'
                    // markers, bolded here and by the next loop.
                    for (int row = 11; row <= 45; row+=2)
                    {
                        this.mExcelView.setCellFontBold(row, 4);
                    }
                    for (int row = 11; row <= 45; row+=2)
                    {
                        this.mExcelView.setCellFontBold(row, 5);
                    }

                    // Rows 5 to 8 of column 10 are the shopping block's Complete cells.
                    for (int howmanyitems = 5; howmanyitems <= 8; howmanyitems++)
                    {
                        this.mExcelView.setCellFontBold(howmanyitems, 10);
                    }

                    //Bold other common areas
                    for (int c = 12; c <= 26; c++)
                    {
                        this.mExcelView.setCellFontBold(c, 11);
                    }

                    //MAINTENANCE
                    for (int c = 29; c <= 39; c++)
                    {
                        this.mExcelView.setCellFontBold(c, 11);
                    }

                    //Cells Fonts
                    this.mExcelView.setCellFontSize(1, 1, 12);
                    this.mExcelView.setCellFontSize(1, 8, 12);
                    this.mExcelView.setCellFontSize(1, 9, 10);

                    // Title row: the sheet title in column 1, a date label in column 8 and the
                    // date in column 9.
                    this.mExcelView.setCellValue(1, 1, "GHA: MANAGERS DAILY SHEET");
                    this.mExcelView.setCellValue(1, 8, "DATE :");
                    this.mExcelView.setCellFormat(1, 9, "dddd, d MMMM, yyyy");
                    // The form is dated the day after mStartDate, written as a preformatted
                    // string. This matches the special venues' data sections, which also cover the
                    // following day.
                    this.mExcelView.setCellValue(1, 9, this.mStartDate.AddDays(1).ToString("dddd, d MMMM, yyyy"));
                    //2nd row Title
                    this.mExcelView.setCellValue(2, 1, "7am - 10am");
                    // The four time-slot titles sit in columns 1, 4, 7 and 10. The grey-fill loop
                    // further down steps by 3 to shade exactly these cells.
                    this.mExcelView.setCellValue(2, 4, "10am to 5pm");
                    this.mExcelView.setCellValue(2, 7, "5pm to 8pm");
                    this.mExcelView.setCellValue(2, 10, "8pm to 7am");

                    //3rd row Title
                    this.mExcelView.setCellValue(3, 1, "BREAKFAST");
                    this.mExcelView.setCellValue(3, 2, "Staff Member");
                    this.mExcelView.setCellValue(3, 4, "Complete");
                    this.mExcelView.setCellValue(3, 5, "LAUNDRY");
                    this.mExcelView.setCellValue(3, 8, "SHOPPING");

                    this.mExcelView.setCellValue(4, 1, "Cook");
                    this.mExcelView.setCellValue(4, 4, ":");

                    this.mExcelView.setCellValue(4, 5, "Person");

                    this.mExcelView.setCellValue(4, 8, "Shop");
                    this.mExcelView.setCellValue(4, 9, "Person");
                    this.mExcelView.setCellValue(4, 10, "Complete");

                    this.mExcelView.setCellValue(5, 1, "Server 1");
                    this.mExcelView.setCellValue(5, 4, ":");

                    this.mExcelView.setCellValue(5, 8, "Woolies");
                    this.mExcelView.setCellValue(5, 10, ":");

                    this.mExcelView.setCellValue(6, 1, "Server 2");
                    this.mExcelView.setCellValue(6, 4, ":");

                    this.mExcelView.setCellValue(6, 5, "Load");

                    this.mExcelView.setCellValue(6, 8, "P n P");
                    this.mExcelView.setCellValue(6, 10, ":");

                    this.mExcelView.setCellValue(7, 5, "Backup Person");

                    this.mExcelView.setCellValue(8, 1, "Scullery");
                    this.mExcelView.setCellValue(8, 4, ":");         
                    
                    // Row 10 is the header of the room grid (columns 1 to 6) and, in column 8, the
                    // title of the common-areas list that runs beside it.
                    this.mExcelView.setCellValue(10, 1, "Room");
                    this.mExcelView.setCellValue(10, 2, "Status");
                    this.mExcelView.setCellValue(10, 3, "Staff Member");
                    this.mExcelView.setCellValue(10, 4, "Start");
                    this.mExcelView.setCellValue(10, 5, "Complete");
                    this.mExcelView.setCellValue(10, 6, "C/L/M/I");

                    this.mExcelView.setCellValue(10, 8, "COMMON AREAS");

                    //Product list for the Rooms

                    this.mExcelView.setCellValue(11, 1, "'R01");
                    // Each room row gets the same status text in column 2 and ':' in columns 4 and
                    // 5. The next room follows two rows down, while the list in column 8 fills
                    // every row.
                    this.mExcelView.setCellValue(11, 2, "CO   M    E");
                    this.mExcelView.setCellValue(11, 4, ":");
                    this.mExcelView.setCellValue(11, 5, ":");

                    this.mExcelView.setCellValue(11, 8, "Area");
                    this.mExcelView.setCellValue(11, 9, "Staff Member");
                    this.mExcelView.setCellValue(11, 11, "Complete");

                    this.mExcelView.setCellValue(12, 8, "Reception");
                    this.mExcelView.setCellValue(12, 11, ":");

                    this.mExcelView.setCellValue(13, 1, "'R02");
                    this.mExcelView.setCellValue(13, 2, "CO   M    E");
                    this.mExcelView.setCellValue(13, 4, ":");
                    this.mExcelView.setCellValue(13, 5, ":");

                    this.mExcelView.setCellValue(13, 8, "Lounge/Bar");
                    this.mExcelView.setCellValue(13, 11, ":");

                    //Deck
                    this.mExcelView.setCellValue(14, 8, "Deck");
                    this.mExcelView.setCellValue(14, 11, ":");

                    this.mExcelView.setCellValue(15, 1, "'R06");
                    this.mExcelView.setCellValue(15, 2, "CO   M    E");
                    this.mExcelView.setCellValue(15, 4, ":");
                    this.mExcelView.setCellValue(15, 5, ":");

                    this.mExcelView.setCellValue(15, 8, "Tea Station");
                    this.mExcelView.setCellValue(15, 11, ":");

                    //Stairs to Pool
                    this.mExcelView.setCellValue(16, 8, "Stairs to Pool");
                    this.mExcelView.setCellValue(16, 11, ":");

                    this.mExcelView.setCellValue(17, 1, "'R07");
                    this.mExcelView.setCellValue(17, 2, "CO   M    E");
                    this.mExcelView.setCellValue(17, 4, ":");
                    this.mExcelView.setCellValue(17, 5, ":");

                    this.mExcelView.setCellValue(17, 8, "Pool Area");
                    this.mExcelView.setCellValue(17, 11, ":");

                    this.mExcelView.setCellValue(18, 8, "Crystal");
                    this.mExcelView.setCellValue(18, 11, ":");

                    this.mExcelView.setCellValue(19, 1, "'R18");
                    this.mExcelView.setCellValue(19, 2, "CO   M    E");
                    this.mExcelView.setCellValue(19, 4, ":");
                    this.mExcelView.setCellValue(19, 5, ":");

                    this.mExcelView.setCellValue(19, 8, "Louise");
                    this.mExcelView.setCellValue(19, 11, ":");

                    this.mExcelView.setCellValue(20, 8, "Guest Loo");
                    this.mExcelView.setCellValue(20, 11, ":");

                    this.mExcelView.setCellValue(21, 1, "'R05");
                    this.mExcelView.setCellValue(21, 2, "CO   M    E");
                    this.mExcelView.setCellValue(21, 4, ":");
                    this.mExcelView.setCellValue(21, 5, ":");

                    this.mExcelView.setCellValue(21, 8, "Murray");
                    this.mExcelView.setCellValue(21, 11, ":");

                    this.mExcelView.setCellValue(22, 8, "Owner's Stoep");
                    this.mExcelView.setCellValue(22, 11, ":");

                    this.mExcelView.setCellValue(23, 1, "'R08");
                    this.mExcelView.setCellValue(23, 2, "CO   M    E");
                    this.mExcelView.setCellValue(23, 4, ":");
                    this.mExcelView.setCellValue(23, 5, ":");

                    this.mExcelView.setCellValue(23, 8, "Stairs to R16");
                    this.mExcelView.setCellValue(23, 11, ":");

                    this.mExcelView.setCellValue(24, 8, "Staff Room");
                    this.mExcelView.setCellValue(24, 11, ":");

                    this.mExcelView.setCellValue(25, 1, "'R09");
                    this.mExcelView.setCellValue(25, 2, "CO   M    E");
                    this.mExcelView.setCellValue(25, 4, ":");
                    this.mExcelView.setCellValue(25, 5, ":");

                    this.mExcelView.setCellValue(25, 8, "Staff Loo");
                    this.mExcelView.setCellValue(25, 11, ":");

                    this.mExcelView.setCellValue(26, 8, "Under Deck");
                    this.mExcelView.setCellValue(26, 11, ":");

                    this.mExcelView.setCellValue(27, 1, "'R11");
                    this.mExcelView.setCellValue(27, 2, "CO   M    E");
                    this.mExcelView.setCellValue(27, 4, ":");
                    this.mExcelView.setCellValue(27, 5, ":");

                    // Row 27 starts the maintenance list in the same column 8, with its own
                    // Area/Staff Member/Complete header on row 28.
                    this.mExcelView.setCellValue(27, 8, "MAINTENANCE");
                    this.mExcelView.setCellValue(27, 11, ":");

                    this.mExcelView.setCellValue(28, 8, "Area");
                    this.mExcelView.setCellValue(28, 9, "Staff Member");
                    this.mExcelView.setCellValue(28, 11, "Complete");

                    this.mExcelView.setCellValue(29, 1, "'R10");
                    this.mExcelView.setCellValue(29, 2, "CO   M    E");
                    this.mExcelView.setCellValue(29, 4, ":");
                    this.mExcelView.setCellValue(29, 5, ":");

                    this.mExcelView.setCellValue(29, 8, "Pool");
                    this.mExcelView.setCellValue(29, 11, ":");

                    this.mExcelView.setCellValue(30, 8, "Pool Area");
                    this.mExcelView.setCellValue(30, 11, ":");

                    this.mExcelView.setCellValue(31, 1, "'R12");
                    this.mExcelView.setCellValue(31, 2, "CO   M    E");
                    this.mExcelView.setCellValue(31, 4, ":");
                    this.mExcelView.setCellValue(31, 5, ":");

                    this.mExcelView.setCellValue(31, 8, "to Rm17");
                    this.mExcelView.setCellValue(31, 11, ":");

                    this.mExcelView.setCellValue(32, 8, "to Rm10 Stoep");
                    this.mExcelView.setCellValue(32, 11, ":");

                    this.mExcelView.setCellValue(33, 1, "'R17");
                    this.mExcelView.setCellValue(33, 2, "CO   M    E");
                    this.mExcelView.setCellValue(33, 4, ":");
                    this.mExcelView.setCellValue(33, 5, ":");

                    this.mExcelView.setCellValue(33, 8, "Oak Rd");
                    this.mExcelView.setCellValue(33, 11, ":");

                    this.mExcelView.setCellValue(34, 8, "Elm Rd");
                    this.mExcelView.setCellValue(34, 11, ":");

                    this.mExcelView.setCellValue(35, 1, "'R03");
                    this.mExcelView.setCellValue(35, 2, "CO   M    E");
                    this.mExcelView.setCellValue(35, 4, ":");
                    this.mExcelView.setCellValue(35, 5, ":");

                    this.mExcelView.setCellValue(35, 8, "Cosmetics");
                    this.mExcelView.setCellValue(35, 11, ":");

                    this.mExcelView.setCellValue(36, 8, "Tvs's");
                    this.mExcelView.setCellValue(36, 11, ":");

                    this.mExcelView.setCellValue(37, 1, "'R04");
                    this.mExcelView.setCellValue(37, 2, "CO   M    E");
                    this.mExcelView.setCellValue(37, 4, ":");
                    this.mExcelView.setCellValue(37, 5, ":");

                    this.mExcelView.setCellValue(37, 8, "Lights");
                    this.mExcelView.setCellValue(37, 11, ":");

                    this.mExcelView.setCellValue(38, 8, "Plumbing");
                    this.mExcelView.setCellValue(38, 11, ":");

                    this.mExcelView.setCellValue(39, 1, "'R14");
                    this.mExcelView.setCellValue(39, 2, "CO   M    E");
                    this.mExcelView.setCellValue(39, 4, ":");
                    this.mExcelView.setCellValue(39, 5, ":");

                    this.mExcelView.setCellValue(39, 8, "Mobile Phones");
                    this.mExcelView.setCellValue(39, 11, ":");

                    // Row 40 starts the bar set-up list, with its header row on 41.
                    this.mExcelView.setCellValue(40, 8, "BAR SET UP");

                    this.mExcelView.setCellValue(41, 1, "'R15");
                    this.mExcelView.setCellValue(41, 2, "CO   M    E");
                    this.mExcelView.setCellValue(41, 4, ":");
                    this.mExcelView.setCellValue(41, 5, ":");

                    this.mExcelView.setCellValue(41, 8, "Items");
                    this.mExcelView.setCellValue(41, 9, "Staff Member");
                    this.mExcelView.setCellValue(41, 11, "Complete");

                    this.mExcelView.setCellValue(42, 8, "Stocked");

                    this.mExcelView.setCellValue(43, 1, "'R16");
                    this.mExcelView.setCellValue(43, 2, "CO   M    E");
                    this.mExcelView.setCellValue(43, 4, ":");
                    this.mExcelView.setCellValue(43, 5, ":");

                    this.mExcelView.setCellValue(43, 8, "Glasses");

                    this.mExcelView.setCellValue(44, 8, "Ice");

                    this.mExcelView.setCellValue(45, 1, "'R13");
                    this.mExcelView.setCellValue(45, 2, "CO   M    E");
                    this.mExcelView.setCellValue(45, 4, ":");
                    this.mExcelView.setCellValue(45, 5, ":");

                    this.mExcelView.setCellValue(45, 8, "Tot Tray");

                    this.mExcelView.setCellValue(46, 8, "Lemon");

                    for (int Columnscols = 1; Columnscols <= 8; Columnscols++)
                    {
                        // Light grey fill (RGB 217,217,217) for columns 1 to 8 of the title row.
                        this.mExcelView.setCellColor(1, Columnscols, Color.FromArgb(217, 217, 217));
                    }

                    // Stepping by 3 shades columns 1, 4, 7 and 10 of row 2, the cells holding the
                    // time-slot titles.
                    for (int Columnscols = 1; Columnscols <= 10; Columnscols+=3)
                    {
                        this.mExcelView.setCellColor(2, Columnscols, Color.FromArgb(217, 217, 217));
                    }

                    //3rd Row Color all
                    for (int Columnscols = 1; Columnscols <= 10; Columnscols++)
                    {
                        this.mExcelView.setCellColor(3, Columnscols, Color.FromArgb(217, 217, 217));
                    }

                    //4th Row Color 3rd block
                    for (int Columnscols = 8; Columnscols <= 10; Columnscols++)
                    {
                        this.mExcelView.setCellColor(4, Columnscols, Color.FromArgb(217, 217, 217));
                    }

                    //10th Row Color all
                    for (int Columnscols = 1; Columnscols <= 6; Columnscols++)
                    {
                        this.mExcelView.setCellColor(10, Columnscols, Color.FromArgb(217, 217, 217));
                    }

                    // The loop variable named row runs over columns 8 to 11. It shades the title
                    // row and header row of each list in that column band: rows 10 and 11 (common
                    // areas), 27 and 28 (maintenance), and 40 and 41 (bar set-up).
                    for (int row = 8; row <= 11; row++)
                    {
                        this.mExcelView.setCellColor(10, row, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(11, row, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(27, row, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(28, row, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(40, row, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(41, row, Color.FromArgb(217, 217, 217));
                    }

                    // Area names in column 8 of rows 12 to 26 are shaded; the maintenance and bar
                    // lists below get no such fill.
                    for (int row = 12; row <= 26; row++)
                    {
                        this.mExcelView.setCellColor(row, 8, Color.FromArgb(217, 217, 217));
                    }

                    //The Room Columns
                    for (int room = 11; room<=45; room+=2)
                    {
                        this.mExcelView.setCellColor(room, 1, Color.FromArgb(217, 217, 217));
                    }

                    // Centre alignment is applied to the whole sheet first, then the title cells
                    // are set back to left. These overrides must come after the blanket call.
                    this.mExcelView.setAllContentAlignment(ContentAlignment.MiddleCenter);
                    this.mExcelView.setCellContentAlignment(1, 1, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(1, 8, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(2, 4, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(2, 7, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(3, 5, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(3, 8, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(10, 8, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(27, 8, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(40, 8, ContentAlignment.MiddleLeft);
                    // Wraps the date cell in column 9, which holds the long weekday form of the
                    // date.
                    this.mExcelView.setCellWrapText(1, 9);
                }
                else if(GarletorCache.ActiveVenue.VenueID == 17290)
                {
                    // Venue 17290's form follows the same pattern on a 12-column grid. Columns 8
                    // and 10 are very narrow spacers, and rooms take the odd rows 11 to 27 (9
                    // rooms). Common areas run down column 9 with Complete markers in column 12.
                    // The bar set-up, maintenance and shopping blocks fill rows 30 to 40.
                    this.mExcelView.addSheet("GHB Managers Daily");
                    this.mExcelView.SetMargins(0.19, 0.15, 0.3, 0.4);

                    this.mExcelView.setColWidth(1, 8.67);
                    this.mExcelView.setColWidth(2, 11.83);
                    this.mExcelView.setColWidth(3, 11.83);
                    this.mExcelView.setColWidth(4, 11.83);
                    this.mExcelView.setColWidth(5, 11.83);
                    this.mExcelView.setColWidth(6, 11.83);
                    this.mExcelView.setColWidth(7, 9.33);
                    this.mExcelView.setColWidth(8, 0.91);
                    this.mExcelView.setColWidth(9, 18.17);
                    this.mExcelView.setColWidth(10, 1.5);
                    this.mExcelView.setColWidth(11, 19.67);
                    this.mExcelView.setColWidth(12, 9.67);

                    // Heights are fixed for rows 1 to 46. The small values (8.25 to 11.25) fall on
                    // rows 3, 8, 9, 29 to 31, 37 and 41 to 46, and row 40 is the tallest at 36.
                    this.mExcelView.setRowHeight(1, 15.75);
                    this.mExcelView.setRowHeight(2, 18);
                    this.mExcelView.setRowHeight(3, 11.25);
                    this.mExcelView.setRowHeight(4, 18.75);
                    this.mExcelView.setRowHeight(5, 18.75);
                    this.mExcelView.setRowHeight(6, 18.75);
                    this.mExcelView.setRowHeight(7, 18.75);
                    this.mExcelView.setRowHeight(8, 10.5);
                    this.mExcelView.setRowHeight(9, 11.25);
                    this.mExcelView.setRowHeight(10, 23);
                    this.mExcelView.setRowHeight(11, 23);
                    this.mExcelView.setRowHeight(12, 23);
                    this.mExcelView.setRowHeight(13, 23);
                    this.mExcelView.setRowHeight(14, 23);
                    this.mExcelView.setRowHeight(15, 23);
                    this.mExcelView.setRowHeight(16, 23);
                    this.mExcelView.setRowHeight(17, 23);
                    this.mExcelView.setRowHeight(18, 23);
                    this.mExcelView.setRowHeight(19, 23);
                    this.mExcelView.setRowHeight(20, 23);
                    this.mExcelView.setRowHeight(21, 23);
                    this.mExcelView.setRowHeight(22, 23);
                    this.mExcelView.setRowHeight(23, 23);
                    this.mExcelView.setRowHeight(24, 23);
                    this.mExcelView.setRowHeight(25, 23);
                    this.mExcelView.setRowHeight(26, 23);
                    this.mExcelView.setRowHeight(27, 23);
                    this.mExcelView.setRowHeight(28, 22.50);
                    this.mExcelView.setRowHeight(29, 9.00);
                    this.mExcelView.setRowHeight(30, 9.75);
                    this.mExcelView.setRowHeight(31, 9.75);
                    this.mExcelView.setRowHeight(32, 17.25);
                    this.mExcelView.setRowHeight(33, 17.25);
                    this.mExcelView.setRowHeight(34, 17.25);
                    this.mExcelView.setRowHeight(35, 16.50);
                    this.mExcelView.setRowHeight(36, 16.50);
                    this.mExcelView.setRowHeight(37, 8.25);
                    this.mExcelView.setRowHeight(38, 16.50);
                    this.mExcelView.setRowHeight(39, 16.50);
                    this.mExcelView.setRowHeight(40, 36.00);
                    this.mExcelView.setRowHeight(41, 11.25);
                    this.mExcelView.setRowHeight(42, 11.25);
                    this.mExcelView.setRowHeight(43, 11.25);
                    this.mExcelView.setRowHeight(44, 11.25);
                    this.mExcelView.setRowHeight(45, 11.25);
                    this.mExcelView.setRowHeight(46, 11.25);

                    //Put borders Around the first table
                    this.mExcelView.setBorderOutsideThin(1, 1, 40, 12, Color.Black);

                    // The second box outlines the rooms block, rows 9 to 28 across columns 1 to 7.
                    this.mExcelView.setBorderOutsideThin(9, 1, 28, 7, Color.Black);

                    //Put top border around the first row
                    this.mExcelView.setBorderOutsideThin(1, 1, 1, 12, Color.Black);

                    //Put borders Around the Daily meals table
                    this.mExcelView.setBorderOutsideThin(2, 2, 2, 3, Color.Black);
                    this.mExcelView.setBorderOutsideThin(4, 2, 4, 3, Color.Black);
                    this.mExcelView.setBorderOutsideThin(5, 2, 5, 3, Color.Black);
                    this.mExcelView.setBorderOutsideThin(6, 2, 6, 3, Color.Black);
                    //Scullery
                    this.mExcelView.setBorderOutsideThin(7, 2, 7, 3, Color.Black);

                    //Below BreakFast title
                    this.mExcelView.setBordersThin(2, 1, 7, 1, Color.Black, ClosedXML.BorderSide.All);
                    this.mExcelView.setBordersThin(2, 4, 2, 12, Color.Black, ClosedXML.BorderSide.All);
                    this.mExcelView.setBordersThin(3, 4, 7, 7, Color.Black, ClosedXML.BorderSide.All);

                    this.mExcelView.setBorderOutsideThin(9, 1, 9, 7, Color.Black);
                    this.mExcelView.setBorderOutsideThin(9, 9, 9, 12, Color.Black);
                    this.mExcelView.setBordersThin(10, 1, 10, 7, Color.Black, ClosedXML.BorderSide.All);

                    //Under Room list table
                    for (int roos=11; roos<=27; roos+=2)
                    {
                        // Only the odd room rows get full grid borders. The even rows between
                        // rooms lie inside the rows 9 to 28 box without inner lines.
                        this.mExcelView.setBordersThin(roos, 1, roos, 7, Color.Black, ClosedXML.BorderSide.All);
                    }
                    
                    //Under Common Areas
                    this.mExcelView.setBordersThin(10, 9, 28, 12, Color.Black, ClosedXML.BorderSide.All);

                    //Table 3
                    //High light all the BAR SET UP
                    this.mExcelView.setBorderOutsideThin(30, 1, 30, 3, Color.Black);

                    this.mExcelView.setBorderOutsideThin(38, 1, 38, 3, Color.Black);
                    this.mExcelView.setBorderOutsideThin(30, 5, 30, 12, Color.Black);

                    //Table 4
                    this.mExcelView.setBorderOutsideThin(31, 5, 40, 12, Color.Black);
                    this.mExcelView.setBorderOutsideThin(39, 1, 39, 2, Color.Black);
                    this.mExcelView.setBorderOutsideThin(40, 1, 40, 2, Color.Black);
                    this.mExcelView.setBordersThin(39, 3, 40, 3, Color.Black, ClosedXML.BorderSide.All);

                    //Below BAR SET UP
                    this.mExcelView.setBordersThin(31, 1, 36, 3, Color.Black, ClosedXML.BorderSide.All);

                    this.mExcelView.setRowFontBold(1);

                    //breakfast column bold
                    for (int days=4; days<=7;days++)
                    { 
                        this.mExcelView.setCellFontBold(days, 4);
                    }

                    //Rooms columns
                    for (int roos=11; roos<=27; roos+=2)
                    {
                        this.mExcelView.setCellFontBold(roos, 4);
                        this.mExcelView.setCellFontBold(roos, 5);
                    }

                    // Column 12 of rows 11 to 28 holds the common-area ':' markers.
                    for (int Area = 11; Area<=28;Area++)
                    {
                        this.mExcelView.setCellFontBold(Area, 12);
                    }

                    // Column 3 of rows 32 and 40 holds the ':' markers of the bar set-up and
                    // shopping blocks.
                    this.mExcelView.setCellFontBold(32, 3);
                    this.mExcelView.setCellFontBold(40, 3);

                    //Cells Fonts
                    this.mExcelView.setCellFontSize(1, 1, 12);
                    this.mExcelView.setCellFontSize(1, 6, 12);
                    this.mExcelView.setCellFontSize(1, 7, 10);

                    // The title row mirrors the 15891 form, but with the date label in column 6
                    // and the date in column 7.
                    this.mExcelView.setCellValue(1, 1, "GHB : MANAGERS DAILY SHEET");
                    this.mExcelView.setCellValue(1, 6, "DATE :");

                    this.mExcelView.setCellFormat(1, 7, "dddd, d MMMM, yyyy");
                    this.mExcelView.setCellValue(1, 7, this.mStartDate.AddDays(1).ToString("dddd, d MMMM, yyyy") ); //Get the value for the next day 

                    //2nd row Title
                    this.mExcelView.setCellValue(2, 1, "7am - 7pm");
                    this.mExcelView.setCellValue(2, 4, "10am - 8pm");
                    this.mExcelView.setCellValue(2, 8, "7pm to 7am");

                    //3rd row Title table 1
                    this.mExcelView.setCellValue(3, 1, "B/Fast:");                  
                    this.mExcelView.setCellValue(3, 2, "HOUSE KEEPER:");
                    this.mExcelView.setCellValue(3, 4, "Complete");
                    this.mExcelView.setCellValue(3, 5, "LAUNDRY");

                    this.mExcelView.setCellValue(4, 1, "Cook");
                    this.mExcelView.setCellValue(4, 4, ":");
                    this.mExcelView.setCellValue(4, 5, "Person:");

                    this.mExcelView.setCellValue(5, 1, "Server 1");
                    this.mExcelView.setCellValue(5, 4, ":");

                    this.mExcelView.setCellValue(6, 1, "Server 2");
                    this.mExcelView.setCellValue(6, 4, ":");                         
               
                    this.mExcelView.setCellValue(7, 1, "Scullery");
                    this.mExcelView.setCellValue(7, 4, ":");
                    this.mExcelView.setCellValue(7, 5, "Load:");

                    this.mExcelView.setCellValue(9, 1, "ROOMS");

                    this.mExcelView.setCellValue(9, 9, "COMMON AREAS");

                    this.mExcelView.setCellValue(10, 1, "Room");
                    this.mExcelView.setCellValue(10, 2, "Status");
                    this.mExcelView.setCellValue(10, 3, "H/K's");
                    this.mExcelView.setCellValue(10, 4, "Start");
                    this.mExcelView.setCellValue(10, 5, "Complete");
                    this.mExcelView.setCellValue(10, 6, "C/T/L/P/M/I");

                    this.mExcelView.setCellValue(10, 9, "Area");
                    this.mExcelView.setCellValue(10, 10, "H/K's");
                    this.mExcelView.setCellValue(10, 12, "Complete");

                    //Product list for the Rooms
                    this.mExcelView.setCellValue(11, 1, "'Isabella");
                    // Same room-row pattern as the 15891 form: status text in column 2 and ':'
                    // markers in columns 4 and 5 on each odd row.
                    this.mExcelView.setCellValue(11, 2, "CO   M    E");
                    this.mExcelView.setCellValue(11, 4, ":");
                    this.mExcelView.setCellValue(11, 5, ":");

                    //Common areas
                    this.mExcelView.setCellValue(11, 9, "Downstairs");
                    this.mExcelView.setCellValue(11, 12, ":");

                    this.mExcelView.setCellValue(12, 9, "3 x Tea Stations");
                    this.mExcelView.setCellValue(12, 12, ":");

                    this.mExcelView.setCellValue(13, 1, "'Emily");
                    this.mExcelView.setCellValue(13, 2, "CO   M    E");
                    this.mExcelView.setCellValue(13, 4, ":");
                    this.mExcelView.setCellValue(13, 5, ":");

                    //Common areas
                    this.mExcelView.setCellValue(13, 9, "Mountain Terrace");
                    this.mExcelView.setCellValue(13, 12, ":");

                    this.mExcelView.setCellValue(14, 9, "Staircase");
                    this.mExcelView.setCellValue(14, 12, ":");

                    this.mExcelView.setCellValue(15, 1, "'Caroline");
                    this.mExcelView.setCellValue(15, 2, "CO   M    E");
                    this.mExcelView.setCellValue(15, 4, ":");
                    this.mExcelView.setCellValue(15, 5, ":");

                    //Common areas
                    this.mExcelView.setCellValue(15, 9, "Windows");
                    this.mExcelView.setCellValue(15, 12, ":");

                    this.mExcelView.setCellValue(16, 9, "Pool Decking");
                    this.mExcelView.setCellValue(16, 12, ":");

                    this.mExcelView.setCellValue(17, 1, "'Sue");
                    this.mExcelView.setCellValue(17, 2, "CO   M    E");
                    this.mExcelView.setCellValue(17, 4, ":");
                    this.mExcelView.setCellValue(17, 5, ":");

                    //Common areas
                    this.mExcelView.setCellValue(17, 9, "Pool");
                    this.mExcelView.setCellValue(17, 12, ":");

                    this.mExcelView.setCellValue(18, 9, "Staff / Guest Loo");
                    this.mExcelView.setCellValue(18, 12, ":");

                    this.mExcelView.setCellValue(19, 1, "'Ash");
                    this.mExcelView.setCellValue(19, 2, "CO   M    E");
                    this.mExcelView.setCellValue(19, 4, ":");
                    this.mExcelView.setCellValue(19, 5, ":");

                    //Common areas
                    this.mExcelView.setCellValue(19, 9, "Kitchen");
                    this.mExcelView.setCellValue(19, 12, ":");

                    this.mExcelView.setCellValue(20, 9, "Bin Store ");
                    this.mExcelView.setCellValue(20, 12, ":");

                    this.mExcelView.setCellValue(21, 1, "'Joy");
                    this.mExcelView.setCellValue(21, 2, "CO   M    E");
                    this.mExcelView.setCellValue(21, 4, ":");
                    this.mExcelView.setCellValue(21, 5, ":");

                    //Common areas
                    this.mExcelView.setCellValue(21, 9, "Parking Lot");
                    this.mExcelView.setCellValue(21, 12, ":");

                    // Rows 22 to 28 keep ':' markers in column 12; from row 23 down, the area-name
                    // cells in column 9 are left blank.
                    this.mExcelView.setCellValue(22, 12, ":");

                    //Common areas
                    this.mExcelView.setCellValue(22, 9, "Garden Areas");

                    this.mExcelView.setCellValue(23, 1, "'Dulcie");
                    this.mExcelView.setCellValue(23, 2, "CO   M    E");
                    this.mExcelView.setCellValue(23, 4, ":");
                    this.mExcelView.setCellValue(23, 5, ":");

                    this.mExcelView.setCellValue(23, 12, ":");

                    this.mExcelView.setCellValue(24, 12, ":");

                    this.mExcelView.setCellValue(25, 1, "'Liese");
                    this.mExcelView.setCellValue(25, 2, "CO   M    E");
                    this.mExcelView.setCellValue(25, 4, ":");
                    this.mExcelView.setCellValue(25, 5, ":");

                    this.mExcelView.setCellValue(25, 12, ":");

                    this.mExcelView.setCellValue(26, 12, ":");

                    this.mExcelView.setCellValue(27, 1, "'POD");
                    this.mExcelView.setCellValue(27, 2, "CO   M    E");
                    this.mExcelView.setCellValue(27, 4, ":");
                    this.mExcelView.setCellValue(27, 5, ":");

                    this.mExcelView.setCellValue(27, 12, ":");

                    this.mExcelView.setCellValue(28, 12, ":");

                    // Bottom blocks: bar set-up items in column 1, rows 31 to 36, with the
                    // maintenance title at row 30 column 5, and shopping from row 38.
                    this.mExcelView.setCellValue(30, 1, "BAR SET UP");
                    this.mExcelView.setCellValue(30, 5, "MAINTENANCE");

                    this.mExcelView.setCellValue(31, 1, "Items");
                    this.mExcelView.setCellValue(31, 2, "Person");
                    this.mExcelView.setCellValue(31, 3, "Complete");

                    this.mExcelView.setCellValue(32, 1, "Stocked");
                    this.mExcelView.setCellValue(32, 3, ":");

                    this.mExcelView.setCellValue(33, 1, "Glasses");

                    this.mExcelView.setCellValue(34, 1, "Ice");

                    this.mExcelView.setCellValue(35, 1, "Tot Tray");

                    this.mExcelView.setCellValue(36, 1, "Lemon");

                    this.mExcelView.setCellValue(38, 1, "SHOPPING");

                    this.mExcelView.setCellValue(39, 1, "Person");
                    this.mExcelView.setCellValue(39, 3, "Complete");

                    this.mExcelView.setCellValue(40, 3, ":");

                    //To Highlight White , they can write all thing
                    for (int setup = 3; setup <= 8; setup++)
                    {
                        for (int c = 8; c <= 12; c++)
                        {
                            this.mExcelView.setCellColor(setup, c, Color.White);
                        }
                    }
                    // White fill on row 8, columns 1 to 7. The loops below also whiten column 4 of
                    // rows 30 to 40 and columns 5 to 12 of rows 31 to 40, before the grey fills
                    // that follow.
                    for (int setup = 1; setup <= 7; setup++)
                    {
                        this.mExcelView.setCellColor(8, setup, Color.White);
                    }
                    for (int setup = 30; setup <= 40; setup++)
                    {
                        this.mExcelView.setCellColor(setup, 4, Color.White);
                    }
                    for (int setup = 31; setup <= 40; setup++)
                    {
                        for (int c = 5; c <= 12; c++)
                        {
                            this.mExcelView.setCellColor(setup, c, Color.White);
                        }
                    }

                    // Grey fill for the title row, columns 1 to 6, and for the three time-slot
                    // cells of row 2 (columns 1, 4 and 8).
                    for (int Columnscols = 1; Columnscols <= 6; Columnscols++)
                    {
                        this.mExcelView.setCellColor(1, Columnscols, Color.FromArgb(217, 217, 217));
                    }

                    this.mExcelView.setCellColor(2, 1, Color.FromArgb(217, 217, 217));
                    this.mExcelView.setCellColor(2, 4, Color.FromArgb(217, 217, 217));
                    this.mExcelView.setCellColor(2, 8, Color.FromArgb(217, 217, 217));

                    // Rows 3, 9 and 10 are shaded across columns 1 to 7, and rows 9 and 10 also
                    // across columns 9 to 12 in the next loop. These rows hold the block titles
                    // and grid headers.
                    for (int Columnscols = 1; Columnscols <= 7; Columnscols++)
                    {
                        this.mExcelView.setCellColor(3, Columnscols, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(9, Columnscols, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(10, Columnscols, Color.FromArgb(217, 217, 217));
                    }

                    for (int Columnscols = 9; Columnscols <= 12; Columnscols++)
                    {
                        this.mExcelView.setCellColor(9, Columnscols, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(10, Columnscols, Color.FromArgb(217, 217, 217));
                    }

                    //Row for the Commom Areas
                    for (int row = 11; row <= 28; row++)
                    {
                        this.mExcelView.setCellColor(row, 9, Color.FromArgb(217, 217, 217));
                    }

                    //The Room Columns
                    for (int room = 11; room <= 27; room += 2)
                    {
                        this.mExcelView.setCellColor(room, 1, Color.FromArgb(217, 217, 217));
                    }

                    // Shades the title and header rows of the bar set-up (30, 31) and shopping
                    // (38, 39) blocks in columns 1 to 3. It then shades the item names in column
                    // 1, rows 32 to 36, and the maintenance title row across columns 5 to 12.
                    for (int cols = 1; cols <= 3; cols++)
                    {
                        this.mExcelView.setCellColor(30, cols, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(31, cols, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(38, cols, Color.FromArgb(217, 217, 217));
                        this.mExcelView.setCellColor(39, cols, Color.FromArgb(217, 217, 217));
                    }

                    for (int setup = 32; setup <= 36; setup++)
                    {
                        this.mExcelView.setCellColor(setup, 1, Color.FromArgb(217, 217, 217));
                    }

                    for (int r2 = 5; r2 <= 12; r2++)
                    {
                        this.mExcelView.setCellColor(30, r2, Color.FromArgb(217, 217, 217));                       
                    }
                    
                    // As on the 15891 form, blanket centring comes first and the left-aligned
                    // titles are set after it.
                    this.mExcelView.setAllContentAlignment(ContentAlignment.MiddleCenter);
                    this.mExcelView.setCellContentAlignment(1, 1, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(1, 6, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(1, 7, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(9, 1, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(9, 9, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(30, 1, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(30, 5, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(38, 1, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellContentAlignment(39, 1, ContentAlignment.MiddleLeft);
                    this.mExcelView.setCellWrapText(1, 7);
                }

                // Data-sheet title rows. Both special venues activate sheet 1 and write on row 1
                // BREAKFAST, the venue name, the stay date (the day after mStartDate) and the
                // dinner date (mStartDate). Other venues activate sheet 2, date breakfast on
                // mStartDate and dinner on the day before. Each branch zeroes mealAdults and sets
                // mRow to the row where the stay-over section will start.
                if (GarletorCache.ActiveVenue.VenueID == 17290)
                {
                    this.mExcelView.setActiveSheet(1);
                    this.mealAdults = 0;
                    this.mExcelView.FitToPagesWide();
                    this.mExcelView.SetMargins(1.0, 0.0, 0.0, 0.0);
                    this.mExcelView.setPageOrientation(true);
                    this.mRow = 1;
                    this.mCol = 1;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setRowHeight(this.mRow, 16);
                    this.mExcelView.setRowFontSize(this.mRow, 14);
                    // The border width comes from mStayColumns.Count, which is 13 for this venue,
                    // so setLayout must already have run.
                    this.mExcelView.setBorderOutsideThin(this.mRow, 1, this.mRow, this.mStayColumns.Count, Color.Black);
                    this.mExcelView.setCellValue(this.mRow, 1, "BREAKFAST: ");
                    this.mExcelView.setCellValue(this.mRow, 4, GarletorCache.ActiveVenue.Name);
                    this.mExcelView.setCellValue(this.mRow, 7, "STAY:");
                    this.mExcelView.setCellFormat(this.mRow, 8, "dd MMMM yyyy");
                    this.mExcelView.setCellAlignment(this.mRow, 8, XLDrawingHorizontalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, 8, this.mStartDate.AddDays(1).ToString("dd MMMM yyyy"));
                    this.mExcelView.setCellValue(this.mRow, 9, "DINNER: ");
                    this.mExcelView.setCellFormat(this.mRow, 11, "dd MMMM yyyy");
                    this.mExcelView.setCellValue(this.mRow, 11, this.mStartDate.ToString("dd MMMM yyyy"));
                    // mRow moves to 4 only to size that row; it is then set to 2. The Stay Overs
                    // label therefore goes on row 2, the stay headers on row 3, and data starts on
                    // row 4.
                    this.mRow += 3;
                    this.mExcelView.setRowHeight(this.mRow, 11.25);
                    this.mExcelView.setRowFontSize(this.mRow, 8);
                    this.mRow = 2;
                }
                else if (GarletorCache.ActiveVenue.VenueID == 15891)
                {
                    this.mExcelView.setActiveSheet(1);
                    this.mealAdults = 0;
                    this.mExcelView.FitToPagesWide();
                    this.mExcelView.SetMargins(2.0, 0.0, 0.0, 0.0);
                    this.mExcelView.setPageOrientation(true);
                    this.mRow = 1;
                    this.mCol = 1;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setRowHeight(this.mRow, 16);
                    this.mExcelView.setRowFontSize(this.mRow, 14);
                    // Same title layout as 17290, but with a literal width of 13 columns and a
                    // different first margin argument.
                    this.mExcelView.setBorderOutsideThin(this.mRow, 1, this.mRow, 13, Color.Black);
                    this.mExcelView.setCellValue(this.mRow, 1, "BREAKFAST: ");
                    this.mExcelView.setCellValue(this.mRow, 4, GarletorCache.ActiveVenue.Name);
                    this.mExcelView.setCellValue(this.mRow, 7, "STAY:");
                    this.mExcelView.setCellFormat(this.mRow, 8, "dd MMMM yyyy");
                    this.mExcelView.setCellAlignment(this.mRow, 8, XLDrawingHorizontalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, 8, this.mStartDate.AddDays(1).ToString("dd MMMM yyyy"));
                    this.mExcelView.setCellValue(this.mRow, 9, "DINNER: ");
                    this.mExcelView.setCellFormat(this.mRow, 11, "dd MMMM yyyy");
                    this.mExcelView.setCellValue(this.mRow, 11, this.mStartDate.ToString("dd MMMM yyyy"));
                    // The row-2 labels sit in columns 9 to 13, the columns whose mStayColumns
                    // headers are Restaurant: to Time in:.
                    this.mRow++;
                    this.mExcelView.setRowHeight(this.mRow, 11.25);
                    this.mExcelView.setRowFontSize(this.mRow, 8);
                    this.mExcelView.setCellValue(this.mRow, 9, "Restaurant: ");
                    this.mExcelView.setCellValue(this.mRow, 10, "Pax: ");
                    this.mExcelView.setCellValue(this.mRow, 11, "Times: ");
                    this.mExcelView.setCellValue(this.mRow, 12, "Taxi: ");
                    this.mExcelView.setCellValue(this.mRow, 13, "Time in: ");
                    // mRow goes back to 1, and 15891 prints no Stay Overs label, so the stay-over
                    // column headers are written on row 1 next.
                    this.mRow = 1;
                }
                else
                {
                    // Other venues: the title row is merged over columns 1 to 3 and bordered
                    // across 16 columns. The breakfast date (mStartDate) goes in column 10 and the
                    // dinner date (the day before) in column 14.
                    this.mExcelView.setActiveSheet(2);
                    this.mealAdults = 0;
                    this.mExcelView.FitToPagesWide();
                    this.mExcelView.SetMargins(1.0, 0.0, 0.0, 0.0);
                    this.mExcelView.setPageOrientation(true);
                    this.mRow = 1;
                    this.mCol = 1;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setRowFontSize(this.mRow, 16);
                    this.mExcelView.setBorderOutsideThin(this.mRow, 1, this.mRow, 16, Color.Black);
                    this.mExcelView.mergeAndAlign(1, 1, 1, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, 1, "BREAKFAST: ");
                    this.mExcelView.setCellFormat(this.mRow, 10, "dd MMMM yyyy");
                    this.mExcelView.setCellValue(this.mRow, 10, this.mStartDate.ToString("dd MMMM yyyy"));
                    this.mExcelView.setCellValue(this.mRow, 12, "DINNER: ");
                    this.mExcelView.setCellFormat(this.mRow, 14, "dd MMMM yyyy");
                    this.mExcelView.setCellValue(this.mRow, 14, this.mStartDate.AddDays(-1).ToString("dd MMMM yyyy"));
                    // mRow becomes 4 for the label row in columns 12 to 16, and those columns also
                    // get width and font size here. Setting mRow to 3 afterwards puts the Stay
                    // Overs label on row 3 and the stay-over headers (columns 1 to 11) on row 4,
                    // beside these labels.
                    this.mRow += 3;
                    this.mExcelView.setColWidth(12, 30);
                    this.mExcelView.setColFontSize(12, 8);
                    this.mExcelView.setCellValue(this.mRow, 12, "Restaurant: ");
                    this.mExcelView.setColWidth(13, 10);
                    this.mExcelView.setColFontSize(13, 8);
                    this.mExcelView.setCellValue(this.mRow, 13, "Pax: ");
                    this.mExcelView.setColWidth(14, 10);
                    this.mExcelView.setColFontSize(14, 8);
                    this.mExcelView.setCellValue(this.mRow, 14, "Times: ");
                    this.mExcelView.setColWidth(15, 15);
                    this.mExcelView.setColFontSize(15, 8);
                    this.mExcelView.setCellValue(this.mRow, 15, "Taxi: ");
                    this.mExcelView.setColWidth(16, 10);
                    this.mExcelView.setColFontSize(16, 8);
                    this.mExcelView.setCellValue(this.mRow, 16, "Time in: ");
                    this.mRow = 3;
                }
            }
            else
            {
                // Bottom block. With the cursor at row r, rows 6 to r-2 are boxed across 16
                // columns, but only when that range is not empty (r at least 8). The bold label
                // row goes at r+2. Example: r = 20 boxes rows 6 to 18 and writes the labels on row
                // 22.
                if (mRow - 2 >= 6)
                {
                    this.mExcelView.setBordersThin(6, 1, mRow - 2, 16, Color.Black, ClosedXML.BorderSide.All);
                }
                this.mExcelView.setRowFontBold(mRow + 2);
                this.mExcelView.setColWidth(12, 30);
                // Notes: in column 11 sits above where getReservationsCustom writes departure
                // remarks on a sheet named Meals.
                this.mExcelView.setCellValue(mRow + 2, 11, "Notes: ");
                this.mExcelView.setCellValue(mRow + 2, 12, "Restaurant: ");
                this.mExcelView.setCellValue(mRow + 2, 13, "Pax: ");
                this.mExcelView.setCellValue(mRow + 2, 14, "Times: ");
                this.mExcelView.setCellValue(mRow + 2, 15, "Taxi: ");

                this.mExcelView.setCellValue(mRow + 2, 16, "Time in: ");
            }
        }

        /// <summary>
        /// Runs the three sections on the active sheet. Special venues run stay overs, departures,
        /// then arrivals, so the departures total taken from mealAdults covers stay overs and
        /// departures only. Other venues run stay overs, arrivals, then departures. stayRow and
        /// topRow are filled by ref only in custom-header mode and are read by DailyDepartures. In
        /// the special order, departures run before arrivals would set topRow, so they receive 0.
        /// </summary>
        private async Task DailyReservations(bool pCustomHeaders, List<TypeStruct> pProductTypes)
        {
            int topRow = 0;
            // These stay empty; each section method replaces them with its own filter and
            // ordering.
            string extraWhereStr = "";
            string strOrderBy = "";
            int stayRow = 0;

            if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
            {
                this.DailyRoomingList(pProductTypes, extraWhereStr, strOrderBy, pCustomHeaders, ref stayRow);
                await this.DailyDepartures(pProductTypes, extraWhereStr, strOrderBy, pCustomHeaders, topRow, stayRow);
                this.DailyArrivals(pProductTypes, extraWhereStr, strOrderBy, pCustomHeaders, ref topRow);
            }
            else
            {
                this.DailyRoomingList(pProductTypes, extraWhereStr, strOrderBy, pCustomHeaders, ref stayRow);
                this.DailyArrivals(pProductTypes, extraWhereStr, strOrderBy, pCustomHeaders, ref topRow);
                await this.DailyDepartures(pProductTypes, extraWhereStr, strOrderBy, pCustomHeaders, topRow, stayRow);

                // For other venues, page fit and margins are reapplied to the active sheet after
                // every pass.
                this.mExcelView.FitToPagesWide();
                this.mExcelView.SetMargins(1.0, 0.0, 0.0, 0.0);
            }
        }

        /// <summary>
        /// Stay-over section: departure after the report day and arrival on or before it, ordered
        /// by arrival then product display sequence. Example for other venues, report day D: a stay
        /// arriving D-2 and departing D+1 is listed, but one departing D is not. A stay arriving D
        /// and departing D+1 is listed here as well as under arrivals. Special venues shift D to
        /// the next day through the query parameters.
        /// </summary>
        private void DailyRoomingList(List<TypeStruct> pProductTypes, string pWhereStr, string pOrderByStr, bool pCustomheaders, ref int pStayRow)
        {
            pWhereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival<=@Date2";
            pOrderByStr = " Order By SdReservations.DateArrival,GarletorProducts.DispSequence";
            // Venue 15891 prints no section label, so its column headers go directly on the
            // current row.
            if (GarletorCache.ActiveVenue.VenueID != 15891)
            {
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, this.mCol, "Stay Overs");
                this.mRow++;
            }
            pWhereStr += this.getSelectedParametersString("SdReservations", pProductTypes);
            this.printHouseListHeaderCustom(CustomType.stayover);
            if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
            {
                // Wait blocks until every row of this section is written, so mRow is final before
                // the next section continues from it.
                this.getReservationsCustom(this.mStartDate, this.mEndDate, true, pWhereStr, pOrderByStr, CustomType.stayover).Wait();
            }
            
            else
            {
                this.getReservationsCustom(this.mStartDate, this.mEndDate, true, pWhereStr, pOrderByStr, CustomType.stayover).Wait();
            }
            // In custom-header mode, the row right after the last stay-over row is returned
            // through pStayRow. On a sheet named Meals, that is where the stay-over Total: was
            // just written, and DailyDepartures bolds and right-aligns it.
            if (pCustomheaders)
            {
                pStayRow = this.mRow;
            }
            // Other venues leave one empty row between sections; the special venues start the next
            // banner on the row directly below.
            if (GarletorCache.ActiveVenue.VenueID != 17290 && GarletorCache.ActiveVenue.VenueID != 15891)
            {
                this.mRow++;
            }
            this.mCol = 1;
        }

        /// <summary>
        /// Builds an SQL fragment that limits ProductID to the active accommodation or conference
        /// products whose type is in pProductTypes. Example with alias SdReservations and matching
        /// products 3 and 7: ' AND (SdReservations.ProductID = 3 OR SdReservations.ProductID = 7)'.
        /// With no types or no match, it returns ' AND SdReservations.ProductID IS NULL'. Against
        /// the main query's 'ProductID IS NOT NULL', that yields no rows.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes)
        {
            string result = "";
            // A blank alias adds no dot, giving bare 'ProductID' references.
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias += ".";
            }
            if (pProductTypes.Count > 0)
            {
                foreach (SdhProductModel Prod in GarletorCache.Products)
                {
                    // List.Find returns the default TypeStruct when no selected type matches, so
                    // the TypeID > 0 test is what excludes products of unselected types.
                    if (Prod.IsActive && (SdhProduct.IsAccommodation(Prod.ProductID) || SdhProduct.IsConference(Prod.ProductID)) && pProductTypes.Find((TypeStruct PT) => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
                    {
                        result = result + pTableAlias + "ProductID = " + Prod.ProductID + " OR ";
                    }
                }
            }
            if (!string.IsNullOrEmpty(result.Trim()))
            {
                // Drops the trailing ' OR ' (4 characters) left by the loop, then wraps the
                // disjunction in parentheses so it binds as one condition after AND.
                result = result.Substring(0, result.Length - 4);
                result = " AND (" + result + ")";
            }
            else
            {
                result = " AND " + pTableAlias + "ProductID IS NULL";
            }
            return result;
        }

        /// <summary>
        /// Writes a section's column header row at mRow, then moves the cursor to the next row,
        /// column 1. Venue 15891 writes the entries of the matching header list, and 17290 does the
        /// same while also adjusting row heights. Other venues build headers one column at a time,
        /// setting width, font size, alignment and format for the whole column as they go.
        /// </summary>
        private void printHouseListHeaderCustom(CustomType pType)
        {
            if (GarletorCache.ActiveVenue.VenueID == 15891)
            {
                this.mExcelView.setRowFontBold(this.mRow);
                if (pType == CustomType.stayover)
                {
                    for (int i = 0; i < this.mStayColumns.Count; i++)
                    {
                        this.mExcelView.setCellValue(this.mRow, i + 1, this.mStayColumns[i].ToString());
                    }
                }
                if (pType == CustomType.depart)
                {
                    for (int i = 0; i < this.mDepartColumns.Count; i++)
                    {
                        this.mExcelView.setCellValue(this.mRow, i + 1, this.mDepartColumns[i].ToString());
                    }
                }
                if (pType == CustomType.arrive)
                {
                    for (int i = 0; i < this.mArriveColumns.Count; i++)
                    {
                        this.mExcelView.setCellValue(this.mRow, i + 1, this.mArriveColumns[i].ToString());
                    }
                }
                this.mRow++;
                this.mCol = 1;
                return;
            }
            if(GarletorCache.ActiveVenue.VenueID == 17290)
            {
                this.mExcelView.setRowFontBold(this.mRow);
                if (pType == CustomType.stayover)
                {
                    for (int i = 0; i < this.mStayColumns.Count; i++)
                    {
                        this.mExcelView.setCellValue(this.mRow, i + 1, this.mStayColumns[i].ToString());
                    }
                }
                if (pType == CustomType.arrive)
                {
                    for (int i = 0; i < this.mArriveColumns.Count; i++)
                    {
                        this.mExcelView.setCellValue(this.mRow, i + 1, this.mArriveColumns[i].ToString());
                    }
                    // Column 13 is the ETD header in the 17290 arrival list; it wraps, and the row
                    // is set to 22.5 high.
                    this.mExcelView.setCellWrapText(this.mRow,13);
                    this.mExcelView.setRowHeight(this.mRow,22.5);
                }
                if (pType == CustomType.depart)
                {
                    this.mExcelView.setRowHeight(this.mRow, 14.5);
                    for (int i = 0; i < this.mDepartColumns.Count; i++)
                    {
                        this.mExcelView.setCellValue(this.mRow, i + 1, this.mDepartColumns[i].ToString());
                    }
                }
                this.mRow++;
                this.mCol = 1;
                return;
            }
            // Default headers. Columns 1 to 3 (Product, Guest, Adults) are common to every
            // section. Stay overs and arrivals add Arrival through Notes in columns 4 to 11, and
            // arrivals add four more in columns 12 to 15. Departures and arrivals then add
            // ReservationText3 and ETD. That gives 11 columns for stay overs, 17 for arrivals and
            // 5 for departures: the numbers getReservationsCustom writes to and borders with.
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setColWidth(this.mCol, 8);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
            // Column-level settings persist for the sheet, so a later section's header call
            // overrides the formatting an earlier section gave the same column.
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Product");
            this.mExcelView.setColWidth(this.mCol, 18);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Guest");
            this.mExcelView.setColWidth(this.mCol, 6);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Center);
            this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
            this.mExcelView.setColFormat(this.mCol, "0");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Adults");
            if (pType == CustomType.stayover || pType == CustomType.arrive)
            {
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Arrival");
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Departure");
                this.mExcelView.setColWidth(this.mCol, 5);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Center);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "0");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Nights");
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Reason");
                this.mExcelView.setColWidth(this.mCol, 5);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Center);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "0");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Visits");
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Source");
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Car Reg1 No.");
                this.mExcelView.setColWidth(this.mCol, 42);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Notes");
            }
            if (pType == CustomType.arrive)
            {
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, GarletorCache.ActiveVenue.ContactText1);
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, GarletorCache.ActiveVenue.ContactText2);
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormat(this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, GarletorCache.ActiveVenue.ReservationText1);
                this.mExcelView.setColWidth(this.mCol, 8);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setColFormatText(this.mCol);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "ETA");
            }
            if (pType == CustomType.depart || pType == CustomType.arrive)
            {
                this.mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                // Here only the header cell gets the text format, not the column;
                // getReservationsCustom formats data cells individually where needed.
                this.mExcelView.setCellFormat(this.mRow, this.mCol, "@");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, GarletorCache.ActiveVenue.ReservationText3);
                // Only arrivals set the ETD column width. For departures that column (5) keeps
                // whatever width an earlier header gave it, 13 from the Departure header.
                if (pType == CustomType.arrive)
                {
                    this.mExcelView.setColWidth(this.mCol, 8);
                }
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setColAlignmentVertical(this.mCol, XLDrawingVerticalAlignment.Center);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "ETD");
            }
            this.mRow++;
            this.mCol = 1;
        }

        /// <summary>
        /// Departure section: departure date within the single report day, excluding status 5,
        /// ordered by departure date and product display sequence. Example for other venues, report
        /// day D: a stay from D-3 to D is listed here and not under stay overs, whose filter needs
        /// a departure after D.
        /// </summary>
        private async Task DailyDepartures(List<TypeStruct> pProductTypes, string pWhereStr, string pOrderByStr, bool pCustomheaders, int pTopRow, int pStayRow)
        {
            pWhereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + 5;
            pOrderByStr = " Order By SdReservations.DateDepart,GarletorProducts.DispSequence";
            // The current row is bolded before branching. For other venues it is the Departures
            // label row; for special venues it is the banner row written next.
            this.mExcelView.setRowFontBold(this.mRow);
            if (GarletorCache.ActiveVenue.VenueID != 17290 && GarletorCache.ActiveVenue.VenueID != 15891)
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol, "Departures");
                this.mRow++;
            }            
            
            pWhereStr += this.getSelectedParametersString("SdReservations", pProductTypes);
            if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
            {
                // This calls the CustomType overload, not the bool one. It writes the DEPART
                // banner and a row of booking labels, and leaves mRow on that label row, so the
                // header list below is printed onto the same row.
                this.HouseListCustomHeader(CustomType.depart);
                this.printHouseListHeaderCustom(CustomType.depart);              
                await this.getReservationsCustom(this.mStartDate, this.mEndDate, true, pWhereStr, pOrderByStr, CustomType.depart);
            }
            else
            {
                this.printHouseListHeaderCustom(CustomType.depart);
                await this.getReservationsCustom(this.mStartDate, this.mEndDate, true, pWhereStr, pOrderByStr, CustomType.depart);
            }
            // Custom-header mode (second pass, other venues). Column 2 is bolded and right-aligned
            // on three rows: the stay-over total row (pStayRow), the departure total row (mRow)
            // and the grand-total row two below. On a sheet named Meals, getReservationsCustom
            // writes Total: labels on these rows. The departure rows are then boxed. DailyArrivals
            // set pTopRow, wrote labels at pTopRow+2 and advanced one row, and the Departures
            // label and header follow. Departure data therefore runs from pTopRow+3 to mRow-1.
            if (pCustomheaders)
            {
                this.mExcelView.setRowFontBold(pStayRow);
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellAlignment(pStayRow, 2, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellAlignment(this.mRow, 2, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellAlignment(this.mRow + 2, 2, XLDrawingHorizontalAlignment.Right);
                // Skips the border when no departure rows were written.
                if (this.mRow - 1 >= pTopRow + 3)
                {
                    this.mExcelView.setBordersThin(pTopRow + 3, 1, this.mRow - 1, 16, Color.Black, ClosedXML.BorderSide.All);
                }
            }
            if (GarletorCache.ActiveVenue.VenueID != 17290 && GarletorCache.ActiveVenue.VenueID != 15891)
            {
                this.mRow++;
            }
            this.mCol = 1;
        }

        /// <summary>
        /// Writes a banner row at mRow in 14-point bold with a 13-column outline. Arrival banners
        /// show ARRIVE: and the report day, then advance one row. Departure banners show DEPART:
        /// with the same day, plus DINNER: with its date. They then write a label row beneath
        /// without advancing past it.
        /// </summary>
        private void HouseListCustomHeader(CustomType type)
        {
            if (type == CustomType.depart || type == CustomType.arrive)
            {
                this.mExcelView.setBorderOutsideThin(this.mRow, 1, this.mRow, 13, Color.Black);
            }
            this.mExcelView.setRowHeight(this.mRow, 16);
            this.mExcelView.setRowFontSize(this.mRow, 14);
            this.mExcelView.setRowFontBold(this.mRow);
            if (type == CustomType.arrive)
            {
                this.mExcelView.setCellValue(this.mRow, 7, "ARRIVE:");
                this.mExcelView.setCellAlignment(this.mRow, 7, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setCellAlignment(this.mRow, 8, XLDrawingHorizontalAlignment.Center);
                this.mExcelView.setCellFormat(this.mRow, 8, "dd MMMM yyyy");
                // The date is shifted a day for the two special venues, matching their shifted
                // query parameters.
                if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
                {
                    this.mExcelView.setCellValue(this.mRow, 8, this.mStartDate.AddDays(1).ToString("dd MMMM yyyy"));
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, 8, this.mStartDate.ToString("dd MMMM yyyy"));
                }
                this.mRow++;
            }
            else if (type == CustomType.depart)
            {
                this.mExcelView.setCellValue(this.mRow, 7, "DEPART:");
                this.mExcelView.setCellAlignment(this.mRow, 7, XLDrawingHorizontalAlignment.Left);
                this.mExcelView.setCellAlignment(this.mRow, 8, XLDrawingHorizontalAlignment.Center);
                this.mExcelView.setCellFormat(this.mRow, 8, "dd MMMM yyyy");
                if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
                {
                    this.mExcelView.setCellValue(this.mRow, 8, this.mStartDate.AddDays(1).ToString("dd MMMM yyyy"));
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, 8, this.mStartDate.ToString("dd MMMM yyyy"));
                }
                this.mExcelView.setCellValue(this.mRow, 9, "DINNER: ");
                this.mExcelView.setCellFormat(this.mRow, 11, "dd MMMM yyyy");
                if (GarletorCache.ActiveVenue.VenueID == 17290)
                {
                    this.mExcelView.setCellValue(this.mRow, 11, this.mStartDate.ToString("dd MMMM yyyy"));
                }else if (GarletorCache.ActiveVenue.VenueID == 15891)
                {
                    this.mExcelView.setCellValue(this.mRow, 11, this.mStartDate.ToString("dd MMMM yyyy"));
                }
                    else
                {
                    this.mExcelView.setCellValue(this.mRow, 11, this.mStartDate.AddDays(-1).ToString("dd MMMM yyyy"));
                }
                // The label row, columns 8 to 13, gets a small height, and mRow stays on it.
                this.mRow++;
                this.mExcelView.setRowHeight(this.mRow, 11.25);
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 8, "Notes: ");
                this.mExcelView.setCellValue(this.mRow, 9, "Restaurant: ");
                this.mExcelView.setCellValue(this.mRow, 10, "Pax: ");
                this.mExcelView.setCellValue(this.mRow, 11, "Times: ");
                this.mExcelView.setCellValue(this.mRow, 12, "Taxi: ");
                this.mExcelView.setCellValue(this.mRow, 13, "Time in: ");
            }
        }

        private async Task getReservationsCustom(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr, CustomType pType)
        {
            int totalAdults = 0;

            // Result columns by position: 0 reservation ID, 1 product ID, 2 adults, 3 arrival, 4
            // departure, 5 reason text, 6 contact ID, 7 referral name, 8 remarks, 9 market
            // category name, 10 ETA or start time, 11 ReservationText3 name, 12 ETD or end time.
            // The CASE expressions pick ETA/ETD when Is24Hours is true and StartTime/EndTime
            // otherwise. The code below reads D[n] by these positions, so reordering the SELECT
            // shifts every value.
            string strSQL = "SELECT SdReservations.ReservationID,SdReservations.ProductID,SdReservations.Adults,SdReservations.DateArrival,SdReservations.DateDepart,(SELECT TOP 1 reason.Description FROM GarletorReservationReasons AS reason WITH (NOLOCK) WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason,SdReservations.ContactID,(SELECT TOP 1 GarletorReferals.Name FROM GarletorReferals WITH (NOLOCK) WHERE GarletorReferals.ReferalID = SdReservations.ReferalID AND SdReservations.ReferalID IS NOT NULL ) AS ReservationStatus ,SdReservations.Remarks,(SELECT TOP 1 Name FROM GarletorMarketCategories WITH (NOLOCK) WHERE GarletorMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat,CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE SdReservations.StartTime END,(SELECT T.Name FROM GarletorReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID),CASE WHEN Is24Hours=" + DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE SdReservations.EndTime END FROM SdReservations WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID WHERE  SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID<>" + 5 + " AND SdReservations.ProductID IS NOT NULL " + pWhereStr + pOrderByStr;
            
            List<DBParam> pParams = new List<DBParam>
            {
                new DBParam
                {
                    // For the two special venues both dates move one day forward; with start = end
                    // = D, every section then matches day D+1. .Date drops any time of day.
                    Name = "@Date1",
                    DBType = DbType.DateTime,
                    Value = (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891) ? (pDate1.AddDays(1)).Date : pDate1.Date
                },
                new DBParam
                {
                    Name = "@Date2",
                    DBType = DbType.DateTime,
                    Value = (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891) ? pDate2.AddDays(1).Date : pDate2.Date
                }
            };
            // The whole result set is loaded before any row is written.
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strSQL, pParams));
        
            foreach (DataRow D in dt.Rows)
            {
                var ReservationID=DBUtils.SQLObjectGetId(D[0]);
                // First sheet row of this reservation, used afterwards to border the rows it
                // produced.
                var tmpRow = this.mRow;
                 // One sheet row is written per contact. A reservation with no contacts writes
                 // nothing, and its adults are not counted, because the count is taken on the
                 // first contact's row.
                 List<GuestInfo> contacts = await SdhReservation.GetContactsArray(ReservationID);

                for (int i = 0; i < contacts.Count; i++)
                {
                    mExcelView.setRowWrapText(this.mRow);

                    // The guest name goes on every contact's row, but the reservation fields below
                    // go only on the first, so extra guests appear as name-only rows under it.
                    mExcelView.setCellValue(this.mRow, 2, contacts[i].Name);
                    if (i==0)
                    {
                        mExcelView.setCellValue(this.mRow, 1, SdhProduct.GetProductName(DBUtils.SQLObjectGetId(D[1])));
                        // Adults are counted once per reservation, not once per contact.
                        totalAdults += Convert.ToInt16(D[2]);
                        mExcelView.setCellValue(this.mRow,3, Convert.ToInt16(D[2]));
                        
                        if (pType == CustomType.stayover)
                        {
                            if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
                            {
                                // Special venues locate columns by header text. In both layouts
                                // Arrival is index 3, so column 4; Departure is column 5, Nights
                                // column 6, Car Reg1 No. column 7 and Notes column 8.
                                mExcelView.setCellValue(this.mRow, this.mStayColumns.IndexOf("Arrival") + 1, DBUtils.SQLObjectGetDateTime(D[3]).ToString("dd/MM/yyyy"));
                                mExcelView.setCellValue(this.mRow, this.mStayColumns.IndexOf("Departure") + 1, DBUtils.SQLObjectGetDateTime(D[4]).ToString("dd/MM/yyyy"));
                                // Nights is the whole-day difference of the two dates: arrival D-2
                                // and departure D+1 give 3.
                                mExcelView.setCellValue(this.mRow, this.mStayColumns.IndexOf("Nights") + 1, (DBUtils.SQLObjectGetDateTime(D[4]).Date - DBUtils.SQLObjectGetDateTime(D[3]).Date).Days);
                                mExcelView.setCellValue(this.mRow, this.mStayColumns.IndexOf("Car Reg1 No.") + 1, contacts[i].CarReg1No);
                                mExcelView.setCellFormat(this.mRow, this.mStayColumns.IndexOf("Notes") + 1, "@");
                                mExcelView.setCellValue(this.mRow, this.mStayColumns.IndexOf("Notes") + 1, DBUtils.SQLObjectGetString(D[8]).Trim());
                            }
                            else
                            {
                                // Other venues use fixed columns 4 to 11, matching the 11
                                // stay-over headers printed for them.
                                mExcelView.setCellValue(this.mRow, 4, DBUtils.SQLObjectGetDateTime(D[3]).ToString("dd/MM/yyyy"));
                                mExcelView.setCellFormat(this.mRow, 5, "dd/MM/yyyy");
                                mExcelView.setCellValue(this.mRow, 5, DBUtils.SQLObjectGetDateTime(D[4]).ToString("dd/MM/yyyy"));
                                mExcelView.setCellValue(this.mRow, 6, (DBUtils.SQLObjectGetDateTime(D[4]).Date - DBUtils.SQLObjectGetDateTime(D[3]).Date).Days);
                                mExcelView.setCellValue(this.mRow, 7, DBUtils.SQLObjectGetString(D[5]).Trim());
                                // Visits column: the contact's reservation count is fetched with
                                // its own awaited call for every reservation.
                                mExcelView.setCellValue(this.mRow, 8, (await SdlContact.CountReservations(DBUtils.SQLObjectGetId(D[6]))).ToString());
                                mExcelView.setCellValue(this.mRow, 9, DBUtils.SQLObjectGetString(D[7]).Trim());
                                mExcelView.setCellValue(this.mRow, 10, contacts[i].CarReg1No);
                                mExcelView.setCellFormat(this.mRow, 10, "@");
                                mExcelView.setCellValue(this.mRow, 11, DBUtils.SQLObjectGetString(D[8]).Trim());
                            }
                        }
                        else if (pType == CustomType.depart)
                        {
                            if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
                            {
                                // ReservationText3 sits at index 3 in both special departure
                                // lists, so the hard-coded column 4 in the next call is the same
                                // cell.
                                mExcelView.setCellValue(this.mRow, this.mDepartColumns.IndexOf(GarletorCache.ActiveVenue.ReservationText3) + 1, DBUtils.SQLObjectGetString(D[11]).Trim());
                                mExcelView.setCellFormatText(this.mRow, 4);
                                mExcelView.setCellValue(this.mRow, this.mDepartColumns.IndexOf("ETD") + 1, DBUtils.SQLObjectGetString(D[12]).Trim());
                                mExcelView.setCellFormatText(this.mRow, this.mDepartColumns.IndexOf("ETD") + 1);
                                // Departure rows here also show Nights, Car Reg1 No. and Notes in
                                // columns 6 to 8; Adults is in column 3, as for every section.
                                mExcelView.setCellValue(this.mRow, this.mDepartColumns.IndexOf("Nights") + 1, (DBUtils.SQLObjectGetDateTime(D[4]).Date - DBUtils.SQLObjectGetDateTime(D[3]).Date).Days);
                                mExcelView.setCellValue(this.mRow, this.mDepartColumns.IndexOf("Car Reg1 No.") + 1, contacts[i].CarReg1No);
                                mExcelView.setCellValue(this.mRow, this.mDepartColumns.IndexOf("Notes") + 1, DBUtils.SQLObjectGetString(D[8]).Trim());
                            }
                            else
                            {
                                mExcelView.setCellFormatText(this.mRow, 4);
                                mExcelView.setCellValue(this.mRow, 4, DBUtils.SQLObjectGetString(D[11]).Trim());
                                mExcelView.setCellFormatText(this.mRow, 5);
                                mExcelView.setCellValue(this.mRow, 5, DBUtils.SQLObjectGetString(D[12]).Trim());
                                // Remarks go to column 11 only on a sheet named Meals, under the
                                // bottom block's Notes: label. Otherwise, departure rows stop at
                                // the 5 headed columns.
                                if (mExcelView.getActiveSheetName() == "Meals")
                                {
                                    mExcelView.setCellValue(this.mRow, 11, DBUtils.SQLObjectGetString(D[8]).Trim());
                                }
                            }
                        }
                        else if (pType == CustomType.arrive)
                        {
                            if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
                            {
                                // Arrival rows for special venues fill columns 4 to 13 according
                                // to the arrival list. Column 11, whose header is empty, is never
                                // written.
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf("Departure") + 1, DBUtils.SQLObjectGetDateTime(D[4]).ToString("dd/MM/yyyy"));
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf("Nights") + 1, (DBUtils.SQLObjectGetDateTime(D[4]).Date - DBUtils.SQLObjectGetDateTime(D[3]).Date).Days);
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf("Reason") + 1, DBUtils.SQLObjectGetString(D[5]).Trim());
                                mExcelView.setCellFormat(this.mRow, this.mArriveColumns.IndexOf("Notes") + 1, "@");
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf("Notes") + 1, DBUtils.SQLObjectGetString(D[8]).Trim());
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf(GarletorCache.ActiveVenue.ContactText2) + 1, contacts[i].ContactText2);
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf(GarletorCache.ActiveVenue.ReservationText1) + 1, DBUtils.SQLObjectGetString(D[9]).Trim());
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf("ETA") + 1, DBUtils.SQLObjectGetString(D[10]).Trim());
                                mExcelView.setCellFormatText(this.mRow, this.mArriveColumns.IndexOf("ETA") + 1);
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf(GarletorCache.ActiveVenue.ReservationText3) + 1, DBUtils.SQLObjectGetString(D[11]).Trim());
                                mExcelView.setCellValue(this.mRow, this.mArriveColumns.IndexOf("ETD") + 1, DBUtils.SQLObjectGetString(D[12]).Trim());
                                mExcelView.setCellFormatText(this.mRow, this.mArriveColumns.IndexOf("ETD") + 1);
                            }
                            else
                            {
                                // Other venues fill columns 4 to 17 in the order of the 17 arrival
                                // headers; the time columns 15 and 17 are set to text before their
                                // values.
                                mExcelView.setCellValue(this.mRow, 4, DBUtils.SQLObjectGetDateTime(D[3]).ToString("dd/MM/yyyy"));
                                mExcelView.setCellFormat(this.mRow, 5, "dd/MM/yyyy");
                                mExcelView.setCellValue(this.mRow, 5, DBUtils.SQLObjectGetDateTime(D[4]).ToString("dd/MM/yyyy"));
                                mExcelView.setCellValue(this.mRow, 6, (DBUtils.SQLObjectGetDateTime(D[4]).Date - DBUtils.SQLObjectGetDateTime(D[3]).Date).Days);
                                mExcelView.setCellValue(this.mRow, 7, DBUtils.SQLObjectGetString(D[5]).Trim());
                                mExcelView.setCellValue(this.mRow, 8, (await SdlContact.CountReservations(DBUtils.SQLObjectGetId(D[6]))).ToString());
                                mExcelView.setCellValue(this.mRow, 9, DBUtils.SQLObjectGetString(D[7]).Trim());
                                mExcelView.setCellValue(this.mRow, 10, contacts[i].CarReg1No);
                                mExcelView.setCellFormat(this.mRow, 10, "@");
                                mExcelView.setCellValue(this.mRow, 11, DBUtils.SQLObjectGetString(D[8]).Trim());
                                mExcelView.setCellValue(this.mRow, 12, contacts[i].ContactText1);
                                mExcelView.setCellValue(this.mRow, 13, contacts[i].ContactText2);
                                mExcelView.setCellValue(this.mRow, 14, DBUtils.SQLObjectGetString(D[9]).Trim());
                                mExcelView.setCellFormatText(this.mRow, 15);
                                mExcelView.setCellValue(this.mRow, 15, DBUtils.SQLObjectGetString(D[10]).Trim());
                                mExcelView.setCellValue(this.mRow, 16, DBUtils.SQLObjectGetString(D[11]).Trim());
                                mExcelView.setCellFormatText(this.mRow, 17);
                                mExcelView.setCellValue(this.mRow, 17, DBUtils.SQLObjectGetString(D[12]).Trim());
                            }
                        }
                    }
                    
                    // Advances once per contact, so a reservation with three contacts takes three
                    // rows.
                    this.mRow++;
                    
                }
                // Each reservation's rows, tmpRow to mRow-1, get a full grid. For other venues the
                // width matches the section's header count (17, 5 or 11). For the special venues
                // it is mStayColumns.Count (13) in every section.
                if (GarletorCache.ActiveVenue.VenueID != 17290 && GarletorCache.ActiveVenue.VenueID != 15891)
                {
                    if (pType == CustomType.arrive)
                    {
                        this.mExcelView.setBordersThin(tmpRow, 1, this.mRow - 1, 17, Color.Black, ClosedXML.BorderSide.All);
                    }
                    else if (pType == CustomType.depart)
                    {
                        this.mExcelView.setBordersThin(tmpRow, 1, this.mRow - 1, 5, Color.Black, ClosedXML.BorderSide.All);
                    }
                    else if (pType == CustomType.stayover)
                    {
                        this.mExcelView.setBordersThin(tmpRow, 1, this.mRow - 1, 11, Color.Black, ClosedXML.BorderSide.All);
                    }
                }
                else
                {
                    this.mExcelView.setBordersThin(tmpRow, 1, this.mRow - 1, this.mStayColumns.Count, Color.Black, ClosedXML.BorderSide.All);
                }
            }
            if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
            {
                // Special venues: the section total is added to the running total, and the
                // departures section writes that running total in column 3 of the row after its
                // data. With 10 stay-over adults and 4 departing adults, the cell shows 14.
                // Arrivals are added to the total later, but no total is written for them.
                this.mealAdults += totalAdults;
                if (pType == CustomType.depart)
                {
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellAlignment(this.mRow, 2, XLDrawingHorizontalAlignment.Right);
                    this.mExcelView.setCellValue(this.mRow, 3, this.mealAdults);
                }
            }
            else if (this.mExcelView.getActiveSheetName() == "Meals")
            {
                // Row 2's font size is set on every call, whichever section is being written.
                this.mExcelView.setRowFontSize(2, 16);
                this.mealAdults += totalAdults;
                this.mExcelView.setCellValue(this.mRow, 2, "Total:");
                this.mExcelView.setCellValue(this.mRow, 3, totalAdults);
                if (pType == CustomType.depart)
                {
                    this.mExcelView.setRowFontBold(this.mRow + 2);
                    this.mExcelView.setRowFontSize(this.mRow + 2, 16);
                    this.mExcelView.setCellValue(this.mRow + 2, 2, "Total:");
                    this.mExcelView.setCellValue(this.mRow + 2, 3, this.mealAdults);
                }
                this.mExcelView.SetMargins(1.0, 0.0, 0.0, 0.0);
            }
        }

        /// <summary>
        /// Arrival section: arrival date within the single report day, excluding status 5, ordered
        /// by arrival and product display sequence. Outside custom-header mode it writes a label
        /// (other venues) or a banner (special venues), then the headers and the rows. In
        /// custom-header mode it queries nothing; it records the current row in pTopRow and writes
        /// the bottom label block that DailyDepartures builds on.
        /// </summary>
        private void DailyArrivals(List<TypeStruct> pProductTypes, string pWhereStr, string pOrderByStr, bool pCustomheaders, ref int pTopRow)
        {
            pWhereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" + 5;
            pOrderByStr = " Order By SdReservations.DateArrival,GarletorProducts.DispSequence";
            // The current row is bolded even for the special venues, where the banner written next
            // sits on this row.
            if (!pCustomheaders)
            {
                this.mExcelView.setRowFontBold(this.mRow);
                if (GarletorCache.ActiveVenue.VenueID != 17290 && GarletorCache.ActiveVenue.VenueID != 15891)
                {
                    this.mExcelView.setCellValue(this.mRow, this.mCol, "Arrivals");
                    this.mRow++;
                }
            }
            // The custom-header flag is tested again: only outside that mode is the product filter
            // appended and the section queried.
            if (!pCustomheaders)
            {
                pWhereStr += this.getSelectedParametersString("SdReservations", pProductTypes);
                if (GarletorCache.ActiveVenue.VenueID == 17290 || GarletorCache.ActiveVenue.VenueID == 15891)
                {
                    this.HouseListCustomHeader(CustomType.arrive);
                    this.printHouseListHeaderCustom(CustomType.arrive);
                    this.getReservationsCustom(this.mStartDate, this.mEndDate, true, pWhereStr, pOrderByStr, CustomType.arrive).Wait();
                }
                else
                {
                    this.printHouseListHeaderCustom(CustomType.arrive);
                    this.getReservationsCustom(this.mStartDate, this.mEndDate, true, pWhereStr, pOrderByStr, CustomType.arrive).Wait();
                }
            }
            else
            {
                // pTopRow records the row at which the bottom block starts; DailyDepartures boxes
                // its data from pTopRow+3.
                pTopRow = this.mRow;
                this.HouseListCustomHeader(pBottom: true);
            }
            // Advances one row and resets the column in both modes; the pTopRow+3 arithmetic in
            // DailyDepartures depends on this increment.
            this.mRow++;
            this.mCol = 1;
        }

        /// <summary>
        /// Section kind, used to choose the header list, the fixed column set, the banner text and
        /// the data columns written for each query.
        /// </summary>
        private enum CustomType
        {
            arrive,
            depart,
            stayover
        }
    }
}
