/*
 * Copies the online portal's general settings into a cached venue model, and defines the exception
 * raised when one model cannot be mapped onto another. UpdateValues is an extension on
 * SdlVenueInfoModel that overwrites the venue's enforcement flags, message texts, email subjects,
 * HTML document ids and website from the settings object, one field at a time.
 */
using System;
using Infrastructure.Common.Models;
using Infrastructure.Common.OnlinePortal;

namespace BelraBex
{
    /// <summary>Thrown where a model cannot be mapped onto another; the venue settings' savers pass it on unlogged.</summary>
    public class LordaliaMappingException : Exception
    {
        public LordaliaMappingException() { }
        public LordaliaMappingException(string pMessage) : base(pMessage) { }
        public LordaliaMappingException(string pMessage, Exception pInner) : base(pMessage, pInner) { }
    }

    public static class SdlVenueInfoModelExtensions
    {
        /// <summary>
        /// Takes the online portal settings that SetOnlinePortalSettings has saved (SdVenues) into the cached venue, for
        /// the settings the venue model holds.
        /// </summary>
        public static void UpdateValues(this SdlVenueInfoModel pVenue, OnlinePortalGeneralSettigns pData)
        {
            // Either argument being null makes this a no-op rather than an error, so callers need
            // not check first.
            if (pVenue == null || pData == null)
                return;

            // EnforceReason is a nullable number in the settings but a flag on the venue: null or
            // 0 gives false, and any other value (for example 1 or 2) gives true.
            pVenue.EnforceReason = pData.EnforceReason.GetValueOrDefault() != 0;
            // Every other field is assigned as it stands with no null check, so an empty value in
            // pData clears the venue's value.
            pVenue.EnforceIDNo = pData.EnforceIDNo;
            pVenue.EnforcePassportNo = pData.EnforcePassportNo;
            pVenue.EnforceMFA = pData.EnforceMFA;
            pVenue.BirthdayEmailSubject = pData.BirthdayEmailSubject;
            pVenue.BirthdayMessage = pData.BirthdayMessage;
            pVenue.AnniversaryEmailSubject = pData.AnniversaryEmailSubject;
            pVenue.AnniversaryMessage = pData.AnniversaryMessage;
            pVenue.EnforcePhotoMessage = pData.EnforcePhotoMessage;
            pVenue.EnforceImageMessage = pData.EnforceImageMessage;
            pVenue.CheckInEmailSubject = pData.CheckInEmailSubject;
            pVenue.CheckInEmailSMSBody = pData.CheckInEmailSMSBody;
            pVenue.PreCheckInMessage = pData.PreCheckInMessage;
            pVenue.PhotoButtonText = pData.PhotoButtonText;
            pVenue.AttachPhotoButtonText = pData.AttachPhotoButtonText;
            pVenue.GroupPreCheckInEmailAndSmsBody = pData.GroupPreCheckInEmailAndSmsBody;
            pVenue.GroupPreCheckInEmailSubject = pData.GroupPreCheckInEmailSubject;
            pVenue.GroupPreCheckInHTMLDocID = pData.GroupPreCheckInHTMLDocID;
            pVenue.WebSite = pData.WebSite;
            pVenue.EnforceBussinessSource = pData.EnforceBussinessSource;
            pVenue.AutomatedEmailMessage = pData.AutomatedEmailMessage;
            pVenue.EGuestMessage = pData.EGuestMessage;
            pVenue.EGuestEmailSubject = pData.EGuestEmailSubject;
            pVenue.PreCheckInHTMLDocID = pData.PreCheckInHTMLDocID;
            pVenue.EnforceCurrencyRestriction = pData.EnforceCurrencyRestriction;
        }
    }
}
