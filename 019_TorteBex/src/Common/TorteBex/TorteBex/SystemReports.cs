/*
 * Produces the employee activity log report. EmployeeActivityLogReport stores the date range,
 * turns the resource id text into a number and fetches activities from SdlActivityLog. More than
 * 300000 results come back as an empty report marked Oversize. Otherwise BuildReport sets up five
 * sticky columns and getRows fills them, grouping activities by category with a header row before
 * each group. The date range fields are shared instance state, so BuildReport relies on
 * EmployeeActivityLogReport having set them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;
using BelraBex;
using System.Data.SqlClient;
using System.Data;
using Logging;

namespace TorteBex.SystemReports
{
	public class EmployeeActivityLog
	{
		/// <summary>
		/// Static, yet the constructor replaces it on each new instance, so every instance uses the
		/// builder created most recently.
		/// </summary>
		public static ReportBuilder mBuilder = new ReportBuilder();
		int mCol;
		int mRow;
		DateTime mStartDate;
		DateTime mEndDate;
		/// <summary>
		/// Upper bound passed to Truncate for the Description cell in getRows.
		/// </summary>
		int mMaxLength = 32766;

        public EmployeeActivityLog()
        {
            mBuilder = new ReportBuilder();
        }

		public async Task<ReportModel> EmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate, string pResID, int pSelectedCategory, bool pSearchDates, int pUserID, string pTableName)
        {
			mStartDate = pStartDate;
			mEndDate = pEndDate;

			// Stays -1 when pResID is null, empty, not an integer or out of Int32 range, because
			// the conversion exception is swallowed; e.g. "12" gives 12, "abc" gives -1.
			int resID = -1;
			try
			{
				if (!string.IsNullOrEmpty(pResID))
					resID = Convert.ToInt32(pResID);
			}
			catch
			{
				resID = -1;
			}

            List<ActivityDetails> activities = await SdlActivityLog.GetActivities(pStartDate, pEndDate, resID, pTableName, pSearchDates, pSelectedCategory, pUserID);

			// When the report is oversize, an empty report flagged as oversize is returned instead of the rows.
			if (activities.Count > 300000)
			{
				// This model has no description and no section, only the title, dates, generation
				// time and the Oversize flag.
				ReportModel _jsonReportModel = new ReportModel("Employee Activity Log", new List<string>(), null, mStartDate, mEndDate, false);
				_jsonReportModel.DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");
				_jsonReportModel.Oversize = true;
				return _jsonReportModel;
			}
			else
			{
				return BuildReport(activities);
			}
        }

		public ReportModel BuildReport(List<ActivityDetails> pActivities)
		{
			List<string> reportDescription = new List<string>();
			reportDescription.Add("Generates a log of all active employee(s) activities for user specified dates.");
			reportDescription.Add("Log is divided into the categories: Reservation, System, Transaction, Conference & Stock.");

			// Uses whatever dates the last EmployeeActivityLogReport call stored on this instance,
			// or default DateTime values if BuildReport is called first.
			ReportModel _jsonReportModel = new ReportModel("Employee Activity Log", new List<string>(), reportDescription, mStartDate, mEndDate, false);
			_jsonReportModel.DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");
			ReportModel.Section _section = mBuilder.NewSection();

			// Column order must match the order in which getRows adds cells to each activity row:
			// user, date, reference, category, description.
			List<ReportModel.Column> _colList = new List<ReportModel.Column>();
			ReportModel.Column _column = mBuilder.NewColumn("Username", true, false, "", "", 0, 0, 150);
			_column.Style.Sticky = true;
			_colList.Add(_column);

			_column = mBuilder.NewColumn("Activity Date", true, false, "", "", 0, 0, 150);
			_column.Style.Sticky = true;
			_colList.Add(_column);

			_column = mBuilder.NewColumn("Reference", true, false, "", "", 0, 0, 150);
			_column.Style.Sticky = true;
			_colList.Add(_column);

			_column = mBuilder.NewColumn("Category", true, false, "", "", 0, 0, 200);
			_column.Style.Sticky = true;
			_colList.Add(_column);

			_column = mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 1000);
			_column.Style.Sticky = true;
			_colList.Add(_column);
			_section.Columns.AddRange(_colList);

			_section.Rows.AddRange(getRows(pActivities));

			_jsonReportModel.AddSection(_section);

			return _jsonReportModel;
		}

		public List<ReportModel.Row> getRows(List<ActivityDetails> pActivities)
		{
			List<ReportModel.Row> rows = new List<ReportModel.Row>();
			// Sorting puts each category's activities together, ordered by UserID inside it;
			// OrderBy is stable, so ties keep fetch order. E.g. categories 3,1,3 become 1,3,3.
			List<ActivityDetails> activitiesLog = pActivities.OrderBy(A => A.Category).ThenBy(A => A.UserID).ToList();

			ReportModel.Row currentRow;
			int previousCategory = -1;
			string categoryName = "";
			foreach (ActivityDetails activity in activitiesLog)
			{
				// A change of category starts a group with a one-cell header row holding the
				// category name, so 1,3,3 yields a Reservation header, one row, a Transaction
				// header, then two rows.
				if (previousCategory == -1 || previousCategory != activity.Category)
				{
					previousCategory = activity.Category;
					categoryName = getCategoryName(activity.Category);
					currentRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
					currentRow.Cells.Add(mBuilder.NewCell(categoryName, -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
					rows.Add(currentRow);
				}

				if (previousCategory < 0 && activity.Category > 0)
					continue;

				//Only drawing the activity rows, if the category is as expected
				if (activity.Category == previousCategory)
				{
					currentRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);

					currentRow.Cells.Add(mBuilder.NewCell(activity.UserName, -1, ReportModel.EntityTypeEnum.None, false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
					// The date is written as text in dd/MM/yyyy HH:mm:ss and given the same number
					// format.
					currentRow.Cells.Add(mBuilder.NewCell(activity.ActionDate.ToString("dd/MM/yyyy HH:mm:ss"), -1, ReportModel.EntityTypeEnum.None, false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd/MM/yyyy HH:mm:ss"));
					// Tags of zero or less leave the Reference cell blank.
					currentRow.Cells.Add(mBuilder.NewCell(activity.Tag <= 0 ? "" : activity.Tag.ToString(), -1, ReportModel.EntityTypeEnum.None, false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
					// The group's name appears in every activity row as well as in its header row.
					currentRow.Cells.Add(mBuilder.NewCell(categoryName, -1, ReportModel.EntityTypeEnum.None, false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

					string description = activity.Description.Truncate(mMaxLength);
					currentRow.Cells.Add(mBuilder.NewCell(description, -1, ReportModel.EntityTypeEnum.None, false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

					rows.Add(currentRow);
				}
			}
			return rows;
		}

		private string getCategoryName(int pCategoryID)
		{
			// Only ids 1 to 18 have names; any other id, such as 0 or a negative, gives Unknown,
			// and since grouping is by id, two different unmapped ids each get their own Unknown
			// header row.
			switch (pCategoryID)
			{
				case 6:
					return "POS";
				case 1:
					return "Reservation";
				case 2:
					return "System";
				case 3:
					return "Transaction";
				case 4:
					return "Contact";
				case 7:
					return "Conference";
				case 8:
					return "Stock";
				case 5:
					return "Invoice";
				case 9:
					return "Rates";
				case 10:
					return "Accounts";
				case 11:
					return "Reviews";
				case 12:
					return "Housekeeping";
				case 13:
					return "Automated Correspondence";
				case 14:
					return "Custom Documents";
				case 15:
					return "Products";
				case 16:
					return "Automated Reports";
				case 17:
					return "SMS";
				case 18:
					return "Auto Payments";
				default:
					return "Unknown";
			}
		}
	}
}
