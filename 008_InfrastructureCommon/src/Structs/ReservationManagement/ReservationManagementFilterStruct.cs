/*
 * Filter options for the reservation management list; a default instance has MinValue dates, 0
 * ids, a null SearchQuery and all flags false.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ReservationManagementFilterStruct
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int ChannelID { get; set; }
        public string SearchQuery { get; set; }
        public int ReservationStatusID { get; set; }
        public bool ByArrival { get; set; }
        public int AccountID { get; set; }
        public bool DepositsOverdue { get; set; }
        public bool ConferenceOnly { get; set; }
        public bool ExcludeCanceledReservations { get; set; }
    }
}
