/*
 * Holds an address as five strings. GuestDetailsModel nests it under AddressDetails, and
 * OpenAPICRSAddressModel has the same keys in a separate class.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class VenueAddressModel
    {
        [JsonProperty("Country")]
        public string Country { get; set; }
        [JsonProperty("Province")]
        public string Province { get; set; }
        [JsonProperty("City")]
        public string City { get; set; }
        [JsonProperty("Address")]
        public string Address { get; set; }
        [JsonProperty("Code")]
        public string Code { get; set; }
    }
}
