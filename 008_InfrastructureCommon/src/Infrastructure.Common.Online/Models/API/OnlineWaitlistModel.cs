/*
 * Describes an online waitlist entry: venue, channel, contacts, dates, remarks and two product
 * lists, each line held in the nested product class. Both lists start empty, so callers can add
 * without a null check.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineWaitlistModel
    {
        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public int ReferralID { get; set; } = -1;
        public int WaitlistID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public string GroupName { get; set; } = string.Empty;
        public string Remarks { get; set; } = string.Empty;
        /// <summary>
        /// The three dates are read from DateTime.Now when the instance is made, so they keep the
        /// time of day; departure defaults to exactly one day after the others.
        /// </summary>
        public DateTime DateCreated { get; set; } = DateTime.Now;
        public DateTime DateArrival { get; set; } = DateTime.Now;
        public DateTime DateDeparture { get; set; } = DateTime.Now.AddDays(1);
        public int BookedByContactID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public int OtherAccID { get; set; } = -1;
        /// <summary>
        /// RateNameID alone among the IDs starts at 0, not -1.
        /// </summary>
        public int RateNameID { get; set; }
        public List<BrameviaWaitlistProduct> AccProducts { get; set; } = new List<BrameviaWaitlistProduct>();
        public List<BrameviaWaitlistProduct> Products { get; set; } = new List<BrameviaWaitlistProduct>();
        public bool IsWaitlist { get; set; }
        public int UserID { get; set; } = -1;
        public bool Saved { get; set; }

        /// <summary>
        /// One product line, with guest counts held as short and per-day prices as decimal; all
        /// fields start at zero or false.
        /// </summary>
        public class BrameviaWaitlistProduct
        {
            public int ProductID { get; set; }
            public short Adults { get; set; }
            public short Child1 { get; set; }
            public short Child2 { get; set; }
            public short Child3 { get; set; }
            public bool Accommodation { get; set; }
            public int VenueID { get; set; }
            public int ChannelID { get; set; }
            public decimal PricePerDayUnit { get; set; }
            public decimal PricePerDaySingle { get; set; }
            public decimal PricePerDayExtraAdult { get; set; }
            public decimal PricePerDayChild1 { get; set; }
            public decimal PricePerDayChild2 { get; set; }
            public decimal PricePerDayChild3 { get; set; }
        }
    }
}
