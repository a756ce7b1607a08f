/*
 * Builds a spreadsheet of guest comments created within a date range, one row per comment with its
 * created date, guest name, reservation ID, room and comment text. GuestOnlineCommentsReport
 * creates a new sheet and resets the write cursor. It then awaits guestOnlineComments, which
 * writes a bold header row, runs one parameterised SQL query and appends a row for each result.
 * The filled sheet is then passed to ReportConverter.Converter.ConvertFromExcel. Both methods
 * share the sheet and the cursor fields, so guestOnlineComments relies on them being set first.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System.Threading.Tasks;
using System.Data;

namespace TorteBex.FrontDesk
{
    public class GuestOnlineComments
    {
        /// <summary>
        /// Sheet being filled; a new one is created on every GuestOnlineCommentsReport call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by both methods: mRow is the next sheet row to write, with row 1 the
        /// header, and mCol is the column within that row.
        /// </summary>
        private int mCol, mRow;

        public async Task<ReportModel> GuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            string header = "GOS - Service Requests";

            description.Add("This report lists all service requests by guests from the 'Guest Online' Website, between a user specified time period.");

            mExcelView = new ClosedXML(header);
            mCol = 1;
            mRow = 1;

            await this.guestOnlineComments(pStartDate, pEndDate);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task guestOnlineComments(DateTime pStartDate, DateTime pEndDate)
        {
            mCol = 1;

            // Moves the end to the last second of its day so comments from any time on the end
            // date are included; an end of midnight becomes 23:59:59 on the same day.
            pEndDate = pEndDate.AddDays(1).AddSeconds(-1);

            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setCellValue(mRow, mCol, "Created Date");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;

            mExcelView.setCellValue(mRow, mCol, "Guest Name");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;

            mExcelView.setCellValue(mRow, mCol, "Folio #");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 10);
            mCol++;

            mExcelView.setCellValue(mRow, mCol, "Room");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;

            mExcelView.setCellValue(mRow, mCol, "Comments");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 100);
            mCol++;

            mRow++;

            // The contact table name is looked up at run time and formatted into the text, while
            // both dates go in as parameters. The INNER JOIN drops comments with no matching
            // reservation. A missing contact or product leaves NULL in that column, and results
            // come newest first.
            string query = String.Format(@"SELECT 
                                                    G.DateCreated, 
                                                    (SELECT ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') FROM {0} AS C WITH (NOLOCK) WHERE G.ContactID=C.ContactID) AS GuestName,   G.ReservationID,  (SELECT P.Name + ' - ' + P.Description FROM GarletorProducts AS P WITH (NOLOCK) WHERE Res.ProductID=P.ProductID) AS Room, G.Comments
                                                FROM 
                                                    GuestOnlineComments AS G WITH (NOLOCK) INNER JOIN SdReservations AS Res WITH (NOLOCK) ON G.ReservationID=Res.ReservationID 
                                                WHERE 
                                                    G.DateCreated>=@StartDate AND G.DateCreated<=@EndDate ORDER BY G.DateCreated DESC, G.ReservationID DESC",
                                                   BelraBex.GarletorCache.GetSharedTableName("SdContacts")
                                                );

            List<DBParam> parameters = new List<DBParam>();
            DBParam param = new DBParam { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = pStartDate };
            parameters.Add(param);

            param = new DBParam { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate };
            parameters.Add(param);

            var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, parameters));

            // A null or empty table leaves a sheet holding only the header row.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow r in dt.Rows)
                {
                    mCol = 1;

                    // Columns are read by position, so this order must match the SELECT list and
                    // the five header cells above.
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[0]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[1]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(r[2]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[3]));
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(r[4]));

                    // Wraps the row just written, then advances mRow to the next free row.
                    mExcelView.setRowWrapText(mRow++);
                }
            }
        }
    }
}
