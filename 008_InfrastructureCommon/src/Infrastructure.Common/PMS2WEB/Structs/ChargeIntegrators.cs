/*
 * Pairs a reservation with its venue in one value.
 */
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct ChargeIntegrators
    {
        public OnlineReservationModel Reservation { get; set; }
        public APIVenue Venue { get; set; }
    }
}
