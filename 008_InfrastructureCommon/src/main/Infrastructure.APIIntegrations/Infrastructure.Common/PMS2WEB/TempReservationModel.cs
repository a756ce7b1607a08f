/*
 * Holds a reservation made through a channel before it is saved. It uses -1 for unset ids and
 * DateTime.MinValue for unset dates.
 */
using System;


namespace Infrastructure.Common.PMS2WEB.Models
{
    public class TempChannelReservationModel
    {
        public int TempReservationID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public int ProductTypeID { get; set; } = -1;
        public DateTime DateArrival { get; set; } = DateTime.MinValue;
        public DateTime DateDepart { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Adults and Children are short, not int, and they start at 0.
        /// </summary>
        public short Adults { get; set; }
        public short Children { get; set; }
        public string WebResNumber { get; set; } = string.Empty;
        public bool Saved { get; set; }
    }
}
