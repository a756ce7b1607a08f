/*
 * Holds a venue's settings for online booking, invoicing, levies, guest-detail rules, channel
 * logins, website colours and descriptive content. Most members are auto-properties with defaults.
 * The logic lives in a few spots: the child-age labels trim text, WebsiteColours turns the
 * fourteen Color properties into a JSON object of hex strings and back via ColorToHex and
 * HexToColor, the arrival and departure times reduce longer date/time text to "HH:mm", and Website
 * makes sure the stored address starts with a scheme. Apart from those, values are stored exactly
 * as assigned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;

namespace Infrastructure.Common.PMS2WEB.Models {
    public class OnlineVenueModel {
        public bool SetIntCatTaxed { get; set; } = false;
        public bool GuestRevuActive { get; set; } = false;
        public bool SurveyManualControlActive { get; set; } = false;
        public bool MajesticActive { get; set; } = false;
        public bool RevinateActive { get; set; } = false;
        public string SurveyEmailAddress { get; set; } = string.Empty;
        public string RevinateUsername { get; set; } = string.Empty;
        public string RevinatePassword { get; set; } = string.Empty;
        public bool eGuestSurvActive { get; set; } = false;
        public int eGuestSurvUserID { get; set; } = -1;
        public string eGuestSurvPassword { get; set; } = string.Empty;
        public int eGuestSurvEstID { get; set; } = -1;
        public bool EverlyticActive { get; set; } = false;
        public string EverlyticUserName { get; set; } = string.Empty;
        public string EverlyticAPIKey { get; set; } = string.Empty;
        public bool InvoiceBanking { get; set; } = false;
        public bool ProFormaBanking { get; set; } = false;
        public int PayNowID { get; set; } = -1;
        public bool InvoiceCancel { get; set; } = false;
        public bool ProFormaCancel { get; set; } = false;
        public bool ApplyLevy1OnPackageExtras { get; set; } = false;
        public bool ApplyLevy2OnPackageExtras { get; set; } = false;
        public bool InvoiceSummaryDisplayed { get; set; } = false;
        public bool AllowInvoiceCancel { get; set; } = false;
        public float ConfirmationDepositPercentage { get; set; } = 0;
        public float Levy1Percentage { get; set; } = 0;
        public float Levy2Percentage { get; set; } = 0;
        public bool Levy1AccomOnly { get; set; } = false;
        public bool Levy2AccomOnly { get; set; } = false;
        public string ReservationText1 { get; set; } = string.Empty;
        public string ReservationText2 { get; set; } = string.Empty;
        public string ReservationText3 { get; set; } = string.Empty;
        public string ReservationText4 { get; set; } = string.Empty;
        public bool DepositDueFromDateCreated { get; set; } = true;
        public int DepositDueDays { get; set; } = 7;
        public int DefaultRateNameID { get; set; } = -1;
        public string InvoiceHeader { get; set; } = "Tax Invoice";
        public string ProFormaHeader { get; set; } = "Invoice";
        public string LevyHeading { get; set; } = "Levy";
        public string InvoiceMessage { get; set; } = string.Empty;
        public string ProFormaMessage { get; set; } = string.Empty;
        public string BankName { get; set; } = string.Empty;
        public string BankBranchName { get; set; } = string.Empty;
        public string BankBranchCode { get; set; } = string.Empty;
        public string BankAccountHolder { get; set; } = string.Empty;
        public string BankAccountNumber { get; set; } = string.Empty;
        public string BankSwiftCode { get; set; } = string.Empty;
        public string CompanyRegNo { get; set; } = string.Empty;
        public string VATRegNo { get; set; } = string.Empty;
        public bool ShowExtraAvailability { get; set; } = false;
        public bool ShowNumAvailRooms { get; set; } = false;
        public bool EnforceBusinessSource { get; set; } = false;
        public bool EnforceModeOfTravel { get; set; } = false;
        public bool EnforceTelNo { get; set; } = false;
        public bool EnforceNationality { get; set; } = false;
        public bool EnforceIDPassport { get; set; } = false;
        public bool ShowIDPassport { get; set; } = false;
        public bool EnforceCC { get; set; } = false;
        /// <summary>
        /// Backing fields start as empty strings, so the getters can call Trim even before any
        /// value is assigned.
        /// </summary>
        private string mChild1Text = string.Empty;
        private string mChild2Text = string.Empty;
        private string mChild3Text = string.Empty;
        /// <summary>
        /// The value is trimmed both when stored and when read, so " Under 12 " is held and
        /// returned as "Under 12". Assigning null throws from the setter's Trim call, so callers
        /// must pass a string.
        /// </summary>
        public string Child1Text {
            get { return mChild1Text.Trim(); }
            set { mChild1Text = value.Trim(); }
        }
        /// <summary>
        /// Same trim-on-set and trim-on-get rule as Child1Text; null must not be assigned.
        /// </summary>
        public string Child2Text {
            get { return mChild2Text.Trim(); }
            set { mChild2Text = value.Trim(); }
        }
        /// <summary>
        /// Same trim-on-set and trim-on-get rule as Child1Text; null must not be assigned.
        /// </summary>
        public string Child3Text {
            get { return mChild3Text.Trim(); }
            set { mChild3Text = value.Trim(); }
        }
        /// <summary>
        /// Website colours start as Color.Empty. Color.Empty has R, G and B of 0, so WebsiteColours
        /// reports an unset colour as "#000000", the same as black.
        /// </summary>
        public Color WebsiteBackgroundColor { get; set; } = Color.Empty;
        /// <summary>
        /// Each *Loaded flag defaults to true and is only stored. Neither WebsiteColours nor
        /// HexToColor reads these flags.
        /// </summary>
        public bool WebsiteBackgroundColorLoaded { get; set; } = true;
        public Color WebsiteVenueNameColor { get; set; } = Color.Empty;
        public bool WebsiteVenueNameColorLoaded { get; set; } = true;
        public Color WebsitePanelColor { get; set; } = Color.Empty;
        public bool WebsitePanelColorLoaded { get; set; } = true;
        public Color WebsitePanelFontColor { get; set; } = Color.Empty;
        public bool WebsitePanelFontColorLoaded { get; set; } = true;
        public Color WebsitePanelBodyColor { get; set; } = Color.Empty;
        public bool WebsitePanelBodyColorLoaded { get; set; } = true;
        public Color WebsitePanelBodyFontColor { get; set; } = Color.Empty;
        public bool WebsitePanelBodyFontColorLoaded { get; set; } = true;
        public Color WebsiteGridHeaderColor { get; set; } = Color.Empty;
        public bool WebsiteGridHeaderColorLoaded { get; set; } = true;
        public Color WebsiteGridHeaderFontColor { get; set; } = Color.Empty;
        public bool WebsiteGridHeaderFontColorLoaded { get; set; } = true;
        /// <summary>
        /// The four button colours have no matching *Loaded flag, unlike the other website colours,
        /// but WebsiteColours still includes them.
        /// </summary>
        public Color WebsiteButtonBackgroundColor { get; set; } = Color.Empty;
        public Color WebsiteButtonFontColor { get; set; } = Color.Empty;
        public Color WebsiteButtonHoverBackgroundColor { get; set; } = Color.Empty;
        public Color WebsiteButtonHoverFontColor { get; set; } = Color.Empty;
        public Color WebsiteCalendarSoldColor { get; set; } = Color.Empty;
        public bool WebsiteCalendarSoldColorLoaded { get; set; } = true;
        public Color WebsiteCalendarCurrentDateColor { get; set; } = Color.Empty;
        public bool WebsiteCalendarCurrentDateColorLoaded { get; set; } = true;
        public Color WebsiteCalendarSpecialsColor { get; set; } = Color.Empty;
        public bool WebsiteCalendarSpecialsColorLoaded { get; set; } = true;

        /// <summary>
        /// Packs and unpacks the fourteen website Color properties as one JSON object mapping each
        /// property name to a "#rrggbb" string. This lets a single text value carry the whole
        /// palette.
        /// </summary>
        public string WebsiteColours {
            get {
                // Builds a fresh dictionary on each read, so the JSON always reflects the current
                // Color values. Alpha is dropped, which means a translucent colour comes back
                // opaque after a round trip through the setter.
                return JsonConvert.SerializeObject(new Dictionary<string, string> {
                    {"WebsiteBackgroundColor", ColorToHex(WebsiteBackgroundColor)},
                    {"WebsitePanelColor", ColorToHex(WebsitePanelColor)},
                    {"WebsitePanelFontColor", ColorToHex(WebsitePanelFontColor)},
                    {"WebsiteGridHeaderColor", ColorToHex(WebsiteGridHeaderColor)},
                    {"WebsiteGridHeaderFontColor", ColorToHex(WebsiteGridHeaderFontColor)},
                    {"WebsitePanelBodyColor", ColorToHex(WebsitePanelBodyColor)},
                    {"WebsitePanelBodyFontColor", ColorToHex(WebsitePanelBodyFontColor)},
                    {"WebsiteButtonBackgroundColor", ColorToHex(WebsiteButtonBackgroundColor)},
                    {"WebsiteButtonFontColor", ColorToHex(WebsiteButtonFontColor)},
                    {"WebsiteButtonHoverBackgroundColor", ColorToHex(WebsiteButtonHoverBackgroundColor)},
                    {"WebsiteButtonHoverFontColor", ColorToHex(WebsiteButtonHoverFontColor)},
                    {"WebsiteCalendarSoldColor", ColorToHex(WebsiteCalendarSoldColor)},
                    {"WebsiteCalendarSpecialsColor", ColorToHex(WebsiteCalendarSpecialsColor)},
                    {"WebsiteCalendarCurrentDateColor", ColorToHex(WebsiteCalendarCurrentDateColor)},
                });
            }
            // Applies only the keys present in the JSON. Colours whose key is missing keep their
            // current value, so partial JSON such as {"WebsitePanelColor":"#336699"} changes one
            // colour and leaves the other thirteen alone.
            set {
                // A null or empty value is ignored, so the colours keep whatever they held before.
                if (string.IsNullOrEmpty(value)) {
                    return;
                }

                // Any failure inside this block is swallowed: invalid JSON, or a hex pair that
                // Convert.ToInt32 rejects, such as "#zz0000". Keys handled before the failing one
                // stay applied and later keys are skipped, so the order of these checks decides
                // which colours survive bad input.
                try {
                    var lColours = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                    // DeserializeObject returns null for the JSON literal null, so this guard
                    // stops TryGetValue being called on a null dictionary.
                    if (lColours == null) {
                        return;
                    }
                    // Each lookup goes through HexToColor, so a present but short or malformed
                    // value, such as "#fff", sets the colour to Color.Empty instead of leaving the
                    // old one.
                    if (lColours.TryGetValue("WebsiteBackgroundColor", out var websiteBackgroundColor)) {
                        WebsiteBackgroundColor = HexToColor(websiteBackgroundColor);
                    }
                    if (lColours.TryGetValue("WebsitePanelColor", out var websitePanelColor)) {
                        WebsitePanelColor = HexToColor(websitePanelColor);
                    }
                    if (lColours.TryGetValue("WebsitePanelFontColor", out var websitePanelFontColor)) {
                        WebsitePanelFontColor = HexToColor(websitePanelFontColor);
                    }
                    if (lColours.TryGetValue("WebsiteGridHeaderColor", out var websiteGridHeaderColor)) {
                        WebsiteGridHeaderColor = HexToColor(websiteGridHeaderColor);
                    }
                    if (lColours.TryGetValue("WebsiteGridHeaderFontColor", out var websiteGridHeaderFontColor)) {
                        WebsiteGridHeaderFontColor = HexToColor(websiteGridHeaderFontColor);
                    }
                    if (lColours.TryGetValue("WebsitePanelBodyColor", out var websitePanelBodyColor)) {
                        WebsitePanelBodyColor = HexToColor(websitePanelBodyColor);
                    }
                    if (lColours.TryGetValue("WebsitePanelBodyFontColor", out var websitePanelBodyFontColor)) {
                        WebsitePanelBodyFontColor = HexToColor(websitePanelBodyFontColor);
                    }
                    if (lColours.TryGetValue("WebsiteButtonBackgroundColor", out var websiteButtonBackgroundColor)) {
                        WebsiteButtonBackgroundColor = HexToColor(websiteButtonBackgroundColor);
                    }
                    if (lColours.TryGetValue("WebsiteButtonFontColor", out var websiteButtonFontColor)) {
                        WebsiteButtonFontColor = HexToColor(websiteButtonFontColor);
                    }
                    if (lColours.TryGetValue("WebsiteButtonHoverBackgroundColor", out var websiteButtonHoverBackgroundColor)) {
                        WebsiteButtonHoverBackgroundColor = HexToColor(websiteButtonHoverBackgroundColor);
                    }
                    if (lColours.TryGetValue("WebsiteButtonHoverFontColor", out var websiteButtonHoverFontColor)) {
                        WebsiteButtonHoverFontColor = HexToColor(websiteButtonHoverFontColor);
                    }
                    if (lColours.TryGetValue("WebsiteCalendarSoldColor", out var websiteCalendarSoldColor)) {
                        WebsiteCalendarSoldColor = HexToColor(websiteCalendarSoldColor);
                    }
                    if (lColours.TryGetValue("WebsiteCalendarSpecialsColor", out var websiteCalendarSpecialsColor)) {
                        WebsiteCalendarSpecialsColor = HexToColor(websiteCalendarSpecialsColor);
                    }
                    if (lColours.TryGetValue("WebsiteCalendarCurrentDateColor", out var websiteCalendarCurrentDateColor)) {
                        WebsiteCalendarCurrentDateColor = HexToColor(websiteCalendarCurrentDateColor);
                    }
                } catch {
                }
            }
        }

        /// <summary>
        /// Writes each of R, G and B as two lowercase hex digits behind a '#', ignoring alpha. For
        /// example, R=255, G=128, B=0 gives "#ff8000", and Color.Empty gives "#000000".
        /// </summary>
        private static string ColorToHex(Color pColor) {
            return $"#{pColor.R:x2}{pColor.G:x2}{pColor.B:x2}";
        }

        /// <summary>
        /// Parses "#rrggbb" into an opaque Color. Input that fails the length checks yields
        /// Color.Empty, but non-hex digits throw a FormatException, which the WebsiteColours setter
        /// catches.
        /// </summary>
        private static Color HexToColor(string pHex) {
            // Anything shorter than 7 characters is rejected before the '#' is stripped, so a bare
            // "ff8000" (6 characters) returns Color.Empty. In effect a leading '#' is required.
            if (string.IsNullOrEmpty(pHex) || pHex.Length < 7) {
                return Color.Empty;
            }

            // TrimStart removes every leading '#', so "##ff8000" is accepted as ff8000.
            var lHex = pHex.TrimStart('#');

            // After stripping, exactly six digits are required: "#ff80001" (7 digits) and
            // "ff80001" (7 characters, no '#') both return Color.Empty.
            if (lHex.Length != 6) {
                return Color.Empty;
            }

            // Each pair is read as base 16. For "#1A2B3C" the pairs give r=26, g=43 and b=60, and
            // hex letters are accepted in either case.
            var r = Convert.ToInt32(lHex.Substring(0, 2), 16);
            var g = Convert.ToInt32(lHex.Substring(2, 2), 16);
            var b = Convert.ToInt32(lHex.Substring(4, 2), 16);

            // Alpha is fixed at 255, so a parsed "#000000" is opaque black and no longer equal to
            // Color.Empty.
            return Color.FromArgb(255, r, g, b);
        }

        /// <summary>
        /// Image properties have no initializer and start as null, unlike most string properties
        /// here.
        /// </summary>
        public byte[] LogoImage { get; set; }
        public byte[] MainImage { get; set; }
        public byte[] SmallImage { get; set; }
        public byte[] RoomsImage { get; set; }
        public byte[] FacilitiesImage { get; set; }
        public int MaxGuests { get; set; } = 0;
        public decimal SinglesFrom { get; set; } = decimal.Zero;
        public decimal DormsFrom { get; set; } = decimal.Zero;
        public decimal SharingFrom { get; set; } = decimal.Zero;
        public int StarGrading { get; set; } = 0;
        /// <summary>
        /// Stores the value and normalises anything longer than five characters to 24-hour "HH:mm".
        /// Text of five characters or fewer, such as "14:30" or "9am", is kept unchanged and
        /// unchecked.
        /// </summary>
        public string TimeArrive {
            get { return mTimeArrive; }
            set {
                mTimeArrive = value;
                try {
                    // A null value throws here inside the try, and the catch turns it into "", so
                    // the stored time is never null.
                    if (mTimeArrive.Length > 5) {
                        // Convert.ToDateTime parses with the current culture. For example, "2:30
                        // PM" (7 characters) becomes "14:30", while text it cannot parse makes the
                        // catch store "".
                        mTimeArrive = System.Convert.ToDateTime(mTimeArrive).ToString("HH:mm");
                    }
                } catch { mTimeArrive = ""; }
            }
        }
        /// <summary>
        /// Follows the same rules as TimeArrive: values over five characters become "HH:mm",
        /// failures and null become "", and short values are kept as given.
        /// </summary>
        public string TimeDepart {
            get { return mTimeDepart; }
            set {
                mTimeDepart = value;
                try {
                    if (mTimeDepart.Length > 5) {
                        mTimeDepart = System.Convert.ToDateTime(mTimeDepart).ToString("HH:mm");
                    }
                } catch { mTimeDepart = ""; }
            }
        }
        public double Latitude { get; set; } = 0;
        public double Longitude { get; set; } = 0;
        /// <summary>
        /// List properties start as empty lists rather than null, so callers can add to them or
        /// iterate them straight away.
        /// </summary>
        public List<string> Location { get; set; } = new List<string>();
        public string VenueType { get; set; } = string.Empty;
        public string ChildPolicy { get; set; } = string.Empty;
        public string WebDescriptionShort { get; set; } = string.Empty;
        public string TermsAndConditions { get; set; } = string.Empty;
        public string Attractions { get; set; } = string.Empty;
        public string EventsAcivities { get; set; } = string.Empty;
        public List<string> FacilitiesProvided { get; set; } = new List<string>();
        public int eResPort { get; set; } = 0;
        public string LanguagesSpoken { get; set; } = string.Empty;
        public bool BookingSuiteAuthorised { get; set; } = false;
        public bool BookingComCAPIAuthorised { get; set; } = false;
        public int Rooms { get; set; } = 0;
        /// <summary>
        /// These are the backing fields for TimeArrive and TimeDepart. They start empty, so the
        /// getters return "" until a value is assigned.
        /// </summary>
        private string mTimeArrive = string.Empty;
        private string mTimeDepart = string.Empty;
        public List<string> RoomTypes { get; set; } = new List<string>();
        public string Directions { get; set; } = string.Empty;
        public string WebCancellationPolicy { get; set; } = string.Empty;
        public string DistFromAirport { get; set; } = string.Empty;
        public string AirportName { get; set; } = string.Empty;
        public List<string> ExtWebsites { get; set; } = new List<string>();
        private string mWebsite = string.Empty;
        public string Website {
            get {
                if (mWebsite != null && !mWebsite.Contains("http://") && !mWebsite.Contains("https://")) {
                    mWebsite = "http://" + mWebsite;
                }

                return mWebsite;
            }
            set {
                mWebsite = value;

                if (mWebsite != null && !mWebsite.Contains("http://") && !mWebsite.Contains("https://")) {
                    mWebsite = "http://" + mWebsite;
                }
            }
        }
        public string eResServiceURL { get; set; } = string.Empty;
        public string eResIPAddress { get; set; } = string.Empty;
        public string eResPassword { get; set; } = string.Empty;
        public string HostelWorldUserName { get; set; } = string.Empty;
        public string HostelWorldPassword { get; set; } = string.Empty;
        public string eResUserName { get; set; } = string.Empty;
        public string eResHotelCode { get; set; } = string.Empty;
        public string BookingComHotelCode { get; set; } = string.Empty;
        public string BookingComLegalEntityID { get; set; } = string.Empty;
        public string ExpediaHotelCollect { get; set; } = "Hotel Collect";
        public string BookingComPassword { get; set; } = string.Empty;
        public string BookingComUserName { get; set; } = string.Empty;
        public string In1HotelCode { get; set; } = string.Empty;
        public string In1Password { get; set; } = string.Empty;
        public string In1UserName { get; set; } = string.Empty;
        public string NBridgeHotelCode { get; set; } = string.Empty;
        public string StaahHotelCode { get; set; } = string.Empty;
        public string StaahPassword { get; set; } = string.Empty;
        public string StaahUserName { get; set; } = string.Empty;
        public string SiteMinderHotelCode { get; set; } = string.Empty;
        public string SiteMinderPassword { get; set; } = string.Empty;
        public string SiteMinderUserName { get; set; } = string.Empty;
        public string ExpediaHotelCode { get; set; } = string.Empty;
        public string ExpediaPassword { get; set; } = string.Empty;
        public string ExpediaUserName { get; set; } = string.Empty;
        public string TripAdvisorHotelCode { get; set; } = string.Empty;
        public string TripAdvisorAPIKey { get; set; } = string.Empty;
        public string AgodaHotelCode { get; set; } = string.Empty;
        public string AgodaAPIKey { get; set; } = string.Empty;
        public string AgodaPassword { get; set; } = string.Empty;
        public string AgodaUserName { get; set; } = string.Empty;
        public int VenueID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string Groupname1 { get; set; } = string.Empty;
        public string Groupname2 { get; set; } = string.Empty;
        public string Groupname3 { get; set; } = string.Empty;
        public string PostalAddress { get; set; } = string.Empty;
        public string PostalProv { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        public string PostalCity { get; set; } = string.Empty;
        public int PostalCountryID { get; set; } = 223;
        public string PhysicalAddress { get; set; } = string.Empty;
        public string PhysicalProv { get; set; } = string.Empty;
        public string PhysicalCode { get; set; } = string.Empty;
        public string PhysicalCity { get; set; } = string.Empty;
        public int PhysicalCountryID { get; set; } = 223;
        public string AdminLastname { get; set; } = string.Empty;
        public string AdminFirstname { get; set; } = string.Empty;
        public string AfterHoursCell { get; set; } = string.Empty;
        public string AdminCell { get; set; } = string.Empty;
        public string AdminTell { get; set; } = string.Empty;
        public string AdminFax { get; set; } = string.Empty;
        public string AdminEmail { get; set; } = string.Empty;
        public string TechicalLastname { get; set; } = string.Empty;
        public string TechicalFirstname { get; set; } = string.Empty;
        public string TechicalCell { get; set; } = string.Empty;
        public string TechicalTell { get; set; } = string.Empty;
        public string TechicalFax { get; set; } = string.Empty;
        public string TechicalEmail { get; set; } = string.Empty;
        /// <summary>
        /// These status colours are plain "#RRGGBB" strings with uppercase defaults. They are
        /// separate from the Color-typed website colours and are not part of WebsiteColours.
        /// </summary>
        public string ProvisionalStatusFontColour { get; set; } = "#000000";
        public string ConfirmedStatusFontColour { get; set; } = "#000000";
        public string InHouseStatusFontColour { get; set; } = "#000000";
        public string CheckedOutStatusFontColour { get; set; } = "#FFFFFF";
        public string ActiveOutStatusFontColour { get; set; } = "#000000";
        public string ProvisionalStatusFillColour { get; set; } = "#00FFFF";
        public string ConfirmedStatusFillColour { get; set; } = "#FFFF00";
        public string InHouseStatusFillColour { get; set; } = "#00FF00";
        public string CheckedOutStatusFillColour { get; set; } = "#006400";
        public string ActiveOutStatusFillColour { get; set; } = "#FF0000";
        public string WebCancellationPolicy2 { get; set; } = string.Empty;
        public string PetsPolicy { get; set; } = string.Empty;
        public string ChildPolicy2 { get; set; } = string.Empty;
        public string SecurityDepositCollectMethod { get; set; } = string.Empty;
        public string SecurityDepositCollectWhen { get; set; } = string.Empty;
        public int SecurityDepositCollectNumDays { get; set; } = -1;
        public string SecurityDepositReturnMethod { get; set; } = string.Empty;
        public string SecurityDepositReturnWhen { get; set; } = string.Empty;
        public string AirportCode { get; set; } = string.Empty;
        public string JourneyTime { get; set; } = string.Empty;
        public string TransportType { get; set; } = string.Empty;
        /// <summary>
        /// Both renovation dates default to the moment the object is constructed, not to a fixed
        /// date.
        /// </summary>
        public DateTime RenovationTo { get; set; } = DateTime.Now;
        public DateTime RenovationFrom { get; set; } = DateTime.Now;
        public string BookingComVenueName { get; set; } = string.Empty;
        public string Font { get; set; } = string.Empty;
        public bool ShowAvailability { get; set; } = true;
        public string GoogleMapsPin { get; set; } = string.Empty;
        public decimal CommAmount { get; set; } = decimal.Zero;
        public decimal CommMontlyAmount { get; set; } = decimal.Zero;
        public float CommPerc { get; set; } = 0;
        public int CommCurrency { get; set; } = 0;
        public int CommAuthorised { get; set; } = 0;
        public bool GoogleHotelActivated { get; set; } = false;
        public bool GoogleHotelLinked { get; set; } = false;
        public string GoogleHotelPropertyName { get; set; } = string.Empty;
        public bool SendGuestConfirmationSMS { get; set; } = false;
        public bool SendVenueConfirmationSMS { get; set; } = false;
        public string SMSConfNumbers { get; set; } = string.Empty;
        public bool GuestOnlineAccount { get; set; } = false;
        public decimal SecurityDepositAmount { get; set; } = decimal.Zero;
        public bool GuestIdentification { get; set; } = false;
        public bool InformArrivalTime { get; set; } = false;
        public bool Renovation { get; set; } = false;
        public bool PayBeforeStay { get; set; } = false;
        public bool SecurityDeposit { get; set; } = false;
        public decimal TransportPrice { get; set; } = decimal.Zero;
        public decimal BreakfastPrice { get; set; } = decimal.Zero;
        public bool TransportArranged { get; set; } = false;
        public bool TattooRestriction { get; set; } = false;
        public bool HasRestaurant { get; set; } = false;
        public long PayGateCompanyID { get; set; } = 0;
        /// <summary>
        /// PayGatePassword has no initializer, so it starts as null, unlike the empty-string
        /// defaults used for the other credential strings.
        /// </summary>
        public string PayGatePassword { get; set; }
        public int OnlinePortalRateID { get; set; } = -1;
        public string ViewBrochureText { get; set; } = "View Brochure";
        public bool ShowReviewSidebar { get; set; } = true;
        public bool ShowVenueContactLocation { get; set; } = true;
        public bool ShowNationality { get; set; } = true;
        public bool Saved { get; set; } = false;
        public bool SaveCancelAsNoShow { get; set; } = false;
        public bool AllowPayLater { get; set; } = false;
        public bool DisplayUnitsLeft { get; set; } = false;
        public int Levy1RateType { get; set; } = 1;
        public int Levy2RateType { get; set; } = 1;
        public int IntegratorID { get; set; } = 2;
        public bool UseTax { get; set; } = true;
        public float TaxPercentage { get; set; } = 14;
        public string TaxName { get; set; } = string.Empty;
        public string CRSLITECurrencySymbol { get; set; } = string.Empty;
        public bool EnforceMobileNo { get; set; } = true;
        public bool EnforceAddress { get; set; } = true;
        public string DefaultCountry { get; set; } = string.Empty;
        public string Levy1Name { get; set; } = string.Empty;
        public string Levy2Name { get; set; } = string.Empty;
        public bool ShowBusinessSource { get; set; } = true;
        public bool ShowModeOfTravel { get; set; } = true;
        public bool ShowMobileNo { get; set; } = true;
        public bool ShowTelNo { get; set; } = true;
        public bool ShowAddress { get; set; } = true;
        public bool OPAgentMayConfirmFolio { get; set; } = false;
        public string ContactText1Label { get; set; } = string.Empty;
        public string ContactText2Label { get; set; } = string.Empty;
        public string SiteMinderServiceURL { get; set; } = string.Empty;
    }
}
