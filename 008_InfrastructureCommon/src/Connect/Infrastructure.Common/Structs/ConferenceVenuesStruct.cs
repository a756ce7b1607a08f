/*
 * Holds one conference venue booking row: the reservation and contact, the product and rate, a
 * date range with start and end times kept apart as strings, guest counts for adults and three
 * child bands, the conference reservation ID, and flags for 24-hour use and temporary storage.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ConferenceVenuesStruct
    {

        public int ReservationID { get; set; }
        public string ContactName { get; set; }
        public int ProductID { get; set; }
        public string RateName { get; set; }
        public int RateNameID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int Adults { get; set; }
        public int Child1 { get; set; }
        public int Child2 { get; set; }
        public int Child3 { get; set; }
        public int ConfResID { get; set; }
        public bool Is24Hour { get; set; }
        public bool isInTempStorage { get; set; }
    }
}
