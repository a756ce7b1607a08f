namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents a cancellation request for a channel reservation.
    /// </summary>
    public class CancelChannelRes
    {
        /// <summary>
        /// Gets or sets the reason for the cancellation.
        /// </summary>
        public string CancelReason { get; set; }

        /// <summary>
        /// Gets or sets the sub-reason for the cancellation.
        /// </summary>
        public string CancelSubReason { get; set; }

        /// <summary>
        /// Gets or sets the ID of the channel associated with the reservation.
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// Gets or sets the ID of the channel property associated with the reservation.
        /// </summary>
        public int ChannelPropertyID { get; set; }

        /// <summary>
        /// Gets or sets the message to be sent to the channel regarding the cancellation.
        /// </summary>
        public string MessageToChannel { get; set; }

        /// <summary>
        /// Gets or sets the message to be sent to the guest regarding the cancellation.
        /// </summary>
        public string MessageToGuest { get; set; }

        /// <summary>
        /// Gets or sets the ID of the venue associated with the reservation.
        /// </summary>
        public int VenueID { get; set; }

        /// <summary>
        /// Gets or sets the web reservation number associated with the reservation.
        /// </summary>
        public string WebResNumber { get; set; }

        public int ReservationID { get; set; }
    }
}
