namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents a cancellation reason for Airbnb bookings, including the main reason and its associated sub-reasons.
    /// </summary>
    public class AirbnbCancelReason
    {
        /// <summary>
        /// Gets or sets the main cancellation reason.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Gets or sets the list of sub-reasons associated with the main cancellation reason.
        /// </summary>
        public List<string> SubReasons { get; set; }
    }
}
