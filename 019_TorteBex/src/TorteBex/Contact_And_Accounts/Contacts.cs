/*
 * Builds a "Contacts" report model: GetContactsReport fixes the date window, MakeColumns defines
 * the layout, and LoadData fills the rows. LoadData first runs SetSqlSuffix, which turns the
 * request parameters into an extra WHERE fragment plus optional province and city values. It then
 * runs GetSQLData, which wraps that fragment in one grouped query over the shared contact tables
 * and binds the date, province and city parameters. Date bounds, the WHERE fragment and the filter
 * values live in instance fields, so SetSqlSuffix must run before GetSQLData on the same instance.
 * Each returned DataRow becomes one report row, with the cells in the same order as the columns.
 */
using ClosedXML;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using static DatabaseHandlers.DatabaseHandler;
using static Infrastructure.Common.Models.SdlReportModels;

namespace TorteBex.Contact_And_Accounts
{
    public class Contacts
    {
        /// <summary>
        /// Static, so every Contacts instance shares one builder, and each constructor call
        /// replaces it.
        /// </summary>
        public static ReportBuilder mBuilder = new ReportBuilder();
        private string mWhereStr;
        private string mProvinceFilter;
        private string mCityFilter;
        private bool mDoDates;
        private DateTime mStartDate;
        private DateTime mEndDate;
        ClosedXML mExcelView;
        int mCol = 1;
        int mRow = 1;
        List<string> description = new List<string>();

        /// <summary>
        /// Starts with date filtering off; only GetContactsReport turns it on.
        /// </summary>
        public Contacts()
        {
            mBuilder = new ReportBuilder();
            mDoDates = false;
        }

        /// <summary>
        /// Entry point that returns a report with one section. The row loading is awaited before
        /// the section is added, so the returned model is complete.
        /// </summary>
        public async Task<ReportModel> GetContactsReport(DateTime pStartDate, DateTime pEndDate, ContactReportModel pParams)
        {
            List<string> description = new List<string>();
            description.Add("This report generates a list of contacts and gives the user the option of specifying which contact type the report should display (eg.companies/agents/employees), if not all.");
            description.Add("To only show contacts from a specific country, user is given the option of specifying which countries contacts to display.");
            description.Add("The option is given for users to only display contacts where the arrival or departure dates fall between the user specified time period.");            
            description.Add("The contacts are listed in numerical order according to the contact IDs.");
            // If both radio buttons are set, dates are still used; SetSqlSuffix then filters on
            // arrival, because it checks ArrivalRadioButton first.
            if (pParams.ArrivalRadioButton || pParams.DepartureRadioButton)
            {
                mDoDates = true;
                mStartDate = pStartDate.Date;
                // Widens the end to the last second of its day, so a whole end day is included.
                // For example, an end value at 10:30 on day D becomes D 23:59:59 after .Date, +1
                // day and -1 second.
                mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            }
            else
            {
                // Without a date filter, both bounds are the current date. That still fills the
                // report header and keeps the bounds away from SqlDateTime.MinValue for
                // GetSQLData.
                mStartDate = Methods.GetCurrentDate();
                mEndDate = Methods.GetCurrentDate();
            }
            var toReturn = new ReportModel("Contacts",new List<string>(), description, mStartDate, mEndDate, true);
            // The generated time is stored as a preformatted day-first string, not a DateTime.
            toReturn.DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");
            ReportModel.Section contactsInfo = mBuilder.NewSection();
            contactsInfo.Columns.AddRange(MakeColumns());
            contactsInfo.Rows.AddRange(await LoadData(pParams));
            toReturn.AddSection(contactsInfo);
            return toReturn;
        }


