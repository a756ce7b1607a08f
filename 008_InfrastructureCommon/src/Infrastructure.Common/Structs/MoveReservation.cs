/*
 * MoveReservationStruct carries a move request: the target product, the reservation and folio
 * numbers, new arrival and departure dates, and flags for applying the target rate, no long stay
 * and changing dates.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct MoveReservationStruct
    {
        public int ProductID { get; set; }

        public int ReservationID { get; set; }

        public int GroupReservationFolio { get; set; }

        public int ConfReservationFolio { get; set; }

        public DateTime DateArrival { get; set; }

        public DateTime DateDeparture { get; set; }

        public bool ApplyTargetRate { get; set; }

        public bool NoLongStay { get; set; }

        public bool ChangingDates { get; set; }
    }
}
