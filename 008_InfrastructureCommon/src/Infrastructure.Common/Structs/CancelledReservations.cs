/*
 * Holds one cancelled reservation for a list, with typed fields (ids, pax count, dates, who
 * cancelled and why) and a second block of display strings. RestoredReservationID is a separate
 * int from ReservationID and stays 0 on a default instance. Nothing in the struct links the typed
 * fields to the strings, so each must be filled on its own.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct CancelledReservations
    {
        public int ReservationID { get; set; }
        public int RestoredReservationID { get; set; }
        public string GuestName { get; set; }
        public string GroupName { get; set; }
        public int Pax { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public DateTime CancelledDate { get; set; }
        public string CancelledBy { get; set; }
        public string CancelledReason { get; set; }

        // the cancelled reservations list (SdhReservation.GetCancelledReservationStruct): the texts as shown
        public string VenueName { get; set; }
        public string ConfTypeName { get; set; }
        public string IsPerson { get; set; }
        public string O_CompanyName { get; set; }
        public string HasResponsible { get; set; }
        public string IsMobilePhone { get; set; }
        public string IsEmail { get; set; }
        public string HasMobilePhone { get; set; }
        public string HasEmail { get; set; }
        public string IsTelephone { get; set; }
        public string HasTelephone { get; set; }
        public string DateArrivalString { get; set; }
        public string DateDepartString { get; set; }
        /// <summary>
        /// Adults and the three child counts are strings here, beside the int Pax above; nothing
        /// sums them or checks them against Pax.
        /// </summary>
        public string Adults { get; set; }
        public string Child1 { get; set; }
        public string Child2 { get; set; }
        public string Child3 { get; set; }
        public string ProductName { get; set; }
        public string UserName { get; set; }
        public string CancelDateString { get; set; }
        /// <summary>
        /// CancelReason is a second string, independent of CancelledReason.
        /// </summary>
        public string CancelReason { get; set; }
        public string ReferalText { get; set; }
        public string AccountName { get; set; }
        public string AccountEmail { get; set; }
        public string AccountTelephone { get; set; }
        public string AccountFax { get; set; }
        public string AccountURL { get; set; }
    }
}
