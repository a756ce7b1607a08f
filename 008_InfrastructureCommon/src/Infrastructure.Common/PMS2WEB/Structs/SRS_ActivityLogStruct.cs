/*
 * An activity log entry recording who acted, what was done, when, and for which venue, channel and
 * integrator. IDs start at -1 and text starts empty. ActionDate takes local DateTime.Now when the
 * object is built, so a reused instance keeps its first timestamp.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public class SRSActivityLogStruct
    {
        public int ActivityLogID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public string Description { get; set; } = string.Empty;
        public DateTime ActionDate { get; set; } = DateTime.Now;
        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public int ChannelPropertyID { get; set; } = -1;
        public string IntegratorName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Adds display names for the user, venue and channel to a log entry; these new strings start
    /// null.
    /// </summary>
    public class SRSActivityLogStructDTO : SRSActivityLogStruct
    {
        public string UserFirstname { get; set; }
        public string UserLastname { get; set; }
        public string VenueName { get; set; }
        public string ChannelName { get; set; }
        public string IntegratorName { get; set; }
    }
}
