/*
 * One reservation row for credit notes, with its status kept only as the numeric
 * ReservationStatusID.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct CreditNoteReservations
    {
        public int ResID { get; set; }
        public string GuestName { get; set; }
        public string RoomName { get; set; }
        public DateTime DateArrival { get; set; }
        public int ReservationStatusID { get; set; }
    }
}
