/*
 * Class pairing a reservation ID with a first name.
 */
namespace Infrastructure.Common.Structs
{
    public class ReservationMoveDetail
    {
        public string Firstname { get; set; }
        public int ReservationID { get; set; }
    }
}
