// Names that 007 (BelraBex) still uses beside the ones 008 has (round 5).
// Each member takes the number of the 008 name for the same thing; where the code gives no number, the next free
// one of that column is taken, in the order listed (said at each): payment types go on from 52 (Round4A's
// MethodOfPayment ends at 51), expense types from 79 (For007C's Expense_Types ends at 78), Interfaces.ESDDeviceID
// from 21 (Round3A's ESDDevices ends at 20).
namespace Infrastructure.Common.Enums
{
    /// <summary>SdCustomRates.RateType of a custom rate (SdhReservation's forecast): a unit rate, per person rates, or
    /// the rate by the number of adults (Adult1...); the values are those of RateTypeConsts.</summary>
    public enum RateType
    {
        UnitRate = RateTypeConsts.perUnit,
        PersonRate = RateTypeConsts.perPerson,
        AdultRate = RateTypeConsts.Sliding,
    }

    /// <summary>BuyerInvoiceType of an account, contact or product as the fiscal (TSE) code reads it: 1 is the ordinary
    /// buyer (BuyerInvoiceType.Normal; the lookup skips it), a tax-exempt buyer the relief one (BuyerInvoiceType.Relief);
    /// a company has no number in the code: the next free one after BuyerInvoiceType.Export (3).</summary>
    public enum LegalEntityTypes
    {
        Individual = BuyerInvoiceType.Normal,
        TaxExempt = BuyerInvoiceType.Relief,
        Company = 4,
    }

    /// <summary>SdTransactions.ExpenseTypeID of the commissions (ExpenseTypeConsts.Commissions), of their payment
    /// (ExpenseTypeConsts.CommissionsPaid) and write-off (ExpenseTypeConsts.WriteOff).</summary>
    public enum TransactionExpenseTypes
    {
        Commission = ExpenseTypeConsts.Commissions,
        CommissionExpense = ExpenseTypeConsts.Commissions,
        PayExpense = ExpenseTypeConsts.CommissionsPaid,
        CommissionWriteOffExpense = ExpenseTypeConsts.WriteOff,
    }

    /// <summary>SdTransactions.PaymentTypeID by the numbers of PaymentTypeConsts.</summary>
    public enum PaymentTypeNumber
    {
        InternetCC = PaymentTypeConsts.InternetCC,
    }

    /// <summary>SdTransactions.LedgerTypeID of the day-end analysis: the corporate (debtors') account ledger and the
    /// in-house one (LedgerType's numbers).</summary>
    public enum AccountingLedgerTypes
    {
        Deposit = LedgerType.Deposit,
        InhouseLedger = LedgerType.InHouse,
        CorpAccount = LedgerType.AR,
    }

    /// <summary>Interfaces.ESDDeviceID of the fiscal printers: the German TSE (Yaros) and the Pakistani FBR one have
    /// no number in the code: the next free ones after ESDDevices (20), in this order.</summary>
    public enum PrinterDevices
    {
        YarosTSE = 21,
        FBR = 22,
    }

    /// <summary>Interfaces.ESDDeviceID of the fiscal printers by the name the tax code gives them (PrinterDevices).</summary>
    public enum FiscalPrinterDevices
    {
        YarosTSE = PrinterDevices.YarosTSE,
        FBR = PrinterDevices.FBR,
    }

    /// <summary>Interfaces.ESDDeviceID by the names of ESDDevice.</summary>
    public enum ESDDeviceType
    {
        VFMS = ESDDevice.VFMS,
        MRA_EIS = ESDDevice.MRA_EIS,
    }

    /// <summary>SdTransactions.ExpenseTypeID of the accommodation and miscellaneous revenue charged to an account
    /// (reversed with a group's guest payments): the accommodation is ExpenseTypes.Accommodation; miscellaneous revenue has
    /// no number in the code: the next free expense type 80.</summary>
    public enum ExpenseTypeIDs
    {
        Accommodation = ExpenseTypes.Accommodation,
        MiscRevenue = 80,
    }

    /// <summary>The user securities (SxUserAppSecurity.AppSecuretyID) that a group's reservations check: removing a
    /// reservation from a group and setting the master room; no number in the code: the next free ones from 1.</summary>
    public enum AppSecurities
    {
        mRemFromGroup = 1,
        mMasterRoom = 2,
    }

    /// <summary>The user securities (SxUserAppSecurity.AppSecuretyID) as ints: setting a guest's account (reversing
    /// payments); no number in the code: the next free one after AppSecurities.</summary>
    public static class PwSecPropertyID
    {
        public const int AkSetGuestAccount = 3;
    }

