/*
 * Pairs a reservation with Success and Error. Nothing here ties them together, so Reservation may
 * be set or null whatever Success says.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OpenAPICRSReservationResultModelV2
    {
        [JsonProperty("Reservation")]
        public OpenAPICRSReservationModel Reservation { get; set; }
        [JsonProperty("Success")]
        public bool Success { get; set; }
        [JsonProperty("Error")]
        public string Error { get; set; }
    }
}
