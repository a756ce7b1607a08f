// Names that only 007's area-C files use (under their own names, beside the names 008 already has).
// Each member takes the number of the 008 name for the same thing; where the code gives no number,
// the next free one of that column is taken, in the order listed (said at each): expense types go on
// from 73 (For007B's enumExpenseTypes ends at 72), Venue.AccountingSystem from 18 (AccountingSystem ends at 17).
namespace Infrastructure.Common.Enums
{
    /// <summary>SdTransactions.PaymentTypeID of an online order paid online: the internet credit card payment.</summary>
    public enum EPaymentType
    {
        Online = PaymentTypeConsts.InternetCC,
    }

    /// <summary>SdTransactions.ExpenseTypeID of the balance brought forward that the EFRIS upload leaves out; no number in the code: the next free expense type.</summary>
    public enum e_ExpenseType
    {
        BalanceForward = 73,
    }

    /// <summary>SdTransactions.ExpenseTypeID of a POS charge by where it was taken (telephone or POS) and of a credit on account; no number in the code: the next free expense types.</summary>
    public enum TransactionSubType
    {
        Tel = 74,
        Pos = 75,
        CreditOnAccount = 76,
    }

    /// <summary>SdTransactions.ExpenseTypeID of the system expense types that the expense type list hides; no number in the code: the next free expense types.</summary>
    public enum Expense_Types
    {
        Payments = 77,
        Pastel = 78,
    }

    /// <summary>The gratuity of an online order: the gratuity expense type (ExpenseTypeConsts.GratuityDebit, the TIP of ExpenseTypes).</summary>
    public enum EExpenseTypes
    {
        Online_Order_Gratuity = ExpenseTypeConsts.GratuityDebit,
    }

    /// <summary>SdTransactions.ExpenseTypeID of a discount (ExpenseTypeConsts.Discount), as the VFMS export names it.</summary>
    public enum ProductSubTypes
    {
        Discount = ExpenseTypeConsts.Discount,
    }

    /// <summary>An expense type's TaxID when none is set: -1, as the code marks unset IDs.</summary>
    public enum Expense_Taxes
    {
        NotSpecified = -1,
    }

    /// <summary>Venue.AccountingSystem: "non Pastel" is AccountingSystem.Other; the automatic non-Pastel and the GL-code-only interfaces have no number: the next free ones 18-19 (AccountingSystem ends at 17).</summary>
    public enum Accounting_Interface
    {
        NonPastel = AccountingSystem.Other,
        NonPastelAuto = 18,
        GlCodeOnly = 19,
    }

    /// <summary>Venue.AccountingSystem of the hotel systems that take the data transfer (Opera, Opera 5, Newmans); no number in the code: the next free ones 20-22.</summary>
    public enum DataTransferTypeHotel
    {
        Opera = 20,
        Opera5 = 21,
        Newmans = 22,
    }

    /// <summary>Venue.AccountingSystem: QuickBooks Online as For007B numbers it (AccountingSystem.QuickBooksOnline); the desktop QuickBooks,
    /// which the code tests beside it, has no number: the next free one 23; none is AccountingSystem.Other.</summary>
    public enum AccountingSystemTypesIDs
    {
        QuickBooksID = 23,
        QuickOnlineID = AccountingSystemEnum.Quickbooks_Online,
        NONE = AccountingSystem.Other,
    }

    /// <summary>SdAccounts.AccountTypeID: employees are the staff accounts (AccountTypeConsts.Staff); internal accounts have no number: the next free one after AccountTypeConsts.All.</summary>
    public enum AccountTypes
    {
        Employee = AccountTypeConsts.Staff,
        Internal = 15,
    }

    /// <summary>SdlProducts.MeasurementTypeID: weight and volume are MeasurementTypes' (volume 1, weight 2; SdhProduct's receipt
    /// reads 1 as "Litre" and 2 as "KG").</summary>
    public enum MeasurementType
    {
        Weight = MeasurementTypes.Weight,
        Volume = MeasurementTypes.Volume,
        // the stock code's names, each with the ID whose factor it applies (MeasurementTypes' IDs): millilitres and
        // kilograms by 1000 (1), milligrams and tonnes by 1000000 (2), units uncounted (0)
        ml = MeasurementTypes.ML,
        mg = MeasurementTypes.Weight,
        KG = MeasurementTypes.Kg,
        Tonne = MeasurementTypes.Ton,
        Units = MeasurementTypes.Unit,
    }

    /// <summary>SdPosTabs.TableTypeID of a delivery (PosTableType.Delivery).</summary>
    public enum EPOSTabTypes
    {
        Delivery = PosTableType.Delivery,
    }

