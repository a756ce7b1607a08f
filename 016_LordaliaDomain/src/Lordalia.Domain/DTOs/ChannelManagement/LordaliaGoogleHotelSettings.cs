namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the settings for the Google Hotel Ads, including activation status and property details.
    /// </summary>
    public struct LordaliaGoogleHotelSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Google Hotel Ads is activated.
        /// </summary>
        public bool GoogleHotelActivated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the property is linked to Google Hotel Ads.
        /// </summary>
        public bool GoogleHotelLinked { get; set; }

        /// <summary>
        /// Gets or sets the name of the property on Google Hotel Ads.
        /// </summary>
        public string GoogleHotelPropertyName { get; set; }
    }
}
