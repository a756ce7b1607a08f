/*
 * Names a reservation by its web reservation number within a venue; ChannelID is typed by the enum
 * of that name, not int.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct GetRowReservationIDFromWebResNum
    {
        public int VenueID { get; set; }
        public ChannelID ChannelID { get; set; }
        public string WebResNumber { get; set; }
    }
}
