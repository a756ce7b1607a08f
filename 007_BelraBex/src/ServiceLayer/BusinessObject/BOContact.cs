/*
 * Contact and guest-survey data access for the partial class SdlContact. It finds a guest by CRS
 * ID or by name and email, counts and lists a contact's reservations, and finds or creates the
 * placeholder contact used for blocked rooms. It also reads and writes guest surveys and deletes
 * contacts. Most methods open their own handle with DatabaseHandler.GetDatabaseHandler("") and map
 * reader columns by position through the DB.SQLGet helpers. Lookups that only yield a ContactID
 * hand off to Load for the full model. SdlCache.ActiveVenue is the state they share: it supplies
 * the venue ID for new models, query filters and log entries.
 */
namespace BelraBex
{
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    using Infrastructure.Common;
    using Infrastructure.Common.Constants;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Threading.Tasks;

    public partial class SdlContact
    {
        /// <summary>
        /// Escapes a value for an SQL string literal by doubling each single quote, so O'Brien
        /// becomes O''Brien. A null input comes back as null.
        /// </summary>
        private static string escapeSql(string pValue)
        {
            return pValue == null ? null : pValue.Replace("'", "''");
        }

        private static async Task<SdlContactModel> loadGuest(string pWhere, string pName, string pSurname, string pEmail, string pChannelEmail, int pContactTypeID)
        {
            // -1 marks no match; only a positive ID leads to the full Load below.
            int contID = -1;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                // TOP 1 with no ORDER BY means that when several contacts match, which one is
                // returned is up to the database.
                DB.CreateCommand("SELECT TOP 1 ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + pWhere +
                    @" AND IsActive=" + DatabaseHandler.SQLBoolean(true) + @" AND ContactTypeID=" + pContactTypeID);
                // All four parameters are bound whatever pWhere uses. Null inputs are sent as
                // empty strings, so a fragment never compares against NULL.
                DB.AddParameter("@Firstname", DbType.String, pName ?? "", ParameterDirection.Input);
                DB.AddParameter("@Lastname", DbType.String, pSurname ?? "", ParameterDirection.Input);
                DB.AddParameter("@EmailAddress", DbType.String, pEmail ?? "", ParameterDirection.Input);
                DB.AddParameter("@ChannelEmailAddress", DbType.String, pChannelEmail ?? "", ParameterDirection.Input);
                object obj = await DB.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the column is null;
                // both leave contID at -1.
                if (obj != null && obj != DBNull.Value)
                {
                    contID = (int)obj;
                }
            }
            // The ID lookup and the full Load use separate connections. The handle above is
            // disposed before Load runs.
            if (contID > 0)
            {
                return await Load(" WHERE ContactID=" + contID, null, null).ConfigureAwait(false);
            }
            return new SdlContactModel(SdlCache.ActiveVenue.VenueID);
        }

