/*
 * Produces a landscape Excel grid of conference venue bookings for the seven days starting at a
 * given date. The public entry point stores the start date and the out-of-service option in
 * fields, resets the row and column cursors and awaits Func. Func queries the reservations
 * overlapping the week and expands each into one venDetail per day it covers inside the week. It
 * then writes a header row of dates and one block of rows per active conference product. Each
 * booking fills five stacked cells in its day column, and mRow, mCol and overLapHeight carry the
 * layout position between steps.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using XLDrawingHorizontalAlignment = ClosedXML.Excel.XLDrawingHorizontalAlignment;

namespace TorteBex.Conference
{
    /// <summary>
    /// This class generates a Function Summary Report. It returns this report in an excel report.
    /// </summary>
    public class WeeklyFunctionSummary
    {

        private ClosedXML mExcelView;
        /// <summary>
        /// Reset to 1 by WeeklyFunctionSummaryReport before Func runs; Func moves them as it writes
        /// cells.
        /// </summary>
        private int mRow;
        private int mCol;
        private DateTime mStartDate;
        /// <summary>
        /// Read by Func when building the SQL filter, so it has to be set before Func is awaited.
        /// </summary>
        private bool mInclOutOfService;

        /// <summary>
        /// One booking on one day. A reservation spanning several days is stored once per day, and
        /// the copies differ only in date. resID is -1 for out-of-service blocks so their reference
        /// cell stays blank.
        /// </summary>
        private struct venDetail
        {
            public int prodID;
            public int resID;
            public string name;
            public string pax;
            public string user;
            public DateTime date;
            public string startTime;
            public string endTime;
        }

        /// <summary>
        /// This function returns a report in the form of an excel list containing all the conference venue bookings
        /// in the week (7 days) starting on the specified date.
        /// </summary>
        /// <param name="pStartDate">Contains the start date for the report.</param>
        /// <param name="pInclOutOfService">Contains the option as to whether the user wants to include out of services in the report or not.</param>
        /// <returns></returns>
        public async Task<ReportModel> WeeklyFunctionSummaryReport(DateTime pStartDate, bool pInclOutOfService)
        {
            mInclOutOfService = pInclOutOfService;
            // The time of day is dropped so the week boundaries compare whole dates.
            mStartDate = pStartDate.Date;
            List<string> description = new List<string>();
            string header = "Weekly Function Summary";
            description.Add("This report gives an overview of all conference reservations in the user specified week (7 days).");
            description.Add("It shows the conference venues, on which days there is an existing reservation as well as the name of the bookings and the pax.");

            //Setup a excel view to add the data
            mExcelView = new ClosedXML("Weekly Function Summary");
            mRow = 1;
            mCol = 1;
            // When no booking falls in the week, Func writes nothing and the sheet stays empty.
            await Func();
            
         

            //Set the report model
            return ReportConverter.Converter.ConvertFromExcel(mExcelView,header, description, pStartDate, pStartDate);
        }

        private async Task Func()
        {
            int resID = -1;
            int confTypeID = -1;
            string pax = "";
            int days = 0;
            List<venDetail> venueBookings = new List<venDetail>();
            // Selects active conference-room reservations that overlap the week: departure on or
            // after the first day and arrival on or before the seventh. The status filter is
            // appended only when out-of-service blocks are excluded. Columns by index: 0 product,
            // 1 conference reservation, 2 adults, 3 responsible user, 4 arrival, 5 departure, 6
            // conference type, 7 status, 8 start time, 9 end time, 10 group name. Rb and Nm each
            // keep only their first row per conference reservation (RowNo=1, ordered by
            // ReservationID), and Cf reads the conference type from the row whose ReservationID
            // equals Conf_ReservationID.
            string sql = "SELECT " +
                                "Ra.ProductID," +
                                "Ra.Conf_ReservationID," +
                                "Ra.Adults," +
                                "Rb.Responsible_UserID," +
                                "Ra.DateArrival," +
                                "Ra.DateDepart," +
                                "Cf.ConferenceTypeID," +
                                "Ra.ReservationStatusID," +
                                "Ra.StartTime," +
                                "Ra.EndTime," +
                                "Nm.GroupName " +
                                "FROM SdReservations Ra WITH (NOLOCK) " +
                                "LEFT JOIN (SELECT Conf_ReservationID, Responsible_UserID, ROW_NUMBER() OVER (PARTITION BY Conf_ReservationID ORDER BY ReservationID) AS RowNo " +
                                "FROM SdReservations WITH (NOLOCK) WHERE IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConfRoom <>" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND ReservationStatusID=" + (int)Infrastructure.Common.Enums.EReservationStatusType.OutOfService + ") Rb ON Rb.Conf_ReservationID=Ra.Conf_ReservationID AND Rb.RowNo=1 " +
                                "LEFT JOIN SdReservations Cf WITH (NOLOCK) ON Cf.ReservationID=Ra.Conf_ReservationID " +
                                "LEFT JOIN (SELECT Nr.Conf_ReservationID, Nr.GroupName, ROW_NUMBER() OVER (PARTITION BY Nr.Conf_ReservationID ORDER BY Nr.ReservationID) AS RowNo FROM SdReservations Nr WITH (NOLOCK) WHERE " +
                                "Nr.Conf_ReservationID IN (SELECT Rw.Conf_ReservationID FROM SdReservations Rw WITH (NOLOCK) WHERE Rw.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND Rw.IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND Rw.DateDepart>=@DateArrivalStart AND Rw.DateArrival<=@DateArrivalEnd)) Nm " +
                                "ON Nm.Conf_ReservationID=Ra.Conf_ReservationID AND Nm.RowNo=1 " +
                                 "WHERE Ra.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND Ra.IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                                (!mInclOutOfService ? " AND Ra.ReservationStatusID <> " + (int)Infrastructure.Common.Enums.EReservationStatusType.OutOfService + "" : "") +
                                " AND Ra.DateDepart>=@DateArrivalStart AND Ra.DateArrival<=@DateArrivalEnd";

            // The end parameter is the seventh day (a start on the 3rd gives the 9th), matching
            // the seven date columns.
            List<DBParam> dbParams = new List<DBParam>
            {
                new DBParam
                {
                    Name = "@DateArrivalStart",
                    DBType = DbType.DateTime,
                    Value = mStartDate.Date
                },
                new DBParam
                {
                    Name = "@DateArrivalEnd",
                    DBType = DbType.DateTime,
                    Value = mStartDate.Date.AddDays(6)
                }

            };
            foreach (DataRow row in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, dbParams)).Rows)
            {
                venDetail temp;

                temp.prodID = DBUtils.SQLObjectGetId(row[0]);
                resID = DBUtils.SQLObjectGetId(row[1]);
                confTypeID = DBUtils.SQLObjectGetId(row[6]);


                // Status is compared with OutOfService in three places. Such rows get resID -1,
                // the name "Out of Service" and no pax text.
                temp.resID = DBUtils.SQLObjectGetId(row[7]) == (int)Infrastructure.Common.Enums.EReservationStatusType.OutOfService ? -1 : resID;
                // Otherwise the name is the group name, but only when a conference reservation ID
                // is present and the group name is not null.
                temp.name = DBUtils.SQLObjectGetId(row[7]) == (int)Infrastructure.Common.Enums.EReservationStatusType.OutOfService ? "Out of Service" : resID > 0 && row[10] != System.DBNull.Value ? row[10].ToString() : "";
                temp.pax = "";
                temp.startTime = DBUtils.SQLObjectGetString(row[8]);
                temp.endTime = DBUtils.SQLObjectGetString(row[9]);

                if (DBUtils.SQLObjectGetId(row[7]) != (int)Infrastructure.Common.Enums.EReservationStatusType.OutOfService)
                {
                    // Pax reads as the adult count followed by " - " and the conference type name.
                    // For example, 12 adults give "12 - " plus the type name.
                    pax = Convert.ToInt16(row[2]).ToString();
                    if (DBUtils.SQLObjectGetString(row[2]) != null)
                    {
                        pax = pax + " - " + SdlConferenceType.GetConferenceTypeNameFromID(confTypeID);
                    }
                    temp.pax = pax;
                }

                // A missing responsible user is shown as "Unknown" instead of a looked-up name.
                if (DBUtils.SQLObjectGetString(row[3]) == null)
                {
                    temp.user = "Unknown";
                }
                else
                {
                    temp.user = SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(row[3]));
                }

                // Whole days between the arrival and departure dates. The loop below is inclusive,
                // so arrival on Monday and departure on Wednesday gives days = 2 and three dates.
                days = (DBUtils.SQLObjectGetDateTime(row[5]).Date - DBUtils.SQLObjectGetDateTime(row[4]).Date).Days;
                for (int i = 0; i <= days; i++)
                {

                    // venDetail is a struct, so each Add stores a copy. Reusing temp with a new
                    // date on each pass leaves the entries already added unchanged.
                    temp.date = DBUtils.SQLObjectGetDateTime(row[4]).AddDays(i).Date;
                    // Days of a stay outside the week are dropped. A stay that starts two days
                    // before the week adds only the dates from the first day onward.
                    if (temp.date >= mStartDate && temp.date <= mStartDate.AddDays(6).Date)//only add if the date is within the range
                    {
                        venueBookings.Add(temp);
                    }
                }
            }
            //create 7 columns for 7 days with coresponding headers
            //create 1 row for every conference prod
            if (venueBookings.Count > 0)
            {
                mExcelView.setPageOrientation(true);//make landscape
                //print each venue and add heights based on the booking on that specific day
                //build a list of conference prod to loop through and print a row for each
                List<SdhProductModel> confProducts = SdlCache.Products.Where(P => P.IsActive && SdhProduct.IsConference(P.ProductID)).ToList();


                //build headers
                DateTime currentDate = Convert.ToDateTime(mStartDate);
                // Only the confProd == -1 pass writes anything. It builds the header row, with
                // column 1 labelled for venues and columns 2 to 8 holding the dates.
                for (int confProd = -1; confProd < confProducts.Count; confProd++)
                {
                    //for each conf product create a new row
                    //cycle through the booking for the product and add the booking details to the existing cell

                    for (int i = 1; i < 9; i++)
                    {
                        mCol = i;
                        if (confProd == -1) //only add if it is the first time, if not then its one of the columns not a header
                        {
                            if (i == 1)
                            {
                                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                                mExcelView.setColWidth(mCol, 18);
                                mExcelView.setCellValue(mRow, mCol, "Venue / Date");
                                mExcelView.setBorderOutside(mRow, mCol, mRow, mCol, Color.Black);
                                mExcelView.addRowToColumnHeadersRange(mRow);
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setColFontBold(mCol);
                            }
                            else
                            {
                                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                                mExcelView.setColFormat(mCol, "dd/MM/yyyy"); ;
                                // Column i shows the start date plus i - 2 days, so column 2 is
                                // the first day and column 8 the seventh.
                                mExcelView.setCellValue(mRow, mCol, currentDate.AddDays(i - 2).ToString());
                                mExcelView.setBorderOutside(mRow, mCol, mRow, mCol, Color.Black);
                                mExcelView.setColWidth(mCol, 18);
                            }

                        }

                    }
                }
                // Venue rows start below the header.
                mRow++;
                int thisRow = mRow;
                // The row just after the deepest cell written so far for the current venue. The
                // next venue starts there, so tall cells are not overwritten.
                int overLapHeight = 0; //for the overlap on multiple bookings per cell
                for (int r = 0; r < confProducts.Count; r++)
                {
                    //print the venue on the far left
                    currentDate = Convert.ToDateTime(mStartDate);
                    if (overLapHeight > 0)
                    {
                        // For example, if a venue starts on row 2 and its busiest day has two
                        // bookings, that column fills rows 2 to 11 and ends at 12, so the next
                        // venue begins on row 12.
                        thisRow = overLapHeight;
                    }
                    for (int i = 1; i < 9; i++)
                    {
                        mCol = i;
                        // Each day column restarts at the venue's first row so its bookings line
                        // up side by side.
                        mRow = thisRow;
                        if (mCol == 1)
                        {
                            mExcelView.setCellValue(mRow, mCol, confProducts[r].Description);
                        }
                        else
                        {
                            // Bookings for this venue and day, ordered by start time parsed as a
                            // date-time.
                            List<venDetail> bookings = venueBookings.Where(B => B.prodID == confProducts[r].ProductID && B.date.Date == currentDate.Date).OrderBy(B => Convert.ToDateTime(B.startTime)).ToList();

                            if (bookings.Count > 0)
                            {
                                for (int b = 0; b < bookings.Count; b++)
                                {
                                    var temp = bookings[b];
                                    int thisrow = mRow;
                                    mExcelView.setRowWrapText(mRow);
                                    // Each booking takes five rows: reference, name, pax, user,
                                    // then the start and end times.
                                    mExcelView.setCellValue(mRow, mCol, temp.resID < 0 ? "" : "Ref No - " + temp.resID.ToString());
                                    mRow++;
                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellFormatText(mRow, mCol);
                                    mExcelView.setCellValue(mRow, mCol, temp.name);
                                    mRow++;
                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellValue(mRow, mCol, temp.pax);
                                    mRow++;
                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellValue(mRow, mCol, temp.user);
                                    mRow++;
                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellValue(mRow, mCol, temp.startTime + " - " + temp.endTime);
                                    // A border is drawn around the five cells of every booking in
                                    // the cell except the first.
                                    if (b != 0 && b < bookings.Count)
                                    {
                                        mExcelView.setBorderOutside(thisrow, mCol, mRow, mCol, Color.Black);
                                    }
                                    mRow++;
                                }

                            }
                            else
                            {
                                // An empty day still advances five rows, so every venue block is
                                // at least five rows tall.
                                mRow = mRow + 5;
                            }
                            if (mRow > overLapHeight)
                            {
                                overLapHeight = mRow;//for the overlap on multiple bookings per cell
                            }
                            // currentDate moves forward one day for each column from 2 to 8.
                            currentDate = currentDate.AddDays(1);
                        }


                    }
                    if (overLapHeight > thisRow)
                    {
                        //border around all cells from this row to the current row

                        for (int c = 1; c < 10; c++)
                        {
                            // Borders each of columns 1 to 9 from the venue's first row to its
                            // last written row, outlining the whole venue block.
                            mExcelView.setBorderOutside(thisRow, c, overLapHeight - 1, c, Color.Black);
                        }
                    }
                }
            }
            
        }
    }
}