        /// <summary>
        /// Defines 23 sticky columns. Their order must match the order of cells added in LoadData,
        /// because rows are matched to columns by position.
        /// </summary>
        private List<ReportModel.Column> MakeColumns()
        {
            List<ReportModel.Column> toReturn = new List<ReportModel.Column>();

            ReportModel.Column col = mBuilder.NewColumn("Contact ID", true, false, "", "", 0, 0, 75);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Title", true, false, "", "", 0, 0, 50);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("First Name", true, false, "", "", 0, 0, 135);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Last Name", true, false, "", "", 0, 0, 135);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Anniversary", true, false, "", "", 0, 0, 125);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Birthday", true, false, "", "", 0, 0, 125);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Email Address", true, false, "", "", 0, 0, 300);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Work Tel. No.", true, false, "", "", 0, 0, 135);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Work Fax. No.", true, false, "", "", 0, 0, 135);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Work Address", true, false, "", "", 0, 0, 250);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Mobile", true, false, "", "", 0, 0, 135);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Special Requirement", true, false, "", "", 0, 0, 500);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Company Name", true, false, "", "", 0, 0, 200);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Contact Type", true, false, "", "", 0, 0, 150);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Nationality", true, false, "", "", 0, 0, 200);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Residential Country", true, false, "", "", 0, 0, 200);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Residential Province", true, false, "", "", 0, 0, 200);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Residential City", true, false, "", "", 0, 0, 200);
            col.Style.Sticky = true;
            toReturn.Add(col);
            // The extra trailing arguments center the visit count; Guest Consent below uses the
            // same form.
            col = mBuilder.NewColumn("Visits", true, false, "", "", 0, 0, 50, 0, ReportBuilder.XLDrawingHorizontalAlignment.center);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Date Created", true, false, "", "", 0, 0, 125);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("ID Number", true, false, "", "", 0, 0, 150);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Passport", true, false, "", "", 0, 0, 150);
            col.Style.Sticky = true;
            toReturn.Add(col);
            col = mBuilder.NewColumn("Guest Consent", true, false, "", "", 0, 0, 100, 0, ReportBuilder.XLDrawingHorizontalAlignment.center);
            col.Style.Sticky = true;
            toReturn.Add(col);
            return toReturn;
        }

        


        /// <summary>
        /// Runs SetSqlSuffix before GetSQLData, because the query text and its parameters come from
        /// the fields that SetSqlSuffix resets and fills on every call.
        /// </summary>
        async private Task<List<ReportModel.Row>> LoadData(ContactReportModel pParams)
        {
            List<ReportModel.Row> mRow = new List<ReportModel.Row>();
            await SetSqlSuffix(pParams);
            var data = await GetSQLData(pParams);
            foreach (DataRow dr in data.Rows)
            {
                ReportModel.Row row = mBuilder.NewRow();
                // Cells read the result by column index, so any change to the SELECT list in
                // GetSQLData must be reflected here.
                row.Cells.Add(mBuilder.NewCell((DBUtils.SQLObjectGetId(dr[0])).ToString()));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[1])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[2])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[3])));
                // A date that comes back as SqlDateTime.MinValue is shown as an empty cell; any
                // other date is written as day/month/year. The Birthday and Date Created cells use
                // the same rule.
                if (DBUtils.SQLObjectGetDateTime(dr[4]) == SqlDateTime.MinValue)
                {
                    row.Cells.Add(mBuilder.NewCell(""));
                }
                else
                {
                    row.Cells.Add(mBuilder.NewCell((DBUtils.SQLObjectGetDateTime(dr[4])).ToString("dd/MM/yyyy")));
                }
                if (DBUtils.SQLObjectGetDateTime(dr[5]) == SqlDateTime.MinValue)
                {
                    row.Cells.Add(mBuilder.NewCell(""));
                }
                else
                {
                    row.Cells.Add(mBuilder.NewCell((DBUtils.SQLObjectGetDateTime(dr[5])).ToString("dd/MM/yyyy")));
                }
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[6])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[7])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[8])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[9])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[10])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[11])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[12])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[13])));
                // The nationality name is blanked when it equals "<Unspecified>". The home country
                // below uses the same text. The province and city checks compare against the
                // spaced form "< Unspecified >".
                row.Cells.Add(mBuilder.NewCell((!(DBUtils.SQLObjectGetString(dr[14]).Equals("<Unspecified>")) ? DBUtils.SQLObjectGetString(dr[14]) : "")));
                row.Cells.Add(mBuilder.NewCell((!(DBUtils.SQLObjectGetString(dr[16]).Equals("<Unspecified>")) ? DBUtils.SQLObjectGetString(dr[16]) : "")));
                row.Cells.Add(mBuilder.NewCell((!(DBUtils.SQLObjectGetString(dr[17]).Equals("< Unspecified >")) ? DBUtils.SQLObjectGetString(dr[17]) : "")));
                row.Cells.Add(mBuilder.NewCell((!(DBUtils.SQLObjectGetString(dr[18]).Equals("< Unspecified >")) ? DBUtils.SQLObjectGetString(dr[18]) : "")));
                // Index 19 is the visit count, which the query already turns into 0 when there are
                // no visits.
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[19]), -1, ReportModel.EntityTypeEnum.Null, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                // Date Created is index 15 in the query but is placed after Visits here, to match
                // the column order in MakeColumns.
                if (DBUtils.SQLObjectGetDateTime(dr[15]) == SqlDateTime.MinValue)
                {
                    row.Cells.Add(mBuilder.NewCell(""));
                }
                else
                {
                    row.Cells.Add(mBuilder.NewCell((DBUtils.SQLObjectGetDateTime(dr[15])).ToString("dd/MM/yyyy")));
                }
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[20])));
                row.Cells.Add(mBuilder.NewCell(DBUtils.SQLObjectGetString(dr[21])));
                // The consent flag is shown as "Yes" when true and "No" otherwise.
                row.Cells.Add(mBuilder.NewCell(((!DBUtils.SQLGetObjectBoolean(dr[22]))) ? "No" : "Yes", -1, ReportModel.EntityTypeEnum.Null, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                mRow.Add(row);
            }
            return mRow;
        }


        /// <summary>
        /// Builds and runs the contact query, then returns the first table of the result set. Table
        /// names come from GarletorCache, and mWhereStr is inserted inside the inner subquery, so
        /// its conditions apply to raw contact rows before grouping.
        /// </summary>
        async private Task<DataTable> GetSQLData(ContactReportModel pParams)
        {
            string ContactsTable = GarletorCache.GetSharedTableName("SdContacts");
            string TitlesTable = GarletorCache.GetSharedTableName("GarletorTitles");
            string CountriesTable = GarletorCache.GetSharedTableName("SlCountries");


            // Columns 0 to 22 here are the positions read by LoadData. Rows are sorted by first
            // name and then last name.
            string stringCommand = "SELECT g.ContactID, g.Title, g.Firstname, g.Lastname, g.AnniversaryDate, g.Birthdate, g.EmailAddress, g.TelNumberWork, g.FaxNumberWork, g.AddressWorkAddress, g.TelNumberCell, g."
                                 + "Comment, Acc.Name, ContType.Name, Nationality.[Name], g.DateCreated, HomeCntry.[Name], g.AddressHomeProv, g.AddressHomeCity, ISNULL(Visits.VisitCount, 0), g.IDNo, g.PassportNo, g.GuestConsent "
                                 + "FROM (SELECT MAX(" + ContactsTable + ".ContactID) AS ContactID, MAX(" + TitlesTable + ".Name) AS Title, MAX(Firstname) AS Firstname, ISNULL(Lastname, '') AS Lastname, MAX(AnniversaryDate) AS AnniversaryDate, MAX(Birthdate) AS Birthdate, ISNULL(EmailAddress, '') AS EmailAddress, "
                                 + "MAX(TelNumberWork) AS TelNumberWork, MAX(FaxNumberWork) AS FaxNumberWork, MAX(" + ContactsTable + ".AddressWorkAddress) AS AddressWorkAddress, ISNULL(TelNumberCell, '') AS TelNumberCell, MAX(Comment) AS Comment, MAX(" + ContactsTable + ".AccountID) AS AccountID, MAX(" + ContactsTable + ".ContactTypeID) AS ContactTypeID, "
                                 + ContactsTable + ".CountryID AS CountryID, MAX(" + ContactsTable + ".DateCreated) AS DateCreated, " + ContactsTable + ".AddressHomeCntryID AS AddressHomeCntryID, MAX(AddressHomeProv) AS AddressHomeProv, MAX(AddressHomeCity) AS AddressHomeCity, MAX(IDNo) AS IDNo, MAX(PassportNo) AS PassportNo, GuestConsent "
                                 + "FROM " + ContactsTable + " WITH (NOLOCK) "
                                 + "INNER JOIN " + TitlesTable + " WITH (NOLOCK) ON " + TitlesTable + ".TitleID=" + ContactsTable + ".TitleID "
                                 + "WHERE " + ContactsTable + ".IsActive=" + DatabaseHandler.SQLBoolean(true)
                                 + mWhereStr
                                 + " GROUP BY ISNULL(Firstname, ''), ISNULL(Lastname, ''), ISNULL(EmailAddress, ''), ISNULL(TelNumberCell, ''),  SdContacts.CountryID, SdContacts.AddressHomeCntryID, GuestConsent) g "
                                 + "LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " Acc WITH (NOLOCK) ON Acc.AccountID = g.AccountID "
                                 + "LEFT JOIN " + GarletorCache.GetSharedTableName("GarletorContactTypes") + " ContType WITH (NOLOCK) ON ContType.ContactTypeID = g.ContactTypeID "
                                 + "LEFT JOIN " + CountriesTable + " Nationality WITH (NOLOCK) ON Nationality.CountryID = g.CountryID "
                                 + "LEFT JOIN " + CountriesTable + " HomeCntry WITH (NOLOCK) ON HomeCntry.CountryID = g.AddressHomeCntryID "
                                 + "LEFT JOIN (SELECT SxReservationContacts.ContactID, COUNT(*) AS VisitCount FROM SxReservationContacts WITH (NOLOCK) "
                                 + "WHERE SxReservationContacts.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.IsActive=" + SQLBoolean(true)
                                 + " AND NoShow=" + SQLBoolean(false) + ") GROUP BY SxReservationContacts.ContactID) Visits ON Visits.ContactID = g.ContactID "
                                 + "ORDER BY g.Firstname, g.Lastname ";


            List<DBParam> parameters = new List<DBParam>();

            // The date parameters are bound whenever both bounds differ from SqlDateTime.MinValue,
            // which the values set in GetContactsReport do. The @StartDate and @EndDate
            // placeholders only appear in the query text when SetSqlSuffix added the reservation
            // date condition.
            if (mStartDate != SqlDateTime.MinValue && mEndDate != SqlDateTime.MinValue)
            {
                // Reapplying the end-of-day widening leaves a value already at 23:59:59 unchanged,
                // because .Date removes the time before adding a day.
                mEndDate = mEndDate.Date.AddDays(1).AddSeconds(-1);
                parameters.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date });
                parameters.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate });
            }

            // The province and city values are bound only when SetSqlSuffix set them, which is
            // when it also added the matching LIKE placeholder.
            if (mProvinceFilter != null)
            {
                parameters.Add(new DBParam { Name = "@ProvinceName", DBType = DbType.String, Value = mProvinceFilter });
            }

            if (mCityFilter != null)
            {
                parameters.Add(new DBParam { Name = "@CityName", DBType = DbType.String, Value = mCityFilter });
            }

            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(stringCommand, parameters));
        }

        /// <summary>
        /// Rebuilds mWhereStr from scratch on each call and clears the province and city values, so
        /// settings from an earlier report on this instance do not carry over. Each added piece
        /// begins with " AND " so it can follow the IsActive condition in GetSQLData.
        /// </summary>
        async private Task SetSqlSuffix(ContactReportModel pParams)
        {
            // Contact ID 1 and any contact whose last name is 'Out of Service' are always left
            // out.
            mWhereStr = " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID != " + 1.ToString()
                      + " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname != 'Out of Service'";
            mProvinceFilter = null;
            mCityFilter = null;

            if (mDoDates)
            {
                // Arrival takes priority. The departure date is used only when ArrivalRadioButton
                // is false.
                string Datefilter = pParams.ArrivalRadioButton ? "SdReservations.DateArrival" : "SdReservations.DateDepart";

                string DateFilterSub = " AND " + Datefilter + " >= @StartDate AND " + Datefilter + " <= @EndDate";

                // Keeps a contact only if it is linked to at least one active reservation at the
                // cache's active venue whose chosen date lies between @StartDate and @EndDate,
                // with both bounds included.
                mWhereStr += " AND EXISTS (SELECT 1 FROM SxReservationContacts WITH (NOLOCK) INNER JOIN"
                          + " SdReservations WITH (NOLOCK) ON SdReservations.ReservationID = SxReservationContacts.ReservationID"
                          + " WHERE SxReservationContacts.ContactID = " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID"
                          + " AND SdReservations.IsActive = " + SQLBoolean(true) + " AND SdReservations.VenueID = "
                          + GarletorCache.ActiveVenue.VenueID.ToString()
                          + DateFilterSub + ")";
            }

            // Zero or a negative ID means no filter, for both text ID filters.
            if (pParams.ContactText1ID > 0)
            {
                mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactText1ID = " + pParams.ContactText1ID;
            }

            if (pParams.ContactText2ID > 0)
            {
                mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactText2ID\t = " + pParams.ContactText2ID;
            }

            // Restricts contacts to those with a matching profile instance row. A positive
            // InstanceID matches that one instance. A negative InstanceID loads every instance of
            // the class and joins them with OR, so loaded IDs 4, 7 and 9 give "ProfileInstanceID =
            // 4 OR ProfileInstanceID = 7 OR ProfileInstanceID = 9".
            if (pParams.ClassID > 0)
            {
                mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID IN (SELECT ContactID"
                    + " FROM " + GarletorCache.GetSharedTableName("SxContactProfileInstance") + " WITH (NOLOCK) WHERE ";
                if (pParams.InstanceID > 0)
                    mWhereStr += "ProfileInstanceID = " + pParams.InstanceID;
                else if (pParams.InstanceID < 0 )
                {
                    List<ProfileInstance> instances = await SdlProfiles.LoadInstances(pParams.ClassID);
                    mWhereStr += "ProfileInstanceID = " + instances[0].ID;
                    for (int i = 1; i < instances.Count; i++)
                    {
                        mWhereStr += " OR ProfileInstanceID = " + instances[i].ID;
                    }
                }
                // Closes the IN subquery in every branch. The OR chain is fully inside the
                // parentheses, so it cannot combine with the outer AND conditions.
                mWhereStr += ")";
            }

            // Here 0 is a real filter value; only negative IDs skip it. The nationality, province
            // and city checks below follow the same rule.
            if (pParams.CountryID >= 0)
            {
                mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressHomeCntryID = " + pParams.CountryID;
            }

            if (pParams.NationalityID >= 0)
            {
                mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + pParams.NationalityID;
            }

            if (pParams.ProvinceID >= 0)
            {
                // A null name becomes an empty string. No wildcards are added, so LIKE works as an
                // exact match unless the name itself contains % or _.
                mProvinceFilter = pParams.ProvinceName ?? "";

                mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressHomeProv LIKE @ProvinceName";
            }

            if (pParams.CityID >= 0)
            {
                mCityFilter = pParams.CityName ?? "";

                mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".AddressHomeCity LIKE @CityName";
            }

            // When ticked, only contacts with RedFlag set are kept.
            if (pParams.checkBoxBL)
            {
                mWhereStr += " AND RedFlag = " + SQLBoolean(true);
            }

            // The contact type filter applies only when at least one type box is ticked; with none
            // ticked, every type passes. Each unticked type has its ID excluded. For example,
            // ticking only the customer and employee boxes excludes IDs 3, 4, 10, 5, 6 and 8. Type
            // IDs not in that list, such as 7 or 9, are never excluded.
            if (pParams.CustomerCheckBox || pParams.EmployeeCheckBox || pParams.TravelAgentCheckBox || pParams.TourOperatorCheckBox || pParams.IntTourOperatorCheckBox || pParams.CompanyCheckBox || pParams.OtherCheckBox || pParams.PCOCheckBox)
            {
                if (!pParams.CustomerCheckBox)
                {
                    mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 1.ToString();
                }

                if (!pParams.EmployeeCheckBox)
                {
                    mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 2.ToString();
                }

                if (!pParams.TravelAgentCheckBox)
                {
                    mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 3.ToString();
                }

                if (!pParams.TourOperatorCheckBox)
                {
                    mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 4.ToString();
                }
                if (!pParams.IntTourOperatorCheckBox)
                {
                    mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 10.ToString();
                }
                if (!pParams.CompanyCheckBox)
                {
                    mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 5.ToString();
                }

                if (!pParams.OtherCheckBox)
                {
                    mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 6.ToString();
                }

                if (!pParams.PCOCheckBox)
                {
                    mWhereStr += " AND " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 8.ToString();
                }

            }
        }
    }
}
