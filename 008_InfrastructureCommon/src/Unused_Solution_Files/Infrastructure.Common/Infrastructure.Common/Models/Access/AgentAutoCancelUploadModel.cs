/*
 * Carries one agent's auto-cancel setup as a unit: a local account, the AgentAccount record, the
 * AutoCancelReservationsModel settings, an active flag and a venue ID. No reference property is
 * initialised, so each starts null.
 */
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    public class AgentAutoCancelUploadModel
    {
        public OnlinePortalLocalAccount LocalAccount { get; set; }
        public AgentAccount OnlineAccount { get; set; }
        public AutoCancelReservationsModel AutoCancelSettings { get; set; }
        public bool AutoCancelReservationsActive { get; set; }
        public int VenueID { get; set; }
    }
}
