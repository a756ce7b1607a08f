/*
 * Wraps the terminal identifier, which must be non-blank and at most 250 characters; otherwise
 * DomainValidationException is thrown.
 */
using BelraBex.ESD.Malawi.Domain;

namespace BelraBex.ESD.Malawi
{
    public sealed class TerminalId
    {
        public string Value { get; }

        public TerminalId(string pValue)
        {
            if (string.IsNullOrWhiteSpace(pValue)) throw new DomainValidationException("Terminal ID is required");
            if (pValue.Length > 250) throw new DomainValidationException("Terminal ID exceeds 250 characters");
            Value = pValue;
        }
    }
}
