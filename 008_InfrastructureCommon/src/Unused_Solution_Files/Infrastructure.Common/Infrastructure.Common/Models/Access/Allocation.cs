/*
 * Describes an allocation for a product, venue and account over a date range, with a day count and
 * Locked and Saved flags.
 */
using System;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class AllocationModel
    {
        public int AllocationID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>
        /// FromDate and ToDate each call Methods.GetCurrentDate() separately when the object is
        /// built. A new allocation therefore covers only that current date until both are set, and
        /// IDs start at -1.
        /// </summary>
        public DateTime FromDate { get; set; } = Methods.GetCurrentDate();
        public DateTime ToDate { get; set; } = Methods.GetCurrentDate();
        public int VenueID { get; set; } = -1;
        public int AccountID { get; set; } = -1;
        public string AccountName { get; set; } = "";
        public int AllocationDays { get; set; }
        public bool Locked { get; set; }
        public bool Saved { get; set; }
    }
}
