using System;

// Names that 007 (sync controllers) uses beside the ones 008 has.
namespace Infrastructure.Common.Utilities
{
    public static partial class Keys
    {
        /// <summary>
        /// The x-api-key with which the POS sync (SyncUp/SyncDown) calls the Lordalia API as a service (environment
        /// variable LORDALIAAPISERVICEKEY; the API holds the same key under Security:ServiceKeys). Empty when the
        /// setting is not there.
        /// </summary>
        public static string LordaliaApiServiceKey
        {
            get { return Environment.GetEnvironmentVariable("LORDALIAAPISERVICEKEY") ?? string.Empty; }
        }
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The channels a reservation comes from, by the names SrsInterface.GetChannelName gives them; the values are
    /// those of ChannelID (SdReservations.ChannelID); no channel is -1, as the callers pass it
    /// </summary>
    public enum ResChannel
    {
        None = -1,
        eRes_click = ChannelID.eRes,
        Staah = ChannelID.Staah,
        Siteminder = ChannelID.SiteMinder,
        Booking_com = ChannelID.BookingCom,
        NightsBridge = ChannelID.NBridge,
        Expedia = ChannelID.Expedia,
        Agoda = ChannelID.Agoda,
        TripAdvisor = ChannelID.TripAdvisor,
        Sabre = ChannelID.Sabre,
        MyAllocator = ChannelID.MyAllocator,
        TravelBook = ChannelID.TravelBook,
        HostelWorld = ChannelID.HostelWorld,
        Tourvest = ChannelID.Tourvest,
        UpsellGuru = ChannelID.UpsellGuru,
        ProfitRoom = ChannelID.ProfitRoom,
        LekkeSlaap = ChannelID.LekkeSlaap,
    }
}

namespace Infrastructure.Common.SHD
{
    /// <summary>
    /// The card device providers' access that the software house holds for all venues (Dojo: its endpoint, API
    /// version, software house ID and key; Windcave: the HIT test user and key, which a venue's own SdlInterfaces
    /// WCHITUsername/WCHITKey replace). They are settings of the host (environment variables), never values in the
    /// code: empty when the setting is not there.
    /// </summary>
    public static class BankingDetails
    {
        public static string DojoBaseEndpoint { get { return setting("DOJO_BASE_ENDPOINT"); } }
        public static string DojoApiVersion { get { return setting("DOJO_API_VERSION"); } }
        public static string DojoLordaliaSoftwareHouseId { get { return setting("DOJO_SOFTWARE_HOUSE_ID"); } }
        public static string DojoApiKey { get { return setting("DOJO_API_KEY"); } }
        public static string HITUsernameTest { get { return setting("WINDCAVE_HIT_USERNAME_TEST"); } }
        public static string HITKeyTest { get { return setting("WINDCAVE_HIT_KEY_TEST"); } }

        private static string setting(string pName)
        {
            return System.Environment.GetEnvironmentVariable(pName) ?? string.Empty;
        }
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdlProductTypes.ProductTypeType by the names the cash-up gives them; the values are those of ProductTypeTypes
    /// (the restaurant products are the non-accommodation ones)
    /// </summary>
    public enum ProductTypeTypeConsts
    {
        Restaurant = ProductTypeTypes.Restaurant,
        Conference = ProductTypeTypes.IsConference,
    }

    /// <summary>
    /// The cash denominations (SdlCashDenominations.CashDenominationType) by the names the cash-up gives them; the
    /// values are those of CashDenominationType
    /// </summary>
    public enum CashDenominationsTypes
    {
        Notes = CashDenominationType.Note,
        Coins = CashDenominationType.Coin,
    }

    /// <summary>
    /// How a levy linked to a rate name is charged (SxRateNameLevy.LevyRateType, RateLevyInfo.mLevyRateType) by the
    /// names the tax calculation gives them. The levy kinds share RateTypeConsts' numbers (NightPercentage,
    /// CalcOnDecPercentage, DailyAccrued): a percentage is its NightPercentage; the flat rate and the credit have
    /// no number in the code: the next free ones after DailyAccrued, in this order
    /// </summary>
    public enum RateLevyTypes
    {
        Percentage = RateTypeConsts.NightPercentage,
        FlatRate = 12,
        Credit = 13,
    }

