/*
 * Describes an allocation over a date range for a product and venue.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineAllocationModel
    {
        public int AllocationID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public int PMSAllocationID { get; set; }
        /// <summary>
        /// Defaults are read per instance: StartDate is today at midnight and EndDate the next
        /// midnight, so a new allocation spans one day. PMSAllocationID alone starts at 0 while the
        /// other IDs start at -1.
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Today;
        public DateTime EndDate { get; set; } = DateTime.Today.AddDays(1);
        public int ResetDays { get; set; } = -7;
        public string Company { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;
        public string RoomInfo { get; set; } = string.Empty;
        public string VenueName { get; set; } = string.Empty;
        public bool Saved { get; set; }
    }
}
