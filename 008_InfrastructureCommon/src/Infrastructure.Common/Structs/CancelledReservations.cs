using System;

namespace Infrastructure.Common.Structs
{
    public struct CancelledReservations
    {
        public int ReservationID { get; set; }
        public int RestoredReservationID { get; set; }
        public string GuestName { get; set; }
        public string GroupName { get; set; }
        public int Pax { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public DateTime CancelledDate { get; set; }
        public string CancelledBy { get; set; }
        public string CancelledReason { get; set; }
    }
}
