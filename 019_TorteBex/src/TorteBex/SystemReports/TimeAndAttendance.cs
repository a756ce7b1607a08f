/*
 * Builds a Time & Attendance Excel report. TimeAndAttendanceReport stores the date range in
 * fields, creates the worksheet wrapper and awaits BuildReport, then hands the filled sheet to the
 * converter to produce a ReportModel. BuildReport loads the clock records for the range, sorts
 * them by user and clock-in time, and writes one row per record. After each user's rows it writes
 * a bold subtotal row with worked time and wage. User names come through loadUser, which caches
 * users by ID for one BuildReport call. BuildReport reads fields that TimeAndAttendanceReport
 * sets, so it must run after them.
 */
namespace TorteBex.SystemReports
{
    using global::ClosedXML.Excel;
    using Infrastructure.Common.Models;
    using ReportConverter;
    using BelraBex;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlTypes;
    using System.Linq;
    using System.Threading.Tasks;

    //
    // Summary:
    //    Time & Attendance...
    public class TimeAndAttendance
    {
        /// <summary>
        /// Worksheet wrapper that TimeAndAttendanceReport creates fresh for each run and
        /// BuildReport fills before it is converted.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Start of the query range read by BuildReport.
        /// </summary>
        private DateTime mStartDate;

        /// <summary>
        /// Inclusive end of the query range: the last second of the chosen end day.
        /// </summary>
        private DateTime mEndDate;

