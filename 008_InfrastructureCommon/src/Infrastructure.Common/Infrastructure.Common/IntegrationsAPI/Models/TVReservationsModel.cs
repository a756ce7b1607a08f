/*
 * Defines two JSON shapes for a reservation record carrying the same kinds of data. Both hold an
 * identifier, status, room type, stay and booking dates, guest contact, party size, language, rate
 * plan, market code, channel, membership level, extra codes and an active flag. ReservationsModel
 * maps camelCase keys, while ReservationsModelV2 maps PascalCase keys and differs in some names
 * and types. Each class therefore matches a different payload layout.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class ReservationsModel
    {
        /// <summary>
        /// The identifier is an int here. V2 names it Row_ReservationID and keys the room type as
        /// RoomTypeID instead of roomTypeCode.
        /// </summary>
        [JsonProperty("reservationIdentifier")]
        public int ReservationIdentifier { get; set; }
        [JsonProperty("reservationStatus")]
        public string ReservationStatus { get; set; }
        [JsonProperty("roomTypeCode")]
        public string RoomTypeCode { get; set; }
        [JsonProperty("checkin")]
        public DateTime Checkin { get; set; }
        [JsonProperty("checkout")]
        public DateTime Checkout { get; set; }
        [JsonProperty("bookingDate")] 
        public DateTime BookingDate { get; set; }
        [JsonProperty("guestName")]
        public string GuestName { get; set; }
        [JsonProperty("guestSurname")]
        public string GuestSurname { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }
        [JsonProperty("adults")]
        public int Adults { get; set; }
        [JsonProperty("children")]
        public int Children { get; set; }
        [JsonProperty("language")]
        public string Language { get; set; }
        [JsonProperty("ratePlan")]
        public string RatePlan { get; set; }
        [JsonProperty("marketCode")]
        public string MarketCode { get; set; }
        [JsonProperty("reservationChannel")]
        public string ReservationChannel { get; set; }
        [JsonProperty("membershipLevel")]
        public string MembershipLevel { get; set; }
        /// <summary>
        /// Every key in this class is camelCase except IsActive. When reading, Newtonsoft falls
        /// back to a case-insensitive match, but it writes the key exactly as given.
        /// </summary>
        [JsonProperty("includedExtraCodes")] public List<string> IncludedExtraCodes { get; set; }
        [JsonProperty("IsActive")]
        public bool IsActive { get; set; }
    }

    public class ReservationsModelV2
    {
        [JsonProperty("Row_ReservationID")]
        public int Row_ReservationID { get; set; }
        [JsonProperty("ReservationStatus")]
        public string ReservationStatus { get; set; }
        /// <summary>
        /// RoomTypeID is a string despite the ID suffix, so any room type code is carried as text.
        /// </summary>
        [JsonProperty("RoomTypeID")]
        public string RoomTypeID { get; set; }
        [JsonProperty("ArrivalDate")]
        public DateTime ArrivalDate { get; set; }
        [JsonProperty("DepartureDate")]
        public DateTime DepartureDate { get; set; }
        [JsonProperty("BookingDate")]
        public DateTime BookingDate { get; set; }
        [JsonProperty("GuestName")]
        public string GuestName { get; set; }
        [JsonProperty("GuestSurname")]
        public string GuestSurname { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
        [JsonProperty("Adults")]
        public int Adults { get; set; }
        [JsonProperty("Children")]
        public int Children { get; set; }
        /// <summary>
        /// This is the one lowercase key in the class. On output it is written as "language", while
        /// reading also accepts other casings through Newtonsoft's case-insensitive fallback.
        /// </summary>
        [JsonProperty("language")]
        public string Language { get; set; }
        [JsonProperty("RatePlan")]
        public string RatePlan { get; set; }
        [JsonProperty("MarketCode")]
        public string MarketCode { get; set; }
        [JsonProperty("ReservationChannel")]
        public string ReservationChannel { get; set; }
        [JsonProperty("MembershipLevel")]
        public string MembershipLevel { get; set; }
        [JsonProperty("IncludedExtraCodes")]
        public List<string> IncludedExtraCodes { get; set; }
        [JsonProperty("IsActive")]
        public bool IsActive { get; set; }
    }
}
