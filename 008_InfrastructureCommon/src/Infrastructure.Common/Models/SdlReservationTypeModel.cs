/*
 * Stores a reservation type's code, description and active and complimentary flags. A new instance
 * starts with ID -1, IsActive true and empty Code and Description.
 */
namespace Infrastructure.Common.Models
{
    public class SdlReservationTypeModel
    {
        public int ReservationTypeID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public bool IsComplimentary { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Saved { get; set; }
    }
}
