/*
 * Combines an array of rate values, a reservation and its rate info; the array stays null until
 * assigned.
 */
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct GetExtraProductAmounts
    {
        public OnlineRateModel.RateValues [] RateValues { get; set; }
        public OnlineReservationModel Reservation { get; set; }
        public OnlineReservationModel.rateInfo RateInfo { get; set; }
    }
}
