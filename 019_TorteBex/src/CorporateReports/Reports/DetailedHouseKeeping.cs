/*
 * Builds a one-day housekeeping spreadsheet for the active venue and returns it through
 * Converter.ConvertFromExcel as a ReportModel. DetailedHouseKeepingReport decides which sections
 * to emit. Each reservation section writes a bold title, calls printHouseKeepingHeader for its
 * column headings, then calls getHKeepingReservations to query and write the rows. All three
 * methods share the mExcelView sheet and the mRow/mCol cursor held in fields, so each call starts
 * where the previous one left the cursor. Two overlapping calls on one instance would write into
 * the same sheet and cursor.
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
    public class DetailedHouseKeeping
    {
        /// <summary>
        /// Sheet being built; it is replaced at the start of every report call and then written by
        /// the helper methods.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by all methods: mCol is the next column and mRow the next row, both
        /// 1-based, and every writer advances them as it goes.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Start and end are always set to the same day, so every query window covers a single
        /// date.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// The flags select sections, which are always written in a fixed order: stay overs,
        /// arrivals, departures, then available products. A flag left false simply skips its block.
        /// If every flag is false, the converted report holds an empty sheet.
        /// </summary>
        public async System.Threading.Tasks.Task<ReportModel> DetailedHouseKeepingReport(DateTime pStartDate,
            bool pArrivals,
            bool pRoomingList,
            bool pDepartures,
            bool pAvailableProducts,
            bool pCheckResStatus)
        {
            var description = new List<string>();
            const string header = "Housekeeping Report";

            description.Add("This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date.");
            description.Add("The report is based on reservation statuses.");
            description.Add("If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.");

            mExcelView = new ClosedXML("Housekeeping Report");
            // Constant false, so this report never emits the Remarks heading or the remark values.
            const bool showRemarks = false;

            string sqlWhereStr = "";
            string sqlOrderByStr = "";
            int adults = 0;
            int children = 0;

            mRow = 1;
            mCol = 1;

            // Both fields hold the truncated date, so @Date1 and @Date2 are bound to the same day.
            mEndDate = pStartDate.Date;
            mStartDate = pStartDate.Date;

            if (pRoomingList)
            {
                // Stay overs must depart after the day and arrive before it. With pCheckResStatus
                // the arrival test widens to <=, and status must also equal 2. Example for the
                // 10th: a stay from the 9th to the 12th always matches, while one from the 10th to
                // the 12th matches only when the check is on.
                sqlWhereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus ? "<=" : "<") + "@Date2 AND SdReservations.ReservationStatusID<>" + 5;

                if (pCheckResStatus)
                {
                    sqlWhereStr = sqlWhereStr + " AND SdReservations.ReservationStatusID=" + 2;
                }

                sqlOrderByStr = " Order By SdlProducts.DispSequence";

                // The bold title row comes first, then a heading row, so the data starts two rows
                // below the section start.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Stay Overs");
                ++mRow;
                printHouseKeepingHeader(showRemarks, true);
                // On return, mRow is the row after the last guest line, and adults and children
                // hold this section's totals only, because the helper resets them.
                getHKeepingReservations(mStartDate, mEndDate, true, sqlWhereStr, sqlOrderByStr, showRemarks, ref adults, ref children);
                // The totals go in columns 10 and 11, which are the Adults and Children headings
                // when all columns are shown. Moving a heading column would misalign these totals.
                mExcelView.setCellValue(mRow, 10, adults);
                mExcelView.setCellValue(mRow, 11, children);

                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }
            // rooming list

            if (pArrivals)
            {
                // Arrivals are reservations whose arrival falls on the single report day. With the
                // status check, only statuses below 2 remain.
                sqlWhereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" + 5;
                if (pCheckResStatus)
                {
                    sqlWhereStr = sqlWhereStr + " AND SdReservations.ReservationStatusID<" + 2;
                }
                sqlOrderByStr = " Order By SdlProducts.DispSequence";

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Arrivals");
                ++mRow;

                printHouseKeepingHeader(showRemarks, true);
                getHKeepingReservations(mStartDate, mEndDate, true, sqlWhereStr, sqlOrderByStr, showRemarks, ref adults, ref children);

                mExcelView.setCellValue(mRow, 10, adults);
                mExcelView.setCellValue(mRow, 11, children);

                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            } // arrivals
            if (pDepartures)
            {

                // Departures are reservations whose departure falls on the report day. With the
                // status check, statuses up to and including 2 are kept.
                sqlWhereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + 5;
                if (pCheckResStatus)
                {
                    sqlWhereStr = sqlWhereStr + " AND SdReservations.ReservationStatusID<=" + 2;
                }

                sqlOrderByStr = " Order By SdlProducts.DispSequence";

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Departures");
                ++mRow;
                
                printHouseKeepingHeader(showRemarks, true);

                getHKeepingReservations(mStartDate, mEndDate, true, sqlWhereStr, sqlOrderByStr, showRemarks, ref adults, ref children);

                mExcelView.setCellValue(mRow, 10, adults);
                mExcelView.setCellValue(mRow, 11, children);

                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            } // departures
            if (pAvailableProducts)
            {
                mExcelView.setRowFontBold(mRow);
                // The title is merged across columns 1–2 because each product row uses both
                // columns.
                mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, "Available Products");
                ++mRow;

                List<AvailableProductType> mList =
                    await SdlVenueInfo.GetReservationsOnAllProducts(pStartDate, mEndDate.AddDays(1), "", "", -1, "");
                if (mList != null)
                {
                    for (int i = 0; i < mList.Count; i++)
                    {
                        // An entry is skipped when its ProductID list is null or empty, when its
                        // Count is non-zero, when its first product's type is non-accommodation,
                        // or when that product is inactive.
                        if (!SdlCache.ListIsNullOrEmpty(mList[i].ProductID))
                        {
                            if (mList[i].Count == 0)
                            {
                                var product = SdhProduct.GetProduct(mList[i].ProductID[0]);
                                if (!SdhProductType.IsTypeNonAccommodation(product.ProductTypeID))
                                {
                                    if (product.IsActive)
                                    {
                                        mCol = 1;
                                        // Each listed product takes one row, with the name in
                                        // column 1 and the description in column 2.
                                        mExcelView.setCellValue(mRow, mCol++, SdlCache.Products[i].Name);
                                        mExcelView.setCellValue(mRow, mCol, SdlCache.Products[i].Description);
                                        ++mRow;
                                    }
                                }
                            }
                        }
                    }
                }
            } // available products
            // Both range bounds are pStartDate, matching the one-day window used by the queries.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        /// <summary>
        /// Writes one bold heading row at mRow starting from mCol, and registers that row as a
        /// column-header row. Each column also gets its width, font size 8 and alignment set for
        /// the whole column. With pShowColumns true and showRemarks false, the headings fill
        /// columns 1–13, from Room to Resp. Person, in the same order getHKeepingReservations
        /// writes its cells. With pShowColumns false, only Room and Description are written. The
        /// method ends with mRow on the next row and mCol at 1.
        /// </summary>
        private void printHouseKeepingHeader(bool showRemarks, bool pShowColumns)
        {
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Room");
            ++mCol;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Description");
            ++mCol;

            if (pShowColumns)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                // The date columns get the dd/MM/yyyy format, the same pattern the data method
                // uses when it writes dates as strings.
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

                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Guest");
                ++mCol;

                mExcelView.setColFormatText(mCol);
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Mobile");
                ++mCol;

                mExcelView.setColFormatText(mCol);
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Home Phone");
                ++mCol;

                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                // The two extra contact headings take the active venue's ContactText1 and
                // ContactText2 labels, sitting above each guest's ContactText1 and ContactText2
                // values.
                mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.ContactText1);
                ++mCol;

                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.ContactText2);
                ++mCol;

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
                mExcelView.setCellValue(mRow, mCol, "Product Status");
                ++mCol;

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Resp. Person");
                ++mCol;

                if (showRemarks)
                {
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol, "Remarks");
                    ++mCol;
                    // Wrap text is turned on for the heading row only when the Remarks column is
                    // added.
                    mExcelView.setRowWrapText(mRow);
                }
            }

            // This leaves the cursor at column 1 on the row under the headings, which is where
            // getHKeepingReservations begins.
            ++mRow;
            mCol = 1;
        }

        /// <summary>
        /// Runs the housekeeping query with the caller's filter and ordering, then writes one block
        /// per reservation starting at mRow. It returns the adult and child sums through the ref
        /// totals, which are reset first. With an empty result, both totals stay 0 and mRow is
        /// unchanged.
        /// </summary>
        private void getHKeepingReservations(
            DateTime pDate1,
            DateTime pDate2,
            bool pIsActive,
            string pWhereStr,
            string pOrderByStr,
            bool showRemarks,
            ref int totalAdults,
            ref int totalChildren)
        {
            totalAdults = 0;
            totalChildren = 0;

            mCol = 1;

            // Filters that always apply: IsActive equals pIsActive, the reservation is not a
            // no-show, it belongs to the active venue, its status is not 5, it has a product, and
            // it is not a conference. pWhereStr and pOrderByStr are appended as-is, so pWhereStr
            // must begin with AND. The result columns by index are: 0 product, 1 arrival, 2
            // departure, 3 reservation id, 4 adults, 5–7 child counts, 8 product status code, 9
            // responsible user name, 10 remarks.
            string strSQL = "SELECT SdReservations.ProductID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.ReservationID,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,(SELECT SdlProductStatuses.Code FROM SdlProductStatuses WITH (NOLOCK) WHERE SdlProducts.ProductStatusID = SdlProductStatuses.ProductStatusID), (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdlProducts.Responsible_UserID) AS UserName,SdReservations.Remarks FROM SdReservations WITH (NOLOCK)  LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID WHERE  SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID<>" + 5 + " AND SdReservations.ProductID IS NOT NULL  AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) + pWhereStr + pOrderByStr;
            var queryParam = new List<DBParam>();
            // Only the date part is bound, so any time of day in the arguments does not change the
            // window.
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

            // The async call is waited on with .Result. The loop reads myrow by position, so the
            // SELECT column order must stay aligned with the indexes used below.
            DataSet myds = HelperClass.GetDataSet2(strSQL, queryParam).Result;
            DataTable myTable = HelperClass.GetDataSetTable(myds);

            foreach (DataRow myrow in myTable.Rows)
            {

                // Columns 1–4 hold the product name, the description, and arrival and departure as
                // dd/MM/yyyy strings.
                mExcelView.setCellValue(mRow, mCol++, (SdhProduct.GetProductName(DBUtils.SQLObjectGetId(myrow[0]))));
                mExcelView.setCellValue(mRow, mCol++, (SdhProduct.GetProductDescription(DBUtils.SQLObjectGetId(myrow[0]))));
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(myrow[1])).ToString("dd/MM/yyyy"));
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(myrow[2])).ToString("dd/MM/yyyy"));

                var guestInfos = SdhReservation.GetContactsArray(DBUtils.SQLObjectGetId(myrow[3])).Result;

                // Each guest contact gets its own row in columns 5–9, starting at the
                // reservation's row. For example, three contacts starting at row 5 fill rows 5, 6
                // and 7 and leave rowNbr at 8.
                int rowNbr = mRow;
                foreach (GuestInfo guest in guestInfos)
                {
                    mExcelView.setCellValue(rowNbr, mCol, guest.Name);
                    mExcelView.setCellValue(rowNbr, mCol + 1, guest.Cell);
                    mExcelView.setCellValue(rowNbr, mCol + 2, guest.Tel);
                    mExcelView.setCellValue(rowNbr, mCol + 3, guest.ContactText1);
                    mExcelView.setCellValue(rowNbr++, mCol + 4, guest.ContactText2);
                } // guests
                // Skips the five guest columns so mCol reaches column 10 (Adults) whatever the
                // number of guests.
                ++mCol;
                ++mCol;
                ++mCol;
                ++mCol;
                ++mCol;

                // Holds the row below the last guest line, so the cursor can jump there after the
                // first-row cells are written.
                var row = rowNbr;
                int i1, i2;
                i1 = Convert.ToInt16(myrow[4]);
                // Children is the sum of the three child columns, e.g. 1 + 0 + 2 = 3. Both counts
                // are added to the section totals.
                i2 = Convert.ToInt16(myrow[5]) + Convert.ToInt16(myrow[6]) + Convert.ToInt16(myrow[7]);
                totalAdults = totalAdults + i1;
                totalChildren = totalChildren + i2;

                // The counts, product status and responsible person go on the reservation's first
                // row in columns 10–13, not on the last guest row.
                mExcelView.setCellValue(mRow, mCol++, i1);
                mExcelView.setCellValue(mRow, mCol++, i2);
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(myrow[8])).Trim());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(myrow[9])).Trim());

                if (showRemarks)
                {
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(myrow[10])).Trim());
                }
                // The next reservation starts under the last guest line, at row 8 in the example
                // above.
                mRow = row;
                mCol = 1;
            } // foreach

        } // GetHKeepingReservations

    }
}
