/*
 * Pairs a channel's ID and name with a venue count, held in DashboardSummaryModel.ChannelStats.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineChannelVenueStatModel
    {
        public int ChannelID { get; set; } = -1;
        public string ChannelName { get; set; } = string.Empty;
        public int VenueCount { get; set; }
    }
}
