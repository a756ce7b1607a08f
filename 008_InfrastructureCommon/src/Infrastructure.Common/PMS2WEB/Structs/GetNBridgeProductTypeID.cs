/*
 * Holds a room type ID, stored as a string, with a login key and a venue ID.
 */
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct GetNBridgeProductTypeID
    {
        public string RoomTypeID { get; set; }
        public string LoginKey { get; set; }
        public int VenueID { get; set; }
    }
}
