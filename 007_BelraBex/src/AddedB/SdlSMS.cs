using System;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Logging;
using static Infrastructure.Common.SHD.Models;

namespace BelraBex
{
    /// <summary>
    /// The record of the SMS and WhatsApp messages a venue sends: kept on the support desk (SHD) with the venue's messages,
    /// where GarletorCommunication and the SMS report read them back (/Sms/Search).
    /// </summary>
    public class SdlSMS
    {
        /// <summary>Records a sent message; pSid is the provider's message id (Twilio), by which its delivery is looked up.</summary>
        public static async Task<bool> Save(string pMessage, int pUserID, string pName, string pTelNumber, CommunicationTypes pType, string pSid = "")
        {
            try
            {
                DateTime now = Methods.GetCurrentDate();
                var sms = new Smss()
                {
                    ClientId = SdlCache.ActiveVenue.VenueID,
                    Smsdata = pMessage ?? string.Empty,
                    Name = pName ?? string.Empty,
                    TelNumber = pTelNumber ?? string.Empty,
                    Sid = pSid ?? string.Empty,
                    CommunicationType = (int)pType,
                    DateCreated = now,
                    DateSend = now,
                    DateSaved = now
                };
                return await new Wrapper.CommunicationWrapper(APIs.SHD).PostAsync<bool>("/Sms/Save", sms);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "SdlSMS.Save (user " + pUserID + ", " + pTelNumber + ")", ex);
                return false;
            }
        }
    }
}
