/*
 * Holds one day's rate link for a reservation, naming the rate, a custom rate and the guest counts
 * it applies to.
 */
using System;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class ReservationRatesModel
    {
        public int LinkID { get; set; } = -1;
        /// <summary>
        /// Defaults to the time the object is constructed.
        /// </summary>
        public DateTime Date { get; set; } = Methods.GetCurrentDate();
        public int ReservationID { get; set; } = -1;
        public int QuoteProductID { get; set; } = -1;
        public string RateName { get; set; } = string.Empty;
        public int RateNameID { get; set; } = -1;
        public int CustomRateID { get; set; } = -1;
        /// <summary>
        /// Guest counts start at -1, not 0, so a count of 0 is only present when a caller sets it.
        /// </summary>
        public int Adults { get; set; } = -1;
        public int Child1 { get; set; } = -1;
        public int Child2 { get; set; } = -1;
        public int Child3 { get; set; } = -1;
        public bool RateChanged { get; set; }
        public bool Saved { get; set; }
    }
}
