/*
 * Currency value object that accepts only MWK or USD, in any letter case, and rejects null or
 * empty input.
 */
using System;

namespace BelraBex.ESD.Malawi.Domain;

public class CurrencyType
{
	public string Value { get; }

	public CurrencyType(string pValue)
	{
		if (string.IsNullOrEmpty(pValue))
		{
			throw new DomainValidationException("CurrencyType is required");
		}

		if (!pValue.Equals("MWK", StringComparison.InvariantCultureIgnoreCase) &&
		    !pValue.Equals("USD", StringComparison.InvariantCultureIgnoreCase))
		{
			throw new DomainValidationException("CurrencyType must be either 'MWK' or 'USD'");
		}
		// Stored exactly as given, so casing is not normalised.
		Value = pValue;
	}
}
