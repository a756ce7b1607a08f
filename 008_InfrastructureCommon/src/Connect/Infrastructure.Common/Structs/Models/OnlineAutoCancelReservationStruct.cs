/*
 * Holds one reservation checked for online auto-cancellation. Besides the payment, invoice, guest,
 * date, deposit and charge-master fields it shares with AutoCancelReservationStruct, it carries
 * the auto-cancel flag and ID, the venue, a web reference, the creating agent and the CRS contact.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using System;

namespace Infrastructure.Common.Structs
{
    public struct OnlineAutoCancelReservationStruct
    {
        public int ReservationID { get; set; }
        /// <summary>
        /// GroupFolio takes the place of GroupReservationID from AutoCancelReservationStruct.
        /// </summary>
        public int GroupFolio { get; set; }
        public bool HasPayments { get; set; }
        public bool IsInvoiced { get; set; }
        public string GuestFirstName { get; set; }
        public string GuestLastName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public decimal DepositAmount { get; set; }
        public DateTime AutoCancelDate { get; set; }
        public DateTime DateCreated { get; set; }
        public bool ChargeMaster { get; set; }
        public bool IsAutoCancel { get; set; }
        public int AutoCancelID { get; set; }
        public int VenueID { get; set; }
        public string ReferenceWeb { get; set; }
        public int CreatedByAgentID { get; set; }//Agent!Not CRS Contact
        public int CRSContactID { get; set; }
    }
}
