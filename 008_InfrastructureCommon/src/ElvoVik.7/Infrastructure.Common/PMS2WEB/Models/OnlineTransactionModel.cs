/*
 * Holds one transaction as plain properties, with enums for payment, expense, product and rate
 * codes and a struct for report rows. Most IDs default to -1, and the derived flags test for
 * values above zero, so an unset ID reads as false. Tax and levy tax are taken out of
 * tax-inclusive totals as total × TaxPerc / (100 + TaxPerc). Tax and UnitPrice are computed on
 * first read while their backing field is zero and then kept, so set Amount, Quantity, TaxPerc and
 * the levies before reading them.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// Represents a Transaction in a simple format, easy to use across modules
    /// There is a struct defined so that Transactions can be strongly typed without binding to the db entity object
    /// </summary>
    public class OnlineTransactionModel
    {
        /// <summary>
        /// PaymentTypeID and ExpenseTypeID are plain ints whose setters store any value, whether or
        /// not it matches a member here.
        /// </summary>
        public enum PaymentTypes
        {
            Cash = 1,
            CreditCard = 2,
            Cheque = 3,
            BankTransfer = 4,
            DebitCard = 7,
            eCommerce = 11,
            InternetCC = 12,
            PayOut = 20
        }

        public enum ExpenseTypes
        {
            Refund = 1,
            Commissions = 2,
            Promotions = 3,
            Staff = 4,
            Discount = 5,
            CommissionsPaid = 6,
            Purchases = 7,
            WriteOffCredit = 14,
            WriteOffDebit = 15,
            DepositBalanceDue = 21,
            Consumable = 23
        }

        public enum Products
        {
            /// <summary>
            /// This is the only negative product value, and IsProduct counts it as a product along
            /// with any positive ProductID.
            /// </summary>
            CancellationFee = -2
        }

        public enum RateType
        {
            PerUnit = 1,
            PerPerson = 2,
            SingleAdult = 3,
            PerAdultSharing = 4,
            ExtraAdult = 5
        }

        public struct CRSreportInfo
        {
            public int VenueID { get; set; }
            public int mRow_ReservationID { get; set; }
            public string mComments { get; set; }
            public decimal mTax { get; set; }
            public decimal mAmount { get; set; }
            public System.DateTime mDateEffective { get; set; }
            public System.DateTime mBankDate { get; set; }
            public System.DateTime mDateCreated { get; set; }
        }

        public string CreditCardReference { get; set; }
        public int LevyRule { get; set; } = -1;
        public double TaxPerc { get; set; }
        public int PMSProductID { get; set; } = -1;
        public int RateNameID { get; set; } = -1;
        public int InvoiceID { get; set; } = -1;
        public bool IsAccommodation { get; set; }
        public decimal Levy1Total { get; set; }
        public decimal Levy2Total { get; set; }
        public decimal LevyTotal { get { return Levy1Total + Levy2Total; } }
        /// <summary>
        /// With TaxPerc 15, a levy of 115.00 gives 115 × 15 / 115 = 15.00; results round to two
        /// places, with midpoints rounded away from zero.
        /// </summary>
        public decimal Levy1Taxes { get { return System.Decimal.Round(Levy1Total * (decimal)TaxPerc / (100 + (decimal)TaxPerc), 2, System.MidpointRounding.AwayFromZero); } }
        public decimal Levy2Taxes { get { return System.Decimal.Round(Levy2Total * (decimal)TaxPerc / (100 + (decimal)TaxPerc), 2, System.MidpointRounding.AwayFromZero); } }
        /// <summary>
        /// This rounds once on the combined total, so it can differ by a cent from Levy1Taxes +
        /// Levy2Taxes: with TaxPerc 15 and both levies at 0.05, each part gives 0.0065 → 0.01 (sum
        /// 0.02), but the combined 0.10 gives 0.013 → 0.01.
        /// </summary>
        public decimal LevyTaxes { get { return System.Decimal.Round((Levy1Total + Levy2Total) * (decimal)TaxPerc / (100 + (decimal)TaxPerc), 2, System.MidpointRounding.AwayFromZero); } }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        /// <summary>
        /// A ProductID of 0 or the default -1 is not a product.
        /// </summary>
        public bool IsProduct { get { return (ProductID > 0 || ProductID == (int)Products.CancellationFee); } }
        public bool OnAccount { get; set; }
        public OnlineTransactionModel.RateType RatePriceType { get; set; } = RateType.PerUnit;
        public int ChannelID { get; set; } = -1;
        public bool OnInvoice { get { return InvoiceID > 0; } }
        public short Nights { get; set; } = 1;
        public int TransactionID { get; set; } = -1;
        public int ChangeByUserID { get; set; } = -1;
        public int Row_ReservationID { get; set; } = -1;
        public int Original_Row_ReservationID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int PaymentTypeID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public short Quantity { get; set; } = 1;
        public decimal Amount { get; set; }
        private decimal mUnitPrice;
        /// <summary>
        /// Computed as Amount / Quantity only while the backing field is zero, then cached, so
        /// later changes to Amount or Quantity do not update it; Amount 300 with Quantity 3 gives
        /// 100. A Quantity of 0 at that point throws DivideByZeroException.
        /// </summary>
        public decimal UnitPrice { get { if (mUnitPrice == 0) mUnitPrice = Amount / Quantity; return mUnitPrice; } set { mUnitPrice = value; } }
        private decimal mTax;
        /// <summary>
        /// A zero backing field triggers CalcTax on each read, so assigning 0 does not stick when
        /// Amount exceeds LevyTotal; a non-zero value, whether set or computed, is kept until
        /// replaced.
        /// </summary>
        public decimal Tax { get { if (mTax == 0) CalcTax(); return mTax; } set { mTax = value; } }
        /// <summary>
        /// Each date defaults to the local time at which the instance is constructed.
        /// </summary>
        public System.DateTime BankDate { get; set; } = System.DateTime.Now;
        public System.DateTime DateCreated { get; set; } = System.DateTime.Now;
        public System.DateTime DateEffective { get; set; } = System.DateTime.Now;
        public System.DateTime DateChanged { get; set; } = System.DateTime.Now;
        public string ChangeReason { get; set; } = string.Empty;
        public string Comments { get; set; } = string.Empty;
        public string ExtraProductName { get; set; } = string.Empty;
        public string ExtraProductDescription { get; set; } = string.Empty;
        public string ExtraProductTypeName { get; set; } = string.Empty;
        public int ExpenseTypeID { get; set; } = -1;
        public int CancelTransactionID { get; set; } = -1;
        public bool IsCancelled { get { return CancelTransactionID > 0; } }
        public string EresTranNumber { get; set; } = string.Empty;
        public bool Saved { get; set; }

        public int CategoryID { get; set; } = -1;
        public int SubCategoryID { get; set; } = -1;

        /// <summary>
        /// Instantiates a new OnlineTransactionModel
        /// </summary>
        public OnlineTransactionModel()
        {
        }

        /// <summary>
        /// Makes a copy of the current object and returns it as a reference
        /// </summary>
        /// <returns>OnlineTransactionModel</returns>
        public OnlineTransactionModel Clone()
        {
            // Shallow copy; every field here is a value type or a string, so the copy carries the
            // cached mUnitPrice and mTax along, and editing one instance leaves the other
            // unchanged.
            return (OnlineTransactionModel)this.MemberwiseClone();
        }

        /// <summary>
        /// Stores the unrounded tax contained in the non-levy part of Amount: Amount 345, LevyTotal
        /// 115 and TaxPerc 15 give 230 × 15 / 115 = 30. Calling it directly overwrites any Tax that
        /// was set.
        /// </summary>
        public void CalcTax()
        {
            mTax = (Amount - LevyTotal) * (decimal)TaxPerc / (100 + (decimal)TaxPerc);
        }
    }
}