    /// <summary>
    /// SxRateNameLevy.LevyRateType by the names the commission calculation gives the levies charged per night and per
    /// room (no number in the code: the next free ones after RateLevyTypes', in this order)
    /// </summary>
    public enum LevyRateLevyTypes
    {
        NightsCharged = 14,
        RoomsCharged = 15,
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdTransactions.ExpenseTypeID by the names the POS and the debtors' commission lists give them; the numbers are
    /// ExpenseTypeConsts': the broker's (agent's) commission is the commission, the taxable gratuity the gratuity
    /// debit. The commission on the VAT and the VAT-inclusive commission (counted once the commission is paid) have no
    /// number in the code: the next free ones after Round5's DefaultType (83), in this order
    /// </summary>
    public enum ExpenseTypeEnum
    {
        BrokerCommission = ExpenseTypeConsts.Commissions,
        BrokerCommissionOnVAT = 84,
        BrokerCommissionIncVAT = 85,
        Discount = ExpenseTypeConsts.Discount,
        GratuityTaxable = ExpenseTypeConsts.GratuityDebit,
    }

    /// <summary>
    /// SdTransactions.ExpenseTypeID by the names the reservation and debtor code gives them: the commission (its
    /// VAT and its levy as ExpenseTypeEnum's broker commission on and including VAT), the credit note's invoice
    /// payment (the credit note sales); the booker's commission has no number in the code: the next free one (86)
    /// </summary>
    public enum ExpenseType
    {
        Commission = ExpenseTypeConsts.Commissions,
        Comm = Commission,
        CommVAT = ExpenseTypeEnum.BrokerCommissionOnVAT,
        Levy = ExpenseTypeEnum.BrokerCommissionIncVAT,
        InvoicePayment = ExpenseTypeConsts.CreditNoteSales,
        BookerCommission = 86,
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdReservations.ReservationStatusID by the names the reservation moves, the ESD and the SMS pool give them; the
    /// numbers are ReservationStatusConsts': a booking awaiting its deposit or its confirmation is provisional, a
    /// cancelled one is status 5 (ReservationStatuses.Cancelled)
    /// </summary>
    public enum ReservationStatusType
    {
        AwaitingConfirmation = ReservationStatusConsts.Provisional,
        AwaitingDeposit = ReservationStatusConsts.Provisional,
        InHouse = ReservationStatusConsts.InHouse,
        CheckedOut = ReservationStatusConsts.CheckedOut,
        Cancelled = ReservationStatusConsts.Blocked,
    }

    /// <summary>
    /// The system payment types the cash-up management counts as cash on hand (PaymentTypeConsts' numbers)
    /// </summary>
    public enum SystemPaymentType
    {
        Cash = PaymentTypeConsts.Cash,
        Payout = PaymentTypeConsts.PayOut,
    }

    /// <summary>
    /// SdTransactions.PaymentTypeID by the payment modes the EFRIS ESD maps them to (PaymentTypeConsts' numbers; EFT
    /// is the bank transfer). The vouchers, voucher redemptions and the NewClub payments have no number in the code:
    /// the next free ones after PaymentTypes' (48), in this order
    /// </summary>
    public enum MethodOfPayment
    {
        Cash = PaymentTypeConsts.Cash,
        CreditCard = PaymentTypeConsts.CreditCard,
        DebitCard = PaymentTypeConsts.DebitCard,
        EFT = PaymentTypeConsts.BankTransfer,
        Zapper = PaymentTypeConsts.Zapper,
        Voucher = 49,
        RedeemVoucher = 50,
        NewClub = 51,
    }

    /// <summary>
    /// The ledger of a day-end transaction (GetLedgerTransactions' LedgerTypeID; LedgerType's numbers)
    /// </summary>
    public enum AccountingLedgers
    {
        Deposit = LedgerType.Deposit,
        InHouse = LedgerType.InHouse,
        Debtors = LedgerType.AR,
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// SdReservations.ReservationStatusID by the names the calendar filters give them (ReservationStatusConsts'
    /// numbers; the cancelled bookings are status 5, as ReservationStatuses.Cancelled)
    /// </summary>
    public enum ReservationStatusIDEnum
    {
        IsPending = ReservationStatusConsts.Provisional,
        IsConfirmed = ReservationStatusConsts.Confirmed,
        IsInhouse = ReservationStatusConsts.InHouse,
        IsDeparted = ReservationStatusConsts.CheckedOut,
        IsCancelled = ReservationStatusConsts.Blocked,
    }

    /// <summary>
    /// How a conference invoice summarises its lines (ConfInvoiceSetupClassModel.ConfSummariseBy, AccomSummariseBy,
    /// NonAccomSummariseBy): by the product's name, or by its product type (the profit or the Lordalia-defined one).
    /// No numbers in the code: 0 by name, then the types; the setup's default (2) summarises by the defined type
    /// </summary>
    public enum eBudgetItemDisplayAs
    {
        ProductName = 0,
        ProfitProductType = 1,
        LorritraDefinedProductType = 2,
    }
}
