using System;
using Infrastructure.Common.Enums;

// Types that travel 015 Lordalia.Api -> 017 builders -> HTTP -> 018 WEBAPI -> 007 BelraBex, written from
// what 007 fills in and what 015/017/018 read.
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A contact person of an account (GarletorAccount.GetContactDetails): the contact's work details.
    /// </summary>
    public class AccountContactDetails
    {
        public int AccountID { get; set; } = -1;
        public string AccountName { get; set; } = "";
        public int ContactID { get; set; } = -1;
        public string ContactName { get; set; } = "";
        public string ContactEmail { get; set; } = "";
        public string ContactTelNo { get; set; } = "";
        public string ContactMobile { get; set; } = "";
        public string ContactFax { get; set; } = "";
        public string ContactCountry { get; set; } = "";
        public string ContactProv { get; set; } = "";
        public string ContactCity { get; set; } = "";
        public string ContactAddress { get; set; } = "";
        public string ContactCode { get; set; } = "";
    }

    /// <summary>
    /// A room (or conference venue) free for a period (SdhReservation.GetAvailableProducts).
    /// </summary>
    public class AvailableProductsStruct
    {
        public int ProductID { get; set; } = -1;
        public string ProductName { get; set; } = "";
        public string ProductDescription { get; set; } = "";
        public int ProductTypeID { get; set; } = -1;
        public string ProductTypeName { get; set; } = "";
        public bool Is24Hours { get; set; }
    }

    /// <summary>
    /// A room a reservation can be split to (SplitReservation.GetSplitRoomsList / Split).
    /// </summary>
    public class ResSplitRoomItem
    {
        public bool Selected { get; set; }
        public int ProductID { get; set; } = -1;
        public string ProductTypeName { get; set; } = "";
        public string ProductName { get; set; } = "";
        public string ProductDescription { get; set; } = "";
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
    }

    /// <summary>
    /// A guest of a group reservation that can be sent a pre check-in link (SdhGroupReservation).
    /// </summary>
    public class GroupPreCheckInGuest
    {
        public string RoomName { get; set; } = "";
        public string RoomType { get; set; } = "";
        public DateTime ArrivalDate { get; set; }
        public int ContactID { get; set; } = -1;
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string TelNumberCell { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public int Nights { get; set; }
        public int ReservationID { get; set; } = -1;
        public int Adults { get; set; }
        public int Child1 { get; set; }
        public int Child2 { get; set; }
        public int Child3 { get; set; }
    }

    /// <summary>
    /// Which pre check-in links to send to a guest of a group (SelfService.SendGroupCheckInLinks).
    /// </summary>
    public class GroupPreCheckInSendDto
    {
        public int ContactID { get; set; } = -1;
        public int ReservationID { get; set; } = -1;
        public bool SendEmail { get; set; }
        public bool SendSMS { get; set; }
        public bool SendWhatsApp { get; set; }
    }

    /// <summary>
    /// What became of the pre check-in links sent to a guest (SelfService.SendGroupCheckInLinks).
    /// </summary>
    public class GroupPreCheckInSendStatusDto
    {
        public int ContactID { get; set; } = -1;
        public GroupPreCheckInSendStatus EmailStatus { get; set; }
        public GroupPreCheckInSendStatus SMSStatus { get; set; }
        public GroupPreCheckInSendStatus WhatsAppStatus { get; set; }
    }

    /// <summary>
    /// A group guest's details as changed on the pre check-in page (SelfService.SaveGroupPreCheckInGuestAsync).
    /// </summary>
    public class GroupPreCheckInContactUpdateDto
    {
        public int ContactID { get; set; } = -1;
        public int ReservationID { get; set; } = -1;
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public string ContactNumber { get; set; } = "";
    }

    /// <summary>
    /// The values of the pre check-in WhatsApp message (GuestOnlineAccount.SendPreCheckInWhatsApp).
    /// </summary>
    public class WhatsAppPreCheckInVariables
    {
        public string Name { get; set; } = "";
        public string VenueName { get; set; } = "";
        public string Text { get; set; } = "";
        public string Email { get; set; } = "";
        public string Tel { get; set; } = "";
        public string Website { get; set; } = "";
        public string ToCell { get; set; } = "";
        public int ReservationID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
    }

    /// <summary>
    /// A time zone of the server (id and display name), as UtilsWebserviceBuilder.All lists them.
    /// </summary>
    public class TimeZoneStruct
    {
        public string ID { get; set; } = "";
        public string DisplayName { get; set; } = "";
    }

    /// <summary>
    /// An uploaded file as the builders forward it to the venue server (the IFormFile's name, type and bytes).
    /// </summary>
    public class PostedFile
    {
        public int ContentLength { get; set; }
        public string ContentType { get; set; } = "";
        public string FileName { get; set; } = "";
        public byte[] Data { get; set; }
    }
}

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation of the dashboard's reservations breakdown (Dashboard.GetReservationsBreakdownData).
    /// </summary>
    public class ReservationsBreakdownModel
    {
        public int ReservationID { get; set; } = -1;
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public string ContactNumber { get; set; } = "";
        public string BookedBy { get; set; } = "";
        public string GroupName { get; set; } = "";
        public short Adults { get; set; }
        public short Children { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public short NoOfDays { get; set; }
        public decimal TotalCharges { get; set; }
    }
}

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// A reservation status as the open API lists them (SdlReservationStatus: id, code, description).
    /// </summary>
    public class OpenAPIReservationStatusModel
    {
        public int ReservationStatusID { get; set; }
        public string Code { get; set; } = "";
        public string Description { get; set; } = "";
    }
}

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The outcome of charging a conference automatically (SdhConferenceReservation.AutoChargeConference):
    /// whether it went through, the messages, and the conference's own transactions.
    /// </summary>
    public class ConferenceTransactionsResponseStruct
    {
        public bool Result { get; set; }
        public System.Collections.Generic.List<string> Messages { get; set; } = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel> Transactions { get; set; } = new System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel>();
    }
}
