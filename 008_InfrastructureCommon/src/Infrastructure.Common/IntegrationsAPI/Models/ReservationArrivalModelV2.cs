/*
 * Gives the same arrival summary as ReservationArrivalModel, but with RoomID instead of ProductID,
 * ArrivalDate and DepartureDate instead of CheckInDate and CheckOutDate, and guests as
 * ReservationContactModelV2 entries. The JSON keys differ too, so a payload shaped for one version
 * leaves the renamed fields at their defaults in the other.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class ReservationArrivalModelV2
    {
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("RoomID")]
        public int RoomID { get; set; }
        [JsonProperty("RoomName")]
        public string RoomName { get; set; }
        [JsonProperty("Status")]
        public string Status { get; set; }
        [JsonProperty("ArrivalDate")]
        public DateTime ArrivalDate { get; set; }
        [JsonProperty("DepartureDate")]
        public DateTime DepartureDate { get; set; }
        [JsonProperty("Source")]
        public string Source { get; set; }
        [JsonProperty("Nights")]
        public int Nights { get; set; }
        [JsonProperty("GuestyID")]
        public string GuestyID { get; set; }
        [JsonProperty("Guests")]
        public List<ReservationContactModelV2> Guests { get; set; }
    }
}