        /// <summary>
        /// Finds an existing guest, trying the CRS ID first and then falling back to name and email
        /// matches. Only the first fallback whose required inputs are all non-empty is tried. When
        /// nothing matches, the result is an empty model whose ContactID is not positive.
        /// </summary>
        public static async Task<SdlContactModel> GuestExists(int pCRSContactID, string pName, string pSurname, string pChannelEmail, string pEmail = "", int pContactTypeID = -1)
        {
            // Starts from an empty model, so a skipped or failed CRS lookup still leaves ContactID
            // at or below zero for the check below.
            SdlContactModel contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
            if (pCRSContactID > 0)
            {
                contact = await Load(" WHERE CRSContactID=" + pCRSContactID, null, null).ConfigureAwait(false);
            }
            // The name and email fallbacks run only when the CRS lookup was skipped or found
            // nothing.
            if (contact.ContactID <= 0)
            {
                if (!String.IsNullOrEmpty(pEmail) && !String.IsNullOrEmpty(pName) && !String.IsNullOrEmpty(pSurname) && !String.IsNullOrEmpty(pChannelEmail))
                {
                    // Strictest case, used when all four of name, surname, email and channel email
                    // are given. The guest's email may match either the email column or the
                    // channel email column. A positive pContactTypeID overrides the default type
                    // of 1.
                    contact = await loadGuest("(EmailAddress=@EmailAddress OR ChannelEmailAddress=@ChannelEmailAddress) AND Firstname=@Firstname AND Lastname=@Lastname",
                    pName, pSurname, pEmail, pChannelEmail, pContactTypeID > 0 ? pContactTypeID : 1).ConfigureAwait(false);
                }
                else if (!String.IsNullOrEmpty(pEmail) && !String.IsNullOrEmpty(pName) && !String.IsNullOrEmpty(pSurname))
                {
                    // Used when the channel email is missing. The email must equal EmailAddress
                    // exactly, and both names must match.
                    contact = await loadGuest("EmailAddress=@EmailAddress AND Firstname=@Firstname AND Lastname=@Lastname",
                    pName, pSurname, pEmail, pChannelEmail, pContactTypeID > 0 ? pContactTypeID : 1).ConfigureAwait(false);
                }
                else if (!String.IsNullOrEmpty(pSurname) && !String.IsNullOrEmpty(pEmail) && String.IsNullOrEmpty(pName))
                {
                    // Surname plus email with no first name. As in the first case, the email and
                    // the channel email are matched against their own columns with OR. Because
                    // empty inputs are bound as "", an empty channel email only matches contacts
                    // whose ChannelEmailAddress is an empty string.
                    contact = await loadGuest("Lastname=@Lastname AND (EmailAddress=@EmailAddress OR ChannelEmailAddress=@ChannelEmailAddress)",
                        pName, pSurname, pEmail, pChannelEmail, pContactTypeID > 0 ? pContactTypeID : 1).ConfigureAwait(false);
                }
                else if (!String.IsNullOrEmpty(pName) && !String.IsNullOrEmpty(pSurname))
                {
                    // Name-only match, the weakest case. It defaults to contact type 3 instead of
                    // 1, so only contacts of that type are matched unless pContactTypeID is
                    // positive.
                    contact = await loadGuest("Firstname=@Firstname AND Lastname=@Lastname",
                    pName, pSurname, pEmail, pChannelEmail, pContactTypeID > 0 ? pContactTypeID : 3).ConfigureAwait(false);
                }
            }
            return contact;
        }

        /// <summary>
        /// Counts the contact's links to reservations that are active and not marked no-show. Zero
        /// is accepted as an ID and queried. A negative ID returns 0 without touching the database.
        /// </summary>
        public static async Task<int> CountReservations(int pContactID)
        {
            if (pContactID >= 0)
            {
                return await DBUtils.CountRows("SxReservationContacts", "WHERE ContactID=" + pContactID + @" AND ReservationID IN (SELECT ReservationID FROM SdReservations WHERE IsActive=" +
                DatabaseHandler.SQLBoolean(true) + @" AND NoShow=" + DatabaseHandler.SQLBoolean(false) + ")");
            }
            return 0;
        }

        /// <summary>
        /// Fills a blank work telephone or work fax number from the contact's account. It runs in
        /// the caller's DB handle and transaction. Contacts with no account (AccountID at or below
        /// zero) are returned unchanged.
        /// </summary>
        private static async Task<SdlContactModel> checkContactInfo(SdlContactModel pModel, IDatabase DB, DbTransaction pDBTran)
        {
            if (pModel.AccountID <= 0)
            {
                return pModel;
            }
            // The account is loaded only when one of these fields is blank, which avoids a read
            // for contacts that are already complete. A null EmailAddress does not count as blank
            // here.
            if (pModel.TelNumberWork.Trim().Length <= 0 || pModel.FaxNumberWork.Trim().Length <= 0 || (pModel.EmailAddress != null && pModel.EmailAddress.Trim().Length <= 0))
            {
                SdlAccountModel accountModel = await GarletorAccount.Load(pModel.AccountID, false, null, DB, pDBTran);
                // Each field is copied only where it is blank, so numbers the contact already has
                // are never overwritten by the account's numbers.
                if (pModel.TelNumberWork.Trim().Length <= 0)
                {
                    pModel.TelNumberWork = accountModel.TelNo;
                }
                if (pModel.FaxNumberWork.Trim().Length <= 0)
                {
                    pModel.FaxNumberWork = accountModel.FaxNo;
                }
            }
            return pModel;
        }

