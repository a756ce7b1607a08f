/*
 * Describes one automated correspondence rule. The rule says when to send (a day count plus
 * Choice1 to Choice6), what to send (an HTML document ID or SMS text), through which channels
 * (SMS, email, WhatsApp) and to whom (SendTo). Nested enums hold the values the rule's int fields
 * are compared against. Nested structs carry the recipient details for each channel. Eight
 * MultiSelectionStruct properties filter which reservations, companies, payment, expense and
 * refund types, products and rate names qualify.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public partial class AutomateWebCorrespondenceModel
    {
        /// <summary>
        /// As a struct, this is copied on assignment, and its default has ContactID 0 with null
        /// strings.
        /// </summary>
        public struct SMSStruct
        {
            public int ContactID { get; set; }
            public string Cell { get; set; }
            public string Contact { get; set; }
        }
        /// <summary>
        /// The struct is copied by value, but its two lists are references, so copies share them.
        /// In a default instance both lists are null.
        /// </summary>
        public struct EmailStruct
        {
            public List<string> Emails { get; set; }
            public List<string> Contacts { get; set; }
        }
        public struct AutomatedWhatsAppStruct
        {
            public string Fullname { get; set; }
            public string Cell { get; set; }
        }

        /// <summary>
        /// Upper-case members are aliases that share a value with their mixed-case twins, so
        /// Created and CREATED compare equal. Enum.ToString on such a value may return either name.
        /// </summary>
        public enum TypeEnum
        {
            Created = 1,
            Cancelled = 2,
            NoShow = 3,
            CREATED = Created,
            CANCELLED = Cancelled,
            NOSHOW = NoShow,
        }

        public enum Choice1Enum
        {
            Before = 1,
            After = 2
        }

        /// <summary>
        /// ArrivalDate and DepartureDate alias DateArrival (2) and DateDeparture (3).
        /// </summary>
        public enum Choice2Enum
        {
            DateCreated = 1,
            DateArrival = 2,
            DateDeparture = 3,
            ArrivalDate = DateArrival,
            DepartureDate = DateDeparture,
        }

        public enum Choice3Enum
        {
            All = 0,
            BookedBy = 1,
            PayBy = 2,
            PaymentResponsibility = PayBy,
        }
        public enum Choice4Enum
        {
            All = 0,
            Guest = 1,
            Company = 2,
            /// <summary>
            /// None has the same value as All (0), so the two cannot be told apart once stored.
            /// </summary>
            None = All,
            Direct = 3,
            OTA = 4,
        }
        public enum Choice5Enum
        {
            All = 0,
            BookedBy = 1,
            PayBy = 2,
            PaymentResponsibility = PayBy,
        }
        public enum Choice6Enum
        {
            All = 0,
            Guest = 1,
            Company = 2,
            None = All,
            Direct = 3,
            OTA = 4,
        }
        public enum AutoSendEnum
        {
            Accomodation = 1,
            Conference = 2,
            Both = 3
        }
        public enum SendToEnum
        {
            Guest = 0,
            BookedBy = 1,
            PayBy = 2,
            GUEST = Guest,
            BOOKEDBY = BookedBy,
            PAYMENTRESPONSIBILITY = PayBy,
        }

        public enum ActivityType
        {
            Email = 0,
            SMS = 1,
            EMAIL = Email,
        }

        /// <summary>
        /// This is declared as a class, so each property below that uses it holds its own instance,
        /// and changing one filter's IDs leaves the others alone. IDs are kept as strings.
        /// </summary>
        public class MultiSelectionStruct
        {
            public bool AllSelected { get; set; }
            public List<string> IDs { get; set; } = new List<string>();
        }
        
        public int AutomateID { get; set; } = -1;
        public int OptionID { get; set; } = -1;
        public int HTMLDocID { get; set; } = -1;
        public int Days { get; set; }
        /// <summary>
        /// Choice1 to Choice6, Type, AutoSendFor and SendTo are plain ints. Casting one of them to
        /// an enum above accepts any number, because C# enum casts do no range check.
        /// </summary>
        public int Choice1 { get; set; }
        public int Choice2 { get; set; }
        public int Choice3 { get; set; }
        public int Choice4 { get; set; }
        public int Choice5 { get; set; }
        public int Choice6 { get; set; }
        public int Type { get; set; }
        public bool SendSMS { get; set; }
        public bool SendEmail { get; set; }
        public bool SendWhatsApp { get; set; }
        public int AutomatedType { get; set; }
        public int AutoSendFor { get; set; }
        public int SendTo { get; set; }
        public bool IsDeposit { get; set; }
        public bool Saved { get; set; }
        /// <summary>
        /// Each of the eight filters gets a fresh empty instance, so none of them is null on a new
        /// model.
        /// </summary>
        public MultiSelectionStruct ReservationStatus1IDs { get; set; } = new MultiSelectionStruct();
        public MultiSelectionStruct ReservationStatus2IDs { get; set; } = new MultiSelectionStruct();
        public MultiSelectionStruct ExludeCompaniesIDs { get; set; } = new MultiSelectionStruct();
        public MultiSelectionStruct PaymentTypeIDs { get; set; } = new MultiSelectionStruct();
        public MultiSelectionStruct ExpenseTypeIDs { get; set; } = new MultiSelectionStruct();
        public MultiSelectionStruct RefundTypeIDs { get; set; } = new MultiSelectionStruct();
        public MultiSelectionStruct ProductIDs { get; set; } = new MultiSelectionStruct();
        public MultiSelectionStruct RateNames { get; set; } = new MultiSelectionStruct();
        public string SMSMessage { get; set; } = "";
        public string EntryDisplayText { get; set; } = "";
    }
}
