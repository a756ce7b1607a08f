/*
 * Describes one room for the online side: its room, product, product type and venue IDs, its names
 * and holder, a pax limit, a display order and flags for showing it on the CRS, website and
 * integrator. A nested ChannelRooms struct links a product and product type to a channel property.
 */
namespace Infrastructure.Common.PMS2WEB.Models {
    using System;

    public class OnlineRoomModel {
        /// <summary>
        /// No initializer, so AllocatedTo starts null while the other strings start empty.
        /// </summary>
        public string AllocatedTo { get; set; }
        public bool Saved { get; set; }
        public int RoomID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int ProductTypeID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public string Description { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        /// <summary>
        /// All four flags default to true, so a new room is shown on every outlet and excluded from
        /// surveys until changed.
        /// </summary>
        public bool ShowCRS { get; set; } = true;
        public bool ShowWebsite { get; set; } = true;
        public bool ShowIntegrator { get; set; } = true;
        public bool ExcludeFromSurveys { get; set; } = true;

        /// <summary>
        /// Starts at -1 rather than 0; DispSequence below starts at 0.
        /// </summary>
        public int MaxPax { get; set; } = -1;

        public int DispSequence { get; set; }

        public OnlineRoomModel() {
        }

        /// <summary>
        /// holder for some online stuff
        /// </summary>
        public struct ChannelRooms {
            public int ProductID { get; set; }
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }
            /// <summary>
            /// dont use
            /// </summary>
            public bool ExportToCalendarFile { get; set; }
            /// <summary>
            /// dont use
            /// </summary>
            public DateTime ExportToICalendarFileDateChanged { get; set; }
        }
    }
}
