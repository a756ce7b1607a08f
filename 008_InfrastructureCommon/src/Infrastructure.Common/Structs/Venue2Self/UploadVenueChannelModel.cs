/*
 * Settings for one venue channel: commission values, currency, and SMS and email notice flags for
 * venue and guest.
 */
namespace Infrastructure.Common.Structs
{
    public struct UploadVenueChannelModel
    {
        public int ChannelID { get; set; }
        public bool CommDeducted { get; set; }
        public bool SaveComms { get; set; }
        public decimal CommPerc { get; set; }
        public string CurrenceySymbol { get; set; }
        public int CurrencyNumber { get; set; }
        public bool SMSVenue { get; set; }
        public bool SMSGuest { get; set; }
        public bool EmailVenue { get; set; }
        public bool EmailGuest { get; set; }
        /// <summary>
        /// MobileNo and Emails are single strings, and their format is not checked here.
        /// </summary>
        public string MobileNo { get; set; }
        public string Emails { get; set; }
    }
    

}
