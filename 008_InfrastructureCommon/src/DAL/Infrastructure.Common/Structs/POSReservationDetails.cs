/*
 * Links a reservation ID with its account, contact and room name for POS use.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSReservationDetails
    {
        public int ReservationID { get; set; }

        public int AccountID { get; set; }

        public int ContactID { get; set; }

        public string RoomName { get; set; }
    }
}
