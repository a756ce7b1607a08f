using System;
using BelraBex.ESD.Tanzania.Enums;

namespace BelraBex.ESD.Tanzania.Models
{
    internal class EsdInvoicePayment
    {
        #region Properties

        /// <summary>
        /// Gets the payment description displayed on the eSD invoice.
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// Gets the quantity multiplied by <see cref="Price"/> to calculate the payment amount.
        /// </summary>
        public int Quantity { get; }
        /// <summary>
        /// Gets the positive amount of the payment. This is stored positive and subtracted
        /// during invoice calculations.
        /// </summary>
        public decimal Price { get; }
        /// <summary>
        /// Gets the eSD payment type of the payment.
        /// </summary>
        public EsdInvoicePaymentType Type { get; }
        /// <summary>
        /// Gets the calculated payment amount, equal to <see cref="Price"/> multiplied by
        /// <see cref="Quantity"/>.
        /// </summary>
        public decimal Amount => Price * Quantity;

        #endregion
        
        #region Constructor(s)
        
        /// <summary>
        /// Create an invoice payment for a receipt transaction.
        /// </summary>
        /// <param name="pDescription">Payment description displayed on the invoice.</param>
        /// <param name="pQuantity">Quantity multiplied by <paramref name="pPrice"/> to get total payment amount.</param>
        /// <param name="pPrice">Positive amount of the payment. Stored positive and subtracted during invoice calculations.</param>
        /// <param name="pType">eSD payment type associated with the payment.</param>
        /// <exception cref="ArgumentException">Thrown when the description is blank.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when quantity is less than 1 or price is less than 0.</exception>
        public EsdInvoicePayment(string pDescription, int pQuantity, decimal pPrice, EsdInvoicePaymentType pType)
        {
            if (string.IsNullOrWhiteSpace(pDescription))
                throw new ArgumentException("Description may not be empty.");
            if (pQuantity < 1)
                throw new ArgumentOutOfRangeException("pQuantity", "Quantity may not be less than 1.");
            if (pPrice < 0m)
                throw new ArgumentOutOfRangeException("pPrice", "Price may not be less than 0.");
            Description = pDescription;
            Quantity = pQuantity;
            Price = pPrice;
            Type = pType;
        }
        
        #endregion
    }
}
