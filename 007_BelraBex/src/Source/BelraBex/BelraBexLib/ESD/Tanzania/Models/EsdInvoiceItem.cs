using System;
using BelraBex.ESD.Tanzania.Enums;

namespace BelraBex.ESD.Tanzania.Models
{
    internal class EsdInvoiceItem
    {
        #region Member Fields

        private decimal mPrice;
        private decimal mAmount;
        private decimal mAllocatedDiscount;

        #endregion

        #region Properties

        public string Description { get; }
        public int Quantity { get; }
        public EsdTaxCode TaxCode { get; }
        public int TaxPerc { get; }
        public decimal Price => mPrice;
        public decimal Amount => mAmount;
        public decimal AllocatedDiscount
        {
            get => mAllocatedDiscount;
            set
            {
                if (value < 0m)
                    throw new ArgumentException("Discount may not be less than 0.");
                if (Amount < value)
                    throw new ArgumentException("Discount may not exceed Amount of item.");
                mAllocatedDiscount = value;
            }
        }
        public decimal RemainingBalance => Amount - AllocatedDiscount;

        #endregion

        #region Calculations

        public decimal VATAmount => CalculateVATAmount();

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Create an invoice item for a sales or charge line.
        /// </summary>
        /// <param name="description">Item description displayed on the eSD invoice.</param>
        /// <param name="quantity">Quantity represented by <paramref name="amount"/> for calculating the item price.</param>
        /// <param name="price">Calculated item price shown on the eSD item.</param>
        /// <param name="amount">Total item amount, including any taxable component.</param>
        /// <param name="taxCode">eSD tax code that controls VAT behavior for the item.</param>
        /// <param name="taxPerc">VAT percentage used when <paramref name="taxCode"/> is standard VAT.</param>
        /// <exception cref="ArgumentException">Thrown when required item values are invalid.</exception>
        public EsdInvoiceItem(string description, int quantity, decimal price, decimal amount, EsdTaxCode taxCode, int taxPerc)
        {
            if (string.IsNullOrWhiteSpace(description))
                throw new ArgumentException("Description is required. (Cannot be empty)");
            if (quantity < 1)
                throw new ArgumentException("Quantity may not be less than 1.");
            if (price < 0m)
                throw new ArgumentException("Price may not be less than 0.");
            if (taxPerc < 0)
                throw new ArgumentException("Tax Percentage may not be less than 0.");
            if (taxPerc > 0 && taxCode != EsdTaxCode.STANDARD)
                throw new ArgumentException("Tax Code must be STANDARD (1) if Tax Percentage is more than 0.");
            Description = description;
            Quantity = quantity;
            TaxCode = taxCode;
            mPrice = price;
            mAmount = amount;
            TaxPerc = taxPerc;
            AllocatedDiscount = 0m;
        }

        #endregion

        #region Member Methods

        internal void SetReconciledAmount(decimal pAmount)
        {
            if (pAmount < 0m)
                throw new ArgumentException("Amount may not be less than 0.");
            mAmount = pAmount;
            mPrice = pAmount / Quantity;
        }

        #endregion

        #region Member Methods (Private)

        private decimal CalculateVATAmount()
        {
            var remainingAmount = Amount - AllocatedDiscount;
            return remainingAmount - (remainingAmount / (1.0m + TaxPerc / 100m));
        }

        #endregion
    }
}
