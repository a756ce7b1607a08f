// Enum names that only 007's area-B files use (under their own names, beside the names 008 already has).
// Each member takes the number of the 008 name for the same thing; where the code gives no number,
// the next free one of that column is taken, in the order listed (said at each).
namespace Infrastructure.Common.Enums
{
    /// <summary>SdTransactions.ExpenseTypeID as the Norvovia credit-note export names them.</summary>
    public enum ExpType
    {
        Creditnote = ExpenseTypeConsts.CreditNoteSales,
        // no number in the code: the next free expense types after ExpenseTypes (30-39)
        TillVariance_PaymentsCountedMoreThanIncome = 40,
        TillVariance_PaymentsCountedLessThanIncome = 41,
        TillVariance_PaymentsCounted = 42,
        Unallocation = 43,
    }

    /// <summary>The expense types (SdTransactions.ExpenseTypeID) that the invoice export leaves out of open-item lines.</summary>
    public enum SDP_PRODUCTS
    {
        ACCOMMODATION = ExpenseTypes.Accommodation,
        CONFERENCE_CHARGE = ExpenseTypes.PMS_Conference,
        SURCHARGE = ExpenseTypes.DiscountSurcharge,
        // no number in the code: next free after ExpType
        ACCOMMODATION_REFUND = 44,
        CONFERENCE_CHARGE_REFUND = 45,
    }

    /// <summary>Venue.AccountingSystem: the Pastel sales (invoice) export is the Pastel one.</summary>
    public enum VenueAccountingSystem
    {
        PastelSales = AccountingSystem.Pastel,
    }

    /// <summary>SdReservations.ReservationStatusID (ReservationStatusConsts); out of service rooms are the blocked ones.</summary>
    public enum EReservationStatusType
    {
        Provisional = ReservationStatusConsts.Provisional,
        Confirmed = ReservationStatusConsts.Confirmed,
        CheckedIn = ReservationStatusConsts.InHouse,
        CheckedOut = ReservationStatusConsts.CheckedOut,
        ActiveOut = ReservationStatusConsts.ActiveOut,
        OutOfService = ReservationStatusConsts.Blocked,
    }

    /// <summary>SdReservations.ReservationStatusID (ReservationStatusConsts) by the correspondence code's names.</summary>
    public enum ShReservationStatuses
    {
        PROVISIONAL = ReservationStatusConsts.Provisional,
        CONFIRMED = ReservationStatusConsts.Confirmed,
        INHOUSE = ReservationStatusConsts.InHouse,
        CHECKEDOUT = ReservationStatusConsts.CheckedOut,
        ACTIVEOUT = ReservationStatusConsts.ActiveOut,
        BLOCKED = ReservationStatusConsts.Blocked,
    }

    /// <summary>SdReservations.ReservationStatusID by the month-end analysis' names.</summary>
    public enum ReservationStatusCategory
    {
        Unconfirmed = ReservationStatusConsts.Provisional,
        Confirmed = ReservationStatusConsts.Confirmed,
        CheckedIn = ReservationStatusConsts.InHouse,
        Checkout = ReservationStatusConsts.CheckedOut,
        Cancelled = ReservationStatusTypes.Cancelled,
    }

    /// <summary>SdReservations.ReservationStatusID by the names the reservation code uses.</summary>
    public enum LordaliaReservationStatus
    {
        Provisional = ReservationStatusConsts.Provisional,
        Reserved = ReservationStatusConsts.Confirmed,
        Confirmed = ReservationStatusConsts.Confirmed,
        CheckIn = ReservationStatusConsts.InHouse,
        CheckedIn = ReservationStatusConsts.InHouse,
        CheckedOut = ReservationStatusConsts.CheckedOut,
        ActiveOut = ReservationStatusConsts.ActiveOut,
        RoomBlocked = ReservationStatusConsts.Blocked,
        Cancelled = ReservationStatusTypes.Cancelled,
    }

    /// <summary>The dashboard's GL period filter (the caller's pPeriodTypeID), in the order the code lists them.</summary>
    public enum FilterSelectionTypes
    {
        AccountsNormalTransaction = 0,
        AccountsPeriodTwoWeeks = 1,
        AccountsPeriodOneMonth = 2,
    }

