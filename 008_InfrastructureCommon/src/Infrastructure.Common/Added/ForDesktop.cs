using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation that the NightsBridge interface (ShNBint) sends as availability: the venue WEBAPI's
    /// GetNBIntAvailability reads it (BelraBex SdhReservation.GetNBIntAvailability).
    /// </summary>
    public class NBIntAvailability
    {
        public int ReservationID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public int TitleID { get; set; } = -1;
        public int ReservationStatusID { get; set; } = -1;
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Firstname { get; set; } = string.Empty;
        public string Lastname { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string TelNumber { get; set; } = string.Empty;
    }
}
