/*
 * Holds the JSON shapes for report data: numbered dates, transaction lines, bookings with their
 * guests, and a client account statement. Several classes come in two versions. The V2 shapes use
 * different key names for the same facts, such as ContactID in place of GuestID, or ArrivalDate
 * and DepartureDate in place of CheckInDate and CheckOutDate. The account types are structs, so
 * copies of them share only their reference-typed members, such as the Transactions list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using static Infrastructure.Common.IntegrationsAPI.StructsCollection;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    

    /// <summary>
    /// Pairs a number with a date. Both are value types, so a missing key yields 0 or
    /// DateTime.MinValue rather than null.
    /// </summary>
    public class DayEndModel
    {
        [JsonProperty("No")]
        public int No { get; set; }
        [JsonProperty("Date")]
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// One transaction line carrying its venue, reservation and guest ids, its currency and its
    /// amounts. The guest is held both as the int GuestID and as the string GuestyID.
    /// </summary>
    public class DayEndTransactionModel
    {
        [JsonProperty("TransactionID")]
        public int TransactionID { get; set; }
        [JsonProperty("Created")]
        public DateTime Created { get; set; }
        [JsonProperty("Code")]
        public string Code { get; set; }
        [JsonProperty("Effective")]
        public DateTime Effective { get; set; }
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("GuestID")]
        public int GuestID { get; set; }
        [JsonProperty("Currency")]
        public string Currency { get; set; }
        /// <summary>
        /// AmountExcl, Tax and Amount are stored separately. No code here adds Tax to AmountExcl,
        /// so any mismatch from the sender passes through unchanged.
        /// </summary>
        [JsonProperty("AmountExcl")]
        public decimal AmountExcl { get; set; }
        [JsonProperty("Tax")]
        public decimal Tax { get; set; }
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("PaymentType")]
        public string PaymentType { get; set; }
        [JsonProperty("TransactionType")]
        public string TransactionType { get; set; }
        [JsonProperty("GuestyID")]
        public string GuestyID { get; set; }
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }
    }

    /// <summary>
    /// Has the same keys as DayEndTransactionModel except that ContactID replaces GuestID. Json.NET
    /// ignores unknown keys by default, so reading a V1 payload into this type leaves ContactID at
    /// 0 without an error.
    /// </summary>
    public class DayEndTransactionModelV2
    {
        [JsonProperty("TransactionID")]
        public int TransactionID { get; set; }
        [JsonProperty("Created")]
        public DateTime Created { get; set; }
        [JsonProperty("Code")]
        public string Code { get; set; }
        [JsonProperty("Effective")]
        public DateTime Effective { get; set; }
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }
        [JsonProperty("Currency")]
        public string Currency { get; set; }
        [JsonProperty("AmountExcl")]
        public decimal AmountExcl { get; set; }
        [JsonProperty("Tax")]
        public decimal Tax { get; set; }
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("PaymentType")]
        public string PaymentType { get; set; }
        [JsonProperty("TransactionType")]
        public string TransactionType { get; set; }
        [JsonProperty("GuestyID")]
        public string GuestyID { get; set; }
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }
    }

    /// <summary>
    /// A booking with its dates, source, night count, guests, room type and total.
    /// </summary>
    public class ExperienceBookingModel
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
        /// <summary>
        /// The C# name Departure maps to the JSON key CheckOutDate. Renaming the property keeps the
        /// wire format, but changing the attribute breaks it.
        /// </summary>
        [JsonProperty("CheckOutDate")]
        public DateTime Departure { get; set; }
        [JsonProperty("CreatedDate")]
        public DateTime CreatedDate { get; set; }
        [JsonProperty("Source")]
        public string Source { get; set; }
        /// <summary>
        /// Nights is read as sent and is not derived from CheckInDate and Departure.
        /// </summary>
        [JsonProperty("Nights")]
        public int Nights { get; set; }
        /// <summary>
        /// Null when the Guests key is absent, because no list is created by default.
        /// </summary>
        [JsonProperty("Guests")]
        public List<ExperienceContactModel> Guests { get; set; }
        [JsonProperty("RoomType")]
        public RoomTypeClass RoomType { get; set; }
        [JsonProperty("Total")]
        public decimal Total { get; set; }
    }

    /// <summary>
    /// Differs from ExperienceBookingModel in its keys: RoomID for ProductID, ArrivalDate and
    /// DepartureDate for CheckInDate and CheckOutDate, and V2 contacts in Guests. A payload must be
    /// read into the version whose keys it uses, or those fields stay at their defaults.
    /// </summary>
    public class ExperienceBookingModelV2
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
        [JsonProperty("CreatedDate")]
        public DateTime CreatedDate { get; set; }
        [JsonProperty("Source")]
        public string Source { get; set; }
        [JsonProperty("Nights")]
        public int Nights { get; set; }
        [JsonProperty("Guests")]
        public List<ExperienceContactModelV2> Guests { get; set; }
        [JsonProperty("RoomType")]
        public RoomTypeClass RoomType { get; set; }
        [JsonProperty("Total")]
        public decimal Total { get; set; }
    }

    /// <summary>
    /// A guest contact identified by the JSON key ID. Its V2 counterpart uses ContactID instead.
    /// </summary>
    public class ExperienceContactModel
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
        [JsonProperty("Country")]
        public string Country { get; set; }
        /// <summary>
        /// DateTime is not nullable, so a JSON null here makes Json.NET fail the whole read, and an
        /// absent key gives DateTime.MinValue.
        /// </summary>
        [JsonProperty("BirthDate")]
        public DateTime BirthDate { get; set; }
    }

    public class ExperienceContactModelV2
    {
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("Firstname")]
        public string Firstname { get; set; }
        [JsonProperty("Lastname")]
        public string Lastname { get; set; }
        [JsonProperty("Phone")]
        public string Phone { get; set; }
        [JsonProperty("Country")]
        public string Country { get; set; }
        [JsonProperty("BirthDate")]
        public DateTime BirthDate { get; set; }
    }

    /// <summary>
    /// An account statement for one client at one venue, held as a struct. Assigning it copies the
    /// value fields and the nested Client and Reservation structs, but both copies point to the
    /// same Transactions list.
    /// </summary>
    public struct ClientAccount
    {
        [JsonProperty("VenueID")]
        public int VenueID { get; set; }
        [JsonProperty("VenueName")]
        public string VenueName { get; set; }
        [JsonProperty("CurrencySymbol")]
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// Because Client is a struct returned by a property, account.Client.Name = x does not
        /// compile. A whole new ClientInfo must be assigned instead.
        /// </summary>
        [JsonProperty("Client")]
        public ClientInfo Client { get; set; }
        [JsonProperty("Reservation")]
        public ReservationInfo Reservation { get; set; }
        [JsonProperty("Transactions")]
        public List<AccountTransaction> Transactions { get; set; }
        /// <summary>
        /// AccountBalance is read as sent. Nothing here totals Transactions to produce it.
        /// </summary>
        [JsonProperty("AccountBalance")]
        public decimal AccountBalance { get; set; }
    }

    public struct ClientInfo
    {
        [JsonProperty("Title")]
        public string Title { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }
    }

    /// <summary>
    /// Reservation details for a statement. Nights is stored apart from the two dates, and in
    /// default(ReservationInfo) IsCheckedOut is false and the counts are 0.
    /// </summary>
    public struct ReservationInfo
    {
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("DateArrival")]
        public DateTime DateArrival { get; set; }
        [JsonProperty("DateDeparture")]
        public DateTime DateDeparture { get; set; }
        [JsonProperty("Nights")]
        public int Nights { get; set; }
        [JsonProperty("RoomCode")]
        public string RoomCode { get; set; }
        [JsonProperty("RoomDescription")]
        public string RoomDescription { get; set; }
        [JsonProperty("Adults")]
        public int Adults { get; set; }
        [JsonProperty("Children")]
        public int Children { get; set; }
        [JsonProperty("IsCheckedOut")]
        public bool IsCheckedOut { get; set; }
    }

    /// <summary>
    /// One charge or payment line. Unset ids read as 0. Nothing here shows whether Amount is per
    /// unit or already multiplied by Quantity.
    /// </summary>
    public struct AccountTransaction
    {
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        [JsonProperty("LevyID")]
        public int LevyID { get; set; }
        [JsonProperty("PaymentTypeID")]
        public int PaymentTypeID { get; set; }
        [JsonProperty("ExpenseTypeID")]
        public int ExpenseTypeID { get; set; }
        [JsonProperty("Quantity")]
        public int Quantity { get; set; }
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("Description")]
        public string Description { get; set; }
    }
}
