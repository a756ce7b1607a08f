/*
 * Records when a venue's hotel code on a channel was last polled; LastPoll holds DateTime.MinValue
 * until it is set.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class ChannelLastPollModel
    {
        public int ChannelLastPollID { get; set; }
        public int ChannelID { get; set; }
        public int VenueID { get; set; }
        public string HotelCode { get; set; }
        public DateTime LastPoll { get; set; }
    }
}