    /// <summary>The dashboard's projection kinds (pTypeID), in the order the code lists them.</summary>
    public enum ProjectedTypeTypes
    {
        GlCode = 0,
        Categories = 1,
    }

    /// <summary>Venue.AccountingSystem (AccountingSystem's numbers) by the Sage export's names.</summary>
    public enum ExportMModule
    {
        Sage300WebAPI = AccountingSystem.Sage300,
        SagePastelXABORA = AccountingSystem.PastelPartnerHO,
        SagePastelWorX = AccountingSystem.PastelEvolution,
    }

    /// <summary>Venue.AccountingSystem (AccountingSystem's numbers); QuickBooks and MYOB have none there: the next free ones.</summary>
    public enum eAccountingSystems
    {
        eXero = AccountingSystem.Xero,
        ePastel = AccountingSystem.Pastel,
        eQuickBooks = 10,
        eMYOB = 11,
    }

    /// <summary>Venue.AccountingSystem by the credit-note export's names (numbers as eAccountingSystems).</summary>
    public enum AccountingSystemEnum
    {
        Xero = AccountingSystem.Xero,
        Pastel = AccountingSystem.Pastel,
        Quickbooks_Online = eAccountingSystems.eQuickBooks,
    }

    /// <summary>Venue.AccountingSystem by the offline processor's names; file accounting (a file export) has no number: next free after eAccountingSystems.</summary>
    public enum TAccountingSystem
    {
        PastelAccounting = AccountingSystem.Pastel,
        FileAccounting = 12,
    }

    /// <summary>Venue.AccountingSystem by the Sage report export's names: picking slips go to Sage 200, Sage Desktop is Sage 100.</summary>
    public enum ReportAccountingSystem
    {
        SagePicking = AccountingSystem.Sage200,
        SageDesktop = AccountingSystem.Sage100,
    }

    /// <summary>SdTransactions.PaymentTypeID: the correction entry is the refund payment type (shown with ShowRefund).</summary>
    public enum LordaliaPaymentType
    {
        CorrectionEntry = PaymentTypeConsts.Refund,
    }

    /// <summary>Expense types (SdTransactions.ExpenseTypeID) that the accounting export leaves out: petty cash is ExpenseTypeConsts.PettyCash;
    /// the others have no number in the code: next free after SDP_PRODUCTS.</summary>
    public enum eExpenseTypes
    {
        ePettyCash = ExpenseTypeConsts.PettyCash,
        eManualPayment = 47,
        ePOSPayment = 48,
        eGuestPayment = 49,
        eRefund = 50,
    }

    /// <summary>Discount expense types (SdTransactions.ExpenseTypeID); trade discount has no number: next free after eExpenseTypes.</summary>
    public enum EExpenseType
    {
        GeneralDiscount = ExpenseTypeConsts.Discount,
        TradeDiscount = 51,
    }

    /// <summary>SdlProductTypes.ProductTypeType (ProductTypeTypes); the two with no number take the next free ones after ProductTypeTypes (13),
    /// SdlProductTypes.Package (14) and ProductTypeRecord.DailyUsage (15).</summary>
    public enum TTransactionType
    {
        Accommodation = ProductTypeTypes.Accommodation,
        PaymentLedgerAdjustment = 16,
        Session = 17,
    }

    /// <summary>SdlProductTypes.ProductTypeType (ProductTypeTypes) by the dashboard's names; TempStorage: next free after TTransactionType.</summary>
    public enum EProductTypeType
    {
        Room = ProductTypeTypes.Accommodation,
        TempStorage = 18,
    }

    /// <summary>A supplier's communication method as sent to the accounting package (in the order the code lists them).</summary>
    public enum Ecm_suppliers_CommunicationMethod
    {
        PHysical = 0,
        E_mail = 1,
    }

    /// <summary>SdContacts.ContactFlag of a contact found by the search: 1 for fully contacted (0 is none).</summary>
    public enum ContactListType
    {
        None = 0,
        FullyContacted = 1,
    }

    /// <summary>SdTransactions.ProductID of the gratuity (ProductConsts).</summary>
    public enum ProductCategory
    {
        Gratuity = ProductConsts.GratuityDebit,
        CancellationFee = ProductConsts.CancellationFee,
    }

