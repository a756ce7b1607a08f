/*
 * Reads and updates reservation rows for point-of-sale files, conference room allocation, product
 * date clashes and guest survey export, using hand-built SQL that runs through the IDatabase
 * handler. Table names that may live in a shared database are resolved through
 * SdlCache.GetSharedTableName; other tables are named directly. Every query method opens its own
 * handler, reads rows in column order into a list of small result records, and returns that list.
 * The survey methods share one filter builder, SurveyWhere, so that the rows a survey load reads
 * and the rows later flagged as uploaded use the same conditions, including the @CurrentDate
 * parameter that each caller must add.
 */
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using System.Threading.Tasks;
using Logging;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Infrastructure.Common.Utilities;
using System.Globalization;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Returns guests in the given status for a point-of-sale file, ordered by last name.
        /// Conference rows, conference-room rows, rows blocked for POS, no-shows and inactive
        /// reservations are left out. The list stays empty when nothing matches or the query fails.
        /// </summary>
        public static async Task<List<POSFileReservationData>> GetPosFileReservationData(int pResStatus, bool pActiveOutsInPos)
        {
            var result = new List<POSFileReservationData>();

            try
            {
                // The status test is wrapped in parentheses so its OR cannot escape the ANDs that
                // follow. With pResStatus 5 and pActiveOutsInPos true it reads
                // "(ReservationStatusID=5 OR ReservationStatusID=<CheckIn>)". With false it reads
                // "(ReservationStatusID=5)". The FULL OUTER JOIN to SdlProducts can give rows with
                // no product, and ISNULL turns their product name into an empty string.
                var qry = "SELECT ISNULL(Name,''),ReservationID,Group_ReservationID,Lastname,SdlReservationStatuses.Description,ISNULL(GroupName, '') FROM SdReservations WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") +
                    ".ContactID FULL OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdlReservationStatuses.ReservationStatusID=SdReservations.ReservationStatusID " +
                    "WHERE (SdReservations.ReservationStatusID=" + pResStatus.ToString() + (pActiveOutsInPos ? " OR SdReservations.ReservationStatusID=" + ((int)LordaliaReservationStatus.CheckIn).ToString() + ")" : ")") +
                    " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                    " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.POSBlock=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                    " ORDER BY Lastname;";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    // A null reader or a reader with no rows is treated like an empty result, not
                    // an error.
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            if (SQLdta.HasRows == true)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // Columns are read by position, so the field order here must
                                    // match the SELECT list above.
                                    result.Add(new POSFileReservationData()
                                    {
                                        Name = await DB.SQLGetString(SQLdta, 0),
                                        ReservationID = await DB.SQLGetId(SQLdta, 1),
                                        GroupReservationID = await DB.SQLGetId(SQLdta, 2),
                                        LastName = await DB.SQLGetString(SQLdta, 3),
                                        ResStatusDescription = await DB.SQLGetString(SQLdta, 4),
                                        GroupName = await DB.SQLGetString(SQLdta, 5)
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged against the active venue and swallowed. The caller then gets
                // whatever rows were added before the exception, which may be none.
                LordaliaLogType eLog = LordaliaLogType.Error;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, eLog, "", ex, false, LordaliaLogCategory.None);
            }
            return result;
        }
        /// <summary>
        /// Lists reservations at the active venue that can be allocated to conference pConfID.
        /// These are active reservations that are either Provisional or CheckIn, or are already
        /// linked to that conference through Conf_ReservationID. Each entry pairs the reservation
        /// ID with the guest's full name.
        /// </summary>
        public static async Task<List<InHouseConfResDataForAllocate>> GetInHouseConfResDataForAllocate(int pConfID)
        {
            var result = new List<InHouseConfResDataForAllocate>();

            try
            {
                // The outer parentheses put the status pair and the conference link into a single
                // OR group, which is then ANDed with the venue and active tests.
                var qry = "SELECT R.ReservationID, (C.Firstname + ' ' + C.Lastname) as [Name] FROM " + SdlCache.GetSharedTableName("SdReservations") + " R WITH (NOLOCK) " +
                    "INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON R.ContactID = C.ContactID " +
                    "WHERE R.VenueID = " + SdlCache.ActiveVenue.VenueID +
                    "AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                    "AND((R.ReservationStatusID = " + ((int)LordaliaReservationStatus.Provisional) + " OR R.ReservationStatusID = " + ((int)LordaliaReservationStatus.CheckIn) + ")" +
                    " OR R.Conf_ReservationID = " + pConfID +
                    ");";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            if (SQLdta.HasRows == true)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // Under SQL Server's default null handling, Firstname + ' ' +
                                    // Lastname becomes NULL if either part is NULL. The name is
                                    // then stored as an empty string.
                                    result.Add(new InHouseConfResDataForAllocate()
                                    {
                                        ID = await DB.SQLGetId(SQLdta, 0),
                                        Name = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1)
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As with the other readers, the error is logged and the partly filled or empty
                // list is returned.
                LordaliaLogType eLog = LordaliaLogType.Error;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, eLog, "", ex, false, LordaliaLogCategory.None);
            }
            return result;
        }
        /// <summary>
        /// Returns the active conference-room reservations linked to conference reservation
        /// pConfResID, each with its room product. Reservations flagged as the conference itself
        /// are excluded, so only the rooms attached to it come back.
        /// </summary>
        public static async Task<List<ConfResIDProdID>> GetConfResIDProdID(int pConfResID)
        {
            var result = new List<ConfResIDProdID>();

            try
            {
                var qry = "SELECT ReservationID,ProductID FROM " + SdlCache.GetSharedTableName("SdReservations") + " WITH (NOLOCK) WHERE Conf_ReservationID=" + pConfResID.ToString() + " AND Conf_ReservationID IS NOT NULL AND IsConfRoom=" + DatabaseHandler.SQLBoolean(true) +
                    " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND IsActive=" + DatabaseHandler.SQLBoolean(true);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            if (SQLdta.HasRows == true)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // A reservation with no product gets ProductID -1, so callers
                                    // must treat -1 as "no product" and not as a real ID.
                                    result.Add(new ConfResIDProdID()
                                    {
                                        ReservationID = await DB.SQLGetId(SQLdta, 0),
                                        ProductID = await SQLdta.IsDBNullAsync(1) ? -1 : await DB.SQLGetId(SQLdta, 1)
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LordaliaLogType eLog = LordaliaLogType.Error;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, eLog, "", ex, false, LordaliaLogCategory.None);
            }
            return result;
        }
        /// <summary>
        /// Returns the date and time spans of active reservations for one product that overlap the
        /// given stay. Results are ordered by arrival and start time, so callers can walk through
        /// them in sequence to find clashes.
        /// </summary>
        public static async Task<List<ConfDateForProd>> GetConfDateForProd(int pProductID, DateTime pArrivalDate, DateTime pDepartDate)
        {
            var result = new List<ConfDateForProd>();

            try
            {
                // The overlap test includes both ends. For a request from the 10th to the 12th, a
                // booking from the 12th to the 14th matches, because its arrival (12th) is not
                // after the requested departure (12th) and its departure (14th) is not before the
                // requested arrival (10th).
                var qry = " SELECT DateArrival,DateDepart,StartTime,EndTime FROM " + SdlCache.GetSharedTableName("SdReservations") + " WITH (NOLOCK) WHERE DateArrival <= @DepartureDate AND DateDepart >= @ArrivalDate" +
                    " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ProductID =" + pProductID.ToString() + " ORDER BY SdReservations.DateArrival, SdReservations.StartTime";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    DB.SetCommandTimeout(0);
                    // Both bounds are cut to their date part, so any time of day on the arguments
                    // is ignored in the comparison.
                    DB.AddParameter("@ArrivalDate", System.Data.DbType.DateTime, DBUtils.SQLSetDateTimeParm(pArrivalDate.Date), ParameterDirection.Input);
                    DB.AddParameter("@DepartureDate", System.Data.DbType.DateTime, DBUtils.SQLSetDateTimeParm(pDepartDate.Date), ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            if (SQLdta.HasRows == true)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // StartTime and EndTime are read as DateTime values, separate
                                    // from the arrival and departure dates.
                                    result.Add(new ConfDateForProd()
                                    {
                                        DateArrival = await DB.SQLGetDateTime(SQLdta, 0),
                                        DateDepart = await DB.SQLGetDateTime(SQLdta, 1),
                                        StartTime = await DB.SQLGetDateTime(SQLdta, 2),
                                        EndTime = await DB.SQLGetDateTime(SQLdta, 3)
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the method returns an empty or partial list,
                // so an empty result does not prove there is no clash.
                LordaliaLogType eLog = LordaliaLogType.Error;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, eLog, "", ex, false, LordaliaLogCategory.None);
            }
            return result;
        }
        #region Survey

        /// <summary>
        /// Loads survey rows for one venue, one SurveyInfo per reservation matching SurveyWhere.
        /// When neither the guest-survey interface nor the Torque interface is active, it then
        /// flags the same reservations as uploaded. pActiveCampaign decides whether the contact's
        /// ActiveCampaignID is fetched or a NULL is selected in its place.
        /// </summary>
        public static async Task<List<SurveyInfo>> LoadSurveyReservations(int pActiveVenue, bool pGuestSurvInterface, bool pActivateTorqueInterface, bool pActiveCampaign)
        {
            var result = new List<SurveyInfo>();
            try
            {
                // Both shared table names are resolved once here and reused throughout the long
                // query, where almost every contact field comes from its own correlated subquery
                // on ContactID.
                string CONTACT = SdlCache.GetSharedTableName("SdContacts");
                string ACCOUNT = SdlCache.GetSharedTableName("SdAccounts");
                //VENUE
                var qry = "SELECT (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3),(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.NoShow=" + DatabaseHandler.SQLBoolean(false) + "))," +
                   "SdReservations.DateArrival,SdReservations.DateDepart,(SELECT TOP 1 Birthdate FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT TOP 1 EmailAddress FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT TOP 1 Firstname FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID)," +
                   "(SELECT TOP 1 Lastname FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),SdReservations.RateTotal,SdReservations.ReferalID,(SELECT TOP 1 CountryID FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),SdReservations.ReservationTypeID,SdReservations.Remarks,(SELECT TOP 1 AnniversaryDate FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID)," +
                   "(SELECT TOP 1 TitleID FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT TOP 1 TelNumberCell FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT TOP 1 TelNumberWork FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),SdReservations.VenueID,SdReservations.ContactID," +
                   "SdReservations.ReservationID,SdReservations.SurveyManualControl,(SELECT TOP 1 IDNo FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT Name FROM " + ACCOUNT + " WITH (NOLOCK) WHERE " + ACCOUNT + ".AccountID=SdReservations.Other_AccountID),(SELECT SdlProducts.Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID=SdReservations.ProductID),(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID=SdReservations.RateNameID)," +
                   "(SELECT SdlProductTypes.Name FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeID=(SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID=SdReservations.ProductID)),(SELECT TOP 1 AddressHomeAddress FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT TOP 1 AddressHomeProv FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT TOP 1 AddressHomeCity FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID)," +
                   "(SELECT TOP 1 AddressHomeCode FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID=(SELECT TOP 1 AddressHomeCntryID FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID))," +
                   "(SELECT " + SdlCache.GetSharedTableName("SdlLanguages") + ".Name FROM " + SdlCache.GetSharedTableName("SdlLanguages") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdlLanguages") + ".LanguageID=(SELECT TOP 1 LanguageID FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID)),(SELECT TOP 1 TelNumberCell FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),(SELECT TOP 1 TelNumberHome FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID),SdReservations.ReservationStatusID," +
                   "(SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID=SdReservations.ReservationStatusID),SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3),(SELECT TOP 1 isnull(Firstname, '') + ' ' + isnull(Lastname,'')  FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.Account_ContactID)," +
                   "(SELECT SdlReservationReasons.Description FROM SdlReservationReasons WITH (NOLOCK) WHERE SdlReservationReasons.ReservationReasonID = SdReservations.ReservationReasonID),(SELECT TOP 1 StatusComment FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID)" + (!pActiveCampaign ? ",NULL" : ",(SELECT TOP 1 ActiveCampaignID FROM " + CONTACT + " WITH (NOLOCK) WHERE " + CONTACT + ".ContactID=SdReservations.ContactID)") + " FROM SdReservations WITH (NOLOCK) " + SurveyWhere(pActivateTorqueInterface, pActiveVenue);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(qry);
                    // SurveyWhere always refers to @CurrentDate, in the Torque branch and the
                    // normal branch alike, so this parameter must be added before the reader runs.
                    DB.AddParameter("@CurrentDate", System.Data.DbType.DateTime,
                        Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta != null)
                        {
                            if (SQLdta.HasRows == true)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // Columns are read by ordinal, so any change to the SELECT
                                    // list must shift these indexes as well. Column 41 is NULL
                                    // when pActiveCampaign is false.
                                    result.Add(new SurveyInfo()
                                    {
                                        Pax = await SQLdta.IsDBNullAsync(0) ? 1 : Convert.ToInt32(SQLdta[0]),
                                        Visits = await SQLdta.IsDBNullAsync(1) ? 1 : Convert.ToInt32(SQLdta[1]),
                                        Arrival = await DB.SQLGetDateTime(SQLdta, 2),
                                        Departure = await DB.SQLGetDateTime(SQLdta, 3),
                                        BirthDate = await DB.SQLGetDateTime(SQLdta, 4),
                                        Email = (await DB.SQLGetString(SQLdta, 5)).Replace("..", "."),
                                        FirstName = await DB.SQLGetString(SQLdta, 6),
                                        LastName = await DB.SQLGetString(SQLdta, 7),
                                        RateTotal = await DB.SQLGetDecimal(SQLdta, 8),
                                        BusinessSource = GarletorReferal.GetName(await DB.SQLGetId(SQLdta, 9)),
                                        Nationality = SdlCountry.GetCountryString(await DB.SQLGetId(SQLdta, 10)),
                                        ReservationType = SdlReservationType.GetName(await DB.SQLGetId(SQLdta, 11)),
                                        Remarks = await DB.SQLGetString(SQLdta, 12),
                                        AnniversaryDate = await DB.SQLGetDateTime(SQLdta, 13),
                                        Title = SdlLookupList.Search(await DB.SQLGetId(SQLdta, 14), SdlCache.LuLookupTitles.List),
                                        Mobile = await DB.SQLGetString(SQLdta, 15),
                                        WorkTel = await DB.SQLGetString(SQLdta, 16),
                                        Reference = (await DB.SQLGetId(SQLdta, 17)) + "__" + (await DB.SQLGetId(SQLdta, 18)) + "__" + (await DB.SQLGetId(SQLdta, 19)),
                                        ContactID = await DB.SQLGetId(SQLdta, 18),
                                        ReservationID = await DB.SQLGetId(SQLdta, 19),
                                        SurveyManualControl = await SQLdta.IsDBNullAsync(20) ? false : SQLdta.GetBoolean(20),
                                        IDNo = await DB.SQLGetString(SQLdta, 21),
                                        BookedBy = await DB.SQLGetString(SQLdta, 22),
                                        Room = await DB.SQLGetString(SQLdta, 23),
                                        RateName = await DB.SQLGetString(SQLdta, 24),
                                        RoomType = await DB.SQLGetString(SQLdta, 25),
                                        HomeAddress = await DB.SQLGetString(SQLdta, 26),
                                        HomeProvince = await DB.SQLGetString(SQLdta, 27),
                                        HomeCity = await DB.SQLGetString(SQLdta, 28),
                                        HomePostalCode = await DB.SQLGetString(SQLdta, 29),
                                        HomeCountry = await DB.SQLGetString(SQLdta, 30),
                                        Language = await DB.SQLGetString(SQLdta, 31),
                                        ContactNum = !await SQLdta.IsDBNullAsync(32) ? SQLdta.GetString(32) : !await SQLdta.IsDBNullAsync(33) ? SQLdta.GetString(33) : string.Empty,
                                        ReservationStatusID = await DB.SQLGetId(SQLdta, 34),
                                        ReservationStatus = await DB.SQLGetString(SQLdta, 35),
                                        Adults = await SQLdta.IsDBNullAsync(36) ? 0 : Convert.ToInt32(SQLdta[36]),
                                        Children = await SQLdta.IsDBNullAsync(37) ? 0 : Convert.ToInt32(SQLdta[37]),
                                        BookedByContact = await DB.SQLGetString(SQLdta, 38),
                                        ReservationReason = await DB.SQLGetString(SQLdta, 39),
                                        ContactRequests = await DB.SQLGetString(SQLdta, 40),
                                        // Support ActiveCampaignID on SurveyInfo
                                        ActiveCampaignID = await DB.SQLGetString(SQLdta, 41),
                                        SaveActiveCampaignID = false
                                    });

                                }

                            }
                        }
                    }

                    //update reservations
                    if (!pGuestSurvInterface && !pActivateTorqueInterface && result != null && result.Count > 0)
                    {
                        // This update runs only when both interface flags are false, so
                        // SurveyWhere(false, ...) gives the same filter the SELECT used. The rows
                        // just returned are the ones flagged. Because that filter requires
                        // SurveyUploaded to be false, those reservations drop out of later loads.
                        qry = "UPDATE SdReservations SET SurveyUploaded=" + DatabaseHandler.SQLBoolean(true) + SurveyWhere(false, pActiveVenue);

                        DB.CreateCommand(qry);
                        // The update is a new command on the same handler and adds @CurrentDate
                        // again, because its WHERE clause refers to that parameter.
                        DB.AddParameter("@CurrentDate", System.Data.DbType.DateTime,
                            Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);

                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors from either the read or the update are logged and swallowed. If the
                // update fails, the rows are still returned but stay unflagged.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.None);
            }
            return result;
        }

        /// <summary>
        /// Set SdReservations.SurveyUploaded the field for upload to centricity, based on list of
        /// records whose CustTransNote1 holds the reservation ID
        /// </summary>
        /// <param name="pData">List of customer data</param>
        public static async Task UpdateReserSurveyUploaded(XmlNodeList pData)
        {
            // Each node is expected to have Status and CustTransNote1 child elements. A missing
            // element makes the XmlNode indexer return null, which throws here and is rethrown as
            // the wrapped exception below.
            try
            {
                string query = "";
                // All successful nodes add their own UPDATE statement to one string, so the whole
                // list is sent to the database as a single batch.
                for (int i = 0; i < pData.Count; i++)
                {
                    if (pData[i]["Status"].InnerText == "Success")
                    {
                        int reservationID;
                        // Notes that do not parse as an invariant-culture integer are skipped
                        // without logging. A reservation whose note reads "4567" gets "WHERE
                        // ReservationID = 4567; ".
                        if (int.TryParse(pData[i]["CustTransNote1"].InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out reservationID))
                        {
                            query += "UPDATE SdReservations SET SurveyUploaded=" + DatabaseHandler.SQLBoolean(true) +
                                " WHERE ReservationID = " + reservationID.ToString(CultureInfo.InvariantCulture) + "; ";
                        }
                    }
                    else
                    {
                        // Nodes whose status is anything other than "Success" are logged as
                        // transaction entries with their note text, and their reservations stay
                        // unflagged.
                        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Transactions, "Could not read Centricity Survey for Reservation: Folio. " + pData[i]["CustTransNote1"].InnerText, null, false, LordaliaLogCategory.None);
                    }
                }

                // When no node was a parseable success, no database handler is opened at all.
                if (!String.IsNullOrEmpty(query))
                {
                    using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(query);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the loaders, this method does not swallow errors. The original exception
                // text is folded into the message of a new exception for the caller.
                throw new System.Exception("Error Update Reservations SurveyUploaded: " + ex);
            }
        }

        /// <summary>
        /// Flags every reservation at the active venue that matches the normal survey filter as
        /// uploaded, without reading them first. It always builds the non-Torque filter.
        /// </summary>
        public static async Task UpdateReserSurveyUploaded2(bool pActivateTorqueInterface)
        {
            try
            {
                string query = "UPDATE SdReservations SET SurveyUploaded=" + DatabaseHandler.SQLBoolean(true) + SurveyWhere(false, SdlCache.ActiveVenue.VenueID);

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(query);
                    // @CurrentDate is needed by the date window that SurveyWhere appends.
                    DB.AddParameter("@CurrentDate",
                        System.Data.DbType.DateTime, Methods.GetCurrentDate(),
                        System.Data.ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Failures are wrapped and rethrown, so the caller must handle them.
                throw new System.Exception("Error Update Reservations SurveyUploaded: " + ex);
            }
        }

        private static string SurveyWhere(bool pActivateTorqueInterface, int pActiveVenueID)
        {
            string query = " WHERE SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) +
            " AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) +
            " AND SdReservations.IsConfRoom = " + DatabaseHandler.SQLBoolean(false) +
            " AND SdReservations.VenueID = " + pActiveVenueID;

            if (pActivateTorqueInterface)
            {
                // The Torque branch keeps only reservations departing on or after the current
                // date. It applies no active, uploaded, product or status test, so rows already
                // flagged as uploaded can be returned again.
                query += " AND SdReservations.DateDepart>=@CurrentDate";
            }
            else
            {
                // The normal branch takes active, not yet uploaded reservations in Reserved or
                // CheckIn status whose product is not excluded from surveys. DATEADD moves
                // @CurrentDate back one calendar month, so a current date on the 15th admits
                // departures from the 15th of the previous month onward.
                query += " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND SdReservations.SurveyUploaded=" + DatabaseHandler.SQLBoolean(false) +
                " AND SdReservations.ProductID NOT IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ExcludeFromSurveys=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdReservations.ReservationStatusID=" + (int)LordaliaReservationStatus.Reserved + " OR SdReservations.ReservationStatusID=" + (int)LordaliaReservationStatus.CheckIn + ")" +
                " AND SdReservations.DateDepart>=DATEADD(month, -1, @CurrentDate)";
            }
            return query;
        }
        #endregion
    }
}
