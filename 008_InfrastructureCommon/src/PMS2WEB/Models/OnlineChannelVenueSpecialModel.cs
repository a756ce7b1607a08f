/*
 * Links a special to a channel, venue, product and list of room types, with a voucher code,
 * description, date range and generic values.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineChannelVenueSpecialModel
    {
        public int ChannelVenueSpecialID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public int SpecialID { get; set; } = -1;
        public int VenueID { get; set; }= -1;
        public int ProductID { get; set; } = -1;
        /// <summary>
        /// Starts as an empty list, so callers can add room type IDs without a null check unless
        /// null is assigned.
        /// </summary>
        public List<int> RoomTypeIDs { get; set; } = new List<int>();
        public string Voucher { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public DateTime StartDate { get; set; } = DateTime.Today;
        /// <summary>
        /// Both dates are read at construction, so a new instance spans from today to tomorrow.
        /// </summary>
        public DateTime EndDate { get; set; } = DateTime.Today.AddDays(1);
        public int RateNameID { get; set; } = -1;
        public int PMSProductID { get; set; } = -1;

        /// <summary>
        /// Value1 to Value3 have no initialiser and start as null, while Value4 and Value5 start at
        /// 0.
        /// </summary>
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }

        public long Value4 { get; set; }

        public long Value5 { get; set; }
    }
}
