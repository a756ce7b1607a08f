/*
 * Stores a reservation reason's description and flags; a new instance starts with ID -1, IsActive
 * true and an empty Description.
 */
namespace Infrastructure.Common.Models
{
    public class SdlReservationReasonModel
    {
        public bool Saved { get; set; }
        public int ReservationReasonID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public string Description { get; set; } = string.Empty;
    }
}
