/*
 * Lists one arriving reservation with its room, status, stay dates, night count, source, and
 * guests as ReservationContactModel entries. Nights is stored rather than derived, so nothing here
 * checks it against CheckInDate and CheckOutDate: a stay from the 3rd to the 5th spans 2 nights,
 * yet any number is accepted.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class ReservationArrivalModel
    {
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        [JsonProperty("RoomName")]
        public string RoomName { get; set; }
        [JsonProperty("Status")]
        public string Status { get; set; }
        [JsonProperty("CheckInDate")]
        public DateTime CheckInDate { get; set; }
        [JsonProperty("CheckOutDate")]
        public DateTime CheckOutDate { get; set; }
        [JsonProperty("Source")]
        public string Source { get; set; }
        [JsonProperty("Nights")]
        public int Nights { get; set; }
        [JsonProperty("GuestyID")]
        public string GuestyID { get; set; }
        [JsonProperty("Guests")]
        public List<ReservationContactModel> Guests { get; set; }
    }
}
