/*
 * A date range for one product in a venue, with a SyncType; nothing checks that StartDate comes
 * before EndDate.
 */
using Infrastructure.Common.Enums;
using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct UpdateAvail
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int ProductID { get; set; }
        public int VenueID { get; set; }
        public SyncType SyncType { get; set; }
    }
}
