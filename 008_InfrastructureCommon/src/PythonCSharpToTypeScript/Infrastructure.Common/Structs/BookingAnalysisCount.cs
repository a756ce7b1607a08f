/*
 * Pairs a date with the number of reservations counted for it.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct BookingAnalysisCount
    {
        public DateTime Date { get; set; }
        public int Reservations { get; set; }
    }
}
