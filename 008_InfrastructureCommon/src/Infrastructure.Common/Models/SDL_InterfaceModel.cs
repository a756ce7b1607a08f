/*
 * Holds one venue's settings for outside services as a flat set of properties: review and survey
 * links, ESD device settings, key cards, CRM, payment terminals, messaging and others. No property
 * has an initializer, so a new instance has null strings, zero ints, false flags,
 * DateTime.MinValue dates and a null ESDPort. Each service's flags and credentials are independent
 * fields, and nothing here checks that an active flag has its matching settings filled.
 */
using Infrastructure.Common.Structs;
using System;

namespace Infrastructure.Common.Models
{
    public class SdlInterfacesModel
    {
        public int VenueID { get; set; }

        public bool GuestRevuActive { get; set; }

        public bool GuestRevuManual { get; set; }

        public string SurveyEmailAddress { get; set; }

        public bool EGuestSurvActive { get; set; }

        public int EGuestSurvUID { get; set; }

        public string EGuestSurvPDW { get; set; }

        public int EstID { get; set; }

        public bool RevinateActive { get; set; }

        public string RevinateUsername { get; set; }

        public string RevinatePassword { get; set; }

        public bool EverlyticActive { get; set; }

        public string EverlyticAPIKey { get; set; }

        public string EverlyticUserName { get; set; }

        public bool CRSSync { get; set; }

        public string CRSAddress { get; set; }

        public bool AutoMoveTempBookings { get; set; }

        public int CRSTimerSpeed { get; set; }

        public bool TorqueActive { get; set; }

        public bool MajesticActive { get; set; }

        public int BDCReviewUserID { get; set; }

        public bool ESDActive { get; set; }

        public int ESDDeviceID { get; set; }

        public string ESDHostName { get; set; }

        /// <summary>
        /// ESDPort is nullable, so a null port is distinct from port 0; KeyCardPortNumber is a
        /// plain int and TJPort is a string.
        /// </summary>
        public int? ESDPort { get; set; }

        public string ESDPosSerialNumber { get; set; }

        public string ESDInitializationText { get; set; }

        public string ESDPosVendor { get; set; }

        /// <summary>
        /// ESDStartDate and ESDLastReqDate are not nullable, so an unset date reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime ESDStartDate { get; set; }

        public DateTime ESDLastReqDate { get; set; }

        public string ESDTerminalID { get; set; }

        public string TAC { get; set; }

        public string AuthToken { get; set; }

        public string ESDPassword { get; set; }

        public string ESDLicence { get; set; }

        /// <summary>
        /// The three ESD config versions are separate ints, and this class does not link them to
        /// each other.
        /// </summary>
        public int ESDGlobalConfigVersion { get; set; }

        public int ESDTaxPayerConfigVersion { get; set; }

        public int ESDTerminalConfigVersion { get; set; }

        public string ThirdPartyServer { get; set; }

        public string KeyCardHostName { get; set; }

        public int KeyCardPortNumber { get; set; }

        public string KeyCardUserGroup { get; set; }

        public string KeyCardUserType { get; set; }

        public string KeyCardLicenseCode { get; set; }

        public string KeyCardApplicationName { get; set; }

        public bool PreventNonZeroCutCard { get; set; }

        public bool AllowDuplicateKeyCards { get; set; }

        /// <summary>
        /// KeyCardProvider is a plain int with no enum here, so any int value is accepted; the same
        /// holds for ActivityProvider, CRMProvider, GRVImportProvider, CardDeviceProvider and
        /// ESDSyncType.
        /// </summary>
        public int KeyCardProvider { get; set; }

        public string KeyCardDeviceID { get; set; }

        public bool KeyCardTrackOnly { get; set; }

        public bool GOSEmailDocument { get; set; }

        public string GOSHTMLText { get; set; }

        public int GOSDocID { get; set; }

        public int ActivityProvider { get; set; }

        public string ESDPortName { get; set; }

        public bool ActiveCampaignActive { get; set; }

        public string ActiveCampaignAPIKey { get; set; }

        public string ActiveCampaignAccName { get; set; }

        public string ESDCurrency { get; set; }

        public int CRMProvider { get; set; }

        public string CRMAccessID { get; set; }

        public string CRMAccessKey { get; set; }

        public string CRMStreamName { get; set; }

        public int CRMRegion { get; set; }

        public string ActivityResellerID { get; set; }

        /// <summary>
        /// This is the only property whose type comes from Infrastructure.Common.Structs, which the
        /// file imports for it.
        /// </summary>
        public POSRestaurant TabletPOSRestaurants { get; set; }

        public int GRVImportProvider { get; set; }

        public string AccommodationToken { get; set; }

        public string AccommodationID { get; set; }

        public int CardDeviceProvider { get; set; }

        public string WCHITUsername { get; set; }

        public string WCHITKey { get; set; }

        public string TIN { get; set; }

        public string TJStoreID { get; set; }

        public string TJIPDNS { get; set; }

        public string TJPort { get; set; }

        public string DojoResellerID { get; set; }

        public string DojoAPIKey { get; set; }
        /// <summary>
        /// AllowSMSWebService and AllowWhatsAppWebService are separate flags, so both, one or
        /// neither can be on.
        /// </summary>
        public bool AllowSMSWebService { get; set; }

        public bool AllowWhatsAppWebService { get; set; }

        public bool DayEndResetBalBusy { get; set; }

        public string GOSMsgCellNo { get; set; }

        public string WhatsAppLogo { get; set; }

        public string WhatsAppTemplate { get; set; }

        public string WhatsAppCustomText { get; set; }

        public string GOSWhatsAppCellNo { get; set; }

        public int ESDSyncType { get; set; }

        public string ESDModifierName { get; set; }

        public string ESDModifierID { get; set; }

        public string ESDRegName { get; set; }

        public string ESDRegID { get; set; }

        public string PFBrandID { get; set; }

        public string PFStoreID { get; set; }

        public bool ESDInitialised { get; set; }

        public bool Saved { get; set; }
        public SdlInterfacesModel()
        {
        }
    }
}
