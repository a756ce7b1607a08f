/*
 * Links an agent to a venue, carrying that link's rates, local account ID and auto-cancel ID.
 */
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    public class AgentVenueMapping
    {
        public int LinkID { get; set; } = -1;
        public int AgentID { get; set; } = -1;
        /// <summary>
        /// Each instance gets its own empty list, so adding rates to one mapping never changes
        /// another. Every ID here starts at -1.
        /// </summary>
        public List<OnlinePortalRate> Rates { get; set; } = new List<OnlinePortalRate>();
        public int VenueID { get; set; } = -1;
        public int LocalAccountID { get; set; } = -1;
        public int AutoCancelID { get; set; } = -1;
        public bool AutoCancelReservationsActive { get; set; }
        public bool Saved { get; set; }
    }
}
