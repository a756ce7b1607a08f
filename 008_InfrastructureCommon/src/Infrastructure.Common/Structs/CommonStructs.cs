/*
 * Declares plain data carriers for accounts, debtors, reservations, calendar display, channel and
 * venue settings, stock transfers, cash-up rows and surveys. None of them has a constructor,
 * method or check, so every value is whatever the filling code assigns and related fields stay
 * consistent only if that code keeps them so. Every type except DebtorAgeing is a struct, so
 * assignment and parameter passing copy the fields, while List and array members still refer to
 * the same collection in both copies. A default instance holds zeros, false, null strings and
 * lists, DateTime.MinValue, Guid.Empty and Color.Empty, so a reader cannot tell an unset field
 * from a real zero or false.
 */
using Infrastructure.Common.PMS2WEB.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Account row with type, tax, deposit and blocking flags kept as independent bools; nothing
    /// here ties mIsDebtor, mBlockPos or mTaxed to one another or to mAccountTypeID.
    /// </summary>
    public struct AccountsStruct
    {
        public int mAccountID { get; set; }
        public int mAccountTypeID { get; set; }
        public string mName { get; set; }
        public bool mTaxed { get; set; }
        public bool mIsActive { get; set; }
        /// <summary>
        /// mDepositPerc is a float while money in this file is decimal, so applying it to an amount
        /// needs an explicit cast, e.g. 1000m * (decimal)12.5f / 100 gives 125m.
        /// </summary>
        public float mDepositPerc { get; set; }
        public bool mExcludeGratuities { get; set; }
        public bool mBlockPos { get; set; }
        public bool mIsDebtor { get; set; }
    }

    /// <summary>
    /// Smaller account shape with only id, name and lock flag; changing mIsLocked on a copy taken
    /// from a list leaves the stored element unchanged, and assigning list[i].mIsLocked directly
    /// does not compile for a struct.
    /// </summary>
    public struct AllocationAccountStruct
    {
        public int mAccountID { get; set; }
        public string mName { get; set; }
        public bool mIsLocked { get; set; }
    }

    /// <summary>
    /// Pairs uninvoiced reservations with a running total; RunningTotal is not computed from the
    /// list, so the two agree only if the caller keeps them in step.
    /// </summary>
    public struct DebtorUninvoicedReservationsStruct
    {
        public decimal RunningTotal { get; set; }
        /// <summary>
        /// Null in a default instance, so it must be created before adding; copies of the outer
        /// struct share this one list.
        /// </summary>
        public List<DebtorUninvoicedReservations> DebtorReservations { get; set; }
    }

    /// <summary>
    /// One reservation entry of the list above; Arrival reads as DateTime.MinValue when never
    /// assigned.
    /// </summary>
    public struct DebtorUninvoicedReservations
    {
        public int ResID { get; set; }
        public string DebtorName { get; set; }
        public decimal Balance { get; set; }
        public DateTime Arrival { get; set; }
    }

    /// <summary>
    /// Int32, String and Decimal are the same types as int, string and decimal, so ReservationID
    /// and Reservations are both 32-bit ints. StatusID and Status are stored separately and nothing
    /// keeps the text matching the id.
    /// </summary>
    public struct VerifyTransactionsStruct
    {
        public Int32 ReservationID { get; set; }
        public String DebtorName { get; set; }
        public String ReservationType { get; set; }
        public Decimal AmountDuo { get; set; }
        public Int32 StatusID { get; set; }
        public String Status { get; set; }
        public int Reservations { get; set; }
    }

    /// <summary>
    /// Filter parameters for transaction verification; pStartDate and pEndDate are independent, so
    /// nothing here rejects a start after the end, and both default to DateTime.MinValue.
    /// </summary>
    public struct TransactionsVerifyStruct
    {
        public bool pVerifyZeroValueAccom { get; set; }
        public bool pPayments { get; set; }
        public bool pExpenses { get; set; }
        public DateTime pStartDate { get; set; }
        public DateTime pEndDate { get; set; }
    }

    /// <summary>
    /// The only class here, so instances are shared by reference: a change made through one
    /// variable is seen by every holder, unlike the copied structs around it. The age buckets and
    /// Balance are separate decimals; Current 100 and Days30 50 do not make Balance 150 unless the
    /// caller sets it.
    /// </summary>
    public class DebtorAgeing
    {
        public int AccountID { get; set; }
        public int AccountTypeID { get; set; }
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public string DebtorName { get; set; }
        public string GroupName { get; set; }
        public decimal Current { get; set; }
        public decimal Days7 { get; set; }
        public decimal Days30 { get; set; }
        public decimal Days60 { get; set; }
        public decimal Days90 { get; set; }
        public decimal Days120 { get; set; }
        public decimal Balance { get; set; }
        public DateTime Arrival { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Both arrays are null until assigned and hold ids as text, while ReservationID above is
        /// an int, so matching the two needs a conversion.
        /// </summary>
        public string[] InvoiceIDs { get; set; }
        public string[] ReservationIDs { get; set; }
        public string ContactDisplayText { get; set; }
    }

    /// <summary>
    /// Reservation line with its status as a bare int, so any value can be stored; Amount is
    /// decimal and both dates default to DateTime.MinValue.
    /// </summary>
    public struct DebtorReservationsByStatus
    {
        public int ReservationID { get; set; }
        public string GuestName { get; set; }
        public string ProductName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public decimal Amount { get; set; }
        public int ReservationStatusID { get; set; }
    }

    /// <summary>
    /// One summary row per reservation status: count and amount are set by the caller, not derived
    /// from rows such as VerifyTransactionsStruct.
    /// </summary>
    public struct AllResersTransactionsStruct
    {
        public int ReservationStatusID { get; set; }
        public string ReservationStatusName { get; set; }
        public int ReservationsCount { get; set; }
        public decimal AmountDuo { get; set; }
    }

    /// <summary>
    /// Review record with int results and float scores; no nullable types are used, so a missing
    /// score reads as 0 and a missing date as DateTime.MinValue.
    /// </summary>
    public struct Survey
    {
        public int SurveyID { get; set; }
        public int VenueID { get; set; }
        public int ContactID { get; set; }
        public int ReservationID { get; set; }
        public DateTime CompletedDate { get; set; }
        public int Result1 { get; set; }
        public int Result2 { get; set; }
        public int Result3 { get; set; }
        public float ReviewScore { get; set; }
        public float ValueScore { get; set; }
        public float CleanScore { get; set; }
        public float FacilitiesScore { get; set; }
        public float LocationScore { get; set; }
        public float ServiceScore { get; set; }
        public float StaffScore { get; set; }
        public float ComfortScore { get; set; }
        public string BDCReviewID { get; set; }
        public string Link { get; set; }
        public string Reply { get; set; }
        /// <summary>
        /// With no reply recorded, DateReplied stays DateTime.MinValue and RepliedUserID 0, the
        /// same values as a default instance.
        /// </summary>
        public DateTime DateReplied { get; set; }
        public int RepliedUserID { get; set; }
        public string Source { get; set; }
        public string Reviewer { get; set; }
        public string ReviewHeader { get; set; }
        public string Positive { get; set; }
        public string Negative { get; set; }
        public bool ReviewerIsGenius { get; set; }
        public string HotelCode { get; set; }
    }

    public partial struct VenueChannelInfo
    {
        /// <summary>
        /// Groups a channel, the venue's link to it and product ids; copies of this struct share
        /// the same ProductIDs list, which is null by default.
        /// </summary>
        public OnlineChannelModel Channel { get; set; }
        public OnlineVenueChannelModel VenueChannel { get; set; }
        public List<int> ProductIDs { get; set; }
    }

    /// <summary>
    /// Version parts as ints with no comparison logic; ordering two versions is left to callers.
    /// </summary>
    public struct VersionStruct
    {
        public int _Major { get; set; }
        public int _Minor { get; set; }
        public int _Build { get; set; }
        public int _Revision { get; set; }
    }

    /// <summary>
    /// Flag and message carried side by side; Message can be set whether NeedUpgrade is true or
    /// false.
    /// </summary>
    public struct UpgradeStruct
    {
        public bool NeedUpgrade { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Version parts kept as strings, unlike VersionStruct's ints, so they need parsing before
    /// numeric comparison: as text "10" sorts before "9".
    /// </summary>
    public struct VersionFile
    {
        public string Major { get; set; }
        public string Minor { get; set; }
        public string Build { get; set; }
        public string UpgradeFileName { get; set; }
    }

    /// <summary>
    /// Flat channel settings record covering commission, addresses, contacts, invoice and pro forma
    /// text, levies, tax, banking and web colours. Every member is an independent auto-property, so
    /// pairs such as UseTax and TaxPercentage, or InvoiceBanking and the bank fields, agree only if
    /// the filling code keeps them so.
    /// </summary>
    public struct SdlChannel
    {
        public Int32 ChannelID { get; set; }
        public Int32 IntegratorID { get; set; }
        public string IntegratorName { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Each commission block pairs a float percentage with decimal fixed and monthly amounts
        /// and an Int32 currency; combining the float with the decimals needs an explicit cast, as
        /// float and decimal have no implicit conversion.
        /// </summary>
        public float VenueCommPerc { get; set; }
        public decimal VenueCommAmount { get; set; }
        public decimal VenueCommMontlyAmount { get; set; }
        public Int32 VenueCommCurrency { get; set; }
        public float LordaliaCommPerc { get; set; }
        public decimal LordaliaCommAmount { get; set; }
        public decimal LordaliaCommMontlyAmount { get; set; }
        public Int32 LordaliaCommCurrency { get; set; }
        /// <summary>
        /// DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CommencementDate { get; set; }
        public float DepositPerc { get; set; }
        public string CurrencySymbol { get; set; }
        public string PostalAddress { get; set; }
        public string PostalProv { get; set; }
        public string PostalCode { get; set; }
        public string PostalCity { get; set; }
        /// <summary>
        /// PostalCountryID is Int32 and PhysicalCountryID int; they are the same type.
        /// </summary>
        public Int32 PostalCountryID { get; set; }
        public string PhysicalAddress { get; set; }
        public string PhysicalProv { get; set; }
        public string PhysicalCode { get; set; }
        public string PhysicalCity { get; set; }
        public int PhysicalCountryID { get; set; }
        public string AdminLastname { get; set; }
        public string AdminFirstname { get; set; }
        public string AdminCel { get; set; }
        public string AdminTell { get; set; }
        public string AdminFax { get; set; }
        public string AdminEmail { get; set; }
        public string TechicalLastname { get; set; }
        public string TechicalFirstname { get; set; }
        public string TechicalCell { get; set; }
        public string TechicalTell { get; set; }
        public string TechicalFax { get; set; }
        public string TechicalEmail { get; set; }
        public bool CommissionDeducted { get; set; }
        public bool GuestPays { get; set; }
        public bool PrivateChannel { get; set; }
        public bool Authorised { get; set; }
        /// <summary>
        /// Arrival and departure times are plain strings, so the type enforces no time format.
        /// </summary>
        public string TimeArrive { get; set; }
        public string TimeDepart { get; set; }
        public string ContactText1Label { get; set; }
        public string ContactText2Label { get; set; }
        public string ReservationText1 { get; set; }
        public string ReservationText2 { get; set; }
        public string ReservationText3 { get; set; }
        public string ReservationText4 { get; set; }
        public string Child1Label { get; set; }
        public string Child2Label { get; set; }
        public string Child3Label { get; set; }
        public bool UseTax { get; set; }
        public float TaxPercentage { get; set; }
        /// <summary>
        /// System.Drawing.Color members default to Color.Empty, whose IsEmpty is true, which tells
        /// an unset colour apart from one set to black.
        /// </summary>
        public Color WebsiteBackgroundColor { get; set; }
        public Color WebsitePanelColor { get; set; }
        public Color WebsitePanelFontColor { get; set; }
        public Color WebsitePanelBodyColor { get; set; }
        public Color WebsitePanelBodyFontColor { get; set; }
        public Color WebsiteGridHeaderColor { get; set; }
        public Color WebsiteGridHeaderFontColor { get; set; }
        public Color WebsiteButtonBackgroundColor { get; set; }
        public Color WebsiteButtonFontColor { get; set; }
        public Color WebsiteButtonHoverBackgroundColor { get; set; }
        public Color WebsiteButtonHoverFontColor { get; set; }
        public Color WebsiteCalendarSoldColor { get; set; }
        public Color WebsiteCalendarCurrentDateColor { get; set; }
        public Color WebsiteCalendarSpecialsColor { get; set; }
        public bool OwnWebsiteChannel { get; set; }
        public bool UseChannelColors { get; set; }
        public string Font { get; set; }
        public Int32 CompanySourceChannelID { get; set; }
        public bool IsLiteChannel { get; set; }
        public bool IsWhitelabel { get; set; }
        public bool ShowMultipleVenues { get; set; }
        public String VCSTerminal { get; set; }
        public bool ShowExtraAvailability { get; set; }
        public String DefaultCountry { get; set; }
        public float ConfirmationDepositPercentage { get; set; }
        /// <summary>
        /// Two levies as parallel numbered fields rather than a collection: name, float percentage,
        /// accommodation-only flag, int rate type and, further down, a package-extras flag each; a
        /// third levy would need new members.
        /// </summary>
        public string Levy1Name { get; set; }
        public string Levy2Name { get; set; }
        public float Levy1Percentage { get; set; }
        public float Levy2Percentage { get; set; }
        public bool Levy1AccomOnly { get; set; }
        public bool Levy2AccomOnly { get; set; }
        public int Levy1RateType { get; set; }
        public int Levy2RateType { get; set; }
        public string TaxName { get; set; }
        public bool AllowInvoiceCancel { get; set; }
        public bool InvoiceSummaryDisplayed { get; set; }
        public bool ApplyLevy1OnPackageExtras { get; set; }
        public bool ApplyLevy2OnPackageExtras { get; set; }
        public string CancellationPolicy { get; set; }
        public string InvoiceHeader { get; set; }
        public string ProFormaHeader { get; set; }
        public string LevyHeading { get; set; }
        public string InvoiceMessage { get; set; }
        public string ProFormaMessage { get; set; }
        public string BankName { get; set; }
        public string BankBranchName { get; set; }
        public string BankBranchCode { get; set; }
        public string BankAccountHolder { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankSwiftCode { get; set; }
        public bool InvoiceBanking { get; set; }
        public bool ProFormaBanking { get; set; }
        public bool InvoiceCancel { get; set; }
        public bool ProFormaCancel { get; set; }
        public string CompanyRegNo { get; set; }
        public string VATRegNo { get; set; }
        public string Website { get; set; }
        public string CompanyInvoiceName { get; set; }
        public int SourceChannelID { get; set; }
        public string FacebookPageID { get; set; }
        /// <summary>
        /// Days and the date-created flag are stored separately; the type applies neither to any
        /// date.
        /// </summary>
        public int DepositDueDays { get; set; }
        public bool DepositDueFromDateCreated { get; set; }
        /// <summary>
        /// PayGateCompanyID is a 64-bit long, unlike the Int32 ids elsewhere in this struct.
        /// </summary>
        public long PayGateCompanyID { get; set; }
        public string PayGatePassword { get; set; }
    }

    /// <summary>
    /// Venue-channel link with four rate slots spread over suffixed members: the unsuffixed member
    /// is slot 1, then 2, 3 and 4, for rate names and ids, company variants, included-price text,
    /// specials, minimum stay and close-on-arrival or departure flags.
    /// </summary>
    public struct SdlVenueChannel
    {
        public Int32 VenueID { get; set; }
        public Int32 ChannelID { get; set; }
        public Int32 RateNameID { get; set; }
        public Int32 RateNameID2 { get; set; }
        public Int32 RateNameID3 { get; set; }
        public Int32 RateNameID4 { get; set; }
        public string RateName { get; set; }
        public string RateName2 { get; set; }
        public string RateName3 { get; set; }
        public string RateName4 { get; set; }
        public string CompanyRateName { get; set; }
        public string CompanyRateName2 { get; set; }
        public string CompanyRateName3 { get; set; }
        public string CompanyRateName4 { get; set; }
        public Int32 CompanyRateNameID { get; set; }
        public Int32 CompanyRateNameID2 { get; set; }
        public Int32 CompanyRateNameID3 { get; set; }
        public Int32 CompanyRateNameID4 { get; set; }
        public string IncludedPriceText { get; set; }
        public string IncludedPriceText2 { get; set; }
        public string IncludedPriceText3 { get; set; }
        public string IncludedPriceText4 { get; set; }
        public string CompanyIncludedPriceText { get; set; }
        public string CompanyIncludedPriceText2 { get; set; }
        public string CompanyIncludedPriceText3 { get; set; }
        public string CompanyIncludedPriceText4 { get; set; }
        public Int32 IntegratorID { get; set; }
        public float CommissionPerc { get; set; }
        public decimal CommAmount { get; set; }
        public decimal CommMonthly { get; set; }
        public float DepositPerc { get; set; }
        public string CurrencySymbol { get; set; }
        public int CurrencyNumber { get; set; }
        public string FacebookPageID { get; set; }
        public bool SpecialsApply { get; set; }
        public bool SpecialsApply2 { get; set; }
        public bool SpecialsApply3 { get; set; }
        public bool SpecialsApply4 { get; set; }
        public bool SaveComms { get; set; }
        public bool AcceptedContract { get; set; }
        /// <summary>
        /// The same rates can also appear here as a list; nothing keeps this list in step with the
        /// numbered slot fields, and it is null by default and shared between copies.
        /// </summary>
        public List<VenueChannelRatesStruct> Rates { get; set; }
        public bool SMSVenue { get; set; }
        public bool SMSGuest { get; set; }
        public bool EmailVenue { get; set; }
        public bool EmailGuest { get; set; }
        public string MobileNo { get; set; }
        public string Emails { get; set; }
        /// <summary>
        /// Minimum stays default to 0, the same value a default instance holds.
        /// </summary>
        public int MinimumStay { get; set; }
        public int MinimumStay2 { get; set; }
        public int MinimumStay3 { get; set; }
        public int MinimumStay4 { get; set; }
        public bool CloseOnArrival { get; set; }
        public bool CloseOnArrival2 { get; set; }
        public bool CloseOnArrival3 { get; set; }
        public bool CloseOnArrival4 { get; set; }
        public bool CloseOnDeparture { get; set; }
        public bool CloseOnDeparture2 { get; set; }
        public bool CloseOnDeparture3 { get; set; }
        public bool CloseOnDeparture4 { get; set; }
    }

    /// <summary>
    /// One rate entry identified by ChannelID, VenueID and RateNameID, with RateCode and
    /// included-price text as free strings.
    /// </summary>
    public struct VenueChannelRatesStruct
    {
        public int ChannelID { get; set; }
        public int VenueID { get; set; }
        public string RateName { get; set; }
        public int RateNameID { get; set; }
        public string RateCode { get; set; }
        public string IncludedPriceText { get; set; }
    }


    /// <summary>
    /// Parameters for completing task notes; List&lt;int&gt; enforces nothing, so pNoteIDs may be
    /// null, empty or hold duplicates.
    /// </summary>
    public struct CompleteEmployeeTaskNotesParams
    {
        public List<int> pNoteIDs { get; set; }
        public int pActiveUserID { get; set; }
    }
    
    public struct UserDetails
    {
        public string userName { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// month is free text; a default instance has invalid false, so an unset entry reads as valid.
    /// </summary>
    public struct ValidRateMonths
    {
        public string month { get; set; }
        public bool invalid { get; set; }
    }
    
    public struct DiscountReasons
    {
        public int ID { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// FileSize is a separate Int32, so the type does not check it against FileData's length;
    /// WebGUIDno defaults to Guid.Empty and the flags to false.
    /// </summary>
    public struct VenueImageSaveStruct
    {
        public Int32 ImageID { get; set; }
        public Int32 FileSize { get; set; }
        public string FileData { get; set; }
        public Guid WebGUIDno { get; set; }
        public bool IsGalleryImage { get; set; }
        public int BDCTagID { get; set; }
        public bool IsMain { get; set; }
        public bool ImageChanged { get; set; }
    }

    public struct VenueGOATextStruct
    {
        public string VenueGOAText { get; set; }
    }

    /// <summary>
    /// Image read shape with m-prefixed names; mImage is a string and mWebGUID defaults to
    /// Guid.Empty.
    /// </summary>
    public struct VenueImageStruct
    {
        public Int32 mImageID { get; set; }
        public string mImage { get; set; }
        public Guid mWebGUID { get; set; }
        public bool mIsGalleryImage { get; set; }
        public int mBDCTagID { get; set; }
    }

    /// <summary>
    /// Product entry for ordering a display; Index and Selected are set by the caller and not
    /// checked for gaps or duplicates.
    /// </summary>
    public struct ProductDisplaySequence
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Selected { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// A TypeStruct paired with an int Sequence; copying this struct copies ConferenceSetupType's
    /// fields only if TypeStruct is itself a struct.
    /// </summary>
    public struct ConferenceDisplaySequence
    {
        public TypeStruct ConferenceSetupType { get; set; }
        public int Sequence { get; set; }
    }

    /// <summary>
    /// Product, storage area and available balance as a decimal, so fractional quantities fit.
    /// </summary>
    public struct TransferProductStruct
    {
        public int ProductID { get; set; }
        public int StorageAreaID { get; set; }
        public decimal BalanceAvail { get; set; }
    }

    /// <summary>
    /// Amount and TaxAmount sit side by side with TaxID; the struct neither says whether Amount
    /// includes tax nor computes one from the other.
    /// </summary>
    public struct InvoiceAmount
    {
        public decimal Amount { get; set; }
        public decimal TaxAmount { get; set; }
        public int TaxID { get; set; }
    }

    /// <summary>
    /// Two id lists, both null by default and shared between copies of the struct.
    /// </summary>
    public struct SavedContactIntanceStruct
    {
        public List<int> OldInstances { get; set; }
        public List<int> NewInstances { get; set; }
    }

    /// <summary>
    /// One DataTables kind, a list of ids and a single IsActive value held for the whole list.
    /// </summary>
    public struct ActivateDataTableItem
    {
        public DataTables Type { get; set; }
        public List<int> IDs { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Comments is one string and POSComments a separate list, kept apart; Qty is an int, so
    /// fractional quantities do not fit.
    /// </summary>
    public struct PosProcessStruct
    {
        public int TransactionID { get; set; }
        public int CategoryID { get; set; }
        public int Qty { get; set; }
        public string Comments { get; set; }
        public string ProcessMessage { get; set; }
        public List<string> POSComments { get; set; }
    }

    /// <summary>
    /// Rule entry with SMS and document switches; DOCName and DOCID are stored separately and
    /// nothing keeps them matching.
    /// </summary>
    public struct AutomateEntry
    {
        public bool Active { get; set; }
        public bool SendSMS { get; set; }
        public bool SendDOC { get; set; }
        public int RuleValue { get; set; }
        public string SMSText { get; set; }
        public string DOCName { get; set; }
        public int DOCID { get; set; }
    }

    /// <summary>
    /// Contact numbers are strings, so leading zeros and symbols such as + are kept as entered.
    /// </summary>
    public struct AgentDetails
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public string Cell { get; set; }
        public string Email { get; set; }
        public string Skype { get; set; }
    }

    /// <summary>
    /// Extra product choice with adult and child amounts as separate decimals; Ammount is the
    /// member's name as declared.
    /// </summary>
    public struct CustomRateExtraProductDisplay
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public decimal Ammount { get; set; }
        public decimal ChildrenAmount { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>
    /// UnallocatedAmount and TotalAmountReceived are independent: a 500 receipt with 300 allocated
    /// shows 200 only if the caller stores 200. The three dates default to DateTime.MinValue.
    /// </summary>
    public struct DebtorsUnallocatedStruct
    {
        public int TransactionID { get; set; }
        public string CompanyName { get; set; }
        public DateTime DateEffective { get; set; }
        public DateTime BankDate { get; set; }
        public DateTime DateCreated { get; set; }
        public string Comments { get; set; }
        public decimal UnallocatedAmount { get; set; }
        public decimal TotalAmountReceived { get; set; }
    }

    /// <summary>
    /// Suspense row keyed by several ids, any of which may be 0; the four money fields are not
    /// summed here and Saved defaults to false.
    /// </summary>
    public struct SuspenseDetails
    {
        public int SuspenseID { get; set; }
        public int MonthEndID { get; set; }
        public int ReservationID { get; set; }
        public int PosTabID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public decimal Deposits { get; set; }
        public decimal Payments { get; set; }
        public decimal CreditNotes { get; set; }
        public decimal DebtorsBalance { get; set; }
        public DateTime DateEffective { get; set; }
        public bool Saved { get; set; }
    }

    /// <summary>
    /// Stock transfer grid row. Quantities to move are split into master and smaller units as ints,
    /// while balances and costs are decimals; nothing here converts between units or derives
    /// TotalCost from CostPricePerUnit.
    /// </summary>
    public struct TransferProductTableDisplay
    {
        public int ProductID { get; set; }
        public int SmallUnitsProductID { get; set; }
        public int StorageAreaID { get; set; }
        public decimal BalanceAvail { get; set; }
        public decimal CurrentBalanceInAllStorageAreas { get; set; }
        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
        public decimal CostPricePerUnit { get; set; }
        public decimal TotalCost { get; set; }
        /// <summary>
        /// Category and subcategory ids are held as strings, not ints.
        /// </summary>
        public List<string> CategoryIDs { get; set; }
        public List<string> SubCategoryIDs { get; set; }
        public bool IsBulkProduct { get; set; }
        public decimal SalesQty { get; set; }
        public string MeasurementTypeID { get; set; }

        public int MasterUnitsToTransfer { get; set; }
        public int SmallerUnitsToTransfer { get; set; }

        public int UnitsToTransfer { get; set; }
        /// <summary>
        /// UnitsToTransferTag is decimal while UnitsToTransfer is int, so the two can differ by a
        /// fraction.
        /// </summary>
        public decimal UnitsToTransferTag { get; set; }
        public string MasterUnitsOnHandDisplay { get; set; }
        public decimal MasterUnitsOnHand { get; set; }
        public string SmallUnitsAvalableDisplay { get; set; }
        public decimal SmallUnitsAvalable { get; set; }
        public decimal AverageUnitPrice { get; set; }
        public decimal TotalAverageCost { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>
    /// Calendar room row holding colours twice: as strings and as Color values with a C suffix.
    /// Nothing here converts one form into the other.
    /// </summary>
    public struct CalendarRoom
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }
        public string ProductTypeDescription { get; set; }

        public int HouseKeepingLocation { get; set; }

        public bool Is24Hours { get; set; }
        public string StatusColor { get; set; }
        public string StatusForeColor { get; set; }

        public string ForeColor { get; set; }
        public string BackColor { get; set; }
        public Color StatusColorC { get; set; }
        public Color StatusForeColorC { get; set; }
        public Color ForeColorC { get; set; }
        public Color BackColorC { get; set; }

        public int DisplayIndex { get; set; }
    }

    /// <summary>
    /// Conference booking row; FromTime, ToTime and Balance are strings, so arithmetic on Balance
    /// needs parsing first. Guests is null by default.
    /// </summary>
    public struct ConferenceCalenderReservation
    {
        public int ReservationID { get; set; }
        public int ConfReservationID { get; set; }
        public int ProductID { get; set; }
        public int Pax { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }

        public string FromTime { get; set; }
        public string ToTime { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string ForeColor { get; set; }
        public string BackColor { get; set; }
        public int ReservationStatusID { get; set; }
        public string ReservationStatusName { get; set; }

        public string Remarks { get; set; }

        public string BookedBy { get; set; }
        public string Balance { get; set; }

        public string RoomName { get; set; }

        public List<string> Guests { get; set; }
    }

    /// <summary>
    /// RoomCount and the per-date Availability list are independent, so nothing caps Available at
    /// RoomCount.
    /// </summary>
    public struct CalendarRoomTypeAvailability
    {
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public int RoomCount { get; set; }

        public List<CalendarAvailability> Availability { get; set; }
    }

    /// <summary>
    /// Rate shown on the calendar with the product types it covers; ProductTypeIDs is null until
    /// assigned.
    /// </summary>
    public struct RoomDisplayRate
    {
        public int RateNameID { get; set; }
        public string RateName { get; set; }
        public string RateType { get; set; }

        public bool IsPackageInclusive { get; set; }
        public bool IsPackage { get; set; }

        public List<int> ProductTypeIDs { get; set; }

        public SdhMonthRatesModel MonthRates { get; set; }
    }

    /// <summary>
    /// Available is a signed int, so the type also allows negative counts.
    /// </summary>
    public struct CalendarAvailability
    {
        public DateTime Date { get; set; }
        public int Available { get; set; }
    }

    /// <summary>
    /// Waitlist span; both dates default to DateTime.MinValue.
    /// </summary>
    public struct CalendarWaitlist
    {
        public int WaitlistID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
    }

    /// <summary>
    /// Room status with colours as strings rather than Color values.
    /// </summary>
    public struct CalendarRoomStatus
    {
        public int ProductStatusID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ForeColor { get; set; }
        public string BackColor { get; set; }
    }

    /// <summary>
    /// Calendar booking cell with folio ids, times as strings, guest counts, colours, names and
    /// split balances. ReservationStatusID and the ReservationStatus model are both present and
    /// nothing keeps them matching.
    /// </summary>
    public struct CalendarReservation
    {
        public int ReservationID { get; set; }
        public int GroupReservationFolio { get; set; }
        public int ConfReservationFolio { get; set; }
        public int ProductID { get; set; }
        public int ReservationStatusID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }

        public string StartTime { get; set; }
        public string EndTime { get; set; }

        /// <summary>
        /// Guest counts are Int16: adding two gives an int, so a sum needs a cast back, e.g.
        /// (short)(Adults + Child1), and values over 32767 do not fit.
        /// </summary>
        public Int16 Adults { get; set; }
        public Int16 Child1 { get; set; }
        public Int16 Child2 { get; set; }
        public Int16 Child3 { get; set; }

        public string ForeColor { get; set; }
        public string BackColor { get; set; }
        public bool IsSpecialColor { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Is24Hours { get; set; }
        public bool IsTentative { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// Guest and company balances are stored separately; their total is not kept here.
        /// </summary>
        public decimal BalanceGuest { get; set; }
        public decimal BalanceCompany { get; set; }

        public string Remarks { get; set; }

        public string RoomName { get; set; }
        public int ContactID { get; set; }
        public SdlReservationStatusModel ReservationStatus { get; set; }

        public int AgentID { get; set; }
        public int OtherAccountID { get; set; }
        public int ChannelID { get; set; }
        public string BookedByAccountName { get; set; }
    }

    /// <summary>
    /// Tag for a cash-up row: transaction kind, account, payment type and sub item, all set by the
    /// caller.
    /// </summary>
    public struct TransTagStruct
    {
        public CashupTranType pType { get; set; }
        public int AccountID { get; set; }
        public string Description { get; set; }
        public int PaymentTypeID { get; set; }
        public string SubItem { get; set; }

        // SdTransactions.ProductTypeType of a POS sale, whose CategoryID is a sales product type (Cashup's charge
        // data): the POS transactions' kind
        public enum ProductTypeTypes
        {
            /// <summary>
            /// Inside this struct the bare name ProductTypeTypes resolves to the nested enum
            /// itself, so the initializer qualifies it through Enums; SalesTypes then has the same
            /// numeric value as that POS member.
            /// </summary>
            SalesTypes = Enums.ProductTypeTypes.POS,
        }
    }

    /// <summary>
    /// Tag is a struct, so assigning it copies its fields; the two name lists are shared between
    /// copies and null by default.
    /// </summary>
    public struct CashupSubRowPostingData
    {
        public DisplayData DisplayData { get; set; }
        public List<string> ChargedCategoryNames { get; set; }
        public List<string> ChargedPostedCategoryNames { get; set; }
        public TransTagStruct Tag { get; set; }
    }

    /// <summary>
    /// Per-user calendar display settings; the size fields default to 0 and nothing here sets a
    /// minimum.
    /// </summary>
    public struct CalendarProperties
    {
        public int UserID { get; set; }
        public bool Draw3D { get; set; }

        public bool ShowName { get; set; }
        public bool ShowSurname { get; set; }
        public bool ShowGroupNames { get; set; }

        public CalendarThemes Theme { get; set; }

        public int CellSize { get; set; }
        public int RoomDescSize { get; set; }

        public int RoomsVisibleSimultaneously { get; set; }
    }
    /// <summary>
    /// Charges, Expenses, Payments and Balance are independent: charges 300 and payments 100 give
    /// Balance 200 only if the caller stores it.
    /// </summary>
    public struct NoShowReservations
    {
        public int ReservationID { get; set; }
        public string Room { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
        public DateTime Arrival { get; set; }
        public DateTime Departure { get; set; }
        public int ReservationStatusID { get; set; }
        public string Status { get; set; }
        public decimal Charges { get; set; }
        public decimal Expenses { get; set; }
        public decimal Payments { get; set; }
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// One payment type's amount within a cash-up; PaymentTypeID and CashupID are plain ints with
    /// no link enforced.
    /// </summary>
    public struct UserCashupPayments
    {
        public int PaymentTypeID { get; set; }
        public int CashupID { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
