/*
 * Summarises one reservation as JSON: status, stay dates, room, agent, and a list of guests as
 * OpenAPIWebGuestInfoModelV2 entries. Status is free text rather than the numeric
 * ReservationStatusID of the full reservation model.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OpenAPIWebQuickInfoResModelV2
    {
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("Status")]
        public string Status { get; set; }
        [JsonProperty("ArrivalDate")]
        public DateTime ArrivalDate { get; set; }
        [JsonProperty("DepartureDate")]
        public DateTime DepartureDate { get; set; }
        [JsonProperty("CreatedDate")]
        public DateTime CreatedDate { get; set; }
        [JsonProperty("RoomName")]
        public string RoomName { get; set; }
        [JsonProperty("Guests")]
        public List<OpenAPIWebGuestInfoModelV2> Guests { get; set; }
        /// <summary>
        /// Null when the RoomType key is absent, as Guests is.
        /// </summary>
        [JsonProperty("RoomType")]
        public OpenAPIWebRoomInfoModel RoomType { get; set; }
        [JsonProperty("AgentID")]
        public int AgentID { get; set; }
        [JsonProperty("AgentName")]
        public string AgentName { get; set; }
    }
}
