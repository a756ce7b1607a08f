/*
 * Holds a named custom document body for a venue and channel, plus flags named for transaction
 * sets and group details; all flags start false.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineCustomDocumentsModel
    {
        public int VenueId { get; set; }

        public int ChannelId { get; set; }

        public int DocumentId { get; set; }

        public string Name { get; set; }

        public string Body { get; set; }

        public bool GuestTransactions { get; set; }

        public bool BookCompanyTransactions { get; set; }

        public bool PayCompanyTransactions { get; set; }
    
        public bool AllTransactions { get; set; }

        public bool GroupDetails { get; set; }
    
    }
}
