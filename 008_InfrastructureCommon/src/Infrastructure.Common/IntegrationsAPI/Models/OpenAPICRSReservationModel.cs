/*
 * Holds one reservation exchanged as JSON, with its guests in Contacts and each guest's address
 * nested as an OpenAPICRSAddressModel. The models only carry values: nothing here computes totals,
 * checks that departure follows arrival, or links ReservationID, Row_ReservationID and
 * WebResNumber. Most JSON keys match the C# names, but the room type keys do not, so the
 * attributes, not the property names, decide the wire format.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OpenAPICRSReservationModel
    {
        /// <summary>
        /// Kept as a string, unlike the integer ReservationID, so leading zeros or letters pass
        /// through unchanged.
        /// </summary>
        [JsonProperty("WebResNumber")]
        public string WebResNumber { get; set; }
        [JsonProperty("Row_ReservationID")]
        public int Row_ReservationID { get; set; }
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("ChannelID")]
        public int ChannelID { get; set; }
        [JsonProperty("HotelCode")]
        public string HotelCode { get; set; }
        [JsonProperty("ReservationStatusID")]
        public int ReservationStatusID { get; set; }
        [JsonProperty("GroupFolio")]
        public int GroupFolio { get; set; }
        /// <summary>
        /// Non-nullable like the other DateTime fields here, so a missing key leaves
        /// DateTime.MinValue, which looks the same as a real value of that date.
        /// </summary>
        [JsonProperty("CreatedOn")]
        public DateTime CreatedOn { get; set; }
        [JsonProperty("SourceCode")]
        public string SourceCode { get; set; }
        /// <summary>
        /// Bound to the JSON key RoomTypeID, not ProductTypeID. ProductTypeName is bound to
        /// RoomTypeName in the same way, so search by the JSON key when matching payloads.
        /// </summary>
        [JsonProperty("RoomTypeID")]
        public int ProductTypeID { get; set; }
        [JsonProperty("RoomTypeName")]
        public string ProductTypeName { get; set; }
        [JsonProperty("RoomID")]
        public int RoomID { get; set; }
        [JsonProperty("RateID")]
        public int RateID { get; set; }
        [JsonProperty("RateName")]
        public string RateName { get; set; }
        [JsonProperty("ArrivalDate")]
        public DateTime ArrivalDate { get; set; }
        [JsonProperty("DepartureDate")]
        public DateTime DepartureDate { get; set; }
        /// <summary>
        /// Int16 holds only -32768 to 32767, narrower than the int counts in BookingRoomModel.
        /// Copying those counts here needs an explicit cast, and that cast can overflow.
        /// </summary>
        [JsonProperty("Adults")]
        public Int16 Adults { get; set; }
        [JsonProperty("Child1")]
        public Int16 Child1 { get; set; }
        [JsonProperty("Child2")]
        public Int16 Child2 { get; set; }
        [JsonProperty("Child3")]
        public Int16 Child3 { get; set; }
        /// <summary>
        /// The money fields are decimal while TaxPerc and LevyPerc are float, so combining them,
        /// for example AccommodationTotal * (decimal)TaxPerc, needs a cast. Nothing here checks
        /// that TaxAmount matches the percentage.
        /// </summary>
        [JsonProperty("AccommodationTotal")]
        public decimal AccommodationTotal { get; set; }
        [JsonProperty("DiscountAmount")]
        public decimal DiscountAmount { get; set; }
        [JsonProperty("DepositTotal")]
        public decimal DepositTotal { get; set; }
        [JsonProperty("TaxAmount")]
        public decimal TaxAmount { get; set; }
        [JsonProperty("TaxPerc")]
        public float TaxPerc { get; set; }
        [JsonProperty("LevyAmount")]
        public decimal LevyAmount { get; set; }
        [JsonProperty("LevyPerc")]
        public float LevyPerc { get; set; }
        /// <summary>
        /// A missing key leaves each of these flags false.
        /// </summary>
        [JsonProperty("ChargeOnAccomTotal")]
        public bool ChargeOnAccomTotal { get; set; }
        [JsonProperty("ChargeMasterRoom")]
        public bool ChargeMasterRoom { get; set; }
        [JsonProperty("NoShow")]
        public bool NoShow { get; set; }
        [JsonProperty("BookedByName")]
        public string BookedByName { get; set; }
        [JsonProperty("BookedByTell")]
        public string BookedByTell { get; set; }
        [JsonProperty("BookedByContactPerson")]
        public string BookedByContactPerson { get; set; }
        [JsonProperty("PayByID")]
        public int PayByID { get; set; }
        [JsonProperty("PayByName")]
        public string PayByName { get; set; }
        [JsonProperty("PayByChannel")]
        public bool PayByChannel { get; set; }
        [JsonProperty("ReservationText1")]
        public string ReservationText1 { get; set; }
        [JsonProperty("ReservationText2")]
        public string ReservationText2 { get; set; }
        [JsonProperty("ReservationText3")]
        public string ReservationText3 { get; set; }
        [JsonProperty("ReservationText4")]
        public string ReservationText4 { get; set; }
        [JsonProperty("Remarks")]
        public string Remarks { get; set; }
        /// <summary>
        /// Null when the key is absent, while an empty JSON array gives an empty list, so callers
        /// have to handle both cases.
        /// </summary>
        [JsonProperty("Contacts")]
        public List<OpenAPICRSGuestModel> Contacts { get; set; }
    }

    /// <summary>
    /// One guest on the reservation. ContactID is the guest's own key, separate from the
    /// reservation IDs above, and the identity, passport and user text fields are free strings.
    /// </summary>
    public class OpenAPICRSGuestModel
    {
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }
        [JsonProperty("Title")]
        public string Title { get; set; }
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [JsonProperty("LastName")]
        public string LastName { get; set; }
        [JsonProperty("IdentityNumber")]
        public string IdentityNumber { get; set; }
        [JsonProperty("PassportNumber")]
        public string PassportNumber { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("Cell")]
        public string Cell { get; set; }
        [JsonProperty("TellHome")]
        public string TellHome { get; set; }
        /// <summary>
        /// Non-nullable, so a guest with no birth date in the JSON carries DateTime.MinValue.
        /// </summary>
        [JsonProperty("BirthDate")]
        public DateTime BirthDate { get; set; }
        [JsonProperty("Nationality")]
        public string Nationality { get; set; }
        [JsonProperty("ETA")]
        public string ETA { get; set; }
        [JsonProperty("ModeOfTravel")]
        public string ModeOfTravel { get; set; }
        [JsonProperty("BusinessSource")]
        public string BusinessSource { get; set; }
        [JsonProperty("SpecialRequirements")]
        public string SpecialRequirements { get; set; }
        /// <summary>
        /// Null when the JSON omits Address. This nested type has the same five fields as
        /// VenueAddressModel but is a separate class, so values have to be copied field by field
        /// between them.
        /// </summary>
        [JsonProperty("Address")]
        public OpenAPICRSAddressModel Address { get; set; }
        [JsonProperty("UserText1")]
        public string UserText1 { get; set; }
        [JsonProperty("UserText2")]
        public string UserText2 { get; set; }
    }

    public class OpenAPICRSAddressModel
    {
        [JsonProperty("Address")]
        public string Address { get; set; }
        [JsonProperty("Code")]
        public string Code { get; set; }
        [JsonProperty("City")]
        public string City { get; set; }
        [JsonProperty("Province")]
        public string Province { get; set; }
        [JsonProperty("Country")]
        public string Country { get; set; }
    }
}
