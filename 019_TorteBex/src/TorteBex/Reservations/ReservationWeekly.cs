/*
 * Builds a weekly reservations report as a spreadsheet of rooms against the seven days from a
 * chosen start date, then converts it to a ReportModel. ReservationWeeklyReport sets up the
 * columns and a status colour legend, then loads the week's reservations with one SQL query.
 * readBookings folds that query's rows into Booking objects, and the report prints two sections:
 * 24-hour rooms first, then the other rooms. In each section the bookings are grouped by room,
 * placeBookings gives each booking a row, and writeBooking writes it as a coloured merged cell and
 * adds to the adult/child totals. Instance fields hold the sheet, row cursor, dates, column count
 * and day totals; they are set afresh at the start of each report call and shared by all the
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using BelraBex;
using TorteBex.ReportConverter;
using System.Linq;

namespace TorteBex.Reservations
{
    public class ReservationWeekly
    {
        /// <summary>
        /// Sheet builder that every method writes into; a new one is created on each report call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Cursor; mRow is the row where the next block starts, and PrintBookingsReportData leaves
        /// it on its totals row.
        /// </summary>
        private int mCol, mRow;
        /// <summary>
        /// Scratch value used only while filling mBottomRepTotals.
        /// </summary>
        private ReportTotal mTot;
        private DateTime mStartDate, mEndDate;
        /// <summary>
        /// Per-day adult and child sums, one entry per report column, matched by TagID in
        /// addReportTotal; created once per report call and added to by both sections.
        /// </summary>
        private List<ReportTotal> mBottomRepTotals;

        /// <summary>
        /// Two label columns plus seven day columns 3 to 9; column mReportColumns + 1 holds the row
        /// totals, and claimFreeRow sizes its bool arrays to it.
        /// </summary>
        private int mReportColumns;

        /// <summary>
        /// Copies of the report options, read by readBookings when it builds each booking's text.
        /// </summary>
        private bool groupNamecheckBox;
        private bool checkBoxRemarks;

        public async Task<Infrastructure.Common.Models.ReportModel> ReservationWeeklyReport(DateTime pStartDate, bool pInclRemarks, bool pGroupNameAndPax)
        {
            try
            {
                checkBoxRemarks = pInclRemarks;
                groupNamecheckBox = pGroupNameAndPax;

                mStartDate = pStartDate;

                // The end keeps the start's time of day, six days later, so the range covers the
                // seven day columns.
                mEndDate = mStartDate.AddDays(6);

                int Week = calcWeek(mStartDate);

                mReportColumns = 9; //1 Product, 2 Description
                mBottomRepTotals = new List<ReportTotal>();

                mReportColumns = 9; //1 Description, 2 Name, + 3 - 8 hours 
                mEndDate = mStartDate.AddDays(6);

                mExcelView = new ClosedXML("Weekly Bookings");

                mRow = 1;
                mCol = 1;
                mExcelView.setColWidth(1, 25);
                mExcelView.setColWidth(2, 15);
                // Creates nine totals entries with TagID -1 to 7 and sets the width of day columns
                // 3 to 9; the row-height call repeats for row 1.
                for (int i = 1; i <= mReportColumns; i++)
                {
                    mTot = new ReportTotal();
                    mTot.TagID = i - 2;
                    mBottomRepTotals.Add(mTot);
                    if (i >= 3)
                    {
                        mExcelView.setColWidth(i, 15);
                        mExcelView.setRowHeight(mRow, 20);
                    }
                }
                mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
                mExcelView.setPageOrientation(true);
                //report title
                List<string> _Description = new List<string>();
                string _Headder = "Reservations Weekly";

                _Description.Add("Week nr: " + Week);
                _Description.Add("This report shows all reservations that fall in the user specified week in a calendar like fashion. A list of all rooms is shown as well as the reservations created in each one room. The Reservation status for each reservation is marked by using a colour key.");

                // Moves to row 3, where a colour legend fills columns 3 to 8 from
                // GetReservationStatus with arguments 0, 1, 2, 4, 3, 5, in that order.
                mRow++;
                mRow++;

                //status description
                mExcelView.setCellFontColor(mRow, 3, SdlReservationStatus.GetReservationStatus(0).FontColor);
                mExcelView.setCellColor(mRow, 3, SdlReservationStatus.GetReservationStatus(0).FillColor);
                mExcelView.setCellValue(mRow, 3, SdlReservationStatus.GetReservationStatus(0).Description);

                mExcelView.setCellFontColor(mRow, 4, SdlReservationStatus.GetReservationStatus(1).FontColor);
                mExcelView.setCellColor(mRow, 4, SdlReservationStatus.GetReservationStatus(1).FillColor);
                mExcelView.setCellValue(mRow, 4, SdlReservationStatus.GetReservationStatus(1).Description);

                mExcelView.setCellFontColor(mRow, 5, SdlReservationStatus.GetReservationStatus(2).FontColor);
                mExcelView.setCellColor(mRow, 5, SdlReservationStatus.GetReservationStatus(2).FillColor);
                mExcelView.setCellValue(mRow, 5, SdlReservationStatus.GetReservationStatus(2).Description);

                mExcelView.setCellFontColor(mRow, 6, SdlReservationStatus.GetReservationStatus(4).FontColor);
                mExcelView.setCellColor(mRow, 6, SdlReservationStatus.GetReservationStatus(4).FillColor);
                mExcelView.setCellValue(mRow, 6, SdlReservationStatus.GetReservationStatus(4).Description);

                mExcelView.setCellFontColor(mRow, 7, SdlReservationStatus.GetReservationStatus(3).FontColor);
                mExcelView.setCellColor(mRow, 7, SdlReservationStatus.GetReservationStatus(3).FillColor);
                mExcelView.setCellValue(mRow, 7, SdlReservationStatus.GetReservationStatus(3).Description);

                mExcelView.setCellFontColor(mRow, 8, SdlReservationStatus.GetReservationStatus(5).FontColor);
                mExcelView.setCellColor(mRow, 8, SdlReservationStatus.GetReservationStatus(5).FillColor);
                mExcelView.setCellValue(mRow, 8, SdlReservationStatus.GetReservationStatus(5).Description);

                // Row 5 is where the first section's date header starts.
                mRow++;
                mRow++;

                // reading reservations from db
                string _TableContacts = GarletorCache.GetSharedTableName("SdContacts");

                // Keeps stays that overlap the week: they must depart after the start and arrive
                // on or before the end, so a stay departing exactly at the start is left out.
                // readBookings reads columns by position (0 to 9, plus Remarks at 10 when
                // requested) and needs rows of one reservation to come together, which the ORDER
                // BY on ReservationID gives.
                string _SQL =
                    "SELECT " + _TableContacts + ".Firstname, " + _TableContacts + ".Lastname, SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.ProductID, SdReservations.ReservationStatusID, SdReservations.ReservationID, ISNULL(Adults, 0), ISNULL("
                    + "(Child1 + Child2 + Child3), 0), SdReservations.GroupName"
                + (
                    (pInclRemarks) ? ", SdReservations.Remarks" : ""
                    ) + " FROM SdReservations WITH (NOLOCK) INNER JOIN SxReservationContacts WITH (NOLOCK) ON SxReservationContacts.ReservationID = SdReservations.ReservationID"
                    + " INNER JOIN " + _TableContacts + " WITH (NOLOCK) ON " + _TableContacts + ".ContactID = SxReservationContacts.ContactID"
                    + " WHERE DateDepart > @Start AND DateArrival <= @End AND SdReservations.NoShow = @False AND SdReservations.IsActive = @True AND SdReservations.VenueID = @VenueID AND TempStorage = @False"
                    + " AND ProductID IS NOT NULL AND DateArrival <= DateDepart ORDER BY SdReservations.ReservationID ASC, SxReservationContacts.LinkID ASC";
                // Values are passed as parameters; only the contacts table name and the optional
                // Remarks column are joined into the SQL text.
                List<Infrastructure.Common.Structs.DBParam> _Parameters = new List<Infrastructure.Common.Structs.DBParam> {
                    new Infrastructure.Common.Structs.DBParam { Name = "@False", DBType = DbType.Boolean, Value = false },
                    new Infrastructure.Common.Structs.DBParam { Name = "@True", DBType = DbType.Boolean, Value = true },
                    new Infrastructure.Common.Structs.DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = GarletorCache.ActiveVenue.VenueID },
                    new Infrastructure.Common.Structs.DBParam { Name = "@Start", DBType = DbType.DateTime, Value = mStartDate },
                    new Infrastructure.Common.Structs.DBParam { Name = "@End", DBType = DbType.DateTime, Value = mEndDate }
                };

                DataTable _PDataSet = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(_SQL, _Parameters));

                // contains all reservations that occur in the selected period
                List <Booking> _Bookings = readBookings(_PDataSet);

                // Pass 0 prints rooms whose Is24Hours is true and pass 1 the rest, both from the
                // same booking list.
                for(int i = 0; i < 2; i++)
                {
                    PrintBookingsReportData(_Bookings, i == 0);
                    if (i == 0)
                    {
                        // mRow is on the first section's totals row here; this leaves two blank
                        // rows, writes the label on the third, and starts the second header one
                        // row below it.
                        mRow += 3;
                        mExcelView.setCellValue(mRow, 1, "Non 24 Hour rooms");
                        mRow++;
                    }
                }
                ReportModel _RModel = new ReportModel();
                _RModel = ReportConverter.Converter.ConvertFromExcel(mExcelView, _Headder, _Description, pStartDate, pStartDate);

                return _RModel;
            }
            catch (Exception exc) { throw new Exception(exc.Message, exc); }
        }

        /// <summary>
        /// Prints one section: a two-row date header, a block of rows for each active room of
        /// product type 0 whose 24-hour flag matches p24Hours, the bookings, and the adult/child
        /// totals at the right and bottom.
        /// </summary>
        private void PrintBookingsReportData(List <Booking> pBookings, bool p24Hours)
        {
            // Set Month
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);
            mCol = 1;
            // Only the start date's month is shown, even when the week runs into the next month.
            mExcelView.setCellValue(mRow, mCol, mStartDate.ToString("MMMM"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            // Set Date-Nr in header
            mCol = 3;
            // mReportColumns - 2 gives seven day columns, 3 to 9, one per date from the start
            // date.
            for (int col = 0; col < mReportColumns - 2; col++)
            {
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(col).ToString("dd"));
            }

            // Set Weekday in header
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
            mCol = 3;
            for (int col = 0; col < mReportColumns - 2; col++)
            {
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(col).ToString("ddd"));
            }

            // starting row for bookings
            mRow++;
            // _FirstRow is the first room row; the two header rows sit just above it and are used
            // again for the borders.
            int _NextRow = mRow;
            int _FirstRow = mRow;

            // Statuses
            Dictionary<int, SdlReservationStatusModel> _Statuses = getStatuses();

            // Bookings grouped by room
            Dictionary<int, List<Booking>> _RoomBookings = groupByRoom(pBookings, _Statuses);

            // _BookingRows maps a reservation ID to the sheet row placeBookings chose; _ProductIDs
            // stops a product ID that appears twice in the cache from getting its bookings placed
            // twice.
            Dictionary<int, int> _BookingRows = new Dictionary<int, int>();
            HashSet<int> _ProductIDs = new HashSet<int>();


            // If either cache is null, no room rows are made, _LastRow ends one above _FirstRow,
            // and the totals array is empty.
            if (GarletorCache.ProductTypes != null)
            {
                foreach (SdhProductTypeModel _PType in GarletorCache.ProductTypes)
                {
                    if (_PType.IsActive && ((int)_PType.ProductTypeType).Equals(0))
                    {
                        if (GarletorCache.Products != null)
                        {
                            foreach (SdhProductModel _Product in GarletorCache.Products)
                            {
                                // Runs for every product iterated, printed or not, and sets the
                                // height of the row the next room would start on.
                                mExcelView.setRowHeight(_NextRow, 50);
                                if (_Product.IsActive && _Product.ProductTypeID.Equals(_PType.ProductTypeID))
                                {
                                    // && binds tighter than ||, so a room is printed only when its
                                    // Is24Hours value equals p24Hours.
                                    if (p24Hours && SdhProduct.Is24Hours(_Product.ProductID)
                                       || !p24Hours && !SdhProduct.Is24Hours(_Product.ProductID))
                                    {
                                        mCol = 1;
                                        // "@" is the Excel text format, so names and descriptions
                                        // are not read as numbers or dates.
                                        mExcelView.setCellFormat(_NextRow, mCol, "@");
                                        mExcelView.setCellValue(_NextRow, mCol, _Product.Description);

                                        mCol = 2;
                                        mExcelView.setCellFormat(_NextRow, mCol, "@");
                                        mExcelView.setCellValue(_NextRow, mCol, _Product.Name + " ");

                                        // A room with no bookings, or one already seen, still
                                        // takes one row.
                                        int _RowCount = 1;
                                        if (_ProductIDs.Add(_Product.ProductID))
                                        {
                                            List<Booking> _Bookings;
                                            if (_RoomBookings.TryGetValue(_Product.ProductID, out _Bookings))
                                            {
                                                // Returns how many sub-rows the room's bookings
                                                // need, and fills _BookingRows for them.
                                                _RowCount = placeBookings(_Bookings, _NextRow, p24Hours, _BookingRows);
                                            }
                                        }
                                        _NextRow += _RowCount;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // _RowTotals has one slot per room row, indexed by row - _FirstRow.
            int _LastRow = _NextRow - 1;
            ReportTotal[] _RowTotals = new ReportTotal[_LastRow - _FirstRow+1];
            foreach (Booking _Booking in pBookings)
            {
                // Gets the whole list; writeBooking skips any reservation not in this section's
                // _BookingRows, so each booking is drawn only in its own section.
                writeBooking(_Booking, _FirstRow, _BookingRows, _Statuses, _RowTotals);
            }

            for (int _Row = _FirstRow; _Row <= _LastRow; _Row++) mExcelView.setRowWrapText(_Row);
            
            // borders
            mExcelView.setBordersThin(_FirstRow-2, 3, _FirstRow - 1, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(_FirstRow-1, 1, _LastRow, 2, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(_FirstRow, mReportColumns + 1, _LastRow, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(_LastRow+1, 1, _LastRow+1, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);


            // column labels at the bottom
            mExcelView.setCellValue(_FirstRow - 2, mReportColumns + 1, "Total");
            mExcelView.setCellValue(_LastRow + 1, 1, "Total");
            // Writes list entries 2 to 8 as "adults / children" into day columns 3 to 9, with text
            // format so the value stays as written.
            for (int _Col = 2; _Col < mReportColumns; _Col++)
            {
                mExcelView.setCellFormatText(_LastRow + 1, _Col + 1);
                mExcelView.setCellValue(_LastRow + 1, _Col + 1, mBottomRepTotals[_Col].Adults + " / " + mBottomRepTotals[_Col].Children);
            }

            
            // row labels at the right + grand total
            int _TotalAdults = 0, _TotalChildren = 0;
            // Row totals count a guest once per day shown, so 2 adults and 1 child over 3 days add
            // "6 / 3"; the grand total is the sum of all the rows.
            for (int _Row = _FirstRow; _Row <= _LastRow; _Row++)
            {
                _TotalAdults += _RowTotals[_Row-_FirstRow].Adults;
                _TotalChildren += _RowTotals[_Row-_FirstRow].Children;
                mExcelView.setCellFormatText(_Row, mReportColumns + 1);
                mExcelView.setCellValue(_Row, mReportColumns + 1,  _RowTotals[_Row - _FirstRow].Adults + " / " +  _RowTotals[_Row - _FirstRow].Children);
            }
            mExcelView.setCellFormatText(_LastRow + 1, mReportColumns + 1);
            mExcelView.setCellValue(_LastRow + 1, mReportColumns + 1, _TotalAdults + " / " + _TotalChildren);
            


            // # bold
            mExcelView.setRowFontBold(_LastRow + 1);
            // Makes the right-hand totals column bold and centred, as well as the bottom totals
            // row.
            mExcelView.setColFontBold(mReportColumns + 1);
            mExcelView.setColAlignment(mReportColumns + 1, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowAlignment(_LastRow + 1, XLDrawingHorizontalAlignment.Center);

            mExcelView.setCellAlignment(_LastRow + 1, 1, XLDrawingHorizontalAlignment.Left);

            //Restore the mRow, since changed in class PrintBookingsReport
            mRow = (_LastRow + 1);
        }

        /// <summary>
        /// Builds one Booking per reservation. Because of the ORDER BY, rows for the same
        /// reservation follow each other: the first row builds the booking, and each later row only
        /// adds a guest name on a new line.
        /// </summary>
        private List<Booking> readBookings(DataTable pDataSet)
        {
            List < Booking > _Bookings = new List<Booking>();
            Booking _Current = null;
            foreach (DataRow _Row in pDataSet.Rows)
            {
                // Rows whose ID reads as -1 are skipped and do not break the current booking.
                int _ResId = DBUtils.SQLObjectGetId(_Row[6]);
                if (_ResId != -1)
                {
                    if (_Current != null && _Current.ReservationID == _ResId)
                    {
                        _Current.Names += "\n" + guestName(_Row);
                    }
                    else
                    {
                        // Counts and dates are taken from the first row of the reservation only.
                        _Current = new Booking
                        {
                            ReservationID = _ResId,
                            ProductID = Convert.ToInt32(_Row[4]),
                            StatusID = DBUtils.SQLObjectGetId(_Row[5]),
                            Arrival = DBUtils.SQLObjectGetDateTime(_Row[2]),
                            Departure = DBUtils.SQLObjectGetDateTime(_Row[3]),
                            Adults = Convert.ToInt16(_Row[7]),
                            Children = Convert.ToInt16(_Row[8]),
                            Names = guestName(_Row)
                        };
                        //Group Name and pax
                        if (groupNamecheckBox)
                        {
                            string _GroupName = DBUtils.SQLObjectGetString(_Row[9]);
                        // Example: group "Alpha" with 2 adults and 1 child adds "\n Group:Alpha\n
                        // Pax:3"; with no group name, only the Pax line is added.
                        _Current.GroupAndPax = (string.IsNullOrEmpty(_GroupName) ? "" : "\n Group:" + _GroupName) + "\n Pax:" + (_Current.Adults + _Current.Children);
                        }
                        //Include Remarks
                        if(checkBoxRemarks)
                        {
                        // Column 10 exists only when the query selected Remarks; both this flag
                        // and that choice come from pInclRemarks.
                        _Current.Remarks = "\n" + DBUtils.SQLObjectGetString(_Row[10]);
                        }

                        _Bookings.Add(_Current);
                    }
                }
            }
            return _Bookings;
        }
            /// <summary>
            /// Gives "first last", or just the last name when the first name is null or empty.
            /// </summary>
            private static string guestName(DataRow pRow) {
            string _FirstName = DBUtils.SQLObjectGetString(pRow[0]);
            string _Name = DBUtils.SQLObjectGetString(pRow[1]);
            return String.IsNullOrEmpty(_FirstName) ? _Name : _FirstName + " " + _Name;
        }

        /// <summary>
        /// Draws one placed booking: a cell coloured by its status, merged across the days it spans
        /// and holding its text, then adds its guests to the day and row totals.
        /// </summary>
        private void writeBooking(Booking pBooking, int pStartRow, Dictionary<int, int> pBookingRows, Dictionary<int, SdlReservationStatusModel> pStatuses, ReportTotal[] pRowTotals) {
            int _Row;
            // A reservation that was not placed in this section has no row here and is left out.
            if (!pBookingRows.TryGetValue(pBooking.ReservationID, out _Row)) {
                return;
            }
            SdlReservationStatusModel _ResStatus;
            // Bookings with an unknown status are also dropped in groupByRoom, so they are never
            // placed in the first place.
            if (!pStatuses.TryGetValue(pBooking.StatusID, out _ResStatus)) {
                return;
            }
            // Example: arrival on the third day gives column 5; a span of 2 gives columns 5 to 6.
            int _StartCol = getStartCol(pBooking.Arrival);
            int _Span = getColumnSpan(pBooking.Arrival, pBooking.Departure, _StartCol);
            int _EndCol = _StartCol + _Span - 1;

            mExcelView.setCellFontColor(_Row, _StartCol, _ResStatus.FontColor);
            mExcelView.setCellColor(_Row, _StartCol, _ResStatus.FillColor);
            mExcelView.setCellValue(_Row, _StartCol, pBooking.Text);
            mExcelView.setBordersThin(_Row, _StartCol, _Row, _EndCol, Color.Black, ClosedXML.BorderSide.All);
            // Merging makes the text fill the whole stay; the font and fill are set on the first
            // cell before the merge.
            mExcelView.mergeAndAlign(_Row, _StartCol, _Row, _EndCol, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            int _InRowOffset = _Row - pStartRow;
            // Adds the guests once for each day of the span, to the day's entry and to the row's
            // entry.
            for (int _Day = 0; _Day < _Span; _Day++) {
                // _StartCol + _Day - 3 is the day offset from the start date, 0 to 6, and it is
                // used as the TagID to match.
                mBottomRepTotals = addReportTotal(_StartCol + _Day - 3, pBooking.Adults, pBooking.Children, mBottomRepTotals);
                // _RowTotals is an array of structs, so the element is changed in place; the list
                // needs the copy-and-store step in addReportTotal.
                pRowTotals[_InRowOffset].Adults += pBooking.Adults;
                pRowTotals[_InRowOffset].Children += pBooking.Children;
            }
        }

        /// <summary>
        /// Gives an optimal position for each one of the bookings so that they are all visible and don't overlap.
        /// </summary>
        private int placeBookings(List<Booking> pBookings, int pFirstRow, bool p24Hours, Dictionary<int, int> pBookingRows) {
            // Each bool[] is one sub-row of the room, indexed by column number, and is true where
            // a day is taken.
            List<bool[]> _TakenDays = new List<bool[]>();
            foreach (Booking _Booking in pBookings) {
                int _RowOffset = 0;

                // For 24-hour rooms, every booking goes on the room's first row and no sub-row is
                // claimed, so the room keeps a single row.
                if (!p24Hours)
                {
                int _StartCol = getStartCol(_Booking.Arrival);
                int _Span = getColumnSpan(_Booking.Arrival, _Booking.Departure, _StartCol);
                    _RowOffset = claimFreeRow(_TakenDays, _StartCol, _Span);
                }
                // Indexer assignment, so a repeated ReservationID takes the last row given.
                pBookingRows[_Booking.ReservationID] = pFirstRow + _RowOffset;
            }
            // Example: A in columns 3–5 takes sub-row 0, B in columns 4–5 clashes and takes
            // sub-row 1, and C in column 6 fits back on sub-row 0, so this returns 2.
            return Math.Max(1, _TakenDays.Count);
        }

        /// <summary>
        /// First fit: takes the lowest sub-row whose columns in the span are all free, adds a new
        /// sub-row if none is free, and marks the span taken. Bookings arrive sorted by start, so
        /// earlier stays take the lower rows.
        /// </summary>
        private int claimFreeRow(List<bool[]> pTakenDays, int pStartCol, int pSpan) {
            int _Row = 0;
            for (; _Row < pTakenDays.Count && !isRowFree(pTakenDays[_Row], pStartCol, pSpan); _Row++) ;
            if (_Row == pTakenDays.Count) {
                // mReportColumns + 1 slots allow direct indexing by column up to 9; slots 0 to 2
                // are never used.
                pTakenDays.Add(new bool[mReportColumns + 1]);
            }
            for (int _Col = pStartCol; _Col < pStartCol + pSpan; _Col++) {
                pTakenDays[_Row][_Col] = true;
            }
            return _Row;
        }

        /// <summary>
        /// True only when every column from pStartCol to pStartCol + pSpan - 1 is free.
        /// </summary>
        private static bool isRowFree(bool[] pTaken, int pStartCol, int pSpan) {
            for (int _Col = pStartCol; _Col < pStartCol + pSpan; _Col++) {
                if (pTaken[_Col]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Arrivals on or before the start date go in column 3; otherwise the column is 3 plus the
        /// days after the start, so two days later gives 5.
        /// </summary>
        private int getStartCol(DateTime pArrival) {
            if (pArrival.Date <= mStartDate.Date) {
                return 3;
            }
            return 3 + (pArrival.Date - mStartDate.Date).Days;
        }

        /// <summary>
        /// Counts nights from arrival, or from the start date for earlier arrivals, kept within the
        /// last day column and never below 1.
        /// </summary>
        private int getColumnSpan(DateTime pArrival, DateTime pDeparture, int pStartCol) {
            int _Span = (pArrival > mStartDate) ? (pDeparture.Date - pArrival.Date).Days : (pDeparture.Date - mStartDate.Date).Days;
            // Example: start column 8 with 3 nights would end past column 9, so the span becomes 9
            // - 8 + 1 = 2.
            if (pStartCol + _Span > mReportColumns + 1) {
                _Span = mReportColumns - pStartCol + 1;
            }
            // Arriving and departing on the same date gives 0 nights, which still shows as one
            // cell.
            return _Span <= 0 ? 1 : _Span;
        }

        /// <summary>
        /// Groups the bookings by room and sorts each group by arrival date
        /// </summary>
        private Dictionary<int, List<Booking>> groupByRoom(List<Booking> pBookings, Dictionary<int, SdlReservationStatusModel> pStatuses) {
            // Groups bookings by ProductID so that each room row can find its own bookings.
            Dictionary<int, List<Booking>> _RoomBookings = new Dictionary<int, List<Booking>>();
            foreach (Booking _Booking in pBookings) {
                // Bookings whose status is not in the cache are dropped here and never placed.
                if (!pStatuses.ContainsKey(_Booking.StatusID)) {
                    continue;
                }
                List<Booking> _Bookings;
                if (!_RoomBookings.TryGetValue(_Booking.ProductID, out _Bookings)) {
                    _Bookings = new List<Booking>();
                    _RoomBookings.Add(_Booking.ProductID, _Bookings);
                }
                _Bookings.Add(_Booking);
            }

            foreach (List<Booking> _Bookings in _RoomBookings.Values) {
                // Sorting by start column lets claimFreeRow fill sub-rows from left to right.
                _Bookings.Sort(compareByStart);
            }

            return _RoomBookings;
        }

        /// <summary>
        /// Orders by start column; ties go by ReservationID, so placement is the same on every run.
        /// </summary>
        private int compareByStart(Booking pLeft, Booking pRight) {
            int _External = getStartCol(pLeft.Arrival).CompareTo(getStartCol(pRight.Arrival));
            return _External != 0 ? _External : pLeft.ReservationID.CompareTo(pRight.ReservationID);
        }
        /// <summary>
        /// One reservation, with all its guest names joined by newlines.
        /// </summary>
        private sealed class Booking {
            public int ReservationID, ProductID, StatusID;
            public DateTime Arrival, Departure;
            public short Adults, Children;
            public string Names;
            /// <summary>
            /// GroupAndPax and Remarks default to "", so options that are off add nothing to the
            /// cell text.
            /// </summary>
            public string Text { get { return Names + GroupAndPax + Remarks; } }
            public string GroupAndPax = "";
            public string Remarks = "";
        }

        /// <summary>
        /// A value type: reading it from a list gives a copy, so an update must write the copy
        /// back.
        /// </summary>
        private struct ReportTotal
        {
            public int TagID;
            public int Adults;
            public int Children;
        }

        /// <summary>
        /// Status lookup by ReservationStatusID; if the cache is null it is empty, so no booking is
        /// placed or drawn.
        /// </summary>
        private static Dictionary<int, SdlReservationStatusModel> getStatuses() {
            Dictionary<int, SdlReservationStatusModel> _Statuses = new Dictionary<int, SdlReservationStatusModel>();
            if (GarletorCache.ReservationStatuses == null) {
                return _Statuses;
            }
            foreach (SdlReservationStatusModel _Status in GarletorCache.ReservationStatuses) {
                // When an ID repeats, the first status in the cache wins.
                if (!_Statuses.ContainsKey(_Status.ReservationStatusID)) {
                    _Statuses.Add(_Status.ReservationStatusID, _Status);
                }
            }
            return _Statuses;
        }

        // ----------------------------------------------------------
        private List<ReportTotal> addReportTotal(int pTagID, short pAdults, short pChildren, List<ReportTotal> pTotals)
        {
            if (pTotals == null)
            {
                return pTotals;
            }
            // Adds to the first entry with a matching TagID; if none matches, the list is left
            // unchanged.
            for (int _I = 0; _I < pTotals.Count; _I++)
            {
                if (pTotals[_I].TagID == pTagID)
                {
                    ReportTotal _Sum = new ReportTotal();
                    // The copy is changed and stored back because the list indexer returns a copy
                    // of the struct.
                    _Sum = pTotals[_I];
                    _Sum.Adults += pAdults;
                    _Sum.Children += pChildren;
                    pTotals[_I] = _Sum;
                    break;
                }
            }
            return pTotals;
        }

        // ----------------------------------------------------------
        private int calcWeek(DateTime pSelectedDate)
        {
            // Gives 0 for dates before the year's first Monday as found by firstMondayOfYear;
            // otherwise it gives (day of year + that Monday's day) / 7.
            int _FirstMonday = 0, _WeekNumber = 0;
            int _DayAsNum = pSelectedDate.DayOfYear;

            _FirstMonday = firstMondayOfYear(pSelectedDate);


            if (_DayAsNum >= _FirstMonday)
            {
                // Example: if the first Monday is day 5, then 13 January gives (13 + 5) / 7 = 2.
                _WeekNumber = (_DayAsNum + _FirstMonday) / 7;
            }

            return _WeekNumber;
        }

        private int firstMondayOfYear(DateTime pSelectedDate)
        {
            int _FirstMondayDay = 1;
            DateTime _FirstDayinYear = new DateTime(pSelectedDate.Year, 1, 1);

            if (_FirstDayinYear.DayOfWeek != DayOfWeek.Monday)
            {
                // DayOfWeek counts from Sunday as 0, so a year starting on Wednesday (3) gives 8 -
                // 3 = 5.
                _FirstMondayDay = 8 - (int)_FirstDayinYear.DayOfWeek;
            }
            return _FirstMondayDay;
        }
    }//class
}//namespace
