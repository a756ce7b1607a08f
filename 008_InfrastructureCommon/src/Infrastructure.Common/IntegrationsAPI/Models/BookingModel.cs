/*
 * Describes a booking sent as JSON. The outer model holds the venue, channel, account, agent and
 * money totals, and Rooms holds one entry per booked room with its dates, rate, guest counts and
 * guest details. VenueID and DepositAmount appear both on the booking and on each room, and
 * nothing here keeps them equal or makes the room deposits add up to the outer one.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class BookingModel
    {
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("ChannelID")]
        public int ChannelID { get; set; }
        [JsonProperty("AccountID")]
        public int AccountID { get; set; }
        [JsonProperty("AgentID")]
        public int AgentID { get; set; }
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("DepositAmount")]
        public decimal DepositAmount { get; set; }
        /// <summary>
        /// Null when the JSON has no Rooms key, since no default list is created.
        /// </summary>
        [JsonProperty("Rooms")]
        public List<BookingRoomModel> Rooms { get; set; }
    }

    public class BookingRoomModel
    {
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("RoomTypeID")]
        public int RoomTypeID { get; set; }
        /// <summary>
        /// The dates are non-nullable, so a missing date leaves DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("ArrivalDate")]
        public DateTime ArrivalDate { get; set; }
        [JsonProperty("DepartureDate")]
        public DateTime DepartureDate { get; set; }
        [JsonProperty("RateID")]
        public int RateID { get; set; }
        [JsonProperty("DepositAmount")]
        public decimal DepositAmount { get; set; }
        [JsonProperty("DiscountAmount")]
        public decimal DiscountAmount { get; set; }
        [JsonProperty("Adults")]
        public int Adults { get; set; }
        [JsonProperty("Child1")]
        public int Child1 { get; set; }
        [JsonProperty("Child2")]
        public int Child2 { get; set; }
        [JsonProperty("Child3")]
        public int Child3 { get; set; }
        [JsonProperty("Remarks")]
        public string Remarks { get; set; }
        [JsonProperty("GuestDetails")]
        public List<GuestDetailsModel> GuestDetails { get; set; }
    }
}
