/*
 * Reservation summary form data: the reservation, its contacts with balances, reservation-text
 * lookups, room status, the booked-by, payment-responsibility and rate names, and the list of
 * reservation statuses.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{

    public struct ReservationSummaryFormData
    {
        public SdhReservationModel Reservation { get; set; }
        public List<ReservationContactSummary> Contacts { get; set; }
        public List<SdlMarketCategoryModel> ResTexts1 { get; set; }
        public List<SdlReservationTextThreeModel> ResTexts3 { get; set; }
        public RoomStatusModel RoomStatus { get; set; }
        public String BookedByName { get; set; }
        public String PaymentResponsibilityName { get; set; }
        public String RateName { get; set; }
        public List<SdlReservationStatusModel> ReservationStatusses { get; set; }
    }
}
