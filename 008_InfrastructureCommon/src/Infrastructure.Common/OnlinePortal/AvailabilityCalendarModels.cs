using System;
using System.Collections.Generic;

namespace Infrastructure.Common.OnlinePortal.Models
{
    public class AvailabilityCalendarCellModel
    {
        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the available.
        /// </summary>
        /// <value>
        /// The available.
        /// </value>
        public int Availability { get; set; }

        public List<RoomTypeRateModel> Rates { get; set; }
    }

    public class AvailabilityCalendarRowModel
    {
        /// <summary>
        /// Gets or sets the product type id.
        /// </summary>
        /// <value>
        /// The product type id.
        /// </value>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the availability per date.
        /// </summary>
        /// <value>
        /// The availability per date.
        /// </value>
        public List<AvailabilityCalendarCellModel> Cells{ get; set; }
    }
}
