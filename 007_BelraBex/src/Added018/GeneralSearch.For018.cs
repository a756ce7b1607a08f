/*
 * General search lookups run SQL against the database and map each row into GeneralSearchModel or
 * GeneralSearchReservationModel. Each method trims the search text and doubles its single quotes
 * so it stays inside the SQL string literal. It then builds the query by concatenation, reads it
 * row by row and returns the filled list. An exception is logged with the active venue's ID, and
 * the rows read before it are still returned, so callers get an empty or partial list rather than
 * an error. Guests, conference accounts and menu items match by name prefix; reservations match by
 * number or reference text.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using Logging;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// One row of a general search list (018 GeneralSearch): the name and the values shown beside it.
    /// Guests: DisplayValue1 the room of the guest's last reservation, DisplayValue2 the company.
    /// Meetings and events: DisplayValue2 the account reference, DisplayValue7 the check-in date (dd MMM yyyy), DisplayValue8 the rate name.
    /// </summary>
    public class GeneralSearchModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Display values default to an empty string, so a search that fills only some of them
        /// leaves the others as "" rather than null.
        /// </summary>
        public object DisplayValue1 { get; set; } = "";
        public object DisplayValue2 { get; set; } = "";
        public object DisplayValue7 { get; set; } = "";
        public object DisplayValue8 { get; set; } = "";
    }

    /// <summary>A reservation found by the general search (bookings): its dates, its guest and its account.</summary>
    public class GeneralSearchReservationModel
    {
        public int ReservationID { get; set; }
        public DateTime ArrivalDate { get; set; }
        public GeneralSearchModel Contact { get; set; }
        /// <summary>
        /// Null when the account ID read for the row is zero or less.
        /// </summary>
        public GeneralSearchModel Account { get; set; }
    }

    public partial class SdhReservation
    {
        /// <summary>
        /// The reservations whose folio, group, conference, CRS folio or web reference is the reference (or, given, those of the contact or account).
        /// </summary>
        public static async Task<List<GeneralSearchReservationModel>> LoadReservationsByReferenceOrOthers(string reference, int pContactID = -1, int pAccountID = -1)
        {
            var data = new List<GeneralSearchReservationModel>();
            // A null reference counts as empty; with no contact or account given, empty text
            // matches every reservation whose web reference is not null, since LIKE '%%' skips
            // only nulls.
            string key = (reference ?? "").Trim().Replace("'", "''");
            // The contact is required (inner join). The account is optional and taken from
            // Other_AccountID, else Agent_AccountID. Conference-room reservations are left out.
            string _sql = "SELECT R.ReservationID,R.DateArrival,C.ContactID,C.Firstname,C.Lastname,A.AccountID,A.Name " +
                          "FROM SdReservations AS R WITH (NOLOCK) " +
                            "INNER JOIN SdContacts AS C WITH (NOLOCK) ON R.ContactID=C.ContactID " +
                            "LEFT OUTER JOIN SdAccounts AS A WITH (NOLOCK) ON A.AccountID=ISNULL(R.Other_AccountID,R.Agent_AccountID) " +
                          "WHERE R.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND R.IsConfRoom=" + SQLBoolean(false);
            // Only one filter applies, tried in this order: contact, then account, then the text.
            // For example, pContactID 12 with pAccountID 7 filters on the contact alone and
            // ignores the reference. With neither, a key that parses as an integer, such as
            // "1042", is compared with the reservation, group, conference and CRS folio numbers
            // and also searched for inside the web reference. Any other text is searched for only
            // inside the web reference.
            if (pContactID > 0)
                _sql += " AND R.ContactID=" + DBUtils.SQLSetIdStr(pContactID);
            else if (pAccountID > 0)
                _sql += " AND (R.Other_AccountID=" + DBUtils.SQLSetIdStr(pAccountID) + " OR R.Agent_AccountID=" + DBUtils.SQLSetIdStr(pAccountID) + ")";
            else if (int.TryParse(key, out int number))
                _sql += " AND (R.ReservationID=" + number + " OR R.Group_ReservationID=" + number + " OR R.Conf_ReservationID=" + number +
                        " OR R.CRSFolio=" + number + " OR R.WebResNumber LIKE '%" + key + "%')";
            else
                _sql += " AND R.WebResNumber LIKE '%" + key + "%'";
            try
            {
                // The handler and the reader are disposed when the loop ends or throws, before the
                // list is returned.
                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The account ID (column 5, from the left join) is read first so that
                            // an Account model is built only for a positive ID.
                            int accountID = await DB.SQLGetId(SQLdta, 5);
                            data.Add(new GeneralSearchReservationModel()
                            {
                                ReservationID = await DB.SQLGetId(SQLdta, 0),
                                ArrivalDate = await DB.SQLGetDateTime(SQLdta, 1),
                                Contact = new GeneralSearchModel() { ID = await DB.SQLGetId(SQLdta, 2), Name = ((await DB.SQLGetString(SQLdta, 3)) + " " + (await DB.SQLGetString(SQLdta, 4))).Trim() },
                                Account = accountID > 0 ? new GeneralSearchModel() { ID = accountID, Name = await DB.SQLGetString(SQLdta, 6) } : null
                            });
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ApplicationError, "", ex); }
            // After a logged exception this holds only the rows read before the failure.
            return data;
        }
    }

    public partial class SdlContact
    {
        /// <summary>The active guests whose first name, last name or full name starts with the text, with the room of their last reservation and their company.</summary>
        public static async Task<List<GeneralSearchModel>> GeneralSearch(string txt)
        {
            var data = new List<GeneralSearchModel>();
            string key = (txt ?? "").Trim().Replace("'", "''");
            // The subquery takes the product name of the guest's latest reservation by arrival
            // date. The full-name test lets a key such as "Ann Sm" match Ann Smith, where neither
            // name alone starts with it.
            string _sql = "SELECT C.ContactID,C.Firstname,C.Lastname," +
                            "(SELECT TOP 1 P.ProductName FROM SdReservations AS R WITH (NOLOCK) INNER JOIN SdProducts AS P WITH (NOLOCK) ON P.ProductID=R.ProductID WHERE R.ContactID=C.ContactID ORDER BY R.DateArrival DESC)," +
                            "A.Name " +
                          "FROM SdContacts AS C WITH (NOLOCK) " +
                            "LEFT OUTER JOIN SdAccounts AS A WITH (NOLOCK) ON A.AccountID=C.AccountID " +
                          "WHERE C.ContactID != 1 AND C.IsActive=" + SQLBoolean(true) +
                          " AND (C.Firstname LIKE '" + key + "%' OR C.Lastname LIKE '" + key + "%' OR (ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) LIKE '" + key + "%')";
            try
            {
                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The names are joined by a space and trimmed, so a guest with only a
                            // last name shows no leading space.
                            data.Add(new GeneralSearchModel()
                            {
                                ID = await DB.SQLGetId(SQLdta, 0),
                                Name = ((await DB.SQLGetString(SQLdta, 1)) + " " + (await DB.SQLGetString(SQLdta, 2))).Trim(),
                                DisplayValue1 = await DB.SQLGetString(SQLdta, 3),
                                DisplayValue2 = await DB.SQLGetString(SQLdta, 4)
                            });
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ApplicationError, "", ex); }
            return data;
        }
    }

    public partial class GarletorAccount
    {
        /// <summary>The meetings and events (conference reservations) of the accounts whose name starts with the key: account, reference, check-in date and rate.</summary>
        public static async Task<List<GeneralSearchModel>> GeneralSearch(string key)
        {
            var data = new List<GeneralSearchModel>();
            string _key = (key ?? "").Trim().Replace("'", "''");
            // Returns one row per active conference reservation, so an account with three events
            // appears three times with the same ID. The inner join drops reservations without a
            // matching other or agent account, while the rate name is optional.
            string _sql = "SELECT A.AccountID,A.Name,A.AccountNumber,R.DateArrival,RN.Name " +
                          "FROM SdReservations AS R WITH (NOLOCK) " +
                            "INNER JOIN SdAccounts AS A WITH (NOLOCK) ON A.AccountID=ISNULL(R.Other_AccountID,R.Agent_AccountID) " +
                            "LEFT OUTER JOIN SdlRateNames AS RN WITH (NOLOCK) ON RN.RateNameID=R.RateNameID " +
                          "WHERE R.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND R.IsConference=" + SQLBoolean(true) +
                          " AND R.IsActive=" + SQLBoolean(true) + " AND A.Name LIKE '" + _key + "%'";
            try
            {
                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The check-in date is formatted with the current culture's month
                            // abbreviations.
                            data.Add(new GeneralSearchModel()
                            {
                                ID = await DB.SQLGetId(SQLdta, 0),
                                Name = await DB.SQLGetString(SQLdta, 1),
                                DisplayValue2 = await DB.SQLGetString(SQLdta, 2),
                                DisplayValue7 = (await DB.SQLGetDateTime(SQLdta, 3)).ToString("dd MMM yyyy"),
                                DisplayValue8 = await DB.SQLGetString(SQLdta, 4)
                            });
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ApplicationError, "", ex); }
            return data;
        }
    }

    /// <summary>The restaurant menu (the catering menu items) that the general search looks in for meal deals.</summary>
    public class SdlResaurantMenu
    {
        /// <summary>The active menu items whose name starts with the key.</summary>
        public static async Task<List<GeneralSearchModel>> GeneralSearch(string pKey)
        {
            var data = new List<GeneralSearchModel>();
            // Unlike the other searches, the rows come back sorted by name; only ID and Name are
            // filled, so the display values keep their empty defaults.
            string _sql = "SELECT ConferenceMenuItemID,Name FROM GarletorConferenceMenuItems WITH (NOLOCK) WHERE IsActive=" + SQLBoolean(true) +
                          " AND Name LIKE '" + (pKey ?? "").Trim().Replace("'", "''") + "%' ORDER BY Name";
            try
            {
                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            data.Add(new GeneralSearchModel() { ID = await DB.SQLGetId(SQLdta, 0), Name = await DB.SQLGetString(SQLdta, 1) });
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ApplicationError, "", ex); }
            return data;
        }
    }
}
