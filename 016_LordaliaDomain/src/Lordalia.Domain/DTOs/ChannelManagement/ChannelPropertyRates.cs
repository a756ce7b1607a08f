namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the rate details for a channel property, including rate name, venue, and identifiers.
    /// </summary>
    public class ChannelPropertyRates
    {
        /// <summary>
        /// Gets or sets the ID of the channel associated with the channel property rate.
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// Gets or sets the ID of the channel property associated with the rate.
        /// </summary>
        public int ChannelPropertyID { get; set; }

        /// <summary>
        /// Gets or sets the name of the rate available for the channel property and is used for indicating the rate on SPMS.
        /// </summary>
        public string RateName { get; set; }

        /// <summary>
        /// Gets or sets the ID of the rate available for the channel property and is used for indicating the rate on SPMS.
        /// </summary>
        public int RateNameID { get; set; }

        /// <summary>
        /// Gets or sets the ID of the venue associated with the channel property rate.
        /// </summary>
        public int VenueID { get; set; }
    }
}
