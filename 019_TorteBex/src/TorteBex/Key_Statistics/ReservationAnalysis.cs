/*
 * Builds a four-sheet spreadsheet of reservation statistics for a date range, grouped in turn by
 * booking account, business source, nationality and company source. ReservationAnalysisReport
 * stores the range and the complimentary flag, then handles each grouping in the same way. It
 * calls getData, which builds and runs one SQL query returning per-reservation bed nights, room
 * nights, amounts and bed nights for two comparison periods two years and one year earlier. It
 * then calls generateReport, which writes the header, the detail rows, a subtotal row at each
 * change of group and a grand total row. All methods share the row and column cursor, the workbook
 * wrapper and grand totals that are gathered only once, so the fields must be set before any query
 * is built.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;


namespace TorteBex.Key_Statistics
{
	/// <summary>
	/// Holds report state across calls: a workbook wrapper, a row and column write cursor, the
	/// requested range, the complimentary flag and grand totals that all four sheets reuse.
	/// </summary>
	public class ReservationAnalysis
	{
	
		/// <summary>
		/// Created in ReservationAnalysisReport; every cell, format and formula is written through
		/// it, always to whichever sheet is currently active.
		/// </summary>
		private ClosedXML mExcelView;
		/// <summary>
		/// Column cursor; a write at mCol++ leaves it on the next free column of the current row.
		/// </summary>
		private int mCol;
		/// <summary>
		/// Row cursor holding the last row written; printReportHeader resets it to 2, and each
		/// detail or total row increments it before writing.
		/// </summary>
		private int mRow;
		/// <summary>
		/// Inclusive start of the range; the day count used for capacity is (end - start).Days + 1,
		/// so 1 Jan to 31 Jan gives 31 days.
		/// </summary>
		private DateTime mStartDate;
		private DateTime mEndDate;
		/// <summary>
		/// When false, getSelectedParametersString adds a filter that excludes ReservationTypeID 1,
		/// and getData adds ReservationTypeID to the GROUP BY.
		/// </summary>
		private bool checkBoxInclCompTypes;
		/// <summary>
		/// Cleared once the grand totals have been summed. No code here sets it back to true, so a
		/// second report run on the same instance keeps the first run's totals.
		/// </summary>
		private bool mDoGrandTotals = true;
		/// <summary>
		/// These three totals are summed from the first non-empty data list. Every later sheet
		/// reuses them for its Grand Total row and as the % of Nett denominator.
		/// </summary>
		private int mGrandTotalBedNights;
		private int mGrandTotalRoomNights;
		private decimal mGrandTotalNetAmount;
		#region Report Methods
		/// <summary>
		/// Runs the four groupings in a fixed order. Each addSheet is followed by setActiveSheet
		/// with the next 1-based index, so the writes in generateReport land on the sheet just
		/// added.
		/// </summary>
		public async Task<Infrastructure.Common.Models.ReportModel> ReservationAnalysisReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<TypeStruct> pProductTypes)
		{
			this.mStartDate = pStartDate;
			this.mEndDate = pEndDate;
			this.checkBoxInclCompTypes = pComplimentary;
		
			List<string> description = new List<string>();
			string header = "Reservation Analysis";
			description.Add("This report produces a summary of reservation statistics for a user specified time period and compares the statistics to 2 previous years.");
			description.Add("Analysis is grouped by Booked By and shows number of bed nights, bed nights %, nett amount and fluctuation per booked by.");
			
			mExcelView = new ClosedXML("Booked By");

			// The data is awaited before generateReport starts, because generateReport is
			// synchronous and needs the whole list to detect group changes.
			this.generateReport(await this.getData(SuReservationAnalysisReportType.BookedBy, pProductTypes), SuReservationAnalysisReportType.BookedBy, pProductTypes);

			mExcelView.addSheet("Business Source");
			mExcelView.setActiveSheet(2);

			this.generateReport(await this.getData(SuReservationAnalysisReportType.BusinessSource, pProductTypes), SuReservationAnalysisReportType.BusinessSource, pProductTypes);

			mExcelView.addSheet("Nationality");
			mExcelView.setActiveSheet(3);

			this.generateReport(await this.getData(SuReservationAnalysisReportType.Nationality, pProductTypes), SuReservationAnalysisReportType.Nationality, pProductTypes);

			mExcelView.addSheet("Company Source");
			mExcelView.setActiveSheet(4);

			this.generateReport(await this.getData(SuReservationAnalysisReportType.CompanySource, pProductTypes), SuReservationAnalysisReportType.CompanySource, pProductTypes);

			// Re-selects the first sheet so that the workbook reaches the converter with Booked By
			// active.
			mExcelView.setActiveSheet(1);
		
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
		}
		
		/// <summary>
		/// Writes one sheet: the header, a row per reservation, a subtotal row whenever Description
		/// changes, and finally a grand total. It relies on getData ordering rows by group so that
		/// equal descriptions are adjacent.
		/// </summary>
		private void generateReport(List<ReportDetails> repInfo, SuReservationAnalysisReportType pType, List<TypeStruct> pProductTypes)
		{


			// The header is written before the null or empty checks, so an empty grouping still
			// gets a sheet with column titles.
			if (pType == SuReservationAnalysisReportType.BookedBy)
			{
				this.printReportHeader("Booked By");
			}
			else if (pType == SuReservationAnalysisReportType.BusinessSource)
			{
				this.printReportHeader("Business Source");
			}
			else if (pType == SuReservationAnalysisReportType.Nationality)
			{
				this.printReportHeader("Nationality");
			}
			else if (pType == SuReservationAnalysisReportType.CompanySource)
			{
				this.printReportHeader("Company Source");
			}


			// getData returns null for an unhandled grouping type, and that case ends here like an
			// empty list.
			if (repInfo == null) return;
			if (repInfo.Count <= 0) return;

			bool bFirst = true;
			// printReportHeader leaves mRow at 2, so this is row 3. The grand total's SUM ranges
			// for the comparison columns start here and cover every detail and subtotal row below.
			int grandTotalRow = this.mRow + 1;
			int startRow = 1;

			int maxCapacity = 0;
			int days;

			// Inclusive day count: 1 Mar to 10 Mar is 9 days apart plus 1, giving 10.
			TimeSpan ts = this.mEndDate - this.mStartDate;
			days = ts.Days + 1;

			// Capacity counts MaxPax for each selected, active accommodation product type of every
			// active, visible, 24-hour product that is not a conference room. printTotals repeats
			// this same loop.
			foreach (var product in BelraBex.SdlCache.Products)
			{
				if (product.IsActive && !product.IsHidden)
				{
					foreach (SdhProductTypeModel PT in BelraBex.SdlCache.ProductTypes.Where(PT => product.ProductTypeID == PT.ProductTypeID && pProductTypes.Exists(pPT => pPT.TypeID == PT.ProductTypeID)).ToList())
					{
						if (PT.IsActive && PT.IsAccommodation && !BelraBex.SdhProduct.IsConferenceRoom(product.ProductID) && BelraBex.SdhProduct.Is24Hours(product.ProductID))
						{
							maxCapacity = maxCapacity + PT.MaxPax;
						}
					}
				}
			}

			// Per-day capacity times days: 20 beds over 31 days gives 620, so a group with 155 bed
			// nights shows 25% in % of BN.
			maxCapacity = maxCapacity * days;

			ReportDetails lastItem = new ReportDetails();

			//calculate grand total variables. Use same totals for booked by, nationality and business sources reports
			if (this.mDoGrandTotals == true)
			{
				// The totals come from whichever sheet is the first to reach here with data,
				// normally Booked By. Because every sheet draws on the same reservations, the
				// other sheets use these values as well.
				foreach (ReportDetails i in repInfo)
				{
					this.mGrandTotalBedNights = this.mGrandTotalBedNights + i.BedNights;
					this.mGrandTotalNetAmount = this.mGrandTotalNetAmount + i.NetAmount;
					this.mGrandTotalRoomNights = this.mGrandTotalRoomNights + i.RoomNights;
				}
				this.mDoGrandTotals = false;
			}

			foreach (ReportDetails i in repInfo)
			{

				// On the first row nothing is printed and startRow is set to the row about to be
				// written (3). Later rows trigger a subtotal for the previous group when the
				// description differs, by case-sensitive string comparison.
				if (!bFirst)
				{
					if (i.Description != lastItem.Description)
						this.printTotals(ref startRow, lastItem, false, pProductTypes);
				}
				else
				{
					bFirst = false;
					startRow = this.mRow+1;
				}

				this.mRow++;
				this.mCol = 1;

				// A company source row with a null or empty name is shown as "< Guest >". Booked
				// By blanks have already been replaced with "Guest" in getData, and the other
				// groupings leave blanks as they are.
				if (pType == SuReservationAnalysisReportType.CompanySource)
				{

					this.mExcelView.setCellValue(this.mRow, this.mCol++, (string.IsNullOrEmpty(i.Description)) ? "< Guest >" : i.Description);
				}
				else
				{
					this.mExcelView.setCellValue(this.mRow, this.mCol++, i.Description);
				}

				// Columns 2 and 3 hold room and bed nights as text strings. The subtotal rows
				// later place SUM formulas over these cells.
				this.mExcelView.setCellValue(this.mRow, this.mCol++, i.RoomNights.ToString());

				this.mExcelView.setCellValue(this.mRow, this.mCol++, i.BedNights.ToString());

				
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				// The capacity is written into the formula as a literal number, not as a cell
				// reference. A zero capacity becomes a divisor of 1, so the cell then shows raw
				// bed nights as a percentage.
				this.mExcelView.setCellFormula1(this.mRow, this.mCol, "=" + i.BedNights.ToString() + "/" + ((maxCapacity <= 0) ? 1 : maxCapacity).ToString());
				

				this.mCol = this.mCol + 1;
				this.mExcelView.setColFormat(this.mCol, mExcelView.getCurrencyFormat());
				this.mExcelView.setCellValue(this.mRow, this.mCol++, i.NetAmount);
				
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				// Column 6 divides this row's Nett Amount cell (column 5) by the shared grand
				// total, or by 1 when that total is zero or negative.
				this.mExcelView.setCellFormula1(this.mRow, this.mCol, "=" + mExcelView.getCellName(this.mRow, this.mCol - 1) + "/" + ((this.mGrandTotalNetAmount <= 0) ? 1 : this.mGrandTotalNetAmount).ToString());
				

				// Six steps move the cursor from column 7 to 13, leaving blank the columns that
				// only subtotal and grand total rows fill.
				this.mCol = this.mCol + 1;
				this.mCol = this.mCol + 1;
				this.mCol = this.mCol + 1;
				this.mCol = this.mCol + 1;
				this.mCol = this.mCol + 1;
				this.mCol = this.mCol + 1;
			

				// The reservation ID and product name go in columns 13 and 14.
				this.mExcelView.setCellValue(this.mRow, this.mCol++, i.ReservationID);
               
				this.mExcelView.setCellValue(this.mRow, this.mCol++, BelraBex.SdhProduct.GetProductName(i.ProductID));

				// Kept so that printTotals can label the subtotal and read the comparison-year bed
				// nights from the group's last row.
				lastItem = i;
			}

			// Closes the last group, which no description change will trigger, then writes the
			// grand total. grandTotalRow is passed by ref but only the subtotal branch changes it.
			this.printTotals(ref startRow, lastItem, false, pProductTypes);
			this.printTotals(ref grandTotalRow, lastItem, true, pProductTypes);
		}

		/// <summary>
		/// Writes two header rows. Row 1 holds the bold group labels "BN" and "Fluctuation", and
		/// row 2 holds the column titles, while each column's format, font size, alignment and
		/// width are also set.
		/// </summary>
		private void printReportHeader(string pTypeName)
		{
			int year1 = 0;
		
			DateTime CompareDate1 = this.mStartDate;
			DateTime CompareDate2 = this.mEndDate;
			// Start date moved back two years, with the day clamped to the month length: 29 Feb
			// 2024 becomes 28 Feb 2022.
			DateTime CompareDate3 = new DateTime(CompareDate1.Year - 2, CompareDate1.Month, Math.Min(CompareDate1.Day, DateTime.DaysInMonth(CompareDate1.Year - 2, CompareDate1.Month)));
			
			this.mCol = 1;
			this.mRow = 1;
			this.mExcelView.setRowFontBold(this.mRow);
			
			this.mRow = this.mRow + 1;
			this.mExcelView.setRowFontBold(this.mRow);
			this.mExcelView.addRowToColumnHeadersRange(this.mRow);
			
			// Columns are given text format "@" here. generateReport and printTotals later
			// re-format columns 4, 5 and 6 for percentages and currency.
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 20);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, pTypeName);
			
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, "Room Nights");
			
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, "Bed Nights");
			
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, "% of BN");
			
			this.mExcelView.setColFormat(this.mCol, mExcelView.getCurrencyFormat());
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
			this.mExcelView.setColWidth(this.mCol, 12);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, "Nett Amount");
			
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, "% of Nett");
			
			// Steps up to row 1 to place the "BN" label above the two comparison-year columns,
			// then returns to row 2.
			this.mRow = this.mRow - 1;
			this.mExcelView.setCellValue(this.mRow, this.mCol, "BN");
			
			this.mRow = this.mRow + 1;
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, CompareDate3.Year.ToString());
			
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, (CompareDate3.Year + 1).ToString());
			
			this.mRow = this.mRow - 1;
			this.mExcelView.setCellValue(this.mRow, this.mCol, "Fluctuation");
			
			this.mRow = this.mRow + 1;
			this.mExcelView.setColFormatText(this.mCol);
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			year1 = CompareDate3.Year;
			// Builds a "year/yy" label from the last two characters of the following year: 2022
			// gives "2022/23". This relies on the years having four digits.
			this.mExcelView.setCellValue(this.mRow, this.mCol++, year1.ToString() + "/" + (year1 + 1).ToString().Substring(year1.ToString().Length - 2));
			
			this.mExcelView.setColFormatText(this.mCol);
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			year1 = CompareDate3.Year + 1;
			this.mExcelView.setCellValue(this.mRow, this.mCol++, year1.ToString() + "/" + (year1 + 1).ToString().Substring(year1.ToString().Length - 2));
			
			this.mExcelView.setColFormatText(this.mCol);
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			// Labels the summed column with the whole span, from two years back to the start year,
			// for example "2022-2024".
			this.mExcelView.setCellValue(this.mRow, this.mCol++, CompareDate3.Year.ToString() + "-" + CompareDate1.Year.ToString());
			
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, "Folio");
			
			this.mExcelView.setColFormat(this.mCol, "@");
			this.mExcelView.setColFontSize(this.mCol, 8);
			this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
			this.mExcelView.setColWidth(this.mCol, 10);
			this.mExcelView.setCellValue(this.mRow, this.mCol++, "Product");

            // Merges the row-1 label cells across columns 9–10 ("Fluctuation") and 7–8 ("BN") and
            // centres them.
            this.mExcelView.mergeAndAlign(1, 9, 1, 10, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            this.mExcelView.mergeAndAlign(1, 7, 1, 8, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

        }

		/// <summary>
		/// Builds a single SELECT over SdReservations aliased y, one row per reservation. Its
		/// columns are read by position: ID, product, group name, bed nights, three amounts, two
		/// comparison-year bed-night totals and room nights. Returns null for an unhandled grouping
		/// type.
		/// </summary>
		private async Task<List<ReportDetails>> getData(SuReservationAnalysisReportType pType, List <TypeStruct> pProductTypes)
		{
			int maxDays = 0;
			int maxDaysInMonth = 0;
			List<ReportDetails> data = new List<ReportDetails>();
			ReportDetails reportData;
			PreviousBedNightDetails year;

			DateTime thisShit1 = this.mStartDate;
			DateTime thisShit2 = this.mEndDate;
			// Both ends of the range are moved back two years with the same day clamp as the
			// header, giving the first comparison window.
			maxDays = DateTime.DaysInMonth(thisShit1.Year - 2, thisShit1.Month);
			DateTime compareStart = new DateTime(thisShit1.Year - 2, thisShit1.Month, (maxDays < thisShit1.Day) ? maxDays : thisShit1.Day);
			maxDays = DateTime.DaysInMonth(thisShit2.Year - 2, thisShit2.Month);
			DateTime compareEnd = new DateTime(thisShit2.Year - 2, thisShit2.Month, (maxDays < thisShit2.Day) ? maxDays : thisShit2.Day);

			decimal curTransAmount;
			decimal curTransAmountAcc;
			decimal curTransAmountConf;
			// Each of these correlated subqueries gives the group name for the current row y.
			// Table names are resolved through GetSharedTableName, and nationality uses the first
			// contact row's country.
			string sqlNationality = "(SELECT " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = y.ContactID and " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL))";
			string sqlBusSource = "(SELECT SdlReferals.Name FROM SdlReferals WITH (NOLOCK) WHERE SdlReferals.ReferalID = y.ReferalID AND y.ReferalID IS NOT NULL)";
			string sqlBookedBy = "(SELECT " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = y.Other_AccountID)";

			string sqlCompanySource = "(SELECT " + BelraBex.SdlCache.GetSharedTableName("SdlCompanySources") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SdlCompanySources") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdlCompanySources") + ".CompanySourceID = (SELECT " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".CompanySourceID FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts")+ " WHERE " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID= y.Other_AccountID))";
			string sql = "SELECT " +
            "y.ReservationID," +
            "y.ProductID";
			// The group name is always the third selected column (index 2). Adding a column before
			// it would shift every index used in the mapping loop below.
			if (pType == SuReservationAnalysisReportType.CompanySource)
			{
            sql = sql +","+ sqlCompanySource+ " AS CompanySource"; 
			}
			else if (pType == SuReservationAnalysisReportType.Nationality)
			{
				sql = sql + "," + sqlNationality + " AS Nationality" ;
			}
			else if (pType == SuReservationAnalysisReportType.BusinessSource)
			{
			sql = sql + "," + sqlBusSource +" AS BusinessSource" ;
			}
			else if (pType == SuReservationAnalysisReportType.BookedBy)
			{
			sql = sql +","+ sqlBookedBy + " AS BookedBy" ;
			}
			else

			{
				return null;
			}
			// Bed nights are persons (adults plus three child counts) times the nights inside the
			// range, chosen by overlap. For example, with a range of 1–10 Jan and 2 guests
			// arriving 8 Jan and leaving 15 Jan, the third branch applies and gives 2 × (DATEDIFF
			// 2 + 1) = 6.
			sql = sql + ",CASE WHEN ((@startDate <= y.DateArrival) AND (@endDate >= y.DateDepart)) THEN "+
			"SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * DATEDIFF(DAY, y.DateArrival, y.DateDepart)) "+
			"ELSE "+
			"CASE WHEN ((@startDate > y.DateArrival) AND (@endDate < y.DateDepart)) THEN "+
			"SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * (DATEDIFF(DAY, @startDate, @endDate) + 1)) "+
			"ELSE "+
			"CASE WHEN (@startDate <= y.DateArrival) THEN "+
			"SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * (DATEDIFF(DAY, y.DateArrival, @endDate) + 1)) "+
			"ELSE "+
			"CASE WHEN (@endDate >= y.DateArrival) THEN "+
			"SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * DATEDIFF(DAY, @startDate, y.DateDepart)) "+
			"ELSE SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * DATEDIFF(DAY, y.DateArrival, y.DateDepart)) " +
			"end " +
			"end " +
			"end " +
			"end AS BedNights";
			// Accom sums this reservation's uncancelled transactions on products of
			// ProductTypeType 0. The full amount counts when the stay overlaps the range or when
			// the reservation ID appears as any reservation's Group_ReservationID; otherwise the
			// transaction adds 0.
			sql = sql + ",(" +
			"SELECT SUM(transAmount) " +
			"FROM (SELECT "+ "CASE WHEN((y.DateDepart >= @startDate) AND (y.DateArrival <= @endDate)) " +
            "THEN SdTrans.Amount " + 
            " WHEN(SdTrans.ReservationID in (SELECT R.Group_ReservationID FROM SdReservations R)) THEN SdTrans.Amount ELSE 0 end " +
            " AS transAmount " +
			"FROM SdTransactions AS SdTrans WHERE SdTrans.Cancel_TransactionID IS NULL AND ProductID IS NOT NULL AND ProductID IN(SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = " +0.ToString() + ")) AND SdTrans.ReservationID = y.ReservationID) AS innerTrans) AS Accom";
			// Conf sums uncancelled transactions on products of ProductTypeType 2, counting only
			// those whose DateEffective falls inside the range.
			sql = sql + ",(" +
			"SELECT SUM(transAmount) " +
			"FROM (SELECT "+ "CASE WHEN((SdTrans.DateEffective >= @startDate) AND (SdTrans.DateEffective <= @endDate)) " +
			"THEN SdTrans.Amount " + "ELSE 0 end AS transAmount" +
			" FROM SdTransactions AS SdTrans WHERE SdTrans.Cancel_TransactionID IS NULL AND ProductID IS NOT NULL AND ProductID IN(SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeType = " + 2.ToString() + ")) AND SdTrans.ReservationID = y.ReservationID) AS innerTrans) AS Conf";
			// Comm sums uncancelled transactions with ExpenseTypeID 2 whose DateEffective is
			// inside the range, with no product filter. The mapping loop adds all three amounts
			// into NetAmount.
			sql = sql + ",(" +
			"SELECT SUM(transAmount) " +
			"FROM (SELECT "+ "CASE WHEN((SdTrans.DateEffective >= @startDate) AND (SdTrans.DateEffective <= @endDate)) " +
			"THEN SdTrans.Amount " + "ELSE 0 end AS transAmount" +
			" FROM SdTransactions AS SdTrans WITH (NOLOCK) WHERE SdTrans.Cancel_TransactionID IS NULL AND SdTrans.ExpenseTypeID=" + 2.ToString() + " AND SdTrans.ReservationID = y.ReservationID) AS innerTrans) AS Comm";
			// Applies the same four-way bed-night formula to every reservation in the first
			// comparison window, grouped per reservation and then summed. Because the subquery is
			// correlated to y's group, each detail row carries the whole group's total for that
			// year.
			sql = sql +
			",(" +
			"SELECT SUM(BedNights1) AS TotalBedNights1 " +
			"FROM (SELECT " +
			"CASE WHEN ((@compareYear1Start <= Year1Res.DateArrival) AND (@compareYear1End >= Year1Res.DateDepart))" +
			" THEN (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * DATEDIFF(DAY, Year1Res.DateArrival, Year1Res.DateDepart)))" +
			" ELSE CASE WHEN ((@compareYear1Start > Year1Res.DateArrival) AND (@compareYear1End < Year1Res.DateDepart))" +
			" THEN (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * (DATEDIFF(DAY, @compareYear1Start, @compareYear1End) + 1)))" +
			" ELSE CASE WHEN (@compareYear1Start <= Year1Res.DateArrival)" +
			" THEN (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * (DATEDIFF(DAY, Year1Res.DateArrival, @compareYear1End) + 1)))" +
			" ELSE CASE WHEN (@compareYear1End >= Year1Res.DateArrival)" +
			" THEN (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * DATEDIFF(DAY, @compareYear1Start, Year1Res.DateDepart)))" +
			" ELSE (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * DATEDIFF(DAY, Year1Res.DateArrival, Year1Res.DateDepart)))" +
			" end end end end AS BedNights1" +
			" FROM SdReservations AS Year1Res WITH (NOLOCK)" +
			" WHERE ((Year1Res.DateDepart > @compareYear1Start) AND (Year1Res.DateArrival <= @compareYear1End))" +
			" AND (Year1Res.IsConference = 0)" +
			" AND (Year1Res.IsActive = 1) " +
			"AND (Year1Res.ReservationStatusID <> "+ 5.ToString() +") AND (Year1Res.IsConfRoom = 0)";
			// Ties comparison reservations to the current row's group. Company Source and Booked
			// By both match on Other_AccountID, with two NULLs equal via -1, while Nationality and
			// Business Source compare resolved names.
			if (pType == SuReservationAnalysisReportType.CompanySource)
			{
			  sql = sql + "AND (ISNULL(y.Other_AccountID, -1) = ISNULL(Year1Res.Other_AccountID, -1))"; 
			}
			else if (pType == SuReservationAnalysisReportType.Nationality)
			{
			  sql = sql + " AND (SELECT " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = Year1Res.ContactID and " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL)) = " + sqlNationality; 
			}
			else if (pType == SuReservationAnalysisReportType.BusinessSource)
			{
			  sql = sql + " AND (SELECT SdlReferals.Name FROM SdlReferals WITH (NOLOCK) WHERE SdlReferals.ReferalID = Year1Res.ReferalID AND Year1Res.ReferalID IS NOT NULL) = " + sqlBusSource;
			}
			else if (pType == SuReservationAnalysisReportType.BookedBy)
			{
			  sql = sql + "AND (ISNULL(y.Other_AccountID, -1) = ISNULL(Year1Res.Other_AccountID, -1))";
			}
			// The comparison periods use the same product and complimentary filters as the main
			// query.
			sql = sql + this.getSelectedParametersString("Year1Res",pProductTypes);
			// The inner GROUP BY yields one value per reservation, and the outer SUM returns NULL
			// when nothing matches.
			sql = sql +" GROUP BY Year1Res.ReservationID,Year1Res.DateArrival, Year1Res.DateDepart) AS Sub1) AS Year1";
			// Second comparison window, one year after the first, built the same way with its own
			// parameters.
			sql = sql + ",(" +
			"SELECT SUM(BedNights2) AS TotalBedNights2 " +
			"FROM " +
			"(SELECT " +
			"CASE WHEN ((@compareYear2Start <= Year2Res.DateArrival) AND (@compareYear2End >= Year2Res.DateDepart))" +
			" THEN (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * DATEDIFF(DAY, Year2Res.DateArrival, Year2Res.DateDepart)))" +
			" ELSE CASE WHEN ((@compareYear2Start > Year2Res.DateArrival) AND (@compareYear2End < Year2Res.DateDepart))" +
			" THEN (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * (DATEDIFF(DAY, @compareYear2Start, @compareYear2End) + 1)))" +
			" ELSE CASE WHEN (@compareYear2Start <= Year2Res.DateArrival)" +
			" THEN (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * (DATEDIFF(DAY, Year2Res.DateArrival, @compareYear2End) + 1)))" +
			" ELSE CASE WHEN (@compareYear2End >= Year2Res.DateArrival)" +
			" THEN (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * DATEDIFF(DAY, @compareYear2Start, Year2Res.DateDepart)))" +
			" ELSE (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * DATEDIFF(DAY, Year2Res.DateArrival, Year2Res.DateDepart)))" +
			" end end end end AS BedNights2" +
			" FROM SdReservations AS Year2Res WITH (NOLOCK)" +
			" WHERE ((Year2Res.DateDepart > @compareYear2Start) AND (Year2Res.DateArrival <= @compareYear2End))" +
			" AND (Year2Res.IsConference = 0)" +
			" AND (Year2Res.IsActive = 1) " +
			"AND (Year2Res.ReservationStatusID <> "+ 5.ToString()+") AND (Year2Res.IsConfRoom = 0)";
			if (pType == SuReservationAnalysisReportType.CompanySource)
			{
			  sql = sql + "AND (ISNULL(y.Other_AccountID, -1) = ISNULL(Year2Res.Other_AccountID, -1))"; 
			}
			else if (pType == SuReservationAnalysisReportType.Nationality)
			{
			  sql = sql + " AND (SELECT " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT TOP 1 " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = Year2Res.ContactID and " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL)) = " + sqlNationality; 
			}
			else if (pType == SuReservationAnalysisReportType.BusinessSource)
			{
			  sql = sql + " AND (SELECT SdlReferals.Name FROM SdlReferals WITH (NOLOCK) WHERE SdlReferals.ReferalID = Year2Res.ReferalID AND Year2Res.ReferalID IS NOT NULL) = " + sqlBusSource;
			}
			else if (pType == SuReservationAnalysisReportType.BookedBy)
			{
			  sql = sql + "AND (ISNULL(y.Other_AccountID, -1) = ISNULL(Year2Res.Other_AccountID, -1))";
			}
			sql = sql + this.getSelectedParametersString("Year2Res", pProductTypes);
			sql = sql + " GROUP BY Year2Res.ReservationID,Year2Res.DateArrival, Year2Res.DateDepart) AS Sub1) AS Year2";
			// Room nights use the same overlap cases as bed nights without the persons factor, so
			// the example above gives 3.
			sql = sql + ",CASE WHEN ((@startDate <= y.DateArrival) AND (@endDate >= y.DateDepart)) THEN " +
			"DATEDIFF(DAY, y.DateArrival, y.DateDepart) " +
			"ELSE " +
			"CASE WHEN ((@startDate > y.DateArrival) AND (@endDate < y.DateDepart)) THEN " +
			"(DATEDIFF(DAY, @startDate, @endDate) + 1) " +
			"ELSE " +
			"CASE WHEN (@startDate <= y.DateArrival) THEN " +
			"(DATEDIFF(DAY, y.DateArrival, @endDate) + 1) " +
			"ELSE " +
			"CASE WHEN (@endDate >= y.DateArrival) THEN " +
			"DATEDIFF(DAY, @startDate, y.DateDepart) " +
			"ELSE " +
			"DATEDIFF(DAY, y.DateArrival, y.DateDepart) " +
			"end " +
			"end " +
			"end " +
			"end AS RoomNights";
			// Main filter: stays that overlap the range (departing after the start and arriving on
			// or before the end), active, not a conference, no-show or temporary record, in the
			// active venue, and not ReservationStatusID 5.
			sql = sql + " FROM SdReservations AS y WITH (NOLOCK) WHERE " +
			"((y.DateDepart > @startDate) AND (y.DateArrival <= @endDate)) " +
			"AND y." + "IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
			" AND y.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + 
			" AND y.IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
			" AND y.Conf_ReservationID IS NULL" +
			" AND y.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + 
			" AND y.TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
			" AND y.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID.ToString() +
			" AND y.ReservationStatusID <> " + 5.ToString();
			sql = sql + this.getSelectedParametersString("y", pProductTypes);
			// Grouping per reservation and ordering by the group alias keeps rows of one group
			// adjacent, which generateReport depends on for its subtotal breaks.
			sql = sql + " GROUP BY y.ReservationID, y.ProductID, y.DateArrival, y.DateDepart,";
			if (pType == SuReservationAnalysisReportType.CompanySource)
			{
				sql = sql + " y.Other_AccountID" + ((checkBoxInclCompTypes == true) ? "" : ", y.ReservationTypeID") + " ORDER BY CompanySource";
			}
			else if (pType == SuReservationAnalysisReportType.Nationality)
			{
				sql = sql + " y.ContactID" + ((checkBoxInclCompTypes == true) ? "" : ", y.ReservationTypeID") + " ORDER BY Nationality";
			}
			else if (pType == SuReservationAnalysisReportType.BusinessSource)
			{
				sql = sql + " y.ReferalID" + ((checkBoxInclCompTypes == true) ? "" : ", y.ReservationTypeID") + " ORDER BY BusinessSource";
			}
			else if (pType == SuReservationAnalysisReportType.BookedBy)
			{
				sql = sql + " y.Other_AccountID" + ((checkBoxInclCompTypes == true) ? "" : ", y.ReservationTypeID") + " ORDER BY BookedBy";
			}
			// Flattens any line breaks and tabs into spaces so that the query is one line.
			sql = sql.Replace("\n", " ");
			sql = sql.Replace("\t", " ");
			sql = sql.Replace("\r", " ");

			#region SQL Execution


			try
			{
				DBParam param;
				List<DBParam> parameters = new List<DBParam>();

				param = new DBParam();
				param.Name = "@startDate";
				param.DBType = DbType.DateTime;
				param.Value = thisShit1;
				parameters.Add(param);

				param = new DBParam();
				param.Name = "@endDate";
				param.DBType = DbType.DateTime;
				param.Value = thisShit2;
				parameters.Add(param);

				// compareStart is already clamped, so this clamp leaves the first window's dates
				// unchanged.
				maxDays = DateTime.DaysInMonth(compareStart.Year, compareStart.Month);
				maxDaysInMonth = (maxDays < compareStart.Day) ? maxDays : compareStart.Day;
				param = new DBParam();
				param.Name = "@compareYear1Start";
				param.DBType = DbType.DateTime;
				param.Value = new DateTime(compareStart.Year, compareStart.Month, maxDaysInMonth);
				parameters.Add(param);

				maxDays = DateTime.DaysInMonth(compareEnd.Year, compareEnd.Month);
				maxDaysInMonth = (maxDays < compareEnd.Day) ? maxDays : compareEnd.Day;
				param = new DBParam();
				param.Name = "@compareYear1End";
				param.DBType = DbType.DateTime;
				param.Value = new DateTime(compareEnd.Year, compareEnd.Month, maxDaysInMonth);
				parameters.Add(param);

				// The second window is the first moved forward one year with the day clamped
				// again; a start of 29 Feb 2024 gives 28 Feb 2022, then 28 Feb 2023.
				maxDays = DateTime.DaysInMonth(compareStart.Year + 1, compareStart.Month);
				maxDaysInMonth = (maxDays < compareStart.Day) ? maxDays : compareStart.Day;
				param = new DBParam();
				param.Name = "@compareYear2Start";
				param.DBType = DbType.DateTime;
				param.Value = new DateTime(compareStart.Year + 1, compareStart.Month, maxDaysInMonth);
				parameters.Add(param);

				maxDays = DateTime.DaysInMonth(compareEnd.Year + 1, compareEnd.Month);
				maxDaysInMonth = (maxDays < compareEnd.Day) ? maxDays : compareEnd.Day;
				param = new DBParam();
				param.Name = "@compareYear2End";
				param.DBType = DbType.DateTime;
				param.Value = new DateTime(compareEnd.Year + 1, compareEnd.Month, maxDaysInMonth);
				parameters.Add(param);

				// Each result row is mapped by position: 0 ID, 1 product, 2 group, 3 bed nights,
				// 4–6 amounts, 7–8 comparison years, 9 room nights.
				DataSet ds = await HelperClass.GetDataSet2(sql, parameters);

				foreach (DataRow dr in HelperClass.GetDataSetTable(ds).Rows)
				{
					reportData = new ReportDetails();
					reportData.ReservationID = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
					reportData.ProductID = BelraBex.DBUtils.SQLObjectGetId(dr[1]);
					reportData.Description = BelraBex.DBUtils.SQLObjectGetString(dr[2]);
					// Only the Booked By grouping turns a blank name into "Guest"; this happens
					// after SQL ordering, so it does not move rows.
					if (pType == SuReservationAnalysisReportType.BookedBy && reportData.Description.Trim() == "")
					{
						reportData.Description = "Guest";
					}

					// A -1 from SQLObjectGetId maps to 0 bed nights, and any other value is
					// converted directly.
					reportData.BedNights = (BelraBex.DBUtils.SQLObjectGetId(dr[3]) == -1) ? 0 : Convert.ToInt32(dr[3]);
					curTransAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[4]);
					curTransAmountAcc = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
					curTransAmountConf = BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]);
					reportData.NetAmount = (curTransAmount + curTransAmountAcc + curTransAmountConf);
					reportData.PreviousYearsBedNights = new List<PreviousBedNightDetails>();
					year = new PreviousBedNightDetails();
					// Index 0 is the year two back and index 1 the year one back; printTotals
					// reads the list by these positions.
					year.Year = compareStart.Year;
					year.BedNights = (BelraBex.DBUtils.SQLObjectGetId(dr[7]) == -1) ? 0 : Convert.ToInt32(dr[7]);
					reportData.PreviousYearsBedNights.Add(year);
					year = new PreviousBedNightDetails();
					year.Year = compareStart.Year + 1;
					year.BedNights = (BelraBex.DBUtils.SQLObjectGetId(dr[8]) == -1) ? 0 : Convert.ToInt32(dr[8]);
					reportData.PreviousYearsBedNights.Add(year);
					reportData.RoomNights = (BelraBex.DBUtils.SQLObjectGetId(dr[9]) == -1) ? 0 : Convert.ToInt32(dr[9]);
					data.Add(reportData);
				}
			}
			catch (Exception e)
			{
				// Rethrows with the same message, keeping the original exception as the inner
				// exception.
				throw new Exception(e.Message,e);
			}
			#endregion


			return data;
		}

		/// <summary>
		/// Returns a SQL fragment that starts with " AND", restricting the given alias to selected
		/// products and, when the flag is off, to non-complimentary reservation types.
		/// </summary>
		private string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes)
		{
			string paramStr = "";
			if (pProductTypes.Count > 0)
			{
				foreach (var Prod in BelraBex.SdlCache.Products)
				{
					if (Prod.IsActive)
					{
						if ((BelraBex.SdhProduct.IsAccommodation(Prod.ProductID) || BelraBex.SdhProduct.IsConference(Prod.ProductID)))
						{
							// When no selected type matches, Find yields a default TypeStruct
							// whose TypeID is not above zero, so that product is skipped.
							if (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
							{
								paramStr = paramStr + pTableAlias + ".ProductID = " + Prod.ProductID.ToString() + " OR ";
							}
						}
					}
				}
			}

			if (!string.IsNullOrEmpty(paramStr.Trim()))
			{
				// Removes the trailing " OR ": "y.ProductID = 5 OR y.ProductID = 9 OR " becomes "
				// AND (y.ProductID = 5 OR y.ProductID = 9)".
				paramStr = paramStr.Substring(0, paramStr.Length - 4);
				paramStr = " AND (" + paramStr + ")";
			}
			else
			{
				// With no qualifying products, the fragment matches only rows that have no
				// product.
				paramStr = " AND " + pTableAlias + ".ProductID IS NULL";
			}

			if (!checkBoxInclCompTypes)
			{
				paramStr = paramStr + " AND " + pTableAlias + ".ReservationTypeID <>" + 1.ToString();
			}

			return paramStr;
		}

		/// <summary>
		/// Writes one bold total row. A subtotal puts SUM formulas over startRow..mRow-1 in columns
		/// 2–6 and then moves startRow below itself. The grand total writes the stored totals
		/// instead, and both kinds fill the comparison and fluctuation columns 7–11.
		/// </summary>
		private void printTotals(ref int startRow, ReportDetails R, bool pIsGrandTotal, List<TypeStruct> pProductTypes)
		{
			int maxCapacity = 0;
			int days;
			string fluct = "";
			TimeSpan ts = this.mEndDate - this.mStartDate;
			days = ts.Days + 1;
			foreach (var product in BelraBex.SdlCache.Products)
			{
				if (product.IsActive && !product.IsHidden)
				{
					foreach (SdhProductTypeModel PT in BelraBex.SdlCache.ProductTypes.Where(PT => product.ProductTypeID == PT.ProductTypeID && pProductTypes.Exists(pPT => pPT.TypeID == PT.ProductTypeID)).ToList())
					{
						if (PT.IsActive && PT.IsAccommodation && !BelraBex.SdhProduct.IsConferenceRoom(product.ProductID) && BelraBex.SdhProduct.Is24Hours(product.ProductID))
						{
							maxCapacity = maxCapacity + PT.MaxPax;
						}
					}
				}
			}

			// Same capacity as in generateReport, recomputed here for the grand total's % of BN.
			maxCapacity = maxCapacity * days;
			fluct = "";
			this.mRow++;
			this.mCol = 1;
			this.mExcelView.setRowFontBold(this.mRow);
			
			if (pIsGrandTotal)
			{
				this.mExcelView.setCellValue(this.mRow, this.mCol++, "Grand Total");
			}
			else
			{
				this.mExcelView.setCellValue(this.mRow, this.mCol++, R.Description);
			}

			if (pIsGrandTotal == true)
			{
				this.mExcelView.setCellValue(this.mRow, this.mCol, this.mGrandTotalRoomNights);
				this.mCol = this.mCol + 1;

				this.mExcelView.setCellValue(this.mRow, this.mCol, this.mGrandTotalBedNights);
                this.mCol = this.mCol + 1;
			
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				this.mExcelView.setCellFormula1(this.mRow, this.mCol, "=" + this.mGrandTotalBedNights.ToString() + "/" + ((maxCapacity <= 0) ? 1 : maxCapacity).ToString());
				this.mCol = this.mCol + 1;

				this.mExcelView.setColFormat(this.mCol, mExcelView.getCurrencyFormat());
				this.mExcelView.setCellValue(this.mRow, this.mCol, this.mGrandTotalNetAmount);
				this.mCol = this.mCol + 1;

				this.mExcelView.setColFormat(this.mCol, "0.00%");
				this.mExcelView.setCellFormula1(this.mRow, this.mCol, "=" + mExcelView.getCellName(this.mRow, this.mCol - 1) + "/" + ((this.mGrandTotalNetAmount <= 0) ? 1 : this.mGrandTotalNetAmount).ToString());
				this.mCol = this.mCol + 1;
			}
			else
			{
				// The subtotal's SUM covers columns 2–6 of the group's detail rows, including the
				// two percentage columns, whose per-row shares add up.
				this.mExcelView.setCellSumFormula(this.mRow, this.mCol, startRow, this.mCol, this.mRow - 1, this.mCol,0);
				this.mCol = this.mCol + 1;

				this.mExcelView.setCellSumFormula(this.mRow, this.mCol, startRow, this.mCol, this.mRow - 1, this.mCol,0);
				this.mCol = this.mCol + 1;
			
				this.mExcelView.setCellSumFormula(this.mRow, this.mCol, startRow, this.mCol, this.mRow - 1, this.mCol,0);
				this.mCol = this.mCol + 1;

				this.mExcelView.setCellSumFormula(this.mRow, this.mCol, startRow, this.mCol, this.mRow - 1, this.mCol,0);
				this.mCol = this.mCol + 1;

				this.mExcelView.setCellSumFormula(this.mRow, this.mCol, startRow, this.mCol, this.mRow - 1, this.mCol,0);
				this.mCol = this.mCol + 1;

				// The next group's detail rows start directly after this subtotal.
				startRow = this.mRow + 1;
			}

			if (!pIsGrandTotal)
			{
				// Every detail row of a group carries the same correlated comparison totals, so
				// taking them from the last row gives the group's values.
				this.mExcelView.setCellValue(this.mRow, this.mCol, R.PreviousYearsBedNights[0].BedNights);
				this.mCol = this.mCol + 1;
			
				this.mExcelView.setCellValue(this.mRow, this.mCol, R.PreviousYearsBedNights[1].BedNights);
				this.mCol = this.mCol + 1;
			
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				fluct = mExcelView.getCellName(this.mRow, this.mCol - 2);
				// Growth between the two comparison years, (col8 - col7) / col7: 100 then 120
				// gives 20%. A col7 of 0 or less falls back to dividing by col8, or by 1 if that
				// is also 0 or less.
				this.mExcelView.setCellFormulaR1C1(this.mRow, this.mCol, "=(+" + mExcelView.getCellName(this.mRow, this.mCol - 1) + "-" + fluct + ")/IF(" + fluct + "<=0,IF(" + mExcelView.getCellName(this.mRow, this.mCol - 1) + "<=0,1," + mExcelView.getCellName(this.mRow, this.mCol - 1) + ")," + fluct + ")");
				this.mCol = this.mCol + 1;
				
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				fluct = mExcelView.getCellName(this.mRow, this.mCol - 2);
				// Growth from one year back to now, (col3 - col8) / col8: 120 then 150 gives 25%,
				// with the same fallback divisors using col3.
				this.mExcelView.setCellFormulaR1C1(this.mRow, this.mCol, "=(+" + mExcelView.getCellName(this.mRow, this.mCol - 7) + "-" + fluct + ")/IF(" + fluct + "<=0,IF(" + mExcelView.getCellName(this.mRow, this.mCol - 7) + "<=0,1," + mExcelView.getCellName(this.mRow, this.mCol - 7) + ")," + fluct + ")");
				this.mCol = this.mCol + 1;
				
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				// Adds the two growth figures: 20% + 25% gives 45%.
				this.mExcelView.setCellFormulaR1C1(this.mRow, this.mCol, "=" + mExcelView.getCellName(this.mRow, this.mCol - 2) + "+" + mExcelView.getCellName(this.mRow, this.mCol - 1));
				this.mCol = this.mCol + 1;
			}
			else
			{
				// The grand total's comparison columns SUM from row 3 down. Detail rows leave
				// these columns blank, so only the subtotal values add up.
				this.mExcelView.setCellSumFormula(this.mRow, this.mCol, startRow, this.mCol, this.mRow - 1, this.mCol, 0);
				this.mCol = this.mCol + 1;
				
				this.mExcelView.setCellSumFormula(this.mRow, this.mCol, startRow, this.mCol, this.mRow - 1, this.mCol,0);
				this.mCol = this.mCol + 1;
				
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				fluct = mExcelView.getCellName(this.mRow, this.mCol - 2);
				this.mExcelView.setCellFormulaR1C1(this.mRow, this.mCol, "=(+" + mExcelView.getCellName(this.mRow, this.mCol - 1) + "-" + fluct + ")/IF(" + fluct + "<=0,IF(" + mExcelView.getCellName(this.mRow, this.mCol - 1) + "<=0,1," + mExcelView.getCellName(this.mRow, this.mCol - 1) + ")," + fluct + ")");
				this.mCol = this.mCol + 1;
				
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				fluct = mExcelView.getCellName(this.mRow, this.mCol - 2);
				this.mExcelView.setCellFormulaR1C1(this.mRow, this.mCol, "=(+" + mExcelView.getCellName(this.mRow, this.mCol - 7) + "-" + fluct + ")/IF(" + fluct + "<=0,IF(" + mExcelView.getCellName(this.mRow, this.mCol - 7) + "<=0,1," + mExcelView.getCellName(this.mRow, this.mCol - 7) + ")," + fluct + ")");
				this.mCol = this.mCol + 1;
				
				this.mExcelView.setColFormat(this.mCol, "0.00%");
				this.mExcelView.setCellFormulaR1C1(this.mRow, this.mCol, "=" + mExcelView.getCellName(this.mRow, this.mCol - 2) + "+" + mExcelView.getCellName(this.mRow, this.mCol - 1)); 
				this.mCol = this.mCol + 1;
			}
		}
		#endregion

	}
}
