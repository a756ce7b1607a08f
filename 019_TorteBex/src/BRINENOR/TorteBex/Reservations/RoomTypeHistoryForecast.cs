/*
 * Builds the room-type History and Forecast spreadsheet report. The public entry method fixes the
 * date range, creates a ClosedXML sheet and the report's sub-headers and descriptions, then awaits
 * roomTypeHF. roomTypeHF writes the column headers, runs the HistoryForecastReport stored
 * procedure and writes one sheet row per returned day. Rows sit under a History heading until the
 * row dated yesterday or later closes that section with a Subtotal row. Later rows go under
 * Forecast, which ends with a Subtotal and a Total row. Both methods share the sheet and the row
 * and column cursors held in fields, so roomTypeHF depends on the entry method having created the
 * sheet and set the cursors first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML;
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using System.Data;
using DatabaseHandlers;
using BelraBex;
using System.Drawing;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;


namespace TorteBex.Reservations
{
    public class RoomTypeHistoryForecast
    {

        /// <summary>
        /// Requested start of the range. Only its date part is sent to the stored procedure, and it
        /// is compared with today to choose how the Total row is built.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;
        /// <summary>
        /// Sheet being built. The entry method creates a new one on each call, roomTypeHF fills it,
        /// and it is then handed to the converter.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// 1-based column cursor. It is reset to 1 at the start of every header or data row and
        /// advanced once per cell written.
        /// </summary>
        int mCol;
        /// <summary>
        /// 1-based row cursor shared by both methods. It only moves forward, so every table in the
        /// result set is written below the previous one.
        /// </summary>
        int mRow;

        /// <summary>
        /// Returns the converted report for one room type, or for all room types when pRoomType is
        /// 0 or less. The sheet is laid out by roomTypeHF before ConvertFromExcel is called,
        /// because the conversion reads the finished sheet.
        /// </summary>
        public async Task<ReportModel> RoomTypeHistoryForecastReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pExcludeProvisional, bool pInclGhost, bool pExcludeTradeDiscounts)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            const string header = "History and Forecast";
            string roomType = "<All>";

            // Only a positive ID is looked up for its name. The ID itself goes to the stored
            // procedure unchanged either way.
            if (pRoomType > 0)
            {
                roomType = SdhProductType.GetProductType(pRoomType).Name;
            }

            List<string> subHeadders = new List<string>();
            // The one sub-header names the chosen room type, or <All>.
            subHeadders.Add("Room Type - "+ roomType);

            List<string> description = new List<string>();
            description.Add(header);
            description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
            description.Add("Both dates are inclusive.");

            // The provisional note is added only when those reservations are left out, matching
            // the two provisional columns that roomTypeHF then omits.
            if (pExcludeProvisional) description.Add("Provisional reservations have been excluded from the report.");

            // The header text becomes the sheet's title and the heading passed to the converter.
            mExcelView = new ClosedXML(header);
            
            // Row 1 is left to the sheet's top cell, so roomTypeHF's first increment puts the
            // column headers on row 2.
            mRow = 1;
            mCol = 1;


            // An empty or reversed range is widened to one day. With start at midnight of day D,
            // pEndDate becomes midnight of D+1 and mEndDate becomes 23:59:59 on D+1, so the query
            // runs from D to D+1 and the converter gets D to D+1.
            if (pStartDate >= pEndDate)
            {
                pEndDate = pStartDate.AddDays(1);
                mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            }

            // These capture the cursor before the body is written. They hold 1 and 1 here, so the
            // check below passes and cell (1,1) is left-aligned after roomTypeHF has filled the
            // sheet.
            int bookingRow = 0;
            int bookingCol = 0;
            bookingRow = mRow;
            bookingCol = mCol;

            // Awaited before the alignment and conversion below, which both depend on the finished
            // sheet.
            await roomTypeHF(pStartDate, pEndDate, pRoomType, pExcludeProvisional, pInclGhost, pExcludeTradeDiscounts);


            if (bookingRow > 0 && bookingCol > 0)
            {
                mExcelView.setCellAlignment(bookingRow, bookingCol, XLDrawingHorizontalAlignment.Left);
            }

            // Passes the possibly widened pStartDate and pEndDate, not the fields, as the period
            // shown by the converter.
            return Converter.ConvertFromExcel(mExcelView, header, subHeadders, description, pStartDate, pEndDate, false);
        }

        /// <summary>
        /// Writes the header row, loads the data with the stored procedure and writes each day plus
        /// the Subtotal and Total rows. It relies on mExcelView, mStartDate, mEndDate and mRow
        /// having been set by the entry method.
        /// </summary>
        async Task roomTypeHF(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pExcludeProvisional, bool pInclGhost, bool pExcludeTradeDiscounts)
        {
            try
            {
                mExcelView.setPageOrientation(true);
                mExcelView.SetMargins(0.3, 0.3, 0.3, 0.3);

                // Moves from row 1 to row 2 for the column headers.
                mCol = 1;
                mRow++;

                // Registers row 2 as the header range of the sheet, then bolds it.
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);

                // The date column gets a day/month/year plus weekday format. It is the only
                // left-aligned data column.
                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy ddd");
                mExcelView.setCellValue(mRow, mCol++, "Date");
                mExcelView.setColAlignment(mCol-1, XLDrawingHorizontalAlignment.Left);

                // Each header block sets the width, wraps the header text, writes it and advances
                // mCol. It then aligns the column just written through mCol-1.
                mExcelView.setColWidth(mCol,10);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Sold Rooms");
                mExcelView.setColAlignment(mCol-1,XLDrawingHorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 17);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Out Of Service Rooms");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 17);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Available Rooms to sell");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Arrival Rooms");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 17);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Complimentary Rooms");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 12.65);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Single Confirmed");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);

                // The two provisional columns appear only when provisional reservations are
                // included. Each one shifts every later column right by one, giving 18 columns
                // instead of 16.
                if (!pExcludeProvisional)
                {
                    mExcelView.setColWidth(mCol, 14);
                    mExcelView.setCellWrapText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, "Single Provisional");
                    mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);
                }

                mExcelView.setColWidth(mCol, 12.65);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Group Confirmed");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);

                if (!pExcludeProvisional)
                {
                    mExcelView.setColWidth(mCol, 14);
                    mExcelView.setCellWrapText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, "Group Provisional");
                    mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);
                }

                // Occupancy is formatted as a two-decimal percentage, so a ratio of 0.8 shows as
                // 80.00%.
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol++, "Occupancy %");
                mExcelView.setColFormat(mCol-1, "0.00%");
                mExcelView.setColAlignment(mCol-1, XLDrawingHorizontalAlignment.Right);

                // The three revenue and rate columns take the sheet's currency format before their
                // headers are written.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellValue(mRow, mCol++, "Room Revenue");
                mExcelView.setColAlignment(mCol-1, XLDrawingHorizontalAlignment.Right);

                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Room Revenue Excl.");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);

                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Average Rate (Excl.)");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Departure Rooms");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Center);

                mExcelView.setColWidth(mCol, 7.86);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Adults");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Center);

                mExcelView.setColWidth(mCol, 7.86);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Children");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Center);

                mExcelView.setColWidth(mCol, 16);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, "Adults & Children");
                mExcelView.setColAlignment(mCol - 1, XLDrawingHorizontalAlignment.Center);

                // Centres column 8 on rows 1 and 3 at fixed positions, whichever columns the
                // provisional option produced.
                mExcelView.setCellAlignment(1, 8, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellAlignment(3, 8, XLDrawingHorizontalAlignment.Center);

                // Builds the stored procedure parameters as a list, then adds them to the command
                // in order.
                var param = new List<DBParam>();
                DBParam paramItem;

                paramItem = new DBParam();
                paramItem.Name = "@StartDate";
                paramItem.DBType = DbType.DateTime;
                // Only the date parts of the range are sent, so the time 23:59:59 set on mEndDate
                // does not reach the query.
                paramItem.Value = mStartDate.Date;
                param.Add(paramItem);

                paramItem = new DBParam();
                paramItem.Name = "@EndDate";
                paramItem.DBType = DbType.DateTime;
                paramItem.Value = mEndDate.Date;
                param.Add(paramItem);

                paramItem = new DBParam();
                paramItem.Name = "@ProdTypeID";
                paramItem.DBType = DbType.Int32;
                // The room type ID goes through unchanged, including 0 or less for all room types.
                paramItem.Value = pRoomType;
                param.Add(paramItem);

                paramItem = new DBParam();
                paramItem.Name = "@Blocked";
                paramItem.DBType =DbType.Int32;
                // @Blocked, @ProvISional and @Complimentary are fixed numbers that do not depend
                // on any report option.
                paramItem.Value = 5;
                param.Add(paramItem);

                paramItem = new DBParam();
                paramItem.Name = "@ProvISional";
                paramItem.DBType = DbType.Int32;
                paramItem.Value = 0;
                param.Add(paramItem);

                paramItem = new DBParam();
                paramItem.Name = "@ExclProvISional";
                paramItem.DBType = DbType.Boolean;
                // The provisional option is sent to the procedure as a flag and also decides,
                // below, which columns are written.
                paramItem.Value = pExcludeProvisional;
                param.Add(paramItem);

                paramItem = new DBParam();
                paramItem.Name = "@Complimentary";
                paramItem.DBType = DbType.Int32;
                paramItem.Value = 1;
                param.Add(paramItem);

                paramItem = new DBParam();
                paramItem.Name = "@InclGhostRooms";
                paramItem.DBType = DbType.Boolean;
                // Ghost-room inclusion is sent as a flag. Nothing else in this method reacts to
                // it.
                paramItem.Value = pInclGhost;
                param.Add(paramItem);

                DataSet ds;
                // The handler is disposed once the adapter has filled the DataSet, so all data is
                // read before any rows are written.
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("HistoryForecastReport");
                    DB.SetCommandTimeout(0);
                    DB.SetCommandType(CommandType.StoredProcedure);
                    foreach (var col in param)
                    {
                        // The cast to dynamic makes the AddParameter overload be chosen at run
                        // time from the value's actual type: DateTime, int or bool.
                        DB.AddParameter(col.Name, col.DBType, (dynamic)col.Value);
                    }
                    using (var adapter = await DB.CreateAdapter())
                    {
                        ds = new DataSet();
                        // Every result set of the procedure becomes one DataTable. The loop below
                        // writes each non-empty table as its own section.
                        adapter.Fill(ds);
                    }
                }

                // Matches the header count above: 16 without the provisional columns, 18 with
                // them. It bounds the borders and the subtotal loops.
                var colCnt = pExcludeProvisional ? 16 : 18;

                if (ds != null)
                {
                    // Tables that are null or have no rows are skipped and write nothing.
                    foreach (DataTable dt in ds.Tables)
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // The plain totals cover the current section only and are reset when
                            // History turns into Forecast. The Forecast-suffixed totals are never
                            // reset, so they cover the whole table for the Total row.
                            var isForecast = false;
                            var forecastStartRow = 0;
                            var totalRoomsSold = 0;

                            var totalProviders = 0;
                            var totalRoomRevenueExclVAT = 0M;

                            var totalRoomRevenueExclVATForecast = 0M;
                            var totalProvidersForecast = 0;
                            var totalRoomsSoldForecast = 0;
                            for (var i = 0; i < dt.Rows.Count; i++)
                            {
                                mCol = 1;
                                var dr = dt.Rows[i];
                                // Column 0 holds the row's day. It decides the History or Forecast
                                // section and is written into column 1.
                                var date = dr[0].SQLObjectGetDateTime();

                                // The first row's date decides how the table starts. If it is
                                // today or later the whole table is Forecast; otherwise it starts
                                // as History.
                                if (i == 0)
                                {
                                    if (date.Date >= Methods.GetCurrentDate().Date)
                                    {
                                        mExcelView.setBordersThin(mRow, 1, mRow, colCnt, Color.Black, ClosedXML.BorderSide.Bottom);
                                        mRow++;
                                        mExcelView.setRowContentAlignment(mRow, ContentAlignment.MiddleRight);
                                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                        mExcelView.setRowFontBold(mRow);
                                        mExcelView.setCellValue(mRow, mCol, "Forecast");
                                        // In the Forecast case the label row itself is where the
                                        // SUM ranges start. Its cells from column 2 on are empty,
                                        // so they add nothing.
                                        forecastStartRow = mRow;
                                        isForecast = true;
                                    }
                                    else
                                    {
                                        mExcelView.setBordersThin(mRow, 1, mRow, colCnt, Color.Black, ClosedXML.BorderSide.Bottom);
                                        mRow++;
                                        mExcelView.setRowContentAlignment(mRow, ContentAlignment.MiddleRight);
                                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                        mExcelView.setRowFontBold(mRow);
                                        mExcelView.setCellValue(mRow, mCol, "History");
                                        // For History the SUM range starts on the first data row,
                                        // just below the label.
                                        forecastStartRow = mRow + 1;
                                    }
                                }

                                // Each day gets its own row below the label or the previous day.
                                mRow++;

                                // Dataset columns are read by position. Missing values are read
                                // through SQLGetObjectZeroId into the integer values used below.
                                var provider = dr[6].SQLGetObjectZeroId();
                                var provisional = dr[12].SQLGetObjectZeroId();
                                var confirmed = dr[5].SQLGetObjectZeroId();
                                var remainders = dr[11].SQLGetObjectZeroId();
                                var oooRooms = dr[4].SQLGetObjectZeroId();
                                var arrivalRooms = dr[2].SQLGetObjectZeroId();
                                var singleRooms = dr[3].SQLGetObjectZeroId();
                                var complimentaryRooms = dr[7].SQLGetObjectZeroId();
                                // Both available rooms and sold rooms have dr[6] subtracted. For
                                // example, dr[1]=45, dr[13]=55 and dr[6]=5 give 40 rooms sold and
                                // 50 available.
                                var availableRooms = dr[13].SQLGetObjectZeroId() - provider;
                                var roomsSold = dr[1].SQLGetObjectZeroId() - provider;

                                totalRoomsSold += roomsSold;
                                totalRoomsSoldForecast += roomsSold;

                                // totalProviders sums the available rooms, not dr[6]. It is the
                                // denominator of the section's occupancy.
                                totalProviders += availableRooms;
                                totalProvidersForecast += availableRooms;

                                // Cells are written in header order: dr[0], the sold figure,
                                // dr[6], the available figure, dr[2], dr[7], dr[4], then dr[11]
                                // only when provisional is included.
                                mExcelView.setCellValue(mRow, mCol++, date);
                                mExcelView.setCellValue(mRow, mCol++, roomsSold);
                                mExcelView.setCellValue(mRow, mCol++, provider);
                                mExcelView.setCellValue(mRow, mCol++, availableRooms);
                                mExcelView.setCellValue(mRow, mCol++, arrivalRooms);
                                mExcelView.setCellValue(mRow, mCol++, complimentaryRooms);
                                mExcelView.setCellValue(mRow, mCol++, oooRooms);

                                if (!pExcludeProvisional)
                                {
                                    mExcelView.setCellValue(mRow, mCol++, remainders);
                                }

                                var roomRevenue = dr[10].SQLObjectGetDecimal();
                                var roomRevenueExclVAT = dr[14].SQLObjectGetDecimal();

                                // Guarded against division by zero. For example, 40 rooms sold
                                // with 2000.00 revenue excluding VAT gives 50.00, and no rooms
                                // sold gives 0.
                                var averageRate = roomsSold > 0 ? roomRevenueExclVAT / Convert.ToDecimal(roomsSold) : 0;

                                // Ratio, not percentage. For example, 40 sold of 50 available
                                // gives 0.8, and no available rooms gives 0.
                                var occupPerct = availableRooms > 0 ? Convert.ToDecimal(roomsSold) / Convert.ToDecimal(availableRooms) : 0;

                                totalRoomRevenueExclVAT += roomRevenueExclVAT;
                                totalRoomRevenueExclVATForecast += roomRevenueExclVAT;

                                // dr[5] goes in the next column. dr[12] follows only when
                                // provisional is included, keeping the columns aligned with the
                                // headers.
                                mExcelView.setCellValue(mRow, mCol++, confirmed);
                                if (!pExcludeProvisional)
                                {
                                    mExcelView.setCellValue(mRow, mCol++, provisional.ToString());
                                }

                                // The occupancy and money figures are written as text. Revenue,
                                // revenue excluding VAT and average rate are rounded to two
                                // decimals.
                                mExcelView.setCellValue(mRow, mCol++, occupPerct.ToString());
                                mExcelView.setCellValue(mRow, mCol++, roomRevenue.ToString("0.00"));
                                mExcelView.setCellValue(mRow, mCol++, roomRevenueExclVAT.ToString("0.00"));
                                mExcelView.setCellValue(mRow, mCol++, averageRate.ToString("0.00"));

                                // dr[3] fills the column headed Departure Rooms.
                                mExcelView.setCellValue(mRow, mCol++, singleRooms);

                                var totalAdults = dr[8].SQLObjectGetDecimal();
                                var totalChildren = dr[9].SQLObjectGetDecimal();
                                // Negative counts are treated as 0 in the combined figure only,
                                // while the raw values still appear in their own columns. For
                                // example, adults -1 and children 2 give 2.
                                var totalAdultsChildren = (totalAdults < 0 ? 0 : totalAdults) + (totalChildren < 0 ? 0 : totalChildren);

                                mExcelView.setCellValue(mRow, mCol++, totalAdults);
                                mExcelView.setCellValue(mRow, mCol++, totalChildren);
                                mExcelView.setCellValue(mRow, mCol++, totalAdultsChildren);

                                // The forecast section closes after the table's last row. This
                                // writes a Subtotal row and then a Total row.
                                if ((i + 1) >=dt.Rows.Count && isForecast)
                                {
                                    mCol = 1;
                                    mExcelView.setBordersThin(mRow, 1, mRow, colCnt, Color.Black, ClosedXML.BorderSide.Bottom);
                                    mRow++;
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, mCol, "Subtotal");
                                    // Summary cells run across every column but the first.
                                    // Occupancy sits at column 9 or 11 and average rate at column
                                    // 12 or 14, depending on whether the provisional columns are
                                    // present.
                                    for (int r = 2; r <= colCnt; r++)
                                    {
                                        if ((pExcludeProvisional && r == 9) || (!pExcludeProvisional && r == 11))
                                        {
                                            // Section occupancy is the ratio of the section
                                            // totals, not a sum of daily ratios. For example, 120
                                            // sold of 200 available gives 0.6.
                                            mExcelView.setCellValue(mRow, r, totalProviders > 0 ? (Convert.ToDecimal(totalRoomsSold)/ Convert.ToDecimal(totalProviders)).ToString() : "0");
                                        }
                                        else if ((pExcludeProvisional && r == 12) || (!pExcludeProvisional && r == 14))
                                        {
                                            // Section average rate is total revenue excluding VAT
                                            // divided by total rooms sold, rounded to two
                                            // decimals. It is 0 when no rooms were sold.
                                            mExcelView.setCellFormula1(mRow, r, totalRoomsSold > 0 ? (totalRoomRevenueExclVAT / Convert.ToDecimal(totalRoomsSold)).ToString("0.00") : "0");
                                        }
                                        else
                                        {
                                            // Every other column sums from forecastStartRow down
                                            // to the last data row above this Subtotal.
                                            mExcelView.setCellSumFormula(mRow, r, forecastStartRow, r, mRow - 1, r);
                                        }
                                    }

                                    mExcelView.setBordersThin(mRow, 1, mRow, colCnt, Color.Black, ClosedXML.BorderSide.Bottom);
                                    mRow++;
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                    mExcelView.setRowFontBold(mRow);
                                    // The Total row sits directly below the forecast Subtotal.
                                    mExcelView.setCellValue(mRow, mCol, "Total");

                                    //check if report is in the past or future or containes both
                                    if(mStartDate.Date < Methods.GetCurrentDate().Date)
                                    {
                                        // A start before today means the report also has a History
                                        // section. Total then adds the History and Forecast
                                        // subtotals, and uses the whole-table totals for occupancy
                                        // and average rate.
                                        for(int r = 2; r <= colCnt; r++)
                                        {
                                            if ((pExcludeProvisional && r == 9) || (!pExcludeProvisional && r == 11))
                                            {
                                                mExcelView.setCellValue(mRow, r, totalProvidersForecast > 0 ? (Convert.ToDecimal(totalRoomsSoldForecast) / Convert.ToDecimal(totalProvidersForecast)).ToString() : "0");
                                            }
                                            else if ((pExcludeProvisional && r == 12) || (!pExcludeProvisional && r == 14))
                                            {
                                                mExcelView.setCellFormula1(mRow, r, totalRoomsSoldForecast > 0 ? (totalRoomRevenueExclVATForecast / Convert.ToDecimal(totalRoomsSoldForecast)).ToString("0.00") : "0");
                                            }
                                            else
                                            {
                                                // forecastStartRow is set three rows below the
                                                // History Subtotal, past a blank row and the
                                                // Forecast label. So forecastStartRow-3 points at
                                                // the History Subtotal, and mRow-1 points at the
                                                // Forecast Subtotal.
                                                mExcelView.setCellSumFormula1(mRow, r, "=SUM(" + mExcelView.getCellName(forecastStartRow - 3, r) + "," + mExcelView.getCellName(mRow - 1, r) + ")");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the report starts today or later there is only a
                                        // Forecast section, so each Total cell just refers to the
                                        // Subtotal cell above it.
                                        for (int r = 2; r <= colCnt; r++)
                                        {
                                            mExcelView.setCellSumFormula1(mRow, r, "=" + mExcelView.getCellName(mRow - 1, r));
                                        }
                                    }
                                }
                                else if (!isForecast)
                                {
                                    //In history the subtotal row is added after the last day before today or after the last row
                                    if ((i + 1) < dt.Rows.Count && date.Date.AddDays(1) < Methods.GetCurrentDate().Date)
                                        continue;
                                    // Reached for the last row, or for the row dated the day
                                    // before today or later; earlier rows skip this with continue.
                                    // With rows for days 7, 8 and 9 and today being day 10, the
                                    // History Subtotal follows day 9.
                                    mCol = 1;
                                    mExcelView.setBordersThin(mRow, 1, mRow, colCnt, Color.Black, ClosedXML.BorderSide.Bottom);
                                    mRow++;
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, mCol, "Subtotal");
                                    for (int r = 2; r <= colCnt; r++)
                                    {
                                        if ((pExcludeProvisional && r == 9) || (!pExcludeProvisional && r == 11))
                                        {
                                            mExcelView.setCellValue(mRow, r, totalProviders > 0 ? (Convert.ToDecimal(totalRoomsSold)/ Convert.ToDecimal(totalProviders)).ToString() : "0");
                                        }
                                        else if ((pExcludeProvisional && r == 12) || (!pExcludeProvisional && r == 14))
                                        {
                                            mExcelView.setCellFormula1(mRow, r, totalRoomsSold > 0 ? (totalRoomRevenueExclVAT / Convert.ToDecimal(totalRoomsSold)).ToString("0.00") : "0");
                                        }
                                        else
                                        {
                                            // The History Subtotal sums from the first data row
                                            // under the History label down to the row just
                                            // written.
                                            mExcelView.setCellSumFormula(mRow, r, forecastStartRow, r, mRow - 1, r);
                                        }
                                    }

                                    // A History-only table stops at its Subtotal and gets no Total
                                    // row. Otherwise Forecast starts on the rows that follow.
                                    if (i + 1 < dt.Rows.Count)
                                    {
                                        // Leaves one blank row between the History Subtotal and
                                        // the Forecast label.
                                        mRow += 2;
                                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
                                        mExcelView.setRowFontBold(mRow);
                                        mExcelView.setCellValue(mRow, mCol, "Forecast");
                                        isForecast = true;
                                        forecastStartRow = mRow + 1;
                                        // The section totals restart so the Forecast Subtotal
                                        // covers forecast days only. The Forecast-suffixed totals
                                        // keep running for the Total row.
                                        totalRoomsSold = totalProviders = 0;
                                        totalRoomRevenueExclVAT = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged against the active venue before being passed on.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionLog, "", exc);
                // The rethrown exception keeps the original message and carries the original as
                // its inner exception.
                throw new Exception(exc.Message, exc);
            }
        }

    }
}
