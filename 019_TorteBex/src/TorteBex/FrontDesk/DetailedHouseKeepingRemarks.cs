/*
 * Builds a one-day housekeeping spreadsheet and converts it into a ReportModel. The public report
 * method writes up to four optional sections into one sheet, in a fixed order: stay overs,
 * arrivals, departures and available products. For each reservation section it writes a bold
 * title, has printHouseKeepingHeader lay out the column headings and formats, then has
 * getHKeepingReservations run a query with that section's filter and write one block per
 * reservation. All three methods share the mRow and mCol write cursor, so each must leave it on
 * the row and column the next one expects.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using static TorteBex.ReportConverter.Converter;
using BelraBex;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Keeps the sheet and its write cursor in instance fields that each report call resets.
    /// </summary>
    public class DetailedHouseKeepingRemarks
    {
        /// <summary>
        /// Reservations with this ReservationStatusID are excluded by the base query in
        /// getHKeepingReservations and again by each section filter.
        /// </summary>
        private const int ResStatusOption = 5;
        /// <summary>
        /// Status used by the pCheckResStatus filters: stay overs must equal it, arrivals must be
        /// below it, and departures must be at or below it.
        /// </summary>
        private const int ResStatusInHouse = 2;

        /// <summary>
        /// Sheet being built; a new one is created at the start of each report call and handed to
        /// the converter at the end.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Write cursor shared by all three methods; the column goes back to 1 after each header
        /// and after each reservation block.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Both dates are set to the requested start date, so every section covers a single day.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Each flag adds its section to the report for the single day pStartDate, and
        /// pCheckResStatus narrows the three reservation sections by status.
        /// </summary>
        public async Task<ReportModel> DetailedHouseKeepingRemarksReport(DateTime pStartDate, bool pArrivals,
            bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            List<string> description = new List<string>();
            string header = "Housekeeping Report";
            description.Add(
                "This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date.");
            description.Add("The ReportModel is based on reservation statuses.");
            description.Add(
                "If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.");
            description.Add("Remarks on the reservations are included on this report.");
            mExcelView = new ClosedXML("Housekeeping Report");
            bool showRemarks = true;

            string dateWhereStr = "";
            string orderByStr = "";
            int totalAdults = 0;
            int totalChildren = 0;
            // Rows and columns are 1-based, so writing starts at the top-left cell.
            mRow = 1;
            mCol = 1;
            mEndDate = pStartDate;
            mStartDate = pStartDate;

            // Stay overs are guests who depart after day D and arrived before it. With
            // pCheckResStatus the arrival test becomes <= and only in-house status is kept, so a
            // guest who arrived on D and is already in house is also listed.
            if (pRoomingList)
            {
                dateWhereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus? "<=":"<") +
                                  "@Date2 AND SdReservations.ReservationStatusID" + "<>" + ResStatusOption;
                if (pCheckResStatus)
                {
                    dateWhereStr += " AND SdReservations.ReservationStatusID=" + ResStatusInHouse;
                }

                orderByStr = " Order By GarletorProducts.DispSequence";
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Stay Overs");
                mRow++;
                printHouseKeepingHeader(showRemarks, true);
                // getHKeepingReservations zeroes both totals first, so after each call they hold
                // only this section's counts.
                getHKeepingReservations(mStartDate, mEndDate, true, dateWhereStr, orderByStr, showRemarks, ref totalAdults, ref totalChildren);
                // Totals go in columns 10 and 11, under the Adults and Children headings, on the
                // row after the last block; mRow is not advanced, so the next section's title is
                // written on that same row.
                mExcelView.setCellValue(mRow, 10, totalAdults);
                mExcelView.setCellValue(mRow, 11, totalChildren);
                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }

            // Arrivals have an arrival date equal to the day, because @Date1 and @Date2 hold the
            // same date; with pCheckResStatus only statuses below ResStatusInHouse remain.
            if (pArrivals)
            {
                dateWhereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID" +
                                  "<>" + ResStatusOption;
                if (pCheckResStatus)
                {
                    dateWhereStr += " AND SdReservations.ReservationStatusID<" + ResStatusInHouse;
                }

                orderByStr = " Order By GarletorProducts.DispSequence";
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Arrivals");
                mRow++;
                printHouseKeepingHeader(showRemarks, true);
                getHKeepingReservations(mStartDate, mEndDate, true, dateWhereStr, orderByStr, showRemarks, ref totalAdults, ref totalChildren);
                mExcelView.setCellValue(mRow, 10, totalAdults);
                mExcelView.setCellValue(mRow, 11, totalChildren);
                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }

            // Departures have a departure date equal to the day; with pCheckResStatus statuses up
            // to and including ResStatusInHouse remain.
            if (pDepartures)
            {
                dateWhereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID" +
                                  "<>" + ResStatusOption;
                if (pCheckResStatus)
                {
                    dateWhereStr += " AND SdReservations.ReservationStatusID<=" + ResStatusInHouse;
                }

                orderByStr = " Order By GarletorProducts.DispSequence";
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Departures");
                mRow++;
                printHouseKeepingHeader(showRemarks, true);
                getHKeepingReservations(mStartDate, mEndDate, true, dateWhereStr, orderByStr, showRemarks, ref totalAdults, ref totalChildren);
                mExcelView.setCellValue(mRow, 10, totalAdults);
                mExcelView.setCellValue(mRow, 11, totalChildren);
                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }

            // The availability query spans from the day to the next day, and a row is written only
            // when an entry reports zero reservations and its product is an active accommodation
            // product.
            if (pAvailableProducts)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Available Products");
                mRow++;
                List<AvailableProductType> availableProductList =
                    await BelraBex.SdlVenueInfo.GetReservationsOnAllProducts(pStartDate, mEndDate.AddDays(1), "", "", -1, "");

                if (availableProductList != null)
                {
                    for (int i = 0; i < availableProductList.Count; i++)
                    {
                        // Entries without product IDs are skipped; only the first ID of each entry
                        // is looked up.
                        if (!GarletorCache.ListIsNullOrEmpty<int>(availableProductList[i].ProductID))
                        {
                            if (availableProductList[i].Count == 0)
                            {
                                var product = BelraBex.SdhProduct.GetProduct(availableProductList[i].ProductID[0]);
                                if (!BelraBex.SdhProductType.IsTypeNonAccommodation(product.ProductTypeID) && product.IsActive)
                                {
                                    mCol = 1;
                                    // The name and description are taken from
                                    // GarletorCache.Products at the same position i as the
                                    // availability entry.
                                    mExcelView.setCellValue(mRow, mCol++, GarletorCache.Products[i].Name);
                                    mExcelView.setCellValue(mRow, mCol, GarletorCache.Products[i].Description);
                                    mRow++;
                                }
                            }
                        }
                    }
                }
            }

            // The report's start and end dates are both pStartDate.
            return
                ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        /// <summary>
        /// Writes the heading row at mRow starting from mCol, setting each column's width, font
        /// size 8 and left alignment as it goes. Without pShowColumns only Room and Description are
        /// written. It leaves the cursor on the next row at column 1, where the data rows begin.
        /// </summary>
        private void printHouseKeepingHeader(bool showRemarks, bool pShowColumns)
        {
            mExcelView.setRowFontBold(mRow);
            // Registers this row as a column-heading row in the sheet wrapper.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Room");
            mCol++;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mCol++;

            // Starting at column 1, the full layout is Room 1, Description 2, Arrival 3, Departure
            // 4, Guest 5, Mobile 6, Home Phone 7, the two venue contact columns 8 and 9, Adults
            // 10, Children 11, Product Status 12, Resp. Person 13 and Remarks 14.
            // getHKeepingReservations and the totals cells depend on these positions.
            if (pShowColumns)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Arrival");
                mCol++;
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Departure");
                mCol++;
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Guest");
                mCol++;
                // The Mobile and Home Phone columns are given text format before any values are
                // written to them.
                mExcelView.setColFormatText(mCol);
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Mobile");
                mCol++;
                mExcelView.setColFormatText(mCol);
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Home Phone");
                mCol++;
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                // These two headings use the venue's own labels, matching the ContactText1 and
                // ContactText2 values written for each guest.
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ContactText1);
                mCol++;
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ContactText2);
                mCol++;
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Adults");
                mCol++;
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Children");
                mCol++;
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Product Status");
                mCol++;
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Resp. Person");
                mCol++;
                if (showRemarks)
                {
                    mExcelView.setColWidth(mCol, 50);
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol, "Remarks");
                    mCol++;
                    // The remarks get a 50-wide column, and the heading row is set to wrap its
                    // text.
                    mExcelView.setRowWrapText(mRow);
                }
            }

            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Selects the active venue's reservations whose IsActive matches pIsActive and that are
        /// not no-shows, not conferences and have a product, then appends pWhereStr and
        /// pOrderByStr. It writes one block per row from the cursor and sums adults and children
        /// into the zeroed ref totals.
        /// </summary>
        private void getHKeepingReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr,
            string pOrderByStr, bool showRemarks, ref int totalAdults, ref int totalChildren)
        {
            totalAdults = 0;
            totalChildren = 0;

            mCol = 1;
            // Result columns by index are 0 product ID, 1 arrival, 2 departure, 3 reservation ID,
            // 4 adults, 5 to 7 the three child counts, 8 product status code, 9 the responsible
            // user's last and first name, and 10 remarks; the loop reads them by these positions.
            // pWhereStr must begin with AND, and pOrderByStr follows it directly.
            string sql =
                "SELECT SdReservations.ProductID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.ReservationID,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,(SELECT GarletorProductStatuses.Code " +
                "FROM GarletorProductStatuses WITH (NOLOCK) WHERE GarletorProducts.ProductStatusID = GarletorProductStatuses.ProductStatusID), (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) " +
                "FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = GarletorProducts.Responsible_UserID) AS UserName,SdReservations.Remarks FROM SdReservations WITH (NOLOCK) " +
                " LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID WHERE  SdReservations.IsActive= " +
                DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.NoShow= " +
                DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID +
                " AND SdReservations.ReservationStatusID" + "<>" + ResStatusOption +
                " AND SdReservations.ProductID IS NOT NULL  AND SdReservations.IsConference = " +
                DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + pWhereStr + pOrderByStr;
            var dbParamList = new List<DBParam>();
            // Both dates are passed with their time part dropped, so the range tests compare whole
            // days.
            var date1Param = new DBParam
            {
                Name = "@Date1",
                DBType = DbType.DateTime,
                Value = pDate1.Date
            };
            dbParamList.Add(date1Param);
            var date2Param = new DBParam
            {
                Name = "@Date2",
                DBType = DbType.DateTime,
                Value = pDate2.Date
            };
            dbParamList.Add(date2Param);
            // Blocks on the asynchronous query until the data set is ready.
            DataSet dataSet = HelperClass.GetDataSet2(sql, dbParamList).Result;
            DataTable dataTable = HelperClass.GetDataSetTable(dataSet);
            foreach (DataRow row in dataTable.Rows)
            {
                mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductName(DBUtils.SQLObjectGetId(row[0])));
                mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(row[0])));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy"));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[2]).ToString("dd/MM/yyyy"));

                // Each contact gets its own sheet row in columns 5 to 9, starting on the
                // reservation's first row, and row2 ends one past the last contact. For example, a
                // reservation at row 5 with two contacts uses rows 5 and 6, and the next
                // reservation starts at row 7.
                int row2 = mRow;
                List<GuestInfo> guestResult = SdhReservation.GetContactsArray(DBUtils.SQLObjectGetId(row[3])).Result;
                foreach (GuestInfo guest in guestResult)
                {
                    mExcelView.setCellValue(row2, mCol, guest.Name);
                    mExcelView.setCellValue(row2, mCol + 1, guest.Cell);
                    mExcelView.setCellValue(row2, mCol + 2, guest.Tel);
                    mExcelView.setCellValue(row2, mCol + 3, guest.ContactText1);
                    mExcelView.setCellValue(row2++, mCol + 4, guest.ContactText2);
                }
                

                // Steps past the five contact columns to column 10, Adults.
                mCol++;
                mCol++;
                mCol++;
                mCol++;
                mCol++;
                int nextRow = row2;
                int adults = Convert.ToInt16(row[4]);
                // Children is the sum of the three child-count columns, and both counts also add
                // to the section totals.
                int child = Convert.ToInt16(row[5]) + Convert.ToInt16(row[6]) + Convert.ToInt16(row[7]);
                totalAdults += adults;
                totalChildren += child;

                // Counts, product status and responsible person go only on the reservation's first
                // row, however many contacts it has.
                mExcelView.setCellValue(mRow, mCol++, adults);
                mExcelView.setCellValue(mRow, mCol++, child);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[8]).Trim());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[9]).Trim());

                // Remarks fill column 14 only when the header created that column.
                if (showRemarks)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[10]).Trim());
                }

                // Moves the cursor to the row after the last contact, back at column 1.
                mRow = nextRow;
                mCol = 1;
            }
        }
    }
}
