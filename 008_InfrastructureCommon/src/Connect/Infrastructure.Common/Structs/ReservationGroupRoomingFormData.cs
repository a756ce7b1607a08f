/*
 * Rooming-list form data for a group: the reservation and master reservation in both models, the
 * hold state, a dates-locked flag, active reservation-text lookups, and the rooming list rows.
 */
using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ReservationGroupRoomingFormData
    {
        public SdhReservationModel BackEndReservation { get; set; }
        public StructuredReservationModel Reservation { get; set; }
        public SdhReservationModel BackEndMasterReservation { get; set; }
        public StructuredReservationModel MasterReservation { get; set; }
        /// <summary>
        /// These hold fields match the ones in ReservationDetailsFormData and
        /// ReservationTransFormData.
        /// </summary>
        public bool IsHeld { get; set; }
        public int UserHoldingID { get; set; }
        public string UserHoldingName { get; set; }
        public bool DatesLocked { get; set; }
        public IEnumerable<SdlMarketCategoryModel> ActiveReservationText1Items { get; set; }
        public IEnumerable<SdlReservationTextThreeModel> ActiveReservationText3Items { get; set; }
        public List<RoomingListDataStruct> RoomingListData { get; set; }
    }
}
