/*
 * One reservation row with folio, guest, room, stay dates, amount and group name, plus its status
 * as both an ID and display text, and an agent account ID.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct UnInvoicedCheckedOutReservations
    {
        public int Folio { get; set; }
        public string GuestName { get; set; }
        public string Room { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public decimal Amount { get; set; }
        public string GroupName { get; set; }
        public int ReservationStatusID { get; set; }
        public string ReservationStatus { get; set; }
        public int AgentAccountID { get; set; }
    }
}
