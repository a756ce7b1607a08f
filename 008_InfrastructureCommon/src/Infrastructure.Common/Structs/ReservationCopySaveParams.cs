/*
 * Arrival and departure dates as strings, with a list of reservation IDs.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ReservationCopySaveParams
    {
        public string ArrivalDate { get; set; }
        public string DepartureDate { get; set; }
        public List<int> ReserIDs { get; set; }
    }
}
