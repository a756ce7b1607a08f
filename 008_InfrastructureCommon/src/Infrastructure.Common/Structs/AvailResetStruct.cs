/*
 * Pairs a CRS_ReservationID with a PMS_ReservationID for one reservation.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct AvailResetStruct
    {
        public int CRS_ReservationID { get; set; }
        public int PMS_ReservationID { get; set; }
    }
}
