namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the property details for channel management, including contact information, location, amenities, and policies.
    /// </summary>
    public class ChannelProperty
    {
        /// <summary>
        /// Gets or sets the admin cell number for the channel property.
        /// </summary>
        public string AdminCell { get; set; }

        /// <summary>
        /// Gets or sets the email address of the admin responsible for managing the channel property.
        /// </summary>
        public string AdminEmail { get; set; }

        /// <summary>
        /// Gets or sets the first name of the admin responsible for managing the channel property.
        /// </summary>
        public string AdminFirstname { get; set; }

        /// <summary>
        /// Gets or sets the last name of the admin responsible for managing the channel property.
        /// </summary>
        public string AdminLastname { get; set; }

        /// <summary>
        /// Gets or sets the admin telephone number for the channel property.
        /// </summary>
        public string AdminTell { get; set; }

        /// <summary>
        /// Gets or sets the airport code of the channel property.
        /// </summary>
        public string AirportCode { get; set; }

        /// <summary>
        /// Gets or sets the airport name of the channel property.
        /// </summary>
        public string AirportName { get; set; }

        /// <summary>
        /// Gets or sets the property category allowed.
        /// </summary>
        public string AllowedCategory { get; set; }

        /// <summary>
        /// Gets or sets the list of attractions of the channel property.
        /// </summary>
        public string Attractions { get; set; }

        /// <summary>
        /// Gets or sets the price of breakfast at the channel property.
        /// </summary>
        public decimal BreakfastPrice { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating if guests can cancel bookings online at the channel property.
        /// </summary>
        public string CancelPolicy { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating if the channel property uses a channel API integration.
        /// </summary>
        public bool CAPIAuthorised { get; set; }

        /// <summary>
        /// Gets or sets the ID of the channel associated with the channel property.
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// Gets or sets the ID of the channel property.
        /// </summary>
        public int ChannelPropertyID { get; set; }

        /// <summary>
        /// Gets or sets the ages that are allowed for guests at the channel property.
        /// </summary>
        public string ChildPolicy { get; set; }

        /// <summary>
        /// Gets or sets the additional ages that are allowed for guests at the channel property.
        /// </summary>
        public string ChildPolicy2 { get; set; }

        /// <summary>
        /// Gets or sets the directions to the channel property.
        /// </summary>
        public string Directions { get; set; }

        /// <summary>
        /// Gets or sets the distance from the airport to the channel property.
        /// </summary>
        public string DistFromAirport { get; set; }

        /// <summary>
        /// Gets or sets the events and activities of the channel property.
        /// </summary>
        public string EventsActivities { get; set; }

        /// <summary>
        /// Gets or sets the list of facilities provided by the channel property.
        /// </summary>
        public List<string> FacilitiesProvided { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating if guest identification is provided at the channel property.
        /// </summary>
        public bool GuestIdentification { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating if the channel property has a restaurant.
        /// </summary>
        public bool HasRestaurant { get; set; }

        /// <summary>
        /// Gets or sets the hotel code of the channel property.
        /// </summary>
        public string HotelCode { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating if guests inform the channel property of their arrival time.
        /// </summary>
        public bool InformArrivalTime { get; set; }

        /// <summary>
        /// Gets or sets the journey time to the channel property.
        /// </summary>
        public string JourneyTime { get; set; }

        /// <summary>
        /// Gets or sets the list of languages spoken at the channel property.
        /// </summary>
        public string LanguagesSpoken { get; set; }

        /// <summary>
        /// Gets or sets the latitude of the channel property.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude of the channel property.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating if guests need to pay before their stay at the channel property.
        /// </summary>
        public bool PayBeforeStay { get; set; }

        /// <summary>
        /// Gets or sets the pets policy of the channel property.
        /// </summary>
        public string PetsPolicy { get; set; }

        /// <summary>
        /// Gets or sets the physical address of the channel property.
        /// </summary>
        public string PhysicalAddress { get; set; }

        /// <summary>
        /// Gets or sets the physical apartment number of the channel property.
        /// </summary>
        public string PhysicalApartmentNo { get; set; }

        /// <summary>
        /// Gets or sets the physical city of the channel property.
        /// </summary>
        public string PhysicalCity { get; set; }

        /// <summary>
        /// Gets or sets the physical postal code of the channel property.
        /// </summary>
        public string PhysicalCode { get; set; }

        /// <summary>
        /// Gets or sets the ID of the country associated with the physical address of the channel property.
        /// </summary>
        public int PhysicalCountryID { get; set; }

        /// <summary>
        /// Gets or sets the physical province or state of the channel property.
        /// </summary>
        public string PhysicalProv { get; set; }

        /// <summary>
        /// Gets or sets the postal address of the channel property.
        /// </summary>
        public string PostalAddress { get; set; }

        /// <summary>
        /// Gets or sets the postal city of the channel property.
        /// </summary>
        public string PostalCity { get; set; }

        /// <summary>
        /// Gets or sets the postal code of the channel property.
        /// </summary>
        public string PostalCode { get; set; }

        /// <summary>
        /// Gets or sets the ID of the country associated with the postal address of the channel property.
        /// </summary>
        public int PostalCountryID { get; set; }

        /// <summary>
        /// Gets or sets the postal province or state of the channel property.
        /// </summary>
        public string PostalProv { get; set; }

        /// <summary>
        /// Gets or sets the name of the channel property.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the list of rates available at the channel property.
        /// </summary>
        public List<ChannelPropertyRates> Rates { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether renovations are ongoing at the channel property.
        /// </summary>
        public bool Renovation { get; set; }

        /// <summary>
        /// Gets or sets the start date of renovations at the channel property.
        /// </summary>
        public DateTime RenovationFrom { get; set; }

        /// <summary>
        /// Gets or sets the end date of renovations at the channel property.
        /// </summary>
        public DateTime RenovationTo { get; set; }

        /// <summary>
        /// Gets or sets the number of rooms at the channel property.
        /// </summary>
        public int Rooms { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a security deposit is required at the channel property.
        /// </summary>
        public bool SecurityDeposit { get; set; }

        /// <summary>
        /// Gets or sets the amount of the security deposit required at the channel property.
        /// </summary>
        public decimal SecurityDepositAmount { get; set; }

        /// <summary>
        /// Gets or sets the method for collecting the security deposit at the channel property.
        /// </summary>
        public string SecurityDepositCollectMethod { get; set; }

        /// <summary>
        /// Gets or sets the number of days before arrival to collect the security deposit at the channel property.
        /// </summary>
        public int SecurityDepositCollectNumDays { get; set; }

        /// <summary>
        /// Gets or sets when the security deposit is collected at the channel property.
        /// </summary>
        public string SecurityDepositCollectWhen { get; set; }

        /// <summary>
        /// Gets or sets the method for returning the security deposit at the channel property.
        /// </summary>
        public string SecurityDepositReturnMethod { get; set; }

        /// <summary>
        /// Gets or sets when the security deposit is returned at the channel property.
        /// </summary>
        public string SecurityDepositReturnWhen { get; set; }

        /// <summary>
        /// Gets or sets the star grading of the channel property.
        /// </summary>
        public int StarGrading { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tattoos are restricted at the channel property.
        /// </summary>
        public bool TattooRestriction { get; set; }

        /// <summary>
        /// Gets or sets the time that guests can arrive from at the channel property.
        /// </summary>
        public string TimeArrive { get; set; }

        /// <summary>
        /// Gets or sets the time that guests can arrive to at the channel property.
        /// </summary>
        public string TimeArriveTo { get; set; }

        /// <summary>
        /// Gets or sets the time that guests can depart from at the channel property.
        /// </summary>
        public string TimeDepart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether transportation is arranged at the channel property.
        /// </summary>
        public bool TransportArranged { get; set; }

        /// <summary>
        /// Gets or sets the price of transportation at the channel property.
        /// </summary>
        public decimal TransportPrice { get; set; }

        /// <summary>
        /// Gets or sets the type of transportation at the channel property.
        /// </summary>
        public string TransportType { get; set; }

        /// <summary>
        /// Gets or sets the ID of the venue associated with the channel property.
        /// </summary>
        public int VenueID { get; set; }

        /// <summary>
        /// Gets or sets the type of venue associated with the channel property.
        /// </summary>
        public string VenueType { get; set; }

        /// <summary>
        /// Gets or sets the short web description of the channel property.
        /// </summary>
        public string WebDescriptionShort { get; set; }

        /// <summary>
        /// Gets or sets the welcome message of the channel property.
        /// </summary>
        public string WelcomeMessage { get; set; }
    }
}
