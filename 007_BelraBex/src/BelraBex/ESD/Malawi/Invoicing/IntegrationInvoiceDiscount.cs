/*
 * Pairs a tax with a discount amount, checked once in the constructor and read-only afterwards.
 */
using BelraBex.ESD.Malawi.Domain;
using BelraBex.ESD.Malawi.Domain.ValueObjects;
using System;

namespace BelraBex.ESD.Malawi.Invoicing
{
    internal class IntegrationInvoiceDiscount
    {
        public Tax Tax { get; }
        public decimal Amount { get; }

        public IntegrationInvoiceDiscount(Tax pTax, decimal pAmount)
        {
            if (pTax == null)
            {
                throw new ArgumentNullException(nameof(pTax));
            }

            // Zero passes; only negative amounts raise a DomainValidationException.
            if (pAmount < 0)
            {
                throw new DomainValidationException("Discount Amount may not be less 0.");
            }

            Tax = pTax;
            Amount = pAmount;
        }
    }
}
