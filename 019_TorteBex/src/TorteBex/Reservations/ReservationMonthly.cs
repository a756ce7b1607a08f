/*
 * Builds a calendar-style monthly reservations sheet and returns it through the report converter.
 * The sheet has a colour key row, then a section for 24-hour rooms and a section for the other
 * rooms; each section has one or more rows per room and 31 day columns from the chosen start date,
 * with guest totals per row and per day. ReservationMonthlyReport sets the date window and the
 * shared column totals, queries the reservations and calls PrintBookingsReportData once per
 * section. In each section, placeBookings gives every reservation a sheet row and writeBooking
 * paints its cells and adds to the totals. The row and column cursor and mBottomRepTotals are
 * fields shared by these calls, so the order of the calls matters.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
// using TorteBex.Services.Abstract;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Keeps the sheet cursor, date window and column totals in instance fields; each report call
    /// resets them and the private helpers read them.
    /// </summary>
    public class ReservationMonthly
    {
        #region class attributes
        /// <summary>
        /// Worksheet wrapper that all drawing calls write to; a new one is created for each report.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based column cursor; the helpers set it before each write rather than relying on its
        /// previous value.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// One-based row cursor; PrintBookingsReportData leaves it on the section's totals row so
        /// the caller can add the gap below it.
        /// </summary>
        private int mRow = 1;
        private ReportTotal mTot;

        /// <summary>
        /// Date of the first day column (column 3); getStartCol and getColumnSpan measure every
        /// booking against it.
        /// </summary>
        DateTime mStartDate;

        /// <summary>
        /// Start date plus 30 days; used only as the upper bound of the query.
        /// </summary>
        DateTime mEndDate;

        /// <summary>
        /// One running total per sheet column 1..33, stored at index column-1 with TagID column-2,
        /// so day column 3 sits at index 2 with tag 1. It is filled once per report and is not
        /// cleared between the two sections.
        /// </summary>
        private List<ReportTotal> mBottomRepTotals;


        /// <summary>
        /// How many columns do we report. Two for labels, the rest for days of the month.
        /// </summary>
        private int mReportColumns;
        #endregion
        #region public methods

        /// <summary>
        /// Builds the whole report for the 31 days starting at pStartDate and returns the converted
        /// model, with pStartDate passed as both the start and end of the report period.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> ReservationMonthlyReport(DateTime pStartDate)
        {
            mStartDate = pStartDate;
            mEndDate = mStartDate.AddDays(30);

            calcWeek(mStartDate);

            // Two label columns plus 31 day columns; column mReportColumns + 1 (34) holds the
            // per-row totals.
            mReportColumns = 33;
            mBottomRepTotals = new List<ReportTotal>();
            //header data
            List<string> descripiton = new List<string>();
            String header = "Reservations Monthly";
            descripiton.Add("Month of " + pStartDate.ToString("MMMM"));
            descripiton.Add("This report shows all reservations that fall in the user specified month in a calendar like fashion.A list of all rooms is shown as well as the reservations created in each one. The Reservation status for each reservation is marked by using a colour key.");

            //build a new workbook for this report
            mExcelView = new ClosedXML("Reservations Monthly");
            mRow = 1;
            mCol = 1;


            mExcelView.setColWidth(1, 25);
            mExcelView.setColWidth(2, 15);
            // Creates a total for every column, including the two label columns (tags -1 and 0),
            // so a column number minus one can be used directly as a list index.
            for (int cols = 1; cols <= mReportColumns; cols++)
            {
                mTot = new ReportTotal();
                mTot.TagID = cols - 2;
                mBottomRepTotals.Add(mTot);
                if (cols >= 3)
                {
                    mExcelView.setColWidth(cols, 5);
                    mExcelView.setRowHeight(mRow, 11.25);
                }
            }

            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setPageOrientation(true);

            #region colour key

            // Colour key: six statuses, each in a cell merged across three day columns, starting
            // at columns 3, 6, 9, 12, 15 and 18 and ending at column 20, using the same font and
            // fill colours that writeBooking uses.
            mExcelView.setCellFontColor(mRow, 3, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Conditional).FontColor);
            mExcelView.setCellColor(mRow, 3, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Conditional).FillColor);
            mExcelView.setCellValue(mRow, 3, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Conditional).Description);
            mExcelView.mergeAndAlign(mRow, 3, mRow, 5, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 6, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Confirmed).FontColor);
            mExcelView.setCellColor(mRow, 6, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Confirmed).FillColor);
            mExcelView.setCellValue(mRow, 6, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Confirmed).Description);
            mExcelView.mergeAndAlign(mRow, 6, mRow, 8, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 9, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.DeclinedUnavailable).FontColor);
            mExcelView.setCellColor(mRow, 9, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.DeclinedUnavailable).FillColor);
            mExcelView.setCellValue(mRow, 9, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.DeclinedUnavailable).Description);
            mExcelView.mergeAndAlign(mRow, 9, mRow, 11, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 12, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Pending).FontColor);
            mExcelView.setCellColor(mRow, 12, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Pending).FillColor);
            mExcelView.setCellValue(mRow, 12, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Pending).Description);
            mExcelView.mergeAndAlign(mRow, 12, mRow, 14, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 15, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Enquiry).FontColor);
            mExcelView.setCellColor(mRow, 15, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Enquiry).FillColor);
            mExcelView.setCellValue(mRow, 15, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Enquiry).Description);
            mExcelView.mergeAndAlign(mRow, 15, mRow, 17, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 18, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Cancelled).FontColor);
            mExcelView.setCellColor(mRow, 18, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Cancelled).FillColor);
            mExcelView.setCellValue(mRow, 18, SdlReservationStatus.GetReservationStatus((int)ReservationStatusTypes.Cancelled).Description);
            mExcelView.mergeAndAlign(mRow, 18, mRow, 20, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            // Leaves a blank row under the key, so the first section's header starts on row 3.
            mRow++;
            mRow++;
            #endregion
            // Selects reservations that overlap the window: they depart after the start and arrive
            // on or before the end. The column order must match the ordinals read in readBookings.
            String strSql = "SELECT ISNULL(Adults, 0), ISNULL((Child1 + Child2 + Child3), 0), DateArrival, DateDepart, ProductID, ReservationStatusID, ReservationID " +
                "FROM SdReservations WITH (NOLOCK) " +
                "WHERE DateDepart > @Start AND DateArrival <= @End AND NoShow = @False AND IsActive = @True AND VenueID = @VenueID AND TempStorage = @False AND ProductID IS NOT NULL AND DateArrival <= DateDepart " +
                "ORDER BY ReservationID ASC";

            // The venue comes from the cached active venue, so the report only shows that venue's
            // reservations.
            List<DBParam> dbParms = new List<DBParam>()
            {
                new DBParam(){Name="@False",DBType=System.Data.DbType.Boolean,Value=false},
                new DBParam(){Name="@True",DBType=System.Data.DbType.Boolean,Value=true},
                new DBParam(){Name="@VenueID",DBType=System.Data.DbType.Int32,Value=BelraBex.GarletorCache.ActiveVenue.VenueID},
                new DBParam(){Name="@Start",DBType=System.Data.DbType.DateTime,Value=mStartDate},
                new DBParam(){Name="@End",DBType=System.Data.DbType.DateTime,Value=mEndDate}
            };
            var dataSet = await HelperClass.GetDataSet2(strSql, dbParms);

            var bookings = readBookings(HelperClass.GetDataSetTable(dataSet));

            // The first pass (group 0) draws the 24-hour rooms and the second pass draws the rest;
            // both passes get the same booking list.
            for (int group = 0; group < 2; group++)
            {
                PrintBookingsReportData(bookings, group == 0);
                if (group == 0)
                {
                    // Three rows down from the first section's totals row, a caption row, then the
                    // second section's headers.
                    mRow++;
                    mRow++;
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Non 24 Hour rooms");
                    mRow++;
                }
            }

            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, descripiton, pStartDate, pStartDate);
        }

        /// <summary>
        /// Draws one section: two header rows, a block of rows for each matching room, the
        /// reservation cells, then the grid borders, the bottom and right-hand totals. The column
        /// totals come from the shared mBottomRepTotals list, while the row totals are local to
        /// this call.
        /// </summary>
        private void PrintBookingsReportData(List<Booking> pBookings, bool p24Hours)
        {
            int total_adults;
            int total_children;
            int i;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);

            mCol = 1;
            // The first header row holds the month name, then the day-of-month numbers.
            mExcelView.setCellValue(mRow, mCol, mStartDate.ToString("MMMM"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left); //horz align

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            mCol = 3;
            // Writes 31 day headers; for example, a start on the 15th labels columns 3..33 as 15,
            // 16, and so on, carrying into the next month as AddDays advances.
            for (int j = 0; j < (mReportColumns - 2); j++)
            {
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(j).ToString("dd"));
            }

            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);

            mCol = 1;
            mExcelView.setCellValue(mRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

            mCol = 2;
            mExcelView.setCellValue(mRow, mCol, "Name");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

            // The second header row repeats the same dates as short weekday names.
            mCol = 3;
            for (int j = 0; j < (mReportColumns - 2); j++)
            {
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(j).ToString("ddd"));
            }

            mRow++;
            // firstRow is the first room row; the borders and row totals index from it, and the
            // header rows are firstRow-2 and firstRow-1.
            int currentRow = mRow;
            int firstRow = mRow;

            var statusLookup = getStatuses();
            // Only bookings whose status is in the cache are grouped, so a booking with an unknown
            // status never gets a row.
            var bookingsByRoom = groupByRoom(pBookings, statusLookup);
            // Maps ReservationID to sheet row. It is local to this section, so writeBooking skips
            // the reservations of rooms drawn in the other section.
            var bookingRows = new Dictionary<int, int>();
            // A room ID seen a second time still gets a row, but with height 1 and no bookings
            // placed in it.
            var processedProductIds = new HashSet<int>();
            if (GarletorCache.ProductTypes != null)
            {
                // Set after a room type has produced rows, so an orange separator row is drawn
                // before the next type's first matching room.
                var isFirst = false;
                foreach (var productType in GarletorCache.ProductTypes)
                {
                    if (productType.IsActive && productType.ProductTypeType == ProductTypeTypes.Rooms)
                    {
                        if (GarletorCache.Products != null)
                        {
                            foreach (var product in GarletorCache.Products)
                            {
                                mExcelView.setRowHeight(currentRow, 11.25);
                                if (product.IsActive && product.ProductTypeID == productType.ProductTypeID)
                                {
                                    // Keeps only rooms whose 24-hour flag matches this section.
                                    if ((p24Hours && SdhProduct.Is24Hours(product.ProductID))
                                        || (!p24Hours && !SdhProduct.Is24Hours(product.ProductID)))
                                    {
                                        if (isFirst == true)
                                        {
                                            // Setting the background color of the cell
                                            mExcelView.setRowHeight(currentRow, 11.25);
                                            // cc runs 0..33, colouring columns 1..34, which
                                            // includes the totals column.
                                            for (int cc = 0; cc <= mReportColumns; cc++)
                                            {
                                                mExcelView.setCellColor(currentRow, cc + 1, Color.FromArgb(228, 109, 10));
                                            }

                                            isFirst = false;
                                            currentRow++;
                                        }

                                        mCol = 1;
                                        // The "@" text format keeps room descriptions and names
                                        // that look numeric from being read as numbers.
                                        mExcelView.setCellFormat(currentRow, mCol, "@");
                                        mExcelView.setCellValue(currentRow, mCol, product.Description);

                                        mCol = 2;
                                        mExcelView.setCellFormat(currentRow, mCol, "@");
                                        mExcelView.setCellValue(currentRow, mCol, product.Name + " ");

                                        int productHeight = 1;
                                        // Add returns false for a room ID already handled, so its
                                        // bookings are placed only once.
                                        if (processedProductIds.Add(product.ProductID))
                                        {
                                            if (bookingsByRoom.TryGetValue(product.ProductID, out var bookings))
                                            {
                                                // Returns the number of rows (lanes) the room's
                                                // bookings needed, never less than 1.
                                                productHeight = placeBookings(bookings, currentRow, p24Hours, bookingRows);
                                            }
                                        }

                                        // Moves past all of this room's lanes, so the next room
                                        // starts below them.
                                        currentRow += productHeight;
                                    }
                                }
                            }
                        }
                        // Also true when this type added no rows of its own but earlier types did.
                        if (currentRow != firstRow)
                        {
                            isFirst = true;
                        }
                    }
                }
            }

            // If the section has no rooms, lastRow is firstRow-1, rowTotals is empty and the
            // totals row lands directly under the headers.
            int lastRow = currentRow - 1;
            // ReportTotal is a struct, so every element starts with zero adults and children and
            // needs no setup.
            var rowTotals = new ReportTotal[lastRow - firstRow + 1];

            // Every booking is offered here; writeBooking returns early for reservations that were
            // not placed in this section.
            foreach (Booking booking in pBookings)
            {
                writeBooking(booking, firstRow, bookingRows, statusLookup, rowTotals);
            }
            for (int rr = firstRow; rr <= lastRow; rr++)
            { // Set Text Wrap only these cells
                mExcelView.setRowWrapText(rr);
            }

            // -- Drawing the Grid --
            mExcelView.setBordersThin(firstRow - 2, 3, firstRow - 1, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            // Borders frame the day header cells above, the two label columns from the second
            // header row down, the right-hand totals column and the bottom totals row, all up to
            // column 34.
            mExcelView.setBordersThin(firstRow - 1, 1, lastRow, 2, Color.Black, ClosedXML.BorderSide.All);

            mExcelView.setBordersThin(firstRow, mReportColumns + 1, lastRow, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);

            mExcelView.setBordersThin(lastRow + 1, 1, lastRow + 1, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);

            // "Total" heads the right-hand column on the first header row and starts the bottom
            // row.
            mExcelView.setCellValue(firstRow - 2, mReportColumns + 1, "Total");
            mExcelView.setCellValue(lastRow + 1, 1, "Total");

            // c runs 2..32 and writes to column c+1 (3..33); index c is that column's entry, as
            // the field layout requires.
            for (int c = 2; c < mReportColumns; c++)
            {//outputting the collumn totals along the bottom of the report
                mExcelView.setCellFormatText(lastRow + 1, c + 1);
                mExcelView.setCellValue(lastRow + 1, c + 1, mBottomRepTotals[c].Adults.ToString() + " | " + mBottomRepTotals[c].Children.ToString());
            }

            total_adults = 0;
            total_children = 0;
            // Each row total is shown as "adults | children", and the grand total in the corner is
            // the sum of these row totals.
            for (i = firstRow; i <= lastRow; i++)
            {
                total_adults = total_adults + rowTotals[i - firstRow].Adults;
                total_children = total_children + rowTotals[i - firstRow].Children;

                mExcelView.setCellFormatText(i, mReportColumns + 1);
                mExcelView.setCellValue(i, mReportColumns + 1, rowTotals[i - firstRow].Adults.ToString() + " | " + rowTotals[i - firstRow].Children.ToString());
            }

            mExcelView.setCellFormatText(lastRow + 1, mReportColumns + 1);
            mExcelView.setCellValue(lastRow + 1, mReportColumns + 1, total_adults.ToString() + " | " + total_children.ToString());

            mExcelView.setRowFontBold(lastRow + 1);
            mExcelView.setColFontBold(mReportColumns + 1);
            mExcelView.setColAlignment(mReportColumns + 1, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowAlignment(lastRow + 1, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellAlignment(lastRow + 1, 1, XLDrawingHorizontalAlignment.Left);

            // Leaves the cursor on the totals row for the caller.
            mRow = lastRow + 1;
        }

        /// <summary>
        /// Turns each query row into a Booking, reading the columns by position in the order of the
        /// SELECT list. Convert.ToInt16 throws an OverflowException for guest counts above 32767.
        /// </summary>
        private static List<Booking> readBookings(DataTable pDataSet)
        {
            var result = new List<Booking>();
            foreach (DataRow dr in pDataSet.Rows)
            {
                result.Add(new Booking()
                {
                    Adults = Convert.ToInt16(dr[0]),
                    Children = Convert.ToInt16(dr[1]),
                    Arrival = DBUtils.SQLObjectGetDateTime(dr[2]),
                    Departure = DBUtils.SQLObjectGetDateTime(dr[3]),
                    ProductID = Convert.ToInt32(dr[4]),
                    StatusID = DBUtils.SQLObjectGetId(dr[5]),
                    ReservationID = DBUtils.SQLObjectGetId(dr[6])
                });
            }

            return result;
        }

        /// <summary>
        /// Paints one reservation across its day columns in the row assigned by placeBookings,
        /// using its status colours. For each painted day it adds the guests to that column's
        /// bottom total and to the row total.
        /// </summary>
        private void writeBooking(Booking pBooking, int pStartRow, Dictionary<int, int> pBookingRows,
            Dictionary<int, SdlReservationStatusModel> pStatuses, ReportTotal[] pRowTotals)
        {
            // Reservations not placed in this section have no row and are skipped.
            if (!pBookingRows.TryGetValue(pBooking.ReservationID, out int row))
            {
                return;
            }

            // Bookings whose status is not in the cache have no colours, so they are left out.
            if (!pStatuses.TryGetValue(pBooking.StatusID, out var status))
            {
                return;
            }

            int firstCol = getStartCol(pBooking.Arrival);
            int span = getColumnSpan(pBooking.Arrival, pBooking.Departure, firstCol);

            // Shows "adults" alone, or "adults | children" when there are children.
            string guestCount = pBooking.Adults.ToString();
            if (pBooking.Children > 0)
            {
                guestCount = guestCount + " | " + pBooking.Children.ToString();
            }

            // The offset into pRowTotals, which starts at firstRow.
            int rowTotalIndex = row - pStartRow;

            // The totals add the guests once per night; for example, 2 adults and 1 child over 3
            // columns add 6 adults and 3 children to both the row and the column totals.
            for (int dayNo = 0; dayNo < span; dayNo++)
            {
                int col = firstCol + dayNo;
                mExcelView.setCellFontColor(row, col, status.FontColor);
                mExcelView.setCellColor(row, col, status.FillColor);
                mExcelView.setCellFormatText(row, col);
                mExcelView.setCellValue(row, col, guestCount);
                mExcelView.setCellBordersThin(row, col, Color.Black);
                mExcelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Center);

                // col-2 is the TagID of this column's entry in mBottomRepTotals.
                mBottomRepTotals = addReportTotal(col - 2, pBooking.Adults, pBooking.Children, mBottomRepTotals);
                // In 24-hour rooms every booking shares the room's first row, so overlapping
                // bookings draw over the same cells but each still adds to the totals.
                pRowTotals[rowTotalIndex].Adults += pBooking.Adults;
                pRowTotals[rowTotalIndex].Children += pBooking.Children;
            }
        }

        /// <summary>
        /// Assigns each booking of one room a sheet row from pFirstRow down and records it in
        /// pBookingRows. Non-24-hour bookings are packed into lanes: a booking goes on the first
        /// lane where its days are free. The list arrives sorted by start column, so lanes fill
        /// from the left.
        /// </summary>
        private int placeBookings(List<Booking> pBookings, int pFirstRow, bool p24Hours,
            Dictionary<int, int> pBookingRows)
        {
            List<bool[]> takenDays = new List<bool[]>();

            foreach (Booking booking in pBookings)
            {
                int row = 0;
                // 24-hour bookings all stay on lane 0 and no lanes are recorded, so such a room is
                // one row high.
                if (!p24Hours)
                {
                    int startCol = getStartCol(booking.Arrival);
                    int colSpan = getColumnSpan(booking.Arrival, booking.Departure, startCol);

                    row = claimFreeRow(takenDays, startCol, colSpan);
                }

                pBookingRows[booking.ReservationID] = pFirstRow + row;
            }

            // The lane count becomes the room's height; at least one row is reserved for a room
            // with no lanes.
            return Math.Max(1, takenDays.Count);
        }

        /// <summary>
        /// Returns the index of the first lane whose columns pStartCol through pStartCol+pSpan-1
        /// are all free, adding a new lane if none is, and marks those columns as taken. For
        /// example, with lanes covering columns 3-5 and 4-9, a booking on 6-7 takes lane 0.
        /// </summary>
        private int claimFreeRow(List<bool[]> pTakenDays, int pStartCol, int pSpan)
        {
                    int res = 0;
            while (res < pTakenDays.Count && !isRowFree(pTakenDays[res], pStartCol, pSpan))
            {
                res++;
            }

            if (res == pTakenDays.Count)
            {
                // Lanes are indexed by sheet column, so each holds columns 0..34; getColumnSpan
                // keeps every span inside that range.
                pTakenDays.Add(new bool[mReportColumns + 1]);
            }

            for (int i = pStartCol; i < pStartCol + pSpan; i++)
            {
                pTakenDays[res][i] = true;
            }

            return res;
        }

        /// <summary>
        /// True when no column in the span is already taken in this lane.
        /// </summary>
        private static bool isRowFree(bool[] pTaken, int pStartCol, int pSpan)
        {
            for (int i = pStartCol; i < pStartCol + pSpan; i++)
            {
                if (pTaken[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps an arrival to its day column, clamping earlier arrivals to column 3; for example, a
        /// start on the 1st and an arrival on the 5th give column 7.
        /// </summary>
        private int getStartCol(DateTime pArrival)
        {
            return (pArrival.Date <= mStartDate.Date) ? 3 : (3 + ((pArrival.Date - mStartDate.Date).Days));
        }

        /// <summary>
        /// Counts the nights to draw: departure minus the arrival date, or minus the report start
        /// date for bookings that began earlier. The result is cut off at column 33, and same-day
        /// stays still get one column.
        /// </summary>
        private int getColumnSpan(DateTime pArrival, DateTime pDeparture, int pStartCol)
        {
            int res = pArrival > mStartDate
                ? ((pDeparture.Date - pArrival.Date).Days)
                : ((pDeparture.Date - mStartDate.Date).Days);

            // Truncate spans that go beyond the end of the table
            if (pStartCol + res > mReportColumns + 1)
            {
                // For example, start column 30 with 6 nights would reach 36, so it is cut to 33 -
                // 30 + 1 = 4 columns (30..33).
                res = mReportColumns - pStartCol + 1;
            }

            return res > 0 ? res : 1;
        }

        /// <summary>
        /// Groups bookings with a known status by ProductID and sorts each room's list by start
        /// column, which the first-fit lane packing in claimFreeRow relies on.
        /// </summary>
        private Dictionary<int, List<Booking>> groupByRoom(List<Booking> pBookings,
            Dictionary<int, SdlReservationStatusModel> pStatuses)
        {
            var result = new Dictionary<int, List<Booking>>();
            foreach (var booking in pBookings)
            {
                if (pStatuses.ContainsKey(booking.StatusID))
                {
                    if (!result.TryGetValue(booking.ProductID, out var list))
                    {
                        list = new List<Booking>();
                        result.Add(booking.ProductID, list);
                    }

                    list.Add(booking);
                }
            }

            foreach (var list in result.Values)
            {
                list.Sort(compareByStart);
            }

            return result;
        }

        /// <summary>
        /// Ties on the start column are broken by ReservationID, so the lane layout is the same
        /// from run to run.
        /// </summary>
        private int compareByStart(Booking pLeft, Booking pRight)
        {
            var result = getStartCol(pLeft.Arrival).CompareTo(getStartCol(pRight.Arrival));
            return result == 0 ? pLeft.ReservationID.CompareTo(pRight.ReservationID) : result;
        }

        /// <summary>
        /// Indexes the cached reservation statuses by ID; the first entry wins for duplicate IDs.
        /// If the cache is null the result is empty and no booking is drawn.
        /// </summary>
        private static Dictionary<int, SdlReservationStatusModel> getStatuses()
        {
            var result = new Dictionary<int, SdlReservationStatusModel>();
            if (GarletorCache.ReservationStatuses == null)
            {
                return result;
            }

            foreach (var status in GarletorCache.ReservationStatuses)
            {
                if (!result.ContainsKey(status.ReservationStatusID))
                {
                    result.Add(status.ReservationStatusID, status);
                }
            }

            return result;
        }

        /// <summary>
        /// For a specific Day (Colum on the report) add the number of adults and children
        /// to the running total that carries the matching tag.
        /// At the end of the report, these totals get put along the bottom of the report.
        /// </summary>
        private List<ReportTotal> addReportTotal(int p_TagId, short p_adults, short p_children, List<ReportTotal> p_totals)
        {
            // Adds to the first entry whose TagID matches; a tag that is not found changes
            // nothing, and a null list is returned as null.
            ReportTotal tot;
            if (p_totals == null)
            {
                return p_totals;
            }

            for (int found_idx = 0; found_idx < p_totals.Count; found_idx++)
            {
                if (p_totals[found_idx].TagID == p_TagId)
                {
                    tot = new ReportTotal();
                    // ReportTotal is a struct, so tot is a copy; the write-back below is what
                    // stores the new counts in the list.
                    tot = p_totals[found_idx];
                    tot.Adults += p_adults;
                    tot.Children += p_children;

                    p_totals[found_idx] = tot;
                    break;

                }
            }

            return p_totals;
        }

        /// <summary>
        /// Computes a week number from the day of year and the result of firstMondayOfYear: 0
        /// before that day, otherwise (day + firstMon) / 7. For example, with firstMon 5 and day 20
        /// it gives 25 / 7 = 3.
        /// </summary>
        private int calcWeek(DateTime pSelectedDate)
        {
            int week = 0;
            int firstMon = 0;
            //get days
            int days = pSelectedDate.DayOfYear;

            //get first monday


            firstMon = firstMondayOfYear(pSelectedDate);

            if (
                (days >= (firstMon))
              )
            {
                week = (days + firstMon) / 7;
            }

            return week;

        }

        /// <summary>
        /// Returns 1 when January 1 is a Monday, otherwise 8 minus the DayOfWeek number of January
        /// 1.
        /// </summary>
        private int firstMondayOfYear(DateTime pSelectedDate)
        {
            int firstmonday = 1; //assume monday, 1 jan

            DateTime first = new DateTime(pSelectedDate.Year, 1, 1);

            if (first.DayOfWeek != DayOfWeek.Monday)
            {
                // For example, a Wednesday (DayOfWeek 3) gives 8 - 3 = 5, and January 5 is then a
                // Monday.
                firstmonday = 8 - (int)first.DayOfWeek;

            }
            return firstmonday;
        }
        #endregion
        #region private methods

        /// <summary>
        /// One reservation as read from the query; the dates keep their time of day, and the
        /// helpers compare only the date part where they subtract.
        /// </summary>
        private sealed class Booking
        {
            public int ReservationID;
            public int ProductID;
            public int StatusID;
            public DateTime Arrival;
            public DateTime Departure;
            public short Adults;
            public short Children;
        }

        /// <summary>
        /// Adult and child counters; TagID is used only in the mBottomRepTotals list, not in the
        /// per-row arrays.
        /// </summary>
        private struct ReportTotal
        {
            public Int32 TagID;
            public int Adults;
            public int Children;
        }
        #endregion
    }
}
