/*
 * One in-house reservation: reservation and group IDs, room name, status text, last name, contact
 * and account IDs, stay dates, and its products as ReservationProductDetails. Products is null
 * until assigned.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct POSRemoteResInHouseGuests
    {
        public int ReservationID { get; set; }
        public int GroupReservationID { get; set; }
        public string RoomName { get; set; }
        public string ReservationStatus { get; set; }
        public string LastName { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public List<ReservationProductDetails> Products { get; set; }
    }
}
