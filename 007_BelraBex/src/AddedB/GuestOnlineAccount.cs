/*
 * Messages guests and keeps the state of each in-house guest's online account link. Text messages
 * go through SMSService.SendSMS, and links are shortened by GetShortUrl; when the short-URL API
 * fails, the long link is used. SendActivations sends each guest a link by e-mail and/or text,
 * then calls saveAccount to upsert the guest's SdGuestOnlineAccounts row, which
 * LoadAllInHouseGuests, CheckIfGuestActive and UpdateLastOpened read or update. Remarks in
 * GuestOnlineComments are listed, turned into reservation notes, or marked inactive. Failures are
 * logged to CustomLogger under the active venue and come back as false, a failed response or the
 * rows read so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;

namespace BelraBex
{
    /// <summary>
    /// The guest online services that message guests: SMS through the SMS service, short links through the
    /// short-URL API (its address is the ShortUrlAPI setting), pre-check-in invitations.
    /// The guest online account (GOS) links sent to in-house guests are kept in SdGuestOnlineAccounts (one row a
    /// reservation and contact: when the link was sent, last opened, whether it is active); the remarks guests leave
    /// through it are kept in GuestOnlineComments until the venue actions them.
    /// </summary>
    public static class GuestOnlineAccount
    {
        /// <summary>Sends an SMS to the given number; the message's recipients are set to it when it has none.</summary>
        public static async Task<bool> SendSMS(SMSModel pMessage, int pActiveUserID, string pName, string pNumber)
        {
            // A null message or a blank number returns false before the service is called, and
            // nothing is logged.
            if (pMessage == null || string.IsNullOrWhiteSpace(pNumber))
                return false;
            try
            {
                // All whitespace is removed, so "082 555 1234" becomes "0825551234"; this stripped
                // form is both the recipient and the number in the log line.
                string mobile = Regex.Replace(pNumber, @"\s+", "");
                // Recipients the caller already set are kept, and the number then only appears in
                // the log. The other callers here pass an empty list, so the number becomes the
                // single recipient with sequence 1.
                if (pMessage.recipientField == null || pMessage.recipientField.Count == 0)
                {
                    pMessage.recipientField = new List<SMSModel.RecipientModel>()
                    {
                        new SMSModel.RecipientModel() { nameField = pName, mobileField = mobile, seq_NoField = 1 }
                    };
                }

                // A false result from the service is not an error: it is logged as "not sent" and
                // returned.
                bool sent = await SMSService.SendSMS(pMessage);
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SendSMS,
                    string.Format("SMS to {0} ({1}) by user {2}: {3}", pName, mobile, pActiveUserID, sent ? "sent" : "not sent"));
                return sent;
            }
            catch (Exception ex)
            {
                // An exception from the service or from the logging above is logged and reported
                // as not sent.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SendSMS, "GuestOnlineAccount.SendSMS", ex);
                return false;
            }
        }

        /// <summary>Sends a text to the reservation's guest (legacy form: the message is plain text).</summary>
        public static async Task<bool> SendSMS(SdhReservationModel pRes, string pMessage, int pActiveUserID)
        {
            // A contact and some text are needed; otherwise nothing is loaded or sent.
            if (pRes == null || pRes.ContactID <= 0 || string.IsNullOrEmpty(pMessage))
                return false;
            // The contact is loaded only for its cell number and name; a contact without a cell
            // number returns false without logging.
            SdlContactModel contact = await SdlContact.Load(pRes.ContactID);
            if (contact == null || string.IsNullOrEmpty(contact.TelNumberCell))
                return false;

            // Trimming keeps a missing first or last name from leaving a stray space.
            string name = (contact.Firstname + " " + contact.Lastname).Trim();
            // The fixed fields match what newSMS builds. The recipient list is left empty so the
            // first overload fills it from the contact's cell number.
            var message = new SMSModel()
            {
                customerIDField = "Lordalia CRM",
                senderNameField = SdlCache.ActiveVenue.Name,
                senderEMailField = SdlCache.ActiveVenue.EmailManager,
                senderIDField = "",
                sMSCIDField = "",
                appNameField = "Lordalia CRM",
                appVersionField = "1.0",
                appBuildField = "199",
                typeField = 0,
                dataHeaderField = "",
                dataEncodingField = "A",
                dataClassField = "1",
                tTLField = 6,
                dataField = pMessage,
                recipientField = new List<SMSModel.RecipientModel>()
            };
            // The activity note below records the cell number as stored, while the send and its
            // log use the stripped form.
            bool sent = await SendSMS(message, pActiveUserID, name, contact.TelNumberCell);
            // The activity is written against the reservation only after a successful send.
            if (sent)
                await SdlActivityLog.AddActivity("SMS sent to " + name + " (" + contact.TelNumberCell + ")", ActivityCategory.Reservation, pRes.ReservationID, pActiveUserID);
            return sent;
        }

        /// <summary>Shortens a link through the short-URL API; the long link is returned when the API can't be reached.</summary>
        public static async Task<string> GetShortUrl(ShortURLParams pParams)
        {
            // An empty long link gives an empty string without calling the API.
            if (string.IsNullOrEmpty(pParams.LongURL))
                return string.Empty;
            try
            {
                // A missing venue ID is filled with the active venue's ID before the request.
                if (pParams.VenueID <= 0)
                    pParams.VenueID = SdlCache.ActiveVenue.VenueID;
                // The API's address comes from the ShortURLAPI setting; when it has no base URL,
                // the API is skipped and the long link is returned.
                var wrapper = new Wrapper.CommunicationWrapper(APIs.ShortURLAPI);
                if (!string.IsNullOrEmpty(wrapper.BaseUrl))
                {
                    // Whitespace and surrounding quotes are trimmed, so a quoted string answer
                    // gives a bare link. A blank answer falls through to the long link.
                    string shortUrl = await wrapper.PostAsync<string>("GetShortURL", pParams);
                    if (!string.IsNullOrWhiteSpace(shortUrl))
                        return shortUrl.Trim().Trim('"');
                }
            }
            catch (Exception ex)
            {
                // After an error the caller still gets the long link, so the message goes out with
                // the unshortened address.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "GuestOnlineAccount.GetShortUrl", ex);
            }
            return pParams.LongURL;
        }

        /// <summary>Sends the pre-check-in invitation (text and link) to the guest's cell number.</summary>
        public static async Task<bool> SendPreCheckInWhatsApp(WhatsAppPreCheckInVariables pVariables, int pActiveUserID)
        {
            // Without a cell number nothing is sent and no link is made.
            if (string.IsNullOrEmpty(pVariables.ToCell))
                return false;

            // The link carries the venue, reservation and contact, plus the isPreCheckIn flag that
            // the SendActivations links lack.
            string link = await GetShortUrl(new ShortURLParams()
            {
                VenueID = SdlCache.ActiveVenue.VenueID,
                LongURL = string.Format("{0}?venueID={1}&resID={2}&contactID={3}&isPreCheckIn=1",
                    AzurePortal.LordaliaEndpointConfig.EGuest, SdlCache.ActiveVenue.VenueID, pVariables.ReservationID, pVariables.ContactID)
            });

            // Every occurrence of the word PreCheckIn is replaced by the link: "Tap PreCheckIn to
            // start" becomes "Tap <link> to start". A custom text without that word is sent with
            // no link.
            string text = string.IsNullOrEmpty(pVariables.Text) ? "Please complete your pre check-in: PreCheckIn" : pVariables.Text;
            text = text.Replace("PreCheckIn", link);
            // The body is the greeting, the text and the venue name, followed by Tel, Email and
            // Website lines, each added only when set.
            string body = "Dear " + pVariables.Name + ",\n" + text + "\n" + pVariables.VenueName +
                          (string.IsNullOrEmpty(pVariables.Tel) ? "" : "\nTel: " + pVariables.Tel) +
                          (string.IsNullOrEmpty(pVariables.Email) ? "" : "\nEmail: " + pVariables.Email) +
                          (string.IsNullOrEmpty(pVariables.Website) ? "" : "\n" + pVariables.Website);

            // Same fixed fields as newSMS, but the sender is taken from the variables rather than
            // from the active venue.
            var message = new SMSModel()
            {
                customerIDField = "Lordalia CRM",
                senderNameField = pVariables.VenueName,
                senderEMailField = pVariables.Email,
                senderIDField = "",
                sMSCIDField = "",
                appNameField = "Lordalia CRM",
                appVersionField = "1.0",
                appBuildField = "199",
                typeField = 0,
                dataHeaderField = "",
                dataEncodingField = "A",
                dataClassField = "1",
                tTLField = 6,
                dataField = body,
                recipientField = new List<SMSModel.RecipientModel>()
            };
            // The invitation goes through the SMS overload above, which adds the cell number as
            // the only recipient.
            bool sent = await SendSMS(message, pActiveUserID, pVariables.Name, pVariables.ToCell);
            // The activity is logged only on success and only when a reservation is known.
            if (sent && pVariables.ReservationID > 0)
                await SdlActivityLog.AddActivity("Pre check-in invitation sent to " + pVariables.Name + " (" + pVariables.ToCell + ")", ActivityCategory.Reservation, pVariables.ReservationID, pActiveUserID);
            return sent;
        }

        #region Guest online accounts

        /// <summary>The in-house guests (reservation and contact) with the state of their guest online account link; all in-house guests when no IDs are given.</summary>
        public static async Task<List<GuestOnlineAccountGuestsStruct>> LoadAllInHouseGuests(List<int> pResIDs, List<int> pContactIDs)
        {
            // Rows are added as they are read, so an error partway through returns the guests read
            // up to that point.
            var guests = new List<GuestOnlineAccountGuestsStruct>();
            // Only reservations with the in-house status are listed.
            string where = " WHERE R.ReservationStatusID=" + (int)ReservationStatusConsts.InHouse;
            // Each ID list is joined as integers into an IN filter, and the two filters combine
            // with AND. A null or empty list adds no filter.
            if (pResIDs != null && pResIDs.Count > 0)
                where += " AND R.ReservationID IN (" + string.Join(",", pResIDs) + ")";
            if (pContactIDs != null && pContactIDs.Count > 0)
                where += " AND X.ContactID IN (" + string.Join(",", pContactIDs) + ")";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The reader indexes below depend on this column order. There is one row per
                    // reservation contact, so a room with two guests gives two rows. The LEFT
                    // JOINs keep guests with no product, location or account row; their sent and
                    // opened dates are then NULL. The contacts table name comes from
                    // SdlCache.GetSharedTableName.
                    DB.CreateCommand("SELECT R.ReservationID, X.ContactID, P.Name, C.Firstname, C.Lastname, C.EmailAddress, C.TelNumberCell, R.DateArrival, R.DateDeparture," +
                                     " G.GOSSent, G.GOSLastOpened, G.IsActive, H.Name" +
                                     " FROM SdReservations R WITH (NOLOCK)" +
                                     " INNER JOIN SxReservationContacts X WITH (NOLOCK) ON X.ReservationID=R.ReservationID" +
                                     " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=X.ContactID" +
                                     " LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID" +
                                     " LEFT JOIN SdlHousekeepingLocations H WITH (NOLOCK) ON H.LocationID=P.LocationID" +
                                     " LEFT JOIN SdGuestOnlineAccounts G WITH (NOLOCK) ON G.ReservationID=R.ReservationID AND G.ContactID=X.ContactID" +
                                     where + " ORDER BY P.Name, C.Lastname, C.Firstname");
                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        while (await reader.ReadAsync())
                        {
                            var guest = new GuestOnlineAccountGuestsStruct();
                            guest.ResID = await DB.SQLGetId(reader, 0);
                            guest.ContactID = await DB.SQLGetId(reader, 1);
                            guest.Room = await DB.SQLGetString(reader, 2);
                            // Trimming the joined name keeps a missing first or last name from
                            // leaving a leading or trailing space.
                            guest.Name = ((await DB.SQLGetString(reader, 3)) + " " + (await DB.SQLGetString(reader, 4))).Trim();
                            guest.Email = await DB.SQLGetString(reader, 5);
                            guest.Cell = await DB.SQLGetString(reader, 6);
                            // NULL dates become null rather than a default date; a guest never
                            // sent the link has a null GOSSent.
                            guest.DateArrival = reader.IsDBNull(7) ? (DateTime?)null : reader.GetDateTime(7);
                            guest.DateDepart = reader.IsDBNull(8) ? (DateTime?)null : reader.GetDateTime(8);
                            guest.GOSSent = reader.IsDBNull(9) ? (DateTime?)null : reader.GetDateTime(9);
                            guest.GOSLastOpened = reader.IsDBNull(10) ? (DateTime?)null : reader.GetDateTime(10);
                            guest.LinkIsActive = await DB.SQLGetBoolean(reader, 11);
                            guest.LocationName = await DB.SQLGetString(reader, 12);
                            // Each channel is ticked when its address exists; the caller may
                            // change these flags before passing the guests to SendActivations.
                            guest.SendEmail = !string.IsNullOrEmpty(guest.Email);
                            guest.SendSMS = !string.IsNullOrEmpty(guest.Cell);
                            guests.Add(guest);
                        }
                    }
                }
                // Balances are worked out after the reader and connection are closed. Each element
                // is read out, given its balance and written back into the list.
                for (int i = 0; i < guests.Count; i++)
                {
                    var guest = guests[i];
                    guest.Balance = SdhTransaction.CalcReservationContactAccountBalance(guest.ResID, guest.ContactID, -1, true);
                    guests[i] = guest;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the guests read so far are returned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "GuestOnlineAccount.LoadAllInHouseGuests", ex);
            }
            return guests;
        }

        /// <summary>Sends each guest the link to the guest online account (pIsEGuest: to the eGuest form) by e-mail and/or text, and marks the link sent and active.</summary>
        public static async Task<ResponseStruct> SendActivations(List<GuestOnlineAccountGuestsStruct> pGuests, int pActiveUserID, bool pIsEGuest)
        {
            // The response starts as success; its ID is later set to the number of guests reached.
            var response = new ResponseStruct() { ID = -1, Result = true, CaptionText = pIsEGuest ? "eGuest" : "Guest Online Account", MessageText = string.Empty };
            // An empty or null selection fails at once with a message and sends nothing.
            if (pGuests == null || pGuests.Count == 0)
            {
                response.Result = false;
                response.MessageText = "No guests were selected.";
                return response;
            }

            var venue = SdlCache.ActiveVenue;
            // pIsEGuest picks both the link target and the intro text: the venue's eGuest message,
            // or the interfaces' HTML text for the online account.
            string baseUrl = pIsEGuest ? AzurePortal.LordaliaEndpointConfig.EGuest : AzurePortal.LordaliaEndpointConfig.GOS;
            string text = pIsEGuest ? venue.EGuestMessage : SdlCache.Interfaces.GOSHTMLText;
            // The venue's eGuest subject is used only for eGuest and only when set; otherwise the
            // subject is the venue name plus a suffix.
            string subject = pIsEGuest && !string.IsNullOrEmpty(venue.EGuestEmailSubject) ? venue.EGuestEmailSubject : venue.Name + (pIsEGuest ? " - eGuest" : " - Guest Online Account");
            var failed = new List<string>();
            int sent = 0;

            foreach (var guest in pGuests)
            {
                // Guests without both IDs are skipped silently and count neither as sent nor as
                // failed.
                if (guest.ResID <= 0 || guest.ContactID <= 0)
                    continue;
                // One link is made per guest and used in both the e-mail and the text.
                string link = await GetShortUrl(new ShortURLParams()
                {
                    VenueID = venue.VenueID,
                    LongURL = string.Format("{0}?venueID={1}&resID={2}&contactID={3}", baseUrl, venue.VenueID, guest.ResID, guest.ContactID)
                });

                bool guestSent = false;
                // E-mail is sent only when its flag is set and an address exists.
                if (guest.SendEmail && !string.IsNullOrEmpty(guest.Email))
                {
                    string body = "Dear " + guest.Name + ",<br/><br/>" + (string.IsNullOrEmpty(text) ? "" : text + "<br/><br/>") +
                                  "<a href=\"" + link + "\">" + link + "</a><br/><br/>" + venue.Name;
                    var email = new Email()
                    {
                        Body = body,
                        Subject = subject,
                        TO = new List<string>() { guest.Email },
                        CC = new List<string>(),
                        BCC = new List<string>(),
                        AttachFile = new List<string>(),
                        AttachHTML = new List<SdhHTMLDocModel>()
                    };
                    // The |= means a success on either channel counts the guest as reached.
                    guestSent |= await SdlMapiEmail.SendServer(email);
                }
                // The SMS and WhatsApp flags both lead to the same SMS send.
                if ((guest.SendSMS || guest.SendWhatsApp) && !string.IsNullOrEmpty(guest.Cell))
                {
                    // HTML tags are replaced by spaces for the text: "<p>Welcome</p>" becomes "
                    // Welcome ", then "Welcome" after the trim.
                    string body = "Dear " + guest.Name + ",\n" + (string.IsNullOrEmpty(text) ? "" : Regex.Replace(text, "<[^>]+>", " ").Trim() + "\n") + link + "\n" + venue.Name;
                    var message = newSMS(venue.Name, venue.EmailManager, body);
                    guestSent |= await SendSMS(message, pActiveUserID, guest.Name, guest.Cell);
                }

                // Once reached, the guest's row is stamped as sent and active, and its last-opened
                // date is left as it was.
                if (guestSent)
                {
                    sent++;
                    await saveAccount(guest.ResID, guest.ContactID, true, true, false);
                    await SdlActivityLog.AddActivity((pIsEGuest ? "eGuest" : "Guest online account") + " link sent to " + guest.Name, ActivityCategory.Reservation, guest.ResID, pActiveUserID);
                }
                else
                    failed.Add(guest.Name);
            }

            // With 3 guests and 1 failure, the response has ID 2, Result false, and a message
            // naming the failed guest.
            response.ID = sent;
            response.Result = failed.Count == 0;
            response.MessageText = failed.Count == 0 ? sent + " guest(s) sent the link." : "The link could not be sent to: " + string.Join(", ", failed);
            return response;
        }

        /// <summary>Whether the guest's online account link is active (sent and not taken away) and the reservation is still in house.</summary>
        public static async Task<bool> CheckIfGuestActive(int pReservationID, int pContactID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The count is above zero only when the link row is active and the reservation
                    // is still in house; both conditions must hold.
                    DB.CreateCommand("SELECT COUNT(*) FROM SdGuestOnlineAccounts G WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=G.ReservationID" +
                                     " WHERE G.ReservationID=@ReservationID AND G.ContactID=@ContactID AND G.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                     " AND R.ReservationStatusID=" + (int)ReservationStatusConsts.InHouse);
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID);
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID);
                    object value = await DB.ExecuteScalar();
                    // A NULL or DBNull scalar counts as not active.
                    return value != null && value != DBNull.Value && Convert.ToInt32(value) > 0;
                }
            }
            catch (Exception ex)
            {
                // After an error the guest is treated as inactive.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "GuestOnlineAccount.CheckIfGuestActive", ex);
                return false;
            }
        }

        /// <summary>Notes when the guest last opened the online account.</summary>
        public static async Task<bool> UpdateLastOpened(int pReservationID, int pContactID)
        {
            // Sets GOSLastOpened and IsActive true; if no row exists, one is inserted with GOSSent
            // and SentUserID NULL.
            return await saveAccount(pReservationID, pContactID, false, true, true);
        }

        private static async Task<bool> saveAccount(int pReservationID, int pContactID, bool pSent, bool pActive, bool pOpened)
        {
            // Both IDs must be positive, or nothing is written.
            if (pReservationID <= 0 || pContactID <= 0)
                return false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The SET list grows with the flags. With pSent true and pOpened false it is
                    // "IsActive=@IsActive, GOSSent=@Now, SentUserID=@UserID".
                    string set = "IsActive=@IsActive" + (pSent ? ", GOSSent=@Now, SentUserID=@UserID" : "") + (pOpened ? ", GOSLastOpened=@Now" : "");
                    // The update runs first; when it touches no row for this reservation and
                    // contact, a row is inserted, with NULL for any column the flags did not ask
                    // for.
                    DB.CreateCommand("UPDATE SdGuestOnlineAccounts SET " + set + " WHERE ReservationID=@ReservationID AND ContactID=@ContactID;" +
                                     " IF @@ROWCOUNT=0 INSERT INTO SdGuestOnlineAccounts (ReservationID, ContactID, IsActive, GOSSent, GOSLastOpened, SentUserID)" +
                                     " VALUES (@ReservationID, @ContactID, @IsActive, " + (pSent ? "@Now" : "NULL") + ", " + (pOpened ? "@Now" : "NULL") + ", " + (pSent ? "@UserID" : "NULL") + ")");
                    DB.AddParameter("@ReservationID", DbType.Int32, pReservationID);
                    DB.AddParameter("@ContactID", DbType.Int32, pContactID);
                    DB.AddParameter("@IsActive", DbType.Boolean, pActive);
                    // Both timestamps use the same @Now. SentUserID is written from the venue's
                    // interface user, not from the caller's user.
                    DB.AddParameter("@Now", DbType.DateTime, Methods.GetCurrentDate());
                    DB.AddParameter("@UserID", DbType.Int32, SdlCache.ActiveVenue.InterfaceUserID);
                    // True when the update or the insert changed a row.
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "GuestOnlineAccount.saveAccount", ex);
                return false;
            }
        }

        /// <summary>
        /// These fixed message fields are shared by the sends here. The empty recipient list lets
        /// SendSMS add the number.
        /// </summary>
        private static SMSModel newSMS(string pSenderName, string pSenderEmail, string pText)
        {
            return new SMSModel()
            {
                customerIDField = "Lordalia CRM",
                senderNameField = pSenderName,
                senderEMailField = pSenderEmail,
                senderIDField = "",
                sMSCIDField = "",
                appNameField = "Lordalia CRM",
                appVersionField = "1.0",
                appBuildField = "199",
                typeField = 0,
                dataHeaderField = "",
                dataEncodingField = "A",
                dataClassField = "1",
                tTLField = 6,
                dataField = pText,
                recipientField = new List<SMSModel.RecipientModel>()
            };
        }

        #endregion

        #region Guest online comments

        /// <summary>The remarks guests left through the online account: the open ones, or (pViewHistoric) the actioned ones made in the period.</summary>
        public static async Task<List<GuestOnlineMessage>> GetGuestOnlineComments(bool pViewHistoric, DateTime pStartDate, DateTime pEndDate)
        {
            // Rows are added as read, so an error returns the remarks read so far.
            var messages = new List<GuestOnlineMessage>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Historic mode takes remarks whose IsActive is false or NULL, so a NULL
                    // counts as actioned; open mode takes only those that are true.
                    string where = pViewHistoric
                        ? " WHERE (G.IsActive IS NULL OR G.IsActive=" + DatabaseHandler.SQLBoolean(false) + ") AND G.DateCreated>=@StartDate AND G.DateCreated<@EndDate"
                        : " WHERE G.IsActive=" + DatabaseHandler.SQLBoolean(true);
                    // The LEFT JOINs keep remarks with no reservation, room or contact, which then
                    // have empty names. The newest come first, with CommentID breaking ties.
                    DB.CreateCommand("SELECT G.CommentID, G.DateCreated, G.Comments, G.ReservationID, P.Name, P.Description, G.ContactID, C.Firstname, C.Lastname" +
                                     " FROM GuestOnlineComments G WITH (NOLOCK)" +
                                     " LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=G.ReservationID" +
                                     " LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID" +
                                     " LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=G.ContactID" +
                                     where + " ORDER BY G.DateCreated DESC, G.CommentID DESC");
                    // Date parameters are added only for the historic query, which is the only one
                    // that uses them.
                    if (pViewHistoric)
                    {
                        // The end day plus one, compared with <, takes in the whole last day: 1 to
                        // 3 March means from 1 March 00:00 up to before 4 March 00:00.
                        DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date);
                        DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.AddDays(1));
                    }
                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        while (await reader.ReadAsync())
                        {
                            messages.Add(new GuestOnlineMessage()
                            {
                                CommentID = await DB.SQLGetId(reader, 0),
                                DateCreated = await DB.SQLGetDateTime(reader, 1),
                                Comments = await DB.SQLGetString(reader, 2),
                                Reservation = new GuestOnlineMessageReservation()
                                {
                                    ReservationID = await DB.SQLGetId(reader, 3),
                                    RoomName = await DB.SQLGetString(reader, 4),
                                    RoomDescription = await DB.SQLGetString(reader, 5)
                                },
                                Contact = new GuestOnlineMessageContact()
                                {
                                    ContactID = await DB.SQLGetId(reader, 6),
                                    FirstName = await DB.SQLGetString(reader, 7),
                                    LastName = await DB.SQLGetString(reader, 8)
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "GuestOnlineAccount.GetGuestOnlineComments", ex);
            }
            return messages;
        }

        /// <summary>Turns a guest's remark into a note on the reservation and takes it off the open remarks.</summary>
        public static async Task<ResponseStruct> ConvertGuestOnlineComment(GuestOnlineMessage pMessage, int pActiveUserID)
        {
            // Result stays false unless both the note and the actioning succeed.
            var response = new ResponseStruct() { ID = -1, Result = false, CaptionText = "Guest Online Comment", MessageText = string.Empty };
            if (pMessage == null || pMessage.CommentID <= 0)
            {
                response.MessageText = "No comment was selected.";
                return response;
            }
            // A missing reservation or contact is stored as -1, and the note is due now.
            var note = new SdlNoteModel()
            {
                Description = pMessage.Comments ?? string.Empty,
                ReservationID = pMessage.Reservation != null ? pMessage.Reservation.ReservationID : -1,
                ContactID = pMessage.Contact != null ? pMessage.Contact.ContactID : -1,
                UserID = pActiveUserID,
                DueDate = Methods.GetCurrentDate()
            };
            // The note is saved first; if that fails, the remark stays open.
            note = await SdlNote.Save(note, pActiveUserID);
            if (!note.Saved)
            {
                response.MessageText = "The comment could not be saved as a note.";
                return response;
            }
            // The ID is the new note's ID even when actioning the remark fails afterwards.
            response.ID = note.NoteID;
            response.Result = await ActionRemoveGuestOnlineComments(new List<int>() { pMessage.CommentID }, pActiveUserID);
            response.MessageText = response.Result ? "The comment was saved as a note." : "The note was saved, but the comment could not be actioned.";
            return response;
        }

        /// <summary>Takes the given remarks off the open remarks.</summary>
        public static async Task<bool> ActionRemoveGuestOnlineComments(List<int> pCommentIDs, int pActiveUserID)
        {
            // Null, non-positive and duplicate IDs are dropped; if none remain, false is returned
            // with no database call.
            var ids = (pCommentIDs ?? new List<int>()).Where(I => I > 0).Distinct().ToList();
            if (ids.Count == 0)
                return false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Setting IsActive false moves the remarks from the open list to the historic
                    // list. The IDs are joined as integers into the IN list.
                    DB.CreateCommand("UPDATE GuestOnlineComments SET IsActive=" + DatabaseHandler.SQLBoolean(false) + " WHERE CommentID IN (" + string.Join(",", ids) + ")");
                    // One matching row is enough for success; IDs that match nothing do not make
                    // the call fail.
                    bool done = await DB.ExecuteNonQuery() > 0;
                    // The activity uses reservation -1 because the remarks may belong to several
                    // reservations.
                    if (done)
                        await SdlActivityLog.AddActivity("Guest online comment(s) actioned: " + string.Join(",", ids), ActivityCategory.Reservation, -1, pActiveUserID);
                    return done;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as not actioned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "GuestOnlineAccount.ActionRemoveGuestOnlineComments", ex);
                return false;
            }
        }

        #endregion
    }
}
