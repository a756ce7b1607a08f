/*
 * Tax value object pairing a required code with a non-negative rate.
 */
using System;

namespace BelraBex.ESD.Malawi.Domain.ValueObjects
{
	internal class Tax : IEquatable<Tax>
	{
		public string Code { get; }

		/// <summary>
		/// Stored as a double and compared exactly in Equals.
		/// </summary>
		public double Rate { get; }

		public Tax(string pCode, double pRate)
		{
			if (string.IsNullOrWhiteSpace(pCode))
			{
				throw new DomainValidationException("Tax Code is required");
			}

			if (pRate < 0)
			{
				throw new DomainValidationException("Tax Rate cannot be lower than 0");
			}

			Code = pCode;
			Rate = pRate;
		}

		/// <summary>
		/// Codes match ignoring case, so "vat" and "VAT" with the same rate are equal.
		/// </summary>
		public bool Equals(Tax other) => Code.Equals(other.Code, StringComparison.InvariantCultureIgnoreCase) &&
		                                 Rate.Equals(other.Rate);
	}
}
