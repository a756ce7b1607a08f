/*
 * Records a room change on a reservation from OldProductID to NewProductID; the IDs start at -1
 * and DateChanged at DateTime.MinValue as unset markers.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class SdlChangedRoomsModel
    {
        public int ReservationID { get; set; } = -1;
        public DateTime DateChanged { get; set; } = DateTime.MinValue;
        public int OldProductID { get; set; } = -1;
        public int NewProductID { get; set; } = -1;
        public bool Saved { get; set; }
    }
}
