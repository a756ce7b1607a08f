/*
 * Reads and writes contact rows in shared tables, building SQL text by concatenation and resolving
 * each table name through SdlCache.GetSharedTableName before running it on an IDatabase handler
 * from DatabaseHandler. GetContactProfile runs two queries on one handler: first a single contact
 * row with the active venue's labels, then the contact's profile class and instance pairs, which
 * it groups so each class carries one comma-joined instance string. The other methods load a
 * comment, copy a loaded contact into a model by a JSON round trip, load models by account,
 * batch-update campaign ids, search active contacts by name prefix and pick a reservation's main
 * contact. GetContactProfile and GetSpecialRequirementComment log failures and return defaults,
 * while the load, update and search methods wrap and rethrow.
 */
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex {
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    public partial class SdlContact {
        /// <summary>
        /// The result starts as an empty ContactProfile, so an unknown contact yields that empty
        /// profile; if a later step throws, the error is only logged and whatever was filled before
        /// the failure is returned.
        /// </summary>
        public static async Task<ContactProfile> GetContactProfile(int pContactID) {
            var ContProfile = new ContactProfile();
            List<string> ProfClasses;
            List<string> ProfInstances;

            try {
                // The venue id picks the venue row whose ContactText1 and ContactText2 columns
                // serve as the labels for the two free-text fields.
                int venID = SdlCache.ActiveVenue.VenueID;
                const string CRLF = "";
                // Column order is fixed because the reader below reads by index: 0 title name, 1
                // to 4 the contact's own fields, 5 and 7 the venue labels, 6 and 8 the contact's
                // looked-up text names, 9 the comment.
                string SQLStr = "SELECT " +
                "(SELECT [Name] FROM " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) WHERE TitleID = SDC.TitleID), " + CRLF +
                "SDC.Firstname, " + CRLF +
                "SDC.Lastname, " + CRLF +
                "SDC.TelNumberCell, " + CRLF +
                "SDC.EmailAddress, " + CRLF +
                "(SELECT ContactText1 FROM " + SdlCache.GetSharedTableName("SdVenues") + " WITH (NOLOCK) WHERE VenueID = " + venID.ToString() + "), " + CRLF +
                "(SELECT [Name] FROM " + SdlCache.GetSharedTableName("SdlContactText1s") + " WITH (NOLOCK) WHERE ContactText1ID = SDC.ContactText1ID), " + CRLF +
                "(SELECT ContactText2 FROM " + SdlCache.GetSharedTableName("SdVenues") + " WITH (NOLOCK) WHERE VenueID = " + venID.ToString() + "), " + CRLF +
                "(SELECT [Name] FROM " + SdlCache.GetSharedTableName("SdlContactText2s") + " WITH (NOLOCK) WHERE ContactText2ID = SDC.ContactText2ID), " + CRLF +
                "SDC.Comment " + CRLF +
                " FROM " + SdlCache.GetSharedTableName("SdContacts") + " SDC WITH (NOLOCK) WHERE SDC.ContactID = " + pContactID.ToString() + ";";

                // Yields one row per profile instance linked to the contact: column 0 is the
                // instance's class name from a subquery, column 1 the instance name; a contact
                // with no links yields no rows.
                var SQLStrProfiles = "SELECT (SELECT SPC.[Name] FROM " + SdlCache.GetSharedTableName("SdlProfileClasses") +
                                     " SPC WITH (NOLOCK) WHERE SPC.ProfileClassID = SPI.ProfileClassID), SPI.[Name] " +
                                     "FROM " + SdlCache.GetSharedTableName("SdlProfileInstances") + " SPI " +
                                     "WITH (NOLOCK)  JOIN " + SdlCache.GetSharedTableName("SxContactProfileInstance") + " SXC WITH (NOLOCK) ON SPI.ProfileInstanceID = SXC.ProfileInstanceID " +
                                     "WHERE SXC.ContactID = " + pContactID.ToString() + ";";

                // Both queries share this handler; CreateCommand sets the next command, and the
                // first reader is disposed before the second ExecuteReader runs.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(SQLStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader()) {
                        // Only the first row is read; with no row, ContProfile keeps the empty
                        // profile created at the top.
                        if (await SQLdta.ReadAsync()) {
                            var cp = new ContactProfile();
                            // Each NULL column becomes "", so every string field of the profile is
                            // non-null after this block.
                            cp.Title = await SQLdta.IsDBNullAsync(0) ? "" : await DB.SQLGetString(SQLdta, 0);
                            cp.Firstname = await SQLdta.IsDBNullAsync(1) ? "" : await DB.SQLGetString(SQLdta, 1);
                            cp.Lastname = await SQLdta.IsDBNullAsync(2) ? "" : await DB.SQLGetString(SQLdta, 2);
                            cp.TelNumberCell = await SQLdta.IsDBNullAsync(3) ? "" : await DB.SQLGetString(SQLdta, 3);
                            cp.Email = await SQLdta.IsDBNullAsync(4) ? "" : await DB.SQLGetString(SQLdta, 4);
                            cp.ContactText1Label = await SQLdta.IsDBNullAsync(5) ? "" : await DB.SQLGetString(SQLdta, 5);
                            cp.ContactText1 = await SQLdta.IsDBNullAsync(6) ? "" : await DB.SQLGetString(SQLdta, 6);
                            cp.ContactText2Label = await SQLdta.IsDBNullAsync(7) ? "" : await DB.SQLGetString(SQLdta, 7);
                            cp.ContactText2 = await SQLdta.IsDBNullAsync(8) ? "" : await DB.SQLGetString(SQLdta, 8);
                            cp.Comment = await SQLdta.IsDBNullAsync(9) ? "" : await DB.SQLGetString(SQLdta, 9);
                            ContProfile = cp;
                        }
                    }

                    DB.CreateCommand(SQLStrProfiles);
                    using (DbDataReader SQLdta = await DB.ExecuteReader()) {
                        int fields = SQLdta.FieldCount;
                        // These lists stay parallel: index r of ProfClasses belongs to the same
                        // row as index r of ProfInstances.
                        ProfClasses = new List<string>();
                        ProfInstances = new List<string>();
                        while (await SQLdta.ReadAsync()) {
                            ProfClasses.Add(await SQLdta.IsDBNullAsync(0) ? "" : await DB.SQLGetString(SQLdta, 0));
                            ProfInstances.Add(await SQLdta.IsDBNullAsync(1) ? "" : await DB.SQLGetString(SQLdta, 1));
                        }
                    }
                    // classesSep gathers distinct class names in first-seen order, and instSep
                    // holds the joined instance text for the class at the same index.
                    var Scat = new Cut();
                    Scat.classesSep = new List<string>();
                    List<string> instSep = new List<string>();
                    // Both lists grow together, so with no rows both are empty and
                    // ProfileClassInstance is left as the empty profile had it.
                    if (ProfClasses.Count > 0 && ProfInstances.Count > 0) {
                        Scat.classesSep.Add(ProfClasses[0]);
                        instSep.Add(ProfInstances[0]);
                        for (int r = 1; r < ProfClasses.Count; r++) {
                            // Example: rows (Diet, Vegan), (Room, Quiet), (Diet, NoNuts) leave
                            // classesSep [Diet, Room] and instSep ["Vegan, NoNuts", "Quiet"],
                            // because the third row finds Diet at index 0 and appends to it.
                            int f = eje(ProfClasses[r], ref Scat);
                            if (f > -1) instSep[f] = instSep[f] + ", " + ProfInstances[r];
                            else {
                                Scat.classesSep.Add(ProfClasses[r]);
                                instSep.Add(ProfInstances[r]);
                            }
                        }

                        // Builds a jagged array with one two-element pair per distinct class, [0]
                        // the class and [1] its joined instances; for the example above q[0] is
                        // {"Diet", "Vegan, NoNuts"}.
                        var q = new string[Scat.classesSep.Count][];
                        for (var e = 0; e < Scat.classesSep.Count; e++) {
                            q[e] = new string[2];
                            q[e][0] = Scat.classesSep[e];
                            q[e][1] = instSep[e];
                        }

                        ContProfile.ProfileClassInstance = q;
                    }
                }
            } catch (Exception ex) {
                // The exception is logged against the active venue and swallowed, so callers
                // always receive a profile object.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false);
            }

            return ContProfile;

        }

        /// <summary>
        /// Linear search over classesSep using ordinal, case-sensitive string equality; returns the
        /// first matching index, or -1 so the caller starts a new group.
        /// </summary>
        private static int eje(string pClass, ref Cut pCut) {
            for (var i = 0; i < pCut.classesSep.Count; i++)
                if (pClass == pCut.classesSep[i]) return i;
            return -1;
        }

        /// <summary>
        /// Wraps a single list; the auto layout lets the runtime choose the field arrangement.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        struct Cut {
            public List<string> classesSep;
        }

        /// <summary>
        /// Returns "" when no row matches or when the query fails, in which case the error is
        /// logged instead of thrown.
        /// </summary>
        public static async Task<string> GetSpecialRequirementComment(int pContactID) {
            string comment = "";
           
            try {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    string SQLStr = "SELECT Comment FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = " + pContactID.ToString() + ";";
                    DB.CreateCommand(SQLStr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader()) {
                        if (await SQLdta.ReadAsync()) {
                            comment = await DB.SQLGetString(SQLdta, 0);//the data
                        }
                    }
                }
            } catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false);
            }

            return comment;
        }

        public static async Task<SdlContactModel> GetContactModel(int pContactID) {
            // Serializing the loaded object and deserializing it as SdlContactModel builds a
            // separate model instance from whatever members share names in the JSON.
            return JsonConvert.DeserializeObject<SdlContactModel>(JsonConvert.SerializeObject(await SdlContact.Load(pContactID)));
        }

        public static async Task<List<SdlContactModel>> LoadContactModels(int pAccountID,IDatabase DB = null, DbTransaction pDBTran = null) {
            var ret = new List<SdlContactModel>();
            // Non-positive account ids return an empty list without opening a database handler.
            if (pAccountID <= 0) return ret; 
            try {
                // Only the WHERE clause text is built here; the optional caller-supplied database
                // and transaction are passed through unchanged to LoadAll.
                ret = await SdlContact.LoadAll(" WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".AccountID = " + pAccountID.ToString() + ";", DB, pDBTran);
            } catch (Exception ex) {
                // Any failure is rethrown wrapped, with the original kept as the inner exception.
                throw new Exception("Could not get information", ex);
            }
            return ret;
        }

        public static async Task UpdateContactsActiveCamp(List<ContactsActiveCamp> pData) {
            // An empty list returns before any SQL is built or a handler opened.
            if (pData.Count <= 0) return;

            try {
                string table = SdlCache.GetSharedTableName("SdContacts");
                string query = "";
                // One UPDATE per item goes into a single batch; two items with campaign 5 for
                // contact 1 and 7 for contact 2 give "UPDATE t SET ActiveCampaignID=5 WHERE
                // ContactID=1; UPDATE t SET ActiveCampaignID=7 WHERE ContactID=2; ".
                foreach (var data in pData) {
                    query += "UPDATE " + table + " SET ActiveCampaignID=" + data.ActiveCampaignID + " WHERE ContactID=" + data.ContactID.ToString() + "; ";
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(query);
                    await DB.ExecuteNonQuery();
                }
            } catch (Exception ex) {
                // The original exception's text is folded into the message rather than attached as
                // an inner exception.
                throw new Exception("Error Updating Contacts Active Campaign Info: " + ex);
            }

        }

        /// <summary>
        /// Returns the active contacts whose first and last names start with the given search text.
        /// </summary>
        public static async Task<List<SearchFormResultData>> GetSearchFormResults(int pDefaultContactID, string pSearchFName, string pSearchLName) {
            List<SearchFormResultData> SearchData = new List<SearchFormResultData>();
            try {
                // Ten columns read by index below: id, title, names, IDNo, cell number, survey
                // count, red flag, LastVisited (latest arrival among linked active reservations)
                // and the count of linked active reservations that were not no-shows.
                string SQLstr = "SELECT DISTINCT " +
                                SdlCache.GetSharedTableName("SdContacts") + ".ContactID," +
                                SdlCache.GetSharedTableName("SdlTitles") + ".Name," +
                                SdlCache.GetSharedTableName("SdContacts") + ".Firstname," +
                                SdlCache.GetSharedTableName("SdContacts") + ".Lastname," +
                                SdlCache.GetSharedTableName("SdContacts") + ".IDNo," +
                                SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell," +
                                "(SELECT COUNT(*) FROM SdSurveys WITH (NOLOCK) WHERE SdSurveys.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID)," +
                                SdlCache.GetSharedTableName("SdContacts") + ".RedFlag,(" +
                                "SELECT TOP 1 R.DateArrival " +
                                "FROM SdReservations R WITH (NOLOCK) " +
                                "WHERE R.IsActive =" + DatabaseHandler.SQLBoolean(true) +
                                "AND R.ReservationID in (select X.ReservationID from SxReservationContacts X where X.ContactID = " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID) ORDER BY R.DateArrival Desc) AS LastVisited," +
                                "(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID AND " +
                                "SxReservationContacts.ReservationID IN (SELECT ReservationID FROM SdReservations WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + ")) " +
                                "FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) " +
                                "LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdlTitles") + ".TitleID=" + SdlCache.GetSharedTableName("SdContacts") + ".TitleID " +
                                "LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + SdlCache.GetSharedTableName("SdContacts") + ".CountryID " +
                                "LEFT OUTER JOIN  " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".AccountID= " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID " +
                                "WHERE ";

                // The base filter always excludes the two placeholder names and the default
                // contact, so additionalWhere is never empty and each Length check below adds "
                // AND ".
                string additionalWhere = SdlCache.GetSharedTableName("SdContacts") + ".Firstname <> 'Blocked' AND " +
                                         SdlCache.GetSharedTableName("SdContacts") + ".Lastname <> 'Out of Service' AND " +
                                         SdlCache.GetSharedTableName("SdContacts") + ".ContactID != " + pDefaultContactID.ToString();

                // An empty search field adds no condition; otherwise a prefix match is added, with
                // single quotes replaced by ´, so "O'Br" becomes LIKE 'O´Br%'.
                if (pSearchFName != "") {
                    if (additionalWhere.Length > 0) additionalWhere += " AND ";
                    additionalWhere += SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE '" + pSearchFName.Replace("'", "´") + "%'";
                }
                if (pSearchLName != "") {
                    if (additionalWhere.Length > 0) additionalWhere += " AND ";
                    additionalWhere += SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE '" + pSearchLName.Replace("'", "´") + "%'";
                }

                // The active-contact filter and ordering by ContactID close the statement, so
                // results come back in ascending id order.
                SQLstr += additionalWhere + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".IsActive=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader()) {
                        while (await SQLdta.ReadAsync()) {
                            var data = new SearchFormResultData();
                            int ContactID = await DB.SQLGetId(SQLdta, 0);
                            string Title = await DB.SQLGetString(SQLdta, 1);
                            string FirstName = await DB.SQLGetString(SQLdta, 2);
                            string LastName = await DB.SQLGetString(SQLdta, 3);
                            string ID = await DB.SQLGetString(SQLdta, 4);
                            string TelNumber = await DB.SQLGetString(SQLdta, 5);
                            // COUNT(*) columns cannot be NULL, so they are read directly as Int32.
                            int SurveysMade = SQLdta.GetInt32(6);
                            bool RedFlag = SQLdta.GetBoolean(7);
                            DateTime _lastVisit = await DB.SQLGetDateTime(SQLdta, 8);
                            int Visits = SQLdta.GetInt32(9);

                            data.ContactID = ContactID;
                            data.Title = Title;
                            data.FirstName = FirstName;
                            data.LastName = LastName;
                            data.ID = ID;
                            data.TellNumber = TelNumber;
                            data.SurveysMade = SurveysMade;
                            data.RedFlag = RedFlag;
                            data.LastVisit = _lastVisit;
                            data.Visits = Visits;

                            SearchData.Add(data);
                        }
                    }
                }
            } catch (Exception ex) {
                // Any failure is rethrown with the original exception's text in the message.
                throw new Exception("Error getting search form results: " + ex);
            }

            return SearchData;
        }

        public static string ContactDisplayName(SdlContactModel pContact) {
            // A null contact gives ""; otherwise first and last names are joined by one space, for
            // example "Ann" and "Lee" give "Ann Lee".
            return pContact == null ? "" : (pContact.Firstname + " " + pContact.Lastname);
        }

        #region Contact Sorting
        /// <summary>
        /// Returns the reservation's main contact, falling back to the first contact in the list or a new contact when there are none.
        /// </summary>
        /// <param name="pRes">Takes in a Reservation Model to check what the main contact is.</param>
        public static SdlContactModel GetReservationMainContact(SdhReservationModel pRes) {
            //Check for any contacts as there may not have been any added when the reservation was made.
            if (pRes.Contacts != null && pRes.Contacts.Count > 0) {
                //Check through the list for what the main contact is.
                for (int x = 0; x < pRes.Contacts.Count; ++x) {
                    // The main contact is the list entry whose ContactID equals the reservation's
                    // ContactID.
                    if (pRes.Contacts[x].ContactID == pRes.ContactID) {
                        return pRes.Contacts[x];
                    }
                }
                // When no entry matches, the first contact in the list stands in as the main
                // contact.
                return pRes.Contacts[0];
            } else {
                // With no contacts, a new model for the active venue is returned rather than null.
                var contactModel = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                return contactModel;
            }
        }
        #endregion
    }
}
