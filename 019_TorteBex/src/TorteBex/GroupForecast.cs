/*
 * Builds a one-section report of active group reservations whose stay overlaps a date range,
 * grouped by group ID with per-group and overall totals. GroupForecastReport first sets up
 * currency and cell-text formatter state in instance fields, then loads rows ordered by group and
 * reservation ID and hands them to buildSection. buildSection walks the rows once, spotting a new
 * group whenever the group ID changes from the previous row, and emits heading, column-header,
 * reservation, totals and blank rows. Every row is built in one shared text array of Col.Count
 * slots, which addSheetRow turns into cells. When the section has no columns yet, the row being
 * added defines the section's columns instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using ExcelNumberFormat;
using BelraBex;
using static TorteBex.ReportBuilder;

namespace TorteBex.Reservations {
	// Builds the group forecast report.
	public class GroupForecast {
		/// <summary>
		/// Report title passed to ReportModel; Description below is its single description line.
		/// </summary>
		private const string Header = "GroupForecast";
		private const string Description = "This report displays all group reservations where the arrival and departure "
		                                 + "date of the reservation fall on or within the dates selected and is grouped "
		                                 + "per group reservation.";
		private const string FontColor = "Black";
		/// <summary>
		/// Red, used only for the overall totals row so it stands out from per-group totals.
		/// </summary>
		private const string OverallTotalsFontColor = "#FF0000";
		private const string BackColor = "Transparent";
		private const string GeneralFormat = "General";
		private const string NoFormat = "";
		private const string DateFormat = "dd/MM/yyyy";
		private const string NoGroupNameText = "Not specified";
		private const string NoAccountText = "<Guest>";
		private const string GroupNamePrefix = "Group name: ";
		private const string TotalsText = "Totals:";
		private const string OverallTotalsText = "Overall Totals:";
		/// <summary>
		/// The group-name cell spans Folio, GroupID, GroupName and BookedBy (indexes 0 to 3).
		/// </summary>
		private const int GroupNameMergeCols = 4;
		/// <summary>
		/// Column widths are given in characters and multiplied by this, e.g. Folio 15 × 9 = 135.
		/// </summary>
		private const int PixelsPerCharacter = 9;
		/// <summary>
		/// Width used for every column when there are no reservations; it is not multiplied by
		/// PixelsPerCharacter.
		/// </summary>
		private const int UnstyledColumnWidth = 76;
		private readonly ReportBuilder mBuilder = new ReportBuilder();
		/// <summary>
		/// Cache of formatted date texts keyed by the exact DateTime, time part included; it lives
		/// as long as the instance.
		/// </summary>
		private readonly Dictionary<DateTime, string> mDateTexts = new Dictionary<DateTime, string>();
		/// <summary>
		/// Currency formatter state is set at the start of each GroupForecastReport call and must
		/// exist before any amount is formatted.
		/// </summary>
		private NumberFormat mCurrencyFormatter;
		private string mCurrencyFormat;
		private string mZeroAmountText;
		private ClosedXML mCellText;

		/// <summary>
		/// Only this style sets MergeGroupName, so it is the only style for which getMergeCols
		/// returns more than 1.
		/// </summary>
		private static readonly SheetRowStyle mGroupNameStyle = new SheetRowStyle {
			Bold = true,
			FontColor = FontColor,
			MergeGroupName = true
		};

		/// <summary>
		/// Sticky is copied onto the row so the column-header row under each group heading is
		/// marked sticky.
		/// </summary>
		private static readonly SheetRowStyle mHeaderStyle = new SheetRowStyle {
			Bold = true,
			FontColor = FontColor,
			Sticky = true
		};

		private static readonly SheetRowStyle mTotalsStyle = new SheetRowStyle {
			Bold = true,
			FontColor = FontColor
		};

		private static readonly SheetRowStyle mPlainStyle = new SheetRowStyle {
			FontColor = FontColor
		};

		private static readonly SheetRowStyle mOverallTotalsStyle = new SheetRowStyle {
			Bold = true,
			FontColor = OverallTotalsFontColor
		};

		public async Task<ReportModel> GroupForecastReport(DateTime pStartDate, DateTime pEndDate) {
			// Build currency formatting first because buildColumns and formatAmount read these
			// fields; the zero text is computed once and reused for every zero amount.
			mCurrencyFormat = ClosedXML.BuildCurrencyFormat(GarletorCache.ActiveVenue.CurrencySymbol);
			mCurrencyFormatter = new NumberFormat(mCurrencyFormat);
			mZeroAmountText = mCurrencyFormatter.Format(0.0, CultureInfo.InvariantCulture);
			List<GroupReservationRow> Reservations = await loadReservations(pStartDate, pEndDate);
			// The cell-text formatter is created after loading, but before buildSection, which
			// uses it for every text and date cell.
			mCellText = ClosedXML.CreateCellTextFormatter();
			ReportModel.Section Section = buildSection(Reservations);
			ReportModel Report = new ReportModel(Header, new List<string>(), new List<string> { Description },
				pStartDate, pEndDate, false);
			// Generation stamp uses the same day/month/year pattern as the date columns plus a
			// 24-hour time.
			Report.DateGenerated = Methods.GetCurrentDate().ToString(DateFormat + " HH:mm:ss");
			Report.HideDefaultPage = false;
			Report.AddSection(Section);
			return Report;
		}

		private ReportModel.Section buildSection(List<GroupReservationRow> pReservations) {
			// An empty result switches the columns to uniform width and left alignment.
			List<ReportColumn> Columns = buildColumns(pReservations.Count > 0);
			ReportModel.Section Section = mBuilder.NewSection();
			string[] Texts = new string[Col.Count];
			GroupTotals GroupTotals = new GroupTotals();
			GroupTotals OverallTotals = new GroupTotals();

			// The loop relies on rows arriving sorted by group ID, as the SQL ORDER BY guarantees;
			// unsorted rows would split one group into several.
			for (int Index = 0; Index < pReservations.Count; Index++) {
				GroupReservationRow Reservation = pReservations[Index];

				// A group starts at the first row or whenever the group ID differs from the
				// previous row's.
				if (Index == 0 || Reservation.GroupID != pReservations[Index - 1].GroupID) {
					// Before the first group there is nothing to close; later boundaries close the
					// previous group with its totals, a blank row, and fresh counters.
					if (Index > 0) {
						addTotalsRow(Section, Columns, Texts, TotalsText, GroupTotals, mTotalsStyle);
						addEmptyRow(Section, Columns, Texts);
						GroupTotals = new GroupTotals();
					}

					addGroupHeading(Section, Columns, Texts, orDefault(Reservation.GroupName, NoGroupNameText));
				}

				addReservationRow(Section, Columns, Texts, Reservation);
				GroupTotals.Add(Reservation);
				OverallTotals.Add(Reservation);
			}

			// Closes the last group. With no reservations this still emits a zero Totals row, a
			// blank row and zero Overall Totals.
			addTotalsRow(Section, Columns, Texts, TotalsText, GroupTotals, mTotalsStyle);
			addEmptyRow(Section, Columns, Texts);
			addTotalsRow(Section, Columns, Texts, OverallTotalsText, OverallTotals, mOverallTotalsStyle);
			return Section;
		}

		private List<ReportColumn> buildColumns(bool pIsStyled) {
			XLDrawingHorizontalAlignment LeftAlign = XLDrawingHorizontalAlignment.left;
			XLDrawingHorizontalAlignment CenterAlign = XLDrawingHorizontalAlignment.center;
			XLDrawingHorizontalAlignment RightAlign = XLDrawingHorizontalAlignment.right;

			List<ReportColumn> Columns = new List<ReportColumn> {
				newColumn("Folio", 15, LeftAlign, GeneralFormat),
				newColumn("GroupID", 8, LeftAlign, NoFormat),
				newColumn("GroupName", 20, LeftAlign, NoFormat),
				newColumn("Booked By", 20, LeftAlign, NoFormat),
				newColumn("Payment Responsibility", 16, LeftAlign, NoFormat),
				newColumn("Date Arrival", 16, LeftAlign, DateFormat),
				newColumn("Date Departure", 16, LeftAlign, DateFormat),
				newColumn("Adults", 6, CenterAlign, NoFormat),
				newColumn("Children", 7, CenterAlign, NoFormat),
				newColumn("Remarks", 16, LeftAlign, NoFormat),
				newColumn("Balance Guest", 16, RightAlign, mCurrencyFormat),
				newColumn("Balance Company", 16, RightAlign, mCurrencyFormat),
				newColumn("Total", 16, RightAlign, mCurrencyFormat)
			};

			// Styled columns keep the per-column widths and alignments set above.
			if (pIsStyled) {
				return Columns;
			}

			foreach (ReportColumn Column in Columns) {
				Column.Width = UnstyledColumnWidth;
				Column.Alignment = LeftAlign;
			}

			return Columns;
		}

		private ReportColumn newColumn(string pHeader, int pWidth, XLDrawingHorizontalAlignment pAlignment,
			string pNumberFormat) {
			return new ReportColumn {
				Header = pHeader,
				Width = pWidth * PixelsPerCharacter,
				Alignment = pAlignment,
				NumberFormat = pNumberFormat
			};
		}

		private void addGroupHeading(ReportModel.Section pSection, List<ReportColumn> pColumns, string[] pTexts,
			string pGroupName) {
			clearTexts(pTexts);
			// Only the Folio slot is filled; with mGroupNameStyle that cell spans four columns, so
			// "Group name: X" has room.
			pTexts[Col.Folio] = getCellText(GroupNamePrefix + pGroupName, pColumns[Col.Folio]);
			addSheetRow(pSection, pColumns, pTexts, mGroupNameStyle);

			// The header row repeats the column headers under each group heading.
			for (int Index = 0; Index < Col.Count; Index++) {
				pTexts[Index] = pColumns[Index].Header;
			}

			addSheetRow(pSection, pColumns, pTexts, mHeaderStyle);
		}

		private void addReservationRow(ReportModel.Section pSection, List<ReportColumn> pColumns, string[] pTexts,
			GroupReservationRow pReservation) {
			// No clearTexts here because all thirteen slots are overwritten below.
			pTexts[Col.Folio] = pReservation.ReservationID.ToString(CultureInfo.InvariantCulture);
			pTexts[Col.GroupID] = pReservation.GroupID.ToString(CultureInfo.InvariantCulture);
			// Missing group names show "Not specified"; a missing booking or paying account shows
			// "<Guest>".
			pTexts[Col.GroupName] = getCellText(orDefault(pReservation.GroupName, NoGroupNameText),
				pColumns[Col.GroupName]);
			pTexts[Col.BookedBy] = getCellText(orDefault(pReservation.BookedBy, NoAccountText),
				pColumns[Col.BookedBy]);
			pTexts[Col.PayResponsibility] = getCellText(orDefault(pReservation.PayResponsibility, NoAccountText),
				pColumns[Col.PayResponsibility]);
			pTexts[Col.Arrival] = getDateCellText(pReservation.DateArrival);
			pTexts[Col.Departure] = getDateCellText(pReservation.DateDepart);
			pTexts[Col.Adults] = pReservation.Adults.ToString(CultureInfo.InvariantCulture);
			pTexts[Col.Children] = pReservation.Children.ToString(CultureInfo.InvariantCulture);
			pTexts[Col.Remarks] = getCellText(pReservation.Remarks, pColumns[Col.Remarks]);
			pTexts[Col.BalanceGuest] = formatAmount(pReservation.BalanceGuest);
			pTexts[Col.BalanceCompany] = formatAmount(pReservation.BalanceCompany);
			pTexts[Col.Total] = formatAmount(pReservation.Total);
			addSheetRow(pSection, pColumns, pTexts, mPlainStyle);
		}

		private void addTotalsRow(ReportModel.Section pSection, List<ReportColumn> pColumns, string[] pTexts,
			string pLabel, GroupTotals pTotals, SheetRowStyle pStyle) {
			// Clearing leaves the unsummed columns (GroupID to Departure, Remarks) empty on totals
			// rows.
			clearTexts(pTexts);
			pTexts[Col.Folio] = pLabel;
			pTexts[Col.Adults] = pTotals.Adults.ToString(CultureInfo.InvariantCulture);
			pTexts[Col.Children] = pTotals.Children.ToString(CultureInfo.InvariantCulture);
			pTexts[Col.BalanceGuest] = formatAmount(pTotals.BalanceGuest);
			pTexts[Col.BalanceCompany] = formatAmount(pTotals.BalanceCompany);
			pTexts[Col.Total] = formatAmount(pTotals.Total);
			addSheetRow(pSection, pColumns, pTexts, pStyle);
		}

		private void addEmptyRow(ReportModel.Section pSection, List<ReportColumn> pColumns, string[] pTexts) {
			clearTexts(pTexts);
			addSheetRow(pSection, pColumns, pTexts, mPlainStyle);
		}

		private void addSheetRow(ReportModel.Section pSection, List<ReportColumn> pColumns, string[] pTexts,
			SheetRowStyle pStyle) {
			// The first row added to a section without columns defines the columns. With
			// reservations that is the first group-name row, so the merged first four columns
			// carry their widths; with none it is the Totals row.
			if (pSection.Columns.Count == 0) {
				addSectionColumns(pSection, pColumns, pTexts, pStyle);
				return;
			}

			ReportModel.Row Row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.Generic, false, false, "", "", 0,
				30);
			Row.Style.Sticky = pStyle.Sticky;

			// The loop steps by each cell's merge span, so a four-column merged cell at Folio is
			// followed directly by the cell for column 4, and the skipped slots are never read.
			for (int Column = 0; Column < pColumns.Count; Column += getMergeCols(Column, pStyle)) {
				Row.Cells.Add(mBuilder.NewCell(pTexts[Column], -1, ReportModel.EntityTypeEnum.Generic, pStyle.Bold,
					false, pStyle.FontColor, BackColor, 0, getMergeCols(Column, pStyle), pColumns[Column].Alignment,
					pColumns[Column].NumberFormat, "", false));
			}

			pSection.Rows.Add(Row);
		}

		private void addSectionColumns(ReportModel.Section pSection, List<ReportColumn> pColumns, string[] pTexts,
			SheetRowStyle pStyle) {
			for (int Column = 0; Column < pColumns.Count; Column += getMergeCols(Column, pStyle)) {
				int MergeCols = getMergeCols(Column, pStyle);
				List<int> Widths = new List<int>();

				// For a merged column the individual widths of each spanned column are passed,
				// e.g. Folio to BookedBy gives 135, 72, 180, 180; the single width argument is
				// that of the last spanned column.
				if (MergeCols > 1) {
					for (int MergedColumn = Column; MergedColumn < Column + MergeCols; MergedColumn++) {
						Widths.Add(pColumns[MergedColumn].Width);
					}
				}

				pSection.Columns.Add(mBuilder.NewColumn(pTexts[Column], pStyle.Bold, false, pStyle.FontColor,
					BackColor, 0, 0, pColumns[Column + MergeCols - 1].Width, MergeCols,
					pColumns[Column].Alignment, Widths));
			}
		}

		private int getMergeCols(int pCol, SheetRowStyle pStyle) {
			// Merging applies only at Folio and only under the group-name style; every other cell
			// spans one column.
			return pStyle.MergeGroupName && pCol == Col.Folio ? GroupNameMergeCols : 1;
		}

		private void clearTexts(string[] pTexts) {
			for (int Index = 0; Index < pTexts.Length; Index++) {
				pTexts[Index] = "";
			}
		}

		private string orDefault(string pText, string pDefault) {
			// Treats both null and empty strings as missing.
			return string.IsNullOrEmpty(pText) ? pDefault : pText;
		}

		private string getCellText(string pText, ReportColumn pColumn) {
			return mCellText.GetCellText(pText, pColumn.NumberFormat);
		}

		private string getDateCellText(DateTime pDate) {
			string Text;

			// Each distinct arrival or departure DateTime is formatted once; later rows with the
			// same value reuse the cached text.
			if (!mDateTexts.TryGetValue(pDate, out Text)) {
				Text = mCellText.GetCellText(pDate.ToString(), DateFormat);
				mDateTexts.Add(pDate, Text);
			}

			return Text;
		}

		private string formatAmount(decimal pAmount) {
			// Zero amounts return the text prepared in GroupForecastReport instead of formatting
			// again.
			if (pAmount == 0m) {
				return mZeroAmountText;
			}

			return mCurrencyFormatter.Format(toDouble(pAmount), CultureInfo.InvariantCulture);
		}

		private double toDouble(decimal pAmount) {
			// Converts through an invariant-culture string, e.g. 1234.50m becomes "1234.50" and
			// then 1234.5, because the number formatter takes a double.
			return double.Parse(pAmount.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		private async Task<List<GroupReservationRow>> loadReservations(DateTime pStartDate, DateTime pEndDate) {
			try {
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
					DB.CreateCommand(getReportSql());
					DB.SetCommandTimeout(0);
					DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
					DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
					// These parameters supply the literals the SQL compares against: group ID 0
					// means no group, and 0 replaces missing child counts.
					DB.AddParameter("@NoGroupID", DbType.Int32, 0, ParameterDirection.Input);
					DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
					DB.AddParameter("@NoChildren", DbType.Int16, (short)0, ParameterDirection.Input);
					List<GroupReservationRow> Reservations = new List<GroupReservationRow>();

					// Each row is read in order, and the list keeps the SQL ordering that
					// buildSection depends on.
					using (DbDataReader Reader = await DB.ExecuteReader(true)) {
						while (await Reader.ReadAsync()) {
							Reservations.Add(await readReservation(DB, Reader));
						}
					}

					return Reservations;
				}
			} catch (Exception Err) {
				string Title = "The Group Forecast report could not load its data.";
				CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SystemLog, Title, Err);
				throw new Exception(Title, Err);
			}
		}

		private async Task<GroupReservationRow> readReservation(IDatabase pDB, DbDataReader pReader) {
			// Ordinals 0 to 12 follow the SELECT column order; Adults and Children are read as
			// plain ints because the SQL casts both to INT.
			GroupReservationRow Reservation = new GroupReservationRow {
				ReservationID = await pDB.SQLGetId(pReader, 0),
				GroupID = await pDB.SQLGetId(pReader, 1),
				GroupName = await pDB.SQLGetString(pReader, 2),
				BookedBy = await pDB.SQLGetString(pReader, 3),
				PayResponsibility = await pDB.SQLGetString(pReader, 4),
				DateArrival = await pDB.SQLGetDateTime(pReader, 5),
				DateDepart = await pDB.SQLGetDateTime(pReader, 6),
				Adults = pReader.GetInt32(7),
				Children = pReader.GetInt32(8),
				Remarks = await pDB.SQLGetString(pReader, 9),
				BalanceGuest = await pDB.SQLGetDecimal(pReader, 10),
				BalanceCompany = await pDB.SQLGetDecimal(pReader, 11),
				Total = await pDB.SQLGetDecimal(pReader, 12)
			};

			return Reservation;
		}

		private string getReportSql() {
			string Accounts = GarletorCache.GetSharedTableName("SdAccounts");
			// The accounts table name comes from the shared-table lookup, and both name lookups
			// use it; a missing account yields NULL, which addReservationRow shows as "<Guest>".
			return "SELECT R.ReservationID, R.Group_ReservationID, R.GroupName, "
			     + "(SELECT A.Name FROM " + Accounts + " A WITH (NOLOCK) WHERE A.AccountID = R.Other_AccountID) "
			     + "AS BookedBy, "
			     + "(SELECT A.Name FROM " + Accounts + " A WITH (NOLOCK) WHERE A.AccountID = R.Agent_AccountID) "
			     + "AS PayResp, "
			     + "R.DateArrival, R.DateDepart, CAST(R.Adults AS INT) AS Adults, "
			     + "CAST(ISNULL(R.Child1, @NoChildren) + ISNULL(R.Child2, @NoChildren) "
			     + "+ ISNULL(R.Child3, @NoChildren) AS INT) AS Children, R.Remarks, "
			     + "R.BalanceGuest, R.BalanceCompany, R.BalanceGuest + R.BalanceCompany AS Total "
			     + "FROM SdReservations R WITH (NOLOCK) "
			     + "WHERE R.Group_ReservationID > @NoGroupID AND R.DateArrival <= @EndDate "
			     + "AND R.DateDepart >= @StartDate AND R.IsActive = @True "
			     + "ORDER BY R.Group_ReservationID, R.ReservationID";
		}

		/// <summary>
		/// Slot indexes into the shared text array and the column list; they must match the order
		/// in buildColumns, and Count must equal its thirteen entries.
		/// </summary>
		private static class Col {
			public const int Folio = 0;
			public const int GroupID = 1;
			public const int GroupName = 2;
			public const int BookedBy = 3;
			public const int PayResponsibility = 4;
			public const int Arrival = 5;
			public const int Departure = 6;
			public const int Adults = 7;
			public const int Children = 8;
			public const int Remarks = 9;
			public const int BalanceGuest = 10;
			public const int BalanceCompany = 11;
			public const int Total = 12;
			public const int Count = 13;
		}

		private sealed class GroupReservationRow {
			public int ReservationID;
			public int GroupID;
			public string GroupName;
			public string BookedBy;
			public string PayResponsibility;
			public DateTime DateArrival;
			public DateTime DateDepart;
			public int Adults;
			public int Children;
			public string Remarks;
			public decimal BalanceGuest;
			public decimal BalanceCompany;
			public decimal Total;
		}

		/// <summary>
		/// Running sums for one group or for the whole report; buildSection keeps one of each and
		/// replaces the group instance at every boundary.
		/// </summary>
		private sealed class GroupTotals {
			public int Adults;
			public int Children;
			public decimal BalanceGuest;
			public decimal BalanceCompany;
			public decimal Total;

			public void Add(GroupReservationRow pReservation) {
				Adults += pReservation.Adults;
				Children += pReservation.Children;
				BalanceGuest += pReservation.BalanceGuest;
				BalanceCompany += pReservation.BalanceCompany;
				Total += pReservation.Total;
			}
		}

		private sealed class ReportColumn {
			public string Header;
			public int Width;
			public XLDrawingHorizontalAlignment Alignment;
			public string NumberFormat;
		}

		/// <summary>
		/// Bold and FontColor apply to every cell in the row. Sticky is copied to the row, and
		/// MergeGroupName widens the Folio cell.
		/// </summary>
		private sealed class SheetRowStyle {
			public bool Bold;
			public string FontColor;
			public bool Sticky;
			public bool MergeGroupName;
		}
	}
}
