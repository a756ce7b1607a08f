/*
 * Stores access and refresh tokens for one venue, channel and hotel code. IDs start at -1, strings
 * start empty, and Saved is a plain flag that starts false.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineAuthTokenModel
    {
        public int AuthTokenID { get; set; } = -1;
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public string HotelCode { get; set; } = string.Empty;
        public int ChannelPropertyID { get; set; } = -1;
        public bool Saved { get; set; }
    }
}
