/*
 * Wraps a quantity value; only negative values throw DomainValidationException, so zero is
 * accepted.
 */
using BelraBex.ESD.Malawi.Domain;

namespace BelraBex.ESD.Malawi.Models
{
    internal sealed class Quantity
    {
        public double Value { get; }

        public Quantity(double pValue)
        {
            if (pValue < 0)
            {
                throw new DomainValidationException("Quantity must be greater than zero");
            }

            Value = pValue;
        }
    }
}
