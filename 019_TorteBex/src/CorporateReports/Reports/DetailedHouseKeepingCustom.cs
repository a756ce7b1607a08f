/*
 * Builds the one-day housekeeping spreadsheet as a single flat table that includes reservation
 * remarks, then converts it to a ReportModel. DetailedHouseKeepingCustomReport writes one heading
 * row first through printHouseCustomKeepingHeader. It then calls getHKeepingReservationsCustom
 * once per selected section, passing that section's filter and an activity label. Stay overs,
 * arrivals and departures therefore share one table and are told apart by the Activity column.
 * Available products follow under their own title row, and all methods share the sheet and the
 * mRow/mCol cursor held in fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Helpers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using GuestInfo = Infrastructure.Common.Structs.GuestInfo;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.FrontDesk
{
    public class DetailedHouseKeepingCustom
    {
        /// <summary>
        /// Uses the same cursor scheme as DetailedHouseKeeping: mRow and mCol are 1-based and
        /// advanced by every writer.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Sections are appended in a fixed order: stay overs, arrivals, departures, then available
        /// products. The heading row is written even when every flag is false.
        /// </summary>
        public async System.Threading.Tasks.Task<ReportModel> DetailedHouseKeepingCustomReport(DateTime pStartDate,
            bool pArrivals,
            bool pRoomingList,
            bool pDepartures,
            bool pAvailableProducts,
            bool pCheckResStatus)
        {
            var description = new List<string>();
            const string header = "Housekeeping Report";
            
            description.Add("This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date.");
            description.Add("The ReportModel is based on reservation statuses.");
            description.Add("If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.");
            description.Add("Remarks on the reservations are included on this report.");

            mExcelView = new ClosedXML("Housekeeping Report");

            // Constant true, so the Remarks cell is always filled in column 6.
            const bool showRemarks = true;

            string sqlWhereStr = "";
            string sqlOrderByStr = "";
            int adults = 0;
            int children = 0;
            // Label written into the last column of every row of the current section.
            string sActivity = "";

            mRow = 1;
            mCol = 1;

            // The dates are not truncated here, but the query binds only .Date, so both parameters
            // still land on the same day.
            mEndDate = pStartDate;
            mStartDate = pStartDate;

            // The single heading row is written before any section, so every section follows its
            // column layout.
            printHouseCustomKeepingHeader();

            if (pRoomingList)
            {
                // Same stay-over filter as DetailedHouseKeeping: the reservation departs after the
                // day and arrives before it. With pCheckResStatus, arrival on the day also counts
                // and status must equal 2.
                sqlWhereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus ? "<=" : "<") + "@Date2 AND SdReservations.ReservationStatusID<>" + 5;
                if (pCheckResStatus)
                {
                    sqlWhereStr = sqlWhereStr + " AND SdReservations.ReservationStatusID=" + 2;
                }
                sqlOrderByStr = " Order By SdlProducts.DispSequence";
                sActivity = "Stay Overs";
                // No title or totals row is written; rows of this section are marked only by the
                // "Stay Overs" label.
                getHKeepingReservationsCustom(mStartDate, mEndDate, true, sqlWhereStr, sqlOrderByStr, showRemarks, ref adults, ref children, sActivity);
                mCol = 1;
            } // rooming list
            if (pArrivals)
            {
                // Arrivals are reservations arriving on the day. With the status check, only
                // statuses below 2 remain.
                sqlWhereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" + 5;
                if (pCheckResStatus)
                {
                    sqlWhereStr = sqlWhereStr + " AND SdReservations.ReservationStatusID<" + 2;
                }
                sqlOrderByStr = " Order By SdlProducts.DispSequence";
                sActivity = "Arrivals";
                getHKeepingReservationsCustom(mStartDate, mEndDate, true, sqlWhereStr, sqlOrderByStr, showRemarks, ref adults, ref children, sActivity);
                mCol = 1;
            } // arrivals
            if (pDepartures)
            {

                // Departures are reservations departing on the day. With the status check,
                // statuses up to and including 2 remain.
                sqlWhereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + 5;
                if (pCheckResStatus)
                {
                    sqlWhereStr = sqlWhereStr + " AND SdReservations.ReservationStatusID<=" + 2;
                }
                sqlOrderByStr = " Order By SdlProducts.DispSequence";
                sActivity = "Departures";
                getHKeepingReservationsCustom(mStartDate, mEndDate, true, sqlWhereStr, sqlOrderByStr, showRemarks, ref adults, ref children, sActivity);
                mCol = 1;

            } // departures
            if (pAvailableProducts)
            {

                // This title lands directly under the last reservation row, with no gap, because
                // the section helpers leave mRow on the next free row.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Available Products");
                ++mRow;

                // The end of the window is passed as the day after the report date. Entries are
                // listed only when the ProductID list is non-empty, Count is 0, and the first
                // product is an active accommodation type.
                List<AvailableProductType> mList = await SdlVenueInfo.GetReservationsOnAllProducts(pStartDate, mEndDate.AddDays(1), "", "", -1, "");
                if (mList != null)
                {
                    for (int i = 0; i < mList.Count; i++)
                    {
                        if (!SdlCache.ListIsNullOrEmpty(mList[i].ProductID))
                        {
                            if (mList[i].Count == 0)
                            {
                                var product = SdhProduct.GetProduct(mList[i].ProductID[0]);
                                if (!SdhProductType.IsTypeNonAccommodation(product.ProductTypeID))
                                {
                                    if (product.IsActive)
                                    {
                                        // Only the description is written, in column 2; column 1
                                        // stays empty for product rows.
                                        mCol = 2;
                                        mExcelView.setCellValue(mRow, mCol, SdlCache.Products[i].Description);
                                        ++mRow;
                                    }
                                }
                            }
                        }
                    }
                }
            } // available products
            // Both range bounds are pStartDate, matching the one-day window.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        /// <summary>
        /// Writes ten bold headings on row mRow: Guest, Room, Description, Arrival, Departure,
        /// Remarks, Adults, Children, Status, Activity. Each column also gets its width, font size
        /// 8 and alignment. getHKeepingReservationsCustom fills cells in exactly this order, so
        /// reordering one requires reordering the other. The method leaves mRow on the next row and
        /// mCol at 1.
        /// </summary>
        private void printHouseCustomKeepingHeader()
        {
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            ++mCol;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Room");
            ++mCol;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Description");
            ++mCol;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Arrival");
            ++mCol;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Departure");
            ++mCol;

            mExcelView.setColWidth(mCol, 35);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Remarks");
            ++mCol;
            // Wrap text is set on the whole heading row once Remarks is placed.
            mExcelView.setRowWrapText(mRow);

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Adults");
            ++mCol;

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Children");
            ++mCol;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Status");
            ++mCol;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Activity");
            ++mCol;

            ++mRow;
            mCol = 1;
        }

        /// <summary>
        /// Queries the same reservation set as DetailedHouseKeeping, but selects the status id and
        /// remarks instead of the product-status and user subqueries. It writes exactly one row per
        /// reservation and resets the ref totals to 0 before summing.
        /// </summary>
        private void getHKeepingReservationsCustom(
            DateTime pDate1,
            DateTime pDate2,
            bool pIsActive,
            string pWhereStr,
            string pOrderByStr,
            bool showRemarks,
            ref int totalAdults,
            ref int totalChildren, string activity)
        {
            totalAdults = 0;
            totalChildren = 0;

            mCol = 1;

            // The result columns by index are: 0 product, 1 arrival, 2 departure, 3 reservation
            // id, 4 adults, 5–7 child counts, 8 reservation status id, 9 remarks. The loop reads
            // them by position, so the order must be kept.
            string strSQL = "SELECT SdReservations.ProductID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.ReservationID,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.ReservationStatusID,SdReservations.Remarks FROM SdReservations WITH (NOLOCK)  LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID WHERE  SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID<>" + 5 + " AND SdReservations.ProductID IS NOT NULL  AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) + pWhereStr + pOrderByStr;
            var queryParam = new List<DBParam>();
            var parm = new DBParam
            {
                Name = "@Date1",
                DBType = DbType.DateTime,
                Value = pDate1.Date
            };

            queryParam.Add(parm);

            parm = new DBParam
            {
                Name = "@Date2",
                DBType = DbType.DateTime,
                Value = pDate2.Date
            };

            queryParam.Add(parm);

            DataSet myds = HelperClass.GetDataSet2(strSQL, queryParam).Result;
            DataTable myTable = HelperClass.GetDataSetTable(myds);

            foreach (DataRow myrow in myTable.Rows)
            {

                var myGuests = SdhReservation.GetContactsArray(DBUtils.SQLObjectGetId(myrow[3])).Result;

                // Only the first contact's name is written because the loop breaks after one. With
                // no contacts, column 1 stays blank but the cursor still moves on.
                foreach (GuestInfo guest in myGuests)
                {
                    mExcelView.setCellValue(mRow, mCol, guest.Name);
                    break;
                } // guests
                ++mCol;

                // Columns 2–5 hold the product name, the description, and arrival and departure as
                // dd/MM/yyyy strings.
                mExcelView.setCellValue(mRow, mCol++, (SdhProduct.GetProductName(DBUtils.SQLObjectGetId(myrow[0]))));
                mExcelView.setCellValue(mRow, mCol++, (SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(myrow[0]))));
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(myrow[1])).ToString("dd/MM/yyyy"));
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(myrow[2])).ToString("dd/MM/yyyy"));

                if (showRemarks)
                {
                    // The remarks cell wraps so that long text stays inside its 35-wide column.
                    mExcelView.setCellWrapText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(myrow[9]).Trim());
                }

                int i1, i2;
                i1 = Convert.ToInt16(myrow[4]);
                // Children is the sum of the three child columns, e.g. 2 + 1 + 0 = 3. Both counts
                // are added to the section totals.
                i2 = Convert.ToInt16(myrow[5]) + Convert.ToInt16(myrow[6]) + Convert.ToInt16(myrow[7]);
                totalAdults = totalAdults + i1;
                totalChildren = totalChildren + i2;

                mExcelView.setCellValue(mRow, mCol++, i1);
                mExcelView.setCellValue(mRow, mCol++, i2);

                // The Status column shows the description looked up from the reservation status
                // id, not the raw id.
                mExcelView.setCellValue(mRow, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(myrow[8])).Description);
                mExcelView.setCellValue(mRow, mCol++, activity.ToString());
                // Each reservation takes exactly one row, and the next one starts at column 1.
                ++mRow;
                mCol = 1;

            } // foreach

        } // GetHKeepingReservationsCustom
    }
}
