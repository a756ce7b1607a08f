/*
 * Declares plain data classes that Newtonsoft.Json reads from and writes to JSON, covering
 * contacts, agent rate names, monthly rate tables, bills, reservations, availability and a booking
 * request with its rooms. Each property carries a JsonProperty attribute whose name equals the
 * property name, so the JSON keys stay fixed even if a property is renamed in C#. Classes nest by
 * holding lists or single instances of one another: a month rate holds rate rows, and a booking
 * request holds rooms that hold guest details. No class has logic, validation or constructors, so
 * absent keys leave reference properties null, numbers zero, booleans false and dates at
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Contact record with an integer ID and four string fields. It has the same properties and
    /// JSON names as OpenAPIWebGuestInfoModel, so one payload deserializes into either class. It is
    /// the element type of OpenAPIResArrivalModel.Guests.
    /// </summary>
    public class OpenAPIResContactModel
    {
        /// <summary>
        /// A missing key leaves 0 here. Under default serializer settings, a JSON null for this key
        /// fails conversion to int.
        /// </summary>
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
    /// <summary>
    /// Element type of OpenAPIWebQuickInfoResModel.Guests. It mirrors OpenAPIResContactModel field
    /// for field.
    /// </summary>
    public class OpenAPIWebGuestInfoModel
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
    /// <summary>
    /// Pairs an account with a list of rate names. AgentRates stays null rather than empty when the
    /// key is absent, so iterating it without a null check can throw.
    /// </summary>
    public class OpenAPIAccountRatesModel
    {
        [JsonProperty("AccountID")]
        public int AccountID { get; set; }
        [JsonProperty("AgentRates")]
        public List<OpenAPIRateNameModel> AgentRates { get; set; }
    }
    /// <summary>
    /// The attribute values keep the m prefix exactly as the property names do, so the prefix is
    /// part of the wire format. Changing an attribute value would stop that key from binding.
    /// </summary>
    public class OpenAPIRateNameModel
    {
        [JsonProperty("mAccountID")]
        public int mAccountID { get; set; }
        [JsonProperty("mRateNameID")]
        public int mRateNameID { get; set; }
        /// <summary>
        /// Nothing here limits how many entries in one AgentRates list have this flag set to true.
        /// </summary>
        [JsonProperty("mIsDefaultRate")]
        public bool mIsDefaultRate { get; set; }
        [JsonProperty("mName")]
        public string mName { get; set; }
        /// <summary>
        /// This is a double, unlike the decimal money fields elsewhere, so a value such as 0.1 is
        /// held as a binary approximation.
        /// </summary>
        [JsonProperty("mCommission")]
        public double mCommission { get; set; }

    }
    /// <summary>
    /// Wrapper whose only content is the mRateVals list, so the JSON shape is an object holding one
    /// array, not a bare array.
    /// </summary>
    public class OpenAPIMonthRateModel
    {
        [JsonProperty("mRateVals")]
        public List<OpenAPIRateModel> mRateVals { get; set; }
    }
    /// <summary>
    /// One rate row for a product, venue, month and year. Occupancy prices are lists of decimals
    /// rather than single values. Nothing in this class ties the length of any list to another or
    /// to mQuantity, so code that indexes several lists in step must check each length itself.
    /// </summary>
    public class OpenAPIRateModel
    {
        [JsonProperty("mMonthRateID")]
        public int mMonthRateID { get; set; }
        [JsonProperty("mProductID")]
        public int mProductID { get; set; }
        [JsonProperty("mProductTypeID")]
        public int mProductTypeID { get; set; }
        [JsonProperty("mVenueID")]
        public int mVenueID { get; set; }
        /// <summary>
        /// mMonth and mYear are plain ints with no range check, so a month of 0 or 13 deserializes
        /// without error.
        /// </summary>
        [JsonProperty("mMonth")]
        public int mMonth { get; set; }
        [JsonProperty("mYear")]
        public int mYear { get; set; }
        /// <summary>
        /// This is an int here, while OpenAPIRateValuesModel carries RateType as a string, so
        /// moving data between the two classes needs an explicit mapping.
        /// </summary>
        [JsonProperty("mRateType")]
        public int mRateType { get; set; }
        [JsonProperty("mRateNameID")]
        public int mRateNameID { get; set; }
        [JsonProperty("mIsActive")]
        public bool mIsActive { get; set; }
        [JsonProperty("mIsPackage")]
        public bool mIsPackage { get; set; }
        [JsonProperty("mChargeExtrasOn")]
        public List<int> mChargeExtrasOn { get; set; }


        [JsonProperty("mInvoiceDescription")]
        public string mInvoiceDescription { get; set; }
        [JsonProperty("mQuantity")]
        public List<int> mQuantity { get; set; }

        /// <summary>
        /// mAdult1 through mAdult8 are separate keys, and mAdult9p ends the series. Changing the
        /// adult occupancy range therefore means adding or removing properties, not list entries.
        /// </summary>
        [JsonProperty("mAdult1")]
        public List<decimal> mAdult1 { get; set; }
        [JsonProperty("mAdult2")]
        public List<decimal> mAdult2 { get; set; }
        [JsonProperty("mAdult3")]
        public List<decimal> mAdult3 { get; set; }
        [JsonProperty("mAdult4")]
        public List<decimal> mAdult4 { get; set; }
        [JsonProperty("mAdult5")]
        public List<decimal> mAdult5 { get; set; }
        [JsonProperty("mAdult6")]
        public List<decimal> mAdult6 { get; set; }
        [JsonProperty("mAdult7")]
        public List<decimal> mAdult7 { get; set; }
        [JsonProperty("mAdult8")]
        public List<decimal> mAdult8 { get; set; }
        [JsonProperty("mAdult9p")]
        public List<decimal> mAdult9p { get; set; }
        [JsonProperty("mChild1")]
        public List<decimal> mChild1 { get; set; }
        [JsonProperty("mChild2")]
        public List<decimal> mChild2 { get; set; }
        [JsonProperty("mChild3")]
        public List<decimal> mChild3 { get; set; }
        [JsonProperty("mUnit")]
        public List<decimal> mUnit { get; set; }

        /// <summary>
        /// The pp-suffixed lists form a second set, one adult list and three child lists, apart
        /// from the numbered set above. Both sets deserialize independently and may both be present
        /// at once.
        /// </summary>
        [JsonProperty("mAdultpp")]
        public List<decimal> mAdultpp { get; set; }
        [JsonProperty("mChild1pp")]
        public List<decimal> mChild1pp { get; set; }
        [JsonProperty("mChild2pp")]
        public List<decimal> mChild2pp { get; set; }
        [JsonProperty("mChild3pp")]
        public List<decimal> mChild3pp { get; set; }
    }
    /// <summary>
    /// Rate values for one rate name, room type, month and year, with prices as decimal arrays.
    /// Unlike OpenAPIRateModel, it has no Adult1 or Adult2 keys and starts the adult series with
    /// Single and Sharing, then Adult3 upward. Its RateType is a string rather than an int.
    /// </summary>
    public class OpenAPIRateValuesModel
    {
        [JsonProperty("RateNameID")]
        public int RateNameID { get; set; }
        [JsonProperty("MonthRateID")]
        public int MonthRateID { get; set; }
        [JsonProperty("RateName")]
        public string RateName { get; set; }
        [JsonProperty("RoomTypeName")]
        public string RoomTypeName { get; set; }
        [JsonProperty("RoomTypeID")]
        public int RoomTypeID { get; set; }
        [JsonProperty("Month")]
        public int Month { get; set; }
        [JsonProperty("Year")]
        public int Year { get; set; }
        [JsonProperty("RateType")]
        public string RateType { get; set; }
        /// <summary>
        /// These are arrays rather than lists. They deserialize the same way from JSON arrays, but
        /// code holding an instance cannot grow them in place.
        /// </summary>
        [JsonProperty("Single")]
        public decimal[] Single { get; set; }
        [JsonProperty("Sharing")]
        public decimal[] Sharing { get; set; }
        [JsonProperty("Adult3")]
        public decimal[] Adult3 { get; set; }
        [JsonProperty("Adult4")]
        public decimal[] Adult4 { get; set; }
        [JsonProperty("Adult5")]
        public decimal[] Adult5 { get; set; }
        [JsonProperty("Adult6")]
        public decimal[] Adult6 { get; set; }
        [JsonProperty("Adult7")]
        public decimal[] Adult7 { get; set; }
        [JsonProperty("Adult8")]
        public decimal[] Adult8 { get; set; }
        [JsonProperty("Adult9p")]
        public decimal[] Adult9p { get; set; }
        [JsonProperty("Child1")]
        public decimal[] Child1 { get; set; }
        [JsonProperty("Child2")]
        public decimal[] Child2 { get; set; }
        [JsonProperty("Child3")]
        public decimal[] Child3 { get; set; }
        [JsonProperty("Unit")]
        public decimal[] Unit { get; set; }
        [JsonProperty("Adultpp")]
        public decimal[] Adultpp { get; set; }
        [JsonProperty("Child1pp")]
        public decimal[] Child1pp { get; set; }
        [JsonProperty("Child2pp")]
        public decimal[] Child2pp { get; set; }
        [JsonProperty("Child3pp")]
        public decimal[] Child3pp { get; set; }
    }

    /// <summary>
    /// A bill as a list of items plus a Balance value. Nothing here recomputes Balance or checks it
    /// against the sum of the item amounts, so the two can disagree. For example, items of 100 and
    /// -40 with a Balance of 0 deserialize without complaint.
    /// </summary>
    public class OpenAPIBillModel
    {
        [JsonProperty("Items")]
        public List<OpenAPIBillItemModel> Items { get; set; }
        [JsonProperty("Balance")]
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// One bill line. Amount is decimal, so sums of values like 0.10 stay exact.
    /// </summary>
    public class OpenAPIBillItemModel
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("Comments")]
        public string Comments { get; set; }
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        /// <summary>
        /// This date is non-nullable, so a missing key gives DateTime.MinValue rather than null.
        /// Test for that value before treating it as a real date.
        /// </summary>
        [JsonProperty("DateEffective")]
        public DateTime DateEffective { get; set; }
    }
    /// <summary>
    /// A reservation record holding guest counts, dates, totals, and the IDs and names of linked
    /// parties. Several parties appear as an int ID next to a string name, and nothing here keeps
    /// each pair in agreement.
    /// </summary>
    public class OpenAPIPMSResModel
    {
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("WebResNumber")]
        public string WebResNumber { get; set; }
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("ChannelID")]
        public int ChannelID { get; set; }
        [JsonProperty("ReservationStatusID")]
        public int ReservationStatusID { get; set; }
        [JsonProperty("Contacts")]
        public List<OpenAPIPMSGuestModel> Contacts { get; set; }
        /// <summary>
        /// The guest counts are short, so a JSON number above 32767 cannot be held and
        /// deserialization of it fails.
        /// </summary>
        [JsonProperty("Adults")]
        public short Adults { get; set; }
        [JsonProperty("Child1")]
        public short Child1 { get; set; }
        [JsonProperty("Child2")]
        public short Child2 { get; set; }
        [JsonProperty("Child3")]
        public short Child3 { get; set; }
        [JsonProperty("DateCreated")]
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// DateArrival and DateDeparture are independent. No check requires departure to come after
        /// arrival, so a day count computed as DateDeparture minus DateArrival can be zero or
        /// negative.
        /// </summary>
        [JsonProperty("DateArrival")]
        public DateTime DateArrival { get; set; }
        [JsonProperty("DateDeparture")]
        public DateTime DateDeparture { get; set; }
        [JsonProperty("AccountID")]
        public int AccountID { get; set; }
        [JsonProperty("AccommodationTotal")]
        public decimal AccommodationTotal { get; set; }
        [JsonProperty("DepositTotal")]
        public decimal DepositTotal { get; set; }
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        [JsonProperty("BookedByContactID")]
        public int BookedByContactID { get; set; }
        [JsonProperty("RateNameID")]
        public int RateNameID { get; set; }
        [JsonProperty("Remarks")]
        public string Remarks { get; set; }
        [JsonProperty("NoShow")]
        public bool NoShow { get; set; }
        [JsonProperty("BookedByID")]
        public int BookedByID { get; set; }
        [JsonProperty("BookedByName")]
        public string BookedByName { get; set; }
        [JsonProperty("UserID")]
        public int UserID { get; set; }
        [JsonProperty("UserName")]
        public string UserName { get; set; }
        [JsonProperty("ReferalID")]
        public int ReferalID { get; set; }
        [JsonProperty("ReferalName")]
        public string ReferalName { get; set; }
        [JsonProperty("ReservationTypeID")]
        public int ReservationTypeID { get; set; }
        [JsonProperty("ReservationType")]
        public string ReservationType { get; set; }
        [JsonProperty("IntTourOperatorID")]
        public int IntTourOperatorID { get; set; }
        [JsonProperty("IntTourOperatorName")]
        public string IntTourOperatorName { get; set; }
        [JsonProperty("ProductDescription")]
        public string ProductDescription { get; set; }
        [JsonProperty("ProductTypeID")]
        public int ProductTypeID { get; set; }
        [JsonProperty("ProductType")]
        public string ProductType { get; set; }
        [JsonProperty("ConfGroupName")]
        public string ConfGroupName { get; set; }
        [JsonProperty("DateChanged")]
        public DateTime DateChanged { get; set; }
    }
    
    /// <summary>
    /// Web reservation record. It shares many keys with OpenAPIPMSResModel but differs in others:
    /// CreatedOn instead of DateCreated, plus Row_ReservationID, HotelCode, tax and levy fields,
    /// and four free-text fields. Deserializing one class's JSON into the other fills only the
    /// shared keys; by default, the unmatched keys are ignored and the unmatched properties keep
    /// their defaults.
    /// </summary>
    public class OpenAPIWebReservationModel
    {
        /// <summary>
        /// Row_ReservationID and ReservationID are separate ints, and this class does not relate
        /// them.
        /// </summary>
        [JsonProperty("Row_ReservationID")]
        public int Row_ReservationID { get; set; }
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("WebResNumber")]
        public string WebResNumber { get; set; }
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("ChannelID")]
        public int ChannelID { get; set; }
        [JsonProperty("HotelCode")]
        public string HotelCode { get; set; }
        [JsonProperty("ReservationStatusID")]
        public int ReservationStatusID { get; set; }
        [JsonProperty("Contacts")]
        public List<OpenAPIWebGuestModel> Contacts { get; set; }
        [JsonProperty("Adults")]
        public short Adults { get; set; }
        [JsonProperty("Child1")]
        public short Child1 { get; set; }
        [JsonProperty("Child2")]
        public short Child2 { get; set; }
        [JsonProperty("Child3")]
        public short Child3 { get; set; }
        [JsonProperty("CreatedOn")]
        public DateTime CreatedOn { get; set; }
        [JsonProperty("DateArrival")]
        public DateTime DateArrival { get; set; }
        [JsonProperty("DateDeparture")]
        public DateTime DateDeparture { get; set; }
        [JsonProperty("SourceCode")]
        public string SourceCode { get; set; }
        [JsonProperty("AccountID")]
        public int AccountID { get; set; }
        [JsonProperty("AccommodationTotal")]
        public decimal AccommodationTotal { get; set; }
        [JsonProperty("DepositTotal")]
        public decimal DepositTotal { get; set; }
        /// <summary>
        /// The amounts are decimal while the percentages are float. Nothing here computes an amount
        /// from a percentage, so each stored pair holds whatever the JSON sent and may not match.
        /// </summary>
        [JsonProperty("TaxAmount")]
        public decimal TaxAmount { get; set; }
        [JsonProperty("LevyAmount")]
        public decimal LevyAmount { get; set; }
        [JsonProperty("TaxPerc")]
        public float TaxPerc { get; set; }
        [JsonProperty("LevyPerc")]
        public float LevyPerc { get; set; }
        [JsonProperty("ReservationText1")]
        public string ReservationText1 { get; set; }
        [JsonProperty("ReservationText2")]
        public string ReservationText2 { get; set; }
        [JsonProperty("ReservationText3")]
        public string ReservationText3 { get; set; }
        [JsonProperty("ReservationText4")]
        public string ReservationText4 { get; set; }
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        [JsonProperty("ProductTypeID")]
        public int ProductTypeID { get; set; }
        [JsonProperty("ProductTypeName")]
        public string ProductTypeName { get; set; }
        [JsonProperty("GroupFolio")]
        public int GroupFolio { get; set; }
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
        [JsonProperty("RateNameID")]
        public int RateNameID { get; set; }
        [JsonProperty("RateName")]
        public string RateName { get; set; }
        [JsonProperty("Remarks")]
        public string Remarks { get; set; }
        [JsonProperty("NoShow")]
        public bool NoShow { get; set; }
        /// <summary>
        /// These are plain flags that default to false when their keys are absent.
        /// </summary>
        [JsonProperty("ChargeMasterRoom")]
        public bool ChargeMasterRoom { get; set; }
        [JsonProperty("ChargeOnAccomTotal")]
        public bool ChargeOnAccomTotal { get; set; }
    }

    /// <summary>
    /// Short reservation summary. Guests are OpenAPIWebGuestInfoModel entries, and the room type is
    /// one nested object that stays null when its key is missing.
    /// </summary>
    public class OpenAPIWebQuickInfoResModel
    {
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("Status")]
        public string Status { get; set; }
        [JsonProperty("CheckInDate")]
        public DateTime CheckInDate { get; set; }
        [JsonProperty("CheckOutDate")]
        public DateTime CheckOutDate { get; set; }
        [JsonProperty("CreatedDate")]
        public DateTime CreatedDate { get; set; }
        [JsonProperty("RoomName")]
        public string RoomName { get; set; }
        [JsonProperty("Guests")]
        public List<OpenAPIWebGuestInfoModel> Guests { get; set; }
        [JsonProperty("RoomType")]
        public OpenAPIWebRoomInfoModel RoomType { get; set; }
        [JsonProperty("AgentID")]
        public int AgentID { get; set; }
        [JsonProperty("AgentName")]
        public string AgentName { get; set; }
    }

    /// <summary>
    /// Compact summary holding a folio number and two nested objects. Room and Guest stay null when
    /// their keys are absent.
    /// </summary>
    public class OpenAPIQuickInfoResModel
    {
        [JsonProperty("Folio")]
        public int Folio { get; set; }
        [JsonProperty("Room")]
        public OpenAPIRoomInfoModel Room { get; set; }
        [JsonProperty("Guest")]
        public OpenAPIGuestInfoModel Guest { get; set; }

    }
    
    /// <summary>
    /// Arrival entry. Nights is carried as its own int and is not computed from CheckInDate and
    /// CheckOutDate, so it can differ from their day difference. For example, check-in on the 1st
    /// and check-out on the 4th is a difference of 3 days, yet Nights holds whatever value the JSON
    /// sent.
    /// </summary>
    public class OpenAPIResArrivalModel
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
        public List<OpenAPIResContactModel> Guests { get; set; }
    }

    /// <summary>
    /// Booking request made of reservation-level IDs and amounts plus a list of rooms. ID is a
    /// string here, while reservation IDs in the other classes are ints.
    /// </summary>
    public class OpenAPIPOSTCRSReservationModel
    {
        [JsonProperty("ID")]
        public string ID { get; set; }
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("ChannelID")]
        public int ChannelID { get; set; }
        [JsonProperty("AccountID")]
        public int AccountID { get; set; }
        [JsonProperty("AgentID")]
        public int AgentID { get; set; }
        /// <summary>
        /// Amount and DepositAmount at this level are independent of DepositAmount, DiscountAmount
        /// and AccommodationTotal on each room. Nothing here sums the rooms into these totals.
        /// </summary>
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("DepositAmount")]
        public decimal DepositAmount { get; set; }
        [JsonProperty("BookedByName")]
        public string BookedByName { get; set; }
        [JsonProperty("Rooms")]
        public List<OpenAPIPOSTCRSBookingRoomModel> Rooms { get; set; }
    }
    /// <summary>
    /// Room type description with a MaxPax capacity value and a web description string.
    /// </summary>
    public class OpenAPIRoomTypeModel
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("WebDescription")]
        public string WebDescription { get; set; }
        [JsonProperty("MaxPax")]
        public int MaxPax { get; set; }
        [JsonProperty("RoomTypeID")]
        public int RoomTypeID { get; set; }
    }
    /// <summary>
    /// Availability for one date. Available, OutOfService and Total are separate ints, and nothing
    /// here requires Available plus OutOfService to stay within Total. For example, Total 10,
    /// OutOfService 2 and Available 9 deserializes without error.
    /// </summary>
    public class OpenAPIAvailabilityModel
    {
        [JsonProperty("Date")]
        public DateTime Date { get; set; }
        [JsonProperty("Available")]
        public int Available { get; set; }
        [JsonProperty("MaxPax")]
        public int MaxPax { get; set; }
        [JsonProperty("OutOfService")]
        public int OutOfService { get; set; }
        [JsonProperty("Total")]
        public int Total { get; set; }
    }
    /// <summary>
    /// One room in a booking request. It carries its own VenueID, which is not checked against the
    /// parent request's VenueID.
    /// </summary>
    public class OpenAPIPOSTCRSBookingRoomModel
    {
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("RoomTypeID")]
        public int RoomTypeID { get; set; }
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
        [JsonProperty("AccommodationTotal")]
        public decimal AccommodationTotal { get; set; }
        [JsonProperty("ChargeOnAccomTotal")]
        public bool ChargeOnAccomTotal { get; set; }
        /// <summary>
        /// Guest counts are int here, unlike the short counts on the reservation classes. Copying
        /// into those classes needs an explicit narrowing cast, and values above 32767 do not fit.
        /// </summary>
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
        [JsonProperty("BookedByName")]
        public string BookedByName { get; set; }
        /// <summary>
        /// Stays null when the key is absent, so a room can arrive with no guest details at all.
        /// </summary>
        [JsonProperty("GuestDetails")]
        public List<OpenAPIPOSTCRSGuestDetailModel> GuestDetails { get; set; }
    }
}
