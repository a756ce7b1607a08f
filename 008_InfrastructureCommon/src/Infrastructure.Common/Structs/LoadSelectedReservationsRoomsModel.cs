/*
 * One reservation row: folio, guest, room, product type ID, and arrival and departure dates as
 * DateTime values.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct LoadSelectedReservationsRoomsModel
    {
        public int Folio { get; set; }
        public string Guest { get; set; }
        public string Room { get; set; }
        public int ProductTypeID { get; set; }
        public DateTime Arrive { get; set; }
        public DateTime Depart { get; set; }
    }
}
