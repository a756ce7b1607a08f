/*
 * Describes a property listing as JSON, with street, suburb, zip code and country code held both
 * as top-level fields and inside the nested Address object. Nothing here keeps the two sets equal.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class Property
    {
        [JsonProperty("PropertyType")]
        public string PropertyType { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Street")]
        public string Street { get; set; }
        [JsonProperty("Suburb")]
        public string Suburb { get; set; }
        [JsonProperty("ZipCode")]
        public string ZipCode { get; set; }
        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }
        [JsonProperty("Address")]
        public Address Address { get; set; }
        /// <summary>
        /// VenueID is a string here but an int in the other models, so matching them needs a parse
        /// or a ToString.
        /// </summary>
        [JsonProperty("VenueID")]
        public string VenueID { get; set; }
    }

    public class Address
    {
        [JsonProperty("Street")]
        public string Street { get; set; }
        [JsonProperty("Suburb")]
        public string Suburb { get; set; }
        [JsonProperty("ZipCode")]
        public string ZipCode { get; set; }
        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }
    }
}