    /// <summary>SdTransactions.ProductID of the system deposit and refund products; no number in the code: the next
    /// free ones after ProductConsts (DeliveryFee 4). 5 is taken (the purchase order and goods received lists offer
    /// product 5 for purchase: "SDP.ProductID = 5"), so the deposit takes the next free one after ChartProductType (7).</summary>
    public enum ProductsConst
    {
        DepositProductID = 8,
        RefundProductID = 6,
    }

    /// <summary>SdTransactions.ProductID of the system deposit product (ProductsConst).</summary>
    public enum SystemProducts
    {
        Deposit = ProductsConst.DepositProductID,
    }

    /// <summary>SdTransactions.ProductID of the system refund product (ProductsConst).</summary>
    public enum ProductEnum
    {
        Refund = ProductsConst.RefundProductID,
    }

    /// <summary>SdTransactions.ProductID of the system refund product (ProductsConst), as a reservation's cancellation
    /// leaves it out.</summary>
    public enum OperatingProduct
    {
        REFUND = ProductsConst.RefundProductID,
    }

    /// <summary>SdTransactions.ExpenseTypeID of the system expense types: the deposit (ExpenseTypeConsts.Deposit); a
    /// contact's own transaction has no number in the code: the next free expense type 81.</summary>
    public enum SystemExpenseTypes
    {
        Deposit = ExpenseTypeConsts.Deposit,
        ContactTransaction = 81,
    }

    /// <summary>SdTransactions.ExpenseTypeID of the department expense types that get a comment of their own: the
    /// commission paid on a folio (ExpenseTypeConsts.CommissionsPaid); cheque cashing has no number in the code: the
    /// next free expense type 82.</summary>
    public enum DeptExpenseTypes
    {
        ChequeCashing = 82,
        PayComm = ExpenseTypeConsts.CommissionsPaid,
    }

    /// <summary>SdTransactions.ExpenseTypeID of a product's discount (ExpenseTypeConsts.Discount).</summary>
    public enum ProdExpenseType
    {
        Discount = ExpenseTypeConsts.Discount,
    }

    /// <summary>SxModifierRules.ModifierRuleID of the rules that remove or replace other items; no number in the
    /// code: the next free ones after ModifierRuleType (5), in this order.</summary>
    public enum ModifierRuleTypes
    {
        RemoveOtherX = 6,
        ReplaceOtherX = 7,
    }

    /// <summary>SdTransactions.MealCategoryTimeID by the numbers of MealCategoryTimes.</summary>
    public enum SystemMealCategoryTime
    {
        Breakfast = MealCategoryTimes.Breakfast,
        Lunch = MealCategoryTimes.Lunch,
        Dinner = MealCategoryTimes.Dinner,
    }

    /// <summary>SdTransactions.PaymentTypeID of the system payment types (PaymentTypeConsts).</summary>
    public enum SystemPaymentTypes
    {
        RetainedCredit = PaymentTypeConsts.RetainedCredit,
    }

    /// <summary>SdTransactions.PaymentTypeID of a journal, as the day-end analysis reads it: the transfer
    /// (PaymentTypeConsts.Transfer; PaymentTypes names the journal transfers to a debtor's account so).</summary>
    public enum SalePaymentTypes : uint
    {
        Journal = PaymentTypeConsts.Transfer,
    }

    /// <summary>SdTransactions.PaymentTypeID of the payments whose sign a save leaves alone or that post to an account:
    /// a tender transfer is the transfer (PaymentTypeConsts.Transfer); points and the credit account have no number
    /// in the code: the next free payment types 52-53.</summary>
    public enum PrimaryPaymentTypes
    {
        TenderTransfer = PaymentTypeConsts.Transfer,
        Points = 52,
        CreditAccount = 53,
    }

    /// <summary>SdTransactions.PaymentTypeID of a deposit that the server posts on a reservation from a banking
    /// transaction; no number in the code: the next free payment type 54.</summary>
    public enum SpecialPaymentTypes
    {
        Server_Res_Chk = 54,
    }

    /// <summary>SxRateNameLevy.LevyRateType of a percentage of the total including products and of a fixed amount per
    /// reservation; no number in the code: the next free ones after LevyRateLevyTypes (15), in this order.</summary>
    public enum LevyRateType
    {
        PercentageOfToTalIncProducts = 16,
        FixedPerReservation = 17,
    }

