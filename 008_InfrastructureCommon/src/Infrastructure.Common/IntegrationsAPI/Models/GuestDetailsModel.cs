/*
 * Holds one guest's contact and travel details for a booking room, with the address nested as a
 * VenueAddressModel under the AddressDetails key. Every field is a string, so nothing here checks
 * formats such as email or phone.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class GuestDetailsModel
    {
        [JsonProperty("Title")]
        public string Title { get; set; }
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [JsonProperty("LastName")]
        public string LastName { get; set; }
        /// <summary>
        /// A string, not a DateTime, so any time parsing is left to whoever reads it.
        /// </summary>
        [JsonProperty("ETA")]
        public string ETA { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
        [JsonProperty("MobileNumber")]
        public string MobileNumber { get; set; }
        [JsonProperty("IDPassport")]
        public string IDPassport { get; set; }
        [JsonProperty("Nationality")]
        public string Nationality { get; set; }
        [JsonProperty("ModeOfTravel")]
        public string ModeOfTravel { get; set; }
        [JsonProperty("BusinessSource")]
        public string BusinessSource { get; set; }
        [JsonProperty("SpecialRequirements")]
        public string SpecialRequirements { get; set; }
        [JsonProperty("AddressDetails")]
        public VenueAddressModel AddressDetails { get; set; }
    }
}
