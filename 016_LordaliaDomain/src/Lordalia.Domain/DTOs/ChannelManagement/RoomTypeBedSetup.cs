namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the bed setup of a room type, including capacity, bed count, and bathroom availability.
    /// </summary>
    public class RoomTypeBedSetup
    {
        /// <summary>
        /// Gets or sets the unique identifier for the bed setup.
        /// </summary>
        public int BedSetupID { get; set; }

        /// <summary>
        /// Gets or sets the description of the bed setup.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of people.
        /// </summary>
        public int Pax { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the room includes a private (en-suite) bathroom.
        /// </summary>
        public bool PrivateBathroom { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the room type associated with this bed setup.
        /// </summary>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the number of beds.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Gets or sets the sub-room number or identifier associated with this bed setup.
        /// </summary>
        public string SubRoomNo { get; set; }

        /// <summary>
        /// Gets or sets the sub-room type associated with this bed setup.
        /// </summary>
        public string SubRoomType { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the venue.
        /// </summary>
        public int VenueID { get; set; }
    }
}
