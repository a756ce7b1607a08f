/*
 * Holds a sales product type: its name, description and owning venue, flags for POS blocking,
 * plate control, mini bar and returned category, and an online-ordering display index.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class SalesProductTypeModel
    {
        public int SalesProductTypeID { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int VenueID { get; set; } = -1;

        /// <summary>
        /// Has no initializer, so it stays default(DateTime), i.e. DateTime.MinValue, until set.
        /// </summary>
        public DateTime DateCreated { get; set; }

        public bool IsActive { get; set; } = true;

        public bool BlockPOS { get; set; }

        public bool PlateControl { get; set; }

        public bool IsMiniBar { get; set; }

        public bool IsReturnedCategory { get; set; }

        // -----------------------------------

        public int OnlineOrderingDisplayIndex { get; set; }

        public bool Saved { get; set; }
    }
}
