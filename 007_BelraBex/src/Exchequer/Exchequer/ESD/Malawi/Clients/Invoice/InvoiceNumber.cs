/*
 * Wraps an invoice number that must be non-blank and at most 100 characters, rejecting anything
 * else with DomainValidationException.
 */
using BelraBex.ESD.Malawi.Domain;

namespace BelraBex.ESD.Malawi
{
    public sealed class InvoiceNumber
    {
        public string Value { get; }

        public InvoiceNumber(string pValue)
        {
            if (string.IsNullOrWhiteSpace(pValue)) throw new DomainValidationException("Invoice Number is required");
            if (pValue.Length > 100) throw new DomainValidationException("Invoice Number exceeds 100 characters");
            Value = pValue;
        }
    }
}
