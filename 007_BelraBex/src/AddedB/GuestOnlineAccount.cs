using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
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
    /// </summary>
    public static class GuestOnlineAccount
    {
        /// <summary>Sends an SMS to the given number; the message's recipients are set to it when it has none.</summary>
        public static async Task<bool> SendSMS(SMSModel pMessage, int pActiveUserID, string pName, string pNumber)
        {
            if (pMessage == null || string.IsNullOrWhiteSpace(pNumber))
                return false;
            try
            {
                string mobile = Regex.Replace(pNumber, @"\s+", "");
                if (pMessage.recipientField == null || pMessage.recipientField.Count == 0)
                {
                    pMessage.recipientField = new List<SMSModel.RecipientModel>()
                    {
                        new SMSModel.RecipientModel() { nameField = pName, mobileField = mobile, seq_NoField = 1 }
                    };
                }

                bool sent = await SMSService.SendSMS(pMessage);
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SendSMS,
                    string.Format("SMS to {0} ({1}) by user {2}: {3}", pName, mobile, pActiveUserID, sent ? "sent" : "not sent"));
                return sent;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SendSMS, "GuestOnlineAccount.SendSMS", ex);
                return false;
            }
        }

        /// <summary>Sends a text to the reservation's guest (legacy form: the message is plain text).</summary>
        public static async Task<bool> SendSMS(SdhReservationModel pRes, string pMessage, int pActiveUserID)
        {
            if (pRes == null || pRes.ContactID <= 0 || string.IsNullOrEmpty(pMessage))
                return false;
            SdlContactModel contact = await SdlContact.Load(pRes.ContactID);
            if (contact == null || string.IsNullOrEmpty(contact.TelNumberCell))
                return false;

            string name = (contact.Firstname + " " + contact.Lastname).Trim();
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
            bool sent = await SendSMS(message, pActiveUserID, name, contact.TelNumberCell);
            if (sent)
                await SdlActivityLog.AddActivity("SMS sent to " + name + " (" + contact.TelNumberCell + ")", ActivityCategory.Reservation, pRes.ReservationID, pActiveUserID);
            return sent;
        }

        /// <summary>Shortens a link through the short-URL API; the long link is returned when the API can't be reached.</summary>
        public static async Task<string> GetShortUrl(ShortURLParams pParams)
        {
            if (string.IsNullOrEmpty(pParams.LongURL))
                return string.Empty;
            try
            {
                if (pParams.VenueID <= 0)
                    pParams.VenueID = SdlCache.ActiveVenue.VenueID;
                var wrapper = new Wrapper.CommunicationWrapper(APIs.ShortURLAPI);
                if (!string.IsNullOrEmpty(wrapper.BaseUrl))
                {
                    string shortUrl = await wrapper.PostAsync<string>("GetShortURL", pParams);
                    if (!string.IsNullOrWhiteSpace(shortUrl))
                        return shortUrl.Trim().Trim('"');
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "GuestOnlineAccount.GetShortUrl", ex);
            }
            return pParams.LongURL;
        }

        /// <summary>Sends the pre-check-in invitation (text and link) to the guest's cell number.</summary>
        public static async Task<bool> SendPreCheckInWhatsApp(WhatsAppPreCheckInVariables pVariables, int pActiveUserID)
        {
            if (string.IsNullOrEmpty(pVariables.ToCell))
                return false;

            string link = await GetShortUrl(new ShortURLParams()
            {
                VenueID = SdlCache.ActiveVenue.VenueID,
                LongURL = string.Format("{0}?venueID={1}&resID={2}&contactID={3}&isPreCheckIn=1",
                    AzurePortal.LordaliaEndpointConfig.EGuest, SdlCache.ActiveVenue.VenueID, pVariables.ReservationID, pVariables.ContactID)
            });

            string text = string.IsNullOrEmpty(pVariables.Text) ? "Please complete your pre check-in: PreCheckIn" : pVariables.Text;
            text = text.Replace("PreCheckIn", link);
            string body = "Dear " + pVariables.Name + ",\n" + text + "\n" + pVariables.VenueName +
                          (string.IsNullOrEmpty(pVariables.Tel) ? "" : "\nTel: " + pVariables.Tel) +
                          (string.IsNullOrEmpty(pVariables.Email) ? "" : "\nEmail: " + pVariables.Email) +
                          (string.IsNullOrEmpty(pVariables.Website) ? "" : "\n" + pVariables.Website);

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
            bool sent = await SendSMS(message, pActiveUserID, pVariables.Name, pVariables.ToCell);
            if (sent && pVariables.ReservationID > 0)
                await SdlActivityLog.AddActivity("Pre check-in invitation sent to " + pVariables.Name + " (" + pVariables.ToCell + ")", ActivityCategory.Reservation, pVariables.ReservationID, pActiveUserID);
            return sent;
        }
    }
}
