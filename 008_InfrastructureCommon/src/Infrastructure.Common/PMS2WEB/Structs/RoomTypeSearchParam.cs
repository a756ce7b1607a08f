/*
 * Four int IDs for venue, channel, channel property and product type, each starting at 0.
 */
namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct RoomTypeSearchParam
    {
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int ChannelPropertyID { get; set; }
        public int ProductTypeID { get; set; }
    }
}
