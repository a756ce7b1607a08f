using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace Infrastructure.Common.Enums
{
    public enum EnviromentType
    {
        Live = 0,
        Demo = 1,
        Debug = 2,
        Development = 3
    }

    public enum DefaultTerminalNo
    {
        Acc = 1,
        Conf = 2,
        POSAdmin = 3,
        OnlineOrdering = 4,
        // the terminal of the postings that an interface makes (ObvoTec's third party POS socket interface)
        DefaultTerminal = 0,
        Default = DefaultTerminal,
        // the revenue centres by the names the transaction modules use ((int)Accomodation is the accommodation
        // centre's PosRevenueID)
        Accomodation = Acc,
        Conference = Conf,
        POS = POSAdmin,
        // terminals of their own; no number in the code: the next free ones, in this order
        Terminal1 = 5,
        Terminal2 = 6,
        TillSystem = 7,
        Web = 8,
        LocalMenu = 9,
        KitchenMenu = 10,
    }

    public enum HTMLDocType
    {
        ProFormaInvoice = 0,
        TaxInvoice = 1,
        DepositInvoice = 2,
        Waitlist = 3,
        Quotation = 4,
        CasualProFormaInvoice = 5,
        CasualTaxInvoice = 6,
        QuickQuote = 7,
        AutomateDepositInvoice = 8,
        SelfServiceCheckIn = 9, //G&O
        Custom = 10,
        GuestStatement = 11,
        CompanyStatement = 12,
        PaymentReceipt = 13,
        SelfServiceEGuest = 14, //EGUEST
        Eguest = SelfServiceEGuest,
        DebtorInvoice = 15,
        DebtorProforma = 16,
        PurchaseOrder = 17,
        ConfTaxInvoice = 18,
        ConfProformaInvoice = 19,
        ConfWaitlist = 20,
        ConfQuotation = 21,
        ConfDebtorInvoice = 22,
        ConfDebtorProforma = 23,
        ConfCompanyStatement = 24,
        ConfGuestStatement = 25,
        ConfDepositInvoice = 26,
        ConfPaymentReceipt = 27,
        ConfFunctionSheet = 28,
        CreditNote = 29,
        ConfCreditNote = 30,
        CreditNoteGRV = 31,
        // the names the POS printing queue gives them
        INVOICE = TaxInvoice,
        INVOICE_CASUAL = CasualTaxInvoice,
        PROFORMA = ProFormaInvoice,
        WORD_PROFORMA = ProFormaInvoice,
        PROFORMA_CASUAL = CasualProFormaInvoice,
        DEPOSIT = DepositInvoice,
        QUOTATION = Quotation,
        WAITLIST = Waitlist,
        DEBTOR_INVOICE = DebtorInvoice,
        DEBTOR_PROFORMA = DebtorProforma,
        // the names the document, bookmark and correspondence modules give them
        Invoice = TaxInvoice,
        Proforma = ProFormaInvoice,
        Deposit = DepositInvoice,
        DEPOSIT_REQUEST = DepositInvoice,
        WaitList = Waitlist,
        Quote = Quotation,
        QUOTE = Quotation,
        CasualInvoice = CasualTaxInvoice,
        CasualProforma = CasualProFormaInvoice,
        AUTOMATE_DEPOSIT_EMAIL = AutomateDepositInvoice,
        CheckInPortal = SelfServiceCheckIn,
        // a document of no fixed kind (the correspondence rules' own documents)
        Default = Custom,
        Statement = GuestStatement,
        GUEST_STATEMENT = GuestStatement,
        ReservationAccountStatement = GuestStatement,
        COMPANY_STATEMENT = CompanyStatement,
        AccountStatement = CompanyStatement,
        Payment = PaymentReceipt,
        PAYMENT_RECEIPT = PaymentReceipt,
        ReservationPayment = PaymentReceipt,
        eGuest = SelfServiceEGuest,
        DebtorProFormat = DebtorProforma,
        ConfInvoice = ConfTaxInvoice,
        ConfProforma = ConfProformaInvoice,
        ConfQuote = ConfQuotation,
        ConfDeposit = ConfDepositInvoice,
        CompanyStatementConference = ConfCompanyStatement,
        GuestStatementConference = ConfGuestStatement,
        CREDIT_NOTE = CreditNote,
        CONF_CREDIT_NOTE = ConfCreditNote,
        // kinds of their own (no number in the code: the next free ones, in this order)
        Voucher = 32,
        GuestVoucher = 33,
        DepositB = 34,
        CreditNoteRecpt = 35,
        ConfirmCompanyReservation = 36,
        Reservation = 37,
        ReservationReport = 38,
        ConfReservationReport = 39,
        ReservationFolio = 40,
        CompanyStatementAfterDate = 41,
        ConfCompanyStatementAfterDate = 42,
        StatementStandard = 43,
        StatementAccommodationOnly = 44,
        RefundStatement = 45,
        RefundInvoice = 46,
        ReceiptPaymentsOnly = 47,
        InvPaymentsOnly = 48,
        EquipmentStatement = 49,
        EquipmentUnpaidStatement = 50,
        CasualQuotation = 51,
        Invoicefolio = 52,
        InvoiceA4 = 53,
        InvoicefolioA4 = 54,
        RWOapartmentsPortal = 55,
        Guest = 56,
        PDF = 57,
        PDFInvoice = 58,
        PDFGroupInvoice = 59,
        PDFCustomInvoice = 60,
        PDFQuote = 61,
        PDFCustomQuote = 62,
        // shown on screen (a transaction layout that is not printed)
        SCREEN = 63,
        // no document
        NONE = -1,
    }

    public enum ESDSyncType
    {
        Automatic,
        Manual
    }

    public enum HTMLDocAppType
    {
        Both = 0,
        Accommodation = 1,
        Conference = 2,
        StockControl = 3
    }

    public enum HTMLDocAppliesToAccTypeEnum
    {
        All = 0,
        Guest = 1,
        Company = 2,
    }

    public enum AppliesToAccTypeEnum
    {
        All = 0,
        Guest = 1,
        Company = 2,
    }

    public enum NoteEntityStatusTypes
    {
        Completed,
        New,
        OverdueSingle,
        OverdueGroup,
        // the dashboard's names: new (open) tasks, a user's own overdue tasks, the group's overdue tasks
        Open = New,
        Task = New,
        OverdueTask = OverdueSingle,
        OverdueGroupTask = OverdueGroup,
    }

    public enum NoteEntity
    {
        Reservation,
        Contact,
        Company,
        None,
        Quote,
        User,
        EmployeeGroups,
        // the notes' names: no entity, the account (company) and the employee groups
        NoEntity = None,
        Account = Company,
        EmployeeGroup = EmployeeGroups,
        // 018's name for no entity (count all notes)
        NotSet = None,
    }

    public enum ImportedDocTypes
    {
        Res,
        Products,
        Contacts,
        Companies,
        Revenues,
        // the master data imports (019)
        MasterContactData = Contacts,
        MasterCompanyData = Companies,
    }

    public enum InvResp
    {
        Guest = 1,
        Account = 2,
        OtherGuest = 3,
        Group = 4
    }

   public enum InvoiceFormat
    {
        Version5Docs = 1,
        NewTemplates = 2,
        HTML = 3,
        PDF = 4
    }

    public enum InvoiceSummarise
    {
        None,
        DayPrice,
        CategoryPrice,
        Single,
        CategoryOnly,
        ProductPrice,
        Day
    }

    public enum InvoiceTypeConsts
    {
        Guest,
        Account,
        AccountOnly,
        GroupGuest,
        GroupAccount
    }

    public enum RateTypeConsts
    {
        perUnit,
        perPerson,
        Sliding,

        // the same kinds under the names the rate modules use (kRateVals.mRateType)
        Unit = perUnit,
        unit = perUnit,
        PerUnit = perUnit,
        RateByUnit = perUnit,
        PerRoom = perUnit,
        NIGHTLY = perUnit,
        PerPerson = perPerson,
        pp = perPerson,
        PERPERSON = perPerson,
        AdultPP = perPerson,
        PerAdult = perPerson,
        RateByPerson = perPerson,
        // the sliding rate by the number of adults (mAdult1...mAdult9p)
        Range = Sliding,
        RateByPax = Sliding,
        // not yet found (TransactionsController.getRateType starts from it)
        @int = -1,
        // no number in the code: the next free ones, in this order
        PerPerson_Forced = 3,
        Charge = 4,
        WEEKLY = 5,
        Obp = 6,
        Sobp = 7,
        SobpPerPerson = 8,
        // how a levy is charged (SdhTransactionGenerate switches on mLevyRateType with these)
        NightPercentage = 9,
        CalcOnDecPercentage = 10,
        DailyAccrued = 11,
    }

    public enum GuestTypes
    {
        Adults,
        Child1,
        Child2,
        Child3,
        Unit,
        Adult = Adults,
        // not determined: -1, as the code marks unset values
        Undefined = -1
    }

    public enum InvoiceDisplay
    {
        Transaction = 0,
        Product = 1,
        ProductType = 2,
        Custom = 3
    }

    public enum PaymentTypeConsts
    {
        Cash = 1,
        CreditCard = 2,
        Cheque = 3,
        BankTransfer = 4,
        PostalOrder = 5,
        DebitCard = 7,
        InternetTransfer = 8,
        Transfer = 9,
        InternetCC = 12,
        Payment = 13,
        ForexCash = 14,
        ForexTravellersCheques = 15,
        Change = 16,
        mPay = 17,
        PayOut = 20,
        Zapper = 22,
        Refund = 25,
        DepositRefund = 26,
        RefundCash = 27,
        RefundCreditCard = 28,
        RefundBankTransfer = 29,
        BPayRefund = 30,
        RetainedCredit = 31,
        // the names the reports (019) give them
        CardPayment = CreditCard,
        // the cash-up's card payments (its CCPayments column)
        CompanyCreditCard = CreditCard,
    }

    public enum KeyType
    {
        Data = 0,
        Sequence = 1,
        AutoInc = 2,
        // a table's column that is no key (SDLTables.Table): a data column
        NON_KEY = Data,
    }

    public enum General
    {
        Invoice = 1,
        Person = 2,
        Company = 3,
        Reservation = 4,
        MasterReservation,
    }

    public enum DataTypes
    {
        General = 1,
        BankDetails = 2,
        Contacts = 4,
        ContactDetails = 8,  // Dependant on Contacts
        RateDetails = 16,
    }

    public enum ProductConsts
    {
        Unallocated = 1,
        GratuityDebit,
        CancellationFee,
        DeliveryFee
    }

    public enum ProductTypeTypes //Not a database constant only code ref
    {
        IsAccommodation = 0,
        NonAccommodation = 1,
        IsConference = 2,
        IsNone = 3,
        Accommodation = IsAccommodation,
        Room = IsAccommodation,
        Extra = NonAccommodation,
        Conference = IsConference,
        AccommodationType = IsAccommodation,
        // Kinds of product type that a transaction carries (SdTransactions.ProductTypeType); not numbered in the code: the next free ones
        AccommodationBreakfast = 4,
        Meals = 5,
        Venue = 6,
        // the names the reports (019) give them: rooms/accommodation, conference, extras (non-accommodation), meals
        RoomType = IsAccommodation,
        Rooms = IsAccommodation,
        ROOMS = IsAccommodation,
        HotelRoom = IsAccommodation,
        Accom = IsAccommodation,
        Ordinary = IsAccommodation,
        Prod24Hours = IsAccommodation,
        Products = IsAccommodation,
        AccommodationShared = IsAccommodation,
        ConferenceType = IsConference,
        Extras = NonAccommodation,
        AdditionalCharge = NonAccommodation,
        MealType = Meals,
        MealPlan = Meals,
        Food = Meals,
        // the data tables setup's names
        ttAccommodation = IsAccommodation,
        ttConference = IsConference,
        // the product types' own spellings: the accommodation (rooms); the non-accommodation ones are the
        // restaurant (POS) products, the normal chargeable ones that the keyboard sells and the consumed stock
        // products posted on a reservation (the day end books them as "Charge")
        Accomodation = IsAccommodation,
        room = IsAccommodation,
        Resto = NonAccommodation,
        Restaurant = NonAccommodation,
        POS = NonAccommodation,
        Normal = NonAccommodation,
        KeyboardItem = NonAccommodation,
        ConsumepProd = NonAccommodation,
        Other = NonAccommodation,
        // a product whose type has no ProductTypeType in the database
        NotSet = IsNone,
        // kinds of their own (no number in the code: the next free ones, in this order): a transaction with no
        // product (ProductID < 0), the VAS info products, ticketing, the consolidated and kitchen screen types that
        // online ordering leaves out, the product detail and add-back types shown in the display sequence
        Special = 7,
        Info = 8,
        Ticketing = 9,
        Consolidated = 10,
        KitchenScreen = 11,
        ProductDetail = 12,
        ProductAddBack = 13,
    }

    public enum ProductTypeConsts
    {
        System = 1,
        Gratuity = 2,
        SellingOptions = 3
    }

    public enum AccountTypeConsts
    {
        Venue = 1,
        Patron = 2,
        TravelAgent = 3,
        TourOperator = 4,
        Company = 5,
        Other = 6,
        Staff = 7,
        PCO = 8,
        Portal_Channel = 9,
        IntTourOperator = 10,
        Supplier = 11,
        DepositAccount = 12,
        OwnerAccount = 13,
        All = 14,
        // the names the debtor reports (019) give them
        PatronAccount = Patron,
        Travel = TravelAgent,
        // 018's name for the international tour operators
        TourAndTravelOperatorInternal = IntTourOperator,
    }

    public enum AccountType
    {
        TravelAgent = 0,
        TourOperator = 1,
        IntTourOperator = 2,
        CorporateCompany = 3,
        InternetChannelOrWebsitePortal = 4,
    }

    public enum RateConsts
    {         // 0 = Standard | 1 = Rates | 2 = Packages | 3 = Internet
        Standard,
        Rates,
        Packages,
        Internet,
        All,
        // the names SdhRateName gives them: no rate is the standard (the venue's default rate name), the day rates,
        // the packages
        NoRate = Standard,
        Day = Rates,
        Package = Packages,
        // the active rate names, whatever their kind (SdhRateName.GetRateNames filters none of them out)
        Active = All,
    }

    public enum CalendarType
    {
        Default,
        Availability,
        Internet,
        Provisional,
        Confirmed,
        InHouse,
        CheckedOut,
        ActiveOut, //Checked-In Checked-out
        OpenBalances,
        // the names CalendarClass gives them: the internet bookings (a web reservation number), the pending
        // (provisional) ones, the in-house and departed ones, those with an open balance
        Web = Internet,
        Pending = Provisional,
        Inhouse = InHouse,
        Departed = CheckedOut,
        Outstanding = OpenBalances,
        // the cancelled bookings (no number in the code: the next free one)
        Cancelled = 9,
    }

    public enum RecurrenceType
    {
        Daily = 1,
        Weekly = 2,
        Monthly = 3,
        Yearly = 4,
    }

    public enum RateNameIDConsts
    {
        Custom = 1,
    }

    public enum CommAuthorised
    {
        All = 0,
        Provisional = 1,
        Confirmed = 2
    }

    public enum ContactTypeConsts //ContactType
    {
        Customer = 1,
        Employee = 2,
        TravelAgent = 3,
        TourOperator = 4,
        Company = 5,
        Other = 6,
        PCO = 8,
        IntTourOperator = 10,
        DepositAccount = 11,
        // the contact search's names: the guests are the customers
        Guest = Customer,
        // no number in the code: the free ones of the column, in this order
        Supplier = 7,
        Group = 9,
        ExternalProfile = 12,
        MarketingSegment = 13,
        ReservationRequest = 14,
    }

    [Flags]
    public enum CommunicationType
    {
        Email = 1,
        Mail = 2,
        PhoneHome = 4,
        PhoneWork = 8,
        PhoneCell = 16,
        Fax = 32
    }

    public enum CommunicationTypes
    {
        Email = 1,
        SMS = 2,
        WhatsApp = 3,
        // no number in the code: the next free one
        Announcement = 4,
    }

    public enum CorrespondenceMethod
    {
        Manual = 1,
        Automatic = 2,
        // no number in the code: the next free one
        EMAIL = 3,
        Email = EMAIL,
    }

    public enum EmailPriority
    {
        High = 1,
        Normal = 2,
        Low = 3,
    }

    public enum ContactDataTypes
    {
        General = 1,
        Employee = 2,
        Family = 4,
        CommHist = 8,
        Address = 16,
        Profile = 32,
        Interest = 64,
        Tasks = 128
    }

    public enum CreditCardTypeConsts
    {
        Unknown = 0,
        MasterCard = 1,
        Visa = 2,
        AmericanExpress = 3,
        DinersClub = 4,
        Discovery = 5
    }

    public enum IntegratorID
    {
        eRes = 1,
        Lordalia = 2,
        In1Solutions = 3,
    }

    public enum ChannelID
    {
        OpenAPI = 0,
        Lordalia = 1,
        In1 = 11,
        eRes = 12,
        Staah = 42,
        SiteMinder = 52,
        BookVenues = 73,
        Lite = 76,
        BookingCom = 84,
        NBridge = 156,
        Expedia = 157,
        Agoda = 293,
        TripAdvisor = 494,
        Sabre = 493,
        MyAllocator = 492,
        TravelBook = 495,
        HostelWorld = 512,
        BookingTrust = 534,
        RoomPriceGenie = 535,
        TalvaNor = 536,
        Experience = 537,
        AirBNB = 545,
        LordaliaCRS = 548,
        Su = 549,
        GalsaVoReservations = 551,
        LordaliaCRSDemo = 552,
        Tourvest = 556,
        WebHotelier = 557,
        ProfitRoom = 560,
        OnlinePortal = 561,
        UpsellGuru = 564,
        PropertyYield = 571,
        LekkeSlaap = 575,
        LightHouse = 579,
        ICalendar = 580,
        LIRS = 1574,
        VerticalBooking = 581,
        // the Potomac XML rate import (no number in the code: the next free one after VerticalBooking)
        Potomac_XML_Import = 582,
    }

    public enum RemoteResTypeEnum
    {
        Lordalia = 0,
        NightsBridge = 1,
    }

    public enum EnvRegions
    {
        SA = 1,
        AP = 2,
        EU = 3
    }

    public enum APIs
    {
        SHD2Web,
        PMS2Web,
        LogsAPI,
        LordaliaAPI,
        ShortURLAPI,
        Posapp,
        SHD,
        SYSTEM_ADMIN,
        // the services the callers name (Wrapper.CommunicationWrapper finds each one's URL by its name, so each has a
        // number of its own; no numbers in the code: the next free ones, in this order). Only the spellings of one
        // name share a number: PMS2WEB is PMS2Web, Lordalia is LORDALIA.
        PMS2WEB = PMS2Web,
        LORDALIA = 8,
        Lordalia = LORDALIA,
        LordaliaAdmin = 9,
        SEMPERSOCKETPOST = 10,
        Admin2 = 11,
        Backoffice = 12,
        Base = 13,
        Channel = 14,
        Cyvilin = 15,
        Global = 16,
        MOB_API = 17,
        OnlineBDC = 18,
        PMS = 19,
        Portal = 20,
        SDLWeb = 21,
        SdlApi = 22,
        WEB_GARLETOR = 23,
        GOA = 24,
        REG = 25,
        WEBAPI = 26,
        WebServerAPI = 27,
        BookingCom = 28,
    }

    public enum Environment
    {
        Local = 1,
        Demo = 2,
        Debug = 3,
        Live = 4,
        Beta = 5,
        SelfHosted = 6,
        // the venue server's names: debug servers are development, the rest production (live)
        Development = Debug,
        Production = Live,
    }

    public enum BackupSetting
    {
        None = -1,
        SevenDays = 1,
        FourteenDays,
        ThirtyDays,
        // the Server's backup settings: every 7, 14 or 30 days, none; daily, after the day end, after the day end overriding the day's backup
        Daily,
        Auto_After_EOD,
        Auto_After_EOD_Override,
        Off = None,
        EveryWeek = SevenDays,
        Every2Weeks = FourteenDays,
        EveryMonth = ThirtyDays
    }

    [Flags]
    public enum ReplicateOptions
    {
        [EnumMember]
        SetupAdmin = 1,
        [EnumMember]
        FrontDesk = 2,
        [EnumMember]
        Reservations = 4,
        [EnumMember]
        StockControl = 8,
        [EnumMember]
        Accounting = 16,
        [EnumMember]
        DayEnd = 32,
    }

    public enum ExpenseTypeConsts
    {
        Purchases = 1,
        Commissions = 2,
        Promotions = 3,
        Staff = 4,
        Discount = 5,
        CommissionsPaid = 6,
        WriteOff = 14,
        GratuityPaidCash = 17,
        GratuityPaidCreditCard = 18,
        GratuityPaidBankTransfer = 19,
        DepositBalanceDue = 21,
        StaffSale = 22,
        Consumable = 23,
        CreditNoteSales = 24,
        StockTakeVariance = 25,
        GratuityDebit = 26, // Ex Included in Categories
        EmployeeCommissionPos = 27,
        EmployeeCommissionRes = 28,
        EmployeeCommissionConf = 29,
        // the employee commissions and gratuities by the names the cash-up reports (019) give them
        POS_Commission = EmployeeCommissionPos,
        Reservations_Commission = EmployeeCommissionRes,
        Conferences_Commission = EmployeeCommissionConf,
        Gratuity = GratuityDebit,
        // the cashup's names: the numbers are those its SQL literals hold in the same places
        // (CashupManagement "NOT IN (6,27,28,29,19,17,18,26)" where GarletorCoreEngine lists Transfer, CommissionEarned_CC,
        // CommissionRedeemed, CommissionEarned_POS, Gratuity_CC, Gratuity_Card, Gratuity_Cash, StaffMealVoucher)
        Transfer = 6,
        CommissionEarned_CC = 27,
        CommissionRedeemed = 28,
        CommissionEarned_POS = 29,
        Gratuity_CC = 19,
        Gratuity_Card = 17,
        Gratuity_Cash = 18,
        StaffMealVoucher = 26,
        // the employee commissions by the part of the business they are earned on (Cashup.getEmployeeCommissions:
        // restaurant, reservations, conferences)
        CashupCommStafF = EmployeeCommissionPos,
        OtherReventAndAdditionalSales = EmployeeCommissionRes,
        TimeAndMaterialInvoicing = EmployeeCommissionConf,
        Tips = GratuityDebit,
        // no number in the code: free numbers of the column, in this order
        CashDeposit = 7,
        PettyCash = 8,
        PDQUpfront = 9,
        AutoTendered = 10,
        Norbeno = 11,
        RefundedSale = 12,
        Deposit = 13,
        // the voucher sold, which the cash-up keeps out of the expenses as the accounting export posts ExpenseTypes.Voucher
        // as a payment (not 15: the CRS sync copies the online expense types below 1000 unchanged, and the online 15 is the
        // debit write-off, OnlineTransactionModel.ExpenseTypes.WriteOffDebit)
        GiftVoucher = ExpenseTypes.Voucher,
        CustomerLoan = 16,
    }

    public enum AutomateTransConsts
    {
        None = 0,
        Always = 1,
        DayEnd = 2,
        xNone = None,
        // the venue settings' names: never, always (the back-dated automation) and at the day (shift) end
        NoneAutomateTransactions = None,
        Off = None,
        AutomateTransactions = Always,
        BackDate = Always,
        AutomateTrasactionsAtShiftEnd = DayEnd,
        // the names SdlVenueInfo.AutomateTransactions' callers give them: not automated, or automated as they
        // happen (the class charges of a group and the venue's conference transactions are then recalculated)
        DISABLE = None,
        Automate = Always,
        On = Always,
        Yes = Always,
        ClassCharges = Always,
        AutomateVenueTransactions = Always,
    }

    public enum DateSelectionConsts
    {
        Effective = 0,
        Capture,
    }

    public enum LevyRateTypeEnum
    {
        DeductLevyFromRatePrice = 1,
        DeductAllFromRatePrice = 2,
        AddToRatePrice = 3
    }

    public enum LevyAmountTypes //Levy Amount Types
    {
        Percentage = 1,
        perUnit = 2,
        // the tax calculation's names: a levy taken as a percentage (of the VAT-inclusive amount), a fixed amount
        VAT = Percentage,
        Fixed = perUnit,
    }

    public enum InvoiceType //Invoice Printing Types
    {
        Guest,
        Account,
        Custom,
        PFGuest,
        PFAccount,
        PFCustom,
        PFDeposit,
        PFDepositAcc,

        // the same kinds under the names the document modules use
        OnlyInvoiceToGuest = Guest,
        RESERVATION = Guest,
        OnlyInvoiceToCompany = Account,
        ACCOUNT = Account,
        ProformaToGuest = PFGuest,
        RESERVATION_PROFORMA = PFGuest,
        Proforma = PFGuest,
        ProformaToCompany = PFAccount,
        ACCOUNT_PROFORMA = PFAccount,
        DepositToGuest = PFDeposit,
        RESERVATION_DEPOSIT = PFDeposit,
        DepositToCompany = PFDepositAcc,
        ACCOUNT_DEPOSIT = PFDepositAcc,
        // kinds of their own (SdhTransactionLayout switches on them beside Guest/Account)
        ConsByGuest = 8,
        AccountMulti = 9,
        AccountGrouped = 10,
        Conference = 11,
        CustomerSale = 12,
        // no document kind (CustomDocument.GetInvoiceType without a document; an empty value read back)
        None = -1,
        NONE = None
    }

    public enum DiscountReasons
    {
        ZapperVoucher = 1
    }

    public enum AccountingSystem
    {
        Other,
        SageOneAccounting,
        Xero // Not released...
        , Sage200, Pastel, Sage300,
        PastelPartnerHO,
        PastelEvolution,
        ReSeal,
        Sage100,
        // the names the accounting exports give them: no system is the other one; Sage's web API is Sage One;
        // Xero online is Xero; the Pastel Partner export by tax codes is the head office (HO) one
        None = Other,
        Sage = SageOneAccounting,
        XeroOnline = Xero,
        Pastel_Partner = PastelPartnerHO,
        // numbered as For007B's eAccountingSystems (QuickBooks 10) and TAccountingSystem (a file export 12)
        QuickBooksOnline = 10,
        ExportToCSV = 12,
        // no number in the code: the next free ones after For007B's (10-12), in this order
        PastelPartnerAPI = 13,
        PrieureApi = 14,
        XPelioUK = 15,
        Sandbox = 16,
        Payroll = 17,
        // the Pastel export by the package's IDs is the Partner API one
        Pastel_Xero = PastelPartnerAPI,
    }

    public enum ChargePackageExtrasOn
    {
        AccomConference,
        Accommodation,
        Conference,
    }

    public enum ColumnFlag : int
    {
        ID = 1,
        Main = 2,
        Required = 4,
        Visible = 8
    }

    public enum ReportFilter
    {
        All = 0,
        Custom,
        Reservations,
        FrontDesk,
        Accounting,
        Debtors,
        Deposits,
        MonthEnd,
        Company,
        CompanyDebtors,
        Stock
    }

    public enum DepositDateType
    {
        FromResArrival = 0,
        FromResCreated,
        FromFirstAccTransCaptured,
        FromUserSelected,
        // the names SdhReservation_Deposit gives them: from the arrival, from the booking's creation, from the
        // first accommodation transaction captured (the first day of the stay)
        ArrivalDate = FromResArrival,
        DateCreated = FromResCreated,
        FirstDayofStay = FromFirstAccTransCaptured,
    }

    public enum LedgerType
    {
        Deposit,
        InHouse,
        AR,
        // the guest ledger is the in-house one, the debtors' the AR one
        Guest = InHouse,
        Debtor = AR,
        Debtors = AR,
        // every ledger at once (DayEndAnalysisClass; no number in the code: the next free one)
        All = 3,
    }

    public enum LedgerSection
    {
        Closing,
        DepApplied,
        DepReceived,
        Sales,
        Expenses,
        TransARCR,
        TransARDR,
        Payments,
        Refunds,
        // the day end's deposit checks (DayEndAnalysisClass): the deposits received on reservations, and the
        // deposits moved off the deposit ledger to the guest or company (refunds, cancellation fees) - the
        // deposits applied (GetLedgerTransactions' sections 2 and 1)
        Dep_Reservation = DepReceived,
        Dep_Company = DepApplied,
    }

    public enum ReportName
    {
        MonthlyMovement,
        MonthEndBalance,
        IncomeAnalysis,
        Cashflow,
        CashflowSummary,
        PostingSummary,
        AccountPostingSummary,
        GLReconciliation,
        GLMovement,
        TrialBalance,
    }

    public enum OnlineEnviromentType
    {
        Local = 0,
        Dev = 1,
        Debug = 2,
        Live = 3
    }

    public enum ActivityProviders //Activity Providers - Only applicable to non-Accommodation Products.
    {
        None = 0,
        Activitar = 1,
    }

    public enum ReportAccountingType
    {
        MonthEnd = 1,
        DayEnd = 2,
        CloseAndPost = 3,
        // The names the accounting exports and reports use; the code gives no numbers for them: in the order listed
        MYOB = 4,
        CustomerInvoices = 5,
        Comparison = 6,
        SalesRecon = 7,
        WEEKLY = 8,
        Manual = 9,
        Pastel = 10,
        Detailed = 11,
        AccountingClosed = 12,
        Recon = 13,
        AccountingExport = 14,
        Pnl = 15,
        Export = 16,
        REPORT_ACCOUNTING_SALES = 17,
        Gl = 18,
        CodeBEPastelSage = 19,
        SimphonyBalances = 20,
        Operations = 21,
        ManualXML = 22,
        TrialBalance = 23,
        StartMonthEnd = 24,
        SageDesktop = 25,
        Sage50Export = 26,
        Resort2020 = 27,
        Macro = 28,
        JournalEntry = 29,
        EndMonthEnd = 30,
        DateRange = 31,
        CodeBEZohoBooks = 32,
        CodeBEReSeal = 33,
        Accommodation = 34,
        Sage200Export = 35,
        PastelExport = 36,
        Pastel10Export = 37,
        POS = 38,
        Micro = 39,
        ExportFundsTransfer = 40,
        EXPORTED_ACCOUNTING_EXPORT = 41,
        AccountingSummaryExport = 42,
        // other spellings of the same kinds
        TrailBalance = TrialBalance,
        AccountingExports = AccountingExport,
        SalesReconReport = SalesRecon,
        REPORT_ACCOUNTING_MONTHENDS = MonthEnd,
        MonthendReport = MonthEnd,
        // the Sage 300 export re-posts a daily export from SdlAccountingExports, a monthly one from SdlMonthEnds,
        // a weekly one from SdSalesRecon
        Daily = DayEnd,
        Monthly = MonthEnd,
        Weekly = SalesRecon
    }

    public enum ReportType
    {
        AllOutstandingBalanceReport = 0,
        OutstandingBalanceReport = 1,
        ForeCastingGroupsReport = 2
    }

    public enum AccountingSummaryDepositsReportType
    {
        Applied = 0,
        OnHand = 1,
        OnHandAll = 2,
        // the accounting close/month-end summaries (019 posting reports): deposits applied, on hand, refunded on hand; revenue, deposits, city ledger
        DepsApplied = Applied,
        DepsOnHand = OnHand,
        RefundedDepsOnHand = 6,
        Revenue = 3,
        Deposits = 4,
        CityLedger = 5,
        // the day end's deposit checks (DayEndAnalysisClass; no numbers in the code: the next free ones, in this
        // order): the deposits at the opening and at the closing of the day end, the receipts banked before the
        // close but effective after it, and the export IDs already accounted for or new to this reconciliation
        Opening = 7,
        Closing = 8,
        ReceiptLine = 9,
        HasBeenAccountedForAlready = 10,
        NewRecord = 11,
        // the net charges of a manual (XML) accounting export (018's AccountingSummaryDeposits takes its balances as given, as for Deposits): the next free number
        NetCharges = 12,
    }

    public enum AgeingDays
    {
        current = 0,
        days30,
        days60,
        days90plus,
        unallocPayments,
        totalDue
    }

    public enum AlphaCode
    {
        Alpha2 = 0,
        Alpha3 = 1,
        // the country code the VFMS ESD interface asks for (no number in the code: the next free one; SdlCountry.GetCode
        // reads only the Alpha2/Alpha3 codes)
        ALPHA4 = 2,
    }

    public enum BookingComReportType
    {
        CCInvalid = 1,
        StayChanged,
        NoShow,
        CancelDueToInvalidCC,
        // the names SdhReservation.ReportToBookingCom gives them: the card status report at check-in (sent once,
        // SetCCReported), the stay change (a new departure date and total; the reservation and group saves report
        // a changed departure as an update of the stay, its availability) and the cancellation of a reservation
        // whose card was reported
        CheckIn = CCInvalid,
        StayChange = StayChanged,
        Update = StayChanged,
        Availability = StayChanged,
        Cancel = CancelDueToInvalidCC,
    }

    public enum BankswitchType
    {
        Unknown = 0,
        VCS = 2,
        PayNow = 3
    }

    public enum ActivityCategory
    {
        Reservation = 1,
        System,
        Transaction,
        Contact,
        Invoice,
        POS,
        Conference,
        Stock,
        Rates,
        Account,
        Reviews, //Surveys...
        Housekeeping,
        AutomatedCorrespondence,
        CustomDocuments,
        Products,
        AutomatedReports,
        SMS,
        [Display(Name = @"Auto Payments")]
        AutoPayments = 18,
        Accounts = Account,
        Contacts = Contact,
        Product = Products,
        // Other names of the same categories
        Invoices = Invoice,
        Reservations = Reservation,
        ReservationChanged = Reservation,
        // the activity log's category names list it in the conference's place
        ReservationConfirm = Conference,
        Booking = Reservation,
        ReservationActivity = Reservation,
        Activity_Reservation_Modified = Reservation,
        EditReservation = Reservation,
        BookingReInstated = Reservation,
        BookingCancelled = Reservation,
        SpecialRequests = Reservation,
        Conferencing = Conference,
        // the Server's settings (data files, central reservations)
        DATA_FILES = System,
        ConferenceReservations = Conference,
        ConferenceRoomTypes = Conference,
        AutomatedReport = AutomatedReports,
        AC_AUTOMATED_CORRESPONDENCE = AutomatedCorrespondence,
        SdhCustomDocs = CustomDocuments,
        StockMaster = Stock,
        StockManagement = Stock,
        StockIssue = Stock,
        StockControl = Stock,
        Inventory = Stock,
        GoodsReceived = Stock,
        ProductIssue = Stock,
        Point_Of_Sale = POS,
        PosTab = POS,
        POSTender = POS,
        POSSetup = POS,
        Table = POS,
        TRANSACTION = Transaction,
        TransUpdated = Transaction,
        SaveRoomRate = Rates,
        Sales_Rates_History_Log = Rates,
        ActivityRoomRates = Rates,
        SurveyReplied = Reviews,
        Product_Category = Products,
        ProductCategories = Products,
        SystemMaintenance = System,
        Maintenance = System,
        DatabaseChange = System,
        Updates = System,
        ActivityUpdate = System,
        SDH = System,
        SdlFunction = System,
        Guestroom = Housekeeping,
        // statements e-mailed to the debtors: the accounts
        Debtors = Account,
        // Categories the callers name that the list above does not have; no numbers in the code: the next ones, in the order listed
        Marketing = 19,
        Quote = 20,
        ExpenseType = 21,
        Setup = 22,
        RoomTypes = 23,
        Web = 24,
        Report = 25,
        OwnerRooms = 26,
        LoginLogout = 27,
        Finance = 28,
        Sales = 29,
        Other = 30,
        MailingList = Marketing,
        Settings = Setup,
        SETUPS = Setup,
        SETUP = Setup,
        Configuration = Setup,
        InterfaceChange = Setup,
        ActivityCategoryParameterChanged = Setup,
        Admin = Setup,
        Management = Setup,
        Reports = Report,
        LogOn_Off = LoginLogout,
        Login = LoginLogout,
        Operator = LoginLogout,
        Financial = Finance,
        FIN = Finance,
        Billing = Finance,
        SalesUpdate = Sales,
        SalesActivity = Sales,
        Generic = Other,
        Modify = Other,
        Edit = Other,
        search = Other,
    }

    public enum DayType
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }

    public enum Currency
    {
        ZAR,
        USD,
        EUR,
        GBP
    }

    public enum DataTables
    {
        User = 1,
        ReservationReason,
        MarketCategory,
        CustomDocument,
        ReservationText3,
        Venue,
    }

    public enum HousekeepingStep
    {
        Dirty = 0,
        Cleaning,
        Clean,
        Inspected,
    }

    public enum ESDPostingStage
    {
        Incomplete,
        CheckInSent,
        HotelServicesSent,
        CheckedOutSent,
        // the names the ESD (VFMS) interface gives the stages: the check-in posted, the transactions (hotel
        // services) then queued; the services posted, the check-out then queued; the check-out posted, all posting
        // and the fiscal invoice complete (the unposted reservations are those below it)
        QueuedForTransactions = CheckInSent,
        QueuedForCheckOut = HotelServicesSent,
        AllPostingComplete = CheckedOutSent,
        FiscalInvoicePosted = CheckedOutSent,
    }

    public enum MaintenanceCleanup
    {
        None = 0,
        Dirty,
        Clean,
    }

    public enum MaintenanceOrderStatus
    {
        Open = 0,
        InProgress,
        Resolved,
    }

    public enum MaintenancePriority
    {
        Low = 0,
        Medium,
        High,
    }

    public enum HousekeepingRuleEvent
    {
        CheckIn = 0,
        CheckOut,
        DailyStayover,
        DailyVacant,
    }

    public enum MinMaxMessageTypeEnum
    {
        SetMaxLOS = 0,
        SetMinLOS,
        SetForwardMaxStay,
        SetForwardMinStay,
    }

    public enum NotifTypeEnum
    {
        Overlay,
        Remove,
        Delta,
    }

    public enum NotifScopeTypeEnum
    {
        ProductRate = 0,
    }

    public enum ActionEnum
    {
        overlay,
        delta,
    }

    public enum AutomatedCorrespondenceType
    {
        None = 0,
        Automated,
        Reservations,
        Transactions,
        // the correspondence rules' names: reservations and transactions; conferences and all rules have no number in the code: the next free ones
        ACC_RES = Reservations,
        TRANS = Transactions,
        CONF = 4,
        ALL = 5,
        // the events that callers pass to DoAutomatedCorrespondence, by the rules each one runs: the server's
        // scheduled run (ACC_RES: doServerAutomatedCorrespondence; pre-arrival mails, the WEBAPI's
        // DoAutomatedCorrespondence) ...
        PreArrival = ACC_RES,
        ChargeRevenueCentre = ACC_RES,
        // ... a reservation made, received online, converted from a quote or changed in status ...
        NewReservation = CONF,
        CreateReservation = CONF,
        OnlineReservationReceived = CONF,
        OnConvert = CONF,
        ChangedStatus = CONF,
        // ... and a payment saved or a refund made
        Emailing = TRANS,
        GeneralRefund = TRANS,
    }

    public enum AutoReportFrequncy
    {
        Daily = 0,
        Weekly,
        Monthly,
    }

    public enum AutoReportType
    {
        DayEnd = 0,
        MonthEnd,
        AccClose,
        TimeBased,
        EndOfDay = DayEnd,
        // the names the automated reports (019) give them
        AccountClose = AccClose,
        Timed = TimeBased,
        // the names 018 gives the accounting close (after an accounting export)
        Accounting = AccClose,
        Export = AccClose,
    }

    public enum BDCRoomTypeCodes
    {
        Apartment = 1,
        Quadruple = 4,
        Suite = 5,
        Triple = 7,
        Twin = 8,
        Double = 9,
        Single = 10,
        Studio = 12,
        Family = 13,
        Dormitory_room = 25,
        Bed_in_Dormitory = 26,
        Bungalow = 27,
        Chalet = 28,
        Holiday_home = 29,
        Villa = 31,
        Mobile_home = 32,
        Tent = 33,
    }

    public enum BookingIntervals
    {
        None = 0,
        Fifteen = 15,
        Thirty = 30,
        FortyFive = 45,
        Sixty = 60,
        OneTwenty = 120
    }

    public enum BuyerInvoiceType
    {
        Normal = 1,
        Relief = 2,
        Export = 3,
        // the names the POS and MalawiESD give the ordinary buyer (an invoice with no levy suppression; a citizen)
        Invoice = Normal,
        Citizen = Normal,
    }

    public enum BuyerTPINSource
    {
        TPIN = 1, // 11 Number
        DrivingLicense = 2,
        VotersNumber = 3, // 9 Number
        Passport = 4,
        NationalIdentityNumber = 5, // 9 Number
        None = 6
    }

    public enum BuyerType
    {
        B2B = 0,
        B2C = 1,
        B2Foreigner = 2
    }

    public enum CasualSalesType
    {
        InHouseGuests = 0,
        Account = 1,
        CasualSale = 2,
    }

    public enum CashDenominationType
    {
        Note = 1,
        Coin = 2
    }

    public enum CashupTranType
    {
        Charge = 0,
        Expense,
        Payment,
        AlteredTransactions,
        Returns,
        Sales = Charge,
        Expenses = Expense,
        Payments = Payment,
        Reversals = 5,
        // the cashup slip's line tags (Cashup: sales, expenses, returns, payments against sales)
        ttSale = Charge,
        ttExpense = Expense,
        ttAmendReturn = Returns,
        ttSalePayment = Payment,
    }

    public enum CMSCalendarViews
    {
        Month,
        Week,
        Day
    }

    public enum CalendarThemes
    {
        Classic = 1,
        Modern,
        // the default (light) theme is the classic one
        Light = Classic,
    }

    public enum DashboardItems
    {
        AllReservations = 1,
        ArrivalsAndDepartures,
        IncomeAnalysis,
        Cashflow,
        ProjectedIncome,
        DepositAnalysis,
        OccupancyAnalysis,
        EmployeeTasksAnalysis,
        OwnTasks,
        BookingsAnalysis,
        DailyManagementStats,
        Revenue,
        ManagementAlerts,
    }

    public enum DatabaseType
    {
        Access,
        SqlServer,
        Postgress
    }

    public enum ESDCategoryType
    {
        CR = 0, // Credit Sales. Needs customer ID!
        CS = 1, // Cash Sales
        WR = 2, // Credit Restock
        WS = 3, // Waste
    }

    public enum ESDDevice
    {
        SignetPlus = 1,
        InspurIS100 = 2,
        DateCSFP700 = 3,
        EFRIS = 4,
        REVMAX_ZIMRA = 5,
        VFMS = 6,
        TIMSOSCU = 7,
        TIMSVSCU = 8,
        ZRA_VSDC = 9,
        MRA_EIS = 10,
        TRA_VFD = 11,
        Other = 12,
    }

    public enum EfrisItemType
    {
        Product = 0,
        Expense = 1,
        Levy = 2
    }

    public enum FileTypes
    {
        Attachment = 0,
        SolutionAttachment = 1,
        DescriptionAttachment = 2,
    }

    public enum FTPFileType
    {
        Backup = 0,
        Download = 1,
        Other = 2,
        Documentation = 3,
        // the remote support programs (TeamViewer, AnyDesk)
        SymPhonyV2 = 4
    }

    public enum GLType // Posting Block types to get GL Codes
    {
        Product = 1,
        Levy = 2,
        PaymentType = 3,
        ExpenseType = 4,
        Category = 5,
        SubCategory = 6
    }

    public enum GOARequestType
    {
        RequestUpload = 0,
        SavePayment = 1,
        SaveRemarks = 2,
        MakeBackup = 3,
        ChargeProduct = 4,
    }

    public enum GroupPreCheckInSendStatus
    {
        Sent = 0,
        Unsent = 1,
        Error = 2,
        // the names SelfService gives them: not sent, failed
        NotSent = Unsent,
        Failed = Error,
    }

    public enum GroupSkinInvoiceType
    {
        Guest = 0,
        Account = 1,
        PFGuest = 2,
        PFAccount = 3,
    }

    public enum GRVImportProviders
    {
        None = 0,
        DocMatic = 1,
    }
    
    public enum KeyCardProviders
    {
        None = 0,
        Salto = 1,
        Ving = 2,
        Adel = 3,
        Miwa = 4,
        HotelTronix = 5,
    }

    // The UserGroups that should be added to the KeyCard. The assigned Value should be the ID of the mapped UserGroup in RegistrationDB.
    public enum KeyCardUserGroups
    {
        Regular_Guest = 1,
    }

    public enum LightSpeedTransactionExist
    {
        SaleLine = 0,
        ServiceCharge,
        Payment,
        Surcharge
    }

    public enum LostFoundStatus
    {
        Found = 0,
        Lost = 1
    }

    public enum MealCategoryTimes
    {
        Breakfast = 1,
        Lunch = 2,
        Dinner = 3
    }

    public enum MeasurementTypes
    {
        Unit = 0,
        Volume = 1,
        Weight = 2,
        // Other names of the same IDs. A bulk product of type 1 is counted in thousandths, of type 2 in millionths
        // (StockCloseOnHandDetails: "MeasurementTypeID == 1 ? 1000 : 1000000"); each name takes the ID whose
        // divisor the code applies to it.
        Units = Unit,
        Quantity = Unit,
        Count = Unit,
        None = Unit,
        ML = Volume,
        Grams = Volume,
        Kg = Volume,
        kgs = Volume,
        mteLiquids = Volume,
        Liquids = Volume,
        Decimals = Volume,
        Millilitres = Weight,
        Litres = Weight,
        L = Weight,
        ltr = Weight,
        Kilograms = Weight,
        Kilogram = Weight,
        Ton = Weight,
        mteSolids = Weight,
        Solids = Weight,
        Weigh = Weight
    }

    public enum ModifierRuleType
    {
        FirstFree = 1, // Buy 2, 1 Free! Or Buy 2, Second Free!
        MaxOrder = 2, // Max Order 3. 
        MaxOrderPerGroup = 3, // Max Order per Group 3. Example: Max order of 2 Liquers, 2 Salas, 2 Sosaties
        BuyGetDiscount = 4, // Buy X, get R0.00 off.
        BuyGetDiscountPerc = 5 // Buy X, get 0% off.
    }

    public enum MonthEndFilter
    {
        All = 0,
        Charges,
        Levies,
        Expenses,
        Payments,
        Reversals
    }

    public enum OffsetType //Days Offset type for Levies...
    {
        First = 0,
        Second,
        Third,
        Forth,
        Last
    }

    public enum OnlineOrderPaymentOption
    {
        Online = 1,
        CardOnDelivery = 2,
        CashOnDelivery = 3,
        PaymentOnCollection = 4
    }

    public enum OperatorType
    {
        Lookup = 0,
        Int,
        Float,
        String,
        Date,
        Boolean,
        Profile
    }

    public enum ParameterType
    {
        Integer = 0,
        Char = 1,
        VarChar = 2,
    }

    public enum PayBayTransactionType
    {
        Sale = 1,
        Refund = 2,
        Reversal = 3,
        Reconciliation = 4
    }

    public enum PayVerifierQueryResult
    {
        QueriedTrue = 1,
        QueriedFalse = 2,
        Error = 3
    }

    public enum PaymentDeviceModel
    {
        D220S920 = 1,
        S300 = 2
    }

    public enum PaymentDeviceProvider
    {
        None = 0,
        Windcave = 1,
        TJ = 2,
        Dojo = 3,
        PayFast = 4
    }

    public enum PDTxnType // Dojo. Ex NetiAPIConsts
    {
        Purchase = 1,
        Refund = 2,
        Return = 3,
        Sale = 4,
        DojoRefund = 5
    }

    public enum POSRateRuleType
    {
        ApplyRate = 1,
        BuyGetFree,
        BuyGetDiscount,
        BuyGetFreeProduct,
        BuyCatGetDiscPerc,
        BuyCatGetDisc,
        BuyGetCheapestFree,
        BuyProdsFromCatForPrice
    }

    public enum PosTableType
    {
        SitDown = 0,
        InHouse,
        CasualSale,
        TakeOut,
        Delivery,
        Returns,
        All,
        // the open tables of all users are all the types (SdhPosTab.LoadPosTabs leaves the type out)
        OpenTablesList = All,
        // the HappyCentral ordering (take-out) and delivery tables (no number in the code: the next free ones, in
        // this order)
        HappyCentralOrdering = 7,
        HappyCentralDelivery = 8,
    }

    public enum PurchaseOrderIndicator
    {
        NotCompleted = 0,
        PartialDelivery = 1,
        Completed = 2,
        Cancelled = 3,
    }

    public enum ReasonType
    {
        VoidReason = 0,
        DiscountReason = 1,
    }

    public enum ReportFlagType
    {
        Invoice = 1,
        Transactions,
        Reservations,
        DayEnd,
        MonthEnd
    }

    public enum ReservationBreakdownType
    {
        Provisional = 0,
        Confirmed,
        InHouse,
        CheckedOut,
        ActiveOut,
        Blocked,
        Arrivals,
        StayOvers,
        Departures,
        // the dashboard's names (it compares them with SdReservations.ReservationStatusID): cancelled bookings are
        // status 5 (as ReservationStatuses.Cancelled), the partial check-outs the active-outs
        Confirm = Confirmed,
        Inhouse = InHouse,
        Cancelled = Blocked,
        PartialChkOut = ActiveOut,
        // no number in the code: the next free ones, in this order
        RaisedCC = 9,
        Scheduled = 10,
        AvailableArrivals = 11,
        AvailableDepartures = 12,
    }

    public enum ReservationStatsReportType
    {
        ForwardBookingsAgainstLastYearActuals = 0,
        VarianceSummary,
        BookingsByStatus,
        BookingsByStatusDetail
    }

}
