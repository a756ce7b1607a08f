/*
 * Row for a reservation guest or account: product name, reservation and group IDs, name, status
 * text, group name, contact and account IDs, and arrival and departure dates.
 */
using Infrastructure.Common.Models;
using System;

namespace Infrastructure.Common.Structs
{
    public struct ResGuestOrAccount
    {
        public string ProductName { get; set; }
        public int ReservationID { get; set; }
        public int GroupReservationID { get; set; }
        public string Name { get; set; }
        public string StatusDescription { get; set; }
        public string GroupName { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
    }
}