    /// <summary>SxRateNameLevy.LevyRateType of a levy paid once per stay: the fixed amount per reservation (LevyRateType).</summary>
    public enum SxLevyRateType
    {
        PayPerStay = LevyRateType.FixedPerReservation,
    }

    /// <summary>SxRateNameLevy.LevyRateType of a levy whose percentage tax transaction is created by hand; no number in
    /// the code: the next free one after LevyRateType.</summary>
    public enum TaxSourceTypes
    {
        ManuallyCreatePercTaxTran = 18,
    }

    /// <summary>SdReservations.RateNameID of the custom rate (RegularRateNameTypes.CustomRate; the code marks
    /// "RateNameID == 1 //custom rate").</summary>
    public enum mGuestRateConst
    {
        Custom = RegularRateNameTypes.CustomRate,
    }

    /// <summary>SdReservations.ESDPostingStage as the VFMS poll switches on it: ready for the check-in is the incomplete
    /// stage, the check-in sent is ESDPostingStage.CheckInSent, and the stage at which the check-out is sent is the
    /// one after the hotel services (ESDPostingStage.QueuedForCheckOut).</summary>
    public enum ESDPostingStageType
    {
        CheckInReady = ESDPostingStage.Incomplete,
        CheckInSent = ESDPostingStage.CheckInSent,
        CheckOutSent = ESDPostingStage.QueuedForCheckOut,
    }

    /// <summary>Interface settings by group: Interfaces.ESDDeviceID of the Malawi ESD (ESDDevice.MRA_EIS; the code marks
    /// 10 as "Malawi").</summary>
    public static class InterfaceControlConst
    {
        public enum ESD
        {
            Malawi = ESDDevice.MRA_EIS,
        }
    }

    /// <summary>How a conference invoice shows its payment and expense lines (ConfInvoiceSetup.PayExpDisplayInvoiceLineAs),
    /// by InvoiceDisplay's numbers: each transaction (detailed), summarised by product, by product type (category), or
    /// custom.</summary>
    public enum DisplayInvoiceLineAsConsts
    {
        Detailed = InvoiceDisplay.Transaction,
        Summarised = InvoiceDisplay.Product,
        Category = InvoiceDisplay.ProductType,
        Custom = InvoiceDisplay.Custom,
    }

    /// <summary>SdReservations.ResTypeID: a blocked room is 1 (SdlBlockedRooms.BlockRooms sets it); the others have
    /// no number in the code: an ordinary reservation is 0 (IDs from 0 are valid, SdlReservationType), the others the
    /// next free ones, in this order.</summary>
    public enum ResType
    {
        Reserved = 0,
        Blocked = 1,
        Conference = 2,
        PassBy = 3,
        ShortStay = 4,
    }

    /// <summary>SdReservations.ResTypeID by the names the transaction code gives them (ResType).</summary>
    public enum ResTypes
    {
        Reserved = ResType.Reserved,
        Blocked = ResType.Blocked,
        Conference = ResType.Conference,
    }

    /// <summary>SdReservations.ResTypeID by the names the reservation code gives them (ResType).</summary>
    public enum ReservationType
    {
        Reserved = ResType.Reserved,
        PassBy = ResType.PassBy,
        ShortStay = ResType.ShortStay,
    }

    /// <summary>SdlProductTypes.ProductTypeType by the names the booking analysis and the transaction code give it
    /// (ProductTypeTypes' numbers).</summary>
    public static class ProductType
    {
        public const int Accommodation = (int)ProductTypeTypes.Accommodation;

        public enum ProductTypes
        {
            Accommodation = ProductTypeTypes.Accommodation,
            Extras = ProductTypeTypes.Extras,
        }
    }

    /// <summary>SdlProductTypes.ProductTypeType by ProductTypeTypes' numbers: the rooms and the normal (sellable) products.</summary>
    public enum ProductTypeType
    {
        Room = ProductTypeTypes.Room,
        Normal = ProductTypeTypes.Normal,
    }

    /// <summary>SdlProductTypes.ProductTypeType of the rooms (ProductTypeTypes.Rooms).</summary>
    public enum ProductTypeTypeEnum
    {
        Rooms = ProductTypeTypes.Rooms,
    }

    /// <summary>SdlProductTypes.ProductTypeType of the room-only products (ProductTypeTypes.Room), as the debtor
    /// queries name them.</summary>
    public enum ProductTypes
    {
        RoomOnly = ProductTypeTypes.Room,
    }

