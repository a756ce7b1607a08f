/*
 * Holds one extra item for a booking, linked through BookingID and RoomID. It has no defaults, so
 * ids start at 0 and strings at null.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class TempExtraModel
    {
        public int ExtraID {get; set;}
        public int RoomID {get; set;}
        public int BookingID {get; set;}
        public int ProductID {get; set;}
        public int VenueID {get; set;}
        public string Name {get; set;}
        public string Description {get; set;}
        public int Quantity {get; set;}
        public decimal Price {get; set;}
        public bool ChargeDaily {get; set;}
        public bool Saved { get; set; }
    }
}
