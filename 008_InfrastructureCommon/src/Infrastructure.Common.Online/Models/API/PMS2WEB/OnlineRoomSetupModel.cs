/*
 * Describes a product type's room setup on a channel: codes, room count, a date range and the
 * rates offered for it.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineRoomSetupModel
    {
        public struct Rate
        {
            public int RateNameID { get; set; }
            public string RoomName { get; set; }
            public string RoomCode { get; set; }
            public string RateName { get; set; }
            public string RateCode { get; set; }
            public int ProductTypeID { get; set; }
            public bool UploadToChannel { get; set; }
        }

        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public int ProductTypeID { get; set; } = -1;
        public int RoomCount { get; set; }
        public string ProductTypeName { get; set; } = string.Empty;
        public string RoomCode { get; set; } = string.Empty;
        public string HotelCode { get; set; } = string.Empty;
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Rate is a struct, so Rates[i] returns a copy; to change an entry, build a new Rate and
        /// assign it to Rates[i]. The list starts empty.
        /// </summary>
        public List<Rate> Rates { get; set; } = new List<Rate>();

    }
}
