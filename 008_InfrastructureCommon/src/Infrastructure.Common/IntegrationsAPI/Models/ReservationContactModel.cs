/*
 * One reservation guest. Its keys ID and Phone differ from ContactID and PhoneNumber in
 * ReservationContactModelV2, so each model reads the other's payload only in part.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class ReservationContactModel
    {
        [JsonProperty("ID")]
        public int ID { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("Firstname")]
        public string Firstname { get; set; }
        [JsonProperty("Lastname")]
        public string Lastname { get; set; }
        [JsonProperty("Phone")]
        public string Phone { get; set; }
    }
}
