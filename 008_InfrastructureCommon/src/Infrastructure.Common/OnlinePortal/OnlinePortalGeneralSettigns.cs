/*
 * Portal-wide settings for a venue. These include the portal rate, whether agents may confirm
 * folios, which guest fields are required, and the subjects, bodies and HTML document IDs for the
 * birthday, anniversary, check-in, pre-check-in, group pre-check-in and e-guest messages. It also
 * holds copy addresses for completed forms and assorted feature flags.
 */
namespace Infrastructure.Common.OnlinePortal
{
    public class OnlinePortalGeneralSettigns
    {
        /// <summary>
        /// Defaults to -1, unlike the other integer settings here, which default to 0.
        /// </summary>
        public int OnlinePortalRateID { get; set; } = -1;

        public bool AgentMayConfirmFolio { get; set; }

        // The venue's online portal settings (SdVenues columns) that SetOnlinePortalSettings saves;
        // PreCheckInCountryIsoCode2 carries PreCheckInDefaultCountryID, EnforceReason the EnforceReason flag (0/1, unset: NULL)
        public string Enforce1Description { get; set; }
        /// <summary>
        /// The four Enforce descriptions are independent free-text strings, and each may be null.
        /// </summary>
        public string Enforce2Description { get; set; }
        public string Enforce3Description { get; set; }
        public string Enforce4Description { get; set; }
        public int? EnforceReason { get; set; }
        public bool EnforceIDNo { get; set; }
        public bool EnforcePassportNo { get; set; }
        public bool EnforceMFA { get; set; }
        public string BirthdayEmailSubject { get; set; }
        public string BirthdayMessage { get; set; }
        public string AnniversaryEmailSubject { get; set; }
        public string AnniversaryMessage { get; set; }
        public string EnforcePhotoMessage { get; set; }
        public string EnforceImageMessage { get; set; }
        public string CheckInEmailSubject { get; set; }
        public string CheckInEmailSMSBody { get; set; }
        public string PreCheckInMessage { get; set; }
        public string PhotoButtonText { get; set; }
        public string AttachPhotoButtonText { get; set; }
        public string GroupPreCheckInEmailAndSmsBody { get; set; }
        public string GroupPreCheckInEmailSubject { get; set; }
        /// <summary>
        /// These HTML document IDs default to 0 when unset, not -1.
        /// </summary>
        public int GroupPreCheckInHTMLDocID { get; set; }
        public string WebSite { get; set; }
        /// <summary>
        /// EnforceBussinessSource is a separate property from EnforceBusinessSource in
        /// EnforcedFieldsModel.
        /// </summary>
        public bool EnforceBussinessSource { get; set; }
        public string AutomatedEmailMessage { get; set; }
        public string EGuestMessage { get; set; }
        public string EGuestEmailSubject { get; set; }
        public int PreCheckInHTMLDocID { get; set; }
        public bool EnforceCurrencyRestriction { get; set; }
        public bool EnforceMobileNumber { get; set; }
        /// <summary>
        /// These two flags are independent, so both email and SMS, either one, or neither may be
        /// set.
        /// </summary>
        public bool PreCheckInIsEmail { get; set; }
        public bool PreCheckInIsSms { get; set; }
        public bool EnforceGuestInformation { get; set; }
        public int? PreCheckInCountryIsoCode2 { get; set; }
        public bool ShowProfilesDepartmentField { get; set; }
        /// <summary>
        /// These copy-address strings for completed forms are plain text and default to null.
        /// </summary>
        public string PreCheckInFormCompletedCc { get; set; }
        public string EGuestFormCompletedCc { get; set; }
        public string GroupPreCheckInFormCompletedCc { get; set; }
        public bool UseKentico { get; set; }
        public bool PhotoRequired { get; set; }
    }
}
