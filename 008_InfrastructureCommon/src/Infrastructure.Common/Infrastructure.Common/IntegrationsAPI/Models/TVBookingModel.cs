/*
 * Defines the JSON request for a booking: a header with venue, channel, account, agent and
 * amounts, then a list of rooms. Each room holds a list of guests, and each guest carries an
 * address. The nesting runs TVBookingModel to TVBookingRoomModel to TVGuestDetailsModel to
 * TVVenueAddressModel, and every key equals its property name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class TVBookingModel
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
        /// <summary>
        /// The booking carries its own DepositAmount and each room carries another. The model does
        /// not relate the two, so whatever builds or reads it decides how they combine.
        /// </summary>
        [JsonProperty("DepositAmount")]
        public decimal DepositAmount { get; set; }
        [JsonProperty("Rooms")]
        public List<TVBookingRoomModel> Rooms { get; set; }

    }

    public class TVBookingRoomModel
    {
        /// <summary>
        /// Each room repeats VenueID, so a room's venue is sent independently of the booking
        /// header's VenueID.
        /// </summary>
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("RoomTypeID")]
        public int RoomTypeID { get; set; }
        /// <summary>
        /// Dates are DateTime values, and a missing key leaves DateTime.MinValue. Nothing in the
        /// model checks that DepartureDate falls after ArrivalDate.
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
        /// <summary>
        /// Child1, Child2 and Child3 are three separate integer counts rather than a list.
        /// </summary>
        [JsonProperty("Child1")]
        public int Child1 { get; set; }
        [JsonProperty("Child2")]
        public int Child2 { get; set; }
        [JsonProperty("Child3")]
        public int Child3 { get; set; }
        [JsonProperty("Remarks")]
        public string Remarks { get; set; }
        [JsonProperty("GuestDetails")]
        public List<TVGuestDetailsModel> GuestDetails { get; set; }
    }

    public class TVGuestDetailsModel
    {
        [JsonProperty("Title")]
        public string Title { get; set; }
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [JsonProperty("LastName")]
        public string LastName { get; set; }
        /// <summary>
        /// ETA is free text, not a DateTime, so its format is whatever the sender supplies.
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
        public TVVenueAddressModel AddressDetails { get; set; }
    }

    public class TVVenueAddressModel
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
