/*
 * Pairs a hotel code with an int channel ID.
 */
namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct GetVenueIDFromHotelCode
    {
        public string HotelCode { get; set; }
        public int ChannelID { get; set; }
    }
}
