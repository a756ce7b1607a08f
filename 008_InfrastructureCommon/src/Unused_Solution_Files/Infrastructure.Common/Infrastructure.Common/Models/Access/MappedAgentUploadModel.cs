/*
 * Carries one agent-to-venue mapping for upload. It holds the agent record, its rates, venue ID
 * and name, local account, required deposit, and Saved and SendMail flags.
 */
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    public class MappedAgentUploadModel
    {
        public int LinkID { get; set; } = -1;
        /// <summary>
        /// OnlineAgent and Rates get fresh instances, so neither is null on a new object. IDs start
        /// at -1.
        /// </summary>
        public AgentAccount OnlineAgent { get; set; } = new AgentAccount();
        public List<OnlinePortalRate> Rates { get; set; } = new List<OnlinePortalRate>();
        public int VenueID { get; set; } = -1;
        public string VenueName { get; set; } = "";
        public int LocalAccountID { get; set; } = -1;
        public decimal DepositRequired { get; set; }
        public bool Saved { get; set; }
        public bool SendMail { get; set; }
    }
}
