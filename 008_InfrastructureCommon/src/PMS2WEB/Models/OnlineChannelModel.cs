/*
 * Holds one online channel's settings as a flat set of properties, with initialisers supplying the
 * starting values. The settings cover identity and login, postal and physical addresses, admin and
 * technical contacts, invoice and levy options, website display options, and commission and
 * deposit terms. All fourteen System.Drawing.Color properties can also be read or written together
 * through WebsiteColours, a JSON object that maps each property name to a "#rrggbb" string.
 * Reading it formats each colour with ColorToHex, and writing it parses the JSON and passes each
 * recognised key through HexToColor, so these two helpers fix the colour format this class
 * exchanges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineChannelModel
    {
        /// <summary>
        /// Identifiers here start at -1 rather than the int default of 0, so a new instance carries
        /// -1 until a real identifier is assigned.
        /// </summary>
        public int ChannelID { get; set; } = -1;
        public int SourceChannelID { get; set; } = -1;
        public int CompanySourceChannelID { get; set; } = -1;
        /// <summary>
        /// Starts as integrator 2, unlike the other identifiers in this class, which start at -1.
        /// </summary>
        public int IntegratorID { get; set; } = 2;
        public string IntegratorName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        /// <summary>
        /// DateTime.Today is read when the instance is constructed, so the default is that day's
        /// date with a midnight time.
        /// </summary>
        public DateTime CommencementDate { get; set; } = DateTime.Today;

        //postal address
        public string PostalAddress { get; set; } = string.Empty;
        public string PostalProv { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        public string PostalCity { get; set; } = string.Empty;
        /// <summary>
        /// Both address country IDs start at 223, the same default that OnlineIntegratorModel uses
        /// for its addresses.
        /// </summary>
        public int PostalCountryID { get; set; } = 223;

        //physical address
        public string PhysicalAddress { get; set; } = string.Empty;
        public string PhysicalProv { get; set; } = string.Empty;
        public string PhysicalCode { get; set; } = string.Empty;
        public string PhysicalCity { get; set; } = string.Empty; 
        public int PhysicalCountryID { get; set; } = 223;

        //admin
        public string AdminLastname { get; set; } = string.Empty;
        public string AdminFirstname { get; set; } = string.Empty;
        public string AdminCell { get; set; } = string.Empty;
        public string AdminTell { get; set; } = string.Empty;
        public string AdminFax { get; set; } = string.Empty;
        public string AdminEmail { get; set; } = string.Empty;

        //technical
        public string TechicalLastname { get; set; } = string.Empty;
        public string TechicalFirstname { get; set; } = string.Empty;
        public string TechicalCell { get; set; } = string.Empty;
        public string TechicalTell { get; set; } = string.Empty; 
        public string TechicalFax { get; set; } = string.Empty;
        public string TechicalEmail { get; set; } = string.Empty;

        //hotel details
        public string CompanyInvoiceName { get; set; } = string.Empty;
        public string Website { get; set; } = string.Empty;
        public string FacebookPageID { get; set; } = string.Empty;
        public string CompanyRegNo { get; set; } = string.Empty;
        public string VATRegNo { get; set; } = string.Empty;

        /// <summary>
        /// InvoiceHeader and ProFormaHeader start with different wording, "Tax Invoice" and
        /// "Invoice", so the two documents already differ when neither header is set.
        /// </summary>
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
        public bool InvoiceBanking { get; set; }
        public bool ProFormaBanking { get; set; }
        public bool InvoiceCancel { get; set; }
        public bool ProFormaCancel { get; set; }
        public string CancellationPolicy { get; set; } = string.Empty;
        public string TaxName { get; set; } = string.Empty;
        public string DefaultCountry { get; set; } = string.Empty;
        public bool ApplyLevy1OnPackageExtras { get; set; }
        public bool ApplyLevy2OnPackageExtras { get; set; }
        public bool InvoiceSummaryDisplayed { get; set; }
        public bool AllowInvoiceCancel { get; set; }
        /// <summary>
        /// Percentages in this class are float, while the money amounts further down are decimal,
        /// so arithmetic that mixes the two needs an explicit conversion.
        /// </summary>
        public float ConfirmationDepositPercentage { get; set; }
        public string Levy1Name { get; set; } = string.Empty;
        public string Levy2Name { get; set; } = string.Empty;
        public float Levy1Percentage { get; set; }
        public float Levy2Percentage { get; set; }
        public bool Levy1AccomOnly { get; set; }
        public bool Levy2AccomOnly { get; set; }
        /// <summary>
        /// Both levy rate types start at 1, and the class places no range on them.
        /// </summary>
        public int Levy1RateType { get; set; } = 1;
        public int Levy2RateType { get; set; } = 1;
        public string VCSTerminal { get; set; } = string.Empty;

        //design
        public string Font { get; set; } = string.Empty;
        public string CurrencySymbol { get; set; } = "R";
        /// <summary>
        /// UseTax starts true and TaxPercentage starts at 14, so a new instance has tax switched on
        /// at that figure.
        /// </summary>
        public bool UseTax { get; set; } = true;
        public float TaxPercentage { get; set; } = 14;
        public string Child3Label { get; set; } = "Child3";
        public string Child2Label { get; set; } = "Child2";
        public string Child1Label { get; set; } = "Child1";
        public string ContactText1Label { get; set; } = "ContactText1";
        public string ContactText2Label { get; set; } = "ContactText2";
        /// <summary>
        /// An unset Color is Color.Empty, whose R, G and B are all 0. WebsiteColours therefore
        /// reports it as "#000000", and writing that value back yields opaque black rather than
        /// Color.Empty.
        /// </summary>
        public Color WebsiteButtonBackgroundColor { get; set; }
        public Color WebsiteButtonFontColor { get; set; }
        public Color WebsiteButtonHoverBackgroundColor { get; set; }
        public Color WebsiteButtonHoverFontColor { get; set; }
        public Color WebsiteCalendarSoldColor { get; set; }
        public Color WebsiteCalendarCurrentDateColor { get; set; }
        public Color WebsiteCalendarSpecialsColor { get; set; }
        public bool ShowExtraAvailability { get; set; }
        /// <summary>
        /// Arrival and departure times are kept as text such as "14:00", and nothing in this class
        /// checks their format.
        /// </summary>
        public string TimeArrive { get; set; } = "14:00";
        public string TimeDepart { get; set; } = "10:00";
        public string ReservationText1 { get; set; } = string.Empty;
        public string ReservationText2 { get; set; } = string.Empty;
        public string ReservationText3 { get; set; } = string.Empty;
        public string ReservationText4 { get; set; } = string.Empty;
        public bool UseChannelColors { get; set; }
        public bool IsLiteChannel { get; set; }
        public bool IsWhitelabel { get; set; }
        public bool OwnWebsiteChannel { get; set; }
        public Color WebsiteBackgroundColor { get; set; }
        public Color WebsitePanelColor { get; set; }
        public Color WebsitePanelFontColor { get; set; }
        public Color WebsitePanelBodyColor { get; set; }
        public Color WebsitePanelBodyFontColor { get; set; }
        public Color WebsiteGridHeaderColor { get; set; }
        public Color WebsiteGridHeaderFontColor { get; set; }

        // Serialised color dictionary
        public string WebsiteColours
        {
            // Builds a new dictionary on each read, so the JSON always reflects the current colour
            // properties, with alpha dropped. For example, WebsitePanelColor = Color.FromArgb(255,
            // 0, 128, 255) appears as "WebsitePanelColor":"#0080ff".
            get
            {
                return JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "WebsiteBackgroundColor", ColorToHex(WebsiteBackgroundColor) },
                    { "WebsitePanelColor", ColorToHex(WebsitePanelColor) },
                    { "WebsitePanelFontColor", ColorToHex(WebsitePanelFontColor) },
                    { "WebsiteGridHeaderColor", ColorToHex(WebsiteGridHeaderColor) },
                    { "WebsiteGridHeaderFontColor", ColorToHex(WebsiteGridHeaderFontColor) },
                    { "WebsitePanelBodyColor", ColorToHex(WebsitePanelBodyColor) },
                    { "WebsitePanelBodyFontColor", ColorToHex(WebsitePanelBodyFontColor) },
                    { "WebsiteButtonBackgroundColor", ColorToHex(WebsiteButtonBackgroundColor) },
                    { "WebsiteButtonFontColor", ColorToHex(WebsiteButtonFontColor) },
                    { "WebsiteButtonHoverBackgroundColor", ColorToHex(WebsiteButtonHoverBackgroundColor) },
                    { "WebsiteButtonHoverFontColor", ColorToHex(WebsiteButtonHoverFontColor) },
                    { "WebsiteCalendarSoldColor", ColorToHex(WebsiteCalendarSoldColor) },
                    { "WebsiteCalendarSpecialsColor", ColorToHex(WebsiteCalendarSpecialsColor) },
                    { "WebsiteCalendarCurrentDateColor", ColorToHex(WebsiteCalendarCurrentDateColor) }
                });
            }
            set
            {
                // A null or empty string leaves every colour unchanged, and so does the JSON
                // literal null, which deserialises to a null dictionary below.
                if (string.IsNullOrEmpty(value)) return;
                // Any exception is swallowed, such as malformed JSON or a non-hex character
                // reaching Convert.ToInt32 in HexToColor. Colours assigned before the failing key
                // keep their new values, and the remaining colours stay as they were.
                try
                {
                    var colors = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                    if (colors == null) return;

                    // Keys are matched case-sensitively and only when present, so a partial object
                    // updates just the colours it names and unknown keys are ignored. A value that
                    // HexToColor rejects sets that colour to Color.Empty.
                    if (colors.TryGetValue("WebsiteBackgroundColor", out var v)) WebsiteBackgroundColor = HexToColor(v);
                    if (colors.TryGetValue("WebsitePanelColor", out v)) WebsitePanelColor = HexToColor(v);
                    if (colors.TryGetValue("WebsitePanelFontColor", out v)) WebsitePanelFontColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteGridHeaderColor", out v)) WebsiteGridHeaderColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteGridHeaderFontColor", out v)) WebsiteGridHeaderFontColor = HexToColor(v);
                    if (colors.TryGetValue("WebsitePanelBodyColor", out v)) WebsitePanelBodyColor = HexToColor(v);
                    if (colors.TryGetValue("WebsitePanelBodyFontColor", out v)) WebsitePanelBodyFontColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteButtonBackgroundColor", out v)) WebsiteButtonBackgroundColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteButtonFontColor", out v)) WebsiteButtonFontColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteButtonHoverBackgroundColor", out v)) WebsiteButtonHoverBackgroundColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteButtonHoverFontColor", out v)) WebsiteButtonHoverFontColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteCalendarSoldColor", out v)) WebsiteCalendarSoldColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteCalendarSpecialsColor", out v)) WebsiteCalendarSpecialsColor = HexToColor(v);
                    if (colors.TryGetValue("WebsiteCalendarCurrentDateColor", out v)) WebsiteCalendarCurrentDateColor = HexToColor(v);
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes R, G and B as two lowercase hex digits each and ignores alpha; for example,
        /// Color.FromArgb(128, 255, 10, 0) gives "#ff0a00".
        /// </summary>
        private static string ColorToHex(Color pColor) => string.Format("#{0:x2}{1:x2}{2:x2}", pColor.R, pColor.G, pColor.B);

        /// <summary>
        /// Accepts a '#' prefix followed by exactly six hex digits and returns an opaque colour.
        /// Input that is too short or the wrong length yields Color.Empty instead of an exception.
        /// </summary>
        private static Color HexToColor(string pHex)
        {
            // The length test runs before the '#' is stripped. So "ff0a00" without a prefix has
            // length 6 and is rejected, while "##ff0a00" passes because TrimStart removes every
            // leading '#'.
            if (string.IsNullOrEmpty(pHex) || pHex.Length < 7) return Color.Empty;
            var hex = pHex.TrimStart('#');
            if (hex.Length != 6) return Color.Empty;
            // Each pair is parsed in base 16, so uppercase and lowercase digits both work. A pair
            // such as "zz" throws FormatException, which only the WebsiteColours setter catches.
            var r = Convert.ToInt32(hex.Substring(0, 2), 16);
            var g = Convert.ToInt32(hex.Substring(2, 2), 16);
            var b = Convert.ToInt32(hex.Substring(4, 2), 16);
            // Alpha is always set to 255, so a colour read back is opaque whatever alpha it had
            // when it was written.
            return Color.FromArgb(255, r, g, b);
        }

        //integration
        public bool ShowMultipleVenues { get; set; }
        public float DepositPerc { get; set; }
        /// <summary>
        /// Among the flags in this class, only UseTax, DepositDueFromDateCreated,
        /// CommissionDeducted, GuestPays and PrivateChannel start true; every other flag starts
        /// false.
        /// </summary>
        public bool DepositDueFromDateCreated { get; set; } = true;
        public int DepositDueDays { get; set; } = 7;
        public bool Authorised { get; set; }
        public bool CommissionDeducted { get; set; } = true;
        public bool GuestPays { get; set; } = true;
        public bool PrivateChannel { get; set; } = true;
        public float VenueCommPerc { get; set; }
        public decimal VenueCommAmount { get; set; }
        public decimal VenueCommMontlyAmount { get; set; }
        public int VenueCommCurrency { get; set; }
        public float LordaliaCommPerc { get; set; }
        /// <summary>
        /// This second commission amount starts at 10, while both venue commission amounts start at
        /// 0.
        /// </summary>
        public decimal LordaliaCommAmount { get; set; } = 10m;
        public decimal LordaliaCommMontlyAmount { get; set; }
        public int LordaliaCommCurrency { get; set; }
        /// <summary>
        /// Held as a long, which is wider than the int identifiers used elsewhere in this class.
        /// </summary>
        public long PayGateCompanyID { get; set; }
        /// <summary>
        /// Unlike every other string in this class, this one has no initialiser and so starts as
        /// null.
        /// </summary>
        public string PayGatePassword { get; set; }
        public bool OpenAPIChannel { get; set; }

        public bool Saved { get; set; }
    }
}
