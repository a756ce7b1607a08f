using Infrastructure.Common.PMS2WEB.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public class AirbnbCancelReason
    {
        public string Reason { get; set; }
        public List<string> SubReasons { get; set; }
    }

    public class ChannelDiscount
    {
        public int ChannelPropertyID { get; set; }
        public int DiscountID { get; set; }
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public bool Seasonal { get; set; }
        public bool IsActive { get; set; }
        public decimal Amount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Threshold { get; set; }
    }

    public class RoomTypeExpectation
    {
        public string Type { get; set; }
        public string Details { get; set; }
    }

    public class RoomTypeDescription
    {
        public string Name { get; set; }
        public string Locale { get; set; }
        public string Summary { get; set; }
        public string Access { get; set; }
        public string Interaction { get; set; }
        public string NeighborOverview { get; set; }
        public string Notes { get; set; }
        public string Space { get; set; }
        public string Transit { get; set; }
        public string HouseRules { get; set; }
    }

    /// <summary>
    /// Detailed reservation information for display on an external website
    /// </summary>
    public struct ReserDetails
    {
        public int ReservationID { get; set; }
        public int Row_ReservationID { get; set; }
        public decimal AccomTotal { get; set; }
        public string ChannelName { get; set; }
        public Int16 Perc { get; set; }
        public decimal Amount { get; set; }
        public decimal MonthlyAmount { get; set; }
    }

    public struct ReserSummaryDetails
    {
        public int VenueID { get; set; }
        public decimal AmountOneMonth { get; set; }
        public decimal AmountThreeMonths { get; set; }
        public decimal AmountSixMonths { get; set; }
        public decimal AmountYear { get; set; }
        public decimal AccomTotalOneMonth { get; set; }
        public decimal AccomTotalThreeMonths { get; set; }
        public decimal AccomTotalSixMonths { get; set; }
        public decimal AccomTotalYear { get; set; }
    }

    public struct SRSDetails
    {
        public string Channel { get; set; }
        public string Integrator { get; set; }
        public decimal CommissionPerc { get; set; }
        public decimal CommissionAmount { get; set; }
        public decimal CommissionFixedAmount { get; set; }
        public int Currency { get; set; }

        public string PostalAddress { get; set; }
        public string PostalProv { get; set; }
        public string PostalCode { get; set; }
        public string PostalCity { get; set; }
        public int PostalCountryID { get; set; }

        public string AdminFirstname { get; set; }
        public string AdminLastName { get; set; }
        public string AdminCell { get; set; }
        public string AdminTel { get; set; }
        public string AdminEmail { get; set; }

        public int Resers { get; set; }
        public int ActiveResers { get; set; }
        public int CancelledResers { get; set; }
        public decimal AccomAmount { get; set; }
    }

    /// <summary>
    /// Meant for PMS2WEB Portal: Returns basic Account Info Returned for Account login
    /// </summary>
    public struct AccountInfo
    {
        public string CompanyName { get; set; }
        public string TaxNumber { get; set; }

        public string CellNo { get; set; }
        public string TelNo { get; set; }
        public string FaxNo { get; set; }
        public string EmailAddress { get; set; }

        /// <summary>
        /// Rounded to whole number e.g 20% = 20
        /// </summary>
        public float DepositPercentage { get; set; }

        public string AddressAddress { get; set; }
        public string AddressCity { get; set; }
        public string AddressCode { get; set; }
        public string AddressProv { get; set; }
        public int AddressCntryID { get; set; }

        public string EresCompanyNum { get; set; }
    }

    /// <summary>
    /// Returns Account and Integrator Contact Details
    /// </summary>
    public struct AccContactDetails
    {
        public string CompanyName { get; set; }
        public string ContactPerson { get; set; }
        public string ContactEmail { get; set; }
        public string ContactTell { get; set; }
    }

    /// <summary>
    /// Account Rate Names for PMS2WEB access
    /// </summary>
    public struct AccountRateNames
    {
        public int ChannelID { get; set; }
        public int VenueID { get; set; }
        public string VenueName { get; set; }

        public int Row_RateNameID { get; set; }
        public int RateNameID { get; set; }
        public string RateName { get; set; }
        public bool IsDefault { get; set; }
        public double CommPerc { get; set; }
        public double DepositPerc { get; set; }
        public bool IsAuthorised { get; set; }
    }

    /// <summary>
    /// Channel Manager Rates returned from IPMS2WEB.Service.OnlineRates class
    /// </summary>
    public struct ChannelManagerRateInfo
    {
        public int ChannelPropertyID { get; set; }
        public int ChannelID { get; set; }
        public int VenueID { get; set; }
        public string RateName { get; set; }
        public int RateNameID { get; set; }
        public string RateDesc { get; set; }
        public bool IsPackage { get; set; }
        public bool IsPackageInclusive { get; set; }
        public string CurrencySymbol { get; set; }
        public int CurrencyNumber { get; set; }
    }

    /// <summary>
    /// Used to pass Save Commissions flag and ChannelID - returned by Guest Reservation Payment Page when Payment Method is selected
    /// </summary>
    public struct SaveCommsStruct
    {
        public int ChannelID { get; set; }
        public bool SaveComms { get; set; }
    }

    /// <summary>
    /// Collection of methods used to populate an OnlineChannelModel
    /// The ProductIDs is used by the Venue Channels method only
    /// </summary>
    public class VenueChannelInfo
    {
        public OnlineChannelModel mChannel { get; set; }
        public OnlineVenueChannelModel mVenueChannel { get; set; }
        public List<int> ProductIDs { get; set; }
    }

    /// <summary>
    /// Module for managing Gallery images
    /// </summary>
    public struct ImageStruct
    {
        /// <summary>
        /// Image Itself
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// IPMS2WEB Table Name
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Field name to archive image
        /// </summary>
        public string ImageFieldName { get; set; }

        /// <summary>
        /// Venue ID
        /// </summary>
        public int VenueID { get; set; }

        /// <summary>
        /// Filter by ID when needed
        /// </summary>
        public int TagID { get; set; }

        /// <summary>
        /// Name of ID Field when needed
        /// </summary>
        public string TagFieldName { get; set; }

        /// <summary>
        /// Filter by ID when needed
        /// </summary>
        public int Tag2ID { get; set; }

        /// <summary>
        /// Name of ID when needed
        /// </summary>
        public string Tag2FieldName { get; set; }

        /// <summary>
        /// Flag primary image when needed
        /// </summary>
        public bool IsMain { get; set; }

        /// <summary>
        /// Name of Primary image flag field when needed
        /// </summary>
        public string IsMainFieldName { get; set; }

        /// <summary>
        /// Name of Amenity when needed
        /// </summary>
        public string Amenity { get; set; }

        /// <summary>
        /// Image Caption
        /// </summary>
        public string Caption { get; set; }

        public int ChannelID { get; set; }
    }

    /// <summary>
    /// Module for managing Gallery images
    /// </summary>
    public struct IPMS2WEBImageStruct
    {
        /// <summary>
        /// Image Itself
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// IPMS2WEB Table Name
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Field name to archive image
        /// </summary>
        public string ImageFieldName { get; set; }

        /// <summary>
        /// Venue ID
        /// </summary>
        public int VenueID { get; set; }

        /// <summary>
        /// Filter by ID when needed
        /// </summary>
        public int TagID { get; set; }

        /// <summary>
        /// Name of ID Field when needed
        /// </summary>
        public string TagFieldName { get; set; }

        /// <summary>
        /// Filter by ID when needed
        /// </summary>
        public int Tag2ID { get; set; }

        /// <summary>
        /// Name of ID when needed
        /// </summary>
        public string Tag2FieldName { get; set; }

        /// <summary>
        /// Flag primary image when needed
        /// </summary>
        public bool IsMain { get; set; }

        /// <summary>
        /// Name of Primary image flag field when needed
        /// </summary>
        public string IsMainFieldName { get; set; }

        /// <summary>
        /// Name of Amenity when needed
        /// </summary>
        public string Amenity { get; set; }

        /// <summary>
        /// Image Caption
        /// </summary>
        public string Caption { get; set; }

        public int ChannelID { get; set; }
    }

    /// <summary>
    /// Contract acceptance details for a venue and channel
    /// </summary>
    public struct ContractDetailsStruct
    {
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public DateTime DateAccepted { get; set; }
        public string IP_Address { get; set; }
    }

    /// <summary>
    /// Integrator credentials returned for communications for Products and Availability
    /// </summary>
    public struct IntegratorCodes
    {
        /// <summary>
        /// Authorisation UserName
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Authorisation Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Integrator Web Services URL
        /// </summary>
        public string URL { get; set; }
    }

    /// <summary>
    /// Prices attached to a Rate and RoomType for a given date, returned from the Rates Service
    /// </summary>
    public struct RatePrices
    {
        public decimal SinglePrice { get; set; }
        public decimal SharingPrice { get; set; }
        public decimal ExtraAdultPrice { get; set; }

        public decimal Adult4 { get; set; }
        public decimal Adult5 { get; set; }
        public decimal Adult6 { get; set; }
        public decimal Adult7 { get; set; }
        public decimal Adult8 { get; set; }
        public decimal Adult9p { get; set; }

        public decimal PerAdultPrice { get; set; }
        public decimal Child1Price { get; set; }
        public decimal Child2Price { get; set; }
        public decimal Child3Price { get; set; }
        public decimal UnitPrice { get; set; }

        public decimal ProductPerAdultPrice { get; set; }
        public decimal ProductChild1Price { get; set; }
        public decimal ProductChild2Price { get; set; }
        public decimal ProductChild3Price { get; set; }
        public decimal ProductUnitPrice { get; set; }

        public decimal AdultAccomodationOnlyPrice { get; set; }
        public decimal Child1AccomodationOnlyPrice { get; set; }
        public decimal Child2AccomodationOnlyPrice { get; set; }
        public decimal Child3AccomodationOnlyPrice { get; set; }

        public int RateType { get; set; }
    }

    /// <summary>
    /// Used to submit Guest Reservation Completion object from client to IRES class library
    /// All VenueID and ReservationID's submitted here should be double checked
    /// before Product processing and Field saving is done
    /// </summary>
    public struct GuestRegistrationForm
    {
        public int VenueID { get; set; }
        public int ReservationID { get; set; }
        public string Signature { get; set; }
        public List<Field> Fields { get; set; }
        public List<Product> Products { get; set; }
    }

    /// <summary>
    /// Generic field ID and Value pair combo returned from Client
    /// </summary>
    public struct Field
    {
        public int FieldID { get; set; }
        public string Value { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }
        public string Value4 { get; set; }
    }

    /// <summary>
    /// Generic product qty and ID combo returned from Client
    /// </summary>
    public struct Product
    {
        public int ProductID { get; set; }

        public int Qty { get; set; }
        public decimal UnitPrice { get; set; }
        public bool ChargeDaily { get; set; }
    }

    public struct MappingStruct
    {
        public string RoomID { get; set; }
        public string RoomName { get; set; }
        public string RateID { get; set; }
        public string RateName { get; set; }
    }

    /// <summary>
    /// Used for the purpose of displaying on the report
    /// </summary>
    public struct UnsavedReservations
    {
        public string VenueName { get; set; }
        public string GuestName { get; set; }
        public string VCSRefNum { get; set; }
        public DateTime Created { get; set; }
        public int BookID { get; set; }
        public int VenueID { get; set; }
        public string TerminalID { get; set; }
        public bool IsActivity { get; set; }
        public DateTime Arrival { get; set; }
        public DateTime Departure { get; set; }
    }

    /// <summary>
    /// Used as a loadbalanced list of RoomTypes within the RoomTypesService.
    /// </summary>
    public struct IntegratorRoomTypes
    {
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int ProductTypeID { get; set; }
        public string HotelCode { get; set; }
        public string RoomCode { get; set; }
    }

    /// <summary>
    /// Online deposit received for a reservation, with fees and client payout
    /// </summary>
    public struct OnlineDeposits
    {
        public bool IsAccommodation { get; set; }
        public string VenueName { get; set; }
        public string ChannelName { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public string Guest { get; set; }
        public string Company { get; set; }
        public string WebResNumber { get; set; }
        public string MerchantRef { get; set; }
        public string IntegratorName { get; set; }
        public decimal DepositTotal { get; set; }
        public decimal AccommodationTotal { get; set; }
        public decimal Fees { get; set; }
        public decimal FeesVat { get; set; }
        public decimal TotalFees { get; set; }
        public decimal PayClient { get; set; }
    }

    /// <summary>
    /// Supports multiple channels under one login for booking channel management pages
    /// </summary>
    public struct ChannelBookedByDetails
    {
        public string ChannelName { get; set; }
        public string ContactPerson { get; set; }
        public string ContactEmail { get; set; }
        public string ContactTell { get; set; }
    }

    /// <summary>
    /// Sample parameters to pass to Method after decryption
    /// </summary>
    public struct ParametersStruct
    {
        //     * 1) Generics.Status
        //     * - RST_RECEIVED   = 10  - 'If Reservation re-opened? 
        //     * - RST_PAYLINK_RECEIVED = 11,
        //     * - RST_CONFIRMED = 12,
        //     * - RST_CHECKEDIN   = 13,
        //     * - RST_CHECKEDOUT = 14 ,	
        //     * - RST_REMOVEDALTER = 15,	
        //     * - RST_NOSHOW = 16,	
        //     * - RST_CANCEL = 17,
        //     * - RST_PAYPENDING = 18,
        //     * - RST_SAVEDUNCONFIRMED = 19	,
        //     * - RST_DISPUTED = 20
        public int lo { get; set; }

        //2) RequestID
        public int resid { get; set; }

        //3) We can get this one as well by performing a GetReservation(requestid)
        public int contid { get; set; }
    }

    /// <summary>
    /// Response when sent to client after GetRequest is called
    /// </summary>
    public struct ResponseStruct
    {
        public int RequestID { get; set; }
        public int VenueID { get; set; }
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public int Nights { get; set; }
        public string RoomCode { get; set; }
        public string RoomDescription { get; set; }
        public int Adults { get; set; }
        public int Children { get; set; }

        //Mr,Mrs, etc
        public string Title { get; set; }

        public string GuestName { get; set; }
        public string GuestEmail { get; set; }
        public decimal GuestBlance { get; set; }
        public List<ResponseTransaction> GuestTransactions { get; set; }
        public bool CheckedOut { get; set; }
        public string CurrencySymbol { get; set; }

        public string IDNumber { get; set; }
        public string PassportNumber { get; set; }
        public string HomeTelNumber { get; set; }
        public string CellNumber { get; set; }
        public string Nationality { get; set; }
        public string VehicleRegNumber { get; set; }
        public string PostalAddress { get; set; }
        public string PostalCode { get; set; }
        public DateTime BirthDate { get; set; }
        public string ETA { get; set; }
    }

    /// <summary>
    /// Used to Add New Contacts and a New Reservation
    /// </summary>
    public struct AddSRSReservationContact
    {
        public OnlineReservationModel OnlineReservationModel { get; set; }
        public OnlineContactModel OnlineContactModel { get; set; }
    }

    /// <summary>
    /// General service method return result message.
    /// To be used for mamy services when returning successful single methods
    /// </summary>
    public struct ResultMessage
    {
        /// <summary>
        /// Default set to -1 unless:
        /// 1) Used for Venue Details Services to hold VenueID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// True = Method Successfully Executed
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Populated if Result = false
        /// </summary>
        public string CaptionText { get; set; }

        /// <summary>
        /// Populated if Result = false
        /// </summary>
        public string MessageText { get; set; }
    }

    /// <summary>
    /// Transactions within Reservation
    /// </summary>
    public struct ResponseTransaction
    {
        public int TransactionID { get; set; }
        public int VenueID { get; set; }
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public int ProductID { get; set; }
        public int LevyID { get; set; }
        public int PaymentTypeID { get; set; }
        public int ExpenseTypeID { get; set; }
        public DateTime DateEffective { get; set; }
        public DateTime DateCapture { get; set; }
        public DateTime BankDate { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Invoice { get; set; }
        public Int16 Quantity { get; set; }
        public decimal Amount { get; set; }
        public decimal UnitPrice { get; set; }
    }

    /// <summary>
    /// Outgowing PMS external systems request
    /// </summary>
    public struct DownloadStruct
    {
        //Request in Integrator Table
        public int RequestID { get; set; }

        //Add Venue ID to set venue or leave null
        public int VenueID { get; set; }

        //Request Type in Integrator Table
        public int RequestTypeID { get; set; }

        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public string Remarks { get; set; }
        public bool IsServiceMessage { get; set; }
        public bool SetTentative { get; set; }

        //Received from BDC (Guest Satisfaction Person Type):
        public int GuestSatisfaction { get; set; }

        //Reservation Invoice
        //Date Effective (use arrivals date)
        public int PaymentTypeID { get; set; }

        //Balance on Reservation
        public decimal PaymentAmount { get; set; }

        //Date Effective
        public DateTime PaymentDateEffective { get; set; }

        //Reservation Invoice
        //Create Accomodation Line Items (Transactions) for each Day
        public int ProductID { get; set; }

        public int ProductQty { get; set; }       //Nights
        public bool ProductChargeDaily { get; set; }  //True (bill for each night)

        //Rate per room
        public decimal ProductUnitPrice { get; set; }
    }

    /// <summary>
    /// Venue Gallery Image as byte[]
    /// </summary>
    public struct GalleryImage
    {
        /// <summary>
        /// Gallery Management Primary Key/ISAM
        /// </summary>
        public int ImageID { get; set; }

        /// <summary>
        /// Image in byte array format
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// Image Size in KB for estimated download times
        /// </summary>
        public int FileSize { get; set; }

        /// <summary>
        /// Image ImageID in PMS
        /// This is required to prune images for deletion from Gallery
        /// </summary>
        public int PMSImageID { get; set; }

        public int VenueID { get; set; }

        /// <summary>
        /// Refers to SRSImageCategoryID
        /// </summary>
        public int BDCTagID { get; set; }

        /// <summary>
        /// True: Is The Venue Thumbnail
        /// </summary>
        public bool IsMain { get; set; }

        /// <summary>
        /// Venue Facility e.g Takeaways, Payment Machines, Reception, Secure Parking, etc
        /// </summary>
        public string Amenity { get; set; }

        /// <summary>
        /// Very short caption of image used as UT and long caption as ALT
        /// </summary>
        public string Caption { get; set; }

        public GalleryImage Clone()
        {
            return (GalleryImage)MemberwiseClone();
        }
    }

    /// <summary>
    /// Reservation and Transactions returned for Websites
    /// </summary>
    public class DownloadInfo
    {
        public OnlineReservationModel Reservation { get; set; }
        public List<OnlineTransactionModel> Transactions { get; set; }
        public int RateNameID { get; set; }
    }

    /// <summary>
    /// Product Structure (emulates Room Type)
    /// </summary>
    public struct RoomType
    {
        public string Name { get; set; }
        public string WebDescription { get; set; }
        public int MaxPax { get; set; }

        public int RoomTypeID { get; set; }              //Use hidden field for this
    }

    /// <summary>
    /// Extended information about Products and MaxPax
    /// </summary>
    public struct MaxPaxInfo
    {
        public int MaxPax { get; set; }
        public int MaxPaxAdults { get; set; }
        public int MaxPaxChildren { get; set; }
        public int MaxPaxChild1 { get; set; }
        public int MaxPaxChild2 { get; set; }
        public int MaxPaxChild3 { get; set; }
    }

    /// <summary>
    /// Structure for returning important Venue Details for methods - GetAPIVenues
    /// </summary>
    public struct APIVenue
    {
        public int VenueID { get; set; }
        public string eResUserName { get; set; }
        public string eResPassword { get; set; }
        public string eResServiceURL { get; set; }
        public string In1UserName { get; set; }
        public string In1Password { get; set; }
        public string StaahUserName { get; set; }
        public string StaahPassword { get; set; }
        public string SiteMinderUserName { get; set; }
        public string SiteMinderPassword { get; set; }
        public string SiteMinderServiceURL { get; set; }
        public string BookingComHotelCode { get; set; }
        public string BookingComLegalEntityID { get; set; }
        public string BookingComPassword { get; set; }
        public string BookingComUserName { get; set; }
        public string ExpediaPassword { get; set; }
        public string ExpediaUserName { get; set; }
        public string TripAdvisorAPIKey { get; set; }
        public string AgodaAPIKey { get; set; }
        public string AdminEmail { get; set; }
        public string Name { get; set; }
        public bool BookingSuiteAuthorised { get; set; }
        public bool BookingComCAPIAuthorised { get; set; }
        public string ExpediaHotelCollect { get; set; }
        public bool UseTax { get; set; }
        public float TaxPercentage { get; set; }
        public string Levy1Name { get; set; }
        public string Levy2Name { get; set; }
        public float Levy1Percentage { get; set; }
        public float Levy2Percentage { get; set; }
        public bool Levy1AccomOnly { get; set; }
        public bool Levy2AccomOnly { get; set; }
        public int Levy1RateType { get; set; }
        public int Levy2RateType { get; set; }
        public string CRSLITECurrencySymbol { get; set; }
        public string SabreUserName { get; set; }
        public string SabrePassword { get; set; }
        public string MyAllocatorUserToken { get; set; }
        public string HostelWorldUserName { get; set; }
        public string HostelWorldPassword { get; set; }
        public bool SaveCancelAsNoShow { get; set; }
        public string TimeArrive { get; set; }
        public string TimeDepart { get; set; }
        public string VenueType { get; set; }
        public bool SetIntCatTaxed { get; set; }
        public string GoogleHotelPropertyName { get; set; }
        public bool GoogleHotelActivated { get; set; }
        public bool GoogleHotelLinked { get; set; }
        public string SuAPIKey { get; set; }
        public bool SendGuestConfirmationSMS { get; set; }
        public bool SendVenueConfirmationSMS { get; set; }
        public string SMSConfNumbers { get; set; }
        public string AdminTell { get; set; }
        public string AdminCell { get; set; }
        public string WebHotelierServiceURL { get; set; }
        public string WebHotelierUserName { get; set; }
        public string WebHotelierPassword { get; set; }
        public string ProfitRoomUsername { get; set; }
        public string ProfitRoomPassword { get; set; }
        public bool In1Authorised { get; set; }
        public bool EResAuthorised { get; set; }
        public bool StaahAuthorised { get; set; }
        public bool SiteMinderAuthorised { get; set; }
        public bool BookingComAuthorised { get; set; }
        public bool NBridgeAuthorised { get; set; }
        public bool ExpediaAuthorised { get; set; }
        public bool AgodaAuthorised { get; set; }
        public bool TripAdvisorAuthorised { get; set; }
        public bool SabreAuthorised { get; set; }
        public bool MyAllocatorAuthorised { get; set; }
        public bool HostelWorldAuthorised { get; set; }
        public bool AirBNBAuthorised { get; set; }
        public bool SuAuthorised { get; set; }
        public bool TourvestAuthorised { get; set; }
        public bool WebHotelierAuthorised { get; set; }
        public bool ProfitRoomAuthorised { get; set; }
        public bool UpsellGuruAuthorised { get; set; }
        public bool LekkeSlaapAuthorised { get; set; }
        public bool BookingComTokenSecurityEnabled { get; set; }
        public bool VerticalBookingAuthorised { get; set; }
    }

    /// <summary>
    /// Structure for returning important Venue Details SRS Integrator
    /// </summary>
    public struct SRSVenue
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Return Venues with Google Hotel activation and link settings
    /// </summary>
    public struct GoogleHotelVenue
    {
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public string PropertyName { get; set; }
        public bool Activated { get; set; }
        public bool Linked { get; set; }
    }

    /// <summary>
    /// Returned for SRSMobileService.svc GetVenues
    /// Web Portal method
    /// </summary>
    public struct OnlinePortalVenue
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string CountryName { get; set; }
        public string ProvinceName { get; set; }
        public string CityName { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public int OnlinePortalRateID { get; set; }
        public string GroupName { get; set; } //Field may be empty and it would have to be pushed to the client
        public string FacilitiesProvided { get; set; } //Attribute separated by commas e.g. Wi-fi Access (1),Pets Allowed (2)
        public string BrochureLink { get; set; } //Link to the venue's brochure document
    }

    /// <summary>
    /// Availability States restricted by entire Venue Information
    /// </summary>
    public struct Availability
    {
        public DateTime Date { get; set; }
        public int Available { get; set; }
    }

    /// <summary>
    /// Availability dictates how many rooms are available of that particular product type
    /// </summary>
    public struct AvailabilityProduct
    {
        public int ProductID { get; set; }
        public List<Availability> Availability { get; set; }
    }

    /// <summary>
    /// For AffiliateService methods
    /// </summary>
    public struct VenueCodes
    {
        /// <summary>
        /// HotelCode is a VenueID as text in this case
        /// </summary>
        public string HotelCode { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public struct activityProduct
    {
        public int Guests { get; set; }
        public int ProductTypeID { get; set; }
        public DateTime StartTime { get; set; }
        public bool FixedDisplay { get; set; }
    }

    public struct availProdTypeByDay
    {
        public DateTime Date { get; set; }
        public List<availProdType> Products { get; set; }
    }

    public struct availRoomCountByDay
    {
        public DateTime Date { get; set; }
        public int CountAvail { get; set; }
    }

    public struct availProd
    {
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public int VenueId { get; set; }
        public string ProductName { get; set; }
        public string ProductTypeName { get; set; }
        public string VenueName { get; set; }
    }

    public struct availProdType
    {
        public int Count { get; set; }
        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }
    }

    /// <summary>
    /// Returned for SRSMobileService.svc GetVenues
    /// </summary>
    public struct AvailVenue
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string Website { get; set; }
        public string VenueType { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public decimal SinglesFrom { get; set; }
        public decimal SharingFrom { get; set; }
    }

    /// <summary>
    /// Returned for EmailValidationService's method - GetEmailValidationInfo
    /// </summary>
    public struct VenueDetails
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Used by external clients to determine Calendar availability colouring styles
    /// </summary>
    public struct WebsiteColours
    {
        public Color PanelColor { get; set; }
        public Color PanelFontColor { get; set; }
        public Color PanelBodyColor { get; set; }
        public Color PanelBodyFontColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Color GridHeaderColor { get; set; }
        public Color GridHeaderFontColor { get; set; }
        public Color ButtonBackgroundColor { get; set; }
        public Color ButtonFontColor { get; set; }
        public Color ButtonHoverBackgroundColor { get; set; }
        public Color ButtonHoverFontColor { get; set; }
        public Color CalendarSoldColour { get; set; }
        public Color CalendarSpecialsColour { get; set; }
        public Color CalendarCurrentDateColour { get; set; }
    }

    /// <summary>
    /// Used for VenueList which loads many venues, this object holds only selective
    /// Venue fields
    /// </summary>
    public struct MinimumVenueDetails
    {
        public int VenueID { get; set; }
        public int Rooms { get; set; }
        public string Name { get; set; }
        public string Website { get; set; }
        public string PostalAddress { get; set; }
        public string PostalProv { get; set; }
        public string PostalCode { get; set; }
        public string PostalCity { get; set; }
        public int PostalCountryID { get; set; }
        public string PhysicalAddress { get; set; }
        public string PhysicalProv { get; set; }
        public string PhysicalCode { get; set; }
        public string PhysicalCity { get; set; }
        public int PhysicalCountryID { get; set; }
        public string AdminCell { get; set; }
        public string AdminTell { get; set; }
        public string AdminFax { get; set; }
        public string AdminEmail { get; set; }
        public int MaxGuests { get; set; }
        public List<string> Location { get; set; }
        public string VenueType { get; set; }
        public decimal SinglesFrom { get; set; }
        public decimal DormsFrom { get; set; }
        public decimal SharingFrom { get; set; }
        public string ChildPolicy { get; set; }
        public int StarGrading { get; set; }
        public string WebDescriptionShort { get; set; }
        public string TermsAndConditions { get; set; }
        public string Attractions { get; set; }
        public string EventsActivities { get; set; }
        public List<string> FacilitiesProvided { get; set; }
        public string LanguagesSpoken { get; set; }
        public string TimeArrive { get; set; }
        public string TimeDepart { get; set; }
        public List<string> RoomTypes { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Directions { get; set; }
        public string DistFromAirport { get; set; }
        public string AirportName { get; set; }
        public List<string> ExtWebsites { get; set; }
        public string Child1Text { get; set; }
        public string Child2Text { get; set; }
        public string Child3Text { get; set; }
        public bool EnforceCC { get; set; }
        public bool EnforceBusinessSource { get; set; }
        public bool EnforceModeOfTravel { get; set; }
        public string DefaultCountry { get; set; } //Default Country for the Countries List

        #region Bookability Fields

        /// <summary>
        /// Enforce a Mobile Number to be entered per reservation
        /// </summary>
        public bool EnforceMobileNo { get; set; }

        /// <summary>
        /// Enforce a Telephone Number to be entered per reservation
        /// </summary>
        public bool EnforceTelNo { get; set; }

        /// <summary>
        /// Enforce an Address to be entered per reservation
        /// </summary>
        public bool EnforceAddress { get; set; }

        /// <summary>
        /// Enforce a Nationality to be entered per reservation
        /// </summary>
        public bool EnforceNationality { get; set; }

        /// <summary>
        /// Enforce an ID Passport to be entered per reservation
        /// </summary>
        public bool EnforceIDPassport { get; set; }

        /// <summary>
        /// Show/Hide the visibility of a particular field
        /// </summary>
        public bool ShowBusinessSource { get; set; }

        /// <summary>
        /// Show/Hide the visibility of a particular field
        /// </summary>
        public bool ShowModeOfTravel { get; set; }

        /// <summary>
        /// Show/Hide the visibility of a particular field
        /// </summary>
        public bool ShowMobileNo { get; set; }

        /// <summary>
        /// Show/Hide the visibility of a particular field
        /// </summary>
        public bool ShowTelNo { get; set; }

        /// <summary>
        /// Show/Hide the visibility of a particular field
        /// </summary>
        public bool ShowAddress { get; set; }

        /// <summary>
        /// Show/Hide the visibility of a particular field
        /// </summary>
        public bool ShowNationality { get; set; }

        /// <summary>
        /// Show/Hide the visibility of a particular field
        /// </summary>
        public bool ShowIDPassport { get; set; }

        #endregion
    }
}
