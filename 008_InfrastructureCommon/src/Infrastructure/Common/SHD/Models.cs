/*
 * Defines plain data shapes for clients, contacts, users, support areas, income splits, SMS
 * records, banking settings and banking transactions. Each is nested inside the Models class, so
 * it is referenced as Models.Name. None of the types has methods. The only logic is in property
 * initializers, which set construction-time timestamps, empty-string and -1 defaults, and a few
 * non-null defaults on nullable properties. Some types hold references to others, as when
 * ClientContactModel and GetSerialParams wrap a Client with a list. Classes and structs are mixed,
 * so some are shared by reference when assigned and others are copied field by field.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.SHD
{
    /// <summary>
    /// Serves only as a container for the nested types and has no members of its own; because it is
    /// a non-static class it can still be instantiated, but such an instance holds nothing.
    /// </summary>
    public class Models
    {
        public class Smss
        {
            public int Smsid { get; set; }
            public int ClientId { get; set; }
            public string Smsdata { get; set; }
            public string Name { get; set; }
            public string TelNumber { get; set; }
            public string Sid { get; set; }
            public int CommunicationType { get; set; }
            /// <summary>
            /// Each of these three timestamps is set from DateTime.Now separately when the object
            /// is built, so the values are local time and may differ by a few ticks. They are
            /// non-null on a new instance even though the type allows null. When incoming data
            /// omits a field, that field keeps the construction time rather than becoming null.
            /// </summary>
            public DateTime? DateCreated { get; set; } = DateTime.Now;
            public DateTime? DateSend { get; set; } = DateTime.Now;
            public DateTime? DateSaved { get; set; } = DateTime.Now;
        }

        /// <summary>
        /// Holds two parallel groups of gateway settings, Normal and Moto, each with code,
        /// username, password, product id, currency id and a percentage. Moto has its own user
        /// group, while the top-level UserGroup has no Normal-prefixed counterpart, and
        /// NormalSurchargePerc has no Moto counterpart.
        /// </summary>
        public class BankingDetails
        {
            public bool SMS { get; set; }
            /// <summary>
            /// String properties in this class start as String.Empty, so they read as empty rather
            /// than null unless a caller assigns null explicitly.
            /// </summary>
            public string VenueName { get; set; } = String.Empty;
            public string UserGroup { get; set; } = String.Empty;
            /// <summary>
            /// Float percentages have no initializer and start at 0, so an unset percentage cannot
            /// be told apart from one deliberately set to 0.
            /// </summary>
            public float NormalPerc { get; set; }
            public string RedirectURL { get; set; } = String.Empty;

            public string NormalCode { get; set; } = String.Empty;
            public string NormalUsername { get; set; } = String.Empty;
            public string NormalPassword { get; set; } = String.Empty;
            /// <summary>
            /// Ids start at -1 rather than the int default 0. A check for -1 therefore tells an
            /// unset id apart from one assigned 0; for example, a new instance reports
            /// NormalProductID as -1 until it is set.
            /// </summary>
            public int NormalProductID { get; set; } = -1;
            public int NormalCurrencyID { get; set; } = -1;
            public float NormalSurchargePerc { get; set; }

            public string MotoCode { get; set; } = String.Empty;
            public string MotoUsername { get; set; } = String.Empty;
            public string MotoPassword { get; set; } = String.Empty;
            public int MotoProductID { get; set; } = -1;
            public int MotoCurrencyID { get; set; } = -1;
            public string MotoUserGroup { get; set; } = String.Empty;
            public float MotoPerc { get; set; }
        }

        /// <summary>
        /// As a struct it is copied on assignment, so changing a copy leaves the original
        /// untouched. In default(ClientBackupDetails), FileName is null and the three dates are
        /// DateTime.MinValue.
        /// </summary>
        public struct ClientBackupDetails
        {
            public string FileName { get; set; }
            public DateTime CreationDate { get; set; }
            public DateTime LastAccessTime { get; set; }
            public DateTime LastWriteTime { get; set; }
        }

        public class AgentDetailsDTO
        {
            public string Name { get; set; }
            public string Tel { get; set; }
            public string Cell { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// Keeps a public parameterless constructor available even if another constructor is
            /// added. Object initializers and serializers that need such a constructor rely on it.
            /// </summary>
            public AgentDetailsDTO() { }
        }

        /// <summary>
        /// Nearly every property is nullable, so an instance can carry only the fields that are
        /// known. Ids is a single string, separate from the nullable int VenueId and SourceVenueId.
        /// </summary>
        public class BankingParameter
        {
            public int BakingParameterId { get; set; }
            public int? VenueId { get; set; }
            public int? SourceVenueId { get; set; }
            public string Ids { get; set; }
            public string Reference { get; set; }
            public string GatewayReference { get; set; }
            public string Description { get; set; }
            public string ResponseUrl { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// Amount is decimal? and starts null. Arithmetic on it yields null while it is unset,
            /// for example null + 10m is null.
            /// </summary>
            public decimal? Amount { get; set; }
            public bool? Book { get; set; }
            public bool? Download { get; set; }
            public bool? IsRefund { get; set; }
            /// <summary>
            /// BankingGuid starts as Guid.Empty, not null, so HasValue is already true on a new
            /// instance. Detecting an unassigned value means comparing against Guid.Empty.
            /// </summary>
            public Guid? BankingGuid { get; set; } = Guid.Empty;
            public string SessionId { get; set; }
            public int? BankingProductID { get; set; }
            /// <summary>
            /// IsVerified and IsMoto start false, while Book, Download and IsRefund start null, so
            /// on a fresh instance the two groups answer HasValue differently.
            /// </summary>
            public bool? IsVerified { get; set; } = false;
            public bool? IsMoto { get; set; } = false;
            public DateTime? DateCreated { get; set; }
        }

        public class CurrencyCode
        {
            public int CurrencyCodeId { get; set; }
            public string Name { get; set; }
            public string Code { get; set; }
            public int? Number { get; set; }
            public string Symbol { get; set; }
        }

        /// <summary>
        /// Amount and ExchangeRate are decimal while LordaliaPerc is float. C# allows no implicit
        /// conversion between float and decimal, so combining them needs an explicit cast, and the
        /// float value carries binary rounding.
        /// </summary>
        public class BankingTransaction
        {
            public int TransactionId { get; set; }
            public int VenueId { get; set; }
            public decimal Amount { get; set; }
            public string CreditCardReference { get; set; }
            public string Comments { get; set; }
            public float LordaliaPerc { get; set; }
            public string CurrencyCode { get; set; }
            public string VenueName { get; set; }
            public decimal ExchangeRate { get; set; }
            /// <summary>
            /// Downloaded, IsMoto and IsVerified have no initializer and start null here, unlike
            /// BankingParameter, where IsMoto and IsVerified start false.
            /// </summary>
            public bool? Downloaded { get; set; }
            public int? AccountId { get; set; }
            public int? ReservationId { get; set; }
            public int? ContactId { get; set; }
            public int? SourceVenueId { get; set; }
            public int? BankingProductId { get; set; }
            public bool? IsMoto { get; set; }
            public bool? IsVerified { get; set; }

            /// <summary>
            /// Set from DateTime.Now at construction and non-nullable, so a new transaction always
            /// carries a local-time creation stamp unless one is assigned.
            /// </summary>
            public DateTime DateCreated { get; set; } = DateTime.Now;
        }

        /// <summary>
        /// The start and end dates are nullable, so either bound can be left out. pAmount is a
        /// non-nullable decimal and is 0 when not set. pCheckDownloaded and pDownloaded are two
        /// separate flags with no rule tying them together in this type.
        /// </summary>
        public class BankingTransactionSearchParams
        {
            public int pVenueID { get; set; }
            public decimal pAmount { get; set; }
            public string pCreditCardReference { get; set; }
            public string pCurrencyCode { get; set; }
            public bool pCheckDownloaded { get; set; }
            public bool pDownloaded { get; set; }
            public DateTime? pStartDate { get; set; }
            public DateTime? pEndDate { get; set; }
        }

        public class OnlinePaymentTransaction
        {
            public int ClientId { get; set; }
            public string VenueName { get; set; }
            public int? ReservationId { get; set; }
            public string Gateway { get; set; }
            /// <summary>
            /// Non-nullable with no initializer, so an unset value is DateTime.MinValue.
            /// BankingTransaction instead stamps DateTime.Now at construction.
            /// </summary>
            public DateTime DateCreated { get; set; }
            public string Reference { get; set; }
            public decimal Amount { get; set; }
            public string GuestName { get; set; }
        }

        /// <summary>
        /// A wide client record in which most settings are nullable. The object can therefore be
        /// filled from partial data without inventing values, and unset fields read as null rather
        /// than 0 or false.
        /// </summary>
        public class Client
        {
            public int ClientId { get; set; }
            public string Name { get; set; }
            public string Version { get; set; }
            public int? Rooms { get; set; }
            public string Website { get; set; }
            public string CompanyGroup { get; set; }
            public DateTime? Joined { get; set; }
            public bool? Sbe { get; set; }
            public int? VenueStatusId { get; set; }
            public string Message { get; set; }
            public string Remarks { get; set; }
            public int? ResponsibleUserId { get; set; }
            public decimal? SupportAmount { get; set; }
            public int? SupportMonthsOutstanding { get; set; }
            public decimal? SupportOtherAmount { get; set; }
            public int? SupportOtherMonthsOutstanding { get; set; }
            public string PosName { get; set; }
            public bool Pos { get; set; }
            public bool Tel { get; set; }
            public bool Cms { get; set; }
            public bool Crm { get; set; }
            public bool Css { get; set; }
            public bool Sms { get; set; }
            public bool Nbint { get; set; }
            public bool Demo { get; set; }
            /// <summary>
            /// DateSaved is non-nullable with no initializer, so it is DateTime.MinValue until
            /// assigned.
            /// </summary>
            public DateTime DateSaved { get; set; }
            public int? SupportAreaId { get; set; }
            /// <summary>
            /// The Pms, Crs and Ow prefixes each repeat the same set: payment method id, next
            /// invoice date, commencement date, percentage, amount, agent id, agent percentage and
            /// agent amount. The Pms group also has partner, company and group-company fields.
            /// </summary>
            public int? PmspaymentMethodId { get; set; }
            public DateTime? PmsnextInvoiceDate { get; set; }
            public DateTime? PmscommencementDate { get; set; }
            public int? PmspartnerId { get; set; }
            /// <summary>
            /// Percentages in these prefixed groups are short?, holding whole numbers only, so a
            /// fractional value such as 12.5 cannot be stored. TaxPerc, BpayPerc and the banking
            /// percentages use float instead.
            /// </summary>
            public short? PmscompanyPerc { get; set; }
            public decimal? PmscompanyAmount { get; set; }
            public DateTime? PmscompanyEndDate { get; set; }
            public int? PmsagentId { get; set; }
            public short? PmsagentPerc { get; set; }
            public decimal? PmsagentAmount { get; set; }
            public int? CrspaymentMethodId { get; set; }
            public DateTime? CrsnextInvoiceDate { get; set; }
            public DateTime? CrscommencementDate { get; set; }
            public short? Crsperc { get; set; }
            public decimal? Crsamount { get; set; }
            public int? CrsagentId { get; set; }
            public short? CrsagentPerc { get; set; }
            public decimal? CrsagentAmount { get; set; }
            public int? OwpaymentMethodId { get; set; }
            public DateTime? OwnextInvoiceDate { get; set; }
            public DateTime? OwcommencementDate { get; set; }
            public short? Owperc { get; set; }
            public decimal? Owamount { get; set; }
            public int? OwagentId { get; set; }
            public short? OwagentPerc { get; set; }
            public decimal? OwagentAmount { get; set; }
            public int? PmsgroupCompanyId { get; set; }
            public string Pms2weburl { get; set; }
            public bool IntellimetrixxInterface { get; set; }
            public bool MajesticInterface { get; set; }
            public string TaxNumber { get; set; }
            public string VcsterminalId { get; set; }
            public string PastelAccountNumber { get; set; }
            public bool? ExportInvoice { get; set; }
            public bool IsLite { get; set; }
            public bool IsDebug { get; set; }
            public bool LordaliaPos { get; set; }
            public string ApplicationId { get; set; }
            /// <summary>
            /// Unlike BankingDetails, the banking fields on Client have no initializers. Unset
            /// strings are null rather than String.Empty, and unset product and currency ids are
            /// null rather than -1.
            /// </summary>
            public string BankingUsername { get; set; }
            public string BankingPassword { get; set; }
            public string Industry { get; set; }
            public string InvoiceText { get; set; }
            public string InvoiceLogoUrl { get; set; }
            public bool? BankingSms { get; set; }
            public string BankingUserGroup { get; set; }
            public bool? ECommerce { get; set; }
            public bool? BankingDevice { get; set; }
            public string LiteApplicationId { get; set; }
            public decimal? DebitOrderAmount { get; set; }
            public string DebitOrderAccHolder { get; set; }
            public string DebitOrderBranchName { get; set; }
            public string DebitOrderBank { get; set; }
            /// <summary>
            /// Stored as int?, so any leading zeros in a branch code are not kept.
            /// </summary>
            public int? DebitOrderBranchCode { get; set; }
            public string DebitOrderAccNo { get; set; }
            /// <summary>
            /// Three separate nullable flags describe the account kind, and nothing in the type
            /// keeps them mutually exclusive.
            /// </summary>
            public bool? IsCurrentAccount { get; set; }
            public bool? IsSavingsAccount { get; set; }
            public bool? IsTransAccount { get; set; }
            public string DebitOrderActiveMonth { get; set; }
            public bool? IsUnlimited { get; set; }
            public bool? Is100Trans { get; set; }
            public string CurrencySymbol { get; set; }
            public string Products { get; set; }
            public string CreatedUser { get; set; }
            public string Frequency { get; set; }
            public string ContactUpdated { get; set; }
            public string UserUpdated { get; set; }
            /// <summary>
            /// TaxPerc is a non-nullable float, so an unset tax rate reads as 0.
            /// </summary>
            public float TaxPerc { get; set; }
            public DateTime? DemoExpireDate { get; set; }
            public bool DisallowUpgrade { get; set; }
            public string PhysicalAddress { get; set; }
            public string PhysicalProv { get; set; }
            public string PhysicalCode { get; set; }
            public string PhysicalCity { get; set; }
            public int? PhysicalCountryId { get; set; }
            public string PostalAddress { get; set; }
            public string PostalProv { get; set; }
            public string PostalCode { get; set; }
            public string PostalCity { get; set; }
            public int? PostalCountryId { get; set; }
            public bool? RequestBackup { get; set; }
            public bool? IsProspect { get; set; }
            public bool? Archive { get; set; }
            public int? ProspectStatusId { get; set; }
            public bool? ProductLead { get; set; }
            public int? ConfRooms { get; set; }
            public DateTime? LastUpdatedFromPms { get; set; }
            public DateTime? DateCancelled { get; set; }
            public string CancelReason { get; set; }
            public string Wcfurl { get; set; }
            public string BpayId { get; set; }
            public float? BpayPerc { get; set; }
            public int? CurrencyNumber { get; set; }
            public string BankingCode { get; set; }
            public float? BankingPerc { get; set; }
            public int? BankingProductId { get; set; }
            public int? BankingCurrencyId { get; set; }
            public string BankingRedirectUrl { get; set; }
            public string BankingMotoCode { get; set; }
            public string BankingMotoUsername { get; set; }
            public string BankingMotoPassword { get; set; }
            public float? BankingMotoPerc { get; set; }
            public int? BankingMotoProductId { get; set; }
            public int? BankingMotoCurrencyId { get; set; }
            public bool? BankingMotoAutoProcessOta { get; set; }
            public string BankingMotoUserGroup { get; set; }
            public int? EnvRegionId { get; set; }
            public int? EnvTypeId { get; set; }
            public int? ActiveCampaignAccountId { get; set; }
            public string HourlyPassword { get; set; }
            public DateTime? HourlyPasswordExpireDate { get; set; }
            public string SqlVersion { get; set; }
            public DateTime? SignOffDate { get; set; }
            public DateTime? OnlineTermsRecievedDate { get; set; }
            public DateTime? ConsentDate { get; set; }
        }

        public class Country
        {
            public int CountryId { get; set; }
            public string Name { get; set; }
            public short? CountryCode { get; set; }
            public string ProvinceDisplayName { get; set; }
            public bool HasDivisions { get; set; }
        }

        /// <summary>
        /// Deletion is represented by the IsDeleted flag on the object, which starts false.
        /// </summary>
        public class Contact
        {
            public int ContactId { get; set; }
            public int ClientId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Tel { get; set; }
            public string Fax { get; set; }
            public string Email { get; set; }
            public string Cell { get; set; }
            public int? ContactTypeId { get; set; }
            public bool IsDeleted { get; set; }
            public bool Invoices { get; set; }
            public int? ActiveCampaignContactId { get; set; }
        }

        /// <summary>
        /// pClient holds a reference to the Client, so changes made through it are seen by every
        /// holder of that object. pContacts is null until assigned. The type does not keep each
        /// contact's ClientId in step with pClient.ClientId.
        /// </summary>
        public class ClientContactModel
        {
            public Client pClient { get; set; }
            public List<Contact> pContacts { get; set; }
        }

        /// <summary>
        /// Has the same shape as ClientContactModel but pairs the client with its IncomeSplit
        /// entries. The list starts null.
        /// </summary>
        public class GetSerialParams
        {
            public Client pClient { get; set; }
            public List<IncomeSplit> pClientProducts { get; set; }
        }

        /// <summary>
        /// Support areas are held in three fixed id and percentage slots, so a split across more
        /// than three areas cannot be represented.
        /// </summary>
        public class IncomeSplit
        {
            public int IncomeSplitId { get; set; }
            public int ClientId { get; set; }
            public string ProductCode { get; set; }
            public string CurrencySymbol { get; set; }
            public decimal? Amount { get; set; }
            public string Frequency { get; set; }
            public int? FkSupportAreaId1 { get; set; }
            public decimal? SupportArea1Percentage { get; set; }
            public int? FkSupportAreaId2 { get; set; }
            public decimal? SupportArea2Percentage { get; set; }
            public int? FkSupportAreaId3 { get; set; }
            public decimal? SupportArea3Percentage { get; set; }
            public DateTime? EffectiveDate { get; set; }
            public bool IsProspectProduct { get; set; }
            public bool? Archive { get; set; }
            public decimal? PurchaseAmount { get; set; }
            public decimal? ServiceFee { get; set; }
            public int CreatedUserId { get; set; }
            public bool? Reviewed { get; set; }
            /// <summary>
            /// AllowedCount and ActualCount are non-nullable and start at 0.
            /// </summary>
            public int AllowedCount { get; set; }
            public int ActualCount { get; set; }
            public DateTime? DateCreated { get; set; }
        }

        public class SupportArea
        {
            public int SupportAreaId { get; set; }
            public string Name { get; set; }
            public DateTime DateSaved { get; set; }
            public string Currency { get; set; }
        }

        public class User
        {
            public int UserId { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public string Tel { get; set; }
            public string Cell { get; set; }
            public string Email { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public DateTime DateSaved { get; set; }
            public DateTime? DateSync { get; set; }
            public bool BusySync { get; set; }
            public int? UserTypeId { get; set; }
            public bool IsSuperUser { get; set; }
            public int? SupportAreaId { get; set; }
            public bool AllRegions { get; set; }
            public bool? UpdateMessage { get; set; }
            public int SupportOrder { get; set; }
            /// <summary>
            /// ReportsToId is a string while UserId is an int, so matching one user to another
            /// requires a conversion.
            /// </summary>
            public string ReportsToId { get; set; }
            public bool Accounting { get; set; }
            public bool ProductAuth { get; set; }
            public string Status { get; set; }
            public string StatusNotes { get; set; }
            public DateTime? StatusDate { get; set; }
            public string SkypeName { get; set; }
            /// <summary>
            /// StatusExpire is non-nullable and starts at DateTime.MinValue, whereas StatusDate is
            /// nullable and starts null.
            /// </summary>
            public DateTime StatusExpire { get; set; }
            /// <summary>
            /// The byte array starts null. Assigning it to another user shares the same array
            /// rather than copying its bytes.
            /// </summary>
            public byte[] ProfilePic { get; set; }
            public bool IsKbadmin { get; set; }
            public string MfaGuid { get; set; }
            public bool Promotions { get; set; }

            /// <summary>
            /// IsActive is the only property in this file that defaults to true. A new user, or one
            /// read from data that omits the field, is active unless set false.
            /// </summary>
            public bool IsActive { get; set; } = true;
        }

        public class VenueStatus
        {
            public int VenueStatusId { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Copying this struct copies only the references to User and to the list, so changes to
        /// the user or the list through one copy show through every copy.
        /// </summary>
        public struct UsersAndAreas
        {
            public User User { get; set; }
            public List<SupportAreaStruct> SupportAreas { get; set; }
        }

        /// <summary>
        /// Carries only the id and name of a support area, as a value type, without the DateSaved
        /// and Currency fields of the SupportArea class.
        /// </summary>
        public struct SupportAreaStruct
        {
            public int SupportAreaId { get; set; }
            public string Name { get; set; }

        }

        public struct Promotion
        {
            public int PromotionId { get; set; }
            public string Name { get; set; }
            public string Source { get; set; }
        }

        /// <summary>
        /// Category and Tag are nullable ints, so an entry can be logged without either.
        /// </summary>
        public class ActivityLog
        {
            public int ActivityId { get; set; }
            public int UserId { get; set; }
            public string Description { get; set; }
            public int? Category { get; set; }
            public int? Tag { get; set; }
            public DateTime? ActionDate { get; set; }
        }
    }
}
