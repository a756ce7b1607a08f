/*
 * Builds grouped reservation reports for the active venue and returns each one as a ReportModel.
 * Each public report method records a title and description lines. It fetches reservation rows in
 * one SQL batch through fetchReservationData, splits them into groups and passes each group to
 * printReservationRows. That method lays out header rows, data rows and a subtotal in the
 * in-memory grid mSheet and adds to the running grand totals. printGrandTotal then appends the
 * grand total rows, and buildReport turns the grid into one section. mStartDate and mEndDate must
 * be set before any query, and no state is reset between calls.
 */
using ClosedXML;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Microsoft.CSharp.RuntimeBinder;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    public class ReservationBy
    {
        const Int32 CustomRateNameID = 1;

        const string FontColor = "Black";
        const string BackColor = "Transparent";
        /// <summary>
        /// Column widths are given in characters and multiplied by this in addColumn, so a width of
        /// 10 becomes 90 pixels.
        /// </summary>
        const double PixelsPerCharacter = 9;
        /// <summary>
        /// Number of grid columns a group name cell spans. getMergeCols applies it only to column 0
        /// of rows flagged MergeGroupName, so the name covers Room Code, Room Description and Room
        /// Type.
        /// </summary>
        const int GroupNameMergeCols = 3;
        /// <summary>
        /// Distance from the label column (Guest Email) to the grand total charges cell. Counting
        /// label+1 Adult, +2 Child, +3 Rate, +4 Package Total and +5 Accom, the value lands under
        /// Accom.
        /// </summary>
        const int GrandChargesOffset = 5;

        /// <summary>
        /// Excel number format strings stored per column. put hands them to the cell text formatter
        /// or to ExcelNumberFormat, so they must parse as valid formats or formatNumber throws.
        /// </summary>
        const string GeneralFormat = "General";
        const string TextFormat = "@";
        const string WholeNumberFormat = "0";
        const string DateFormat = "dd/MM/yyyy";

        /// <summary>
        /// Header that marks the label column. printReportHeader looks up its index into mLabelCol,
        /// and the Total and Grand Total rows start writing there, so renaming this column must go
        /// through this constant.
        /// </summary>
        const string GuestEmailHeader = "Guest Email";

        /// <summary>
        /// Layout of one grid column: header text, width in pixels after addColumn's scaling,
        /// horizontal alignment, and the number format used both for cell text and by the report
        /// builder.
        /// </summary>
        class SheetColumn
        {
            public string Header;
            public int Width;
            public ReportBuilder.XLDrawingHorizontalAlignment Alignment;
            public string NumberFormat;
        }

        /// <summary>
        /// One grid row. Texts holds one already formatted string per column, never null after
        /// newBlankRow. Sticky marks header rows, and MergeGroupName makes column 0 span
        /// GroupNameMergeCols columns.
        /// </summary>
        class SheetRow
        {
            public string[] Texts;
            public bool Bold;
            public bool Sticky;
            public bool MergeGroupName;
        }

        /// <summary>
        /// Builder that creates the section, columns, rows and cells in buildSection and its
        /// helpers.
        /// </summary>
        private readonly ReportBuilder mBuilder = new ReportBuilder();
        /// <summary>
        /// Formatter that turns raw text into display text for a given number format; its results
        /// are cached in mCellTexts.
        /// </summary>
        private readonly ClosedXML mCellText = ClosedXML.CreateCellTextFormatter();

        /// <summary>
        /// Null until printReportHeader builds it for the first printed group. newSheetRow, put and
        /// the section builders all index it, so none of them may run before a group has been
        /// printed.
        /// </summary>
        private List<SheetColumn> mColumns;
        /// <summary>
        /// Grid rows by index. Positions never filled stay null and are emitted as blank rows by
        /// buildSection.
        /// </summary>
        private readonly List<SheetRow> mSheet = new List<SheetRow>();
        /// <summary>
        /// Index of the Guest Email column, where the subtotal and grand total rows place their
        /// labels.
        /// </summary>
        private int mLabelCol;
        /// <summary>
        /// Index of the next grid row to write; each group and the grand total advance it.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Cache keyed by (number format, text), so repeated values such as room types or user
        /// names go through the formatter only once.
        /// </summary>
        private readonly Dictionary<(string, string), string> mCellTexts = new Dictionary<(string, string), string>();
        /// <summary>
        /// Parsed number formats keyed by their format string, so each format is parsed and
        /// validated only once.
        /// </summary>
        private readonly Dictionary<string, ExcelNumberFormat.NumberFormat> mNumberFormats = new Dictionary<string, ExcelNumberFormat.NumberFormat>();

        /// <summary>
        /// Report title passed to ReportModel in buildReport.
        /// </summary>
        private string header;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Selected report kind. whereString, buildColumns and printReservationRows read it to
        /// split the guest name and add the contact column for BookedBy, add the Voucher column,
        /// and relabel the phone columns for ReservationList.
        /// </summary>
        private WebReportName mReportName;

        /// <summary>
        /// Running grand totals. printReservationRows adds each group's subtotals here, and
        /// printGrandTotal prints them after the last group.
        /// </summary>
        private decimal mTotalPackage;
        private decimal mTotalPackageExtras;
        private decimal mTotalAccom;
        private decimal mTotalConf;
        private decimal mTotalCharges;
        private decimal mTotalPayments;
        private decimal mTotalExpenses;
        private decimal mTotalRefund;
        private decimal mTotalLevies;
        private decimal mTotalCommissions;
        private decimal mTotalBeds;
        private decimal mTotalRooms;
        private int mTotalAdults;
        private int mTotalChildren;

        private Int32 mReservationStatus = -1;

        private struct myComboBoxItem
        {
            public Int32 mID;
            public string mDesc;
            public bool mIsAcc;

            public override string ToString()
            {
                return mDesc.Trim();
            }
        }

        /// <summary>
        /// Report kinds; this class only compares them for equality against mReportName.
        /// </summary>
        enum WebReportName
        {
            ReservationType = 0,
            BusinessSource = 1,
            BookedBy = 2,
            PayResponsibility = 3,
            PayPercentage = 4,
            Rate = 5,
            Employee = 6,
            Nationality = 7,
            UserDefined = 8,
            ReservationStatuses = 9,
            Room = 10,
            RoomType = 11,
            ReservationList = 12,
            ProvinceState = 13,
            ReservationReason = 14,
            Voucher = 15,
            OwnWebsite = 16
        }

        /// <summary>
        /// Description lines handed to ReportModel. Each report method appends its title line and
        /// three explanatory lines.
        /// </summary>
        List<string> description = new List<string>();

		/// <summary>
		/// Groups reservations by user: the creating user or the responsible user, chosen by
		/// pCreatedEmployee. A specific pEmployee (not -1) prints one group named after that user.
		/// With -1 it fetches all matching reservations once, buckets them by user ID and prints a
		/// group for each cached user that has rows, in SdlCache.Users order.
		/// </summary>
		public async Task<ReportModel> ReservationByEmployeeReport(DateTime pStartDate,  DateTime pEndDate, Int32 pEmployee, bool pCreatedEmployee, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.Employee;

			header = "Reservation By Employee";
			description.Add("Reservation By Employee");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			// This column is compared with @SelectedID and also used as the ORDER BY, so rows
			// arrive sorted by user and then by ReservationID.
			string employeeColName = pCreatedEmployee ? "SdReservations.UserID" : "SdReservations.Responsible_UserID";

			// The filter compares the chosen user column with @SelectedID, and the single group is
			// labelled with that user's display name.
			if (pEmployee != -1)
                await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND " + employeeColName + " = @SelectedID", employeeColName, BelraBex.SdlUser.UserDisplayName(pEmployee), selectedID(pEmployee));
            else
            {
                // Set here because fetchReservationData is called directly and commonParams reads
                // these fields for the date parameters. In the other branch
                // printReservationListData sets them itself.
                mStartDate = pStartDate;
                mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                DataTable data = await fetchReservationData(pReservationByStruct, "", employeeColName);
                if (data.Rows != null && data.Rows.Count > 0)
                {
                    // Result column name of the ORDER BY column, which whereString appends to the
                    // SELECT list so the key can be read back by name.
                    string keyCol = pCreatedEmployee ? "UserID" : "Responsible_UserID";
                    var rowsByKey = new Dictionary<int, List<DataRow>>();
                    int colIdx = data.Columns.IndexOf(keyCol);
                    foreach (DataRow row in data.Rows)
                    {
                        // Buckets rows by the ID read through DBUtils.SQLObjectGetId. Rows keep
                        // their query order inside each bucket, which is by key and then
                        // ReservationID.
                        int k = DBUtils.SQLObjectGetId(row[colIdx]);
                        if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                        rowsByKey[k].Add(row);
                    }

                    // Iterating the cache rather than the buckets fixes the group order. Buckets
                    // whose ID matches no cached user are not printed, nor are users with an empty
                    // display name, and neither adds to the grand totals.
                    foreach (SdlUserModel employee in SdlCache.Users)
                    {
                        if (rowsByKey.TryGetValue(employee.UserID, out List<DataRow> rows))
                        {
                            string employeeName = SdlUser.UserDisplayName(employee.UserID);
                            if (!string.IsNullOrEmpty(employeeName)) printReservationRows(rows, employeeName, pReservationByStruct);
                        }
                    }
                }
            }

			// Runs after every group so the grand totals cover all of them; it prints nothing when
			// the summed totals are zero.
			printGrandTotal();
			return buildReport(pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByBookedByReport(DateTime pStartDate,  DateTime pEndDate, Int32 pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, bool pGuest, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.BookedBy;

			header = "Reservation By Booked By";
			description.Add("Reservation By Booked By");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			mStartDate = pStartDate;
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

            string accountFilterSQLStr;
            List<DBParam> accountFilterParams = new List<DBParam>();
            if (pBookedBy > 0)
            {
                accountFilterSQLStr = " AND SdReservations.Other_AccountID = @SelectedID";
                accountFilterParams = selectedID(pBookedBy);
            }
            else if (pAll)
                accountFilterSQLStr = "";
            else
            {
                // The conditions are joined with OR, and the staff condition is added
                // unconditionally. Example: pGuest and pCompany set with pAccount clear gives "
                // AND (Other_AccountID IS NULL OR type = @Staff OR (type not @Patron, not @Staff
                // and not null))".
                List<string> txts = new List<string>();
                if (pGuest) txts.Add("SdReservations.Other_AccountID IS NULL");
                txts.Add("acct_bookedby.AccountTypeID = @Staff");
                if (pAccount) txts.Add("acct_bookedby.AccountTypeID = @Patron");
                if (pCompany) txts.Add("(acct_bookedby.AccountTypeID <> @Patron AND acct_bookedby.AccountTypeID <> @Staff AND acct_bookedby.AccountTypeID IS NOT NULL)");

                accountFilterSQLStr = txts.Count > 0 ? " AND (" + string.Join(" OR ", txts) + ")" : " AND 1=0";

                // These type parameters are referenced only by the conditions built in this
                // branch.
                accountFilterParams.Add(param("@Staff", DbType.Int32, 7));
                accountFilterParams.Add(param("@Patron", DbType.Int32, 2));
            }

            // Sorted by Other_AccountID, then ReservationID; the appended column is read back as
            // "Other_AccountID" below.
            DataTable tb = await fetchReservationData(pReservationByStruct, accountFilterSQLStr, "SdReservations.Other_AccountID", accountFilterParams);
            if (tb.Rows != null && tb.Rows.Count > 0)
            {
                var accountsById = new Dictionary<int, AccountsStruct>();
                var rowsByAccountID = new Dictionary<int, List<DataRow>>();
                int accColIdx = tb.Columns.IndexOf("Other_AccountID");
                foreach (DataRow row in tb.Rows)
                {
                    int k = DBUtils.SQLObjectGetId(row[accColIdx]);
                    if (!rowsByAccountID.ContainsKey(k)) rowsByAccountID[k] = new List<DataRow>();
                    rowsByAccountID[k].Add(row);
                }

                // Lookup by account ID for processBookedByGroup; a later duplicate ID in the cache
                // overwrites an earlier one.
                foreach (AccountsStruct acc in SdlCache.Accounts)
                {
                    accountsById[acc.mAccountID] = acc;
                }

                // The -1 bucket is handed over first as the guest group, so it prints before any
                // account group.
                if (rowsByAccountID.TryGetValue(-1, out List<DataRow> guestRows))
                    processBookedByGroup(-1, guestRows, pBookedBy, pAll, pGuest, pAccount, pCompany, pReservationByStruct, accountsById);

                // Account groups follow the order of SdlCache.Accounts; processBookedByGroup
                // decides whether each one is printed.
                foreach (AccountsStruct acc in SdlCache.Accounts)
                {
                    if (rowsByAccountID.TryGetValue(acc.mAccountID, out List<DataRow> accRows))
                        processBookedByGroup(acc.mAccountID, accRows, pBookedBy, pAll, pGuest, pAccount, pCompany, pReservationByStruct, accountsById);
                }
            }

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by ReferalID. A specific pBusSource prints one group named after
		/// that referral. The value -1 prints one group per cached referral that has rows, in cache
		/// order.
		/// </summary>
		public async Task<ReportModel> ReservationByBusinessSourceReport(DateTime pStartDate,  DateTime pEndDate, Int32 pBusSource, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.BusinessSource;

			header = "Reservation By Business Source";
			description.Add("Reservation By Business Source");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			if (pBusSource != -1)
			{
				// A referral ID that is not in the cache prints nothing for the selection.
				SdlReferalModel sdlReferral = SdlCache.Referals.Find(r=> r.ReferalID == pBusSource);
                if (sdlReferral != null) await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReferalID = @SelectedID", "SdReservations.ReferalID", sdlReferral.Name, selectedID(pBusSource));
			}
			else
			{
                mStartDate = pStartDate;
                mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                // With an empty filter, every reservation passing the date and status rules is
                // fetched. Only rows whose ReferalID matches a cached referral end up in a group.
                DataTable data = await fetchReservationData(pReservationByStruct, "", "SdReservations.ReferalID");

                if (data.Rows != null && data.Rows.Count > 0)
                {
                    var rowsByKey = new Dictionary<int, List<DataRow>>();
                    int colIdx = data.Columns.IndexOf("ReferalID");
                    foreach (DataRow row in data.Rows)
                    {
                        int k = DBUtils.SQLObjectGetId(row[colIdx]);
                        if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                        rowsByKey[k].Add(row);
                    }

                    foreach (SdlReferalModel referral in SdlCache.Referals)
                    {
                        if (rowsByKey.TryGetValue(referral.ReferalID, out List<DataRow> rows))
                            printReservationRows(rows, referral.Name, pReservationByStruct);
                    }
                }              
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by MarketCategoryID and uses the venue's configurable
		/// ReservationText1 as the title. Only active market categories are used, both for a single
		/// selection and for the all-categories grouping. When the cache list is null nothing is
		/// fetched, and only the grand total step runs.
		/// </summary>
		public async Task<ReportModel> ReservationByResText1Report(DateTime pStartDate,  DateTime pEndDate, Int32 pResText1, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.UserDefined;

			header = string.Format("Reservation By {0}", SdlCache.ActiveVenue.ReservationText1);
			description.Add("Reservation By " + SdlCache.ActiveVenue.ReservationText1);

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			if (SdlCache.MarketCategories != null)
			{
				if (pResText1 != -1)
				{
					SdlMarketCategoryModel selectedMktCat = SdlCache.MarketCategories.Find(m=> m.MarketCategoryID == pResText1 && m.IsActive);

                    if (selectedMktCat != null) await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.MarketCategoryID = @SelectedID", "SdReservations.MarketCategoryID", selectedMktCat.Name, selectedID(pResText1));
				}
				else
				{
                    mStartDate = pStartDate;
                    mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                    DataTable data = await fetchReservationData(pReservationByStruct, "", "SdReservations.MarketCategoryID");
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var rowsByKey = new Dictionary<int, List<DataRow>>();
                        int colIdx = data.Columns.IndexOf("MarketCategoryID");
                        foreach (DataRow row in data.Rows)
                        {
                            int k = DBUtils.SQLObjectGetId(row[colIdx]);
                            if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                            rowsByKey[k].Add(row);
                        }

                        foreach (SdlMarketCategoryModel marketCategory in SdlCache.MarketCategories)
                        {
                            if (marketCategory.IsActive && rowsByKey.TryGetValue(marketCategory.MarketCategoryID, out List<DataRow> rows))
                                printReservationRows(rows, marketCategory.Name, pReservationByStruct);
                        }
                    }
				}
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by the guest contact's CountryID. The all-countries branch adds
		/// gc.CountryID IS NOT NULL, so contacts without a country are not fetched, and groups
		/// appear in SdlCache.Countries order.
		/// </summary>
		public async Task<ReportModel> ReservationByNationalityReport(DateTime pStartDate,  DateTime pEndDate, Int32 pNationality, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.Nationality;

			header = "Reservation By Nationality";
			description.Add("Reservation By Nationality");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

            if (SdlCache.Countries != null)
            {
				if (pNationality != -1)
                {
					SdlCountryModel selectedCountry = SdlCache.Countries.Find(c=> c.ID == pNationality);
                    if (selectedCountry != null) await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND gc.CountryID = @SelectedID", "gc.CountryID", selectedCountry.Name, selectedID(pNationality));
                }
				else
                {
                    mStartDate = pStartDate;
                    mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                    DataTable data = await fetchReservationData(pReservationByStruct, " AND gc.CountryID IS NOT NULL", "gc.CountryID");
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var rowsByKey = new Dictionary<int, List<DataRow>>();
                        int colIdx = data.Columns.IndexOf("CountryID");
                        foreach (DataRow row in data.Rows)
                        {
                            int k = DBUtils.SQLObjectGetId(row[colIdx]);
                            if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                            rowsByKey[k].Add(row);
                        }

                        for (int i = 0; i < SdlCache.Countries.Count; i++)
                        {
                            if (rowsByKey.TryGetValue(SdlCache.Countries[i].ID, out List<DataRow> rows))
                                printReservationRows(rows, SdlCache.Countries[i].Name, pReservationByStruct);
                        }
                    }
				}               
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by the paying account (Agent_AccountID). Only active cached accounts
		/// go into the lookup, so processPayRespGroup drops groups for inactive accounts. The guest
		/// group appears only with pAll.
		/// </summary>
		public async Task<ReportModel> ReservationByPayResponsibilityReport(DateTime pStartDate,  DateTime pEndDate, Int32 pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.PayResponsibility;

			header = "Reservation By Pay Responsibility";
			description.Add("Reservation By Pay Responsibility");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			mStartDate = pStartDate;
			mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

            // ContainsKey keeps the first active entry when the cache holds the same ID twice.
            Dictionary<int, AccountsStruct> payRespLookup = new Dictionary<int, AccountsStruct>();
            foreach (AccountsStruct acc in SdlCache.Accounts)
            {
                if (acc.mIsActive && !payRespLookup.ContainsKey(acc.mAccountID)) payRespLookup[acc.mAccountID] = acc;
            }

            // The filter applies only for a positive pBookedBy. @SelectedID is sent in every case
            // and goes unused by the SQL when the filter string is empty.
            string payRespFilterSQLStr = pBookedBy > 0 ? " AND SdReservations.Agent_AccountID = @SelectedID" : "";
            DataTable tb = await fetchReservationData(pReservationByStruct, payRespFilterSQLStr, "SdReservations.Agent_AccountID", selectedID(pBookedBy));

            if (tb.Rows != null && tb.Rows.Count > 0)
            {
                var rowsByAgentID = new Dictionary<int, List<DataRow>>();
                int agentColIdx = tb.Columns.IndexOf("Agent_AccountID");
                foreach (DataRow row in tb.Rows)
                {
                    int k = DBUtils.SQLObjectGetId(row[agentColIdx]);
                    if (!rowsByAgentID.ContainsKey(k)) rowsByAgentID[k] = new List<DataRow>();
                    rowsByAgentID[k].Add(row);
                }

                if (rowsByAgentID.TryGetValue(-1, out List<DataRow> guestRows))
                    processPayRespGroup(-1, guestRows, pBookedBy, pAll, pAccount, pCompany, pReservationByStruct, payRespLookup);

                foreach (AccountsStruct acc in SdlCache.Accounts)
                {
                    if (rowsByAgentID.TryGetValue(acc.mAccountID, out List<DataRow> accRows))
                        processPayRespGroup(acc.mAccountID, accRows, pBookedBy, pAll, pAccount, pCompany, pReservationByStruct, payRespLookup);
                }
            }

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by the guest's postal province text within one country. Nothing is
		/// printed unless pCountry names a cached country that has divisions. With pProvince set to
		/// -1, it groups by each division of that country in division order, matching the stored
		/// province text to the division name exactly.
		/// </summary>
		public async Task<ReportModel> ReservationByProvinceReport(DateTime pStartDate,  DateTime pEndDate, Int32 pCountry, Int32 pProvince, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.ProvinceState;

			header = "Reservation By Province/State";
			description.Add("Reservation By Province/State");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

            SdlCountryModel selectedCountry = SdlCache.Countries.Find(c=> c.ID == pCountry);
            if (selectedCountry != null && selectedCountry.HasDivisions)
			{
				if (pProvince != -1)
				{
					SdlDivisionModel selectedDivision = selectedCountry.Divisions.Find(d=> d.ID == pProvince);
                    if (selectedDivision != null)
                    {
                        List<DBParam> provinceSelectedID = selectedID(selectedCountry.ID);
                        // The province text goes through sqlTextValue: it is trimmed, straight
                        // apostrophes become ’, and an empty name is sent as "?".
                        provinceSelectedID.Add(param("@Province", DbType.String, sqlTextValue(selectedDivision.Name, false)));
                        await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND gc.AddressPostalProv IS NOT NULL AND gc.AddressPostalProv = @Province AND gc.AddressPostalCntryID = @SelectedID", "gc.AddressPostalProv", selectedDivision.Name, provinceSelectedID);
                    }
				}
				else
				{
                    mStartDate = pStartDate;
                    mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                    DataTable data = await fetchReservationData(pReservationByStruct, " AND gc.AddressPostalProv IS NOT NULL AND gc.AddressPostalCntryID = @SelectedID", "gc.AddressPostalProv", selectedID(selectedCountry.ID));
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var rowsByKey = new Dictionary<string, List<DataRow>>();
                        int colIdx = data.Columns.IndexOf("AddressPostalProv");
                        foreach (DataRow row in data.Rows)
                        {
                            // Keys here are strings rather than IDs and are compared by the
                            // dictionary's default comparer, which is case-sensitive.
                            string k = DBUtils.SQLObjectGetString(row[colIdx]);
                            if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                            rowsByKey[k].Add(row);
                        }

                        foreach (SdlDivisionModel division in selectedCountry.Divisions)
                        {
                            if (rowsByKey.TryGetValue(division.Name, out List<DataRow> rows))
                                printReservationRows(rows, division.Name, pReservationByStruct);
                        }
                    }
				}
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		public async Task<ReportModel> ReservationByRoomReport(DateTime pStartDate,  DateTime pEndDate, Int32 pRoom, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.Room;

			header = "Reservation By Room";
			description.Add("Reservation By Room");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

            if (SdlCache.Products != null)
            {
				if (pRoom != -1)
				{
					SdhProductModel selectedProduct = SdlCache.Products.Find(p=> p.ProductID == pRoom && p.IsActive);

                    if (selectedProduct != null) await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ProductID = @SelectedID AND (pt_prod.ProductTypeType = @Accommodation OR pt_prod.ProductTypeType = @Conference)", "SdReservations.ProductID", selectedProduct.Name + " - " + selectedProduct.Description, selectedID(pRoom));
				}
				else
				{
                    mStartDate = pStartDate;
                    mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                    // Restricts the fetch to active accommodation and conference products. The
                    // loop below also applies the cache's active flag and the SdhProduct type
                    // checks before printing.
                    string productFilterQry = " AND (pt_prod.ProductTypeType = @Accommodation OR pt_prod.ProductTypeType = @Conference) AND p_prod.IsActive = @True";

                    DataTable data = await fetchReservationData(pReservationByStruct, productFilterQry, "SdReservations.ProductID");
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var rowsByKey = new Dictionary<int, List<DataRow>>();
                        int colIdx = data.Columns.IndexOf("ProductID");
                        foreach (DataRow row in data.Rows)
                        {
                            int k = DBUtils.SQLObjectGetId(row[colIdx]);
                            if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                            rowsByKey[k].Add(row);
                        }

                        foreach (SdhProductModel product in SdlCache.Products)
                        {
                            if (product.IsActive)
                            {
                                if (BelraBex.SdhProduct.IsAccommodation(product.ProductID) || BelraBex.SdhProduct.IsConference(product.ProductID))
                                {
                                    if (rowsByKey.TryGetValue(product.ProductID, out List<DataRow> rows))
                                        printReservationRows(rows, product.Name + " - " + product.Description, pReservationByStruct);
                                }
                            }
                        }
                    }
				}
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);      
		}

		/// <summary>
		/// Groups reservations by product type, limited to active accommodation and conference
		/// types. For one selected type, it filters on the IDs of that type's active products
		/// rather than on a type column.
		/// </summary>
		public async Task<ReportModel> ReservationByRoomTypeReport(DateTime pStartDate,  DateTime pEndDate, Int32 pRoomType, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.RoomType;

			header = "Reservation By Room Type";
			description.Add("Reservation By Room Type");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			if (SdlCache.ProductTypes != null)
			{
				if (pRoomType != -1)
				{
					SdhProductTypeModel selectedProductType = SdlCache.ProductTypes.Find(pt => pt.ProductTypeID == pRoomType && pt.IsActive && (pt.IsAccommodation || pt.IsConference));

                    if (selectedProductType != null && SdlCache.Products != null)
                    {
                        var paramNames = new List<string>();
                        var productParams = new List<DBParam>();
                        foreach (SdhProductModel product in SdlCache.Products)
                        {
                            if (product.IsActive && product.ProductTypeID == selectedProductType.ProductTypeID)
                            {
                                // One parameter per product, named @Product0, @Product1 and so on;
                                // with three products the filter reads IN
                                // (@Product0,@Product1,@Product2).
                                string pn = "@Product" + productParams.Count;
                                paramNames.Add(pn);
                                productParams.Add(param(pn, DbType.Int32, product.ProductID));
                            }
                        }

                        // A type with no active products prints nothing, since an empty IN list is
                        // not valid SQL.
                        if (productParams.Count > 0)
                            await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ProductID IN (" + string.Join(",", paramNames) + ")", "SdReservations.ProductID", selectedProductType.Name, productParams);
                    }
				}
				else
				{
                    mStartDate = pStartDate;
                    mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                    string productFilterQry = " AND (pt_prod.ProductTypeType = @Accommodation OR pt_prod.ProductTypeType = @Conference) AND p_prod.IsActive = @True";

                    // Ordered and keyed by pt_prod.ProductTypeID, which is read back as the
                    // "ProductTypeID" column.
                    DataTable data = await fetchReservationData(pReservationByStruct, productFilterQry, "pt_prod.ProductTypeID");
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var rowsByKey = new Dictionary<int, List<DataRow>>();
                        int colIdx = data.Columns.IndexOf("ProductTypeID");
                        foreach (DataRow row in data.Rows)
                        {
                            int k = DBUtils.SQLObjectGetId(row[colIdx]);
                            if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                            rowsByKey[k].Add(row);
                        }

                        foreach (SdhProductTypeModel productType in SdlCache.ProductTypes)
                        {
                            if (productType.IsActive)
                            {
                                if (productType.IsAccommodation || productType.IsConference)
                                {
                                    if (rowsByKey.TryGetValue(productType.ProductTypeID, out List<DataRow> resList))
                                        printReservationRows(resList, productType.Name, pReservationByStruct);
                                }
                            }
                        }
                    }
				}
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by ReservationStatusID, labelled with the status description, and
		/// skips inactive statuses. The status checkboxes in pReservationByStruct still apply
		/// through getStatusWhereString, so an unticked status yields no rows for its group.
		/// </summary>
		public async Task<ReportModel> ReservationByStatusReport(DateTime pStartDate,  DateTime pEndDate, Int32 pReservationStatus, ReservationByStruct pReservationByStruct)
        {
            mReportName = WebReportName.ReservationStatuses;

			header = "Reservation By Reservation Status";
			description.Add("Reservation By Reservation Status");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");
			
			if (SdlCache.ReservationStatuses != null)
			{
				if (pReservationStatus != -1)
				{
					SdlReservationStatusModel resStat = SdlCache.ReservationStatuses.Find(r=> r.ReservationStatusID == pReservationStatus && r.IsActive);

                    if (resStat != null) await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationStatusID = @SelectedID", "SdReservations.ReservationStatusID", resStat.Description, selectedID(pReservationStatus));
				}
                else
                {
                    mStartDate = pStartDate;
                    mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                    DataTable data = await fetchReservationData(pReservationByStruct, "", "SdReservations.ReservationStatusID");
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var rowsByKey = new Dictionary<int, List<DataRow>>();
                        int colIdx = data.Columns.IndexOf("ReservationStatusID");
                        foreach (DataRow row in data.Rows)
                        {
                            int k = DBUtils.SQLObjectGetId(row[colIdx]);
                            if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                            rowsByKey[k].Add(row);
                        }

                        foreach (SdlReservationStatusModel status in SdlCache.ReservationStatuses)
                        {
                            if (status.IsActive && rowsByKey.TryGetValue(status.ReservationStatusID, out List<DataRow> resList))
                                printReservationRows(resList, status.Description, pReservationByStruct);
                        }
                    }
                }
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by reservation type, or by conference type when the reservation has
		/// one. Complimentary reservation types are kept only when pIncCompTypes is set. The
		/// non-short-circuit | evaluates both sides but gives the same result as ||.
		/// </summary>
		public async Task<ReportModel> ReservationByTypeReport(DateTime pStartDate,  DateTime pEndDate, Int32 pType, bool pUseRepServer, bool pIncCompTypes, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.ReservationType;

			header = "Reservation By Reservation Type";
			description.Add("Reservation By Reservation Type");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			mStartDate = pStartDate;
			mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

			if (SdlCache.ResTypes != null)
			{
				if (pType != -1)
				{
					// A selected ID is tried first as an active reservation type, restricted to
					// reservations with no conference type. Only when no such reservation type
					// exists is the same ID tried as a conference type.
					SdlReservationTypeModel selectedResType = SdlCache.ResTypes.Find(r=> r.ReservationTypeID == pType && r.IsActive && (!r.IsComplimentary | pIncCompTypes));
                    if (selectedResType != null)
                    {
                        await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationTypeID = @SelectedID AND SdReservations.ConferenceTypeID IS NULL", "SdReservations.ReservationTypeID", selectedResType.Description, selectedID(pType));
                    }
					else if (SdlCache.ConferenceTypes != null)
					{
						SdlConferenceTypeModel selectedConfType = SdlCache.ConferenceTypes.Find(r=> r.ConferenceTypeID == pType && r.IsActive);
                        if (selectedConfType != null)
                        {
                            await printReservationListData(pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ConferenceTypeID = @SelectedID", "SdReservations.ConferenceTypeID", selectedConfType.Name, selectedID(pType));
                        }
					}
				}
				else
				{
                    // Sorted by ConferenceTypeID, then ReservationTypeID, then ReservationID. Both
                    // type columns are appended to the SELECT so each row can be routed below.
                    DataTable data = await fetchReservationData(pReservationByStruct, "", "SdReservations.ConferenceTypeID, SdReservations.ReservationTypeID");
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var resRowsByTypeID = new Dictionary<int, List<DataRow>>();
                        var confRowsByTypeID = new Dictionary<int, List<DataRow>>();
                        int resTypeColIdx = data.Columns.IndexOf("ReservationTypeID");
                        int confTypeColIdx = data.Columns.IndexOf("ConferenceTypeID");
                        int resIDColIdx = data.Columns.IndexOf("ReservationID");
                        foreach (DataRow row in data.Rows)
                        {
                            // A non-null conference type sends the row to the conference bucket
                            // for that type; otherwise it goes to the reservation-type bucket.
                            // Each row lands in exactly one bucket.
                            bool isConf = row[confTypeColIdx] != DBNull.Value;
                            var dict = isConf ? confRowsByTypeID : resRowsByTypeID;
                            int k = DBUtils.SQLObjectGetId(row[isConf ? confTypeColIdx : resTypeColIdx]);
                            if (!dict.ContainsKey(k)) dict[k] = new List<DataRow>();
                            dict[k].Add(row);
                        }

                        // All reservation-type groups are printed before any conference-type
                        // group.
                        foreach (SdlReservationTypeModel resType in SdlCache.ResTypes)
                        {
                            if (resType.IsActive && (!resType.IsComplimentary | pIncCompTypes))
                            {
                                if (resRowsByTypeID.TryGetValue(resType.ReservationTypeID, out List<DataRow> rows))
                                    printReservationRows(rows, resType.Description, pReservationByStruct);
                            }
                        }

                        if (SdlCache.ConferenceTypes != null)
                        {
                            foreach (SdlConferenceTypeModel confType in SdlCache.ConferenceTypes)
                            {
                                if (confType.IsActive && confRowsByTypeID.TryGetValue(confType.ConferenceTypeID, out List<DataRow> rows))
                                {
                                    // Within one conference type the query order still sorts by
                                    // ReservationTypeID before ReservationID, so the rows are
                                    // re-sorted here by ReservationID alone. Example: IDs 12 (type
                                    // 3) and 10 (type 4) arrive as 12, 10 and print as 10, 12.
                                    rows.Sort((a, b) => DBUtils.SQLObjectGetId(a[resIDColIdx]).CompareTo(DBUtils.SQLObjectGetId(b[resIDColIdx])));
                                    printReservationRows(rows, confType.Name, pReservationByStruct);
                                }
                            }
                        }
                    }
				}
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Lists reservations with a given voucher, or every reservation when the voucher is null
		/// or empty, in one group ordered by ReservationID. The Voucher report kind also adds a
		/// Voucher column after Username.
		/// </summary>
		public async Task<ReportModel> ReservationByVoucherReport(DateTime pStartDate,  DateTime pEndDate, string pVoucher, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.Voucher;

			header = "Reservation By Voucher";
			description.Add("Reservation By Voucher");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			if (pVoucher == null) pVoucher = "";
			var vch = pVoucher;
			if (vch.Length > 0)
            {
                // sqlTextValue trims the voucher and swaps straight apostrophes for ’; a voucher
                // of only spaces is sent as DBNull.
                var parms = new List<DBParam>{param("@Voucher", DbType.String, sqlTextValue(vch, true))};
                await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.Voucher = @Voucher", "SdReservations.ReservationID", vch, parms);
            }
			else
            {
                // With no voucher the filter is ReservationID > 0 and the group name is empty. No
                // group name row is printed, only the column header row.
                await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationID > @NoReservationID", "SdReservations.ReservationID", "", new List<DBParam> { param("@NoReservationID", DbType.Int32, 0) });  
            }
                 

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Lists booking-engine reservations, one group per originating venue from
		/// getVenueNamesOnReservations. A venue's group takes reservations whose FromVenueID equals
		/// that venue, or whose VenueID equals it when FromVenueID is null. The reservation must
		/// also be flagged FromOwnWebsite and have a web reference containing "S-".
		/// </summary>
		public async Task<ReportModel> OwnWebsiteReport(DateTime pStartDate,  DateTime pEndDate,  ReservationByStruct pReservationByStruct)
        {
			pEndDate = pEndDate.AddDays(1).AddSeconds(-1);

			// Stored before getVenueNamesOnReservations runs, because commonParams reads these
			// fields for its date parameters.
			mStartDate = pStartDate;
			mEndDate = pEndDate;

			mReportName = WebReportName.OwnWebsite;
			header = "Reservation By Booking Engine";
			description.Add("Reservation By Booking Engine");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

			List<VenueNameID> venues = await getVenueNamesOnReservations(pReservationByStruct);

            foreach (var item in venues)
            {
                string venueFilterSQLStr = " AND ((SdReservations.FromVenueID IS NOT NULL AND SdReservations.FromVenueID = @SelectedID) OR " +
                                             " (SdReservations.FromVenueID IS NULL AND SdReservations.VenueID = @SelectedID)) AND SdReservations.FromOwnWebsite = @True AND " +
                                             "SdReservations.WebResNumber IS NOT NULL AND SdReservations.WebResNumber LIKE @WebReference";

                var venueParams = selectedID(item.VenueID);
                // A LIKE pattern with wildcards on both sides, so any WebResNumber containing "S-"
                // anywhere matches.
                venueParams.Add(param("@WebReference", DbType.String, "%S-%"));

                await printReservationListData (pStartDate, pEndDate, pReservationByStruct, venueFilterSQLStr, "SdReservations.FromVenueID", item.Name, venueParams);
            }
				

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by RateNameID, labelled with the rate description, and skips
		/// inactive rates. Here printGrandTotal sits inside the null check, so no grand total is
		/// added when SdlCache.RateNames is null.
		/// </summary>
		public async Task<ReportModel> ReservationByRateReport(DateTime pStartDate,  DateTime pEndDate, Int32 pSelectedRate, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.Rate;

			header = "Reservation By Rate";
			description.Add("Reservation By Rate");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

            if (SdlCache.RateNames != null)
            {
				if (pSelectedRate != -1)
				{
					SdhRateNameModel rateName = SdlCache.RateNames.Find(r=> r.RateNameID == pSelectedRate && r.IsActive);

                    if (rateName != null) await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.RateNameID = @SelectedID", "SdReservations.RateNameID", rateName.Description, selectedID(pSelectedRate));
				}
				else
				{
                    mStartDate = pStartDate;
                    mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                    DataTable data = await fetchReservationData(pReservationByStruct, "", "SdReservations.RateNameID");
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var rowsByKey = new Dictionary<int, List<DataRow>>();
                        int colIdx = data.Columns.IndexOf("RateNameID");
                        foreach (DataRow row in data.Rows)
                        {
                            int k = DBUtils.SQLObjectGetId(row[colIdx]);
                            if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                            rowsByKey[k].Add(row);
                        }

                        foreach (SdhRateNameModel rateName in SdlCache.RateNames)
                        {
                            if (rateName.IsActive && rowsByKey.TryGetValue(rateName.RateNameID, out List<DataRow> rows))
                                printReservationRows(rows, rateName.Description, pReservationByStruct);
                        }
                    }
				}

				printGrandTotal();
			}

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Groups reservations by ReservationReasonID, using every cached reason with no active
		/// check.
		/// </summary>
		public async Task<ReportModel> ReservationByReasonReport(DateTime pStartDate,  DateTime pEndDate, Int32 pResReason, ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.ReservationReason;

			header = "Reservation By Reservation Reason";
			description.Add("Reservation By Reservation Reason");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

            if (SdlCache.ReservationReasons != null)
			{
				if (pResReason != -1)
				{
					SdlReservationReasonModel resReason = SdlCache.ReservationReasons.Find(r=> r.ReservationReasonID == pResReason);

                    if (resReason != null) await printReservationListData (pStartDate, pEndDate, pReservationByStruct, " AND SdReservations.ReservationReasonID = @SelectedID", "SdReservations.ReservationReasonID", resReason.Description, selectedID(pResReason));
				}
				else
                {                  
                    mStartDate = pStartDate;
                    mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                    DataTable data = await fetchReservationData(pReservationByStruct, "", "SdReservations.ReservationReasonID");
                    if (data.Rows != null && data.Rows.Count > 0)
                    {
                        var rowsByKey = new Dictionary<int, List<DataRow>>();
                        int colIdx = data.Columns.IndexOf("ReservationReasonID");
                        foreach (DataRow row in data.Rows)
                        {
                            int k = DBUtils.SQLObjectGetId(row[colIdx]);
                            if (!rowsByKey.ContainsKey(k)) rowsByKey[k] = new List<DataRow>();
                            rowsByKey[k].Add(row);
                        }

                        foreach (SdlReservationReasonModel reason in SdlCache.ReservationReasons)
                        {
                            if (rowsByKey.TryGetValue(reason.ReservationReasonID, out List<DataRow> rows))
                                printReservationRows(rows, reason.Description, pReservationByStruct);
                        }
                    }
				}
			}

			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

		/// <summary>
		/// Prints all matching reservations as one unnamed group ordered by ReservationID. The
		/// ReservationList kind relabels the phone columns as Booked By Work Phone and Booked By
		/// Cell.
		/// </summary>
		public async Task<ReportModel> ReservationListReport(DateTime pStartDate,  DateTime pEndDate,  ReservationByStruct pReservationByStruct)
        {
			mReportName = WebReportName.ReservationList;

			header = "Reservation List";
			description.Add("Reservation List");

			description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
			description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
			description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");

            await printReservationListData (pStartDate, pEndDate, pReservationByStruct, "", "SdReservations.ReservationID", "");
			printGrandTotal();

			return buildReport(pStartDate, pEndDate);
		}

        /// <summary>
        /// Collects the venues named as FromVenueID on the active venue's reservations in the
        /// current date and status window. It asks the SHD service for their names and appends the
        /// active venue when the service did not return it. Its own WHERE clause also excludes
        /// conference-room and blocked reservations, which getReservationBaseWhereSQL does not.
        /// </summary>
        async Task<List<VenueNameID>> getVenueNamesOnReservations(ReservationByStruct pReservationByStruct)
        {
            List<VenueNameID> venues = new List<VenueNameID>();

            int[] venueIDs;

            string sql = "select FromVenueID from SdReservations WITH (NOLOCK)";
            // Same date modes as getReservationBaseWhereSQL, written out again for this query.
            if (pReservationByStruct.Arrival) sql += " WHERE SdReservations.DateArrival>=@DateArrival AND SdReservations.DateArrival<=@DateDepart";
            else if (pReservationByStruct.ArrivalAndStayOver) sql += " WHERE SdReservations.DateDepart>@DateArrival AND SdReservations.DateArrival<=@DateDepart";
            else if (pReservationByStruct.Departure) sql += " WHERE SdReservations.DateDepart>=@DateArrival AND SdReservations.DateDepart<=@DateDepart";
            else if (pReservationByStruct.Capture) sql += " WHERE SdReservations.DateCreated>=@DateArrival AND SdReservations.DateCreated<=@DateDepart";
            else sql += " WHERE 1=1";

            sql += " AND SdReservations.IsActive = @True AND SdReservations.IsConfRoom = @False AND SdReservations.NoShow = @False AND SdReservations.TempStorage = @False AND SdReservations.ReservationStatusID <> @Blocked AND SdReservations.VenueID = @VenueID AND SdReservations.FromVenueID IS NOT NULL" + getStatusWhereString(pReservationByStruct);

            var parms = commonParams(SdlCache.ActiveVenue.VenueID);
            DataTable tb = await loadTable(sql, parms);

            // The array holds one entry per reservation row, not per distinct venue.
            venueIDs = new int[tb.Rows.Count];
            if (tb != null && tb.Rows != null && tb.Rows.Count > 0)
            {
                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    venueIDs[i] = DBUtils.SQLObjectGetId(tb.Rows[i][0]);
                }

                // Posts the ID array to the SHD API; each returned string is read as an ID, a
                // comma, then a name.
                var stringRows = await new Wrapper.CommunicationWrapper(APIs.SHD).PostAsync<string[]>("/SdlVenue/GetVenueNamesFromSHD", venueIDs);
                if (stringRows != null && stringRows.Length > 0)
                {
                    for (int idx = 0; idx < stringRows.Length; idx++)
                    {
                        // The ID is the part before the first comma, and the name is the part
                        // after it up to any next comma. Entries without a comma, or with a
                        // non-numeric ID, are skipped.
                        string[] strRow = stringRows[idx].Split(',');
                        if (strRow != null && strRow.Length > 1)
                        {
                            VenueNameID row = new VenueNameID();
                            row.Name = strRow[1];
                            if (int.TryParse(strRow[0], out int venueID))
                            {
                                row.VenueID = venueID;
                                venues.Add(row);
                            }
                        }
                    }
                }
            }
            //Add the current venue even if is not stored in the registration server.
            bool activeVenueExists = false;
            for (int i = 0; i < venues.Count; i++)
            {
                if (venues[i].VenueID == SdlCache.ActiveVenue.VenueID)
                {
                    activeVenueExists = true;
                }
            }
            // Ensures the active venue always gets a group in OwnWebsiteReport, named from the
            // cache.
            if (!activeVenueExists)
            {
                VenueNameID row = new VenueNameID();
                row.Name = SdlCache.ActiveVenue.Name;
                row.VenueID = SdlCache.ActiveVenue.VenueID;
                venues.Add(row);
            }
            return venues;

        }


		/// <summary>
		/// Appends a bold Grand Total row and a Grand Total Charges row built from the running
		/// totals, both starting at the label column. The cell order must match buildColumns and
		/// the subtotal row in printReservationRows.
		/// </summary>
		private void printGrandTotal()
        {
			// Sum of all money totals except the package total; it becomes the Total cell. When it
			// is zero nothing is printed. This also covers a report with no groups, where mColumns
			// is still null and newSheetRow could not size a row.
			decimal charges = mTotalAccom + mTotalConf + mTotalCharges + mTotalPayments + mTotalExpenses + mTotalLevies + mTotalCommissions + mTotalPackageExtras+ mTotalRefund;

			if (charges == 0) return;
		
			// Leaves one empty grid row between the last group and the grand total.
			mRow++;
		    SheetRow row = newSheetRow(mRow, bold: true);
		    int col = mLabelCol;
		    put(row, col++, "Grand Total");
		    // Counts are passed as preformatted strings, so put treats them as text rather than
		    // numbers.
		    put(row, col++, mTotalAdults.ToString(WholeNumberFormat));
		    put(row, col++, mTotalChildren.ToString(WholeNumberFormat));
		    // Blank under the Rate / Package sold column.
		    put(row, col++, "");
		    put(row, col++, mTotalPackage);
		    put(row, col++, mTotalAccom);
            put(row, col++, mTotalPackageExtras);
            put(row, col++, mTotalConf);
		    put(row, col++, mTotalCharges);
		    put(row, col++, mTotalLevies);
		    put(row, col++, mTotalPayments);
		    put(row, col++, mTotalExpenses);
            put(row, col++, mTotalRefund);
            put(row, col++, mTotalCommissions);
		    put(row, col++, charges);
		    // Nett revenue: the Total above without payments and refunds.
		    put(row, col++, mTotalAccom + mTotalConf + mTotalCommissions + mTotalLevies + mTotalExpenses + mTotalCharges + mTotalPackageExtras);
		    put(row, col++, mTotalBeds);
		    put(row, col++, mTotalRooms);
		    mRow++;

		    // The second row carries only a label and a single value.
		    SheetRow row2 = newSheetRow(mRow, bold: true);
		    put(row2, mLabelCol, "Grand Total Charges");
		    // The value lands GrandChargesOffset columns right of the label, under Accom. It
		    // counts accommodation, conference, other charges and package extras only.
		    put(row2, mLabelCol+GrandChargesOffset, mTotalAccom+mTotalConf+mTotalCharges + mTotalPackageExtras);
        }

        /// <summary>
        /// Wraps the grid section in a ReportModel with the header, description and requested
        /// period, stamped with the current date and time from Methods.GetCurrentDate.
        /// </summary>
        private ReportModel buildReport(DateTime pStartDate, DateTime pEndDate)
        {
            ReportModel.Section section = buildSection();
            ReportModel report = new ReportModel(
                header, new List<string>(), description, pStartDate, pEndDate, false)
            {
						DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"),
						HideDefaultPage = false
            };
            report.AddSection(section);
            return report;
        }

        /// <summary>
        /// Converts the grid into one report section. The first used row supplies the section's
        /// columns, and every later row up to the last used one becomes a data row, null gaps
        /// included as blank rows. Columns are trimmed to the span between the leftmost and
        /// rightmost non-empty cells across all used rows.
        /// </summary>
        private ReportModel.Section buildSection()
        {
            ReportModel.Section section = mBuilder.NewSection();

            // isUsed skips both null gap rows and rows whose cells are all empty strings.
            int first = mSheet.FindIndex(isUsed);

            // An empty grid, as when no group was printed, yields an empty section without
            // touching mColumns.
            if (first < 0) return section;

            int last = mSheet.FindLastIndex(isUsed);
            int firstCol = int.MaxValue;
            int lastCol = -1;
            foreach (SheetRow row in mSheet)
            {
                if(isUsed(row))
                {
                    // A used row always has a non-empty cell, so both searches find one, and
                    // firstCol and lastCol stay within the column range.
                    firstCol = Math.Min(firstCol, Array.FindIndex(row.Texts, t => t.Length > 0));
                    lastCol = Math.Max(lastCol, Array.FindLastIndex(row.Texts, t => t.Length > 0));
                }
            }

            // The first used row is the first group's name row when it has one, otherwise its
            // header row. In the first case the header row follows as an ordinary sticky data row.
            addSectionColumns(section, mSheet[first], firstCol, lastCol);

            for (int row = first + 1; row <= last; row++)
            {
                // Null entries are the gap rows left by mRow++ before each group and before the
                // grand total.
                addSectionRow(section, mSheet[row] ?? newBlankRow(), firstCol, lastCol);
            }

            return section;
        }

        /// <summary>
        /// Creates one section column per cell of the given row between pFirstCol and pLastCol,
        /// stepping over merged cells.
        /// </summary>
        private void addSectionColumns(ReportModel.Section pSection, SheetRow pRow, int pFirstCol, int pLastCol)
        {
            // The step is the merge span at the current column: a group name row jumps from column
            // 0 to 3, and other rows advance by 1.
            for (int col = pFirstCol; col <= pLastCol; col += getMergeCols(pRow, col))
            {
                int mergeCols = getMergeCols(pRow, col);
                List<int> mergedWidths = new List<int>();
                if (mergeCols > 1)
                {
                    // For a merged cell, each spanned column's width is passed along, e.g. 90, 135
                    // and 99 pixels for columns 0 to 2.
                    for (int col2 = col; col2 < col + mergeCols; col2++)
                    {
                        mergedWidths.Add(mColumns[col2].Width);
                    }
                }
                // The width argument is that of the last spanned column; mergedWidths carries the
                // full set when the cell is merged.
                ReportModel.Column column = mBuilder.NewColumn(pRow.Texts[col], pRow.Bold, false, FontColor, BackColor, 0, 0, mColumns[col + mergeCols - 1].Width, mergeCols, getAlignment(pRow, col), mergedWidths);
                // Keeps the header row's stickiness on the section column.
                column.Style.Sticky = pRow.Sticky;

                pSection.Columns.Add(column);
            }
        }

        /// <summary>
        /// Builds one section row with the same column stepping as addSectionColumns, so a merged
        /// group name becomes one cell with a span of 3. Each cell takes its column's number
        /// format.
        /// </summary>
        private void addSectionRow(ReportModel.Section pSection, SheetRow pRow, int pFirstCol, int pLastCol)
        {
            ReportModel.Row row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
            // Header rows of later groups remain sticky as section rows.
            row.Style.Sticky = pRow.Sticky;

            for (int col = pFirstCol; col <= pLastCol; col += getMergeCols(pRow, col))
            {
                row.Cells.Add(mBuilder.NewCell(pRow.Texts[col], -1, ReportModel.EntityTypeEnum.None, pRow.Bold, false, FontColor, BackColor, 0, getMergeCols(pRow, col), getAlignment(pRow, col), mColumns[col].NumberFormat, "", false));
            }
            pSection.Rows.Add(row);
        }

        /// <summary>
        /// Span 3 only for column 0 of a group name row; every other cell spans 1.
        /// </summary>
        private int getMergeCols(SheetRow pRow, int pCol)
        {
            return pRow.MergeGroupName && pCol == 0 ? GroupNameMergeCols : 1;
        }

        /// <summary>
        /// Group names are always left-aligned; other cells use their column's alignment.
        /// </summary>
        private ReportBuilder.XLDrawingHorizontalAlignment getAlignment(SheetRow pRow, int pCol)
        {
            return pRow.MergeGroupName && pCol == 0 ? ReportBuilder.XLDrawingHorizontalAlignment.left : mColumns[pCol].Alignment;
        }

        /// <summary>
        /// A row counts as used when it exists and has at least one non-empty cell.
        /// </summary>
        private static bool isUsed(SheetRow pRow)
        {
            return pRow != null && Array.Exists(pRow.Texts, t => t.Length > 0);
        }

        /// <summary>
        /// Pads mSheet with nulls up to pRow, then replaces whatever was at pRow with a fresh blank
        /// row, so writing the same index twice discards the earlier row.
        /// </summary>
        private SheetRow newSheetRow(int pRow, bool bold)
        {
            while (mSheet.Count <= pRow) mSheet.Add(null);
            SheetRow row = newBlankRow();
            row.Bold = bold;
            mSheet[pRow] = row;
            return row;
        }

        /// <summary>
        /// Row with one empty string per column; it needs mColumns to be built.
        /// </summary>
        private SheetRow newBlankRow()
        {
            SheetRow row = new SheetRow();
            row.Texts = new string[mColumns.Count];
            for (int col = 0; col < row.Texts.Length; col++) row.Texts[col] = "";
            return row;
        }

        /// <summary>
        /// Returns the optional SELECT columns in a fixed order that addExtraColumns and
        /// putExtraFields must follow one for one. CarReg adds two columns that become one sheet
        /// column; every other flag adds one column.
        /// </summary>
        private string getExtraFiledsSQLStr(ReservationByStruct pReservationByStruct)
        {
            string sqlStr = "";
            if (pReservationByStruct.Nationality) sqlStr += " , ext_nat.Name";
            if (pReservationByStruct.BusSource) sqlStr += " , ext_referral.Name";
            if (pReservationByStruct.Province) sqlStr += " , gc.AddressPostalProv";
            if (pReservationByStruct.CarReg)
            {
                sqlStr += " , gc.CarRegistration1";
                sqlStr += " , gc.CarRegistration2";
            }
            if (pReservationByStruct.BookedBy) sqlStr += " , acct_bookedby.Name";
            if (pReservationByStruct.PayResp) sqlStr += " , acct_payresp.Name";
            if (pReservationByStruct.ResText1) sqlStr += " , ext_mktcat.Name";
            if (pReservationByStruct.ResText2) sqlStr += " ,SdReservations.UserField1";
            if (pReservationByStruct.ResType) sqlStr += " , ext_restype.Description";
            if (pReservationByStruct.ResStatus) sqlStr += " , ext_resstatus.Description";
            if (pReservationByStruct.Remarks) sqlStr += " , SdReservations.Remarks";
            if (pReservationByStruct.Discount) sqlStr += " , ext_discount.DiscountAmt";
            // Uses ETA for 24-hour reservations and StartTime otherwise; the ETD line below picks
            // between ETD and EndTime the same way.
            if (pReservationByStruct.Eta) sqlStr += " , CASE WHEN SdReservations.Is24Hours = @True THEN SdReservations.ETA ELSE SdReservations.StartTime END";
            if (pReservationByStruct.Etd) sqlStr += " , CASE WHEN SdReservations.Is24Hours = @True THEN SdReservations.ETD ELSE SdReservations.EndTime END";
            if (pReservationByStruct.Town) sqlStr += " , gc.AddressPostalCity";
            if (pReservationByStruct.WebReference) sqlStr += " ,SdReservations.WebResNumber";
            // ISNULL returns an empty string when the guest has no such country, province or
            // reason.
            if (pReservationByStruct.ResidentialCountry) sqlStr += " , ISNULL(ext_homecountry.Name, '')";
            if (pReservationByStruct.ResidentialProvince) sqlStr += " ,ISNULL(gc.AddressHomeProv, '')";
            if (pReservationByStruct.PostalCountry) sqlStr += " , ISNULL(ext_postalcountry.Name, '')";
            if (pReservationByStruct.ReservationReason) sqlStr += " ,ISNULL(RR.Description, '')";
            if (pReservationByStruct.NoVisits) sqlStr += " , ext_visits.VisitCount";
            if (pReservationByStruct.Voucher) sqlStr += " ,ISNULL(SdReservations.Voucher, '')";
            if (pReservationByStruct.NoCars)
            {
                // Counts how many of the two car registration fields are non-blank after trimming:
                // none gives 0, either one alone gives 1, and both give 2.
                sqlStr += " ,CASE WHEN (gc.CarRegistration1 IS NULL OR TRIM(gc.CarRegistration1) = '') " +
                                        "AND (gc.CarRegistration2 IS NULL OR TRIM(gc.CarRegistration2) = '') THEN 0 ELSE " +
                                            "CASE WHEN (gc.CarRegistration1 IS NOT NULL AND NOT TRIM(gc.CarRegistration1) = '') " +
                                                "AND (gc.CarRegistration2 IS NULL OR TRIM(gc.CarRegistration2) = '') THEN 1 ELSE " +
                                                    "CASE WHEN (gc.CarRegistration1 IS NULL OR TRIM(gc.CarRegistration1) = '') " +
                                                    "AND (gc.CarRegistration2 IS NOT NULL AND NOT TRIM(gc.CarRegistration2) = '') THEN 1 ELSE " +
                                                        "CASE WHEN (gc.CarRegistration1 IS NOT NULL AND NOT TRIM(gc.CarRegistration1) = '') " +
                                                        "AND (gc.CarRegistration2 IS NOT NULL AND NOT TRIM(gc.CarRegistration2) = '') THEN 2 ELSE 0 END " +
                                                    "END " +
                                                "END " +
                                            "END AS [No. of cars]";
            }
            return sqlStr;
        }

        /// <summary>
        /// Adds the joins and OUTER APPLY blocks that the optional columns from
        /// getExtraFiledsSQLStr refer to, each under the same flag as its column. Columns without a
        /// join here read from tables the main query already joins.
        /// </summary>
        private string addJoinsForExtraFieldsSQLStr(ReservationByStruct pReservationByStruct)
        {
            string sqlStr = "";

            if (pReservationByStruct.ReservationReason) sqlStr += " LEFT JOIN SdlReservationReasons RR WITH (NOLOCK) ON RR.ReservationReasonID = SdReservations.ReservationReasonID";
            if (pReservationByStruct.Nationality) sqlStr += " LEFT JOIN " + SdlCache.GetSharedTableName("SlCountries") + " ext_nat WITH (NOLOCK) ON ext_nat.CountryID = gc.CountryID";
            if (pReservationByStruct.BusSource) sqlStr += " LEFT JOIN SdlReferals ext_referral WITH (NOLOCK) ON ext_referral.ReferalID = SdReservations.ReferalID";
            if (pReservationByStruct.ResText1) sqlStr += " LEFT JOIN " + SdlCache.GetSharedTableName("SdlMarketCategories") + " ext_mktcat WITH (NOLOCK) ON ext_mktcat.MarketCategoryID = SdReservations.MarketCategoryID";
            if (pReservationByStruct.ResType) sqlStr += " LEFT JOIN SdlReservationTypes ext_restype WITH (NOLOCK) ON ext_restype.ReservationTypeID = SdReservations.ReservationTypeID";
            if (pReservationByStruct.ResStatus) sqlStr += " LEFT JOIN SdlReservationStatuses ext_resstatus WITH (NOLOCK) ON ext_resstatus.ReservationStatusID = SdReservations.ReservationStatusID";
            if (pReservationByStruct.ResidentialCountry) sqlStr += " LEFT JOIN " + SdlCache.GetSharedTableName("SlCountries") + " ext_homecountry WITH (NOLOCK) ON ext_homecountry.CountryID = gc.AddressHomeCntryID";
            if (pReservationByStruct.PostalCountry) sqlStr += " LEFT JOIN " + SdlCache.GetSharedTableName("SlCountries") + " ext_postalcountry WITH (NOLOCK) ON ext_postalcountry.CountryID = gc.AddressPostalCntryID";
            // Discount is the sum of the reservation's non-cancelled transactions with the expense
            // type sent as @Discount. It is NULL when there are none.
            if (pReservationByStruct.Discount) sqlStr += " OUTER APPLY (SELECT SUM(t2.Amount) AS DiscountAmt FROM SdTransactions t2 WITH (NOLOCK) WHERE t2.ExpenseTypeID = @Discount AND t2.ReservationID = SdReservations.ReservationID AND t2.Cancel_TransactionID IS NULL) ext_discount";
            
            // Counts the guest contact's reservation links whose reservation is not excluded. The
            // LEFT JOIN matches only inactive or no-show reservations, and rv.ReservationID IS
            // NULL keeps the links that found no such match.
            if (pReservationByStruct.NoVisits)
                sqlStr += " OUTER APPLY (SELECT COUNT(*) AS VisitCount FROM SxReservationContacts src2 WITH (NOLOCK) " +
                            "LEFT JOIN SdReservations rv WITH (NOLOCK) ON rv.ReservationID = src2.ReservationID AND (rv.IsActive = @False OR rv.NoShow = @True) " +
                            "WHERE src2.ContactID = gc.ContactID AND rv.ReservationID IS NULL) ext_visits";

            return sqlStr;
        }

        /// <summary>
        /// Returns the SELECT list and the FROM/JOIN clauses over the reservations in #Res. Columns
        /// are positional: printReservationRows reads them by index, so any change here must be
        /// mirrored there and in buildColumns.
        /// </summary>
        private string whereString(string sOrder, ReservationByStruct pReservationByStruct)
        {
            string sqlStr = "SELECT SdReservations.ReservationID,p_prod.Name,p_prod.Description,pt_prod.Name,SdReservations.GroupName,acct_bookedby.Name,acct_payresp.Name," +
                             "acct_touroperator.Name" +
                             ",SdReservations.DateCreated,SdReservations.DateArrival,SdReservations.DateDepart";

            // Extra booked-by contact name column. printReservationRows reads it right after
            // DateDepart when brByRGuest is set.
            if (mReportName == WebReportName.BookedBy && pReservationByStruct.BookedByContact)
            {
                sqlStr += ", ISNULL(gc_acct.FirstName, '') + ' ' + ISNULL(gc_acct.LastName, '')";
            }

            // BookedBy reports return the guest's first and last names as two columns. Other
            // reports return one combined name, where ISNULL turns a missing part into an empty
            // string around the space.
            if (mReportName == WebReportName.BookedBy)
            {
                sqlStr += ", gc.FirstName, gc.LastName";
            }
            else
            {
                sqlStr += ", ISNULL(gc.FirstName, '') + ' ' + ISNULL(gc.LastName, '')";
            }

            // Phone numbers and email come from the guest contact when there is no booking
            // account, and from the account contact otherwise. The guest's own email follows as a
            // separate column.
            sqlStr += ", CASE WHEN SdReservations.Other_AccountID IS NULL THEN gc.TelNumberWork ELSE gc_acct.TelNumberWork END, " +
							"CASE WHEN SdReservations.Other_AccountID IS NULL THEN gc.TelNumberCell ELSE gc_acct.TelNumberCell END, " +
                            "CASE WHEN SdReservations.Other_AccountID IS NULL THEN gc.EmailAddress ELSE gc_acct.EmailAddress END" +
                            ", gc.EmailAddress" +
                    ",SdReservations.Adults" +
                    ",(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3)" +
                    ",SdReservations.IsConference" +
                    ",ISNULL(CASE WHEN SdReservations.RateNameID = @CustomRateNameID THEN ISNULL('Custom Rate - ' + sdcr.PackageName, 'Custom Rate') ELSE rn.Name END, '')";
            sqlStr += ", txn.PackageAmount";
            sqlStr += ", txn.Accom";
            sqlStr += ", txn.Conf";
			sqlStr += ", txn.OtherCharges";
            // Payments include allocations from #Debtor; ISNULL on both sides keeps the sum
            // non-null when a reservation has neither.
            sqlStr += ", ISNULL(txn.Payments, 0) + ISNULL(ext_debtor.DebtorAlloc, 0)";
            sqlStr += ", txn.Expenses";
			sqlStr += ", txn.Refunds";
			sqlStr += ", txn.Levies";
            sqlStr += ", txn.Commissions";
            sqlStr += ", txn.PackageExtras";
			sqlStr += ",su.Username";
            // The voucher column is always selected; printReservationRows shows it only for the
            // Voucher report and otherwise skips its index.
            sqlStr += ",(SELECT SdReservations.Voucher)";

            sqlStr += getExtraFiledsSQLStr(pReservationByStruct);

            // The ORDER BY column is appended so grouping reports can read their key back by name.
            // ReservationID is already the first column and is not repeated.
            if (!string.IsNullOrEmpty(sOrder) && sOrder != "SdReservations.ReservationID") sqlStr += ", " + sOrder;

            // The txn subquery sums each reservation's scoped transactions. PackageAmount covers
            // package product lines; Accom and Conf split by product type; OtherCharges and
            // PackageExtras cover other types without and with a package rate. Expenses exclude
            // commissions. Payments take non-refund types whose ShowRefund is false, plus negative
            // @RetainedCredit amounts on a reservation; Refunds take refund or ShowRefund types
            // except those credits.
            sqlStr += " FROM #Res res " +
                    "INNER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ReservationID = res.ReservationID "+

                            "LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " gc WITH (NOLOCK) ON gc.ContactID = SdReservations.ContactID "+  
                            "LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " gc_acct WITH (NOLOCK) ON gc_acct.ContactID = SdReservations.Account_ContactID " +
                            "LEFT JOIN (SELECT t.EffResID, " +
                                            "SUM(CASE WHEN t.Package_RateNameID IS NOT NULL AND t.ProductID IS NOT NULL THEN t.Amount ELSE 0 END) AS PackageAmount, " +
                                            "SUM(CASE WHEN pt.ProductTypeType = @Accommodation THEN t.Amount ELSE 0 END) AS Accom, " +
                                            "SUM(CASE WHEN pt.ProductTypeType = @Conference THEN t.Amount ELSE 0 END) AS Conf, " +
                                            "SUM(CASE WHEN t.Package_RateNameID IS NULL AND t.ProductID IS NOT NULL AND pt.ProductTypeType <> @Accommodation AND pt.ProductTypeType <> @Conference THEN t.Amount ELSE 0 END) AS OtherCharges, " +
                                            "SUM(CASE WHEN t.Package_RateNameID IS NOT NULL AND t.ProductID IS NOT NULL AND pt.ProductTypeType <> @Accommodation AND pt.ProductTypeType <> @Conference THEN t.Amount ELSE 0 END) AS PackageExtras, " +
                                            "ISNULL(SUM(CASE WHEN t.PaymentTypeID IS NOT NULL AND t.PaymentTypeID <> @Refund " +
                                                                "AND t.PaymentTypeID <> @RefundBankTransfer " +
                                                                "AND t.PaymentTypeID <> @RefundCash " +
                                                                "AND t.PaymentTypeID <> @RefundCreditCard " +
                                                                "AND (spt.ShowRefund = @False OR (t.PaymentTypeID = @RetainedCredit AND t.ReservationID IS NOT NULL AND t.Amount < 0)) THEN t.Amount ELSE 0 END), 0) AS Payments, " +
                                            "SUM(CASE WHEN t.ExpenseTypeID IS NOT NULL AND t.ExpenseTypeID <> @Commissions THEN t.Amount ELSE 0 END) AS Expenses, " +
                                            "SUM(CASE WHEN t.PaymentTypeID IS NOT NULL AND ((t.PaymentTypeID <> @RetainedCredit) OR t.ReservationID IS NULL OR t.Amount >= 0) " +
                                                        "AND (t.PaymentTypeID = @Refund " +
                                                            "OR t.PaymentTypeID = @RefundBankTransfer " +
                                                            "OR t.PaymentTypeID = @RefundCash " +
                                                            "OR t.PaymentTypeID = @RefundCreditCard " +
                                                            "OR spt.ShowRefund = @True) THEN t.Amount ELSE 0 END) AS Refunds, "+
                                            "SUM(CASE WHEN t.LevyID IS NOT NULL THEN t.Amount ELSE 0 END) AS Levies, " +
                                            "SUM(CASE WHEN t.ExpenseTypeID = @Commissions THEN t.Amount ELSE 0 END) AS Commissions FROM (" +
                                                    getScopedTransactionsSQL() +
                                                ") t " +
                                                "LEFT JOIN SdlProducts p WITH (NOLOCK) ON t.ProductID = p.ProductID " +
                                                "LEFT JOIN SdlProductTypes pt WITH (NOLOCK) ON p.ProductTypeID = pt.ProductTypeID " +
                                                "LEFT JOIN SdlPaymentTypes spt WITH (NOLOCK) ON t.PaymentTypeID = spt.PaymentTypeID " +
                                            "GROUP BY t.EffResID) txn ON txn.EffResID = SdReservations.ReservationID " +
                            "LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " acct_bookedby WITH (NOLOCK) ON acct_bookedby.AccountID = SdReservations.Other_AccountID " +
                            "LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " acct_payresp WITH (NOLOCK) ON acct_payresp.AccountID = SdReservations.Agent_AccountID " +
                            "LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " acct_touroperator WITH (NOLOCK) ON acct_touroperator.AccountID = SdReservations.IntTourOperatorID " +
                            "LEFT JOIN SdlProducts p_prod WITH (NOLOCK) ON p_prod.ProductID = SdReservations.ProductID " +
                            "LEFT JOIN SdlProductTypes pt_prod WITH (NOLOCK) ON pt_prod.ProductTypeID = p_prod.ProductTypeID " +
                            "LEFT JOIN SdlRateNames rn WITH (NOLOCK) ON rn.RateNameID = SdReservations.RateNameID " +
							"LEFT JOIN SdCustomRates sdcr WITH (NOLOCK) ON sdcr.CustomRateID = SdReservations.CustomRateID " +
                            "LEFT JOIN SdUsers su WITH (NOLOCK) ON su.UserID = SdReservations.UserID";
                            // Debtor allocations join by reservation. Reservations without any
                            // allocation get NULL, which the ISNULL in the Payments column turns
                            // into 0.
                            sqlStr += " LEFT JOIN #Debtor ext_debtor ON ext_debtor.DebtorResID = SdReservations.ReservationID";
            // The optional joins come last so they can refer to the gc alias and to
            // SdReservations.
            sqlStr += addJoinsForExtraFieldsSQLStr(pReservationByStruct);

            return sqlStr;
        }

        private string getReservationBaseWhereSQL(ReservationByStruct pReservationByStruct)
        {
            string q;
            if (pReservationByStruct.Arrival)
            {
                q = " WHERE SdReservations.DateArrival>=@DateArrival AND SdReservations.DateArrival<=@DateDepart";
            }
            else if (pReservationByStruct.ArrivalAndStayOver)
            {
                q = " WHERE SdReservations.DateDepart>@DateArrival AND SdReservations.DateArrival<=@DateDepart";
            }
            else if (pReservationByStruct.Departure)
            {
                q = " WHERE SdReservations.DateDepart>=@DateArrival AND SdReservations.DateDepart<=@DateDepart";
            }
            else if (pReservationByStruct.Capture)
            {
                q = " WHERE SdReservations.DateCreated>=@DateArrival AND SdReservations.DateCreated<=@DateDepart";
            }
            else
            {
                q = " WHERE 1=1";
            }

            // Every mode also keeps only active, non-no-show, non-temporary reservations of the
            // active venue.
            q += " AND SdReservations.IsActive = @True AND SdReservations.NoShow = @False AND SdReservations.TempStorage = @False AND SdReservations.VenueID = @VenueID";
            return q;
        }

        /// <summary>
        /// Creates #Res with the IDs of all reservations in scope, applying the date mode, the
        /// status rules and the caller's filter. pFilterSQL may refer to SdReservations and to the
        /// gc, acct_bookedby, p_prod and pt_prod aliases joined here. ReservationID is the table's
        /// primary key.
        /// </summary>
        private string getReservationScopeSQL(ReservationByStruct pReservationByStruct, string pFilterSQL)
        {
            return "CREATE TABLE #Res (ReservationID INT NOT NULL PRIMARY KEY); " +
                "INSERT INTO #Res (ReservationID) SELECT SdReservations.ReservationID FROM SdReservations WITH (NOLOCK) " +
                "LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " gc WITH (NOLOCK) ON gc.ContactID = SdReservations.ContactID " +
                "LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " acct_bookedby WITH (NOLOCK) ON acct_bookedby.AccountID = SdReservations.Other_AccountID " +
                "LEFT JOIN SdlProducts p_prod WITH (NOLOCK) ON p_prod.ProductID = SdReservations.ProductID " +
                "LEFT JOIN SdlProductTypes pt_prod WITH (NOLOCK) ON pt_prod.ProductTypeID = p_prod.ProductTypeID" +
                getReservationBaseWhereSQL(pReservationByStruct) + getStatusWhereString(pReservationByStruct) + pFilterSQL + ";";
        }

        /// <summary>
        /// Fills #Debtor with one sum per in-scope reservation: allocated, non-cancelled payment
        /// lines on non-cancelled account invoices whose transaction is a payment or expense not
        /// tied to a reservation. It must run after #Res exists and before the main SELECT joins
        /// #Debtor.
        /// </summary>
        private string getAllocationsSQL()
        {
            return " SELECT si.ReservationID AS DebtorResID, ISNULL(SUM(sit.Amount), 0) AS DebtorAlloc INTO #Debtor FROM #Res res_debtor " +
                "INNER LOOP JOIN SdInvoices si WITH (NOLOCK) ON si.ReservationID = res_debtor.ReservationID " +
                    "INNER LOOP JOIN SxInvoiceTransaction sit WITH (NOLOCK) ON sit.InvoiceID = si.InvoiceID " +
                    "INNER LOOP JOIN SdTransactions sdt WITH (NOLOCK) ON sdt.TransactionID = sit.TransactionID " +
                "WHERE si.AccountID IS NOT NULL AND si.IsCancelled = @False AND sit.IsCancelled = @False AND sit.IsPayment = @True " +
                    "AND sdt.Cancel_TransactionID IS NULL AND (sdt.PaymentTypeID IS NOT NULL OR sdt.ExpenseTypeID IS NOT NULL) " +
                    "AND sit.IsAllocated = @True AND sdt.ReservationID IS NULL GROUP BY si.ReservationID;";
        }

        /// <summary>
        /// Returns every non-cancelled transaction of the active venue that belongs to an in-scope
        /// reservation, tagged with EffResID. A transaction with Conf_ReservationID set is counted
        /// under that reservation. The second half matches by ReservationID only when
        /// Conf_ReservationID is NULL, so no transaction is counted twice.
        /// </summary>
        private string getScopedTransactionsSQL()
        {
            string sqlCols = " t.Amount, t.Package_RateNameID, t.ProductID, t.PaymentTypeID, t.ExpenseTypeID, t.LevyID, t.ReservationID";
            string sqlWhere = " WHERE t.VenueID = @VenueID AND t.Cancel_TransactionID IS NULL";
            return "SELECT r.ReservationID AS EffResID," + sqlCols + " FROM SdTransactions t WITH (NOLOCK, FORCESEEK) " +
                "INNER JOIN #Res r ON r.ReservationID = t.Conf_ReservationID" + sqlWhere +
                " UNION ALL " +
                "SELECT r.ReservationID AS EffResID," + sqlCols + " FROM SdTransactions t WITH (NOLOCK, FORCESEEK) " +
                "INNER JOIN #Res r ON r.ReservationID = t.ReservationID" + sqlWhere + " AND t.Conf_ReservationID IS NULL";
        }

        /// <summary>
        /// Each unticked status adds a condition excluding it, but tentative reservations stay
        /// unless Tentative is also unticked, which removes all of them. Example: Confirmed
        /// unticked and Tentative ticked drops confirmed reservations but keeps confirmed ones
        /// marked tentative.
        /// </summary>
        private string getStatusWhereString(ReservationByStruct pReservationByStruct)
        {
            string sql = "";
            string tentativeSql = " OR SdReservations.IsTentative = @True";

            if (!pReservationByStruct.Provisional) sql += " AND (SdReservations.ReservationStatusID <> @Provisional" + tentativeSql + ")";
            if (!pReservationByStruct.Tentative) sql += " AND (SdReservations.IsTentative = @False)";
            if (!pReservationByStruct.Confirmed) sql += " AND (SdReservations.ReservationStatusID <> @Confirmed" + tentativeSql + ")";
            if (!pReservationByStruct.InHouse) sql += " AND (SdReservations.ReservationStatusID <> @InHouse" + tentativeSql + ")";
            if (!pReservationByStruct.ActiveOut) sql += " AND (SdReservations.ReservationStatusID <> @ActiveOut" + tentativeSql + ")";
            if (!pReservationByStruct.CheckedOut) sql += " AND (SdReservations.ReservationStatusID <> @CheckedOut" + tentativeSql + ")";
            if (!pReservationByStruct.Blocked) sql += " AND (SdReservations.ReservationStatusID <> @Blocked" + tentativeSql + ")";
            return sql;
        }

        /// <summary>
        /// Builds the columns on first use. It then writes an optional bold group name row merged
        /// over the first three columns and a bold sticky header row with every column title.
        /// </summary>
        private void printReportHeader(string pGroupName, ReservationByStruct pReservationByStruct)
        {
            if (mColumns == null)
            {
                mColumns = buildColumns(pReservationByStruct);
                // buildColumns adds the Guest Email column unconditionally, so this lookup finds
                // it.
                mLabelCol = mColumns.FindIndex(c => c.Header == GuestEmailHeader);
            }

            // A blank or whitespace-only group name skips the name row, as in the ReservationList
            // and empty-voucher reports.
            if (pGroupName.Trim() != "")
		    {
				// The post-increment places the header row on the row after the name.
				SheetRow groupNameRow = newSheetRow(mRow++, true);
                groupNameRow.MergeGroupName = true;
				put(groupNameRow, 0, pGroupName.Trim());
			}

		    SheetRow row = newSheetRow(mRow, bold: true);
		    row.Sticky = true;
		    for (int i = 0; i < mColumns.Count; i++) put(row, i, mColumns[i].Header);
		    mRow++;
        }

        /// <summary>
        /// Defines the columns in the order printReservationRows writes cells: fixed columns,
        /// columns that depend on the report kind, then the user-selected extras. Money columns use
        /// a currency format built from the venue's currency symbol.
        /// </summary>
        private List<SheetColumn> buildColumns(ReservationByStruct pReservationByStruct)
        {
            var L = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var C = ReportBuilder.XLDrawingHorizontalAlignment.center;
            var R = ReportBuilder.XLDrawingHorizontalAlignment.right;

            string cf = ClosedXML.BuildCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);

            bool list = mReportName == WebReportName.ReservationList;
            List<SheetColumn> cols = new List<SheetColumn>();
            addColumn(cols, "Room Code", 10, L, GeneralFormat);
            addColumn(cols, "Room Description", 15, L, GeneralFormat);
            addColumn(cols, "Room Type ", 11, L, GeneralFormat);
            addColumn(cols, "Conf / Group Name", 13, L, GeneralFormat);
            addColumn(cols, "Booked By", 17, L, GeneralFormat);
            // This column exists only when whereString also selects the booked-by contact name,
            // which keeps cells and columns aligned.
            if (mReportName == WebReportName.BookedBy && pReservationByStruct.BookedByContact)
            {
                addColumn(cols, "Booked By Contact", 14, L, GeneralFormat);
            }
            addColumn(cols, "Payment Resp.", 17, L, GeneralFormat);
            addColumn(cols, "Int. Tour Operator", 17, L, GeneralFormat);
            addColumn(cols, "Folio", 10, L, WholeNumberFormat);
            addColumn(cols, "Date Created", 11, L, DateFormat);
            addColumn(cols, "Arrival", 10, L, DateFormat);
            addColumn(cols, "Departure", 15, L, DateFormat);
            if (mReportName == WebReportName.BookedBy)
            {
                addColumn(cols, "Guest First Name", 14, L, GeneralFormat);
                addColumn(cols, "Guest Last Name", 14, L, GeneralFormat);
            }
            else
            {
                addColumn(cols, "Guest", 14, L, GeneralFormat);
            }
            addColumn(cols, list ? "Booked By Work Phone" : "Work Phone", 10, L, TextFormat);
            addColumn(cols, list ? "Booked By Cell" : "Cell", 10, L, TextFormat);
            addColumn(cols, "Booked By Email", 17, L, GeneralFormat);
            addColumn(cols, GuestEmailHeader, 20, L, GeneralFormat);
            addColumn(cols, "Adult", 6, C, WholeNumberFormat);
            addColumn(cols, "Child", 6, C, WholeNumberFormat);
            addColumn(cols, "Rate / Package sold", 20, L, GeneralFormat);
            addColumn(cols, "Package Total (Excl. Levies)", 20,R, cf);
            // Eleven money columns, in the order the data, subtotal and grand total rows write
            // them.
            foreach (string s in new string[]{"Accom", "Package Extras (Excl. Levies)", "Conference Room Charges", "Other Charges", "Levies", "Payments", "Expenses", "Refunds", "Commission", "Total", "Nett Revenue"})
                addColumn(cols, s, 15, R, cf);
            addColumn(cols, "Bed Nights", 10, C, WholeNumberFormat);
            addColumn(cols, "Room Nights", 10, C, WholeNumberFormat);
            addColumn(cols, "Username", 10, L, GeneralFormat);
            // Matches the voucher cell that is printed only for the Voucher report.
            if (mReportName == WebReportName.Voucher)
            {
                addColumn(cols, "Voucher", 15, L, GeneralFormat);
            }

            addExtraColumns(cols, pReservationByStruct, cf);

            return cols;
        }

        /// <summary>
        /// Adds one column per selected extra field, in the same order as getExtraFiledsSQLStr and
        /// putExtraFields. CarReg gets a single column that holds both registrations.
        /// </summary>
        private void addExtraColumns(List<SheetColumn> pColumns, ReservationByStruct pReservationByStruct, string pCurrencyFormat)
        {
            var left = ReportBuilder.XLDrawingHorizontalAlignment.left;
            var center = ReportBuilder.XLDrawingHorizontalAlignment.center;

            if (pReservationByStruct.Nationality) addColumn(pColumns, "Nationality", 15, left, GeneralFormat);
            if (pReservationByStruct.BusSource) addColumn(pColumns, "Business Source", 15, left, GeneralFormat);
            if (pReservationByStruct.Province) addColumn(pColumns, "Postal - Province / State", 15, left, GeneralFormat);
            if (pReservationByStruct.CarReg) addColumn(pColumns, "Car Registration", 11, left, GeneralFormat);
            if (pReservationByStruct.BookedBy) addColumn(pColumns, "Booked By", 15, left, GeneralFormat);
            if (pReservationByStruct.PayResp) addColumn(pColumns, "Payment Resp.", 15, left, GeneralFormat);
            // These column titles come from the venue's ReservationText1 and ReservationText2,
            // trimmed.
            if (pReservationByStruct.ResText1) addColumn(pColumns, SdlCache.ActiveVenue.ReservationText1.Trim(), 15, left, GeneralFormat);
            if (pReservationByStruct.ResText2) addColumn(pColumns, SdlCache.ActiveVenue.ReservationText2.Trim(), 15, left, GeneralFormat);
            if (pReservationByStruct.ResType) addColumn(pColumns, "Reser. Type", 15, left, GeneralFormat);
            if (pReservationByStruct.ResStatus) addColumn(pColumns, "Reser. Status", 15, left, GeneralFormat);
            if (pReservationByStruct.Remarks) addColumn(pColumns, "Remarks", 50, left, GeneralFormat);
            if (pReservationByStruct.Discount) addColumn(pColumns, "Discount", 15, ReportBuilder.XLDrawingHorizontalAlignment.right, pCurrencyFormat);
            if (pReservationByStruct.Eta) addColumn(pColumns, "ETA", 8, left, TextFormat);
            if (pReservationByStruct.Etd) addColumn(pColumns, "ETD", 8, left, TextFormat);
            if (pReservationByStruct.Town) addColumn(pColumns, "City/Town", 15, left, GeneralFormat);
            if (pReservationByStruct.WebReference) addColumn(pColumns, "Web Reference", 15, left, GeneralFormat);
            if (pReservationByStruct.ResidentialCountry) addColumn(pColumns, "Residential - Country", 15, left, GeneralFormat);
            if (pReservationByStruct.ResidentialProvince) addColumn(pColumns, "Residential - Province / State", 15, left, GeneralFormat);
            if (pReservationByStruct.PostalCountry) addColumn(pColumns, "Postal - Country", 15, left, GeneralFormat);
            if (pReservationByStruct.ReservationReason) addColumn(pColumns, "Reservation Reason", 15, left, GeneralFormat);
            if (pReservationByStruct.NoVisits) addColumn(pColumns, "No.of Visits", 15, center, GeneralFormat);
            if (pReservationByStruct.Voucher) addColumn(pColumns, "Voucher", 15, left, GeneralFormat);
            if (pReservationByStruct.NoCars) addColumn(pColumns, "No.of Cars", 15, center, GeneralFormat);
        }

        /// <summary>
        /// Converts the width to pixels, e.g. 17 characters become 153.
        /// </summary>
        private void addColumn(List<SheetColumn> pColumns, string pHeader, int pWidth, ReportBuilder.XLDrawingHorizontalAlignment pAlignment, string pNumberFormat)
        {
            pColumns.Add(new SheetColumn
            {
                Header = pHeader,
                Width = pWidth * (int)PixelsPerCharacter,
                Alignment = pAlignment,
                NumberFormat = pNumberFormat
            });
        }

        /// <summary>
        /// Fetches the rows for one filter and prints them as a single group named pGroupName,
        /// setting the date window itself. A failure is logged here and rethrown wrapped, in
        /// addition to the logging done in fetchReservationData.
        /// </summary>
        private async Task printReservationListData(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct, string pFilterSQL, string pOrderBy, string pGroupName, List<DBParam> pFilterParams = null)
        {
            try
            {
                mStartDate = pStartDate;
                mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
                DataTable data = await fetchReservationData(pReservationByStruct, pFilterSQL, pOrderBy, pFilterParams);

                // No rows means no group at all: no name row, header row or Total row.
                if (data.Rows != null && data.Rows.Count > 0)
                {
                    List<DataRow> rows = new List<DataRow>();
                    foreach (DataRow row in data.Rows) rows.Add(row);
                    printReservationRows(rows, pGroupName, pReservationByStruct);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseError, "printReservationListData failed", ex);
                throw new Exception("printReservationListData failed", ex);
            }
        }

        /// <summary>
        /// Runs one batch that creates and fills #Res, builds #Debtor, selects the report rows and
        /// then drops both temp tables. Parameters are the common set followed by the caller's
        /// filter parameters.
        /// </summary>
        private async Task<DataTable> fetchReservationData(ReservationByStruct pReservationByStruct, string pFilterSQL, string pOrderBy, List<DBParam> pFilterParams = null)
        {
            List<DBParam> parms = commonParams(SdlCache.ActiveVenue.VenueID);
            if (pFilterParams != null) parms.AddRange(pFilterParams);

            if (mReportName != WebReportName.ReservationStatuses) mReservationStatus = -1;

            string sql = getReservationScopeSQL(pReservationByStruct, pFilterSQL) + getAllocationsSQL() + " " + whereString(pOrderBy, pReservationByStruct);
            if (!string.IsNullOrEmpty(pOrderBy))
            {
                sql += " ORDER BY " + pOrderBy;
                // ReservationID is added as a tie-breaker so rows within each group come out in
                // ReservationID order.
                if (pOrderBy != "SdReservations.ReservationID") sql += ", SdReservations.ReservationID";
            }
            // Both temp tables are dropped at the end of the same batch that created them.
            sql += "; DROP TABLE #Debtor; DROP TABLE #Res;";
            try
            {
                return await loadTable(sql, parms);
            }
            catch (Exception ex)
            {
                // The full SQL text is logged before the error is rethrown.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DatabaseError, "fetchReservationData failed: " + sql, ex);
                throw new Exception("fetchReservationData SQL error", ex);
            }
        }

        /// <summary>
        /// Opens a database handler, runs the SQL with the given parameters through a data adapter,
        /// and returns the table picked by HelperClass.GetDataSetTable. The using blocks dispose
        /// the handler and adapter.
        /// </summary>
        private async Task<DataTable> loadTable(string pSQL, List<DBParam> pParams)
        {
            using (DatabaseHandlers.DatabaseInterface.IDatabase db = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
                db.CreateCommand(pSQL, null);
                db.SetCommandTimeout(0);
                foreach (DBParam p in pParams) db.AddParameter(pName: p.Name, pType: p.DBType, pValue: p.Value);
                using (DbDataAdapter adapter = await db.CreateAdapter())
                {
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    return HelperClass.GetDataSetTable(ds);
                }
            }
        }

        /// <summary>
        /// Parameters any query here may use: the date window, boolean constants, the venue, status
        /// IDs, product type values, payment and expense type IDs, and the custom rate ID. The
        /// dates are read from mStartDate and mEndDate when this runs, so the window must be set
        /// first.
        /// </summary>
        private List<DBParam> commonParams(int pVenueID)
        {
            return new List<DBParam>
            {
                param("@DateArrival", DbType.DateTime, mStartDate),
                param("@DateDepart", DbType.DateTime, mEndDate),
                param("@True", DbType.Boolean, true),
                param("@False", DbType.Boolean, false),
                param("@VenueID", DbType.Int32, pVenueID),
                param("@Provisional", DbType.Int32, 0),
                param("@Confirmed", DbType.Int32, 1),
                param("@InHouse", DbType.Int32, 2),
                param("@ActiveOut", DbType.Int32, 4),
                param("@CheckedOut", DbType.Int32, 3),
                param("@Blocked", DbType.Int32, 5),
                param("@CustomRateNameID", DbType.Int32, CustomRateNameID),
                param("@Accommodation", DbType.Byte, (byte)0),
                param("@Conference", DbType.Byte, (byte)2),
                param("@Refund", DbType.Int32, 25),
                param("@RefundBankTransfer", DbType.Int32, 29),
                param("@RefundCash", DbType.Int32, 27),
                param("@RefundCreditCard", DbType.Int32, 28),
                param("@RetainedCredit", DbType.Int32, 31),
                param("@Commissions", DbType.Int32, 2),
                param("@Discount", DbType.Int32, 5)
            };
        }

        private static List<DBParam> selectedID(int pID)
        {
            return new List<DBParam> { param("@SelectedID", DbType.Int32, pID) };
        }

        private static DBParam param(string pName, DbType pType, object pValue)
        {
            return new DBParam { Name = pName, DBType = pType, Value = pValue };
        }

        /// <summary>
        /// Trims the text and replaces straight apostrophes with ’. Empty or null text becomes
        /// DBNull when pMayNull is set, and "?" otherwise.
        /// </summary>
        private static object sqlTextValue(string pText, bool pMayNull)
        {
            string text = pText?.Trim() ?? "";
            if (text.Length == 0) return pMayNull ? (object)DBNull.Value : "?";
            return text.Replace("'", "’");
        }

        /// <summary>
        /// Venue ID and display name pair returned by getVenueNamesOnReservations.
        /// </summary>
        private struct VenueNameID
        {
            public int VenueID;
            public string Name;
        }

        /// <summary>
        /// Writes one group: a gap row, the header rows, one grid row per DataRow and a bold Total
        /// row, then adds the group's totals to the grand totals. Columns are read strictly by
        /// position, so i must follow the SELECT order of whereString and c the column order of
        /// buildColumns.
        /// </summary>
        private void printReservationRows(List<DataRow> pRows, string pGroupName, ReservationByStruct pReservationByStruct)
        {
            int resId = -1;
            int i = 0;
            int adults = 0;
            int children = 0;
            int tAdults = 0;
            int tChildren = 0;
            string groupName = "";
            string bookedByName = "";
            string payRespName = "";
            string tourOperatorName = "";
            string bookedByContact = "";
            DateTime dateCreated, dateArrival, dateDepart;
            decimal package, packageExtras, accom, conf, charges, payments, expenses, commissions, levies, refund, rooms, beds;
            package = packageExtras = accom = conf = charges = payments = expenses = commissions = levies = refund = rooms = beds = 0;
            decimal tPackage = 0, tPackageExtras = 0, tAccom = 0, tConf = 0, tCharges = 0, tPayments = 0, tExpenses = 0, tRefund = 0, tLevies = 0, tCommissions = 0;

            // Leaves a blank row before the group, so the first group starts at grid row 1 and row
            // 0 stays unused.
            mRow++;
            printReportHeader(pGroupName, pReservationByStruct);
            // BookedBy reports split the guest name into two columns and, with BookedByContact,
            // also add the booked-by contact column.
            bool brByR = mReportName == WebReportName.BookedBy;
            bool brByRGuest = brByR && pReservationByStruct.BookedByContact;
            bool isVoucher = mReportName == WebReportName.Voucher;
            foreach(DataRow row in pRows)
            {
                SheetRow sheetRow = newSheetRow(mRow, false);
				int c = 0;
				i = 0;
				resId = DBUtils.SQLObjectGetId(row[i++]);
				string sRoomCode = DBUtils.SQLObjectGetString(row[i++]);
                string roomDescription = DBUtils.SQLObjectGetString(row[i++]);
                string roomType = DBUtils.SQLObjectGetString(row[i++]);
				groupName = DBUtils.SQLObjectGetString(row[i++]).Trim();
				bookedByName = DBUtils.SQLObjectGetString(row[i++]);
                payRespName = DBUtils.SQLObjectGetString(row[i++]);
                tourOperatorName = DBUtils.SQLObjectGetString(row[i++]);
				dateCreated = DBUtils.SQLObjectGetDateTime(row[i++]);
				dateArrival = DBUtils.SQLObjectGetDateTime(row[i++]);
				dateDepart = DBUtils.SQLObjectGetDateTime(row[i++]);
				// The contact column comes right after DateDepart in the SELECT, so it is read
				// here even though its cell is written later.
				if (brByRGuest) {
                    bookedByContact = DBUtils.SQLObjectGetString(row[i++]);
				}

				put(sheetRow, c++, sRoomCode);
				put(sheetRow, c++, roomDescription);
				put(sheetRow, c++, roomType);
                put(sheetRow, c++, groupName);
                // An empty booking or payment account name shows as "<Guest>", and an empty tour
                // operator shows as "<Unspecified>".
                put(sheetRow, c++, string.IsNullOrEmpty(bookedByName) ? "<Guest>" : bookedByName);
                // With BookedByContact the contact cell always gets a value. It shows the contact
                // name, "<None>" for an account without one, or "<Guest>" when there is no booking
                // account.
                if (brByRGuest && !string.IsNullOrEmpty(bookedByName)) {
                    put(sheetRow, c++, (string.IsNullOrEmpty(bookedByContact) ? "<None>" : bookedByContact));
                } else if (brByRGuest && string.IsNullOrEmpty(bookedByName)) {
                    put(sheetRow, c++, (string.IsNullOrEmpty(bookedByContact) ? "<Guest>" : bookedByContact));
                }
                put(sheetRow, c++, string.IsNullOrEmpty(payRespName) ? "<Guest>" : payRespName);
                put(sheetRow, c++, string.IsNullOrEmpty(tourOperatorName) ? "<Unspecified>" : tourOperatorName);
				// resId is an int, so put formats it with the Folio column's whole-number format.
				put(sheetRow, c++, resId);
				// Dates are passed as DateTime.ToString text and formatted through the cell text
				// formatter with the column's date format.
				put(sheetRow, c++, dateCreated.ToString());
				put(sheetRow, c++, dateArrival.ToString());
				put(sheetRow, c++, dateDepart.ToString());
                if (brByR) {
                    put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]));
                    put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]));
                } else {
                    put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]).Trim());
                }
                // The four strings are work phone, cell, booked-by email and guest email, in
                // SELECT order.
                put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]).Trim());
				put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]).Trim());
				put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]).Trim());
				put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]).Trim());
                // Adults and children are added to the group totals as they are read; isConference
                // is read next, before the rate column.
                tAdults += (adults = Convert.ToInt16(row[i++]));
				tChildren += (children = Convert.ToInt16(row[i++]));
				bool isConference = Convert.ToBoolean(row[i++]);
				put(sheetRow, c++, (adults));
				put(sheetRow, c++, (children));
				// Rate or package name, already resolved to the custom rate label by the SQL where
				// applicable.
				put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]).Trim());
                package = DBUtils.SQLObjectGetDecimal(row[i++]);
                accom = DBUtils.SQLObjectGetDecimal(row[i++]);
                conf = DBUtils.SQLObjectGetDecimal(row[i++]);
                charges = DBUtils.SQLObjectGetDecimal(row[i++]);
                payments = DBUtils.SQLObjectGetDecimal(row[i++]);
                expenses = DBUtils.SQLObjectGetDecimal(row[i++]);
                refund = DBUtils.SQLObjectGetDecimal(row[i++]);
                levies = DBUtils.SQLObjectGetDecimal(row[i++]);
                commissions = DBUtils.SQLObjectGetDecimal(row[i++]);

                // PackageExtras is the last money column in the SELECT but is written third, after
                // Accom.
                packageExtras = DBUtils.SQLObjectGetDecimal(row[i++]);

                tPackage += package;
                tPackageExtras += packageExtras;
                tAccom += accom;
                tConf += conf;
                tCharges += charges;
                tPayments += payments;
                tExpenses += expenses;
                tRefund += refund;
                tLevies += levies;
                tCommissions += commissions;

				put(sheetRow, c++, package);
				put(sheetRow, c++, accom);
				put(sheetRow, c++, packageExtras);
                put(sheetRow, c++, conf);
				put(sheetRow, c++, charges);
				put(sheetRow, c++, levies);
				put(sheetRow, c++, payments);
                put(sheetRow, c++, expenses);
                put(sheetRow, c++, refund);
                put(sheetRow, c++, commissions);
                // Total adds every money column except Package Total; Nett Revenue on the next
                // line also leaves out payments and refunds.
                put(sheetRow, c++, accom + conf + charges + payments + expenses + levies + commissions + packageExtras + refund);
                put(sheetRow, c++, accom + conf + commissions + levies + expenses + charges + packageExtras);
                // Nights are the whole days between the departure and arrival dates, ignoring
                // times, and bed nights multiply that by all guests. Example: 2 adults and 1 child
                // staying 3 nights give 9 bed nights and 3 room nights. Conference reservations
                // get blank cells and add nothing.
                if (!isConference) {
					int totalNights = (int)(dateDepart.Date - dateArrival.Date).TotalDays;
					put(sheetRow, c++, ((adults + children) * totalNights).ToString());
					put(sheetRow, c++, totalNights.ToString());
					beds += ((adults + children) * totalNights);
					rooms += totalNights;
				} else {
					put(sheetRow, c++, "");
					put(sheetRow, c++, "");
				}
				// Username comes before the voucher column in the SELECT.
				put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]).Trim());//SdUsers.Username
                if (isVoucher) {
				    put(sheetRow, c++, DBUtils.SQLObjectGetString(row[i++]).Trim());//SdReservations.Voucher
                } else {
                    // The voucher column is always selected, so its index is skipped when it is
                    // not shown, keeping the extra fields aligned.
                    i++;
                }
                // Extra fields start right after the voucher column, in both the data row and the
                // grid.
                c = putExtraFields(sheetRow, c, row, i, pReservationByStruct);

                mRow++;
            }

            // Group totals join the grand totals only after all rows are written. beds and rooms
            // are decimals, so put formats them as numbers.
            mTotalPackage += tPackage;
            mTotalAccom += tAccom;
            mTotalPackageExtras += tPackageExtras;
            mTotalConf += tConf;
            mTotalCharges += tCharges;
            mTotalPayments += tPayments;
            mTotalExpenses += tExpenses;
            mTotalRefund += tRefund;
            mTotalLevies += tLevies;
            mTotalCommissions += tCommissions;
			mTotalBeds += beds;
			mTotalRooms += rooms;
			mTotalAdults += tAdults;
			mTotalChildren += tChildren;

		    // The Total row starts at the Guest Email column and follows the same cell layout as
		    // the Grand Total row.
		    SheetRow row2 = newSheetRow(mRow, bold: true);
		    int col = mLabelCol;
		    put(row2, col++, "Total");
		    put(row2, col++, tAdults.ToString(WholeNumberFormat));
		    put(row2, col++, tChildren.ToString(WholeNumberFormat));
		    put(row2, col++, "");
		    put(row2, col++, tPackage);
		    put(row2, col++, tAccom);
            put(row2, col++, tPackageExtras);
            put(row2, col++, tConf);
		    put(row2, col++, tCharges);
		    put(row2, col++, tLevies);
		    put(row2, col++, tPayments);
            put(row2, col++, tExpenses);
            put(row2, col++, tRefund);
            put(row2, col++, tCommissions);
		    put(row2, col++, tAccom + tConf + tCharges + tPayments + tExpenses + tLevies + tCommissions + tPackageExtras + tRefund);
		    put(row2, col++, tAccom + tConf + tCharges + tCommissions + tLevies + tExpenses + tPackageExtras);
		    put(row2, col++, beds);
		    put(row2, col++, rooms);
		    mRow++;
        }


        /// <summary>
        /// Writes the optional fields from data index pIndex and grid column pCol onward, in the
        /// order of getExtraFiledsSQLStr, and returns the next free grid column.
        /// </summary>
        private int putExtraFields(SheetRow pRow, int pCol, DataRow pData, int pIndex, ReservationByStruct pReservationByStruct)
        {
            int col = pCol;
            int i = pIndex;

            if (pReservationByStruct.Nationality) put(pRow, col++, DBUtils.SQLObjectGetString(pData[i++]).Trim());
            if (pReservationByStruct.BusSource) put(pRow, col++, DBUtils.SQLObjectGetString(pData[i++]).Trim());
            if (pReservationByStruct.Province) put(pRow, col++, DBUtils.SQLObjectGetString(pData[i++]).Trim());
            if (pReservationByStruct.CarReg)
            {
                string strConcat = DBUtils.SQLObjectGetString(pData[i++]).Trim();
                // Two registrations become one cell joined by ", ", e.g. "ABC 1" and "XYZ 2" give
                // "ABC 1, XYZ 2"; a null second registration adds nothing.
                strConcat += pData.IsNull(i) ? "" : ", " + DBUtils.SQLObjectGetString(pData[i]).Trim();
                put(pRow, col++, strConcat);
                i++;
            }
            if (pReservationByStruct.BookedBy)
            {
                // A null booked-by or payment account name shows as "Guest"; the index still
                // advances past the column.
                put(pRow, col++, pData.IsNull(i) ? "Guest" : DBUtils.SQLObjectGetString(pData[i]).Trim());
                i++;
            }
            if (pReservationByStruct.PayResp)
            {
                put(pRow, col++, pData.IsNull(i) ? "Guest" : DBUtils.SQLObjectGetString(pData[i]).Trim());
                i++;
            }
            // Each remaining flag selects exactly one column, so one loop reads them all. The
            // array order must match getExtraFiledsSQLStr.
            bool[] targetFields = { pReservationByStruct.ResText1, pReservationByStruct.ResText2, pReservationByStruct.ResType,
                                    pReservationByStruct.ResStatus, pReservationByStruct.Remarks, pReservationByStruct.Discount,
                                    pReservationByStruct.Eta, pReservationByStruct.Etd, pReservationByStruct.Town,
                                    pReservationByStruct.WebReference, pReservationByStruct.ResidentialCountry,
                                    pReservationByStruct.ResidentialProvince, pReservationByStruct.PostalCountry,
                                    pReservationByStruct.ReservationReason, pReservationByStruct.NoVisits, pReservationByStruct.Voucher,
                                    pReservationByStruct.NoCars };
            foreach (bool isTarget in targetFields)
            {
                if (isTarget)
                {
                    put(pRow, col++, DBUtils.SQLObjectGetString(pData[i++]).Trim());
                }
            }

            return col;
        }

        /// <summary>
        /// Stores the display text for one cell using the column's number format. Strings go
        /// through the cell text formatter, ints and decimals through formatNumber, and any other
        /// type throws with the column header in the message.
        /// </summary>
        private void put(SheetRow pRow, int pCol, object pValue)
        {
            string numberFormat = mColumns[pCol].NumberFormat;

            if (pValue is string text)
            {
                pRow.Texts[pCol] = getCellText(text, numberFormat);
            }
            // formatNumber uses the same format that Excel applies to the numeric cell,
            // so the grid and the spreadsheet read the same.
            else if (pValue is int intValue)
            {
                pRow.Texts[pCol] = formatNumber(intValue.ToString(CultureInfo.InvariantCulture), numberFormat);
            }
            else if (pValue is decimal decimalValue)
            {
                // Zero is sent as "0" whatever its decimal scale. Other values use invariant text
                // so that double.Parse reads them the same way under any culture.
                pRow.Texts[pCol] = formatNumber(decimalValue == 0m ? "0" : decimalValue.ToString(CultureInfo.InvariantCulture), numberFormat);
            }
            else
            {
                throw new InvalidOperationException("Unexpected cell value type " + pValue?.GetType().Name + " in " + mColumns[pCol].Header + ".");
            }
        }

        /// <summary>
        /// Empty or null text gives an empty cell without calling the formatter.
        /// </summary>
        private string getCellText(string pText, string pNumberFormat)
        {
            if (string.IsNullOrEmpty(pText)) return "";

            var key = (pNumberFormat, pText);
            if (!mCellTexts.TryGetValue(key, out string result))
            {
                result = mCellText.GetCellText(pText, pNumberFormat);
                mCellTexts.Add(key, result);
            }
            return result;
        }

        /// <summary>
        /// Parses each number format once and rejects invalid ones, then formats the value as a
        /// double in invariant culture. Decimals therefore pass through double precision.
        /// </summary>
        private string formatNumber(string pInvariantText, string pNumberFormat)
        {
            if (!mNumberFormats.TryGetValue(pNumberFormat, out ExcelNumberFormat.NumberFormat format))
            {
                format = new ExcelNumberFormat.NumberFormat(pNumberFormat);
                if (!format.IsValid)
                    throw new InvalidOperationException("Invalid number format " + pNumberFormat + ".");
                mNumberFormats.Add(pNumberFormat, format);
            }

            return format.Format(double.Parse(pInvariantText, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decides whether a booked-by group is printed. The guest group (ID 0 or below) prints
        /// only with pAll or pGuest. An account group must match pBookedBy unless that is -1 and
        /// must be in the lookup; then pAll prints it, type 7 always prints, type 2 needs pAccount,
        /// and other types need pCompany.
        /// </summary>
        private void processBookedByGroup(int pGroupAccountID, List<DataRow> pRows, int pBookedBy, bool pAll, bool pGuest, bool pAccount, bool pCompany, ReservationByStruct pReservationByStruct, Dictionary<int, AccountsStruct> pAccountLookup)
        {
            if (pGroupAccountID <= 0)
            {
                if (pAll || pGuest)
                {
                    printReservationRows(pRows, "Guest", pReservationByStruct);
                }
                return;
            }
            // With any pBookedBy other than -1, only the matching account's group prints, so a
            // value of 0 prints no account group.
            if (pBookedBy != -1 && pBookedBy != pGroupAccountID)
                return;

            // Accounts missing from the lookup are skipped.
            if (!pAccountLookup.TryGetValue(pGroupAccountID, out AccountsStruct acct))
                return;

            // Types 7 and 2 are the same values this class sends as @Staff and @Patron in the
            // booked-by filter.
            if (!pAll && !(pCompany && acct.mAccountTypeID != 2 && acct.mAccountTypeID != 7)
                && !(pAccount && acct.mAccountTypeID == 2)
                && !(acct.mAccountTypeID == 7))
            {
                return;
            }

            printReservationRows(pRows, acct.mName, pReservationByStruct);
        }

        /// <summary>
        /// Follows the same rules as processBookedByGroup but has no guest flag, so the guest group
        /// prints only with pAll. The lookup holds only active accounts, so inactive paying
        /// accounts are never printed.
        /// </summary>
        private void processPayRespGroup(int pGroupAccountID, List<DataRow> pRows, int pBookedBy, bool pAll, bool pAccount, bool pCompany, ReservationByStruct pReservationByStruct, Dictionary<int, AccountsStruct> pAccountLookup)
        {
            if (pGroupAccountID <= 0)
            {
                if (pAll)
                {
                    printReservationRows(pRows, "Guest", pReservationByStruct);
                }
                return;
            }
            if (pBookedBy != -1 && pBookedBy != pGroupAccountID)
                return;

            if (!pAccountLookup.TryGetValue(pGroupAccountID, out AccountsStruct acct))
                return;

            if (!pAll && !(pCompany && acct.mAccountTypeID != 2 && acct.mAccountTypeID != 7)
                && !(pAccount && acct.mAccountTypeID == 2)
                && !(acct.mAccountTypeID == 7))
            {
                return;
            }

            printReservationRows(pRows, acct.mName, pReservationByStruct);
        }
    }
}
