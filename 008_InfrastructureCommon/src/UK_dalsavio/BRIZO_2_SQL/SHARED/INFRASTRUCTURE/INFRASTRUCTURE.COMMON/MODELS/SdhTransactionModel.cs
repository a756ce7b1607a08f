/*
 * Represents one transaction row for a venue, either income or expense, and adds values derived
 * from its stored fields. Most members are plain properties. The read-only flags compare IDs,
 * dates or the type and drop anything assigned to them. UnitPrice and Tax1Perc work out their
 * value from Amount, Quantity and Tax1 on a read while still zero, then keep it. Which constructor
 * is used matters: only the two-argument one creates the lists and marks the linked-transaction
 * identifiers as -1.
 */
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public partial class SdhTransactionModel
    {
        /// <summary>
        /// Leaves every field at its language default: RecipeExclusions and LevyTrans stay null and
        /// the linked-transaction IDs stay 0 rather than -1. Code that enumerates those lists or
        /// tests the IDs for -1 needs the two-argument constructor or its own setup.
        /// </summary>
        public SdhTransactionModel() { }

        /// <summary>
        /// Sets the venue and type, creates both lists empty, and marks each identifier in the
        /// chained assignment as unlinked with -1; other IDs such as ReservationID or InvoiceID
        /// stay 0.
        /// </summary>
        public SdhTransactionModel(int pVenueID, TransactionTypes pTransactionType) { VenueID = pVenueID; TransactionType = pTransactionType; RecipeExclusions = new List<int>(); LevyTrans = new List<SdhTransactionModel>(); CancelTransactionID = Tip_TransactionID = TipPaid_TransactionID = CreditNote_InvoiceID = WriteOff_InvoiceID = CreditNoteID = LevySource_TransactionID = ChangeTransactionID = TomsaTransID = CommTransID = BPayRefundID = RecipeCredit_TransactionID = RetainedCreditSource_TransactionID = CRS_TransactionID = -1; }

        // a venue's transaction of the default kind (a charge: the callers fill in a product sale or a display row)
        public SdhTransactionModel(int pVenueID) : this(pVenueID, TransactionTypes.Income) { }

        /// <summary>
        /// The category fields hold the values normalised by CategoryID and SubCategoryID; the unit
        /// price and tax fields are caches where zero means not yet derived.
        /// </summary>
        private int mCategoryID = 0;
        private int mSubCategoryID = 0;
        private decimal mUnitPrice = decimal.Zero;
        private double mTax1Perc = 0;

        /// <summary>
        /// Reads as cancelled only when CancelTransactionID is above 0, so the -1 from one
        /// constructor and the 0 from the other both mean not cancelled; the empty setter discards
        /// assignments.
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                return (CancelTransactionID > 0);
            }
            set { }
        }
        /// <summary>
        /// Counts as a deposit when the effective date falls on a later calendar day than the bank
        /// date, e.g. banked on the 5th and effective on the 10th. Times are dropped, so the same
        /// day at different hours is not a deposit, and a PaymentTypeID of 0 or below never is.
        /// </summary>
        public bool IsDeposit
        {
            get
            {
                if (PaymentTypeID > 0)
                    return (DateEffective.Date > BankDate.Date);
                else
                    return false;
            }
            set { }
        }
        /// <summary>
        /// IsIncome and IsExpense only mirror TransactionType; assigning them does nothing, so
        /// change the type instead.
        /// </summary>
        public bool IsIncome
        {
            get
            {
                return (TransactionType == TransactionTypes.Income);
            }
            set { }
        }
        public bool IsExpense
        {
            get
            {
                return (TransactionType == TransactionTypes.Expense);
            }
            set { }
        }


        public int MainCategoryID { get; set; }
        public int MainSubCategoryID { get; set; }
        public bool Saved { get; set; }
        public string ActivitarIntegratorReference { get; set; }
        public string ActivitarBasketToken { get; set; }
        public string ActivitarBookingToken { get; set; }
        public string TaxLabel { get; set; }
        public string ESDVerificationCode { get; set; }
        // the fiscal device's invoice fields (SdTransactions.ESDInvoiceDate/Number/Code, FiscalCode)
        public string ESDInvoiceDate { get; set; }
        public string ESDInvoiceNumber { get; set; }
        public string ESDInvoiceCode { get; set; }
        public string FiscalCode { get; set; }
        public int TransactionID { get; set; }
        public TransactionTypes TransactionType { get; set; }
        public int ReservationID { get; set; }
        public int PosTabID { get; set; }
        public bool IsCashSale { get; set; }
        public bool IsTransferred { get; set; }
        public bool IsPOSPrinted { get; set; }
        public string POSComment { get; set; }
        public string InvRecp { get; set; }
        public int ProductID { get; set; }
        public int LevyRateType { get; set; }
        public int PackageID { get; set; }
        public int RateNameID { get; set; }
        public int PaymentTypeID { get; set; }
        public int OriginalReservationID { get; set; }
        public int OriginalAccountID { get; set; }
        public int UserID { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public int TomsaTransID { get; set; }
        public int CommTransID { get; set; }
        public DateTime BankDate { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateEffective { get; set; }
        public DateTime DateChanged { get; set; }
        public DateTime ExportDate { get; set; }
        public string CashUpDate { get; set; }
        public string ChangeReason { get; set; }
        public int ChangeByUserID { get; set; }
        public string Comments { get; set; }
        public short Quantity { get; set; }
        public int ConfResID { get; set; }
        public bool ValueChanged { get; set; }
        public bool FromSplit { get; set; }
        public decimal CashChangeAmount { get; set; }
        public decimal Amount { get; set; }
        public int Tax1ID { get; set; }
        public decimal Tax1 { get; set; }
        public decimal AmountInclLevies { get; set; }
        public string Barcode { get; set; }
        public string CreditCardReference { get; set; }
        public int Originator_UserID { get; set; }
        public string TerminalID { get; set; }
        public bool IsLongStay { get; set; }
        public int PackageGroupID { get; set; }
        public int CreditNoteID { get; set; }
        public int RefundID { get; set; }
        public int LevyID { get; set; }
        public int ExpenseTypeID { get; set; }
        public bool CommissionPaid { get; set; }
        public bool IsOpenBalance { get; set; }
        public DateTime RefundDate { get; set; }
        public string RefundComments { get; set; }
        public int RefundUserID { get; set; }
        public int ReceiptID { get; set; }
        public int InvoiceID { get; set; }
        public int CancelTransactionID { get; set; }
        public int CRSPaymentNo { get; set; }
        public int CRSChargeNo { get; set; }
        public int POSRevenueID { get; set; }
        public bool TipPaid { get; set; }
        public int TipPaid_TransactionID { get; set; }
        public string POSReceipt { get; set; }
        public int Tip_UserID { get; set; }
        public int Tip_AccountID { get; set; }
        public int Tip_TransactionID { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public int ForexCurrencyID { get; set; }
        public decimal ForexAmount { get; set; }
        public decimal ForexExchangeRate { get; set; }
        public string ForexSymbol { get; set; }
        public int ChangeTransactionID { get; set; }
        public int LevySource_TransactionID { get; set; }
        public int CRS_TransactionID { get; set; }
        public DateTime CRS_DateCreated { get; set; }
        public string POSTerminalID { get; set; }
        public int SalesDepartmentID { get; set; }
        public int StorageAreaID { get; set; }
        public bool StockUpdated { get; set; }
        public bool StockExcluded { get; set; }
        public int Room_ProductID { get; set; }
        public decimal CostPrice { get; set; }
        public bool IsPrePaid { get; set; }
        public int Pastel_ExportID { get; set; }
        public int CreditNote_InvoiceID { get; set; }
        public string CreditNote_Reason { get; set; }
        public int WriteOff_InvoiceID { get; set; }
        public int Modifier_TransactionID { get; set; }
        public int MonthEndID { get; set; }
        public int SalesReconID { get; set; }
        public int CashUpNumber { get; set; }
        public int Reversed_MonthEndID { get; set; }
        public int Reversed_SalesReconID { get; set; }
        public int Reversed_CashUpNumber { get; set; }
        public bool ConsumedIndicator { get; set; }
        public string PayoutReason { get; set; }
        public int ChargedByUserID { get; set; }
        public bool HasBeenPlated { get; set; }
        public int PaymentDeviceID { get; set; }
        public int Debtors_DayEnd { get; set; }
        public int InHouse_DayEnd { get; set; }
        public int POSRateRuleID { get; set; }
        public int POSRateRuleLinkID { get; set; }
        public int ModifierRuleID { get; set; }
        public int ModifierExpenseTranID { get; set; }
        public int PosRuleCategoryID { get; set; }
        public string ProcessMessage { get; set; }
        public bool IsQoute { get; set; }
        public bool IsStockProcessed { get; set; }
        public bool IsPOSDouble { get; set; }
        public decimal PromotionalValue { get; set; }
        public int RecipeCredit_TransactionID { get; set; }
        public int RetainedCreditSource_TransactionID { get; set; }
        public int RateType { get; set; }
        public DateTime ReturnedDate { get; set; }
        public string ReturnedReason { get; set; }
        public ProductTypeTypes ProductTypeType { get; set; }
        public ReturnedTypes ReturnedType { get; set; }
        public bool PosRateRuleApplied { get; set; }
        public bool SaveIsCreateFromEdit { get; set; }
        public string ZapperID { get; set; }
        public int BPayRefundID { get; set; }
        public int CancellationID { get; set; }
        public bool MustRefund { get; set; }
        public decimal RefundedAmount { get; set; }
        public DateTime LastRefunded { get; set; }
        public DateTime PosSyncedDate { get; set; }
        public bool ESDExported { get; set; }
        /// <summary>
        /// Created empty only by the two-argument constructor; otherwise null until assigned.
        /// </summary>
        public List<int> RecipeExclusions { get; set; }
        public float OwnerCommissionPerc { get; set; }

        /// <summary>
        /// True once InvoiceID is above 0; it has no setter and follows InvoiceID alone.
        /// </summary>
        public bool Invoiced { get { return InvoiceID > 0; } }

        public int VenueID { get; set; }
        public int MealCategoryTimeID
        {
            get; set;
        }
        /// <summary>
        /// A value of 0 or below is stored as -1, so after any write 'no category' reads -1. A
        /// model never written through this property reads the field's initial 0 instead, so tests
        /// for no category should accept both.
        /// </summary>
        public int CategoryID
        {
            get
            {
                return mCategoryID;
            }
            set
            {
                mCategoryID = value;
                if (mCategoryID <= 0)
                    mCategoryID = -1;
            }
        }
        /// <summary>
        /// Same rule as CategoryID: setting 0 or a negative reads back -1.
        /// </summary>
        public int SubCategoryID
        {
            get
            {
                return mSubCategoryID;
            }
            set
            {
                mSubCategoryID = value;
                if (mSubCategoryID <= 0)
                    mSubCategoryID = -1;
            }
        }
        /// <summary>
        /// Nested transaction models of this same type; null unless the two-argument constructor or
        /// a caller creates the list.
        /// </summary>
        public List<SdhTransactionModel> LevyTrans { get; set; }
        public string LightSpeedSaleLineID { get; set; }

        public string LightSpeedPaymentID { get; set; }
        /// <summary>
        /// When nothing is stored and Quantity is not zero, a read derives Amount / Quantity: 150
        /// over 3 gives 50, and -150 over -3 also gives 50. The result is cached, so later changes
        /// to Amount or Quantity are not seen unless the cache is zero or reset by assigning 0.
        /// With Quantity 0 it returns the stored value without dividing.
        /// </summary>
        public decimal UnitPrice
        {
            get
            {
                if ((mUnitPrice == decimal.Zero) && (Quantity != 0))
                    mUnitPrice = (Amount / Quantity);

                return mUnitPrice;
            }
            set
            {
                mUnitPrice = value;
            }
        }

        /// <summary>
        /// Derives the rate from Tax1 and Amount through calcTaxPercentage and caches it as
        /// UnitPrice does; a result of 0 is not kept, so it is recalculated on each read, and
        /// assigning 0 forces a fresh calculation.
        /// </summary>
        public double Tax1Perc
        {
            get
            {
                if (mTax1Perc == 0)
                    mTax1Perc = calcTaxPercentage(Tax1, Amount);
                return mTax1Perc;
            }
            set { mTax1Perc = value; }
        }
        public int StandalonePosTabID { get; set; }
        public int POSRateRuleTransactionID { get; set; }
        public bool IgnoreRateRule { get; set; }

        /// <summary>
        /// Treats pAmount as tax-inclusive and returns the tax as a percentage of the net amount,
        /// rounded to one decimal with halves away from zero. Signs are dropped first, so a credit
        /// gives the same rate as a charge. Amount 115 and tax 15 give 15 / 100 = 15.0; amount 100
        /// and tax 15 give 15 / 85 = 17.647..., returned as 17.6.
        /// </summary>
        public static double calcTaxPercentage(decimal pTax, decimal pAmount)
        {
            if (pAmount == decimal.Zero)
                return 0;

            if (pTax == decimal.Zero)
                return 0;

            if (pAmount < decimal.Zero)
                pAmount *= decimal.MinusOne;

            if (pTax < decimal.Zero)
                pTax *= decimal.MinusOne;

            // Tax equal to the whole amount, e.g. 20 and 20, would leave a zero net divisor and
            // make the decimal division throw, so it returns 0 instead.
            if ((pAmount - pTax) == 0)
                return 0;

            return (double)Math.Round((100 * (pTax / (pAmount - pTax))), 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A shallow copy: scalar fields, including the cached unit price and tax rate, are copied,
        /// but RecipeExclusions and LevyTrans are the same list objects in both. Adding to one
        /// copy's list changes the other, and a clone whose Amount changes keeps the old cached
        /// UnitPrice.
        /// </summary>
        public SdhTransactionModel Clone()
        {
            return (SdhTransactionModel)this.MemberwiseClone();
        }

        public int RevenueCentreID { get; set; }
        public int MainTerminalRevenueCentreID { get; set; }
        // the channel a transaction is reported to (SdhTransaction.SaveChannelComms): the channel, and which rows it
        // sets - "Update_Batches" for the point of sale batch's rows, else the transaction's own
        public int ChannelID { get; set; }
        public string Selection { get; set; }
        public int PointOfSaleBatchID { get; set; }
    }
}
