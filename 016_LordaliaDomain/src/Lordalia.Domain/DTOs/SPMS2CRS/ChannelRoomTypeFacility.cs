namespace Lordalia.Domain.DTOs.SPMS2CRS
{
    /// <summary>
    /// Represents a facility associated with a room type, including mappings for various online booking platforms.
    /// </summary>
    public struct ChannelRoomTypeFacility
    {
        /// <summary>
        /// Gets or sets the custom description for this amenity on Airbnb.
        /// </summary>
        public string AirbnbDescription { get; set; }

        /// <summary>
        /// Gets or sets the corresponding facility ID that this amenity is mapped to on BookingCom.
        /// </summary>
        public int BookingComFacilityID { get; set; }

        /// <summary>
        /// Gets or sets a custom description of this this room amenity.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the room type facility.
        /// </summary>
        public int RoomTypeFacilityID { get; set; }

        /// <summary>
        /// Gets or sets the corresponding facility ID that this amenity is mapped to on TripAdvisor.
        /// </summary>
        public int TripAdvisorFacilityID { get; set; }
    }
}
