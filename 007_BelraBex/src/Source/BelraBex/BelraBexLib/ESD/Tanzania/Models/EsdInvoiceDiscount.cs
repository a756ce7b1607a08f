using System;
using BelraBex.ESD.Tanzania.Enums;

namespace BelraBex.ESD.Tanzania.Models
{
    internal class EsdInvoiceDiscount
    {
        #region Properties

        public string Description { get; }
        public int Quantity { get; }
        public decimal Price { get; }
        public EsdTaxCode TaxCode { get; }
        public decimal Amount => Price * Quantity;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Create an invoice discount.
        /// </summary>
        /// <param name="pDescription">Discount description displayed on the invoice.</param>
        /// <param name="pQuantity">Quantity multiplied by <paramref name="pPrice"/> to get total discount amount.</param>
        /// <param name="pPrice">Positive amount of the discount. Stored positive and subtracted during invoice calculations.</param>
        /// <param name="pTaxCode">eSD tax code associated with the discount.</param>
        /// <exception cref="ArgumentException">Thrown when the description, quantity or price is invalid.</exception>
        public EsdInvoiceDiscount(string pDescription, int pQuantity, decimal pPrice, EsdTaxCode pTaxCode)
        {
            if (string.IsNullOrWhiteSpace(pDescription))
                throw new ArgumentException("Description is required.");
            if (pQuantity < 1)
                throw new ArgumentException("Quantity may not be less than 1.");
            if (pPrice < 0m)
                throw new ArgumentException("Price may not be less than 0.");

            Description = pDescription;
            Quantity = pQuantity;
            Price = pPrice;
            TaxCode = pTaxCode;
        }

        #endregion
    }
}
