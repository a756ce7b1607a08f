/*
 * Static contact helpers that read and write the contact, reservation and survey tables through
 * DatabaseHandler and use SdlCache.ActiveVenue for the venue ID, the default title and the
 * interface user. SearchContacts and SearchMarketingContacts build SQL text from whichever filters
 * are set and map the reader rows into result objects by column index. SaveESPGuests matches each
 * guest to an existing contact by cell number or email. It resolves the title and text IDs through
 * GetTitleID and the ContactText lookups, then saves. ReplyToBDCReview posts a review reply
 * through CommunicationWrapper and records the outcome on SdSurveys. Most methods catch
 * exceptions, log them through CustomLogger and return a fallback value.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Wrapper;
using System.Linq;

namespace BelraBex
{
    /// <summary>
    /// SdlContact utility class
    /// </summary>
    public partial class SdlContact
    {
        /// <summary>
        /// Finds contacts that match every filled field of pAPIInfo; the filters are joined with
        /// AND, and each contact comes back with the details of an in-house reservation. No filters
        /// give an empty list without a query. An exception is logged, and the rows read before the
        /// failure are returned.
        /// </summary>
        public static async Task<List<APIInfo>> SearchContacts(APIInfo pAPIInfo)
        {
            List<APIInfo> contacts = new List<APIInfo>();
            try
            {
                // Selects twelve columns, and the reader below reads them by position 0–11, so the
                // order here must match it. The four reservation subqueries each pick a TOP 1
                // active in-house reservation linked through SxReservationContacts. A contact with
                // no such reservation gets NULL arrival, departure, room and folio.
                string SQL = "SELECT" +
                                     " C.ContactID,C.Firstname,C.Lastname,(SELECT T.Name FROM " +
                                                                          SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) WHERE T.TitleID = C.TitleID)," +
                                                                          "C.TelNumberCell,C.EmailAddress,(SELECT TOP 1 (R.DateArrival) FROM SdReservations R WITH (NOLOCK) " +
                                                                          "WHERE R.ReservationID IN (SELECT X.ReservationID FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ContactID = C.ContactID) " +
                                                                          "AND R.IsActive = 1" +
                                                                          " AND R.ReservationStatusID = " + ((int)ReservationStatusConsts.InHouse).ToString() + ")," +
                                                                          "(SELECT TOP 1 (R.DateDepart) FROM SdReservations R WITH (NOLOCK) " +
                                                                          "WHERE R.ReservationID IN (SELECT X.ReservationID FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ContactID = C.ContactID) " +
                                                                          "AND R.IsActive = 1" +
                                                                          " AND R.ReservationStatusID = " + ((int)ReservationStatusConsts.InHouse).ToString() + ")," +
                                                                          "(SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = (SELECT TOP 1 (R.ProductID) FROM SdReservations R WITH (NOLOCK) " +
                                                                          "WHERE R.ReservationID IN (SELECT X.ReservationID FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ContactID = C.ContactID) " +
                                                                          "AND R.IsActive = 1" +
                                                                          " AND R.ReservationStatusID = " + ((int)ReservationStatusConsts.InHouse).ToString() + "))," +
                                                                          "(SELECT TOP 1 (R.ReservationID) FROM SdReservations R WITH (NOLOCK) " +
                                                                          "WHERE R.ReservationID IN (SELECT X.ReservationID FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ContactID = C.ContactID) " +
                                                                          "AND R.IsActive = 1" +
                                                                          " AND R.ReservationStatusID = " + ((int)ReservationStatusConsts.InHouse).ToString() + ")," +
                                                                          "(SELECT SdlContactText1s.Name FROM SdlContactText1s WITH (NOLOCK) WHERE SdlContactText1s.ContactText1ID = C.ContactText1ID)," +
                                                                          "(SELECT SdlContactText2s.Name FROM SdlContactText2s WITH (NOLOCK) WHERE SdlContactText2s.ContactText2ID = C.ContactText2ID) " +
                                     "FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ";

                // Holds whether a WHERE has been written yet: the first active filter writes WHERE
                // and later ones write AND. It also records whether any filter was set at all,
                // which is checked before the query runs.
                bool AndIsRequired = false;
                if (!string.IsNullOrEmpty(pAPIInfo.FirstName))
                {
                    SQL += "WHERE C.Firstname=@FirstName ";
                    AndIsRequired = true;
                }
                if (!string.IsNullOrEmpty(pAPIInfo.LastName))
                {
                    if (AndIsRequired)
                        SQL += "AND C.Lastname=@LastName ";
                    else
                        SQL += "WHERE C.Lastname=@LastName ";
                    AndIsRequired = true;
                }
                if (!string.IsNullOrEmpty(pAPIInfo.Title))
                {
                    if (AndIsRequired)
                        SQL += "AND C.TitleID=(" + "SELECT T.TitleID FROM SdlTitles T WITH (NOLOCK) WHERE T.Name=@Title) ";
                    else
                        SQL += "WHERE C.TitleID=(" + "SELECT T.TitleID FROM SdlTitles T WITH (NOLOCK) WHERE T.Name=@Title) ";
                    AndIsRequired = true;
                }
                // A cell number made only of spaces counts as empty. Both the input and the stored
                // column have their spaces removed, so an input of "082 555 1234" matches a stored
                // "0825551234".
                if (!string.IsNullOrEmpty(pAPIInfo.CellNo) && !string.IsNullOrEmpty(pAPIInfo.CellNo.Replace(" ", "")))
                {
                    if (AndIsRequired)
                        SQL += "AND ";
                    else
                        SQL += "WHERE ";
                    SQL += "(REPLACE(C.TelNumberCell, ' ', '')) = @CellNo ";
                    AndIsRequired = true;
                }
                if (!string.IsNullOrEmpty(pAPIInfo.Email))
                {
                    if (AndIsRequired)
                        SQL += "AND C.EmailAddress=@Email ";
                    else
                        SQL += "WHERE C.EmailAddress=@Email ";
                    AndIsRequired = true;
                }
                // A room of "0" is treated as no room. The clause matches contacts linked to any
                // reservation on the product with that name whose arrival is on or before
                // @CurrentDate and whose departure is on or after it. This clause does not filter
                // on reservation status or IsActive.
                if (!string.IsNullOrEmpty(pAPIInfo.Room) && pAPIInfo.Room != "0")
                {
                    if (AndIsRequired)
                        SQL += "AND ";
                    else
                        SQL += "WHERE ";
                    SQL +=          "C.ContactID in (SELECT ContactID FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID IN (" +
                            "SELECT ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.ProductID = (SELECT P.ProductID from SdlProducts P WITH (NOLOCK) WHERE P.Name = @Room) " +
                            "AND R.DateArrival <= @CurrentDate AND R.DateDepart >= @CurrentDate)) ";
                    AndIsRequired = true;
                }
                // Folio is an integer and is written straight into the SQL text as a reservation
                // ID, so it needs no parameter below. Zero or negative values add no clause.
                if (pAPIInfo.Folio > 0)
                {
                    if (AndIsRequired)
                        SQL += "AND C.ContactID in (SELECT ContactID FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID =" + pAPIInfo.Folio + ") ";
                    else
                        SQL += "WHERE C.ContactID in (SELECT ContactID FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID =" + pAPIInfo.Folio + ") ";
                    AndIsRequired = true;
                }
                // With no filters, the method returns the empty list rather than running a query
                // that would match every contact.
                if (!AndIsRequired)
                    return contacts;

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    // Each parameter is added under the same condition that wrote its clause
                    // above, so every placeholder in the SQL gets exactly one value. If one
                    // condition is changed, its matching condition here must change the same way.
                    if (!string.IsNullOrEmpty(pAPIInfo.FirstName))
                        DB.AddParameter("@FirstName", DbType.String, pAPIInfo.FirstName);
                    if (!string.IsNullOrEmpty(pAPIInfo.LastName))
                        DB.AddParameter("@LastName", DbType.String, pAPIInfo.LastName);
                    if (!string.IsNullOrEmpty(pAPIInfo.Title))
                        DB.AddParameter("@Title", DbType.String, pAPIInfo.Title);
                    if (!string.IsNullOrEmpty(pAPIInfo.CellNo) && !string.IsNullOrEmpty(pAPIInfo.CellNo.Replace(" ", "")))
                        DB.AddParameter("@CellNo", DbType.String, pAPIInfo.CellNo.Replace(" ", ""));
                    if (!string.IsNullOrEmpty(pAPIInfo.Email))
                        DB.AddParameter("@Email", DbType.String, pAPIInfo.Email);
                    if (!string.IsNullOrEmpty(pAPIInfo.Room) && pAPIInfo.Room != "0")
                    {
                        DB.AddParameter("@Room", DbType.String, pAPIInfo.Room);
                        // @CurrentDate is used only by the room clause, so it is added only
                        // together with @Room.
                        DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate());
                    }

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The indexes map to the SELECT order: 8 is the product name of the
                            // in-house reservation, used as the room, and 9 is that reservation's
                            // ID, returned as the folio.
                            APIInfo api = new APIInfo()
                            {
                                ContactID = await DB.SQLGetId(SQLdta, 0),
                                FirstName = await DB.SQLGetString(SQLdta, 1),
                                LastName = await DB.SQLGetString(SQLdta, 2),
                                Title = await DB.SQLGetString(SQLdta, 3),
                                CellNo = await DB.SQLGetString(SQLdta, 4),
                                Email = await DB.SQLGetString(SQLdta, 5),
                                Arrival = await DB.SQLGetDateTime(SQLdta, 6),
                                Departure = await DB.SQLGetDateTime(SQLdta, 7),
                                Room = await DB.SQLGetString(SQLdta, 8),
                                Folio = await DB.SQLGetId(SQLdta, 9),
                                ContactText1 = await DB.SQLGetString(SQLdta, 10),
                                ContactText2 = await DB.SQLGetString(SQLdta, 11),
                            };
                            contacts.Add(api);

                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is logged against the active venue, and execution falls through so
                // that the caller still gets the list as it stood.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", Ex);
            }
            return contacts;
        }

        /// <summary>
        /// Returns the TitleID of the first title whose name matches exactly; a null title is sent
        /// as an empty string. If no row matches or the lookup throws, the venue's DefaultTitleID
        /// is returned, so an unknown title such as "Prof" still yields a usable ID.
        /// </summary>
        public static async Task<int> GetTitleID(string pTitle)
        {
            try
            {
                string SQL = "SELECT T.TitleID FROM " + SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) WHERE T.Name=@Title";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@Title", DbType.String, pTitle ?? string.Empty);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", Ex);
            }
            return SdlCache.ActiveVenue.DefaultTitleID;
        }

        /// <summary>
        /// Saves the guests one by one and returns true only when the list is non-empty and every
        /// guest saved. The method returns false at the first guest with no last name or a failed
        /// save. Guests saved earlier in the loop are not undone here.
        /// </summary>
        public static async Task<bool> SaveESPGuests(List<APIInfo> pGuests)
        {
            if (pGuests != null && pGuests.Count > 0)
            {
                foreach (APIInfo guest in pGuests)
                {
                    if (guest.LastName == null || guest.LastName == string.Empty)
                        return false;
                    SdlContactModel model = new SdlContactModel(SdlCache.ActiveVenue.VenueID);

                    string SQL = string.Empty;
                    // Builds the match clause for an existing contact: both cell and email must
                    // match when both are given, otherwise whichever one is present. The values
                    // are quoted with DBUtils.SQLString. ORDER BY ContactID DESC puts the newest
                    // matching contact first.
                    if (!string.IsNullOrEmpty(guest.CellNo) && !string.IsNullOrEmpty(guest.Email))
                        SQL = "WHERE TelNumberCell=" + DBUtils.SQLString(guest.CellNo, false) + " AND EmailAddress=" + DBUtils.SQLString(guest.Email, false);
                    else if (!string.IsNullOrEmpty(guest.CellNo))
                        SQL = "WHERE TelNumberCell=" + DBUtils.SQLString(guest.CellNo, false);
                    else if (!string.IsNullOrEmpty(guest.Email))
                        SQL = "WHERE EmailAddress=" + DBUtils.SQLString(guest.Email, false);
                    if (!string.IsNullOrEmpty(SQL))
                        SQL += " ORDER BY ContactID DESC";

                    // With neither a cell number nor an email, no lookup runs and the fresh model
                    // for the active venue is saved instead.
                    if (!string.IsNullOrEmpty(SQL))
                        model = await SdlContact.Load(SQL);


                    // These fields overwrite whatever Load returned, and that includes ContactID,
                    // which is set from the guest. Fields of a loaded contact that are not
                    // assigned here keep their stored values.
                    model.ContactID = guest.ContactID;
                    // The title and the two text values are sent as names and turned into IDs by
                    // lookup. An unknown title falls back to the venue default through GetTitleID.
                    model.TitleID = await GetTitleID(guest.Title);
                    model.Firstname = guest.FirstName;
                    model.Lastname = guest.LastName;
                    model.TelNumberCell = guest.CellNo;
                    model.EmailAddress = guest.Email;
                    model.ContactText1ID = await SdlContactText1.GetContactText1ID(guest.ContactText1);
                    model.ContactText2ID = await SdlContactText2.GetContactText2ID(guest.ContactText2);
                    // The save is made as the venue's interface user. Its Saved flag decides
                    // whether the loop goes on.
                    model = await SdlContact.Save(model, SdlCache.ActiveVenue.InterfaceUserID);
                    if (!model.Saved)
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Posts the survey's reply to the review service, then stamps the SdSurveys row(s) with
        /// the same BDCReviewID with the reply date, the user and the text. It returns true only
        /// when the remote post succeeded and the update touched at least one row. The remote or
        /// exception message is passed back in pMessage.
        /// </summary>
        public static bool ReplyToBDCReview(Survey pSurvey, int pActiveUserID, out string pMessage)
        {
            bool Replied = false;
            pMessage = string.Empty;
            try
            {
                OnlineBDCGuestReviewsModel model = new OnlineBDCGuestReviewsModel()
                {
                    Reply = new OnlineBDCGuestReviewsModel.BDCReply()
                    {
                        Text = pSurvey.Reply,
                    },
                    ReviewID = pSurvey.BDCReviewID,
                    VenueID = pSurvey.VenueID,
                    HotelCode = pSurvey.HotelCode,
                };

                // The call is synchronous, and the result is read as a two-element array: [0] a
                // success flag and [1] a message. A different shape makes the casts below throw,
                // and the catch then reports and logs that error.
                Object[] Result = new CommunicationWrapper(Infrastructure.Common.Enums.APIs.Cyvilin).Post<Object[]>("/BookingCom/UploadBDCGuestReview", model);

                pMessage = (string)Result[1];
                if (!(bool)Result[0])
                {
                    // The check ignores case. A remote answer that a reply already exists still
                    // records a fixed note on the survey, so that the survey shows as answered
                    // locally.
                    if(pMessage.ToLower().Contains("reply already exists"))
                    {
                        string Reply = "A reply already exists for this review. Please check your Booking.com extranet.";
                        string UpdateSQL = "UPDATE SdSurveys SET DateReplied=@DateReplied,RepliedUserID=@RepliedUserID,Reply=@Reply WHERE BDCReviewID=@BDCReviewID";
                        using (var DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            DB.CreateCommand(UpdateSQL);
                            DB.AddParameter("@DateReplied", DbType.DateTime, Methods.GetCurrentDate());
                            DB.AddParameter("@RepliedUserID", DbType.Int32, pActiveUserID);
                            DB.AddParameter("@Reply", DbType.String, DBUtils.SQLStringPar(Reply, true));
                            DB.AddParameter("@BDCReviewID", DbType.String, pSurvey.BDCReviewID);

                            // ExecuteNonQuery is awaited by blocking on Result. The row count is
                            // kept, but this branch still returns false.
                            Replied = DB.ExecuteNonQuery().Result > 0;
                        }
                    }
                    // Every remote failure returns false, even when the local update in the branch
                    // above ran, so callers rely on pMessage for the reason.
                    return false;
                }

                // The same update as the already-exists branch, this time storing the user's own
                // reply text.
                string SQL = "UPDATE SdSurveys SET DateReplied=@DateReplied,RepliedUserID=@RepliedUserID,Reply=@Reply WHERE BDCReviewID=@BDCReviewID";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);

                    DB.AddParameter("@DateReplied", DbType.DateTime, Methods.GetCurrentDate());
                    DB.AddParameter("@RepliedUserID", DbType.Int32, pActiveUserID);
                    DB.AddParameter("@Reply", DbType.String, DBUtils.SQLStringPar(pSurvey.Reply, true));
                    DB.AddParameter("@BDCReviewID", DbType.String, pSurvey.BDCReviewID);

                    Replied = DB.ExecuteNonQuery().Result > 0;
                }

                // The activity is logged under the configured review interface user, not
                // pActiveUserID. It runs once the update has executed, whatever number of rows it
                // affected.
                SdlActivityLog.AddActivity("User replied to Booking.com Review", ActivityCategory.SurveyReplied, pSurvey.SurveyID, SdlCache.Interfaces.BDCReviewUserID).Wait();
            }
            catch (Exception Ex)
            {
                // The exception message replaces any remote message. Replied keeps whatever value
                // it had reached, false if the update had not finished.
                pMessage = Ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", Ex);
            }
            return Replied;
        }

        /// <summary>
        /// Joins the non-empty home address parts in this order: address, city, province, country
        /// name and postal code, each separated by ", ". For example "12 Main St", "Paarl" and code
        /// "7646" with no province or country give "12 Main St, Paarl, 7646".
        /// </summary>
        public static string GetFullHomeAddress(SdlContactModel pModel)
        {
            string FullAddress = string.Empty;

            if (!string.IsNullOrEmpty(pModel.AddressHomeAddress))
                FullAddress = pModel.AddressHomeAddress;

            if (!string.IsNullOrEmpty(pModel.AddressHomeCity))
            {
                if (FullAddress.Length > 0)
                    FullAddress = FullAddress + ", ";

                FullAddress = FullAddress + pModel.AddressHomeCity;
            }

            if (!string.IsNullOrEmpty(pModel.AddressHomeProv))
            {
                if (FullAddress.Length > 0)
                    FullAddress = FullAddress + ", ";

                FullAddress = FullAddress + pModel.AddressHomeProv;
            }

            // The country is looked up only for a positive ID and is added only when the lookup
            // returns a name, so an unknown ID adds no stray separator.
            if (pModel.AddressHomeCntryID > 0)
            {
                string country = SdlCountry.GetCountryString(pModel.AddressHomeCntryID);
                if (!string.IsNullOrEmpty(country))
                {
                    if (FullAddress.Length > 0)
                        FullAddress = FullAddress + ", ";

                    FullAddress = FullAddress + country;
                }
            }

            if (!string.IsNullOrEmpty(pModel.AddressHomeCode))
            {
                if (FullAddress.Length > 0)
                    FullAddress = FullAddress + ", ";

                FullAddress = FullAddress + pModel.AddressHomeCode;
            }

            // Line breaks of any style inside the parts become spaces, so a multi-line street
            // address turns into a single line.
            if (string.IsNullOrEmpty(FullAddress))
                return FullAddress.Trim();
            else
                return FullAddress.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Trim();
        }

        /// <summary>
        /// Returns contacts for marketing lists, filtered by the options and merged so that
        /// contacts sharing a last name, email and cell number form one row. The dates in
        /// pSearchOptions are changed in place, so callers see the adjusted values afterwards.
        /// </summary>
        public static async Task<List<MarketingContact>> SearchMarketingContacts(ContactsSearchOptions pSearchOptions)
        {
            List<MarketingContact> contacts = new List<MarketingContact>();

            string contactTable = SdlCache.GetSharedTableName("SdContacts");
            string titleTable = SdlCache.GetSharedTableName("SdlTitles");
            string countryTable = SdlCache.GetSharedTableName("SlCountries");
            string instanceTable = SdlCache.GetSharedTableName("SxContactProfileInstance");

            string innerJoin = "";
            string whereClause = "";

            // EndDate is moved to the end of its day so that reservations on the end date itself
            // are included.
            if (pSearchOptions.UseReservationDates)
            {
                pSearchOptions.EndDate = pSearchOptions.EndDate.ToEndOfDay();

                // Although the join is LEFT OUTER, the WHERE conditions on SdReservations columns
                // drop contacts with no matching reservation. In effect, only contacts with an
                // active reservation at the active venue in the date range remain.
                innerJoin = " LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ContactID = " + contactTable + ".ContactID";
                whereClause += String.Format(" AND SdReservations.IsActive = {0} AND SdReservations.VenueID = {1}", DatabaseHandler.SQLBoolean(true), SdlCache.ActiveVenue.VenueID);

                // The range tests either arrival or departure dates, depending on UseArrivalDate.
                // Both ends are inclusive.
                if (pSearchOptions.UseArrivalDate)
                    whereClause += " AND SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate";
                else
                    whereClause += " AND SdReservations.DateDepart >= @StartDate AND SdReservations.DateDepart <= @EndDate";
            }
            else
            {
                // Both dates are set to the SQL minimum so that the parameter step below adds
                // nothing. No clause refers to them in this case.
                pSearchOptions.StartDate = SqlDateTime.MinValue.Value;
                pSearchOptions.EndDate = SqlDateTime.MinValue.Value;
            }

            if (pSearchOptions.ContactText1ID > 0)
                whereClause += String.Format(" AND {0}.ContactText1ID = ${1}", contactTable, pSearchOptions.ContactText1ID);
            if (pSearchOptions.ContactText2ID > 0)
                whereClause += String.Format(" AND {0}.ContactText2ID = ${1}", contactTable, pSearchOptions.ContactText2ID);
            // Keeps only contacts listed under the given profile instance in the shared instance
            // table.
            if (pSearchOptions.InstanceID > 0)
                whereClause += String.Format(" AND {0}.ContactID IN (SELECT ContactID FROM {1} WITH (NOLOCK) WHERE ProfileInstanceID = {2})", contactTable, instanceTable, pSearchOptions.InstanceID);
            // When only blacklisted contacts are requested, rows are restricted to RedFlag set.
            // Each result is then marked blacklisted from this option instead of from a column.
            if (pSearchOptions.OnlyBlackListedContacts)
                whereClause += " AND RedFlag = " + DatabaseHandler.SQLBoolean(true);

            // The postal address filters are exact matches and apply only to the fields that are
            // filled. The string values are quoted with DBUtils.SQLString.
            if (pSearchOptions.UseAddress)
            {
                if (pSearchOptions.Contact.AddressPostalCntryID > 0)
                    whereClause += String.Format(" AND {0}.AddressPostalCntryID = {1}", contactTable, pSearchOptions.Contact.AddressPostalCntryID);

                if (!string.IsNullOrEmpty(pSearchOptions.Contact.AddressPostalProv))
                    whereClause += " AND " + contactTable + ".AddressPostalProv = " + DBUtils.SQLString(pSearchOptions.Contact.AddressPostalProv, false);

                if (!string.IsNullOrEmpty(pSearchOptions.Contact.AddressPostalCity))
                    whereClause += " AND " + contactTable + ".AddressPostalCity = " + DBUtils.SQLString(pSearchOptions.Contact.AddressPostalCity, false);

                if (!string.IsNullOrEmpty(pSearchOptions.Contact.AddressPostalCode))
                    whereClause += " AND " + contactTable + ".AddressPostalCode = " + DBUtils.SQLString(pSearchOptions.Contact.AddressPostalCode, false);
            }

            // Each of the eight listed contact types that is missing from the chosen list is
            // excluded. For example, a list of {Guest, Company} adds six <> clauses. A null or
            // empty list adds no type filter.
            if (!SdlCache.ListIsNullOrEmpty(pSearchOptions.ContactTypes))
            {
                if (!pSearchOptions.ContactTypes.Contains(ContactTypeConsts.Guest))
                    whereClause += " AND " + contactTable + ".ContactTypeID <> " + ((int)ContactTypeConsts.Guest).ToString();
                if (!pSearchOptions.ContactTypes.Contains(ContactTypeConsts.Company))
                    whereClause += " AND " + contactTable + ".ContactTypeID <> " + ((int)ContactTypeConsts.Company).ToString();
                if (!pSearchOptions.ContactTypes.Contains(ContactTypeConsts.TravelAgent))
                    whereClause += " AND " + contactTable + ".ContactTypeID <> " + ((int)ContactTypeConsts.TravelAgent).ToString();
                if (!pSearchOptions.ContactTypes.Contains(ContactTypeConsts.Group))
                    whereClause += " AND " + contactTable + ".ContactTypeID <> " + ((int)ContactTypeConsts.Group).ToString();
                if (!pSearchOptions.ContactTypes.Contains(ContactTypeConsts.ExternalProfile))
                    whereClause += " AND " + contactTable + ".ContactTypeID <> " + ((int)ContactTypeConsts.ExternalProfile).ToString();
                if (!pSearchOptions.ContactTypes.Contains(ContactTypeConsts.MarketingSegment))
                    whereClause += " AND " + contactTable + ".ContactTypeID <> " + ((int)ContactTypeConsts.MarketingSegment).ToString();
                if (!pSearchOptions.ContactTypes.Contains(ContactTypeConsts.ReservationRequest))
                    whereClause += " AND " + contactTable + ".ContactTypeID <> " + ((int)ContactTypeConsts.ReservationRequest).ToString();
                if (!pSearchOptions.ContactTypes.Contains(ContactTypeConsts.Supplier))
                    whereClause += " AND " + contactTable + ".ContactTypeID <> " + ((int)ContactTypeConsts.Supplier).ToString();
            }

            // Rows are grouped on last name, email and cell with NULL treated as empty, and the
            // other columns use MAX. The ID, first name and address can therefore come from
            // different contacts in one group. The visit count covers active, non-no-show
            // reservations of the group's highest ContactID only.
            string SQL = "SELECT " +
                            "MAX(" + contactTable + ".ContactID)," +
                            "MAX(" + titleTable + ".Name)," +
                            "MAX(Firstname) AS Firstname," +
                            "ISNULL(Lastname, '') AS Lastname," +
                            "ISNULL(EmailAddress, '') AS EmailAddress," +
                            "ISNULL(TelNumberCell, '') AS TelNumberCell," +
                            "(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=MAX(" + contactTable + ".ContactID) AND SxReservationContacts.ReservationID IN (SELECT ReservationID FROM SdReservations WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + "))," +
                            "(SELECT TOP 1 " + countryTable + ".Name FROM " + countryTable + " WITH (NOLOCK) WHERE " + countryTable + ".CountryID=MAX(" + contactTable + ".CountryID))," +
                            "MAX(AddressPostalProv)," +
                            "MAX(AddressPostalCity)," +
                            "MAX(AddressPostalCode)," +
                            "MAX(ContactFlag) " +
                         "FROM " + contactTable + " WITH (NOLOCK) " +
                         "INNER JOIN " + titleTable + " WITH (NOLOCK) ON " + titleTable + ".TitleID=" + contactTable + ".TitleID " +
                         innerJoin +
                         String.Format(" WHERE {0}.ContactID != {1} AND {2}.Lastname != 'Out of Service' AND ", contactTable, (int)ContactIDENUM.OUTOFSERVICE_LOGGED_IN_USER, contactTable) + contactTable + ".IsActive=" + DatabaseHandler.SQLBoolean(true) +
                         whereClause + " GROUP BY ISNULL(Lastname, ''), ISNULL(EmailAddress, ''), ISNULL(TelNumberCell, '') " +
                         "ORDER BY Firstname, Lastname ";

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQL);

                // The date parameters are added only in the reservation-date case, where the range
                // clauses refer to them.
                if (pSearchOptions.UseReservationDates && pSearchOptions.StartDate != SqlDateTime.MinValue.Value
                    && pSearchOptions.EndDate != SqlDateTime.MinValue.Value)
                {
                    DB.AddParameter("@StartDate", DbType.DateTime, pSearchOptions.StartDate);
                    DB.AddParameter("@EndDate", DbType.DateTime, pSearchOptions.EndDate);
                }

                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // Each nullable column is read with a default of "" or 0, so no field of
                        // the contact is left null. ContactID goes through SQLGetId like the other
                        // search.
                        MarketingContact contact = new MarketingContact()
                        {
                            ContactID = await DB.SQLGetId(SQLdta, 0),
                            TitleName = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1),
                            FirstName = await SQLdta.IsDBNullAsync(2) ? "" : SQLdta.GetString(2),
                            LastName = await SQLdta.IsDBNullAsync(3) ? "" : SQLdta.GetString(3),
                            EmailAddress = await SQLdta.IsDBNullAsync(4) ? "" : SQLdta.GetString(4),
                            CellNumber = await SQLdta.IsDBNullAsync(5) ? "" : SQLdta.GetString(5),
                            NumberOfVisits = await SQLdta.IsDBNullAsync(6) ? 0 : SQLdta.GetInt32(6),
                            AddressCountryName = await SQLdta.IsDBNullAsync(7) ? "" : SQLdta.GetString(7),
                            AddressPostalProv = await SQLdta.IsDBNullAsync(8) ? "" : SQLdta.GetString(8),
                            AddressPostalCity = await SQLdta.IsDBNullAsync(9) ? "" : SQLdta.GetString(9),
                            AddressPostalCode = await SQLdta.IsDBNullAsync(10) ? "" : SQLdta.GetString(10),
                            ContactFlag = await SQLdta.IsDBNullAsync(11) ? (byte)0 : SQLdta.GetByte(11),
                            IsBlacklisted = pSearchOptions.OnlyBlackListedContacts
                        };
                        contacts.Add(contact);
                    }
                }
            }

            // The rows are not capped, and the list is empty when nothing matches.
            return contacts;
        }
    }
}
