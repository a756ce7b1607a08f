/*
 * Models one waitlist transaction line: an amount with quantity and nights, its levy totals and
 * tax rate, and the ids linking it to a reservation, invoice, product and users. Tax figures are
 * derived from tax-inclusive amounts using p / (100 + p). UnitPrice and Tax are computed on first
 * read when their backing fields are zero, and Clone gives a shallow copy.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models {
    public class OnlineWailtlistTransactionModel {
        /// <summary>
        /// Zero means not yet set: the UnitPrice and Tax getters recompute whenever their backing
        /// field holds zero.
        /// </summary>
        private decimal mUnitPrice = decimal.Zero;
        private decimal mTax = decimal.Zero;

        public decimal Levy1Total { get; set; } = decimal.Zero;
        public decimal Levy2Total { get; set; } = decimal.Zero;
        public decimal LevyTotal {
            get { return Levy1Total + Levy2Total; }
        }
        /// <summary>
        /// Extracts the tax already included in the levy total and rounds to cents with halves away
        /// from zero. For example, Levy1Total 114 with TaxPerc 14 gives 114 × 14 / 114 = 14.00.
        /// </summary>
        public decimal Levy1Taxes {
            get { return decimal.Round(Levy1Total * (decimal)TaxPerc / (new decimal(100) + (decimal)TaxPerc), 2, MidpointRounding.AwayFromZero); }
        }
        public decimal Levy2Taxes {
            get { return decimal.Round(Levy2Total * (decimal)TaxPerc / (new decimal(100) + (decimal)TaxPerc), 2, MidpointRounding.AwayFromZero); }
        }
        /// <summary>
        /// Rounds the combined levy tax once, so it can differ by a cent from Levy1Taxes plus
        /// Levy2Taxes, which are each rounded separately.
        /// </summary>
        public decimal LevyTaxes {
            get { return decimal.Round((Levy1Total + Levy2Total) * (decimal)TaxPerc / (new decimal(100) + (decimal)TaxPerc), 2, MidpointRounding.AwayFromZero); }
        }
        /// <summary>
        /// Only a positive InvoiceID counts, so the default of -1 and an id of 0 both mean the line
        /// is not on an invoice.
        /// </summary>
        public bool OnInvoice {
            get { return InvoiceID > 0; }
        }
        public int RateNameID { get; set; } = -1;
        public int InvoiceID { get; set; } = -1;
        public Double TaxPerc { get; set; } = 0;
        public int ChannelID { get; set; } = -1;
        public short Nights { get; set; } = 1;
        public int TransactionID { get; set; } = -1;
        public int WaitlistID { get; set; } = -1;
        public int ChangeByUserID { get; set; } = -1;
        public int Row_ReservationID { get; set; } = -1;
        public int Original_Row_ReservationID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int PaymentTypeID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public bool IsAccommodation { get; set; } = false;
        public OnlineTransactionModel.RateType RatePriceType { get; set; }
        public short Adults { get; set; } = 0;
        public short Child1 { get; set; } = 0;
        public short Child2 { get; set; } = 0;
        public short Child3 { get; set; } = 0;
        /// <summary>
        /// ProductID -2 is treated as a product alongside any positive id, while -1 and 0 are not.
        /// </summary>
        public bool IsProduct {
            get {
                return ProductID > 0 || ProductID == -2;
            }
        }
        public bool OnAccount { get; set; } = false;
        public short Quantity { get; set; } = 1;
        public decimal Amount { get; set; } = decimal.Zero;
        /// <summary>
        /// When unset, the getter derives the value as Amount / Quantity, e.g. 300 / 3 = 100, and
        /// caches it. A Quantity of 0 throws DivideByZeroException. Once a non-zero value is
        /// cached, later changes to Amount or Quantity are not reflected.
        /// </summary>
        public decimal UnitPrice {
            get {
                if (mUnitPrice == decimal.Zero) {
                    mUnitPrice = Amount / Quantity;
                }

                return mUnitPrice;
            }
            set { mUnitPrice = value; }
        }
        public decimal Tax {
            get {
                // A zero result from CalcTax, for example when Amount equals LevyTotal, is not
                // distinguishable from "unset", so the tax is recalculated on every read.
                if (mTax == decimal.Zero) {
                    CalcTax();
                }

                return mTax;
            }
            set { mTax = value; }
        }
        public DateTime BankDate { get; set; } = DateTime.Now;
        public DateTime DateCreated { get; set; } = DateTime.Now;
        public DateTime DateEffective { get; set; } = DateTime.Now;
        public DateTime DateChanged { get; set; } = DateTime.Now;
        public string ChangeReason { get; set; } = string.Empty;
        public string Comments { get; set; } = string.Empty;
        public string ExtraProductName { get; set; } = string.Empty;
        public string ExtraProductDescription { get; set; } = string.Empty;
        public bool IsCancelled {
            get {
                return CancelTransactionID > 0;
            }
        }
        public string ExtraProductTypeName { get; set; } = string.Empty;
        public int ExpenseTypeID { get; set; } = -1;
        public bool Saved { get; set; } = false;
        public int CancelTransactionID { get; set; } = -1;

        public struct CRSreportInfo {
            public int VenueID { get; set; }            
            public int mRow_ReservationID { get; set; }
            public string mComments { get; set; }
            public decimal mTax { get; set; }
            public decimal mAmount { get; set; }
            public DateTime mDateEffective { get; set; }
            public DateTime mBankDate { get; set; }
            public DateTime mDateCreated { get; set; }
        }

        /// <summary>
        /// MemberwiseClone copies every field, including the cached unit price and tax, so the copy
        /// keeps those cached values even if its Amount is changed afterwards.
        /// </summary>
        public OnlineWailtlistTransactionModel Clone() => (OnlineWailtlistTransactionModel)MemberwiseClone();
        /// <summary>
        /// Taxes only the non-levy part of Amount, as a tax-inclusive extraction without rounding.
        /// For example, Amount 250, levies 22 and TaxPerc 14 give 228 × 14 / 114 = 28.
        /// </summary>
        public void CalcTax() => mTax = (Amount - LevyTotal) * (decimal)TaxPerc / (new decimal(100) + (decimal)TaxPerc);
    }
}
