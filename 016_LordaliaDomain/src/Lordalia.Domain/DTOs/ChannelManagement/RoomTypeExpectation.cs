namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the room type expectation details for a reservation.
    /// </summary>
    public class RoomTypeExpectation
    {
        /// <summary>
        /// Gets or sets the expectation details for the room type.
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// Gets or sets the expectation type for the room type.
        /// </summary>
        public string Type { get; set; }
    }
}
