/*
 * Runs a general search over invoices, reservations, group (master) reservations, contacts and
 * company accounts, and returns small structs for display. The constructor takes the search key
 * and the contact and account ids by reference, trims the key, swaps plain single quotes for a
 * typographic quote and, when no id is set and the key is numeric, rounds it down to a whole
 * number, so the caller gets the normalized key back. Each SQL search builds its query text, opens
 * a database handler and reads each row into a struct in column order. On any database failure it
 * logs the exception for the active venue and returns the rows read so far. Company search reads
 * only the cached account list and never queries the database.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using Logging;
using DatabaseHandlers.DatabaseInterface;
using System.Linq;
using System.Globalization;


namespace BelraBex
{
    public class GeneralSearch
    {
        /// <summary>
        /// Row shape shared by Reservation and MasterReservation; only MasterReservation fills
        /// GroupName.
        /// </summary>
        public struct GeneralSearchBooking
        {
            /// <summary>
            /// Holds R.ReservationID, the first selected column.
            /// </summary>
            public int Folio;
            public DateTime DateArrival;
            public DateTime DateDeparture;
            /// <summary>
            /// Set to the negation of R.IsActive, so an inactive reservation reads as cancelled.
            /// </summary>
            public bool IsCancelled;
            /// <summary>
            /// Sum of adults and the three child counts, or -1 when that sum comes back NULL.
            /// </summary>
            public int Pax;
            /// <summary>
            /// Guest balance plus company balance.
            /// </summary>
            public decimal Balance;
            public bool IsConference;
            /// <summary>
            /// Only Title, ContactID, Name, Surname, CellNumber and Email are filled; AccountID
            /// stays 0.
            /// </summary>
            public GeneralSearchPerson MainContact;
            public string GroupName;
        }
        public struct GeneralSearchInvoice
        {
            /// <summary>
            /// Read from the InvoiceID column.
            /// </summary>
            public int InvoiceNumber;
            public string Comments;
            public DateTime IssueDate;
            public DateTime DateCreated;
            public bool IsCancelled;
            public bool ESDPrinted;
            public bool ESDRequireAuthenticationCode;
            public bool ESDHasNoLineItems;
        }
        /// <summary>
        /// Used for contacts and, by Company, for accounts. For accounts, Name is the account name,
        /// Surname holds the account type name and ContactID stays 0.
        /// </summary>
        public struct GeneralSearchPerson
        {
            public int ContactID;
            public int AccountID;
            public string Title;
            public string Name;
            public string Surname;
            public string Email;
            public string CellNumber;
        }
        /// <summary>
        /// Numbering starts at 1, so default(SearchType), which is 0, is none of these members.
        /// </summary>
        public enum SearchType
        {
            Invoice = 1,
            Person = 2,
            Company = 3,
            Reservation = 4,
            MasterReservation = 5
        }
        /// <summary>
        /// Rewrites the key in place and only reads the ids. For example, " 12.7 " is trimmed to
        /// "12.7", floored to 12 and handed back as "12", and "-3.5" becomes "-4". A null or empty
        /// key is left as it is.
        /// </summary>
        public GeneralSearch(ref string pKey,ref int pContactID,ref int pAccountID)
        {
            if (!String.IsNullOrEmpty(pKey))
            {
                // A key such as O'Brien becomes O’Brien, so every later search matches the
                // typographic quote rather than a plain apostrophe.
                pKey = pKey.Trim().Replace("'", "’"); // replace any single quotes. 
            }

            // Numeric rounding applies only to key searches; when a positive id is given, the key
            // is ignored by the SQL searches anyway.
            if (pContactID <=0 && pAccountID<=0  && isNumberSearckKey(pKey))
            {
                // we are looking for a key with a number and we have no contact or account id
                decimal _number;
                // The result of TryParse can be ignored here because isNumberSearckKey has just
                // confirmed that the same string parses.
                decimal.TryParse(pKey, out _number);
                _number = Math.Floor(_number);
                // The "0" format writes the floored value with no decimal part.
                pKey = _number.ToString("0");
            } 
        }
        /// <summary>
        /// An id counts only when it is positive; zero or negative ids make the searches fall back
        /// to the key.
        /// </summary>
        private bool isSearchByID(int pContactID,int pAccountID)
        {
            return (pContactID>0 || pAccountID >0);
        }
        /// <summary>
        /// True for any non-empty key that decimal.TryParse accepts with its default number style
        /// under the current culture, which allows surrounding spaces, a sign and thousands
        /// separators.
        /// </summary>
        private static bool isNumberSearckKey(string pKey)
        {
            decimal _number;
            return (!String.IsNullOrEmpty(pKey) && decimal.TryParse(pKey, out _number));
        }
        /// <summary>
        /// Doubles each single quote so it stays literal inside a quoted SQL string; null returns
        /// null.
        /// </summary>
        private static string sqlEscape(string pKey)
        {
            return pKey == null ? null : pKey.Replace("'", "''");
        }
        /// <summary>
        /// Parses with the current culture and writes the result with the invariant culture, so a
        /// comma-decimal "12,5" becomes "12.5" in the SQL text. A key that does not parse yields
        /// "0".
        /// </summary>
        private static string sqlNumber(string pKey)
        {
            decimal _number;
            decimal.TryParse(pKey, out _number);
            return _number.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Searches by contact id, else by account id, else by exact invoice number. The contact id
        /// wins when both ids are positive.
        /// </summary>
        public async Task<List<GeneralSearchInvoice>> Invoice(string pKey,int pContactID,int pAccountID)
        {
            var data = new List<GeneralSearchInvoice>();
            string _sql = "SELECT InvoiceID " +
                                            ",Comments " +
                                            ",IssueDate " +
                                            ",DateCreated " +
                                            ",IsCancelled " +
                                            ",ESD_Printed " +
                                            ",ESDRequireAuthenticationCode " +
                                            ",ESDHasNoLineItems " +
                                        "FROM SdInvoices WITH (NOLOCK) WHERE ";
            if (isSearchByID(pContactID,pAccountID))
            {
                // if pContactID or pAccount id is set search by that ID only 
                if (pContactID > 0)
                    _sql += " ContactID=" + DBUtils.SQLSetIdStr(pContactID);
                else
                    _sql += " AccountID=" + DBUtils.SQLSetIdStr(pAccountID);

            }
            else
            {
                // This check runs before the try block, so a non-numeric key reaches the caller as
                // an exception instead of being logged.
                if (!isNumberSearckKey(pKey))
                    throw new Exception("Expecting number but received a string");
                // An exact match only: key "1001" finds invoice 1001 and nothing else.
                _sql += " InvoiceID = " + sqlNumber(pKey);
            }
            // Any failure from here on is logged and swallowed, and the list gathered so far is
            // returned.
            try
            {
                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_sql, null);
                    // Column ordinals 0 to 7 follow the SELECT list order, so that list and the
                    // reads below must change together.
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        
                        while (await SQLdta.ReadAsync())
                        {   
                            data.Add(new GeneralSearchInvoice()
                            {
                                InvoiceNumber = await DB.SQLGetId(SQLdta, 0),
                                Comments = await DB.SQLGetString(SQLdta, 1),
                                IssueDate = await DB.SQLGetDateTime(SQLdta, 2),
                                DateCreated = await DB.SQLGetDateTime(SQLdta, 3),
                                IsCancelled = await DB.SQLGetBoolean(SQLdta, 4),
                                ESDPrinted = await DB.SQLGetBoolean(SQLdta, 5),
                                ESDRequireAuthenticationCode = await DB.SQLGetBoolean(SQLdta, 6),
                                ESDHasNoLineItems = await DB.SQLGetBoolean(SQLdta, 7)
                            });
                        }
                    }
                }
            } catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ApplicationError, "", ex); }
            // The list may be empty, or partial after a logged error.
            return data;
        }
        /// <summary>
        /// Restricts rows to the active venue, excludes ReservationStatusID 5 and conference-room
        /// rows, then filters by contact, by account, by a numeric key or by a text key, in that
        /// order of preference.
        /// </summary>
        public async Task<List<GeneralSearchBooking>> Reservation(string pKey,int pContactID,int pAccountID)
        {
            var data = new List<GeneralSearchBooking>();
            string _sql = "SELECT DISTINCT(R.ReservationID) " +
                                            ",R.DateArrival " +
                                            ",R.DateDepart " +
                                            ",R.IsActive " +
                                            ",(R.Adults + R.Child1 + R.Child2 + R.Child3) AS Pax " +
                                            ",(R.BalanceGuest + R.BalanceCompany) AS Balance " +
                                            ",R.IsConference " +
                                        ",T.Name " +
                                        ",C.ContactID " +
                                        ",C.Firstname " +
                                        ",C.Lastname " +
                                        ",C.TelNumberCell " +
                                        ",C.EmailAddress " +
                                    "FROM SdReservations AS R WITH (NOLOCK) " +
                                        "INNER JOIN SdContacts AS C WITH (NOLOCK) ON R.ContactID=C.ContactID " +
                                        "LEFT OUTER JOIN GarletorTitles AS T WITH (NOLOCK) ON T.TitleID=C.TitleID " +
                                    "WHERE R.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND ReservationStatusID != 5" +
                                    " AND R.IsConfRoom = " + SQLBoolean(false); 

            // With an account id, a reservation matches when the account is either its other
            // account or its agent account.
            if (isSearchByID(pContactID, pAccountID)) {
                // if pContactID or pAccount id is set search by that ID only 
                if (pContactID > 0)
                    _sql += " AND R.ContactID=" + DBUtils.SQLSetIdStr(pContactID);
                else
                    _sql += " AND ( R.Other_AccountID=" + DBUtils.SQLSetIdStr(pAccountID) + " OR R.Agent_AccountID=" + DBUtils.SQLSetIdStr(pAccountID) + ")";
            }
            else if (isNumberSearckKey(pKey))
            {
                // The floored number is compared with four id columns, while WebResNumber is
                // matched as a substring of the raw escaped key. For example, key "1234" finds
                // ReservationID 1234, a group or conference head 1234, CRS folio 1234, or web
                // number "AB1234X".
                string _number = sqlNumber(pKey);
                _sql += " AND ( R.ReservationID = " + _number + " OR R.Group_ReservationID = " + _number +
                    " OR R.Conf_ReservationID = " + _number + " OR R.CRSFolio = " + _number +
                   " OR R.WebResNumber LIKE '%" + sqlEscape(pKey) + "%' )";
            }
            else
            {
                // A text key only searches web reservation numbers. A null or empty key gives LIKE
                // '%%', which matches every row with a non-null WebResNumber.
                _sql += " AND ( R.WebResNumber LIKE '%" + sqlEscape(pKey) + "%' )";
            }
            try
            {
                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // i restarts at 0 for each row. Object initializer assignments run in
                            // written order, so each ++i walks the columns in SELECT order, and
                            // reordering the assignments would misread the columns.
                            int i = 0;
                            // Pax is read with GetInt16, so the summed column must arrive as a
                            // 16-bit integer. The MainContact reads continue the same ordinal
                            // sequence from column 7 to column 12.
                            data.Add(new GeneralSearchBooking()
                            {
                                Folio = await DB.SQLGetId(SQLdta, i),
                                DateArrival = await DB.SQLGetDateTime(SQLdta, ++i),
                                DateDeparture = await DB.SQLGetDateTime(SQLdta, ++i),
                                IsCancelled = !(await DB.SQLGetBoolean(SQLdta, ++i)),
                                Pax = (await SQLdta.IsDBNullAsync(++i)) ? -1 : SQLdta.GetInt16(i),
                                Balance = await DB.SQLGetDecimal(SQLdta, ++i),
                                IsConference = await DB.SQLGetBoolean(SQLdta, ++i),
                                MainContact = new GeneralSearchPerson() { Title = await DB.SQLGetString(SQLdta, ++i), ContactID = await DB.SQLGetId(SQLdta, ++i),
                                Name = await DB.SQLGetString(SQLdta, ++i),
									Surname = await DB.SQLGetString(SQLdta, ++i), CellNumber = await DB.SQLGetString(SQLdta, ++i), Email = await DB.SQLGetString(SQLdta, ++i)
                                }
                            });
                        }
                    }
                }
            } catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ApplicationError, "", ex); }
            // Returns an empty list when nothing matches or when the query failed before any row
            // was read.
            return data;
        }
        /// <summary>
        /// Finds active contacts whose first name, last name or "first last" starts with the key.
        /// It skips contact 1 and the placeholder names "Blocked" and "Out of Service", and orders
        /// results by first and then last name. Table names come from the cache's shared-table
        /// lookup.
        /// </summary>
        public async Task<List<GeneralSearchPerson>> Person(string pKey)
        {
            var data = new List<GeneralSearchPerson>();
            // The escaped key is used in three LIKE patterns that have no leading wildcard, so
            // only prefixes match. "John Sm" matches through the joined full-name expression even
            // though neither name column starts with it.
            string _key = sqlEscape(pKey);
            string _contacts = GarletorCache.GetSharedTableName("SdContacts");
            string _lusTitles = GarletorCache.GetSharedTableName("GarletorTitles");
            string _sql = "SELECT  DISTINCT " + _contacts + ".ContactID," + _lusTitles + ".Name,Firstname,Lastname," + _contacts + ".TelNumberCell," + _contacts + ".EmailAddress " +
                                        "FROM " + _contacts + " WITH (NOLOCK) " +
                                            "LEFT OUTER JOIN " + _lusTitles + " WITH (NOLOCK) ON " + _lusTitles + ".TitleID=" + _contacts + ".TitleID " +
                                        "WHERE Firstname <> 'Blocked'  AND Lastname <> 'Out of Service'  AND " + _contacts + ".ContactID != 1" +
                                        " AND " + _contacts + ".IsActive=" + SQLBoolean(true) +
                                        " AND (" + _contacts + ".Firstname LIKE '" + _key + "%' OR " + _contacts + ".Lastname LIKE '" + _key + "%' OR ((ISNULL(SdContacts.Firstname, '') + ' ' + ISNULL(SdContacts.Lastname, '')) LIKE '" + _key + "%') ) ORDER BY " + _contacts + ".Firstname," + _contacts + ".Lastname";
            try
            {
                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The column order is ContactID, title, first name, last name, cell
                            // and email, matching the SELECT list.
                            int i = 0;
                            data.Add(new GeneralSearchPerson()
                            {
                                ContactID = await DB.SQLGetId(SQLdta, i)
                                ,
                                Title = await DB.SQLGetString(SQLdta, ++i)
                                ,
                                Name = await DB.SQLGetString(SQLdta, ++i)
                                ,
                                Surname = await DB.SQLGetString(SQLdta, ++i)
                                ,
                                CellNumber = await DB.SQLGetString(SQLdta, ++i)
                                ,
                                Email = await DB.SQLGetString(SQLdta, ++i)
                                
                            });
                        }
                    }
                }
            } catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ApplicationError, "", ex); }
            // Errors are logged for the active venue; the caller only sees fewer or no rows.
            return data;
        }
        /// <summary>
        /// Runs synchronously over cached accounts sorted by name. It keeps active accounts whose
        /// name starts with the key, compared case-insensitively through ToLower. pKey must not be
        /// null, and an empty key matches every active account.
        /// </summary>
        public List<GeneralSearchPerson> Company(string pKey)
        {
            var data = new List<GeneralSearchPerson>();
            foreach (var A in GarletorCache.Accounts.OrderBy(A => A.mName))
            {
                if (A.mIsActive && A.mName.ToLower().StartsWith(pKey.ToLower()))
                {
                    data.Add(new GeneralSearchPerson()
                    {
                        Name = A.mName,
                        Surname = GarletorCache.LuAccountTypes.First(b => b.AccountTypeID == A.mAccountTypeID).Name,
                        AccountID=A.mAccountID
                    });
                }
            }
            return data;
        }
        /// <summary>
        /// Returns only group heads, that is, rows whose Group_ReservationID equals their own
        /// ReservationID, where the group name starts with the key. It uses the same venue, status
        /// and conference-room filters as Reservation, plus GroupName as column 13.
        /// </summary>
        public async Task<List<GeneralSearchBooking>> MasterReservation(string pKey)
        {
            var data = new List<GeneralSearchBooking>();
            string _sql = "SELECT DISTINCT(R.ReservationID) " +
                                            ",R.DateArrival " +
                                            ",R.DateDepart " +
                                            ",R.IsActive " +
                                            ",(R.Adults + R.Child1 + R.Child2 + R.Child3) AS Pax " +
                                            ",(R.BalanceGuest + R.BalanceCompany) AS Balance " +
                                            ",R.IsConference " +
                                        ",T.Name " +
                                        ",C.ContactID " +
                                        ",C.Firstname " +
                                        ",C.Lastname " +
                                        ",C.TelNumberCell " +
                                        ",C.EmailAddress " +
	                                    ",R.GroupName " +
                                    "FROM SdReservations AS R WITH (NOLOCK) " +
                                        "INNER JOIN SdContacts AS C WITH (NOLOCK) ON R.ContactID=C.ContactID " +
                                        "LEFT OUTER JOIN GarletorTitles AS T WITH (NOLOCK) ON T.TitleID=C.TitleID " +
                                    "WHERE R.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND ReservationStatusID != 5" +
                                    " AND R.IsConfRoom = " + SQLBoolean(false)  +
                                    " AND R.Group_ReservationID=R.ReservationID AND (R.GroupName LIKE '" + sqlEscape(pKey) + "%' )";
            try
            {
                using (IDatabase DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(_sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // i is declared once outside the loop but reset to 0 at the start of each
                        // row below.
                        int i = 0;
                        while (await SQLdta.ReadAsync())
                        {
                            i = 0;
                            // GroupName is read last with ++i and lands on ordinal 13, right after
                            // the contact's email.
                            data.Add(new GeneralSearchBooking()
                            {
                                Folio = await DB.SQLGetId(SQLdta, i),
                                DateArrival = await DB.SQLGetDateTime(SQLdta, ++i),
                                DateDeparture = await DB.SQLGetDateTime(SQLdta, ++i),
                                IsCancelled = !(await DB.SQLGetBoolean(SQLdta, ++i)),
                                Pax = (await SQLdta.IsDBNullAsync(++i)) ? -1 : SQLdta.GetInt16(i),
                                Balance = await DB.SQLGetDecimal(SQLdta, ++i),
                                IsConference = await DB.SQLGetBoolean(SQLdta, ++i),
                                MainContact = new GeneralSearchPerson()
                                {
                                    Title = await DB.SQLGetString(SQLdta, ++i),
                                    ContactID = await DB.SQLGetId(SQLdta, ++i),
                                    Name = await DB.SQLGetString(SQLdta, ++i),
                                    Surname = await DB.SQLGetString(SQLdta, ++i),
                                    CellNumber = await DB.SQLGetString(SQLdta, ++i),
                                    Email = await DB.SQLGetString(SQLdta, ++i)
                                },
                                GroupName= await DB.SQLGetString(SQLdta, ++i)
                            });
                        }
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ApplicationError, "", ex); }
            // The list may be partial when an exception was logged partway through reading.
            return data;
        }
    }
}
