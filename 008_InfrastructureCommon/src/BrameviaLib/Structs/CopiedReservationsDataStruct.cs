/*
 * A flat value-type snapshot of a reservation's fields, such as dates, occupancy, agents,
 * accounts, rate and remarks, plus its contact list. Unassigned fields keep struct defaults: ints
 * are 0, strings and Contacts are null, and dates are DateTime.MinValue. So from the struct alone,
 * a 0 ID or a MinValue date cannot be told apart from a stored value.
 */
using System.Collections.Generic;
using Infrastructure.Common.Helpers;

using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Structs
{
    public struct CopiedReservationsDataStruct
    {

        public int ReservationID { get; set; }
        public int ProductID { get; set; }
        /// <summary>
        /// Arrival and departure are separate DateTime values, and this struct enforces no order
        /// between them.
        /// </summary>
        public System.DateTime DateArrival { get; set; }
        public System.DateTime DateDeparture { get; set; }
        /// <summary>
        /// ETA and ETD are held as free text rather than as times.
        /// </summary>
        public string ETA { get; set; }
        public string ETD { get; set; }
        /// <summary>
        /// The occupancy counts are short, so each is capped at 32767.
        /// </summary>
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public int ResTypeID { get; set; }
        public int ResReasonID { get; set; } 
        public int ReferalID { get; set; }
        public bool IsTentative { get; set; }
        public string Voucher { get; set; }
        public int ContactID { get; set; }
        public int OtherAccID { get; set; }
        public int BookedByContactID { get; set; }
        public int AgentID { get; set; }
        public int AgentID2 { get; set; }
        public bool AgentAsked { get; set; }
        public int PaymentContactID { get; set; }
        public int MarketCatID { get; set; }
        public string UserText1 { get; set; }
        public int ReservationText3ID { get; set; }
        public string UserText3 { get; set; }
        public int IntTourOperatorID { get; set; }
        public string InterNationalGroundHandler { get; set; }
        public string Remarks { get; set; }
        public int RateNameID { get; set; }
        public int CRSFolio { get; set; }
        public int CustomRateID { get; set; }
        /// <summary>
        /// Copying the struct shares this list with the copy.
        /// </summary>
        public List<Infrastructure.Common.Models.SdlContactModel> Contacts { get; set; }
    }
}
