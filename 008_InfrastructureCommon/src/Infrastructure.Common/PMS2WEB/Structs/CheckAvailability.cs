/*
 * Availability query for one room code. Startdate and Nights are strings and need parsing;
 * Response is a flag on the same value.
 */
namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct CheckAvailability
    {
        public string RoomCode { get; set; }
        public string Startdate { get; set; }
        public string Nights { get; set; }
        public int VenueID { get; set; }
        public string WebRes { get; set; }
        public bool Response { get; set; }
    }
}