    /// <summary>SdTransactions.ExpenseTypeID of complimentary gratuities (ExpenseTypeConsts).</summary>
    public enum ExpenseCategory
    {
        ComplimentaryGratuities = ExpenseTypeConsts.GratuityDebit,
    }

    /// <summary>LineType of a Pastel document line: 1 is a normal (non-tax) line, as the other exports write it.</summary>
    public enum Pastel_LineTypes
    {
        ltNormal = 1,
    }

    /// <summary>Venue.AccountingSystem by the Sage 50 (UK) export's name: Sage 50 Accounting is Sage One (as GarletorEnums.SAGE50_ACCOUNTING_V2).</summary>
    public enum eImportFile
    {
        Sage50UK = AccountingSystem.SageOneAccounting,
    }

    /// <summary>SdAccounts.AccountTypeID of the account the summary totals are posted to: the venue's own account.</summary>
    public enum eSdAccountType
    {
        SummaryTotals = AccountTypeConsts.Venue,
    }

    /// <summary>
    /// Expense types (SdTransactions.ExpenseTypeID) that the credit-note lines leave out: the discount is ExpenseTypeConsts',
    /// no expense type 0; the imprest withdrawals, receivable increases and cash-backs have no number in the code: the
    /// next free ones after ExpenseTypes (69).
    /// </summary>
    public enum enumExpenseTypes
    {
        None = 0,
        Discount = ExpenseTypeConsts.Discount,
        RevenueImprestWithdraw = 70,
        AccountReceivableIncrease = 71,
        CashbackGiven = 72,
    }

    /// <summary>The venue's push notifications (SdlNotifications): what the receiving clients are told to reload.</summary>
    public static class SdlEnum
    {
        public enum SdhNotificationType
        {
            RefreshProductPrices = 1,
            RefreshUserObjectRight = 2,
            RefreshUserObjectGroupRight = 3,
            RefreshWriteOff = 4,
            RefreshAddresses = 5,
            RefreshRoomTax = 6,
            RefreshZapper = 7,
            RefreshLinkedProducts = 8,
            RefreshManualSignIn = 9,
            RefreshPOSStockGrid = 10,
            RefreshAutomaticSignOut = 11,
        }

        // SdTransactions.PaymentTypeID of a complimentary payment that carries a value (the refund list skips it
        // when positive); no number in the code: the next free payment type after For019's PaymentTypesEnum (55)
        public enum SdhPaymentType
        {
            ComplimentaryWithValue = 56,
        }
    }

    /// <summary>A POS sale's kitchen state (SdTransactions.IsKitchenMemo: 1 is an order still for the kitchen).</summary>
    public enum LordaliaKitchenStatuses
    {
        Dispatched = 0,
        KitchenOrder = 1,
    }

    /// <summary>The day-end sales sums: expenses paid out are the purchases expense type (ExpenseTypeConsts.Purchases).</summary>
    public static class eTransactions
    {
        public enum ExpenseType
        {
            Expenses = ExpenseTypeConsts.Purchases,
        }
    }
}

namespace Infrastructure.Common
{
    /// <summary>
    /// A correspondence rule that has gone out for a reservation (GarletorAutomatedCorrespondenceSent), so that the rule
    /// does not send it again. LinkID -1: not saved yet; Saved: whether the last save wrote the row.
    /// </summary>
    public class AutomatedCorrespondenceSentModel
    {
        public int LinkID { get; set; } = -1;
        public int ReservationID { get; set; }
        public int AutomateID { get; set; }
        public System.DateTime DateCreated { get; set; }
        public bool Saved { get; set; }
    }
}

namespace Infrastructure.Common.Utilities
{
    public partial class Scripts
    {
        /// <summary>
        /// The database update scripts this build ships (DBScripts writes them into SsScripts to be run once). The schema
        /// ships whole with 013 (Lordalia.sql), so this build carries no update scripts of its own.
        /// </summary>
        public static System.Collections.Generic.List<Infrastructure.Common.Structs.DBScriptInfo> GetScripts()
        {
            return new System.Collections.Generic.List<Infrastructure.Common.Structs.DBScriptInfo>();
        }
    }
}
