/*
 * Builds a one-section report that lists every application security entry in
 * SdlCache.AppSecurities and shows whether a given user holds it. GetEmployeeReport sets the
 * title, description and timestamp and defines four columns through the shared ReportBuilder.
 * getReportDate then supplies the rows, adding cells in the same order as those columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.ReportModel;
using Infrastructure.Common.Utilities;

namespace TorteBex.Other
{
    public class EmployeeSettingsReport
    {

        /// <summary>
        /// One builder instance serves both methods, so the section, columns, rows and cells all
        /// come from it.
        /// </summary>
        private ReportBuilder mBuilder;

        public EmployeeSettingsReport()
        {

            mBuilder = new ReportBuilder();
        }


        public ReportModel GetEmployeeReport(int pUserID, List<int> pSecurities)
        {
            // Report info 
            List<string> description = new List<string>();
            description.Add("Security settings for employee : " + SdlUser.UserDisplayName(pUserID));
            DateTime CurrentDate = Methods.GetCurrentDate();
            // The start and end dates passed to ReportModel are both the generation moment, and
            // DateGenerated holds that same instant as day/month/year text with 24-hour time.
            ReportModel report = new ReportModel( "Employee Security", new List<string>(), description, CurrentDate, CurrentDate, false) { DateGenerated = CurrentDate.ToString("dd/MM/yyyy HH:mm:ss") };


            // Security settings section 
            ReportModel.Section section = mBuilder.NewSection();
            // Columns go in as Allow, S-ID, Name, Description, and getReportDate adds each row's
            // cells in that same order; changing one order without the other puts values under the
            // wrong headings.
            section.Columns.Add(mBuilder.NewColumn("Allow", true, false, "", "", 0, 0, 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("S-ID", true, false, "", "", 0, 0, 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("Name", true, false, "", "", 0, 0, 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));
            section.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null));

            section.Rows.AddRange(getReportDate(pUserID, pSecurities));

            report.AddSection(section);

            return report;
        }

        /// <summary>
        /// Returns one row per cached security, in cache order, however many IDs the user holds; an
        /// empty pSecurities marks every row "No".
        /// </summary>
        private List<ReportModel.Row> getReportDate(int pUserID, List<int> pSecurities)
        {
            List<ReportModel.Row> lReport = new List<ReportModel.Row>();
            string isPermissions = "";

            HashSet<int> lUserPermissionList = new HashSet<int>();

            // Only positive IDs are kept and the set drops duplicates, e.g. [5, 0, -1, 5] becomes
            // {5}, so security 5 shows "Yes" and every other shows "No".
            foreach (var lSecurity in pSecurities) 
            { 
                if (lSecurity > 0)
                {
                    lUserPermissionList.Add(lSecurity);
                }
            }

            foreach (var row in BelraBex.SdlCache.AppSecurities)
            {
                Row r = mBuilder.NewRow(-1, EntityTypeEnum.Unknown, false, false, "", "", 0, 30);
               
                // Rows come only from the cache, so an ID the user holds that is not in
                // AppSecurities never appears in the report.
                if (lUserPermissionList.Contains(row.mAppSecuretyID))
                {
                    isPermissions = "Yes";
                }
                else
                {
                    isPermissions = "No";
                }

                r.Cells.Add(mBuilder.NewCell(isPermissions.ToString(), -1, EntityTypeEnum.Unknown, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                r.Cells.Add(mBuilder.NewCell(row.mAppSecuretyID.ToString(), -1, EntityTypeEnum.Unknown, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                r.Cells.Add(mBuilder.NewCell(row.mName.ToString(), -1, EntityTypeEnum.Unknown, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                r.Cells.Add(mBuilder.NewCell(row.mDescription.ToString(), -1, EntityTypeEnum.Unknown, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));

                lReport.Add(r);
            }

            return lReport;
        }

    }
}
