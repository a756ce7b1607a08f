/*
 * One reservation guest for ReservationArrivalModelV2, keyed by ContactID. Email, Firstname,
 * Lastname and PhoneNumber are free strings with no format check here.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class ReservationContactModelV2
    {
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("Firstname")]
        public string Firstname { get; set; }
        [JsonProperty("Lastname")]
        public string Lastname { get; set; }
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
    }
}
