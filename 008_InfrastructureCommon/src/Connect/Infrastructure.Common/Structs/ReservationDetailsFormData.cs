/*
 * Bundles what the reservation details form loads: the reservation as StructuredReservationModel
 * and SdhReservationModel, hold state and holder, tour operators, active reservation-text lookups,
 * room status, creator name, referrals, titles, reasons, the guests as ResGuestDetails, note and
 * attachment counts, special button text, the allocation account, and contact-text lists.
 */
using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ReservationDetailsFormData
    {
        public StructuredReservationModel Reservation { get; set; }
        public SdhReservationModel backEndReservation { get; set; }
        public bool IsHeld { get; set; }
        public int UserHoldingID { get; set; }
        public string UserHoldingName { get; set; }
        /// <summary>
        /// Copying this struct copies only the list and sequence references, so the copy and the
        /// original share the same collections.
        /// </summary>
        public List<AccountsStruct> IntTourOperators { get; set; }
        public IEnumerable<SdlMarketCategoryModel> ActiveReservationText1Items { get; set; }
        public IEnumerable<SdlReservationTextThreeModel> ActiveReservationText3Items { get; set; }
        public RoomStatusModel RoomStatus { get; set; }
        public string CreatedByUserName { get; set; }
        public IEnumerable<SdlReferalModel> Refferals { get; set; }
        public IEnumerable<SdlLookupElement> LookupTitles { get; set; }
        public IEnumerable<SdlReservationReasonModel> ReservationReasons { get; set; }
        public List<ResGuestDetails> PackedGuests { get; set; }
        public int NotesCount { get; set; }
        public int AttachmentCount { get; set; }
        public string SpecialButtonText { get; set; }
        public AllocationAccountStruct AllocAccount { get; set; }


        public List<SdlContactText1Model> ContactText1s { get; set; }
        public List<SdlContactText2Model> ContactText2s { get; set; }

    }
}
