/*
 * Value type describing one reservation: ID, arrival and departure dates, nights, room code and
 * description, guest counts and a checked-out flag.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct OnlineReservationInfo
    {
        public int ReservationID { get; set; }

        public DateTime DateArrival { get; set; }

        public DateTime DateDeparture { get; set; }

        public int Nights { get; set; }

        public string RoomCode { get; set; }

        public string RoomDescription { get; set; }

        public int Adults { get; set; }

        public int Children { get; set; }

        public bool IsCheckedOut { get; set; }
    }
}