        /// <summary>
        /// Thin wrapper over the Load overload that takes an ID. It passes on an optional handle
        /// and transaction so the read can join a caller's transaction.
        /// </summary>
        public static async Task<SdlContactModel> getContact(int contactID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await Load(contactID, DB, pDBTran);
        }
        /// <summary>
        /// Returns the ID of the shared placeholder contact named Blocked / Out of Service, with
        /// contact type 1, creating that contact if none is active.
        /// </summary>
        public static async Task<int> GetBlockedRooContactID(int pActiveUserID)
        {
            int contID = -1;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                // The lookup has no TOP 1. If several such contacts exist, ExecuteScalar returns
                // the first column of the first row.
                string SQLstr = "SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " +
                @"Firstname='Blocked' AND Lastname='Out of Service' AND IsActive=" + DatabaseHandler.SQLBoolean(true) + @" AND ContactTypeID=" + 1;
                DB.CreateCommand(SQLstr);
                object obj = await DB.ExecuteScalar();
                if (obj != null && obj != DBNull.Value)
                {
                    contID = (int)obj;
                }
            }
            // No active placeholder exists, so one is created under the active venue with the
            // venue's default title. Its ContactID comes from the model that Save returns.
            if (contID <= 0)
            {
                SdlContactModel modelContact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                modelContact.TitleID = SdlCache.ActiveVenue.DefaultTitleID;
                modelContact.Firstname = "Blocked";
                modelContact.Lastname = "Out of Service";
                modelContact = await Save(modelContact, pActiveUserID);
                return modelContact.ContactID;
            }
            return contID;
        }

        /// <summary>
        /// Lists the contact's reservations in the active venue, ordered by arrival and then
        /// departure. Each row carries the amount spent and a status-prefixed remark. A
        /// non-positive ID returns an empty list without a query.
        /// </summary>
        public static async Task<List<ContactResHistory>> GetContactReservationHistory(int pContactID)
        {
            List<ContactResHistory> resers = new List<ContactResHistory>();
            if (pContactID <= 0)
            {
                return resers;
            }
            // The subquery sums this contact's transactions on the reservation that have a product
            // and have not been cancelled. If no such transaction exists, SUM yields NULL for that
            // column.
            string SQLstr = @"SELECT SdReservations.ReservationID,ProductID,DateArrival,DateDepart,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE " +
            @"SdTransactions.ReservationID=SdReservations.ReservationID AND VenueID=" + SdlCache.ActiveVenue.VenueID + @" AND ProductID IS NOT NULL AND Cancel_TransactionID IS NULL AND ContactID = " + pContactID + @"),Remarks,IsActive,NoShow " +
            @"FROM SdReservations WITH (NOLOCK)  INNER JOIN " + SdlCache.GetSharedTableName("SxReservationContacts") + @" RC WITH (NOLOCK) ON " +
            @"RC.ReservationID=SdReservations.ReservationID WHERE RC.ContactID = " + pContactID + @"  AND VenueID=" + SdlCache.ActiveVenue.VenueID + @" ORDER BY DateArrival,DateDepart";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader sqlData = await DB.ExecuteReader())
                    {
                        while (await sqlData.ReadAsync())
                        {
                            ContactResHistory res = new ContactResHistory();
                            string remark = "";
                            // Columns are read by position, so the reader indexes must stay in
                            // step with the SELECT list above.
                            res.Folio = await DB.SQLGetId(sqlData, 0);
                            int productID = await DB.SQLGetId(sqlData, 1);
                            res.ProductName = SdhProduct.GetProductName(productID);
                            res.DateArrival = await DB.SQLGetDateTime(sqlData, 2);
                            res.DateDepart = await DB.SQLGetDateTime(sqlData, 3);
                            res.AmountSpent = await DB.SQLGetDecimal(sqlData, 4);
                            remark = await DB.SQLGetString(sqlData, 5);
                            bool isActive = sqlData.GetBoolean(6);
                            bool isNoShow = sqlData.GetBoolean(7);
                            // Status text goes before any existing remark. For example, an
                            // inactive no-show with the remark late becomes Cancelled, No Show -
                            // late. An inactive reservation that is not a no-show with an empty
                            // remark becomes just Cancelled.
                            if (!isActive)
                            {
                                if (isNoShow)
                                {
                                    remark = remark == "" ? "Cancelled, No Show" : "Cancelled, No Show - " + remark;
                                }
                                else
                                {
                                    remark = remark == "" ? "Cancelled" : "Cancelled - " + remark;
                                }
                            }
                            else if (isNoShow)
                            {
                                remark = remark == "" ? "No Show" : "No Show - " + remark;
                            }
                            res.Remarks = remark;
                            resers.Add(res);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped, with the original as the inner exception, so
                // callers must handle it.
                throw new Exception("Could not get information", ex);
            }
            return resers;
        }
        /// <summary>
        /// Lists surveys, newest first. It can filter by contact and by a date range, and it
        /// derives a display colour for each row. A non-positive contact ID or a date not later
        /// than SqlDateTime.MinValue leaves that filter out.
        /// </summary>
        public static async Task<List<GuestSurveyList>> GetGuestSurveysList(int pContactID, DateTime pFrom, DateTime pTo)
        {
            List<GuestSurveyList> surveys = new List<GuestSurveyList>();
            // The venue name is added to the folio text only when the active venue has a
            // ContactDatabaseName.
            bool showVenue = !String.IsNullOrEmpty(SdlCache.ActiveVenue.ContactDatabaseName);
            try
            {
                // The guest name is the Reviewer column for surveys with no contact. Otherwise it
                // is built from the linked contact's first and last name; a null first name gives
                // a leading space, which is trimmed when the row is read.
                string SQLstr = @"SELECT (CASE WHEN (SdSurveys.ContactID IS NULL) THEN Reviewer ELSE (SELECT ISNULL(Firstname,'') + ' ' + Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + @" WITH (NOLOCK) WHERE ContactID=SdSurveys.ContactID) END)," +
                @"CompletedDate,ReservationID,(SELECT SdVenues.Name FROM SdVenues WITH (NOLOCK) WHERE SdVenues.VenueID=(SELECT SdReservations.VenueID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdSurveys.ReservationID))," +
                @"Result1,Result2,Result3,Link,BDCReviewID,Source,Reply,Positive,Negative " +
                @"FROM SdSurveys WITH (NOLOCK)";
                // Tracks whether a WHERE has been written yet, so each later filter adds AND or
                // WHERE as needed.
                bool isFirstWhere = false;
                if (pContactID > 0)
                {
                    SQLstr = SQLstr + @" WHERE ContactID=" + pContactID;
                    isFirstWhere = true;
                }
                if (pFrom > SqlDateTime.MinValue.Value)
                {
                    SQLstr += isFirstWhere ? " AND" : " WHERE";
                    SQLstr += " CompletedDate >= @StartDate";
                    isFirstWhere = true;
                }
                if (pTo > SqlDateTime.MinValue.Value)
                {
                    SQLstr += isFirstWhere ? " AND" : " WHERE";
                    SQLstr += " CompletedDate < @EndDate";
                    isFirstWhere = true;
                }
                SQLstr += " ORDER BY CompletedDate DESC";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    // Both date parameters are bound even when the SQL does not use them. The end
                    // bound is midnight after pTo's day and is compared with <. For example, a pTo
                    // of 15:30 on some day still includes surveys completed at 23:59 on that day.
                    DB.AddParameter("@StartDate", DbType.DateTime, pFrom.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pTo.Date.AddDays(1), ParameterDirection.Input);
                    using (DbDataReader sqlData = await DB.ExecuteReader())
                    {
                        while (await sqlData.ReadAsync())
                        {
                            GuestSurveyList survey = new GuestSurveyList();
                            string guest = await DB.SQLGetString(sqlData, 0);
                            if (!String.IsNullOrEmpty(guest))
                            {
                                guest = guest.Trim();
                            }
                            survey.Guest = guest;
                            survey.CompletedDate = await DB.SQLGetDateTime(sqlData, 1);
                            // The folio is left blank when ReservationID is null or not positive.
                            // With the venue shown, reservation 1234 reads as 1234 (venue name),
                            // and a survey without a reservation reads as just the bracketed name.
                            string folioStr = sqlData.IsDBNull(2) || (await DB.SQLGetId(sqlData, 2) <= 0) ? "" : (await DB.SQLGetId(sqlData, 2)).ToString();
                            survey.ReservationID = await DB.SQLGetId(sqlData, 2);
                            if (showVenue)
                            {
                                folioStr = folioStr + " (" + (await DB.SQLGetString(sqlData, 3)) + ")";
                            }
                            survey.ReservationIDStr = folioStr;
                            // A null score becomes 0 and, like a negative one, is shown as an
                            // empty string. A 0 is what the Black colour test below looks for.
                            int result1 = sqlData.IsDBNull(4) ? 0 : await DB.SQLGetId(sqlData, 4);
                            int result2 = sqlData.IsDBNull(5) ? 0 : await DB.SQLGetId(sqlData, 5);
                            int result3 = sqlData.IsDBNull(6) ? 0 : await DB.SQLGetId(sqlData, 6);
                            survey.Result1 = result1 <= 0 ? "" : result1.ToString();
                            survey.Result2 = result2 <= 0 ? "" : result2.ToString();
                            survey.Result3 = result3 <= 0 ? "" : result3.ToString();
                            survey.Link = await DB.SQLGetString(sqlData, 7);
                            survey.BDCReviewID = await DB.SQLGetString(sqlData, 8);
                            survey.Source = await DB.SQLGetString(sqlData, 9);
                            survey.Reply = await DB.SQLGetString(sqlData, 10);
                            survey.Positive = await DB.SQLGetString(sqlData, 11);
                            survey.Negative = await DB.SQLGetString(sqlData, 12);
                            // Colours for the PMS User Interface
                            survey.Black = false;
                            survey.Red = false;
                            survey.Orange = false;
                            survey.Green = false;
                            // Rows with both a BDCReviewID and a Source follow their own rule.
                            // They are Red only when there is no Reply and both Positive and
                            // Negative text are present; otherwise no colour is set. All other
                            // rows are coloured by their three scores.
                            if (!String.IsNullOrEmpty(await DB.SQLGetString(sqlData, 8)) && !String.IsNullOrEmpty(await DB.SQLGetString(sqlData, 9)))
                            {
                                if (String.IsNullOrEmpty(await DB.SQLGetString(sqlData, 10)) && !String.IsNullOrEmpty(await DB.SQLGetString(sqlData, 11)) &&
                                !String.IsNullOrEmpty(await DB.SQLGetString(sqlData, 12)))
                                {
                                    survey.Red = true;
                                }
                            }
                            else if (result1 == 0 || result2 == 0 || result3 == 0)
                            {
                                survey.Black = true;
                            }
                            else if (result1 < 3 || result2 < 3 || result3 < 3)
                            {
                                survey.Red = true;
                            }
                            else if (result1 == 3 || result2 == 3 || result3 == 3)
                            {
                                survey.Orange = true;
                            }
                            else
                            {
                                survey.Green = true;
                            }
                            surveys.Add(survey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown. The caller gets whatever rows were read before
                // the failure, which may be an empty list.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
            return surveys;
        }

        /// <summary>
        /// Inserts a survey under a new sequence ID and returns true only if exactly one row was
        /// inserted.
        /// </summary>
        public static async Task<bool> AddSurvey(Survey pSurvey)
        {
            bool success = false;
            string SQLstr = @"INSERT INTO SdSurveys(SurveyID,VenueID,ContactID,ReservationID,CompletedDate,Result1,Result2,Result3,Link,ReviewScore,ValueScore,CleanScore,FacilitiesScore,LocationScore,ServiceScore,StaffScore,ComfortScore,BDCReviewID,Reviewer,ReviewHeader,Positive,Negative,ReviewerIsGenius,Source,Reply,RepliedUserID,DateReplied,HotelCode ) VALUES " +
            @"(@SurveyID,@VenueID,@ContactID,@ReservationID,@CompletedDate,@Result1,@Result2,@Result3,@Link,@ReviewScore,@ValueScore,@CleanScore,@FacilitiesScore,@LocationScore,@ServiceScore,@StaffScore,@ComfortScore,@BDCReviewID,@Reviewer,@ReviewHeader,@Positive,@Negative,@ReviewerIsGenius,@Source,@Reply,@RepliedUserID,@DateReplied,@HotelCode)";
            // The ID is drawn and written back to pSurvey before the insert. If the insert fails,
            // pSurvey keeps an ID that was never stored.
            int surveyID = await SdlSequence.GetNextValue("SdSurveys");
            pSurvey.SurveyID = surveyID;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    // SQLSetIdParm and SQLStringPar shape the ID and text values before binding.
                    // The float scores and the Genius flag are bound as they are.
                    DB.AddParameter("@SurveyID", DbType.Int32, DBUtils.SQLSetIdParm(pSurvey.SurveyID), ParameterDirection.Input);
                    DB.AddParameter("@VenueID", DbType.Int32, DBUtils.SQLSetIdParm(pSurvey.VenueID), ParameterDirection.Input);
                    DB.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pSurvey.ContactID), ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, DBUtils.SQLSetIdParm(pSurvey.ReservationID), ParameterDirection.Input);
                    DB.AddParameter("@CompletedDate", DbType.DateTime, pSurvey.CompletedDate, ParameterDirection.Input);
                    DB.AddParameter("@Result1", DbType.Int32, DBUtils.SQLSetIdParm(pSurvey.Result1), ParameterDirection.Input);
                    DB.AddParameter("@Result2", DbType.Int32, DBUtils.SQLSetIdParm(pSurvey.Result2), ParameterDirection.Input);
                    DB.AddParameter("@Result3", DbType.Int32, DBUtils.SQLSetIdParm(pSurvey.Result3), ParameterDirection.Input);
                    DB.AddParameter("@Link", DbType.String, DBUtils.SQLStringPar(pSurvey.Link), ParameterDirection.Input);
                    DB.AddParameter("@ReviewScore", DbType.Single, pSurvey.ReviewScore, ParameterDirection.Input);
                    DB.AddParameter("@ValueScore", DbType.Single, pSurvey.ValueScore, ParameterDirection.Input);
                    DB.AddParameter("@CleanScore", DbType.Single, pSurvey.CleanScore, ParameterDirection.Input);
                    DB.AddParameter("@FacilitiesScore", DbType.Single, pSurvey.FacilitiesScore, ParameterDirection.Input);
                    DB.AddParameter("@LocationScore", DbType.Single, pSurvey.LocationScore, ParameterDirection.Input);
                    DB.AddParameter("@ServiceScore", DbType.Single, pSurvey.ServiceScore, ParameterDirection.Input);
                    DB.AddParameter("@StaffScore", DbType.Single, pSurvey.StaffScore, ParameterDirection.Input);
                    DB.AddParameter("@ComfortScore", DbType.Single, pSurvey.ComfortScore, ParameterDirection.Input);
                    DB.AddParameter("@BDCReviewID", DbType.String, DBUtils.SQLStringPar(pSurvey.BDCReviewID), ParameterDirection.Input);
                    DB.AddParameter("@Reviewer", DbType.String, DBUtils.SQLStringPar(pSurvey.Reviewer), ParameterDirection.Input);
                    DB.AddParameter("@ReviewHeader", DbType.String, DBUtils.SQLStringPar(pSurvey.ReviewHeader), ParameterDirection.Input);
                    DB.AddParameter("@Positive", DbType.String, DBUtils.SQLStringPar(pSurvey.Positive), ParameterDirection.Input);
                    DB.AddParameter("@Negative", DbType.String, DBUtils.SQLStringPar(pSurvey.Negative), ParameterDirection.Input);
                    DB.AddParameter("@ReviewerIsGenius", DbType.Boolean, pSurvey.ReviewerIsGenius, ParameterDirection.Input);
                    DB.AddParameter("@Source", DbType.String, DBUtils.SQLStringPar(pSurvey.Source), ParameterDirection.Input);
                    DB.AddParameter("@Reply", DbType.StringFixedLength, DBUtils.SQLStringPar(pSurvey.Reply), ParameterDirection.Input);
                    DB.AddParameter("@RepliedUserID", DbType.Int32, DBUtils.SQLSetIdParm(pSurvey.RepliedUserID), ParameterDirection.Input);
                    DB.AddParameter("@DateReplied", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pSurvey.DateReplied), ParameterDirection.Input);
                    DB.AddParameter("@HotelCode", DbType.StringFixedLength, DBUtils.SQLStringPar(pSurvey.HotelCode), ParameterDirection.Input);
                    success = await DB.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception ex)
            {
                // Logged under the Booking log type and then rethrown wrapped, so a failure never
                // reaches the false return below.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Booking, "", ex);
                throw new Exception("Could not save survey", ex);
            }
            return success;
        }

        /// <summary>
        /// Loads one survey, by BDCReviewID when that is given and otherwise by SurveyID. With
        /// neither key usable, it returns an empty Survey without a query.
        /// </summary>
        public static async Task<Survey> GetSurvey(string pBDCReviewID, int pSurveyID)
        {
            Survey survey = new Survey();
            if (String.IsNullOrEmpty(pBDCReviewID) && pSurveyID <= 0)
            {
                return survey;
            }
            try
            {
                string SQLstr = @"SELECT ReviewScore,ValueScore,CleanScore,FacilitiesScore,LocationScore,ServiceScore,StaffScore,ComfortScore,(CASE WHEN (SdSurveys.ContactID IS NULL) THEN Reviewer ELSE (SELECT ISNULL(Firstname,'') + ' ' + Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + @" WITH (NOLOCK) WHERE ContactID=SdSurveys.ContactID) END)," +
                @"ReviewHeader,Positive,Negative,ReviewerIsGenius,Source,Reply,RepliedUserID,DateReplied,CompletedDate,HotelCode,VenueID,SurveyID,ContactID FROM SdSurveys WITH (NOLOCK) WHERE ";
                // A non-empty BDCReviewID takes precedence even if a positive pSurveyID is also
                // passed. It is bound as a parameter, while the numeric ID is written into the SQL
                // text.
                if (!String.IsNullOrEmpty(pBDCReviewID))
                {
                    SQLstr += "BDCReviewID = @BDCReviewID";
                }
                else
                {
                    SQLstr += "SurveyID = " + pSurveyID;
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQLstr);
                    if (!String.IsNullOrEmpty(pBDCReviewID))
                    {
                        DB.AddParameter("@BDCReviewID", DbType.String, pBDCReviewID, ParameterDirection.Input);
                    }
                    using (DbDataReader sqlData = await DB.ExecuteReader())
                    {
                        // Only the first matching row is read. With no match, the returned Survey
                        // keeps its defaults.
                        if (await sqlData.ReadAsync())
                        {
                            // The direct (float) cast unboxes the value, which succeeds only if
                            // the reader returns a System.Single. Null scores become 0.
                            survey.ReviewScore = await sqlData.IsDBNullAsync(0) ? 0 : (float)sqlData[0];
                            survey.ValueScore = await sqlData.IsDBNullAsync(1) ? 0 : (float)sqlData[1];
                            survey.CleanScore = await sqlData.IsDBNullAsync(2) ? 0 : (float)sqlData[2];
                            survey.FacilitiesScore = await sqlData.IsDBNullAsync(3) ? 0 : (float)sqlData[3];
                            survey.LocationScore = await sqlData.IsDBNullAsync(4) ? 0 : (float)sqlData[4];
                            survey.ServiceScore = await sqlData.IsDBNullAsync(5) ? 0 : (float)sqlData[5];
                            survey.StaffScore = await sqlData.IsDBNullAsync(6) ? 0 : (float)sqlData[6];
                            survey.ComfortScore = await sqlData.IsDBNullAsync(7) ? 0 : (float)sqlData[7];
                            survey.Reviewer = await DB.SQLGetString(sqlData, 8);
                            if (!String.IsNullOrEmpty(survey.Reviewer))
                            {
                                survey.Reviewer = survey.Reviewer.Trim();
                            }
                            survey.ReviewHeader = await DB.SQLGetString(sqlData, 9);
                            survey.Positive = await DB.SQLGetString(sqlData, 10);
                            survey.Negative = await DB.SQLGetString(sqlData, 11);
                            survey.ReviewerIsGenius = await DB.SQLGetBoolean(sqlData, 12);
                            survey.Source = await DB.SQLGetString(sqlData, 13);
                            survey.Reply = await DB.SQLGetString(sqlData, 14);
                            survey.RepliedUserID = await DB.SQLGetId(sqlData, 15);
                            survey.DateReplied = await DB.SQLGetDateTime(sqlData, 16);
                            survey.CompletedDate = await DB.SQLGetDateTime(sqlData, 17);
                            survey.HotelCode = await DB.SQLGetString(sqlData, 18);
                            survey.VenueID = await DB.SQLGetId(sqlData, 19);
                            survey.SurveyID = await DB.SQLGetId(sqlData, 20);
                            survey.ContactID = await DB.SQLGetId(sqlData, 21);
                            // BDCReviewID is copied from the argument, not read from the row. A
                            // lookup by SurveyID therefore returns the argument as passed, which
                            // may be null or empty, not the stored review ID.
                            survey.BDCReviewID = pBDCReviewID;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller cannot tell a failure from a
                // missing survey.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
            return survey;
        }

        /// <summary>
        /// Deletes each listed contact and records one activity entry per ID. An empty list returns
        /// false without doing anything; otherwise the result is true once every ID has been
        /// processed.
        /// </summary>
        public static async Task<bool> DeleteDatabaseContacts(List<int> pContactIDs, int pActiveUserID)
        {
            if (pContactIDs.Count <= 0)
            {
                return false;
            }
            foreach (int ID in pContactIDs)
            {
                // The two delete calls and the activity entry for an ID are awaited in turn, with
                // no shared transaction. An exception partway through stops the loop, and earlier
                // IDs stay deleted.
                await Tables.DeleteDatabaseContacts(ID);
                await Tables.DeleteSDContact(ID);
                // The activity text is built from the result of GetNameSurname, which is called
                // after both deletes for that ID have finished.
                string name = await GetNameSurname(ID, null, null);
                await SdlActivityLog.AddActivity("User deleted contact: " + name, ActivityCategory.Contacts, ID, pActiveUserID);
            }
            return true;
        }
    }
}
