using System;
using BelraBex.ESD.Tanzania.Enums;

namespace BelraBex.ESD.Tanzania.Models
{
    internal class EsdInvoiceRefund
    {
        #region Properties

        /// <summary>
        /// Gets the refund description displayed on the eSD invoice.
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// Gets the quantity multiplied by <see cref="Price"/> to calculate the refund amount.
        /// </summary>
        public int Quantity { get; }
        /// <summary>
        /// Gets the positive amount of the refund.
        /// </summary>
        public decimal Price { get; }
        /// <summary>
        /// Gets the eSD payment type associated with the refunded amount.
        /// </summary>
        public EsdInvoicePaymentType Type { get; }
        /// <summary>
        /// Gets the calculated refund amount, equal to <see cref="Price"/> multiplied by
        /// <see cref="Quantity"/>.
        /// </summary>
        public decimal Amount => Price * Quantity;
        
        #endregion
        
        #region Constructor(s)

        /// <summary>
        /// Create an invoice refund for a receipt transaction.
        /// </summary>
        /// <param name="pDescription">Refund description displayed on the invoice.</param>
        /// <param name="pQuantity">Quantity multiplied by <paramref name="pPrice"/> to get total refund amount.</param>
        /// <param name="pPrice">Positive amount of the refund.</param>
        /// <param name="pType">eSD payment type associated with the refunded amount.</param>
        /// <exception cref="ArgumentException">Thrown when the description is blank.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when quantity is less than 1 or price is less than 0.</exception>
        public EsdInvoiceRefund(string pDescription, int pQuantity, decimal pPrice, EsdInvoicePaymentType pType)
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
