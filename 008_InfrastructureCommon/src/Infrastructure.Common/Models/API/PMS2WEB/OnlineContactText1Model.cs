/*
 * Holds one named contact text for a venue and channel, IDs starting at -1 and Name empty.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineContactText1Model
    {
        public int VenueID { get; set; } = -1;
        public int ContactText1ID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public bool Saved { get; set; }
    }
}
