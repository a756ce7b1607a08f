/*
 * Parameters for opening the reservation details form: reservation ID, date, product and product
 * type, a 24-hour flag, and start and end times as strings.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ReservationDetailsFormParamaters
    {
        public int ReservationID { get; set; }
        public DateTime Date { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public bool Is24Hour { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }
}
