/*
 * Group reservation details form data: the reservation and its master reservation, each in
 * SdhReservationModel and StructuredReservationModel form, a room count, adult and three
 * child-band counts, and lists of reasons, referrals and tour operators.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ReservationGroupDetailsFormData
    {
        public SdhReservationModel BackEndReservation { get; set; }
        public StructuredReservationModel Reservation { get; set; }
        public SdhReservationModel BackEndMasterReservation { get; set; }
        public StructuredReservationModel MasterReservation { get; set; }
        /// <summary>
        /// Rooms and the guest counts are standalone ints, not worked out from the reservations
        /// held here.
        /// </summary>
        public int Rooms { get; set; }
        public int Adults { get; set; }
        public int Child1 { get; set; }
        public int Child2 { get; set; }
        public int Child3 { get; set; }
        public List<SdlReservationReasonModel> ReservationReasons { get; set; }
        public List<SdlReferalModel> Referals { get; set; }
        public List<AccountsStruct> IntTourOps { get; set; }
    }
}