        //
        // Summary:
        //    Time & Attendance Report.
        public async Task<ReportModel> TimeAndAttendanceReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate;
            // Moves the end to 23:59:59 of the end day, whatever its time of day, so records from
            // that whole day are included. The converter still receives the original pEndDate.
            mEndDate = pEndDate.Date.AddDays(1.0).AddSeconds(-1.0);
            List<string> description = new List<string>();
            string header = "Time & Attendance Management";
            description.Add("Time & Attendance Management");
            description.Add("This report lists all clocked in/out info for users within the selected dates.");
            mExcelView = new ClosedXML("Time & Attendance Management");
            // Must finish before conversion, because the converter reads the sheet that
            // BuildReport fills.
            await BuildReport();
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        //
        // Summary:
        //    Build report.
        public async Task BuildReport()
        {
            List<TimeAndAttendanceModel> tbl = await BelraBex.TimeAndAttendance.LoadAllClockedInUsers(mStartDate, mEndDate);
            SdlUserModel garletorUserModel = new SdlUserModel();
            decimal wage = 0m;
            int col = 1;
            int row = 1;
            // A null or empty result writes nothing, not even the header row, so the converter
            // gets an empty sheet.
            if (tbl != null && tbl.Count > 0)
            {
                // Header row 1 sets eleven columns from left to right, each with the same width
                // and font size. The date columns get a day/month/year time format whose quoted
                // separators are kept literally.
                mExcelView.setRowFontBold(row);
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(row, col, "Employee Name");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(row, col, "Clock In");
                mExcelView.setColFormat(col, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(row, col, "Clock Out");
                mExcelView.setColFormat(col, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(row, col, "Total Time");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(row, col, "Clock Out User");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(row, col, "Original Clock In");
                mExcelView.setColFormat(col, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(row, col, "Original Clock Out");
                mExcelView.setColFormat(col, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(row, col, "Changed Clock In User");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(row, col, "Changed Clock Out User");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(row, col, "Rate Per Hour");
                col++;
                mExcelView.setColWidth(col, 20.0);
                mExcelView.setColFontSize(col, 8.0);
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(row, col, "Total Wage");
                // Sorting by user and then by clock-in keeps each user's records together, so a
                // subtotal can be written whenever the user ID changes.
                List<TimeAndAttendanceModel> list = tbl.OrderBy((TimeAndAttendanceModel U) => U.UserID).ThenBy((TimeAndAttendanceModel U) => U.DateTimeClockin).ToList();
                Dictionary<int, SdlUserModel> pLoadedUsers = new Dictionary<int, SdlUserModel>();
                // Starts at -1 so the first record always opens a group without writing a
                // subtotal.
                int currentUserID = -1;
                int totalHours = 0;
                int totalMinutes = 0;
                int totalTimeCol = 3;
                int totalWageCol = 10;
                decimal userWage = default(decimal);
                string text;
                TimeSpan timeSpan;
                foreach (TimeAndAttendanceModel item in list)
                {
                    col = 1;
                    wage = 0m;
                    row++;
                    // Opens a new group when the user changes. The previous user's subtotal goes
                    // on the row just reached, and two rows are then skipped, leaving a blank row
                    // before the next user.
                    if (currentUserID <= 0 || currentUserID != item.UserID || garletorUserModel == null)
                    {
                        if (currentUserID > 0)
                        {
                            // Carries minutes into hours; for example, 130 accumulated minutes add
                            // 2 hours and leave 10 minutes.
                            for (; totalMinutes >= 60; totalMinutes -= 60)
                            {
                                totalHours++;
                            }
                            mExcelView.setRowFontBold(row);
                            mExcelView.setCellAlignment(row, totalTimeCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(row, totalTimeCol, "Total Time");
                            mExcelView.setCellValue(row, totalTimeCol + 1, $"{totalHours} hours, {totalMinutes} minutes");
                            mExcelView.setCellValue(row, totalWageCol, "Total Wage");
                            mExcelView.setCellValue(row, totalWageCol + 1, (userWage == 0m) ? "" : (GarletorCache.ActiveVenue.CurrencySymbol + userWage.ToString("0.00")));
                            row++;
                            row++;
                        }
                        // Clears the per-user totals before the next user's name is loaded.
                        userWage = 0m;
                        totalHours = (totalMinutes = default(int));
                        currentUserID = item.UserID;
                        garletorUserModel = await loadUser(pLoadedUsers, item.UserID);
                    }

                    mExcelView.setCellValue(row, col++, garletorUserModel.FullName);
                    mExcelView.setCellValue(row, col++, item.DateTimeClockin.ToString());
                    // A clock-out equal to SqlDateTime.MaxValue means no clock-out: the cell is
                    // blank and no time or wage is counted.
                    mExcelView.setCellValue(row, col++, (item.DateTimeClockout == SqlDateTime.MaxValue) ? string.Empty : item.DateTimeClockout.ToString());
                    text = "";
                    int dayHours;
                    int hours;

                    SqlBoolean sqlBoolean;
                    decimal rate;
                    if (item.DateTimeClockout != SqlDateTime.MaxValue)
                    {
                        // Hours are Days*24 plus Hours, and seconds are dropped. A span of 1 day
                        // 2:30:45 shows "26 hours, 30 minutes" and adds 26 to totalHours and 30 to
                        // totalMinutes.
                        timeSpan = item.DateTimeClockout - item.DateTimeClockin;
                        dayHours = 0;
                        if (timeSpan.Days > 0)
                        {
                            dayHours = timeSpan.Days * 24;
                        }

                        hours = 0;
                        hours = timeSpan.Hours + dayHours;
                        totalHours += hours;
                        totalMinutes += timeSpan.Minutes;
                        // A shift shorter than one minute shows a blank time cell.
                        if (hours == 0 && timeSpan.Minutes == 0)
                        {
                            text = "";
                        }
                        else
                        {
                            text = $"{hours} hours, {timeSpan.Minutes} minutes";
                        }

                        // Wage is computed only for a positive rate. Otherwise wage keeps the 0
                        // set at the start of the row, and the wage cell is left blank.
                        if (item.Rate > 0m)
                        {
                            rate = item.Rate;
                            sqlBoolean = (rate.ToString() != "");
                            if (sqlBoolean && item.DateTimeClockout != SqlDateTime.MaxValue)
                            {
                                // Uses whole minutes: 7 hours 45 minutes at a rate of 12 gives
                                // 465/60 = 7.75 hours and a wage of 93.
                                decimal workedHours = (decimal)(hours * 60 + timeSpan.Minutes) / 60m;
                                wage = workedHours * item.Rate;
                            }
                        }
                    }

                    // The time text is about to go in column 4, so the label column becomes 3.
                    totalTimeCol = col - 1;
                    mExcelView.setCellValue(row, col++, text);
                    // Every user lookup goes through the cache, so an ID repeated across rows or
                    // roles is loaded once.
                    mExcelView.setCellValue(row, col++, (await loadUser(pLoadedUsers, item.ClockOutUserID)).FullName);
                    // An original clock-in uses SqlDateTime.MinValue as its empty marker, and an
                    // original clock-out uses MaxValue; either shows as blank.
                    mExcelView.setCellValue(row, col++, (item.OriginalClockInDate == SqlDateTime.MinValue) ? string.Empty : item.OriginalClockInDate.ToString());
                    mExcelView.setCellValue(row, col++, (item.OriginalClockOutDate == SqlDateTime.MaxValue) ? string.Empty : item.OriginalClockOutDate.ToString());
                    mExcelView.setCellValue(row, col++, (await loadUser(pLoadedUsers, item.ChangedClockInUserID)).FullName);
                    mExcelView.setCellValue(row, col++, (await loadUser(pLoadedUsers, item.ChangedClockOutUserID)).FullName);
                    mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
                    rate = item.Rate;
                    // The rate is shown with the active venue's currency symbol and two decimals.
                    mExcelView.setCellValue(row, col++, (item.Rate.ToString() == "") ? string.Empty : (GarletorCache.ActiveVenue.CurrencySymbol + rate.ToString("0.00")));
                    mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
                    totalWageCol = col - 1;
                    // Adds to the user's running wage. The subtotal wage cell stays blank when
                    // that total is zero.
                    userWage += wage;
                    mExcelView.setCellValue(row, col++, (wage == 0m) ? "" : (GarletorCache.ActiveVenue.CurrencySymbol + wage.ToString("0.00")));
                }

                // Writes the last user's subtotal, since the loop writes a subtotal only when the
                // next user begins. The row++ is needed because the loop advances row only at the
                // start of each iteration.
                if (currentUserID > 0)
                {
                    row++;
                    for (; totalMinutes >= 60; totalMinutes -= 60)
                    {
                        totalHours++;
                    }

                    mExcelView.setRowFontBold(row);
                    mExcelView.setCellAlignment(row, totalTimeCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(row, totalTimeCol, "Total Time");
                    mExcelView.setCellValue(row, totalTimeCol + 1, $"{totalHours} hours, {totalMinutes} minutes");
                    mExcelView.setCellValue(row, totalWageCol, "Total Wage");
                    mExcelView.setCellValue(row, totalWageCol + 1, (userWage == 0m) ? "" : (GarletorCache.ActiveVenue.CurrencySymbol + userWage.ToString("0.00")));
                }
            }
        }

        /// <summary>
        /// Returns the cached user if present. Otherwise it loads the user with SdlUser.Load and
        /// stores whatever comes back, so that ID is not loaded again while this dictionary lives;
        /// BuildReport makes a new one each run.
        /// </summary>
        private async Task<SdlUserModel> loadUser(Dictionary<int, SdlUserModel> pLoadedUsers, int pUserID)
        {
            SdlUserModel result;
            if (pLoadedUsers.TryGetValue(pUserID, out result))
            {
                return result;
            }

            result = await SdlUser.Load(pUserID);
            pLoadedUsers[pUserID] = result;
            return result;
        }
    }
}
