/*
 * Arrival and departure dates, as DateTime values, for loading reservations to copy.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ReservationCopyloadParams
    {
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
    }
}
