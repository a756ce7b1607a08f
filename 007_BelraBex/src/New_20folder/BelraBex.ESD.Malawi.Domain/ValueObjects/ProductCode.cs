/*
 * Product code value object: it must not be blank and must be 2 to 20 characters long, inclusive.
 */
namespace BelraBex.ESD.Malawi.Domain.ValueObjects
{
	internal class ProductCode
	{
		public string Value { get; }

		public ProductCode(string pValue)
		{
			if (string.IsNullOrWhiteSpace(pValue))
			{
				throw new DomainValidationException("Product Code is required");
			}

			// Length counts surrounding spaces, so " A" passes because it is not all whitespace.
			if (pValue.Length < 2)
			{
				throw new DomainValidationException("Product Code is less than 2 characters");
			}

			if (pValue.Length > 20)
			{
				throw new DomainValidationException("Product Code is exceeds 20 characters");
			}

			Value = pValue;
		}
	}
}
