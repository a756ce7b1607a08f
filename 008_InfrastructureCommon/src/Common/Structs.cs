using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Xml.XPath;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using DbType = System.Data.DbType;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Hold all the structures used in SolbeVio
    /// </summary>

    #region Invoice Printing Structures

    /// <summary>
    /// This structure holds the keys that point to the correct invoice layout for each product/product type. 
    /// </summary>
    public struct InvoiceLayoutInfo
    {
        /// <summary>
        /// This is the unique identifier for the invoice layout.
        /// </summary>
        public int mInvoiceLayoutID { get; set; }

        /// <summary>
        /// This is the unique identifier for the product.
        /// </summary>
        public int mProductID { get; set; }

        /// <summary>
        /// This is the unique identifier for the product type.
        /// </summary>
        public int mProductTypeID { get; set; }
    }


    /// <summary>
    /// This structure holds the important information pertaining to a List of invoices.
    /// </summary>
    public struct InvoiceList
    {
        /// <summary>
        /// This is the unique identifier for the Invoice.
        /// </summary>
        public int mInvoiceID { get; set; }

        /// <summary>
        /// This is the date of the invoice.
        /// </summary>
        public DateTime mDate { get; set; }
        
        /// <summary>
        /// This is the description of the invoice
        /// </summary>
        public string mDescription { get; set; }
    }
        #endregion


    #region Product Rates Calculation Structures

    #region CalculateProdRatesItem

    /// <summary>
    /// This structure is the based class of all other rate calculation structs. It is used to return all the information returned by the CalculateItemRate Stored Procedures.
    /// As this is the base class of all other contract classes it is used as the return type for the method
    /// </summary>
    public struct CalculateProdRatesItem
    {
        /// <summary>
        /// The name of the product.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// The description of the product. Also known as the long name.
        /// </summary>
        public string ProductDescription { get; set; }

        /// <summary>
        /// The string representation of the measurement type.
        /// </summary>
        public string MeasurementStr { get; set; }

        /// <summary>
        /// The Cost price of the product for the 'current' rate type and dates. (Excl Tax)
        /// </summary>
        public decimal CostPriceExcl { get; set; }

        /// <summary>
        /// The Gross Profit of the Product. (Selling Price - Cost Price)
        /// </summary>
        public decimal GrossProfit { get; set; }

        /// <summary>
        /// The percentage profit of the product. (GP / CP)
        /// </summary>
        public decimal GrossProfitPercentage { get; set; }

        /// <summary>
        /// The selling price of the product. (CP + GP)
        /// </summary>
        public decimal SellingPriceExcl { get; set; }

        /// <summary>
        /// The selling price of the product. (CP + GP + Tax)
        /// </summary>
        public decimal SellingPriceIncl { get; set; }

        /// <summary>
        /// The Child1 Price of the product
        /// </summary>
        public decimal SellingPriceInclChild1 { get; set; }

        /// <summary>
        /// The Child2 Price of the product
        /// </summary>
        public decimal SellingPriceInclChild2 { get; set; }

        /// <summary>
        /// The Child3 Price of the product
        /// </summary>
        public decimal SellingPriceInclChild3 { get; set; }

        /// <summary>
        /// The current month rate ID.
        /// (Used by POS only)
        /// </summary>
        public int MonthRateID { get; set; }

        /// <summary>
        /// The product type that uniquely identifies the product
        /// </summary>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// The subcategory unique identifier for the product.
        /// </summary>
        public int SubCategoryID { get; set; }

        /// <summary>
        /// The unique identifier for the product
        /// </summary>
        public int ProductID { get; set; }

        /// <summary>
        /// Is the product taxable?
        /// </summary>
        public bool IsTaxable { get; set; }

        /// <summary>
        /// The percentage of tax the product must include
        /// </summary>
        public decimal TaxPercentage { get; set; }

        /// <summary>
        /// Is the product a stock item?
        /// </summary>
        public bool IsStockItem { get; set; }

        /// <summary>
        /// Is the product a recipe?
        /// </summary>
        public bool IsRecipe { get; set; }

        /// <summary>
        /// The rate type. Used by POS only. Accommodation rates will usually be Dynamic.
        /// </summary>
        public RateTypeConsts RateType { get; set; }


    }

    #endregion

    #region RateDisplayDetails

    /// <summary>
    /// This structure is used to return various debug information pertaining to a products rate calculations.
    /// </summary>
    public struct RateDisplayDetails
    {
        /// <summary>
        /// The RateType used in the calculations
        /// </summary>
        public RateTypeConsts RateType { get; set; }

        /// <summary>
        /// The date used in the price calculations.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The rate for level 1 adults
        /// </summary>
        public decimal Adult1 { get; set; }

        #region Adults

        /// <summary>
        /// The rate for level 2 adults 
        /// </summary>
        public decimal Adult2 { get; set; }

        /// <summary>
        /// The rate for level 3 adults 
        /// </summary>
        public decimal Adult3 { get; set; }

        /// <summary>
        /// The rate for level 4 adults 
        /// </summary>
        public decimal Adult4 { get; set; }

        /// <summary>
        /// The rate for level 5 adults 
        /// </summary>
        public decimal Adult5 { get; set; }

        /// <summary>
        /// The rate for level 6 adults 
        /// </summary>
        public decimal Adult6 { get; set; }

        /// <summary>
        /// The rate for level 7 adults 
        /// </summary>
        public decimal Adult7 { get; set; }

        /// <summary>
        /// The rate for level 8 adults 
        /// </summary>
        public decimal Adult8 { get; set; }

        /// <summary>
        /// The rate for level 9 adults 
        /// </summary>
        public decimal Adult9p { get; set; }
        #endregion

        #region Children

        /// <summary>
        /// The rate for child 1
        /// </summary>
        public decimal Child1 { get; set; }

        /// <summary>
        /// The rate for child 2
        /// </summary>
        public decimal Child2 { get; set; }

        /// <summary>
        /// The rate for child 3
        /// </summary>
        public decimal Child3 { get; set; }
        #endregion

        #region Person Rate
        /// <summary>
        /// The adult person rate (Divides through by number of adults staying)
        /// </summary>
        public decimal Adultpp { get; set; }
        /// <summary>
        /// The child1 person rate (Divides through by number of child1s staying)
        /// </summary>
        public decimal Child1pp { get; set; }
        /// <summary>
        /// The child2 person rate (Divides through by number of child2s staying)
        /// </summary>
        public decimal Child2pp { get; set; }
        /// <summary>
        /// The child3 person rate (Divides through by number of child3s staying)
        /// </summary>
        public decimal Child3pp { get; set; }
        #endregion

        /// <summary>
        /// The unit rate
        /// </summary>
        public decimal Unit { get; set; }
    }
    #endregion


    #endregion

    #region Reservation Structures
    /// <summary>
    /// Returns Reservation InvoiceID 
    /// </summary>
    public struct ReservationAllocateDetails
    {
        public List<DebtorInvoice> DebtorInvoices { get; set; }
        public List<DebtorTrans> DebtorPayments { get; set; }
        public List<DebtorCommTrans> DebtorCommisionsPaid { get; set; }
        public List<DebtorTrans> DebtorExpenses { get; set; }
        public List<DebtorTrans> PaymentAllocations { get; set; }
        public bool IsStatement { get; set; }
        
    }


    #endregion

    #region Reservation Report Structures
    /// <summary>
    /// This structure is passed into the getAgeingTotalsForGroup or the getAgeingTotalsForGroup function or returned as a list b the GetGuestAgeingTotals function
    /// </summary>
    public struct GuestAgeing
    {
        public int mResID { get; set; }
        public string mResName { get; set; }
        public decimal mTotal { get; set; }
        public int mResStatus { get; set; }
    }
    #endregion
    #region Generic Database Structs
    public struct Debtors
    {
        public Int32 mAccountID { get; set; }
        public String mName { get; set; }
    }
    public struct ReturnMessage
    {
        public bool mSuccessfull { get; set; }
        public String mMessage { get; set; }

    }
    #endregion

    #region Debtors Specific

    public struct mAgeing
    {
        public int AccID { get; set; }
        public string AccName { get; set; }
        public decimal Total { get; set; }
        public decimal Current { get; set; }
        public decimal Days30 { get; set; }
        public decimal Days60 { get; set; }
        public decimal Days90 { get; set; }
    }
    #endregion

    #region Holders
    public struct DBParam
    {
        public string Name { get; set; }
        public DbType DBType { get; set; }
        public object Value { get; set; }
    }
    public struct DBParamOLD
    {
        public string Name { get; set; }
        public DbType DBType { get; set; }
        public string Value { get; set; }
    }

    #endregion

    #region Venue Info Struct

    /// <summary>
    /// ActiveVenueInfoStruct
    /// 
    /// </summary>
    public struct ActiveVenueInfoStruct
    {
        public int VenueID { get; set; }
        public int AccountID { get; set; }
        public string Name { get; set; }
        public string Child1Text { get; set; }
        public string Child2Text { get; set; }
        public string Child3Text { get; set; }
        public string ContactText1 { get; set; }
        public string ContactText2 { get; set; }
        public string ReservationText1 { get; set; }
        public string ReservationText2 { get; set; }
        public string ReservationText3 { get; set; }
        public string ReservationText4 { get; set; }
        public string CMSTimeArrive { get; set; }
        public string CMSTimeDepart { get; set; }
        public bool CMSStartMonday { get; set; }
        public string TimeArrive { get; set; }
        public string TimeDepart { get; set; }
        public string TentativeText { get; set; }
        public int DefaultTitleID { get; set; }
        public int DefaultRateNameID { get; set; }
        public int DefaultReservationRateNameID { get; set; }
        public int DefaultConferenceReservationRateNameID { get; set; }
        public string ContactDatabaseName { get; set; }
        public bool PromptReason { get; set; }
        public bool SurveyActive { get; set; }

        public bool SurveyManualControl { get; set; }
        public float ConfDepositPercentage { get; set; }
        public float DepositPercentage { get; set; }
        public int AccountingSystem { get; set; }
        public string AccountingCompanyName { get; set; }
        public bool ManageByInvoiceControl { get; set; }
        public bool BOSinCMS { get; set; }

        public int ServerNo { get; set; }

        public bool ESDActive { get; set; }

        public string VenueType { get; set; }

        public bool AllowInvoiceCancel { get; set; }
        public bool AllowTransReverseAny { get; set; }
        public bool AllowTransEditAny { get; set; }
        public bool CommAutomate { get; set; }
        public bool ActiveOutsInPOS { get; set; }
        public bool AutoInvPostedDebtorsFromPOS { get; set; }
        public bool SingleGroupContact { get; set; }
        /// <summary>
        /// The Accounting system uses the ReceiptID not the RecieptNo to post. If the accounting system uses something other then int. Add a prefix here to make the receiptno = receipt id being posted.
        /// </summary>
        public int PayNowID { get; set; }
        /// <summary>
        /// Used to Prefi Contact Number
        /// </summary>
        public int IDPrefix { get; set; }
        public bool AllowSMSWebservice { get; set; }
        public bool AllowGOAWebservice { get; set; }

        public bool AllowEGuest { get; set; }

        public int ReplicateOptionsMaster { get; set; }
        public int ReplicateOptionsSlave1 { get; set; }
        public int ReplicateOptionsSlave2 { get; set; }

        public int DefaultCMSCalenderView { get; set; }

        public string CalendarDisplay { get; set; }

        public int ForceDayEndDays { get; set; }

        public bool ForceCashupsBeforeDayEnd { get; set; }

        public bool PermitInHouseCheckedOutOnly { get; set; }

        public bool PermitActiveOutDayEnd { get; set; }
        public int InterfaceUserID { get; set; }

        public string VATRegNo { get; set; }

        public bool AutoCancelReservations { get; set; }

        public bool ShareContactDatabase { get; set; }

        public bool CancelReservationWithPayments { get; set; }

        public bool ForceDepositPayment { get; set; }
        public bool EnforceBussinessSource { get; set; }

        public long PayGateCompanyID { get; set; }

        public string PayGatePassword { get; set; }

        public bool SaveCancelAsNoShow { get; set; }

        public bool ForceTaxSelection { get; set; }

        public bool AllocateSupervisorPaymentsToWaiter { get; set; }

        /// <summary>
        /// Defaul Country
        /// </summary>
        public int DefaultCountryID { get; set; }

        public bool EmployeeDoNotify { get; set; }

        public int EmployeeNotifyID { get; set; }
        public  bool EmployeeGroupDoNotify { get; set; }

        public  int EmployeeNotifyGroupID { get; set; }

        public bool PromptCashup { get; set; }
        /// <summary>
        /// Provider for keycards  (null is normal)
        /// </summary>
        public int KeyCardProvider { get; set; }
        /// <summary>
        /// Server for Third Party interface(if being used)
        /// </summary>
        public string ThirdPartyServer { get; set; }
        /// <summary>
        /// Prevent Posting if the cut for point is not 0
        /// </summary>
        public bool PreventNonZeroCutCard { get; set; }

        public AutomateTransConsts AutomateTrans { get; set; }

        /// <summary>
        /// Email to send automatically on the birthday
        /// </summary>
        public string BirthdayMessage { get; set; }
        /// <summary>
        /// The subject of that message
        /// </summary>
        public string BirthdayEmailSubject { get; set; }
        /// <summary>
        /// Email to send automatically on the anniversary
        /// </summary>
        public string AnniversaryMessage { get; set; }
        /// <summary>
        /// The subject of that Message
        /// </summary>
        public string AnniversaryEmailSubject { get; set; }

        public bool EnforceReason { get; set; }

        public bool EnforceReservationText1 { get; set; }

        public bool EnforceReservationText2 { get; set; }

        public bool EnforceReservationText3 { get; set; }

        public bool EnforceReservationText4 { get; set; }

        public string PastelDebtorControlAccount { get; set; }

        public bool PostSummaryTotals { get; set; }
        /// <summary>
        /// If this is selected it will add the Check-in Eligibility process to the EndOfDayChores
        /// </summary>
        public bool CRSActive { get; set; }

        /// <summary>
        /// The default subject for the email to be sent to guests to notify them that they have been checked in
        /// </summary>
        public string CheckInEmailSubject { get; set; }

        /// <summary>
        /// The default sms and email body to be sent to guests to notify them that they have been checked in - depending on which options have been checked the html doc template for email or text for sms can be used
        /// </summary>
        public string CheckInEmailSMSBody { get; set; }

        public int CurrencyNumber { get; set; }

        public string CurrencySymbol { get; set; }

        public bool ActivateForeignCurrency { get; set; }

        public int ForeignCurrencyID { get; set; }
        /// <summary>
        /// Option to allow guests to preorder products from the CheckIn App
        /// </summary>
        public  bool PreOrderProductsOnCheckInApp { get; set; }
        /// <summary>
        /// Message to be displayed on PreCheckIn page
        /// </summary>
        public string PreCheckInMessage { get; set; }
        /// <summary>
        /// The message to be displayed to the guest on the checkin page on the check in app when the photo is required but not complete
        /// </summary>
        public string EnforcePhotoMessage { get; set; }

        public string EnforceImageMessage { get; set; }
        /// <summary>
        /// The URL for the venue's website
        /// </summary>
        public string WebSite { get; set; }
        /// <summary>
        /// Take photo button text on the eguest form
        /// </summary>
        public string PhotoButtonText { get; set; }
        /// <summary>
        /// Attach photo button text on the eguest form
        /// </summary>
        public string AttachPhotoButtonText { get; set; }
        /// <summary>
        /// The message to be sent upon completion of the automated eguest form
        /// </summary>
        public string AutomatedEmailMessage { get; set; }
        /// <summary>
        /// Allocate gratuities collected at SPOS to the waiter as a payment
        /// </summary>
        public bool ManagePOSGratuities { get; set; }
        /// <summary>
        /// Allocate gratuities collected at FrontDesk to the waiter as a payment
        /// </summary>
        public bool ManageRESGratuities { get; set; }
        /// <summary>
        /// The Message to be sent to guests from EGuest
        /// </summary>
        public string EGuestMessage { get; set; }
        /// <summary>
        /// Subject to be sent in the Email to guests from EGuest
        /// </summary>
        public string EGuestEmailSubject { get; set; }
        /// <summary>
        /// Default Text Doc (Email Template) to be sent with the Precheckin email
        /// </summary>
        public int PreCheckInHTMLDocID { get; set; }

        public bool CreateNoteOnGuestPreCheckIn { get; set; }

        public bool CreateNoteOnEGuestFormComplete { get; set; }

        public bool CreateNoteOnManualPayment { get; set; }

        public string EmailManager { get; set; }

        public string AutomatedNotifyEmail1 { get; set; }

        public string AutomatedNotifyEmail2 { get; set; }
        /// <summary>
        /// set intcat taxed
        /// </summary>
        public bool SetIntCatTaxed { get; set; }
        /// <summary>
        /// The Delivery Code
        /// </summary>
        public string PastelDeliveryCode { get; set; }
        /// <summary>
        /// The Delivery Description
        /// </summary>
        public string PastelDeliveryDescription { get; set; }
        /// <summary>
        /// The Delivery ID on Pastel.. Used to post it
        /// </summary>
        public long PastelDeliveryID { get; set; }
        /// <summary>
        /// The Delivery ID on Pastel.. Used to post it
        /// </summary>
        public Guid? PastelDeliveryGuid { get; set; }
        /// <summary>
        /// The Supplementery Debit Code
        /// </summary>
        public string PastelSupDiscCode { get; set; }
        /// <summary>
        /// The Supplementery Debit Description
        /// </summary>
        public string PastelSupDiscDescription { get; set; }
        /// <summary>
        /// The Supplementery Debit ID on Pastel.. Used to post it
        /// </summary>
        public long PastelSupDiscID { get; set; }
        /// <summary>
        /// The Supplementery Debit ID on Pastel.. Used to post it
        /// </summary>
        public Guid? PastelSupDiscGuid { get; set; }
        /// <summary>
        /// The Supplementery Debit ID on Pastel.. Used to post it
        /// </summary>
        public long PastelDepositID { get; set; }
        /// <summary>
        /// The Supplementery Credit ID on Pastel.. Used to post it
        /// </summary>
        public long PastelRCDepositID { get; set; }
        /// <summary>
        /// The Supplementery Credit Code
        /// </summary>
        public string PastelRCDepositCode { get; set; }
        /// <summary>
        /// The Supplementery Credit Description
        /// </summary>
        public string PastelRCDepositDescription { get; set; }
        public string PastelCreateItemCode { get; set; }
        public string PastelCreateItemDescription { get; set; }
        public string AccountingAnalysisTypeID { get; set; }
        public string AccAnalysisTypeDescription { get; set; }
        public string PastelPurchasesTaxItemCode { get; set; }
        public long PastelPurchasesTaxItemID { get; set; }
        public string PastelLongStayTaxItemCode { get; set; }
        public long PastelLongStayTaxItemID { get; set; }
        public string PastelExpensesTaxItemCode { get; set; }
        public long PastelExpensesTaxItemID { get; set; }
        public bool MapByCategory { get; set; }
        public bool MapBySubCategory { get; set; }
        public bool MapRevCentres { get; set; }
        /// <summary>
        /// The Supplementery Credit ID on Pastel.. Used to post it
        /// </summary>
        public Guid? PastelDepositGuid { get; set; }

        /// <summary>
        /// Venue logout timer (in minutes)
        /// </summary>
        public int AutoLogoutTime { get; set; }

        /// <summary>
        /// Should the POS engine should a bulk payment amount for each type
        /// </summary>
        public bool PostPaymentsSummary { get; set; }
        /// <summary>
        /// Prefix for Pastel Supplier Codes
        /// </summary>
        public string SupplierPrefix { get; set; }
        /// <summary>
        /// When booking from the CMS create a confirmation note and add it to the outgoing SMS queue
        /// </summary>
        public bool SendGuestConfirmationSMS { get; set; }

        /// <summary>
        /// When booking from the CMS create a confirmation note and add it to the outgoing SMS queue
        /// </summary>
        public bool SendVenueConfirmationSMS { get; set; }
        /// <summary>
        /// Comma seperated set of SMS numbers (or groups numbers) that the summary should be sent to
        /// </summary>
        public string SMSConfNumbers { get; set; }

        /// <summary>
        /// Enforce unique IDNo
        /// </summary>
        public bool EnforceIDNo { get; set; }
        /// <summary>
        /// Enforce unique Passport no
        /// </summary>
        public bool EnforcePassportNo { get; set; }
        /// <summary>
        /// Enforce MFA for CMS users
        /// </summary>
        public bool EnforceMFA { get; set; }
        /// <summary>
        /// Should show guest departures just below reservations in the kithen
        /// </summary>
        public POSRemoteRes POSRemoteRes { get; set; }
        /// <summary>
        /// Add ability for RM's to process Virtual Cards
        /// </summary>
        public bool ProcessVirtualCards { get; set; }
        /// <summary>
        /// Add ability for RM's to process Credit Cards
        /// </summary>
        public bool ProcessCreditCards { get; set; }
        /// <summary>
        /// The time zone for this venue
        /// </summary>
        public string TimeZoneID { get; set; }
        /// <summary>
        /// Activate document editing
        /// </summary>
        public bool DocumentViewerEditor { get; set; }
        public string ThemeCSS { get; set; }
        public string ThemeMetadata { get; set; }
        public int? ThemeBackgroundImageID { get; set; }
        public int LogoImageID { get; set; }
        public string PreCheckInIntroductionText { get; set; }
        public string EGuestIntroductionText { get; set; }
        public string ProfilesHeaderText { get; set; }
        public string PreOrderProductsHeaderText { get; set; }
        public  string GroupPreCheckInEmailAndSmsBody { get; set;  }
        public  int GroupPreCheckInHTMLDocID { get; set;  }
        public  string GroupPreCheckInEmailSubject { get; set;  }
        public string ViewBrochureText { get; set; }
        public bool ShowReviewSidebar { get; set; }

        public bool ShowVenueContactLocation { get; set; }
        public  bool EnforceCurrencyRestriction { get; set; }
    }

    #endregion


    #region MFA Structs
    public struct QRCodeMFA
    {
        public string Base64Image { get; set; }
        public string Issuer { get; set; }
        public string AccountName { get; set; }
        public int UserID { get; set; }
    }
    #endregion

    #region ActivityDetails
    public struct ActivityDetails
    {
        public int UserID { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public string UserName { get; set; }
        public int Category { get; set; }
        public string CategoryName { get; set; }
        public int Tag { get; set; }
        public int AgentID { get; set; }

        public void InitAll()
        {
            UserID = -1;
            UserName = "Unknown";
            ActionDate = SqlDateTime.MinValue.Value;
            Description = "";
            Category = 2; // = IDType: exCategoryType.exCategory_Reservation cint
            CategoryName = "Category";
            Tag = -1;
            AgentID = -1;
        }
    }
    #endregion

    #region ConferenceRoomTypeStruct
    public struct ConferenceRoomTypeStruct
    {
        public int TypeID { get; set; }
        public string Name { get; set; }
    }
    #endregion

    #region TypeStruct
    public struct TypeStruct
    {
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        public bool IsGhostRoom { get; set; }
        public bool Is24HourRoom { get; set; }
        public bool IsConference { get; set; }
        public override string ToString()
        {
            return TypeName;
        }
    }
    #endregion

    #region XPOSStructures

    #region XPOSResponses
    public struct ResponseStruct
    {
        public int ID { get; set; }
        public bool Result { get; set; }
        public string CaptionText { get; set; }
        public string MessageText { get; set; }
    }
    public struct TypedResponseStruct<T>
    {
        public int ID { get; set; }
        public bool Result { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
    public struct CashupResponseStruct
    {
        public int CashupID { get; set; }
        public int UserID { get; set; }
        public bool Result { get; set; }
        public string CaptionText { get; set; }
        public string MessageText { get; set; }
        public List<UserCashupPayments> UserPayments { get; set; }
    }
    /// <summary>
    /// Used to pass search criteria for Quotes to EventsGrid Components
    /// </summary>
    public struct QuoteSearchFields
    {
        public bool IsActive { get; set; }
        public bool ConfOnly { get; set; }
        public bool AccomOnly { get; set; }
        public bool IsWaitlist { get; set; }
        public bool IsConverted { get; set; }
        public bool ByDate { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool ByArrival { get; set; }
        public string QuoteID { get; set; }
        public string GroupName { get; set; }
    }
    #endregion

    #region CreditNoteStruct

    public struct CreditNoteCreateStruct
    {
        public int InvoiceID { get; set; }

        /// <summary>
        /// Reason for Credit Note
        /// </summary>
        public string Reason { get; set; }
    }


    #endregion

    #region Process Refund


    /// <summary>
    /// This struct contains all the information request when processing a refund
    /// </summary>
    public struct ProcessRefundStruct
    {
        /// <summary>
        /// The individual ReservationID that the customer was cancelled and a refund was processed against
        /// </summary>
        public int ReservationID { get; set; }

        /// <summary>
        /// Bool flag to indicate if the reservation should be set to Cancelled
        /// </summary>
        public bool CancelRes { get; set; }

        /// <summary>
        /// Bool flag to indicate if the cancellation fees that were apllied to the Reservation should be refunded
        /// </summary>
        public bool CancelCancellationFee { get; set; }

        /// <summary>
        /// The list of original payments in ReservationID - Percent refundable amount pairs.
        /// The percentage for each payment will be set uniformly across all the payments.
        /// </summary>
        public List<KeyValuePair<int, decimal>> OriginalTransactions { get; set; }

        /// <summary>
        /// The Account that the refund is to be processed against
        /// </summary>
        public int AccountID { get; set; }

        /// <summary>
        /// The Contact that the refund is to be processed against
        /// </summary>
        public int ContactID { get; set; }

        /// <summary>
        /// The refund type that will be applied to the refund
        /// </summary>
        public int RefundTypeID { get; set; }

        /// <summary>
        /// The user refunding the amount
        /// </summary>
        public int ActiveUserID { get; set; }

        /// <summary>
        /// The terminal from which the refund is processed
        /// </summary>
        public string TerminalID { get; set; }

        /// <summary>
        /// The individual reservation that represents the Conference the the Reservation is part of, if applicable
        /// </summary>
        public int ConferenceID { get; set; }

        /// <summary>
        /// The amount refunded
        /// </summary>
        public decimal RefundAmount { get; set; }

        /// <summary>
        /// The cost of the cancellation fee, if applicable
        /// </summary>
        public decimal CancellationFee { get; set; }

        /// <summary>
        /// Custom comments to be added to the receipt while processing the refund
        /// </summary>
        public string CustomComments { get; set; }
    }
    #endregion

    #region ProductSelectParamStruct

    /// <summary>
    /// Structure that holds all parameters necessary to build SQL based on selected Store Product search options
    /// </summary>
    public struct ProductSelectParamStruct
    {
        public List<int> ExcludeIDs { get; set; }
        public int CategoryID { get; set; }
        public int SubCategoryID { get; set; }
        public bool GoodsReceived { get; set; }
        public bool StockControl { get; set; }
        public bool StockTake { get; set; }
        public int StorageAreaID { get; set; }
        public bool IsAccommodation { get; set; }
    }

    #endregion

    #region AccountRateStruct
    /// <summary>
    /// This struct is used when listing
    /// </summary>
    public struct AccountRateVals
    {
        /// <summary>
        /// Is this account selected
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// The Account that this applies to 
        /// </summary>
        public int AccountID { get; set; }
        /// <summary>
        /// The name of the account
        /// </summary>
        public string AccountName { get; set; }
        /// <summary>
        /// The option if commission is deducted or not
        /// </summary>
        public bool CommDeducted { get; set; }
        /// <summary>
        /// The commission takes or gives
        /// </summary>
        public double Commission { get; set; }
        /// <summary>
        /// The columns of an agent rate listing in the order SdlAgentRates reads them
        /// </summary>
        public enum AccountRateValsEnum
        {
            AccountID = 0,
            AccountName = 1,
            IsSelected = 2,
            CommDeducted = 3,
            Commission = 4,
        }
    }
    #endregion
    #endregion

    #region CMSStructures

    #region Venue Texts
    public struct ChildTexts
    {
        public string Child1Text { get; set; }
        public string Child2Text { get; set; }
        public string Child3Text { get; set; }
    }

    public struct ReservationTexts
    {
        public string ReservationText1 { get; set; }
        public string ReservationText2 { get; set; }
        public string ReservationText3 { get; set; }
        public string ReservationText4 { get; set; }
    }

    public struct ContactTexts
    {
        public string ContactText1 { get; set; }
        public string ContactText2 { get; set; }
    }
    #endregion

    #region Form Data
    public struct ResFormData
    {
        public IEnumerable<SdlMarketCategoryModel> ActiveReservationText1Items { get; set; }
        public IEnumerable<SdlReservationTextThreeModel> ActiveReservationText3Items { get; set; }
        public RoomStatusModel RoomStatus { get; set; }
        public string CreatedByUserName { get; set; }
        public IEnumerable<SdlReferalModel> Refferals { get; set; }
        public IEnumerable<SdlLookupElement> LookupTitles { get; set; }
        public IEnumerable<SdlContactText1Model> ContactText1s { get; set; }
        public IEnumerable<SdlContactText2Model> ContactText2s { get; set; }
        public IEnumerable<SdlReservationReasonModel> ReservationReasons { get; set; }
    }

    public struct ConferenceFormData
    {
        public string CreatedByUserName { get; set; }
        public IEnumerable<SdlReferalModel> Refferals { get; set; }
        public IEnumerable<SdlLookupElement> LookupTitles { get; set; }
        public IEnumerable<SdlConferenceTypeModel> ConferenceTypes { get; set; }
        public IEnumerable<SdlUserModel> Employees { get; set; }
        public IEnumerable<SdlCountryModel> Countries { get; set; }
        public IEnumerable<SdlContactText1Model> ContactText1s { get; set; }
        public IEnumerable<SdlContactText2Model> ContactText2s { get; set; }
    }

    public struct ConferenceSearchFormData
    {
        public IEnumerable<SdlReservationStatusModel> ReservationStatuses { get; set; }
        public IEnumerable<AccountsStruct> Accounts { get; set; }
        public IEnumerable<SdlConferenceTypeModel> ConferenceTypes { get; set; }
        public IEnumerable<SdlUserModel> Users { get; set; }
    }

    /// <summary>
    /// Holds the search criteria used when searching for conferences.
    /// </summary>
    public struct ConferenceSearchFields
    {
        public int RefNo { get; set; }
        public string VoucherNo { get; set; }
        public string ConfName { get; set; }
        public string LastName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool EnableStartDate { get; set; }
        public bool EnableEndDate { get; set; }
        public bool EnableCreatedDate { get; set; }
        public SdlReservationStatusModel ResStatus { get; set; }
        public int UserID { get; set; }
        public int AccountID { get; set; }
        public int ConfTypeID { get; set; }
    }

    /// <summary>
    /// Options for the functions by day report.
    /// </summary>
    public class FunctionsByDayReportOptions
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int CoordinatorID { get; set; }
        public int Status { get; set; }
        public bool InclOutOfService { get; set; }
        public bool ShowRemarks { get; set; }
        public bool InclConferenceSetup { get; set; } = true;
    }
    #endregion

    #region BrameviaHousekeepingModels
    public struct HkSettings
    {
        public bool InspectionRequired { get; set; }
        public int DefaultStatusAfterCheckout { get; set; }
        public bool HintBarEnabled { get; set; }
        public bool MappingComplete { get; set; }
    }

    public struct HkStatusMapEntry
    {
        public int ProductStatusID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public int ColourR { get; set; }
        public int ColourG { get; set; }
        public int ColourB { get; set; }
        public HousekeepingStep? HousekeepingStep { get; set; }
    }

    public struct HkMaintenanceOrder
    {
        public int OrderID { get; set; }
        public int? ProductID { get; set; }
        public int CategoryID { get; set; }
        public string Location { get; set; }
        public string Category { get; set; }
        public string CategoryDescription { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public MaintenancePriority Priority { get; set; }
        public MaintenanceOrderStatus Status { get; set; }
        public int AssignedToID { get; set; }
        public DateTime ReportedAt { get; set; }
        public DateTime? ResolvedAt { get; set; }
        public int ImageID { get; set; }
        public MaintenanceCleanup? CleanupNeeded { get; set; }

    }

    public struct HkLostFoundItem
    {
        public int ItemID { get; set; }
        public int? ProductID { get; set; }
        public string RoomNo { get; set; }
        public string Description { get; set; }
        public LostFoundStatus Status { get; set; }
        public int LoggedByUserID { get; set; }
        public string LoggedBy { get; set; }
        public string ReportedBy { get; set; }
        public DateTime LoggedAt { get; set; }
        public int ImageID { get; set; }
        public string LastGuestName { get; set; }
        public string LastGuestCheckout { get; set; }
        public string LastGuestContact { get; set; }
        public string CollectedBy { get; set; }
        public DateTime CollectedAt { get; set; }
        public string CollectedNote { get; set; }
        public string ReleasedBy { get; set; }
    }

    public struct HkLostFoundCollection
    {
        public int ItemID { get; set; }
        public string CollectedBy { get; set; }
        public DateTime CollectedAt { get; set; }
        public string Note { get; set; }
    }

    public struct HkRule
    {
        public int RuleID { get; set; }
        public HousekeepingRuleEvent Event { get; set; }
        public int ProductStatusID { get; set; }
    }

    public struct HkListItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int DispSequence { get; set; }
        public bool LinenChange { get; set; }
        public bool IsActive { get; set; }
    }
    #endregion
    #region ESDStruct
    /// <summary>
    /// When Querying Agents this object is created and returned containing the
    ///  defaults for a specific agent and venue
    /// </summary>
    public struct ESDRateMealPlan
    {
        public int RateNameID { get; set; }

        public string RateName { get; set; }

        public string MealPlanCode { get; set; }
    }

    #endregion

    /// <summary>
    /// Holds the conference result set for single record. 
    /// Fields: ID, Status, Name, Contact, Coordinator, From, To and CreateDate
    /// </summary>
    public struct ConferenceSearchResult
    {
        public int ReservationID { get; set; }
        public int Pax { get; set; }
        public string Status { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public string BookedBy { get; set; }
        public string Type { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Username { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Holds information required by the conference copy tool.
    /// </summary>
    public struct CopyConferenceData
    {
        public IEnumerable<StructuredReservationModel> ConfReservation { get; set; }


        public IEnumerable<StructuredReservationModel> Venues { get; set; }
    }

    /// <summary>
    /// Holds the data required for the venues section in the conference tab.
    /// </summary>
    public partial struct ConferenceVenuesFormData
    {
        /// <summary>
        /// The collection of all the accommodation products
        /// </summary>
        public IEnumerable<SdhProductModel> AccomProducts { get; set; }

        /// <summary>
        /// The collection of all available accomodation rate names
        /// </summary>
        public IEnumerable<PosRateNames> AccomRates { get; set; }

        /// <summary>
        /// The collection of all the venue products
        /// </summary>
        public IEnumerable<SdhProductModel> VenueProducts { get; set; }

        /// <summary>
        /// The collection of all available venue rate names
        /// </summary>
        public IEnumerable<PosRateNames> VenueRates { get; set; }

        /// <summary>
        /// Get Loggy list from ini for diary machine
        /// </summary>
        public List<string> LOGGIES { get; set; }
    }

    #endregion

    #region payment reversal structures

    public struct ViewTransSummaryModel
    {
        public List<sTransDispInfo> pTransactions { get; set; }
        public List<sTransDispInfo> transactions { get; set; }
        public int ResID { get; set; }
        public BillAccount bill { get; set; }
    }

    public struct TransactionsReversalDetail
    {
        public int ReservationID { get; set; }
        public string Reason { get; set; }
        public DateTime Date { get; set; }
    }

    public struct CurrentPaxNumber
    {
        public int ResID { get; set; }
        public int Adult { get; set; }
        public int Child1 { get; set; }
        public int Child2 { get; set; }
        public int Child3 { get; set; }
    }

    #endregion
}
