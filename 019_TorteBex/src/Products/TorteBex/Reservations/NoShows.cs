/*
 * Builds a "No Shows" report model listing no-show reservations whose arrival date falls within a
 * date range, sorted by reservation number. NoShowsReport first prepares the currency formatter
 * and the cached zero-amount text, then builds the column definitions, adds them as header
 * columns, loads rows from the database and turns each row into formatted cell strings. The
 * strings are placed by the Col indexes, which must match the order of the column list. After the
 * data, one blank spacer row and one bold totals row are added, summing guest and company
 * balances.
 */
using ClosedXML;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using ExcelNumberFormat;

using Logging;

using BelraBex;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
	//create a report giving a table of No Show reservations between certain dates
	public class NoShows
	{
		#region Members

		private const string Header = "No Shows";

		private const string FontColor = "Black";
		private const string BackColor = "Transparent";

		private const string GeneralFormat = "";
		private const string DateFormat = "dd/MM/yyyy";
		private const string DateTimeFormat = "dd/MM/yyyy HH:mm:ss";

		private const string NoAccountText = "Guest";
		private const string TotalsText = "Totals:";

		/// <summary>
		/// Turns column widths given in characters into pixels, e.g. the Guest width of 20 becomes
		/// 180 pixels.
		/// </summary>
		private const int PixelsPerCharacter = 9;

		/// <summary>
		/// One column definition; its position in the list returned by buildColumns must equal the
		/// matching Col constant, because rows are filled by those indexes.
		/// </summary>
		private sealed class ReportColumn
		{
			public string Header;
			public int Width;
			public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
			public string NumberFormat;
		}

		/// <summary>
		/// These indexes address both the per-row texts array and the columns list; Count must
		/// equal the number of entries built in buildColumns.
		/// </summary>
		private static class Col		//if columns or their order change here then make sure all references in AddReservationRows() match
		{
			public const int Folio = 0;
			public const int Arrival = 1;
			public const int Departure = 2;
			public const int Guest = 3;
			public const int Adults = 4;
			public const int Children = 5;
			public const int BookedBy = 6;
			public const int GuestBalance = 7;
			public const int CompanyBalance = 8;
			public const int UserName = 9;
			public const int BusinessSource = 10;
			public const int DateCreated = 11;
			public const int Count = 12;  //this many temp cell text objects needed to hold formatted cell text values
		}

		//format related data
		private readonly ExcelNumberFormat.NumberFormat mGeneralFormatter = new ExcelNumberFormat.NumberFormat("General");
		/// <summary>
		/// Set at the start of NoShowsReport; formatAmount depends on it, so rows can only be
		/// formatted after that setup.
		/// </summary>
		private NumberFormat mCurrencyFormatter;
		private string mZeroAmountText;

		/// <summary>
		/// Single builder shared by every helper that creates sections, columns, rows and cells.
		/// </summary>
		private readonly ReportBuilder mBuilder = new ReportBuilder();

		#endregion

		/// <summary>
		/// The setup order matters: the currency formatter and zero text must exist before
		/// addReservationRows formats balances. A loading failure is logged and rethrown, so no
		/// partial report is returned.
		/// </summary>
		public async Task<ReportModel> NoShowsReport(DateTime pStartDate, DateTime pEndDate)
		{
			List<string> description = new List<string> { "New Reservations", "A list of no show reservations arriving between the user specified dates, along with the reservation details.", "Items are arranged in ascending numerical order according to the folio number of each no show." };

			//format related data
			var currencyFormat = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);
			mCurrencyFormatter = new NumberFormat(currencyFormat);
			mZeroAmountText = mCurrencyFormatter.Format(0d, CultureInfo.InvariantCulture);

			List<ReportColumn> columns = buildColumns(currencyFormat);

			var section = mBuilder.NewSection();
			addColumns(section, columns);

			List<ReservationRow> reservations = await loadReservations(pStartDate, pEndDate);

			var cellText = ClosedXML.CreateCellTextFormatter();
			addReservationRows(section, columns, reservations, cellText);

			var report = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate, false)
			{
				DateGenerated = Methods.GetCurrentDate().ToString(DateTimeFormat),
				HideDefaultPage = false
			};

			report.AddSection(section);

			return report;
		}

		/// <summary>
		/// The order of this list defines the report's column order and must follow the Col
		/// constants.
		/// </summary>
		private List<ReportColumn> buildColumns(string pCurrencyFormat)
		{ 
			var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
			var center = ReportBuilder.XLDrawingHorizontalAlignment.center;
			var right = ReportBuilder.XLDrawingHorizontalAlignment.right;

			var cols = new List<ReportColumn> {
				newColumn("Folio", 8, left, GeneralFormat),
				newColumn("Arrival", 11, left, DateFormat),
				newColumn("Departure", 11, left, DateFormat),
				newColumn("Guest", 20, left, GeneralFormat),
				newColumn("Adults", 8, center, GeneralFormat),
				newColumn("Children", 10, center, GeneralFormat),
				newColumn("Booked By", 20, left, GeneralFormat),
				newColumn("Guest Balance", 14, right, pCurrencyFormat),
				newColumn("Company Balance", 17, right, pCurrencyFormat),
				newColumn("Username", 20, left, GeneralFormat),
				newColumn("Business Source", 13, left, DateFormat),
				newColumn("Date Created", 18, left, DateTimeFormat)
			};

			// Runs only in debug builds and checks the count alone, not that each header sits at
			// its Col index.
			System.Diagnostics.Debug.Assert(cols.Count == Col.Count);
			return cols;
		}

		private ReportColumn newColumn(string pHeader, int pWidth, ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat)
		{
			return new ReportColumn {Header = pHeader, Width = pWidth, Alignment = pAlignment, NumberFormat = pNumberFormat};
		}

		private void addColumns(ReportModel.Section pSection, List<ReportColumn> pColumns)
		{
			foreach (ReportColumn col in pColumns)
			{
				// Every header uses the same colours and fixed arguments; only the text, pixel
				// width and alignment change per column.
				var reppCol = mBuilder.NewColumn(col.Header, true, false, FontColor, BackColor, 0, 0, col.Width * PixelsPerCharacter, 1, col.Alignment, new List<int>());

				reppCol.Style.Sticky = true;

				pSection.Columns.Add(reppCol);
			}
		}

		/// <summary>
		/// One texts array is reused for every row; each reservation overwrites all twelve slots,
		/// so no value carries over between rows.
		/// </summary>
		private void addReservationRows(ReportModel.Section pSection, List<ReportColumn> pColumns, List<ReservationRow> pReservations, ClosedXML pCellText)
		{
			string[] texts = new string[Col.Count];

			//accumulated sums for totals - account balances only
			decimal guestBalance = 0;
			// Balances are summed as decimals, so rounding is not compounded; conversion to double
			// happens only when a total is formatted.
			decimal companyBalance = 0;

			foreach (var res in pReservations)
			{
				texts[Col.Folio] = formatGeneral(res.ReservationID);
				texts[Col.Arrival] = formatDate(res.DateArrival, DateFormat);
				texts[Col.Departure] = formatDate(res.DateDepart, DateFormat);
				texts[Col.Guest] = pCellText.GetCellText(res.Guest, GeneralFormat);
				texts[Col.Adults] = formatGeneral(res.Adults);
				texts[Col.Children] = formatGeneral(res.Children);
				// A missing or whitespace-only account name is shown as "Guest".
				texts[Col.BookedBy] = pCellText.GetCellText(string.IsNullOrWhiteSpace(res.Account) ? NoAccountText : res.Account, GeneralFormat);
				texts[Col.GuestBalance] = formatAmount(res.GuestBalance);
				texts[Col.CompanyBalance] = formatAmount(res.CompanyBalance);
				texts[Col.UserName] = pCellText.GetCellText(res.UserName, GeneralFormat);
				texts[Col.BusinessSource] = pCellText.GetCellText(res.BusinessSource, pColumns[Col.BusinessSource].NumberFormat);
				texts[Col.DateCreated] = formatDate(res.DateCreated, DateTimeFormat);

				pSection.Rows.Add(newRow(pColumns, texts, false));

				guestBalance += res.GuestBalance;
				companyBalance += res.CompanyBalance;
			}

			// With no reservations the section still gets the spacer row and a totals row showing
			// the zero-amount text.
			clearTexts(texts);
			pSection.Rows.Add(newRow(pColumns, texts, false));

			// Only three cells of the totals row are filled; the rest stay empty from clearTexts,
			// and the whole row is bold.
			texts[Col.BookedBy] = TotalsText;
			texts[Col.GuestBalance] = formatAmount(guestBalance);
			texts[Col.CompanyBalance] = formatAmount(companyBalance);

			pSection.Rows.Add(newRow(pColumns, texts, true));
		}

		private ReportModel.Row newRow(List<ReportColumn> pColumns, string[] pTexts, bool pBold)
		{
			var repRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.UNDEFINED, false, false, "", "", 0, 30);

			for (int ii = 0; ii < pColumns.Count; ++ii)
			{
				var col = pColumns[ii];

				// Each cell takes its alignment and number format from the column at the same
				// index, so pTexts needs at least as many entries as pColumns.
				var cell = mBuilder.NewCell(pTexts[ii], -1, ReportModel.EntityTypeEnum.UNDEFINED, pBold, false, FontColor, BackColor, 0, 1, col.Alignment, col.NumberFormat, "", false);

				repRow.Cells.Add(cell);
			}

			return repRow;
		}

		private void clearTexts(string[] pTexts)
		{
			for (int ii = 0; ii < pTexts.Length; ++ii)
			{
				pTexts[ii] = string.Empty; //for blank spacer rows, clear all column texts
			}
		}

		/// <summary>
		/// Integer counts and IDs widen to double here before General formatting.
		/// </summary>
		private string formatGeneral(double pValue)
		{
			return mGeneralFormatter.Format(pValue, CultureInfo.InvariantCulture);
		}

		private string formatDate(DateTime pDate, string pFormat)
		{
			// Truncates rather than rounds, keeping the DateTimeKind, e.g. 10:15:30.750 becomes
			// 10:15:30.
			DateTime date = new DateTime(pDate.Ticks - pDate.Ticks % TimeSpan.TicksPerSecond, pDate.Kind); //strip off sub-second values from any date

			return date.ToString(pFormat, CultureInfo.InvariantCulture);
		}

		private string formatAmount(decimal pAmount)
		{
			// Zero skips the string round-trip and reuses the text cached by NoShowsReport.
			if (pAmount == 0)
			{
				return mZeroAmountText;
			}

			// Converts decimal to double through an invariant-culture string, e.g. 12.50m becomes
			// "12.50" and then 12.5, before currency formatting.
			return mCurrencyFormatter.Format(double.Parse(pAmount.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Fields mirror the SELECT list; readReservations fills them by column ordinal 0 to 11.
		/// </summary>
		private sealed class ReservationRow
		{
			public int ReservationID;
			public DateTime DateArrival;
			public DateTime DateDepart;
			public string Guest;
			public int Adults;
			public int Children;
			public string Account;
			public decimal GuestBalance;
			public decimal CompanyBalance;
			public DateTime DateCreated;
			public string UserName;
			public string BusinessSource;
		}

		private async Task<List<ReservationRow>> loadReservations(DateTime pStartDate, DateTime pEndDate)
		{
			try
			{
				// The handler is disposed when the block ends, including when the query throws.
				using (var DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(getReservationsSql(), null);

					DB.SetCommandTimeout(0);//wait as long as it takes

					// Both bounds are inclusive on R.DateArrival; an arrival later in the day than
					// pEndDate's time of day is excluded.
					DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
					DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
					DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
					DB.AddParameter("@Blocked", DbType.Int32, (int)ReservationStatusEnum.BLOCKED, ParameterDirection.Input);

					using (var reader = await DB.ExecuteReader(true))
					{
						// The reader is disposed only after every row has been copied into the
						// list.
						return await readReservations(DB, reader);
					}
				}
			}
			catch (Exception ex)
			{
				const string begin = "The No Shows report could not load its reservations.";

				// The error is logged with the active venue and then rethrown, wrapping the
				// original exception as the inner exception.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR_LOG_REPORT, begin, ex);

				throw new Exception(begin, ex);
			}
		}

		/// <summary>
		/// Ordinals must follow the SELECT column order built in getReservationsSql; adding or
		/// reordering columns there requires matching changes here.
		/// </summary>
		private async Task<List<ReservationRow>> readReservations(IDatabase pDB, DbDataReader pReader)  //no rows -> empty List
		{
			var reservations = new List<ReservationRow>();

			while (await pReader.ReadAsync())
			{
				reservations.Add(new ReservationRow
				{
					ReservationID = await pDB.SQLGetId(pReader, 0),
					DateArrival = await pDB.SQLGetDateTime(pReader, 1),
					DateDepart = await pDB.SQLGetDateTime(pReader, 2),
					Guest = await pDB.SQLGetString(pReader, 3),
					Adults = await pDB.SQLGetZeroId(pReader, 4),
					Children = await pDB.SQLGetZeroId(pReader, 5),
					Account = await pDB.SQLGetString(pReader, 6),
					GuestBalance = await pDB.SQLGetDecimal(pReader, 7),
					CompanyBalance = await pDB.SQLGetDecimal(pReader, 8),
					DateCreated = await pDB.SQLGetDateTime(pReader, 9),
					UserName = await pDB.SQLGetString(pReader, 10),
					BusinessSource = await pDB.SQLGetString(pReader, 11)
				});
			}

			return reservations;
		}

		private string getReservationsSql()
		{
			// Contacts and accounts tables are resolved through the cache; the other tables are
			// named directly in the SQL.
			string contactsName = SdlCache.GetSharedTableName("SdContacts");
			string accountsName = SdlCache.GetSharedTableName("SdAccounts");

			// Guest is the contact's last name or an empty string; Children adds the three child
			// count columns; UserName joins last and first name with a space.
			string reservationColumns = "R.ReservationID, R.DateArrival, R.DateDepart, " + 
				"(SELECT ISNULL(C.Lastname, '') FROM " + contactsName + " C WITH (NOLOCK) WHERE C.ContactID = R.ContactID) AS Guest, " + 
				"CAST(R.Adults AS INT) AS Adults, CAST(R.Child1 + R.Child2 + R.Child3 AS INT) AS Children, " +
				"(SELECT A.Name FROM " + accountsName + " A WITH (NOLOCK) WHERE A.AccountID = R.Other_AccountID) AS Account, " + 
				"T.GuestBalance, T.CompanyBalance, R.DateCreated, " + 
				"(SELECT ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = R.UserID) AS UserName, " + 
				"F.Name AS BusinessSource ";

			// The INNER JOIN drops reservations that have no matching referral row. The OUTER
			// APPLY sums non-cancelled transactions, split by whether each transaction has an
			// AccountID.
			string dbViews = "SdReservations R WITH (NOLOCK) " +
				"INNER JOIN SdlReferals F WITH (NOLOCK) ON F.ReferalID = R.ReferalID " + 
				"OUTER APPLY (SELECT " +
					"SUM(CASE WHEN X.AccountID IS NULL THEN X.Amount END) AS GuestBalance, " +
					"SUM(CASE WHEN X.AccountID IS NOT NULL THEN X.Amount END) AS CompanyBalance " +
					"FROM SdTransactions X WITH (NOLOCK) " +
					"WHERE X.ReservationID = R.ReservationID AND X.Cancel_TransactionID IS NULL) T ";

			// Only active no-show reservations that are not in the blocked status are selected;
			// all four parameters are bound in loadReservations.
			string whereDates = "R.DateArrival >= @StartDate AND R.DateArrival <= @EndDate " +
				"AND R.NoShow = @True AND R.IsActive = @True AND R.ReservationStatusID <> @Blocked ";

			string orderBy = "R.ReservationID";

			// Each fragment ends with a space, so plain concatenation produces valid SQL.
			return "SELECT " + reservationColumns + "FROM " + dbViews + "WHERE " + whereDates + "ORDER BY " + orderBy;
		}
	}
}
