namespace Infrastructure.Common.OnlinePortal.Models
{
    /// <summary>
    /// Model that will handle the properties of the Agent Venue Available
    /// This is same with the result of the available venues of Publish2Web
    /// The separation of the models are for furher seperation of properties between
    /// Publish2Web and AgentPortal
    /// </summary>
    public class AvailAgentVenueModel
    {
        /// <summary>
        /// Gets or sets the venue identifier.
        /// </summary>
        /// <value>
        /// The venue identifier.
        /// </value>
        public int VenueID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the country.
        /// </summary>
        /// <value>
        /// The name of the country.
        /// </value>
        public string CountryName { get; set; }

        public string ProvinceName { get; set; }

        public string CityName { get; set; }

        public decimal FromRate { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>
        /// The email address.
        /// </value>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the mobile number.
        /// </summary>
        /// <value>
        /// The mobile number.
        /// </value>
        public string MobileNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has availability.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has availability; otherwise, <c>false</c>.
        /// </value>
        public bool HasAvailability { get; set; }

        public string GroupName { get; set; }

        public string BrochureLink { get; set; }

        public string FacilitiesProvided { get; set; }

        public string CurrencySymbol { get; set; }

        public decimal PriceFrom { get; set; }
    }
}
