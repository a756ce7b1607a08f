using Infrastructure.Common.Enums;

// Names that only area-B files of BelraBex use. Each takes the number of the 008 name for the same thing;
// where the code gives no number, the next free one of that column is taken (said at each; the expense
// types go on from Infrastructure.Common.Enums' For007B.cs, which ends at 51).
namespace BelraBex
{
    /// <summary>Venue.AccountingSystem by the Pastel export's names (AccountingSystem's numbers; MYOB as eAccountingSystems).</summary>
    internal static class GarletorEnums
    {
        internal enum ACCOUNTING_SYSTEM
        {
            SAGE50_ACCOUNTING_V2 = AccountingSystem.SageOneAccounting,
            PASTEL_ACCOUNTING_V2 = AccountingSystem.Pastel,
            MYOB = eAccountingSystems.eMYOB,
        }
    }

    /// <summary>
    /// The expense (ap_) and payment (ar_) types that the accounting export posts on their own. Tips and deposits are
    /// ExpenseTypeConsts' gratuity and deposit types; the gift-card ones (no number in the code) the next free expense
    /// types 53-55; rounding (no number) the next free payment type after PaymentTypes (33).
    /// </summary>
    internal enum SdlAccountingExportTypes
    {
        ap_tips = ExpenseTypeConsts.GratuityDebit,
        ap_deposit = ExpenseTypeConsts.DepositBalanceDue,
        ap_unusedgiftcardliability = 53,
        ap_giftcardexpense = 54,
        ap_giftcardredeemed = 55,
        ar_rounding = 33,
    }

    /// <summary>Expense types (SdTransactions.ExpenseTypeID) that the invoice allocation export leaves out; gratuity is ExpenseTypeConsts', the rest the next free ones 56-59.</summary>
    internal enum EventType
    {
        eGratuity = ExpenseTypeConsts.GratuityDebit,
        eCouvert = 56,
        eSalesPromoPromotionGross = 57,
        eSalesPromoPromotionDiscountNet = 58,
        eProcessingFeeDeviceRental = 59,
    }

    /// <summary>LineType of an accounting document line: 1 is an open-item (non-tax) line, as the other exports write it.</summary>
    internal enum LineType
    {
        OpenItem = 1,
    }

    /// <summary>Expense types (ExpenseTypeID) that the expense lookup hides: refund as eExpenseTypes, engineering the next free one (52).</summary>
    internal enum Expense
    {
        etRefund = eExpenseTypes.eRefund,
        etEngineering = 52,
    }

    /// <summary>SdlProducts.MeasurementTypeID of the product volume and weight tables (MeasurementTypes).</summary>
    internal enum MeasurementType
    {
        ProductVolume = MeasurementTypes.Volume,
        ProductWeight = MeasurementTypes.Weight,
        // the stock code's names, numbered as Infrastructure.Common.Enums.MeasurementType
        Weight = Infrastructure.Common.Enums.MeasurementType.Weight,
        Volume = Infrastructure.Common.Enums.MeasurementType.Volume,
        KG = Infrastructure.Common.Enums.MeasurementType.KG,
        Tonne = Infrastructure.Common.Enums.MeasurementType.Tonne,
        ml = Infrastructure.Common.Enums.MeasurementType.ml,
        mg = Infrastructure.Common.Enums.MeasurementType.mg,
        Units = Infrastructure.Common.Enums.MeasurementType.Units,
    }

    /// <summary>SdlStorageAreas.AreaID of the default storage area: the first area (AreaIDs come from Seq_SdlStorageAreas from 1).</summary>
    internal enum StorageMapping
    {
        saDefaultArea = 1,
    }

    /// <summary>SdContacts.ContactTypeID (ContactTypeConsts); the contact modules (namespace BelraBex) name it.</summary>
    public enum ContactTypeENUM
    {
        GUEST = ContactTypeConsts.Customer,
    }

    /// <summary>Fixed SdContacts.ContactID: the out-of-service reservations' contact is the empty contact 0 (contacts come from Seq_SdContacts from 1).</summary>
    public enum ContactIDENUM
    {
        OUTOFSERVICE_LOGGED_IN_USER = 0,
    }

    /// <summary>The export ID that asks for the open (X) recon, the transactions not closed into a recon yet (-1: no recon).</summary>
    internal enum SdlReconX
    {
        Recon = -1,
    }

    internal static class MiscConstants
    {
        public const int NegativeOneInt = -1;
    }

    /// <summary>The accounting type whose closing date the expense allocation export reads (an accounting export: SdlAccountingExports.DateClosed).</summary>
    internal static class AccountingTransactionTypes
    {
        public const int eExpenseAllocationTrans = (int)ReportAccountingType.AccountingExport;
    }

    /// <summary>Stock expense types (SdTransactions.ExpenseTypeID) the stock export posts; no number in the code: the next free ones 60-64.</summary>
    internal static class Sdl
    {
        internal enum ExpenseTypeEnum
        {
            GoodsReceived = 60,
            GoodsReturned = 61,
            GoodsTraded = 62,
            Interests = 63,
            StockCheckedIn = 64,
        }
    }

    /// <summary>SdUsers.WebHomePageID: 1 (the column's default) is the front desk (Opera); the others in the order the code names them.</summary>
    internal enum ApplicationType2
    {
        Opera = 1,
        Dashboard = 2,
        ChannelManager = 3,
    }

    /// <summary>The apps a user may use (SdlUserModel.AuthApps, ShAppTypes flags): the POS and the channel manager (CMS).</summary>
    internal static class AuthorisedApp2
    {
        public const ShAppTypes Pos = ShAppTypes.POS;
        public const ShAppTypes ChannelManager = ShAppTypes.CMS;
    }
}
