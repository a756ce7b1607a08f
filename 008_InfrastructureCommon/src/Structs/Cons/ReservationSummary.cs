/*
 * A summary of one reservation as a mutable class: occupancy, dates, remarks and user texts,
 * group, status, cancellation, time window, rate and agent IDs, and contacts. Because it is a
 * class, passing it hands over the same object, so changes a callee makes are seen by the caller.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public class ReservationSummary
    {
        public int ReservationID { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public string Remarks { get; set; }
        public int MarketCatID { get; set; }
        public int ReservationText3ID { get; set; }
        public string UserText1 { get; set; }
        public string UserText3 { get; set; }
        public int GroupReservationFolio { get; set; }
        public int ProductID { get; set; }
        public int ReservationStatusID { get; set; }
        public int ContactID { get; set; }
        /// <summary>
        /// CancelDate stays DateTime.MinValue and CancelReason stays null unless set.
        /// </summary>
        public DateTime CancelDate { get; set; }
        public string CancelReason { get; set; }

        public string GroupName { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// StartTime and EndTime are strings, and Is24Hours is a separate flag with no rule linking
        /// it to them here.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool Is24Hours { get; set; }
        public string Voucher { get; set; }
        public int CustomRateID { get; set; }
        public int RateNameID { get; set; }
        public int OtherAccID { get; set; }
        public int AgentID { get; set; }
        public List<SdlContactModel> Contacts { get; set; }
    }
}
