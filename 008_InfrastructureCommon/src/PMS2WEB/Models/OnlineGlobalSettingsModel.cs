/*
 * Gathers user and venue settings in one object. It holds the user's name, ID and admin right,
 * venue and company naming, levy and tax options, currency and country defaults, the default rate
 * name, and reservation and contact text labels. Many of these fields share names with
 * OnlineChannelModel, but none has an initialiser, so strings start as null and numbers start at
 * 0.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineGlobalSettingsModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int UserId { get; set; }
        public bool HasAdminRights { get; set; }
        public bool IsLiteChannel { get; set; }
        public bool ApplyLevy1OnPackageExtras { get; set; }
        public bool IsWhiteLabel { get; set; }
        public bool ApplyLevy2OnPackageExtras { get; set; }
        /// <summary>
        /// These labels are named ContactTextLabel1 and ContactTextLabel2 here but
        /// ContactText1Label and ContactText2Label in OnlineChannelModel, so the names do not
        /// match.
        /// </summary>
        public string ContactTextLabel1 { get; set; }
        public string ContactTextLabel2 { get; set; }
        public string CurrencySymbol { get; set; }
        public string DefaultCountry { get; set; }
        public int DefaultRateNameID { get; set; }
        public int VenueId { get; set; }
        public string Levy1Name { get; set; }
        public string Levy2Name { get; set; }
        public string ReservationText1 { get; set; }
        public string ReservationText2 { get; set; }
        public string ReservationText3 { get; set; }
        public string ReservationText4 { get; set; }
        public bool UseTax { get; set; }
        public string VATRegNo { get; set; }
        /// <summary>
        /// TaxPercentage is a double here but a float in OnlineChannelModel, so copying from that
        /// class converts implicitly, while copying back needs an explicit cast.
        /// </summary>
        public double TaxPercentage { get; set; }
        public string VenueName { get; set; }
        public string CompanyInvoiceName { get; set; }
    }
}
