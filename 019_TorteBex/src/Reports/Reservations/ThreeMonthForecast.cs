/*
 * Builds a spreadsheet forecast of reservation figures per market group for three consecutive
 * months and for the whole calendar year, each shown for the chosen year and the year after.
 * ThreeMonthForecastReport fixes mStartDate and mEndDate, then doThreeMonthForecast writes the
 * headings, fetches every figure in one query batch through loadPeriodRows, and lays out detail
 * and statistics columns; the filled mExcelView is then converted into a report model. The eight
 * reporting windows are numbered by getPeriodNo and bounded by getPeriodStart and getPeriodEnd,
 * and that numbering names the SQL parameters, keys the temporary period table and sorts the
 * fetched rows back into lists. mRow and mCol are shared write cursors that each step moves, so
 * the steps depend on running in this order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    public class ThreeMonthForecast
    {
        /// <summary>
        /// Number of single-month windows; the period index equal to it (3) is the
        /// whole-calendar-year window, which is why the period loops run while period &lt;=
        /// MonthPeriods.
        /// </summary>
        private const int MonthPeriods = 3;
        /// <summary>
        /// Each window is taken for the start year and for the following year, as year offsets 0
        /// and 1.
        /// </summary>
        private const int YearsCompared = 2;
        /// <summary>
        /// Total windows: (3 + 1) × 2 = 8, numbered 0 to 7; sizes the row lists and the VALUES list
        /// of the temporary period table.
        /// </summary>
        private const int PeriodCount = (MonthPeriods + 1) * YearsCompared;
        /// <summary>
        /// Zero-based index of PeriodNo in the query result, the eighth selected column.
        /// </summary>
        private const int PeriodNoField = 7;
        /// <summary>
        /// One-based sheet cursors; they get their starting value of 1 only when the object is
        /// created, and doThreeMonthForecast leaves mRow at the first detail row.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Sheet being written; created anew in ThreeMonthForecastReport before
        /// doThreeMonthForecast writes to it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// First and last day of the first reported month; every window boundary is derived from
        /// these two.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Entry point: fixes the date range, builds the description lines, writes the sheet, then
        /// hands it to the converter.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> ThreeMonthForecastReport(int pMonthID, bool pPackage, int pYear)
        {
            // update month id so it fits datetime function for month 
            pMonthID++;
            int threeMonthForcastYear = pYear;

            // pMonthID arrives zero-based: after the increment, any value from 1 to 12 picks that
            // month of pYear (an input of 3 gives April), an input of -1 becomes 0 and falls back
            // to the current month and year, and a result above 12 makes the DateTime constructor
            // throw.
            mStartDate = pMonthID > 0
                ? new DateTime(threeMonthForcastYear, pMonthID, 1)
                : new DateTime(Infrastructure.Common.Utilities.Methods.GetCurrentDate().Year, Infrastructure.Common.Utilities.Methods.GetCurrentDate().Month, 1);
            // Last day of the start month, e.g. 30 April 2024 for a 1 April 2024 start;
            // getPeriodEnd shifts from this date.
            mEndDate = new DateTime(mStartDate.Year, mStartDate.Month, DateTime.DaysInMonth(mStartDate.Year, mStartDate.Month));

            // Text lines passed to the converter along with the sheet and header.
            var description = new List<string>();
            string header = "Three Month Forecast";

            description.Add("Three Month Forecast");
            description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
            description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
            description.Add("Include " + (pPackage ? "Package Rate" : "Net Room Rate"));

            mExcelView = new ClosedXML("Three Month Forecast");

            // Do Report
            await doThreeMonthForecast(pPackage, threeMonthForcastYear);
            // The sheet is complete once the await above returns; the converter gets the first day
            // of the first month and the same day two months later as the report range.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, mStartDate, mStartDate.AddMonths(2));
        }

        /// <summary>
        /// Writes headings, then one column per window from left to right: months 0, 1 and 2 fill
        /// column pairs 3–4, 6–7 and 9–10, the year fills 12–13, and columns 5, 8 and 11 are kept
        /// as separators. In each pair the left column holds the start year and the right column
        /// the following year.
        /// </summary>
        private async Task doThreeMonthForecast(bool pPackage, int pYear)
        {
            try
            {
                mExcelView.setPageOrientation(true);
                mExcelView.SetMargins(0.3, 0.3, 0.3, 0.3);
                // Set column aignment
                mExcelView.setColAlignment(1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                mExcelView.setColAlignment(2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

                // Value columns are right-aligned; 5, 8 and 11 are left out because the column
                // loop skips them and only draws a border there.
                mExcelView.setColAlignment(3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(6, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(7, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(9, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(10, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(12, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(13, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(15, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(16, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

                // Center align month and year
                mExcelView.setCellAlignment(1, 6, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellAlignment(3, 6, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);

                // Report headings
                // Months 
                int monthRow = mRow;
                // monthRow keeps the top heading row so the separator borders drawn later run from
                // here down to the last statistics row.
                mExcelView.setRowHeight(mRow, 15);
                // Each month name spans its column pair plus the separator: 3–5, 6–8 and 9–11; the
                // Year heading spans 12–13.
                mExcelView.mergeAndAlign(mRow, 3, mRow, 5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 3, mStartDate.ToString("MMMM"));
                mExcelView.setCellValue(mRow, 5, " ");
                mExcelView.mergeAndAlign(mRow, 6, mRow, 8, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 6, mStartDate.AddMonths(1).ToString("MMMM"));
                mExcelView.setCellValue(mRow, 8, " ");
                mExcelView.mergeAndAlign(mRow, 9, mRow, 11, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 9, mStartDate.AddMonths(2).ToString("MMMM"));
                mExcelView.setCellValue(mRow, 11, " ");
                mExcelView.mergeAndAlign(mRow, 12, mRow, 13, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 12, "Year");

                // Years
                mRow++;
                mExcelView.setRowFontBold(mRow);
                // The first month and the year columns show pYear and pYear + 1 directly.
                mExcelView.setCellValue(mRow, 3, pYear.ToString());
                mExcelView.setCellValue(mRow, 4, (pYear + 1).ToString());
                // Later months take the year they actually fall in: for a November start the third
                // month is January of the next year, and the right-hand column adds one more year.
                mExcelView.setCellValue(mRow, 6, mStartDate.AddMonths(1).Year.ToString());
                mExcelView.setCellValue(mRow, 7, mStartDate.AddMonths(1).AddYears(1).Year.ToString());
                mExcelView.setCellValue(mRow, 9, mStartDate.AddMonths(2).Year.ToString());
                mExcelView.setCellValue(mRow, 10, mStartDate.AddMonths(2).AddYears(1).Year.ToString());
                mExcelView.setCellValue(mRow, 12, pYear.ToString());
                mExcelView.setCellValue(mRow, 13, (pYear + 1).ToString());

                // Column headers
                mRow++;
                // Column 1 holds market group names and is formatted as text; mCol is 2 after this
                // step.
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setColFormatText(mCol);
                mExcelView.setRowHeight(mRow, 15);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Market Group");
                mExcelView.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, 3, "Actual");
                mExcelView.setCellAlignment(mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 4, "Actual");
                mExcelView.setCellAlignment(mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);

                mExcelView.setCellValue(mRow, 6, "Actual");
                mExcelView.setCellAlignment(mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 7, "Actual");
                mExcelView.setCellAlignment(mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);

                mExcelView.setCellValue(mRow, 9, "Actual");
                mExcelView.setCellAlignment(mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 10, "Actual");
                mExcelView.setCellAlignment(mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);

                mExcelView.setCellValue(mRow, 12, "Actual");
                mExcelView.setCellAlignment(mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 13, "Actual");
                mExcelView.setCellAlignment(mRow, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);

                // Rule under the column headings across columns 1 to 15.
                mExcelView.setBordersThin(mRow, 1, mRow, 15, System.Drawing.Color.Black, ClosedXML.BorderSide.Bottom);
                mRow++;

                // All eight windows are fetched in one query before any detail row is written; the
                // result is indexed with getPeriodNo.
                var periodRows = await loadPeriodRows(pPackage);
                // Makes the statistics labels get written only once, beside the first window's
                // column.
                var hasStatistics = false;
                // Every column starts again at this row, so the detail and statistics rows line up
                // across all eight columns.
                var dataStartRow = mRow;

                // Back to 1 so that the first detail row enters the label branch below.
                mCol = 1;
                // Periods in the outer loop and years in the inner loop give columns in
                // getPeriodNo order 0, 1, … 7 from left to right.
                for (var period = 0; period <= MonthPeriods; period++)
                {
                    for (var yearOffset = 0; yearOffset < YearsCompared; yearOffset++)
                    {
                        // Per-window totals, rebuilt for each column.
                        var totalAmount = 0m;
                        var totalRoomNights = 0;
                        var totalGuests = 0;
                        var complementaryRooms = 0;
                        var sumOfNonDedRooms = 0;
                        var totalOfRoomsAva = 0;
                        var dblOccupancy = 0;
                        // The window's start decides the day count used for occupancy below.
                        var periodStart = getPeriodStart(period, yearOffset);

                        // Each window's list holds one row per active market group in the same
                        // sort order, since the query crosses windows with market groups; that
                        // keeps every group's three rows at the same sheet rows in every column.
                        foreach (DataRow dr in periodRows[getPeriodNo(period, yearOffset)])
                        {
                            // mCol is 1 or 3 only while the first window is filled, so the group
                            // name and the RN, REV and ADR labels are written once per group;
                            // later windows arrive with mCol at 4 or above.
                            if (mCol == 3 || mCol == 1)
                            {
                                mCol = 1;
                                mExcelView.setCellFontBold(mRow, mCol);
                                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(dr[0]));
                                mCol++;
                                mExcelView.setCellFontBold(mRow, mCol);
                                mExcelView.setCellFontBold(mRow + 1, mCol);
                                mExcelView.setCellFontBold(mRow + 2, mCol);
                                mExcelView.setCellValue(mRow, mCol, "RN");
                                mExcelView.setRowFormat(mRow + 1, "0.00");
                                mExcelView.setCellValue(mRow + 1, mCol, "REV");
                                mExcelView.setRowFormat(mRow + 2, "0.00");
                                mExcelView.setCellValue(mRow + 2, mCol, "ADR");
                                mCol++;
                            }

                            // Result columns: 0 description, 1 revenue, 2 room nights, 3 guest
                            // nights, 4 provisional nights, 5 total rooms, 6 nights with more than
                            // one guest.
                            var revenue = BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                            var roomNights = BelraBex.DBUtils.SQLGetObjectZeroId(dr[2]);
                            totalAmount += revenue;
                            totalRoomNights += roomNights;
                            // Only the group whose description is exactly Complimentary feeds this
                            // figure, and its value is assigned, not summed.
                            if (BelraBex.DBUtils.SQLObjectGetString(dr[0]) == "Complimentary")
                            {
                                complementaryRooms = roomNights;
                            }
                            totalGuests += BelraBex.DBUtils.SQLGetObjectZeroId(dr[3]);
                            sumOfNonDedRooms += BelraBex.DBUtils.SQLGetObjectZeroId(dr[4]);
                            // Every row carries the same total room count, so the last value read
                            // is the one used.
                            totalOfRoomsAva = BelraBex.DBUtils.SQLGetObjectZeroId(dr[5]);
                            dblOccupancy += BelraBex.DBUtils.SQLGetObjectZeroId(dr[6]);

                            // Each group takes three rows: room nights, revenue, then revenue per
                            // room night, e.g. 4500 over 30 nights gives 150.00; with no nights
                            // 0.00 is shown.
                            mExcelView.setCellValue(mRow++, mCol, roomNights);
                            mExcelView.setCellValue(mRow++, mCol, revenue);
                            mExcelView.setCellValue(mRow++, mCol, roomNights > 0 ? (revenue / roomNights).ToString("0.00") : "0.00");
                        }

                        // Steps back from the row after the last ADR to that ADR row.
                        mRow--;

                        var detailLastRow = mRow;

                        // First window only: a rule under the details, a STATISTICS row, then
                        // eight labels on the rows that every window's totals fill below.
                        if (!hasStatistics)
                        {
                            mCol = 1;
                            mExcelView.setBordersThin(mRow, mCol, mRow, 15, System.Drawing.Color.Black, ClosedXML.BorderSide.Bottom);
                            mRow++;
                            mExcelView.setRowHeight(mRow, 15);
                            mExcelView.setCellFontBold(mRow, mCol);
                            mExcelView.setCellValue(mRow++, mCol, "STATISTICS");
                            mExcelView.setCellValue(mRow++, mCol, "Total Occ. Rooms");
                            // The format is set on the row about to be labelled, so the revenue,
                            // average rate, occupancy and double occupancy rows take 0.00.
                            mExcelView.setRowFormat(mRow, "0.00");
                            mExcelView.setCellValue(mRow++, mCol, "Total Room Revenue");
                            mExcelView.setRowFormat(mRow, "0.00");
                            mExcelView.setCellValue(mRow++, mCol, "Average Rate");
                            mExcelView.setRowFormat(mRow, "0.00");
                            mExcelView.setCellValue(mRow++, mCol, "Occupancy %");
                            mExcelView.setCellValue(mRow++, mCol, "No. of Guests");
                            mExcelView.setRowFormat(mRow, "0.00");
                            mExcelView.setCellValue(mRow++, mCol, "Dbl. Occupancy %");
                            mExcelView.setCellValue(mRow++, mCol, "Complimentary Rooms");
                            mExcelView.setCellValue(mRow++, mCol, "Non-Deduct Rooms");
                            // Statistics values for the first window go into column 3, under its
                            // detail values.
                            mCol = 3;
                            hasStatistics = true;
                        }
                        // Skips the STATISTICS row: totals always start two rows below the last
                        // detail row, whether or not the labels were just written.
                        mRow = detailLastRow + 2;

                        mExcelView.setCellValue(mRow++, mCol, totalRoomNights);
                        mExcelView.setCellValue(mRow++, mCol, totalAmount.ToString("0.00"));
                        // Average rate over the whole window, e.g. 90000 revenue over 600 nights
                        // gives 150.00; zero nights give 0.00.
                        mExcelView.setCellValue(mRow++, mCol, Convert.ToDecimal(totalRoomNights) > 0 ? (Convert.ToDecimal(totalAmount) / Convert.ToDecimal(totalRoomNights)).ToString("0.00") : "0.00");
                        decimal occupancy;
                        decimal dblOccupancyPercent;
                        // Month windows divide by rooms times days in that month: 750 nights with
                        // 50 rooms in a 30-day month gives 750 × 100 / 1500 = 50.00%. Double
                        // occupancy uses the same divisor.
                        if (period < MonthPeriods)
                        {
                            occupancy = totalOfRoomsAva > 0
                                ? Convert.ToDecimal(totalRoomNights) * 100 / (Convert.ToDecimal(totalOfRoomsAva) * Convert.ToDecimal(DateTime.DaysInMonth(periodStart.Year, periodStart.Month)))
                                : 0m;
                            dblOccupancyPercent = totalOfRoomsAva > 0
                                ? Convert.ToDecimal(dblOccupancy) * 100 / (Convert.ToDecimal(totalOfRoomsAva) * Convert.ToDecimal(DateTime.DaysInMonth(periodStart.Year, periodStart.Month)))
                                : 0m;
                        }
                        else if (DateTime.IsLeapYear(periodStart.Year))
                        {
                            // The year window divides by 366 days when its start year is a leap
                            // year and by 365 otherwise; with no rooms both percentages are 0.
                            occupancy = totalOfRoomsAva > 0
                                ? Convert.ToDecimal(totalRoomNights) * 100 / (Convert.ToDecimal(totalOfRoomsAva) * 366m)
                                : 0m;
                            dblOccupancyPercent = totalOfRoomsAva > 0
                                ? Convert.ToDecimal(dblOccupancy) * 100 / (Convert.ToDecimal(totalOfRoomsAva) * 366m)
                                : 0m;
                        }
                        else
                        {
                            occupancy = totalOfRoomsAva > 0
                                ? Convert.ToDecimal(totalRoomNights) * 100 / (Convert.ToDecimal(totalOfRoomsAva) * 365m)
                                : 0m;
                            dblOccupancyPercent = totalOfRoomsAva > 0
                                ? Convert.ToDecimal(dblOccupancy) * 100 / (Convert.ToDecimal(totalOfRoomsAva) * 365m)
                                : 0m;
                        }

                        // Remaining statistics in label order; the last write leaves mRow on the
                        // final statistics row, which bounds the separator border.
                        mExcelView.setCellValue(mRow++, mCol, occupancy.ToString("0.00"));
                        mExcelView.setCellValue(mRow++, mCol, totalGuests);
                        mExcelView.setCellValue(mRow++, mCol, dblOccupancyPercent.ToString("0.00"));
                        mExcelView.setCellValue(mRow++, mCol, complementaryRooms);
                        mExcelView.setCellValue(mRow, mCol, sumOfNonDedRooms);

                        // A column after a following-year column is a separator: 5, 8 or 11 gets a
                        // right border from the month heading row down to the last statistics row
                        // and is skipped, so after column 4 the next window starts at 6.
                        mCol++;
                        if (mCol == 5 || mCol == 8 || mCol == 11)
                        {
                            mExcelView.setBordersThin(monthRow, mCol, mRow, mCol, System.Drawing.Color.Black, ClosedXML.BorderSide.Right);
                            mCol++;
                        }

                        // The next window's column starts again at the first detail row.
                        mRow = dataStartRow;
                    }
                }
                mCol = 1;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception with the same message and the
                // original as inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Month windows start at mStartDate moved by the year offset and the period in months,
        /// e.g. 1 November 2024 with period 2 and offset 1 gives 1 January 2026; the year window
        /// starts on 1 January of the start year plus the offset.
        /// </summary>
        private DateTime getPeriodStart(int pPeriod, int pYearOffset)
        {
            return pPeriod < MonthPeriods
                ? mStartDate.AddYears(pYearOffset).AddMonths(pPeriod)
                : new DateTime(mStartDate.Year, 1, 1).AddYears(pYearOffset);
        }

        /// <summary>
        /// Inclusive last day of a window, at midnight.
        /// </summary>
        private DateTime getPeriodEnd(int pPeriod, int pYearOffset)
        {
            if (pPeriod < MonthPeriods)
            {
                // Moving a month-end date can stop short of the new month's end (30 April plus one
                // month is 30 May), so the day is recomputed, giving 31 May.
                var monthStart = mEndDate.AddYears(pYearOffset).AddMonths(pPeriod);
                return new DateTime(monthStart.Year, monthStart.Month, DateTime.DaysInMonth(monthStart.Year, monthStart.Month));
            }

            // Year window ends on 31 December of the start year plus the offset.
            return new DateTime(mStartDate.Year, 12, 31).AddYears(pYearOffset);
        }

        private static int getPeriodNo(int pPeriod, int pYearOffset)
        {
            return (pPeriod * YearsCompared) + pYearOffset;
        }

        /// <summary>
        /// Runs the forecast batch once and splits its rows into one list per window.
        /// </summary>
        private async Task<List<DataRow>[]> loadPeriodRows(bool pPackage)
        {
            var periodRows = new List<DataRow>[PeriodCount];
            var dataSet = new DataSet();

            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Parameter names added below must match those written into the SQL by
                    // getForecastSql.
                    DB.CreateCommand(getForecastSql(pPackage));
                    DB.SetCommandTimeout(0);

                    // Binds @S0–@S7, @E0–@E7 and the envelope dates; the rest supply the venue,
                    // product type and status codes and the boolean values the SQL compares
                    // against.
                    addPeriodParameters(DB);
                    DB.AddParameter("@VenueID", System.Data.DbType.Int32, BelraBex.GarletorCache.ActiveVenue.VenueID, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@Accommodation", System.Data.DbType.Byte, (byte)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@Conference", System.Data.DbType.Byte, (byte)Infrastructure.Common.Enums.ProductTypeTypes.Conference, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@Blocked", System.Data.DbType.Int32, (int)Infrastructure.Common.Enums.ReservationStatusConsts.Blocked, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@Provisional", System.Data.DbType.Int32, (int)Infrastructure.Common.Enums.ReservationStatusConsts.Provisional, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@True", System.Data.DbType.Boolean, true, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@False", System.Data.DbType.Boolean, false, System.Data.ParameterDirection.Input);

                    // The final SELECT is the only statement in the batch that returns rows, so
                    // the filled DataSet holds it as Tables[0].
                    using (var da = await DB.CreateAdapter())
                    {
                        da.Fill(dataSet);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged against the active venue, then rethrown with a fixed message and the
                // original as inner exception.
                var logText = "The Three Month Forecast report could not load its figures.";
                Logging.CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SReportGen, logText, ex);
                throw new Exception(logText, ex);
            }

            // Every window gets a list even when no rows come back for it, so indexing in
            // doThreeMonthForecast never meets null.
            for (var period = 0; period < PeriodCount; period++)
            {
                periodRows[period] = new List<DataRow>();
            }

            foreach (DataRow dr in dataSet.Tables[0].Rows)
            {
                // PeriodNo picks the list; rows arrive sorted by period, then description, so each
                // list keeps description order.
                periodRows[Convert.ToInt32(dr[PeriodNoField])].Add(dr);
            }

            return periodRows;
        }

        private void addPeriodParameters(DatabaseHandlers.DatabaseInterface.IDatabase pDB)
        {
            // Starts from the extremes so the first window replaces both.
            var minDate = DateTime.MaxValue;
            var maxDate = DateTime.MinValue;

            for (var period = 0; period <= MonthPeriods; period++)
            {
                for (var yearOffset = 0; yearOffset < YearsCompared; yearOffset++)
                {
                    var periodNo = getPeriodNo(period, yearOffset);
                    var periodStart = getPeriodStart(period, yearOffset);
                    var periodEnd = getPeriodEnd(period, yearOffset);

                    pDB.AddParameter("@S" + periodNo, System.Data.DbType.DateTime, periodStart, System.Data.ParameterDirection.Input);
                    pDB.AddParameter("@E" + periodNo, System.Data.DbType.DateTime, periodEnd, System.Data.ParameterDirection.Input);

                    minDate = periodStart < minDate ? periodStart : minDate;
                    maxDate = periodEnd > maxDate ? periodEnd : maxDate;
                }
            }

            pDB.AddParameter("@MinStart", System.Data.DbType.DateTime, minDate, System.Data.ParameterDirection.Input);
            pDB.AddParameter("@MaxEnd", System.Data.DbType.DateTime, maxDate, System.Data.ParameterDirection.Input);
        }

        private static string getForecastSql(bool pPackage)
        {
            // Clamps arrival to the window start and departure to the day after the window end, so
            // DATEDIFF counts the nights inside the window: for a 1–30 April window, arrival 28
            // April and departure 5 May runs 28 April to 1 May, 3 nights.
            var arrivalStart = "CASE WHEN R.DateArrival < P.StartDate THEN P.StartDate ELSE R.DateArrival END";
            var departureEnd = "CASE WHEN R.DateDepart > DATEADD(DAY, 1, P.EndDate) THEN DATEADD(DAY, 1, P.EndDate) ELSE R.DateDepart END";
            // Used for the guest, provisional and double occupancy sums; it clamps to the window
            // end itself, so the same stay runs 28 to 30 April, 2 nights.
            var denominatorEnd = "CASE WHEN R.DateDepart > DATEADD(DAY, 1, P.EndDate) THEN P.EndDate ELSE R.DateDepart END";
            var guestExpression = "(R.Adults + R.Child1 + R.Child2 + R.Child3)";
            // A reservation is counted when its status is not Blocked and it is not flagged as
            // conference.
            var accountedFor = "R.ReservationStatusID <> @Blocked AND R.IsConference = @False";
            // Accommodation here means the reservation's product is not a conference-type product
            // and either a product is set or no conference-type product exists at all.
            var accommodationProduct = "CP.ProductID IS NULL AND (R.ProductID IS NOT NULL OR @HasConferenceRooms = @False)";
            var periodValues = new System.Text.StringBuilder();
            // Yields (0, @S0, @E0), (1, @S1, @E1) up to (7, @S7, @E7), matching the parameters
            // from addPeriodParameters.
            for (var periodNo = 0; periodNo < PeriodCount; periodNo++)
            {
                periodValues.Append((periodNo > 0 ? ", " : "") + "(" + periodNo + ", @S" + periodNo + ", @E" + periodNo + ")");
            }

            // Only active, non-no-show reservations overlapping a window and inside
            // @MinStart–@MaxEnd enter #Stays. Revenue uses accommodation transactions with
            // ProductID above 1, no Cancel_TransactionID and a date inside the envelope,
            // transferred from a reservation at the active venue; each window sums those dated
            // within it, leaving NULL when none match. Missing stay figures become 0, and the
            // column order matches the reads in doThreeMonthForecast.
            return ""
                + "SET NOCOUNT ON; "
                + "CREATE TABLE #Periods (PeriodNo INT NOT NULL PRIMARY KEY, StartDate DATETIME NOT NULL, EndDate DATETIME NOT NULL); "
                + "INSERT INTO #Periods (PeriodNo, StartDate, EndDate) VALUES " + periodValues + "; "

                + "DECLARE @HasConferenceRooms BIT = CASE WHEN EXISTS (SELECT 1 FROM GarletorProducts PR WITH (NOLOCK) INNER JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = PR.ProductTypeID WHERE PT.ProductTypeType = @Conference) THEN 1 ELSE 0 END; "

                // Reservation stays are grouped once per market group and matched to each reporting period.
                + "CREATE TABLE #Stays (PeriodNo INT NOT NULL, ReservationTypeID INT NULL, RoomNights INT NULL, Guests INT NULL, NonDedRooms INT NULL, DblOcc INT NULL); "
                + "INSERT INTO #Stays (PeriodNo, ReservationTypeID, RoomNights, Guests, NonDedRooms, DblOcc) "
                + "SELECT P.PeriodNo, R.ReservationTypeID, "
                + "SUM(CASE WHEN " + accountedFor + " THEN DATEDIFF(DAY, " + arrivalStart + ", " + departureEnd + ") END), "
                + "SUM(CASE WHEN " + accountedFor + " AND " + accommodationProduct + " THEN " + guestExpression + " * DATEDIFF(DAY, " + arrivalStart + ", " + denominatorEnd + ") END), "
                + "SUM(CASE WHEN R.ReservationStatusID = @Provisional AND " + accommodationProduct + " THEN DATEDIFF(DAY, " + arrivalStart + ", " + denominatorEnd + ") END), "
                + "SUM(CASE WHEN " + accountedFor + " AND " + guestExpression + " > 1 THEN DATEDIFF(DAY, " + arrivalStart + ", " + denominatorEnd + ") END) "
                + "FROM SdReservations R WITH (NOLOCK) "
                + "INNER JOIN #Periods P ON R.DateArrival <= P.EndDate AND R.DateDepart >= P.StartDate "
                + "LEFT JOIN (SELECT PR.ProductID FROM GarletorProducts PR WITH (NOLOCK) INNER JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = PR.ProductTypeID WHERE PT.ProductTypeType = @Conference) CP ON CP.ProductID = R.ProductID "
                + "WHERE R.IsActive = @True AND R.NoShow = @False AND R.DateArrival <= @MaxEnd AND R.DateDepart >= @MinStart "
                + "GROUP BY P.PeriodNo, R.ReservationTypeID; "

                // Revenue is matched first by transaction date, then by reservation market group.
                + "CREATE TABLE #LiveTx (TransactionID INT NOT NULL PRIMARY KEY, DateEffective DATETIME NOT NULL, Amount MONEY NULL); "
                + "INSERT INTO #LiveTx (TransactionID, DateEffective, Amount) "
                + "SELECT T.TransactionID, T.DateEffective, T.Amount FROM SdTransactions T WITH (NOLOCK) "
                + "INNER JOIN GarletorProducts PR WITH (NOLOCK) ON PR.ProductID = T.ProductID "
                + "INNER JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = PR.ProductTypeID "
                + "WHERE PT.ProductTypeType = @Accommodation AND T.ProductID > 1 AND T.Cancel_TransactionID IS NULL "
                + "AND T.DateEffective >= @MinStart AND T.DateEffective <= @MaxEnd; "
                + "CREATE TABLE #RevTx (DateEffective DATETIME NOT NULL, ReservationTypeID INT NULL, Amount MONEY NULL); "
                + "INSERT INTO #RevTx (DateEffective, ReservationTypeID, Amount) "
                + "SELECT L.DateEffective, R.ReservationTypeID, SUM(L.Amount) FROM #LiveTx L "
                + "INNER LOOP JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = L.TransactionID "
                + "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.TransferedFrom_ReservationID "
                + "WHERE T.TransferedFrom_ReservationID IS NOT NULL AND T.VenueID = @VenueID"
                + (pPackage ? " AND T.Package_RateNameID IS NOT NULL" : "")
                + " AND R.ReservationStatusID <> @Blocked AND R.IsActive = @True AND R.NoShow = @False AND R.IsConference = @False "
                + "GROUP BY L.DateEffective, R.ReservationTypeID; "

                + "DECLARE @TotalRooms INT = (SELECT COUNT(*) FROM GarletorProducts PR WITH (NOLOCK) WHERE PR.IsActive = @True AND PR.ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType = @Accommodation)); "
                + "SELECT SR.Description, REV.Revenue, ISNULL(S.RoomNights, 0), ISNULL(S.Guests, 0), ISNULL(S.NonDedRooms, 0), @TotalRooms, ISNULL(S.DblOcc, 0), P.PeriodNo "
                + "FROM #Periods P CROSS JOIN GarletorReservationTypes SR WITH (NOLOCK) "
                + "LEFT JOIN #Stays S ON S.PeriodNo = P.PeriodNo AND S.ReservationTypeID = SR.ReservationTypeID "
                + "OUTER APPLY (SELECT SUM(X.Amount) AS Revenue FROM #RevTx X WHERE X.ReservationTypeID = SR.ReservationTypeID AND X.DateEffective >= P.StartDate AND X.DateEffective <= P.EndDate) REV "
                + "WHERE SR.IsActive = @True ORDER BY P.PeriodNo, SR.Description, SR.ReservationTypeID; "
                + "DROP TABLE #Periods; DROP TABLE #Stays; DROP TABLE #LiveTx; DROP TABLE #RevTx;";
        }
    }
}
