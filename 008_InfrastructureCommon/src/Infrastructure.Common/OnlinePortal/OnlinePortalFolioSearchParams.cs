/*
 * Filters for searching portal folios by date, venue, guest, reference and agent.
 */
namespace Infrastructure.Common.OnlinePortal
{
    using System;

    /// <summary>
    /// As a struct, a default instance has DateTime.MinValue, null strings, false and zero IDs.
    /// </summary>
    public struct OnlinePortalFolioSearchParams
    {
        public DateTime FromDate { get; set; }

        public string VenueName { get; set; }

        public bool AllReservations { get; set; }

        public string GuestName { get; set; }

        public string LocalReference { get; set; }

        public int CreatedByAgentID { get; set; }

        public int AgentUserID { get; set; }
    }
}
