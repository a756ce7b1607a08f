/*
 * Room models of an integration booking. Room has no JsonProperty attributes, so its JSON names
 * follow Newtonsoft's default of the property names, while RoomV2 pins each name and has no
 * PaymentCard.
 */
namespace Infrastructure.Common.IntegrationsAPI.Models.Tourvest
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// One room of a Tourvest booking
    /// </summary>
    public class Room
    {
        public string RoomTypeID { get; set; }
        public string GuestName { get; set; }
        public int Adults { get; set; }
        public int Children { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        /// <summary>
        /// Prices and Extras have no initializer, so they stay null until deserialization or a
        /// caller fills them.
        /// </summary>
        public List<Price> Prices { get; set; }
        public List<Extra> Extras { get; set; }
        /// <summary>
        /// Only Room holds a payment card; RoomV2 lacks the member, so Newtonsoft by default
        /// ignores a card sent in a V2 payload.
        /// </summary>
        public PaymentCard PaymentCard { get; set; }
    }

    public class RoomV2
    {
        [JsonProperty("RoomTypeID")]
        public string RoomTypeID { get; set; }
        [JsonProperty("GuestName")]
        public string GuestName { get; set; }
        [JsonProperty("Adults")]
        public int Adults { get; set; }
        [JsonProperty("Children")]
        public int Children { get; set; }
        [JsonProperty("ArrivalDate")]
        public DateTime ArrivalDate { get; set; }
        [JsonProperty("DepartureDate")]
        public DateTime DepartureDate { get; set; }
        [JsonProperty("Prices")]
        public List<Price> Prices { get; set; }
        [JsonProperty("Extras")]
        public List<Extra> Extras { get; set; }
    }
}
