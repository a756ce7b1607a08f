/*
 * Bundles a reservation with the hotel code and room code it goes with.
 */
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct AddToUndownloadables
    {
        public OnlineReservationModel Reservation { get; set; }
        public string HotelCode { get; set; }
        public string RoomCode { get; set; }
    }
}