    /// <summary>SdTransactions.ProductID of the delivery fee (ProductConsts.DeliveryFee).</summary>
    public enum EPOSDefaultProducts
    {
        Delivery_Fee = ProductConsts.DeliveryFee,
    }

    /// <summary>SdTransactions.CategoryID of the system products' sales (the delivery fee): the system product type (ProductTypeConsts.System).</summary>
    public enum EProdCategories
    {
        Sales = ProductTypeConsts.System,
    }

    /// <summary>SdContacts.ContactFlag of a partner's contact; no number in the code: the next free flag after ContactListType (0, 1).</summary>
    public enum ContactFlags
    {
        PartnerContact = 2,
    }

    /// <summary>SdContacts.ContactTypeID of an individual (ContactTypeConsts.Customer).</summary>
    public enum ContactType
    {
        ContactIndividual = ContactTypeConsts.Customer,
    }

    /// <summary>SdContacts.ContactID of the default (walk-in) contact: 1, as the Tanzania ESD mapping tests it (ContactID != 1).</summary>
    public enum MasterIdTypes
    {
        Contacts_DefaultContactID = 1,
    }

    /// <summary>SdReservations.ReservationStatusID of an archived reservation; no number in the code: a negative one (after
    /// ReservationStatuses.NoShow -2 and ReservationStatusTypes.DepForOpt -3), as the venue's own statuses take the numbers after 5.</summary>
    public enum EReservationStatus
    {
        Archived = -4,
    }

    /// <summary>The applications a user may use (SdUsers.AuthApps, ShAppTypes flags).</summary>
    public static class AuthorisationApplications
    {
        public const ShAppTypes POS = ShAppTypes.POS;
    }

    /// <summary>The modifier rules by the POS discount code's names: the flat rate discount is "buy X, get R0.00 off" (ModifierRuleType.BuyGetDiscount).</summary>
    public static class ModifierS
    {
        public enum ModifierRule
        {
            FlatRateDiscountApply = ModifierRuleType.BuyGetDiscount,
        }
    }

    /// <summary>Interfaces.ESDDeviceID of the Malawi revenue authority's EIS (ESDDevice.MRA_EIS; the code marks 10 as "Malawi").</summary>
    public enum ESDProvider
    {
        ASD_Malawi = ESDDevice.MRA_EIS,
    }

    /// <summary>The buyer's TIN source sent to the TRA VFD: 6 when the buyer has no TIN (EsdValidation and EsdInvoiceMapping use 6).</summary>
    public enum TanzaniaESDBuyerTPINSource
    {
        VATDoesNotHaveTIN = 6,
    }

    /// <summary>The TRA VFD command codes: 50 saves a sale (EsdCommand.SAVING_SALE_TRANSACTION).</summary>
    public enum VfdCommandCode
    {
        SaleTransaction = 50,
    }

    /// <summary>SdCustomProductRates.RateType of a CRS reservation's rate: a unit price or per person prices (RateTypeConsts).</summary>
    public enum eWebRateType
    {
        UnitPrice = RateTypeConsts.perUnit,
        AdultChildPP = RateTypeConsts.perPerson,
    }

    /// <summary>The revenue centre filter of the cashup slip's cover counts (CashupManagement.GetCoverData): -3 takes every revenue centre, as the cashup summary's grand total passes it.</summary>
    public static class GarletorPeriods
    {
        public const int Period_Cashup = -3;
    }

    /// <summary>Constants of the Zambia ESD: the measurement types as its stock count divides a bulk product (ID 1 by 1000, ID 2 by 1000000, as
    /// StockCloseOnHandDetails does), and the tip on account, which is the gratuity expense type.</summary>
    public static class C
    {
        public const long MeasurementTypeCount = 1;
        public const long MeasurementTypeMillilitre = 2;

        public enum ExpenseTypes
        {
            TipOnAcc = ExpenseTypeConsts.GratuityDebit,
        }
    }
}

namespace Infrastructure.Common.Constants
{
    /// <summary>SdTransactions.PaymentTypeID of the refund payment type (PaymentTypeConsts.Refund), as the GL code list filters it.</summary>
    public enum HardCodedPaymentTypes
    {
        Refund = Infrastructure.Common.Enums.PaymentTypeConsts.Refund,
    }

    /// <summary>SdTransactions.ExpenseTypeID of the commissions paid (ExpenseTypeConsts.CommissionsPaid), whose GL code the list adds.</summary>
    public enum HardCodedExpenseTypes
    {
        ManualCommissionPaid = Infrastructure.Common.Enums.ExpenseTypeConsts.CommissionsPaid,
    }
}
