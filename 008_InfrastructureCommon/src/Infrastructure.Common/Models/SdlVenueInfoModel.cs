/*
 * Holds one venue's settings as a flat set of public, settable properties. These cover document
 * flags and templates, messages, tax codes, accounting links, payment and bank details, addresses,
 * online-booking rules and web listing data. Apart from three computed flags, every member is an
 * auto-property, so a new instance reads the type's default until a caller assigns it: false, 0,
 * null, or DateTime.MinValue for the dates. The exceptions are the three list properties, which
 * start empty. The only shared state is IDPrefix, which IsSymDSActive, IsSymDSMaster and
 * IsSymDSSlave recompute on every read, so properties may be assigned in any order.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// No constructor is declared, so the class has the implicit public parameterless one and is
    /// filled by assigning properties, for example with an object initializer; no member checks,
    /// converts or cross-validates what is stored.
    /// </summary>
    public class SdlVenueInfoModel
    {
        /// <summary>
        /// A plain int with no enum or range check here, so an unset value and an explicit 0 read
        /// the same.
        /// </summary>
        public int DepositAccType { get; set; }

        /// <summary>
        /// Percentages and review scores in this class are float, while money amounts further down
        /// are decimal; this class does not fix whether a percentage is stored as a fraction or as
        /// a whole number.
        /// </summary>
        public float ConfPaymentPercentage { get; set; }

        // the venue's push notifications: to the touch (mobile) clients by topic, through the Pusher relay, and the
        // GreenPay venues' tag on the sign-in notices (no SdVenues columns: set where a venue uses them)
        public bool UsesTouchNotifications { get; set; }
        public bool IsUsingPusher { get; set; }
        public bool IsGreenPayVenue { get; set; }

        /// <summary>
        /// An int that starts at 0; AllocationDays further down is a separate property, and neither
        /// is derived from or kept in step with the other.
        /// </summary>
        public int AllocDays { get; set; }

        public bool UseOLDDocs { get; set; }

        public bool UseHTMLInvoices { get; set; }

        /// <summary>
        /// Independent of RoundAccommAmounts further down; each bool is set on its own and both
        /// start false.
        /// </summary>
        public bool RoundAccAmnts { get; set; }

        public int NumberOfRooms { get; set; }

        public bool CommOnInvoice { get; set; }

        public bool CommOnAccomOnly { get; set; }

        public bool UseDebtors { get; set; }

        public bool WlistAsQuotes { get; set; }

        public bool RecordInternetPayments { get; set; }

        /// <summary>
        /// Paired in use with ContactDatabaseName near the postal address fields; both are plain
        /// strings and are null on a new instance.
        /// </summary>
        public string ContactDatabaseServer { get; set; }

        public string CompanyRegNo { get; set; }

        public bool DrawStockFromMainStorage { get; set; }

        public bool RequestBackup { get; set; }

        /// <summary>
        /// The meal boundaries are strings, not TimeSpan, so no parsing or format check happens
        /// here; whatever text is stored is returned as is, and an unset one reads null.
        /// </summary>
        public string BreakfastEndTime { get; set; }

        public string LunchEndTime { get; set; }

        public string DinnerStartTime { get; set; }

        public string DinnerEndTime { get; set; }

        public bool SetIntCatTaxed { get; set; }

        public bool PostPaymentsSummary { get; set; }

        /// <summary>
        /// Each linked accounting item is held as a code string, a description string, a long ID
        /// and a nullable Guid; nothing here keeps those four in agreement with each other.
        /// </summary>
        public string SupplierPrefix { get; set; }

        public string PastelDeliveryCode { get; set; }

        public string PastelDeliveryDescription { get; set; }

        public long PastelDeliveryID { get; set; }

        /// <summary>
        /// Nullable&lt;Guid&gt; means a new instance holds null here rather than Guid.Empty; the
        /// other Guid? properties below behave the same way.
        /// </summary>
        public Nullable<Guid> PastelDeliveryGuid { get; set; }

        public string PastelSupDiscCode { get; set; }

        public string PastelSupDiscDescription { get; set; }

        public long PastelSupDiscID { get; set; }

        public Nullable<Guid> PastelSupDiscGuid { get; set; }

        /// <summary>
        /// The Guid for this deposit link is a separate property, PastelDepositGuid, declared
        /// further down rather than beside it.
        /// </summary>
        public long PastelDepositID { get; set; }

        public long PastelRCDepositID { get; set; }

        public string PastelRCDepositCode { get; set; }

        public string PastelRCDepositDescription { get; set; }

        public string PastelCreateItemCode { get; set; }

        public string PastelCreateItemDescription { get; set; }

        public string AccountingAnalysisTypeID { get; set; }

        public string PastelPurchasesTaxItemCode { get; set; }

        /// <summary>
        /// Three independent flags; nothing in this class stops more than one of them being true at
        /// the same time.
        /// </summary>
        public bool MapByCategory { get; set; }

        public bool MapBySubCategory { get; set; }

        public bool MapRevCentres { get; set; }

        public string AccAnalysisTypeDescription { get; set; }

        public Nullable<Guid> PastelDepositGuid { get; set; }

        public string AccountingCompanyName { get; set; }

        /// <summary>
        /// Five float scores, each 0 on a new instance; the total is stored, not computed from the
        /// other four.
        /// </summary>
        public float ReviewTotalScore { get; set; }

        public float ReviewCleanScore { get; set; }

        public float ReviewLocationScore { get; set; }

        public float ReviewComfortScore { get; set; }

        public float ReviewValueScore { get; set; }

        public bool ShowRatePDF { get; set; }

        public long PastelCatDeposit { get; set; }

        /// <summary>
        /// The Banking, Package and Cancel flags repeat for many document kinds: casual and debtor
        /// invoices and proformas here, the plain kinds from InvoiceBanking on, and Conf-prefixed
        /// and credit note sets near the end. Each is an independent bool that starts false.
        /// </summary>
        public bool CasualInvoiceBanking { get; set; }
        public bool CasualInvoicePackage { get; set; }
        public bool CasualInvoiceCancel { get; set; }

        public bool CasualProformaBanking { get; set; }
        public bool CasualProformaPackage { get; set; }
        public bool CasualProformaCancel { get; set; }

        public bool DebtorInvoiceBanking { get; set; }
        public bool DebtorInvoicePackage { get; set; }
        public bool DebtorInvoiceCancel { get; set; }

        public bool DebtorProformaBanking { get; set; }
        public bool DebtorProformaPackage { get; set; }
        public bool DebtorProformaCancel { get; set; }

        /// <summary>
        /// Two separate string slots rather than a list; each is null until set.
        /// </summary>
        public string AutomatedNotifyEmail1 { get; set; }

        public string AutomatedNotifyEmail2 { get; set; }

        /// <summary>
        /// Document references like this one and the Confirm*DocumentID fields are plain ints, so
        /// an unset one reads 0; this class does not check that the ID refers to anything.
        /// </summary>
        public int PreCheckInHTMLDocID { get; set; }

        public bool CreateNoteOnGuestPreCheckIn { get; set; }

        public bool CreateNoteOnEGuestFormComplete { get; set; }

        public bool CreateNoteOnManualPayment { get; set; }

        /// <summary>
        /// Message and subject texts are stored verbatim; null on a new instance, with no default
        /// text supplied here.
        /// </summary>
        public string EGuestMessage { get; set; }

        public string EGuestEmailSubject { get; set; }

        public string CheckInEmailSubject { get; set; }

        public string PreCheckInMessage { get; set; }

        public string EnforcePhotoMessage { get; set; }

        public string EnforceImageMessage { get; set; }

        public string PhotoButtonText { get; set; }

        public string AttachPhotoButtonText { get; set; }

        public string CheckInEmailSMSBody { get; set; }

        public string OnlineReservationText { get; set; }

        public string ManualReservationText { get; set; }

        public bool DoAutoSendDocs { get; set; }

        public bool PreOrderProductsOnCheckInApp { get; set; }

        /// <summary>
        /// Four confirmation document IDs cover guest or company, each for a single or a group
        /// booking; all are independent ints.
        /// </summary>
        public int ConfirmGuestDocumentID { get; set; }

        public int ConfirmCompanyDocumentID { get; set; }

        public int ConfirmGroupGuestDocumentID { get; set; }

        public int ConfirmGroupCompanyDocumentID { get; set; }

        public string BookingcomMessage { get; set; }

        public bool AutoInvoiceBanking { get; set; }

        public bool AutoInvoicePackage { get; set; }

        public bool AutoInvoiceCancel { get; set; }

        public bool AutoSendAccomConfirmation { get; set; }

        public bool AutoSendConfConfirmation { get; set; }

        /// <summary>
        /// The flag and EmployeeNotifyID are independent, so the ID keeps whatever value it holds
        /// even while the flag is false; the group pair below works the same way.
        /// </summary>
        public bool EmployeeDoNotify { get; set; }
        
        public int EmployeeNotifyID { get; set; }

        public bool EmployeeGroupDoNotify { get; set; }
        
        public int EmployeeNotifyGroupID { get; set; }

        public bool AutoCancelReservations { get; set; }

        public string PersonalInfoAuthText { get; set; }

        public string MarketingAuthText { get; set; }

        public int DefaultCMSCalenderView { get; set; }

        /// <summary>
        /// Three plain ints; they are not linked to IDPrefix or to the IsSymDS flags computed from
        /// it.
        /// </summary>
        public int ReplicateOptionsMaster { get; set; }

        public int ReplicateOptionsSlave1 { get; set; }

        public int ReplicateOptionsSlave2 { get; set; }

        /// <summary>
        /// A single string, with no splitting or list form provided here.
        /// </summary>
        public string ReportServers { get; set; }

        public bool InvoiceSummarisePOSTrans { get; set; }

        public string BirthdayMessage { get; set; }

        public string BirthdayEmailSubject { get; set; }

        public string AnniversaryMessage { get; set; }

        public string AnniversaryEmailSubject { get; set; }

        public bool EnforceProvinceState { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so a new instance reads DateTime.MinValue rather than null.
        /// </summary>
        public DateTime LastBackupDate { get; set; }

        public bool Pastel_UseLiveSystem { get; set; }

        public bool PastelExludeSuppliersGRVs { get; set; }

        public bool PermitInHouseCheckedOutOnly { get; set; }

        public bool PermitActiveOutDayEnd { get; set; }

        /// <summary>
        /// An int day count starting at 0; no range check is applied here.
        /// </summary>
        public int ForceDayEndDays { get; set; }

        public bool EnforceOnCheckIn { get; set; }

        public bool SurveyActive { get; set; }

        public bool SurveyManualControl { get; set; }

        public string LevyHeading { get; set; }

        public bool ForceCashupsBeforeDayEnd { get; set; }

        public bool DayEndPaymentsByCaptureDate { get; set; }

        public bool ProtectInvoices { get; set; }

        public int DefaultCountryID { get; set; }

        public int DefaultTitleID { get; set; }

        /// <summary>
        /// Each online guest field has an Enforce flag here and a Show flag starting at
        /// ShowOnlineModeOfTravel; the two are independent, so this class accepts Enforce true with
        /// Show false.
        /// </summary>
        public bool EnforceOnlineModeOfTravel { get; set; }

        public bool EnforceOnlineBusinessSource { get; set; }

        public bool EnforceOnlineMobileNo { get; set; }

        public bool EnforceOnlineTelNo { get; set; }

        public bool EnforceOnlineAddress { get; set; }

        public bool EnforceOnlineNationality { get; set; }

        public bool EnforceOnlineIDPassport { get; set; }

        public bool ShowOnlineModeOfTravel { get; set; }

        public bool ShowOnlineBusinessSource { get; set; }

        public bool ShowOnlineMobileNo { get; set; }

        public bool ShowOnlineTelNo { get; set; }

        public bool ShowOnlineAddress { get; set; }

        public bool ShowOnlineNationality { get; set; }

        public bool ShowOnlineIDPassport { get; set; }

        public bool ShowAvailability { get; set; }

        public bool DisplayUnitsLeft { get; set; }

        public bool AllowPayLater { get; set; }

        public int ScaleEANCode { get; set; }

        /// <summary>
        /// Company and merchant identity strings; both null until set.
        /// </summary>
        public string CompanyName { get; set; }
        public string MerchantNumber { get; set; }

        public bool BlockPos { get; set; }

        public string AccountNumber { get; set; }

        public int AccountID { get; set; }

        /// <summary>
        /// The card type is an int ID, and number, holder and CVV are strings; nothing here formats
        /// or checks them.
        /// </summary>
        public int CCardTypeID { get; set; }

        public string CCardNumber { get; set; }

        public string CCardHolderName { get; set; }

        public string CCardCVVCode { get; set; }

        /// <summary>
        /// Expiry month and year are separate ints with no range check, so a new instance reads 0
        /// for both.
        /// </summary>
        public int CCardExpMonth { get; set; }

        public int CCardExpYear { get; set; }


        /// <summary>
        /// The bank account type is an int ID; the remaining bank details are free strings.
        /// </summary>
        public int BankAccountTypeID { get; set; }

        public string BankName { get; set; }

        public string BankBranchName { get; set; }

        public string BankBranchCode { get; set; }

        public string BankAccountHolder { get; set; }

        public string BankAccountNumber { get; set; }

        public string BankSwiftCode { get; set; }


        /// <summary>
        /// The work address block and the postal block below mirror each other: four strings plus
        /// an int country ID that reads 0 when unset.
        /// </summary>
        public string AddressWorkAddress { get; set; }

        public string AddressWorkCity { get; set; }

        public string AddressWorkProv { get; set; }

        public string AddressWorkCode { get; set; }

        public int AddressWorkCntryID { get; set; }


        public string AddressPostalAddress { get; set; }

        public string AddressPostalCity { get; set; }

        public string AddressPostalProv { get; set; }

        public string AddressPostalCode { get; set; }

        public int AddressPostalCntryID { get; set; }


        public string ContactDatabaseName { get; set; }


        #region Accommodation


        /// <summary>
        /// The only property inside the Accommodation region.
        /// </summary>
        public bool GenAccommFromRates { get; set; }




        #endregion


        #region Conference


        /// <summary>
        /// Conference deposit flags; they sit apart from the DepositPercentage and
        /// ConfDepositPercentage values further down.
        /// </summary>
        public bool DepositAccomOnly { get; set; }

        public bool ConfDepositAccomConfOnly { get; set; }

        public bool GenerateAllDays { get; set; }



        #endregion


        #region Document Data


        public bool CMSAutomateAccomChg { get; set; }

        public bool CMSAutomateConfChg { get; set; }

        public bool ShowCustomHeader { get; set; }

        public bool ShowSummary { get; set; }

        public bool ConvertCustomDocsPDF { get; set; }

        public bool ShowSubTotals { get; set; }

        public bool ForceTaxSelection { get; set; }

        /// <summary>
        /// The *Format ints and the Word*Template ints each come as a set of five, for invoice,
        /// proforma, quotation, deposit and waitlist; WordTemplate further down is a separate
        /// single value.
        /// </summary>
        public int InvoiceFormat { get; set; }

        public int ProformaFormat { get; set; }

        public int QuotationFormat { get; set; }

        public int DepositFormat { get; set; }

        public int WaitlistFormat { get; set; }

        public int WordProformaTemplate { get; set; }

        public int WordDepositTemplate { get; set; }

        public int WordQuotationTemplate { get; set; }

        public int WordWaitlistTemplate { get; set; }

        public int WordInvoiceTemplate { get; set; }

        #endregion


        #region CMS Configs


        /// <summary>
        /// False by default, which is the value any code reading this property sees on a fresh
        /// instance.
        /// </summary>
        public bool CMSStartMonday { get; set; }



        #endregion


        #region New InvoiceSetup fields


        public bool AllowCheckOutWithBalance { get; set; }

        public bool ManageByInvoiceControl { get; set; }

        public bool InvoiceDetailedAccConfDesc { get; set; }

        /// <summary>
        /// These two are ints rather than bools, so they can carry more than an on or off choice;
        /// no allowed range is declared here.
        /// </summary>
        public int InvoiceDisplayPayExp { get; set; }

        public int InvoiceSummarisePayExp { get; set; }

        public string InvoiceDescAcc { get; set; }

        public string InvoiceDescNonAcc { get; set; }

        public bool InvoiceSummarisePackages { get; set; }

        public bool InvoiceExclLevyFromPackage { get; set; }

        public bool InvoiceStandardSummary { get; set; }

        public bool InvoiceArrivalDepartDateCheck { get; set; }

        public bool InvoiceRoomOption { get; set; }

        public bool InvoicePerPerson { get; set; }

        public bool InvoicePerNight { get; set; }

        /// <summary>
        /// Three independent flags for how packages are summarised; nothing here keeps only one of
        /// them true.
        /// </summary>
        public bool InvoiceSummarisePackagesByDay { get; set; }
        public bool InvoiceSummarisePackagesByReservation { get; set; }
        public bool InvoiceSummarisePackagesByPax { get; set; }



        public bool InvoiceShowRateNameAcc { get; set; }

        public bool InvoiceShowRateNameNonAcc { get; set; }

        /// <summary>
        /// Summarise and display settings for accommodation and non-accommodation lines, held as
        /// four ints with no range check.
        /// </summary>
        public int InvoiceSummariseAcc { get; set; }
        public int InvoiceSummariseNonAcc { get; set; }
        public int InvoiceDisplayAcc { get; set; }
        public int InvoiceDisplayNonAcc { get; set; }



        #endregion


        public int MaxGuests { get; set; }

        /// <summary>
        /// Starts as an empty list on each new instance, so Add works without a null check unless
        /// null has since been assigned through the setter.
        /// </summary>
        public List<string> Location { get; set; } = new List<string>();

        public string VenueType { get; set; }

        /// <summary>
        /// Prices use decimal, unlike the float percentages, and each reads 0 until set.
        /// </summary>
        public decimal SinglesFrom { get; set; }


        public decimal DormsFrom { get; set; }


        public decimal SharingFrom { get; set; }

        public string ChildPolicy { get; set; }

        public int StarGrading { get; set; }

        public string WebDescriptionShort { get; set; }

        public string Attractions { get; set; }

        public string EventsActivities { get; set; }

        /// <summary>
        /// Also initialised to an empty list per instance, the same as Location and ExtWebsites.
        /// </summary>
        public List<string> FacilitiesProvided { get; set; } = new List<string>();

        public string LanguagesSpoken { get; set; }

        public string Directions { get; set; }

        public string WebCancellationPolicy { get; set; }

        public string WebCancellationPolicy2 { get; set; }

        public string PetsPolicy { get; set; }

        public string ChildPolicy2 { get; set; }

        /// <summary>
        /// The deposit amount is decimal and the collect and return method and timing fields are
        /// strings; the SecurityDeposit flag further down is a separate bool and does not gate
        /// these values here.
        /// </summary>
        public decimal SecurityDepositAmount { get; set; }

        public string SecurityDepositCollectMethod { get; set; }

        public string SecurityDepositCollectWhen { get; set; }

        public int SecurityDepositCollectNumDays { get; set; }

        public string SecurityDepositReturnMethod { get; set; }

        public string SecurityDepositReturnWhen { get; set; }

        public bool HasRestaurant { get; set; }

        public bool TattooRestriction { get; set; }

        public bool GuestIdentification { get; set; }

        /// <summary>
        /// Both renovation dates are non-nullable, so they read DateTime.MinValue when unset; this
        /// class does not check that RenovationFrom is on or before RenovationTo, and the
        /// Renovation flag is stored separately.
        /// </summary>
        public DateTime RenovationTo { get; set; }

        public DateTime RenovationFrom { get; set; }

        public bool InformArrivalTime { get; set; }

        public bool Renovation { get; set; }

        public bool PayBeforeStay { get; set; }

        public bool SecurityDeposit { get; set; }

        public string AirportCode { get; set; }

        public decimal TransportPrice { get; set; }

        public decimal BreakfastPrice { get; set; }

        public string JourneyTime { get; set; }

        public bool TransportArranged { get; set; }

        public string TransportType { get; set; }

        public string DistFromAirport { get; set; }

        public string AirportName { get; set; }

        /// <summary>
        /// The third list property initialised to an empty list per instance.
        /// </summary>
        public List<string> ExtWebsites { get; set; } = new List<string>();

        public bool IsLite { get; set; }

        /// <summary>
        /// Required-field flags for guest and reservation capture; they are separate from the
        /// EnforceOnline* flags above, and all start false.
        /// </summary>
        public bool EnforceContactText1 { get; set; }

        public bool EnforceContactText2 { get; set; }

        public bool EnforceBussinessSource { get; set; }

        public bool EnforceCarReg1 { get; set; }

        public bool EnforceEmail { get; set; }

        public bool EnforceFax { get; set; }

        public bool EnforceFname { get; set; }

        public bool EnforceLname { get; set; }

        public bool EnforceMobile { get; set; }

        public bool EnforceNationality { get; set; }

        public bool EnforceReason { get; set; }

        public bool EnforceReservationText1 { get; set; }

        public bool EnforceReservationText2 { get; set; }

        public bool EnforceReservationText3 { get; set; }

        public bool EnforceReservationText4 { get; set; }

        public bool EnforceVoucherNumber { get; set; }

        public bool EnforceTelNo { get; set; }

        public bool EnforceIDNo { get; set; }

        public bool EnforcePassportNo { get; set; }

        public bool RoomDispChanged { get; set; }

        public bool BookDispChanged { get; set; }

        public int InterfaceUserID { get; set; }

        /// <summary>
        /// Coordinates are doubles that default to 0, so an unset location reads as latitude 0,
        /// longitude 0.
        /// </summary>
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool BOSinRES { get; set; }

        public bool BOSinCMS { get; set; }

        public bool ActiveOutsInPOS { get; set; }

        public bool AutoInvPostedDebtorsFromPOS { get; set; }

        public bool SingleGroupContact { get; set; }

        public bool PrintNotePad { get; set; }

        public bool IsTrail { get; set; }

        public int VenueID { get; set; }

        public int DefaultRateNameID { get; set; }

        /// <summary>
        /// The accounting item references here are long, except PastelSupplierTaxID, which is an
        /// int.
        /// </summary>
        public long PastelSupplierItemID { get; set; }

        public long PastelZeroTaxItemID { get; set; }

        public long PastelAccommodationTaxItemID { get; set; }

        public int PastelSupplierTaxID { get; set; }

        public long PastelCashSaleID { get; set; }

        public long PastelCustomerCatCash { get; set; }

        public bool PastelExcludePayments { get; set; }

        public bool PostRefundsToRefundCtrl { get; set; }

        public bool PostPaymentReversals { get; set; }


        public long PastelCustomerCatGuest { get; set; }

        public long PastelCustomerCatCompany { get; set; }

        public long PastelGuestControlID { get; set; }

        public long PastelCreateItemID { get; set; }

        public long PastelCompanyID { get; set; }

        /// <summary>
        /// Image references are ints that read 0 when unset, unlike ThemeBackgroundImageID near the
        /// end, which is nullable.
        /// </summary>
        public int LogoImageID { get; set; }

        public int BrochureImageID { get; set; }

        public int WatermarkImageID { get; set; }

        public int MapImageID { get; set; }

        public int MainImageID { get; set; }

        public int SmallImageID { get; set; }

        public int RoomsImageID { get; set; }

        public int FacilitiesImageID { get; set; }

        public int ServerNo { get; set; }

        public string Name { get; set; }

        public bool CommAutomate { get; set; }

        public int YearEnd { get; set; }

        public long PastelCategory { get; set; }

        public int AccountingSystem { get; set; }

        /// <summary>
        /// Tax codes are plain ints with no link to any tax table inside this class.
        /// </summary>
        public int PrimaryTaxCode { get; set; }

        public int ZeroRatedTaxCode { get; set; }

        public int StandardAccommodationTaxCode { get; set; }

        public int BadDebtTaxCode { get; set; }

        public int LongStayTaxCode { get; set; }

        public string GDCCharacter { get; set; }

        /// <summary>
        /// An enum property, so a new instance holds the value 0 whether or not SkinTypes names a
        /// member for 0.
        /// </summary>
        public SkinTypes SkinType { get; set; }

        public int LinesToSkip { get; set; }

        public int AllocationDays { get; set; }

        public bool ForceDeposit { get; set; }

        public bool ForceDepositPayment { get; set; }

        public bool AllowSMSWebservice { get; set; }

        /// <summary>
        /// Document-kind flags without a Casual, Debtor or Conf prefix; the Banking, Cancel and
        /// Package sets for them run down to QuotationPackage.
        /// </summary>
        public bool InvoiceBanking { get; set; }

        public bool ProFormaBanking { get; set; }

        public bool DepositBanking { get; set; }

        public bool CompanyStatementBanking { get; set; }

        public bool CompanyStatementCancel { get; set; }

        public bool GuestStatementBanking { get; set; }

        public bool GuestStatementCancel { get; set; }

        public bool WaitlistBanking { get; set; }

        public bool QuotationBanking { get; set; }

        public bool InvoiceCancel { get; set; }

        public bool ProFormaCancel { get; set; }

        public bool DepositCancel { get; set; }

        public bool WaitlistCancel { get; set; }

        public bool QuotationCancel { get; set; }

        /// <summary>
        /// Independent of AllowCheckOutWithBalance in the invoice setup region; each is its own
        /// bool.
        /// </summary>
        public bool AllowCheckOutWithoutInvoice { get; set; }

        public bool InvoicePackage { get; set; }

        public bool ProFormaPackage { get; set; }

        public bool DepositPackage { get; set; }

        public bool WaitlistPackage { get; set; }

        public bool QuotationPackage { get; set; }

        /// <summary>
        /// A float percentage beside two bools; the rate is stored as given, not applied to any
        /// amount here.
        /// </summary>
        public float TomsaPercentage { get; set; }

        public bool TomsaDisplay { get; set; }

        public bool RateIncludeTomsa { get; set; }

        public string ExportPath { get; set; }

        public bool RoundAccommAmounts { get; set; }

        public bool PrintStdHeader { get; set; }

        public string VATRegNo { get; set; }

        public string TelBusiness { get; set; }

        public string TelAfterHours { get; set; }

        public string TelMobile { get; set; }


        public string TelFax { get; set; }

        public string WebSite { get; set; }

        /// <summary>
        /// The deposit percentage is float and the due value an int; neither is checked against any
        /// range.
        /// </summary>
        public float DepositPercentage { get; set; }

        public int DepositDateType { get; set; }

        public bool DepositLessComm { get; set; }

        public int DepositDue { get; set; }

        public float ConfDepositPercentage { get; set; }

        public int ConfDepositDue { get; set; }

        /// <summary>
        /// Arrival and departure times are strings like the meal times, and no parsing happens
        /// here.
        /// </summary>
        public string CMSTimeArrive { get; set; }

        public string CMSTimeDepart { get; set; }

        public string TimeArrive { get; set; }

        public string VenueSupport { get; set; }

        public string TimeDepart { get; set; }

        public int NumberOfSites { get; set; }

        public int NumberOfWorkstations { get; set; }

        public string SupportType { get; set; }

        public string Version { get; set; }

        public bool IsRental { get; set; }

        public decimal AmountAcquired { get; set; }

        public string SupportRemarks { get; set; }

        public bool PromptReason { get; set; }

        public bool CancelReservationWithPayments { get; set; }

        public bool AllowTransEditAny { get; set; }

        public bool AllowTransReverseAny { get; set; }

        public bool AllowInvoiceCancel { get; set; }

        public bool UseProductTypeRate { get; set; }

        public bool PromptCashup { get; set; }

        public bool ProtectReports { get; set; }

        public bool ForceRateAsk { get; set; }

        public string TentativeText { get; set; }

        public string ResResponsibleText { get; set; }

        public bool ShowUserTasks { get; set; }

        public bool ResetReserColor { get; set; }

        /// <summary>
        /// Port numbers are ints with no range check, so 0 is what an unset port reads.
        /// </summary>
        public int SrvPortNo { get; set; }

        public string WebService { get; set; }

        public string TermsAndConditions { get; set; }

        public int WebPortNo { get; set; }

        public int WebCheckIPDelay { get; set; }

        public int WebPingHostDelay { get; set; }

        /// <summary>
        /// Two nullable Guids that hold null on a new instance.
        /// </summary>
        public Nullable<Guid> WebVenueGUID { get; set; }

        public Nullable<Guid> WebHolderGUID { get; set; }

        public bool SmallRemarksBox { get; set; }

        public string AutomatedEmailMessage { get; set; }

        public bool PostSummary { get; set; }

        public bool PostSummaryTotals { get; set; }

        public bool DisallowUpgrade { get; set; }

        public int PayNowID { get; set; }

        public string SageUserName { get; set; }

        public string SagePassword { get; set; }

        public string IndemnityText { get; set; }

        public bool FixCommission { get; set; }

        public string GOAText { get; set; }

        public string GOSMsgCellNo { get; set; }

        public string eGuestTextLordalia { get; set; }

        public bool IgnoreDatesOnCheckInAppSearch { get; set; }

        public Guid? PastelDebtorControlGuid { get; set; }
        public Guid? PastelCashSaleGuid { get; set; }

        public Guid? PastelSupplierItemGuid { get; set; }
        public Guid? PastelCreateItemGuid { get; set; }

        public string PastelAccommodationTaxItemCode { get; set; }

        public string BookingComVenueName { get; set; }

        public long PastelPayoutSuppAccountID { get; set; }

        /// <summary>
        /// The numeric ID is long while the password and token are strings.
        /// </summary>
        public long PayGateCompanyID { get; set; }

        public string PayGatePassword { get; set; }

        public bool SaveCancelAsNoShow { get; set; }

        public string PayGateCompanyToken { get; set; }

        /// <summary>
        /// Merchant and site IDs are long, the port is int and the token and key are Guid?, so the
        /// last two read null when unset.
        /// </summary>
        public long ZapperMerchantID { get; set; }

        public long ZapperSiteID { get; set; }

        public string ZapperIP { get; set; }

        public int ZapperPort { get; set; }

        public Guid? ZapperToken { get; set; }

        public Guid? ZapperKey { get; set; }

        public int ZapperCurrencyID { get; set; }

        public bool AllocateSupervisorPaymentsToWaiter { get; set; }

        public bool ActivateForeignCurrency { get; set; }

        public bool EnforceCurrencyRestriction { get; set; }

        public int ForeignCurrencyID { get; set; }

        public bool ManagePOSGratuities { get; set; }

        public bool ManageRESGratuities { get; set; }

        public string GoogleMapsPin { get; set; }

        public string NightsBridgeBBID { get; set; }

        public string GoogleHotelPropertyName { get; set; }
        
        public bool GoogleHotelActivated { get; set; }

        public bool GoogleHotelLinked { get; set; }

        /// <summary>
        /// An int with no unit stated by this class; it starts at 0.
        /// </summary>
        public int AutoLogoutTime { get; set; }

        public bool SendGuestConfirmationSMS { get; set; }

        public bool SendVenueConfirmationSMS { get; set; }

        public string SMSConfNumbers { get; set; }

        public string ExpiryValue { get; set; }

        public string Child1Text { get; set; }

        public string Child2Text { get; set; }

        public string Child3Text { get; set; }

        /// <summary>
        /// Four numbered text slots; the matching EnforceReservationText1 to 4 flags are separate
        /// bools.
        /// </summary>
        public string ReservationText1 { get; set; }

        public string ReservationText2 { get; set; }

        public string ReservationText3 { get; set; }

        public string ReservationText4 { get; set; }

        public bool AutomateTransactionsBool { get; set; }

        public string TimeDayEnd { get; set; }

        public int ConfPaymentDue { get; set; }

        public bool HasSupport1 { get; set; }

        public string ContactText1 { get; set; }

        public string ContactText2 { get; set; }

        public string CancellationPolicy { get; set; }

        public string CancellationPolicyConference { get; set; }

        public string InvoiceMessage { get; set; }

        public string ProFormaMessage { get; set; }

        public string DepositMessage { get; set; }

        public string WaitlistMessage { get; set; }

        public string QuotationMessage { get; set; }

        public string InvoiceHeader { get; set; }

        public string ProFormaHeader { get; set; }

        public string DepositHeader { get; set; }

        public string WaitlistHeader { get; set; }

        public string QuotationHeader { get; set; }

        public string EmailManager { get; set; }

        public int WordTemplate { get; set; }

        public int DefaultReservationRateNameID { get; set; }

        public string PastelDebtorControlAccount { get; set; }

        public string PastelGuestControlAccount { get; set; }

        public bool EnforceType { get; set; }

        public bool AutomateTransactionsAtDayEnd { get; set; }

        /// <summary>
        /// Typed as BackupSetting; what an unset value looks like depends on that type, which is
        /// declared outside this class.
        /// </summary>
        public BackupSetting VenueBackupSetting { get; set; }

        public string PastelGLSupplierCode { get; set; }

        public string PastelGLSupplierDescription { get; set; }

        public string PastelGLDepositCode { get; set; }

        public string PastelGLDepositDescription { get; set; }

        public string AdminFirstName { get; set; }

        public string AdminLastName { get; set; }

        public int DefaultConferenceRateNameID { get; set; }

        public string CalendarDisplay { get; set; }

        public string PastelExpensesCode { get; set; }

        public string PastelExpensesDescription { get; set; }

        public string PastelCOSCode { get; set; }
        
        public string PastelCOSDescription { get; set; }

        /// <summary>
        /// The property shares its type's name, which C# allows; the compiler resolves each use to
        /// the property or the type from context.
        /// </summary>
        public POSRemoteRes POSRemoteRes { get; set; }

        public int CurrencyNumber { get; set; }

        public string CurrencySymbol { get; set; }

        public string ForeignCurrencyName { get; set; }

        public bool InvoiceGuestName { get; set; }

        public string GoogleTagID { get; set; }

        public long PastelPurchasesTaxItemID { get; set; }

        public string PastelLongStayTaxItemCode { get; set; }
        public long PastelLongStayTaxItemID { get; set; }

        public string PastelExpensesTaxItemCode { get; set; }
        public long PastelExpensesTaxItemID { get; set; }

        /// <summary>
        /// Drives the three IsSymDS flags below. With 0 or less, none of them is true; with 1,
        /// Active and Master are true; with 2 or more, Active and Slave are true.
        /// </summary>
        public int IDPrefix { get; set; }

        public AutomateTransConsts AutomateTrans { get; set; }

        public ConfInvoiceSetupClassModel ConfInvoiceSetup { get; set; }

        public string TimeZoneID { get; set; }

        /// <summary>
        /// Recomputed from IDPrefix on every read, and the empty setter discards any assigned
        /// value. For example, with IDPrefix 3, setting this to false still leaves it reading true.
        /// </summary>
        public bool IsSymDSActive { get { return this.IDPrefix > 0; } set { } }

        /// <summary>
        /// True only when IDPrefix is exactly 1. Master and Slave are never both true, and whenever
        /// Active is true exactly one of them is.
        /// </summary>
        public bool IsSymDSMaster { get { return (this.IDPrefix == 1); } set { } }

        /// <summary>
        /// True for any IDPrefix of 2 or more; for example, 2 and 7 both give true here and false
        /// for IsSymDSMaster.
        /// </summary>
        public bool IsSymDSSlave { get { return (this.IDPrefix > 1); } set { } }

        /// <summary>
        /// Conference counterparts of the document Banking, Package and Cancel flags; the statement
        /// pairs below have no Package flag, matching the non-conference statement flags.
        /// </summary>
        public bool ConfInvoiceBanking { get; set; }
        public bool ConfInvoicePackage { get; set; }
        public bool ConfInvoiceCancel { get; set; }

        public bool ConfProformaBanking { get; set; }
        public bool ConfProformaPackage { get; set; }
        public bool ConfProformaCancel { get; set; }

        public bool ConfWaitlistBanking { get; set; }
        public bool ConfWaitlistPackage { get; set; }
        public bool ConfWaitlistCancel { get; set; }

        public bool ConfQuotationBanking { get; set; }
        public bool ConfQuotationPackage { get; set; }
        public bool ConfQuotationCancel { get; set; }

        public bool ConfDebtorInvoiceBanking { get; set; }
        public bool ConfDebtorInvoicePackage { get; set; }
        public bool ConfDebtorInvoiceCancel { get; set; }

        public bool ConfDebtorProformaBanking { get; set; }
        public bool ConfDebtorProformaPackage { get; set; }
        public bool ConfDebtorProformaCancel { get; set; }

        public bool ConfCompanyStatementBanking { get; set; }
        public bool ConfCompanyStatementCancel { get; set; }

        public bool ConfGuestStatementBanking { get; set; }
        public bool ConfGuestStatementCancel { get; set; }

        public bool ConfDepositBanking { get; set; }
        public bool ConfDepositPackage { get; set; }
        public bool ConfDepositCancel { get; set; }

        /// <summary>
        /// Credit notes get their own triple here and a Conf-prefixed triple below; all six start
        /// false.
        /// </summary>
        public bool CreditNoteBanking { get; set; }
        public bool CreditNotePackage { get; set; }
        public bool CreditNoteCancel { get; set; }

        public bool ConfCreditNoteBanking { get; set; }
        public bool ConfCreditNotePackage { get; set; }
        public bool ConfCreditNoteCancel { get; set; }

        public bool EnforceMFA { get; set; }

        /// <summary>
        /// A plain bool that starts false; nothing in this class sets it.
        /// </summary>
        public bool Saved { get; set; }

        public string GroupName { get; set; }
        
        public bool ProcessVirtualCards { get; set; }
        
        public bool ProcessCreditCards { get; set; }
        
        public bool EnforceInHouseTablePosting { get; set; }
        
        public bool IsHybridDB { get; set; }
        
        public bool DocumentViewerEditor { get; set; }

        public string ThemeCSS { get; set; }

        public string ThemeMetadata { get; set; }

        /// <summary>
        /// Nullable, unlike the other image IDs, so a new instance holds null here instead of 0.
        /// </summary>
        public int? ThemeBackgroundImageID { get; set; }

        public string PreCheckInIntroductionText { get; set; }

        public string EGuestIntroductionText { get; set; }

        public string ProfilesHeaderText { get; set; }

        public string PreOrderProductsHeaderText { get; set; }

        public string InvoicePrefix { get; set; }

        public bool OPAgentMayConfirmFolio { get; set; }

        public string ViewBrochureText { get; set; }

        public bool ShowReviewSidebar { get; set; }

        public bool ShowVenueContactLocation { get; set; }

        /// <summary>
        /// These group-booking fields sit beside the single-guest CheckInEmailSMSBody,
        /// PreCheckInHTMLDocID and CheckInEmailSubject; no member copies values between the two
        /// sets.
        /// </summary>
        public string GroupPreCheckInEmailAndSmsBody { get; set; }
        
        public int GroupPreCheckInHTMLDocID { get; set; }
        
        public string GroupPreCheckInEmailSubject { get; set; }
    }
}