    /// <summary>SdTransactions.ProductTypeType of a daily usage line; no number in the code: the next free one after
    /// ProductTypeTypes (13) and For007A's SdlProductTypes.Package (14).</summary>
    public enum ProductTypeRecord
    {
        DailyUsage = 15,
    }

    /// <summary>SdTransactions.ProductID of the room tax product that the reservation chart leaves out; no number in the
    /// code: the next free system product after ProductsConst (6).</summary>
    public enum ChartProductType
    {
        RoomTax = 7,
    }

    /// <summary>SdTransactions.ExpenseTypeID of the room charge that the reservation chart leaves out; no number in the
    /// code: the next free expense type 83.</summary>
    public enum DefaultType
    {
        RoomCharge = 83,
    }

    /// <summary>kRateVals.mChargeExtrasOn of the extras charged outside a package; no number in the code: the next free
    /// one after ChargePackageExtrasOn (2).</summary>
    public enum ExtraTypes
    {
        NonPackage = 3,
    }

    /// <summary>DayRateValues.RateType of a fixed (unit) day rate (RateTypeConsts.perUnit).</summary>
    public enum SdhRateType
    {
        Fixed = RateTypeConsts.perUnit,
    }

    /// <summary>SdReservations.ReservationStatusID of a conference quote; no number in the code: the next free one after
    /// ReservationStatusConsts (12).</summary>
    public enum GarletorStatus
    {
        IsQuote = 13,
    }

    /// <summary>SdPosTabs.TableTypeID of a table posted to an account; no number in the code: the next free one after
    /// PosTableType (8).</summary>
    public enum TableTypes
    {
        ACCOUNT = 9,
    }

    /// <summary>SdAccounts.AccountTypeID as the agent rates list filters it: from the travel agents up
    /// (AccountTypeConsts.TravelAgent) without the managers; a manager has no number in the code: the next free one
    /// after For007C's AccountTypes.Internal (15).</summary>
    public enum AccountTypeEnum
    {
        Agent = AccountTypeConsts.TravelAgent,
        Manager = 16,
    }

    /// <summary>The item type of an LIRS invoice line: the line's ExpenseTypeID (column 25 of SdhInvoice's LIRS query);
    /// a discount is ExpenseTypeConsts.Discount.</summary>
    public enum InvoiceItemTypeEnum
    {
        ItemTypeDiscount = ExpenseTypeConsts.Discount,
    }

    /// <summary>The columns of SdhInvoice's LIRS invoice query: the invoice ID is column 0 (SDI.InvoiceID, which
    /// LIRSInvoiceBuilder reads as the invoice number).</summary>
    public enum LIRSSQLBindings
    {
        InvoiceID = 0,
    }

    /// <summary>BuyerInvoiceType of an invoice as the Malawi (MRA EIS) mapping reads it: a relief supply is
    /// BuyerInvoiceType.Relief; the VAT 5 (project) invoice has no number in the code: the next free one after
    /// LegalEntityTypes.Company (4).</summary>
    public enum InvoiceTypes
    {
        ReliefSupply = BuyerInvoiceType.Relief,
        VAT5 = 5,
    }

    /// <summary>BuyerInvoiceType of a credit and debit invoice that the MRA EIS keeps while online; no number in the
    /// code: the next free one after InvoiceTypes.VAT5.</summary>
    public enum MalawiInvoiceTypesWhenOnline
    {
        CreditAndDebitInvoice = 6,
    }

    /// <summary>BuyerType of a cash (walk-in) customer as the Malawi mapping reads it: the business-to-consumer buyer
    /// (BuyerType.B2C).</summary>
    public enum BuyerTypes
    {
        Cash = BuyerType.B2C,
    }

    /// <summary>SdlProducts.MeasurementTypeID of the products the Malawi stock mapping measures in litres (the volume
    /// type) and kilograms (the weight type), by MeasurementTypes' numbers.</summary>
    public enum Inp02MeasurementTypes
    {
        Litres = MeasurementTypes.Volume,
        Kilograms = MeasurementTypes.Weight,
    }
}

namespace Infrastructure.Common.Enums.POS
{
    /// <summary>SdlProductTypes.ProductTypeType as the POS names it (ProductTypeTypes' numbers).</summary>
    public enum ProductType
    {
        Room = Infrastructure.Common.Enums.ProductTypeTypes.Room,
    }
}
