/*
 * Describes one promotion for a channel property and venue: when it can be booked, which stay
 * dates it covers, which rooms, rates and weekdays it applies to, and its discount terms.
 * Initializers give every ID, string, date and list a known starting value.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class BDCPromotionModel
    {
        /// <summary>
        /// Each ID starts at -1 and each date at DateTime.MinValue, so checking for those values
        /// tells an unset field from a loaded one.
        /// </summary>
        public int ChannelPropertyID { get; set; } = -1;
        public int PromotionID { get; set; } = -1;
        public string BDCPromoNumber { get; set; } = string.Empty;
        public int VenueID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string PromoType { get; set; } = string.Empty;
        public string Channel { get; set; } = string.Empty;
        public DateTime BookableFrom { get; set; } = DateTime.MinValue;
        public DateTime BookableTo { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Booking times of day are strings kept apart from the BookableFrom and BookableTo dates.
        /// </summary>
        public string BookFromTime { get; set; } = string.Empty;
        public string BookToTime { get; set; } = string.Empty;
        public DateTime StayFrom { get; set; } = DateTime.MinValue;
        public DateTime StayTo { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Lists start empty rather than null, so callers can add to them or loop over them without
        /// a null check.
        /// </summary>
        public List<DateTime> ExcludedDates { get; set; } = new List<DateTime>();
        public List<DateTime> AddedDates { get; set; } = new List<DateTime>();

        public bool IsNonRefundable { get; set; }
        public bool RequireCC { get; set; }
        public int MinStayThrough { get; set; }
        public decimal Discount { get; set; }
        public int PromoTypeValue { get; set; }

        public List<int> Rooms { get; set; } = new List<int>();
        public List<int> Rates { get; set; } = new List<int>();
        public List<string> ActiveWeekdays { get; set; } = new List<string>();

        /// <summary>
        /// A new promotion counts as active until set otherwise, while Changed starts false.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public bool Changed { get; set; }
        public string LastMinuteUnit { get; set; } = string.Empty;
    }
}
