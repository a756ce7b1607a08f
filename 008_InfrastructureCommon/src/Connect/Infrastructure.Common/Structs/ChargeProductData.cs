/*
 * Describes one product charge: the active terminal, the reservation, product and rate name IDs,
 * the account ID and the date the charge takes effect.
 */
using Infrastructure.Common.Models;
using System;

namespace Infrastructure.Common.Structs
{
    public struct ChargeProductData
    {
        public string ActiveTerminalID { get; set; }
        public SdhReservationModel Reservation { get; set; }
        public int ProductID { get; set; }
        public int RateNameID { get; set; }
        public DateTime EffectiveDate { get; set; }
        public int AccountID { get; set; }
    }
}
