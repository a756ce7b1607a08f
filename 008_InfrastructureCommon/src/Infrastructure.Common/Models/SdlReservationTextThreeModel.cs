/*
 * Stores one reservation text three entry by ID and name, with active and Saved flags; Name starts
 * as null.
 */
namespace Infrastructure.Common.Models
{
    public class SdlReservationTextThreeModel
    {
        public int ReservationText3ID { get; set; }        
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public bool Saved { get; set; }
    }
}
