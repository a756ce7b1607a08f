/*
 * One reservation row: folio, guest name, room, arrival and departure dates, and an amount, in the
 * same shape as ActiveOutReservations.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct UnprocessedConfirmedProvisional
    {
        public int Folio { get; set; }
        public string GuestName { get; set; }
        public string Room { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public decimal Amount { get; set; }
    }
}
