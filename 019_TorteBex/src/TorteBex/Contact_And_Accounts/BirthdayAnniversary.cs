/*
 * Builds a spreadsheet-style report of active contacts whose birthdays and/or anniversaries, moved
 * into the current year, fall inside a chosen date range, and converts it into a ReportModel.
 * BirthdayAnniversaryReport drives the run: for each selected section it writes a bold header row
 * and then awaits the matching loader, which queries the contacts table and appends one row per
 * match below that header. All three methods share the mRow/mCol cursor and the mExcelView sheet,
 * so each loader has to run right after its own header has been written.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Drawing2D;
using Infrastructure.Common.Utilities;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Contact_And_Accounts
{
    public class BirthdayAnniversary
    {
        private List<string> description = new List<string>();
        /// <summary>
        /// Row and column cursor shared by the report method and both loaders; every header or data
        /// row first advances mRow, so starting from 0 the first header lands on row 1.
        /// </summary>
        int mRow, mCol;
        ClosedXML mExcelView;

        /// <summary>
        /// pBirthday and pAnniversary choose the sections; when both are false only the description
        /// lines and the page setup reach the converter.
        /// </summary>
        public async Task<ReportModel> BirthdayAnniversaryReport(DateTime pStartDate, DateTime pEndDate, bool pBirthday, bool pAnniversary, int pSelectedViewOption)
        {
            mExcelView = new ClosedXML("Birthdays & Anniversaries Report");

            description.Add("This report generates a list of guests Birthdays & Anniversaries that fall between a user specified time period.");
            description.Add("Only those Birthdays & Anniversaries that have been entered into the system will appear on the list.");
            description.Add("The option is given for the report to only show Birthdays, only show Anniversaries or to show both.");

            // ****************** Birthdays ***********************
            if (pBirthday)
            {
                // Moves to a fresh row for this section's header and restarts the column cursor at
                // 1.
                mRow++;
                mCol = 1;


                mExcelView.addRowToColumnHeadersRange(mRow);

                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 10);
                // Widths and formats use fixed column numbers (1, 2, 4) while alignment and values
                // use mCol; they agree only because mCol steps through 1 to 4 in this same order.
                mExcelView.setColWidth(1, 14);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "First Name");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(2, 10);
                mExcelView.setColFormat(2, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Birth date");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Age");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(4, 20);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Email Address");
                mCol++;

                // Birthday rows are appended starting on the row after this header.
                await loadBirthdays(pStartDate, pEndDate);

                // Two increments leave two empty rows before the anniversary header: with the
                // header on row 1 and three birthdays on rows 2–4, mRow ends at 6 and the next
                // header goes on row 7.
                mRow++;
                mRow++;
            }

            // ****************** Anniversaries ***********************
            if (pAnniversary)
            {
                mRow++;
                mCol = 1;

                mExcelView.addRowToColumnHeadersRange(mRow);

                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(1, 14);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "First Name");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(2, 17);
                mExcelView.setColFormat(2, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Anniversary Date");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Years");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(4, 20);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Email Address");
                mCol++;

                await loadAnniversaries(pStartDate, pEndDate);
            }
            // Option 1 passes false to setPageOrientation; any other value passes true.
            if (pSelectedViewOption == 1)
            {
                mExcelView.setPageOrientation(false);
            }
            else
            {
                mExcelView.setPageOrientation(true);
            }
            return Converter.ConvertFromExcel(mExcelView, "Birthdays & Anniversaries", description, pStartDate, pEndDate);
        }

        private async Task loadBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            string vSQL;
            string vExpr;
            string vExpression;

            // The year difference between the current date and the birth year doubles as the shift
            // that moves the birth date into the current year, e.g. born 1990-03-15 with a current
            // date in 2024 gives 34 and a shifted date of 2024-03-15.
            vExpr = "DATEPART(Year, @CurrentDate) - DATEPART(Year, Birthdate)";
            vExpression = "DATEADD(Year, " + vExpr + ", Birthdate)";

            try
            {
                // A contact matches when the shifted date, with time removed, lies within
                // @Start..@End, the year difference is over 1 (people born this year or last year
                // are left out), the contact is active and ContactID is not 1. Only the occurrence
                // in the year of @CurrentDate is compared with the range. Results come oldest
                // birth year first, then by ContactID.
                vSQL = "SELECT Firstname,Lastname,Birthdate,EmailAddress FROM " +
                    GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " +
                    "Birthdate IS NOT NULL AND " +
                    "(" + vExpr + " > 1) AND " +
                    "CONVERT(DATE, " + vExpression + ") " +
                    "BETWEEN CONVERT(DATE, @Start) AND CONVERT(DATE, @End) " +
                    "AND IsActive =" + DatabaseHandler.SQLBoolean(true) + " AND ContactID<>" + 1.ToString() +
                    " ORDER BY YEAR(Birthdate) ASC, ContactID"; //Sorted

                List<DBParam> vParams = new List<DBParam>();
                DBParam vParam = new DBParam();

                vParam = new DBParam(); vParam.Name = "@Start"; vParam.DBType = DbType.DateTime; vParam.Value = pStartDate.Date;
                vParams.Add(vParam);
                vParam = new DBParam(); vParam.Name = "@End"; vParam.DBType = DbType.DateTime; vParam.Value = pEndDate.Date;
                vParams.Add(vParam);
                vParam = new DBParam(); vParam.Name = "@CurrentDate"; vParam.DBType = DbType.DateTime; vParam.Value = Methods.GetCurrentDate();
                vParams.Add(vParam);

                DataTable vDt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(vSQL, vParams));

                mExcelView.setColFormat(2, "dd/MM/yyyy");
                foreach (DataRow vRow in vDt.Rows)
                {
                    mRow++;
                    // Column 1 joins first and last name with a space; the date is written as a
                    // dd/MM/yyyy string.
                    mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetString(vRow[0]) + ' ' + DBUtils.SQLObjectGetString(vRow[1]));
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDateTime(vRow[2]).ToString("dd/MM/yyyy"));
                    // Age is the plain year difference, so it counts this year's birthday whether
                    // or not it has passed: born 1990-11-05 shows 34 all through 2024.
                    mExcelView.setCellValue(mRow, 3, Methods.GetCurrentDate().Year - DBUtils.SQLObjectGetDateTime(vRow[2]).Year);
                    mExcelView.setCellValue(mRow, 4, DBUtils.SQLObjectGetString(vRow[3]));
                }

            }
            catch (Exception ex)
            {
                // Any failure in the query or row writing surfaces as this wrapper, with the
                // original exception kept as the inner exception.
                throw new Exception("Could not load the Birthdays", ex);
            }
        }

        private async Task loadAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            string vSQL;
            string vExpr;
            string vExpression;

            // Same year difference and current-year shift as the birthday query, applied to
            // AnniversaryDate.
            vExpr = "DATEPART(Year, @CurrentDate) - DATEPART(Year, AnniversaryDate)";

            vExpression = "DATEADD(Year, " + vExpr + ", AnniversaryDate)";

            try
            {
                // Unlike the birthday query there is no year-difference filter, so an anniversary
                // dated in the current year itself can match and shows 0 in the Years column.
                vSQL = "SELECT Firstname,Lastname,AnniversaryDate,EmailAddress FROM " +
                       GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " +
                       "AnniversaryDate IS NOT NULL AND " +
                       "CONVERT(DATE, " + vExpression + ") " +
                       "BETWEEN CONVERT(DATE, @Start) AND CONVERT(DATE, @End) " +
                       "AND IsActive =" + DatabaseHandler.SQLBoolean(true) + " AND ContactID<>" + 1.ToString() +
                       " ORDER BY YEAR(AnniversaryDate) ASC, ContactID";

                List<DBParam> vParams = new List<DBParam>();
                DBParam vParam = new DBParam();

                vParam = new DBParam(); vParam.Name = "@Start"; vParam.DBType = DbType.DateTime; vParam.Value = pStartDate.Date;
                vParams.Add(vParam);
                vParam = new DBParam(); vParam.Name = "@End"; vParam.DBType = DbType.DateTime; vParam.Value = pEndDate.Date;
                vParams.Add(vParam);
                vParam = new DBParam(); vParam.Name = "@CurrentDate"; vParam.DBType = DbType.DateTime; vParam.Value = Methods.GetCurrentDate();
                vParams.Add(vParam);

                DataTable vDt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(vSQL, vParams));

                foreach (DataRow vRow in vDt.Rows)
                {
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetString(vRow[0]) + ' ' + DBUtils.SQLObjectGetString(vRow[1]));
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDateTime(vRow[2]).ToString("dd/MM/yyyy"));
                    // Years is the current year minus the anniversary year, e.g. 2024 − 2010 = 14.
                    mExcelView.setCellValue(mRow, 3, Methods.GetCurrentDate().Year - DBUtils.SQLObjectGetDateTime(vRow[2]).Year);
                    mExcelView.setCellValue(mRow, 4, DBUtils.SQLObjectGetString(vRow[3]));
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Anniversaries", ex);
            }
        }
    }
}
