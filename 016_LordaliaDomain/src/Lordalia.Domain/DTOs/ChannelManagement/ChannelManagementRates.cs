namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the rate details for channel management, including pricing, package availability, and display settings.
    /// </summary>
    public class ChannelManagementRates
    {
        /// <summary>
        /// Gets or sets the channels associated with this rate.
        /// </summary>
        public string Channels { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rate is displayed on the web.
        /// </summary>
        public bool Display { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rate is flagged as a package.
        /// </summary>
        public bool IsPackage { get; set; }

        /// <summary>
        /// Gets or sets the last date associated with the rate.
        /// </summary>
        public DateTime LastDate { get; set; }

        /// <summary>
        /// Gets or sets the description of the rate.
        /// </summary>
        public string RateDescription { get; set; }

        /// <summary>
        /// Gets or sets the name of the rate.
        /// </summary>
        public string RateName { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the rate.
        /// </summary>
        public int RateNameID { get; set; }
    }
}
