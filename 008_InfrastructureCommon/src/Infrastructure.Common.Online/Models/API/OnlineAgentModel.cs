/*
 * Holds one online agent's login, rate, commission and deposit settings for a channel and venue.
 * IDs start at -1, strings empty and IsActive true, so a new agent is active until cleared.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineAgentModel
    {
        public int Row_AgentID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public int RateNameID { get; set; } = -1;
        public float CommisionPerc { get; set; }
        public float DepositPerc { get; set; }
        public string AccountName { get; set; } = string.Empty;
        public string AccountContact { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
        public int ChannelID { get; set; } = -1;
        public int VenueID { get; set; } = -1;        
        public bool Saved { get; set; }        
    }
}
