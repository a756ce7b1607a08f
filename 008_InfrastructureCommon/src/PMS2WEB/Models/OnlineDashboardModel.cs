/*
 * Carries the figures for a dashboard. DashboardSummaryModel holds totals plus lists of
 * per-channel venue counts, trend items, undelivered counts per venue and recent activity rows.
 * The two small classes below define the rows for the last two lists.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class DashboardSummaryModel
    {
        public int VenueCount { get; set; }
        public int ChannelCount { get; set; }
        public int IntegratorCount { get; set; }
        public int UserCount { get; set; }
        public int UndeliveredCount { get; set; }

        /// <summary>
        /// Every list starts empty rather than null, so a summary with no data can still be
        /// enumerated or serialised without null checks.
        /// </summary>
        public List<OnlineChannelVenueStatModel> ChannelStats { get; set; } = new List<OnlineChannelVenueStatModel>();
        public List<OnlineActivityTrendItemModel> ActivityTrend { get; set; } = new List<OnlineActivityTrendItemModel>();
        public List<OnlineActivityTrendItemModel> ReservationTrend { get; set; } = new List<OnlineActivityTrendItemModel>();
        public List<DashboardUndeliveredByVenueModel> UndeliveredByVenue { get; set; } = new List<DashboardUndeliveredByVenueModel>();
        public int VenuesWithNoChannels { get; set; }
        public int ChannelsWithNoVenues { get; set; }
        public List<DashboardRecentActivityModel> RecentActivity { get; set; } = new List<DashboardRecentActivityModel>();
    }

    public class DashboardUndeliveredByVenueModel
    {
        /// <summary>
        /// Each row pairs an undelivered count with a venue name, and the rows are collected in
        /// DashboardSummaryModel.UndeliveredByVenue.
        /// </summary>
        public int Count { get; set; }
        public string VenueName { get; set; } = string.Empty;
    }

    public class DashboardRecentActivityModel
    {
        /// <summary>
        /// ActionDate is text rather than DateTime, so its format is whatever the code filling it
        /// writes.
        /// </summary>
        public string ActionDate { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string VenueName { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
    }
}
