/*
 * Wraps the issuer name, limited to 60 characters. Because it uses IsNullOrEmpty, a name of only
 * spaces is accepted.
 */
using BelraBex.ESD.Malawi.Domain;

namespace BelraBex.ESD.Malawi
{
    public class IssuerName
    {
        public string Value { get; }

        public IssuerName(string pValue)
        {
            if (string.IsNullOrEmpty(pValue)) throw new DomainValidationException("Issuer Name is required");
            if (pValue.Length > 60) throw new DomainValidationException($"Issuer Name, '{pValue}', exceeds 60 characters");
            Value = pValue;
        }
    }
}
