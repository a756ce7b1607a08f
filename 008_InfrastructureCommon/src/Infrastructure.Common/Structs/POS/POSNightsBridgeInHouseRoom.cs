/*
 * One booked room for the point of sale: booking, account and room ids, stay dates and a list of
 * its clients, which is null until set.
 */
namespace Infrastructure.Common.Structs
{
    using System;
    using System.Collections.Generic;

    public struct POSNightsBridgeInHouseRoom
    {
        public int BookingID { get; set; }
        public int AccountID { get; set; }
        public int RoomID { get; set; }
        public string RoomName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public List<POSNightsBridgeClient> Clients { get; set; }
    }
}
